// The part the renderer stand-ins' restart components (INDESIGNComponent, ILLUSTRATORComponent) share, compiled into
// each: 007's MediaJobEngine.InitiateMediaJobProcess restarts a media job with the component its handler names,
// <Installed Path>ALServices\Bin\<JOBHANDLER>Component.dll; like the renderers (../RendererComponent.cs) it leaves the
// job's ticket (its id, type and session) in <temp>/ArtworkRenderers/<renderer>/<job id>.xml and renders nothing.
using System;
using System.IO;
using System.Security;

namespace Welbeza.MediaProcessors
{
    public abstract class RestartComponent
    {
        private readonly string m_Renderer;

        public ulong UserID { get; set; }
        public ulong SessionID { get; set; }
        public string TenantName { get; set; }

        protected RestartComponent(string Renderer)
        {
            m_Renderer = Renderer;
        }

        /// <summary>
        /// Takes the restarted media job; null when its ticket is written, the error otherwise.
        /// </summary>
        public string StartProcessing(string JobID, string JobType)
        {
            try
            {
                string strFolder = Path.Combine(Path.GetTempPath(), "ArtworkRenderers", m_Renderer);
                Directory.CreateDirectory(strFolder);
                File.WriteAllText(Path.Combine(strFolder, JobID + ".xml"), string.Format("<MEDIAJOB><JOBID>{0}</JOBID><JOBTYPE>{1}</JOBTYPE><TENANTNAME>{2}</TENANTNAME>" +
                    "<USERID>{3}</USERID><SESSIONID>{4}</SESSIONID></MEDIAJOB>", SecurityElement.Escape(JobID), SecurityElement.Escape(JobType), SecurityElement.Escape(TenantName),
                    UserID, SessionID));
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
