/*
 * Event data carrying the remote participant text of an incoming call, set once by the
 * constructor.
 */
using System;

namespace LyncConsole
{
	#region Event Arguments Classes

	public class NewIncomingCallEventArgs : EventArgs
	{
		public string RemoteParticipant { get; private set; }
		NewIncomingCallEventArgs() { }
		public NewIncomingCallEventArgs(string remoteParticipant)
		{
			RemoteParticipant = remoteParticipant;
		}
	}
	#endregion
}
