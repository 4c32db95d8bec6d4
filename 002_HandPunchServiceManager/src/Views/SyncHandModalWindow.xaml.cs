using System.Windows;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ViewModel;
using HandPunchServiceManager.Views.Assistant;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for SyncHandModalWindow.xaml
    /// </summary>
    public partial class SyncHandModalWindow : Window
    {
        public SyncHandModalWindow()
        {
            InitializeComponent();
            // Every path of the view model (synchronize or cancel) ends with this reply.
            ModalWindowAssistant.CloseOnReply<SyncHandResponse>(this, MessagesToken.ResponseSyncHand,
                () => ((SyncHandModalWindowViewModel)DataContext).CancelCommand);
        }
    }
}
