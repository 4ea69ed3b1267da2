/*
 * Button that toggles its ContextMenu on each click and opens it directly below itself; with no
 * ContextMenu assigned it acts as a plain button and IsContextMenuOpen stays false.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PrControlsLibrary
{
    /// <summary>
    /// クリックでアプリケーション メニュー（ContextMenu）を開くボタン
    /// </summary>
    public class PrAppButton : Button
    {
        /// <summary>
        /// アプリケーション メニューが開いているかどうか
        /// </summary>
        public bool IsContextMenuOpen
        {
            get { return this.ContextMenu != null && this.ContextMenu.IsOpen; }
            set
            {
                if (this.ContextMenu != null)
                {
                    // The placement target and mode are set on every change, so the menu opens
                    // below this button whatever placement it had before.
                    this.ContextMenu.PlacementTarget = this;
                    this.ContextMenu.Placement = PlacementMode.Bottom;
                    this.ContextMenu.IsOpen = value;
                }
            }
        }

        protected override void OnClick()
        {
            // The base click runs first, so Click handlers and any command fire before the menu
            // toggles.
            base.OnClick();
            this.IsContextMenuOpen = !this.IsContextMenuOpen;
        }
    }
}
