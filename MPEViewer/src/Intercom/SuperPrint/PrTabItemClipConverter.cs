/*
 * Builds path markup for the selected tab's background from its actual width and height: a shape
 * with rounded top corners whose sides flare outward at the bottom and whose bottom edge reaches
 * slightly below the tab. Zero sizes and bad inputs give null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// タブの選択領域の背景形状変換クラス。
    /// </summary>
    public class PrTabItemClipConverter : IMultiValueConverter
    {
        /// <summary>
        /// Used both as the corner radius and as the inset of the side edges from the left and
        /// right bounds.
        /// </summary>
        private const int _roundThick = 3;

        /// <summary>
        /// "幅: ActualWidth, 高さ: ActualHeight"
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // タブの実績値を取得。
                double width = (double)values[0];
                // For width 100 and height 20, the path starts at 100,23, runs to 0,20, curves to
                // 3,17, rises to 3,3, curves to 6,0, crosses to 94,0, curves to 97,3, descends to
                // 97,17, curves to 100,20 and closes.
                double height = (double)values[1];

                // 幅や高さが0ではないことを検証。
                if (width != 0 && height != 0)
                {
                    // 戻り値を作成。
                    // 右下からスタートして、左下に移動して→左上に移動して→右上に移動して→右下に帰ることで領域を定義。
                    //
                    // C   10,11  12
                    //  .._____.
                    //  ./      \
                    // /        |
                    // F        |
                    // /        |
                    // .________. 
                    // D   8      A (=0)
                    return string.Format("M {10},{11} L {0},{1} C {0},{1} {2},{1} {2},{3} L {2},{4} C {2},{4} {2},{5} {6},{5} L {7},{5} C {7},{5} {8},{5} {8},{4} L {8},{3} C {8},{3} {8},{1} {9},{1} L {12},{11} Z", 0, height, _roundThick, height - _roundThick, _roundThick, 0, _roundThick * 2, width - _roundThick * 2, width - _roundThick, width, 0, height + _roundThick, width);
                }
            }
            catch
            {
            }

            // Zero sizes, values that are not doubles, and missing values all return null.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("不要なので未実装");
        }
    }
}
