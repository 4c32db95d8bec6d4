/*
 * Shows locations marked as deleted and lets the user restore them or remove them for good, either
 * one row at a time by ID or in bulk through each item's Select flag. The list loads when a true
 * arrives on the LoadRestoreLocations token. Each action asks for confirmation, calls
 * IDataService, removes the affected items from Locations and refreshes command states. Restored
 * items are cloned and sent on the SendRestoreLocationsToLocations token. An emptied list sends
 * true on TabsEnable and Locations on Tabs, as CancelCommand does, and SQL errors numbered 50000
 * show the server's own message text.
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
using System.Linq;
using System.Threading.Tasks;

namespace HandPunchServiceManager.ViewModel
{
    public class DeletedLocationsViewModel : ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly IDialogService _DialogService;
        private readonly ILogger _Logger;

        private RelayCommand _RestoreLocationCommand;
        private RelayCommand _DeleteLocationCommand;
        private RelayCommand _CancelCommand;
        private RelayCommand _SelectAllLocationsCommand;
        private RelayCommand _UnSelectAllLocationsCommand;
        private RelayCommand<int> _RestoreInRowLocationCommand;
        private RelayCommand<int> _DeleteInRowLocationCommand;
        private RelayCommand _UpdateStatusBtnToDependencyFromSelectCommand;
        /// <summary>
        /// Replaced as a whole on each load; restore and delete remove items from it in place.
        /// </summary>
        private ObservableCollection<Location> _Locations;

        public RelayCommand RestoreLocationCommand
        {
            get
            {
                // Bulk restore is enabled only while at least one location has Select set, as
                // checked by IsEnabledCommand.
                return _RestoreLocationCommand
                        ?? (_RestoreLocationCommand = new RelayCommand(
                        async () =>
                        {
                            // The selection is copied with ToList first, so RestoreLocations
                            // restores, removes and sends the same locations.
                            IEnumerable<Location> selectedLocations = Locations.Where(l => l.Select == true).ToList();
                            await RestoreLocations(selectedLocations);
                        },
                        () =>
                        {
                            return IsEnabledCommand();
                        }));
            }
        }

        public RelayCommand DeleteLocationCommand
        {
            get
            {
                return _DeleteLocationCommand
                        ?? (_DeleteLocationCommand = new RelayCommand(
                        async () =>
                        {
                            // Copied with ToList because DeleteLocations removes items from
                            // Locations while looping over this list; a lazy Where over Locations
                            // would throw when the collection changes during enumeration.
                            List<Location> selectedLocations = Locations.Where(l => l.Select == true).ToList();
                            await DeleteLocations(selectedLocations);
                        },
                        () =>
                        {
                            return IsEnabledCommand();
                        }));
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand
                        ?? (_CancelCommand = new RelayCommand(
                        () =>
                        {
                            // No can-execute delegate is given, so Cancel is always enabled; it
                            // changes no data and only sends the navigation and tab-enable
                            // messages.
                            Messenger.Default.Send(ViewModelNames.Locations, MessagesToken.Tabs);
                            Messenger.Default.Send(true, MessagesToken.TabsEnable);
                        }));
            }
        }

        public RelayCommand SelectAllLocationsCommand
        {
            get
            {
                return _SelectAllLocationsCommand
                        ?? (_SelectAllLocationsCommand = new RelayCommand(
                        () =>
                        {
                            // The can-execute delegates of the dependent commands read the Select
                            // flags, so they are told to re-query after every item has been
                            // flagged.
                            foreach (Location location in Locations)
                            {
                                location.Select = true;
                            }
                            DeleteLocationCommand.RaiseCanExecuteChanged();
                            RestoreLocationCommand.RaiseCanExecuteChanged();
                            UnSelectAllLocationsCommand.RaiseCanExecuteChanged();
                        },
                        () =>
                        {
                            // Enabled whenever the list has at least one item, selected or not.
                            return Locations != null && Locations.Count > 0;
                        }));
            }
        }

        public RelayCommand UnSelectAllLocationsCommand
        {
            get
            {
                return _UnSelectAllLocationsCommand
                        ?? (_UnSelectAllLocationsCommand = new RelayCommand(
                        () =>
                        {
                            foreach (Location location in Locations)
                            {
                                location.Select = false;
                            }

                            DeleteLocationCommand.RaiseCanExecuteChanged();
                            RestoreLocationCommand.RaiseCanExecuteChanged();
                            UnSelectAllLocationsCommand.RaiseCanExecuteChanged();
                        },
                        () =>
                        {
                            // Enabled only when at least one location is selected.
                            return Locations != null && Locations.Count > 0 && Locations.Any(d => d.Select == true);
                        }));
            }
        }



        public RelayCommand<int> RestoreInRowLocationCommand
        {
            get
            {
                return _RestoreInRowLocationCommand
                        ?? (_RestoreInRowLocationCommand = new RelayCommand<int>(
                        async (int id) =>
                        {
                            // Row actions match on LocationID and ignore the Select flags. If no
                            // item has that ID the list is empty, and RestoreLocations then shows
                            // the plural confirmation and passes an empty set to the service.
                            List<Location> selectedLocations = Locations.Where(l => l.LocationID == id).ToList();
                            await RestoreLocations(selectedLocations);
                        },
                        (int id) =>
                        {
                            // Only requires a loaded list; the ID itself is not checked here.
                            return Locations != null;
                        }));
            }
        }

        public RelayCommand<int> DeleteInRowLocationCommand
        {
            get
            {
                return _DeleteInRowLocationCommand
                        ?? (_DeleteInRowLocationCommand = new RelayCommand<int>(
                            async (int id) =>
                            {
                                // Uses the same ID lookup as the restore row command; the Select
                                // flags are neither read nor changed.
                                List<Location> selectedLocations = Locations.Where(l => l.LocationID == id).ToList();
                                await DeleteLocations(selectedLocations);
                            },
                        (int id) =>
                        {
                            return Locations != null;
                        }));
            }
        }

        public RelayCommand UpdateStatusBtnToDependencyFromSelectCommand
        {
            get
            {
                return _UpdateStatusBtnToDependencyFromSelectCommand
                        ?? (_UpdateStatusBtnToDependencyFromSelectCommand = new RelayCommand(
                        () =>
                        {
                            // Only re-queries the can-execute state of the three
                            // selection-dependent commands; it changes no data and is always
                            // executable.
                            DeleteLocationCommand.RaiseCanExecuteChanged();
                            RestoreLocationCommand.RaiseCanExecuteChanged();
                            UnSelectAllLocationsCommand.RaiseCanExecuteChanged();
                        },
                        () =>
                        {
                            return true;
                        }));
            }
        }

        /// <summary>
        /// Shared can-execute for bulk restore and delete. It returns false for a null or empty
        /// list, and otherwise true when any item has Select set.
        /// </summary>
        private Boolean IsEnabledCommand()
        {
            if (Locations != null && Locations.Count > 0)
            {
                return Locations.Any(l => l.Select == true);
            }
            else
            {
                return false;
            }
        }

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

                // This overload with broadcast set to true also sends a property-changed message
                // through the MVVM Light messenger carrying the old and new collections.
                RaisePropertyChanged<ObservableCollection<Location>>(() => Locations, oldValue, value, true);
            }
        }

        public DeletedLocationsViewModel(IDataService dataService,
                                         IDialogService dialogService,
                                         ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _Logger = logger;

            // Loading does not start here; it waits for the message registered in
            // RegisterMessenges.
            RegisterMessenges();
        }

        /// <summary>
        /// As async void it is not awaited by the message handler, so every exception is caught
        /// here. On failure Locations keeps its previous collection.
        /// </summary>
        private async void LoadDeletedLocationsAsync()
        {
            string message = MessagesApp.UnableRetrieveDeletedLocations;

            try
            {
                MessengerBusy.SetBusy(true);
                List<Location> deletedLocations = (await _DataService.GetDeletedLocationsAsync()).ToList();
                Locations = new ObservableCollection<Location>(deletedLocations);
            }
            catch (SqlException ex)
            {
                // SQL Server gives the number 50000 to errors raised with ad-hoc message text, so
                // that text is shown as it is; other SQL errors get the generic message with a
                // prefix.
                if (ex.Number == 50000)
                {
                    message = ex.Message;
                }
                else
                {
                    message = $"Sourse SqlException{Environment.NewLine} {message}";
                }

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, message);
                _Logger.Error(message);
            }
            catch (Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, message);
                _Logger.Error(message);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Called after removals, so the bulk buttons turn off once no selected item remains.
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            CancelCommand.RaiseCanExecuteChanged();
            DeleteLocationCommand.RaiseCanExecuteChanged();
            RestoreLocationCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Confirmation comes first, while the busy indicator is already set. Items are removed
        /// from Locations only after RemoveDeletedLocationsAsync completes, so an exception from
        /// the service leaves the list unchanged.
        /// </summary>
        private async Task DeleteLocations(List<Location> selectedLocations)
        {
            string messageEx = MessagesApp.UnableRemoveDeletedLocations;
            try
            {
                MessengerBusy.SetBusy(true);

                // Exactly one item gives a prompt naming it; zero or several items give the
                // generic prompt, and selectedLocations[0] is only read when the count is 1.
                string message = selectedLocations.Count == 1 ?
                                                MessagesApp.YouWantToDeleteLocationPermanently(selectedLocations[0].LocationName) :
                                                MessagesApp.YouWantToDeleteSelectedLocationsPermanently;

                if (_DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, message))
                {
                    await _DataService.RemoveDeletedLocationsAsync(selectedLocations);
                    foreach (Location location in selectedLocations)
                    {
                        Locations.Remove(location);
                    }
                    RaiseCommandCanExecute();

                    // An emptied list leaves nothing to manage here, so tabs are re-enabled and
                    // Locations is sent on the Tabs token, the same messages CancelCommand sends
                    // in the opposite order.
                    if (Locations.Count == 0)
                    {
                        Messenger.Default.Send(true, MessagesToken.TabsEnable);
                        Messenger.Default.Send(ViewModelNames.Locations, MessagesToken.Tabs);
                    }
                }
            }
            catch (SqlException ex)
            {
                if (ex.Number == 50000)
                {
                    messageEx = ex.Message;
                }
                else
                {
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                }

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Same flow as DeleteLocations, but the argument is an IEnumerable: Count() and
        /// ElementAt(0) each enumerate it, and both callers pass lists that are already copied.
        /// </summary>
        private async Task RestoreLocations(IEnumerable<Location> selectedLocations)
        {
            string messageEx = MessagesApp.UnableRestoreLocation;
            try
            {
                MessengerBusy.SetBusy(true);

                string message = selectedLocations.Count() == 1 ? MessagesApp.YouWantRestoreLocation(selectedLocations.ElementAt(0).LocationName) :
                                                                      MessagesApp.YouWantRestoreSelectedLocations;
                if (_DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, message))
                {
                    // Items leave the local list only after the service call completes, so a
                    // failed restore keeps them shown and still selected.
                    await _DataService.RestoreLocationsAsync(selectedLocations);
                    // The items are copied before removal; the same copy is then cloned and sent
                    // on.
                    var deletedLocations = selectedLocations.ToList();

                    foreach (Location location in deletedLocations)
                    {
                        Locations.Remove(location);
                    }
                    RaiseCommandCanExecute();

                    //Send For update to Locations and re-sort list wit respect to restore locations
                    Messenger.Default.Send<IEnumerable<Location>>(deletedLocations.CloneLocations(), MessagesToken.SendRestoreLocationsToLocations);

                    if (Locations.Count == 0)
                    {
                        Messenger.Default.Send(true, MessagesToken.TabsEnable);
                        Messenger.Default.Send(ViewModelNames.Locations, MessagesToken.Tabs);
                    }
                }
            }
            catch (SqlException ex)
            {
                if (ex.Number == 50000)
                {
                    messageEx = ex.Message;
                }
                else
                {
                    messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";
                }

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            catch (Exception)
            {
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        private void RegisterMessenges()
        {
            // False is ignored. Each true reloads the list from the service, which replaces the
            // collection and drops the current selection.
            Messenger.Default.Register<bool>(this, MessagesToken.LoadRestoreLocations, (isLoad) =>
            {
                if (isLoad)
                {
                    LoadDeletedLocationsAsync();
                }
            });
        }
    }
}
