using System;

namespace Remote
{
    /// <summary>
    /// One message between the status monitor plug-in and a console: the protocol's name and its
    /// data, both carried by value across the remoting link.
    /// </summary>
    [Serializable]
    public class TransferAction
    {
        public string protocolName;
        public object data;
    }

    /// <summary>
    /// The remoting object each side publishes. A call to CallServer from the other process
    /// raises eventServerCall here.
    /// </summary>
    public class TransferClass : MarshalByRefObject
    {
        public delegate void delegateServerCall(TransferAction action);

        public event delegateServerCall eventServerCall;

        public void CallServer(TransferAction action)
        {
            delegateServerCall handler = eventServerCall;
            if (handler != null)
                handler(action);
        }

        /// <summary>
        /// Never expires: the published object lives as long as the process that published it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
