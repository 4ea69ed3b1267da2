using System;
using System.Runtime.InteropServices;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// gdi32 のデバイス コンテキスト API 定義クラス
    /// </summary>
    public static class PrWin32API
    {
        /// <summary>
        /// デバイス コンテキストを作成する
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateDC", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern PrDCSafeHandle IntCreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        /// <summary>
        /// デバイス固有の情報を取得する
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(PrDCSafeHandle hdc, int nIndex);

        /// <summary>
        /// デバイス コンテキストを削除する
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteDC(IntPtr hdc);
    }
}
