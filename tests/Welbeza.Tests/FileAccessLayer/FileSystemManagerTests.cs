/*
 * These tests run the file access layer as OMInterface queues reach it: renditions and formats
 * whose FILESYSTEM holds FILE or BINDER elements are created, their source files copied into the
 * test's own mount point, and the results checked on disk, in the ALFS_FILE rows and through
 * GetFiles. Several queues end in an unknown entity so that they fail; the tests then check that
 * the files and rows the queue would have added or removed are as they were before it. Each test
 * has its own temp folder holding the sources and a "mount" directory; the constructor makes it
 * and Dispose deletes it. The last test calls FileSystemManager.RetriveFileSystem directly on a
 * hand-built FILESYSTEM.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Welbeza.DataAccessLayer;
using Welbeza.FileAccessLayer;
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
        /// <summary>
        /// The tenant that every OMInterface and DataManager here opens.
        /// </summary>
        private const string Tenant = "SampleTenant";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a folder of its own.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "fsm" + Guid.NewGuid().ToString("N"));

        public FileSystemManagerTests()
        {
            // The directory given as each FILE's MountPoint, where stored copies land and are
            // counted.
            Directory.CreateDirectory(Path.Combine(m_Folder, "mount"));
        }

        public void Dispose()
        {
            // The recursive delete removes both the sources and the stored copies.
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// Writes the source file, for example "text of notes.txt" for notes.txt, and answers an
        /// ASSETRENDITION whose ACTUALFILE points at it and stores into the test's mount point.
        /// </summary>
        private string Rendition(string FileName)
        {
            File.WriteAllText(Path.Combine(m_Folder, FileName), "text of " + FileName);
            return "<ASSETRENDITION><NAME>" + FileName + "</NAME><FILESYSTEM><FILE MountPoint='" + Path.Combine(m_Folder, "mount") + "'><FIELDNAME>ACTUALFILE</FIELDNAME>" +
                "<NAME>" + FileName + "</NAME><PATH>" + Path.Combine(m_Folder, FileName) + "</PATH></FILE></FILESYSTEM></ASSETRENDITION>";
        }

        /// <summary>
        /// Runs a queue creating each entity of EntitiesXML, after deleting the ASSETRENDITION DeleteID when given.
        /// </summary>
        private static string Execute(string[] EntitiesXML, out XmlDocument QueueDoc, string DeleteID = null)
        {
            OperationQueue objQueue = new OperationQueue(true);
            // The delete is queued ahead of the creates, so a create that fails later in the same
            // queue makes the delete part of the failing queue.
            if (DeleteID != null)
            {
                Operation objDelete = new Operation("ENTITY", "DELETE");
                objDelete.AddParameter("ENTITYID", DeleteID);
                objDelete.AddParameter("ENTITYTYPENAME", "ASSETRENDITION");
                objQueue.AddOperation(objDelete);
            }
            foreach (string strEntity in EntitiesXML)
            {
                Operation objOperation = new Operation("ENTITY", "CREATEDATA");
                objOperation.AddParameter("INPUTXML", strEntity);
                objQueue.AddOperation(objOperation);
            }
            // The queue XML is sent by ref and comes back with the created objects' new ids, which
            // callers read through QueueDoc; the returned string is null when the queue succeeds.
            string strQueue = objQueue.Xml;
            string strError = new OMInterface(1, "English", Tenant).Execute(ref strQueue);
            QueueDoc = new XmlDocument();
            QueueDoc.LoadXml(strQueue);
            return strError;
        }

        /// <summary>
        /// The object's files as the object manager answers them (GetFiles) and its rows in the file store (ALFS_FILE).
        /// </summary>
        private static string Files(string ObjectID)
        {
            // Asks GetFiles for the ACTUALFILE field of the object.
            string strFilesXML = "<FILESYSTEM ObjectID='" + ObjectID + "'><FILE><FIELDNAME>ACTUALFILE</FIELDNAME></FILE></FILESYSTEM>";
            string strRows = null;
            DataManager objStore = new DataManager(Tenant);
            // Filters the ALFS_FILE rows on OBJECTID, so only this object's rows are read.
            Assert.Null(objStore.DataProvider.AddClause("OBJECTID", OMFieldDataType.INTEGER, OMOperator.EQUALTO, ObjectID, OMConjunction.NOTHING));
            Assert.Null(objStore.DataProvider.ReadAllRecord("FILE", "ALFS_FILE", null, ref strRows));
            objStore.DataProvider.Close();
            // Both views go into one string so a single Assert.Equal compares them before and
            // after a queue; a GetFiles error shows as "GetFiles failed" without its text.
            return (new OMInterface(1, "English", Tenant).GetFiles(ref strFilesXML) == null ? "GetFiles: " + strFilesXML : "GetFiles failed") + "; ALFS_FILE: " + strRows;
        }

        [Fact]
        public void ADeletedObjectTakesItsStoredFileAndRowsAlongUnlessItsQueueIsRolledBack()
        {
            XmlDocument objQueue = null;
            string strMount = Path.Combine(m_Folder, "mount");
            Assert.Null(Execute(new string[] { Rendition("gone.txt") }, out objQueue));
            string strID = objQueue.SelectSingleNode("//ASSETRENDITIONID").InnerText;
            // Snapshot of the stored copies and of the file views, taken before the failing queue.
            string[] strStored = Directory.GetFiles(strMount, "*", SearchOption.AllDirectories);
            string strFiles = Files(strID);
            Assert.Contains("gone.txt", strFiles);

            // The delete of the rendition and an unknown entity in one queue: the queue fails, and
            // the stored copy and rows are checked as still there.
            Assert.NotNull(Execute(new string[] { "<NOSUCHENTITY><NAME>x</NAME></NOSUCHENTITY>" }, out objQueue, strID));
            Assert.Equal(strStored, Directory.GetFiles(strMount, "*", SearchOption.AllDirectories));
            Assert.Equal(strFiles, Files(strID));

            OperationQueue objUpdate = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", "UPDATE");
            // Deleting a file named never.txt, which the rendition does not hold, must fail with
            // "File not found".
            objOperation.AddParameter("INPUTXML", "<ASSETRENDITION><ASSETRENDITIONID>" + strID + "</ASSETRENDITIONID><FILESYSTEM><FILE Operation='DELETE'><FIELDNAME>ACTUALFILE</FIELDNAME>" +
                "<NAME>never.txt</NAME></FILE></FILESYSTEM></ASSETRENDITION>");
            objUpdate.AddOperation(objOperation);
            string strUpdate = objUpdate.Xml;
            Assert.Contains("File not found", new OMInterface(1, "English", Tenant).Execute(ref strUpdate));

            // The delete alone now succeeds; afterwards the mount point is empty and GetFiles
            // fails with no ALFS_FILE rows left.
            Assert.Null(Execute(new string[0], out objQueue, strID));
            Assert.Empty(Directory.GetFiles(strMount, "*", SearchOption.AllDirectories));
            Assert.Equal("GetFiles failed; ALFS_FILE: ", Files(strID));
        }

        [Fact]
        public void AnAssetFileIsStoredWithAnAlertAndALaterQueueThatFailsTakesItsFileAway()
        {
            XmlDocument objQueue = null;
            string strMount = Path.Combine(m_Folder, "mount");

            Assert.Null(Execute(new string[] { Rendition("notes.txt") }, out objQueue));
            string[] strStored = Directory.GetFiles(strMount, "*", SearchOption.AllDirectories);
            // Exactly one copy is stored, holding the source's text.
            Assert.Single(strStored);
            Assert.Equal("text of notes.txt", File.ReadAllText(strStored[0]));

            string strResult = null;
            // The alert is looked up by the new rendition's id as its OBJECTID.
            Assert.Null(new OMInterface(1, "English", Tenant).GetHierarchialData("<SEARCH><TARGETOBJECT>SEARCHABLE_FILE_ALERT</TARGETOBJECT><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                "<TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>OBJECTID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>" +
                objQueue.SelectSingleNode("//ASSETRENDITIONID").InnerText + "</EXPRESSIONVALUE></FILTER></FILTERLIST></TARGETENTITY></SEARCH>", ref strResult));
            XmlDocument objAlerts = new XmlDocument();
            objAlerts.LoadXml(strResult);
            Assert.Equal("notes.txt", objAlerts.SelectSingleNode("SEARCHABLE_FILE_ALERTCOLLECTION/SEARCHABLE_FILE_ALERT/FILENAME").InnerText);
            Assert.Equal("NEW", objAlerts.SelectSingleNode("SEARCHABLE_FILE_ALERTCOLLECTION/SEARCHABLE_FILE_ALERT/STATUS").InnerText);

            // A new rendition and an unknown entity in one queue: the queue fails, and the mount
            // point holds only the earlier copy, so other.txt's copy is taken away.
            Assert.NotNull(Execute(new string[] { Rendition("other.txt"), "<NOSUCHENTITY><NAME>x</NAME></NOSUCHENTITY>" }, out objQueue));
            Assert.Equal(strStored, Directory.GetFiles(strMount, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void TwoFieldsHoldingFilesOfOneNameEachKeepTheirOwn()
        {
            XmlDocument objQueue = null;
            string strFiles = "";
            // Both fields store a file named layout.txt, each from a source with its own text.
            foreach (string strField in new string[] { "ORIGINALFILE", "PREVIEWFILE" })
            {
                File.WriteAllText(Path.Combine(m_Folder, strField), "text of " + strField);
                strFiles += "<FILE MountPoint='" + Path.Combine(m_Folder, "mount") + "'><FIELDNAME>" + strField + "</FIELDNAME><NAME>layout.txt</NAME><PATH>" +
                    Path.Combine(m_Folder, strField) + "</PATH></FILE>";
            }
            Assert.Null(Execute(new string[] { "<FORMAT><FORMATNAME>Two files</FORMATNAME><FILESYSTEM>" + strFiles + "</FILESYSTEM></FORMAT>" }, out objQueue));

            foreach (string strField in new string[] { "ORIGINALFILE", "PREVIEWFILE" })
            {
                // Each field is asked for on its own with FileRequired='YES', so the PATH answered
                // is that field's stored file.
                string strFilesXML = "<FILESYSTEM ObjectID='" + objQueue.SelectSingleNode("//FORMATID").InnerText + "'><FILE FileRequired='YES'><FIELDNAME>" + strField + "</FIELDNAME></FILE></FILESYSTEM>";
                Assert.Null(new OMInterface(1, "English", Tenant).GetFiles(ref strFilesXML));
                XmlDocument objFiles = new XmlDocument();
                objFiles.LoadXml(strFilesXML);
                // Each field's file keeps its own text, so neither copy overwrote the other.
                Assert.Equal("text of " + strField, File.ReadAllText(objFiles.SelectSingleNode("//PATH").InnerText));
            }
        }

        /// <summary>
        /// A format made with two binders, only the second giving its file a SEQUENCEORDER, stores both binders' files.
        /// </summary>
        [Fact]
        public void ABinderWithoutSequenceOrdersIsNumberedBesideOneThatHasThem()
        {
            XmlDocument objQueue = null;
            string strBinders = "";
            foreach (string strField in new string[] { "ADDITIONALFILES", "TAGDETAILS" })
            {
                File.WriteAllText(Path.Combine(m_Folder, strField), "text of " + strField);
                // Only TAGDETAILS gives its file a SEQUENCEORDER; ADDITIONALFILES has none.
                strBinders += "<BINDER><FIELDNAME>" + strField + "</FIELDNAME><NAME>" + strField + "</NAME><FILE MountPoint='" + Path.Combine(m_Folder, "mount") + "'><FIELDNAME>" + strField +
                    "</FIELDNAME><NAME>a.txt</NAME><PATH>" + Path.Combine(m_Folder, strField) + "</PATH>" + (strField == "TAGDETAILS" ? "<SEQUENCEORDER>1</SEQUENCEORDER>" : "") + "</FILE></BINDER>";
            }
            Assert.Null(Execute(new string[] { "<FORMAT><FORMATNAME>Two binders</FORMATNAME><FILESYSTEM>" + strBinders + "</FILESYSTEM></FORMAT>" }, out objQueue));
            // Both binders' files are stored, two copies in all.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(m_Folder, "mount"), "*", SearchOption.AllDirectories).Length);
        }

        /// <summary>
        /// Two binders' files retrieved into the outbox land each under its own binder's field folder.
        /// </summary>
        [Fact]
        public void EachRetrievedBinderFileLandsUnderItsOwnFieldFolder()
        {
            string[] strFields = { "ADDITIONALFILES", "TAGDETAILS" };
            string strFilesXML = "<FILESYSTEM>";
            for (int i = 0; i < strFields.Length; i++)
            {
                // The sources are written as m_Folder/0 and m_Folder/1, matching each file's
                // FILEID under the PATH m_Folder given below.
                File.WriteAllText(Path.Combine(m_Folder, i.ToString()), "text of " + strFields[i]);
                strFilesXML += "<BINDER><NAME>" + strFields[i] + "</NAME><FIELDNAME>" + strFields[i] + "</FIELDNAME><FILE><NAME>a.txt</NAME><SEQUENCEORDER>1</SEQUENCEORDER><FILEID>" + i +
                    "</FILEID><PATH>" + m_Folder + "</PATH></FILE></BINDER>";
            }
            strFilesXML += "</FILESYSTEM>";
            // RetriveFileSystem rewrites each FILE's PATH to the place it copied the file to.
            Assert.Null(new FileSystemManager(1, Tenant, false, new DataManager(Tenant)).RetriveFileSystem(new StringCollection(), new StringCollection(), ref strFilesXML));

            XmlDocument objFiles = new XmlDocument();
            objFiles.LoadXml(strFilesXML);
            string strFirst = objFiles.SelectSingleNode("//BINDER[1]/FILE/PATH").InnerText, strSecond = objFiles.SelectSingleNode("//BINDER[2]/FILE/PATH").InnerText;
            Assert.Equal(strFirst.Replace("ADDITIONALFILES", "TAGDETAILS"), strSecond);
            Assert.Equal("text of ADDITIONALFILES", File.ReadAllText(strFirst));
            Assert.Equal("text of TAGDETAILS", File.ReadAllText(strSecond));
        }
    }
}
