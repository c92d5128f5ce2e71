// Stand-in for Excel's window: the connected add-ins' ribbon tabs, a grid of the active sheet with sheet tabs, the task pane region, and the InputBox dialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.XL;

namespace Microsoft.Office.Interop.Excel
{
    public class ExcelWindow : Form
    {
        private static readonly Dictionary<Application, ExcelWindow> windows = new Dictionary<Application, ExcelWindow>();
        private readonly Application app;
        private readonly TabControl ribbon = new TabControl();
        private readonly SplitContainer split = new SplitContainer();
        private readonly DataGridView grid = new DataGridView();
        private readonly FlowLayoutPanel sheetTabs = new FlowLayoutPanel();
        private readonly List<Action> unbind = new List<Action>();
        private Worksheet shownSheet;
        private ADXExcelTaskPane shownPane;
        private bool syncing;
        private int dragStartX;
        private int distanceBeforeRefusedDrag = -1;

        public ExcelWindow(Application app)
        {
            this.app = app;
            windows[app] = this;
            Text = "Excel";
            Size = new Size(1100, 720);

            ribbon.Dock = DockStyle.Top;
            ribbon.Height = 120;
            ribbon.Name = "ribbon";

            grid.Dock = DockStyle.Fill;
            grid.Name = "grid";
            grid.VirtualMode = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersWidth = 60;
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            grid.CellValueNeeded += (s, e) => e.Value = shownSheet == null ? null : shownSheet.GetValue(e.RowIndex + 1, e.ColumnIndex + 1);
            grid.CellValuePushed += (s, e) => shownSheet.SetValue(e.RowIndex + 1, e.ColumnIndex + 1, e.Value as string ?? e.Value);
            grid.CellBeginEdit += (s, e) => cellEdit(true);
            grid.CellEndEdit += (s, e) => cellEdit(false);
            grid.SelectionChanged += onGridSelectionChanged;

            sheetTabs.Dock = DockStyle.Bottom;
            sheetTabs.Height = 30;
            sheetTabs.Name = "sheetTabs";

            split.Dock = DockStyle.Fill;
            split.FixedPanel = FixedPanel.Panel2;
            split.Panel2Collapsed = true;
            split.Panel1.Controls.Add(grid);
            split.Panel1.Controls.Add(sheetTabs);
            split.SplitterMoving += onSplitterMoving;
            split.SplitterMoved += onSplitterMoved;
            split.MouseDown += (s, e) => dragStartX = e.X;

            Controls.Add(split);
            Controls.Add(ribbon);

            app.Hwnd = (int)Handle.ToInt64();
            app.SheetActivate += sh => showSheet();
            app.WorkbookActivate += wb => showSheet();
            app.SheetSelectionChange += (sh, target) => showSelection(target);
            Activated += (s, e) => { if (app.ActiveWorkbook != null) app.OnWindowActivate(app.ActiveWorkbook); };
            Resize += (s, e) =>
            {
                if (app.ActiveWorkbook == null) return;
                // Every state except minimized is reported as xlMaximized, so this window never
                // reports xlNormal. Excel, in contrast, reports a restored window as xlNormal.
                XlWindowState state = WindowState == FormWindowState.Minimized ? XlWindowState.xlMinimized : XlWindowState.xlMaximized;
                if (app.ActiveWorkbook.Window.WindowState != state) app.ActiveWorkbook.Window.WindowState = state;
            };
            showSheet();
            BuildRibbon();
        }

        /// <summary>The window showing the application, if one was made.</summary>
        public static ExcelWindow Of(Application app)
        {
            ExcelWindow window;
            return app != null && windows.TryGetValue(app, out window) && !window.IsDisposed ? window : null;
        }

        protected override void Dispose(bool disposing)
        {
            windows.Remove(app);
            base.Dispose(disposing);
        }

        private void bind(ADXRibbonComponent component, Action update)
        {
            EventHandler handler = (s, e) => update();
            component.Changed += handler;
            unbind.Add(() => component.Changed -= handler);
            update();
        }

