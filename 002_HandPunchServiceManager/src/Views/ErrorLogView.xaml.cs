/*
 * Code-behind for a log view whose only behavior keeps its text box scrolled to the bottom.
 */
using System.Windows.Controls;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for ErrorLogView.xaml
    /// </summary>
    public partial class ErrorLogView : UserControl
    {
        public ErrorLogView()
        {
            InitializeComponent();
        }

        private void ErrorLogTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolling to the end on every text change keeps the newest appended text in view.
            ErrorLogTextBox.ScrollToEnd();
        }
    }
}
