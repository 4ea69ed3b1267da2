/*
 * Builds the program's folder and file paths under the machine-wide common application data
 * folder. Per-user subfolders are keyed by the last segment of a folder path that the shell
 * reports. Each property recomputes its path on every read: nothing is cached and no folder is
 * created. The common, user and template variants of the header/footer, watermark and seal folders
 * all derive from BaseFolder or UserFolder through Path.Combine.
 */
using System;
using System.Text;
using System.IO;

using Intercom.SuperPrint;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 設定フォルダ名を取得するクラス
    /// </summary>
    public class PrPath
    {
        /// <summary>共通フォルダ:[C_PrintExp]</summary>
        public static string BaseFolder
        {
            get
            {
                // The literal begins with a backslash and has none at the end, so the result has
                // no trailing separator; the other paths build on it with Path.Combine.
                return System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MelvoFen\\PrintExpert";
            }
        }

        /// <summary>
        /// Windowsユーザー名称を取得する
        /// </summary>
        public static string UserAccountNameForPath
        {
            get
            {
                char[] chSeps = new char[] { '\\' };
                // 260 characters is the output buffer size the shell API expects for a path.
                StringBuilder buf = new StringBuilder(260);

                // The bool result is ignored. On failure buf stays empty, Split returns one empty
                // element, and the property yields an empty string.
                PrAPI.SHGetSpecialFolderPath(IntPtr.Zero, buf, 0x28, false);
                string[] strSplits = buf.ToString().Split(chSeps);
                // Takes the last backslash-separated segment, so "C:\Users\name" gives "name"; a
                // path ending in a backslash would give an empty string.
                return strSplits[strSplits.Length - 1];
            }
        }

        /// <summary>個人別フォルダ:[C_PrintExp]/Users/{UserAccountName}]</summary>
        public static string UserFolder
        {
            get
            {
                // If the account name is empty, this yields BaseFolder\Users\, and each per-user
                // folder then sits directly under Users.
                return Path.Combine(BaseFolder, @"Users\" + UserAccountNameForPath);
            }
        }

        
        /// <summary>共通フォルダ:ヘッダー、フッター格納フォルダ[C_PrintExp]/HeaderFooters]</summary>
        public static string HeaderFooterFolder_common
        {
            get
            {
                return Path.Combine(BaseFolder, @"HeaderFooters");
            }
        }
        
        /// <summary>個人別フォルダ:ヘッダー、フッター格納フォルダ[[C_PrintExp]/Users/{UserAccountName}]/HeaderFooters]</summary>
        public static string HeaderFooterFolder_user
        {
            get
            {
                return Path.Combine(UserFolder, "HeaderFooters");
            }
        }
        
        /// <summary>共通フォルダ:テンプレート格納用ヘッダー、フッター格納フォルダ[[C_PrintExp]/HeaderFooters/Template]</summary>
        public static string HeaderFooterFolder_template
        {
            get
            {
                // Templates live under the shared folder, not a user folder, so every user
                // resolves the same template path.
                return Path.Combine(HeaderFooterFolder_common, "Template");
            }
        }
        

        /// <summary>共通フォルダ:透かし格納フォルダ[[C_PrintExp]/Watermarks]</summary>
        public static string WatermarkFolder_common
        {
            get
            {
                return Path.Combine(BaseFolder, @"Watermarks");
            }
        }

        /// <summary>個人別フォルダ:[透かし格納フォルダ[C_PrintExp/Users/{UserAccountName}]/Watermarks]</summary>
        public static string WatermarkFolder_user
        {
            get
            {
                return Path.Combine(UserFolder, "Watermarks");
            }
        }

        /// <summary>共通フォルダ:テンプレート格納用透かし格納フォルダ[[C_PrintExp]/Watermarks/Template]</summary>
        public static string WatermarkFolder_template
        {
            get
            {
                return Path.Combine(WatermarkFolder_common, "Template");
            }
        }


        /// <summary>共通フォルダ:社印格納フォルダ[[C_PrintExp]/Seals]</summary>
        public static string SealFolder_common
        {
            get
            {
                return Path.Combine(BaseFolder, "Seals");
            }
        }
        /// <summary>個人別フォルダ:格納フォルダ[[C_PrintExp]/Users/{UserAccountName}]/Seals]</summary>
        public static string SealFolder_user
        {
            get
            {
                return Path.Combine(UserFolder, "Seals");
            }
        }
        /// <summary>共通フォルダ:テンプレート格納用格納フォルダ[[C_PrintExp]/Seals/Template]</summary>
        public static string SealFolder_template
        {
            get
            {
                return Path.Combine(SealFolder_common, "Template");
            }
        }

        /// <summary>ドライバ設定のコスト設定ファイル:[C_PrintExp/Cost.settings]</summary>
        public static string CostSettingPath
        {
            get
            {
                // This is a file path rather than a folder, kept at the top of BaseFolder beside
                // the shared subfolders.
                return Path.Combine(BaseFolder, "Cost.settings");
            }
        }

        /// <summary>テンポラリファイル作成フォルダ:[C_PrintExp]]/temporary]</summary>
        public static string TemporaryFolder
        {
            get
            {
                return Path.Combine(BaseFolder, "Temporary");
            }
        }

        /// <summary>共通フォルダ:透かし格納フォルダ[[C_PrintExp]/Watermarks]/Images]</summary>
        public static string ExportWatermarkImageFolder_common
        {
            get
            {
                // Nested under the shared watermark folder, so this path moves whenever
                // WatermarkFolder_common changes.
                return Path.Combine(WatermarkFolder_common, "Images");
            }
        }
    }
}
