/*
 * Controls the managed Windows service through an ILauncher and shows licensing hints for the
 * current activation state. The start, stop, restart and download-request commands share one busy
 * flag. Each sets the flag, awaits its operation and reports any exception through the logger and
 * an error dialog. It then clears the flag and re-queries CanExecute for the three service
 * commands. Those checks read the live service status, so start is offered only when the service
 * is stopped, and stop or restart only when it is running. The activation state arrives on the
 * ActivationStateToService token or is derived by SetApplicationState, and it drives the four
 * message fragments and five link visibilities.
 */
using System;
using System.ServiceProcess;
using System.Windows;
using System.Diagnostics;

using NLog;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;

using WinserviceLauncher;

namespace HandPunchServiceManager.ViewModel
{
    public class ServiceViewModel : ViewModelBase
    {
        readonly IDataService _DataService;
        readonly ILogger _Logger;
        readonly IDialogService _DialogService;
        readonly INavigationService _NavigationService;
        readonly ILicensingService _LicensingService;

        /// <summary>
        /// Performs starting, stopping and restarting of the managed service and reports its
        /// status.
        /// </summary>
        readonly ILauncher _Launcher;

        /// <summary>
        /// Shared by all four async commands; while it is true, the start, stop, restart and
        /// download-request checks all return false.
        /// </summary>
        bool _IsBusy = false;
        ActivationState _ActivationState;
        private RelayCommand _StartCommand;
        private RelayCommand _StopCommand;
        private RelayCommand _RestartCommand;
        private RelayCommand _RegisterLinkCommand;
        private RelayCommand _DownloadRequestCommand;
        private RelayCommand _LicenseBayLinkCommand;

        /// <summary>
        /// Filled together by SetMessages according to the activation state; all four are null once
        /// the application is licensed.
        /// </summary>
        private string _LicenseMessage_1;
        private string _LicenseMessage_2;
        private string _LicenseMessage_3;
        private string _LicenseMessage_4;
        /// <summary>
        /// Every link and download control starts collapsed until an activation state is applied.
        /// </summary>
        private Visibility _VisibleRegisterLink = Visibility.Collapsed;
        private Visibility _VisibleReRegisterLink = Visibility.Collapsed;
        private Visibility _VisibleLicenseBayLink = Visibility.Collapsed;
        private Visibility _VisibleDownloadRequest = Visibility.Collapsed;
        private Visibility _VisibleImageDownload = Visibility.Collapsed;

        #region Commands
        public RelayCommand StartCommand
        {
            get
            {
                // Created on first access and cached like the other commands, so CanExecute
                // re-queries reach the instance the view is bound to.
                return _StartCommand ?? (_StartCommand = new RelayCommand(
                    async () =>
                    {
                        try
                        {
                            _IsBusy = true;
                            // Start passes the configured timeout from application settings, while
                            // stop and restart pass a fixed value of 5.
                            await _Launcher.StartAsync(Properties.Settings.Default.StartStopTimeout);
                        }
                        catch(Exception)
                        {
                            // Any exception thrown while starting ends here and is shown as a
                            // fixed message.
                            _Logger.Error(MessagesApp.ErrorOccurredStartingHandPunchService);
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.ErrorOccurredStartingHandPunchService);
                        }
                        finally
                        {
                            // Runs after failures as well, so the buttons are re-enabled according
                            // to the service status at that moment.
                            _IsBusy = false;
                            RaiseCommandCanExecute();
                        }
                    },
                    () =>
                    {
                        return IsCanStartService();
                    }));
            }
        }

