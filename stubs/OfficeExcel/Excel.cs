// Stands in for the Office Excel COM interop assembly (Microsoft.Office.Interop.Excel), which needs Excel
// installed. Only the members that 003's ALDataExport.ExportToExcel calls are here; NPOI writes the .xls
// (HSSF, the Excel 97-2003 format that xlExcel8 means).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlExcel8 = 56
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3
    }

    public interface Application
    {
        Workbooks Workbooks { get; }
        void Quit();
    }

    public class ApplicationClass : Application
    {
        private readonly Workbooks m_Workbooks = new Workbooks();

        public Workbooks Workbooks
        {
            get { return m_Workbooks; }
        }

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>
        /// A new workbook from the template file. As in Excel, a template that cannot be opened
        /// is an error; the template file itself is never changed.
        /// </summary>
        public WorkbookClass Add(object Template)
        {
            using (FileStream objStream = new FileStream((string)Template, FileMode.Open, FileAccess.Read))
            {
                return new WorkbookClass(new HSSFWorkbook(objStream));
            }
        }
    }

    public class WorkbookClass
    {
        private readonly Dictionary<string, ICellStyle> m_Styles = new Dictionary<string, ICellStyle>();

        internal readonly HSSFWorkbook Book;

        internal WorkbookClass(HSSFWorkbook objBook)
        {
            Book = objBook;
        }

        public Sheets Sheets
        {
            get { return new Sheets(this); }
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local)
        {
            using (FileStream objStream = new FileStream((string)Filename, FileMode.Create, FileAccess.Write))
            {
                Book.Write(objStream);
            }
        }

        /// <summary>
        /// Gives the cell a style with the bold, wrap and number-format settings asked for, one
        /// shared style per combination (an .xls file holds at most 4000 styles).
        /// </summary>
        internal void SetStyle(ICell objCell, bool? bBold, bool? bWrap, string strFormat)
        {
            ICellStyle objOld = objCell.CellStyle;
            bool bNewBold = bBold ?? objOld.GetFont(Book).IsBold;
            bool bNewWrap = bWrap ?? objOld.WrapText;
            string strNewFormat = strFormat ?? objOld.GetDataFormatString();
            string strKey = bNewBold + "|" + bNewWrap + "|" + strNewFormat;
            ICellStyle objStyle;
            if (!m_Styles.TryGetValue(strKey, out objStyle))
            {
                objStyle = Book.CreateCellStyle();
                objStyle.CloneStyleFrom(objOld);
                objStyle.WrapText = bNewWrap;
                objStyle.DataFormat = Book.CreateDataFormat().GetFormat(strNewFormat);
                if (bNewBold != objOld.GetFont(Book).IsBold)
                {
                    IFont objFont = Book.CreateFont();
                    objFont.IsBold = bNewBold;
                    objStyle.SetFont(objFont);
                }
                m_Styles[strKey] = objStyle;
            }
            objCell.CellStyle = objStyle;
        }
    }

    public class Sheets
    {
        private readonly WorkbookClass m_Workbook;

        internal Sheets(WorkbookClass objWorkbook)
        {
            m_Workbook = objWorkbook;
        }

        /// <summary>
        /// With Before, After, Count and Type all missing, Excel inserts one new worksheet named
        /// SheetN before the active sheet and makes it the active one.
        /// </summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            HSSFWorkbook objBook = m_Workbook.Book;
            int iActive = objBook.NumberOfSheets == 0 ? 0 : objBook.ActiveSheetIndex;
            int iNumber = objBook.NumberOfSheets + 1;
            while (objBook.GetSheet("Sheet" + iNumber) != null)
            {
                iNumber++;
            }
            ISheet objSheet = objBook.CreateSheet("Sheet" + iNumber);
            objBook.SetSheetOrder(objSheet.SheetName, iActive);
            objBook.SetActiveSheet(iActive);
            objBook.SetSelectedTab(iActive);
            return new Worksheet(m_Workbook, objSheet);
        }
    }

    public class Worksheet
    {
        private readonly WorkbookClass m_Workbook;
        private readonly ISheet m_Sheet;

        internal Worksheet(WorkbookClass objWorkbook, ISheet objSheet)
        {
            m_Workbook = objWorkbook;
            m_Sheet = objSheet;
        }

        public string Name
        {
            get { return m_Sheet.SheetName; }
            set { m_Workbook.Book.SetSheetName(m_Workbook.Book.GetSheetIndex(m_Sheet), value); }
        }

        /// <summary>
        /// All cells of the sheet; Cells[row, column] gives one cell, the row from 1 and the
        /// column as a number from 1 or as letters ("A", "AB").
        /// </summary>
        public Range Cells
        {
            get { return new Range(m_Workbook, m_Sheet, null); }
        }
    }

    public class Range
    {
        private readonly WorkbookClass m_Workbook;
        private readonly ISheet m_Sheet;
        private readonly ICell m_Cell;

        internal Range(WorkbookClass objWorkbook, ISheet objSheet, ICell objCell)
        {
            m_Workbook = objWorkbook;
            m_Sheet = objSheet;
            m_Cell = objCell;
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int iRow = Convert.ToInt32(RowIndex) - 1;
                int iCol = ColumnIndex is string ? CellReference.ConvertColStringToIndex((string)ColumnIndex) : Convert.ToInt32(ColumnIndex) - 1;
                IRow objRow = m_Sheet.GetRow(iRow) ?? m_Sheet.CreateRow(iRow);
                return new Range(m_Workbook, m_Sheet, objRow.GetCell(iCol) ?? objRow.CreateCell(iCol));
            }
        }

        /// <summary>
        /// A string is taken as Excel takes typed input: text that reads as a number is stored
        /// as a number, anything else as text, and an empty string clears the cell.
        /// </summary>
        public object Value2
        {
            get
            {
                if (m_Cell.CellType == CellType.Numeric)
                    return m_Cell.NumericCellValue;
                if (m_Cell.CellType == CellType.Blank)
                    return null;
                return m_Cell.StringCellValue;
            }
            set
            {
                double dValue;
                string strValue = Convert.ToString(value, CultureInfo.CurrentCulture);
                if (string.IsNullOrEmpty(strValue))
                    m_Cell.SetBlank();
                else if (value is string && double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out dValue))
                    m_Cell.SetCellValue(dValue);
                else if (value is string)
                    m_Cell.SetCellValue(strValue);
                else
                    m_Cell.SetCellValue(Convert.ToDouble(value, CultureInfo.CurrentCulture));
            }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public object WrapText
        {
            get { return m_Cell.CellStyle.WrapText; }
            set { m_Workbook.SetStyle(m_Cell, Convert.ToBoolean(value), null, null); }
        }

        public object NumberFormat
        {
            get { return m_Cell.CellStyle.GetDataFormatString(); }
            set { m_Workbook.SetStyle(m_Cell, null, null, (string)value); }
        }

        internal bool Bold
        {
            get { return m_Cell.CellStyle.GetFont(m_Workbook.Book).IsBold; }
            set { m_Workbook.SetStyle(m_Cell, value, null, null); }
        }
    }

    public class Font
    {
        private readonly Range m_Range;

        internal Font(Range objRange)
        {
            m_Range = objRange;
        }

        public object Bold
        {
            get { return m_Range.Bold; }
            set { m_Range.Bold = Convert.ToBoolean(value); }
        }
    }
}
