/*
 * Guards commands with a list of rules. Check walks the kinds in the order given and asks refusal
 * for each one. At the first rule that fails it shows a warning, or an OK/Cancel question for the
 * subtotal rule in the mtBoolean mode, and returns. Rules on Excel's state read the application
 * through the app property. Rules on a range read the range passed in, and all of them except
 * lcCells pass when that range is null. IsUserControlWhenRibbonClick is a separate check that
 * refuses while the user is not in control of Excel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Templates.Localization;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.XL
{
    /// <summary>
    /// Rules that Excel's state, or the range to work on, must meet before a command runs. Each
    /// kind is one rule with its own message; the first refusal is shown and ends the check.
    /// </summary>
    public static class LaunchConditions
    {
        /// <summary>
        /// The order of these members is part of the rules. Check treats every kind from
        /// lcOptimizeOff onward as a rule on the range, so moving a member across that point
        /// changes which result its refusal gives.
        /// </summary>
        public enum lcKind
        {
            CellEditMode,
            ProtectedView,
            ActiveWorkbook,
            ActiveWorksheet,
            SheetProtected,
            lcOptimizeOff,
            lcOnlyOneAreaReference,
            lcCells,
            lcMultiAreaReference,
            lcRowsOrColumnSelected,
            lcWorksheet,
            lcIncludeSubtotals,
            lcUnprotectedSheet,
            lcIsSubtotals
        }

        /// <summary>
        /// lcrOk means every kind passed. Fail means a rule on Excel's state refused.
        /// lcrEnterParams means a rule on the range refused, or the subtotal question was
        /// cancelled.
        /// </summary>
        public enum CheckResult
        {
            lcrOk,
            Fail,
            lcrEnterParams
        }

        /// <summary>
        /// Only the pair mtBoolean and lcIsSubtotals turns a refusal into a question; every other
        /// refusal is a plain warning.
        /// </summary>
        public enum MessageType
        {
            mtWarning,
            mtBoolean
        }

        /// <summary>
        /// Each use reads the application again through adxExcelUtils, so every rule sees Excel's
        /// state at the moment it is checked.
        /// </summary>
        private static Excel._Application app
        {
            get { return adxExcelUtils.Application.excelApp; }
        }

        /// <summary>Checks Excel's state; a refusal gives Fail.</summary>
        public static CheckResult Check(Icon icon, string caption, lcKind[] kinds)
        {
            // With a null range, every range rule but lcCells passes, since each of them returns
            // null for a missing range.
            return Check(icon, caption, kinds, null);
        }

        /// <summary>Checks Excel's state and the range; a refusal of the range gives lcrEnterParams.</summary>
        public static CheckResult Check(Icon icon, string caption, lcKind[] kinds, Excel.Range range)
        {
            // In mtWarning mode no question is ever asked, so this local is never written and only
            // fills the ref parameter.
            bool dontAskAgain = false;
            return Check(icon, caption, kinds, range, MessageType.mtWarning, ref dontAskAgain);
        }

        /// <summary>
        /// With mtBoolean, a question kind asks OK/Cancel with a "don't ask again" box, whose answer
        /// comes back in dontAskAgain; Cancel gives lcrEnterParams.
        /// </summary>
        public static CheckResult Check(Icon icon, string caption, lcKind[] kinds, Excel.Range range, MessageType messageType, ref bool dontAskAgain)
        {
            // Kinds are checked in array order and only the first refusal is reported. An empty
            // array gives lcrOk, and a repeated kind is simply checked twice.
            foreach (lcKind kind in kinds)
            {
                string message = refusal(kind, range);
                if (message == null)
                {
                    continue;
                }
                // The kinds from lcOptimizeOff on are rules on the range.
                bool rangeRule = kind >= lcKind.lcOptimizeOff;
                // If the user answers OK, the loop goes on to the later kinds. Cancel, or closing
                // the dialog, falls through to the return below, which gives lcrEnterParams
                // because lcIsSubtotals is a range kind. dontAskAgain is written whichever button
                // is pressed.
                if (kind == lcKind.lcIsSubtotals && messageType == MessageType.mtBoolean)
                {
                    if (askWithDontAskAgain(message, caption, ref dontAskAgain) == DialogResult.OK)
                    {
                        continue;
                    }
                }
                else
                {
                    Messages.ShowWarning(icon, message, caption);
                }
                // Example: kinds {ActiveWorkbook, lcCells} with no workbook open shows
                // LaunchNoWorkbook and gives Fail. With a workbook open and a null range, the same
                // kinds show WarningSelectValidRange and give lcrEnterParams.
                return rangeRule ? CheckResult.lcrEnterParams : CheckResult.Fail;
            }
            return CheckResult.lcrOk;
        }

        /// <summary>The rule's message where Excel's state or the range breaks it, else null.</summary>
        private static string refusal(lcKind kind, Excel.Range range)
        {
            switch (kind)
            {
                case lcKind.CellEditMode:
                    // Excel's Ready is false while it cannot take input, for example while a cell
                    // is being edited.
                    return app.Ready ? null : messages.LaunchCellEditMode;
                case lcKind.ActiveWorkbook:
                    return app.ActiveWorkbook != null ? null : messages.LaunchNoWorkbook;
                case lcKind.ActiveWorksheet:
                    return adxWorksheetUtils.IsWorksheet(app.ActiveSheet) ? null : messages.LaunchNoWorksheet;
                case lcKind.SheetProtected:
                    Excel._Worksheet active = app.ActiveSheet as Excel._Worksheet;
                    // An active sheet that is not a worksheet, such as a chart sheet, passes this
                    // rule; only a worksheet whose contents are protected refuses.
                    return active == null || !active.ProtectContents ? null : messages.ProtectedSheet;
                case lcKind.lcCells:
                    // CellsCount adds rows times columns over all areas as a long, so a
                    // whole-sheet selection does not overflow.
                    return range != null && adxRangeUtils.CellsCount(range) > 0 ? null : messages.WarningSelectValidRange;
                case lcKind.lcMultiAreaReference:
                    return range == null || !areasOverlap(range) ? null : messages.LaunchOverlappingAreas;
                case lcKind.lcRowsOrColumnSelected:
                    return range == null || !wholeRowsOrColumns(range) ? null : messages.LaunchRowsOrColumnsSelected;
                case lcKind.lcWorksheet:
                    return range == null || adxWorksheetUtils.IsWorksheet(range.Worksheet) ? null : messages.LaunchNoWorksheet;
                case lcKind.lcUnprotectedSheet:
                    return range == null || !range.Worksheet.ProtectContents ? null : messages.ProtectedSheet;
                case lcKind.lcIsSubtotals:
                    return range == null || !hasSubtotals(range) ? null : messages.LaunchSubtotals;
                default:
                    // ProtectedView, lcOptimizeOff, lcOnlyOneAreaReference and lcIncludeSubtotals
                    // refuse nothing that Excel here can hold: there is no protected view, and a
                    // range is always on one sheet.
                    return null;
            }
        }

        private static bool areasOverlap(Excel.Range range)
        {
            // Each area becomes a rectangle in sheet coordinates (X = column, Y = row, width =
            // columns, height = rows). A1:B2 gives (1,1,2,2) and B2:C3 gives (2,2,2,2), which
            // intersect at B2. The adjacent areas A1:A2 (1,1,1,2) and B1:B2 (2,1,1,2) only touch:
            // 2 < 1 + 1 is false, so IntersectsWith reports no overlap.
            Rectangle[] areas = range.Areas.Cast<Excel.Range>()
                .Select(a => new Rectangle(a.Column, a.Row, a.Columns.Count, a.Rows.Count)).ToArray();
            // Every pair is compared once, so a single area never counts as overlapping.
            for (int i = 0; i < areas.Length; i++)
            {
                for (int j = i + 1; j < areas.Length; j++)
                {
                    if (areas[i].IntersectsWith(areas[j])) return true;
                }
            }
            return false;
        }

        private static bool wholeRowsOrColumns(Excel.Range range)
        {
            // The sheet's full height and width come from Worksheet.Cells. An area as tall as the
            // sheet is one or more whole columns, and an area as wide as the sheet is one or more
            // whole rows.
            int sheetRows = range.Worksheet.Cells.Rows.Count, sheetColumns = range.Worksheet.Cells.Columns.Count;
            return range.Areas.Cast<Excel.Range>().Any(a => a.Rows.Count == sheetRows || a.Columns.Count == sheetColumns);
        }

        private static bool hasSubtotals(Excel.Range range)
        {
            // Convert.ToString turns an empty cell's null into an empty string, so such a cell
            // never matches. Leading blanks and letter case are ignored, and Any stops at the
            // first match.
            return range.Cast<Excel.Range>().Any(cell =>
                Convert.ToString(cell.get_Value()).TrimStart().StartsWith("=SUBTOTAL(", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds a fixed-size modal dialog. Enter acts as OK through AcceptButton, and Esc or the
        /// close box gives Cancel through CancelButton and ShowDialog.
        /// </summary>
        private static DialogResult askWithDontAskAgain(string message, string caption, ref bool dontAskAgain)
        {
            using (Form form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(380, 130);
                form.MinimizeBox = form.MaximizeBox = false;
                System.Windows.Forms.Label text = new System.Windows.Forms.Label { Text = message, Location = new Point(12, 12), Size = new Size(356, 50) };
                System.Windows.Forms.CheckBox dontAsk = new System.Windows.Forms.CheckBox { Text = messages.DontAskAgain, Location = new Point(12, 66), AutoSize = true, Name = "dontAskAgain" };
                System.Windows.Forms.Button ok = new System.Windows.Forms.Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(208, 96) };
                System.Windows.Forms.Button cancel = new System.Windows.Forms.Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(292, 96) };
                form.Controls.AddRange(new Control[] { text, dontAsk, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                DialogResult result = form.ShowDialog();
                // The box is read after ShowDialog returns but before the using block disposes the
                // form and its controls.
                dontAskAgain = dontAsk.Checked;
                return result;
            }
        }

        /// <summary>Commands run only while a user, not automation, drives Excel.</summary>
        public static bool IsUserControlWhenRibbonClick(string caption)
        {
            // Excel's UserControl is true when the user started Excel or has taken it over; the
            // warning below is shown with no icon.
            if (app.UserControl)
            {
                return true;
            }
            Messages.ShowWarning(null, messages.LaunchNotUserControl, caption);
            return false;
        }
    }
}
