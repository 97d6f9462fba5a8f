// Stand-in for Syncfusion's SfDataGrid for Xamarin.Forms (not served by any registry): a plain
// control that holds its rows, columns, grouping and style so the app's code runs and a host can
// show it. Only the members that the app's code and XAML use.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer
    {
        None,
        Auto
    }

    public class SfDataGrid : View
    {
        const double LineHeight = 20, CellPadding = 8;
        IEnumerable itemsSource;
        DataGridStyle gridStyle = new DataGridStyle();

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; OnPropertyChanged(); }
        }

        public DataGridStyle GridStyle
        {
            get { return gridStyle; }
            set { gridStyle = value; OnPropertyChanged(); }
        }

        public ObservableCollection<GridTemplateColumn> Columns { get; } = new ObservableCollection<GridTemplateColumn>();
        public ObservableCollection<GroupColumnDescription> GroupColumnDescriptions { get; } = new ObservableCollection<GroupColumnDescription>();
        public bool AutoGenerateColumns { get; set; }
        public bool AllowResizingColumn { get; set; }
        public bool AllowSorting { get; set; }
        public bool AllowDiagonalScrolling { get; set; }
        public bool AllowMultiSorting { get; set; }
        public bool AllowDraggingColumn { get; set; }
        public bool AllowPullToRefresh { get; set; }
        public bool AllowGroupExpandCollapse { get; set; }
        public ColumnSizer ColumnSizer { get; set; }

        public event EventHandler<QueryRowHeightEventArgs> QueryRowHeight;

        /// <summary>Height that fits the most lines of text in the row (row 0 is the header row).</summary>
        public double GetRowHeight(int rowIndex)
        {
            object item = rowIndex > 0 && itemsSource != null ? itemsSource.Cast<object>().ElementAtOrDefault(rowIndex - 1) : null;
            int lines = 1;
            foreach (var column in Columns.Where(c => !c.IsHidden))
            {
                var text = rowIndex == 0 ? column.HeaderText
                    : item?.GetType().GetProperty(column.MappingName ?? "")?.GetValue(item)?.ToString();
                lines = Math.Max(lines, (text ?? "").Split('\n').Length);
            }
            return lines * LineHeight + CellPadding;
        }

        /// <summary>For the host that lays out a row: asks the QueryRowHeight handlers for its height.</summary>
        public double RowHeightOf(int rowIndex)
        {
            var args = new QueryRowHeightEventArgs(rowIndex, LineHeight + CellPadding);
            QueryRowHeight?.Invoke(this, args);
            return args.Handled ? args.Height : LineHeight + CellPadding;
        }
    }

    public class GridTemplateColumn
    {
        public string MappingName { get; set; }
        public string HeaderText { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextAlignment HeaderTextAlignment { get; set; }
        public double Width { get; set; } = double.NaN;
        public bool IsHidden { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public Style CellStyle { get; set; }
    }

    /// <summary>One cell of the grid: the content its column's CellTemplate makes, styled by CellStyle.</summary>
    public class GridCell : ContentView
    {
    }

    public class GroupColumnDescription
    {
        public string ColumnName { get; set; }
    }

    public class DataGridStyle
    {
        public virtual Color GetHeaderForegroundColor()
        {
            return Color.Default;
        }

        public virtual Color GetAlternatingRowBackgroundColor()
        {
            return Color.Default;
        }
    }

    public class QueryRowHeightEventArgs : EventArgs
    {
        public QueryRowHeightEventArgs(int rowIndex, double height)
        {
            RowIndex = rowIndex;
            Height = height;
        }

        public int RowIndex { get; }
        public double Height { get; set; }
        public bool Handled { get; set; }
    }
}
