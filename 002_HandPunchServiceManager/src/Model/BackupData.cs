/*
 * Holds the backup schedule settings: days of the week, a time of day and the number of backups.
 */
using System;


namespace HandPunchServiceManager.Model
{
    
    public class BackupData
    {
        public string[] DownloadUsersDayOfWeek { get; set; }
        public TimeSpan DownloadUsersTimeAt { get; set; }

        public int TotalBackups { get; set; }
    }
}
