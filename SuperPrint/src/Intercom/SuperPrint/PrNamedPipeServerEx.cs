/*
 * Hosts an inbound, message-mode named pipe server and hands each client's text, split into lines,
 * to a caller's callback on a separate thread. The constructor grants everyone (the World SID)
 * read/write access but denies permission changes, and retries creating the pipe up to three
 * times. StartRecieveMessage starts a thread that repeats three steps: wait for a client, read
 * everything it sends, then disconnect. The loop continues until the callback returns false.
 * Errors in a round are logged and the loop waits again. ClearResource releases the pipe when the
 * loop ends or in the finalizer.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;

namespace Intercom.SuperPrint
{
	/// <summary>
	/// メッセージの受け渡しなどを行うパイプ（名前付きパイプ）のサーバーを扱うクラス
	/// </summary>
	public class PrNamedPipeServerEx
	{
		/// <summary>
		/// Returning false stops the receive loop and releases the pipe server.
		/// </summary>
		public delegate bool ReceiaveMessageCallback(string[] _strArgs);
		NamedPipeServerStream	m_PipeServer;
		PrOutEventLog			m_outlog;
		string	m_strPipeName = "";


		public PrNamedPipeServerEx(string _strPipeName)
		{
			int	i = 0;
			try
			{
				m_outlog = new PrOutEventLog();
				m_strPipeName = _strPipeName;
				// パイプサーバーを作成する。
				PipeSecurity	PpSec = new PipeSecurity();
				SecurityIdentifier identity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
				PipeAccessRule	RuleAllow = new PipeAccessRule(identity, PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.Delete | PipeAccessRights.ReadPermissions | PipeAccessRights.Synchronize, AccessControlType.Allow);
				PipeAccessRule	RuleDeny = new PipeAccessRule(identity, PipeAccessRights.ChangePermissions, AccessControlType.Deny);
				PpSec.AddAccessRule(RuleAllow);
				PpSec.AddAccessRule(RuleDeny);
				// i is declared outside the loop so its final value shows the result. If attempts
				// 0 and 1 fail and attempt 2 succeeds, break leaves i at 2. Three failures leave i
				// at 3, which raises the timeout exception below.
				for(; i < 3; ++i)
				{
					try
					{
						// Allows up to 10 instances of this pipe name with 1024-byte buffers; this
						// object creates one.
						m_PipeServer = new NamedPipeServerStream(_strPipeName, PipeDirection.In, 10, PipeTransmissionMode.Message, PipeOptions.None, 1024, 1024, PpSec);
						break;
					}
					catch(Exception e)
					{
						m_outlog.OutLog(string.Format("d {0} 回目のパイプサーバー作成失敗による待機。\r\nパイプ名：{1}\r\n{2}", i + 1, m_strPipeName, e.Message));
						System.Threading.Thread.Sleep(500);
					}
				}
			}
			catch(Exception e)
			{
				throw new Exception("パイプサーバーの初期化に失敗しました。\r\n" + e.Message, e);
			}

			// パイプ作成タイムアウト
			if(i >= 3)
			{
				throw new Exception("パイプサーバー作成がタイムアウトしました。\r\nパイプ名 : " + _strPipeName);
			}

			m_outlog.OutLog(string.Format("d パイプサーバーを作成しました。\r\nパイプ名：{0}", m_strPipeName));
		}
		~PrNamedPipeServerEx()
		{
			ClearResource();
		}
		public void StartRecieveMessage(ReceiaveMessageCallback _callBack)
		{
			if(null == m_PipeServer)
			{
				throw new Exception("パイプサーバーが未作成です。");
			}
			if(null == _callBack)
			{
				throw new Exception("メッセージ受信のためのコールバック関数を指定してください。");
			}
			try
			{
				Thread	clsThread;
				// The thread is not marked as background, so it keeps the process alive until the
				// callback returns false.
				clsThread = new Thread(new ParameterizedThreadStart(RecieveMessageProc));
				clsThread.Start(_callBack);
			}
			catch(Exception e)
			{
				throw new Exception("メッセージ受信スレッドの作成に失敗しました。\r\n" + e.Message, e);
			}
		}
		void RecieveMessageProc(object _objCallBack)
		{
			if(null != _objCallBack)
			{
				ReceiaveMessageCallback	callBack = (ReceiaveMessageCallback)_objCallBack;
				while(true)
				{
					try
					{
						WaitForConnection();
						string[]	arrstrMsg = ReadStrings();
						if(false == callBack(arrstrMsg))
						{
							break;
						}
					}
					catch(Exception e)
					{
						m_outlog.OutLog(string.Format("e パイプクライアントからのメッセージ受信に失敗しました。\r\nパイプ名：{0}\r\n{1}", m_strPipeName, e.Message));
					}
				}
			}
			ClearResource();
		}
		void WaitForConnection()
		{
			m_outlog.OutLog(string.Format("d パイプクライアントからの接続を待機します。\r\nパイプ名：{0}", m_strPipeName));
			try
			{
				m_PipeServer.WaitForConnection();
			}
			catch(Exception e)
			{
				throw new Exception("パイプクライアントからの接続待機に失敗しました。\r\n" + e.Message, e);
			}
			m_outlog.OutLog(string.Format("d パイプクライアントからの接続を受けました。\r\nパイプ名：{0}", m_strPipeName));
		}
		string[] ReadStrings()
		{
			try
			{
				StreamReader	sr = new StreamReader(m_PipeServer, Encoding.Unicode);
				// ReadToEnd returns once the client closes its end. NUL characters are removed and
				// the text is split on CRLF, dropping empty entries. For example, "A\r\n\r\nB"
				// becomes ["A","B"].
				string[]	arrResult = sr.ReadToEnd().Replace("\x00", "").Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
				m_outlog.OutLog(string.Format("d パイプクライアントから文字列を受信しました。\r\nパイプ名：{0}", m_strPipeName));
				return	arrResult;
			}
			catch(Exception e)
			{
				throw new Exception("パイプクライアントから送信された文字列の読み込みに失敗しました。\r\n" + e.Message, e);
			}
			finally
			{
				try
				{
					// Disconnecting in finally, after a success or a failure, lets the same server
					// instance accept the next client.
					if(m_PipeServer != null) m_PipeServer.Disconnect();
					m_outlog.OutLog(string.Format("d パイプクライアントを切断しました。\r\nパイプ名：{0}", m_strPipeName));
				}
				catch
				{
				}
			}

		}
		/// <summary>
		/// May run from both the receive thread and the finalizer. Setting the field to null makes
		/// a second call do nothing.
		/// </summary>
		void ClearResource()
		{
			try
			{
				if(null != m_PipeServer)
				{
					try
					{
						m_PipeServer.Close();
						m_PipeServer.Dispose();
						m_outlog.OutLog(string.Format("d サーバーを破棄しました。\r\nパイプ名：{0}", m_strPipeName));
					}
					catch
					{
					}
				}
			}
			finally
			{
				m_PipeServer = null;
			}
		}

	}
}
