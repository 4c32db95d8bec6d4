/*
 * Lets the user choose a SQL Server instance and authentication mode, test a connection, and then
 * create or update the database through IDataService. Initialize fills the form from the
 * connection string the data service returns. Every edit to server, authentication, user name or
 * password clears the last result and turns IsEnabledCreateUpdate off, so that flag is true only
 * after a successful test of the current values. TestConnectionCommand builds the connection
 * string from the fields and stores it in _ConnectionString, which CreateOrUpdateCommand then
 * passes on. Results and navigation go out as Messenger.Default messages, and the IDataErrorInfo
 * indexer supplies validation text for each field.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Services;
using HandPunchServiceManager.View;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows;
using WinserviceLauncher;

namespace HandPunchServiceManager.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo so bindings can ask the indexer for an error message per property
    /// name; Error returns whatever the last lookup produced.
    /// </summary>
    public class DatabaseCreateViewModel : ViewModelBase, IDataErrorInfo
    {
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        private readonly ILicensingService _LicensingService;

        /// <summary>
        /// These two display strings are also the items of Authentications and the values compared
        /// in TestConnectionCommand, VerifyFields, the indexer and SetVisibility, so changing one
        /// text changes all of these comparisons.
        /// </summary>
        private const string WINDOWS_AUTHENTICATION = "Windows Authentication";
        private const string SQL_SERVER_AUTHENTICATION = "SQL Server Authentication";
        /// <summary>
        /// Only TestConnectionCommand assigns this, from the field values at test time;
        /// CreateOrUpdateCommand reads it, so it stays null until a test has run.
        /// </summary>
        private string _ConnectionString;
        /// <summary>
        /// Overwritten by every indexer lookup, so Error reports only the property validated last,
        /// not the state of the whole form.
        /// </summary>
        private string _Error;
        /// <summary>
        /// True exactly when SQL Server Authentication is selected; the SelectedAuthentication
        /// setter assigns it and the Password validation reads it.
        /// </summary>
        private bool _CheckPassword;

        private RelayCommand _TestConnectionCommand;
        private RelayCommand _CreateOrUpdateCommand;
        private RelayCommand _CloseCommand;
        private string _ServerName;
        private ObservableCollection<string> _Authentications;
        private string _SelectedAuthentication;
        private string _UserName;
        private string _Password;
        private string _Information;
        private string _ConnectionResult;
        private bool _IsEnabledCreateUpdate;
        private bool _IsEnableClose;
        /// <summary>
        /// Starts collapsed; SetVisibility makes it Visible only when SQL Server Authentication is
        /// selected.
        /// </summary>
        private Visibility _VisibilityOfAuthentification = Visibility.Collapsed;
        private Visibility _VisibilityCreateOrUpdate;
        private Visibility _VisibilityClose = Visibility.Collapsed;
       

        public RelayCommand TestConnectionCommand
        {
            get
            {
                // Created once on first access. RelayCommand takes an Action, so the async lambda
                // runs as async void and every failure has to be caught inside it.
                return _TestConnectionCommand
                        ?? (_TestConnectionCommand = new RelayCommand(
                        async () =>
                        {

                            // VerifyFields must pass before the busy indicator is set; on failure
                            // only a warning is shown and the stored connection string and result
                            // text stay as they were.
                            if (VerifyFields())
                            {
                                try
                                {
                                  
                                    MessengerBusy.SetBusy(true);
                                    // Example: ServerName "(local)\SQLEXPRESS" with Windows
                                    // Authentication gives "Data
                                    // Source=(local)\SQLEXPRESS;Integrated Security=True". SQL
                                    // Server mode sets User ID and Password instead and leaves
                                    // IntegratedSecurity at its default of false.
                                    SqlConnectionStringBuilder sqb = new SqlConnectionStringBuilder();
                                    if (SelectedAuthentication == WINDOWS_AUTHENTICATION)
                                    {
                                        sqb.DataSource = ServerName;
                                        sqb.IntegratedSecurity = true;
                                    }
                                    else if (SelectedAuthentication == SQL_SERVER_AUTHENTICATION)
                                    {
                                        sqb.DataSource = ServerName;
                                        sqb.UserID = UserName;
                                        sqb.Password = Password;
                                    }
                                    // Stored before the test runs, so even a failed test replaces
                                    // the previous string; create/update is then disabled by
                                    // SetContentTestConnection.
                                    _ConnectionString = sqb.ConnectionString;

                                    bool isConnection = await _DataService.TestConnectionAsync(_ConnectionString);

                                    // The service's bool alone decides the result text and whether
                                    // create/update is enabled.
                                    SetContentTestConnection(isConnection);
                                }
                                catch (Exception ex)
                                {
                                    // An exception, unlike a false result, is logged as two
                                    // entries and shown in a dialog; ConnectionResult and
                                    // IsEnabledCreateUpdate keep their previous values.
                                    _Logger.Error(MessagesApp.ConnectionError);
                                    _Logger.Error(ex.Message);

                                    string message = MessagesApp.ErrorCheckUpdatingDatabase + Environment.NewLine + ex.Message;
                                    _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, message);
                                }
                                finally
                                {
                                    // Runs after success, failure and exception alike, so the busy
                                    // indicator is cleared on every path.
                                    MessengerBusy.SetBusy(false);
                                }
                            }
                            else
                            {
                                _DialogService.ShowWarning(MessagesApp.HandPunchServiceTitle, MessagesApp.FillOutAllFieldsCorrectly);
                            }
                        },
                        () =>
                        {
                            // Always executable; input checking happens inside the action through
                            // VerifyFields.
                            return true;
                        }));
            }
        }

        public RelayCommand CreateOrUpdateCommand
        {
            get
            {
                return _CreateOrUpdateCommand
                        ?? (_CreateOrUpdateCommand = new RelayCommand(
                            async () =>
                            {
                                try
                                {
                                    MessengerBusy.SetBusy(true);
                                    // Uses the string from the last TestConnectionCommand run, not
                                    // the current field values. The can-execute delegate below
                                    // returns true and does not read IsEnabledCreateUpdate.
                                    await _DataService.CreateOrUpdateDatabaseAsync(_ConnectionString);

                                    ConnectionResult = MessagesApp.CreateOrUpdateDatabaseSuccessful;
                                    // Shows and enables Close and disables create/update, so
                                    // running it again needs another successful test.
                                    SetContentCreateOrUpdate();

                                    //Send the value that the database was created.
                                    Messenger.Default.Send<bool>(true, MessagesToken.IsCreateDatabase);
                                }
                                catch (Exception ex)
                                {
                                    // On failure the message is logged as one combined entry and
                                    // shown; Close stays as it was and create/update stays enabled
                                    // for a retry.
                                    _Logger.Error(MessagesApp.ConnectionError + Environment.NewLine + ex.Message);
                                    _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.ConnectionError + Environment.NewLine + ex.Message);
                                }
                                finally
                                {
                                    MessengerBusy.SetBusy(false);
                                }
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
                return _CloseCommand
                        ?? (_CloseCommand = new RelayCommand(
                        () =>
                        {
                            // Sends TabControl on the FirstWindow token and Locations on the Tabs
                            // token, then clears the result text so it is not still shown when the
                            // form is opened again.
                            Messenger.Default.Send(ViewModelNames.TabControl, MessagesToken.FirstWindow);
                            Messenger.Default.Send(ViewModelNames.Locations, MessagesToken.Tabs);
                            ConnectionResult = "";
                        },
                        () =>
                        {
                            return true;
                        }));
            }
        }

        public string ServerName
        {
            get
            {
                return _ServerName;
            }

            set
            {
                // Each connection-field setter returns early on an unchanged value, so assigning
                // the same text again neither clears the test result nor raises PropertyChanged.
                if (_ServerName == value)
                {
                    return;
                }
                _ServerName = value;
                // Any real change makes the last test stale: the result text is cleared and
                // create/update is disabled.
                SetContentChangingConnectionString();

                RaisePropertyChanged(() => ServerName);
            }
        }

        public ObservableCollection<string> Authentications
        {
            get
            {
                return _Authentications;
            }

            set
            {
                if (_Authentications == value)
                {
                    return;
                }
                _Authentications = value;

                RaisePropertyChanged(() => Authentications);
            }
        }

        public string SelectedAuthentication
        {
            get
            {
                return _SelectedAuthentication;
            }

            set
            {
                if (_SelectedAuthentication == value)
                {
                    return;
                }

                _SelectedAuthentication = value;
                // Visibility is updated before the reset and before PropertyChanged fires, so
                // bindings that react to the change already see the matching credential
                // visibility.
                SetVisibility(_SelectedAuthentication);
                SetContentChangingConnectionString();

                // Assigned before RaisePropertyChanged, so validation triggered by that
                // notification already uses the new mode for Password.
                _CheckPassword = _SelectedAuthentication == SQL_SERVER_AUTHENTICATION;

                RaisePropertyChanged(() => SelectedAuthentication);
            }
        }

        public string UserName
        {
            get
            {
                return _UserName;
            }

            set
            {
                if (_UserName == value)
                {
                    return;
                }
                _UserName = value;
                SetContentChangingConnectionString();

                RaisePropertyChanged(() => UserName);
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }

            set
            {
                if (_Password == value)
                {
                    return;
                }
                _Password = value;
                SetContentChangingConnectionString();

                RaisePropertyChanged(() => Password);
            }
        }

        public string Information
        {
            get
            {
                return _Information;
            }

            set
            {
                if (_Information == value)
                {
                    return;
                }
                _Information = value;

                RaisePropertyChanged(() => Information);
            }
        }

        public string ConnectionResult
        {
            get
            {
                return _ConnectionResult;
            }

            set
            {
                if (_ConnectionResult == value)
                {
                    return;
                }
                _ConnectionResult = value;

                RaisePropertyChanged(() => ConnectionResult);
            }
        }

        public Visibility VisibilityOfAuthentification
        {
            get
            {
                return _VisibilityOfAuthentification;
            }

            set
            {
                if (_VisibilityOfAuthentification == value)
                {
                    return;
                }
                _VisibilityOfAuthentification = value;

                RaisePropertyChanged(() => VisibilityOfAuthentification);
            }
        }

        public bool IsEnabledCreateUpdate
        {
            get
            {
                return _IsEnabledCreateUpdate;
            }

            set
            {
                if (_IsEnabledCreateUpdate == value)
                {
                    return;
                }
                _IsEnabledCreateUpdate = value;


                RaisePropertyChanged(() => IsEnabledCreateUpdate);
            }
        }

        public bool IsEnableClose
        {
            get
            {
                return _IsEnableClose;
            }

            set
            {
                if (_IsEnableClose == value)
                {
                    return;
                }
                _IsEnableClose = value;

                RaisePropertyChanged(() => IsEnableClose);
            }
        }

        #region IDataErrorInfo Members

        public string Error
        {
            get
            {
                return _Error;
            }
        }

        /// <summary>
        /// Returns null for a valid field or an unknown property name, and a message otherwise.
        /// ServerName is always required; UserName is required only in SQL Server mode, and
        /// Password only when _CheckPassword is set. Only length is checked here, so a single space
        /// passes this indexer but fails VerifyFields for user name and password.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;

                switch (columnName)
                {
                    case "ServerName":
                        if (ServerName == null || ServerName.Length < 1)
                        {
                            result = "Invalid Server Name";
                        }
                        break;

                    case "UserName":
                        if (SelectedAuthentication == SQL_SERVER_AUTHENTICATION)
                        {
                            if (UserName == null || UserName.Length < 1)
                            {
                                result = "Invalid User Name";
                            }
                        }
                        break;

                    case "Password":
                        if (_CheckPassword)
                        {
                            if (Password == null || Password.Length < 1)
                            {
                                result = "Invalid Password";
                            }
                        }
                        break;
                }
                // Every lookup overwrites _Error, including with null for a valid field.
                _Error = result;
                return result;
            }
        }

        #endregion

        public Visibility VisibilityCreateOrUpdate
        {
            get
            {
                return _VisibilityCreateOrUpdate;
            }

            set
            {
                if (_VisibilityCreateOrUpdate == value)
                {
                    return;
                }
                _VisibilityCreateOrUpdate = value;

                RaisePropertyChanged(() => VisibilityCreateOrUpdate);
            }
        }

        public Visibility VisibilityClose
        {
            get
            {
                return _VisibilityClose;
            }

            set
            {
                if (_VisibilityClose == value)
                {
                    return;
                }
                _VisibilityClose = value;

                RaisePropertyChanged(() => VisibilityClose);
            }
        }



        /// <summary>
        /// Initializes a new instance of the DatabaseCreateViewModel class.
        /// </summary>
        public DatabaseCreateViewModel(IDataService dataService,
                                       IDialogService dialogService,
                                       INavigationService navigationService,
                                       ILogger logger,
                                       ILicensingService licensingService)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _LicensingService = licensingService;

          
            // Initialize runs before the message registration. Its assignments go through the
            // setters, so the form starts with an empty result and create/update disabled.
            Initialize();

          
            // A true on the CreateDatabaseReview token puts the form into the state it has after
            // creation (Close shown, create/update disabled) without running
            // CreateOrUpdateCommand; false is ignored.
            Messenger.Default.Register<bool>(this, MessagesToken.CreateDatabaseReview, (isReview) =>
            {
                if (isReview)
                {
                    SetContentCreateOrUpdate();
                }
            });
        }

      


        /// <summary>
        /// Example: true sets the text "Connection sucessful!" and enables create/update; false
        /// sets "Connection failed!" and disables it.
        /// </summary>
        private void SetContentTestConnection(bool isConnection)
        {
            if (isConnection)
            {
                ConnectionResult = "Connection sucessful!";
                IsEnabledCreateUpdate = true;
            }
            else
            {
                ConnectionResult = "Connection failed!";
                IsEnabledCreateUpdate = false;
            }
        }

        /// <summary>
        /// This is the shared reset for every connection field, including the assignments made
        /// during Initialize.
        /// </summary>
        private void SetContentChangingConnectionString()
        {
            ConnectionResult = "";
            IsEnabledCreateUpdate = false;
        }

        /// <summary>
        /// Used both after a successful create/update and for the CreateDatabaseReview message, so
        /// both paths leave the form in the same state.
        /// </summary>
        private void SetContentCreateOrUpdate()
        {
            VisibilityClose = Visibility.Visible;
            IsEnableClose = true;

            IsEnabledCreateUpdate = false;
        }

        /// <summary>
        /// Fills the form from the data service's connection string. The defaults are user name
        /// "sa", Windows Authentication, and server "(local)\SQLEXPRESS" when the string is null.
        /// Authentications must be filled first because the selection at the end indexes it.
        /// </summary>
        private void Initialize()
        {
            //Get authentications
            Authentications = new ObservableCollection<string>(GetAuthentications());

            // The returned string is parsed below; null selects the default server instead.
            string connectionString = _DataService.WriteConnectionString();

            bool isWindowsAuthentication = true;

            // The user name is never read from the connection string, so "sa" is always the
            // starting value.
            UserName = "sa";

            if (connectionString != null)
            {
                // Parsing is a plain split on ';' and then on '='. Example: "Data
                // Source=.;Integrated Security=True" gives ServerName "(local)" and Windows mode;
                // "Data Source=SRV1;User ID=u;Integrated Security=False" gives "SRV1" and SQL
                // Server mode. A pair whose value contains '=' splits into more than two parts and
                // is skipped.
                string[] arrayConnectionString = connectionString.Split(';');

                foreach (var item in arrayConnectionString)
                {
                    string[] arrayItem = item.Split('=');

                    // Contains is case-sensitive and matches anywhere in the pair, so a key
                    // written as "data source" is not recognized and ServerName stays null.
                    if (item.Contains("Data Source"))
                    {
                        if (arrayItem != null)
                        {
                            if (arrayItem.Length == 2)
                            {
                                // "." is shown as "(local)"; in SQL Server both names refer to the
                                // local default instance.
                                ServerName = arrayItem[1] == "." ? "(local)" : arrayItem[1];
                            }
                        }
                    }

                    if (item.Contains("Integrated Security"))
                    {
                        if (arrayItem != null)
                        {
                            if (arrayItem.Length == 2)
                            {
                                // TryParse accepts "True" or "False" in any letter case. Any other
                                // value, such as "SSPI", makes it return false and sets
                                // isWindowsAuthentication to false, which selects SQL Server
                                // Authentication. A missing key keeps the default true.
                                Boolean.TryParse(arrayItem[1], out isWindowsAuthentication);
                            }
                        }
                    }
                }
            }
            else
            {
                ServerName = @"(local)\SQLEXPRESS";
            }

            // The indexes 0 and 1 rely on GetAuthentications listing Windows first and SQL Server
            // second. Assigning last lets the setter set visibility and _CheckPassword for the
            // loaded mode.
            if (isWindowsAuthentication)
            {
                SelectedAuthentication = Authentications[0];
            }
            else
            {
                SelectedAuthentication = Authentications[1];
            }
        }

        private void SetVisibility(string selectedAuthentication)
        {
            VisibilityOfAuthentification = selectedAuthentication == SQL_SERVER_AUTHENTICATION ?
                                                                     Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Guards TestConnectionCommand. The server name needs at least one character, and a space
        /// counts. In SQL Server mode the user name and password must also contain non-whitespace.
        /// Any other SelectedAuthentication value, including null, fails.
        /// </summary>
        private Boolean VerifyFields()
        {
            return ServerName != null && ServerName.Length > 0 &&
                    (SelectedAuthentication == WINDOWS_AUTHENTICATION ||
                    (SelectedAuthentication == SQL_SERVER_AUTHENTICATION &&
                     !string.IsNullOrWhiteSpace(UserName) &&
                     !string.IsNullOrWhiteSpace(Password)));
        }

        /// <summary>
        /// Order matters: Initialize picks the selection from this list by position.
        /// </summary>
        private List<string> GetAuthentications()
        {
            return new List<string> { WINDOWS_AUTHENTICATION, SQL_SERVER_AUTHENTICATION };
        }
    }
}
