/*
 * Shows a sortable virtual list of agent rows and turns context-menu choices on the selected rows
 * into events or a debug-log dialog. Callers assign AgentsStatus, which copies and re-sorts the
 * rows, then call RefreshData so the view's size and empty-list label match. The list view pulls
 * each cell's text and icon on demand through the query handlers, all reading the shared
 * agentsStatus list by row index, so that list's order is the display order. Column clicks change
 * sortColumn and sortAscending, re-sort that same list and repaint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using ESECCrmi;
using DeploymentHistory = ESECCrmi.DeploymentHistory;
using LandetroAppFramework.UI;
using LandetroAppFramework.UI.ToolStrips;
using GfiLogging;
using CommonUtils;

using StatusAgents.Properties;

namespace StatusAgents.Panels
{
  public partial class AgentsPanel : DashboardPanel
  {
    /// <summary>
    /// Receives the ComputerId values of the selected rows.
    /// </summary>
    public delegate void DeployDelegate(List<string> computersList);

    public event DeployDelegate DeployAgents;
    public event DeployDelegate ScheduleAgentsDeployment;

    /// <summary>
    /// Created once in the constructor and never replaced, so it also serves as the lock object for
    /// Clear/AddRange and Sort.
    /// </summary>
    private List<AgentStatus> agentsStatus;
    /// <summary>
    /// -1 means no column has been chosen yet, and SortData leaves the order as given until a
    /// header is clicked.
    /// </summary>
    private int sortColumn = -1;
    private bool sortAscending = true;
    /// <summary>
    /// DateTime.MinValue, the page's "no message received" marker for LastBeep.
    /// </summary>
    private DateTime nullTime = DateTime.MinValue;

    public AgentsPanel()
    {
      InitializeComponent();
      agentsStatus = new List<AgentStatus>();
      contextMenu.Renderer = new ContextMenuStripRenderer();
    }

    internal List<AgentStatus> AgentsStatus
    {
      get { return agentsStatus; }
      // Copies into the existing list rather than keeping the caller's list, so the lock target
      // stays the same. It does not touch the view, so RefreshData must follow. A null value makes
      // AddRange throw after Clear, which is logged and leaves the list empty.
      set
      {
        try
        {
          lock (agentsStatus)
          {
            agentsStatus.Clear();
            agentsStatus.AddRange(value);
          }
          SortData();
        }
        catch (Exception ex)
        {
          GFILog.LogError(ex.Message);
        }
      }
    }

    public void RefreshData()
    {
      // In virtual mode, setting the size is what makes the view ask for rows 0 to Count-1 through
      // the query handlers.
      lvAgents.VirtualListSize = agentsStatus.Count;
      lblNoItems.Visible = agentsStatus.Count == 0;
      lblNoItems.Text = Resources.NoItems;
      lvAgents.Refresh();
    }

    /// <summary>
    /// subItem is the column index, 0 to 4 in header order; any other index yields an empty string.
    /// </summary>
    private void lvAgents_QueryItemText(int item, int subItem, out string text)
    {
      text = "";
      switch (subItem)
      {
        case 0:
          text = agentsStatus[item].ComputerName;
          break;
        case 1:
          text = agentsStatus[item].PolicyName;
          break;
        case 2:
          text = GetUpToDateColumnText(agentsStatus[item]);
          break;
        case 3:
          text = GetStatusColumnText(agentsStatus[item]);
          break;
        case 4:
          // A Schedule of DateTime.MinValue means none is set and shows the NA text.
          if (agentsStatus[item].Schedule != DateTime.MinValue)
            text = agentsStatus[item].Schedule.ToString();
          else
            text = Resources.NA;
          break;
      }
    }

    private string GetUpToDateColumnText(AgentStatus status)
    {
      string text = "";
      // Up to date wins over any deployment type; a not-up-to-date agent with another type gets an
      // empty cell, which also sorts first under column 2.
      if (status.UpToDate)
        text = Resources.Yes;
      else if (status.DeploymentType == DeploymentHistory.DeploymentType.Install)
        text = Resources.PendingAgentDeployment;
      else if (status.DeploymentType == DeploymentHistory.DeploymentType.Update)
        text = Resources.PendingAgentUpdate;
      else if (status.DeploymentType == DeploymentHistory.DeploymentType.Uninstall)
        text = Resources.PendingAgentUninstall;
      return text;
    }

    private string GetStatusColumnText(AgentStatus status)
    {
      string text = "";
      // Precedence is an expired license, then a pending install (NA), then online or offline.
      if (status.LicenseExpired)
      {
        text = Resources.InvalidLicense;
      }
      else if (!status.UpToDate && status.DeploymentType == DeploymentHistory.DeploymentType.Install)
      {
        text = Resources.NA;
      }
      else
      {
        // Online means a message within the last two minutes; for example, a beep 3 minutes ago
        // gives Offline plus the last-message time. A LastBeep of nullTime is always older, so it
        // reads Offline with no suffix.
        if (status.LastBeep < DateTime.Now.AddMinutes(-2d))
          text = Resources.StatusOffline;
        else
          text = Resources.StatusOnline;

        if (status.LastBeep != nullTime)
          text = text + " " + string.Format(Resources.LastMessage, status.LastBeep);
      }
      return text;
    }

    private void lvAgents_QueryItemImage(int item, int subItem, out int imageIndex)
    {
      // Indexes into imageList: 0 for up to date, 1 install, 2 uninstall, 4 update; -1 shows no
      // icon for other deployment types.
      imageIndex = -1;
      if (agentsStatus[item].UpToDate)
      {
        imageIndex = 0;
        return;
      }

      switch (agentsStatus[item].DeploymentType)
      {
        case DeploymentHistory.DeploymentType.Install:
          imageIndex = 1;
          break;
        case DeploymentHistory.DeploymentType.Uninstall:
          imageIndex = 2;
          break;
        case DeploymentHistory.DeploymentType.Update:
          imageIndex = 4;
          break;
      }
    }

    private List<string> BuildSelectedAgentsList()
    {
      // Selected indices map straight to positions in agentsStatus, which is the order the view
      // displays.
      List<string> computers = new List<string>();
      for (int i = 0; i < lvAgents.SelectedIndices.Count; i++)
        computers.Add(agentsStatus[lvAgents.SelectedIndices[i]].ComputerId);
      return computers;
    }

    private void CollectDebugLogs(AgentStatus agentStatus)
    {
      try
      {
        DCollectDebugLogs dialog = new DCollectDebugLogs();
        dialog.Computer = agentStatus.ComputerName;

        // Credentials come from the policy's LogonCredentials node; when inherit is "1" the dialog
        // gets blank fields, and when the node is absent User and Password keep the dialog's
        // defaults.
        PolicySettings settings = new PolicySettings(agentStatus.PolicyId);
        if (settings.SelectNode("LogonCredentials"))
        {
          bool inherit = settings.GetNodeProperty("inherit") == "1";
          if (inherit)
          {
            dialog.User = "";
            dialog.Password = "";
          }
          else
          {
            dialog.User = settings.GetNodeProperty("userName");
            dialog.Password = settings.GetNodeProperty("password");
          }
        }
        // Modal, so Dispose runs only after the user closes it.
        dialog.ShowDialog();
        dialog.Dispose();
      }
      catch (Exception ex)
      {
        GFILog.LogError(ex.Message);
      }
    }

    private void SortData()
    {
      try
      {
        if (sortColumn != -1)
        {
          lock (agentsStatus)
          {
            agentsStatus.Sort(new Comparison<AgentStatus>(CompareAgents));
          }
        }
      }
      catch (Exception ex)
      {
        GFILog.LogError(ex.Message);
      }
    }

    private int CompareAgents(AgentStatus agent1, AgentStatus agent2)
    {
      // Cells are compared as shown: columns 2 and 3 by their display text, column 4 by date,
      // where an unset MinValue schedule sorts first when ascending.
      int result = 0;
      switch (sortColumn)
      {
        case 0:
          result = string.Compare(agent1.ComputerName, agent2.ComputerName);
          break;
        case 1:
          result = string.Compare(agent1.PolicyName, agent2.PolicyName);
          break;
        case 2:
          result = string.Compare(GetUpToDateColumnText(agent1), GetUpToDateColumnText(agent2));
          break;
        case 3:
          result = string.Compare(GetStatusColumnText(agent1), GetStatusColumnText(agent2));
          break;
        case 4:
          result = DateTime.Compare(agent1.Schedule, agent2.Schedule);
          break;
      }

      // Ties fall back to computer name so equal cells get a predictable order; for example, two
      // agents with policy "A" are ordered by name.
      if (result == 0 && sortColumn != 0)
        result = string.Compare(agent1.ComputerName, agent2.ComputerName);

      // Descending negates the whole result, tie-break included, so names reverse too.
      return sortAscending ? result : result * -1;
    }

    private void lvAgents_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The menu is attached only while rows are selected, so right-clicking with nothing selected
      // shows no menu; KeyUp repeats this for keyboard selection changes.
      lvAgents.ContextMenuStrip = lvAgents.SelectedIndices.Count > 0 ? contextMenu : null;
    }

    private void lvAgents_KeyUp(object sender, KeyEventArgs e)
    {
      lvAgents.ContextMenuStrip = lvAgents.SelectedIndices.Count > 0 ? contextMenu : null;
    }

    private void deploySelectedAgentsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // The selected list is built only when something has subscribed.
      if (DeployAgents != null)
      {
        List<string> computers = BuildSelectedAgentsList();
        DeployAgents(computers);
      }
    }

    private void scheduleDeploymentForSelectedAgentsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (ScheduleAgentsDeployment != null)
      {
        List<string> computers = BuildSelectedAgentsList();
        ScheduleAgentsDeployment(computers);
      }
    }

    private bool CanCollectDebugLogs(AgentStatus status)
    {
      return status.UpToDate
        || status.DeploymentType == DeploymentHistory.DeploymentType.Uninstall
        || status.DeploymentType == DeploymentHistory.DeploymentType.Update;
    }

    private void contextMenu_Opening(object sender, CancelEventArgs e)
    {
      bool allUpToDate = true;
      bool canCollectLogs = false;

      // The loop stops at the first agent that is not up to date, so canCollectLogs reflects only
      // the agents checked up to then; with the single selection that log collection requires,
      // that is the whole selection.
      foreach (int index in lvAgents.SelectedIndices)
      {
        if (CanCollectDebugLogs(agentsStatus[index]))
          canCollectLogs = true;

        if (!agentsStatus[index].UpToDate)
        {
          allUpToDate = false;
          break;
        }
      }

      // Deploy and schedule are disabled only when every selected agent is up to date.
      deploySelectedAgentsToolStripMenuItem.Enabled = !allUpToDate;
      scheduleDeploymentForSelectedAgentsToolStripMenuItem.Enabled = !allUpToDate;
      collectDebugLogsToolStripMenuItem.Enabled = lvAgents.SelectedIndices.Count == 1 && canCollectLogs;
    }

    private void lvAgents_ColumnClick(object sender, ColumnClickEventArgs e)
    {
      try
      {
        ListViewUtils.ClearHeaderImages(lvAgents);
        // Clicking the sorted column flips direction, while another column starts ascending; for
        // example, clicking column 1 twice gives descending policy names.
        if (sortColumn == e.Column)
        {
          sortAscending = !sortAscending;
        }
        else
        {
          sortColumn = e.Column;
          sortAscending = true;
        }
        // Image 0 of imageListSort marks ascending and 1 descending; that list is bound to the
        // headers in AgentsPanel_Load.
        ListViewUtils.SetHeaderImage(lvAgents.Columns[sortColumn], sortAscending ? 0 : 1);
        SortData();
        lvAgents.Refresh();
      }
      catch (Exception ex)
      {
        GFILog.LogError(ex.Message);
      }
    }

    private void AgentsPanel_Load(object sender, EventArgs e)
    {
      ListViewUtils.Initialize(lvAgents, imageListSort);
    }

    private void collectDebugLogsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Rechecks the same conditions as the menu item's enabled state before opening the dialog.
      if (lvAgents.SelectedIndices.Count == 1)
      {
        int index = lvAgents.SelectedIndices[0];
        if (CanCollectDebugLogs(agentsStatus[index]))
          CollectDebugLogs(agentsStatus[index]);
      }
    }
  }
}
