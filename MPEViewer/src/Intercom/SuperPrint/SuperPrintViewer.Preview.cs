/*
 * Builds and shows the print preview for the thumbnail list, and keeps the printer and paper
 * selection in step with it. DrawPreview() checks the thumbnail selection and builds print control
 * data. It passes that data to CreatePreviewBmp(), which reads the selection, the sheet number
 * from GetPrintPageNum() and the draw indexes on the UI thread; PrDrawPreview then renders a
 * bitmap that becomes the preview canvas background. DrawPreview(), InsertBlankPage() and
 * SetIsPrint() lock on the PrThumbnailListItemCollection type while they read or change the
 * thumbnails. SetPrinterName() picks a printer and then calls EnumPaperSizes(), which refills the
 * paper list and chooses a paper through SelectPaper(). Methods that may run off the UI thread
 * check the application dispatcher and marshal through this window's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Intercom.SuperPrint
{
	/// <summary>
	/// SuperPrintViewer.xaml の相互作用ロジック
	/// </summary>
	public partial class SuperPrintViewer : Window, INotifyPropertyChanged
	{
		#region プライベートメソッド

		/// <summary>
		/// 印刷する用紙枚数を取得する。
		/// </summary>
		/// <param name="_intStartEmfIdx">複数面印刷時の開始emfインデックス(0～(複数面数-1)。)を返す。</param>
		/// <returns>印刷する用紙枚数。</returns>
		private int GetPrintPageNum(ref int _intStartEmfIdx)
		{
			int intPrintPageNum = 0;

			// 印刷する用紙枚数を取得する。
			int intLayoutNum = LayoutCount;
			// The list returned for true is searched below for a contiguous run equal to the list
			// returned for false.
			List<int> lstDrawEmfIndexes = GetDrawEmfIndexes(true);
			List<int> lstPrintEmfIndexes = GetDrawEmfIndexes(false);
			// Tries each start offset at which the false list still fits inside the true list; for
			// example, counts 6 and 4 give offsets 0 to 2. _intStartEmfIdx ends as the first
			// offset where every element matches, or as the last offset tried when none matches.
			// If the false list is longer than the true list, the loop doesn't run and the
			// caller's value is kept.
			for (int i = 0; i < (lstDrawEmfIndexes.Count - lstPrintEmfIndexes.Count + 1); i++)
			{
				_intStartEmfIdx = i;
				int j = 0;
				for (j = 0; j < lstPrintEmfIndexes.Count; j++)
				{
					if (lstPrintEmfIndexes[j] != lstDrawEmfIndexes[i + j])
					{
						break;
					}
				}
				// j reaching the count means the inner loop found no mismatch, so the run starts
				// at i.
				if (lstPrintEmfIndexes.Count == j)
				{
					break;
				}
			}

			// Finds where the selected thumbnail sits in the true list; if it is absent, idx ends
			// equal to the list count.
			int idx = 0;
			for (idx = 0; idx < lstDrawEmfIndexes.Count; idx++)
			{
				if (lstDrawEmfIndexes[idx] == lstThumbnail.SelectedIndex)
				{
					break;
				}
			}
			// Integer division turns the position into a sheet number: with LayoutCount 4,
			// position 5 gives sheet 1, which covers positions 4 to 7. A LayoutCount of zero
			// throws DivideByZeroException.
			intPrintPageNum = idx / intLayoutNum;
			return intPrintPageNum;
		}

		/// <summary>
		/// 選択中のサムネイルインデックスに照らし合わせた印刷対象のサムネイルインデックスを取得する。
		/// </summary>
		/// <param name="_lstIsPrintIdxes">印刷対象のサムネイルインデックスリスト。</param>
		/// <returns>選択中のサムネイルインデックスに照らし合わせた印刷対象のサムネイルインデックス。</returns>
		private int GetSelectedAllocIndex(List<int> _lstIsPrintIdxes)
		{
			try
			{
				// Returns -1 when nothing is selected or the list is null or empty, and also when
				// anything inside throws, because the empty catch swallows every exception.
				if (lstThumbnail.SelectedIndex != -1 && _lstIsPrintIdxes != null && _lstIsPrintIdxes.Count > 0)
				{
					// 小冊子の面割り付けのとき
					if (this.BookletMode)
					{
						// In booklet mode the selected thumbnail index is returned unchanged,
						// without consulting the list.
						return lstThumbnail.SelectedIndex;
					}

					// 印刷する用紙枚数を取得する。
					int intLayoutNum = LayoutCount;

					// 選択位置から一番近い開始位置を見つける。
					int intStartPos = 0;
					int intMinNum = int.MaxValue;
					int i = 0;
					for (i = 0; i < _lstIsPrintIdxes.Count; i++)
					{
						// If the selected thumbnail is in the list, returns the first entry of its
						// layout group: with LayoutCount 2 and the selection at list position 3,
						// position 3 / 2 * 2 = 2 is returned.
						if (lstThumbnail.SelectedIndex == _lstIsPrintIdxes[i])
						{
							// 選択位置が配置位置なのでそのまま返す。
							return _lstIsPrintIdxes[i / intLayoutNum * intLayoutNum];
						}
						// Otherwise it tracks the entry whose value is closest to the selection,
						// considering only list positions below the selected index value. Ties
						// keep the earlier position because the comparison is strict.
						if (i < lstThumbnail.SelectedIndex)
						{
							int tmp = Math.Abs(lstThumbnail.SelectedIndex - _lstIsPrintIdxes[i]);
							if (tmp < intMinNum)
							{
								intMinNum = tmp;
								intStartPos = i;
							}
						}
					}
					// With no candidate, intStartPos stays 0 and the first entry is returned.
					return _lstIsPrintIdxes[intStartPos];
				}
			}
			catch { }
			return -1;
		}

		/// <summary>
		/// 印刷対象のインデックス番号を取得する。（プレビュー用）
		/// </summary>
		/// <returns>印刷対象のインデックス番号。</returns>
		private List<int> GetIsPrintIndexes()
		{
			// 印刷対象のインデックス番号を格納するリスト。
			List<int> lstIsPrintIdxes = new List<int>();

			// thumbnail list item 取得
			PrThumbnailListItemCollection thumbnailListItems = this.lstThumbnail.DataContext as PrThumbnailListItemCollection;
			// When the DataContext isn't a PrThumbnailListItemCollection, an empty list is
			// returned.
			if (thumbnailListItems != null)
			{
				for (int i = 0; i < thumbnailListItems.Count; i++)
				{
					// The result holds list positions, in order, of each thumbnail whose
					// EmfFile.IsPrint is true.
					if (thumbnailListItems[i].EmfFile.IsPrint)
					{
						lstIsPrintIdxes.Add(i);
					}
				}
			}

			return lstIsPrintIdxes;
		}

		/// <summary>
		/// プレビューを初期化する。
		/// </summary>
		private void ClearPreview()
		{
			// Removing the brush blanks the canvas, so the previous page isn't left showing if
			// building the new image fails.
			this.grdPreviewCanvas.Background = null;
		}

		/// <summary>
		/// プレビュー用イメージを作成する。
		/// </summary>
		/// <param name="_data">印刷制御情報。</param>
		/// <returns>プレビューイメージ。未選択時はnull。</returns>
		private System.Drawing.Bitmap CreatePreviewBmp(PrPrintControlData _data, bool _bolIsReflectSavingRate2Preview, bool _bolIsReflectResolution, bool _bolFillWhite, bool _bolDrawSeal)
		{
			// The selection state is read through a delegate so that it can run on the UI thread
			// when this method is called from a worker thread. An exception inside the delegate is
			// stored and rethrown here, on the calling thread.
			bool bolIsSelected = false;
			Exception err = null;
			Action act = () =>
			{
				try
				{
					bolIsSelected = this.lstThumbnail.Items.Count > 0 && this.lstThumbnail.SelectedIndex != -1;
				}
				catch (Exception ex)
				{
					err = ex;
				}
			};
			// Runs the delegate inline when the current thread owns the application dispatcher;
			// otherwise Dispatcher.Invoke blocks until the UI thread has run it.
			if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
			{
				act();
			}
			else
			{
				this.Dispatcher.Invoke(act);
			}
			if (err != null)
			{
				throw err;
			}

			// 選択インデックスあり。
			if (bolIsSelected)
			{
				// _bolFillWhite is set on the drawer after construction and before CreatePreview
				// uses it.
				PrDrawPreview drawPreview = new PrDrawPreview(
					_data,
					PrUnitType.Pixel,
					_bolIsReflectResolution);
				drawPreview.FillWhite = _bolFillWhite;
				int intStartEmfIdx = 0, printPageNum = -1;
				List<int> lstDrawEmfIndexes = null;
				// The sheet number, start offset and draw indexes are also computed on the UI
				// thread, because GetPrintPageNum reads lstThumbnail.SelectedIndex.
				act = () =>
				{
					try
					{
						printPageNum = GetPrintPageNum(ref intStartEmfIdx);
						lstDrawEmfIndexes = GetDrawEmfIndexes(false, false);
					}
					catch (Exception ex)
					{
						err = ex;
					}
				};
				if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
				{
					act();
				}
				else
				{
					this.Dispatcher.Invoke(act);
				}
				if (err != null)
				{
					throw err;
				}
				// プレビューの生成
				return drawPreview.CreatePreview(
					lstDrawEmfIndexes,
					printPageNum,
					intStartEmfIdx,
					_bolIsReflectSavingRate2Preview,
					_bolDrawSeal);
			}
			else
			{
				// Returns null when the list is empty or nothing is selected.
				return null;
			}
		}

		/// <summary>
		/// DrawPreview() の内部処理。
		/// </summary>
		/// <param name="_data">印刷制御情報。</param>
		/// <param name="_bolIsInitPreview">プレビューを初期化する場合はtrue。</param>
		private void DrawPreview(PrPrintControlData _data, bool _bolIsInitPreview)
		{
			// プレビューを初期化する。
			ClearPreview();

			// On initialization the canvas is turned to portrait, and the colour flag and saving
			// settings are written into the caller's _data.
			if (_bolIsInitPreview)
			{
				// プレビュー用紙サイズを縦にする。
				this.RotatePreview(false);
				// When the agent settings' MonochromePreviewFlag is false, colour is forced on for
				// the preview; when it is true, the printer setting's own ColorFlag is kept.
				_data.UserPrinterSetting.ColorFlag = (new PrAgentSettings()).MonochromePreviewFlag ? _data.UserPrinterSetting.ColorFlag : true;
				_data.UserPrinterSetting.SaveRate = this.SaveRate;
				_data.UserPrinterSetting.SavingMethod = this.SavingMethod;
			}
			// The paper size on the caller's _data is overwritten with the canvas size in pixels,
			// so the layout is computed for the preview area.
			_data.PaperSizeInf.RawKind = 0;
			_data.PaperSizeInf.Width = (int)grdPreviewCanvas.Width;
			_data.PaperSizeInf.Height = (int)grdPreviewCanvas.Height;

			// プレビュー用紙で印刷対象情報を作り直す。
			PrDrawPreview drawPreview = new PrDrawPreview(_data, PrUnitType.Pixel);
			int intStartEmfIdx = 0;
			// GetPrintPageNum is called directly here, so this overload must run on the UI thread,
			// unlike CreatePreviewBmp.
			int printPageNum = GetPrintPageNum(ref intStartEmfIdx);

			// プレビュー用イメージを作成する。
			using (Bitmap img = drawPreview.CreatePreview(
							GetDrawEmfIndexes(false, false),
							printPageNum,
							intStartEmfIdx,
							this.UserSettings.IsReflectSavingRate2Preview))
			{
				// The bitmap is converted at the display DPI and disposed at the end of the using
				// block.
				ImageBrush imgbrushPreview = new ImageBrush(
								SuperPrintViewerCommon.Bmp2BitmapSource(
													img,
													_data.DisplayDpiX,
													_data.DisplayDpiY));
				this.grdPreviewCanvas.Background = imgbrushPreview;
			}
		}

		/// <summary>
		/// プレビューを表示する。
		/// </summary>
		/// <param name="_data">印刷情報</param>
		private void DrawPreview(PrPrintControlData _data)
		{
			// Always takes the initialization path.
			DrawPreview(_data, true);
		}

		/// <summary>
		/// プレビューを表示する。
		/// </summary>
		private void DrawPreview()
		{
			// The current override cursor is saved so that the finally block restores it on every
			// path.
			var oldCsr = Mouse.OverrideCursor;
			try
			{
				// Does nothing until the window is loaded, while m_bolIsUpdate is set, or when the
				// window isn't visible.
				if (m_bolIsLoaded && !m_bolIsUpdate && this.Visibility == Visibility.Visible)
				{
					// The wait cursor is set before the lock below is taken. InsertBlankPage and
					// SetIsPrint share that lock. It is taken on a Type object, so it is shared by
					// every instance of this window.
					SetCursor(Cursors.Wait);

					// もし、一覧表に格納している状態を記録する EmfFile.cs/IsPrint が true なのに、
					// 描画対象が false だった時の為の対応。
					// 使い方は、プレビュー表示の部分をロックする。
					// ※ bolIsLoaded bolIsUpdate Visibility.Visible に関わらず常時ロックしているが
					// 問題なければチェックしても良い。
					lock (typeof(PrThumbnailListItemCollection))
					{
						// 緑字表示
						SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : DrawPreview()");

						// プレビューを初期化する。
						this.ClearPreview();

						if (lstThumbnail.Items.Count > 0 && lstThumbnail.SelectedIndex != -1)
						{
							// 印刷制御情報
							PrPrintControlData pcd = this.GetPreviewPrintControlData(true, false, true);
							// The area is measured on a clone because GetEmfAreaRect replaces
							// PaperSizeInf on the data it receives, and pcd is used again for the
							// bitmap.
							RectangleF rectEmfArea
								 = this.GetEmfAreaRect(pcd.Clone(), 0, -1, false);
							// If either side of area 0 is under 10 mm at the display DPI, the user
							// is warned, the earlier area values are restored and the preview is
							// redrawn.
							if (PrCommon.PrUnitConverter.pixel2mm(rectEmfArea.Width, pcd.DisplayDpiX) < 10 ||
								 PrCommon.PrUnitConverter.pixel2mm(rectEmfArea.Height, pcd.DisplayDpiY) < 10)
							{
								MessageBox.Show(
									this,
									"印刷データを表示するための領域が小さすぎるため、プレビューを表示できません。",
									"Print Expert - プレビューの表示",
									MessageBoxButton.OK,
									MessageBoxImage.Exclamation);
								// m_bolIsUpdate is set while restoring so that any DrawPreview
								// triggered by the restore returns at the guard above. The finally
								// block clears it even if the restore throws.
								m_bolIsUpdate = true;
								try
								{
									this.RestoreEmfAreaValues();
								}
								finally
								{
									m_bolIsUpdate = false;
								}
								// The recursive call takes the lock again on the same thread,
								// which Monitor allows. If the restored area is still under 10 mm,
								// this path runs again.
								this.DrawPreview();
								return;
							}

							// プレビューを作成する。
							using (System.Drawing.Bitmap img = CreatePreviewBmp(
																				pcd,
																				UserSettings.IsReflectSavingRate2Preview,
																				true,
																				false,
																				false))
							{
								ImageBrush imgbrushPreview = new ImageBrush(
												SuperPrintViewerCommon.Bmp2BitmapSource(
																					img,
																					pcd.DisplayDpiX,
																					pcd.DisplayDpiY));
								grdPreviewCanvas.Background = imgbrushPreview;
							}
						}
						else
						{
							// With no selection the canvas stays empty.
							grdPreviewCanvas.Background = null;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Walks the exception and its inner exceptions; if any of them is an
				// OutOfMemoryException, advice to close other programs and switch to the low
				// preview resolution is appended.
				string strErrMsg = "プレビューの表示に失敗しました。\r\n" + ex.Message;
				{
					Exception _err = ex;
					do
					{
						if (_err is OutOfMemoryException)
						{
							strErrMsg += "\r\n\r\n" +
											"以下の対応をしてください。\r\n" +
											"\u3000・不要なプログラムを終了させる。\r\n" +
											"\u3000・システム設定のプレビュー解像度を「低解像度」に変更する。";
							break;
						}
						_err = _err.InnerException;
					} while (_err != null);
				}
				SuperPrintViewerCommon.OutEventLogMessage("e " + strErrMsg);
				MessageBox.Show(
					this,
					strErrMsg,
					"Print Expert - プレビューの表示",
					MessageBoxButton.OK,
					MessageBoxImage.Error);

				// プレビューを真っ白に。
				try
				{
					// After a failure a white brush replaces the preview, inside its own try so
					// that a second error can't escape the handler.
					grdPreviewCanvas.Background = new SolidColorBrush(Colors.White);
				}
				catch { }
			}
			finally
			{
				// ナレッジ38950
				try
				{
					// 常時入っていると裏で印刷中にエラーが発生するので、通常終了時にしておく
					this.MemoryEmfAreaValues();
				}
				catch { }

				// Before the cursor is restored, MemoryEmfAreaValues records the area values after
				// every call, including the guard skip, the early return and the error path, and
				// its errors are swallowed. Those recorded values are what RestoreEmfAreaValues
				// brings back.
				SetCursor(oldCsr);
			}
		}

		/// <summary>
		/// EMFファイルを回転する。
		/// </summary>
		/// <param name="_intEmfIdx">対象のEMFファイルのインデックス。</param>
		/// <param name="_intAngle">回転角度。</param>
		private void RotateEmf(int _intEmfIdx, int _intAngle)
		{
			try
			{
				// Sets the rotation check mark and the item's Angle, then redraws. Nothing happens
				// when the DataContext isn't a collection, and an out-of-range index is reported
				// through the message box.
				PrThumbnailListItemCollection thumbnailListItems = this.lstThumbnail.DataContext as PrThumbnailListItemCollection;
				if (thumbnailListItems != null)
				{
					SetEmfRotateChecked(_intAngle);
					thumbnailListItems[_intEmfIdx].EmfFile.Angle = _intAngle;
					this.DrawPreview();
				}
			}
			catch (Exception ex)
			{
				string strErrMsg = "印刷データの回転中にエラーが発生しました。\r\n" + ex.Message;
				PrCommon.EventLog_OutputLogMessage("e " + strErrMsg);
				MessageBox.Show(
					this,
					strErrMsg,
					"Print Expert - 印刷データの回転",
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// 指定座標から一番近いエリアのインデックスを取得する。
		/// </summary>
		/// <param name="_data">印刷情報</param>
		/// <param name="_ptMousePos">マウス座標</param>
		/// <returns>指定座標から一番近いエリアのインデックス</returns>
		private int GetNearestAreaIndex(PrPrintControlData _data, System.Windows.Point _ptMousePos)
		{
			// Defaults to returning the nearest area even when the point lies outside every area.
			return GetNearestAreaIndex(_data, _ptMousePos, false);
		}

		/// <summary>
		/// 指定座標から一番近いエリアのインデックスを取得する。
		/// </summary>
		/// <param name="_data">印刷情報</param>
		/// <param name="_ptMousePos">マウス座標</param>
		/// <param name="_bolInAreaOnly">指定座標がエリアに含まれている場合にのみエリアのインデックスを返す場合は true。</param>
		/// <returns>指定座標から一番近いエリアのインデックス</returns>
		private int GetNearestAreaIndex(PrPrintControlData _data, System.Windows.Point _ptMousePos, bool _bolInAreaOnly)
		{
			// A null _data is replaced with freshly built print control data.
			if (_data == null)
			{
				_data = GetPrintControlData(false, false, true);
			}
			// The paper is replaced by the canvas size, keeping its name, so the area rectangles
			// come out in canvas pixels and can be compared with the mouse position.
			_data.PaperSizeInf = new PaperSize(
											_data.PaperSizeInf.PaperName,
											(int)grdPreviewCanvas.Width,
											(int)grdPreviewCanvas.Height);
			PrPrintDataProc pdp = new PrPrintDataProc(_data, PrUnitType.Pixel, false);
			PointF ptMousePos = new PointF((float)_ptMousePos.X, (float)_ptMousePos.Y);
			int intLayoutCnt = LayoutCount;
			int intResAreaIdx = 0;
			double dblMinLength = double.MaxValue;
			// Returns the first area whose rectangle contains the point. Otherwise it keeps the
			// area whose centre is nearest by straight-line distance; for example, point (10,10)
			// and centre (13,14) are 5 apart.
			for (int areaIdx = 0; areaIdx < intLayoutCnt; areaIdx++)
			{
				// エリアに含まれているならすぐ返す。
				RectangleF rectEmf = pdp.GetEmfRectangle(areaIdx, -1, false);
				if (rectEmf.Contains(ptMousePos))
				{
					return areaIdx;
				}

				// エリアの座標
				PointF ptArea = new PointF(
									rectEmf.Left + rectEmf.Width / 2,
									rectEmf.Top + rectEmf.Height / 2);

				// マウス座標とエリアの距離をだす
				double dblWidth = ptMousePos.X - ptArea.X;
				double dblHeight = ptMousePos.Y - ptArea.Y;
				double dblDistance = Math.Sqrt(dblWidth * dblWidth + dblHeight * dblHeight);

				// 一番近い位置にあるか
				if (dblMinLength > dblDistance)
				{
					intResAreaIdx = areaIdx;
					dblMinLength = dblDistance;
				}
			}

			// When only a containing area counts, the nearest-area result is discarded.
			if (_bolInAreaOnly)
			{
				// エリアに含まれていなかったので -1 を返す。
				return -1;
			}

			// With LayoutCount 0 the loop doesn't run and 0 is returned.
			return intResAreaIdx;
		}

		/// <summary>
		/// エリアの座標を返す。
		/// </summary>
		/// <param name="_data">印刷情報</param>
		/// <param name="_intAreaIdx">エリアインデックス</param>
		/// <param name="_intLstIdx">サムネイルインデックス</param>
		/// <param name="_bolEnabledEmfArea">印刷対象のサムネイルは trueにすると大きいエリアとして返すようになる。</param>
		/// <returns>エリアの座標</returns>
		private RectangleF GetEmfAreaRect(
							 PrPrintControlData _data,
							 int _intAreaIdx,
							 int _intLstIdx,
							 bool _bolEnabledEmfArea)
		{
			PrDeviceHelper.GetDpi(PrDpiOrientation.Horizontal);
			PrDeviceHelper.GetDpi(PrDpiOrientation.Vertical);

			PrThumbnailListItemCollection thumbnailListItems = this.lstThumbnail.DataContext as PrThumbnailListItemCollection;
			// As in GetNearestAreaIndex, PaperSizeInf on _data is replaced with the canvas size,
			// so a caller that passes its own data sees it changed.
			if (_data == null)
			{
				_data = GetPrintControlData(false, false, true);
			}
			_data.PaperSizeInf = new PaperSize(
											_data.PaperSizeInf.PaperName,
											(int)grdPreviewCanvas.Width,
											(int)grdPreviewCanvas.Height);
			PrPrintDataProc pdp = new PrPrintDataProc(_data, PrUnitType.Pixel, false);
			// When _bolEnabledEmfArea is true, true is passed on only for thumbnails that aren't
			// inserted pages. That branch indexes the thumbnail list with _intLstIdx, so it needs
			// a valid index and a collection as DataContext. When it is false, false is passed and
			// the list isn't read.
			RectangleF rect = pdp.GetEmfRectangle(
											_intAreaIdx,
											_intLstIdx,
											_bolEnabledEmfArea ? !thumbnailListItems[_intLstIdx].EmfFile.IsInsertPage : _bolEnabledEmfArea);
			// DrawPreview's 10 mm check sees this height, which is one pixel larger than the
			// rectangle returned by GetEmfRectangle.
			rect.Height += 1;
			return rect;
		}

		/// <summary>
		/// エリアのインデックスからサムネイルのインデックスを返す。
		/// </summary>
		/// <param name="_intAreaIdx">エリアインデックス</param>
		/// <returns>サムネイルインデックス</returns>
		private int AreaIdx2LstIdx(int _intAreaIdx)
		{
			try
			{
				// Maps an area position to a thumbnail index through the false draw list; an
				// out-of-range area or any other error gives -1.
				return GetDrawEmfIndexes(false)[_intAreaIdx];
			}
			catch { }
			return -1;
		}

		/// <summary>
		/// 指定のサムネイルの手前空白ページを挿入する。
		/// </summary>
		/// <param name="_intTargetLstIdx">対象のサムネイルインデックス</param>
		private void InsertBlankPage(int _intTargetLstIdx)
		{
			lock (typeof(PrThumbnailListItemCollection))
			{
				// 緑字表示
				SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : InsertBlankPage()");

				PrThumbnailListItemCollection thumbnailListItems = this.lstThumbnail.DataContext as PrThumbnailListItemCollection;
				if (thumbnailListItems != null)
				{
					// Pads the end of the list with blank thumbnails until index _intTargetLstIdx
					// exists; for example, count 3 and target 5 appends three items at indexes 3,
					// 4 and 5. A target already within the list adds nothing.
					while (thumbnailListItems.Count - 1 < _intTargetLstIdx)
					{
						PrThumbnailListItem tmp = CreateBlankThumbnailItem();
						// When the list starts empty, the shape of the first blank page sets
						// Landscape.
						if (thumbnailListItems.Count == 0)
						{
							Landscape = IsLandscape(tmp.ThumbnailWidth, tmp.ThumbnailHeight);
						}
						thumbnailListItems.Add(tmp);
					}
				}
			}
		}

		/// <summary>
		/// プロパティチェンジ。
		/// </summary>
		/// <param name="_strPropName">プロパティ名。</param>
		private void OnPropertyChanged(string _strPropName)
		{
			// Does nothing when no handler is attached.
			if (PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(_strPropName));
			}
		}

		/// <summary>
		/// カーソルを設定する。Application.Current.Dispatcher.CheckAccess()でエラーが発生するのでにこの関数を経由する。
		/// </summary>
		/// <param name="_csr">カーソル。</param>
		private void SetCursor(Cursor _csr)
		{
			try
			{
				// Failures are swallowed both inside the delegate and around the dispatch. Off the
				// UI thread the delegate is queued at Loaded priority, and the call blocks until
				// it has run.
				Action act = () =>
				{
					try
					{
						Mouse.OverrideCursor = _csr;
					}
					catch { }
				};
				if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
				{
					// UI スレッド
					act();
				}
				else
				{
					// 別スレッド
					this.Dispatcher.Invoke(act, DispatcherPriority.Loaded, null);
				}
			}
			catch { }
		}

		/// <summary>
		/// 用紙の列挙を行う。
		/// </summary>
		/// <param name="_strPrinterName">プリンタ名。</param>
		/// <param name="_bolIsLoad">初期処理ならtrue。</param>
		private void EnumPaperSizes(string _strPrinterName, bool _bolIsLoad)
		{
			try
			{
				// Collects a trace of every paper the printer reports plus the chosen one, written
				// to the event log at the end. Each append has its own try so that tracing can't
				// stop the enumeration.
				StringBuilder sb = new StringBuilder();
				try
				{
					sb.Append(
						string.Format("d Debug Trace : EnumPaperSizes({0})\r\n\r\n", _strPrinterName));
				}
				catch { }

				// On load the paper defaults to RawKind 9; later calls try to keep the current
				// paper's RawKind across the printer change.
				int intPrintRawKind = 9; // A4
				try
				{
					if (!_bolIsLoad && this.PaperSizeInf != null)
					{
						intPrintRawKind = this.PaperSizeInf.RawKind;
					}
				}
				catch { }

				// The list is cleared first, so a failure while reading the papers leaves it empty
				// or partly filled.
				m_colSizes.Clear();
				// Setting PrinterName makes PaperSizes report the sizes supported by that printer.
				System.Drawing.Printing.PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();
				printerSettings.PrinterName = _strPrinterName;
				foreach (PaperSize size in printerSettings.PaperSizes)
				{
					m_colSizes.Add(new PrSizeListItem()
									{
										SizePaperSizeInf = size,
										IsSizeSelected = false
									});
					try
					{
						sb.Append(
							string.Format(
								"[{0}] Width={1}, Height={2}\r\n",
								size.PaperName,
								size.Width,
								size.Height));
					}
					catch { }
				}

				// 用紙設定の選択
				if (!SelectPaper(intPrintRawKind))
				{
					// If neither the wanted RawKind nor the A4 fallback was selected, the first
					// listed paper is taken; with an empty list no paper is selected.
					if (m_colSizes.Count != 0)
					{
						m_colSizes[0].IsSizeSelected = true;
						this.SelectedPaperSizeIndex = 0;
					}
				}

				try
				{
					sb.Append(
						string.Format(
							"\r\nSelectedPaper:\r\n[{0}] Width={1}, Height={2}\r\n",
							this.PaperSizeInf.PaperName,
							this.PaperSizeInf.Width,
							this.PaperSizeInf.Height));
				}
				catch { }
				SuperPrintViewerCommon.OutEventLogMessage(sb.ToString());
			}
			catch (Exception ex)
			{
				string strErrMsg = "用紙の列挙に失敗しました。\r\n" + ex.Message;
				SuperPrintViewerCommon.OutEventLogMessage("e " + strErrMsg);
				MessageBox.Show(
					this,
					strErrMsg,
					"Print Expert - 用紙の列挙",
					MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// IsPrintプロパティをセットする。
		/// </summary>
		private bool SetIsPrint(PrThumbnailListItem _item, bool _bolIsPrint)
		{
			lock (typeof(PrThumbnailListItemCollection))
			{
				// 緑字表示
				SuperPrintViewerCommon.OutEventLogMessage("d lock (typeof(PrThumbnailListItemCollection)) : SetIsPrint()");

				// Returns true only when the flag actually changed and false when it already had
				// the requested value. The write happens under the same type lock that DrawPreview
				// holds.
				if (_item.EmfFile.IsPrint != _bolIsPrint)
				{
					_item.EmfFile.IsPrint = _bolIsPrint;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 用紙サイズの検索と選択を行う。
		/// </summary>
		/// <param name="_intRawKind">検索するRawKind。</param>
		/// <returns>用紙サイズを選択した場合はtrue。</returns>
		private bool SelectPaper(int _intRawKind)
		{
			try // append by 2016/02 for IP^2.2 begin
			{
				// 1度も変更通知が無いと TargetInvocationException が発生する場合がある対応(SV-4510)
				bool bolErr = false;
				Action act;
				// Takes the first paper with the requested RawKind, sets PaperSizeInf, and then
				// sets SelectedPaperSizeIndex on the UI thread.
				for (int i = 0; i < m_colSizes.Count; i++)
				{
					if (m_colSizes[i].SizePaperSizeInf.RawKind == _intRawKind)
					{
						this.PaperSizeInf = m_colSizes[i].SizePaperSizeInf;
						if (System.Windows.Application.Current != null && System.Windows.Application.Current.CheckAccess())
						{
							// この位置で SelectedIndex を変更しないと「動作保障外の例外」のエラーが出るWin7もある様子
							this.SelectedPaperSizeIndex = i;
						}
						else
						{
							// The lambda captures the loop variable i; Invoke blocks, so the
							// lambda runs before i changes.
							this.Dispatcher.Invoke(act = () =>
							{
								try
								{
									// この位置で SelectedIndex を変更しないと「動作保障外の例外」のエラーが出るWin7もある様子
									this.SelectedPaperSizeIndex = i;
								}
								catch
								{
									bolErr = true;
								}
							});
						}
						if (bolErr)
						{
							// A failed index change throws, which sends control to the catch below
							// and on to the A4 fallback.
							throw new Exception("用紙の選択変更に失敗しました。");
						}
						return true;
					}
				}
			}
			catch
			{
				// The A4 fallback runs only when the first attempt throws. If no paper matches the
				// RawKind and nothing throws, the loop ends and false is returned without trying
				// A4.
				try
				{
					bool bolErr = false;
					Action act;
					for (int i = 0; i < m_colSizes.Count; i++)
					{
						// 希望の用紙サイズが見つからないなら、とりあえずA4を試し、だめなら忘れる。
						if (m_colSizes[i].SizePaperSizeInf.Kind == System.Drawing.Printing.PaperKind.A4)
						{
							this.PaperSizeInf = m_colSizes[i].SizePaperSizeInf;
							if (System.Windows.Application.Current != null && System.Windows.Application.Current.CheckAccess())
							{
								this.SelectedPaperSizeIndex = i;
							}
							else
							{
								this.Dispatcher.Invoke(act = () =>
								{
									try
									{
										this.SelectedPaperSizeIndex = i;
									}
									catch
									{
										bolErr = true;
									}
								});
							}
							if (bolErr)
							{
								throw new Exception("用紙の選択変更に失敗しました。");
							}
							return true;
						}
					}
				}
				catch { }
			} // append by 2016/02 for IP^2.2 end

			// そもそも用紙がみつからなかったんだと思われ。。
			return false;
		}

		/// <summary>
		/// プリンタ名を設定する。
		/// </summary>
		private void SetPrinterName(ref string _strPrinterName, bool _bolIsLoad)
		{
			// 既定プリンタで初期化する。
			cmbPrinters.SelectedIndex = 0;

			// Resolution order is the requested name, then the printer returned by
			// PrIS3Library.GetDefaultPrinter, then the first printer in the list. Each match marks
			// the printer selected and enables the saving-rate grid only for IS3-applicable
			// printers. It also enables duplex only when the printer can duplex and booklet mode
			// is off, stores the name in the user settings and shows it in combo item 0.
			if (m_colPrinters != null && m_colPrinters.Count != 0)
			{
				try
				{
					// 同じプリンタ名があるかどうかを判定する。
					int intIdx = 0;
					for (intIdx = 0; intIdx < m_colPrinters.Count; intIdx++)
					{
						string strPrinterName = m_colPrinters[intIdx].PrinterPrinterName;
						if (m_colPrinters[intIdx].PrinterPrinterName == _strPrinterName)
						{
							// プリンタ名を選択した状態にする。
							m_colPrinters[intIdx].IsPrinterSelected = true;

							// IS3対象プリンタのみ節約方法、節約率（プレビューの表示で利用）を入力できるようにする。
							this.grdSaveRate.IsEnabled = m_colPrinters[intIdx].IsIS3Applicable;

							// 両面印刷が可能かどうかを、プリンタの属性から取得する。
							bool bolCanDuplexPrint = PrCommon.GetPrinterAbility(strPrinterName).CanDuplexPrint;
							this.chkPrintBothSide.IsEnabled = (bolCanDuplexPrint) && (!this.BookletMode); // add 2013/09/11 現行の IP 同様、小冊子モードなら使用不可に

							// ユーザ設定ファイルはプリンタ名末尾のIS3は付加しないで格納する様にする。
							m_UserSettings.PrinterName = strPrinterName;

							// [既定のプリンタ]の表示名をプリンタ名に変更する。
							if ((string)((ComboBoxItem)cmbPrinters.Items[0]).Content != strPrinterName)
							{
								((ComboBoxItem)cmbPrinters.Items[0]).Content = strPrinterName;
							}

							// 初期化時以外は名前を変更する。
							if (!_bolIsLoad && this.SelectedPrinterIndex != intIdx)
							{
								// During load the selected index is left as it is; afterwards it
								// is changed only when it differs.
								this.SelectedPrinterIndex = intIdx;
							}

							break;
						}
					}
					// intIdx equals the count only when the loop ran to the end without a break,
					// meaning the requested name wasn't found.
					if (intIdx == m_colPrinters.Count)
					{
						// In the fallbacks _strPrinterName is overwritten through ref, so the
						// paper enumeration at the end uses the printer actually chosen.
						string strDefaultPrinter = PrIS3Library.GetDefaultPrinter((new PrUserSettings()).PrinterName);
						// If the default printer name is null or empty, no printer is marked and
						// _strPrinterName keeps the unmatched name.
						if (strDefaultPrinter != null && strDefaultPrinter != "")
						{
							for (intIdx = 0; intIdx < m_colPrinters.Count; intIdx++)
							{
								string strPrinterName = m_colPrinters[intIdx].PrinterPrinterName;

								if (strPrinterName == strDefaultPrinter)
								{
									// 後の処理でこちらを使わないとエラーになる。
									_strPrinterName = strDefaultPrinter;
									// プリンタ名を選択した状態にする。
									m_colPrinters[intIdx].IsPrinterSelected = true;

									// IS3対象プリンタのみ節約方法、節約率（プレビューの表示で利用）を入力できるようにする。
									this.grdSaveRate.IsEnabled = m_colPrinters[intIdx].IsIS3Applicable;

									// 両面印刷が可能かどうかを、プリンタの属性から取得する。
									bool bolCanDuplexPrint = PrCommon.GetPrinterAbility(strPrinterName).CanDuplexPrint;
									this.chkPrintBothSide.IsEnabled = (bolCanDuplexPrint) && (!this.BookletMode); // add 2013/09/11 現行の IP 同様、小冊子モードなら使用不可に

									// ユーザ設定ファイルはプリンタ名末尾のIS3は付加しないで格納する様にする。
									m_UserSettings.PrinterName = strPrinterName;

									// [既定のプリンタ]の表示名をプリンタ名に変更する。
									if ((string)((ComboBoxItem)cmbPrinters.Items[0]).Content != strPrinterName)
									{
										((ComboBoxItem)cmbPrinters.Items[0]).Content = strPrinterName;
									}

									// 初期化時以外は名前を変更する。
									if (!_bolIsLoad && this.SelectedPrinterIndex != intIdx)
									{
										this.SelectedPrinterIndex = intIdx;
									}

									break;
								}
							}
							if (intIdx == m_colPrinters.Count &&
									m_colPrinters.Count != 0)
							{
								// If the default printer isn't in the list, the first printer is
								// used.
								_strPrinterName = m_colPrinters[0].PrinterPrinterName;
								// プリンタ名を選択した状態にする。
								m_colPrinters[0].IsPrinterSelected = true;

								// IS3対象プリンタのみ節約方法、節約率（プレビューの表示で利用）を入力できるようにする。
								this.grdSaveRate.IsEnabled = m_colPrinters[0].IsIS3Applicable;

								// 両面印刷が可能かどうかを、プリンタの属性から取得する。
								bool bolCanDuplexPrint = PrCommon.GetPrinterAbility(_strPrinterName).CanDuplexPrint;
								this.chkPrintBothSide.IsEnabled = (bolCanDuplexPrint) && (!this.BookletMode); // add 2013/09/11 現行の IP 同様、小冊子モードなら使用不可に

								// ユーザ設定ファイルはプリンタ名末尾のIS3は付加しないで格納する様にする。
								m_UserSettings.PrinterName = _strPrinterName;

								// [既定のプリンタ]の表示名をプリンタ名に変更する。
								if ((string)((ComboBoxItem)cmbPrinters.Items[0]).Content != _strPrinterName)
								{
									((ComboBoxItem)cmbPrinters.Items[0]).Content = _strPrinterName;
								}

								// 初期化時以外は名前を変更する。
								if (!_bolIsLoad && this.SelectedPrinterIndex != 0)
								{
									this.SelectedPrinterIndex = 0;
								}
							}
						}
					}
				}
				catch
				{
					// Any exception during the search falls back to the first printer.
					if (m_colPrinters.Count != 0)
					{
						_strPrinterName = m_colPrinters[0].PrinterPrinterName;
						// プリンタ名を選択した状態にする。
						m_colPrinters[0].IsPrinterSelected = true;

						// IS3対象プリンタのみ節約方法、節約率（プレビューの表示で利用）を入力できるようにする。
						this.grdSaveRate.IsEnabled = m_colPrinters[0].IsIS3Applicable;

						// 両面印刷が可能かどうかを、プリンタの属性から取得する。
						bool bolCanDuplexPrint = PrCommon.GetPrinterAbility(_strPrinterName).CanDuplexPrint;
						this.chkPrintBothSide.IsEnabled = (bolCanDuplexPrint) && (!this.BookletMode); // add 2013/09/11 現行の IP 同様、小冊子モードなら使用不可に

						// ユーザ設定ファイルはプリンタ名末尾のIS3は付加しないで格納する様にする。
						m_UserSettings.PrinterName = _strPrinterName;

						// [既定のプリンタ]の表示名をプリンタ名に変更する。
						if ((string)((ComboBoxItem)cmbPrinters.Items[0]).Content != _strPrinterName)
						{
							((ComboBoxItem)cmbPrinters.Items[0]).Content = _strPrinterName;
						}

						// 初期化時以外は名前を変更する。
						if (!_bolIsLoad && this.SelectedPrinterIndex != 0)
						{
							this.SelectedPrinterIndex = 0;
						}
					}
				}
			}

			// 節約方法、用紙サイズを入れ替え。
			EnumPaperSizes(_strPrinterName, _bolIsLoad);

			// 節約方法にプリンタ名を付加
			UpdateSavingMethodAutoName(_strPrinterName);
		}

		/// <summary>
		/// 横向きかどうかを取得する
		/// </summary>
		/// <param name="_dblWidth">横幅</param>
		/// <param name="_dblHeight">高さ</param>
		private bool IsLandscape(double _dblWidth, double _dblHeight)
		{
			// Equal width and height count as portrait.
			return _dblWidth > _dblHeight;
		}

		/// <summary>
		/// プレビューの向きから、 true を横向き、 false を縦向きで返す。
		/// </summary>
		private bool IsPreviewLandscape()
		{
			return IsLandscape(grdPreviewCanvas.Width, grdPreviewCanvas.Height);
		}

		/// <summary>
		/// プレビュー方向を変更する。
		/// </summary>
		/// <param name="_bolLandscape">横向きにする場合は true, 縦向きにする場合は false</param>
		private void RotatePreview(bool _bolLandscape)
		{
			// Sizes the canvas from the current paper's width and height, so PaperSizeInf must
			// already be set.
			SetPreviewSize(_bolLandscape, PaperSizeInf.Width, PaperSizeInf.Height);
		}

		/// <summary>
		/// プレビューの向きを逆にする。
		/// </summary>
		private void ReversePreview()
		{
			// Swaps the canvas width and height without consulting the paper size.
			double wk = grdPreviewCanvas.Width;
			grdPreviewCanvas.Width = grdPreviewCanvas.Height;
			grdPreviewCanvas.Height = wk;
		}

		/// <summary>
		/// プレビューのサイズを変更する。
		/// </summary>
		/// <param name="_bolPreviewLandscape">プレビューを横向きにする場合は true, そうでない場合は false</param>
		/// <param name="_fltPerInch1">１つ目の基となるサイズ（インチ）</param>
		/// <param name="_fltPerInch2">２つ目の基となるサイズ（インチ）</param>
		private void SetPreviewSize(bool _bolPreviewLandscape, float _fltPerInch1, float _fltPerInch2)
		{
			Action act;
			var wk = this.Dispatcher;
			{
				float _fltWidth = 0f;
				float _fltHeight = 0f;
				// Orders the two sizes so that the longer one becomes the width in landscape and
				// the height in portrait, truncating each to a whole number; for example, 827 and
				// 1169 in landscape give width 1169 and height 827.
				if (_bolPreviewLandscape)
				{
					_fltWidth = (int)(_fltPerInch1 > _fltPerInch2 ? _fltPerInch1 : _fltPerInch2);
					_fltHeight = (int)(_fltPerInch1 > _fltPerInch2 ? _fltPerInch2 : _fltPerInch1);
				}
				else
				{
					_fltWidth = (int)(_fltPerInch1 > _fltPerInch2 ? _fltPerInch2 : _fltPerInch1);
					_fltHeight = (int)(_fltPerInch1 > _fltPerInch2 ? _fltPerInch1 : _fltPerInch2);
				}
				// Each side is converted to pixels with the device DPI for its own axis.
				_fltWidth = PrCommon.PrUnitConverter.perInch2pixel(_fltWidth, PrDeviceHelper.GetDpi(PrDpiOrientation.Horizontal));
				_fltHeight = PrCommon.PrUnitConverter.perInch2pixel(_fltHeight, PrDeviceHelper.GetDpi(PrDpiOrientation.Vertical));
				// On the UI thread the canvas is resized directly. Otherwise the resize is invoked
				// synchronously on this window's dispatcher, and errors there are swallowed.
				if (System.Windows.Application.Current != null &&
							System.Windows.Application.Current.Dispatcher.CheckAccess())
				{
					grdPreviewCanvas.Width = _fltWidth;
					grdPreviewCanvas.Height = _fltHeight;

					return;
				}
				else
				{
					wk.Invoke(
						act = () =>
						{
							try
							{
								grdPreviewCanvas.Width = _fltWidth;
								grdPreviewCanvas.Height = _fltHeight;
							}
							catch { }
						});
				}
			}
		}

		#endregion プライベートメソッド

		#region パブリックメソッド

		/// <summary>
		/// ページの D&D操作中にページ番号領域から外れた場合の処理。
		/// </summary>
		public void ThumbnailItemLeave()
		{
			try
			{
				// Restores the selection saved before the drag and hides the drop mark; errors are
				// ignored.
				this.lstThumbnail.SelectedIndex = this.lstThumbnail.BeforeSelectedIndex;
				this.DrawDDMark(Rect.Empty, true);
			}
			catch { }
		}

		/// <summary>
		/// ドラッグドロップする場所を示す D&D マークを描画する。
		/// </summary>
		/// <param name="_rectItem">挿入先のページ番号領域。Rect.Empty の場合はマークを非表示にする。</param>
		/// <param name="_bolIsTop">領域の上側にマークを表示する場合は true、下側に表示する場合は false。</param>
		public void DrawDDMark(Rect _rectItem, bool _bolIsTop)
		{
			try
			{
				// Rect.Empty hides the mark.
				if (_rectItem == Rect.Empty)
				{
					this.lblDDMark.Visibility = Visibility.Hidden;
				}
				else
				{
					if (_bolIsTop)
					{
						// For a top mark, an item scrolled partly above the list is clipped to
						// start at y = 1 so the mark stays inside it: Y = -5 with Height = 20
						// becomes Y = 1 with Height = 14.
						if (_rectItem.Y < 1)
						{
							_rectItem.Height += _rectItem.Y - 1;
							_rectItem.Y = 1;
						}
						// ページ D&D マークを表示。
						this.lblDDMark.Width = _rectItem.Width;
						// The mark is centred on the item's edge by subtracting half its own
						// height, and shifted by the list's top margin into the parent's
						// coordinates.
						this.lblDDMark.Margin = new Thickness(
														0,
														_rectItem.Y + this.lstThumbnail.Margin.Top - this.lblDDMark.Height / 2,
														0,
														0);
						this.lblDDMark.Visibility = Visibility.Visible;
					}
					else
					{
						// For a bottom mark, an item running past the list's actual height is
						// shortened to end one pixel inside it: ActualHeight 200, Y 190 and Height
						// 20 give Bottom 210, so Height drops by 11 to 9 and the mark sits at 199.
						if (_rectItem.Bottom > this.lstThumbnail.ActualHeight)
						{
							_rectItem.Height -= _rectItem.Bottom - this.lstThumbnail.ActualHeight + 1;
						}
						// ページ D&D マークを表示。
						this.lblDDMark.Width = _rectItem.Width;
						this.lblDDMark.Margin = new Thickness(
														0,
														_rectItem.Y + _rectItem.Height + this.lstThumbnail.Margin.Top - this.lblDDMark.Height / 2,
														0,
														0);
						this.lblDDMark.Visibility = Visibility.Visible;
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// サムネイルコントロールのコンテクストメニューの項目状態を変更する。
		/// </summary>
		private void ChangeEnabledThumbnailContextMenu()
		{
			Action act = null;
			try
			{
				if (act == null)
				{
					act = () =>
					{
						try
						{
							// ナレッジ38958対応 #2
							// 非表示でもサムネイル項目が選択できてしまう場合があるため、ダメ押し
							bool bolSelected = this.lstThumbnail.SelectedIndex != -1;
							PrThumbnailListItemCollection thumbnailListItems = this.lstThumbnail.DataContext as PrThumbnailListItemCollection;
							// With nothing selected, && short-circuits so the collection isn't
							// indexed. If the DataContext isn't a collection while an item is
							// selected, the failed access is swallowed and every menu item keeps
							// its previous state.
							bool bolIsPrint = bolSelected && thumbnailListItems[this.lstThumbnail.SelectedIndex].EmfFile.IsPrint;
							bool bolIsInsertPage = bolSelected && thumbnailListItems[this.lstThumbnail.SelectedIndex].EmfFile.IsInsertPage;
							this.cmnDeletePage.IsEnabled = bolSelected;
							// For a selected page, only the item that would change its IsPrint
							// value is enabled.
							this.cmnEnabledPage.IsEnabled = bolSelected && !bolIsPrint;
							this.cmnDisabledPage.IsEnabled = bolSelected && bolIsPrint;
							this.cmnEnabledAllPages.IsEnabled =
											this.lstThumbnail.HasItems;
							this.cmnDisabledAllPages.IsEnabled =
											this.lstThumbnail.HasItems;
							this.cmnEmfRotateNon.IsEnabled = bolSelected && !bolIsInsertPage;
							this.cmnEmfRotateRight.IsEnabled = bolSelected && !bolIsInsertPage;
							this.cmnEmfRotateLeft.IsEnabled = bolSelected && !bolIsInsertPage;
							// Passes -1 instead of an angle when no rotatable page is selected.
							SetEmfRotateChecked(bolSelected && !bolIsInsertPage
								? thumbnailListItems[this.lstThumbnail.SelectedIndex].EmfFile.Angle
								: -1);
						}
						catch { }
					};
				}
				// Off the UI thread, Dispatcher.Invoke blocks until the menu states are updated.
				if (System.Windows.Application.Current != null && System.Windows.Application.Current.CheckAccess())
				{
					// UI スレッド
					act();
				}
				else
				{
					// 別スレッド
					this.Dispatcher.Invoke(act);
				}
			}
			catch { }
		}

		#endregion パブリックメソッド
	}
}
