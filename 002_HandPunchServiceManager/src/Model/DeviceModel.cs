/*
 * Holds the editable state of one hand-punch device, plus one user's settings on that device, for
 * WPF data binding. Constructors set up a TCP/IP device, a serial device or a partly filled
 * record, and the property setters raise change notifications only when a value actually changes.
 * The text in DeviceStatus drives the derived members: the status colour, whether the register and
 * cancel commands are enabled, and the cancel button's visibility. SetOldValues records the user
 * fields so that IsChangesItem can detect edits and GetOldValues can restore them. Validation is
 * done both per property through IDataErrorInfo and for the whole record through Validate.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace HandPunchServiceManager.Model
{
    /// <summary>
    /// Observable device row that also reports per-property validation errors to WPF bindings
    /// through IDataErrorInfo.
    /// </summary>
    public class DeviceModel : GalaSoft.MvvmLight.ObservableObject , IDataErrorInfo
    {
        
        private bool _Select;

        #region Device properties
        private int _ID;
        private int _LocationID;
        private bool _Active;
        /// <summary>
        /// Holds the first value ever given to Active. It stays null until the first assignment and
        /// is never overwritten after that, so IsChangedActiveToTrue can compare against it.
        /// </summary>
        private bool? _ActiveOld;
        private string _Name;
        private ushort? _Port;
        private BaudRate? _BaudRate;
        private byte? _Address;
        private byte? _Timeout;
        private string _TimeZoneId;
        private bool _IsModeTcpIp;
        private bool _IsMaster;
        private string _SyncStatus;
        #endregion

        public int MaxPort => 65535;
        public byte MaxAddress => 255;

        /// <summary>
        /// The valid timeout range depends on the connection mode: TCP/IP allows 6 to 30 and serial
        /// allows 10 to 120. Both the indexer and Validate read these bounds, so a timeout that is
        /// valid in one mode can be rejected after IsModeTcpIp is switched.
        /// </summary>
        public byte MinTimeout
        {
            get
            {
                return IsModeTcpIp ? (byte)6 : (byte)10;
            }
        }
        public byte DefaultTimeout
        {
            get
            {
                if (IsModeTcpIp)
                {
                    return 6;
                }
                return 30;
            }
        }
        public byte MaxTimeout
        {
            get
            {
                if (IsModeTcpIp)
                {
                    return 30;
                }
                else
                {
                    return 120;
                }
            }
        }

        /// <summary>
        /// Has no initializer, so it is always 0, the lowest address the validation allows.
        /// </summary>
        public byte DefaultAddress { get; }
        public bool DefaultActive { get; } = true;
        public ushort DefaultPort { get; } = 3001;

        #region Device User properies
        private HandTemplateState _HandTemplateState = HandTemplateState.Initialize;
        
        AccessLevel? _AccessLevelOld;
        AccessLevel? _AccessLevel;
         
        private int? _ThresholdOld;
        private int? _Threshold;

        /// <summary>
        /// These flags are set by SetEnabledRegHandCommand and combined with the DeviceStatus
        /// checks in the IsEnabled getters. They are not exposed directly.
        /// </summary>
        private bool _IsEnabledRegHandCommand = true;
        private bool _IsEnabledCancelRegHandCommand = true;
        private string _ImagePathBtnHandTemplate;
        /// <summary>
        /// These *Old fields are written only by SetOldValues and GetOldValues. IsChangesItem
        /// compares them with the live values.
        /// </summary>
        private string _HandTemplateOld;
        private string _HandTemplate;

        private Visibility _VisibilityBtnHandTemplate = Visibility.Collapsed;
        private SolidColorBrush _ForegroundStatus;
        private string _DeviceStatus;
        private Visibility _VisibilityBtnCancelHandTemplate = Visibility.Hidden;


        private string _UserNameOld;
        private string _UserName;
        private int? _TimeZoneOld;
        private int? _TimeZone;

        private DateTime _ActionTime;
        private DateTime _CompletionTime;
        private string _DownloadUsersStatus;
        private SolidColorBrush _ForegroundDownloadUsersStatus;
        /// <summary>
        /// Holds the message from the most recent indexer lookup, and the Error property returns
        /// it. It reflects only the last column checked, not the whole record.
        /// </summary>
        private string _Error;

        #endregion

        /// <summary>
        /// Builds a TCP/IP device. IsModeTcpIp is set first so that any mode-dependent bounds read
        /// later already see TCP/IP. Each argument is checked in turn, and the first invalid one
        /// throws a DeviceConnectionException with its own error code. Timeout is not set here.
        /// </summary>
        public DeviceModel(string name, string ipOrHost, ushort port, byte deviceAddress)
        {
            IsModeTcpIp = true;

            if (!string.IsNullOrWhiteSpace(name))
                Name = name;
            else
                throw new DeviceConnectionException((int)ErrorCodes.InvalidDeviceName, "Invalid Device Name");


            if (!string.IsNullOrWhiteSpace(ipOrHost))
                IpOrHost = ipOrHost;
            else
                throw new DeviceConnectionException((int)ErrorCodes.InvalidDeviceName, "Invalid IP or Host");


            // A ushort can never be negative, so this check effectively only rejects port 0.
            if (port > 0 && port <= MaxPort)
                Port = port;
            else
                throw new DeviceConnectionException((int)ErrorCodes.InvalidPortNumber, "Invalid Port number");

            if (deviceAddress >= 0)
                Address = deviceAddress;
            else
                throw new DeviceConnectionException((int)ErrorCodes.InvalidDeviceAddress, "Invalid Device Address");
        }

        /// <summary>
        /// Builds a serial device. The COM port is checked before the name, so if both are bad the
        /// caller gets a DeviceDataException rather than a DeviceConnectionException. The comPort
        /// argument must not be null, because ToUpper is called on it directly.
        /// </summary>
        public DeviceModel(string name, string comPort, BaudRate baudRate, byte deviceAddress)
        {
            
            IsModeTcpIp = false;

            // The match ignores case and looks for the text anywhere in the name, so "com3" and
            // "COM12" are both accepted.
            if (comPort.ToUpper().Contains("COM"))
                ComPort = comPort;
            else
                throw new DeviceDataException((int)ErrorCodes.InvalidComPortName, "Invalid ComPort name");

            BaudRate = baudRate;

            if (!string.IsNullOrWhiteSpace(name))
                Name = name;
            else
                throw new DeviceConnectionException((int)ErrorCodes.InvalidDeviceName, "Invalid Device Name");
            
            if (deviceAddress >= 0)
                Address = deviceAddress;
            else
                throw new DeviceConnectionException((int)ErrorCodes.InvalidDeviceAddress, "Invalid Device Address");
        }

        /// <summary>
        /// Builds a record from stored identifiers only. Name stays null, so IsNew returns true for
        /// it. The mode stays serial by default because IsModeTcpIp is not set.
        /// </summary>
        public DeviceModel(int deviceID, bool isMaster, bool isActive, int locationID)
        {
            ID = deviceID;
            IsMaster = isMaster;
            Active = isActive;
            LocationID = locationID;
        }

        /// <summary>
        /// Used by Clone and CloneShort, which fill the members through object initializers.
        /// </summary>
        public DeviceModel()
        {
        }

        /// <summary>
        /// Creates a new TCP/IP device with defaults: active, address 0, port 3001. IsModeTcpIp
        /// must be set before DefaultTimeout is read so that the timeout comes out as 6 rather than
        /// the serial default of 30.
        /// </summary>
        public DeviceModel(int deviceId)
        {
            IsModeTcpIp = true;
            ID = deviceId;
            Active = DefaultActive;
            Address = DefaultAddress;
            Port = DefaultPort;
            Timeout = DefaultTimeout;
        }

        /// <summary>
        /// Creates a light record that links a device to one user. This is the same set of fields
        /// that CloneShort copies.
        /// </summary>
        public DeviceModel(int deviceId, string deviceName, long userID)
        {
            ID = deviceId;
            Name = deviceName;
            UserID = userID;
        }

        public bool Select
        {
            get
            { 
                return _Select;
            }

            set
            {
                if (_Select == value) return;
                _Select = value;
                RaisePropertyChanged(() => Select);
            }
        }

        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                if (_ID == value) return;
                _ID = value;
                RaisePropertyChanged(() => ID);
            }
        }

        public int LocationID
        {
            get
            {
                return _LocationID;
            }

            set
            {
                if (_LocationID == value) return;
                _LocationID = value;
                RaisePropertyChanged(() => LocationID);
            }
        }

        public string LocationName { get; set; }

        public bool Active
        {
            get
            {
                return _Active;
            }
            set
            {
                // The first assignment is remembered even when it equals the current value,
                // because the equality early-return comes after this check. For example, when a
                // constructor sets Active to false, _ActiveOld becomes false for the lifetime of
                // the object.
                if (!_ActiveOld.HasValue)
                    _ActiveOld = value;

                if (_Active == value) return;
                _Active = value;
                RaisePropertyChanged(() => Active);
            }
        }

        /// <summary>
        /// Returns true only if Active was first set to false and is now true. Active must have
        /// been assigned at least once, otherwise reading _ActiveOld.Value throws
        /// InvalidOperationException.
        /// </summary>
        public bool IsChangedActiveToTrue()
        {
            return _ActiveOld.Value == false && _Active == true;
        }

        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                if (_Name == value) return;
                _Name = value;
                RaisePropertyChanged(() => Name);
            }
        }
        public string IpOrHost { get; set; }
        public string ComPort { get; set; }

        public ushort? Port
        {
            get
            {
                return _Port;
            }

            set
            {
                if (_Port == value) return;
                _Port = value;
                RaisePropertyChanged(() => Port);
            }
        }

        public BaudRate? BaudRate
        {
            get
            {
                return _BaudRate;
            }

            set
            {
                if (_BaudRate == value) return;
                _BaudRate = value;
                RaisePropertyChanged(() => BaudRate);
            }
        }

        public byte? Address
        {
            get
            {
                return _Address;
            }

            set
            {
                if (_Address == value) return;
                _Address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        public byte? Timeout
        {
            get
            {
                return _Timeout;
            }

            set
            {
                if (_Timeout == value) return;
                _Timeout = value;
                RaisePropertyChanged(() => Timeout);
            }
        }

        public string TimeZoneId
        {
            get
            {
                return _TimeZoneId;
            }

            set
            {
                if (_TimeZoneId == value) return;
                _TimeZoneId = value;
                RaisePropertyChanged(() => TimeZoneId);
            }
        }

        /// <summary>
        /// Display text derived from IsModeTcpIp. It raises no notification of its own when the
        /// mode changes.
        /// </summary>
        public string ConnectionType
        {
            get
            {
                return IsModeTcpIp ? "TCP/IP" : "Serial";
            }
        }

        /// <summary>
        /// Shows the host for TCP/IP devices and the COM port for serial ones, so a single column
        /// can list either kind.
        /// </summary>
        public string Host_ComPort
        {
            get
            {
                return IsModeTcpIp ? IpOrHost : ComPort;
            }
        }

        public bool IsModeTcpIp
        {
            get
            {
                return _IsModeTcpIp;
            }
            set
            {
                if (_IsModeTcpIp == value) return;
                _IsModeTcpIp = value;
                RaisePropertyChanged(() => IsModeTcpIp);
            }
        }

        public bool IsMaster
        {
            get
            {
                return _IsMaster;
            }

            set
            {
                if (_IsMaster == value) return;
                _IsMaster = value;
                RaisePropertyChanged(() => IsMaster);
            }
        }

        public string SyncStatus
        {
            get
            {
                return _SyncStatus;
            }

            set
            {
                if (_SyncStatus == value) return;
                _SyncStatus = value;
                RaisePropertyChanged(() => SyncStatus);
            }
        }

        #region Device User properties
        
        public AccessLevel? AccessLevel
        {
            get
            {
                return _AccessLevel;
            }

            set
            {
                if (_AccessLevel == value) return;
                _AccessLevel = value;
                RaisePropertyChanged(() => AccessLevel);
            }
        }

        public int? Threshold
        {
            get
            {
                return _Threshold;
            }

            set
            {
                if (_Threshold == value) return;
                _Threshold = value;
                RaisePropertyChanged(() => Threshold);
            }
        }

        public HandTemplateState HandTemplateState
        {
            get
            {
                return _HandTemplateState;
            }

            set
            {
                if (_HandTemplateState == value) return;
                _HandTemplateState = value;
                RaisePropertyChanged(() => HandTemplateState);
                // The image path is computed from HandTemplateState, so the binding has to be told
                // to re-read it whenever the state changes.
                RaisePropertyChanged(() => ImagePathBtnHandTemplate);
            }
        }

        public string ImagePathBtnHandTemplate
        {
            get
            {
                // Only HandExists, HandNotExist and Initialize pick an image. Any other state keeps
                // whatever path was last chosen, and that is null if none has occurred yet.
                if (HandTemplateState == HandTemplateState.HandExists )
                {
                    _ImagePathBtnHandTemplate = "/Images/circle-green.png";
                }
                else if (HandTemplateState == HandTemplateState.Initialize || HandTemplateState == HandTemplateState.HandNotExist)
                {
                    _ImagePathBtnHandTemplate = "/Images/circle-red.png";
                }
                return _ImagePathBtnHandTemplate;
            }
        }

        public string HandTemplate
        {
            get
            {
                return _HandTemplate;
            }
            set
            {
                // Unlike the other setters, this one raises no change notification. A new template
                // only reaches the UI through properties that are recomputed elsewhere, such as
                // HandTemplateState.
                if (HandTemplate == value) return;
                _HandTemplate = value;
            }
        }

        public string DeviceStatus
        {
            get
            {
                return _DeviceStatus;
            }

            set
            {
                if (_DeviceStatus == value) return;
                _DeviceStatus = value;
                RaisePropertyChanged(() => DeviceStatus);
                // ForegroundStatus and both IsEnabled properties are computed from DeviceStatus,
                // so each of them is notified along with it.
                RaisePropertyChanged(() => ForegroundStatus);
                RaisePropertyChanged(() => IsEnabledRegHandCommand);
                RaisePropertyChanged(() => IsEnabledCancelRegHandCommand);
            }
        }

        public SolidColorBrush ForegroundStatus
        {
            get
            {
                // The checks run in order: Ready gives black, Pending gives blue, Error gives red.
                // For example, "Pending (Enrollment)" turns blue. A status that matches none of
                // them keeps the last brush chosen. DeviceStatus must be non-null before this
                // getter is read.
                if (DeviceStatus.Contains(DeviceUserStatus.Ready.ToString()))
                {
                    _ForegroundStatus = Brushes.Black;
                }else if (IsPendingDeviceStatus())
                {
                    _ForegroundStatus = Brushes.Blue;
                }
                else if (DeviceStatus.Contains(DeviceUserStatus.Error.ToString()))
                {
                    _ForegroundStatus = Brushes.Red;
                }
                return _ForegroundStatus;
            }
        }

        /// <summary>
        /// A substring match, so any status text that contains "Pending" counts, whatever action
        /// follows it.
        /// </summary>
        public bool IsPendingDeviceStatus()
        {
            return DeviceStatus.Contains(DeviceUserStatus.Pending.ToString());
        }

        /// <summary>
        /// Registration is allowed when the flag is set and either nothing is pending or the cancel
        /// button is visible. For example, with DeviceStatus "Pending (Enrollment)" and the cancel
        /// button visible, it stays enabled as long as the flag allows it.
        /// </summary>
        public bool IsEnabledRegHandCommand
        {
            get
            {
                return (!IsPendingDeviceStatus() && _IsEnabledRegHandCommand) || (VisibilityBtnCancelHandTemplate == Visibility.Visible && _IsEnabledRegHandCommand);
            }
        }

        /// <summary>
        /// Cancel is available only while the status text shows a pending enrollment and the flag
        /// set by SetEnabledRegHandCommand allows it.
        /// </summary>
        public bool IsEnabledCancelRegHandCommand
        {
            get
            {
                return IsDeviceStatusPendingEnrollment() && _IsEnabledCancelRegHandCommand;
            }
        }

        public long UserID { get; set; }

        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (_UserName == value) return;
                _UserName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public Visibility VisibilityBtnHandTemplate
        {
            get
            {
                return _VisibilityBtnHandTemplate;
            }
            set
            {
                if (_VisibilityBtnHandTemplate == value) return;
                _VisibilityBtnHandTemplate = value;
                RaisePropertyChanged(() => VisibilityBtnHandTemplate);
            }
        }

        public Visibility VisibilityBtnCancelHandTemplate
        {
            get
            {
                return _VisibilityBtnCancelHandTemplate;
            }
            set
            {
                if (_VisibilityBtnCancelHandTemplate == value) return;
                _VisibilityBtnCancelHandTemplate = value;
                RaisePropertyChanged(() => VisibilityBtnCancelHandTemplate);
            }
        }

        public int? TimeZone
        {
            get
            {
                return _TimeZone;
            }

            set
            {
                if (_TimeZone == value) return;
                _TimeZone = value;
                RaisePropertyChanged(() => TimeZone);
            }
        }

        public DateTime ActionTime
        {
            get
            {
                return _ActionTime;
            }

            set
            {
                if (_ActionTime == value) return;
                _ActionTime = value;
                RaisePropertyChanged(() => ActionTime);
            }
        }

        public DateTime CompletionTime
        {
            get
            {
                return _CompletionTime;
            }

            set
            {
                if (_CompletionTime == value) return;
                _CompletionTime = value;
                RaisePropertyChanged(() => CompletionTime);
            }
        }

        public string DownloadUsersStatus
        {
            get
            {
                return _DownloadUsersStatus;
            }

            set
            {
                if (_DownloadUsersStatus == value) return;
                _DownloadUsersStatus = value;
                RaisePropertyChanged(() => DownloadUsersStatus);
                RaisePropertyChanged(() => ForegroundDownloadUsersStatus);
            }
        }

        /// <summary>
        /// Compares the status with the text that ToStringEnum produces for Ready, Downloading and
        /// DownloadError, giving black, blue and red. Any other value keeps the previous brush,
        /// which is null until one of the three has been seen.
        /// </summary>
        public SolidColorBrush ForegroundDownloadUsersStatus
        {
            get
            {
                if (DownloadUsersStatus == HandPunchServiceManager.Model.DownloadUsersStatus.Ready.ToStringEnum())
                {
                    _ForegroundDownloadUsersStatus = Brushes.Black;
                }
                else if (DownloadUsersStatus == HandPunchServiceManager.Model.DownloadUsersStatus.Downloading.ToStringEnum())
                {
                    _ForegroundDownloadUsersStatus = Brushes.Blue;
                }
                else if (DownloadUsersStatus == HandPunchServiceManager.Model.DownloadUsersStatus.DownloadError.ToStringEnum())
                {
                    _ForegroundDownloadUsersStatus = Brushes.Red;
                }
                return _ForegroundDownloadUsersStatus;
            }
        }

        /// <summary>
        /// Works out the hand-template state from the user fields, updates the button visibility,
        /// and clears the user settings when there is no user. A null AccessLevel means the device
        /// has no user.
        /// </summary>
        public void SetStatesFields()
        {
            if (!AccessLevel.HasValue)
            {
                HandTemplateState = HandTemplateState.DeviceHasNoUser;
            }
            else if ((UserName != null && string.IsNullOrWhiteSpace(HandTemplate)) || (UserName == null && string.IsNullOrWhiteSpace(HandTemplate)))
            {
                HandTemplateState = HandTemplateState.HandNotExist;
            }
            else
            {
                HandTemplateState = HandTemplateState.HandExists;
            }

            SetVisibilityBtnHandTemplate();

            // The clearing happens after the state and visibility are set, because the state is
            // worked out from AccessLevel. Once AccessLevel is null, calling this method again
            // gives DeviceHasNoUser again.
            if (HandTemplateState == HandTemplateState.DeviceHasNoUser)
            {
                AccessLevel = null;
                Threshold = null;
                TimeZone = null;
            }
        }
        /// <summary>
        /// Устанавливает значение видимости кнопки загрузки отпечатка
        /// (по умолчанию видимость установлена как Collapsed)
        /// </summary>
        private void SetVisibilityBtnHandTemplate()
        {
            // Any state other than DeviceHasNoUser shows the hand-template button, including
            // HandNotExist.
            if (HandTemplateState == HandTemplateState.DeviceHasNoUser)
            {
                VisibilityBtnHandTemplate = Visibility.Collapsed;
            }
            else
            {
                VisibilityBtnHandTemplate = Visibility.Visible;
            }
        }
        /// <summary>
        /// Устанавливает значение видимости кнопки отмены
        /// загрузки отпечатка на устройство
        /// (по умолчанию видимость установлена как Hidden)
        /// </summary>
        public void SetVisibilityBtnCancelHandTemplate(DeviceUserStatus status)
        {
            // This branch reads the current DeviceStatus text, not the status argument. Callers
            // must therefore update DeviceStatus first, as SetDeviceStatus does. Hidden keeps the
            // button's layout space, while Collapsed removes it.
            if (IsDeviceStatusPendingEnrollment())
            {
                VisibilityBtnCancelHandTemplate = Visibility.Visible;
            }
            else if (status == DeviceUserStatus.PendingEnrollmentOtherDevices)
            {
                VisibilityBtnCancelHandTemplate = Visibility.Hidden;
            }
            else
            {
                VisibilityBtnCancelHandTemplate = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Проверяет ожидают ли устройства загрузки пользователя
        /// </summary>
        public bool IsDeviceStatusPendingEnrollment()
        {
            // Needs both "Pending" and the Enrollment action name in the text. For example,
            // "Pending (Enrollment)" returns true, while "Error (Enrollment)" returns false.
            if (DeviceStatus.Contains(DeviceUserStatus.Pending.ToString()))
            {
                return DeviceStatus.Contains(ActionState.Enrollment.ToString());
            }
            return false;
        }

        /// <summary>
        /// Copies the user's current settings onto this device row. The combined state
        /// HandsExistNotAllDevices is shown here as HandExists, so the row gets the green image.
        /// </summary>
        public void SetChangedFields(DeviceUserCurrent userCurrent)
        {
            UserName = userCurrent.UserName;
            AccessLevel = userCurrent.AccessLevel;
            Threshold = userCurrent.Threshold;
            TimeZone = userCurrent.TimeZone;

            if (userCurrent.HandTemplateState == HandTemplateState.HandsExistNotAllDevices)
            {
                HandTemplateState = HandTemplateState.HandExists;
            }
            else
            {
                HandTemplateState = userCurrent.HandTemplateState;
            }
            
        }

        /// <summary>
        /// Copies only the four user settings. HandTemplate and HandTemplateState are left as they
        /// are.
        /// </summary>
        public void SetChangedFields(DeviceModel device)
        {
            UserName = device.UserName;
            AccessLevel = device.AccessLevel;
            Threshold = device.Threshold;
            TimeZone = device.TimeZone;
        }

        public void SetDeviceStatus(DeviceUserStatus status, ActionState actionState)
        {
            // For PendingEnrollmentOtherDevices and None, DeviceStatus is left unchanged and only
            // the button state is refreshed.
            if (status == DeviceUserStatus.PendingEnrollmentOtherDevices || status == DeviceUserStatus.None)
            {
                SetVisibilityBtnCancelHandTemplate(status);
                SetEnabledRegHandCommand(status);
            }
            else
            {
                // Builds text such as "Pending (Enrollment)". The substring checks and
                // SetDeviceStatusFromError depend on this "Status (Action)" format. It has to be
                // assigned before the visibility call, which reads it.
                DeviceStatus = $"{status} ({actionState})";
                SetVisibilityBtnCancelHandTemplate(status);
                SetEnabledRegHandCommand(status);
            }

        }

        /// <summary>
        /// Updates the two private flags and then notifies both derived properties, because the
        /// flags themselves do not raise notifications.
        /// </summary>
        public void SetEnabledRegHandCommand(DeviceUserStatus status)
        {
            if (status == DeviceUserStatus.PendingEnrollmentOtherDevices ||
                status == DeviceUserStatus.Pending)
            {
                _IsEnabledRegHandCommand = false;
                _IsEnabledCancelRegHandCommand = true;
            }
            else if (status == DeviceUserStatus.None || status != DeviceUserStatus.Pending)
            {
                // Every status that is not PendingEnrollmentOtherDevices or Pending reaches this
                // branch, because the second condition is true for all of them.
                _IsEnabledRegHandCommand = true;
                _IsEnabledCancelRegHandCommand = true;
            }
            RaisePropertyChanged(() => IsEnabledRegHandCommand);
            RaisePropertyChanged(() => IsEnabledCancelRegHandCommand);
        }

        /// <summary>
        /// Turns an error status back into a pending one for the same action. Statuses that are not
        /// errors, or that are not in the "Status (Action)" format, are left unchanged.
        /// </summary>
        public void SetDeviceStatusFromError()
        {
            // Splitting "Error (Enrollment)" on both parentheses and dropping empty pieces gives
            // "Error " and "Enrollment". That is two parts, so the text is rewritten as "Pending
            // (Enrollment)".
            var states = DeviceStatus.Split(new char[] {'(', ')'}, StringSplitOptions.RemoveEmptyEntries);
            if (states.Length == 2)
            {
                if (states[0].Contains(DeviceUserStatus.Error.ToString()))
                {
                    DeviceStatus = $"{DeviceUserStatus.Pending.ToString()} ({states[1]})";
                }
            }
        }

        /// <summary>
        /// Restores the values saved by SetOldValues through the public setters, so the UI is
        /// notified, and then resets the saved copies.
        /// </summary>
        public void GetOldValues()
        {
            UserName = _UserNameOld;
            Threshold = _ThresholdOld;
            AccessLevel = _AccessLevelOld;
            TimeZone = _TimeZoneOld;
            HandTemplate = _HandTemplateOld;

            _UserNameOld = null;
            // After the reset, the text fields and AccessLevel are saved as null, but Threshold
            // and TimeZone are saved as 0. A later IsChangesItem call compares against those
            // values until SetOldValues runs again.
            _ThresholdOld = 0 ;
            _AccessLevelOld = null;
            _TimeZoneOld = 0;
            _HandTemplateOld = null;       
        }

        /// <summary>
        /// Saves the current user settings, including the template, as the baseline for
        /// IsChangesItem and GetOldValues.
        /// </summary>
        public void SetOldValues()
        {
            _UserNameOld = UserName;
            _ThresholdOld = Threshold;
            _AccessLevelOld = AccessLevel;
            _TimeZoneOld = TimeZone;
            _HandTemplateOld = HandTemplate;
        }

        /// <summary>
        /// Returns true if any of the five saved fields differs from its live value. Nullable
        /// fields compare equal when both are null.
        /// </summary>
        public bool IsChangesItem()
        {
            return !(UserName == _UserNameOld && Threshold == _ThresholdOld &&
                    AccessLevel == _AccessLevelOld && TimeZone == _TimeZoneOld &&
                    HandTemplate == _HandTemplateOld);
        }

        /// <summary>
        /// A record is treated as new only while Name is null. An empty string does not count as
        /// new.
        /// </summary>
        public bool IsNew()
        {
            return Name == null;
        }

        #endregion


        /// <summary>
        /// Returns the message from the most recent indexer call, not a summary of every property.
        /// </summary>
        public string Error => _Error;
        /// <summary>
        /// WPF calls this with a property name when it validates a binding. An empty string means
        /// the value is valid, and names not listed in the switch are always valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = string.Empty;

                switch (columnName)
                {
                    case "ID":
                        if (ID < 1 || ID > Int32.MaxValue)
                        {
                            error = "Invalid Device ID";
                        }
                        break;

                    case "Name":
                        // The length checks are lifted comparisons, so a null Name gives null, the
                        // test is false, and a null Name reports no error here. The same applies
                        // to IpOrHost.
                        if (Name?.Length < 1 || Name?.Length > 100)
                        {
                            error = "Invalid Device Name";
                        }
                        break;

                    case "IpOrHost":

                        if (IpOrHost?.Length < 1 || IpOrHost?.Length > 250)
                        {
                            error = "Invalid Device Ip or Host";
                        }
                        break;

                    case "Port":
                        if (Port == null || Port <= 0 || Port > MaxPort)
                        {
                            error = "Invalid Port number";
                        }
                        break;

                    case "BaudRate":
                        if (BaudRate == null)
                        {
                            error = "Invald Baud Rate";
                        }
                        break;

                    case "ComPort":
                        if (ComPort == null)
                        {
                            error = "COM Port invalid";
                        }
                        break;

                    case "Address":

                        if (Address == null || Address < 0 || Address > MaxAddress)
                        {
                            error = "Invalid Device Address";
                        }
                        break;

                    case "Timeout":

                        // For example, in TCP/IP mode a timeout of 8 is valid, but in serial mode
                        // the same value is below the minimum of 10 and reports an error.
                        if (Timeout == null || Timeout < MinTimeout || Timeout > MaxTimeout)
                        {
                            error = "Invalid Timeout";
                        }
                        break;
                }

                // Caching the message lets the Error property return the result of the most recent
                // lookup.
                _Error = error;
                return error;
            }
        }

        /// <summary>
        /// Checks the whole record. The mode is decided by BaudRate: when it is set, the device is
        /// serial, IpOrHost must be blank and ComPort must exist. Otherwise it is TCP/IP and needs
        /// a host and a port from 1 to 65535. ID, Name, Address, Timeout within the range for
        /// IsModeTcpIp, and TimeZoneId are always required.
        /// </summary>
        public bool Validate()
        {
            return (ID > 0 && !string.IsNullOrWhiteSpace(Name) &&
                ((BaudRate != null && string.IsNullOrWhiteSpace(IpOrHost)) ||
                (BaudRate == null && !string.IsNullOrWhiteSpace(IpOrHost))) &&
                ((BaudRate != null && ComPort != null || BaudRate == null && Port != null && Port > 0 && Port <= MaxPort)) &&
                (Address != null && Address >= 0 && Address <= MaxAddress) &&
                (Timeout != null && Timeout >= MinTimeout && Timeout <= MaxTimeout) &&
                !string.IsNullOrWhiteSpace(TimeZoneId)
                );
        }

        /// <summary>
        /// Copies the device and user fields into a new instance through the notifying setters. The
        /// saved *Old values, LocationName and the button flags are not copied. Setting Active
        /// records the copied value as the clone's first Active value.
        /// </summary>
        public DeviceModel Clone()
        {
            return new DeviceModel
            {
                ID = ID,
                LocationID = LocationID,
                Active = Active,
                Name = Name,
                IpOrHost = IpOrHost,
                ComPort = ComPort,
                Port = Port,
                BaudRate = BaudRate,
                Address = Address,
                Timeout = Timeout,
                IsModeTcpIp = IsModeTcpIp,
                TimeZoneId = TimeZoneId,
                IsMaster = IsMaster,
                SyncStatus = SyncStatus,
                UserID = UserID,
                UserName = UserName,
                Threshold = Threshold,
                TimeZone = TimeZone,
                AccessLevel = AccessLevel,
                HandTemplateState = HandTemplateState,
                HandTemplate = HandTemplate,
                DownloadUsersStatus = DownloadUsersStatus,
                DeviceStatus = DeviceStatus
            };
        }

        /// <summary>
        /// Copies only the identifiers and user link, matching the three-argument constructor. Any
        /// other field the caller needs has to be set separately.
        /// </summary>
        public DeviceModel CloneShort()
        {
            return new DeviceModel
            {
                ID = ID,
                Name = Name,
                UserID = UserID
            };
        }

    }
}
