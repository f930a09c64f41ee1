// Stand-in for the management console's framework (LandetroAppFramework): a page the console
// hosts. A navigation pane on the left, a splitter, and the page's content in a place holder.
using System.Windows.Forms;

namespace LandetroAppFramework
{
    public class PageControl : UserControl
    {
        protected Panel navigationControl;
        protected Panel panelPageContent;
        protected Panel panelPlaceHolder;
        protected Splitter splitter;
        /// <summary>True while the page is the one shown; the page sets it in OnSelect.</summary>
        protected bool isActive;

        public PageControl()
        {
            this.navigationControl = new Panel();
            this.panelPageContent = new Panel();
            this.panelPlaceHolder = new Panel();
            this.splitter = new Splitter();
            this.navigationControl.Dock = DockStyle.Left;
            this.splitter.Dock = DockStyle.Left;
            this.panelPlaceHolder.Dock = DockStyle.Fill;
            this.panelPageContent.Dock = DockStyle.Fill;
            this.panelPlaceHolder.Controls.Add(this.panelPageContent);
            this.Controls.Add(this.panelPlaceHolder);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.navigationControl);
        }

        /// <summary>The framework hosting the page; set by the framework when it adds the page.</summary>
        public AppFramework Framework { get; set; }

        /// <summary>The page's id in the framework, e.g. "idMonitorAgents".</summary>
        public string ID { get; set; }

        /// <summary>Called by the framework when the page is shown.</summary>
        public virtual void OnSelect()
        {
            this.isActive = true;
        }

        /// <summary>A request another page sent to this one through the framework.</summary>
        public virtual object OnRequest(string senderId, string method, params object[] list)
        {
            return null;
        }
    }
}
