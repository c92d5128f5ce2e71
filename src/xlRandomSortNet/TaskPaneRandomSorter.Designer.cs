using System.Drawing;
using System.Windows.Forms;
using AddinExpress.AddIns.Templates;
using AddinExpress.AddIns.Templates.CustomControls;
using Button = AddinExpress.AddIns.AdxControls.Button;
using RadioButton = AddinExpress.AddIns.AdxControls.RadioButton;
using Panel = AddinExpress.AddIns.AdxControls.Panel;
using CheckBox = AddinExpress.AddIns.AdxControls.CheckBox;
using Label = AddinExpress.AddIns.AdxControls.Label;

namespace AddinExpress.AddIns.xlRandomSortNet
{
    public partial class TaskPaneRandomSorter
    {
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainTemplate = new TaskPaneTemplate();
            this.textBoxRange = new SelectRangeButtonEdit();
            this.checkHasHeaders = new CheckBox();
            this.panelShuffle = new Panel();
            this.radioSortEachRow = new RadioButton();
            this.labelEachRowDescription = new Label();
            this.radioSortEachColumn = new RadioButton();
            this.labelEachColumnDescription = new Label();
            this.radioSortEntireRows = new RadioButton();
            this.labelEntireRowsDescription = new Label();
            this.radioSortEntireColumns = new RadioButton();
            this.labelWholeColumnsDescription = new Label();
            this.radioSortAllCells = new RadioButton();
            this.labelAllCellsDescription = new Label();
            this.checkBoxBackup = new CheckBox();
            this.buttonMix = new Button();
            this.panelSelectRandomly = new Panel();
            this.expandablePanelRows = new ExpandablePanel();
            this.panelRows = new Panel();
            this.radioPercentageRows = new RadioButton();
            this.spinnerPercentRows = new Spinner();
            this.radioNumberRows = new RadioButton();
            this.spinnerNumberRows = new Spinner();
            this.expandablePanelColumns = new ExpandablePanel();
            this.panelColumns = new Panel();
            this.radioPercentageColumns = new RadioButton();
            this.spinnerPercentColumns = new Spinner();
            this.radioNumberColumns = new RadioButton();
            this.spinnerNumberColumns = new Spinner();
            this.expandablePanelCells = new ExpandablePanel();
            this.panelCells = new Panel();
            this.radioPercentageCells = new RadioButton();
            this.spinnerPercentCells = new Spinner();
            this.radioNumberCells = new RadioButton();
            this.spinnerNumberCells = new Spinner();
            this.panelSelectRandomlyButtons = new Panel();
            this.buttonSelect = new Button();
            this.infoTip = new InfoTip(this.components);
            this.SuspendLayout();
            // 
            // mainTemplate
            // 
            this.mainTemplate.Name = "mainTemplate";
            this.mainTemplate.Dock = DockStyle.Fill;
            this.mainTemplate.HeaderPanel.Height = 64;
            this.mainTemplate.HeaderPanel.Controls.Add(this.textBoxRange);
            this.mainTemplate.HeaderPanel.Controls.Add(this.checkHasHeaders);
            this.mainTemplate.ContentPanel.Controls.Add(this.panelShuffle);
            this.mainTemplate.ContentPanel.Controls.Add(this.panelSelectRandomly);
            this.mainTemplate.ContentHeightNeeded += this.onMainTemplate_ContentHeightNeeded;
            this.mainTemplate.SizeChanged += this.onMainTemplate_SizeChanged;
            // 
            // textBoxRange and checkHasHeaders
            // 
            this.textBoxRange.Name = "textBoxRange";
            this.textBoxRange.Location = new Point(10, 10);
            this.textBoxRange.Width = 320;
            this.textBoxRange.ButtonClick += this.onTextBoxRange_ButtonClick;
            this.textBoxRange.Leave += this.onTextBoxRange_Leave;
            this.checkHasHeaders.Name = "checkHasHeaders";
            this.checkHasHeaders.Location = new Point(10, 38);
            this.checkHasHeaders.Size = new Size(200, 22);
            // 
            // panelShuffle: the five sort modes, each with its description, the Backup box and Mix
            // 
            this.panelShuffle.Name = "panelShuffle";
            this.panelShuffle.Location = new Point(0, 0);
            this.panelShuffle.Size = new Size(350, 560);
            this.panelShuffle.Controls.AddRange(new Control[]
            {
                this.radioSortEachRow, this.labelEachRowDescription,
                this.radioSortEachColumn, this.labelEachColumnDescription,
                this.radioSortEntireRows, this.labelEntireRowsDescription,
                this.radioSortEntireColumns, this.labelWholeColumnsDescription,
                this.radioSortAllCells, this.labelAllCellsDescription,
                this.checkBoxBackup, this.buttonMix
            });
            this.radioSortEachRow.Name = "radioSortEachRow";
            this.radioSortEachRow.SetBounds(10, 6, 320, 22);
            this.labelEachRowDescription.Name = "labelEachRowDescription";
            this.labelEachRowDescription.SetBounds(28, 28, 300, 60);
            this.radioSortEachColumn.Name = "radioSortEachColumn";
            this.radioSortEachColumn.SetBounds(10, 94, 320, 22);
            this.labelEachColumnDescription.Name = "labelEachColumnDescription";
            this.labelEachColumnDescription.SetBounds(28, 116, 300, 60);
            this.radioSortEntireRows.Name = "radioSortEntireRows";
            this.radioSortEntireRows.SetBounds(10, 182, 320, 36);
            this.labelEntireRowsDescription.Name = "labelEntireRowsDescription";
            this.labelEntireRowsDescription.SetBounds(28, 218, 300, 32);
            this.radioSortEntireColumns.Name = "radioSortEntireColumns";
            this.radioSortEntireColumns.SetBounds(10, 256, 320, 36);
            this.labelWholeColumnsDescription.Name = "labelWholeColumnsDescription";
            this.labelWholeColumnsDescription.SetBounds(28, 292, 300, 32);
            this.radioSortAllCells.Name = "radioSortAllCells";
            this.radioSortAllCells.SetBounds(10, 330, 320, 22);
            this.labelAllCellsDescription.Name = "labelAllCellsDescription";
            this.labelAllCellsDescription.SetBounds(28, 352, 300, 60);
            this.checkBoxBackup.Name = "checkBoxBackup";
            this.checkBoxBackup.SetBounds(10, 424, 250, 22);
            this.buttonMix.Name = "buttonMix";
            this.buttonMix.Size = new Size(90, 26);
            this.buttonMix.Tag = ProcessAction.Shuffle;
            this.buttonMix.Click += this.onButtonMix_Click;
            this.labelEachRowDescription.Click += this.onLabelDescription_Click;
            this.labelEachColumnDescription.Click += this.onLabelDescription_Click;
            this.labelEntireRowsDescription.Click += this.onLabelDescription_Click;
            this.labelWholeColumnsDescription.Click += this.onLabelDescription_Click;
            this.labelAllCellsDescription.Click += this.onLabelDescription_Click;
            // 
            // panelSelectRandomly: Rows, Columns and Cells, each a Percentage and a Number with
            // their spinners, stacked from the top, and the Select button under them
            // 
            this.panelSelectRandomly.Name = "panelSelectRandomly";
            this.panelSelectRandomly.Location = new Point(0, 0);
            this.panelSelectRandomly.Size = new Size(350, 560);
            this.panelSelectRandomly.Controls.Add(this.panelSelectRandomlyButtons);
            this.panelSelectRandomly.Controls.Add(this.expandablePanelCells);
            this.panelSelectRandomly.Controls.Add(this.expandablePanelColumns);
            this.panelSelectRandomly.Controls.Add(this.expandablePanelRows);
            this.initSelectPanel(this.expandablePanelRows, "expandablePanelRows", this.panelRows, "panelRows",
                this.radioPercentageRows, "radioPercentageRows", this.spinnerPercentRows, "spinnerPercentRows",
                this.radioNumberRows, "radioNumberRows", this.spinnerNumberRows, "spinnerNumberRows", 1048576);
            this.initSelectPanel(this.expandablePanelColumns, "expandablePanelColumns", this.panelColumns, "panelColumns",
                this.radioPercentageColumns, "radioPercentageColumns", this.spinnerPercentColumns, "spinnerPercentColumns",
                this.radioNumberColumns, "radioNumberColumns", this.spinnerNumberColumns, "spinnerNumberColumns", 16384);
            this.initSelectPanel(this.expandablePanelCells, "expandablePanelCells", this.panelCells, "panelCells",
                this.radioPercentageCells, "radioPercentageCells", this.spinnerPercentCells, "spinnerPercentCells",
                this.radioNumberCells, "radioNumberCells", this.spinnerNumberCells, "spinnerNumberCells", 100000000);
            this.spinnerPercentRows.ValueChanging += this.onSpinnerPercentRows_ValueChanging;
            this.spinnerNumberRows.ValueChanging += this.onSpinnerNumberRows_ValueChanging;
            this.panelSelectRandomlyButtons.Name = "panelSelectRandomlyButtons";
            this.panelSelectRandomlyButtons.Dock = DockStyle.Top;
            this.panelSelectRandomlyButtons.Height = 40;
            this.panelSelectRandomlyButtons.Controls.Add(this.buttonSelect);
            this.buttonSelect.Name = "buttonSelect";
            this.buttonSelect.Size = new Size(90, 26);
            this.buttonSelect.Tag = ProcessAction.SelectRandomly;
            this.buttonSelect.Click += this.onButtonMix_Click;
            // 
            // TaskPaneRandomSorter
            // 
            this.Name = "TaskPaneRandomSorter";
            this.ClientSize = new Size(350, 637);
            this.Controls.Add(this.mainTemplate);
            this.ADXAfterCellEdit += this.on_ADXAfterCellEdit;
            this.ADXBeforeCellEdit += this.on_ADXBeforeCellEdit;
            this.ADXAfterTaskPaneShow += this.on_ADXAfterTaskPaneShow;
            this.VisibleChanged += this.on_VisibleChanged;
            this.ADXCloseButtonClick += this.on_ADXCloseButtonClick;
            this.Activated += this.on_Activated;
            this.ADXSplitterMove += this.on_ADXSplitterMove;
            this.ADXKeyFilter += this.on_ADXKeyFilter;
            this.ADXPostMessageReceived += this.onADXPostMessage;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// One expandable panel of the Select panel: a Percentage and a Number radio, each with its
        /// spinner, in the content panel under the header.
        /// </summary>
        private void initSelectPanel(ExpandablePanel expandablePanel, string expandablePanelName, Panel content, string contentName,
            RadioButton radioPercentage, string radioPercentageName, Spinner spinnerPercent, string spinnerPercentName,
            RadioButton radioNumber, string radioNumberName, Spinner spinnerNumber, string spinnerNumberName, int numberMaximum)
        {
            expandablePanel.Name = expandablePanelName;
            expandablePanel.Dock = DockStyle.Top;
            expandablePanel.Height = expandablePanel.HeaderHeight + 64;
            expandablePanel.Controls.Add(content);
            expandablePanel.ExpandedChanged += this.onExpandablePanel_ExpandedChanged;
            content.Name = contentName;
            content.SetBounds(0, expandablePanel.HeaderHeight, 350, 64);
            content.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            content.Controls.AddRange(new Control[] { radioPercentage, spinnerPercent, radioNumber, spinnerNumber });
            radioPercentage.Name = radioPercentageName;
            radioPercentage.SetBounds(10, 6, 150, 22);
            radioPercentage.CheckedChanged += this.onRadio_CheckedChanged;
            spinnerPercent.Name = spinnerPercentName;
            spinnerPercent.SetBounds(250, 6, 80, 22);
            spinnerPercent.Maximum = 100;
            spinnerPercent.Value = 10;
            radioNumber.Name = radioNumberName;
            radioNumber.SetBounds(10, 34, 150, 22);
            radioNumber.Checked = true;
            radioNumber.CheckedChanged += this.onRadio_CheckedChanged;
            spinnerNumber.Name = spinnerNumberName;
            spinnerNumber.SetBounds(250, 34, 80, 22);
            spinnerNumber.Minimum = 1;
            spinnerNumber.Maximum = numberMaximum;
            spinnerNumber.Value = 5;
        }
        #endregion
    }
}
