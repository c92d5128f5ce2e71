/*
 * Runs an Excel task pane that either shuffles the values of a chosen range or selects a random
 * subset of its rows, columns or cells. The range box follows Excel's selection through
 * application events. Two flags pause that sync: excelEventsDisabled while the user types an
 * address, and raiseSelectionChanged while the pane selects a range itself. A click on an action
 * button is checked in onButtonMix_Click, then fillRange runs under a progress form and passes
 * each area of the working range to doSortRange or doSelect. Shuffling draws cell values from the
 * shared fValues list without replacement. Selecting draws 1-based positions from a candidate list
 * and unions the picked pieces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using AddinExpress.XL;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Templates;
using AddinExpress.AddIns.Templates.Localization;
using AddinExpress.AddIns.XL;
using AddinExpress.AddIns.Windows;
using AddinExpress.AddIns.AdxControls;
using AddinExpress.AddIns.Templates.CustomControls;
using CenterSpace.Free;
using global::AddIns.Templates.Statistic;
using Button = AddinExpress.AddIns.AdxControls.Button;
using RadioButton = AddinExpress.AddIns.AdxControls.RadioButton;
using Panel = AddinExpress.AddIns.AdxControls.Panel;
using CheckBox = AddinExpress.AddIns.AdxControls.CheckBox;
using Label = AddinExpress.AddIns.AdxControls.Label;
using TextBox = AddinExpress.AddIns.AdxControls.TextBox;
namespace AddinExpress.AddIns.xlRandomSortNet
{
    [ComVisible(false)]
    public partial class TaskPaneRandomSorter : ADXExcelTaskPane
    {
        /// <summary>
        /// True while the range box has focus. GotFocus sets it, and LostFocus, Leave and the Enter
        /// key clear it. While it is true, onExcel_SheetSelectionChange ignores Excel's selection,
        /// so text the user is typing is not overwritten by the current selection.
        /// </summary>
        private bool excelEventsDisabled;

        /// <summary>
        /// Backing list for valuesList. fillFromExcelRange clears it and refills it with one string
        /// per cell in row-major order. doSortRange then reads from it, and removes each drawn
        /// entry in the modes that draw without replacement. It is created in the constructor
        /// before anything reads it.
        /// </summary>
        private List<string> fValues;

        // Declare the components

        private TaskPaneTemplate mainTemplate;

        /// <summary>
        /// Its Text is the address that getWorkingRange and updateUsedRange parse, and its
        /// RangeAddress is written by usedRangeAddress, setSelectExpandRange and fillRange, so
        /// every run reads whatever the box holds at the moment fillRange starts.
        /// </summary>
        public SelectRangeButtonEdit textBoxRange;

        private Button buttonSelect;
        private RadioButton radioPercentageRows;
        private RadioButton radioNumberRows;
        private Spinner spinnerPercentRows;
        private Spinner spinnerNumberRows;
        /// <summary>
        /// panelSelectRandomly and panelShuffle are shown or hidden by AddIn_TabSelect; which one
        /// is visible decides the content height reported to the template and the help topic
        /// returned by getHelpTopic.
        /// </summary>
        private Panel panelSelectRandomly;
        private Panel panelShuffle;
        private Panel panelRows;
        private Panel panelSelectRandomlyButtons;
        private Panel panelColumns;

        private Panel panelCells;


        /// <summary>
        /// When checked, a shuffle first backs up the active worksheet; onButtonMix_Click unchecks
        /// it when the workbook's structure is protected or the workbook is read-only and the user
        /// agrees to go on without a backup.
        /// </summary>
        public CheckBox checkBoxBackup;
        /// <summary>
        /// The five sort radios each guard one block of doSortRange, and registrySave stores them
        /// as chEditSort1 to chEditSort5 in the order each row, each column, entire rows, entire
        /// columns, all cells.
        /// </summary>
        private RadioButton radioSortAllCells;
        private RadioButton radioSortEntireColumns;
        private RadioButton radioSortEntireRows;
        private RadioButton radioSortEachColumn;
        private RadioButton radioSortEachRow;
        private RadioButton radioPercentageColumns;
        private RadioButton radioNumberColumns;
        private RadioButton radioPercentageCells;
        private RadioButton radioNumberCells;
        /// <summary>
        /// When checked, getWorkingRange drops the first row of the range; its Enabled and Checked
        /// states are recomputed each time the range changes, in onExcel_SheetSelectionChange and
        /// updateUsedRange.
        /// </summary>
        public CheckBox checkHasHeaders;
        private Button buttonMix;

        /// <summary>
        /// Each description label sits under its sort radio; onMainTemplate_SizeChanged restacks
        /// them after a resize and onLabelDescription_Click checks the matching radio when one is
        /// clicked.
        /// </summary>
        private Label labelAllCellsDescription;
        private Label labelWholeColumnsDescription;
        private Label labelEachColumnDescription;
        private Label labelEachRowDescription;

        #region Designer

        private global::System.ComponentModel.IContainer components;
        /// <summary>
        /// onExpandablePanel_ExpandedChanged keeps at most one of these three panels expanded, and
        /// the expanded one decides whether doSelect picks whole rows, whole columns or single
        /// cells.
        /// </summary>
        private ExpandablePanel expandablePanelRows;
        private ExpandablePanel expandablePanelColumns;
        private ExpandablePanel expandablePanelCells;
        /// <summary>
        /// Each pick mode has a percent spinner and a count spinner; checkedSelect enables only the
        /// one whose radio is checked, and doSelect clamps both before reading them.
        /// </summary>
        private Spinner spinnerPercentColumns;
        private Spinner spinnerNumberColumns;
        private Spinner spinnerPercentCells;
        private Spinner spinnerNumberCells;
        private InfoTip infoTip;
        private Label labelEntireRowsDescription;

        #endregion

        /// <summary>
        /// Reads the module through the AddinManager singleton on every access rather than caching
        /// it.
        /// </summary>
        public AddinExpress.MSO.ADXAddinModule adxModule
        {
            get { return AddinManager.Getinstance().Module; }
        }

        /// <summary>
        /// Each access asks the AddinManager singleton for the host application; the as-cast yields
        /// null when the host object is not an Excel._Application.
        /// </summary>
        public Excel._Application ExcelApp
        {
            get
            {
                return (AddinManager.Getinstance().Module.HostApplication) as Excel._Application;
            }
        }

        /// <summary>
        /// Thin wrapper over fValues; doSortRange works through this property while
        /// fillFromExcelRange writes fValues directly, so both always address the same list.
        /// </summary>
        private List<string> valuesList
        {
            get { return this.fValues; }
            set { this.fValues = value; }
        }

        /// <summary>
        /// The same value is posted as WParam by on_Activated and matched by onADXPostMessage, so
        /// this one field keeps the sender and the receiver paired.
        /// </summary>
        private IntPtr msg_set_menu_visible = new IntPtr(66);
        /// <summary>
        /// Set false around the pane's own RangeSelect calls so that the selection change Excel
        /// raises in response does not rewrite the range box; onButtonMix_Click also holds it false
        /// for a whole run and restores it in its outer finally.
        /// </summary>
        private bool raiseSelectionChanged = true;
        /// <summary>
        /// Reset at the start of fillRange and set only in its catch; onButtonMix_Click reads it
        /// after the progress form returns to decide whether the run is counted as used.
        /// </summary>
        private bool fillRangeFailed;
        private IntPtr shownForHost = IntPtr.Zero;
        /// <summary>
        /// onExcel_SheetSelectionChange sets it to the row count of a single-area selection; a
        /// selection of several areas leaves the previous value in place.
        /// </summary>
        public int maxRangCount = 1;
        public int areaMaxRang = 1;

        /// <summary>
        /// InitializeComponent has to run first because every later step touches the
        /// designer-created controls. Next come the localized texts, the template hooks, the
        /// initial hidden panels, the values list and the saved options. Excel application events
        /// are attached after that. The size, DPI adjustments and range-box behaviour are applied
        /// last.
        /// </summary>
        public TaskPaneRandomSorter()
        {
            adxUtils.Fix9728ToShowToolTip(this);

            InitializeComponent();
            applyLanguage();

            mainTemplate.ThreadInfoProperties = Consts.GetThreadInfoProperties();
            mainTemplate.BottomPanel.AdxHelpClick += new BottomPanel.ClickEventHandler(onButtonHelp_Click);

            // Both panels start hidden; AddIn_TabSelect decides which one to show for the
            // requested action.
            this.panelShuffle.Visible = false;
            this.panelSelectRandomly.Visible = false;

            // Created before registryLoad and before any Excel event is attached, so no handler or
            // run can find the list missing.
            this.valuesList = new List<string>();

            registryLoad();
            maxValueEditor();

            // The host is cast to AppEvents_Event to reach Excel's application event interface;
            // these four handlers keep the range box in step with the active sheet, workbook and
            // selection.
            Excel.AppEvents_Event excelEvents = (Excel.AppEvents_Event)this.ExcelApp;
            excelEvents.SheetActivate += onExcel_SheetActivate;
            excelEvents.SheetDeactivate += onExcel_SheetDeactivate;
            excelEvents.WorkbookActivate += onExcel_WorkbookActivate;
            excelEvents.SheetSelectionChange += onExcel_SheetSelectionChange;

            this.SuspendLayout();
            // The width is the DPI-scaled 350 that setWidth and on_ADXSplitterMove also treat as
            // the minimum; the height is a fixed 637.
            this.ClientSize = new System.Drawing.Size(DPIUtils.GetSizeFromDpiInt(350), 637);
            this.ResumeLayout();

            // The box validates addresses and accepts selections, but its built-in select button
            // stays hidden.
            this.textBoxRange.CheckRangeAddress = true;
            this.textBoxRange.SelectRange = true;
            this.textBoxRange.SelectRangeButtonVisible = false;
            DPIUtils.RelocateDPIManually(this, true);
            DPIUtils.DecreaseFontSize4XP(this);

            // These handlers toggle excelEventsDisabled so that selection changes in Excel are
            // ignored while the user is typing an address.
            textBoxRange.GotFocus += new EventHandler(onTextBoxRange_GotFocus);
            textBoxRange.LostFocus += new EventHandler(onTextBoxRange_LostFocus);
        }

        /// <summary>
        /// F1 opens help for the topic of the visible panel. Enter while the inner text box of the
        /// range box has focus applies the typed address: excelEventsDisabled is cleared first,
        /// then updateUsedRange selects the range in Excel. Returning true marks the key as
        /// handled; every other key goes to the base class.
        /// </summary>
        protected override bool ProcessCmdKey(ref global::System.Windows.Forms.Message msg, Keys keyData)
        {
            if (keyData == Keys.F1)
            {
                adxHtmlHelp.ShowHelpWithHostVersion(getHelpTopic(), string.Empty);
                return true;
            }
            if (keyData == Keys.Enter)
            {
                if (textBoxRange.InnerTextBox.Focused)
                {
                    this.excelEventsDisabled = false;
                    updateUsedRange();
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        #region templates

        /// <summary>
        /// Reports the bottom of the last control of the visible panel as the content height.
        /// panelShuffle is tested first, so when AddIn_TabSelect shows both panels the shuffle
        /// height wins, and when neither is visible e.Height is left as the template passed it.
        /// </summary>
        private void onMainTemplate_ContentHeightNeeded(object sender, TaskPaneTemplate.HeightNeededEventArgs e)
        {
            if (panelShuffle.Visible)
            {
                e.Height = this.checkBoxBackup.Bottom;
            }
            else if (panelSelectRandomly.Visible)
            {
                e.Height = this.panelSelectRandomlyButtons.Bottom;
            }
        }

        /// <summary>
        /// Stretches the range box and both panels to ContentWidth and right-aligns every spinner
        /// at ContentWidth minus the right indent minus the spinner's own width, then rebuilds the
        /// vertical stack of sort radios and their descriptions.
        /// </summary>
        private void onMainTemplate_SizeChanged(object sender, EventArgs e)
        {
            textBoxRange.Size = new Size(mainTemplate.ContentWidth - textBoxRange.Left - DPIUtils.DefaultPanelRightIndent, textBoxRange.Height);
            panelShuffle.Size = new Size(mainTemplate.ContentWidth, panelShuffle.Height);
            panelSelectRandomly.Size = new Size(mainTemplate.ContentWidth, panelSelectRandomly.Height);

            spinnerPercentRows.Location = new Point(this.mainTemplate.ContentWidth -
                DPIUtils.DefaultPanelRightIndent - spinnerPercentRows.Width, spinnerPercentRows.Location.Y);
            spinnerNumberRows.Location = new Point(this.mainTemplate.ContentWidth - 
                DPIUtils.DefaultPanelRightIndent - spinnerNumberRows.Width, spinnerNumberRows.Location.Y);

            spinnerPercentColumns.Location = new Point(this.mainTemplate.ContentWidth -
                DPIUtils.DefaultPanelRightIndent - spinnerPercentColumns.Width, spinnerPercentColumns.Location.Y);
            spinnerNumberColumns.Location = new Point(this.mainTemplate.ContentWidth -
                DPIUtils.DefaultPanelRightIndent - spinnerNumberColumns.Width, spinnerNumberColumns.Location.Y);

            spinnerPercentCells.Location = new Point(this.mainTemplate.ContentWidth -
                DPIUtils.DefaultPanelRightIndent - spinnerPercentCells.Width, spinnerPercentCells.Location.Y);
            spinnerNumberCells.Location = new Point(this.mainTemplate.ContentWidth -
                DPIUtils.DefaultPanelRightIndent - spinnerNumberCells.Width, spinnerNumberCells.Location.Y);

            // Label widths are set before the vertical restack below, because each Location there
            // reads the Bottom of the control above it and that Bottom has to reflect the final
            // size.
            labelEachRowDescription.Size = new Size(this.mainTemplate.ContentWidth - labelEachRowDescription.Location.X - DPIUtils.DefaultPanelRightIndent, labelEachRowDescription.Height);
            labelEachColumnDescription.Size = new Size(this.mainTemplate.ContentWidth - labelEachColumnDescription.Location.X - DPIUtils.DefaultPanelRightIndent, labelEachColumnDescription.Height);
            labelEntireRowsDescription.Size = new Size(this.mainTemplate.ContentWidth - labelEntireRowsDescription.Location.X - DPIUtils.DefaultPanelRightIndent, labelEntireRowsDescription.Height);
            labelWholeColumnsDescription.Size = new Size(this.mainTemplate.ContentWidth - labelWholeColumnsDescription.Location.X - DPIUtils.DefaultPanelRightIndent, labelWholeColumnsDescription.Height);
            labelAllCellsDescription.Size = new Size(this.mainTemplate.ContentWidth - labelAllCellsDescription.Location.X - DPIUtils.DefaultPanelRightIndent, labelAllCellsDescription.Height);

            // The stack is rebuilt top-down from radioSortEachRow, whose own position is kept.
            // Each description sits directly under its radio, and the next radio sits
            // PanelControlsIndent below that description. The statements must stay in this order
            // because each one reads a Bottom set by the one before.
            this.labelEachRowDescription.Location = new Point(
                this.labelEachRowDescription.Location.X,
                this.radioSortEachRow.Bottom);

            this.radioSortEachColumn.Location = new Point(
                this.radioSortEachColumn.Location.X,
                this.labelEachRowDescription.Bottom + DPIUtils.PanelControlsIndent);

            this.labelEachColumnDescription.Location = new Point(
                this.labelEachColumnDescription.Location.X,
                this.radioSortEachColumn.Bottom);

            this.radioSortEntireRows.Location = new Point(
                this.radioSortEntireRows.Location.X,
                this.labelEachColumnDescription.Bottom + DPIUtils.PanelControlsIndent);

            this.labelEntireRowsDescription.Location = new Point(
                this.labelEntireRowsDescription.Location.X,
                this.radioSortEntireRows.Bottom);

            this.radioSortEntireColumns.Location = new Point(
                this.radioSortEntireColumns.Location.X,
                this.labelEntireRowsDescription.Bottom + DPIUtils.PanelControlsIndent);

            this.labelWholeColumnsDescription.Location = new Point(
                this.labelWholeColumnsDescription.Location.X,
                this.radioSortEntireColumns.Bottom);

            this.radioSortAllCells.Location = new Point(
                this.radioSortAllCells.Location.X,
                this.labelWholeColumnsDescription.Bottom + DPIUtils.PanelControlsIndent);

            this.labelAllCellsDescription.Location = new Point(
                this.labelAllCellsDescription.Location.X,
                this.radioSortAllCells.Bottom);

            // The backup checkbox ends the chain with PanelLastControlIndent; its Bottom is the
            // height that onMainTemplate_ContentHeightNeeded reports for the shuffle panel, so the
            // scroll size is refreshed only after it moves.
            this.checkBoxBackup.Location = new Point(
                this.checkBoxBackup.Location.X,
                this.labelAllCellsDescription.Bottom + DPIUtils.PanelLastControlIndent);

            mainTemplate.UpdateAutoScrollSize();
        }

        #endregion templates

        /// <summary>
        /// Copies localized strings onto every caption, description, button and radio; it runs once
        /// from the constructor, right after InitializeComponent, and the backup checkbox gets the
        /// same string as both text and tooltip.
        /// </summary>
        private void applyLanguage()
        {
            this.textBoxRange.Placeholder = AddinExpress.AddIns.Templates.Localization.ui.SelectRangePlaceholder;
            this.checkHasHeaders.Text = Localization.ui.checkHasHeaders;
            this.buttonSelect.Text = Localization.ui.btnSelect;

            this.expandablePanelCells.Caption = Localization.ui.expandablePanelCells;
            this.expandablePanelCells.Description = Localization.ui.expandablePanelCellsDescription;

            this.radioPercentageCells.Text = Localization.ui.radioPercentageCells;
            this.radioNumberCells.Text = Localization.ui.radioNumberCells;

            this.expandablePanelColumns.Caption = Localization.ui.expandablePanelColumns;
            this.expandablePanelColumns.Description = Localization.ui.expandablePanelColumnsDescription;

            this.radioPercentageColumns.Text = Localization.ui.radioPercentageColumns;
            this.radioNumberColumns.Text = Localization.ui.radioNumberColumns;

            this.expandablePanelRows.Caption = Localization.ui.expandablePanelRows;
            this.expandablePanelRows.Description = Localization.ui.expandablePanelRowsDescription;

            this.radioPercentageRows.Text = Localization.ui.radioPercentageRows;
            this.radioNumberRows.Text = Localization.ui.radioNumberRows;

            this.checkBoxBackup.Text = AddinExpress.AddIns.Templates.Localization.ui.CheckBoxBackup;
            this.checkBoxBackup.SetTooltip(AddinExpress.AddIns.Templates.Localization.ui.CheckBoxBackup);

            this.radioSortAllCells.Text = Localization.ui.chEditSortAllCells;
            this.radioSortEntireColumns.Text = Localization.ui.chEditSortEntireColumns;
            this.radioSortEntireRows.Text = Localization.ui.chEditSortEntireRows;
            this.radioSortEachColumn.Text = Localization.ui.chEditSortEachColumn;
            this.radioSortEachRow.Text = Localization.ui.chEditSortEachRow;

            this.buttonMix.Text = Localization.ui.btnMix;

            this.labelAllCellsDescription.Text = Localization.ui.lablelAllCellsDescription;
            this.labelWholeColumnsDescription.Text = Localization.ui.labelWholeColumnsDescription;
            this.labelEntireRowsDescription.Text = Localization.ui.labelEntireRowsDescription;
            this.labelEachColumnDescription.Text = Localization.ui.labelEachColumnDescription;
            this.labelEachRowDescription.Text = Localization.ui.labelEachRowDescription;
        }

        /// <summary>
        /// Disposes the designer container only when called with disposing true, then always lets
        /// the base pane release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region width

        /// <summary>
        /// Shorthand for setWidth(false), which always assigns the minimum width.
        /// </summary>
        private void SetWidth()
        {
            setWidth(false);
        }

        /// <summary>
        /// Assigns the DPI-scaled minimum width. When ResetWidth is true and the width already
        /// equals the minimum, it first assigns minimum plus one and then the minimum. That
        /// produces two real size changes where a single equal assignment would change nothing. In
        /// every other case the pane is simply set to the minimum, which also shrinks a wider pane.
        /// </summary>
        private void setWidth(bool ResetWidth)
        {
            int minWidth = DPIUtils.GetSizeFromDpiInt(350);
            if (this.Width == minWidth && ResetWidth)
            {
                this.Width = minWidth + 1;
                this.Width = minWidth;
            }
            else
            {
                this.Width = minWidth;
            }
        }
        #endregion

        /// <summary>
        /// WM_REALLY_CLOSE hides the pane and is still passed on to the base handler. Mouse wheel
        /// messages get a zero result and are not passed to the base handler at all. Every other
        /// message goes to the base handler unchanged.
        /// </summary>
        protected override void WndProc(ref global::System.Windows.Forms.Message m)
        {
            const int WM_REALLY_CLOSE = 0x0488;
            const int WM_MOUSEWHEEL = 0x020A;

            if (m.Msg == WM_REALLY_CLOSE)
            {
                Hide();
            }

            if (m.Msg == WM_MOUSEWHEEL)
            {
                m.Result = IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Assigns the current option states to a fresh adxRegistry object. onButtonMix_Click calls
        /// it before any validation, so the options are recorded even when a check later stops the
        /// run.
        /// </summary>
        private void registrySave()
        {
            adxRegistry locRegistry = new adxRegistry();
            locRegistry.checkEdit1 = checkHasHeaders.Checked;
            locRegistry.chBackUpWorksheet = checkBoxBackup.Checked;

            //SELECT RANDOMLY
            locRegistry.chSelColumns = expandablePanelColumns.Expanded;
            locRegistry.chSelRows = expandablePanelRows.Expanded;
            locRegistry.chSelSells = expandablePanelCells.Expanded;

            locRegistry.chNumberOfRows = radioNumberRows.Checked;
            locRegistry.chPercentage = radioPercentageRows.Checked;
            locRegistry.edRandPercentValue = spinnerPercentRows.Value;
            locRegistry.edRandRowsValue = Convert.ToInt32(spinnerNumberRows.Value);

            //SHUFFLE
            locRegistry.chEditSort1 = radioSortEachRow.Checked;
            locRegistry.chEditSort2 = radioSortEachColumn.Checked;
            locRegistry.chEditSort3 = radioSortEntireRows.Checked;
            locRegistry.chEditSort4 = radioSortEntireColumns.Checked;
            locRegistry.chEditSort5 = radioSortAllCells.Checked;

        }

        /// <summary>
        /// Counterpart of registrySave for the options it restores, called from the constructor and
        /// after every pane show; the select-mode radios and spinners for columns and cells are not
        /// touched here and keep their current values.
        /// </summary>
        private void registryLoad()
        {
            adxRegistry locRegistry = new adxRegistry();
            checkBoxBackup.Checked = locRegistry.chBackUpWorksheet;

            //SELECT RANDOMLY
            expandablePanelColumns.Expanded = locRegistry.chSelColumns;
            expandablePanelRows.Expanded = locRegistry.chSelRows;
            expandablePanelCells.Expanded = locRegistry.chSelSells;

            radioNumberRows.Checked = locRegistry.chNumberOfRows;
            radioPercentageRows.Checked = locRegistry.chPercentage;
            spinnerPercentRows.Value = locRegistry.edRandPercentValue;
            spinnerNumberRows.Value = locRegistry.edRandRowsValue;

            //SHUFFLE
            radioSortEachRow.Checked = locRegistry.chEditSort1;
            radioSortEachColumn.Checked = locRegistry.chEditSort2;
            radioSortEntireRows.Checked = locRegistry.chEditSort3;
            radioSortEntireColumns.Checked = locRegistry.chEditSort4;
            radioSortAllCells.Checked = locRegistry.chEditSort5;
        }

        /// <summary>
        /// Sets the caption, clears enableTaskPane and then configures the pane for the requested
        /// action. None shows both panels without moving them or choosing an action button, and
        /// leaves the range box alone. Shuffle and SelectRandomly each show one panel at the top
        /// and register the action button with the template. They then refill the range box from
        /// Excel's selection. The size handler is called directly so the layout is redone for the
        /// panel that just became visible.
        /// </summary>
        public void AddIn_TabSelect(ProcessAction action)
        {
            this.Text = AddinManager.Getinstance().taskPaneCaption;
            bool resetRange = false;
            AddinManager.Getinstance().enableTaskPane = false;

            switch (action)
            {
                case ProcessAction.None:
                    this.Icon = new Icon(AddinImages.shuffle_cells_all_16_64,
                        DPIUtils.GetSizeFromDpiInt(16),
                        DPIUtils.GetSizeFromDpiInt(16));
                    this.panelShuffle.Visible = true;
                    this.panelSelectRandomly.Visible = true;
                    buttonMix.Focus();
                    break;
                case ProcessAction.Shuffle:
                    this.Icon = new Icon(AddinImages.shuffle_cells_all_16_64,
                        DPIUtils.GetSizeFromDpiInt(16),
                        DPIUtils.GetSizeFromDpiInt(16));
                    this.panelShuffle.Visible = true;
                    this.panelSelectRandomly.Visible = false;
                    this.panelShuffle.Location = new Point(0, 0);
                    resetRange = true;
                    mainTemplate.ActionButton = buttonMix;
                    mainTemplate.ControlBeforeActionButton = checkBoxBackup;
                    mainTemplate.ActionButtonParent = panelShuffle;
                    buttonMix.Focus();
                    break;
                case ProcessAction.SelectRandomly:
                    this.Icon = new Icon(AddinImages.select_randomly_all_16_64,
                        DPIUtils.GetSizeFromDpiInt(16),
                        DPIUtils.GetSizeFromDpiInt(16));
                    this.panelShuffle.Visible = false;
                    this.panelSelectRandomly.Visible = true;
                    this.panelSelectRandomly.Location = new Point(0, 0);
                    resetRange = true;
                    mainTemplate.ActionButton = buttonSelect;
                    mainTemplate.ActionButtonParent = panelSelectRandomlyButtons;
                    mainTemplate.ControlBeforeActionButton = null;
                    buttonSelect.Focus();
                    break;
            }

            mainTemplate.UpdateAutoScrollSize();
            onMainTemplate_SizeChanged(this, EventArgs.Empty);

            if (resetRange)
            {
                setSelectExpandRange();
            }
        }

        /// <summary>
        /// Re-enables the whole pane once Excel leaves cell-edit mode.
        /// </summary>
        private void on_ADXAfterCellEdit(object sender, ADXAfterCellEditEventArgs e)
        {
            enableControl(this, true);
        }

        /// <summary>
        /// Disables the whole pane, including both action buttons, while Excel is editing a cell.
        /// </summary>
        private void on_ADXBeforeCellEdit(object sender, ADXBeforeCellEditEventArgs e)
        {
            enableControl(this, false);
        }

        /// <summary>
        /// Each time the pane is shown, saved options are reloaded and the range box is refilled
        /// from the current Excel selection.
        /// </summary>
        private void on_ADXAfterTaskPaneShow(object sender, ADXAfterTaskPaneShowEventArgs e)
        {
            registryLoad();
            setSelectExpandRange();
        }

        #region focus

        /// <summary>
        /// Does nothing when the pane has no host window handle.
        /// </summary>
        private void returnFocusToHost()
        {
            if (this.HostHandle != IntPtr.Zero)
            {
                NativeMethods.SetFocus(this.HostHandle);
            }
        }

        /// <summary>
        /// Focus is handed back to the host only when the user hid the pane; other visibility
        /// changes leave focus where it is.
        /// </summary>
        private void on_VisibleChanged(object sender, EventArgs e)
        {
            //Control has been set to invisible
            if (this.RegionState == ADXRegionState.HiddenByUser)
            {
                returnFocusToHost();
            }            
        }

        /// <summary>
        /// Clears the same enableTaskPane flag that AddIn_TabSelect clears when the pane is opened
        /// for an action.
        /// </summary>
        private void on_ADXCloseButtonClick(object sender, ADXCloseButtonClickEventArgs e)
        {
            AddinManager.Getinstance().enableTaskPane = false;
        }
        #endregion
        /// <summary>
        /// Posts msg_set_menu_visible to the pane itself; onADXPostMessage handles it when it
        /// arrives. Each description label is then set invisible and visible again within this
        /// call. Finally the spinner maxima are refreshed and setWidth(true) produces a width
        /// change even when the pane is already at the minimum.
        /// </summary>
        private void on_Activated(object sender, EventArgs e)
        {
            this.ADXPostMessage(msg_set_menu_visible, IntPtr.Zero);
            this.labelEachRowDescription.Visible = false;
            this.labelEachColumnDescription.Visible = false;
            this.labelEntireRowsDescription.Visible = false;
            this.labelWholeColumnsDescription.Visible = false;
            this.labelAllCellsDescription.Visible = false;

            this.labelEachRowDescription.Visible = true;
            this.labelEachColumnDescription.Visible = true;
            this.labelEntireRowsDescription.Visible = true;
            this.labelWholeColumnsDescription.Visible = true;
            this.labelAllCellsDescription.Visible = true;

            maxValueEditor();
            setWidth(true);
        }

        #region actions

        /// <summary>
        /// Re-applies the range box text to the newly active sheet; if the address does not parse
        /// there, updateUsedRange returns without changing anything.
        /// </summary>
        private void onExcel_SheetActivate(object Sh)
        {
            updateUsedRange();
        }

        /// <summary>
        /// Same re-apply as on activation, run as a sheet loses focus.
        /// </summary>
        private void onExcel_SheetDeactivate(object Sh)
        {
            updateUsedRange();
        }

        /// <summary>
        /// Same re-apply when another workbook becomes active.
        /// </summary>
        private void onExcel_WorkbookActivate(Excel.Workbook Wb)
        {
            updateUsedRange();
        }

        /// <summary>
        /// Ignored while the range box has focus or while the pane is selecting a range itself.
        /// Otherwise the Headers box is enabled only for a single-area selection with more than one
        /// row, and HasHeader sets its check mark. The address goes into the box only when this
        /// pane is the add-in's current task pane instance.
        /// </summary>
        private void onExcel_SheetSelectionChange(object sheet, Excel.Range range)
        {
            if (excelEventsDisabled) return;
            if (!this.raiseSelectionChanged)
            {
                return;
            }

            if (adxRangeUtils.RangeAreasCount(range) == 1)
            {
                if (adxRangeUtils.RowsCount(range) == 1)
                {
                    this.maxRangCount = 1;
                }
                else
                {
                    this.maxRangCount = adxRangeUtils.RowsCount(range);
                }
            }

            Excel.Range locRange = null;
            try
            {
                // An offset of zero rows gives a Range over the same cells that this method owns
                // and releases in finally, so the event's own range argument is never released
                // here.
                locRange = range.get_Offset(0, Type.Missing);
                if (locRange == null)
                    return;
                checkHasHeaders.Enabled = adxRangeUtils.RangeAreasCount(locRange) == 1 &&
                    adxRangeUtils.RowsCount(locRange) > 1;
                checkHasHeaders.Checked = adxRangeUtils.HasHeader(locRange, false);

                TaskPaneRandomSorter activeTaskPane = AddinManager.Getinstance().TaskPaneItem.TaskPaneInstance as TaskPaneRandomSorter;
                // ReferenceEquals guards against another pane object reacting to the same Excel
                // event and writing into a box that is not the one on screen.
                if (activeTaskPane != null && ReferenceEquals(activeTaskPane, this))
                {
                    this.usedRangeAddress = adxRangeUtils.GetLocalAddress(locRange);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(locRange);
            }
        }

        /// <summary>
        /// Applies the address in the range box to the active sheet: the range is selected without
        /// echoing through the selection handler, and the box and the Headers box follow it as
        /// onExcel_SheetSelectionChange does. An address that doesn't parse changes nothing.
        /// </summary>
        private void updateUsedRange()
        {
            Excel.Range range = null;
            try
            {
                // The parser follows Excel's current reference style; any parse failure returns
                // before the selection, the flag or the box is touched.
                range = this.ExcelApp.ReferenceStyle == Excel.XlReferenceStyle.xlA1
                    ? adxRangeUtils.RangeByAddressA1(textBoxRange.Text)
                    : adxRangeUtils.RangeByAddressLocal(textBoxRange.Text);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                // The flag is false only around RangeSelect, so the selection change Excel fires
                // in response does not come back through onExcel_SheetSelectionChange and rewrite
                // the box.
                this.raiseSelectionChanged = false;
                adxRangeUtils.RangeSelect(range);
                this.raiseSelectionChanged = true;
                // Goes through the usedRangeAddress setter, which strips the sheet qualifier
                // before writing the box.
                this.usedRangeAddress = adxRangeUtils.GetLocalAddress(range);
                checkHasHeaders.Enabled = adxRangeUtils.RangeAreasCount(range) == 1 &&
                    adxRangeUtils.RowsCount(range) > 1;
                checkHasHeaders.Checked = adxRangeUtils.HasHeader(range, false);
            }
            finally
            {
                Marshal.ReleaseComObject(range);
            }
        }
        #endregion
        /// <summary>
        /// Walks the control tree depth-first and calls EnableWindow on every control whose handle
        /// exists; controls without a handle are skipped but their children are still visited. Both
        /// action buttons are set on every recursive call, so they end in the requested state.
        /// </summary>
        private void enableControl(Control control, bool enabled)
        {
            buttonMix.Enabled = enabled;
            buttonSelect.Enabled = enabled;

            if (control.IsHandleCreated)
            {
                NativeMethods.EnableWindow(control.Handle, enabled);
            }
            if (control.Controls.Count > 0)
            {
                foreach (Control ctrl in control.Controls)
                {
                    enableControl(ctrl, enabled);
                }
            }
        }

        #region MIX

        /// <summary>
        /// Parses the range box in Excel's current reference style. With Headers checked, the range
        /// is shifted down one row and shrunk by one row, so A1:C10 becomes A2:C11 and then A2:C10.
        /// If Offset throws, the unshifted range is returned. Parse exceptions propagate to the
        /// caller, which owns the returned Range and must release it.
        /// </summary>
        private Excel.Range getWorkingRange()
        {
            Excel.Range range = null;
            Excel.Range range2 = null;

            try
            {
                if (this.ExcelApp.ReferenceStyle == Excel.XlReferenceStyle.xlA1)
                {
                    range = adxRangeUtils.RangeByAddressA1(textBoxRange.Text);
                }
                else
                {
                    range = adxRangeUtils.RangeByAddressLocal(textBoxRange.Text);
                }

                if (checkHasHeaders.Checked)
                {
                    try
                    {
                        range2 = range.get_Offset(1, 0);
                    }
                    catch
                    {
                        range2 = null;
                    }

                    if (range2 != null)
                    {
                        // The original range is released before the result of Resize replaces it,
                        // and range2 is released in finally, so only the returned Range stays
                        // referenced.
                        Marshal.ReleaseComObject(range);
                        range = range2.get_Resize(adxRangeUtils.RowsCount(range2) - 1, adxRangeUtils.ColumnsCount(range2));
                    }
                }
            }
            finally
            {
                if (range2 != null)
                {
                    Marshal.ReleaseComObject(range2);
                }
                range2 = null;
            }
            return range;
        }

        /// <summary>
        /// Shared by both action buttons; the sender's Tag carries the ProcessAction value. Checks
        /// run in order: launch conditions, backup, subtotals, single cell, then size warnings. Any
        /// stop returns before the progress form opens. The outer finally restores
        /// raiseSelectionChanged on every path, including those early returns.
        /// </summary>
        private void onButtonMix_Click(object sender, EventArgs e)
        {
            bool useProgressForm = true;
            registrySave();
            // The same Tag is passed again to DialogExecuteThread below, where it becomes
            // e.DataObj in fillRange.
            int tag = System.Convert.ToInt32(((System.Windows.Forms.Control)sender).Tag);

            try
            {
                this.raiseSelectionChanged = false;

                try
                {
                    Excel.Range currentRange = null;
                    try
                    {
                        // This Range is used only for the checks and is released in the inner
                        // finally; fillRange parses the range box again, so any change made to the
                        // box during the checks takes effect in the run.
                        currentRange = getWorkingRange();

                        // A result of lcrEnterParams means a condition failed and the user should
                        // change the input, so the run stops.
                        if (tag == (int)ProcessAction.Shuffle &&
                            LaunchConditions.Check(AddinImages.shuffle_cells_all_16_64,
                               AddinManager.Getinstance().taskPaneCaption,
                               new LaunchConditions.lcKind[]
                               {
                                   LaunchConditions.lcKind.lcOptimizeOff,
                                   LaunchConditions.lcKind.lcOnlyOneAreaReference,
                                   LaunchConditions.lcKind.lcCells,
                                   LaunchConditions.lcKind.lcMultiAreaReference,
                                   LaunchConditions.lcKind.lcRowsOrColumnSelected,
                                   LaunchConditions.lcKind.lcWorksheet,
                                   LaunchConditions.lcKind.lcIncludeSubtotals,
                                   LaunchConditions.lcKind.lcUnprotectedSheet
                               },
                               currentRange)
                           == LaunchConditions.CheckResult.lcrEnterParams)
                        {
                            return;
                        }

                        if (tag == (int)ProcessAction.Shuffle)
                        {
                            // Backup handling asks about a protected workbook structure first, and
                            // about a read-only workbook only when the structure is not protected.
                            // OK on either question unchecks the backup box, and the shuffle goes
                            // on without a backup. Any other answer stops the run.
                            Excel.Workbook workbook = AddinExpress.AddIns.XL.adxExcelUtils.Application.excelApp.ActiveWorkbook;
                            if (workbook != null && checkBoxBackup.Checked == true)
                            {
                                if (workbook.ProtectStructure || workbook.ReadOnly)
                                {
                                    if (workbook.ProtectStructure)
                                    {
                                        if (Messages.ShowQuestion(AddinImages.shuffle_cells_all_16_64,
                                                AddinExpress.AddIns.Templates.Localization.messages.WarningWorkbookProtectedNoBackup,
                                                Localization.strings.ProductName,
                                                MessageBoxButtons.OKCancel) != DialogResult.OK)
                                        {
                                            return;
                                        }
                                    }

                                    else
                                    {
                                        if (workbook.ReadOnly)
                                        {
                                            if (Messages.ShowQuestion(AddinImages.shuffle_cells_all_16_64,
                                                   AddinExpress.AddIns.Templates.Localization.messages.WarningWorkbookReadOnlyNoBackup,
                                                   Localization.strings.ProductName,
                                                   MessageBoxButtons.OKCancel) != DialogResult.OK)
                                            {
                                                return;
                                            }
                                        }
                                    }

                                    this.checkBoxBackup.Checked = false;
                                }
                            }

                            // A false return from BackupWorksheet stops the run before any cell
                            // changes; the worksheet reference is released either way.
                            if (checkBoxBackup.Checked == true)
                            {
                                Excel._Worksheet ews = this.ExcelApp.ActiveSheet as Excel._Worksheet;
                                try
                                {
                                    if (!adxExcelUtils.BackupWorksheet(ews, AddinManager.Getinstance().taskPaneCaption, AddinImages.shuffle_cells_all_16_64, null))
                                    {
                                        return;
                                    }
                                }
                                finally
                                {
                                    if (ews != null)
                                    {
                                        Marshal.ReleaseComObject(ews);
                                    }
                                }
                            }

                            // The dialog's do-not-ask-again choice is stored inverted, so ticking
                            // it turns this subtotals check off for later runs.
                            if (AddinManager.Getinstance().Reg.AlwaysAskAboutSubtotals)
                            {
                                bool dontAskAgain = false;
                                LaunchConditions.CheckResult checkResult = LaunchConditions.Check(
                                    AddinImages.shuffle_cells_all_16_64,
                                    AddinManager.Getinstance().taskPaneCaption,
                                    new LaunchConditions.lcKind[] { LaunchConditions.lcKind.lcIsSubtotals }, currentRange,
                                    LaunchConditions.MessageType.mtBoolean, ref dontAskAgain);
                                AddinManager.Getinstance().Reg.AlwaysAskAboutSubtotals = !dontAskAgain;
                                if (checkResult == LaunchConditions.CheckResult.lcrEnterParams)
                                {
                                    return;
                                }
                            }
                        }

                        // Select-randomly uses a shorter set of launch conditions than shuffle;
                        // the same lcrEnterParams result stops the run.
                        if (tag == (int)ProcessAction.SelectRandomly &&
                            LaunchConditions.Check(AddinImages.select_randomly_all_16_64,
                                                   AddinManager.Getinstance().taskPaneCaption,
                                                   new LaunchConditions.lcKind[]
                                                   {
                                                       LaunchConditions.lcKind.lcCells,
                                                       LaunchConditions.lcKind.lcWorksheet,
                                                       LaunchConditions.lcKind.lcIncludeSubtotals,
                                                       LaunchConditions.lcKind.lcUnprotectedSheet
                                                   },
                                                   currentRange)
                                               == LaunchConditions.CheckResult.lcrEnterParams)
                        {
                            return;
                        }

                        // On OK, the selection is auto-expanded and written into the range box.
                        // fillRange reads that box again, so the run uses the expanded range. The
                        // remaining size checks below still measure the original single cell.
                        if (adxRangeUtils.IsSingleCellRange(currentRange))
                        {
                            if (Messages.ShowInformation(tag == (int)ProcessAction.SelectRandomly ?
                                    AddinImages.select_randomly_all_16_64 : AddinImages.shuffle_cells_all_16_64,
                                    Localization.messages.SingleCellRange, AddinManager.Getinstance().taskPaneCaption,
                                    MessageBoxButtons.OKCancel) != DialogResult.OK)
                            {
                                return;
                            }
                            else
                            {
                                setSelectExpandRange();
                            }
                        }

                        switch (tag)
                        {
                            case (int)ProcessAction.Shuffle:
                                // More than 10,000 cells triggers a long-run notice, and only a
                                // Cancel result stops the shuffle.
                                if (adxRangeUtils.CellsCount(currentRange) > 10000)
                                {
                                    if (Messages.ShowInformation(AddinImages.shuffle_cells_all_16_64,
                                            Localization.messages.LongTimePocess,
                                            AddinManager.Getinstance().taskPaneCaption)
                                            == DialogResult.Cancel)
                                    {
                                        return;
                                    }
                                }
                                break;
                            case (int)ProcessAction.SelectRandomly:

                                // Settings come from the first expanded panel in the order rows,
                                // columns, cells, the same order doSelect uses. If no panel is
                                // expanded, choice stays false and valueIn stays zero, and the
                                // cells branch below is taken.
                                bool choice = false;
                                decimal step = 0;
                                decimal valueIn = 0;

                                if (expandablePanelRows.Expanded)
                                {
                                    choice = radioPercentageRows.Checked;
                                    step = spinnerPercentRows.Value;
                                    valueIn = spinnerNumberRows.Value;

                                }
                                else if (expandablePanelColumns.Expanded)
                                {
                                    choice = radioPercentageColumns.Checked;
                                    step = spinnerPercentColumns.Value;
                                    valueIn = spinnerNumberColumns.Value;
                                }
                                else if (expandablePanelCells.Expanded)
                                {
                                    choice = radioPercentageCells.Checked;
                                    step = spinnerPercentCells.Value;
                                    valueIn = spinnerNumberCells.Value;
                                }

                                // Percent mode estimates picks as count times percent over 100:
                                // 50,000 rows at 30 percent gives 15,000, which is above 10,000
                                // and shows the notice.
                                if (choice)
                                {
                                    if (expandablePanelRows.Expanded)
                                    {
                                        if (adxRangeUtils.RowsCount(currentRange) * step / 100 > 10000)
                                        {
                                            if (Messages.ShowInformation(AddinImages.select_randomly_all_16_64,
                                                    Localization.messages.LongTimePocess,
                                                    AddinManager.Getinstance().taskPaneCaption)
                                                    == DialogResult.Cancel)
                                            {
                                                return;
                                            }
                                        }
                                    }

                                    else if (expandablePanelColumns.Expanded)
                                    {
                                        if (adxRangeUtils.ColumnsCount(currentRange) * step / 100 > 10000)
                                        {
                                            if (Messages.ShowInformation(AddinImages.select_randomly_all_16_64,
                                                    Localization.messages.LongTimePocess,
                                                    AddinManager.Getinstance().taskPaneCaption)
                                                    == DialogResult.Cancel)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (adxRangeUtils.CellsCount(currentRange) * step / 100 > 10000)
                                        {
                                            if (Messages.ShowInformation(AddinImages.select_randomly_all_16_64,
                                                    Localization.messages.LongTimePocess,
                                                    AddinManager.Getinstance().taskPaneCaption)
                                                    == DialogResult.Cancel)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Count mode takes the smaller of the spinner and the
                                    // available count: a spinner of 20,000 on 12,000 rows gives
                                    // 12,000, which shows the notice.
                                    int value = 0;

                                    if (expandablePanelRows.Expanded)
                                    {
                                        if (Convert.ToInt32(valueIn) < adxRangeUtils.RowsCount(currentRange))
                                        {
                                            value = Convert.ToInt32(valueIn);
                                        }
                                        else
                                        {
                                            value = adxRangeUtils.RowsCount(currentRange);
                                        }
                                    }
                                    else if (expandablePanelColumns.Expanded)
                                    {
                                        if (Convert.ToInt32(valueIn) < adxRangeUtils.ColumnsCount(currentRange))
                                        {
                                            value = Convert.ToInt32(valueIn);
                                        }
                                        else
                                        {
                                            value = adxRangeUtils.ColumnsCount(currentRange);
                                        }
                                    }
                                    else
                                    {
                                        if (Convert.ToInt32(valueIn) < adxRangeUtils.CellsCount(currentRange))
                                        {
                                            value = Convert.ToInt32(valueIn);
                                        }
                                        else
                                        {
                                            value = Convert.ToInt32(adxRangeUtils.CellsCount(currentRange));
                                        }
                                    }

                                    if (value > 10000 && Messages.ShowInformation(AddinImages.select_randomly_all_16_64,
                                                Localization.messages.LongTimePocess,
                                                AddinManager.Getinstance().taskPaneCaption)
                                                == DialogResult.Cancel)
                                    {
                                        return;
                                    }
                                }
                                break;
                        }
                    }
                    finally
                    {
                        if (currentRange != null)
                        {
                            Marshal.ReleaseComObject(currentRange);
                        }
                        currentRange = null;
                    }
                }
                catch (Exception ex)
                {
                    AddinManager.Logger.AddException("onButtonMix_Click()", ex);
                    Messages.ShowWarning(tag == (int)ProcessAction.SelectRandomly ?
                        AddinImages.select_randomly_all_16_64 : AddinImages.shuffle_cells_all_16_64,
                                    AddinExpress.AddIns.Templates.Localization.messages.WarningSelectValidRange,
                                    AddinManager.Getinstance().taskPaneCaption);
                    return;
                }

                // useProgressForm is always true here; the Tag object is passed unchanged and
                // fillRange reads it back as its action.
                ProgressForm.DialogExecuteThread(new ProgressMethod(fillRange), useProgressForm, (sender as System.Windows.Forms.Control).Tag, AddinManager.Getinstance().taskPaneCaption);
                // Usage is counted only when validation did not return early and the run did not
                // fail. Every cancel path above returns before reaching this line.
                if (!this.fillRangeFailed)
                    Statistic.Increase(tag == (int)ProcessAction.Shuffle ? Addin.xlRandomSort_Shuffle : Addin.xlRandomSort_SelectRandomly, IncreaseType.Used);
            }
            finally
            {
                this.raiseSelectionChanged = true;
            }
        }

        /// <summary>
        /// Turns off screen updating and both action buttons, processes each area of the working
        /// range, then restores both in finally and releases every Range it holds. Any exception is
        /// logged, sets fillRangeFailed and shows the message in a warning. The marketing notice is
        /// reached only when no exception escaped.
        /// </summary>
        private void fillRange(ProgressValueArgs e)
        {
            this.fillRangeFailed = false;
            try
            {
                buttonMix.Enabled = false;
                buttonSelect.Enabled = false;

                // The action comes from the Tag that onButtonMix_Click passed to the progress
                // form.
                int action = Convert.ToInt32(e.DataObj);

                // The long tick count is cast to int, which keeps its low 32 bits as the seed for
                // this run.
                MersenneTwister rnd = new MersenneTwister((int)DateTime.Now.Ticks);

                ExcelApp.ScreenUpdating = false;

                Excel.Range range = null;
                Excel.Range currentRange = null;
                Excel.Range uRange = null;
                Excel.Range uUnion = null;

                try
                {
                    range = getWorkingRange();

                    e.Text = Localization.ui.ProgBarCaptionFill;

                    // CellsCount can exceed int.MaxValue for very large ranges; a full 1,048,576
                    // by 16,384 sheet has about 17.2 billion cells, so the bar maximum is capped.
                    // doSelect later resets MaxValue to its own pick count.
                    if (adxRangeUtils.CellsCount(range) > int.MaxValue)
                    {
                        e.MaxValue = int.MaxValue;
                    }
                    else
                    {
                        e.MaxValue = (int)adxRangeUtils.CellsCount(range);
                    }

                    // Areas are handled one by one; values is sized to the current area so that
                    // assigning it to Value fills exactly that area.
                    for (int i = 1; i <= adxRangeUtils.RangeAreasCount(range); i++)
                    {
                        currentRange = range.Areas[i];
                        object[,] values = new object[adxRangeUtils.RowsCount(currentRange), adxRangeUtils.ColumnsCount(currentRange)];

                        try
                        {
                            switch (action)
                            {
                                case (int)ProcessAction.Shuffle:
                                    // doSortRange takes the area first and the working range
                                    // second, the reverse of doSelect.
                                    doSortRange(rnd, currentRange, range, values, e);
                                    break;
                                case (int)ProcessAction.SelectRandomly:
                                    // doSelect takes the working range first and the area
                                    // second: the picks come from the area, and their addresses
                                    // are resolved on the working range's sheet.
                                    uRange = doSelect(rnd, range, currentRange, uRange, e);
                                    // The first area's picks become the union; later areas are
                                    // merged with Union. The selection and the range box are
                                    // updated after every area, so progress shows while the run
                                    // goes on.
                                    if (i == 1)
                                    {
                                        uUnion = uRange;
                                    }
                                    else
                                    {
                                        uUnion = ExcelApp.Union(uUnion, uRange,
                                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                                    }
                                    uUnion.Select();
                                    this.textBoxRange.RangeAddress = adxRangeUtils.GetLocalAddress(uUnion);
                                    break;
                            }
                        }
                        finally
                        {
                            // Runs for every area even when its step throws. A shuffle writes the
                            // array back only when not cancelled, so a cancelled area stays as it
                            // was while earlier areas keep their new order. A cancelled selection
                            // falls back to selecting the whole working range.
                            switch (action)
                            {
                                case (int)ProcessAction.Shuffle:
                                    {
                                        if (!e.Cancel)
                                            currentRange.Value = values;
                                        break;
                                    }
                                case (int)ProcessAction.SelectRandomly:
                                    {
                                        if (e.Cancel)
                                        {
                                            if (range != null)
                                            {
                                                range.Select();
                                            }
                                        }
                                        else
                                        {
                                            if (uUnion != null) uUnion.Select();
                                        }
                                        break;
                                    }
                            }
                        }
                    }
                }
                finally
                {
                    ExcelApp.ScreenUpdating = true;
                    buttonMix.Enabled = true;
                    buttonSelect.Enabled = true;
                    if (range != null)
                    {
                        Marshal.ReleaseComObject(range);
                    }
                    if (currentRange != null)
                    {
                        Marshal.ReleaseComObject(currentRange);
                    }
                    if (uRange != null)
                    {
                        Marshal.ReleaseComObject(uRange);
                    }
                    if (uUnion != null)
                    {
                        Marshal.ReleaseComObject(uUnion);
                    }
                }
            }
            catch (System.Exception exc)
            {
                AddinManager.Logger.AddException("fillRange()", exc);
                this.fillRangeFailed = true;
                Messages.ShowWarning(Convert.ToInt32(e.DataObj) == (int)ProcessAction.SelectRandomly ?
                    AddinImages.select_randomly_all_16_64 : AddinImages.shuffle_cells_all_16_64,
                    string.Format(AddinExpress.AddIns.Templates.Localization.messages.WarningRunFailed, exc.Message),
                    AddinManager.Getinstance().taskPaneCaption);
                return;
            }
            AddinManager.ShowMarketingNoticeIfNeeded();
        }

        /// <summary>
        /// Clamps every spinner first: a negative percent becomes 0 and a count of zero or less
        /// becomes 1. It then reads the expanded panel, builds a 1-based candidate list and
        /// computes the pick count. It sets the bar maximum and lets setSelectRows,
        /// setSelectColumns or setSelectCells grow uRange, and the grown uRange is returned to
        /// fillRange.
        /// </summary>
        private Excel.Range doSelect(MersenneTwister rnd, Excel.Range workingRange, Excel.Range range, Excel.Range uRange, ProgressValueArgs e)
        {

            if (spinnerPercentRows.Value < 0) { spinnerPercentRows.Value = 0; }
            if (spinnerNumberRows.Value <= 0) { spinnerNumberRows.Value = 1; }
            if (spinnerPercentColumns.Value < 0) { spinnerPercentColumns.Value = 0; }
            if (spinnerNumberColumns.Value <= 0) { spinnerNumberColumns.Value = 1; }
            if (spinnerPercentCells.Value < 0) { spinnerPercentCells.Value = 0; }
            if (spinnerNumberCells.Value <= 0) { spinnerNumberCells.Value = 1; }

            // Holds the piece most recently merged by a setSelect method; those methods release
            // earlier pieces themselves, and this finally releases the last one.
            Excel.Range currentUnion = null;

            try
            {
                int quantityRows;
                int quantityColumns;
                int quantityCells;
                List<int> uniqueList = new List<int>();

                e.Text = Localization.ui.ProgBarCaptionSelect;

                bool choice = false;
                decimal step = 0;
                decimal valueIn = 1;

                if (expandablePanelRows.Expanded)
                {
                    choice = radioPercentageRows.Checked;
                    step = spinnerPercentRows.Value;
                    valueIn = spinnerNumberRows.Value;
                }
                else if (expandablePanelColumns.Expanded)
                {
                    choice = radioPercentageColumns.Checked;
                    step = spinnerPercentColumns.Value;
                    valueIn = spinnerNumberColumns.Value;
                }
                else if (expandablePanelCells.Expanded)
                {
                    choice = radioPercentageCells.Checked;
                    step = spinnerPercentCells.Value;
                    valueIn = spinnerNumberCells.Value;
                }

                if (choice)
                {
                    if (expandablePanelRows.Expanded)
                    {
                        fillingUniqueList(uniqueList, adxRangeUtils.RowsCount(range), e);
                        // Convert.ToInt32 on a decimal rounds to the nearest integer with ties to
                        // even: 25 rows at 10 percent is 2.5 and gives 2, while 3 rows at 10
                        // percent is 0.3, gives 0, and is raised to 1 on the next line.
                        quantityRows = Convert.ToInt32(adxRangeUtils.RowsCount(range) * step / 100);
                        if (quantityRows <= 0) { quantityRows = 1; }
                        e.MaxValue = quantityRows;
                        setSelectRows(rnd, workingRange, range, ref uRange, e, ref currentUnion, quantityRows, uniqueList);
                        uniqueList.Clear();
                    }

                    if (expandablePanelColumns.Expanded)
                    {
                        fillingUniqueList(uniqueList, adxRangeUtils.ColumnsCount(range), e);
                        quantityColumns = Convert.ToInt32(adxRangeUtils.ColumnsCount(range) * step / 100);
                        if (quantityColumns <= 0) { quantityColumns = 1; }
                        e.MaxValue = quantityColumns;
                        setSelectColumns(rnd, workingRange, range, ref uRange, e, ref currentUnion, quantityColumns, uniqueList);
                        uniqueList.Clear();
                    }


                    if (expandablePanelCells.Expanded)
                    {
                        // Cell candidates number columns times rows of the area; each position is
                        // later mapped back to a row and column in setSelectCells.
                        fillingUniqueList(uniqueList, adxRangeUtils.ColumnsCount(range) * adxRangeUtils.RowsCount(range), e);
                        quantityCells = Convert.ToInt32(adxRangeUtils.ColumnsCount(range) * adxRangeUtils.RowsCount(range) * step / 100);
                        if (quantityCells <= 0) { quantityCells = 1; }
                        e.MaxValue = quantityCells;
                        setSelectCells(rnd, workingRange, range, ref uRange, e, ref currentUnion, quantityCells, uniqueList);
                        uniqueList.Clear();
                    }
                }
                else
                {
                    if (expandablePanelRows.Expanded)
                    {
                        fillingUniqueList(uniqueList, adxRangeUtils.RowsCount(range), e);
                        // Count mode caps the request at what the area holds: asking for 50 rows
                        // of a 20-row area selects all 20.
                        if (valueIn > adxRangeUtils.RowsCount(range))
                        {
                            quantityRows = adxRangeUtils.RowsCount(range);
                        }
                        else
                        {
                            quantityRows = Convert.ToInt32(valueIn);
                        }
                        e.MaxValue = quantityRows;
                        setSelectRows(rnd, workingRange, range, ref uRange, e, ref currentUnion, quantityRows, uniqueList);
                        uniqueList.Clear();
                    }

                    if (expandablePanelColumns.Expanded)
                    {
                        fillingUniqueList(uniqueList, adxRangeUtils.ColumnsCount(range), e);
                        if (valueIn > adxRangeUtils.ColumnsCount(range))
                        {
                            quantityColumns = adxRangeUtils.ColumnsCount(range);
                        }
                        else
                        {
                            quantityColumns = Convert.ToInt32(valueIn);
                        }
                        e.MaxValue = quantityColumns;
                        setSelectColumns(rnd, workingRange, range, ref uRange, e, ref currentUnion, quantityColumns, uniqueList);
                        uniqueList.Clear();
                    }

                    if (expandablePanelCells.Expanded)
                    {
                        fillingUniqueList(uniqueList, adxRangeUtils.ColumnsCount(range) * adxRangeUtils.RowsCount(range), e);
                        if (valueIn > adxRangeUtils.ColumnsCount(range) * adxRangeUtils.RowsCount(range))
                        {
                            quantityCells = adxRangeUtils.ColumnsCount(range) * adxRangeUtils.RowsCount(range);
                        }
                        else
                        {
                            quantityCells = Convert.ToInt32(valueIn);
                        }
                        e.MaxValue = quantityCells;
                        setSelectCells(rnd, workingRange, range, ref uRange, e, ref currentUnion, quantityCells, uniqueList);
                        uniqueList.Clear();
                    }
                }
            }
            finally
            {
                if (currentUnion != null)
                {
                    Marshal.ReleaseComObject(currentUnion);
                }
            }
            return uRange;
        }
        /// <summary>
        /// Appends 1 to ValuesCount to a list that callers clear after each use. Cancellation stops
        /// early and leaves a partial list, which the setSelect loops then simply exhaust sooner.
        /// </summary>
        private static void fillingUniqueList(List<int> uniqueList, int ValuesCount, ProgressValueArgs e)
        {
            for (int i = 1; i <= ValuesCount; i++)
            {
                uniqueList.Add(i);
                if (e.Cancel)
                    break;
            }
        }

        /// <summary>
        /// Each pass draws an index into uniqueList and spans the stored row from the area's first
        /// to its last column. It resolves that span through getAddress and getRange on the working
        /// range's sheet and adds it to uRange. The entry is then removed so the row cannot be
        /// picked twice. The loop ends at the requested quantity, when the list runs out or on
        /// cancel.
        /// </summary>
        private void setSelectRows(MersenneTwister rnd, 
            Excel.Range workingRange, Excel.Range range, 
            ref Excel.Range uRange, ProgressValueArgs e, 
            ref Excel.Range currentUnion, int quantityRows, 
            List<int> uniqueList)
        {
            for (int i = 1; i <= quantityRows; i++)
            {
                if (uniqueList.Count <= 0)
                    break;

                object cell1 = null;
                object cell2 = null;
                try
                {
                    int index = rnd.Next(0, uniqueList.Count - 1);

                    // Cancel is checked after drawing but before any Excel call, so a cancelled
                    // pass touches no cells.
                    if (e.Cancel)
                        break;
                    e.UpdatePosition();

                    cell1 = range.Cells[uniqueList[index], 1];
                    cell2 = range.Cells[uniqueList[index], adxRangeUtils.ColumnsCount(range)];
                    // The address round trip produces a Range through getRange, the same path for
                    // the first pick and for later ones.
                    string cellAddress = getAddress(cell1, cell2, workingRange);

                    if (i == 1)
                    {
                        // The first pick starts uRange directly, so there is nothing to union or
                        // release yet.
                        uRange = getRange(cellAddress);
                    }
                    else
                    {
                        // Each picked row is resolved to a new Range by address and then merged
                        // into uRange. The previous piece and the previous union are released
                        // here; currentUnion is passed by ref so that doSelect releases the last
                        // one.
                        if (currentUnion != null) { Marshal.ReleaseComObject(currentUnion); }
                        currentUnion = getRange(cellAddress);

                        Excel.Range previousRange = uRange;
                        uRange = ExcelApp.Union(uRange, currentUnion,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        Marshal.ReleaseComObject(previousRange);
                    }

                    // Removing the drawn entry keeps picks unique and shrinks the list the next
                    // draw chooses from.
                    uniqueList.RemoveAt(index);
                }
                finally
                {
                    if (cell1 != null) { Marshal.ReleaseComObject(cell1); }
                    if (cell2 != null) { Marshal.ReleaseComObject(cell2); }
                }
            }
        }

        /// <summary>
        /// Column counterpart of setSelectRows: the stored number is a column index, and each pick
        /// spans that column from the area's first row to its last. Union, release and cancel
        /// handling are the same.
        /// </summary>
        private void setSelectColumns(MersenneTwister rnd,
            Excel.Range workingRange, Excel.Range range,
            ref Excel.Range uRange, ProgressValueArgs e, 
            ref Excel.Range currentUnion, int quantityColumns, 
            List<int> uniqueList)
        {
            for (int i = 1; i <= quantityColumns; i++)
            {
                if (uniqueList.Count <= 0)
                    break;

                object cell1 = null;
                object cell2 = null;
                try
                {
                    int index = rnd.Next(0, uniqueList.Count - 1);

                    if (e.Cancel)
                        break;
                    e.UpdatePosition();

                    cell1 = range.Cells[1, uniqueList[index]];
                    cell2 = range.Cells[adxRangeUtils.RowsCount(range), uniqueList[index]];
                    string cellAddress = getAddress(cell1, cell2, workingRange);

                    if (i == 1)
                    {
                        uRange = getRange(cellAddress);
                    }
                    else
                    {
                        if (currentUnion != null) { Marshal.ReleaseComObject(currentUnion); }
                        currentUnion = getRange(cellAddress);

                        Excel.Range previousRange = uRange;
                        uRange = ExcelApp.Union(uRange, currentUnion,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        Marshal.ReleaseComObject(previousRange);
                    }

                    uniqueList.RemoveAt(index);
                }
                finally
                {
                    if (cell1 != null) { Marshal.ReleaseComObject(cell1); }
                    if (cell2 != null) { Marshal.ReleaseComObject(cell2); }
                }
            }
            
        }

        /// <summary>
        /// Picks single cells by 1-based position. With C columns, the row is the ceiling of the
        /// position over C. When the division is exact the column is C; otherwise the column is the
        /// position minus C times the floor of the division. Each pick is a one-cell address, so
        /// cell1 is passed as both corners.
        /// </summary>
        private void setSelectCells(MersenneTwister rnd,
            Excel.Range workingRange, Excel.Range range,
            ref Excel.Range uRange, ProgressValueArgs e, 
            ref Excel.Range currentUnion, int quantityCells, 
            List<int> uniqueList)
        {
            for (int i = 1; i <= quantityCells; i++)
            {
                if (uniqueList.Count <= 0)
                    break;

                object cell1 = null;
                try
                {
                    int index = rnd.Next(0, uniqueList.Count - 1);

                    if (e.Cancel)
                        break;
                    e.UpdatePosition();

                    // Worked example with C = 3. Position 7 gives 2.33, so the row is 3 and the
                    // column is 7 - 3*2 = 1. Position 6 gives exactly 2.0, so the row is 2 and the
                    // column is 3.
                    double cellsRow = (double)uniqueList[index] / adxRangeUtils.ColumnsCount(range);

                    if (Convert.ToInt32(Math.Ceiling(cellsRow)) == Convert.ToInt32(Math.Floor(cellsRow)))
                    {
                        cell1 = range.Cells[Convert.ToInt32(Math.Ceiling(cellsRow)), adxRangeUtils.ColumnsCount(range)];
                    }
                    else
                    {
                        cell1 = range.Cells[Convert.ToInt32(Math.Ceiling(cellsRow)), uniqueList[index] - (adxRangeUtils.ColumnsCount(range) * Convert.ToInt32(Math.Floor(cellsRow)))];
                    }

                    string cellAddress = getAddress(cell1, cell1, workingRange);

                    if (i == 1)
                    {
                        uRange = getRange(cellAddress);
                    }
                    else
                    {
                        if (currentUnion != null) { Marshal.ReleaseComObject(currentUnion); }
                        currentUnion = getRange(cellAddress);

                        Excel.Range previousRange = uRange;
                        uRange = ExcelApp.Union(uRange, currentUnion,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        Marshal.ReleaseComObject(previousRange);
                    }

                    uniqueList.RemoveAt(index);
                }
                finally
                {
                    if (cell1 != null) { Marshal.ReleaseComObject(cell1); }
                }


            }
        }

        /// <summary>
        /// range is the area being shuffled and workingRange only supplies the worksheet for
        /// getRange. Each checked sort radio runs its own block and fills values. fillRange writes
        /// values to the area. Cancelling at any point leaves later slots empty, and fillRange then
        /// skips the write. buttonMix is re-enabled and the last temporary Range released in
        /// finally.
        /// </summary>
        private void doSortRange(MersenneTwister rnd, Excel.Range range, Excel.Range workingRange, object[,] values, ProgressValueArgs e)
        {
            Excel.Range currentElement = null;
            try
            {
                buttonMix.Enabled = false;
                e.Text = Localization.ui.ProgBarCaptionSort;

                if (radioSortEachRow.Checked)
                {
                    // Each row is read on its own and its values are drawn without replacement
                    // back into the same row, so values move only between columns of one row.
                    for (int row = 1; row <= adxRangeUtils.RowsCount(range); row++)
                    {
                        if (e.Cancel)
                            break;
                        if (currentElement != null)
                        {
                            Marshal.ReleaseComObject(currentElement);
                        }
                        currentElement = getRange(range.Cells[row, 1], range.Cells[row, adxRangeUtils.ColumnsCount(range)], workingRange);
                        fillFromExcelRange(currentElement, e);
                        for (int column = 1; column <= adxRangeUtils.ColumnsCount(range); column++)
                        {
                            if (e.Cancel)
                                break;
                            e.UpdatePosition();
                            if (valuesList.Count <= 0)
                                break;
                            // The bound is the number of values still in the list minus one when
                            // the row yielded one value per column: with 4 columns it passes 3, 2,
                            // 1 and then 0.
                            int index = rnd.Next(0, adxRangeUtils.ColumnsCount(range) - 1 - ((column - 1)));
                            values[row - 1, column - 1] = valuesList[index];
                            valuesList.RemoveAt(index);
                        }
                    }
                }

                // Each column is read on its own and drawn without replacement back into the same
                // column, so values move only between rows of one column.
                if (radioSortEachColumn.Checked)
                {
                    for (int column = 1; column <= adxRangeUtils.ColumnsCount(range); column++)
                    {
                        if (e.Cancel)
                            break;
                        if (currentElement != null)
                        {
                            Marshal.ReleaseComObject(currentElement);
                        }
                        currentElement = getRange(range.Cells[1, column], range.Cells[adxRangeUtils.RowsCount(range), column], workingRange);
                        fillFromExcelRange(currentElement, e);
                        for (int row = 1; row <= adxRangeUtils.RowsCount(range); row++)
                        {
                            if (e.Cancel)
                                break;
                            e.UpdatePosition();
                            if (valuesList.Count <= 0)
                                break;
                            int index = rnd.Next(0, valuesList.Count - 1);
                            values[row - 1, column - 1] = valuesList[index];
                            valuesList.RemoveAt(index);
                        }
                    }
                }
                // Shuffles the row order while keeping each row intact. The whole area is read
                // once into a flat row-major list. Each destination row takes a random source row
                // that has not been used yet, and copies its cells using index source*C - C + col
                // - 1.
                if (radioSortEntireRows.Checked)
                {
                    List<int> rows = new List<int>();
                    for (int r = 1; r <= adxRangeUtils.RowsCount(range); r++)
                    {
                        rows.Add(r);
                        if (e.Cancel)
                            break;
                    }

                    if (currentElement != null)
                    {
                        Marshal.ReleaseComObject(currentElement);
                    }
                    currentElement = getRange(range.Cells[1, 1], range.Cells[adxRangeUtils.RowsCount(range), adxRangeUtils.ColumnsCount(range)], workingRange);
                    fillFromExcelRange(currentElement, e);

                    for (int row = 1; row <= adxRangeUtils.RowsCount(range); row++)
                    {
                        if (e.Cancel || rows.Count <= 0)
                            break;
                        int index = rnd.Next(0, rows.Count - 1);
                        for (int col = 1; col <= adxRangeUtils.ColumnsCount(range); col++)
                        {
                            if (e.Cancel)
                                break;
                            e.UpdatePosition();

                            // With C = 4, source row 3 and column 2 the index is 12 - 4 + 2 - 1 =
                            // 9, the second value of the third row, which occupies entries 8 to
                            // 11.
                            values[row - 1, col - 1] = valuesList[((rows[index] * adxRangeUtils.ColumnsCount(range)) -
                                (adxRangeUtils.ColumnsCount(range)) + col) - 1];
                        }
                        rows.RemoveAt(index);
                    }
                }
                // Shuffles the column order while keeping each column intact. It reads the same
                // flat list and uses the index (source - 1) + r*C - C to take row r of the chosen
                // source column.
                if (radioSortEntireColumns.Checked)
                {
                    List<int> columns = new List<int>();
                    for (int s = 1; s <= adxRangeUtils.ColumnsCount(range); s++)
                    {
                        columns.Add(s);
                        if (e.Cancel)
                            break;
                    }

                    if (currentElement != null)
                    {
                        Marshal.ReleaseComObject(currentElement);
                    }
                    currentElement = getRange(range.Cells[1, 1], range.Cells[adxRangeUtils.RowsCount(range), adxRangeUtils.ColumnsCount(range)], workingRange);
                    fillFromExcelRange(currentElement, e);
                    for (int c = 1; c <= adxRangeUtils.ColumnsCount(range); c++)
                    {
                        if (e.Cancel || columns.Count <= 0)
                            break;
                        int index = rnd.Next(0, columns.Count - 1);
                        for (int r = 1; r <= adxRangeUtils.RowsCount(range); r++)
                        {
                            if (e.Cancel)
                                break;
                            e.UpdatePosition();

                            // With C = 4, source column 2 and row 3 the index is 1 + 12 - 4 = 9,
                            // the same cell as in the entire-rows example.
                            values[r - 1, c - 1] = valuesList[(columns[index] - 1) + ((r * adxRangeUtils.ColumnsCount(range)) -
                                    (adxRangeUtils.ColumnsCount(range)))];
                        }
                        columns.RemoveAt(index);
                    }
                }
                // Values from the whole area are drawn without replacement into every slot, so any
                // value can land in any cell. A cancel between rows returns at once, and the
                // finally still re-enables the button.
                if (radioSortAllCells.Checked)
                {
                    fillFromExcelRange(range, e);
                    for (int row = 1; row <= adxRangeUtils.RowsCount(range); row++)
                    {
                        if (e.Cancel)
                            return;

                        for (int column = 1; column <= adxRangeUtils.ColumnsCount(range); column++)
                        {
                            if (e.Cancel)
                                break;
                            e.UpdatePosition();
                            if (valuesList.Count <= 0)
                                break;
                            int index = rnd.Next(0, valuesList.Count - 1);
                            values[row - 1, column - 1] = valuesList[index];
                            valuesList.RemoveAt(index);
                        }
                    }
                }
            }
            finally
            {
                buttonMix.Enabled = true;
                if (currentElement != null)
                {
                    Marshal.ReleaseComObject(currentElement);
                }
            }
        }

        /// <summary>
        /// In R1C1 mode the address is converted to A1 first with ConvertFormula, so
        /// RangeByAddressA1 serves both styles. The address comes from getAddress, which writes it
        /// in the current style.
        /// </summary>
        private Excel.Range getRange(string cellAddress)
        {
            if (ExcelApp.ReferenceStyle == Excel.XlReferenceStyle.xlA1)
            {
                return adxRangeUtils.RangeByAddressA1(cellAddress);
            }
            else
            {
                return adxRangeUtils.RangeByAddressA1(
                    ExcelApp.ConvertFormula(cellAddress, Excel.XlReferenceStyle.xlR1C1, Excel.XlReferenceStyle.xlA1).ToString());
            }
        }

        /// <summary>
        /// Builds a Range on currentRange's worksheet from two corner cells and releases the
        /// worksheet reference before returning. It returns null when there is no worksheet. The
        /// caller owns the result and must release it.
        /// </summary>
        private Excel.Range getRange(object cell1, object cell2, Excel.Range currentRange)
        {
            Excel.Range currentElement = null;
            Excel._Worksheet ews = currentRange.Worksheet;
            if (ews != null)
            {
                try
                {
                    currentElement = ews.get_Range(cell1, cell2);
                    return currentElement;
                }
                finally
                {
                    Marshal.ReleaseComObject(ews);
                }
            }
            else
            {
                return currentElement;
            }
        }

        /// <summary>
        /// Returns the absolute address of the span in Excel's current reference style, or an empty
        /// string when getRange produced nothing; the temporary Range is released once the address
        /// is read.
        /// </summary>
        private string getAddress(object cell1, object cell2, Excel.Range currentRange)
        {
            string cellAddress = String.Empty;
            Excel.Range currentElement = getRange(cell1, cell2, currentRange);
            if (currentElement != null)
            {
                try
                {
                    if (ExcelApp.ReferenceStyle == Excel.XlReferenceStyle.xlA1)
                    {
                        cellAddress = currentElement.get_Address(true, true, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                    }
                    else
                    {
                        cellAddress = currentElement.get_Address(true, true, Excel.XlReferenceStyle.xlR1C1, Type.Missing, Type.Missing);
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(currentElement);
                }
            }
            return cellAddress;
        }

        /// <summary>
        /// Clears fValues and appends one string per cell. Areas are taken in order and cells row
        /// by row within each area. The entire-rows and entire-columns index math depends on this
        /// order. A non-null Value is converted with ToString; otherwise the cell's Text is used. A
        /// cancel returns with a partial list.
        /// </summary>
        private void fillFromExcelRange(Excel.Range range, ProgressValueArgs e)
        {
            this.fValues.Clear();
            Excel.Range workRange = null;
            Excel.Range cellRange = null;

            Excel.Areas areas = range.Areas;
            if (areas != null)
            {
                try
                {
                    for (int i = 1; i <= areas.Count; i++)
                    {
                        if (e.Cancel)
                            return;

                        workRange = areas[i];
                        if (workRange != null)
                        {
                            try
                            {
                                for (int row = 1; row <= adxRangeUtils.RowsCount(workRange); row++)
                                {
                                    if (e.Cancel)
                                        break;
                                    for (int column = 1; column <= adxRangeUtils.ColumnsCount(workRange); column++)
                                    {
                                        if (e.Cancel)
                                            break;

                                        cellRange = workRange[row, column] as Excel.Range;
                                        if (cellRange != null)
                                        {
                                            try
                                            {
                                                if (cellRange.get_Value() != null)
                                                {
                                                    this.fValues.Add(cellRange.get_Value().ToString());
                                                    // continue skips the Text fallback, and the finally
                                                    // below still releases the cell.
                                                    continue;
                                                }
                                                this.fValues.Add(cellRange.Text.ToString());
                                            }
                                            finally
                                            {
                                                Marshal.ReleaseComObject(cellRange);
                                            }
                                        }

                                    }
                                }
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(workRange);
                            }
                        }

                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(areas);
                }
            }
        }
        #endregion

        #region radioButton

        private void onRadio_CheckedChanged(object sender, EventArgs e)
        {
            checkedSelect();
        }

        /// <summary>
        /// For each pick mode, enables the spinner that matches the checked radio and disables the
        /// other one; a pair with neither radio checked keeps its current states.
        /// </summary>
        private void checkedSelect()
        {
            if (radioPercentageRows.Checked)
            {
                spinnerPercentRows.Enabled = true;
                spinnerNumberRows.Enabled = false;
            }

            if (radioNumberRows.Checked)
            {
                spinnerPercentRows.Enabled = false;
                spinnerNumberRows.Enabled = true;
            }

            if (radioPercentageColumns.Checked)
            {
                spinnerPercentColumns.Enabled = true;
                spinnerNumberColumns.Enabled = false;
            }

            if (radioNumberColumns.Checked)
            {
                spinnerPercentColumns.Enabled = false;
                spinnerNumberColumns.Enabled = true;
            }
            if (radioPercentageCells.Checked)
            {
                spinnerPercentCells.Enabled = true;
                spinnerNumberCells.Enabled = false;
            }

            if (radioNumberCells.Checked)
            {
                spinnerPercentCells.Enabled = false;
                spinnerNumberCells.Enabled = true;
            }
        }

        #endregion radioButton

        /// <summary>
        /// Reads Excel's current selection. A single cell is auto-expanded and selected without
        /// echoing through the selection handler, while a larger selection is used as it is. The
        /// address is written to the box, and updateUsedRange parses it back, reselects it and
        /// refreshes the Headers box. If the selection is not a Range, nothing changes.
        /// </summary>
        private void setSelectExpandRange()
        {
            Excel.Range selectRange = this.ExcelApp.Selection as Excel.Range;
            Excel.Range workRange = null;

            if (selectRange != null)
            {
                try
                {
                    if (AddinExpress.AddIns.XL.adxRangeUtils.CellsCount(selectRange) == 1)
                    {
                        workRange = AddinExpress.AddIns.XL.adxRangeUtils.AutoExpandRange_DataManager(selectRange);
                        this.raiseSelectionChanged = false;
                        AddinExpress.AddIns.XL.adxRangeUtils.RangeSelect(workRange);
                        this.raiseSelectionChanged = true;
                    }
                    else
                    {
                        workRange = selectRange;
                    }

                    this.textBoxRange.RangeAddress = AddinExpress.AddIns.XL.adxRangeUtils.GetLocalAddress(workRange);

                    updateUsedRange();

                }
                finally
                {
                    if (workRange != null)
                    {
                        Marshal.ReleaseComObject(workRange);
                    }
                    workRange = null;

                    if (selectRange != null)
                    {
                        Marshal.ReleaseComObject(selectRange);
                    }
                    selectRange = null;
                }
            }

        }

        /// <summary>
        /// Opens the range dialog preset from the box text with external addresses and
        /// current-region expansion both on; any exception, including the ones
        /// showRangeSelectDialog throws, is logged and not shown.
        /// </summary>
        private void onTextBoxRange_ButtonClick(object sender, EventArgs e)
        {
            TextBox textbox = sender as TextBox;
            string rangeAddress = textbox.Text;
            string messageText = Localization.messages.InputBox;
            bool externalAddress = true;
            bool selectCurrentRegion = true;
            try
            {
                this.showRangeSelectDialog(ref rangeAddress, textbox,
                       messageText, externalAddress, selectCurrentRegion);
            }
            catch (System.Exception err)
            {
                AddinManager.Logger.AddException("onTextBoxRange_ButtonClick()", err);
            }
        }

        /// <summary>
        /// Leaving focus lets Excel's selection drive the box again.
        /// </summary>
        private void onTextBoxRange_LostFocus(object sender, System.EventArgs e)
        {
            this.excelEventsDisabled = false;
        }

        /// <summary>
        /// While the box has focus, Excel's selection changes are ignored so typed text survives.
        /// </summary>
        private void onTextBoxRange_GotFocus(object sender, System.EventArgs e)
        {
            this.excelEventsDisabled = true;
        }

        /// <summary>
        /// Leaving the box applies its text to Excel right away, the same as pressing Enter in it.
        /// </summary>
        private void onTextBoxRange_Leave(object sender, System.EventArgs e)
        {
            this.excelEventsDisabled = false;
            updateUsedRange();
        }

        /// <summary>
        /// An auto-expand failure is logged and rethrown as the protected-sheet message. The whole
        /// pane is disabled while the input box is open and re-enabled afterwards, with the earlier
        /// focus restored even if the call throws. A picked range becomes the new address and is
        /// selected without echo, and an empty range gives an empty address. False means cancel,
        /// and any other result throws.
        /// </summary>
        private bool showRangeSelectDialog(ref string aRangeAddress, Control aUnderControl, string aMessageText, bool aExternalAddress, bool aSelectCurrentRegion)
        {
            // returns true if the range select dialog returns OK
            bool returnValue = true;

            // automatically select a region based on whether the current selection is 'auto-expandable'
            if (aSelectCurrentRegion && this.ExcelApp.Selection is Excel.Range)
            {
                try
                {
                    aRangeAddress = AddinExpress.AddIns.XL.adxRangeUtils.GetLocalAddress(
                        AddinExpress.AddIns.XL.adxRangeUtils.AutoExpandRange_DataManager(this.ExcelApp.Selection as Excel.Range), true, false);
                }
                catch (System.Exception err)
                {
                    AddinManager.Logger.AddException("showRangeSelectDialog()", err);
                    throw new System.Exception(
                        AddinExpress.AddIns.Templates.Localization.messages.ProtectedSheet);
                }
            }

            // calculate the position of the InputBox
            AddinExpress.AddIns.Windows.NativeMethods.RECT aRect = new AddinExpress.AddIns.Windows.NativeMethods.RECT();
            this.calcPosition(aUnderControl, ref aRect);

            // Save and restore the focus, the focus gets lost when InputBox() is called (traps the focus to itself)
            IntPtr focusBefore = AddinExpress.AddIns.Windows.NativeMethods.GetFocus();
            this.enableControl(this, false);
            object dlgResult = null;
            try
            {
                // Type 8 makes Excel's InputBox return a Range reference, or false when the user
                // cancels.
                dlgResult = this.ExcelApp.InputBox(aMessageText, this.Text, aRangeAddress, aRect.Left, aRect.Top, Type.Missing, Type.Missing, 8);
            }
            finally
            {
                this.enableControl(this, true);
                AddinExpress.AddIns.Windows.NativeMethods.SetFocus(focusBefore);
            }

            if (dlgResult is Excel.Range)
            {
                Excel.Range r1 = dlgResult as Excel.Range;
                if (r1 != null)
                {
                    try
                    {
                        if (AddinExpress.AddIns.XL.adxRangeUtils.CellsCount(r1) == 0)
                        {
                            aRangeAddress = "";
                        }
                        else
                        {
                            aRangeAddress = AddinExpress.AddIns.XL.adxRangeUtils.GetLocalAddress(r1, aExternalAddress);
                        }

                        this.raiseSelectionChanged = false;
                        AddinExpress.AddIns.XL.adxRangeUtils.RangeSelect(r1);
                        this.raiseSelectionChanged = true;
                    }
                    finally
                    {
                        if (r1 != null)
                        {
                            Marshal.ReleaseComObject(r1);
                        }
                    }
                }
            }
            else if (dlgResult is bool && (bool)dlgResult == false)
            {
                returnValue = false;
            }
            else
            {
                throw new System.Exception(
                    AddinExpress.AddIns.Templates.Localization.messages.WarningInputBoxFailed);
            }
            return returnValue;
        }

        /// <summary>
        /// Takes the screen rectangle of this window's child of class XLDESK when one is found,
        /// then turns pixels into points using the screen DPI over 72. GetDeviceCaps returns an
        /// int, so the division is an integer division: 96 gives 1 and 144 gives 2. Left and Top
        /// are then computed from the control's client rectangle and height.
        /// </summary>
        private void calcPosition(System.Windows.Forms.Control ctrl, ref NativeMethods.RECT rect)
        {
            rect.Left = 0;
            rect.Right = 0;
            float pxPerPtX = 0f;
            float pxPerPtY = 0f;

            IntPtr hwndDesk = NativeMethods.FindWindowEx(this.Handle, IntPtr.Zero, "XLDESK", IntPtr.Zero);
            if (hwndDesk != IntPtr.Zero)
            {
                NativeMethods.GetWindowRect(hwndDesk, out rect);
            }

            IntPtr hdc = NativeMethods.GetDC(IntPtr.Zero);
            try
            {
                pxPerPtX = NativeMethods.GetDeviceCaps(hdc, NativeMethods.DeviceCap.LOGPIXELSX) / 72;
                pxPerPtY = NativeMethods.GetDeviceCaps(hdc, NativeMethods.DeviceCap.LOGPIXELSY) / 72;
            }
            finally
            {
                NativeMethods.ReleaseDC(IntPtr.Zero, hdc);
            }
            rect.Left = (ctrl.ClientRectangle.X - rect.Left) / (int)pxPerPtX;
            rect.Top = (ctrl.ClientRectangle.Y - rect.Top + ctrl.Height + 5) / (int)pxPerPtY;
        }

        /// <summary>
        /// Backing field for usedRangeAddress; holds the address without its sheet qualifier.
        /// </summary>
        private string fUsedRangeAddress = String.Empty;
        private string usedRangeAddress
        {
            get { return this.fUsedRangeAddress; }
            // Keeps only the text after the last '!': "Sheet1!$A$1:$C$10" becomes "$A$1:$C$10". An
            // address whose only '!' is at position 0 is kept whole, and the result is pushed into
            // the range box.
            set
            {
                this.fUsedRangeAddress = value;
                int pos = this.fUsedRangeAddress.LastIndexOf('!');
                if (pos > 0)
                {
                    this.fUsedRangeAddress = this.fUsedRangeAddress.Remove(0, pos + 1);
                }
                this.textBoxRange.RangeAddress = this.fUsedRangeAddress;
            }
        }

        private void onButtonHelp_Click(object sender, EventArgs e)
        {
            adxHtmlHelp.ShowHelpWithHostVersion(getHelpTopic(), string.Empty);
        }

        /// <summary>
        /// The shuffle topic wins when both panels are visible; with neither visible the general
        /// product link is returned.
        /// </summary>
        private string getHelpTopic()
        {
            string topic = Localization.strings.ProductHelpLink;

            if (panelShuffle.Visible)
            {
                topic = Localization.strings.ShuffleHelpTopic;
            }
            else if (panelSelectRandomly.Visible)
            {
                topic = Localization.strings.SelectRandomlyHelpTopic;
            }

            return topic;
        }

        /// <summary>
        /// Keeps the rows percent within 1 to 99: a new value of 150 sets the spinner to 99, and 0
        /// or less sets it to 1. In both cases the requested change is cancelled.
        /// </summary>
        private void onSpinnerPercentRows_ValueChanging(object sender, ValueChangingEventArgs e)
        {
            if (Convert.ToDouble(e.NewValue) > 99)
            {
                spinnerPercentRows.Value = 99;
                e.Cancel = true;
            }

            if (Convert.ToDouble(e.NewValue) <= 0)
            {
                spinnerPercentRows.Value = 1;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Keeps the rows count between 1 and the maximum set by maxValueEditor; a larger value is
        /// replaced by the maximum and the requested change is cancelled.
        /// </summary>
        private void onSpinnerNumberRows_ValueChanging(object sender, ValueChangingEventArgs e)
        {
            if (Convert.ToDecimal(e.NewValue) > Convert.ToInt32(spinnerNumberRows.Maximum))
            {
                spinnerNumberRows.Value = Convert.ToInt32(spinnerNumberRows.Maximum);
                e.Cancel = true;
            }

            if (Convert.ToDecimal(e.NewValue) <= 0)
            {
                spinnerNumberRows.Value = 1;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Called from the constructor, from on_Activated and after each panel expand, so the count
        /// spinners always reflect the host's grid size.
        /// </summary>
        private void maxValueEditor()
        {
            // Excel 2007 and later allow 1,048,576 rows by 16,384 columns. Earlier versions allow
            // 65,536 by 256. The cell count is capped at 100,000,000 regardless of version.
            if (AddinExpress.AddIns.XL.adxExcelUtils.Application.appVersion >= ExcelVersion.Excel2007)
            {
                spinnerNumberRows.Maximum = 1048576;
                spinnerNumberColumns.Maximum = 16384;
            }
            else
            {
                spinnerNumberRows.Maximum = 65536;
                spinnerNumberColumns.Maximum = 256;
            }
            spinnerNumberCells.Maximum = 100000000;
        }

        /// <summary>
        /// Cancels a splitter move only when it would shrink the pane below the DPI-scaled minimum
        /// width; widening a pane that is already below the minimum is allowed.
        /// </summary>
        private void on_ADXSplitterMove(object sender, AddinExpress.XL.ADXExcelTaskPane.ADXSplitterMoveEventArgs e)
        {
            int minWidth = DPIUtils.GetSizeFromDpiInt(350);
            if (e.NewRegionSize.Width < minWidth)
            {
                if (this.Width - e.NewRegionSize.Width > 0)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Every key is routed to the pane by table and sent to the focused control, except Ctrl+F
        /// and Ctrl+Alt+F, which are released back to the host.
        /// </summary>
        private void on_ADXKeyFilter(object sender, ADXKeyFilterEventArgs e)
        {
            e.Action = (ADXKeyFilterAction)
                (XlKeyFilterAction.xlkfOnByTable |
                 XlKeyFilterAction.xlkfSendToControl);
            if ((e.Control && e.KeyCode == Keys.F) ||
                (e.Control && e.Alt && e.KeyCode == Keys.F))
            {
                e.Action = ADXKeyFilterAction.ReleaseFocusToCaller;
            }
        }

        /// <summary>
        /// The Select button is enabled only while at least one panel is expanded. A collapse just
        /// refreshes the scroll size. An expand collapses the other two, so doSelect and
        /// onButtonMix_Click see exactly one active mode. Layout is suspended and resumed in
        /// finally.
        /// </summary>
        private void onExpandablePanel_ExpandedChanged(object sender, EventArgs e)
        {
            this.SuspendLayout();
            try
            {
                if (expandablePanelCells.Expanded == false
                    && expandablePanelRows.Expanded == false
                    && expandablePanelColumns.Expanded == false)
                {
                    buttonSelect.Enabled = false;
                }
                else
                {
                    buttonSelect.Enabled = true;
                }

                if ((sender as ExpandablePanel).Expanded == false)
                {
                    this.mainTemplate.UpdateAutoScrollSize();
                    return;
                }

                if (sender == expandablePanelCells)
                {
                    expandablePanelColumns.Expanded = false;
                    expandablePanelRows.Expanded = false;
                }
                else if (sender == expandablePanelRows)
                {
                    expandablePanelCells.Expanded = false;
                    expandablePanelColumns.Expanded = false;
                }
                else if (sender == expandablePanelColumns)
                {
                    expandablePanelRows.Expanded = false;
                    expandablePanelCells.Expanded = false;
                }

                maxValueEditor();

                this.mainTemplate.UpdateAutoScrollSize();
            }
            finally
            {
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Clicking a description checks the radio it describes, so the whole text acts as part of
        /// the option.
        /// </summary>
        private void onLabelDescription_Click(object sender, EventArgs e)
        {
            if (sender == labelEachRowDescription)
            {
                radioSortEachRow.Checked = true;
            }
            if (sender == labelEachColumnDescription)
            {
                radioSortEachColumn.Checked = true;
            }
            if (sender == labelEntireRowsDescription)
            {
                radioSortEntireRows.Checked = true;
            }
            if (sender == labelWholeColumnsDescription)
            {
                radioSortEntireColumns.Checked = true;
            }
            if (sender == labelAllCellsDescription)
            {
                radioSortAllCells.Checked = true;
            }
        }

        /// <summary>
        /// Handles only the message posted by on_Activated, and acts only when the container is the
        /// ExcelPaneContainer type that GetContainerControlType declares; the container is then
        /// asked to update its forms for this window.
        /// </summary>
        private void onADXPostMessage(object sender, ADXPostMessageReceivedEventArgs e)
        {
            if (e.WParam == msg_set_menu_visible)
            {
                if (this.ContainerControl != null &&
                    this.ContainerControl is AddinExpress.AddIns.Common.ExcelPaneContainer)
                {
                    (this.ContainerControl as AddinExpress.AddIns.Common.ExcelPaneContainer).UpdateForms(this.Handle);
                }
                return;
            }
        }

        /// <summary>
        /// Tells the base pane which container type to host it in; onADXPostMessage relies on the
        /// container being this type.
        /// </summary>
        protected override Type GetContainerControlType()
        {
            return typeof(AddinExpress.AddIns.Common.ExcelPaneContainer);
        }
    }
}
