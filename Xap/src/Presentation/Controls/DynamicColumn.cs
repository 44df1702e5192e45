/*
 * Provides an attached property that, when set on a GridView to a collection of strings, copies
 * those strings into the column headers. String i becomes the header of column i + 1, so the first
 * column keeps its own header.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using Valmebex.MVVM;

namespace Xap.Presentation.Controls
{
    public static class DynamicColumn
    {
        // Using a DependencyProperty as the backing store for Columns.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.RegisterAttached("Columns", typeof(ContextCollection<string>), typeof(DynamicColumn), new UIPropertyMetadata(new ContextCollection<string>(null), new PropertyChangedCallback(OnColumnsPropertyChanged)));

        static private void OnColumnsPropertyChanged(DependencyObject iObj, DependencyPropertyChangedEventArgs iArgs)
        {
            // This is an exact type comparison, so subclasses of GridView are ignored.
            if (iObj.GetType() == typeof(GridView))
            {
                GridView GridView = iObj as GridView;
                ContextCollection<string> stdStrings = (ContextCollection<string>)iArgs.NewValue;

                // A null or empty collection leaves the headers unchanged. The callback fires only
                // when a different collection is assigned, not when the contents of the current
                // collection change.
                if (stdStrings != null && stdStrings != null && stdStrings.Count > 0)
                {
                    // With ["Name", "Size"], Columns[1] and Columns[2] get those headers. The
                    // GridView needs at least Count + 1 columns, otherwise the indexer throws
                    // ArgumentOutOfRangeException.
                    for (int i = 0; i < stdStrings.Count; i++) GridView.Columns[i + 1].Header = stdStrings[i];
                }
            }
        }

        public static ContextCollection<string> GetColumns(DependencyObject iObj)
        {
            return ((ContextCollection<string>)iObj.GetValue(ColumnsProperty));
        }

        public static void SetColumns(DependencyObject iObj, ContextCollection<string> iColumns)
        {
            iObj.SetValue(ColumnsProperty, iColumns);
        }


    }
}
