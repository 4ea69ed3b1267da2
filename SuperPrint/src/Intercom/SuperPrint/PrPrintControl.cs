/*
 * Prints a list of EMF page files to a named Windows printer through System.Drawing.Printing,
 * placing one or more pages on each sheet. Print loads or creates the per-printer settings file
 * and builds m_OutputEmfIndex, the order in which EmfFiles entries are output. It then sets
 * duplex, orientation, paper and temporary PrIS3Library settings and calls PrintDocument.Print,
 * which raises mf_PrintPage once per sheet. mf_PrintPage shares state with Print through the m_
 * fields: it walks m_OutputEmfIndex with m_printedCount, positions pages through m_proc, and
 * records failures in m_ret and m_message, which Print returns after the job ends. Errors before
 * printing starts are thrown as wrapped exceptions, while errors during drawing end the job and
 * come back as Error_PrintPageFailed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Runtime.InteropServices;


namespace Intercom.SuperPrint
{
    /// <summary>
    /// SuperPrint 印刷コアモジュールクラス
    /// </summary>
    public class PrPrintControl
    {
        /// <summary>
        /// 印刷タスクのイベントメソッド定義
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベントデータ</param>
        public delegate void PrPrintControlEventHandler(object sender, PrPrintControlEventArgs e);

        /// <summary>
        /// プリンタ属性拡張クラス
        /// </summary>
        public class PrPrinterAbilityEx
        {
            /// <summary>
            /// カラー印刷可能
            /// </summary>
            public bool CanColorPrint;

            /// <summary>
            /// 両面印刷可能
            /// </summary>
            public bool CanDuplexPrint;

            /// <summary>
            /// Win32API プリンタ情報構造体
            /// </summary>
            public PRINTER_INFO_2 win32Inf;
        }

        /// <summary>
        /// 印刷結果コード
        /// </summary>
        public enum PrintResultCode
        {
            /// <summary>
            /// 印刷成功
            /// </summary>
            Success = 0,

            /// <summary>
            /// エラー： 印刷処理に失敗
            /// </summary>
            Error_PrintPageFailed = -1
        }

        /// <summary>
        /// Sequential layout lets Marshal.PtrToStructure map the buffer filled by GetPrinter level
        /// 2 onto these fields in declaration order, so the order and the types must match the
        /// Win32 PRINTER_INFO_2 layout. CharSet.Auto on both this struct and the GetPrinter import
        /// keeps the string pointers and the called function on the same character width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        /// <summary>
        /// プリンタ属性構造体
        /// </summary>
        public struct PRINTER_INFO_2
        {
            /// <summary>
            /// サーバー名
            /// </summary>
            public string pServerName;

            /// <summary>
            /// プリンタ名
            /// </summary>
            public string pPrinterName;

            /// <summary>
            /// 共有名
            /// </summary>
            public string pShareName;

            /// <summary>
            /// ポート名
            /// </summary>
            public string pPortName;

            /// <summary>
            /// ドライバー名
            /// </summary>
            public string pDriverName;

            /// <summary>
            /// コメント
            /// </summary>
            public string pComment;

            /// <summary>
            /// ロケーション
            /// </summary>
            public string pLocation;

            /// <summary>
            /// プリンタ設定のハンドル
            /// </summary>
            public IntPtr pDevMode;

            /// <summary>
            /// 使用不可
            /// </summary>
            public string pSepFile;

            /// <summary>
            /// 使用不可
            /// </summary>
            public string pPrintProcessor;

            /// <summary>
            /// 使用不可
            /// </summary>
            public string pDatatype;

            /// <summary>
            /// 使用不可
            /// </summary>
            public string pParameters;

            /// <summary>
            /// 使用不可
            /// </summary>
            public IntPtr pSecurityDescriptor;

            /// <summary>
            /// プリンタ属性
            /// </summary>
            public PRINTER_INFO_ATTRIBUTE Attributes;

            /// <summary>
            /// プリンタ優先順位
            /// </summary>
            public UInt32 Priority;

            /// <summary>
            /// デフォルトプリンタ優先順位
            /// </summary>
            public UInt32 DefaultPriority;

            /// <summary>
            /// 印刷可能開始時刻
            /// </summary>
            public UInt32 StartTime;

            /// <summary>
            /// 印刷可能終了時刻
            /// </summary>
            public UInt32 UntilTime;

            /// <summary>
            /// 使用不可
            /// </summary>
            public UInt32 Status;

            /// <summary>
            /// このプリンタをしようすることのできるジョブ数
            /// </summary>
            public UInt32 cJobs;

            /// <summary>
            /// この印刷システムの１分あたりの平均ページ数
            /// </summary>
            public UInt32 AveragePPM;
        };//struct PRINTER_INFO_2 

        /// <summary>
        /// プリンタ属性フラグ
        /// </summary>
        [FlagsAttribute()]
        public enum PRINTER_INFO_ATTRIBUTE
        {
            /// <summary>
            /// マネージャによって処理中かスプールされている
            /// </summary>
            Queued = 0x00000001,
            /// <summary>
            /// 印刷ジョブがスプールされるのを待たず、印刷デバイスに直接印刷される
            /// </summary>
            Direct = 0x00000002,
            /// <summary>
            /// プリンタがシステム すべてのデフォルトのプリンタとして設定される
            /// </summary>
            Default = 0x00000004,
            /// <summary>
            /// プリンタがネットワーク上で共有される
            /// </summary>
            Shared = 0x00000008,
            /// <summary>
            /// プリンタはネットワーク経由でデータを処理できる使用不可
            /// </summary>
            Network = 0x00000010,
            /// <summary>
            /// プロバイダーに列挙されている、チェックされたとき、いない使用不可
            /// </summary>
            Hidden = 0x00000020,
            /// <summary>
            /// プリンタはプリンタ マネージャに直接接続されているローカル デバイスである使用不可
            /// </summary>
            Local = 0x00000040,
            /// <summary>
            /// デバイスのウィンドウの取得ステータス文字列を使用不可
            /// </summary>
            EnableDevQ = 0x00000080,
            /// <summary>
            /// ジョブがマネージャに送信された後、管理メモリからいない削除使用不可
            /// </summary>
            KeepPrintedJobs = 0x00000100,
            /// <summary>
            /// 印刷マネージャにスプールし終えたジョブが優先順位に渡される前に印刷される 使用不可
            /// </summary>
            DoCompleteFirst = 0x00000200,
            /// <summary>
            /// プリンタをオフラインでジョブを受信して使用不可
            /// </summary>
            WorkOffline = 0x00000400,
            /// <summary>
            /// BIDI）が使用不可をサポートしている場合は、双方向プリンタ「構成プリンタ」からのエラーメッセージの使用不可
            /// </summary>
            EnableBidi = 0x00000800,
            /// <summary>
            /// 使用不可無効ジョブ操作要求処理
            /// </summary>
            RawOnly = 0x00001000,
            /// <summary>
            /// プリンタは Active Directory 使用不可に公開されています
            /// </summary>
            Published = 0x00002000
        }



        #region NativeMethods
        /// <summary>
        /// プリンタを開くためのハンドルを取得します
        /// </summary>
        /// <param name="pPrinterName">プリンタ名</param>
        /// <param name="hPrinter">プリンタにアクセスするための戻り値（プリンタ ハンドルの受取り）</param>
        /// <param name="pDefault">印刷ジョブの初期値を設定（使用不可）</param>
        /// <returns>成功＝TRUE，失敗＝FALSE</returns>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool OpenPrinter(string pPrinterName, out IntPtr hPrinter, IntPtr pDefault);

        /// <summary>
        /// プリンタのハンドルを閉じます。     
        /// </summary>
        /// <param name="hPrinter">使用していたプリンタを指定するためのプリンタハンドル</param>
        /// <returns>成功＝TRUE，失敗＝FALSE</returns>
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// 指定されたプリンター情報を取得します
        /// </summary>
        /// <param name="hPrinter">プリンタのハンドル</param>
        /// <param name="dwLevel">印刷サーバーの詳細レベル，設定可能な値は「2か4」</param>
        /// <param name="pPrinter">プリンタ情報構造体へのポインタ</param>
        /// <param name="cbBuf">印刷サーバーに格納する必要のあるバイト数（pPrinter バッファーのサイズ）</param>
        /// <param name="pcbNeeded">印刷サーバーに格納する必要のあるバイト数（pPrinter バッファーのサイズ）</param>
        /// <returns>成功＝TRUE，失敗＝FALSE</returns>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetPrinter(
            IntPtr hPrinter,
            int dwLevel, 
            IntPtr pPrinter, 
            int cbBuf, 
            out int pcbNeeded
        );
        #endregion NativeMethods


        #region event
        /// <summary>
        /// 印刷完了イベント
        /// </summary>
        public event EventHandler PrintedEventHandler;

        /// <summary>
        /// 印刷完了イベント発生メソッド
        /// </summary>
        /// <param name="e">印刷完了通知パラメータ</param>
        protected virtual void OnPrinted(PrPrintControlEventArgs e)
        {
            // Handlers are invoked only when at least one is attached; calling a null delegate
            // would throw NullReferenceException.
            if (this.PrintedEventHandler != null)
            {
                // Subscribers receive this control as sender and the PrPrintControlEventArgs
                // passed in by the caller.
                this.PrintedEventHandler(this, e);
            }
        }
        #endregion

        #region 変数定義
        /// <summary>
        /// 印刷するデータ
        /// </summary>
        private PrPrintControlData m_data;

        /// <summary>
        /// 印刷済みのページ数
        /// </summary>
        private int m_printedCount;

        /// <summary>
        /// 出力ページ数
        /// </summary>
        private int m_outputPageCount;

        /// <summary>
        /// 出力された帳合しページ数
        /// </summary>
        private int m_outputInsertEmfCount;

        /// <summary>
        /// 出力しなかった原紙ページ数
        /// </summary>
        private int m_outputDeleteEmfCount;

        /// <summary>
        /// 出力総ページ数
        /// </summary>
        private int m_outputTotalPageCount;

        /// <summary>
        /// 出力ファイルの順番
        /// </summary>
        private int[] m_OutputEmfIndex;

        /// <summary>
        /// 印刷デーモン
        /// </summary>
        private PrPrintDataProc m_proc;

        /// <summary>
        /// 印刷実行結果コード
        /// </summary>
        private PrintResultCode m_ret;

        /// <summary>
        /// 印刷エージェント設定
        /// </summary>
        private PrAgentSettings m_agentSetting;

        /// <summary>
        /// プリンタ固有設定
        /// </summary>
        private PrPrinterSettings m_printSetting;

        /// <summary>
        /// イベントログ
        /// </summary>
        private PrOutEventLog m_outlog;

        /// <summary>
        /// Collects the error text from failed mf_PrintPage calls; Print clears it at the start and
        /// hands it back through _resultMessage.
        /// </summary>
        private string m_message = "";
        #endregion 変数定義

        /// <summary>
        /// 印刷タスククラスのインスタンスを初期化します
        /// </summary>
        public PrPrintControl()
        {
            // The event log writer is created once per instance and is used by Print and by the
            // page handler.
            this.m_outlog = new PrOutEventLog();
        }

        #region パブリックメソッド

        /// <summary>
        /// 印刷処理
        /// </summary>
        /// <param name="_data">印刷データ</param>
        /// <param name="_resultMessage">異常終了時のメッセージ</param>
        /// <returns>印刷実行結果コード</returns>
        public PrintResultCode Print(PrPrintControlData _data,ref string _resultMessage)
        {
            // Log lines begin with a level letter, such as "d" for debug and "e" for error, and
            // the page handler uses "w" for warnings; the other methods here follow the same
            // convention.
            m_outlog.OutLog("d called PrPrintControl.Print()");

            //デバッグ用トレース
            // PRD_0131-->
            PrAgentSettings agentSettings = new PrAgentSettings();
            // DebugTraceFlag comes from a freshly constructed PrAgentSettings. When it is set, the
            // main fields of the caller's data are written to the log as one block before any
            // processing happens.
            if (agentSettings.DebugTraceFlag)
            {
                // PRD_0131<--
                string strData = "PrPrintControlData \r\n";
                strData += "\r\n";
                strData += "PrinterName : " + _data.PrinterName + "\r\n";
                strData += "DocumentName :" + _data.DocumentName + "\r\n";
                strData += "PassThroughMode : " + _data.PassThroughMode.ToString() + "\r\n";
                strData += "Landscape : " + _data.Landscape.ToString() + "\r\n";
                strData += "Copies : " + _data.Copies.ToString() + "\r\n";
                strData += "DuplexFlag : " + _data.DuplexFlag.ToString() + "\r\n";
                strData += "PaperSizeInf : " + _data.PaperSizeInf.PaperName + "(" + _data.PaperSizeInf.Width.ToString() + "," + _data.PaperSizeInf.Height.ToString() + ")\r\n";
                strData += "FixedAspectRatio : " + _data.FixedAspectRatio.ToString() + "\r\n";
                strData += "BindingMarginMode : " + _data.BindingMarginMode.ToString() + "\r\n";
                // The margin value is logged only when a binding margin mode other than 0 is
                // chosen, and the border colour only when BorderLineFlag is not 0.
                if (_data.BindingMarginMode != 0)
                {
                    strData += "BindingMargin : " + _data.BindingMargin.ToString() + " mm\r\n";
                }
                strData += "FitPrintMode : " + _data.FitPrintMode.ToString() + "\r\n";
                strData += "LayoutCount : " + _data.LayoutCount.ToString() + "\r\n";
                strData += "BookletMode : " + _data.BookletMode.ToString() + "\r\n";
                strData += "BorderLineFlag : " + _data.BorderLineFlag.ToString() + "\r\n";
                if (_data.BorderLineFlag != 0)
                {
                    strData += "BorderLineColor : " + _data.BorderLineColor.ToString() + "\r\n";
                }
                strData += "UserPrinterSetting : \r\n";
                strData += "EmfFiles.Count : " + _data.EmfFiles.Count.ToString() + "\r\n";
                strData += "OriginalPageCount :  " + _data.OriginalPageCount.ToString() + "\r\n";
                // PRD_0254-->
                m_outlog.OutLog("d " + strData);
                // <--PRD_0254
            }
            // From here on, every step reads and writes m_data rather than _data, including the
            // IsISDKColorOnly flag set later and read by mf_PrintPage.
            this.m_data = _data.Clone();
            #region ローカル変数定義
            // These fields are reset on each call so that one instance can run several jobs in a
            // row. m_ret stays Success unless mf_PrintPage records a failure.
            this.m_ret = PrintResultCode.Success;
            this.m_message = "";
            this.m_printSetting = null;
            bool canceled = false;
            #endregion ローカル変数定義

            #region プリンタ情報の取得
            // 設定情報の取得
            try
            {
                // Settings are read in two layers: agent-wide settings from PrAgentSettings, and a
                // per-printer file keyed by PrinterName through PrSettingsParser.
                m_outlog.OutLog("d load settings - PrPrintControl.Print()");
                this.m_agentSetting = new PrAgentSettings();
                // A missing per-printer file is not an error. The FileNotFoundException branch
                // creates default settings and saves them, so the next call finds the file.
                try
                {
                    // プリンタ固有のプリンタ設定ファイルを取得
                    this.m_printSetting = (PrPrinterSettings)PrSettingsParser.Load(typeof(PrPrinterSettings), this.m_data.PrinterName);
                }
                catch (System.IO.FileNotFoundException)
                {
                    // Only this exception type triggers the create-and-save path; any other load
                    // failure goes to the general catch below and stops the job.
                    this.m_outlog.OutLog("d Printer setting file not found(" + this.m_data.PrinterName + ")");

                    // プリンタ固有の印刷設定ファイルを作成
                    try
                    {
                        this.m_printSetting = new PrPrinterSettings();
                        PrSettingsParser.Save(this.m_printSetting, this.m_data.PrinterName);
                    }
                    catch (System.Exception exSave_)
                    {
                        // This exception is thrown from inside a catch clause, so the sibling
                        // catch below does not see it. It reaches the outer catch, which prefixes
                        // its own message, so the final text holds both messages in nested form.
                        string strEr = "プリンター設定ファイルが作成できません。\r\n" + exSave_.Message;
                        m_outlog.OutLog("e " + strEr);
                        throw new System.Exception(strEr);
                    }
                }
                catch (System.Exception ex)
                {
                    // Load failures other than a missing file are rethrown with the original
                    // message appended after a fixed prefix.
                    string strEr = "プリンター設定ファイルが参照できません。\r\n" + ex.Message;
                    throw new System.Exception(strEr);
                }

                // 印刷に使用するプリンタが対応していない印刷方式があったなら、合成して印刷
                // プリンタが対応している印刷方式を取得する
                if (this.m_data.DuplexFlag)
                {
                    // The per-printer duplex modes are checked only when the job asks for duplex
                    // and PrCommon reports that the printer can duplex.
                    if (PrCommon.GetPrinterAbility(this.m_data.PrinterName).CanDuplexPrint)
                    {
                        // If any one of the four reverse modes is disable, all four are reset to
                        // normal and saved. For example, LandscapeShortSide=disable with the other
                        // three set to reverse ends up as four normal values, so the duplex switch
                        // below never chooses Simplex for this printer.
                        if ((this.m_printSetting.LandscapeLongSideReverseMode == PrPrinterSettings.DuplexMode.disable) ||
                            (this.m_printSetting.LandscapeShortSideReverseMode == PrPrinterSettings.DuplexMode.disable) ||
                            (this.m_printSetting.PortraitLongSideReverseMode == PrPrinterSettings.DuplexMode.disable) ||
                            (this.m_printSetting.PortraitShortSideReverseMode == PrPrinterSettings.DuplexMode.disable))
                        {
                            this.m_printSetting.LandscapeLongSideReverseMode = PrPrinterSettings.DuplexMode.normal;
                            this.m_printSetting.LandscapeShortSideReverseMode = PrPrinterSettings.DuplexMode.normal;
                            this.m_printSetting.PortraitLongSideReverseMode = PrPrinterSettings.DuplexMode.normal;
                            this.m_printSetting.PortraitShortSideReverseMode = PrPrinterSettings.DuplexMode.normal;

                            // プリンタ固有の印刷設定ファイルを作成
                            PrSettingsParser.Save(this.m_printSetting, this.m_data.PrinterName);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Every failure in the settings stage, including the already wrapped ones above,
                // leaves Print as an exception with this prefix; no page has been sent yet.
                string strEr = "印刷に使用する設定情報が参照できません。\r\n" + ex.Message;
                // PRD_0030
                m_outlog.OutLog("e " + strEr);
                throw new System.Exception(strEr);
            }
            // ユーザーのキャンセル
            if (canceled)
            {
                // PRD_0030
                m_outlog.OutLog("d canceled PrPrintControl.Print()");
                m_outlog.OutLog("d finished PrPrintControl.Print()");
                _resultMessage = m_message;
                return this.m_ret;
            }
            #endregion プリンタ情報の取得

            #region 出力開始
            // 印刷ドキュメント作成

            try
            {
                #region EMFファイルパス編集
                // m_OutputEmfIndex holds, for each output position, an index into m_data.EmfFiles,
                // and mf_PrintPage consumes it in order. Each of the three modes below fills it in
                // a different way.
                if (this.m_data.PassThroughMode)
                {
                    m_outlog.OutLog("d create EMF Indexies (Pass Through) - PrPrintControl.Print()");
                    // 帳合の見開き位置と出力位置を指すインデックスが違うのでそれぞれ別データ
                    Debug.WriteLine("--計算開始--");
                    // Debug.WriteLine is conditional on the DEBUG symbol, so these timing traces
                    // go to an attached debugger and not to the event log.
                    Debug.WriteLine(DateTime.Now.ToLongTimeString());

                    // PassThroughModeの時は帳合データが除外されている
                    int intPassThroughModeEmfCount = this.m_data.EmfFiles.Count;
                    // In pass-through mode, only isInsertPage decides what is output; isPrint is
                    // not consulted.
                    foreach (PrPrintControlEmfFile emfTmp in this.m_data.EmfFiles)
                    {
                        if (emfTmp.isInsertPage)
                            intPassThroughModeEmfCount--;
                    }
                    // The array is sized to the number of entries that are not insert pages, which
                    // is exactly the number of slots the loop below fills.
                    this.m_OutputEmfIndex = new int[intPassThroughModeEmfCount];

                    Debug.WriteLine("--計算終了--");
                    Debug.WriteLine(DateTime.Now.ToLongTimeString());

                    int i = 0;
                    // Example: EmfFiles = [A, insert, B, C] gives a count of 3 and an index array
                    // of [0, 2, 3], so pages print in their original order without the insert
                    // page.
                    for (int j = 0; j < this.m_data.EmfFiles.Count; j++)
                    {
                        if (!this.m_data.EmfFiles[j].isInsertPage)
                        {
                            this.m_OutputEmfIndex[i] = j;
                            i++;
                        }
                    }
                }
                // 再値2012.12.17 ここから
                else if (this.m_data.BookletMode)
                {
                    // The booklet order comes entirely from GetBookletPageIndexies. An entry of -1
                    // in the result is treated by mf_PrintPage as an empty slot on the sheet.
                    m_outlog.OutLog("d create EMF Indexies (Booklet mode) - PrPrintControl.Print()");
                    // 並び順配列の編集  
                    this.m_OutputEmfIndex = PrPrintDataProc.GetBookletPageIndexies(this.m_data.EmfFiles);

                }
                // 再値2012.12.17 ここまで
                else
                {
                    // In normal mode, an entry is output when its isPrint flag is set, in list
                    // order.
                    m_outlog.OutLog("d create EMF Indexies (normal) - PrPrintControl.Print()");
                    // PrPrintControlData の順に出力するための変数を作る。
                    // 通常印刷
                    // 出力するページ数を取得する
                    int intPrintCount = PrPrintDataProc.GetPrintEmfCount(this.m_data.EmfFiles);
                    // The fill loop relies on GetPrintEmfCount returning the number of entries
                    // whose isPrint is set, so that every slot in the array is written.
                    this.m_OutputEmfIndex = new int[intPrintCount];
                    // 通常印刷モード
                    int i = 0;
                    for (int j = 0; j < this.m_data.EmfFiles.Count; j++)
                    {
                        if (this.m_data.EmfFiles[j].isPrint)
                        {
                            this.m_OutputEmfIndex[i] = j;
                            i++;
                        }
                    }
                }
                #endregion EMFファイルパス編集
            }
            catch (Exception ex)
            {
                string strEr = "印刷データの印刷順を作成できません。\r\n" + ex.Message;
                m_outlog.OutLog("e " + strEr);
                throw new Exception(strEr);
            }
            #endregion 出力開始

            #region 印刷開始

            this.m_outlog.OutLog("d start print.start - PrPrintControl.Print()");
            try
            {
                // 印刷ジョブの初期化
                this.m_printedCount = 0;
                this.m_outputPageCount = 0;
                this.m_outputInsertEmfCount = 0;

                // This is the number of EmfFiles entries left out of the output, worked out as the
                // total count minus the printable count.
                this.m_outputDeleteEmfCount = this.m_data.EmfFiles.Count - PrPrintDataProc.GetPrintEmfCount(this.m_data.EmfFiles);
                // This is a ceiling division of output slots by pages per sheet. For example, 5
                // slots with LayoutCount 2 gives 5/2 = 2, and the remainder of 1 raises it to 3
                // sheets. A LayoutCount of 0 throws DivideByZeroException here, which the outer
                // catch rewraps.
                this.m_outputTotalPageCount = this.m_OutputEmfIndex.Length / this.m_data.LayoutCount;
                if (this.m_OutputEmfIndex.Length % this.m_data.LayoutCount != 0)
                {
                    this.m_outputTotalPageCount++;
                }

                // [印刷] 
                PrintDocument pd = new PrintDocument();

                // The PrintDocument is disposed when printing finishes or when the setup or Print
                // call throws.
                using (pd)
                {
                    // Setup failures are wrapped here and then wrapped again by the outer catch,
                    // so the message carries both prefixes.
                    try
                    {
                        // 標準印刷開始
                        pd.PrintController = new StandardPrintController();

                        // イベントを関連づける。
                        pd.QueryPageSettings += new QueryPageSettingsEventHandler(this.mf_QueryPageSettings);
                        // StandardPrintController, set above, prints without a progress dialog.
                        // For each page, PrintDocument raises QueryPageSettings and then
                        // PrintPage, until PrintPage sets HasMorePages to false.
                        pd.PrintPage += new PrintPageEventHandler(this.mf_PrintPage);

                        // パラメータ作成
                        pd.PrinterSettings.PrinterName = m_data.PrinterName;
                        // Copies and Collate are handed to the printer driver unchanged;
                        // mf_PrintPage draws each sheet only once.
                        pd.PrinterSettings.Copies = m_data.Copies;
                        pd.PrinterSettings.Collate = m_data.Collate;
                        pd.DocumentName = m_data.DocumentName;

                        //--<< 両面設定
                        if (this.mf_IsDuplexMode())
                        {
                            Debug.WriteLine("--両面印刷--");
                            Debug.WriteLine("デフォルトのW向き : " + DateTime.Now.ToLongTimeString());
                            // These defaults are overwritten right away by
                            // mf_GetDefaultReverseMode, which currently yields VLong=false,
                            // VShort=true, HLong=false and HShort=true.
                            bool bolVLongDefault = false;       //----外とじ/-----|
                            bool bolVShortDefault = false;		//-----|-------|                                                        
                            bool bolHLongDefault = false;       //-----|-------|
                            bool bolHShortDefault = false;		//--------------|
                            // Duplex is configured only when mf_IsDuplexMode returns true;
                            // otherwise pd.PrinterSettings.Duplex keeps the printer's own value.
                            mf_GetDefaultReverseMode(this.m_data.PrinterName, ref bolVLongDefault, ref bolVShortDefault, ref bolHLongDefault, ref bolHShortDefault);

                            Debug.WriteLine("PrinterName: " + this.m_data.PrinterName);

                            #region 印刷設定

                            // BUGs_0031,0032 <<
                            if (m_data.BookletMode)
                            {
                                // In booklet mode, only the short-side modes are used. Landscape
                                // reads LandscapeShortSideReverseMode together with the VShort
                                // default, and portrait reads PortraitShortSideReverseMode
                                // together with the HShort default.
                                if (m_data.Landscape)
                                {
                                    if (m_printSetting.LandscapeShortSideReverseMode == PrPrinterSettings.DuplexMode.disable)
                                    {
                                        pd.PrinterSettings.Duplex = Duplex.Simplex;
                                    }
                                    else if (m_printSetting.LandscapeShortSideReverseMode == PrPrinterSettings.DuplexMode.normal)
                                    {
                                        // normal and reverse pick
                                        // opposite Duplex values for the same default flag;
                                        // swapping them swaps long-edge and short-edge flipping.
                                        pd.PrinterSettings.Duplex = (bolVShortDefault == false ? Duplex.Vertical : Duplex.Horizontal);
                                    }
                                    else if (m_printSetting.LandscapeShortSideReverseMode == PrPrinterSettings.DuplexMode.reverse)
                                    {
                                        // Within each branch, reverse yields the opposite Duplex
                                        // value from normal for the same default flag. With
                                        // VShort=true, normal gives Horizontal and reverse gives
                                        // Vertical. If the mode matches none of the three values,
                                        // Duplex stays as it was.
                                        pd.PrinterSettings.Duplex = (bolVShortDefault == false ? Duplex.Horizontal : Duplex.Vertical);
                                    }
                                }
                                else
                                {
                                    Debug.WriteLine("(処理) pd.PrinterSettings.Duplex  の値：" + pd.PrinterSettings.Duplex);
                                    // This logs the driver's current Duplex value before it is
                                    // replaced, which shows what the printer would have used on
                                    // its own.
                                    if (m_printSetting.PortraitShortSideReverseMode == PrPrinterSettings.DuplexMode.disable)
                                    {
                                        pd.PrinterSettings.Duplex = Duplex.Simplex;
                                    }
                                    else if (m_printSetting.PortraitShortSideReverseMode == PrPrinterSettings.DuplexMode.normal)
                                    {
                                        pd.PrinterSettings.Duplex = (bolHShortDefault == false ? Duplex.Vertical : Duplex.Horizontal);
                                    }
                                    else if (m_printSetting.PortraitShortSideReverseMode == PrPrinterSettings.DuplexMode.reverse)
                                    {
                                        pd.PrinterSettings.Duplex = (bolHShortDefault == false ? Duplex.Horizontal : Duplex.Vertical);
                                    }
                                }
                            }
                            else
                            {
                                // 縦、横状態で左右、上下に設定される
                                if ((m_data.Landscape && (m_data.LayoutCount == 1 || m_data.LayoutCount == 4)) || (!m_data.Landscape && (m_data.LayoutCount == 2 || m_data.LayoutCount == 8)))
                                {
                                    // Without booklet mode, the combinations tested just above are
                                    // the ones whose sheet ends up landscape after the 2- and 8-up
                                    // orientation swap further down. In that case the landscape
                                    // long-side or short-side mode is chosen, according to the
                                    // user's IsBindLongSide setting.
                                    if (this.m_data.UserPrinterSetting.IsBindLongSide)
                                    {
                                        if (m_printSetting.LandscapeLongSideReverseMode == PrPrinterSettings.DuplexMode.disable)
                                        {
                                            Debug.WriteLine("外とじ,HL,PL = None");
                                            pd.PrinterSettings.Duplex = Duplex.Simplex;
                                        }
                                        else if (m_printSetting.LandscapeLongSideReverseMode == PrPrinterSettings.DuplexMode.normal)
                                        {
                                            Debug.WriteLine("外とじ,HL,LPG = ReverseOrderMethod");
                                            pd.PrinterSettings.Duplex = (bolHLongDefault == false ? Duplex.Vertical : Duplex.Horizontal);
                                        }
                                        else if (m_printSetting.LandscapeLongSideReverseMode == PrPrinterSettings.DuplexMode.reverse)
                                        {
                                            Debug.WriteLine("外とじ,HL,PL = PrinterReverseMethod");
                                            pd.PrinterSettings.Duplex = (bolHLongDefault == false ? Duplex.Horizontal : Duplex.Vertical);
                                        } // BUGs_0031,0032 -- <<
                                    }
                                    else
                                    {
                                        if (m_printSetting.LandscapeShortSideReverseMode == PrPrinterSettings.DuplexMode.disable)
                                        {
                                            Debug.WriteLine("HS-PS, None");
                                            pd.PrinterSettings.Duplex = Duplex.Simplex;
                                        }
                                        else if (m_printSetting.LandscapeShortSideReverseMode == PrPrinterSettings.DuplexMode.normal)
                                        {
                                            pd.PrinterSettings.Duplex = (bolHShortDefault == false ? Duplex.Vertical : Duplex.Horizontal);
                                        }
                                        else if (m_printSetting.LandscapeShortSideReverseMode == PrPrinterSettings.DuplexMode.reverse)
                                        {
                                            pd.PrinterSettings.Duplex = (bolHShortDefault == false ? Duplex.Horizontal : Duplex.Vertical);
                                        }
                                    }
                                }
                                else
                                {
                                    // Every other combination is treated as a portrait sheet.
                                    // Example: portrait with LayoutCount 1 and long-side binding,
                                    // mode normal, VLong=false gives Duplex.Vertical.
                                    if (this.m_data.UserPrinterSetting.IsBindLongSide)
                                    {
                                        if (m_printSetting.PortraitLongSideReverseMode == PrPrinterSettings.DuplexMode.disable)
                                        {
                                            pd.PrinterSettings.Duplex = Duplex.Simplex;
                                        }
                                        else if (m_printSetting.PortraitLongSideReverseMode == PrPrinterSettings.DuplexMode.normal)
                                        {
                                            pd.PrinterSettings.Duplex = (bolVLongDefault == false ? Duplex.Vertical : Duplex.Horizontal);
                                        }
                                        else if (m_printSetting.PortraitLongSideReverseMode == PrPrinterSettings.DuplexMode.reverse)
                                        {
                                            pd.PrinterSettings.Duplex = (bolVLongDefault == false ? Duplex.Horizontal : Duplex.Vertical);
                                        }
                                    }
                                    else
                                    {
                                        if (m_printSetting.PortraitShortSideReverseMode == PrPrinterSettings.DuplexMode.disable)
                                        {
                                            pd.PrinterSettings.Duplex = Duplex.Simplex;
                                        }
                                        else if (m_printSetting.PortraitShortSideReverseMode == PrPrinterSettings.DuplexMode.normal)
                                        {
                                            pd.PrinterSettings.Duplex = (bolVShortDefault == false ? Duplex.Vertical : Duplex.Horizontal);
                                        }
                                        else if (m_printSetting.PortraitShortSideReverseMode == PrPrinterSettings.DuplexMode.reverse)
                                        {
                                            pd.PrinterSettings.Duplex = (bolVShortDefault == false ? Duplex.Horizontal : Duplex.Vertical);
                                        }
                                    }
                                }
                            }
                            Debug.WriteLine("Landscape : " + m_data.Landscape);
                            Debug.WriteLine("LayoutCount : " + m_data.LayoutCount);
                            Debug.WriteLine("Duplex設定 : " + pd.PrinterSettings.Duplex);
                            #endregion 印刷設定

                            Debug.WriteLine("デフォルトのW向き : " + DateTime.Now.ToLongTimeString());
                        }
                        //--<< 両面設定

                        this.m_proc = new PrPrintDataProc(this.m_data, PrUnitType.mm, false);
                        // Duplex was chosen before this orientation is applied, so the orientation
                        // swap below does not feed back into the duplex choice.
                        pd.DefaultPageSettings.Landscape = m_data.Landscape;
                        //--<< Bug_20081003 印刷指定のカラーモードがワンセグのプリンタに
                        //                  反映されない事象、永続設定が効く事象 暫定対処
                        pd.DefaultPageSettings.Color = m_data.UserPrinterSetting.ColorFlag;
                        // The paper comes from the PaperSize object supplied in the data, not from
                        // a lookup among the printer's paper list.
                        pd.DefaultPageSettings.PaperSize = m_data.PaperSizeInf;

                        //--２ページに一枚or8ページに一枚(横印刷の場合はそれぞれ1ページ、4ページに一枚or2ページ、8ページに一枚)
                        if (this.m_data.PassThroughMode == false)
                        {
                            // For 2-up and 8-up layouts, the sheet is turned 90 degrees from the
                            // page orientation, so two pages fit side by side. Example: portrait
                            // pages with LayoutCount 2 print on a landscape sheet. Pass-through
                            // mode keeps the page orientation as given.
                            if (this.m_data.LayoutCount == 2 || this.m_data.LayoutCount == 8)
                            {
                                if (pd.DefaultPageSettings.Landscape == false)
                                {
                                    // PRD_0030
                                    m_outlog.OutLog("d set landscape = true - PrPrintControl.mf_QueryPageSettings()");
                                    pd.DefaultPageSettings.Landscape = true;
                                }
                                else
                                {
                                    // PRD_0030
                                    m_outlog.OutLog("d set landscape = false - PrPrintControl.mf_QueryPageSettings()");
                                    pd.DefaultPageSettings.Landscape = false;
                                }
                            }
                        }
                        //-->>

                        //--<< ISDK用プリンタ設定値をクリア
                        PrIS3Library.COLORCAPS flgDeviceCaps = PrIS3Library.ISCI_GetColorCaps(m_data.PrinterName);

                        // When the device reports colour-only or unknown colour capability,
                        // mf_PrintPage turns pages into grey itself whenever monochrome is
                        // requested, rather than relying on the driver's colour setting.
                        m_data.IsISDKColorOnly = flgDeviceCaps == PrIS3Library.COLORCAPS.COLOR_ONLY || flgDeviceCaps == PrIS3Library.COLORCAPS.UNKNOWN;
                        m_outlog.OutLog("d ColorFlag = {0}, COLORCAPS = {1}", m_data.UserPrinterSetting.ColorFlag.ToString(), flgDeviceCaps.ToString());

                        // Temporary settings are cleared before the four values for this job are
                        // set, so nothing from an earlier job remains. Monochrome mode is the
                        // inverse of ColorFlag.
                        PrIS3Library.ISCI_ClearTemporarySettings();
                        PrIS3Library.SetEnablePrinter(PrIS3Library.ISCI_SETTINGS_TEMPORARY, m_data.UserPrinterSetting.Enabled);
                        PrIS3Library.SetEconomizeRate(PrIS3Library.ISCI_SETTINGS_TEMPORARY, m_data.UserPrinterSetting.SaveRate);
                        PrIS3Library.SetSavingMethod(PrIS3Library.ISCI_SETTINGS_TEMPORARY, m_data.UserPrinterSetting.SavingMethod);
                        // モノクロをしていた場合
                        PrIS3Library.SetMonochromeMode(PrIS3Library.ISCI_SETTINGS_TEMPORARY, !m_data.UserPrinterSetting.ColorFlag);

                        // SaveSettings is passed through unchanged from the print data.
                        PrIS3Library.SetSaveSettings(this.m_data.SaveSettings);
                        //-->>
                    }
                    catch (Exception ex)
                    {
                        
                        // Any failure from the ISDK calls or the PrinterSettings assignments stops
                        // the job before pd.Print is called.
                        string strEr = "印刷情報が設定で きません。\r\n" + ex.Message;
                        m_outlog.OutLog("e " + strEr);
                        throw new System.Exception(strEr);
                    }
                    #region 印刷
                    // 印刷開始
                    pd.Print();
                    #endregion
                }// [印刷]
            }
            catch (Exception ex)
            {
                // Only exceptions thrown before or from pd.Print reach this point. Exceptions
                // thrown while drawing a page are caught inside mf_PrintPage and turned into m_ret
                // and m_message.
                string strEr = "印刷が開始できません。\r\n" + ex.Message;
                m_outlog.OutLog("e " + strEr);
                throw new System.Exception(strEr);
            }
            #endregion 印刷開始

            // After pd.Print returns, a page failure shows up only as m_ret being
            // Error_PrintPageFailed, with its text passed back through _resultMessage.
            m_outlog.OutLog("d finished PrPrintControl.Print()");
            _resultMessage = m_message;
            return this.m_ret;

        }
        #endregion パブリックメソッド

        #region スタティック メソッド

        /// <summary>
        /// 指定したプリンタがネットワークプリンタか否かを返します。
        /// </summary>
        /// <param name="_printer">チェックするプリンタの名前</param>
        /// <returns>true:ネットワークプリンタ false:それ以外</returns>
        public static bool IsNetworkPrinter(string _printer)
        {
            // When EnablePrinterAbility is off, the method returns false without opening the
            // printer. Otherwise it tests the Network bit of the Win32 attributes. For example,
            // Attributes 0x18 (Shared plus Network) masked with 0x10 gives 0x10, so the result is
            // true.
            if (new PrAgentSettings().EnablePrinterAbility)
            {
                //--<<指定プリンターのネットワークチェック
                if ((mf_GetPrinterInfo(_printer).Attributes & PRINTER_INFO_ATTRIBUTE.Network) != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                //-->>
            }
            else
            {
                //--<< エージェントの環境上ではネットワーク印刷はできない
                return false;
                //-->>
            }
        }

        /// <summary>
        ///  指定したプリンとの機能拡張情報を取得します
        /// </summary>
        /// <param name="_printer">取得したいプリンタ</param>
        /// <returns>プリンタ機能拡張情報</returns>
        public static PrPrinterAbilityEx GetPrinterAbilityEx(string _printer)
        {
            try
            {
                // This combines the colour and duplex capabilities from PrCommon with the raw
                // PRINTER_INFO_2 data. If either lookup fails, no partial result is returned.
                PrPrinterAbilityEx ret = new PrPrinterAbilityEx();
                PrCommon.PrPrinterAbility val = PrCommon.GetPrinterAbility(_printer);
                ret.CanColorPrint = val.CanColorPrint;
                ret.CanDuplexPrint = val.CanDuplexPrint;
                ret.win32Inf = mf_GetPrinterInfo(_printer);
                return ret;
            }
            catch (Exception e)
            {
                // A Win32 failure is already logged by mf_GetPrinterInfo, so it appears in the log
                // twice: once there, and once here with the printer name prefixed again.
                string strEr = "指定されたプリンター（" + _printer + "）の属性を取得できません。\r\n" + e.Message;
                PrCommon.EventLog_OutputLogMessage("e " + strEr);
                throw new Exception(strEr);
            }
        }
        #endregion スタティック メソッド

        #region プライベート メソッド

        /// <summary>
        /// 印刷処理
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">印刷ページイベントデータ</param>
        private void mf_PrintPage(Object sender, PrintPageEventArgs e)
        {
            // Each call draws one physical sheet and advances m_printedCount past every output
            // slot it consumed. The m_printedCount check at the end decides whether PrintDocument
            // asks for another sheet.
            m_outlog.OutLog("d called PrPrintControl.mf_PrintPage()");
            try
            {
                #region PassThroughMode印刷(放送局対応)
                //PassThroughModeの場合、帳合データが除外されたＥＭＦパス配列からの印刷指定されているので、mf_Print内でさらに確認する必要はない。
                if (this.m_data.PassThroughMode)
                {
                    m_outlog.OutLog("d start pass through print - PrPrintControl.mf_PrintPage()");
                    try
                    {
                        // Pass-through mode draws exactly one EMF per sheet, taken from the next
                        // index. With an empty index array, this first lookup throws, which ends
                        // the job with Error_PrintPageFailed.
                        using (Metafile metaFile = new Metafile(this.m_data.EmfFiles[this.m_OutputEmfIndex[this.m_printedCount]].path))
                        {
                            // 改ページ処理
                            RectangleF rect = new RectangleF(-e.PageSettings.HardMarginX, -e.PageSettings.HardMarginY,
                                                               e.PageBounds.Width, e.PageBounds.Height);
                            //-->> Bug_20081003 ワンセグ対策
                            // BUG_20081003 <<
                            if (!m_data.UserPrinterSetting.ColorFlag && m_data.IsISDKColorOnly)
                            {
                                //--<< ワンセグカラープリンタのモノクロカラーマトリクス
                                float[][] colorMatrx = { new float[]{0.298912f, 0.298912f, 0.298912f, 0.0f, 0.0f},
                                                     new float[]{0.586611f, 0.586611f, 0.586611f, 0.0f, 0.0f},
                                                     new float[]{0.114478f, 0.114478f, 0.114478f, 0.0f, 0.0f},
                                                     new float[]{0.0f, 0.0f, 0.0f, 1.0f, 0.0f},
                                                     new float[]{0.0f, 0.0f, 0.0f, 0.0f, 1.0f}};
                                // In this matrix, each output R, G and B value is the same
                                // weighted sum of the input R, G and B values, while alpha passes
                                // through unchanged, so the output is grey. For example, pure red
                                // (1,0,0) becomes 0.298912 in all three channels.
                                ColorMatrix mxGray;
                                mxGray = new ColorMatrix(colorMatrx);
                                using (ImageAttributes imgAttr = new ImageAttributes())
                                {
                                    imgAttr.SetColorMatrix(mxGray);
                                    // The target rectangle starts at minus the hard margins,
                                    // because the page Graphics origin sits at the printable-area
                                    // corner; the offset lines the image up with the physical
                                    // paper edge. The points come from GetEmfOutPoints with angle
                                    // 0, since this DrawImage overload takes a destination point
                                    // array.
                                    PointF[] ptGray = PrPrintDataProc.GetEmfOutPoints(rect, 0);
                                    e.Graphics.DrawImage(metaFile, ptGray, new Rectangle(0, 0, metaFile.Width, metaFile.Height),
                                                        GraphicsUnit.Pixel, imgAttr);
                                }
                                // BUG_20081003 >>
                                //-->> Bug_20081003 ワンセグ対策
                            }
                            else
                            {
                                // Without the grey conversion, the whole metafile is scaled into
                                // the full page bounds.
                                e.Graphics.DrawImage(metaFile, rect);
                            }

                        }
                        // The counter advances only after a successful draw. On failure, the outer
                        // catch ends the job, so no retry happens.
                        this.m_printedCount++;
                    }
                    catch (Exception ex)
                    {
                        // The message is wrapped here and then wrapped again by the outer catch of
                        // this method.
                        throw new Exception("「編集なしで印刷」に失敗しました。\r\n" + ex.Message);
                    }

                    m_outlog.OutLog("d finished pass through print - PrPrintControl.mf_PrintPage()");
                }
                else
                {
                    m_outlog.OutLog("d start normal print - PrPrintControl.mf_PrintPage()");
                    #region 通常印刷
                    // カラーデータ取得
                    e.PageSettings.Color = this.m_data.UserPrinterSetting.ColorFlag;

                    // draw_i counts the layout slots used on this sheet and is passed both to
                    // GetEmfRectangle, to place each page, and to GetBorderLines.
                    int draw_i = 0;
                    // 指定されたレイアウト毎に出力（大体２ページ毎）
                    while (draw_i < this.m_data.LayoutCount)
                    {
                        // On the last sheet, fewer pages than LayoutCount may remain. For example,
                        // with 5 slots and LayoutCount 2, the third sheet breaks out after one
                        // slot with draw_i = 1.
                        if (this.m_printedCount >= this.m_OutputEmfIndex.Length)
                        {
                            m_outlog.OutLog("d find shortness by layout - PrPrintControl.mf_PrintPage()");
                            break;
                        }
                        // インデックス再取得
                        int intPrintEmfIndex = this.m_OutputEmfIndex[this.m_printedCount];

                        PrPrintControlEmfFile emf = null;
                        // An index of -1 marks a blank position. It still takes up a layout slot
                        // and one entry of m_OutputEmfIndex, so the pages that follow keep their
                        // places.
                        if (intPrintEmfIndex == -1)
                        {
                            emf = null;
                        }
                        else
                        {
                            emf = this.m_data.EmfFiles[intPrintEmfIndex];
                        }

                        if (emf == null)
                        {
                            // Both counters advance for the blank slot, just as they do after a
                            // drawn page.
                            this.m_printedCount++;
                            draw_i++;
                            continue;
                        }

                        #region 印刷
                        // 一次位置調整
                        RectangleF copyRect = this.m_proc.GetEmfRectangle(draw_i, intPrintEmfIndex, true);
                        // A page with no path, or an insert page, is counted in
                        // m_outputInsertEmfCount and leaves its slot empty. The slot is still
                        // consumed by the increments after this block.
                        try
                        {
                            // PRD_0030
                            m_outlog.OutLog("d print emf file - PrPrintControl.mf_PrintPage()");
                            // 帳合の場合には処理しない
                            if (emf.path == null || emf.isInsertPage)
                                this.m_outputInsertEmfCount += 1;
                            else
                            {
                                //--描画
                                RectangleF rectEmfImageDraw = new RectangleF();
                                // The metafile is disposed after drawing, so each file is open
                                // only while its page is drawn.
                                using (Metafile metaFileEmf = new Metafile(emf.path))
                                {
                                    // Fit mode takes the source rectangle from
                                    // GetFitDrawRectFromEmfFile. Otherwise, the whole metafile
                                    // from (0,0) to its Width and Height is used.
                                    if (m_data.FitPrintMode == true)
                                    {
                                        rectEmfImageDraw = PrPrintDataProc.GetFitDrawRectFromEmfFile(emf.path);
                                    }
                                    else
                                    {
                                        // Metafile Width and Height are in pixels, which matches
                                        // the GraphicsUnit.Pixel passed to DrawImage below.
                                        rectEmfImageDraw = new RectangleF(0.0f, 0.0f,
                                                                        metaFileEmf.Width, metaFileEmf.Height);
                                    }
                                    //-->> Bug_20081003 ワンセグ対策
                                    // BUG_20081003 <<
                                    PointF[] _orgPts = PrPrintDataProc.GetEmfOutPoints(copyRect, emf.angle);
                                    // The grey matrix is used only when monochrome is requested
                                    // and the device was found to be colour-only or of unknown
                                    // capability; other printers get the colour image together
                                    // with PageSettings.Color.
                                    if (!m_data.UserPrinterSetting.ColorFlag && m_data.IsISDKColorOnly)
                                    {
                                        //--<< ワンセグカラープリンタのモノクロカラーマトリクス
                                        float[][] colorMatrx = { new float[]{0.298912f, 0.298912f, 0.298912f, 0.0f, 0.0f},
                                                             new float[]{0.586611f, 0.586611f, 0.586611f, 0.0f, 0.0f},
                                                             new float[]{0.114478f, 0.114478f, 0.114478f, 0.0f, 0.0f},
                                                             new float[]{0.0f, 0.0f, 0.0f, 1.0f, 0.0f},
                                                             new float[]{0.0f, 0.0f, 0.0f, 0.0f, 1.0f}};
                                        ColorMatrix mxGray;
                                        mxGray = new ColorMatrix(colorMatrx);
                                        using (ImageAttributes imgAttr = new ImageAttributes())
                                        {
                                            imgAttr.SetColorMatrix(mxGray);
                                            // The destination points come from GetEmfOutPoints,
                                            // using the slot rectangle and the page's angle, so
                                            // rotation is expressed by where the points fall
                                            // rather than by a Graphics transform.
                                            e.Graphics.DrawImage(metaFileEmf, _orgPts, rectEmfImageDraw, GraphicsUnit.Pixel, imgAttr);
                                        }
                                        // BUG_20081003 >>
                                        //-->> Bug_20081003 ワンセグ対策
                                    }
                                    else
                                    {
                                        e.Graphics.DrawImage(metaFileEmf, _orgPts, rectEmfImageDraw, GraphicsUnit.Pixel);
                                    }
                                }
                                m_outlog.OutLog("d print emf file Rectangle - PrPrintControl.mf_PrintPage()\r\n\r\n  x,y    : (" + copyRect.X.ToString() + "," + copyRect.Y.ToString() + ")\r\n  width  : " + copyRect.Width.ToString() + "\r\n  height : " + copyRect.Height.ToString() + "\r\n");                              
                            }
                        }
                        catch (Exception ex)
                        {
                            // m_printedCount has not yet advanced at this point, so the number in
                            // the message is the zero-based position in the output order, and the
                            // file name is looked up from that same position.
                            throw new Exception(this.m_printedCount.ToString() + " 番目の EMF ファイルの印刷に失敗しました。\r\n"
                                                + "ファイル名：" + this.m_data.EmfFiles[this.m_OutputEmfIndex[this.m_printedCount]].path + "\r\n"
                                                + ex.Message);      //ERRORを投げないとProcess処理が戻ってしまう
                        }
                        #endregion 印刷

                        // The slot and the overall position advance together, so for each sheet,
                        // m_printedCount grows by the number of slots consumed.
                        draw_i++;

                        this.m_printedCount++;

                    }
                    //--<< ページ間に線を引く
                    try
                    {
                        m_outlog.OutLog("d draw border line - PrPrintControl.mf_PrintPage()");

                        // Divider lines are requested for the number of slots actually used on
                        // this sheet, so a short last sheet can get fewer dividers.
                        List<PrLinePoint> drawLine = this.m_proc.GetBorderLines(draw_i);
                        Pen linePen = null;
                        // In monochrome, the border colour goes through mf_ConvertMonotoneColor,
                        // so dividers print grey whatever the device's colour handling.
                        if (!this.m_data.UserPrinterSetting.ColorFlag)
                        {
                            linePen = new Pen(this.mf_ConvertMonotoneColor(this.m_data.BorderLineColor), 1.0f);
                        }
                        else
                        {
                            linePen = new Pen(this.m_data.BorderLineColor, 1.0f);
                        }
                        foreach (PrLinePoint linePt in drawLine)
                        {
                            // A segment whose two ends share an X or a Y value is drawn as a
                            // straight line. Any other pair of points is drawn as the rectangle
                            // they span. For example, (10,10) to (50,30) gives a rectangle 40 wide
                            // and 20 high.
                            if (linePt.startPoint.X == linePt.endPoint.X || linePt.startPoint.Y == linePt.endPoint.Y)
                            {
                                e.Graphics.DrawLine(linePen, linePt.startPoint, linePt.endPoint);
                            }
                            else
                            {
                                e.Graphics.DrawRectangle(linePen, linePt.startPoint.X,
                                                            linePt.startPoint.Y,
                                                            linePt.endPoint.X - linePt.startPoint.X,
                                                            linePt.endPoint.Y - linePt.startPoint.Y);
                            }
                        }
                        // The pen is disposed once all dividers for this sheet are drawn.
                        linePen.Dispose();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("区切り線の印刷ができませんでした。\r\n" + ex.Message);
                    }
                    //-->>
                    #endregion 通常印刷
                }
                #endregion PassThroughMode印刷(放送局対応)
                ////--ページの印刷指示終了チェック
                if (this.m_printedCount >= this.m_OutputEmfIndex.Length)
                {
                    // Completion is decided from the slots consumed, not from the sheet count.
                    // With 5 slots and LayoutCount 2, the third sheet ends with m_printedCount at
                    // 5, so no more pages are requested.
                    m_outlog.OutLog("d next page = none - PrPrintControl.mf_PrintPage()");
                    e.HasMorePages = false;
                }
                else
                {
                    m_outlog.OutLog("d next page = exist - PrPrintControl.mf_PrintPage()");
                    e.HasMorePages = true;
                }

                // This counts the sheets emitted in this job. It is reset in Print before pd.Print
                // is called.
                this.m_outputPageCount++;
                m_outlog.OutLog("d finished PrPrintControl.mf_PrintPage()");
            }
            catch (Exception ex)
            {
                // No exception leaves the PrintPage handler. The text is appended to m_message, so
                // repeated failures across calls would accumulate.
                string strEr = "印刷処理中に致命的なエラーが発生しました。\r\n" + ex.Message;
                m_message += strEr;
                m_outlog.OutLog("e " + strEr);
                this.m_ret = PrintResultCode.Error_PrintPageFailed;
                // Setting HasMorePages to false makes PrintDocument end the job after this sheet,
                // and Print then returns Error_PrintPageFailed.
                e.HasMorePages = false;
            }
        }


        /// <summary>
        /// 印刷ページ設定処理（印刷ページに及ぼす前に行われる）
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">印刷ページ設定イベントデータ</param>
        private void mf_QueryPageSettings(Object sender, QueryPageSettingsEventArgs e)
        {
            // The handler only writes a log line; page settings stay as PrintDocument supplies
            // them. Any exception is logged as a warning and printing continues.
            try
            {
                // PRD_0030
                m_outlog.OutLog("d finished PrPrintControl.mf_QueryPageSettings()");
            }
            catch (Exception ex)
            {
                string strEr = "印刷ページ設定イベント処理中にエラーを検出しました。\r\n処理は継続します。\r\n" + ex.Message;
                m_outlog.OutLog("w " + strEr);
            }
        }

        /// <summary>
        /// カラーから指定のモノトーンカラーへ変換。
        /// </summary>
        /// <param name="_org">変換したい色</param>
        /// <returns>目的のモノトーンカラー</returns>
        private Color mf_ConvertMonotoneColor(Color _org)
        {
            // This takes the plain average of R, G and B. For example, (255, 0, 0) gives 85, so
            // the result is (85, 85, 85). Color.FromArgb with three values sets alpha to 255, so
            // the source alpha is dropped.
            int intGray = (_org.R + _org.G + _org.B) / 3;
            return Color.FromArgb(intGray, intGray, intGray);
        }

        /// <summary>
        /// 両面印刷処理が必要かを返す
        /// </summary>
        /// <returns>両面印刷が必要な場合 true</returns>
        private bool mf_IsDuplexMode()
        {
            // Duplex is never turned on unless the job asks for it.
            if (this.m_data.DuplexFlag == false)
            {
                return false;
            }
            if (!this.m_data.BookletMode)
            {
                int intPrintCount = PrPrintDataProc.GetPrintEmfCount(this.m_data.EmfFiles);
                // Outside booklet mode, a job whose printable pages all fit on one sheet face is
                // printed single-sided. For example, 2 pages with LayoutCount 2 gives false.
                if (intPrintCount <= this.m_data.LayoutCount)
                {
                    return false;
                }
            }
            // Booklet mode uses duplex whenever DuplexFlag is set, regardless of page count.
            return true;
        }

        /// <summary>
        /// プリンタの既定の両面反転方向を取得します
        /// </summary>
        /// <param name="_strPrinterName">プリンター名</param>
        /// <param name="_bolVLong">縦・長辺の既定値</param>
        /// <param name="_bolVShort">縦・短辺の既定値</param>
        /// <param name="_bolHLong">横・長辺の既定値</param>
        /// <param name="_bolHShort">横・短辺の既定値</param>
        private void mf_GetDefaultReverseMode(string _strPrinterName, ref bool _bolVLong, ref bool _bolVShort, ref bool _bolHLong, ref bool _bolHShort)
        {
            //--<< とりあえずflag初期化
            _bolVLong = false;
            // The flags are set to fixed values without querying the named printer, so every
            // printer gets VLong=false, VShort=true, HLong=false and HShort=true. These values
            // feed the Vertical/Horizontal choices in Print.
            _bolVShort = true;
            _bolHLong = false;
            _bolHShort = true;
            //-->> とりあえずflag初期化
        }




        /// <summary>
        /// Win32API PrinterInfo2構造体情報を取得します
        /// </summary>
        /// <param name="_printerName">プリンタ名</param>
        /// <returns>PRINTER_INFO_2</returns>
        private static PRINTER_INFO_2 mf_GetPrinterInfo(string _printerName)
        {
            try
            {
                IntPtr Handle;
                // If opening fails, the Win32 error code becomes a Win32Exception. Because the
                // inner try has not been entered yet, ClosePrinter is not called on a handle that
                // was never opened.
                if (OpenPrinter(_printerName, out Handle, IntPtr.Zero) == false)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                IntPtr infoPtr = IntPtr.Zero;
                try
                {
                    int intNeeded = 0;
                    // This first call passes no buffer and a size of 0, only to learn the required
                    // byte count through intNeeded. A size of 0 or less is treated as failure.
                    GetPrinter(Handle, 2, IntPtr.Zero, 0, out intNeeded);
                    if (intNeeded <= 0)
                    {
                        throw new Exception("失敗しました。");
                    }
                    // The buffer is larger than the struct itself, because GetPrinter writes the
                    // strings the struct points to into the same block.
                    infoPtr = Marshal.AllocHGlobal(intNeeded);
                    //Get the Printer Control Block (PRINTER_INFO_2 struct) for this printer.
                    int intRetVal = 0;
                    // The second call fills the buffer. A false return is turned into a
                    // Win32Exception that carries the last error code.
                    if (GetPrinter(Handle, 2, infoPtr, intNeeded, out intRetVal) == false)
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    // The fields are marshalled into a managed PRINTER_INFO_2, and the string
                    // fields become managed strings, before the finally block frees the buffer.
                    return (PRINTER_INFO_2)Marshal.PtrToStructure(infoPtr, typeof(PRINTER_INFO_2));
                }
                finally
                {
                    // The handle is closed and the buffer freed on every exit from the inner try.
                    // FreeHGlobal does nothing when infoPtr is still IntPtr.Zero because the size
                    // query failed.
                    ClosePrinter(Handle);
                    Marshal.FreeHGlobal(infoPtr);
                }
            }
            catch (Exception e)
            {
                // Every failure is logged and rethrown with the printer name added, so callers see
                // one exception type whatever the cause.
                string strEr = "プリンター[" + _printerName + "] の情報を Win32API から取得できませんでした。\r\n" + e.Message;
                PrCommon.EventLog_OutputLogMessage("e" + strEr);	// PRD_0030
                throw new Exception(strEr);
            }
        }
        #endregion
    }

}
