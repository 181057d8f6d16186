/*
 * WPF binding converters that turn model values into brushes or display text. Three of them are
 * one-way and return Binding.DoNothing from ConvertBack; the others parse the text back or pass it
 * through unchanged. ValueConverter reads the color thresholds from the application settings on
 * each conversion, so changes to them show on the next binding update.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;

namespace DbControl.Model
{
    // Convert free space to a color: red below 0.1, otherwise green
	    public class SpaceToColorConverter : IValueConverter
	    {
		    public object Convert(object value, Type target, object parameter, CultureInfo culture)
		    {
                // The bound value must be a boxed double; exactly 0.1 shows green.
                double space = (double)value;

                if (space < 0.1)
                {
                    return System.Windows.Media.Brushes.Red;
                }
                else
                {
                    return System.Windows.Media.Brushes.Green;
                }
                
            }

		    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		    {
			    return Binding.DoNothing;
		    }
	    }


    // Convert ToolTip color by database age, compared to components = Database Age / Database Size
    public class ValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Default color
            SolidColorBrush brush = new SolidColorBrush(Colors.Red);

            if (value != null)
            {
                // Compare thresholds and set replacement color
                TimeSpan underThreshold = DateTime.Now.Subtract((DateTime)value);
                // Thresholds are tried from shortest to longest, and the first one longer than the
                // age wins. An age past every threshold, or a null value, keeps red. Example: with
                // thresholds of 1 hour and 1 day, an age of 5 hours gets the 1-day color.
                foreach (ColorThreshold thres in App.Settings.Thresholds.OrderBy(i => i.Threshold))
                {
                    if (underThreshold < thres.Threshold)
                    {
                        return brush = new SolidColorBrush(thres.ThresholdColor);
                    }
                }
            }

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    // XAML Binding transformation: Bytes to GB
    public class ConvertBytesToGB : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binary gigabytes, truncated toward zero: 1,610,612,736 bytes is 1.5 and shows as 1.
            double result = (System.Convert.ToDouble(value) / 1024 / 1024 / 1024);
            int result_int = (int)result;
            return result_int;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    // XAML Binding transformation: MaxDataTypeLength
    public class ConvertDataTypeMaxLength : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string outString = "-";
            // The value must be a boxed int; a length of 0 or less shows a dash.
            if ((int)value > 0)
                outString = value.ToString();

            return outString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Passes the edited value back unchanged.
            return value;
        }
    }

    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty text gives an empty string. Any other value must be a DateTime and is shown in
            // the culture's general date and long time pattern.
            if (value.ToString() == "")
                return "";
			else
				return ((DateTime)value).ToString("G", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses with the same culture used for display, so the shown text round-trips.
            return DateTime.Parse(value.ToString(), culture);
        }
    }

    public class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Shows the hours, minutes and seconds components, e.g. 0:05:07 for five minutes and
            // seven seconds.
            if (value.ToString() == "")
                return "";
			else
                return ((TimeSpan)value).ToString(@"h\:mm\:ss");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimeSpan.Parse(value.ToString());
        }
    }

    // Remove 7 digits
    public class TimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.ToString() == "")
                return "";
            else
            {
                // Keeps the text before the first dot, e.g. 01:02:03.1234567 becomes 01:02:03.
                string[] przTime = value.ToString().Split('.');
                return przTime[0];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimeSpan.Parse(value.ToString());
        }
    }
}
