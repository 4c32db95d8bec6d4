/*
 * Per-item synchronization outcomes; None is 0, the default value.
 */
namespace HandPunchServiceManager.Model
{
	public enum SyncOperations
	{
		None,
		Added,
		Updated,
		Deleted,
		Error
	}
}
