/*
 * Result type of IDataService.CheckStateDatabaseInstallerAsync; CurrentVersion is 0, so an unset
 * value reads as current.
 */
namespace HandPunchServiceManager.Model
{
	public enum DatabaseState
	{
		CurrentVersion,
		OldVersion,
		DatabaseError
	}
}
