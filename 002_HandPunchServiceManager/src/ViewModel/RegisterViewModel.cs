/*
 * Collects a five-part license key, activates it through the licensing service and stores the
 * result through the data service. The five section properties hold four-character upper-case
 * groups. Pasting a whole dashed key into the first section spreads it across all five, and the
 * IDataErrorInfo indexer flags groups that are too short. The registration command reads the
 * activation state received over the messenger to choose between adding and updating stored
 * license values, then broadcasts the new License state and navigates back to the tabs. Closing
 * either shuts the application, when the license is corrupted, or clears the sections and returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Data.SqlClient;

using NLog;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using HandPunchServiceManager.Services;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using ApplicationId = HandPunchServiceManager.Model.ApplicationId;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// Backs the registration screen and implements IDataErrorInfo so the view can show validation
    /// text for each key group.
    /// </summary>
    public class RegisterViewModel : ViewModelBase, IDataErrorInfo
    {
        readonly IDataService _DataService;
        readonly ILogger _Logger;
        readonly IDialogService _DialogService;
        readonly INavigationService _NavigationService;
        readonly ILicensingService _LicensingService;

        /// <summary>
        /// Set by messages on the ActivationStateToRegistration token and by a successful
        /// registration; it decides which data-service call registration makes and what
        /// CloseCommand does.
        /// </summary>
        ActivationState _ActivationState;
        /// <summary>
        /// Length of each key group; the full dashed key is NUMBER_CHAR * 6 characters (5 groups of
        /// 4 plus 4 dashes = 24).
        /// </summary>
        const int NUMBER_CHAR = 4;
        private RelayCommand _RegistrationCommand;
        private RelayCommand _BuyLicenseCommand;
        private RelayCommand _CloseCommand;

        string _KeySection1;
        string _KeySection2;
        string _KeySection3;
        string _KeySection4;
        string _KeySection5;
        private bool _FocusablseSection2;
        /// <summary>
        /// Holds the text produced by the most recent indexer lookup, returned through
        /// IDataErrorInfo.Error.
        /// </summary>
        string _Error;

        #region Commands
        public RelayCommand RegistrationCommand
        {
            get
            {
                // Created on first access and cached, so every binding receives the same command
                // instance and its CanExecute.
                return _RegistrationCommand ?? (_RegistrationCommand = new RelayCommand(
                    async () =>
                    {
                        // Default text shown when activation throws; only the SqlException branch
                        // can replace it.
                        string messageEx = MessagesApp.InvalidLicenseKeyMakeConnectedInternet;
                        // Rebuilds the key in dashed form for the licensing service, e.g. groups
                        // ABCD, EFGH, IJKL, MNOP, QRST give "ABCD-EFGH-IJKL-MNOP-QRST".
                        string licenseKey = $"{this.KeySection1}-{this.KeySection2}-{this.KeySection3}-{this.KeySection4}-{this.KeySection5}";
                        try
                        {
                            // The busy flag is cleared in finally, so it is reset on every exit,
                            // including the returns inside the catch blocks.
                            MessengerBusy.SetBusy(true);
                            // Only the third group goes to the edition check; a key that fails it
                            // is rejected before any activation request is made.
                            if (_LicensingService.CheckCorrectEdition(KeySection3))
                            {
                                // A null result means activation was refused; any other result is
                                // parsed into an ApplicationId, which also supplies the license
                                // limit.
                                string resultKey = await _LicensingService.ActivationKeyAsync(licenseKey);
                                if (resultKey != null)
                                {
                                    ApplicationId applicationId = new ApplicationId(resultKey);

                                    // In Trial the license values are added and in
                                    // LicenseIsCorrupted they are updated; if the state is already
                                    // License, neither store call runs and only the device-limit
                                    // check follows.
                                    if (this._ActivationState == ActivationState.Trial)
                                    {
                                        await _DataService.AddValuesToVariablesAsync(applicationId);
                                    }
                                    else if (this._ActivationState == ActivationState.LicenseIsCorrupted)
                                    {
                                        await _DataService.UpdateValuesToVariablesAsync(applicationId, true);
                                    }

                                    // When the device check returns false, the devices view is
                                    // sent a refresh request.
                                    bool bResult = await _DataService.CheckNumberOfDevicesToLimit(applicationId.LicenseLimit);
                                    if (!bResult)
                                    {
                                        Messenger.Default.Send(true, MessagesToken.IsRefreshDevices);
                                    }

                                    _DialogService.ShowInformation(MessagesApp.HandPunchServiceTitle, MessagesApp.RegistrationCompletedSuccessfully);

                                    // The tab control, main and devices receivers get the License
                                    // state before the navigation messages switch to the tab
                                    // control and its Locations tab.
                                    _ActivationState = ActivationState.License;
                                    Messenger.Default.Send<ActivationState>(_ActivationState, MessagesToken.ActivationStateToTabControl);
                                    Messenger.Default.Send<ActivationState>(_ActivationState, MessagesToken.ActivationStateToMain);
                                    Messenger.Default.Send<ActivationState>(_ActivationState, MessagesToken.ActivationStateToDevices);

                                    Messenger.Default.Send<ViewModelNames>(ViewModelNames.TabControl, MessagesToken.FirstWindow);
                                    Messenger.Default.Send<ViewModelNames>(ViewModelNames.Locations, MessagesToken.Tabs);
                                }
                                else
                                {
                                    _Logger.Info(MessagesApp.RegistrationCompletedInsuccessfull);
                                    _DialogService.ShowInformation(MessagesApp.HandPunchServiceTitle, MessagesApp.RegistrationCompletedInsuccessfull);
                                }
                            }
                            else
                            {
                                _Logger.Info(MessagesApp.InvalidLicenseKey);
                                _DialogService.ShowInformation(MessagesApp.HandPunchServiceTitle, MessagesApp.InvalidLicenseKey);
                            }
                            return;
                        }
                        catch (SqlException ex)
                        {
                            // SQL errors numbered 50000 show the server's own message text; any
                            // other SQL error shows the default text below a source line.
                            if (ex.Number == 50000)
                                messageEx = ex.Message;
                            else
                                messageEx = $"Sourse SqlException{Environment.NewLine} {messageEx}";

                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);

                            return;
                        }
                        catch (Exception ex)
                        {
                            string error = ex.Message;

                            // The dialog and the log both receive the default text held in
                            // messageEx.
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, messageEx);
                            _Logger.Error(messageEx);

                            return;
                        }
                        finally
                        {
                            MessengerBusy.SetBusy(false);
                        }
                    },
                    () =>
                    {
                        // Enabled only when the joined key is exactly 24 characters long; with
                        // every section null the join is "----" (length 4), so the button stays
                        // disabled until the groups are filled.
                        return ($"{KeySection1}-{KeySection2}-{KeySection3}-{KeySection4}-{KeySection5}").Length == NUMBER_CHAR * 6;
                    }));
            }
        }

        public RelayCommand BuyLicenseCommand
        {
            get
            {
                return _BuyLicenseCommand ?? (_BuyLicenseCommand = new RelayCommand(
                    () =>
                    {
                        Process.Start(Links.BuyLicense);
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand ?? (_CloseCommand = new RelayCommand(
                    () =>
                    {
                        if (this._ActivationState == ActivationState.LicenseIsCorrupted)
                            _DialogService.CloseApplication();
                        else
                        {
                            ClearSections();
                            Messenger.Default.Send<ViewModelNames>(ViewModelNames.TabControl, MessagesToken.FirstWindow);
                            Messenger.Default.Send<ViewModelNames>(ViewModelNames.Locations, MessagesToken.Tabs);
                            Messenger.Default.Send<ActivationState>(_ActivationState, MessagesToken.ActivationStateToTabControl);
                        }
                    },
                    () =>
                    {
                        return true;
                    }));
            }
        }

        #endregion Commands

        #region Properties

        /// <summary>
        /// A value longer than four characters, such as a pasted dashed key, goes to ParseKey
        /// instead of being stored here.
        /// </summary>
        public string KeySection1
        {
            get { return _KeySection1; }
            set
            {
                // The comparison uses the raw value before upper-casing, so typing "abcd" over a
                // stored "ABCD" still runs the setter and stores "ABCD".
                if (_KeySection1 == value)
                    return;
                // If ParseKey rejects the value, the field keeps its previous content, and the
                // notification below still fires with that old value.
                if (value?.Length > NUMBER_CHAR)
                {
                    this.ParseKey(value);
                }
                else
                {
                    _KeySection1 = value?.ToUpper();
                }

                RaisePropertyChanged(() => this.KeySection1);
            }
        }
        
        public string KeySection2
        {
            get { return _KeySection2; }
            set
            {
                if (_KeySection2 == value)
                    return;

                _KeySection2 = value?.ToUpper();
                RaisePropertyChanged(() => this.KeySection2);
            }
        }

        public string KeySection3
        {
            get { return _KeySection3; }
            set
            {
                if (_KeySection3 == value)
                    return;

                _KeySection3 = value?.ToUpper();
                RaisePropertyChanged(() => this.KeySection3);
            }
        }

        public string KeySection4
        {
            get { return _KeySection4; }
            set
            {
                if (_KeySection4 == value)
                    return;

                _KeySection4 = value?.ToUpper();
                RaisePropertyChanged(() => this.KeySection4);
            }
        }

        public string KeySection5
        {
            get { return _KeySection5; }
            set
            {
                if (_KeySection5 == value)
                    return;

                _KeySection5 = value?.ToUpper();
                RaisePropertyChanged(() => KeySection5);
                
                // This is the only setter that re-evaluates RegistrationCommand's CanExecute;
                // ParseKey and ClearSections set the fifth group last, so they reach this call
                // whenever that group changes.
                RegistrationCommand.RaiseCanExecuteChanged();
            }
        }
        
        public bool FocusablseSection2
        {
            get { return _FocusablseSection2; }
            set
            {
                if (_FocusablseSection2 == value)
                    return;

                _FocusablseSection2 = value;
                RaisePropertyChanged(() => this.FocusablseSection2);
            }
        }

        #endregion Properties

        public string Error => this._Error;

        /// <summary>
        /// A group shorter than four characters gets an error message; a null group gets none,
        /// because comparing a null length gives false. For example, "AB" yields the message and
        /// "ABCD" yields an empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var result = string.Empty;
          
                switch (columnName)
                {
                    case "KeySection1":
                        if (KeySection1?.Length < NUMBER_CHAR) result = "Number of characters should be 4";
                        break;
                    case "KeySection2":
                        if (KeySection2?.Length < NUMBER_CHAR) result = "Number of characters should be 4";
                        break;
                    case "KeySection3":
                        if (KeySection3?.Length < NUMBER_CHAR) result = "Number of characters should be 4";
                        break;
                    case "KeySection4":
                        if (KeySection4?.Length < NUMBER_CHAR) result = "Number of characters should be 4";
                        break;
                    case "KeySection5":
                        if (KeySection5?.Length < NUMBER_CHAR) result = "Number of characters should be 4";
                        break;
                }
                this._Error = result;
                return result;
            }
        }


        #region Constructor
        public RegisterViewModel(IDataService dataService, ILogger logger, IDialogService dialogService, INavigationService navigationService, ILicensingService licenseService)
        {
            this._DataService = dataService;
            this._Logger = logger;
            this._DialogService = dialogService;
            this._NavigationService = navigationService;
            this._LicensingService = licenseService;

            // Other screens send true on ClearRegistration to empty the form; false is ignored.
            Messenger.Default.Register<bool>(this, MessagesToken.ClearRegistration, (isClear) =>
            {
                if (isClear)
                    this.ClearSections();
            });

            // ServiceViewModel's register link sends this right after switching to this screen; it
            // selects the add-or-update path in RegistrationCommand and the exit behaviour of
            // CloseCommand.
            Messenger.Default.Register<ActivationState>(this, MessagesToken.ActivationStateToRegistration, (act) =>
            {
                _ActivationState = act;
            });
        }

        #endregion Constructor

        #region Non publics functions

        /// <summary>
        /// Splits on '-' and fills the groups only when there are exactly five parts of four
        /// characters each, e.g. "abcd-efgh-ijkl-mnop-qrst". Anything else, such as four parts or
        /// one five-character part, is ignored. Each assignment goes through the section setters,
        /// so the groups are upper-cased and the fifth refreshes the command state.
        /// </summary>
        private void ParseKey(string key)
        {
            string[] parts = key.Split('-');
            bool flag = parts.All(k => k.Length == NUMBER_CHAR);

            if (parts.Length == 5 & flag)
            {
                KeySection1 = parts[0];
                KeySection2 = parts[1];
                KeySection3 = parts[2];
                KeySection4 = parts[3];
                KeySection5 = parts[4];
            }
        }

        /// <summary>
        /// Nulls every group through its setter, so the bindings update and the fifth group's
        /// setter re-queries the registration command.
        /// </summary>
        private void ClearSections()
        {
            KeySection1 = null;
            KeySection2 = null;
            KeySection3 = null;
            KeySection4 = null;
            KeySection5 = null;
        }

        /// <summary>
        /// Returns the five groups in key order, including any null entries.
        /// </summary>
        private List<string> GetSections()
        {
            return new List<string>()
            {
                KeySection1,
                KeySection2,
                KeySection3,
                KeySection4,
                KeySection5
            };
        }

        #endregion Non publics functions
    }
}
