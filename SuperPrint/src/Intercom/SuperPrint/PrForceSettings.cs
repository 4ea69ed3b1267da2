/*
 * Loads three integer override values, for monochrome, duplex and layout, from the "ForceSetting"
 * section of ForceSetting.ini, and resets any value outside its allowed range to 0. A missing file
 * or key leaves a value at 0. Loading happens in the constructor under a lock on the type object,
 * and no error escapes it: each read has its own empty catch, and the outer catch only writes an
 * event log entry.
 */
using System;
using System.IO;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 設定値を強制するための、設定値の管理クラス
    /// </summary>
    public class PrForceSettings
    {
        /// <summary>印刷設定の強制値（モノクロ印刷）</summary>
        public int ForceMonochromeMode;

        /// <summary>印刷設定の強制値（両面印刷）</summary>
        public int ForceDuplexMode;

        /// <summary>印刷設定の強制値（レイアウト）</summary>
        public int ForceLayoutMode;

        /// <summary>設定値を保持する強制設定ファイルの場所を保持する</summary>
        private string m_strPath;

        #region コンストラクタ

        /// <summary>PrForceSettingsクラスのインスタンスを初期化する</summary>
        public PrForceSettings()
            : this(Path.Combine(PrSettingsParser.BaseFolder, "ForceSetting.ini"))
        { }

        /// <summary>指定したパスを持つPrForceSettingsクラスのインスタンスを初期化する</summary>
        /// <param name="_path">強制設定ファイルの場所</param>
        public PrForceSettings(string _path)
        {
            m_strPath = _path;
            mf_Load();
        }

        #endregion

        #region メソッド

        /// <summary>強制設定ファイルを読み込んで、メンバに反映する</summary>
        private void mf_Load()
        {
            try
            {
                lock (typeof(PrForceSettings))
                {
                    // 強制設定ファイルが存在する場合のみ読み込む
                    if (File.Exists(m_strPath))
                    {
                        #region 強制設定ファイルからデータをメンバ変数へ
                        // モノクロ印刷の強制設定値データを取得
                        try
                        {
                            // A missing key yields the default 0. The unsigned result is cast to
                            // int, so a negative value in the file comes back negative.
                            ForceMonochromeMode = (int)PrAPI.GetPrivateProfileInt("ForceSetting", "MonochromeMode", 0, m_strPath);
                        }
                        catch
                        {
                        }

                        // 両面印刷の強制設定値データを取得
                        try
                        {
                            ForceDuplexMode = (int)PrAPI.GetPrivateProfileInt("ForceSetting", "DuplexMode", 0, m_strPath);
                        }
                        catch
                        {
                        }

                        // レイアウトの強制設定値データを取得
                        try
                        {
                            ForceLayoutMode = (int)PrAPI.GetPrivateProfileInt("ForceSetting", "LayoutMode", 0, m_strPath);
                        }
                        catch
                        {
                        }                        
                        #endregion
                    }

                    // 設定ファイルの範囲を超える値ならば、無効に戻す
                    if (Math.Abs(ForceMonochromeMode) > 2)
                    {
                        // The allowed range is -2 to 2 for monochrome and duplex and -5 to 5 for
                        // layout. For example, 3 resets to 0 while -2 is kept.
                        ForceMonochromeMode = 0;
                    }
                    if (Math.Abs(ForceDuplexMode) > 2)
                    {
                        ForceDuplexMode = 0;
                    }
                    if (Math.Abs(ForceLayoutMode) > 5)
                    {
                        ForceLayoutMode = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // エラーメッセージ
                PrCommon.EventLog_OutputLogMessage("設定値強制ファイル（ForceSetting.ini）の読み込みに失敗しました。\r\n" + ex.Message);
            }
        }

        #endregion
    }
}
