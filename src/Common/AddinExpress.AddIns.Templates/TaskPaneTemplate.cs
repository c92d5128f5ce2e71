using System;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.AddIns.Common;

namespace AddinExpress.AddIns.Templates
{
    /// <summary>
    /// Fills a task pane: a scrolling content area, the action button placed under a given
    /// control, and the bottom panel with the product and Help.
    /// </summary>
    public class TaskPaneTemplate : UserControl
    {
        public class HeightNeededEventArgs : EventArgs
        {
            public int Height { get; set; }
        }

        private AdxThreadInfoProperties threadInfoProperties;

        public TaskPaneTemplate()
        {
            ContentPanel = new System.Windows.Forms.Panel();
            ContentPanel.Dock = DockStyle.Fill;
            ContentPanel.AutoScroll = true;
            HeaderPanel = new System.Windows.Forms.Panel();
            HeaderPanel.Dock = DockStyle.Top;
            BottomPanel = new BottomPanel();
            BottomPanel.Dock = DockStyle.Bottom;
            Controls.Add(ContentPanel);
            Controls.Add(HeaderPanel);
            Controls.Add(BottomPanel);
        }

        /// <summary>Raised by UpdateAutoScrollSize to learn the content's height.</summary>
        public event EventHandler<HeightNeededEventArgs> ContentHeightNeeded;

        /// <summary>Above the content, for what every mode of the pane shows.</summary>
        public System.Windows.Forms.Panel HeaderPanel { get; private set; }

        /// <summary>Where the pane's controls go.</summary>
        public System.Windows.Forms.Panel ContentPanel { get; private set; }

        public BottomPanel BottomPanel { get; private set; }

        public int ContentWidth
        {
            // The vertical scroll bar's width is kept free, so the content never needs a horizontal one.
            get { return ContentPanel.Width - SystemInformation.VerticalScrollBarWidth; }
        }

        public Control ActionButton { get; set; }

        public Control ActionButtonParent { get; set; }

        /// <summary>The action button goes under this control; at the top of its parent where null.</summary>
        public Control ControlBeforeActionButton { get; set; }

        /// <summary>The product the bottom panel names, with its licence state.</summary>
        public AdxThreadInfoProperties ThreadInfoProperties
        {
            get { return threadInfoProperties; }
            set
            {
                threadInfoProperties = value;
                BottomPanel.ShowProduct(value);
            }
        }

        /// <summary>Places the action button and sets the scroll height to what the content needs.</summary>
        public void UpdateAutoScrollSize()
        {
            int height = 0;
            if (ActionButton != null && ActionButtonParent != null)
            {
                if (ActionButton.Parent != ActionButtonParent)
                {
                    ActionButtonParent.Controls.Add(ActionButton);
                }
                int top = ControlBeforeActionButton == null ? DPIUtils.PanelControlsIndent : ControlBeforeActionButton.Bottom + DPIUtils.PanelLastControlIndent;
                ActionButton.Location = new Point(ActionButtonParent.ClientSize.Width - ActionButton.Width - DPIUtils.DefaultPanelRightIndent, top);
                if (ActionButton.Bottom + DPIUtils.PanelLastControlIndent > ActionButtonParent.Height)
                {
                    ActionButtonParent.Height = ActionButton.Bottom + DPIUtils.PanelLastControlIndent;
                }
                height = ActionButtonParent.Top + ActionButton.Bottom;
            }
            HeightNeededEventArgs e = new HeightNeededEventArgs();
            if (ContentHeightNeeded != null) ContentHeightNeeded(this, e);
            ContentPanel.AutoScrollMinSize = new Size(0, Math.Max(height, e.Height) + DPIUtils.PanelLastControlIndent);
        }
    }
}
