/*
 * Wait window whose only code clears the system-menu style bit when its native window is created,
 * which removes the title-bar menu and close button; a failure is logged and the window keeps its
 * default style.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// PrInitWaitDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class PrInitWaitDlg : System.Windows.Window
    {
        /// <summary>
        /// Index of the window style value and the system-menu style bit to be cleared.
        /// </summary>
        private const int GWL_STYLE = (-16);
        private const uint WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll")]
        private extern static uint GetWindowLong(System.IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private extern static int SetWindowLong(System.IntPtr hWnd, int nIndex, int dwNewLong);
        /// <summary>
        /// The Ptr variants are called only in a 64-bit process, where IntPtr.Size is 8.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        public PrInitWaitDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// SourceInitialized is the first point where the native handle exists and comes before the
        /// window is shown, so the style change applies from the start.
        /// </summary>
        private void WaitDlg_SourceInitialized(object sender, EventArgs e)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;

                // ToInt32 keeps only the low 32 bits, which is sufficient because window styles
                // fit in 32 bits.
                // A 32-bit user32 exports only GetWindowLong and SetWindowLong.
                uint style = (IntPtr.Size == 8) ? (uint)GetWindowLongPtr(hwnd, GWL_STYLE).ToInt32() : GetWindowLong(hwnd, GWL_STYLE);
                // 0xfff7ffff is the bitwise complement of WS_SYSMENU (0x00080000), so only that
                // bit is cleared and all other style bits are kept.
                style &= 0xfff7ffff;
                if (IntPtr.Size == 8)
                {
                    SetWindowLongPtr(hwnd, GWL_STYLE, new IntPtr(style));
                }
                else
                {
                    SetWindowLong(hwnd, GWL_STYLE, (int)style);
                }
            }
            catch (Exception ex)
            {
                SuperPrintViewerCommon.OutEventLogMessage("e 待機表示画面のスタイル設定に失敗しました。\r\n" + ex.Message);
            }
        }
    }
}
