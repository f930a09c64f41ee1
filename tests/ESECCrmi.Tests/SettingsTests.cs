/*
 * Checks the classes in ESECCrmi.Settings by setting values, saving, and reading them back through
 * new instances. Lay is used to damage, replace or remove the backing files so that each class's
 * reaction can be checked. Database settings must not show the server name in the file text, must
 * not overwrite a damaged file, and accept no values when their file is missing. In these tests
 * users and groups are found by name ignoring case when the second argument is true, and by id
 * when it is false. Texts that are not set read as empty strings rather than null.
 */
using ESECCrmi.Settings;
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void C11_DatabaseSettingsAreKeptEncrypted()
        {
            TestData.Fresh();
            DatabaseSettings db = new DatabaseSettings();
            Assert.Equal("", db.GetProperty("ServerName"));
            db.SetProperty("ServerName", "sql1");
            db.SetProperty("DatabaseName", "esec");
            db.Save();
            // The only check on the encryption is that the plain server name does not appear
            // anywhere in the saved file's text.
            Assert.DoesNotContain("sql1", Lay.Read(Config.DbSettingsXml));

            DatabaseSettings read = new DatabaseSettings();
            Assert.Equal("sql1", read.GetProperty("ServerName"));
            Assert.Equal("esec", read.GetProperty("DatabaseName"));
        }

        [Fact]
        public void C11_ADamagedDatabaseSettingsFileIsNotOverwritten()
        {
            TestData.Fresh();
            string whole = Lay.Read(Config.DbSettingsXml);
            // Keeping the first half of the file leaves it unreadable. Save on an instance loaded
            // from that file must leave the damaged text exactly as it was.
            string damaged = whole.Substring(0, whole.Length / 2);
            Lay.File(Config.DbSettingsXml, damaged);
            new DatabaseSettings().Save();
            Assert.Equal(damaged, Lay.Read(Config.DbSettingsXml));
        }

        [Fact]
        public void MissingDatabaseSettingsReadAsNotConfigured()
        {
            TestData.Fresh();
            Lay.Remove(Config.DbSettingsXml);
            DatabaseSettings db = new DatabaseSettings();
            // With the file removed, SetProperty has no lasting effect and GetProperty still reads
            // an empty string.
            db.SetProperty("ServerName", "sql1");
            Assert.Equal("", db.GetProperty("ServerName"));
        }

        [Fact]
        public void C12_LicenceKeyIsStoredAndReadBack()
        {
            TestData.Fresh();
            Licensing licensing = new Licensing();
            Assert.Equal("", licensing.GetLicenseKey());
            // SetLicenseKey returns 1 when the key is stored. With the licensing file removed, the
            // same call returns 0.
            Assert.Equal(1, licensing.SetLicenseKey("TEST-KEY"));
            Assert.Equal("TEST-KEY", new Licensing().GetLicenseKey());

            Lay.Remove(Config.LicensingXml);
            Assert.Equal(0, new Licensing().SetLicenseKey("TEST-KEY"));
        }

        [Fact]
        public void TheLicenceCheckStaysInForce()
        {
            // A validator built from the test key must report not valid and expired, and
            // InitializeEx must return 0. The test stays green only while that key is refused.
            General.LicenseValidator validator = new General.LicenseValidator("TEST-KEY");
            Assert.False(validator.IsValid);
            Assert.True(validator.IsExpired);
            Assert.Equal(0, validator.InitializeEx());
        }

        [Fact]
        public void C13_AlertingOptionsAndMailServersAreSaved()
        {
            TestData.Fresh();
            Alerting alerting = new Alerting();
            Assert.True(alerting.SetProperty("Sender", "esec@example.com"));
            // AddMailServer returns the new server's number: 1, then 2. Host was set while server
            // 1 was current. RemoveMailServer removes the current server, 2, which is why the
            // server read back is smtp1.
            Assert.Equal(1, alerting.AddMailServer());
            alerting.SetMailServerProperty("Host", "smtp1");
            Assert.Equal(2, alerting.AddMailServer());
            Assert.True(alerting.RemoveMailServer());
            Assert.True(alerting.Save());

            Alerting read = new Alerting();
            Assert.Equal("esec@example.com", read.GetProperty("Sender"));
            Assert.Equal(1, read.MailServersCount());
            Assert.Equal(1, read.MoveFirstMailServer());
            Assert.Equal("smtp1", read.GetMailServerProperty("Host"));
            // Past the last server MoveNextMailServer returns -1. MoveToMailServer(2) fails
            // because 2 was removed.
            Assert.Equal(-1, read.MoveNextMailServer());
            Assert.False(read.MoveToMailServer(2));
            // The number 2 of the removed server is not reused: the next server gets 3 although
            // only one exists.
            Assert.Equal(3, read.AddMailServer());
        }

        [Fact]
        public void C14_LoggingAdvancedGeneralCustomAndModuleSettingsAreSaved()
        {
            TestData.Fresh();
            LoggingSettings logging = new LoggingSettings();
            logging.SetLoggingProperty("Enabled", "1");
            Assert.True(logging.Save());
            AdvancedSettings advanced = new AdvancedSettings();
            advanced.SetProperty("CommunicationPort", "1116");
            Assert.True(advanced.Save());
            GeneralSettings general = new GeneralSettings();
            // GeneralSettings is written only by Commit after Begin;
            // GeneralSettingsSaveOnlyOnCommitAfterBegin checks the other paths.
            general.Begin();
            general.SetProperty("AutoUpdate", "1");
            general.Commit();
            CustomMessages custom = new CustomMessages();
            custom.SetProperty("Blocked", "show", "1");
            custom.SetText("Title", "Access denied");
            Assert.True(custom.Save());
            // SetModule needs an Agent element in the file, so a minimal file holding one is laid
            // down first.
            Lay.File(Config.MiscellaneousXml, "<ESECConfiguration Version=\"4.0\"><Agent /></ESECConfiguration>");
            Miscellaneous misc = new Miscellaneous();
            Assert.True(misc.SetModule("Agent"));
            misc.SetProperty("Timeout", "30");
            Assert.True(misc.Save());

            Assert.Equal("1", new LoggingSettings().GetLoggingProperty("Enabled"));
            Assert.Equal("1116", new AdvancedSettings().GetProperty("CommunicationPort"));
            Assert.Equal("1", new GeneralSettings().GetProperty("AutoUpdate"));
            CustomMessages customRead = new CustomMessages();
            Assert.Equal("1", customRead.GetProperty("Blocked", "show"));
            Assert.Equal("Access denied", customRead.GetText("Title"));
            Miscellaneous miscRead = new Miscellaneous();
            Assert.True(miscRead.SetModule("Agent"));
            Assert.Equal("30", miscRead.GetProperty("Timeout"));
        }

        [Fact]
        public void GeneralSettingsSaveOnlyOnCommitAfterBegin()
        {
            TestData.Fresh();
            // Cancel drops the pending AutoUpdate both in memory and on disk. The Commit right
            // after it has no Begin before it and saves nothing, so both reads give an empty
            // string.
            GeneralSettings general = new GeneralSettings();
            general.Begin();
            general.SetProperty("AutoUpdate", "1");
            general.Cancel();
            general.Commit();
            Assert.Equal("", new GeneralSettings().GetProperty("AutoUpdate"));
            Assert.Equal("", general.GetProperty("AutoUpdate"));
            // An empty Begin and Commit also leaves the value unset.
            general.Begin();
            general.Commit();
            Assert.Equal("", new GeneralSettings().GetProperty("AutoUpdate"));
        }

        [Fact]
        public void ReloadReadsTheNewModuleValuesAndKeepsUsersOverAMalformedFile()
        {
            TestData.Fresh();
            Lay.File(Config.MiscellaneousXml, "<ESECConfiguration><Agent><Timeout>10</Timeout></Agent></ESECConfiguration>");
            Miscellaneous misc = new Miscellaneous();
            Assert.True(misc.SetModule("Agent"));
            Users users = new Users();
            users.AddNewUser("Alice");
            Assert.True(users.Save());
            // The 50 ms sleep separates the first write of the Miscellaneous file from the second
            // one made before Reload.
            System.Threading.Thread.Sleep(50);
            Lay.File(Config.MiscellaneousXml, "<ESECConfiguration><Agent><Timeout>20</Timeout></Agent></ESECConfiguration>");
            // The users file is cut to unclosed elements. Reload must then keep Alice from the
            // earlier load, while misc picks up Timeout 20 from its rewritten file.
            Lay.File(Config.UsersXml, "<ESECConfiguration><Users><User>");
            misc.Reload();
            users.Reload();

            Assert.Equal("20", misc.GetProperty("Timeout"));
            misc.SetProperty("Timeout", "30");
            Assert.True(misc.Save());
            // Save after Reload writes into the newly loaded document, so the file now holds 30.
            Assert.Contains("30", Lay.Read(Config.MiscellaneousXml));
            Assert.NotEqual("", users.UserExists("alice", true));
        }

        [Fact]
        public void MissingSettingsReadAsEmpty()
        {
            TestData.Fresh();
            Assert.Equal("", new LoggingSettings().GetLoggingProperty("Enabled"));
            Assert.Equal("", new AdvancedSettings().GetProperty("CommunicationPort"));
            Assert.Equal("", new CustomMessages().GetText("Title"));
            Miscellaneous misc = new Miscellaneous();
            // An unknown module is refused, and with no module selected GetProperty reads an empty
            // string.
            Assert.False(misc.SetModule("NoSuchModule"));
            Assert.Equal("", misc.GetProperty("Timeout"));
        }

        [Fact]
        public void C15_ConsoleUsersAreAddedFoundAndRemoved()
        {
            TestData.Fresh();
            Users users = new Users();
            Assert.True(users.AddNewUser("Alice"));
            users.SetUserProperty("LoginSettings", "Enabled", "Yes");
            // A null property name is accepted and round-trips its value, as the read with null
            // below shows.
            users.SetUserProperty("TimeSettings", null, "13:00");
            Assert.True(users.AddNewUser("Bob"));
            Assert.True(users.Save());

            Users read = new Users();
            // UserExists returns the user's id, which MoveToUser takes with false as its second
            // argument.
            string alice = read.UserExists("alice", true);
            Assert.NotEqual("", alice);
            Assert.True(read.MoveToUser(alice, false));
            Assert.Equal("Yes", read.GetUserProperty("LoginSettings", "Enabled"));
            Assert.Equal("13:00", read.GetUserProperty("TimeSettings", null));
            read.SetUserProperty("General", "name", "Alicia");
            // Renaming through the name property of General updates the lookup, so ALICIA, in a
            // different case, finds the same id.
            Assert.Equal(alice, read.UserExists("ALICIA", true));
            Assert.True(read.RemoveUser("Bob", true));
            Assert.Equal("", read.UserExists("bob", true));
        }

        [Fact]
        public void UserNamesWithQuotesAreFoundAndUnknownUsersAreNot()
        {
            TestData.Fresh();
            Users users = new Users();
            // The name holds both an apostrophe and double quotes and must still be found, moved
            // to and removed by name.
            string name = "O'Neil \"Jr\"";
            users.AddNewUser(name);
            Assert.NotEqual("", users.UserExists(name, true));
            Assert.True(users.MoveToUser(name, true));
            Assert.Equal("", users.UserExists("nobody", true));
            Assert.False(users.MoveToUser("nobody", true));
            Assert.False(users.RemoveUser("nobody", false));
            Assert.True(users.RemoveUser(name, true));
            Assert.False(users.MoveFirstUser());
        }

        [Fact]
        public void C16_GroupsKeepTheirUsers()
        {
            TestData.Fresh();
            Groups groups = new Groups();
            Assert.True(groups.AddGroup("Admins"));
            Assert.True(groups.AddUser("u1"));
            Assert.True(groups.AddGroup("Staff"));
            Assert.True(groups.AddUser("u1"));
            Assert.True(groups.AddUser("u2"));
            Assert.True(groups.Save());

            Groups read = new Groups();
            string admins = read.GroupExists("admins", true);
            string staff = read.GroupExists("Staff", true);
            // Group ids come back in the order the groups were added; u1 was added to Admins first
            // and then to Staff.
            Assert.Equal(new[] { admins, staff }, read.GetGroupsForUser("u1"));
            Assert.True(read.MoveToGroup("Staff", true));
            Assert.True(read.MoveFirstUser());
            Assert.Equal("u1", read.GetUserId());
            Assert.True(read.MoveNextUser());
            Assert.Equal("u2", read.GetUserId());
            // After u1 is removed from every group, GetGroupsForUser returns an empty collection
            // rather than null.
            Assert.True(read.RemoveUserFromAllGroups("u1"));
            Assert.Empty(read.GetGroupsForUser("u1"));
            read.SetGroupProperty("name", "Team");
            // Setting the name property renames the group, and the case-insensitive lookup then
            // finds it as team.
            Assert.Equal(staff, read.GroupExists("team", true));
            Assert.True(read.RemoveGroup(admins, false));
            Assert.Equal("", read.GroupExists("Admins", true));
        }

        [Fact]
        public void RemoveAllUsersRemovesOnlyTheGroupsUsers()
        {
            TestData.Fresh();
            // Besides its two User children the group holds the text Administrators.
            // RemoveAllUsers must remove only the User elements, and GetGroupProperty(null) still
            // returns that text.
            Lay.File(Config.GroupsXml, "<ESECConfiguration Version=\"4.0\"><Groups><Group id=\"g1\" name=\"Admins\" nameString=\"admins\">" +
                "Administrators<User id=\"u1\" /><User id=\"u2\" /></Group></Groups></ESECConfiguration>");
            Groups groups = new Groups();
            Assert.True(groups.MoveToGroup("g1", false));
            Assert.True(groups.RemoveAllUsers());
            Assert.Equal(0, groups.UserNodesCount());
            Assert.Equal("Administrators", groups.GetGroupProperty(null));
        }

        [Fact]
        public void GroupsRefuseDuplicateAndUnknownMembers()
        {
            TestData.Fresh();
            Groups groups = new Groups();
            // With no group selected UserNodesCount returns -1, not 0.
            Assert.Equal(-1, groups.UserNodesCount());
            Assert.False(groups.MoveToGroup("Admins", true));
            groups.AddGroup("Admins");
            groups.AddUser("u1");
            Assert.False(groups.AddUser("u1"));
            Assert.False(groups.RemoveUser("u9"));
            Assert.False(groups.RemoveGroup("admins", true));
            // An id lookup with an unknown id returns an empty string.
            Assert.Equal("", groups.GroupExists("no-id", false));
        }

        [Fact]
        public void C17_UpdateOptionsAreSaved()
        {
            TestData.Fresh();
            Updates updates = new Updates();
            Assert.Equal("", updates.GetProperty("AutoUpdate"));
            Assert.True(updates.SetProperty("AutoUpdate", "1"));
            Assert.True(updates.SetProperty("AutoUpdate", "0"));
            // SetProperty returns false for a path that does not exist. A second set on an
            // existing path overwrites the first, which is why the value read back is 0.
            Assert.False(updates.SetProperty("Missing/Nested", "1"));
            Assert.True(updates.Save());
            Assert.Equal("0", new Updates().GetProperty("AutoUpdate"));
        }
    }
}
