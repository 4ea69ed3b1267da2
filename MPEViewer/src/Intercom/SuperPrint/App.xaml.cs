/*
 * Enforces one viewer per user account. Startup takes a per-user instance mutex. A later process
 * that cannot take it forwards its command-line arguments over a per-user named pipe to the
 * running instance and then exits. The first instance also takes a per-user send mutex and ends at
 * once when mode "/M" is "Stop". Otherwise it starts a command-line pipe server whose messages go
 * to SuperPrintViewer.RecieveCommandLine. On session end, DisposePipe sends "PIPEEND" to two
 * per-user pipes once, and App_Exit closes the instance mutex.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.IO;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Per-user instance mutex, taken without waiting by the first process and kept until
        /// App_Exit closes it; the user name suffix lets each account run its own instance.
        /// </summary>
        private System.Threading.Mutex m_Mutex;
        /// <summary>
        /// True only after the command-line pipe server has started, so DisposePipe sends its end
        /// messages only in that case and at most once.
        /// </summary>
        private bool m_bolDisposePipe = false;
        private PrNamedPipeServerEx m_CmdPipe = null;

        /// <summary>
        /// Per-user mutex that serialises forwarding; the first instance keeps holding it after
        /// startup, and a forwarding process holds it only while sending its command line.
        /// </summary>
        public static Mutex m_mtxPipe;

        /// <summary>
        /// スタートアップ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                //--- ユーザーアカウント毎に別のスプールフォルダを持たせるので、その違いをMutexに付加する。
                //    上記を踏まえた上で、今まで通り、２重起動防止とするために、ユーザー名をサフィックスとして付けて判断する。
                m_Mutex = new Mutex(false, "JUSTPrintOptimizerMutex " + PrSettingsParser.UserAccountNameForPath);

                // WaitOne with timeout 0 tests without blocking; false means another process of
                // this user already holds the instance mutex, so this process only forwards its
                // command line.
                if (!m_Mutex.WaitOne(0, false))
                {
                    //--- 下記ユーザーと重ならないようにスピードアップの機能だけ持つようにする。
                    m_mtxPipe = new Mutex(false, "PrSendPipeMessageMutex " + PrSettingsParser.UserAccountNameForPath);
                    // The wait below has no time limit, so forwarders run one at a time and stay
                    // blocked while the first instance still holds the send mutex.
                    try
                    {
                        //--- 重ならないように、Mutexを待つ
                        m_mtxPipe.WaitOne(-1, false);

                        // SendCommandLine handles its own errors and shows them, so reaching the
                        // release below does not mean the command line was delivered.
                        SendCommandLine();

                        //--- Mutexを開放為ないと以下のスピードアッププロセスもそのMutexを再利用しようとするのでMutexを外しておく必要がある。
                        try
                        {
                            // The send mutex is released before exiting, so the next queued
                            // forwarder can acquire it; release and close failures are ignored.
                            if (m_mtxPipe != null)
                            {
                                m_mtxPipe.ReleaseMutex();
                                m_mtxPipe.Close();
                            }
                        }
                        catch 
                        {
                        }
                        try
                        {
                            if (m_Mutex != null)
                            {
                                m_Mutex.Close();
                            }
                        }
                        catch
                        {
                        }
                    }
                    catch
                    {
                        // Reached when the wait above throws; the folder named by the /F argument
                        // is then deleted with all its contents, and a failure there is only
                        // logged.
                        try
                        {
                            string test = SuperPrintViewerCommon.AnalyzeCommandLine("/F");
                            if (test != null && test != "")
                            {
                                Directory.Delete(test, true);
                            }
                        }
                        catch (Exception ex)
                        {

                            SuperPrintViewerCommon.OutEventLogMessage("e EMF フォルダの削除に失敗しました。\r\n" + ex.Message);

                        }

                    }

                    //--- プロセスを終了させる。
                    Environment.Exit(0);
                }

                // The first instance also holds the send mutex until its window has handled its own
                // command line, so later senders wait until it can receive. A process that cannot
                // take it is treated as a duplicate and exits.
                m_mtxPipe = new Mutex(false, "PrSendPipeMessageMutex " + PrSettingsParser.UserAccountNameForPath);
                if (!m_mtxPipe.WaitOne(0, false))
                {
                    //--- プロセスを終了させる。
                    if (m_mtxPipe != null)
                    {
                        m_mtxPipe.Close();
                    }
                    if (m_Mutex != null)
                    {
                        m_Mutex.Close();
                    }
                    Environment.Exit(0);
                }

                // 終了指示がある場合は WPFダイアログを開かずに終了する
                string strAnalyzeCommandLineMode = SuperPrintViewerCommon.AnalyzeCommandLine("/M");
                // "Stop" ends the process right after the mutex checks, before any pipe server
                // exists; the return after Environment.Exit is not reached.
                if (strAnalyzeCommandLineMode == "Stop")
                {
                    if (m_Mutex != null)
                    {
                        m_Mutex.Close();
                    }

                    Environment.Exit(0);
                    return;
                }

                // The server's pipe name matches the one SendCommandLine uses in forwarding
                // processes, including the account suffix, so forwarded command lines reach this
                // instance.
                m_CmdPipe = new PrNamedPipeServerEx("PrCommandLinePipe " + PrSettingsParser.UserAccountNameForPath);
                m_CmdPipe.StartRecieveMessage(new PrNamedPipeServerEx.ReceiaveMessageCallback(SuperPrintViewer.RecieveCommandLine));
                // Set only after the server has started, so if StartRecieveMessage throws, the
                // flag stays false and DisposePipe does nothing.
                m_bolDisposePipe = true;
            }
            catch (Exception ex)
            {
                // Any startup failure is logged, shown and ends the process; an exception while
                // doing so is swallowed and the handler returns normally.
                try
                {
                    string strMessage = "Print Expert の起動に失敗しました。\r\n" + ex.Message;
                    SuperPrintViewerCommon.OutEventLogMessage("e " + strMessage);

                    System.Windows.MessageBox.Show(strMessage, 
                                                    "Print Expert - プレビューの起動",
                                                   MessageBoxButton.OK, MessageBoxImage.Error);
                    //--- プロセスを終了させる。
                    if (m_Mutex != null)
                    {
                        m_Mutex.Close();
                    }
                    Environment.Exit(0);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                try
                {
                    if (m_Mutex != null)
                    {
                        m_Mutex.Close();
                    }
                }
                catch (Exception ex)
                {
                    SuperPrintViewerCommon.OutEventLogMessage("e Print Expert を正常終了できませんでした。\r\n" + ex.Message);
                }
            }
            finally
            {
                // Cleared in finally so the handle is not closed again, even when Close threw.
                m_Mutex = null;
            }
        }

        /// <summary>
        /// OS終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Only the session-ending path sends the pipe end messages; App_Exit does not call
            // DisposePipe.
            DisposePipe();
        }

        /// <summary>
        /// コマンドライン送信
        /// </summary>
        private void SendCommandLine()
        {
            // Collects every element of GetCommandLineArgs, each followed by CRLF; for example
            // "viewer.exe", "/M", "Stop" become "viewer.exe\r\n/M\r\nStop\r\n".
            string strMessage = "";

            try
            {
                string[] arrCommendLines = Environment.GetCommandLineArgs();
                foreach (string strCommand in arrCommendLines)
                {
                    strMessage += strCommand + "\r\n";
                }

                // 20000 is kept as the timeout when PrAgentSettings cannot be created or read.
                int ulPipeTimeout = 20000;
                try
                {
                    PrAgentSettings settings = new PrAgentSettings();
                    ulPipeTimeout = settings.SendCommandLineTimeout;
                }
                catch
                {
                }

                SuperPrintViewerCommon.OutEventLogMessage("d SendCommandLine : " + strMessage + "(Timeout=" + ulPipeTimeout + ")");
                bool bolSuccess = SuperPrintViewerCommon.SendPipeMessage("PrCommandLinePipe " + PrSettingsParser.UserAccountNameForPath, 
                                                                         strMessage, ulPipeTimeout, true);
                // A false result is neither logged nor shown here; only exceptions reach the error
                // dialog.
                if (bolSuccess == true)
                {
                    SuperPrintViewerCommon.OutEventLogMessage("d 既に起動中の JPOViewer へコマンドラインを送信しました。");
                }
            }
            catch (Exception ex)
            {
                string strFinalMessage = "コマンドラインの送信に失敗しました。\r\n" + ex.Message;
                SuperPrintViewerCommon.OutEventLogMessage("e " + strFinalMessage);
                SuperPrintViewerCommon.OutEventLogMessage("d Error SendCommandLineMessage:\r\n\r\n" + strMessage);

                System.Windows.MessageBox.Show(strFinalMessage, "Print Expert - コマンドラインの送信",
                                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Pipe開放
        /// </summary>
        private void DisposePipe()
        {
            // The flag is cleared after sending, so a second call sends nothing.
            if (m_bolDisposePipe)
            {
                SuperPrintViewerCommon.SendPipeMessage("PrCommandLinePipe " + PrSettingsParser.UserAccountNameForPath, "PIPEEND", 100, false);
                SuperPrintViewerCommon.SendPipeMessage("SuperPrintViewerPipe " + PrSettingsParser.UserAccountNameForPath, "PIPEEND", 100, false);
                m_bolDisposePipe = false;
            }
        }
    }
}
