/*
 * Exercises the general and database status panels directly, without a host window. Each test sets
 * values through the panel's own properties or calls, refreshes, and then finds labels by control
 * name to check their text and colour. Links are clicked by raising LinkLabel's protected
 * OnLinkClicked, so the handlers connected to LinkClicked run and the panel events they raise
 * reach the test's handler.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using StatusComm;
using StatusGeneral.Panels;
using Xunit;

namespace StatusGeneral.Tests
{
    /// <summary>
    /// The two status panels through their own calls; the labels are found by their names.
    /// </summary>
    public class PanelTests
    {
        private static Label Find(Control panel, string name)
        {
            // Searches all nested controls and casts the first match to Label, which also covers
            // LinkLabel. A name with no match throws IndexOutOfRangeException.
            return (Label)panel.Controls.Find(name, true)[0];
        }

        /// <summary>Clicks a link the way LinkLabel does, so the designer's wiring is used.</summary>
        private static void Click(Control panel, string linkName)
        {
            LinkLabel link = (LinkLabel)Find(panel, linkName);
            // The event carries the link's first Link, as a click on a LinkLabel holding a single
            // link would.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        [Fact]
        public void G1_PortSumsAndAgentCountsAreShown()
        {
            // Formatting runs under en-US so grouped numbers use a comma, e.g. 12345 as "12,345".
            // The caller's culture is put back after the panel is filled and before the
            // assertions.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            GeneralStatusPanel panel = new GeneralStatusPanel();
            panel.SetProperty("AgentsInstalled", 12345);
            panel.SetProperty("AgentsNotUpdated", 0);
            panel.SetProperty("Scheduled", 1234);

            ComputerStatisticsData statistics = new ComputerStatisticsData();
            // The port figures are summed per column across ports: allowed 3 + 5 + 1000 = 1008,
            // shown as "1,008", and blocked 1 + 0 + 2 = 3.
            statistics.SetPortStatisticData(ConectivityPorts.USB, 3, 1);
            statistics.SetPortStatisticData(ConectivityPorts.LAN, 5, 0);
            statistics.SetPortStatisticData(ConectivityPorts.WPD, 1000, 2);
            panel.SetStatisticsValues(statistics);
            Thread.CurrentThread.CurrentCulture = culture;

            Assert.Equal("1,008", Find(panel, "lblDevicesAllowed").Text);
            Assert.Equal("3", Find(panel, "lblDevicesBlocked").Text);
            Assert.Equal("12,345", Find(panel, "lblAgentsInstalled").Text);
            Assert.Equal("0", Find(panel, "lblAgentsNotUpdated").Text);
            // Zero agents not updated is shown in green.
            Assert.Equal(Color.Green, Find(panel, "lblAgentsNotUpdated").ForeColor);
            // Scheduled is written with ToString, without digit grouping.
            Assert.Equal("1234", Find(panel, "lblScheduled").Text);
        }

        [Fact]
        public void G1_MissingValuesShowNotAvailableInBlack()
        {
            // Only AgentsInstalled is set. Each value never given shows "N/A", and the not-updated
            // label stays black rather than green or red.
            GeneralStatusPanel panel = new GeneralStatusPanel();
            panel.SetProperty("AgentsInstalled", 2);
            panel.RefreshData();

            Assert.Equal("2", Find(panel, "lblAgentsInstalled").Text);
            foreach (string name in new[] { "lblDevicesAllowed", "lblDevicesBlocked", "lblAgentsNotUpdated", "lblScheduled" })
                Assert.Equal("N/A", Find(panel, name).Text);
            Assert.Equal(Color.Black, Find(panel, "lblAgentsNotUpdated").ForeColor);
        }

        [Fact]
        public void G1_AgentsNotUpdatedTurnsRedAndBackToGreen()
        {
            GeneralStatusPanel panel = new GeneralStatusPanel();
            // The colour is decided again on each refresh: 3 turns the label red, and a later 0
            // turns it back to green.
            panel.SetProperty("AgentsNotUpdated", 3);
            panel.RefreshData();
            Assert.Equal(Color.Red, Find(panel, "lblAgentsNotUpdated").ForeColor);

            panel.SetProperty("AgentsNotUpdated", 0);
            panel.RefreshData();
            Assert.Equal(Color.Green, Find(panel, "lblAgentsNotUpdated").ForeColor);
        }

        [Fact]
        public void G1_NewAgentsLinkRaisesConfigureDetectedAgents()
        {
            GeneralStatusPanel panel = new GeneralStatusPanel();
            object sender = null;
            // args starts as EventArgs.Empty, so the null assertion proves the handler ran and
            // received null rather than the initial value.
            EventArgs args = EventArgs.Empty;
            panel.OnConfigureDetectedAgents += (s, e) => { sender = s; args = e; };

            Click(panel, "linkConfigureDetected");

            // The panel raises the event with itself as sender and null as its arguments.
            Assert.Same(panel, sender);
            Assert.Null(args);
        }

        [Fact]
        public void G2_OnlineDatabaseShowsItsNamesInGreen()
        {
            DatabaseStatusPanel panel = new DatabaseStatusPanel();
            panel.DatabaseStatus = DatabaseStatus.Online;
            panel.ServerName = "SQL01";
            panel.DatabaseName = "Security";
            panel.RefreshData();

            Assert.Equal("Database running", Find(panel, "lblDatabaseStatus").Text);
            Assert.Equal(Color.Green, Find(panel, "lblDatabaseStatus").ForeColor);
            Assert.Equal("SQL01", Find(panel, "lblServerName").Text);
            Assert.Equal("Security", Find(panel, "lblDatabaseName").Text);
        }

        [Theory]
        [InlineData("Verifing", "Verifying database connection...", "Green")]
        [InlineData("NotConfigured", "Database not configured", "Red")]
        [InlineData("Offline", "Database server not reachable", "Red")]
        public void G2_EachStatusHasItsTextAndColour(string status, string text, string colour)
        {
            DatabaseStatusPanel panel = new DatabaseStatusPanel();
            panel.DatabaseStatus = (DatabaseStatus)Enum.Parse(typeof(DatabaseStatus), status);
            panel.RefreshData();

            Assert.Equal(text, Find(panel, "lblDatabaseStatus").Text);
            Assert.Equal(Color.FromName(colour), Find(panel, "lblDatabaseStatus").ForeColor);
        }

        [Theory]
        [InlineData(null, "Security", "N/A", "N/A")]  // no server: the early return
        [InlineData("SQL01", "", "SQL01", "N/A")]
        public void G2_MissingNamesShowNotAvailable(string server, string database, string serverText, string databaseText)
        {
            DatabaseStatusPanel panel = new DatabaseStatusPanel();
            // With a server but an empty database name, only the database label falls back to
            // "N/A".
            panel.ServerName = server;
            panel.DatabaseName = database;
            panel.RefreshData();

            Assert.Equal(serverText, Find(panel, "lblServerName").Text);
            Assert.Equal(databaseText, Find(panel, "lblDatabaseName").Text);
        }

        [Fact]
        public void G2_ConfigureLinkRaisesConfigureDatabase()
        {
            DatabaseStatusPanel panel = new DatabaseStatusPanel();
            object sender = null;
            // Only the sender is checked, and it must be the panel itself.
            panel.ConfigureDatabase += (s, e) => sender = s;

            Click(panel, "linkConfigureDatabase");

            Assert.Same(panel, sender);
        }
    }
}
