/*
 * Multiplies every double among the values of a WPF multi-binding and returns the product; values
 * of any other type, including null, are skipped.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CYVETO.DownloadAgent
{
    /// <summary>
    /// Třída, která vynásobí všechny předané hodnoty typu double.
    /// </summary>
    public class MultiplyConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType,
            object parameter, CultureInfo culture)
        {
            // With no double inputs the product stays 1.0; for example, values {2.0, "x", 3.0}
            // give 6.0.
            double result = 1.0;

            foreach (object o in values)
            {
                if (o is double)
                {
                    result *= (double)o;
                }
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new Exception("Not implemented");
        }
        #endregion
    }
}
