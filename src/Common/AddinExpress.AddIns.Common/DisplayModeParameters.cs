namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// Where the product keeps its display options: the options key its notices read.
    /// </summary>
    public class DisplayModeParameters
    {
        public static DisplayModeParameters Instance { get; set; }

        public DisplayModeParameters(string optionsKey)
        {
            OptionsKey = optionsKey;
        }

        public string OptionsKey { get; private set; }
    }
}
