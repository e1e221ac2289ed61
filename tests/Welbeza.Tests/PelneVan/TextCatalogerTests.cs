using System;
using System.IO;
using System.Xml;
using PelneVan;
using Welbeza.Framework;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 005's text cataloguer over a file stored through the object manager: 016 writes the file's NEW searchable-file
    /// alert, one run of TextCatalogerManager (as the service's timer runs it) reads its text with the plug-in that
    /// Welbeza.xml names. It logs in through ALInfrastructureWS, so the web services are served.
    /// </summary>
    [Collection("ALServices")]
    public class TextCatalogerTests : IDisposable
    {
        private const string Tenant = "SampleTenant";
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "tc" + Guid.NewGuid().ToString("N"));

        public TextCatalogerTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Folder, "mount"));
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        private static XmlDocument Create(string EntityXML)
        {
            Operation objOperation = new Operation("ENTITY", "CREATEDATA");
            objOperation.AddParameter("INPUTXML", EntityXML);
            OperationQueue objQueue = new OperationQueue(true);
            objQueue.AddOperation(objOperation);
            string strQueue = objQueue.Xml;
            Assert.Null(new OMInterface(1, "English", Tenant).Execute(ref strQueue));
            XmlDocument objQueueDoc = new XmlDocument();
            objQueueDoc.LoadXml(strQueue);
            return objQueueDoc;
        }

        /// <summary>
        /// Stores the file as an ASSETRENDITION; answers the queue with its ASSETRENDITIONID and FILEID.
        /// </summary>
        private XmlDocument Store(string FileName, string Text)
        {
            File.WriteAllText(Path.Combine(m_Folder, FileName), Text);
            return Create("<ASSETRENDITION><NAME>" + FileName + "</NAME><FILESYSTEM><FILE MountPoint='" + Path.Combine(m_Folder, "mount") +
                "'><FIELDNAME>ACTUALFILE</FIELDNAME><NAME>" + FileName + "</NAME><PATH>" + Path.Combine(m_Folder, FileName) + "</PATH></FILE></FILESYSTEM></ASSETRENDITION>");
        }

        private static XmlNode Find(string EntityName, string FieldName, string Value)
        {
            string strResult = null;
            Assert.Null(new OMInterface(1, "English", Tenant).GetHierarchialData("<SEARCH><TARGETOBJECT>" + EntityName + "</TARGETOBJECT><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                "<TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>" + FieldName + "</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" + Value +
                "</EXPRESSIONVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>", ref strResult));
            XmlDocument objResult = new XmlDocument();
            objResult.LoadXml(strResult);
            return objResult.SelectSingleNode(EntityName + "COLLECTION/" + EntityName);
        }

        /// <summary>
        /// The copy of the file that the run reads goes again, with the folder made for it.
        /// </summary>
        [Fact]
        public void TheTextOfASavedTextFileBecomesItsSearchableFileTextAndTheAlertSucceeds()
        {
            string strFileName = "notes" + Guid.NewGuid().ToString("N") + ".txt";
            string strRenditionID = Store(strFileName, "Quarterly <report> & notes\r\nsecond line").SelectSingleNode("//ASSETRENDITIONID").InnerText;

            new TextCatalogerManager().ProcessSearchableFilesForAllTenants();

            XmlNode objAlert = Find("SEARCHABLE_FILE_ALERT", "OBJECTID", strRenditionID);
            Assert.Equal("SUCCESS", objAlert.SelectSingleNode("STATUS").InnerText);
            XmlNode objText = Find("SEARCHABLE_FILE_TEXT", "FILEID", objAlert.SelectSingleNode("FILEID").InnerText);
            Assert.Equal("Quarterly <report> & notes  second line", objText.SelectSingleNode("FILETEXT").InnerText);
            Assert.Equal(strRenditionID, objText.SelectSingleNode("OBJECTID").InnerText);
            Assert.DoesNotContain(Directory.GetDirectories(ALCommon.GetTempPath()), strFolder => strFolder != m_Folder && File.Exists(Path.Combine(strFolder, strFileName)));
        }

        /// <summary>
        /// A file whose extension has no text processor (an alert made for a .dat file, which 016 does not alert).
        /// </summary>
        [Fact]
        public void AFileWithNoTextProcessorIsMarkedSo()
        {
            XmlDocument objStored = Store("figures.dat", "1 2 3");
            string strRenditionID = objStored.SelectSingleNode("//ASSETRENDITIONID").InnerText;
            string strFileID = objStored.SelectSingleNode("//FILEID").InnerText;
            Create("<SEARCHABLE_FILE_ALERT><FILEID>" + strFileID + "</FILEID><OBJECTID>" + strRenditionID + "</OBJECTID><OBJECTTYPE>ENTITY</OBJECTTYPE>" +
                "<OBJECTNAME>ASSETRENDITION</OBJECTNAME><STATUS>NEW</STATUS><SCHEMAID>0</SCHEMAID><FIELDNAME>ACTUALFILE</FIELDNAME><FILENAME>figures.dat</FILENAME>" +
                "<ONMEDIASERVER>FALSE</ONMEDIASERVER></SEARCHABLE_FILE_ALERT>");

            new TextCatalogerManager().ProcessSearchableFilesForAllTenants();

            Assert.Equal("NO TEXTPROCESSOR", Find("SEARCHABLE_FILE_ALERT", "FILEID", strFileID).SelectSingleNode("STATUS").InnerText);
        }
    }
}
