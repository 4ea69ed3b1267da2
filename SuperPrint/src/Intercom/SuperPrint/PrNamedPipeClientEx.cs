/*
 * Sends text one way to a named pipe server on the local machine, logging each step through
 * PrOutEventLog. Callers construct it with the pipe name, call Connect with a timeout, then
 * WriteString. Dispose closes the pipe and logs a disconnect only if it was connected. Failures in
 * each step are rethrown as a plain Exception with a Japanese message.
 */
using System;
using System.IO.Pipes;
using System.Text;

namespace Intercom.SuperPrint
{
	/// <summary>
	/// メッセージの受け渡しなどを行うパイプ（名前付きパイプ）のクライアントを扱うクラス
	/// </summary>
	public class PrNamedPipeClientEx : IDisposable
	{
		NamedPipeClientStream	m_PipeClient;
		PrOutEventLog			m_outlog;
		string	m_strPipeName = "";
		public PrNamedPipeClientEx(string _strPipeName)
		{
			try
			{
				m_outlog = new PrOutEventLog();
				m_strPipeName = _strPipeName;
				m_PipeClient = new NamedPipeClientStream(".", _strPipeName, PipeDirection.Out);
			}
			catch(Exception e)
			{
				throw new Exception("パイプクライアントの初期化に失敗しました。\r\n" + e.Message, e);
			}
		}
		#region IDisposable メンバ

		public void Dispose()
		{
			bool	blnIsConnect = false;
			try
			{
				if(null != m_PipeClient)
				{
					// IsConnected is read before Close, because it reports false afterwards; the
					// saved value decides whether the disconnect is logged.
					blnIsConnect = m_PipeClient.IsConnected;
					m_PipeClient.Close();
					m_PipeClient.Dispose();
				}
			}
			catch
			{
			}
			finally
			{
				m_PipeClient = null;
			}
			if(true == blnIsConnect)
			{
				m_outlog.OutLog(string.Format("d パイプサーバーから切断しました。\r\nパイプ名：{0}", m_strPipeName));
			}
		}

		#endregion

		public void Connect(int _intTimeout)
		{
			try
			{
				m_PipeClient.Connect(_intTimeout);
			}
			catch(TimeoutException)
			{
				// A timeout gets its own message naming the pipe, without the inner exception.
				throw new Exception(string.Format("パイプサーバーへの接続がタイムアウトしました。\r\nパイプ名：{0}", m_strPipeName));
			}
			catch(Exception e)
			{
				throw new Exception("パイプサーバーへの接続に失敗しました。\r\n" + e.Message, e);
			}
			m_outlog.OutLog(string.Format("d パイプサーバーへ接続しました。\r\nパイプ名：{0}", m_strPipeName));
		}
		public void WriteString(string _strMsg)
		{
			try
			{
				// Disposing the writer also closes the pipe stream. That ends the stream for the
				// reader, so one connection carries a single string.
				using(System.IO.StreamWriter sw = new System.IO.StreamWriter(m_PipeClient, Encoding.Unicode))
				{
					sw.NewLine = "\r\n";
					sw.Write(_strMsg);
					sw.Flush();
				}
			}
			catch(Exception e)
			{
				throw new Exception("パイプサーバーへの文字列送信に失敗しました。\r\n" + e.Message, e);
			}
			m_outlog.OutLog(string.Format("d パイプサーバーへ文字列を送信しました。\r\nパイプ名：{0}", m_strPipeName));
		}
	}
}
