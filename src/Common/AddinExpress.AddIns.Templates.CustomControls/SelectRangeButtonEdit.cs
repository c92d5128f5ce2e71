/*
 * A range-address box built on the composite text box. A "..." button docked at the right raises
 * ButtonClick only when SelectRange is on. A grey placeholder label sits inside the inner text box
 * while it is empty. Each text change re-checks the address: with CheckRangeAddress set, a
 * non-empty address that can't be resolved in Excel is drawn in red. With no application or active
 * sheet, every address counts as valid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.AddIns.XL;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.Templates.CustomControls
{
    /// <summary>
    /// A text box for a range address, with a placeholder while it is empty and a button that asks
    /// for a range on the sheet.
    /// </summary>
    public class SelectRangeButtonEdit : AdxControls.TextBox
    {
        private readonly System.Windows.Forms.Button button = new System.Windows.Forms.Button();
        private readonly System.Windows.Forms.Label placeholder = new System.Windows.Forms.Label();

        public SelectRangeButtonEdit()
        {
            button.Text = "...";
            button.Name = "buttonSelectRange";
            button.Dock = DockStyle.Right;
            button.Width = 26;
            button.Click += (s, e) =>
            {
                // The click does nothing unless SelectRange is true and a handler is attached.
                if (SelectRange && ButtonClick != null) ButtonClick(this, EventArgs.Empty);
            };
            Controls.Add(button);
            placeholder.ForeColor = SystemColors.GrayText;
            placeholder.BackColor = SystemColors.Window;
            placeholder.AutoSize = true;
            placeholder.Location = new Point(2, 3);
            // Clicking the placeholder moves the focus to the text box beneath it, since the label
            // would otherwise take the click.
            placeholder.Click += (s, e) => InnerTextBox.Focus();
            // As a child of the inner text box, the placeholder is drawn over its text area.
            InnerTextBox.Controls.Add(placeholder);
            // Until the first change the label stays visible, which matches the empty starting
            // text.
            InnerTextBox.TextChanged += (s, e) => onAddressChanged();
        }

        public event EventHandler ButtonClick;

        /// <summary>Whether the button may ask for a range on the sheet.</summary>
        public bool SelectRange { get; set; }

        /// <summary>Marks an address that doesn't parse in red.</summary>
        public bool CheckRangeAddress { get; set; }

        public string RangeAddress
        {
            get { return Text; }
            set { Text = value; }
        }

        public string Placeholder
        {
            get { return placeholder.Text; }
            set { placeholder.Text = value; }
        }

        public bool SelectRangeButtonVisible
        {
            get { return button.Visible; }
            set { button.Visible = value; }
        }

        private void onAddressChanged()
        {
            placeholder.Visible = Text.Length == 0;
            // For example, "A1:B5" stays in the normal colour and an address that fails to parse
            // turns red. Empty text stays in the normal colour, with the placeholder shown.
            InnerTextBox.ForeColor = CheckRangeAddress && Text.Length > 0 && !parses(Text) ? Color.Red : SystemColors.WindowText;
        }

        private static bool parses(string address)
        {
            if (adxExcelUtils.Application == null || adxExcelUtils.Application.ActiveSheet == null)
            {
                return true;
            }
            try
            {
                // Parsing follows Excel's current reference style, so in R1C1 style the text goes
                // through the local-address parser instead.
                if (adxExcelUtils.Application.excelApp.ReferenceStyle == Excel.XlReferenceStyle.xlA1)
                {
                    adxRangeUtils.RangeByAddressA1(address);
                }
                else
                {
                    adxRangeUtils.RangeByAddressLocal(address);
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception from either parser counts as an invalid address.
                return false;
            }
        }
    }
}
