using System.Windows;
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Model;
using HandPunchServiceManager.ViewModel;
using HandPunchServiceManager.Views.Assistant;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for CopyToModalWindow.xaml
    /// </summary>
    public partial class CopyToModalWindow : Window
    {
        public CopyToModalWindow()
        {
            InitializeComponent();
            // Every path of the view model (copy or cancel) ends with this reply.
            ModalWindowAssistant.CloseOnReply<CopyToResponse>(this, MessagesToken.ResponseCopyTo,
                () => ((CopyToModalWindowViewModel)DataContext).CancelCommand);
        }
    }
}
