/*
 * Program-wide constants and an event-log record type. They cover the product name and
 * message-title prefix, two printer driver names, and integer codes for forced colour, duplex and
 * layout modes. In each forced-mode group, zero means no forcing and positive values select a
 * mode. The negated value selects the same mode under the matching _FIX name.
 */
using System;
using System.Xml.Serialization; // for PrUserSettings

namespace Intercom.SuperPrint {
    /// <summary>
    /// 定義項目クラス
    /// </summary>
    public class PrDefine {
        public const string PRODUCT_NAME = "Print Expert";	//製品名
        /// <summary>
        /// MESSAGETITLE is the product name followed by " - ", built at compile time from the same
        /// literal.
        /// </summary>
        public const string MESSAGETITLE = "Print Expert" + " - ";

        public const string PRINTERDRIVERNAME = "用紙削減印刷（Print Expert）";
        public const string ISPRINTERDRIVERNAME = "らくちん削減印刷（InkSaver）";

        /// <summary>
        /// 強制的なモノクロモードを取得（ドライバの全ユーザー設定値を使用）
        /// </summary>
        public const int FORCE_MONOCHROMEMODE_NONE = 0;
        /// <summary>
        /// Colour codes pair up by sign: COLOR is 1 and COLOR_FIX is -1, MONOCHROME is 2 and
        /// MONOCHROME_FIX is -2.
        /// </summary>
        public const int FORCE_MONOCHROMEMODE_COLOR = 1;
        public const int FORCE_MONOCHROMEMODE_MONOCHROME = 2;
        public const int FORCE_MONOCHROMEMODE_COLOR_FIX = -1;
        public const int FORCE_MONOCHROMEMODE_MONOCHROME_FIX = -2;

        /// <summary>
        /// 強制的な両面印刷モードを取得（ドライバの全ユーザー設定値を使用）
        /// </summary>
        public const int FORCE_DUPLEXMODE_NONE = 0;
        public const int FORCE_DUPLEXMODE_OFF = 1;
        public const int FORCE_DUPLEXMODE_ON = 2;
        public const int FORCE_DUPLEXMODE_OFF_FIX = -1;
        public const int FORCE_DUPLEXMODE_ON_FIX = -2;

        /// <summary>
        /// 強制的なレイアウトモードを取得（ドライバの全ユーザー設定値を使用）
        /// </summary>
        public const int FORCE_LAYOUTMODE_NONE = 0;
        /// <summary>
        /// Layout codes 1 to 5 each have a _FIX counterpart equal to their negation, from 1UP_FIX
        /// at -1 to BOOKLET_FIX at -5.
        /// </summary>
        public const int FORCE_LAYOUTMODE_1UP = 1;
        public const int FORCE_LAYOUTMODE_2UP = 2;
        public const int FORCE_LAYOUTMODE_4UPH = 3;
        public const int FORCE_LAYOUTMODE_4UPV = 4;
        public const int FORCE_LAYOUTMODE_BOOKLET = 5;
        public const int FORCE_LAYOUTMODE_1UP_FIX = -1;
        public const int FORCE_LAYOUTMODE_2UP_FIX = -2;
        public const int FORCE_LAYOUTMODE_4UPH_FIX = -3;
        public const int FORCE_LAYOUTMODE_4UPV_FIX = -4;
        public const int FORCE_LAYOUTMODE_BOOKLET_FIX = -5;

        /// <summary>
        /// イベントログのデータを扱う構造体
        /// </summary>
        [Serializable]
        public struct PrEventLogEntryStruct {
            /// <summary>
            /// Serializable copy of an event log entry's fields plus IndexNo. Being a struct,
            /// assigning it copies the value fields, while the Data and ReplacementStrings arrays
            /// stay shared between copies.
            /// </summary>
            public int IndexNo;
            public string Category;
            public short CategoryNumber;
            public Byte[] Data;
            public System.Diagnostics.EventLogEntryType EntryType;
            public int Index;
            public long InstanceId;
            public string MachineName;
            public string Message;
            public string[] ReplacementStrings;
            public string Source;
            public DateTime TimeGenerated;
            public DateTime TimeWritten;
            public string UserName;
        }
    }
}
