/*
 * Event data carrying the sender URI of an instant message, set only by the constructor.
 */
using System;

namespace LyncConsole
{
	public class NewInstantMessageEventArgs : EventArgs
	{
		public string SenderUri { get; private set; }
		NewInstantMessageEventArgs() { }
		public NewInstantMessageEventArgs(string senderUri)
		{
			SenderUri = senderUri;
		}
	}
}
