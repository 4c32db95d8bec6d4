/*
 * Loads the deleted-locations control from its XAML; the code-behind adds nothing beyond
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for DeletedLocationsView.xaml
    /// </summary>
    public partial class DeletedLocationsView : UserControl
    {
        public DeletedLocationsView()
        {
            InitializeComponent();
        }
    }
}
