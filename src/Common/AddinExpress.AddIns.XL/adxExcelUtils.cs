/*
 * Keeps the Excel application as one shared static that the add-in's helpers read, together with
 * the culture of the current UI language and Excel's major version. Initialize builds it, and
 * passing null clears it, so callers such as the progress dialog check for null. BackupWorksheet
 * copies a sheet within its own workbook.
 */
using System;
using System.Drawing;
using System.Globalization;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Templates.Localization;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.XL
{
    /// <summary>
    /// The Excel application the add-in runs in, set once at start by Initialize.
    /// </summary>
    public static class adxExcelUtils
    {
        public class ExcelApplication
        {
            internal ExcelApplication(Excel._Application app)
            {
                excelApp = app;
                // A specific culture is created from the UI language name, e.g. a neutral "de"
                // gives "de-DE".
                excelCulture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentUICulture.Name);
                int major;
                // Only the part before the first dot counts: "16.0" gives 16, and text that does
                // not parse leaves 0.
                int.TryParse(app.Version.Split('.')[0], out major);
                // A number the enum lacks, such as 17 or that 0, becomes Unknown.
                appVersion = Enum.IsDefined(typeof(ExcelVersion), major) ? (ExcelVersion)major : ExcelVersion.Unknown;
            }

            public readonly Excel._Application excelApp;
            public readonly CultureInfo excelCulture;
            public readonly ExcelVersion appVersion;

            public IntPtr MainWindowHandle { get { return new IntPtr(excelApp.Hwnd); } }
            public object ActiveSheet { get { return excelApp.ActiveSheet; } }
            public Excel.Workbook ActiveWorkbook { get { return excelApp.ActiveWorkbook; } }
            public Excel.Workbooks Workbooks { get { return excelApp.Workbooks; } }
        }

        public static ExcelApplication Application { get; private set; }

        public static void Initialize(Excel._Application app)
        {
            Application = app == null ? null : new ExcelApplication(app);
        }

        /// <summary>
        /// Copies the sheet into its workbook after itself, under newName where one is given, and
        /// makes the sheet active again. Warns and returns false where the copy fails.
        /// </summary>
        public static bool BackupWorksheet(Excel._Worksheet sheet, string caption, Icon icon, string newName)
        {
            try
            {
                // Before is left missing, so the copy goes right after the sheet and becomes the
                // active sheet, which the renaming below relies on.
                sheet.Copy(Type.Missing, sheet);
                if (newName != null)
                {
                    ((Excel._Worksheet)Application.ActiveSheet).Name = newName;
                }
                sheet.Activate();
                return true;
            }
            catch (Exception ex)
            {
                // A failure of the copy, the rename or the activation is reported here instead of
                // being thrown.
                Messages.ShowWarning(icon, string.Format(messages.WarningBackupFailed, ex.Message), caption);
                return false;
            }
        }
    }
}
