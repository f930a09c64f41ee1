// Stand-in for the service's plug-in kit (OpCommon): what the service calls on every plug-in it
// loads (here stubs/OpHost).
using System;
using System.Collections.Generic;

namespace OpCommon
{
    public interface IPlugin
    {
        string PluginName { get; }

        bool Initialize(IServiceProvider serviceProvider, List<string> usedProtocols);

        object ProcessData(string protocolName, object protocol);

        void Uninitialize();
    }
}
