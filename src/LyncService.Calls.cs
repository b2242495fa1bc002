using System;
using System.Management;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace LyncConsole
{
	public partial class LyncService
	{
		void AVModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
		{
			if (lyncClient.State != ClientState.SignedIn)
			{
				return;
			}
			if (e.OldState == ModalityState.Disconnected && e.NewState == ModalityState.Notified)
			{
				// An incoming call.
				OnNewCall(((Contact)((Modality)sender).Conversation.Properties[ConversationProperty.Initiator]).Uri);
			}
			else if (e.OldState == ModalityState.Notified && e.NewState == ModalityState.Disconnected && NewMissedCall != null)
			{
				// A call that rang and was not taken; raised only when someone subscribed to it.
				OnIncomingCallMissed(e);
			}
		}

		/// <summary>
		/// Watches WMI for the client's process, lync.exe, to start and to stop.
		/// </summary>
		void WatchLyncClientProcess()
		{
			WatchLyncClientProcess("__InstanceCreationEvent", OnLyncClientStart);
			WatchLyncClientProcess("__InstanceDeletionEvent", OnLyncClientStop);
		}

		void WatchLyncClientProcess(string eventClassName, Action<WMI.Win32.Process> handler)
		{
			ManagementEventWatcher watcher = new ManagementEventWatcher(new WqlEventQuery(eventClassName, new TimeSpan(0, 0, 1), "TargetInstance ISA 'Win32_Process' AND TargetInstance.Name = 'lync.exe'"));
			watcher.EventArrived += delegate(object sender, EventArrivedEventArgs e)
			{
				handler(new WMI.Win32.Process((ManagementBaseObject)e.NewEvent["TargetInstance"]));
			};
			watcher.Start();
		}
	}
}
