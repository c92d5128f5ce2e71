/*
 * Runs a long job on the calling thread while a small dialog shows its text and progress bar and
 * offers Cancel. DialogExecuteThread creates a ProgressValueArgs, links it to the dialog through
 * Form, and passes it to the job. When the job sets Text or MaxValue or calls UpdatePosition, the
 * dialog is repainted; UpdatePosition also pumps messages so a Cancel click can set Cancel, which
 * the job must check itself. The link is cleared before the dialog closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.AddIns.Templates.Localization;
using AddinExpress.AddIns.XL;

namespace AddinExpress.AddIns.Templates
{
    public delegate void ProgressMethod(ProgressValueArgs e);

    /// <summary>
    /// What a long job tells its progress dialog, and the dialog's Cancel.
    /// </summary>
    public class ProgressValueArgs
    {
        /// <summary>
        /// Measures the time since the last repaint and message pump, so UpdatePosition does both
        /// at most about every 50 ms, however fast the steps come.
        /// </summary>
        private readonly Stopwatch sincePump = Stopwatch.StartNew();
        private string text;
        private int maxValue;
        /// <summary>
        /// Null when no dialog is shown, as when useForm is false; the setters and UpdatePosition
        /// then only store their values.
        /// </summary>
        internal ProgressForm Form;

        public object DataObj { get; internal set; }
        public int Position { get; private set; }

        /// <summary>Set by the dialog's Cancel button.</summary>
        public bool Cancel { get; set; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (Form != null) Form.ShowProgress();
            }
        }

        public int MaxValue
        {
            get { return maxValue; }
            set
            {
                maxValue = value;
                // A new maximum starts a new count, so Position goes back to 0.
                Position = 0;
                if (Form != null) Form.ShowProgress();
            }
        }

        /// <summary>One step done; now and then the dialog is repainted and its Cancel button heard.</summary>
        public void UpdatePosition()
        {
            Position++;
            if (Form != null && sincePump.ElapsedMilliseconds > 50)
            {
                Form.ShowProgress();
                // The job keeps the UI thread busy, so without this the Cancel click would never
                // be handled.
                Application.DoEvents();
                sincePump.Restart();
            }
        }
    }

    /// <summary>
    /// A progress dialog with the job's caption, text and bar, and Cancel. The job runs on the UI
    /// thread, since it touches the pane and Excel.
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly ProgressValueArgs args;
        private readonly System.Windows.Forms.Label label = new System.Windows.Forms.Label();
        private readonly ProgressBar bar = new ProgressBar();

        private ProgressForm(ProgressValueArgs args, string caption)
        {
            this.args = args;
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(360, 100);
            label.SetBounds(12, 10, 336, 20);
            bar.SetBounds(12, 36, 336, 20);
            System.Windows.Forms.Button cancel = new System.Windows.Forms.Button { Text = ui.Cancel, Location = new Point(273, 66), Name = "buttonCancel" };
            cancel.Click += (s, e) => args.Cancel = true;
            Controls.AddRange(new Control[] { label, bar, cancel });
        }

        internal void ShowProgress()
        {
            label.Text = args.Text;
            // The bar's maximum is at least 1, so a MaxValue of 0 still gives a valid bar; the
            // value is clamped to it, e.g. Position 12 with MaxValue 10 shows a full bar.
            bar.Maximum = Math.Max(args.MaxValue, 1);
            bar.Value = Math.Min(args.Position, bar.Maximum);
            Refresh();
        }

        /// <summary>Runs the method, with the dialog shown where useForm is set.</summary>
        public static void DialogExecuteThread(ProgressMethod method, bool useForm, object data, string caption)
        {
            ProgressValueArgs args = new ProgressValueArgs { DataObj = data };
            if (!useForm)
            {
                method(args);
                return;
            }
            using (ProgressForm form = new ProgressForm(args, caption))
            {
                args.Form = form;
                // The dialog's owner is Excel's main window only when that handle belongs to a
                // Form in this process; otherwise the dialog has no owner.
                Form owner = adxExcelUtils.Application == null ? null : Control.FromHandle(adxExcelUtils.Application.MainWindowHandle) as Form;
                form.Show(owner);
                form.ShowProgress();
                try
                {
                    method(args);
                }
                finally
                {
                    // Cleared before closing, so later reports through the same args never touch
                    // the disposed dialog.
                    args.Form = null;
                    form.Close();
                }
            }
        }
    }
}
