using System.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ServiceView.xaml
    /// </summary>
    public partial class ServiceView : UserControl
    {
        /// <summary>
        /// Code-behind holds only the generated initialisation; behaviour lives in the XAML.
        /// </summary>
        public ServiceView()
        {
            InitializeComponent();
        }
    }
}
