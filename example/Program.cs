// The start: does Excel's part and no more, then loads the add-in into it.
using System;
using AddinExpress.AddIns.xlRandomSortNet;
using Excel = Microsoft.Office.Interop.Excel;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // An installer's part: /register or /unregister writes or removes the add-in's key, then exits.
            if (args.Length == 1 && args[0] == "/register")
            {
                AddinModule.AddinRegister(typeof(AddinModule));
                return;
            }
            if (args.Length == 1 && args[0] == "/unregister")
            {
                AddinModule.AddinUnregister(typeof(AddinModule));
                return;
            }
            AddinModule module;
            using (Excel.ExcelWindow window = Start(args, out module))
            {
                System.Windows.Forms.Application.Run(window);
                module.Dispose();
            }
        }

        /// <summary>
        /// Creates Excel with its window and connects the add-in as Excel does when it loads it; then
        /// opens the CSV files as one workbook, or an empty Book1 where there are none.
        /// </summary>
        public static Excel.ExcelWindow Start(string[] csvFiles, out AddinModule module)
        {
            Excel.Application app = new Excel.Application();
            module = new AddinModule();
            Excel.ExcelWindow window = new Excel.ExcelWindow(app);
            module.Connect(app);
            if (csvFiles.Length > 0)
            {
                app.Workbooks.Open(csvFiles);
            }
            else
            {
                app.Workbooks.Add();
            }
            return window;
        }
    }
}
