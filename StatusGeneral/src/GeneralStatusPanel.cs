/*
 * A dashboard panel that shows counts of allowed and blocked devices, installed agents, agents not
 * updated and scheduled items. Counts are stored under string keys through SetProperty, and
 * RefreshData copies them into the labels, showing NA for any missing key. SetStatisticsValues
 * adds up the allowed and blocked counts of seven connectivity ports, stores the two totals and
 * refreshes the labels. The yellow new-agents strip is shown or hidden through ShowNewAgents, and
 * its link raises OnConfigureDetectedAgents.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LandetroAppFramework.UI;
using StatusGeneral.Properties;
using StatusComm;
using StatusComm.StatusMonitorComm;

namespace StatusGeneral.Panels
{
   public class GeneralStatusPanel : DashboardPanel
   {
      #region Members
      /// <summary>
      /// RefreshData reads only the keys "DevicesAllowed", "DevicesBlocked", "AgentsInstalled",
      /// "AgentsNotUpdated" and "Scheduled". Any other key is stored but never displayed.
      /// </summary>
      Dictionary<string, int> values;
      #endregion

      private Label lblScheduled;
      private Label lblAgentsNotUpdated;
      private Label label9;
      private Label label7;
      private Label lblAgentsInstalled;
      private Label label5;
      private Label lblDevicesAllowed;
      private Label label1;
      private Label lblDevicesBlocked;
      private Label label2;
      private Panel pnlLoading;
      private Label lblLoading;
      private FlowLayoutPanel pnlNewAgents;
      private LinkLabel linkConfigureDetected;
      private Label label3;
      private System.ComponentModel.IContainer components = null;

      public GeneralStatusPanel()
      {
         InitializeComponent();
         // The dictionary starts empty, so a RefreshData before any SetProperty shows NA in every
         // count label.
         values = new Dictionary<string, int>();
      }

      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralStatusPanel));
         this.lblDevicesBlocked = new Label();
         this.label2 = new Label();
         this.label1 = new Label();
         this.lblDevicesAllowed = new Label();
         this.label5 = new Label();
         this.lblAgentsInstalled = new Label();
         this.label7 = new Label();
         this.lblAgentsNotUpdated = new Label();
         this.label9 = new Label();
         this.lblScheduled = new Label();
         this.pnlLoading = new Panel();
         this.lblLoading = new Label();
         this.pnlNewAgents = new FlowLayoutPanel();
         this.label3 = new Label();
         this.linkConfigureDetected = new LinkLabel();
         this.pnlClient.SuspendLayout();
         this.pnlLoading.SuspendLayout();
         this.pnlNewAgents.SuspendLayout();
         this.SuspendLayout();
         //
         // pnlClient
         //
         resources.ApplyResources(this.pnlClient, "pnlClient");
         this.pnlClient.Controls.Add(this.pnlLoading);
         this.pnlClient.Controls.Add(this.lblScheduled);
         this.pnlClient.Controls.Add(this.lblAgentsNotUpdated);
         this.pnlClient.Controls.Add(this.label9);
         this.pnlClient.Controls.Add(this.label7);
         this.pnlClient.Controls.Add(this.lblAgentsInstalled);
         this.pnlClient.Controls.Add(this.label5);
         this.pnlClient.Controls.Add(this.lblDevicesAllowed);
         this.pnlClient.Controls.Add(this.label1);
         this.pnlClient.Controls.Add(this.lblDevicesBlocked);
         this.pnlClient.Controls.Add(this.label2);
         this.pnlClient.Controls.Add(this.pnlNewAgents);
         //
         // lblDevicesBlocked
         //
         resources.ApplyResources(this.lblDevicesBlocked, "lblDevicesBlocked");
         this.lblDevicesBlocked.Name = "lblDevicesBlocked";
         //
         // label2
         //
         resources.ApplyResources(this.label2, "label2");
         this.label2.Name = "label2";
         //
         // label1
         //
         resources.ApplyResources(this.label1, "label1");
         this.label1.Name = "label1";
         //
         // lblDevicesAllowed
         //
         resources.ApplyResources(this.lblDevicesAllowed, "lblDevicesAllowed");
         this.lblDevicesAllowed.Name = "lblDevicesAllowed";
         //
         // label5
         //
         resources.ApplyResources(this.label5, "label5");
         this.label5.Name = "label5";
         //
         // lblAgentsInstalled
         //
         resources.ApplyResources(this.lblAgentsInstalled, "lblAgentsInstalled");
         this.lblAgentsInstalled.Name = "lblAgentsInstalled";
         //
         // label7
         //
         resources.ApplyResources(this.label7, "label7");
         this.label7.Name = "label7";
         //
         // lblAgentsNotUpdated
         //
         resources.ApplyResources(this.lblAgentsNotUpdated, "lblAgentsNotUpdated");
         this.lblAgentsNotUpdated.ForeColor = System.Drawing.Color.Green;
         this.lblAgentsNotUpdated.Name = "lblAgentsNotUpdated";
         //
         // label9
         //
         resources.ApplyResources(this.label9, "label9");
         this.label9.Name = "label9";
         //
         // lblScheduled
         //
         resources.ApplyResources(this.lblScheduled, "lblScheduled");
         this.lblScheduled.Name = "lblScheduled";
         //
         // pnlLoading
         //
         resources.ApplyResources(this.pnlLoading, "pnlLoading");
         this.pnlLoading.Controls.Add(this.lblLoading);
         this.pnlLoading.Name = "pnlLoading";
         //
         // lblLoading
         //
         resources.ApplyResources(this.lblLoading, "lblLoading");
         this.lblLoading.Name = "lblLoading";
         this.lblLoading.Click += new EventHandler(this.lblLoading_Click);
         //
         // pnlNewAgents
         //
         resources.ApplyResources(this.pnlNewAgents, "pnlNewAgents");
         this.pnlNewAgents.BackColor = System.Drawing.Color.LightYellow;
         this.pnlNewAgents.Controls.Add(this.label3);
         this.pnlNewAgents.Controls.Add(this.linkConfigureDetected);
         this.pnlNewAgents.Name = "pnlNewAgents";
         this.pnlNewAgents.Paint += new PaintEventHandler(this.pnlNewAgents_Paint);
         //
         // label3
         //
         resources.ApplyResources(this.label3, "label3");
         this.label3.BackColor = System.Drawing.Color.LightYellow;
         this.label3.ForeColor = System.Drawing.Color.DarkRed;
         this.label3.Name = "label3";
         //
         // linkConfigureDetected
         //
         resources.ApplyResources(this.linkConfigureDetected, "linkConfigureDetected");
         this.linkConfigureDetected.LinkColor = System.Drawing.Color.RoyalBlue;
         this.linkConfigureDetected.Name = "linkConfigureDetected";
         this.linkConfigureDetected.TabStop = true;
         this.linkConfigureDetected.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkConfigureDetected_LinkClicked);
         //
         // GeneralStatusPanel
         //
         resources.ApplyResources(this, "$this");
         this.AutoScaleMode = AutoScaleMode.Font;
         this.Name = "GeneralStatusPanel";
         this.pnlClient.ResumeLayout(false);
         this.pnlClient.PerformLayout();
         this.pnlLoading.ResumeLayout(false);
         this.pnlNewAgents.ResumeLayout(false);
         this.pnlNewAgents.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      /// <summary>
      /// A repeated id overwrites the earlier value instead of throwing: ("Scheduled", 3) then
      /// ("Scheduled", 5) leaves 5. The labels change only when RefreshData runs.
      /// </summary>
      public void SetProperty(string id, int value)
      {
         if (values.ContainsKey(id))
            values[id] = value;
         else
            values.Add(id, value);
      }

      public void RefreshData()
      {
         // The loading overlay is hidden on every refresh, even when no values have been set.
         pnlLoading.Visible = false;

         if (values.ContainsKey("DevicesAllowed"))
            lblDevicesAllowed.Text = MonitorComm.FormatNumber(values["DevicesAllowed"]);
         else
            lblDevicesAllowed.Text = Resources.NA;

         if (values.ContainsKey("DevicesBlocked"))
            lblDevicesBlocked.Text = MonitorComm.FormatNumber(values["DevicesBlocked"]);
         else
            lblDevicesBlocked.Text = Resources.NA;

         if (values.ContainsKey("AgentsInstalled"))
            lblAgentsInstalled.Text = MonitorComm.FormatNumber(values["AgentsInstalled"]);
         else
            lblAgentsInstalled.Text = Resources.NA;

         if (values.ContainsKey("AgentsNotUpdated"))
         {
            // Any non-zero count, for example 2, turns the label red and 0 turns it green. A
            // missing key resets it to black, so an earlier red does not stay.
            lblAgentsNotUpdated.ForeColor = (values["AgentsNotUpdated"] != 0 ? System.Drawing.Color.Red : System.Drawing.Color.Green);
            lblAgentsNotUpdated.Text = MonitorComm.FormatNumber(values["AgentsNotUpdated"]);
         }
         else
         {
            lblAgentsNotUpdated.Text = Resources.NA;
            lblAgentsNotUpdated.ForeColor = System.Drawing.Color.Black;
         }

         // Unlike the other counts, Scheduled uses plain ToString rather than
         // MonitorComm.FormatNumber.
         if (values.ContainsKey("Scheduled"))
            lblScheduled.Text = values["Scheduled"].ToString();
         else
            lblScheduled.Text = Resources.NA;
      }

      public bool ShowNewAgents
      {
         get { return pnlNewAgents.Visible; }
         set { pnlNewAgents.Visible = value; }
      }

      public void SetStatisticsValues(ComputerStatisticsData computerStatistics)
      {
         // Each helper call adds one port's counts to these totals. Wireless 3/1 and USB 2/4, with
         // every other port 0/0, gives 5 allowed and 5 blocked.
         var totalAllowed = 0; var totalBlocked = 0; 
         
         SetStatisticsHelper(computerStatistics, ConectivityPorts.Wireless, ref totalAllowed, ref totalBlocked);
         SetStatisticsHelper(computerStatistics, ConectivityPorts.LAN, ref totalAllowed, ref totalBlocked);
         SetStatisticsHelper(computerStatistics, ConectivityPorts.Cellular, ref totalAllowed, ref totalBlocked);
         SetStatisticsHelper(computerStatistics, ConectivityPorts.BluetoothLAP, ref totalAllowed, ref totalBlocked);
         SetStatisticsHelper(computerStatistics, ConectivityPorts.USB, ref totalAllowed, ref totalBlocked);
         SetStatisticsHelper(computerStatistics, ConectivityPorts.FireWire, ref totalAllowed, ref totalBlocked);
         SetStatisticsHelper(computerStatistics, ConectivityPorts.WPD, ref totalAllowed, ref totalBlocked);

         // Only the device totals are replaced. Agent and scheduled values from earlier
         // SetProperty calls stay and are redrawn by RefreshData.
         SetProperty("DevicesAllowed", totalAllowed);
         SetProperty("DevicesBlocked", totalBlocked);

         RefreshData();
      }

      /// <summary>
      /// Logs the port's data, then adds its Allowed and Blocked values to the caller's running
      /// totals through the ref parameters.
      /// </summary>
      private void SetStatisticsHelper(ComputerStatisticsData computerStatistics, ConectivityPorts port, ref int totalAllowed, ref int totalBlocked)
      {
         var data = computerStatistics.GetPortStatisticData(port);
         GfiLogging.GFILog.LogInfo("Port: {0} {1}", port.ToString(), data.ToString()); 
         totalAllowed += data.Allowed;
         totalBlocked += data.Blocked;
      }

      #region Events
      #region Paint
      private void pnlNewAgents_Paint(object sender, PaintEventArgs e)
      {
         // One pixel is subtracted so the outline's right and bottom edges fall inside the panel
         // instead of being clipped.
         System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, pnlNewAgents.Width - 1, pnlNewAgents.Height - 1);
         e.Graphics.DrawRectangle(System.Drawing.Pens.Olive, rect);
      }
      #endregion

      public event EventHandler OnConfigureDetectedAgents;
      private void linkConfigureDetected_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
      {
         // The null check skips raising the event when nothing has subscribed. Handlers receive
         // this panel as sender and null as the event args.
         if (OnConfigureDetectedAgents != null)
         {
            OnConfigureDetectedAgents(this, null);
         }
      }
      #endregion
      private void lblLoading_Click(object sender, EventArgs e)
      {

      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }
   }
}
