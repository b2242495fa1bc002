using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Lync.Model;
using Xunit;

namespace LyncConsole.Tests
{
    public class LyncServiceTests
    {
        /// <summary>A pipe of the test's own, for the stand-in client and for the SDK in this process.</summary>
        static string UsePipe()
        {
            string pipe = StandInClient.NewPipe();
            // This is set process-wide and before any LyncService is made, because GetClient reads
            // LYNC_PIPE only when it opens a new connection.
            Environment.SetEnvironmentVariable("LYNC_PIPE", pipe);
            return pipe;
        }

        /// <summary>A caller of every LyncService event, which notes each one it gets.</summary>
        static BlockingCollection<string> Subscribe(LyncService service)
        {
            BlockingCollection<string> events = new BlockingCollection<string>();
            service.NewConversation += () => events.Add("NewConversation");
            service.NewInstantMessage += (sender, e) => events.Add("NewInstantMessage " + e.SenderUri);
            service.NewCall += (sender, e) => events.Add("NewCall " + e.RemoteParticipant);
            service.NewMissedCall += (sender, e) => events.Add("NewMissedCall");
            service.ClientSignedOut += () => events.Add("ClientSignedOut");
            service.ClientSignedIn += () => events.Add("ClientSignedIn");
            return events;
        }

        /// <summary>Up to n events, each waited for up to five seconds; fewer when they stop coming.</summary>
        static string[] Take(BlockingCollection<string> events, int n)
        {
            string item;
            List<string> taken = new List<string>();
            while (taken.Count < n && events.TryTake(out item, 5000)) taken.Add(item);
            return taken.ToArray();
        }

        [Fact]
        public void RaisesEventsForTheClientsConversationsWhileSignedIn()
        {
            using (StandInClient client = new StandInClient(UsePipe()))
            {
                BlockingCollection<string> events = Subscribe(new LyncService());

                client.Send("im sip:ann@example.org");
                Assert.Equal(new[] { "NewConversation", "NewInstantMessage sip:ann@example.org", "NewInstantMessage sip:ann@example.org" }, Take(events, 3));
                client.Send("call sip:bob@example.org");
                client.Send("hangup sip:bob@example.org");
                // The call moves the AV modality from Disconnected to Notified, which
                // AVModalityStateChanged reports as NewCall with the initiator's uri. The hangup
                // moves it back, which gives NewMissedCall because it is subscribed.
                Assert.Equal(new[] { "NewConversation", "NewCall sip:bob@example.org", "NewMissedCall" }, Take(events, 3));

                client.Send("signout");
                client.Send("im sip:cy@example.org");
                client.Send("call sip:dee@example.org");
                client.Send("signin");
                // Only the two state events may come. Between them State is SignedOut, so
                // AVModalityStateChanged drops the call, and the test expects the im to raise
                // nothing either.
                Assert.Equal(new[] { "ClientSignedOut", "ClientSignedIn" }, Take(events, 2));
            }
        }

        [Fact]
        public void HooksConversationsOpenAtItsStart()
        {
            using (StandInClient client = new StandInClient(UsePipe()))
            {
                LyncClient lync = LyncClient.GetClient(false);
                client.Send("im sip:ann@example.org");
                // Waits for both participants of the first conversation, then a little more, so
                // that all of its events come before the service exists.
                for (int i = 0; i < 500 && lync.ConversationManager.Conversations.Sum(c => c.Participants.Count) < 2; i++) Thread.Sleep(10);
                Thread.Sleep(100);

                BlockingCollection<string> events = Subscribe(new LyncService());
                client.Send("im sip:ann@example.org");
                // The conversation already exists, so this im raises only a received message. One
                // NewInstantMessage shows that the service hooked a conversation it did not see
                // open.
                Assert.Equal(new[] { "NewInstantMessage sip:ann@example.org" }, Take(events, 1));
            }
        }

        [Fact]
        public void FollowsTheClientsProcess()
        {
            string pipe = UsePipe();
            BlockingCollection<string> events = Subscribe(new LyncService());
            for (int start = 0; start < 2; start++)
            {
                using (StandInClient client = new StandInClient(pipe))
                {
                    // More than the watch's interval, for it to see the client start.
                    Thread.Sleep(2000);
                    client.Send("im sip:ann@example.org");
                    // Contains, not Equal, because the first im after each start also brings
                    // NewConversation and a second message event. When the pipe's reader reaches
                    // the end, it clears the shared connection, so the second start gets a new
                    // LyncClient.
                    Assert.Contains("NewInstantMessage sip:ann@example.org", Take(events, 3));
                }
            }
        }
    }
}
