using System;
namespace Intercom.SuperPrint
{
    /// <summary>
    /// プレビュー画面の位置、サイズの記憶に利用するためのデータクラス
    /// </summary>
    [Serializable]
    public class PrSuperPrintViewer
    {
        /// <summary>プレビュー画面左上のX座標</summary>
        public double Left = -1;
        /// <summary>プレビュー画面左上のY座標</summary>
        public double Top = -1;
        /// <summary>プレビュー画面横幅</summary>
        public double Width = 840;
        /// <summary>プレビュー画面高さ</summary>
        public double Height = 630;
        /// <summary>縮ページ画面の横幅</summary>
        public double ThumbnailWidth = 113;
    }
}
