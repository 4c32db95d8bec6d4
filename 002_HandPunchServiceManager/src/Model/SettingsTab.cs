/*
 * A plain property bag for the settings screen, with no logic or change notification. It holds a
 * download interval, a synchronize time, seven weekday flags for synchronization and a parallel
 * set for backups, a backup time, a backup count, and switches for log download, user sync and
 * real-time updates. The nullable times and count allow an unset state that is distinct from zero.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;

namespace HandPunchServiceManager.Model
{
    public class SettingsTab
    {
        public TimeSpan? DownloadInterval { get; set; }
        public TimeSpan? SynchronizeTime { get; set; }
        public bool IsCheckedLocalServer { get; set; }
        /// <summary>
        /// The seven weekday flags match, in order, the parameters of VariablesConst.SelectDays.
        /// </summary>
        public bool IsMonday { get; set; }
        public bool IsTuesday { get; set; }
        public bool IsWednsday { get; set; }
        public bool IsThersday { get; set; }
        public bool IsFriday { get; set; }
        public bool IsSaturday { get; set; }
        public bool IsSunday { get; set; }
        public TimeSpan? BackupTime { get; set; }
        public int? TotalBackups { get; set; }
        public bool IsBackupMonday { get; set; }
        public bool IsBackupTuesday { get; set; }
        public bool IsBackupWednsday { get; set; }
        public bool IsBackupThersday { get; set; }
        public bool IsBackupFriday { get; set; }
        public bool IsBackupSaturday { get; set; }
        public bool IsBackupSunday { get; set; }
        public bool IsDownloadLogs { get; set; }
        public bool IsDisabledSynchronizeUsers { get; set; }
        public SyncUsersBy SyncUsersBy { get; set; }
        public bool IsRealTimeUpdate { get; set; }
    }
}
