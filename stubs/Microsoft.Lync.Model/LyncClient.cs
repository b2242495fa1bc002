// Stand-in for the Lync client SDK (Microsoft.Lync.Model): the client, its conversation manager
// and contacts, with only the members that LyncConsole calls. The client's events come from the
// stand-in client process, stubs/lync.exe, a line each through the named pipe $LYNC_PIPE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.Lync.Model
{
    /// <summary>
    /// Only two states here; the SDK's ClientState also has others, such as SigningIn and
    /// SigningOut.
    /// </summary>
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
        internal void Add(Conversation.Conversation conversation)
        {
            Conversations.Add(conversation);
            ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(conversation));
        }
    }

    public class LyncClient
    {
        static readonly object gate = new object();
        static LyncClient connected;

        /// <summary>
        /// The client connected to the running stand-in client; when none is, a new one on the
        /// pipe. Throws when there is no pipe, as no client runs.
        /// </summary>
        public static LyncClient GetClient(bool sideBySide)
        {
            lock (gate)
            {
                // sideBySide is ignored here, while the SDK uses it to pick a side-by-side client.
                string pipe = Environment.GetEnvironmentVariable("LYNC_PIPE") ?? "/tmp/lync.pipe";
                if (connected == null)
                {
                    if (!File.Exists(pipe))
                    {
                        // The SDK throws ClientNotFoundException when no client runs; this stub
                        // throws InvalidOperationException instead.
                        throw new InvalidOperationException("No Lync client is running: " + pipe + " is missing.");
                    }
                    LyncClient client = connected = new LyncClient();
                    new Thread(() => client.Read(pipe)) { IsBackground = true }.Start();
                }
                return connected;
            }
        }

        /// <summary>
        /// This starts as SignedIn whatever the client's state, until a signout line comes; the SDK
        /// reports the client's actual state.
        /// </summary>
        public ClientState State { get; private set; } = ClientState.SignedIn;
        public ConversationManager ConversationManager { get; } = new ConversationManager();
        public event EventHandler<ClientStateChangedEventArgs> StateChanged;

        readonly Dictionary<string, Conversation.Conversation> conversations = new Dictionary<string, Conversation.Conversation>();

        void Read(string pipe)
        {
            try
            {
                using (StreamReader lines = new StreamReader(pipe))
                {
                    for (string line = lines.ReadLine(); line != null; line = lines.ReadLine())
                    {
                        Raise(line);
                    }
                }
            }
            finally
            {
                // The stand-in client stopped: this client raises nothing more.
                lock (gate)
                {
                    connected = null;
                }
            }
        }

        void Raise(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Conversation.Conversation conversation;
            if (words.Length == 1 && (words[0] == "signout" || words[0] == "signin"))
            {
                State = words[0] == "signin" ? ClientState.SignedIn : ClientState.SignedOut;
                StateChanged?.Invoke(this, new ClientStateChangedEventArgs());
            }
            else if (words.Length == 2 && words[0] == "im")
            {
                conversation = Open(words[1], true);
                ((Conversation.InstantMessageModality)conversation.Participants[1].Modalities[Conversation.ModalityTypes.InstantMessage]).Receive();
            }
            else if (words.Length == 2 && words[0] == "call")
            {
                Open(words[1], false).Modalities[Conversation.ModalityTypes.AudioVideo].ChangeState(Conversation.ModalityState.Notified);
            }
            else if (words.Length == 2 && words[0] == "hangup" && conversations.TryGetValue(words[1], out conversation))
            {
                conversation.Modalities[Conversation.ModalityTypes.AudioVideo].ChangeState(Conversation.ModalityState.Disconnected);
            }
            else
            {
                Console.Error.WriteLine("Lync client stand-in: unknown line: " + line);
            }
        }

        /// <summary>The conversation with the contact; a new one is added with its participants.</summary>
        Conversation.Conversation Open(string uri, bool instantMessage)
        {
            Conversation.Conversation conversation;
            if (!conversations.TryGetValue(uri, out conversation))
            {
                Contact contact = new Contact(uri);
                conversation = conversations[uri] = new Conversation.Conversation(contact);
                ConversationManager.Add(conversation);
                conversation.Add(new Conversation.Participant(conversation, new Contact("self"), true));
                conversation.Add(new Conversation.Participant(conversation, contact, false));
                if (instantMessage)
                {
                    conversation.Modalities[Conversation.ModalityTypes.InstantMessage].ChangeState(Conversation.ModalityState.Notified);
                }
            }
            return conversation;
        }
    }
}
