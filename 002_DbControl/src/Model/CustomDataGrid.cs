using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DbControl.Model
{
    /// <summary>
    /// Custom extension of the DataGrid which bridges the WPF bahavior 
    /// to get SelectedItems into a property that supports data binding
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        public CustomDataGrid()
        {
            this.SelectionChanged += CustomDataGrid_SelectionChanged;
        }

        /// <summary>
        /// SelectedItems is not a bindable dependency property, so it is copied into
        /// SelectedItemsList on each selection change.
        /// </summary>
        void CustomDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItemsList = this.SelectedItems;
        }

        /// <summary>
        /// The default is null until the first selection change.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsListProperty = DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(CustomDataGrid), new PropertyMetadata(null));

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }
    }
}
