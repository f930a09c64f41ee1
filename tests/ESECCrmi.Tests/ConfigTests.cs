/*
 * Checks that Config derives every data path from crmiini.xml beside the ESECCrmi assembly and
 * that each data file a job reads exists after TestData.Fresh. It also checks that CRMIIni reads
 * single properties, giving an empty string for a node that is absent.
 */
using System.IO;
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void C1_EveryDataPathComesFromCrmiIniBesideTheDll()
        {
            TestData.Fresh();
            string dllFolder = Path.GetDirectoryName(typeof(Config).Assembly.Location);
            // Config builds paths with backslashes and ends folders with one, so the expected
            // values are built the same way; only the file check below turns them into the
            // platform's separator.
            Assert.Equal(dllFolder + "\\", Config.ProgramFolder);
            Assert.Equal(dllFolder + "\\Data\\", Config.DataFolder);
            Assert.Equal(Config.DataFolder + "Policies\\", Config.PoliciesFolder);
            Assert.Equal(Config.DataFolder + "General\\branding.xml", Config.BrandingXml);
            Assert.Equal("SOFTWARE\\Security\\", Config.RegistryPath);

            // every file a job reads ships with the library (msgstorage.dat is made on first use)
            string[] shipped =
            {
                Config.DeploymentXml, Config.DevicesXml, Config.LicensingXml, Config.AlertsXml,
                Config.PoliciesXml, Config.UpdatesXml, Config.BrandingXml, Config.ModuleStringsXml,
                Config.DbSettingsXml, Config.ShadowingXml, Config.BeepingXml, Config.AlertingXml,
                Config.UsersXml, Config.GroupsXml, Config.LoggingSettingsXml, Config.CustomMessagesXml,
                Config.AdvancedSettingsXml, Config.GeneralSettingsXml, Config.ComputersXml,
                Config.MiscellaneousXml, Config.StatusMonitorXml, Config.NotifyXml, Config.AccessCodesXml,
                Config.QueryBuilderXml, Config.QueryFiltersXml, Config.HelpTopicsXml, Config.DetectedComputersXml
            };
            foreach (string path in shipped)
                Assert.True(File.Exists(path.Replace('\\', Path.DirectorySeparatorChar)), path);
        }

        [Fact]
        public void CRMIIniGivesEmptyForAMissingNodeAndPutsTheDllFolderForHomeFolder()
        {
            // No TestData.Fresh here: CRMIIni reads crmiini.xml beside the DLL, which Fresh does
            // not lay.
            CRMIIni ini = new CRMIIni();
            Assert.Equal("", ini.GetProperty("NoSuchNode"));
            Assert.Equal("0", ini.GetProperty("Debug"));
            // LogDir is expected as a full path under the program folder, ending in a backslash.
            Assert.Equal(Config.ProgramFolder + "Logs\\", ini.GetProperty("LogDir"));
        }
    }
}
