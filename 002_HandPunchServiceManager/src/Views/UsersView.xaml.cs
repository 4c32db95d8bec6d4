/*
 * Keeps row details open in the Telerik users grid when rows are reloaded, by recording which
 * users have details expanded. Users are matched by ID plus LocationID. Toggling details adds or
 * removes a user from the record. Each loaded row for a recorded user has its details reopened.
 * Picking any action other than Select in a row's action combo box also opens that row's details.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using HandPunchServiceManager.Model;


namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for UsersView.xaml
    /// </summary>
    public partial class UsersView
    {
        /// <summary>
        /// Users whose details are open. A user is added only when no entry with the same ID and
        /// LocationID exists, so each user appears at most once.
        /// </summary>
        private List<DeviceUserCurrent> _UsersExpandedRows = new List<DeviceUserCurrent>();

        public UsersView()
        {
            InitializeComponent();
        }
        private void gridViewDeviceUsers_RowDetailsVisibilityChanged(object sender, GridViewRowDetailsEventArgs e)
        {
            var rows = this.gridViewDeviceUsers.ChildrenOfType<GridViewRow>();

            if (e.Row != null)
            {
                GridViewRow rowchk = e.Row;
                DeviceUserCurrent rowUser = rowchk.Item as DeviceUserCurrent;
                // Null when the user is not recorded. rowUser's ID is read here, so the row item
                // must be a DeviceUserCurrent.
                DeviceUserCurrent rowDUCurrent = _UsersExpandedRows.FirstOrDefault(u => u.ID == rowUser.ID && u.LocationID == rowUser.LocationID);

                // A recorded user is dropped only once the grid has realized rows and the details
                // are collapsed.
                if (rows.Count() > 0 && rowDUCurrent != null)
                {
                    if (rowchk.DetailsVisibility == Visibility.Collapsed)
                    {
                        _UsersExpandedRows.Remove(rowDUCurrent);
                    }
                }
                // Adding only when unrecorded keeps duplicates out of the list.
                if (rowchk.DetailsVisibility == Visibility.Visible && rowDUCurrent == null)
                {
                    _UsersExpandedRows.Add(rowUser);
                }
            }
        }

        private void gridViewDeviceUsers_RowLoaded(object sender, RowLoadedEventArgs e)
        {
            if (e.Row is GridViewRow)
            {
                GridViewRow row = (GridViewRow)e.Row;

                if (row.Item is DeviceUserCurrent)
                {
                    DeviceUserCurrent rowUser = row.Item as DeviceUserCurrent;

                    foreach (DeviceUserCurrent u in _UsersExpandedRows)
                    {
                        // After the first match sets Visible, the visibility check stops later
                        // matches from setting it again.
                        if (rowUser.ID == u.ID && rowUser.LocationID == u.LocationID 
                            && row.DetailsVisibility != Visibility.Visible)
                        {
                            row.DetailsVisibility = Visibility.Visible;
                        }
                    }
                }
            }

        }

        private void actionMenuComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RadComboBox comboBox = (RadComboBox)sender;
            if (comboBox.Items.Count == 0)
            {
                return;
            }
            // Requires the combo box to sit in a StackPanel directly inside a GridViewCell; any
            // other parent makes these casts throw.
            var cell = (GridViewCell)((StackPanel)comboBox.Parent).Parent;
            if (cell.ParentRow is GridViewRow)
            {
                GridViewRow row = (cell.ParentRow as GridViewRow);
                var rowUser = (row.Item as DeviceUserCurrent);
                if (rowUser != null && rowUser.ActionMenu != ActionMenu.Select)
                {
                    row.DetailsVisibility = Visibility.Visible;
                }
            }
        }
    }
}
