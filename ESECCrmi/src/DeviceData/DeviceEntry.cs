/*
 * Holds one device's ids, description, vendor id, serial, hardware id, numeric category and ports
 * string as settable properties. Nothing is converted or checked here.
 */
#region / Using Directives 


#endregion

namespace ESECCrmi.DeviceData
{
    /// <summary>
    /// A structure that holds device data
    /// </summary>
    public class DeviceEntry
    {
        private string m_deviceId;
        private string m_deviceDescr;
        private string m_vendorId;
        /// <summary>
        /// Kept apart from m_deviceId, so DeviceId can be changed while this value stays as it was
        /// set.
        /// </summary>
        private string m_originalDeviceId;
        private string m_serial;
        /// <summary>
        /// The only non-string field: it reads 0 until set, while the string fields read null.
        /// </summary>
        private int m_deviceCategory;
        /// <summary>
        /// A single string; no splitting or parsing of ports happens in this class.
        /// </summary>
        private string m_devicePorts;
        private string m_hardwareId;

        public string DeviceId
        {
            get
            {
                return m_deviceId;
            }
            set
            {
                m_deviceId = value;
            }
        }

        public string DeviceDescr
        {
            get
            {
                return m_deviceDescr;
            }
            set
            {
                m_deviceDescr = value;
            }
        }

        public string VendorId
        {
            get
            {
                return m_vendorId;
            }
            set
            {
                m_vendorId = value;
            }
        }

        public string OriginalDeviceId
        {
            get
            {
                return m_originalDeviceId;
            }
            set
            {
                m_originalDeviceId = value;
            }
        }

        public string Serial
        {
            get
            {
                return m_serial;
            }
            set
            {
                m_serial = value;
            }
        }

        public string HardwareId
        {
            get
            {
                return m_hardwareId;
            }
            set
            {
                m_hardwareId =  value;   
            }
        }

        public int DeviceCategory
        {
            get
            {
                return m_deviceCategory;
            }
            set
            {
                m_deviceCategory = value;
            }
        }

        public string DevicePorts
        {
            get
            {
                return m_devicePorts;
            }
            set
            {
                m_devicePorts = value;
            }
        }
    }
}
