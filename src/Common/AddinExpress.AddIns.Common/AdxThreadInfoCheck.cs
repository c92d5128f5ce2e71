using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using AddIns.Templates.Statistic;
using AddinExpress.AddIns.Templates.Localization;

namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// The purchase offer a product's buy page is opened with.
    /// </summary>
    public enum IxnenexAddinBuyNowUrlCode
    {
        PayPalEuro_xlRandomSortNet
    }

    /// <summary>
    /// What the licence check needs to know of a product: its licence component, names, buy page and icon.
    /// </summary>
    public class AdxThreadInfoProperties
    {
        public Type ThreadInfoType { get; private set; }
        public string ProductName { get; private set; }
        public string BuyPage { get; private set; }
        public string KeyPrefix { get; private set; }
        public string ProtKey { get; private set; }
        public Assembly Assembly { get; private set; }
        public Icon Icon { get; private set; }
        public IxnenexAddinBuyNowUrlCode BuyNowUrlCode { get; private set; }

        public void Init(Type threadInfoType, ResourceManager strings, ResourceManager extraStrings, Assembly assembly, Icon icon, IxnenexAddinBuyNowUrlCode buyNowUrlCode)
        {
            ThreadInfoType = threadInfoType;
            ProductName = (extraStrings != null ? extraStrings.GetString("ProductName") : null) ?? strings.GetString("ProductName");
            BuyPage = strings.GetString("ProductBuyPage");
            KeyPrefix = strings.GetString("ProductKeyPrefix");
            ProtKey = strings.GetString("ProductProtKey");
            Assembly = assembly;
            Icon = icon;
            BuyNowUrlCode = buyNowUrlCode;
        }
    }

    /// <summary>
    /// Asks the product's licence component whether the product is registered, and where it is
    /// not, shows the unregistered notice with the buy page.
    /// </summary>
    public class AdxThreadInfoCheck
    {
        public enum DialogueMode
        {
            OnStartup,
            OnRun
        }

        /// <summary>Whether the unregistered notice has been shown in this session.</summary>
        public static bool NoticeShown { get; private set; }

        public AdxThreadInfoCheck(bool isCollection)
        {
        }

        /// <summary>Reads the licence component as the product does: registered, activated and trial days.</summary>
        public static bool IsRegistered(AdxThreadInfoProperties properties, out bool activated, out int trialDays)
        {
            AdxRGSThread.RGSThreadClass component = (AdxRGSThread.RGSThreadClass)Activator.CreateInstance(properties.ThreadInfoType);
            component.Method1(properties.KeyPrefix, properties.ProtKey);
            try
            {
                activated = component.Property4;
                trialDays = component.Property7;
                return component.Property3;
            }
            finally
            {
                component.Method3();
                Marshal.ReleaseComObject(component);
            }
        }

        public bool Execute(AdxThreadInfoProperties properties, DialogueMode mode, DisplayModeParameters parameters)
        {
            bool activated;
            int trialDays;
            bool registered = IsRegistered(properties, out activated, out trialDays);
            if (!registered)
            {
                NoticeShown = true;
                string text = string.Format(messages.UnregisteredNotice, properties.ProductName, trialDays);
                if (Messages.ShowQuestion(properties.Icon, text, properties.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    try
                    {
                        Process.Start(properties.BuyPage);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
            }
            return registered;
        }

        public bool Execute(AdxThreadInfoProperties properties, Statistic statistic)
        {
            return Execute(properties, DialogueMode.OnRun, DisplayModeParameters.Instance);
        }
    }
}
