/*
 * Logs exceptions. Each one always goes to the trace output as place and message. Only when
 * enabled, it is also appended as one line to a log file named after the product in the user's
 * temp folder. That line holds the time, product, version, place and the exception's full text.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// Writes exceptions, with the time, product and version, to a log file in the user's temp folder.
    /// </summary>
    public class Logger
    {
        private readonly string productName;
        private readonly string version;
        private readonly bool enabled;

        public Logger(string productName, string version, bool isCollection, bool enabled)
        {
            this.productName = productName;
            this.version = version;
            this.enabled = enabled;
        }

        public string FileName
        {
            // The path is rebuilt on each call, and every line for one product name goes to the
            // same file.
            get { return Path.Combine(Path.GetTempPath(), productName + ".log"); }
        }

        public void AddException(string where, Exception ex)
        {
            Trace.WriteLine(where + ": " + ex.Message);
            if (!enabled)
            {
                return;
            }
            try
            {
                // The "u" pattern writes the local time in its sortable form. Passing ex rather
                // than ex.Message writes the exception's full text. An IOException is dropped, so
                // a failed write never reaches the caller.
                File.AppendAllText(FileName, string.Format("{0:u} {1} {2} {3}: {4}{5}", DateTime.Now, productName, version, where, ex, Environment.NewLine));
            }
            catch (IOException)
            {
            }
        }
    }
}
