// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): an in-memory Excel of plain managed objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150
    }

    public enum XlWindowState
    {
        xlMaximized = -4137,
        xlMinimized = -4140,
        xlNormal = -4143
    }

    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowResizeEventHandler(Workbook Wb, Window Wn);

    public interface AppEvents_Event
    {
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        event AppEvents_SheetActivateEventHandler SheetActivate;
        event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        event AppEvents_NewWorkbookEventHandler NewWorkbook;
        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_WindowActivateEventHandler WindowActivate;
        event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
        event AppEvents_WindowResizeEventHandler WindowResize;
    }

    public interface _Application
    {
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        object ActiveSheet { get; }
        object Selection { get; }
        XlReferenceStyle ReferenceStyle { get; set; }
        bool ScreenUpdating { get; set; }
        bool UserControl { get; set; }
        string Version { get; }
        bool Ready { get; }
        int Hwnd { get; }
        Range Union(Range Arg1, Range Arg2, params object[] Args);
        object ConvertFormula(object Formula, XlReferenceStyle FromReferenceStyle, object ToReferenceStyle, object ToAbsolute = null, object RelativeTo = null);
        object InputBox(string Prompt, object Title, object Default, object Left, object Top, object HelpFile, object HelpContextID, object Type);
    }

    public class Application : _Application, AppEvents_Event
    {
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
        public event AppEvents_WindowResizeEventHandler WindowResize;

        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; internal set; }
        public object ActiveSheet { get { return ActiveWorkbook == null ? null : ActiveWorkbook.ActiveSheet; } }
        public object Selection { get { Worksheet sheet = ActiveSheet as Worksheet; return sheet == null ? null : sheet.Selection; } }
        public XlReferenceStyle ReferenceStyle { get; set; } = XlReferenceStyle.xlA1;
        public bool ScreenUpdating { get; set; } = true;
        public bool UserControl { get; set; } = true;
        /// <summary>
        /// Always "16.0" in this stub, whereas Excel reports the version that is actually running.
        /// </summary>
        public string Version { get { return "16.0"; } }
        /// <summary>False while a cell is being edited in the grid.</summary>
        public bool Ready { get; internal set; } = true;
        /// <summary>
        /// Stays 0 unless set internally, whereas Excel's Hwnd is the handle of its main window.
        /// </summary>
        public int Hwnd { get; internal set; }

        public Range Union(Range Arg1, Range Arg2, params object[] Args)
        {
            List<Range> ranges = new List<Range> { Arg1, Arg2 };
            ranges.AddRange(Args.OfType<Range>());
            if (ranges.Any(r => r.Worksheet != Arg1.Worksheet))
            {
                throw Range.Error();
            }
            return new Range(Arg1.Worksheet, ranges.SelectMany(r => r.areas));
        }

        /// <summary>Converts a range address between the reference styles, absolute.</summary>
        public object ConvertFormula(object Formula, XlReferenceStyle FromReferenceStyle, object ToReferenceStyle, object ToAbsolute = null, object RelativeTo = null)
        {
            // Only a bare range address parses here, not a whole formula. ToAbsolute and
            // RelativeTo are ignored, so the result is always absolute. Excel converts the
            // references inside any formula and, with ToAbsolute omitted, keeps their reference
            // type.
            Worksheet sheet = ActiveSheet as Worksheet;
            Range range = Range.Parse(Convert.ToString(Formula), sheet, FromReferenceStyle);
            XlReferenceStyle to = ToReferenceStyle is XlReferenceStyle ? (XlReferenceStyle)ToReferenceStyle : FromReferenceStyle;
            return range.get_Address(true, true, to, Convert.ToString(Formula).Contains("!"), Type.Missing);
        }

        /// <summary>Type 8 asks for a range reference and returns the Range, or false on Cancel.</summary>
        public object InputBox(string Prompt, object Title, object Default, object Left, object Top, object HelpFile, object HelpContextID, object Type)
        {
            using (InputBoxForm form = new InputBoxForm(this, Prompt, Convert.ToString(Title), Convert.ToString(Default), Convert.ToInt32(Type)))
            {
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                return form.Result;
            }
        }

        internal void OnSheetSelectionChange(Worksheet sheet, Range target)
        {
            if (SheetSelectionChange != null) SheetSelectionChange(sheet, target);
        }

        internal void OnSheetActivate(Worksheet oldSheet, Worksheet newSheet)
        {
            if (oldSheet != null && SheetDeactivate != null) SheetDeactivate(oldSheet);
            if (SheetActivate != null) SheetActivate(newSheet);
        }

        internal void OnWorkbookOpen(Workbook workbook, bool isNew)
        {
            if (isNew && NewWorkbook != null) NewWorkbook(workbook);
            if (!isNew && WorkbookOpen != null) WorkbookOpen(workbook);
        }

        internal void OnWorkbookActivate(Workbook oldBook, Workbook newBook)
        {
            if (oldBook != null && WindowDeactivate != null) WindowDeactivate(oldBook, oldBook.Window);
            if (WorkbookActivate != null) WorkbookActivate(newBook);
            if (WindowActivate != null) WindowActivate(newBook, newBook.Window);
        }

        internal void OnWindowDeactivate(Workbook workbook)
        {
            if (WindowDeactivate != null) WindowDeactivate(workbook, workbook.Window);
        }

        internal void OnWindowActivate(Workbook workbook)
        {
            if (WindowActivate != null) WindowActivate(workbook, workbook.Window);
        }

        internal void OnWindowResize(Window window)
        {
            if (WindowResize != null) WindowResize(window.Workbook, window);
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application app;
        private readonly List<Workbook> items = new List<Workbook>();

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        public int Count { get { return items.Count; } }

        public Workbook this[int index] { get { return items[index - 1]; } }

        /// <summary>A new workbook, Book1, Book2 ..., with one empty sheet.</summary>
        public Workbook Add()
        {
            // The name comes from the current count, so after a close two open workbooks can share
            // a name. Excel numbers new books from a counter that keeps rising through the
            // session.
            Workbook workbook = new Workbook(app, "Book" + (items.Count + 1));
            workbook.AddSheet("Sheet1");
            return open(workbook, true);
        }

        /// <summary>Opens CSV files as one workbook, one sheet each, named after the files.</summary>
        public Workbook Open(params string[] csvFiles)
        {
            // Takes only CSV paths and merges several files into one workbook, one sheet per file.
            // Excel's Workbooks.Open opens a single file of any supported format and takes many
            // optional arguments.
            Workbook workbook = new Workbook(app, Path.GetFileNameWithoutExtension(csvFiles[0]));
            foreach (string file in csvFiles)
            {
                Worksheet sheet = workbook.AddSheet(Path.GetFileNameWithoutExtension(file));
                List<List<string>> rows = ReadCsv(File.ReadAllText(file));
                for (int r = 0; r < rows.Count; r++)
                {
                    for (int c = 0; c < rows[r].Count; c++)
                    {
                        sheet.SetValue(r + 1, c + 1, rows[r][c]);
                    }
                }
            }
            return open(workbook, false);
        }

        internal void Remove(Workbook workbook)
        {
            items.Remove(workbook);
        }

        private Workbook open(Workbook workbook, bool isNew)
        {
            items.Add(workbook);
            app.OnWorkbookOpen(workbook, isNew);
            workbook.Activate();
            return workbook;
        }

        internal static List<List<string>> ReadCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else field.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    rows.Add(row); row = new List<string>();
                }
                else field.Append(ch);
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class Workbook
    {
        internal readonly Application App;

        internal Workbook(Application app, string name)
        {
            App = app;
            Name = name;
            Window = new Window(this);
        }

        public string Name { get; set; }
        /// <summary>
        /// A 0-based List here. Excel's Worksheets is a 1-based Sheets collection, so indexing it
        /// from 0 works only against this stub.
        /// </summary>
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();
        public object ActiveSheet { get; internal set; }
        public Window Window { get; private set; }
        /// <summary>
        /// ProtectStructure and ReadOnly can be set here. In Excel both are read-only and follow
        /// Protect and the way the file was opened.
        /// </summary>
        public bool ProtectStructure { get; set; }
        public bool ReadOnly { get; set; }

        public void Activate()
        {
            Workbook old = App.ActiveWorkbook;
            if (old != this)
            {
                App.ActiveWorkbook = this;
                App.OnWorkbookActivate(old, this);
            }
        }

        /// <summary>Its window deactivates, it leaves Workbooks, and the next open workbook activates.</summary>
        public void Close()
        {
            // Takes no arguments and never prompts or saves. Excel's Close takes optional
            // SaveChanges and Filename arguments and can prompt when changes are unsaved.
            App.OnWindowDeactivate(this);
            App.Workbooks.Remove(this);
            if (App.ActiveWorkbook == this)
            {
                App.ActiveWorkbook = null;
                if (App.Workbooks.Count > 0) App.Workbooks[1].Activate();
            }
        }

        internal Worksheet AddSheet(string name, int index = -1)
        {
            Worksheet sheet = new Worksheet(this, name);
            Worksheets.Insert(index < 0 ? Worksheets.Count : index, sheet);
            if (ActiveSheet == null)
            {
                ActiveSheet = sheet;
                sheet.Selection = new Range(sheet, 1, 1, 1, 1);
            }
            return sheet;
        }
    }

    public class Window
    {
        private XlWindowState windowState = XlWindowState.xlMaximized;

        internal Window(Workbook workbook)
        {
            Workbook = workbook;
        }

        internal Workbook Workbook { get; private set; }
        public object ActiveSheet { get { return Workbook.ActiveSheet; } }

        public XlWindowState WindowState
        {
            get { return windowState; }
            set
            {
                windowState = value;
                Workbook.App.OnWindowResize(this);
            }
        }
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        bool ProtectContents { get; }
        Range Cells { get; }
        Range get_Range(object Cell1, object Cell2 = null);
        void Copy(object Before, object After);
        void Activate();
    }

    public class Worksheet : _Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;
        private readonly Dictionary<long, object> values = new Dictionary<long, object>();

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
        }

        /// <summary>Raised after any cell value changes, for the window's grid.</summary>
        internal event EventHandler Changed;

        internal Workbook Workbook { get; private set; }
        public object Parent { get { return Workbook; } }
        public string Name { get; set; }
        /// <summary>
        /// Can be set here. In Excel, ProtectContents is read-only and changes only through Protect
        /// and Unprotect.
        /// </summary>
        public bool ProtectContents { get; set; }
        internal Range Selection { get; set; }
        public Range Cells { get { return new Range(this, 1, 1, MaxRows, MaxColumns); } }

        internal int LastRow { get { return values.Count == 0 ? 0 : values.Keys.Max(k => (int)(k / (MaxColumns + 1))); } }
        internal int LastColumn { get { return values.Count == 0 ? 0 : values.Keys.Max(k => (int)(k % (MaxColumns + 1))); } }

        /// <summary>An A1 address, or two corner cells (Ranges or addresses).</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range first = Cell1 as Range ?? Range.Parse(Convert.ToString(Cell1), this, XlReferenceStyle.xlA1);
            if (Cell2 == null || Cell2 == Type.Missing)
            {
                return first;
            }
            Range second = Cell2 as Range ?? Range.Parse(Convert.ToString(Cell2), this, XlReferenceStyle.xlA1);
            int[] a = first.areas[0], b = second.areas[0];
            return new Range(this, Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[2], b[2]), Math.Max(a[3], b[3]));
        }

        /// <summary>Copies the sheet with its values into its workbook, named "Name (2)"; the copy becomes active.</summary>
        public void Copy(object Before, object After)
        {
            if (Workbook.ProtectStructure)
            {
                throw Range.Error();
            }
            // With both Before and After missing, the copy lands before this sheet in the same
            // workbook. Excel instead puts it into a new workbook.
            Worksheet anchor = (After as Worksheet) ?? (Before as Worksheet) ?? this;
            int index = Workbook.Worksheets.IndexOf(anchor) + (After is Worksheet ? 1 : 0);
            string name = Name;
            for (int n = 2; Workbook.Worksheets.Any(s => s.Name == name); n++)
            {
                name = Name + " (" + n + ")";
            }
            Worksheet copy = Workbook.AddSheet(name, index);
            foreach (KeyValuePair<long, object> cell in values)
            {
                copy.values[cell.Key] = cell.Value;
            }
            copy.Selection = Selection == null ? null : new Range(copy, Selection.areas);
            copy.Activate();
        }

        public void Activate()
        {
            Workbook.Activate();
            Worksheet old = Workbook.ActiveSheet as Worksheet;
            if (old != this)
            {
                Workbook.ActiveSheet = this;
                if (Selection == null)
                {
                    Selection = new Range(this, 1, 1, 1, 1);
                }
                Workbook.App.OnSheetActivate(old, this);
            }
        }

        internal object GetValue(int row, int column)
        {
            object value;
            return values.TryGetValue(row * (long)(MaxColumns + 1) + column, out value) ? value : null;
        }

        /// <summary>As Excel does, text that reads as a number is stored as a number, and "" empties the cell.</summary>
        internal void SetValue(int row, int column, object value)
        {
            long key = row * (long)(MaxColumns + 1) + column;
            string text = value as string;
            double number;
            // Only numeric text is converted here. Excel also turns text such as dates and
            // percentages into typed values.
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
            {
                value = number;
            }
            if (value == null || (text != null && text.Length == 0))
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
        }

        internal void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }

    public class Areas : IEnumerable
    {
        private readonly Range range;

        internal Areas(Range range)
        {
            this.range = range;
        }

        public int Count { get { return range.areas.Count; } }

        public Range this[int index] { get { return new Range(range.Worksheet, new[] { range.areas[index - 1] }); } }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++) yield return this[i];
        }
    }

    /// <summary>
    /// One or more rectangular areas of one sheet; each area is {row1, column1, row2, column2}.
    /// </summary>
    public class Range : IEnumerable
    {
        internal readonly List<int[]> areas;
        private readonly int countMode; // 0 cells, 1 rows, 2 columns

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2)
            : this(sheet, new[] { new[] { row1, column1, row2, column2 } })
        {
        }

        internal Range(Worksheet sheet, IEnumerable<int[]> areas, int countMode = 0)
        {
            Worksheet = sheet;
            this.areas = areas.Select(a => (int[])a.Clone()).ToList();
            this.countMode = countMode;
            if (this.areas.Any(a => a[0] < 1 || a[1] < 1 || a[2] > Worksheet.MaxRows || a[3] > Worksheet.MaxColumns || a[0] > a[2] || a[1] > a[3]))
            {
                throw Error();
            }
        }

        internal static COMException Error()
        {
            return new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
        }

        public Worksheet Worksheet { get; private set; }
        public Application Application { get { return Worksheet.Workbook.App; } }
        public Areas Areas { get { return new Areas(this); } }
        public Range Cells { get { return new Range(Worksheet, areas); } }
        public Range Rows { get { return new Range(Worksheet, areas, 1); } }
        public Range Columns { get { return new Range(Worksheet, areas, 2); } }
        public int Row { get { return areas[0][0]; } }
        public int Column { get { return areas[0][1]; } }

        /// <summary>Cells for a Range, rows or columns of the first area for Rows or Columns.</summary>
        public int Count
        {
            get
            {
                if (countMode == 1) return areas[0][2] - areas[0][0] + 1;
                if (countMode == 2) return areas[0][3] - areas[0][1] + 1;
                return (int)areas.Sum(a => (long)(a[2] - a[0] + 1) * (a[3] - a[1] + 1));
            }
        }

        /// <summary>A cell counted from the first area's top left corner, 1-based.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Row + Convert.ToInt32(RowIndex) - 1, column = Column + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(Worksheet, row, column, row, column);
            }
        }

        public Range get_Offset(object RowOffset, object ColumnOffset)
        {
            int dr = toInt(RowOffset), dc = toInt(ColumnOffset);
            return new Range(Worksheet, areas.Select(a => new[] { a[0] + dr, a[1] + dc, a[2] + dr, a[3] + dc }));
        }

        public Range get_Resize(object RowSize, object ColumnSize)
        {
            int[] a = areas[0];
            int rows = RowSize == null || RowSize == Type.Missing ? a[2] - a[0] + 1 : toInt(RowSize);
            int columns = ColumnSize == null || ColumnSize == Type.Missing ? a[3] - a[1] + 1 : toInt(ColumnSize);
            return new Range(Worksheet, a[0], a[1], a[0] + rows - 1, a[1] + columns - 1);
        }

        private static int toInt(object value)
        {
            return value == null || value == Type.Missing ? 0 : Convert.ToInt32(value);
        }

        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool rowAbs = !(RowAbsolute is bool) || (bool)RowAbsolute;
            bool colAbs = !(ColumnAbsolute is bool) || (bool)ColumnAbsolute;
            Range relative = RelativeTo as Range;
            int baseRow = relative == null ? 1 : relative.Row, baseColumn = relative == null ? 1 : relative.Column;
            string prefix = string.Empty;
            if (External is bool && (bool)External)
            {
                string name = "[" + Worksheet.Workbook.Name + "]" + Worksheet.Name;
                prefix = (Regex.IsMatch(name, @"^[\w\[\].]+$") ? name : "'" + name.Replace("'", "''") + "'") + "!";
            }
            List<string> parts = new List<string>();
            foreach (int[] a in areas)
            {
                bool wholeColumns = a[0] == 1 && a[2] == Worksheet.MaxRows;
                bool wholeRows = a[1] == 1 && a[3] == Worksheet.MaxColumns && !wholeColumns;
                Func<int, int, string> cell = (r, c) =>
                {
                    if (ReferenceStyle == XlReferenceStyle.xlR1C1)
                    {
                        string rs = wholeColumns ? "" : "R" + (rowAbs ? r.ToString() : "[" + (r - baseRow) + "]");
                        string cs = wholeRows ? "" : "C" + (colAbs ? c.ToString() : "[" + (c - baseColumn) + "]");
                        return (rs + cs).Replace("[0]", "");
                    }
                    return (wholeRows ? "" : (colAbs ? "$" : "") + ColumnName(c)) + (wholeColumns ? "" : (rowAbs ? "$" : "") + r);
                };
                string first = cell(a[0], a[1]), last = cell(a[2], a[3]);
                parts.Add(prefix + (first == last && !wholeColumns && !wholeRows ? first : first + ":" + last));
            }
            return string.Join(",", parts);
        }

        internal static string ColumnName(int column)
        {
            string name = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }

        /// <summary>
        /// Parses an address such as "$A$1:$C$3,E5", "A:B", "1:3", "Sheet1!A1" or "'[Book1]My Sheet'!A1",
        /// or in R1C1 "R1C1:R3C3", "R2", "C4"; throws where it doesn't parse.
        /// </summary>
        internal static Range Parse(string address, Worksheet sheet, XlReferenceStyle style)
        {
            if (sheet == null || string.IsNullOrWhiteSpace(address))
            {
                throw Error();
            }
            Worksheet target = null;
            List<int[]> areas = new List<int[]>();
            foreach (string rawPart in Regex.Split(address.Trim(), ",(?=(?:[^']*'[^']*')*[^']*$)"))
            {
                string part = rawPart.Trim();
                Worksheet partSheet = sheet;
                int bang = part.LastIndexOf('!');
                if (bang >= 0)
                {
                    string name = part.Substring(0, bang).Trim('\'').Replace("''", "'");
                    // The bracketed workbook name is dropped and the sheet is looked up in this
                    // sheet's own workbook. Because of that, get_Range returns a range on
                    // whichever sheet the address names. Excel's Worksheet.Range fails for an
                    // address on another sheet.
                    name = Regex.Replace(name, @"^\[[^\]]*\]", "");
                    partSheet = sheet.Workbook.Worksheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (partSheet == null) throw Error();
                    part = part.Substring(bang + 1);
                }
                if (target != null && partSheet != target) throw Error();
                target = partSheet;
                string[] tokens = part.Split(':');
                if (tokens.Length > 2) throw Error();
                int[] p1 = parseToken(tokens[0], style), p2 = tokens.Length == 2 ? parseToken(tokens[1], style) : p1;
                if (tokens.Length == 1 && style == XlReferenceStyle.xlA1 && (p1[0] == 0 || p1[1] == 0)) throw Error();
                if ((p1[0] == 0) != (p2[0] == 0) || (p1[1] == 0) != (p2[1] == 0)) throw Error();
                areas.Add(new[]
                {
                    p1[0] == 0 ? 1 : Math.Min(p1[0], p2[0]), p1[1] == 0 ? 1 : Math.Min(p1[1], p2[1]),
                    p1[0] == 0 ? Worksheet.MaxRows : Math.Max(p1[0], p2[0]), p1[1] == 0 ? Worksheet.MaxColumns : Math.Max(p1[1], p2[1])
                });
            }
            return new Range(target, areas);
        }

        /// <summary>{row, column}; 0 stands for a whole column or row.</summary>
        private static int[] parseToken(string token, XlReferenceStyle style)
        {
            Match m = style == XlReferenceStyle.xlA1
                ? Regex.Match(token.Trim(), @"^(?:\$?([A-Za-z]{1,3}))?(?:\$?([0-9]{1,7}))?$")
                : Regex.Match(token.Trim(), @"^(?:[Rr]([0-9]{1,7}))?(?:[Cc]([0-9]{1,5}))?$");
            int colGroup = style == XlReferenceStyle.xlA1 ? 1 : 2, rowGroup = 3 - colGroup;
            if (!m.Success || token.Trim().Length == 0) throw Error();
            int row = m.Groups[rowGroup].Success ? int.Parse(m.Groups[rowGroup].Value) : 0;
            int column = 0;
            if (m.Groups[colGroup].Success)
            {
                column = style == XlReferenceStyle.xlA1
                    ? m.Groups[colGroup].Value.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1)
                    : int.Parse(m.Groups[colGroup].Value);
            }
            if ((m.Groups[rowGroup].Success && (row < 1 || row > Worksheet.MaxRows)) || column > Worksheet.MaxColumns || (m.Groups[colGroup].Success && column < 1))
            {
                throw Error();
            }
            return new[] { row, column };
        }

        public object Value
        {
            get { return get_Value(); }
            set { setValue(value); }
        }

        /// <summary>One cell's value, or a 1-based 2-D array for a block (the first area).</summary>
        public object get_Value(object RangeValueDataType = null)
        {
            // RangeValueDataType is ignored here. Excel uses it to return other formats of the
            // data.
            int[] a = areas[0];
            if (a[0] == a[2] && a[1] == a[3])
            {
                return Worksheet.GetValue(a[0], a[1]);
            }
            object[,] result = (object[,])Array.CreateInstance(typeof(object), new[] { a[2] - a[0] + 1, a[3] - a[1] + 1 }, new[] { 1, 1 });
            for (int r = a[0]; r <= a[2]; r++)
            {
                for (int c = a[1]; c <= a[3]; c++)
                {
                    result[r - a[0] + 1, c - a[1] + 1] = Worksheet.GetValue(r, c);
                }
            }
            return result;
        }

        /// <summary>A 2-D array writes a block from the first area's corner; one value fills every cell.</summary>
        private void setValue(object value)
        {
            Array block = value as Array;
            if (block != null && block.Rank == 2)
            {
                int[] a = areas[0];
                int rows = Math.Min(block.GetLength(0), a[2] - a[0] + 1), columns = Math.Min(block.GetLength(1), a[3] - a[1] + 1);
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < columns; c++)
                    {
                        Worksheet.SetValue(a[0] + r, a[1] + c, block.GetValue(block.GetLowerBound(0) + r, block.GetLowerBound(1) + c));
                    }
                }
            }
            else
            {
                foreach (int[] a in areas)
                {
                    for (int r = a[0]; r <= a[2]; r++)
                    {
                        for (int c = a[1]; c <= a[3]; c++)
                        {
                            Worksheet.SetValue(r, c, value);
                        }
                    }
                }
            }
            Worksheet.OnChanged();
        }

        /// <summary>The first cell's value as text.</summary>
        public object Text
        {
            get
            {
                // Gives the raw value of the first cell only, converted through the current
                // culture with no number formatting. Excel's Text is the displayed, formatted text
                // and is Null for a block whose cells display differently.
                object value = Worksheet.GetValue(Row, Column);
                return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>Activates the sheet, selects the range and raises SheetSelectionChange.</summary>
        public object Select()
        {
            // Activates the sheet first, so selecting on an inactive sheet succeeds here. Excel
            // throws in that case.
            Worksheet.Activate();
            Worksheet.Selection = new Range(Worksheet, areas);
            Application.OnSheetSelectionChange(Worksheet, Worksheet.Selection);
            return true;
        }

        /// <summary>The block around the first cell bounded by empty rows and columns.</summary>
        public Range CurrentRegion
        {
            get
            {
                int r1 = Row, c1 = Column, r2 = Row, c2 = Column;
                Func<int, int, int, int, bool> any = (ra, ca, rb, cb) =>
                {
                    for (int r = Math.Max(ra, 1); r <= Math.Min(rb, Worksheet.MaxRows); r++)
                        for (int c = Math.Max(ca, 1); c <= Math.Min(cb, Worksheet.MaxColumns); c++)
                            if (Worksheet.GetValue(r, c) != null) return true;
                    return false;
                };
                for (bool grown = true; grown;)
                {
                    grown = false;
                    if (r1 > 1 && any(r1 - 1, c1 - 1, r1 - 1, c2 + 1)) { r1--; grown = true; }
                    if (r2 < Worksheet.MaxRows && any(r2 + 1, c1 - 1, r2 + 1, c2 + 1)) { r2++; grown = true; }
                    if (c1 > 1 && any(r1 - 1, c1 - 1, r2 + 1, c1 - 1)) { c1--; grown = true; }
                    if (c2 < Worksheet.MaxColumns && any(r1 - 1, c2 + 1, r2 + 1, c2 + 1)) { c2++; grown = true; }
                }
                return new Range(Worksheet, r1, c1, r2, c2);
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (int[] a in areas)
                for (int r = a[0]; r <= a[2]; r++)
                    for (int c = a[1]; c <= a[3]; c++)
                        yield return new Range(Worksheet, r, c, r, c);
        }
    }
}
