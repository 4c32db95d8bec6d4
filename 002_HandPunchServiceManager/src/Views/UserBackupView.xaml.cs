/*
 * Code-behind whose one behavior is a menu command that removes every column filter from the
 * backup grid.
 */
using System.Windows.Controls;
using Telerik.Windows;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for UserBackupView.xaml
    /// </summary>
    public partial class UserBackupView : UserControl
    {
        public UserBackupView()
        {
            InitializeComponent();
        }

        private void ClearFiltersMenuItem_Click(object sender, RadRoutedEventArgs e)
        {
            // Notifications are suspended so the grid is not notified after each column's clear,
            // only once when they resume.
            GridViewUserBackups.FilterDescriptors.SuspendNotifications();
            foreach (Telerik.Windows.Controls.GridViewColumn column in GridViewUserBackups.Columns)
            {
                column.ClearFilters();
            }
            GridViewUserBackups.FilterDescriptors.ResumeNotifications();
        }
    }
}
