/*
 * Handles user events of the viewer window for the page thumbnail list, the printer drop-down, the
 * preview canvas and the zoom box. Thumbnail handlers edit the PrThumbnailListItemCollection held
 * in lstThumbnail.DataContext inside a lock on that collection's type. They then update the status
 * bar counts, the preview grid's visibility, the selection and the page-move state, usually in
 * that order. The field m_bolIsUpdate is set true around programmatic writes to SelectedIndex and
 * BeforeSelectedIndex, and m_bolResumeDrawing is set false while pages are enabled or disabled in
 * bulk. Most handlers show a wait cursor, write failures to the event log and a message box, and
 * reset the cursor in finally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.ComponentModel;
using System.Printing;
#region Intercom using
#endregion

namespace Intercom.SuperPrint
{
    /// <summary>
    /// SuperPrint Viewer のビュー
    /// </summary>
    public partial class SuperPrintViewer : Window, INotifyPropertyChanged
    {
        #region イベント ( SuperPrintViewer : UIElement )

        #region サムネイル

        /// <summary>
        /// サムネイルのドラッグ中に発生
        /// (リストの上端・下端付近では選択を前後に移動してスクロールする)
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void lstThumbnails_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // sender is expected to be the ListBoxItem under the pointer. If it is anything
                // else, the cast yields null, the next line throws, and the empty catch ends the
                // handler without a message.
                ListBoxItem lstitem = sender as ListBoxItem;
                int beforeselected1 = lstThumbnail.Items.IndexOf(lstitem.Content);
                // The hovered item is selected first, so the selection follows the pointer while
                // it moves over the list.
                lstThumbnail.SelectedIndex = beforeselected1;
                // The position is taken relative to the whole list, not the item, so the two
                // 3-unit bands below lie at the list's top and bottom edges.
                Point lstitempoint = e.GetPosition(lstThumbnail);
                // Example: with ActualHeight 400, Y = 2 falls in the top band and Y = 398 falls in
                // the bottom band (397 to 400). Any Y between them only keeps the hovered item
                // selected.
                if (0 <= lstitempoint.Y && lstitempoint.Y <= 3)
                {
                    // At index 0 there is no previous item, so the selection stays where it is
                    // rather than becoming -1.
                    if (beforeselected1 != 0)
                    {
                        lstThumbnail.SelectedIndex = beforeselected1 - 1;
                        // Each DragOver event in the edge band moves the selection one item
                        // further and scrolls it into view, so holding the pointer there keeps the
                        // list scrolling.
                        lstThumbnail.ScrollIntoView(lstThumbnail.SelectedItem);
                    }
                }
                else if (lstThumbnail.ActualHeight - 3 <= lstitempoint.Y && lstitempoint.Y <= lstThumbnail.ActualHeight)
                {
                    // The last item has no next item, so the selection only moves down while it is
                    // below Count - 1.
                    if (beforeselected1 < lstThumbnail.Items.Count - 1)
                    {
                        lstThumbnail.SelectedIndex = beforeselected1 + 1;
                        lstThumbnail.ScrollIntoView(lstThumbnail.SelectedItem);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// サムネイルをドラッグ＆ドロップして並び順が変更された時に発生
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void lstThumbnail_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // The wait cursor is reset in the finally block on every path, including failures.
                this.SetCursor(Cursors.Wait);

                // The drag payload must be a PrDragDropItem whose Data is the dragged ListBoxItem.
                // Any other payload makes a cast throw, which the catch below reports as a failed
                // reorder.
                PrDragDropItem dragDropItem = (PrDragDropItem)e.Data.GetData(typeof(PrDragDropItem));
                ListBoxItem lbitem = (ListBoxItem)dragDropItem.Data;
                // ContainerFromElement walks up from the element under the pointer to its
                // ListBoxItem container. It returns null for a drop on empty list space. In that
                // case, or when an item is dropped on itself, none of the steps below run, and
                // IsDropped is not set either.
                ListBoxItem currentDropDestinationItem = ItemsControl.ContainerFromElement(lstThumbnail, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (currentDropDestinationItem != null && lbitem != currentDropDestinationItem) //同じものは処理しない。
                {
                    //移動先のサムネイルの上下どちらに挿入するか
                    bool IsInsertUp_CurrentDropDestinationItem = false;
                    Point mousePoint = e.GetPosition(currentDropDestinationItem);
                    // The drop goes before the target when the pointer is in its upper half.
                    // Example: for an item 120 high, Y = 50 inserts above it and Y = 80 inserts
                    // below it.
                    if (mousePoint.Y < currentDropDestinationItem.ActualHeight / 2) //－:上
                    {
                        IsInsertUp_CurrentDropDestinationItem = true;
                    }

                    //移動対象のサムネイルのコレクション中のインデックスを取得
                    lock (typeof(PrThumbnailListItemCollection))
                    {
                        // The lock's entry is logged so it can be matched against the other
                        // handlers that take the same lock.
                        SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : lstThumbnail_Drop()");

                        // A DataContext that is not this collection gives null here, and the next
                        // line's IndexOf throws into the catch.
                        PrThumbnailListItemCollection thumbnailColl = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                        int dropIndex = 0;
                        // The dragged item is removed before the target index is looked up, so
                        // dropIndex counts positions in the shortened list. Example: in
                        // [A,B,C,D,E], dragging B below D removes B to give [A,C,D,E]. D is then
                        // at index 2, adding 1 gives 3, and inserting there yields [A,C,D,B,E].
                        int dragIndex = thumbnailColl.IndexOf(lbitem.Content as PrThumbnailListItem);
                        //移動対象のサムネイルをコレクションから削除
                        thumbnailColl.RemoveAt(dragIndex);
                        //移動先のサムネイルのコレクション中のインデックスを取得
                        dropIndex = thumbnailColl.IndexOf(currentDropDestinationItem.Content as PrThumbnailListItem);
                        //上下オフセットを加味
                        if (!IsInsertUp_CurrentDropDestinationItem)
                        {
                            // A drop in the lower half goes one past the target, so the moved item
                            // lands right after it.
                            dropIndex++;
                        }
                        //移動対象のサムネイルをコレクションに挿入
                        thumbnailColl.Insert(dropIndex, lbitem.Content as PrThumbnailListItem);

                        //サムネイルの描画を更新
                        lstThumbnail.Items.Refresh();

                        //選択しているサムネイルを挿入したサムネイルに変更
                        lstThumbnail.SelectedIndex = dropIndex;
                        //「ページ移動([Ctrl]+[上][下])」ボタン押下から戻るときのための変数のクリア
                        lstThumbnail.BeforeSelectedIndex = dropIndex;
                    }

                    //ドラッグポインター画像を消す
                    dragDropItem.IsDropped = true;

                    //プレビューを更新
                    DrawPreview();
                    //ツールバーの「ページ移動([Ctrl]+[上][下])」ボタンの使用可否を更新
                    UpdatePageMoveInfo();
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended after a line break and shown both in the event
                // log and to the user.
                string msg = "サムネイルの並べ替えに失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - サムネイルの並べ替え", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.SetCursor(null);
            }
        }

		/// <summary>
		/// サムネイルのコンテキストメニュー表示時
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void lstThumbnail_ContextMenuOpening( object sender, ContextMenuEventArgs e )
		{
			// Called on every opening, before the menu appears, so the item states are recomputed
			// each time rather than once.
			ChangeEnabledThumbnailContextMenu();
		}

		/// <summary>
		/// サムネイルのコンテキストメニューの「空白ページを挿入」押下時に発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void mnuAddBlankPage_Click( object sender, RoutedEventArgs e )
		{
            try
            {
                // The cursor is reset and BeforeSelectedIndex is synced in finally, even when the
                // DataContext is not a thumbnail collection and nothing else happens.
                this.SetCursor(Cursors.Wait);

                PrThumbnailListItemCollection items = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                if (items != null)
                {
                    // The blank item is built outside the lock, so only the insert runs while the
                    // collection is locked.
                    PrThumbnailListItem blankitem = CreateBlankThumbnailItem();
                    int selectedIndex = -1;
                    lock (typeof(PrThumbnailListItemCollection))
                    {
                        SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : mnuAddBlankPage_Click()");
                        // With a selection, the blank page is inserted at the selected index,
                        // which places it before the selected page and shifts that page and all
                        // later pages down by one.
                        if (lstThumbnail.SelectedIndex != -1)
                        {
                            items.Insert(lstThumbnail.SelectedIndex, blankitem);
                            selectedIndex = lstThumbnail.SelectedIndex - 1;
                        }
                        else
                        {
                            // With no selection, Landscape is set from the blank item's thumbnail
                            // width and height before the blank item is appended at the end. The
                            // selection target becomes 0.
                            Landscape = IsLandscape(blankitem.ThumbnailWidth, blankitem.ThumbnailHeight);
                            items.Add(blankitem);
                            selectedIndex = 0;
                        }
                    }
                    // The status bar counts are refreshed after the lock is released, so these
                    // calls read the collection with the new page already in it.
                    SetStatusBarEnabledPrintCount(); //EMF ページ数
                    SetStatusBarPrintPaperCount(); //プリント部数
                    // The preview grid is shown only while at least one item's EmfFile.IsPrint is
                    // true. If none is, it collapses and the selection step below is skipped.
                    grdPreview.Visibility = items.Count((_item) => { return _item.EmfFile.IsPrint; }) != 0 ? Visibility.Visible : Visibility.Collapsed;
                    lstThumbnail.Items.Refresh();
                    // Exactly one item means the list was empty before this insert. Only then are
                    // the preview's rotation and zoom set up from scratch.
                    if (lstThumbnail.Items.Count == 1)
                    {
                        bool revolved = true;
                        if (Landscape)
                        {
                            // In landscape, revolved stays true except for layouts of 2 and 8
                            // pages per sheet. Example: Landscape with LayoutCount 4 gives true,
                            // and with LayoutCount 2 gives false.
                            switch (LayoutCount)
                            {
                                case 1: break;
                                case 2: revolved = false; break;
                                case 3: break;
                                case 4: break;
                                case 8: revolved = false; break;
                                default: break;
                            }
                        }
                        else
                        {
                            // In portrait, the result is the reverse: true only for 2 and 8, and
                            // false for every other count, including ones not listed. Both
                            // switches together give revolved = Landscape != (LayoutCount is 2 or
                            // 8).
                            switch (LayoutCount)
                            {
                                case 1: revolved = false; break;
                                case 2: break;
                                case 3: revolved = false; break;
                                case 4: revolved = false; break;
                                case 8: break;
                                default: revolved = false; break;
                            }
                        }
                        // RotatePreview receives the decision for this first page only. Later
                        // inserts leave the preview's rotation alone.
                        RotatePreview(revolved);
                    }
                    // The computed selection is applied only when the preview is visible, so an
                    // all-disabled list keeps its current selection.
                    if (grdPreview.Visibility == Visibility.Visible)
                    {
                        lstThumbnail.SelectedIndex = selectedIndex;
                    }
                    if (lstThumbnail.Items.Count == 1)
                    {
                        // FitPreviewZoom runs for the first page only, after rotation, so the fit
                        // uses the rotated preview.
                        FitPreviewZoom();
                    }
                    UpdatePageMoveInfo();
                }
            }
            catch (Exception ex)
            {
                string msg = "空白ページの挿入に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - 空白ページの挿入", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // m_bolIsUpdate is set true only around the BeforeSelectedIndex write, which runs
                // even when the insert failed.
                m_bolIsUpdate = true;
                lstThumbnail.BeforeSelectedIndex = lstThumbnail.SelectedIndex;
                m_bolIsUpdate = false;
                this.SetCursor(null);
            }
		}

        /// <summary>
        /// サムネイルのコンテキストメニューの「ページを削除」押下時に発生
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void mnuDeletePate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The previous BeforeSelectedIndex is kept before being overwritten, so that a
                // "No" answer below can put the selection back on it.
                int beforeindex = lstThumbnail.BeforeSelectedIndex;
                lstThumbnail.BeforeSelectedIndex = lstThumbnail.SelectedIndex;

                // Nothing is removed unless the user confirms. The "No" branch only repairs the
                // selection.
                if (MessageBox.Show(this, "選択されたページを削除します。\r\nよろしいですか？", "Print Expert - ページの削除", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.SetCursor(Cursors.Wait);

                    // The selected index is saved before removal. Afterwards it names the page
                    // that slid into the deleted slot, or equals Count when the last page was
                    // deleted.
                    int index = lstThumbnail.SelectedIndex;
                    PrThumbnailListItemCollection items = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                    
                    lock (typeof(PrThumbnailListItemCollection))
                    {
                        SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : mnuDeletePate_Click()");

                        //「ページ移動([Ctrl]+[上][下])」ボタン押下から戻るときと悶着してるので処理を止めておく
                        m_bolIsUpdate = true;

                        // m_intEmfPageCount counts only pages whose EmfFile is not an inserted
                        // page. Deleting an inserted page leaves it unchanged.
                        if (!items[lstThumbnail.SelectedIndex].EmfFile.IsInsertPage)
                        {
                            m_intEmfPageCount--;
                        }
                        // m_bolIsUpdate is already true here and stays true until the selection
                        // below has been set.
                        items.RemoveAt(lstThumbnail.SelectedIndex);
					}

                    SetStatusBarEnabledPrintCount(); //EMF ページ数
                    SetStatusBarPrintPaperCount(); //プリント部数

                    // When the last page was deleted, the preview is collapsed and DrawPreview is
                    // not called.
                    if (lstThumbnail.Items.Count != 0)
                    {
                        lstThumbnail.Items.Refresh();

                        //プレビュー描画
                        grdPreview.Visibility = items.Count((_item) => { return _item.EmfFile.IsPrint; }) != 0 ? Visibility.Visible : Visibility.Collapsed;
                        if (grdPreview.Visibility == Visibility.Visible)
                        {
                            // While the saved index is still in range, the page that moved into
                            // the deleted page's slot is the first choice for the new selection.
                            if (lstThumbnail.Items.Count > index) 
                            {
                                // If that page is not printable, the search runs forward to the
                                // end and then wraps from 0. The preview being visible guarantees
                                // at least one printable item, so one of the two loops always
                                // finds it.
                                if (!items[index].EmfFile.IsPrint)
                                {
                                    int i;
                                    for (i = index; i < items.Count; i++)
                                    {
                                        if (items[i].EmfFile.IsPrint)
                                        {
                                            index = i;
                                            break;
                                        }
                                    }

                                    //最後のページ以降に印刷されるのがない場合
                                    if (i == items.Count)
                                    {
                                        // Example: after deletion the list is [P0 printable, N1,
                                        // N2] and index = 1. The forward loop finds nothing and
                                        // ends with i == 3 == Count. This loop then finds index 0,
                                        // which becomes the selection.
                                        for (i = 0; i < index; i++)
                                        {
                                            if (items[i].EmfFile.IsPrint)
                                            {
                                                index = i;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // BeforeSelectedIndex is set to the same value so that the
                                // page-move state starts from the new selection.
                                lstThumbnail.SelectedIndex = index;
                                //「ページ移動([Ctrl]+[上][下])」ボタン押下から戻るときのための変数のクリア
                                lstThumbnail.BeforeSelectedIndex = index;
                            }
                            else
                            {
                                // When the deleted page was the last one, the saved index equals
                                // Count, so the first printable page from the start is chosen.
                                for (int i = 0; i < items.Count; i++)
                                {
                                    if (items[i].EmfFile.IsPrint)
                                    {
                                        lstThumbnail.SelectedIndex = i;
                                        lstThumbnail.BeforeSelectedIndex = i;
                                        break;
                                    }
                                }
                            }
                        }

                        // The flag is cleared before DrawPreview so the redraw is not treated as
                        // part of the update. The finally block clears it again on the other
                        // paths.
                        m_bolIsUpdate = false;
                        DrawPreview();
                    }
                    else
                    {
                        // Collapsed only when the list became empty. UpdatePageMoveInfo still runs
                        // after this.
                        grdPreview.Visibility = Visibility.Collapsed;
                    }
                    //ツールバーの「ページ移動([Ctrl]+[上][下])」ボタンの使用可否を更新
                    UpdatePageMoveInfo();
                }
                else
                {
                    // When the user declines and the current page is not printable, the selection
                    // and BeforeSelectedIndex go back to the saved index, with m_bolIsUpdate set
                    // true during the change. With no selected item, the cast yields null and the
                    // catch reports a failed delete.
                    if (!(lstThumbnail.SelectedItem as PrThumbnailListItem).EmfFile.IsPrint)
                    {
                        try
                        {
                            m_bolIsUpdate = true;
                            lstThumbnail.SelectedIndex = beforeindex;
                            lstThumbnail.BeforeSelectedIndex = beforeindex;
                        }
                        finally
                        {
                            m_bolIsUpdate = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "ページの削除に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - ページの削除", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Clears the flag on every path, including an exception thrown while it was set
                // inside the lock.
                m_bolIsUpdate = false;
                this.SetCursor(null);
            }
        }

        /// <summary>
        /// サムネイルのコンテキストメニューの「回転しない」押下時に発生
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void cmnEmfRotateNon_Click( object sender, RoutedEventArgs e )
        {
            // The index comes from the thumbnail list's selection and is -1 when nothing is
            // selected. An angle of 0 means no rotation.
            RotateEmf( lstThumbnail.SelectedIndex, 0 );
        }

        /// <summary>
        /// サムネイルのコンテキストメニューの「右に90度回転」押下時に発生
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void cmnEmfRotateRight_Click( object sender, RoutedEventArgs e )
        {
            // 90 is passed for a quarter turn to the right.
            RotateEmf( lstThumbnail.SelectedIndex, 90 );
        }

        /// <summary>
        /// サムネイルのコンテキストメニューの「左に90度回転」押下時に発生
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void cmnEmfRotateLeft_Click( object sender, RoutedEventArgs e )
        {
            // A left turn is passed as 270, which is three right quarter turns, so angles stay in
            // the 0 to 359 range.
            RotateEmf( lstThumbnail.SelectedIndex, 270 );
        }

		/// <summary>
		/// サムネイルのコンテキストメニューの「このページを有効化」押下時に発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void mnuEnabledPage_Click( object sender, RoutedEventArgs e )
		{
            try
            {
                this.SetCursor(Cursors.Wait);

                //選択しているサムネイルが有効に変更される
                PrThumbnailListItemCollection items = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                // The selected index is used directly. Any exception from the lookup or from
                // SetIsPrint is reported by the catch below.
                SetIsPrint(items[lstThumbnail.SelectedIndex], true);
            }
            catch (Exception ex)
            {
                string msg = "ページの有効化に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - ページの有効化", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // After enabling, BeforeSelectedIndex is synced to the selection. The disable
                // handler below does not do this step.
                m_bolIsUpdate = true;
                lstThumbnail.BeforeSelectedIndex = lstThumbnail.SelectedIndex;
                m_bolIsUpdate = false;

                this.SetCursor(null);
            }
		}

		/// <summary>
		/// サムネイルのコンテキストメニューの「このページを無効化」押下時に発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void mnuDisabledPage_Click( object sender, RoutedEventArgs e )
		{
            try
            {
                this.SetCursor(Cursors.Wait);

                //選択しているサムネイルが無効に変更される
                PrThumbnailListItemCollection items = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                // Same flow as enabling, but false is passed, and the finally block only resets
                // the cursor.
                SetIsPrint(items[lstThumbnail.SelectedIndex], false);
            }
            catch (Exception ex)
            {
                string msg = "ページの無効化に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - ページの無効化", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.SetCursor(null);
            }
		}

		/// <summary>
		/// サムネイルのコンテキストメニューの「すべてのページを有効化」押下時に発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void mnuEnabledAllPage_Click( object sender, RoutedEventArgs e )
		{
            try
            {
                this.SetCursor(Cursors.Wait);

                //プレビューの再描画を止める
                m_bolResumeDrawing = false;

                //一つでも有効の状態を変更したら「ページ移動([Ctrl]+[上][下])」のボタンとプレビューと用紙サイズ情報の更新
                bool bolChanged = false;

                // The collection is read once, and the same reference is used for both the loop
                // and the printable count below.
                PrThumbnailListItemCollection thumbnailcoll = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                lock (typeof(PrThumbnailListItemCollection))
                {
                    SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : mnuEnabledAllPage_Click()");

                    // Only items whose IsPrint is false are changed, so bolChanged is true only
                    // when at least one page actually changed. The preview check below reads
                    // EmfFile.IsPrint rather than the item's own IsPrint.
                    thumbnailcoll.ForEach(
                            (_item) =>
                            {
                                if (!_item.IsPrint)
                                {
                                    SetIsPrint(_item, true);
                                    bolChanged = true;
                                }
                            }
                        );
                }

                //プレビューの再描画を再開
                m_bolResumeDrawing = true;

                // When every page was already enabled, no refresh happens at all and only the
                // finally block runs.
                if (bolChanged)
                {
                    //「ページ移動([Ctrl]+[上][下])」ボタンの状態更新
                    UpdatePageMoveInfo();

                    SetStatusBarEnabledPrintCount(); //EMF ページ数
                    SetStatusBarPrintPaperCount(); //プリント部数

                    //プレビュー更新
                    grdPreview.Visibility = thumbnailcoll.Count((_item) => { return _item.EmfFile.IsPrint; }) != 0 ? Visibility.Visible : Visibility.Collapsed;
                    // DrawPreview runs only after drawing has been resumed and only when some page
                    // is printable.
                    if (grdPreview.Visibility == Visibility.Visible)
                    {
                        DrawPreview();
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "全てのページの有効化に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - 全てのページの有効化", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // BeforeSelectedIndex is synced with m_bolIsUpdate set true, as in the single-page
                // enable handler.
                m_bolIsUpdate = true;
                lstThumbnail.BeforeSelectedIndex = lstThumbnail.SelectedIndex;
                m_bolIsUpdate = false;

                this.SetCursor(null);

                // m_bolResumeDrawing is set true again here, so an exception inside the loop
                // cannot leave drawing stopped.
                m_bolResumeDrawing = true;
            }
		}

		/// <summary>
		/// サムネイルのコンテキストメニューの「全てのページを無効化」押下時に発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void mnuDisabledAllPage_Click( object sender, RoutedEventArgs e )
		{
            try
            {
                this.SetCursor(Cursors.Wait);

                //プレビューの再描画を止める
                m_bolResumeDrawing = false;

                //一つでも無効の状態を変更したら「ページ移動([Ctrl]+[上][下])」のボタンとプレビューと用紙サイズ情報の更新
                bool bolChanged = false;

                PrThumbnailListItemCollection thumbnailcoll = lstThumbnail.DataContext as PrThumbnailListItemCollection;
                lock (typeof(PrThumbnailListItemCollection))
                {
                    SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : mnuDisabledAllPage_Click()");

                    // Mirror of the enable loop: only items that are currently printed are
                    // changed, and bolChanged records whether any was.
                    thumbnailcoll.ForEach(
                            (_item) =>
                            {
                                if (_item.IsPrint)
                                {
                                    SetIsPrint(_item, false);
                                    bolChanged = true;
                                }
                            }
                        );
                }

                //プレビューの再描画を再開
                m_bolResumeDrawing = true;

                // With nothing to disable, the page-move state, status bar and preview are left
                // alone.
                if (bolChanged)
                {
                    //「ページ移動([Ctrl]+[上][下])」ボタンの状態更新
                    UpdatePageMoveInfo();

                    SetStatusBarEnabledPrintCount(); //EMF ページ数
                    SetStatusBarPrintPaperCount(); //プリント部数

                    //プレビュー更新
                    grdPreview.Visibility = thumbnailcoll.Count((_item) => { return _item.EmfFile.IsPrint; }) != 0 ? Visibility.Visible : Visibility.Collapsed;
                    // Disabling every page leaves no printable page, so the grid collapses and
                    // DrawPreview is skipped.
                    if (grdPreview.Visibility == Visibility.Visible)
                    {
                        DrawPreview();
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "全てのページの無効化に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - 全てのページの無効化", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.SetCursor(null);

                // Drawing is re-enabled here even after a failure inside the loop.
                m_bolResumeDrawing = true;
            }
		}

        #endregion

        #region プリンター

        /// <summary>
        /// プリンターのリストボックス ( ToolBar 内 ComboBox の ComboBoxItem) で選択しているインデックスが変更すると発生
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void lstPrinters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The current override cursor is kept and put back in finally, instead of being reset
            // to null as the other handlers do.
            Cursor beforeCursor = Mouse.OverrideCursor;
            try
            {
                // The handler acts only when an item was added and
                // m_bolNeedPrinterSelectionChanged is true. The flag is set false at once, so
                // later selection changes are ignored until something sets it true again.
                if (e.AddedItems.Count != 0 && m_bolNeedPrinterSelectionChanged)
                {
                    m_bolNeedPrinterSelectionChanged = false;
                    try
                    {
                        m_bolIsUpdate = true;
                        this.SetCursor(Cursors.Wait);
                        // Every printer is visited. Only the one whose name equals
                        // m_strBeforeSelectedPrinterName is marked selected, and its name is
                        // written into the header ComboBoxItem. With no match, all printers end up
                        // unselected and the header keeps its old text.
                        m_colPrinters.ForEach(
                            (_printer) =>
                                {
                                    bool onoff = _printer.PrinterPrinterName == m_strBeforeSelectedPrinterName;
                                    _printer.IsPrinterSelected = onoff;
                                    //選択したプリンター名を ComboBox に表示
                                    if (onoff)
                                        (cmbPrinters.Items[0] as ComboBoxItem).Content = m_strBeforeSelectedPrinterName;
                                }
                         );
                    }
                    finally
                    {
                        // The inner finally clears m_bolIsUpdate even when the loop throws, before
                        // the outer catch shows the error.
                        m_bolIsUpdate = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "プリンターの変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - プリンターの変更", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.SetCursor(beforeCursor);
            }
        }

        /// <summary>
        /// ドロップダウン中にマウスホイールで ComboBoxItem が変更できるようにする
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void cmbPrinters_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // The wheel changes the printer only while the combo box itself has focus.
                // Otherwise the event passes on untouched.
                if (cmbPrinters.IsFocused)
                {
                    this.SetCursor(Cursors.Wait);

                    //プリンターのリストボックスで選択しているインデックスを次に変更
                    if (e.Delta < 0)
                    {
                        // A negative Delta (wheel rolled toward the user) moves to the next
                        // printer. This handler does not check the upper end.
                        SelectedPrinterIndex++;
                    }

                    //プリンターのリストボックスで選択しているインデックスを前に変更
                    else if (e.Delta > 0 && SelectedPrinterIndex > 0) //0 以下にはならないようにしておく
                    {
                        // A positive Delta moves to the previous printer, but only while the index
                        // is above 0, so it never goes below 0.
                        SelectedPrinterIndex--;
                    }
                    // Marking the event handled keeps the wheel from also reaching the default
                    // handling. This applies even when Delta is 0.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                string msg = "プリンターの変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - プリンターの変更", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.SetCursor(null);
            }
        }

        /// <summary>
        /// lstPrinters 内の ComboBoxItem が読み込まれたとき
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void lstPrinters_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //まずはハイライトが付いたプリンターを元に戻す。
                try
                {
                    // Only the first highlighted printer is cleared. That is enough because these
                    // handlers clear the old highlight before setting a new one, so at most one
                    // printer is highlighted.
                    foreach (PrPrinterListItem listitem in m_colPrinters)
                    {
                        if (listitem.IsPrinterHighLighted)
                        {
                            listitem.IsPrinterHighLighted = false;
                            break;
                        }
                    }
                }
                catch { }

                //選択しているプリンターを特定。
                PrPrinterListItem selecteditem = null;
                try
                {
                    foreach (PrPrinterListItem listitem in m_colPrinters)
                    {
                        // The printer saved in m_UserSettings is matched by exact name, and the
                        // first match wins.
                        if (listitem.PrinterPrinterName == m_UserSettings.PrinterName) //ユーザー設定情報に保存されていたプリンター名で同じものを検索
                        {
                            selecteditem = listitem;
                            break;
                        }
                    }
                }
                catch { }

                //選択されているプリンターが取得できなかった場合はハイライトを表示してスクロールさせても仕方がないのでスルー。
                if (selecteditem != null)
                {
                    selecteditem.IsPrinterHighLighted = true;
                    ComboBoxItem cbi = cmbPrinters.Items[0] as ComboBoxItem;
                    // The inner ListBox is found by name in the first ComboBoxItem's template. If
                    // the template has no element with that name, the highlight is still set but
                    // nothing scrolls.
                    ListBox lb = cbi.Template.FindName("lstPrinters", cbi) as ListBox;
                    if (lb != null)
                    {
                        lb.ScrollIntoView(selecteditem); //選択したプリンター表示にスクロールさせる。
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// プリンターリストを開いているとき
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void cmbPrinters_DropDownOpened(object sender, EventArgs e)
        {
            // Same steps as lstPrinters_Loaded, repeated on every opening so the highlight and
            // scroll position return to the saved printer.
            try
            {
                //まずはハイライトが付いたプリンターを元に戻す。
                try
                {
                    foreach (PrPrinterListItem listitem in m_colPrinters)
                    {
                        if (listitem.IsPrinterHighLighted)
                        {
                            listitem.IsPrinterHighLighted = false;
                            break;
                        }
                    }
                }
                catch { }

                //選択しているプリンターを特定。
                PrPrinterListItem selecteditem = null;
                try
                {
                    foreach (PrPrinterListItem listitem in m_colPrinters)
                    {
                        // Matched by exact name against the saved setting. If none matches, the
                        // highlight stays cleared.
                        if (listitem.PrinterPrinterName == m_UserSettings.PrinterName) //ユーザー設定情報に保存されていたプリンター名で同じものを検索
                        {
                            selecteditem = listitem;
                            break;
                        }
                    }
                }
                catch { }

                //選択されているプリンターが取得できなかった場合はハイライトを表示してスクロールさせても仕方がないのでスルー。
                if (selecteditem != null)
                {
                    selecteditem.IsPrinterHighLighted = true;
                    ComboBoxItem cbi = cmbPrinters.Items[0] as ComboBoxItem;
                    ListBox lb = cbi.Template.FindName("lstPrinters", cbi) as ListBox;
                    if (lb != null)
                    {
                        lb.ScrollIntoView(selecteditem); //選択したプリンター表示にスクロールさせる。
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// プリンターリストに対してマウス カーソルが移動したとき
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void lstPrinters_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                //まずはハイライトが付いたプリンターを元に戻す。
                try
                {
                    // Clearing first keeps at most one printer highlighted when the pointer moves
                    // from one printer to the next.
                    foreach (PrPrinterListItem listitem in m_colPrinters)
                    {
                        if (listitem.IsPrinterHighLighted)
                        {
                            listitem.IsPrinterHighLighted = false;
                            break;
                        }
                    }
                }
                catch { }
                //カーソルがプリンターにあるときはハイライト効果
                PrPrinterListItem hightlightitem = (sender as ListBoxItem).DataContext as PrPrinterListItem;
                // sender must be a ListBoxItem whose DataContext is a printer. A wrong sender type
                // throws and is swallowed, and a null DataContext just skips the highlight.
                if (hightlightitem != null)
                {
                    hightlightitem.IsPrinterHighLighted = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// プリンターリストからマウス カーソルが離れたとき
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void lstPrinters_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                //まずはハイライトが付いたプリンターを元に戻す。
                try
                {
                    // Leaving the list only clears the highlight and does not restore the saved
                    // printer's highlight.
                    foreach (PrPrinterListItem listitem in m_colPrinters)
                    {
                        if (listitem.IsPrinterHighLighted)
                        {
                            listitem.IsPrinterHighLighted = false;
                            break;
                        }
                    }
                }
                catch { }
            }
            catch { }
        }

        #endregion

        #region プレビュー表示
                
        /// <summary>
        /// プレビュー表示エリアのキャンバスでマウスの右ボタンが押されたとき、押された位置の EMF に合わせて
        /// コンテキストメニューの表示と回転メニューの状態を設定する
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void grdPreviewCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only a right-button press is processed, but the finally block marks every
                // mouse-down on the canvas as handled.
                if (e.ChangedButton == MouseButton.Right && e.ButtonState == MouseButtonState.Pressed)
                {
                    // The position is relative to the canvas. -1 means no layout area was found at
                    // that point.
                    int inAreaIdx = GetNearestAreaIndex(null, e.GetPosition(grdPreviewCanvas), true);
                    if (inAreaIdx != -1)
                    {
                        // The area index is converted to a thumbnail list index and kept in a
                        // field, so the canvas rotate handlers act on the page under the
                        // right-click rather than on the list's selection.
                        m_intMouseRightBtnDownEmfIdx = AreaIdx2LstIdx(inAreaIdx);
                        // A mapped index outside the list hides the menu and resets the field to
                        // -1, the same as a click outside all areas.
                        if (0 <= m_intMouseRightBtnDownEmfIdx && m_intMouseRightBtnDownEmfIdx < lstThumbnail.Items.Count)
                        {
                            grdPreviewCanvas.ContextMenu.Visibility = Visibility.Visible;
                            // Inserted pages cannot be rotated. For them, the three rotate items
                            // are disabled and SetEmfRotateChecked receives -1 instead of the
                            // page's angle.
                            bool isEmf = !(lstThumbnail.DataContext as PrThumbnailListItemCollection)[m_intMouseRightBtnDownEmfIdx].EmfFile.IsInsertPage;
                            SetEmfRotateChecked(isEmf ? (lstThumbnail.DataContext as PrThumbnailListItemCollection)[m_intMouseRightBtnDownEmfIdx].EmfFile.Angle : -1);
                            cmnEmfRotateNon_Canvas.IsEnabled = isEmf;
                            cmnEmfRotateRight_Canvas.IsEnabled = isEmf;
                            cmnEmfRotateLeft_Canvas.IsEnabled = isEmf;
                        }
                        else
                        {
                            m_intMouseRightBtnDownEmfIdx = -1;
                            grdPreviewCanvas.ContextMenu.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        m_intMouseRightBtnDownEmfIdx = -1;
                        grdPreviewCanvas.ContextMenu.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "コンテキスト メニューの表示に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - コンテキスト メニューの表示", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Marking the event handled stops it here for every button, including the
                // right-clicks that show the menu.
                e.Handled = true;
                this.SetCursor(null);
            }
        }

        /// <summary>
        /// ビューを初めて開いたときなどにプレビュー画像サイズの自動調整
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void grdPreview_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            try
            {
                // The fit runs only when the grid becomes visible, not when it is hidden.
                if (grdPreview.IsVisible)
                {
                    FitPreviewZoom();
                }
            }
            catch { }
        }

        #region プレビューのコンテキストメニュー
        /// <summary>
        /// プレビューのコンテキストメニューの「回転しない」押下時に発生
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void cmnEmfRotateNon_Canvas_Click( object sender, RoutedEventArgs e )
        {
            // Uses the index saved at the last right-click, which is -1 when that click was
            // outside any valid page.
            RotateEmf( m_intMouseRightBtnDownEmfIdx, 0 );
        }

		/// <summary>
		/// プレビューのコンテキストメニューの「右に90度回転」押下時に発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void cmnEmfRotateRight_Canvas_Click( object sender, RoutedEventArgs e )
        {
            RotateEmf( m_intMouseRightBtnDownEmfIdx, 90 );
        }

		/// <summary>
		/// プレビューのコンテキストメニューの「左に90度回転」押下時に発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void cmnEmfRotateLeft_Canvas_Click( object sender, RoutedEventArgs e )
        {
            RotateEmf( m_intMouseRightBtnDownEmfIdx, 270 );
        }
        #endregion

        #region ズーム
		/// <summary>
		/// ズームの値が変更されると発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void txtZoom_TextChanged( object sender, TextChangedEventArgs e )
		{
            try
            {
                this.SetCursor(Cursors.Wait);

                // The starting 100 is always overwritten by TryParse and serves only as an initial
                // value.
                int intZoomValue = 100;
                // An empty box falls back to the last accepted value, so clearing the text does
                // not change the stored zoom.
                string value = txtZoom.Text != "" ? txtZoom.Text : m_intBeforeZoomValue.ToString();

                // TryParse accepts an optional sign and surrounding spaces but no other
                // characters. Example: "12a" fails, and the text is put back to the last accepted
                // value, which raises this event again with valid text.
                if (!int.TryParse(value, out intZoomValue)) //半角数字か。(数字以外は変更しない。)
                {
                    txtZoom.Text = m_intBeforeZoomValue.ToString();
                }
                else
                {
                    // The value is only stored here. The zoom is applied on Return through
                    // UpdateZoomRate, or replaced when focus leaves.
                    m_intBeforeZoomValue = intZoomValue;
                }
            }
            catch (Exception ex)
            {
                string msg = "ズームの変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - ズームの変更", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.SetCursor(null);
            }
		}

		/// <summary>
		/// ズームの値でキー入力すると発生
		/// </summary>
		/// <param name="sender">EventHandler　に準じます</param>
		/// <param name="e">EventHandler　に準じます</param>
		private void txtZoom_KeyDown( object sender, KeyEventArgs e )
		{
            try
            {
                // Only the Return key applies the zoom. Other keys just edit the text.
                if (e.Key == Key.Return)
                {
                    this.SetCursor(Cursors.Wait);

                    UpdateZoomRate();
                }
            }
            catch (Exception ex)
            {
                string msg = "ズームの変更に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + msg);
                MessageBox.Show(this, msg, "Print Expert - ズームの変更", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.SetCursor(null);
            }
		}

        /// <summary>
        /// ズームの値の TextBox から他の場所にフォーカスが移動すると発生
        /// </summary>
        /// <param name="sender">EventHandler　に準じます</param>
        /// <param name="e">EventHandler　に準じます</param>
        private void txtZoom_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetCursor(Cursors.Wait);

                // Leaving the box shows the last accepted value. Example: after clearing the box
                // and tabbing away, the previous number reappears.
                txtZoom.Text = m_intBeforeZoomValue.ToString();
            }
            catch { }
            finally
            {
                this.SetCursor(null);
            }
        }
        #endregion

        #endregion

        #endregion
    }
}
