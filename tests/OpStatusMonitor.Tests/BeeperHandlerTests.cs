/*
 * Drives BeeperHandler.AddBeep directly against freshly stored data and checks each way a beep is
 * judged: unknown computer, unknown policy, changed name, loosely compared policy, wrong checksum,
 * changed settings files, changed licensing, deployment already pending, and finished deployment.
 * Each test gets a new instance, so the constructor lays down a fresh data folder, the three
 * settings files, one policy and one computer. Outcomes are read back from storage, meaning the
 * stored computer, beep times, notify messages and detected list. They are also read from the
 * names the handler raises through eventUIMessageSend, which are collected in told.
 */
using System.Collections.Generic;
using ESECCrmi;
using ESECCrmi.NotifyMsgs;
using OpCommon;
using Security.Tests;
using Xunit;

namespace OpStatusMonitor.Tests
{
    /// <summary>The rules BeeperHandler works a beep out with, one branch a case.</summary>
    public class BeeperHandlerTests
    {
        private readonly BeeperHandler handler = new BeeperHandler();
        /// <summary>
        /// Holds each raised event as its protocol name plus the computer's name, in order. Many
        /// tests assert that it stays empty when nothing should reach the consoles.
        /// </summary>
        private readonly List<string> told = new List<string>();
        private readonly string policy;
        private readonly Computer pc1;

        public BeeperHandlerTests()
        {
            TestData.Fresh();
            Data.SettingsFiles();
            policy = Data.Policy("Servers");
            pc1 = Data.Computer("pc1", policy);
            // The handler passes a Computer as the event data, so the cast shows which computer
            // the consoles would be told about.
            handler.eventUIMessageSend += (name, data) => told.Add(name + " " + ((Computer)data).ComputerName);
        }

        /// <summary>
        /// A pending update needs both the flag and the Update deployment type; an Install type
        /// left over from before does not count.
        /// </summary>
        private static void AssertPendingUpdate(Computer computer)
        {
            Assert.True(computer.PendingDeployment);
            Assert.Equal((int)ESECCrmi.DeploymentHistory.DeploymentType.Update, computer.DeploymentType);
        }

        [Fact]
        public void UnknownComputerIsDetectedOnceAndNotified()
        {
            Computer stranger = new Computer();
            stranger.ComputerGuid = "guid-of-stranger";
            stranger.ComputerName = "stranger";
            handler.AddBeep(Data.Beep(stranger, policy, 1));
            // The same stranger beeps twice. The detected list holds it only once, yet a notify
            // message is written for each beep.
            handler.AddBeep(Data.Beep(stranger, policy, 1));

            DetectedComputers detected = new DetectedComputers();
            Computer found = detected.GetFirstComputer();
            Assert.Equal("stranger", found.ComputerName);
            Assert.Equal(policy, found.PolicyGuid);
            Assert.Null(detected.GetNextComputer());
            Assert.Equal(2, Data.Messages().Count);
            ErrorMessage msg = Data.Messages()[0];
            Assert.Equal("OpStatusMonitor", msg.ModuleName);
            Assert.Equal("idComputerNotManaged", msg.MessageId);
            Assert.Equal(MessageType.Warning, msg.MessageType);
            Assert.Equal("stranger", msg.Parameters);
            // No beep time is kept for a computer that is not managed, and the consoles hear
            // nothing about it.
            Assert.Equal("", new Beeping().GetBeep("guid-of-stranger"));
            Assert.Empty(told);
        }

        [Fact]
        public void UnknownPolicyIsAFailureButTheBeepIsStored()
        {
            // A random guid matches no stored policy. The beep time is still recorded, but the
            // computer is not made pending.
            handler.AddBeep(Data.Beep(pc1, System.Guid.NewGuid().ToString(), 1));

            ErrorMessage msg = Assert.Single(Data.Messages());
            Assert.Equal("pc1", msg.Parameters);
            Assert.Equal("idInvalidPolicy", msg.MessageId);
            Assert.NotEqual("", new Beeping().GetBeep(pc1.ComputerGuid));
            Assert.False(Data.Stored(pc1.ComputerGuid).PendingDeployment);
            Assert.Empty(told);
        }

