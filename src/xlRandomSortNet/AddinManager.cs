/*
 * Connects two Excel ribbon buttons, one to shuffle and one to select randomly, to a single task
 * pane. The constructor is called by the main module and hooks its initialize, startup-complete
 * and finalize events, which set up and tear down the Excel helpers and the task-pane manager. The
 * ribbon is built on request, either by GetRibbonTab through GetRibbonGroup or by GetRibbonBox,
 * whichever first sees a matching Id; the ribbonCreated flag keeps the buttons from being built
 * twice. A click records the chosen action and caption, passes a chain of launch checks in
 * doClick, and then startForm shows the pane, selects the matching tab in it and counts the
 * launch.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AddinExpress.MSO;
using AddinExpress.XL;
using AddinExpress.AddIns.XL;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Common.Marketing;
using AddinExpress.AddIns.Templates.Localization;
using AddinExpress.AddIns.Windows;
using AddIns.Templates.Statistic;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.xlRandomSortNet
{
    /// <summary>
    /// Registered with EnableButtonsManager in the constructor, so enable and disable requests
    /// reach the ribbon buttons through IModule.EnableButtons.
    /// </summary>
    internal class AddinManager : IModule
    {
        /// <summary>
        /// Win32 HWND_TOPMOST, passed to SetWindowPos in timerProc to place the dialog above all
        /// non-topmost windows.
        /// </summary>
        private const int HWND_TOPMOST = -1;
        /// <summary>
        /// Win32 flag that stops SetWindowPos from activating the window it moves.
        /// </summary>
        private const int SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Filled on the first click that gets past the early checks in doClick; activateTaskPane
        /// reads Workbooks from it.
        /// </summary>
        private Excel._Application xlApp;
        private ADXAddinModule module;
        private ADXExcelAppEvents events;
        private adxRegistry _reg;
        /// <summary>
        /// The most recently constructed manager, assigned in the constructor; Getinstance returns
        /// it so handlers can read taskPaneCaption for message titles.
        /// </summary>
        private static AddinManager instance;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonShuffle;
        private AddinExpress.MSO.ADXRibbonButton ribbonButtonSelectRandomly;
        private AddinExpress.MSO.ADXRibbonGroup ribbonGroup;
        /// <summary>
        /// Set by whichever ribbon builder adds the buttons first, so a later call to the other
        /// builder does not add a second pair.
        /// </summary>
        private bool ribbonCreated;
        internal bool enableTaskPane;
        /// <summary>
        /// Action of the last clicked button, set before doClick runs; startForm reads it to choose
        /// the pane tab and the statistics entry.
        /// </summary>
        internal ProcessAction ribbonAction;
        private static Logger logger;
        /// <summary>
        /// Polls for a dialog only while the thread-info check in activateTaskPane runs, and is
        /// disposed right after that check returns.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Title for warnings and launch messages; getProcessActionForControl resets it on every
        /// click to the shuffle, select or generic text.
        /// </summary>
        internal string taskPaneCaption = Localization.ui.TaskPaneCaptionRandomSorter;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        internal adxRegistry Reg
        {
            get
            {
                if (_reg == null)
                {
                    _reg = new adxRegistry();
                }
                return _reg;
            }
        }

        /// <summary>
        /// Always false, so every branch guarded by !IsCollection runs and the Logger is created
        /// with false.
        /// </summary>
        internal static bool IsCollection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Created on first access from the product name and this assembly's version string.
        /// </summary>
        public static Logger Logger
        {
            get
            {
                if (logger == null)
                {
                    logger = new Logger(Localization.strings.ProductName, Assembly.GetExecutingAssembly().GetName().Version.ToString(), IsCollection, true);
                }
                return logger;
            }
        }

        internal static AddinManager Getinstance()
        {
            return instance;
        }

        /// <summary>
        /// The same options key the constructor uses to build DisplayModeParameters.Instance.
        /// </summary>
        public static string OptionsKey
        {
            get
            {
                return adxRegSettings.GetOptionsRegistryKey(Localization.strings.ProductName, string.Empty);
            }
        }

        internal ADXAddinModule Module
        {
            get
            {
                return module;
            }
        }

        /// <summary>
        /// Each access asks XlTaskPanesManager for the TaskPaneRandomSorter item and passes a
        /// callback that docks it on the right, lets it be dragged to left or right only, shows a
        /// close button and does not allow a hidden state.
        /// </summary>
        internal ADXExcelTaskPanesCollectionItem TaskPaneItem
        {
            get
            {
                return XlTaskPanesManager.GetItem(typeof(TaskPaneRandomSorter), new Action<ADXExcelTaskPanesCollectionItem>(item =>
                {
                    item.AllowedDropPositions = ADXExcelAllowedDropPositions.Left | ADXExcelAllowedDropPositions.Right;
                    item.IsDragDropAllowed = true;
                    item.IsHiddenStateAllowed = false;
                    item.Position = ADXExcelTaskPanePosition.Right;
                    item.RegionBorder = ADXRegionBorderStyle.None;
                    item.RestoreFromMinimizedState = true;
                    item.CloseButton = true;
                    item.SplitterSize = 6;
                }));
            }
        }

        /// <summary>
        /// DisplayModeParameters.Instance is filled here because doClick and the module's first
        /// workbook activation both pass it to AdxThreadInfoCheck.
        /// </summary>
        internal AddinManager(IMainModule mainModule)
        {
            DisplayModeParameters.Instance = new DisplayModeParameters(adxRegSettings.GetOptionsRegistryKey(Localization.strings.ProductName, string.Empty));
            EnableButtonsManager.InitializeManager(mainModule);
            EnableButtonsManager.Add(this);
            instance = this;
            events = mainModule.GetEvents();
            module = mainModule.Instance;
            module.AddinInitialize += new ADXEvents_EventHandler(onModule_AddinInitialize);
            module.AddinStartupComplete += new ADXEvents_EventHandler(onModule_AddinStartupComplete);
            module.AddinFinalize += new ADXEvents_EventHandler(onModule_AddinFinalize);
        }

        private void onModule_AddinInitialize(object sender, EventArgs e)
        {
            if (!IsCollection)
            {
                // Binds the Excel helpers to the host, so the culture and version read below and
                // later come from this Excel instance.
                adxExcelUtils.Initialize(module.HostApplication as Excel._Application);
                Thread.CurrentThread.CurrentCulture = adxExcelUtils.Application.excelCulture;
            }
        }

        /// <summary>
        /// The warning appears only when Excel is under user control and the helpers report an
        /// unknown Excel version.
        /// </summary>
        private void onModule_AddinStartupComplete(object sender, EventArgs e)
        {
            Excel._Application app = module.HostApplication as Excel._Application;
            if (!IsCollection)
            {
                // The task-pane manager is set up here and disposed in onModule_AddinFinalize.
                XlTaskPanesManager.Initialize();
            }
            if (app != null && app.UserControl && !IsCollection && adxExcelUtils.Application.appVersion == ExcelVersion.Unknown)
            {
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Messages.ShowWarning(AddinImages.select_randomly_all_16_64, string.Format(messages.NotSupportVersionFormat, Localization.strings.ProductName, version), Getinstance().taskPaneCaption);
            }
        }

        private void onModule_AddinFinalize(object sender, EventArgs e)
        {
            if (!IsCollection)
            {
                XlTaskPanesManager.Dispose();
            }
        }

        /// <summary>
        /// Shared by both buttons: the sender is mapped to an action and a caption first, because
        /// doClick and startForm read both fields.
        /// </summary>
        private void onRibbonButton_Click(object sender, IRibbonControl control, bool pressed)
        {
            ribbonAction = getProcessActionForControl(sender);
            doClick();
        }

        void IModule.EnableButtons(bool enable)
        {
            enableButtons(enable);
        }

        /// <summary>
        /// Either button may still be null if neither ribbon builder has run yet.
        /// </summary>
        private void enableButtons(bool enabled)
        {
            if (ribbonButtonShuffle != null)
            {
                ribbonButtonShuffle.Enabled = enabled;
            }
            if (ribbonButtonSelectRandomly != null)
            {
                ribbonButtonSelectRandomly.Enabled = enabled;
            }
        }

        /// <summary>
        /// Each check returns early on failure without opening the pane: no cell in edit mode, the
        /// run-mode thread-info check, user control of Excel, a known Excel version, and finally an
        /// active workbook and worksheet that are not in protected view and not protected.
        /// </summary>
        private void doClick()
        {
            if (LaunchConditions.Check(AddinImages.select_randomly_all_16_64, Localization.strings.ProductNameShort, new LaunchConditions.lcKind[] { LaunchConditions.lcKind.CellEditMode }) == LaunchConditions.CheckResult.Fail)
            {
                return;
            }
            new AdxThreadInfoCheck(true).Execute(Consts.GetThreadInfoProperties(), AdxThreadInfoCheck.DialogueMode.OnRun, DisplayModeParameters.Instance);
            if (!LaunchConditions.IsUserControlWhenRibbonClick(Getinstance().taskPaneCaption))
            {
                return;
            }
            // Fetched once and kept for later clicks.
            if (xlApp == null)
            {
                xlApp = module.HostApplication as Excel._Application;
            }
            // The same unsupported-version warning as at startup, but here it also stops the
            // launch.
            if (adxExcelUtils.Application.appVersion == ExcelVersion.Unknown)
            {
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Messages.ShowWarning(AddinImages.select_randomly_all_16_64, string.Format(messages.NotSupportVersionFormat, Localization.strings.ProductName, version), Localization.strings.ProductNameShort);
                return;
            }
            if (LaunchConditions.Check(AddinImages.select_randomly_all_16_64, Getinstance().taskPaneCaption, new LaunchConditions.lcKind[]
                {
                    LaunchConditions.lcKind.ProtectedView,
                    LaunchConditions.lcKind.ActiveWorkbook,
                    LaunchConditions.lcKind.ActiveWorksheet,
                    LaunchConditions.lcKind.SheetProtected
                }) == LaunchConditions.CheckResult.Fail)
            {
                return;
            }
            startForm();
        }

        /// <summary>
        /// Resets the caption to the generic text and then compares the sender by reference; for
        /// example, a click on ribbonButtonSelectRandomly gives SelectRandomly and the select
        /// caption, and any other sender gives None with the generic caption.
        /// </summary>
        private ProcessAction getProcessActionForControl(object buttonControl)
        {
            ProcessAction action = ProcessAction.None;
            taskPaneCaption = Localization.ui.TaskPaneCaptionRandomSorter;
            ADXRibbonButton button = buttonControl as ADXRibbonButton;
            if (button != null)
            {
                if (button == ribbonButtonShuffle)
                {
                    taskPaneCaption = Localization.ui.TaskPaneCaptionShuffle;
                    action = ProcessAction.Shuffle;
                }
                else if (button == ribbonButtonSelectRandomly)
                {
                    action = ProcessAction.SelectRandomly;
                    taskPaneCaption = Localization.ui.TaskPaneCaptionSelectRandomly;
                }
            }
            return action;
        }

        /// <summary>
        /// activateTaskPane runs first, because its result decides whether the pane takes focus
        /// when it is shown.
        /// </summary>
        private void startForm()
        {
            bool activate = activateTaskPane(true);
            enableTaskPane = true;
            XlTaskPanesManager.ShowTaskPane(TaskPaneItem, activate);
            // The pane instance is read after ShowTaskPane, so that it exists when the tab is
            // selected.
            TaskPaneRandomSorter taskPane = TaskPaneItem.TaskPaneInstance as TaskPaneRandomSorter;
            if (taskPane != null)
            {
                taskPane.AddIn_TabSelect(ribbonAction);
            }
            // With None, the initial Shuffle value is the one counted.
            Addin addin = Addin.RandomSorterShuffle;
            switch (ribbonAction)
            {
                case ProcessAction.None:
                    break;
                case ProcessAction.Shuffle:
                    addin = Addin.RandomSorterShuffle;
                    break;
                case ProcessAction.SelectRandomly:
                    addin = Addin.RandomSorterSelectRandomly;
                    break;
                default:
                    // Reached only by ProcessAction values outside the three listed.
                    throw new ArgumentOutOfRangeException();
            }
            Statistic.Increase(addin, IncreaseType.Launch);
        }

        /// <summary>
        /// This runs on a timer thread. FindWindow returns the first top-level window of class
        /// "#32770", and only one whose parent is Excel's main window is changed. That window is
        /// made topmost at its current position and size without being activated, and is then brought
        /// to the foreground, which gives it the focus: SetFocus fails for a window of another thread.
        /// </summary>
        private void timerProc(object state)
        {
            IntPtr dialog = NativeMethods.FindWindow("#32770", null);
            IntPtr parent = NativeMethods.GetParent(dialog);
            if (adxExcelUtils.Application.MainWindowHandle == parent)
            {
                NativeMethods.RECT rect;
                NativeMethods.GetWindowRect(dialog, out rect);
                // Width and height come from the rectangle's edges; for example, Left 100 and
                // Right 500 give a width of 400, so the dialog keeps its size and place.
                NativeMethods.SetWindowPos(dialog, HWND_TOPMOST, rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top, SWP_NOACTIVATE);
                NativeMethods.SetForegroundWindow(dialog);
            }
        }

        /// <summary>
        /// Returns false when activate is false or no workbook is open. Otherwise it runs the
        /// thread-info check while a timer keeps any dialog owned by Excel topmost and focused, and
        /// it returns the check's result.
        /// </summary>
        private bool activateTaskPane(bool activate)
        {
            Excel.Workbooks workbooks = null;
            try
            {
                workbooks = xlApp.Workbooks;
                if (activate && workbooks.Count > 0)
                {
                    AdxThreadInfoCheck check = new AdxThreadInfoCheck(IsCollection);
                    // First tick fires at once, then once every 1000 ms, on a thread-pool thread.
                    timer = new Timer(new TimerCallback(timerProc), null, 0, 1000);
                    bool result = check.Execute(Consts.GetThreadInfoProperties(), Statistic.GetInstance());
                    timer.Dispose();
                    return result;
                }
                return false;
            }
            finally
            {
                // Releases the Workbooks COM reference on every path, including early returns and
                // exceptions.
                if (workbooks != null)
                {
                    Marshal.ReleaseComObject(workbooks);
                }
                workbooks = null;
            }
        }

        public static void ShowMarketingNoticeIfNeeded()
        {
            // Passes the same thread-info properties the launch checks use.
            MarketingUtils.ShowMarketingNoticeIfNeeded(Consts.GetThreadInfoProperties());
        }

        /// <summary>
        /// Creates a shared group with the Id that GetRibbonGroup looks for, then fills it with
        /// buttons at once.
        /// </summary>
        public void GetRibbonTab(ADXRibbonTab tab)
        {
            ribbonGroup = new ADXRibbonGroup(tab.Container);
            tab.Controls.Add(ribbonGroup);
            ribbonGroup.Shared = true;
            ribbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            ribbonGroup.Ribbons = ADXRibbons.msrExcelWorkbook;
            ribbonGroup.Caption = Localization.ui.RibbonGroup;
            ribbonGroup.Id = "TabIxnenex_GroupRandomize";
            // Uses the shorter tab caption when DPIUtils reports short tab names for the module's
            // window.
            if (DPIUtils.IsShortRibbonTabNames(module.NativeWindowHandle))
            {
                tab.Caption = Localization.ui.RibbonTab144;
            }
            ribbonGroup.Glyph = AddinImages.randomize_group;
            GetRibbonGroup(ribbonGroup);
        }

        /// <summary>
        /// Acts only for the group with this Id and only while no buttons exist, so repeated ribbon
        /// builds keep the first pair.
        /// </summary>
        public void GetRibbonGroup(ADXRibbonGroup group)
        {
            if (!ribbonCreated && group != null && group.Id == "TabIxnenex_GroupRandomize")
            {
                ribbonButtonShuffle = new ADXRibbonButton(module.GetContainer());
                group.Controls.Add(ribbonButtonShuffle);
                ribbonButtonShuffle.Caption = Localization.ui.RibbonButtonShuffle;
                ribbonButtonShuffle.Id = "TabIxnenex_GroupRandomize_ButtonShuffle";
                ribbonButtonShuffle.Size = ADXRibbonXControlSize.Large;
                ribbonButtonShuffle.ScreenTip = Localization.ui.RibbonButtonShuffleScreenTip;
                ribbonButtonShuffle.SuperTip = Localization.ui.RibbonButtonShuffleSuperTip;
                ribbonButtonShuffle.ImageTransparentColor = System.Drawing.Color.Transparent;
                ribbonButtonShuffle.Ribbons = ADXRibbons.msrExcelWorkbook;
                ribbonButtonShuffle.OnClick += new ADXRibbonOnAction_EventHandler(onRibbonButton_Click);
                ribbonButtonShuffle.Glyph = AddinImages.shuffle_all_16_64;

                // Built the same way as the shuffle button; both buttons call
                // onRibbonButton_Click, which tells them apart by reference.
                ribbonButtonSelectRandomly = new ADXRibbonButton(module.GetContainer());
                group.Controls.Add(ribbonButtonSelectRandomly);
                ribbonButtonSelectRandomly.Caption = Localization.ui.RibbonButtonSelect;
                ribbonButtonSelectRandomly.Id = "TabIxnenex_GroupRandomize_ButtonSelectRandomly";
                ribbonButtonSelectRandomly.Size = ADXRibbonXControlSize.Large;
                ribbonButtonSelectRandomly.ScreenTip = Localization.ui.RibbonButtonSelectScreenTip;
                ribbonButtonSelectRandomly.SuperTip = Localization.ui.RibbonButtonSelectSuperTip;
                ribbonButtonSelectRandomly.ImageTransparentColor = System.Drawing.Color.Transparent;
                ribbonButtonSelectRandomly.Ribbons = ADXRibbons.msrExcelWorkbook;
                ribbonButtonSelectRandomly.OnClick += new ADXRibbonOnAction_EventHandler(onRibbonButton_Click);
                ribbonButtonSelectRandomly.Glyph = AddinImages.select_randomly_all_16_64;

                ribbonCreated = true;
            }
        }

        /// <summary>
        /// Alternate placement: scans the box's controls for a gallery with the given Id and puts
        /// both buttons there with one shared screen tip. It then sets ribbonCreated, so
        /// GetRibbonGroup adds nothing afterwards.
        /// </summary>
        public void GetRibbonBox(ADXRibbonBox box)
        {
            if (!ribbonCreated && box != null && box.Id == "TabIxnenexTools_GroupUtilities_Box1")
            {
                for (int i = 0; i < box.Controls.Count; i++)
                {
                    ADXRibbonGallery gallery = box.Controls[i] as ADXRibbonGallery;
                    if (gallery != null && gallery.Id == "TabIxnenexTools_GroupUtilities_MenuRandomize")
                    {
                        ribbonButtonShuffle = new ADXRibbonButton(module.GetContainer());
                        gallery.Controls.Add(ribbonButtonShuffle);
                        ribbonButtonShuffle.Caption = Localization.ui.RibbonButtonShuffle;
                        ribbonButtonShuffle.Id = "TabIxnenexTools_GroupUtilities_MenuRandomize_ButtonShuffle";
                        ribbonButtonShuffle.ScreenTip = Localization.ui.ribbonButtonScreenTip;
                        ribbonButtonShuffle.SuperTip = Localization.ui.RibbonButtonShuffleSuperTip;
                        ribbonButtonShuffle.ImageTransparentColor = System.Drawing.Color.Transparent;
                        ribbonButtonShuffle.Ribbons = ADXRibbons.msrExcelWorkbook;
                        ribbonButtonShuffle.OnClick += new ADXRibbonOnAction_EventHandler(onRibbonButton_Click);
                        ribbonButtonShuffle.Glyph = AddinImages.shuffle_cells_all_16_64;

                        ribbonButtonSelectRandomly = new ADXRibbonButton(module.GetContainer());
                        gallery.Controls.Add(ribbonButtonSelectRandomly);
                        ribbonButtonSelectRandomly.Caption = Localization.ui.RibbonButtonSelect;
                        ribbonButtonSelectRandomly.Id = "TabIxnenexTools_GroupUtilities_MenuRandomize_ButtonSelectRandomly";
                        ribbonButtonSelectRandomly.ScreenTip = Localization.ui.ribbonButtonScreenTip;
                        ribbonButtonSelectRandomly.SuperTip = Localization.ui.RibbonButtonSelectSuperTip;
                        ribbonButtonSelectRandomly.ImageTransparentColor = System.Drawing.Color.Transparent;
                        ribbonButtonSelectRandomly.Ribbons = ADXRibbons.msrExcelWorkbook;
                        ribbonButtonSelectRandomly.OnClick += new ADXRibbonOnAction_EventHandler(onRibbonButton_Click);
                        ribbonButtonSelectRandomly.Glyph = AddinImages.select_randomly_all_16_64;

                        ribbonCreated = true;
                    }
                }
            }
        }

        public void Undo(string operationId)
        {
        }
    }
}
