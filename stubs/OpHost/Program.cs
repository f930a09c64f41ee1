// Stand-in for the product's service that loads plug-ins: loads the status monitor plug-in,
// initializes it with a service provider that prints what the plug-in hands back (SendData), then
// passes one protocol a line from standard input to ProcessData, and uninitializes it at the end
// of the input. Lines:
//   BeeperEvent <computerGuid> <computerName> <policyGuid> <policyCheckSum>
//   InvalidLicense <computerGuid>
//   ComputerDeployedEvent <computerGuid>      (the computer from Computers, no longer pending)
//   AddComputerEvent|UpdateComputerEvent|DeleteComputerEvent <computerGuid>
//   AgentStatus | InsertAgentLogs | DeploymentEvent
// Any other word goes to ProcessData as it is, with the rest of the line as its data.
using System;
using System.Collections.Generic;
using DeploymentComm;
using ESECCrmi;
using OpCommon;
using OpStatusMonitor;

namespace OpHost
{
    internal class ServiceProvider : OpCommon.IServiceProvider
    {
        public void SendData(string pluginName, string protocolName)
        {
            Console.WriteLine("SendData from {0}: {1}", pluginName, protocolName);
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            IPlugin plugin = new StatusMonitorPlugin();
            List<string> protocols = new List<string>();
            if (!plugin.Initialize(new ServiceProvider(), protocols))
            {
                Console.Error.WriteLine("{0} failed to initialize.", plugin.PluginName);
                return 1;
            }
            Console.WriteLine("{0} initialized; protocols: {1}", plugin.PluginName, string.Join(", ", protocols));

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                object protocol;
                if (!MakeProtocol(words, line, out protocol))
                    continue;
                plugin.ProcessData(words[0], protocol);
                Console.WriteLine("done: {0}", words[0]);
            }

            plugin.Uninitialize();
            return 0;
        }

        private static bool MakeProtocol(string[] words, string line, out object protocol)
        {
            protocol = null;
            switch (words[0])
            {
                case "BeeperEvent":
                    if (words.Length < 5)
                        return Usage("BeeperEvent <computerGuid> <computerName> <policyGuid> <policyCheckSum>");
                    BeeperData beep = new BeeperData();
                    beep.ComputerGUID = words[1];
                    beep.ComputerName = words[2];
                    beep.PolicyGUID = words[3];
                    uint checkSum;
                    if (!uint.TryParse(words[4], out checkSum))
                        return Usage("policyCheckSum is a number from 0 to 4294967295");
                    beep.PolicyCheckSum = checkSum;
                    beep.LastUpdateTime = DateTime.Now.ToOADate();
                    protocol = beep;
                    return true;
                case "InvalidLicense":
                    if (words.Length < 2)
                        return Usage("InvalidLicense <computerGuid>");
                    InvalidLicense invalid = new InvalidLicense();
                    invalid.ComputerGuid = words[1];
                    protocol = invalid;
                    return true;
                case "ComputerDeployedEvent":
                    if (words.Length < 2)
                        return Usage("ComputerDeployedEvent <computerGuid>");
                    Computer deployed = new Computers().GetComputerByGuid(words[1]);
                    if (deployed == null)
                    {
                        Console.Error.WriteLine("No computer {0} in Computers.", words[1]);
                        return false;
                    }
                    deployed.PendingDeployment = false;
                    protocol = deployed;
                    return true;
                case "AddComputerEvent":
                case "UpdateComputerEvent":
                case "DeleteComputerEvent":
                    if (words.Length < 2)
                        return Usage(words[0] + " <computerGuid>");
                    Computer computer = new Computers().GetComputerByGuid(words[1]);
                    if (computer == null)
                    {
                        // A deleted computer is no longer in Computers: only its guid is known.
                        computer = new Computer();
                        computer.ComputerGuid = words[1];
                    }
                    protocol = computer;
                    return true;
                case "AgentStatus":
                    protocol = new List<AgentStatusEntry>();
                    return true;
                case "InsertAgentLogs":
                    protocol = new List<AgentLogsEntry>();
                    return true;
                case "DeploymentEvent":
                    protocol = new DeploymentStatusArgs();
                    return true;
                default:
                    protocol = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : null;
                    return true;
            }
        }

        private static bool Usage(string usage)
        {
            Console.Error.WriteLine("Usage: {0}", usage);
            return false;
        }
    }
}
