/*
 * Turns each DownloadUsersStatus into display text, with DownloadError shown as two words; any
 * other value gives an empty string.
 */
using GalaSoft.MvvmLight;

namespace HandPunchServiceManager.Model
{
    public static class DownloadUsersStatusExtensions
    {
        public static string ToStringEnum(this DownloadUsersStatus downloadUsersStatus)
        {
            switch (downloadUsersStatus)
            {
                case DownloadUsersStatus.Ready:
                    return "Ready";
                case DownloadUsersStatus.Downloading:
                    return "Downloading";
                case DownloadUsersStatus.DownloadError:
                    return "Download Error";
            }
            return "";
        }
    }
}
