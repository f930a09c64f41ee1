/*
 * Exercises the ESECCrmi helper classes: string encryption round trips through Utils and StockEx,
 * GUID and number parsing, the weekly hour bitmask of NormalOpTimeEncoder, and the Serializer that
 * writes settings snapshots to XML. Serializer reports failure through its return value rather
 * than by throwing. The Serializer tests start from TestData.Fresh(), so each begins with a data
 * folder that holds no earlier snapshot.
 */
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void C22_HelpersEncryptDecryptMakeGuidsReadNumbersAndHours()
        {
            Utils utils = new Utils();
            // The ü checks that text outside ASCII survives the round trip, not only plain markup.
            string secret = utils.EncryptStr("key", "<Settings>ü</Settings>");
            Assert.NotEqual("<Settings>ü</Settings>", secret);
            Assert.Equal("<Settings>ü</Settings>", utils.DecryptStr("key", secret));

            StockEx stock = new StockEx();
            // GetData recovers the text only when it is given the same arguments SetData took; the
            // cipher alone is not enough.
            string cipher = stock.SetData("secret", "pass", "saltsalt", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256);
            Assert.Equal("secret", stock.GetData(cipher, "pass", "saltsalt", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256));

            Assert.Matches("^[0-9a-f]{32}$", utils.GenerateGUID());
            // A comma is accepted as the decimal separator as well as a point.
            Assert.Equal(46000.5, Utils.SafeConvertToDouble("46000,5"));
            Assert.Equal(-3.5, Utils.SafeConvertToDouble("-3.5"));

            NormalOpTimeEncoder week = new NormalOpTimeEncoder("0x0,0x0,0x0,0x0,0x0,0x0,0x0");
            // Day 1, hour 3 sets bit 3 of that day's mask (0x8), and day 6, hour 23 sets bit 23
            // (0x800000). The expected text shows changed days without the 0x prefix, clear days
            // as 0x0, and a trailing comma.
            week[1, 3] = true;
            week.SetIsInTimeSelection(6, 23, true);
            Assert.Equal("0x0,8,0x0,0x0,0x0,0x0,800000,", week.ToString());
            // Parsing ToString's own output must give back the same bits, whether they are read
            // through the indexer or through GetIsInTimeSelection.
            NormalOpTimeEncoder again = new NormalOpTimeEncoder(week.ToString());
            Assert.True(again.GetIsInTimeSelection(1, 3));
            Assert.False(again[1, 4]);
        }

        [Fact]
        public void HelpersGiveSafeValuesForEmptyOrBadInput()
        {
            Assert.Equal(0, Utils.SafeConvertToDouble(""));
            Assert.Equal(0, Utils.SafeConvertToDouble("abc"));
            Assert.Equal("", new Utils().EncryptStr("key", ""));
            Assert.Equal("", new StockEx().GetData("", "pass", "saltsalt", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256));
            // Input with two fields instead of seven is not padded from what it gives; the encoder
            // falls back to seven clear days.
            Assert.Equal("0x0,0x0,0x0,0x0,0x0,0x0,0x0,", new NormalOpTimeEncoder("ff,ff").ToString());
        }

        [Fact]
        public void C23_SettingsSnapshotIsWrittenAndReadBack()
        {
            TestData.Fresh();
            string path = Config.DataFolder + "snapshot.xml";
            ESECSettings_400 snapshot = new ESECSettings_400();
            snapshot.XmlFiles.Add(new XMLFileInfo { RelativeName = "toolcfg_users.xml", XmlData = "<ESECConfiguration />" });
            Serializer serializer = new Serializer();
            Assert.Equal(1, serializer.Serialize(snapshot, path));

            ESECSettings_400 read = (ESECSettings_400)serializer.DeSerialize(typeof(ESECSettings_400), path);
            // Version is not set above, so 4.0 is the value the snapshot class carries by itself.
            Assert.Equal("4.0", read.Version);
            Assert.Equal("toolcfg_users.xml", read.XmlFiles[0].RelativeName);
            Assert.Equal("<ESECConfiguration />", read.XmlFiles[0].XmlData);
        }

        [Fact]
        public void SerializerReportsFailuresByItsResult()
        {
            TestData.Fresh();
            Serializer serializer = new Serializer();
            string path = Config.DataFolder + "snapshot.xml";
            Assert.Null(serializer.DeSerialize(typeof(ESECSettings_400), path));
            Assert.Equal(-1, serializer.Serialize(null, path));
            // A file that holds a different settings class makes DeSerialize return null rather
            // than an object of the wrong type.
            serializer.Serialize(new ESECSettings_300(), path);
            Assert.Null(serializer.DeSerialize(typeof(ESECSettings_400), path));
        }
    }
}
