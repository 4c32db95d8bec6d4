/*
 * Lists the devices of the selected location and runs the add, edit, delete and download-users
 * actions on them. Locations, the license limit and the activation state come in through Messenger
 * registrations made in the constructor. Choosing a location or refreshing reloads Devices from
 * IDataService. Each reload, add, update or confirmed delete sends a cloned device list on
 * SendDevicesToUsers. Add and edit only open the device management tab and send it a DeviceModel;
 * Devices changes when an AddDevice or UpdateDevice message comes back. Most data calls keep the
 * busy indicator on inside try/finally and show SqlException number 50000 with its own text.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using NLog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace HandPunchServiceManager.ViewModel
{
    public class DevicesViewModel : ViewModelBase
    {
        #region Services
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        #endregion

        #region Private Field
        /// <summary>
        /// Zero means the limit is not known yet: CheckLicenseLimitToLimit fetches it lazily, the
        /// LicenseLimitToDevices message can set it, and EditDevice passes it on.
        /// </summary>
        private int _LicenseLimit;
        /// <summary>
        /// Starts at the enum's default value until an ActivationStateToDevices message arrives;
        /// NotActivated makes AddDeviceCommand skip the license check.
        /// </summary>
        private ActivationState _ActivationState;
        /// <summary>
        /// Last location ID handled by ChangedSelectedLocationCommand, used to skip a reload for
        /// the same ID; RefreshCommand resets it to 0.
        /// </summary>
        private int _LocationIdOld;
        #endregion

        #region Commands
        #region AddDeviceCommand
        private RelayCommand _AddDeviceCommand;
        /// <summary>
        /// Gets a new ID, opens the device management tab and sends it a new DeviceModel for
        /// SelectedLocation. When the license check fails, it shows the limit instead; CanExecute
        /// requires a selected location.
        /// </summary>
        public RelayCommand AddDeviceCommand =>
                _AddDeviceCommand ?? (_AddDeviceCommand = new RelayCommand(async () =>
                {
                    var bResult = true;
                    // Only activated states check the active-device count against the limit;
                    // NotActivated adds without a limit check.
                    if (_ActivationState != ActivationState.NotActivated)
                    {
                        bResult = await CheckLicenseLimitToLimit();
                    }

                    if (bResult)
                    {
                        // GetNextDeviceId returns 0 after showing its own error, and the add stops.
                        var id = await GetNextDeviceId();
                        if (id == 0) return;

                        Messenger.Default.Send(ViewModelNames.DeviceManagement, MessagesToken.Tabs);   // Open Tab

                        DeviceModel dm;
                        // The second constructor argument is true only when the location has no
                        // master device, which includes a null or empty list; the third argument
                        // is true in both branches.
                        if (Devices == null || Devices.Count == 0 || !Devices.Any(d => d.IsMaster))
                            dm = new DeviceModel(id, true, true, SelectedLocation.LocationID);
                        else
                            dm = new DeviceModel(id, false, true, SelectedLocation.LocationID);

                        // Devices is not changed here; the device enters the list only when an
                        // AddDevice message arrives for this location.
                        Messenger.Default.Send(dm, MessagesToken.UpdateDeviceManager);
                        Messenger.Default.Send(Locations.CloneLocations(), MessagesToken.SendLocationsToDeviceManagement);

                        // Same TabsEnable and IsAddOrEditItemToExit pair that EditDevice sends.
                        Messenger.Default.Send(false, MessagesToken.TabsEnable);
                        Messenger.Default.Send(true, MessagesToken.IsAddOrEditItemToExit);
                    }
                    else
                    {
                        // Reached when the active-device count is at or above the limit, e.g. 5
                        // active with a limit of 5.
                        _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.YourLicenseSupportsUpTo_X_ActiveDevices(_LicenseLimit));
                    }
                    RaiseCommandCanExecute();
                },
                () => SelectedLocation != null));

        /// <summary>
        /// Fetches the limit only while it is 0, then compares the active count from the data
        /// service on every call. With limit 5, a count of 4 returns true and 5 returns false. If
        /// the fetched limit is also 0, it is fetched again next time and a non-negative count
        /// never passes.
        /// </summary>
        private async Task<bool> CheckLicenseLimitToLimit()
        {
            if (_LicenseLimit == 0)
            {
                var license = await _DataService.GetLicenseLimitAsync();
                _LicenseLimit = license.Limit;
            }
            
            var countActivDevices = await _DataService.GetCountActivDevicesAsync();
            return countActivDevices < _LicenseLimit;
        }
        #endregion

        #region EditInRowDeviceCommand
        /// <summary>
        /// Opens the device management tab with a clone of the device, the locations, the license
        /// limit and the activation state, then sends the same tab flags as an add.
        /// </summary>
        private void EditDevice(DeviceModel selectedDevice)
        {
            Messenger.Default.Send(ViewModelNames.DeviceManagement, MessagesToken.Tabs);   // Open Tab
            Messenger.Default.Send(selectedDevice.Clone(), MessagesToken.UpdateDeviceManager); // Selected devices
            Messenger.Default.Send(Locations.CloneLocations(), MessagesToken.SendLocationsToDeviceManagement);
            Messenger.Default.Send(_LicenseLimit, MessagesToken.LicenseLimitToEditDevice);
            Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToEditDevice);

            Messenger.Default.Send(false, MessagesToken.TabsEnable);
            Messenger.Default.Send(true, MessagesToken.IsAddOrEditItemToExit);
        }

        private RelayCommand<int> _EditInRowDeviceCommand;
        /// <summary>
        /// The row passes a device ID, which is looked up in Devices; CanExecute only requires
        /// Devices to be non-null.
        /// </summary>
        public RelayCommand<int> EditInRowDeviceCommand =>
            _EditInRowDeviceCommand ?? (_EditInRowDeviceCommand = new RelayCommand<int>(
                   (id) =>
                   {
                       var selectedDevice = Devices.FirstOrDefault(d => d.ID == id);
                       EditDevice(selectedDevice);
                   },
                   (id) =>  Devices != null
                  ));
        #endregion

        #region DeleteDeviceCommand
        private RelayCommand _DeleteDeviceCommand;
        /// <summary>
        /// Deletes every checked device through DeleteDevices, then clears all check marks whether
        /// the delete was confirmed, cancelled or failed. It can run only while at least one device
        /// is checked.
        /// </summary>
        public RelayCommand DeleteDeviceCommand =>
        _DeleteDeviceCommand ?? (_DeleteDeviceCommand = new RelayCommand(async () =>
            {
                var selectedDevices = Devices.Where(d => d.Select).ToList();
                await DeleteDevices(selectedDevices);
                UnselectedDevices();
            },
            () => Devices != null && Devices.Count > 0 && Devices.Any(d=> d.Select)));
        #endregion

        #region  DeleteInRowDeviceCommand
        /// <summary>
        /// The master guard applies only when the list holds more than one device. With 3 devices
        /// and the master among the selected ones, a warning is shown and nothing is deleted. A
        /// location's only device can be deleted even if it is master. The guard returns before the
        /// busy flag is set.
        /// </summary>
        private async Task DeleteDevices(List<DeviceModel> selectedDevices)
        {
            if (Devices.Count > 1)
            {
                if (selectedDevices.Any(d => d.IsMaster))
                {
                    _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.MasteDeviceCannotDeleted);
                    return;
                }
            }

            // Unable to delete the device.
            string messageEx = MessagesApp.UnableDeleteDevice;

            try
            {
                // Busy is set before the confirmation dialog, so it stays on while the user
                // answers.
                MessengerBusy.SetBusy(true);

                var question = selectedDevices.Count == 1 ? MessagesApp.YouWillWantRemoveSelectedDevice : MessagesApp.YouWillWantRemoveSelectedDevices;
                // Cancelling leaves the database, Devices and the users list unchanged.
                if (_DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, question))
                {
                    // Deletes one device at a time. If one fails, the devices before it are
                    // already deleted and removed from Devices, the loop stops, and the updated
                    // list is not sent to the users view.
                    foreach (var device in selectedDevices)
                    {
                        await _DataService.DeleteDeviceAsync(device);
                        Devices.Remove(device);
                    }

                    // Tells the users view about the shortened list only after all deletes
                    // succeed.
                    Messenger.Default.Send(Devices.CloneDevicesModel(), MessagesToken.SendDevicesToUsers);
                    RaiseCommandCanExecute();

                }
            }
            catch (SqlException sqlEx)
            {
                // SQL Server uses error number 50000 for errors raised with a message text instead
                // of a message ID.
                if(sqlEx.Number == 50000 )
                {
                    // The message is recognised by its fixed start and end. It is split on "ID"
                    // and "used", so "The device with ID 7 used the some AttendanceLog." gives
                    // ["The device with ", " 7 ", " the some AttendanceLog."]. Element 1 parses to
                    // 7, and the result is "(device with ID 7)".
                    if (sqlEx.Message.StartsWith("The device with ID") && sqlEx.Message.EndsWith("used the some AttendanceLog."))
                    {
                        var textID = "";
                        string[] arrayText = sqlEx.Message.Split(new string[] { "ID", "used" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (arrayText.Length >= 3)
                        {
                            // int.TryParse accepts the surrounding spaces; a parse failure leaves
                            // 0, which gives an empty ID text.
                            int.TryParse(arrayText[1], out int iD);
                            textID = iD == 0 ? "" : $"(device with ID {iD})";
                        }

                        messageEx = MessagesApp.DeviceCannotDeleteBecauseAreAttendanceLogsAssociatedWithThisDevice(textID);
                    }
                    else
                    {
                        // Any other user-raised error is shown with its own text.
                        messageEx = sqlEx.Message;
                    }
                }
                else
                {
                    // For other SQL errors, only the generic message with a prefix is shown and
                    // logged, not the SQL text.
                    messageEx = $"Sourse SqlException{System.Environment.NewLine} {messageEx}";
                }

                this._DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (System.Exception)
            {
                this._DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                // Clears busy on success, cancel and failure alike.
                MessengerBusy.SetBusy(false);
            }
        }

        private RelayCommand<int> _DeleteInRowDeviceCommand;
        /// <summary>
        /// Deletes the single device with the row's ID and leaves the other check marks as they
        /// are.
        /// </summary>
        public RelayCommand<int> DeleteInRowDeviceCommand
                    => _DeleteInRowDeviceCommand ?? (_DeleteInRowDeviceCommand = new RelayCommand<int>(
                           async (id) =>
                           {
                               var selectedDevices = Devices.Where(d => d.ID == id).ToList();
                               await DeleteDevices(selectedDevices);
                           },
                           (id) => Devices != null
              ));
        #endregion

        #region UpdateStatusBtnDeleteCommand
        private RelayCommand _UpdateStatusBtnDeleteCommand;
        /// <summary>
        /// Re-evaluates the three commands whose CanExecute depends on check marks; it can always
        /// run.
        /// </summary>
        public RelayCommand UpdateStatusBtnDeleteCommand
                        => _UpdateStatusBtnDeleteCommand ?? (_UpdateStatusBtnDeleteCommand = new RelayCommand(
                               delegate ()
                               {
                                   DeleteDeviceCommand.RaiseCanExecuteChanged();
                                   UnSelectAllDevicesCommand.RaiseCanExecuteChanged();
                                   DownloadUsersCurrentCommand.RaiseCanExecuteChanged();
                               },
                               () => true
                  ));
        #endregion

        #region RefreshCommand
        private RelayCommand _RefreshCommand;
        /// <summary>
        /// Resetting _LocationIdOld makes the next ChangedSelectedLocationCommand reload even for
        /// the same ID. With no selected location, null reaches LoadDevicesAsync, whose LocationID
        /// access fails inside its try and shows the retrieve-devices error. CanExecute requires at
        /// least one location.
        /// </summary>
        public RelayCommand RefreshCommand
            => _RefreshCommand ?? (_RefreshCommand = new RelayCommand(
                   async () =>
                   {
                       SetZeroOldID();
                       var location = SelectedLocation?.Clone();
                       await LoadDevicesAsync(location);
                       RaiseCommandCanExecute();
                   },
                   () => Locations != null && Locations.Count > 0
      ));


        #endregion

        #region DownloadUsersCurrentCommand
        private RelayCommand _DownloadUsersCurrentCommand;
        /// <summary>
        /// Downloads users for every checked device, then clears all check marks.
        /// </summary>
        public RelayCommand DownloadUsersCurrentCommand =>
        _DownloadUsersCurrentCommand ?? (_DownloadUsersCurrentCommand = new RelayCommand(async () =>
        {
            var selectedDevices = Devices.Where(d => d.Select).ToList();
            await DownloadUsersForCommand(selectedDevices);
            UnselectedDevices();
        },
        () => Devices != null && Devices.Count > 0 && Devices.Any(d => d.Select)));
        #endregion

        #region DownloadUsersCurrentInRowCommand
        /// <summary>
        /// Runs the downloads one after another. DownloadDeviceUsersCurrentAsync catches its own
        /// errors, so one failing device shows its error, is marked DownloadError, and the loop
        /// goes on to the next. Busy turns on and off once per device.
        /// </summary>
        private async Task DownloadUsersForCommand(List<DeviceModel> selectedDevices)
        {
            foreach (var device in selectedDevices)
            {
                await DownloadDeviceUsersCurrentAsync(device);
            }
        }

        private RelayCommand<int> _DownloadUsersCurrentInRowCommand;
        /// <summary>
        /// Same download for the single device with the row's ID, leaving check marks untouched.
        /// </summary>
        public RelayCommand<int> DownloadUsersCurrentInRowCommand
                => _DownloadUsersCurrentInRowCommand ?? (_DownloadUsersCurrentInRowCommand = new RelayCommand<int>(
                       async (id) =>
                       {
                           var selectedDevices = Devices.Where(d => d.ID == id).ToList();
                           await DownloadUsersForCommand(selectedDevices);
                       },
                       (id) => Devices != null
                  ));
        #endregion

        #region UnSelectAllDevicesCommand
        /// <summary>
        /// Only clears the flags; callers that need buttons updated raise CanExecute themselves.
        /// </summary>
        private void UnselectedDevices()
        {
            foreach (var device in Devices)
            {
                device.Select = false;
            }
        }
        #endregion

        #region SelectAllDevicesCommand
        private RelayCommand _SelectAllDevicesCommand;
        /// <summary>
        /// Checks every device, then updates the buttons that depend on check marks; it needs a
        /// non-empty list.
        /// </summary>
        public RelayCommand SelectAllDevicesCommand
           => _SelectAllDevicesCommand ?? (_SelectAllDevicesCommand = new RelayCommand(
                  delegate ()
                  {
                      foreach (var device in Devices)
                      {
                          device.Select = true;
                      }
                      DeleteDeviceCommand.RaiseCanExecuteChanged();
                      DownloadUsersCurrentCommand.RaiseCanExecuteChanged();
                      UnSelectAllDevicesCommand.RaiseCanExecuteChanged();
                  },
                  () => Devices != null && Devices.Count > 0
     ));
        #endregion

        #region UnSelectAllDevicesCommand
        private RelayCommand _UnSelectAllDevicesCommand;
        /// <summary>
        /// Enabled only while at least one device is checked.
        /// </summary>
        public RelayCommand UnSelectAllDevicesCommand
           => _UnSelectAllDevicesCommand ?? (_UnSelectAllDevicesCommand = new RelayCommand(
                  delegate ()
                  {
                      UnselectedDevices();
                      DeleteDeviceCommand.RaiseCanExecuteChanged();
                      DownloadUsersCurrentCommand.RaiseCanExecuteChanged();
                  },
                  () => Devices != null && Devices.Count > 0 && Devices.Any(d => d.Select)
     ));
        #endregion

        #region ChangedSelectedLocationCommand
        private RelayCommand<int> _ChangedSelectedLocationCommand;
        /// <summary>
        /// Skips the load when the ID equals the last one handled. The load uses SelectedLocation,
        /// not the passed ID, so both must refer to the same location.
        /// </summary>
        public RelayCommand<int> ChangedSelectedLocationCommand
                => _ChangedSelectedLocationCommand ?? (_ChangedSelectedLocationCommand = new RelayCommand<int>(
                       async (locationID) =>
                       {
                           if (_LocationIdOld == locationID)
                               return;

                           _LocationIdOld = locationID;
                           await LoadDevicesAsync(SelectedLocation);
                           RaiseCommandCanExecute();
                       },
                       (locationID) => SelectedLocation != null
          ));
        #endregion

        #endregion

        #region Properties       
        /// <summary>
        /// Get or Set Devices 
        /// </summary>
        public ObservableCollection<DeviceModel> Devices
        {
            // MvvmLight's Set with broadcast true also sends a PropertyChangedMessage through the
            // Messenger when the collection is replaced.
            set => Set(() => Devices, ref _Devices, value, true);
            get => _Devices;
        }
        private ObservableCollection<DeviceModel> _Devices;

        /// <summary>
        /// Get or Set SelectedDevice 
        /// </summary>
        public DeviceModel SelectedDevice
        {
            set
            {
                if (_SelectedDevice == value) return;

                 _SelectedDevice = value;

                RaisePropertyChanged(() => SelectedDevice);
                // Selecting a row refreshes the buttons' enabled state.
                RaiseCommandCanExecute();
            }
            get => _SelectedDevice;
        }
        private DeviceModel _SelectedDevice;


        /// <summary>
        /// Get or Set Locations 
        /// </summary>
        public ObservableCollection<Location> Locations
        {
            set => Set(() => Locations, ref _Locations, value, true);
            get => _Locations;
        }
        private ObservableCollection<Location> _Locations;

        /// <summary>
        /// Get or Set SelectedLocation 
        /// </summary>
        public Location SelectedLocation
        {
            set
            {
                if (_SelectedLocation == value) return;

                // Moves the IsSelectedItem flag from the old location to the new one, so only the
                // location set here keeps it.
                if (_SelectedLocation != null)
                    _SelectedLocation.IsSelectedItem = false;

                _SelectedLocation = value;

                if (_SelectedLocation != null)
                    _SelectedLocation.IsSelectedItem = true;

                RaisePropertyChanged(() => SelectedLocation);

                // AddDeviceCommand's CanExecute depends on SelectedLocation being non-null.
                RaiseCommandCanExecute();
            }
            get => _SelectedLocation;
        }
        private Location _SelectedLocation;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the DevicesViewModel class.
        /// </summary>
        public DevicesViewModel(IDataService dataService,
                                IDialogService dialogService,
                                INavigationService navigationService,
                                ILogger logger)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;

            // Registrations are tied to this instance and filtered by token, so only messages sent
            // with these tokens reach the handlers.
            RegisterMessenges();
        }
        #endregion

        #region Private Methods
        private void RegisterMessenges()   // Register Messenger
        {
            // Replaces the locations and selects the first one, or null when the list is empty; in
            // that case Devices is emptied too. The handler does not load devices itself.
            Messenger.Default.Register<IEnumerable<Location>>(this, MessagesToken.SendLocationsToDevices, (locations) =>
            {
                Locations = new ObservableCollection<Location>(locations);
                if (Locations.Count == 0)
                {
                    Devices?.Clear();
                }
                SelectedLocation = Locations.FirstOrDefault();
            });

            Messenger.Default.Register<DeviceModel>(this, MessagesToken.AddDevice, (dm) =>
            {
                // Devices of other locations are ignored; a selected location must exist when this
                // message arrives.
                if (dm.LocationID == SelectedLocation.LocationID)
                {
                    // A new master demotes the current masters, so the location keeps a single
                    // master.
                    if (dm.IsMaster && Devices.Count > 0)
                    {
                        foreach (var master in Devices.Where(d => d.IsMaster)) master.IsMaster = false;
                    }
                    Devices.Add(dm);
                    // Starts the user download without waiting, so the users view gets the list
                    // before the download finishes.
                    DownloadDeviceUsersCurrent(dm);

                    Messenger.Default.Send(Devices.CloneDevicesModel(), MessagesToken.SendDevicesToUsers);
                }
            });

            // Puts the received model in place of the device with the same ID, at the same index,
            // so row order is kept.
            Messenger.Default.Register<DeviceModel>(this, MessagesToken.UpdateDevice, (dm) =>
            {
                if (dm.LocationID == SelectedLocation.LocationID)
                {
                    // The masters are demoted before the lookup, so the old copy of the updated
                    // device is demoted too before it is replaced.
                    if (dm.IsMaster)
                    {
                        foreach (var master in Devices.Where(d => d.IsMaster)) master.IsMaster = false;
                    }

                    var foundDevice = Devices.First(d => d.ID == dm.ID);

                    if (foundDevice != null)
                    {
                        var indexFoundeDevice = Devices.IndexOf(foundDevice);
                        Devices.Remove(foundDevice);
                        Devices.Insert(indexFoundeDevice, dm);
                    }
                    Messenger.Default.Send(Devices.CloneDevicesModel(), MessagesToken.SendDevicesToUsers);
                }
            });

            Messenger.Default.Register<int>(this, MessagesToken.LicenseLimitToDevices, (licenseLimit) =>
            {
                _LicenseLimit = licenseLimit;
            });

            Messenger.Default.Register<ActivationState>(this, MessagesToken.ActivationStateToDevices, (act) =>
            {
                _ActivationState = act;
            });

            Messenger.Default.Register<bool>(this, MessagesToken.IsRefreshDevices, (isRefresh) =>
            {
                // Only true reloads; the reload is not awaited, and false is ignored.
                if (isRefresh)
                {
                     LoadDevices(SelectedLocation);
                }
            });
        }

        /// <summary>
        /// Asks the data service to download the device's users and marks the device Downloading
        /// when the call returns. On any failure, it shows and logs the message and marks the
        /// device DownloadError. It does not rethrow, which lets callers loop over devices.
        /// </summary>
        private async Task DownloadDeviceUsersCurrentAsync(DeviceModel selectedDevice)
        {
            string messageEx = MessagesApp.UnableDownloadDeviceUsersCurrent;
            try
            {
                MessengerBusy.SetBusy(true);
                await _DataService.DownloadDeviceUsersCurrentAsync(selectedDevice.ID);
                   selectedDevice.DownloadUsersStatus = DownloadUsersStatus.Downloading.ToStringEnum();
            }
            catch (SqlException sqlEx)
            {
                if(sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                {
                    messageEx = $"Sourse SqlException{System.Environment.NewLine} {messageEx}";
                }

                this._DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);

                selectedDevice.DownloadUsersStatus = DownloadUsersStatus.DownloadError.ToStringEnum();
            }
            catch (System.Exception)
            {
                // Non-SQL failures add the device ID to the message shown, but not to the logged
                // text.
                this._DialogService.ShowError(MessagesApp.HandPunchServiceTitle, $"{messageEx} with ID = {selectedDevice.ID}");
                _Logger.Error(messageEx);

                selectedDevice.DownloadUsersStatus = DownloadUsersStatus.DownloadError.ToStringEnum();
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Download users currently
        /// </summary>
        /// <param name="selectedDevice"></param>
        private async void DownloadDeviceUsersCurrent(DeviceModel selectedDevice)
        {
            // Lets message handlers start a download without awaiting it; errors are handled
            // inside the awaited method.
            await DownloadDeviceUsersCurrentAsync(selectedDevice);
        }

        /// <summary>
        /// Load device
        /// </summary>
        /// <param name="selectedLocation"></param>
        private async void LoadDevices(Location selectedLocation)
        {
            // Fire-and-forget wrapper used by the IsRefreshDevices handler.
            await LoadDevicesAsync(selectedLocation);
        }

        /// <summary>
        /// Fetches the devices of the location's ID and replaces the Devices collection. On failure
        /// it shows and logs the message and leaves Devices unchanged.
        /// </summary>
        private async Task LoadDevicesAsync(Location selectedLocation)
        {
            string messageEx = MessagesApp.UnableRetrieveDevices;
            try
            {
                MessengerBusy.SetBusy(true);
                var list = await _DataService.GetDevicesAsync(selectedLocation.LocationID);

                // CheckBeginInvokeOnUI assigns at once on the UI thread and queues the assignment
                // otherwise, so the new collection is always set on the UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() => Devices = new ObservableCollection<DeviceModel>(list));
                // Sends a clone of the fetched list, not of Devices, which may not have been
                // replaced yet when queued.
                Messenger.Default.Send(list.CloneDevicesModel(), MessagesToken.SendDevicesToUsers);
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                {
                    messageEx = $"Sourse SqlException{System.Environment.NewLine} {messageEx}";
                }

                this._DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (System.Exception)
            {
                this._DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Returns the next device ID from the data service. On failure it shows and logs the error
        /// and returns 0, which AddDeviceCommand treats as stop.
        /// </summary>
        private async Task<int> GetNextDeviceId()
        {
            string messageEx = MessagesApp.UnableRetrieveNextDeviceId;
            try
            {
                MessengerBusy.SetBusy(true);
                return await _DataService.GetNextDeviceIdAsync();
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 50000)
                {
                    messageEx = sqlEx.Message;
                }
                else
                {
                    messageEx = $"Sourse SqlException{System.Environment.NewLine} {messageEx}";
                }

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (System.Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }

            // Reached only after a caught exception, since a successful call returns inside the
            // try.
            return 0;
        }

        /// <summary>
        /// Command CanExecute Changed
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            // Covers the four commands whose CanExecute depends on the list or the selected
            // location. The select-all, unselect-all and location-change commands are not
            // refreshed here.
            AddDeviceCommand.RaiseCanExecuteChanged();
            DeleteDeviceCommand.RaiseCanExecuteChanged();
            RefreshCommand.RaiseCanExecuteChanged();
            DownloadUsersCurrentCommand.RaiseCanExecuteChanged();
        }

        private void SetZeroOldID()
        {
            // Zero is also the field's starting value, so after a refresh any location ID other
            // than 0 reloads on its next change.
            _LocationIdOld = 0;
        }
        #endregion
    }
}
