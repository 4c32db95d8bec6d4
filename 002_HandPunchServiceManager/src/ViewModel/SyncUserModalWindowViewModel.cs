/*
 * Drives a modal window that synchronizes one device user across that user's devices, with the
 * chosen device sent to the data service separately from all the others. A DeviceUserCurrent
 * arrives over the messenger and fills Devices with the user's devices that do not have the
 * DeviceHasNoUser state. SynchronizeCommand stays disabled until a device is selected. Each
 * command ends by sending a SyncUserResponse carrying the user and a Cancel, success or failure
 * result. Cancel and success also re-enable the tabs and switch to the Users tab, but failure does
 * not.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// Represents Synchronize DeviceUserCurrent - DevicesModel MODALWINDOW ViewModel
    /// </summary>
    public class SyncUserModalWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the registered message handler, so a DeviceUserCurrent must be received
        /// before SynchronizeCommand runs, because it reads _DeviceUser.Devices.
        /// </summary>
        DeviceUserCurrent _DeviceUser;
        RelayCommand cancelCommand;
        RelayCommand synchronizeCommand;
        ObservableCollection<DeviceModel> _Devices;
        DeviceModel _SelectedDevice;
        readonly IDataService _DataService;
        readonly IDialogService _DialogService;
        readonly ILogger _Logger;
        
        /// <summary>
        /// Gets the CancelCommand.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                // Built on first access and then cached, and it can always run. After the tab and
                // exit-flag messages it sends a Cancel response with the user unchanged, so the
                // receiver learns that nothing was synchronized.
                return cancelCommand
                ?? (cancelCommand = new RelayCommand( () =>
                {
                    Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
                    Messenger.Default.Send<ViewModelNames>(ViewModelNames.Users, MessagesToken.Tabs);
                    Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);

                    SyncUserResponse response = new SyncUserResponse();
                    response.DeviceUser = _DeviceUser;
                    response.CompleteResultSynchronize = ActionResultModalWindow.Cancel;
                    Messenger.Default.Send<SyncUserResponse>(response, MessagesToken.ResponseSyncUser);
                },
                () => { return true; },false));
            }
        }

        /// <summary>
        /// Gets the SynchronizeCommand.
        /// </summary>
        public RelayCommand SynchronizeCommand
        {
            get
            {
                // The can-execute check needs SelectedDevice, and the SelectedDevice setter
                // re-evaluates it.
                return synchronizeCommand
                    ?? (synchronizeCommand = new RelayCommand(async () =>
                    {
                        string messageEx = MessagesApp.UnableSynchronizeUser;
                        SyncUserResponse response = new SyncUserResponse { DeviceUser = _DeviceUser };
                        try
                        {
                            MessengerBusy.SetBusy(true);

                            // The list comes from the user's full device list, not from the
                            // filtered Devices, so devices with no user on them are still passed
                            // to the service. ToList gives a separate list, so the Remove does not
                            // touch _DeviceUser.Devices. The selected device is matched by ID, not
                            // by reference. Example: A, B and C with B selected sends B on its own
                            // plus [A, C].
                            List<DeviceModel> devices = _DeviceUser.Devices.CloneDevicesModel().ToList();
                            DeviceModel deviceModel = devices.FirstOrDefault(d => d.ID == SelectedDevice.ID);
                            devices.Remove(deviceModel);

                            // If this call throws, response keeps the original user set when it
                            // was created.
                            response.DeviceUser = await _DataService.SynchronizeUserAsync(_DeviceUser, SelectedDevice, devices);
                            response.CompleteResultSynchronize = ActionResultModalWindow.Sucecessfully;

                            Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
                            Messenger.Default.Send<ViewModelNames>(ViewModelNames.Users, MessagesToken.Tabs);

                        }
                        catch (SqlException ex)
                        {
                            // For error number 50000 the server's message text is shown as it is.
                            // Any other SQL error shows the generic sync message with a prefix.
                            if (ex.Number == 50000)
                            {
                                messageEx = ex.Message;
                            }
                            else
                            {
                                messageEx = string.Format("Sourse SqlException{0} {1}", Environment.NewLine, messageEx);
                            }
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);
                            response.CompleteResultSynchronize = ActionResultModalWindow.Failed;
                        }
                        catch (Exception)
                        {
                            // Other exceptions show and log only the generic message, and the
                            // exception itself is not recorded.
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);
                            response.CompleteResultSynchronize = ActionResultModalWindow.Failed;
                        }
                        finally
                        {
                            // Runs on every path, so the busy indicator is always cleared and
                            // exactly one response is sent for each run, whether it succeeded or
                            // failed.
                            MessengerBusy.SetBusy(false);
                            Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);
                            Messenger.Default.Send<SyncUserResponse>(response, MessagesToken.ResponseSyncUser);
                        }
                    },
                     () => { return SelectedDevice != null; },false));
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
                {
                    return;
                }

                var oldValue = _Devices;
                _Devices = value;

                // The broadcast flag also sends a PropertyChangedMessage with the old and new
                // collections through the messenger.
                RaisePropertyChanged(() => Devices, oldValue, value, true);
            }
        }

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
                // A change of selection can enable or disable SynchronizeCommand.
                RaiseCommandCanExecute();
            }
        }

        /// <summary>
        /// Initializes a new instance of the SyncUserModalWindowViewModel.
        /// </summary>
        public SyncUserModalWindowViewModel(IDataService dataService, IDialogService dialogService, ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _Logger = logger;
            RegisterMessenges();
        }

        void RegisterMessenges()
        {
            Messenger.Default.Register<DeviceUserCurrent>(this, MessagesToken.SendDeviceUserToModalWindowSyncUser, (du) =>
            {
                _DeviceUser = du;
                // Devices where the user is absent are left out of the choice. If none remain,
                // SelectedDevice becomes null and synchronizing stays disabled.
                var devices = du.Devices.Where(d => d.HandTemplateState != HandTemplateState.DeviceHasNoUser);
                Devices = new ObservableCollection<DeviceModel>(devices);
                SelectedDevice = Devices.FirstOrDefault(); 
            });
        }

        /// <summary>
        /// Reading SynchronizeCommand here creates the command if it does not exist yet.
        /// </summary>
        void RaiseCommandCanExecute()
        {
            SynchronizeCommand.RaiseCanExecuteChanged();
        }
    }
}
