// Stands in for System.Data.OleDb with the Microsoft.ACE.OLEDB.12.0 provider (the Access Database Engine), through
// which 008's ArtworkProducerFacade reads the .xls workbooks of its format templates as tables; the engine is Windows
// only. Only what those reads use is here: the connection's Data Source and HDR, its "Tables" schema (a sheet is the
// table "Name$"), and the query "Select * [,'value' as NAME] from [Name$A1:B2] [where FIELD <> '']". NPOI reads the
// workbook; as with IMEX=1 every value is read as text.
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public class OleDbConnection : IDisposable
    {
        private readonly string m_Path;
        private readonly bool m_Header = true;
        internal IWorkbook Book;

        public OleDbConnection(string ConnectionString)
        {
            Match objPath = Regex.Match(ConnectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase);
            m_Path = objPath.Groups[1].Value.Trim();
            m_Header = !Regex.IsMatch(ConnectionString, @"HDR\s*=\s*No", RegexOptions.IgnoreCase);
        }

        internal bool Header
        {
            get { return m_Header; }
        }

        public void Open()
        {
            using (FileStream objStream = new FileStream(m_Path, FileMode.Open, FileAccess.Read))
            {
                Book = WorkbookFactory.Create(objStream);
            }
        }

        public void Close()
        {
            if (Book != null)
            {
                Book.Close();
                Book = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// The "Tables" collection: a row per sheet, TABLE_NAME being the sheet's name and '$' (quoted when the name is
        /// not a plain word), TABLE_TYPE "TABLE".
        /// </summary>
        public System.Data.DataTable GetSchema(string CollectionName)
        {
            System.Data.DataTable objTables = new System.Data.DataTable("Tables");
            objTables.Columns.Add("TABLE_NAME");
            objTables.Columns.Add("TABLE_TYPE");
            for (int i = 0; i < Book.NumberOfSheets; i++)
            {
                string strName = Book.GetSheetName(i) + "$";
                objTables.Rows.Add(Regex.IsMatch(strName, @"^\w+\$$") ? strName : "'" + strName + "'", "TABLE");
            }
            return objTables;
        }
    }

    public class OleDbCommand
    {
        public string CommandText;
        public OleDbConnection Connection;

        public OleDbCommand(string CommandText, OleDbConnection Connection)
        {
            this.CommandText = CommandText;
            this.Connection = Connection;
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        private static readonly Regex m_Select = new Regex(@"^\s*select\s+\*\s*(?:,\s*'(?<value>(?:[^']|'')*)'\s+as\s+(?<alias>\w+)\s*)?from\s+\[(?<table>[^\]]+)\]" +
            @"(?:\s+where\s+(?<field>\w+)\s*<>\s*'')?\s*$", RegexOptions.IgnoreCase);

        public OleDbCommand SelectCommand;

        /// <summary>
        /// Runs SelectCommand on the sheet and adds its rows to Table (text columns named after the header row, which
        /// is the range's first row; a header cell left empty leaves its column out); answers the rows added.
        /// </summary>
        public int Fill(System.Data.DataTable Table)
        {
            Match objQuery = m_Select.Match(SelectCommand.CommandText);
            if (!objQuery.Success)
            {
                throw new InvalidOperationException("The Excel reader does not know the query " + SelectCommand.CommandText);
            }
            string strTable = objQuery.Groups["table"].Value.Trim('\'');
            int iDollar = strTable.LastIndexOf('$');
            ISheet objSheet = SelectCommand.Connection.Book.GetSheet(strTable.Substring(0, iDollar));
            string strRange = strTable.Substring(iDollar + 1);
            CellRangeAddress objRange = strRange == "" ? new CellRangeAddress(0, objSheet.LastRowNum, 0, 255) : CellRangeAddress.ValueOf(strRange);
            DataFormatter objFormatter = new DataFormatter();
            int iFirstRow = objRange.FirstRow;
            int iAdded = 0;
            string[] strColumns = new string[objRange.LastColumn - objRange.FirstColumn + 1];
            IRow objHeader = SelectCommand.Connection.Header ? objSheet.GetRow(iFirstRow++) : null;

            for (int i = 0; i < strColumns.Length; i++)
            {
                strColumns[i] = objHeader == null ? "F" + (i + 1) : objFormatter.FormatCellValue(objHeader.GetCell(objRange.FirstColumn + i)).Trim();
                if (strColumns[i] != "" && !Table.Columns.Contains(strColumns[i]))
                {
                    Table.Columns.Add(strColumns[i], typeof(string));
                }
            }
            if (objQuery.Groups["alias"].Success && !Table.Columns.Contains(objQuery.Groups["alias"].Value))
            {
                Table.Columns.Add(objQuery.Groups["alias"].Value, typeof(string));
            }
            for (int iRow = iFirstRow; iRow <= Math.Min(objRange.LastRow, objSheet.LastRowNum); iRow++)
            {
                IRow objRow = objSheet.GetRow(iRow);
                DataRow objDataRow = Table.NewRow();
                for (int i = 0; i < strColumns.Length; i++)
                {
                    string strValue = objRow == null ? "" : objFormatter.FormatCellValue(objRow.GetCell(objRange.FirstColumn + i));
                    if (strColumns[i] != "" && strValue != "")
                    {
                        objDataRow[strColumns[i]] = strValue;
                    }
                }
                if (objQuery.Groups["alias"].Success)
                {
                    objDataRow[objQuery.Groups["alias"].Value] = objQuery.Groups["value"].Value.Replace("''", "'");
                }
                // NULL <> '' is not true either: a row whose field is empty is left out
                if (objQuery.Groups["field"].Success && (objDataRow[objQuery.Groups["field"].Value] as string ?? "") == "")
                {
                    continue;
                }
                Table.Rows.Add(objDataRow);
                iAdded++;
            }
            return iAdded;
        }

        public void Dispose()
        {
        }
    }
}
