/*
 * Inserts the bound value into a composite format string given as the parameter, so
 * "Images/{0}.png" with "On" gives "Images/On.png"; without a string parameter, and on the way
 * back, it returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;


namespace UserControls
{
    public class StringFormatToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is String)
            {
                return string.Format(parameter.ToString(), value);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
	    {
            return null;
        }
    }
}
