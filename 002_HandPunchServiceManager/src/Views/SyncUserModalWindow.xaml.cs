using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ViewModel;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for SyncUserModalWindow.xaml
    /// </summary>
    public partial class SyncUserModalWindow : Window
    {
        /// <summary>
        /// Set once the view model has answered (or Cancel runs from the title bar), so the answer
        /// closes the window only once and closing does not cancel a second time.
        /// </summary>
        private bool _IsAnswered;

        public SyncUserModalWindow()
        {
            InitializeComponent();
            // Every path of the view model (synchronize or cancel) ends with this reply.
            Messenger.Default.Register<SyncUserResponse>(this, MessagesToken.ResponseSyncUser, r => CloseOnAnswer());
            Closed += (s, e) => Messenger.Default.Unregister(this);
        }

        private void CloseOnAnswer()
        {
            if (_IsAnswered)
            {
                return;
            }
            _IsAnswered = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closed from the title bar: the view model is told as by its Cancel button.
            if (_IsAnswered)
            {
                return;
            }
            _IsAnswered = true;
            ((SyncUserModalWindowViewModel)DataContext).CancelCommand.Execute(null);
        }
    }
}
