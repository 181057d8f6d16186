/*
 * Two WPF binding converters that turn scroll measurements into booleans.
 * ScrollbarOnFarLeftConverter gives true for any positive value, while
 * ScrollbarOnFarRightConverter compares three measurements. Both work one way only, since their
 * ConvertBack methods throw.
 */
using System;
using System.Windows.Data;

namespace DbControl.Model
{
    public class ScrollbarOnFarLeftConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return false;
            // The unboxing cast needs a boxed double: 12.5 gives true and 0 gives false, while a
            // boxed int would throw InvalidCastException.
            return (double)value > 0;

        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

    public class ScrollbarOnFarRightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) return false;
            // Needs at least three values; an array with fewer throws IndexOutOfRangeException
            // here.
            if (values[0] == null || values[1] == null || values[2] == null) return false;
            // Double.Equals treats NaN as equal to NaN, so an unmeasured NaN value returns false
            // at this point.
            if (values[0].Equals(double.NaN) || values[1].Equals(double.NaN) || values[2].Equals(double.NaN)) return false;

            double actualWidth = 0;
            double widthOfScrollbar = 0;
            double extendOfViewport = 0;

            // Parsing uses the current culture, and an unparsable value leaves its variable at 0.
            double.TryParse(values[0].ToString(), out actualWidth);
            double.TryParse(values[1].ToString(), out widthOfScrollbar);
            double.TryParse(values[2].ToString(), out extendOfViewport);

            // Both sides are rounded to two decimals. For example, 300 + 20 = 320 < 400 gives
            // true, while 320.004 against 320.001 rounds both to 320.00 and gives false.
            bool eastereggActivate = (Math.Round(actualWidth + widthOfScrollbar, 2) < Math.Round(extendOfViewport, 2));

            return eastereggActivate;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

}
