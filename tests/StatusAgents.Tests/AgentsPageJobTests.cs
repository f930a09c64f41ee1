/*
 * Drives the agents page hosted by ConsoleHost over fresh data. It covers the computer list with
 * its policy, up-to-date state, status and schedule columns; refreshes from plug-in beeps and
 * RefreshAll requests; deploy and schedule commands sent to the policies page; and collecting
 * debug logs. UI work goes through Ui.Do, Ui.Get and Ui.Post. List contents are awaited with
 * WaitForRows or Ui.WaitFor, because rows fill in after the page opens. Requests the page makes
 * are checked on host.Framework.Requests. The tests belong to the Console collection, so xUnit
 * does not run them in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ESECCrmi;
using Security.Tests;
using StatusAgents;
using StatusComm.StatusMonitorComm;
using Xunit;

namespace StatusAgents.Tests
{
    /// <summary>A1-A4: the agents page as stubs/Console hosts it, on fresh data.</summary>
    [Collection("Console")]
    public class AgentsPageJobTests
    {
        [Fact]
        public void A1_ListShowsEachComputerWithPolicyUpToDateStatusAndSchedule()
        {
            TestData.Fresh();
            string policy = Data.AddPolicy("Sales", "admin", "secret");
            string pc1 = Data.AddComputer("pc1", policy, false);
            // pc2 is pending an Install, which shows as Pending agent deployment in the up-to-date
            // column and N/A for status and schedule.
            Data.AddComputer("pc2", policy, true, (int)ESECCrmi.DeploymentHistory.DeploymentType.Install);
            // A beep stamped with the current time makes pc1 Online, while its schedule stays N/A.
            Data.Beep(pc1, DateTime.Now);

            using (ConsoleHost host = new ConsoleHost())
            {
                Assert.Equal(2, host.WaitForRows(2));
                // The no-items label is hidden once rows exist and the panel has been placed in a
                // parent.
                Assert.True(Ui.Get(() => host.Panel.Parent != null && !Ui.Field<Label>(host.Panel, "lblNoItems").Visible));
                string[] first = host.Row(0), second = host.Row(1);
                Assert.Equal(new[] { "pc1", "Sales", "Yes" }, first.Take(3));
                Assert.StartsWith("Online Last message at ", first[3]);
                Assert.Equal("N/A", first[4]);
                Assert.Equal(new[] { "pc2", "Sales", "Pending agent deployment", "N/A", "N/A" }, second);
                Assert.Equal(new[] { "Computer", "Policy", "Up-to-date", "Status", "Schedule" },
                    Ui.Get(() => host.List.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray()));
            }
        }

        [Fact]
        public void A2_BeepFromThePluginTurnsTheAgentOnline()
        {
            TestData.Fresh();
            string pc1 = Data.AddComputer("pc1", Data.AddPolicy("Sales", "", ""), false);
            new ConsoleHost().Dispose(); // a closed page no longer takes the plug-in's events

            using (ConsoleHost host = new ConsoleHost())
            {
                host.WaitForRows(1);
                Assert.Equal("Offline", host.Row(0)[3]);
                // The page's console has registered with the plug-in under an IPC URL.
                Assert.StartsWith("ipc://", Plugin.ConsoleUrl);

                Data.Beep(pc1, DateTime.Now);
                // The beep is stored before the event is sent, so the page reads a fresh beep when
                // it is told.
                Plugin.Send("BeeperEvent");
                // The status column is polled until it changes from Offline.
                string status = Ui.WaitFor(() => Ui.Row(host.List, 0)[3], s => s != "Offline");
                Assert.StartsWith("Online Last message at ", status);
            }
        }

        [Fact]
        public void A2_RefreshAllRequestDropsARemovedComputer()
        {
            TestData.Fresh();
            string policy = Data.AddPolicy("Sales", "", "");
            string pc1 = Data.AddComputer("pc1", policy, false);
            string pc2 = Data.AddComputer("pc2", policy, false);

            using (ConsoleHost host = new ConsoleHost())
            {
                host.WaitForRows(2);
                Data.RemoveComputer(pc1);
                // RefreshAll reloads the computers, so a computer removed from storage leaves the
                // list. With none left, the no-items label reads No agents found.
                Ui.Do(() => host.Framework.SendRequest("idOther", "idMonitorAgents", "RefreshAll", false));
                Assert.Equal(1, host.WaitForRows(1));
                Assert.Equal("pc2", host.Row(0)[0]);
                Data.RemoveComputer(pc2);
                Ui.Do(() => host.Framework.SendRequest("idOther", "idMonitorAgents", "RefreshAll", false));
                Assert.Equal(0, host.WaitForRows(0));
                Assert.Equal("No agents found", Ui.Get(() => Ui.Field<Label>(host.Panel, "lblNoItems").Text));
            }
        }

        [Fact]
        public void A2_UnreadableComputersFileKeepsTheList()
        {
            TestData.Fresh();
            Data.AddComputer("pc1", Data.AddPolicy("Sales", "", ""), false);

            using (ConsoleHost host = new ConsoleHost())
            {
                host.WaitForRows(1);
                // Overwriting the computers file with text that is not XML makes
                // UpdateCrmiComputers return null.
                File.WriteAllText(Config.ComputersXml.Replace('\\', Path.DirectorySeparatorChar), "not xml");
                Assert.Null(MonitorComm.UpdateCrmiComputers(host.Framework));
                Ui.Do(() => host.Framework.SendRequest("idOther", "idMonitorAgents", "RefreshAll", false));
                // The pause gives the refresh time to run. The row count afterwards then shows the
                // list was kept, rather than simply not yet cleared.
                System.Threading.Thread.Sleep(1000);
                Assert.Equal(1, host.WaitForRows(1));
                Assert.Equal("pc1", host.Row(0)[0]);
            }
        }

        [Fact]
        public void A3_DeployAndScheduleSendTheSelectedGuidsToPolicies()
        {
            TestData.Fresh();
            string policy = Data.AddPolicy("Sales", "", "");
            string pc1 = Data.AddComputer("pc1", policy, true, (int)ESECCrmi.DeploymentHistory.DeploymentType.Update);
            string pc2 = Data.AddComputer("pc2", policy, false);
            Data.AddComputer("pc3", policy, false);

            using (ConsoleHost host = new ConsoleHost())
            {
                host.WaitForRows(3);
                Ui.Do(() =>
                {
                    // Rows 0 and 1 are pc1 and pc2; both commands must send exactly these two
                    // guids, whether or not the computer is pending.
                    host.List.SelectedIndices.Add(0);
                    host.List.SelectedIndices.Add(1);
                    ContextMenuStrip menu = Ui.Field<ContextMenuStrip>(host.Panel, "contextMenu");
                    menu.Show(host.List, 10, 30);
                    menu.Close();
                    Ui.Field<ToolStripMenuItem>(host.Panel, "deploySelectedAgentsToolStripMenuItem").PerformClick();
                    Ui.Field<ToolStripMenuItem>(host.Panel, "scheduleDeploymentForSelectedAgentsToolStripMenuItem").PerformClick();
                });

                // Each request is recorded as sender, target, request name and an argument array
                // whose first element is the list of guids.
                Assert.Equal(2, host.Framework.Requests.Count);
                object[] deploy = host.Framework.Requests[0], schedule = host.Framework.Requests[1];
                Assert.Equal(new object[] { "idMonitorAgents", "idPolicies", "DeployNowComputers" }, deploy.Take(3));
                Assert.Equal(new[] { pc1, pc2 }, (List<string>)((object[])deploy[3])[0]);
                Assert.Equal("ScheduleDeployForComputers", schedule[2]);
                Assert.Equal(new[] { pc1, pc2 }, (List<string>)((object[])schedule[3])[0]);
            }
        }

        [Theory]
        [InlineData("admin", "secret")]
        [InlineData(null, null)]
        public void A4_CollectDebugLogsRunsTheTaskWithThePolicyCredentialsAndShowsTheResult(string user, string password)
        {
            TestData.Fresh();
            // Credentials come from the computer's policy, including null ones; the name localhost
            // lets the copy succeed.
            Data.AddComputer("localhost", Data.AddPolicy("Sales", user, password), false);

            using (ConsoleHost host = new ConsoleHost())
            {
                host.WaitForRows(1);
                string[] result = CollectDebugLogs(host, 0);
                // Expected, in order: the box text and icon, the dialog status and full progress,
                // the policy's user and password, and a button that now reads OK.
                Assert.Equal(new[] { "Copy from localhost complete!", "Information", "Copy from localhost complete!", "100", user, password, "OK" }, result);
            }
        }

        [Fact]
        public void A4_CollectDebugLogsOfAComputerThatDoesNotResolveFails()
        {
            TestData.Fresh();
            // A .invalid name never resolves, so the copy fails with an offline error.
            Data.AddComputer("pc-nowhere.invalid", Data.AddPolicy("Sales", "admin", "secret"), false);

            using (ConsoleHost host = new ConsoleHost())
            {
                host.WaitForRows(1);
                Assert.Equal(new[] { "Computer pc-nowhere.invalid offline", "Error" }, CollectDebugLogs(host, 0).Take(2));
            }
        }

        /// <summary>
        /// Clicks Collect debug logs for the row, waits for the result box, and returns its text and
        /// icon, the dialog's status text and progress, the user and password it was given, and its button's text.
        /// </summary>
        private static string[] CollectDebugLogs(ConsoleHost host, int row)
        {
            Ui.Do(() => host.List.SelectedIndices.Add(row));
            // Posted rather than run with Ui.Do, so the test thread can go on to wait for the
            // result box the click opens.
            Ui.Post(() => Ui.Field<ToolStripMenuItem>(host.Panel, "collectDebugLogsToolStripMenuItem").PerformClick());
            // The result box is found by its Tag holding a MessageBoxIcon.
            Form box = Ui.WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Tag is MessageBoxIcon), f => f != null);
            Assert.NotNull(box);
            return Ui.Get(() =>
            {
                // The debug-logs dialog stays open behind the box, so exactly one is expected.
                DCollectDebugLogs dialog = Application.OpenForms.OfType<DCollectDebugLogs>().Single();
                // The values are read before the accept button closes the box, so later tests find
                // no result box left open.
                string[] seen =
                {
                    box.Controls["lblText"].Text, MessageBoxIcon.Error.Equals(box.Tag) ? "Error" : MessageBoxIcon.Information.Equals(box.Tag) ? "Information" : "",
                    Ui.Field<Label>(dialog, "lblStatus").Text, Ui.Field<ProgressBar>(dialog, "pbProgress").Value.ToString(),
                    Ui.Field<string>(dialog, "user"), Ui.Field<string>(dialog, "password"), Ui.Field<Button>(dialog, "btnCancel").Text,
                };
                ((Button)box.AcceptButton).PerformClick();
                return seen;
            });
        }
    }
}
