namespace AddinExpress.AddIns.XL
{
    /// <summary>
    /// Excel's major version numbers; Unknown for a version the add-in does not know.
    /// </summary>
    public enum ExcelVersion
    {
        Unknown = 0,
        Excel2007 = 12,
        Excel2010 = 14,
        Excel2013 = 15,
        Excel2016 = 16
    }

    /// <summary>
    /// What a task pane does with a key; the values cast to AddinExpress.XL.ADXKeyFilterAction.
    /// </summary>
    [System.Flags]
    public enum XlKeyFilterAction
    {
        xlkfSendToControl = 1,
        xlkfReleaseFocusToCaller = 4,
        xlkfOnByTable = 8
    }
}