        [Fact]
        public void NewNameIsStoredAndConsolesAreTold()
        {
            BeeperData beep = Data.GoodBeep(pc1);
            beep.ComputerName = "pc1-renamed";
            handler.AddBeep(beep);

            Computer stored = Data.Stored(pc1.ComputerGuid);
            Assert.Equal("pc1-renamed", stored.ComputerName);
            Assert.False(stored.PendingDeployment);
            // A rename alone does not make the computer pending, but it does raise
            // UpdateComputerEvent carrying the new name.
            Assert.Equal(new[] { "UpdateComputerEvent pc1-renamed" }, told);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void PolicyIsComparedWithoutDashesAndCase(bool otherPolicy, bool pending)
        {
            // The same policy guid with its dashes removed and upper-cased still matches, so with
            // the right checksum nothing is pending. A genuinely different policy makes the
            // computer pending, even though the checksum belongs to the computer's own policy
            // file.
            string beepPolicy = otherPolicy ? Data.Policy("Laptops") : policy.Replace("-", "").ToUpper();
            handler.AddBeep(Data.Beep(pc1, beepPolicy, Data.Crc(Data.PolicyFile(policy))));

            Assert.Equal(pending, Data.Stored(pc1.ComputerGuid).PendingDeployment);
        }

        [Fact]
        public void WrongChecksumMakesComputerPendingAnUpdate()
        {
            // Adding one to the correct CRC makes it wrong by the smallest possible step.
            handler.AddBeep(Data.Beep(pc1, policy, Data.Crc(Data.PolicyFile(policy)) + 1));

            AssertPendingUpdate(Data.Stored(pc1.ComputerGuid));
            Assert.Equal(new[] { "UpdateComputerEvent pc1" }, told);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ChangedSettingsFileSinceTheFirstBeepMakesComputerPending(bool logging)
        {
            handler.AddBeep(Data.GoodBeep(pc1));
            // The first beep records the state of the settings files. Rewriting either file before
            // the second beep counts as a change that needs deploying.
            Data.Write(logging ? Config.LoggingSettingsXml : Config.AdvancedSettingsXml, "<ESECConfiguration><Changed /></ESECConfiguration>");
            handler.AddBeep(Data.GoodBeep(pc1));

            AssertPendingUpdate(Data.Stored(pc1.ComputerGuid));
        }

        [Fact]
        public void ChangedLicensingClearsInvalidLicenseAndMakesComputerPending()
        {
            handler.AddBeep(Data.GoodBeep(pc1));
            // The invalid-license mark set here is expected to be cleared once the licensing file
            // is seen to change.
            handler.AddInvalidLicenseNotification(pc1.ComputerGuid);
            Data.Write(Config.LicensingXml, "<ESECConfiguration><Licensing key=\"new\" /></ESECConfiguration>");
            handler.AddBeep(Data.GoodBeep(pc1));

            Computer stored = Data.Stored(pc1.ComputerGuid);
            Assert.NotEqual("1", stored.InvalidLicense);
            AssertPendingUpdate(stored);
        }

        [Fact]
        public void PendingDeploymentAlreadySetIsLeftAsItIs()
        {
            Computer pc2 = Data.Computer("pc2", policy, pending: true);
            // The checksum 1 is wrong, yet a computer that is already pending keeps its Install
            // type and raises no event.
            handler.AddBeep(Data.Beep(pc2, policy, 1));

            Computer stored = Data.Stored(pc2.ComputerGuid);
            Assert.True(stored.PendingDeployment);
            Assert.Equal((int)ESECCrmi.DeploymentHistory.DeploymentType.Install, stored.DeploymentType);
            Assert.Empty(told);
        }

        [Fact]
        public void FinishedDeploymentRecordsTheSettingsAnew()
        {
            handler.AddBeep(Data.GoodBeep(pc1));
            Data.Write(Config.LicensingXml, "<ESECConfiguration><Licensing key=\"new\" /></ESECConfiguration>");
            // Removing the computer from the beeps drops what was recorded for it. The next beep
            // therefore records the changed licensing file as its new baseline rather than as a
            // change.
            handler.RemoveComputerFromBeeps(pc1.ComputerGuid);
            handler.AddBeep(Data.GoodBeep(pc1));

            Assert.False(Data.Stored(pc1.ComputerGuid).PendingDeployment);
        }

        [Fact]
        public void InvalidLicenseOfUnknownComputerChangesNothing()
        {
            handler.AddInvalidLicenseNotification("guid-of-stranger");

            Assert.Empty(Data.Messages());
            Assert.Empty(told);
            // pc1 is checked as well, to show that the notice for an unknown guid did not land on
            // some other computer.
            Assert.Null(Data.Stored(pc1.ComputerGuid).InvalidLicense);
        }
    }
}
