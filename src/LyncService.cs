/*
 * Connects to a running Lync client and re-raises its sign-in, conversation, modality and message
 * events as simpler events for subscribers. The constructor attaches at once through
 * OnLyncClientStart with a null process, which also hooks conversations that are already open, and
 * then calls WatchLyncClientProcess. Each added conversation gets IM and AV modality handlers plus
 * a participant handler. Each non-self participant's IM modality gets a message handler. Handlers
 * read the shared lyncClient field and publish only while it reports SignedIn.
 */
using System;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;

namespace LyncConsole
{
	public partial class LyncService
	{
		/// <summary>
		/// Null until GetClient succeeds, and set back to null by OnLyncClientStop.
		/// </summary>
		LyncClient lyncClient;
		public event Action NewConversation;
		void OnNewConversation()
		{
			NewConversation();
		}
		public event EventHandler<NewInstantMessageEventArgs> NewInstantMessage; 
		void OnNewInstantMessage(string senderUri)
		{
			NewInstantMessage(this, new NewInstantMessageEventArgs(senderUri));
		}
		public event EventHandler<NewIncomingCallEventArgs> NewCall;
		void OnNewCall(string remoteParticipant)
		{
			NewCall(this, new NewIncomingCallEventArgs(remoteParticipant));
		}
		public event EventHandler<ModalityStateChangedEventArgs> NewMissedCall;
		void OnIncomingCallMissed(ModalityStateChangedEventArgs args)
		{
			NewMissedCall(this, args);
		}

		public LyncService()
		{
			// Attaching before watching means a client that is already running is picked up
			// without waiting for a start notification.
			OnLyncClientStart(null);
			WatchLyncClientProcess();
		}
		void OnLyncClientStop(WMI.Win32.Process proc)
		{
			lyncClient = null;
		}
		
		void OnLyncClientStart(WMI.Win32.Process proc)
		{
			try
			{
				// If this throws, the method returns with no handlers attached and lyncClient
				// keeps its previous value.
				lyncClient = LyncClient.GetClient(false);
			}
			catch
			{
				return;
			}
			lyncClient.ConversationManager.ConversationAdded += new EventHandler<ConversationManagerEventArgs>(OnConversationAdded);
			lyncClient.StateChanged += new EventHandler<ClientStateChangedEventArgs>(OnStateChanged);

			// The constructor passes null, so conversations that already exist are hooked on that
			// path; a call that passes a process skips them.
			if (proc == null) // select all conversations
			{
				foreach (Conversation conv in lyncClient.ConversationManager.Conversations)
				{
					conv.Modalities[ModalityTypes.InstantMessage].ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(IMModalityStateChanged);
					conv.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(AVModalityStateChanged);

					foreach (Participant participant in conv.Participants)
					{
						// Skipping self means messages sent by the local user raise no
						// NewInstantMessage.
						if (!participant.IsSelf)
						{
							InstantMessageModality imModality = (InstantMessageModality)participant.Modalities[ModalityTypes.InstantMessage];
							imModality.InstantMessageReceived += new EventHandler<MessageSentEventArgs>(OnInstantMessageReceived);
						}
					}
				}
			}
		}
		public event Action ClientSignedOut;
		public event Action ClientSignedIn;
		void OnStateChanged(object sender, ClientStateChangedEventArgs e)
		{
			// State is read from lyncClient, not from the event args; states other than these two
			// raise nothing.
			if (lyncClient.State == ClientState.SignedOut)
			{
				ClientSignedOut();
			}
			else if (lyncClient.State == ClientState.SignedIn)
			{
				ClientSignedIn();
			}
		}


		void OnConversationAdded(object sender, ConversationManagerEventArgs e)
		{

			// Conversations added while not signed in get no handlers and raise no
			// NewConversation.
			if (lyncClient.State == ClientState.SignedIn)
			{
				e.Conversation.ParticipantAdded += new EventHandler<ParticipantCollectionChangedEventArgs>(OnParticipantAdded);
				// Process existing modalities.   
				e.Conversation.Modalities[ModalityTypes.InstantMessage].ModalityStateChanged
						+= new EventHandler<ModalityStateChangedEventArgs>(IMModalityStateChanged);
				e.Conversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged
						+= new EventHandler<ModalityStateChangedEventArgs>(AVModalityStateChanged);
				//Publish event to subscribers
				OnNewConversation();

			}
		}


		void IMModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
		{
			// A Disconnected to Notified transition marks an incoming IM invitation; the reported
			// URI is the conversation initiator's.
			if (lyncClient.State == ClientState.SignedIn && e.OldState == ModalityState.Disconnected && e.NewState == ModalityState.Notified)
			{
				// An incoming IM conversation.
				OnNewInstantMessage(((Contact)((InstantMessageModality)sender).Conversation.Properties[ConversationProperty.Initiator]).Uri);
			}
		}

		void OnParticipantAdded(object sender, ParticipantCollectionChangedEventArgs e)
		{
			if (lyncClient.State == ClientState.SignedIn)
			{
				Participant participant = e.Participant;
				// Self is excluded for the same reason as in OnLyncClientStart.
				if (participant.IsSelf)
				{
					return;
				}
				InstantMessageModality modality = (InstantMessageModality)e.Participant.Modalities[ModalityTypes.InstantMessage];
				modality.InstantMessageReceived += new EventHandler<MessageSentEventArgs>(OnInstantMessageReceived);
			}
		}


		void OnInstantMessageReceived(object sender, MessageSentEventArgs e)
		{
			if (lyncClient.State == ClientState.SignedIn)
			{
				// The sender is the remote participant's IM modality, so this URI is the message
				// author's.
				OnNewInstantMessage(((InstantMessageModality)sender).Participant.Contact.Uri);
			}
		}
	}
}
