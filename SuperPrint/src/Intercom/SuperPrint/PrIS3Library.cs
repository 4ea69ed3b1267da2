/*
 * Wraps a native ink and toner saving library, reached through P/Invoke, for the rest of the
 * program. It lists the installed printers, checks through the native library whether each one can
 * take the saving and whether it is switched on, and reads and writes per-printer settings such as
 * rate, saving method and monochrome mode. Most wrappers follow one pattern: call the native entry
 * point, turn unexpected ErrorCode values into an exception, log it through PrCommon with an "e "
 * or "w " prefix, and rethrow a new Exception with a fresh message. It also picks a default
 * printer, and loads the preset list of saving settings from XML files under the per-user and
 * install folders.
 */
using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Intercom.SuperPrint
{
	public static class PrIS3Library
	{
        /// <summary>
        /// A plain serializable snapshot: EnumPrinters fills every field up front, so reading it
        /// later makes no native call.
        /// </summary>
        [Serializable]
        public class PrIS3PrinterInformation
        {
            public String PrinterName = "";
            public Boolean IsIS3Enabled = false;
            public Boolean IsIS3Applicable = false;
            public Boolean IsNetworkPrinter = false;
        }

        /// <summary>
        /// Serializable printer record whose three flags are looked up on first read and then
        /// cached, so a printer list can be built cheaply and only the printers actually inspected
        /// pay for native calls.
        /// </summary>
        [Serializable]
        public class PrIS3PrinterInformation_SP
        {
            public String PrinterName = "";
            /// <summary>
            /// Tri-state cache shared by the three flag fields: -1 means not looked up yet, 1 means
            /// true, 0 means false.
            /// </summary>
            private int m_IsIS3Enabled = -1;
            private int m_IsIS3Applicable = -1;
            private int m_IsNetworkPrinter = -1;

            public PrIS3PrinterInformation_SP(String _printer)
            {
                PrinterName       = _printer;
            }

            public bool IsIS3Enabled
            {
                get
                {
                    // First read only: the native answer is stored as 1 or 0, so later reads
                    // return the cached value even if the printer's state has since changed.
                    if (m_IsIS3Enabled == -1)
                    {
                        if (PrIS3Library.IsEnabledPrinter(this.PrinterName))
                        {
                            m_IsIS3Enabled = 1;
                        }
                        else
                        {
                            m_IsIS3Enabled = 0;
                        }
                    }
                    if (m_IsIS3Enabled == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            public bool IsIS3Applicable
            {
                get
                {
                    // Same lazy pattern as IsIS3Enabled; here the value comes from the
                    // printer-type check, so an inkjet or laser printer caches 1.
                    if (m_IsIS3Applicable == -1)
                    {
                        if (PrIS3Library.IsIS3Applicable(this.PrinterName))
                        {
                            m_IsIS3Applicable = 1;
                        }
                        else
                        {
                            m_IsIS3Applicable = 0;
                        }
                    }
                    if (m_IsIS3Applicable == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            public bool IsNetworkPrinter
            {
                get
                {
                    // Unlike EnumPrinters, this lookup does not consult
                    // PrAgentSettings.EnablePrinterAbility; it always asks PrPrintControl on first
                    // read.
                    if (m_IsNetworkPrinter == -1)
                    {
                        if (PrPrintControl.IsNetworkPrinter(this.PrinterName))
                        {
                            m_IsNetworkPrinter = 1;
                        }
                        else
                        {
                            m_IsNetworkPrinter = 0;
                        }
                    }
                    if (m_IsNetworkPrinter == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

		/// <summary>
		/// Every entry point takes printer names as UTF-16 strings (LPWStr). Boolean out-parameters
		/// are marshalled as one byte (I1), while Boolean inputs use the default four-byte BOOL
		/// marshalling.
		/// </summary>
		[DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetInkSaverEnabled([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, [MarshalAsAttribute(UnmanagedType.I1)] out Boolean pbEnabled);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetInkSaverEnabled([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, Boolean bEnabled);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetEconomizeRate([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, out Int32 plRate);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetEconomizeRate([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, Int32 lRate);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetSavingMethod([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, out Int32 plValue);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetSavingMethod([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, Int32 lValue);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetPromptPerJob([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, [MarshalAsAttribute(UnmanagedType.I1)] out Boolean pbShow);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetPromptPerJob([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, Boolean bShow);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetMonochromeMode([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, [MarshalAsAttribute(UnmanagedType.I1)] out Boolean pbMode);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetMonochromeMode([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter, Boolean bMode);

        /// <summary>
        /// Caller-owned buffer pattern: the StringBuilder capacity and plMaxLength are passed
        /// together, and GetTargetPrinter sizes both at 1024 characters.
        /// </summary>
        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetTargetPrinter([MarshalAsAttribute(UnmanagedType.LPWStr)] StringBuilder pwszPrinter, ref Int32 plMaxLength);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetTargetPrinter([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter);

        /// <summary>
        /// The embedded-info entry points work on handles and numeric IDs; the IDs come from the
        /// EMBEDEDLONG and EMBEDEDSTRING enums at the end of the class.
        /// </summary>
        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_LoadEmbededInfo(IntPtr hemf);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetEmbededLong(int lEmbededID, out Int32 plValue);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetEmbededString(Int32 lEmbededID, [MarshalAsAttribute(UnmanagedType.LPWStr)] StringBuilder pwszValue, ref Int32 plMaxLength);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetLogMaxDay(out Int32 plLimitDay);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetLogMaxDay(Int32 lLimitDay);

        /// <summary>
        /// Returns the packed PRINTERTYPE value directly, not an ErrorCode, so callers mask it to
        /// get the device type.
        /// </summary>
        [DllImport("ISDK.dll")]
        public static extern PRINTERTYPE ISCI_GetPrinterType([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetInstalledEdition([MarshalAsAttribute(UnmanagedType.LPWStr)] StringBuilder pwszEdition, ref Int32 plMaxLength);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_ClearTemporarySettings();

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_GetAccessLevel(out Int32 plAccessLevel);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetAccessLevel(Int32 lAccessLevel);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetSavingReport([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszReport);

        /// <summary>
        /// Also returns its result directly as a COLORCAPS value instead of an ErrorCode.
        /// </summary>
        [DllImport("ISDK.dll")]
        public static extern COLORCAPS ISCI_GetColorCaps([MarshalAsAttribute(UnmanagedType.LPWStr)] String pwszPrinter);

        [DllImport("ISDK.dll")]
        public static extern ErrorCode ISCI_SetSaveSettings(Boolean bSave);

        /// <summary>
        /// Builds fully populated records by making the native and network lookups for every
        /// printer at once; EnumPrinters_SP is the lazy counterpart.
        /// </summary>
        public static List<PrIS3PrinterInformation> EnumPrinters()
        {
            List<PrIS3PrinterInformation> lLstPrinterInformation = null;

            try
            {
                PrIS3PrinterInformation item;
                lLstPrinterInformation = new List<PrIS3PrinterInformation>();

                // The agent setting is read once per call; when it is off, no network lookup is
                // made and every record reports IsNetworkPrinter false.
                bool enablePa = new PrAgentSettings().EnablePrinterAbility;

                foreach (String lTmpPrinterName in PrinterSettings.InstalledPrinters)
                {
                    // Exclude my virtual printers
                    if ((lTmpPrinterName != PrDefine.PRINTERDRIVERNAME) && (lTmpPrinterName != PrDefine.ISPRINTERDRIVERNAME))
                    {
                        // Per-printer failures are logged as warnings and that printer is left
                        // out, so one bad driver does not abort the whole list.
                        try
                        {
                            item = new PrIS3PrinterInformation();
                            item.PrinterName = lTmpPrinterName;
                            item.IsIS3Enabled = IsEnabledPrinter(lTmpPrinterName);
                            item.IsIS3Applicable = IsIS3Applicable(lTmpPrinterName);
                            if (enablePa)
                            {
                                item.IsNetworkPrinter = PrPrintControl.IsNetworkPrinter(lTmpPrinterName);
                            }
                            else
                            {
                                item.IsNetworkPrinter = false;
                            }
                            lLstPrinterInformation.Add(item);

                        }
                        catch (Exception lEx)
                        {
							String str = "インク節約できないプリンター[" + lTmpPrinterName + "]の属性が取得できませんでした。\r\n" + lEx.Message;
							PrCommon.EventLog_OutputLogMessage("w " + str);
                        }
                    }
                }

                return lLstPrinterInformation;
            }
			catch (Exception lEx)
			{
				// Only failures outside the per-printer block, such as reading the agent settings
				// or enumerating installed printers, reach here; they are logged as errors and
				// rethrown without the original exception attached.
				String lTmpMessage = "コンピューターに登録された全てのプリンター一覧の取得に失敗しました。\r\n" + lEx.Message;
				PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
				throw new Exception(lTmpMessage);
			}
        }

        /// <summary>
        /// Creates one lazy record per installed printer, skipping the program's own two virtual
        /// printers; no native call is made here.
        /// </summary>
        public static List<PrIS3PrinterInformation_SP> EnumPrinters_SP()
        {
            List<PrIS3PrinterInformation_SP> lLstPrinterInformation = null;

            try
            {
                lLstPrinterInformation = new List<PrIS3PrinterInformation_SP>();

                bool enablePa = new PrAgentSettings().EnablePrinterAbility;

                foreach (String lTmpPrinterName in PrinterSettings.InstalledPrinters)
                {
                    // Exclude my virtual printers
                    if ((lTmpPrinterName != PrDefine.PRINTERDRIVERNAME) && (lTmpPrinterName != PrDefine.ISPRINTERDRIVERNAME))
                    {
                        try
                        {
                            // The constructor only stores the name, so this catch is reached only
                            // if the record itself cannot be created.
                            lLstPrinterInformation.Add(new PrIS3PrinterInformation_SP(lTmpPrinterName));
                        }
                        catch (Exception lEx)
                        {
                            String str = "プリンター[" + lTmpPrinterName + "]情報の外枠を作成できませんでした。\r\n" + lEx.Message;
                            PrCommon.EventLog_OutputLogMessage("w " + str);
                        }
                    }
                }

                return lLstPrinterInformation;
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "コンピューターに登録された全てのプリンター一覧情報の外枠情報が作成できませんでした。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static List<PrIS3PrinterInformation_SP> EnumApplicablePrinters_SP()
        {
            // Each RemoveAll test reads IsIS3Applicable, which triggers that printer's native type
            // lookup and caches it in the record.
            List<PrIS3PrinterInformation_SP> lLstPrinterInformation = EnumPrinters_SP();

            //条件に合致しない物は削除してしまう
            lLstPrinterInformation.RemoveAll(_item => _item.IsIS3Applicable == false);

            return lLstPrinterInformation;
        }

        public static List<PrIS3PrinterInformation_SP> EnumEnabledPrinters_SP()
        {
            // Same filtering as EnumApplicablePrinters_SP, but on the enabled flag, which calls
            // ISCI_GetInkSaverEnabled once per printer.
            List<PrIS3PrinterInformation_SP> lLstPrinterInformation = EnumPrinters_SP();

            //条件に合致しない物は削除してしまう
            lLstPrinterInformation.RemoveAll(_item => _item.IsIS3Enabled == false);

            return lLstPrinterInformation;
        }

        /// <summary>
        /// Picks a printer in this order: the given name or the native target printer, if it is
        /// still installed; then the Windows default, if applicable and enabled; then the Windows
        /// default regardless; then the first enumerated printer; otherwise "". For example, if the
        /// last name is empty, the native target is gone and the Windows default is a
        /// non-applicable printer, that default is still returned by the third step.
        /// </summary>
        public static string GetDefaultPrinter(string _lastPrinterName)
        {
            //最後に作業した印刷先が見つかったらそちらを優先する
            if ((_lastPrinterName == null) || (_lastPrinterName == ""))
            {
                // GetTargetPrinter throws on unexpected native errors, so this method can throw
                // too.
                _lastPrinterName = GetTargetPrinter();
            }
            List<PrIS3PrinterInformation_SP> lLstPrinterInformation = EnumPrinters_SP();
            if ((_lastPrinterName != null) && (_lastPrinterName != ""))
            {
                // Only exact, case-sensitive name matches against the filtered installed list
                // count.
                if (lLstPrinterInformation.Exists(_item => _item.PrinterName == _lastPrinterName))
                {
                    return _lastPrinterName;
                }
            }

            //Windowsの既定値に登録されている物が最優先
            string lTmpWindowsDefault = (new PrinterSettings()).PrinterName;
            // The program's own virtual printer is never offered as the Windows default; clearing
            // the name makes it fail both the match below and the non-empty check.
            if (lTmpWindowsDefault == PrDefine.PRINTERDRIVERNAME)
            {
                lTmpWindowsDefault = "";
            }
            // Enumerates a second time; the applicability and enabled flags are looked up lazily
            // for each printer while this loop tests them.
            List<PrIS3PrinterInformation_SP> lTmpApplicablePrinters = EnumApplicablePrinters_SP();
            foreach (PrIS3PrinterInformation_SP _item in lTmpApplicablePrinters)
            {
                if (_item.IsIS3Enabled == true)
                {
                    if (_item.PrinterName == lTmpWindowsDefault)
                    {
                        return _item.PrinterName;
                    }
                }
            }

            //Windows側がちょっとおかしい？やっかいそうな物はまとめて無視してしまう
            if ((lTmpWindowsDefault != null) && (lTmpWindowsDefault != ""))
            {
                return lTmpWindowsDefault;
            }

            //アプリケーション独自に一個ぐらいは検出されるので、
            //最後は仕方ないので「とりあえず検出できたプリンターの中から一個を選択」する
            if ((lLstPrinterInformation == null) || (lLstPrinterInformation.Count == 0))
            {
                return "";
            }
            // Index 0 follows the order of PrinterSettings.InstalledPrinters after the two virtual
            // printers are removed.
            return lLstPrinterInformation[0].PrinterName;
        }

        public static PRINTERTYPE GetPrinterType(string _printer)
        {
            // The native call returns its value directly, so only a thrown exception, such as a
            // failure to load the native library, lands in the catch.
            try
            {
                return ISCI_GetPrinterType(_printer);
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "プリンター種別の取得に失敗しました。\r\n" +
                                     "ISCI_GetPrinterType() : " + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static bool IsIS3Applicable(String _printerName)
		{
            // Masking with MASK_TYPE (0xff) drops the connection byte: a network laser printer
            // reports 0x0101, and 0x0101 & 0xff = 0x01 = LASER, so it counts as applicable.
            // EXCLUDE (0x02) and UNKNOWN (0x03) do not.
            PRINTERTYPE printerType = PrIS3Library.ISCI_GetPrinterType(_printerName) & PRINTERTYPE.MASK_TYPE;

            if ((printerType == PRINTERTYPE.INKJET) || (printerType == PRINTERTYPE.LASER))
            {
                return true;
            }
            else
            {
                return false;
            }
		}

		/// <summary>
		/// Any native error reads as "not enabled"; GetInkSaverEnabled below takes the opposite
		/// default.
		/// </summary>
		public static Boolean IsEnabledPrinter(String _printerName)
		{
			Boolean bolEnabled = false;
			if (PrIS3Library.ISCI_GetInkSaverEnabled(_printerName, out bolEnabled) == ErrorCode.ISCIERR_SUCCESS)
			{
				return bolEnabled;
			}
			else
			{
				return false;
			}
		}

		public static void SetEnablePrinter(String _printer, Boolean _bolEnabled)
		{
			try
			{
				// The ALL and TEMPORARY setting names skip the printer-type check, while a real
				// printer must be inkjet or laser. For any other printer the call silently does
				// nothing.
				if ((_printer == PrIS3Library.ISCI_SETTINGS_ALL) || (_printer == PrIS3Library.ISCI_SETTINGS_TEMPORARY) || (IsIS3Applicable(_printer)))
				{
					ErrorCode lTmpErrorCode = PrIS3Library.ISCI_SetInkSaverEnabled(_printer, _bolEnabled);
					// NOT_INSTALLED is tolerated, so with the native component absent the call
					// returns without error or effect.
					if ((lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS) && (lTmpErrorCode != ErrorCode.ISCIERR_NOT_INSTALLED))
					{
						// The inner exception carries the ErrorCode name; the catch below wraps
						// its message in a second message and logs it.
						throw new Exception("削減対象のプリンターの設定に失敗しました。\r\n" + lTmpErrorCode);
					}
				}
			}
			catch (Exception lEx)
			{
				String lTmpMessage = "インク/トナー削減の設定に失敗しました。\r\n" + lEx.Message;
				PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
				throw new Exception(lTmpMessage);
			}
		}

        public static void SetTargetPrinter(String _strPrinter)
        {
            try
            {
				// No applicability check here: any name, including an empty one, is passed
				// straight to the native call.
				ErrorCode lTmpErrorCode = PrIS3Library.ISCI_SetTargetPrinter(_strPrinter);
				if ((lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS) && (lTmpErrorCode != ErrorCode.ISCIERR_NOT_INSTALLED))
				{
					throw new Exception("削減対象のプリンターの設定に失敗しました。\r\n" + lTmpErrorCode);
				}
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "削減対象のプリンターの設定に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static String GetTargetPrinter()
        {
            try
            {
                // 1024 characters of buffer, with the same value passed as the maximum length.
                StringBuilder lTmpPrinter = new StringBuilder(1024);
                Int32 lTmpPrinterMaxLength = 1024;
				ErrorCode lTmpErrorCode = ISCI_GetTargetPrinter(lTmpPrinter, ref lTmpPrinterMaxLength);
				// On NOT_INSTALLED no exception is raised and the buffer's current contents are
				// returned.
				if ((lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS) && (lTmpErrorCode != ErrorCode.ISCIERR_NOT_INSTALLED))
				{
					throw new Exception("削減対象のプリンターの取得に失敗しました。\r\n" + lTmpErrorCode);
				}

                return lTmpPrinter.ToString();
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "削減対象のプリンターの取得に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static void SetEconomizeRate(String _printer, Int32 _rate)
        {
            try
            {
                // Same gating as SetEnablePrinter: pseudo-setting names pass, real printers need
                // an inkjet or laser type, and others are skipped without error.
                if ( (_printer==PrIS3Library.ISCI_SETTINGS_ALL) || (_printer==PrIS3Library.ISCI_SETTINGS_TEMPORARY) || (IsIS3Applicable(_printer)))
                {
					ErrorCode lTmpErrorCode = PrIS3Library.ISCI_SetEconomizeRate(_printer, _rate);
					if ((lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS) && (lTmpErrorCode != ErrorCode.ISCIERR_NOT_INSTALLED))
					{
						throw new Exception("削減率の設定に失敗しました。\r\n" + lTmpErrorCode);
					}
                }
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "インク/トナー削減率の設定に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static Int32 GetEconomizeRate(String _printer)
        {
            try
            {
                // Stays 0 when the printer is skipped by the type check, so 0 is also what callers
                // see for a non-applicable printer.
                Int32 lTmpRate = 0;
                if ((_printer == PrIS3Library.ISCI_SETTINGS_ALL) || (_printer == PrIS3Library.ISCI_SETTINGS_TEMPORARY) || (IsIS3Applicable(_printer)))
                {
					ErrorCode lTmpErrorCode = ISCI_GetEconomizeRate(_printer, out lTmpRate);
					if ((lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS) && (lTmpErrorCode != ErrorCode.ISCIERR_NOT_INSTALLED))
					{
						throw new Exception("削減率の取得に失敗しました。\r\n" + lTmpErrorCode);
					}
                }

                return lTmpRate;
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "インク/トナー削減率の取得に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static void SetMonochromeMode(String _printer, Boolean _bolMonochromeMode)
        {
            try
            {
                // The returned ErrorCode is not examined, so only exceptions thrown by the call
                // itself reach the catch block.
                PrIS3Library.ISCI_SetMonochromeMode(_printer, _bolMonochromeMode);
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "モノクロ印刷の設定保存に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static Boolean GetMonochromeMode(String _printer)
        {
            try
            {
                Boolean lBolMonochromeMode = false;
                // Any non-success code is read as "not monochrome".
                if (PrIS3Library.ISCI_GetMonochromeMode(_printer, out lBolMonochromeMode) == ErrorCode.ISCIERR_SUCCESS)
                {
                    return lBolMonochromeMode;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "モノクロ印刷の設定取得に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static void SetLogMaxDay(Int32 _limitDay)
        {
            try
            {
                // Unlike the printer-setting wrappers, NOT_INSTALLED is not tolerated here; every
                // non-success code throws.
                ErrorCode lTmpErrorCode = ISCI_SetLogMaxDay(_limitDay);
                if (lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS)
                {
                    throw new Exception("ログを保存する最大日数が設定できません。\r\n" + lTmpErrorCode);
                }
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "インク/トナー削減ログの保存可能な最大日数の設定に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        public static Int32 GetLogMaxDay()
        {
            try
            {
                Int32 lLimitDay = 0;
                // Strict like SetLogMaxDay: NOT_INSTALLED also throws.
                ErrorCode lTmpErrorCode = ISCI_GetLogMaxDay(out lLimitDay);
                if (lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS)
                {
                    throw new Exception("ログを保存する最大日数が取得できません。\r\n" + lTmpErrorCode);
                }
                return lLimitDay;
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "インク/トナー削減ログの保存可能な最大日数の取得に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        /// <summary>
        /// Uses the log-day query only as a probe: just ISCIERR_NOT_INSTALLED means absent, and
        /// every other result, including other errors, counts as installed.
        /// </summary>
        public static bool InkSaverInstalled()
        {
            Int32 lLimitDay = 0;
            ErrorCode lTmpErrorCode = ISCI_GetLogMaxDay(out lLimitDay);
            if (lTmpErrorCode == ErrorCode.ISCIERR_NOT_INSTALLED)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool IsProVersion()
        {
            return InkSaverSettings.IsProVersion;
        }

        #region InkSaver Library Helper

        /// <summary>
        /// Locates the external component's files, using a registry value for its install folder
        /// and a per-user folder built from the two constants.
        /// </summary>
        private static class InkSaverSettings
        {
            public const String CompanyID = "SoftwareImaging";
            public const String ProductID = "InkSaver";

            public static string PagePath
            {
                get
                {
                    String lPagePath = "";
                    // OpenSubKey returns null when the key is missing; the resulting exception
                    // inside the try is swallowed, so a missing key or value yields "".
                    using (RegistryKey lKeyInkSaver = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Software Imaging\\InkSaver"))
                    {
                        try
                        {
                            lPagePath = lKeyInkSaver.GetValue("PagePath", "").ToString();
                        }
                        catch
                        {
                        }
                    }
                    return lPagePath;
                }
            }

            /// <summary>
            /// LocalApplicationData combined with CompanyID and then ProductID.
            /// </summary>
            public static String GetCommonUserFolder()
            {
                String lSetFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                lSetFolder = Path.Combine(lSetFolder, CompanyID);
                lSetFolder = Path.Combine(lSetFolder, ProductID);
                return lSetFolder;
            }

            public static String GetSettingsFolder()
            {
                String lSetFolder = GetCommonUserFolder();
                // The fixed subfolder "1" is appended under the per-user folder; AppDefault.xml
                // and Predefined.xml are looked up there.
                lSetFolder = Path.Combine(lSetFolder, "1");  // Version Code
                return lSetFolder;
            }

            /// <summary>
            /// Static cache for IsProVersion; it is shared by every caller for the life of the
            /// process.
            /// </summary>
            static bool _IsProVersionChecked;
            static bool _IsProVersion;

            public static bool IsProVersion
            {
                get
                {
                    if (!_IsProVersionChecked)
                    {
                        // The flag is set before the lookup, so if the file-version read throws,
                        // later reads return false without trying again.
                        _IsProVersionChecked = true;

                        String lPagePath = PagePath;
                        if (!String.IsNullOrEmpty(lPagePath))
                        {
                            String lFullPath = Path.Combine(lPagePath, "InkSaver.exe");
                            System.Diagnostics.FileVersionInfo lTmpFileVer = System.Diagnostics.FileVersionInfo.GetVersionInfo(lFullPath);
                            // True only when the executable's product build part equals 201; an
                            // empty install path leaves the result false.
                            _IsProVersion = (lTmpFileVer.ProductBuildPart == 201);
                        }
                    }
                    return _IsProVersion;
                }
            }
        }

        /// <summary>
        /// Returns the selectable presets in a fixed order: a parent-setting entry first, then the
        /// application's default entry, then every InkSavingSetting element from Predefined.xml.
        /// appfound tells whether AppDefault.xml held an entry for AppPath. Malformed XML makes
        /// XElement.Load throw out of this method.
        /// </summary>
        public static IEnumerable<XElement> GetPredefinedList(string AppPath, out bool appfound)
        {
            String lSetFolder = InkSaverSettings.GetSettingsFolder();

            String lAppDefault = Path.Combine(lSetFolder, "AppDefault.xml");
            XElement lTmpAppDefault = null;
            if (File.Exists(lAppDefault))
            {
                XElement lXmlAppDefault = XElement.Load(lAppDefault);
                // The first element whose ExeName matches AppPath ignoring case wins; elements
                // without that attribute are skipped.
                lTmpAppDefault = lXmlAppDefault.XPathSelectElements("//InkSavingSetting")
                    .FirstOrDefault(X => { var E = X.Attribute("ExeName"); return E != null && E.Value.Equals(AppPath, StringComparison.OrdinalIgnoreCase);});
            }

            appfound = lTmpAppDefault != null;

            List<XElement> lLstElements = new List<XElement>();
            XElement lXmlParentSetting = new XElement("InkSavingSetting");
            // The first entry has only a Name attribute; it carries no saving values of its own.
            lXmlParentSetting.SetAttributeValue("Name", "プリンタの標準設定");
            if (lTmpAppDefault == null)
            {
                // With no matching entry, a synthesized default is used: saving on, InkLevel 25,
                // no forced monochrome.
                lTmpAppDefault = new XElement("InkSavingSetting");
                lTmpAppDefault.SetAttributeValue("UseInkSaver", "True");
                lTmpAppDefault.SetAttributeValue("InkLevel", "25");
                lTmpAppDefault.SetAttributeValue("ForceMonochrome", "False");
            }
            // Renaming happens on the in-memory element only; AppDefault.xml on disk is not
            // rewritten.
            lTmpAppDefault.SetAttributeValue("Name", "アプリケーションの標準設定");

            lLstElements.Add(lXmlParentSetting);
            lLstElements.Add(lTmpAppDefault);

            // Exported Predefined list

            String lPredefinedPath = Path.Combine(lSetFolder, "Predefined.xml");

            // Falls back to the install folder from the registry when the per-user folder has no
            // Predefined.xml.
            if (!File.Exists(lPredefinedPath))
            {
                String PagePath = InkSaverSettings.PagePath;
                lPredefinedPath = Path.Combine(PagePath, "Predefined.xml");
            }

            if (File.Exists(lPredefinedPath))
            {
                XElement lXmlPredefined = XElement.Load(lPredefinedPath);
                lLstElements.AddRange(lXmlPredefined.XPathSelectElements("//InkSavingSetting"));
            }

            return lLstElements;
        }

        /// <summary>
        /// Returns true both on a non-success code and on any exception, the reverse of
        /// IsEnabledPrinter, which returns false on error.
        /// </summary>
        public static bool GetInkSaverEnabled(string inPrinterName)
        {
            Boolean bolEnabled = true;
            try
            {
                ErrorCode lTmpErrorCode = ISCI_GetInkSaverEnabled(inPrinterName, out bolEnabled);
                if (lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS)
                {
                    bolEnabled = true;
                }
            }
            catch
            {
            }
            return bolEnabled;
        }

        /// <summary>
        /// Pseudo printer names that may be passed where a printer name is expected; ALL and
        /// TEMPORARY skip the printer-type check in the setters, DEFAULT does not.
        /// </summary>
        public const String ISCI_SETTINGS_DEFAULT = "SETTINGS\\DEFAULT";
        public const String ISCI_SETTINGS_TEMPORARY = "SETTINGS\\TEMPORARY";
        public const String ISCI_SETTINGS_ALL = "SETTINGS\\ALL";

        /// <summary>
        /// Packs the device type into the low byte and the connection kind into the second byte, so
        /// LOCAL shares the value 0x00 with INKJET and is told apart only through the masks.
        /// </summary>
        public enum PRINTERTYPE { INKJET=0x00, LASER=0x01, EXCLUDE=0x02, UNKNOWN=0x03, LOCAL=0x00, NETWORK=0x0100, MASK_CONNECT=0xff00, MASK_TYPE=0xff };
        /// <summary>
        /// Values run from 0 in declaration order, so ISCIERR_SUCCESS is 0 and
        /// ISCIERR_NOT_INSTALLED is 1.
        /// </summary>
        public enum ErrorCode { ISCIERR_SUCCESS, ISCIERR_NOT_INSTALLED, ISCIERR_QUEUE_NOT_EMPTY, ISCIERR_CANNOT_STOP_SPOOLER, ISCIERR_INSUFFICIENT_BUFFER, ISCIERR_NOT_ENABLED, ISCIERR_NOVALUE };
        public enum EMBEDEDLONG { COPYCOUNT = 0x01, COLLATE = 0x02, MONOCHROMEMODE = 0x03, INKSAVERENABLED = 0x04, ECONOMIZERATE = 0x05 }
        /// <summary>
        /// String IDs start at 0x03E9 and the long IDs at 0x01; GetEmbededString passes these
        /// values as an int.
        /// </summary>
        public enum EMBEDEDSTRING { TARGETPRINTER = 0x03E9, DOCNAME = 0x03EA, DOCUMENTID = 0x03EB, PRINTAPP =0x03EC }
        public enum COLORCAPS { UNKNOWN = 0x00, MONOCHROME_ONLY = 0x01, COLOR_ONLY = 0x02, COLOR_AND_MONOCHROME = 0x03 }

        /// <summary>
        /// Collapses the native result to a bool: true only for ISCIERR_SUCCESS.
        /// </summary>
        internal static bool SetSaveSettings(bool inSave)
        {
            bool bRtn = false;
            if(ISCI_SetSaveSettings(inSave) == ErrorCode.ISCIERR_SUCCESS)
            {
                bRtn = true;
            }
            return bRtn;
        }

        /// <summary>
        /// Raw codes exchanged with the native saving-method calls; only Tiling, GDIPlusTiling and
        /// Blending have a counterpart in SavingMethodType.
        /// </summary>
        public enum SavingMethodTypeRaw
        {
            Auto = 0,
            Masking = 1,
            Blending = 2,
            CustomPattern = 3,
            Tiling = 4,
            GDIPlusTiling = 5,
            Sample = 1000,
        }

        /// <summary>
        /// Values run 0 to 3 in order; GetSavingMethod and SetSavingMethod carry them as plain
        /// ints.
        /// </summary>
        public enum SavingMethodType
        {
            Auto,
            InkJet,
            InkJetPhoto,
            Laser,
        }

        // for compatibility
        public static int GetSavingMethod(string inPrinterName)
        {
            // A failed or throwing native call leaves 0 (raw Auto), which maps to
            // SavingMethodType.Auto, so callers get 0 rather than an error.
            int nValue = 0;
            try
            {
                ErrorCode lTmpErrorCode = ISCI_GetSavingMethod(inPrinterName, out nValue);
                if (lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS)
                {
                    nValue = 0;
                }
            }
            catch
            {
            }
            // For example, a native value of 4 (Tiling) becomes InkJet and is returned as 1.
            return (int)ConvertSavingMethodFromRaw((SavingMethodTypeRaw)nValue);
        }

        /// <summary>
        /// Many-to-one: Auto, Masking, CustomPattern, Sample and any undefined raw value all fall
        /// through to Auto, so a round trip through ConvertSavingMethodToRaw turns Masking into raw
        /// Auto.
        /// </summary>
        public static SavingMethodType ConvertSavingMethodFromRaw(SavingMethodTypeRaw inValue)
        {
                SavingMethodType nSavingMethod = SavingMethodType.Auto;
                switch (inValue)
                {
                    case SavingMethodTypeRaw.Tiling:
                        nSavingMethod = SavingMethodType.InkJet;
                        break;

                    case SavingMethodTypeRaw.GDIPlusTiling:
                        nSavingMethod = SavingMethodType.InkJetPhoto;
                        break;

                    case SavingMethodTypeRaw.Blending:
                        nSavingMethod = SavingMethodType.Laser;
                        break;
                }
                return nSavingMethod;
        }

        /// <summary>
        /// Inverse mapping: for example, Laser (3) becomes Blending (2). Auto and any out-of-range
        /// value become raw Auto (0).
        /// </summary>
        private static SavingMethodTypeRaw ConvertSavingMethodToRaw(SavingMethodType inValue)
        {
            SavingMethodTypeRaw nSavingMethod = SavingMethodTypeRaw.Auto;
            switch (inValue)
            {
                case SavingMethodType.InkJet:
                    nSavingMethod = SavingMethodTypeRaw.Tiling;
                    break;

                case SavingMethodType.InkJetPhoto:
                    nSavingMethod = SavingMethodTypeRaw.GDIPlusTiling;
                    break;

                case SavingMethodType.Laser:
                    nSavingMethod = SavingMethodTypeRaw.Blending;
                    break;
            }
            return nSavingMethod;
        }

        // for compatibility
        public static void SetSavingMethod(string inPrinterName, int inValue)
        {
            try
            {
                if ((inPrinterName == PrIS3Library.ISCI_SETTINGS_ALL) || (inPrinterName == PrIS3Library.ISCI_SETTINGS_TEMPORARY) || (IsIS3Applicable(inPrinterName)))
                {
                    // The int is cast without range checking; an undefined value such as 7 matches
                    // no case and is sent as raw Auto (0).
                    int nValue = (int)ConvertSavingMethodToRaw((SavingMethodType)inValue);
                    ErrorCode lTmpErrorCode = PrIS3Library.ISCI_SetSavingMethod(inPrinterName, nValue);
                    if ((lTmpErrorCode != ErrorCode.ISCIERR_SUCCESS) && (lTmpErrorCode != ErrorCode.ISCIERR_NOT_INSTALLED))
                    {
                        throw new Exception("セービング方式の設定に失敗しました。\r\n" + lTmpErrorCode);
                    }
                }
            }
            catch (Exception lEx)
            {
                String lTmpMessage = "セービング方式の設定に失敗しました。\r\n" + lEx.Message;
                PrCommon.EventLog_OutputLogMessage("e " + lTmpMessage);
                throw new Exception(lTmpMessage);
            }
        }

        /// <summary>
        /// Returns "" on any non-success code instead of throwing, using a 1024-character buffer.
        /// </summary>
        public static string GetEmbededString(EMBEDEDSTRING inValueID)
        {
            string strText = "";
            int nMaxBuf = 1024;
            StringBuilder pszText = new StringBuilder(nMaxBuf);
            ErrorCode lTmpErrorCode = ISCI_GetEmbededString((int)inValueID, pszText, ref nMaxBuf);
            if (lTmpErrorCode == ErrorCode.ISCIERR_SUCCESS)
            {
                strText = pszText.ToString();
            }
            return strText;
        }

        #endregion
    }
}
