/*
 * Multiplies a bound number by a factor passed as the converter parameter, either as text parsed
 * with the culture's number format or as a boxed double, and divides the factor by the value on
 * the way back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace UserControls
{
	public class PercentageConverter : IValueConverter
	{
		#region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double convertedVal = System.Convert.ToDouble(value, culture.NumberFormat);
            double multiplierVal;
            if (parameter is String)
            {
                multiplierVal = Double.Parse(parameter as String, culture.NumberFormat);
            }
            else
            {
                multiplierVal = (double)parameter;
            }
            // For example, value 0.5 with parameter "200" gives 100.
            return convertedVal*multiplierVal;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            double convertedVal = System.Convert.ToDouble(value, culture.NumberFormat);
            double multiplierVal = parameter is String ? Double.Parse(parameter as String, culture.NumberFormat) : (double)parameter;
			// With parameter "200" and value 4 this gives 50; a value of 0 gives infinity rather
			// than an exception, since this is double division.
			return multiplierVal / convertedVal;
		}

		#endregion
	}
}
