// Stand-in for Telerik UI for WPF: the rows and cells of a RadGridView (a WPF DataGrid).
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRowItem : DataGridRow
    {
    }

    /// <summary>A data row; Item and DetailsVisibility are the DataGridRow's.</summary>
    public class GridViewRow : GridViewRowItem
    {
    }

    /// <summary>
    /// Holds what a column shows in one cell; the root of the column's cell template is its
    /// content, so that root's logical Parent is this cell.
    /// </summary>
    public class GridViewCell : ContentControl
    {
        public GridViewRowItem ParentRow
        {
            get { return DataGridRow.GetRowContainingElement(this) as GridViewRowItem; }
        }
    }

    public class RowLoadedEventArgs : EventArgs
    {
        public RowLoadedEventArgs(GridViewRowItem row)
        {
            Row = row;
        }

        public GridViewRowItem Row { get; private set; }
    }
}
