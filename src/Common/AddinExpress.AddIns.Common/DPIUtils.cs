using System;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// Sizes scaled by the screen's DPI over 96, and the task pane's indents.
    /// </summary>
    public static class DPIUtils
    {
        private static float dpi;

        public static float Dpi
        {
            get
            {
                if (dpi == 0)
                {
                    using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        dpi = graphics.DpiX;
                    }
                }
                return dpi;
            }
        }

        public static int GetSizeFromDpiInt(int size)
        {
            return (int)Math.Round(size * Dpi / 96f);
        }

        /// <summary>The short ribbon tab names are used at 144 DPI and above.</summary>
        public static bool IsShortRibbonTabNames(IntPtr windowHandle)
        {
            return Dpi >= 144;
        }

        public static int DefaultPanelRightIndent
        {
            get { return GetSizeFromDpiInt(10); }
        }

        public static int PanelControlsIndent
        {
            get { return GetSizeFromDpiInt(6); }
        }

        public static int PanelLastControlIndent
        {
            get { return GetSizeFromDpiInt(12); }
        }

        /// <summary>Scales the locations and sizes of the control's children where the DPI isn't 96.</summary>
        public static void RelocateDPIManually(Control control, bool recursive)
        {
            if (Dpi == 96)
            {
                return;
            }
            foreach (Control child in control.Controls)
            {
                child.SetBounds(GetSizeFromDpiInt(child.Left), GetSizeFromDpiInt(child.Top), GetSizeFromDpiInt(child.Width), GetSizeFromDpiInt(child.Height));
                if (recursive)
                {
                    RelocateDPIManually(child, true);
                }
            }
        }

        /// <summary>Windows XP draws the fonts larger: there they are made a point smaller.</summary>
        public static void DecreaseFontSize4XP(Control control)
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform == PlatformID.Win32NT && os.Version.Major == 5)
            {
                control.Font = new Font(control.Font.FontFamily, control.Font.Size - 1);
            }
        }
    }
}
