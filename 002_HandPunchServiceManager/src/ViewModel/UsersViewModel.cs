using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using HandPunchServiceManager.Views;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace HandPunchServiceManager.ViewModel
{
    ///<summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm/getstarted
    /// </para>
    ///</summary>
    /// 
    public class UsersViewModel: ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly NLog.ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;

        private IEnumerable<DeviceUserCurrent> _FilteredColumns = null;
        private int _LocationIdOld = 0;
        private List<DeviceModel> _DevicesToSelectedLocation = null;
        private readonly bool _IsFullVersion = false;
        private bool _NumberOfLocationsChanged = false;
       
        /// <summary>
        /// To perform a command LoadCommand
        /// </summary>
        private RelayCommand _LoadCommand;
        /// <summary>
        /// Performs an action command LoadCommand
        /// </summary>
        public RelayCommand LoadCommand
        {
            get
            {
                return _LoadCommand
                    ?? (_LoadCommand = new RelayCommand(
                    async () =>
                    {
                        await LoadDeviceUsersCurrentAsync(SelectedLocation);
                        RaiseCommandCanExecute();
                    }, () =>
                    {
                        return true;
                    }));
            }
        }

        #region Actions menu command

        private RelayCommand _SelectAllUsersCommand;
        public RelayCommand SelectAllUsersCommand
        {
            get
            {
                return _SelectAllUsersCommand
                    ?? (_SelectAllUsersCommand = new RelayCommand(
                    () =>
                    {
                        foreach (var us in DeviceUsers)
                        {
                            us.Select = true;
                        }
                        DeleteDeviceUserCommand.RaiseCanExecuteChanged();
                    }, () =>
                    {
                        return true;
                    }));
            }
        }


        private RelayCommand _UnselectAllUsersCommand;
        public RelayCommand UnselectAllUsersCommand
        {
            get
            {
                return _UnselectAllUsersCommand
                    ?? (_UnselectAllUsersCommand = new RelayCommand(
                    () =>
                    {
                        UnSelectAllUsers();
                    }, () =>
                    {
                        return true;
                    }));
            }
        }

        private void UnSelectAllUsers()
        {
            foreach (var us in DeviceUsers)
            {
                us.Select = false;
            }
            DeleteDeviceUserCommand.RaiseCanExecuteChanged();
        }

        private IEnumerable<DeviceUserCurrent> GetSelectedUsers()
        {
            var selectedUsers = DeviceUsers.Where(ub => ub.Select);
            if (selectedUsers == null || selectedUsers.Count() == 0)
            {
                _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.SelectUsersFromList);
            }
            else
            {
                if (_FilteredColumns != null && _FilteredColumns.Count() != 0)
                {
                    selectedUsers = selectedUsers.Intersect(_FilteredColumns);
                }
                if (selectedUsers == null || selectedUsers.Count() == 0)
                {
                    _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.SelectUsersFromList);
                }
            }

            return selectedUsers;
        }

        private RelayCommand _AddDeviceUserCommand;
        public RelayCommand AddDeviceUserCommand
        {
            get
            {
                return _AddDeviceUserCommand
                    ?? (_AddDeviceUserCommand = new RelayCommand(
                    async () =>
                    {
                        /// load devices for selected location
                        if (_DevicesToSelectedLocation == null)
                        {
                            _DevicesToSelectedLocation = await LoadDevicesAsync(SelectedLocation);
                        }

                        if (_DevicesToSelectedLocation.Count == 0)
                        {
                            _DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, MessagesApp.UnableAddedDeviceUsersCurrent);
                        }
                        else
                        {
                            await PrepareAddDeviceUsersCurrent(SelectedLocation);
                            RaiseCommandCanExecute();
                        }
                    }, () =>
                    {
                        return SelectedLocation!=null && _DevicesToSelectedLocation!=null && _DevicesToSelectedLocation.Count>0;
                    }));
            }
        }

        /// <summary>
        /// Cancel changes user in Edit Mode
        /// </summary>
        private RelayCommand<long> _CancelUserCommand;
        public RelayCommand<long> CancelUserCommand
        {
            get
            {
                return _CancelUserCommand
                    ?? (_CancelUserCommand = new RelayCommand<long>(
                    (long userCurrentID) =>
                    {
                        SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == userCurrentID);
                        SelectedDeviceUser.GetOldValues();
                        SelectedDeviceUser.ActionMenu = Model.ActionMenu.Select;
                        IsEnabledElementToEdit = true;

                        foreach (var deviceUser in DeviceUsers)
                        {
                            deviceUser.SetFieldsDependingActionMenuAfterEditingOneRow();
                        }
                       
                        Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
                        Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);
                        RaiseCommandCanExecute();
                    }, (userCurrentID) =>
                    {
                        return true;
                    }));
            }
        }

        /// <summary>
        /// Action Save
        /// </summary>
        private RelayCommand<DeviceUserCurrent> _SaveUserCommand;
        public RelayCommand<DeviceUserCurrent> SaveUserCommand
        {
            get
            {
                return _SaveUserCommand
                    ?? (_SaveUserCommand = new RelayCommand<DeviceUserCurrent>(
                    async (DeviceUserCurrent userCurrent) =>
                    {
                        SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == userCurrent.ID);

                        if (SelectedDeviceUser.RestrictionIsPerformedThreshold())
                        {
                            await AddUpdateDeviceUserCurrentAsync(userCurrent, MessagesApp.UnableSaveUser);
                            Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);

                            foreach (var deviceUser in DeviceUsers)
                            {
                                deviceUser.SetFieldsDependingActionMenuAfterEditingOneRow();
                            }
                        }
                        else
                        {
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.ThresholdValueMustBe0or30_250);
                        }
                    }, (userCurrent) =>
                    {
                        return userCurrent != null && userCurrent.Validate();
                    }));
            }
        }

        /// <summary>
        /// Удаление действительных пользователей выбранных в списке
        /// </summary>
        private RelayCommand _DeleteDeviceUserCommand;
        public RelayCommand DeleteDeviceUserCommand
        {
            get
            {
                return _DeleteDeviceUserCommand
                    ?? (_DeleteDeviceUserCommand = new RelayCommand(
                    async () =>
                    {
                        var selectedUsersToDelete = GetSelectedUsers();
                        await DeleteUsersCurrent(selectedUsersToDelete);
                    }, () =>
                    {

                        return IsEnabledBtnDelete == true;
                    }));
            }
        }

        public bool IsEnabledBtnDelete
        {
            get
            {
                if (DeviceUsers != null && DeviceUsers.Count > 0)
                {
                    return DeviceUsers.Any(u => u.Select == true);
                }

                return false;
            }
        }

        private RelayCommand _UpdateStatusBtnDeleteCommand;
        public RelayCommand UpdateStatusBtnDeleteCommand
        {
            get
            {
                return _UpdateStatusBtnDeleteCommand
                    ?? (_UpdateStatusBtnDeleteCommand = new RelayCommand(
                    () =>
                    {
                        DeleteDeviceUserCommand.RaiseCanExecuteChanged();
                        AddDeviceUserCommand.RaiseCanExecuteChanged();
                    }, () =>
                    {
                        return true;
                    }));
            }
        }
        private async Task CancelDeleteUser(UserBackup user)
        {
            var messageEx = MessagesApp.ErrorOccurredCancelDeleteUsers;
            try
            {
                MessengerBusy.SetBusy(true);
                await _DataService.PrepareToDeleteUser(user, false);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG                   
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }


        private RelayCommand<Telerik.Windows.Data.DataItemCollection> _FilteredColumnsCommand;
        public RelayCommand<Telerik.Windows.Data.DataItemCollection> FilteredColumnsCommand
        {
            get
            {
                return _FilteredColumnsCommand
                    ?? (_FilteredColumnsCommand = new RelayCommand<Telerik.Windows.Data.DataItemCollection>(
                    (filteredColumns) =>
                    {
                        _FilteredColumns = filteredColumns.OfType<DeviceUserCurrent>();
                    }
                    ));
            }
        }

        #endregion

        #region Column commands

        //------------------------------------- Register hand ------------------------------

        private RelayCommand<DeviceModel> _RegisterHandCommand;
        public RelayCommand<DeviceModel> RegisterHandCommand
        {
            get
            {
                return _RegisterHandCommand
                    ?? (_RegisterHandCommand = new RelayCommand<DeviceModel>(
                    async(DeviceModel device) =>
                    {
                        SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == device.UserID);
                        if (_DialogService.ShowInformation(MessagesApp.HandPunchServiceTitle, MessagesApp.YouAreAboutToEnrollEmployeeHand(device.Name)))
                        {
                            if (!await RegisterHandAsync (device)) return;
                            SelectedDeviceUser.UserStatus = DeviceUserStatus.Pending;
                            foreach (var d in SelectedDeviceUser.Devices)
                            {
                                if (d.ID== device.ID)
                                {
                                    d.SetDeviceStatus(DeviceUserStatus.Pending, ActionState.Enrollment);
                                }
                                else
                                {
                                    d.SetDeviceStatus(DeviceUserStatus.PendingEnrollmentOtherDevices, ActionState.Enrollment);
                                }
                            }
                       
                            SelectActionMenuCommand.RaiseCanExecuteChanged();
                            CancelRegisterHandCommand.RaiseCanExecuteChanged();
                        }
                    }, (device) =>
                    {
                        return true;
                    }));
            }
        }

        private RelayCommand<DeviceModel> _CancelRegisterHandCommand;
        public RelayCommand<DeviceModel> CancelRegisterHandCommand
        {
            get
            {
                return _CancelRegisterHandCommand
                    ?? (_CancelRegisterHandCommand = new RelayCommand<DeviceModel>(
                    async (DeviceModel device) =>
                    {
                        SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == device.UserID);
                        if (!await CancelRegisterHandAsync(device)) return;
                        SelectedDeviceUser.UserStatus = DeviceUserStatus.Error;
                        foreach (var d in SelectedDeviceUser.Devices)
                        {
                            if (d.ID == device.ID)
                            {
                                d.SetDeviceStatus(DeviceUserStatus.Error, ActionState.Enrollment);
                            }
                            else
                            {
                                d.SetDeviceStatus(DeviceUserStatus.None, ActionState.Enrollment);
                            }
                        }
                        SelectActionMenuCommand.RaiseCanExecuteChanged();
                        RegisterHandCommand.RaiseCanExecuteChanged();
                    }, (device) =>
                    {
                        return true;
                    }));
            }
        }

        #endregion

        public ObservableCollection<DeviceUserCurrent> DeviceUsers
        {
            get
            {
                return _DeviceUsers;
            }

            set
            {
                if (_DeviceUsers == value)
                {
                    return;
                }

                var oldValue = _DeviceUsers;
                _DeviceUsers = value;

                // Update bindings and broadcast change using GalaSoft.MvvmLight.Messaging
                RaisePropertyChanged(() => DeviceUsers, oldValue, value, true);
            }
        }
        private ObservableCollection<DeviceUserCurrent> _DeviceUsers; 

        public DeviceUserCurrent SelectedDeviceUser
        {
            get
            {
                return _SelectedDeviceUser;
            }

            set
            {
                if (_SelectedDeviceUser == value)
                {
                    return;
                }
                if (_SelectedDeviceUser != null)
                {
                    _SelectedDeviceUser.IsSelectedItem = false;
                }

                _SelectedDeviceUser = value;
                if (_SelectedDeviceUser != null)
                {
                    _SelectedDeviceUser.IsSelectedItem = true;
                }

                // Update bindings, no broadcast
                RaisePropertyChanged(() => SelectedDeviceUser);
                RaiseCommandCanExecute();
            }
        }
        private DeviceUserCurrent _SelectedDeviceUser;

        /// <summary>
        /// Reset actions for user
        /// </summary>
        private RelayCommand<int> _ResetInRowDeviceCommand;
        public RelayCommand<int> ResetInRowDeviceCommand
        {
            get
            {
                return _ResetInRowDeviceCommand
                    ?? (_ResetInRowDeviceCommand = new RelayCommand<int>(
                    (int id) =>
                    {                       
                    }, (id) =>
                    {
                        return DeviceUsers!= null && DeviceUsers.Count > 0 && SelectedDeviceUser!=null;
                    }));
            }
        }

        public bool IsEnabledMenuItem
        {
            get
            {              
                return  DeviceUsers != null && DeviceUsers.Count > 0;
            }
        }

        private ObservableCollection<Location> _Locations;
        public ObservableCollection<Location> Locations
        {
            get
            {
                return _Locations;
            }

            set
            {
                if (_Locations == value)
                {
                    return;
                }

                var oldValue = _Locations;
                _Locations = value;

                // Update bindings and broadcast change using GalaSoft.MvvmLight.Messaging
                RaisePropertyChanged(() => Locations, oldValue, value, true);
            }
        }                

        private Location _SelectedLocation;
        public Location SelectedLocation
        {
            get
            {                
                return _SelectedLocation;
            }            
            set
            {                   
                if (_SelectedLocation == value)
                {
                    return;
                }

                if (_SelectedLocation != null)
                {
                    _SelectedLocation.IsSelectedItem = false;
                }

                _SelectedLocation = value;
                if (_SelectedLocation != null)
                {
                    _SelectedLocation.IsSelectedItem = true;
                }

                // Update bindings, no broadcast
                RaisePropertyChanged(() => SelectedLocation);
                RaiseCommandCanExecute();
            }
        }

        private RelayCommand<int> _ChangedSelectedLocationCommand;
        public RelayCommand<int> ChangedSelectedLocationCommand
        {
            get
            {
                return _ChangedSelectedLocationCommand
                    ?? (_ChangedSelectedLocationCommand = new RelayCommand<int>(
                    async (int locationID) =>
                    {
                        //******Load Locations in free version
                        
                        if (!_IsFullVersion && Locations == null)
                        {
                            await LoadLocationsAsync();
                        }

                        if (_LocationIdOld == locationID && !_NumberOfLocationsChanged)
                        {
                            return;
                        }
                        
                        if (_LocationIdOld == locationID && _NumberOfLocationsChanged)
                        {                           
                            foreach (var deviceUser in DeviceUsers)
                            {
                                deviceUser.SetActionsMenuDependingOnConditions(Locations.Count);
                            }
                        } else
                        {
                            _LocationIdOld = locationID;
                            await LoadDeviceUsersCurrentAsync(SelectedLocation);

                            // load devices for selected location
                            if (_DevicesToSelectedLocation == null)
                            {
                                _DevicesToSelectedLocation = await LoadDevicesAsync(SelectedLocation);
                            }
                            else if (_DevicesToSelectedLocation.Count == 0
                                || _DevicesToSelectedLocation[0].LocationID != SelectedLocation. LocationID)
                            {
                                _DevicesToSelectedLocation = await LoadDevicesAsync(SelectedLocation);
                            }
                        }
                        
                        RaiseCommandCanExecute();
                    }, (locationID) =>
                    {
                        return SelectedLocation != null;
                    }));
            }
        }     

        private RelayCommand<DeviceUserCurrent> _SelectActionMenuCommand;
        public RelayCommand<DeviceUserCurrent> SelectActionMenuCommand
        {
            get
            {
                return _SelectActionMenuCommand
                    ?? (_SelectActionMenuCommand = new RelayCommand<DeviceUserCurrent>(
                    async (DeviceUserCurrent userCurrent) =>
                    {
                        SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == userCurrent.ID);

                        switch (SelectedDeviceUser.ActionMenu)
                        {
                            case Model.ActionMenu.Download:
                                await DownloadUser(SelectedDeviceUser);
                                break;
                            case Model.ActionMenu.SynchronizeHand:
                                SynchronizeHand(SelectedDeviceUser);
                                break;
                            case Model.ActionMenu.SynchronizeUser:
                                SynchronizeUser(SelectedDeviceUser);
                                break;
                            case Model.ActionMenu.CopyTo:
                                await CopyTo(SelectedDeviceUser);
                                break;
                            case Model.ActionMenu.Edit:
                                EditDeviceUserCurrent(SelectedDeviceUser);
                                break;
                            case Model.ActionMenu.Delete:
                                await DeleteUsersCurrent(new List<DeviceUserCurrent>() { SelectedDeviceUser });                               
                                break;
                            case Model.ActionMenu.ResetAction:                                
                                await ResetActionAsync(SelectedDeviceUser);                                
                                break;
                            case Model.ActionMenu.RestoreFromBackup:                                
                                await RestoreFromBackup(SelectedDeviceUser);                                
                                break;
                        }

                        SelectActionMenuCommand.RaiseCanExecuteChanged();
                    }, (userCurrent) =>
                    {                        
                        return userCurrent != null && userCurrent.UserStatus != DeviceUserStatus.Pending;
                    }));
            }
        }

        /// <summary>
        /// Retrieving data from the device.
        /// </summary>
        /// <returns></returns>
        private async Task DownloadUser(DeviceUserCurrent selectedUser)
        { 
            var messageEx = MessagesApp.UnableRetrieveDeviceUsersCurrent;
            try
            {
                MessengerBusy.SetBusy(true);
                await _DataService.DownloadDeviceUserCurrentAsync(selectedUser);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }


        private void SynchronizeHand(DeviceUserCurrent selectedDeviceUser)
        {
            var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<SyncHandModalWindowViewModel>();
            //Insert device with hand in send collection
            var devicesFrom = selectedDeviceUser.Devices.Where(d => d.HandTemplateState == HandTemplateState.HandExists);
            //* Insert devices that have the user in send collection
            var devicesTo = selectedDeviceUser.Devices.Where(d => d.HandTemplateState != HandTemplateState.DeviceHasNoUser);
            Messenger.Default.Send<IEnumerable<DeviceModel>>(devicesFrom, MessagesToken.SendFromDevicesToModalWindowSyncHand);
            Messenger.Default.Send<IEnumerable<DeviceModel>>(devicesTo, MessagesToken.SendToDevicesToModalWindowSyncHand);
            var syncHandModalWindow = new SyncHandModalWindow();
            syncHandModalWindow.ShowDialog();
        }

        private void SynchronizeUser(DeviceUserCurrent selectedDeviceUser)
        {
            var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<SyncUserModalWindowViewModel>();
            Messenger.Default.Send<DeviceUserCurrent>(selectedDeviceUser.Clone(), MessagesToken.SendDeviceUserToModalWindowSyncUser);
            var syncUserModalWindow = new SyncUserModalWindow();
            syncUserModalWindow.ShowDialog();
        }
        private async Task CopyTo(DeviceUserCurrent selectedDeviceUser)
        {
            var locationsForCopyTo = Locations.CloneLocations().ToList();
            var locationSelected = locationsForCopyTo.FirstOrDefault(l => l.LocationID == SelectedLocation.LocationID);   
            locationsForCopyTo.Remove(locationSelected);

            var locationsWithoutDevices = new List<Location>();
            foreach (var location in locationsForCopyTo)
            {
                var devices = await LoadDevicesAsync(location);
                if (devices.Count == 0)
                {
                    locationsWithoutDevices.Add(location);
                }
            } 

            foreach (var lwd in locationsWithoutDevices)
            {
                locationsForCopyTo.Remove(lwd);
            }

            if (locationsForCopyTo.Count == 0)
            {
                _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.UnableToCopyUsertoSpecifiedLocationsBecauseThereAreNoDevices);
            }
            else
            {
                var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<CopyToModalWindowViewModel>();
                Messenger.Default.Send<DeviceUserCurrent>(selectedDeviceUser.Clone(), MessagesToken.SendDeviceUserToModalWindowCopyTo);
                Messenger.Default.Send<List<Location>>(locationsForCopyTo, MessagesToken.SendLocationsToModalWindowCopyTo);
                var copyToModalWindow = new CopyToModalWindow();
                copyToModalWindow.ShowDialog();
            }
        }

        private void EditDeviceUserCurrent(DeviceUserCurrent selectedDeviceUser)
        {          
            //Блокировка замка выхода. Activate shutdown lock
            Messenger.Default.Send<bool>(true, MessagesToken.IsAddOrEditItemToExit);

            //Сохранить значения на случай Cancel
            selectedDeviceUser.SetOldValues();

            if (selectedDeviceUser.AccessLevel == AccessLevel.Mismatch)
            {
                if (selectedDeviceUser.Devices.Count > 0)
                {
                    selectedDeviceUser.AccessLevel = selectedDeviceUser.Devices.FirstOrDefault(u => u.AccessLevel.HasValue).AccessLevel.Value;//default - value
                }
                else
                {
                    selectedDeviceUser.AccessLevel = AccessLevel.User;
                }
            }
            if (selectedDeviceUser.Threshold == -1) //default - numeric type
            {
                selectedDeviceUser.Threshold = 0;
            }
            if (selectedDeviceUser.TimeZone == -1) //default - numeric type
            {
                selectedDeviceUser.TimeZone = 0;
            }
            Messenger.Default.Send<bool>(false, MessagesToken.TabsEnable);
            //Блокировка замка выхода. Activate shutdown lock
            Messenger.Default.Send<bool>(true, MessagesToken.IsAddOrEditItemToExit);
            IsEnabledElementToEdit = false;
            foreach (var deviceUser in DeviceUsers)
            {
                deviceUser.SetFieldsDependingActionMenuForEditingOneRow();
            }


            SaveUserCommand.RaiseCanExecuteChanged();
        }


        private async Task DeleteUsersCurrent(IEnumerable<DeviceUserCurrent> selectedUsers)
        {
            var messageEx = MessagesApp.ErrorOccurredDeletedUsers;
            try
            {
                MessengerBusy.SetBusy(true);
                if (selectedUsers != null && selectedUsers.Count()>0)
                {
                    if (_DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, MessagesApp.YouWantToDeleteDeviceUserFromAllOtherDevices))
                    {
                        foreach (var us in selectedUsers)
                        {
                            await _DataService.DeleteDeviceUserCurrentAsync(us);
                        }
                    }
                    foreach (var us in selectedUsers)
                    {
                        us.ActionMenu = Model.ActionMenu.Select;
                    }

                    UnSelectAllUsers();

                }
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        private async Task RestoreFromBackup(DeviceUserCurrent selectedDeviceUser)
        {
            var vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<RestoreFromBackupModalWindowViewModel>();
            List<BackupDeviceDB> backupDates = await LoadBackupDates(selectedDeviceUser);

            if (backupDates.Count == 0)
            {
                return;
            }
            var backupDatesDevices = new List<BackupDateDevices>();
            foreach (var backupDateDb in backupDates)
            {
                if (!backupDatesDevices.Any(b => b.DownloadDate == backupDateDb.DownloadDate))
                {
                    var newBackupDatesDevice = new BackupDateDevices() { DownloadDate = backupDateDb.DownloadDate };
                    newBackupDatesDevice.Devices.Add(new DeviceModel(backupDateDb.DeviceID, backupDateDb.DeviceName, backupDateDb.UserID));
                    backupDatesDevices.Add(newBackupDatesDevice.Clone());
                }
                else
                {
                    backupDatesDevices.FirstOrDefault(b => b.DownloadDate == backupDateDb.DownloadDate).Devices.Add(new DeviceModel(backupDateDb.DeviceID, backupDateDb.DeviceName, backupDateDb.UserID));
                }
            }

            Messenger.Default.Send<List<BackupDateDevices>>(backupDatesDevices, MessagesToken.SendBackupDatesToModalWindowRestoreFromBackup);
            var restoreFromBackupModalWindow = new RestoreFromBackupModalWindow();
            restoreFromBackupModalWindow.ShowDialog();
        }

        //Процесс редактирования DeviceUserCurrent
        private bool _IsEnabledElementToEdit = true;
        public bool IsEnabledElementToEdit
        {
            get
            {
                return _IsEnabledElementToEdit;
            }

            set
            {
                if (_IsEnabledElementToEdit == value)
                {
                    return;
                }

                _IsEnabledElementToEdit = value;
                RaisePropertyChanged(() => IsEnabledElementToEdit);
            }
        }

        /// <summary>
        /// Initializes a new instance of the UsersViewModel class.
        /// </summary>
        public UsersViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, NLog.ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;
            RegisterMessenges();
            _IsFullVersion = Properties.Settings.Default.FullVersion;
            if (!_IsFullVersion)
            {
                LoadLocations();
            }
            if (IsInDesignMode)
            {
                // Code runs in Blend --> create design time data.
                Locations = new ObservableCollection<Location>((_DataService as Design.DesignDataService).GetLocationsAsync().Result);
                SelectedLocation = Locations.FirstOrDefault();
                var devicesInDesignMode = new ObservableCollection<DeviceModel>((_DataService as Design.DesignDataService).GetDevicesAsync(1).Result);
                DeviceUsers = new ObservableCollection<DeviceUserCurrent>();
                DeviceUsers.Add(new DeviceUserCurrent() { ID = 1, UserName = "Device User 1", AccessLevel = AccessLevel.User, UserStatus = DeviceUserStatus.Error, Devices = devicesInDesignMode });
                DeviceUsers.Add(new DeviceUserCurrent() { ID = 2, UserName = "Device User 2", AccessLevel = AccessLevel.Administrator, UserStatus = DeviceUserStatus.Pending, Devices = devicesInDesignMode });
                SelectedDeviceUser = DeviceUsers[0];
            }
        }

        /// <summary>
        /// Registering messengers
        /// </summary>
        private void RegisterMessenges()
        {
            Messenger.Default.Register<IEnumerable<Location>>(this, MessagesToken.SendLocationsToUsers, (locations) =>
                {
                    if (Locations != null)
                    {
                        _NumberOfLocationsChanged = !(locations.Count() == Locations.Count);
                    }

                    Locations = new ObservableCollection<Location>(locations);
                    SelectedLocation = Locations.FirstOrDefault(l => l.IsSelectedItem == true);
                    if (SelectedLocation == null)
                    {
                        SelectedLocation = Locations.FirstOrDefault();
                    }                    
                });

            //Load devices by location
            Messenger.Default.Register<IEnumerable<DeviceModel>>(this, MessagesToken.SendDevicesToUsers, (devices) =>
            {
                if (devices.Count() > 0 && devices.ElementAt(0).LocationID == SelectedLocation?.LocationID)
                {
                    _DevicesToSelectedLocation = new List<DeviceModel>(devices);
                }
                else
                {
                    _DevicesToSelectedLocation = null;
                }
            });

            #region Receiving messages from a modal windows 

            //SynchronizeHandModalWindow - handle response message - receiving message from ModalWinow
            Messenger.Default.Register<SyncHandResponse>(this, MessagesToken.ResponseSyncHand, (r) =>
            {

                SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == r.UserID);
                if (r.CompleteResultSynchronize == ActionResultModalWindow.Sucecessfully)
                {
                    foreach (var d in SelectedDeviceUser.Devices)
                    {
                        foreach (var device in r.ToDevices)
                        {
                            if (d.ID == device.ID)
                            {
                                d.SetDeviceStatus(DeviceUserStatus.Pending, ActionState.Updating);
                                d.HandTemplate = r.FromDevice.HandTemplate;
                                d.SetStatesFields();
                            }
                        }
                    }
                    SelectedDeviceUser.HandTemplateState = HandTemplateState.HandExists;
                    SelectedDeviceUser.SetStatus_ActionAfterPerformingAction();
                }
                else
                {
                    SelectedDeviceUser.ActionMenu = Model.ActionMenu.Select;
                }

                SelectActionMenuCommand.RaiseCanExecuteChanged();
            });

            //SynchronizeUserModalWindow - handle response message - receiving message from ModalWinow
            Messenger.Default.Register<SyncUserResponse>(this, MessagesToken.ResponseSyncUser, (r) =>
            {
                if (r.CompleteResultSynchronize == ActionResultModalWindow.Sucecessfully)
                {
                    if (r.DeviceUser.IsChangesItem())
                    {
                        var deviceUserOld = DeviceUsers.FirstOrDefault(u => u.ID == r.DeviceUser.ID);
                        var index = DeviceUsers.IndexOf(deviceUserOld);
                        DeviceUsers.RemoveAt(index);
                        DeviceUsers.Insert(index, r.DeviceUser);
                        SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == r.DeviceUser.ID);
                    }
                    else
                    {
                        SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == r.DeviceUser.ID);
                        SelectedDeviceUser.ActionMenu = Model.ActionMenu.Select;
                    }
                }
                else
                {
                    SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == r.DeviceUser.ID);
                    SelectedDeviceUser.ActionMenu = Model.ActionMenu.Select;
                }

                SelectActionMenuCommand.RaiseCanExecuteChanged();
            });

            //CopyToModalWindow - handle response message - receiving message from ModalWinow
            Messenger.Default.Register<CopyToResponse>(this, MessagesToken.ResponseCopyTo, (r) =>
            {
                SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == r.DeviceUser.ID);              
                SelectedDeviceUser.ActionMenu = Model.ActionMenu.Select;
                SelectActionMenuCommand.RaiseCanExecuteChanged();
            });

            //RestoreFromBackupModalWindow - handle response message - receiving message from ModalWinow
            Messenger.Default.Register<DeviceUserCurrent>(this, MessagesToken.SendDeviceUserFromBackupToUsers, (r) =>
            {
                if (r == null)
                {
                    SelectedDeviceUser.ActionMenu = Model.ActionMenu.Select;                  
                }
                else
                {
                    SelectedDeviceUser = DeviceUsers.FirstOrDefault(d => d.ID == r.ID);
                    SelectedDeviceUser.AccessLevel = r.AccessLevel;
                    SelectedDeviceUser.UserName = r.UserName;
                    SelectedDeviceUser.HandTemplate = r.HandTemplate;
                    SelectedDeviceUser.Threshold = r.Threshold;
                    SelectedDeviceUser.TimeZone = r.TimeZone;
                    AddUpdateDeviceUserCurrent(SelectedDeviceUser, MessagesApp.UnableSaveForRestoreFromBackupUser);
                }
                SelectActionMenuCommand.RaiseCanExecuteChanged();
            });
            #endregion

            //Add new DeviceUserCurrent in UserViewModel - receiving message from UserManagementViewModel
            Messenger.Default.Register<DeviceUserCurrent>(this, MessagesToken.AddedDeviceUser, (user) =>
            {
                DeviceUsers.Add(user);
                SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == user.ID);
                SelectActionMenuCommand.RaiseCanExecuteChanged();
            });

        }

        private async Task LoadLocationsAsync()
        {
            var messageEx = MessagesApp.UnableRetrieveLocations;
            try
            {
                MessengerBusy.SetBusy(true);

                var locations = await _DataService.GetLocationsAsync();
                Locations = new ObservableCollection<Location>(locations);
                SelectedLocation = Locations.FirstOrDefault();
                Messenger.Default.Send<IEnumerable<Location>>(locations, MessagesToken.SendLocationsToTabControl);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        private async void LoadLocations()
        {
            await LoadLocationsAsync();
        }
        private async Task<List<DeviceModel>> LoadDevicesAsync(Location selectedLocation)
        {
            var messageEx = MessagesApp.UnableRetrieveDevices;
            var devicesToSelectedLocation = new List<DeviceModel>();
            try
            {
                MessengerBusy.SetBusy(true);
                devicesToSelectedLocation = new List<DeviceModel>(await _DataService.GetDevicesAsync(selectedLocation.LocationID));                
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }

            return devicesToSelectedLocation;
        }

        private void SimulatedData(Location selectedLocation)
        {
            //****Just for Test!!

            var devicesFirstLot = new ObservableCollection<DeviceModel>()
            {
                new DeviceModel()
                {
                LocationID = 1,
                Active = false,
                Name="Administration",
                AccessLevel = AccessLevel.Administrator,
                Threshold =0,
                HandTemplateState = HandTemplateState.HandExists
                },

                new DeviceModel()
                {
                LocationID = 1,
                Active = true,
                Name="Workshop",
                AccessLevel = AccessLevel.Administrator,
                Threshold = 0,
                HandTemplateState = HandTemplateState.HandExists
                }
            };

            var devicesSecondLot = new ObservableCollection<DeviceModel>()
            {
                new DeviceModel()
                {
                LocationID = 1,
                Active = false,
                Name="Garage",
                AccessLevel = AccessLevel.User,
                Threshold = 1,
                HandTemplateState = HandTemplateState.HandExists
                },

                new DeviceModel()
                {
                LocationID = 1,
                Active = true,
                Name="Rest zone",
                AccessLevel = AccessLevel.Enroller,
                Threshold = 120,
                HandTemplateState = HandTemplateState.HandExists
                },
                new DeviceModel()
                {
                LocationID = 1,
                Active = true,
                Name="Smoking area",
                AccessLevel = AccessLevel.Administrator,
                Threshold =10,
                HandTemplateState = HandTemplateState.HandNotExist
                }

            };

            var devicesThirdLot = new ObservableCollection<DeviceModel>()
            {
                new DeviceModel()
                {
                LocationID = 2,
                Active = false,
                Name="Garage_2",
                AccessLevel = AccessLevel.User,
                Threshold = 3,
                HandTemplateState = HandTemplateState.HandExists
                },

                new DeviceModel()
                {
                LocationID = 2,
                Active = true,
                Name="Rest zone_2",
                AccessLevel = AccessLevel.Enroller,
                Threshold = 90,
                HandTemplateState = HandTemplateState.HandNotExist
                },
                new DeviceModel()
                {
                LocationID = 2,
                Active = true,
                Name="Smoking area_2"
                }
            };

            var deviceUsersCurrent = new List<DeviceUserCurrent>();
            var deviceUser1 = new DeviceUserCurrent()
            {
                ID = 1,
                LocationID = 1,
                UserName = "Device User 1",
                AccessLevel = AccessLevel.User,
                UserStatus = DeviceUserStatus.Error,
                Devices = devicesFirstLot
            };
            deviceUser1.CalculationFieldsToSimulatedData();

            var deviceUser2 = new DeviceUserCurrent()
            {
                ID = 2,
                LocationID = 1,
                UserName = "Device User 2",
                AccessLevel = AccessLevel.Administrator,
                UserStatus = DeviceUserStatus.Pending,
                Devices = devicesSecondLot
            };
            deviceUser2.CalculationFieldsToSimulatedData();

            var deviceUser3 = new DeviceUserCurrent()
            {
                ID = 3,
                LocationID = 2,
                UserName = "Device User 3",
                AccessLevel = AccessLevel.Enroller,
                UserStatus = DeviceUserStatus.Ready,
                Devices = devicesThirdLot
            };
            deviceUser3.CalculationFieldsToSimulatedData();
            deviceUsersCurrent.Add(deviceUser1);
            deviceUsersCurrent.Add(deviceUser2);
            deviceUsersCurrent.Add(deviceUser3);

            DeviceUsers = new ObservableCollection<DeviceUserCurrent>(deviceUsersCurrent.Where(u => u.LocationID == selectedLocation.LocationID));
        }

        private async Task PrepareAddDeviceUsersCurrent(Location selectedLocation)
        {
            var messageEx = MessagesApp.UnableRetrieveNextUserID;
            try
            {
                MessengerBusy.SetBusy(true);
                var id = await _DataService.GetNextIdDeviceUserAsync();
                //* Create device user & send in userView
                var deviceUser = new DeviceUserCurrent(SelectedLocation.LocationID, id, _DevicesToSelectedLocation);
                deviceUser.SetActionsMenuDependingOnConditions(Locations.Count);
                Messenger.Default.Send<bool>(false, MessagesToken.TabsEnable);
                Messenger.Default.Send<ViewModelNames>(ViewModelNames.DeviceUserManagement, MessagesToken.Tabs);
                Messenger.Default.Send<DeviceUserCurrent>(deviceUser, MessagesToken.UpdateDeviceUserManager);
                //Блокировка замка выхода. Activate shutdown lock
                Messenger.Default.Send<bool>(true, MessagesToken.IsAddOrEditItemToExit);              
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {               
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        private async Task LoadDeviceUsersCurrentAsync(Location selectedLocation)
        {
            var messageEx = MessagesApp.UnableRetrieveDeviceUsersCurrent;
            try
            {
                MessengerBusy.SetBusy(true);

                var tmpdeviceUser = SelectedDeviceUser;
                //outList in BD                    
                var outListFromDB = await _DataService.GetDeviceUsersCurrentAsync(selectedLocation.LocationID);
                var numberOfLocations = Locations.Count;
                foreach (var outUser in outListFromDB)
                {
                    outUser.SetActionsMenuDependingOnConditions(numberOfLocations);
                    outUser.SetVisibilityBtnCancelDevices();
                }

                DeviceUsers = new ObservableCollection<DeviceUserCurrent>(outListFromDB);
                if (tmpdeviceUser == null)
                {
                    SelectedDeviceUser = DeviceUsers.FirstOrDefault();
                }
                else
                {
                    if (DeviceUsers.Any(d => d.ID == tmpdeviceUser.ID))
                    {
                        SelectedDeviceUser = DeviceUsers.First(d => d.ID == tmpdeviceUser.ID);
                    }
                    else
                    {
                        SelectedDeviceUser = DeviceUsers.FirstOrDefault();
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Registration of the hand device.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> RegisterHandAsync(DeviceModel selectedDevice)
        {
            var messageEx = MessagesApp.ErrorConnectingToDevice;
            try
            {                
                MessengerBusy.SetBusy(true);
                await _DataService.RegisterHandToDeviceAsync(selectedDevice);               
                return true;
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
            return false;
        }

        private async Task<bool> CancelRegisterHandAsync(DeviceModel selectedDevice)
        {
            var messageEx = MessagesApp.ErrorConnectingToDevice;
            try
            {
                MessengerBusy.SetBusy(true);
                await _DataService.CancelRegisterHandToDeviceAsync(selectedDevice);               
                return true;
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
            return false;
        }

        private async Task ResetActionAsync(DeviceUserCurrent selectedDeviceUser)
        {
            var messageEx = MessagesApp.UnablePerformResetAction;
            try
            {               
                MessengerBusy.SetBusy(true);
                await _DataService.ResetActionAsync(selectedDeviceUser);               
                selectedDeviceUser.SetStatus_ActionAfterPerformingAction();
                foreach (var device in SelectedDeviceUser.Devices)
                {
                    device.SetDeviceStatusFromError();
                }               
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
                selectedDeviceUser.ActionMenu = Model.ActionMenu.Select;
            }
        }

        private async Task<List<BackupDeviceDB>> LoadBackupDates(DeviceUserCurrent selectedDeviceUser)
        {
            var messageEx = MessagesApp.UnableRetrieveBackupDates;
            var backupDates = new List<BackupDeviceDB>();
            try
            {
                MessengerBusy.SetBusy(true);
                backupDates = await _DataService.GetBackupsForRestoreAsync(selectedDeviceUser);               
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var message = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
                selectedDeviceUser.ActionMenu = Model.ActionMenu.Select;
            }

            return backupDates;
        }

        private async Task AddUpdateDeviceUserCurrentAsync(DeviceUserCurrent userCurrent, string message)
        {
            var messageEx = message;
            try
            {
                MessengerBusy.SetBusy(true);
                SelectedDeviceUser = DeviceUsers.FirstOrDefault(u => u.ID == userCurrent.ID);
                await _DataService.UpdateDeviceUserCurrentAsync(SelectedDeviceUser);               
                Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
#if !DEBUG
                    messageEx = sqlEx.Message;
#else
                      messageEx = MessagesApp.AppName + Environment.NewLine + sqlEx.Message;// For debug!!!
#endif
                }
                else
                {
                    messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                }
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception e)
            {
                var err = e.Message;
#if !DEBUG
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
#else
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, e.Message);
#endif
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
                IsEnabledElementToEdit = true;
                SelectedDeviceUser.ActionMenu = Model.ActionMenu.Select;
                Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);

                RaiseCommandCanExecute();
            }
        }

        private async void AddUpdateDeviceUserCurrent(DeviceUserCurrent userCurrent, string message)
        {
            await AddUpdateDeviceUserCurrentAsync(userCurrent, message);
        }

        /// <summary>
        /// Raise the can execute action for all commands.
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            DeleteDeviceUserCommand.RaiseCanExecuteChanged();
            AddDeviceUserCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(() => IsEnabledMenuItem);
            SelectActionMenuCommand.RaiseCanExecuteChanged();
        }

    }
}
