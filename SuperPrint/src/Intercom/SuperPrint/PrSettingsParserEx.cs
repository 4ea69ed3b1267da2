/*
 * Extends PrSettingsParser with XML persistence of settings objects in Shift-JIS files, using
 * paths from the base class's GetSettingFilePath and GetSettingFolderPath. The Save overloads
 * funnel into one that takes the object, a name and a user. That overload deletes any existing
 * file with retries, creates the folder and serializes. The Load overloads funnel into a matching
 * reader. The one-argument Save and Load accept only PrUserSettings and PrSuperPrintViewer, while
 * UserLoad and AllUserLoad deserialize every file in a per-user or common folder.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Threading;

namespace Intercom.SuperPrint {
    /// <summary>
    /// m_Serializer and m_outlog belong to each instance, while the locks taken in Save are shared
    /// by all instances in the process.
    /// </summary>
    public class PrSettingsParserEx : PrSettingsParser {
        /// <summary>
        /// When supplied, this serializer is used for every Save whatever the object's type; Load
        /// always builds its own from the requested type.
        /// </summary>
        private XmlSerializer m_Serializer;

        private PrOutEventLog m_outlog;

        /// <summary>
        /// A null serializer is allowed and makes Save build one for each call.
        /// </summary>
        public PrSettingsParserEx(XmlSerializer _serializer)
            : base() {
            m_outlog = new PrOutEventLog();
            m_Serializer = _serializer;
        }

        /// <summary>
        /// 印刷時の設定専用データを保存
        /// </summary>
        public void Save(object _inf) {
            // The runtime type is compared exactly, so a subclass of either allowed type also
            // throws; the allowed types are saved with a null name under the current account path.
            Type thisInfo = _inf.GetType();
            if (thisInfo == typeof(PrUserSettings)) {
                Save(_inf, (string)null);
            } else if (thisInfo == typeof(PrSuperPrintViewer)) {
                Save(_inf, (string)null);
            } else {
                // ユーザー設定を保存するためには、ユーザー、名前を指定する必要があります
                throw new Exception("［" + thisInfo.ToString() +
                    "］を保存するためには、ユーザーや名前の設定が必要です。");
            }
        }

        /// <summary>
        /// 汎用設定のsetter
        /// </summary>
        public void Save(object _inf, string _name) {
            // Fills in the user from the base class's UserAccountNameForPath.
            Save(_inf, _name, UserAccountNameForPath);
        }

        /// <summary>
        /// 汎用設定のsetter
        /// </summary>
        public void Save(object _inf, string _name, string _user) {
            // Locking both class Type objects serializes saves across threads in this process, so
            // one save's delete-then-write cannot interleave with another's.
            lock (typeof(PrSettingsParserEx)) {
                lock (typeof(PrSettingsParser)) {
                    // Builds a trace line with the type, name and user, writing null for missing
                    // arguments.
                    string debugMessage = "d called PrSettingsParserEx.Save(";
                    debugMessage += _inf.GetType().ToString() + ",";
                    if (_name == null) {
                        debugMessage += "null,";
                    } else {
                        debugMessage += _name.ToString() + ",";
                    }
                    if (_user == null) {
                        debugMessage += "null,";
                    } else {
                        debugMessage += _user.ToString() + ")";
                    }
                    m_outlog.OutLog(debugMessage);

                    // 保存情報の型から初期ファイル名を取得
                    Type infoType = _inf.GetType();
                    // The path comes from the object's runtime type plus name and user, so Load
                    // must be given the same three values to find the file.
                    string fullPath = GetSettingFilePath(infoType, _name, _user);

                    // 上書き保存の場合、一旦削除
                    using (PrDeleteFile Deleter = new PrDeleteFile()) {
                        try {
                            if (File.Exists(fullPath)) {
                                // Deletion is tried up to 100 times with a 100 ms pause between
                                // attempts, about ten seconds in all, in case another process
                                // still holds the file; the last failure is wrapped below with the
                                // path.
                                int retryCnt = 100;
                                while (true) {
                                    try {
                                        Deleter.Delete(fullPath);
                                        break;
                                    } catch (Exception ex1) {
                                        m_outlog.OutLog("d 設定ファイルの削除を待機しています。(" + retryCnt + ")");
                                        retryCnt--;
                                        if (retryCnt <= 0) {
                                            throw ex1;
                                        }
                                        Thread.Sleep(100);
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            throw new Exception("既存の設定ファイルが削除できません。\r\n" + fullPath + "\r\n" + ex.Message);
                        }

                        FileStream fs = null;
                        TextWriter Writer = null;

                        try {
                            // 出力先のディレクトリがない場合は、作成する
                            string dir = Path.GetDirectoryName(fullPath);
                            try {
                                // CreateDirectory builds every missing parent of the path as well.
                                if (!Directory.Exists(dir)) {
                                    Directory.CreateDirectory(dir);
                                }
                            } catch (Exception ex) {
                                throw new Exception("設定ファイルを保存するフォルダーが作成できません。\r\n" + ex.Message);
                            }

                            // ファイルを開く
                            try {
                                fs = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                                // シリアライズ
                                XmlSerializer Serializer = null;
                                // A serializer passed to the constructor takes precedence;
                                // otherwise one is built for the object's runtime type. A
                                // serializer for an unrelated type makes Serialize throw, which is
                                // reported as a save failure.
                                if (m_Serializer != null) {
                                    Serializer = m_Serializer;
                                } else {
                                    Serializer = new XmlSerializer(infoType);
                                }

                                // Shift-JIS here must match the encoding every reader in this
                                // class uses.
                                Writer = new StreamWriter(fs, Encoding.GetEncoding("shift-jis"));
                                Serializer.Serialize(Writer, _inf);
                            } catch (Exception ex) {
                                throw new Exception("設定ファイルが保存できません。\r\n" + ex.Message);
                            }
                        } finally {
                            // ファイルを閉じる
                            if (Writer != null) {
                                // Closing the writer flushes the buffered XML and closes fs; the
                                // later fs.Close is harmless because a stream may be closed more
                                // than once.
                                Writer.Close();
                                Writer.Dispose();
                            }
                            if (fs != null) {
                                fs.Close();
                                fs.Dispose();
                            }
                        }
                    }
                }
            }
        }

        // 読み込みメソッドです。

        #region 印刷時の設定専用データを読み込み
        /// <summary>
        /// 印刷時の設定専用データを読み込み
        /// </summary>
        public object Load(Type _type) {
            // Mirrors the one-argument Save: only the two named types load without a name, from
            // the current account path.
            if (_type == typeof(PrUserSettings)) {
                return (Load(_type, (string)null));
            } else if (_type == typeof(PrSuperPrintViewer)) {
                return (Load(_type, (string)null));
            } else {
                // ユーザー設定を取得するためには、ユーザー、名前を指定する必要があります
                throw new Exception("［" + _type.ToString() +
                    "］を取得するためには、ユーザーや名前の設定が必要です。");
            }
        }
        #endregion

        #region 汎用設定読み込みメソッド
        /// <summary>
        /// 汎用読み込みメソッド
        /// </summary>
        public object Load(Type _type, string _name) {
            return Load(_type, _name, UserAccountNameForPath);
        }
        #endregion

        #region 汎用設定読み込みメソッド
        /// <summary>
        /// 汎用読み込みメソッド
        /// </summary>
        public object Load(Type _type, string _name, string _user) {
            // Opens the file for the type, name and user and deserializes it. A missing file or
            // folder is rethrown as the same exception type with the type name added. Every other
            // failure, such as malformed XML or a type mismatch, surfaces as
            // DirectoryNotFoundException.
            FileStream fs = null;
            XmlSerializer serializer = null;
            TextReader Reader = null;

            string debugMessage = "d called Ex::Load(";
            if (_type == null) {
                debugMessage += "null,";
            } else {
                debugMessage += _type.ToString() + ",";
            }
            if (_name == null) {
                debugMessage += "null,";
            } else {
                debugMessage += _name.ToString() + ",";
            }
            if (_user == null) {
                debugMessage += "null,";
            } else {
                debugMessage += _user.ToString() + ")";
            }
            m_outlog.OutLog(debugMessage);

            string strFullPath = "";

            try {
                strFullPath = GetSettingFilePath(_type, _name, _user);
                // シリアライザ等
                new object();
                fs = new FileStream(strFullPath, FileMode.Open, FileAccess.Read);
                serializer = new XmlSerializer(_type);
                // The return happens inside the try, and the finally still closes the reader and
                // the stream after deserialization.
                Reader = new StreamReader(fs, Encoding.GetEncoding("shift-jis"));
                // 読込
                return (serializer.Deserialize(Reader));
            } catch (FileNotFoundException ex) {
                throw new FileNotFoundException(
                    "存在しないファイルの読み込みが指定されました。\r\n" +
                    _type.ToString() + "\r\n" + ex.Message);
            } catch (DirectoryNotFoundException ex) {
                throw new DirectoryNotFoundException(
                    "存在しないフォルダーに対してファイルの読み込みが指定されました。\r\n" +
                    _type.ToString() + "\r\n" + ex.Message);
            } catch (Exception ex) {
                throw new DirectoryNotFoundException(
                    "設定ファイルが読み込めません。\r\n" +
                    _type.ToString() + "\r\n" + ex.Message);
            } finally {
                if (Reader != null) {
                    Reader.Close();
                    Reader.Dispose();
                }
                if (fs != null) {
                    fs.Close();
                    fs.Dispose();
                }
            }
        }
        #endregion

        #region ユーザー毎の設定一覧を読み込み
        /// <summary>
        /// Deserializes every file in the current account's folder for the type, in the order
        /// Directory.GetFiles lists them. An empty folder gives an empty array. Any failure returns
        /// null instead of throwing, so one unreadable file discards the whole list.
        /// </summary>
        public object[] UserLoad(Type _type) {
            FileStream fs = null;
            XmlSerializer serializer = null;
            TextReader Reader = null;

            string strFolder = GetSettingFolderPath(_type, null, PrSettingsParser.UserAccountNameForPath);

            try {
                string[] files = Directory.GetFiles(strFolder);
                object[] _result = new object[files.Length];
                for (int i = 0; i < files.Length; i++) {
                    _result[i] = new object();
                    fs = new FileStream(files[i], FileMode.Open, FileAccess.Read);
                    serializer = new XmlSerializer(_type);
                    Reader = new StreamReader(fs, Encoding.GetEncoding("shift-jis"));
                    _result[i] = serializer.Deserialize(Reader);

                    fs.Close();
                }
                return (_result);
            } catch (FileNotFoundException) {
                return null;
            } catch (DirectoryNotFoundException) {
                // A missing folder causes the per-user seal, watermark and header/footer folders
                // to be created for later calls; this call still returns null.
                Directory.CreateDirectory(PrSettingsParser.SealFolder_user);
                Directory.CreateDirectory(PrSettingsParser.WatermarkFolder_user);
                Directory.CreateDirectory(PrSettingsParser.HeaderFooterFolder_user);
                return null;
            } catch (Exception ex) {
                // Other failures are only logged, and the caller sees null just as for a missing
                // folder.
                m_outlog.OutLog("設定ファイルが読み込めません。\r\n" +
                    _type.ToString() + "\r\n" + ex.Message);
                return null;
            } finally {
                if (Reader != null) {
                    Reader.Close();
                }
                if (fs != null) {
                    fs.Close();
                }
            }

        }
        #endregion

        #region 全ユーザーの設定一覧を読み込み
        /// <summary>
        /// Same as UserLoad, but reads the folder resolved with no user and, on a missing folder,
        /// creates the common seal, watermark and header/footer folders.
        /// </summary>
        public object[] AllUserLoad(Type _type) {
            FileStream fs = null;
            XmlSerializer serializer = null;
            TextReader Reader = null;

            string strFolder = GetSettingFolderPath(_type, null, null);

            try {
                string[] files = Directory.GetFiles(strFolder);
                object[] _result = new object[files.Length];
                for (int i = 0; i < files.Length; i++) {
                    _result[i] = new object();
                    fs = new FileStream(files[i], FileMode.Open, FileAccess.Read);
                    serializer = new XmlSerializer(_type);
                    Reader = new StreamReader(fs, Encoding.GetEncoding("shift-jis"));
                    _result[i] = serializer.Deserialize(Reader);

                    fs.Close();
                }
                return (_result);
            } catch (FileNotFoundException) {
                return null;
            } catch (DirectoryNotFoundException) {
                Directory.CreateDirectory(PrSettingsParser.SealFolder_common);
                Directory.CreateDirectory(PrSettingsParser.WatermarkFolder_common);
                Directory.CreateDirectory(PrSettingsParser.HeaderFooterFolder_common);
                return null;
            } catch (Exception ex) {
                m_outlog.OutLog("設定ファイルが読み込めません。\r\n" +
                    _type.ToString() + "\r\n" + ex.Message);
                return null;
            } finally {
                if (Reader != null) {
                    Reader.Close();
                }
                if (fs != null) {
                    fs.Close();
                }
            }
        }
        #endregion

        #region 前回設定の保存

        /// <summary>
        /// 前回の設定を保存します。
        /// </summary>
        public void LastSettingSave(object _inf) {
            // 対象のファイル名を取得
            string FileName = PrSettingsParser.GetLastFileName(_inf.GetType());
            // Saves under the file name GetLastFileName gives for the object's type, in the
            // current account's folder, through the locked delete-and-write path.
            Save(_inf, FileName, UserAccountNameForPath);
        } 
        #endregion

    }
}
