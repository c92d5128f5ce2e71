/*
 * Exercises each user-facing feature of the add-in once, with the add-in started through the
 * example program by Harness. The features are the ribbon tab built on connect, the licence
 * notice, button enabling that follows workbook and window state, the Shuffle and Select Randomly
 * panes and their modes, the range box, options kept in the registry, and add-in registration.
 * Each test opens its own Harness in a using block, so Excel, the module and the dialog-answering
 * timer are torn down before the next test starts. OpenShuffle is also used by RuleTests to reach
 * the Shuffle pane from a known selection.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.xlRandomSortNet;
using AddinExpress.MSO;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace xlRandomSortNet.Tests
{
    /// <summary>
    /// Each feature once, through the add-in as example/ starts it.
    /// </summary>
    public class FeatureTests
    {
        [Fact]
        public void ConnectingPutsUpTheTabGroupAndButtons()
        {
            using (Harness h = new Harness())
            {
                // The ribbon controls are looked up by their id names in the host window.
                // Harness.Find uses Single, so a missing or duplicated id fails here.
                Assert.Equal("Ixnenex Data", Harness.Find<TabPage>(h.Window, "TabIxnenex").Text);
                Assert.Equal("Random Sorter", Harness.Find<GroupBox>(h.Window, "TabIxnenex_GroupRandomize").Text);
                Assert.Equal("Shuffle", Harness.Find<Button>(h.Window, "TabIxnenex_GroupRandomize_ButtonShuffle").Text);
                Assert.Equal("Select Randomly", Harness.Find<Button>(h.Window, "TabIxnenex_GroupRandomize_ButtonSelectRandomly").Text);
            }
        }

        [Fact]
        public void TheLicenceCheckFindsTheProductUnregisteredAndShowsItsNotice()
        {
            using (Harness h = new Harness())
            {
                // The notice is shown while the add-in connects. The Harness timer answers it with
                // No and records its text. The stub licence component always reports the product
                // as not registered, not activated and with no trial days.
                Assert.Contains(h.Dialogs, d => d.Contains("Random Sorter 2018 is not registered"));
                // Running the check again in OnRun mode is expected to fail for the same reason.
                Assert.False(new AdxThreadInfoCheck(false).Execute(Consts.GetThreadInfoProperties(), AdxThreadInfoCheck.DialogueMode.OnRun, DisplayModeParameters.Instance));
                Assert.Equal("Random Sorter 2018 (unregistered)", Harness.Find<Label>(OpenShuffle(h), "labelProduct").Text);
            }
        }

        [Fact]
        public void TheButtonsFollowTheSheetAndWindow()
        {
            using (Harness h = new Harness())
            {
                Button shuffle = Harness.Find<Button>(h.Window, "TabIxnenex_GroupRandomize_ButtonShuffle");
                // Closing the active workbook must disable Shuffle, and a new workbook with an
                // active sheet must enable it again.
                h.App.ActiveWorkbook.Close();
                Assert.False(shuffle.Enabled);
                h.App.Workbooks.Add();
                h.Sheet.Activate();
                Assert.True(shuffle.Enabled);

                // A separate button is handed to a new handler over the module's events. This
                // shows that minimizing the workbook window alone disables the button and
                // restoring it enables the button again.
                ADXRibbonButton control = new ADXRibbonButton(new System.ComponentModel.Container());
                new ExcelButtonEnabledStateHandler(h.Module.GetEvents(), null, new IADXRibbonComponent[] { control });
                h.App.ActiveWorkbook.Window.WindowState = Excel.XlWindowState.xlMinimized;
                Assert.False(control.Enabled);
                h.App.ActiveWorkbook.Window.WindowState = Excel.XlWindowState.xlNormal;
                Assert.True(control.Enabled);
            }
        }

        /// <summary>
        /// B3 lies inside the default data, which is six lines of three fields and so spans A1:C6.
        /// Clicking Shuffle from there lets the pane grow the selection to that whole region.
        /// </summary>
        internal static TaskPaneRandomSorter OpenShuffle(Harness h)
        {
            h.Sheet.get_Range("B3").Select();
            h.ClickShuffle();
            return h.Pane;
        }

        [Fact]
        public void ShuffleOpensThePaneOnTheShufflePanelWithTheSelectionGrownToItsRegion()
        {
            using (Harness h = new Harness())
            {
                TaskPaneRandomSorter pane = OpenShuffle(h);
                Assert.True(h.Control<Panel>("panelShuffle").Visible);
                Assert.False(h.Control<Panel>("panelSelectRandomly").Visible);
                Assert.Equal("Shuffle", pane.Text);
                Assert.Equal("$A$1:$C$6", pane.textBoxRange.RangeAddress);
                // The add-in is expected to detect the text row above the data and tick Has
                // Headers.
                Assert.True(pane.checkHasHeaders.Checked);
            }
        }

        /// <summary>
        /// A header row A to D over seven rows of the distinct numbers 1 to 28, so the data is
        /// A2:D8. Because every value is unique, the assertions can tell where each one moved.
        /// </summary>
        private const string grid = "A,B,C,D\n1,2,3,4\n5,6,7,8\n9,10,11,12\n13,14,15,16\n17,18,19,20\n21,22,23,24\n25,26,27,28\n";

        /// <summary>
        /// Puts the values in a fixed order so that two arrays compare as multisets. The order is
        /// string order ("10" sorts before "2"), which does not matter here.
        /// </summary>
        private static string[] sorted(string[] values)
        {
            return values.OrderBy(v => v).ToArray();
        }

        [Theory]
        [InlineData("radioSortEachRow")]
        [InlineData("radioSortEachColumn")]
        [InlineData("radioSortEntireRows")]
        [InlineData("radioSortEntireColumns")]
        [InlineData("radioSortAllCells")]
        public void ShuffleMovesTheValuesAsItsModeSays(string mode)
        {
            using (Harness h = new Harness(grid))
            {
                string[][] before = h.Values("A2:D8");
                OpenShuffle(h);
                h.Control<RadioButton>(mode).Checked = true;
                h.Run("buttonMix");
                string[][] after = h.Values("A2:D8");

                // Has Headers is ticked, so the header row must stay in place.
                Assert.Equal(new[] { "A", "B", "C", "D" }, h.Values("A1:D1")[0]);
                // With the backup option left as the pane opens it, a run is expected to leave a
                // copy named "Sheet1 (2)" as the first sheet.
                Assert.Equal("Sheet1 (2)", ((Excel.Workbook)h.Sheet.Parent).Worksheets[1].Name);
                // The flattened data must differ from before, so the run must have moved
                // something.
                Assert.NotEqual(before.SelectMany(r => r), after.SelectMany(r => r));
                // Joins each row's values into one string (in each-row mode, after sorting them)
                // and then orders those strings. Two grids compare equal when they hold the same
                // rows in any order. For example, "1,2,3,4" and "5,6,7,8" give the same array
                // whichever comes first.
                Func<string[][], string[]> rows = v => v.Select(r => string.Join(",", mode == "radioSortEachRow" ? sorted(r) : r)).OrderBy(r => r).ToArray();
                // Works like rows, but per column: it takes item c of every row, sorting the
                // column's values first in each-column mode.
                Func<string[][], string[]> columns = v => Enumerable.Range(0, 4).Select(c => v.Select(r => r[c]).ToArray())
                    .Select(c => string.Join(",", mode == "radioSortEachColumn" ? sorted(c) : c)).OrderBy(c => c).ToArray();
                switch (mode)
                {
                    case "radioSortEachRow":
                        // In each-row mode, every row keeps its own four values and only reorders
                        // them.
                        for (int r = 0; r < before.Length; r++) Assert.Equal(sorted(before[r]), sorted(after[r]));
                        break;
                    case "radioSortEachColumn":
                        Assert.Equal(columns(before), columns(after));
                        // In each-column mode, each column keeps its own seven values, checked
                        // column by column at the same index.
                        for (int c = 0; c < 4; c++) Assert.Equal(sorted(before.Select(r => r[c]).ToArray()), sorted(after.Select(r => r[c]).ToArray()));
                        break;
                    case "radioSortEntireRows":
                        // Entire rows stay intact and only change places.
                        Assert.Equal(rows(before), rows(after));
                        break;
                    case "radioSortEntireColumns":
                        Assert.Equal(columns(before), columns(after));
                        break;
                    default:
                        // For all cells, the 28 values stay the same as a multiset, but neither
                        // the rows nor the columns may survive intact.
                        Assert.Equal(sorted(before.SelectMany(r => r).ToArray()), sorted(after.SelectMany(r => r).ToArray()));
                        Assert.NotEqual(rows(before), rows(after));
                        Assert.NotEqual(columns(before), columns(after));
                        break;
                }
            }
        }

        [Fact]
        public void SelectRandomlyOpensThePaneOnTheSelectPanel()
        {
            using (Harness h = new Harness())
            {
                h.ClickSelectRandomly();
                Assert.True(h.Control<Panel>("panelSelectRandomly").Visible);
                Assert.False(h.Control<Panel>("panelShuffle").Visible);
                Assert.Equal("Select Randomly", h.Pane.Text);
            }
        }

        /// <summary>
        /// The data is 7 rows by 4 columns, or 28 cells. Three rows give 3 areas of 4 cells. Fifty
        /// percent of 7 rows is 3.5, expected as 4. Asking for 20 rows gives all 7. Two columns
        /// give 2 areas of the 7 data cells. Twenty-five percent of 28 cells gives 7 one-cell
        /// areas.
        /// </summary>
        [Theory]
        [InlineData("Rows", "Number", 3, 3, 4)]
        [InlineData("Rows", "Percentage", 50, 4, 4)]
        [InlineData("Rows", "Number", 20, 7, 4)]
        [InlineData("Columns", "Number", 2, 2, 7)]
        [InlineData("Cells", "Percentage", 25, 7, 1)]
        public void SelectRandomlySelectsTheAskedNumberOfDistinctRowsColumnsOrCells(string what, string how, int value, int areas, int cellsEach)
        {
            using (Harness h = new Harness(grid))
            {
                h.ClickSelectRandomly();
                // Names are built from the row data. For example, Rows with Percentage gives
                // expandablePanelRows, radioPercentageRows and spinnerPercentRows; note that the
                // spinner uses "Percent", not "Percentage". The panel is expanded before its radio
                // and spinner are set.
                h.Control<AddinExpress.AddIns.Templates.CustomControls.ExpandablePanel>("expandablePanel" + what).Expanded = true;
                h.Control<RadioButton>("radio" + how + what).Checked = true;
                h.Control<AddinExpress.AddIns.Templates.CustomControls.Spinner>("spinner" + (how == "Number" ? "Number" : "Percent") + what).Text = value.ToString();
                h.Run("buttonSelect");

                Excel.Range selection = (Excel.Range)h.App.Selection;
                Assert.Equal(areas, selection.Areas.Count);
                Assert.All(selection.Areas.Cast<Excel.Range>(), a => Assert.Equal(cellsEach, a.Count));
                // Distinct addresses show that no row, column or cell was picked twice.
                Assert.Equal(areas, selection.Areas.Cast<Excel.Range>().Select(a => a.get_Address(true, true)).Distinct().Count());
                // Every area must stay within data rows 2 to 8, so the header is never picked.
                Assert.All(selection.Areas.Cast<Excel.Range>(), a => Assert.True(a.Row >= 2 && a.Row + a.Rows.Count - 1 <= 8));
                // After the pick, the range box must show the new selection.
                Assert.Equal(selection.get_Address(true, true), h.Pane.textBoxRange.RangeAddress);
            }
        }

        [Fact]
        public void TheRangeBoxFollowsExcelsSelectionAndEnterAppliesATypedAddress()
        {
            using (Harness h = new Harness())
            {
                TaskPaneRandomSorter pane = OpenShuffle(h);
                // Selecting cells in Excel must update the range box while the pane is open.
                h.Sheet.get_Range("B2:C3").Select();
                Assert.Equal("$B$2:$C$3", pane.textBoxRange.RangeAddress);

                // With the inner text box focused, Enter applies the typed lower-case address. The
                // address is expected back in absolute form and selected in the sheet.
                pane.textBoxRange.InnerTextBox.Focus();
                pane.textBoxRange.RangeAddress = "a1:a4";
                h.PressEnter();
                Assert.Equal("$A$1:$A$4", h.SelectionAddress);
                Assert.Equal("$A$1:$A$4", pane.textBoxRange.RangeAddress);
            }
        }

        [Fact]
        public void TheOptionsAreStoredByARunAndLoadedByANewPane()
        {
            using (Harness h = new Harness())
            {
                OpenShuffle(h);
                h.Control<RadioButton>("radioSortAllCells").Checked = true;
                h.Pane.checkBoxBackup.Checked = false;
                h.Run("buttonMix");
            }
            // keepOptions leaves the registry key that the first run wrote, so the new pane must
            // load those options.
            using (Harness h = new Harness(keepOptions: true))
            {
                OpenShuffle(h);
                Assert.True(h.Control<RadioButton>("radioSortAllCells").Checked);
                Assert.False(h.Control<RadioButton>("radioSortEachColumn").Checked);
                Assert.False(h.Pane.checkBoxBackup.Checked);
            }
        }

        [Fact]
        public void RegisteringWritesTheAddinsKeyAndUnregisteringRemovesIt()
        {
            // The test calls the module's register and unregister functions directly, without a
            // Harness, and reads the current user's Office add-in key.
            const string key = @"Software\Microsoft\Office\Excel\Addins\xlRandomSortNet.AddinModule";
            AddinModule.AddinRegister(typeof(AddinModule));
            EnableButtonsManager.FinalizeManager();
            using (RegistryKey written = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal("Ixnenex Random Sorter for Microsoft Excel", written.GetValue("FriendlyName"));
                // LoadBehavior 3 is Office's value for an add-in that loads at startup.
                Assert.Equal(3, written.GetValue("LoadBehavior"));
            }
            AddinModule.AddinUnregister(typeof(AddinModule));
            // Unregistering must delete the whole key, so opening it gives null.
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }
    }
}
