/*
 * Turns one print job's control data into layout geometry: the usable paper size, binding margins,
 * each page cell's drawing rectangle, and the frame and divider lines for sheets carrying 1, 2, 4
 * or 8 pages. The constructor checks the unit and then reads the printer's hard margins. After
 * that, every query recomputes from m_data and m_hardMargin: mf_GetRealPaperSize feeds
 * mf_GetMargins, mf_GetAreaSize and mf_GetPageSize, and those feed mf_GetEmfImagePoint,
 * GetEmfRectangle and GetBorderLines. Static helpers cover grayscale and opacity drawing, booklet
 * page order, reading an EMF header's bounds, rotation points, and a flipped, scaled coordinate
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 印刷制御データコントロールモジュール
    /// </summary>
    public class PrPrintDataProc
    {
        #region private変数
        /// <summary>
        /// Fixed 2.0-unit shift that GetEmfRectangle adds to both X and Y of every rectangle it
        /// returns, whether or not NeedHardMargin is set. GetBorderLines picks it up too, because
        /// its start point comes from GetEmfRectangle. Separately, mf_GetRealPaperSize removes 4
        /// units from each paper dimension, which is twice this value.
        /// </summary>
        private const float FLT_HARDMARGIN_8473 = 2.0F;       //  上端ハードマージン特殊対応

        /// <summary>
        /// Only the constructor assigns this field here, and it receives the same instance as
        /// m_data.
        /// </summary>
        private PrPrintControlData m_orgData;                   //  元のデータを保持
        /// <summary>
        /// Every geometry method reads its sizes, flags and layout settings from here at call time.
        /// Nothing derived from it is cached in this class, so results follow whatever the control
        /// data holds when each method runs.
        /// </summary>
        private PrPrintControlData m_data;                      //  印刷制御データ
        /// <summary>
        /// Target unit for converted margins and hard margins. The constructor rejects Unknown, and
        /// for Pixel it also requires both DPI values to be non-zero.
        /// </summary>
        private PrUnitType m_unitType;                          //  座標値の単位
        /// <summary>
        /// Display DPI taken from the control data. mf_GetMargins passes the X value when
        /// converting horizontal distances (left, right, mode-7 landscape gutter) and the Y value
        /// for vertical ones (top, bottom, mode-7 portrait gutter).
        /// </summary>
        private float m_dpiX;                                   //  ディスプレイの解像度
        private float m_dpiY;                                   //  ディスプレイの解像度
        /// <summary>
        /// Unprintable printer border per axis, in m_unitType. It is filled by mf_SetHardMargin
        /// during construction (zero for thumbnails) and can be replaced through HardMargin.
        /// mf_GetRealPaperSize subtracts it twice per axis, and mf_GetAreaSize subtracts it twice
        /// more when NeedHardMargin is set, so changing it shifts every size and position computed
        /// afterwards.
        /// </summary>
        private System.Drawing.PointF m_hardMargin;             //  ハードマージン

        /// <summary>
        /// Used by the constructor to record a validation failure, with an "e " prefix, before the
        /// exception is thrown.
        /// </summary>
        private PrOutEventLog m_outlog;                         //  イベント出力
        #endregion

        #region パブリックメソッド
        /// <summary>
        /// コンストラクタです。
        /// ユーザー単位のデータを作成するコンストラクタです。
        /// </summary>
        /// <param name="_data">印刷制御データ</param>
        public PrPrintDataProc( PrPrintControlData _data, PrUnitType _unitType )
            : this( _data, _unitType, true )
        {
        }

        /// <summary>
        /// When true, GetBorderLines pulls its far corner in by one unit on each axis, so the right
        /// and bottom lines sit one unit inside the computed grid. It is read only at the moment
        /// GetBorderLines runs.
        /// </summary>
        private bool m_enableDotPitchFlag = true;
        /// <summary>
        /// When true, base margins, binding distances and the hard margin are multiplied by the
        /// control data's PreviewResolution before or after conversion. The constructor assigns it
        /// before calling mf_SetHardMargin, because that method reads it.
        /// </summary>
        private bool m_bolReflectResolution = true;

        /// <summary>
        /// コンストラクタです。
        /// デバイス単位のデータを作成するコンストラクタです。
        /// </summary>
        /// <param name="_data">印刷制御データ</param>
        /// <param name="_unitType">座標値の単位</param>
        /// <param name="_bolReflectResolution">プレビュー解像度を反映するかどうか</param>
        public PrPrintDataProc( PrPrintControlData _data, PrUnitType _unitType, bool _bolReflectResolution )
        {
            // Order matters here: fields are stored and validated first, then the resolution flag
            // is stored, and only then is the hard margin computed, because mf_SetHardMargin reads
            // both m_data and m_bolReflectResolution.
            m_outlog = new PrOutEventLog( );

            m_orgData = _data;
            m_data = _data;
            m_unitType = _unitType;
            // DPI is copied before the unit checks so the Pixel case can reject a zero on either
            // axis. For Millimetre-style or other known units, a zero DPI is accepted at this
            // point.
            m_dpiX = _data.DisplayDpiX;
            m_dpiY = _data.DisplayDpiY;

            if( m_unitType == PrUnitType.Pixel )
            {
                // Conversions into pixels take these DPI values as input, so a zero on either axis
                // is logged and stops construction with a plain System.Exception carrying the same
                // message.
                if( m_dpiX == 0 || m_dpiY == 0 )
                {
                    string strErrorMessage = "印刷制御データコントロールモジュール（PrPrintDataProc）が" +
                                             "、ピクセル単位で作成されようとしましたが、DPI が指定されていません。";
                    m_outlog.OutLog( "e " + strErrorMessage );
                    throw ( new System.Exception( strErrorMessage ) );
                }
            }
            // Unknown cannot be converted, so construction fails early with a logged error.
            if( m_unitType == PrUnitType.Unknown )
            {
                string strErrorMessage = "印刷制御データコントロールモジュール（PrPrintDataProc）が" +
                                         "、不明な単位で作成されようとしました。";
                m_outlog.OutLog( "e " + strErrorMessage );
                throw ( new System.Exception( strErrorMessage ) );
            }

            //  ハードマージンの設定
            m_bolReflectResolution = _bolReflectResolution;
            // Done last so the hard margin is in place before any size query runs.
            // mf_GetRealPaperSize, and everything built on it, reads m_hardMargin.
            mf_SetHardMargin( _unitType );
        }


        /// <summary>
        /// 印刷用紙の向きを返します。
        /// </summary>
        /// <returns>自動判別の場合は向きを変えて返しますので、
        /// 自動判別でない場合は、そのままの向きを返します。</returns>
        public bool Landscape
        {
            get
            {
                // Compares the oriented, margin-reduced size from mf_GetRealPaperSize, not the raw
                // PaperSizeInf and not m_data.Landscape. For 2-up and 8-up layouts the answer is
                // therefore the opposite of m_data.Landscape, and for other layouts it matches it.
                // A square result reports false.
                System.Drawing.SizeF pageSize = mf_GetRealPaperSize( );

                if( pageSize.Width > pageSize.Height )
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Public switch over m_enableDotPitchFlag. Changing it affects only GetBorderLines calls
        /// made afterwards.
        /// </summary>
        public bool EnableDotPitchFlag
        {
            get
            {
                return ( m_enableDotPitchFlag );
            }
            set
            {
                m_enableDotPitchFlag = value;
            }
        }

        /// <summary>
        /// Exposes m_hardMargin. Assigning it after construction replaces the printer-derived
        /// value, and every later size and position changes with it, since nothing is cached.
        /// </summary>
        public System.Drawing.PointF HardMargin
        {
            get
            {
                return ( m_hardMargin );
            }
            set
            {
                m_hardMargin = value;
            }
        }

        /// <summary>
        /// 指定したページの描画位置を返します。
        /// </summary>
        /// <param name="_pnt">ページ位置</param>
        /// <returns>描画する位置を返します。</returns>
        public System.Drawing.RectangleF GetEmfRectangle( int _pnt, int _emfIndex, bool _enableEmfSize )
        {
            // Computes the drawing rectangle for layout cell _pnt using the EMF at _emfIndex.
            // Paper size yields margins, margins yield the usable area, the area is split into
            // cells, and then the image is fitted into its cell and positioned. Example: an area
            // of 2000 x 3000 with LayoutCount 4 gives cells of 1000 x 1500. _pnt chooses the cell
            // independently of which file _emfIndex names.
            System.Drawing.RectangleF rt = new System.Drawing.RectangleF( 0, 0, 0, 0 );

            //  印刷物の実際の印刷領域を求める
            System.Drawing.SizeF paperSize = mf_GetRealPaperSize( );
            // Margins, including any binding gutter, are recomputed on each call. The same object
            // is used for both the area size and the position, so the two agree.
            PrPrintDataProc.PrPrintMargins margins = mf_GetMargins( );
            System.Drawing.SizeF areaSize = mf_GetAreaSize( paperSize, margins );
            // Cell size: the area minus header and footer heights, divided according to
            // LayoutCount and orientation.
            System.Drawing.SizeF pageSize = mf_GetPageSize( areaSize );

            // File-based sizing applies only when requested and when the file exists on disk;
            // otherwise the rectangle fills the whole cell. Because && short-circuits, File.Exists
            // is reached only with a non-null path.
            if( _enableEmfSize &&
                m_data.EmfFiles[ _emfIndex ].path != null &&
                System.IO.File.Exists( m_data.EmfFiles[ _emfIndex ].path ) )
            {
                // Declared outside the using block so the size can be read while the metafile is
                // open and used after it has been disposed.
                int metafileWidth = 0;
                int metafileHeight = 0;

                // The metafile is opened only to read its size and is disposed before fitting.
                // Only the ratio between width and height influences the result, and only when
                // FixedAspectRatio is set.
                using( System.Drawing.Imaging.Metafile metafile = new System.Drawing.Imaging.Metafile( m_data.EmfFiles[ _emfIndex ].path ) )
                {
                    // Any non-zero angle swaps width and height, treating the image as turned a
                    // quarter turn. For example, a 2100 x 2970 metafile with angle 90 is fitted as
                    // 2970 x 2100. This pairs with GetEmfOutPoints, which maps the image into an
                    // already-turned rectangle.
                    if( m_data.EmfFiles[ _emfIndex ].angle == 0 )
                    {
                        metafileWidth = metafile.Size.Width;
                        metafileHeight = metafile.Size.Height;
                    }
                    else
                    {
                        metafileWidth = metafile.Size.Height;
                        metafileHeight = metafile.Size.Width;
                    }
                }

                // mf_GetEmfImageSize returns the whole page cell when FixedAspectRatio is false.
                rt.Size = mf_GetEmfImageSize( pageSize, metafileWidth, metafileHeight );
            }
            else
            {
                // Without a usable file the image takes the full cell, so the centring in
                // mf_GetEmfImagePoint adds nothing.
                rt.Size = pageSize;
            }
            // Position comes from the cell index _pnt plus centring of the fitted size within the
            // cell. When NeedHardMargin is set, mf_GetEmfImagePoint has already added m_hardMargin
            // once.
            rt.Location = mf_GetEmfImagePoint( _pnt, margins, pageSize, rt.Size );

            // Together with the offset applied in mf_GetEmfImagePoint, this shifts the rectangle
            // by twice m_hardMargin on each axis when NeedHardMargin is set. That matches
            // mf_GetAreaSize, which removes the hard margin twice per axis in the same case.
            if( m_data.NeedHardMargin )
            {
                rt.X += m_hardMargin.X;
                rt.Y += m_hardMargin.Y;
            }

            //  上端ハードマージン特殊対応
            rt.X += FLT_HARDMARGIN_8473;
            rt.Y += FLT_HARDMARGIN_8473;

            // Example: margins of 0, hard margin (10, 10), NeedHardMargin true, LayoutCount 1 and
            // a full-cell image give a location of 10 + 10 + 2 = 22 on each axis, with the size
            // unchanged.
            return ( rt );
        }

        public System.Drawing.RectangleF GetEmfThumbnailRectangle( int _pnt )
        {
            // Thumbnail variant. The cell size is the full PaperSizeInf, with no margins,
            // hard-margin addition here or fixed 2.0 shift, and _pnt selects both the EMF file and
            // the layout position. The metafile's width and height are used as stored.
            System.Drawing.RectangleF rt = new System.Drawing.RectangleF( 0, 0, 0, 0 );

            System.Drawing.Imaging.Metafile emfFile = null;

            // A null path falls back to a rectangle covering the whole paper. Otherwise the
            // metafile is opened just to read its size and is disposed at the end of the using
            // block.
            if( m_data.EmfFiles[ _pnt ].path != null )
            {
                using( emfFile = new System.Drawing.Imaging.Metafile( m_data.EmfFiles[ _pnt ].path ) )
                {
                    // The aspect fit uses the whole paper as the cell, so with FixedAspectRatio
                    // the image is scaled to fit the paper; without it the size is the paper size.
                    rt.Size = mf_GetEmfImageSize( new System.Drawing.SizeF( m_data.PaperSizeInf.Width,
                                                                            m_data.PaperSizeInf.Height ),
                                                  emfFile.Size.Width,
                                                  emfFile.Size.Height );
                }
            }
            else
            {
                rt.Size = new System.Drawing.SizeF( m_data.PaperSizeInf.Width,
                                                    m_data.PaperSizeInf.Height );
            }
            // Passing null margins makes mf_GetEmfImagePoint create a fresh PrPrintMargins whose
            // fields are all 0. Placement then depends only on the hard margin (when
            // NeedHardMargin is set), the cell index, centring and the header height.
            rt.Location = mf_GetEmfImagePoint( _pnt, null, new System.Drawing.SizeF( m_data.PaperSizeInf.Width,
                                                                                      m_data.PaperSizeInf.Height ),
                                               rt.Size );

            return ( rt );
        }

        /// <summary>
        /// 印刷領域の開始位置を返します。
        /// </summary>
        /// <returns></returns>
        public System.Drawing.PointF GetAreaPoint( )
        {
            // Top-left of the printable area, made of just the left and top margins. These include
            // a binding margin from mode 1 or 2, or from mode 5 or 6 when that mode picks the left
            // or top side. The hard margin and the fixed 2.0 shift are not added here.
            PrPrintDataProc.PrPrintMargins margins = mf_GetMargins( );

            return ( new System.Drawing.PointF( margins.left, margins.top ) );
        }

        /// <summary>
        /// 印刷領域の大きさを返します。
        /// </summary>
        /// <returns></returns>
        public System.Drawing.SizeF GetAreaSize( )
        {
            // Area after margins and gutters, further reduced by twice the hard margin per axis
            // when NeedHardMargin is set. Header and footer heights are not removed here, unlike
            // the cell size from mf_GetPageSize.
            System.Drawing.SizeF paperSize = mf_GetRealPaperSize( );
            PrPrintDataProc.PrPrintMargins margins = mf_GetMargins( );

            return ( mf_GetAreaSize( paperSize, margins ) );
        }

        /// <summary>
        /// 枠線データリストを返します。
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<PrLinePoint> GetBorderLines( )
        {
            // Treats the sheet as fully laid out, so GetBorderLines takes its full-grid branch.
            return ( GetBorderLines( m_data.LayoutCount ) );
        }

        public System.Collections.Generic.List<PrLinePoint> GetBorderLines( int _layoutedCount )
        {
            // Builds frame and divider entries for one sheet. _layoutedCount is the number of
            // filled cells: when it equals LayoutCount the full grid is drawn, and when it is
            // smaller only the filled cells are outlined. BorderLineFlag 1 gives interior
            // dividers, 2 adds outer outlines, and 0 gives nothing. Each entry is a pair of
            // points. Most pairs are axis-aligned segments, but some are opposite corners of a
            // region, and the consumer decides how those are drawn.
            System.Collections.Generic.List<PrLinePoint> borderLines = new System.Collections.Generic.List<PrLinePoint>( );

            // Only entries with isPrint set are counted, so a sheet whose files are all excluded
            // from printing gets no lines.
            int emfCount = GetPrintEmfCount( m_data.EmfFiles );

            // Early exit: no lines when borders are off, when no cell is filled, or when nothing
            // is printed.
            if( ( m_data.BorderLineFlag == 0 ) ||//枠線無し
                ( _layoutedCount == 0 ) ||
                ( emfCount == 0 ) )
            {
                return ( borderLines );
            }

            PrPrintDataProc.PrPrintMargins margins = mf_GetMargins( );
            // Cell 0 at full cell size gives the grid origin. It includes the margins, the hard
            // margin (twice when NeedHardMargin is set), the header height and the fixed 2.0
            // shift, so lines start where page rectangles start. Passing false skips the metafile,
            // so no file is opened.
            System.Drawing.RectangleF emfRectangle = GetEmfRectangle( 0, 0, false );

            // Every line below is expressed relative to this origin and to endPoint, using
            // fractions of the area width and height.
            System.Drawing.PointF startPoint = new System.Drawing.PointF( emfRectangle.X, emfRectangle.Y );

            System.Drawing.SizeF areaSize = GetAreaSize( );
            // Header and footer heights come off the height so lines span only the page cells,
            // matching the cell height in mf_GetPageSize.
            areaSize.Height -= ( mf_GetHeaderHeight( ) + mf_GetFooterHeight( ) );
            // The far corner adds the gutters back, because the area size excludes them while the
            // grid spans all cells plus the gap between them. Example: start (22, 22), area 1000 x
            // 1400 and centerHorizontal 40 give an end of (1022, 1462).
            System.Drawing.PointF endPoint = new System.Drawing.PointF( startPoint.X + areaSize.Width + margins.centerVertical,
                                                                        startPoint.Y + areaSize.Height + margins.centerHorizontal );


            // With dot pitch on, the end in that example becomes (1021, 1461), keeping the right
            // and bottom lines one unit inside.
            if( m_enableDotPitchFlag )
            {
                endPoint.X -= 1;
                endPoint.Y -= 1;
            }


            // Full sheet: the outer frame comes first (flag 2 only), then the dividers for
            // LayoutCount, which are added whenever the flag is non-zero.
            if( m_data.LayoutCount == _layoutedCount )
            {
                if( m_data.BorderLineFlag == 2 )
                {
                    // Binding mode 7 puts a gutter between the two halves, so the frame is drawn
                    // as six segments that break at the gutter instead of as one corner-to-corner
                    // entry. The gap equals the centerHorizontal or centerVertical value that mode
                    // 7 fills in mf_GetMargins.
                    if( ( m_data.BindingMarginMode == 7 ) && ( m_data.BindingMargin != 0 ) )
                    {
                        // Landscape stacks the halves vertically, so the left and right sides
                        // break between H/2 and H/2 plus centerHorizontal. Example: start Y 22,
                        // area height 1400 and gutter 40 make the left side run from 22 to 722,
                        // then from 762 to the end.
                        if( m_data.Landscape == true )//横の場合
                        {
                            //左線
                            borderLines.Add( new PrLinePoint( startPoint,
                                                              new System.Drawing.PointF( startPoint.X,
                                                                                         startPoint.Y + areaSize.Height / 2 ) ) );

                            borderLines.Add( new PrLinePoint( new System.Drawing.PointF( startPoint.X,
                                                                                         startPoint.Y + areaSize.Height / 2 + margins.centerHorizontal ),
                                                              new System.Drawing.PointF( startPoint.X,
                                                                                         endPoint.Y ) ) );

                            // Top and bottom edges span the full width, because in this
                            // orientation the gutter runs horizontally and does not cross them.
                            borderLines.Add( new PrLinePoint( startPoint,
                                                              new PointF( endPoint.X,//上線
                                                                          startPoint.Y ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,//下線
                                                                     endPoint.Y ),
                                                              endPoint ) );

                            // The right side breaks at the same two heights as the left side, so
                            // both sides leave the gutter open.
                            borderLines.Add( new PrLinePoint( new System.Drawing.PointF( endPoint.X,//右線
                                                                                         startPoint.Y ),
                                                              new System.Drawing.PointF( endPoint.X,
                                                                                         startPoint.Y + areaSize.Height / 2 ) ) );

                            borderLines.Add( new PrLinePoint( new System.Drawing.PointF( endPoint.X,//右線
                                                                                         startPoint.Y + areaSize.Height / 2 + margins.centerHorizontal ),
                                                              endPoint ) );
                        }
                        else//縦の場合
                        {
                            // Portrait places the halves side by side, so the top and bottom edges
                            // break between W/2 and W/2 plus centerVertical, while the left and
                            // right sides run full height.
                            borderLines.Add( new PrLinePoint( startPoint,//上線
                                                              new System.Drawing.PointF( startPoint.X + areaSize.Width / 2,
                                                                                         startPoint.Y ) ) );
                            borderLines.Add( new PrLinePoint( new System.Drawing.PointF( startPoint.X + areaSize.Width / 2 + margins.centerVertical,
                                                                                         startPoint.Y ),
                                                              new System.Drawing.PointF( endPoint.X,
                                                                                         startPoint.Y ) ) );

                            borderLines.Add( new PrLinePoint( startPoint,
                                                              new PointF( startPoint.X,//左線
                                                                          endPoint.Y ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( endPoint.X,//右線
                                                                          startPoint.Y ),
                                                              endPoint ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,//下線
                                                                          endPoint.Y ),
                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                          endPoint.Y ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2 + margins.centerVertical,
                                                                          endPoint.Y ),
                                                              endPoint ) );
                        }
                    }
                    else
                    {
                        // Without a mode-7 gutter the frame is a single entry whose two points are
                        // the grid's opposite corners, not a segment.
                        borderLines.Add( new PrLinePoint( startPoint, new PointF( endPoint.X, endPoint.Y ) ) );
                    }
                }

                // Dividers for the full grid. LayoutCount 1 has no case, so a 1-up sheet gets only
                // the flag-2 frame, and flag 1 on a 1-up sheet returns an empty list.
                switch( m_data.LayoutCount )
                {
                    case 2:
                        {
                            if( m_data.Landscape == true )//横の場合
                            {
                                // 2-up Landscape: one horizontal divider at mid-height, matching
                                // the stacked cells from mf_GetPageSize and mf_GetEmfImagePoint.
                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                  new PointF( endPoint.X,
                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                //製本のじのしの場合
                                if( ( m_data.BindingMarginMode == 7 ) && ( margins.centerHorizontal != 0 ) )
                                {
                                    // With a mode-7 gutter, a second divider marks the far side of
                                    // the gap so both halves get a closed edge. This test checks
                                    // the gutter's computed size, not BindingMargin.
                                    borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                  startPoint.Y + areaSize.Height / 2 + margins.centerHorizontal ),
                                                                      new PointF( endPoint.X,
                                                                                  startPoint.Y + areaSize.Height / 2 + margins.centerHorizontal ) ) );
                                }
                            }
                            else
                            {
                                // 2-up portrait: one vertical divider at mid-width, plus a second
                                // one past the gutter in binding mode 7.
                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                              startPoint.Y ),
                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                              endPoint.Y ) ) );
                                //製本のじのしの場合
                                if( ( m_data.BindingMarginMode == 7 ) && ( margins.centerVertical != 0 ) )
                                {
                                    borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2 + margins.centerVertical,
                                                                                  startPoint.Y ),
                                                                      new PointF( startPoint.X + areaSize.Width / 2 + margins.centerVertical,
                                                                                  endPoint.Y ) ) );
                                }
                            }
                        }
                        break;
                    case 4:
                        // 4-up: one vertical and one horizontal line through the centre split the
                        // area into quarters. The same lines serve both IsAlloc4Horizontal orders,
                        // because only the fill order differs.
                        borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                      startPoint.Y ),
                                                          new PointF( startPoint.X + areaSize.Width / 2,
                                                                      endPoint.Y ) ) );
                        borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                      startPoint.Y + areaSize.Height / 2 ),
                                                          new PointF( endPoint.X,
                                                                      startPoint.Y + areaSize.Height / 2 ) ) );
                        break;
                    case 8:
                        // 8-up Landscape is 2 columns by 4 rows: a vertical centre line plus
                        // horizontal lines at 1/4, 2/4 and 3/4 of the height.
                        if( m_data.Landscape == true )//横の場合
                        {
                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                          startPoint.Y ),
                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                          endPoint.Y ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                          startPoint.Y + areaSize.Height * 1 / 4 ),
                                                              new PointF( endPoint.X,
                                                                          startPoint.Y + areaSize.Height * 1 / 4 ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                          startPoint.Y + areaSize.Height * 2 / 4 ),
                                                              new PointF( endPoint.X,
                                                                          startPoint.Y + areaSize.Height * 2 / 4 ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                          startPoint.Y + areaSize.Height * 3 / 4 ),
                                                              new PointF( endPoint.X,
                                                                          startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                        }
                        else//縦の場合
                        {
                            // 8-up portrait is 4 columns by 2 rows: a horizontal centre line plus
                            // vertical lines at 1/4, 2/4 and 3/4 of the width.
                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                          startPoint.Y + areaSize.Height / 2 ),
                                                              new PointF( endPoint.X,
                                                                          startPoint.Y + areaSize.Height / 2 ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 1 / 4,
                                                                          startPoint.Y ),
                                                              new PointF( startPoint.X + areaSize.Width * 1 / 4,
                                                                          endPoint.Y ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 2 / 4,
                                                                          startPoint.Y ),
                                                              new PointF( startPoint.X + areaSize.Width * 2 / 4,
                                                                          endPoint.Y ) ) );

                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                          startPoint.Y ),
                                                              new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                          endPoint.Y ) ) );
                        }
                        break;
                }
            }
            else
            {
                // Partial sheet: lines go only around the cells filled so far, in the fill order
                // that mf_GetEmfImagePoint assigns. Combinations that have no case below, such as
                // LayoutCount 1, add nothing.
                switch( m_data.LayoutCount )
                {
                    case 2:
                        {
                            // 2-up with one page: flag 2 outlines the first half by opposite
                            // corners, which is the top half when Landscape and the left half
                            // otherwise. Flag 1 draws only the centre divider.
                            if( m_data.BorderLineFlag == 2 )
                            {
                                if( m_data.Landscape == true )//横の場合
                                {
                                    borderLines.Add( new PrLinePoint( startPoint,
                                                                      new PointF( endPoint.X,
                                                                                  startPoint.Y + areaSize.Height / 2 ) ) );
                                }
                                else
                                {
                                    borderLines.Add( new PrLinePoint( startPoint,
                                                                      new PointF( startPoint.X + areaSize.Width / 2,
                                                                                  endPoint.Y ) ) );
                                }
                            }
                            else if( m_data.BorderLineFlag == 1 )
                            {
                                if( m_data.Landscape == true )//横の場合
                                {
                                    borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                  startPoint.Y + areaSize.Height / 2 ),
                                                                      new PointF( endPoint.X,
                                                                                  startPoint.Y + areaSize.Height / 2 ) ) );
                                }
                                else
                                {
                                    borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                  startPoint.Y ),
                                                                      new PointF( startPoint.X + areaSize.Width / 2,
                                                                                  endPoint.Y ) ) );
                                }
                            }
                        }
                        break;
                    case 4:
                        {
                            // 4-up with 1 to 3 filled cells. A count equal to LayoutCount never
                            // reaches here, because it takes the full branch.
                            switch( _layoutedCount )
                            {
                                case 1:
                                    {
                                        // One cell: flag 2 outlines the top-left quarter corner to
                                        // corner, and flag 1 draws that quarter's bottom and right
                                        // edges.
                                        if( m_data.BorderLineFlag == 2 )
                                        {
                                            borderLines.Add( new PrLinePoint( startPoint,
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                        }
                                        else if( m_data.BorderLineFlag == 1 )
                                        {
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );

                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                        }
                                    }
                                    break;
                                case 2:
                                    {
                                        if( m_data.BorderLineFlag == 2 )
                                        {

                                            // With horizontal allocation, cells 0 and 1 form the
                                            // top row, so the outline is the top half with a
                                            // divider at W/2. The far corner here sits one more
                                            // unit inside endPoint.
                                            if( m_data.IsAlloc4Horizontal == true )//横方向に割付
                                            {
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                            else//縦方向に割付
                                            {
                                                // With vertical allocation, cells 0 and 1 form the
                                                // left column, so the outline is the left half with
                                                // a divider at H/2, again one unit inside endPoint.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              endPoint.Y - 1 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                        }
                                        else if( m_data.BorderLineFlag == 1 )
                                        {

                                            // Flag 1 with two cells draws a full-width line at H/2
                                            // and a divider at W/2 in the top half, whichever
                                            // allocation order is set.
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                      startPoint.Y + areaSize.Height / 2 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                        }
                                    }
                                    break;
                                case 3:
                                    {
                                        // Three cells: both allocation orders fill top-left,
                                        // top-right and bottom-left, leaving bottom-right empty,
                                        // so one L-shaped outline serves both. Flag 2 adds the
                                        // outer edges piece by piece: the top, the bottom of the
                                        // left half, the left side and the upper half of the right
                                        // side.
                                        if( m_data.BorderLineFlag == 2 )
                                        {
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          endPoint.Y - 1 ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          endPoint.Y - 1 ) ) );

                                            borderLines.Add( new PrLinePoint( startPoint,
                                                                              new PointF( startPoint.X,
                                                                                          endPoint.Y ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( endPoint.X - 1,
                                                                                          startPoint.Y ),
                                                                              new PointF( endPoint.X - 1,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                        }
                                        // These full centre lines are added for flag 1 and flag 2
                                        // alike, and they also close the edges next to the empty
                                        // bottom-right quarter.
                                        borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                      startPoint.Y + areaSize.Height / 2 ),
                                                                          new PointF( endPoint.X,
                                                                                      startPoint.Y + areaSize.Height / 2 ) ) );

                                        borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                      startPoint.Y ),
                                                                          new PointF( startPoint.X + areaSize.Width / 2,
                                                                                      endPoint.Y ) ) );
                                    }
                                    break;
                            }
                        }
                        break;
                    case 8:
                        {
                            // 8-up Landscape fills 2 columns by 4 rows, row by row: cell k sits in
                            // column k % 2 and row k / 2. Each case outlines the first k cells,
                            // with rows H/4 tall and columns W/2 wide.
                            if( m_data.Landscape == true )//横の場合
                            {
                                switch( _layoutedCount )
                                {
                                    case 1:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // One cell: flag 2 outlines the top-left cell corner
                                                // to corner, and flag 1 draws its bottom edge at H/4
                                                // and its right edge at W/2.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height * 1 / 4 ) ) );
                                            }
                                            else if( m_data.BorderLineFlag == 1 )
                                            {
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height * 1 / 4 ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height * 1 / 4 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height * 1 / 4 ) ) );
                                            }
                                        }
                                        break;
                                    case 2:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Two cells fill the top row. Flag 2 outlines that
                                                // row to one unit inside endPoint, with a divider at
                                                // W/2. Flag 1 draws the row's bottom edge across the
                                                // full width and the same divider.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );
                                            }
                                            else if( m_data.BorderLineFlag == 1 )
                                            {
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );
                                            }
                                        }
                                        break;
                                    case 3:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Three cells: flag 2 adds the top edge, the left
                                                // side down to H/2 and the right side down to H/4.
                                                // All flags then add the column divider down to H/2,
                                                // the full-width line at H/4 and a half-width line
                                                // at H/2 under the third cell.
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( endPoint.X - 1,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );
                                            }
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );

                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height * 1 / 4 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height * 1 / 4 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height * 2 / 4 ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height * 2 / 4 ) ) );
                                        }
                                        break;
                                    case 4:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Four cells fill the top two rows. Flag 2 outlines
                                                // them corner to corner, with the divider and the
                                                // H/4 row line. Flag 1 draws the divider and the
                                                // lines at H/4 and H/2.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );
                                            }
                                            else if( m_data.BorderLineFlag == 1 )
                                            {
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                        }
                                        break;
                                    case 5:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Five cells: flag 2 adds the top, the left side
                                                // down to 3H/4 and the right side down to H/2. All
                                                // flags then add the divider down to 3H/4, full
                                                // lines at H/4 and H/2, and a left-half line at 3H/4
                                                // under the fifth cell.
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( endPoint.X - 1,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 4 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 4 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height * 3 / 4 ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                                        }
                                        break;
                                    case 6:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Six cells fill three rows. Flag 2 outlines them
                                                // down to 3H/4, with the divider and the H/4 and H/2
                                                // row lines. Flag 1 draws a divider down to H/2 and
                                                // full lines at H/4, H/2 and 3H/4.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                            else if( m_data.BorderLineFlag == 1 )
                                            {
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 4 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height * 3 / 4 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                                            }
                                        }
                                        break;
                                    case 7:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Seven cells leave only the bottom-right cell
                                                // empty. Flag 2 adds the top, the left-half bottom
                                                // one unit above endPoint, the left side, and the
                                                // right side down to 3H/4. All flags add the full
                                                // divider and the three row lines.
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              endPoint.Y - 1 ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              endPoint.Y - 1 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X,
                                                                                              endPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( endPoint.X - 1,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                                            }
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          endPoint.Y ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 4 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 4 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height * 3 / 4 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height * 3 / 4 ) ) );
                                        }
                                        break;
                                }
                            }
                            else//縦の場合
                            {
                                // 8-up portrait fills 4 columns by 2 rows: cell k sits in column k
                                // % 4 and row k / 4, each cell W/4 wide and H/2 tall.
                                switch( _layoutedCount )
                                {
                                    case 1:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // One cell: flag 2 outlines the top-left cell corner
                                                // to corner, and flag 1 draws its bottom edge at H/2
                                                // and its right edge at W/4.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                            else if( m_data.BorderLineFlag == 1 )
                                            {
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                        }
                                        break;
                                    case 2:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Two cells: flag 2 outlines them out to (W/2, H/2)
                                                // with a divider at W/4. Flag 1 draws their shared
                                                // bottom edge and right edges at W/4 and W/2.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                            else if( m_data.BorderLineFlag == 1 )
                                            {
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                        }
                                        break;
                                    case 3:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Three cells: flag 2 outlines them out to (3W/4,
                                                // H/2) with dividers at W/4 and W/2. Flag 1 draws
                                                // the bottom edge as far as 3W/4 and right edges at
                                                // W/4, W/2 and 3W/4.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                            else if( m_data.BorderLineFlag == 1 )
                                            {
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                                  new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                        }
                                        break;
                                    case 4:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Four cells fill the top row. Flag 2 outlines it to
                                                // one unit inside endPoint with three dividers. Flag
                                                // 1 draws the full-width H/2 line and the same three
                                                // dividers.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                            else if( m_data.BorderLineFlag == 1 )
                                            {
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ),
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );

                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }
                                        }
                                        break;
                                    case 5:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Five cells: flag 2 adds the top, the bottom of the
                                                // first lower cell one unit above endPoint, the left
                                                // side and the upper half of the right side. All
                                                // flags add the centre line, a full-height divider
                                                // at W/4, and top-row dividers at W/2 and 3W/4.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              endPoint.Y - 1 ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 4,
                                                                                              endPoint.Y - 1 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X,
                                                                                              endPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( endPoint.X - 1,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }

                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 4,
                                                                                          endPoint.Y ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                        }
                                        break;
                                    case 6:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Six cells follow the five-cell pattern, except the
                                                // bottom edge reaches W/2 and the W/2 divider runs
                                                // full height, closing the sixth cell.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              endPoint.Y - 1 ),
                                                                                  new PointF( startPoint.X + areaSize.Width / 2,
                                                                                              endPoint.Y - 1 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X,
                                                                                              endPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( endPoint.X - 1,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }

                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 4,
                                                                                          endPoint.Y ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          endPoint.Y ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                        }
                                        break;
                                    case 7:
                                        {
                                            if( m_data.BorderLineFlag == 2 )
                                            {
                                                // Seven cells: the bottom edge reaches 3W/4 and all
                                                // three dividers run full height, so only the
                                                // bottom-right cell stays open.
                                                borderLines.Add( new PrLinePoint( startPoint,
                                                                                  new PointF( endPoint.X,
                                                                                              startPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              endPoint.Y - 1 ),
                                                                                  new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                              endPoint.Y - 1 ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                              startPoint.Y ),
                                                                                  new PointF( startPoint.X,
                                                                                              endPoint.Y ) ) );
                                                borderLines.Add( new PrLinePoint( new PointF( endPoint.X - 1,
                                                                                              startPoint.Y ),
                                                                                  new PointF( endPoint.X - 1,
                                                                                              startPoint.Y + areaSize.Height / 2 ) ) );
                                            }

                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ),
                                                                              new PointF( endPoint.X,
                                                                                          startPoint.Y + areaSize.Height / 2 ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 4,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 4,
                                                                                          endPoint.Y ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width / 2,
                                                                                          endPoint.Y ) ) );
                                            borderLines.Add( new PrLinePoint( new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                          startPoint.Y ),
                                                                              new PointF( startPoint.X + areaSize.Width * 3 / 4,
                                                                                          endPoint.Y ) ) );
                                        }
                                        break;
                                }
                            }
                        }
                        break;
                }
            }
            // The list can still be empty here, for example when _layoutedCount has no case for
            // the current LayoutCount.
            return ( borderLines );
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// 印刷用紙のサイズを返します。
        /// プリンターに設定されている向きより判別して返しますので、
        /// 向き設定が自動の場合に面付けの 2 or 8 しか対応していな場合、
        /// サイズは向きが違うものを返します。
        /// </summary>
        /// <returns>印刷用紙のサイズを返します。</returns>
        private System.Drawing.SizeF mf_GetRealPaperSize( )
        {
            // Both sides are set in every branch below, and the four nested tests cover every
            // combination of paper shape, orientation and layout.
            System.Drawing.SizeF realPaperSize = new System.Drawing.SizeF( 0.0F, 0.0F );
            // Usable paper is PaperSizeInf minus both hard margins and a further 4 units per axis.
            // Example: 2100 x 2970 with hard margin (10, 10) gives 2076 x 2946.
            System.Drawing.SizeF paperSize = new System.Drawing.SizeF( m_data.PaperSizeInf.Width - m_hardMargin.X * 2- 4,
                                                                        m_data.PaperSizeInf.Height - m_hardMargin.Y * 2 - 4 );
            // Net effect of the branches: for LayoutCount 2 and 8 the long side runs across when
            // m_data.Landscape is false, and for other layouts when it is true. Example: with
            // Landscape true, 2076 x 2946 stays 2076 x 2946 for 2-up but becomes 2946 x 2076 for
            // 4-up.
            if( paperSize.Width > paperSize.Height )
            {
                if( m_data.Landscape == true )//横プリンターの方向（横置き）
                {
                    if( ( m_data.LayoutCount == 2 ) || ( m_data.LayoutCount == 8 ) )
                    {
                        realPaperSize.Height = paperSize.Width;
                        realPaperSize.Width = paperSize.Height;
                    }
                    else
                    {
                        realPaperSize.Width = paperSize.Width;
                        realPaperSize.Height = paperSize.Height;
                    }
                }
                else//縦プリンターの方向（縦置き）
                {
                    // Printer in portrait with a wide measured sheet: 2-up and 8-up keep it wide,
                    // while other layouts swap it to tall.
                    if( ( m_data.LayoutCount == 2 ) || ( m_data.LayoutCount == 8 ) )
                    {
                        realPaperSize.Width = paperSize.Width;
                        realPaperSize.Height = paperSize.Height;
                    }
                    else
                    {
                        realPaperSize.Height = paperSize.Width;
                        realPaperSize.Width = paperSize.Height;
                    }
                }
            }
            else//縦プリンターの方向（縦置き）
            {
                // Tall measured sheet in landscape: 2-up and 8-up keep it tall, while other
                // layouts swap it to wide.
                if( m_data.Landscape == true )//横プリンターの方向（横置き）
                {
                    if( ( m_data.LayoutCount == 2 ) || ( m_data.LayoutCount == 8 ) )
                    {
                        realPaperSize.Width = paperSize.Width;
                        realPaperSize.Height = paperSize.Height;
                    }
                    else
                    {
                        realPaperSize.Height = paperSize.Width;
                        realPaperSize.Width = paperSize.Height;
                    }
                }
                else
                {
                    if( ( m_data.LayoutCount == 2 ) || ( m_data.LayoutCount == 8 ) )
                    {
                        realPaperSize.Height = paperSize.Width;
                        realPaperSize.Width = paperSize.Height;
                    }
                    else
                    {
                        realPaperSize.Width = paperSize.Width;
                        realPaperSize.Height = paperSize.Height;
                    }
                }
            }
            // Equal sides come out the same whether or not they are swapped, so a square sheet
            // reads as not landscape in the Landscape property.
            return ( realPaperSize );
        }

        /// <summary>
        /// 印刷領域を取得します。
        /// </summary>
        /// <param name="_paperSize">印刷用紙のサイズです。</param>
        /// <returns>印刷領域を返します。</returns>
        private System.Drawing.SizeF mf_GetAreaSize( System.Drawing.SizeF _paperSize, PrPrintDataProc.PrPrintMargins _margins )
        {
            // NeedHardMargin removes the hard margin again, on top of the removal in
            // mf_GetRealPaperSize, matching the twice-m_hardMargin offset that GetEmfRectangle
            // applies to positions. Example: 2946 x 2076 paper, zero margins and hard margin (10,
            // 10) give 2926 x 2056.
            if( m_data.NeedHardMargin )
            {
                return ( new System.Drawing.SizeF( _paperSize.Width - _margins.left - _margins.right - _margins.centerVertical - m_hardMargin.X * 2,
                                                    _paperSize.Height - _margins.top - _margins.bottom - _margins.centerHorizontal - m_hardMargin.Y * 2 ) );
            }
            else
            {
                // Each gutter is removed from the axis it lies across: centerVertical from the
                // width and centerHorizontal from the height.
                return ( new System.Drawing.SizeF( _paperSize.Width - _margins.left - _margins.right - _margins.centerVertical,
                                                    _paperSize.Height - _margins.top - _margins.bottom - _margins.centerHorizontal ) );
            }
        }

        /// <summary>
        /// ページ領域を取得します。
        /// </summary>
        /// <param name="_areaSize">印刷領域です。</param>
        /// <returns>ページ領域を返します。</returns>
        private System.Drawing.SizeF mf_GetPageSize( System.Drawing.SizeF _areaSize )
        {
            // Cell size for one page. A LayoutCount other than 1, 2, 4 or 8 matches no case and
            // returns (0, 0).
            System.Drawing.SizeF rSize = new System.Drawing.SizeF( 0, 0 );

            // SizeF is a struct, so this changes only the local copy and the caller's area is
            // unaffected. Header and footer heights are currently 0.
            _areaSize.Height -= ( mf_GetHeaderHeight( ) + mf_GetFooterHeight( ) );
            switch( m_data.LayoutCount )
            {
                case 1:
                    rSize.Width = _areaSize.Width;
                    rSize.Height = _areaSize.Height;
                    break;
                case 2:
                    // 2-up Landscape stacks two full-width cells, and otherwise they sit side by
                    // side. Example: an area of 2000 x 3000 gives 2000 x 1500 or 1000 x 3000.
                    if( m_data.Landscape == true )
                    {
                        rSize.Width = _areaSize.Width;
                        rSize.Height = _areaSize.Height / 2;
                    }
                    else
                    {
                        rSize.Width = _areaSize.Width / 2;
                        rSize.Height = _areaSize.Height;
                    }
                    break;
                case 4:
                    // 4-up halves both axes regardless of orientation or allocation order.
                    // Example: 2000 x 3000 gives 1000 x 1500.
                    rSize.Width = _areaSize.Width / 2;
                    rSize.Height = _areaSize.Height / 2;
                    break;
                case 8:
                    // 8-up Landscape gives 2 columns by 4 rows, and portrait gives 4 by 2.
                    // Example: 2000 x 3000 gives 1000 x 750 or 500 x 1500.
                    if( m_data.Landscape == true )
                    {
                        rSize.Width = _areaSize.Width / 2;
                        rSize.Height = _areaSize.Height / 4;
                    }
                    else
                    {
                        rSize.Width = _areaSize.Width / 4;
                        rSize.Height = _areaSize.Height / 2;
                    }
                    break;
            }
            return ( rSize );
        }

        /// <summary>
        /// EMF をページサイズに収めた大きさを返します。
        /// </summary>
        /// <param name="_pageSize">ページサイズです。</param>
        /// <param name="_metafileWidth">EMF の大きさです。</param>
        /// <param name="_metafileHeight">EMF の大きさです。</param>
        /// <returns>大きさを返します。</returns>
        private System.Drawing.SizeF mf_GetEmfImageSize( System.Drawing.SizeF _pageSize, int _metafileWidth, int _metafileHeight )
        {
            // When FixedAspectRatio is set, fits the image inside the cell while keeping its
            // proportions: the side that would overflow is clamped to the cell and the other side
            // is scaled.
            System.Drawing.SizeF rSize = new System.Drawing.SizeF( 0.0F, 0.0F );

            if( m_data.FixedAspectRatio == true )
            {
                // Ratios are computed in double so the integer metafile dimensions are not divided
                // with integer division.
                double aspectPageRate = (double)_pageSize.Width / (double)_pageSize.Height;
                double aspectMetafileRate = (double)_metafileWidth / (double)_metafileHeight;
                // If the cell is relatively wider than the image, the heights are matched.
                // Example: a cell of 1000 x 750 (1.333) and a metafile of 2100 x 2970 (about
                // 0.707) give about 530 x 750.
                if( aspectPageRate > aspectMetafileRate )
                {
                    rSize.Width = (float)( _pageSize.Height * aspectMetafileRate );
                    rSize.Height = _pageSize.Height;
                }
                else
                {
                    // Otherwise the widths are matched. Example: a cell of 1000 x 1500 (0.667) and
                    // a metafile of 2970 x 2100 (about 1.414) give 1000 x about 707.
                    rSize.Height = (float)( _pageSize.Width / aspectMetafileRate );
                    rSize.Width = _pageSize.Width;
                }
            }
            else
            {
                rSize = _pageSize;
            }
            return ( rSize );
        }

        /// <summary>
        /// EMF 描画領域の開始位置を返します。
        /// </summary>
        /// <param name="_pnt">順番です。</param>
        /// <param name="_margins">マージンです。</param>
        /// <param name="_pageSize">ページサイズです。</param>
        /// <param name="_emfAreaSize">EMF の大きさです。</param>
        /// <returns>開始位置を返します。</returns>
        private System.Drawing.PointF mf_GetEmfImagePoint( int _pnt, PrPrintDataProc.PrPrintMargins _margins, System.Drawing.SizeF _pageSize, System.Drawing.SizeF _emfAreaSize )
        {
            // Thumbnail callers pass null, and a fresh PrPrintMargins has every field at 0.
            if( _margins == null )
            {
                _margins = new PrPrintMargins( );
            }
            // Starts at the margins, adds the hard margin if needed, centres the image within its
            // cell, then steps across to the cell for _pnt.
            PointF rPoint = new PointF( _margins.left, _margins.top );

            if( m_data.NeedHardMargin )
            {
                rPoint.X = rPoint.X + m_hardMargin.X;
                rPoint.Y = rPoint.Y + m_hardMargin.Y;
            }

            // Every case centres first by adding half the spare width and height. Example: a 1000
            // x 750 cell holding a 530 x 750 image adds 235 to X and 0 to Y. A LayoutCount with no
            // case adds neither centring nor a cell offset.
            switch( m_data.LayoutCount )
            {
                case 1:
                    rPoint.X += ( ( _pageSize.Width - _emfAreaSize.Width ) / 2 );
                    rPoint.Y += ( ( _pageSize.Height - _emfAreaSize.Height ) / 2 );
                    break;
                case 2:
                    rPoint.X += ( ( _pageSize.Width - _emfAreaSize.Width ) / 2 );
                    rPoint.Y += ( ( _pageSize.Height - _emfAreaSize.Height ) / 2 );
                    // An odd _pnt is the second cell. It moves down by one cell plus the gutter
                    // when Landscape, and right by one cell plus the gutter otherwise. Example: a
                    // cell height of 1400 and a gutter of 40 put cell 1 1440 below cell 0.
                    if( ( _pnt % m_data.LayoutCount ) != 0 )
                    {
                        if( m_data.Landscape == true )//横の場合
                        {
                            rPoint.Y += _pageSize.Height + _margins.centerHorizontal;
                        }
                        else
                        {
                            rPoint.X += _pageSize.Width + _margins.centerVertical;
                        }
                    }
                    break;
                case 4:
                    rPoint.X += ( ( _pageSize.Width - _emfAreaSize.Width ) / 2 );
                    rPoint.Y += ( ( _pageSize.Height - _emfAreaSize.Height ) / 2 );

                    // Horizontal allocation fills rows first: 0 top-left, 1 top-right, 2
                    // bottom-left, 3 bottom-right. Indexes wrap every four, so 5 lands where 1
                    // does.
                    if( m_data.IsAlloc4Horizontal == true )
                    {
                        if( ( _pnt % m_data.LayoutCount ) > 1 )
                        {
                            rPoint.Y += _pageSize.Height;
                        }
                        if( ( _pnt % 2 ) != 0 )
                        {
                            rPoint.X += _pageSize.Width;
                        }
                    }
                    else
                    {
                        // Vertical allocation fills columns first: 0 top-left, 1 bottom-left, 2
                        // top-right, 3 bottom-right. In 4-up no gutter is added in either order.
                        if( ( _pnt % 2 ) != 0 )
                        {
                            rPoint.Y += _pageSize.Height;
                        }
                        if( ( _pnt % m_data.LayoutCount ) > 1 )
                        {
                            rPoint.X += _pageSize.Width;
                        }
                    }
                    break;
                case 8:
                    rPoint.X += ( ( _pageSize.Width - _emfAreaSize.Width ) / 2 );
                    rPoint.Y += ( ( _pageSize.Height - _emfAreaSize.Height ) / 2 );

                    // Landscape: 2 columns by 4 rows, row-major. Example: _pnt 5 lands in column 5
                    // % 2 = 1 and row (5 % 8) / 2 = 2.
                    if( m_data.Landscape == true )
                    {
                        if( ( _pnt % 2 ) != 0 )
                        {
                            rPoint.X += _pageSize.Width;
                        }
                        if( _pnt > 1 )
                        {
                            // The parenthesised division is integer division, so the row is whole
                            // before it is multiplied by the cell height. For cells 0 and 1 the
                            // skipped term would be zero anyway.
                            rPoint.Y += ( _pageSize.Height * ( ( _pnt % 8 ) / 2 ) );
                        }
                    }
                    else
                    {
                        // Portrait: 4 columns by 2 rows, row-major. Example: _pnt 6 is in row 1
                        // because 6 % 8 > 3, and in column 6 % 4 = 2, so it moves two cell widths
                        // right.
                        if( ( _pnt % 8 ) > 3 )
                        {
                            rPoint.Y += _pageSize.Height;
                        }
                        if( ( _pnt % 4 ) != 0 )
                        {
                            rPoint.X += ( _pageSize.Width * ( _pnt % 4 ) );
                        }
                    }
                    break;
            }

            // The header height is added last, for every layout, and is currently 0.
            rPoint.Y += mf_GetHeaderHeight( );
            return ( rPoint );
        }


        /// <summary>
        /// 印刷可能領域を取得します。
        /// 設定されているマージンを適応します。
        /// </summary>
        private PrPrintDataProc.PrPrintMargins mf_GetMargins( )
        {
            // Builds margins fresh on each call: a base margin per side from converting a zero
            // value, then any binding distance added to one side or to the central gutter.
            PrPrintMargins margins = new PrPrintMargins( );

            // Without resolution reflection the plain value is converted; with it, the value is
            // first multiplied by PreviewResolution. Top and bottom use the Y DPI, left and right
            // use the X DPI, and each result is truncated to int.
            if( m_bolReflectResolution == false )
            {
                margins.top = (int)PrCommon.PrUnitConverter.mm2other( 0, m_unitType, m_dpiY );
                margins.bottom = (int)PrCommon.PrUnitConverter.mm2other( 0, m_unitType, m_dpiY );
                margins.left = (int)PrCommon.PrUnitConverter.mm2other( 0, m_unitType, m_dpiX );
                margins.right = (int)PrCommon.PrUnitConverter.mm2other( 0, m_unitType, m_dpiX );
            }
            else
            {
                margins.top = (int)PrCommon.PrUnitConverter.mm2other( 0 * m_data.PreviewResolution, m_unitType, m_dpiY );
                margins.bottom = (int)PrCommon.PrUnitConverter.mm2other( 0 * m_data.PreviewResolution, m_unitType, m_dpiY );
                margins.left = (int)PrCommon.PrUnitConverter.mm2other( 0 * m_data.PreviewResolution, m_unitType, m_dpiX );
                margins.right = (int)PrCommon.PrUnitConverter.mm2other( 0 * m_data.PreviewResolution, m_unitType, m_dpiX );
            }
            // Gutters start at zero, and only binding mode 7 sets one.
            margins.centerHorizontal = 0;
            margins.centerVertical = 0;

            // Oriented paper size, which modes 5 and 6 use to choose a side. Because it reads
            // m_hardMargin, margins depend on mf_SetHardMargin having already run.
            System.Drawing.SizeF pageSize = mf_GetRealPaperSize( );
            // Mode 0 means no binding margin. Any non-zero mode converts BindingMargin once per
            // axis, even if the mode then changes nothing.
            if( m_data.BindingMarginMode != 0 )
            {
                int bindingDistanceX = 0;
                int bindingDistanceY = 0;
                if( m_bolReflectResolution == false )
                {
                    bindingDistanceX = (int)PrCommon.PrUnitConverter.mm2other( m_data.BindingMargin, m_unitType, m_dpiX );
                    bindingDistanceY = (int)PrCommon.PrUnitConverter.mm2other( m_data.BindingMargin, m_unitType, m_dpiY );
                }
                else
                {
                    // The cast truncates: a converted value of 23.8 becomes 23. X and Y are kept
                    // separately because the two DPIs may differ.
                    bindingDistanceX = (int)PrCommon.PrUnitConverter.mm2other( m_data.BindingMargin * m_data.PreviewResolution, m_unitType, m_dpiX );
                    bindingDistanceY = (int)PrCommon.PrUnitConverter.mm2other( m_data.BindingMargin * m_data.PreviewResolution, m_unitType, m_dpiY );
                }
                // Modes 1 to 4 add to the left, top, right and bottom margins in turn. Modes
                // outside 1 to 7 leave the margins unchanged.
                switch( m_data.BindingMarginMode )
                {
                    case 1:
                        margins.left += bindingDistanceX;
                        break;
                    case 2:
                        margins.top += bindingDistanceY;
                        break;
                    case 3:
                        margins.right += bindingDistanceX;
                        break;
                    case 4:
                        margins.bottom += bindingDistanceY;
                        break;
                    // Mode 5 binds the top edge when the oriented paper is wider than it is tall,
                    // and the left edge otherwise.
                    case 5:
                        if( pageSize.Width > pageSize.Height )
                            margins.top += bindingDistanceY;
                        else
                            margins.left += bindingDistanceX;
                        break;
                    // Mode 6 is the reverse: top when taller than wide, left otherwise, which
                    // includes square paper.
                    case 6:
                        if( pageSize.Width < pageSize.Height )
                            margins.top += bindingDistanceY;
                        else
                            margins.left += bindingDistanceX;
                        break;

                    // Mode 7 adds a gutter of twice the binding distance between cells: horizontal
                    // when Landscape, using the X distance, and vertical otherwise, using the Y
                    // distance. Example: a distance of 20 gives a gutter of 40.
                    case 7:
                        if( m_data.Landscape )
                        {
                            margins.centerHorizontal = margins.centerHorizontal + bindingDistanceX * 2;
                        }
                        else
                        {
                            margins.centerVertical = margins.centerVertical + bindingDistanceY * 2;
                        }
                        break;
                }
            }
            return ( margins );
        }

        /// <summary>
        /// ヘッダーの高さを返します。
        /// </summary>
        /// <returns>
        /// 現在はサポートしておりません。
        /// </returns>
        private float mf_GetHeaderHeight( )
        {
            // Always 0 here. mf_GetPageSize, mf_GetEmfImagePoint and GetBorderLines all include
            // it, so a non-zero value would shrink the cells and shift images and lines together.
            return ( 0 );
        }

        /// <summary>
        /// フッターの高さを返します。
        /// </summary>
        /// <returns>
        /// 現在はサポートしておりません。
        /// </returns>
        private float mf_GetFooterHeight( )
        {
            // Always 0 here. It is only subtracted from heights, in mf_GetPageSize and
            // GetBorderLines, and is not added to any position.
            return ( 0 );
        }

        /// <summary>
        /// 実際の枚数を算出して返します。
        /// 用紙で何枚が必要ですか。
        /// </summary>
        /// <returns>必要な枚数を返します。</returns>
        private int mf_GetRealPaperCount( )
        {
            // Sheets needed: every entry in EmfFiles, not only the printable ones, divided by
            // LayoutCount and rounded up, then halved and rounded up again for duplex. Example: 9
            // files at 4-up give 3 sheets, or 2 with duplex.
            int realCount = m_data.EmfFiles.Count;
            if( m_data.LayoutCount != 1 )
            {
                // The remainder test rounds up: 9 / 4 is 2 in integer division, plus 1 for the
                // leftover file.
                if( ( realCount % m_data.LayoutCount ) != 0 )
                {
                    realCount = ( realCount / m_data.LayoutCount ) + 1;
                }
                else
                {
                    realCount = ( realCount / m_data.LayoutCount );
                }
            }
            if( m_data.DuplexFlag == true )
            {
                // The duplex halving rounds up the same way: 3 sheets become 3 / 2 = 1, plus 1.
                if( ( realCount % 2 ) != 0 )
                {
                    realCount = ( realCount / 2 ) + 1;
                }
                else
                {
                    realCount = ( realCount / 2 );
                }
            }
            return ( realCount );
        }

        /// <summary>
        /// HardMargin を取得するメソッドです。
        /// </summary>
        /// <param name="_unitType">単位です。</param>
        private void mf_SetHardMargin( PrUnitType _unitType )
        {
            // Thumbnails skip the printer entirely and use no hard margin.
            if( m_data.IsThumbnail == false )
            {
                //  プリンターが印刷できない（ぎりぎり）領域を考慮に入れる
                System.Drawing.Printing.PrinterSettings setting = new System.Drawing.Printing.PrinterSettings( );
                // A new PrinterSettings set to PrinterName supplies that printer's default page
                // settings.
                setting.PrinterName = m_data.PrinterName;

                //  プリント領域をプレビュー領域の解像度の比率に合わせないと
                //  プレビューとのずれが生じる。
                float resolution = 1.0F;
                // Scaling by PreviewResolution keeps the hard margin on the same scale as margins
                // computed with resolution reflection.
                if( m_bolReflectResolution == true )
                {
                    resolution = m_data.PreviewResolution;
                }

                // PageSettings.HardMarginX and HardMarginY are in hundredths of an inch.
                // perInch2other converts them into the target unit at the display DPI, and the
                // resolution factor is applied afterwards.
                m_hardMargin = new System.Drawing.PointF( ( PrCommon.PrUnitConverter.perInch2other( setting.DefaultPageSettings.HardMarginX, _unitType, m_data.DisplayDpiX ) * resolution ),
                                                            ( PrCommon.PrUnitConverter.perInch2other( setting.DefaultPageSettings.HardMarginY, _unitType, m_data.DisplayDpiY ) * resolution ) );
            }
            else
            {
                m_hardMargin = new System.Drawing.PointF( 0.0F, 0.0F );
            }
        }
        #endregion

        #region パブリック関数
        /// <summary>
        /// グレースケールのイメージを作成して返します。
        /// </summary>
        /// <param name="_source">もとのカラーイメージです。</param>
        /// <returns>グレースケールイメージを返します。</returns>
        public static System.Drawing.Bitmap ConvertToGrayScale( System.Drawing.Bitmap _source )
        {
            // Draws the source through a ColorMatrix into a new bitmap of the same size, so the
            // red, green and blue outputs all receive the same weighted sum of the input channels,
            // while alpha passes through unchanged.
            try
            {
                //輝度計算用の係数
                float[][] ptsArray ={ new float[] {0.298912f, 0.298912f, 0.298912f, 0, 0},//赤
                                      new float[] {0.586611f, 0.586611f, 0.586611f, 0, 0},//緑
                                      new float[] {0.114478f, 0.114478f, 0.114478f, 0, 0},//青
                                      new float[] {0,      0,      0,      1, 0},
                                      new float[] {0,      0,      0,      0, 1}};

                //ColorMatrixオブジェクトの作成
                System.Drawing.Imaging.ColorMatrix cm
                    = new System.Drawing.Imaging.ColorMatrix( ptsArray );
                //ImageAttributesオブジェクトの作成
                System.Drawing.Imaging.ImageAttributes ia
                    = new System.Drawing.Imaging.ImageAttributes( );

                // Matrix rows are input channels and columns are outputs. Every colour column of
                // the first three rows holds the same luminance weights, so each output channel is
                // 0.298912 R + 0.586611 G + 0.114478 B. Example: pure red at 255 becomes about 76
                // in each channel.
                ia.SetColorMatrix( cm );

                //Bitmapオブジェクトを作成
                System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap( _source.Width, _source.Height );
                //Graphicsオブジェクトを作成
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage( newBitmap );

                //Graphicsオブジェクトを使うと、ImageAttributesを
                //使用して描画できるので、Bitmapオブジェクトに描画
                using( g )
                using( ia )
                {
                    // Source and destination rectangles both cover the whole image in pixels, so
                    // nothing is scaled. The Graphics and ImageAttributes objects are disposed
                    // after drawing, and the caller owns the returned bitmap.
                    g.DrawImage( _source, new System.Drawing.Rectangle( 0, 0, _source.Width, _source.Height ),
                        0, 0, _source.Width, _source.Height, System.Drawing.GraphicsUnit.Pixel, ia );
                }

                return ( newBitmap );

            }

            catch( System.Exception _e )
            {
                // Any failure is logged with an "e " prefix and rethrown as a new System.Exception
                // whose message adds the original message on a new line.
                string strMessage = "グレースケールのビットマップを作成できません。" +
                                    "\r\n" + _e.Message;
                PrCommon.EventLog_OutputLogMessage( "e " + strMessage );
                throw ( new System.Exception( strMessage ) );
            }
        }

        /// <summary>
        /// 小冊子印刷の順番を返します。
        /// </summary>
        /// <param name="_pageCount">ページ数</param>
        /// <returns></returns>
        public static int[ ] GetBookletPageIndexies( int _pageCount )
        {
            // Rounds the page count up to a multiple of 4 slots. Example: 5 pages give 8 slots. An
            // input of 0 gives 0 slots and an empty array.
            int paperCount = _pageCount / 4 * 4;
            if( ( _pageCount % 4 ) != 0 )
            {
                paperCount = paperCount + 4;
            }

            // Each slot holds a zero-based page index, or -1 for a blank padding slot.
            int[ ] indexies = new int[ paperCount ];

            //  小冊子印刷配列
            for( int j = 0; j < ( paperCount / 2 ); j++ )
            {
                // Each j fills two slots, so paperCount / 2 iterations fill them all. Even j
                // places the page counted from the back first, and odd j places the page counted
                // from the front first.
                if( j % 2 == 0 )
                {
                    if( _pageCount > ( paperCount - ( j + 1 ) ) )
                    {
                        indexies[ j * 2 ] = ( paperCount - ( j + 1 ) );
                    }
                    else
                    {
                        indexies[ j * 2 ] = -1;
                    }

                    if( _pageCount > j )
                    {
                        indexies[ j * 2 + 1 ] = j;
                    }
                    else
                    {
                        indexies[ j * 2 + 1 ] = -1;
                    }
                }
                else
                {
                    // Example for 5 pages: j = 0 gives -1, 0; j = 1 gives 1, -1; j = 2 gives -1,
                    // 2; j = 3 gives 3, 4. The result is -1, 0, 1, -1, -1, 2, 3, 4. For 4 pages it
                    // is 3, 0, 1, 2.
                    if( _pageCount > j )
                    {
                        indexies[ j * 2 ] = j;
                    }
                    else
                    {
                        indexies[ j * 2 ] = -1;
                    }

                    if( _pageCount > ( paperCount - ( j + 1 ) ) )
                    {
                        indexies[ j * 2 + 1 ] = ( paperCount - ( j + 1 ) );
                    }
                    else
                    {
                        indexies[ j * 2 + 1 ] = -1;
                    }
                }
            }
            // Any slot whose index would be at or beyond _pageCount holds -1, so padding fills the
            // positions of pages that do not exist.
            return ( indexies );
        }

        /// <summary>
        /// 小冊子印刷の順番を返します。
        /// </summary>
        /// <param name="_list">EMF ファイルのリスト</param>
        /// <returns></returns>
        public static int[ ] GetBookletPageIndexies( System.Collections.Generic.List<PrPrintControlEmfFile> _list )
        {
            //  印刷ページ数の計算
            int printCount = 0;
            // Indexes of entries marked isPrint, in list order. Booklet positions are computed
            // over this compacted list and then mapped back.
            List<int> listPrintPages = new List<int>( );
            for( int k = 0; k < _list.Count; k++ )
            {
                if( _list[ k ].isPrint == true )
                {
                    printCount++;
                    listPrintPages.Add( k );
                }
            }

            // The booklet order works on positions in the compacted list, counting printable pages
            // only.
            int[ ] printPageIndexies = GetBookletPageIndexies( printCount );

            int[ ] indexies = new int[ printPageIndexies.Length ];

            for( int i = 0; i < printPageIndexies.Length; i++ )
            {
                if( printPageIndexies[ i ] == -1 )
                {
                    indexies[ i ] = -1;
                }
                else
                {
                    // Maps a compacted position back to its original list index. Example: isPrint
                    // flags true, false, true give listPrintPages 0, 2 and a booklet order of -1,
                    // 0, 1, -1, which maps to -1, 0, 2, -1.
                    indexies[ i ] = listPrintPages[ printPageIndexies[ i ] ];
                }
            }

            return ( indexies );
        }

        /// <summary>
        /// 半透明表示のためのImageAttributesを返します。
        /// </summary>
        /// <param name="_opacityRate"></param>
        /// <returns></returns>
        public static System.Drawing.Imaging.ImageAttributes GetOpacityMatrix( float _opacityRate )
        {
            // An identity matrix except for alpha, which is multiplied by _opacityRate. For
            // example, 0.5 halves every pixel's alpha and leaves colour untouched.
            System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix( );
            colorMatrix.Matrix00 = 1.0f;
            colorMatrix.Matrix11 = 1.0f;
            colorMatrix.Matrix22 = 1.0f;
            colorMatrix.Matrix33 = _opacityRate;
            colorMatrix.Matrix44 = 1.0f;

            System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes( );
            // The same matrix is passed as both the colour matrix and the grayscale matrix, so
            // grey pixels get the same opacity treatment. The returned ImageAttributes is owned by
            // the caller.
            imageAttributes.SetColorMatrices( colorMatrix, colorMatrix );
            return ( imageAttributes );
        }

        /// <summary>
        /// 印刷にかかわる EMF ファイルの数を返します。
        /// </summary>
        public static int GetPrintEmfCount( System.Collections.Generic.List<PrPrintControlEmfFile> _list )
        {
            // Counts entries with isPrint true. An empty list gives 0.
            int printEmfFileCount = 0;
            for( int i = 0; i < _list.Count; i++ )
            {
                if( _list[ i ].isPrint == true )
                {
                    printEmfFileCount++;
                }
            }
            return ( printEmfFileCount );
        }

        /// <summary>
        /// EMF データファイルから適切な描画領域を返します。
        /// </summary>
        /// <param name="_path"></param>
        /// <returns></returns>
        public static System.Drawing.RectangleF GetFitDrawRectFromEmfFile( string _path )
        {
            // Reads the whole file, then takes four 32-bit little-endian integers at byte offsets
            // 8, 12, 16 and 20 as left, top, right and bottom. In an EMF header record, these
            // offsets hold the bounds rectangle.
            byte[ ] bytes = null;
            try
            {
                // Open and read failures become a new exception carrying an explanatory message
                // plus the original message. The using block also disposes the stream after the
                // explicit Close.
                using( System.IO.FileStream st = new System.IO.FileStream( _path, System.IO.FileMode.Open, System.IO.FileAccess.Read ) )
                {
                    try
                    {
                        bytes = new byte[ st.Length ];
                        st.Read( bytes, 0, (int)st.Length );
                    }
                    finally
                    {
                        st.Close( );
                    }
                }
            }
            catch( System.Exception e )
            {
                throw ( new System.Exception( "EMF データファイルから描画領域を取得できませんでした。" +
                                                "\r\n" + e.Message ) );
            }

            // These reads need at least 24 bytes in the buffer. They run outside the try block, so
            // their failures are not wrapped.
            float outRectLeft = mf_GetIntFromBytes( bytes, 8 );
            float outRectTop = mf_GetIntFromBytes( bytes, 12 );
            float outRectRight = mf_GetIntFromBytes( bytes, 16 );
            float outRectBottom = mf_GetIntFromBytes( bytes, 20 );

            // Width and height count both edges inclusively: left 0 and right 99 give a width of
            // 100.
            return ( new System.Drawing.RectangleF( outRectLeft, outRectTop,
                                                     outRectRight - outRectLeft + 1,
                                                     outRectBottom - outRectTop + 1 ) );
        }


        public static System.Drawing.PointF[ ] GetEmfOutPoints( System.Drawing.RectangleF _outRect, int _angle )
        {
            // Builds the three destination points that Graphics.DrawImage's parallelogram
            // overloads take, marking where the image's upper-left, upper-right and lower-left
            // corners land. Any angle other than 0, 90 or 270 leaves all three points at (0, 0).
            System.Drawing.PointF[ ] points = new System.Drawing.PointF[ 3 ];

            // Angle 0 maps the corners straight onto the rectangle.
            if( _angle == 0 )
            {
                points[ 0 ] = new PointF( _outRect.X, _outRect.Y );
                points[ 1 ] = new PointF( _outRect.X + _outRect.Width, _outRect.Y );
                points[ 2 ] = new PointF( _outRect.X, _outRect.Y + _outRect.Height );
            }
            else if( _angle == 90 )
            {
                // Angle 90 turns the image a quarter turn clockwise: its top edge runs down the
                // rectangle's right side and its left edge runs along the top. GetEmfRectangle
                // supplies a rectangle with width and height already swapped for non-zero angles.
                points[ 0 ] = new PointF( _outRect.X + _outRect.Width, _outRect.Y );
                points[ 1 ] = new PointF( _outRect.X + _outRect.Width, _outRect.Y + _outRect.Height );
                points[ 2 ] = new PointF( _outRect.X, _outRect.Y );
            }
            else if( _angle == 270 )
            {
                // Angle 270 turns the image counter-clockwise: its top edge runs up the left side
                // and its left edge runs along the bottom.
                points[ 0 ] = new PointF( _outRect.X, _outRect.Y + _outRect.Height );
                points[ 1 ] = new PointF( _outRect.X, _outRect.Y );
                points[ 2 ] = new PointF( _outRect.X + _outRect.Width, _outRect.Y + _outRect.Height );
            }

            return ( points );
        }

        /// <summary>
        /// マージンを取得するためのパブリックメソッド
        /// </summary>
        /// <returns></returns>
        public PrPrintDataProc.PrPrintMargins GetMargins( )
        {
            // Public access to mf_GetMargins. Each call recomputes, so later settings changes show
            // up in the result.
            return ( mf_GetMargins( ) );
        }

        private static int mf_GetIntFromBytes( byte[ ] _bytes, int _index )
        {
            // Assembles a little-endian value: byte i is shifted left by 8 x i bits and added.
            // Example: bytes 0x10, 0x02, 0, 0 give 16 + 512 = 528. A top byte of 0x80 or more
            // lands in the sign bit, so the result is negative.
            int result = 0;
            for( int i = 0; i < 4; i++ )
            {
                result = result + ( _bytes[ _index + i ] << 8 * i );
            }
            return ( result );
        }
        #endregion

        #region プリント領域計算
        /// <summary>
        /// プレビュー領域から1ページの印刷領域を計算する
        /// </summary>
        /// <param name="inPos"></param>
        /// <returns></returns>
        public System.Drawing.PointF ConvertToPDFCoodinate( System.Drawing.PointF inPos )
        {
            // プレビュー領域サイズの取得
            System.Drawing.SizeF pageSize = new System.Drawing.SizeF( m_data.PaperSizeInf.Width, m_data.PaperSizeInf.Height );

            // 印刷可能領域の取得
            System.Drawing.SizeF realPaperSize = mf_GetRealPaperSize( );

            //印刷領域とブレビュー領域が逆さま（横と縦）の場合は、
            //プレビュー領域サイズを逆転させる。
            if( ( pageSize.Width < pageSize.Height ) != ( realPaperSize.Width < realPaperSize.Height ) )
            {
                // The swap applies when the raw paper and the oriented real size disagree on which
                // side is longer, so the flip uses the height of the sheet as it is laid out.
                // Equal sides count as not portrait.
                pageSize = new System.Drawing.SizeF( m_data.PaperSizeInf.Height, m_data.PaperSizeInf.Width );
            }

            // Y is flipped against that height so it counts from the bottom, then both coordinates
            // are multiplied by 0.72. Example: a height of 1100 and an input of (100, 100) give
            // (72, 720).
            System.Drawing.PointF outPos = inPos;

            outPos.Y = pageSize.Height - inPos.Y;
            outPos.X = outPos.X * 0.72F;
            outPos.Y = outPos.Y * 0.72F;

            return ( outPos );
        }

        /// <summary>
        /// プレビュー領域から1ページの印刷領域を計算する
        /// </summary>
        /// <param name="inRect"></param>
        /// <returns></returns>
        public System.Drawing.RectangleF ConvertToPDFCoodinate( System.Drawing.RectangleF inRect )
        {
            // プレビュー領域サイズの取得
            System.Drawing.SizeF pageSize = new System.Drawing.SizeF( m_data.PaperSizeInf.Width, m_data.PaperSizeInf.Height );

            // 印刷可能領域の取得
            System.Drawing.SizeF realPaperSize = mf_GetRealPaperSize( );

            //印刷領域とブレビュー領域が逆さま（横と縦）の場合は、
            //プレビュー領域サイズを逆転させる。
            if( ( pageSize.Width < pageSize.Height ) != ( realPaperSize.Width < realPaperSize.Height ) )
            {
                // Same orientation check as the point overload, so both conversions flip against
                // the same height.
                pageSize = new System.Drawing.SizeF( m_data.PaperSizeInf.Height, m_data.PaperSizeInf.Width );
            }

            System.Drawing.RectangleF outRect = inRect;
            // Only the rectangle's Y is flipped, while width and height are scaled unchanged. The
            // result still describes its position by the flipped original top edge. Example:
            // height 1100 and rectangle (100, 100, 200, 50) become (72, 720, 144, 36).
            outRect.Y = pageSize.Height - inRect.Y;
            outRect.X = outRect.X * 0.72F;
            outRect.Y = outRect.Y * 0.72F;
            outRect.Width = outRect.Width * 0.72F;
            outRect.Height = outRect.Height * 0.72F;

            return ( outRect );
        }
        #endregion

        #region プリント領域計算用クラス
        /// <summary>
        /// 印刷マージンクラス
        /// </summary>
        public class PrPrintMargins
        {
            /// <summary>
            /// All fields are whole units in m_unitType, truncated on conversion, and every field
            /// starts at 0.
            /// </summary>
            public int top;
            public int bottom;
            public int left;
            public int right;
            /// <summary>
            /// Gap between vertically stacked cells, set by binding mode 7 when Landscape. It is
            /// added to the grid height and to the second cell's Y, and removed from the area
            /// height.
            /// </summary>
            public int centerHorizontal;
            /// <summary>
            /// Gap between side-by-side cells, set by binding mode 7 when not Landscape. It is
            /// added to the grid width and to the second cell's X, and removed from the area width.
            /// </summary>
            public int centerVertical;
        }
        #endregion
    }
}
