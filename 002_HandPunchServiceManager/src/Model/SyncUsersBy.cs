/*
 * Source of user synchronization passed to UpdateSettingsUserManagementSyncUsersByAsync; Backup is
 * 0.
 */
namespace HandPunchServiceManager.Model
{
	public enum SyncUsersBy
	{
		Backup,
		Download
	}
}
