using System.Windows;

namespace HandPunchServiceManager.Services
{
    /// <summary>
    /// Message boxes for the view models. Some callers run on worker threads (the error log
    /// watcher), so every box is shown through the application's dispatcher and waited for there.
    /// </summary>
    public class DialogService : IDialogService
    {
        public void ShowBusyIndicator()
        {
            MessengerBusy.SetBusy(true);
        }

        public void HideBusyIndicator()
        {
            MessengerBusy.SetBusy(false);
        }

        public void ShowError(string title, string message)
        {
            Show(title, message, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowWarning(string title, string message)
        {
            Show(title, message, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public bool ShowConfirmation(string title, string message)
        {
            return Show(title, message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public bool ShowInformation(string title, string message)
        {
            return Show(title, message, MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK;
        }

        /// <summary>
        /// Asks the user to go on with a hand operation: true on OK.
        /// </summary>
        public bool ShowSelectionHand(string title, string message)
        {
            return Show(title, message, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
        }

        public void CloseApplication()
        {
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        private static MessageBoxResult Show(string title, string message, MessageBoxButton button, MessageBoxImage image)
        {
            return Application.Current.Dispatcher.Invoke(() => MessageBox.Show(message, title, button, image));
        }
    }
}
