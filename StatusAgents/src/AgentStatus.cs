/*
 * Holds one agent's row data as plain public fields; the agents panel derives each column's text,
 * icon and sort order from these values.
 */
using System;

using ESECCrmi;
using DeploymentHistory = ESECCrmi.DeploymentHistory;

namespace StatusAgents
{
  internal class AgentStatus
  {
    public string ComputerId;
    public string ComputerName;

    public string PolicyId;
    public string PolicyName;

    public bool UpToDate;
    public bool LicenseExpired;
    public DeploymentHistory.DeploymentType DeploymentType;
    public DateTime LastBeep;
    public DateTime Schedule;
  }
}
