/*
 * Backs a screen that lists user backups for one location and one backup date. Locations arrive
 * through the messenger, and the chosen location or date drives a reload in a fixed order: backup
 * dates, then the sync-users setting, then the backups. That order matters because loading backups
 * reads the SelectedBackupDate that the date load has just set. Users can tick rows, narrow them
 * with the grid filter, export the result to CSV, or mark a user for deletion or cancel that mark.
 * Each data call turns the busy indicator on and off, and failures are logged and shown in a
 * dialog instead of being rethrown.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.CSV;
using HandPunchServiceManager.Design;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using Telerik.Windows.Data;
using WinserviceLauncher;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// Every command is created on its first get and cached in its backing field, so the view
    /// always binds to the same instance.
    /// </summary>
    public class UserBackupViewModel : ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        private readonly ILauncher _Launcher;

        /// <summary>
        /// Replaced by a new instance on each export.
        /// </summary>
        private CsvWorker _CsvWorker;
        /// <summary>
        /// Rows the grid still shows after filtering, set by FilteredColumnsCommand and used to
        /// narrow the export; null until the grid first reports a filter.
        /// </summary>
        private IEnumerable<UserBackup> _FilteredColumns;
        /// <summary>
        /// Last location id handled by ChangedSelectedLocationCommand, used to skip repeat
        /// notifications; it starts at 0, so an id of 0 counts as already loaded.
        /// </summary>
        private int _LocationIdOld;
        /// <summary>
        /// True while LoadBackupDatesAsync rebuilds BackupDates and picks SelectedBackupDate, so
        /// the date-change command ignores the selection changes this causes.
        /// </summary>
        private bool _IsLoadingDates;

        #region Buttons
        private RelayCommand _RefreshDataCommand;
        public RelayCommand RefreshDataCommand
        {
            get
            {
                // Dates load first so SelectedBackupDate is valid for the location before backups
                // are fetched; CanExecute needs a location because the date and backup loaders
                // read its LocationID.
                return _RefreshDataCommand ?? (_RefreshDataCommand =
                   new RelayCommand(async () =>
                   {
                       await LoadBackupDatesAsync(SelectedLocation);
                       await LoadSyncUsersAsync();
                       await LoadBackupsAsync(SelectedBackupDate, SelectedLocation);
                   }
                   , () => SelectedLocation != null));
            }
        }

        private RelayCommand _ChangedSelectedBackupDatesCommand;
        public RelayCommand ChangedSelectedBackupDatesCommand
        {
            get
            {
                return _ChangedSelectedBackupDatesCommand ?? (_ChangedSelectedBackupDatesCommand =
                   new RelayCommand(async () =>
                   {
                       // The caller of LoadBackupDatesAsync loads the backups itself, so loading
                       // here too would fetch them twice.
                       if (_IsLoadingDates) { return; }

                       await LoadSyncUsersAsync();
                       await LoadBackupsAsync(SelectedBackupDate, SelectedLocation);
                       // The list was replaced, so Export's enabled state must be rechecked.
                       RaiseCommandCanExecute();
                   }
                   , () => SelectedLocation != null));
            }
        }

        private RelayCommand _SelectAllBackupsCommand;
        public RelayCommand SelectAllBackupsCommand
        {
            get
            {
                return _SelectAllBackupsCommand ?? (_SelectAllBackupsCommand =
                   new RelayCommand(() =>
                   {
                       // Ticks every loaded row, including rows the grid filter hides;
                       // GetSelectedBackups narrows to the visible rows later.
                       foreach (var it in UserBackups)
                           it.Select = true;

                       // Export's CanExecute reads the Select flags, but its enabled state is only
                       // recomputed when it is raised.
                       ExportCommand.RaiseCanExecuteChanged();
                   }
                   , () => true));
            }
        }

        private RelayCommand _UnselectAllBackupsCommand;
        public RelayCommand UnselectAllBackupsCommand
        {
            get
            {
                return _UnselectAllBackupsCommand ?? (_UnselectAllBackupsCommand =
                   new RelayCommand(() =>
                   {
                       foreach (var it in UserBackups)
                           it.Select = false;

                       ExportCommand.RaiseCanExecuteChanged();
                   }
                   , () => true));
            }
        }

        /// <summary>
        /// Does nothing beyond asking Export to recheck whether it can run, so the view can refresh
        /// the button after a single row changes.
        /// </summary>
        private RelayCommand _UpdateStatusBtnExportCommand;
        public RelayCommand UpdateStatusBtnExportCommand
        {
            get
            {
                return _UpdateStatusBtnExportCommand ?? (_UpdateStatusBtnExportCommand =
                   new RelayCommand(() =>
                   {
                       ExportCommand.RaiseCanExecuteChanged();
                   }
                   , () => true));
            }
        }

        private RelayCommand _ExportCommand;
        public RelayCommand ExportCommand
        {
            get
            {
                return _ExportCommand ?? (_ExportCommand =
                    new RelayCommand(() =>
                    {
                        // Busy is switched on before any work, and the finally block clears it
                        // even when the export fails.
                        MessengerBusy.SetBusy(true);
                        try
                        {
                            _CsvWorker = new CsvWorker();
                            var backups = GetSelectedBackups();
                            // GetSelectedBackups has already shown a warning when nothing is left,
                            // so an empty result just skips the export.
                            if (((backups != null) && (backups.Count() > 0)))
                            {
                                _CsvWorker.Export(backups);
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure ends in the same fixed message, both logged and shown.
                            _Logger.Error(MessagesApp.ErrorOccurredExportingUserBackups);
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.ErrorOccurredExportingUserBackups);
                        }
                        finally
                        {
                            MessengerBusy.SetBusy(false);
                        }
                    }
                    , () => (UserBackups != null) && (UserBackups.Count > 0) && UserBackups.Any(u => u.Select)));
            }
        }

        private RelayCommand<UserBackup> _PrepareToDeleteUserCommand;
        public RelayCommand<UserBackup> PrepareToDeleteUserCommand
        {
            get
            {
                return _PrepareToDeleteUserCommand ?? (_PrepareToDeleteUserCommand =
                    new RelayCommand<UserBackup>(async (user) =>
                    {
                        // A pending user has its delete cancelled; any other is marked for delete.
                        bool isPerform = !user.IsPending();
                        // The message is picked before the call so the catch reports whichever
                        // operation was attempted.
                        var messageEx = isPerform ? MessagesApp.ErrorOccurredDeletedUsers : MessagesApp.ErrorOccurredCancelDeleteUsers;
                        try
                        {
                            MessengerBusy.SetBusy(true);
                            // The list is not reloaded here, so rows show their old state until
                            // the next load.
                            await _DataService.PrepareToDeleteUser(user, isPerform);
                        }
                        catch (Exception)
                        {
                            _Logger.Error(messageEx);
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                        }
                        finally
                        {
                            MessengerBusy.SetBusy(false);
                        }
                    }));
            }
        }

        /// <summary>
        /// Returns the ticked rows, narrowed to the filtered rows when the filter holds any. For
        /// example, with A and C ticked and the grid showing B and C, only C is returned. It warns
        /// when nothing is ticked or nothing survives the narrowing, but still returns the empty
        /// sequence.
        /// </summary>
        private IEnumerable<UserBackup> GetSelectedBackups()
        {
            // Where never returns null and runs lazily, so every Count() call walks UserBackups
            // again.
            var backups = UserBackups.Where(ub => ub.Select);
            if (((backups == null) || (backups.Count() == 0)))
            {
                _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.SelectBackupsFromList);
            }
            else
            {
                // An empty filter result is treated like no filter, so the ticked rows are
                // exported unnarrowed.
                if (!((_FilteredColumns == null) || (_FilteredColumns.Count() == 0)))
                {
                    // Intersect matches rows by UserBackup's equality and drops duplicates.
                    backups = backups.Intersect(_FilteredColumns);
                }

                // Checked again because the intersection can remove every ticked row.
                if (((backups == null) || (backups.Count() == 0)))
                {
                    _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.SelectBackupsFromList);
                }
            }

            return backups;
        }

        private RelayCommand<DataItemCollection> _FilteredColumnsCommand;
        public RelayCommand<DataItemCollection> FilteredColumnsCommand
        {
            get
            {
                return _FilteredColumnsCommand ?? (_FilteredColumnsCommand =
                    new RelayCommand<DataItemCollection>((it) =>
                    {
                        // OfType is deferred, so this holds a live query over the grid's items and
                        // reflects them at the time of the export.
                        _FilteredColumns = it.OfType<UserBackup>();
                    }));
            }
        }

        #endregion Buttons

        #region Object Value
        private ObservableCollection<BackupDate> _BackupDates;
        public ObservableCollection<BackupDate> BackupDates
        {
            get { return _BackupDates; }
            set
            {
                // A reference comparison, so assigning a new collection with the same items still
                // raises the change.
                if (_BackupDates == value)
                    return;

                _BackupDates = value;
                RaisePropertyChanged(() => BackupDates);
            }
        }

        private ObservableCollection<UserBackup> _UserBackups;
        public ObservableCollection<UserBackup> UserBackups
        {
            get { return _UserBackups; }
            set
            {
                if (_UserBackups == value)
                    return;

                _UserBackups = value;
                RaisePropertyChanged(() => UserBackups);
            }
        }

        private UserBackup _SelectedUserBackup;
        public UserBackup SelectedUserBackup
        {
            get { return _SelectedUserBackup; }
            set
            {
                if (_SelectedUserBackup == value)
                    return;

                _SelectedUserBackup = value;
                RaisePropertyChanged(() => SelectedUserBackup);
            }
        }

        private BackupDate _SelectedBackupDate;
        public BackupDate SelectedBackupDate
        {
            get { return _SelectedBackupDate; }
            set
            {
                if (_SelectedBackupDate == value)
                    return;

                _SelectedBackupDate = value;
                RaisePropertyChanged(() => SelectedBackupDate);
            }
        }

        /// <summary>
        /// Computed with no backing field, so LoadBackupsAsync raises its change by hand after
        /// replacing UserBackups.
        /// </summary>
        public bool IsEnabledMenuItem
        {
            get { return (UserBackups != null) && (UserBackups.Count > 0); }
        }

        private bool _IsSynchronizeUsers;
        public bool IsSynchronizeUsers
        {
            get { return _IsSynchronizeUsers; }
            set
            {
                if (_IsSynchronizeUsers == value)
                    return;

                _IsSynchronizeUsers = value;
                RaisePropertyChanged(() => IsSynchronizeUsers);
            }
        }

        private ObservableCollection<Location> _Locations;
        public ObservableCollection<Location> Locations
        {
            get { return _Locations; }
            set
            {
                if (_Locations == value)
                    return;

                var oldValue = _Locations;
                _Locations = value;

                // The broadcast flag makes MvvmLight also send the old and new lists as a
                // property-changed message through the Messenger.
                RaisePropertyChanged(() => Locations, oldValue, value, true);
            }
        }

        private Model.Location _SelectedLocation;
        public Model.Location SelectedLocation
        {
            get { return _SelectedLocation; }
            set
            {
                if (_SelectedLocation == value)
                    return;

                // The IsSelectedItem flag on the location lets the SendLocationsToUserBackup
                // handler find and restore this selection when a fresh Locations list arrives.
                if (_SelectedLocation != null)
                    _SelectedLocation.IsSelectedItem = false;
                _SelectedLocation = value;

                if (_SelectedLocation != null)
                    _SelectedLocation.IsSelectedItem = true;

                RaisePropertyChanged(() => SelectedLocation);
                // Export's state is rechecked whenever the location changes.
                RaiseCommandCanExecute();
            }
        }

        private RelayCommand<int> _ChangedSelectedLocationCommand;
        public RelayCommand<int> ChangedSelectedLocationCommand
        {
            get
            {
                return _ChangedSelectedLocationCommand ?? (_ChangedSelectedLocationCommand =
                   new RelayCommand<int>(async (locationID) =>
                   {
                       // Skips an id it has already loaded; otherwise it reloads dates, the sync
                       // setting and then backups, in the same order as Refresh.
                       if (_LocationIdOld == locationID)
                       { return; }
                       _LocationIdOld = locationID;
                       await LoadBackupDatesAsync(SelectedLocation);
                       await LoadSyncUsersAsync();
                       await LoadBackupsAsync(SelectedBackupDate, SelectedLocation);
                       RaiseCommandCanExecute();
                   }
                   , (locationID) => SelectedLocation != null));
            }
        }
        #endregion Object Value

        public UserBackupViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, ILogger logger, ILauncher launcher)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;
            _Launcher = launcher;

            // At design time the data service is the design implementation, and its results are
            // read synchronously with Result.
            if (IsInDesignMode)
            {
                // Code runs in Blend --> create design time data.
                BackupDates = new ObservableCollection<BackupDate>((dataService as DesignDataService).GetAllBackupDatesAsync(1).Result);
                SelectedBackupDate = BackupDates.FirstOrDefault();

                Locations = new ObservableCollection<Model.Location>((dataService as DesignDataService).GetLocationsAsync().Result);
                SelectedLocation = Locations.FirstOrDefault();

                // Uses Date.Value of the first date, so the design data's first entry must carry a
                // date.
                var uBackups = (dataService as DesignDataService).GetUserBackupsAsync(SelectedBackupDate.Date.Value, SelectedLocation.LocationID).Result;

                UserBackups = new ObservableCollection<UserBackup>(uBackups);
            }

            // The messenger handlers are registered in both design and runtime modes.
            RegisterMessenges();
        }

        /// <summary>
        /// Display text that marks the dateless "all latest" entry; the loaders recognise that
        /// entry by comparing Display with this value.
        /// </summary>
        private string _AllLatest = MessagesApp.AllLatestBackup;
        private void RegisterMessenges()
        {
            // After reloading, false is sent on the tab-control token.
            Messenger.Default.Register<bool>(this, MessagesToken.IsLocationsChangedToUserBackup, isLocChanged =>
            {
                if (isLocChanged)
                {
                    LoadDataIsLocationsChanged();
                    Messenger.Default.Send(false, MessagesToken.IsLocationsChangedToTabControl);
                }
            });

            // Rebuilds Locations from the received sequence and clears the backups when none
            // remain. Setting SelectedLocation loads nothing by itself.
            Messenger.Default.Register<IEnumerable<HandPunchServiceManager.Model.Location>>(this, MessagesToken.SendLocationsToUserBackup, (locations) =>
            {
                Locations = new ObservableCollection<HandPunchServiceManager.Model.Location>(locations);
                if (Locations.Count == 0)
                {
                    UserBackups?.Clear();
                }

                // Restores the location flagged as selected in the incoming list, or falls back to
                // the first one.
                SelectedLocation = Locations.FirstOrDefault(l => l.IsSelectedItem);
                if (SelectedLocation == null)
                    SelectedLocation = Locations.FirstOrDefault();
            });
        }

        /// <summary>
        /// Loads dates only when none is selected yet, then loads backups for the current
        /// selection. Both loaders catch their own exceptions, so nothing escapes this async void
        /// method.
        /// </summary>
        private async void LoadDataIsLocationsChanged()
        {
            if (SelectedBackupDate == null)
                await LoadBackupDatesAsync(SelectedLocation);
            await LoadBackupsAsync(SelectedBackupDate, SelectedLocation);
        }

        private async System.Threading.Tasks.Task LoadBackupDatesAsync(Model.Location selectedLocation)
        {
            var messageEx = MessagesApp.UnableRetrieveBackupDates;
            try
            {
                MessengerBusy.SetBusy(true);

                // Keeps the previous choice so it can be selected again if it is still offered.
                var tmpBackupDate = SelectedBackupDate;
                var backupDates = await _DataService.GetAllBackupDatesAsync(selectedLocation.LocationID);
                // The dateless entry stands for "all latest" and is always added, so the list is
                // never empty.
                backupDates.Add(new BackupDate(null));
                // Sorts newest first with the dateless entry ahead of every dated one, so
                // FirstOrDefault picks the "all latest" choice; e.g. [null, 2024-05-02,
                // 2024-05-01]. The dateless entry sorts as the latest possible date.
                backupDates.Sort((d1, d2) => d2.Date.GetValueOrDefault(DateTime.MaxValue).CompareTo(d1.Date.GetValueOrDefault(DateTime.MaxValue)));

                _IsLoadingDates = true;
                BackupDates = new ObservableCollection<BackupDate>(backupDates);
                // When only the dateless entry is present, the location has no dated backups and
                // that entry is selected.
                if (BackupDates.Count == 1 && BackupDates[0].Display == _AllLatest)
                {
                    SelectedBackupDate = backupDates.FirstOrDefault();
                }
                else if (tmpBackupDate == null)
                {
                    SelectedBackupDate = backupDates.FirstOrDefault();
                }
                else if (backupDates.Any(d => d.Date == tmpBackupDate.Date))
                {
                    SelectedBackupDate = backupDates.First(d => d.Date == tmpBackupDate.Date && d.Display == tmpBackupDate.Display);
                }
                else
                {
                    SelectedBackupDate = backupDates.FirstOrDefault();
                }
                _IsLoadingDates = false;
            }
            catch (SqlException ex)
            {
                // Number 50000 is SQL Server's default for a RAISERROR with a message text, so
                // that message is shown as it is; other SQL errors get the generic text with a
                // prefix.
                if (ex.Number == 50000)
                    messageEx = ex.Message;
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Message;
                // Any other exception shows and logs the fixed message for this load.
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        private async System.Threading.Tasks.Task LoadSyncUsersAsync()
        {
            var messageEx = MessagesApp.UnableRetrieveIsSyncUsers;
            try
            {
                MessengerBusy.SetBusy(true);

                var isSyncUsers = await _DataService.GetSettingsIsSyncUsersAsync();
                // The setting is read on each reload, so changes on the server show up on the next
                // refresh.
                IsSynchronizeUsers = isSyncUsers.SyncUsers;
            }
            catch (SqlException ex)
            {
                if (ex.Number == 50000)
                    messageEx = ex.Message;
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Message;
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        private async System.Threading.Tasks.Task LoadBackupsAsync(BackupDate selectedBackupDate, Model.Location selectedLocation)
        {
            var messageEx = MessagesApp.UnableRetrieveUserBackups;
            try
            {
                MessengerBusy.SetBusy(true);

                var uBackups = new List<UserBackup>();
                // The dateless "all latest" entry uses the latest-backups query for the location;
                // any dated entry uses the date-specific query.
                if (selectedBackupDate.Date.HasValue == false && selectedBackupDate.Display == _AllLatest)
                {
                    uBackups = await _DataService.GetLatestBackupsAllUsersAsync(selectedLocation.LocationID);
                }
                else
                {
                    uBackups = await _DataService.GetUserBackupsAsync(selectedBackupDate.Date.Value, selectedLocation.LocationID);
                }
                // The whole collection is replaced, so ticks made on the previous list are lost.
                UserBackups = new ObservableCollection<UserBackup>(uBackups);

                RaiseCommandCanExecute();
                RaisePropertyChanged(() => IsEnabledMenuItem);
            }
            catch (SqlException ex)
            {
                if (ex.Number == 50000)
                    messageEx = ex.Message;
                else
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception ex)
            {
                var errorMessage = ex.Message;
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// The single place where command state is rechecked; Export is the only command here whose
        /// CanExecute depends on loaded data.
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            ExportCommand.RaiseCanExecuteChanged();
        }
    }
}
