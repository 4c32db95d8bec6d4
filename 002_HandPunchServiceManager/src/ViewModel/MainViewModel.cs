/*
 * Runs the main window's shell: it chooses which child view model is shown, turns menu commands
 * into navigation, messages or opened links, and reflects the license state in the register and
 * trial indicators. The constructor subscribes to Messenger tokens and then starts
 * SetCurrentViewModel without awaiting it. SetCurrentViewModel reads the stored application id and
 * checks whether the service executable exists. It then uses CheckKey, which may call
 * CheckKeyWithLicenseService, to settle _ActivationState, and runs CheckDataBase once a license is
 * confirmed. That shared state is broadcast to other view models under several tokens, and the
 * register button and trial label are recomputed from it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using NLog;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// Every child screen is swapped in through CurrentViewModel, and other view models reach this
    /// one only through Messenger tokens, never by direct reference.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Private Fields
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        private readonly ILicensingService _LicensingService;
        /// <summary>
        /// Current license state; it is written by the startup check and by ActivationStateToMain
        /// messages, and read by RegisterCommand, SetVisibility and SetMessage.
        /// </summary>
        private ActivationState _ActivationState;

        private string _BusyText = "Loading ...";

        /// <summary>
        /// Set only through the IsAddOrEditItemToExit message; while true, ExitCommand asks for
        /// confirmation before closing.
        /// </summary>
        private bool _IsAddOrEditItem;
        /// <summary>
        /// Stays false until SetCurrentViewModel has checked for the service executable, so the
        /// register button remains collapsed until then.
        /// </summary>
        private bool _IsExistsService;

        #endregion Private Fields

        #region Commands

        private RelayCommand _ExitCommand;

        private RelayCommand _DBSettingsCommand;

        private RelayCommand _ConnectionStringCommand;

        private RelayCommand _ViewHelpCommand;

        private RelayCommand _ContactSupportCommand;

        private RelayCommand _ReportBugCommand;

        private RelayCommand _RequestFeatureCommand;

        private RelayCommand _BuyLicenseCommand;

        private RelayCommand _RegisterCommand;

        private RelayCommand _AboutCommand;

        #endregion Commands

        #region Public Properties

        public RelayCommand ExitCommand
        {
            get
            {
                // Closes at once unless an add or edit is flagged as in progress; in that case it
                // closes only if the user confirms the exit prompt.
                return _ExitCommand ?? (_ExitCommand = new RelayCommand(
                                       () =>
                                       {
                                           if (_IsAddOrEditItem)
                                           {
                                               if (_DialogService.ShowConfirmation(MessagesApp.HandPunchServiceTitle, MessagesApp.YouWantToExit))
                                               {
                                                   _DialogService.CloseApplication();
                                               }
                                           }
                                           else
                                           {
                                               _DialogService.CloseApplication();
                                           }
                                       },
                                       () => { return true; },
                                       false));
            }
        }

        public RelayCommand DBSettingsCommand
        {
            get
            {
                return _DBSettingsCommand ?? (_DBSettingsCommand = new RelayCommand(
                           () =>
                           {
                               // The database installer view becomes current first, and only then
                               // is the review flag sent with true.
                               CurrentViewModel = _NavigationService.ShowDbInstaller();
                               Messenger.Default.Send(true, MessagesToken.CreateDatabaseReview);
                           },
                           () => { return true; },
                           false));
            }
        }

        public RelayCommand ConnectionStringCommand
        {
            get
            {
                return _ConnectionStringCommand ?? (_ConnectionStringCommand = new RelayCommand(
                           () =>
                           {
                               return;
                           },
                           () => { return true; },
                           false));
            }
        }

        public RelayCommand ViewHelpCommand
        {
            get
            {
                return _ViewHelpCommand ?? (_ViewHelpCommand = new RelayCommand(
                           () =>
                           {
                               System.Diagnostics.Process.Start(Links.Help);
                           },
                           () => { return true; },
                           false));
            }
        }

        public RelayCommand ContactSupportCommand
        {
            get
            {
                return _ContactSupportCommand ?? (_ContactSupportCommand = new RelayCommand(
                           () =>
                           {
                               System.Diagnostics.Process.Start(Links.Support);
                           },
                           () => { return true; },
                           false));
            }
        }

        public RelayCommand ReportBugCommand
        {
            get
            {
                return _ReportBugCommand ?? (_ReportBugCommand = new RelayCommand(
                           () =>
                           {
                               System.Diagnostics.Process.Start(Links.ReportBug);
                           },
                           () => { return true; },
                           false));
            }
        }

        public RelayCommand RequestFeatureCommand
        {
            get
            {
                return _RequestFeatureCommand ?? (_RequestFeatureCommand = new RelayCommand(
                           () =>
                           {
                               System.Diagnostics.Process.Start(Links.RequestFeature);
                           },
                           () => { return true; },
                           false));
            }
        }

        public RelayCommand BuyLicenseCommand
        {
            get
            {
                return _BuyLicenseCommand ?? (_BuyLicenseCommand = new RelayCommand(
                                            () =>
                                            {
                                                System.Diagnostics.Process.Start(Links.BuyLicense);
                                            },
                                            () => { return true; },
                                            false));
            }
        }

        public RelayCommand RegisterCommand
        {
            get
            {
                return _RegisterCommand ?? (_RegisterCommand = new RelayCommand(
                           () =>
                           {
                               // Shows the registration view, clears it, and then hands it the
                               // current activation state, in that order, so the cleared form
                               // receives the latest state.
                               CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.Registration);
                               Messenger.Default.Send(true, MessagesToken.ClearRegistration);
                               Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToRegistration);
                           },
                            () => { return true; },
                           false));
            }
        }

        public RelayCommand AboutCommand
        {
            get
            {
                return _AboutCommand ?? (_AboutCommand = new RelayCommand(
                                       () =>
                                       {
                                           System.Diagnostics.Process.Start(Links.About);
                                       },
                                       () => { return true; },
                                       false));
            }
        }

        public string Version
        {
            get { return string.Format("Version: {0}", GetVersion()); }
        }

        /// <summary>
        /// Counts outstanding busy requests instead of storing a flag, so overlapping operations
        /// can each switch busy on and off.
        /// </summary>
        private int _IsBusyCounter;

        public bool IsBusy
        {
            // Busy while any request is outstanding: after true, true, false the counter is 1 and
            // IsBusy is still true; a second false brings it to 0.
            get => _IsBusyCounter != 0;

            set
            {
                // Each true adds one request and each false removes one; the change is raised on
                // every set, even when the resulting bool did not change.
                if (value)
                {
                    _IsBusyCounter++;

                }
                else
                {
                    _IsBusyCounter--;
                }
                RaisePropertyChanged(() => IsBusy);
            }
        }

        /// <summary>
        /// Separate counter for search activity, so search busy state does not affect the general
        /// IsBusy indicator.
        /// </summary>
        private int _IsBusyCounterSearch;

        public bool IsBusySearch
        {
            // Same counting rule as IsBusy: two true sets followed by one false still read as
            // busy.
            get => _IsBusyCounterSearch != 0;

            set
            {
                if (value)
                {
                    _IsBusyCounterSearch++;
                }
                else
                {
                    _IsBusyCounterSearch--;
                }
                RaisePropertyChanged(() => IsBusySearch);
            }
        }

        public string BusyText
        {
            get => _BusyText;

            set
            {
                // Setting an equal value returns early and raises no change notification; the
                // other simple setters below follow the same rule.
                if (_BusyText == value) return;
                _BusyText = value;
                RaisePropertyChanged(() => BusyText);
            }
        }

        private ViewModelBase _CurrentViewModel;

        public ViewModelBase CurrentViewModel
        {
            get => _CurrentViewModel;

            // MvvmLight's Set compares the old and new values and raises PropertyChanged only when
            // they differ.
            set => Set(() => CurrentViewModel, ref _CurrentViewModel, value);
        }

        /// <summary>
        /// Starts collapsed and is shown only by SetVisibility, once the license state and the
        /// executable check allow registration.
        /// </summary>
        private Visibility _VisibleRegister = Visibility.Collapsed;

        public Visibility VisibleRegister
        {
            get => _VisibleRegister;

            set
            {
                if (_VisibleRegister == value) return;
                _VisibleRegister = value;
                RaisePropertyChanged(() => VisibleRegister);
            }
        }

        private bool _IsEnabledRegister = true;

        public bool IsEnabledRegister
        {
            get => _IsEnabledRegister;

            set
            {
                if (_IsEnabledRegister == value) return;
                _IsEnabledRegister = value;
                RaisePropertyChanged(() => IsEnabledRegister);
            }
        }

        private Visibility _VisibleTrial = Visibility.Collapsed;

        public Visibility VisibleTrial
        {
            get => _VisibleTrial;

            set
            {
                if (_VisibleTrial == value) return;
                _VisibleTrial = value;
                RaisePropertyChanged(() => VisibleTrial);
            }
        }

        /// <summary>
        /// Holds the label text "Trial" in the trial state and null otherwise; it is written only
        /// by SetMessage.
        /// </summary>
        private string _Trial;

        public string Trial
        {
            get => _Trial;

            set
            {
                if (_Trial == value) return;
                _Trial = value;
                RaisePropertyChanged(() => Trial);
            }
        }

        private bool _IsEnabledMenu = true;

        public bool IsEnabledMenu
        {
            get => _IsEnabledMenu;

            set
            {
                if (_IsEnabledMenu == value) return;
                _IsEnabledMenu = value;
                RaisePropertyChanged(() => IsEnabledMenu);
            }
        }

        #endregion Public Properties

        #region Constructor

        public MainViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService,
                             ILogger logger, ILicensingService licensingService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _LicensingService = licensingService;

            // The handlers are registered before SetCurrentViewModel starts, so any message on
            // these tokens sent while the startup check runs already reaches this instance.
            Messenger.Default.Register<ViewModelNames>(this, MessagesToken.FirstWindow,
                                         (vm) =>
                                         {
                                             // Lets another view model ask for a different first
                                             // window by name.
                                             CurrentViewModel = _NavigationService.ShowFirstWindow(vm);
                                         });

            Messenger.Default.Register<bool>(this, MessagesToken.IsBusy,
                                         (b) =>
                                         {
                                             // Each message adds or removes one busy request
                                             // through the counter in IsBusy, so senders must pair
                                             // every true with a false.
                                             IsBusy = b;
                                         });

            Messenger.Default.Register<bool>(this, MessagesToken.IsBusySearch,
                                         (b) =>
                                         {
                                             IsBusySearch = b;
                                         });

            Messenger.Default.Register<ActivationState>(this, MessagesToken.ActivationStateToMain,
                                          (act) =>
                                          {
                                              // An incoming state replaces the stored one, and the
                                              // register visibility and trial label are recomputed
                                              // from it right away.
                                              _ActivationState = act;
                                              SetVisibility(_ActivationState);
                                              SetMessage(_ActivationState);
                                          });

            Messenger.Default.Register<bool>(this, MessagesToken.IsCreateDatabase,
                                         (isCreate) =>
                                         {
                                             // A true payload enables the register button and a
                                             // false one disables it; CheckDataBase also disables
                                             // it directly on a database error.
                                             SetEnabledRegister(isCreate);
                                         });

            Messenger.Default.Register<bool>(this, MessagesToken.MenuEnable,
                                          (m) =>
                                          {
                                              IsEnabledMenu = m;
                                          });

            Messenger.Default.Register<bool>(this, MessagesToken.IsAddOrEditItemToExit,
                                          (isAddOrEditItm) =>
                                          {
                                              _IsAddOrEditItem = isAddOrEditItm;
                                          });

            // Started without await because constructors cannot await; the method handles its own
            // exceptions and finishes later on its own.
            SetCurrentViewModel();
        }

        #endregion Constructor

        #region Private Methods

        #region Other

        private string GetVersion()
        {
            // The version comes from the entry assembly rather than this class's assembly, so it
            // reflects the running application.
            Assembly asm = Assembly.GetEntryAssembly();
            Version version = asm.GetName().Version;
            return version.ToString();
        }

        private void SetVisibility(ActivationState activationState)
        {
            // Registration is offered only when the app is not licensed and the service executable
            // exists: Trial with the executable gives Visible; License gives Collapsed; Trial
            // without the executable gives Collapsed.
            if (activationState != ActivationState.License && _IsExistsService)
            {
                VisibleRegister = Visibility.Visible;
            }
            else
            {
                VisibleRegister = Visibility.Collapsed;
            }
        }

        private void SetEnabledRegister(bool isEnabled)
        {
            IsEnabledRegister = isEnabled;
        }

        private void SetMessage(ActivationState activationState)
        {
            // Only the Trial state produces a label; License, LicenseIsCorrupted and any other
            // state clear it to null.
            if (activationState == ActivationState.Trial)
            {
                Trial = "Trial";
            }
            else
            {
                Trial = null;
            }
        }

        #endregion Other

        #region Check License Key and Database

        /// <summary>
        /// Works as async void, so nothing can await it or see its exceptions; every failure is
        /// caught here and leads to the database installer view.
        /// </summary>
        private async void SetCurrentViewModel()
        {
            MessengerBusy.SetBusy(true);

            try
            {
                // The application id is awaited before the executable check, and both results are
                // in place before any branch below runs.
                string encodedAppId = await _DataService.GetEncodedApplicationIdAsync();
                _IsExistsService = _DataService.IsExistsHandPunchServiceExe();

                // A missing or whitespace-only id means the app was never activated, so the state
                // becomes Trial without any license check.
                if (string.IsNullOrWhiteSpace(encodedAppId))
                {
                    _ActivationState = ActivationState.Trial;

                    // With the service executable installed, the user is sent to registration;
                    // without it, the tab view opens with the service and setting tabs hidden.
                    if (_IsExistsService)
                    {
                        CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.Registration);
                        Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToRegistration);
                    }
                    else
                    {
                        CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.TabControl);
                        Messenger.Default.Send(true, MessagesToken.HideTabs_Service_Setting);
                    }
                }
                else
                {
                    // CheckKey always sets CurrentViewModel, and may also set _ActivationState;
                    // the database is checked only when the result is License.
                    await CheckKey(encodedAppId);

                    if (_ActivationState == ActivationState.License)
                    {
                        await CheckDataBase();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception here, from reading the id, checking the key or checking the
                // database, ends on the database installer view.
                CurrentViewModel = _NavigationService.ShowDbInstaller();
            }
            finally
            {
                // These steps run on every path, including failures: busy is cleared, the register
                // button and trial label follow the final state, and the service and setting tabs
                // are hidden exactly when the executable is missing.
                MessengerBusy.SetBusy(false);
                SetVisibility(_ActivationState);
                SetMessage(_ActivationState);
                Messenger.Default.Send(!_IsExistsService, MessagesToken.HideTabs_Service_Setting);
            }
        }

        /// <summary>
        /// Settles the license state from the stored license limit and broadcasts it to the tab
        /// control, devices and registration view models, together with the numeric limit.
        /// </summary>
        private async Task CheckKey(string encodedAppId)
        {
            try
            {
                LicenseLimit licenseLimit = await _DataService.GetLicenseLimitAsync();
                // The result of CheckLicenseLimitToDate7days on the stored limit decides the path
                // below; when it passes, License is granted without asking the licensing service.
                bool isValidLicenseLimitToDate7 = licenseLimit.CheckLicenseLimitToDate7days();

                // When the local check fails, the online check is used only if the service
                // executable exists; without it the tabs are frozen and an error is shown.
                if (_IsExistsService)
                {
                    if (isValidLicenseLimitToDate7)
                    {
                        _ActivationState = ActivationState.License;
                        CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.TabControl);
                    }
                    else
                    {
                        await CheckKeyWithLicenseService(encodedAppId, licenseLimit, isValidLicenseLimitToDate7);
                    }
                }
                else
                {
                    if (isValidLicenseLimitToDate7)
                    {
                        _ActivationState = ActivationState.License;
                        CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.TabControl);
                    }
                    else
                    {
                        // This branch shows the frozen tab view but leaves _ActivationState as it
                        // was before the call.
                        CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.TabControl);
                        Messenger.Default.Send(true, MessagesToken.FreezeAllTabs);
                        _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.WeEereUnableToVerifyYourHandPunchServiceLicense);
                    }
                }

                // These broadcasts also run after CheckKeyWithLicenseService, which has already
                // sent the same tokens, so receivers can get the state twice.
                Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToTabControl);
                Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToDevices);
                Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToRegistration);
                Messenger.Default.Send(licenseLimit.Limit, MessagesToken.LicenseLimitToDevices);
            }
            catch (Exception)
            {
                // A failure while reading or checking the limit falls back to Trial and the
                // registration view, and only the registration view model is told the state.
                _ActivationState = ActivationState.Trial;
                CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.Registration);
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.SomeErrorOccurredSeeLog);
                Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToRegistration);
            }
        }

        /// <summary>
        /// Asks the licensing service about the encoded id and maps its answer, combined with the
        /// local limit check, onto an activation state.
        /// </summary>
        private async Task CheckKeyWithLicenseService(string encodedAppId, LicenseLimit licenseLimit, bool isValidLicenseLimitToDate7)
        {
            try
            {
                var response = await _LicensingService.CheckKeyAsync(encodedAppId);
                // A valid key takes the limit from the response, saves it with a true flag, checks
                // the device count against it, and grants License.
                if (response.IsValidKey())
                {
                    licenseLimit.SetLimit(response.LicenseKey.LicenseLimit);
                    await _DataService.UpdateValuesToVariablesAsync(licenseLimit, encodedAppId, true);
                    await _DataService.CheckNumberOfDevicesToLimit(licenseLimit);
                    _ActivationState = ActivationState.License;
                }
                else if (response.IsNotValidKey())
                {
                    // An invalid key saves the local limit with a false flag only when the local
                    // check passed, and the state always drops to Trial.
                    if (isValidLicenseLimitToDate7)
                    {
                        await _DataService.UpdateValuesToVariablesAsync(licenseLimit, encodedAppId, false);
                    }
                    _ActivationState = ActivationState.Trial;
                }
                else if (response.IsServerError())
                {
                    // A server error grants License only if the local limit check passed, after
                    // checking devices against that limit; otherwise the license is marked
                    // corrupted.
                    if (isValidLicenseLimitToDate7)
                    {
                        await _DataService.CheckNumberOfDevicesToLimit(licenseLimit);
                        _ActivationState = ActivationState.License;
                    }
                    else
                    {
                        _ActivationState = ActivationState.LicenseIsCorrupted;
                    }
                }

                // The first window is chosen from the activation state itself; if none of the
                // three response checks matched, the state left from earlier decides it.
                CurrentViewModel = _NavigationService.ShowFirstWindow(_ActivationState);

                Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToTabControl);
                Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToDevices);
                Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToRegistration);
                Messenger.Default.Send(licenseLimit.Limit, MessagesToken.LicenseLimitToDevices);
            }
            catch (Exception)
            {
                // Here the local check decides: if it passed, License and the tab view are
                // granted; if not, the license is marked corrupted and registration is shown.
                if (encodedAppId != null)
                {
                    if (isValidLicenseLimitToDate7)
                    {
                        _ActivationState = ActivationState.License;
                        CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.TabControl);
                        // Only the tab control view model learns the state on this path; devices
                        // and registration get no message here.
                        Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToTabControl);
                    }
                    else
                    {
                        _ActivationState = ActivationState.LicenseIsCorrupted;
                        _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.WeEereUnableToVerifyYourHandPunchServiceLicense);
                        CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.Registration);

                        Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToRegistration);
                    }
                }
                else
                {
                    // With no id at all, the fallback is Trial plus registration, matching the
                    // failure path in CheckKey.
                    _ActivationState = ActivationState.Trial;
                    _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.SomeErrorOccurredSeeLog);
                    CurrentViewModel = _NavigationService.ShowFirstWindow(ViewModelNames.Registration);
                    Messenger.Default.Send(_ActivationState, MessagesToken.ActivationStateToRegistration);
                }
            }
        }

        /// <summary>
        /// Runs after a License result and moves the user to the database installer when the
        /// database needs an update or cannot be used.
        /// </summary>
        private async Task CheckDataBase()
        {
            // Nested inside SetCurrentViewModel's own busy request, so its busy on and off form an
            // inner pair.
            MessengerBusy.SetBusy(true);
            try
            {
                var state = await _DataService.CheckStateDatabaseInstallerAsync();

                // Only OldVersion and DatabaseError change the view; any other state leaves the
                // tab view chosen by CheckKey in place.
                if (state == DatabaseState.OldVersion)
                {
                    CurrentViewModel = _NavigationService.ShowDbInstaller();
                }
                else if (state == DatabaseState.DatabaseError)
                {
                    // On a database error the register button is disabled before the installer
                    // view is shown.
                    SetEnabledRegister(false);
                    CurrentViewModel = _NavigationService.ShowDbInstaller();
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown to the user and also logged, and then the installer
                // view opens.
                string message = MessagesApp.ErrorCheckUpdatingDatabase + Environment.NewLine + ex.Message;

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, message);
                _Logger.Error(message);
                CurrentViewModel = _NavigationService.ShowDbInstaller();
            }
            // Reached after success and after a handled failure alike, because the catch block
            // does not rethrow.
            MessengerBusy.SetBusy(false);
        }
        #endregion Check License Key and Database

        #endregion Private Methods
    }
}
