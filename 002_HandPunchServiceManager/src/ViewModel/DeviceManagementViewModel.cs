/*
 * Backs the add/edit form for one HandPunch device record and drives it entirely through MvvmLight
 * Messenger. The constructor registers handlers that receive the device, the location list, a
 * license limit and an activation state. SetDevice picks add or edit mode from the received
 * device, fills defaults and shows or hides the matching controls. The mode and checkbox commands
 * rewrite the device's connection, Master and Active fields, and SaveCommand writes through
 * IDataService and then broadcasts tab and result messages. The device must arrive before the
 * locations, because the locations handler reads Device.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class DeviceManagementViewModel : ViewModelBase
    {
        /// <summary>
        /// Injected services, assigned once in the constructor and never replaced.
        /// </summary>
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        /// <summary>
        /// Port names are read once, when the view model is constructed, so ports attached later
        /// are not offered; an empty array leaves SelectedComPort null after SetDevice.
        /// </summary>
        private string[] _ComPortes = SerialPort.GetPortNames();
        /// <summary>
        /// Fixed baud-rate choices; SetDevice preselects BR9600 from this list for every device
        /// before the mode branch.
        /// </summary>
        private BaudRate[] _BaudRates = new BaudRate[]
        {
            BaudRate.BR300,
            BaudRate.BR600,
            BaudRate.BR1200,
            BaudRate.BR2400,
            BaudRate.BR4800,
            BaudRate.BR9600,
            BaudRate.BR19200,
            BaudRate.BR28800,
            BaudRate.BR38400,
            BaudRate.BR56000,
            BaudRate.BR57600,
            BaudRate.BR115200
        };
        /// <summary>
        /// Set by SetDevice; SaveCommand calls AddDeviceAsync for AddDevice and UpdateDeviceAsync
        /// for anything else.
        /// </summary>
        private ModeView _ModeView;
        /// <summary>
        /// Both start collapsed until SetContentUi or SetOldDeviceUI shows the numeric box (TCP/IP)
        /// or the combo box (serial).
        /// </summary>
        private Visibility _VisibleNumericUpDown = Visibility.Collapsed;
        private Visibility _VisibleComboBox = Visibility.Collapsed;
        /// <summary>
        /// Used for new devices and for edited devices with no stored zone; if no system zone has
        /// this id, SelectedTimeZoneInfo is null and saving writes a null TimeZoneId.
        /// </summary>
        private const string _TimeZoneIdDefault = "Eastern Standard Time";
        private ReadOnlyCollection<TimeZoneInfo> _TimeZones = TimeZoneInfo.GetSystemTimeZones();
        /// <summary>
        /// Master flag of the device as it was received in SetDevice, not the checkbox's live
        /// value; the Master and Active commands use it to refuse demotion.
        /// </summary>
        private bool _IsMaster;
        /// <summary>
        /// Zero means not yet known, so CheckLicenseLimitToLimit fetches it; the
        /// LicenseLimitToEditDevice message can also set it directly.
        /// </summary>
        private int _LicenseLimit;
        /// <summary>
        /// Last location id accepted by ChangedSelectedLocationCommand; SetZeroOldID puts it back
        /// to zero.
        /// </summary>
        private int _LocationIdOld;
        /// <summary>
        /// Set only by the ActivationStateToEditDevice message; AllDevicesAreActivated makes
        /// SaveCommand skip the license check.
        /// </summary>
        private ActivationState _ActivationState;

        /// <summary>
        /// This is the Close button's command.
        /// </summary>
        private RelayCommand _CancelCommand;
        /// <summary>
        /// Leaves without saving: re-enables the tabs, selects the Devices tab and reports that no
        /// add/edit item is open. Device itself is not reset.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                // Created on first read and reused; the false argument turns keepTargetAlive off,
                // so MvvmLight holds the delegates through weak references.
                return _CancelCommand ??
                    (_CancelCommand = new RelayCommand(
                    () =>
                    {
                        Messenger.Default.Send(true, MessagesToken.TabsEnable);
                        Messenger.Default.Send(ViewModelNames.Devices, MessagesToken.Tabs);
                        Messenger.Default.Send(false, MessagesToken.IsAddOrEditItemToExit);
                    },
                    () => true, false));
            }
        } // CancelCommand

        /// <summary>
        /// This is the Save button's command.
        /// </summary>
        private RelayCommand _SaveCommand;
        /// <summary>
        /// Can execute only when Device and SelectedLocation are set and Device.Validate() passes.
        /// Changing SelectedLocation re-queries this through RaiseCommandCanExecute, while Device
        /// edits need the view to re-query.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return _SaveCommand ??
                    (_SaveCommand = new RelayCommand(
                    async () =>
                    {
                        // before add or edit
                        Device.TimeZoneId = SelectedTimeZoneInfo?.Id;
                        // id update exception
                        string messageEx = MessagesApp.UnableSaveDevice;
                        // The selected time zone and location are copied into Device first,
                        // because the bound selections are not written to Device on their own.
                        try
                        {
                            // set location
                            Device.LocationID = SelectedLocation.LocationID;

                            // Busy is switched on inside try, so the finally block turns it off on
                            // success, failure and a refused license check alike.
                            MessengerBusy.SetBusy(true);

                            // add or edit
                            if (_ModeView == ModeView.AddDevice)
                            {
                                // After a successful add, tabs are re-enabled and the Devices tab
                                // selected before the result of Device.Clone() is sent with
                                // AddDevice.
                                await _DataService.AddDeviceAsync(Device);

                                Messenger.Default.Send(true, MessagesToken.TabsEnable);
                                Messenger.Default.Send(ViewModelNames.Devices, MessagesToken.Tabs);

                                // after add
                                Messenger.Default.Send(Device.Clone(), MessagesToken.AddDevice);
                            }
                            else
                            {
                                // update
                                bool isSave = true;

                                // The license is checked only when Device.IsChangedActiveToTrue()
                                // reports true and not every device is already activated;
                                // countRestoreDevices 1 counts this device as the one being
                                // activated.
                                if (Device.IsChangedActiveToTrue() && _ActivationState != ActivationState.AllDevicesAreActivated)
                                {
                                    isSave = await CheckLicenseLimitToLimit(countRestoreDevices: 1);
                                }

                                // On a refused check nothing is written and no tab message is
                                // sent; CheckLicenseLimitToLimit has already shown the error
                                // dialog.
                                if (isSave)
                                {
                                    await _DataService.UpdateDeviceAsync(Device);

                                    Messenger.Default.Send(true, MessagesToken.TabsEnable);
                                    Messenger.Default.Send(ViewModelNames.Devices, MessagesToken.Tabs);

                                    // after update
                                    Messenger.Default.Send(Device.Clone(), MessagesToken.UpdateDevice);
                                }
                            }
                        }
                        catch (SqlException se)
                        {
                            // SQL Server uses error number 50000 for RAISERROR with a message
                            // string, so that text is shown to the user as is; other SQL errors
                            // get a prefix in front of the generic message.
                            if (se.Number == 50000)
                            {
                                messageEx = se.Message;
                            }
                            else
                            {
                                messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                            }
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);
                        }
                        catch (Exception e)
                        {
                            string m = e.Message;
                            // For non-SQL exceptions, the dialog and the log show only
                            // MessagesApp.UnableSaveDevice.
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);
                        }
                        finally
                        {
                            // Sent on every outcome, so listeners always learn that the add/edit
                            // item is closed.
                            MessengerBusy.SetBusy(false);
                            Messenger.Default.Send(false, MessagesToken.IsAddOrEditItemToExit);
                        }
                        
                    },
                    () => Device != null &&
                          SelectedLocation != null &&
                          Device.Validate(),
                    false));
            }
        } // SaveCommand

        /// <summary>
        /// Returns true when the active devices counted by the data service plus
        /// countRestoreDevices fit within the license limit, and shows an error dialog otherwise.
        /// Example: limit 5, 3 active, restore 1 gives a total of 4, which is within 5, so it
        /// returns true; limit 5, 5 active, restore 1 gives 6, so it returns false.
        /// </summary>
        private async Task<bool> CheckLicenseLimitToLimit(int countRestoreDevices)
        {
            // A stored limit of zero can't be told apart from "not loaded", so a real limit of
            // zero is fetched again on each call.
            if (_LicenseLimit == 0)
            {
                LicenseLimit license = await _DataService.GetLicenseLimitAsync();
                _LicenseLimit = license.Limit;
            }

            // The active count is fetched on every call and never cached, so it reflects other
            // saves.
            int currentActiveDevices = await _DataService.GetCountActivDevicesAsync();

            int totalActiveDevices = currentActiveDevices + countRestoreDevices;

            bool checkLicenseLimit = totalActiveDevices <= _LicenseLimit;

            if (!checkLicenseLimit)
            {
                // The count offered in the dialog is clamped to zero. Example: limit 5 and total 6
                // give 5 + 1 - 6 = 0; limit 5 and total 8 give -2, shown as 0.
                int result = _LicenseLimit + 1 - totalActiveDevices;
                int availabelToActivate = result < 0 ? 0 : result;
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.YourLicenseSupportsUpTo_X_ActiveDevices_YouCanActivate_Y_Devices(_LicenseLimit, availabelToActivate));
            }

            return checkLicenseLimit;
        }

        /// <summary>
        /// This is the TcpIpChecked button's command.
        /// </summary>
        private RelayCommand _TcpIpCheckedCommand;
        /// <summary>
        /// Selecting TCP/IP runs SetContentUi(true), which resets timeout, address and port to
        /// their defaults and clears the serial fields, also on an existing device.
        /// </summary>
        public RelayCommand TcpIpCheckedCommand
        {
            get
            {
                return _TcpIpCheckedCommand ??
                    (_TcpIpCheckedCommand = new RelayCommand(
                    () =>
                    {
                        SetContentUi(true);
                    },
                    () => true));
            }
        } // TcpIpCheckedCommand

        /// <summary>
        /// This is the SerialChecked button's command.
        /// </summary>
        private RelayCommand _SerialCheckedCommand;
        /// <summary>
        /// Selecting serial runs SetContentUi(false), which copies the current port and baud
        /// selections into Device and clears the IP/host and port fields.
        /// </summary>
        public RelayCommand SerialCheckedCommand
        {
            get
            {
                return _SerialCheckedCommand ??
                    (_SerialCheckedCommand = new RelayCommand(
                    () =>
                    {
                        SetContentUi(false);
                    },
                    () => true));
            }
        } // SerialCheckedCommand

        /// <summary>
        /// This is the ChangedComPort button's command.
        /// </summary>
        private RelayCommand _ChangedComPortCommand;
        /// <summary>
        /// SelectedComPort alone does not change Device; this command copies the selection into
        /// Device.ComPort.
        /// </summary>
        public RelayCommand ChangedComPortCommand
        {
            get
            {
                return _ChangedComPortCommand ??
                    (_ChangedComPortCommand = new RelayCommand(
                    () =>
                    {
                        Device.ComPort = SelectedComPort;
                    },
                    () => true));
            }
        } // ChangedComPortCommand

        /// <summary>
        /// This is the ChangedBaudRate button's command.
        /// </summary>
        private RelayCommand _ChangedBaudRateCommand;
        /// <summary>
        /// Copies the baud selection into Device, which may be null when nothing is selected.
        /// </summary>
        public RelayCommand ChangedBaudRateCommand
        {
            get
            {
                return _ChangedBaudRateCommand ??
                    (_ChangedBaudRateCommand = new RelayCommand(
                    () =>
                    {
                        Device.BaudRate = SelectedBaudRate;
                    },
                    () => true));
            }
        } // ChangedBaudRateCommand

        /// <summary>
        /// This is the CheckedMaster button's command.
        /// </summary>
        private RelayCommand _CheckedMasterCommand;
        /// <summary>
        /// A device received as Master can't be demoted, and promoting a device to Master also
        /// makes it active.
        /// </summary>
        public RelayCommand CheckedMasterCommand
        {
            get
            {
                return _CheckedMasterCommand ??
                    (_CheckedMasterCommand = new RelayCommand(
                    () =>
                    {
                        // Opened device is 'Master'
                        // Master -> nonMaster - deny
                        if (_IsMaster)
                        {
                            // Puts IsMaster back to true (the value of _IsMaster on this branch)
                            // and warns, undoing the checkbox change.
                            Device.IsMaster = _IsMaster;
                            _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.CannotSetDeviceNonMaster);
                            return;
                        }

                        // nonMaster -> Master - permitted
                        // a Master device must be active
                        if (Device.IsMaster == true)
                        {
                            // Keeps the rule that CheckedActiveCommand also holds: a Master device
                            // is always active.
                            Device.Active = true;
                        }
                    },
                    () => true));
            }
        } // CheckedMasterCommand

        /// <summary>
        /// This is the CheckedActive button's command.
        /// </summary>
        private RelayCommand _CheckedActiveCommand;
        /// <summary>
        /// For a device that was Master on load or is Master now, any toggle of Active forces it
        /// back to true and shows the warning; for other devices the toggle stands.
        /// </summary>
        public RelayCommand CheckedActiveCommand
        {
            get
            {
                return _CheckedActiveCommand ??
                    (_CheckedActiveCommand = new RelayCommand(
                    () =>
                    {
                        if (_IsMaster || Device.IsMaster)
                        {
                            Device.Active = true;
                            _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.CannotSetDeviceInactiveBecauseItMaster);
                        }
                    },
                    () => true));
            }
        } // CheckedActiveCommand

        /// <summary>
        /// Set only by SetDevice; the commands and handlers read it without null checks, so
        /// SetDevice must have run first.
        /// </summary>
        public DeviceModel Device
        {
            get { return _Device; }
            set
            {
                if (_Device == value)
                {
                    return;
                }

                _Device = value;
                RaisePropertyChanged(() => Device);
            }
        }

        /// <summary>
        /// Read-only snapshot taken when the view model was constructed.
        /// </summary>
        public string[] ComPortes
        {
            get
            {
                return _ComPortes;
            }
        }
        /// <summary>
        /// Defaults to the first port in SetDevice; serial devices being edited get their stored
        /// port from SetOldDeviceUI.
        /// </summary>
        public string SelectedComPort
        {
            get
            {
                return _SelectedComPort;
            }
            set
            {
                if (_SelectedComPort == value)
                {
                    return;
                }
                _SelectedComPort = value;
                RaisePropertyChanged(() => SelectedComPort);
            }
        }

        public BaudRate[] BaudRates
        {
            get
            {
                return _BaudRates;
            }
        }
        /// <summary>
        /// Nullable because SetOldDeviceUI copies Device.BaudRate, and SetContentUi may store that
        /// null back.
        /// </summary>
        public BaudRate? SelectedBaudRate
        {
            get
            {
                return _SelectedBaudRate;
            }
            set
            {
                if (_SelectedBaudRate == value)
                {
                    return;
                }
                _SelectedBaudRate = value;
                RaisePropertyChanged(() => SelectedBaudRate);
            }
        }

        /// <summary>
        /// Visible in TCP/IP mode; VisibleComboBox below is its serial counterpart, and the two are
        /// always set as a pair.
        /// </summary>
        public Visibility VisibleNumericUpDown
        {
            get
            {
                return _VisibleNumericUpDown;
            }
            set
            {
                if (_VisibleNumericUpDown == value)
                {
                    return;
                }
                _VisibleNumericUpDown = value;
                RaisePropertyChanged(() => VisibleNumericUpDown);
            }
        }
        public Visibility VisibleComboBox
        {
            get
            {
                return _VisibleComboBox;
            }
            set
            {
                if (_VisibleComboBox == value)
                {
                    return;
                }
                _VisibleComboBox = value;
                RaisePropertyChanged(() => VisibleComboBox);
            }
        }

        /// <summary>
        /// Switched between "IP or Host:" and "COM Port:" by the mode methods, together with
        /// Port_BaudRateLabel.
        /// </summary>
        public string Host_ComPortLabel
        {
            get
            {
                return _Host_ComPortLabel;
            }
            set
            {
                if (_Host_ComPortLabel == value)
                {
                    return;
                }
                _Host_ComPortLabel = value;
                RaisePropertyChanged(() => Host_ComPortLabel);
            }
        }
        public string Port_BaudRateLabel
        {
            get
            {
                return _Port_BaudRateLabel;
            }
            set
            {
                if (_Port_BaudRateLabel == value)
                {
                    return;
                }
                _Port_BaudRateLabel = value;
                RaisePropertyChanged(() => Port_BaudRateLabel);
            }
        }

        /// <summary>
        /// "Add new HandPunch" or "Edit HandPunch", set by SetDevice.
        /// </summary>
        public string Header
        {
            get
            {
                return _Header;
            }
            set
            {
                if (_Header == value)
                {
                    return;
                }
                _Header = value;
                RaisePropertyChanged(() => Header);
            }
        }

        /// <summary>
        /// True only in add mode, so the id can't be edited on an existing device.
        /// </summary>
        public bool IsEnabledId
        {
            get
            {
                return _IsEnabledId;
            }
            set
            {
                if (_IsEnabledId == value)
                {
                    return;
                }
                _IsEnabledId = value;
                RaisePropertyChanged(() => IsEnabledId);
            }
        }

        /// <summary>
        /// Both radio flags are set together at the end of SetDevice as opposites of each other.
        /// </summary>
        public bool IsCheckedTcpIP
        {
            get
            {
                return _IsCheckedTcpIP;
            }
            set
            {
                if (_IsCheckedTcpIP == value)
                {
                    return;
                }
                _IsCheckedTcpIP = value;
                RaisePropertyChanged(() => IsCheckedTcpIP);
            }
        }
        public bool IsCheckedSerial
        {
            get
            {
                return _IsCheckedSerial;
            }
            set
            {
                if (_IsCheckedSerial == value)
                {
                    return;
                }
                _IsCheckedSerial = value;
                RaisePropertyChanged(() => IsCheckedSerial);
            }
        }

        public ReadOnlyCollection<TimeZoneInfo> TimeZones
        {
            get
            {
                return _TimeZones;
            }
        }
        /// <summary>
        /// Copied into Device.TimeZoneId only when SaveCommand runs.
        /// </summary>
        public TimeZoneInfo SelectedTimeZoneInfo
        {
            get
            {
                return _SelectedTimeZoneInfo;
            }
            set
            {
                if (_SelectedTimeZoneInfo == value)
                {
                    return;
                }
                _SelectedTimeZoneInfo = value;
                RaisePropertyChanged(() => SelectedTimeZoneInfo);
            }
        }

        /// <summary>
        /// Uses the broadcasting overload, so the change is also sent through Messenger as a
        /// PropertyChangedMessage carrying the old and new collections.
        /// </summary>
        public ObservableCollection<Location> Locations
        {
            get { return _Locations; }
            set
            {
                if (_Locations == value)
                {
                    return;
                }

                var oldValue = _Locations;
                _Locations = value;
                RaisePropertyChanged(() => Locations, oldValue, value, true);
            }
        }

        /// <summary>
        /// SaveCommand can execute only with a location, so each change re-queries its CanExecute.
        /// </summary>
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
                _SelectedLocation = value;
                RaisePropertyChanged(() => SelectedLocation);
                RaiseCommandCanExecute();
            }
        }

        /// <summary>
        /// This is the Changed SelectedLocation button's command.
        /// </summary>
        private RelayCommand<int> _ChangedSelectedLocationCommand;
        /// <summary>
        /// Ignores a repeat of the last location id and otherwise records it and refreshes
        /// SaveCommand; runs only while SelectedLocation is set.
        /// </summary>
        public RelayCommand<int> ChangedSelectedLocationCommand
        {
            get
            {
                return _ChangedSelectedLocationCommand ??
                    (_ChangedSelectedLocationCommand = new RelayCommand<int>(
                    (int locationID) =>
                    {
                        if (_LocationIdOld == locationID)
                        {
                            return;
                        }
                        _LocationIdOld = locationID;
                        RaiseCommandCanExecute();
                    },
                    (int locationID) => SelectedLocation != null, false));
            }
        } // ChangedSelectedLocationCommand

        /// <summary>
        /// The location combo box shows in add mode and the read-only text box in edit mode;
        /// SetDevice always sets the pair as opposites.
        /// </summary>
        public Visibility IsVisibilityLocationCombobox
        {
            get
            {
                return _IsVisibilityLocationCombobox;
            }
            set
            {
                if (_IsVisibilityLocationCombobox == value)
                {
                    return;
                }
                _IsVisibilityLocationCombobox = value;
                RaisePropertyChanged(() => IsVisibilityLocationCombobox);
            }
        }

        public Visibility IsVisibilityLocationTextbox
        {
            get
            {
                return _IsVisibilityLocationTextbox;
            }
            set
            {
                if (_IsVisibilityLocationTextbox == value)
                {
                    return;
                }
                _IsVisibilityLocationTextbox = value;
                RaisePropertyChanged(() => IsVisibilityLocationTextbox);
            }
        }

        /// <summary>
        /// The numeric id editor shows in add mode and the text box in edit mode, matching
        /// IsEnabledId.
        /// </summary>
        public Visibility IsVisibilityDeviceIdNumericUpDown
        {
            get
            {
                return _IsVisibilityDeviceIdNumericUpDown;
            }
            set
            {
                if (_IsVisibilityDeviceIdNumericUpDown == value)
                {
                    return;
                }
                _IsVisibilityDeviceIdNumericUpDown = value;
                RaisePropertyChanged(() => IsVisibilityDeviceIdNumericUpDown);
            }
        }

        public Visibility IsVisibilityDeviceIdTextbox
        {
            get
            {
                return _IsVisibilityDeviceIdTextbox;
            }
            set
            {
                if (_IsVisibilityDeviceIdTextbox == value)
                {
                    return;
                }
                _IsVisibilityDeviceIdTextbox = value;
                RaisePropertyChanged(() => IsVisibilityDeviceIdTextbox);
            }
        }

        /// <summary>
        /// Initializes a new instance of the DeviceManagementViewModel class.
        /// </summary>
        public DeviceManagementViewModel(
            IDataService dataService,
            IDialogService dialogService,
            INavigationService navigationService,
            ILogger logger)
        {
            // Services are stored before the handlers are registered, so no message can arrive
            // before they are set.
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;

            // Registers this instance as the recipient, with no matching unregister in this class.
            RegisterMessenges();
        } // DeviceManagementViewModel

        private void RegisterMessenges()
        {
            // Each received device fully re-initializes the form through SetDevice.
            Messenger.Default.Register<DeviceModel>(this, MessagesToken.UpdateDeviceManager, (DeviceModel dm) =>
            {
                SetDevice(dm);
            });

            // locations
            Messenger.Default.Register<IEnumerable<Location>>(this, MessagesToken.SendLocationsToDeviceManagement, (IEnumerable<Location> locations) =>
            {
                // Device must already be set, and a location must match its LocationID, because
                // SelectedLocation is read on the next line.
                Locations = new ObservableCollection<Location>(locations);
                SelectedLocation = Locations.FirstOrDefault(l => l.LocationID == Device.LocationID);
                Device.LocationName = SelectedLocation.LocationName;
            });

            // Overrides any limit cached earlier by CheckLicenseLimitToLimit.
            Messenger.Default.Register<int>(this, MessagesToken.LicenseLimitToEditDevice, (int licenseLimit) =>
            {
                _LicenseLimit = licenseLimit;
            });

            Messenger.Default.Register<ActivationState>(this, MessagesToken.ActivationStateToEditDevice, (ActivationState act) =>
            {
                _ActivationState = act;
            });
        } // RegisterMessenges

        private void SetDevice(DeviceModel deviceOut)
        {
            // These defaults apply to both modes; SetOldDeviceUI later overwrites them with the
            // stored values for a serial device being edited.
            SelectedBaudRate = BaudRates.FirstOrDefault(b => b == BaudRate.BR9600);
            SelectedComPort = ComPortes?.FirstOrDefault();
            // Records the Master flag before any command can change Device.IsMaster.
            _IsMaster = deviceOut.IsMaster;

            // is new
            if (deviceOut.IsNew())
            {
                // New devices start in TCP/IP mode, with SetContentUi overwriting the connection
                // fields with defaults.
                Device = deviceOut;
                _ModeView = ModeView.AddDevice;
                Header = "Add new HandPunch";
                IsEnabledId = true;
                // default TimeZone
                SelectedTimeZoneInfo = TimeZones.FirstOrDefault(tz => tz.Id == _TimeZoneIdDefault);
                // Written to Device at once so Validate sees a zone; it is null if the default id
                // is missing from the system zones.
                Device.TimeZoneId = SelectedTimeZoneInfo?.Id;

                // ui
                SetContentUi(true);
                IsVisibilityLocationCombobox = Visibility.Visible;
                IsVisibilityLocationTextbox = Visibility.Collapsed;
                IsVisibilityDeviceIdNumericUpDown = Visibility.Visible;
                IsVisibilityDeviceIdTextbox = Visibility.Collapsed;
            }
            else
            {
                // Edit mode keeps the stored connection fields; SetOldDeviceUI only adjusts
                // labels, visibility and the serial selections.
                Device = deviceOut;
                _ModeView = ModeView.EditDevice;
                Header = "Edit HandPunch";
                IsEnabledId = false;
                // set selected
                Device.TimeZoneId = Device.TimeZoneId ?? _TimeZoneIdDefault;
                // If the stored id matches no system zone, the selection is null and saving then
                // writes a null TimeZoneId.
                SelectedTimeZoneInfo = TimeZones.FirstOrDefault(tz => tz.Id == Device.TimeZoneId);
                // ui
                SetOldDeviceUI(deviceOut.IsModeTcpIp);
                IsVisibilityLocationCombobox = Visibility.Collapsed;
                IsVisibilityLocationTextbox = Visibility.Visible;
                IsVisibilityDeviceIdNumericUpDown = Visibility.Collapsed;
                IsVisibilityDeviceIdTextbox = Visibility.Visible;
            }
            // set selected
            IsCheckedTcpIP = Device.IsModeTcpIp;
            // Reads the mode from Device after the branch, so in add mode both flags reflect the
            // TCP/IP mode that SetContentUi(true) just set.
            IsCheckedSerial = !Device.IsModeTcpIp;
        } // SetDevice

        /// <summary>
        /// Changes no connection data on Device; in serial mode it loads Device's stored baud rate
        /// and port into the selections.
        /// </summary>
        private void SetOldDeviceUI(bool isTcpIp)
        {
            if (isTcpIp)
            {
                Host_ComPortLabel = "IP or Host:";
                Port_BaudRateLabel = "Port:";
                VisibleComboBox = Visibility.Collapsed;
                VisibleNumericUpDown = Visibility.Visible;
            }
            else
            {
                SelectedBaudRate = Device.BaudRate;
                SelectedComPort = Device.ComPort;
                Host_ComPortLabel = "COM Port:";
                Port_BaudRateLabel = "Baud Rate:";
                VisibleComboBox = Visibility.Visible;
                VisibleNumericUpDown = Visibility.Collapsed;
            }
        } // SetOldDeviceUI

        /// <summary>
        /// Resets Timeout and Address to their defaults in both modes and raises MinTimeout and
        /// MaxTimeout changes so bindings re-read the timeout range after the mode switch.
        /// </summary>
        private void SetContentUi(bool isTcpIp)
        {
            Device.IsModeTcpIp = isTcpIp;
            Device.Timeout = Device.DefaultTimeout;
            Device.Address = Device.DefaultAddress;
            Device.RaisePropertyChanged(() => Device.MinTimeout);
            Device.RaisePropertyChanged(() => Device.MaxTimeout);
            // set all modeTcpIp
            if (isTcpIp)
            {
                // set null
                Device.ComPort = null;
                // Serial fields are cleared so a TCP/IP device carries no COM settings, and the
                // port is set to Device.DefaultPort.
                Device.BaudRate = null;
                Device.Port = Device.DefaultPort;
                // ui
                Host_ComPortLabel = "IP or Host:";
                Port_BaudRateLabel = "Port:";
                VisibleComboBox = Visibility.Collapsed;
                VisibleNumericUpDown = Visibility.Visible;
            }
            else
            {
                // set serial
                Device.ComPort = SelectedComPort;
                // Uses the current selections: BR9600 and the first port by default, or the stored
                // values when SetOldDeviceUI loaded them, and null if no port exists.
                Device.BaudRate = SelectedBaudRate;
                // set null
                Device.IpOrHost = null;
                // TCP/IP fields are cleared so a serial device carries no host or port.
                Device.Port = null;

                // ui
                Host_ComPortLabel = "COM Port:";
                Port_BaudRateLabel = "Baud Rate:";
                VisibleComboBox = Visibility.Visible;
                VisibleNumericUpDown = Visibility.Collapsed;
            }
        } // SetContentUi

        /// <summary>
        /// SaveCommand is the only command whose CanExecute depends on changing state here.
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            SaveCommand.RaiseCanExecuteChanged();
        } // RaiseCommandCanExecute

        /// <summary>
        /// After this reset, the next ChangedSelectedLocationCommand with any nonzero id passes the
        /// repeat check.
        /// </summary>
        void SetZeroOldID()
        {
            _LocationIdOld = 0;
        }
        #region Field
        /// <summary>
        /// Backing fields for the bindable properties above; each setter raises PropertyChanged
        /// only when the value differs.
        /// </summary>
        private DeviceModel _Device;
        private string _SelectedComPort;
        private BaudRate? _SelectedBaudRate;
        private string _Host_ComPortLabel;
        private string _Port_BaudRateLabel;
        private string _Header;
        private bool _IsEnabledId;
        private bool _IsCheckedTcpIP;
        private bool _IsCheckedSerial;
        private TimeZoneInfo _SelectedTimeZoneInfo;
        private ObservableCollection<Location> _Locations;
        private Location _SelectedLocation;
        private Visibility _IsVisibilityLocationCombobox;
        private Visibility _IsVisibilityLocationTextbox;
        private Visibility _IsVisibilityDeviceIdNumericUpDown;
        private Visibility _IsVisibilityDeviceIdTextbox;
        #endregion
    } // DeviceManagementViewModel
}
