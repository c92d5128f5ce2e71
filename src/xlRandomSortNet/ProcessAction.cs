namespace AddinExpress.AddIns.xlRandomSortNet
{
    /// <summary>
    /// The command a ribbon button or action button stands for; the action buttons keep it in their Tag.
    /// </summary>
    public enum ProcessAction
    {
        None,
        Shuffle,
        SelectRandomly
    }
}
