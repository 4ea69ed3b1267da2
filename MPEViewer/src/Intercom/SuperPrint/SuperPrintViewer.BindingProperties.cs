/*
 * Handles the preview window's zoom and page-navigation controls and exposes the properties its
 * bindings use. Most properties forward to one of three settings holders (m_UserSettings,
 * m_UPSettings, m_PrinterSettings). Getters return fixed defaults when a holder is null. Setters
 * raise PropertyChanged only on a real change and report most failures by logging and showing a
 * message box instead of throwing. The zoom handlers share the m_bolIsZoomInput flag to tell a
 * user-driven slider move from a fit operation. Changing the selected printer saves the previous
 * printer's settings, loads the new printer's, turns off booklet or duplex output when the new
 * printer cannot print two-sided, and redraws the preview.
 */
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Intercom.SuperPrint
{
    public partial class SuperPrintViewer : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Mirrors the slider value into the zoom text box. When the change comes from the user
        /// (m_bolIsZoomInput true), it also drops any fit mode: both fit buttons are unchecked and
        /// ZoomMode becomes 0, the manual value that the UserSettings setter maps to neither fit
        /// button.
        /// </summary>
        private void srdZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                SetCursor(Cursors.Wait);

                // The "#" custom format rounds to a whole number and prints nothing for zero. For
                // example, 87.6 shows as "88" and 0 leaves the box empty.
                txtZoom.Text = srdZoom.Value.ToString("#");

                // The fit-button handlers clear this flag around FitPreviewZoom. If the fit moves
                // the slider, this handler then leaves the fit buttons and ZoomMode alone.
                if (m_bolIsZoomInput)
                {
                    // The slider can raise ValueChanged while the window's XAML is still being
                    // loaded, before later named controls are assigned, so each control is
                    // null-checked first.
                    if (btnFitZoom != null)
                    {
                        btnFitZoom.IsChecked = false;
                    }
                    if (btnFitWidth != null)
                    {
                        btnFitWidth.IsChecked = false;
                    }
                    if (m_UserSettings != null)
                    {
                        m_UserSettings.ZoomMode = 0;
                    }
                }

            }
            catch (Exception ex)
            {
                string strErrorMsg = "ズームの変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                MessageBox.Show(this, strErrorMsg, "Print Expert - ズームの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Passing null restores the default cursor. This sits in finally, so the wait
                // cursor is cleared even when the zoom update throws.
                SetCursor(null);
            }
        }

        /// <summary>
        /// Runs when the fit-to-width toggle becomes checked. It records ZoomMode 1 and fits the
        /// preview. The flag is cleared first so the slider handler does not treat the resulting
        /// zoom change as manual input and uncheck this button again.
        /// </summary>
        private void btnFitWidth_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);

                if ((bool)btnFitWidth.IsChecked)
                {
                    m_bolIsZoomInput = false;
                    m_UserSettings.ZoomMode = 1;
                    // The argument picks the kind of fit. This handler passes false; the fit-whole
                    // handler relies on the parameter's default; the printer setter passes the
                    // fit-whole button's state.
                    FitPreviewZoom(false);
                }

            }
            catch (Exception ex)
            {
                string strErrorMsg = "ズームの変更に失敗しました。\r\n" + ex.Message;
                MessageBox.Show(this, strErrorMsg, "Print Expert - ズームの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // The flag is restored in finally, so later slider moves count as user input again
                // even if the fit failed.
                m_bolIsZoomInput = true;
                SetCursor(null);
            }
        }

        /// <summary>
        /// Counterpart of the fit-to-width handler for fitting the whole page. It stores ZoomMode
        /// 2, which the UserSettings setter maps back to this button, and keeps m_bolIsZoomInput
        /// false during the fit.
        /// </summary>
        private void btnFitZoom_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                if ((bool)btnFitZoom.IsChecked)
                {
                    m_bolIsZoomInput = false;
                    m_UserSettings.ZoomMode = 2;
                    FitPreviewZoom();
                }

            }
            catch (Exception ex)
            {
                string strErrorMsg = "ズームの変更に失敗しました。\r\n" + ex.Message;
                MessageBox.Show(this, strErrorMsg, "Print Expert - ズームの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                m_bolIsZoomInput = true;
                SetCursor(null);
            }
        }

        /// <summary>
        /// Steps the selection back to the previous printable thumbnail, skipping items whose EMF
        /// file is not marked for printing.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                // idx holds the index of the last printable item seen before the selected one. It
                // starts at -1, so if the selected item is the first printable one, SelectedIndex
                // becomes -1.
                int idx = -1;
                for (int i = 0; i < lstThumbnail.Items.Count; i++)
                {
                    PrThumbnailListItem item = lstThumbnail.Items[i] as PrThumbnailListItem;
                    // Non-printable pages never update idx, so they are skipped. For example, with
                    // printable items at 0 and 3 and item 3 selected, idx is 0 when item 3 is
                    // reached, and the selection moves to 0.
                    if (item.EmfFile.IsPrint)
                    {
                        if (item == lstThumbnail.SelectedItem)
                        {
                            lstThumbnail.SelectedIndex = idx;
                            break;
                        }
                        idx = i;
                    }
                }
                // Refreshes the page-move display after the selection has changed.
                UpdatePageMoveInfo();
            }
            catch { }
            finally
            {
                SetCursor(null);
            }
        }

        /// <summary>
        /// Moves the selection forward to the next printable thumbnail after the selected one. If
        /// the selected item is the last printable one, the loop ends without changing the
        /// selection.
        /// </summary>
        private void btnMextPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                // isNext becomes true only right after the selected printable item is passed. The
                // next printable item seen then takes the selection; non-printable items between
                // them are skipped because they never reach this check.
                bool isNext = false;
                for (int i = 0; i < lstThumbnail.Items.Count; i++)
                {
                    PrThumbnailListItem item = lstThumbnail.Items[i] as PrThumbnailListItem;
                    if (item.EmfFile.IsPrint)
                    {
                        if (isNext)
                        {
                            lstThumbnail.SelectedIndex = i;
                            break;
                        }
                        isNext = item == lstThumbnail.SelectedItem;
                    }
                }
            }
            catch { }
            finally
            {
                SetCursor(null);
            }
        }

        /// <summary>
        /// Only cleans up the typed text; the page is not changed here. Committing the page is left
        /// to Return and focus loss, which both call UpdateInputCurrentPage.
        /// </summary>
        private void txtCurrentPage_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                int pageIndex = -1;
                // An empty box is checked against the last accepted page index. Clearing the text
                // therefore passes validation instead of being rewritten.
                string strInput = txtCurrentPage.Text != "" ? txtCurrentPage.Text : m_intBeforeCurrentPageIdx.ToString();
                if (!int.TryParse(strInput, out pageIndex))
                {
                    // When the text is not an integer, it is replaced by the first single digit
                    // found, or by empty text if there is none. For example, "12a" becomes "1".
                    // Setting Text raises TextChanged again, and the new value then parses or
                    // falls back as above.
                    Regex regNum = new Regex("[0-9]");
                    txtCurrentPage.Text = regNum.Match(strInput).Value;
                }
            }
            catch (Exception ex)
            {
                string strErrorMsg = "現在のページの変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                MessageBox.Show(this, strErrorMsg, "Print Expert - 現在のページの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                SetCursor(null);
            }
        }

        private void txtCurrentPage_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the Return key commits the typed page number; every other key passes
                // through untouched.
                if (e.Key == Key.Return)
                {
                    SetCursor(Cursors.Wait);
                    UpdateInputCurrentPage();
                }
            }
            catch (Exception ex)
            {
                string strErrorMsg = "現在のページの変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                MessageBox.Show(this, strErrorMsg, "Print Expert - 現在のページの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                SetCursor(null);
            }
        }

        /// <summary>
        /// Leaving the box commits the typed page just as Return does, so a value typed without
        /// pressing Return is still applied.
        /// </summary>
        private void txtCurrentPage_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                UpdateInputCurrentPage();
            }
            catch (Exception ex)
            {
                string strErrorMsg = "現在のページの変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                MessageBox.Show(this, strErrorMsg, "Print Expert - 現在のページの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                SetCursor(null);
            }
        }

        // PrPrintControlのEvent
        private void PrPrintControl_PrintedEventHandler(object sender, EventArgs e)
        {
        }

        //「綴じる辺」（設定中のプリンタ）
        public bool IsBindLongSide
        {
            // Returns true when no user-printer settings are loaded, so bindings still get a value
            // before any printer is set up.
            get
            {
                if (m_UPSettings == null)
                {
                    return true;
                }

                return m_UPSettings.UPSIsBindLongSide;
            }

            set
            {
                try
                {
                    // Writes only when the value differs. A missing settings holder makes the
                    // assignment a silent no-op instead of an error.
                    if (m_UPSettings != null && m_UPSettings.UPSIsBindLongSide != value)
                    {
                        m_UPSettings.UPSIsBindLongSide = value;
                    }
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "綴じる辺の変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - 綴じる辺の変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        //印刷の向き
        public bool Landscape
        {
            // Backed by the local m_bolLandscape field, not by a settings holder.
            get
            {
                return m_bolLandscape;
            }
            set
            {
                // Work runs only on a real change. Setting the same orientation neither flips the
                // preview nor touches the menu.
                if (m_bolLandscape != value)
                {
                    try
                    {
                        // The field is assigned before ReversePreview runs, so that call already
                        // sees the new orientation. If it throws, the field keeps the new value
                        // but the menu check marks are not updated.
                        m_bolLandscape = value;

                        // After the flip, menu item 0 is checked for portrait (value false) and
                        // item 1 for landscape (value true).
                        ReversePreview();

                        (cmbPrintDirection.Items[0] as MenuItem).IsChecked = !value;
                        (cmbPrintDirection.Items[1] as MenuItem).IsChecked = value;
                    }
                    catch (Exception ex)
                    {
                        string strErrorMsg = "印刷の向きの変更に失敗しました。\r\n" + ex.Message;
                        SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                        MessageBox.Show(this, strErrorMsg, "Print Expert - 印刷の向きの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        // 選択されている用紙
        public PaperSize PaperSizeInf
        {
            get
            {
                return m_PaperSizeInf;
            }
            set
            {
                // PaperSize is a class, so this compares references. A different PaperSize object
                // with the same dimensions still counts as a change and raises PropertyChanged.
                if (m_PaperSizeInf != value)
                {
                    try
                    {
                        m_PaperSizeInf = value;
                        OnPropertyChanged("PaperSizeInf");
                    }
                    catch (Exception ex)
                    {
                        string strErrorMsg = "用紙サイズの変更に失敗しました。\r\n" + ex.Message;
                        SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                        MessageBox.Show(this, strErrorMsg, "Print Expert - 用紙サイズの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        // 用紙の選択
        public int SelectedPaperSizeIndex
        {
            // Reads the index from the IntData member of the m_intSelectedPaperSizeIndex wrapper
            // rather than from a plain int.
            get
            {
                return m_intSelectedPaperSizeIndex.IntData;
            }

            set
            {
                try
                {
                    // -1, which a selector reports when nothing is selected, is ignored.
                    // Re-selecting the current index is also a no-op.
                    if (value != -1 && m_intSelectedPaperSizeIndex.IntData != value)
                    {
                        // 選択中のものを選択解除する
                        m_colSizes.Where(_item => _item.IsSizeSelected).ForEach(_itemSelected => { _itemSelected.IsSizeSelected = false; });

                        // Every size is deselected first, even when value turns out to be out of
                        // range. In that case no size stays marked and the stored index is left
                        // unchanged.
                        if (m_colSizes.Count != 0 && 0 <= value && value < m_colSizes.Count)
                        {
                            m_intSelectedPaperSizeIndex.IntData = value;

                            // 引数の選択状態を変更
                            m_colSizes[value].IsSizeSelected = true;

                            // Going through the PaperSizeInf property raises its PropertyChanged,
                            // so bindings to the paper size update before the preview is resized.
                            PaperSizeInf = m_colSizes[value].SizePaperSizeInf;

                            // Resizes the preview with the newly selected paper's width and
                            // height, keeping the current preview orientation.
                            SetPreviewSize(IsPreviewLandscape(), m_colSizes[value].SizePaperSizeInf.Width, m_colSizes[value].SizePaperSizeInf.Height);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "用紙の選択に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - 用紙の選択", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        // プリンターの選択
        public int SelectedPrinterIndex
        {
            // Getter for the printer index; all the selection side effects are handled in the
            // setter.
            get
            {
                return m_intSelectedPrinterIndex;
            }

            set
            {
                try
                {
                    if (m_intSelectedPrinterIndex != value)
                    {
                        // The index is stored and PropertyChanged is raised before the range
                        // check. A value of -1 or out of range is still recorded and notified, but
                        // it skips the whole printer-switch block.
                        m_intSelectedPrinterIndex = value;
                        OnPropertyChanged("SelectedPrinterIndex");

                        // Only an index inside m_colPrinters (0 to Count-1) runs the switch. For
                        // example, with 3 printers, value 2 passes and value 3 or -1 does not.
                        if (m_colPrinters.Count != 0 && -1 <= value && value < m_colPrinters.Count && value != -1)
                        {
                            // m_bolIsUpdate is a re-entrancy guard. While a switch is in progress,
                            // a nested set of this property stores the index but does not run the
                            // save, load and redraw steps again.
                            if (!m_bolIsUpdate)
                            {
                                m_bolIsUpdate = true;
                                try
                                {
                                    // The checks run in order and the first match wins. Forced
                                    // booklet (-5) comes first, then forced duplex (-2), then
                                    // plain booklet, then the ordinary switch. For example, forced
                                    // duplex with duplex on takes the second branch even if
                                    // booklet mode is also on. Every branch saves the previous
                                    // printer's settings and loads the new printer's in the same
                                    // way.
                                    if (this.ForceLayoutMode == -5 && this.BookletMode &&
                                        !PrCommon.GetPrinterAbility(m_colPrinters[value].PrinterPrinterName).CanDuplexPrint)
                                    { //片面印刷専用プリンターでは小冊子を設定しない

                                        // ForceLayoutModeが固定「小冊子」モードかつ小冊子モードが設定されている かつ 両面印刷のできないプリンター
                                        MessageBox.Show(this, "両面印刷を設定できないプリンターが選択されたため、[N アップ印刷] を小冊子から 2 ページへ変更します。", "Print Expert - 起動", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        // 小冊子にしない。
                                        //重複データ執行モードのときは負のままにしておくこと
                                        this.ForceLayoutMode = 2 * Math.Sign(this.ForceLayoutMode);
                                        // Math.Sign keeps only the sign: -2 becomes -1, 2 becomes
                                        // 1, and 0 stays 0. The line above turns -5 into -2 by the
                                        // same rule.
                                        this.ForceDuplexMode = Math.Sign(this.ForceDuplexMode);
                                        // The layout falls back from booklet to plain 2-up. The
                                        // bindAlloc2 resource flag is set below so the layout
                                        // selector shows 2-up.
                                        this.LayoutCount = 2;
                                        this.DuplexFlag = false;   // 両面印刷されると練習にならないので
                                        this.BookletMode = false;   // N アップ画面の小冊子をOfF
                                        PrBoolData printLayout_2 = this.FindResource("bindAlloc2") as PrBoolData;
                                        printLayout_2.BoolData = true;  // 2アップを選択した状態に

                                        // The previous printer's settings are saved only when a
                                        // previous name exists and m_bolRcvTaskTrayMsg is not set.
                                        // On the first selection there is no name yet, so nothing
                                        // is saved.
                                        if (m_strBeforeSelectedPrinterName != null && m_strBeforeSelectedPrinterName != "" && !m_bolRcvTaskTrayMsg)
                                        {
                                            SaveUserPrinterSettings(m_strBeforeSelectedPrinterName);
                                            SavePrinterSettings(m_strBeforeSelectedPrinterName);
                                        }
                                        // Records the new printer as the one whose settings the
                                        // next switch will save.
                                        m_strBeforeSelectedPrinterName = m_colPrinters[value].PrinterPrinterName;
                                        // Loading is skipped on the first drop-down and while
                                        // m_bolIsWakingUp is set. Otherwise the new printer's
                                        // stored user and printer settings are read in.
                                        if (!m_bolIsFirstDropDown && !m_bolIsWakingUp)
                                        {
                                            LoadUserPrinterSettings(m_colPrinters[value].PrinterPrinterName);
                                            LoadPrinterSettings(m_colPrinters[value].PrinterPrinterName);
                                        }
                                    }
                                    else
                                        if (this.ForceDuplexMode == -2 && this.DuplexFlag &&
                                            !PrCommon.GetPrinterAbility(m_colPrinters[value].PrinterPrinterName).CanDuplexPrint)
                                    {  //片面印刷専用プリンターでは両面設定をしない

                                        // ForceDuplexModeが固定かつ両面印刷が設定されている かつ 両面印刷のできないプリンター
                                        MessageBox.Show(this, "両面印刷を設定できないプリンターが選択されたため、[両面印刷] のチェックを OFF にします。", "Print Expert - プリンターの変更", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        // 両面印刷にしない。
                                        //重複データ執行モードのときは負のままにしておくこと
                                        this.ForceDuplexMode = Math.Sign(this.ForceDuplexMode);
                                        // Only the duplex flag is turned off here. Layout and
                                        // booklet settings are left as they are.
                                        this.DuplexFlag = false;

                                        if (m_strBeforeSelectedPrinterName != null && m_strBeforeSelectedPrinterName != "" && !m_bolRcvTaskTrayMsg)
                                        {
                                            SaveUserPrinterSettings(m_strBeforeSelectedPrinterName);
                                            SavePrinterSettings(m_strBeforeSelectedPrinterName);
                                        }
                                        m_strBeforeSelectedPrinterName = m_colPrinters[value].PrinterPrinterName;
                                        if (!m_bolIsFirstDropDown && !m_bolIsWakingUp)
                                        {
                                            LoadUserPrinterSettings(m_colPrinters[value].PrinterPrinterName);
                                            LoadPrinterSettings(m_colPrinters[value].PrinterPrinterName);
                                        }
                                    }
                                    else
                                        if (this.BookletMode &&
                                             !PrCommon.GetPrinterAbility(m_colPrinters[value].PrinterPrinterName).CanDuplexPrint)
                                    {  //片面印刷専用プリンターでは小冊子を設定しない

                                        // 小冊子モードが設定されている かつ 両面印刷のできないプリンター
                                        MessageBox.Show(this, "両面印刷を設定できないプリンターが選択されたため、[N アップ印刷] を小冊子から 2 ページへ変更します。", "Print Expert - プリンターの変更", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        // 小冊子にしない。
                                        this.LayoutCount = 2;
                                        // Same fallback as the forced-booklet branch, but
                                        // ForceLayoutMode and ForceDuplexMode are left untouched
                                        // because neither mode is forced here.
                                        this.DuplexFlag = false;   // 両面印刷されると練習にならないので
                                        this.BookletMode = false;   // N アップ画面の小冊子をOfF

                                        PrBoolData printLayout_2 = this.FindResource("bindAlloc2") as PrBoolData;
                                        printLayout_2.BoolData = true;  // 2アップを選択した状態に

                                        if (m_strBeforeSelectedPrinterName != null && m_strBeforeSelectedPrinterName != "" && !m_bolRcvTaskTrayMsg)
                                        {
                                            SaveUserPrinterSettings(m_strBeforeSelectedPrinterName);
                                            SavePrinterSettings(m_strBeforeSelectedPrinterName);
                                        }
                                        // Name bookkeeping and loading follow the same rules as in
                                        // the other branches.
                                        m_strBeforeSelectedPrinterName = m_colPrinters[value].PrinterPrinterName;
                                        if (!m_bolIsFirstDropDown && !m_bolIsWakingUp)
                                        {
                                            LoadUserPrinterSettings(m_colPrinters[value].PrinterPrinterName);
                                            LoadPrinterSettings(m_colPrinters[value].PrinterPrinterName);
                                        }

                                        //フィット表示の場合、ズーム情報を再取得
                                        if (btnFitWidth.IsChecked.Value || btnFitZoom.IsChecked.Value)
                                        {
                                            // The fit is recomputed only when at least one
                                            // thumbnail is marked for printing, since a fit has no
                                            // page to measure otherwise.
                                            if ((lstThumbnail.DataContext as PrThumbnailListItemCollection).Where(_item => _item.EmfFile.IsPrint).Count() != 0)
                                            {
                                                // Cleared so that slider changes caused by this
                                                // refit are not taken as manual zoom and do not
                                                // uncheck the fit buttons.
                                                m_bolIsZoomInput = false;
                                                FitPreviewZoom(btnFitZoom.IsChecked.Value);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (m_strBeforeSelectedPrinterName != null && m_strBeforeSelectedPrinterName != "" && !m_bolRcvTaskTrayMsg)
                                        {
                                            SaveUserPrinterSettings(m_strBeforeSelectedPrinterName);
                                            SavePrinterSettings(m_strBeforeSelectedPrinterName);
                                        }
                                        m_strBeforeSelectedPrinterName = m_colPrinters[value].PrinterPrinterName;
                                        if (!m_bolIsFirstDropDown && !m_bolIsWakingUp)
                                        {
                                            LoadUserPrinterSettings(m_colPrinters[value].PrinterPrinterName);
                                            LoadPrinterSettings(m_colPrinters[value].PrinterPrinterName);
                                        }
                                    }

                                    // Taken from the collection again because SetPrinterName
                                    // receives it by ref and may change the local copy.
                                    string strPrinterName = m_colPrinters[value].PrinterPrinterName;

                                    // The second argument is true when the window is not visible.
                                    SetPrinterName(ref strPrinterName, !(this.Visibility == Visibility.Visible));
                                    // The guard is released before the redraw, so a re-entrant
                                    // change of the selection from here on runs the full path
                                    // again. The finally block also releases it when an earlier
                                    // step throws.
                                    m_bolIsUpdate = false;
                                    // The save-rate controls are enabled only for printers marked
                                    // IS3-applicable.
                                    grdSaveRate.IsEnabled = m_colPrinters[value].IsIS3Applicable;
                                    SetStatusBarPrintPaperCount();

                                    // Marks the printer name as the reason for the next preview
                                    // change before DrawPreview runs.
                                    m_eBeforeEmfAreaType = ePrEmfAreaChangeType.PrinterName;
                                    DrawPreview();
                                    // After the redraw, an active fit mode is applied again
                                    // against the new printer's page area.
                                    if (btnFitZoom.IsChecked.Value || btnFitWidth.IsChecked.Value)
                                    {
                                        FitPreviewZoom();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string strErrorMsg = "プリンターの変更に失敗しました。\r\n" + ex.Message;
                                    PrCommon.EventLog_OutputLogMessage("e " + strErrorMsg);
                                    MessageBox.Show(this, strErrorMsg, "Print Expert - プリンターの変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                                finally
                                {
                                    // Always releases the guard, so a failed switch does not block
                                    // later printer changes.
                                    m_bolIsUpdate = false;
                                }
                            }
                            m_intSelectedPrinterIndex = value;
                            // Set for every in-range index, including when the guard skipped the
                            // switch.
                            m_bolNeedPrinterSelectionChanged = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "プリンターの選択変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - プリンターの選択変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    // Cleared on every set, even an unchanged or out-of-range one. Only the very
                    // first set skips loading settings because of this flag.
                    m_bolIsFirstDropDown = false;
                }
                
            }
        }

        /// <summary>
        /// The first saving-method item is relabelled with the name of the inkjet or laser item that
        /// matches the printer type; for any other type it shows the plain label. This assumes the
        /// combo box holds at least four items in that order.
        /// </summary>
        private void UpdateSavingMethodAutoName(string inPrinterName)
        {
            // Masking with MASK_TYPE keeps only the type bits of the value GetPrinterType returns.
            // The exact INKJET and LASER comparisons below then hold even when other bits are set.
            PrIS3Library.PRINTERTYPE ePrinterType = PrIS3Library.GetPrinterType(inPrinterName) & PrIS3Library.PRINTERTYPE.MASK_TYPE;
            string strPrinterType = null;

            if (ePrinterType == PrIS3Library.PRINTERTYPE.INKJET)
            {
                strPrinterType = (cmbSavingMethod.Items[1] as ComboBoxItem).Content.ToString();
            }
            else if (ePrinterType == PrIS3Library.PRINTERTYPE.LASER)
            {
                strPrinterType = (cmbSavingMethod.Items[3] as ComboBoxItem).Content.ToString();
            }

            // Covers both a type that is neither inkjet nor laser and a matching item whose
            // content text is empty.
            if (string.IsNullOrEmpty(strPrinterType))
            {
                (cmbSavingMethod.Items[0] as ComboBoxItem).Content = "自動判別";
            }
            else
            {
                (cmbSavingMethod.Items[0] as ComboBoxItem).Content = string.Format("自動判別（{0}）", strPrinterType);
            }
        }

        // ユーザー設定の情報を取得・更新する
        public PrUserSettings UserSettings
        {
            // Returns null rather than throwing when no user-settings holder exists.
            get
            {
                if (m_UserSettings == null)
                {
                    return null;
                }
                else
                {
                    return m_UserSettings.UserSettings;
                }
            }

            // Stores the new settings, then pushes them into the layout selector, zoom buttons and
            // print-unit menu so the window matches them.
            set
            {
                try
                {
                    m_UserSettings.UserSettings = value;

                    if (value != null)
                    {
                        PrBoolData printLayout = null;

                        // Picks the PrBoolData resource bound to the matching layout choice. For
                        // example, LayoutCount 4 with IsAlloc4Horizontal false selects
                        // bindAlloc4V.
                        switch (value.LayoutCount)
                        {
                            case 2:
                                // The booklet choice depends on the window's BookletMode, which is
                                // read from the user-printer settings rather than from value. A
                                // 2-up layout therefore shows as booklet when that printer setting
                                // is on.
                                if (this.BookletMode)
                                {
                                    printLayout = this.FindResource("bindAllocBooklet") as PrBoolData;
                                }
                                else
                                {
                                    printLayout = this.FindResource("bindAlloc2") as PrBoolData;
                                }
                                break;

                            case 4:
                                if (value.IsAlloc4Horizontal)
                                {
                                    printLayout = this.FindResource("bindAlloc4H") as PrBoolData;
                                }
                                else
                                {
                                    printLayout = this.FindResource("bindAlloc4V") as PrBoolData;
                                }
                                break;

                            // Any count other than 2 or 4 falls to the 1-up choice. For example,
                            // LayoutCount 3 selects bindAlloc1.
                            case 1:
                            default:
                                printLayout = this.FindResource("bindAlloc1") as PrBoolData;
                                break;
                        }

                        if (printLayout != null)
                        {
                            printLayout.BoolData = true;
                        }

                        // Checking a fit button raises its Checked handler, which stores the zoom
                        // mode and fits the preview. ZoomMode 0 leaves both buttons unchecked.
                        btnFitWidth.IsChecked = (value.ZoomMode == 1);
                        btnFitZoom.IsChecked = (value.ZoomMode == 2);

                        // Calls the menu click handler directly, with the matching item as sender,
                        // so the same logic as a user click applies the collate choice.
                        mnuPrintUnit_Click(value.Collate ? mnuPartUnit : mnuPageUnit, new RoutedEventArgs());
                    }
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "ユーザー設定の変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - ユーザー情報の変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

            }
        }

        public bool AutoClosePreviewFlag
        {
            // Reports false when no user settings are loaded.
            get
            {
                if (m_UserSettings != null)
                {
                    return m_UserSettings.AutoClosePreviewFlag;
                }
                else
                {
                    return false;
                }
            }

            set
            {
                try
                {
                    m_UserSettings.AutoClosePreviewFlag = value;
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "印刷時のプレビュー表示設定の変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - 印刷時のプレビュー表示設定の変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        //	N アップ　数
        public int LayoutCount
        {
            // Defaults to 1-up when no user settings are loaded.
            get
            {
                if (m_UserSettings == null)
                {
                    return 1;
                }
                else
                {
                    return (int)(m_UserSettings.LayoutCount);
                }
            }

            set
            {
                try
                {
                    // Changes are ignored when no user settings are loaded or the count is
                    // unchanged, so PropertyChanged fires only on real updates.
                    if (m_UserSettings != null && m_UserSettings.LayoutCount != value)
                    {
                        m_UserSettings.LayoutCount = value;
                        OnPropertyChanged("LayoutCount");

                        // Border lines apply only when more than one page is on a sheet. For
                        // example, 1 disables them and 2 or 4 enables them.
                        IsEnabledBorderLine = (value != 1);
                    }
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "N アップ印刷の設定変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - N アップ印刷の設定変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        // 区切り線
        public int BorderLineMode
        {
            // Defaults to 0 when no user settings are loaded.
            get
            {
                if (m_UserSettings == null)
                {
                    return 0;
                }
                else
                {
                    return (int)(m_UserSettings.BorderLineMode);
                }
            }

            set
            {
                try
                {
                    // PropertyChanged fires only when the stored mode really changes.
                    if (m_UserSettings != null && m_UserSettings.BorderLineMode != value)
                    {
                        m_UserSettings.BorderLineMode = value;
                        OnPropertyChanged("BorderLineMode");
                    }
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "区切り線の設定変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - 区切り線の設定変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        // 区切り線の使用可能
        public bool IsEnabledBorderLine
        {
            get
            {
                return m_bolIsEnabledBorderLine;
            }
            // Plain field-backed flag. Besides bindings, it is driven by the LayoutCount setter.
            set
            {
                if (m_bolIsEnabledBorderLine != value)
                {
                    m_bolIsEnabledBorderLine = value;
                    OnPropertyChanged("IsEnabledBorderLine");
                }
            }
        }

        /// <summary>
        /// Forwards to the user-printer settings holder. Setting it also syncs the color and
        /// monochrome radio buttons from value.ColorFlag.
        /// </summary>
        public PrUserPrinterSettings UserPrinterSettings
        {
            set
            {
                try
                {
                    // The settings are stored before the radio buttons change, so anything
                    // reacting to the button change sees the new settings.
                    m_UPSettings.UserPrinterSettings = value;

                    // 強制モノクロモードが 0 以上の場合は、設定に合わせてカラー/モノクロを選択する
                    if (this.ForceMonochromeMode >= 0)
                    {
                        if (value.ColorFlag)
                        {
                            this.rboColorPrint.IsChecked = true;
                        }
                        else
                        {
                            this.rboMonochromePrint.IsChecked = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "ユーザー別プリンター設定の変更に失敗しました。" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - ユーザー別プリンター設定の変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

            get
            {
                return m_UPSettings.UserPrinterSettings;
            }
        }

        // プリンター設定の情報を取得・更新する
        public PrPrinterSettings PrinterSettings
        {
            // Has no try/catch, unlike the neighbouring setters. An exception from the holder
            // reaches the caller.
            get
            {
                return m_PrinterSettings.PSPrinterSettings;
            }

            set
            {
                m_PrinterSettings.PSPrinterSettings = value;
            }
        }

        /// <summary>
        /// Forwards the economize on/off flag to the printer settings holder and reports write
        /// failures in a message box.
        /// </summary>
        public bool SaveEnabled
        {
            get
            {
                return m_PrinterSettings.PSEconomizeEnabled;
            }
            set
            {
                try
                {
                    m_PrinterSettings.PSEconomizeEnabled = value;
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "削減設定の変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - 削減設定の変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        /// <summary>
        /// Forwards the economize rate to the printer settings holder. No range is checked here.
        /// </summary>
        public int SaveRate
        {
            get
            {
                return m_PrinterSettings.PSEconomizeRate;
            }
            set
            {
                try
                {
                    m_PrinterSettings.PSEconomizeRate = value;
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "削減率の設定変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - 削減率の設定変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Forwards the saving-method value to the printer settings holder.
        /// UpdateSavingMethodAutoName relabels the first entry of the matching combo box.
        /// </summary>
        public int SavingMethod
        {
            get
            {
                return m_PrinterSettings.PSSavingMethod;
            }
            set
            {
                try
                {
                    m_PrinterSettings.PSSavingMethod = value;
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "セービング方式の設定変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - セービング方式の設定変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Reads as false (monochrome) when no user-printer settings are loaded.
        /// </summary>
        public bool ColorFlag
        {
            get
            {
                if (m_UPSettings == null)
                {
                    return false;
                }

                return m_UPSettings.UPSColorFlag;
            }

            set
            {
                try
                {
                    m_UPSettings.UPSColorFlag = value;
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "カラー/モノクロ印刷の設定変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - カラー/モノクロ印刷の設定変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        ///<summary>
        /// 両面印刷か
        ///</summary>
        public bool DuplexFlag
        {
            // False when no user-printer settings are loaded. The printer setter clears it when
            // the chosen printer cannot print two-sided.
            get
            {
                if (m_UPSettings == null)
                {
                    return false;
                }

                return m_UPSettings.UPSDuplexFlag;
            }

            set
            {
                try
                {
                    m_UPSettings.UPSDuplexFlag = value;
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "両面印刷の設定変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - 両面印刷の設定変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        ///<summary>
        /// ４アップの配置が横方向か
        ///</summary>
        public bool IsAlloc4Horizontal
        {
            // Reads as false, the vertical 4-up arrangement, when no user settings are loaded.
            get
            {
                if (m_UserSettings == null)
                {
                    return false;
                }

                return m_UserSettings.IsAlloc4Horizontal;
            }

            set
            {
                try
                {
                    m_UserSettings.IsAlloc4Horizontal = value;
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "N アップ印刷の設定変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + ex.Message);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - N アップ印刷の設定変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        ///<summary>
        /// 小冊子か
        ///</summary>
        public bool BookletMode
        {
            // False when no user-printer settings are loaded. The printer setter clears it for
            // printers that cannot print two-sided.
            get
            {
                if (m_UPSettings == null)
                {
                    return false;
                }

                return m_UPSettings.UPSBookletMode;
            }

            set
            {
                try
                {
                    m_UPSettings.UPSBookletMode = value;
                }
                catch (Exception ex)
                {
                    string strErrorMsg = "小冊子印刷の設定変更に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + ex.Message);
                    MessageBox.Show(this, strErrorMsg, "Print Expert - 小冊子印刷の設定変更", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Queried from the library on every read; the result is not cached.
        /// </summary>
        public bool InkSaverInstalled
        {
            get { return PrIS3Library.InkSaverInstalled(); }
        }

        /// <summary>
        /// Raises PropertyChanged only when the level actually changes.
        /// </summary>
        public int AccessLevel
        {
            get
            {
                return m_intAccessLevel;
            }
            set
            {
                if (m_intAccessLevel != value)
                {
                    m_intAccessLevel = value;
                    OnPropertyChanged("AccessLevel");
                }
            }
        }

        /// <summary>
        /// Plain field-backed value. The UserPrinterSettings setter syncs the color radio buttons
        /// only when it is 0 or greater.
        /// </summary>
        public int ForceMonochromeMode
        {
            get
            {
                return m_intForceMonochromeMode;
            }
            set
            {
                if (m_intForceMonochromeMode != value)
                {
                    m_intForceMonochromeMode = value;
                    OnPropertyChanged("ForceMonochromeMode");
                }
            }
        }

        /// <summary>
        /// Negative values mark a forced mode. The printer setter tests for -2 and reduces it with
        /// Math.Sign so it stays negative.
        /// </summary>
        public int ForceDuplexMode
        {
            get
            {
                return m_intForceDuplexMode;
            }
            set
            {
                if (m_intForceDuplexMode != value)
                {
                    m_intForceDuplexMode = value;
                    OnPropertyChanged("ForceDuplexMode");
                }
            }
        }

        /// <summary>
        /// The printer setter tests for -5 (forced booklet) and changes it to 2 times its sign,
        /// keeping the sign.
        /// </summary>
        public int ForceLayoutMode
        {
            get
            {
                return m_intForceLayoutMode;
            }
            set
            {
                // PropertyChanged fires only for a new value, so re-assigning the same mode is
                // silent.
                if (m_intForceLayoutMode != value)
                {
                    m_intForceLayoutMode = value;
                    OnPropertyChanged("ForceLayoutMode");
                }
            }
        }

        /// <summary>
        /// Checked on every read; the result is not cached.
        /// </summary>
        public bool IsTrialMode
        {
            get { return Common.IsTrialMode(); }
        }

        /// <summary>
        /// Shows the Windows Forms license dialog modally. The registration status is refreshed
        /// only when it closes with OK, and the using block disposes the form either way.
        /// </summary>
        private void ShowLicenseDialog()
        {
            using (ValriLio.frmLicense form = new ValriLio.frmLicense())
            {
                if (System.Windows.Forms.DialogResult.OK == form.ShowDialog())
                {
                    SetupRegistrationStatus();
                }
            }
        }
        /// <summary>
        /// Forwards to ExportPDF with false.
        /// </summary>
        private void mnuExportPDF_Click(object sender, RoutedEventArgs e)
        {
            ExportPDF(false);
        }
    }
}
