using System;
using System.IO;
using System.Xml;
using Welbeza.Framework;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 016 FileSystemManager as the object manager drives it, on the sample tenant's database, storing into a mount
    /// point of the test's own (the FILE's MountPoint). Run with MONO_IOMAP=all: the paths use '\'.
    /// </summary>
    public class FileSystemManagerTests : IDisposable
    {
        private const string Tenant = "SampleTenant";
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "fsm" + Guid.NewGuid().ToString("N"));

        public FileSystemManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Folder, "mount"));
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        private string Rendition(string FileName)
        {
            File.WriteAllText(Path.Combine(m_Folder, FileName), "text of " + FileName);
            return "<ASSETRENDITION><NAME>" + FileName + "</NAME><FILESYSTEM><FILE MountPoint='" + Path.Combine(m_Folder, "mount") + "'><FIELDNAME>ACTUALFILE</FIELDNAME>" +
                "<NAME>" + FileName + "</NAME><PATH>" + Path.Combine(m_Folder, FileName) + "</PATH></FILE></FILESYSTEM></ASSETRENDITION>";
        }

        private static string Execute(string[] EntitiesXML, out XmlDocument QueueDoc)
        {
            OperationQueue objQueue = new OperationQueue(true);
            foreach (string strEntity in EntitiesXML)
            {
                Operation objOperation = new Operation("ENTITY", "CREATEDATA");
                objOperation.AddParameter("INPUTXML", strEntity);
                objQueue.AddOperation(objOperation);
            }
            string strQueue = objQueue.Xml;
            string strError = new OMInterface(1, "English", Tenant).Execute(ref strQueue);
            QueueDoc = new XmlDocument();
            QueueDoc.LoadXml(strQueue);
            return strError;
        }

        [Fact]
        public void AnAssetFileIsStoredWithAnAlertAndALaterQueueThatFailsTakesItsFileAway()
        {
            XmlDocument objQueue = null;
            string strMount = Path.Combine(m_Folder, "mount");

            Assert.Null(Execute(new string[] { Rendition("notes.txt") }, out objQueue));
            string[] strStored = Directory.GetFiles(strMount, "*", SearchOption.AllDirectories);
            Assert.Single(strStored);
            Assert.Equal("text of notes.txt", File.ReadAllText(strStored[0]));

            string strResult = null;
            Assert.Null(new OMInterface(1, "English", Tenant).GetHierarchialData("<SEARCH><TARGETOBJECT>SEARCHABLE_FILE_ALERT</TARGETOBJECT><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                "<TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>OBJECTID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" +
                objQueue.SelectSingleNode("//ASSETRENDITIONID").InnerText + "</EXPRESSIONVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>", ref strResult));
            XmlDocument objAlerts = new XmlDocument();
            objAlerts.LoadXml(strResult);
            Assert.Equal("notes.txt", objAlerts.SelectSingleNode("SEARCHABLE_FILE_ALERTCOLLECTION/SEARCHABLE_FILE_ALERT/FILENAME").InnerText);
            Assert.Equal("NEW", objAlerts.SelectSingleNode("SEARCHABLE_FILE_ALERTCOLLECTION/SEARCHABLE_FILE_ALERT/STATUS").InnerText);

            Assert.NotNull(Execute(new string[] { Rendition("other.txt"), "<NOSUCHENTITY><NAME>x</NAME></NOSUCHENTITY>" }, out objQueue));
            Assert.Equal(strStored, Directory.GetFiles(strMount, "*", SearchOption.AllDirectories));
        }
    }
}
