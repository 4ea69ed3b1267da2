using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Printing;
using System.ComponentModel;
namespace Intercom.SuperPrint
{
    /// <summary>
    /// SuperPrintViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class SuperPrintViewer : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// PDFファイルに保存する
        /// </summary>
        /// <param name="inLoadEMFAsImage">EMFを画像として出力する場合は true</param>
        private void ExportPDF( bool inLoadEMFAsImage)
        {
            //loademfを画像としてExportPDFに渡す。
            _loadEMFAsImage = inLoadEMFAsImage;
            // The export flag is stored in a field before any check runs, so a later export reads
            // the mode of the last button pressed, even when this call returns early.
            ShowExpiredDlg();

            // The library is loaded once and kept in qp; if loading or unlocking fails, qp stays
            // null and the next export tries again.
            if (qp == null)
            {
                string strFileName = "DebenuPDFLibraryDLL1016.dll";
                // IntPtr.Size is 8 only in a 64-bit process, and the native DLL must match the
                // process bitness, so the 64-bit file name is chosen there.
                if (IntPtr.Size == 8) { strFileName = "DebenuPDFLibrary64DLL1016.dll"; }
                qp = new DebenuPDFLibraryDLL1016.PDFLibrary(strFileName);
                if (qp.LibraryLoaded())
                {
                    qp.UnlockKey("YOUR-PDF-LIBRARY-LICENSE-KEY");
                    // A library that loads but does not unlock is dropped, so the export below is
                    // skipped with no message to the user.
                    if (qp.Unlocked() == 0) { qp = null; }
                }
                else
                {
                    qp = null;
                }
            }

            if (qp != null)
            {
                try
                {
                    btnApp.IsContextMenuOpen = false;
                   
                    if (this.lstThumbnail.Items.Count == 0)
                    {
                        MessageBox.Show(this, "保存するデータがありません。", "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                   
                    // Only pages whose EmfFile.IsPrint is set are exported; an empty thumbnail
                    // list is caught above, and a list with every page disabled is caught below.
                    IEnumerable<PrThumbnailListItem> e2
                     = from _item in this.lstThumbnail.DataContext as PrThumbnailListItemCollection
                       where _item.EmfFile.IsPrint
                       select _item;
                    if (e2.Count() == 0)
                    {
                        MessageBox.Show(this, "有効なデータが存在しないため、PDFファイルに保存することができません。" + "\r\n" + "1 件以上のデータを有効にしてから保存してください。", "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    
                    using (System.Windows.Forms.SaveFileDialog _sv = new System.Windows.Forms.SaveFileDialog())
                    {
                        string _strSavedFolder = this.m_UserSettings.LastSavedFolder;
                        _sv.Filter = "PDFファイル(*.pdf)|*.pdf|" + "すべてのファイル(*.*)|*.*";
                        // If the last saved folder is unset or no longer exists, the dialog opens
                        // in the user's Personal folder.
                        _sv.InitialDirectory = (!string.IsNullOrEmpty(_strSavedFolder) && Directory.Exists(_strSavedFolder)) ? _strSavedFolder : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        _sv.FileName = this.GetPDFFilename();
                        _sv.RestoreDirectory = true;
                        // No overwrite prompt is shown, so choosing an existing file name replaces
                        // that file without asking.
                        _sv.OverwritePrompt = false;
                        _sv.AddExtension = true;
                        _sv.SupportMultiDottedExtensions = true;
                        _sv.DefaultExt = "pdf";
                        if (_sv.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {

                            // The export runs on a thread-pool thread, so exceptions thrown there
                            // are not caught by the handler below, which covers only the checks
                            // and the dialog.
                            System.Threading.ThreadPool.QueueUserWorkItem(
                                new System.Threading.WaitCallback(this.ExportPDFProc),_sv.FileName);
       
                        }
                    }
                }
                catch (Exception e)
                {
                    string _strMessage = "PDFファイルの保存中にエラーが発生しました。" + "\r\n" + e.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + _strMessage);
                    MessageBox.Show(this, _strMessage, "Print Expert - 保存", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// 保存処理の終了状態（中止された場合以外は OK）
        /// </summary>
        private ePDRRS StatusOut(ePrExportOperationType _type)
        {
            return (_type == ePrExportOperationType.Cancel) ? ePDRRS.Cancel : ePDRRS.OK;
        }

        /// <summary>
        /// PDF用のファイル名を得る
        /// </summary>
        /// <returns></returns>
        private string GetPDFFilename()
        {
            // m_strDocumentName must not be null, since Trim is called on it before the empty
            // check.
            string _strFname = this.m_strDocumentName.Trim();
            if (string.IsNullOrEmpty(_strFname))
            {
                // A blank document name gives a time-stamped name, for example
                // PrintExpert2024-01-31-09-05-07.pdf.
                return string.Format("{0}{1:yyyy-MM-dd-HH-mm-ss}.pdf", "PrintExpert", DateTime.Now);
                
            }
            string _strPermissionFileName = "\\/:*?\"<>|";
            // Each character that Windows forbids in file names becomes '_', for example "a/b:c"
            // becomes "a_b_c".
            foreach (char i in _strPermissionFileName) { _strFname = _strFname.Replace(i, '_'); }


          
            if ( ! Path.GetExtension(_strFname).Equals(".pdf", StringComparison.OrdinalIgnoreCase) )
            {
                   // Trailing dots are removed before ".pdf" is added, so "Report." becomes
                   // "Report.pdf", not "Report..pdf"; "Report.txt" becomes "Report.txt.pdf".
                   _strFname = _strFname.TrimEnd('.') + ".pdf";
            }
            return _strFname;
        }

        /// <summary>
        /// PDF Click イベント
        /// </summary>
        /// <param name="sender">An object that represents the event source.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void btnExportPdf_Click(object sender, RoutedEventArgs e)
        {
            // The PDF button exports pages as text; the image button and menu item pass true
            // instead.
            ExportPDF(false);
        }
        /// <summary>
        /// プリセット印刷方法コンボボックス 選択変更
        /// </summary>
        /// <param name="sender">An object that represents the event source.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void cmbPredefined_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PredefinedChanged();
        }

        /// <summary>
        /// メニュー：ライセンスキー入力 クリック
        /// </summary>
        /// <param name="sender">An object that represents the event source.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void mnuEnterKey_Click(object sender, RoutedEventArgs e)
        {
            ShowLicenseDialog();
        }

        /// <summary>
        /// PDF(画像)ボタン クリック
        /// </summary>
        /// <param name="sender">An object that represents the event source.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void btnExportPdfImage_Click(object sender, RoutedEventArgs e)
        {
            ExportPDF(true);
        }

        /// <summary>
        /// メニュー：弊社ホームページから購入する クリック
        /// </summary>
        /// <param name="sender">An object that represents the event source.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void mnuBuyProduct_Click(object sender, RoutedEventArgs e)
        {
            Common.OpenURL(Settings.PerMachine.PurchaseURL);
        }

        /// <summary>
        /// メニュー：ユーザー登録(無料) クリック
        /// </summary>
        /// <param name="sender">An object that represents the event source.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void mnuUserRegistration_Click(object sender, RoutedEventArgs e)
        {
            Common.OpenURL(Settings.PerMachine.RegisterURL);
        }

        /// <summary>
        /// メニュー：製品ページ クリック
        /// </summary>
        /// <param name="sender">An object that represents the event source.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void mnuProductPage_Click(object sender, RoutedEventArgs e)
        {
            Common.OpenURL(Settings.PerMachine.ProductURL);
        }
        /// <summary>
        /// メニュー：PDF保存(画像)
        /// </summary>
        /// <param name="sender">An object that represents the event source.</param>
        /// <param name="e">An object that contains the event data.</param>
        private void mnuExportPDFImage_Click(object sender, RoutedEventArgs e)
        {
            ExportPDF(true);
        }

        /// <summary>
        /// ウィンドウを閉じる(例外は無視する)
        /// </summary>
        private void CloseQuietly()
        {
            // Any exception from Close is swallowed, so this can be called while the window is
            // already closing.
            try
            {
                Close();
            }
            catch
            {
            }
        }
    }
}
