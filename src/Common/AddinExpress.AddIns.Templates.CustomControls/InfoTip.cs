using System.ComponentModel;
using System.Windows.Forms;

namespace AddinExpress.AddIns.Templates.CustomControls
{
    /// <summary>
    /// A tooltip that shows in a pane that is not the active window too.
    /// </summary>
    public class InfoTip : ToolTip
    {
        public InfoTip(IContainer container) : base(container)
        {
            ShowAlways = true;
        }
    }
}
