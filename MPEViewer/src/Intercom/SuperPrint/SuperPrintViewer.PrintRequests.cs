/*
 * Runs a background loop that takes command lines queued from a pipe, turns each into a print
 * request or setting change for the viewer window, and then shows, hands off or finalizes the
 * viewer. Each pass waits on a shared semaphore and takes the oldest entry from the shared list
 * under a lock. It then holds m_semPrintControlDataSync while it parses switches. Every queue,
 * control and window change is pushed to the UI thread through Dispatcher.Invoke. The loop ends
 * only on a lone "PIPEEND" argument or a "/M Stop" request. WakeupViewer shows the window and
 * makes the first preview selection; the preset, conversion, initialization and settings-loading
 * methods below support the combo boxes and the settings this loop fills.
 */
#pragma warning disable 1591


using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Interop;


namespace Intercom.SuperPrint {
    /// <summary>
    /// SuperPrintViewer
    /// </summary>
    public partial class SuperPrintViewer : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #region メソッド(private)
        /// <summary>
        /// パイプから受信したコマンドラインを処理。
        /// </summary>
        private void ReceivePrintData(){
            // Each pass handles at most one queued command line. Errors in a pass are logged and
            // shown, and the loop goes on to the next entry, so only the two break statements
            // below end this method.
            while (true) {
                #region パイプからコマンドラインを取得
                string[] _strArgs = null;
                Exception _errInvoke = null;
                try {
                    // The list may still be empty after the wake-up. In that case _strArgs stays
                    // null and is carried into the parsing below, where any resulting exception
                    // lands in the catch blocks of this pass.
                    SuperPrintViewerCommon.QueuingEventSemaphore.WaitOne();
                    // The list is locked because other threads add to it. Index 0 is the oldest
                    // entry, so requests are handled in arrival order.
                    lock (SuperPrintViewerCommon.ReceivedCommandLines) {
                        if (SuperPrintViewerCommon.ReceivedCommandLines.Count != 0) {
                            _strArgs = SuperPrintViewerCommon.ReceivedCommandLines[0];
                            SuperPrintViewerCommon.ReceivedCommandLines.RemoveAt(0);
                        }
                    }
                } catch (System.Exception exFetch) {
                    // A failed fetch is only logged; continue skips this pass, so nothing below
                    // runs with a half-read entry.
                    SuperPrintViewerCommon.OutEventLogMessage("e コマンドライン メッセージの取り出しに失敗しました。\r\n" + exFetch.Message);
                    continue;
                }
                #endregion
                // Records whether this pass holds m_semPrintControlDataSync, so the finally block
                // releases it at most once. The Stop branch releases it itself and clears this
                // flag for that reason.
                bool _bolSemaphoreFlag = false;
                try {
                    _bolSemaphoreFlag = false;
                    SuperPrintViewerCommon.OutEventLogMessage("d コマンドラインメッセージを検出しました。");

                    #region Pipe End メッセージの処理
                    // The end marker must be the only argument: {"PIPEEND"} ends the loop, but
                    // {"PIPEEND", "/X"} is treated as an ordinary request.
                    if (_strArgs != null && _strArgs.Length == 1 && _strArgs[0] == "PIPEEND") {
                        // The folders are deleted before the loop exits, because nothing in this
                        // method runs after the break.
                        DeleteEmfFolders();                         // カレントディレクトリ下の EMF フォルダを全て削除する
                        try {
                            SuperPrintViewerCommon.OutEventLogMessage(
                                "d [DEBUG] プロセスまたはセッションの終了により全ての EMF フォルダを削除しました。");
                        } catch {
                        }
                        // The break leaves the while loop and ends the method. The semaphore was
                        // never taken on this path, so there is nothing to release.
                        break;
                    }
                    #endregion
                    #region さまざまなメッセージの処理 
                    try {

                        // The semaphore is taken before any switch is parsed, so parsing and the
                        // UI updates below run as one unit against other holders of it. The
                        // finally block releases it when the flag is set.
                        m_semPrintControlDataSync.WaitOne();
                        _bolSemaphoreFlag = true;

                        PrCommon.OutputDebugStackTrace("パラメータ解析開始");
                        // This local is set inside the dispatcher lambdas, which capture it. When
                        // it is true, the rest of this pass is skipped and the loop goes to the
                        // next entry. The finally blocks still run on the way out.
                        bool _bolContinue = false;

                        // A non-empty "/E" value carries an error text from the driver side. That
                        // request is only reported; no print handling is done for it.
                        string _strRet = SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/E");
                        if (_strRet != null && _strRet != "") {
                            string _strMsg = "印刷エラーが発生しました。\r\nプリンター ドライバーが正常に EMF ファイルを出力できていません。\r\n" + _strRet;
                            SuperPrintViewerCommon.OutEventLogMessage("e " + _strMsg);
                            // 印刷に失敗したことをダイアログを出してお知らせする。
                            this.Dispatcher.Invoke((Action)(() => {
                                try {
                                    System.Windows.MessageBox.Show(this,
                                                _strMsg,
                                                "Print Expert - 印刷エラー",
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                                } catch {
                                }
                            }));
                        } else {
                            string _strEmfFolderPath = null;        // X3 フォルダのパス
                            string strEMFFile = null;
                                    string strFinalize = null;
                                    int _intCnt = 0;                // 印刷アイテムの個数
                                    string _PrinterName = "";
                                    int _Predefined = 0;
                                    int _UseInkSaver = 0;
                                    int _InkLevel = 0;
                                    int _SavingMethod = 0;
                                    int _intMono = 0;
                                    int _intDuplex = 0;
                                    int _intNup = 1;

                            // All switch values are read first. Later steps call
                            // AnalyzeCommandLine again to tell an absent switch (null) from one
                            // that is present, because these typed values alone cannot show that.
                            strEMFFile = GetCommandLineString(_strArgs, "/P");
                                    _strEmfFolderPath = GetCommandLineString(_strArgs, "/F");
                                    GetCommandLineString(_strArgs, "/D");
                                    strFinalize = GetCommandLineString(_strArgs, "/Z");
                                    _intCnt = GetCommandLineInt(_strArgs, "/C");
                                    _PrinterName = GetCommandLineString(_strArgs, "/PRNAME");
                                    _Predefined = GetCommandLineInt(_strArgs, "/PDEF");
                                    _UseInkSaver = GetCommandLineInt(_strArgs, "/SVON");
                                    _InkLevel = GetCommandLineInt(_strArgs, "/INKLV");
                                    _SavingMethod = GetCommandLineInt(_strArgs, "/SVMT");
                                    _intMono = GetCommandLineInt(_strArgs, "/MONO");
                                    _intDuplex = GetCommandLineInt(_strArgs, "/DUPLEX");
                                    _intNup = GetCommandLineInt(_strArgs, "/NUP");

                            #region Stop 要求
                            // On Stop, m_bolStopProcess is set and the semaphore is released at
                            // once, with the flag cleared so the finally block does not release it
                            // again. The window is then closed on the UI thread, and the break
                            // ends the receive loop after the finally blocks run.
                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/M") == "Stop") {
                                m_bolStopProcess = true;
                                m_semPrintControlDataSync.Release();
                                _bolSemaphoreFlag = false;
                                this.Dispatcher.Invoke((Action)(() => {
                                    try {
                                        this.Close();
                                    } catch {
                                    }
                                }));
                                break;
                            }
                                    #endregion

                                    #region ステータス情報の取得
                                    // On Startup, the App pipe mutex is released, closed and
                                    // cleared on the UI thread. Only when the release succeeds is
                                    // _bolContinue set, so the rest of this pass is skipped. If
                                    // the mutex is null or the release throws, the request falls
                                    // through to normal handling.
                                    if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/M") == "Startup") {
                                        // ステータス情報の取得
                                        this.Dispatcher.Invoke((Action)(() => {
                                    if (App.m_mtxPipe != null) {
                                        try {
                                            App.m_mtxPipe.ReleaseMutex();
                                            App.m_mtxPipe.Close();
                                            _bolContinue = true;
                                        }
                                        catch {
                                        }
                                        App.m_mtxPipe = null;
                                    }
                                }));
                                        // Because this continue is inside the try with a finally,
                                        // Topmost is still reset and the semaphore is still
                                        // released before the next pass.
                                        if (_bolContinue) continue;
                                    }
                                    #endregion
                                    // The PrintStart mode is noted here and acted on after the
                                    // queue changes, where it triggers a printer reload on the UI
                                    // thread.
                                    bool _bolPrintStart = (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/M") == "PrintStart");

                            #region 受信したコマンドラインを調べて一つの印刷要求を分析する
                            // All arguments are joined with CRLF into one debug message. Any
                            // failure here, for example from a null argument array, is ignored so
                            // that logging cannot stop the request.
                            try {
                                string strAllArg = "";
                                foreach (string strArgs in _strArgs) {
                                    strAllArg += strArgs + "\r\n";
                                }
                                PrCommon.OutputDebugStackTrace("パイプ解析開始\r\n" + strAllArg);
                            } catch { }
                            // These three flags are written inside the UI lambda and read after
                            // Invoke returns. Dispatcher.Invoke is synchronous, so the values are
                            // set by the time they are read.
                            bool _bolNeedSelect = false;                        // プレビューの初期選択処理が必要であれば true
                                        bool _bolShowPrintMsgBox = false;
                                        bool _bolLoadedPrinters = false;
                            // Every queue, combo and settings change runs on the UI thread. An
                            // exception inside is stored in _errInvoke and rethrown on this thread
                            // after Invoke, so it reaches the inner catch of this pass.
                            this.Dispatcher.Invoke((Action)(() => {
                                try {
                                    // Each request block below overwrites this index, so the last
                                    // block that runs decides. For example, an accepted /P page
                                    // followed by a /C finalize whose ID was already processed
                                    // leaves -1, and the pass is skipped.
                                    int _intQueueIndex = 0;                     // 受け付けた印刷要求のインデックス。リジェクト時は -1
                                    try {
                                        #region X3 フォルダ単位の印刷要求
                                        // A "/P" value names one EMF page file, and that page is
                                        // queued as a single item.
                                        if (!IsEmpty(strEMFFile)) {
                                                // The 300-second timeout for the wait dialog is set
                                                // by every request type that is present, so it
                                                // applies to any request that carries queue data.
                                                m_WaitDlgtimeoutSec = 300;// コマンドラインが存在した時は強制終了のタイムアウトを設定する
                                            #region タイムアウトされていたときはリジェクト
                                            // The directory of the page file is the ID that is
                                            // checked against already processed requests.
                                            string dirName = System.IO.Path.GetDirectoryName(strEMFFile);
                                                // The comparison ignores case. Only the page file
                                                // named 000000.emf causes the embedded data to be
                                                // read.
                                                if (string.Compare(System.IO.Path.GetFileName(strEMFFile), "000000.emf", true) == 0) {
                                                    GetEmbeddedData(strEMFFile);
                                                }
                                            // An ID already recorded as processed, for example by
                                            // WakeupViewer when a queue head finalizes, is
                                            // rejected, so a late duplicate page of a finished job
                                            // is not queued again.
                                            if (m_TimeoutBL.IsProcessedID(dirName)) {
                                                    _intQueueIndex = -1;                  // 2 重に来た時は完全にリジェクトさせる
                                            } else {
                                                    _intQueueIndex = OnAddPageItem(strEMFFile);        // ワンページづつ印刷ジョブを受付する
                                            }
                                            #endregion
                                        }
                                        #endregion
                                        #region SPC Print 単位の印刷要求
                                        // A "/F" value names a whole folder, and the folder path
                                        // itself is the ID. An accepted folder is marked DataDir
                                        // and added under its own lock to the folders that are
                                        // deleted later.
                                        if (!IsEmpty(_strEmfFolderPath)) {
                                                m_WaitDlgtimeoutSec = 300;// コマンドラインが存在した時は強制終了のタイムアウトを設定する
                                            #region タイムアウトされていたときはリジェクト
                                            if (m_TimeoutBL.IsProcessedID(_strEmfFolderPath)) {
                                                    _intQueueIndex = -1;                  // 2 重に来た時は完全にリジェクトさせる
                                            } else {
                                                _intQueueIndex = OnAddDirectoryItem(_strEmfFolderPath);
                                                m_astrCmdQueue[_intQueueIndex].DataDir = true;
                                                lock (m_lstDelEmfFolders) {
                                                    m_lstDelEmfFolders.Add(_strEmfFolderPath);
                                                }
                                            }
                                            #endregion
                                        }
                                        #endregion
                                        #region セッション数（終了要求）
                                        // A non-zero "/C" count is a finalize request that gives
                                        // the page total for the ID in "/Z". A duplicate of a
                                        // processed ID is rejected like the other request types.
                                        if (_intCnt != 0) {
                                                m_WaitDlgtimeoutSec = 300;// コマンドラインが存在した時は強制終了のタイムアウトを設定する
                                            #region タイムアウトされていたときはリジェクト
                                            if (m_TimeoutBL.IsProcessedID(strFinalize)) {
                                                    _intQueueIndex = -1;                  // 2 重に来た時は完全にリジェクトさせる
                                            } else {
                                                OnSetPageNum(_intCnt, strFinalize);
                                            }
                                            #endregion
                                        }
                                        #endregion
                                            #region プリンター名
                                            // An absent "/PRNAME" clears the stored name. A
                                            // present one is stored and applied through
                                            // SetPrinterName. Because it is passed by ref,
                                            // _PrinterName may be changed by that call.
                                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/PRNAME") == null) {
                                                m_strPrinterNameFromIS = null;
                                            }
                                            else {
                                                m_strPrinterNameFromIS = _PrinterName;
                                                SetPrinterName(ref _PrinterName, false);
                                            }
                                            #endregion

                                            #region プリセット
                                            // -1 stands for "no preset", both when the switch is
                                            // absent and when it is present with the value -1. The
                                            // combo items are loaded on first use, before the
                                            // index is selected, since selecting against a null
                                            // ItemsSource would find no items.
                                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/PDEF") == null) {
                                                m_intPredefined = -1;
                                            }
                                            else {
                                                m_intPredefined = _Predefined;
                                                if (m_intPredefined != -1) {
                                                    //プリセットを読み込む
                                                    if (cmbPredefined.ItemsSource == null) {
                                                        LoadPredefined();
                                                    }
                                                    cmbPredefined.SelectedIndex = m_intPredefined;
                                                }
                                            }
                                            #endregion

                                            #region インク削減
                                            // Any non-zero value enables ink saving, for example 2
                                            // gives true and 0 gives false. An explicit -1 is
                                            // stored but leaves SaveEnabled as it was.
                                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/SVON") == null) {
                                                m_intUseInkSaverFromIS = -1;
                                            }
                                            else
                                            {
                                                m_intUseInkSaverFromIS = _UseInkSaver;
                                                if(m_intUseInkSaverFromIS != -1)
                                                {
                                                    SaveEnabled = m_intUseInkSaverFromIS == 0 ? false:true;
                                                }
                                            }

                                            #endregion

                                            #region インク削減レベル
                                            // The level is copied unchanged into SaveRate unless
                                            // it is -1. No range check is made here.
                                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/INKLV") == null) {
                                                m_intInkLevelFromIS = -1;
                                            }
                                            else
                                            {
                                                m_intInkLevelFromIS = _InkLevel;
                                                if (m_intInkLevelFromIS != -1)
                                                {
                                                    SaveRate = m_intInkLevelFromIS;
                                                }
                                            }
                                            #endregion

                                            #region 削減方式
                                            // The raw number is cast to SavingMethodTypeRaw and
                                            // converted to SavingMethodType. The result is used
                                            // directly as the combo index, so the combo's item
                                            // order must match that enum's order.
                                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/SVMT") == null) {
                                                m_intSavingMethodFromIS = -1;
                                            }
                                            else
                                            {
                                                m_intSavingMethodFromIS = _SavingMethod;
                                                if (m_intSavingMethodFromIS != -1)
                                                {
                                                    PrIS3Library.SavingMethodType Type = PrIS3Library.SavingMethodType.Auto;
                                                    PrIS3Library.SavingMethodTypeRaw TypeRaw = (PrIS3Library.SavingMethodTypeRaw)m_intSavingMethodFromIS;
                                                    Type = PrIS3Library.ConvertSavingMethodFromRaw(TypeRaw);
                                                    cmbSavingMethod.SelectedIndex = (int)Type;
                                                }
                                            }

                                            #endregion

                                            #region モノクロ印刷
                                            // Monochrome is only stored here, with -1 when the
                                            // switch is absent. It takes effect through
                                            // LoadForceSetting below.
                                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/MONO") == null)
                                            {
                                                m_intMonoFromIS = -1;
                                            }
                                            else
                                            {
                                                m_intMonoFromIS = _intMono;
                                            }
                                            #endregion

                                            #region 両面印刷
                                            // Duplex is handled like monochrome: it is stored with
                                            // -1 when absent and applied later through
                                            // LoadForceSetting.
                                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/DUPLEX") == null)
                                            {
                                                m_intDuplexFromIS = -1;
                                            }
                                            else
                                            {
                                                m_intDuplexFromIS = _intDuplex;
                                            }
                                            #endregion

                                            #region 面付け数
                                            //ブックレット印刷
                                            if (_intNup == 0)
                                            {
                                                m_intNupFromIS = 1;
                                            }
                                            // An N-up count of 0 is stored as 1. So "/NUP 0" gives
                                            // 1, "/NUP 4" gives 4, and an absent switch gives -1.
                                            if (SuperPrintViewerCommon.AnalyzeCommandLine(_strArgs, "/NUP") == null)
                                            {
                                                m_intNupFromIS = -1;
                                            }
                                            else
                                            {
                                                if(_intNup == 0)
                                                {
                                                    _intNup = 1;
                                                }
                                                m_intNupFromIS = _intNup;
                                            }
                                            #endregion

                                            #region インク削減からのパラメータを反映
                                            // The stored monochrome, duplex and N-up values, with
                                            // -1 for absent, are forwarded together only when
                                            // ink-saver parameters have been received.
                                            if (InkSaverParameterReceived )
                                            {
                                                LoadForceSetting(m_intMonoFromIS, m_intDuplexFromIS, m_intNupFromIS);
                                            }
                                            #endregion
                                            // A rejected request skips the viewer wake-up and
                                            // finalization below for this pass.
                                            if (_intQueueIndex == -1) {
                                                _bolContinue = true;
                                            }
                                        }
                                        finally {
                                            // The pipe mutex is released and closed on every exit
                                            // from the block above, including exceptions. The
                                            // field is cleared so later passes do not release it
                                            // again.
                                            if (App.m_mtxPipe != null) {
                                                try {
                                                    App.m_mtxPipe.ReleaseMutex();
                                                    App.m_mtxPipe.Close();
                                                }
                                                catch {
                                                }
                                                App.m_mtxPipe = null;
                                            }
                                        }
                                        // On PrintStart, printers are reloaded, and a false result
                                        // skips the rest of the pass. If no printer name was set
                                        // before and the reload set one (for example "" before and
                                        // a name after), a message box flag is passed on to
                                        // pass-through handling.
                                        if (_bolPrintStart) {
                                                    string strBeforePrinterName = m_UserSettings.PrinterName;
                                                    _bolContinue |= !LoadPrinters(true);
                                            _bolLoadedPrinters = true;
                                                    if ((strBeforePrinterName == null || strBeforePrinterName == "") && m_UserSettings.PrinterName != strBeforePrinterName) {
                                                _bolShowPrintMsgBox = true;
                                            }
                                        }

                                        // プレビューの初期選択処理が必要か確認
                                        _bolNeedSelect = this.lstThumbnail.Items.Count == 0 || this.lstThumbnail.SelectedItem == null;
                                } catch (Exception exInternal) {
                                            // The exception is kept instead of thrown here, so
                                            // that it is raised on the receiving thread after
                                            // Invoke returns.
                                            _errInvoke = exInternal;
                                }
                            }));
                            // The exception from the UI thread is rethrown here so the inner catch
                            // logs it and shows it like any other failure of this pass.
                            if (_errInvoke != null) {
                                        throw _errInvoke;
                                    }
                                        // A rejected request, a failed printer load or a skip flag
                                        // set by the UI step ends the pass here, before any viewer
                                        // wake-up.
                                        if (_bolContinue)
                                        {
                                            continue;
                                        }
                                        #region WakeupViewer（パススルーモードを処理する場合）
                                        // In pass-through mode the request is handed to
                                        // OnPassThroughMode instead of the preview. The window
                                        // closes only when that call returns true; a close failure
                                        // is logged and shown.
                                        if (this.IsPassThroughMode()) {
                                bool _bolNeedPrnViewExit = this.OnPassThroughMode(_bolShowPrintMsgBox);
                                if (_bolNeedPrnViewExit) {
                                    this.Dispatcher.Invoke((Action)(() => {
                                        try {
                                            this.Close();
                                        }
                                        catch (Exception exClose) {
                                            string _strClose = "印刷の終了処理中にエラーが発生しました。\r\n" + exClose.Message;
                                                            SuperPrintViewerCommon.OutEventLogMessage("e " + _strClose);
                                                            System.Windows.MessageBox.Show(this,
                                                    _strClose,
                                                     "Print Expert - 印刷",
                                                    MessageBoxButton.OK, MessageBoxImage.Error);
                                        }
                                    }));
                                }
                            } // パススルーモードの処理
                            else {
                                // The data search and initial selection are requested only when no
                                // "/F" folder came with this request, for example for single pages
                                // or finalize requests.
                                bool _bolNeedDataSearch = _strEmfFolderPath == null;
                                this.WakeupViewer(_bolNeedDataSearch, _bolLoadedPrinters); // データを検索して、初期選択処理を行う。
                                        if (_bolNeedDataSearch) {
                                            // The wait dialog thread and its timeout monitor are
                                            // started only when the queue has entries and no
                                            // dialog thread exists yet, so one command burst
                                            // starts them once. The completion flag is reset after
                                            // the dialog thread is started.
                                            if (m_astrCmdQueue.Count > 0 && m_InitWaitDlgThread == null) {
                                                m_InitWaitDlgThread = new System.Threading.Thread(ShowInitialWaitDialog);
                                                m_InitWaitDlgThread.Start();
                                                waitDlgCompleteFlag = false;

                                                m_WaitDlgTimeoutThread = new System.Threading.Thread(MonitorWaitDlgTimeout);
                                                m_WaitDlgTimeoutThread.Start();
                                            }
                                        }
                                        // Once every queue entry has been finalized and removed
                                        // while thumbnails exist, the viewer runs its final step.
                                        if (m_astrCmdQueue.Count == 0 &&
                                            this.lstThumbnail.Items.Count != 0) {
                                            this.ViewerFinalize();      // ビューアーを終了する。
                                }
                            }
                                        #endregion
                            #endregion
                        }
                            // This is reached only when a request was handled without continue,
                            // break or exception.
                            SuperPrintViewerCommon.OutEventLogMessage("d 新しく起動した JPOViewer からコマンドラインを受信しました。");
                        } catch (System.Exception exReceive) {
                            #region catchブロックの処理
                            {
                                // A failure while handling one request closes any progress dialog
                                // and shows the error, and the loop goes on with the next entry.
                                string _strMsg = "印刷要求のメッセージ取得に失敗しました。\r\n" + exReceive.Message;
                                SuperPrintViewerCommon.OutEventLogMessage("e " + _strMsg);
                                this.Dispatcher.Invoke((Action)(() => {
                                    try {
                                        if (m_dlgProgress != null) {
                                                    m_dlgProgress.WindowClose();
                            }
                            }
                                    catch {
                                        // If closing the progress dialog fails, the reference is
                                        // dropped so later code does not try to close it again.
                                        m_dlgProgress = null;
                        }
                                    try {
                            System.Windows.MessageBox.Show(this,
                                        _strMsg,
                                        "Print Expert - 印刷要求のメッセージ取得",
                                        MessageBoxButton.OK, MessageBoxImage.Error);
                                            }
                                    catch {
                                    }
                                }));
                    }
                            #endregion
                        } finally {
                            // The finally block clears Topmost, which WakeupViewer may set, and
                            // releases the semaphore only if this pass still holds it. It runs
                            // after continue and break as well.
                            this.Dispatcher.Invoke((Action)(() => {
                                try {
                                    this.Topmost = false;
                                } catch {
                                }
                            }));
                            try {
                                // The flag is false when the semaphore was never taken or when the
                                // Stop branch already released it.
                                if (_bolSemaphoreFlag) {
                                    m_semPrintControlDataSync.Release();
                                }
                            } catch { }
                        }
                        try {
                            // This debug message is written after every pass that gets this far,
                            // whether it succeeded or was skipped.
                            PrCommon.OutputDebugStackTrace("パイプ解析完了");
                        } catch { }
                    #endregion
                } catch (System.Exception exMessageProcess) {
                    #region 外側のcatchブロックの処理
                    {
                        // This outer catch covers failures outside the inner try, such as in the
                        // first log call or in the PIPEEND handling. After reporting, the loop
                        // keeps running.
                        string _strMsg = "印刷要求の受付準備に失敗しました。\r\n" + exMessageProcess.Message;
                        SuperPrintViewerCommon.OutEventLogMessage("e " + _strMsg);

                        this.Dispatcher.Invoke((Action)(() => {
                            try {
                                if (m_dlgProgress != null) {
                                    m_dlgProgress.WindowClose();
                                }
                            }
                            catch {
                                m_dlgProgress = null;
                            }
                            try {
                            System.Windows.MessageBox.Show(this,
                                 _strMsg,
                                 "Print Expert - 印刷要求の受付準備",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            catch {
                            }
                        }));

                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// ビューアーを表示して、プレビューの初期表示を行う。
        /// </summary>
        private void WakeupViewer(bool _bolNeedWakup, bool _bolLoadedPrinters) {
            // m_bolIsWakingUp is true for the whole call and is reset in the finally block even
            // when the UI action throws. _bolNeedWakup makes the window visible;
            // _bolLoadedPrinters avoids a second printer reload when ReceivePrintData already did
            // one.
            Action _actWakeupByUIthread = null;

            try {
                m_bolIsWakingUp = true;

                #region _actWakeupByUIthread = delegate(){ ～ }
                if (_actWakeupByUIthread == null)
                    _actWakeupByUIthread = delegate() {
                        PrPrintControlData _pntPreview = null;
                        try {
                            // Any progress dialog is closed first. If that fails, the reference is
                            // dropped.
                            if (m_dlgProgress != null) {
                                m_dlgProgress.WindowClose();
                            }
                        }
                        catch {
                            m_dlgProgress = null;
                        }

                        // Visibility is read once, before any change, so the first-show setup
                        // below runs only when the window was hidden when this call began.
                        bool _bolVisible = this.Visibility == System.Windows.Visibility.Visible;
                        try {
                            if (!_bolVisible) {// ビューアー非表示時
                                  // プリンター設定読込（プリンターに依存する項目の設定は EMF 入力後）
                                if (!_bolLoadedPrinters)
                                    this.LoadPrinters(true);        // 印刷開始時はプリンターの更新を行う。

                                // When the window was hidden, the home tab is selected and focus
                                // is set before the window shows, so it reopens in a fixed state.
                                this.tabMenu.SelectedIndex = 0;     // タブの選択をホームタブにする。
                                this.btnApp.Focus();

                                // EMF 入力以前に設定可能な項目の設定を読み込む
                                    LoadConfig();
                            }

                            // ビューワー再表示
                            if (_bolNeedWakup) {
                                if (!_bolVisible) {
                                    // プリンター依存のユーザー設定
                                    LoadAccessLevel();
                                    // The forced settings and preset list are loaded from defaults
                                    // only when no ink-saver parameters came with the request, so
                                    // values received over the pipe are not overwritten.
                                    if (!this.InkSaverParameterReceived)
                                    {
                                        LoadForceSetting();
                                        LoadPredefined();
                                    }

                                    // The saving-method label and combo are shown only for the pro
                                    // version and collapsed otherwise.
                                    lblSavingMethod.Visibility = PrIS3Library.IsProVersion() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                    cmbSavingMethod.Visibility = PrIS3Library.IsProVersion() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                }

                                // 毎回のユーザー設定
                                chkPrintBothSideBooklet.Visibility = this.BookletMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                
                                // ビューアー再表示
                                this.Visibility = System.Windows.Visibility.Visible;
                            }

                            // ビューアーのアクティベーション
                            if (this.WindowState == System.Windows.WindowState.Minimized) {
                                // A minimized window is restored before activation so it can come
                                // to the front.
                                this.WindowState = System.Windows.WindowState.Normal;
                            }

                            // The window is raised and activated only when no initial wait dialog
                            // thread has been started.
                            if (m_InitWaitDlgThread == null) {
                                this.Topmost = true;
                                this.Focus();
                                this.Activate();
                            }


                            // WindowsFormsHost 表示切換中はダブルチェックされないように待つ
                            System.Windows.Forms.Application.DoEvents();

                            // ファイルリストの処理
                            _pntPreview = HandlingFileList();

                            // プレビューの初期表示処理
                            if (m_astrCmdQueue.Count != 0 && m_astrCmdQueue[0].IsOKFinalize()) {
                                    // When the queue head has finished, its ID is recorded as
                                    // processed before removal, so a duplicate request with that
                                    // ID is rejected in ReceivePrintData.
                                    m_TimeoutBL.ProcessedList.Add(m_astrCmdQueue[0].ID);
                                    m_astrCmdQueue.RemoveAt(0);
                            }
                            // The initial preview step runs only once. m_fPreviewFirst is set at
                            // the end of it, and it needs a page returned by HandlingFileList.
                            if (!m_fPreviewFirst &&
                                _pntPreview != null) {
                                this.lstThumbnail.BeforeSelectedIndex = this.lstThumbnail.BeforeSelectedIndex;
                                int _intSelectIndex = this.lstThumbnail.SelectedIndex;
                                // With nothing selected, the first page is selected while
                                // m_bolInitSelectFlag is set. The flag is reset in the finally
                                // block even if selection handlers throw; then the zoom is fitted
                                // and the page is drawn.
                                if (_intSelectIndex == -1) { // 最初のプレビューを表示
                                    m_bolNeedFitPreviewZoom = true;
                                    try {
                                        m_bolInitSelectFlag = true;
                                        this.lstThumbnail.SelectedIndex = 0;                // ページコレクションのインデックスを設定して、受信した最初のページを選択する。
                                    } finally {
                                        m_bolInitSelectFlag = false;
                                    }
                                    FitPreviewZoom();                                       // プレビュー拡大/縮小表示
                                    DrawPreview(_pntPreview);                               // プレビュー描画
                                }
                                else if ((this.lstThumbnail.DataContext as PrThumbnailListItemCollection)[_intSelectIndex].EmfFile.IsPrint) {
                                    // An existing selection is assigned again only when its page
                                    // is marked for printing.
                                    this.lstThumbnail.SelectedIndex = _intSelectIndex;
                                }
                                // WindowsFormsHost 表示切換中はダブルチェックされないように待つ
                                System.Windows.Forms.Application.DoEvents();
                                this.grdPreview.Visibility = System.Windows.Visibility.Visible;
                                m_fPreviewFirst = true;                                     // プレビューの初期処理が１度以上実行されていたら true
                            }
                            else if (this.lstThumbnail.Items.Count == 0) {
                                // With no thumbnails, the zoom is still fitted but the preview
                                // area is collapsed.
                                FitPreviewZoom();                                           // プレビュー拡大/縮小表示
                                this.grdPreview.Visibility = System.Windows.Visibility.Collapsed;   // プレビューは非表示にしておく
                            }
                        }
                        catch (System.Exception exUI) {
                            // The exception chain is walked until an OutOfMemoryException is found
                            // or it ends. For example, a wrapper exception whose InnerException is
                            // OutOfMemoryException is caught on the second step, and the advice
                            // text is added once.
                            string _strMsg = "ビューアーの起動に失敗しました。\r\n" + exUI.Message;
                            Exception _ex = exUI;
                            do {
                                if (_ex as OutOfMemoryException != null) {
                                    _strMsg += "\r\n\r\n以下の対応をしてください。\r\n　・不要なプログラムを終了させる。\r\n　・システム設定のプレビュー解像度を「低解像度」に変更する。";
                                    break;
                                }
                                _ex = _ex.InnerException;
                            } while (_ex != null);
                            SuperPrintViewerCommon.OutEventLogMessage("e " + _strMsg);

                            System.Windows.MessageBox.Show(this,
                                                            _strMsg,
                                                            "Print Expert - 起動",
                                                            MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        // The status bar and page move info are updated even after a startup
                        // error, so the counts match the current list.
                        this.UpdatePageMoveInfo();
                        this.SetStatusBarEnabledPrintCount();
                        this.SetStatusBarPrintPaperCount();

                    };
                #endregion

                // If Application.Current is null or the call is on another thread, the delegate
                // goes through the window's Dispatcher.
                if (System.Windows.Application.Current != null &&
                    System.Windows.Application.Current.CheckAccess()) {
                    _actWakeupByUIthread();
                }
                else {
                    this.Dispatcher.Invoke(_actWakeupByUIthread);
                }
            } finally {
                // The flag is reset even when Invoke throws. The exception then reaches
                // ReceivePrintData's inner catch.
                m_bolIsWakingUp = false;
            }
            PrCommon.OutputDebugStackTrace("プレビュー表示完了");
        }

        /// <summary>
        /// Load Predefined 
        /// </summary>
        private void LoadPredefined()
        {
            // The preset elements are read from the file named by the embedded string. The list
            // call also reports, through bServeInkprint, which index is selected first.
            String strFileName = PrIS3Library.GetEmbededString(PrIS3Library.EMBEDEDSTRING.PRINTAPP);
            bool bServeInkprint = false;
            IEnumerable<System.Xml.Linq.XElement> elements = PrIS3Library.GetPredefinedList(strFileName, out bServeInkprint);

            // Each element becomes an item with the element as Item and its Name attribute as
            // Name, and every element needs a Name attribute. SelectedValue is then the XElement
            // itself, which PredefinedChanged reads.
            cmbPredefined.ItemsSource = elements.Select(X => new { Item = X, Name = X.Attribute("Name").Value.ToString() });
            cmbPredefined.DisplayMemberPath = "Name";
            cmbPredefined.SelectedValuePath = "Item";
            // Index 1 is selected when bServeInkprint is true, and index 0 otherwise.
            cmbPredefined.SelectedIndex = (bServeInkprint ? 1 : 0);
        }

        /// <summary>
        /// 処理を実行して、例外は無視する。
        /// </summary>
        private static void IgnoreError(Action inAction) {
            // Every exception from the action is swallowed, so callers rely on values set before
            // the call as defaults.
            try {
                inAction();
            } catch {
            }
        }

        /// <summary>
        /// 値を int に変換する。変換できない時は既定値を返す。
        /// </summary>
        private static int ToIntDef(object value, int inDef) {
            // Examples: "12" gives 12, "abc" gives inDef, and null gives inDef because ToString
            // throws inside IgnoreError before result changes. TryParse writes 0 on failure, so
            // the reset to inDef is needed.
            int result = inDef;
            IgnoreError(() => {
                if (!int.TryParse(value.ToString(), out result)) {
                    result = inDef;
                }
            });
            return result;
        }

        /// <summary>
        /// 値を bool に変換する。変換できない時は既定値を返す。
        /// </summary>
        private static bool ToBoolDef(object value, bool inDef) {
            // bool.TryParse accepts only "true" or "false" in any case, with surrounding spaces
            // allowed. So "1" or "yes" gives inDef, and a null value gives inDef through the
            // swallowed exception.
            bool result = inDef;
            IgnoreError(() => {
                if (!bool.TryParse(value.ToString(), out result)) {
                    result = inDef;
                }
            });
            return result;
        }

        /// <summary>
        /// 値を文字列に変換する。変換できない時は既定値を返す。
        /// </summary>
        private static string ToStrDef(object value, string inDef) {
            // Any non-null value gives its ToString result. Null leaves inDef, because the
            // exception is swallowed before result is assigned.
            string result = inDef;
            IgnoreError(() => {
                result = value.ToString();
            });
            return result;
        }

        /// <summary>
        /// 属性値を bool に変換する。属性が無い時は既定値を返す。
        /// </summary>
        private static bool ToBoolDef(System.Xml.Linq.XAttribute value, bool inDef) {
            // A missing attribute gives inDef. Otherwise its text goes through the object
            // overload, so "abc" for a bool also gives inDef.
            bool result = inDef;
            if (value != null) {
                result = ToBoolDef((object)value.Value, inDef);
            }
            return result;
        }

        /// <summary>
        /// 属性値を int に変換する。属性が無い時は既定値を返す。
        /// </summary>
        private static int ToIntDef(System.Xml.Linq.XAttribute value, int inDef) {
            // A missing attribute gives inDef, and a present one is parsed by the object overload.
            // For example, InkLevel="40" gives 40, and a missing one gives the caller's default.
            int result = inDef;
            if (value != null) {
                result = ToIntDef((object)value.Value, inDef);
            }
            return result;
        }

        /// <summary>
        /// 属性値を文字列に変換する。属性が無い時は既定値を返す。
        /// </summary>
        private static string ToStrDef(System.Xml.Linq.XAttribute value, string inDef) {
            // A missing attribute gives inDef, and a present attribute gives its text, even when
            // that text is empty.
            string result = inDef;
            if (value != null) {
                result = ToStrDef((object)value.Value, inDef);
            }
            return result;
        }

        /// <summary>
        /// プリセットの削減方式 ID を削減方式に変換する。
        /// </summary>
        protected static PrIS3Library.SavingMethodType IDToSavingMethod(string value) {
            // The match is case-sensitive, so "inkjet" or "Inkjetphoto" give Auto.
            PrIS3Library.SavingMethodType type = PrIS3Library.SavingMethodType.Auto;
            // Unknown or empty IDs map to Auto.
            switch (value) {
            case "Laser":
                type = PrIS3Library.SavingMethodType.Laser;
                break;
            case "Inkjet":
                type = PrIS3Library.SavingMethodType.InkJet;
                break;
            case "InkjetPhoto":
                type = PrIS3Library.SavingMethodType.InkJetPhoto;
                break;
            }
            return type;
        }

        /// <summary>
        /// 選択されたプリセットをインク節約の設定に反映する。
        /// </summary>
        private void PredefinedChanged() {
            // SelectedValue is the XElement itself because LoadPredefined set SelectedValuePath to
            // Item. With no selection or items of another kind, nothing changes.
            System.Xml.Linq.XElement element = cmbPredefined.SelectedValue as System.Xml.Linq.XElement;
            if (element != null) {
                // Index 0 means "use the printer's own settings". Rate, enable flag, method and
                // monochrome mode are read for the current user printer.
                if (cmbPredefined.SelectedIndex == 0) {
                    // プリンターの設定を使う
                    SaveRate = PrIS3Library.GetEconomizeRate(m_UserSettings.PrinterName);
                    SaveEnabled = PrIS3Library.GetInkSaverEnabled(m_UserSettings.PrinterName);
                    SavingMethod = PrIS3Library.GetSavingMethod(m_UserSettings.PrinterName);
                    if (PrIS3Library.GetMonochromeMode(m_UserSettings.PrinterName)) {
                        rboMonochromePrint.IsChecked = true;
                        return;
                    }
                    rboColorPrint.IsChecked = true;
                    return;
                }
                // Other presets use their attributes, with defaults where an attribute is missing
                // or unparsable. For example, a preset with only Name gives rate 25, ink saving
                // on, method Auto and color printing.
                SaveRate = ToIntDef(element.Attribute("InkLevel"), 25);
                SaveEnabled = ToBoolDef(element.Attribute("UseInkSaver"), true);
                SavingMethod = (int)IDToSavingMethod(ToStrDef(element.Attribute("SavingMethod"), ""));
                if (ToBoolDef(element.Attribute("ForceMonochrome"), false)) {
                    rboMonochromePrint.IsChecked = true;
                    return;
                }
                rboColorPrint.IsChecked = true;
            }
        }

        /// <summary>
        /// ビューアーの初期化。
        /// </summary>
        private void InitWindow() {
            // Each resource is cast with as, so a missing or differently typed resource leaves its
            // field null.
            m_colPrinters = this.FindResource("bindPrinterCollection") as PrPrinterListItemCollection;
            m_colSizes = this.FindResource("bindSizeListCollection") as PrSizeListItemCollection;
            m_SaveRateObj = this.FindResource("bindSaveRate") as PrNumericUpDownData;
            m_intSelectedPaperSizeIndex = this.FindResource("bindSelectedPaperSizeIndex") as PrIntData;
            m_UserSettings = this.FindResource("bindUserSettings") as PrUserSettingsObject;
            m_UPSettings = this.FindResource("bindUPSettings") as PrUserPrinterSettingsObject;
            m_PrinterSettings = this.FindResource("bindPrinterSettings") as PrPrinterSettingsObject;

            // シリアライザ
            try {
                // Each serializer is created in its own try, so one failure only logs a warning
                // and leaves that parser unassigned while the others are still created.
                m_speUserSettings = new PrSettingsParserEx(new System.Xml.Serialization.XmlSerializer(typeof(PrUserSettings)));
            } catch (Exception exUS) {
                SuperPrintViewerCommon.OutEventLogMessage("w PrUserSettings クラスのシリアライザを生成できませんでした。\r\n" + exUS.Message);
            }
            try {
                m_speUserPrinterSettings = new PrSettingsParserEx(new System.Xml.Serialization.XmlSerializer(typeof(PrUserPrinterSettings)));
            } catch (Exception exUPS) {
                SuperPrintViewerCommon.OutEventLogMessage("w PrUserPrinterSettings クラスのシリアライザを生成できませんでした。\r\n" + exUPS.Message);
            }
            try {
                m_speSpu = new PrSettingsParserEx(new System.Xml.Serialization.XmlSerializer(typeof(PrSuperPrintViewer)));
            } catch (Exception exSPU) {
                SuperPrintViewerCommon.OutEventLogMessage("w PrSuperPrintViewer クラスのシリアライザを生成できませんでした。\r\n" + exSPU.Message);
            }

            try {
                m_spePrinterSettings = new PrSettingsParserEx(new System.Xml.Serialization.XmlSerializer(typeof(PrPrinterSettings)));
            } catch (Exception exPS) {
                SuperPrintViewerCommon.OutEventLogMessage("w PrPrinterSettings クラスのシリアライザを生成できませんでした。\r\n" + exPS.Message);
            }

            // 設定ファイルの読み込み
            LoadSettingFiles();
        }

        /// <summary>
        /// ビューアーの設定ファイルの読み込み
        /// </summary>
        private void LoadSettingFiles() {
            // User settings are loaded first because the printer name used for the next two loads
            // comes from them.
            LoadUserSettings();

            string strPrinterName = m_UserSettings.PrinterName;
            LoadUserPrinterSettings(strPrinterName);
            LoadPrinterSettings(strPrinterName);
        }
        #endregion
    }
}
#pragma warning restore 1591
