/*
 * Drives a modal window that copies a device user to another location, taking its inputs and
 * returning its outcome through the MVVM Light messenger. CopyCommand depends on two earlier
 * messages: one carrying the device user and one carrying the location list, which also preselects
 * the first location. CopyCommand is enabled only while a location is selected, and it asks the
 * data service to copy the user. A server error ending in an overwrite question leads to a
 * confirmation and one retry with overwrite enabled. Each outcome, including cancel, is sent back
 * as a CopyToResponse on the ResponseCopyTo token.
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
using System.Threading.Tasks;

namespace HandPunchServiceManager.ViewModel
{
    public class CopyToModalWindowViewModel : ViewModelBase
    {
        #region Field
        private readonly IDataService _DataService;
        private readonly IDialogService _DialogService;
        private readonly ILogger _Logger;
        private DeviceUserCurrent _DeviceUser;
        private int _LocationIdOld;

        private RelayCommand _CancelCommand;

        private RelayCommand _CopyCommand;
        private ObservableCollection<Location> _Locations;
        private Location _SelectedLocation;
        #endregion

        #region Command
        public RelayCommand CancelCommand
        {
            get
            {
                // Cancel re-enables the tabs, switches back to the Users view, clears the
                // add-or-edit flag and returns the device user unchanged with a Cancel result. Its
                // can-execute is always true.
                return _CancelCommand ?? (_CancelCommand =
                    new RelayCommand(() =>
                           {
                               Messenger.Default.Send(true, MessagesToken.TabsEnable);
                               Messenger.Default.Send(ViewModelNames.Users, MessagesToken.Tabs);
                               Messenger.Default.Send(false, MessagesToken.IsAddOrEditItemToExit);

                               var response = new CopyToResponse();
                               response.DeviceUser = _DeviceUser;
                               response.CompleteResultCopy = ActionResultModalWindow.Cancel;
                               Messenger.Default.Send(response, MessagesToken.ResponseCopyTo);
                           },
                           () => true));
            }
        }

        public RelayCommand CopyCommand
        {
            get
            {
                return _CopyCommand ?? (_CopyCommand =
                    new RelayCommand(async () =>
                           {
                               // _DeviceUser is whatever the last
                               // SendDeviceUserToModalWindowCopyTo message carried.
                               // SelectedLocation is non-null here because the can-execute check
                               // requires it.
                               await CopyDeviceUserAsync(_DeviceUser, SelectedLocation);
                           },
                           () => SelectedLocation != null));
            }
        }
        #endregion

        #region Properties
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
                // Whether Copy is enabled depends on SelectedLocation, so it is re-evaluated on
                // every change.
                RaiseCommandCanExecute();
            }
        }
        #endregion
        #region Constructor
        public CopyToModalWindowViewModel(IDataService dataService, IDialogService dialogService, ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _Logger = logger;

            RegisterMessenges();
        }
        #endregion

        #region Method

        private void RegisterMessenges()
        {
            // Both registrations use this instance as recipient and are keyed by token, so only
            // messages sent with these exact tokens reach the handlers.
            Messenger.Default.Register<DeviceUserCurrent>(this, MessagesToken.SendDeviceUserToModalWindowCopyTo,
               du =>
               {
                   _DeviceUser = du;
                   // Records the user's location as it was when the message arrived.
                   _LocationIdOld = du.LocationID;
               });

            Messenger.Default.Register<List<Location>>(this, MessagesToken.SendLocationsToModalWindowCopyTo,
               locs =>
               {
                   Locations = new ObservableCollection<Location>(locs);
                   // Preselects the first location. An empty list gives null, which leaves
                   // CopyCommand disabled.
                   SelectedLocation = Locations.FirstOrDefault();
               });
        }

        /// <summary>
        /// withOwerwrite is passed through to the data service: 0 on the first call and 1 on the
        /// confirmed retry. The response object is filled on each path and sent from finally unless
        /// it has been set to null.
        /// </summary>
        private async Task CopyDeviceUserAsync(DeviceUserCurrent deviceUser, Location selectedLocationTo, byte withOwerwrite = 0)
        {                                    
            var messageEx = MessagesApp.UnableCopyUser;
            
            var response = new CopyToResponse();

            try
            {
                MessengerBusy.SetBusy(true);
                DeviceUserCurrent updatedDeviceUser = await _DataService.CopyToDeviceUserCurrentAsync(deviceUser, selectedLocationTo.LocationID, withOwerwrite);

                // On success the response carries the user returned by the data service, not the
                // one that was passed in.
                response.DeviceUser = updatedDeviceUser;
                response.CompleteResultCopy = ActionResultModalWindow.Sucecessfully;

                // Only this success path and CancelCommand send the tab-enable and Users
                // navigation messages.
                Messenger.Default.Send(true, MessagesToken.TabsEnable);
                Messenger.Default.Send(ViewModelNames.Users, MessagesToken.Tabs);
            }
            catch (SqlException e)
            {
                response.DeviceUser = deviceUser;

                // SQL Server uses number 50000 for RAISERROR with message text, so that text is
                // shown directly. A text ending in the overwrite question becomes a yes/no prompt
                // instead of an error dialog.
                if (e.Number == 50000)
                {
                    messageEx = e.Message;

                    if (messageEx.EndsWith("Do you want to overwrite?"))
                    {
                        if (_DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, messageEx))
                        {
                            // Retries once with overwrite enabled; the retry sends the response.
                            await CopyDeviceUserAsync(deviceUser, selectedLocationTo, 1);
                            response = null;
                            return;
                        }
                        else
                        {
                            // Declining returns without an error dialog; finally then sends Cancel
                            // with the original device user.
                            response.CompleteResultCopy = ActionResultModalWindow.Cancel;
                            return;
                        }                            
                    }
                }
                else
                {
                    // Other SQL errors keep the generic copy message behind a prefix.
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                }

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);

                // Reached for a 50000 error without the overwrite question and for any other SQL
                // error.
                response.CompleteResultCopy = ActionResultModalWindow.Failed;
            }
            catch (Exception e)
            {
                string errorMsg = e.Message;

                // Non-SQL errors show and log only the generic message, and the response reports
                // Failed with the original user.
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);

                response.CompleteResultCopy = ActionResultModalWindow.Failed;
                response.DeviceUser = deviceUser;
            }
            finally
            {
                // Runs on every path, including after the cancel and retry returns, so busy is
                // cleared and the window always gets one response: the retry's own after a retry.
                MessengerBusy.SetBusy(false);
                Messenger.Default.Send(false, MessagesToken.IsAddOrEditItemToExit);
                if (response != null)
                    Messenger.Default.Send(response, MessagesToken.ResponseCopyTo);
            }
        }
        #endregion

        #region Refresh
        private void RaiseCommandCanExecute()
        {
            CopyCommand.RaiseCanExecuteChanged();
        }
        #endregion
    }
}
