// Stand-in for the management console's framework (LandetroAppFramework): the renderer that
// gives the console's context menus their look; here the standard professional look.
using System.Windows.Forms;

namespace LandetroAppFramework.UI.ToolStrips
{
    public class ContextMenuStripRenderer : ToolStripProfessionalRenderer
    {
    }
}
