/*
 * Builds one test's world. It writes the given CSV text to a fresh temp folder as Sheet1.csv,
 * starts the example program on it to get the host window and the connected add-in module, and
 * runs a timer that answers modal dialogs as they appear. Tests drive the ribbon buttons and pane
 * controls through Find, Control, Click and Run, which pump messages with Application.DoEvents so
 * that handlers finish before the assertions. The options key is wiped unless keepOptions is set.
 * The assembly attribute stops xUnit from running test collections in parallel, since all
 * harnesses share that key and the open-forms list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.AddIns.xlRandomSortNet;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace xlRandomSortNet.Tests
{
    /// <summary>
    /// Excel with a workbook of the test's own cells and the add-in connected as example/ does it,
    /// its window shown. Dialogs on the test's path are answered here by a timer: Answer decides,
    /// Dialogs keeps their texts.
    /// </summary>
    internal sealed class Harness : IDisposable
    {
        public const string OptionsKey = @"Software\Random Sorter 2018";
        /// <summary>
        /// This Windows Forms timer ticks on the UI thread, and a modal dialog's message loop still
        /// delivers those ticks. So answerDialogs can close dialogs that the code under test is
        /// blocked on.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 50 };
        /// <summary>
        /// Forms already handled, so a dialog still open on a later tick is not recorded or
        /// answered twice.
        /// </summary>
        private readonly HashSet<Form> answered = new HashSet<Form>();
        public readonly List<string> Dialogs = new List<string>();
        /// <summary>
        /// By default the unregistered notice gets No and every other dialog gets OK. Tests replace
        /// this to choose other replies.
        /// </summary>
        public Func<Form, string, DialogResult> Answer = (form, text) => text.Contains("not registered") ? DialogResult.No : DialogResult.OK;
        public readonly Excel.ExcelWindow Window;
        public readonly AddinModule Module;

        public Harness(string csv = "Name,Score,City\nAnna,10,Oslo\nBen,20,Rome\nCara,30,Lima\nDan,40,Kyiv\nEve,50,Bern\n", bool keepOptions = false)
        {
            if (!keepOptions)
            {
                // Passing false makes a missing key no error.
                Registry.CurrentUser.DeleteSubKeyTree(OptionsKey, false);
            }
            // A GUID folder gives each harness its own file. The file name makes the sheet Sheet1,
            // which the backup-name check in FeatureTests expects.
            string folder = Path.Combine(Path.GetTempPath(), "rs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Sheet1.csv"), csv);
            // The timer starts before the add-in connects, so the licence notice shown during
            // connection is answered too.
            timer.Tick += answerDialogs;
            timer.Start();
            Window = Example.Program.Start(new[] { Path.Combine(folder, "Sheet1.csv") }, out Module);
            Window.Show();
            Application.DoEvents();
        }

        public Excel.Application App
        {
            get { return (Excel.Application)Module.HostApplication; }
        }

        public Excel.Worksheet Sheet
        {
            get { return (Excel.Worksheet)App.ActiveSheet; }
        }

        public TaskPaneRandomSorter Pane
        {
            // Null while no pane is open; RuleTests asserts on that.
            get { return all(Window).OfType<TaskPaneRandomSorter>().FirstOrDefault(); }
        }

        /// <summary>
        /// Depth-first walk over every descendant of root, not only its direct children.
        /// </summary>
        private static IEnumerable<Control> all(Control root)
        {
            foreach (Control child in root.Controls)
            {
                yield return child;
                foreach (Control grandChild in all(child)) yield return grandChild;
            }
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            // Controls.Find searches all descendants by name. Single throws on none or several,
            // which fails the test at once.
            return (T)root.Controls.Find(name, true).Single();
        }

        public void Click(string ribbonButtonId)
        {
            Find<Button>(Window, ribbonButtonId).PerformClick();
            Application.DoEvents();
        }

        public void ClickShuffle()
        {
            Click("TabIxnenex_GroupRandomize_ButtonShuffle");
        }

        public void ClickSelectRandomly()
        {
            Click("TabIxnenex_GroupRandomize_ButtonSelectRandomly");
        }

        /// <summary>A pane control by its name.</summary>
        public T Control<T>(string name) where T : Control
        {
            return Find<T>(Pane, name);
        }

        public void Run(string actionButton)
        {
            Control<Button>(actionButton).PerformClick();
            Application.DoEvents();
        }

        /// <summary>The cells' values as text, row by row.</summary>
        public string[][] Values(string address)
        {
            Excel.Range range = Sheet.get_Range(address);
            object[,] values = (object[,])range.Value;
            // For a range of more than one cell, Range.Value gives a 1-based two-dimensional
            // array, hence the indexes from 1. Empty cells come back as null, and Convert.ToString
            // turns them into "". A single-cell address gives a scalar, so the cast would fail.
            return Enumerable.Range(1, values.GetLength(0))
                .Select(r => Enumerable.Range(1, values.GetLength(1)).Select(c => Convert.ToString(values[r, c])).ToArray()).ToArray();
        }

        public string SelectionAddress
        {
            get { return ((Excel.Range)App.Selection).get_Address(true, true); }
        }

        /// <summary>Presses Enter in the pane, as the keyboard does.</summary>
        public void PressEnter()
        {
            Message message = new Message();
            // ProcessCmdKey is protected, so it is called through reflection, with a blank Message
            // and Enter as the key data.
            typeof(TaskPaneRandomSorter).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Pane, new object[] { message, Keys.Enter });
            Application.DoEvents();
        }

        private void answerDialogs(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Skips forms that are not modal, not visible or already in answered; Add returns
                // false on a repeat.
                if (!form.Modal || !form.Visible || !answered.Add(form))
                {
                    continue;
                }
                // Dialogs that have a private msgbox_text field are recorded by that text; other
                // dialogs are recorded by their caption.
                FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                string text = field != null ? (string)field.GetValue(form) : form.Text;
                Dialogs.Add(text);
                // Setting DialogResult on a modal form closes it and makes ShowDialog return that
                // value.
                form.DialogResult = Answer(form, text);
            }
        }

        public void Dispose()
        {
            Module.Dispose();
            Window.Dispose();
            timer.Dispose();
            // Pumps the close and dispose messages before the next test builds its own harness.
            Application.DoEvents();
        }
    }
}
