/*
 * Handles the print window's startup defaults, saving of settings, the background print run and
 * the page indexes for each sheet. LoadForceSetting combines the forced startup modes with stored
 * per-user values to set the color, duplex and N-up controls. The SaveXxx methods each load a
 * settings object, create and save a default if its folder or file is missing, copy in the current
 * window state and write it back. StartPrintThread checks the thumbnail list on the UI thread and
 * queues PrintProc on the thread pool. PrintProc waits on m_semPrintControlDataSync, builds the
 * data with GetPrintControlData and prints while holding the lock on
 * typeof(PrThumbnailListItemCollection). Each UI step is marshalled through Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// SuperPrintViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class SuperPrintViewer : Window, INotifyPropertyChanged
    {
        #region プライベート メソッド（Form時の初期化）

        #region LoadForceSetting
        #region LoadForceSetting( _intForceMonochromeMode, _intForceDuplexMode, _intForceLayoutMode )
        /// <summary>
        /// 引数(モノクロ印刷、両面印刷、Nアップ印刷)の起動時設定を適用する。
        /// </summary>
        /// <param name="_intForceMonochromeMode">モノクロ印刷の起動時の設定値。(0:ユーザー依存、1:カラー印刷強制、2:モノクロ印刷強制)</param>
        /// <param name="_intForceDuplexMode">両面印刷の起動時の設定値。(0:ユーザー依存、1:片面印刷強制、2:両面印刷強制)</param>
        /// <param name="_intForceLayoutMode">Nアップ印刷の起動時の設定値。(0:ユーザー依存、1:1アップ印刷強制、2:2アップ印刷強制、3:4アップ印刷強制(左上→右)、4:4アップ印刷強制(左上→下)、5:小冊子印刷強制)</param>
        private void LoadForceSetting(int _intForceMonochromeMode, int _intForceDuplexMode, int _intForceLayoutMode)
        {
            // Each force mode is reduced to its absolute value, so a negative value selects the
            // same mode as its positive one; the sign is kept only in the ForceXxx properties (see
            // the Math.Sign calls below). Math.Abs throws OverflowException for int.MinValue.
            int intForceModeDenormalization = 0;
            //モノクロ印刷
            intForceModeDenormalization = Math.Abs(_intForceMonochromeMode);
            // Mode 0 takes the color setting from the printer's monochrome mode. If that lookup
            // throws, bolUserMonochromeMode stays false and monochrome is selected. Values above 2
            // leave both radio buttons unchanged.
            if (intForceModeDenormalization == 0)
            {
                bool bolUserMonochromeMode = false;
                try
                {
                    //プリンター読み取り [UserSettings]
                    bolUserMonochromeMode = (PrIS3Library.GetMonochromeMode(m_UserSettings.PrinterName) == false);
                }
                catch { }
                // Both buttons are set here so the pair always matches the printer reading.
                rboColorPrint.IsChecked = bolUserMonochromeMode;
                rboMonochromePrint.IsChecked = !bolUserMonochromeMode;
            }
            else if (intForceModeDenormalization == 1)
            {
                // Only the color button is set in the forced branches; the monochrome button is
                // not written here.
                rboColorPrint.IsChecked = true;
            }
            else if (intForceModeDenormalization == 2)
            {
                rboMonochromePrint.IsChecked = true;
            }
            //両面印刷
            intForceModeDenormalization = Math.Abs(_intForceDuplexMode);
            // Mode 0 takes DuplexFlag from the per-user settings saved for the current printer
            // name. A load failure of any kind falls back to single-sided (false).
            if (intForceModeDenormalization == 0)
            {
                bool bolUserDuplexFlag = false;
                try
                {
                    //プリンター読み取り [UserPrinterSettings]
                    bolUserDuplexFlag = ((PrUserPrinterSettings)m_speUserPrinterSettings.Load(typeof(PrUserPrinterSettings), m_UserSettings.PrinterName)).DuplexFlag;
                }
                catch { }
                DuplexFlag = bolUserDuplexFlag;
            }
            else if (intForceModeDenormalization == 1)
            {
                DuplexFlag = false;
            }
            else if (intForceModeDenormalization == 2)
            {
                // Forced duplex (2) is applied only when the printer reports duplex capability;
                // otherwise the user is told and single-sided is used instead.
                if (PrPrintControl.GetPrinterAbilityEx(m_UserSettings.PrinterName).CanDuplexPrint)
                {
                    DuplexFlag = true;
                }
                else
                {
                    MessageBox.Show(this, "両面印刷を設定できないプリンターが選択されているため、[両面印刷] のチェックを OFF にします。", "Print Expert - 起動", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Rewrites the stored force mode to "forced single-sided" and keeps its sign,
                    // e.g. 2 becomes 1 and -2 becomes -1, so it agrees with the DuplexFlag set on
                    // the next line.
                    ForceDuplexMode = Math.Sign(ForceDuplexMode);
                    DuplexFlag = false;
                }
            }

            //Ｎアップ印刷
            intForceModeDenormalization = Math.Abs(_intForceLayoutMode);
            // Mode 0 takes LayoutCount from the stored user settings, defaulting to 1 if loading
            // fails. BookletMode and IsAlloc4Horizontal keep whatever values the properties
            // already hold.
            if (intForceModeDenormalization == 0)
            {
                int intUserLayoutCount = 1;
                try
                {
                    //プリンター読み取り [UserSettings]
                    intUserLayoutCount = ((PrUserSettings)m_speUserSettings.Load(typeof(PrUserSettings))).LayoutCount;
                }
                catch { }
                LayoutCount = intUserLayoutCount;
                // The five PrBoolData resources act as one exclusive selection of the layout
                // options: 2 with BookletMode gives booklet, 2 without it gives 2-up, 4 is split
                // by IsAlloc4Horizontal, and 1 gives 1-up. Any other count leaves all five false.
                var bindAllocBooklet            =   this.FindResource("bindAllocBooklet") as PrBoolData;
                var bindAlloc2                  =   this.FindResource("bindAlloc2") as PrBoolData;
                var bindAlloc4H                 =   this.FindResource("bindAlloc4H") as PrBoolData;
                var bindAlloc4V                 =   this.FindResource("bindAlloc4V") as PrBoolData;
                var bindAlloc1                  =   this.FindResource("bindAlloc1") as PrBoolData;
                bindAllocBooklet.BoolData       =   (intUserLayoutCount == 2)   &&     BookletMode;
                bindAlloc2.BoolData             =   (LayoutCount == 2)          && !   BookletMode;
                bindAlloc4H.BoolData            =   (intUserLayoutCount == 4)   &&     IsAlloc4Horizontal;
                bindAlloc4V.BoolData            =   (intUserLayoutCount == 4)   && !   IsAlloc4Horizontal;
                bindAlloc1.BoolData             =   (intUserLayoutCount == 1);
                // The booklet duplex checkbox is shown only in booklet mode.
                chkPrintBothSideBooklet.Visibility = (BookletMode == true) ? Visibility.Visible 
                                                                           : Visibility.Collapsed;
                // The ordinary duplex checkbox is enabled only when the printer can duplex and
                // booklet mode is off.
                chkPrintBothSide.IsEnabled       =  PrCommon.GetPrinterAbility(m_UserSettings.PrinterName).CanDuplexPrint ? !BookletMode 
                                                                                                                          : false;
                
            }
            else
            {
                // setAllocBool stays null for modes above 5, so the reference comparisons below
                // set every layout flag to false in that case.
                PrBoolData setAllocBool = null;
                if (intForceModeDenormalization == 1)
                {
                    LayoutCount = 1;
                    BookletMode = false;
                    setAllocBool = this.FindResource("bindAlloc1") as PrBoolData;
                }
                else if (intForceModeDenormalization == 2)
                {
                    LayoutCount = 2;
                    BookletMode = false;
                    setAllocBool = this.FindResource("bindAlloc2") as PrBoolData;
                }
                else if (intForceModeDenormalization == 3)
                {
                    LayoutCount = 4;
                    IsAlloc4Horizontal = true;
                    BookletMode = false;
                    setAllocBool = this.FindResource("bindAlloc4H") as PrBoolData;
                }
                else if (intForceModeDenormalization == 4)
                {
                    LayoutCount = 4;
                    IsAlloc4Horizontal = false;
                    BookletMode = false;
                    setAllocBool = this.FindResource("bindAlloc4V") as PrBoolData;
                }
                else if (intForceModeDenormalization == 5)
                {
                    // Booklet printing needs duplex, so mode 5 is honored only on a duplex-capable
                    // printer; otherwise it falls back to 2-up.
                    if (PrPrintControl.GetPrinterAbilityEx(m_UserSettings.PrinterName).CanDuplexPrint)
                    {
                        LayoutCount = 2;
                        BookletMode = true;
                        setAllocBool = this.FindResource("bindAllocBooklet") as PrBoolData;
                    }
                    else
                    {
                        MessageBox.Show(this, "両面印刷を設定できないプリンターが選択されているため、[N アップ印刷] を小冊子から 2 ページへ変更します。", "Print Expert - 起動", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Stores the fallback as forced 2-up with the original sign, e.g. 5
                        // becomes 2 and -5 becomes -2.
                        ForceLayoutMode = (2) * Math.Sign(ForceLayoutMode);
                        LayoutCount = 2;
                        BookletMode = false;
                        setAllocBool = this.FindResource("bindAlloc2") as PrBoolData;
                    }
                }
                // Each flag is true only when it is the same object as the chosen resource, so at
                // most one layout flag ends up true.
                var bindAllocBooklet = this.FindResource("bindAllocBooklet") as PrBoolData;
                bindAllocBooklet.BoolData = (setAllocBool == bindAllocBooklet);
                var bindAlloc2 = this.FindResource("bindAlloc2") as PrBoolData;
                bindAlloc2.BoolData = (setAllocBool == bindAlloc2);
                var bindAlloc4H = this.FindResource("bindAlloc4H") as PrBoolData;
                bindAlloc4H.BoolData = (setAllocBool == bindAlloc4H);
                var bindAlloc4V = this.FindResource("bindAlloc4V") as PrBoolData;
                bindAlloc4V.BoolData = (setAllocBool == bindAlloc4V);
                var bindAlloc1 = this.FindResource("bindAlloc1") as PrBoolData;
                bindAlloc1.BoolData = (setAllocBool == bindAlloc1);
                chkPrintBothSideBooklet.Visibility = (BookletMode == true) ? Visibility.Visible 
                                                                           : Visibility.Collapsed;
                chkPrintBothSide.IsEnabled       =  PrCommon.GetPrinterAbility(m_UserSettings.PrinterName).CanDuplexPrint ? !BookletMode 
                                                                                                                          : false;
            }
        }

        #endregion
        #endregion
        #region SaveConfig

        /// <summary>
        /// コンフィグを保存します。
        /// </summary>
        private void SaveConfig()
        {
            // Stores only the window position and size from the m_dbl fields. Failures are logged
            // with the "w" prefix and not rethrown, so closing continues.
            try
            {
                var config = new PrSuperPrintViewer
                {
                    Left = m_dblLeft,
                    Top = m_dblTop,
                    Width = m_dblWidth,
                    Height = m_dblHeight,
                };

                // m_speSpu may be null; the two-argument SaveSettings then builds a serializer for
                // the config's runtime type.
                SaveSettings(m_speSpu, config);
            }
            catch (Exception e)
            {
                SuperPrintViewerCommon.OutEventLogMessage("w コンフィグ設定の保存に失敗しました。\r\n" + e.Message);
            }
        }

        #endregion
        #region SaveSettings

        /// <summary>
        /// Writes one settings object with the unnamed Save overload. A parser created here for a
        /// null _spe is local only and is not stored back into the caller's field.
        /// </summary>
        private void SaveSettings(PrSettingsParserEx _spe, object _objInf)
        {
            var type = _objInf.GetType();
            if (_spe == null)
            {
                _spe = new PrSettingsParserEx(new XmlSerializer(type));
            }
            _spe.Save(_objInf);
        }

        /// <summary>
        /// Named save without a user; it passes null so the two-argument Save overload is used.
        /// </summary>
        private void SaveSettings(PrSettingsParserEx _spe, object _objInf, string _strName)
        {
            SaveSettings(_spe, _objInf, _strName, null);
        }

        /// <summary>
        /// Any type except PrPrinterSettings is saved directly on the calling thread.
        /// PrPrinterSettings is saved inside an action that runs on the UI thread, because it walks
        /// m_colPrinters. A null _strUser selects the Save overload without a user.
        /// </summary>
        private void SaveSettings(PrSettingsParserEx _spe, object _objInf, string _strName, string _strUser)
        {

            Type type = _objInf.GetType();
            if (type != typeof(PrPrinterSettings))
            {
                if (_spe == null)
                {
                    _spe = new PrSettingsParserEx(new XmlSerializer(type));
                }
                if (_strUser == null)
                {
                    _spe.Save(_objInf, _strName);
                }
                else
                {
                    _spe.Save(_objInf, _strName, _strUser);
                }
            }
            else
            {
                if (_spe == null)
                {
                    _spe = new PrSettingsParserEx(new XmlSerializer(typeof(PrPrinterSettings)));
                }

                // The loop below finds the first m_colPrinters entry whose printer name matches
                // _strName, ignoring case, and then stops looking.
                PrPrinterListItem _itemSave = null;

                Exception _err = null;
                // Exceptions inside the action are captured in _err rather than thrown, so a
                // failure on the dispatcher thread can be rethrown on the caller's thread.
                Action actAction = () =>
                    {
                        try
                        {
                            foreach (PrPrinterListItem _item in m_colPrinters)
                            {
                                if (0 == string.Compare(_item.PrinterPrinterName, _strName, true))
                                {
                                    _itemSave = _item;
                                    break;
                                }
                            }
                            if (_strUser == null)
                            {
                                _spe.Save(_objInf, _strName);
                            }
                            else
                            {
                                _spe.Save(_objInf, _strName, _strUser);
                            }
                        }
                        catch (Exception e)
                        {
                            _err = e;
                        }
                    };
                // The action runs inline when the caller is already on the application's
                // dispatcher thread. Otherwise, including when Application.Current is null, it is
                // run synchronously through this window's Dispatcher.
                if ((Application.Current != null) && Application.Current.CheckAccess())
                {
                    actAction.Invoke();
                }
                else
                {
                    this.Dispatcher.Invoke(actAction);
                }
                if (_err != null)
                {
                    // Rethrowing the captured variable restarts the exception's stack trace at
                    // this line.
                    throw _err;
                }
            }
        }

        #endregion
        #region SaveUserSettings

        /// <summary>
        /// Loads the stored user settings, creates them if missing, copies the current window state
        /// over them and saves them. Every failure is logged with the "e" prefix and swallowed.
        /// </summary>
        private void SaveUserSettings()
        {
            try
            {
                // A missing folder or file is handled by saving a default PrUserSettings first and
                // then filling it in. Any other load exception goes to the outer catch and nothing
                // is saved.
                PrUserSettings _objUS = null;
                try
                {
                    _objUS = LoadSettings(m_speUserSettings, typeof(PrUserSettings)) as PrUserSettings;
                }
                catch (DirectoryNotFoundException)
                {
                    SuperPrintViewerCommon.OutEventLogMessage("w ユーザー別フォルダーが見つかりませんでした。\r\nユーザー別フォルダーを新規作成します。");
                    _objUS = new PrUserSettings();
                    SaveSettings(m_speUserSettings, _objUS);
                }
                catch (FileNotFoundException)
                {
                    SuperPrintViewerCommon.OutEventLogMessage("w ユーザー設定ファイルが見つかりませんでした。\r\nユーザー設定ファイルを新規作成します。");
                    _objUS = new PrUserSettings();
                    SaveSettings(m_speUserSettings, _objUS);
                }

                // If LoadSettings returned something that is not a PrUserSettings, the "as" cast
                // gave null and this line throws, which the outer catch logs.
                _objUS.AutoClosePreviewFlag = AutoClosePreviewFlag;
                _objUS.BorderLineMode       = BorderLineMode;
                _objUS.LayoutCount          = LayoutCount;
                _objUS.IsAlloc4Horizontal   = IsAlloc4Horizontal;
                _objUS.PrinterName          = m_UserSettings.PrinterName;
                // ZoomMode is 0 by default, 1 for fit-to-width and 2 for fit-to-zoom; fit-to-width
                // wins if both buttons are checked. A null IsChecked makes .Value throw into the
                // outer catch.
                _objUS.ZoomMode = 0;
                if (btnFitWidth.IsChecked.Value)
                {
                    _objUS.ZoomMode = 1;
                }
                else if (btnFitZoom.IsChecked.Value)
                {
                    _objUS.ZoomMode = 2;
                }
                // Collate comes from the menu item's check state, the same source
                // GetPrintControlData uses for printing.
                _objUS.Collate              = mnuPartUnit.IsChecked;
                _objUS.LastSavedFolder      = m_UserSettings.LastSavedFolder;

                SaveSettings(m_speUserSettings, _objUS);
            }
            catch ( Exception e )
            {
                SuperPrintViewerCommon.OutEventLogMessage("e ユーザー設定ファイルの保存に失敗しました。\r\n" + e.Message);
            }
        }

        #endregion
        #region SaveUserPrinterSettings

        /// <summary>
        /// Same load-or-create-then-save pattern as SaveUserSettings, but keyed by printer name. It
        /// stores the booklet, color, duplex and binding-side choices for that printer.
        /// </summary>
        private void SaveUserPrinterSettings(string _strPrinterName)
        {
            try
            {
                PrUserPrinterSettings _objUPS = null;
                try
                {
                    _objUPS = LoadSettings(m_speUserPrinterSettings, typeof(PrUserPrinterSettings), _strPrinterName) as PrUserPrinterSettings;
                }
                catch (DirectoryNotFoundException)
                {
                    SuperPrintViewerCommon.OutEventLogMessage("w ユーザー別フォルダーが見つかりませんでした。\r\nユーザー別フォルダーを新規作成します。");
                    _objUPS = new PrUserPrinterSettings();
                    SaveSettings(m_speUserPrinterSettings, _objUPS, _strPrinterName);
                }
                catch (FileNotFoundException)
                {
                    SuperPrintViewerCommon.OutEventLogMessage("w ユーザー別プリンター設定ファイル（" + _strPrinterName + "）が見つかりませんでした。\r\nユーザー別プリンター設定ファイルを新規作成します。");
                    _objUPS = new PrUserPrinterSettings();
                    SaveSettings(m_speUserPrinterSettings, _objUPS, _strPrinterName);
                }
                _objUPS.BookletMode     = BookletMode;
                _objUPS.ColorFlag       = ColorFlag;
                _objUPS.DuplexFlag      = DuplexFlag;
                _objUPS.IsBindLongSide  = IsBindLongSide;
                SaveSettings(m_speUserPrinterSettings, _objUPS, _strPrinterName);
            }
            catch (Exception e)
            {
                SuperPrintViewerCommon.OutEventLogMessage("e ユーザー別プリンター設定ファイル（" + _strPrinterName + "）の保存に失敗しました。\r\n" + e.Message);
            }
        }

        #endregion
        #region SavePrinterSettings

        /// <summary>
        /// Convenience overload that passes true for the second argument.
        /// </summary>
        private void SavePrinterSettings(string _strPrinterName)
        {
            SavePrinterSettings(_strPrinterName, true);
        }

        /// <summary>
        /// プリンター設定を保存します。
        /// </summary>
        private void SavePrinterSettings(string _strPrinterName, bool _bolSyncTasktray)
        {
            // Unlike the other savers, this method has no outer catch: load errors other than a
            // missing folder or file, failures from the PrIS3Library calls, and save errors all
            // reach the caller.
            PrPrinterSettings _objPS = null;
            try
            {
                _objPS = LoadSettings(m_spePrinterSettings, typeof(PrPrinterSettings), _strPrinterName) as PrPrinterSettings;
            }
            catch (DirectoryNotFoundException)
            {
                SuperPrintViewerCommon.OutEventLogMessage("w プリンター設定ファイル（" + _strPrinterName + "）が見つかりませんでした。\r\nプリンター設定ファイルを新規作成します。");
                _objPS = new PrPrinterSettings();
                SaveSettings(m_spePrinterSettings, _objPS, _strPrinterName);
            }
            catch (FileNotFoundException)
            {
                SuperPrintViewerCommon.OutEventLogMessage("w プリンター設定ファイル（" + _strPrinterName + "）が見つかりませんでした。\r\nプリンター設定ファイルを新規作成します。");
                _objPS = new PrPrinterSettings();
                SaveSettings(m_spePrinterSettings, _objPS, _strPrinterName);
            }

            Exception _err = null;
            Action actAction = () =>
                {
                    try
                    {
                        // For printers that PrIS3Library accepts, the current SaveEnabled,
                        // SaveRate and SavingMethod values are pushed with the
                        // ISCI_SETTINGS_TEMPORARY target on the UI thread.
                        if (PrIS3Library.IsIS3Applicable(_strPrinterName))
                        {
                            PrIS3Library.SetEnablePrinter(PrIS3Library.ISCI_SETTINGS_TEMPORARY, SaveEnabled);
                            PrIS3Library.SetEconomizeRate(PrIS3Library.ISCI_SETTINGS_TEMPORARY, SaveRate);
                            PrIS3Library.SetSavingMethod(PrIS3Library.ISCI_SETTINGS_TEMPORARY, SavingMethod);
                        }
                    }
                    catch (Exception e)
                    {
                        _err = e;
                    }
                };
            // Same thread choice as in SaveSettings: run inline on the application's dispatcher
            // thread, otherwise invoke synchronously on this window's Dispatcher.
            if ((Application.Current != null) && Application.Current.Dispatcher.CheckAccess())
            {
                actAction.Invoke();
            }
            else
            {
                this.Dispatcher.Invoke(actAction);
            }
            if (_err != null)
            {
                // A PrIS3Library failure is rethrown here, so the settings file below is not
                // written in that case.
                throw _err;
            }
            // Writes back the loaded object, or the new default one, under the printer's name.
            SaveSettings(m_spePrinterSettings, _objPS, _strPrinterName);
        }

        #endregion
        #region DeleteEmfFolders

        /// <summary>
        /// EMFハグを一時保管しているフォルダを削除します。
        /// </summary>
        private void DeleteEmfFolders()
        {
            // The lock keeps other users of m_lstDelEmfFolders out while the list is walked and
            // cleared. Each folder is deleted recursively on its own, so one failure is logged and
            // the loop goes on.
            lock (m_lstDelEmfFolders)
            {
                foreach (string _strPath in m_lstDelEmfFolders)
                {
                    try
                    {
                        Directory.Delete(_strPath, true);
                    }
                    catch (Exception e)
                    {
                        SuperPrintViewerCommon.OutEventLogMessage("e EMF フォルダーの削除に失敗しました。\r\n" + e.Message);
                    }
                }
                // The list is cleared even when some deletes failed, so those folders are not
                // tried again by a later call.
                m_lstDelEmfFolders.Clear();
            }
        }

        #endregion
        #region StartPrintThread

        /// <summary>
        /// Runs on the UI thread. It checks, in order, for no thumbnails, no checked thumbnails and
        /// no selected printer, and shows a message for the first check that fails. Only when all
        /// three pass is the print queued on the thread pool.
        /// </summary>
        private void StartPrintThread(bool _bolPassThrough)
        {
            try
            {
                btnApp.IsContextMenuOpen = false;
                // The type object of PrThumbnailListItemCollection is the shared lock used by
                // PrintProc and the page-checking code to guard the thumbnail collection.
                lock (typeof(PrThumbnailListItemCollection))
                {
                    SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : StartPrintThread()");
                    PrThumbnailListItemCollection collection = (PrThumbnailListItemCollection)lstThumbnail.DataContext;
                    if (collection.Count == 0)
                    {
                        MessageBox.Show(this, "印刷するデータがありません。", "Print Expert - 印刷", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else if (collection.Where((_item) => { return _item.EmfFile.IsPrint; }).Count() == 0)
                    {
                        MessageBox.Show(this, "印刷するデータにチェックを入れてください。", "Print Expert - 印刷", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else if (((m_colPrinters != null) && (m_colPrinters.Count == 0)) ||
                        ((m_UserSettings.PrinterName == null) || (m_UserSettings.PrinterName == "")))
                    {
                        MessageBox.Show(this, "印刷先のプリンターが選択されていません。", "Print Expert - 印刷", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // The pass-through flag is boxed as the work item state and unboxed in
                        // PrintProc.
                        ThreadPool.QueueUserWorkItem(PrintProc, _bolPassThrough);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during the checks, such as a DataContext that is not a
                // PrThumbnailListItemCollection, is shown to the user instead of being thrown.
                MessageBox.Show(this, "印刷に失敗しました。\r\n" + e.Message, "Print Expert - 印刷", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Every UI access goes through Dispatcher.Invoke, and the
        /// print itself runs on this thread. m_semPrintControlDataSync is acquired before printing
        /// and released once, either just before Close or in the finally block.
        /// </summary>
        private void PrintProc(object _obj)
        {
            // Set when the semaphore is released on the close path, so the finally block does not
            // release it a second time.
            bool _bolIsReleasedSem = false;
            try
            {
                bool _saveSettings = false;
                // The progress dialog, wait cursor and disabled window are set up only when the
                // window is visible. The "save settings" checkbox is read here because its state
                // is only reachable on the UI thread. Errors are swallowed, which leaves
                // _saveSettings false.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        if (this.Visibility == Visibility.Visible)
                        {
                            SetCursor(Cursors.Wait);
                            this.IsEnabled = false;
                            // Kept in a field so the error, failure and finally paths can each
                            // close it and null it out.
                            m_dlgProgress = new PrPrintProgressDlg(ePrProgressDlgType.Print, "印刷中です。\r\nしばらくお待ちください。");
                            try
                            {
                                m_dlgProgress.Owner = this;
                            }
                            catch
                            {
                                //ウィンドウオーナー指定に失敗したら中央表示する
                                try
                                {
                                    m_dlgProgress.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                }
                                catch { }
                            }
                            m_dlgProgress.Show();
                        }
                        if (chkSaveSettings.IsChecked == true)
                        {
                            _saveSettings = true;
                        }
                    }
                    catch { }
                }), null);

                PrPrintControl print = new PrPrintControl();
                print.PrintedEventHandler += new EventHandler(PrPrintControl_PrintedEventHandler);
                // Blocks this pool thread until the semaphore is available, so print-data builds
                // guarded by it do not overlap.
                m_semPrintControlDataSync.WaitOne();

                PrPrintControl.PrintResultCode _ePrintResultCode = default(PrPrintControl.PrintResultCode);

                string _strPrintMsg = "";
                PrPrintControlData _ppcdData = null;
                // The thumbnail lock is held for the whole build and print, so UI code that takes
                // the same lock waits until printing finishes.
                lock (typeof(PrThumbnailListItemCollection))
                {
                    SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : ExecutePrint()");
                    // Through the three-argument overload this means no hard margin, with EMF data
                    // included.
                    _ppcdData = GetPrintControlData(false, true, false);
                    _ppcdData.PassThroughMode = (bool)_obj;
                    _ppcdData.SaveSettings = _saveSettings;
                    _ePrintResultCode = print.Print(_ppcdData, ref _strPrintMsg);
                }

                // Only Error_PrintPageFailed shows the message returned by Print; every other
                // result code follows the success path.
                if (_ePrintResultCode == PrPrintControl.PrintResultCode.Error_PrintPageFailed)
                {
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
                                catch { }
                                m_dlgProgress = null;
                            }
                            MessageBox.Show(this, _strPrintMsg, "Print Expert - 印刷", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        catch { }
                    }));
                }
                else
                {
                    bool _bolClose = false;
                    Exception _e = null;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            // Reduces to "window hidden or AutoClosePreviewFlag set": a hidden
                            // window always closes after printing.
                            _bolClose = (this.Visibility != Visibility.Visible) || ((this.Visibility == Visibility.Visible) && AutoClosePreviewFlag);
                        }
                        catch (Exception ex)
                        {
                            _e = ex;
                        }
                    }));
                    if (_e != null)
                    {
                        // Sends a UI-thread failure to the outer catch, which reports it.
                        throw _e;
                    }
                    if (_bolClose)
                    {
                        // On the close path the semaphore is released before the window's Close is
                        // invoked, and the flag records that it is already released.
                        m_semPrintControlDataSync.Release();
                        _bolIsReleasedSem = true;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                Close();
                            }
                            catch { }
                        }), null);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                // When IsAutoChangeDisablePrintedPage is on, every page that was
                                // just printed is unchecked, and the counts and preview are
                                // refreshed if anything changed.
                                if (UserSettings.IsAutoChangeDisablePrintedPage == true)
                                {
                                    // m_bolResumeDrawing is false while pages are unchecked; the
                                    // finally block below sets it back to true even if an
                                    // exception occurs.
                                    m_bolResumeDrawing = false;
                                    {
                                        bool _bolUpdateInf = false;
                                        PrThumbnailListItemCollection _lstThumbnail = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                                        // This query is lazy; it is enumerated only inside the
                                        // lock below.
                                        var _lstIsPrint = _lstThumbnail.Where(_item => _item.EmfFile.IsPrint);
                                        lock (typeof(PrThumbnailListItemCollection))
                                        {
                                            SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : mnuEnabledAllPage_Click()");
                                            foreach (PrThumbnailListItem _item in _lstIsPrint)
                                            {
                                                // The OR collects whether any SetIsPrint call
                                                // reported a change, so the refresh runs once at the
                                                // end and not for each page.
                                                _bolUpdateInf |= SetIsPrint(_item, false);
                                            }
                                        }
                                        m_bolResumeDrawing = true;
                                        if (_bolUpdateInf == true)
                                        {
                                            UpdatePageMoveInfo();
                                            SetStatusBarEnabledPrintCount();
                                            SetStatusBarPrintPaperCount();
                                            // The preview grid is collapsed when no page remains
                                            // checked and is redrawn only when it stays visible.
                                            grdPreview.Visibility = (_lstThumbnail.Where(_item => _item.EmfFile.IsPrint).Count() == 0) ? Visibility.Collapsed : Visibility.Visible;
                                            if (grdPreview.Visibility == Visibility.Visible)
                                            {
                                                DrawPreview();
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _e = ex;
                            }
                            finally
                            {
                                m_bolResumeDrawing = true;
                            }
                        }), null);
                        if (_e != null)
                        {
                            throw _e;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure the progress dialog is closed, and the message is logged with the
                // "e" prefix and shown on the UI thread.
                Exception _err = e;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (m_dlgProgress != null)
                    {
                        try
                        {
                            m_dlgProgress.WindowClose();
                        }
                        catch { }
                        m_dlgProgress = null;
                    }
                    try
                    {
                        string _strMsg = "印刷処理に失敗しました。\r\n" + _err.Message;
                        SuperPrintViewerCommon.OutEventLogMessage("e " + _strMsg);
                        MessageBox.Show(this, _strMsg, "Print Expert - 印刷", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch { }
                }), null);
            }
            finally
            {
                // Always closes any remaining progress dialog, re-enables the window, resets the
                // cursor and releases the semaphore unless the close path already did. The outer
                // try swallows failures, e.g. if the dispatcher can no longer run after Close.
                try
                {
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
                                catch { }
                                m_dlgProgress = null;
                            }
                            this.IsEnabled = true;
                            SetCursor(null);
                            if (_bolIsReleasedSem == false)
                            {
                                m_semPrintControlDataSync.Release();
                            }
                        }
                        catch { }
                    }), null);
                }
                catch { }
            }
        }

        #region GetPrintControlData

        /// <summary>
        /// Builds the data for one print or preview. Values bound to controls and properties are
        /// read on the UI thread, inline or through Dispatcher.Invoke. Plain fields are read on the
        /// calling thread. Duplex is then adjusted for booklet mode and printer ability, and each
        /// thumbnail's EMF entry is cloned when requested.
        /// </summary>
        private PrPrintControlData GetPrintControlData(bool _bolNeedHeaderFooter_Watermark, bool _bolNeedSealRect, bool _bolNeedHardMargin, bool _bolNeedEmf)
        {
            PrCommon.OutputDebugStackTrace("印刷データ作成開始");
            Exception _err = null;
            // Decided once and reused for every later marshalling choice in this method.
            bool _bolIsMainThread = (Application.Current != null) && Application.Current.Dispatcher.CheckAccess();
            var _data = new PrPrintControlData();
            {
                var actAction_1 = new Action(() =>
                {
                    try
                    {
                        _data.PrinterName = m_UserSettings.PrinterName;
                        _data.LayoutCount = LayoutCount;
                        _data.BookletMode = BookletMode;
                        _data.IsAlloc4Horizontal = IsAlloc4Horizontal;
                        _data.Copies = (short)numPrintCount.Value;
                        _data.Collate = mnuPartUnit.IsChecked;
                        // A border line is requested (1) only when borders are enabled and
                        // BorderLineMode is not 0; otherwise 0.
                        _data.BorderLineFlag = (IsEnabledBorderLine && BorderLineMode != 0) ? 1 : 0;
                        _data.DuplexFlag = DuplexFlag;
                        _data.UserPrinterSetting.ColorFlag = ColorFlag;
                        _data.UserPrinterSetting.Enabled = SaveEnabled;
                        _data.UserPrinterSetting.SaveRate = SaveRate;
                        _data.UserPrinterSetting.SavingMethod = SavingMethod;
                        _data.UserPrinterSetting.IsBindLongSide = IsBindLongSide;
                        _data.UserPrinterSetting.DuplexFlag = DuplexFlag;
                        _data.UserPrinterSetting.BookletMode = BookletMode;

                    }
                    catch (Exception e)
                    {
                        _err = e;
                    }
                });
                if (_bolIsMainThread)
                {
                    actAction_1.Invoke();
                }
                else
                {
                    this.Dispatcher.Invoke(actAction_1);
                }
            }
            if (_err != null)
            {
                throw _err;
            }

            // These values are read directly on the calling thread, without the dispatcher.
            _data.DocumentName = m_strDocumentName;
            _data.Landscape = Landscape;
            _data.OriginalPageCount = m_intEmfPageCount;
            _data.PaperSizeInf = PaperSizeInf;
            // Booklet mode always forces two pages per sheet and duplex on, for both flags and
            // without checking printer ability. The assignment is made on the UI thread like the
            // first block.
            if (_data.BookletMode)
            {
                _data.LayoutCount = 2;
                if (_bolIsMainThread)
                {
                    _data.DuplexFlag = _data.UserPrinterSetting.DuplexFlag = true;
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        _data.DuplexFlag = _data.UserPrinterSetting.DuplexFlag = true;
                    }));
                }
            }
            else
            {
                bool bolPrinterAbilityDuplex = false;
                try
                {
                    bolPrinterAbilityDuplex = PrCommon.GetPrinterAbility(_data.PrinterName).CanDuplexPrint;
                }
                catch { }
                // Outside booklet mode, duplex stays on only if it was requested and the printer
                // reports duplex capability. If the ability lookup throws, duplex is turned off,
                // e.g. requested true plus a failed lookup gives false.
                _data.DuplexFlag = _data.UserPrinterSetting.DuplexFlag = (_data.DuplexFlag == false) ? false : bolPrinterAbilityDuplex;
            }

            _data.DisplayDpiX = PrDeviceHelper.GetDpi(PrDpiOrientation.Horizontal);
            _data.DisplayDpiY = PrDeviceHelper.GetDpi(PrDpiOrientation.Vertical);
            _data.NeedHardMargin = _bolNeedHardMargin;
            PrCommon.OutputDebugStackTrace("各種情報反映完了");
            // Every thumbnail in the collection is cloned, checked or not, in collection order,
            // one at a time on the UI thread.
            if (_bolNeedEmf)
            {
                PrThumbnailListItemCollection _colThumbnails = null;
                if (_bolIsMainThread)
                {
                    _colThumbnails = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        _colThumbnails = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                    }));
                }
                if (_colThumbnails != null)
                {
                    for (int i = 0; i < _colThumbnails.Count; i++)
                    {
                        PrPrintControlEmfFile _emf = null;
                        // The lambda captures the loop variable i, but it runs synchronously
                        // before i changes, so it always reads the current thumbnail.
                        Action actAction = new Action(() =>
                        {
                            try
                            {
                                _emf = _colThumbnails[i].EmfFile.PrintControlEmfFile.Clone();
                            }
                            catch (Exception e)
                            {
                                _err = e;
                                SuperPrintViewerCommon.OutEventLogMessage("e SuperPrintViewer : " + e.Message);
                            }
                        });
                        if (_bolIsMainThread)
                        {
                            actAction.Invoke();
                        }
                        else
                        {
                            this.Dispatcher.Invoke(actAction);
                        }
                        if (_err != null)
                        {
                            throw _err;
                        }
                        _data.EmfFiles.Add(_emf);
                    }
                }
                else
                {
                    // A missing or wrong-typed thumbnail DataContext makes the whole build fail
                    // instead of returning data without pages.
                    throw new Exception("印刷データの取得に失敗しました。");
                }
            }
            PrCommon.OutputDebugStackTrace("印刷データ作成完了");
            return _data;
        }

        /// <summary>
        /// The third argument is passed on as the hard-margin flag, and EMF data is always
        /// included.
        /// </summary>
        private PrPrintControlData GetPrintControlData(bool _bolNeedHeaderFooter_Watermark, bool _bolNeedSealRect, bool _bolIsPreview)
        {
            return GetPrintControlData(_bolNeedHeaderFooter_Watermark, _bolNeedSealRect, _bolIsPreview, true);
        }

        /// <summary>
        /// Builds preview data with the same build as printing, then replaces the paper size with
        /// the preview canvas size in pixels and sets the landscape layout for the preview.
        /// </summary>
        private PrPrintControlData GetPreviewPrintControlData(bool _bolInitWatermarkByErr, bool _bolNeedSeals, bool _bolReflectResolution)
        {
            PrPrintControlData _data = GetPrintControlData(false, _bolNeedSeals, true);

            //プレビュー用の出力を兼ねている
            int intPageWidth = (int)grdPreviewCanvas.Width;
            int intPageHeight = (int)grdPreviewCanvas.Height;
            // A non-positive PreviewResolution is treated as 1.
            float sngResolution = UserSettings.PreviewResolution;
            if (sngResolution <= 0)
            {
                sngResolution = 1;
            }
            // With resolution scaling on, e.g. a 400x600 canvas at 1.5 gives a 600x900 page;
            // without it the canvas size is used as is.
            if (_bolReflectResolution)
            {
                intPageWidth = (int)(grdPreviewCanvas.Width * sngResolution);
                intPageHeight = (int)(grdPreviewCanvas.Height * sngResolution);
            }

            // Keeps the paper name but uses the computed pixel size. Next, the color flag is
            // forced to true unless the agent settings ask for a monochrome preview.
            _data.PaperSizeInf = new PaperSize(_data.PaperSizeInf.PaperName, intPageWidth, intPageHeight);

            //モノクロプレビューフラグを反映
            _data.UserPrinterSetting.ColorFlag = (new PrAgentSettings().MonochromePreviewFlag) ? _data.UserPrinterSetting.ColorFlag : true;
            _data.LayoutLandscape = IsPreviewLandscape();


            return _data;
        }

        #endregion
        #region GetDrawEmfIndexes

        /// <summary>
        /// 全用紙の描画サムネイル インデックスをレイアウト順に返す。空白のセルは -1
        /// （_bolNeedOutOfRange の場合はサムネイル数以降のインデックス）。
        /// _bolFillSheet の場合は最後の用紙の不足分を空白で埋める。
        /// </summary>
        private List<int> GetAllDrawEmfPages(bool _bolAllPage, bool _bolFillSheet, bool _bolNeedOutOfRange)
        {
            // Optionally pads the index list to a whole number of sheets. E.g. 5 indexes with
            // LayoutCount 4 and 10 thumbnails become 8, with 10, 11 and 12 added when out-of-range
            // indexes are wanted, or -1 three times otherwise. LayoutCount is used as a divisor
            // only when _bolFillSheet is true.
            List<int> lstRetEmfIndex = GetDrawEmfIndexes(_bolAllPage, _bolNeedOutOfRange);
            int intBlank = 0;
            while (_bolFillSheet && (lstRetEmfIndex.Count % LayoutCount) != 0)
            {
                lstRetEmfIndex.Add((_bolNeedOutOfRange) ? lstThumbnail.Items.Count + intBlank : -1);
                intBlank++;
            }
            return lstRetEmfIndex;
        }

        /// <summary>
        /// Defaults to numbering blank cells past the thumbnail count instead of using -1.
        /// </summary>
        private List<int> GetDrawEmfIndexes(bool _bolAllPage)
        {
            return GetDrawEmfIndexes(_bolAllPage, true);
        }

        /// <summary>
        /// Returns thumbnail indexes in sheet order, either for all sheets or only for the sheet
        /// holding the selected page. Blank cells get -1 or an index past the last thumbnail,
        /// depending on _bolNeedOutOfRange.
        /// </summary>
        private List<int> GetDrawEmfIndexes(bool _bolAllPage, bool _bolNeedOutOfRange)
        {
            List<int> lstRetEmfIndex = new List<int>();
            List<int> lstIsPrintEmfIndex = GetIsPrintIndexes();    //有効ページのインデックスのみ
            int intSelectedAlloc = GetSelectedAllocIndex(lstIsPrintEmfIndex);

            // Booklet page count is rounded up to a multiple of 4 with a minimum of 4: 0 or 4
            // checked pages give 4, and 5 give 8.
            if (BookletMode)
            {
                //ダミーの挿入
                int intAllPage = 4;
                while (lstIsPrintEmfIndex.Count > intAllPage)
                {
                    intAllPage += 4;
                }
                //ページ配置
                int[] intPageIndex = PrPrintDataProc.GetBookletPageIndexies(intAllPage);
                // Booklet positions that hold a checked page are mapped to that page's thumbnail
                // index. Positions past the checked pages become dummy pages.
                for (int i = 0; i < intPageIndex.Length; i++)
                {
                    // Dummy index = thumbnail count - checked count + position. E.g. 10
                    // thumbnails, 5 checked and 8 positions map positions 5, 6 and 7 to 10, 11 and
                    // 12, just past the real items.
                    if (intPageIndex[i] < lstIsPrintEmfIndex.Count)
                    {
                        //選択されているサムネイルリストのコレクションのインデックス
                        intPageIndex[i] = lstIsPrintEmfIndex[intPageIndex[i]];
                    }
                    else
                    {
                        //サムネイルリストのコレクションのインデックスにダミーページのインデックスを付与した値
                        intPageIndex[i] = (_bolNeedOutOfRange) ? lstThumbnail.Items.Count - lstIsPrintEmfIndex.Count + intPageIndex[i] : -1;
                    }
                }

                // All booklet positions are returned in the order from GetBookletPageIndexies.
                if (_bolAllPage)
                {
                    foreach (int _int in intPageIndex)
                    {
                        lstRetEmfIndex.Add(_int);
                    }
                }
                else
                {
                    // Only the pair of positions (2k, 2k+1) holding the selected page is returned,
                    // in position order: an even match appends its partner, an odd match inserts
                    // its partner first. If there is no match, the list is empty.
                    for (int i = 0; i < intPageIndex.Length; i++)
                    {
                        if (intPageIndex[i] == intSelectedAlloc)
                        {
                            lstRetEmfIndex.Add(intPageIndex[i]);
                            if (i % 2 == 0)
                            {
                                lstRetEmfIndex.Add(intPageIndex[i + 1]);
                            }
                            else
                            {
                                lstRetEmfIndex.Insert(0, intPageIndex[i - 1]);
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                // Without booklet mode, all checked indexes are returned in order, with no
                // padding.
                if (_bolAllPage)
                {
                    foreach (int _index in lstIsPrintEmfIndex)
                    {
                        lstRetEmfIndex.Add(_index);
                    }
                }
                else
                {
                    // Takes LayoutCount checked pages starting at the selected one, padding past
                    // the end. E.g. checked [0,2,3,5], selected 3, LayoutCount 4 and 10 thumbnails
                    // give [3,5,10,11].
                    int intEmfIndexEnd = LayoutCount;
                    for (int i = 0; i < lstIsPrintEmfIndex.Count; i++)
                    {
                        if (lstIsPrintEmfIndex[i] == intSelectedAlloc)
                        {
                            int intBlank = 0;
                            for (int j = 0; j < intEmfIndexEnd; j++)
                            {
                                if ((i + j) < lstIsPrintEmfIndex.Count)
                                {
                                    lstRetEmfIndex.Add(lstIsPrintEmfIndex[i + j]);
                                }
                                else
                                {
                                    lstRetEmfIndex.Add((_bolNeedOutOfRange) ? lstThumbnail.Items.Count + intBlank : -1);
                                    intBlank++;
                                }
                            }
                            break;
                        }
                    }
                }
            }

            // The list is empty when the selected page is not among the checked pages.
            return lstRetEmfIndex;
        }

        #endregion

        #endregion

        #endregion
    }
}
