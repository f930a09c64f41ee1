// Stand-in for the service's plug-in kit (OpCommon): the log entry an agent sends, kept on disk
// by ESECCrmi.DatabaseLogs. The service fills it; nothing here reads its members.
using System;

namespace OpCommon
{
    [Serializable]
    public class AgentLogsEntry
    {
    }
}
