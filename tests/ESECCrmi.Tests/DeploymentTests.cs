/*
 * Checks the Deployment history. InsertEntry and the delete methods write the file at once, with
 * no Begin or Commit, and GetFirstDeployment and GetNextDeployment walk entries in insertion order
 * with a cursor that DeleteEntry also uses. The last test has two instances writing in turn and
 * checks that neither write drops what the other saved.
 */
using System.Threading;
using ESECCrmi.DeploymentHistory;
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class DeploymentTests
    {
        internal static DeploymentEntry Entry(string computer, DeploymentType type)
        {
            return new DeploymentEntry
            {
                Computer = computer, DeploymentType = type, StatusType = StatusType.Information,
                DeploymentMessage = "done", DeploymentDate = 46000.5
            };
        }

        [Fact]
        public void C7_DeploymentHistoryKeepsEntriesInOrder()
        {
            TestData.Fresh();
            Deployment history = new Deployment();
            Assert.Null(history.GetFirstDeployment());
            Assert.True(history.InsertEntry(Entry("PC1", DeploymentType.Install)));
            Assert.True(history.InsertEntry(Entry("PC2", DeploymentType.Uninstall)));
            Assert.True(history.InsertEntry(Entry("PC3", DeploymentType.Update)));
            // The file text holds deploymentType="Delete" although no entry was given that name,
            // while the entries read back below carry the types that went in, so the stored name
            // and the enum value differ for one of them.
            Assert.Contains("deploymentType=\"Delete\"", Lay.Read(Config.DeploymentXml));

            Deployment read = new Deployment();
            Assert.Equal(3, read.DeploymentCount());
            DeploymentEntry first = read.GetFirstDeployment();
            Assert.Equal("PC1", first.Computer);
            Assert.Equal(StatusType.Information, first.StatusType);
            Assert.Equal(46000.5, first.DeploymentDate);
            Assert.Equal(DeploymentType.Uninstall, read.GetNextDeployment().DeploymentType);
            Assert.Equal(DeploymentType.Update, read.GetNextDeployment().DeploymentType);
            Assert.Null(read.GetNextDeployment());

            // Afterwards both a new instance and read itself see PC3 first, so the deleting
            // instance updates its own entries as well as the file.
            read.DeleteFirstNEntries(2);
            Assert.Equal("PC3", new Deployment().GetFirstDeployment().Computer);
            Assert.Equal("PC3", read.GetFirstDeployment().Computer);
            read.DeleteAllEntries();
            Assert.Equal(0, new Deployment().DeploymentCount());
            Assert.Equal(0, read.DeploymentCount());
        }

        [Fact]
        public void DeleteEntryDeletesTheEntryTheCursorIsOn()
        {
            TestData.Fresh();
            Deployment history = new Deployment();
            history.InsertEntry(Entry("PC1", DeploymentType.Install));
            history.InsertEntry(Entry("PC2", DeploymentType.Install));
            history.InsertEntry(Entry("PC3", DeploymentType.Install));
            Assert.Equal("PC1", history.GetFirstDeployment().Computer);
            // The cursor stood on PC1, so PC1 goes. The next GetNextDeployment gives PC2, not PC3,
            // so deleting skips no entry.
            history.DeleteEntry();
            Assert.Equal("PC2", history.GetNextDeployment().Computer);
            history.DeleteEntry();

            Deployment read = new Deployment();
            Assert.Equal(1, read.DeploymentCount());
            Assert.Equal("PC3", read.GetFirstDeployment().Computer);
        }

        [Fact]
        public void DeleteFirstNEntriesIsClampedAndIgnoresZero()
        {
            TestData.Fresh();
            Deployment history = new Deployment();
            history.InsertEntry(Entry("PC1", DeploymentType.Install));
            history.InsertEntry(Entry("PC2", DeploymentType.Install));
            // A count of 0 deletes nothing, and 10 with only two entries deletes both without
            // failing.
            history.DeleteFirstNEntries(0);
            Assert.Equal(2, new Deployment().DeploymentCount());
            history.DeleteFirstNEntries(10);
            Assert.Equal(0, new Deployment().DeploymentCount());
        }

        [Fact]
        public void WritesKeepEntriesAnotherInstanceSavedSinceItLoaded()
        {
            TestData.Fresh();
            Deployment stale = new Deployment();
            Deployment other = new Deployment();
            Thread.Sleep(20);
            // Trace: stale and other both load an empty history; other saves PC1; stale inserts
            // PC2; other deletes its first entry. Only PC2 being left means stale kept PC1 when it
            // saved and other deleted PC1 with PC2 still in the file, so each write has to take in
            // what the other saved.
            other.InsertEntry(Entry("PC1", DeploymentType.Install));
            Thread.Sleep(20);
            Assert.True(stale.InsertEntry(Entry("PC2", DeploymentType.Install)));
            other.DeleteFirstNEntries(1);

            Deployment read = new Deployment();
            Assert.Equal(1, read.DeploymentCount());
            Assert.Equal("PC2", read.GetFirstDeployment().Computer);
        }
    }
}
