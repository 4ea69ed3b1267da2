/*
 * Reports how many print jobs are queued for a named printer, read from the cJobs field that
 * PrPrintControl.GetPrinterAbilityEx returns.
 */
namespace Intercom.SuperPrint
{
    /// <summary>
    /// プリンターのスプーラー状態の監視クラス
    /// </summary>
    public static class PrPrinterMonitor
    {
        /// <summary>
        /// 指定したプリンターのキューにある印刷ジョブ数を返す
        /// </summary>
        /// <param name="_strPrinterName">プリンター名</param>
        public static int GetPrinterQueue(string _strPrinterName)
        {
            return (int)PrPrintControl.GetPrinterAbilityEx(_strPrinterName).win32Inf.cJobs;
        }
    }
}
