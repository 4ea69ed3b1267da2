/*
 * Handles the viewer window's menu, button and control events: image export, printing, N-up
 * layout, paper size, orientation, color preview, system settings, settings reset, help, version,
 * thumbnail selection and the per-page print checkboxes. Most handlers ignore events until both
 * m_bolIsLoaded and the sender's IsLoaded are true, show a wait cursor, change the view state,
 * call DrawPreview, and then call FitPreviewZoom when Fit Width or Fit Zoom is pressed and at
 * least one page has EmfFile.IsPrint set. Failures are written to the event log with an "e "
 * prefix and shown in a message box, and the finally block resets the cursor with SetCursor(null).
 * The m_bolIsUpdate flag is raised while code changes the layout or the selection, so
 * lstThumbnail_SelectionChanged ignores the selection events this raises. m_eBeforeEmfAreaType
 * records whether the last change was to the layout, the paper size or the orientation.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Automation;
using Forms = System.Windows.Forms;

namespace Intercom.SuperPrint
{
    public partial class SuperPrintViewer : Window, INotifyPropertyChanged
    {
        #region イベント
        /// <summary>
        /// Exports the preview as an image file. The handler checks three things in order: the list
        /// has thumbnails, one is selected, and at least one page is marked for printing. Each
        /// failed check shows a warning and returns before the save dialog opens. The export itself
        /// is handed to a thread-pool worker with the chosen path.
        /// </summary>
        private void mnuExportPreviewImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes the application menu first, so it is not left open behind the message
                // boxes and the save dialog.
                btnApp.IsContextMenuOpen = false;

                // 印刷プレビューにイメージが無い場合のチェック
                if (lstThumbnail.Items.Count == 0)
                {
                    MessageBox.Show(this, "保存するデータがありません。", "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                else if (lstThumbnail.SelectedItem == null)
                {
                    MessageBox.Show(this, "保存するデータが選択されていません。", "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // 印刷対象の印刷プレビューにイメージが無い場合のチェック
                var items = (lstThumbnail.DataContext as PrThumbnailListItemCollection).Where(_item => _item.EmfFile.IsPrint);
                if (items.Count() == 0)
                {
                    MessageBox.Show(this, "有効なデータが存在しないため、画像ファイルに保存することができません。\r\n" + @"1 件以上のデータを有効にしてから保存してください。", "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // 保存形式別に保存処理
                using (Forms.SaveFileDialog sfd = new Forms.SaveFileDialog())
                {
                    // GetImageExtensions returns the filter string and also sets this index
                    // through ref. The dialog therefore opens with the filter entry that method
                    // chooses.
                    int intFilterIndex = 0;
                    string strLastSaveFolderPath = m_UserSettings.LastSavedFolder;

                    sfd.Filter = GetImageExtensions(ref intFilterIndex);
                    sfd.FilterIndex = intFilterIndex;
                    // Falls back to the user's documents folder (SpecialFolder.Personal) when the
                    // last saved folder is empty or no longer exists on disk.
                    sfd.InitialDirectory = !string.IsNullOrEmpty(strLastSaveFolderPath) && Directory.Exists(strLastSaveFolderPath) ? strLastSaveFolderPath : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    sfd.FileName = "無題";
                    // RestoreDirectory makes the dialog put the process's current directory back
                    // after it closes, so browsing in the dialog does not change it.
                    sfd.RestoreDirectory = true;
                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // ExportPreviewImageProc runs on a pool thread with the file name as its
                        // state argument, and the handler returns at once. Exceptions thrown
                        // inside that worker are not caught by this method's catch block.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ExportPreviewImageProc), sfd.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Log messages in this file start with a one-letter prefix and a space: e for
                // failures, w for a missing settings file, i for the reset notice and d for the
                // lock trace.
                string strErrorMsg = "画像ファイルの保存中にエラーが発生しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                System.Windows.MessageBox.Show(this, strErrorMsg, "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The print and edit-data menu items both call StartPrintThread(false). Only the
        /// pass-through item passes true.
        /// </summary>
        private void mnuPrint_Click(object sender, RoutedEventArgs e)
        {
            StartPrintThread(false);
        }
        private void mnuPrintEditData_Click(object sender, RoutedEventArgs e)
        {
            StartPrintThread(false);
        }

        private void mnuPrintPassThrough_Click(object sender, RoutedEventArgs e)
        {
            StartPrintThread(true);
        }

        /// <summary>
        /// Any exception from Close is swallowed, so no message is shown if closing fails.
        /// </summary>
        private void mnuClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch { }
        }
        
        private void tabMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The toolbar print button calls ShowExpiredDlg before starting the same print as the menu
        /// items.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            ShowExpiredDlg();

            StartPrintThread(false);
        }

        /// <summary>
        /// Shared handler for the page-unit and part-unit menu items. The two check marks are kept
        /// mutually exclusive, and Collate becomes true only when the sender is mnuPartUnit. Any
        /// other sender, including a failed cast to MenuItem, is treated as page unit.
        /// </summary>
        private void mnuPrintUnit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool bolIsPartUnit = (sender as MenuItem) == mnuPartUnit;
                mnuPageUnit.IsChecked = !bolIsPartUnit;
                mnuPartUnit.IsChecked = bolIsPartUnit;
                m_UserSettings.Collate = bolIsPartUnit;
            }
            catch { }
        }

        /// <summary>
        /// Applies the color/monochrome radio choice. Checked events raised before the window and
        /// the button are loaded, such as those caused by initial values, are ignored.
        /// </summary>
        private void rboColorMonochrome_Checked(object sender, RoutedEventArgs e)
        {
            try {
                if (m_bolIsLoaded && (sender as FrameworkElement).IsLoaded)
                {
                    SetCursor(Cursors.Wait);
                    // ColorFlag is true only when rboColorPrint is checked. IsChecked is a
                    // nullable bool, and .Value throws on null, which the catch reports. The
                    // preview is redrawn only when the agent settings have MonochromePreviewFlag
                    // set; otherwise only the flag changes.
                    ColorFlag = rboColorPrint.IsChecked.Value;
                    if (new PrAgentSettings().MonochromePreviewFlag)
                    {
                        DrawPreview();
                    }
                }
            }
            catch (Exception ex)
            {
                string strErrorMsg = "カラー/モノクロ表示の変更に失敗しました。" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                System.Windows.MessageBox.Show(this, strErrorMsg, "Print Expert - カラー/モノクロ表示", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }

        /// <summary>
        /// The slider redraws only when UserSettings exists and IsReflectSavingRate2Preview is on.
        /// The null check covers ValueChanged events raised before the settings are loaded.
        /// </summary>
        private void srdSaveRate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (UserSettings != null && UserSettings.IsReflectSavingRate2Preview)
                {
                    DrawPreview();
                }
            }
            catch { }
        }

        /// <summary>
        /// Redraws on every Checked event, with no loaded guard.
        /// </summary>
        private void chkInvalidReducation_Checked(object sender, RoutedEventArgs e)
        {
            DrawPreview();
        }

        private void chkPrintBothSide_Checked(object sender, RoutedEventArgs e)
        {
            try {
                // Only the status bar's sheet count is refreshed for the double-sided option; the
                // preview is not redrawn.
                if ((sender as FrameworkElement).IsLoaded)
                {
                    SetStatusBarPrintPaperCount();
                }
            }
            catch { }
        }
        /// <summary>
        /// Shared handler for the N-up radio buttons, keyed on the sender's Name. Names outside the
        /// five listed cases return from the default branch before the redraw, and they also skip
        /// the m_intBeforeLayoutCount update at the end. When the loaded guard skips the change,
        /// m_intBeforeLayoutCount is still set from the current LayoutCount.
        /// </summary>
        private void rboAlloc_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rboSender = (sender as RadioButton);
                if (m_bolIsLoaded && rboSender.IsLoaded)
                {
                    SetCursor(Cursors.Wait);
                    m_eBeforeEmfAreaType = ePrEmfAreaChangeType.Alloc;
                    try
                    {
                        // While m_bolIsUpdate is set, lstThumbnail_SelectionChanged ignores the
                        // events raised by the layout changes below. The inner finally clears the
                        // flag even on the default return or when an exception is thrown.
                        m_bolIsUpdate = true;
                        switch (rboSender.Name)
                        {
                            case "rboAlloc1":
                            case "rboAlloc2":
                            case "rboAlloc4H":
                            case "rboAlloc4V":
                            case "rboAllocBooklet":
                                // 小冊子印刷へ変更しようとしているか？
                                if (rboSender.Name == "rboAllocBooklet")
                                {
                                    bool _bolIsLoadingSPS = false;
                                    try
                                    {
                                        this.Dispatcher.Invoke(() => { _bolIsLoadingSPS = (m_dlgProgress != null) && (m_dlgProgress.ProgressTyle == ePrProgressDlgType.LoadSPS); });
                                    }
                                    catch { }
                                }

                                // 1-up and 4-up keep the preview in the document's orientation.
                                // Example: rboAlloc4V with Landscape false gives LayoutCount 4,
                                // BookletMode false, RotatePreview(false) and IsAlloc4Horizontal
                                // false.
                                if ((rboSender.Name == "rboAlloc1") ||
                                    (rboSender.Name == "rboAlloc4H") || (rboSender.Name == "rboAlloc4V"))
                                {
                                    this.LayoutCount = (rboSender.Name == "rboAlloc1" ? 1 : 4);
                                    this.BookletMode = false;
                                    if (Landscape)
                                    {
                                        RotatePreview(true);
                                    }
                                    else
                                    {
                                        RotatePreview(false);
                                    }
                                    IsAlloc4Horizontal = rboSender.Name == "rboAlloc4H";
                                }
                                else
                                {
                                    // 2-up and booklet both use LayoutCount 2 and flip the
                                    // preview. A portrait document gets a landscape preview, which
                                    // matches the rule for counts 2 and 8 in
                                    // cmbPrintDirection_Click.
                                    this.LayoutCount = 2;
                                    this.BookletMode = rboSender.Name == "rboAllocBooklet";
                                    if (Landscape)
                                    {
                                        RotatePreview(false);
                                    }
                                    else
                                    {
                                        RotatePreview(true);
                                    }
                                    IsAlloc4Horizontal = false;
                                }
                                ;
                                // The border-line option is available only when more than one page
                                // is placed on each sheet.
                                this.IsEnabledBorderLine = (LayoutCount != 1);

                                // 印刷設定が、IS3 に対応しているか調べる
                                try
                                {
                                    foreach (PrPrinterListItem _item in m_colPrinters)
                                    {
                                        if (_item.PrinterPrinterName == m_UserSettings.PrinterName)
                                        {
                                            bool _bolFlag = _item.IsIS3Applicable;
                                            break;
                                        }
                                    }
                                }
                                catch { }

                                // 小冊子印刷の場合は両面印刷を使用不可にする
                                chkPrintBothSide.IsEnabled = (BookletMode == false) && PrCommon.GetPrinterAbility(m_UserSettings.PrinterName).CanDuplexPrint;
                                // The duplex checkbox above is enabled only outside booklet mode
                                // and only when the printer reports CanDuplexPrint. The booklet
                                // duplex checkbox is shown only for rboAllocBooklet; Hidden,
                                // unlike Collapsed, keeps its space in the layout.
                                chkPrintBothSideBooklet.Visibility = (rboSender.Name == "rboAllocBooklet") ? Visibility.Visible : Visibility.Hidden;
                                break;
                            default:
                                return;
                        }
                    }
                    finally
                    {
                        m_bolIsUpdate = false;
                    }
                    // After the new layout is applied, the sheet count, the preview and the fit
                    // zoom are refreshed in that order. The zoom is only refitted when some page
                    // is printable.
                    SetStatusBarPrintPaperCount();
                    DrawPreview();
                    // Zoom(ExpandWidth, FIt) 設定中か?
                    if (btnFitWidth.IsChecked.Value || btnFitZoom.IsChecked.Value)
                    {
                        // 印刷対象があるかどうか調べて、存在する場合のみ操作する
                        if ((lstThumbnail.DataContext as PrThumbnailListItemCollection).Where(_itemThmbnail => _itemThmbnail.EmfFile.IsPrint).Count() != 0)
                        {
                            // ズーム倍率を画像の大きさに合わせる
                            FitPreviewZoom();
                        }
                    }
                }
                m_intBeforeLayoutCount = LayoutCount;
            }
            catch (Exception ex)
            {
                string strErrorMsg = "N アップ印刷の変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                System.Windows.MessageBox.Show(this, strErrorMsg, "Print Expert - N アップ印刷の変更", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }
        /// <summary>
        /// Redraws when the separator-line option changes, once both the window and the checkbox
        /// are loaded.
        /// </summary>
        private void chkAllocSeparatorLine_Checked(object sender, RoutedEventArgs e)
        {
            if (m_bolIsLoaded && (sender as FrameworkElement).IsLoaded)
            {
                DrawPreview();
            }
        }
        /// <summary>
        /// Applies a newly selected paper size. Only the first entry of AddedItems is used, and an
        /// event with no added item, such as a cleared selection, does nothing. The sender is
        /// handled as a ListBox.
        /// </summary>
        private void cmbSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count != 0)
                {
                    PrSizeListItem objSize = e.AddedItems[0] as PrSizeListItem;
                    if (m_bolIsLoaded && (sender as FrameworkElement).IsLoaded)
                    {
                        SetCursor(Cursors.Wait);
                        m_eBeforeEmfAreaType = ePrEmfAreaChangeType.PaperSize;
                        // Marks the item as selected. lstPaperSizes_Loaded later scrolls to the
                        // first item in m_colSizes that carries this flag.
                        objSize.IsSizeSelected = true;
                        ListBox _lstSender = sender as System.Windows.Controls.ListBox;
                        _lstSender.ScrollIntoView(objSize);
                        PaperSizeInf = objSize.SizePaperSizeInf;
                        // The preview size uses IsPreviewLandscape, the preview's current
                        // rotation, rather than the Landscape property. This way a 2-up portrait
                        // document keeps its landscape preview after the paper size changes.
                        SetPreviewSize(IsPreviewLandscape(), objSize.SizePaperSizeInf.Width, objSize.SizePaperSizeInf.Height);
                        DrawPreview();
                        // Zoom(ExpandWidth, FIt) 設定中か?
                        if (btnFitWidth.IsChecked.Value || btnFitZoom.IsChecked.Value)
                        {
                            // 印刷対象があるかどうか調べて、存在する場合のみ操作する
                            if ((lstThumbnail.DataContext as PrThumbnailListItemCollection).Where(_itemThmbnail => _itemThmbnail.EmfFile.IsPrint).Count() != 0)
                            {
                                // ズーム倍率を画像の大きさに合わせる
                                FitPreviewZoom();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string strErrorMsg = "用紙サイズの選択変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                System.Windows.MessageBox.Show(this, strErrorMsg, "Print Expert - 用紙サイズの選択", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }
        /// <summary>
        /// Applies the print orientation: the sender is landscape when it is the second item of
        /// cmbPrintDirection. The preview is rotated only when the orientation the layout needs
        /// differs from the current one, so it does not flip needlessly.
        /// </summary>
        private void cmbPrintDirection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_bolIsLoaded && (sender as FrameworkElement).IsLoaded)
                {
                    SetCursor(Cursors.Wait);
                    m_eBeforeEmfAreaType = ePrEmfAreaChangeType.Landscape;
                    bool _bolOld = IsPreviewLandscape();
                    this.Landscape = cmbPrintDirection.Items[1] == sender;
                    // ２ｐａｇｅ＠１Ｓｈｅｅｔではポートレート時のみ横長表示となる
                    bool _bolNew = true;
                    if (this.Landscape)
                    {
                        switch (LayoutCount)
                        {
                            case 1:
                            case 3:
                            case 4:
                                break;
                            case 2:
                            case 8:
                                _bolNew = false;
                                break;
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
                                _bolNew = false;
                                break;
                        }
                    }
                    if (_bolOld != _bolNew)
                    {
                        RotatePreview(_bolNew);
                    }

                    DrawPreview();
                    // Zoom(ExpandWidth, FIt) 設定中か?
                    if (_bolOld != _bolNew)
                    {
                        if (btnFitWidth.IsChecked.Value || btnFitZoom.IsChecked.Value)
                        {
                            // 印刷対象があるかどうか調べて、存在する場合のみ操作する
                            if ((lstThumbnail.DataContext as PrThumbnailListItemCollection).Where(_itemThmbnail => _itemThmbnail.EmfFile.IsPrint).Count() != 0)
                            {
                                // ズーム倍率を画像の大きさに合わせる
                                FitPreviewZoom();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string strErrorMsg = "印刷の向きの選択変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strErrorMsg);
                System.Windows.MessageBox.Show(this, strErrorMsg, "Print Expert - 印刷の向きの選択", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }
        /// <summary>
        /// When the paper-size list loads, it scrolls to the first item in m_colSizes marked
        /// IsSizeSelected. Errors are ignored.
        /// </summary>
        private void lstPaperSizes_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ListBox _lstSender = sender as ListBox;
                if (_lstSender != null)
                {
                    foreach (PrSizeListItem _item in m_colSizes)
                    {
                        if (_item.IsSizeSelected)
                        {
                            _lstSender.ScrollIntoView(_item);
                            break;
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Opens the duplex print settings form modally, passing the printer settings store
        /// m_spePrinterSettings. The using block disposes the form after it closes.
        /// </summary>
        private void btnPrintTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                using (PrDuplexPrintSettingForm frmDuplexSetting = new PrDuplexPrintSettingForm(m_spePrinterSettings))
                {
                    frmDuplexSetting.ShowDialog();
                }
            }
            catch(Exception _exp)
            {
                string _strErrorMsg = "両面印刷設定画面の表示に失敗しました。\r\n" + _exp.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _exp.Message);
                System.Windows.MessageBox.Show(this, _exp.Message, "Print Expert - 両面印刷設定", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }
        /// <summary>
        /// Opens the system settings form. The values are written by the form's SaveSettings event
        /// while the dialog is open, and this window reloads them only after ShowDialog returns OK.
        /// </summary>
        private void btnSystemSttings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                PrSystemSettingForm _frmSystemSetting = null;
                // システム設定画面を表示して設定値を編集できるようにします
                bool _bolNeedLoadPrinter = false;
                try 
                {
                    _frmSystemSetting = new PrSystemSettingForm(m_speUserSettings);
                    // The saved values go to two stores. The EMF folder, monochrome preview and
                    // printer ability go to PrAgentSettings and are written by Save(). Preview
                    // resolution, saving-rate reflection and auto-disable of printed pages go to
                    // m_UserSettings, which SaveSettings writes through m_speUserSettings.
                    _frmSystemSetting.SaveSettings += new PrSystemSettingForm.SaveSystemSettingEventHandler((_strEmfFolderPath, _fltPreviewResolution, _bolMonochromePreviewFlag, _bolIsReflectSavingRate2Preview, _bolEnablePrinterAbility, _bolIsAutoChangeDisablePrintedPage) =>
                    {
                        SetCursor(Cursors.Wait);
                        PrAgentSettings userSettings = new PrAgentSettings();
                        // This must be read before EnablePrinterAbility is overwritten below. If
                        // the order were reversed, the comparison would always be false and the
                        // printers would never be reloaded.
                        _bolNeedLoadPrinter = userSettings.EnablePrinterAbility != _bolEnablePrinterAbility;
                        userSettings.EmfFolder = _strEmfFolderPath;
                        this.m_UserSettings.PreviewResolution = _fltPreviewResolution;
                        userSettings.MonochromePreviewFlag = _bolMonochromePreviewFlag;
                        m_UserSettings.IsReflectSavingRate2Preview = _bolIsReflectSavingRate2Preview;
                        userSettings.EnablePrinterAbility = _bolEnablePrinterAbility;
                        m_UserSettings.IsAutoChangeDisablePrintedPage = _bolIsAutoChangeDisablePrintedPage;
                        userSettings.Save();

                        SaveSettings(m_speUserSettings, UserSettings);
                    });
                }
                catch
                {
                    // If creating the form or subscribing to its event throws, the form is dropped
                    // and nothing is shown.
                    _frmSystemSetting = null;
                }
                if (_frmSystemSetting != null)
                {
                    using (_frmSystemSetting)
                    {
                        if (_frmSystemSetting.ShowDialog() == Forms.DialogResult.OK)
                        {
                            // After OK, the window reloads user settings, then reloads printers if
                            // the printer-ability setting changed, then redraws the preview.
                            LoadUserSettings(UserSettings, false);
                            // プリンター能力の設定が変更された場合はプリンター情報を読み込み直します
                            if (_bolNeedLoadPrinter)
                            {
                                LoadPrinters(false);
                            }
                            DrawPreview();
                        }
                    }
                }
            }
            catch (Exception _exp)
            {
                string _strErrorMsg = "システム設定画面の表示に失敗しました。\r\n" + _exp.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _strErrorMsg);
                System.Windows.MessageBox.Show(this, _strErrorMsg, "Print Expert - システム設定", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }
        /// <summary>
        /// Resets the settings after a Yes confirmation. Agent settings get monochrome preview on
        /// and printer ability off. User settings start from new defaults but keep IsDeleteEmfFile,
        /// PrinterName, ZoomMode and LastSavedFolder. Each known printer also has its per-user
        /// settings and economize settings reset.
        /// </summary>
        private void btnInitializeSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is set before the confirmation box. Answering No leaves the
                // cursor to be reset in the finally block.
                SetCursor(Cursors.Wait);
                if (System.Windows.MessageBox.Show(this, "設定を初期状態に戻します。よろしいですか？", "Print Expert - 設定値の初期化", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    PrAgentSettings userSetting = new PrAgentSettings(); // システム設定情報
                    userSetting.MonochromePreviewFlag = true;
                    userSetting.EnablePrinterAbility = false;
                    userSetting.Save();
                    // Holds the current settings so the values that are kept can be copied into
                    // the defaults.
                    PrUserSettings _UserSetting = UserSettings;
                    // 初期化した ユーザ設定情報 を保存します
                    PrUserPrinterSettings _userPrinterSettings = new PrUserPrinterSettings();
                    PrUserSettings _UserSettingDefault = new PrUserSettings();
                    _UserSettingDefault.PreviewResolution = 1f;
                    _UserSettingDefault.IsReflectSavingRate2Preview = false;
                    _UserSettingDefault.IsDeleteEmfFile = _UserSetting.IsDeleteEmfFile;
                    _UserSettingDefault.PrinterName = _UserSetting.PrinterName;
                    _UserSettingDefault.ZoomMode = _UserSetting.ZoomMode;
                    _UserSettingDefault.LastSavedFolder = _UserSetting.LastSavedFolder;
                    _UserSettingDefault.IsAutoChangeDisablePrintedPage = false;
                    // A fresh PrPrinterSettings used in two ways. It supplies the default
                    // economize values, and it replaces the settings of any printer whose settings
                    // file is missing. In that case this same instance is saved under that
                    // printer's name.
                    PrPrinterSettings _prnPrinterSettings = new PrPrinterSettings();
                    if (m_colPrinters != null)
                    {
                        foreach (PrPrinterListItem _objPrinterName in m_colPrinters)
                        {
                            // The same default PrUserPrinterSettings object is saved under every
                            // printer name.
                            SaveSettings(m_speUserPrinterSettings, _userPrinterSettings, _objPrinterName.PrinterPrinterName);
                            // プリンター設定情報の読み込みと保存
                            PrPrinterSettings settingObj = null;
                            try
                            {
                                // A missing folder or file is logged as a warning and replaced
                                // with defaults. Any other exception goes to the outer catch and
                                // stops the reset, leaving the printers handled before it already
                                // reset.
                                settingObj = LoadSettings(m_spePrinterSettings, typeof(PrPrinterSettings), _objPrinterName.PrinterPrinterName) as PrPrinterSettings;
                            }
                            catch (DirectoryNotFoundException)
                            {
                                SuperPrintViewerCommon.OutEventLogMessage("w プリンター設定ファイル（" + _objPrinterName.PrinterPrinterName + "）が見つかりませんでした。\r\nプリンター設定ファイルを新規作成します。");
                                settingObj = _prnPrinterSettings;
                            }
                            catch (FileNotFoundException)
                            {
                                SuperPrintViewerCommon.OutEventLogMessage("w プリンター設定ファイル（" + _objPrinterName.PrinterPrinterName + "）が見つかりませんでした。\r\nプリンター設定ファイルを新規作成します。");
                                settingObj = _prnPrinterSettings;
                            }
                            // Only EconomizeEnabled, EconomizeRate and SavingMethod are reset; the
                            // other values loaded from the printer's file are saved back
                            // unchanged.
                            settingObj.EconomizeEnabled = _prnPrinterSettings.EconomizeEnabled;
                            settingObj.EconomizeRate = _prnPrinterSettings.EconomizeRate;
                            settingObj.SavingMethod = _prnPrinterSettings.SavingMethod;
                            SaveSettings(m_spePrinterSettings, settingObj, _objPrinterName.PrinterPrinterName);
                            // The printer currently in use has its reset settings applied to the
                            // controls right away.
                            if (m_UserSettings.PrinterName == _objPrinterName.PrinterPrinterName)
                            {
                                LoadPrinterSettings(settingObj);
                            }
                        }
                    }
                    SaveSettings(m_speUserSettings, _UserSettingDefault);
                    SuperPrintViewerCommon.OutEventLogMessage("i 各種設定値を初期化しました。");
                    System.Windows.MessageBox.Show(this, "設定を初期状態に戻しました。", "Print Expert - 設定値の初期化", MessageBoxButton.OK, MessageBoxImage.Information);
                    // After the user is told the reset is done, the window reloads: user defaults,
                    // then printer-user defaults, then the preview rotated to Landscape, then a
                    // redraw and a fit zoom when a fit mode is pressed.
                    LoadUserSettings(_UserSettingDefault, false);
                    LoadUserPrinterSettings(_userPrinterSettings);
                    RotatePreview(Landscape);
                    DrawPreview();
                    if (btnFitZoom.IsChecked.Value || btnFitWidth.IsChecked.Value)
                    {
                        FitPreviewZoom();
                    }
                }
            }
            catch (Exception ex)
            {
                string _strErrorMsg = "設定値の初期化中にエラーが発生しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _strErrorMsg);
                System.Windows.MessageBox.Show(this, _strErrorMsg, "Print Expert - 設定値の初期化", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // m_bolIsUpdate is cleared whatever the outcome, so later thumbnail selection
                // events are not ignored.
                m_bolIsUpdate = false;
                SetCursor(null);
            }
        }
        /// <summary>
        /// Opens help\index.html under the InstalledFolder from the agent settings. A missing file
        /// throws, so the error box names the file.
        /// </summary>
        private void mnuHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                //===========================================================================================
                // 説明書（HTML形式）を表示する
                //===========================================================================================
                // ヘルプファイルのパスを取得します 
                string _strFuncPath = System.IO.Path.Combine(new PrAgentSettings().InstalledFolder, @"help\index.html");
                // ファイルはありません？
                if (!File.Exists(_strFuncPath))
                {
                    throw new Exception(Path.GetFileName(_strFuncPath) + " が見つかりませんでした。");
                }
                // Help.ShowHelp takes a Windows Forms Control as its parent, which a WPF Window is
                // not. A temporary control fills that role and is disposed after the call.
                using (System.Windows.Forms.Control ctlHelpParent = new System.Windows.Forms.Control())
                {
                    System.Windows.Forms.Help.ShowHelp(ctlHelpParent, _strFuncPath);
                }
            }
            catch (Exception ex)
            {
                string _strErrorMsg = "ヘルプの表示に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _strErrorMsg);
                System.Windows.MessageBox.Show(this, _strErrorMsg, "Print Expert - ヘルプ", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }
        /// <summary>
        /// Shows the version form modally. If the form cannot be constructed, nothing is shown and
        /// no message appears.
        /// </summary>
        private void mnuVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetCursor(Cursors.Wait);
                PrVersionForm _frmVersion = null;
                try { _frmVersion = new PrVersionForm(); }
                catch { _frmVersion = null; }
                if (_frmVersion != null)
                {
                    using (_frmVersion)
                    {
                        _frmVersion.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                string _strErrorMsg = "バージョン情報の表示に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _strErrorMsg);
                System.Windows.MessageBox.Show(this, _strErrorMsg, "Print Expert - バージョン情報", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }

        /// <summary>
        /// Handles a change of thumbnail selection. Events are ignored while m_bolIsUpdate is set
        /// or while the list is restoring its selected index, and also while a drag item exists.
        /// _bolFlag records whether this call raised m_bolIsUpdate itself, so the finally block
        /// clears only a flag it owns.
        /// </summary>
        private void lstThumbnail_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool _bolFlag = false;
            try
            {
                if (!m_bolIsUpdate && !lstThumbnail.RestoringSelectedIndex)
                {
                    m_bolIsUpdate = true;
                    _bolFlag = true;
                    if (m_bolIsLoaded && (sender as FrameworkElement).IsLoaded && e.AddedItems.Count != 0)
                    {
                        SetCursor(Cursors.Wait);
                        if (!PrDragDropItem.HasDraggingItem())
                        {
                            PrThumbnailListItem _newItem = e.AddedItems[0] as PrThumbnailListItem;
                            // A disabled page selected by left click shows a warning, and the
                            // selection goes back to the item that was deselected. Example: moving
                            // from page 1 to disabled page 3 puts SelectedIndex back at page 1's
                            // index. A right-click selection of a disabled page is neither warned
                            // about nor reverted, and it gets no preview because the IsPrint
                            // branch below is skipped.
                            if (!_newItem.EmfFile.IsPrint && lstThumbnail.IsRightMouseClick == false)
                            {
                                System.Windows.MessageBox.Show(this, "このページは無効になっているため、プレビューを表示できません。", "Print Expert - プレビューの表示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                // 選択状態を戻す
                                if (e.RemovedItems.Count != 0)
                                {
                                    try
                                    {
                                        // The flag is raised while the selection is put back, so
                                        // the SelectionChanged event this raises is ignored.
                                        // Items.Refresh then re-renders the list.
                                        m_bolIsUpdate = true;
                                        PrThumbnailListItemCollection objThumbnail = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                                        lstThumbnail.SelectedIndex = objThumbnail.IndexOf(e.RemovedItems[0] as PrThumbnailListItem);
                                        lstThumbnail.Items.Refresh();
                                    }
                                    finally
                                    {
                                        m_bolIsUpdate = false;
                                    }
                                }
                                return;
                            }
                            // １ページ分のデータを印刷対象にしてプレビューを表示する
                            if (_newItem.EmfFile.IsPrint)
                            {
                                // The flag is cleared here rather than in finally, so selection
                                // changes raised from this point on are handled again. The preview
                                // is not redrawn while m_bolInitSelectFlag is set.
                                m_bolIsUpdate = false;
                                UpdatePageMoveInfo();
                                lstThumbnail.ScrollIntoView(lstThumbnail.SelectedItem);
                                // プレビューの更新
                                if (!m_bolInitSelectFlag)
                                {
                                    DrawPreview();
                                }

                                // 選択位置を記憶する
                                lstThumbnail.BeforeSelectedIndex = lstThumbnail.SelectedIndex;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string _strErrorMsg = "プレビュー表示の更新に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + _strErrorMsg);
                System.Windows.MessageBox.Show(this, _strErrorMsg, "Print Expert - プレビュー表示", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Clears the flag only if this call set it. A nested call that returned early
                // leaves the outer caller's flag in place.
                if (_bolFlag) m_bolIsUpdate = false;
                SetCursor(null);
            }
        }

        /// <summary>
        /// Handles a page's print checkbox, only while m_bolResumeDrawing is true. The status-bar
        /// page and sheet counts are updated first.
        /// </summary>
        private void chkIsPrint_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_bolResumeDrawing)
                {
                    SetCursor(Cursors.Wait);
                    PrThumbnailListItemCollection objThumbnail = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                    CheckBox chkSender = sender as CheckBox;
                    // この処理が終わるまで競合が無い様にしておく。
                    lock (typeof(PrThumbnailListItemCollection))
                    {
                        SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : chkIsPrint_Checked()");
                        if (m_bolIsLoaded && chkSender != null && chkSender.IsLoaded && m_bolResumeDrawing)
                        {
                            // ------------------------
                            // ステータスバーに、印刷されるページ数と紙数を表示する
                            // ------------------------
                            SetStatusBarEnabledPrintCount();
                            SetStatusBarPrintPaperCount();

                            if (chkSender.IsChecked.Value == false)
                            {
                                // チェック解除
                                PrThumbnailListItem _objThumbnailItem = chkSender.Tag as PrThumbnailListItem;
                                if (objThumbnail != null && _objThumbnailItem != null)
                                {
                                    int _intCurrentIndex = objThumbnail.IndexOf(_objThumbnailItem);
                                    // Disabling the selected page, or any page when nothing is
                                    // selected, moves the selection to the next printable page
                                    // after it, or else the nearest one before it. The return
                                    // skips the rest of this method, and the redraw comes from the
                                    // SelectionChanged event that setting SelectedIndex raises.
                                    // Example: pages 0 to 4 with page 2 selected, pages 3 and 4
                                    // disabled and page 1 enabled gives SelectedIndex 1. If no
                                    // other page is printable, the code falls through.
                                    if (_intCurrentIndex == lstThumbnail.SelectedIndex || 
                                        lstThumbnail.SelectedIndex == -1)
                                    {
                                        // このプレビューを無効チェック変更する => カーソルが見ているイメージを自動的に切り替えて開く
                                        for( int index = _intCurrentIndex + 1; index < objThumbnail.Count ; ++index )
                                        {
                                            if (objThumbnail[index].EmfFile.IsPrint)
                                            {
                                                lstThumbnail.SelectedIndex = index;
                                                return;
                                            }
                                        }
                                        // 後方に印刷対象ページが無い場合は前方を探す
                                        for (int index = _intCurrentIndex - 1; index >= 0 ; --index)
                                        {
                                            if (objThumbnail[index].EmfFile.IsPrint)
                                            {
                                                lstThumbnail.SelectedIndex = index;
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // チェック有効化
                                if (objThumbnail.Count(_item => _item.EmfFile.IsPrint) == 1)
                                {
                                    lstThumbnail.SelectedIndex = objThumbnail.IndexOf(objThumbnail.Single(_item=>_item.EmfFile.IsPrint));
                                }
                            }
                            UpdatePageMoveInfo();
                            // The preview grid is collapsed when no page is printable, and the
                            // Visible check below then skips DrawPreview.
                            grdPreview.Visibility = objThumbnail.Count(_item => _item.EmfFile.IsPrint) != 0 ? Visibility.Visible : Visibility.Collapsed;
                        }

                        // プレビューが表示されている場合は再描画する
                        if (grdPreview.Visibility == Visibility.Visible)
                        {
                            DrawPreview();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string _strErrorMsg = "プレビューの表示に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + ex.Message);
                System.Windows.MessageBox.Show(this, _strErrorMsg, "Print Expert - プレビューの表示", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                SetCursor(null);
            }
        }
        #endregion イベント
    }
}
