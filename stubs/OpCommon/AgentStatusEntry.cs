// Stand-in for the service's plug-in kit (OpCommon): an agent's status entry, passed by the
// service to the status monitor plug-in and on to the consoles. Nothing here reads its members.
using System;

namespace OpCommon
{
    [Serializable]
    public class AgentStatusEntry
    {
    }
}
