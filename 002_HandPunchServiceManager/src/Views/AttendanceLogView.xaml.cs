using System.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for AttendanceLogView.xaml
    /// </summary>
    public partial class AttendanceLogView : UserControl
    {
        /// <summary>
        /// Code-behind holds only the generated initialisation; behaviour lives in the XAML.
        /// </summary>
        public AttendanceLogView()
        {
            InitializeComponent();
        }
    }
}
