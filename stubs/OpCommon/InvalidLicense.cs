// Stand-in for the service's plug-in kit (OpCommon): the service's notice that an agent reported
// an invalid licence.
using System;

namespace OpCommon
{
    [Serializable]
    public class InvalidLicense
    {
        public string ComputerGuid;
    }
}
