/*
 * Kinds of action in progress, numbered 0 to 4, with Downloading as the default.
 */
namespace HandPunchServiceManager.Model
{
	public enum ActionState
	{
		Downloading,
		Adding,
		Updating,
		Deleting,
		Enrollment
	}
}
