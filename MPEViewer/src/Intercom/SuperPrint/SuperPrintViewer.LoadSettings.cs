/*
 * Loads the viewer's state from several sources and applies it to the window: settings files read
 * through settings parsers, data embedded in each EMF print file, the installed printer list,
 * access level and forced settings. Settings files that are missing are replaced with defaults and
 * saved, and current printer values from PrIS3Library then override the saved ones. Work that
 * touches controls runs on the UI thread, either directly or through a synchronous
 * Dispatcher.Invoke. Exceptions raised inside those callbacks are captured and rethrown on the
 * calling thread. GetEmbeddedData sets m_bolIsEmbeddedMonochromeMode, which LoadForceSetting reads
 * later, so the first must run before the second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Intercom.SuperPrint;
using Forms = System.Windows.Forms;

namespace Intercom.SuperPrint
{
	public partial class SuperPrintViewer : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// 埋め込みデータ取得
		/// </summary>
		private bool GetEmbeddedData(string _strEmfPath)
		{
			// Stays true unless the EMF cannot be opened or its embedded block cannot be loaded; a
			// failed read of a single embedded value is logged or falls back to a default and does
			// not change the result.
			bool bolRtn = true;

			IntPtr hEmf = SuperPrintViewerCommon.LoadEnhMetaFile(_strEmfPath);

			if (hEmf != IntPtr.Zero)
			{
				// The embedded block is loaded from the open handle, and the ISCI_GetEmbeded*
				// calls below read from it.
				PrIS3Library.ErrorCode eErrorCode = PrIS3Library.ISCI_LoadEmbededInfo(hEmf);

				if (eErrorCode == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
				{
					// The 1024-character buffer is reused for both string reads, and nSize tells
					// the library how much room it has.
					StringBuilder strProperty = new StringBuilder(1024);
					int nSize = 1024;
					int nValue = 0;

					// DocumentNameの読み込み
					eErrorCode = PrIS3Library.ISCI_GetEmbededString(1002, strProperty, ref nSize);

					if (eErrorCode == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
					{
						// Names from several EMF files are joined with ";", so loading files named
						// "A" and then "B" gives "A;B".
						m_strDocumentName += ((m_strDocumentName != "") ? ";" : "") + strProperty.ToString();
					}
					else
					{
						SuperPrintViewerCommon.OutEventLogMessage("d 印刷ドキュメント名が取得できませんでした。\r\n" + eErrorCode.ToString());
					}

					// Printer, copy and mode settings are taken only from the first document,
					// while the thumbnail list is still empty. During a visible startup this block
					// is skipped.
					if (lstThumbnail.Items.Count == 0 && (this.Visibility != Visibility.Visible || !m_bolIsStartupProcess))
					{
						// プリンター名の読み込み
						nSize = 1024;
						// nSize is passed by ref and the first read may change it, which is why it
						// is reset to 1024 before this read.
						eErrorCode = PrIS3Library.ISCI_GetEmbededString(1001, strProperty, ref nSize);

						if (eErrorCode == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
						{
							string strPrinterName = strProperty.ToString();

							if (strPrinterName == null || strPrinterName == "")
							{
								// An empty embedded printer name falls back to the printer that
								// GetDefaultPrinter resolves from the user's saved printer.
								strPrinterName = PrIS3Library.GetDefaultPrinter(m_UserSettings.PrinterName);
							}

							SetPrinterName(ref strPrinterName, true);
						}
						else if(!InkSaverParameterReceived)
						{
							string strPrinterName = PrIS3Library.GetDefaultPrinter(m_UserSettings.PrinterName);
							SetPrinterName(ref strPrinterName, true);
						}

						// 部数の読み込み
						eErrorCode = PrIS3Library.ISCI_GetEmbededLong(1, out nValue);

						if (eErrorCode == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
						{
							numPrintCount.Value = nValue;
						}
						else if (!InkSaverParameterReceived)
						{
							numPrintCount.Value = 1;
						}

						// 丁合いの読み込み
						eErrorCode = PrIS3Library.ISCI_GetEmbededLong(2, out nValue);

						bool bolCollate = true;
						try {
							// The collate default comes from the per-user file for the current
							// printer. Any failure to load it leaves the default of true.
							bolCollate = ((PrUserSettings)m_speUserPrinterSettings.Load(typeof(PrUserSettings), m_UserSettings.PrinterName)).Collate;
						}
						catch {
						}

						if (eErrorCode == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
						{
							mnuPageUnit.IsChecked = nValue == 0;
							mnuPartUnit.IsChecked = nValue != 0;
						}
						else if (!InkSaverParameterReceived) {
							mnuPageUnit.IsChecked = !bolCollate;
							mnuPartUnit.IsChecked = bolCollate;
						}

						// Collate always follows the menu state, whether that state came from the
						// embedded value, the saved default, or was left as it was.
						m_UserSettings.Collate = !mnuPageUnit.IsChecked;

						// 節約設定の読み込み
						if (PrIS3Library.IsIS3Applicable(m_UserSettings.PrinterName) && PrIS3Library.ISCI_GetEmbededLong(4, out nValue) == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
						{
							// The embedded value is used only when the printer is IS3-applicable;
							// otherwise, unless parameters were received, the printer's own
							// enabled state is used.
							SaveEnabled = (nValue != 0);
						}
						else if (!InkSaverParameterReceived)
						{
							SaveEnabled = PrIS3Library.IsEnabledPrinter(m_UserSettings.PrinterName);
						}

						// 節約率の読み込み
						eErrorCode = PrIS3Library.ISCI_GetEmbededLong(5, out nValue);

						if (eErrorCode == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
						{
							SaveRate = nValue;
						}
						else if (!InkSaverParameterReceived)
						{
							SaveRate = PrIS3Library.GetEconomizeRate(m_UserSettings.PrinterName);
						}

						// 操作の読み込み
						eErrorCode = PrIS3Library.ISCI_GetEmbededLong(3, out nValue);

						if (eErrorCode == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
						{
							rboColorPrint.IsChecked = (nValue == 0);
							rboMonochromePrint.IsChecked = (nValue != 0);
							// Marks that the colour mode came from the document; LoadForceSetting
							// turns this into a forced monochrome value.
							m_bolIsEmbeddedMonochromeMode = true;
						}
						else if (!InkSaverParameterReceived)
						{
							bool bolIsColorPrint = !PrIS3Library.GetMonochromeMode(m_UserSettings.PrinterName);
							rboColorPrint.IsChecked = bolIsColorPrint;
							rboMonochromePrint.IsChecked = !bolIsColorPrint;
						}
					}
				}
				else
				{
					SuperPrintViewerCommon.OutEventLogMessage("e EMF に埋め込まれた印刷データを取得できませんでした。\r\n" + eErrorCode.ToString());
					bolRtn = false;
				}

				// The EMF handle is released whether or not the embedded block loaded.
				SuperPrintViewerCommon.DeleteEnhMetaFile(hEmf);
			}
			else
			{
				bolRtn = false;
			}

			return bolRtn;
		}

		/// <summary>
		/// 設定をロード
		/// </summary>
		private object LoadSettings(PrSettingsParserEx _spe, Type _type)
		{
			// When no parser is passed, a parser for _type is built just for this call; the
			// caller's reference is not updated.
			if (_spe == null)
			{
				_spe = new PrSettingsParserEx(new XmlSerializer(_type));
			}

			return _spe.Load(_type);
		}

		/// <summary>
		/// 設定をロード
		/// </summary>
		private object LoadSettings(PrSettingsParserEx _spe, Type _type, string _strName)
		{
			if (_spe == null)
			{
				_spe = new PrSettingsParserEx(new XmlSerializer(_type));
			}

			return _spe.Load(_type, _strName);
		}

		/// <summary>
		/// 設定を読み込む
		/// </summary>
		private void LoadConfig()
		{
			try
			{
				// If the load fails, or the cast gives null, the exception is swallowed and the
				// window keeps its current position and size.
				PrSuperPrintViewer spv = LoadSettings(m_speSpu, typeof(PrSuperPrintViewer)) as PrSuperPrintViewer;

				// Invoke is synchronous, so the restored position and size are applied before the
				// fields below copy them.
				this.Dispatcher.Invoke((Action)(() =>
				{
					try
					{
						// 最後にウィンドウを閉じたときの位置を復元
						if (spv.Left != -1.0 && spv.Top != -1.0)
						{
							WindowStartupLocation = WindowStartupLocation.Manual;
							Left = spv.Left;
							Top = spv.Top;
						}

						// 最後にウィンドウを閉じたときのサイズを復元
						if (spv.Width > 0.0)
						{
							Width = spv.Width;
						}
						if (spv.Height > 0.0)
						{
							Height = spv.Height;
						}
					}
					catch
					{
					}
				}), DispatcherPriority.Loaded);
			}
			catch
			{
			}

			// 設定が読み込めなかったときも考慮して保持しておく
			m_dblLeft = Left;
			// The values are copied after the restore, so they hold either the restored values or
			// the window's defaults.
			m_dblTop = Top;

			// 通常のサイズを保持しておく
			m_dblWidth = Width;
			m_dblHeight = Height;
		}

		/// <summary>
		/// プリンターをロード
		/// </summary>
		private bool LoadPrinters(bool _bolIsLoad)
		{
			bool bolRtn = true;

			// The Invoke blocks until the lambda finishes, so bolRtn already holds the result when
			// it is returned. If m_colPrinters is null, nothing is loaded and true is returned.
			this.Dispatcher.Invoke((Action)(() =>
			{
				try
				{
					if (m_colPrinters != null)
					{
						ImageBrush brsNetworkPrinterInkYesImage = FindResource("NetworkPrinterInkYes32Image") as ImageBrush;
						ImageBrush brsLocalPrinterInkYesImage = FindResource("LocalPrinterInkYes32Image") as ImageBrush;
						ImageBrush brsNetworkPrinterInkNoImage = FindResource("NetworkPrinterInkNo32Image") as ImageBrush;
						ImageBrush brsLocalPrinterInkNoImage = FindResource("LocalPrinterInkNo32Image") as ImageBrush;

						PrPrinterListItemCollection clcPrinters = new PrPrinterListItemCollection();

						bool bolEnablePrinterAbility = false;
						try
						{
							// Any failure reading the agent settings leaves this false, and then
							// every printer gets the local icon.
							bolEnablePrinterAbility = new PrAgentSettings().EnablePrinterAbility;
						}
						catch
						{
						}

						StringBuilder sb = new StringBuilder();
						string strAppendSelectedIsIS3EnabledAndIsNetworkPrinter = null;
						#region PrIS3Library.EnumPrinters() を使用して、プリンタ情報を取得
						List<PrIS3Library.PrIS3PrinterInformation_SP> printerList = null;
						try {
							SuperPrintViewerCommon.OutEventLogMessage("d Debug Trace : PrIS3Library.EnumPrinters() Take 1 - start");
						} catch { }
						printerList = PrIS3Library.EnumPrinters_SP();
						try {
							sb.Append("d Debug Trace : PrIS3Library.EnumPrinters() Take 1\r\n\r\n");
						} catch { }
						// First enumeration: the icon is chosen from IS3 applicability, and from
						// network vs. local only when the printer ability setting is on.
						for (int i = 0; i < printerList.Count; i++) {
							string strPrinterName = printerList[i].PrinterName;
							ImageBrush brsPrinterIcon = null;

							if (bolEnablePrinterAbility) {
								if (printerList[i].IsNetworkPrinter) {
									brsPrinterIcon = (printerList[i].IsIS3Applicable) ?
										brsNetworkPrinterInkYesImage : brsNetworkPrinterInkNoImage;
								} else {
									brsPrinterIcon = (printerList[i].IsIS3Applicable) ?
										brsLocalPrinterInkYesImage : brsLocalPrinterInkNoImage;
								}
							} else {
								brsPrinterIcon = (printerList[i].IsIS3Applicable) ?
										brsLocalPrinterInkYesImage : brsLocalPrinterInkNoImage;
							}
							clcPrinters.Add(new PrPrinterListItem()
							{
								PrinterIcon = brsPrinterIcon,
								PrinterPrinterName = strPrinterName,
								IsIS3Applicable = printerList[i].IsIS3Applicable,
								IsNetworkPrinter = printerList[i].IsNetworkPrinter
							});
							try {
								sb.Append(string.Format("[{0}] : IsIS3Enabled={1}, IsNetrowkPrinter={2}\r\n", strPrinterName, printerList[i].IsIS3Enabled, printerList[i].IsNetworkPrinter));
							} catch { }
							try {
								if (m_strBeforeSelectedPrinterName == strPrinterName) {
									strAppendSelectedIsIS3EnabledAndIsNetworkPrinter = string.Format("\r\n\r\nSelectedPrinter:\r\n" + string.Format("[{0}] : IsIS3Enabled={1}, IsNetrowkPrinter={2}\r\n", strPrinterName, printerList[i].IsIS3Enabled, printerList[i].IsNetworkPrinter));
								}
							} catch { }
						}
						try {
							if (strAppendSelectedIsIS3EnabledAndIsNetworkPrinter != null) {
								sb.Append(strAppendSelectedIsIS3EnabledAndIsNetworkPrinter);
							}
						} catch { }
						try {
							SuperPrintViewerCommon.OutEventLogMessage(sb.ToString());
						} catch { }
						#region - further check : Use PrIS3Library.EnumPrinters() Take 2
						// On Vista and later the printers are enumerated a second time. That list
						// replaces the first if any printer found in both lists differs in
						// IsNetworkPrinter or IsIS3Applicable; printers only in the second list
						// never trigger it.
						if (m_bolIsVista) {
							bool bolUsePrIS3LibraryEnumPrintersTake2 = false;
							PrPrinterListItemCollection clcPrinters2 = new PrPrinterListItemCollection();
							sb.Remove(0, sb.Length);
							strAppendSelectedIsIS3EnabledAndIsNetworkPrinter = null;
							try {
								sb.Append("d Debug Trace : PrIS3Library.EnumPrinters() - Take 2 (Only since Vista)\r\n\r\n");
							} catch { }
							printerList = PrIS3Library.EnumPrinters_SP();
							for (int i = 0; i < printerList.Count; i++) {
								string strPrinterName = printerList[i].PrinterName;
								PrPrinterListItem plil = new PrPrinterListItem()
								{
									PrinterIcon = ((printerList[i].IsNetworkPrinter) ? brsNetworkPrinterInkYesImage : brsLocalPrinterInkYesImage),
									PrinterPrinterName = strPrinterName,
									IsIS3Applicable = printerList[i].IsIS3Applicable,
									IsNetworkPrinter = printerList[i].IsNetworkPrinter
								};

								// Collect all the printers the second time check.
								clcPrinters2.Add(plil);

								#region SuperPrintViewerCommon.OutEventLogMessage() - Check whether use PrIS3Library.EnumPrinters() - Take 2
								// Check whether use PrIS3Library.EnumPrinters() - Take 2
								if (!bolUsePrIS3LibraryEnumPrintersTake2) {
									#region for each - Check whether use PrIS3Library.EnumPrinters() - Take 2
									PrPrinterListItem plilTake1 = null;
									try {
										foreach (PrPrinterListItem plilClcPrinters in clcPrinters) {
											if (plilClcPrinters.PrinterPrinterName == plil.PrinterPrinterName) {
												plilTake1 = plilClcPrinters;
												break;
											}
										}
									} catch { }
									if (plilTake1 != null) {
										if (plilTake1.IsNetworkPrinter != plil.IsNetworkPrinter ||
											plilTake1.IsIS3Applicable != plil.IsIS3Applicable) {
											bolUsePrIS3LibraryEnumPrintersTake2 = true;
										}
									}
									#endregion
								}
								#endregion
								try {
									sb.Append(string.Format("[{0}] : IsIS3Enabled={1}, IsNetrowkPrinter={2}\r\n", strPrinterName, printerList[i].IsIS3Enabled, printerList[i].IsNetworkPrinter));
								} catch { }
								try {
									if (m_strBeforeSelectedPrinterName == strPrinterName) {
										strAppendSelectedIsIS3EnabledAndIsNetworkPrinter = string.Format("\r\n\r\nSelectedPrinter:\r\n" + string.Format("[{0}] : IsIS3Enabled={1}, IsNetrowkPrinter={2}\r\n", strPrinterName, printerList[i].IsIS3Enabled, printerList[i].IsNetworkPrinter));
									}
								} catch { }
							}
							try {
								if (strAppendSelectedIsIS3EnabledAndIsNetworkPrinter != null) {
									sb.Append(strAppendSelectedIsIS3EnabledAndIsNetworkPrinter);
								}
							} catch { }
							try {
								SuperPrintViewerCommon.OutEventLogMessage(sb.ToString());
							} catch { }
							if (bolUsePrIS3LibraryEnumPrintersTake2) {
								clcPrinters = clcPrinters2;
							}
							try {
								SuperPrintViewerCommon.OutEventLogMessage(string.Format("d Use PrIS3Library.EnumPrinters() Take {0}", (bolUsePrIS3LibraryEnumPrintersTake2) ? "2" : "1"));
							} catch { }
						}
						#endregion
						#endregion

						// The existing collection is cleared and refilled instead of being
						// replaced, so anything already holding m_colPrinters sees the new items.
						m_colPrinters.Clear();

						foreach (PrPrinterListItem clcPrinter in clcPrinters)
						{
							m_colPrinters.Add(clcPrinter);
						}

						// The selection is resolved again from the user's saved printer. If the
						// resolved name differs from the one stored before, it is written back and
						// the preview zoom is refitted.
						m_strBeforeSelectedPrinterName = PrIS3Library.GetDefaultPrinter(m_UserSettings.PrinterName);
						SetPrinterName(ref m_strBeforeSelectedPrinterName, _bolIsLoad);

						bool bolIsChanged = m_strBeforeSelectedPrinterName != m_UserSettings.PrinterName;
						m_UserSettings.PrinterName = m_strBeforeSelectedPrinterName;

						if (bolIsChanged)
						{
							FitPreviewZoom();
						}
					}
				}
				catch (Exception err)
				{
					// Any exception in the enumeration is shown to the user and logged, and
					// LoadPrinters returns false.
					string strMessage = "プリンター情報の取得に失敗しました。\r\n" + err.Message;
					SuperPrintViewerCommon.OutEventLogMessage("e " + strMessage);
					MessageBox.Show(this, strMessage, "Print Expert - プリンターのロード", MessageBoxButton.OK, MessageBoxImage.Error);
					bolRtn = false;
				}
			}));

			return bolRtn;
		}

		/// <summary>
		/// ユーザー設定を読み込む
		/// </summary>
		private void LoadUserSettings()
		{
			// SuperPrintViewer内で使用するユーザー設定
			PrUserSettings us = null;

			#region ユーザー設定を読み込む
			try
			{
				// A missing folder or file is replaced by saved defaults. Other errors use
				// defaults that are not saved, so the broken file stays on disk.
				us = LoadSettings(m_speUserSettings, typeof(PrUserSettings)) as PrUserSettings;
			}
			catch (DirectoryNotFoundException)
			{
				SuperPrintViewerCommon.OutEventLogMessage("w ユーザー別フォルダーが見つかりませんでした。\r\nユーザー別フォルダーを新規作成します。");

				us = new PrUserSettings();

				SaveSettings(m_speUserSettings, us);
			}
			catch (FileNotFoundException)
			{
				SuperPrintViewerCommon.OutEventLogMessage("w ユーザー設定ファイルが見つかりませんでした。\r\nユーザー設定ファイルを新規作成します。");

				us = new PrUserSettings();

				SaveSettings(m_speUserSettings, us);
			}
			catch (Exception err)
			{
				SuperPrintViewerCommon.OutEventLogMessage("e ユーザー設定ファイルの読み込みに失敗しました。\r\n" + err.Message);
				us = new PrUserSettings();
			}
			#endregion

			LoadUserSettings(us);
		}

		/// <summary>
		/// ユーザー設定を読み込む
		/// </summary>
		private void LoadUserSettings(PrUserSettings _us)
		{
			LoadUserSettings(_us, true);
		}

		/// <summary>
		/// ユーザー設定をロード
		/// </summary>
		private void LoadUserSettings(PrUserSettings _us, bool _bolIsLoad)
		{
			// The saved printer name is first resolved through GetDefaultPrinter, so the name
			// passed on to SetPrinterName comes from that call.
			_us.PrinterName = PrIS3Library.GetDefaultPrinter(_us.PrinterName);

			// Only the absolute value of ForceLayoutMode counts here: 1 gives 1 page per sheet, 2
			// and 5 give 2, and 3 and 4 give 4. Any other value leaves LayoutCount unchanged.
			if (ForceLayoutMode != 0)
			{
				int nForceLayoutMode = Math.Abs(ForceLayoutMode);

				if (nForceLayoutMode == 1)
				{
					_us.LayoutCount = 1;
				}
				else if (nForceLayoutMode == 2)
				{
					_us.LayoutCount = 2;
				}
				else if (nForceLayoutMode == 3)
				{
					_us.LayoutCount = 4;
				}
				else if (nForceLayoutMode == 4)
				{
					_us.LayoutCount = 4;
				}
				else if (nForceLayoutMode == 5)
				{
					_us.LayoutCount = 2;
				}
			}

			UserSettings = _us;
			m_strBeforeSelectedPrinterName = m_UserSettings.PrinterName;

			SetPrinterName(ref m_strBeforeSelectedPrinterName, _bolIsLoad);
		}

		/// <summary>
		/// ユーザー別プリンター設定を読み込む
		/// </summary>
		private void LoadUserPrinterSettings(string _strPrinterName)
		{
			// ユーザー別プリンター設定
			PrUserPrinterSettings ups = null;

			#region ユーザー別プリンター設定を読み込む
			try
			{
				ups = LoadSettings(m_speUserPrinterSettings, typeof(PrUserPrinterSettings), _strPrinterName) as PrUserPrinterSettings;
			}
			catch (DirectoryNotFoundException)
			{
				SuperPrintViewerCommon.OutEventLogMessage("w ユーザー別フォルダが見つかりませんでした。\r\nユーザー別フォルダを新規作成します。");

				try
				{
					// If the user folder cannot be created, the load fails with an exception
					// instead of continuing with defaults.
					Directory.CreateDirectory(PrSettingsParser.UserFolder);
				}
				catch (Exception err)
				{
					throw (new Exception("ユーザーフォルダが作成できませんでした。\r\n\r\n" + err.Message));
				}

				ups = new PrUserPrinterSettings();

				SaveSettings(m_speUserPrinterSettings, ups, _strPrinterName);
			}
			catch (FileNotFoundException)
			{
				SuperPrintViewerCommon.OutEventLogMessage("w ユーザー別プリンター設定ファイル（" + _strPrinterName + "）が見つかりませんでした。\r\nユーザー別プリンター設定ファイルを新規作成します。");

				ups = new PrUserPrinterSettings();

				SaveSettings(m_speUserPrinterSettings, ups, _strPrinterName);
			}
			catch (Exception err)
			{
				SuperPrintViewerCommon.OutEventLogMessage("e ユーザー別プリンター設定ファイル（" + _strPrinterName + "）の読み込みに失敗しました。\r\n" + err.Message);
				ups = new PrUserPrinterSettings();
			}
			#endregion

			// The current IS3 values for the printer always replace the saved enabled flag, save
			// rate, saving method and colour flag.
			ups.Enabled = PrIS3Library.IsEnabledPrinter(_strPrinterName);
			ups.SaveRate = PrIS3Library.GetEconomizeRate(_strPrinterName);
			ups.SavingMethod = PrIS3Library.GetSavingMethod(_strPrinterName);
			ups.ColorFlag = !PrIS3Library.GetMonochromeMode(_strPrinterName);

			// Only a negative ForceMonochromeMode forces colour here: -1 selects colour and any
			// other negative value selects monochrome. Positive values leave the printer's mode.
			if (ForceMonochromeMode < 0)
			{
				ups.ColorFlag = Math.Abs(ForceMonochromeMode) == 1;
			}

			// Duplex is forced off for mode 1 and forced on for mode 2 only when the printer can
			// print duplex. The sign of ForceDuplexMode is ignored.
			if (ForceDuplexMode != 0)
			{
				int nForceDupleMode = Math.Abs(ForceDuplexMode);

				if (nForceDupleMode == 1)
				{
					ups.DuplexFlag = false;
				}
				else if (nForceDupleMode == 2)
				{
					if (PrPrintControl.GetPrinterAbilityEx(_strPrinterName).CanDuplexPrint)
					{
						ups.DuplexFlag = true;
					}
					else
					{
						ups.DuplexFlag = false;
					}
				}
			}

			// Forced layout modes 1 to 4 turn booklet mode off. Mode 5 turns it on only for
			// printers that can print duplex, matching the LayoutCount of 2 set in
			// LoadUserSettings.
			if (ForceLayoutMode != 0)
			{
				int nForceLayoutMode = Math.Abs(ForceLayoutMode);

				if (nForceLayoutMode == 1)
				{
					ups.BookletMode = false;
				}
				else if (nForceLayoutMode == 2)
				{
					ups.BookletMode = false;
				}
				else if (nForceLayoutMode == 3)
				{
					ups.BookletMode = false;
				}
				else if (nForceLayoutMode == 4)
				{
					ups.BookletMode = false;
				}
				else if (nForceLayoutMode == 5)
				{
					if (PrPrintControl.GetPrinterAbilityEx(_strPrinterName).CanDuplexPrint)
					{
						ups.BookletMode = true;
					}
					else
					{
						ups.BookletMode = false;
					}
				}
			}

			Exception _errAct = null;
			// The lambda runs on the UI thread and stores any exception it raises. The exception
			// is rethrown after the call, so the caller sees it on its own thread.
			Action _act = () =>
			{
				try
				{
					LoadUserPrinterSettings(ups);
				}
				catch (Exception ex)
				{
					_errAct = ex;
				}
			};

			// ユーザー別プリンター設定（UI スレッド用）
			if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
			{
				_act();
			}
			else
			{
				this.Dispatcher.Invoke(_act);
			}

			if (_errAct != null)
			{
				throw _errAct;
			}
		}

		/// <summary>
		/// ユーザー別プリンター設定を読み込む
		/// </summary>
		private void LoadUserPrinterSettings(PrUserPrinterSettings _ups)
		{
			UserPrinterSettings = _ups;

			// Booklet mode is kept only with two pages per sheet; for example, LayoutCount 4
			// clears it.
			if (BookletMode)
			{
				BookletMode = (LayoutCount == 2);
			}

			PrBoolData bdaLayout = null;

			// LayoutCount 2 picks the booklet or 2-up binding, 4 picks horizontal or vertical
			// 4-up, and any other count, 1 included, picks 1-up.
			switch (LayoutCount)
			{
				case 2:
					if (BookletMode)
					{
						bdaLayout = FindResource("bindAllocBooklet") as PrBoolData;
					}
					else
					{
						bdaLayout = FindResource("bindAlloc2") as PrBoolData;
					}
					break;
				case 4:
					if (IsAlloc4Horizontal)
					{
						bdaLayout = FindResource("bindAlloc4H") as PrBoolData;
					}
					else
					{
						bdaLayout = FindResource("bindAlloc4V") as PrBoolData;
					}
					break;
				default:
					bdaLayout = FindResource("bindAlloc1") as PrBoolData;
					break;
			}

			// Each layout binding is set to true only if it is the one chosen above, so a single
			// layout radio state is on at a time.
			PrBoolData bda = FindResource("bindAllocBooklet") as PrBoolData;
			bda.BoolData = (bdaLayout == bda);

			bda = FindResource("bindAlloc2") as PrBoolData;
			bda.BoolData = (bdaLayout == bda);

			bda = FindResource("bindAlloc4H") as PrBoolData;
			bda.BoolData = (bdaLayout == bda);

			bda = FindResource("bindAlloc4V") as PrBoolData;
			bda.BoolData = (bdaLayout == bda);

			bda = FindResource("bindAlloc1") as PrBoolData;
			bda.BoolData = (bdaLayout == bda);

			bool bolBooklet = this.BookletMode;

			chkPrintBothSideBooklet.Visibility = (bolBooklet) ? Visibility.Visible : Visibility.Collapsed;
			// The plain duplex checkbox is enabled only when the printer can print duplex and
			// booklet mode is off.
			chkPrintBothSide.IsEnabled = (PrCommon.GetPrinterAbility(m_UserSettings.PrinterName).CanDuplexPrint) ? !bolBooklet : false;
			IsEnabledBorderLine = (LayoutCount != 1);
		}

		/// <summary>
		/// プリンター設定を読み込む
		/// </summary>
		private void LoadPrinterSettings(string _strPrinterName)
		{
			// プリンター設定
			PrPrinterSettings ps = null;

			#region プリンター設定を読み込む
			try
			{
				// Only a missing folder or file is handled, by saving defaults; any other load
				// error propagates to the caller.
				ps = LoadSettings(m_spePrinterSettings, typeof(PrPrinterSettings), _strPrinterName) as PrPrinterSettings;
			}
			catch (DirectoryNotFoundException)
			{
				SuperPrintViewerCommon.OutEventLogMessage("w プリンター設定ファイル（" + _strPrinterName + "）が見つかりませんでした。\r\nプリンター設定ファイルを新規作成します。");

				ps = new PrPrinterSettings();

				SaveSettings(m_spePrinterSettings, ps, _strPrinterName);
			}
			catch (FileNotFoundException)
			{
				SuperPrintViewerCommon.OutEventLogMessage("w プリンター設定ファイル（" + _strPrinterName + "）が見つかりませんでした。\r\nプリンター設定ファイルを新規作成します。");

				ps = new PrPrinterSettings();

				SaveSettings(m_spePrinterSettings, ps, _strPrinterName);
			}
			#endregion

			// The economize values are always refreshed from the printer, whatever the file
			// contained.
			ps.EconomizeEnabled = PrIS3Library.IsEnabledPrinter(_strPrinterName);
			ps.EconomizeRate = PrIS3Library.GetEconomizeRate(_strPrinterName);
			ps.SavingMethod = PrIS3Library.GetSavingMethod(_strPrinterName);

			LoadPrinterSettings(ps);
		}

		/// <summary>
		/// プリンター設定を読み込む
		/// </summary>
		private void LoadPrinterSettings(PrPrinterSettings _ps)
		{
			Exception _errAct = null;
			Action _act = () =>
			{
				try
				{
					PrinterSettings = _ps;
				}
				catch (Exception ex)
				{
					_errAct = ex;
				}
			};

			// プリンター設定（UI スレッド用）
			if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
			{
				_act();
			}
			else
			{
				this.Dispatcher.Invoke(_act);
			}

			if (_errAct != null)
			{
				throw _errAct;
			}
		}

		/// <summary>
		/// EMF ファイル群を読み込む
		/// </summary>
		private void LoadEmfFiles(string _strEmfDir, PrPrintControlData _data)
		{
			LoadEmfFiles(_strEmfDir, _data, true);
		}

		/// <summary>
		/// EMF ファイル群を読み込む
		/// </summary>
		private void LoadEmfFiles(string _strEmfDir, PrPrintControlData _data, bool _bolNeedSelectPaper)
		{
			// Checked once. Each UI action below either runs directly or is marshalled with a
			// synchronous Invoke, so the steps keep their order.
			bool bolIsUIThread = (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess());

			PrThumbnailListItemCollection _colThumbnails = null;
			// The thumbnail cell is a fixed 72 x 102 custom paper; the printing paper is chosen
			// in the window, from the first page.
			_data.PaperSizeInf.RawKind = 0;
			_data.PaperSizeInf.Width = 72;
			_data.PaperSizeInf.Height = 102;

			PrPrintDataProc prt = new PrPrintDataProc(_data, PrUnitType.Inch);
			float sngDpiX = PrDeviceHelper.GetDpi(PrDpiOrientation.Horizontal);
			float sngDpiY = PrDeviceHelper.GetDpi(PrDpiOrientation.Vertical);

			// m_colThumbnails ロック済みの状態でロック待ちの処理を行うのを避けるため、
			// lock を使用し、m_colThumbnails 取得処理を排他している。
			lock (typeof(PrThumbnailListItemCollection))
			{
				SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : LoadEmfFiles()");

				// プリントコントロールを更新（UI スレッド用）
				Action _act = () =>
				{
					_colThumbnails = lstThumbnail.DataContext as PrThumbnailListItemCollection;

					#region 印刷用紙を調べて登録
					// 一番目に印刷する EMF を調べ、用紙サイズならば用紙登録
					string strFirstEmfPath = _data.EmfFiles[0].path;

					if (!string.IsNullOrEmpty(strFirstEmfPath))
					{
						// Only the first page of the document selects the paper, so a paper the
						// user picked later is kept.
						if (_bolNeedSelectPaper && _colThumbnails != null && _colThumbnails.Count == 0)
						{
							SelectEmfPaper(strFirstEmfPath);
						}
					}
					#endregion
				};

				if (bolIsUIThread)
				{
					_act();
				}
				else
				{
					this.Dispatcher.Invoke(_act);
				}

				// _colThumbnails is assigned inside the UI action; it is null here if the list has
				// no thumbnail collection as its DataContext.
				if (_colThumbnails != null)
				{
					#region サムネイルの追加
					// One thumbnail per page, appended in the order of EmfFiles.
					for (int i = 0; i < _data.EmfFiles.Count; i++)
					{
						PrPrintControlEmfFile emf = _data.EmfFiles[i];
						Action _act2 = null;
						// サムネイルの追加（UI スレッド用）
						if (emf.path != null)
						{
							// 印刷データーの EMF 画像
							var rect = prt.GetEmfThumbnailRectangle(i);

							_act2 = () =>
							{
								// リストに追加
								_colThumbnails.Add(new PrThumbnailListItem()
								{
									EmfFile = new PrPrintControlEmfFileForWindow() { PrintControlEmfFile = emf },
									ThumbnailWidth = rect.Width,
									ThumbnailHeight = rect.Height,
									ThumbnailImage = SuperPrintViewerCommon.LoadEmf2BitmapSource(emf.path, rect.Width, rect.Height, sngDpiX, sngDpiY, emf.angle)
								});
							};
						}
						else {
							#region 新規作成の場合、サムネイルが無いときは作成する
							// A page without an EMF file is shown as an inserted blank page.
							_act2 = () =>
							{
								_colThumbnails.Add(CreateBlankThumbnailItem());
							};
							#endregion
						}

						if (bolIsUIThread)
						{
							_act2();
						}
						else
						{
							this.Dispatcher.Invoke(_act2);
						}

						// A count of 1 after an add means the list was empty before this call, so
						// orientation is set from the first page only once.
						if (_colThumbnails.Count == 1)
						{
							// The first page of the document decides its orientation, as for an
							// inserted blank page.
							Action _act3 = () =>
							{
								Landscape = IsLandscape(_colThumbnails[0].ThumbnailWidth, _colThumbnails[0].ThumbnailHeight);
							};

							if (bolIsUIThread)
							{
								_act3();
							}
							else
							{
								this.Dispatcher.Invoke(_act3);
							}
						}
					}
					#endregion
				}
			}

			// A missing thumbnail collection is reported to the user, but the status bar counts
			// are still refreshed below.
			if (_colThumbnails == null)
			{
				#region サムネイルの作成に失敗した場合のエラーメッセージ表示
				Action _act = () =>
				{
					try
					{
						MessageBox.Show(this, "印刷データの追加に失敗しました。\r\nサムネイル表示の更新ができません。", "Print Expert - サムネイル表示", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					catch
					{
					}
				};

				if (bolIsUIThread)
				{
					_act();
				}
				else
				{
					this.Dispatcher.Invoke(_act);
				}
				#endregion
			}

			// プリントコントロールを更新
			Action _act4 = () =>
			{
				SetStatusBarEnabledPrintCount();
				SetStatusBarPrintPaperCount();
			};

			if (bolIsUIThread)
			{
				_act4();
			}
			else
			{
				this.Dispatcher.Invoke(_act4);
			}
		}

		/// <summary>
		/// EMF ファイルのページの大きさ（1/100 インチ）に合う用紙を、向きを問わずに選択する
		/// </summary>
		private void SelectEmfPaper(string _strEmfPath)
		{
			// GetEmfSize gives pixels of the recording device; its resolution turns them into
			// hundredths of an inch, the unit of PaperSize.
			System.Drawing.Size sizeEmf = SuperPrintViewerCommon.GetEmfSize(_strEmfPath);
			System.Drawing.Imaging.MetafileHeader header = System.Drawing.Imaging.Metafile.GetMetafileHeader(_strEmfPath);
			// Example: a page of 2480 x 3508 pixels recorded at 300 dpi gives 826 x 1169
			// hundredths of an inch.
			int intWidth = (int)(sizeEmf.Width * 100 / header.DpiX);
			int intHeight = (int)(sizeEmf.Height * 100 / header.DpiY);

			foreach (PrSizeListItem item in m_colSizes)
			{
				PaperSize ps = item.SizePaperSizeInf;
				// 1/10 インチ以内の差は同じ用紙とみなす
				if ((Math.Abs(ps.Width - intWidth) <= 10 && Math.Abs(ps.Height - intHeight) <= 10) ||
					(Math.Abs(ps.Width - intHeight) <= 10 && Math.Abs(ps.Height - intWidth) <= 10))
				{
					// The first matching size in m_colSizes wins; if none matches, the current
					// paper is kept.
					SelectPaper(ps.RawKind);
					break;
				}
			}
		}

		/// <summary>
		/// アクセスレベル取得
		/// </summary>
		private void LoadAccessLevel()
		{
			try
			{
				int nAccessLevel = 0;
				PrIS3Library.ErrorCode eErrorCode = PrIS3Library.ISCI_GetAccessLevel(out nAccessLevel);

				if (eErrorCode == PrIS3Library.ErrorCode.ISCIERR_SUCCESS)
				{
					AccessLevel = nAccessLevel;
				}
				else
				{
					// A non-success code is turned into an exception, so the error is logged by
					// the catch below and AccessLevel keeps its previous value.
					throw new Exception("エラーコード : " + eErrorCode.ToString());
				}
			}
			catch (Exception err)
			{
				SuperPrintViewerCommon.OutEventLogMessage("e 管理者レベルを読み込めませんでした。\r\n" + err.Message);
			}
		}

		/// <summary>
		/// 対応設定読み込み
		/// </summary>
		private void LoadForceSetting()
		{
			try
			{
				PrForceSettings _efs = new PrForceSettings();
				ForceMonochromeMode = _efs.ForceMonochromeMode;
				ForceDuplexMode = _efs.ForceDuplexMode;
				ForceLayoutMode = _efs.ForceLayoutMode;

				// When the document carried a colour mode, the forced value keeps its sign but
				// becomes 1 for colour and 2 for monochrome. A sign of 0 counts as positive. For
				// example, -1 with an embedded monochrome mode becomes -2, and
				// LoadUserPrinterSettings then forces monochrome. A file value of 0 becomes 1 or
				// 2, which LoadUserPrinterSettings does not apply because only negative values
				// force the mode there.
				if (m_bolIsEmbeddedMonochromeMode)
				{
					int nSign = Math.Sign(ForceMonochromeMode);

					if (nSign == 0)
					{
						nSign = 1;
					}

					if (ColorFlag)
					{
						ForceMonochromeMode = nSign;
					}
					else
					{
						ForceMonochromeMode = 2 * nSign;
					}
				}

				LoadForceSetting(ForceMonochromeMode, ForceDuplexMode, ForceLayoutMode);
			}
			catch (Exception err)
			{
				SuperPrintViewerCommon.OutEventLogMessage("e 設定値強制ファイルを読み込めませんでした。\r\n" + err.Message);
			}
		}
	}
}
