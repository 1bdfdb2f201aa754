/*
 * Converts between a list of strings and one semicolon-separated string for WPF bindings, and
 * throws when the requested target type is not the one expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Globalization;

namespace UserControls
{
    [ValueConversion(typeof(List<string>), typeof(String))]
    public class ListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(String))
                throw new InvalidOperationException("The target must be a String");

            // Joins the list with semicolons, as ConvertBack splits it, so ["a", "b"] shows as "a;b".
            return String.Join(";", ((List<String>)value).ToArray());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(List<String>))
                throw new InvalidOperationException("The target must be a String");

            // Empty entries are dropped, so "a;;b;" gives ["a", "b"] and an empty string gives an
            // empty list; an item that itself holds a semicolon comes back as two items.
            return ((String)value).Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
