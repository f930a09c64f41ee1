/*
 * Hosts the status monitor in the service. It takes agent and deployment events by protocol name,
 * keeps computer records current through a BeeperHandler, and forwards events to each console that
 * has registered its callback URL. Initialize adds the protocol names it handles, routes the
 * handler's notifications to NotifyAllUIs, opens the IPC remoting endpoint consoles call into, and
 * makes each policy XML carry its database guid. Beeps are throttled per computer by the stored
 * last beep time, which both BeeperHandler and the ComputerDeployedEvent branch write. The console
 * URL list is shared between the remoting thread and the event path and guarded by
 * activeUiListSynchrObj with a 10 second wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Threading;

using OpCommon;
using ESECCrmi;
using DeploymentComm;
using GfiLogging;
using Remote;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
namespace OpStatusMonitor
{
    public class StatusMonitorPlugin : OpCommon.PluginBase, OpCommon.IPlugin
    {
        private string Name = "OpStatusMonitor";

        /// <summary>
        /// Reused for each console proxy in NotifyAllUIs; it holds only the last one made.
        /// </summary>
        private TransferClass ui_Transfer = null;
        /// <summary>
        /// Object consoles call through the endpoint; its eventServerCall raises OnUIEvent.
        /// </summary>
        private TransferClass op_Transfer = null;

        /// <summary>
        /// Reference returned by Marshal, kept so StopListen can release it.
        /// </summary>
        private ObjRef op_Service = null;

        private IpcChannel op_Channel = null;
        /// <summary>
        /// A beep arriving sooner than this after the stored one for its computer is dropped.
        /// </summary>
        const int BeepVerifySeconds = 20;

        List<string> activeUIList;
        /// <summary>
        /// URLs whose call failed, waiting for UpdateUiList; read and written only while
        /// activeUiListSynchrObj is held.
        /// </summary>
        List<string> removeUIList;
        internal object activeUiListSynchrObj;

        BeeperHandler beeperHandler;

        public override string PluginName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// The names added to usedProtocols match the cases in ProcessData. Initialize returns true
        /// even when listening fails, since StartListen only logs its errors.
        /// </summary>
        public override bool Initialize(OpCommon.IServiceProvider serviceProvider, List<string> usedProtocols)
        {
            base.Initialize(serviceProvider, usedProtocols);

            GFILog.LogInfo("Status monitor plugin Initialization...");

            usedProtocols.Add("InsertAgentLogs");
            usedProtocols.Add("AgentStatus");
            usedProtocols.Add("BeeperEvent");
            usedProtocols.Add("DeploymentEvent");
            usedProtocols.Add("AddComputerEvent");
            usedProtocols.Add("UpdateComputerEvent");
            usedProtocols.Add("DeleteComputerEvent");
            usedProtocols.Add("InvalidLicense");
            usedProtocols.Add("ComputerDeployedEvent");

            activeUIList = new List<string>();
            removeUIList = new List<string>();
            activeUiListSynchrObj = new Object();


            beeperHandler = new BeeperHandler();

            beeperHandler.eventUIMessageSend += new BeeperHandler.delegateUIMessageSend(NotifyAllUIs);

            StartListen();

            // The database guid wins. Example: database "A1-B2" with XML "a1b2" normalize alike,
            // so nothing changes; XML "C3-D4" differs, so the XML gets "A1-B2" and computers whose
            // guid normalizes to "a1b2" but is not written "A1-B2" are set to it.
            ESECCrmi.Policies pol = new ESECCrmi.Policies();
            bool haspol = pol.MoveFirstPolicy();
            while (haspol)
            {
                string g = pol.GetProperty("policyGUID");
                if (g != "")
                {
                    PolicySettings ps = new PolicySettings(g);
                    if (ps != null)
                    {
                        string cmp1 = g.Replace("-", "").ToLower();
                        // The XML guid is read only when SelectNode succeeds; otherwise the policy
                        // is left as it is.
                        if (ps.SelectNode(""))
                        {
                            string cmp2 = ps.GetNodeProperty("guid").Replace("-", "").ToLower();
                            if (cmp1 != cmp2)
                            {
                                GFILog.LogInfo("Correcting policy guid in xml: {0}", cmp1 + ".xml");
                                ps.SetNodeProperty("guid", g);
                                ps.Save();

                                Computers com = new Computers();
                                com.Begin();
                                Computer c1 = com.GetFirstComputer("");
                                bool upd = false;
                                while (c1 != null)
                                {
                                    // Comparing the raw value first leaves computers already
                                    // holding the exact database text untouched.
                                    if (c1.PolicyGuid != g && ("" + c1.PolicyGuid).Replace("-", "").ToLower() == cmp1)
                                    {
                                        c1.PolicyGuid = g;
                                        com.UpdateComputer(c1);
                                        upd = true;
                                    }
                                    c1 = com.GetNextComputer("");
                                }
                                // Commit only when at least one computer changed.
                                if (upd)
                                    com.Commit();
                                else
                                    com.Cancel();
                            }
                        }
                    }
                }

                haspol = pol.MoveNextPolicy();
            }
            
            return true;
        }

        /// <summary>
        /// Returns null on every path; a bad cast or a failing database call is logged by the catch
        /// below and dropped.
        /// </summary>
        public override Object ProcessData(string protocolName, Object protocol)
        {
            try
            {
                GFILog.LogInfo("ProcessData received!");

                switch (protocolName)
                {
                    // Each payload is cast to its expected type before forwarding; a wrong type
                    // throws InvalidCastException, which the outer catch logs.
                    case "InsertAgentLogs":
                    GFILog.LogEntry(GFILogType.Information, "Agent log event.");

                    List<AgentLogsEntry> agentLogsEntryCollection = (List<AgentLogsEntry>)protocol;
                    NotifyAllUIs(protocolName, agentLogsEntryCollection);

                    break;
                    case "AgentStatus":
                       {
                        GFILog.LogEntry(GFILogType.Information, "Agent status event.");
                        List<AgentStatusEntry> agentStatus = (List<AgentStatusEntry>)protocol;
                        NotifyAllUIs(protocolName, agentStatus);

                        break;
                       }
                    case "BeeperEvent":
                         GFILog.LogEntry(GFILogType.Information, "Beeper event.");
                         BeeperData beeperObj = (BeeperData)protocol;


                         // The agent's time is replaced with the server's current time as an OLE
                         // Automation date, the value later stored as the last beep.
                         beeperObj.LastUpdateTime = DateTime.Now.ToOADate();

                         GFILog.LogInfo("ComputerGuid={0}, compname={1}", beeperObj.ComputerGUID, beeperObj.ComputerName);
                         GFILog.LogInfo("lastupdate={0}, policychk={1}, policyguid={2}", beeperObj.LastUpdateTime, beeperObj.PolicyCheckSum, beeperObj.PolicyGUID);

                         //Check if agent has last sent a beep in less than BeepVerifySeconds seconds, in that case discard this beep
                         ESECCrmi.Beeping beeping = new ESECCrmi.Beeping();
                         beeping.Begin();
                         // An empty string means no beep is stored. Beep times are stored only for
                         // managed computers, so beeps of unmanaged ones are never throttled here.
                         string lb = beeping.GetBeep(beeperObj.ComputerGUID);
                         beeping.Cancel();
                         if (lb != "")
                         {
                             DateTime dt = DateTime.FromOADate(ESECCrmi.Utils.SafeConvertToDouble(lb));
                             // Example: stored 10:00:05, now 10:00:20; 10:00:25 is later than now,
                             // so the beep is ignored. A stored time in the future skips the
                             // check.
                             if (dt < DateTime.Now)
                             {
                                 if (dt.AddSeconds(BeepVerifySeconds) > DateTime.Now)
                                 {
                                     GFILog.LogInfo("Last beep from this computer was received less than {0} seconds ago! Beep will be ignored!", BeepVerifySeconds);
                                     // Returning here skips both AddBeep and the console
                                     // notification.
                                     return null;
                                 }
                             }
                         }

                         // The beep goes to the consoles even when AddBeep's checks fail.
                         beeperHandler.AddBeep(beeperObj);
                         NotifyAllUIs(protocolName, beeperObj);

                         break;
                    case "DeploymentEvent":
                         GFILog.LogEntry(GFILogType.Information, "Deployment event.");
                         DeploymentStatusArgs deploymentStatusArgs = (DeploymentStatusArgs)protocol;
                         NotifyAllUIs(protocolName, deploymentStatusArgs);
                         break;

                    case "AddComputerEvent":
                    // Forwarded to the consoles as received, without a cast.
                    case "UpdateComputerEvent":
                    case "DeleteComputerEvent":
                        GFILog.LogEntry(GFILogType.Information, protocolName);
                        NotifyAllUIs(protocolName, protocol);
                        break;
                    case "InvalidLicense":
                         GFILog.LogEntry(GFILogType.Information, "Invalid license event.");
                         InvalidLicense invLicense = (InvalidLicense)protocol;
                         // InvalidLicense itself is not forwarded; the handler sends
                         // UpdateComputerEvent for the changed computer.
                         this.beeperHandler.AddInvalidLicenseNotification(invLicense.ComputerGuid);
                        break;
                    case "ComputerDeployedEvent":
                         GFILog.LogEntry(GFILogType.Information, "Computer deploy event.");
                         // OpDeploy has finished the deployment to a certain computer
                         Computer computer = (Computer)protocol;
                         // Dropping the cached CRCs makes the next accepted beep record the
                         // deployed settings files anew.
                         this.beeperHandler.RemoveComputerFromBeeps(computer.ComputerGuid);

                         GFILog.LogEntry(GFILogType.Information, "Computer deploy event on: {0}", computer.ComputerName);

                         beeping = new ESECCrmi.Beeping();
                         beeping.Begin();

                         // Setting the last beep to now also drops any beep arriving within
                         // BeepVerifySeconds of the deployment.
                         if (beeping.SetBeep(computer.ComputerGuid, DateTime.Now.ToOADate().ToString(new CultureInfo("en-US")))) beeping.Commit();
                         else beeping.Cancel();

                         //Update computer
                         ESECCrmi.Computers computers = new ESECCrmi.Computers();
                         computers.Begin();
                         // The received object is written as it is, so its fields replace the
                         // stored ones.
                         computers.UpdateComputer(computer);
                         computers.Commit();

                         NotifyAllUIs("UpdateComputerEvent", computer);

                         GFILog.LogEntry(GFILogType.Information, "Computer '{0}' has been updated as deployment complete.", computer.ComputerName);

                         break;
                    default:
                        GFILog.LogEntry(GFILogType.Error, "Unknown protocol name: {0}", protocolName);
                        break;
                }
            }
            catch (Exception e) { GFILog.LogEntry(GFILogType.Error, "Unknown exception in ProcessData: {0}", e.Message); }
            return null;
        }

        public override void Uninitialize()
        {
            base.Uninitialize();
            GFILog.LogEntry(GFILogType.Information, ">> Uninitialize OpStatusMonitor.");
            StopListen();
            GFILog.LogEntry(GFILogType.Information, ">> OPStatusMonitor uninitialized.");
        }

        #region Listen methods
       

        
        /// <summary>
        /// Opens a named IPC port through which local processes reach op_Transfer. With secure set
        /// and authorizedGroup naming the local Administrators group (well-known SID S-1-5-32-544,
        /// translated to its local name), only its members can connect. Errors are only logged,
        /// leaving the plugin running without an endpoint.
        /// </summary>
        private void StartListen()
        {


            try
            {
                IDictionary properties = new Hashtable();
                properties["name"] = "ESEC4StatusMonitorOperationalRemotingService";
                properties["portName"] = "SMOperationalRemotingPort";
                properties["exclusiveAddressUse"] = false;
                properties["tokenImpersonationLevel"] = TokenImpersonationLevel.Impersonation;
                properties["includeVersions"] = false;

                properties["strictBinding"] = false;
                properties["secure"] = true;

                NTAccount administrators = (NTAccount)new SecurityIdentifier("S-1-5-32-544").Translate(typeof(NTAccount));
                properties["authorizedGroup"] = administrators.ToString();

                op_Channel = new IpcChannel(properties, null, null);

                ChannelServices.RegisterChannel(op_Channel, false);

                op_Transfer = new TransferClass();
                op_Service = RemotingServices.Marshal(op_Transfer, "ESEC4StatusMonitorOperationalRemotingService");

                op_Transfer.eventServerCall += new TransferClass.delegateServerCall(this.OnUIEvent);
                GFILog.LogInfo("SM OP listening...");
            }
            catch (Exception err)
            {
                GFILog.LogEntry(GFILogType.Error, "Error why trying to start listening on StatusMonitor OP: {0}", err.Message);
            }
        }
        /// <summary>
        /// Releases the published object and disconnects it before unregistering the channel; each
        /// step is skipped when StartListen never set its field, and the cleared fields make a
        /// second call do nothing.
        /// </summary>
        private void StopListen()
        {
            try
            {
                if (op_Service != null) RemotingServices.Unmarshal(op_Service);

                if (op_Transfer != null) RemotingServices.Disconnect(op_Transfer);

                if (op_Channel != null) ChannelServices.UnregisterChannel(op_Channel);

                op_Service = null;
                op_Transfer = null;
                op_Channel = null;
            }
            catch (Exception err)
            {
                GFILog.LogEntry(GFILogType.Information, "Error why stopping listening on StatusMonitor OP: {0}", err.Message);
            }

        }
        #endregion

         /// <summary>
         /// Runs on the remoting thread for each console call; UIStart and UIStop carry the
         /// console's callback URL in data, and non-string data throws and is logged below.
         /// </summary>
         private void OnUIEvent(TransferAction sm_Action)
        {
            try
            {
                switch (sm_Action.protocolName)
                {
                    case "UIStart":
                        {
                            GFILog.LogInfo("UI Started.");
                            AddUIToList((String) sm_Action.data);
                            SendData("UIStart");
                            break;
                        }
                    case "UIStop":
                        {
                            GFILog.LogInfo("UI Stopped.");
                            // Removal comes first, so this console gets no further notifications.
                            RemoveUIFromList((String) sm_Action.data);
                            SendData("UIStop");

                            break;
                        }
                    case "UIInitialized":
                        {
                            GFILog.LogInfo("UI Initialized.");
                            // No URL is added here; only a console that sent UIStart is notified.
                            SendData("UIStart");
                            break;
                        }
                    default:
                        {
                            GFILog.LogError("Unknown protocol found: {0}", sm_Action.protocolName);
                            break;
                        }
                }
            }
            catch (Exception err) { GFILog.LogError("Unknown exception: {0}", err.Message); }

        }

        //This function notifies all active UIs
        private void NotifyAllUIs(string protocolName, Object dataObject)
        {
            // Set only when TryEnter succeeds, so finally releases the lock only if it was taken.
            bool locked = false;

            try
            {
                // Waits at most 10 seconds; on timeout this notification reaches no console and
                // only a warning is logged.
                if (locked = Monitor.TryEnter(activeUiListSynchrObj, 10000))
                {
                    GFILog.LogInfo("Active UI count = {0}", activeUIList.Count);

                    if (activeUIList.Count > 0)
                    {
                        TransferAction action = new TransferAction();
                        action.protocolName = protocolName;
                        action.data = dataObject;

                        foreach (String uiUrl in activeUIList)
                        {
                            // Only RemotingException schedules removal; any other exception leaves
                            // the foreach for the outer catch, and the consoles after this one do
                            // not get this notification.
                            try
                            {
                                ui_Transfer = (TransferClass)Activator.GetObject(typeof(TransferClass), uiUrl);
                                ui_Transfer.CallServer(action);
                                GFILog.LogInfo("Notification sent to UI: {0}", uiUrl);
                            }
                            catch (RemotingException err)
                            {
                                GFILog.LogError("Error communicating with UI: {0}. Removing UI instance {1} from active UI list.", err.Message, uiUrl);
                                
                                //Schedule for removal
                                try
                                {
                                    // Duplicates are skipped. Removal waits until the foreach ends
                                    // because changing activeUIList during enumeration throws;
                                    // UpdateUiList then runs while this thread still holds the
                                    // lock, and since Monitor is re-entrant its TryEnter succeeds
                                    // at once.
                                    if (!removeUIList.Contains(uiUrl))
                                        removeUIList.Add(uiUrl);
                                }
                                catch (Exception) { }
                            }
                        }
                        //If any UIs are to be removed
                        if (removeUIList.Count > 0)
                            UpdateUiList();
                    }
                }
                else
                {
                    GFILog.LogWarning("Unable to synchronize active UI list in a given time amount.");
                }
            }
            catch (Exception e)
            {
                GFILog.LogError("Unknown exception when notifying all UIs: {0}", e.Message);
            }
            finally
            {
                if(locked)
                    Monitor.Exit(activeUiListSynchrObj);
            }
        }
        /// <summary>
        /// On timeout both lists stay as they are; removeUIList still holds the entries, so a later
        /// NotifyAllUIs retries.
        /// </summary>
        private void UpdateUiList()
        {
            bool locked = false;
            try
            {
                if (locked = Monitor.TryEnter(activeUiListSynchrObj, 10000))
                {
                    //Remove dead UIs
                    foreach (String remUI in removeUIList)
                    {
                        activeUIList.Remove(remUI);
                    }
                    removeUIList.Clear();
                }
                else
                {
                    GFILog.LogWarning("Unable to synchronize active UI list in a given time amount.");
                }
            }
            catch (Exception e)
            {
                GFILog.LogError("Unknown exception when updating UI list: {0}", e.Message);
            }
            finally
            {
                if (locked)
                    Monitor.Exit(activeUiListSynchrObj);
            }
        }
        /// <summary>
        /// A URL already listed is not added again, so a console sending UIStart twice is notified
        /// once per event.
        /// </summary>
        private void AddUIToList(String ui)
        {
            bool locked = false;
            try
            {
                if (locked = Monitor.TryEnter(activeUiListSynchrObj, 10000))
                {
                    if (activeUIList.IndexOf(ui) < 0)
                        activeUIList.Add(ui);
                }
                else
                {
                    GFILog.LogWarning("Unable to synchronize active UI list in a given time amount.");
                }
            }
            catch (Exception e)
            {
                GFILog.LogError("Unknown exception while trying to add UI to active UI list: {0}", e.Message);
            }
            finally
            {
                if (locked)
                    Monitor.Exit(activeUiListSynchrObj);
            }
        }
        /// <summary>
        /// A URL not in the list is ignored.
        /// </summary>
        private void RemoveUIFromList(String ui)
        {
            bool locked = false;
            try
            {
                if (locked = Monitor.TryEnter(activeUiListSynchrObj, 10000))
                {
                    if (activeUIList.IndexOf(ui) >= 0)
                        activeUIList.Remove(ui);
                }
                else
                {
                    GFILog.LogWarning("Unable to synchronize active UI list in a given time amount.");
                }
            }
            catch (Exception e)
            {
                GFILog.LogError("Unknown exception while trying to add UI to active UI list: {0}", e.Message);
            }
            finally
            {
                if (locked)
                    Monitor.Exit(activeUiListSynchrObj);
            }
        }
    }
}
