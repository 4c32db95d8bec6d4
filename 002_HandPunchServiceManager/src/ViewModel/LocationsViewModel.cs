/*
 * Holds the list of locations shown in a grid, loads it from the data service when constructed and
 * on Refresh, and deletes checked or single-row locations after a confirmation dialog. It talks to
 * other view models only through the default MVVM Light Messenger. It sends tab switches and
 * locations to edit, and it listens for locations that come back as added, updated or restored.
 * Loading, a confirmed delete, and the add, update and restore handlers each end, on success, by
 * sending the result of CloneLocations on the SendLocationsToTabControl token. The Select,
 * Unselect and Delete commands depend on each location's Select flag, so code that changes those
 * flags re-raises CanExecuteChanged on them.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// View model for User control Locations
    /// </summary>
    public class LocationsViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The data service reads and deletes locations, the dialog service shows errors and
        /// confirmations, and the logger records the same error text that is shown to the user.
        /// </summary>
        private readonly Services.IDataService _DataService;
        private readonly Services.IDialogService _DialogService;
        private readonly ILogger _Logger;

        #endregion Fields

        #region Command

        #region RefreshCommand

        private RelayCommand _RefreshCommand;

        /// <summary>
        /// Refresh list locations
        /// </summary>
        public RelayCommand RefreshCommand
        {
            get
            {
                // Built on first access and cached in the field, so bindings always get the same
                // instance. The load it runs catches its own exceptions and clears the busy flag.
                return _RefreshCommand
                    ?? (_RefreshCommand = new RelayCommand(
                    async () => await LoadLocationsAsync(),
                    () => { return true; },
                     false
                    ));
            }
        }

        #endregion RefreshCommand

        #region AddLocationCommand

        private RelayCommand _AddLocationCommand;

        /// <summary>
        /// Own UserControl add location
        /// </summary>
        public RelayCommand AddLocationCommand
        {
            get
            {
                // Switches to the LocationManagement tab and disables tab switching. It then hands
                // the editor a new, empty Location and flags that an add or edit is in progress.
                return _AddLocationCommand ??
                        (_AddLocationCommand =
                            new RelayCommand(
                                () =>
                                {
                                    Messenger.Default.Send(ViewModelNames.LocationManagement, MessagesToken.Tabs);
                                    Messenger.Default.Send(false, MessagesToken.TabsEnable);
                                    Messenger.Default.Send(new Location(), MessagesToken.UpdateLocationManager);
                                    //Messenger add or edit item true to exit
                                    Messenger.Default.Send(true, MessagesToken.IsAddOrEditItemToExit);
                                    RaiseCommandCanExecute();
                                },
                                () => { return true; }, false)
                            );
            }
        }

        #endregion AddLocationCommand

        #region DeleteLocationCommand

        private RelayCommand _DeleteLocationCommand;

        /// <summary>
        /// Delete location
        /// </summary>
        public RelayCommand DeleteLocationCommand
        {
            get
            {
                // Can run only when at least one location has its Select flag set.
                return _DeleteLocationCommand ?? (_DeleteLocationCommand = new RelayCommand(
                        async () =>
                        {
                            // ToList snapshots the checked items first, because DeleteLocations
                            // removes them from Locations while looping over this list. A lazy
                            // query over the same ObservableCollection would be modified during
                            // enumeration and throw.
                            List<Location> _SelectedLocations = Locations.Where(l => l.Select == true).ToList();
                            await DeleteLocations(_SelectedLocations);
                            // Clears the remaining checkboxes even if the user declined the
                            // confirmation.
                            UnselectedLocations();
                            RaiseCommandCanExecute();
                        },
                    () => { return (Locations != null && Locations.Count > 0 && Locations.Any(l => l.Select == true)); },
                    false
                        ));
            }
        }

        #endregion DeleteLocationCommand

        #region UpdateStatusBtnDeleteCommand

        private RelayCommand _UpdateStatusBtnDeleteCommand;

        /// <summary>
        /// Update Status button Delete on LocationsView UserControl when change Checkbox
        /// </summary>
        public RelayCommand UpdateStatusBtnDeleteCommand
        {
            get
            {
                // Invoked by the view when a row checkbox changes, so Delete's CanExecute is
                // re-evaluated against the current Select flags.
                return _UpdateStatusBtnDeleteCommand ??
                    (_UpdateStatusBtnDeleteCommand = new RelayCommand(() => { DeleteLocationCommand.RaiseCanExecuteChanged(); },
                    () => { return true; },
                    false));
            }
        }

        #endregion UpdateStatusBtnDeleteCommand

        #region DeletedLocationsCommand

        private RelayCommand _DeletedLocationsCommand;
        /// <summary>
        /// Show Deleted Locations
        /// </summary>
        public RelayCommand DeletedLocationsCommand
        {
            get
            {
                // Opens the DeletedLocations tab and asks it to load restorable locations.
                // Locations restored there come back through the SendRestoreLocationsToLocations
                // handler registered below.
                return _DeletedLocationsCommand ?? (_DeletedLocationsCommand = new RelayCommand(
                        () =>
                        {
                            Messenger.Default.Send(ViewModelNames.DeletedLocations, MessagesToken.Tabs);
                            Messenger.Default.Send(true, MessagesToken.LoadRestoreLocations);
                            Messenger.Default.Send(false, MessagesToken.TabsEnable);
                        },
                        () => { return true; },
                        false));
            }
        }

        #endregion DeletedLocationsCommand

        #region EditInRowLocationCommand

        private RelayCommand<int> _EditInRowLocationCommand;

        /// <summary>
        /// Edit location into row
        /// </summary>
        public RelayCommand<int> EditInRowLocationCommand
        {
            get
            {
                return _EditInRowLocationCommand ?? (_EditInRowLocationCommand = new RelayCommand<int>(id =>
                {
                    Messenger.Default.Send(ViewModelNames.LocationManagement, MessagesToken.Tabs);
                    // Finds the row by LocationID in the backing field and sends the result of
                    // Clone, not the row object itself. The UpdateLocation handler later swaps the
                    // grid row by LocationID.
                    Location _Location = locations.FirstOrDefault(l => l.LocationID == id);
                    Messenger.Default.Send<Location>(_Location.Clone(), MessagesToken.UpdateLocationManager);
                    Messenger.Default.Send(true, MessagesToken.IsAddOrEditItemToExit);
                    Messenger.Default.Send(false, MessagesToken.TabsEnable);
                },
                id => { return Locations != null; },
                false));
            }
        }

        #endregion EditInRowLocationCommand

        #region DeleteInRowLocationCommand

        private RelayCommand<int> _DeleteInRowLocationCommand;

        /// <summary>
        /// Delete location into row
        /// </summary>
        public RelayCommand<int> DeleteInRowLocationCommand
        {
            get
            {
                return _DeleteInRowLocationCommand ?? (_DeleteInRowLocationCommand = new RelayCommand<int>(
                    async id =>
                    {
                        // Normally yields one location. If no row has that id, the list is empty:
                        // DeleteLocations then shows the plural confirmation and removes nothing.
                        List<Location> selectedLocations = locations.Where(l => l.LocationID == id).ToList();
                        await DeleteLocations(selectedLocations);
                    },
                id => { return Locations != null; },
                false));
            }
        }

        #endregion DeleteInRowLocationCommand

        #region SelectAllLocationsCommand

        private RelayCommand _SelectAllLocationsCommand;

        /// <summary>
        /// Select all locations
        /// </summary>
        public RelayCommand SelectAllLocationsCommand
        {
            get
            {
                return _SelectAllLocationsCommand ?? (_SelectAllLocationsCommand = new RelayCommand(() =>
                    {
                        // After setting every flag, only Delete and UnSelectAll need
                        // re-evaluating, since SelectAll stays enabled while the list is
                        // non-empty.
                        foreach (Location d in Locations) { d.Select = true; }
                        DeleteLocationCommand.RaiseCanExecuteChanged();
                        UnSelectAllLocationsCommand.RaiseCanExecuteChanged();
                    },
                    () => { return (Locations != null && Locations.Count > 0); },
                    false));
            }
        }

        #endregion SelectAllLocationsCommand

        #region UnSelectAllLocationsCommand

        private RelayCommand _UnSelectAllLocationsCommand;

        /// <summary>
        /// Unselect all locations
        /// </summary>
        public RelayCommand UnSelectAllLocationsCommand
        {
            get
            {
                return _UnSelectAllLocationsCommand ?? (_UnSelectAllLocationsCommand = new RelayCommand(() =>
                    {
                        UnselectedLocations();
                        DeleteLocationCommand.RaiseCanExecuteChanged();
                    },
                    () => { return (Locations != null && Locations.Count > 0 && Locations.Any(d => d.Select == true)); },
                    false));
            }
        }

        #endregion UnSelectAllLocationsCommand

        /// <summary>
        /// Sets Select to false on every row. Callers reach it only through commands whose
        /// CanExecute requires a non-null list.
        /// </summary>
        private void UnselectedLocations()
        {
            foreach (Location d in Locations) { d.Select = false; }
        }

        #endregion Command

        #region Properties

        private ObservableCollection<Location> locations;

        /// <summary>
        /// List location for inserting in grid
        /// </summary>
        public ObservableCollection<Location> Locations
        {
            get { return locations; }
            set
            {
                // Skips notification when the same collection reference is assigned again. With
                // broadcast set to true, RaisePropertyChanged also sends a PropertyChangedMessage
                // carrying the old and new collections through the Messenger.
                if (locations == value) return;
                var oldValue = locations;
                locations = value;
                RaisePropertyChanged(() => Locations, oldValue, value, true);
            }
        }

        private Location _SelectedLocation;

        /// <summary>
        /// Selected location
        /// </summary>
        public Location SelectedLocation
        {
            get { return _SelectedLocation; }
            set
            {
                // Any change of selection re-evaluates Delete, UnSelectAll and SelectAll.
                if (_SelectedLocation == value) return;
                _SelectedLocation = value;
                RaisePropertyChanged(() => SelectedLocation);
                RaiseCommandCanExecute();
            }
        }

        #endregion Properties

        #region Constractor

        /// <summary>
        /// View model for User control Locations
        /// </summary>
        public LocationsViewModel(Services.IDataService dataService, Services.IDialogService dialogService, ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _Logger = logger;
            // Handlers are registered before loading starts, so messages that arrive while the
            // load is still running are handled.
            RegisterMessenges();
            // Fire-and-forget: the constructor returns before data arrives, and Locations stays
            // null until then or after a failed load. This is why the handlers and CanExecute
            // checks test for null.
            LoadLocations();
        }

        #region Messenges

        private void RegisterMessenges()
        {
            // Listen for the messenger that add added new Location
            Messenger.Default.Register<Location>(this, MessagesToken.AddLocation, l =>
            {
                // Creates the collection if an added location arrives before any list was loaded.
                if (Locations == null) Locations = new ObservableCollection<Location>();
                Locations.Add(l);
                // Sends the whole list, cloned, plus a true flag on
                // IsLocationsChangedToTabControl.
                Messenger.Default.Send(LocationsModelExtension.CloneLocations(Locations), MessagesToken.SendLocationsToTabControl);
                Messenger.Default.Send(true, MessagesToken.IsLocationsChangedToTabControl);
            });

            // Listen for the messenger that add update Location
            Messenger.Default.Register<Location>(this, MessagesToken.UpdateLocation, l =>
            {
                Location _Location = Locations.FirstOrDefault(d => d.LocationID == l.LocationID);
                if (_Location != null)
                {
                    // Removing and inserting at the same index keeps the row's position. For
                    // example, an updated location whose row sits at index 2 stays at index 2. If
                    // no row has its LocationID, nothing is inserted, but the list is still sent.
                    int index = Locations.IndexOf(_Location);
                    Locations.Remove(_Location);
                    Locations.Insert(index, l);
                }
                Messenger.Default.Send(LocationsModelExtension.CloneLocations(Locations), MessagesToken.SendLocationsToTabControl);
                Messenger.Default.Send(true, MessagesToken.IsLocationsChangedToTabControl);
            });

            // Listen for the messenger that restore locations
            Messenger.Default.Register<IEnumerable<Location>>(this, MessagesToken.SendRestoreLocationsToLocations,
                locations =>
                {
                    if (Locations == null) Locations = new ObservableCollection<Location>();
                    // Restored locations are appended to the end of the list in the order
                    // received.
                    foreach (Location l in locations)
                    {
                        Locations.Add(l);
                    }
                    Messenger.Default.Send(LocationsModelExtension.CloneLocations(Locations), MessagesToken.SendLocationsToTabControl);
                    Messenger.Default.Send(true, MessagesToken.IsLocationsChangedToTabControl);
                });
        }

        #endregion Messenges

        private async Task LoadLocationsAsync()
        {
            // Starts with the generic retrieval message. Only a SqlException numbered 50000
            // replaces it with the server's own text; other SQL errors get a prefix, and non-SQL
            // errors show it as is.
            string messageEx = MessagesApp.UnableRetrieveLocations;
            try
            {
                // Turns the busy indicator on; the finally block turns it off on every path,
                // including failures.
                Services.MessengerBusy.SetBusy(true);
                IEnumerable<Location> _Locations = await _DataService.GetLocationsAsync();
                // Replacing the collection goes through the Locations setter, which notifies the
                // grid and broadcasts the change.
                Locations = new ObservableCollection<Location>(_Locations);
                // Send location to tabControl
                Messenger.Default.Send(LocationsModelExtension.CloneLocations(_Locations), MessagesToken.SendLocationsToTabControl);
            }
            // Exception SQL
            catch (SqlException ex)
            {
                // SQL Server gives error number 50000 to errors raised with a custom message text,
                // so that text is shown to the user unchanged. Any other number shows the generic
                // message with a prefix.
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
            // Exception Not SQL
            catch (Exception ex)
            {
                string error = ex.Message;
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                Services.MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Async void wrapper so the constructor can start loading without awaiting it.
        /// </summary>
        private async void LoadLocations()
        {
            await LoadLocationsAsync();
        }

        /// <summary>
        /// Raise CommandCanExecute
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            // Re-evaluates the three commands whose CanExecute depends on the list or the Select
            // flags.
            DeleteLocationCommand.RaiseCanExecuteChanged();
            UnSelectAllLocationsCommand.RaiseCanExecuteChanged();
            SelectAllLocationsCommand.RaiseCanExecuteChanged();
        }

        private async Task DeleteLocations(List<Location> selectedLocations)
        {
            // Same error-message scheme as LoadLocationsAsync, with the generic deletion message
            // as the default.
            string messageEx = MessagesApp.UnableDeleteLocations;
            try
            {
                Services.MessengerBusy.SetBusy(true);
                // With one location, the prompt names it through YouWantDeleteLocation; with any
                // other count, zero included, it uses the plural prompt.
                string mes = selectedLocations.Count == 1 ? MessagesApp.YouWantDeleteLocation(selectedLocations[0].LocationName) : MessagesApp.YouWantDeleteSelectedLocations;
                //Show Dialog confirmation
                if (_DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, mes))
                {
                    // Each location is deleted in the data service and then removed from the grid
                    // before the next one starts. If a delete throws, earlier rows are already
                    // gone, the remaining ones stay, and the catch blocks report the error.
                    foreach (Location loc in selectedLocations)
                    {
                        //Delete locations after confirmation
                        await _DataService.DeleteLocationAsync(loc);
                        Locations.Remove(loc);
                    }
                    // Moves the selection to the first remaining row, or null if the list is now
                    // empty. The setter also re-raises the command states.
                    SelectedLocation = Locations.FirstOrDefault();
                    Messenger.Default.Send(LocationsModelExtension.CloneLocations(Locations), MessagesToken.SendLocationsToTabControl);
                    RaiseCommandCanExecute();
                }
            }
            // Exception SQL
            catch (SqlException ex)
            {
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
            // Exception Not SQL
            catch (Exception ex)
            {
                string error = ex.Message;
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                _Logger.Error(messageEx);
            }
            finally
            {
                Services.MessengerBusy.SetBusy(false);
            }
        }

        #endregion Constractor
    }
}
