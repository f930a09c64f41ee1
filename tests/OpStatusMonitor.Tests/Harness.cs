/*
 * Test helpers for the OpStatusMonitor plug-in. Host stands in for the service that loads
 * StatusMonitorPlugin and records every SendData call. UiConsole stands in for a management
 * console that reaches the plug-in over .NET Remoting IPC and collects whatever the plug-in calls
 * back on it. Data builds policies, computers, settings files and beeps through the library's own
 * classes on the folder TestData.Fresh() leaves, and reads stored results back. A Host must exist
 * before any UiConsole.Call, because Call reaches the object at PluginUrl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using ESECCrmi;
using OpCommon;
using OpStatusMonitor;
using Remote;

namespace OpStatusMonitor.Tests
{
    /// <summary>The service as OpHost joins the plug-in: Initialize with a provider that keeps what SendData hands it.</summary>
    internal sealed class Host : OpCommon.IServiceProvider, IDisposable
    {
        internal readonly StatusMonitorPlugin Plugin = new StatusMonitorPlugin();
        /// <summary>
        /// Filled by Initialize with the protocol names the plug-in handles.
        /// </summary>
        internal readonly List<string> Protocols = new List<string>();
        private readonly List<string> sent = new List<string>();

        internal Host()
        {
            // Initialize runs in the constructor, so a Host is usable only once this check passes;
            // Dispose must follow to call Uninitialize.
            Xunit.Assert.True(Plugin.Initialize(this, Protocols));
        }

        public void SendData(string pluginName, string protocolName)
        {
            // Locked because SentCount may read the list while other calls are adding to it.
            lock (sent) sent.Add(pluginName + ":" + protocolName);
        }

        internal int SentCount(string protocolName)
        {
            // Counts only entries sent under the plug-in name OpStatusMonitor, so calls from other
            // senders with the same protocol name are ignored.
            lock (sent) return sent.FindAll(s => s == "OpStatusMonitor:" + protocolName).Count;
        }

        public void Dispose() { Plugin.Uninitialize(); }
    }

    /// <summary>
    /// A console as it joins the plug-in: publishes its own TransferClass over its own IpcChannel
    /// (a port name of its own) and calls the plug-in's object with UIStart and its URL.
    /// </summary>
    internal sealed class UiConsole : IDisposable
    {
        internal const string PluginUrl = "ipc://SMOperationalRemotingPort/ESEC4StatusMonitorOperationalRemotingService";
        private readonly IpcChannel channel;
        private readonly TransferClass transfer = new TransferClass();
        private readonly List<TransferAction> received = new List<TransferAction>();
        internal readonly string Url;

        internal UiConsole()
        {
            // A fresh port name for each console lets several consoles register IPC channels in
            // the same process without clashing.
            string port = "SMTestConsole_" + Guid.NewGuid().ToString("N");
            IDictionary properties = new Hashtable();
            properties["name"] = port;
            properties["portName"] = port;
            // The properties give the channel both a name and a port name; .NET Remoting refuses
            // to register a second channel under a name that is already registered.
            channel = new IpcChannel(properties, null, null);
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(transfer, port);
            Url = "ipc://" + port + "/" + port;
            // Actions the plug-in sends arrive through eventServerCall, possibly on a remoting
            // thread, so they are added under the lock.
            transfer.eventServerCall += a => { lock (received) received.Add(a); };
        }

        internal static void Call(string protocolName, object data)
        {
            TransferAction action = new TransferAction();
            action.protocolName = protocolName;
            action.data = data;
            ((TransferClass)Activator.GetObject(typeof(TransferClass), PluginUrl)).CallServer(action);
        }

        internal void Start() { Call("UIStart", Url); }

        internal List<TransferAction> Received
        {
            // Returns a copy taken under the lock, so callers can enumerate it while more actions
            // keep arriving.
            get { lock (received) return new List<TransferAction>(received); }
        }

        internal List<string> ReceivedNames
        {
            get { return Received.ConvertAll(a => a.protocolName); }
        }

        public void Dispose()
        {
            // The object is disconnected before the channel is unregistered, which stops the
            // plug-in from reaching it.
            RemotingServices.Disconnect(transfer);
            ChannelServices.UnregisterChannel(channel);
        }
    }

    /// <summary>Data laid by the library's own classes, after TestData.Fresh().</summary>
    internal static class Data
    {
        internal static string Path(string configPath)
        {
            // Config paths use backslashes; replacing them lets the same paths open on systems
            // that use another separator.
            return configPath.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>A policy in the list and its settings file; returns its guid.</summary>
        internal static string Policy(string name)
        {
            Policies policies = new Policies();
            // AddPolicy runs between Begin and Commit, and the guid is read back by name after the
            // commit.
            policies.Begin();
            policies.AddPolicy(name);
            policies.Commit();
            string guid = policies.PolicyNameExists(name);
            // Saving a new PolicySettings creates the policy's settings file, which is the file
            // checksums are computed from.
            Xunit.Assert.True(new PolicySettings(guid).Save());
            return guid;
        }

        internal static string PolicyFile(string policyGuid)
        {
            // The file name is the policy guid without dashes, so a guid a-b-c maps to abc.xml in
            // the policies folder.
            return Path(Config.PoliciesFolder + policyGuid.Replace("-", "") + ".xml");
        }

        internal static Computer Computer(string name, string policyGuid, bool pending = false)
        {
            Computer computer = new Computer();
            computer.ComputerGuid = Guid.NewGuid().ToString();
            computer.ComputerName = name;
            computer.PolicyGuid = policyGuid;
            computer.PendingDeployment = pending;
            Computers computers = new Computers();
            computers.Begin();
            computers.AddComputer(computer);
            // Begin and Commit wrap AddComputer the same way they wrap AddPolicy.
            computers.Commit();
            return computer;
        }

        internal static Computer Stored(string computerGuid)
        {
            // A new Computers instance reads storage again, so this returns what the handler
            // wrote, not the object the test passed in.
            return new Computers().GetComputerByGuid(computerGuid);
        }

        /// <summary>The advanced, logging and licensing settings files the beeps are checked against.</summary>
        internal static void SettingsFiles()
        {
            Write(Config.AdvancedSettingsXml, "<ESECConfiguration><Advanced /></ESECConfiguration>");
            Write(Config.LoggingSettingsXml, "<ESECConfiguration><Logging /></ESECConfiguration>");
            Write(Config.LicensingXml, "<ESECConfiguration><Licensing /></ESECConfiguration>");
        }

        internal static void Write(string configPath, string text)
        {
            File.WriteAllText(Path(configPath), text);
        }

        /// <summary>CRC-32 (zip polynomial, bit by bit) of the file, as an agent reports it.</summary>
        internal static uint Crc(string path)
        {
            // CRC-32 starts from all ones and inverts the result at the end.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in File.ReadAllBytes(path))
            {
                crc ^= b;
                // For each bit, (uint)-(int)(crc & 1) is 0xFFFFFFFF when the low bit is 1 and 0
                // when it is 0. The polynomial is therefore XORed in only after a 1 has been
                // shifted out.
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return ~crc;
        }

        internal static BeeperData Beep(Computer computer, string policyGuid, uint checkSum, string name = null)
        {
            BeeperData beep = new BeeperData();
            beep.ComputerGUID = computer.ComputerGuid;
            // When a name is given, the beep reports that name instead of the stored one.
            beep.ComputerName = name ?? computer.ComputerName;
            beep.PolicyGUID = policyGuid;
            beep.PolicyCheckSum = checkSum;
            // Stamped with the current time as an OLE Automation date.
            beep.LastUpdateTime = DateTime.Now.ToOADate();
            return beep;
        }

        internal static BeeperData GoodBeep(Computer computer)
        {
            // Uses the computer's own policy and the true CRC of that policy's file, so nothing in
            // the beep itself calls for a deployment.
            return Beep(computer, computer.PolicyGuid, Crc(PolicyFile(computer.PolicyGuid)));
        }

        internal static List<ESECCrmi.NotifyMsgs.ErrorMessage> Messages()
        {
            List<ESECCrmi.NotifyMsgs.ErrorMessage> list = new List<ESECCrmi.NotifyMsgs.ErrorMessage>();
            ESECCrmi.NotifyMsgs.NotifyMsgs msgs = new ESECCrmi.NotifyMsgs.NotifyMsgs();
            // GetFirstMsg and GetNextMsg return a message with a null MessageId once none are
            // left, which ends the loop; an empty store gives an empty list.
            for (ESECCrmi.NotifyMsgs.ErrorMessage m = msgs.GetFirstMsg(); m.MessageId != null; m = msgs.GetNextMsg())
                list.Add(m);
            return list;
        }
    }
}
