/*
 * Serves as Excel's COM add-in module: it builds the AddinManager, passes itself to it as the main
 * module and forwards ribbon creation to it. It also runs the startup thread-info check once, on
 * the first workbook activation after startup completes.
 */
using System;
using AddinExpress.MSO;
using AddinExpress.AddIns.Common;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace AddinExpress.AddIns.xlRandomSortNet
{
    /// <summary>
    /// Excel locates and loads this class for COM registration through this Guid and ProgId, so
    /// changing either one breaks registration.
    /// </summary>
    [GuidAttribute("8707ECB5-5485-459F-AAB4-A1C5D9BFFE72"), ProgId("xlRandomSortNet.AddinModule")]
    public class AddinModule : ADXAddinModule, IMainModule
    {
        // define a reference to the add-in's manager object to enable communicate with it
        private AddinManager manager; 
        // Boolean field to determine if Buy Now window should be shown when add-in loaded and inactive
        private bool isBuyNowShouldBeShown = false; 

        public AddinExpress.MSO.ADXRibbonTab adxRibbonTab1;
        private AddinExpress.MSO.ADXExcelAppEvents excelEvents;
        private IContainer components;

        /// <summary>
        /// InitializeComponent must run before applyLanguage, which sets a caption on adxRibbonTab1
        /// that does not exist until then; the manager is created afterwards and hooks this
        /// module's events.
        /// </summary>
        public AddinModule()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
            applyLanguage();
            manager = new AddinManager(this);
            RegisterForAllUsers = false;
        }

        private void applyLanguage()
        {
            // Replaces the caption set in InitializeComponent with the localized text.
            adxRibbonTab1.Caption = Localization.ui.RibbonTab;
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new Container();
            this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.excelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            // 
            // adxRibbonTab1
            // 
            this.adxRibbonTab1.Caption = "Ixnenex Data";
            this.adxRibbonTab1.Id = "TabIxnenex";
            this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonTab1.Shared = true;
            // 
            // excelEvents
            // 
            this.excelEvents.WorkbookActivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.excelEvents_WorkbookActivate);
            // 
            // AddinModule
            // 
            this.AddinName = "Ixnenex Random Sorter for Microsoft Excel";
            this.HandleShortcuts = true;
            this.Namespace = "http://schemas.add-in-express.com/excel/customui";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.OnRibbonBeforeCreate += new AddinExpress.MSO.ADXRibbonBeforeCreate_EventHandler(this.AddinModule_OnRibbonBeforeCreate);
        }
        #endregion

        /// <summary>
        /// Created on demand, so the manager can attach ribbon buttons to the container even when
        /// it is still null.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null)
            {
                components = new Container();
            }
            return components;
        }

        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }

        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        /// Return the current AddinModule instance
        /// </summary>
        public static new AddinModule CurrentInstance
        {
            get
            {
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }
        
        /// <summary>
        /// Excel's Application object ~ AddinModule.HostApplication
        /// </summary>
        public Excel._Application ExcelApp
        {
            get
            {
                return (this.HostApplication as Excel._Application); 
            }
        }

        public ADXExcelAppEvents GetEvents()
        {
            return this.excelEvents;
        }

        public ADXAddinModule Instance
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Guards against a ribbon request arriving before the constructor has created the manager.
        /// </summary>
        private void CreateRibbon()
        {
            if (this.manager != null)
            {
                this.manager.GetRibbonTab(adxRibbonTab1);
            }
        }

        private void AddinModule_OnRibbonBeforeCreate(object sender, string ribbonId)
        {
            CreateRibbon();
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            // Cleared again by the first WorkbookActivate, so the startup check runs once per
            // session.
            isBuyNowShouldBeShown = true;
        }

        private void excelEvents_WorkbookActivate(object sender, object hostObj)
        {
            if (isBuyNowShouldBeShown)
            {
                isBuyNowShouldBeShown = false;
                new AdxThreadInfoCheck(true).Execute(Consts.GetThreadInfoProperties(), AdxThreadInfoCheck.DialogueMode.OnStartup, DisplayModeParameters.Instance);
            }
        }
    }
}
