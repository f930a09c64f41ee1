/*
 * Exercises Computers and DetectedComputers against freshly laid data files. Each test calls
 * TestData.Fresh, changes data between Begin and Commit or Cancel, and then checks what a new
 * instance reads back, which shows whether a change reached the file. The asserts pin down the
 * return codes (1 for success, negative values for refusals), case-insensitive name lookups, the
 * per-policy and cursor walks, and that lookups hand back the stored object itself. They also
 * check that a failed save throws from Commit yet still lets another reader finish.
 */
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class ComputersTests
    {
        /// <summary>
        /// Builds a Computer with only guid, name and policy set, so PendingDeployment,
        /// LastDeployment and the rest keep their defaults unless a test sets them.
        /// </summary>
        internal static Computer Pc(string guid, string name, string policy)
        {
            return new Computer { ComputerGuid = guid, ComputerName = name, PolicyGuid = policy };
        }

        [Fact]
        public void C2_ComputersAreAddedFoundWalkedUpdatedAndRemoved()
        {
            TestData.Fresh();
            Computers computers = new Computers();
            computers.Begin();
            Assert.Equal(1, computers.AddComputer(Pc("g1", "PC1", "polA")));
            Assert.Equal(1, computers.AddComputer(Pc("g2", "PC2", "polB")));
            Assert.Equal(1, computers.AddComputer(Pc("g3", "PC3", "polA")));
            computers.Commit();

            Computers read = new Computers();
            Assert.Equal(3, read.GetComputerCount());
            Assert.Equal("PC2", read.GetComputerByGuid("g2").ComputerName);
            // pc3 and Pc1 differ in case from the stored PC3 and PC1, so these asserts require
            // name lookups to ignore case.
            Assert.Equal("g3", read.GetComputerByName("pc3").ComputerGuid);
            Assert.True(read.ComputerNameExists("Pc1"));
            // The walk by policy goes in insertion order and skips other policies: polA gives PC1,
            // then PC3 (PC2 is polB), then null.
            Assert.Equal("PC1", read.GetFirstComputer("polA").ComputerName);
            Assert.Equal("PC3", read.GetNextComputer("polA").ComputerName);
            Assert.Null(read.GetNextComputer("polA"));

            read.Begin();
            Computer changed = Pc("g2", "PC2", "polA");
            changed.PendingDeployment = true;
            changed.LastDeployment = 46000.25;
            // The update is matched by guid g2 and replaces the policy, PendingDeployment and
            // LastDeployment, all checked after the commit on a new instance.
            Assert.Equal(1, read.UpdateComputer(changed));
            Assert.Equal(1, read.RemoveComputer("g1"));
            read.Commit();

            Computers after = new Computers();
            Assert.Equal(2, after.GetComputerCount());
            Assert.False(after.ComputerIdExists("g1"));
            Computer pc2 = after.GetComputerByGuid("g2");
            Assert.Equal("polA", pc2.PolicyGuid);
            Assert.True(pc2.PendingDeployment);
            Assert.Equal(46000.25, pc2.LastDeployment);
        }

        [Fact]
        public void UnknownComputersAreRefused()
        {
            TestData.Fresh();
            Computers computers = new Computers();
            computers.AddComputer(Pc("g1", "PC1", "p"));
            // No Begin precedes these calls. Each refusal has its own result: -2 for removing an
            // unknown guid, -3 for updating one, false for changing its guid, and null for
            // lookups, for an index past the one stored computer, or for a policy no computer has.
            Assert.Equal(-2, computers.RemoveComputer("nope"));
            Assert.Equal(-3, computers.UpdateComputer(Pc("nope", "NOPE", "p")));
            Assert.False(computers.ComputerGuidChange("nope", Pc("g9", "PC9", "p")));
            Assert.Null(computers.GetComputerByGuid("nope"));
            Assert.Null(computers.GetComputerByName("NOPE"));
            Assert.Null(computers.GetComputerAt(5));
            Assert.Null(computers.GetFirstComputer("otherPolicy"));
        }

        [Fact]
        public void CancelLeavesTheFileAndAMissingFileGivesNoComputers()
        {
            TestData.Fresh();
            Computers computers = new Computers();
            computers.Begin();
            computers.AddComputer(Pc("g1", "PC1", "p"));
            computers.Cancel();
            // Zero, not -1: the laid computers file holds no computers, and Cancel dropped the one
            // added.
            Assert.Equal(0, new Computers().GetComputerCount());

            Lay.Remove(Config.ComputersXml);
            Computers none = new Computers();
            // After Lay.Remove on the computers file the count is -1, which sets a missing file
            // apart from an empty one.
            Assert.Equal(-1, none.GetComputerCount());
            Assert.Null(none.GetComputerByGuid("g1"));
        }

        [Fact]
        public void AfterANewNameOrGuidTheComputerFoundIsTheStoredOne()
        {
            TestData.Fresh();
            Computers computers = new Computers();
            computers.Begin();
            computers.AddComputer(Pc("g1", "PC1", "p"));
            computers.UpdateComputer(Pc("g1", "PC1-new", "p"));
            // This second update carries guid g2, which nothing stored has, but the name PC1-new
            // that the first update gave g1; the asserts below expect the one stored computer to
            // be found under g2 afterwards.
            computers.UpdateComputer(Pc("g2", "PC1-new", "p"));
            Computer stored = computers.GetComputerAt(0);
            // Assert.Same demands the very object in the list, so setting PendingDeployment on a
            // lookup result changes stored data, and the commit writes it.
            Assert.Same(stored, computers.GetComputerByName("PC1-new"));
            Assert.Same(stored, computers.GetComputerByGuid("g2"));
            computers.GetComputerByName("PC1-new").PendingDeployment = true;
            computers.Commit();
            Assert.True(new Computers().GetComputerByGuid("g2").PendingDeployment);
        }

        [Fact]
        public void AGuidChangePutsTheNewComputerInTheStoredOnesPlace()
        {
            TestData.Fresh();
            Computers computers = new Computers();
            computers.Begin();
            computers.AddComputer(Pc("g1", "PC1", "p"));
            computers.AddComputer(Pc("g2", "PC2", "p"));
            // g2 is already taken, so the change is refused and g1 keeps its place at index 0.
            Assert.False(computers.ComputerGuidChange("g1", Pc("g2", "PC1", "p")));
            Assert.Same(computers.GetComputerAt(0), computers.GetComputerByGuid("g1"));
            Computer renewed = Pc("g9", "PC1", "p");
            // On success the passed object itself replaces the stored one at the same index and is
            // found by its new guid and, ignoring case, by its name.
            Assert.True(computers.ComputerGuidChange("g1", renewed));
            Assert.Same(renewed, computers.GetComputerAt(0));
            Assert.Same(renewed, computers.GetComputerByGuid("g9"));
            Assert.Same(renewed, computers.GetComputerByName("pc1"));
            computers.Commit();

            Computers read = new Computers();
            Assert.Equal(2, read.GetComputerCount());
            Assert.Equal("g9", read.GetComputerByName("PC1").ComputerGuid);
            Assert.False(read.ComputerIdExists("g1"));
        }

        [Fact]
        public void ARefusedDuplicateComputerDoesNotStay()
        {
            TestData.Fresh();
            Computers computers = new Computers();
            computers.Begin();
            computers.AddComputer(Pc("g1", "PC1", "p"));
            // A repeated guid and a name that differs only in case are both refused with -1, and
            // neither refused computer is left behind, in memory or in the file.
            Assert.Equal(-1, computers.AddComputer(Pc("g1", "PC2", "p")));
            Assert.Equal(-1, computers.AddComputer(Pc("g2", "pc1", "p")));
            Assert.Equal(1, computers.GetComputerCount());
            Assert.False(computers.ComputerIdExists("g2"));
            computers.Commit();
            Assert.Equal(1, new Computers().GetComputerCount());
        }

        [Fact]
        public void AFailedSaveIsSeenByTheCommitCallerAndFreesTheLock()
        {
            TestData.Fresh();
            // A folder is made at the computers file's path plus _temp; the test expects this to
            // make Commit throw.
            string side = (Config.ComputersXml + "_temp").Replace('\\', System.IO.Path.DirectorySeparatorChar);
            System.IO.Directory.CreateDirectory(side);
            Computers computers = new Computers();
            computers.Begin();
            computers.AddComputer(Pc("g1", "PC1", "p"));
            Assert.ThrowsAny<System.Exception>(() => computers.Commit());
            // The count runs on another task with a 5-second limit, so a lock still held after the
            // failed Commit shows up as a failed Wait instead of a hung test.
            Assert.True(System.Threading.Tasks.Task.Run(() => new Computers().GetComputerCount()).Wait(5000));
            // Zero shows the failed save left the file as it was laid, without g1.
            Assert.Equal(0, new Computers().GetComputerCount());
            System.IO.Directory.Delete(side);
        }

        [Fact]
        public void C3_DetectedComputersAreKeptUntilRemoved()
        {
            TestData.Fresh();
            DetectedComputers detected = new DetectedComputers();
            Assert.Null(detected.GetFirstComputer());
            detected.Begin();
            Computer pc1 = Pc("d1", "PC1", "p");
            pc1.LastDeployment = 46000.5;
            pc1.DeploymentType = 2;
            // LastDeployment and DeploymentType are set only on d1, so the read-back below shows
            // they survive the file.
            Assert.True(detected.AddComputer(pc1));
            Assert.True(detected.AddComputer(Pc("d2", "PC2", "p")));
            Assert.True(detected.AddComputer(Pc("d3", "PC3", "p")));
            detected.Commit();

            DetectedComputers read = new DetectedComputers();
            Computer first = read.GetFirstComputer();
            Assert.Equal("d1", first.ComputerGuid);
            Assert.Equal(46000.5, first.LastDeployment);
            Assert.Equal(2, first.DeploymentType);
            Assert.Equal("PC2", read.GetNextComputer().ComputerName);
            Assert.True(read.ComputerNameExists("PC3"));
            read.Begin();
            // GetFirstComputer and then GetNextComputer left the cursor on d2, so
            // RemoveCurrentComputer removes d2. With d3 removed by guid, only d1 is left, and
            // removing d3 a second time gives false.
            Assert.True(read.RemoveCurrentComputer());
            Assert.True(read.RemoveComputerByGuid("d3"));
            Assert.False(read.RemoveComputerByGuid("d3"));
            read.Commit();

            DetectedComputers after = new DetectedComputers();
            Assert.Equal("d1", after.GetFirstComputer().ComputerGuid);
            Assert.Null(after.GetNextComputer());
        }

        [Fact]
        public void RemovingTheCurrentDetectedComputerSkipsNone()
        {
            TestData.Fresh();
            DetectedComputers detected = new DetectedComputers();
            detected.Begin();
            detected.AddComputer(Pc("d1", "PC1", "p"));
            detected.AddComputer(Pc("d2", "PC2", "p"));
            detected.AddComputer(Pc("d3", "PC3", "p"));
            Assert.Equal("d1", detected.GetFirstComputer().ComputerGuid);
            Assert.True(detected.RemoveCurrentComputer());
            // Nothing is current right after a removal, so a second call gives false. The next
            // GetNextComputer still gives d2, so the walk skips no computer.
            Assert.False(detected.RemoveCurrentComputer());
            Assert.Equal("d2", detected.GetNextComputer().ComputerGuid);
            Assert.Equal("d3", detected.GetNextComputer().ComputerGuid);
            detected.Commit();
            Assert.Equal("d2", new DetectedComputers().GetFirstComputer().ComputerGuid);
        }

        [Fact]
        public void RemoveAllDetectedComputersKeepsTheVersion()
        {
            TestData.Fresh();
            DetectedComputers detected = new DetectedComputers();
            detected.Begin();
            detected.AddComputer(Pc("d1", "PC1", "p"));
            Assert.True(detected.RemoveAllComputers());
            Assert.True(detected.AddComputer(Pc("d2", "PC2", "p")));
            detected.Commit();

            // RemoveAllComputers empties the list, but the written file still carries
            // Version="4.0".
            Assert.Contains("Version=\"4.0\"", Lay.Read(Config.DetectedComputersXml));
            Assert.False(new DetectedComputers().ComputerGuidExists("d1"));
            Assert.True(new DetectedComputers().ComputerGuidExists("d2"));
        }
    }
}
