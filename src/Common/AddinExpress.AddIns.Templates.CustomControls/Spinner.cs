using System;
using System.Globalization;
using System.Windows.Forms;

namespace AddinExpress.AddIns.Templates.CustomControls
{
    public class ValueChangingEventArgs : EventArgs
    {
        public ValueChangingEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// A number box that raises ValueChanging before every change, by code, the arrows or typing;
    /// a cancelled change is not applied, and a change is held between Minimum and Maximum.
    /// </summary>
    public class Spinner : NumericUpDown
    {
        public event EventHandler<ValueChangingEventArgs> ValueChanging;

        public new decimal Value
        {
            get { return base.Value; }
            set { change(value); }
        }

        private void change(decimal newValue)
        {
            if (newValue == base.Value)
            {
                return;
            }
            ValueChangingEventArgs args = new ValueChangingEventArgs(newValue);
            if (ValueChanging != null) ValueChanging(this, args);
            if (!args.Cancel)
            {
                base.Value = Math.Max(Minimum, Math.Min(Maximum, newValue));
            }
            UpdateEditText();
        }

        public override void UpButton()
        {
            change(base.Value + Increment);
        }

        public override void DownButton()
        {
            change(base.Value - Increment);
        }

        protected override void UpdateEditText()
        {
            // Typed text, when the box loses the focus, goes through ValueChanging like any change.
            if (UserEdit)
            {
                ValidateEditText();
                return;
            }
            base.UpdateEditText();
            // Mono leaves the flag set when the text was already the same, and then takes the next
            // typed text for its own: cleared here, typing marks the box as edited by the user.
            ChangingText = false;
        }

        protected override void ValidateEditText()
        {
            UserEdit = false;
            decimal typed;
            if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out typed))
            {
                change(typed);
            }
            UpdateEditText();
        }
    }
}
