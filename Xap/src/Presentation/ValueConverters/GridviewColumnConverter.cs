using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Runtime.Serialization;
using Valmebex.Data;
using System.Collections.Generic;
using Xap.Properties;
using System.Globalization;

namespace Xap.Presentation.ValueConverters
{
    /// <summary>
    /// Used to create a GridView based on what readings and 
    /// channels for valid for a given data collection meter.
    /// </summary>
    public class GridviewColumnConverter : IValueConverter
    {
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }

        public object Convert(object value, Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            DView dview = value as DView;
            if (dview != null)
            {
                List<GridViewColumn> columns = new List<GridViewColumn>();

                // Create the first column as the timestamp
                Binding binding = new Binding("Timestamp");
                // The date part follows the current culture's short date pattern, but the time is
                // always 24-hour, e.g. "M/d/yyyy HH:mm:ss" under en-US.
                binding.StringFormat = String.Format("{0} HH:mm:ss",CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
              
                columns.Add(new GridViewColumn() 
                { 
                    Header = Resources.sGridviewHeader_Timestamp, 
                    DisplayMemberBinding = binding 
                });

                // Now create a column for each selected function
                // to show in the grid
                int functionCol = 0;
                // With no included functions, only the timestamp column is returned.
                foreach (LoggingFunction fn in dview.IncludedLoggingFunctions)
                {
                    string units = Unit.GetAbbreviation(fn.UnitsIndex);
                    Binding binding2 = null;
                    GridViewColumn col = new GridViewColumn();
                    col.CellTemplate = CellTemplate;
                    col.HeaderTemplate = HeaderTemplate;

                    // The header reads "{reading type} {data type} ({unit})".
                    col.Header = String.Format("{0} {1} ({2})", 
                        GetReadingTypeStringFromResource(fn.ReadingsType),
                        GetDataTypeFromResouce(fn.DataTypeIndex), 
                        units);

                    // Create the binding which updates the content based on the
                    // Values array in the DView
                    binding2 = new Binding(String.Format("Values[{0}]", functionCol));

                    // Round the display to 3 decimal places
                    binding2.StringFormat = "F3";

                    // When DisplayMemberBinding is set, WPF shows its formatted text and does not
                    // use CellTemplate for the cell.
                    col.DisplayMemberBinding = binding2;
                    
                    columns.Add(col);
                    // The nth included function binds to Values[n], so this counter must advance
                    // once per function, in list order, for headers and values to line up.
                    functionCol++;
                }
                return columns;
            }
            // Anything other than a DView, including null, leaves the target's current columns
            // unchanged.
            return Binding.DoNothing;
        }

        /// <summary>
        /// Localise the display of the data type.
        /// Note these should also be in the LoggerDescriptor 
        /// template file.
        /// </summary>
        public static string GetDataTypeFromResouce(DataTypeEnum dataType)
        {
            switch (dataType)
            {
                case DataTypeEnum.SignedPressure:
                    return Resources.sPressure;
                case DataTypeEnum.Volume:
                    return Resources.sVolume;
                case DataTypeEnum.Flow:
                    return Resources.sFlow;
                default:
                    // Data types without a resource fall back to the enum name, unlocalised.
                    return dataType.ToString();
            }
        }

        /// <summary>
        /// Localise the display of the reading type
        /// </summary>
        public static string GetReadingTypeStringFromResource(ReadingsTypeEnum readingsType)
        {
            switch (readingsType)
            {
                case ReadingsTypeEnum.Average:
                    return Resources.sAverage;
                case ReadingsTypeEnum.Comparision:
                    return Resources.sComparision;
                case ReadingsTypeEnum.CumulativeTotal:
                    return Resources.sCumulativeTotal;
                case ReadingsTypeEnum.Max:
                    return Resources.sMax;
                case ReadingsTypeEnum.Min:
                    return Resources.sMin;
                case ReadingsTypeEnum.PeriodTotal:
                    return Resources.sPeriodTotal;
                default:
                    // This fallback text is not localised.
                    return "unknown";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Columns are built one way only; nothing is converted back.
            return null;
        }
    }
}
