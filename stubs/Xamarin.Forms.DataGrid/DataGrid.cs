// Stand-in for the Xamarin.Forms.DataGrid control (not served by any registry): a plain control
// that holds its rows, columns and selection so the app's code runs and a host can show it.
// Only the members that the app's code and XAML use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms.DataGrid
{
    public static class DataGridComponent
    {
        /// <summary>Nothing to set up: the control needs no platform renderer here.</summary>
        public static void Init()
        {
        }
    }

    public class DataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DataGrid));

        // Every change of the selection, clearing included, raises ItemSelected; a host selects a
        // row by setting SelectedItem.
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(DataGrid), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((DataGrid)b).OnItemSelected(n));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        public PaletteCollection RowsBackgroundColorPalette { get; set; }
        public Color ActiveRowColor { get; set; }
        public Color BorderColor { get; set; }
        public Color HeaderBackground { get; set; }
        public bool SelectionEnabled { get; set; } = true;
        public bool HeaderBordersVisible { get; set; } = true;
        public double HeaderFontSize { get; set; }
        public int HeaderHeight { get; set; }
        public int RowHeight { get; set; }

        void OnItemSelected(object item)
        {
            int index = item == null || ItemsSource == null ? -1 : ItemsSource.Cast<object>().ToList().IndexOf(item);
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }
    }

    public class DataGridColumn
    {
        public string Title { get; set; }
        public string PropertyName { get; set; }
        public GridLength Width { get; set; } = GridLength.Star;
        public DataTemplate CellTemplate { get; set; }
        public LayoutOptions HorizontalContentAlignment { get; set; }
        public LayoutOptions VerticalContentAlignment { get; set; }
    }

    /// <summary>Row background colours, used in turn.</summary>
    public class PaletteCollection : List<Color>
    {
    }
}
