/*
 * Writes entries to the event log under the shared source name, registering the source first if
 * needed. The constructor reads DebugTraceFlag from AgentSetting.ini once, so each instance keeps
 * the value it saw when created, and the constructor throws when PrAgentSettings cannot load.
 * OutLog picks the entry type from a one-letter prefix followed by a space, and it swallows its
 * own errors.
 */
using System.Diagnostics;

namespace Intercom.SuperPrint
{
    /// <summary>
    /// アプリケーションログを出力するクラス
    /// </summary>
    public class PrOutEventLog
    {
        private bool m_isDebugOutFlag;

        /// <summary>
        /// イベントログに出力する
        /// </summary>
        public PrOutEventLog()
        {
            if (!EventLog.SourceExists(PrCommon.LOG_SOURCE_NAME))
            {
                // イベント元の登録
                PrCommon.EventLog_CreateLogSource();
            }

            // デバッグ出力の有無を設定ファイルから取得しておく
            this.m_isDebugOutFlag = new PrAgentSettings().DebugTraceFlag;
        }

        /// <summary>イベントログを出力する</summary>
        /// <param name="_msg">ログ出力文字列 先頭に属性を記載すると、属性別のログ出力を行う</param>
        /// <param name="_list">ログ出力文字列に出力したい値を指定する</param>
        public void OutLog(string _msg, params object[] _list)
        {
            try
            {
                // Error is the level used when the prefix is absent or its letter is not e, w, i
                // or d.
                EventLogEntryType lmode = EventLogEntryType.Error;

                string msg = "";

                try
                {
                    // A prefix is recognized only if the text is longer than two characters and
                    // its second character is a space: "w low paper" gives a warning reading "low
                    // paper".
                    if (_msg.Length > 2)
                    {
                        if (_msg[1] == ' ')
                        {
                            switch (_msg[0])
                            {
                                case 'e':
                                    lmode = EventLogEntryType.Error;
                                    break;

                                case 'w':
                                    lmode = EventLogEntryType.Warning;
                                    break;

                                case 'i':
                                    lmode = EventLogEntryType.Information;
                                    break;

                                case 'd':
                                    if (!this.m_isDebugOutFlag)
                                    {
                                        // Debug entries are dropped entirely when tracing is off;
                                        // when it is on, they are written as warnings.
                                        return;
                                    }
                                    lmode = EventLogEntryType.Warning;
                                    break;
                            }
                            msg += _msg.Substring(2);
                        }
                    }

                    if (_list != null)
                    {
                        msg = string.Format(msg, _list);
                    }
                }
                catch
                {
                    // On a format error or null text, an error note is appended, followed by the
                    // original text or a note that null was given.
                    msg += "ログ出力文字列のフォーマットにエラーがあります。\r\n";
                    if (_msg == null)
                    {
                        msg += "null が指定されました。";
                    }
                    else
                    {
                        msg += _msg;
                    }
                }

                EventLog logger = new EventLog();
                logger.Source = PrCommon.LOG_SOURCE_NAME;
                logger.WriteEntry(msg, lmode);
            }
            catch
            {
                // 何も出来ない
            }
        }
    }
}
