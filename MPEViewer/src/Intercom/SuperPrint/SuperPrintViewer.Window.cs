/*
 * Window-level behaviour of the print preview viewer. It keeps a screen-clamped copy of the window
 * rectangle, and it snapshots and restores layout settings around EMF reprint mode. It drains a
 * per-folder command queue into the preview and resets the window when it is closed. At startup,
 * ShowInitialWaitDialog blocks in a modal wait dialog on the UI thread while MonitorWaitDlgTimeout
 * polls the printer queue; ViewerFinalize raises waitDlgCompleteFlag to end that polling, and on
 * timeout the monitor loads the remaining EMF files itself. m_astrCmdQueue holds one
 * PrCommandQueue per folder: OnAddPageItem and OnSetPageNum fill it, and HandlingFileList,
 * OnPassThroughMode and the timeout path consume it from the front. Licence, expiry and online
 * update checks run after the wait dialog closes and can end the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Pipes;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SD = System.Drawing;
using SDP = System.Drawing.Printing;
using SWI = System.Windows.Input;
using System.Windows.Shapes;

using System.Windows.Interop;
using PrControlsLibrary;
using Microsoft.Win32;
using System.Windows.Forms.Integration;
using System.IO.Compression;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// SuperPrintViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class SuperPrintViewer : Window, System.ComponentModel.INotifyPropertyChanged
    {
        //----------
        // Window --
        //----------


        private void CalcWindowRect()
        {
            // Every exception is swallowed, including the one thrown when no screen was selected,
            // so on failure the m_dbl fields keep whatever they last held.
            try
            {
                // Maximized or minimized windows leave the stored rectangle untouched, so it keeps
                // the last values measured in the normal state.
                if (WindowState != WindowState.Normal)
                {
                    return;
                }

                // WPF doubles are truncated to ints so the rectangle can be tested with
                // System.Drawing's Contains against a Forms screen working area.
                SD.Rectangle rectInitial = new System.Drawing.Rectangle((int)this.Left, (int)this.Top, (int)this.ActualWidth, (int)this.ActualHeight);

                // ウインドウ中央に最も近いモニタの作業領域を取得
                System.Windows.Forms.Screen screenSelected = null;
                // Centre of the window in screen coordinates; for example, Left 1800, Top 100 and
                // a 400x300 size give (2000, 250).
                System.Drawing.Point pointWindow = new System.Drawing.Point((int)(this.Left + this.ActualWidth / 2), (int)(this.Top + this.ActualHeight / 2));
                // Starting at MaxValue makes the first screen examined always become the
                // candidate.
                double dblMinLength = double.MaxValue;

                foreach (var item in System.Windows.Forms.Screen.AllScreens)
                {
                    System.Drawing.Rectangle rectTmp = item.WorkingArea;
                    // rectTmp and item.WorkingArea are the same rectangle, so this is the centre
                    // of that screen's working area.
                    var pointScreen = new System.Drawing.Point(rectTmp.Left + item.WorkingArea.Width / 2, item.WorkingArea.Top + item.WorkingArea.Height / 2);

                    // ウインドウ中央座標とモニタ中央座標との距離を計算
                    double subX = pointWindow.X - pointScreen.X;
                    double subY = pointWindow.Y - pointScreen.Y;
                    // Euclidean distance between the two centres; a window centre of (2000, 250)
                    // against a 1920x1040 area centred at (960, 520) gives about 1074.
                    var dblLength = Math.Sqrt(subX * subX + subY * subY);

                    // もっとも距離が近いモニタの作業領域を選択
                    if (dblMinLength > dblLength)
                    {
                        // The strict comparison keeps the earlier screen in AllScreens order when
                        // two distances are equal.
                        screenSelected = item;
                        dblMinLength = dblLength;
                    }
                }

                // サイズ算出
                m_dblLeft = this.Left;
                // The defaults are the current rectangle, and they stay unchanged when the window
                // already lies fully inside the chosen working area.
                m_dblTop = this.Top;
                m_dblWidth = this.ActualWidth;
                m_dblHeight = this.ActualHeight;
                // Only a window that sticks out of the working area is adjusted, and each
                // correction keeps a 10-pixel margin from the edge it touches.
                if (!screenSelected.WorkingArea.Contains(rectInitial))
                {
                    // Both flags are taken from the original rectangle, so the later right and
                    // bottom checks know whether the left or top edge has already been pulled in.
                    var isOverLeft = rectInitial.Left < screenSelected.WorkingArea.Left;
                    var isOverTop = rectInitial.Top < screenSelected.WorkingArea.Top;

                    if (isOverLeft)
                    {
                        // An overhang on the left moves the stored left edge to 10 pixels inside
                        // the working area, without changing the width yet.
                        m_dblLeft = screenSelected.WorkingArea.Left + 10;
                    }

                    if (isOverTop)
                    {
                        m_dblTop = screenSelected.WorkingArea.Top + 10;
                    }

                    // The right-edge check uses the possibly adjusted left plus the unchanged
                    // actual width.
                    if (m_dblLeft + this.ActualWidth > (screenSelected.WorkingArea.Right))
                    {
                        if (isOverLeft)
                        {
                            // When the left edge was already clamped, the window cannot move
                            // further left, so the width shrinks instead: with Left -50 and width
                            // 2000 on a 0–1920 area, left becomes 10 and width becomes 1910 - 10 =
                            // 1900.
                            m_dblWidth = (screenSelected.WorkingArea.Right - 10) - m_dblLeft;
                        }
                        else
                        {
                            // Otherwise the window shifts left by its overhang plus 10: with Left
                            // 1800 and width 400 on a 0–1920 area, left becomes 1800 - (2200 -
                            // 1920 + 10) = 1510, so the right edge ends at 1910.
                            m_dblLeft = m_dblLeft - (rectInitial.Right - screenSelected.WorkingArea.Right + 10);
                        }
                    }

                    // The vertical case mirrors the horizontal one, using the top edge, the actual
                    // height and the bottom of the working area.
                    if (m_dblTop + this.ActualHeight > screenSelected.WorkingArea.Bottom)
                    {
                        if (isOverTop)
                        {
                            // When the top edge was already clamped, the height shrinks so that
                            // the bottom stays 10 pixels above the working-area bottom.
                            m_dblHeight = (screenSelected.WorkingArea.Bottom - 10) - m_dblTop;
                        }
                        else
                        {
                            // Otherwise the window shifts up by its bottom overhang plus 10,
                            // keeping its height.
                            m_dblTop = m_dblTop - (rectInitial.Bottom - screenSelected.WorkingArea.Bottom + 10);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        //--------------------------------------------------------
        // EMF再印刷モードを設定する直前の設定値を内部に記憶する
        private void MemoryEmfAreaValues()
        {
            // Snapshot taken before EMF reprint mode is entered; RestoreEmfAreaValues reads back
            // only the part that matches m_eBeforeEmfAreaType, and a missing settings object
            // stores a null printer name.
            m_strBeforeEmfAreaPrinterName = (m_UserSettings != null ? m_UserSettings.PrinterName : null);
            m_intBeforeEmfAreaLayoutCount = LayoutCount;
            m_bolBeforeEmfAreaLandscape = Landscape;
            m_psBeforeEmfAreaSize = PaperSizeInf;
        }

        //------------------------------------------------------------------
        // EMF再印刷モードを解除するため内部に記憶している設定値を復元する
        private void RestoreEmfAreaValues()
        {
            // Only a printer-name change restores the printer itself; that case then also falls
            // into the paper restore below, because switching printers can change the selected
            // paper.
            if (m_eBeforeEmfAreaType == ePrEmfAreaChangeType.PrinterName)
            {
                SetPrinterName(ref m_strBeforeEmfAreaPrinterName, false);
            }

            if (m_eBeforeEmfAreaType == ePrEmfAreaChangeType.PrinterName ||
                m_eBeforeEmfAreaType == ePrEmfAreaChangeType.PaperSize)
            {
                // Paper is reselected by its RawKind from the saved PaperSizeInf.
                SelectPaper(m_psBeforeEmfAreaSize.RawKind);
            }
            else if (m_eBeforeEmfAreaType == ePrEmfAreaChangeType.Alloc)
            {
                // The layout count is restored first, then the matching menu entry is checked so
                // that the menu agrees with the count.
                LayoutCount = m_intBeforeEmfAreaLayoutCount;

                PrBoolData pbdMenu = null;

                // The mapping runs from saved count to menu resource: 2 gives booklet or 2-up
                // depending on BookletMode, 4 gives the H variant, 8 gives the V variant, and
                // anything else gives 1-up.
                switch (m_intBeforeEmfAreaLayoutCount)
                {
                    case 2:
                        if (BookletMode)
                        {
                            pbdMenu = FindResource("bindAllocBooklet") as PrBoolData;
                        }
                        else
                        {
                            pbdMenu = FindResource("bindAlloc2") as PrBoolData;
                        }
                        break;
                    case 4:
                        pbdMenu = FindResource("bindAlloc4H") as PrBoolData;
                        break;
                    case 8:
                        pbdMenu = FindResource("bindAlloc8V") as PrBoolData;
                        break;
                    case 1:
                    default:
                        pbdMenu = FindResource("bindAlloc1") as PrBoolData;
                        break;
                }

                // FindResource results are cast with as, so a resource of another type leaves
                // pbdMenu null and no menu entry is checked.
                if (pbdMenu != null)
                    pbdMenu.BoolData = true;
            }
            else if (m_eBeforeEmfAreaType == ePrEmfAreaChangeType.Landscape)
            {
                // Landscape is restored before the rotation is computed, because the rotation
                // depends on both orientation and layout count.
                Landscape = m_bolBeforeEmfAreaLandscape;

                // レイアウト面付け（Landscape）の値は、Landscape の復元後に復元する
                bool needLandscape = true;
                // The net rule is that the preview is rotated when the saved orientation differs
                // from "layout is 2 or 8": portrait 2-up rotates, landscape 2-up does not,
                // portrait 4-up does not, and landscape 4-up does; ViewerFinalize uses the same
                // rule.
                if (m_bolBeforeEmfAreaLandscape)
                {
                    switch (LayoutCount)
                    {
                        case 2:
                        case 8:
                            needLandscape = false; break;
                    }
                }
                else
                {
                    switch (LayoutCount)
                    {
                        case 2:
                        case 8:
                            break;
                        default:
                            needLandscape = false; break;
                    }

                }

                RotatePreview(needLandscape);
            }
        }

        //-----------------------------------------------
        // 文字列が null、空白では true を返却する関数
        private bool IsEmpty(string str)
        {
            bool bRet = false;

            try
            {
                // The result is true for null or "" only, so a string of spaces counts as not
                // empty.
                bRet = (str != null && str != "") ? true : false;
                return (bRet == false) ? true : false;
            }
            catch
            {
            }

            return (bRet == false) ? true : false;
        }

        //---------------------------------------------------
        // パススルーモードで起動しているかを判定する関数
        private bool IsPassThroughMode()
        {
            bool fRet = false;

            return fRet;
        }

        //-------------------------------------------
        // パススルーモード用の一連の処理を実行する
        private bool OnPassThroughMode(bool fShowMsg)
        {
            // 処理キュー内のデータをプレビューに展開する
            HandlingFileList();

            // 処理キュー先頭の処理が完了していれば抹消し、未完了ならば異常終了
            if (m_astrCmdQueue.Count != 0)
            {
                // The front queue entry is dropped only once it reports that it is finalized;
                // otherwise the method fails before anything is printed.
                if (m_astrCmdQueue[0].IsOKFinalize())
                {
                    m_astrCmdQueue.RemoveAt(0);
                }
                else
                {
                    return false;
                }
            }

            // サムネイル一覧が0以下の場合、異常終了
            if (lstThumbnail.Items.Count == 0)
            {
                // With no thumbnails loaded there is nothing to print, so the method returns false
                // without releasing the semaphore.
                return false;
            }

            // 印刷条件の設定を完了
            try
            {
                // Releasing the semaphore marks the print conditions as set, which Window_Closing
                // probes with WaitOne(0); any exception from Release, such as the count already
                // being at its maximum, is ignored.
                m_semPrintControlDataSync.Release();
            }
            catch
            {
            }

            // 印刷実行
            PrintProc(false);

            // メッセージ送信が必要な場合に送信し、OK終了する
            if (fShowMsg == true)
            {
                // The message is shown through Dispatcher.Invoke on the UI thread, and the calling
                // thread waits until the box is dismissed.
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    try
                    {
                        MessageBox.Show(this, "\"" + m_UserSettings.PrinterName + "\" に印刷しました。",
                                      "Print Expert - 印刷", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    catch
                    {
                    }
                }));
            }
            // True is returned only after PrintProc has run.
            return true;
        }

        //----------------------------
        // プレビュー表示の終了処理
        private void ViewerFinalize()
        {
            try
            {
                // Setting the flag on the UI thread ends the polling loop in
                // MonitorWaitDlgTimeout, which then skips its own timeout loading.
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    waitDlgCompleteFlag = true;
                }));

                this.Dispatcher.Invoke(new Action(delegate()
                {
                    // Layouts 2 and 8 rotate the preview opposite to Landscape, and all other
                    // layouts follow it, matching the rule used in RestoreEmfAreaValues.
                    bool needLandscape = true;
                    switch (LayoutCount)
                    {
                        case 2:
                        case 8:
                            needLandscape = !Landscape;
                            break;
                        default:
                            needLandscape = Landscape;
                            break;
                    }
                    RotatePreview(needLandscape);

                    // The fit request is consumed here and cleared in finally, so the zoom is
                    // fitted at most once per request.
                    if (m_bolNeedFitPreviewZoom)
                    {
                        FitPreviewZoom();
                    }

                    DrawPreview();

                    grdPreview.Visibility = Visibility.Visible;
                    // DoEvents lets pending window messages be processed right after the preview
                    // grid becomes visible, before the window is activated.
                    System.Windows.Forms.Application.DoEvents();

                    // Clearing these marks the first preview as done and drops the references to
                    // the wait-dialog threads.
                    m_fPreviewFirst = false;
                    m_InitWaitDlgThread = null;
                    m_WaitDlgTimeoutThread = null;

                    this.Activate();
                }));
            }
            catch (Exception ex)
            {
                // Failures are logged with the "e " error prefix and also shown to the user.
                string strWarnMessage = "ビューア表示の最終処理に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strWarnMessage);
                System.Windows.MessageBox.Show(this, strWarnMessage, "Print Expert - ViewerFinalize", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            finally
            {
                // The fit flag is cleared even when finalization fails.
                m_bolNeedFitPreviewZoom = false;
            }
        }

        //----------------------------
        // 初期化中の待機画面を表示
        private void ShowInitialWaitDialog()
        {
            this.Dispatcher.Invoke(new Action(
            delegate()
            {
                try
                {
                    // The dialog is created inside the Invoke delegate, so it belongs to the UI
                    // thread like its owner.
                    m_InitWaitDlg = new PrPrintProgressDlg(ePrProgressDlgType.ReceivePrintData, "しばらくお待ちください。");
                    m_InitWaitDlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    m_InitWaitDlg.Title = "Print Expert - 印刷";
                    m_InitWaitDlg.Owner = this;
                    // ShowDialog blocks inside Dispatcher.Invoke, so a background caller stays
                    // blocked until MonitorWaitDlgTimeout closes the dialog with WindowClose.
                    m_InitWaitDlg.ShowDialog();
                }
                catch
                {
                }
            }));
        }

        //---------------------------
        // 印刷待機のタイムアウト監視
        private void MonitorWaitDlgTimeout()
        {
            // 300 ticks of 100 ms give 30 seconds; any job in the queue of PRINTERDRIVERNAME
            // resets the count, so only continuous idle time leads to a timeout.
            m_WaitDlgtimeoutSec = 300;          // 300回(100ms間隔)でタイムアウト
            while (waitDlgCompleteFlag == false)
            {
                try
                {
                    if (PrPrinterMonitor.GetPrinterQueue(PrDefine.PRINTERDRIVERNAME) != 0)
                    {
                        m_WaitDlgtimeoutSec = 300;
                    }
                    else
                    {
                        // Pre-decrement: the loop breaks on the tick that brings the count to 0
                        // while the printer queue is empty.
                        if (--m_WaitDlgtimeoutSec <= 0)
                        {
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    SuperPrintViewerCommon.OutEventLogMessage("w 待機表示画面のタイマースレッドにて想定外のエラーを検出しましたので、タイムアウトとして処理を継続します。\r\n" + ex.Message);
                    // An unexpected error is treated as an immediate timeout, so the fallback
                    // loading below still runs.
                    m_WaitDlgtimeoutSec = 0;
                    break;
                }
            }

            // If the flag is still false, ViewerFinalize has not run, so the monitor builds the
            // preview from whatever EMF files are already on disk.
            if (waitDlgCompleteFlag == false)
            {
                SuperPrintViewerCommon.OutEventLogMessage("w 印刷待機処理がタイムアウトを検出しました。");

                // プレビュー処理の終了処理
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    try
                    {
                        // 処理対象データが無くなるまで繰り返す
                        while (m_astrCmdQueue.Count != 0)
                        {
                            // Each pass handles the current front entry and removes it, so the
                            // loop ends when the queue is empty.
                            PrCommandQueue pCmdQueue = m_astrCmdQueue[0];

                            // 各EMFファイルの情報(２回目以降の読み込みデータ)を設定
                            PrPrintControlData pData = new PrPrintControlData();
                            pData.IsThumbnail = true;
                            // Page files are the six-character .emf names in the entry's folder,
                            // which is the ID path.
                            var emfFiles = System.IO.Directory.GetFiles(pCmdQueue.ID, "??????.emf");

                            // プレビューに展開されているページ数よりも大きいページ数が実行フォルダ内に配置されている場合のみ
                            for (var pageIdx = (int)pCmdQueue.AddCount; pageIdx < emfFiles.Length; pageIdx++)
                            {
                                // 先頭ページかつサムネイルが空の場合、埋め込みデータを取得
                                if (string.Compare(System.IO.Path.GetFileName(emfFiles[pageIdx]), "000000.emf", true) == 0
                                    && lstThumbnail.Items.Count == 0)
                                {
                                    // For the first page file, embedded data is read only while
                                    // the thumbnail list is still empty, that is, when no page has
                                    // been shown yet.
                                    GetEmbeddedData(emfFiles[pageIdx]);
                                }

                                // Only files from index AddCount onward are added, so pages
                                // already in the preview are not loaded twice.
                                pData.EmfFiles.Add(new PrPrintControlEmfFile(emfFiles[pageIdx]));
                            }

                            // EMFデータ展開処理
                            LoadEmfFiles(pCmdQueue.ID, pData);

                            // 処理キュー先頭を抹消する
                            m_astrCmdQueue.RemoveAt(0);
                        }

                        // プレビュー領域は最初選択(0ページ目を選択)
                        lstThumbnail.SelectedIndex = 0;
                        // Both the current and the remembered selection are set to the first page.
                        lstThumbnail.BeforeSelectedIndex = 0;

                        // プレビュー表示のズーム調整
                        FitPreviewZoom();

                        // This runs inside the UI-thread delegate, so the Dispatcher.Invoke calls
                        // inside ViewerFinalize execute inline here.
                        ViewerFinalize();
                    }
                    catch (Exception ex)
                    {
                        SuperPrintViewerCommon.OutEventLogMessage("w 待機表示画面のタイムアウトによるプレビュー表示の完了処理中に想定外のエラーを検出しました。\r\n" + ex.Message);
                    }
                }));
            }

            // 待機画面の終了
            this.Dispatcher.Invoke(new Action(delegate()
            {
                try
                {
                    // Closing the dialog ends its ShowDialog and unblocks the thread waiting in
                    // ShowInitialWaitDialog.
                    m_InitWaitDlg.WindowClose();
                    m_InitWaitDlg = null;

                    // The licence and expiry check runs after the wait dialog closes, whether or
                    // not the timeout fired.
                    ShowExpiredDlg();            // トライアル画面表示
                }
                catch (Exception ex)
                {
                    SuperPrintViewerCommon.OutEventLogMessage("w 待機表示画面の終了時にエラーを検出しましたが、処理を継続します。\r\n" + ex.Message);
                }
            }));
        }

        //------------------------------------------
        // 使用期限切れならば、期限切れ画面を表示する
        private void ShowExpiredDlg()
        {
            // The menu state is refreshed before the checks so that it reflects the current
            // registration status.
            SetupRegistrationStatus();
            if (Common.IsExpired())
            {
                // 試用期間中で、残り日数が0、または、
              	// 購入版で、使用権の期限が過ぎていた場合

                using (var dlg = new ValriLio.frmExpired())
                {
                    // OK re-reads the registration state; any other result ends the process with
                    // exit code 0.
                    if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
                    {
                        // OKボタンが押されたなら、起動時の状態を再チェック
                        SetupRegistrationStatus();
                    }
                    else
                    {
                        // OKボタンが押されていないなら、Disposeして終了する
                        System.Environment.Exit(0);
                    }
                }
            }
            else if (Common.IsTrialMode())
            {
                // 試用版インストール/ライセンスキー入力前

                using (var dlg = new ValriLio.frmExpired())
                {
                    // In trial mode the remaining-days text is shown, and closing the dialog
                    // without OK lets the viewer continue.
                    string sTrialRemain = Common.GetRemainDayStr();
                    dlg.SetRemainString(sTrialRemain);

                    if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
                    {
                        // OKボタンが押されたなら、起動時の状態を再チェック
                        SetupRegistrationStatus();
                    }
                }
            }
            else
            {
                // For a licensed copy, only an Invalid result from the update check ends the
                // process; Exists and Nnoe continue.
                if (UpdateResult.Invalid == UpdateCheck(false))
                {
                    // 登録チェックで認証失敗
                    System.Environment.Exit(0);
                }
            }
        }

        //--------------------------------------
        // アップデートファイルの値を取得する
        private static string GetValueFromUpdateInfo(List<string> result, string inKey)
        {
            // Appending "=" means the key "version" matches "version=2.1" but not a line such as
            // "versions=...".
            string key = inKey + "=";
            // The match is a case-insensitive prefix match that takes the first matching line;
            // List.Find returns null when nothing matches.
            string ret = result.Find(s => { return s.StartsWith(key, StringComparison.CurrentCultureIgnoreCase); });
            if (string.IsNullOrEmpty(ret) == false)
            {
                // Only the text after "key=" is kept, so "version=2.1" gives "2.1".
                ret = ret.Substring(key.Length);
            }
            return ret;
        }

        //-----------------------
        // はっはだいたあ通信
        private static string GetHTMLFile(string inAgent, string inURL)
        {
            // A plain GET with the given user agent; the whole response body is returned as one
            // string.
            var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(inURL);
            req.UserAgent = inAgent;
            // The timeout is 5 seconds; a failure surfaces as an exception to the caller.
            req.Timeout = 5000; // [msec]

            using (var res = req.GetResponse())
            using (var stm = res.GetResponseStream())
            using (var sr = new StreamReader(stm))
            {
                return sr.ReadToEnd();
            }
        }

        //-----------------------
        // アップデートチェック
        //   成功と失敗の判定をすればよいのでエラー内容は呼び出し側には伝えない
        public static UpdateResult UpdateCheck(bool inForceCheck)
        {
            // This default is returned unchanged when the daily throttle skips the check.
            var ret = UpdateResult.Nnoe;

            if (inForceCheck == false)
            {
                var d = DateTime.Now;
                // Unless forced, the check runs at most once per day: a check at 10:00 yesterday
                // blocks another before 10:00 today.
                if (d < Settings.PerMachine.LastUpdateCheck.AddDays(1))
                {
                    // 前回更新チェックから1日過ぎていない
                    return ret;
                }
            }

            var result = new List<string>();
            Common.IgnoreError(() => {
                var os = Environment.OSVersion;
                var osInfo = Common.GetOSInfo();

                var url = Settings.PerMachine.UpdateURL;
                if (string.IsNullOrEmpty(url) == false)
                {
                    // The configured URL is a format string whose {0} receives the URI-escaped OS
                    // description.
                    url = string.Format(url, Uri.EscapeUriString(osInfo));
                }
                if (string.IsNullOrEmpty(url) == false)
                {
                    Common.IgnoreError(() => { // WEB上DAT失敗時のエラー抑止
                        var text = GetHTMLFile(cAgent, url);
                        if (string.IsNullOrEmpty(text) == false)
                        {
                            // CRLF is normalized to LF so that splitting on '\n' leaves no
                            // trailing '\r' on keys or values.
                            text = text.Replace("\r\n", "\n");
                            result.AddRange(text.Split('\n'));
                        }
                    });
                }
            });

            // The server marks a rejected licence by putting this marker on its first line.
            if (result.Count > 0 && result[0].Contains("Invalid_License_Key"))
            {
                ret = UpdateResult.Invalid;
                MessageBox.Show("このライセンスキーは無効です", "Print Expert");
            }
            else if (result.Count > 0)
            {
                Common.IgnoreError(() => {
                    var version = GetValueFromUpdateInfo(result, "version");
                    var date = GetValueFromUpdateInfo(result, "date");
                    var url = GetValueFromUpdateInfo(result, "url");
                    // All three keys are required; LastUpdateCheck is stamped only then, so an
                    // empty or incomplete response lets the next call try again.
                    if (string.IsNullOrEmpty(version) == false && string.IsNullOrEmpty(date) == false && string.IsNullOrEmpty(url) == false)
                    {
                        Settings.PerMachine.LastUpdateCheck = DateTime.Now;
                        // The same version is announced only once, unless the check is forced.
                        if (inForceCheck || Settings.PerMachine.LastFoundUpdate != version)
                        {
                            Settings.PerMachine.LastFoundUpdate = version;

                            var nowVer = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                            var updateVer = new Version(version);
                            if (nowVer < updateVer)
                            {
                                ret = UpdateResult.Exists;

                                var msg = string.Format("最新バージョンが見つかりました\r\n\r\nバージョン：{0}\r\n更新日：{1}\r\n\r\nダウンロードページを表示しますか？", version, date);
                                var w = MessageBox.Show(msg, "Print Expert", MessageBoxButton.YesNo);
                                Uri downloadUri;
                                // The browser is opened only for an absolute http or https URL,
                                // and only when the user answers Yes.
                                if (w == MessageBoxResult.Yes
                                    && Uri.TryCreate(url, UriKind.Absolute, out downloadUri)
                                    && (downloadUri.Scheme == Uri.UriSchemeHttp || downloadUri.Scheme == Uri.UriSchemeHttps))
                                {
                                    System.Diagnostics.Process.Start(downloadUri.AbsoluteUri);
                                }
                            }
                        }
                    }
                });
            }

            // The registration status is checked only for non-trial copies and only when the
            // licence was not already rejected.
            if (ret != UpdateResult.Invalid && Common.IsTrialMode() == false)
            {
                var errMsg = "";
                var registeredMsg = Common.GetRegisteredStatus(out errMsg);
                // "nouser" prompts for registration and opens the registration site; "reject" and
                // "warning" show the server's error text.
                if (registeredMsg == "nouser")
                {
                    var msg = "この製品のユーザー登録が行なわれていません。ユーザー登録サイトにアクセスし、この製品のユーザー登録を行なってください。";
                    System.Windows.MessageBox.Show(msg, "Print Expert");
                    Common.OpenURL(Settings.PerMachine.RegisterURL);
                }
                else if (registeredMsg == "reject" || registeredMsg == "warning")
                {
                    var msg = "製品の登録情報確認中にエラーが発生しました\r\n\r\n" + errMsg;
                    System.Windows.MessageBox.Show(msg, "Print Expert");
                }

                // Only "reject" turns the result into Invalid, which makes ShowExpiredDlg exit the
                // process.
                if (registeredMsg == "reject")
                {
                    ret = UpdateResult.Invalid;
                }
            }

            return ret;
        }

        private void SetupRegistrationStatus()
        {
            // Key entry is enabled only while the product runs in trial mode.
            mnuEnterKey.IsEnabled = IsTrialMode;
        }

        //---------------------------------------------
        // 処理キューから１件分のデータを取得・削除する
        // NOTE:２回目以降処理向けの関数
        private PrPrintControlData HandlingFileList()
        {
            // pData is rebuilt for each page, and pdFirst keeps the first one built during the
            // loop.
            PrPrintControlData pData = null;
            PrPrintControlData pdFirst = null;

            // 処理キュー内の要素チェック
            if (m_astrCmdQueue.Count == 0)
            {
                return null;
            }

            PrCommandQueue clCmd = m_astrCmdQueue[0];

            // 各EMFファイルの情報(２回目以降の読み込みデータ)を設定
            for (int i = clCmd.GetPageItemCount() - 1; i >= 0; i--)     // 処理済みのエントリも登録
            {
                // The walk runs backward so that DeletePageItem(i) does not shift indexes still to
                // be visited; only entries whose page number is at or below AddCount are loaded.
                if (clCmd.GetQueuePageNum(i) <= clCmd.AddCount)       // プレビューに展開されているページ数より小さい
                {
                    pData = new PrPrintControlData();
                    pData.EmfFiles.Add(new PrPrintControlEmfFile(clCmd.GetPageItem(i)));
                    pData.BindingMarginMode = 0;
                    pData.FitPrintMode = false;
                    // Each page's control data gets a fixed custom paper size of 72 by 102.
                    pData.PaperSizeInf.RawKind = (int)System.Drawing.Printing.PaperKind.Custom;
                    pData.PaperSizeInf.Width = 72;
                    pData.PaperSizeInf.Height = 102;
                    Exception ex_ = null;
                    // UI-bound values are read on the dispatcher thread; an exception there is
                    // captured and rethrown on this thread.
                    this.Dispatcher.Invoke(new Action(delegate()
                    {
                        try
                        {
                            pData.PrinterName = m_UserSettings.PrinterName;
                            pData.UserPrinterSetting.Enabled = UserSettings.IsReflectSavingRate2Preview && SaveEnabled;
                            pData.UserPrinterSetting.SaveRate = SaveRate;
                            pData.UserPrinterSetting.SavingMethod = SavingMethod;
                        }
                        catch (Exception e)
                        {
                            ex_ = e;
                        }
                    }
                    ));
                    if (ex_ != null)
                    {
                        throw ex_;
                    }
                    pData.IsThumbnail = true;                           // サムネイル展開時のみの追加項目
                    // Display DPI is used for the thumbnail rendering of the page.
                    pData.DisplayDpiX = PrDeviceHelper.GetDpi(PrDpiOrientation.Horizontal);
                    pData.DisplayDpiY = PrDeviceHelper.GetDpi(PrDpiOrientation.Vertical);
                    pData.NeedHardMargin = true;
                    LoadEmfFiles(clCmd.GetPageItem(i), pData);

                    // 処理済みページ数の更新と共に処理キュー内のエントリを削除する
                    ++clCmd.AddCount;
                    // AddCount rises with each loaded page, so an entry at a lower index whose
                    // page number was one above the old count qualifies later in the same loop.
                    clCmd.DeletePageItem(i);

                    if (pdFirst == null)
                    {
                        // Because of the backward walk, the data returned is the one for the
                        // highest-index page loaded.
                        pdFirst = pData;
                    }
                }
            }

            // 処理待ちに追加されたデータ数(物理ページ数)を代入しておく
            m_intEmfPageCount += clCmd.PageNum;

            // Null is returned when the queue is empty or no page qualified; PageNum is still
            // added to m_intEmfPageCount in the second case.
            return pdFirst;     // 最初の一件だけ返却する
        }

        // プロセス間通信情報処理
        private string GetCommandLineString(string[] strArgs, string strCommand)
        {
            string strRet = null;

            // コマンドライン文字列解析
            try
            {
                // The value found for strCommand is logged with the "d " debug prefix only when it
                // is non-empty.
                strRet = SuperPrintViewerCommon.AnalyzeCommandLine(strArgs, strCommand);        // コマンドライン文字列解析
                if (IsEmpty(strRet) == false)
                {
                    try
                    {
                        string strDbgMsg = "コマンドライン = " + strCommand + " " + strRet;
                        SuperPrintViewerCommon.OutEventLogMessage("d " + strDbgMsg);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                SuperPrintViewerCommon.OutEventLogMessage("w コマンドライン文字列の解析中にエラーを検出しましたが、処理を継続します。\r\n" + ex.Message);
                // A parse error is logged and turned into null, so callers cannot tell it apart
                // from a missing option.
                strRet = null;
            }

            return strRet;
        }

        // プロセス間通信整数値情報処理
        private int GetCommandLineInt(string[] strArgs, string strCommand)
        {
            int nRet = 0;
            string wkStr;

            // A missing option, a value that is not a number and a value of "0" all return 0.
            wkStr = GetCommandLineString(strArgs, strCommand);             // コマンドライン文字列解析
            // / 変換前処理
            if (wkStr == null)
                return (0);
            // \ 変換前処理

            // 整数値変換
            try
            {
                // int.Parse also fails on values outside the int range, which gives 0 through the
                // catch.
                nRet = int.Parse(wkStr);
            }
            catch
            {
                nRet = 0;
            }

            return nRet;
        }

        // ディレクトリ情報登録
        private int OnAddDirectoryItem(string strDir)
        {
            PrCommandQueue clWork = null;
            int nIndex = -1;

            // リストの更新
            if (m_astrCmdQueue.Count == 0)
            {
                // The queue holds at most one entry per folder string; the comparison is
                // case-sensitive.
                clWork = new PrCommandQueue(strDir);
                m_astrCmdQueue.Add(clWork);
                nIndex = 0;
            }
            else
            {
                bool fDirExist = false;
                int i;

                for (i = 0; i < m_astrCmdQueue.Count; i++)
                {
                    // With a queue of [A, B], the folder B returns 1, while a new folder C is
                    // appended and returns 2.
                    if (strDir.CompareTo(m_astrCmdQueue[i].ID) == 0)  // リスト内に同型のID発見
                    {
                        nIndex = i;
                        fDirExist = true;
                        break;
                    }
                }

                if (fDirExist == false)
                {
                    clWork = new PrCommandQueue(strDir);
                    m_astrCmdQueue.Add(clWork);
                    nIndex = (m_astrCmdQueue.Count - 1);
                }
            }

            // Both paths set an index, so the result is never -1.
            return nIndex;
        }

        // ページ情報登録
        private int OnAddPageItem(string strPage)
        {
            // パス名処理
            string strDir = System.IO.Path.GetDirectoryName(strPage);    // フォルダ部分

            // リストの更新
            int nIndex = OnAddDirectoryItem(strDir);
            // The page path is added to its folder's entry, which is created first if it does not
            // exist.
            m_astrCmdQueue[nIndex].SetPageItem(strPage);

            return nIndex;
        }

        // ページ数登録
        private void OnSetPageNum(int nPageNum, string strDir)
        {
            // リストの更新と追加
            int nIndex = OnAddDirectoryItem(strDir);
            // The page count replaces any earlier value for that folder.
            m_astrCmdQueue[nIndex].PageNum = nPageNum;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                #region ○ 処理条件チェック ○

                try
                {
                    // While the printer registration process runs, closing is cancelled outright
                    // and nothing is reset.
                    if (m_ProcRegPrinter != null)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                catch
                {
                }

                // "Ctrl+Alt+Shift" + "終了"のときはコマンドライン受付を終了させ、プロセスを終了する
                if (SWI.Keyboard.IsKeyDown(SWI.Key.LeftCtrl) &&
                    SWI.Keyboard.IsKeyDown(SWI.Key.LeftShift) &&
                    SWI.Keyboard.IsKeyDown(SWI.Key.LeftAlt))
                {
                    // Only the left-hand Ctrl, Shift and Alt keys are checked; the command-line
                    // pipe is told to stop before the viewer itself ends.
                    SuperPrintViewerCommon.SendPipeMessage("PrCommandLinePipe " + PrSettingsParser.UserAccountNameForPath, "PIPEEND", 100, false);
                    m_bolStopProcess = true;
                }

                // "Ctrl+Shift+Alt" + "終了"以外のキー押しならば、
                // 関連アプリケーションを終了させつつ、
                // 非表示にする(Viewerは終了しませんので、要注意)
                if (m_bolStopProcess == true)
                {
                    // Only when stopping is the viewer pipe told to end and the close allowed to
                    // proceed.
                    SuperPrintViewerCommon.SendPipeMessage("SuperPrintViewerPipe " + PrSettingsParser.UserAccountNameForPath,
                                          "PIPEEND", 100, false);
                }
                else
                {
                    // An ordinary close is cancelled; the window is reset and hidden below but
                    // stays running for the next job.
                    e.Cancel = true;
                }
                #endregion

                #region ○ 情報の初期化 ○

                // 初期表示が完了していないなら情報初期化を控える
                if (m_bolIsLoaded == false)
                {
                    // Nothing is saved or cleared before the first load has completed.
                    return;
                }

                // 印刷設定以外の情報処理設定が完了しているかのチェック
                if (m_semPrintControlDataSync.WaitOne(0) == false)
                {
                    // If the permit is not available, print data setup is still in progress, so
                    // the reset is skipped.
                    return;
                }
                try
                {
                    // The permit just taken by WaitOne(0) is returned at once, leaving the count
                    // as it was.
                    m_semPrintControlDataSync.Release();
                }
                catch
                {
                }


                // 関連アプリケーションの終了処理
                try
                {
                    if (m_dlgProgress != null)
                    {
                        m_dlgProgress.WindowClose();
                    }
                }
                catch
                {
                }
                finally
                {
                    // The registration references are cleared even if closing the progress dialog
                    // fails.
                    m_ThreadRegPrinter = null;
                    m_ProcRegPrinter = null;
                }


                // 設定を保持
                SaveUserSettings();

                // Printer-specific settings are saved only when a printer name is set.
                string strPrinterName = m_UserSettings.PrinterName;
                if (strPrinterName != null && strPrinterName != "")
                {
                    SaveUserPrinterSettings(strPrinterName);            // ユーザ印刷状態保持
                    SavePrinterSettings(strPrinterName, true);          // プリンタドライバ設定保持
                }

                // 設定ファイルから「EMFファイルの削除有無」情報を読み起こし
                bool bIsDelEmfFile = true;
                try
                {
                    // Deletion is the default when the user settings cannot be loaded.
                    bIsDelEmfFile = (LoadSettings(m_speUserSettings, typeof(PrUserSettings)) as PrUserSettings).IsDeleteEmfFile;
                }
                catch
                {
                }
                if (bIsDelEmfFile == true)
                {
                    DeleteEmfFolders();                                 // 使わなくなったEMF保存フォルダの削除
                }

                // ウィンドウ情報を通常状態に戻す
                WindowState = WindowState.Normal;

                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                }

                // ウィンドウの位置情報を保持する
                SaveConfig();


                #endregion

                #region ○ ウインドウの初期化 ○

                try
                {
                    // 動的データ情報のリセット
                    m_strDocumentName = "";
                    m_intEmfPageCount = 0;
                    // Document name, page count, copies and orientation return to their starting
                    // values for the next job.
                    numPrintCount.Value = 1;
                    Landscape = false;

                    // プレビュー縮小データの解放
                    PrThumbnailListItemCollection colThumbnails = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                    if (colThumbnails != null)
                    {
                        // Clearing happens under a lock on the collection's type object, which
                        // serializes it with any other code that locks the same object.
                        lock (typeof(PrThumbnailListItemCollection))
                        {
                            SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : Window_Closing()");
                            colThumbnails.Clear();
                        }
                    }


                    // 画面を非表示
                    this.Visibility = Visibility.Hidden;

                    // ウインドウデータのクリア
                    grdPreview.Visibility = Visibility.Collapsed;

                    // 前回起動時のフォーカスがアプリケーションメニューリストボタンに当たっている場合、起動時から表示される
                    // フォーカスをボタンに当てて起動するため、解除のためのフォーカス移動
                    btnApp.Focus();

                    // ガベージコレクション
                    try
                    {
                        // A collection is forced after the thumbnail data has been released.
                        System.GC.Collect();
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    string strWarnMessage = "Print Expert の待機処理に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strWarnMessage);
                    System.Windows.MessageBox.Show(this, strWarnMessage, "Print Expert - 待機", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
                #endregion
            }
            finally
            {
                // The embedded monochrome flag is cleared on every path, including a cancelled
                // close.
                m_bolIsEmbeddedMonochromeMode = false;
            }
        }

        //------------------
        // ズーム処理
        private void Window_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {

            try
            {
                // Wheel zoom applies only while either Ctrl key is held; plain wheel input is left
                // to normal scrolling.
                if (SWI.Keyboard.IsKeyDown(SWI.Key.LeftCtrl) ||
                    SWI.Keyboard.IsKeyDown(SWI.Key.RightCtrl))
                {


                    // A zero delta counts as zooming in; each notch moves the slider by its
                    // LargeChange.
                    if (e.Delta >= 0)
                    {
                        srdZoom.Value += srdZoom.LargeChange;
                    }
                    else
                    {
                        srdZoom.Value -= srdZoom.LargeChange;
                    }
                    // Marking the event handled stops the same wheel input from also scrolling the
                    // preview.
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
            // The stored rectangle is recalculated on every move.
            CalcWindowRect();
        }

        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            CalcWindowRect();

            try
            {
                // The zoom is refitted only in fit-width or fit-page mode and only when at least
                // one thumbnail is marked for printing.
                if (btnFitWidth.IsChecked == true || btnFitZoom.IsChecked == true)
                {
                    if ((lstThumbnail.DataContext as PrThumbnailListItemCollection).Where(_item => _item.EmfFile.IsPrint)
                                                                                    .Count() != 0)
                    {
                        // m_bolIsZoomInput is false only while the refit runs and is set back to
                        // true in finally.
                        m_bolIsZoomInput = false;
                        FitPreviewZoom(btnFitZoom.IsChecked.Value);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                m_bolIsZoomInput = true;
            }
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            try
            {
                SetupRegistrationStatus();
                if (m_ThreadRegPrinter != null)
                {
                    // While the registration thread exists, activating the viewer brings the
                    // registration process window forward instead.
                    PrCommon.PrWindowControl.WakeupWindow(m_ProcRegPrinter.MainWindowHandle);
                }
            }
            catch
            {
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 例外無視
            try
            {
                // 待機中はキー入力を無効にする
                if (m_ProcRegPrinter != null)
                {
                    // While the registration process exists, every key press in the viewer is
                    // swallowed.
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        //---------------
        // 画像保存処理 
        // ベース処理：なし
        private void mnuExportImageAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The application menu is closed before any dialog or message is shown.
                btnApp.IsContextMenuOpen = false;

                PrThumbnailListItemCollection listDrv = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                if (lstThumbnail.Items.Count == 0)
                {
                    System.Windows.MessageBox.Show(this, "保存するデータがありません。", "Print Expert - 保存",
                                                  System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);

                    return;
                }

                // Only thumbnails marked for printing are exported, so at least one must be
                // enabled.
                var validItems = listDrv.Where(_item => _item.EmfFile.IsPrint);
                if (validItems.Count() == 0)
                {
                    System.Windows.MessageBox.Show(this, "有効なデータが存在しないため、画像ファイルに保存することができません。\r\n1 件以上のデータを有効にしてから保存してください。", "Print Expert - 保存",
                                                  System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);

                    return;
                }

                using (var dlg = new System.Windows.Forms.SaveFileDialog())
                {
                    int nFilterIndex = 0;
                    string strLastSavedFolder = m_UserSettings.LastSavedFolder;

                    // The filter string and its default index come from GetImageExtensions through
                    // the ref argument.
                    dlg.Filter = GetImageExtensions(ref nFilterIndex);
                    dlg.FilterIndex = nFilterIndex;
                    // The dialog starts in the last saved folder if it still exists, otherwise in
                    // the user's Personal folder.
                    dlg.InitialDirectory = (!string.IsNullOrEmpty(strLastSavedFolder) && System.IO.Directory.Exists(strLastSavedFolder))
                                            ? strLastSavedFolder
                                            : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dlg.FileName = "無題";
                    dlg.RestoreDirectory = true;
                    // No overwrite prompt is shown here, so handling of existing files is left to
                    // ExportImageAllProc.
                    dlg.OverwritePrompt = false;
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The export runs on a thread-pool thread with the chosen file name, so
                        // the UI stays responsive; its errors are not caught by this handler.
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ExportImageAllProc), dlg.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                string strErMsg = "画像ファイルの保存中にエラーが発生しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErMsg);
                System.Windows.MessageBox.Show(this, strErMsg, "Print Expert - 保存",
                                               System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }
}
