/*
 * Console helper that performs the setup steps for install (/i) or uninstall (/u), then returns an
 * exit code. Main first sets static flags from the arguments. It then runs a fixed sequence of
 * guarded steps: stop the viewer process, remove the event log and data folders, write
 * AgentSetting.ini, create the event source, add or remove the Run registry entry, and delete
 * installed files. Any step that fails logs a message and jumps to END_PROC with its own negative
 * code, so later steps are skipped. PrPath supplies the shared base folder under common
 * application data, and PrAPI wraps the ini and shell calls. VersionStrings provides the viewer
 * executable name and the Run value name.
 */
namespace Intercom.SuperPrint
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Security.Permissions;
    using System.Text;
    using System.Linq;

    using Microsoft.Win32;

    /// <summary>
    /// Holds all state in static flags, which Main sets once from the arguments before any step
    /// reads them; all flags start false, so a step runs only when its mode switched it on.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Name of the event log that is created on install and deleted on uninstall; it holds the
        /// same text as VersionStrings.PRODUCT_EVENTLOG_LOG_NAME.
        /// </summary>
        public const string LOG_LOGNAME = "MNPExp";
        /// <summary>
        /// Event source registered into LOG_LOGNAME; it holds the same text as
        /// VersionStrings.PRODUCT_EVENTLOG_SOURCE_NAME.
        /// </summary>
        public const string LOG_SOURCE_NAME = "PrintExpertLog";
        private static bool m_debuglog;
        /// <summary>
        /// Set only by /u; it gates both the event log deletion and the data folder deletion
        /// blocks.
        /// </summary>
        private static bool m_deletelog;
        private static bool m_createlog;
        private static bool m_WriteIni;
        private static bool m_RegistStartup;
        private static bool m_UnregistStartup;
        private static bool m_EndViewer;
        /// <summary>
        /// Set only by /u; it gates deletion of the files beside the executable, which is separate
        /// from the data folders under the base folder.
        /// </summary>
        private static bool m_DelFile;

        /// <summary>
        /// Writes nothing itself; when m_debuglog is false it returns at once, and the message
        /// string has already been formatted by the caller.
        /// </summary>
        static void outputDebugString(string debugstr)
        {
            if (!m_debuglog)
            {
                return;
            }
        }

        /// <summary>
        /// Returns 0 when no step failed or when neither switch is present, and -1 to -12 for the
        /// first failing step, numbered in the order the steps appear.
        /// </summary>
        static int Main(string[] args)
        {
            int retCode = 0;

            // 引数が不正である場合は処理を実行しない

            try
            {
                // Contains here is LINQ's exact, case-sensitive element match, so "/I" or "-i" is
                // not recognised and the program does nothing.
                if (args.Contains("/i") == false && args.Contains("/u") == false)
                {
                    return 0;
                }

                // If both /i and /u are passed, this branch is checked first, so install wins and
                // the uninstall flags stay false.
                if (args.Contains("/i"))
                {
                    OutputLog("Start PrInstallerSource.exe [Install] ******************************");
                    m_debuglog = true;                  // （通常はfalse）デバッグイベントログを作成するか
                    m_createlog = true;                 // イベントログを作成するか
                    m_WriteIni = true;                  // AgentSetting.iniをインストール用に編集するか
                    m_RegistStartup = true;             // スタートアップに登録するか
                    m_EndViewer = true;              // プリントインジケータを終了するか！！追加
                }
                else if (args.Contains("/u"))
                {
                    OutputLog("Start PrInstallerSource.exe [Uninstall] ****************************");
                    m_debuglog = true;                  // （通常はfalse）デバッグイベントログを作成するか
                    m_deletelog = true;                 // イベントログを削除するか
                    m_UnregistStartup = true;           // スタートアップから削除するか
                    m_EndViewer = true;              // プリントインジケータを終了するか！！追加
                    m_DelFile = true;                   // インストールしたファイルを削除するか
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "コマンドラインを解析できませんでした。\r\n" + ex.Message));
                retCode = -1;
                goto END_PROC;
            }

            #region プリントインジケーター終了（追加メソッド）
            try
            {
                // Runs in both modes and before every deletion or registry step, so the viewer
                // process is no longer running when files are removed or the Run entry is
                // rewritten.
                if (m_EndViewer == true)
                {

                    string system = System.Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\cmd.exe");
                    // cmd /c runs taskkill and exits; /F forces termination and /IM matches by
                    // image name, so every running instance of the viewer executable is killed.
                    ProcessStartInfo start = new ProcessStartInfo(system, string.Format(@"/c taskkill /F /IM {0}", VersionStrings.Viewer_EXENAME));

                    start.CreateNoWindow = true;
                    start.ErrorDialog = false;
                    start.WindowStyle = ProcessWindowStyle.Hidden;

                    // A non-zero taskkill exit code, such as when no viewer was running, is only
                    // logged and does not fail the step.
                    Process proc = Process.Start(start);
                    // If the 30-second wait times out, reading ExitCode on the next line throws
                    // because the process has not exited, and the catch below returns -2.
                    proc.WaitForExit(30000);
                    OutputLog(string.Format("taskkill {1} - Result[{0}]", proc.ExitCode, VersionStrings.Viewer_EXENAME));
                    // Short pause after taskkill returns before the next steps run.
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "プレビューアーを終了できませんでした。\r\n" + ex.Message));
                retCode = -2;
                goto END_PROC;
            }
            #endregion

            //アンインストール時に EventLog を削除する
            #region アンインストール時に EventLog を削除する
            try
            {
                if (m_deletelog == true)
                {
                    outputDebugString(string.Format("イベントログ削除処理を開始します。"));

                    // Checking first lets an uninstall run on a machine where the log was never
                    // created without raising an exception.
                    if (EventLog.Exists(LOG_LOGNAME) == true)
                    {
                        outputDebugString(string.Format("{0} のイベントログは存在しています。", LOG_LOGNAME));

                        // Deleting the whole log removes its registered sources with it; this
                        // needs administrative rights, and failure gives -3.
                        EventLog.Delete(LOG_LOGNAME);
                        OutputLog("EventLog.Delete() - Success");
                        outputDebugString(string.Format("{0} のイベントログを削除しました。", LOG_LOGNAME));
                    }

                    outputDebugString(string.Format("イベントログ削除処理が完了しました。"));
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "イベントログを削除できませんでした。\r\n" + ex.Message));
                retCode = -3;
                goto END_PROC;
            }
            #endregion

            //アンインストール時にファイルを削除する
            #region アンインストール時にファイルを削除する
            try
            {
                // Guarded by m_deletelog rather than m_DelFile; both are set only under /u, so the
                // result is the same today, but changing one flag alone changes which blocks run.
                if (m_deletelog == true)
                {
                    // EMFｷｬｯｼｭﾌｫﾙﾀﾞ
                    string emfCacheFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MelvoFen\PrintExpert\EMF";
                    // This path is the same as PrPath.BaseFolder plus EMF, which is the value
                    // install writes as EmfFolder, so in the default setup the folder is already
                    // gone when the ini value is processed below.
                    DeleteFolder(emfCacheFolder);

                    // 監視フォルダ
                    StringBuilder sharedEmfBuilder = new StringBuilder(260);
                    // The ini is read from the base folder, not from the install folder, matching
                    // where the install block writes it.
                    string agentSetting = Path.Combine(PrPath.BaseFolder, "AgentSetting.ini");
                    // The buffer holds 260 characters, and nSize must match the StringBuilder
                    // capacity; a longer value is cut short, and when nothing is read the builder
                    // stays empty and the step below is skipped.
                    PrAPI.GetPrivateProfileString("SystemSetting", "EmfFolder", "", sharedEmfBuilder, 260, agentSetting);
                    // AgentSetting.ini は一般ユーザーも書き換えられるため、ベースフォルダ下の監視フォルダだけを削除する
                    if (sharedEmfBuilder.Length > 0 && Path.GetFullPath(sharedEmfBuilder.ToString()).StartsWith(Path.GetFullPath(PrPath.BaseFolder) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        // Reached only when the value, resolved by GetFullPath (which folds "..",
                        // "." and relative parts), lies strictly below the base folder. The
                        // appended separator rejects siblings such as a "PrintExpertX" folder and
                        // the base folder itself; for example, "<base>\EMF\..\..\Other" resolves
                        // outside the base folder and is not touched.
                        DeleteEmfFileAndFolder(sharedEmfBuilder.ToString());
                        OutputLog(string.Format("DeleteEmfFileAndFolder(\"{0}\") - Success", sharedEmfBuilder.ToString()));
                    }

                    // Temporaryフォルダ
                    string temporaryFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MelvoFen\PrintExpert\Temporary";
                    // DeleteFolder does nothing when the folder is missing, so the Success log
                    // line is written even when there was nothing to delete.
                    DeleteFolder(temporaryFolder);
                    OutputLog(string.Format("DeleteFolder(\"{0}\") - Success", temporaryFolder));

                    // Usersフォルダ
                    string usersFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MelvoFen\PrintExpert\Users";
                    // Removes the parent of every per-user folder (PrPath.UserFolder) at once, for
                    // all accounts.
                    DeleteFolder(usersFolder);
                    OutputLog(string.Format("DeleteFolder(\"{0}\") - Success", usersFolder));

                    outputDebugString(string.Format("ファイル削除処理が完了しました。"));
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "ファイルを削除できませんでした。\r\n" + ex.Message));
                retCode = -4;
                goto END_PROC;
            }
            #endregion

            //インストール時に AgentSetting.ini の InstalledFolder を更新する
            #region インストール時に AgentSetting.ini の InstalledFolder を更新する
            try
            {
                // Install only; this must precede the Run registry step only in the sense that any
                // failure here skips the registry step entirely.
                if (m_WriteIni == true)
                {
                    // アプリケーションデータフォルダにアクセス権を付与する
                    AddUsersFullControlAccess(PrPath.BaseFolder);

                    // AgentSetting.iniにインストールフォルダを書き込む
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // The value written as InstalledFolder is the directory of this running
                    // executable, so the helper must sit in the install folder when it runs.
                    string filepath = Path.Combine(PrPath.BaseFolder, "AgentSetting.ini");

                    // WritePrivateProfileString returns 0 on failure, and SetLastError on the
                    // import is what makes Marshal.GetLastWin32Error report that call's error
                    // code.
                    if (PrAPI.WritePrivateProfileString("SystemSetting", "InstalledFolder", path, filepath) == 0)
                    {
                        OutputLog(string.Format("SystemSetting - IntalledFolder を書き込めませんでした。 [{0}]", Marshal.GetLastWin32Error()));
                        retCode = -5;
                        goto END_PROC;
                    }

                    OutputLog(string.Format("WritePrivateProfileString(..., \"InstalledFolder\", {0}, ...) - Success", path));

                    // ベースフォルダ下のEMFフォルダをEMFの格納先として書き込む
                    string emffolder = Path.Combine(PrPath.BaseFolder, "EMF");
                    // The EmfFolder value is set to the base folder's EMF subfolder, which lies
                    // under the base folder and so passes the uninstall check that guards
                    // DeleteEmfFileAndFolder.
                    if (PrAPI.WritePrivateProfileString("SystemSetting", "EmfFolder", emffolder, filepath) == 0)
                    {
                        OutputLog(string.Format("SystemSetting - EmfFolder を書き込めませんでした。 [{0}]", Marshal.GetLastWin32Error()));
                        retCode = -6;
                        goto END_PROC;
                    }

                    OutputLog(string.Format("WritePrivateProfileString(..., \"EmfFolder\", {0}, ...) - Success", emffolder));
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "AgentSetting.ini を更新できませんでした。\r\n" + ex.Message));
                retCode = -7;
                goto END_PROC;
            }
            #endregion

            //インストール時に EventLog を作成する
            #region インストール時に EventLog を作成する
            try
            {
                if (m_createlog == true)
                {
                    // The method catches its own exceptions and returns false, so a failed
                    // creation normally ends with -8, not with the -9 from the catch below.
                    if (EventLog_CreateLogSource() == false)
                    {
                        retCode = -8;
                        goto END_PROC;
                    }

                    OutputLog("EventLog_CreateLogSource() - Success");
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "イベントログを作成できませんでした。\r\n" + ex.Message));
                retCode = -9;
                goto END_PROC;
            }
            #endregion

            //インストール時にスタートアップ情報を書き込む
            #region インストール時にスタートアップ情報を書き込む
            try
            {
                if (m_RegistStartup == true)
                {
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // The executable path is quoted so that an install folder containing spaces is
                    // still parsed as one argument, and /M=Startup is passed to the viewer on each
                    // logon.
                    string str = string.Format("\"{0}\" /M=Startup", Path.Combine(path, VersionStrings.Viewer_EXENAME));

                    // Writing under HKLM needs administrative rights; if the key cannot be opened,
                    // OpenSubKey returns null and SetValue throws, giving -10.
                    RegistryKey _regKey
                        = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                    // The value name is PRODUCT_PRODUCT_NAME, so uninstall can only remove the
                    // entry while that constant is unchanged.
                    _regKey.SetValue(VersionStrings.PRODUCT_PRODUCT_NAME, str, RegistryValueKind.String);
                    _regKey.Close();
                    OutputLog(string.Format("_regKey.SetValue(\"{0}\") - Success", str));
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "スタートアップ情報を登録できませんでした。\r\n" + ex.Message));
                retCode = -10;
                goto END_PROC;
            }
            #endregion

            //アンインストール時にスタートアップ情報を削除する
            #region アンインストール時にスタートアップ情報を削除する
            try
            {
                if (m_UnregistStartup == true)
                {
                    RegistryKey _regKey
                        = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                    // Passing false makes a missing value a no-op instead of an exception, so
                    // uninstalling twice still succeeds.
                    _regKey.DeleteValue(VersionStrings.PRODUCT_PRODUCT_NAME, false);
                    _regKey.Close();
                    OutputLog("_regKey.DeleteValue(\"Print Expert\") - Success");
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "スタートアップ情報を削除できませんでした。\r\n" + ex.Message));
                retCode = -11;
                goto END_PROC;
            }
            #endregion

            //アンインストール時に (本ファイル以外の) インストールされたファイルを削除する
            #region アンインストール時に (本ファイル以外の) インストールされたファイルを削除する
            try
            {
                if (m_DelFile == true)
                {
                    string folder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    // Lists only the top-level files of the executable's folder; subfolders and
                    // their contents are left in place.
                    foreach (string fullpath in System.IO.Directory.GetFiles(folder, "*.*"))
                    {
                        try
                        {
                            // Case-insensitive comparison keeps this running helper and the driver
                            // setup program; every other file is deleted.
                            if ((string.Compare(System.IO.Path.GetFileName(fullpath), "PrInstallerSource.exe", true) != 0)
                                 && (string.Compare(System.IO.Path.GetFileName(fullpath), "PrPrinterDriverSetup.exe", true) != 0)
                                )
                            {
                                System.IO.File.Delete(fullpath);
                            }
                        }
                        catch (Exception bex)
                        {
                            // A single file that cannot be deleted, for example one in use, is
                            // logged and the loop continues, so -12 comes only from failing to
                            // list the folder.
                            OutputLog(string.Format("[{0}] {1}", bex.GetType().Name, "ファイルを削除できませんでした。\r\n" + bex.Message));
                        }
                    }
                    OutputLog("Delete installed file - Success");
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "インストールフォルダーを取得できませんでした。\r\n" + ex.Message));
                retCode = -12;
                goto END_PROC;
            }
            #endregion

        // Every failing step jumps here, so the finish line is logged in all outcomes except the
        // early return for missing switches.
        END_PROC:
            OutputLog("Finish PrInstallerSource.exe ***************************************");

            return retCode;
        }

        /// <summary>
        /// Recursive Delete fails on read-only entries, so attributes are cleared through the whole
        /// tree first; a missing folder is silently ignored.
        /// </summary>
        static void DeleteFolder(string _name)
        {
            if (System.IO.Directory.Exists(_name))
            {
                DirectoryInfo di = new DirectoryInfo(_name);
                RemoveReadonlyAttribute(di);
                di.Delete(true);
            }
        }

        // サブフォルダを含む ReadOnly を解除する
        public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {
            // （1）フォルダの属性
            if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // Assigning Normal clears every attribute, not just ReadOnly, such as Hidden or
                // System, on entries that were flagged read-only.
                dirInfo.Attributes = FileAttributes.Normal;
            }

            // （2）ファイルの属性
            foreach (FileInfo fileInfo in dirInfo.GetFiles())
            {
                if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fileInfo.Attributes = FileAttributes.Normal;
                }
            }

            // （3）再帰処理
            foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories())
            {
                // Depth-first recursion, so every nested file and folder is cleared before
                // DeleteFolder calls Delete(true) on the root.
                RemoveReadonlyAttribute(subDirInfo);
            }
        }

        /// <summary>
        /// Removes only *.emf files bottom-up, then deletes each folder that ends up empty. For
        /// example, with EMF\a\x.emf and EMF\a\note.txt, x.emf goes, folder a stays because
        /// note.txt remains, and EMF stays because it still contains a.
        /// </summary>
        static void DeleteEmfFileAndFolder(string _name)
        {
            if (System.IO.Directory.Exists(_name))
            {
                // サブフォルダについても処理する
                foreach (string subfolder in System.IO.Directory.GetDirectories(_name))
                {
                    // Subfolders are handled before this folder's own files, so an emptied child
                    // is already gone when this folder's emptiness is checked.
                    DeleteEmfFileAndFolder(subfolder);
                }

                // EMFを削除する
                foreach (string fullpath in System.IO.Directory.GetFiles(_name, "*.emf"))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(fullpath);
                        fi.Attributes = FileAttributes.Normal;
                        // Attributes are reset first so that a read-only EMF can be deleted; a
                        // failure is logged and the remaining files are still processed.
                        fi.Delete();
                    }
                    catch (Exception ex)
                    {
                        OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "EMF ファイルを削除できませんでした。\r\n" + ex.Message));
                    }
                }

                // フォルダも削除する
                try
                {
                    // Deletes the folder only when nothing at all is left in it, so non-EMF
                    // content keeps both the folder and its parents.
                    if (System.IO.Directory.GetFiles(_name).Length == 0 &&
                        System.IO.Directory.GetDirectories(_name).Length == 0)
                    {
                        DirectoryInfo di = new DirectoryInfo(_name);
                        di.Attributes = FileAttributes.Normal;
                        // The non-recursive Delete throws if something was added after the check,
                        // and that exception is caught below.
                        di.Delete(false);
                    }
                }
                catch (Exception ex)
                {
                    OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "フォルダーを削除できませんでした。\r\n" + ex.Message));
                }
            }
        }

        /// <summary>
        /// アプリケーションデータフォルダにアクセス権を付与する
        /// </summary>
        public static void AddUsersFullControlAccess(string _path)
        {
            // All errors are only logged, so a failure to change permissions never stops the
            // install block that calls this.
            try
            {
                // BUILTIN\Users（ユーザーフォルダに共通するローカルポリシー名）に
                // フルコントロールのアクセス権を追加する
                FileSystemAccessRule rule =
                    new FileSystemAccessRule("BUILTIN\\Users",
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);

                // Only the Access section is read and written back, so the owner and audit
                // settings of the folder are left unchanged.
                DirectorySecurity sec = new DirectorySecurity(_path, AccessControlSections.Access);
                // ContainerInherit | ObjectInherit with PropagationFlags.None makes the rule apply
                // to the folder, its subfolders and its files, so files created later, such as
                // AgentSetting.ini, are writable by all local users.
                sec.AddAccessRule(rule);
                DirectoryInfo di = new DirectoryInfo(_path);
                di.SetAccessControl(sec);
            }
            catch (Exception e)
            {
                OutputLog(string.Format("[{0}] アクセス権を変更できませんでした。\r\n {1}", e.GetType().Name, e.Message));
            }
        }

        #region イベントログ
        /// <summary>
        /// Returns true both when the source is created and when it already exists, and false only
        /// when an exception was caught.
        /// </summary>
        public static bool EventLog_CreateLogSource()
        {
            bool retValue = false;
            try
            {
                // If the source already exists, even if it belongs to another log, nothing is
                // created or changed.
                if (!EventLog.SourceExists(LOG_SOURCE_NAME))
                {
                    EventLog.CreateEventSource(LOG_SOURCE_NAME, LOG_LOGNAME);
                    OutputLog("EventLog.CreateEventSource() - Success");

                    // The log itself comes into existence when the first source is created for it,
                    // so it can be opened here right after CreateEventSource.
                    using (EventLog tmpEventLog = new EventLog(LOG_LOGNAME))
                    {
                        int minRt = tmpEventLog.MinimumRetentionDays;
                        // Sets the log to overwrite old entries when full, passing its current
                        // minimum retention days.
                        tmpEventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, minRt);
                    }
                    OutputLog("EventLog.ModifyOverflowPolicy() - Success");
                }
                else
                {
                    OutputLog("EventLog is exist");
                }
                retValue = true;
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "イベントログを作成できませんでした。\r\n" + ex.Message));
            }
            return retValue;
        }

        /// <summary>
        /// Returns true if the log or the source was removed. If the log was deleted and the source
        /// step then throws, the result is still true; it is false when neither existed.
        /// </summary>
        public static bool EventLog_DeleteLogSource()
        {
            bool retValue = false;
            try
            {
                if (EventLog.Exists(LOG_LOGNAME))
                {
                    EventLog.Delete(LOG_LOGNAME);
                    retValue = true;
                    OutputLog("EventLog.Delete() - Success");
                }

                // Checked after the log deletion, because deleting the log can already remove
                // sources registered to it.
                if (EventLog.SourceExists(LOG_SOURCE_NAME))
                {
                    EventLog.DeleteEventSource(LOG_SOURCE_NAME);
                    retValue = true;
                    OutputLog("EventLog.DeleteEventSource() - Success");
                }
            }
            catch (Exception ex)
            {
                OutputLog(string.Format("[{0}] {1}", ex.GetType().Name, "イベントログを削除できませんでした。\r\n" + ex.Message));
            }
            return retValue;
        }

        #endregion

        // ログ出力
        private static void OutputLog(string _strMsg)
        {
            // All exceptions are swallowed, so logging never changes control flow or return codes;
            // it is safe to call before the mode flags are set.
            try
            {
                string logFolderName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                logFolderName = System.IO.Path.Combine(logFolderName, "MelvoFen\\PrintExpert");
                // CreateDirectory does nothing if the folder exists; it also recreates the base
                // folder when uninstall has removed parts of it.
                System.IO.Directory.CreateDirectory(logFolderName);
                string logFileName = System.IO.Path.Combine(logFolderName, "Install.log");

                // Each line is a timestamp with milliseconds, a tab, then the message.
                string _str = string.Format("{0}\t{1}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"), _strMsg);
                using (System.IO.FileStream fs =
                        new System.IO.FileStream(
                        logFileName,
                        System.IO.FileMode.OpenOrCreate,
                        System.IO.FileAccess.Write,
                        System.IO.FileShare.Read))
                {
                    // OpenOrCreate plus seeking to the end appends to the existing file, while
                    // FileShare.Read lets other processes read the log during the write.
                    fs.Seek(0, System.IO.SeekOrigin.End);
                    // The log is written in Shift-JIS so that the Japanese messages are stored in
                    // that encoding.
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fs, Encoding.GetEncoding("shift-jis")))
                    {
                        writer.WriteLine(_str);
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Builds the shared data paths from the common application data folder; none of the getters
    /// create the folders.
    /// </summary>
    public class PrPath
    {
        private const int MAX_PATH = 260;
        private const int CSIDL_PROFILE = 0x0028;

        /// <summary>
        /// ベースフォルダー
        /// </summary>
        /// <returns>
        /// %PROGRAMDATA%\MelvoFen\PrintExpert
        /// Windows XP : Documents and Settings\All Users\Application Data\MelvoFen\PrintExpert
        /// Windows 7 : ProgramData\MelvoFen\PrintExpert
        /// </returns>
        public static string BaseFolder
        {
            get
            {
                // The result has no trailing separator, which Main relies on when it appends one
                // for its prefix check.
                string dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                dir = dir + @"\MelvoFen\PrintExpert";
                return dir;
            }
        }

        /// <summary>
        /// ユーザーフォルダー用の現在のユーザーアカウント名（読み取り専用）
        /// </summary>
        public static string UserAccountNameForPath
        {
            get
            {
                // Takes the last segment of the current user's profile path; for example,
                // "C:\Users\someone" gives "someone".
                char[] cBS = @"\".ToCharArray();
                StringBuilder _Builder = new StringBuilder(MAX_PATH);
                // The bool result of SHGetSpecialFolderPath is not checked, and false means the
                // folder is not created when missing.
                PrAPI.SHGetSpecialFolderPath(System.IntPtr.Zero, _Builder, CSIDL_PROFILE, false);
                string[] elem = _Builder.ToString().Split(cBS);
                return elem[elem.Length - 1];
            }
        }

        /// <summary>
        /// ユーザーフォルダー
        /// </summary>
        /// <returns>
        /// %PROGRAMDATA%\MelvoFen\PrintExpert\Users\{UserAccountNameForPath}
        /// Windows XP : Documents and Settings\All Users\Application Data\MelvoFen\PrintExpert\Users\{UserAccountNameForPath}
        /// Windows 7 : ProgramData\MelvoFen\PrintExpert\Users\{UserAccountNameForPath}
        /// </returns>
        public static string UserFolder
        {
            get
            {
                // The per-user folder sits under the Users folder that uninstall deletes as a
                // whole.
                return System.IO.Path.Combine(BaseFolder, @"Users\" + UserAccountNameForPath);
            }
        }

        /// <summary>
        /// 一時フォルダー
        /// </summary>
        /// <returns>
        /// %PROGRAMDATA%\MelvoFen\PrintExpert\Temporary
        /// Windows XP : Documents and Settings\All Users\Application Data\MelvoFen\PrintExpert\Temporary
        /// Windows 7 : ProgramData\MelvoFen\PrintExpert\Temporary
        /// </returns>
        public static string TemporaryFolder
        {
            get
            {
                // Produces the same path that Main builds inline for deleting the Temporary
                // folder.
                return System.IO.Path.Combine(BaseFolder, @"Temporary");
            }
        }
    }

    /// <summary>
    /// P/Invoke declarations; CharSet.Unicode selects the wide-character Win32 variants, so the
    /// managed strings are passed without ANSI conversion.
    /// </summary>
    public static class PrAPI
    {
        /// <summary>
        /// Returns the number of characters copied, excluding the terminator, and the result is
        /// truncated to nSize.
        /// </summary>
        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileString(
          string lpAppName,
          string lpKeyName,
          string lpDefault,
          StringBuilder lpReturnedString,
          uint nSize,
          string lpFileName);

        // Get private profile int
        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern uint GetPrivateProfileInt(
           string lpAppName,
           string lpKeyName,
           int nDefault,
           string lpFileName);
        // Set private profile string
        [DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern uint WritePrivateProfileString(
           string lpAppName,
           string lpKeyName,
           string lpString,
           string lpFileName);

        [DllImport("KERNEL32.DLL")]
        public static extern uint GetLastError();

        /// <summary>
        /// CSIDL-based lookup; the caller passes CSIDL_PROFILE and a buffer of MAX_PATH characters.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [System.Runtime.InteropServices.Out] StringBuilder lpszPath, int nFolder, bool fCreate);
    }

    // バージョン文字列
    public static class VersionStrings
    {
        private const int cMajorVerNumber = 1;
        private const string cMajorVerString = "1";

        private const int cReleaseNumber = 0;
        private const string cReleaseString = "0000";

        /// <summary>
        /// Number of days for the trial version.
        /// </summary>
        public const int DEMO_TRIAL_DAYS = 60;					// デモ版の日数

        public const string PRODUCT_LegalCopyright = "(c) 2015 Intercom, Inc./ (c) 2015 Northwind Systems, Inc. All rights reserved.";
        public const string PRODUCT_LegalCopyrightLong = "Copyright (c) 2015 Intercom, Inc. All rights reserved.\r\nCopyright (c) 2015 Northwind Systems, Inc. All rights reserved.";

        /// <summary>
        /// Used both as the taskkill image name and as the file launched by the Run entry, so both
        /// steps follow any change to it.
        /// </summary>
        public const string Viewer_EXENAME = "MPEViewer.exe";       // 新プレビューアー EXE 名

        public const string PRODUCT_SHORT_PRODUCT_NAME = "PrintExpert";
        /// <summary>
        /// Used as the name of the HKLM Run value; entries written under an older name are not
        /// removed by uninstall.
        /// </summary>
        public const string PRODUCT_PRODUCT_NAME = "Print Expert";
        /// <summary>
        /// Holds the same text as Program.LOG_SOURCE_NAME; the two constants are separate, so they
        /// must be kept equal by hand.
        /// </summary>
        public const string PRODUCT_EVENTLOG_SOURCE_NAME = "PrintExpertLog";
        public const string PRODUCT_EVENTLOG_LOG_NAME = "MNPExp";
        public const string PRODUCT_DRIVER_NAME = "Melvofen Print Expert";
        public const string PRODUCT_PRINTER_NAME = "用紙削減印刷（Print Expert）";

        public const string PRODUCT_SHORT_COMPANY_NAME = "MelvoFen";            // エスケープ文字なし・英数字のみ

        /// <summary>
        /// The string parts and the *_NUM integers below describe the same version and must change
        /// together.
        /// </summary>
        public const string PRODUCT_MAJOR_RELEASE = "1";
        public const string PRODUCT_MINOR_RELEASE = "0";
        public const string PRODUCT_MAINTENANCE_RELEASE = "2";
        public const string PRODUCT_BUILD = "0000";

        // VERSIONINFO 用の定義値
        public const int PRODUCT_MAJOR_RELEASE_NUM = 1;
        public const int PRODUCT_MINOR_RELEASE_NUM = 0;
        public const int PRODUCT_MAINTENANCE_RELEASE_NUM = 2;
        public const int PRODUCT_BUILD_NUM = 0;

        public const string PRODUCT_LONG_COMPANY_NAME = "Northwind Systems,Inc.";     //インストーラUACのタイトル用

        public const string INKSAVER_DRIVER_NAME = "Melvofen InkSaver";
        public const string INKSAVER_PRINTER_NAME = "らくちん削減印刷（InkSaver）";
    }
}
