/*
 * Pins how the agents panel turns AgentStatus records into list rows: the up-to-date and status
 * texts, the row icon, column-click sorting and which context-menu items are enabled. Each test
 * builds a PanelHost, which creates the panel on the shared UI thread, shows it in a window, loads
 * the agents and refreshes, then reads the private list back by reflection. Every read of a cell,
 * icon, header or menu item goes through Ui, so it runs on that same thread. The class joins the
 * Console collection, so its tests run one at a time with the other tests of that collection.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CommonUtils;
using StatusAgents;
using StatusAgents.Panels;
using Xunit;
using DeploymentType = ESECCrmi.DeploymentHistory.DeploymentType;

namespace StatusAgents.Tests
{
    /// <summary>The rules the agents list rests on: its texts, icons, sort and menu.</summary>
    [Collection("Console")]
    public class AgentsPanelRuleTests
    {
        private sealed class PanelHost : IDisposable
        {
            internal AgentsPanel Panel;
            internal VirtualListView List;
            private Form window;

            /// <summary>
            /// All construction runs inside one Ui.Do, so the panel and its window belong to the
            /// shared UI thread. The list field is read only after AgentsStatus has been set and
            /// RefreshData called.
            /// </summary>
            internal PanelHost(params AgentStatus[] agents)
            {
                Ui.Do(() =>
                {
                    this.Panel = new AgentsPanel { Dock = DockStyle.Fill };
                    this.window = new Form();
                    this.window.Controls.Add(this.Panel);
                    this.window.Show();
                    this.Panel.AgentsStatus = agents.ToList();
                    this.Panel.RefreshData();
                    this.List = Ui.Field<VirtualListView>(this.Panel, "lvAgents");
                });
            }

            /// <summary>
            /// Cell texts come from Ui.Row, which copies the row's subitem texts on the UI thread.
            /// As the tests below read them, column 0 is the computer name, 2 the up-to-date text
            /// and 3 the status text.
            /// </summary>
            internal string Cell(int row, int column) { return Ui.Row(this.List, row)[column]; }

            public void Dispose() { Ui.Do(() => this.window.Dispose()); }
        }

        /// <summary>
        /// Builds an agent with a fixed policy and both timestamps at DateTime.MinValue, so only
        /// the arguments vary between tests. The id is the name with "-id" appended, e.g. "pc1-id".
        /// </summary>
        private static AgentStatus Agent(string name, bool upToDate, DeploymentType type = DeploymentType.Install)
        {
            return new AgentStatus { ComputerId = name + "-id", ComputerName = name, PolicyName = "Sales", UpToDate = upToDate, DeploymentType = type, LastBeep = DateTime.MinValue, Schedule = DateTime.MinValue };
        }

        [Theory]
        [InlineData(true, DeploymentType.Install, "Yes")]
        [InlineData(false, DeploymentType.Install, "Pending agent deployment")]
        [InlineData(false, DeploymentType.Update, "Pending agent update")]
        [InlineData(false, DeploymentType.Uninstall, "Pending agent uninstall")]
        public void UpToDateTextFollowsThePendingDeployment(bool upToDate, DeploymentType type, string expected)
        {
            using (PanelHost host = new PanelHost(Agent("pc1", upToDate, type)))
                Assert.Equal(expected, host.Cell(0, 2));
        }

        /// <summary>
        /// An expired licence wins over everything, and an agent that is not up to date shows N/A.
        /// Otherwise the text depends on the age of the last message, with one minute read as
        /// online and three as offline. A minutesSinceBeep of -1 keeps LastBeep at MinValue, which
        /// must show plain "Offline" with no time appended.
        /// </summary>
        [Theory]
        [InlineData(true, true, 1, "Invalid License")]
        [InlineData(false, false, 1, "N/A")]
        [InlineData(false, true, 1, "Online ")]
        [InlineData(false, true, 3, "Offline ")]
        [InlineData(false, true, -1, "Offline")]
        public void StatusTextFollowsLicenceInstallAndLastMessage(bool licenseExpired, bool upToDate, int minutesSinceBeep, string expected)
        {
            AgentStatus agent = Agent("pc1", upToDate);
            agent.LicenseExpired = licenseExpired;
            if (minutesSinceBeep >= 0)
                agent.LastBeep = DateTime.Now.AddMinutes(-minutesSinceBeep);
            // Expectations ending in a space get the time appended. For example "Online " becomes
            // "Online Last message at " followed by LastBeep formatted with the current culture.
            if (expected.EndsWith(" "))
                expected += string.Format("Last message at {0}", agent.LastBeep);
            using (PanelHost host = new PanelHost(agent))
                Assert.Equal(expected, host.Cell(0, 3));
        }

        /// <summary>
        /// Icon indexes are 0 when up to date, otherwise 1 for a pending install, 2 for an
        /// uninstall and 4 for an update. An up-to-date agent keeps 0 even with Update as its type.
        /// </summary>
        [Theory]
        [InlineData(true, DeploymentType.Update, 0)]
        [InlineData(false, DeploymentType.Install, 1)]
        [InlineData(false, DeploymentType.Uninstall, 2)]
        [InlineData(false, DeploymentType.Update, 4)]
        public void IconFollowsThePendingDeployment(bool upToDate, DeploymentType type, int expected)
        {
            using (PanelHost host = new PanelHost(Agent("pc1", upToDate, type)))
                Assert.Equal(expected, Ui.Get(() => host.List.Items[0].ImageIndex));
        }

        [Fact]
        public void ClickedColumnSortsAscendingThenDescendingWithTiesByName()
        {
            // a and b share policy P2 and c has P1, so a policy sort has exactly one tie, which
            // the computer name breaks.
            AgentStatus b = Agent("b", true), a = Agent("a", true), c = Agent("c", true);
            b.PolicyName = a.PolicyName = "P2";
            c.PolicyName = "P1";
            using (PanelHost host = new PanelHost(b, a, c))
            {
                Func<string> names = () => string.Join(",", Enumerable.Range(0, 3).Select(i => host.Cell(i, 0)));
                // OnColumnClick is protected, so it is invoked by reflection on the UI thread,
                // with column 1 as a header click on Policy would pass it.
                Action clickPolicy = () => Ui.Do(() => Ui.Call(host.List, "OnColumnClick", new ColumnClickEventArgs(1)));

                // The first click sorts ascending: P1 before P2, and a before b within P2, giving
                // c,a,b, and the header gains an up arrow.
                clickPolicy();
                Assert.Equal("c,a,b", names());
                Assert.Equal("Policy \u25B2", Ui.Get(() => host.List.Columns[1].Text));
                // A second click on the same column reverses the whole order, the tie included,
                // giving b,a,c with a down arrow.
                clickPolicy();
                Assert.Equal("b,a,c", names());
                Assert.Equal("Policy \u25BC", Ui.Get(() => host.List.Columns[1].Text));
            }
        }

        /// <summary>
        /// Deploy and schedule are enabled when any selected agent is pending. Collecting logs
        /// needs exactly one selected agent that is installed, which includes one with only an
        /// update pending. So "ok,update" enables deploy but not collect, because two agents are
        /// selected.
        /// </summary>
        [Theory]
        [InlineData("ok", false, true)]
        [InlineData("install", true, false)]
        [InlineData("update", true, true)]
        [InlineData("ok,update", true, false)]
        public void MenuOffersDeployForPendingAgentsAndLogsForOneInstalledAgent(string selection, bool deploy, bool collect)
        {
            AgentStatus[] agents = { Agent("ok", true), Agent("install", false, DeploymentType.Install), Agent("update", false, DeploymentType.Update) };
            using (PanelHost host = new PanelHost(agents))
            {
                bool[] enabled = Ui.Get(() =>
                {
                    // Each name is turned into a list index by its position in the agents array.
                    foreach (string name in selection.Split(','))
                        host.List.SelectedIndices.Add(Array.FindIndex(agents, x => x.ComputerName == name));
                    ContextMenuStrip menu = Ui.Field<ContextMenuStrip>(host.Panel, "contextMenu");
                    // The menu is shown and closed before its items are read, so the states read
                    // are those in effect after it has opened.
                    menu.Show(host.List, 10, 30);
                    menu.Close();
                    return new[] { "deploySelectedAgentsToolStripMenuItem", "scheduleDeploymentForSelectedAgentsToolStripMenuItem", "collectDebugLogsToolStripMenuItem" }
                        .Select(item => Ui.Field<ToolStripMenuItem>(host.Panel, item).Enabled).ToArray();
                });
                Assert.Equal(new[] { deploy, deploy, collect }, enabled);
            }
        }
    }
}
