/*
 * Builds the paper reduction status text from two ints, the sheet count and the N-up count, as 1 -
 * nUp/sheet.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Intercom.SuperPrint
{
    // 削減率算出(1 - N/S) 
    public class PrStatusSavePaperRateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int sheet = (int)values[0];
                int nUp = (int)values[1];

                // A zero sheet count gives 0% before any division, and a zero N-up count gives
                // 100%; for sheet 8 and nUp 2, 1 - 0.25 = 0.75 is passed to
                // PrCommon.ConvertToPercent.
                if (sheet == 0) { return "用紙削減率: 0%"; }
                else if (nUp == 0) { return "用紙削減率: 100%"; }
                else if (sheet != 0 && nUp != 0) { return string.Format("用紙削減率: {0}", PrCommon.ConvertToPercent(1f - ((float)nUp / (float)sheet))); }
            }
            catch { }
            // Values that are not ints, or a missing second value, end up here.
            return "用紙削減率: 0%";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("不要なので未実装。");
        }
    }
}
