// Stand-in for the product's management console: a window in which the stand-in framework hosts
// the agents status page (id idMonitorAgents), selected once the window is shown. Requests for
// pages it does not host, such as idPolicies, are printed on standard output.
using System;
using System.Drawing;
using System.Windows.Forms;
using LandetroAppFramework;
using StatusAgents;

namespace ConsoleHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            AppFramework framework = new AppFramework();
            AgentsStatusPage page = new AgentsStatusPage();
            page.Dock = DockStyle.Fill;
            framework.AddPage("idMonitorAgents", page);

            Form window = new Form();
            window.Text = "Management console - Agents status";
            window.ClientSize = new Size(960, 540);
            window.Controls.Add(page);
            window.Shown += delegate { page.OnSelect(); };
            Application.Run(window);
        }
    }
}
