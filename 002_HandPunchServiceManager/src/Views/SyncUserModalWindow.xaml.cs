using System.Windows;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ViewModel;
using HandPunchServiceManager.Views.Assistant;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for SyncUserModalWindow.xaml
    /// </summary>
    public partial class SyncUserModalWindow : Window
    {
        public SyncUserModalWindow()
        {
            InitializeComponent();
            // Every path of the view model (synchronize or cancel) ends with this reply.
            ModalWindowAssistant.CloseOnReply<SyncUserResponse>(this, MessagesToken.ResponseSyncUser,
                () => ((SyncUserModalWindowViewModel)DataContext).CancelCommand);
        }
    }
}