        /// <summary>One ribbon tab for each tab of the connected add-ins.</summary>
        internal void BuildRibbon()
        {
            unbind.ForEach(a => a());
            unbind.Clear();
            ribbon.TabPages.Clear();
            foreach (ADXAddinModule module in ADXAddinModule.Loaded.Where(m => m.HostApplication == app))
            {
                foreach (ADXRibbonTab tab in module.GetComponents<ADXRibbonTab>())
                {
                    TabPage page = new TabPage { Name = tab.Id };
                    bind(tab, () => page.Text = tab.Caption);
                    FlowLayoutPanel groups = new FlowLayoutPanel { Dock = DockStyle.Fill };
                    page.Controls.Add(groups);
                    foreach (ADXRibbonGroup group in tab.Controls.OfType<ADXRibbonGroup>())
                    {
                        GroupBox box = new GroupBox { Name = group.Id, Text = group.Caption, Height = 84 };
                        FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
                        box.Controls.Add(buttons);
                        // Only buttons placed directly in a group get a control; other ribbon
                        // control kinds, and any controls outside a group, are left out. Excel, in
                        // contrast, shows every control on the tab.
                        foreach (ADXRibbonButton ribbonButton in group.Controls.OfType<ADXRibbonButton>())
                        {
                            ADXRibbonButton source = ribbonButton;
                            Button button = new Button { Name = source.Id, Size = new Size(120, source.Size == ADXRibbonXControlSize.Large ? 60 : 28) };
                            bind(source, () => { button.Text = source.Caption; button.Enabled = source.Enabled; });
                            button.Click += (s, e) => source.Click();
                            buttons.Controls.Add(button);
                        }
                        box.Width = buttons.Controls.Count * 126 + 12;
                        groups.Controls.Add(box);
                    }
                    ribbon.TabPages.Add(page);
                }
            }
        }

        private void showSheet()
        {
            Worksheet sheet = app.ActiveSheet as Worksheet;
            if (shownSheet != null) shownSheet.Changed -= onSheetChanged;
            shownSheet = sheet;
            Text = app.ActiveWorkbook == null ? "Excel" : app.ActiveWorkbook.Name + " - Excel";
            sheetTabs.Controls.Clear();
            if (sheet == null)
            {
                grid.RowCount = 0;
                return;
            }
            sheet.Changed += onSheetChanged;
            foreach (Worksheet each in sheet.Workbook.Worksheets)
            {
                Worksheet target = each;
                Button tab = new Button { Text = each.Name, Name = "sheet_" + each.Name, AutoSize = true, FlatStyle = FlatStyle.Flat };
                tab.BackColor = each == sheet ? Color.White : SystemColors.Control;
                tab.Click += (s, e) => target.Activate();
                sheetTabs.Controls.Add(tab);
            }
            onSheetChanged(sheet, EventArgs.Empty);
            showSelection(sheet.Selection);
        }

        private void onSheetChanged(object sender, EventArgs e)
        {
            syncing = true;
            int columns = Math.Max(shownSheet.LastColumn + 5, 15), rows = Math.Max(shownSheet.LastRow + 20, 50);
            if (grid.ColumnCount != columns)
            {
                grid.ColumnCount = columns;
                for (int c = 0; c < columns; c++)
                {
                    grid.Columns[c].HeaderText = Range.ColumnName(c + 1);
                    grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
                    grid.Columns[c].Width = 70;
                }
            }
            if (grid.RowCount != rows)
            {
                grid.RowCount = rows;
                for (int r = 0; r < rows; r++) grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
            }
            grid.Invalidate();
            syncing = false;
        }

        private void showSelection(Range target)
        {
            if (syncing || target == null || target.Worksheet != shownSheet) return;
            syncing = true;
            grid.ClearSelection();
            foreach (int[] a in target.areas)
            {
                for (int r = a[0]; r <= Math.Min(a[2], grid.RowCount); r++)
                    for (int c = a[1]; c <= Math.Min(a[3], grid.ColumnCount); c++)
                        grid.Rows[r - 1].Cells[c - 1].Selected = true;
            }
            syncing = false;
        }

