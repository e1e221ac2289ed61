using System;
using System.IO;
using Welbeza.Services.Engines.ArtworkProducerEngine;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class MediaJobTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// A media job stamped for a new artwork (MediaJobFacade.StampMediaJob), which starts the InDesign renderer
        /// component the tenant names for the handler; answers its id.
        /// </summary>
        private string StampedJob(MediaJobFacade Facade, out string ArtworkID)
        {
            ArtworkID = m_World.NewArtwork("Proof");
            string strJobXML = "<MEDIAJOB><JOBNAME>Proof Job</JOBNAME><JOBTYPE>PREVIEW GENERATION JOB</JOBTYPE><JOBHANDLER>INDESIGN</JOBHANDLER><JOBSTATUS>New</JOBSTATUS>" +
                "<MEDIAJOB_CREATOR TYPE='RELATION'>" + m_World.UserID + "</MEDIAJOB_CREATOR><ARTWORK_MEDIAJOB TYPE='RELATION'>" + ArtworkID + "</ARTWORK_MEDIAJOB></MEDIAJOB>";
            ArtworkWorld.Ok(Facade.StampMediaJob(m_World.FormatID, ArtworkID, ref strJobXML));
            return ArtworkWorld.Text(strJobXML, "MEDIAJOB/JOBID");
        }

        /// <summary>
        /// A media job is stamped for an artwork, which starts its renderer; its status is read, and it is cancelled.
        /// </summary>
        [Fact]
        public void AMediaJobIsStampedStartsItsRendererAndIsCancelled()
        {
            MediaJobFacade objFacade = m_World.Facade(new MediaJobFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strArtworkID, strStatus = null;
            string strJobID = StampedJob(objFacade, out strArtworkID);

            Assert.Equal(strArtworkID, ArtworkWorld.Text(File.ReadAllText(Path.Combine(Path.GetTempPath(), "ArtworkRenderers", "InDesign", strJobID + ".xml")), "MEDIAJOB/ARTWORKID"));
            ArtworkWorld.Ok(objFacade.GetMediaJobStatus(strJobID, ref strStatus));
            Assert.Equal("New", strStatus);
            ArtworkWorld.Ok(objFacade.CancelMediaJob(strJobID));
            ArtworkWorld.Ok(objFacade.GetMediaJobStatus(strJobID, ref strStatus));
            Assert.Equal("Cancel", strStatus);
        }

        /// <summary>
        /// The media job watcher's part (the engine's calls, as a library caller makes them): a job still in progress
        /// is retried up to the tenant's RETRYCOUNT (AdDirect_Configuration.xml, 3), then marked ERROR; a job restarted
        /// goes to its handler's component (INDESIGNComponent.dll) and is Done.
        /// </summary>
        [Fact]
        public void AnInProgressMediaJobIsRetriedThenMarkedErrorAndARestartedOneIsDone()
        {
            MediaJobFacade objFacade = m_World.Facade(new MediaJobFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            MediaJobEngine objEngine = new MediaJobEngine(ulong.Parse(m_World.SessionID), ulong.Parse(m_World.UserID), "English", "SampleTenant");
            string strArtworkID, strStatus = null;
            string strJobID = StampedJob(objFacade, out strArtworkID);

            for (int i = 0; i < 3; i++)
            {
                ArtworkWorld.Ok(objEngine.UpdateMediaJobStatusForInProgressJobs(strJobID, "In Progress", DateTime.Now));
                ArtworkWorld.Ok(objFacade.GetMediaJobStatus(strJobID, ref strStatus));
                Assert.Equal(i < 2 ? "In Progress" : "ERROR", strStatus);
            }
            Assert.Equal("3", EngineData.Text(EngineData.Find("MEDIAJOB", "JOBID", strJobID), "*/MEDIAJOB/JOBRETRYCOUNT"));

            strJobID = StampedJob(objFacade, out strArtworkID);
            ArtworkWorld.Ok(objEngine.InitiateMediaJobProcess(strJobID));
            ArtworkWorld.Ok(objFacade.GetMediaJobStatus(strJobID, ref strStatus));
            Assert.Equal("Done", strStatus);
        }

        /// <summary>
        /// A media job whose handler has no component fails to start: it is marked Error and the failure comes back as
        /// error XML.
        /// </summary>
        [Fact]
        public void AMediaJobWithoutItsComponentIsMarkedErrorAndAnswersTheFailure()
        {
            MediaJobEngine objEngine = new MediaJobEngine(ulong.Parse(m_World.SessionID), ulong.Parse(m_World.UserID), "English", "SampleTenant");
            string strJobID = EngineData.Text(EngineData.Create("<MEDIAJOB><JOBNAME>Orphan Job</JOBNAME><JOBTYPE>PREVIEW GENERATION JOB</JOBTYPE><JOBHANDLER>NOSUCHHANDLER</JOBHANDLER>" +
                "<JOBSTATUS>New</JOBSTATUS></MEDIAJOB>"), "JOBID");

            Assert.Contains("APENGINE_MEDIAJOB_INITIATEMEDIAJOBPROCESS_EXCEPTION", objEngine.InitiateMediaJobProcess(strJobID));
            Assert.Equal("Error", EngineData.Text(EngineData.Find("MEDIAJOB", "JOBID", strJobID), "*/MEDIAJOB/JOBSTATUS"));
        }
    }
}
