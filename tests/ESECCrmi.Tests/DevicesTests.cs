/*
 * Checks Devices, which keeps devices and vendors in memory until Save and has a selected vendor
 * that limits which devices the device methods see. Reload is checked for keeping that selection
 * and for getting past an unreadable file. Devices_old is checked against a minimal devices file.
 */
using System.Threading;
using ESECCrmi.DeviceData;
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class DevicesTests
    {
        static DeviceEntry Device(string id, string vendor)
        {
            // OriginalDeviceId is "o-" plus the id, so GetDeviceOriginal("o-d1") below finds d1.
            return new DeviceEntry { DeviceId = id, VendorId = vendor, OriginalDeviceId = "o-" + id, DeviceDescr = "Stick", DevicePorts = "1" };
        }

        [Fact]
        public void C6_DevicesAndVendorsAreSavedAndListedByVendor()
        {
            TestData.Fresh();
            Devices devices = new Devices();
            Assert.Null(devices.GetFirstVendor());
            Assert.True(devices.AddNewVendor(new VendorEntry { VendorId = "v1", VendorName = "Acme" }));
            Assert.True(devices.AddNewDevice(Device("d1", "v1")));
            // d2 has no vendor; it is listed after selecting GetEmptyVendorsStr, not under v1.
            Assert.True(devices.AddNewDevice(Device("d2", "")));
            devices.Save();

            Devices read = new Devices();
            Assert.Equal("Acme", read.GetFirstVendor().VendorName);
            Assert.Null(read.GetNextVendor());
            Assert.True(read.SelectVendor("v1"));
            Assert.Equal("d1", read.GetFirstDevice().DeviceId);
            Assert.Null(read.GetNextDevice());
            Assert.True(read.SelectVendor(read.GetEmptyVendorsStr));
            Assert.Equal("d2", read.GetFirstDevice().DeviceId);
            DeviceEntry changed = Device("d2", "");
            changed.DeviceDescr = "Printer";
            Assert.True(read.UpdateCurrentDevice(changed));
            Assert.True(read.SelectVendor(""));
            Assert.Equal("d1", read.GetDeviceOriginal("o-d1").DeviceId);
            Assert.True(read.DeleteDevice("d1"));
            Assert.NotNull(read.GetVendor("v1"));
            // UpdateCurrentVendor gets an entry with no id, yet v1 is renamed, so v1 is the
            // current vendor at this point.
            Assert.True(read.UpdateCurrentVendor(new VendorEntry { VendorName = "Acme Ltd" }));
            read.Save();

            Devices after = new Devices();
            Assert.Equal("Printer", after.GetDevice("d2").DeviceDescr);
            Assert.Null(after.GetDevice("d1"));
            // HasDevices is false once v1's only device is deleted; the vendor itself stays until
            // DeleteVendor, which acts here without a Save.
            Assert.False(after.HasDevices("v1"));
            Assert.Equal("Acme Ltd", after.GetVendor("v1").VendorName);
            Assert.True(after.DeleteVendor("v1"));
            Assert.Null(after.GetVendor("v1"));
        }

        [Fact]
        public void DevicesOutsideTheSelectedVendorAreNotFound()
        {
            TestData.Fresh();
            Devices devices = new Devices();
            devices.AddNewDevice(Device("d1", "v1"));
            devices.AddNewDevice(Device("d2", "v2"));
            Assert.True(devices.SelectVendor("v2"));
            // With v2 selected, d1 of v1 is neither found nor deleted, while HasDevices still
            // checks v1 whatever vendor is selected.
            Assert.Null(devices.GetDevice("d1"));
            Assert.False(devices.DeleteDevice("d1"));
            Assert.False(devices.DeleteVendor("v9"));
            Assert.True(devices.HasDevices("v1"));
        }

        [Fact]
        public void ReloadKeepsTheVendorFilterAndSurvivesABadFile()
        {
            TestData.Fresh();
            Devices devices = new Devices();
            devices.AddNewDevice(Device("d1", "v1"));
            devices.AddNewDevice(Device("d2", "v2"));
            devices.Save();
            Devices read = new Devices();
            Assert.True(read.SelectVendor("v1"));
            Thread.Sleep(20);
            devices.Save();
            // Reload runs after a second save, and the asserts require the v1 selection to hold
            // across it: d1 first and nothing after.
            read.Reload();
            Assert.True(read.SelectVendor("v1"));
            Assert.Equal("d1", read.GetFirstDevice().DeviceId);
            Assert.Null(read.GetNextDevice());

            Thread.Sleep(20);
            Lay.File(Config.DevicesXml, "<bad");
            // The devices file now holds "<bad". Reload must not throw, and the Save after it
            // still writes d2, so the entries loaded before the bad file are kept.
            read.Reload();
            read.Save();
            Assert.NotNull(new Devices().GetDevice("d2"));
        }

        [Fact]
        public void OldDeviceListShowsUnsavedEdits()
        {
            TestData.Fresh();
            Lay.File(Config.DevicesXml, "<ESECConfiguration><Devices /><Vendors /></ESECConfiguration>");
            Devices_old devices = new Devices_old();
            // Devices_old lists d1 right after InsertDevice, with no Save.
            Assert.Equal(1, devices.InsertDevice(Device("d1", "v1")));
            Assert.Equal("d1", devices.GetFirstDevice("").DeviceId);
        }
    }
}
