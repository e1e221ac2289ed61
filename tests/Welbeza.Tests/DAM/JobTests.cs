/*
 * Tests of the DAM services' back ends, called in process through ALDAMWS as DAMWorld's Admin or
 * as a new user. They cover DAM jobs, catalog jobs handed to a cataloger machine, file formats and
 * XMP facet mappings read for each tenant, file notifications, a user's cataloger preferences and
 * the job error log. Most tests write through the service, then check the stored records with
 * EngineData.Find or the XML the service answers. The caller numbers catalog jobs and file
 * notifications itself with ALCommon.GenerateUniqueID, so a test knows its ids before the call and
 * can find them among other records.
 */
using System;
using System.Xml;
using Welbeza.ALServices;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.DAM
{
    /// <summary>
    /// The back ends of the DAM's services (013) through ALDAMWS in process, as 009-014 call them: DAM jobs, catalog
    /// jobs, file notifications, cataloger preferences and the error log.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Only the world's Admin session, Name and Service are used here.
        /// </summary>
        private readonly DAMWorld m_World = DAMWorld.Get;

        [Fact]
        public void ADAMJobIsCreatedAndItsStatusUpdated()
        {
            string strJobXML = "<DAMJOB><JOBNAME>Checkout</JOBNAME><STATUS>Released</STATUS></DAMJOB>";

            // CreateJob writes the new DAMJOBID back into strJobXML through ref, and the update
            // below names the job by it.
            DAMWorld.Ok(m_World.Service().CreateJob(ref strJobXML));
            string strJobID = DAMWorld.Text(strJobXML, "DAMJOB/DAMJOBID");
            // The update carries the new STATUS with an INPUTXML and COMPLETEDON; the check reads
            // back only STATUS.
            DAMWorld.Ok(m_World.Service().UpdateJob("<DAMJOB><DAMJOBID>" + strJobID + "</DAMJOBID><STATUS>Done</STATUS><INPUTXML><FILES/></INPUTXML><COMPLETEDON>" +
                ALCommon.CurrentDateTimeToXml() + "</COMPLETEDON></DAMJOB>"));

            Assert.Equal("Done", EngineData.Text(EngineData.Find("DAMJOB", "DAMJOBID", strJobID), "*/DAMJOB/STATUS"));
        }

        [Fact]
        public void TheCatalogerBackEndHandsOutAReleasedCatalogJobUntilItIsDone()
        {
            // A machine name made fresh for this test, so the jobs handed to it can be told apart
            // from those of other tests.
            string strMachine = "cataloger-" + Guid.NewGuid().ToString("N");
            ulong ulJobID = 0;
            string strJobsXML = null;
            // The caller sets CATALOGJOBID itself, so the id is known before CreateCatalogJob and
            // can be searched for in the answer.
            ALCommon.GenerateUniqueID(ref ulJobID);
            string strJobXML = "<CATALOGJOB><CATALOGJOBID>" + ulJobID + "</CATALOGJOBID><JOBNAME>Photos</JOBNAME><STATUS>Released</STATUS><TYPEOFJOB>CATALOG</TYPEOFJOB><CATALOGERMACHINEIP>" +
                strMachine + "</CATALOGERMACHINEIP><CATALOGJOB_CREATOR TYPE='RELATION'>" + m_World.Admin.UserID + "</CATALOGJOB_CREATOR></CATALOGJOB>";

            DAMWorld.Ok(m_World.Service().CreateCatalogJob(ref strJobXML));
            DAMWorld.Ok(m_World.Service().GetNewCatalogerJobs(strMachine, false, out strJobsXML));

            XmlDocument objJobsDoc = new XmlDocument();
            objJobsDoc.LoadXml(strJobsXML);
            // Each job handed out is marked with its tenant in a TenantName attribute.
            Assert.Equal(EngineData.Tenant, ((XmlElement)objJobsDoc.SelectSingleNode("CATALOGJOBCOLLECTION/CATALOGJOB[CATALOGJOBID='" + ulJobID + "']")).GetAttribute("TenantName"));

            // Once the job is Completed, it must no longer be handed to the machine; the check
            // searches the raw answer for the id.
            DAMWorld.Ok(m_World.Service().UpdateCatalogJob("<CATALOGJOB><CATALOGJOBID>" + ulJobID + "</CATALOGJOBID><STATUS>Completed</STATUS></CATALOGJOB>"));
            DAMWorld.Ok(m_World.Service().GetNewCatalogerJobs(strMachine, false, out strJobsXML));
            Assert.DoesNotContain(ulJobID.ToString(), strJobsXML);
        }

        [Fact]
        public void TheCatalogerServicesReadEveryTenantsFileFormatsAndXMPFacetMappings()
        {
            // The extension is made from the world's Name, e.g. ".T1a2b3c4d5e", so it is unique to
            // this run; the FILEFORMATID is read from what EngineData.Create answers.
            string strFormatID = EngineData.Text(EngineData.Create("<FILEFORMAT><FILEEXTENSION>." + m_World.Name + "</FILEEXTENSION></FILEFORMAT>"), "FILEFORMATID");
            string strFormatsXML = null;
            string strMappingsXML = null;

            DAMWorld.Ok(m_World.Service().GetAllFileFormats(out strFormatsXML));
            DAMWorld.Ok(m_World.Service().GetTenantwiseXMPFacetConfigXML(out strMappingsXML));

            // Formats are grouped under an element named after each tenant, while the XMP mappings
            // below are grouped under the tenant's name upper-cased.
            Assert.Equal("." + m_World.Name, DAMWorld.Text(strFormatsXML, "TENANTCOLLECTION/" + EngineData.Tenant + "/FILEFORMAT[FILEFORMATID='" + strFormatID + "']/FILEEXTENSION"));
            // The sample tenant's MetadataFacetMapping.xml, under its name
            Assert.Equal("dc:title", DAMWorld.Text(strMappingsXML, "TENANTCOLLECTION/" + EngineData.Tenant.ToUpper() +
                "/MetadataFacetMapping/Solution[@Name='DAM']/FacetToXMP/Facet[@RelationshipName='DIGITALASSET_XMPINFO']/XMP/XMPProperty[@FieldName='TITLE']/@Name"));
        }

        [Fact]
        public void FileNotificationsUnderTheDropBoxAreHandedOutAndThoseWithoutAPathCancelled()
        {
            string strDropBoxXML = null;
            string strJobsXML = null;
            ulong ulListedID = 0, ulLostID = 0;
            ALCommon.GenerateUniqueID(ref ulListedID);
            ALCommon.GenerateUniqueID(ref ulLostID);
            string strListedID = ulListedID.ToString();
            // The caller numbers its notifications, as 014 does
            string strListedXML = "<FILENOTIFICATION><NOTIFICATIONID>" + strListedID + "</NOTIFICATIONID><JOBNAME>Listed</JOBNAME><STATUS>New Job</STATUS><ORIGINALPATH>/var/lib/welbeza/SampleTenant/CatalogerDropBox\\" + m_World.Name + "</ORIGINALPATH></FILENOTIFICATION>";
            // The second notification has an empty ORIGINALPATH; the service must cancel it
            // instead of handing it out.
            string strLostXML = "<FILENOTIFICATION><NOTIFICATIONID>" + ulLostID + "</NOTIFICATIONID><JOBNAME>Lost</JOBNAME><STATUS>Job Arrived</STATUS><ORIGINALPATH></ORIGINALPATH></FILENOTIFICATION>";

            // Reads each tenant's drop box mount point; the listed notification's path lies under
            // the sample tenant's.
            DAMWorld.Ok(m_World.Service().GetAllFileWatcherMountPoints(out strDropBoxXML));
            DAMWorld.Ok(m_World.Service().AddFileNotification(ref strListedXML));
            DAMWorld.Ok(m_World.Service().AddFileNotification(ref strLostXML));
            // Links Admin to the listed notification through USER_FILENOTIFICATION, which the
            // check below reads back.
            DAMWorld.Ok(m_World.Service().AssociateUserWithFileNotification(m_World.Admin.UserID, ulong.Parse(strListedID)));
            // The answer lists the notifications still to handle, each marked with its TenantName;
            // the one without a path is set to Cancelled and left out.
            DAMWorld.Ok(m_World.Service().GetUnProcessedJobs("DAMJOBCOPY", out strJobsXML));

            Assert.Equal("/var/lib/welbeza/SampleTenant/CatalogerDropBox", DAMWorld.Text(strDropBoxXML, "FILEWATCHERCOLLECTION/FILEWATCHER[TENANTNAME='" + EngineData.Tenant + "']/EXTERNALCATALOGERMOUNTPOINT"));
            Assert.Equal(EngineData.Tenant, DAMWorld.Text(strJobsXML, "FILENOTIFICATIONCOLLECTION/FILENOTIFICATION[NOTIFICATIONID='" + strListedID + "']/@TenantName"));
            Assert.Equal(m_World.Admin.UserID.ToString(), EngineData.Text(EngineData.Find("FILENOTIFICATION", "NOTIFICATIONID", strListedID, "USER_FILENOTIFICATION"),
                "*/FILENOTIFICATION/USER_FILENOTIFICATION/USER/USERID"));
            Assert.Equal("Cancelled", EngineData.Text(EngineData.Find("FILENOTIFICATION", "NOTIFICATIONID", ulLostID.ToString()), "*/FILENOTIFICATION/STATUS"));
            Assert.DoesNotContain("<NOTIFICATIONID>" + ulLostID + "</NOTIFICATIONID>", strJobsXML);

            DAMWorld.Ok(m_World.Service().UpdateFileNotification("<FILENOTIFICATION><NOTIFICATIONID>" + strListedID + "</NOTIFICATIONID><STATUS>Done</STATUS></FILENOTIFICATION>"));
            // The notification is first set to Done; DeleteFileNotificationJobs then removes the
            // record, so Find must return none.
            DAMWorld.Ok(m_World.Service().DeleteFileNotificationJobs("<FILENOTIFICATIONCOLLECTION><FILENOTIFICATION><NOTIFICATIONID>" + strListedID + "</NOTIFICATIONID></FILENOTIFICATION></FILENOTIFICATIONCOLLECTION>"));
            Assert.Null(EngineData.Find("FILENOTIFICATION", "NOTIFICATIONID", strListedID).SelectSingleNode("*/FILENOTIFICATION"));
        }

        [Fact]
        public void DeleteFileNotificationJobsAnswersNullOnSuccessAfterAnEarlierCallOfTheEngineFailed()
        {
            // The engine class behind the service, used directly so that two calls go through one
            // instance.
            FileWatcher objWatcher = new FileWatcher(m_World.Admin.UserID, "English", EngineData.Tenant);
            ulong ulID = 0;
            ALCommon.GenerateUniqueID(ref ulID);
            string strXML = "<FILENOTIFICATION><NOTIFICATIONID>" + ulID + "</NOTIFICATIONID><JOBNAME>Deleted</JOBNAME><STATUS>Done</STATUS></FILENOTIFICATION>";

            // Updating a notification that hasn't been added yet must fail and answer an error;
            // the same instance is then used for the delete.
            Assert.NotNull(objWatcher.UpdateFileNotification(strXML));
            DAMWorld.Ok(m_World.Service().AddFileNotification(ref strXML));

            // After that failure, a successful delete on the same instance must answer null, not
            // the earlier error.
            Assert.Null(objWatcher.DeleteFileNotificationJobs("<FILENOTIFICATIONCOLLECTION><FILENOTIFICATION><NOTIFICATIONID>" + ulID + "</NOTIFICATIONID></FILENOTIFICATION></FILENOTIFICATIONCOLLECTION>"));
        }

        [Fact]
        public void TheCatalogerPreferencesOfAUserAreStoredAndRead()
        {
            // A fresh user, so no preferences stored by another test can be read back.
            ALServiceHeader objUser = DAMWorld.NewUser();
            string strPreferencesXML = null;

            // USER_DAMPERSONALISATION with PARENTID='TRUE' ties the preferences to the calling
            // user.
            DAMWorld.Ok(m_World.Service(objUser).UpdateUserDAMPesonalization("<USERDAMPERSONALIZATION><CONFIGURATIONXML><NOTIFYONCOMPLETION>TRUE</NOTIFYONCOMPLETION></CONFIGURATIONXML>" +
                "<USER_DAMPERSONALISATION TYPE='RELATION' PARENTID='TRUE'>" + objUser.UserID + "</USER_DAMPERSONALISATION></USERDAMPERSONALIZATION>"));
            DAMWorld.Ok(m_World.Service(objUser).GetUserCatalogerPreferences(ref strPreferencesXML));

            // The preferences come back nested under the user's record, inside CONFIGURATIONXML.
            Assert.Equal("TRUE", DAMWorld.Text(strPreferencesXML, "USERCOLLECTION/USER/USER_DAMPERSONALISATION/USERDAMPERSONALIZATION/CONFIGURATIONXML/NOTIFYONCOMPLETION"));
        }

        [Fact]
        public void LogErrorStoresTheErrorOfAJobAndAnswersItsID()
        {
            string strJobXML = "<DAMJOB><JOBNAME>Failing</JOBNAME><STATUS>Error</STATUS></DAMJOB>";
            // The error must hang from an existing job, so one is made first and its DAMJOBID is
            // put into DAMJOB_JOBERROR.
            DAMWorld.Ok(m_World.Service().CreateJob(ref strJobXML));
            string strErrorXML = "<JOBERROR><APPLICATIONNAME>CheckoutProcessor</APPLICATIONNAME><ERRORTYPE>ERROR</ERRORTYPE><ERRORMESSAGE><ERROR><MESSAGE>Zip failed</MESSAGE></ERROR></ERRORMESSAGE>" +
                "<DAMJOB_JOBERROR TYPE='RELATION' PARENTID='TRUE'>" + DAMWorld.Text(strJobXML, "DAMJOB/DAMJOBID") + "</DAMJOB_JOBERROR></JOBERROR>";

            // LogError writes the new ERRORID back into strErrorXML through ref.
            DAMWorld.Ok(m_World.Service().LogError(ref strErrorXML));

            string strErrorID = DAMWorld.Text(strErrorXML, "JOBERROR/ERRORID");
            // The job's DAMJOB_JOBERROR relation must lead to the logged error.
            Assert.Equal(strErrorID, EngineData.Text(EngineData.Find("DAMJOB", "DAMJOBID", DAMWorld.Text(strJobXML, "DAMJOB/DAMJOBID"), "DAMJOB_JOBERROR"), "*/DAMJOB/DAMJOB_JOBERROR/JOBERROR/ERRORID"));
        }
    }
}
