using Microsoft.Win32.SafeHandles;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// Windows デバイス コンテキストのハンドルをカプセル化するクラスです。
    /// </summary>
    public sealed class PrDCSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// <see cref="PrDCSafeHandle"/> クラスのインスタンスを作成します。安全でないハンドルの指定はできません。
        /// </summary>
        private PrDCSafeHandle()
            : base(true)
        {
        }

        /// <summary>
        /// デバイス コンテキストのハンドルを解放します。
        /// </summary>
        /// <returns>ハンドルが正常に解放された場合は true。それ以外の場合は false。</returns>
        protected override bool ReleaseHandle()
        {
            // Called by the runtime once per valid handle; returning false reports a failed
            // release.
            return PrWin32API.DeleteDC(base.handle);
        }
    }
}
