/*
 * A collapsible panel. The header docked at the top holds a bold caption line with an arrow and a
 * grey description. A click anywhere on the header flips Expanded. Collapsing shrinks the panel to
 * the header's height, and expanding restores the last height recorded while expanded, which
 * OnResize keeps. ExpandedChanged lets the host lay its controls out again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.AddIns.Templates.CustomControls
{
    /// <summary>
    /// A panel under a header with a caption and a description; a click on the header toggles it,
    /// and collapsed it shows the header alone.
    /// </summary>
    public class ExpandablePanel : System.Windows.Forms.Panel
    {
        private readonly System.Windows.Forms.Panel header = new System.Windows.Forms.Panel();
        private readonly System.Windows.Forms.Label captionLabel = new System.Windows.Forms.Label();
        private readonly System.Windows.Forms.Label descriptionLabel = new System.Windows.Forms.Label();
        private bool expanded = true;
        /// <summary>
        /// Written by OnResize only while expanded, so shrinking to the header's height doesn't
        /// overwrite it.
        /// </summary>
        private int expandedHeight;

        public ExpandablePanel()
        {
            header.Dock = DockStyle.Top;
            header.Height = 50;
            captionLabel.Dock = DockStyle.Top;
            captionLabel.Height = 18;
            captionLabel.Font = new Font(Font, FontStyle.Bold);
            descriptionLabel.Dock = DockStyle.Fill;
            descriptionLabel.ForeColor = SystemColors.GrayText;
            // The description is added before the caption because docking lays out the later-added
            // control first. The caption therefore takes the top 18 pixels, and the description
            // fills the rest of the header.
            header.Controls.Add(descriptionLabel);
            header.Controls.Add(captionLabel);
            foreach (Control control in new Control[] { header, captionLabel, descriptionLabel })
            {
                control.Click += (s, e) => Expanded = !Expanded;
                control.Cursor = Cursors.Hand;
            }
            Controls.Add(header);
            updateCaption();
        }

        public event EventHandler ExpandedChanged;

        public int HeaderHeight
        {
            get { return header.Height; }
        }

        public string Caption
        {
            // The plain caption lives in Tag because the label's Text also carries the arrow
            // prefix.
            get { return (string)captionLabel.Tag; }
            set { captionLabel.Tag = value; updateCaption(); }
        }

        public string Description
        {
            get { return descriptionLabel.Text; }
            set { descriptionLabel.Text = value; }
        }

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (expanded == value)
                {
                    return;
                }
                expanded = value;
                // Height changes after the flag does, so the resize caused by collapsing isn't
                // recorded as the expanded height.
                Height = expanded ? expandedHeight : header.Height;
                updateCaption();
                if (ExpandedChanged != null) ExpandedChanged(this, EventArgs.Empty);
            }
        }

        private void updateCaption()
        {
            // The arrow points down when expanded and right when collapsed. It is rebuilt whenever
            // the caption or the state changes.
            captionLabel.Text = (expanded ? "\u25BC " : "\u25BA ") + Caption;
        }

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            if (expanded)
            {
                expandedHeight = Height;
            }
        }
    }
}
