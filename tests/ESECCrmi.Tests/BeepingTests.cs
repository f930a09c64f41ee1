/*
 * Sets a beep for pc1 between Begin and Commit, then checks that a separate Beeping instance reads
 * the same value back.
 */
using ESECCrmi;
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class BeepingTests
    {
        [Fact]
        public void C24_SetBeepIsReadBackAfterCommit()
        {
            TestData.Fresh();
            Beeping beeping = new Beeping();
            // The freshly laid data holds no beep for pc1 before anything is committed.
            Assert.Equal("", beeping.GetBeep("pc1"));
            beeping.Begin();
            Assert.True(beeping.SetBeep("pc1", "46000.5"));
            beeping.Commit();

            Assert.Equal("46000.5", new Beeping().GetBeep("pc1"));
        }
    }
}
