/*
 * Shows standard message boxes owned by Excel's main window when that window can be found. The
 * kind of box (warning, question, information) picks the MessageBoxIcon, and the caller's buttons
 * or OK/Cancel pick the choices.
 */
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.AddIns.XL;

namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// Message boxes over Excel's window.
    /// </summary>
    public static class Messages
    {
        private static IWin32Window owner
        {
            // This is null when no Excel application is known. It is also null when the main
            // window handle doesn't belong to a WinForms control, and then the box is shown
            // without this owner.
            get { return adxExcelUtils.Application == null ? null : Control.FromHandle(adxExcelUtils.Application.MainWindowHandle); }
        }

        public static void ShowWarning(Icon icon, string text, string caption)
        {
            MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static DialogResult ShowQuestion(Icon icon, string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(owner, text, caption, buttons, MessageBoxIcon.Question);
        }

        public static DialogResult ShowInformation(Icon icon, string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(owner, text, caption, buttons, MessageBoxIcon.Information);
        }

        /// <summary>The user may cancel.</summary>
        public static DialogResult ShowInformation(Icon icon, string text, string caption)
        {
            // With OK and Cancel, the caller must check for DialogResult.Cancel.
            return ShowInformation(icon, text, caption, MessageBoxButtons.OKCancel);
        }
    }
}
