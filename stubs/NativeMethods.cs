// Stand-in for the Win32 calls of AddinExpress.AddIns.Windows.NativeMethods, over Windows Forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AddinExpress.AddIns.Windows
{
    /// <summary>
    /// Outside the Win32 contract, every call here goes through onUi, so a failure inside it
    /// returns false, zero or IntPtr.Zero instead of throwing.
    /// </summary>
    public static class NativeMethods
    {
        private static readonly Dictionary<IntPtr, Graphics> deviceContexts = new Dictionary<IntPtr, Graphics>();
        private static int nextDc = 1;

        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        public enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90
        }

        /// <summary>Runs on the UI thread when called from another; an error gives the default.</summary>
        private static T onUi<T>(Func<T> call)
        {
            try
            {
                Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
                return form != null && form.InvokeRequired ? (T)form.Invoke(call) : call();
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private static IntPtr handleOf(Control control)
        {
            return control == null ? IntPtr.Zero : control.Handle;
        }

        /// <summary>"#32770", the dialog class, finds the open modal dialog; else a form by its caption.</summary>
        public static IntPtr FindWindow(string className, string windowName)
        {
            return onUi(() => handleOf(Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible &&
                (className == "#32770" ? f.Modal : f.Text == windowName))));
        }

        /// <summary>
        /// Ignores childAfter and windowName and compares each direct child's Name with className,
        /// unlike Win32 FindWindowEx, which matches window class and title and continues after
        /// childAfter.
        /// </summary>
        public static IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, IntPtr windowName)
        {
            return onUi(() =>
            {
                Control control = Control.FromHandle(parent);
                return control == null ? IntPtr.Zero : handleOf(control.Controls.Cast<Control>().FirstOrDefault(c => c.Name == className));
            });
        }

        public static IntPtr GetParent(IntPtr hWnd)
        {
            return onUi(() =>
            {
                Control control = Control.FromHandle(hWnd);
                Form form = control as Form;
                return control == null ? IntPtr.Zero : handleOf(form != null && form.Owner != null ? form.Owner : control.Parent);
            });
        }

        public static bool GetWindowRect(IntPtr hWnd, out RECT rect)
        {
            Rectangle bounds = onUi(() =>
            {
                Control control = Control.FromHandle(hWnd);
                return control == null ? Rectangle.Empty : control.RectangleToScreen(new Rectangle(Point.Empty, control.Size));
            });
            rect = new RECT { Left = bounds.Left, Top = bounds.Top, Right = bounds.Right, Bottom = bounds.Bottom };
            return !bounds.IsEmpty;
        }

        /// <summary>Moves and sizes a window; HWND_TOPMOST (-1) keeps a form on top.</summary>
        public static bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int flags)
        {
            // The flags are ignored, so SWP_NOMOVE or SWP_NOSIZE still move and resize, unlike
            // Win32; of the insert-after values, only -1 has an effect.
            return onUi(() =>
            {
                Control control = Control.FromHandle(hWnd);
                if (control == null) return false;
                Form form = control as Form;
                if (form != null && hWndInsertAfter == -1) form.TopMost = true;
                control.SetBounds(x, y, cx, cy);
                return true;
            });
        }

        public static IntPtr GetFocus()
        {
            return onUi(() =>
            {
                Control control = Form.ActiveForm;
                while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
                {
                    control = ((ContainerControl)control).ActiveControl;
                }
                return handleOf(control);
            });
        }

        public static IntPtr SetFocus(IntPtr hWnd)
        {
            IntPtr previous = GetFocus();
            onUi(() =>
            {
                Control control = Control.FromHandle(hWnd);
                return control != null && control.Focus();
            });
            return previous;
        }

        /// <summary>Activates a form, which gives it the focus.</summary>
        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return onUi(() =>
            {
                Form form = Control.FromHandle(hWnd) as Form;
                if (form == null) return false;
                form.Activate();
                return true;
            });
        }

        public static bool EnableWindow(IntPtr hWnd, bool enable)
        {
            return onUi(() =>
            {
                Control control = Control.FromHandle(hWnd);
                if (control == null) return false;
                bool wasDisabled = !control.Enabled;
                control.Enabled = enable;
                return wasDisabled;
            });
        }

        /// <summary>A device context of the screen, for GetDeviceCaps.</summary>
        public static IntPtr GetDC(IntPtr hWnd)
        {
            lock (deviceContexts)
            {
                // Returns a running counter, not a device context, so the value works only with
                // this stub's GetDeviceCaps and ReleaseDC.
                IntPtr hdc = new IntPtr(nextDc++);
                deviceContexts[hdc] = Graphics.FromHwnd(hWnd);
                return hdc;
            }
        }

        public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
        {
            lock (deviceContexts)
            {
                Graphics graphics;
                if (!deviceContexts.TryGetValue(hDC, out graphics)) return 0;
                graphics.Dispose();
                deviceContexts.Remove(hDC);
                return 1;
            }
        }

        public static int GetDeviceCaps(IntPtr hdc, DeviceCap index)
        {
            lock (deviceContexts)
            {
                Graphics graphics = deviceContexts[hdc];
                return (int)(index == DeviceCap.LOGPIXELSX ? graphics.DpiX : graphics.DpiY);
            }
        }
    }
}
