/*
 * Converts the integer separator-line setting to a checkbox state and back: any non-zero int shows
 * as checked, a checked box is stored as 1 and an unchecked one as 0.
 */
using System;
using System.Windows.Data;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 区切り線の設定値（0:なし, 1:あり）をチェックボックスの状態に変換。
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class PrBorderLineModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed int counts, so null or any other type, even a non-zero long, gives
            // false.
            return (value is int) && ((int)value != 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool && (bool)value) ? 1 : 0;
        }
    }
}
