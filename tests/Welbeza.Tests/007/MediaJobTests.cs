using System.IO;
using Welbeza.Solutions.Facade.ArtworkProducerFacade;
using Xunit;

namespace Welbeza.Tests.Artwork
{
    [Collection("ALServices")]
    public class MediaJobTests
    {
        private readonly ArtworkWorld m_World = ArtworkWorld.Get;

        /// <summary>
        /// J14: a media job is stamped for an artwork, which starts the InDesign renderer component the tenant names for
        /// the handler; its status is read, and it is cancelled.
        /// </summary>
        [Fact]
        public void AMediaJobIsStampedStartsItsRendererAndIsCancelled()
        {
            MediaJobFacade objFacade = m_World.Facade(new MediaJobFacade(m_World.SessionID, m_World.UserID, "SampleTenant", "English"));
            string strArtworkID = m_World.NewArtwork("Proof"), strStatus = null;
            string strJobXML = "<MEDIAJOB><JOBNAME>Proof Job</JOBNAME><JOBTYPE>PREVIEW GENERATION JOB</JOBTYPE><JOBHANDLER>INDESIGN</JOBHANDLER><JOBSTATUS>New</JOBSTATUS>" +
                "<MEDIAJOB_CREATOR TYPE='RELATION'>" + m_World.UserID + "</MEDIAJOB_CREATOR><ARTWORK_MEDIAJOB TYPE='RELATION'>" + strArtworkID + "</ARTWORK_MEDIAJOB></MEDIAJOB>";

            ArtworkWorld.Ok(objFacade.StampMediaJob(m_World.FormatID, strArtworkID, ref strJobXML));
            string strJobID = ArtworkWorld.Text(strJobXML, "MEDIAJOB/JOBID");
            Assert.Equal(strArtworkID, ArtworkWorld.Text(File.ReadAllText(Path.Combine(Path.GetTempPath(), "ArtworkRenderers", "InDesign", strJobID + ".xml")), "MEDIAJOB/ARTWORKID"));
            ArtworkWorld.Ok(objFacade.GetMediaJobStatus(strJobID, ref strStatus));
            Assert.Equal("New", strStatus);
            ArtworkWorld.Ok(objFacade.CancelMediaJob(strJobID));
            ArtworkWorld.Ok(objFacade.GetMediaJobStatus(strJobID, ref strStatus));
            Assert.Equal("Cancel", strStatus);
        }
    }
}
