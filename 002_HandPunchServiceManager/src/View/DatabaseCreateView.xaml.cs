using System.Windows.Controls;

namespace HandPunchServiceManager.View
{
    /// <summary>
    /// Interaction logic for DatabaseCreateView.xaml
    /// </summary>
    public partial class DatabaseCreateView : UserControl
    {
        public DatabaseCreateView()
        {
            InitializeComponent();
        }
    }
}
