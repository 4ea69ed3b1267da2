using System;
using System.Xml.Serialization;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// PrintExpert が設定を行う設定値を保持するクラス
    /// </summary>
    [Serializable]
    public class PrPrinterSettings
    {
        /// <summary>リバース方法</summary>
        public enum DuplexMode
        {
            /// <summary>無効</summary>
            disable,
            /// <summary>綴じ</summary>
            normal,
            /// <summary>反転印刷</summary>
            reverse
        }

        /// <summary>印刷方向が Portrait の時の長辺綴じの動作</summary>
        public DuplexMode PortraitLongSideReverseMode;
        /// <summary>印刷方向が Portrait の時の短辺綴じの動作</summary>
        public DuplexMode PortraitShortSideReverseMode;
        /// <summary>印刷方向が Landscape の時の長辺綴じの動作</summary>
        public DuplexMode LandscapeLongSideReverseMode;
        /// <summary>印刷方向が Landscape の時の短辺綴じの動作</summary>
        public DuplexMode LandscapeShortSideReverseMode;

        /// <summary>ドライバから算出して保持した方式指定フラグ</summary>
        [XmlIgnore]
        public int SavingMethod = 0;
        /// <summary>UI 有効フラグ</summary>
        [XmlIgnore]
        public bool EconomizeEnabled = true;
        /// <summary>印刷率</summary>
        [XmlIgnore]
        public int EconomizeRate = 25;
    }
}
