using System;
using System.Windows.Forms;

namespace AddinExpress.AddIns.AdxControls
{
    public class Button : System.Windows.Forms.Button
    {
    }

    public class RadioButton : System.Windows.Forms.RadioButton
    {
    }

    public class Panel : System.Windows.Forms.Panel
    {
    }

    public class Label : System.Windows.Forms.Label
    {
    }

    /// <summary>
    /// A check box with a tooltip of its own.
    /// </summary>
    public class CheckBox : System.Windows.Forms.CheckBox
    {
        public ToolTip ToolTip { get; } = new ToolTip();

        public void SetTooltip(string text)
        {
            ToolTip.SetToolTip(this, text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ToolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A text box inside a control that can hold buttons beside it; Text, focus and text changes
    /// are the inner text box's.
    /// </summary>
    public class TextBox : UserControl
    {
        public TextBox()
        {
            InnerTextBox = new System.Windows.Forms.TextBox();
            InnerTextBox.Dock = DockStyle.Fill;
            InnerTextBox.GotFocus += (s, e) => OnGotFocus(e);
            InnerTextBox.LostFocus += (s, e) => OnLostFocus(e);
            InnerTextBox.TextChanged += (s, e) => OnTextChanged(e);
            Controls.Add(InnerTextBox);
            Height = InnerTextBox.PreferredHeight;
        }

        public System.Windows.Forms.TextBox InnerTextBox { get; private set; }

        public override string Text
        {
            get { return InnerTextBox.Text; }
            set { InnerTextBox.Text = value; }
        }
    }
}
