/*
 * Keeps one shared enabled flag and pushes it to a list of registered IModule items as Excel
 * windows, sheets and workbooks change. InitializeManager creates the single instance, which
 * subscribes to the add-in module's lifecycle events and to the Excel application events supplied
 * by the main module; Add and Remove maintain the item list. Most handlers return early unless
 * Excel is under user control, then decide whether the active sheet is a worksheet or whether
 * workbooks remain, and call EnableButtons, which stores the result in the static Enable flag
 * before notifying each item. On add-in finalize the flag is reset to true and FinalizeManager
 * clears the items, unsubscribes and drops the instance, so a later InitializeManager call can
 * create a new one.
 */
using System;
using System.Collections.Generic;
using AddinExpress.MSO;
using AddinExpress.AddIns.XL;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace AddinExpress.AddIns.Common {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EnableButtonsManager : IDisposable {
        ADXAddinModule module;
        ADXExcelAppEvents events;
        List<IModule> items = new List<IModule>();
        /// <summary>
        /// Last state passed to EnableButtons, readable without an instance; it starts true, and
        /// because it is static it keeps its value after FinalizeManager, which does not touch it.
        /// </summary>
        static bool _enable = true;
        public static bool Enable { get { return _enable; } }
        /// <summary>
        /// Single instance; assigned inside the constructor and again by InitializeManager with the
        /// same object.
        /// </summary>
        static EnableButtonsManager _instance = null;

        /// <summary>
        /// Later calls are ignored while an instance exists, so the first main module passed is the
        /// one whose events are followed.
        /// </summary>
        public static void InitializeManager(IMainModule mainModule) {
            if (_instance == null){
                _instance = new EnableButtonsManager(mainModule);
            }
        }

        /// <summary>
        /// Removing first keeps an item from appearing twice, and re-adding moves an existing item
        /// to the end of the notification order. Calls made before InitializeManager, or after
        /// FinalizeManager, are dropped.
        /// </summary>
        public static void Add(IModule item) {
            if (_instance != null){
                _instance.items.Remove(item);
                _instance.items.Add(item);
            }
        }

        public static void Remove(IModule item) {
            if (_instance != null){
                _instance.items.Remove(item);
            }
        }

        /// <summary>
        /// Items are cleared before Dispose, which only unsubscribes, and the instance is then
        /// nulled so Add and Remove become no-ops.
        /// </summary>
        public static void FinalizeManager() {
            if (_instance != null){
                _instance.items.Clear();
                _instance.Dispose();
                _instance = null;
            }
        }

        /// <summary>
        /// If mainModule is null, or GetEvents or Instance returns null, the matching group of
        /// subscriptions is skipped and the instance reacts to fewer or no events.
        /// </summary>
        private EnableButtonsManager(IMainModule mainModule) {
            _instance = this;
            
            if (mainModule != null){
                events = mainModule.GetEvents();
                module = mainModule.Instance;
            }

            if (module != null){
                module.AddinInitialize += new ADXEvents_EventHandler(module_AddinInitialize);
                module.AddinFinalize += new ADXEvents_EventHandler(module_AddinFinalize);
                module.AddinStartupComplete += new ADXEvents_EventHandler(module_AddinStartupComplete);
            }

            if (events != null){
                events.WindowActivate += new ADXHostWindow_EventHandler(ExcelEvents_WindowActivate);
                events.WindowDeactivate += new ADXHostWindow_EventHandler(ExcelEvents_WindowDeactivate);
                events.SheetActivate += new ADXHostActiveObject_EventHandler(ExcelEvents_SheetActivate);
                events.SheetDeactivate += new ADXHostActiveObject_EventHandler(ExcelEvents_SheetDeactivate);
                // NewWorkbook and WorkbookOpen share one handler, which enables the buttons for
                // either event.
                events.NewWorkbook += new ADXHostActiveObject_EventHandler(ExcelEvents_WorkbookOpen);
                events.WorkbookOpen += new ADXHostActiveObject_EventHandler(ExcelEvents_WorkbookOpen);
                events.WorkbookActivate += new ADXHostActiveObject_EventHandler(ExcelEvents_WorkbookActivate);
                events.WindowResize += new ADXHostWindow_EventHandler(ExcelEvents_WindowResize);
            }
        }

        /// <summary>
        /// Enables the buttons only if the resized window's active sheet passes IsWorksheet; a null
        /// active sheet leaves the state unchanged. The sheet reference is released in finally, and
        /// any exception is swallowed without tracing.
        /// </summary>
        void ExcelEvents_WindowResize(object sender, object hostObj, object window) {
            try {
                if (window == null || hostObj == null || adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                object activeWorksheet = null;
                try {
                    activeWorksheet = (window as Window).ActiveSheet;
                    if (activeWorksheet != null) {
                            bool isWorksheet = adxWorksheetUtils.IsWorksheet(activeWorksheet);
                            EnableButtons(isWorksheet);
                    }
                }
                finally {
                    if (activeWorksheet != null) {
                        adxUtils.ReleaseComObject(activeWorksheet);
                        activeWorksheet = null;
                    }
                }
            }
            catch (Exception) {
            }
        }
        /// <summary>
        /// Any workbook activation enables the buttons without checking the type of the active
        /// sheet; a following sheet or window event can still disable them.
        /// </summary>
        void ExcelEvents_WorkbookActivate(object sender, object hostObj) {
            try {
                if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;
                EnableButtons( true );
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Removing freshly created delegates works because delegate removal matches by target
        /// object and method. Clearing the items and nulling the instance are left to
        /// FinalizeManager.
        /// </summary>
        public void Dispose() {
            if (module != null) {
                module.AddinInitialize -= new ADXEvents_EventHandler(module_AddinInitialize);
                module.AddinFinalize -= new ADXEvents_EventHandler(module_AddinFinalize);
                module.AddinStartupComplete -= new ADXEvents_EventHandler(module_AddinStartupComplete);
            }

            if (events != null) {
                events.WindowActivate -= new ADXHostWindow_EventHandler(ExcelEvents_WindowActivate);
                events.WindowDeactivate -= new ADXHostWindow_EventHandler(ExcelEvents_WindowDeactivate);
                events.SheetActivate -= new ADXHostActiveObject_EventHandler(ExcelEvents_SheetActivate);
                events.SheetDeactivate -= new ADXHostActiveObject_EventHandler(ExcelEvents_SheetDeactivate);
                events.NewWorkbook -= new ADXHostActiveObject_EventHandler(ExcelEvents_WorkbookOpen);
                events.WorkbookOpen -= new ADXHostActiveObject_EventHandler(ExcelEvents_WorkbookOpen);
                events.WorkbookActivate -= new ADXHostActiveObject_EventHandler(ExcelEvents_WorkbookActivate);
                events.WindowResize -= new ADXHostWindow_EventHandler(ExcelEvents_WindowResize);
            }
        }

        /// <summary>
        /// The flag is stored before the items are notified, so an item that reads Enable during
        /// its callback sees the new value. An item that throws is traced and the remaining items
        /// are still notified.
        /// </summary>
        void EnableButtons(bool enable) {
            _enable = enable;
            foreach (IModule item in items) {
                try {
                    item.EnableButtons(enable);
                }
                catch (Exception e) {
                    Trace.WriteLine("@@@ EnableButtons.Error: " + e.Message);
                }
            }
        }

        void module_AddinInitialize(object sender, EventArgs e) {

        }

        /// <summary>
        /// Sets the initial state once startup completes: Excel with no workbook open disables the
        /// buttons, one or more enables them. The Workbooks reference is released in finally even
        /// if reading Count throws.
        /// </summary>
        void module_AddinStartupComplete(object sender, EventArgs e) {
            if (adxExcelUtils.Application == null)
                return;

            if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                return;

            Workbooks workbooks = null;
            try
            {
                workbooks = adxExcelUtils.Application.excelApp.Workbooks;
                EnableButtons(workbooks.Count >= 1);
            }
            finally
            {
                if (workbooks != null)
                {
                    Marshal.ReleaseComObject(workbooks);
                    workbooks = null;
                }
            }
        }

        /// <summary>
        /// Not gated on UserControl: items are always told to enable before being cleared, so they
        /// are left enabled when the add-in unloads.
        /// </summary>
        void module_AddinFinalize(object sender, EventArgs e) {
            EnableButtons(true);
            FinalizeManager();
        }

        /// <summary>
        /// Unlike the resize handler, this passes the active sheet to IsWorksheet even when it is
        /// null, and failures are traced rather than silently dropped.
        /// </summary>
        void ExcelEvents_WindowActivate(object sender, object hostObj, object window) {
            try {
                if (window == null || hostObj == null || adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                object activeWorksheet = null;
                try {
                    activeWorksheet = (window as Window).ActiveSheet;
                    bool isWorksheet = adxWorksheetUtils.IsWorksheet(activeWorksheet);
                    EnableButtons(isWorksheet);
                }
                finally {
                    if (activeWorksheet != null){
                        adxUtils.ReleaseComObject(activeWorksheet);
                        activeWorksheet = null;
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Deactivating a window while at most one workbook is open disables the buttons; for
        /// example Count 1 as the last workbook's window goes away gives false. With two or more
        /// workbooks the state is left for the next activation event to set.
        /// </summary>
        void ExcelEvents_WindowDeactivate(object sender, object hostObj, object window) {
            try {
                if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                Workbooks workbooks = adxExcelUtils.Application.excelApp.Workbooks;
                if (workbooks != null){
                    try {
                        if (workbooks.Count <= 1)
                            EnableButtons(false);
                    }
                    finally {
                        Marshal.ReleaseComObject(workbooks);
                    }
                }
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// hostObj is the newly activated sheet; buttons are enabled only when IsWorksheet accepts
        /// it.
        /// </summary>
        void ExcelEvents_SheetActivate(object sender, object hostObj) {
            try {
                if (hostObj == null || adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                bool isWorksheet = adxWorksheetUtils.IsWorksheet(hostObj);
                EnableButtons(isWorksheet);
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// After a sheet deactivates, re-checks Excel's current active sheet rather than the
        /// deactivated one; when there is no active sheet the buttons are enabled.
        /// </summary>
        void ExcelEvents_SheetDeactivate(object sender, object hostObj) {
            try
            {
                if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                    return;

                object activeSheet = adxExcelUtils.Application.excelApp.ActiveSheet;
                if (activeSheet != null){
                    try{
                        bool isWorksheet = adxWorksheetUtils.IsWorksheet(activeSheet);
                        EnableButtons(isWorksheet);
                    }
                    finally{
                        adxUtils.ReleaseComObject(activeSheet);
                    }
                }
                else
                    EnableButtons(true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        void ExcelEvents_NewWorkbook(object sender, object hostObj)
        {
            if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                return;
            EnableButtons(true);
        }

        /// <summary>
        /// Not wrapped in try, so an exception from reading the application state reaches the event
        /// source instead of being traced.
        /// </summary>
        void ExcelEvents_WorkbookOpen(object sender, object hostObj)
        {
            if (adxExcelUtils.Application == null || adxExcelUtils.Application.excelApp == null || !adxExcelUtils.Application.excelApp.UserControl)
                return;
            EnableButtons(true);
        }
    }
}
