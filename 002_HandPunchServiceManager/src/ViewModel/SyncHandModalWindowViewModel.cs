/*
 * Copies a user's hand data from one source device to a single target device or to all target
 * devices, then reports the outcome by message. Two messages fill the source and target lists. A
 * synthetic "All" entry is inserted at the front of the targets, and that full list is kept in
 * _DevicesToBase. When the source changes, ChangedSelectedDeviceFromCommand rebuilds the targets
 * from that base without the source. SynchronizeCommand calls IDataService with or without a
 * target ID and always sends a SyncHandResponse on ResponseSyncHand. CancelCommand sends one
 * marked Cancel.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;


using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using HandPunchServiceManager.Services;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using NLog;

namespace HandPunchServiceManager.ViewModel
{
    public class SyncHandModalWindowViewModel : ViewModelBase
    {
        #region Fields

        private readonly IDataService _DataService;
        private readonly IDialogService _DialogService;
        private readonly NLog.ILogger _Logger;
        /// <summary>
        /// Name of the synthetic target placed at index 0 of DevicesTo. SynchronizeCommand
        /// recognises the all-devices choice by this name, not by ID.
        /// </summary>
        private const string _All = "All";
        /// <summary>
        /// The full target list as first received, with All first. Every change of source device
        /// rebuilds DevicesTo from it.
        /// </summary>
        private List<DeviceModel> _DevicesToBase;

        #endregion Fields

        #region Commands

        private RelayCommand _CancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand
                  ?? (_CancelCommand = new RelayCommand(
                    () => {
                        Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
                        Messenger.Default.Send<ViewModelNames>(ViewModelNames.Users, MessagesToken.Tabs);

                        Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);

                        // Cancel still answers on ResponseSyncHand, with the source user ID and
                        // the Cancel result, so the receiver hears back whether the dialog ran or
                        // was dismissed.
                        SyncHandResponse response = new SyncHandResponse();
                        response.UserID = SelectedDeviceFrom.UserID;
                        response.CompleteResultSynchronize = ActionResultModalWindow.Cancel;
                        Messenger.Default.Send<SyncHandResponse>(response, MessagesToken.ResponseSyncHand);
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
        private RelayCommand _SynchronizeCommand;
        public RelayCommand SynchronizeCommand
        {
            get
            {
                // Cached on the first get, and enabled only while both a source and a target are
                // selected.
                return _SynchronizeCommand
                    ?? (_SynchronizeCommand = new RelayCommand(
                    async () =>
                    {
                        // Generic text, used unless a SQL error supplies its own message.
                        string messageEx = MessagesApp.UnableSynchronizeHand;
                        // The user ID is read from the source device entry, and the response
                        // carries both the ID and that entry back.
                        long userID = SelectedDeviceFrom.UserID;

                        SyncHandResponse response = new SyncHandResponse();
                        response.UserID = userID;
                        response.FromDevice = SelectedDeviceFrom;

                        try
                        {
                            MessengerBusy.SetBusy(true);

                            // "All" target. If the list holds only "All", or "All" and the source
                            // device itself, there is no other clock to copy to, so nothing is done.
                            if (SelectedDeviceTo.Name == _All)
                            { //this only All, but is already synchronize
                                // Example: DevicesTo is [All, clock 7] and the source is clock 7.
                                // The second test is true, so no service call is made.
                                if (DevicesTo.Count == 1 || DevicesTo.Count == 2 && DevicesTo[1].ID == SelectedDeviceFrom.ID)
                                {
                                    response.CompleteResultSynchronize = ActionResultModalWindow.NoPerformed;
                                }
                                else
                                {
                                    // For the All choice, the overload without a target ID is
                                    // called once.
                                    await _DataService.SynchronizeHandAsync(userID, SelectedDeviceFrom.ID);

                                    // Reported targets are a copy of DevicesTo with index 0, the
                                    // All entry, removed. For example, [All, A, B] is reported as
                                    // [A, B].
                                    List<DeviceModel> devicesCurrent = DevicesTo.CloneDevicesModel().ToList();
                                    devicesCurrent.RemoveAt(0);

                                    response.CompleteResultSynchronize = ActionResultModalWindow.Sucecessfully;
                                    response.ToDevices = devicesCurrent;
                                }
                            }
                            else if (SelectedDeviceTo.ID != SelectedDeviceFrom.ID)
                            { //this only selected
                                // A target different from the source gets the call with an
                                // explicit target ID. Choosing the source itself falls to the else
                                // branch and reports NoPerformed.
                                int toDeviceID = SelectedDeviceTo.ID;
                                await _DataService.SynchronizeHandAsync(userID, SelectedDeviceFrom.ID, toDeviceID);

                                response.CompleteResultSynchronize = ActionResultModalWindow.Sucecessfully;
                                response.ToDevices = new List<DeviceModel>() { SelectedDeviceTo };
                            }
                            else
                            {
                                response.CompleteResultSynchronize = ActionResultModalWindow.NoPerformed;
                            }

                            // The tabs are re-enabled and switched to Users only when no exception
                            // was thrown; both catch blocks skip this.
                            Messenger.Default.Send<bool>(true, MessagesToken.TabsEnable);
                            Messenger.Default.Send<ViewModelNames>(ViewModelNames.Users, MessagesToken.Tabs);
                        }
                        catch (SqlException e)
                        {
                            // SQL Server gives number 50000 to an error raised with a message
                            // string, so that text is shown as is. Other SQL errors get the
                            // generic text with a prefix.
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
                            response.CompleteResultSynchronize = ActionResultModalWindow.Failed;
                        }
                        catch (Exception e)
                        {
                            string s = e.Message;

                            // A non-SQL error shows and logs only the generic message, and the
                            // result becomes Failed.
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);
                            response.CompleteResultSynchronize = ActionResultModalWindow.Failed;

                        }
                        finally
                        {
                            // Runs after success and after failure. It clears busy and the exit
                            // flag and sends the response, whose result is Sucecessfully,
                            // NoPerformed or Failed.
                            MessengerBusy.SetBusy(false);

                            Messenger.Default.Send<bool>(false, MessagesToken.IsAddOrEditItemToExit);
                            Messenger.Default.Send<SyncHandResponse>(response, MessagesToken.ResponseSyncHand);
                        }
                    }, () => SelectedDeviceFrom != null && SelectedDeviceTo != null)
                    );
            }
        }

        #endregion Commands

        #region BindProperties

        private ObservableCollection<DeviceModel> _DevicesFrom;
        /// <summary>
        /// Sets and gets the DevicesFrom property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DeviceModel> DevicesFrom
        {
            get { return _DevicesFrom; }

            set
            {
                // Compares references, so a new collection with the same devices still raises the
                // change.
                if (_DevicesFrom == value)
                {
                    return;
                }

                var oldValue = _DevicesFrom;
                _DevicesFrom = value;

                // Update bindings and broadcast change using GalaSoft.MvvmLight.Messaging
                RaisePropertyChanged(() => DevicesFrom, oldValue, value, true);
            }
        }

        private DeviceModel _SelectedDeviceFrom;
        /// <summary>
        /// Sets and gets the SelectedDeviceFrom property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DeviceModel SelectedDeviceFrom
        {
            get
            {
                return _SelectedDeviceFrom;
            }
            set
            {
                if (_SelectedDeviceFrom == value)
                {
                    return;
                }

                _SelectedDeviceFrom = value;
                RaisePropertyChanged(() => SelectedDeviceFrom);

                // Only re-evaluates SynchronizeCommand. DevicesTo is rebuilt by
                // ChangedSelectedDeviceFromCommand, not here.
                RaiseCommandCanExecute();
            }
        }

        private ObservableCollection<DeviceModel> _DevicesTo;
        /// <summary>
        /// Sets and gets the DevicesTo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DeviceModel> DevicesTo
        {
            get { return _DevicesTo; }

            set
            {
                if (_DevicesTo == value)
                {
                    return;
                }

                var oldValue = _DevicesTo;
                _DevicesTo = value;

                // Update bindings and broadcast change using GalaSoft.MvvmLight.Messaging
                RaisePropertyChanged(() => DevicesTo, oldValue, value, true);
            }
        }

        private DeviceModel _SelectedDeviceTo;
        /// <summary>
        /// Sets and gets the SelectedDeviceTo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public DeviceModel SelectedDeviceTo
        {
            get
            {
                return _SelectedDeviceTo;
            }
            set
            {
                if (_SelectedDeviceTo == value)
                {
                    return;
                }

                // The target choice decides between the all-devices path and the single-device
                // path in SynchronizeCommand.
                _SelectedDeviceTo = value;
                RaisePropertyChanged(() => SelectedDeviceTo);

                RaiseCommandCanExecute();
            }
        }

        private RelayCommand<int> _ChangedSelectedDeviceFromCommand;
        /// <summary>
        /// Get a command
        /// </summary>
        public RelayCommand<int> ChangedSelectedDeviceFromCommand
        {
            get
            {
                // The parameter is the source device ID from the view, and the command is disabled
                // for ID 0. The body itself reads SelectedDeviceFrom.
                return _ChangedSelectedDeviceFromCommand
                  ?? (_ChangedSelectedDeviceFromCommand = new RelayCommand<int>((deviceFromID) => {
                      // Works on a new list built from _DevicesToBase, so removing the source
                      // leaves the base list intact for the next change.
                      List<DeviceModel> devicesCurrent = _DevicesToBase.CloneDevicesModel().ToList();
                      // Matches the source by ID. When nothing matches, device is null and Remove
                      // leaves the list unchanged.
                      DeviceModel device = devicesCurrent.FirstOrDefault(d => d.ID == SelectedDeviceFrom.ID);
                      devicesCurrent.Remove(device);

                      // For example, base [All, A, B] with source A gives targets [All, B], and
                      // All becomes selected.
                      DevicesTo = new ObservableCollection<DeviceModel>(devicesCurrent);
                      SelectedDeviceTo = DevicesTo.FirstOrDefault();

                      RaiseCommandCanExecute();

                  }, (deviceFromID) => deviceFromID != 0));

            }
        }

        #endregion BindProperties

        #region ctor

        public SyncHandModalWindowViewModel(IDataService dataService, IDialogService dialogService, ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _Logger = logger;

            RegisterMessenges();
        }

        private void RegisterMessenges()
        {
            Messenger.Default.Register<IEnumerable<DeviceModel>>(this, MessagesToken.SendFromDevicesToModalWindowSyncHand, 
                (dm) => {
                // Fills the source list from the message and selects its first entry, or null when
                // it is empty.
                DevicesFrom = new ObservableCollection<DeviceModel>(dm);
                SelectedDeviceFrom = DevicesFrom.FirstOrDefault();
            });

            Messenger.Default.Register<IEnumerable<DeviceModel>>(this, MessagesToken.SendToDevicesToModalWindowSyncHand,
                (dm) => {
                // Only Name is set on this entry, and the All branch of SynchronizeCommand relies
                // on that name alone.
                DeviceModel deviceAll = new DeviceModel();
                deviceAll.Name = _All;

                DevicesTo = new ObservableCollection<DeviceModel>(dm);
                DevicesTo.Insert(0, deviceAll);

                SelectedDeviceTo = DevicesTo.FirstOrDefault();

                // The snapshot is taken after All is inserted, so the base list also starts with
                // All. This message must be handled before ChangedSelectedDeviceFromCommand runs,
                // because that command reads _DevicesToBase.
                _DevicesToBase = DevicesTo.ToList(); // it used for compare
            });
        }

        #endregion ctor

        #region Helpers

        /// <summary>
        /// RaiseCanExecuteChanged for SynchronizeCommand
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            // Called from both selection setters, so the Synchronize button follows the current
            // source and target.
            SynchronizeCommand.RaiseCanExecuteChanged();
        }

        #endregion Helpers
    }
}
