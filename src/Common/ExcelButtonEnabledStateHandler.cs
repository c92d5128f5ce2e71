/*
 * Enables or disables a fixed set of command bar and ribbon controls together as Excel sheet and
 * window events arrive, and raises EnabledChanged with each new state. The constructor stores the
 * two control sequences and subscribes five Excel application event handlers. Each handler derives
 * one boolean, true only when the active sheet passes IsWorksheet and, for window events, the
 * window is not minimized, or false when a window deactivates with no active workbook or at most
 * one open, and passes it to EnableButtons.
 */
using System;
using System.Collections.Generic;
using AddinExpress.AddIns.XL;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.Common {
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ExcelButtonEnabledStateHandler {
        [System.Runtime.InteropServices.ComVisible(false)]
        public delegate void EnabledChangedEventHandler(object sender, bool enabled);

        /// <summary>
        /// Either sequence may be null; null sequences and null entries are skipped. Both are
        /// enumerated on every change, so a lazy sequence is re-evaluated each time.
        /// </summary>
        IEnumerable<ADXCommandBarControl> commandbarControls;
        IEnumerable<IADXRibbonComponent> ribbonControls;
        public event EnabledChangedEventHandler EnabledChanged;

        public ExcelButtonEnabledStateHandler(ADXExcelAppEvents excelAppEvents, IEnumerable<ADXCommandBarControl> commandbarControls, IEnumerable<IADXRibbonComponent> ribbonControls) {
            this.commandbarControls = commandbarControls;
            this.ribbonControls = ribbonControls;
            ConnectEvents(excelAppEvents);
        }

        /// <summary>
        /// Controls no buttons itself; state changes reach only EnabledChanged subscribers.
        /// </summary>
        public ExcelButtonEnabledStateHandler(ADXExcelAppEvents excelAppEvents) :
            this(excelAppEvents, null, null) {
        }

        void ConnectEvents(ADXExcelAppEvents excelAppEvents) {
            excelAppEvents.SheetActivate += new ADXHostActiveObject_EventHandler(
                adxExcelEvents_SheetActivate);
            excelAppEvents.SheetDeactivate += new ADXHostActiveObject_EventHandler(
                adxExcelEvents_SheetDeactivate);
            excelAppEvents.WindowActivate += new ADXHostWindow_EventHandler(
                adxExcelEvents_WindowActivate);
            excelAppEvents.WindowDeactivate += new ADXHostWindow_EventHandler(
                adxExcelEvents_WindowDeactivate);
            excelAppEvents.WindowResize += new ADXHostWindow_EventHandler(
                adxExcelEvents_WindowResize);
        }

        /// <summary>
        /// Command bar controls are set before ribbon controls, and subscribers are notified last,
        /// once every control has the new state. The event is raised even when the state did not
        /// change.
        /// </summary>
        public void EnableButtons(bool enabled) {
            EnableCommandbarControls(enabled);
            EnableRibbonControls(enabled);
            if (EnabledChanged != null)
                EnabledChanged(this, enabled);
        }

        void EnableRibbonControls(bool enabled) {
            if (ribbonControls != null)
                foreach (IADXRibbonComponent c in ribbonControls)
                    if (c != null) 
                        c.Enabled = enabled;                        
        }

        void EnableCommandbarControls(bool enabled) {
            if (commandbarControls != null)
                foreach (ADXCommandBarControl c in commandbarControls)
                    if (c != null) 
                        c.Enabled = enabled;                        
        }

        void adxExcelEvents_SheetActivate(object sender, object hostObj) {
            EnableButtons(adxWorksheetUtils.IsWorksheet(hostObj));
        }

        /// <summary>
        /// Reads the sheet now active instead of the deactivated one; a null active sheet leaves
        /// the state unchanged.
        /// </summary>
        void adxExcelEvents_SheetDeactivate(object sender, object hostObj) {
            object activeSheet = null;
            try {
                activeSheet = adxExcelUtils.Application.ActiveSheet;
                if (activeSheet != null)
                    EnableButtons(adxWorksheetUtils.IsWorksheet(activeSheet));
            }
            finally {
                adxUtils.ReleaseComObject(activeSheet);
            }
        }

        /// <summary>
        /// WindowState is read by a late-bound property get using Excel's culture. Example: a
        /// minimized window showing a worksheet gives false &amp;&amp; true, so the buttons are
        /// disabled.
        /// </summary>
        void adxExcelEvents_WindowActivate(object sender, object hostObj, object window) {
            object activeSheet = null;
            try {
                XlWindowState state = (XlWindowState)window.GetType().InvokeMember(
                    "WindowState",
                    System.Reflection.BindingFlags.GetProperty,
                    null,
                    window,
                    null,
                    adxExcelUtils.Application.excelCulture);

                activeSheet = (window as Window).ActiveSheet;
                EnableButtons((state != XlWindowState.xlMinimized) && (adxWorksheetUtils.IsWorksheet(activeSheet)));
            }
            finally {
                adxUtils.ReleaseComObject(activeSheet);
            }
        }

        void adxExcelEvents_WindowDeactivate(object sender, object hostObj, object window) {
            Workbooks wBooks = null;
            Workbook wBook = null;
            try {
                wBook = adxExcelUtils.Application.ActiveWorkbook;
                wBooks = adxExcelUtils.Application.Workbooks;

                // Count is read only when an active workbook exists; otherwise the short circuit
                // disables at once. Two or more open workbooks leave the state as it is.
                if (((wBook == null) || (wBooks.Count <= 1)))
                    EnableButtons(false);
            }
            finally {
                adxUtils.ReleaseComObject(wBook);
                adxUtils.ReleaseComObject(wBooks);
            }
        }

        /// <summary>
        /// Applies the same rule as window activation, so minimizing disables the buttons and
        /// restoring a window that shows a worksheet enables them again.
        /// </summary>
        void adxExcelEvents_WindowResize(object sender, object hostObj, object window) {
            object activeSheet = null;
            try {
                XlWindowState state = (XlWindowState)window.GetType().InvokeMember(
                    "WindowState", 
                    System.Reflection.BindingFlags.GetProperty,
                    null,
                    window, 
                    null,
                    adxExcelUtils.Application.excelCulture);

                activeSheet = (window as Window).ActiveSheet;
                EnableButtons((state != XlWindowState.xlMinimized) && (adxWorksheetUtils.IsWorksheet(activeSheet)));
            }
            finally {
                adxUtils.ReleaseComObject(activeSheet);
            }
        }
    }
}
