/*
 * Returns the screen DPI. It creates a device context for "DISPLAY" and queries GetDeviceCaps with
 * the orientation value as the index, falling back to 96 if the context is invalid; disposing the
 * handle deletes the context.
 */
using System;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// デバイス管理ヘルパークラス
    /// </summary>
    public class PrDeviceHelper
    {
        public static float GetDpi(PrDpiOrientation orientation)
        {
            using (PrDCSafeHandle dc = CreateDC("DISPLAY"))
            {
                return (dc.IsInvalid) ? 96f : PrWin32API.GetDeviceCaps(dc, (int)orientation);
            }
        }

        /// <summary>
        /// CreateDCをラップした静的および内部メソッド
        /// </summary>
        private static PrDCSafeHandle CreateDC(string lpszDriver)
        {
            return PrWin32API.IntCreateDC(lpszDriver, null, null, IntPtr.Zero);
        }
    }
}
