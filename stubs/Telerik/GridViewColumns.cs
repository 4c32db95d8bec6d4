// Stand-in for Telerik UI for WPF: the columns of a RadGridView. A cell shows the column's
// CellTemplate inside a GridViewCell; GridViewDataColumn shows
// its DataMemberBinding as text when it has no template, and its header holds a box that filters
// the rows by that text.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class GridViewColumn : DataGridColumn
    {
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(
            "CellTemplate", typeof(DataTemplate), typeof(GridViewColumn));

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        /// <summary>Removes this column's filters from its grid.</summary>
        public virtual void ClearFilters()
        {
            var grid = DataGridOwner as RadGridView;
            if (grid == null)
            {
                return;
            }
            foreach (var descriptor in grid.FilterDescriptors.Where(d => d.Owner == this).ToList())
            {
                grid.FilterDescriptors.Remove(descriptor);
            }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return CreateCell(CellTemplate);
        }

        /// <summary>The grids are read-only, so a cell being edited shows what it shows otherwise.</summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // This stub shows the display element while a cell is edited. Telerik's
            // GridViewDataColumn gives an editing cell a TextBox editor instead.
            return GenerateElement(cell, dataItem);
        }

        protected static GridViewCell CreateCell(DataTemplate template)
        {
            return new GridViewCell { Content = template == null ? null : template.LoadContent() };
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        /// <summary>The text typed in the header's filter box; rows whose cell text lacks it are hidden.</summary>
        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register(
            "FilterText", typeof(string), typeof(GridViewDataColumn),
            new PropertyMetadata(null, (d, e) => ((GridViewDataColumn)d).ApplyFilterText()));

        private static readonly DataTemplate _FilterHeaderTemplate = CreateFilterHeaderTemplate();

        private Binding _DataMemberBinding;

        public GridViewDataColumn()
        {
            // Every data column's header here holds a text box that filters by substring.
            // Telerik's default filtering opens a popup from a funnel button in the header.
            HeaderTemplate = _FilterHeaderTemplate;
        }

        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }

        /// <summary>The item's value the column shows; its path also sorts the column.</summary>
        public Binding DataMemberBinding
        {
            get { return _DataMemberBinding; }
            set
            {
                _DataMemberBinding = value;
                if (value != null && value.Path != null && string.IsNullOrEmpty(SortMemberPath))
                {
                    SortMemberPath = value.Path.Path;
                }
            }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (CellTemplate != null || DataMemberBinding == null)
            {
                return base.GenerateElement(cell, dataItem);
            }
            var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0) };
            text.SetBinding(TextBlock.TextProperty, DataMemberBinding);
            return new GridViewCell { Content = text };
        }

        public override void ClearFilters()
        {
            FilterText = null;
            base.ClearFilters();
        }

        private void ApplyFilterText()
        {
            var grid = DataGridOwner as RadGridView;
            if (grid == null)
            {
                return;
            }
            grid.FilterDescriptors.SuspendNotifications();
            base.ClearFilters();
            var text = FilterText;
            if (!string.IsNullOrEmpty(text) && DataMemberBinding != null)
            {
                grid.FilterDescriptors.Add(new FilterDescriptor(this,
                    item => CellText(item).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0));
            }
            grid.FilterDescriptors.ResumeNotifications();
        }

        /// <summary>The text the column shows for the item.</summary>
        private string CellText(object item)
        {
            var binding = new Binding
            {
                Path = DataMemberBinding.Path,
                Converter = DataMemberBinding.Converter,
                ConverterParameter = DataMemberBinding.ConverterParameter,
                StringFormat = DataMemberBinding.StringFormat,
                Source = item,
                Mode = BindingMode.OneTime
            };
            var probe = new TextBlock();
            probe.SetBinding(TextBlock.TextProperty, binding);
            return probe.Text ?? string.Empty;
        }

        /// <summary>The header over a filter box bound to the column's FilterText.</summary>
        private static DataTemplate CreateFilterHeaderTemplate()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            var filter = new FrameworkElementFactory(typeof(TextBox));
            filter.SetValue(FrameworkElement.MinWidthProperty, 40.0);
            filter.SetBinding(TextBox.TextProperty, new Binding("Column.FilterText")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridColumnHeader), 1),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.AppendChild(header);
            panel.AppendChild(filter);
            return new DataTemplate { VisualTree = panel };
        }
    }

    /// <summary>A column of buttons that show and hide each row's details.</summary>
    public class GridViewToggleRowDetailsColumn : GridViewColumn
    {
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var toggle = new ToggleButton { Content = "+", MinWidth = 20 };
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("DetailsVisibility")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1),
                Mode = BindingMode.TwoWay,
                Converter = new VisibleToCheckedConverter()
            });
            return new GridViewCell { Content = toggle };
        }

        private sealed class VisibleToCheckedConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is Visibility && (Visibility)value == Visibility.Visible;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
