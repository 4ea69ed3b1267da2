/*
 * Starts the print viewer window and hands its own command line over to a per-user named pipe,
 * which may be served by this process or by one already running. The constructor checks the OS
 * version, rejects a command line that carries an "/E" file error, and reads the "/M" startup
 * mode. It then initializes the window, starts the ReceivePrintData thread, hides the window and
 * pipes its arguments. If anything fails, it sends "PIPEEND" to both pipes and exits. The static
 * RecieveCommandLine adds each received argument array to a shared locked list and releases a
 * shared semaphore so that a waiting consumer can pick it up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Shell;
using DrawingFont = System.Drawing.Font;
using DrawingImage = System.Drawing.Image;
using DrawingRectangle = System.Drawing.Rectangle;
using DrawingSize = System.Drawing.Size;
using Form = System.Windows.Forms.Form;
using GdiDrawingFont = System.Drawing.Font;
using GdiDrawingImage = System.Drawing.Image;
using GdiDrawingPoint = System.Drawing.Point;
using GdiDrawingRectangle = System.Drawing.Rectangle;
using GdiDrawingSize = System.Drawing.Size;
using GdiPageSettings = System.Drawing.Printing.PageSettings;
using GdiPaperSize = System.Drawing.Printing.PaperSize;
using GdiPrintController = System.Drawing.Printing.PrintController;
using GdiPrintDocument = System.Drawing.Printing.PrintDocument;
using GdiPrinterSettings = System.Drawing.Printing.PrinterSettings;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace Intercom.SuperPrint {
   #region Implementation
   public partial class SuperPrintViewer : Window, INotifyPropertyChanged {

      #region - private -------------------------------------
      private const string cAgent = "PrintExpert.MainUI";
      private bool m_bolResumeDrawing = true;
      private string m_strDocumentName = "";
      private bool m_bolIsWin7 = false;
      private bool m_bolIsVista = false;
      private bool m_bolIsLoaded = false;
      /// <summary>
      /// Initial and maximum count are both 1, so this works as a mutual-exclusion lock. Calling
      /// Release without a matching wait throws SemaphoreFullException.
      /// </summary>
      private Semaphore m_semPrintControlDataSync = new Semaphore(1, 1);
      /// <summary>
      /// PaperSize takes hundredths of an inch, so 826 x 1169 means 8.26 x 11.69 inches. This is
      /// the fallback size until another size is chosen.
      /// </summary>
      private GdiPaperSize m_PaperSizeInf = new GdiPaperSize("A4", 826, 1169);
      /// <summary>
      /// -1 means no printer is selected yet.
      /// </summary>
      private int m_intSelectedPrinterIndex = -1;       //「プリンター」リストボックスで選択されているプリンターのインデックス
      private string m_strBeforeSelectedPrinterName = ""; //前回「プリンター」リストボックスで選択されていたプリンター
      private bool m_bolIsZoomInput = true;            //ズーム入力欄への入力時のみデフォルト印刷の発火 = true
      private int m_intEmfPageCount = 0;                //EMFの総ページ数
      private int m_intBeforeZoomValue = 10;            //入力ズーム比率
      private int m_intBeforeCurrentPageIdx = -1;       //現在選択さているページ
      private List<String> m_lstDelEmfFolders = new List<string>();    //アプリケーション終了時に削除するEMF出力フォルダのリスト
      private double m_dblWidth = 840 * 1;
      private double m_dblHeight = 630 * 1;
      private bool m_bolIsUpdate = false;       //ダイアログその他を出さない状態 = true
      private List<PrCommandQueue> m_astrCmdQueue = new List<PrCommandQueue>();       //バックグランドスレッドが取り出すべきコマンド
      private bool m_bolRcvTaskTrayMsg = false;    //タスクトレイアイコンタスクのメッセージを受け取った。プリマガ上で印刷を実行されたらバルーンメッセージは表示しない

      private PrProcessedList m_TimeoutBL = new PrProcessedList();     //対象のEMFファイルのページ出力が終らず打ち切られた確認

      private PrPrintProgressDlg m_dlgProgress = null;  //印刷中インジケータUI

      private int m_intMouseRightBtnDownEmfIdx = -1;        // サムネイルリストの右クリックされたEMFのインデックス
      private ePrEmfAreaChangeType m_eBeforeEmfAreaType = ePrEmfAreaChangeType.Non;     //右クリック操作でEMフィの向きを変更する前のモード
      private int m_intBeforeEmfAreaLayoutCount = 1;        //右クリック操作でEMフィの向きを変更する前のレイアウト数（再レイアウトを行う場合のみ）
      private Thread m_InitWaitDlgThread = null;        //準備中ダイアログを出すタイミングを見るスレッド
      private PrPrintProgressDlg m_InitWaitDlg = null;  //印刷準備中ダイアログ
      private Thread m_WaitDlgTimeoutThread = null;     //取り込み確認ダイアログのタイムアウトを見るスレッド
      private int m_WaitDlgtimeoutSec = 300;            //取り込み確認ダイアログのタイムアウト
      private bool m_bolIsFirstDropDown = true;
      private bool m_bolIsStartupProcess = true;        //バックグランド起動のコマンドラインを取得しているか
      private int m_intBeforeLayoutCount = 1;           //一つ前のページレイアウト数

      /// <summary>
      /// Becomes true once a printer name has arrived in m_strPrinterNameFromIS. While that field
      /// holds its initial empty string, it stays false.
      /// </summary>
      private bool InkSaverParameterReceived {        //INKjet SaverからのパラメーターをUI等に反映したかどうか
         get {
            return !string.IsNullOrEmpty( m_strPrinterNameFromIS );
         }
      }
      //プリンター
      private bool m_bolLandscape = false;                          //プリンター操作時の向き選択内用紙サイズ名レジストリから呼び出した、縦横切り替えの情報[true:横][false:縦]
      /// <summary>
      /// Wraps the paper size combo index that was read back from stored settings.
      /// </summary>
      private PrIntData m_intSelectedPaperSizeIndex;                //プリンター操作時の向き選択内用紙サイズ名レジストリから呼び出した、用紙サイズのセレクトボックスの位置
      private Thread m_ThreadRegPrinter = null;
      private Process m_ProcRegPrinter = null;
      private double m_dblLeft = 0;    //画面位置0
      private double m_dblTop = 0;     //画面位置0

      //プレビュー参考
      private bool m_bolStopProcess = false;                        //途中処理・再印刷を避けるフラグ

      //プロファイルクラス群
      //ユーザー情報
      private PrSettingsParserEx m_speUserSettings = null;                 //UserSettings（「設定」からのAllowdNullデータ）
      private PrSettingsParserEx m_speUserPrinterSettings = null;          //UserPrinterSettings（「プリンター」からのAllowdNullデータ）
      //プリンター情報
      private PrSettingsParserEx m_speSpu = null;                          //「再プレビュー」から取得する情報
      private PrSettingsParserEx m_spePrinterSettings = null;              //プリンター情報[設定ファイル読み取り通り]
      //印刷空間
      private bool m_fPreviewFirst = false;                                //初回プレビューの実行
      private bool m_bolInitSelectFlag = false;                            //プリンターセレクト変更時の情報取得動作
      private bool m_bolNeedFitPreviewZoom = false;                        //大きさフィットを適用する必要があるかどうか（ズーム操作をしていたら適用不要）
      /// <summary>
      /// Together with the next two fields, this keeps the printer, orientation and paper used by
      /// the last RefreshEmfArea, so a later call can compare against them.
      /// </summary>
      private string m_strBeforeEmfAreaPrinterName;                //RefreshEmfAreaの前に印刷に指定していたプリンター名
      private bool m_bolBeforeEmfAreaLandscape;                    //RefreshEmfAreaの前に印刷に指定した用紙が横向きだったかどうか
      private GdiPaperSize m_psBeforeEmfAreaSize;                  //RefreshEmfAreaの前に印刷に指定した用紙

      private bool m_bolNeedPrinterSelectionChanged = false;               //プリンター列挙が終了して、無選択時の動作が必要かどうか
      private PrPrinterListItemCollection m_colPrinters = null;            //プリンター候補
      private PrSizeListItemCollection m_colSizes = null;                  //用紙サイズ候補
      //コントローラー
      private PrNumericUpDownData m_SaveRateObj;

      private PrUserSettingsObject m_UserSettings = null;
      private PrPrinterSettingsObject m_PrinterSettings = null;
      private PrUserPrinterSettingsObject m_UPSettings = null;

      /// <summary>
      /// Only this comment documents the values 0 to 4. The code shown does not check them.
      /// </summary>
      private int m_intAccessLevel = 0;       //0:付加なし　1:倹約　2:モノクロ強制　3:表面片面強制　4:レイアウト強制
      private int m_intForceMonochromeMode = 0;    //モノクロ強制印刷フラグ（設定）
      private int m_intForceDuplexMode = 0;            //両面
      private int m_intForceLayoutMode = 0;            //レイアウト強制印刷フラグ（設定）
      private bool m_bolIsEmbeddedMonochromeMode = false;                        //単色機内蔵の疑似カラー機のモードをONにしたかどうか（機内蔵かregファイルの設定に合わせて保持する）

      private bool m_bolIsWakingUp = false;        //IsWakingUpイベントが発火したかどうか
      //InkSaver設定反映関連変数群
      private int m_intPredefined = 0;   //節約の方法のあらかじめ（インクセーブモードから子プロセス呼び出し時に引き継がれているかどうか）
      private int m_intUseInkSaverFromIS = 0;         //0:非節約 1:節約
      private int m_intInkLevelFromIS = 0;
      private int m_intSavingMethodFromIS = 0;
      private int m_intMonoFromIS = 0;        //0:カラー 1:モノクロ
      private int m_intDuplexFromIS = 0;

      private string m_strPrinterNameFromIS = "";    //JPOViewerのコマンドラインに指定されているプリンター名
      /// <summary>
      /// Defaults to 1 layout per sheet when the command line gives none.
      /// </summary>
      private int m_intNupFromIS = 1;                //J/IPOViewerのコマンドラインに指定されているレイアウト数

      private bool waitDlgCompleteFlag;
      private bool m_bolIsEnabledBorderLine;
      private DebenuPDFLibraryDLL1016.PDFLibrary qp;
      private bool _loadEMFAsImage;
      #endregion
      #region - public  -------------------------------------
      public event PropertyChangedEventHandler PropertyChanged;
      #endregion
      #region - constructor, constructor--------------------
      public SuperPrintViewer() {
         try {
            this.InitializeComponent();
            this.Title = "Print Expert";

            //使用OSの判別
            try {
               // Windows 7 reports version 6.1 and Vista reports 6.0. If the version query throws,
               // the empty catch leaves the flag false.
               this.m_bolIsWin7 = Environment.OSVersion.Version >= new System.Version( 6, 1 );
            } catch { }
            // Any Windows 7 or later system also counts as Vista or later, which skips the second
            // version check.
            if( this.m_bolIsWin7 ) { this.m_bolIsVista = true; }

            try {
               if( !this.m_bolIsVista ) {
                  this.m_bolIsVista = Environment.OSVersion.Version >= new System.Version( 6, 0 );
               }
            } catch { }

            //コマンドライン
            string[] astrArgs = Environment.GetCommandLineArgs();
            //コマンドラインのファイル名エラーチェック
            string strCmdLineFileError = SuperPrintViewerCommon.AnalyzeCommandLine( astrArgs, "/E" );
            // A non-null result is the error text for the "/E" option. It ends startup before any
            // window setup: every argument is logged, the user is told, and "PIPEEND" is sent to
            // the command-line pipe before the process exits.
            if( strCmdLineFileError != null ) {
               //プリンタードライバーエラー
               string strMsg = "プリンタードライバーが EMF ファイルを正常に出力できませんでした。" + "\r\n" + strCmdLineFileError;
               try {
                  string strLog = "SuperPrintCommandLine" + "\r\n\r\n";
                  foreach( string strArg in astrArgs ) {
                     strLog += strArg + "\r\n";
                  }
                  SuperPrintViewerCommon.OutEventLogMessage( "d " + strLog );
               } catch { }
               //イベントログメッセージ
               SuperPrintViewerCommon.OutEventLogMessage( "e " + strMsg );
               MessageBox.Show( this, strMsg, "Print Expert - プリンタードライバー エラー", MessageBoxButton.OK, MessageBoxImage.Error );
               SuperPrintViewerCommon.SendPipeMessage( "PrCommandLinePipe" + " " + PrSettingsParser.UserAccountNameForPath, "PIPEEND", 100, true );
               // Environment.Exit terminates the process, so the return is reached only if Exit
               // does not end it.
               Environment.Exit( 0 );
               return;
            }

            //Startupで起動されたかどうか
            m_bolIsStartupProcess = SuperPrintViewerCommon.AnalyzeCommandLine( astrArgs, "/M" ) == "Startup";

            //Window初期化開始
            this.InitWindow();
            // This is set only after InitWindow returns, so an exception in InitWindow leaves the
            // window marked as not loaded.
            this.m_bolIsLoaded = true;
            this.m_bolIsUpdate = false;

            //バックグランドスレッドの起動
            try {
               // The receiver thread starts before this instance sends its own command line, so it
               // is already running when a pipe message can arrive. The thread is created without
               // IsBackground, so it is a foreground thread and keeps the process alive after the
               // window closes. A start failure is reported, but startup continues.
               Thread ThreadReceive = new Thread( this.ReceivePrintData );
               ThreadReceive.Start();
            } catch( Exception ex ) {
               string strMsg = "印刷受付スレッドの開始に失敗しました。" + "\r\n" + ex.Message;
               SuperPrintViewerCommon.OutEventLogMessage( "e " + strMsg );
               MessageBox.Show( this, strMsg, "Print Expert - ", MessageBoxButton.OK, MessageBoxImage.Error );
            }
            //ウィンドウを非表示にする（確認メッセージの送信より前）
            this.Visibility = Visibility.Hidden;
            //コマンドラインをパイプ経由で送信する
            string strCmdLines = "";
            // Each argument is followed by CRLF. For example, the array {"x.exe", "/M", "Startup"}
            // becomes "x.exe\r\n/M\r\nStartup\r\n".
            foreach( string strCmdLine in astrArgs ) {
               strCmdLines += strCmdLine + "\r\n";
            }
            // The pipe name ends with the user account name, so each user session reaches its own
            // receiver.
            bool bolResult = SuperPrintViewerCommon.SendPipeMessage( "PrCommandLinePipe" + " " + PrSettingsParser.UserAccountNameForPath, strCmdLines, 100, true );
            // When the command line cannot be delivered, "PIPEEND" goes to both the command-line
            // pipe and the viewer pipe. The process then exits with code 0.
            if( bolResult == false ) {
               //PrintControlから指定して起動後、以下の理由等で応答していない場合にも起きる
               //ダイアログ表示中にPCを切ってログオンしなおした
               //クラッシュしていた、あるいは他のダイアログやメッセージボックスでアプリケーション動作が停止していた
               SuperPrintViewerCommon.SendPipeMessage( "PrCommandLinePipe" + " " + PrSettingsParser.UserAccountNameForPath, "PIPEEND", 100, false );
               SuperPrintViewerCommon.SendPipeMessage( "SuperPrintViewerPipe" + " " + PrSettingsParser.UserAccountNameForPath, "PIPEEND", 100, false );
               try { Environment.Exit( 0 ); } catch { }
            }
         } catch( Exception ex ) {
            // The catch-all for the whole constructor. It reports the error and then shuts down
            // through the same "PIPEEND"-and-exit path as a failed pipe send.
            try {
               string strMsg = "Print Expert の初期化に失敗しました。" + "\r\n" + ex.Message;
               bool bolDebgTraceFlag = false;
               try {
                  // If PrAgentSettings cannot be read, the flag stays false and only the short
                  // message is logged.
                  bolDebgTraceFlag = ( new PrAgentSettings() ).DebugTraceFlag;
               } catch { }
               // With tracing on, the log gets ex.ToString(), which includes the stack trace.
               // Otherwise it gets only ex.Message.
               if( bolDebgTraceFlag ) {
                  string strMsgDetail = "Print Expert の初期化に失敗しました。" + "\r\n" + ex.ToString();
                  SuperPrintViewerCommon.OutEventLogMessage( "e " + strMsgDetail );
               } else {
                  SuperPrintViewerCommon.OutEventLogMessage( "e " + strMsg );
               }
               MessageBox.Show( this, strMsg, "Print Expert - 初期化", MessageBoxButton.OK, MessageBoxImage.Error );
            } catch { }
            //プリンタIDから指定して起動後、以下の理由等で応答していない場合にも起きる
            //ダイアログ表示中にPCを切ってログオンしなおした
            //クラッシュしていた、あるいは他のダイアログやメッセージボックスでアプリケーション動作が停止していた
            //ネットワークに接続していない
            SuperPrintViewerCommon.SendPipeMessage( "PrCommandLinePipe" + " " + PrSettingsParser.UserAccountNameForPath, "PIPEEND", 100, false );
            // Both pipes are told to stop before exiting, even when the failure happened before
            // any message was sent.
            SuperPrintViewerCommon.SendPipeMessage( "SuperPrintViewerPipe" + " " + PrSettingsParser.UserAccountNameForPath, "PIPEEND", 100, false );
            try { Environment.Exit( 0 ); } catch { }

         }
      }
      #endregion

      /// <summary>
      /// パイプ受信
      /// </summary>
      /// <param name="_strArgs"></param>
      /// <returns></returns>
      public static bool RecieveCommandLine( string[] _strArgs ) {

         try {
            // The list is shared with the thread that reads queued command lines, so adding to it
            // and reading from it must use the same lock.
            lock( SuperPrintViewerCommon.ReceivedCommandLines ) {
               SuperPrintViewerCommon.ReceivedCommandLines.Add( _strArgs );
            }
            // Each Release matches one queued entry. If the semaphore is already at its maximum
            // count, SemaphoreFullException is caught below, and the entry stays in the list
            // without a matching signal.
            SuperPrintViewerCommon.QueuingEventSemaphore.Release();
            SuperPrintViewerCommon.OutEventLogMessage( "d 新しく起動した JPOViewer からコマンドラインを受信しました。" );

            // Stop requests are queued and signalled like any other entry before being detected. A
            // single "PIPEEND" element or an "/M Stop" mode makes the method return false. Any
            // other input, including input whose queuing failed, returns true.
            if( ( _strArgs != null && _strArgs.Length == 1 && _strArgs[0] == "PIPEEND" )
            || ( SuperPrintViewerCommon.AnalyzeCommandLine( _strArgs, "/M" ) == "Stop" ) ) {
               return false;
            }
         } catch( SemaphoreFullException ex ) {
            try {
               string _strMsg = "印刷要求コマンドを受け付けることができません。" + "\r\n" + ex.Message;
               SuperPrintViewerCommon.OutEventLogMessage( "e " + _strMsg );
               // This handler can run off the UI thread, so the message box is marshalled onto the
               // application dispatcher. Invoke blocks until the box is closed.
               Application.Current.Dispatcher.Invoke( ( Action )( () => {
                  MessageBox.Show( _strMsg, "Print Expert - 印刷要求コマンドの受付", MessageBoxButton.OK, MessageBoxImage.Error );
               } ) );
            } catch { }
         } catch( Exception ex ) {
            try {
               string _strMsg = "印刷要求コマンドの受付に失敗しました。" + "\r\n" + ex.Message;
               SuperPrintViewerCommon.OutEventLogMessage( "e " + _strMsg );
               // Same dispatcher hand-off as above, used for every failure other than a full
               // semaphore.
               Application.Current.Dispatcher.Invoke( ( Action )( () => {
                  MessageBox.Show( _strMsg, "Print Expert - 印刷要求コマンドの受付", MessageBoxButton.OK, MessageBoxImage.Error );
               } ) );
            } catch { }
         }

         return true;
      }

   }
   #endregion

}
