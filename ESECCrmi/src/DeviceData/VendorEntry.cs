/*
 * Pairs a vendor id with a vendor name as two settable strings, both null until assigned.
 */
namespace ESECCrmi.DeviceData
{
    public class VendorEntry
    {
        /// <summary>
        /// Nothing in this class ties this id to DeviceEntry.VendorId.
        /// </summary>
        private string vendorId;
        private string vendorName;

        public string VendorId
        {
            get
            {
                return vendorId;
            }
            set
            {
                vendorId = value;
            }
        }

        public string VendorName
        {
            get
            {
                return vendorName;
            }
            set
            {
                vendorName = value;
            }
        }
    }
}
