// The part the two renderer stand-ins (IllustratorComponent, InDesignComponent) share: it takes a media job as 007's
// MediaJobEngine starts it and leaves its ticket (the job's ids, type and session) in the renderer's job folder,
// <temp>/ArtworkRenderers/<renderer>/<job id>.xml; it renders nothing, and the job stays as the engine stamped it.
using System;
using System.IO;
using System.Security;

namespace Welbeza.MediaProcessors
{
    public abstract class RendererComponent
    {
        private readonly string m_Renderer;

        public ulong UserID { get; set; }
        public ulong SessionID { get; set; }
        public string TenantName { get; set; }
        public string Language { get; set; }
        public string SolutionName { get; set; }

        protected RendererComponent(string Renderer)
        {
            m_Renderer = Renderer;
        }

        /// <summary>
        /// Takes the media job; null when its ticket is written, the error otherwise.
        /// </summary>
        public string StartProcessing(string FormatID, string ArtworkID, string JobID, string JobType, string JobSubType)
        {
            try
            {
                string strFolder = Path.Combine(Path.GetTempPath(), "ArtworkRenderers", m_Renderer);
                Directory.CreateDirectory(strFolder);
                File.WriteAllText(Path.Combine(strFolder, JobID + ".xml"), string.Format("<MEDIAJOB><JOBID>{0}</JOBID><JOBTYPE>{1}</JOBTYPE><JOBSUBTYPE>{2}</JOBSUBTYPE>" +
                    "<FORMATID>{3}</FORMATID><ARTWORKID>{4}</ARTWORKID><TENANTNAME>{5}</TENANTNAME><USERID>{6}</USERID><SESSIONID>{7}</SESSIONID><SOLUTIONNAME>{8}</SOLUTIONNAME></MEDIAJOB>",
                    SecurityElement.Escape(JobID), SecurityElement.Escape(JobType), SecurityElement.Escape(JobSubType), SecurityElement.Escape(FormatID), SecurityElement.Escape(ArtworkID),
                    SecurityElement.Escape(TenantName), UserID, SessionID, SecurityElement.Escape(SolutionName)));
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
