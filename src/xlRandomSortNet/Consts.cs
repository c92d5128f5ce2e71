/*
 * Builds and returns a thread-info properties object for the add-in, initialized with the thread
 * class, localized string resources, the executing assembly, an icon and a purchase-link code.
 */
using System.Resources;
using System.Reflection;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.XL;

namespace AddinExpress.AddIns.xlRandomSortNet
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class Consts
  {
    public static AdxThreadInfoProperties GetThreadInfoProperties()
    {
      // Each call creates a fresh instance, so callers never share one object.
      var props = new AdxThreadInfoProperties();
      props.Init(typeof (AdxRGSThread.RGSThreadClass), Localization.strings.ResourceManager, (ResourceManager)null,
                 Assembly.GetExecutingAssembly(), AddinImages.select_randomly_all_16_64, IxnenexAddinBuyNowUrlCode.PayPalEuro_xlRandomSortNet);
      return props;
    }
  }
}
