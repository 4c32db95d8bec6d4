/*
 * Models one user row whose settings are spread over several devices. It exposes WPF-bindable
 * properties that raise change notifications, and derived brushes and image paths are recomputed
 * on every read. Setters of AccessLevel, Threshold, TimeZone, UserStatus and HandTemplateState
 * also announce their dependent color or image property. Editing follows a fixed order:
 * SetOldValues snapshots the user and its devices, the ActionMenu setter switches between text and
 * edit controls, IsChangesItem compares against the snapshot, and GetOldValues restores it on
 * cancel. CalculationFieldsToSimulatedData folds per-device values into one value per field, using
 * Mismatch, -1 or HandsExistNotAllDevices when devices disagree.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace HandPunchServiceManager.Model
{
    /// <summary>
    /// The IDataErrorInfo indexer validates ID and UserName and stores its results in fields that
    /// Validate later reads.
    /// </summary>
    public class DeviceUserCurrent : ObservableObject, IDataErrorInfo
    {
        private bool _Select;
        private long _ID;

        /// <summary>
        ///     Id реплики
        /// </summary>
        private int _LocationID;

        /// <summary>
        /// The *Old fields hold the snapshot taken by SetOldValues and restored by GetOldValues.
        /// </summary>
        private string _UserNameOld;
        private string _UserName;

        /// <summary>
        ///     Для договления данных в таблице и их загрузки
        /// </summary>
        private ObservableCollection<AccessLevel> _AccessLevels =
            new ObservableCollection<AccessLevel>(AccessLevelExtentions.ToListEnum(AccessLevel.Enroller));

        private AccessLevel _AccessLevelOld;
        private AccessLevel _AccessLevel;

        /// <summary>
        /// Access level shows as text by default; the combobox appears only in edit mode.
        /// </summary>
        private Visibility _VisibilityTextBlockAccessLevel = Visibility.Visible;
        private Visibility _VisibilityComboboxAccessLevel = Visibility.Collapsed;

        private int _ThresholdOld;
        private int _Threshold;
        private HandTemplateState _HandTemplateState;
        private string _ImagePathBtnHandTemplate;


        private DeviceUserStatus _UserStatus;
        private ObservableCollection<DeviceModel> _Devices;

        /// <summary>
        /// Each brush field only caches what its getter last computed; the getters recompute on
        /// every read.
        /// </summary>
        private SolidColorBrush _ForegroundStatus;
        private SolidColorBrush _ForegroundAccessLevel;
        private SolidColorBrush _ForegroundThreshold;
        private SolidColorBrush _ForegroundTimeZone;

        /// <summary>
        /// Both threshold controls start collapsed, so neither shows until the ActionMenu setter or
        /// one of the visibility methods runs.
        /// </summary>
        private Visibility _VisibilityTextBlockThreshold = Visibility.Collapsed;
        private Visibility _VisibilityNumericUpDownThreshold = Visibility.Collapsed;

        private int _TimeZoneOld;
        private int _TimeZone;

        private ObservableCollection<ActionMenu> _ActionsMenu;
        /// <summary>
        /// The previous ActionMenu value, written by the ActionMenu setter just before the new one
        /// is stored.
        /// </summary>
        public ActionMenu ActionMenuOld;
        private ActionMenu _Action;

        /// <summary>
        /// A per-instance list of all ActionMenu values. SetActionsMenuDependingOnConditions
        /// removes Start from it for good and copies it before pruning the entries for this row.
        /// </summary>
        private List<ActionMenu> _ActionsMenuBase =
            new List<ActionMenu>(ExtensionsModel.AsListToEnum<ActionMenu>(typeof(ActionMenu)));

        private Visibility _VisibilityActionMenu;
        private Visibility _VisibilityBtnsCancelSave = Visibility.Collapsed;
        private DateTime _ActionTime;


        public bool Select
        {
            get
            {
                return _Select;
            }
            set
            {
                if (_Select == value)
                    return;
                _Select = value;
                RaisePropertyChanged(() => Select);
            }
        }

        /// <summary>
        ///     Unique user ID
        /// </summary>
        public long ID
        {
            get
            {
                return _ID;
            }
            set
            {
                if (_ID == value)
                    return;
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
                if (_LocationID == value)
                    return;
                _LocationID = value;
                RaisePropertyChanged(() => LocationID);
            }
        }

        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (_UserName == value)
                    return;
                _UserName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        ///     For loading Access Level combobox
        /// </summary>
        public ObservableCollection<AccessLevel> AccessLevels
        {
            get
            {
                return _AccessLevels;
            }
        }

        public AccessLevel AccessLevel
        {
            get
            {
                return _AccessLevel;
            }
            set
            {
                if (_AccessLevel == value)
                    return;
                _AccessLevel = value;
                RaisePropertyChanged(() => AccessLevel);
                RaisePropertyChanged(() => ForegroundAccessLevel);
            }
        }

        public Visibility VisibilityComboboxAccessLevel
        {
            get { return _VisibilityComboboxAccessLevel; }
            set
            {
                if (_VisibilityComboboxAccessLevel == value)
                    return;
                _VisibilityComboboxAccessLevel = value;
                RaisePropertyChanged(() => VisibilityComboboxAccessLevel);
            }
        }

        public Visibility VisibilityTextBlockAccessLevel
        {
            get { return _VisibilityTextBlockAccessLevel; }
            set
            {
                if (_VisibilityTextBlockAccessLevel == value)
                    return;
                _VisibilityTextBlockAccessLevel = value;
                RaisePropertyChanged(() => VisibilityTextBlockAccessLevel);
            }
        }

        /// <summary>
        ///     Threshold
        /// </summary>
        public int Threshold
        {
            get
            {
                return _Threshold;
            }
            set
            {
                if (_Threshold == value)
                    return;
                // The stored value always ends up as 0, -1 or at least 30. Inputs from 1 to 29
                // snap by direction: stepping down from 40 to 29 gives 0, and stepping up from 0
                // to 1 gives 30. This first branch keeps 0 entered over -1 (devices disagree) at
                // 0; otherwise 0 > -1 would snap it to 30. An input of -1 passes through the last
                // branch. No upper limit is applied here; RestrictionIsPerformedThreshold checks
                // 250.
                if (value == 0 && _Threshold == -1)
                {
                    _Threshold = 0;
                }
                else if (value < 30 && value < _Threshold && value != -1)
                {
                    _Threshold = 0;
                }
                else if (value < 30 && value > _Threshold && value != -1)
                {
                    _Threshold = 30;
                }
                else
                {
                    _Threshold = value;
                }
                // Raising the change after clamping lets the binding read back the snapped value,
                // for example 30 instead of 5.
                RaisePropertyChanged(() => Threshold);
                RaisePropertyChanged(() => ForegroundThreshold);
            }
        }


        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this accepts 0 or 30 through 250 inclusive; -1 and
        /// 251 or more fail.
        /// </summary>
        public bool RestrictionIsPerformedThreshold()
        {
            return Threshold == 0 || Threshold >= 30 && !(Threshold > 250);
        }

        public HandTemplateState HandTemplateState
        {
            get
            {
                return _HandTemplateState;
            }
            set
            {
                if (_HandTemplateState == value)
                    return;
                _HandTemplateState = value;
                RaisePropertyChanged(() => HandTemplateState);
                RaisePropertyChanged(() => ImagePathBtnHandTemplate);
            }
        }

        public string ImagePathBtnHandTemplate
        {
            get
            {
                // States not listed here, such as DeviceHasNoUser, leave the previously returned
                // path in place, which is null before any match.
                switch (HandTemplateState)
                {
                    case HandTemplateState.HandsExistNotAllDevices:
                        _ImagePathBtnHandTemplate = "/Images/circle-red-green.png";
                        break;
                    case HandTemplateState.HandExists:
                        _ImagePathBtnHandTemplate = "/Images/circle-green.png";
                        break;
                    case HandTemplateState.HandNotExist:
                        _ImagePathBtnHandTemplate = "/Images/circle-red.png";
                        break;
                }
                return _ImagePathBtnHandTemplate;
            }
        }

        /// <summary>
        ///     Данные руки
        /// </summary>
        public string HandTemplate { get; set; }

        public DeviceUserStatus UserStatus
        {
            get
            {
                return _UserStatus;
            }
            set
            {
                if (_UserStatus == value)
                    return;
                _UserStatus = value;
                RaisePropertyChanged(() => UserStatus);
                RaisePropertyChanged(() => ForegroundStatus);
            }
        }

        public ObservableCollection<DeviceModel> Devices
        {
            get
            {
                return _Devices;
            }
            set
            {
                if (_Devices == value)
                    return;
                _Devices = value;
                RaisePropertyChanged(() => Devices);
                // Notifying UserStatus lets status bindings re-read after the device list is
                // replaced.
                RaisePropertyChanged(() => UserStatus);
            }
        }

        /// <summary>
        ///     Цвет для статуса устройств
        /// </summary>
        public SolidColorBrush ForegroundStatus
        {
            get
            {
                // The status is compared by name for "OK". "OK" and None give black, Pending gives
                // blue and Error gives red. Any other status returns the last brush computed,
                // which is null before the first match.
                if (UserStatus.ToString() == "OK" || UserStatus == DeviceUserStatus.None)
                {
                    _ForegroundStatus = Brushes.Black;
                }
                else if (UserStatus == DeviceUserStatus.Pending)
                {
                    _ForegroundStatus = Brushes.Blue;
                }
                else if (UserStatus == DeviceUserStatus.Error)
                {
                    _ForegroundStatus = Brushes.Red;
                }
                return _ForegroundStatus;
            }
        }

        /// <summary>
        ///     Цвет для отображения уровня доступа
        /// </summary>
        public SolidColorBrush ForegroundAccessLevel
        {
            get
            {
                // Mismatch, which CalculationFieldsToSimulatedData sets when devices disagree, is
                // drawn red.
                if (AccessLevel == AccessLevel.Mismatch)
                {
                    _ForegroundAccessLevel = Brushes.Red;
                }
                else
                {
                    _ForegroundAccessLevel = Brushes.Black;
                }
                return _ForegroundAccessLevel;
            }
        }

        /// <summary>
        ///     Цвет для отображения уровня порога распознавания руки 
        /// </summary>
        public SolidColorBrush ForegroundThreshold
        {
            get
            {
                // -1 marks thresholds that differ between devices and is drawn red.
                if (Threshold == -1)
                {
                    _ForegroundThreshold = Brushes.Red;
                }
                else
                {
                    _ForegroundThreshold = Brushes.Black;
                }
                return _ForegroundThreshold;
            }
        }

        /// <summary>
        ///     Цвет для зоны раздрешения установки руки 
        /// </summary>
        public SolidColorBrush ForegroundTimeZone
        {
            get
            {
                // -1 is drawn red, following the same convention as Threshold.
                if (TimeZone == -1)
                {
                    _ForegroundTimeZone = Brushes.Red;
                }
                else
                {
                    _ForegroundTimeZone = Brushes.Black;
                }
                return _ForegroundTimeZone;
            }
        }

        public Visibility VisibilityTextBlockThreshold
        {
            get { return _VisibilityTextBlockThreshold; }
            set
            {
                if (_VisibilityTextBlockThreshold == value)
                    return;
                _VisibilityTextBlockThreshold = value;
                RaisePropertyChanged(() => VisibilityTextBlockThreshold);
            }
        }

        public Visibility VisibilityNumericUpDownThreshold
        {
            get { return _VisibilityNumericUpDownThreshold; }
            set
            {
                if (_VisibilityNumericUpDownThreshold == value)
                    return;
                _VisibilityNumericUpDownThreshold = value;
                RaisePropertyChanged(() => VisibilityNumericUpDownThreshold);
            }
        }

        /// <summary>
        ///     The time zone.
        /// </summary>
        public int TimeZone
        {
            get
            {
                return _TimeZone;
            }
            set
            {
                if (_TimeZone == value)
                    return;

                _TimeZone = value;
                RaisePropertyChanged(() => TimeZone);
                RaisePropertyChanged(() => ForegroundTimeZone);
            }
        }

        public ObservableCollection<ActionMenu> ActionsMenu
        {
            get
            {
                return _ActionsMenu;
            }
            set
            {
                // No notification is raised here; SetActionsMenuDependingOnConditions raises it
                // once after pruning the new collection.
                if (_ActionsMenu == value)
                    return;
                _ActionsMenu = value;
            }
        }

        public ActionMenu ActionMenu
        {
            get
            {
                return _Action;
            }
            set
            {
                // Keeps the previous value in ActionMenuOld and applies the edit or view layout
                // before notifying. IsSelectedItem must already be true for Edit to open edit
                // mode.
                if (_Action == value)
                    return;
                ActionMenuOld = _Action;
                _Action = value;
                SetVisibilityFieldsDependingActionMenu(_Action);
                RaisePropertyChanged(() => ActionMenu);
            }
        }

        /// <summary>
        /// Read by the visibility methods; setting it raises no notification.
        /// </summary>
        public bool IsSelectedItem
        {
            get; set;
        }


        /// <summary>
        ///     Установить меню действий в зависимости от условий
        /// </summary>
        public void SetActionsMenuDependingOnConditions(int numberOfLocations)
        {
            // Start is removed from the per-instance base list, so it never appears in a later
            // menu for this row.
            _ActionsMenuBase.Remove(ActionMenu.Start);
            ActionsMenu = new ObservableCollection<ActionMenu>(_ActionsMenuBase);

            // When any field is flagged as differing between devices, hand synchronization and
            // restore from backup are hidden. For example, a user with one device at a single
            // location and a status other than Error loses SynchronizeHand, SynchronizeUser,
            // ResetAction and CopyTo.
            if (AccessLevel == AccessLevel.Mismatch ||
                Threshold == -1 ||
                TimeZone == -1)
            {
                ActionsMenu.Remove(ActionMenu.SynchronizeHand);
                ActionsMenu.Remove(ActionMenu.RestoreFromBackup);
            }
            // Devices must be non-null here and below.
            if (HandTemplateState == HandTemplateState.HandNotExist ||
                Devices.Count == 1)
            {
                ActionsMenu.Remove(ActionMenu.SynchronizeHand);
            }

            if (Devices.Count == 1)
            {
                ActionsMenu.Remove(ActionMenu.SynchronizeUser);
            }

            // ResetAction is offered only while the status is Error.
            if (UserStatus != DeviceUserStatus.Error)
            {
                ActionsMenu.Remove(ActionMenu.ResetAction);
            }

            // A single location leaves no target for CopyTo.
            if (numberOfLocations == 1)
            {
                ActionsMenu.Remove(ActionMenu.CopyTo);
            }

            RaisePropertyChanged(() => ActionsMenu);
        }

        public void SetVisibilityBtnCancelDevices()
        {
            // Only the first device found in pending enrollment counts. With none, every device
            // gets the None cancel-button state. Otherwise that device keeps None for its cancel
            // button and the others get PendingEnrollmentOtherDevices, and every device gets
            // PendingEnrollmentOtherDevices for its registration command.
            var deviceWithStatusPendingEnrollment = Devices.FirstOrDefault(d => d.IsDeviceStatusPendingEnrollment());
            // нет устройств со статусом - Pending Enrollment
            if (deviceWithStatusPendingEnrollment == null)
            {
                foreach (var device in Devices)
                {
                    device.SetVisibilityBtnCancelHandTemplate(DeviceUserStatus.None);
                }
            }
            // есть устройство со статусом - Pending Enrollment
            else
            {
                var idDeviceStatusPendingEnrollment = deviceWithStatusPendingEnrollment.ID;
                foreach (DeviceModel device in Devices)
                {
                    if (device.ID == idDeviceStatusPendingEnrollment)
                    {
                        device.SetVisibilityBtnCancelHandTemplate(DeviceUserStatus.None);
                        device.SetEnabledRegHandCommand(DeviceUserStatus.PendingEnrollmentOtherDevices);
                    }
                    else
                    {
                        device.SetVisibilityBtnCancelHandTemplate(DeviceUserStatus.PendingEnrollmentOtherDevices);
                        device.SetEnabledRegHandCommand(DeviceUserStatus.PendingEnrollmentOtherDevices);
                    }
                }
            }
        }

        /// <summary>
        ///     Назначить видимость полей в зависимости от выбора меню действий
        /// </summary>
        /// <param name="actionMenu"></param>
        private void SetVisibilityFieldsDependingActionMenu(ActionMenu actionMenu)
        {
            // Edit mode needs both Edit and a selected row. Any other combination, including Edit
            // on an unselected row, gives the view layout with the action menu visible.
            if (Equals(actionMenu, ActionMenu.Edit) && IsSelectedItem)
            {
                VisibilityActionMenu = Visibility.Collapsed;
                VisibilityBtnsCancelSave = Visibility.Visible;
                VisibilityTextBlockAccessLevel = Visibility.Collapsed;
                VisibilityComboboxAccessLevel = Visibility.Visible;
                VisibilityTextBlockThreshold = Visibility.Collapsed;
                VisibilityNumericUpDownThreshold = Visibility.Visible;
            }
            else
            {
                VisibilityActionMenu = Visibility.Visible;
                VisibilityBtnsCancelSave = Visibility.Collapsed;
                VisibilityTextBlockAccessLevel = Visibility.Visible;
                VisibilityComboboxAccessLevel = Visibility.Collapsed;
                VisibilityTextBlockThreshold = Visibility.Visible;
                VisibilityNumericUpDownThreshold = Visibility.Collapsed;
            }
        }

        /// <summary>
        ///     Для режима редактирования одной строки
        /// </summary>
        public void SetFieldsDependingActionMenuForEditingOneRow()
        {
            // The edit branch matches the private method, but the else branch also hides the
            // action menu. Rows not being edited therefore offer no actions while one row is in
            // edit mode.
            if (Equals(ActionMenu, ActionMenu.Edit) && IsSelectedItem)
            {
                VisibilityActionMenu = Visibility.Collapsed;
                VisibilityBtnsCancelSave = Visibility.Visible;
                VisibilityTextBlockAccessLevel = Visibility.Collapsed;
                VisibilityComboboxAccessLevel = Visibility.Visible;
                VisibilityTextBlockThreshold = Visibility.Collapsed;
                VisibilityNumericUpDownThreshold = Visibility.Visible;
            }
            else
            {
                VisibilityActionMenu = Visibility.Collapsed;
                VisibilityBtnsCancelSave = Visibility.Collapsed;
                VisibilityTextBlockAccessLevel = Visibility.Visible;
                VisibilityComboboxAccessLevel = Visibility.Collapsed;
                VisibilityTextBlockThreshold = Visibility.Visible;
                VisibilityNumericUpDownThreshold = Visibility.Collapsed;
            }
        }

        /// <summary>
        ///     Для режима редактирования одной строки - после сохранения изменений
        /// </summary>
        public void SetFieldsDependingActionMenuAfterEditingOneRow()
        {
            // Uses the same layout rules as SetVisibilityFieldsDependingActionMenu, so action
            // menus come back on rows that are not in edit mode.
            if (Equals(ActionMenu, ActionMenu.Edit) && IsSelectedItem)
            {
                VisibilityActionMenu = Visibility.Collapsed;
                VisibilityBtnsCancelSave = Visibility.Visible;
                VisibilityTextBlockAccessLevel = Visibility.Collapsed;
                VisibilityComboboxAccessLevel = Visibility.Visible;
                VisibilityTextBlockThreshold = Visibility.Collapsed;
                VisibilityNumericUpDownThreshold = Visibility.Visible;
            }
            else
            {
                VisibilityActionMenu = Visibility.Visible;
                VisibilityBtnsCancelSave = Visibility.Collapsed;
                VisibilityTextBlockAccessLevel = Visibility.Visible;
                VisibilityComboboxAccessLevel = Visibility.Collapsed;
                VisibilityTextBlockThreshold = Visibility.Visible;
                VisibilityNumericUpDownThreshold = Visibility.Collapsed;
            }
        }

        public Visibility VisibilityActionMenu
        {
            get { return _VisibilityActionMenu; }
            set
            {
                if (_VisibilityActionMenu == value)
                    return;
                _VisibilityActionMenu = value;
                RaisePropertyChanged(() => VisibilityActionMenu);
            }
        }

        public Visibility VisibilityBtnsCancelSave
        {
            get { return _VisibilityBtnsCancelSave; }
            set
            {
                if (_VisibilityBtnsCancelSave == value)
                    return;
                _VisibilityBtnsCancelSave = value;
                RaisePropertyChanged(() => VisibilityBtnsCancelSave);
            }
        }

        /// <summary>
        ///     Дата последней операции
        /// </summary>
        public DateTime ActionTime
        {
            get
            {
                return _ActionTime;
            }
            set
            {
                if (_ActionTime == value)
                    return;
                _ActionTime = value;
                RaisePropertyChanged(() => ActionTime);
            }
        }

        /// <summary>
        /// An empty collection lets Count, foreach and LINQ over Devices work before any device is
        /// added.
        /// </summary>
        public DeviceUserCurrent()
        {
            Devices = new ObservableCollection<DeviceModel>();
        }

        public DeviceUserCurrent(int locationID, int deviceUserId, List<DeviceModel> devices)
        {
            ID = deviceUserId;
            LocationID = locationID;
            // The list is copied into a new collection, but the DeviceModel objects themselves are
            // shared with the caller.
            Devices = new ObservableCollection<DeviceModel>(devices);
        }

        public DeviceUserCurrent Clone()
        {
            // Assigns through the setters, so Threshold is clamped again; stored values of 0, -1
            // or 30 and up pass through unchanged. ActionsMenu refers to the same collection,
            // while each device is cloned. Select, ActionMenu, ActionTime, IsSelectedItem and the
            // old-value snapshot are not carried over.
            return new DeviceUserCurrent
                   {
                       ID = ID,
                       LocationID = LocationID,
                       UserName = UserName,
                       ActionsMenu = ActionsMenu,                       
                       AccessLevel = AccessLevel,
                       UserStatus = UserStatus,
                       Threshold = Threshold,
                       TimeZone = TimeZone,
                       HandTemplateState = HandTemplateState,
                       HandTemplate = HandTemplate,
                       Devices = new ObservableCollection<DeviceModel>(Devices.Select(d => d.Clone()).ToList())
                   };
        }

        /// <summary>
        ///     Устанавливаем значение даты последней операции из последней операции устройства
        /// </summary>
        public void SetActionTimeFromDevices()
        {
            // Takes the latest device ActionTime. Max throws on an empty sequence, so at least one
            // device is required.
            if(Devices != null) ActionTime = Devices.Select(d => d.ActionTime).Max();
        }

        /// <summary>
        ///     Поля заполняем полями из устройства - при редактировании
        /// </summary>
        /// <param name="device"></param>
        public void SetFieldsFromDevice(DeviceModel device)
        {
            // Each .Value requires that field to be set on the device; a null Threshold,
            // AccessLevel or TimeZone throws InvalidOperationException. Threshold also passes
            // through the clamping setter.
            UserName = device.UserName;
            Threshold = device.Threshold.Value;
            AccessLevel = device.AccessLevel.Value;
            TimeZone = device.TimeZone.Value;
        }

        public void GetOldValues()
        {
            // Restores the snapshot from SetOldValues, then resets it to null, 0, User and 0.
            // Calling this without a prior SetOldValues writes those defaults into the fields.
            UserName = _UserNameOld;
            Threshold = _ThresholdOld;
            AccessLevel = _AccessLevelOld;
            TimeZone = _TimeZoneOld;
            _UserNameOld = null;
            _ThresholdOld = 0;
            _AccessLevelOld = AccessLevel.User;
            _TimeZoneOld = 0;
            foreach (DeviceModel device in Devices)
            {
                device.GetOldValues();
            }
        }

        public void SetOldValues()
        {
            // Take this snapshot before editing starts; each device stores its own snapshot as
            // well.
            _UserNameOld = UserName;
            _ThresholdOld = Threshold;
            _AccessLevelOld = AccessLevel;
            _TimeZoneOld = TimeZone;
            foreach (DeviceModel device in Devices)
            {
                device.SetOldValues();
            }
        }

        public bool IsChangesItem()
        {
            // With no devices, deviceChanged stays false, so only the user's own fields decide.
            var deviceChanged = false;
            var userFieldsUnchanged = UserName == _UserNameOld &&
                      Threshold == _ThresholdOld &&
                      AccessLevel == _AccessLevelOld &&
                      TimeZone == _TimeZoneOld;
            // Stops at the first device that reports a change.
            foreach (DeviceModel device in Devices)
            {
                deviceChanged = device.IsChangesItem();
                if (deviceChanged)
                    break;
            }
            // True when the user's own fields changed or a device reported a change.
            return !userFieldsUnchanged || deviceChanged;
        }

        public void SetUserStatus_ActionStateToDevices(DeviceUserStatus status, ActionState actionState)
        {
            foreach (var device in Devices)
            {
                // Devices on which this user does not exist keep their current state.
                if (device.HandTemplateState != HandTemplateState.DeviceHasNoUser)
                {
                    device.SetDeviceStatus(status, actionState);
                }
            }
        }

        /// <summary>
        ///     Устанавливаем состояния для статуса пользователя и действия с меню после выполнения операции пользаотелем - с меню действий
        /// </summary>
        public void SetStatus_ActionAfterPerformingAction()
        {
            // Setting ActionMenu to Select runs its setter, so the row returns to the view layout
            // and ActionMenuOld keeps the action just performed. Pending status also makes
            // IsEnabledCommand return false.
            UserStatus = DeviceUserStatus.Pending;
            ActionMenu = ActionMenu.Select;
        }

        /// <summary>
        ///     Установить состояние регистрации руки для пользователя
        /// </summary>
        public void SetHandTemplateState()
        {
            // All is true on an empty list, so a user with no devices gets HandExists. With three
            // devices and a template on only one, the result is HandsExistNotAllDevices.
            // Whitespace-only templates count as missing.
            if (Devices.All(d => !string.IsNullOrWhiteSpace(d.HandTemplate)))
            {
                HandTemplateState = HandTemplateState.HandExists;
            }
            else if (Devices.Any(d => !string.IsNullOrWhiteSpace(d.HandTemplate)))
            {
                HandTemplateState = HandTemplateState.HandsExistNotAllDevices;
            }
            else
            {
                HandTemplateState = HandTemplateState.HandNotExist;
            }
        }

        public void RefreshHandTemplate()
        {
            foreach (DeviceModel device in Devices)
            {
                // Makes bindings re-read each device's derived hand properties without changing
                // any value.
                device.RaisePropertyChanged(() => device.ImagePathBtnHandTemplate);
                device.RaisePropertyChanged(() => device.VisibilityBtnHandTemplate);
            }
        }

        public bool Validate()
        {
            // Reads the error fields written by the indexer, so it reflects the last time bindings
            // validated ID and UserName. Before that both are null and only LocationID > 0
            // decides.
            return LocationID > 0 && string.IsNullOrWhiteSpace(_ErrorID) && string.IsNullOrWhiteSpace(_ErrorUserName);
        }

        private string _ErrorID;
        private string _ErrorUserName;
        private string _Error;

        public bool IsEnabledCommand()
        {
            // Commands stay disabled while an operation is pending.
            return UserStatus != DeviceUserStatus.Pending;
        }

        #region Implementation of IDataErrorInfo

        public string Error
        {
            get
            {
                // Holds only the error of the most recently validated column, or an empty string.
                return _Error;
            }
        }

        public string this[string columnName]
        {
            get
            {
                // Column names other than ID and UserName return an empty string and clear Error.
                // An ID of 1234567890 has 10 characters and fails, and a minus sign counts as a
                // character. A null UserName passes because null?.Length > 50 is false.
                var error = string.Empty;
                switch (columnName)
                {
                    case "ID":
                        if (ID.ToString().Length > 9)
                        {
                            error = "The number of characters must be no more than 9";
                            _ErrorID = error;
                        }
                        else
                        {
                            _ErrorID = null;
                        }
                        break;

                    case "UserName":
                        if (UserName?.Length > 50)
                        {
                            error = "The number of characters must be no more than 50";
                            _ErrorUserName = error;
                        }
                        else
                        {
                            _ErrorUserName = null;
                        }
                        break;
                }
                _Error = error;
                return error;
            }
        }

        #endregion

        #region  work with simulated data

        public void CalculationFieldsToSimulatedData()
        {
            // Null Devices throws; an empty collection leaves every field unchanged.
            if (Devices == null)
            {
                throw new Exception("Devices to DeviceUser not be null.");
            }
            if (Devices.Count > 0) 
            {
                var accessLevel = Devices[0].AccessLevel;
                var threshold = Devices[0].Threshold;
                HandTemplateState? handTemplateState = Devices[0].HandTemplateState;
                // Pushes the user's name down to every device.
                foreach (DeviceModel device in Devices)
                {
                    device.UserName = UserName;
                }
                // With a single device its values are taken directly, and nulls map to Mismatch,
                // -1 or HandNotExist.
                if (Devices.Count == 1)
                {
                    AccessLevel = accessLevel ?? AccessLevel.Mismatch;
                    Threshold = threshold ?? -1;
                    HandTemplateState = handTemplateState ?? HandTemplateState.HandNotExist;
                }
                else
                {
                    // Starts at 1 because device 0 is the reference; the threshold and hand loops
                    // start at 0, where device 0 always matches itself. Any difference gives
                    // Mismatch, -1 or HandsExistNotAllDevices. For example, thresholds 50, 50, 60
                    // give -1. TimeZone is not derived here.
                    for (var indexDevice = 1; indexDevice < Devices.Count; indexDevice++)
                    {
                        if (Devices[indexDevice].AccessLevel == accessLevel)
                        {
                            AccessLevel = accessLevel ?? AccessLevel.Mismatch;
                        }
                        else
                        {
                            AccessLevel = AccessLevel.Mismatch;
                            break;
                        }
                    }
                    for (var indexDevice = 0; indexDevice < Devices.Count; indexDevice++)
                    {
                        if (Devices[indexDevice].Threshold == threshold)
                        {
                            Threshold = threshold ?? -1;
                        }
                        else
                        {
                            Threshold = -1;
                            break;
                        }
                    }
                    for (var indexDevice = 0; indexDevice < Devices.Count; indexDevice++)
                    {
                        if (Devices[indexDevice].HandTemplateState == handTemplateState)
                        {
                            HandTemplateState = handTemplateState ?? HandTemplateState.HandNotExist;
                        }
                        else
                        {
                            HandTemplateState = HandTemplateState.HandsExistNotAllDevices;
                            break;
                        }
                    }
                }
            }
        }

        #endregion
    }

    public static class DeviceUsersModelExtension
    {
        /// <summary>
        /// Select is deferred, so each enumeration of the result clones every user again, and
        /// enumerating it twice yields two separate sets of copies.
        /// </summary>
        public static IEnumerable<DeviceUserCurrent> CloneDeviceUsers(this IEnumerable<DeviceUserCurrent> deviceUsers)
        {
            return deviceUsers.Select(d => d.Clone());
        }
    }
}
