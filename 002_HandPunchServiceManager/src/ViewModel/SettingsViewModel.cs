/*
 * Backs a settings screen for the hand punch service. It loads synchronization, log download,
 * backup and user sync settings from the data service, lets the view edit them through bindable
 * properties, and writes back only the groups that changed. Every editable value has a snapshot
 * twin, taken after a successful load or save. Save and Cancel are enabled only while some value
 * differs from its snapshot, and Cancel copies the snapshot back. Each property setter raises
 * change notification and then asks both commands to re-query CanExecute, which re-runs the
 * comparison and broadcasts whether tabs and menu may be used. After a save, the running Windows
 * service can be restarted on confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;

using System.ServiceProcess;
using System.Threading.Tasks;


using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;


using HandPunchServiceManager.Model;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Services;

using NLog;

using WinserviceLauncher;

namespace HandPunchServiceManager.ViewModel
{
    
    
    
    /// <summary>
    /// Implements IDataErrorInfo so bindings that validate can ask the indexer for a per-property
    /// message and read Error.
    /// </summary>
    public class SettingsViewModel : GalaSoft.MvvmLight.ViewModelBase, IDataErrorInfo
    {       
        #region Fields
        
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;

        private readonly INavigationService _NavigationService;
        /// <summary>
        /// _Launcher controls the Windows service: its status decides whether a restart is offered,
        /// and it carries out the restart.
        /// </summary>
        private readonly ILauncher _Launcher;

        private RelayCommand _CancelCommand;

        private RelayCommand _SaveCommand;

        private RelayCommand _CheckedDownloadLogsCommand;

        private RelayCommand _CheckedSynchronizeUsersCommand;

        /// <summary>
        /// Cleared at the start of each save and set by any Save* step that fails. While it is set,
        /// the snapshot is not refreshed, so every edited value still counts as unsaved and is
        /// written again on the next save. This includes values that a successful step already
        /// stored.
        /// </summary>
        private bool _IsSaveFailed;

        /// <summary>
        /// Each setting below is kept twice. The field ending in Initialize or Initial holds the
        /// value from the last load or fully successful save. The other field holds the value being
        /// edited, and the two are compared to detect unsaved changes.
        /// </summary>
        private bool _IsDownloadLogsInitialize;
        private bool _IsDownloadLogs;

        private bool _IsDisabledSynchronizeUsersInitialize;
        private bool _IsDisabledSynchronizeUsers;

        /// <summary>
        /// Local and database server are two choices of one option. LoadData sets them as
        /// opposites, and only IsCheckedDbServer decides which value is saved.
        /// </summary>
        private bool _IsCheckedLocalServerInitialize;
        private bool _IsCheckedLocalServer;

        private bool _IsCheckedDbServerInitialize;
        private bool _IsCheckedDbServer;

        /// <summary>
        /// Null means no time is chosen. Save's CanExecute and CanBeSaved both refuse to save while
        /// SynchronizeTime is null.
        /// </summary>
        private TimeSpan? _SynchronizeTimeInitial = null;
        private TimeSpan? _SynchronizeTime;

        private bool _IsMondayInitialize;
        private bool _IsMonday;

        private bool _IsTuesdayInitialize;
        private bool _IsTuesday;

        private bool _IsWednsdayInitialize;
        private bool _IsWednsday;

        private bool _IsThersdayInitialize;
        private bool _IsThersday;

        private bool _IsFridayInitialize;
        private bool _IsFriday;

        private bool _IsSaturdayInitialize;
        private bool _IsSaturday;

        private bool _IsSundayInitialize;
        private bool _IsSunday;

        private TimeSpan? _DownloadIntervalInitial;
        private TimeSpan? _DownloadInterval;

        private TimeSpan? _BackupTimeInitial;
        private TimeSpan? _BackupTime;

        private bool _IsBackupMondayInitialize;
        private bool _IsBackupMonday;

        private bool _IsBackupTuesdayInitialize;
        private bool _IsBackupTuesday;

        private bool _IsBackupWednsdayInitialize;
        private bool _IsBackupWednsday;

        private bool _IsBackupThersdayInitialize;
        private bool _IsBackupThersday;

        private bool _IsBackupFridayInitialize;
        private bool _IsBackupFriday;

        private bool _IsBackupSaturdayInitialize;
        private bool _IsBackupSaturday;

        private bool _IsBackupSundayInitialize;
        private bool _IsBackupSunday;

        /// <summary>
        /// Before LoadData runs, the snapshot holds no total, as TotalBackups does. LoadData
        /// replaces it on success, but it stays empty if loading fails.
        /// </summary>
        private int? _TotalBackupsInitial;
        private int? _TotalBackups;

        /// <summary>
        /// Backs the IsCheckedDuringBackup property.
        /// </summary>
        private bool _IsCheckedDuringBackupInitialize;
        private bool _IsCheckedDuringBackuo;

        private bool _IsCheckedDuringDownloadInitialize;
        private bool _IsCheckedDuringDownload;

        private bool _IsEnableRealTimeUpdateInitialize;
        private bool _IsEnableRealTimeUpdate;

        private string _Error;
        #endregion

        #region Commands

        /// <summary>
        /// Cancel is enabled by the same unsaved-changes test as Save, but it does not need a
        /// synchronization time.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                // Writes every snapshot value back through the property setters so the view gets
                // change notifications. Afterwards nothing differs from the snapshot, so
                // IsEnabledButton turns both commands off.
                return _CancelCommand ?? (_CancelCommand = new RelayCommand(() =>
                {
                    ResetInitializeValues();
                    RaiseCoomandCanExecute();
                }, IsEnabledButton)); 
            }
        }

        /// <summary>
        /// Save can run only while some value differs from its snapshot and a synchronization time
        /// is set. Each CanExecute query also runs IsEnabledButton, which broadcasts the tabs and
        /// menu state.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                // The steps run in a fixed order. Each Save* method catches and reports its own
                // exceptions without rethrowing, so a failure in one step never stops the later
                // steps; it marks the save as failed, and the snapshot is then kept.
                return _SaveCommand ?? (_SaveCommand = new RelayCommand( async () =>
                {
                    try
                    {
                        // The busy flag is raised before validation so the indicator covers the
                        // whole save, including the warning path.
                        MessengerBusy.SetBusy(true);
                        // Checked again here because CanExecute only requires SynchronizeTime,
                        // while DownloadInterval, BackupTime and TotalBackups may still be null.
                        if (CanBeSaved())
                        {
                            // Cleared here so that a failure left over from an earlier save does
                            // not block the snapshot update of this one.
                            _IsSaveFailed = false;
                            await SaveSynchronizationTime();

                            await SaveDownloadInterval();

                            await SaveBackupData();

                            await SaveIsDownloadLogs();

                            await SaveUserManagementSyncUsers();

                            // Example: only DownloadInterval changed and its update threw.
                            // _IsSaveFailed is then true, the snapshot keeps the old interval, and
                            // Save stays enabled so the user can retry.
                            if (!_IsSaveFailed)
                                CopyInitializeValues();

                        }
                        else
                            _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.FillOutAllFieldsCorrectly);
                    }
                    finally
                    {
                        // Re-queried after the snapshot may have changed, so Save and Cancel
                        // switch off after a complete save.
                        RaiseCoomandCanExecute();
                        MessengerBusy.SetBusy(false);
                    }
                    // This runs after the busy indicator is cleared, so the confirmation dialog is
                    // not covered by it. A restart is offered only if the settings could be saved
                    // and the service is currently running. A stopped service is left alone.
                    try
                    {
                        if (CanBeSaved() && IsCanReStartService())
                            if (_DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, MessagesApp.ServiceMustBeRestarted))
                                await _Launcher.RestartAsync(5);
                    }
                    catch (Exception ex)
                    {
                        // Errors from the status query, the dialog or the restart are logged with
                        // their source and shown. They do not leave the async lambda, which the
                        // command runs without awaiting.
                        _Logger.Error($"{ex.Message}; Source: {ex.Source}");
                        _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, ex.Message);
                    }
                }, () => IsEnabledButton() && SynchronizeTime.HasValue));
            }
        }
        /// <summary>
        /// Returns true only for the Running status. Stopped, paused and pending states all give
        /// false, so no restart is offered then.
        /// </summary>
        private bool IsCanReStartService()
        {
            return _Launcher.GetStatus() == ServiceControllerStatus.Running;
        }

        public RelayCommand CheckedDownloadLogsCommand
        {
            get
            {
                return _CheckedDownloadLogsCommand ?? (_CheckedDownloadLogsCommand = new RelayCommand(() =>
                {
                }, () =>
                {
                    return true;
                })); 
            }
        }

        public RelayCommand CheckedSynchronizeUsersCommand
        {
            get
            {
                return _CheckedSynchronizeUsersCommand ?? (_CheckedSynchronizeUsersCommand = new RelayCommand(() =>
                {
                }, () =>
                {
                    return true;
                }));
            }
        }

        /// <summary>
        /// Writes the synchronization schedule only if the server choice, the time or a weekday
        /// flag differs from its snapshot. Otherwise it returns without touching the database.
        /// </summary>
        private async Task SaveSynchronizationTime()
        {
            if (IsCheckedDbServer == _IsCheckedDbServerInitialize &&
                IsCheckedLocalServer == _IsCheckedLocalServerInitialize &&
                SynchronizeTime == _SynchronizeTimeInitial &&
                IsMonday == _IsMondayInitialize &&
                IsTuesday == _IsTuesdayInitialize &&
                IsWednsday == _IsWednsdayInitialize &&
                IsThersday == _IsThersdayInitialize &&
                IsFriday == _IsFridayInitialize &&
                IsSaturday == _IsSaturdayInitialize &&
                IsSunday == _IsSundayInitialize)
                return;

            // The generic message is chosen before the call so that the general catch, which does
            // not inspect the exception, still has text to show.
            string messageEx= MessagesApp.ErrorOccuredSaveSynchronizationTime;
            try
            {
                // All seven weekday flags are passed in Monday-to-Sunday order, and
                // VariablesConst.SelectDays turns the set ones into the list stored as the
                // schedule's days.
                List<string> days = VariablesConst.SelectDays(IsMonday, IsTuesday, IsWednsday, IsThersday, IsFriday, IsSaturday, IsSunday);

                // CanBeSaved confirmed that SynchronizeTime has a value just before this runs. The
                // server choice goes out as one of two fixed strings, chosen only by
                // IsCheckedDbServer.
                SynchronizationData synchronizationData = new SynchronizationData()
                {
                    SynchronizeTimeAt = SynchronizeTime.Value,
                    SynchronizeTimeWith = IsCheckedDbServer ? "Database Server" : "Local Server",
                    SynchronizationDayOfWeek = days.ToArray()
                };

                await _DataService.UpdateSynchronizationDataAsync(synchronizationData);
            }
            catch (SqlException sqlEx)
            {
                // SQL Server reports error number 50000 for a message raised from text with
                // RAISERROR. Such a message is shown to the user as written.
                if (sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
            catch (Exception)
            {
                // Failures that are not SQL errors show and log only the generic step message. The
                // exception text itself is not recorded.
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
        }

        /// <summary>
        /// Sends the interval only when it differs from the snapshot. CanBeSaved required a value
        /// when the save began, which the Value call below relies on.
        /// </summary>
        private async Task SaveDownloadInterval()
        {
            if (DownloadInterval == _DownloadIntervalInitial)
                return;
            string messageEx = MessagesApp.UnableSaveDownloadIntervalDatabase;
            try
            {
                await _DataService.UpdateSettingsDownloadIntervalAsync(DownloadInterval.Value);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
            catch (Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
        }

        /// <summary>
        /// Writes the backup schedule when the time, the count or a backup weekday changed. The
        /// backup weekdays and time go into BackupData's DownloadUsersDayOfWeek and
        /// DownloadUsersTimeAt, and the count into TotalBackups.
        /// </summary>
        private async Task SaveBackupData()
        {
            if (BackupTime == _BackupTimeInitial &&
                TotalBackups == _TotalBackupsInitial &&
                IsBackupMonday == _IsBackupMondayInitialize &&
                IsBackupTuesday == _IsBackupTuesdayInitialize &&
                IsBackupWednsday == _IsBackupWednsdayInitialize &&
                IsBackupThersday == _IsBackupThersdayInitialize &&
                IsBackupFriday == _IsBackupFridayInitialize &&
                IsBackupSaturday == _IsBackupSaturdayInitialize &&
                IsBackupSunday == _IsBackupSundayInitialize)
                return;
            List<string> days = VariablesConst.SelectDays(IsBackupMonday, IsBackupTuesday, IsBackupWednsday, IsBackupThersday,
                IsBackupFriday, IsBackupSaturday, IsBackupSunday);

            BackupData backupData = new BackupData() 
            {
                DownloadUsersDayOfWeek = days.ToArray(),
                DownloadUsersTimeAt = BackupTime.Value,
                TotalBackups = TotalBackups.Value
            };

            string messageEx = MessagesApp.UnableSaveDownloadIntervalDatabase;
            try
            {
                await _DataService.UpdateBackupDataAsync(backupData);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
            catch (Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
        }

        /// <summary>
        /// Stores the log download flag on its own, and only when it differs from the snapshot.
        /// </summary>
        private async Task SaveIsDownloadLogs()
        {
            if (IsDownloadLogs == _IsDownloadLogsInitialize)
                return;
            string messageEx = MessagesApp.UnableSaveIsDownloadLogsDatabase;
            try
            {
                await _DataService.UpdateSettingsIsDownloadLosAsync(IsDownloadLogs);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
            catch (Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
        }

        /// <summary>
        /// Writes all four user sync options in one call whenever any of them differs from its
        /// snapshot.
        /// </summary>
        private async Task SaveUserManagementSyncUsers()
        {
            if (IsDisabledSynchronizeUsers == _IsDisabledSynchronizeUsersInitialize &&
                IsCheckedDuringBackup == _IsCheckedDuringBackupInitialize && 
                IsCheckedDuringDownload == _IsCheckedDuringDownloadInitialize &&
                IsEnableRealTimeUpdate == _IsEnableRealTimeUpdateInitialize)
                return;
            string messageEx = MessagesApp.UnableSaveIsSyncUsersDatabase;
            try
            {
                // Only IsCheckedDuringBackup decides the mode. When neither option is checked,
                // Download is sent; for example, LoadData leaves both unchecked on first load when
                // sync is disabled.
                SyncUsersBy syncUserBy = IsCheckedDuringBackup ? SyncUsersBy.Backup : SyncUsersBy.Download;

                await _DataService.UpdateSettingsUserManagementSyncUsersByAsync(IsDisabledSynchronizeUsers, syncUserBy, IsEnableRealTimeUpdate);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
            catch (Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
                _IsSaveFailed = true;
            }
        }

        #endregion
        #region Properties

        public bool IsDownloadLogs
        {
            get
            {
                return _IsDownloadLogs;
            }
            set
            {
                if (_IsDownloadLogs == value)
                    return;
                _IsDownloadLogs = value;
                // Turning log download off while users sync during download moves that choice to
                // during backup. Example: logs on and download checked, then logs unchecked, gives
                // download false and backup true. Those two setters notify and re-query the
                // commands before this property's own notification below.
                if (!_IsDownloadLogs && IsCheckedDuringDownload)
                {
                    IsCheckedDuringDownload = false;
                    IsCheckedDuringBackup = true;
                }
                RaisePropertyChanged(() => IsDownloadLogs);
                RaiseCoomandCanExecute();
            }
        }

        /// <summary>
        /// Stored independently of the two sync mode flags; this setter does not clear or change
        /// them.
        /// </summary>
        public bool IsDisabledSynchronizeUsers
        {
            get
            {
                return _IsDisabledSynchronizeUsers;
            }
            set
            {
                if (_IsDisabledSynchronizeUsers == value)
                    return;
                _IsDisabledSynchronizeUsers = value;
                RaisePropertyChanged(() => IsDisabledSynchronizeUsers);
                RaiseCoomandCanExecute();
            }
        }

        /// <summary>
        /// The setter does not update IsCheckedDbServer; only LoadData sets the two as opposites.
        /// </summary>
        public bool IsCheckedLocalServer
        {
            get { return _IsCheckedLocalServer; }
            set 
            { 
                if (_IsCheckedLocalServer == value)
                    return;
                _IsCheckedLocalServer = value;
                RaisePropertyChanged(() => IsCheckedLocalServer);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsCheckedDbServer
        {
            get { return _IsCheckedDbServer; }
            set 
            { 
                if (_IsCheckedDbServer == value)
                    return;
                _IsCheckedDbServer = value;
                RaisePropertyChanged(() => IsCheckedDbServer);
                RaiseCoomandCanExecute();
            }
        }

        /// <summary>
        /// Null is accepted here. The indexer reports it as an error, and Save's CanExecute stays
        /// false until a time is set again.
        /// </summary>
        public TimeSpan? SynchronizeTime
        {
            get { return _SynchronizeTime; }
            set 
            {
                if (_SynchronizeTime == value)
                    return;
                _SynchronizeTime = value;
                RaisePropertyChanged(() => SynchronizeTime);
                RaiseCoomandCanExecute();
            }
        }

        /// <summary>
        /// Like every setter in this class, an unchanged value returns early without notification.
        /// Otherwise the field is set, the view is notified, and both commands re-query, so Save,
        /// Cancel and the tab and menu state follow the edit.
        /// </summary>
        public bool IsMonday
        {
            get { return _IsMonday; }
            set
            {
                if (_IsMonday == value)
                    return;
                _IsMonday = value;
                RaisePropertyChanged(() => IsMonday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsTuesday
        {
            get { return _IsTuesday; }
            set
            {
                if (_IsTuesday == value)
                    return;
                _IsTuesday = value;
                RaisePropertyChanged(() => IsTuesday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsWednsday
        {
            get { return _IsWednsday; }
            set
            {
                if (_IsWednsday == value)
                    return;
                _IsWednsday = value;
                RaisePropertyChanged(() => IsWednsday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsThersday
        {
            get { return _IsThersday; }
            set
            {
                if (_IsThersday == value)
                    return;
                _IsThersday = value;
                RaisePropertyChanged(() => IsThersday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsFriday
        {
            get { return _IsFriday; }
            set
            {
                if (_IsFriday == value)
                    return;
                _IsFriday = value;
                RaisePropertyChanged(() => IsFriday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsSaturday
        {
            get { return _IsSaturday; }
            set
            {
                if (_IsSaturday == value)
                    return;
                _IsSaturday = value;
                RaisePropertyChanged(() => IsSaturday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsSunday
        {
            get { return _IsSunday; }
            set
            {
                if (_IsSunday == value)
                    return;
                _IsSunday = value;
                RaisePropertyChanged(() => IsSunday);
                RaiseCoomandCanExecute();
            }
        }

        /// <summary>
        /// Null is accepted here; the indexer reports it and CanBeSaved blocks the save.
        /// </summary>
        public TimeSpan? DownloadInterval
        {
            get { return _DownloadInterval; }
            set 
            {
                if (_DownloadInterval == value)
                    return;
                _DownloadInterval = value;

                RaisePropertyChanged(() => DownloadInterval);
                RaiseCoomandCanExecute();
            }
        }

        public TimeSpan? BackupTime
        {
            get { return _BackupTime; }
            set
            {
                if (_BackupTime == value)
                    return;
                _BackupTime = value;
                RaisePropertyChanged(() => BackupTime);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsBackupMonday
        {
            get { return _IsBackupMonday; }
            set
            {
                if (_IsBackupMonday == value)
                    return;
                _IsBackupMonday = value;
                RaisePropertyChanged(() => IsBackupMonday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsBackupTuesday
        {
            get { return _IsBackupTuesday; }
            set
            {
                if (_IsBackupTuesday == value)
                    return;
                _IsBackupTuesday = value;
                RaisePropertyChanged(() => IsBackupTuesday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsBackupWednsday
        {
            get { return _IsBackupWednsday; }
            set
            {
                if (_IsBackupWednsday == value)
                    return;
                _IsBackupWednsday = value;
                RaisePropertyChanged(() => IsBackupWednsday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsBackupThersday
        {
            get { return _IsBackupThersday; }
            set
            {
                if (_IsBackupThersday == value)
                    return;
                _IsBackupThersday = value;
                RaisePropertyChanged(() => IsBackupThersday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsBackupFriday
        {
            get { return _IsBackupFriday; }
            set
            {
                if (_IsBackupFriday == value)
                    return;
                _IsBackupFriday = value;
                RaisePropertyChanged(() => IsBackupFriday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsBackupSaturday
        {
            get { return _IsBackupSaturday; }
            set
            {
                if (_IsBackupSaturday == value)
                    return;
                _IsBackupSaturday = value;
                RaisePropertyChanged(() => IsBackupSaturday);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsBackupSunday
        {
            get { return _IsBackupSunday; }
            set
            {
                if (_IsBackupSunday == value)
                    return;
                _IsBackupSunday = value;
                RaisePropertyChanged(() => IsBackupSunday);
                RaiseCoomandCanExecute();
            }
        }

        /// <summary>
        /// Nullable so that an empty entry can be held. No range is checked here or in CanBeSaved,
        /// so zero or a negative number is passed on to the save unchanged.
        /// </summary>
        public int? TotalBackups
        {
            get 
            { 
                return _TotalBackups;
            }
            set 
            { 
                if (_TotalBackups == value)
                    return;
                _TotalBackups = value;
                RaisePropertyChanged(() => TotalBackups);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsCheckedDuringBackup
        {
            get
            {
                return _IsCheckedDuringBackuo;
            }
            set
            {
                if (_IsCheckedDuringBackuo == value)
                    return;
                _IsCheckedDuringBackuo = value;
                RaisePropertyChanged(() => IsCheckedDuringBackup);
                RaiseCoomandCanExecute();
            }
        }

        /// <summary>
        /// Setting this does not clear IsCheckedDuringBackup. The two flags are only kept apart by
        /// the IsDownloadLogs setter and by the values LoadData reads.
        /// </summary>
        public bool IsCheckedDuringDownload
        {
            get
            {
                return _IsCheckedDuringDownload;
            }
            set
            {
                if (_IsCheckedDuringDownload == value)
                    return;
                _IsCheckedDuringDownload = value;
                RaisePropertyChanged(() => IsCheckedDuringDownload);
                RaiseCoomandCanExecute();
            }
        }

        public bool IsEnableRealTimeUpdate
        {
            get
            {
                return _IsEnableRealTimeUpdate;
            }
            set
            {
                if (_IsEnableRealTimeUpdate == value)
                    return;
                _IsEnableRealTimeUpdate = value;
                RaisePropertyChanged(() => IsEnableRealTimeUpdate);
                RaiseCoomandCanExecute();
            }
        }


        /// <summary>
        /// Returns the message from the most recent indexer call only, not a summary of all fields.
        /// It is null after a query of a valid or unlisted property.
        /// </summary>
        public string Error
        {
            get
            {
                return _Error;
            }
        }

        /// <summary>
        /// Only the four nullable properties are validated, and each fails only when null. Any
        /// other property name, or a property with a value, yields null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {               
                string result = null;
                switch (columnName)
                {
                    case "SynchronizeTime":
                        if (SynchronizeTime == null)
                            result = "Invalid synchronoze time";
                        break;
                    case "DownloadInterval":
                        if (DownloadInterval == null)
                            result = "Invalid interval";
                        break;
                    case "BackupTime":
                        if (BackupTime == null)
                            result = "Invalid backup time";
                        break;
                    case "TotalBackups":
                        if (TotalBackups == null)
                            result = "Invalid total backups";
                        break;
                }
                // Stored so that Error echoes this latest result.
                _Error = result;
                return result;
            }
        }

        #endregion
        #region Constructors
        /// <summary>
        /// Loads the settings synchronously before returning, so the view model starts with values
        /// and a matching snapshot. If the fetch itself fails, the error is shown and all values
        /// stay at their defaults, which still equal the default snapshot.
        /// </summary>
        public SettingsViewModel(IDataService dataService, IDialogService dialogService, 
            INavigationService navigationService, ILogger logger, ILauncher launcher)
        {        
            
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;
            _Launcher = launcher;
            LoadData();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Copies all 25 current values into their snapshots, so IsEnabledButton finds no
        /// difference until the next edit. It runs after a load that finishes without error, and
        /// after a save in which no step failed.
        /// </summary>
        private void CopyInitializeValues()
        {
            _IsCheckedDbServerInitialize = IsCheckedDbServer;
            _IsCheckedLocalServerInitialize = IsCheckedLocalServer;
            _SynchronizeTimeInitial = SynchronizeTime;
            _IsMondayInitialize = IsMonday;
            _IsTuesdayInitialize = IsTuesday;
            _IsWednsdayInitialize = IsWednsday;
            _IsThersdayInitialize = IsThersday;
            _IsFridayInitialize = IsFriday;
            _IsSaturdayInitialize = IsSaturday;
            _IsSundayInitialize = IsSunday;
            _DownloadIntervalInitial = DownloadInterval;
            _BackupTimeInitial = BackupTime;
            _TotalBackupsInitial = TotalBackups;
            _IsBackupMondayInitialize = IsBackupMonday;
            _IsBackupTuesdayInitialize = IsBackupTuesday;
            _IsBackupWednsdayInitialize = IsBackupWednsday;
            _IsBackupThersdayInitialize = IsBackupThersday;
            _IsBackupFridayInitialize = IsBackupFriday;
            _IsBackupSaturdayInitialize = IsBackupSaturday;
            _IsBackupSundayInitialize = IsBackupSunday;
            _IsDownloadLogsInitialize = IsDownloadLogs;
            _IsDisabledSynchronizeUsersInitialize = IsDisabledSynchronizeUsers;
            _IsCheckedDuringBackupInitialize = IsCheckedDuringBackup;
            _IsCheckedDuringDownloadInitialize = IsCheckedDuringDownload;
            _IsEnableRealTimeUpdateInitialize = IsEnableRealTimeUpdate;
        }
        /// <summary>
        /// Reset settings
        /// </summary>
        private void ResetInitializeValues()
        {
            IsCheckedDbServer = _IsCheckedDbServerInitialize;
            IsCheckedLocalServer = _IsCheckedLocalServerInitialize;
            SynchronizeTime = _SynchronizeTimeInitial;
            IsMonday = _IsMondayInitialize;
            IsTuesday = _IsTuesdayInitialize;
            IsWednsday = _IsWednsdayInitialize;
            IsThersday = _IsThersdayInitialize;
            IsFriday = _IsFridayInitialize;
            IsSaturday = _IsSaturdayInitialize;
            IsSunday = _IsSundayInitialize;
            DownloadInterval = _DownloadIntervalInitial;
            BackupTime = _BackupTimeInitial;
            TotalBackups = _TotalBackupsInitial;
            IsBackupMonday = _IsBackupMondayInitialize;
            IsBackupTuesday = _IsBackupTuesdayInitialize;
            IsBackupWednsday = _IsBackupWednsdayInitialize;
            IsBackupThersday = _IsBackupThersdayInitialize;
            IsBackupFriday = _IsBackupFridayInitialize;
            IsBackupSaturday = _IsBackupSaturdayInitialize;
            IsBackupSunday = _IsBackupSundayInitialize;
            // IsDownloadLogs is restored before the two sync mode flags. If turning logs off
            // triggers its setter's switch to during backup, the next two lines still put the
            // snapshot values back.
            IsDownloadLogs = _IsDownloadLogsInitialize;
            IsDisabledSynchronizeUsers = _IsDisabledSynchronizeUsersInitialize;
            IsCheckedDuringBackup = _IsCheckedDuringBackupInitialize;
            IsCheckedDuringDownload = _IsCheckedDuringDownloadInitialize;
            IsEnableRealTimeUpdate = _IsEnableRealTimeUpdateInitialize;
        }

        

        /// <summary>
        /// Compares all 25 edited values with their snapshots, and any difference counts as unsaved
        /// edits. For nullable values, null against a value differs, while null against null is
        /// equal.
        /// </summary>
        private bool IsEnabledButton()
        {
            var result = false;    
            if (IsCheckedDbServer != _IsCheckedDbServerInitialize ||
                IsCheckedLocalServer != _IsCheckedLocalServerInitialize ||
                SynchronizeTime != _SynchronizeTimeInitial ||
                IsMonday != _IsMondayInitialize ||
                IsTuesday != _IsTuesdayInitialize ||
                IsWednsday != _IsWednsdayInitialize ||
                IsThersday != _IsThersdayInitialize ||
                IsFriday != _IsFridayInitialize ||
                IsSaturday != _IsSaturdayInitialize ||
                IsSunday != _IsSundayInitialize ||
                DownloadInterval != _DownloadIntervalInitial ||
                BackupTime != _BackupTimeInitial ||
                TotalBackups != _TotalBackupsInitial ||
                IsBackupMonday != _IsBackupMondayInitialize ||
                IsBackupTuesday != _IsBackupTuesdayInitialize ||
                IsBackupWednsday != _IsBackupWednsdayInitialize ||
                IsBackupThersday != _IsBackupThersdayInitialize ||
                IsBackupFriday != _IsBackupFridayInitialize ||
                IsBackupSaturday != _IsBackupSaturdayInitialize ||
                IsBackupSunday != _IsBackupSundayInitialize ||
                IsDownloadLogs != _IsDownloadLogsInitialize ||
                IsDisabledSynchronizeUsers != _IsDisabledSynchronizeUsersInitialize ||  
                IsCheckedDuringBackup != _IsCheckedDuringBackupInitialize ||    
                IsCheckedDuringDownload != _IsCheckedDuringDownloadInitialize ||
                IsEnableRealTimeUpdate != _IsEnableRealTimeUpdateInitialize)
                result = true;

            // Sent on every call, including each CanExecute query of either command. Both messages
            // carry true only while nothing differs from the snapshot.
            Messenger.Default.Send<bool>(!result, MessagesToken.TabsEnable);
            Messenger.Default.Send<bool>(!result, MessagesToken.MenuEnable);
            
            return result;
        }

        /// <summary>
        /// Reading the two properties creates the commands if they do not exist yet, which already
        /// happens while the constructor runs LoadData. Raising CanExecuteChanged lets bound
        /// controls query CanExecute again, which re-runs IsEnabledButton.
        /// </summary>
        private void RaiseCoomandCanExecute()
        {
            SaveCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Load settings from database to model
        /// </summary>
        private void LoadData()
        {
            string messageEx = MessagesApp.UnableRetrieveSettings;
            try
            {
                MessengerBusy.SetBusy(true);
                // Blocks the calling thread until the fetch finishes, because a constructor cannot
                // await. GetAwaiter().GetResult() throws the original exception rather than an
                // AggregateException, so the typed SqlException catch below can match it.
                SettingsTab settings = _DataService.GetTotalSettingsAsync().GetAwaiter().GetResult();
                DownloadInterval = settings.DownloadInterval;
                SynchronizeTime = settings.SynchronizeTime;
                // The settings carry one flag for the local server, so the database-server choice
                // is set as its inverse.
                IsCheckedDbServer = !settings.IsCheckedLocalServer;
                IsCheckedLocalServer = settings.IsCheckedLocalServer;
                IsMonday = settings.IsMonday;
                IsTuesday = settings.IsTuesday;
                IsWednsday = settings.IsWednsday;
                IsThersday = settings.IsThersday;
                IsFriday = settings.IsFriday;
                IsSaturday = settings.IsSaturday;
                IsSunday = settings.IsSunday;
                BackupTime = settings.BackupTime;
                TotalBackups = settings.TotalBackups;
                IsBackupMonday = settings.IsBackupMonday;
                IsBackupTuesday = settings.IsBackupTuesday;
                IsBackupWednsday = settings.IsBackupWednsday;
                IsBackupThersday = settings.IsBackupThersday;
                IsBackupFriday = settings.IsBackupFriday;
                IsBackupSaturday = settings.IsBackupSaturday;
                IsBackupSunday = settings.IsBackupSunday;
                IsDownloadLogs = settings.IsDownloadLogs;
                IsDisabledSynchronizeUsers = settings.IsDisabledSynchronizeUsers;
                // When user sync is disabled, the two mode flags are not read from the settings
                // and keep their current values, which are false on first load.
                if (!IsDisabledSynchronizeUsers)
                {
                    IsCheckedDuringBackup = settings.SyncUsersBy == SyncUsersBy.Backup;
                    IsCheckedDuringDownload = settings.SyncUsersBy == SyncUsersBy.Download;
                }
                IsEnableRealTimeUpdate = settings.IsRealTimeUpdate;
                // The snapshot is taken only after every property is set, so the loaded state
                // counts as unchanged and both commands start disabled.
                CopyInitializeValues();
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                // The busy flag is cleared whether the load succeeded or failed.
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Requires a value for each of the four nullable settings. The boolean flags are not
        /// checked, so a schedule with no weekday selected can still be saved.
        /// </summary>
        private bool CanBeSaved()
        {
            if (SynchronizeTime == null)
                return false;
            if (DownloadInterval == null)
                return false;
            if (BackupTime == null)
                return false;
            if (TotalBackups == null)
                return false;
            return true;
        }
        #endregion
    }
}
