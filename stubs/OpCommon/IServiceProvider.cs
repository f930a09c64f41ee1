// Stand-in for the service's plug-in kit (OpCommon): the service's side that a plug-in gets in
// Initialize and hands protocols back to.
namespace OpCommon
{
    public interface IServiceProvider
    {
        void SendData(string pluginName, string protocolName);
    }
}
