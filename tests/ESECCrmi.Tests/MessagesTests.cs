/*
 * Exercises the notify message queue, the pending-alert store and the agent log store. Each test
 * starts with TestData.Fresh, writes through one instance and reads through a new one, so content
 * assertions check what reached the data files rather than one object's memory. GetFirstMsg and
 * GetNextMsg signal the end with a message whose MessageId is null, never with a null object.
 * PendingAlerts calls return 1 on success, 0 for a duplicate user or event, -1 for an unknown user
 * or event, and -2 for a duplicate or unknown message. Two tests interleave instances to check
 * that one instance's write does not drop another's.
 */
using System.Threading;
using ESECCrmi.NotifyMsgs;
using OpCommon;
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class MessagesTests
    {
        [Fact]
        public void C8_NotifyMessagesAreQueuedReadAndDeleted()
        {
            TestData.Fresh();
            NotifyMsgs.NotifyMsgs msgs = new NotifyMsgs.NotifyMsgs();
            // An empty queue still returns a message object, which is why MessageId can be read
            // here without a null check.
            Assert.Null(msgs.GetFirstMsg().MessageId);
            ErrorMessage warning = new ErrorMessage("Agent", MessageType.Warning, "m1", "PC1;USB");
            msgs.AddNewMessage(warning);
            msgs.AddNewMessage(new ErrorMessage("Agent", MessageType.Error, "m2"));

            NotifyMsgs.NotifyMsgs read = new NotifyMsgs.NotifyMsgs();
            ErrorMessage first = read.GetFirstMsg();
            Assert.Equal("m1", first.MessageId);
            Assert.Equal(MessageType.Warning, first.MessageType);
            Assert.Equal("Agent", first.ModuleName);
            Assert.Equal("PC1;USB", first.Parameters);
            // The timestamps are compared to six decimal places, so only that much precision has
            // to survive the save and reload.
            Assert.Equal(warning.TimeStamp, first.TimeStamp, 6);
            Assert.Equal(MessageType.Error, read.GetNextMsg().MessageType);
            Assert.Null(read.GetNextMsg().MessageId);

            // GetFirstMsg puts the cursor back on m1 so that DeleteMessage removes m1; the fresh
            // instance on the next line shows that m2 is now first on disk.
            read.GetFirstMsg();
            read.DeleteMessage();
            Assert.Equal("m2", new NotifyMsgs.NotifyMsgs().GetFirstMsg().MessageId);
            read.DeleteAllMessages();
            Assert.Null(new NotifyMsgs.NotifyMsgs().GetFirstMsg().MessageId);
        }

        [Fact]
        public void C9_PendingAlertsKeepMessagesPerUserAndEvents()
        {
            TestData.Fresh();
            PendingAlerts alerts = new PendingAlerts();
            // With no users the first user node reads as an empty string, not null.
            Assert.Equal("", alerts.GetFirstUserNode());
            Assert.Equal(1, alerts.AddUser("alice"));
            Assert.Equal(1, alerts.AddMessage("alice", "m1"));
            Assert.Equal(1, alerts.AddEvent("e1"));
            Assert.Equal(1, alerts.GoToEventNode("e1"));
            Assert.Equal(1, alerts.SetEventProperty("computer", "PC1"));
            Assert.Equal(1, alerts.Save());

            PendingAlerts read = new PendingAlerts();
            Assert.Equal("alice", read.GetFirstUserNode());
            Assert.Equal(new[] { "m1" }, read.GetUserMessageIDs());
            Assert.Equal(1, read.GetFirstEventNode());
            Assert.Equal("PC1", read.GetEventProperty("computer"));
            Assert.Equal(1, read.RemoveMessage("alice", "m1"));
            // Once the last message of a user is removed, the list of ids comes back as null
            // rather than an empty array.
            Assert.Null(read.GetUserMessageIDs());
            Assert.Equal(1, read.RemoveEvent("e1"));
            Assert.Equal(1, read.RemoveUser("alice"));
            Assert.Equal(0, new PendingAlerts().UsersCount);
        }

        [Fact]
        public void PendingAlertsTellUnknownsAndDuplicatesApart()
        {
            TestData.Fresh();
            PendingAlerts alerts = new PendingAlerts();
            alerts.AddUser("alice");
            Assert.Equal(0, alerts.AddUser("alice"));
            Assert.Equal(-1, alerts.AddMessage("bob", "m1"));
            alerts.AddMessage("alice", "m1");
            Assert.Equal(-2, alerts.AddMessage("alice", "m1"));
            // Removing a message the user does not have also returns -2, while an unknown user
            // gives -1 whatever the message.
            Assert.Equal(-2, alerts.RemoveMessage("alice", "m9"));
            Assert.Equal(-1, alerts.RemoveMessage("bob", "m1"));
            Assert.Equal(-1, alerts.GoToUserNode("bob"));
            Assert.Equal(-1, alerts.RemoveUser("bob"));
            alerts.AddEvent("e1");
            Assert.Equal(0, alerts.AddEvent("e1"));
            Assert.Equal(-1, alerts.GoToEventNode("e9"));
            Assert.Equal(1, alerts.GoToEventNode("e1"));
            // A missing event property reads as null, unlike the empty strings that the other
            // lookups return.
            Assert.Null(alerts.GetEventProperty("missing"));
        }

        [Fact]
        public void NotifyWritesKeepMessagesAnotherInstanceSaved()
        {
            TestData.Fresh();
            // Both instances load before either writes, so stale has never seen m1. If stale's
            // save replaced the file with its own view, the file would hold only m2, other's
            // delete would remove that, and the queue would end up empty. The expected result, m2
            // alone, needs stale to keep m1 and other's delete to hit m1.
            NotifyMsgs.NotifyMsgs stale = new NotifyMsgs.NotifyMsgs();
            NotifyMsgs.NotifyMsgs other = new NotifyMsgs.NotifyMsgs();
            Thread.Sleep(20);
            other.AddNewMessage(new ErrorMessage("Agent", MessageType.Error, "m1"));
            Thread.Sleep(20);
            stale.AddNewMessage(new ErrorMessage("Agent", MessageType.Error, "m2"));
            other.DeleteFirstNMessages(1);

            NotifyMsgs.NotifyMsgs read = new NotifyMsgs.NotifyMsgs();
            Assert.Equal("m2", read.GetFirstMsg().MessageId);
            Assert.Null(read.GetNextMsg().MessageId);
        }

        [Fact]
        public void PendingAlertsLoadUnderTheLock()
        {
            TestData.Fresh();
            // The file is first cut down to an unclosed root so that late is built from unreadable
            // XML, then the good content is put back before other is built.
            string good = Lay.Read(Config.AlertsXml);
            Lay.File(Config.AlertsXml, "<ESECConfiguration>");
            PendingAlerts late = new PendingAlerts();
            Lay.File(Config.AlertsXml, good);
            PendingAlerts other = new PendingAlerts();
            // other saves alice first, then late saves bob under WaitOne. A final count of 2 holds
            // only if late re-reads the file inside the lock instead of saving from its broken
            // load.
            foreach (PendingAlerts alerts in new[] { other, late })
            {
                alerts.WaitOne();
                Assert.Equal(1, alerts.AddUser(alerts == late ? "bob" : "alice"));
                Assert.Equal(1, alerts.Save());
                alerts.ReleaseMutex();
            }
            Assert.Equal(2, new PendingAlerts().UsersCount);
        }

        [Fact]
        public void C10_AgentLogsAreKeptOnDisk()
        {
            TestData.Fresh();
            DatabaseLogs logs = new DatabaseLogs();
            Assert.Null(logs.GetFirstAgentLog());
            // On an empty log store RemoveAgentLog returns false, because GetFirstAgentLog has
            // found nothing to make current.
            Assert.False(logs.RemoveAgentLog());
            Assert.True(logs.AddAgentLog(new AgentLogsEntry()));
            Assert.True(logs.AddAgentLog(new AgentLogsEntry()));
            logs.Save();

            DatabaseLogs read = new DatabaseLogs();
            Assert.NotNull(read.GetFirstAgentLog());
            // This removes the entry made current by GetFirstAgentLog, so after Save exactly one
            // of the two entries is left.
            Assert.True(read.RemoveAgentLog());
            read.Save();

            DatabaseLogs after = new DatabaseLogs();
            Assert.NotNull(after.GetFirstAgentLog());
            Assert.Null(after.GetNextAgentLog());
        }

        [Fact]
        public void RemovingTheCurrentAgentLogSkipsNone()
        {
            TestData.Fresh();
            DatabaseLogs logs = new DatabaseLogs();
            AgentLogsEntry a = new AgentLogsEntry(), b = new AgentLogsEntry(), c = new AgentLogsEntry();
            logs.AddAgentLog(a);
            logs.AddAgentLog(b);
            logs.AddAgentLog(c);
            // The same objects come back (Assert.Same). Removing a leaves the cursor so that
            // GetNextAgentLog returns b, the entry that followed the removed one, then c, then
            // null.
            Assert.Same(a, logs.GetFirstAgentLog());
            Assert.True(logs.RemoveAgentLog());
            Assert.Same(b, logs.GetNextAgentLog());
            Assert.Same(c, logs.GetNextAgentLog());
            Assert.Null(logs.GetNextAgentLog());
        }
    }
}
