/*
 * Event arguments that carry one text message, set when constructed.
 */
using System;
namespace Intercom.SuperPrint
{
	public class PrPrintControlEventArgs : EventArgs
	{
		public string Message = "";
		public PrPrintControlEventArgs(string _msg)
		{
			// A null argument leaves Message null instead of empty.
			Message = _msg;
		}
	}
}
