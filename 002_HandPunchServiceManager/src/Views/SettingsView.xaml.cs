using System.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Code-behind holds only the generated initialisation; behaviour lives in the XAML.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
