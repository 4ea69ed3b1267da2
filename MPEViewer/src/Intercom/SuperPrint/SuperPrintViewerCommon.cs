/*
 * Shared helpers for a print-preview viewer. A static utility class routes log messages to a
 * dedicated logger, or to a fallback when that logger failed to start. It also parses key=value
 * command-line arguments, sends named-pipe messages and turns EMF files into rotated GDI+ bitmaps
 * or WPF bitmap sources. PrDrawPreview lays out several EMF pages onto one sheet using geometry
 * from PrPrintDataProc, either as a Bitmap with colour and ink-save processing or as drawing calls
 * on a PDF library page. PrCommandQueue keeps thumbnail file paths sorted and compares how many
 * were added with a separately reported page count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using DebenuPDFLibraryDLL1016;

namespace Intercom.SuperPrint
{
	/// <summary>
	/// （処理の）進行状況ダイアログの種類
	/// </summary>
	public enum ePrProgressDlgType
	{
		ReceivePrintData,
		LoadSPS,
		SaveSPS,
		Print,
		Export,
		ExportPDF,
	}

	/// <summary>
	/// 保存（エクスポート）時のファイルの扱い
	/// </summary>
	public enum ePrExportOperationType
	{
		/// <summary>保存する</summary>
		Export,
		/// <summary>既存ファイルに上書きする</summary>
		Overwrite,
		/// <summary>以降の既存ファイルにも全て上書きする</summary>
		AllOverwrite,
		/// <summary>このファイルは保存しない</summary>
		SaveButSkip,
		/// <summary>TIFF のページを保存しない</summary>
		TIFFPageReduce,
		/// <summary>保存を中止する</summary>
		Cancel,
	}

	/// <summary>
	/// 進行状況ダイアログの問い合わせ結果
	/// </summary>
	public enum ePDRRS
	{
		OK,
		Cancel,
	}

	/// <summary>
	/// SuperPrintViewer 共通クラス
	/// </summary>
	static class SuperPrintViewerCommon
	{
		#region メンバー変数

		/// <summary>
		/// ログ出力オブジェクト
		/// </summary>
		private static PrOutEventLog m_OutEventLog = null;

		/// <summary>
		/// 受信したコマンドラインを格納するリスト
		/// </summary>
		public static readonly List<string[]> ReceivedCommandLines = new List<string[]>();

		/// <summary>
		/// コマンドの追加イベントを知らせるセマフォ
		/// </summary>
		public static readonly Semaphore QueuingEventSemaphore = new Semaphore(0, UInt16.MaxValue);

		#endregion

		#region コンストラクタ

		/// <summary>
		/// コンストラクタ
		/// </summary>
		static SuperPrintViewerCommon()
		{
			// Runs once, before the class is first used; if the logger cannot be built,
			// m_OutEventLog stays null and every later message takes the fallback path in
			// OutEventLogMessage.
			try
			{
				m_OutEventLog = new PrOutEventLog();
			}
			catch (Exception ex)
			{
				// The dedicated logger does not exist at this point, so the failure is reported
				// through the common event-log routine instead.
				PrCommon.EventLog_OutputLogMessage("w ログ出力イベントクラスの初期化に失敗しました。\r\n" + ex.Message);
			}
		}

		#endregion

		#region メソッド

		#region 外部 dll

		/// <summary>
		/// メタファイルハンドルの破棄
		/// </summary>
		/// <param name="hemf"></param>
		/// <returns></returns>
		[DllImport("gdi32.dll")]
		public static extern bool DeleteEnhMetaFile(IntPtr hemf);

		#endregion

		/// <summary>
		/// 専用のログ出力メソッド
		/// </summary>
		/// <param name="_strMsg"></param>
		public static void OutEventLogMessage(string _strMsg)
		{
			// All exceptions are swallowed, so logging never interrupts a caller, even a catch
			// block that is already reporting another error.
			try
			{
				// A null logger means construction failed in the static constructor; messages then
				// go to the common routine unchanged, including any leading level letter.
				if (m_OutEventLog != null)
				{
					m_OutEventLog.OutLog(_strMsg);
					return;
				}
				else
				{
					PrCommon.EventLog_OutputLogMessage(_strMsg);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// コマンドラインを解析し、引数の文字列で検索し値（引用符ありの場合があるので引用符を取ったもの）を返す。
		/// </summary>
		/// <param name="_strHeader">検索文字列</param>
		/// <returns></returns>
		public static string AnalyzeCommandLine(string _strHeader)
		{
			// Element 0 of GetCommandLineArgs is the executable path; it only matches if it
			// happens to contain a key=value pair with the requested key.
			return AnalyzeCommandLine(System.Environment.GetCommandLineArgs(), _strHeader);
		}

		/// <summary>
		/// コマンドラインを解析し、引数の文字列で検索し値（引用符ありの場合があるので引用符を取ったもの）を返す。
		/// </summary>
		/// <param name="_strHeader">検索文字列</param>
		/// <returns></returns>
		public static string AnalyzeCommandLine(string[] _strArgs, string _strHeader)
		{
			// Scans in order and returns the first match, so a later duplicate key is ignored.
			for (int i = 0; i < _strArgs.Length; i++)
			{
				// Splits at the first '=', so the value may itself contain '=': "A=x=y" gives key
				// "A" and value "x=y".
				int pos = _strArgs[i].IndexOf('=');
				if (pos != -1)
				{
					string key = _strArgs[i].Substring(0, pos);
					string value = _strArgs[i].Substring(pos + 1);

					// Keys shorter than two characters are never matched, so "a=1" is skipped even
					// when _strHeader is "a".
					if (key != null && key.Length > 1)
					{
						// String.Compare with no options is case-sensitive and culture-aware, so
						// "prn" does not match "PRN".
						if (String.Compare(key, _strHeader) == 0)
						{
							// Strips one pair of surrounding quotes only when both ends are
							// quotes: "\"My Printer\"" gives My Printer, while a lone "\"" of
							// length 1 is returned as is.
							if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
							{
								return value.Substring(1, value.Length - 2);
							}
							else
							{
								// An empty value ("KEY=") returns an empty string, which callers
								// can tell apart from the null returned when the key is absent.
								return value;
							}
						}
					}
				}
			}
			// Null means no argument carried the key.
			return null;
		}

		/// <summary>
		/// パイプメッセージを送信
		/// </summary>
		/// <param name="_strPipeName"></param>
		/// <param name="_strMsg"></param>
		/// <param name="_intTimeout"></param>
		/// <param name="_bolNeedErrMsgBox">エラーメッセージを表示するかどうか</param>
		public static bool SendPipeMessage(string _strPipeName, string _strMsg, int _intTimeout, bool _bolNeedErrMsgBox)
		{
			try
			{
				// The using block disposes the client right after the write, so each call opens a
				// new connection.
				using (PrNamedPipeClientEx pipeCli = new PrNamedPipeClientEx(_strPipeName))
				{
					// Connect and write failures both land in the catch block below; true is
					// returned only when both finish without an exception.
					pipeCli.Connect(_intTimeout);
					pipeCli.WriteString(_strMsg);
				}
				return true;
			}
			catch (Exception ex)
			{
				string strErr = "パイプメッセージの送信に失敗しました。\r\n" + ex.Message + "\r\nメッセージ：\r\n" + _strMsg;
				// Every failure is logged, including the message text, whether or not a box is
				// shown.
				OutEventLogMessage("d " + strErr);
				if (_bolNeedErrMsgBox)
				{
					// A message box has to be shown on the dispatcher's thread: directly when this
					// thread already has access, otherwise marshalled below.
					if (Application.Current != null && Application.Current.CheckAccess())
					{
						MessageBox.Show(strErr, "Print Expert - パイプメッセージの送信", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else
					{
						// Dispatcher.Invoke is synchronous, so a background caller stays blocked
						// until the user closes the box.
						Application.Current.MainWindow.Dispatcher.Invoke((Action)(() =>
						{
							MessageBox.Show(strErr, "Print Expert - パイプメッセージの送信", MessageBoxButton.OK, MessageBoxImage.Error);
						}));
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 指定したEMFファイルを読み込んで回転し、同じサイズのBitmapSourceを返す。
		/// </summary>
		/// <param name="_strEmfFilePath"></param>
		/// <param name="_dblWidth"></param>
		/// <param name="_dblHeight"></param>
		/// <param name="_dblDpiX"></param>
		/// <param name="_dblDpiY"></param>
		/// <param name="_intAngle"></param>
		/// <returns></returns>
		public static BitmapSource LoadEmf2BitmapSource(string _strEmfFilePath, double _dblWidth, double _dblHeight, double _dblDpiX, double _dblDpiY, int _intAngle)
		{
			// The bitmap is disposed when the using block ends; only the converted BitmapSource
			// leaves this method.
			using (Bitmap bmp = LoadEmf2Bitmap(_strEmfFilePath, _dblWidth, _dblHeight))
			{
				//指定されている回転角度に応じてビットマップを回転させる
				switch (_intAngle)
				{
					case 0:
						break;

					// 90, 180 and 270 rotate the bitmap. Every other value leaves it unrotated.
					case 90:
						// A 90 or 270 degree turn swaps the dimensions: a 200x300 thumbnail comes
						// back as 300x200.
						bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
						break;

					case 180:
						bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
						break;

					case 270:
						bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
						break;

					default:
						break;
				}

				//ビットマップソースに変換する
				return Bmp2BitmapSource(bmp, _dblDpiX, _dblDpiY);
			}
		}

		/// <summary>
		/// 指定したEMFファイルを読み込んで同じサイズのBitmapを返す。
		/// </summary>
		/// <param name="_strEmfFilePath"></param>
		/// <param name="_dblWidth">縮小プレビュー画像の幅（pixel）</param>
		/// <param name="_dblHeight">縮小プレビュー画像の高さ（pixel）</param>
		/// <returns></returns>
		public static Bitmap LoadEmf2Bitmap(string _strEmfFilePath, double _dblWidth, double _dblHeight)
		{
			// The metafile is disposed as soon as the thumbnail exists; the caller owns and must
			// dispose the returned Bitmap.
			using (Metafile mf = new Metafile(_strEmfFilePath))
			{
				//指定されたサイズでメタファイルのビットマップイメージを作成
				return (Bitmap)mf.GetThumbnailImage((int)_dblWidth, (int)_dblHeight, null, new IntPtr());
			}
		}

		/// <summary>
		/// ビットマップをビットマップソースに変換する
		/// </summary>
		/// <param name="_bmp"></param>
		/// <returns></returns>
		public static BitmapSource Bmp2BitmapSource(Bitmap _bmp, double _dblDpiX, double _dblDpiY)
		{
			// Kept null until LockBits succeeds, so the finally block only unlocks bits that were
			// actually locked.
			BitmapData bmpData = null;
			try
			{
				// Locking as 32bpp premultiplied ARGB matches WPF's Pbgra32 byte layout, so the
				// pixels can be handed over without reordering.
				bmpData = _bmp.LockBits(new Rectangle(0, 0, _bmp.Width, _bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				// At 4 bytes per pixel the buffer size is width*height*4: a 100x50 bitmap gives
				// 20000 bytes with a stride of 400.
				return BitmapSource.Create(_bmp.Width, _bmp.Height, _dblDpiX, _dblDpiY, System.Windows.Media.PixelFormats.Pbgra32, null, bmpData.Scan0, _bmp.Width * _bmp.Height * 4, bmpData.Stride);
			}
			finally
			{
				if (bmpData != null)
				{
					// Runs whether or not BitmapSource.Create throws, so the source bitmap is
					// never left locked.
					_bmp.UnlockBits(bmpData);
				}
			}
		}

		/// <summary>
		/// 指定したビットマップを指定した透過率でコピーして返す。
		/// </summary>
		/// <param name="_bmpSrc"></param>
		/// <param name="_fltRate">ソース画像に対して、コピー先の画像をどのくらい透明にするか（1.0f=完全に透明、0=ソースと全く同じ）</param>
		/// <returns></returns>
		public static Bitmap ConvertReducationBitmap(Bitmap _bmpSrc, float _fltRate)
		{
			// The copy has the same pixel size as the source; the source is not disposed here, and
			// the caller owns both bitmaps.
			Bitmap bmpCopy = new System.Drawing.Bitmap(_bmpSrc.Width, _bmpSrc.Height);
			using (Graphics gr = Graphics.FromImage(bmpCopy))
			using (ImageAttributes imgAttr = PrPrintDataProc.GetOpacityMatrix(_fltRate))
			{
				//透明にして描画
				gr.DrawImage(_bmpSrc, new Rectangle(0, 0, _bmpSrc.Width, _bmpSrc.Height), 0, 0, bmpCopy.Width, bmpCopy.Height, GraphicsUnit.Pixel, imgAttr);
			}

			return bmpCopy;
		}

		/// <summary>
		/// EMFファイルのサイズを返す処理
		/// </summary>
		/// <param name="_strEmfFilePath"></param>
		/// <returns></returns>
		public static System.Drawing.Size GetEmfSize(string _strEmfFilePath)
		{
			// Reads only the metafile header, so the size is available without rendering the
			// image.
			var header = Metafile.GetMetafileHeader(_strEmfFilePath);
			return header.Bounds.Size;
		}

		/// <summary>
		/// 自分以上の階層の方のTキャストをするメソッド
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="outerDepObj"></param>
		/// <returns></returns>
		public static T FindParentControl<T>(DependencyObject outerDepObj) where T : DependencyObject
		{
			// The search starts at the parent, so the object passed in is never returned even when
			// it is a T.
			DependencyObject dObjTemp = VisualTreeHelper.GetParent(outerDepObj);

			if (dObjTemp == null)
			{
				return null;
			}
			else if (dObjTemp is T)
				return dObjTemp as T;
			else
			{
				// Climbs the visual tree until a T is found or GetParent returns null at the root,
				// in which case null is returned.
				while (null != (dObjTemp = VisualTreeHelper.GetParent(dObjTemp)))
				{
					if (dObjTemp is T)
					{
						return dObjTemp as T;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// EMFファイルパスからEMFファイルの先頭ポインタを取得する
		/// </summary>
		/// <param name="_strEmfPath"></param>
		/// <returns></returns>
		public static IntPtr LoadEnhMetaFile(String _strEmfPath)
		{
			try
			{
				using (Metafile mf = new Metafile(_strEmfPath))
				{
					// GDI+ hands ownership of the handle to the caller and leaves the Metafile
					// unusable; the handle has to be released with DeleteEnhMetaFile.
					return mf.GetHenhmetafile();
				}
			}
			catch (Exception ex)
			{
				SuperPrintViewerCommon.OutEventLogMessage("e EMF ファイルのハンドルを取得できませんでした。\r\n" + ex.Message);
			}

			// A zero handle signals failure, and the reason has already been logged.
			return IntPtr.Zero;
		}
		#endregion
	}


	/// <summary>
	/// PrPrintDataProc を使用して描画を行うクラス
	/// </summary>
	class PrDrawPreview
	{
		#region メンバ変数

		/// <summary>
		/// Print control data describing the sheet: paper size, layout count, booklet and fit
		/// modes, and the list of EMF files.
		/// </summary>
		PrPrintControlData m_Data;
		/// <summary>
		/// Computes the cell rectangles, border lines and PDF coordinate conversions for the
		/// layout.
		/// </summary>
		PrPrintDataProc m_Proc;
		/// <summary>
		/// Valid only inside CreatePreview's using block; it is disposed when that block ends.
		/// </summary>
		Graphics m_Graphics;

		bool m_bolReflectResolution;

		#endregion

		#region 構築／消滅

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_data"></param>
		/// <param name="_type"></param>
		public PrDrawPreview(PrPrintControlData _data, PrUnitType _type)
			: this(_data, _type, true)
		{
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_data"></param>
		/// <param name="_type"></param>
		/// <param name="_bolReflectResolution"></param>
		public PrDrawPreview(PrPrintControlData _data, PrUnitType _type, bool _bolReflectResolution)
		{
			m_Data = _data;
			// The unit type and resolution flag go only to the layout helper, so every rectangle
			// it returns is in that helper's units.
			m_Proc = new PrPrintDataProc(_data, _type, _bolReflectResolution);

			m_bolReflectResolution = _bolReflectResolution;
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// 真っ白の背景かどうか
		/// </summary>
		public bool FillWhite
		{
			// When false, the sheet is not filled, and any area no page covers keeps the new
			// bitmap's initial pixels.
			get;
			set;
		}

		#endregion

		#region プレビュー描画メソッド

		/// <summary>
		/// プレビュー画像の作成
		/// </summary>
		/// <param name="_lstDrawEmfIdxes">EMF描画データのインデックスリスト</param>
		/// <param name="_intPageNum">印刷ページ数</param>
		/// <param name="_intStartEmfIdx">開始EMFインデックス番号</param>
		/// <returns>プレビュー</returns>
		public Bitmap CreatePreview(List<int> _lstDrawEmfIdxes, int _intPageNum, int _intStartEmfIdx)
		{
			// Defaults to applying the ink-save effect when the printer setting enables it.
			return (CreatePreview(_lstDrawEmfIdxes, _intPageNum, _intStartEmfIdx, true));
		}
		/// <summary>
		/// プレビュー画像の作成
		/// </summary>
		/// <param name="_lstDrawEmfIdxes">EMF描画データのインデックスリスト</param>
		/// <param name="_intPageNum">印刷ページ数</param>
		/// <param name="_intStartEmfIdx">開始EMFインデックス番号</param>
		/// <param name="_bolIsReflectSavingRate2Preview">#インクセーブ機能が有効中に印刷プレビューでインクセーブ機能の効果を反映させるかどうか#※vue4からの引継ぎです</param>
		/// <returns>プレビュー</returns>
		public Bitmap CreatePreview(List<int> _lstDrawEmfIdxes, int _intPageNum, int _intStartEmfIdx, bool _bolIsReflectSavingRate2Preview)	//※_bolIsReflectSavingRate2Previewはvue4からの引継ぎです。
		{
			// Defaults to not drawing seals.
			return (CreatePreview(_lstDrawEmfIdxes, _intPageNum, _intStartEmfIdx, _bolIsReflectSavingRate2Preview, false));
		}
		/// <summary>
		/// プレビュー画像の作成
		/// </summary>
		/// <param name="_lstDrawEmfIdxes">EMF描画データのインデックスリスト</param>
		/// <param name="_intPageNum">印刷ページ数</param>
		/// <param name="_intStartEmfIdx">開始EMFインデックス番号</param>
		/// <param name="_bolIsReflectSavingRate2Preview">#インクセーブ機能が有効中に印刷プレビューでインクセーブ機能の効果を反映させるかどうか#※vue4からの引継ぎです</param>
		/// <param name="_bolDrawSeals">印影を描画するかどうか</param>
		/// <returns>プレビュー</returns>
		public Bitmap CreatePreview(List<int> _lstDrawEmfIdxes, int _intPageNum, int _intStartEmfIdx, bool _bolIsReflectSavingRate2Preview, bool _bolDrawSeals)	//※_bolIsReflectSavingRate2Previewはvue4からの引継ぎです。
		{
			//デバッグトレースの表示
			try
			{
				// If the agent settings cannot be read, tracing is treated as off. The outer try
				// ensures a tracing failure never stops the preview from being built.
				bool bolDebugTraceFlag = false;
				try
				{
					bolDebugTraceFlag = (new PrAgentSettings()).DebugTraceFlag;
				}
				catch
				{ }
				if (bolDebugTraceFlag)
				{
					System.Text.StringBuilder sbDebugTraceMessage = new System.Text.StringBuilder();
					sbDebugTraceMessage.Append("PrDrawPreview.CreatePreview() " + "\r\n");
					sbDebugTraceMessage.Append("\r\n");
					sbDebugTraceMessage.Append(String.Format("PrinterName : {0}" + "\r\n", m_Data.PrinterName));
					sbDebugTraceMessage.Append(String.Format("DocumentName : {0}" + "\r\n", m_Data.DocumentName));
					sbDebugTraceMessage.Append(String.Format("PassThroughMode : {0}" + "\r\n", m_Data.PassThroughMode));
					sbDebugTraceMessage.Append(String.Format("Landscape : {0}" + "\r\n", m_Data.Landscape));
					sbDebugTraceMessage.Append(String.Format("Copies : {0}" + "\r\n", m_Data.Copies));
					sbDebugTraceMessage.Append(String.Format("DuplexFlag : {0}" + "\r\n", m_Data.DuplexFlag));
					sbDebugTraceMessage.Append(String.Format("PaperSizeInf : {0} ({1}, {2})" + "\r\n", m_Data.PaperSizeInf.PaperName, m_Data.PaperSizeInf.Width, m_Data.PaperSizeInf.Height));
					sbDebugTraceMessage.Append(String.Format("FixedAspectRatio : {0}" + "\r\n", m_Data.FixedAspectRatio));
					sbDebugTraceMessage.Append(String.Format("BindingMarginMode : {0}" + "\r\n", m_Data.BindingMarginMode));
					if (m_Data.BindingMarginMode != 0)
					{
						sbDebugTraceMessage.Append(String.Format("BindingMargin : {0}" + "\r\n", m_Data.BindingMargin));
					}
					sbDebugTraceMessage.Append(String.Format("FitPrintMode : {0}" + "\r\n", m_Data.FitPrintMode));
					sbDebugTraceMessage.Append(String.Format("LayoutCount : {0}" + "\r\n", m_Data.LayoutCount));
					sbDebugTraceMessage.Append(String.Format("BookletMode : {0}" + "\r\n", m_Data.BookletMode));
					sbDebugTraceMessage.Append(String.Format("BorderLineFlag : {0}" + "\r\n", m_Data.BorderLineFlag));
					if (m_Data.BorderLineFlag != 0)
					{
						sbDebugTraceMessage.Append(String.Format("BorderLineColor : {0}" + "\r\n", m_Data.BorderLineColor));
					}
					sbDebugTraceMessage.Append(String.Format("UserPrinterSetting : " + "\r\n"));
					sbDebugTraceMessage.Append(String.Format("Enabled : {0}" + "\r\n", m_Data.UserPrinterSetting.Enabled));
					sbDebugTraceMessage.Append(String.Format("ColorFlag : {0}" + "\r\n", m_Data.UserPrinterSetting.ColorFlag));
					sbDebugTraceMessage.Append(String.Format("SaveRate : {0}" + "\r\n", m_Data.UserPrinterSetting.SaveRate));
					sbDebugTraceMessage.Append(String.Format("SavingMethod : {0}" + "\r\n", m_Data.UserPrinterSetting.SavingMethod));
					sbDebugTraceMessage.Append(String.Format("EmfFiles.Count : {0}" + "\r\n", m_Data.EmfFiles.Count));
					sbDebugTraceMessage.Append(String.Format("OriginalPageCount : {0}" + "\r\n", m_Data.OriginalPageCount));
					sbDebugTraceMessage.Append(String.Format("_bolIsReflectSavingRate2Preview : {0}" + "\r\n", _bolIsReflectSavingRate2Preview));

					SuperPrintViewerCommon.OutEventLogMessage("d " + sbDebugTraceMessage.ToString());
				}
			}
			catch { }


			// The sheet is sized from the paper size; every page is drawn into cells inside it.
			Bitmap bitmap = new Bitmap(m_Data.PaperSizeInf.Width, m_Data.PaperSizeInf.Height);

			// Assigning the field here lets the border and page drawing share one Graphics, which
			// is disposed before the colour processing below.
			using (m_Graphics = Graphics.FromImage(bitmap))
			{
				//クリアタイプで描画する
				m_Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				if (FillWhite)
				{
					m_Graphics.FillRectangle(System.Drawing.Brushes.White, 0, 0, bitmap.Width, bitmap.Height);
				}

				//EMF描画
				int intEmfIdx;
				int intBookletIdx = 0; //ブックレットの場合インデックスナンバが実数と異なる。

				//_lstEmfIdxes.Countはレイアウトの行x列で作成する　※一枚印刷時はm_Data.LayoutCountより少なくなる場合がある。
				for (int i = 0; i < m_Data.LayoutCount && i < (_lstDrawEmfIdxes).Count; i++)
				{
					// The loop covers the smaller of LayoutCount and the list length; with
					// LayoutCount 4 and three indexes, only three cells are drawn.
					intEmfIdx = _lstDrawEmfIdxes[i];

					//EMFファイルが足らないページ（EmfFiles.Countよりも多い白紙ページ部分など）は描画処理をスキップする
					PrPrintControlEmfFile oEmfFiles = null;

					//白紙挿入されたページ（インデックス -1）は EMF ファイルなしとして扱う
					if (intEmfIdx == -1)
					{
						// Index -1 is never used to index EmfFiles; the cell is handled as a page
						// with no EMF file.
						oEmfFiles = null;
					}
					else
					{
						// Any index other than -1 must lie within EmfFiles, and the entry at that
						// index may itself be null.
						oEmfFiles = m_Data.EmfFiles[intEmfIdx];
					}
					if (oEmfFiles == null)
					{
						// Outside booklet mode the first empty cell ends the layout: [5, -1, 6]
						// draws page 5 only and leaves intBookletIdx at 1.
						if (m_Data.BookletMode == false)
						{
							break;
						}
						// In booklet mode an empty cell still counts, so [5, -1] gives
						// intBookletIdx 2 and the border lines cover both cells.
						intBookletIdx += 1;
					}
					else
					{
						try
						{
							// Inserted pages and entries without a path draw nothing but are still
							// counted at the end of this branch.
							if (oEmfFiles.isInsertPage == false)
							{
								if (oEmfFiles.path != null)
								{
									//EMFファイルを開いて描画する
									using (Metafile mf = new Metafile(oEmfFiles.path))
									{
										RectangleF rectfDraw = RectangleF.Empty;
										// Fit mode takes the source rectangle from
										// GetFitDrawRectFromEmfFile; otherwise the metafile's full
										// width and height are used.
										if (m_Data.FitPrintMode == true)
										{
											rectfDraw = PrPrintDataProc.GetFitDrawRectFromEmfFile(oEmfFiles.path);
										}
										else
										{
											rectfDraw = new System.Drawing.RectangleF(0, 0, (float)mf.Width, (float)mf.Height);
										}
										// The destination cell depends on both the layout slot i
										// and the EMF index.
										RectangleF rectfDest = m_Proc.GetEmfRectangle(i, intEmfIdx, true);
										PointF[] point = PrPrintDataProc.GetEmfOutPoints(rectfDest, m_Data.EmfFiles[intEmfIdx].angle);
										// DrawImage with a point array maps the source rectangle
										// onto the parallelogram those points define, which is how
										// the page's rotation angle is applied.
										m_Graphics.DrawImage(mf, point, rectfDraw, GraphicsUnit.Pixel);
									}
								}
							}
						}
						catch (Exception ex)
						{
							// The message reports the zero-based EMF index, not a printed page
							// number, and keeps the original exception as the inner exception.
							throw new Exception(intEmfIdx.ToString() + " ページ目の EMF ファイルの描画に失敗しました。" + "\r\nファイル名：" + oEmfFiles.path + "\r\n" + ex.Message, ex);
						}

						intBookletIdx += 1;
					}
				}

				//境界線を引く
				try
				{
					// The count of cells processed, including empty booklet cells, decides which
					// border lines are returned.
					List<PrLinePoint> lstLines = m_Proc.GetBorderLines(intBookletIdx);//ブックレット判定から薄い罫線を取得
					using (System.Drawing.Pen pen = new System.Drawing.Pen(m_Data.BorderLineColor, 1.0f))
					{
						foreach (PrLinePoint linePoint in lstLines)
						{
							// Horizontal and vertical pairs are drawn as lines; any other pair is
							// read as opposite corners, so (10,10)-(110,60) draws a 100x50
							// rectangle at (10,10).
							if (linePoint.startPoint.X == linePoint.endPoint.X || linePoint.startPoint.Y == linePoint.endPoint.Y)
							{
								m_Graphics.DrawLine(pen, linePoint.startPoint, linePoint.endPoint);
							}
							else
							{
								m_Graphics.DrawRectangle(pen, linePoint.startPoint.X, linePoint.startPoint.Y, linePoint.endPoint.X - linePoint.startPoint.X, linePoint.endPoint.Y - linePoint.startPoint.Y);
							}
						}
					}
				}
				catch (Exception ex)
				{
					throw new Exception("区切り線の描画ができませんでした。" + "\r\n" + ex.Message, ex);
				}

			}

			//プリントエジェントからの フラグ ＞ 縮小プレビュー
			if (m_Data.UserPrinterSetting.ColorFlag)
			{

				// Colour output is kept as is; ink saving is applied only when the caller asks for
				// it and the printer setting enables it.
				if (_bolIsReflectSavingRate2Preview && m_Data.UserPrinterSetting.Enabled)
				{
					//インクセーブ効果
					Bitmap desc = null;
					// The full-strength bitmap is disposed once the faded copy exists, so only the
					// copy is returned.
					using (bitmap)
					{
						// SaveRate is a percentage turned into the copy's rate: a SaveRate of 30
						// gives 1.0 - 0.3 = 0.7.
						desc = SuperPrintViewerCommon.ConvertReducationBitmap(bitmap, (1.0f - (m_Data.UserPrinterSetting.SaveRate / 100f)));
					}
					return (desc);
				}
				else
				{
					// The caller owns the returned bitmap and must dispose it.
					return (bitmap);
				}
			}
			else
			{
				//グレースケールで描画する

				Bitmap grayBitmap = null;
				// Grayscale conversion happens first and the colour bitmap is disposed at once;
				// ink saving, if enabled, then fades the gray image.
				using (bitmap)
				{
					grayBitmap = PrPrintDataProc.ConvertToGrayScale(bitmap);
				}

				if (_bolIsReflectSavingRate2Preview && m_Data.UserPrinterSetting.Enabled)
				{
					//インクセーブ効果
					Bitmap descGray = null;
					using (grayBitmap)
					{
						descGray = SuperPrintViewerCommon.ConvertReducationBitmap(grayBitmap, (1.0f - (m_Data.UserPrinterSetting.SaveRate / 100f)));
					}
					return (descGray);
				}
				else
				{
					return (grayBitmap);
				}
			}
		}

		/// <summary>
		/// Uses the same cell loop and booklet counting as CreatePreview, but draws into the PDF
		/// library's current page. There is no fill, colour conversion or ink-save step, and the
		/// whole imported EMF is fitted into each cell.
		/// </summary>
		public void CreatePDFPage(PDFLibrary qp, List<int> _lstDrawEmfIdxes, int _intPageNum, int _intStartEmfIdx, bool _bolIsReflectSavingRate2Preview, bool _bolDrawSeals, bool loadAsImage)
		{
			//デバッグトレースの表示
			try
			{
				bool bolDebugTraceFlag = false;
				try
				{
					bolDebugTraceFlag = (new PrAgentSettings()).DebugTraceFlag;
				}
				catch { }

				if (bolDebugTraceFlag)
				{
					System.Text.StringBuilder sbDebugTraceMessage = new System.Text.StringBuilder();
					sbDebugTraceMessage.Append("PrDrawPreview.CreatePDFPage() " + "\r\n");
					sbDebugTraceMessage.Append("\r\n");
					sbDebugTraceMessage.Append(String.Format("PrinterName : {0}" + "\r\n", m_Data.PrinterName));
					sbDebugTraceMessage.Append(String.Format("DocumentName : {0}" + "\r\n", m_Data.DocumentName));
					sbDebugTraceMessage.Append(String.Format("PassThroughMode : {0}" + "\r\n", m_Data.PassThroughMode));
					sbDebugTraceMessage.Append(String.Format("Landscape : {0}" + "\r\n", m_Data.Landscape));
					sbDebugTraceMessage.Append(String.Format("Copies : {0}" + "\r\n", m_Data.Copies));
					sbDebugTraceMessage.Append(String.Format("DuplexFlag : {0}" + "\r\n", m_Data.DuplexFlag));
					sbDebugTraceMessage.Append(String.Format("PaperSizeInf : {0} ({1}, {2})" + "\r\n", m_Data.PaperSizeInf.PaperName, m_Data.PaperSizeInf.Width, m_Data.PaperSizeInf.Height));
					sbDebugTraceMessage.Append(String.Format("FixedAspectRatio : {0}" + "\r\n", m_Data.FixedAspectRatio));
					sbDebugTraceMessage.Append(String.Format("BindingMarginMode : {0}" + "\r\n", m_Data.BindingMarginMode));
					if (m_Data.BindingMarginMode != 0)
					{
						sbDebugTraceMessage.Append(String.Format("BindingMargin : {0}" + "\r\n", m_Data.BindingMargin));
					}
					sbDebugTraceMessage.Append(String.Format("FitPrintMode : {0}" + "\r\n", m_Data.FitPrintMode));
					sbDebugTraceMessage.Append(String.Format("LayoutCount : {0}" + "\r\n", m_Data.LayoutCount));
					sbDebugTraceMessage.Append(String.Format("BookletMode : {0}" + "\r\n", m_Data.BookletMode));
					sbDebugTraceMessage.Append(String.Format("BorderLineFlag : {0}" + "\r\n", m_Data.BorderLineFlag));
					if (m_Data.BorderLineFlag != 0)
					{
						sbDebugTraceMessage.Append(String.Format("BorderLineColor : {0}" + "\r\n", m_Data.BorderLineColor));
					}
					sbDebugTraceMessage.Append(String.Format("UserPrinterSetting : " + "\r\n"));
					sbDebugTraceMessage.Append(String.Format("Enabled : {0}" + "\r\n", m_Data.UserPrinterSetting.Enabled));
					sbDebugTraceMessage.Append(String.Format("ColorFlag : {0}" + "\r\n", m_Data.UserPrinterSetting.ColorFlag));
					sbDebugTraceMessage.Append(String.Format("SaveRate : {0}" + "\r\n", m_Data.UserPrinterSetting.SaveRate));
					sbDebugTraceMessage.Append(String.Format("SavingMethod : {0}" + "\r\n", m_Data.UserPrinterSetting.SavingMethod));
					sbDebugTraceMessage.Append(String.Format("EmfFiles.Count : {0}" + "\r\n", m_Data.EmfFiles.Count));
					sbDebugTraceMessage.Append(String.Format("OriginalPageCount : {0}" + "\r\n", m_Data.OriginalPageCount));
					sbDebugTraceMessage.Append(String.Format("_bolIsReflectSavingRate2Preview : {0}" + "\r\n", _bolIsReflectSavingRate2Preview));

					SuperPrintViewerCommon.OutEventLogMessage("d " + sbDebugTraceMessage.ToString());
				}
			}
			catch { }

			//EMF描画
			int intPageIdx, intBookletIdx = 0; //ブックレットの場合インデックスナンバが実数と異なる。

			//_lstEmfIdxes.Countはレイアウトの行x列で作成する　※一枚印刷時はm_Data.LayoutCountより少なくなる場合がある。
			for (int intLayoutIdx = 0; intLayoutIdx < m_Data.LayoutCount && intLayoutIdx < _lstDrawEmfIdxes.Count; intLayoutIdx++)
			{
				// Index -1 and null entries follow the same rules as in CreatePreview: the loop
				// stops outside booklet mode, and the cell is counted in booklet mode.
				intPageIdx = _lstDrawEmfIdxes[intLayoutIdx];

				//EMFファイルが足らないページ（EmfFiles.Countよりも多い白紙ページ部分など）は描画処理をスキップする
				PrPrintControlEmfFile oEmfFiles = null;
				if (intPageIdx == -1)
				{
					oEmfFiles = null;
				}
				else
				{
					oEmfFiles = m_Data.EmfFiles[intPageIdx];
				}
				if (oEmfFiles == null)
				{
					if (m_Data.BookletMode == false)
					{
						break;
					}
					intBookletIdx += 1;
				}
				else
				{
					try
					{
						if (oEmfFiles.isInsertPage == false)
						{
							if (oEmfFiles.path != null)
							{
								RectangleF rectfDest = m_Proc.GetEmfRectangle(intLayoutIdx, intPageIdx, true);
								// loadAsImage selects the library's import mode (1 or 0); the
								// returned index identifies the imported image for the calls that
								// follow.
								int emfImageIdx = qp.ImportEMFFromFile(oEmfFiles.path, 1, loadAsImage ? 1 : 0);
								// The cell rectangle comes in the layout helper's units and must
								// be converted before the PDF library can place anything.
								RectangleF destRect = m_Proc.ConvertToPDFCoodinate(rectfDest);
								// FitImage acts on the selected image, so this selection must come
								// first.
								qp.SelectImage(emfImageIdx);
								// Only 270, 90 and 180 map to non-zero codes (1, 2 and 3); any
								// other angle, including 0, passes 0.
								int angle = 0;
								if (m_Data.EmfFiles[intPageIdx].angle==270)
								{
									angle = 1;
								}
								else if (m_Data.EmfFiles[intPageIdx].angle == 90)
								{
									angle = 2;
								}
								else if (m_Data.EmfFiles[intPageIdx].angle == 180)
								{
									angle = 3;
								}
								qp.FitImage((double)destRect.Left, (double)destRect.Top, (double)destRect.Width, (double)destRect.Height, 1, 1, angle); 
							}
						}
					}
					catch (Exception ex)
					{
						// Same wrapping as in the bitmap path: the zero-based EMF index and the
						// file name are reported, with the original exception kept as the inner
						// exception.
						throw new Exception(intPageIdx.ToString() + " ページ目の EMF ファイルの描画に失敗しました。" + "\r\nファイル名：" + oEmfFiles.path + "\r\n" + ex.Message, ex);
					}

					intBookletIdx += 1;
				}
			}

			//境界線を引く
			try
			{
				List<PrLinePoint> lstLines = m_Proc.GetBorderLines(intBookletIdx);//ブックレット判定から薄い罫線を取得
				// Applies to every line and box drawn below.
				qp.SetLineWidth(0.3);
				foreach (PrLinePoint linePoint in lstLines)
				{
					if (linePoint.startPoint.X == linePoint.endPoint.X || linePoint.startPoint.Y == linePoint.endPoint.Y)
					{
						// Each end point is converted on its own, because the PDF library uses its
						// own coordinate system.
						var st = m_Proc.ConvertToPDFCoodinate(linePoint.startPoint);
						var en = m_Proc.ConvertToPDFCoodinate(linePoint.endPoint);
						qp.DrawLine(st.X, st.Y, en.X, en.Y);
					}
					else
					{
						// Treated as opposite corners, as in the bitmap path; the rectangle is
						// converted as a whole before DrawBox.
						var rect = new RectangleF(linePoint.startPoint, new SizeF(linePoint.endPoint.X - linePoint.startPoint.X, linePoint.endPoint.Y - linePoint.startPoint.Y));
						rect = m_Proc.ConvertToPDFCoodinate(rect);
						qp.DrawBox(rect.Left, rect.Top, rect.Width, rect.Height, 0);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("区切り線の描画ができませんでした。" + "\r\n" + ex.Message, ex);
			}
		}
		#endregion
	}


	/// <summary>
	/// 送られてきたデータを貯めておくキュー
	/// </summary>
	class PrCommandQueue
	{
		#region プロパティ

		/// <summary>
		/// プロパティ
		/// </summary>
		/// <value></value>
		public String ID { get; private set; }
		/// <summary>
		/// The page count reported for this queue; 0 means no count has arrived yet, and
		/// IsOKFinalize compares it with the number of additions.
		/// </summary>
		public int PageNum { get; set; }
		public long AddCount { get; set; }
		/// <summary>
		/// Only IsOKFinalize reads this flag, because the getter is private.
		/// </summary>
		public bool DataDir { private get; set; }

		#endregion

		#region メソッド

		/// <summary>
		/// Re-sorted with SortData after every addition, so an index returned earlier can point to
		/// a different entry once more files arrive.
		/// </summary>
		List<String> DataFilesQueue = new List<string>();	//サムネイル用の一時ファイル情報のキュー
		/// <summary>
		/// Incremented by SetPageItem and never decremented by DeletePageItem, so it counts every
		/// file ever added rather than the current queue length.
		/// </summary>
		int nCountQueue; //通知されたページ数と実際にキューに積まれたページ数が一致しているかを調査する為のカウンタ


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="strDirectory"></param>
		public PrCommandQueue(string strDirectory)
		{
			// The directory string doubles as the queue's identity; a null or empty ID makes
			// IsRegistThumbnail and GetQueuePageNum report no data.
			this.ID = strDirectory;
			this.PageNum = 0;
			this.AddCount = 0;
		}

		/// <summary>
		/// サムネイルが登録されているかどうかを判定するメソッド
		/// </summary>
		/// <returns></returns>
		public bool IsRegistThumbnail()
		{
			// A queue with no ID is reported as empty even when it holds files.
			if ((this.ID == null) || (this.ID == ""))
			{
				return false;
			}

			if (this.DataFilesQueue.Count == 0)
			{
				return false;
			}

			return true;
		}
		/// <summary>
        /// サムネイルをキューに保管するメソッド
        /// </summary>
        /// <param name="strData"></param>
		/// <returns></returns>
		public int SetPageItem(string strData)	//nIndex返却する
		{
			// Duplicates are accepted; each one still raises the addition count.
			this.DataFilesQueue.Add(strData);

			//ページ順でソートしているのでファイル名順に並び替える。
			SortData dataSort= new SortData();
			this.DataFilesQueue.Sort(dataSort);

			// 個数ふえた
			this.nCountQueue++;

			// IndexOf returns the first equal entry, so a duplicate path reports the position of
			// its earlier copy.
			return (this.DataFilesQueue.IndexOf(strData));	//nIndex返却する
		}
		/// <summary>
		/// サムネイルのキューの件数を返すメソッド
		/// </summary>
		/// <returns></returns>
		public int GetPageItemCount()
		{
			return this.DataFilesQueue.Count;
		}
		/// <summary>
		/// サムネイルのキューを削除するメソッド
		/// </summary>
		/// <param name="nIndex"></param>
        public void DeletePageItem(int nIndex)
		{
			try
			{
				// An index out of range is silently ignored.
				this.DataFilesQueue.RemoveAt(nIndex);
			}
			catch { }
		}
		/// <summary>
		/// 指定したインデックス番号のサムネイルのキュー情報を返回する
		/// </summary>
		/// <param name="nIndex"></param>
        /// <returns></returns>
		public string GetPageItem(int nIndex)
		{
			// An index out of range throws, unlike DeletePageItem.
			return this.DataFilesQueue[nIndex];
		}
		/// <summary>
		/// 指定したインデックス番号に対応するページ番号（ファイル名がページ番号）を調べるメソッド
		/// </summary>
		/// <param name="nIndex"></param>
		/// <returns></returns>
		public int GetQueuePageNum(int nIndex)
		{
			// -1 covers both an empty or unnamed queue and a file name that is not an integer.
			int intReturn = -1;
			if (!this.IsRegistThumbnail())
			{
				return intReturn;
			}
			// The extension is stripped and the file name parsed: "C:\work\0005.emf" gives "0005",
			// then 5. An index out of range throws here, outside the try.
			string strQueueFileName = System.IO.Path.GetFileNameWithoutExtension(this.DataFilesQueue[nIndex]);
			try
			{
				intReturn = Int32.Parse(strQueueFileName);
			}
			catch
			{
				intReturn = -1;
			}
			return intReturn;
		}
		/// <summary>
		/// サムネイルが正常に生成 or 完了したかどうか判定するメソッド
		/// サムネイルが入ったキューの状態を調査する際に用いています
		/// </summary>
		/// <returns>完了しているかどうかを返す  true:完了、false:完了していない</returns>
		public bool IsOKFinalize()
		{
			//データセットモード
			if (this.DataDir == false)
			{
				// Not finished while DataDir is false.
				return false;
			}

			//ページ数通知が来ていない
			if (this.PageNum == 0)
			{
				// Not finished until a page count has been reported.
				return false;
			}

			//サムネイルデータが揃っていない
			if (this.PageNum != this.nCountQueue)
			{
				// Finished only when the number of additions equals PageNum: with PageNum 3, three
				// SetPageItem calls are needed, and later deletions do not undo this.
				return false;
			}
			return true;
		}
		public bool IsPassThroughPrint()
		{
			// Returns true whatever state the queue is in.
			return true;
		}
		#endregion

	}//PrCommandQueue

	/// <summary>
	/// EMF の描画領域が小さすぎる場合の例外
	/// </summary>
	public class PrSmallEmfRectException : Exception
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_strMsg"></param>
		/// <param name="_data"></param>
		public PrSmallEmfRectException(string _strMsg, PrPrintControlData _data)
			: base(_strMsg)
		{
			// The exception keeps the control data so a handler can inspect the layout that
			// produced the small rectangle.
			this.PrintControlData = _data;
		}

		/// <summary>
		/// 印刷制御データ
		/// </summary>
		public PrPrintControlData PrintControlData { get; private set; }
	}
}
