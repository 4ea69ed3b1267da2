/*
 * Shared definitions for the print program: two serializable settings classes with copy methods,
 * Win32 interop for the stock shield icon and for bringing a window to the front, a converter
 * between millimetres, inches, hundredths of an inch, points and pixels, and static helpers. The
 * helpers cover command-line checks, file-name cleanup, percentage text, the administrator check,
 * folder permissions, setting the default printer through WMI, reading printer capabilities and
 * writing to the Windows event log. Log messages carry a one-letter level and a space in front ("e
 * ", "w ", "i ", "d "), which EventLog_OutputLogMessage maps to the entry type after registering
 * the event source if needed. Debug entries ("d ") are written only when DebugTraceFlag in
 * AgentSetting.ini is 1, and checking that costs a read of the file for each such message.
 * SetDefaultPrinter and GetPrinterAbility report their failures through that same log.
 */
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// ユーザー設定クラス
    /// </summary>
    [Serializable]
    public class PrUserSettings
    {
        /// <summary>ページ枚合わせ(TRUE:横方向に合わせる, FALSE:縦方向に合わせる)</summary>
        public bool IsAlloc4Horizontal = false;

        /// <summary>罫線分類(1:有効,2:無効)</summary>
        public int BorderLineMode;

        /// <summary>プレビューに印刷率を反映する為のフラグ</summary>
        public bool IsReflectSavingRate2Preview;

        /// <summary>ページ枚数が変わる時に表示ページを保ったまま表示を更新する為のフラグ</summary>
        public bool IsAutoChangeDisablePrintedPage;

        /// <summary>同じ設定値を持つ複製を生成して返却する</summary>
        public PrUserSettings Copy()
        {
            // Builds a new instance field by field, listing all twelve fields. A field added to
            // the class must also be added here, or copies get its initial value instead. Strings
            // are shared references, and a string's value cannot be changed in place.
            return new PrUserSettings()
            {
                Collate = this.Collate,
                IsDeleteEmfFile = this.IsDeleteEmfFile,
                AutoClosePreviewFlag = this.AutoClosePreviewFlag,
                LastSavedFolder = this.LastSavedFolder,
                PrinterName = this.PrinterName,
                LayoutCount = this.LayoutCount,
                IsAlloc4Horizontal = this.IsAlloc4Horizontal,
                BorderLineMode = this.BorderLineMode,
                ZoomMode = this.ZoomMode,
                PreviewResolution = this.PreviewResolution,
                IsReflectSavingRate2Preview = this.IsReflectSavingRate2Preview,
                IsAutoChangeDisablePrintedPage = this.IsAutoChangeDisablePrintedPage
            };
        }

        /// <summary>
        /// The initial values below are what a new instance gets, and also what a deserialized
        /// instance gets when the element is absent.
        /// </summary>
        public bool IsDeleteEmfFile = true;
        public bool AutoClosePreviewFlag = true;

        public string LastSavedFolder = "";
        public string PrinterName = "";

        public int LayoutCount = 1;
        public int ZoomMode = 2;
        public float PreviewResolution = 1f;
        public bool Collate = true;
    }


    /// <summary>
    /// プリンター単位ユーザー設定クラス
    /// </summary>
    [Serializable]
    public class PrUserPrinterSettings
    {
        /// <summary>プリンター単位で印刷率機能を有効にするかどうかの設定</summary>
        [XmlIgnore]
        public bool Enabled = true;
        /// <summary>
        /// Fields marked XmlIgnore are not written by XmlSerializer, so after deserialization
        /// Enabled, SaveRate, SavingMethod and ColorFlag hold their initial values true, 25, 0 and
        /// true.
        /// </summary>
        [XmlIgnore]
        public int SaveRate = 25;
        [XmlIgnore]
        public int SavingMethod = 0;

        [XmlIgnore]
        public bool ColorFlag = true;
        /// <summary>
        /// DuplexFlag, IsBindLongSide and BookletMode are the only fields of this class that
        /// XmlSerializer stores.
        /// </summary>
        public bool DuplexFlag = false;
        public bool IsBindLongSide = true;
        public bool BookletMode = false;

        /// <summary>同型クラスを生成して返却する</summary>
        public PrUserPrinterSettings Clone()
        {
            // Copies all seven fields, including the XmlIgnore ones that serialization would drop.
            return new PrUserPrinterSettings
            {
                Enabled = this.Enabled,
                SaveRate = this.SaveRate,
                ColorFlag = this.ColorFlag,
                DuplexFlag = this.DuplexFlag,
                BookletMode = this.BookletMode,
                IsBindLongSide = this.IsBindLongSide,
                SavingMethod = this.SavingMethod
            };
        }
    }


    /// <summary>
    /// Print Expert 共通定義クラス
    /// </summary>
    public class PrCommon
    {
        /// <summary>イベントログ情報である事を示す文字列</summary>
        public const string LOG_SOURCE_NAME = "PrintExpertLog";
        /// <summary>イベントログソースの属性を示す文字列</summary>
        public const string LOG_LOGNAME = "MNPExp";

        #region constant
        /// <summary>
        /// Flags for the uFlags argument of SHGetStockIconInfo; combining SHGSI_ICON with
        /// SHGSI_SMALLICON requests the small icon handle in hIcon.
        /// </summary>
        public const uint SHGSI_ICON = 0x000000100;
        public const uint SHGSI_SMALLICON = 0x000000001;
        /// <summary>
        /// Stock icon identifier passed as siid to request the shield icon.
        /// </summary>
        public const uint SIID_SHIELD = 77;
        #endregion

        public static bool IsOutputDebugTrace = false;

        /// <summary>シールド合成アイコンの取得</summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetStockIconInfo", CharSet = CharSet.Unicode)]
        public static extern void SHGetStockIconInfo(
                uint siid,
                uint uFlags,
                ref SHSTOCKICONINFO sii);

        /// <summary>
        /// Sequential layout with Unicode characters matches the native SHSTOCKICONINFO. cbSize
        /// must be set to the marshalled size of this struct before the call.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public Int32 cbSize;
            public IntPtr hIcon;
            public Int32 iSysImageIndex;
            public Int32 iIcon;
            /// <summary>
            /// Fixed inline buffer of 260 characters, the native MAX_PATH, marshalled as a string.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)] public string szPath;
        }

        /// <summary>前面に表示するウインドウを生成するためのクラス</summary>
        /// <remarks>あえてメソッド定義をネストさせ、スコープを詰めることで、使わせない意識を強化している</remarks>
        public class PrWindowControl
        {
            #region Win32API定義

            /// <summary>
            /// ShowWindow command that restores a minimized window to its previous size and
            /// position.
            /// </summary>
            private const int SW_RESTORE = 9;

            /// <summary>
            /// ウィンドウを最前面に持ってくる
            /// </summary>
            /// <param name="hWnd">ウィンドウのハンドル値</param>
            /// <returns>成功した場合は0以外</returns>
            [DllImport("user32.dll")]
            private static extern bool SetForegroundWindow(IntPtr hWnd);

            /// <summary>
            /// ウィンドウの表示状態を変更
            /// </summary>
            /// <param name="hWnd">ウィンドウのハンドル値</param>
            /// <param name="nCmdShow">どのように表示するか</param>
            /// <returns>成功した場合は0以外</returns>
            [DllImport("user32.dll")]
            private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

            /// <summary>
            /// Returns true when the window is minimized, which is the only case where a restore is
            /// requested first.
            /// </summary>
            [DllImport("user32.dll")]
            private static extern bool IsIconic(IntPtr hWnd);

            #endregion

            /// <summary>
            /// ウインドウを最前面に表示する
            /// </summary>
            /// <param name="hWnd">対象ウィンドウのハンドル値</param>
            public static void WakeupWindow(IntPtr hWnd)
            {
                // The user32 calls report failure through return values, and those values are
                // ignored here, so a refused foreground switch passes silently. The catch only
                // sees exceptions such as a failed P/Invoke binding.
                try
                {
                    // ウィンドウが最小化されているか
                    if (IsIconic(hWnd))
                    {
                        // 最小化されていたら通常表示へ戻す
                        ShowWindowAsync(hWnd, SW_RESTORE);
                    }

                    // 前面に持ってくる
                    SetForegroundWindow(hWnd);
                }
                catch (Exception ex)
                {
                    throw new System.Exception("ウィンドウの最前面の表示に失敗しました。\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 単位変換メソッドクラス
        /// </summary>
        public static class PrUnitConverter
        {
            /// <summary>
            /// インチをミリに変換
            /// </summary>
            public static float inch2mm(float _inch)
            {
                // 25.4 mm per inch: 2 inches gives 50.8 mm.
                return _inch * 25.4f;
            }

            /// <summary>
            /// インチをピクセルに変換
            /// </summary>
            public static float inch2pixel(float _inch, float _dpi)
            {
                // No rounding is applied: 8.5 inches at 300 dpi gives 2550 pixels.
                return _inch * _dpi;
            }

            /// <summary>
            /// インチをインチを何分割するかに変換
            /// </summary>
            public static float inch2perInch(float _inch)
            {
                // 1インチを100分割
                return _inch * 100f;
            }

            /// <summary>
            /// インチをポイントに変換
            /// </summary>
            public static float inch2po(float _inch)
            {
                // 72 points per inch: 0.5 inch gives 36 points.
                return _inch * 72f;
            }

            /// <summary>
            /// ※何分割インチをミリに変換
            /// </summary>
            public static float perInch2mm(float _perInch)
            {
                // A hundredth of an inch is 0.254 mm, so 100 gives 25.4 mm.
                return _perInch * (2.54f / 10f);
            }

            /// <summary>
            /// ※何分割インチをインチに変換
            /// </summary>
            public static float perInch2inch(float _perInch)
            {
                // 850 hundredths gives 8.5 inches.
                return _perInch / 100f;
            }

            /// <summary>
            /// ※何分割インチをピクセルに変換
            /// </summary>
            public static float perInch2pixel(float _perInch, float _dpi)
            {
                // Multiplies before dividing: 150 hundredths at 96 dpi gives 144 pixels.
                return _perInch * _dpi / 100f;
            }

            /// <summary>
            /// ※何分割インチを指定の方法に変換
            /// </summary>
            public static float perInch2other(float _perInch, PrUnitType _type)
            {
                // Pixelで呼ばれたら、DPIがないので変換できないのでエラー
                if (_type == PrUnitType.Pixel)
                {
                    // Pixels need a DPI and this overload has none, so Pixel is refused here
                    // instead of being converted with 0.
                    throw new System.Exception("ピクセル単位の変換には DPI 情報が必要です。");
                }

                // The 0 dpi is never used, because Pixel was turned away above.
                return perInch2other(_perInch, _type, 0);
            }

            /// <summary>
            /// ※何分割インチを指定の方法に変換
            /// </summary>
            public static float perInch2other(float _perInch, PrUnitType _type, float _dpi)
            {
                // Po has no case here and falls to default, so this method cannot turn hundredths
                // of an inch into points.
                switch (_type)
                {
                    // ミリ
                    case PrUnitType.mm: return perInch2mm(_perInch);
                    // インチ
                    case PrUnitType.Inch: return perInch2inch(_perInch);
                    // なにもしない
                    case PrUnitType.PerInch: return _perInch;
                    // ピクセル
                    case PrUnitType.Pixel: return perInch2pixel(_perInch, _dpi);
                    // ここに来たら仕様とコードに無い変換依頼が来た
                    default:
                        throw new System.Exception("変換処理が対応していない単位属性を検出しました。");
                }
            }

            /// <summary>
            /// ミリをインチに変換
            /// </summary>
            public static float mm2inch(float _mm)
            {
                // 210 mm gives about 8.27 inches.
                return _mm / 25.4f;
            }

            /// <summary>
            /// ミリをピクセルに変換
            /// </summary>
            public static float mm2pixel(float _mm, float _dpi)
            {
                // Converts through inches: 25.4 mm at 96 dpi gives 96 pixels.
                return inch2pixel(mm2inch(_mm), _dpi);
            }

            /// <summary>
            /// ミリを何分割するかに変換
            /// </summary>
            public static float mm2perInch(float _mm)
            {
                // Divides by 0.254, so 25.4 mm gives 100.
                return _mm / (2.54f / 10f);
            }

            /// <summary>
            /// ミリをポイントに変換
            /// </summary>
            public static float mm2po(float _mm)
            {
                // 25.4 mm gives 72 points.
                return _mm * 72f / 25.4f;
            }

            /// <summary>
            /// ミリを指定の方法に変換
            /// </summary>
            public static float mm2other(float _mm, PrUnitType _type)
            {
                // Pixelで呼ばれたら、DPIがないので変換できないのでエラー
                if (_type == PrUnitType.Pixel)
                {
                    throw new System.Exception("ピクセル単位の変換には DPI 情報が必要です。");
                }

                // The 0 dpi is unused, since Pixel was rejected above.
                return mm2other(_mm, _type, 0);
            }

            /// <summary>
            /// ミリを指定の方法に変換
            /// </summary>
            public static float mm2other(float _mm, PrUnitType _type, float _dpi)
            {
                // The PerInch and Pixel cases scale before converting to inches, which gives the
                // same result as converting first. For example, 25.4 mm gives 100 hundredths, and
                // at 300 dpi it gives 300 pixels.
                switch (_type)
                {
                    // なにもしない
                    case PrUnitType.mm: return _mm;
                    // インチ
                    case PrUnitType.Inch: return mm2inch(_mm);
                    // 何分割インチ
                    case PrUnitType.PerInch: return mm2inch(_mm * 100);
                    // ピクセル
                    case PrUnitType.Pixel: return mm2inch(_mm * _dpi);
                    // ポイント
                    case PrUnitType.Po: return mm2po(_mm);
                    // ここに来たら仕様とコードに無い変換依頼が来た
                    default:
                        throw new System.Exception("変換処理が対応していない単位属性を検出しました。");
                }
            }

            /// <summary>
            /// ピクセルをインチに変換
            /// </summary>
            public static float pixel2inch(float _pixel, float _dpi)
            {
                // This is a float division, so a dpi of 0 gives infinity or NaN instead of an
                // exception.
                return _pixel / _dpi;
            }

            /// <summary>
            /// ピクセルをミリに変換
            /// </summary>
            public static float pixel2mm(float _pixel, float _dpi)
            {
                // 96 pixels at 96 dpi gives 25.4 mm.
                return inch2mm(pixel2inch(_pixel, _dpi));
            }

            /// <summary>
            /// ピクセルをインチを何分割するかに変換
            /// </summary>
            public static float pixel2perInch(float _pixel, float _dpi)
            {
                // 96 pixels at 96 dpi gives 100 hundredths.
                return _pixel / _dpi * 100f;
            }

            /// <summary>
            /// ピクセルを指定の方法に変換
            /// </summary>
            public static float pixel2other(float _pixel, PrUnitType _type, float _dpi)
            {
                // Unlike mm2other and po2other, there is no Po case here, so a request for points
                // reaches default and throws.
                switch (_type)
                {
                    // なにもしない
                    case PrUnitType.Pixel: return _pixel;
                    // インチ
                    case PrUnitType.Inch: return pixel2inch(_pixel, _dpi);
                    // ミリ
                    case PrUnitType.mm: return pixel2mm(_pixel, _dpi);
                    // 何分割インチ
                    case PrUnitType.PerInch: return pixel2perInch(_pixel, _dpi);
                    // ここに来たら仕様とコードに無い変換依頼が来た
                    default:
                        throw new System.Exception("pixel2other が対応していない単位属性を検出しました。");
                }
            }

            /// <summary>
            /// ポイントを指定の方法に変換
            /// </summary>
            public static float po2other(float _po, PrUnitType _type)
            {
                // Pixelで呼ばれたら、DPIがないので変換できないのでエラー
                if (_type == PrUnitType.Pixel)
                {
                    throw new System.Exception("ピクセル単位の変換には DPI 情報が必要です。");
                }

                // The 0 dpi is unused, since Pixel was rejected above.
                return po2other(_po, _type, 0);
            }

            /// <summary>
            /// ポイントを指定の方法に変換
            /// </summary>
            public static float po2other(float _po, PrUnitType _type, float _dpi)
            {
                // PerInch and Pixel scale first: 72 points gives 100 hundredths, and at 96 dpi it
                // gives 96 pixels.
                switch (_type)
                {
                    // なにもしない
                    case PrUnitType.Po: return _po;
                    // ミリ
                    case PrUnitType.mm: return po2mm(_po);
                    // インチ
                    case PrUnitType.Inch: return po2inch(_po);
                    // 何分割インチ
                    case PrUnitType.PerInch: return po2inch(_po * 100);
                    // ピクセル
                    case PrUnitType.Pixel: return po2inch(_po * _dpi);
                    // ここに来たら仕様とコードに無い変換依頼が来た
                    default:
                        throw new System.Exception("変換処理が対応していない単位属性を検出しました。");
                }
            }

            /// <summary>
            /// ポイントをミリに変換
            /// </summary>
            public static float po2mm(float _po)
            {
                // 72 points gives 25.4 mm.
                return _po / 72f * 25.4f;
            }

            /// <summary>
            /// ポイントをインチに変換
            /// </summary>
            public static float po2inch(float _po)
            {
                // 36 points gives 0.5 inch.
                return _po / 72f;
            }
        }

        /// <summary>プリンタの属性クラス</summary>
        public class PrPrinterAbility
        {
            /// <summary>カラー印刷に対応しているか</summary>
            public bool CanColorPrint;
            /// <summary>両面印刷に対応しているか</summary>
            public bool CanDuplexPrint;
        }

        #region Method

        /// <summary>
        /// コマンドライン起動の判断（インストール時専用）
        /// </summary>
        /// <param name="_cmd">インストール時に使用するコマンド文字列（"/Inst"）を指定する</param>
        /// <returns>インストール時なら true</returns>
        public static bool GetCommandLine(string _cmd)
        {
            //コマンド引数を取得
            String[] cmds = System.Environment.GetCommandLineArgs();
            // Scans every argument, including the first one, which holds the program path.
            // string.Equals makes the match exact and case-sensitive, so /inst does not match
            // /Inst.
            for (int i = 0; i < cmds.Length; i++)
            {
                if (cmds[i].Equals(_cmd))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// フォルダ名またはファイル名で使えない文字を抽出し、"_" に置き換える
        /// 置き換える文字は
        /// '\', '/', '|', ':', '*', '?', '"', '<', '>'
        /// </summary>
        public static string ReplaceProhibitionChar(string _source)
        {
            // Each forbidden character becomes one underscore: "a:b?c" gives "a_b_c".
            // Regex.Replace throws on a null input.
            return Regex.Replace(_source, @"[\\/:*?""<>|]", "_");
        }


        /// <summary>
        /// _mother を 100% として _child の比率を算出して文字列で返す
        /// _mother が 0 の場合は表示しない
        /// </summary>
        public static string ConvertToPercent(float _child, float _mother)
        {
            // Guarding the divisor avoids a float division by zero, which would give infinity or
            // NaN rather than an exception.
            if (_mother == 0)
            {
                return "";
            }
            // 3 of 4 gives 0.75, which is shown as "75%".
            return ConvertToPercent(_child / _mother);
        }
        /// <summary>
        /// パーセント表示かつ、0% 未満、10000% 超を表示しない関数
        /// </summary>
        public static string ConvertToPercent(float _value)
        {
            // The cast truncates toward zero: 0.1299 gives 12, and -0.005 gives 0, so small
            // negatives still show as "0%".
            int temp = (int)(_value * 100);
            // The accepted range after scaling is 0 to 10000, meaning ratios from 0 to 100. For
            // example, 100.5 becomes 10050 and returns an empty string.
            if (temp < 0 || temp > 10000)
            {
                return "";
            }
            return temp.ToString() + "%";
        }


        /// <summary>
        /// 現在のプロセスの実行ユーザーが Administrators 権限を持っているかどうかを判定する。
        /// </summary>
        /// <returns>Administrators 権限を持つ場合に true を返す。</returns>
        public static bool IsAdmin
        {
            get
            {
                // Checks the identity of the running process against the built-in Administrators
                // group by its account name.
                System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
                return (new System.Security.Principal.WindowsPrincipal(id).IsInRole("BUILTIN\\Administrators"));
            }
        }

        /// <summary>
        /// 対象フォルダに everyone アカウントのフルコントロールアクセス権を設定する。
        /// 
        /// メモ
        /// SetAccessControl が、「アクセスの権利が無い」エラーを出した場合は、
        /// アクセス権限変更の必要がある。
        /// </summary>
        /// <param name="_path"></param>
        public static void SetEveryoneFullControlAccess(string _path)
        {
            // オブジェクト継承 + コンテナ継承 を指定
            FileSystemAccessRule newRule = new FileSystemAccessRule(
                "everyone",
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow);


            // Starts from the directory's existing access rules, so the new rule is added to them
            // rather than replacing them.
            DirectorySecurity ds = new DirectorySecurity(_path, AccessControlSections.Access);

            // An allow rule for Everyone with full control. With these inheritance flags and
            // PropagationFlags.None, it applies to the folder itself and is inherited by files and
            // subfolders below it.
            ds.AddAccessRule(newRule);

            DirectoryInfo di = new DirectoryInfo(_path);

            // Writing the ACL requires the right to change the folder's permissions. Without it
            // this throws, and the exception is not caught in this method.
            di.SetAccessControl(ds);
        }


        /// <summary>
        /// 当プログラムのプリンターを通常使用するプリンターに設定する
        /// ※ WMI の SetDefaultPrinter メソッドを使用する。
        /// </summary>
        /// <returns></returns>
        public static bool SetDefaultPrinter()
        {
            try
            {

                // Queries every installed printer through WMI and disposes the searcher and result
                // collection when the loop ends. Only a printer whose Name equals
                // PrDefine.PRINTERDRIVERNAME exactly is changed.
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("Select * from Win32_Printer"))
                using (System.Management.ManagementObjectCollection printerCollection = searcher.Get())
                foreach (ManagementObject item in printerCollection)
                {
                    // インストールされているプリンターの中から自分（用紙削減印刷（Print Expert））を取得
                    if ((string)(item["Name"]) == PrDefine.PRINTERDRIVERNAME)
                    {
                        // 既定のプリンターにする
                        ManagementBaseObject mboRet = item.InvokeMethod("SetDefaultPrinter", null, null);

                        // The WMI result carries returnValue, which is 0 on success. Any other
                        // code is thrown, caught below and logged with the code in parentheses.
                        if ((uint)mboRet["returnValue"] != 0)
                        {
                            throw new Exception("通常使用するプリンターに設定できませんでした。(" + (uint)mboRet["returnValue"] + ")");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are logged as errors instead of thrown, so callers see only the false
                // result.
                EventLog_OutputLogMessage("e 通常使用するプリンター設定中に問題が発生しました。\r\n" + ex.Message);
                return false;
            }

            // true is also returned when no printer with that name is installed, because the loop
            // then does nothing.
            return true;
        }

        /// <summary>
        /// Print Expert イベントログ出力メソッド
        /// </summary>
        /// <param name="_strMsg">ログ出力文字列。先頭に属性を記載すると、属性別のログ出力を行う。</param>
        public static void EventLog_OutputLogMessage(string _strMsg)
        {
            try
            {
                // Passing null as the params array reaches the other overload with _list null. The
                // message is then not run through string.Format, so any braces in it stay literal.
                EventLog_OutputLogMessage(_strMsg, null);
            }
            catch { }
        }

        /// <summary>
        /// Print Expert イベントログ出力メソッド
        /// </summary>
        /// <param name="_strMsg">ログ出力文字列。先頭に属性を記載すると、属性別のログ出力を行う。</param>
        /// <param name="_list">ログ出力文字列に出力したい値を指定する。</param>
        public static void EventLog_OutputLogMessage(string _strMsg, params object[] _list)
        {
            // The outer try swallows everything, so logging never throws to the caller, even when
            // registering the source fails for lack of rights.
            try
            {
                // 登録されているイベント元を取得する
                if (!EventLog.SourceExists(LOG_SOURCE_NAME))
                {
                    // 未登録の場合イベント登録を行う
                    EventLog_CreateLogSource();
                }

                // The level letter. A blank level sends the message down the re-dispatch branch at
                // the end.
                System.Char strlog = ' ';
                string msg = "";

                try
                {
                    // The level is the first character and the text is everything after the first
                    // space: "w Disk full" gives level 'w' and "Disk full". An empty or null
                    // string throws here and goes to the catch.
                    strlog = _strMsg[0];
                    msg = _strMsg.Substring(_strMsg.IndexOf(' ') + 1);
                    // Without a space, IndexOf gives -1 and Substring(0) keeps the whole text. The
                    // level is then cleared, so a message such as "Done" is logged as an error
                    // through the re-dispatch below.
                    if (_strMsg.IndexOf(' ') == -1)
                    {
                        strlog = ' ';
                    }

                    if (_list != null)
                    {
                        // With arguments, placeholders are filled: "i Page {0}" with 3 gives "Page
                        // 3". A bad placeholder throws and is handled by the catch.
                        msg = string.Format(msg, _list);
                    }
                }
                catch
                {
                    // Any parsing or formatting error clears the level, which routes the message
                    // to the error re-dispatch below.
                    strlog = ' ';
                    msg = "ログ出力文字列のフォーマットにエラーがあります。\r\n";
                    if (_strMsg == null)
                    {
                        msg += "null が指定されました。";
                    }
                    else
                    {
                        msg += _strMsg;
                    }
                }

                try
                {
                    // 取得したイベント元を設定し、メッセージを表示する
                    EventLog logger = new EventLog();
                    logger.Source = LOG_SOURCE_NAME;
                    if (strlog == 'i')
                    {
                        // 通常
                        logger.WriteEntry(msg, EventLogEntryType.Information);
                    }
                    else if (strlog == 'w')
                    {
                        // 注意
                        logger.WriteEntry(msg, EventLogEntryType.Warning);
                    }
                    else if (strlog == 'e')
                    {
                        // エラー
                        logger.WriteEntry(msg, EventLogEntryType.Error);
                    }
                    else if (strlog == 'd')
                    {
                        // デバッグ
                        if (new PrAgentSettings().DebugTraceFlag)
                        {
                            // Debug entries are written as warnings, and only when DebugTraceFlag
                            // is 1. A new PrAgentSettings reads AgentSetting.ini for each debug
                            // message, and if that read fails the catch swallows it and the entry
                            // is dropped.
                            logger.WriteEntry(msg, EventLogEntryType.Warning);
                        }
                    }
                    else
                    {
                        // Any other level, including blank, is logged again with the "e " prefix
                        // and the original text, without the arguments. That call has a valid
                        // level, so the recursion goes one level deep. For example, "x test"
                        // becomes an Error entry reading "x test".
                        EventLog_OutputLogMessage("e " + _strMsg);
                    }
                    logger.Dispose();
                }
                catch
                { }
            }
            catch
            {
                // 何も出来ない
            }
        }

        /// <summary>
        /// イベントログへのソース登録
        /// </summary>
        public static bool EventLog_CreateLogSource()
        {
            // Stays false until the source exists or has been created. Any failure, such as
            // lacking the rights to register a source, is swallowed and leaves it false.
            bool res = false;
            try
            {
                if (!EventLog.SourceExists(LOG_SOURCE_NAME))
                {
                    // ソースを登録する。
                    EventLog.CreateEventSource(LOG_SOURCE_NAME, LOG_LOGNAME);
                    // The source is registered under the custom log LOG_LOGNAME, and that log is
                    // then opened to set its overflow policy.
                    using (EventLog elog = new EventLog(LOG_LOGNAME))
                    {
                        // The current retention days are passed back unchanged. With
                        // OverwriteAsNeeded, the oldest entries are replaced when the log is full.
                        int oldDays = elog.MinimumRetentionDays;
                        // ログ領域が足りなくなったら古いものから上書きする。
                        elog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, oldDays);
                    }
                }

                // Also true when the source already existed.
                res = true;
            }
            catch
            { }

            return res;
        }

        /// <summary>
        /// イベントログ設定削除
        /// </summary>
        public static bool EventLog_DeleteLogSource()
        {
            // true if at least one of the log or the source was deleted; errors are swallowed.
            bool res = false;

            try
            {
                // Each step runs only if its target still exists, so a second call after a
                // successful one returns false.
                if (EventLog.Exists(LOG_LOGNAME))
                {
                    // ログを削除する
                    EventLog.Delete(LOG_LOGNAME);
                    res = true;
                }

                if (EventLog.SourceExists(LOG_SOURCE_NAME))
                {
                    // イベントソースを削除する
                    EventLog.DeleteEventSource(LOG_SOURCE_NAME);
                    res = true;
                }
            }
            catch
            { }

            return res;
        }

        /// <summary>
        /// 指定されたプリンターの属性を取得する
        /// </summary>
        /// <param name="_printer">情報を取得したいプリンターの名称</param>
        /// <returns>プリンターの属性情報</returns>
        public static PrPrinterAbility GetPrinterAbility(string _printer)
        {
            PrPrinterAbility ret;
            try
            {
                // Setting PrinterName makes PrinterSettings answer for that printer. Each
                // capability is read in its own try, so one failing query gives false for that
                // capability without affecting the other.
                ret = new PrPrinterAbility();
                using (PrintDocument pd = new PrintDocument())
                {
                    pd.PrinterSettings.PrinterName = _printer;
                    // カラー印刷が可能かどうか
                    try
                    {
                        ret.CanColorPrint = pd.PrinterSettings.SupportsColor;
                    }
                    catch
                    {
                        ret.CanColorPrint = false;
                    }
                    // 両面印刷が可能かどうか
                    try
                    {
                        ret.CanDuplexPrint = pd.PrinterSettings.CanDuplex;
                    }
                    catch
                    {
                        ret.CanDuplexPrint = false;
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                string errorMsg = "指定されたプリンター（" + _printer + "）の属性を取得できません。\r\n" + ex.Message;
                EventLog_OutputLogMessage("e " + errorMsg);
                // The error is logged and then thrown again with the same text, so callers still
                // have to catch it.
                throw new System.Exception(errorMsg);
            }
        }

        /// <summary>
        /// 呼び出し履歴を出力する
        /// </summary>
        public static void OutputDebugStackTrace()
        {
            // The dummy char only gives the private overload a distinct signature. Both public
            // overloads forward here, so the stack depth to the real caller is the same from
            // either one.
            OutputDebugStackTrace("", '\0');
        }

        /// <summary>
        /// 呼び出し履歴を出力する
        /// </summary>
        public static void OutputDebugStackTrace(string _strMsg)
        {
            OutputDebugStackTrace(_strMsg, '\0');
        }

        /// <summary>
        /// 呼び出し履歴を出力する
        /// </summary>
        private static void OutputDebugStackTrace(string _strMsg, char _chrDummy)
        {
            try
            {
                // Frame 0 is this method and frame 1 is the public overload, so frame 2 is the
                // method that asked for the trace.
                StackFrame caller = new StackFrame(2);
                System.Reflection.MethodBase method = caller.GetMethod();
                String param = "(";
                foreach (System.Reflection.ParameterInfo pi in method.GetParameters())
                {
                    // Builds the parameter list: for Foo(int a, string b) the text is "(Int32 a,
                    // String b, )", and the Replace below drops the trailing separator. A method
                    // with no parameters keeps "()".
                    param += pi.ParameterType.Name + " " + pi.Name + ", ";
                }
                param += ")";
                PrOutEventLog logManager = new PrOutEventLog();
                // The "d " prefix makes PrOutEventLog write this only when debug tracing is on. A
                // line reads like "Foo(Int32 a)(PID:1234) : text".
                logManager.OutLog("d " + method.Name + param.Replace(", )", ")") + "(PID:" + Process.GetCurrentProcess().Id + ") : " + _strMsg);
            }
            catch (System.Exception ex)
            {
                // A failure is logged as an error instead of reaching the caller, including one
                // from the PrOutEventLog constructor when AgentSetting.ini cannot be read.
                EventLog_OutputLogMessage("e 呼び出し履歴のログ出力に失敗しました。\r\n" + ex.Message);
            }
        }

        #region Private Method

        /// <summary>
        /// 現在設定の状態でスプール予定のページ数を取得する
        /// </summary>
        private static int mf_GetPageCount(PrPrintControlData _data)
        {
            int res = 0;

            // Only files flagged isPrint count toward the pages to spool.
            foreach (PrPrintControlEmfFile file in _data.EmfFiles)
            {
                if (file.isPrint)
                {
                    res++;
                }
            }

            // Divides by LayoutCount and rounds up: 7 pages at 2 per sheet gives 4. A LayoutCount
            // of 0 makes this division throw.
            int quotient = res / _data.LayoutCount;
            if ((res % _data.LayoutCount) != 0)
            {
                res = quotient + 1;
            }
            else
            {
                res = quotient;
            }

            return res;
        }
        /// <summary>
        /// 現在設定の状態でスプール予定の印刷枚数を取得する
        /// </summary>
        private static int mf_GetPaperCount(PrPrintControlData _data)
        {
            int res = mf_GetPageCount(_data);

            // An empty job returns 0 before any of the divisions below.
            if (res == 0)
            {
                return res;
            }

            int quotient = res / _data.LayoutCount;
            if ((res % _data.LayoutCount) != 0)
            {
                res = quotient + 1;
            }
            else
            {
                res = quotient;
            }

            if (_data.DuplexFlag)
            {
                // With duplex, two sides share one sheet, so the count is halved and rounded up: 5
                // gives 3.
                quotient = res / 2;
                if ((res % 2) != 0)
                {
                    res = quotient + 1;
                }
                else
                {
                    res = quotient;
                }
            }

            return res;
        }

        /// <summary>
        /// ドメイン名の取得
        /// </summary>
        /// <returns></returns>
        private static string mf_GetUserDomainName()
        {
            // PCが参加しているドメイン名を取得
            if (Environment.UserDomainName.ToLower() != Environment.MachineName.ToLower())
            {
                // A user domain that differs from the computer name, compared case-insensitively,
                // indicates a domain account, and that domain is returned directly.
                return Environment.UserDomainName;
            }

            // For a local account, WMI's Win32_ComputerSystem is asked instead, and the Domain
            // value of the first object returned is used.
            try
            {
                // 以下のコードを使用してドメインの所属を調べる
                // 参加しているドメイン名を取得
                using (ManagementObjectSearcher s
                    = new ManagementObjectSearcher("SELECT PartOfDomain, Domain FROM Win32_ComputerSystem"))
                using (ManagementObjectCollection collection = s.Get())
                foreach (ManagementObject obj in collection)
                {
                    return (string)obj["Domain"];
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged as a warning and the fixed name WorkGroup is used, which is
                // also the result when the query returns no object.
                EventLog_OutputLogMessage("w ワークグループ名の取得に失敗しました。\r\n[WorkGroup] という名称で処理を継続します。\r\n\r\n" + ex.Message);
            }

            // 取得できなかった場合は WorkGroup を返す
            return "WorkGroup";
        }

        #endregion

        #endregion
    }
}
