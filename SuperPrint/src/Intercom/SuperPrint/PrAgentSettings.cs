/*
 * Reads and writes the agent's system settings in an INI file through the Win32 private-profile
 * functions, all under the section "SystemSetting". Both constructors store the path and load at
 * once, so an instance either holds the file's values or its constructor has thrown. Save writes
 * InstalledFolder, Version, EmfFolder, MonochromePreviewFlag and EnablePrinterAbility back to the
 * file, while DebugTraceFlag and SendCommandLineTimeout are only read. Loading and saving lock on
 * the type object, so all instances in the process take turns on the file. Every failure surfaces
 * as an Exception whose message is a fixed header, a line break and the inner message.
 */
using System;
using System.IO;
using System.Text;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 各コンポーネント初期化と立ち上げ用ファイルの格納場所・バージョン情報管理クラス
    /// </summary>
    public class PrAgentSettings
    {
        /// <summary>インストールフォルダ</summary>
        public string InstalledFolder;

        /// <summary>バージョン情報</summary>
        public string Version;

        /// <summary>EMFファイルの格納場所</summary>
        public string EmfFolder;

        /// <summary>デバッグ用ログ採取フラグ（無効 / 有効）</summary>
        public bool DebugTraceFlag;

        /// <summary>モノクロ表示のモードを設定する（無効 / 有効）</summary>
        public bool MonochromePreviewFlag;

        /// <summary>SendCommandLine処理の実行結果を取得するまでのタイムアウト(ms)</summary>
        public int SendCommandLineTimeout;

        /// <summary>プレビュー画面起動時に、プリンタの属性を取得するかどうか</summary>
        public bool EnablePrinterAbility;

        /// <summary>
        /// Path of the INI file, used by loading and by the parameterless Save; Save(string)
        /// overwrites it, so later Save() calls also go to the new path.
        /// </summary>
        private string m_path = "";

        /// <summary>
        /// デフォルトのファイルパスで、PrAgentSettingsクラスのインスタンスを初期化する
        /// </summary>
        public PrAgentSettings()
        {
            // The default file is AgentSetting.ini inside PrSettingsParser.BaseFolder.
            m_path = Path.Combine(PrSettingsParser.BaseFolder, "AgentSetting.ini");
            // Because loading happens here, construction throws when the file is missing, unless
            // the process was started with the exact argument /Inst.
            mf_Load();
        }

        /// <summary>
        /// 指定したファイルパスで、PrAgentSettingsクラスのインスタンスを初期化する
        /// </summary>
        /// <param name="_path">Agent Setting ファイルのパス</param>
        public PrAgentSettings(string _path)
        {
            m_path = _path;
            mf_Load();
        }

        #region メソッド

        /// <summary>引数で指定したファイルにメンバの情報を書き込む（上書き）</summary>
        /// <param name="_path">書き込み対象ファイル名</param>
        public void Save(string _path)
        {
            // The new path stays in place after this call, so it is not used for this one save
            // only.
            m_path = _path;
            Save();
        }

        /// <summary>初期化時に渡された（もしくはデフォルトで指定された）ファイルにメンバの情報を書き込む（上書き）</summary>
        public void Save()
        {
            try
            {
                // Locking on typeof(PrAgentSettings) serializes reads and writes from every
                // instance in this process; it does not stop another process from touching the
                // file.
                lock (typeof(PrAgentSettings))
                {
                    // Booleans are written as 1 or 0, which is the form mf_Load tests with == 1.
                    int monochromePreviewFlag = (MonochromePreviewFlag) ? 1 : 0;
                    int enablePrinterAbility = (this.EnablePrinterAbility) ? 1 : 0;

                    // WritePrivateProfileString returns zero on failure. Keys are written one at a
                    // time, so a failure on a later key leaves the earlier keys already changed in
                    // the file.
                    if (PrAPI.WritePrivateProfileString("SystemSetting", "InstalledFolder", this.InstalledFolder, this.m_path) == 0)
                    {
                        throw new Exception("インストールフォルダー情報が保存できません。");
                    }
                    if (PrAPI.WritePrivateProfileString("SystemSetting", "Version", this.Version, this.m_path) == 0)
                    {
                        throw new Exception("モジュールバージョン情報が保存できません。");
                    }
                    if (PrAPI.WritePrivateProfileString("SystemSetting", "EmfFolder", this.EmfFolder, this.m_path) == 0)
                    {
                        throw new Exception("テンポラリーファイルの出力先フォルダー情報が保存できません。");
                    }
                    if (PrAPI.WritePrivateProfileString("SystemSetting", "MonochromePreviewFlag", monochromePreviewFlag.ToString(), this.m_path) == 0)
                    {
                        throw new Exception("モノクロ表示設定が保存できません。");
                    }
                    if (PrAPI.WritePrivateProfileString("SystemSetting", "EnablePrinterAbility", enablePrinterAbility.ToString(), this.m_path) == 0)
                    {
                        throw new Exception("プレビュー起動時のプリンター属性取得設定が保存できません。");
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the fixed failures above and errors from the API calls end up here, so the
                // caller sees the header, a CRLF and the inner message.
                throw new Exception("システム設定ファイル（AgentSetting.ini）の保存に失敗しました。\r\n" + ex.Message);
            }
        }

        /// <summary>初期化時に指定したファイルパスにあるファイルを読み込んで、メンバに反映する</summary>
        private void mf_Load()
        {
            try
            {
                lock (typeof(PrAgentSettings))
                {
                    // コマンドラインで、インストール動作だったら、本ファイルは作成しないので読み込みもキャンセル
                    if (!File.Exists(this.m_path))
                    {
                        // A missing file is tolerated only during an install run. In that case
                        // nothing is read and the fields keep their defaults, so
                        // SendCommandLineTimeout stays 0 rather than the 10000 used when the key
                        // is absent from an existing file.
                        if (!PrCommon.GetCommandLine("/Inst"))
                        {
                            throw new Exception("ファイルが見つかりません。");
                        }
                    }
                    else
                    {
                        // One 1024-character buffer is reused for the three string reads. Each
                        // read overwrites it, and a longer value is cut to fit the buffer.
                        StringBuilder tempStringBuilder = new StringBuilder(1024);

                        // インストールフォルダーの読込
                        if (PrAPI.GetPrivateProfileString("SystemSetting", "InstalledFolder", "", tempStringBuilder, (uint)tempStringBuilder.Capacity, m_path) == 0)
                        {
                            // GetPrivateProfileString returns the number of characters copied, and
                            // the default here is empty. A missing key and an empty value
                            // therefore both give 0 and are treated as errors, which makes
                            // InstalledFolder and Version required.
                            throw new Exception("インストールフォルダーが指定されていません。");
                        }
                        else
                        {
                            this.InstalledFolder = tempStringBuilder.ToString();
                        }
                        // モジュールバージョンの読込
                        if (PrAPI.GetPrivateProfileString("SystemSetting", "Version", "", tempStringBuilder, (uint)tempStringBuilder.Capacity, m_path) == 0)
                        {
                            throw new Exception("モジュールバージョンが指定されていません。");
                        }
                        else
                        {
                            this.Version = tempStringBuilder.ToString();
                        }
                        // EMFファイルの出力先フォルダーの読込
                        if (PrAPI.GetPrivateProfileString("SystemSetting", "EmfFolder", "", tempStringBuilder, (uint)tempStringBuilder.Capacity, m_path) == 0)
                        {
                            // An absent or empty EmfFolder falls back to the common application
                            // data folder. The fallback is written into the file so the next load
                            // reads it directly; only a failed write is an error.
                            EmfFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            if (PrAPI.WritePrivateProfileString("SystemSetting", "EmfFolder", EmfFolder, m_path) == 0)
                            {
                                throw new Exception("テンポラリファイルの出力先フォルダーが存在しません。また、初期値の書き込みができません。");
                            }
                        }
                        else
                        {
                            this.EmfFolder = tempStringBuilder.ToString();
                        }

                        #region ConfigurationSetting
                        // デバッグ出力フラグの読込
                        if (PrAPI.GetPrivateProfileInt("SystemSetting", "DebugTraceFlag", 0, m_path) == 1)
                        {
                            // Only the value 1 turns tracing on; 0, 2, a missing key or
                            // non-numeric text all give false.
                            DebugTraceFlag = true;
                        }
                        else
                        {
                            DebugTraceFlag = false;
                        }
                        #endregion

                        // モノクロ表示設定の読込
                        if (PrAPI.GetPrivateProfileInt("SystemSetting", "MonochromePreviewFlag", 0, m_path) == 1)
                        {
                            MonochromePreviewFlag = true;
                        }
                        else
                        {
                            MonochromePreviewFlag = false;
                        }

                        // SendCommandLine処理の実行結果を取得するまでのタイムアウト
                        int tempTimeout = (int)PrAPI.GetPrivateProfileInt("SystemSetting", "SendCommandLineTimeout", 10000, m_path);
                        // 10000 ms applies only when the key is missing. The unsigned result is
                        // cast to int, so a key set to 0 gives a zero timeout.
                        SendCommandLineTimeout = tempTimeout;

                        // プレビュー画面起動時に、プリンタの属性を取得するかどうか
                        this.EnablePrinterAbility = (PrAPI.GetPrivateProfileInt("SystemSetting", "EnablePrinterAbility", 0, m_path) == 1) ? true : false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every load failure is wrapped here, including the missing file and missing
                // required keys, so the caller of either constructor receives this exception.
                throw new Exception("システム設定ファイル（AgentSetting.ini）の読み込みに失敗しました。\r\n" + ex.Message);
            }
        }

        #endregion
    }
}