        /// <summary>A selection made in the grid becomes Excel's selection, one block.</summary>
        private void onGridSelectionChanged(object sender, EventArgs e)
        {
            if (syncing || shownSheet == null || grid.SelectedCells.Count == 0) return;
            List<DataGridViewCell> cells = grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            Range range = new Range(shownSheet, cells.Min(c => c.RowIndex) + 1, cells.Min(c => c.ColumnIndex) + 1,
                cells.Max(c => c.RowIndex) + 1, cells.Max(c => c.ColumnIndex) + 1);
            syncing = true;
            try
            {
                range.Select();
            }
            finally
            {
                syncing = false;
            }
        }

        private void cellEdit(bool begin)
        {
            app.Ready = !begin;
            if (shownPane != null) shownPane.OnCellEdit(begin);
        }

        private void onSplitterMoving(object sender, SplitterCancelEventArgs e)
        {
            // Mono leaves the splitter where it was until the drag ends, gives that place as SplitX and
            // goes on with a cancelled drag: the new place is worked out from the mouse, and the
            // splitter is put back when a refused drag ends.
            int splitX = split.SplitterDistance + e.MouseCursorX - dragStartX;
            Size region = new Size(split.Width - splitX - split.SplitterWidth, split.Height);
            if (shownPane != null && !shownPane.OnSplitterMove(region))
            {
                e.Cancel = true;
                distanceBeforeRefusedDrag = split.SplitterDistance;
            }
        }

        private void onSplitterMoved(object sender, SplitterEventArgs e)
        {
            int distance = distanceBeforeRefusedDrag;
            distanceBeforeRefusedDrag = -1;
            if (distance >= 0) split.SplitterDistance = distance;
        }

        /// <summary>Puts the pane's container into the pane region under a caption bar; returns the host's handle.</summary>
        internal IntPtr DockPane(ADXExcelTaskPanesCollectionItem item, ADXExcelTaskPane pane, Control container)
        {
            Panel caption = new Panel { Dock = DockStyle.Top, Height = 26 };
            Label title = new Label { Dock = DockStyle.Fill, Text = pane.Text, TextAlign = ContentAlignment.MiddleLeft, Font = new Font(Font, FontStyle.Bold) };
            pane.TextChanged += (s, e) => title.Text = pane.Text;
            caption.Controls.Add(title);
            if (item.CloseButton)
            {
                Button close = new Button { Dock = DockStyle.Right, Width = 26, Text = "X", Name = "closeButton", FlatStyle = FlatStyle.Flat };
                close.Click += (s, e) => { if (pane.OnCloseButtonClick()) split.Panel2Collapsed = true; };
                caption.Controls.Add(close);
            }
            split.Panel2.Controls.Clear();
            split.Panel2.Controls.Add(container);
            split.Panel2.Controls.Add(caption);
            split.SplitterWidth = Math.Max(item.SplitterSize, 1);
            shownPane = pane;
            return grid.Handle;
        }

        internal void ShowPaneRegion()
        {
            if (split.Panel2Collapsed)
            {
                split.Panel2Collapsed = false;
                split.SplitterDistance = Math.Max(split.Width - 380, 50);
            }
        }
    }

    /// <summary>Excel's InputBox: a prompt and a text box; type 8 wants a range reference.</summary>
    internal class InputBoxForm : Form
    {
        private readonly TextBox input = new TextBox();

        internal InputBoxForm(Application app, string prompt, string title, string text, int type)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 120);
            Label label = new Label { Text = prompt, Location = new Point(10, 10), Size = new Size(340, 36) };
            input.Text = text;
            input.Name = "input";
            input.SetBounds(10, 50, 340, 22);
            Button ok = new Button { Text = "OK", Location = new Point(190, 85) };
            Button cancel = new Button { Text = "Cancel", Location = new Point(275, 85), DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) =>
            {
                try
                {
                    // Every type except 8 gives back the typed text as a string. In Excel, type 1
                    // gives back a number and type 4 gives back a boolean.
                    Result = type == 8 ? (object)Range.Parse(input.Text, app.ActiveSheet as Worksheet, app.ReferenceStyle) : input.Text;
                    DialogResult = DialogResult.OK;
                }
                catch (Exception)
                {
                    MessageBox.Show(this, "The reference isn't valid.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            };
            Controls.AddRange(new Control[] { label, input, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        internal object Result { get; private set; }
    }
}
