/*
 * Static helpers for the program's registration state. They read typed registry values that fall
 * back to a default, build a dotted OS description from Win32 calls, count down a trial period
 * stored in Settings.PerMachine, and check the registration online. GetRegisteredStatus builds a
 * parameter dictionary and passes it to ExchangeData. ExchangeData wraps the parameters in XML,
 * encrypts it with EncryptRijndaelString, posts it, decrypts the reply with DecryptRijndaelString
 * and returns the parsed document. Trial mode depends only on the stored user name being empty, so
 * the server reply, ClearRegistrationInfo and the '-' placeholder all decide what IsTrialMode,
 * IsExpired and the day counters report. Several methods swallow exceptions and return their
 * starting value instead.
 */
using System;
using System.Diagnostics;
using System.Net;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Security.Cryptography;
using System.Management;
using System.Runtime.InteropServices;
using System.Xml;
using System.Text;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security;

namespace Intercom.SuperPrint {
    /// <summary>
    /// 登録情報の読み込み、登録情報の確認などを実装したクラスです。
    /// </summary>
    public static class Common {

        #region OpenURL
        /// <summary>
        /// URLを開く
        /// </summary>
        public static void OpenURL(string inURL) {
            // Process.Start with a URL string hands it to the shell to open; any failure, such as
            // no registered handler, is discarded and the caller gets no signal.
            IgnoreError(() => Process.Start(inURL));
        }
        #endregion

        #region IgnoreError
        /// <summary>
        /// エラーを無視して処理を行います。
        /// </summary>
        /// <param name="t">処理</param>
        public static void IgnoreError(Action t) {
            // Catches every Exception-derived error from the delegate; the Read*Def helpers rely
            // on this so that a failed cast or parse leaves their preset default in rc.
            try {
                t();
            } catch (Exception) {
            }
        }
        #endregion

        #region ReadIntDef
        /// <summary>
        /// 指定のレジストリキーから int 型の値を読み取ります。
        /// もし、指定のレジストリキーに値が存在しない場合、指定された既定値を返します。
        /// </summary>
        public static int ReadIntDef(RegistryKey key, string name, int def) {
            // rc starts at the default, so a null key, a missing value or a value of another
            // registry type (a string or QWORD makes the int unbox throw) all return def.
            int rc = def;
            IgnoreError(() => {
                object value = key.GetValue(name, def);
                rc = (int)value;
            });
            return rc;
        }
        #endregion

        #region ReadBoolDef
        /// <summary>
        /// 指定のレジストリキーから Boolean 型の値を読み取ります。
        /// もし、指定のレジストリキーに値が存在しない場合、指定された既定値を返します。
        /// </summary>
        public static bool ReadBoolDef(RegistryKey key, string name, bool def) {
            bool rc = def;
            IgnoreError(() => {
                // A missing value yields def encoded as 1 or 0, so the same non-zero test gives
                // back def; any stored DWORD other than zero reads as true.
                object value = key.GetValue(name, (object)(def ? 1 : 0));
                rc = (int)value != 0;
            });
            return rc;
        }
        #endregion

        #region ReadStringDef
        /// <summary>
        /// 指定のレジストリキーから文字列の値を読み取ります。
        /// もし、指定のレジストリキーに値が存在しない場合、指定された既定値を返します。
        /// </summary>
        public static string ReadStringDef(RegistryKey key, string name, string def) {
            string rc = def;
            IgnoreError(() => {
                object value = key.GetValue(name, (object)def);
                // A stored non-string value, such as a DWORD or a multi-string array, makes this
                // cast throw and def is returned.
                rc = (string)value;
            });
            return rc;
        }
        #endregion

        #region ReadDateTimeDef
        /// <summary>
        /// 指定のレジストリキーから日時の値を読み取ります。
        /// もし、指定のレジストリキーに値が存在しない場合、指定された既定値を返します。
        /// </summary>
        public static DateTime ReadDateTimeDef(RegistryKey key, string name, DateTime def) {
            DateTime rc = def;
            IgnoreError(() => {
                // The value is turned into text and parsed with the current culture. When the name
                // is absent, def itself makes that round trip, so fractions of a second in def are
                // dropped. A null value or unparsable text leaves def.
                object value = key.GetValue(name, (object)def);
                rc = DateTime.Parse(value.ToString());
            });
            return rc;
        }
        #endregion

