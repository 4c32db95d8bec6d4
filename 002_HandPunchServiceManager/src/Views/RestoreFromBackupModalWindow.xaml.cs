using System.Windows;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ViewModel;
using HandPunchServiceManager.Views.Assistant;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for RestoreFromBackupModalWindow.xaml
    /// </summary>
    public partial class RestoreFromBackupModalWindow : Window
    {
        public RestoreFromBackupModalWindow()
        {
            InitializeComponent();
            // Sent with the restored user, or with null on Cancel.
            ModalWindowAssistant.CloseOnReply<DeviceUserCurrent>(this, MessagesToken.SendDeviceUserFromBackupToUsers,
                () => ((RestoreFromBackupModalWindowViewModel)DataContext).CancelCommand);
        }
    }
}
