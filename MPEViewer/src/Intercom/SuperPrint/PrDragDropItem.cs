/*
 * Keeps one drag-and-drop setting object per source ItemsControl in a static dictionary, so that a
 * source control and its drop targets reach the same state from any handler. CreateItem registers
 * a source or merges new targets into its existing entry. GetItem and GetTargetList look entries
 * up by source, while GetDraggingSource goes the other way, from a target to the source that is
 * dragging. Setting IsDragging first clears the flag on every other registered entry, so at most
 * one registered entry is dragging at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// Drag and Dropを制御するクラス。
    /// </summary>
    public class PrDragDropItem
    {
        /// <summary>
        /// 各カスタムコントロールに割り当てられるDrag and Drop設定情報を作成または追加して取得します。
        /// </summary>
        /// <param name="Source">ドラッグ開始地点のコントロール。</param>
        /// <param name="TargetList">ドロップ先のコントロール一覧。</param>
        /// <returns>指定したコントロールのDrag and Drop設定情報。</returns>
        public static PrDragDropItem CreateItem(ItemsControl Source, IList<ItemsControl> TargetList)
        {
            // A null key would make the dictionary throw, so null arguments are rejected before it
            // is touched.
            if (Source == null || TargetList == null)
            {
                throw new ArgumentException();
            }
            
            // A repeat call for the same source keeps the existing entry and only merges in new
            // targets, so its StartPoint, Data and flags survive.
            if (!Setting.ContainsKey(Source)) { Setting[Source] = new PrDragDropItem(Source, TargetList); }
            else { Setting[Source].AddTargetList(TargetList); }

            // The stored instance is returned, so every caller for this source shares the same
            // object.
            return Setting[Source];
        }

        /// <summary>
        /// 各カスタムコントロールに割り当てられるDrag and Drop設定情報を取得します。
        /// </summary>
        /// <param name="Source">ドラッグ開始地点のコントロール。</param>
        /// <returns>指定したコントロールのDrag and Drop設定情報。</returns>
        public static PrDragDropItem GetItem(ItemsControl Source)
        {
            if (Source == null) { return null; }
            // An unregistered control gives null rather than a KeyNotFoundException.
            return (Setting.ContainsKey(Source)) ? Setting[Source] : null;
        }

        public static IList<ItemsControl> GetTargetList(ItemsControl Source)
        {
            // An unknown source gets a fresh empty list that is not stored, so adding to it
            // registers nothing; a known source gets the live list, so changes to it affect the
            // entry.
            return (Source == null || !Setting.ContainsKey(Source)) ? new List<ItemsControl>() : Setting[Source].TargetList;
        }

        /// <summary>
        /// 指定したドロップ先に対してドラッグ中のドラッグ開始地点のコントロールを探して返す。
        /// </summary>
        /// <param name="Target">ドロップ先のコントロール</param>
        /// <returns>ドラッグ中のドラッグ開始地点のコントロール。</returns>
        public static ItemsControl GetDraggingSource(ItemsControl Target)
        {
            if (Target == null) { return null; }
            // Matches entries that are dragging and list Target among their drop targets, then
            // takes their sources.
            var ie = Setting.Values.Where(item => item.IsDragging && item.TargetList.Contains(Target)).Select(item => item.Source);

            // 見つからなかったらnull、複数だったら異常状態なのでnullを返して想定外以外のバグ防止。
            // （※実行できないイレギュラー）
            if (ie.Count() != 1) { return null; }

            return ie.First();
        }

        public static bool HasDraggingItem()
        {
            // Because the IsDragging setter leaves at most one registered entry dragging, this is
            // true whenever any drag is active.
            return Setting.Values.Where(item => item.IsDragging).Count() == 1;
        }

        // ドロップ先一覧から指定した子要素をアイテムとして持つコントロールを探して返す。
        public ItemsControl GetTarget(UIElement TargetChild)
        {
            if (TargetChild == null) { return null; }
            // Only direct members of a target's Items collection match, not elements nested deeper
            // inside an item.
            var ie = TargetList.Where(panel => panel.Items.Contains(TargetChild)).Select(panel => panel);
            
            // 見つからなかったらnull、複数だったら異常状態なのでnullを返して想定外以外のバグ防止。
            // （※実行できないイレギュラー）
            if (ie.Count() != 1) { return null; }

            return ie.First();
        }

        /// <summary>
        /// ドラッグ開始地点のコントロール。
        /// </summary>
        public ItemsControl Source { get; protected internal set; }

        /// <summary>
        /// ドロップ先のコントロール一覧。
        /// </summary>
        public IList<ItemsControl> TargetList { get; protected internal set; }

        /// <summary>
        /// ドラッグ開始地点。
        /// </summary>
        public Point StartPoint { get; set; }

        /// <summary>
        /// ドラッグ中かどうか。
        /// </summary>
        public bool IsDragging
        {
            get { return isDragging; }
            set
            {
                // The other entries' backing field is written directly, so this setter is not
                // re-entered for them.
                var ie = Setting.Values.Where(item => item.Source != Source && item.IsDragging).Select(item => item);
                foreach (var item in ie) { item.isDragging = false; }
                // Assigning false also clears the others, so ending a drag leaves no entry
                // dragging.
                isDragging = value;
            }
        }

        /// <summary>
        /// ドロップしたかどうか。
        /// </summary>
        public bool IsDropped { get; set; }

        /// <summary>
        /// ドロップ可能かどうか。
        /// </summary>
        public bool IsDropable { get; set; }
        
        /// <summary>
        /// ドラッグ中のカーソル形状。
        /// </summary>
        public Cursor DraggingCursor { get; set; }        

        /// <summary>
        /// ドラッグデータ。
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// An instance built directly here is not put in the dictionary, so the static lookups and
        /// the IsDragging exclusivity never see it.
        /// </summary>
        public PrDragDropItem (ItemsControl source, IList<ItemsControl> targets)
        {
            Source = source;
            TargetList = targets;
        }

        /// <summary>
        /// 未登録のドロップ先をドロップ先一覧に追加します。
        /// </summary>
        private void AddTargetList(IEnumerable<ItemsControl> targetList)
        {
            // The stored list is the one passed to the first CreateItem call, so the caller's own
            // list grows too.
            foreach (var item in targetList) { if (!TargetList.Contains(item)) { TargetList.Add(item); } }
        }

        private bool isDragging = false;
        /// <summary>
        /// Keyed by control reference and static, so the entries are shared across the whole
        /// AppDomain.
        /// </summary>
        private static readonly IDictionary<ItemsControl, PrDragDropItem> Setting = new Dictionary<ItemsControl, PrDragDropItem>();
    }
}
