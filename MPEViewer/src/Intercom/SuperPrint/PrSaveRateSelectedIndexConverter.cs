/*
 * Converts a reduction rate to a combo box index through a fixed table of preset rates, with one
 * extra index past the table for a custom rate. Convert remembers the last unlisted rate in a
 * static field, and ConvertBack returns it for the custom index, so that value is shared by all
 * instances.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 削減率からコンボボックスのインデックスへ変換する。
    /// </summary>
    [ValueConversion(typeof(int), typeof(int))]
    public class PrSaveRateSelectedIndexConverter : IValueConverter
    {
        private static int[] _rateList = { 0, 5, 15, 25, 35, 45, 50, 55, 65, 75 };
        private static object _lastCustom = 25;

        /// <summary>
        /// 値からインデックスを取得する。対象無しはリストの長さを返し、その値を保持する。
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // IndexOf compares with Equals, so a boxed int 15 gives 2, but a long or string 15
                // is not found and counts as custom.
                var ret = Array.IndexOf(_rateList, value);
                // For example, 30 is not listed, so the index is 10 and 30 is kept.
                if (ret == -1) { ret = _rateList.Length; _lastCustom = value; }
                return ret;
            }
            catch { }

            return -1;
        }

        // インデックスから値を取得、範囲外は最後に保持した値を返す。
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no try here, so a value that is not an int makes the cast throw; index 10
            // or -1 returns the kept rate, which starts at 25.
            var ret = (int)value;
            if (ret >= 0 && ret < _rateList.Length) { return _rateList[ret]; }
            return _lastCustom;
        }
    }
}
