/*
 * Represents a backed-up user shown in a selectable list. Status drives several derived display
 * values: while it contains the Pending name, selection is disabled, and the delete button shows a
 * cancel icon and tooltip. For this reason the Status setter raises notifications for all of these
 * values. Clone and CloneUsers make copies that can be edited apart from the originals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;

namespace HandPunchServiceManager.Model
{
    public class UserBackup : ObservableObject
    {
        private bool _Select;
        public bool Select
        {
            get => _Select;
            set
            {
                if (_Select == value)
                    return;

                _Select = value;
                RaisePropertyChanged(() => Select);
            }
        }
        /// <summary>
        /// Computed from Status and not stored, so it refreshes only through the notifications that
        /// the Status setter raises.
        /// </summary>
        public bool IsEnabledSelect => !IsPending();
        public DeviceModel Device { get; set; }
        public long UserID { get; set; }
        public string UserName { get; set; }
        public Privilege Privilege { get; set; }
        public string Template { get; set; }
        public byte Threshold { get; set; }
        public byte TimeZone { get; set; }
        public DateTime BackupOn { get; set; }
        public string SyncStatus { get; set; }

        private string _Status;
        public string Status
        {
            get => _Status;
            set
            {
                if (_Status == value)
                    return;

                _Status = value;
                RaisePropertyChanged(() => Status);
                // These properties are derived from Status. Without these calls, bound views would
                // keep a stale icon, tooltip and enabled state after a status change.
                RaisePropertyChanged(() => PathImageBtnDeleteCancel);
                RaisePropertyChanged(() => IsEnabledSelect);
                RaisePropertyChanged(() => ToolTipBtnDeleteCancel);
            }
        }

        public string PathImageBtnDeleteCancel
        {
            get
            {
                if (IsPending())
                {
                    return "/Images/view-refresh-5.png";
                }
                return "/Images/document-close-4.png";
            }
        }
        public string ToolTipBtnDeleteCancel
        {
            get
            {
                if (IsPending())
                {
                    return "Cancel Delete User";
                }
                return "Delete User";
            }
        }

        public SyncOperations SyncOperationID { get; set; }

        /// <summary>
        /// This is a substring match, so any status text containing the Pending name counts. Status
        /// must be set before this or any derived property is read, since Contains is called on it.
        /// </summary>
        public bool IsPending()
            => Status.Contains(DeviceUserStatus.Pending.ToString());

        /// <summary>
        /// Select is not copied, so a clone starts unselected. Setting Status in the initializer
        /// also raises its notifications on the new object.
        /// </summary>
        public UserBackup Clone() =>
            new UserBackup
            {
                Device = Device,
                UserID = UserID,
                UserName = UserName,
                Privilege = Privilege,
                Template = Template,
                Threshold = Threshold,
                TimeZone = TimeZone,
                BackupOn = BackupOn,
                SyncStatus = SyncStatus,
                Status = Status,
                SyncOperationID = SyncOperationID
            };
    }

    public static class UserBackupsExtension
    {
        /// <summary>
        /// Unlike CloneLocations, ToList clones every item at once, so the list does not change
        /// when the source is enumerated again.
        /// </summary>
        public static List<UserBackup> CloneUsers(this IEnumerable<UserBackup> userBackups) =>
            userBackups.Select(u => u.Clone()).ToList();
    }
}