        public RelayCommand StopCommand
        {
            get
            {
                return _StopCommand ?? (_StopCommand = new RelayCommand(
                    async () =>
                    {
                        try
                        {
                            _IsBusy = true;
                            await _Launcher.StopAsync(5);
                        }
                        catch (Exception)
                        {
                            _Logger.Error(MessagesApp.ErrorOccurredStoppingHandPunchService);
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.ErrorOccurredStoppingHandPunchService);
                        }
                        finally
                        {
                            _IsBusy = false;
                            RaiseCommandCanExecute();
                        }
                    },
                    () =>
                    {
                        return IsCanStopService();
                    }));
            }
        }

        public RelayCommand RestartCommand
        {
            get
            {
                return _RestartCommand ?? (_RestartCommand = new RelayCommand(
                    async () =>
                    {
                        try
                        {
                            _IsBusy = true;
                            // Restart is offered only while the service is running; see
                            // IsCanReStartService.
                            await _Launcher.RestartAsync(5);
                        }
                        catch (Exception)
                        {
                            _Logger.Error(MessagesApp.ErrorOccurredRestartingHandPunchService);
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.ErrorOccurredRestartingHandPunchService);
                        }
                        finally
                        {
                            _IsBusy = false;
                            RaiseCommandCanExecute();
                        }
                    },
                    () =>
                    {
                        return IsCanReStartService();
                    }));
            }
        }

        public RelayCommand RegisterLinkCommand
        {
            get
            {
                return _RegisterLinkCommand ?? (_RegisterLinkCommand = new RelayCommand(
                    () =>
                    {
                        // Switches the first window to the registration screen and then passes it
                        // the current state, which that screen uses to choose between adding and
                        // updating license values.
                        Messenger.Default.Send<ViewModelNames>(ViewModelNames.Registration, MessagesToken.FirstWindow);

                        Messenger.Default.Send<ActivationState>(_ActivationState, MessagesToken.ActivationStateToRegistration);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand LicenseBayLinkCommand
        {
            get
            {
                return _LicenseBayLinkCommand ?? (_LicenseBayLinkCommand = new RelayCommand(
                    () =>
                    {
                        // Hands the purchase target to Process.Start; the command is always
                        // enabled.
                        Process.Start(Links.BuyLicense);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }
        public RelayCommand DownloadRequestCommand
        {
            get
            {
                return _DownloadRequestCommand ?? (_DownloadRequestCommand = new RelayCommand(
                    async () =>
                    {
                        try
                        {
                            _IsBusy = true;
                            // Sends the download request through the data service; the trial
                            // message tells the user this is how logs get fetched on the next
                            // cycle.
                            await _DataService.SetRequest();
                        }
                        catch(Exception)
                        {
                            _Logger.Error(MessagesApp.UnableRetrieveRequestHandPunchService);
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.UnableRetrieveRequestHandPunchService);
                        }
                        finally
                        {
                            _IsBusy = false;
                            RaiseCommandCanExecute();
                        }
                    },
                    () =>
                    {
                        // Reuses the stop check, so a request can be sent only while the service
                        // is running and no other command is busy.
                        return IsCanStopService();
                    }));
            }
        }
        #endregion Commands

        #region Properties
 
        /// <summary>
        /// Like the other property setters here, it skips the change notification when the value is
        /// unchanged.
        /// </summary>
        public string LicenseMessage_1
        {
            get { return _LicenseMessage_1; }
            set
            {
                if (_LicenseMessage_1 == value)
                    return;

                _LicenseMessage_1 = value;
                RaisePropertyChanged(() => this.LicenseMessage_1);
            }
        }

        public string LicenseMessage_2
        {
            get { return _LicenseMessage_2; }
            set
            {
                if (_LicenseMessage_2 == value)
                    return;

                _LicenseMessage_2 = value;
                RaisePropertyChanged(() => this.LicenseMessage_2);
            }
        }
        
        public string LicenseMessage_3
        {
            get { return _LicenseMessage_3; }
            set
            {
                if (_LicenseMessage_3 == value)
                    return;

                _LicenseMessage_3 = value;
                RaisePropertyChanged(() => this.LicenseMessage_3);
            }
        }
        public string LicenseMessage_4
        {
            get { return _LicenseMessage_4; }
            set
            {
                if (_LicenseMessage_4 == value)
                    return;

                _LicenseMessage_4 = value;
                RaisePropertyChanged(() => this.LicenseMessage_4);
            }
        }

        /// <summary>
        /// Visible in Trial and LicenseIsCorrupted; collapsed once licensed.
        /// </summary>
        public Visibility VisibleRegisterLink
        {
            get { return _VisibleRegisterLink; }
            set
            {
                if (_VisibleRegisterLink == value)
                    return;

                _VisibleRegisterLink = value;
                RaisePropertyChanged(() => this.VisibleRegisterLink);
            }
        }

        /// <summary>
        /// Visible only when the license is corrupted.
        /// </summary>
        public Visibility VisibleReRegisterLink
        {
            get { return _VisibleReRegisterLink; }
            set
            {
                if (_VisibleReRegisterLink == value)
                    return;

                _VisibleReRegisterLink = value;
                RaisePropertyChanged(() => this.VisibleReRegisterLink);
            }
        }
        /// <summary>
        /// Visible only in Trial.
        /// </summary>
        public Visibility VisibleLicenseBayLink
        {
            get { return _VisibleLicenseBayLink; }
            set
            {
                if (_VisibleLicenseBayLink == value)
                    return;

                _VisibleLicenseBayLink = value;
                RaisePropertyChanged(() => this.VisibleLicenseBayLink);
                
            }
        }
        /// <summary>
        /// Visible only in Trial, together with VisibleImageDownload.
        /// </summary>
        public Visibility VisibleDownloadRequest
        {
            get { return _VisibleDownloadRequest; }
            set
            {
                if (_VisibleDownloadRequest == value)
                    return;

                _VisibleDownloadRequest = value;
                RaisePropertyChanged(() => this.VisibleDownloadRequest);
            }
        }

        public Visibility VisibleImageDownload
        {
            get { return _VisibleImageDownload; }
            set
            {
                if (_VisibleImageDownload == value)
                    return;

                _VisibleImageDownload = value;
                RaisePropertyChanged(() => this.VisibleImageDownload);
            }
        }

        /// <summary>
        /// True for Trial and License and false only for LicenseIsCorrupted; it is computed each
        /// time it is read.
        /// </summary>
        public bool IsEnabledTab => _ActivationState != ActivationState.LicenseIsCorrupted;
        #endregion Properties

        #region Constructor
        public ServiceViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, ILogger logger, ILicensingService licensingService, ILauncher launcher)
        {
            this._DataService = dataService;
            this._DialogService = dialogService;
            this._NavigationService = navigationService;
            this._LicensingService = licensingService;

            this._Logger = logger;
            this._Launcher = launcher;

            // Each state message records the state and immediately refreshes the message text and
            // link visibility to match.
            Messenger.Default.Register<ActivationState>(this, MessagesToken.ActivationStateToService, (act) =>
            {
                _ActivationState = act;
                SetMessages(_ActivationState);
                SetVisibility(_ActivationState);
            });
        }
        #endregion Constructor

        #region Non publics functions

        /// <summary>
        /// Returns false while any command is running; otherwise true only when the launcher
        /// reports Stopped, so transitional statuses such as StartPending keep start disabled.
        /// </summary>
        private bool IsCanStartService()
        {
            if (_IsBusy)
            {
                return false;
            }

            return _Launcher.GetStatus() == ServiceControllerStatus.Stopped;
        }

        /// <summary>
        /// Uses the same busy guard and allows a restart only in the Running status.
        /// </summary>
        private bool IsCanReStartService()
        {
            if (_IsBusy)
            {
                return false;
            }

            return _Launcher.GetStatus() == ServiceControllerStatus.Running;
        }

        private bool IsCanStopService()
        {
            if (_IsBusy)
            {
                return false;
            }
            return _Launcher.GetStatus() == ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Called from each command's finally block so the buttons reflect the new service status
        /// and the cleared busy flag.
        /// </summary>
        private void RaiseCommandCanExecute()
        {
            StartCommand.RaiseCanExecuteChanged();
            StopCommand.RaiseCanExecuteChanged();
            RestartCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Derives the activation state from the stored encoded application id. No stored id means
        /// Trial, an id the licensing service accepts means License, and one it rejects means
        /// LicenseIsCorrupted. The state goes to the tab control and refreshes this view's text and
        /// links. Because the method is async void, callers cannot await it, so its exceptions are
        /// handled inside.
        /// </summary>
        private async void SetApplicationState()
        {
            string encodedAppId = null;
            try
            {
                MessengerBusy.SetBusy(true);
                encodedAppId = await _DataService.GetEncodedApplicationIdAsync();
                if (encodedAppId == null)
                {
                    _ActivationState = ActivationState.Trial;
                }
                else
                {
                    var keyResult = await _LicensingService.CheckKeyAsync(encodedAppId);
                    if (keyResult.IsValidKey())
                        _ActivationState = ActivationState.License;
                    else
                        _ActivationState = ActivationState.LicenseIsCorrupted;
                }
                Messenger.Default.Send<ActivationState>(_ActivationState, MessagesToken.ActivationStateToTabControl);
                SetMessages(_ActivationState);
                SetVisibility(_ActivationState);
            }  
            catch(Exception ex)
            {
                // A failure after an id was read, for example during the key check, falls back to
                // License and notifies the tab control. A failure while reading the id shows a
                // generic error and leaves the state unchanged.
                if (encodedAppId != null)
                {
                    _ActivationState = ActivationState.License;
                    Messenger.Default.Send<ActivationState>(_ActivationState, MessagesToken.ActivationStateToTabControl);
                }
                else
                    _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.SomeErrorOccurredSeeLog);

                _Logger.Error(MessagesApp.ErrorCheckKey);
            }       
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Trial fills all four fragments, and LicenseIsCorrupted keeps only the third, which
        /// carries the support contact text. Any other state clears all four.
        /// </summary>
        private void SetMessages(ActivationState activationState)
        {
            if (activationState == ActivationState.Trial)
            {
                // This fragment ends with "(" and LicenseMessage_2 is ")", so the view shows the
                // two around whatever it places between them.
                LicenseMessage_1 = "During trial mode, you have to press \"Download Request\" button (";
                LicenseMessage_2 = ")";
                LicenseMessage_3 = "and only 5 registartions will be downloaded during next cycle.";
                LicenseMessage_4 = "Once program is registered, all logs will be automatically downloaded \r\neach cycle.";
            }
            else if (activationState == ActivationState.LicenseIsCorrupted)
            {
                LicenseMessage_1 = null;
                LicenseMessage_2 = null;
                LicenseMessage_3 = "If you have registered and you continue seeing this message,\r\nplease contact us at support@helpdesk.example or 1-800-555-0100.";
                LicenseMessage_4 = null;
            }
            else
            {
                LicenseMessage_1 = null;
                LicenseMessage_2 = null;
                LicenseMessage_3 = null;
                LicenseMessage_4 = null;
            }
        }
        /// <summary>
        /// Trial shows the buy, register, download-request and image elements. LicenseIsCorrupted
        /// shows only register and re-register, and License hides everything.
        /// </summary>
        private void SetVisibility(ActivationState activationState)
        {
            if (activationState == ActivationState.Trial)
            {
                VisibleLicenseBayLink = Visibility.Visible;
                VisibleRegisterLink = Visibility.Visible;
                VisibleReRegisterLink = Visibility.Collapsed;
                VisibleDownloadRequest = Visibility.Visible;
                VisibleImageDownload = Visibility.Visible;
            }
            else if (activationState == ActivationState.LicenseIsCorrupted)
            {
                VisibleLicenseBayLink = Visibility.Collapsed;
                VisibleRegisterLink = Visibility.Visible;
                VisibleReRegisterLink = Visibility.Visible;
                VisibleDownloadRequest = Visibility.Collapsed;
                VisibleImageDownload = Visibility.Collapsed;
            }
            else
            {
                VisibleLicenseBayLink = Visibility.Collapsed;
                VisibleRegisterLink = Visibility.Collapsed;
                VisibleReRegisterLink = Visibility.Collapsed;
                VisibleDownloadRequest = Visibility.Collapsed;
                VisibleImageDownload = Visibility.Collapsed;
            }
        }

        #endregion Non publics functions
    }
}
