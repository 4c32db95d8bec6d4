/*
 * Wraps an optional backup date with its display text.
 */
using System;
using HandPunchServiceManager.Messages;

namespace HandPunchServiceManager.Model
{
    public class BackupDate
    {
        public DateTime? Date { get; set; }
        /// <summary>
        /// A null Date means no single date was chosen and shows the "all latest backup" message;
        /// otherwise the culture's short date is shown.
        /// </summary>
        public string Display => Date?.ToShortDateString() ?? MessagesApp.AllLatestBackup;

        public BackupDate(DateTime? date)
        {
            Date = date;
        }
    }
}
