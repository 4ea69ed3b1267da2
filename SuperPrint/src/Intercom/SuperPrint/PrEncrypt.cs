/*
 * Provides a symmetric string cipher with fixed, built-in key material, plus Win32 interop
 * declarations and product constants. StringEncrypt turns text into UTF-16 bytes, encrypts them
 * with Rijndael, Base64-encodes the result and appends a fixed 8-character suffix. StringDecrypt
 * strips that suffix by length and reverses the steps, so only strings produced by StringEncrypt
 * round-trip. Both methods build the same key and IV from the same constants, so changing either
 * constant makes all earlier ciphertext unreadable. PrAPI exposes kernel32 profile-file functions
 * and a shell32 folder lookup, and VersionStrings holds compile-time names and version parts.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;



namespace Intercom.SuperPrint
{
    #region パーセント表記暗号文字列クラス
    /// <summary>
    /// Every call creates its own cipher and stream objects, so concurrent calls to the static
    /// methods share no mutable state.
    /// </summary>
    public class PrEncrypt
    {
        /// <summary>
        /// Encoded as UTF-16, these 8 characters give 16 bytes, which is the 128-bit block size
        /// Rijndael uses by default, so the string can serve as the IV. The key is this string
        /// written twice: 16 characters, or 32 bytes, matching the 256-bit key size.
        /// </summary>
        private const string STR_CRYPT_INITIAL_VECTOR = "CHANGEME";
        /// <summary>
        /// StringEncrypt appends this after the Base64 text, and StringDecrypt removes exactly this
        /// many trailing characters without checking what they are, so both methods depend on its
        /// length.
        /// </summary>
        private const string STR_CRYPT_DUMMY_CHAR = "Edvh4rO3";

        /// <summary>
        /// RijndaelManaged方式のキーサイズ(256Bit)
        /// </summary>
        private const int INT_CRYPT_RIJNDAEL_KEYSIZE = 256;


        /// <summary>
        /// 暗号化
        /// </summary>
        /// <param name="_strSrc">暗号化対象の文字列</param>
        /// <returns>暗号化された文字列</returns>
        public static string StringEncrypt(string _strSrc)
        {

            // These are declared outside the try so the finally block can close whatever was
            // created before a failure. For example, "abc" becomes 6 UTF-16 bytes, PKCS7 padding
            // fills one 16-byte block, Base64 turns that into 24 characters, and the suffix makes
            // 32. An empty string still gets one full padding block, so it also yields 32
            // characters.
            MemoryStream oMemoryStream = null;
            CryptoStream oCryptStream = null;

            // KeySize is set before Key because setting KeySize discards any key already assigned;
            // assigning Key afterwards keeps the 32-byte key. Mode and padding stay at the
            // provider defaults, CBC with PKCS7. FlushFinalBlock must run before ToArray, or the
            // padded last block would be missing from the output.
            try
            {
                ////変数設定///////////////////////

                //暗号化結果格納用のインスタンスを生成
                oMemoryStream = new MemoryStream();

                //暗号化用オブジェクトを生成
                RijndaelManaged oCrypt = new RijndaelManaged();

                //初期化ベクトルを生成
                oCrypt.IV = Encoding.Unicode.GetBytes(STR_CRYPT_INITIAL_VECTOR);

                //キーサイズを設定
                oCrypt.KeySize = INT_CRYPT_RIJNDAEL_KEYSIZE;

                //キーを生成
                oCrypt.Key = Encoding.Unicode.GetBytes(STR_CRYPT_INITIAL_VECTOR + STR_CRYPT_INITIAL_VECTOR);

                //暗号化オブジェクトの作成
                ICryptoTransform oCryptTransform = oCrypt.CreateEncryptor(oCrypt.Key, oCrypt.IV);

                //変換するデータストリームを格納するためのストリームを作成
                oCryptStream = new CryptoStream(oMemoryStream, oCryptTransform, CryptoStreamMode.Write);

                //エンコード用のインスタンスを生成
                byte[] arrByteTmp = Encoding.Unicode.GetBytes(_strSrc);
                
                //暗号化処理を実施
                oCryptStream.Write(arrByteTmp, 0, arrByteTmp.Length);
                
                //暗号化処理を終了
                oCryptStream.FlushFinalBlock();

                //暗号化結果を取得
                byte[] arrByte = oMemoryStream.ToArray();
                
                //暗号化した文字列を返却
                return System.Convert.ToBase64String(arrByte, 0, arrByte.Length) + STR_CRYPT_DUMMY_CHAR;

            }
            catch (Exception ex)
            {
                // Any failure, such as a null input, reaches the caller, and the finally block
                // still runs.
                throw ex;
            }
            finally
            {
                //各種インスタンスの開放
                if (oCryptStream != null)
                {
                    // Closing the CryptoStream also closes the MemoryStream beneath it. ToArray
                    // has already copied the result out, so closing does not affect the returned
                    // value.
                    oCryptStream.Close();
                }

                // This covers the case where the MemoryStream was created but building the
                // CryptoStream failed; closing an already closed MemoryStream has no effect.
                if (oMemoryStream != null)
                {
                    oMemoryStream.Close();
                }
            }
        }

        /// <summary>
        /// 暗号復号
        /// </summary>
        /// <param name="_strEnced">暗号復号対象の文字列</param>
        /// <returns>復号復号を行った文字列</returns>
        public static string StringDecrypt(string _strEnced)
        {

            // The input must be at least as long as the suffix: a shorter string makes Substring
            // throw ArgumentOutOfRangeException, and null fails before any stream exists. The
            // remaining text must be valid Base64, or FormatException is thrown. Its bytes must
            // also decrypt with the same key, IV and padding, or CryptographicException is thrown.
            // Tracing the 32-character output for "abc": removing 8 characters leaves 24 Base64
            // characters, which are 16 bytes; these decrypt and unpad to 6 bytes, read back as
            // "abc".
            MemoryStream oMemoryStream = null;
            CryptoStream oCryptStream = null;
            StreamReader oStreamReader = null;

            // The cipher setup mirrors StringEncrypt step for step, and any difference in IV, key
            // or setting order would make decryption fail or produce wrong text. Bytes are pulled
            // through the CryptoStream only when ReadToEnd reads, so padding errors surface there.
            try
            {
                //復号させるために暗号化する前にダミー文字を削除する
                oMemoryStream = new MemoryStream(System.Convert.FromBase64String(_strEnced.Substring(0, _strEnced.Length - STR_CRYPT_DUMMY_CHAR.Length)));

                //暗号化用オブジェクトを生成
                RijndaelManaged oCrypt = new RijndaelManaged();

                //初期化ベクトルを生成
                oCrypt.IV = Encoding.Unicode.GetBytes(STR_CRYPT_INITIAL_VECTOR);

                //キーサイズを設定
                oCrypt.KeySize = INT_CRYPT_RIJNDAEL_KEYSIZE;  //256

                //キーを生成
                oCrypt.Key = Encoding.Unicode.GetBytes(STR_CRYPT_INITIAL_VECTOR + STR_CRYPT_INITIAL_VECTOR);

                //暗号復号用のオブジェクト作成
                ICryptoTransform oCryptTransform = oCrypt.CreateDecryptor(oCrypt.Key, oCrypt.IV);

                //暗号復号の変換するデータストリームを格納するためのストリームを作成
                oCryptStream = new CryptoStream(oMemoryStream, oCryptTransform, CryptoStreamMode.Read);

                //暗号復号数た文字列をストリームへ所得
                oStreamReader = new StreamReader(oCryptStream, System.Text.Encoding.Unicode);
                
                //暗号の結果を返却
                return oStreamReader.ReadToEnd();

            }
            catch (Exception ex)
            {
                // Format, padding and argument errors all reach the caller from here, after the
                // finally block closes the streams.
                throw ex;
            }
            finally
            {
                //各種インスタンスの開放
                if (oStreamReader != null)
                {
                    // The streams are closed in reverse order of creation; ReadToEnd has already
                    // produced the full string before this runs.
                    oStreamReader.Close();
                }

                if (oCryptStream != null)
                {
                    oCryptStream.Close();
                }

                if (oMemoryStream != null)
                {
                    oMemoryStream.Close();
                }
            }
        }
    }
    #endregion



    #region 外部DLLの読み込みを行うAPI群
    /// <summary>
    /// The Unicode charset binds the wide-character Windows entry points. SetLastError lets callers
    /// read the Win32 error code through Marshal.GetLastWin32Error after a failing call.
    /// </summary>
    public static class PrAPI 
    {
        /// <summary>
        /// Copies a value from an INI-style file into lpReturnedString; the caller sizes that
        /// buffer and passes its capacity as nSize. The return value is the number of characters
        /// copied.
        /// </summary>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern UInt32 GetPrivateProfileString(
         String lpAppName,
         String lpKeyName,
         String lpDefault,
         StringBuilder lpReturnedString,
         UInt32 nSize,
         String lpFileName);

        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern UInt32 GetPrivateProfileInt(
         String lpAppName,
         String lpKeyName,
         Int32 nDefault,
         String lpFileName);

        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern UInt32 WritePrivateProfileString(
         String lpAppName,
         String lpKeyName,
         String lpString,
         String lpFileName);

        [DllImport("KERNEL32.DLL")]
        public static extern UInt32 GetLastError();


        
        /// <summary>
        /// The path is written into the caller's StringBuilder, and the bool result reports
        /// success; PrPath.UserAccountNameForPath calls this.
        /// </summary>
        [DllImport("shell32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);
    }
    #endregion

    #region バージョン情報クラス
    /// <summary>
    /// Version parts exist both as strings and as Int32 values, so a version change must update
    /// each pair together to keep them consistent.
    /// </summary>
    public static class VersionStrings
    {
        // このソースのクラスの運用者用
        /// <summary>維持管理バージョン</summary>
        private const Int32 cMajorVerNumber = 1;
        /// <summary>維持管理バージョン</summary>
        private const string cMajorVerString = "1";
        /// <summary>リリースナンバー</summary>
        private const Int32 cReleaseNumber = 0;
        /// <summary>リリースナンバー</summary>
        private const string cReleaseString = "0000";

        /// <summary>DRM試用期間(日)</summary>
        public const int DEMO_TRIAL_DAYS = 60;
        

        /// <summary>コピーライト文字列(表記用)</summary>
        public const string PRODUCT_LegalCopyright = @"(c) 2015 Example Systems, Inc./ (c) 2015 Sample Works, Inc. All rights reserved.";

        /// <summary>
        /// コピーライト文字列(ライセンスファイル作成用。勝手に変えられないね。)
        /// </summary>
        public const string PRODUCT_LegalCopyrightLong = @"Copyright (c) 2015 Example Systems, Inc. All rights reserved.
Copyright (c) 2015 Sample Works, Inc. All rights reserved.";

        /// <summary>
        /// ビューアのexeファイル名
        /// </summary>
        public const string Viewer_EXENAME = @"MPEViewer.exe";

        /// <summary>短い製品名</summary>
        public const string PRODUCT_SHORT_PRODUCT_NAME = "PrintExpert";
        /// <summary>製品名</summary>
        public const string PRODUCT_PRODUCT_NAME = "Print Expert";
        /// <summary>イベントログの名称(MPE Viewerから書き込んでいる。)
        /// MPE配下のものはPRODUCT_EVENTLOG_SOURCE_NAMEを使用。</summary>
        public const string PRODUCT_EVENTLOG_SOURCE_NAME = "PrintExpertLog";

        /// <summary>製品Eventlogに記録するログファイルのログ名(＝ディレクトリ名)</summary>
        public const string PRODUCT_EVENTLOG_LOG_NAME = "MNPExp";


        /// <summary>ドライバー名</summary>
        public const string PRODUCT_DRIVER_NAME = "Melvofen Print Expert";
        /// <summary>印刷実行時のマシン上でのプリンタキューの名称（括変数名）</summary>
        public const string PRODUCT_PRINTER_NAME = "用紙削減印刷（Print Expert）";
        /// <summary>会社の名称(短縮名)</summary>
        public const string PRODUCT_SHORT_COMPANY_NAME = "MelvoFen";
        /// <summary>バージョンメジャー番号</summary>
        public const string PRODUCT_MAJOR_RELEASE = "1";
        /// <summary>バージョンマイナー番号</summary>
        public const string PRODUCT_MINOR_RELEASE = "0";
        /// <summary>ビルドバージョンのメンテ番号で番号</summary>
        public const string PRODUCT_MAINTENANCE_RELEASE = "2";
        
        /// <summary>ビルドバージョンのリリース番号</summary>
        public const string PRODUCT_BUILD = "0000";

        /// <summary>正規化バージョン番号</summary>
        public const Int32 PRODUCT_MAJOR_RELEASE_NUM = 1;
        /// <summary>正規化バージョン番号</summary>
        public const Int32 PRODUCT_MINOR_RELEASE_NUM = 0;
        /// <summary>正規化バージョン番号</summary>
        public const Int32 PRODUCT_MAINTENANCE_RELEASE_NUM = 2;
        /// <summary>正規化バージョン番号</summary>
        public const Int32 PRODUCT_BUILD_NUM = 0;

        /// <summary>会社の名称(日本語社名,正式な社名)</summary>
        public const string PRODUCT_LONG_COMPANY_NAME = "Sample Works,Inc.";


        //削減印刷
        //----------------------------------------

        /// <summary>らくちん削減印刷用ドライバ名称</summary>
        public const string INKSAVER_DRIVER_NAME = "Melvofen InkSaver";
        /// <summary>らくちん削減印刷用プリンタ名</summary>
        public const string INKSAVER_PRINTER_NAME = "らくちん削減印刷（InkSaver）";

    }
    #endregion
}
