// Stand-in for the management console's framework (LandetroAppFramework): a dashboard panel,
// a UserControl whose client area, pnlClient, the panels fill.
using System.Windows.Forms;

namespace LandetroAppFramework.UI
{
    public class DashboardPanel : UserControl
    {
        protected Panel pnlClient;

        public DashboardPanel()
        {
            this.pnlClient = new Panel();
            this.pnlClient.Dock = DockStyle.Fill;
            this.Controls.Add(this.pnlClient);
        }
    }
}
