using AddinExpress.AddIns.Common;

namespace AddinExpress.AddIns.xlRandomSortNet
{
  /// <summary>
  /// The wrapper for the add-in registry settings
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class adxRegistry
  {
    /// <summary>
    /// A registry storage for the chFirstStart CheckEdit
    /// </summary>
    public bool chFirstStart
    {
      // Defaults to true, so an options key that does not yet hold this value reads as the first
      // start; the setter persists immediately on every assignment.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chFirstStart", true);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chFirstStart", value); }
    }

    /// <summary>
    /// A registry storage for the FirstStart hidden checkbox
    /// </summary>
    public bool FirstStart
    {
      // Also defaults to true when the value is absent, which makes a fresh or cleared options key
      // behave as a first run.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "FirstStart", true); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "FirstStart", value); }
    }

    /// <summary>
    /// The reserved variable used for backward compatibility
    /// </summary>
    public bool PanelVisible
    {
      // Always reads false and discards writes, so nothing reaches the registry; it stays in the
      // public surface only so callers that still reference it keep compiling.
      get { return false; }
      set { }
    }

    /// <summary>
    /// A registry storage for the spinEdit1 value
    /// </summary>
    public int spinEdit1Value
    {
      // Falls back to 1 when the value is missing; no range check happens here, so any int written
      // by the caller is stored as given.
      get { return adxRegSettings.RegGetIntValue(AddinManager.OptionsKey, "spinEdit1Value", 1); }
      set { adxRegSettings.RegSetIntValue(AddinManager.OptionsKey, "spinEdit1Value", value); }
    }

    /// <summary>
    /// A registry storage for the checkEdit1 checkbox
    /// </summary>
    public bool checkEdit1
    {
      // Defaults to false when the value is missing.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "checkEdit1", false); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "checkEdit1", value); }
    }

    /// <summary>
    /// A registry storage for the chBackUpWorksheet CheckEdit
    /// </summary>
    public bool chBackUpWorksheet
    {
      // Defaults to true, so a backup of the worksheet is offered until the user turns it off.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chBackUpWorksheet", true);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chBackUpWorksheet", value); }
    }

    /// <summary>
    /// A registry storage for the spinEdit2 value
    /// </summary>
    public int spinEdit2Value
    {
      // Falls back to 1 when absent and, like spinEdit1Value, is stored without any range check.
      get { return adxRegSettings.RegGetIntValue(AddinManager.OptionsKey, "spinEdit2Value", 1); }
      set { adxRegSettings.RegSetIntValue(AddinManager.OptionsKey, "spinEdit2Value", value); }
    }

    /// <summary>
    /// A registry storage for the checkEdit2 checkbox
    /// </summary>
    public bool checkEdit2
    {
      // Defaults to false when the value is missing.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "checkEdit2", false); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "checkEdit2", value); }
    }

    /// <summary>
    /// A registry storage for the navBarGroup1 NavBarGroup
    /// </summary>
    public bool navBarGroup1
    {
      // Defaults to true while navBarGroup2 defaults to false, so by default only the first group
      // starts in the true state.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "navBarGroup1", true); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "navBarGroup1", value); }
    }

    /// <summary>
    /// A registry storage for the navBarGroup2 NavBarGroup
    /// </summary>
    public bool navBarGroup2
    {
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "navBarGroup2", false); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "navBarGroup2", value); }
    }

    /// <summary>
    /// A registry storage for the chNumberOfRows CheckEdit
    /// </summary>
    public bool chNumberOfRows
    {
      // Defaults to true and chPercentage to false, so a count of rows is the default mode;
      // nothing here stops both from being stored as true.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chNumberOfRows", true);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chNumberOfRows", value); }
    }

    /// <summary>
    /// A registry storage for the chPercentage CheckEdit
    /// </summary>
    public bool chPercentage
    {
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chPercentage", false);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chPercentage", value); }
    }

    /// <summary>
    /// A registry storage for the edRandPercent EditValue
    /// </summary>
    public decimal edRandPercentValue
    {
      // Defaults to 10 when absent; as a decimal it can hold fractional percentages, and no 0 to
      // 100 bound is enforced here.
      get { return adxRegSettings.RegGetDecimalValue(AddinManager.OptionsKey, "edRandPercentValue", 10); }
      set { adxRegSettings.RegSetDecimalValue(AddinManager.OptionsKey, "edRandPercentValue", value); }
    }

    /// <summary>
    /// A registry storage for the edRandRows EditValue
    /// </summary>
    public int edRandRowsValue
    {
      // Defaults to 5 when absent; zero or negative values are stored as given.
      get { return adxRegSettings.RegGetIntValue(AddinManager.OptionsKey, "edRandRowsValue", 5); }
      set { adxRegSettings.RegSetIntValue(AddinManager.OptionsKey, "edRandRowsValue", value); }
    }

    /// <summary>
    /// A registry storage for the chSelColumns CheckEdit
    /// </summary>
    public bool chSelColumns
    {
      // chSelColumns, chSelRows and chSelSells default to false, true and false, so rows are the
      // default selection target; exclusivity is not enforced here.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chSelColumns", false);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chSelColumns", value); }
    }

    /// <summary>
    /// A registry storage for the chSelRows CheckEdit
    /// </summary>
    public bool chSelRows
    {
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chSelRows", true);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chSelRows", value); }
    }

    /// <summary>
    /// A registry storage for the chSelSells CheckEdit
    /// </summary>
    public bool chSelSells
    {
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chSelSells", false);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chSelSells", value); }
    }

    /// <summary>
    /// A registry storage for the chEditSort1 CheckEdit
    /// </summary>
    public bool chEditSort1
    {
      // Of the five chEditSort flags only chEditSort2 defaults to true; the setters do not clear
      // the others when one is set.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chEditSort1", false);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chEditSort1", value); }
    }

    /// <summary>
    /// A registry storage for the chEditSort2 CheckEdit
    /// </summary>
    public bool chEditSort2
    {
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chEditSort2", true);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chEditSort2", value); }
    }

    /// <summary>
    /// A registry storage for the chEditSort3 CheckEdit
    /// </summary>
    public bool chEditSort3
    {
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chEditSort3", false);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chEditSort3", value); }
    }

    /// <summary>
    /// A registry storage for the chEditSort4 CheckEdit
    /// </summary>
    public bool chEditSort4
    {
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chEditSort4", false);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chEditSort4", value); }
    }

    /// <summary>
    /// A registry storage for the chEditSort5 CheckEdit
    /// </summary>
    public bool chEditSort5
    {
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "chEditSort5", false);}
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "chEditSort5", value); }
    }

    /// <summary>
    /// Gets/sets the boolean flag indicating whether the add-in should prompt about backing up before replacing the worksheet.
    /// </summary>
    public bool AlwaysAskAboutBackup1
    {
      // Defaults to true, so the backup prompt shows until the user opts out.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "AlwaysAskAboutBackup1", true); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "AlwaysAskAboutBackup1", value); }
    }

    /// <summary>
    /// Gets/sets the boolean flag indicating whether the add-in should prompt about subtotalals before random sorting.
    /// </summary>
    public bool AlwaysAskAboutSubtotals
    {
      // Defaults to true, so the subtotals prompt shows until the user opts out.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "AlwaysAskAboutSubtotals", true); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "AlwaysAskAboutSubtotals", value); }
    }

    /// <summary>
    /// Gets/sets a boolean flag indicating whether the add-in should check for updates at start-up
    /// </summary>
    public bool CheckForUpdatesAtStartup
    {
      // Defaults to true, so update checks run at start-up unless disabled.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "CheckForUpdatesAtStartup", true); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "CheckForUpdatesAtStartup", value); }
    }

    /// <summary>
    /// Gets/sets a boolean flag indicating whether the add-in should check for updates after the Options dialog closes by clicking OK
    /// </summary>
    public bool UpdateWhenOkClicked
    {
      // Defaults to false, so closing the Options dialog with OK does not trigger an update check
      // by default.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "UpdateWhenOkClicked", false); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "UpdateWhenOkClicked", value); }
    }

    /// <summary>
    /// Gets/sets a boolean flag indicating whether to check only release versions
    /// </summary>
    public bool CheckOnlyRelease
    {
      // Defaults to true, so only release versions are considered unless changed.
      get { return adxRegSettings.RegGetBoolValue(AddinManager.OptionsKey, "CheckOnlyRelease", true); }
      set { adxRegSettings.RegSetBoolValue(AddinManager.OptionsKey, "CheckOnlyRelease", value); }
    }
  }
}
