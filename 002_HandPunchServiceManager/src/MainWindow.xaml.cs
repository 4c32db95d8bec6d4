using System;
using System.ComponentModel;
using System.Windows;
using HandPunchServiceManager.ViewModel;

namespace HandPunchServiceManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The window's own close button goes through ExitCommand like the Exit menu item: the
        /// command asks while an edit is open and shuts the application down itself. It runs after
        /// this handler returns; when the application is already shutting down, the close cannot
        /// be cancelled and the queued command is dropped with the dispatcher.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Dispatcher.BeginInvoke(new Action(() => ((MainViewModel)DataContext).ExitCommand.Execute(null)));
        }
    }
}
