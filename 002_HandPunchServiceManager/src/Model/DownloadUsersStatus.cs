/*
 * Download status codes 0 to 3, with None pinned to 0 as the default.
 */
namespace HandPunchServiceManager.Model
{
	public enum DownloadUsersStatus
	{
		None = 0,
		Ready,
		Downloading,
		DownloadError
	}
}
