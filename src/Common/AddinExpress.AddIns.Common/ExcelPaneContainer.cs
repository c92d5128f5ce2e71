using System;
using System.Windows.Forms;

namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// The control that hosts a task pane in Excel's pane region.
    /// </summary>
    public class ExcelPaneContainer : Panel
    {
        /// <summary>Lays out and repaints the hosted pane.</summary>
        public void UpdateForms(IntPtr handle)
        {
            Control pane = Control.FromHandle(handle);
            if (pane != null && Controls.Contains(pane))
            {
                pane.PerformLayout();
                pane.Invalidate(true);
            }
        }
    }
}
