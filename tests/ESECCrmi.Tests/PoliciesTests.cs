/*
 * Covers the policy list (Policies) and each policy's own settings file (PolicySettings). Policy
 * edits are wrapped in Begin and then Commit or Cancel, and a new instance shows what reached
 * disk. A policy's settings file is named from its GUID with the hyphens removed: it is gone after
 * RemovePolicy and Commit, and still present after Cancel. The PolicySettings tests build users,
 * ports, categories and devices, save them, and read them back through a fresh instance. They also
 * check reload over a malformed file, copying from another policy, and the refusals for duplicates
 * and unknown names.
 */
using System;
using System.IO;
using ESECCrmi.DeviceData;
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class PoliciesTests
    {
        /// <summary>
        /// Rebuilds the settings file path the same way the code is expected to. The path is
        /// Config.PoliciesFolder, then the GUID with hyphens removed, then .xml, with backslashes
        /// turned into the platform separator as Lay does. For example, GUID ab-12 gives the folder
        /// followed by ab12.xml.
        /// </summary>
        static string SettingsFile(string policyGuid)
        {
            return (Config.PoliciesFolder + policyGuid.Replace("-", "") + ".xml").Replace('\\', Path.DirectorySeparatorChar);
        }

        [Fact]
        public void C4_PoliciesAreAddedFoundWalkedAndRemovedWithTheirSettingsFile()
        {
            TestData.Fresh();
            Policies policies = new Policies();
            policies.Begin();
            Assert.Equal(1, policies.AddPolicy("Office"));
            Assert.Equal(1, policies.AddPolicy("Lab"));
            policies.Commit();

            Policies read = new Policies();
            // PolicyNameExists maps a name to its GUID and PolicyIdExists maps the GUID back to
            // the name. Both give an empty string for unknown input, as UnknownPoliciesAreNotFound
            // shows.
            string office = read.PolicyNameExists("Office");
            Assert.Equal("Office", read.PolicyIdExists(office));
            // With two policies, MoveNextPolicy succeeds exactly once after MoveFirstPolicy.
            Assert.True(read.MoveFirstPolicy());
            Assert.Equal(office, read.GetProperty("policyGUID"));
            Assert.True(read.MoveNextPolicy());
            Assert.False(read.MoveNextPolicy());

            read.Begin();
            Assert.True(read.MoveToPolicy("Office"));
            read.SetProperty("checksum", "42");
            string lab = read.PolicyNameExists("Lab");
            // Lab's settings file is created here so that the removal below can be seen to delete
            // it.
            Assert.True(new PolicySettings(lab).Save());
            Assert.True(File.Exists(SettingsFile(lab)));
            Assert.Equal(1, read.RemovePolicy("Lab"));
            read.Commit();

            Policies after = new Policies();
            // After Commit the removed policy is missing from a new instance and its file is
            // missing from disk. The checksum set on Office in the same transaction is kept.
            Assert.Equal("", after.PolicyNameExists("Lab"));
            Assert.False(File.Exists(SettingsFile(lab)));
            Assert.True(after.MoveToPolicy("Office"));
            Assert.Equal("42", after.GetProperty("checksum"));
        }

        [Fact]
        public void C4_CancelDropsTheEditsAndKeepsTheRemovedPolicysSettingsFile()
        {
            TestData.Fresh();
            Policies policies = new Policies();
            policies.Begin();
            policies.AddPolicy("Office");
            policies.Commit();
            string office = policies.PolicyNameExists("Office");
            Assert.True(new PolicySettings(office).Save());

            policies.Begin();
            Assert.Equal(1, policies.AddPolicy("Lab"));
            Assert.Equal(1, policies.RemovePolicy("Office"));
            // Cancel drops both the added Lab and the removal of Office, and Office's settings
            // file survives. The empty Begin and Commit that follow write whatever state is left
            // after Cancel, so the read-back shows that Cancel did not leave the edits in memory.
            policies.Cancel();
            Assert.True(File.Exists(SettingsFile(office)));
            policies.Begin();
            policies.Commit();

            Policies read = new Policies();
            Assert.Equal("", read.PolicyNameExists("Lab"));
            Assert.Equal(office, read.PolicyNameExists("Office"));
        }

        [Fact]
        public void UnknownPoliciesAreNotFound()
        {
            TestData.Fresh();
            Policies policies = new Policies();
            // Before any policy exists MoveFirstPolicy is false; RemovePolicy on an unknown name
            // returns -1.
            Assert.False(policies.MoveFirstPolicy());
            Assert.Equal(-1, policies.RemovePolicy("None"));
            Assert.Equal("", policies.PolicyNameExists("None"));
            Assert.Equal("", policies.PolicyIdExists("no-guid"));
            Assert.False(policies.MoveToPolicy("None"));
            policies.AddPolicy("Office");
            Assert.True(policies.MoveFirstPolicy());
            // An attribute that the policy node does not have reads as an empty string.
            Assert.Equal("", policies.GetProperty("noSuchAttribute"));
        }

        [Fact]
        public void C5_PolicySettingsKeepNodesUsersCategoriesPortsAndDevices()
        {
            TestData.Fresh();
            string guid = Guid.NewGuid().ToString();
            PolicySettings settings = new PolicySettings(guid);
            // An empty path selects the root node. Its guid attribute already holds the GUID given
            // to the constructor, before anything is saved.
            Assert.True(settings.SelectNode(""));
            Assert.Equal(guid, settings.GetNodeProperty("guid"));
            Assert.True(settings.SelectNode("LogonCredentials"));
            Assert.True(settings.SetNodeProperty("user", "admin"));
            Assert.True(settings.SelectNode("ControlledPorts"));
            // AddSubNode adds a Port under ControlledPorts and makes it the current sub node, so
            // SetSubNodeProperty sets the id on that Port.
            Assert.True(settings.AddSubNode("ControlledPorts", "Port"));
            settings.SetSubNodeProperty("id", "4");
            // AddNewUser makes alice the current user, and the category, port and device calls
            // that follow attach to her.
            Assert.True(settings.AddNewUser("alice"));
            Assert.True(settings.AddNewUserDeviceCategory("3"));
            settings.SetUserDeviceCategoryProperty("access", "1");
            Assert.True(settings.AddNewUserPort("7"));
            Assert.True(settings.AddNewUserDevice(new PolicySettingsDeviceEntry
            {
                DeviceId = "dev1", DeviceDescr = "Stick", VendorId = "v1", OriginalDeviceId = "o1", Serial = "s",
                HardwareId = "h", DeviceCategory = 3, DevicePorts = "1;3", Priority = 1, ReadAccess = 2, WriteAccess = 0
            }));
            Assert.True(settings.Save());

            PolicySettings read = new PolicySettings(guid);
            Assert.True(read.SelectNode("LogonCredentials"));
            Assert.Equal("admin", read.GetNodeProperty("user"));
            Assert.True(read.SelectNode("ControlledPorts"));
            Assert.True(read.MoveFirstSubNode("Port"));
            Assert.Equal("4", read.GetSubNodeProperty("id"));
            // GetUserIndex gives the index that MoveToUser expects; alice is the only user, so her
            // index is 0.
            Assert.True(read.MoveToUser(read.GetUserIndex("alice")));
            Assert.True(read.MoveFirstUserDeviceCategory());
            Assert.Equal("1", read.GetUserDeviceCategoryProperty("access"));
            Assert.True(read.MoveFirstUserPort());
            Assert.Equal("7", read.GetUserPortProperty("id"));
            Assert.Equal(1, read.UserDeviceNodesCount());
            Assert.Equal("1;3", read.GetFirstUserDevice().DevicePorts);
            // A device is found by vendor id plus original device id, and the result is its
            // DeviceId.
            Assert.Equal("dev1", read.DeviceExists("v1", "o1"));
            // UpdateUserDevice finds the device by DeviceId and writes the new priority and access
            // values. WriteAccess changes from 0 to 1, which GetUserDevice(0) then confirms.
            Assert.True(read.UpdateUserDevice(new PolicySettingsDeviceEntry { DeviceId = "dev1", Priority = 2, ReadAccess = 1, WriteAccess = 1 }));
            Assert.Equal(1, read.GetUserDevice(0).WriteAccess);
            Assert.True(read.RemoveUserDevice("dev1"));
            Assert.Null(read.GetFirstUserDevice());
        }

        [Fact]
        public void C5_AHalfWrittenPolicyFileLeavesTheLoadedPolicyInPlace()
        {
            TestData.Fresh();
            string guid = Guid.NewGuid().ToString();
            PolicySettings settings = new PolicySettings(guid);
            Assert.True(settings.AddNewUser("alice"));
            Assert.True(settings.Save());
            // The saved file is replaced by a truncated document and its write time is moved a
            // minute ahead, so it is newer than the save. Alice still being at index 0 after
            // Reload shows that a load which fails to parse keeps the document already loaded.
            File.WriteAllText(SettingsFile(guid), "<ESECConfiguration><Policy>");
            File.SetLastWriteTime(SettingsFile(guid), DateTime.Now.AddMinutes(1));
            settings.Reload();
            Assert.Equal(0, settings.GetUserIndex("alice"));
        }

        [Fact]
        public void C5_CopyPolicySettingsTakesTheSourceUnderItsOwnGuid()
        {
            TestData.Fresh();
            string source = Guid.NewGuid().ToString();
            string target = Guid.NewGuid().ToString();
            PolicySettings src = new PolicySettings(source);
            src.AddNewUser("bob");
            src.Save();

            PolicySettings dst = new PolicySettings(target);
            dst.AddNewUser("carol");
            // The copy replaces everything dst held: carol, added only in memory, is gone and bob
            // from the saved source is present. The root guid still reads as the target GUID, not
            // the source's.
            Assert.True(dst.CopyPolicySettings(source));
            Assert.Equal(0, dst.GetUserIndex("bob"));
            Assert.Equal(-1, dst.GetUserIndex("carol"));
            dst.SelectNode("");
            Assert.Equal(target, dst.GetNodeProperty("guid"));
        }

        [Fact]
        public void PolicySettingsRefuseDuplicatesAndUnknowns()
        {
            TestData.Fresh();
            PolicySettings settings = new PolicySettings(Guid.NewGuid().ToString());
            // Copying fails both for an empty GUID and for a GUID that has no saved settings file.
            Assert.False(settings.CopyPolicySettings(""));
            Assert.False(settings.CopyPolicySettings(Guid.NewGuid().ToString()));
            Assert.False(settings.SelectNode("NoSuchNode"));
            Assert.Equal(-1, settings.GetUserIndex("alice"));
            Assert.True(settings.AddNewUser("alice"));
            Assert.False(settings.AddNewUser("alice"));
            Assert.True(settings.AddNewUserPort("7"));
            Assert.False(settings.AddNewUserPort("7"));
            // Removing a port the user lacks returns false, as does updating a device that does
            // not exist.
            Assert.False(settings.RemoveUserPort("8"));
            Assert.False(settings.UpdateUserDevice(new PolicySettingsDeviceEntry { DeviceId = "none" }));
            Assert.False(settings.RemoveUser("bob"));
            Assert.True(settings.RemoveUser("alice"));
            // After alice, the only user, is removed, MoveFirstUser finds nothing.
            Assert.False(settings.MoveFirstUser());
        }
    }
}
