using System.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for DevicesView.xaml
    /// </summary>
    public partial class DevicesView : UserControl
    {
        /// <summary>
        /// Code-behind holds only the generated initialisation; behaviour lives in the XAML.
        /// </summary>
        public DevicesView()
        {
            InitializeComponent();
        }
    }
}
