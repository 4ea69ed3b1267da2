/*
 * Carries one print job's settings: printer and document names, copies, duplex, paper size,
 * binding margin, layout and border-line options, the user printer settings and a list of page
 * files. Fields marked XmlIgnore hold preview and run-time state that XML serialization leaves
 * out. The border colour is kept both as a Color and as an ARGB int, and each setter updates the
 * other, so whichever one a deserializer sets leaves both in agreement. Clone produces a deep copy
 * of the paper size, the user settings and the page list. PrPrintControlEmfFile and PrLinePoint
 * are small serializable records.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Xml.Serialization; // for PrUserSettings

namespace Intercom.SuperPrint {
    /// <summary>
    /// 印刷関係の情報を格納するクラスです。
    /// </summary>
    [Serializable]
    public class PrPrintControlData {

        #region プロパティ

        /// <summary>
        /// プリンタドライバ名
        /// </summary>
        public string PrinterName = "";
        /// <summary>
        /// 印刷ドキュメント名
        /// </summary>
        public string DocumentName = "";
        /// <summary>
        /// ドライバにパススルーか
        /// </summary>
        public bool PassThroughMode;
        /// <summary>
        /// 印刷の向き
        /// </summary>
        public bool Landscape;
        /// <summary>
        /// 印刷部数
        /// </summary>
        public short Copies = 1;
        /// <summary>
        /// 部単位印刷かのフラグ
        /// </summary>
        public bool Collate;
        /// <summary>
        /// ドライバが送る両面印刷のフラグ
        /// </summary>
        public bool DuplexFlag;
        /// <summary>
        /// 用紙サイズ
        /// </summary>
        public PaperSize PaperSizeInf;
        /// <summary>
        /// 縦横比を固定する
        /// </summary>
        public bool FixedAspectRatio = true;

        /// <summary>
        /// 綴じ方向設定
        /// </summary>
        /// 0：左
        /// 1：上
        /// 2：右
        /// 3：下
        public int BindingMarginMode;

        /// <summary>
        /// 用紙サイズ＝Ａ４の場合、横ハーフ4UP or ポスター
        /// </summary>
        public bool IsAlloc4Horizontal;

        /// <summary>
        /// とじしろ
        /// </summary>
        public int BindingMargin = 10;

        /// <summary>
        /// フィット印刷にする
        /// </summary>
        public bool FitPrintMode = true;

        /// <summary>
        /// レイアウト配置数
        /// </summary>
        public int LayoutCount = 1;

        /// <summary>
        /// ブックレット印刷にする
        /// </summary>
        public bool BookletMode;
        /// <summary>
        /// 囲みでグループ化する
        /// </summary>
        public int BorderLineFlag;
        /// <summary>
        /// Backing store for BorderLineColor; it defaults to black, and mf_InitMember copies its
        /// ARGB value into _BorderLineColorArgb so both forms agree from construction.
        /// </summary>
        Color _BorderLineColor = Color.Black;
        /// <summary>
        /// 色指定
        /// </summary>
        public Color BorderLineColor {
            get {
                return _BorderLineColor;
            }
            set {
                // A colour with A, R, G and B all zero, such as Color.Empty, is ignored and the
                // previous colour stays; anything else updates both the Color and the ARGB field.
                if (value.A != 0 || value.R != 0 || value.G != 0 || value.B != 0) {
                    _BorderLineColor = value;
                    BorderLineColorArgb = _BorderLineColor.ToArgb();
                }
            }
        }
        int _BorderLineColorArgb;
        public int BorderLineColorArgb {
            get {
                return _BorderLineColorArgb;
            }
            set {
                // A zero ARGB value is ignored the same way, so the pair never becomes zero; black
                // (ARGB 0xFF000000) is non-zero and is accepted.
                if (value !=0) {
                    _BorderLineColorArgb = value;
                    _BorderLineColor = Color.FromArgb(value);
                }
            }
        }

        /// <summary>
        /// ユーザー設定
        /// </summary>
        public PrUserPrinterSettings UserPrinterSetting;
        /// <summary>
        /// 印刷データリスト
        /// </summary>
        public List<PrPrintControlEmfFile> EmfFiles;

        /// <summary>
        /// プレビュー関連：プレビューの解像度を取得
        /// </summary>
        [XmlIgnore]
        public float PreviewResolution = 1;

        /// <summary>
        /// 印刷対象全ページ数（＝変更前の総ページ数）
        /// </summary>
        public int OriginalPageCount;

        /// <summary>
        /// サムネイルを表示するか？
        /// </summary>
        [XmlIgnore]
        public bool IsThumbnail;

        /// <summary>
        /// 現在のディスプレイ解像度(X)
        /// </summary>
        [XmlIgnore]
        public float DisplayDpiX;
        /// <summary>
        /// 現在のディスプレイ解像度(Y)
        /// </summary>
        [XmlIgnore]
        public float DisplayDpiY;

        /// <summary>
        /// ハードマージンを考慮する必要があるか
        /// </summary>
        [XmlIgnore]
        public bool NeedHardMargin;

        /// <summary>
        /// ISDKプロダクト動作時はカラー印刷のみ固定か
        /// </summary>
        [XmlIgnore]
        public bool IsISDKColorOnly;

        /// <summary>
        /// 印刷実行時に設定を保存
        /// </summary>
        [XmlIgnore]
        public bool SaveSettings;

        /// <summary>
        /// レイアウトした用紙が横向きか
        /// </summary>
        [XmlIgnore]
        public bool LayoutLandscape;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PrPrintControlData() {
            // メンバー初期化メソッドを呼ぶ
            mf_InitMember();
        }
        #endregion

        #region メンバーの初期化
        /// <summary>
        /// メンバーの初期化を行います。
        /// </summary>
        private void mf_InitMember() {
            // Every reference member is allocated here, so a new instance, including one built by
            // XmlSerializer through the parameterless constructor or by Clone, starts with
            // non-null PaperSizeInf, EmfFiles and UserPrinterSetting.
            PaperSizeInf = new PaperSize();
            EmfFiles = new List<PrPrintControlEmfFile>();
            UserPrinterSetting = new PrUserPrinterSettings();
            // Sets the ARGB field directly from the default black colour without going through
            // either setter.
            _BorderLineColorArgb = _BorderLineColor.ToArgb();
        }
        #endregion

        #region 自身のクローンを生成する
        /// <summary>
        /// Copies field by field rather than member-wise, so a field added to the class keeps its
        /// constructor default in the clone unless it is copied here too. Any exception is rethrown
        /// as a plain Exception carrying only the prefixed message.
        /// </summary>
        public PrPrintControlData Clone() {
            PrPrintControlData clone;
            // 自身を複製
            try {
                clone = new PrPrintControlData();
                //---------------------------
                // [プロパティのコピー（ここから）]
                //------------------
                clone.PrinterName = this.PrinterName;
                clone.DocumentName = this.DocumentName;
                clone.PassThroughMode = this.PassThroughMode;
                clone.Landscape = this.Landscape;
                clone.Copies = this.Copies;
                clone.DuplexFlag = this.DuplexFlag;
                // PaperSize is a reference type, so a new one is made from name, width and height,
                // and RawKind is copied separately because that constructor does not take it.
                clone.PaperSizeInf = new PaperSize(this.PaperSizeInf.PaperName, this.PaperSizeInf.Width, this.PaperSizeInf.Height);
                clone.PaperSizeInf.RawKind = this.PaperSizeInf.RawKind;
                clone.FixedAspectRatio = this.FixedAspectRatio;
                clone.BindingMarginMode = this.BindingMarginMode;

                clone.BindingMargin = this.BindingMargin;
                clone.FitPrintMode = this.FitPrintMode;
                clone.LayoutCount = LayoutCount;
                clone.BookletMode = this.BookletMode;
                clone.IsAlloc4Horizontal = this.IsAlloc4Horizontal;
                clone.BorderLineFlag = this.BorderLineFlag;
                // Going through the BorderLineColor setter also refreshes BorderLineColorArgb,
                // unless the colour is all zero, in which case the clone keeps black.
                clone.BorderLineColor = this.BorderLineColor;
                // A null UserPrinterSetting leaves the clone with the fresh instance from its
                // constructor rather than null.
                if (this.UserPrinterSetting != null)
                    clone.UserPrinterSetting = this.UserPrinterSetting.Clone();

                // Each page entry is cloned, so changes to the copy's list or entries do not reach
                // the original.
                clone.EmfFiles = new List<PrPrintControlEmfFile>();
                foreach (var i in this.EmfFiles) {
                    clone.EmfFiles.Add(i.Clone());
                }
                //----------
                clone.OriginalPageCount = this.OriginalPageCount;
                clone.Collate = this.Collate;

                //プレビュー用
                clone.DisplayDpiX = this.DisplayDpiX;
                clone.DisplayDpiY = this.DisplayDpiY;
                clone.NeedHardMargin = this.NeedHardMargin;
                clone.BorderLineColor = this.BorderLineColor;
                clone.PreviewResolution = this.PreviewResolution;
                clone.SaveSettings = SaveSettings;
                clone.LayoutLandscape = this.LayoutLandscape;
                clone.IsThumbnail = this.IsThumbnail;
                clone.IsISDKColorOnly = this.IsISDKColorOnly;
                
                //------------------
                // [プロパティのコピー（ここまで）]
                //---------------------------
            } catch (Exception ex) {
                throw new Exception("PrPrintControlData の複製が生成できません。\r\n" + ex.Message);
            }
            return clone;
        }
        #endregion
    }

    /// <summary>
    /// 印刷を行うファイルの情報を格納するクラスです。
    /// </summary>
    [Serializable]
    public class PrPrintControlEmfFile {
        /// <summary>
        /// 印刷するデータのパス
        /// </summary>
        public string path;
        /// <summary>
        /// ページを挿入する
        /// </summary>
        public bool isInsertPage;
        /// <summary>
        /// 画像の回転角度
        /// </summary>
        public int angle;

        /// <summary>
        /// 用紙設定で印刷するかどうか
        /// </summary>
        public bool isPrint = true;

        /// <summary>
        /// Parameterless constructor for XmlSerializer and Clone; path stays null until set.
        /// </summary>
        public PrPrintControlEmfFile() {
        }
        public PrPrintControlEmfFile(string _path) {
            this.path = _path;
        }

        /// <summary>
        /// Copies all four fields; path is a string, so sharing the reference is enough.
        /// </summary>
        public PrPrintControlEmfFile Clone() {
            PrPrintControlEmfFile clone = new PrPrintControlEmfFile();
            clone.angle = this.angle;
            clone.path = this.path;
            clone.isPrint = this.isPrint;
            clone.isInsertPage = this.isInsertPage;
            return clone;
        }
    }

    /// <summary>
    /// プレビューの要素を格納するクラスです。
    /// </summary>
    [Serializable]
    public class PrLinePoint {
        /// <summary>
        /// Both ends default to PointF.Empty, the origin (0, 0).
        /// </summary>
        public PointF startPoint = PointF.Empty;
        public PointF endPoint = PointF.Empty;

        public PrLinePoint() {
        }

        public PrLinePoint(PointF _start, PointF _end) {
            startPoint = _start;
            endPoint = _end;
        }
    }
}
