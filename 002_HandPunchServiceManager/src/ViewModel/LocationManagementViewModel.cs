/*
 * Edits a single Location in either add or edit mode. A Location arrives on the
 * UpdateLocationManager message, and SetProperties picks the mode from IsNew() and sets the
 * header. SaveCommand stamps LastModified, awaits the data service's add or update call, and
 * broadcasts a Clone() on the matching AddLocation or UpdateLocation token before returning to the
 * Locations tab. CancelCommand returns to that tab without saving. Both send false on
 * IsAddOrEditItemToExit; Save does this in its finally block, so it happens even after a failed
 * save.
 */
using System;
using System.Data.SqlClient;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using NLog;

namespace HandPunchServiceManager.ViewModel
{
    public class LocationManagementViewModel : ViewModelBase
    {
        #region PrivateFields
        private readonly IDataService _DataService;
        private readonly IDialogService _DialogService;
        private readonly ILogger _Logger;
        /// <summary>
        /// Set by SetProperties for each incoming Location; SaveCommand reads it to choose between
        /// the add call and the update call.
        /// </summary>
        private ModeViewLocation _ModeView;
        #endregion
        #region Comands
        private RelayCommand _CancelCommand;
        /// <summary>
        /// Sends the same tab-enable and Locations navigation messages as a successful save, but
        /// calls no data service method.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand
                    ?? (_CancelCommand = new RelayCommand(
                    () =>
                    {
                        Messenger.Default.Send(true, MessagesToken.TabsEnable);
                        Messenger.Default.Send(ViewModelNames.Locations, MessagesToken.Tabs);
                        Messenger.Default.Send(false, MessagesToken.IsAddOrEditItemToExit);
                    },
                    () => true));
            }
        }
        private RelayCommand _SaveCommand;
        /// <summary>
        /// Stays disabled until a Location has been received and Location.Validate() passes.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return _SaveCommand
                    ?? (_SaveCommand = new RelayCommand(
                    async () =>
                    {
                        // Default text for failures; it is replaced by the exception's own message
                        // only for a SqlException whose number is 50000.
                        string messageEx = MessagesApp.UnableSaveLocation;
                        try
                        {
                            MessengerBusy.SetBusy(true);
                            // The stamp is set on the object before the add or update call, so the
                            // object passed to the data service and the broadcast clone both carry
                            // it.
                            Location.LastModified = DateTime.Now;
                            if (_ModeView == ModeViewLocation.AddLocation)
                            {
                                await _DataService.AddLocationAsync(Location);
                                Messenger.Default.Send(Location.Clone(), MessagesToken.AddLocation);
                            }
                            else
                            {
                                await _DataService.UpdateLocationAsync(Location);
                                Messenger.Default.Send(Location.Clone(), MessagesToken.UpdateLocation);
                            }

                            // Re-enabling the tabs and navigating happen only after the add or
                            // update and its broadcast succeed; on any exception these lines are
                            // skipped and the form stays open.
                            Messenger.Default.Send(true, MessagesToken.TabsEnable);
                            Messenger.Default.Send(ViewModelNames.Locations, MessagesToken.Tabs);
                        }
                        catch (SqlException ex)
                        {
                            // Number 50000 shows and logs the exception's message. Any other SQL
                            // error gets the fixed text on a line below a Sourse SqlException
                            // prefix.
                            if (ex.Number == 50000)
                            {
                                messageEx = ex.Message;
                                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                                _Logger.Error(messageEx);
                            }
                            else
                            {
                                messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                                _Logger.Error(messageEx);
                            }
                        }
                        catch (Exception ex)
                        {
                            var mesGlobal = ex.Message;
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);
                        }
                        finally
                        {
                            MessengerBusy.SetBusy(false);
                            Messenger.Default.Send(false, MessagesToken.IsAddOrEditItemToExit);
                        } 
                    },
                    () => Location != null && Location.Validate()));
            }
        }

        private RelayCommand _UpdateStatusBtnSaveCommand;
        /// <summary>
        /// Running this makes the Save button re-query its CanExecute, so the button's enabled
        /// state follows Location.Validate() after fields change.
        /// </summary>
        public RelayCommand UpdateStatusBtnSaveCommand
        {
            get
            {
                return _UpdateStatusBtnSaveCommand
                    ?? (_UpdateStatusBtnSaveCommand = new RelayCommand(
                    () =>
                    {
                        SaveCommand.RaiseCanExecuteChanged();
                    },
                    () => true));
            }
        }
        #endregion
        #region BindingProperties

        private Location _Location;
        public Location Location
        {
            get{ return _Location;}
            set
            {
                if (_Location == value)
                    return;
                _Location = value;
                RaisePropertyChanged(() => Location);
            }
        }

        private string _Header;
        public string Header
        {
            get { return _Header; }
            set
            {
                if (_Header == value)
                    return;
                _Header = value;
                RaisePropertyChanged(() => Header);
            }
        }
        #endregion

        
        
        public LocationManagementViewModel(IDataService dataService, IDialogService dialogService,
            ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _Logger = logger;

            RegisterMessenges();
        }

        /// <summary>
        /// Both branches assign the same Location; only the mode and the header text depend on
        /// IsNew().
        /// </summary>
        private void SetProperties(Location location)
        {
            if(location.IsNew())
            {
                _ModeView = ModeViewLocation.AddLocation;
                Header = "Add new Location";
                Location = location;
            }
            else
            {
                _ModeView = ModeViewLocation.EditLocation;
                Header = "Edit Location";
                Location = location;
            }
        }

 

        /// <summary>
        /// Registered with this instance as recipient, so each Location received on this token
        /// replaces the one being edited.
        /// </summary>
        private void RegisterMessenges()
        {
            Messenger.Default.Register<Location>(this, MessagesToken.UpdateLocationManager, (Location lm) =>
             {
                 SetProperties(lm);
             });
        }
    }
}
