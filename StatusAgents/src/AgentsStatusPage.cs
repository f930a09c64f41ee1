/*
 * Shows a dashboard page of agent status for each computer and keeps it current. On load it
 * registers its one panel, subscribes to monitor events and starts a background refresh. The
 * worker thread reloads computers and policies and merges them into agentsStatus, keyed by
 * computer GUID, with each computer's last beep time. It then hands that list to the panel on the
 * UI thread. Monitor events and a 60-second timer restart a 500 ms one-shot timer, which starts
 * the worker only if the page has been selected and the worker is idle. Deploy actions from the
 * panel are sent to the "idPolicies" page and then trigger a refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using System.Drawing;

using LandetroAppFramework;
using LandetroAppFramework.UI;
using CommonUtils;
using StatusComm.StatusMonitorComm;
using StatusAgents.Panels;
using GfiLogging;
using ESECCrmi;

namespace StatusAgents
{
    [PageAttribute()]
    public class AgentsStatusPage : PageControl
    {
        /// <summary>
        /// The page's only panel, also registered in panels under "agentsStatusPanel" so that
        /// MonitorComm.LoadPanels can place it in dashboardControl.
        /// </summary>
        private AgentsPanel agentsStatusPanel;
        private Dictionary<string, DashboardPanel> panels;
        private Computers crmiComputers;
        private Policies crmiPolicies;
        /// <summary>
        /// Kept across refreshes. UpdateAgentsList updates entries in place, appends new computers
        /// and removes gone ones, and this same list object is handed to the panel.
        /// </summary>
        private List<AgentStatus> agentsStatus;
        private DashboardControl dashboardControl;
        private PageHeader pageHeader;
        private System.ComponentModel.BackgroundWorker backgroundWorkerRefresh;
        private System.Windows.Forms.Timer timerRefresh;
        private System.Windows.Forms.Timer timerUpdateOffline;

        
        /// <summary>
        /// Captured on the thread that builds the page, so worker threads can copy it and load
        /// localized text in the same culture.
        /// </summary>
        private CultureInfo mainCultureInfo = Thread.CurrentThread.CurrentUICulture;
        private System.ComponentModel.IContainer components = null;

        public AgentsStatusPage()
        {
            this.InitializeComponent();
            this.agentsStatusPanel = new AgentsPanel();
            this.agentsStatusPanel.DeployAgents +=new AgentsPanel.DeployDelegate(agentsStatusPanel_DeployAgents);
            this.agentsStatusPanel.ScheduleAgentsDeployment += new AgentsPanel.DeployDelegate(agentsStatusPanel_ScheduleAgentsDeployment);
            this.agentsStatus = new List<AgentStatus>();
            this.panels = new Dictionary<string, DashboardPanel>();
            this.panels.Add("agentsStatusPanel", this.agentsStatusPanel);
        }

        /// <summary>
        /// The CRMI lock object is initialized before the first background refresh, which reads
        /// computers through MonitorComm.UpdateCrmiComputers.
        /// </summary>
        private void AgentsStatusPage_Load(object sender, EventArgs e)
        {
            MonitorComm.InitializeCrmiLockObject(this.Framework);
            MonitorComm.LoadPanels("idMonitorAgents", this.dashboardControl, this.panels);
            MonitorComm.CommunicationDataReceived += new CommunicationDelegate(MonitorComm_CommunicationDataReceived);
            this.backgroundWorkerRefresh.RunWorkerAsync();
        }

        private delegate void RefreshStatusDelegate();

        /// <summary>
        /// May be raised off the UI thread. Invoke runs StartRefresh on the UI thread, where the
        /// WinForms timer is touched, and blocks the caller until it returns. Protocol names not
        /// listed here are ignored.
        /// </summary>
        private void MonitorComm_CommunicationDataReceived(string protocolName, object data)
        {
            if(protocolName == "AddComputerEvent" 
                || protocolName == "UpdateComputerEvent"
                || protocolName == "DeleteComputerEvent")
            {
                this.Invoke(new RefreshStatusDelegate(StartRefresh));
            }
            else if (protocolName == "BeeperEvent")
            {
                this.Invoke(new RefreshStatusDelegate(StartRefresh));
            }
            else if (protocolName == "RefreshComputersEvent")
            {
                GFILog.LogInfo("Refresh computers event received!");
                this.Invoke(new RefreshStatusDelegate(StartRefresh));
            }
        }

        /// <summary>
        /// Runs on the worker thread. If UpdateCrmiComputers returns null, it returns at once and
        /// leaves both the list and the panel unchanged. Policies are created on the first call and
        /// reloaded on later calls.
        /// </summary>
        private void LoadAgentsStatus(bool updatePanel)
        {
            this.crmiComputers = MonitorComm.UpdateCrmiComputers(this.Framework);
            if (this.crmiComputers == null)
                return;

            if (this.crmiPolicies == null)
                this.crmiPolicies = new Policies();
            else
                this.crmiPolicies.Reload();

            this.UpdateAgentsList();
            if (updatePanel)
            {
                GFILog.LogInfo("Update agents list...");
                this.agentsStatusPanel.AgentsStatus = this.agentsStatus;
                this.Invoke(new RefreshStatusDelegate(this.RefreshAgentsStatus));
            }
        }

        /// <summary>
        /// Merges the current computers into agentsStatus. Example: the list holds A and B, and the
        /// computers are B and C. B is updated, C is appended, and A is left in agentsDict, so the
        /// loop at the end removes it. An exception is logged and swallowed, which can leave the
        /// list half merged.
        /// </summary>
        private void UpdateAgentsList()
        {
            GFILog.LogInfo(">>");

            try
            {
                Beeping beeping = new Beeping();
                Dictionary<string, AgentStatus> agentsDict = new Dictionary<string,AgentStatus>();
                foreach (AgentStatus status in this.agentsStatus)
                    agentsDict.Add(status.ComputerId, status);

                // Indexes 0, 1, 2 and so on are read until GetComputerAt returns null.
                Computer computer = this.crmiComputers.GetComputerAt(0);
                int i = 1;
                while (computer != null)
                {
                    AgentStatus agentStatus;
                    if (agentsDict.ContainsKey(computer.ComputerGuid))
                    {
                        agentStatus = agentsDict[computer.ComputerGuid];
                        this.UpdateAgentStatus(ref agentStatus, computer);
                        agentsDict.Remove(computer.ComputerGuid);
                    }
                    else
                    {
                        agentStatus = new AgentStatus();
                        this.UpdateAgentStatus(ref agentStatus, computer);
                        this.agentsStatus.Add(agentStatus);
                    }

                    // The beep is read as an OLE Automation date number. An empty string or a
                    // value converted to 0 becomes DateTime.MinValue.
                    string lastBeep = beeping.GetBeep(computer.ComputerGuid);
                    double lastBeepOADate = ESECCrmi.Utils.SafeConvertToDouble(lastBeep);
                    if(!string.IsNullOrEmpty(lastBeep) && lastBeepOADate != 0)
                        agentStatus.LastBeep = DateTime.FromOADate(lastBeepOADate);
                    else
                        agentStatus.LastBeep = DateTime.MinValue;

                    GFILog.LogInfo("Last beep for computer {0} is {1}", computer.ComputerName, agentStatus.LastBeep);

                    computer = this.crmiComputers.GetComputerAt(i);
                    i++;
                }

                foreach (KeyValuePair<string, AgentStatus> item in agentsDict)
                {
                    this.agentsStatus.Remove(item.Value);
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError(ex.Message);
            }
            GFILog.LogInfo("<<");
        }

        /// <summary>
        /// Copies one computer's fields into status. LicenseExpired is true only when
        /// InvalidLicense is exactly "1". A ScheduleDeployment of 0 becomes DateTime.MinValue; any
        /// other value is read as an OLE Automation date.
        /// </summary>
        private void UpdateAgentStatus(ref AgentStatus status, Computer computer)
        {
            status.ComputerId = computer.ComputerGuid;
            status.ComputerName = computer.ComputerName;
            status.DeploymentType = (ESECCrmi.DeploymentHistory.DeploymentType)computer.DeploymentType;
            status.PolicyId = computer.PolicyGuid;
            status.PolicyName = this.crmiPolicies.PolicyIdExists(computer.PolicyGuid);
            status.UpToDate = !computer.PendingDeployment;
            status.LicenseExpired = !string.IsNullOrEmpty(computer.InvalidLicense) && computer.InvalidLicense == "1";
            if (computer.ScheduleDeployment == 0)
                status.Schedule = DateTime.MinValue;
            else
                status.Schedule = DateTime.FromOADate(computer.ScheduleDeployment);
        }

        /// <summary>
        /// Turning the timer off and on restarts its 500 ms countdown. Events that arrive less than
        /// 500 ms apart therefore lead to one refresh, 500 ms after the last of them.
        /// </summary>
        private void StartRefresh()
        {
            this.timerRefresh.Enabled = false;
            this.timerRefresh.Enabled = true;
        }

        /// <summary>
        /// Acts as a one-shot timer by disabling itself on each tick. If the page is inactive or
        /// the worker is busy, this refresh is dropped, not queued.
        /// </summary>
        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            this.timerRefresh.Enabled = false;
            if (this.isActive && this.backgroundWorkerRefresh.IsBusy == false)
            {
                this.backgroundWorkerRefresh.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Selecting the page marks it active, which lets timer-driven refreshes start, and
        /// refreshes at once if the worker is idle.
        /// </summary>
        public override void  OnSelect()
        {
            this.isActive = true;
            if (this.backgroundWorkerRefresh.IsBusy == false)
            {
                this.backgroundWorkerRefresh.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only "RefreshAll" is acted on. It starts a refresh if the worker is idle, and null is
        /// returned for every request.
        /// </summary>
        public override object OnRequest(string senderId, string method, params object[] list)
        {
            if (method == "RefreshAll")
            {
                if (!this.backgroundWorkerRefresh.IsBusy)
                    this.backgroundWorkerRefresh.RunWorkerAsync();
            }
            return null;
        }

        /// <summary>
        /// The cloned UI culture makes resource lookups on this thread match the UI. Exceptions are
        /// logged here, so RunWorkerCompleted still runs without an error.
        /// </summary>
        private void backgroundWorkerRefresh_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Thread.CurrentThread.CurrentUICulture = (CultureInfo)this.mainCultureInfo.Clone();
                this.LoadAgentsStatus(true);
            }
            catch (Exception ex)
            {
                GFILog.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread after every DoWork, including failed ones, and pushes whatever
        /// agentsStatus holds into the panel.
        /// </summary>
        private void backgroundWorkerRefresh_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.RefreshAgentsStatus();
            }
            catch (Exception ex)
            {
                GFILog.LogError(ex.Message);
            }
        }

        private void RefreshAgentsStatus()
        {
            GFILog.LogInfo(">>");
            this.agentsStatusPanel.AgentsStatus = this.agentsStatus;
            this.agentsStatusPanel.RefreshData();
            GFILog.LogInfo("<<");
        }

        /// <summary>
        /// Passes the selected computer IDs to the "idPolicies" page, then starts a refresh if the
        /// worker is idle.
        /// </summary>
        private void agentsStatusPanel_ScheduleAgentsDeployment(List<string> computersList)
        {
            this.Framework.SendRequest(this.ID, "idPolicies", "ScheduleDeployForComputers", false, computersList);
            if (this.backgroundWorkerRefresh.IsBusy == false)
            {
                this.backgroundWorkerRefresh.RunWorkerAsync();
            }
        }

        private void agentsStatusPanel_DeployAgents(List<string> computersList)
        {
            this.Framework.SendRequest(this.ID, "idPolicies", "DeployNowComputers", false, computersList);
            if (this.backgroundWorkerRefresh.IsBusy == false)
            {
                this.backgroundWorkerRefresh.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Fires every 60000 ms from construction on. While the page is active, it goes through
        /// StartRefresh, so it merges with event-driven refreshes and the page refreshes at least
        /// once a minute without events.
        /// </summary>
        private void timerUpdateOffline_Tick(object sender, EventArgs e)
        {
            if (this.isActive)
                StartRefresh();
        }

        /// <summary>
        /// MonitorComm's event is static. A new delegate with the same target and method removes
        /// the earlier subscription, so the event stops calling into the disposed page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                MonitorComm.CommunicationDataReceived -= new CommunicationDelegate(MonitorComm_CommunicationDataReceived);
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AgentsStatusPage));
            this.dashboardControl = new DashboardControl();
            this.pageHeader = new PageHeader();
            this.backgroundWorkerRefresh = new System.ComponentModel.BackgroundWorker();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.timerUpdateOffline = new System.Windows.Forms.Timer(this.components);
            this.navigationControl.SuspendLayout();
            this.panelPageContent.SuspendLayout();
            this.SuspendLayout();
            // 
            // navigationControl
            // 
            this.navigationControl.AccessibleDescription = null;
            this.navigationControl.AccessibleName = null;
            resources.ApplyResources(this.navigationControl, "navigationControl");
            this.navigationControl.BackgroundImage = null;
            this.navigationControl.Font = null;
            // 
            // panelPageContent
            // 
            this.panelPageContent.AccessibleDescription = null;
            this.panelPageContent.AccessibleName = null;
            resources.ApplyResources(this.panelPageContent, "panelPageContent");
            this.panelPageContent.BackgroundImage = null;
            this.panelPageContent.Controls.Add(this.dashboardControl);
            this.panelPageContent.Controls.Add(this.pageHeader);
            this.panelPageContent.Font = null;
            // 
            // panelPlaceHolder
            // 
            this.panelPlaceHolder.AccessibleDescription = null;
            this.panelPlaceHolder.AccessibleName = null;
            resources.ApplyResources(this.panelPlaceHolder, "panelPlaceHolder");
            this.panelPlaceHolder.BackgroundImage = null;
            this.panelPlaceHolder.Font = null;
            // 
            // splitter
            // 
            this.splitter.AccessibleDescription = null;
            this.splitter.AccessibleName = null;
            resources.ApplyResources(this.splitter, "splitter");
            this.splitter.BackgroundImage = null;
            this.splitter.Font = null;
            // 
            // dashboardControl
            // 
            this.dashboardControl.AccessibleDescription = null;
            this.dashboardControl.AccessibleName = null;
            resources.ApplyResources(this.dashboardControl, "dashboardControl");
            this.dashboardControl.BackColor = System.Drawing.Color.White;
            this.dashboardControl.BackgroundImage = null;
            this.dashboardControl.Font = null;
            this.dashboardControl.Name = "dashboardControl";
            // 
            // pageHeader
            // 
            this.pageHeader.AccessibleDescription = null;
            this.pageHeader.AccessibleName = null;
            resources.ApplyResources(this.pageHeader, "pageHeader");
            this.pageHeader.BackColor = System.Drawing.Color.White;
            this.pageHeader.BackgroundImage = null;
            this.pageHeader.DescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.pageHeader.Font = null;
            this.pageHeader.ImageMain = Properties.Resources.monitor32;
            this.pageHeader.MinimumSize = new System.Drawing.Size(100, 50);
            this.pageHeader.Name = "pageHeader";
            this.pageHeader.TitleColor = System.Drawing.SystemColors.ControlText;
            this.pageHeader.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            // 
            // backgroundWorkerRefresh
            // 
            this.backgroundWorkerRefresh.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerRefresh_DoWork);
            this.backgroundWorkerRefresh.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerRefresh_RunWorkerCompleted);
            // 
            // timerRefresh
            // 
            this.timerRefresh.Interval = 500;
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // timerUpdateOffline
            // 
            this.timerUpdateOffline.Enabled = true;
            this.timerUpdateOffline.Interval = 60000;
            this.timerUpdateOffline.Tick += new System.EventHandler(this.timerUpdateOffline_Tick);
            // 
            // AgentsStatusPage
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Font = null;
            this.Name = "AgentsStatusPage";
            this.Load += new System.EventHandler(this.AgentsStatusPage_Load);
            this.navigationControl.ResumeLayout(false);
            this.panelPageContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
