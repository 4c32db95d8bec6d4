/*
 * Lets the user pick a backup date and a device, loads that device's user record from the chosen
 * backup through IDataService, and passes it to the users view by message. A message carrying
 * backup groups fills BackupDates and selects the first date. The Devices list is filled only when
 * ChangedSelectedBackupDateCommand runs; setting SelectedBackupDate does not refresh it.
 * RestoreCommand and CancelCommand both re-enable the tabs, switch to Users and clear
 * IsAddOrEditItemToExit. Restore first sends the loaded record on SendDeviceUserFromBackupToUsers,
 * and Cancel sends null on that token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using HandPunchServiceManager.Services;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;

using NLog;

namespace HandPunchServiceManager.ViewModel
{
    public class RestoreFromBackupModalWindowViewModel : ViewModelBase
    {
        #region Fields

        private readonly IDataService _DataService;
        private readonly IDialogService _DialogService;
        private readonly NLog.ILogger _Logger;
        /// <summary>
        /// Holds the backup groups received by message, and ChangedSelectedBackupDateCommand looks
        /// up the selected date's devices here. It stays null until the first message arrives.
        /// </summary>
        private List<BackupDateDevices> _ListBackupDateDevices;

        #endregion Fields

        #region Commands

        private RelayCommand _CancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                // Built on the first get and cached, so the binding and later
                // RaiseCanExecuteChanged calls act on the same instance.
                return _CancelCommand
                  ?? (_CancelCommand = new RelayCommand(
                    () => {
                        Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
                        Messenger.Default.Send<ViewModelNames>(ViewModelNames.Users, MessagesToken.Tabs);

                        Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);
                        // Sends null on the token that a successful restore uses, so the receiver
                        // gets no user record from this dialog.
                        Messenger.Default.Send<DeviceUserCurrent>(null, MessagesToken.SendDeviceUserFromBackupToUsers);
                    },
                    () => true
                    )
                  );
            }
        }

        /// <summary>
        /// Execute action from Window
        /// and internal procedures/methods
        /// </summary>
        private RelayCommand _RestoreCommand;
        public RelayCommand RestoreCommand
        {
            get
            {
                // Enabled only when both a device and a date above DateTime.MinValue are selected.
                // MinValue is the unset default, and it is also what FirstOrDefault returns for an
                // empty date list.
                return _RestoreCommand
                    ?? (_RestoreCommand = new RelayCommand(
                    async () => {
                        // The load catches and reports its own exceptions, so the tab and
                        // exit-flag messages below are still sent after a failed restore.
                        await LoadDeviceUserFromBackupAsync(SelectedDevice, SelectedBackupDate);

                        Messenger.Default.Send<ViewModelNames>(ViewModelNames.Users, MessagesToken.Tabs);
                        Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);

                        Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);
                    }, () => SelectedBackupDate > DateTime.MinValue && SelectedDevice != null)
                    );
            }
        }

        #endregion Commands

        #region BindProperties

        private ObservableCollection<DateTime> _BackupDates;
        /// <summary>
        /// Sets and gets the BackupDates property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DateTime> BackupDates
        {
            get { return _BackupDates; }

            set
            {
                // Compares references, so assigning a new collection that holds the same dates
                // still raises the change.
                if (_BackupDates == value)
                {
                    return;
                }

                var oldValue = _BackupDates;
                _BackupDates = value;

                // Update bindings and broadcast change using GalaSoft.MvvmLight.Messaging
                RaisePropertyChanged(() => BackupDates, oldValue, value, true);
            }
        }

        private DateTime _SelectedBackupDate;
        /// <summary>
        /// Sets and gets the SelectedBackupDate property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DateTime SelectedBackupDate
        {
            get
            {
                return _SelectedBackupDate;
            }
            set
            {
                // DateTime compares by value, so picking the same date again skips both the
                // notification and the command refresh.
                if (_SelectedBackupDate == value)
                {
                    return;
                }

                _SelectedBackupDate = value;
                RaisePropertyChanged(() => SelectedBackupDate);

                // Restore's enabled state depends on this value, so the command must re-query
                // after each change.
                RaiseCommandCanExecute();
            }
        }

        private ObservableCollection<DeviceModel> _Devices;
        /// <summary>
        /// Sets and gets the Devices property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DeviceModel> Devices
        {
            get { return _Devices; }

            set
            {
                if (_Devices == value)
                {
                    return;
                }

                var oldValue = _Devices;
                _Devices = value;

                // Update bindings and broadcast change using GalaSoft.MvvmLight.Messaging
                RaisePropertyChanged(() => Devices, oldValue, value, true);
            }
        }

        private DeviceModel _SelectedDevice;
        /// <summary>
        /// Sets and gets the SelectedDevice property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DeviceModel SelectedDevice
        {
            get
            {
                return _SelectedDevice;
            }
            set
            {
                if (_SelectedDevice == value)
                {
                    return;
                }

                _SelectedDevice = value;
                RaisePropertyChanged(() => SelectedDevice);

                RaiseCommandCanExecute();
            }
        }

        private RelayCommand _ChangedSelectedBackupDateCommand;
        /// <summary>
        /// Get a command
        /// </summary>
        public RelayCommand ChangedSelectedBackupDateCommand
        {
            get
            {
                return _ChangedSelectedBackupDateCommand
                  ?? (_ChangedSelectedBackupDateCommand = new RelayCommand(() => {
                      // Finds the group whose DownloadDate equals the selected date exactly and
                      // shows that group's devices.
                      List<DeviceModel> devices = _ListBackupDateDevices.FirstOrDefault(b => b.DownloadDate == SelectedBackupDate).Devices;
                      Devices = new ObservableCollection<DeviceModel>(devices);

                      // Selects the first device of the group, or null when the group is empty,
                      // which keeps Restore disabled.
                      SelectedDevice = Devices.FirstOrDefault();

                      RaiseCommandCanExecute();

                  }, () => SelectedBackupDate > DateTime.MinValue));

            }
        }

        #endregion BindProperties

        #region ctor

        public RestoreFromBackupModalWindowViewModel(IDataService dataService, IDialogService dialogService, ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _Logger = logger;

            // Registers in the constructor, so the date-list message is handled from the moment
            // the instance exists.
            RegisterMessenges();
        }

        private void RegisterMessenges()
        {
            Messenger.Default.Register<List<BackupDateDevices>>(this, MessagesToken.SendBackupDatesToModalWindowRestoreFromBackup,
                (bd) => {
                    // Stores a new list built from each group's Clone(), and the dates below are
                    // read from the received list itself.
                    _ListBackupDateDevices = bd.Select(b => b.Clone()).ToList();

                    IEnumerable<DateTime> backupDates = bd.Select(b => b.DownloadDate);
                    BackupDates = new ObservableCollection<DateTime>(backupDates);

                    // Selects the first date, or DateTime.MinValue when the message holds no
                    // groups, which leaves Restore disabled.
                    SelectedBackupDate = BackupDates.FirstOrDefault();
                });
        }

        #endregion ctor

        #region Helpers

        /// <summary>
        /// Call DataService for load DeviceUserFromBackup
        /// if the result is OK => will be send to Users ViewModel
        /// </summary>
        /// <param name="selectedDevice"></param>
        /// <param name="selectedBackupDate"></param>
        /// <returns></returns>
        private async Task LoadDeviceUserFromBackupAsync(DeviceModel selectedDevice, DateTime selectedBackupDate)
        {
            // Generic text, used unless a SQL error supplies its own message.
            string messageEx = MessagesApp.UnableRetrieveDeviceUserFromBackup;

            try
            {
                // Busy is set here and cleared in finally, so the indicator goes off after success
                // and after any exception.
                MessengerBusy.SetBusy(true);

                DeviceUserCurrent deviceUserFromBackup
                    = await _DataService.GetUserFromBackupAsync(selectedDevice, selectedBackupDate);

                // The record is sent only after a successful load. On failure, the error is shown
                // and logged and nothing is sent on this token.
                Messenger.Default.Send<DeviceUserCurrent>(deviceUserFromBackup, MessagesToken.SendDeviceUserFromBackupToUsers);
            }
            catch (SqlException e)
            {
                // SQL Server gives number 50000 to an error raised with a message string rather
                // than a catalogued message, so that text is shown as is. Any other SQL error gets
                // the generic text with a prefix.
                if (e.Number == 50000)
                {
                    messageEx = e.Message;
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
                string s = e.Message;
                // A non-SQL error shows and logs only the generic message, without the exception's
                // own text.
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// RaiseCanExecuteChanged for RestoreCommand
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            // Called from both selection setters, so the Restore button follows the current date
            // and device.
            RestoreCommand.RaiseCanExecuteChanged();
        }

        #endregion Helpers
    }
}
