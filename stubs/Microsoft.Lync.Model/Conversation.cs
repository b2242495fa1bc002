// Stand-in for the Lync client SDK (Microsoft.Lync.Model.Conversation): conversations, their
// participants and modalities, with only the members that LyncConsole calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes { InstantMessage, AudioVideo }

    /// <summary>
    /// Only two states here; the SDK's ModalityState also has others, such as Connecting and
    /// Connected.
    /// </summary>
    public enum ModalityState { Disconnected, Notified }

    public enum ConversationProperty { Initiator }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        internal ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
        public ModalityState OldState { get; private set; }
        public ModalityState NewState { get; private set; }
    }

    /// <summary>
    /// This carries no message text, unlike the SDK's MessageSentEventArgs, which has Text and
    /// Contents.
    /// </summary>
    public class MessageSentEventArgs : EventArgs { }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        internal ParticipantCollectionChangedEventArgs(Participant participant) { Participant = participant; }
        public Participant Participant { get; private set; }
    }

    public class Modality
    {
        internal Modality(Conversation conversation, Participant participant)
        {
            Conversation = conversation;
            Participant = participant;
        }
        public Conversation Conversation { get; private set; }
        public Participant Participant { get; private set; }
        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;

        ModalityState state;
        internal void ChangeState(ModalityState newState)
        {
            ModalityState oldState = state;
            state = newState;
            ModalityStateChanged?.Invoke(this, new ModalityStateChangedEventArgs(oldState, newState));
        }
    }

    public class InstantMessageModality : Modality
    {
        internal InstantMessageModality(Conversation conversation, Participant participant) : base(conversation, participant) { }
        public event EventHandler<MessageSentEventArgs> InstantMessageReceived;
        internal void Receive() { InstantMessageReceived?.Invoke(this, new MessageSentEventArgs()); }
    }

    public class Participant
    {
        internal Participant(Conversation conversation, Contact contact, bool isSelf)
        {
            Contact = contact;
            IsSelf = isSelf;
            Modalities = new Dictionary<ModalityTypes, Modality> { { ModalityTypes.InstantMessage, new InstantMessageModality(conversation, this) } };
        }
        public Contact Contact { get; private set; }
        public bool IsSelf { get; private set; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
    }

    public class Conversation
    {
        internal Conversation(Contact initiator)
        {
            Properties = new Dictionary<ConversationProperty, object> { { ConversationProperty.Initiator, initiator } };
            Modalities = new Dictionary<ModalityTypes, Modality>
            {
                { ModalityTypes.InstantMessage, new InstantMessageModality(this, null) },
                { ModalityTypes.AudioVideo, new Modality(this, null) }
            };
        }
        public IDictionary<ConversationProperty, object> Properties { get; private set; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
        public IList<Participant> Participants { get; } = new List<Participant>();
        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;
        internal void Add(Participant participant)
        {
            Participants.Add(participant);
            ParticipantAdded?.Invoke(this, new ParticipantCollectionChangedEventArgs(participant));
        }
    }
}
