/*
 * List box for page thumbnails that can put back a selection made only temporarily. Other code
 * records the earlier index in BeforeSelectedIndex. IsRightMouseClick marks the span of a
 * right-button press, so selection handlers can tell a right-click selection apart. When the
 * context menu closes, the earlier index is restored, with RestoringSelectedIndex raised during
 * that change.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrControlsLibrary
{
    /// <summary>
    /// 縮小ページ一覧のリストボックス
    /// </summary>
    public class PrThumbnailListBox : ListBox
    {
        /// <summary>
        /// 一時的な選択（右クリック、ドラッグ中など）の前に選択されていたインデックス
        /// </summary>
        public int BeforeSelectedIndex { get; set; }

        /// <summary>
        /// 右クリックのメニューを閉じた後、選択を BeforeSelectedIndex に戻している間 true
        /// </summary>
        public bool RestoringSelectedIndex { get; private set; }

        /// <summary>
        /// 右ボタンの押下で選択している間 true
        /// </summary>
        public bool IsRightMouseClick { get; private set; }

        public PrThumbnailListBox()
        {
            // -1 means there was no earlier selection; restoring it clears the selection.
            this.BeforeSelectedIndex = -1;
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Set before the base call, so selection changes caused by the press already see true;
            // on release it is cleared only after the base call, for the same reason.
            this.IsRightMouseClick = true;
            base.OnPreviewMouseRightButtonDown(e);
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonUp(e);
            this.IsRightMouseClick = false;
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);
            // メニューの処理が終わってから、一時的な選択を元に戻す
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Example: with 5 items, earlier index 2 and a right-click on item 4, the
                // selection returns to 2; if items were removed so that 2 is no longer below
                // Count, nothing changes.
                if (this.SelectedIndex != this.BeforeSelectedIndex && this.BeforeSelectedIndex < this.Items.Count)
                {
                    this.RestoringSelectedIndex = true;
                    try
                    {
                        this.SelectedIndex = this.BeforeSelectedIndex;
                    }
                    finally
                    {
                        // Reset in finally, so a SelectionChanged handler that throws does not
                        // leave the flag set.
                        this.RestoringSelectedIndex = false;
                    }
                }
            }), DispatcherPriority.Background);
        }
    }
}
