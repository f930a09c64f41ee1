/*
 * Runs StatusMonitorPlugin through the Host and UiConsole helpers, with one test for each job. The
 * jobs are: fixing policy files and computers at Initialize, handling beeps, handling
 * invalid-license notices and finished deployments, passing events on to registered consoles,
 * registering and dropping consoles, and stopping at Uninitialize. Each test starts from
 * TestData.Fresh(), and the nested usings dispose the consoles before the host. Plug-in output is
 * captured with Log, which swaps out standard error for the duration of the action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DeploymentComm;
using ESECCrmi;
using OpCommon;
using Remote;
using Security.Tests;
using Xunit;

namespace OpStatusMonitor.Tests
{
    /// <summary>The jobs P1-P7 through StatusMonitorPlugin as OpHost joins it.</summary>
    public class PluginTests
    {
        [Fact]
        public void P1_InitializeRegistersProtocolsAndCorrectsPolicyFileAndItsComputers()
        {
            TestData.Fresh();
            string g = Data.Policy("Servers");
            string other = Data.Policy("Laptops");
            PolicySettings ps = new PolicySettings(g);
            ps.SelectNode("");
            // Gives the policy file a guid that no longer matches its name, which Initialize is
            // expected to restore.
            ps.SetNodeProperty("guid", Guid.NewGuid().ToString());
            ps.Save();
            // pc1 refers to the policy by its guid without dashes and upper-cased. pc2 belongs to
            // another policy and must be left alone.
            Computer written = Data.Computer("pc1", g.Replace("-", "").ToUpper());
            Computer elsewhere = Data.Computer("pc2", other);

            using (Host host = new Host())
            {
                // The plug-in registers these nine protocol names, in this order.
                Assert.Equal(new[] { "InsertAgentLogs", "AgentStatus", "BeeperEvent", "DeploymentEvent", "AddComputerEvent",
                    "UpdateComputerEvent", "DeleteComputerEvent", "InvalidLicense", "ComputerDeployedEvent" }, host.Protocols);
            }

            ps = new PolicySettings(g);
            Assert.True(ps.SelectNode(""));
            // After Uninitialize, the file's guid is back to g and pc1 holds the normal dashed
            // form.
            Assert.Equal(g, ps.GetNodeProperty("guid"));
            Assert.Equal(g, Data.Stored(written.ComputerGuid).PolicyGuid);
            Assert.Equal(other, Data.Stored(elsewhere.ComputerGuid).PolicyGuid);
        }

        [Fact]
        public void P2_BeepBringsComputerUpToDateAndASecondWithin20SecondsIsDropped()
        {
            TestData.Fresh();
            Data.SettingsFiles();
            string g = Data.Policy("Servers");
            Computer pc1 = Data.Computer("pc1", g);
            Data.Computer("pc2", g);

            using (Host host = new Host())
            using (UiConsole console = new UiConsole())
            {
                console.Start();
                // The good beep is handed to ProcessData, keeping pc1 up to date and not pending.
                host.Plugin.ProcessData("BeeperEvent", Data.GoodBeep(pc1));

                Assert.False(Data.Stored(pc1.ComputerGuid).PendingDeployment);
                string beep = new Beeping().GetBeep(pc1.ComputerGuid);
                // The stored beep is OLE date text, read back with SafeConvertToDouble and
                // expected to fall within the last minute.
                Assert.InRange(DateTime.FromOADate(Utils.SafeConvertToDouble(beep)), DateTime.Now.AddMinutes(-1), DateTime.Now);
                TransferAction told = console.Received.Find(a => a.protocolName == "BeeperEvent");
                Assert.Equal(pc1.ComputerGuid, ((BeeperData)told.data).ComputerGUID);
                Assert.DoesNotContain("UpdateComputerEvent", console.ReceivedNames);

                // Checksum 12345 would make pc1 pending if the beep were handled. Because it comes
                // right after the first beep it is dropped, so the flag, the stored beep time and
                // the console's single event all stay as they were.
                host.Plugin.ProcessData("BeeperEvent", Data.Beep(pc1, g, 12345));
                Assert.False(Data.Stored(pc1.ComputerGuid).PendingDeployment);
                Assert.Equal(beep, new Beeping().GetBeep(pc1.ComputerGuid));
                Assert.Single(console.ReceivedNames);
            }
        }

        [Fact]
        public void P3_InvalidLicenseMarksComputerAndTellsConsoles()
        {
            TestData.Fresh();
            Computer pc1 = Data.Computer("pc1", Data.Policy("Servers"));

            using (Host host = new Host())
            using (UiConsole console = new UiConsole())
            {
                console.Start();
                InvalidLicense notice = new InvalidLicense();
                notice.ComputerGuid = pc1.ComputerGuid;
                // The notice marks the computer with the text 1, writes one warning naming it, and
                // sends the changed computer to the console.
                host.Plugin.ProcessData("InvalidLicense", notice);

                Assert.Equal("1", Data.Stored(pc1.ComputerGuid).InvalidLicense);
                ESECCrmi.NotifyMsgs.ErrorMessage msg = Assert.Single(Data.Messages());
                Assert.Equal(ESECCrmi.NotifyMsgs.MessageType.Warning, msg.MessageType);
                Assert.Equal("pc1", msg.Parameters);
                TransferAction told = Assert.Single(console.Received);
                Assert.Equal("UpdateComputerEvent", told.protocolName);
                Assert.Equal("1", ((Computer)told.data).InvalidLicense);
            }
        }

        [Fact]
        public void P4_ComputerDeployedSavesComputerSetsBeepAndTellsConsoles()
        {
            TestData.Fresh();
            Computer pc1 = Data.Computer("pc1", Data.Policy("Servers"), pending: true);

            using (Host host = new Host())
            using (UiConsole console = new UiConsole())
            {
                console.Start();
                Computer deployed = Data.Stored(pc1.ComputerGuid);
                // The deployed computer is sent back with its pending flag cleared. The plug-in
                // saves it, records a beep time and raises UpdateComputerEvent.
                deployed.PendingDeployment = false;
                host.Plugin.ProcessData("ComputerDeployedEvent", deployed);

                Assert.False(Data.Stored(pc1.ComputerGuid).PendingDeployment);
                Assert.NotEqual("", new Beeping().GetBeep(pc1.ComputerGuid));
                Assert.Equal(new[] { "UpdateComputerEvent" }, console.ReceivedNames);
            }
        }

        [Fact]
        public void P5_EventsArePassedOnToEveryConsole()
        {
            TestData.Fresh();
            Computer pc1 = Data.Computer("pc1", Data.Policy("Servers"));
            string[] names = { "InsertAgentLogs", "AgentStatus", "DeploymentEvent", "AddComputerEvent", "UpdateComputerEvent", "DeleteComputerEvent" };
            // Each payload lines up with its name by position; the same pc1 object serves all
            // three computer events.
            object[] data = { new List<AgentLogsEntry>(), new List<AgentStatusEntry>(), new DeploymentStatusArgs(), pc1, pc1, pc1 };

            using (Host host = new Host())
            using (UiConsole first = new UiConsole())
            using (UiConsole second = new UiConsole())
            {
                first.Start();
                second.Start();
                for (int i = 0; i < names.Length; i++)
                    host.Plugin.ProcessData(names[i], data[i]);

                foreach (UiConsole console in new[] { first, second })
                {
                    // Both consoles receive all six events, in the order sent, with their data
                    // passed through.
                    Assert.Equal(names, console.ReceivedNames);
                    Assert.IsType<DeploymentStatusArgs>(console.Received[2].data);
                    Assert.Equal(pc1.ComputerGuid, ((Computer)console.Received[5].data).ComputerGuid);
                }
            }
        }

        [Fact]
        public void P6_ConsolesRegisterAndLeaveAndTheServiceIsTold()
        {
            TestData.Fresh();
            using (Host host = new Host())
            using (UiConsole console = new UiConsole())
            {
                int starts = host.SentCount("UIStart");
                console.Start();
                // Registering a console makes the plug-in send UIStart to the service. The check
                // requires at least one more UIStart than before Start, not an exact count.
                Assert.True(host.SentCount("UIStart") >= starts + 1);
                UiConsole.Call("UIInitialized", null);
                // UIInitialized makes the plug-in send UIStart again.
                Assert.True(host.SentCount("UIStart") >= starts + 2);
                host.Plugin.ProcessData("AgentStatus", new List<AgentStatusEntry>());
                Assert.Equal(new[] { "AgentStatus" }, console.ReceivedNames);

                // UIStop with the console's URL unregisters the console and is passed on to the
                // service. The next AgentStatus then does not reach it, so Received keeps a single
                // action.
                UiConsole.Call("UIStop", console.Url);
                Assert.True(host.SentCount("UIStop") >= 1);
                host.Plugin.ProcessData("AgentStatus", new List<AgentStatusEntry>());
                Assert.Single(console.Received);
            }
        }

        [Fact]
        public void P6_AConsoleThatCannotBeReachedIsDropped()
        {
            TestData.Fresh();
            using (Host host = new Host())
            using (UiConsole console = new UiConsole())
            {
                // An IPC URL on a port nobody has opened, so every call to it fails.
                string gone = "ipc://SMTestGone_" + Guid.NewGuid().ToString("N") + "/ui";
                UiConsole.Call("UIStart", gone);
                console.Start();

                // The first broadcast fails for the unreachable console and logs its removal. The
                // second broadcast no longer mentions it, while the live console receives both
                // events.
                string first = Log(() => host.Plugin.ProcessData("AgentStatus", new List<AgentStatusEntry>()));
                string second = Log(() => host.Plugin.ProcessData("AgentStatus", new List<AgentStatusEntry>()));

                Assert.Contains("Removing UI instance " + gone, first);
                Assert.DoesNotContain(gone, second);
                Assert.Equal(new[] { "AgentStatus", "AgentStatus" }, console.ReceivedNames);
            }
        }

        [Fact]
        public void P7_UnknownProtocolIsLoggedAndUninitializeStopsListening()
        {
            TestData.Fresh();
            Host host = new Host();
            // An unknown protocol name is logged as an error rather than thrown.
            string log = Log(() => host.Plugin.ProcessData("NoSuchEvent", null));
            Assert.Contains("Error: Unknown protocol name: NoSuchEvent", log);

            // Disposing the host runs Uninitialize, after which the plug-in's remoting object can
            // no longer be reached.
            host.Dispose();
            Assert.ThrowsAny<Exception>(() => UiConsole.Call("UIInitialized", null));
        }

        /// <summary>What the plug-in logs (GFILog writes to standard error) while the action runs.</summary>
        internal static string Log(System.Action action)
        {
            // Standard error is restored in finally, so an action that throws does not leave later
            // output redirected.
            TextWriter saved = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try { action(); }
            finally { Console.SetError(saved); }
            return log.ToString();
        }
    }
}
