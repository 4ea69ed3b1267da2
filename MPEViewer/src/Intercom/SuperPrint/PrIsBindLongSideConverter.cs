/*
 * Converts the bool for binding on the long side to a selection index and back, with true as index
 * 0 and false as index 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 長辺かどうかのラジオボタン状態をインデックスに変換。
    /// </summary>
    [ValueConversion(typeof(bool), typeof(int))]
    public class PrIsBindLongSideConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A value that is not a bool, such as null, makes the cast throw and falls through
                // to 0, the same as true.
                return ((bool)value) ? 0 : 1;
            }
            catch { }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Only index 0 converts back to true; a value that is not an int gives true as
                // well.
                return (int)value == 0;
            }
            catch { }

            return true;
        }
    }
}
