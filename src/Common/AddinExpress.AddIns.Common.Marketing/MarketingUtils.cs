namespace AddinExpress.AddIns.Common.Marketing
{
    public static class MarketingUtils
    {
        /// <summary>
        /// Shows the unregistered notice once a session, where the licence check hasn't shown it yet.
        /// </summary>
        public static void ShowMarketingNoticeIfNeeded(AdxThreadInfoProperties properties)
        {
            if (!AdxThreadInfoCheck.NoticeShown)
            {
                new AdxThreadInfoCheck(false).Execute(properties, AdxThreadInfoCheck.DialogueMode.OnRun, DisplayModeParameters.Instance);
            }
        }
    }
}
