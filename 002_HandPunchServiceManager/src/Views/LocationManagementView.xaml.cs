/*
 * Code-behind that only loads the control's XAML layout and adds no handlers or state.
 */
using System.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for LocationManagementView.xaml
    /// </summary>
    public partial class LocationManagementView : UserControl
    {
        public LocationManagementView()
        {
            InitializeComponent();
        }
    }
}
