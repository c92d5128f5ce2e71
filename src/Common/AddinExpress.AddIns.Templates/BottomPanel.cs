/*
 * A strip at the bottom of a task pane, with its height scaled by DPI. A right-anchored Help link
 * raises AdxHelpClick, and a product label fills the space to its left. ShowProduct asks the
 * licence component afresh on each call and writes the product name with a registered or
 * unregistered tag.
 */
using System;
using System.Windows.Forms;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Templates.Localization;

namespace AddinExpress.AddIns.Templates
{
    /// <summary>
    /// The bottom of a task pane: the product's name and licence state, and a Help link.
    /// </summary>
    public class BottomPanel : System.Windows.Forms.Panel
    {
        public delegate void ClickEventHandler(object sender, EventArgs e);

        private readonly LinkLabel help = new LinkLabel();
        private readonly System.Windows.Forms.Label product = new System.Windows.Forms.Label();

        public BottomPanel()
        {
            Height = DPIUtils.GetSizeFromDpiInt(28);
            help.Text = ui.Help;
            help.Name = "linkHelp";
            help.AutoSize = true;
            // Placed from the current Width with a DPI-scaled 6-pixel right gap and centred
            // vertically. The right anchor then keeps the link at the right edge as the panel
            // widens.
            help.Location = new System.Drawing.Point(Width - help.PreferredWidth - DPIUtils.GetSizeFromDpiInt(6), (Height - help.PreferredHeight) / 2);
            help.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            help.LinkClicked += (s, e) =>
            {
                if (AdxHelpClick != null) AdxHelpClick(this, EventArgs.Empty);
            };
            product.Name = "labelProduct";
            // The label runs from a DPI-scaled 4 pixels in to the link's left edge, and anchoring
            // on all four sides keeps that span as the panel resizes.
            product.SetBounds(DPIUtils.GetSizeFromDpiInt(4), 0, help.Left - DPIUtils.GetSizeFromDpiInt(4), Height);
            product.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            product.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            Controls.Add(product);
            Controls.Add(help);
        }

        public event ClickEventHandler AdxHelpClick;

        internal void ShowProduct(AdxThreadInfoProperties properties)
        {
            bool activated;
            int trialDays;
            bool registered = AdxThreadInfoCheck.IsRegistered(properties, out activated, out trialDays);
            // Only the registered flag is shown; the activation state and trial days read with it
            // go unused here.
            product.Text = properties.ProductName + " (" + (registered ? ui.Registered : ui.Unregistered) + ")";
        }
    }
}
