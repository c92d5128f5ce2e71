using System;
using System.Diagnostics;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.XL
{
    public static class adxWorksheetUtils
    {
        public static bool IsWorksheet(object sheet)
        {
            return sheet is Excel._Worksheet;
        }
    }

    public static class adxUtils
    {
        public static void ReleaseComObject(object o)
        {
            if (o != null)
            {
                Marshal.ReleaseComObject(o);
            }
        }

        /// <summary>
        /// Tooltips of a pane that is not the active window are shown all the same: once the
        /// control's handle exists, every tooltip of its check boxes gets ShowAlways.
        /// </summary>
        public static void Fix9728ToShowToolTip(Control control)
        {
            control.HandleCreated += (s, e) => showToolTipsAlways(control);
        }

        private static void showToolTipsAlways(Control control)
        {
            foreach (Control child in control.Controls)
            {
                AdxControls.CheckBox checkBox = child as AdxControls.CheckBox;
                if (checkBox != null)
                {
                    checkBox.ToolTip.ShowAlways = true;
                }
                showToolTipsAlways(child);
            }
        }
    }

    public static class adxHtmlHelp
    {
        /// <summary>Opens the help topic in the browser, with Excel's version in its address.</summary>
        public static void ShowHelpWithHostVersion(string topic, string anchor)
        {
            string url = topic + (topic.Contains("?") ? "&" : "?") + "ver=" + adxExcelUtils.Application.excelApp.Version
                + (string.IsNullOrEmpty(anchor) ? string.Empty : "#" + anchor);
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
