/*
 * Carries the settings of one device within a policy as eleven public read/write properties, each
 * a direct wrapper around one private field with no checks or conversion. Seven values are strings
 * and four are ints; until set, the strings are null and the ints 0, and whatever is assigned,
 * including null or negative numbers, is stored and returned unchanged.
 */
namespace ESECCrmi.DeviceData
{
    public class PolicySettingsDeviceEntry
    {
        private string m_deviceId;
        private string m_deviceDescr;
        private string m_vendorId;
        /// <summary>
        /// Stored apart from m_deviceId; nothing here copies one to the other, so each has to be
        /// set on its own.
        /// </summary>
        private string m_originalDeviceId;
        private string m_serial;
        private string m_hardwareId;      
        /// <summary>
        /// Stored as a raw int; no mapping to named values is made here.
        /// </summary>
        private int m_deviceCategory;
        /// <summary>
        /// A single string kept as given; this class does not split or parse it.
        /// </summary>
        private string m_devicePorts;
        private int m_devicePriority;
        private int m_readAccess;
        private int m_writeAccess;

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
                return this.m_originalDeviceId;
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
                m_hardwareId = value;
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

        /// <summary>
        /// Exposes m_devicePriority under the shorter name Priority.
        /// </summary>
        public int Priority
        {
            get
            {
                return m_devicePriority;
            }
            set
            {
                m_devicePriority = value;
            }
        }

        /// <summary>
        /// Plain int with no range enforced; ReadAccess and WriteAccess are independent of each
        /// other.
        /// </summary>
        public int ReadAccess
        {
            get
            {
                return m_readAccess;
            }
            set
            {
                m_readAccess = value;
            }
        }

        public int WriteAccess
        {
            get
            {
                return m_writeAccess;
            }
            set
            {
                m_writeAccess = value;
            }
        }
    }
}
