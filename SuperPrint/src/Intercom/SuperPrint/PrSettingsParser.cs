/*
 * Maps each settings type, setting name and user account to an XML file under the base folder from
 * PrPath, and saves, loads, lists and deletes those files with XmlSerializer in Shift-JIS. Every
 * single-file operation resolves its path through GetSettingFilePath, which cleans the name and
 * asks GetSettingFolderPath and GetSetFolder for the folder, so the four supported types decide
 * both folder and file name. Overloads that omit the user fill in UserAccountNameForPath, and Save
 * and Load accept no name only for the two types whose file names are fixed. Save calls share one
 * lock and delete any old file with retries before writing a new one, while the bulk loaders read
 * a whole folder and return null on the errors they catch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Threading;

namespace Intercom.SuperPrint
{
  public class PrSettingsParser
  {
    #region フォルダーのパス
    /// <summary>
    /// 基準のフォルダー
    /// </summary>
    public static string BaseFolder
    {
      // Every folder property in this region only forwards to the PrPath member of the same name,
      // so the folder layout is decided there rather than here.
      get { return PrPath.BaseFolder; }
    }

    /// <summary>
    /// パスに使用するユーザーアカウント名
    /// </summary>
    public static string UserAccountNameForPath
    {
      // Default user for the overloads of Save, Load, Delete and UserLoad that take no user, and
      // the value GetSettingFolderPath compares with "Template" to choose the temporary-folder
      // branch.
      get { return PrPath.UserAccountNameForPath; }
    }

    /// <summary>
    /// ユーザーフォルダー
    /// </summary>
    public static string UserFolder
    {
      get { return PrPath.UserFolder; }
    }

    /// <summary>
    /// ヘッダー・フッターフォルダー（共通）
    /// </summary>
    public static string HeaderFooterFolder_common
    {
      get { return PrPath.HeaderFooterFolder_common; }
    }

    /// <summary>
    /// ヘッダー・フッターフォルダー（ユーザー）
    /// </summary>
    public static string HeaderFooterFolder_user
    {
      get { return PrPath.HeaderFooterFolder_user; }
    }

    /// <summary>
    /// ヘッダー・フッターフォルダー（テンプレート）
    /// </summary>
    public static string HeaderFooterFolder_template
    {
      get { return PrPath.HeaderFooterFolder_template; }
    }

    /// <summary>
    /// 透かしフォルダー（共通）
    /// </summary>
    public static string WatermarkFolder_common
    {
      get { return PrPath.WatermarkFolder_common; }
    }

    /// <summary>
    /// 透かしフォルダー（ユーザー）
    /// </summary>
    public static string WatermarkFolder_user
    {
      get { return PrPath.WatermarkFolder_user; }
    }

    /// <summary>
    /// 透かしフォルダー（テンプレート）
    /// </summary>
    public static string WatermarkFolder_template
    {
      get { return PrPath.WatermarkFolder_template; }
    }

    /// <summary>
    /// スタンプフォルダー（共通）
    /// </summary>
    public static string SealFolder_common
    {
      get { return PrPath.SealFolder_common; }
    }

    /// <summary>
    /// スタンプフォルダー（ユーザー）
    /// </summary>
    public static string SealFolder_user
    {
      get { return PrPath.SealFolder_user; }
    }

    /// <summary>
    /// スタンプフォルダー（テンプレート）
    /// </summary>
    public static string SealFolder_template
    {
      get { return PrPath.SealFolder_template; }
    }

    /// <summary>
    /// コスト設定のパス
    /// </summary>
    public static string CostSettingPath
    {
      get { return PrPath.CostSettingPath; }
    }

    /// <summary>
    /// テンポラリフォルダー
    /// </summary>
    public static string TemporaryFolder
    {
      get { return PrPath.TemporaryFolder; }
    }

    /// <summary>
    /// 透かし画像のエクスポートフォルダー（共通）
    /// </summary>
    public static string ExportWatermarkImageFolder_common
    {
      get { return PrPath.ExportWatermarkImageFolder_common; }
    }
    #endregion

    #region 設定の読込、書込
    /// <summary>
    /// 既定の名前で設定を保存する
    /// </summary>
    /// <param name="_inf">保存する設定</param>
    public static void Save(object _inf)
    {
      // Only PrUserSettings and PrSuperPrintViewer can be saved without a name, because
      // GetSettingFilePath gives them fixed file names. The match is on the exact runtime type, so
      // a subclass of either is refused as well.
      Type t = _inf.GetType();
      if (t == typeof(PrUserSettings))
      {
        Save(_inf, null);
      }
      else if (t == typeof(PrSuperPrintViewer))
      {
        Save(_inf, null);
      }
      else
      {
        throw (new Exception("［" + t.ToString() + "］を保存するためには、ユーザーや名前の設定が必要です。"));
      }
    }

    /// <summary>
    /// 名前をつけて設定を保存する
    /// ユーザーは現在のユーザーを使用します。
    /// </summary>
    /// <param name="_inf">保存する設定のオブジェクト</param>
    /// <param name="_name">設定を保存する名前</param>
    /// <exception cref="Exception">XMLシリアライズ時のエラー</exception>
    public static void Save(object _inf, string _name)
    {
      // Saves under the current account's folder, as given by UserAccountNameForPath.
      Save(_inf, _name, UserAccountNameForPath);
    }

    /// <summary>
    /// 名前をつけて設定を保存する
    /// </summary>
    /// <param name="_inf">保存する設定のオブジェクト</param>
    /// <param name="_name">設定を保存する名前</param>
    /// <param name="_user">ユーザー</param>
    /// <exception cref="Exception">XMLシリアライズ時のエラー</exception>
    public static void Save(object _inf, string _name, string _user)
    {
      // Locking the type object makes concurrent Save calls in this process run one at a time, so
      // two writers cannot interleave the delete-then-create sequence on the same file.
      lock (typeof(PrSettingsParser))
      {
        // Builds a log line of the type, name and user, with a null argument shown as the text
        // null.
        string printLog = "d called Save(";
        printLog += _inf.GetType().ToString() + ",";

        if (_name == null)
        {
          printLog += "null,";
        }
        else
        {
          printLog += _name.ToString() + ",";
        }

        if (_user == null)
        {
          printLog += "null,";
        }
        else
        {
          printLog += _user.ToString() + ")";
        }

        PrCommon.EventLog_OutputLogMessage(printLog);

        Type t = _inf.GetType();
        // Resolving the path first means an unsupported type throws from GetSetFolder before
        // anything on disk is touched.
        string inf = GetSettingFilePath(t, _name, _user);

        // del is disposed when this block ends, after the new file has been written.
        using (PrDeleteFile del = new PrDeleteFile())
        {
          // 既存ファイルが存在していないかチェックして削除。
          try
          {
            // The old file is removed first because the new one is opened with
            // FileMode.OpenOrCreate, which does not truncate: shorter XML written over a longer
            // existing file would leave that file's tail bytes after the new document.
            if (File.Exists(inf))
            {
              // タイムアウト値(100 * 100msec = 10sec)。
              int count = 100;
              // Each failed delete is logged and retried after 100 ms; count goes 100, 99 and so
              // on, and on the 100th failure it reaches 0 and the error is rethrown, giving at
              // most 100 attempts with 99 waits, just under 10 seconds.
              while (true)
              {
                try
                {
                  del.Delete(inf);
                  break;
                }
                catch (Exception e)
                {
                  PrCommon.EventLog_OutputLogMessage("d 設定ファイルの削除を待機しています。(" + count.ToString() + ")");
                  if (0 >= --count)
                  {
                    throw e;
                  }
                  System.Threading.Thread.Sleep(100);
                }
              }
            }
          }
          catch (Exception e)
          {
            // Any failure of the existence check or of the retried delete surfaces as one
            // Exception whose message carries the path and the original message; the inner
            // exception is not attached.
            throw (new Exception("既存の設定ファイルが削除できません。" + "\r\n" + inf + "\r\n" + e.Message));
          }
          // Declared outside the try so the finally block can close whichever of them was opened.
          FileStream stream = null;
          TextWriter sw = null;

          try
          {
            // 保存先フォルダーが無ければ作成する。
            string dir = Path.GetDirectoryName(inf);
            try
            {
              // The folder is created on demand, for example <base>\Users\<user> on the first save
              // for an account.
              if (!Directory.Exists(dir))
              {
                Directory.CreateDirectory(dir);
              }
            }
            catch (Exception e)
            {
              throw (new Exception("設定ファイルを保存するフォルダーが作成できません。" + "\r\n" + e.Message));
            }
            try
            {
              // After the delete above no file exists, so OpenOrCreate normally creates a fresh
              // one here.
              stream = new FileStream(inf, FileMode.OpenOrCreate, FileAccess.ReadWrite);

              // 設定値の出力。
              XmlSerializer xsl = new XmlSerializer(t);
              // Shift-JIS must match the encoding Load, UserLoad and the AllUserLoad methods read
              // with; changing one side alone garbles non-ASCII text in files already saved.
              sw = new StreamWriter(stream, Encoding.GetEncoding("shift-jis"));
              xsl.Serialize(sw, _inf);
            }
            catch (Exception e)
            {
              throw (new Exception("設定ファイルが保存できません。" + "\r\n" + e.Message));
            }
          }
          finally
          {
            // Closing the writer first flushes its buffered XML into the stream before the stream
            // itself is closed.
            if (sw != null)
            {
              sw.Close();
              sw.Dispose();
            }

            if (stream != null)
            {
              stream.Close();
              stream.Dispose();
            }
          }
        }
      }
    }

    /// <summary>
    /// 最後に使用した設定値を保存する（名前変更不可）
    /// </summary>
    public static void LastSettingSave(object _inf)
    {
      // GetLastFileName returns an empty name for every type, so this saves under an empty name
      // for the current user; for the two fixed-name types that still resolves to their usual
      // file.
      string fileName = GetLastFileName(_inf.GetType());
      Save(_inf, fileName, UserAccountNameForPath);
    }

    /// <summary>
    /// 設定名、ユーザー指定な無いし使用する時のオーバーロード
    /// </summary>
    /// <param name="_type">オブジェクト型名</param>
    public static object Load(Type _type)
    {
      // Mirrors Save(object): only the two fixed-name types may be loaded without a name.
      if (_type == typeof(PrUserSettings))
      {
        return Load(_type, null);
      }
      else if (_type == typeof(PrSuperPrintViewer))
      {
        return Load(_type, null);
      }
      throw (new Exception("［" + _type.ToString() + "］を取得するためには、ユーザーや名前の設定が必要です。"));
    }
    /// <summary>
    /// ユーザー名がプロパティから取得できるときに使用するオーバーロード
    /// </summary>
    /// <param name="_type">オブジェクト型名</param>
    /// <param name="_name">設定名</param>
    public static object Load(Type _type, string _name)
    {
      // Reads from the current account's folder.
      return Load(_type, _name, UserAccountNameForPath);
    }

    /// <summary>
    /// 本体：設定ファイルの取得
    /// </summary>
    /// <param name="_type">取得するオブジェクト型名</param>
    /// <param name="_name">設定名</param>
    /// <param name="_user">ユーザー名</param>
    /// <returns>型パラメーターに該当する設定クラス。</returns>
    /// <exception cref="Exception">読み込み時のエラー</exception>
    public static object Load(Type _type, string _name, string _user)
    {
      string printLog = "d called Load(";

      if (_type == null)
      {
        printLog += "null,";
      }
      else
      {
        printLog += _type.ToString() + ",";
      }

      if (_name == null)
      {
        printLog += "null,";
      }
      else
      {
        printLog += _name.ToString() + ",";
      }

      if (_user == null)
      {
        printLog += "null,";
      }
      else
      {
        printLog += _user.ToString() + ")";
      }

      PrCommon.EventLog_OutputLogMessage(printLog);

      string inf = "";		// 設定情報ファイル名
      FileStream stream = null;
      XmlSerializer xsl = null;
      TextReader sr = null;

      try
      {
        // FileMode.Open makes a missing file or folder fail with FileNotFoundException or
        // DirectoryNotFoundException, which the first two catches rethrow with the same type so
        // callers can still tell a missing setting from an unreadable one.
        inf = GetSettingFilePath(_type, _name, _user);
        new Object();
        // 設定の読み込み
        stream = new FileStream(inf, FileMode.Open, FileAccess.Read);

        xsl = new XmlSerializer(_type);
        sr = new StreamReader(stream, Encoding.GetEncoding("shift-jis"));

        // The result is an object of _type that the caller must cast; the finally block still
        // closes the reader and stream after the value is computed.
        return xsl.Deserialize(sr);
      }
      catch (FileNotFoundException e)
      {
        throw (new FileNotFoundException("存在しないファイルの読み込みが指定されました。" + "\r\n" + _type.ToString() + "\r\n" + e.Message));
      }
      catch (DirectoryNotFoundException e)
      {
        throw (new DirectoryNotFoundException("存在しないフォルダーに対してファイルの読み込みが指定されました。" + "\r\n" + _type.ToString() + "\r\n" + e.Message));
      }
      catch (Exception e)
      {
        // Any other failure, including XML that does not match _type, becomes a plain Exception
        // with the type name in its message.
        throw (new Exception("設定ファイルが読み込めません。" + "\r\n" + _type.ToString() + "\r\n" + e.Message));
      }
      finally
      {
        if (sr != null)
        {
          sr.Close();
          sr.Dispose();
        }
        if (stream != null)
        {
          stream.Close();
          stream.Dispose();
        }
      }
    }

    /// <summary>
    /// 最後に使用した設定の名前を取得
    /// </summary>
    /// <param name="_type">設定の型</param>
    /// <returns>設定名</returns>
    public static string GetLastFileName(Type _type)
    {
      string fileName = "";
      if (_type == typeof(PrPrinterSettings))
      {
        fileName = "";
      }
      else if (_type == typeof(PrUserSettings))
      {
        fileName = "";
      }
      else if (_type == typeof(PrSuperPrintViewer))
      {
        fileName = "";
      }
      else if (_type == typeof(PrUserPrinterSettings))
      {
        fileName = "";
      }
      return fileName;
    }

    /// <summary>
    /// ユーザーフォルダーの設定ファイルをすべて読み込む
    /// </summary>
    /// <param name="_type">取得するオブジェクト型名</param>
    /// <returns>読み込んだ設定の配列。読み込めない時はnull。</returns>
    public static object[] UserLoad(Type _type)
    {
      FileStream stream = null;
      XmlSerializer xsl = null;
      TextReader sr = null;
      // A null name with the current user gives the folder the single-file methods use for that
      // user, for example <base>\Users\<user> for PrUserSettings, or the base folder itself for
      // PrPrinterSettings.
      string folder = GetSettingFolderPath(_type, null, UserAccountNameForPath);

      try
      {
        // Every file in the folder is deserialized as _type whatever its extension; result[i]
        // lines up with files[i], and an empty folder yields an empty array rather than null.
        string[] files = Directory.GetFiles(folder);
        object[] result = new object[files.Length];
        for (int i = 0; i < files.Length; i++)
        {
          stream = new FileStream(files[i], FileMode.Open, FileAccess.Read);
          xsl = new XmlSerializer(_type);
          sr = new StreamReader(stream, Encoding.GetEncoding("shift-jis"));
          // If any one file fails to open or parse, the general catch logs it and the whole call
          // returns null, dropping the entries already read.
          result[i] = xsl.Deserialize(sr);
          stream.Close();
        }
        return result;
      }
      catch (FileNotFoundException)
      {
        return null;
      }
      catch (DirectoryNotFoundException)
      {
        // フォルダーが無い時は作成しておく
        Directory.CreateDirectory(SealFolder_user);
        Directory.CreateDirectory(WatermarkFolder_user);
        Directory.CreateDirectory(HeaderFooterFolder_user);
        // The three folders created are the per-user ones from PrPath whatever _type was, and the
        // null result still tells the caller nothing was loaded.
        return null;
      }
      catch (Exception e)
      {
        PrCommon.EventLog_OutputLogMessage("設定ファイルが読み込めません。" + "\r\n" + _type.ToString() + "\r\n" + e.Message);
        return null;
      }
      finally
      {
        if (sr != null)
        {
          sr.Close();
        }
        if (stream != null)
        {
          stream.Close();
        }
      }
    }

    /// <summary>
    /// 共通フォルダーの設定ファイルをすべて読み込む
    /// </summary>
    /// <param name="_type">取得するオブジェクト型名</param>
    /// <returns>読み込んだ設定の配列。読み込めない時はnull。</returns>
    public static object[] AllUserLoad(Type _type)
    {
      FileStream stream = null;
      XmlSerializer xsl = null;
      TextReader sr = null;
      // A null user makes GetSetFolder append nothing after Users\, so for the per-user types this
      // reads <base>\Users\ and for PrPrinterSettings the base folder.
      string folder = GetSettingFolderPath(_type, null, null);

      try
      {
        // Same contract as UserLoad: one array slot per file, an empty array for an empty folder,
        // and null if any file fails.
        string[] files = Directory.GetFiles(folder);
        object[] result = new object[files.Length];
        for (int i = 0; i < files.Length; i++)
        {
          stream = new FileStream(files[i], FileMode.Open, FileAccess.Read);
          xsl = new XmlSerializer(_type);
          sr = new StreamReader(stream, Encoding.GetEncoding("shift-jis"));
          result[i] = xsl.Deserialize(sr);
          stream.Close();
        }
        return result;
      }
      catch (FileNotFoundException)
      {
        return null;
      }
      catch (DirectoryNotFoundException)
      {
        // フォルダーが無い時は作成しておく
        Directory.CreateDirectory(SealFolder_common);
        Directory.CreateDirectory(WatermarkFolder_common);
        Directory.CreateDirectory(HeaderFooterFolder_common);
        // On a missing folder the common folders are created rather than the user ones.
        return null;
      }
      catch (Exception e)
      {
        PrCommon.EventLog_OutputLogMessage("設定ファイルが読み込めません。" + "\r\n" + _type.ToString() + "\r\n" + e.Message);
        return null;
      }
      finally
      {
        if (sr != null)
        {
          sr.Close();
        }
        if (stream != null)
        {
          stream.Close();
        }
      }
    }

    /// <summary>
    /// 共通フォルダーの*.settingsファイルをすべて読み込む
    /// </summary>
    /// <param name="_type">取得するオブジェクト型名</param>
    /// <returns>読み込んだ設定の配列。*.settings以外のファイルの位置はnull。読み込めない時はnull。</returns>
    public static object[] AllUserLoad_WarterMark(Type _type)
    {
      FileStream stream = null;
      XmlSerializer xsl = null;
      TextReader sr = null;
      string folder = GetSettingFolderPath(_type, null, null);

      try
      {
        string[] files = Directory.GetFiles(folder);
        object[] result = new object[files.Length];
        for (int i = 0; i < files.Length; i++)
        {
          stream = new FileStream(files[i], FileMode.Open, FileAccess.Read);
          // The test is a substring match on the full path, so x.settings.bak also qualifies,
          // while other files leave null in their slot: files a.settings and b.png give [object,
          // null].
          if (-1 != stream.Name.IndexOf(".settings"))
          {
            xsl = new XmlSerializer(_type);
            sr = new StreamReader(stream, Encoding.GetEncoding("shift-jis"));
            result[i] = xsl.Deserialize(sr);
          }
          // Closing the stream inside the loop also covers skipped files, which never got a
          // reader.
          stream.Close();
        }
        return result;
      }
      catch (FileNotFoundException)
      {
        return null;
      }
      catch (DirectoryNotFoundException)
      {
        // フォルダーが無い時は作成しておく
        Directory.CreateDirectory(SealFolder_common);
        Directory.CreateDirectory(WatermarkFolder_common);
        Directory.CreateDirectory(HeaderFooterFolder_common);
        return null;
      }
      catch (Exception e)
      {
        PrCommon.EventLog_OutputLogMessage("設定ファイルが読み込めません。" + "\r\n" + _type.ToString() + "\r\n" + e.Message);
        return null;
      }
      finally
      {
        if (sr != null)
        {
          sr.Close();
        }
        if (stream != null)
        {
          stream.Close();
        }
      }
    }
    #endregion

    #region 設定の削除

    /// <summary>
    /// 名前を指定して、設定ファイルを削除
    /// </summary>
    /// <param name="_type">設定の型</param>
    /// <param name="_name">設定名</param>
    public static void Delete(Type _type, string _name)
    {
      // The true or false result of the three-argument overload is dropped here.
      Delete(_type, _name, UserAccountNameForPath);
    }

    /// <summary>
    /// 名前を指定して、設定ファイルを削除
    /// </summary>
    /// <param name="_type">設定の型</param>
    /// <param name="_name">設定名</param>
    /// <param name="_user">ユーザー</param>
    /// <returns>
    /// true  : ファイル存在し、削除成功
    /// false : ファイルが存在しない
    /// </returns>
    public static bool Delete(Type _type, string _name, string _user)
    {
      // 設定ファイルのパス取得
      string inf = GetSettingFilePath(_type, _name, _user);

      // A missing file is not an error and just returns false; exceptions from File.Delete itself,
      // such as a locked file, reach the caller.
      if (File.Exists(inf))
      {
        File.Delete(inf);
        return true;
      }
      return false;
    }
    #endregion

    #region 設定ファイルのフルパス取得

    /// <summary>
    /// 設定情報保存ファイルのパスを取得
    /// </summary>
    /// <param name="_type">設定の型</param>
    /// <param name="_orgName">指定する設定情報名</param>
    /// <param name="_user">ユーザー名</param>
    /// <returns>設定情報保存ファイルのパス</returns>
    public static string GetSettingFilePath(Type _type, string _orgName, string _user)
    {
      // 操作履歴で追加名称が自由になったので、使用できない文字を置換する処理
      string _name = "";
      // A null name becomes empty, and any other name passes through
      // PrCommon.ReplaceProhibitionChar before it is used in a path.
      if(_orgName != null)
      {
        _name = PrCommon.ReplaceProhibitionChar(_orgName);
      }

      string setFolder = GetSettingFolderPath(_type, _name, _user);

      string fileName = "";
      if (_type == typeof(PrPrinterSettings))
      {
        fileName = setFolder + @"\" + _name + @".settings";
      }
      else if (_type == typeof(PrUserSettings))
      {
        fileName = setFolder + @"\UserSetting.settings";
      }
      else if (_type == typeof(PrSuperPrintViewer))
      {
        fileName = setFolder + @"\SuperPrintViewer.settings";
      }
      else if (_type == typeof(PrUserPrinterSettings))
      {
        fileName = setFolder + @"\" + _name + @".settings";
      }
      return fileName;
    }
    #endregion

    /// <summary>
    /// 設定情報の保存フォルダーのパスを取得
    /// </summary>
    /// <param name="_type">PrPrinterSettingsなど</param>
    /// <param name="_name">設定名</param>
    /// <param name="_user">ユーザー名</param>
    /// <returns>保存フォルダーのパス</returns>
    public static string GetSettingFolderPath(Type _type, string _name, string _user)
    {
      string setFolder = "";
      try
      {
        // The temporary-folder branch is taken only when an account other than Template asks for
        // Template's settings; the Template account itself and every other request go through
        // GetSetFolder.
        if ("Template" != UserAccountNameForPath && "Template" == _user)
        {
          // ユーザーフォルダー配下のテンポラリフォルダーから、設定ファイルを探す場合
          setFolder = GetTempFolder(_type, _user);
        }
        else
        {
          // 通常の場合
          setFolder = GetSetFolder(_type, _name, _user);
        }
      }
      catch (Exception e)
      {
        // Rethrowing as a new Exception keeps only the message, so callers see a plain Exception
        // whatever the original type was.
        throw (new Exception(e.Message));
      }
      return setFolder;
    }

    /// <summary>
    /// テンポラリフォルダーから設定情報の保存フォルダーのパスを取得
    /// </summary>
    /// <param name="_type">PrSuperPrintViewerなど</param>
    /// <param name="_user">ユーザー名</param>
    /// <returns>保存フォルダーのパス</returns>
    public static string GetTempFolder(Type _type, string _user)
    {
      throw (new Exception("テンポラリフォルダーの取得処理に規定外の設定情報クラスが指定されました。" + "\r\n" + _type.ToString()));
    }

    /// <summary>
    /// 設定情報の保存フォルダーのパスを取得
    /// </summary>
    /// <param name="_type">設定の型</param>
    /// <returns>保存フォルダーのパス</returns>
    public static string GetSetFolder(Type _type, string _name, string _user)
    {
      string setFolder = "";

      // 基準のフォルダーを取得。
      string basefolder = BaseFolder;

      // PrPrinterSettings sits directly in the base folder with no per-user part, while the other
      // three supported types sit under Users\<user>.
      if (_type == typeof(PrPrinterSettings))
      {
        setFolder = basefolder;
      }
      else if (_type == typeof(PrUserSettings))
      {
        setFolder = basefolder + @"\Users\" + _user;
      }
      else if (_type == typeof(PrSuperPrintViewer))
      {
        setFolder = basefolder + @"\Users\" + _user;
      }
      else if (_type == typeof(PrUserPrinterSettings))
      {
        setFolder = basefolder + @"\Users\" + _user;
      }
      else
      {
        throw (new Exception("設定情報保存用フォルダーの取得処理に規定外の設定情報クラスが指定されました。" + "\r\n" + _type.ToString()));
      }

      return setFolder;
    }

    public static List<string> EnumUsers()
    {
      List<string> result = new List<string>();
      string[] dirs = Directory.GetDirectories(BaseFolder + "\\Users");
      foreach (string i in dirs)
      {
        if (File.Exists(Path.Combine(i, "UserSetting.settings")))
        {
          result.Add(i.Substring(i.LastIndexOf('\\') + 1));
        }
      }
      return result;
    }
  }
}
