/*
 * Keeps the print preview window's controls in step with its state and writes the preview out as
 * image or PDF files. The helpers check the rotation menu, clamp typed zoom and page values,
 * enable the previous and next buttons, fit the zoom to the viewer and fill the status bar counts.
 * The three export procedures take a target path boxed as object and share one pattern. Each waits
 * on m_semPrintControlDataSync, reads the layout and pages through Dispatcher.Invoke while showing
 * m_dlgProgress, renders and writes the output, then releases the semaphore, closes the dialog and
 * re-enables the window in finally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// SuperPrintViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class SuperPrintViewer : Window, INotifyPropertyChanged
    {
        #region メソッド

        /// <summary>
        /// ポスト軸回転のメニュー項目にチェックを反映させる処理
        /// </summary>
        /// <param name="_intAngle"></param>
        void SetEmfRotateChecked(int _intAngle)
        {
            // Exactly one of the three rotation items gets the CheckImage brush: 0 marks
            // cmnEmfRotateNon, 90 marks cmnEmfRotateRight and 270 marks cmnEmfRotateLeft. The
            // plain items and their _Canvas counterparts are set in step, so both menus show the
            // same check. Any other angle, such as 180, clears all six backgrounds.
            switch (_intAngle)
            {
                case 0:
                    cmnEmfRotateNon.Background = Application.Current.Resources["CheckImage"] as ImageBrush;
                    cmnEmfRotateRight.Background = null;
                    cmnEmfRotateLeft.Background = null;

                    cmnEmfRotateNon_Canvas.Background = Application.Current.Resources["CheckImage"] as ImageBrush;
                    cmnEmfRotateRight_Canvas.Background = null;
                    cmnEmfRotateLeft_Canvas.Background = null;
                    break;

                case 90:
                    cmnEmfRotateNon.Background = null;
                    cmnEmfRotateRight.Background = Application.Current.Resources["CheckImage"] as ImageBrush;
                    cmnEmfRotateLeft.Background = null;

                    cmnEmfRotateNon_Canvas.Background = null;
                    cmnEmfRotateRight_Canvas.Background = Application.Current.Resources["CheckImage"] as ImageBrush;
                    cmnEmfRotateLeft_Canvas.Background = null;
                    break;

                case 270:
                    cmnEmfRotateNon.Background = null;
                    cmnEmfRotateRight.Background = null;
                    cmnEmfRotateLeft.Background = Application.Current.Resources["CheckImage"] as ImageBrush;

                    cmnEmfRotateNon_Canvas.Background = null;
                    cmnEmfRotateRight_Canvas.Background = null;
                    cmnEmfRotateLeft_Canvas.Background = Application.Current.Resources["CheckImage"] as ImageBrush;
                    break;

                default:
                    cmnEmfRotateNon.Background = null;
                    cmnEmfRotateRight.Background = null;
                    cmnEmfRotateLeft.Background = null;

                    cmnEmfRotateNon_Canvas.Background = null;
                    cmnEmfRotateRight_Canvas.Background = null;
                    cmnEmfRotateLeft_Canvas.Background = null;
                    break;
            }
        }

        /// <summary>
        /// 入力した文字をUnicodeに変換し、TextBoxに反映する
        /// </summary>
        /// <param name="_txt"></param>
        void ConvertUnicode2ShiftJis(TextBox _txt)
        {
            // Encoding the text to Shift-JIS and decoding it back replaces every character that
            // Shift-JIS cannot represent with whatever the encoder's fallback produces. After this
            // the box holds only text that survives the round trip.
            Encoding sjis = Encoding.GetEncoding("shift-jis");
            // Assigning Text moves the caret, so its position is saved here and restored after the
            // assignment to keep the user's place while typing.
            int intCaretIndex = _txt.CaretIndex;
            _txt.Text = sjis.GetString(sjis.GetBytes(_txt.Text));

            _txt.CaretIndex = intCaretIndex;
        }

        //ズーム率の値変更イベント
        void UpdateZoomRate()
        {
            int intZoomValue = 0;
            // An empty box falls back to the zoom value from before the edit, so clearing the text
            // and leaving it restores the old zoom instead of failing.
            string strZoomValue = (txtZoom.Text != "") ? txtZoom.Text : m_intBeforeZoomValue.ToString();

            // Text that is not an integer, such as "12a", changes nothing: the slider, the box and
            // ZoomMode all keep their current values.
            if (Int32.TryParse(strZoomValue, out intZoomValue))
            {
                //範囲指定
                if (intZoomValue > srdZoom.Maximum)
                    intZoomValue = (int)srdZoom.Maximum;
                else if (intZoomValue < srdZoom.Minimum)
                    intZoomValue = (int)srdZoom.Minimum;

                // The value is clamped to the slider's range before it is applied. With a Maximum
                // of 400, a typed 999 sets the slider to 400 and writes "400" back into the box.
                srdZoom.Value = intZoomValue;
                txtZoom.Text = intZoomValue.ToString();
                // A typed zoom always sets ZoomMode to 0 in the user settings, replacing whatever
                // mode was chosen before.
                m_UserSettings.ZoomMode = 0;
            }
        }

        //入力現在のページの値変更
        void UpdateInputCurrentPage()
        {
            int intTargetIdx = 0;
            // The box holds a one-based page number. An empty box falls back to the previously
            // confirmed page, which is stored zero-based, hence the + 1.
            string strSelectLine = (txtCurrentPage.Text != "") ? txtCurrentPage.Text : (m_intBeforeCurrentPageIdx + 1).ToString();

            if (Int32.TryParse(strSelectLine, out intTargetIdx))
            {
                // With no thumbnails the index becomes -1, so the box shows 0 and nothing is
                // selected.
                if (lstThumbnail.Items.Count == 0)
                {
                    intTargetIdx = -1;
                }
                else
                {
                    //範囲指定
                    if (intTargetIdx > lstThumbnail.Items.Count)
                        intTargetIdx = lstThumbnail.Items.Count;
                    else if (intTargetIdx <= 0)
                        intTargetIdx = lstThumbnail.SelectedIndex + 1;
                    // The one-based value is converted to a zero-based index. A value above the
                    // count lands on the last item, and a value of 0 or less falls back to the
                    // current selection. For example, 12 with 8 items gives index 7.
                    intTargetIdx -= 1;

                    //挿入ページは非選択に出来ないので、有効ページを調べて近くを選択させる
                    if ((lstThumbnail.Items[intTargetIdx] as PrThumbnailListItem).EmfFile.IsPrint)
                    {
                        //有効ページを選択
                        lstThumbnail.SelectedIndex = intTargetIdx;
                    }
                    else
                    {
                        bool bolIsMinus = false;
                        bool bolIsOver = false;
                        // When the requested page is not printable, the loop looks outward one
                        // step at a time, first after and then before, so a tie in distance
                        // prefers the later page. The bound is the larger distance to either end,
                        // which is enough to reach every item. With 5 items, target 2 unprintable,
                        // 3 unprintable and 1 printable, the p = 1 pass selects index 1.
                        int intLoopCnt = Math.Max(intTargetIdx, lstThumbnail.Items.Count - intTargetIdx);
                        int intTmpNextSelect;
                        for (int p = 1; p <= intLoopCnt; p++)
                        {
                            intTmpNextSelect = intTargetIdx + p;

                            // Once a step passes the end it stays past the end for larger p, so
                            // the flag only ever goes from false to true and forward checks stop
                            // from then on.
                            if (intTmpNextSelect >= lstThumbnail.Items.Count)
                                bolIsOver = true;

                            if ((!bolIsOver) && (lstThumbnail.Items[intTmpNextSelect] as PrThumbnailListItem).EmfFile.IsPrint)
                            {
                                intTargetIdx = intTmpNextSelect;
                                lstThumbnail.SelectedIndex = intTmpNextSelect;
                                break;
                            }

                            // The same step is then tried below the target. Going under 0 sets its
                            // own flag, and the loop stops early once both directions have run
                            // out.
                            intTmpNextSelect = intTargetIdx - p;
                            if (intTmpNextSelect < 0)
                                bolIsMinus = true;

                            if ((!bolIsMinus) && (lstThumbnail.Items[intTmpNextSelect] as PrThumbnailListItem).EmfFile.IsPrint)
                            {
                                intTargetIdx = intTmpNextSelect;
                                lstThumbnail.SelectedIndex = intTmpNextSelect;
                                break;
                            }

                            if (bolIsOver && bolIsMinus)
                            {
                                break;
                            }
                        }
                    }
                }

                // The box is rewritten with the page actually chosen, and the index is stored as
                // the fallback for a later empty entry. If no printable page exists, the selection
                // is left unchanged but the box shows the requested page.
                txtCurrentPage.Text = (intTargetIdx + 1).ToString();
                m_intBeforeCurrentPageIdx = intTargetIdx;
            }
        }

        //空白ページのサムネイル作成
        PrThumbnailListItem CreateBlankThumbnailItem()
        {
            // A blank inserted page is always printable, has no EMF path and no image, and uses a
            // fixed 72 by 102 thumbnail size.
            return new PrThumbnailListItem() { EmfFile = new PrPrintControlEmfFileForWindow() { IsInsertPage = true, IsPrint = true, EmfPath = null }, ThumbnailWidth = 72, ThumbnailHeight = 102, ThumbnailImage = null };
        }

        /// <summary>
        /// 先頭、最終頁ボタンの有効、無効を決める
        /// </summary>
        void UpdatePageMoveInfo()
        {
            try
            {
                // SelectedIndex is -1 with nothing selected, so the box then shows 0.
                txtCurrentPage.Text = (lstThumbnail.SelectedIndex + 1).ToString();

                if (lstThumbnail.SelectedItem != null)
                {
                    PrThumbnailListItemCollection _itemCollection = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                    PrThumbnailListItem _item = lstThumbnail.SelectedItem as PrThumbnailListItem;

                    // Only printable items count for navigation. The previous button is disabled
                    // when the selection is the first printable item, and the next button when it
                    // is the last. The comparison is by reference, so an unprintable selection
                    // leaves both enabled as long as printable pages exist.
                    IEnumerable<PrThumbnailListItem> _items = _itemCollection.Where<PrThumbnailListItem>((_printItem) => { return _printItem.EmfFile.IsPrint; });
                    int intCount = _items.Count<PrThumbnailListItem>();

                    btnPrevPage.IsEnabled = (intCount != 0 && _items.First<PrThumbnailListItem>() != _item);
                    btnMextPage.IsEnabled = (intCount != 0 && _items.Last<PrThumbnailListItem>() != _item);
                }
                else
                {
                    btnPrevPage.IsEnabled = false;
                    btnMextPage.IsEnabled = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves every printable page as a series of image files, one file per sheet, each sheet
        /// holding up to LayoutCount pages. The format comes from the path's extension through
        /// GetImageFormat. Overwrite prompts, progress and the final message all go through the
        /// progress dialog on the dispatcher.
        /// </summary>
        void ExportImageAllProc(object _obj)
        {
            // Becomes true when the semaphore is released in the completion block, so the finally
            // block does not release it a second time.
            bool _bolIsSemReleased = false;
            try
            {
                string _strFilePath = _obj as string;
                if (_strFilePath != null)
                {
                    // Holds the print control data semaphore for the whole export, so other work
                    // that waits on it cannot change the layout while sheets are rendered.
                    m_semPrintControlDataSync.WaitOne();

                    SetCursor(Cursors.Wait);

                    PrPrintControlData _data = null;
                    List<int> _lstAllDrawEmfPages = null;
                    Exception _errInvoke = null;

                    bool _bolIsPreviewLandscape = false;
                    string _strMsg = "画像ファイルを保存中です。\r\nしばらくお待ちください。";
                    int _intLoopCnt = 0;
                    // The window is disabled and the data read happens on the dispatcher. Any
                    // exception inside the delegate is captured and rethrown below on this thread,
                    // so the outer catch logs it and shows the error box.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            //プログレスバー表示
                            this.IsEnabled = false;

                            m_dlgProgress = new PrPrintProgressDlg(ePrProgressDlgType.Export, _strMsg);
                            try
                            {
                                // If the window cannot own the dialog, the dialog is centred on
                                // the screen instead, and a failure there is ignored too.
                                m_dlgProgress.Owner = this;
                            }
                            catch
                            {
                                try
                                {
                                    m_dlgProgress.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                catch
                                {
                                }
                            }
                            m_dlgProgress.Title = "Print Expert - 保存";
                            m_dlgProgress.Show();

                            _data = GetPreviewPrintControlData(false, true, false);
                            _bolIsPreviewLandscape = _data.LayoutLandscape;
                            _lstAllDrawEmfPages = GetAllDrawEmfPages(true, true, false);
                            // Sheet count is a ceiling division of the pages by the layout size.
                            // For example, 7 pages at 2 per sheet give (7 + 1) / 2 = 4 sheets, and
                            // the last sheet holds only the seventh page. A LayoutCount of 0
                            // throws here and ends in the error box.
                            _intLoopCnt = (_lstAllDrawEmfPages.Count + _data.LayoutCount - 1) / _data.LayoutCount;
                        }
                        catch (Exception _err)
                        {
                            _errInvoke = _err;
                        }
                    }));

                    if (_errInvoke != null)
                    {
                        throw _errInvoke;
                    }

                    // The directory and the name without its extension are used to build the names
                    // of every sheet after the first.
                    string _strBaseFileNameNoExt = Path.Combine(Path.GetDirectoryName(_strFilePath), Path.GetFileNameWithoutExtension(_strFilePath));
                    string _strBaseExt = Path.GetExtension(_strFilePath);
                    ImageFormat _format = GetImageFormat(_strFilePath);

                    PrDrawPreview _preview = new PrDrawPreview(_data, PrUnitType.Pixel, false);
                    _preview.FillWhite = true;

                    // For a landscape layout the paper's longer side becomes Width and the shorter
                    // side Height. RawKind is set to 0 along with the swap.
                    if (_bolIsPreviewLandscape)
                    {
                        int intSwap;
                        intSwap = Math.Max(_data.PaperSizeInf.Width, _data.PaperSizeInf.Height);
                        int intSwap2 = Math.Min(_data.PaperSizeInf.Width, _data.PaperSizeInf.Height);
                        _data.PaperSizeInf.RawKind = 0;
                        _data.PaperSizeInf.Width = intSwap;
                        _data.PaperSizeInf.Height = intSwap2;
                    }

                    bool _bolIsSaved = false;

                    ePrExportOperationType _type = ePrExportOperationType.Export;

                    // Each pass handles one sheet i. It picks the file name, asks about
                    // overwriting when needed, renders or skips the sheet, and then advances the
                    // progress dialog.
                    for (int i = 0; i < _intLoopCnt; i++)
                    {
                        // The first sheet goes to the chosen path and later sheets add a one-based
                        // suffix. For example, C:\out\scan.png is followed by C:\out\scan_2.png
                        // and C:\out\scan_3.png.
                        string _strSaveFilePath = (i == 0 ? _strFilePath : string.Format("{0}_{1}{2}", _strBaseFileNameNoExt, i + 1, _strBaseExt));

                        // Once the user picks AllOverwrite it stays in force, and no later sheet
                        // checks for an existing file. Any other choice resets to Export for the
                        // next sheet, so each existing file is asked about separately.
                        if (_type != ePrExportOperationType.AllOverwrite)
                        {
                            _type = ePrExportOperationType.Export;
                            if (File.Exists(_strSaveFilePath))
                            {
                                // The prompt is modal on the dispatcher, so this thread waits for
                                // the answer. Cancel ends the loop, and any other answer is taken
                                // from ExOperateType.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    _type = ePrExportOperationType.AllOverwrite;
                                    //上書きファイル数＞1なら[全て上書き]を有効にする
                                    if (_intLoopCnt > 1)
                                    {
                                        // The overwrite-all button is offered only when there is
                                        // more than one sheet, and it is turned off again after
                                        // every prompt.
                                        m_dlgProgress.IsEnabledOverWriteAllBut = true;
                                    }

                                    if (m_dlgProgress.ShowDialogExport(string.Format(@"'{0}'は既に存在しています。'上書き'しますか？", _strSaveFilePath)) == ePDRRS.Cancel)
                                    {
                                        _type = ePrExportOperationType.Cancel;
                                    }
                                    else
                                    {
                                        _type = m_dlgProgress.ExOperateType;
                                    }
                                    m_dlgProgress.IsEnabledOverWriteAllBut = false;   //[全て上書き]を無効化
                                }));
                            }
                        }

                        if (_type == ePrExportOperationType.Cancel)
                        {
                            break;
                        }
                        else if (_type == ePrExportOperationType.TIFFPageReduce || _type == ePrExportOperationType.SaveButSkip)
                        {
                            // For these choices the sheet is not written, but the loop goes on and
                            // progress still advances.
                            ;
                        }
                        else
                        {
                            List<int> _lstEmfPages = new List<int>();
                            for (int j = 0; j < _data.LayoutCount; j++)
                            {
                                // Sheet i takes pages LayoutCount * i through LayoutCount * i +
                                // LayoutCount - 1 from the full list, stopping early at the end of
                                // the list on the last sheet.
                                int intIdx = _data.LayoutCount * i + j;
                                if (intIdx >= _lstAllDrawEmfPages.Count)
                                {
                                    break;
                                }
                                _lstEmfPages.Add(_lstAllDrawEmfPages[intIdx]);
                            }

                            // The bitmap is disposed after each save, so only one rendered sheet
                            // is held in memory at a time.
                            using (Bitmap _imgExport = _preview.CreatePreview(_lstEmfPages, i, 0, true, true))
                            {
                                _imgExport.Save(_strSaveFilePath, _format);
                                _bolIsSaved = true;
                            }
                        }

                        Dispatcher.Invoke(new Action(() =>
                        {
                            //進捗バー
                            m_dlgProgress.ProgressBarMaximum = _intLoopCnt;
                            m_dlgProgress.ProgressBarValue = i + 1;
                            //残り部数
                            int _rmCnt = (_intLoopCnt - i - 1);
                            //残り時間
                            TimeSpan _rmTime = new TimeSpan(0, _rmCnt / 60, _rmCnt % 60);
                            // The TimeSpan is built from the remaining sheet count as minutes and
                            // seconds and then summed back into seconds. The shown seconds
                            // therefore equal the number of sheets still to save. For example, 75
                            // remaining becomes 1 minute 15 seconds and then 75.
                            string _TimeInfo = string.Format("（残り時間 {0}秒）", _rmTime.Hours * 3600 + _rmTime.Minutes * 60 + _rmTime.Seconds);
                            m_dlgProgress.Text = string.Format("{0}\r\n{1}/{2} ページ目を保存中です。{3}\r\n最後のページを保存すると自動的に終了します。", _strMsg, i + 1, _intLoopCnt, _TimeInfo);

                        }));
                    }

                    // The completion block runs on the dispatcher. The last folder is recorded
                    // only if at least one sheet was written, and the dialog is closed before the
                    // result message.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (_bolIsSaved)
                        {
                            try
                            {
                                m_UserSettings.LastSavedFolder = Path.GetDirectoryName(_strFilePath);
                            }
                            catch
                            {
                            }
                        }

                        try
                        {
                            if (m_dlgProgress != null)
                            {
                                try
                                {
                                    m_dlgProgress.WindowClose();
                                }
                                catch
                                {
                                }
                                m_dlgProgress = null;
                            }

                            // The semaphore is released before the result message box, so other
                            // work waiting on it does not have to wait for the user to dismiss the
                            // box.
                            m_semPrintControlDataSync.Release();
                            _bolIsSemReleased = true;

                            // The "all done" message appears only when StatusOut returns OK for
                            // the final operation type.
                            if (StatusOut(_type) == ePDRRS.OK)
                            {
                                System.Windows.MessageBox.Show(this, "全て処理が終わりました", "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        catch
                        {
                        }

                        SetCursor(null);
                    }));
                }
            }
            catch (Exception _err)
            {
                // The error is written to the event log with an "e " prefix and then shown in a
                // message box, with its message appended to the fixed text.
                string _strMsg = "画像ファイルの保存中にエラーが発生しました。\r\n" + _err.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _strMsg);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        System.Windows.MessageBox.Show(this, _strMsg, "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch
                    {
                    }

                    SetCursor(null);
                }));
            }
            finally
            {
                // Releases the semaphore here when the completion block did not, for example after
                // an exception.
                if (!_bolIsSemReleased)
                {
                    m_semPrintControlDataSync.Release();
                }

                // Cleanup runs on every path. It closes the dialog if it is still open, re-enables
                // the window and resets the cursor.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (m_dlgProgress != null)
                        {
                            try
                            {
                                m_dlgProgress.WindowClose();
                            }
                            catch
                            {
                            }
                            m_dlgProgress = null;
                        }
                        this.IsEnabled = true;
                    }
                    catch
                    { }
                }));

                SetCursor(null);
            }
        }

        /// <summary>
        /// Writes every printable page to the chosen path, one sheet per pass with up to
        /// LayoutCount pages each. It follows the same locking, progress and cleanup steps as
        /// ExportImageAllProc.
        /// </summary>
        void ExportPDFProc(object _obj)
        {
            bool _bolIsSemReleased = false;
            try
            {
                string _strFilePath = _obj as string;
                if (_strFilePath != null)
                {
                    m_semPrintControlDataSync.WaitOne();

                    SetCursor(Cursors.Wait);

                    // The id returned here is passed to qp.RemoveDocument after the loop.
                    int pdflibrary = qp.NewDocument();

                    PrPrintControlData _data = null;
                    List<int> _lstAllDrawEmfPages = null;
                    Exception _errInvoke = null;

                    bool _bolIsPreviewLandscape = false;
                    string _strMsg = "PDFファイルを保存中です。\r\nしばらくお待ちください。";
                    int _intLoopCnt = 0;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            //プログレスバー表示
                            this.IsEnabled = false;
                            m_dlgProgress = new PrPrintProgressDlg(ePrProgressDlgType.Export, _strMsg);
                            try
                            {
                                m_dlgProgress.Owner = this;
                            }
                            catch
                            {
                                try
                                {
                                    m_dlgProgress.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                catch
                                {
                                }
                            }
                            m_dlgProgress.Title = "Print Expert - 保存";
                            m_dlgProgress.Show();

                            _data = GetPreviewPrintControlData(false, true, false);
                            _bolIsPreviewLandscape = _data.LayoutLandscape;
                            _lstAllDrawEmfPages = GetAllDrawEmfPages(true, true, false);
                            // The sheet count uses the same ceiling division as the image export.
                            // For example, 5 pages at 4 per sheet give 2 sheets.
                            _intLoopCnt = (_lstAllDrawEmfPages.Count + _data.LayoutCount - 1) / _data.LayoutCount;
                        }
                        catch (Exception _err)
                        {
                            _errInvoke = _err;
                        }
                    }));

                    if (_errInvoke != null)
                    {
                        throw _errInvoke;
                    }

                    string _strBaseFileNameNoExt = Path.Combine(Path.GetDirectoryName(_strFilePath), Path.GetFileNameWithoutExtension(_strFilePath));
                    string _strBaseExt = Path.GetExtension(_strFilePath);
                    ImageFormat _format = GetImageFormat(_strFilePath);

                    PrDrawPreview _preview = new PrDrawPreview(_data, PrUnitType.Pixel, false);
                    _preview.FillWhite = true;

                    if (_bolIsPreviewLandscape)
                    {
                        int intSwap;
                        intSwap = Math.Max(_data.PaperSizeInf.Width, _data.PaperSizeInf.Height);
                        int intSwap2 = Math.Min(_data.PaperSizeInf.Width, _data.PaperSizeInf.Height);
                        _data.PaperSizeInf.RawKind = 0;
                        _data.PaperSizeInf.Width = intSwap;
                        _data.PaperSizeInf.Height = intSwap2;
                    }
                    // Width and height are scaled by 72 / 100 in integer arithmetic, which
                    // truncates. For example, 827 by 1169 gives 595 by 841. The swap above has
                    // already run, so a landscape layout passes its longer side as the width.
                    qp.SetPageDimensions(_data.PaperSizeInf.Width * 72 / 100, _data.PaperSizeInf.Height * 72 / 100);

                    bool _bolIsSaved = false;

                    ePrExportOperationType _type = ePrExportOperationType.Export;

                    for (int i = 0; i < _intLoopCnt; i++)
                    {
                        // Every sheet after the first starts a new page with qp.NewPage, so sheet
                        // i is page i + 1 in the one output.
                        if (i != 0)
                        {
                            qp.NewPage();
                        }

                        qp.CompressImages(1);
                        qp.CompressFonts(1);
                        qp.SetPrecision(2);
                        qp.SetJPEGQuality(1);

                        // The PDF is saved once, to the chosen path, so only the first sheet checks
                        // for an existing file.
                        string _strSaveFilePath = (i == 0 ? _strFilePath : string.Format("{0}_{1}{2}", _strBaseFileNameNoExt, i + 1, _strBaseExt));

                        if (_type != ePrExportOperationType.AllOverwrite)
                        {
                            _type = ePrExportOperationType.Export;
                            if (i == 0 && File.Exists(_strSaveFilePath))
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    _type = ePrExportOperationType.AllOverwrite;
 
                                    //上書きファイル数＞1なら[全て上書き]を有効にする
                                    if (_intLoopCnt > 1)
                                    {
                                        m_dlgProgress.IsEnabledOverWriteAllBut = true;
                                    }

                                    if (m_dlgProgress.ShowDialogExport(string.Format(@"'{0}'は既に存在しています。'上書き'しますか？", _strSaveFilePath)) == ePDRRS.Cancel)
                                    {
                                        _type = ePrExportOperationType.Cancel;
                                    }
                                    else
                                    {
                                        _type = m_dlgProgress.ExOperateType;
                                    }
                                    m_dlgProgress.IsEnabledOverWriteAllBut = false;   //[全て上書き]を無効化
                                }));
                            }
                        }

                        // Skipping the one file leaves it as it is, the same as cancelling.
                        if (_type == ePrExportOperationType.Cancel || _type == ePrExportOperationType.SaveButSkip)
                        {
                            break;
                        }
                        else if (_type == ePrExportOperationType.TIFFPageReduce || _type == ePrExportOperationType.SaveButSkip)
                        {
                            ;
                        }
                        else
                        {
                            // Sheet i takes the same slice of the page list as in the image
                            // export, LayoutCount pages from LayoutCount * i.
                            List<int> _lstEmfPages = new List<int>();
                            for (int j = 0; j < _data.LayoutCount; j++)
                            {
                                int intIdx = _data.LayoutCount * i + j;
                                if (intIdx >= _lstAllDrawEmfPages.Count)
                                {
                                    break;
                                }
                                _lstEmfPages.Add(_lstAllDrawEmfPages[intIdx]);
                            }

                            // _loadEMFAsImage is passed through together with the page slice and
                            // the sheet index.
                            _preview.CreatePDFPage(qp, _lstEmfPages, i, 0, true, true, _loadEMFAsImage);
                            _bolIsSaved = true;
                        }

                        Dispatcher.Invoke(new Action(() =>
                        {
                            //進捗バー
                            m_dlgProgress.ProgressBarMaximum = _intLoopCnt;
                            m_dlgProgress.ProgressBarValue = i + 1;
                            //残り部数
                            int _rmCnt = (_intLoopCnt - i - 1);
                            //残り時間
                            TimeSpan _rmTime = new TimeSpan(0, _rmCnt / 60, _rmCnt % 60);
                            string _TimeInfo = string.Format("（残り時間 {0}秒）", _rmTime.Hours * 3600 + _rmTime.Minutes * 60 + _rmTime.Seconds);
                            m_dlgProgress.Text = string.Format("{0}\r\n{1}/{2} ページ目を保存中です。{3}\r\n最後のページを保存すると自動的に終了します。", _strMsg, i + 1, _intLoopCnt, _TimeInfo);

                        }));
                    }

                    // The document is compressed and saved only after the loop, and only when a
                    // sheet was drawn, so a cancelled or skipped file is left untouched.
                    if (_bolIsSaved)
                    {
                        qp.CompressContent();
                        qp.SaveToFile(_strFilePath);
                    }
                    // RemoveDocument is called with the id from NewDocument whether or not
                    // anything was saved.
                    qp.RemoveDocument(pdflibrary);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (m_dlgProgress != null)
                            {
                                try
                                {
                                    m_dlgProgress.WindowClose();
                                }
                                catch
                                {
                                }
                                m_dlgProgress = null;
                            }

                            m_semPrintControlDataSync.Release();
                            _bolIsSemReleased = true;

                            // The window is made visible before the result message, which is owned
                            // by the application's main window instead of this one.
                            this.Visibility = Visibility.Visible;
                            if (StatusOut(_type) == ePDRRS.OK)
                            {
                                System.Windows.MessageBox.Show(Application.Current.MainWindow, "全て処理が終わりました", "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        catch
                        {
                        }
                    }));
                }
            }
            catch (Exception _err)
            {
                string _strMsg = "PDFファイルの保存中にエラーが発生しました。\r\n" + _err.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _strMsg);

                // Unlike the image export, the error path does not reset the cursor here; the
                // finally block does it.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        System.Windows.MessageBox.Show(this, _strMsg, "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch
                    {
                    }
                }));
            }
            finally
            {
                if (!_bolIsSemReleased)
                {
                    m_semPrintControlDataSync.Release();
                }

                // Closes any dialog still open and re-enables the window. The cursor is then reset
                // outside the dispatcher.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (m_dlgProgress != null)
                        {
                            try
                            {
                                m_dlgProgress.WindowClose();
                            }
                            catch
                            {
                            }
                            m_dlgProgress = null;
                        }
                        this.IsEnabled = true;
                    }
                    catch
                    { }
                }));

                SetCursor(null);
            }
        }

        /// <summary>
        /// Saves only the current preview as one image file. The format comes from the path's
        /// extension, through GetImageFormat.
        /// </summary>
        void ExportPreviewImageProc(object _obj)
        {
            // Becomes true once the completion block releases the semaphore, so the finally block
            // skips a second release.
            bool _bolIsSemReleased = false;
            try
            {
                string _strFilePath = _obj as string;
                if (_strFilePath != null)
                {
                    m_semPrintControlDataSync.WaitOne();

                    SetCursor(Cursors.Wait);

                    PrPrintControlData _data = null;
                    Exception _errInvoke = null;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            //プログレスバー表示
                            this.IsEnabled = false;

                            m_dlgProgress = new PrPrintProgressDlg(ePrProgressDlgType.Export, "画像ファイルを保存中です。\r\nしばらくお待ちください。");
                            try
                            {
                                m_dlgProgress.Owner = this;
                            }
                            catch
                            {
                                try
                                {
                                    m_dlgProgress.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                catch
                                {
                                }
                            }
                            m_dlgProgress.Title = "Print Expert - 保存";
                            m_dlgProgress.Show();

                            // Only the print control data is read on the dispatcher. The bitmap
                            // itself is built on this thread by CreatePreviewBmp.
                            _data = GetPreviewPrintControlData(false, true, false);
                        }
                        catch (Exception _err)
                        {
                            _errInvoke = _err;
                        }
                    }));

                    if (_errInvoke != null)
                    {
                        throw _errInvoke;
                    }

                    using (Bitmap _imgExport = CreatePreviewBmp(_data, true, false, true, true))
                    {
                        // A null bitmap is turned into an exception, so it ends in the error box
                        // instead of saving nothing.
                        if (_imgExport == null)
                        {
                            throw new Exception("保存するイメージが作成できませんでした。");
                        }
                        _imgExport.Save(_strFilePath, GetImageFormat(_strFilePath));
                    }

                    // On success the folder is recorded as the last one saved to. Then the dialog
                    // closes, the semaphore is released and the confirmation box is shown, in that
                    // order.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            m_UserSettings.LastSavedFolder = Path.GetDirectoryName(_strFilePath);
                        }
                        catch
                        {
                        }

                        try
                        {
                            if (m_dlgProgress != null)
                            {
                                try
                                {
                                    m_dlgProgress.WindowClose();
                                }
                                catch
                                {
                                }
                                m_dlgProgress = null;
                            }

                            // Released before the confirmation box, so waiting work can go on
                            // while the box is open.
                            m_semPrintControlDataSync.Release();
                            _bolIsSemReleased = true;

                            System.Windows.MessageBox.Show(this, "画像ファイルに保存しました。", "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        catch
                        {
                        }
                    }));
                }
            }
            catch (Exception _err)
            {
                string _strMsg = "画像ファイルの保存中にエラーが発生しました。\r\n" + _err.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _strMsg);

                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        System.Windows.MessageBox.Show(this, _strMsg, "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch
                    {
                    }
                }));
            }
            finally
            {
                // Covers failures before the completion block, which did not release the
                // semaphore.
                if (!_bolIsSemReleased)
                {
                    m_semPrintControlDataSync.Release();
                }

                // Always runs. It closes a leftover dialog, re-enables the window and resets the
                // cursor.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (m_dlgProgress != null)
                        {
                            try
                            {
                                m_dlgProgress.WindowClose();
                            }
                            catch
                            {
                            }
                            m_dlgProgress = null;
                        }
                        this.IsEnabled = true;
                    }
                    catch
                    { }
                }));

                SetCursor(null);
            }
        }

        /// <summary>
        /// Builds a file dialog filter from the installed GDI+ image encoders, one "description
        /// ファイル (ext)|ext|" pair each, using only the first lowercased extension of each encoder
        /// and ending with an all-files entry. On return _intPngIdx holds the zero-based position
        /// of the PNG encoder among the encoders, or the encoder count if none lists exactly *.png.
        /// </summary>
        string GetSaveExtentions(ref int _intPngIdx)
        {
            string strRet = "";
            bool bolPngSearch = true;
            int intIdx = 0;
            foreach (ImageCodecInfo codecInfo in ImageCodecInfo.GetImageEncoders())
            {
                // Only the first pattern of a list such as "*.JPG;*.JPEG;*.JPE" is used,
                // lowercased to "*.jpg", both as the label text and as the filter.
                strRet += string.Format("{0} ファイル ({1})|{1}|", codecInfo.FormatDescription, codecInfo.FilenameExtension.Split(';')[0].ToLower());
                if (bolPngSearch)
                {
                    // intIdx counts the encoders before PNG and stops counting once PNG is found.
                    // This count is what ends up in _intPngIdx.
                    if (codecInfo.FilenameExtension.ToLower() == "*.png")
                    {
                        bolPngSearch = false;
                    }
                    else
                    {
                        intIdx++;
                    }
                }

                _intPngIdx++;
            }
            _intPngIdx++;   //TIFF対応によるインデックスセーブ
            strRet += "すべてのファイル (*.*)|*.*";
            // The counts added to _intPngIdx inside and after the loop are replaced here by
            // intIdx.
            _intPngIdx = intIdx;
            return strRet;
        }

        /// <summary>
        /// Builds the same kind of encoder filter, but each entry starts with a separator and the
        /// all-files entry has no space before "(*.*)". _intPngIdx is increased by the number of
        /// encoders before PNG instead of being assigned, so the caller's starting value matters.
        /// </summary>
        string GetImageExtensions(ref int _intPngIdx)
        {
            string strRet = "";
            bool bolPngSearch = true;
            foreach (ImageCodecInfo codecInfo in ImageCodecInfo.GetImageEncoders())
            {
                // Entries start with "|" so they can simply be appended. The leading separator is
                // removed at the end.
                strRet += string.Format("|{0} ファイル ({1})|{1}", codecInfo.FormatDescription, codecInfo.FilenameExtension.Split(';')[0].ToLower());
                if (bolPngSearch)
                {
                    if (codecInfo.FilenameExtension.ToLower() == "*.png")
                    {
                        bolPngSearch = false;
                    }
                    else
                    {
                        _intPngIdx++;
                    }
                }
            }
            strRet += "|すべてのファイル(*.*)|*.*";
            // Removes the single leading "|", so the result starts with the first encoder's
            // description.
            return strRet.Substring(1);
        }

        /// <summary>
        /// Maps a path's extension, in any case, to a GDI+ image format. For example, "Scan.JPG"
        /// gives Jpeg.
        /// </summary>
        ImageFormat GetImageFormat(string _strFilePath)
        {
            switch (System.IO.Path.GetExtension(_strFilePath).ToLower())
            {
                case ".bmp":
                    return ImageFormat.Bmp;
                case ".gif":
                    return ImageFormat.Gif;
                case ".jpg":
                    return ImageFormat.Jpeg;
                case ".png":
                    return ImageFormat.Png;
                case ".tif":
                    return ImageFormat.Tiff;
            }
            // Any other extension, including ".jpeg", ".tiff" or none, saves as BMP.
            return ImageFormat.Bmp;
        }

        //プレビューウィンドウに合わせての拡大率計算
        void FitPreviewZoom()
        {
            // Fits the whole page when the fit-zoom button is checked, and also when neither fit
            // button is checked. Only fit-width checked with fit-zoom unchecked fits the width
            // alone.
            FitPreviewZoom((btnFitZoom.IsChecked.Value || (!btnFitZoom.IsChecked.Value && !btnFitWidth.IsChecked.Value)));
        }

        /// <summary>
        /// Sets the zoom slider so the preview canvas fits the scroll viewer, keeping a 40-pixel
        /// margin. The zoom is 100 when the preview is hidden, there are no thumbnails or nothing
        /// is selected.
        /// </summary>
        void FitPreviewZoom(bool _bolIsFitWindowSize)
        {
            try
            {
                // m_bolIsZoomInput is false while this method sets the slider, and the finally
                // block sets it back to true even when the calculation throws.
                m_bolIsZoomInput = false;
                double dblZoomValue = 100;

                if ((grdPreview.Visibility == System.Windows.Visibility.Visible) && (lstThumbnail.Items.Count != 0) && (lstThumbnail.SelectedIndex != -1))
                {
                    if (_bolIsFitWindowSize)
                    {
                        //ページの横長からの計算は拡大率が小さい方に合わせる
                        if ((scrlViewer.ActualWidth / grdPreviewCanvas.Width) < (scrlViewer.ActualHeight / grdPreviewCanvas.Height))
                        {
                            // The smaller of the two ratios wins, so the page fits in both
                            // directions. For example, a 840 by 600 viewer and an 800 by 1100
                            // canvas give ratios of 1.05 and 0.55, so the height is used: (600 -
                            // 40) / 1100 * 100, about 50.9.
                            dblZoomValue = ((scrlViewer.ActualWidth - 40) / grdPreviewCanvas.Width) * 100;
                        }
                        else
                        {
                            dblZoomValue = ((scrlViewer.ActualHeight - 40) / grdPreviewCanvas.Height) * 100;
                        }
                    }
                    else
                    {
                        //横幅優先は縦の長さが関係ないので激はやな計算
                        dblZoomValue = ((scrlViewer.ActualWidth - 40) / grdPreviewCanvas.Width) * 100;
                    }
                }
                // The value is not clamped here, so the slider's own range limits it.
                srdZoom.Value = dblZoomValue;
            }
            catch
            { }
            finally
            {
                m_bolIsZoomInput = true;
            }
        }

        //ステータスバーの更新

        //有効ページ：時の処理
        void SetStatusBarEnabledPrintCount()
        {
            // Counts printable thumbnails under a lock on typeof(PrThumbnailListItemCollection),
            // the same lock object used by SetStatusBarPrintPaperCount. Entry is logged with a "d
            // " prefix.
            try
            {
                lock (typeof(PrThumbnailListItemCollection))
                {
                    SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : SetStatusBarEnabledPrintCount()");
                    PrThumbnailListItemCollection _itemCollection = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                    // A DataContext that is not a thumbnail collection counts as 0 printable
                    // pages.
                    int intCount = _itemCollection != null ? _itemCollection.Count<PrThumbnailListItem>((_item) => { return _item.EmfFile.IsPrint; }) : 0;
                    lblEnablePageCount.Content = string.Format("有効ページ: {0}", intCount);
                }

            }
            catch
            {
                // On any error the label keeps its prefix with no number, so an empty count is
                // shown instead of a stale one.
                lblEnablePageCount.Content = @"有効ページ: ";
            }
        }

        //印刷枚数：時の処理
        void SetStatusBarPrintPaperCount()
        {
            try
            {
                // Printed sheets are the printable pages divided by LayoutCount times a slide
                // factor, rounded up. The factor is 2 when DuplexFlag is set or the
                // bindAllocBooklet resource is true, and 1 otherwise.
                int intClo = LayoutCount;
                int intSlide = 1;

                if (DuplexFlag)
                {
                    intSlide = 2;
                }
                else
                {
                    //両面印刷の時は1ページ当たり半分に分ける
                    PrBoolData _objBindAllocBooklet = this.FindResource("bindAllocBooklet") as PrBoolData;
                    // A missing bindAllocBooklet resource leaves the factor at 1.
                    if (_objBindAllocBooklet != null)
                    {
                        if (_objBindAllocBooklet.BoolData)
                        {
                            intSlide = 2;
                        }
                    }
                }

                lock (typeof(PrThumbnailListItemCollection))
                {
                    SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : SetStatusBarPrintPaperCount()");
                    PrThumbnailListItemCollection _itemCollection = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                    // For example, 9 printable pages with 2 pages per side and duplex give ceil(9
                    // / 4) = 3 sheets. The division is done in double, so the rounding happens
                    // before the cast.
                    int intPrintCount = (int)Math.Ceiling(_itemCollection.Count<PrThumbnailListItem>((_item) => { return _item.EmfFile.IsPrint; }) / (double)(intClo * intSlide));
                    lblPrintCount.Content = string.Format("印刷枚数: {0}", intPrintCount);
                }
            }
            catch
            {
                // Any failure, including a DataContext that is not a thumbnail collection, leaves
                // the label showing only its prefix.
                lblPrintCount.Content = @"印刷枚数: ";
            }
        }

        #endregion
    }
}
