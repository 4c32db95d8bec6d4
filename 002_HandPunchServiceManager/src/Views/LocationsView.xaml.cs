using System.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for LocationsView.xaml
    /// </summary>
    public partial class LocationsView : UserControl
    {
        /// <summary>
        /// Code-behind holds only the generated initialisation; behaviour lives in the XAML.
        /// </summary>
        public LocationsView()
        {
            InitializeComponent();
        }
    }
}