        #region OS情報を取得する
        /// <summary>
        /// OSの情報を、ドットでつないだ文字列で得ます。
        /// </summary>
        /// <returns></returns>
        public static string GetOSInfo() {
            //OSのバージョンを取得
            Native.OSVERSIONINFO osv;
            osv = new Native.OSVERSIONINFO();
            // The size must be set before the call; because the struct below carries the extended
            // fields, this size also lets GetVersionEx fill the service-pack and product-type
            // members. The return value is not checked, so on failure the fields stay zero.
            osv.dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(Native.OSVERSIONINFO));
            Native.GetVersionEx(ref osv);
            //OSの bit 数を取得
            Native.SYSTEM_INFO si;
            si = new Native.SYSTEM_INFO();
            // GetNativeSystemInfo exists from version 5.1 onward and reports the real architecture
            // even to a 32-bit process under WOW64; older systems use GetSystemInfo instead.
            if (Environment.OSVersion.Version.Major > 5 ||
                (Environment.OSVersion.Version.Major == 5 &&
                Environment.OSVersion.Version.Minor >= 1)) {
                Native.GetNativeSystemInfo(ref si);
            } else {
                Native.GetSystemInfo(ref si);
            }

            //バージョンをドットでつないで表示
            string res = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}",
                    osv.dwMajorVersion,
                    osv.dwMinorVersion,
                    osv.dwBuildNumber,
                    osv.wServicePackMajor,
                    osv.wServicePackMinor,
                    osv.wProductType,
                    si.wProcessorArchitecture
                    );

            return res;
        }
        #endregion

        #region そのほか

        #region ユーザー名を取得
        /// <summary>
        /// 登録ユーザー名を取得する
        /// </summary>
        public static string GetRegisterUserName() {
            string userName;

            // The registered name is read straight from the per-machine settings; an empty or null
            // result is what IsTrialMode treats as the trial state.
            userName = Settings.PerMachine.UserName;

            return userName;
        }
        #endregion

        #region 使用状況を返す
        /// <summary>
        /// 使用状況を返す
        /// </summary>
        public static string GetRegistrationDesc() {
            string strStatus = "ユーザーID：";

            // Only the label changes here: registered users get the user-ID caption and trial
            // users get the trial caption, and no ID value is appended.
            if (IsTrialMode()) {
                strStatus = "体験版";
            }

            return strStatus;
        }
        #endregion

        #region 期限切れまでの日数あるいは登録キーを返す
        /// <summary>
        /// 期限切れまでの日数あるいは登録キーを返す
        /// </summary>
        public static string GetExpiryCountOrRegKey() {
            // Registered users see their registration number. In trial mode it is replaced by a
            // remaining-days text, or by the expired text once GetRemainDays returns zero or less.
            string strStatus = Settings.PerMachine.RegistrationNo;

            if (IsTrialMode()) {
                strStatus = string.Format("残り{0}日", 15);

                // GetRemainDays may write a fresh start time into PrevID when none is stored, so
                // this getter has a side effect on first use.
                int remainDays = GetRemainDays();
                if (remainDays <= 0) {
                    strStatus = "期限切れ";
                } else {
                    strStatus = string.Format("残り{0}日", remainDays);
                }
            }

            return strStatus;
        }
        #endregion

        #region 使用状況のクリア
        /// <summary>
        /// 使用状況のクリア
        /// </summary>
        /// <returns></returns>
        public static bool ClearRegistrationInfo() {

            // Clearing the user name returns the machine to trial mode. Clearing PrevID makes the
            // next GetRemainDays call restart the trial period from the current time. The method
            // always reports true.
            Settings.PerMachine.UserName = "";
            Settings.PerMachine.PrevID = "";

            bool rc = true;
            SetupSavingStatus();
            return rc;
        }
        #endregion

        #region 保存状態の設定
        /// <summary>
        /// 保存状態を設定します。（現在は何も行いません）
        /// </summary>
        public static void SetupSavingStatus() {
        }
        #endregion

        #region 体験版かどうか、期限切れかどうか

        /// <summary>
        /// Trial mode means no registered user name. The '-' written by GetRegisteredStatus is
        /// non-empty, so once written it ends trial mode.
        /// </summary>
        public static bool IsTrialMode() {
            return
                string.IsNullOrEmpty(GetRegisterUserName());
        }

        /// <summary>
        /// Shares GetRemainDays, so this may also initialize PrevID, and the number shown can be
        /// zero or negative once the period has passed.
        /// </summary>
        public static string GetRemainDayStr() {
            return string.Format("体験版の有効期間はあと{0}日です", GetRemainDays());
        }

        /// <summary>
        /// Remaining trial days come from a start time kept in PrevID as a FILETIME tick count. The
        /// elapsed days since that time are subtracted from cLimitDays and the result is rounded
        /// up.
        /// </summary>
        private static int GetRemainDays() {
            int days = 0;
            DateTime lastAccessTime = DateTime.MinValue;
            long tickPrevID = 0;
            string strPrevID = Settings.PerMachine.PrevID;
            bool reset = false;
            // With no stored start time, the trial starts now and the tick count is saved so later
            // calls count from this moment.
            if (string.IsNullOrEmpty(strPrevID)) {
                reset = true;
            } else {
                if (long.TryParse(Settings.PerMachine.PrevID, out tickPrevID)) {
                    lastAccessTime = DateTime.FromFileTimeUtc(tickPrevID);
                    // A stored start time later than the current clock is treated like a missing
                    // one and restarted from now.
                    reset = lastAccessTime > DateTime.Now;
                } else {
                    // Text that does not parse as a number counts as a start 30 days ago; it is
                    // not saved, and it already lies past the 15-day limit.
                    lastAccessTime = DateTime.Now.AddDays(-30);
                }
            }

            if (reset) {
                lastAccessTime = DateTime.Now;
                tickPrevID = lastAccessTime.ToFileTimeUtc();
                Settings.PerMachine.PrevID = tickPrevID.ToString();
            }

            TimeSpan elapsed = DateTime.Now - lastAccessTime;
            int limit = cLimitDays;
            // Example: a start 3.2 days ago gives ceiling(15 - 3.2) = 12; a start 20 days ago
            // gives ceiling(-5) = -5.
            days = (int)Math.Ceiling(limit - elapsed.TotalDays);
            return days;
        }
        private static DateTime mLastExpiredTime = DateTime.MinValue;
        /// <summary>
        /// Holds the latest IsExpired result; it starts true and is overwritten on each call.
        /// </summary>
        private static bool mLastExpired = true;
        public static bool IsExpired() {
            // Only a trial user with zero or fewer days left is expired; a registered user is
            // never expired, whatever PrevID holds.
            mLastExpired = IsTrialMode() && !(GetRemainDays() > 0);
            return mLastExpired;
        }

        /// <summary>
        /// Length of the trial period in days, the base from which GetRemainDays subtracts the
        /// elapsed time.
        /// </summary>
        private const int cLimitDays = 15;

        #endregion

        #region 登録情報の確認メソッド
        /// <summary>
        /// 登録情報の確認メソッド
        /// </summary>
        /// <param name="messageFromServer">
        /// サーバーから表示してほしいメッセージがあった場合、その文字列が返されます
        /// </param>
        public static string GetRegisteredStatus(out string messageFromServer) {
            // When the request or parsing throws, the catch below keeps these values, so the
            // caller receives OK with an empty message.
            messageFromServer = "";
            string rc = "OK";
            try {
                var url = "http://license-check.example/pe1/sncheck/sncheck.php";
                var prm = new Dictionary<string, string>();
                // The current tick count is sent as ticket; ExchangeData prepends the same value
                // to the IV on its first attempt at decrypting the reply.
                prm["ticket"] = DateTime.Now.Ticks.ToString();
                prm["uid"] = Settings.PerMachine.UserName;
                prm["sid"] = Settings.PerMachine.RegistrationNo;
                // eid carries the stored trial start time from PrevID, and oid the dotted string
                // from GetOSInfo.
                prm["eid"] = Settings.PerMachine.PrevID;
                prm["oid"] = GetOSInfo();
                prm["pn"] = PrDefine.PRODUCT_NAME;
                prm["pid"] = string.Format("{0}.{1}.{2}.{3}",
                    "1",
                    "0",
                    "2",
                    "0000"
                    );
                // An empty XmlDocument comes back when the exchange fails, so every
                // SelectSingleNode below returns null and the defaults hold.
                var xml = ExchangeData(url, prm);

                string result = "";
                var tResult = xml.SelectSingleNode("//result");
                if (tResult != null)
                    result = tResult.InnerText;

                var tUser = xml.SelectSingleNode("//user");
                if (tUser != null) {
                    string user = tUser.InnerText;
                    // A user element overwrites the stored registered name, which can move the
                    // machine into or out of trial mode; an empty element makes it a trial again.
                    Settings.PerMachine.UserName = user;
                }

                var tMsg = xml.SelectSingleNode("//msg");
                if (tMsg != null) {
                    messageFromServer = tMsg.InnerText;
                }

                // Only the three recognised codes pass through; any other text, including a
                // missing result, maps to OK.
                if (result != "OK") {
                    if (result == "reject") {
                        rc = "reject";
                    } else if (result == "nouser") {
                        rc = "nouser";
                    } else if (result == "warning") {
                        rc = "warning";
                    } else {
                        rc = "OK";
                    }
                }

                // When the server accepts but no user name is stored, '-' is written, so
                // IsTrialMode returns false from then on.
                if (rc == "OK" && IsTrialMode()) {
                    Settings.PerMachine.UserName = "-";
                }
            } catch {
            }
            return rc;
        }
        #endregion

        #region XMLで情報やりとり
        /// <summary>
        /// XMLで情報やりとり
        /// </summary>
        /// <param name="inURL">送る先のURL</param>
        /// <param name="inDic">値</param>
        /// <returns></returns>
        private static XmlDocument ExchangeData(string inURL, Dictionary<string, string> inDic) {
            // Any failure returns this empty document instead of throwing, and callers see it as a
            // reply with no nodes.
            XmlDocument rc = new XmlDocument();

            try {
                using (var web = new WebClient()) {
                    //<root><ticket /><uid /><sid /><oid /><pn /><pid /><eid /></root>
                    var xml = new XmlDocument();
                    xml.LoadXml("<root/>");
                    string ticket = "";
                    foreach (var kv in inDic) {
                        // Each dictionary entry becomes a child element of root with its value as
                        // text; a key that is not a valid XML name makes CreateElement throw, and
                        // the exchange returns empty.
                        xml.DocumentElement.AppendChild(xml.CreateElement(kv.Key)).InnerText = kv.Value;
                        if (kv.Key == "ticket") {
                            ticket = kv.Value;
                        }
                    }

                    var nvc = new System.Collections.Specialized.NameValueCollection();
                    // The request XML is encrypted with the base key and IV and sent as the single
                    // form field value1 in a POST.
                    nvc.Add("value1", EncryptRijndaelString(
                        cBaseKey, cBaseIV, xml.OuterXml));
                    var res = web.UploadValues(new Uri(inURL), "POST", nvc);
                    //<result /><msg /><user />
                    var resXML = DecryptRijndaelString(
                            cBaseKey, ticket + cBaseIV, Encoding.UTF8.GetString(res));
                    if (string.IsNullOrEmpty(resXML)) {
                        resXML = DecryptRijndaelString(
                                cBaseKey, cBaseIV, Encoding.UTF8.GetString(res));
                    }
                    // LoadXml throws on an empty or malformed string, which the catch turns into
                    // the empty document.
                    rc.LoadXml(resXML);
                }
            } catch {
            }

            return rc;
        }
        #endregion

        #region 暗号化処理
        /// <summary>
        /// 暗号化キー等をweb上から取得するためのBaseキー
        /// </summary>
        private const string cBaseKey = "<BASE_KEY>";
        /// <summary>
        /// 暗号化キー等をweb上から取得するためのBase初期ベクトル
        /// </summary>
        private const string cBaseIV = "<BASE_IV>";

        /// <summary>
        /// Rijndaelの鍵とIVをキーから生成
        /// </summary>
        private static byte[] MakeRijndaelKey(string key, int keySize) {
            // Repeats or truncates the UTF-8 bytes of the string to exactly keySize bytes. For
            // example, ABC with keySize 8 gives ABCABCAB, and 40 bytes with keySize 32 keep the
            // first 32. An empty string makes mk zero and the modulo throws DivideByZeroException.
            var buf = Encoding.UTF8.GetBytes(key);
            var rc = new byte[keySize];
            int mk = Math.Min(buf.Length, keySize);
            int rcl = rc.Length;
            for (int i = 0, e = Math.Max(mk, rcl); i < e; i++) {
                rc[i % rcl] = buf[i % mk];
            }
            return rc;
        }

        /// <summary>
        /// Rijndael の暗号モジュールを作成します。
        /// ブロック長 256 ビットで
        /// CipherMode.ECBで
        /// PaddingでZeroパディング
        /// </summary>
        /// <param name="inKey">暗号化（または複合化）に使用する鍵</param>
        /// <param name="inVector">初期化ベクトル</param>
        /// <returns></returns>
        private static SymmetricAlgorithm GetCryptModule(string inKey, string inVector) {
            var result = new RijndaelManaged();
            // BlockSize must be set before IV.Length is read below, because the IV length follows
            // the block size; here it gives a 32-byte IV, and the default 256-bit key gives a
            // 32-byte key.
            result.BlockSize = 256;
            result.Mode = CipherMode.ECB;
            result.Key = MakeRijndaelKey(inKey, result.Key.Length);
            result.IV = MakeRijndaelKey(inVector, result.IV.Length);
            // Zero padding fills the last block with zero bytes, which DecryptRijndaelString
            // strips again. That stripping is unambiguous only because the encrypted text is
            // Base64, which contains no zero bytes.
            result.Padding = PaddingMode.Zeros;
            return result;
        }
        /// <summary>
        /// UTF8のstringを入力できる暗号化処理メソッド
        /// （文字コードが異なると扱いが異なるため、文字コードの正規化も行います）
        /// </summary>
        /// <param name="inKey">暗号化キー</param>
        /// <param name="inVector">IV</param>
        /// <param name="inDecrypted">暗号化したい文字列</param>
        /// <returns>暗号化された文字列</returns>
        public static string EncryptRijndaelString(string inKey, string inVector, string inDecrypted) {
            string result = "";
            try {
                // 日本語が化けないようUTF8でByte配列に変換
                var buf = Encoding.UTF8.GetBytes(inDecrypted);

                // Base64 turns the UTF-8 payload into ASCII with no zero bytes, so the zero
                // padding can be removed on decryption without touching real data.
                var bb = Convert.ToBase64String(buf); //余分な文字の配慮

                var obuf = Encoding.UTF8.GetBytes(bb);

                // ここから処理は同じ
                using (var strm = new MemoryStream(obuf)) {
                    using (var ostrm = new MemoryStream()) {
                        var encryptor = GetCryptModule(inKey, inVector);
                        var esrm = new CryptoStream(ostrm, encryptor.CreateEncryptor(), CryptoStreamMode.Write);

                        // Disposing the CryptoStream flushes the final padded block into ostrm, so
                        // ToArray must run after this using block ends.
                        using (esrm) {
                            // Copies the input in chunks of up to 10240 bytes until the memory
                            // stream is exhausted.
                            byte[] _buffer = new byte[10240];
                            while (strm.Position < strm.Length) {
                                int size = strm.Read(_buffer, 0, _buffer.Length);
                                esrm.Write(_buffer, 0, size);
                            }
                        }

                        var obbuf = ostrm.ToArray();

                        result = Convert.ToBase64String(obbuf);
                    }
                }
            } catch {
            }

            return result;
        }

        /// <summary>
        /// 暗号化文字列（Base64のstring）を入力できる複合化処理メソッド
        /// （文字コードが異なると扱いが異なるため、文字コードの正規化も行います）
        /// </summary>
        /// <param name="inKey">複合化キー</param>
        /// <param name="inVector">IV</param>
        /// <param name="inEncryptedBase64">複合化したい文字列</param>
        /// <returns>複合化された文字列</returns>
        public static string DecryptRijndaelString(string inKey, string inVector, string inEncryptedBase64) {
            // Reverses EncryptRijndaelString: Base64 decode, decrypt, drop trailing zero bytes,
            // UTF-8 decode, Base64 decode again, then UTF-8 decode. Invalid Base64, a wrong key or
            // any other failure returns an empty string, which ExchangeData treats as the signal
            // to try its second IV.
            string result = "";
            try {
                //Base64エンコードされた、暗号化された文字列をByte配列に変換
                var bbuf = Convert.FromBase64String(inEncryptedBase64);

                // ここから処理は同じ
                using (var strm = new MemoryStream(bbuf)) {
                    using (var ostrm = new MemoryStream()) {
                        var decryptor = GetCryptModule(inKey, inVector);
                        var esrm = new CryptoStream(strm, decryptor.CreateDecryptor(), CryptoStreamMode.Read);

                        using (esrm) {
                            byte[] _buffer = new byte[10240];
                            // Progress is checked on the underlying ciphertext stream, which the
                            // CryptoStream advances as it reads from it.
                            while (strm.Position < strm.Length) {
                                var size = esrm.Read(_buffer, 0, _buffer.Length);
                                // Trailing zero bytes of each chunk are removed as padding; since
                                // the inner text is Base64, only padding bytes can be zero.
                                while (size > 0) {
                                    if (_buffer[size - 1] == 0) {
                                        size--;
                                    } else
                                        break;
                                }
                                ostrm.Write(_buffer, 0, size);
                            }
                        }

                        var obbuf = ostrm.ToArray();
                        var inEncryptedUTF8 = Encoding.UTF8.GetString(obbuf);
                        // The decrypted text is itself Base64 and decodes to the original UTF-8
                        // bytes.
                        var obbuf2 = Convert.FromBase64String(inEncryptedUTF8);

                        //Byte配列をUTF8でstringに変換
                        result =
                            Encoding.UTF8.GetString(obbuf2);
                    }
                }
            } catch {
            }

            return result;

        }
        #endregion
        #endregion

        /// <summary>
        /// P/Invoke declarations and structure layouts used by GetOSInfo.
        /// </summary>
        private class Native {

            #region GetVersionEx
            [DllImport("kernel32")]
            public static extern bool GetVersionEx(ref OSVERSIONINFO osvi);
            #endregion
            #region GetNativeSystemInfo
            /// <summary>
            /// プロセッサアーキテクチャを判定します。
            /// </summary>
            [DllImport("kernel32.dll")]
            internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);
            [DllImport("kernel32.dll")]
            internal static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);
            #endregion
            #region 構造体／列挙型
            /// <summary>
            /// OSのバージョンを出すのに使う構造体
            /// </summary>
            public struct OSVERSIONINFO {
                public UInt32 dwOSVersionInfoSize;
                public UInt32 dwMajorVersion;
                public UInt32 dwMinorVersion;
                public UInt32 dwBuildNumber;
                public UInt32 dwPlatformId;
                /// <summary>
                /// With the default ANSI character set, the call binds to GetVersionExA, and this
                /// field marshals as 128 single-byte characters, matching that structure's layout.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
                public string szCSDVersion;
                public Int16 wServicePackMajor;
                public Int16 wServicePackMinor;
                public Int16 wSuiteMask;
                public byte wProductType;
                public byte wReserved;
            }
            /// <summary>
            /// http://msdn.microsoft.com/ja-jp/library/ms724958.aspxの通りの構造体
            /// </summary>
            internal struct SYSTEM_INFO {
                /// <summary>
                /// GetOSInfo reads only wProcessorArchitecture; the other fields give the structure
                /// the size the API writes into, and the pointer-sized fields follow the process
                /// bitness.
                /// </summary>
                public ushort wProcessorArchitecture;
                public ushort wReserved;
                public uint dwPageSize;
                public IntPtr lpMinimumApplicationAddress;
                public IntPtr lpMaximumApplicationAddress;
                public UIntPtr dwActiveProcessorMask;
                public uint dwNumberOfProcessors;
                public uint dwProcessorType;
                public uint dwAllocationGranularity;
                public ushort wProcessorLevel;
                public ushort wProcessorRevision;
            }
            #endregion
        }
    }
}
