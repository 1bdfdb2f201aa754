using System;
using System.Globalization;
using System.Windows.Data;

namespace UserControls
{
    public class StringToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Adds the number in the parameter, written as in XAML with a decimal point, to a
            // double value, so 10.0 with "2.5" gives 12.5; any other input yields null.
            if (parameter is String && value is double)
            {
                return (Double)value + Double.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
