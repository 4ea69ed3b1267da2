/*
 * Draws a semi-transparent copy of a dragged element over another element and keeps it centred on
 * the pointer. The constructor paints a rectangle with a VisualBrush of the dragged element, sized
 * to that element's current render size. The caller moves the copy by setting LeftOffset and
 * TopOffset. Each setter asks the adorner layer to update, and the layer then calls
 * GetDesiredTransform, which shifts the copy back by half its size. Measure and arrange only size
 * the rectangle at the origin; its position comes entirely from the transform.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// ドラッグ中のサムネイルをマウス位置に半透明で表示するアドーナー
    /// </summary>
    public class PrDragAdorner : Adorner
    {
        /// <summary>ドラッグ中の要素の表示</summary>
        private readonly Rectangle m_rectGhost;

        private double m_dblLeftOffset;
        private double m_dblTopOffset;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_owner">アドーナーを表示する要素</param>
        /// <param name="_adornElement">ドラッグ中の要素</param>
        /// <param name="_dblOpacity">不透明度</param>
        public PrDragAdorner(UIElement _owner, UIElement _adornElement, double _dblOpacity)
            : base(_owner)
        {
            // The size is read once here; an element that has not been laid out yet has a zero
            // RenderSize and gives a 0×0 copy.
            Size size = _adornElement.RenderSize;
            m_rectGhost = new Rectangle
            {
                Width = size.Width,
                Height = size.Height,
                Fill = new VisualBrush(_adornElement) { Opacity = _dblOpacity },
                IsHitTestVisible = false
            };
            // Hit testing is off on both the adorner and the rectangle, so the copy under the
            // pointer does not hide the elements beneath it from mouse and drop hit tests.
            this.IsHitTestVisible = false;
            this.AddVisualChild(m_rectGhost);
        }

        /// <summary>マウス位置の X 座標（表示する要素の座標系）</summary>
        public double LeftOffset
        {
            get { return m_dblLeftOffset; }
            set { m_dblLeftOffset = value; mf_UpdatePosition(); }
        }

        /// <summary>マウス位置の Y 座標（表示する要素の座標系）</summary>
        public double TopOffset
        {
            get { return m_dblTopOffset; }
            set { m_dblTopOffset = value; mf_UpdatePosition(); }
        }

        private void mf_UpdatePosition()
        {
            // Parent is an AdornerLayer only after the adorner has been added to one; before that
            // the new offset is just stored and used on the first layout.
            AdornerLayer layer = this.Parent as AdornerLayer;
            if (layer != null)
            {
                layer.Update(this.AdornedElement);
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // マウス位置を中心に表示する
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Example: a 100×60 copy with offsets (200, 150) gets its top-left corner at (150,
            // 120), so its centre sits on the pointer.
            result.Children.Add(new TranslateTransform(m_dblLeftOffset - m_rectGhost.Width / 2, m_dblTopOffset - m_rectGhost.Height / 2));
            return result;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_rectGhost.Measure(constraint);
            return m_rectGhost.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_rectGhost.Arrange(new Rect(m_rectGhost.DesiredSize));
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // There is exactly one child, so the index is not checked.
            return m_rectGhost;
        }
    }
}
