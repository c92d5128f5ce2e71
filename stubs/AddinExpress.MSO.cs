// Stand-in for the add-in framework's AddinExpress.MSO namespace: the add-in module, ribbon components and Excel events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public enum ADXRibbons
    {
        msrExcelWorkbook = 1
    }

    public enum ADXRibbonXControlSize
    {
        Regular = 0,
        Large = 1
    }

    public enum ADXOfficeHostApp
    {
        ohaExcel = 1
    }

    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXRibbonBeforeCreate_EventHandler(object sender, string ribbonId);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public interface IADXRibbonComponent
    {
        bool Enabled { get; set; }
    }

    /// <summary>
    /// The module Excel loads. Connect() does what the framework does when Excel loads the add-in.
    /// </summary>
    public class ADXAddinModule : Component
    {
        internal static readonly List<ADXAddinModule> Loaded = new List<ADXAddinModule>();

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinFinalize;
        public event ADXRibbonBeforeCreate_EventHandler OnRibbonBeforeCreate;

        public static ADXAddinModule CurrentInstance { get; private set; }
        public string AddinName { get; set; }
        public bool HandleShortcuts { get; set; }
        public string Namespace { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public object HostApplication { get; private set; }

        public IntPtr NativeWindowHandle
        {
            get
            {
                Excel._Application app = HostApplication as Excel._Application;
                return app == null ? IntPtr.Zero : new IntPtr(app.Hwnd);
            }
        }

        public virtual IContainer GetContainer()
        {
            return null;
        }

        /// <summary>Takes the module's ribbon tabs out of Excel's window.</summary>
        public virtual void UninstallControls()
        {
            Loaded.Remove(this);
            Excel.ExcelWindow window = Excel.ExcelWindow.Of(HostApplication as Excel.Application);
            if (window != null) window.BuildRibbon();
        }

        internal IEnumerable<T> GetComponents<T>()
        {
            IContainer container = GetContainer();
            return container == null ? Enumerable.Empty<T>() : container.Components.OfType<T>();
        }

        /// <summary>Loads the module into the application, as Excel does at start.</summary>
        public void Connect(Excel.Application app)
        {
            HostApplication = app;
            CurrentInstance = this;
            foreach (ADXExcelAppEvents events in GetComponents<ADXExcelAppEvents>())
            {
                events.Connect(app);
            }
            if (AddinInitialize != null) AddinInitialize(this, EventArgs.Empty);
            if (OnRibbonBeforeCreate != null) OnRibbonBeforeCreate(this, "Microsoft.Excel.Workbook");
            Loaded.Add(this);
            Excel.ExcelWindow window = Excel.ExcelWindow.Of(app);
            if (window != null) window.BuildRibbon();
            if (AddinStartupComplete != null) AddinStartupComplete(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            if (HostApplication == null) return;
            if (AddinFinalize != null) AddinFinalize(this, EventArgs.Empty);
            foreach (ADXExcelAppEvents events in GetComponents<ADXExcelAppEvents>())
            {
                events.Disconnect();
            }
            UninstallControls();
            HostApplication = null;
            if (CurrentInstance == this) CurrentInstance = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Disconnect();
            base.Dispose(disposing);
        }

        private static string addinKey(Type t)
        {
            ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
            return @"Software\Microsoft\Office\Excel\Addins\" + (progId != null ? progId.Value : t.FullName);
        }

        /// <summary>Writes the add-in's key so that Excel loads it at start.</summary>
        public static void ADXRegister(Type t)
        {
            // RegisterForAllUsers is never read here, so the key always goes under
            // HKEY_CURRENT_USER. The framework registers under HKEY_LOCAL_MACHINE when that flag
            // is set.
            using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(addinKey(t)))
            {
                key.SetValue("FriendlyName", module.AddinName ?? t.Name);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(addinKey(t), false);
        }
    }

    /// <summary>Re-raises the connected application's events with the framework's signatures.</summary>
    public class ADXExcelAppEvents : Component
    {
        private Excel.Application app;

        public ADXExcelAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXHostActiveObject_EventHandler WorkbookActivate;
        public event ADXHostActiveObject_EventHandler SheetActivate;
        public event ADXHostActiveObject_EventHandler SheetDeactivate;
        public event ADXHostActiveObject_EventHandler NewWorkbook;
        public event ADXHostActiveObject_EventHandler WorkbookOpen;
        public event ADXHostWindow_EventHandler WindowActivate;
        public event ADXHostWindow_EventHandler WindowDeactivate;
        public event ADXHostWindow_EventHandler WindowResize;

        internal void Connect(Excel.Application application)
        {
            app = application;
            app.WorkbookActivate += onWorkbookActivate;
            app.SheetActivate += onSheetActivate;
            app.SheetDeactivate += onSheetDeactivate;
            app.NewWorkbook += onNewWorkbook;
            app.WorkbookOpen += onWorkbookOpen;
            app.WindowActivate += onWindowActivate;
            app.WindowDeactivate += onWindowDeactivate;
            app.WindowResize += onWindowResize;
        }

        internal void Disconnect()
        {
            if (app == null) return;
            app.WorkbookActivate -= onWorkbookActivate;
            app.SheetActivate -= onSheetActivate;
            app.SheetDeactivate -= onSheetDeactivate;
            app.NewWorkbook -= onNewWorkbook;
            app.WorkbookOpen -= onWorkbookOpen;
            app.WindowActivate -= onWindowActivate;
            app.WindowDeactivate -= onWindowDeactivate;
            app.WindowResize -= onWindowResize;
            app = null;
        }

        private void onWorkbookActivate(Excel.Workbook wb) { if (WorkbookActivate != null) WorkbookActivate(this, wb); }
        private void onSheetActivate(object sh) { if (SheetActivate != null) SheetActivate(this, sh); }
        private void onSheetDeactivate(object sh) { if (SheetDeactivate != null) SheetDeactivate(this, sh); }
        private void onNewWorkbook(Excel.Workbook wb) { if (NewWorkbook != null) NewWorkbook(this, wb); }
        private void onWorkbookOpen(Excel.Workbook wb) { if (WorkbookOpen != null) WorkbookOpen(this, wb); }
        private void onWindowActivate(Excel.Workbook wb, Excel.Window wn) { if (WindowActivate != null) WindowActivate(this, wb, wn); }
        private void onWindowDeactivate(Excel.Workbook wb, Excel.Window wn) { if (WindowDeactivate != null) WindowDeactivate(this, wb, wn); }
        private void onWindowResize(Excel.Workbook wb, Excel.Window wn) { if (WindowResize != null) WindowResize(this, wb, wn); }
    }

    /// <summary>A ribbon component: created in a container, with child controls.</summary>
    public abstract class ADXRibbonComponent : Component
    {
        private string caption;

        protected ADXRibbonComponent(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>Raised when a shown property changes, for Excel's window.</summary>
        internal event EventHandler Changed;

        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public List<Component> Controls { get; } = new List<Component>();
        public string Caption { get { return caption; } set { caption = value; OnChanged(); } }

        protected void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }

    public class ADXRibbonTab : ADXRibbonComponent
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
        public bool Shared { get; set; }
    }

    public class ADXRibbonGroup : ADXRibbonComponent
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
        public bool Shared { get; set; }
        public Color ImageTransparentColor { get; set; }
        public Icon Glyph { get; set; }
    }

    public class ADXRibbonBox : ADXRibbonComponent
    {
        public ADXRibbonBox(IContainer container) : base(container) { }
    }

    public class ADXRibbonGallery : ADXRibbonComponent
    {
        public ADXRibbonGallery(IContainer container) : base(container) { }
    }

    public class ADXRibbonButton : ADXRibbonComponent, IADXRibbonComponent, IRibbonControl
    {
        private bool enabled = true;

        public ADXRibbonButton(IContainer container) : base(container) { }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public ADXRibbonXControlSize Size { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public Color ImageTransparentColor { get; set; }
        public Icon Glyph { get; set; }
        public bool Enabled { get { return enabled; } set { enabled = value; OnChanged(); } }

        /// <summary>What Excel does when the user clicks the button.</summary>
        public void Click()
        {
            if (enabled && OnClick != null) OnClick(this, this, false);
        }
    }

    public class ADXCommandBarControl : Component
    {
        public bool Enabled { get; set; } = true;
    }
}
