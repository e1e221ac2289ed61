/*
 * Wraps the remote artwork producer web service for artwork jobs so that callers never deal with
 * the proxy directly. Each constructor builds a service header from the session, user, tenant and
 * language, attaches it to a new proxy, and points the proxy at a URL looked up from
 * configuration. The get, create and update methods each forward one call with their XML and write
 * "Begin"/"End" log lines around it. Batch creation chains several stages: the service call,
 * writing the returned artwork list to a file in the job's folder, marking the job modified
 * through UpdateArtworkJob, and queuing a media processor request. Each stage runs only if the one
 * before it returned null or empty. Exceptions are rethrown after the "End" log entry is written
 * in finally.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Web.UI;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public class ArtworkJobFacade : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        // create object for web reference
        Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;

        /// <summary>
        /// The web service proxy that every method in this class calls; it carries RequestHeader
        /// and the configured URL for the lifetime of the facade.
        /// </summary>
        Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS ALArtProducerWSObj;

        Welbeza.ALErrorCommon objError;

        /// <summary>
        /// Constructor for ArtworkJob by passing following parameters
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        public ArtworkJobFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            // Get web service URL from configuration;
            RequestHeader = new WebServices.ALArtworkProducerWS.ALServiceHeader();
            // Convert.ToUInt64 turns a null string into 0, throws FormatException on empty or
            // non-numeric text, and throws OverflowException on negative values, so a bad session
            // or user ID fails here at construction.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            ALArtProducerWSObj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
            // The header object is attached here rather than per call, so every proxy call made by
            // this instance sends the same session, user, tenant and language.
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new Welbeza.ALErrorCommon();
        }

        /// <summary>
        /// Same setup as the four-argument constructor; the extra SolutionName goes to the base and
        /// later fills the SOLUTIONNAME element of the media request in CreateBatchArtworks.
        /// </summary>
        public ArtworkJobFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
            // Get web service URL from configuration;
            RequestHeader = new WebServices.ALArtworkProducerWS.ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            ALArtProducerWSObj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new Welbeza.ALErrorCommon();
        }

        public string GetArtworkJob(UInt64 JobID, string FieldCollectionXML, out string JobDetailsXML)
        {
            string retVal = null;
            // The out parameter is set before the try, so it already has a value before the proxy
            // call fills it in.
            JobDetailsXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJobFacade.cs", SessionID, "Begin GetArtworkJob");

                // The service returns its result string and fills JobDetailsXML; both are passed
                // back unchanged.
                retVal = ALArtProducerWSObj.GetArtworkJob(JobID, FieldCollectionXML, out JobDetailsXML);

                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJobFacade.cs", SessionID, "End GetArtworkJob");
            }
        }

        /// <summary>
        /// Used to Create batch artworks
        /// </summary>
        /// <param name="ArtworkCollectionXML"></param>
        /// <returns></returns>
        public string CreateBatchArtworks(string JobID, ref string ArtworkCollectionXML)
        {
            string retVal = null;
            string ArtworkXMLPath = null;
            string JobPath = null;
            string JobDetailsXML = null;
            StringBuilder sArtworkJobXML = null;
            StringBuilder sRequestInput = null;

            Welbeza.MediaRequestRouter requestRouter = null;
            ArtworkProducerFacade ArtworkProducerFacadeObject = null;
            
            try
            {
                // ArtworkCollectionXML is passed by ref, so the service may rewrite it, and that
                // rewritten text is what gets saved to disk and returned to the caller.
                retVal = ALArtProducerWSObj.CreateBatchArtworks(JobID, ref ArtworkCollectionXML);

                // The remaining stages run only when the service returns null or empty; any other
                // value is returned as is, and nothing is written.
                if (string.IsNullOrEmpty(retVal))
                {
                    // A separate ArtworkProducerFacade is built from the same session values, only
                    // to resolve the job's folder.
                    ArtworkProducerFacadeObject = new ArtworkProducerFacade(SessionID, UserID, TenantName, CurrentLanguage);

                    // write xml with list of artwork ids
                    JobPath = ArtworkProducerFacadeObject.GetArtworkJobPath(JobID);
                    // The file name is fixed, so a second batch run for the same job overwrites
                    // the earlier list, since File.WriteAllText replaces existing content.
                    ArtworkXMLPath = JobPath + "\\BatchArtworkGeneration.xml";
                    File.WriteAllText(ArtworkXMLPath, ArtworkCollectionXML);

                    // Update Artwork Job output node
                    sArtworkJobXML = new StringBuilder(100);
                    // Modified='TRUE' marks this as a partial update. The XML holds only the job
                    // ID and timestamps.
                    sArtworkJobXML.Append("<ARTWORKJOB Modified='TRUE'>");
                    sArtworkJobXML.AppendFormat("<JOBID>{0}</JOBID>", JobID);
                    // Placeholder {0} appears twice, so SUBMITTEDON and MODIFIEDON get the same
                    // timestamp from a single CurrentDateTimeToXml call.
                    sArtworkJobXML.AppendFormat("<SUBMITTEDON>{0}</SUBMITTEDON><MODIFIEDON>{0}</MODIFIEDON></ARTWORKJOB>", Welbeza.ALCommon.CurrentDateTimeToXml());
                    JobDetailsXML = sArtworkJobXML.ToString();

                    // This goes through this class's own UpdateArtworkJob, so the update also gets
                    // Begin/End log lines. A non-empty result stops the chain before the media
                    // request is sent.
                    retVal = UpdateArtworkJob(ref JobDetailsXML);
                    if (string.IsNullOrEmpty(retVal))
                    {
                        // send request to media processor
                        requestRouter = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), CurrentLanguage, "ArtworkProducer");

                        sRequestInput = new StringBuilder(100);
                        sRequestInput.Append("<INPUT>");

                        sRequestInput.Append("<USERID>" + UserID + "</USERID>");
                        sRequestInput.Append("<SESSIONID>" + SessionID + "</SESSIONID>");
                        sRequestInput.Append("<TENANTNAME>" + TenantName + "</TENANTNAME>");
                        sRequestInput.Append("<LANGUAGE>" + CurrentLanguage + "</LANGUAGE>");
                        sRequestInput.Append("<SOLUTIONNAME>" + SolutionName + "</SOLUTIONNAME>");
                        sRequestInput.Append("<ARTWORKJOBID>" + JobID + "</ARTWORKJOBID>");

                        sRequestInput.Append("</INPUT>");

                        // The request type "BATCH_ARTWORK_GENERATION" and the job ID go with the
                        // INPUT XML; the router's result becomes this method's return value.
                        retVal = requestRouter.SendRequestToMediaProcessor(sRequestInput.ToString(), "BATCH_ARTWORK_GENERATION", JobID, null);
                    }
                }

                // Returns the result of the first stage that did not return null or empty, or the
                // router's result if every stage did.
                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJobFacade.cs", SessionID, "End CreateBatchArtworks");
            }
        }

        /// <summary>
        /// Used to Create ArtworkJob
        /// </summary>
        /// <param name="JobDetailsXML"></param>
        /// <returns></returns>
        public string CreateArtworkJob(ref string JobDetailsXML)
        {
            string retVal = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJobFacade.cs", SessionID, "Begin CreateArtworkJob");

                retVal = ALArtProducerWSObj.CreateArtworkJob(ref JobDetailsXML);

                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJobFacade.cs", SessionID, "End CreateArtworkJob");
            }
        }

        /// <summary>
        /// Used to Update ArtworkJob
        /// </summary>
        /// <param name="JobDetailsXML"></param>
        /// <returns></returns>
        public string UpdateArtworkJob(ref string JobDetailsXML)
        {
            string retVal = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJobFacade.cs", SessionID, "Begin UpdateArtworkJob");

                retVal = ALArtProducerWSObj.UpdateArtworkJob(ref JobDetailsXML);

                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkJobFacade.cs", SessionID, "End UpdateArtworkJob");
            }
        }
    }
}
