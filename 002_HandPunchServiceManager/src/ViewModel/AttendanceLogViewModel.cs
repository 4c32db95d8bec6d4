/*
 * Loads attendance log rows for a date range and exposes them to a WPF view through bindable
 * properties and MVVM Light commands. The DateFrom and DateTo setters keep the range ordered by
 * moving the other end along. Each date change re-evaluates ReloadCommand, which is enabled only
 * while both dates are set. The constructor starts a first load for the last seven days, and later
 * loads come from ReloadCommand. The two selection-changed commands only clear the shown rows
 * until the next reload. Load failures go to the dialog service and the logger, and IDataErrorInfo
 * flags empty dates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.Services;
using NLog;

namespace HandPunchServiceManager.ViewModel
{
    public class AttendanceLogViewModel : ViewModelBase, IDataErrorInfo
    {
        #region Field
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;

        private readonly INavigationService _NavigationService;
        private RelayCommand _ReloadCommand;
        private RelayCommand _SelectionChangedDateStartCommand;
        private RelayCommand _SelectionChangedDateEndCommand;
        /// <summary>
        /// The default range covers seven calendar days ending today: if today is the 10th,
        /// DateFrom is the 4th and DateTo is the 10th, both at midnight.
        /// </summary>
        private DateTime? _DateFrom = DateTime.Now.Date.AddDays(-6);
        private DateTime? _DateTo = DateTime.Now.Date;
        /// <summary>
        /// Fixed bounds exposed read-only through StartTime and EndTime; nothing in this class
        /// changes them.
        /// </summary>
        private DateTime? _StartTime = new DateTime(1900,1,1) ;
        private DateTime? _EndTime = new DateTime(2100,1,1); 
         
        private ObservableCollection<AttendanceLog> _Attendances;
        #endregion

        #region Command
        public RelayCommand ReloadCommand
        {
            get
            {
                // Created once on first access and then cached. LoadDataAsync reads DateFrom.Value
                // and DateTo.Value, so the can-execute check on both dates is what keeps a null
                // date from reaching it.
                return _ReloadCommand ?? (_ReloadCommand =
                    new RelayCommand(async () =>
                           {
                               await LoadDataAsync();
                           },
                           () => DateFrom.HasValue && DateTo.HasValue));
            }
        }
        public RelayCommand SelectionChangedDateStartCommand
        {
            get
            {
                return _SelectionChangedDateStartCommand ?? (_SelectionChangedDateStartCommand =
                    new RelayCommand(() =>
                    {
                        // Clears the existing collection in place instead of replacing it. The
                        // null-conditional covers the time before the first load has assigned a
                        // collection.
                        Attendances?.Clear();
                    },
                               () => DateFrom.HasValue && DateTo.HasValue));
            }
        }
        public RelayCommand SelectionChangedDateEndCommand
        {
            get
            {
                return _SelectionChangedDateEndCommand ?? (_SelectionChangedDateEndCommand =
                    new RelayCommand(() =>
                    {
                        Attendances?.Clear();
                    },
                               () => DateFrom.HasValue && DateTo.HasValue));
            }
        }
        #endregion

        #region Properties
        public DateTime? DateFrom
        {
            get
            {
                return _DateFrom;
            }

            set
            {
                // This equality check also ends the mutual calls between the DateFrom and DateTo
                // setters: once a nested set sees a matching value, it returns at once.
                if (_DateFrom == value)
                {
                    return;
                }

                // CheckDateFrom returns the new start when it is later than DateTo and otherwise
                // returns DateTo unchanged, so DateTo only moves forward to meet the start.
                // Example: with a range of the 1st to the 7th, setting DateFrom to the 10th sets
                // DateTo to the 10th. That setter calls back into DateFrom with the still-stored
                // 1st, which matches and returns, and then this setter stores the 10th. A null
                // start compares false, so DateTo is left as it is.
                DateTo = CheckDateFrom(value, DateTo);

                _DateFrom = value;
                RaisePropertyChanged(() => DateFrom);
                ReloadCommand.RaiseCanExecuteChanged();
            }
        }
        public DateTime? DateTo
        {
            get
            {
                return _DateTo;
            }

            set
            {
                if (_DateTo == value)
                {
                    return;
                }

                // Mirror of the DateFrom step: CheckDateTo returns the new end when it is earlier
                // than DateFrom and otherwise returns DateFrom. Example: on a range of the 1st to
                // the 7th, setting DateTo to the 31st of the previous month pulls DateFrom back to
                // that 31st. A null end leaves DateFrom unchanged.
                DateFrom = CheckDateTo(value, DateFrom);

                _DateTo = value;
                RaisePropertyChanged(() => DateTo);
                ReloadCommand.RaiseCanExecuteChanged();
            }
        }

        private DateTime? CheckDateFrom(DateTime? dateFrom, DateTime? dateTo)
        {
            if (dateFrom > dateTo)
                return dateFrom;

            return dateTo;                             
        }

        private DateTime? CheckDateTo(DateTime? dateTo, DateTime? dateFrom)
        {
            if (dateTo < dateFrom)
                return dateTo;
                        
            return dateFrom;
        }
                       
        public DateTime? StartTime
        {
            get
            {
                return _StartTime;
            }
        }
        public DateTime? EndTime
        {
            get
            {
                return _EndTime;
            }
        }
        public ObservableCollection<AttendanceLog> Attendances
        {
            get
            {
                return _Attendances;
            }
            set
            {
                if ( _Attendances == value)
                {
                    return;
                }

                _Attendances = value;
                RaisePropertyChanged(() => Attendances);
            }
        }
        #endregion
        #region Constructor
        public AttendanceLogViewModel(IDataService dataService, IDialogService dialogService, INavigationService navigationService, ILogger logger)
        {
            _DataService = dataService;
            _Logger = logger;
            _DialogService = dialogService;
            _NavigationService = navigationService;

            // Starts the first load without waiting for it, so the constructor returns before any
            // rows arrive.
            LoadData();
        }
        #endregion

        #region Method
        /// <summary>
        /// Fire-and-forget wrapper that lets the constructor start the async load; LoadDataAsync
        /// handles load errors in its own catch blocks.
        /// </summary>
        private async void LoadData()
        {
            await LoadDataAsync();
        }

        private async Task LoadDataAsync()
        {
            string message = MessagesApp.UnableRetrieveAttendances;
            try
            {
                // The busy flag is raised before the query and cleared in finally, so it is reset
                // on success and after any caught error.
                MessengerBusy.SetBusy(true);

                List<AttendanceLog> attendances = await _DataService.GetAttendancesLogAsync(DateFrom.Value, DateTo.Value);
                // A new collection replaces the old one, which raises a single Attendances change
                // instead of one notification per row.
                Attendances = new ObservableCollection<AttendanceLog>(attendances); 
            }
            catch (SqlException e)
            {
                // SQL Server reports number 50000 for RAISERROR with message text, so the server's
                // own text is shown as it is. Any other SQL error gets a prefix in front of the
                // generic message.
                if (e.Number == 50000)
                {
                    message = e.Message;
                }
                else
                {                    
                    message = $"Sourse SqlException{Environment.NewLine} {message}";
                }

                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, message);
                _Logger.Error(message);
            }
            catch (Exception f)
            {
                string exceptionMessage = f.Message;

                // Non-SQL errors show and log only the generic message.
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, message);
                _Logger.Error(message);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }
        #endregion

        #region IDataError
        /// <summary>
        /// Holds the result of the most recent indexer lookup, so Error reflects only the last
        /// column that was checked.
        /// </summary>
        private string _Error;
        public string Error
        {
            get { return _Error; }
        }

        public string this[string columnName]
        {
            get
            {
                string result = null;

                // Only DateFrom and DateTo are validated; any other column name returns null,
                // which means no error.
                switch (columnName)
                {
                    case "DateFrom":
                        {
                            if (DateFrom == null)
                                result = "Date From can not be empty";
                            break;
                        }
                    case "DateTo":
                        {
                            if (DateTo == null)
                                result = "Date To can not be empty";
                            break;
                        }
                }
                 
                _Error = result;
                return result;
            }
        }
        #endregion
    }
}
