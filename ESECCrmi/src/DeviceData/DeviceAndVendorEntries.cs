/*
 * Holds a list of device entries and a list of vendor entries behind plain get/set properties.
 * Both lists stay null until a caller assigns them.
 */
using System.Collections.Generic;
using GfiLogging;

namespace ESECCrmi.DeviceData
{
  public class DeviceAndVendorEntries
  {
    private List<DeviceEntry> deviceEntry;
    private List<VendorEntry> vendorEntry;

    public List<DeviceEntry> DeviceEntries
    {
      get { return deviceEntry; }
      set { deviceEntry = value; }
    }

    public List<VendorEntry> VendorEntries
    {
      get { return vendorEntry; }
      set { vendorEntry = value; }
    }
  }
}
