// Stand-in for the licence component AdxRGSThread.RGSThreadClass: it always answers unregistered, not activated, no trial days.
namespace AdxRGSThread
{
    public class RGSThreadClass
    {
        private string registryKey;
        private string code;

        /// <summary>Opens the licence record under the product's registry key with its code.</summary>
        public void Method1(string registryKey, string code)
        {
            this.registryKey = registryKey;
            this.code = code;
        }

        /// <summary>Closes the licence record.</summary>
        public void Method3()
        {
            registryKey = null;
            code = null;
        }

        /// <summary>Registered.</summary>
        public bool Property3 { get { return false; } }

        /// <summary>Activated.</summary>
        public bool Property4 { get { return false; } }

        /// <summary>Trial days left.</summary>
        public int Property7 { get { return 0; } }
    }
}
