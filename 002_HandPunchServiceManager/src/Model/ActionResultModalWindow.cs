/*
 * Outcome codes where Failed is 0, so an unset value reads as Failed.
 */
namespace HandPunchServiceManager.Model
{
	public enum ActionResultModalWindow
	{
		Failed,
		Cancel,
		NoPerformed,
		Sucecessfully
	}
}
