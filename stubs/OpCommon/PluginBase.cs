// Stand-in for the service's plug-in kit (OpCommon): the base of a plug-in. Initialize keeps the
// service provider; SendData hands a protocol to the service through it.
using System;
using System.Collections.Generic;

namespace OpCommon
{
    public abstract class PluginBase
    {
        private IServiceProvider serviceProvider;

        public abstract string PluginName { get; }

        public virtual bool Initialize(IServiceProvider serviceProvider, List<string> usedProtocols)
        {
            this.serviceProvider = serviceProvider;
            return true;
        }

        public virtual object ProcessData(string protocolName, object protocol)
        {
            return null;
        }

        public virtual void Uninitialize()
        {
        }

        protected void SendData(string protocolName)
        {
            if (serviceProvider != null)
                serviceProvider.SendData(PluginName, protocolName);
        }
    }
}
