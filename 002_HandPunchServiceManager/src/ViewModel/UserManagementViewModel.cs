/*
 * Backs the modal form for adding a new device user. The user object comes in over the messenger
 * under UpdateDeviceUserManager, which stores it and sets the header. SaveCommand checks the
 * threshold restriction and stores the user through the data service. It then returns to the Users
 * tab, re-enables the tabs and broadcasts the added user. CancelCommand returns to the Users tab
 * without saving. Save errors are shown in a dialog and logged, and the busy indicator wraps each
 * save attempt.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using NLog;
using System;
using System.Data.SqlClient;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// Representans DeviceUserCurrent  MODALWIDOW ViewModel
    /// </summary>
    public class UserManagementViewModel : ViewModelBase
    {
        readonly IDataService _DataService;
        readonly IDialogService _DialogService;
        readonly ILogger _Logger;
        RelayCommand cancelCommand;
        RelayCommand saveCommand;
        DeviceUserCurrent _DeviceUserCurrent;
        string _Header;

        /// <summary>
        /// Gets the CancelCommand.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                // Sends the same three navigation messages as a successful save, but no
                // AddedDeviceUser, so listeners get no new user.
                return cancelCommand
                ?? (cancelCommand = new RelayCommand(
                    () =>
                    {
                        Messenger.Default.Send<ViewModelNames>(ViewModelNames.Users, MessagesToken.Tabs);
                        Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
                        Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);
                    },
                    () => { return true; },
                    false));
            }
        }

        ///<summary>
        /// Gets the SaveCommand.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return saveCommand
                ?? (saveCommand = new RelayCommand(
                    async () =>
                    {
                        // This default text is used unless a SQL error with number 50000 supplies
                        // its own message.
                        string messageEx = MessagesApp.UnableAddingUsers;
                        try
                        {
                            MessengerBusy.SetBusy(true);
                            // When the restriction fails, only an error dialog is shown. No
                            // navigation messages are sent, and the finally block still clears the
                            // busy flag.
                            if (DeviceUserCurrent.RestrictionIsPerformedThreshold()) // уловие - порог только 0 или 30-250
                            {
                                // The messages below are sent only after the awaited insert
                                // completes. An insert that throws leaves the tabs as they are and
                                // broadcasts nothing.
                                await _DataService.AddDeviceUserCurrentAsync(DeviceUserCurrent);
                                Messenger.Default.Send<ViewModelNames>(ViewModelNames.Users, MessagesToken.Tabs);
                                Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
                                Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);
                                // The same object that was saved is broadcast, so receivers get
                                // the instance this form edited.
                                Messenger.Default.Send<DeviceUserCurrent>(DeviceUserCurrent, MessagesToken.AddedDeviceUser);
                            }
                            else
                                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.ThresholdValueMustBe0or30_250);
                        }
                        catch (SqlException ex)
                        {
                            // Same rule as for synchronizing: number 50000 shows the server's
                            // text, and other SQL errors get a prefixed generic message. Both
                            // cases are shown and logged.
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
                        }
                        catch (Exception)
                        {
                            // Non-SQL failures report only the generic adding message, and the
                            // exception details are not logged.
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);
                        }
                        finally
                        {
                            MessengerBusy.SetBusy(false);
                        }
                    }, 
                    () => { return true; },
                    false));
            }
        }

        bool IsValidDeviceUser()
        {
            return DeviceUserCurrent != null && DeviceUserCurrent.Validate();
        }

        public DeviceUserCurrent DeviceUserCurrent
        {
            get
            {
                return _DeviceUserCurrent;
            }

            set
            {
                // Uses reference equality, so sending the same instance again raises no change
                // notification.
                if (_DeviceUserCurrent == value)
                {
                    return;
                }

                _DeviceUserCurrent = value;

                RaisePropertyChanged(() => DeviceUserCurrent);
            }
        }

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
        /// Initializes a new instance of the UserManagementViewModel.
        /// </summary>
        public UserManagementViewModel(IDataService dataService,
            IDialogService dialogService, ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _Logger = logger;
            RegisterMessenges();
        }
        void RegisterMessenges()
        {
            // Each message replaces the edited user and resets the header, so the form always
            // shows the most recently sent object.
            Messenger.Default.Register<DeviceUserCurrent>(this, MessagesToken.UpdateDeviceUserManager, (du) =>
            {
                SetProperties(du);
            });
        }

        void SetProperties(DeviceUserCurrent deviceUserCurrent)
        {
            DeviceUserCurrent = deviceUserCurrent;
            // The header text is fixed, whatever user is received.
            Header = "Add new Device User";
        }

        void RaiseCommandCanExecute()
        {
            SaveCommand.RaiseCanExecuteChanged();
        }
    }
}
