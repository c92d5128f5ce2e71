using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.XL
{
    /// <summary>
    /// Counts, addresses and lookups of Excel ranges. "Local" addresses are in the application's
    /// reference style, A1 or R1C1.
    /// </summary>
    public static class adxRangeUtils
    {
        private static Excel._Application app
        {
            get { return adxExcelUtils.Application.excelApp; }
        }

        public static int RangeAreasCount(Excel.Range range)
        {
            return range.Areas.Count;
        }

        /// <summary>Rows of the first area.</summary>
        public static int RowsCount(Excel.Range range)
        {
            return range.Rows.Count;
        }

        /// <summary>Columns of the first area.</summary>
        public static int ColumnsCount(Excel.Range range)
        {
            return range.Columns.Count;
        }

        /// <summary>Cells of all areas; a long, since a whole sheet holds more than int.MaxValue.</summary>
        public static long CellsCount(Excel.Range range)
        {
            long count = 0;
            foreach (Excel.Range area in range.Areas)
            {
                count += (long)area.Rows.Count * area.Columns.Count;
            }
            return count;
        }

        public static bool IsSingleCellRange(Excel.Range range)
        {
            return CellsCount(range) == 1;
        }

        /// <summary>
        /// A single area of two or more rows whose first row is all text over a row below that is
        /// not; a table that is text throughout has a header only when textTableHasHeader is set.
        /// </summary>
        public static bool HasHeader(Excel.Range range, bool textTableHasHeader)
        {
            if (RangeAreasCount(range) != 1 || RowsCount(range) < 2)
            {
                return false;
            }
            bool secondRowAllText = true;
            for (int column = 1; column <= ColumnsCount(range); column++)
            {
                if (!(((Excel.Range)range[1, column]).get_Value() is string))
                {
                    return false;
                }
                secondRowAllText &= ((Excel.Range)range[2, column]).get_Value() is string;
            }
            return !secondRowAllText || textTableHasHeader;
        }

        public static string GetLocalAddress(Excel.Range range)
        {
            return GetLocalAddress(range, false, true);
        }

        public static string GetLocalAddress(Excel.Range range, bool external)
        {
            return GetLocalAddress(range, external, true);
        }

        /// <summary>The address in the application's reference style, with the sheet's name when external.</summary>
        public static string GetLocalAddress(Excel.Range range, bool external, bool absolute)
        {
            return range.get_Address(absolute, absolute, app.ReferenceStyle, external, Type.Missing);
        }

        /// <summary>A range of the active sheet, or of the sheet the address names; throws where it doesn't parse.</summary>
        public static Excel.Range RangeByAddressA1(string address)
        {
            Excel._Worksheet sheet = (Excel._Worksheet)app.ActiveSheet;
            return sheet.get_Range(address.Trim(), Type.Missing);
        }

        /// <summary>As RangeByAddressA1, for an address in the R1C1 style.</summary>
        public static Excel.Range RangeByAddressLocal(string address)
        {
            return RangeByAddressA1(app.ConvertFormula(address.Trim(), Excel.XlReferenceStyle.xlR1C1, Excel.XlReferenceStyle.xlA1).ToString());
        }

        /// <summary>A single cell grows to its current region; a larger range stays as it is.</summary>
        public static Excel.Range AutoExpandRange_DataManager(Excel.Range range)
        {
            return IsSingleCellRange(range) ? range.CurrentRegion : range;
        }

        public static void RangeSelect(Excel.Range range)
        {
            range.Select();
        }
    }
}
