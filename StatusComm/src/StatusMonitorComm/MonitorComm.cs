using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows.Forms;

using ESECCrmi;
using GfiLogging;
using LandetroAppFramework;
using LandetroAppFramework.UI;
using Remote;

namespace StatusComm.StatusMonitorComm
{
    /// <summary>What the status monitor plug-in sent: the protocol's name and its data.</summary>
    public delegate void CommunicationDelegate(string protocolName, object data);

    /// <summary>
    /// The console's side of the link to the status monitor plug-in, and what the status pages
    /// share.
    /// </summary>
    public static class MonitorComm
    {
        /// <summary>The plug-in's remoting object, published by the service.</summary>
        internal static string ServiceUrl = "ipc://SMOperationalRemotingPort/ESEC4StatusMonitorOperationalRemotingService";

        private const string ConsoleObjectName = "ESEC4StatusMonitorUIRemotingService";

        private static readonly object linkLock = new object();
        private static IpcChannel channel;
        private static TransferClass transfer;
        private static string consoleUrl;
        private static bool registered;
        private static CommunicationDelegate communicationDataReceived;

        private static readonly Dictionary<AppFramework, object> crmiLocks = new Dictionary<AppFramework, object>();

        /// <summary>
        /// The count with the current culture's digit grouping, e.g. 12345 gives "12,345" in en-US.
        /// </summary>
        public static string FormatNumber(int number)
        {
            return number.ToString("N0", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Raised, off the UI thread, for each protocol the plug-in sends to this console. The
        /// first handler opens the link.
        /// </summary>
        public static event CommunicationDelegate CommunicationDataReceived
        {
            add
            {
                OpenLink();
                lock (linkLock)
                    communicationDataReceived += value;
            }
            remove
            {
                lock (linkLock)
                    communicationDataReceived -= value;
            }
        }

        /// <summary>
        /// Opens the link once per process: publishes this console's TransferClass on its own IPC
        /// port and tells the plug-in the URL with UIStart (UIStop when the application exits).
        /// When the service is not running the failure is logged; the pages then work from the
        /// files alone.
        /// </summary>
        private static void OpenLink()
        {
            lock (linkLock)
            {
                if (channel != null)
                    return;

                string portName = "StatusMonitorConsole_" + Process.GetCurrentProcess().Id + "_" + Guid.NewGuid().ToString("N");
                IDictionary properties = new Hashtable();
                properties["name"] = portName;
                properties["portName"] = portName;
                channel = new IpcChannel(properties, null, null);
                ChannelServices.RegisterChannel(channel, false);

                transfer = new TransferClass();
                transfer.eventServerCall += new TransferClass.delegateServerCall(OnServerCall);
                RemotingServices.Marshal(transfer, ConsoleObjectName);
                consoleUrl = "ipc://" + portName + "/" + ConsoleObjectName;

                registered = SendToService("UIStart", consoleUrl);
                Application.ApplicationExit += delegate { CloseLink(); };
                AppDomain.CurrentDomain.ProcessExit += delegate { CloseLink(); };
            }
        }

        /// <summary>Tells the plug-in this console leaves (UIStop) and closes the port.</summary>
        private static void CloseLink()
        {
            lock (linkLock)
            {
                if (channel == null)
                    return;
                if (registered)
                    SendToService("UIStop", consoleUrl);
                RemotingServices.Disconnect(transfer);
                ChannelServices.UnregisterChannel(channel);
                channel = null;
                registered = false;
            }
        }

        private static bool SendToService(string protocolName, object data)
        {
            try
            {
                TransferAction action = new TransferAction();
                action.protocolName = protocolName;
                action.data = data;
                TransferClass service = (TransferClass)Activator.GetObject(typeof(TransferClass), ServiceUrl);
                service.CallServer(action);
                GFILog.LogInfo("{0} sent to the status monitor service.", protocolName);
                return true;
            }
            catch (Exception ex)
            {
                GFILog.LogError("Unable to reach the status monitor service at {0}: {1}", ServiceUrl, ex.Message);
                return false;
            }
        }

        private static void OnServerCall(TransferAction action)
        {
            CommunicationDelegate handler;
            lock (linkLock)
                handler = communicationDataReceived;
            if (handler != null)
                handler(action.protocolName, action.data);
        }

        /// <summary>Creates the one lock that the pages of the framework take to read the CRMI.</summary>
        public static void InitializeCrmiLockObject(AppFramework framework)
        {
            lock (crmiLocks)
            {
                if (!crmiLocks.ContainsKey(framework))
                    crmiLocks.Add(framework, new object());
            }
        }

        /// <summary>
        /// The computers as the file holds them now, read under the framework's CRMI lock; null
        /// when they can't be read.
        /// </summary>
        public static Computers UpdateCrmiComputers(AppFramework framework)
        {
            object crmiLock;
            lock (crmiLocks)
                crmiLock = crmiLocks[framework];
            lock (crmiLock)
            {
                // A file that can't be read is only logged and leaves no list: the count is -1.
                Computers computers = new Computers();
                return computers.GetComputerCount() < 0 ? null : computers;
            }
        }

        /// <summary>
        /// Places the page's panels on the dashboard as the status monitor layout says: column by
        /// column, each panel whose id is a key of panels in that column.
        /// </summary>
        public static void LoadPanels(string pageId, DashboardControl dashboardControl, Dictionary<string, DashboardPanel> panels)
        {
            StatusMonitor layout = new StatusMonitor();
            if (!layout.SelectPage(pageId) || !layout.MoveFirstColumn())
            {
                GFILog.LogWarning("The status monitor layout has no columns for page {0}.", pageId);
                return;
            }
            int column = 0;
            do
            {
                if (layout.MoveFirstPanel())
                {
                    do
                    {
                        string panelId = layout.GetPanelProperty("id");
                        if (panels.ContainsKey(panelId))
                            dashboardControl.AddPanel(column, panels[panelId]);
                    } while (layout.MoveNextPanel());
                }
                column++;
            } while (layout.MoveNextColumn());
        }
    }
}
