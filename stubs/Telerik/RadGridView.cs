// Stand-in for Telerik UI for WPF: RadGridView is a WPF DataGrid whose columns (GridViewColumn,
// GridViewDataColumn) put their cells in GridViewCell, whose rows are GridViewRow, and whose
// FilterDescriptors filter the rows shown.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>Columns is the content property, since Items here is the filtered DataItemCollection.</summary>
    [ContentProperty("Columns")]
    public class RadGridView : DataGrid
    {
        private DataItemCollection _Items;

        static RadGridView()
        {
            RowDetailsVisibilityModeProperty.OverrideMetadata(typeof(RadGridView),
                new FrameworkPropertyMetadata(DataGridRowDetailsVisibilityMode.Collapsed));
            CanUserAddRowsProperty.OverrideMetadata(typeof(RadGridView), new FrameworkPropertyMetadata(false));
            CanUserDeleteRowsProperty.OverrideMetadata(typeof(RadGridView), new FrameworkPropertyMetadata(false));
        }

        public RadGridView()
        {
            FilterDescriptors = new FilterDescriptorCollection();
            FilterDescriptors.CollectionChanged += FilterDescriptors_CollectionChanged;
        }

        public event EventHandler<RowLoadedEventArgs> RowLoaded;

        public new event EventHandler<GridViewRowDetailsEventArgs> RowDetailsVisibilityChanged;

        /// <summary>Raised after the rows shown have been filtered again.</summary>
        public event EventHandler Filtered;

        public FilterDescriptorCollection FilterDescriptors { get; private set; }

        /// <summary>The items shown, that is after the filters.</summary>
        public new DataItemCollection Items
        {
            get { return _Items ?? (_Items = new DataItemCollection(base.Items)); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            base.OnLoadingRow(e);
            RowLoaded?.Invoke(this, new RowLoadedEventArgs(e.Row as GridViewRowItem));
        }

        protected override void OnRowDetailsVisibilityChanged(DataGridRowDetailsEventArgs e)
        {
            base.OnRowDetailsVisibilityChanged(e);
            RowDetailsVisibilityChanged?.Invoke(this, new GridViewRowDetailsEventArgs(e.Row as GridViewRow));
        }

        private void FilterDescriptors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.Items.Filter = FilterDescriptors.Count == 0 ? null : new Predicate<object>(FilterDescriptors.Matches);
            Filtered?.Invoke(this, EventArgs.Empty);
        }
    }

    public class GridViewRowDetailsEventArgs : EventArgs
    {
        public GridViewRowDetailsEventArgs(GridViewRow row)
        {
            Row = row;
        }

        public GridViewRow Row { get; private set; }
    }
}
