using System;
using System.Collections.Generic;

namespace StatusComm
{
    /// <summary>
    /// Devices allowed and blocked on one port.
    /// </summary>
    [Serializable]
    public class PortStatisticData
    {
        public int Allowed;
        public int Blocked;

        public override string ToString()
        {
            return string.Format("allowed {0}, blocked {1}", Allowed, Blocked);
        }
    }

    /// <summary>
    /// Device statistics per port; its caller fills it, the status panels read it.
    /// </summary>
    [Serializable]
    public class ComputerStatisticsData
    {
        private Dictionary<ConectivityPorts, PortStatisticData> ports = new Dictionary<ConectivityPorts, PortStatisticData>();

        /// <summary>
        /// Stores the counts of one port, replacing what it had.
        /// </summary>
        public void SetPortStatisticData(ConectivityPorts port, int allowed, int blocked)
        {
            ports[port] = new PortStatisticData { Allowed = allowed, Blocked = blocked };
        }

        /// <summary>
        /// The counts of one port; zero for a port that has none.
        /// </summary>
        public PortStatisticData GetPortStatisticData(ConectivityPorts port)
        {
            PortStatisticData data;
            if (ports.TryGetValue(port, out data))
                return data;
            return new PortStatisticData();
        }
    }
}
