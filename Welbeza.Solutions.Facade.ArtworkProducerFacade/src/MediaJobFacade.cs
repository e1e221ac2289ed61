/*
 * Passes media job requests from the caller to the artwork producer service: stamping a job for a
 * format and an artwork, reading a job's status and cancelling a job, plus listing jobs through
 * the search service. The constructor builds a session header and one shared service proxy, as the
 * campaign facade does. Each method logs its begin and end, returns the service's error XML
 * unchanged, and does no checks or XML changes of its own.
 */
using System;
using Welbeza.WebServices.ALArtworkProducerWS;
using Welbeza.WebServices.ALSearchWS;


namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public class MediaJobFacade : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        /// <summary>
        /// Proxy shared by the stamp, status and cancel calls; it carries RequestHeader with each
        /// request.
        /// </summary>
        private Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS ArtworkProducerWSobj;

        private Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;

        private ALErrorCommon objError;

        /// <summary>
        /// A non-numeric SessionID or UserID makes Convert.ToUInt64 throw, and the catch rethrows
        /// it, so no facade is created.
        /// </summary>
        public MediaJobFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            try
            {
                RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
                RequestHeader.SessionID = Convert.ToUInt64(SessionID);
                RequestHeader.UserID = Convert.ToUInt64(UserID);
                RequestHeader.TenantName = TenantName;
                RequestHeader.Language = CurrentLanguage;
                ArtworkProducerWSobj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
                ArtworkProducerWSobj.ALServiceHeaderValue = RequestHeader;
                ArtworkProducerWSobj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

                objError = new ALErrorCommon();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stamp Single Media Job
        /// </summary>
        /// <param name="FormatID">ID of the Format</param>
        /// <param name="ArtworkID">ID of the Artwork</param>
        /// <param name="JobDetailsXML">Details of the Media Job</param>
        /// <returns></returns>
        public string StampMediaJob(string FormatID, string ArtworkID, ref string JobDetailsXML)
        {
            string strErrorXml = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "MediaJobFacade.cs", this.SessionID, "Begin StampMediaJob");
                // The base class's SolutionName is added to the request; JobDetailsXML carries
                // input in and the service's job details back out.
                strErrorXml = ArtworkProducerWSobj.StampMediaJob(FormatID, ArtworkID, this.SolutionName, ref JobDetailsXML);
                return strErrorXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "MediaJobFacade.cs", this.SessionID, "End StampMediaJob");
            }
        }

        /// <summary>
        /// Get the Status a Media Job
        /// </summary>
        /// <param name="MediaJobID">ID of the Media Job</param>
        /// <param name="MediaJobStatus">Media Job Status XML</param>
        /// <returns></returns>
        public string GetMediaJobStatus(string MediaJobID, ref string MediaJobStatus)
        {
            string strErrorXml = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "MediaJobFacade.cs", this.SessionID, "Begin GetMediaJobStatus");
                // MediaJobStatus is filled by the service through ref; the returned string is
                // error XML, not the status.
                strErrorXml = ArtworkProducerWSobj.GetMediaJobStatus(MediaJobID, ref MediaJobStatus);
                return strErrorXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "MediaJobFacade.cs", this.SessionID, "End GetMediaJobStatus");
            }
        }

        /// <summary>
        /// Get list of Media Jobs based on some Filteration
        /// </summary>
        /// <param name="SearchInputXML"></param>
        /// <param name="SearchOutputXML"></param>
        /// <returns></returns>
        public string GetMediaJobList(string SearchInputXML, ref string SearchOutputXML)
        {
            string strErrorXML = null;
            // A new search proxy is made on each call, and no header or URL is set on it here,
            // unlike ArtworkProducerWSobj.
            Search ALSearchWSObj = new Search();
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "MediaJobFacade.cs", this.SessionID, "Begin GetMediaJobList");
                // The search is not limited to media jobs by this code, so the filter for them
                // must come inside SearchInputXML.
                strErrorXML = ALSearchWSObj.DoSearch(SearchInputXML, ref SearchOutputXML);
                return strErrorXML;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "MediaJobFacade.cs", this.SessionID, "End GetMediaJobList");
            }
        }

        /// <summary>
        /// Cancel a Media Job
        /// </summary>
        /// <param name="MediaJobID"></param>
        /// <returns></returns>
        public string CancelMediaJob(string MediaJobID)
        {
            string strErrorXML = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "MediaJobFacade.cs", this.SessionID, "Begin CancelMediaJob");
                // The job ID is passed unchanged as text; any validation happens in the service.
                strErrorXML = ArtworkProducerWSobj.CancelMediaJob(MediaJobID);
                return strErrorXML;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "MediaJobFacade.cs", this.SessionID, "End CancelMediaJob");
            }
        }
    }
}
