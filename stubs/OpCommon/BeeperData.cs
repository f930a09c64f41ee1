// Stand-in for the service's plug-in kit (OpCommon): the check-in ("beep") an agent sends, passed
// by the service to the status monitor plug-in and on to the consoles.
using System;

namespace OpCommon
{
    [Serializable]
    public class BeeperData
    {
        public string ComputerGUID;
        public string ComputerName;
        public string PolicyGUID;
        public uint PolicyCheckSum;
        /// <summary>OLE Automation date.</summary>
        public double LastUpdateTime;
    }
}
