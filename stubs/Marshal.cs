// Stand-in for COM release: found before System.Runtime.InteropServices.Marshal by code in AddinExpress.* namespaces.
namespace AddinExpress
{
    public static class Marshal
    {
        /// <summary>Releases a real COM object; a managed stand-in object needs nothing.</summary>
        public static int ReleaseComObject(object o)
        {
            return o != null && System.Runtime.InteropServices.Marshal.IsComObject(o)
                ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o)
                : 0;
        }
    }
}
