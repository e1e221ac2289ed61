// Stands in for the Office Excel COM interop assembly (Microsoft.Office.Interop.Excel), which needs Excel
// installed. Only the members that 003's ALDataExport.ExportToExcel and 008's GenerateFormatTemplateExcel call
// are here; NPOI writes the .xls (HSSF, the Excel 97-2003 format that xlExcel8 means).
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

    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetHidden = 0,
        xlSheetVeryHidden = 2
    }

    public enum XlVAlign
    {
        xlVAlignTop = -4160,
        xlVAlignCenter = -4108,
        xlVAlignBottom = -4107
    }

    public enum XlDVType
    {
        xlValidateList = 3,
        xlValidateCustom = 7
    }

    public enum XlDVAlertStyle
    {
        xlValidAlertStop = 1,
        xlValidAlertWarning = 2,
        xlValidAlertInformation = 3
    }

    public enum XlFormatConditionOperator
    {
        xlEqual = 3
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

        /// <summary>
        /// The validations added to ranges; written into the sheets when the workbook is saved, because their
        /// messages are set after Validation.Add.
        /// </summary>
        internal readonly List<Validation> Validations = new List<Validation>();

        /// <summary>
        /// The names added, made when the workbook is saved: a sheet added later moves the sheets, which the
        /// sheet references of a name made earlier would not follow.
        /// </summary>
        internal readonly List<KeyValuePair<string, Range>> NamesToAdd = new List<KeyValuePair<string, Range>>();

        public Sheets Sheets
        {
            get { return new Sheets(this); }
        }

        public Names Names
        {
            get { return new Names(this); }
        }

        /// <summary>
        /// The validation added to the area, or a new one that Validation.Add adds.
        /// </summary>
        internal Validation GetValidation(ISheet objSheet, CellRangeAddress objArea)
        {
            foreach (Validation objValidation in Validations)
            {
                if (objValidation.Sheet == objSheet && objValidation.Area.FormatAsString() == objArea.FormatAsString())
                {
                    return objValidation;
                }
            }
            return new Validation(this, objSheet, objArea);
        }

        /// <summary>
        /// Closes the workbook without saving it.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            Book.Close();
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local)
        {
            foreach (KeyValuePair<string, Range> objName in NamesToAdd)
            {
                IName objNewName = Book.CreateName();
                objNewName.NameName = objName.Key;
                objNewName.RefersToFormula = objName.Value.Address;
            }
            NamesToAdd.Clear();
            foreach (Validation objValidation in Validations)
            {
                objValidation.AddToSheet();
            }
            Validations.Clear();
            using (FileStream objStream = new FileStream((string)Filename, FileMode.Create, FileAccess.Write))
            {
                Book.Write(objStream);
            }
        }

        /// <summary>
        /// Gives the cell a style with the bold, wrap and number-format settings asked for, one
        /// shared style per combination (an .xls file holds at most 4000 styles).
        /// </summary>
        internal void SetStyle(ICell objCell, bool? bBold, bool? bWrap, string strFormat, short? iColor = null, VerticalAlignment? eVAlign = null)
        {
            objCell.CellStyle = DeriveStyle(objCell.CellStyle, bBold, bWrap, strFormat, iColor, eVAlign);
        }

        /// <summary>
        /// The style that is objOld with the settings asked for (font bold and color, wrap, number format,
        /// vertical alignment).
        /// </summary>
        internal ICellStyle DeriveStyle(ICellStyle objOld, bool? bBold, bool? bWrap, string strFormat, short? iColor, VerticalAlignment? eVAlign)
        {
            IFont objOldFont = objOld.GetFont(Book);
            bool bNewBold = bBold ?? objOldFont.IsBold;
            bool bNewWrap = bWrap ?? objOld.WrapText;
            string strNewFormat = strFormat ?? objOld.GetDataFormatString();
            short iNewColor = iColor ?? objOldFont.Color;
            VerticalAlignment eNewVAlign = eVAlign ?? objOld.VerticalAlignment;
            string strKey = bNewBold + "|" + bNewWrap + "|" + strNewFormat + "|" + iNewColor + "|" + eNewVAlign;
            ICellStyle objStyle;
            if (!m_Styles.TryGetValue(strKey, out objStyle))
            {
                objStyle = Book.CreateCellStyle();
                objStyle.CloneStyleFrom(objOld);
                objStyle.WrapText = bNewWrap;
                objStyle.VerticalAlignment = eNewVAlign;
                objStyle.DataFormat = Book.CreateDataFormat().GetFormat(strNewFormat);
                if (bNewBold != objOldFont.IsBold || iNewColor != objOldFont.Color)
                {
                    IFont objFont = Book.CreateFont();
                    objFont.FontName = objOldFont.FontName;
                    objFont.FontHeight = objOldFont.FontHeight;
                    objFont.IsBold = bNewBold;
                    objFont.Color = iNewColor;
                    objStyle.SetFont(objFont);
                }
                m_Styles[strKey] = objStyle;
            }
            return objStyle;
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

        /// <summary>
        /// All columns of the sheet.
        /// </summary>
        public Range Columns
        {
            get { return new Range(m_Workbook, m_Sheet, null); }
        }

        public XlSheetVisibility Visible
        {
            get { return m_Workbook.Book.IsSheetHidden(m_Workbook.Book.GetSheetIndex(m_Sheet)) ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVisible; }
            set { m_Workbook.Book.SetSheetHidden(m_Workbook.Book.GetSheetIndex(m_Sheet), value == XlSheetVisibility.xlSheetVisible ? SheetState.Visible : SheetState.Hidden); }
        }

        /// <summary>
        /// The rectangle between two cells of the sheet.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            Range objCell1 = (Range)Cell1;
            Range objCell2 = (Range)Cell2;
            return new Range(m_Workbook, m_Sheet, Math.Min(objCell1.Row, objCell2.Row) - 1, Math.Min(objCell1.Column, objCell2.Column) - 1,
                Math.Max(objCell1.Row, objCell2.Row) - 1, Math.Max(objCell1.Column, objCell2.Column) - 1, Range.AreaKind.Cells);
        }
    }

    public class Range
    {
        internal enum AreaKind
        {
            Cells,
            EntireRows,
            EntireColumns
        }

        private const int LastRow = 65535;
        private const int LastColumn = 255;

        private readonly WorkbookClass m_Workbook;
        private readonly ISheet m_Sheet;
        private readonly ICell m_Cell;
        // The area, 0-based and inclusive; a whole sheet is all its columns.
        private readonly int m_FirstRow, m_FirstColumn, m_LastRow, m_LastColumn;
        private readonly AreaKind m_Kind;

        /// <summary>
        /// One cell, or the whole sheet when objCell is null.
        /// </summary>
        internal Range(WorkbookClass objWorkbook, ISheet objSheet, ICell objCell)
        {
            m_Workbook = objWorkbook;
            m_Sheet = objSheet;
            m_Cell = objCell;
            if (objCell == null)
            {
                m_LastRow = LastRow;
                m_LastColumn = LastColumn;
                m_Kind = AreaKind.EntireColumns;
            }
            else
            {
                m_FirstRow = m_LastRow = objCell.RowIndex;
                m_FirstColumn = m_LastColumn = objCell.ColumnIndex;
            }
        }

        internal Range(WorkbookClass objWorkbook, ISheet objSheet, int iFirstRow, int iFirstColumn, int iLastRow, int iLastColumn, AreaKind eKind)
            : this(objWorkbook, objSheet, eKind == AreaKind.Cells ? GetCell(objSheet, iFirstRow, iFirstColumn) : null)
        {
            m_FirstRow = iFirstRow;
            m_FirstColumn = iFirstColumn;
            m_LastRow = iLastRow;
            m_LastColumn = iLastColumn;
            m_Kind = eKind;
        }

        /// <summary>
        /// The cell, made when missing with the style of its column, as Excel formats a new cell.
        /// </summary>
        private static ICell GetCell(ISheet objSheet, int iRow, int iCol)
        {
            IRow objRow = objSheet.GetRow(iRow) ?? objSheet.CreateRow(iRow);
            ICell objCell = objRow.GetCell(iCol);
            if (objCell == null)
            {
                objCell = objRow.CreateCell(iCol);
                ICellStyle objStyle = objSheet.GetColumnStyle(iCol);
                if (objStyle != null)
                {
                    objCell.CellStyle = objStyle;
                }
            }
            return objCell;
        }

        private IEnumerable<ICell> AreaCells()
        {
            for (int iRow = m_FirstRow; iRow <= m_LastRow; iRow++)
            {
                for (int iCol = m_FirstColumn; iCol <= m_LastColumn; iCol++)
                {
                    yield return GetCell(m_Sheet, iRow, iCol);
                }
            }
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int iRow = Convert.ToInt32(RowIndex) - 1;
                int iCol = ColumnIndex is string ? CellReference.ConvertColStringToIndex((string)ColumnIndex) : Convert.ToInt32(ColumnIndex) - 1;
                return new Range(m_Workbook, m_Sheet, GetCell(m_Sheet, iRow, iCol));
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
            set { SetStyle(null, Convert.ToBoolean(value), null, null); }
        }

        public object VerticalAlignment
        {
            get { return m_Cell.CellStyle.VerticalAlignment == NPOI.SS.UserModel.VerticalAlignment.Top ? XlVAlign.xlVAlignTop : m_Cell.CellStyle.VerticalAlignment == NPOI.SS.UserModel.VerticalAlignment.Center ? XlVAlign.xlVAlignCenter : XlVAlign.xlVAlignBottom; }
            set
            {
                XlVAlign eAlign = (XlVAlign)value;
                SetStyle(null, null, null, eAlign == XlVAlign.xlVAlignTop ? NPOI.SS.UserModel.VerticalAlignment.Top :
                    eAlign == XlVAlign.xlVAlignCenter ? NPOI.SS.UserModel.VerticalAlignment.Center : NPOI.SS.UserModel.VerticalAlignment.Bottom);
            }
        }

        /// <summary>
        /// Width of the columns in characters.
        /// </summary>
        public object ColumnWidth
        {
            get { return m_Sheet.GetColumnWidth(m_FirstColumn) / 256.0; }
            set
            {
                if (m_FirstColumn == 0 && m_LastColumn == LastColumn)
                {
                    m_Sheet.DefaultColumnWidth = Convert.ToInt32(value);
                    return;
                }
                for (int iCol = m_FirstColumn; iCol <= m_LastColumn; iCol++)
                {
                    m_Sheet.SetColumnWidth(iCol, (int)(Convert.ToDouble(value) * 256));
                }
            }
        }

        /// <summary>
        /// Height of the rows in points.
        /// </summary>
        public object RowHeight
        {
            get { return (double)(m_Sheet.GetRow(m_FirstRow) ?? m_Sheet.CreateRow(m_FirstRow)).HeightInPoints; }
            set
            {
                for (int iRow = m_FirstRow; iRow <= m_LastRow; iRow++)
                {
                    (m_Sheet.GetRow(iRow) ?? m_Sheet.CreateRow(iRow)).HeightInPoints = (float)Convert.ToDouble(value);
                }
            }
        }

        /// <summary>
        /// Hides (or shows) the rows of an entire-row range.
        /// </summary>
        public object Hidden
        {
            get { return (m_Sheet.GetRow(m_FirstRow) ?? m_Sheet.CreateRow(m_FirstRow)).ZeroHeight; }
            set
            {
                for (int iRow = m_FirstRow; iRow <= m_LastRow; iRow++)
                {
                    (m_Sheet.GetRow(iRow) ?? m_Sheet.CreateRow(iRow)).ZeroHeight = Convert.ToBoolean(value);
                }
            }
        }

        /// <summary>
        /// The cells of the range.
        /// </summary>
        public Range Cells
        {
            get { return this; }
        }

        public int Row
        {
            get { return m_FirstRow + 1; }
        }

        public int Column
        {
            get { return m_FirstColumn + 1; }
        }

        public Range EntireRow
        {
            get { return new Range(m_Workbook, m_Sheet, m_FirstRow, 0, m_LastRow, LastColumn, AreaKind.EntireRows); }
        }

        public Range EntireColumn
        {
            get { return new Range(m_Workbook, m_Sheet, 0, m_FirstColumn, LastRow, m_LastColumn, AreaKind.EntireColumns); }
        }

        /// <summary>
        /// The data validation of the range.
        /// </summary>
        public Validation Validation
        {
            get { return m_Workbook.GetValidation(m_Sheet, new CellRangeAddress(m_FirstRow, m_LastRow, m_FirstColumn, m_LastColumn)); }
        }

        /// <summary>
        /// Merges the range into one cell, or each of its rows into one when Across is true.
        /// </summary>
        public void Merge(object Across)
        {
            if (Convert.ToBoolean(Across))
            {
                for (int iRow = m_FirstRow; iRow <= m_LastRow; iRow++)
                {
                    m_Sheet.AddMergedRegion(new CellRangeAddress(iRow, iRow, m_FirstColumn, m_LastColumn));
                }
                return;
            }
            m_Sheet.AddMergedRegion(new CellRangeAddress(m_FirstRow, m_LastRow, m_FirstColumn, m_LastColumn));
        }

        /// <summary>
        /// Fits the width of the range's columns to their contents.
        /// </summary>
        public object AutoFit()
        {
            for (int iCol = m_FirstColumn; iCol <= m_LastColumn; iCol++)
            {
                m_Sheet.AutoSizeColumn(iCol);
            }
            return true;
        }

        /// <summary>
        /// The absolute reference of the range, such as 'Sheet1'!$A$2:$A$5.
        /// </summary>
        internal string Address
        {
            get
            {
                return "'" + m_Sheet.SheetName.Replace("'", "''") + "'!" + new CellReference(m_FirstRow, m_FirstColumn, true, true).FormatAsString() + ":" +
                    new CellReference(m_LastRow, m_LastColumn, true, true).FormatAsString();
            }
        }

        /// <summary>
        /// Gives the range the style settings asked for: entire columns through their column style (as Excel
        /// formats the cells made later) and the cells they have, any other range through each of its cells.
        /// </summary>
        private void SetStyle(bool? bBold, bool? bWrap, short? iColor, NPOI.SS.UserModel.VerticalAlignment? eVAlign)
        {
            if (m_Kind == AreaKind.EntireColumns)
            {
                for (int iCol = m_FirstColumn; iCol <= m_LastColumn; iCol++)
                {
                    m_Sheet.SetDefaultColumnStyle(iCol, m_Workbook.DeriveStyle(m_Sheet.GetColumnStyle(iCol) ?? m_Workbook.Book.GetCellStyleAt(0), bBold, bWrap, null, iColor, eVAlign));
                }
                for (int iRow = m_Sheet.FirstRowNum; iRow <= m_Sheet.LastRowNum; iRow++)
                {
                    IRow objRow = m_Sheet.GetRow(iRow);
                    if (objRow != null)
                    {
                        foreach (ICell objCell in objRow.Cells)
                        {
                            if (objCell.ColumnIndex >= m_FirstColumn && objCell.ColumnIndex <= m_LastColumn)
                            {
                                m_Workbook.SetStyle(objCell, bBold, bWrap, null, iColor, eVAlign);
                            }
                        }
                    }
                }
                return;
            }
            foreach (ICell objCell in AreaCells())
            {
                m_Workbook.SetStyle(objCell, bBold, bWrap, null, iColor, eVAlign);
            }
        }

        public object NumberFormat
        {
            get { return m_Cell.CellStyle.GetDataFormatString(); }
            set { m_Workbook.SetStyle(m_Cell, null, null, (string)value); }
        }

        internal bool Bold
        {
            get { return m_Cell.CellStyle.GetFont(m_Workbook.Book).IsBold; }
            set { SetStyle(value, null, null, null); }
        }

        /// <summary>
        /// The font color as an OLE color (0x00BBGGRR), kept as the nearest color of the workbook's palette.
        /// </summary>
        internal int FontColor
        {
            get
            {
                byte[] arrRGB = m_Workbook.Book.GetCustomPalette().GetColor(m_Cell.CellStyle.GetFont(m_Workbook.Book).Color).RGB;
                return arrRGB[0] | (arrRGB[1] << 8) | (arrRGB[2] << 16);
            }
            set { SetStyle(null, null, m_Workbook.Book.GetCustomPalette().FindSimilarColor((byte)(value & 0xFF), (byte)((value >> 8) & 0xFF), (byte)((value >> 16) & 0xFF)).Indexed, null); }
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

        public object Color
        {
            get { return m_Range.FontColor; }
            set { m_Range.FontColor = Convert.ToInt32(value); }
        }
    }

    public class Names
    {
        private readonly WorkbookClass m_Workbook;

        internal Names(WorkbookClass objWorkbook)
        {
            m_Workbook = objWorkbook;
        }

        /// <summary>
        /// A workbook-level name for the range RefersTo (made when the workbook is saved).
        /// </summary>
        public void Add(object Name, object RefersTo, object Visible, object MacroType, object ShortcutKey, object Category, object NameLocal,
            object RefersToLocal, object CategoryLocal, object RefersToR1C1, object RefersToR1C1Local)
        {
            m_Workbook.NamesToAdd.Add(new KeyValuePair<string, Range>((string)Name, (Range)RefersTo));
        }
    }

    /// <summary>
    /// The data validation of a range; it is written into the sheet when the workbook is saved.
    /// </summary>
    public class Validation
    {
        private readonly WorkbookClass m_Workbook;
        private readonly ISheet m_Sheet;
        internal readonly CellRangeAddress Area;
        private XlDVType m_Type;
        private XlDVAlertStyle m_AlertStyle;
        private string m_Formula;

        internal Validation(WorkbookClass objWorkbook, ISheet objSheet, CellRangeAddress objArea)
        {
            m_Workbook = objWorkbook;
            m_Sheet = objSheet;
            Area = objArea;
            ShowError = true;
        }

        internal ISheet Sheet
        {
            get { return m_Sheet; }
        }

        public string ErrorMessage { get; set; }
        public string ErrorTitle { get; set; }
        public bool ShowError { get; set; }

        /// <summary>
        /// A list (Formula1 names the cells of the values, "=NAME") or custom (Formula1 is a formula that must
        /// be true) validation. As in Excel, a custom formula that does not parse is an error here.
        /// </summary>
        public void Add(object Type, object AlertStyle, object Operator, object Formula1, object Formula2)
        {
            string strFormula = ((string)Formula1).TrimStart('=');
            m_Type = (XlDVType)Type;
            if (m_Type == XlDVType.xlValidateCustom)
            {
                NPOI.HSSF.Model.HSSFFormulaParser.Parse(strFormula, m_Workbook.Book, NPOI.SS.Formula.FormulaType.Cell, m_Workbook.Book.GetSheetIndex(m_Sheet));
            }
            m_AlertStyle = AlertStyle is XlDVAlertStyle ? (XlDVAlertStyle)AlertStyle : XlDVAlertStyle.xlValidAlertStop;
            m_Formula = strFormula;
            m_Workbook.Validations.Add(this);
        }

        internal void AddToSheet()
        {
            IDataValidationHelper objHelper = m_Sheet.GetDataValidationHelper();
            IDataValidationConstraint objConstraint = m_Type == XlDVType.xlValidateList ? objHelper.CreateFormulaListConstraint(m_Formula) : objHelper.CreateCustomConstraint(m_Formula);
            IDataValidation objValidation = objHelper.CreateValidation(objConstraint, new CellRangeAddressList(Area.FirstRow, Area.LastRow, Area.FirstColumn, Area.LastColumn));
            objValidation.ErrorStyle = m_AlertStyle == XlDVAlertStyle.xlValidAlertStop ? 0 : m_AlertStyle == XlDVAlertStyle.xlValidAlertWarning ? 1 : 2;
            objValidation.ShowErrorBox = ShowError;
            objValidation.CreateErrorBox(ErrorTitle, ErrorMessage);
            m_Sheet.AddValidationData(objValidation);
        }
    }
}
