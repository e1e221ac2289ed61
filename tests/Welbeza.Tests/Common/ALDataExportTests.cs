/*
 * Checks that ALDataExport turns an EXCEL document of SHEET, HEADER and ROW cells into an .xls
 * workbook. The export answers null on success and gives the written path through its out
 * argument. The test reopens the file with NPOI's HSSF reader and checks the sheet, the header and
 * the cells, then removes the file's folder.
 */
using System.IO;
using System.Xml;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Welbeza.Tests
{
    public class ALDataExportTests
    {
        [Fact]
        public void ExportToExcelWritesAnXlsWithHeaderAndNumberCells()
        {
            XmlDocument objDoc = new XmlDocument();
            // Cells are placed by Order. IsNumber='Yes' asks for a numeric cell rather than text.
            objDoc.LoadXml("<EXCEL><SHEET DisplayText='Assets'><HEADER><CELL Order='1' Text='Name'/><CELL Order='2' Text='Size'/></HEADER>"
                + "<ROW><CELL Order='1' Text='logo.png'/><CELL Order='2' Text='12345678901234' IsNumber='Yes'/></ROW></SHEET></EXCEL>");
            string strPath;

            Assert.Null(new ALDataExport(77).ExportToExcel(objDoc, out strPath));

            using (FileStream objStream = File.OpenRead(strPath))
            {
                HSSFWorkbook objBook = new HSSFWorkbook(objStream);
                ISheet objSheet = objBook.GetSheet("Assets");
                ICell objHeader = objSheet.GetRow(0).GetCell(0);
                Assert.Equal("Name", objHeader.StringCellValue);
                Assert.True(objHeader.CellStyle.GetFont(objBook).IsBold);
                Assert.Equal("logo.png", objSheet.GetRow(1).GetCell(0).StringCellValue);
                // All 14 digits survive as a double, and the cell's format is a '#' pattern rather
                // than a general or exponent form.
                Assert.Equal(12345678901234d, objSheet.GetRow(1).GetCell(1).NumericCellValue);
                Assert.Equal("##############", objSheet.GetRow(1).GetCell(1).CellStyle.GetDataFormatString());
            }
            Directory.Delete(Path.GetDirectoryName(strPath), true);
        }
    }
}
