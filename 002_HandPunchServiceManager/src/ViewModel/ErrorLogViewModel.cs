/*
 * Shows the error log files of one folder, taken from the PathErrorLog setting, along with the
 * text of the selected file. Loading starts when a true value arrives on the StartLoadErrorLog
 * message. LoadData then fills NameFiles from the data service and picks a selection, and
 * LoadDocumentErrorLog reads that file into DocumentErrorsLog. The selection-change command and a
 * FileSystemWatcher on the folder also call LoadDocumentErrorLog, the first on a thread-pool task
 * and the second on the watcher's thread, so the text can be refreshed off the UI thread. Loads
 * and deletes wrap their work in MessengerBusy.SetBusy true and false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Properties;
using HandPunchServiceManager.Services;
using NLog;


namespace HandPunchServiceManager.ViewModel
{
    public class ErrorLogViewModel : ViewModelBase
    {
        private readonly IDataService _DataService;
        private readonly ILogger _Logger;
        private readonly IDialogService _DialogService;
        private readonly INavigationService _NavigationService;
        /// <summary>
        /// Stays null when the log folder did not exist at construction, and the folder is not
        /// watched later even if it appears, because SetWatcher runs only from the constructor.
        /// </summary>
        private FileSystemWatcher _Watcher;
        /// <summary>
        /// Read once from settings in the constructor; LoadData checks
        /// Settings.Default.PathErrorLog again rather than this field.
        /// </summary>
        private string _DirectoryPath;
        #region Comands

        private RelayCommand _ClearLogsCommand;

        /// <summary>
        /// Deletes the selected log from disk, empties the shown text, removes the name from the
        /// list and moves the selection to the first remaining name, or to null when none is left,
        /// which disables this command. For a selection of app, the file deleted is app.log in
        /// _DirectoryPath. File.Delete does not throw for a file that is already gone, so the name
        /// is still removed. If the delete does throw, the list and the text stay unchanged and an
        /// error is logged and shown.
        /// </summary>
        public RelayCommand ClearLogsCommand
        {
            get
            {
                return _ClearLogsCommand
                    ?? (_ClearLogsCommand = new RelayCommand(
                    () =>
                    {
                        var fileName = SelectedFileName + ".log";
                        var pathToFile = Path.Combine(_DirectoryPath, fileName);
                        try
                        {
                            MessengerBusy.SetBusy(true);
                            File.Delete(pathToFile);
                            DocumentErrorsLog = "";
                            NameFiles.Remove(SelectedFileName);
                            SelectedFileName = NameFiles.FirstOrDefault();
                        }
                        catch (Exception)
                        {
                            _Logger.Error(MessagesApp.UnableDeleteErrorLog);
                            _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.UnableDeleteErrorLog);
                        }
                        finally
                        {
                            MessengerBusy.SetBusy(false);
                        }
                    },
                    () => SelectedFileName != null));
            }
        }

        private RelayCommand _ChangedSelectedFileNameCommand;

        /// <summary>
        /// Reads the newly selected file on a thread-pool task so the UI thread is not held by the
        /// read; failures are caught and reported inside LoadDocumentErrorLog.
        /// </summary>
        public RelayCommand ChangedSelectedFileNameCommand
        {
            get
            {
                return _ChangedSelectedFileNameCommand
                    ?? (_ChangedSelectedFileNameCommand = new RelayCommand(
                    async () =>
                    {
                        await Task.Factory.StartNew(() => 
                        {
                            LoadDocumentErrorLog();
                        });
                    },
                    () => SelectedFileName != null));
            }
        }
        #endregion
        #region BindingProperties
        private string _DocumentErrorsLog;
        public string DocumentErrorsLog
        {
            get { return _DocumentErrorsLog; }
            set
            {
                if (_DocumentErrorsLog == value)
                    return;
                _DocumentErrorsLog = value;
                RaisePropertyChanged(() => DocumentErrorsLog);
            }
        }
        private ObservableCollection<string> _NameFiles;
        /// <summary>
        /// LoadData replaces this as a whole collection, while ClearLogsCommand edits it in place,
        /// which the ObservableCollection reports on its own.
        /// </summary>
        public ObservableCollection<string> NameFiles
        {
            get { return _NameFiles; }
            set
            {
                if (_NameFiles == value)
                    return;
                _NameFiles = value;
                RaisePropertyChanged(() => NameFiles);
            }
        }
        private string _SelectedFileName;
        public string SelectedFileName
        {
            get { return _SelectedFileName; }
            set
            {
                // Equal values return early without raising PropertyChanged; LoadData relies on
                // this when it reassigns a selection that is still present.
                if (_SelectedFileName == value)
                    return;
                _SelectedFileName = value;
                RaisePropertyChanged(() => SelectedFileName);
            }
        }
        #endregion
        /// <summary>
        /// Only wires things up: nothing is read until a StartLoadErrorLog message carrying true
        /// arrives, and a false value is ignored.
        /// </summary>
        public ErrorLogViewModel(IDataService dataService, IDialogService dialogService,
            INavigationService navigationService, ILogger logger)
        {
            _DataService = dataService;
            _DialogService = dialogService;
            _NavigationService = navigationService;
            _Logger = logger;
            _DirectoryPath = Settings.Default.PathErrorLog;
            SetWatcher(_DirectoryPath);
            Messenger.Default.Register<bool>(this, MessagesToken.StartLoadErrorLog, (bool startLoad) =>
            {
                if (startLoad)
                {
                    LoadData();
                }
            });
        }

        private void LoadData()
        {
            // Any failure in this method shows and logs this fixed text rather than the
            // exception's message.
            var mesEx = MessagesApp.UnableRetrieveErrorLog;
            try
            {
                MessengerBusy.SetBusy(true);
                var isExistPathErrorLog = Directory.Exists(Settings.Default.PathErrorLog);
                // A missing folder is reported to the user and ends the load; the finally block
                // still clears the busy flag, and NameFiles keeps its old contents.
                if (!isExistPathErrorLog)
                {
                    _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.UnableConnectServiceLogFile);
                    return;
                }

                var files = _DataService.GetNamesErrorLog();
                NameFiles = new ObservableCollection<string>(files);
                if (files != null && files.Count > 0)
                {
                    // The selection is kept sensible after the list is rebuilt. With no selection
                    // yet, the first file is picked and its text loaded. A name that is still
                    // present is kept. A name that has vanished falls back to the first file. Only
                    // the first case reads the document here.
                    if(string.IsNullOrWhiteSpace(SelectedFileName))
                    {
                        SelectedFileName = files[0];
                        LoadDocumentErrorLog();
                        
                    }
                    else if(files.Any(f=>f==SelectedFileName))
                    {
                        // Assigning the equal string hits the setter's early return, so no change
                        // is raised and the shown text is not reloaded.
                        SelectedFileName = NameFiles.FirstOrDefault(f=>f==SelectedFileName);
                    }
                    else
                    {
                        SelectedFileName = NameFiles.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                var mesGlobal = ex.Message;
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, mesEx);
                _Logger.Error(mesEx);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

        /// <summary>
        /// Only the Changed event is handled, so creating, deleting or renaming a log triggers no
        /// handler here, even though the notify filter includes name changes.
        /// </summary>
        private void SetWatcher(string path)
        {
            var isExistPathErrorLog = Directory.Exists(path);
            // Не сообщать что лог не найден потому что этот путь задаётся автоматически на уровне обновщика
            // а Список ошибок видно и не важно есть ли такая паппка
            if (!isExistPathErrorLog)
            {
                return;
            }
            _Watcher = new FileSystemWatcher();
            _Watcher.Path = path;
            // Watch for changes in LastAccess and LastWrite times, and  
            // the renaming of files or directories.
            _Watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
               | NotifyFilters.FileName | NotifyFilters.DirectoryName;

            // Only watch .log files.
            _Watcher.Filter = "*.log";

            // Add event handlers.
            _Watcher.Changed += OnChanged;
            // Begin watching.
            _Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs on a watcher thread for any .log file in the folder. The path built from the
        /// current selection must equal e.FullPath exactly, so changes to other logs are ignored.
        /// For example, selection app in folder Logs gives Logs\app.log.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            var pathCurrentFile = Path.Combine(_DirectoryPath, $"{SelectedFileName}.log");
            if (pathCurrentFile == e.FullPath)
            {
                LoadDocumentErrorLog();
            }
        }

        /// <summary>
        /// Shared by the selection command, the watcher and LoadData's first-selection case. It
        /// passes the bare name without .log to the data service, and on failure the previous text
        /// stays shown.
        /// </summary>
        private void LoadDocumentErrorLog()
        {
            try
            {
                MessengerBusy.SetBusy(true);
                DocumentErrorsLog = _DataService.LoadCurrentErrorLog(SelectedFileName);
            }
            catch (Exception)
            {
                _Logger.Error(MessagesApp.UnableRetrieveErrorLog);
                _DialogService.ShowError(MessagesApp.HandPunchServiceTitle, MessagesApp.UnableRetrieveErrorLog);
            }
            finally
            {
                MessengerBusy.SetBusy(false);
            }
        }

    }
}
