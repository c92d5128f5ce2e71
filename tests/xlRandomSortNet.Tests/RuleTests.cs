/*
 * Checks the guards the features rely on: refused ranges, a protected sheet or workbook, cell edit
 * mode, the subtotal prompt and its don't-ask option, R1C1 addresses, spinner bounds and the
 * minimum width of the pane's region. Each test opens its own Harness, reaches the pane through
 * FeatureTests.OpenShuffle or the Select Randomly button, and reads the dialog texts the harness
 * recorded. Some tests swap Harness.Answer before the run that raises a dialog, so they can pick
 * the reply. Cell edit mode is brought about by editing the host window's DataGridView named grid.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Templates.CustomControls;
using AddinExpress.AddIns.xlRandomSortNet;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace xlRandomSortNet.Tests
{
    /// <summary>
    /// The checks and error paths the features rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// ZZZZ lies past Excel's last column, A:A is a whole column, and the two areas overlap on
        /// B2:B3. PROTECTED is a marker, not an address.
        /// </summary>
        [Theory]
        [InlineData("A1:ZZZZ9", "Please select a valid range.")]
        [InlineData("A:A", "Entire rows or columns are selected.")]
        [InlineData("A1:B3,B2:C4", "The areas of the selected range overlap.")]
        [InlineData("PROTECTED", "The worksheet is protected.")]
        public void ARefusedRangeWarnsAndChangesNothing(string address, string message)
        {
            using (Harness h = new Harness())
            {
                string[][] before = h.Values("A1:C6");
                TaskPaneRandomSorter pane = FeatureTests.OpenShuffle(h);
                // For the marker, the sheet is protected and the range the pane found is kept.
                if (address == "PROTECTED")
                {
                    h.Sheet.ProtectContents = true;
                }
                else
                {
                    pane.textBoxRange.RangeAddress = address;
                    pane.checkHasHeaders.Checked = false;
                }
                h.Run("buttonMix");
                Assert.Contains(h.Dialogs, d => d.StartsWith(message));
                // A refused run must leave the cells as they were and add no backup sheet.
                Assert.Equal(before, h.Values("A1:C6"));
                Assert.Single(((Excel.Workbook)h.Sheet.Parent).Worksheets);
            }
        }

        [Fact]
        public void TheRibbonButtonsAreRefusedOnAProtectedSheetAndInCellEditMode()
        {
            using (Harness h = new Harness())
            {
                h.Sheet.ProtectContents = true;
                h.ClickShuffle();
                Assert.Contains("The worksheet is protected. Unprotect it and try again.", h.Dialogs);
                // A refused button must not open the pane.
                Assert.Null(h.Pane);

                h.Sheet.ProtectContents = false;
                DataGridView grid = Harness.Find<DataGridView>(h.Window, "grid");
                // Editing a grid cell is what puts the host into cell edit mode here.
                grid.CurrentCell = grid[0, 0];
                grid.BeginEdit(true);
                h.ClickSelectRandomly();
                Assert.Contains(h.Dialogs, d => d.StartsWith("Excel is in cell edit mode."));
                Assert.Null(h.Pane);
                grid.EndEdit();
                // Once the edit ends, the same button is expected to open the pane.
                h.ClickShuffle();
                Assert.NotNull(h.Pane);
            }
        }

        [Fact]
        public void CellEditModeDisablesTheOpenPaneUntilTheEditEnds()
        {
            using (Harness h = new Harness())
            {
                TaskPaneRandomSorter pane = FeatureTests.OpenShuffle(h);
                DataGridView grid = Harness.Find<DataGridView>(h.Window, "grid");
                grid.CurrentCell = grid[0, 0];
                grid.BeginEdit(true);
                // An open pane must disable its run button during the edit and re-enable it
                // afterwards.
                Assert.False(h.Control<Button>("buttonMix").Enabled);
                grid.EndEdit();
                Assert.True(h.Control<Button>("buttonMix").Enabled);
            }
        }

        [Theory]
        [InlineData(DialogResult.OK)]
        [InlineData(DialogResult.Cancel)]
        public void AProtectedWorkbookWithBackupTickedAsksThenRunsWithoutABackup(DialogResult answer)
        {
            // Eight rows of two numbers, with no header, so all 16 values can move.
            using (Harness h = new Harness("1,2\n3,4\n5,6\n7,8\n9,10\n11,12\n13,14\n15,16\n"))
            {
                string[][] before = h.Values("A1:B8");
                // A protected workbook structure blocks adding the backup sheet, so the run must
                // ask first.
                h.App.ActiveWorkbook.ProtectStructure = true;
                TaskPaneRandomSorter pane = FeatureTests.OpenShuffle(h);
                h.Control<RadioButton>("radioSortAllCells").Checked = true;
                // The reply is swapped in just before the run; the unregistered notice still gets
                // No.
                h.Answer = (form, text) => text.Contains("not registered") ? DialogResult.No : answer;
                h.Run("buttonMix");

                Assert.Contains(h.Dialogs, d => d.StartsWith("The workbook is protected"));
                // No backup sheet is added, whatever the reply.
                Assert.Single(h.App.ActiveWorkbook.Worksheets);
                // OK lets the shuffle run without a backup, so the values change; Cancel leaves
                // them as they were.
                Assert.Equal(answer == DialogResult.OK, !before.SelectMany(r => r).SequenceEqual(h.Values("A1:B8").SelectMany(r => r)));
                // OK also unticks Backup, while Cancel leaves it ticked.
                Assert.Equal(answer != DialogResult.OK, pane.checkBoxBackup.Checked);
            }
        }

        [Fact]
        public void SubtotalsAreAskedAboutUntilTheUserSaysNotToAsk()
        {
            // B3 holds a SUBTOTAL formula over B1:B2. The semicolon keeps the formula in one CSV
            // field, since a comma would split it.
            using (Harness h = new Harness("1,2\n3,4\n5,=SUBTOTAL(9;B1:B2)\n"))
            {
                FeatureTests.OpenShuffle(h);
                h.Answer = (form, text) =>
                {
                    // Ticks the dialog's don't-ask box when it has one, so the first subtotal
                    // prompt also turns the option off.
                    Control[] dontAsk = form.Controls.Find("dontAskAgain", true);
                    if (dontAsk.Length == 1) ((CheckBox)dontAsk[0]).Checked = true;
                    return text.Contains("not registered") ? DialogResult.No : DialogResult.OK;
                };
                h.Run("buttonMix");
                // The subtotal prompt is recorded with the text "Shuffle". After the first run
                // there is exactly one, and AlwaysAskAboutSubtotals is stored as false under the
                // options key.
                Assert.Equal(1, h.Dialogs.Count(d => d == "Shuffle"));
                Assert.False(adxRegSettings.RegGetBoolValue(Harness.OptionsKey, "AlwaysAskAboutSubtotals", true));
                h.Run("buttonMix");
                // The second run must not ask again, so the count stays at one.
                Assert.Equal(1, h.Dialogs.Count(d => d == "Shuffle"));
            }
        }

        [Fact]
        public void TheR1C1ReferenceStyleIsShownAndRead()
        {
            using (Harness h = new Harness("1,2,3\n4,5,6\n7,8,9\n10,11,12\n"))
            {
                // The R1C1 style is set before the pane opens. From A1, the 4-by-3 data is then
                // shown as R1C1:R4C3.
                h.App.ReferenceStyle = Excel.XlReferenceStyle.xlR1C1;
                h.Sheet.get_Range("A1").Select();
                h.ClickSelectRandomly();
                Assert.Equal("R1C1:R4C3", h.Pane.textBoxRange.RangeAddress);
                h.Control<Spinner>("spinnerNumberRows").Value = 2;
                h.Run("buttonSelect");
                Excel.Range selection = (Excel.Range)h.App.Selection;
                Assert.Equal(2, selection.Areas.Count);
                // After picking 2 rows, the range box must show the new selection in R1C1 form as
                // well.
                Assert.Equal(selection.get_Address(true, true, Excel.XlReferenceStyle.xlR1C1), h.Pane.textBoxRange.RangeAddress);
                Assert.StartsWith("R", h.Pane.textBoxRange.RangeAddress);
            }
        }

        [Fact]
        public void TheRowSpinnersHoldTheirBounds()
        {
            using (Harness h = new Harness())
            {
                h.ClickSelectRandomly();
                Spinner percent = h.Control<Spinner>("spinnerPercentRows"), number = h.Control<Spinner>("spinnerNumberRows");
                // The percent spinner is clamped to 1 through 99. The number spinner tops out at
                // 1048576, Excel's row count.
                percent.Value = 150;
                Assert.Equal(99, percent.Value);
                percent.Value = 0;
                Assert.Equal(1, percent.Value);
                number.Value = 2000000;
                Assert.Equal(1048576, number.Value);
            }
        }

        [Fact]
        public void ThePaneRegionCannotBeDraggedNarrowerThanThePanesMinimumButCanBeWidened()
        {
            using (Harness h = new Harness())
            {
                TaskPaneRandomSorter pane = FeatureTests.OpenShuffle(h);
                // The host window holds a single SplitContainer, and the pane lives in one of its
                // panels.
                SplitContainer split = h.Window.Controls.OfType<SplitContainer>().Single();
                int width = pane.Width;
                // Dragging 210 pixels to the right would squeeze the pane below its minimum, so
                // its width must not change. Dragging 100 pixels to the left must widen it by
                // exactly 100.
                dragSplitter(split, 210);
                Assert.Equal(width, pane.Width);
                dragSplitter(split, -100);
                Assert.Equal(width + 100, pane.Width);
            }
        }

        /// <summary>Presses the mouse on the splitter, moves it by the given pixels and lets go.</summary>
        private static void dragSplitter(SplitContainer split, int by)
        {
            // SplitterDistance is where the splitter bar starts, so adding half its width aims at
            // the bar's middle. For example, a distance of 600 and a width of 4 give 602.
            int x = split.SplitterDistance + split.SplitterWidth / 2;
            foreach (var step in new[] { new { Name = "OnMouseDown", X = x }, new { Name = "OnMouseMove", X = x + by }, new { Name = "OnMouseUp", X = x + by } })
            {
                // The protected OnMouse methods are looked up on Control. Invoking them dispatches
                // to SplitContainer's overrides, so the drag runs its own splitter logic.
                typeof(Control).GetMethod(step.Name, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(split, new object[] { new MouseEventArgs(MouseButtons.Left, 1, step.X, split.Height / 2, 0) });
            }
            Application.DoEvents();
        }
    }
}
