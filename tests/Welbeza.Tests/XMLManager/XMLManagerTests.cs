/*
 * The tests give XMLManager a tenant of their own by copying SampleTenant's configuration with its
 * XML mount point pointed at a new temp folder, and Dispose removes both. Each test starts
 * XMLManagers through Begin, saves or deletes fields of Order 7, then commits, rolls back or runs
 * recovery. Load reads a field back through a fresh XMLManager, so each check shows what a later
 * transaction would see. The failing-log cases give the FileSystemManager a log DataManager for a
 * tenant name that was never set up.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Welbeza.DataAccessLayer;
using Welbeza.FileAccessLayer;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 023 XMLManager through its public calls, for a tenant of the test's own: SampleTenant's configuration with the
    /// XML mount point in a temp folder that XMLManager makes. Run with MONO_IOMAP=all: the paths use '\'.
    /// </summary>
    // Folders are deleted through 004's SASMOMDirectory, which asks ALInfrastructureWS for the mount points on this machine
    [Collection("ALServices")]
    public class XMLManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid suffixes give every test its own
        /// tenant and mount folder and keep tests from seeing each other's files.
        /// </summary>
        private readonly string m_Tenant = "XmlTest" + Guid.NewGuid().ToString("N");
        private readonly string m_Mount = Path.Combine(Path.GetTempPath(), "xml" + Guid.NewGuid().ToString("N"));

        public XMLManagerTests()
        {
            XmlDocument objTenantDoc = new XmlDocument();
            // Only XMLMOUNTPOINT is changed; the rest of the configuration comes from SampleTenant
            // as it stands.
            objTenantDoc.Load(ALCommon.GetTenantXMLPath("SampleTenant"));
            objTenantDoc.SelectSingleNode("CONFIGURATION/XMLFILESYSTEM/XMLMOUNTPOINT").InnerText = m_Mount;
            // XmlDocument.Save does not create folders, so the new tenant's folder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(ALCommon.GetTenantXMLPath(m_Tenant)));
            objTenantDoc.Save(ALCommon.GetTenantXMLPath(m_Tenant));
        }

        public void Dispose()
        {
            // Recursive deletes remove the copied configuration and everything XMLManager wrote
            // under the mount point.
            Directory.Delete(ALCommon.GetTenantPath(m_Tenant), true);
            Directory.Delete(m_Mount, true);
        }

        /// <summary>
        /// An XMLManager in a transaction of its own, as the object manager would start it; WithoutLog puts its durable
        /// log in a database that cannot be reached.
        /// </summary>
        private XMLManager Begin(bool WithoutLog = false)
        {
            DataManager objDataManager = new DataManager(m_Tenant);
            FileSystemManager objFileSystemManager = new FileSystemManager(1, m_Tenant, false, objDataManager);
            if (WithoutLog)
            {
                // Only the log side is redirected; data still goes through m_Tenant, so the save
                // itself can reach its file while the log row cannot be written.
                objFileSystemManager.LogDataManager = new DataManager("NoTenant" + Guid.NewGuid().ToString("N"));
            }
            // The two managers hold each other, and the link is set before Init so the pair is
            // complete when XMLManager is initialised.
            objDataManager.FileSystemManager = objFileSystemManager;
            XMLManager objXMLManager = new XMLManager(1, "English", m_Tenant);
            objXMLManager.Init(objDataManager);
            return objXMLManager;
        }

        private string Load(string FieldName)
        {
            string strData = null;
            // A null return means success here, as in every call these tests assert Null on.
            Assert.Null(Begin().Load("Order", 7, FieldName, out strData));
            // Trimming ignores whitespace around the stored XML; a field emptied by a blank save
            // reads back as null and stays null.
            return strData == null ? null : strData.Trim();
        }

        [Fact]
        public void ACommittedSaveStaysAndARolledBackUpdateAndDeleteComeBack()
        {
            XMLManager objFirst = Begin();
            Assert.Null(objFirst.Save("Order", 7, "Notes", "<NOTES>one</NOTES>"));
            Assert.Null(objFirst.Save("Order", 7, "Terms", "<TERMS>net 30</TERMS>"));
            Assert.Null(objFirst.CommitXMLOperations());
            // Under the mount point as the tenant names it (MONO_IOMAP would find an upper-cased copy too)
            Assert.Contains(Path.GetFileName(m_Mount), Directory.GetDirectories(Path.GetTempPath()).Select(Path.GetFileName));

            XMLManager objSecond = Begin();
            Assert.Null(objSecond.Save("Order", 7, "Notes", "<NOTES>two</NOTES>"));
            // Saving an empty string removes the field: Load("Terms") answers null while the
            // transaction is still open.
            Assert.Null(objSecond.Save("Order", 7, "Terms", ""));
            Assert.Equal("<NOTES>two</NOTES>", Load("Notes"));
            Assert.Null(Load("Terms"));
            Assert.Null(objSecond.RollbackXMLOperations());

            Assert.Equal("<NOTES>one</NOTES>", Load("Notes"));
            Assert.Equal("<TERMS>net 30</TERMS>", Load("Terms"));
            // Rollback must also remove the transaction's shadow folder, named by its id.
            Assert.False(Directory.Exists(Path.Combine(m_Mount, "SHADOW_FOLDER", objSecond.TranscationId.ToString())));
        }

        [Fact]
        public void RecoveryKeepsAnInterruptedUpdateAndRestoresAnInterruptedDelete()
        {
            XMLManager objFirst = Begin();
            Assert.Null(objFirst.Save("Order", 7, "Notes", "<NOTES>one</NOTES>"));
            Assert.Null(objFirst.Save("Order", 7, "Terms", "<TERMS>net 30</TERMS>"));
            Assert.Null(objFirst.CommitXMLOperations());

            XMLManager objInterrupted = Begin();
            Assert.Null(objInterrupted.Save("Order", 7, "Notes", "<NOTES>two</NOTES>"));
            Assert.Null(objInterrupted.DeleteXML("Order", 7, "Terms"));
            // The transaction is neither committed nor rolled back, so recovery decides: the
            // updated Notes keeps "two" and the deleted Terms is restored.
            Assert.Null(objInterrupted.HandleInDoubtTransactions("recovered after a restart"));

            Assert.Equal("<NOTES>two</NOTES>", Load("Notes"));
            Assert.Equal("<TERMS>net 30</TERMS>", Load("Terms"));
            Assert.False(Directory.Exists(Path.Combine(m_Mount, "SHADOW_FOLDER", objInterrupted.TranscationId.ToString())));
        }

        [Fact]
        public void ABlankSaveWhoseLogRowCannotBeWrittenLeavesTheFileInPlace()
        {
            XMLManager objFirst = Begin();
            Assert.Null(objFirst.Save("Order", 7, "Terms", "<TERMS>net 30</TERMS>"));
            Assert.Null(objFirst.CommitXMLOperations());

            // A non-null result reports the failed log write, and the committed Terms file must
            // still read "net 30".
            Assert.NotNull(Begin(true).Save("Order", 7, "Terms", ""));

            Assert.Equal("<TERMS>net 30</TERMS>", Load("Terms"));
        }

        [Fact]
        public void ADeleteWhoseLogRowCannotBeWrittenLeavesTheFileInPlace()
        {
            XMLManager objFirst = Begin();
            Assert.Null(objFirst.Save("Order", 7, "Terms", "<TERMS>net 30</TERMS>"));
            Assert.Null(objFirst.CommitXMLOperations());

            Assert.NotNull(Begin(true).DeleteXML("Order", 7, "Terms"));

            Assert.Equal("<TERMS>net 30</TERMS>", Load("Terms"));
        }
    }
}
