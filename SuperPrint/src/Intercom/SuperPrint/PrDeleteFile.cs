/*
 * Defers file deletion. Delete renames an existing file to the first free name of the form
 * path.DLnn, which frees the original path at once, and Dispose later deletes the renamed files.
 * Wrap an instance in a using block so the renamed files are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// 削除を待機するファイルのタスク管理をするクラス
    /// </summary>
    public class PrDeleteFile : IDisposable
    {
        private List<string> m_deletedPath;
        private List<string> m_renamedPath;

        /// <summary>コンストラクタ</summary>
        public PrDeleteFile()
        {
            this.m_deletedPath = new List<string>();
            this.m_renamedPath = new List<string>();
        }

        #region メソッド

        /// <summary>削除する対象を追加する</summary>
        /// <param name="_path">削除対象パス</param>
        public void Delete(string _path)
        {
            // A path that does not exist is ignored without error.
            if (File.Exists(_path))
            {
                string newName = "";
                int count = 0;

                while (true)
                {
                    // "a.emf" is tried as "a.emf.DL00", then "a.emf.DL01" and so on.
                    newName = (_path + ".DL" + count.ToString("D2"));
                    if (!File.Exists(newName))
                    {
                        break;
                    }

                    // This check comes after the existence test, so the names DL00 to DL11 are
                    // tried and a twelfth taken name throws.
                    if (count > 10)
                    {
                        throw new Exception("［DEBUG］削除待機ファイルが削除できない状態が続いています。");
                    }

                    count++;
                }

                // If the move throws, for example on a locked file, nothing is recorded for this
                // path.
                File.Move(_path, newName);

                m_deletedPath.Add(_path);
                m_renamedPath.Add(newName);
            }
        }

        #region Dispose

        /// <summary>オブジェクトが解放されるときに行う処理</summary>
        public void Dispose()
        {
            if (this.m_renamedPath != null)
            {
                for (int i = 0; i < this.m_renamedPath.Count; i++)
                {
                    string deleteTarget = this.m_renamedPath[i];
                    try
                    {
                        // Failures are logged as warnings and the loop continues; the lists are
                        // not cleared afterward.
                        File.Delete(deleteTarget);
                    }
                    catch (System.Exception ex)
                    {
                        PrCommon.EventLog_OutputLogMessage("w 削除待機ファイルの削除に失敗しましたが、処理を継続します。\r\nファイル名：" + deleteTarget + "\r\n" + ex.Message);
                    }
                }
            }
        }

        #endregion

        #endregion

    }
}
