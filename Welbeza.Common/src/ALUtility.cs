/*
 * Turns an XML description of sheets into an Excel workbook through Office interop and declares an
 * abstract base for file-transfer operations. ExportToExcel opens a workbook from a template in
 * the installation directory and adds one worksheet per EXCEL/SHEET node. It writes HEADER cells
 * into row 1 and each ROW node into the following rows, then saves the workbook as an .XLS file in
 * a per-session Temp folder and passes that path back through the out parameter. FileTransferBase
 * keeps session, user, tenant and language values set by its constructor and leaves every transfer
 * operation to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace Welbeza
{
    /// <summary>
    /// WelbeZa class library to provide welbeza methods/objects
    /// </summary>
    public class ALDataExport
    {
        #region Private Variables

        /// <summary>
        /// Used by ExportToExcel as the name of the per-session folder under Temp.
        /// </summary>
        private UInt64 m_SessionID;
        private string m_Version;

        #endregion Private Variables

        #region Public Properties
        public UInt64 SessionID
        {
            get { return m_SessionID; }
            set { m_SessionID = value; }
        }

        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }
        #endregion

        #region Public Members/Methods

        /// <summary>
        /// Leaves Version null; ExportToExcel does not read Version.
        /// </summary>
        public ALDataExport(UInt64 SessionID)
        {
            m_SessionID = SessionID;
        }

        public ALDataExport(UInt64 SessionID, string Version)
        {
            m_Version = Version;
            m_SessionID = SessionID;
        }

        public string ExportToExcel(XmlNode ExcelXMLNode, out string ExcelPath)
        {
            Excel.Application objExcel = null;
            Excel.WorkbookClass objExcelWorkbook = null;
            Excel.Worksheet objExcelSheet = null;
            Excel.Range objHeaderRange = null;
            Excel.Range objDataRange = null;

            XmlNodeList objXMLNLSheet = null;
            XmlNode objHeaderNode = null;
            XmlNode objCellNode = null;
            XmlNodeList objXMLNLCell = null;
            XmlNodeList objXMLNLRow = null;
            string str_SheetName = null;
            int iColIdx = 0;
            // Data rows start at 2 because row 1 holds the header; the counter is reset for each
            // sheet.
            int iRowIdx = 2;
            StringBuilder sb_CellPosition = null;
            StringBuilder sb_FilePath = null;
            UInt64 iUniqueID = 0;
            string str_IsNumeric = null;

            // Maps a zero-based column index to its Excel column letter, with index 0 giving A and
            // index 25 giving Z.
            char[] cAlpha = new char[26] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };
            // Stays null unless every step up to the save succeeds.
            ExcelPath = null;

            try
            {
                objExcel = new Excel.ApplicationClass();
                // The workbook starts as a copy of the template, so the new sheets are added
                // alongside whatever sheets the template already has.
                objExcelWorkbook = objExcel.Workbooks.Add(ALCommon.GetInstallationDir() + "ALOffice2007Template.xls") as Excel.WorkbookClass;

                // The path is relative to ExcelXMLNode, so the caller must pass the parent of the
                // EXCEL element, such as the whole document.
                objXMLNLSheet = ExcelXMLNode.SelectNodes("EXCEL/SHEET");	//NodeList of Sheet nodes

                foreach (XmlNode objSheetNode in objXMLNLSheet)
                {
                    objExcelSheet = objExcelWorkbook.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing) as Excel.Worksheet;

                    str_SheetName = ((XmlElement)objSheetNode).GetAttribute("DisplayText");
                    objExcelSheet.Name = str_SheetName;

                    // Each SHEET is expected to have a HEADER child, because its CELL list is read
                    // without a null check.
                    objHeaderNode = objSheetNode.SelectSingleNode("HEADER");	//Select Header node of the sheet
                    objXMLNLCell = objHeaderNode.SelectNodes("CELL");	//NodeList of Cell elements from header

                    sb_CellPosition = new StringBuilder();

                    //Generate header
                    for (iColIdx = 0; iColIdx < objXMLNLCell.Count; iColIdx++)
                    {
                        // Cells are placed by their Order attribute rather than by document
                        // position, so a CELL with Order='3' goes to column C. Order values
                        // outside 1 to the cell count are never looked up, and a missing order
                        // leaves its column blank.
                        objCellNode = objHeaderNode.SelectSingleNode("CELL[@Order='" + (iColIdx + 1).ToString() + "']");
                        
                        if (objCellNode != null)
                        {
                            sb_CellPosition.Remove(0, sb_CellPosition.Length);

                            if (iColIdx < 26)
                            {
                                sb_CellPosition.AppendFormat("{0}", cAlpha[iColIdx]);
                            }
                            else
                            {
                                // Indexes from 26 upward get two letters. For example, index 27
                                // gives cAlpha[27/26-1]='A' and cAlpha[27%26]='B', so the column
                                // is AB. This form reaches ZZ at index 701.
                                sb_CellPosition.AppendFormat("{0}{1}", cAlpha[iColIdx / 26 - 1], cAlpha[iColIdx % 26]);
                            }

                            // Excel accepts a column letter string as the second Cells index, so
                            // this targets row 1 in the computed column.
                            objHeaderRange = objExcelSheet.Cells[1, sb_CellPosition.ToString()] as Excel.Range;
                            objHeaderRange.Value2 = ((XmlElement)objCellNode).GetAttribute("Text");
                            objHeaderRange.Font.Bold = true;
                            objHeaderRange.WrapText = true;
                        }
                    }
                    
                    objXMLNLRow = objSheetNode.SelectNodes("ROW");	//NodeList of Row elements

                    iRowIdx = 2;

                    //Generate data
                    foreach (XmlNode objRowNode in objXMLNLRow)
                    {
                        objXMLNLCell = objRowNode.SelectNodes("CELL");	//NodeList of Cell elements from data

                        // A fresh builder is made per row, but it is still cleared before each
                        // cell, because one builder serves every cell in the row.
                        sb_CellPosition = new StringBuilder();

                        for (iColIdx = 0; iColIdx < objXMLNLCell.Count; iColIdx++)
                        {
                            objCellNode = objRowNode.SelectSingleNode("CELL[@Order='" + (iColIdx + 1).ToString() + "']");
                            
                            if (objCellNode != null)
                            {
                                sb_CellPosition.Remove(0, sb_CellPosition.Length);

                                if (iColIdx < 26)
                                {
                                    sb_CellPosition.AppendFormat("{0}", cAlpha[iColIdx]);
                                }
                                else
                                {
                                    sb_CellPosition.AppendFormat("{0}{1}", cAlpha[iColIdx / 26 - 1], cAlpha[iColIdx % 26]);
                                }

                                str_IsNumeric = ((XmlElement)objCellNode).GetAttribute("IsNumber");

                                objDataRange = objExcelSheet.Cells[iRowIdx, sb_CellPosition.ToString()] as Excel.Range;
                                // The Text attribute is written as a string, whether or not the
                                // cell is marked numeric.
                                objDataRange.Value2 = ((XmlElement)objCellNode).GetAttribute("Text");
                                objDataRange.WrapText = true;

                                // Only the exact value Yes applies the digit-only number format;
                                // any other value keeps the sheet's default format.
                                if (str_IsNumeric == "Yes")
                                    objDataRange.NumberFormat = "##############";
                            }
                        }

                        iRowIdx++;
                    }
                }

                //To get the unique ID random for creating the excel file
                UniqueID.Read(ref iUniqueID);

                sb_FilePath = new StringBuilder();
                // Builds the folder path directly after GetInstallationDir's result. For SessionID
                // 42 this gives that directory followed by Temp\42, and the folder is created if
                // it is missing.
                sb_FilePath.AppendFormat("{0}Temp\\{1}",ALCommon.GetInstallationDir(),SessionID);
                if (!Directory.Exists(sb_FilePath.ToString()))
                {
                    Directory.CreateDirectory(sb_FilePath.ToString());
                }
                // Appended only after the directory check, so that check and CreateDirectory see
                // the folder and not the file name. With ID 7 the path ends in Temp\42\7.XLS.
                sb_FilePath.AppendFormat(@"\{0}.XLS",iUniqueID);

                // xlExcel8 saves in the Excel 97-2003 binary format, which matches the .XLS
                // extension.
                objExcelWorkbook.SaveAs(sb_FilePath.ToString(), Excel.XlFileFormat.xlExcel8
                    , Type.Missing, Type.Missing, Type.Missing
                    , Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing
                    , Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                objExcel.Quit();
                // The path is set only after SaveAs and Quit return, so a caller never gets the
                // path of a file that was not saved.
                ExcelPath = sb_FilePath.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
           
            // The result always comes back through ExcelPath or as an exception; the return value
            // is always null.
            return null;
        }

        #endregion Public Members/Methods
    }

    public abstract class FileTransferBase
    {
        public string SessionID;
        public string UserID;
        public string TenantName;
        public string CurrentLanguage;
        public abstract string GetFilePath { get; set; }
        public abstract string DownloadFileName { get; set; }
        public abstract bool MultiMachine { get; set; }
        public abstract bool MaintainCopyOnWSMachine { get; set; }
        public abstract string FileTransferServiceName { get; set; }
        public abstract string FileTransferServiceURL { get; set; }

        /// <summary>
        /// Stores the caller's context in public fields, which the abstract operations in
        /// subclasses can read.
        /// </summary>
        public FileTransferBase(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            this.SessionID = SessionID;
            this.UserID = UserID;
            this.TenantName = TenantName;
            this.CurrentLanguage = CurrentLanguage;
        }

        public abstract string GetFile(ref string FileListXML);

        public abstract string GetPreviewFile(ref string FileListXML);

        public abstract string SaveFile(ref string FileListXML);

        public abstract string MoveJob(ref string FileListXML, string MountPoint, string UserName);

        public abstract string SubmitJobToFileConverter(ref string InputXML, string JobPath, string DestinationFilePath);

        public abstract bool IsFolderExists(string FolderPath, string MTOMWSUrl);

        public abstract bool IsFileExists(string FilePath, string FileTransferWebServiceUrl);

        public abstract string GetPendingJobInfo(string MountPoint, string UserName, ref string PendingJobCollection, bool IsAccessible);

        public abstract string GetOriginalFileDetails(string JobPath, ref string JobDetails, bool IsAccessible);

        public abstract string SaveJobAssetInfo(string JobPath, string AssetInfo, bool IsAccessible);

        /// <summary>
        /// Takes its own session, user, tenant and language arguments, which may differ from the
        /// values stored by the constructor.
        /// </summary>
        public abstract string SaveFileToArtworkJobFolder(string SourceFilePath, ref string DestinationFilePath, string FilePresentOn, string SessionID, string UserID, string TenantName, string CurrentLanguage);

        public abstract string SaveFileToMediaServer(string SourceFilePath, ref string DestinationFilePath, string FilePresentOn, string SessionID, string UserID, string TenantName, string CurrentLanguage);

    }
}
