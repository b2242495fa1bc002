// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the client, its conversation manager
// and contacts, with only the members that LyncConsole calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model
{
    public enum ClientState { SignedOut, SignedIn }

    public class ClientStateChangedEventArgs : EventArgs { }

    public class Contact
    {
        internal Contact(string uri) { Uri = uri; }
        public string Uri { get; private set; }
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation.Conversation conversation) { Conversation = conversation; }
        public Conversation.Conversation Conversation { get; private set; }
    }

    public class ConversationManager
    {
        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public IList<Conversation.Conversation> Conversations { get; } = new List<Conversation.Conversation>();
    }

    public class LyncClient
    {
        /// <summary>Throws, as no Lync client runs on this machine.</summary>
        public static LyncClient GetClient(bool sideBySide)
        {
            throw new InvalidOperationException("No Lync client is running.");
        }

        public ClientState State { get; private set; }
        public ConversationManager ConversationManager { get; } = new ConversationManager();
        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
    }
}
