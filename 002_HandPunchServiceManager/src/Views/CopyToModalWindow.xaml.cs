using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ViewModel;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for CopyToModalWindow.xaml
    /// </summary>
    public partial class CopyToModalWindow : Window
    {
        /// <summary>
        /// Set once the view model has answered (or Cancel runs from the title bar), so the answer
        /// closes the window only once and closing does not cancel a second time.
        /// </summary>
        private bool _IsAnswered;

        public CopyToModalWindow()
        {
            InitializeComponent();
            // Every path of the view model (copy or cancel) ends with this reply.
            Messenger.Default.Register<CopyToResponse>(this, MessagesToken.ResponseCopyTo, r => CloseOnAnswer());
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
            ((CopyToModalWindowViewModel)DataContext).CancelCommand.Execute(null);
        }
    }
}
