/*
 * Code-behind for a user control that only loads its XAML-defined layout and adds no handlers or
 * state.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for DeviceManagementView.xaml
    /// </summary>
    public partial class DeviceManagementView : UserControl
    {
        public DeviceManagementView()
        {
            InitializeComponent();
        }
    }
}
