/*
 * Lets an ItemsControl act as a drag source for reordering items inside the main window. Setting
 * the attached DropTargetList or DropTarget property registers a PrDragDropItem for the control
 * and hooks its preview mouse events. A press inside an item container records the start point,
 * and a move with the left button held beyond the system drag distance drags the ListBoxItem under
 * the pointer. Pages whose EMF file is not set to print are excluded. During the drag, an adorner
 * follows the pointer over the main window's root panel, the cursor reflects IsDropable, and the
 * main window draws or clears an insertion mark. Temporary panel changes are undone once
 * DoDragDrop returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Intercom.SuperPrint
{
    public class PrDragDropManager : DependencyObject
    {
        #region Dependency Property

        /// <summary>
        /// Multi-target form; setting a non-null list on an ItemsControl sets up dragging through
        /// SetDragAndDropItem.
        /// </summary>
        public static readonly DependencyProperty DropTargetListProperty =
            DependencyProperty.RegisterAttached("DropTargetList", typeof(IList<ItemsControl>), typeof(PrDragDropManager),
                new FrameworkPropertyMetadata(null, OnDropTargetListChanged));

        public static void SetDropTargetList(DependencyObject sender, IList<ItemsControl> value)
        {
            sender.SetValue(DropTargetListProperty, value);
        }

        /// <summary>
        /// Ignored when the owner is not an ItemsControl or the new value is null or not a list, so
        /// clearing the property leaves the existing handlers in place.
        /// </summary>
        private static void OnDropTargetListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Controls.ItemsControl obj = sender as ItemsControl;
            IList<ItemsControl> targetList = e.NewValue as IList<ItemsControl>;
            if (obj == null || targetList == null)
            {
                return;
            }

            SetDragAndDropItem(obj, targetList);
        }

        /// <summary>
        /// Single-target form; the target is wrapped in a one-element list and handled the same way
        /// as DropTargetList.
        /// </summary>
        public static readonly DependencyProperty DropTargetProperty =
            DependencyProperty.RegisterAttached("DropTarget", typeof(System.Windows.Controls.ItemsControl), typeof(PrDragDropManager),
                new FrameworkPropertyMetadata(null, OnDropTargetChanged));

        public static void SetDropTarget(DependencyObject sender, ItemsControl value)
        {
            sender.SetValue(DropTargetProperty, value);
        }

        private static void OnDropTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Controls.ItemsControl obj = sender as ItemsControl;
            System.Windows.Controls.ItemsControl target = e.NewValue as ItemsControl;
            if (obj == null || target == null)
            {
                return;
            }
            SetDragAndDropItem(obj, new System.Collections.Generic.List<ItemsControl>() { target });
        }
        #endregion
        
        #region Dragging

        /// <summary>
        /// Handlers are attached to item.Source from CreateItem; PreviewMouseDown fires for any
        /// mouse button, not only the left one.
        /// </summary>
        private static void SetDragAndDropItem(ItemsControl source, IList<ItemsControl> Targets)
        {
            PrDragDropItem item = PrDragDropItem.CreateItem(source, Targets);
            item.Source.PreviewMouseDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
            item.Source.PreviewMouseMove += new MouseEventHandler(OnPreviewMouseMove);
            item.Source.PreviewMouseUp += new MouseButtonEventHandler(OnPreviewMouseUp);
            item.DraggingCursor = Cursors.Hand;
        }

        /// <summary>
        /// Records the start point only when the press lands inside an item container and no drag
        /// is running; GetPosition(null) uses the same reference as the move handler, so the two
        /// points can be compared.
        /// </summary>
        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.ItemsControl obj = sender as ItemsControl;
            if (obj == null)
            {
                return;
            }

            PrDragDropItem item = PrDragDropItem.GetItem(obj);
            if (item != null 
                && ContainsAtItemsControl(obj, e.OriginalSource as DependencyObject)
                && PrDragDropItem.HasDraggingItem() == false)
            {
                item.StartPoint = e.GetPosition(null);
            }
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without the left button held, or during a drag, are ignored, so DoDragDrop is
            // not re-entered.
            if (e.LeftButton != MouseButtonState.Pressed || PrDragDropItem.HasDraggingItem())
            {
                return;
            }
            ItemsControl obj = sender as ItemsControl;
            PrDragDropItem item = PrDragDropItem.GetItem(obj);
            ItemsControl source = (ItemsControl)sender;
            // Moves over parts of the control outside any item container, such as its scrollbar,
            // never start a drag.
            if (ContainsAtItemsControl(source, e.OriginalSource as UIElement) == false)
            {
                return;
            }
            Point pos = e.GetPosition(null);
            // If the minimum distance were 4, a start at (10,10) and a move to (15,10) would
            // differ by 5 and start the drag, while a move to (13,10) would not.
            if (Math.Abs(pos.X - item.StartPoint.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(pos.Y - item.StartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                StartDragInProcAdorner(item, e);
            }
        }

        private static void OnPreviewMouseUp(object sender, MouseEventArgs e)
        {
            ItemsControl obj = sender as ItemsControl;
            PrDragDropItem item = PrDragDropItem.GetItem(obj);
        }

        /// <summary>
        /// Runs synchronously, because DoDragDrop blocks until the drop or cancel; everything after
        /// that call restores the panel.
        /// </summary>
        private static void StartDragInProcAdorner(PrDragDropItem item, RoutedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Without a Panel as main window content, there is no surface for the adorner and drag
            // events, so no drag starts.
            Panel panelRoot = System.Windows.Application.Current.MainWindow.Content as Panel;
            if (panelRoot == null)
            {
                return;
            }

            // get item
            ListBoxItem dragingContainer = ItemsControl.ContainerFromElement(item.Source, e.OriginalSource as DependencyObject) as ListBoxItem;
            // Only ListBoxItem containers can be dragged.
            if (dragingContainer == null)
            {
                return;
            }

            //--- 結合無効ファイルの場合
            // リストアイテム取得
            PrThumbnailListItem dragingData = dragingContainer.Content as PrThumbnailListItem;
            // A page whose EMF file is not set to print is reported, the selection is restored
            // and no drag is started.
            if (dragingData != null
                && dragingData.EmfFile.IsPrint == false)
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, 
                                "このページは無効になっているため、移動できません。", "Print Expert - ページの移動", 
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);

                SuperPrintViewer spv = System.Windows.Application.Current.MainWindow as SuperPrintViewer;
                spv.lstThumbnail.SelectedIndex = spv.lstThumbnail.BeforeSelectedIndex;
                return;
            }

            // setup drag drop adorner
            bool dropable = panelRoot.AllowDrop;
            // The panel's background and AllowDrop are saved so they can be restored after the
            // drag.
            Brush originBackground = panelRoot.Background;
            // A panel with a null Background is not hit-testable over its empty areas, so drag
            // events would not fire there; Transparent keeps it hit-testable.
            if (panelRoot.Background == null)
            {
                panelRoot.Background = Brushes.Transparent;
            }
            panelRoot.AllowDrop = true;
            // Shows the hand cursor while IsDropable and the No cursor otherwise; clearing
            // UseDefaultCursors and marking the event handled keep WPF from replacing that cursor.
            GiveFeedbackEventHandler feedbackhandler = new GiveFeedbackEventHandler(delegate(object sender, GiveFeedbackEventArgs args)
            {
                if (item.DraggingCursor == null)
                {
                    item.DraggingCursor = Cursors.Hand;
                }
                if (item.IsDropable)
                {
                    Mouse.SetCursor(item.DraggingCursor);
                }
                else
                {
                    Mouse.SetCursor(Cursors.No);
                }

                // these are important 
                args.UseDefaultCursors = false;
                args.Handled = true;

                return;
            });
            panelRoot.GiveFeedback += feedbackhandler;
            // The handlers are removed after the drag with new delegate instances; this works
            // because delegates to the same static method compare equal.
            panelRoot.PreviewDragOver += new DragEventHandler(OnDragOver);
            panelRoot.PreviewDragLeave += new DragEventHandler(OnDragLeave);

            // The adorner goes on the root panel's layer, where OnDragOver finds it by type and
            // moves it.
            Adorner dragAdorner = new PrDragAdorner(panelRoot, dragingContainer, 0.5);
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(panelRoot);
            adornerLayer.Add(dragAdorner);

            // The item itself is the drag data, which the drag handlers recover with
            // GetData(typeof(PrDragDropItem)); Data holds the dragged container so hovering over
            // it shows no mark.
            item.Data = dragingContainer;
            item.IsDragging = true;
            item.IsDropped = false;
            // IsDropped is reset first, so after DoDragDrop it is true only if it was set during
            // this drag.
            DragDrop.DoDragDrop(dragingContainer, item, System.Windows.DragDropEffects.Move);
            item.IsDragging = false;
            if (item.IsDropped)
            {
                //移動可不可にかかわらず強制的に卍を消す。
                (System.Windows.Application.Current.MainWindow as SuperPrintViewer).DrawDDMark(Rect.Empty, false);
            }
            else
            {
                (System.Windows.Application.Current.MainWindow as SuperPrintViewer).ThumbnailItemLeave();
            }

            // clean up
            panelRoot.Background = originBackground;
            // Restored even when no drop happened, so every drag leaves the panel as it found it.
            panelRoot.AllowDrop = dropable;
            AdornerLayer.GetAdornerLayer(panelRoot).Remove(dragAdorner);
            panelRoot.GiveFeedback -= feedbackhandler;
            panelRoot.PreviewDragOver -= new DragEventHandler(OnDragOver);
            panelRoot.PreviewDragLeave -= new DragEventHandler(OnDragLeave);
        }
        
        /// <summary>
        /// IsDropable is reset on every drag-over event and becomes true only while the pointer is
        /// over a ListBoxItem other than the dragged one.
        /// </summary>
        private static void OnDragOver(object sender, DragEventArgs e)
        {
            //--- ドラッグの卍移動
            FrameworkElement element = (FrameworkElement)sender;
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(element);
            Adorner[] adorners = adornerLayer.GetAdorners(element);
            PrDragDropItem item = e.Data.GetData(typeof(PrDragDropItem)) as PrDragDropItem;
            item.IsDropable = false;
            if (adorners != null)
            {
                var qry = from a in adorners
                          where a.GetType() == typeof(PrDragAdorner)
                          select a;

                // The adorner moves only when exactly one PrDragAdorner is present; its offsets
                // become the pointer position within the panel.
                if ((int)qry.Count() == 1)
                {
                    var curAdorner = (PrDragAdorner)qry.First();
                    curAdorner.LeftOffset = e.GetPosition(element).X;
                    curAdorner.TopOffset = e.GetPosition(element).Y;

                    // 下記以外の部分にドラッグしているとき
                    PrThumbnailListItem lstitem = null;
                    try
                    {
                        // Takes the element under the pointer, then its TemplatedParent as a
                        // ListBoxItem, then its Content; any null along the way throws, which is
                        // swallowed and leaves lstitem null, meaning the pointer is outside a
                        // thumbnail item.
                        lstitem = ((element.InputHitTest(e.GetPosition(element)) as System.Windows.FrameworkElement).TemplatedParent as System.Windows.Controls.ListBoxItem).Content as PrThumbnailListItem;
                    }
                    catch
                    {
                    }
                    if (lstitem == null)
                    {
                        (System.Windows.Application.Current.MainWindow as SuperPrintViewer).ThumbnailItemLeave();
                    }
                }
            }

            //--- 卍アイコンの移動可・不可制御
            try
            {
                if (item != null)
                {
                    //Listbox内かどうか
                    System.Windows.Controls.ListBoxItem listBoxItem = SuperPrintViewerCommon.FindParentControl<System.Windows.Controls.ListBoxItem>(e.OriginalSource as System.Windows.DependencyObject);
                    if (listBoxItem != null && listBoxItem != item.Data as System.Windows.Controls.ListBoxItem)
                    {
                        //Listbox内にいて
                        item.IsDropable = true;
                        // The rectangle is relative to the source list; the flag is true in the
                        // upper half, so with an item height of 120, Y 40 gives 40 < 60 (true) and
                        // Y 80 gives false.
                        Rect rect = GetRelativeRect(item.Source, listBoxItem);
                        System.Windows.Point point = e.GetPosition(listBoxItem);
                        (System.Windows.Application.Current.MainWindow as SuperPrintViewer).DrawDDMark(rect, point.Y < (rect.Height / 2));
                    }
                    else
                    {
                        //Listbox外だったら
                        (System.Windows.Application.Current.MainWindow as SuperPrintViewer).DrawDDMark(Rect.Empty, false);
                    }
                }
                else
                {
                    (System.Windows.Application.Current.MainWindow as SuperPrintViewer).DrawDDMark(Rect.Empty, false);
                }
            }
            catch
            {
                (System.Windows.Application.Current.MainWindow as SuperPrintViewer).DrawDDMark(Rect.Empty, false);
            }
        }

        /// <summary>
        /// PreviewDragLeave also arrives when the pointer moves between child elements, so a hit
        /// test decides whether the pointer has really left the thumbnail items before the leave
        /// state and IsDropable are cleared.
        /// </summary>
        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            try
            {

                //--- 下記以外の部分へのドラッグしているときの左ペインの挙動制御
                PrThumbnailListItem lstitem = null;
                try
                {
                    FrameworkElement element = (FrameworkElement)sender;
                    lstitem = ((element.InputHitTest(e.GetPosition(element)) as System.Windows.FrameworkElement).TemplatedParent as System.Windows.Controls.ListBoxItem).Content as PrThumbnailListItem;
                }
                catch
                {
                }
                if (lstitem == null)
                {
                    (System.Windows.Application.Current.MainWindow as SuperPrintViewer).ThumbnailItemLeave();
                    PrDragDropItem item = e.Data.GetData(typeof(PrDragDropItem)) as PrDragDropItem;

                    //卍を消す
                    if (item != null)
                    {
                        item.IsDropable = false;
                    }
                }

            }
            catch
            { }
        }

        /// <summary>
        /// ContainerFromElement returns null for elements outside every item container, so this is
        /// true only for points on an item.
        /// </summary>
        private static bool ContainsAtItemsControl(ItemsControl itemsControl, DependencyObject child)
        {
            return itemsControl != null
                && child != null
                && System.Windows.Controls.ItemsControl.ContainerFromElement(itemsControl, child) != null;
        }
        #endregion

        /// <summary>
        /// Returns the child's bounds in the parent's coordinates, or Rect.Empty when either is
        /// null; the width comes from the child's Tag when it is a double, otherwise from the
        /// parent, for example parent width 200 and a child at (0,240) with height 120 give
        /// (0,240,200,120).
        /// </summary>
        public static Rect GetRelativeRect(FrameworkElement _elmParent, FrameworkElement _elmChild)
        {
            Rect childRect = Rect.Empty;
            if (_elmParent != null && _elmChild != null)
            {
                GeneralTransform gt = _elmChild.TransformToAncestor(_elmParent);
                double childWidth = _elmChild.Tag is double
                                        ? (double)_elmChild.Tag
                                        : _elmParent.ActualWidth;
                childRect = gt.TransformBounds(new Rect(0, 0, childWidth, _elmChild.ActualHeight));
            }
            return childRect;
        }
    }
}
