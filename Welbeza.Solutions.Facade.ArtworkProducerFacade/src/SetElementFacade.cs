/*
 * Wraps the artwork producer web service's set element operations, so callers pass and receive XML
 * strings. The constructor builds one request header from the session, user, tenant and language,
 * and attaches it and the configured service URL to a single proxy that every method reuses.
 * Create and update first stamp the current local time into the set element XML and then forward
 * it. The two read methods forward their arguments. Each method writes a begin and an end log
 * entry around its work.
 */
using System;
using System.Text;
using Welbeza;
using Welbeza.WebServices.ALArtworkProducerWS;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public class SetElementFacade : BaseFacade 
    {
        /// <summary>
        /// Carries the caller's identity on every proxy call; it is built once in the constructor
        /// and not reassigned afterwards.
        /// </summary>
        private ALServiceHeader RequestHeader;
        private ALArtworkProducerWS ALArtProducerWSObj;
        /// <summary>
        /// Shared by all calls on this instance; GetSetElement uses it only when it rejects input
        /// locally instead of calling the service.
        /// </summary>
        private ALErrorCommon objError;

        private string m_WidgetName;
        public string WidgetName
        {
            get { return m_WidgetName; }
            set { m_WidgetName = value; }
        }
        /// <summary>
        ///Initialize class members
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        public SetElementFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            RequestHeader = new ALServiceHeader();
            // Convert.ToUInt64 returns 0 for a null string and throws for text that is not an
            // unsigned number, so a bad session or user ID fails here before the proxy is created.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            // The URL is looked up by service name once, at construction, and the proxy keeps that
            // value for the life of this instance.
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");
            objError = new ALErrorCommon();
        }

        /// <summary>
        /// Creates a new setelement
        /// </summary>
        /// <param name="SetElementXML"></param>
        /// <returns></returns>
        public string CreateSetElement(ref string SetElementXML)
        {
            StringBuilder strCreatedOnXML = new StringBuilder();
            string strResult = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetElementFacade.cs", SessionID, "Begin CreateSetElement");
                // Builds a CREATEDON element from the local clock; numbers are appended without
                // padding, so a time of 9:05:07 becomes HOUR 9, MINUTE 5, SECOND 7.
                strCreatedOnXML.Append("<CREATEDON><DAY>");
                strCreatedOnXML.Append(DateTime.Now.Day);
                strCreatedOnXML.Append("</DAY><MONTH>");
                strCreatedOnXML.Append(DateTime.Now.Month);
                strCreatedOnXML.Append("</MONTH><YEAR>");
                strCreatedOnXML.Append(DateTime.Now.Year);
                strCreatedOnXML.Append("</YEAR><HOUR>");
                strCreatedOnXML.Append(DateTime.Now.Hour);
                strCreatedOnXML.Append("</HOUR><MINUTE>");
                strCreatedOnXML.Append(DateTime.Now.Minute);
                strCreatedOnXML.Append("</MINUTE><SECOND>");
                strCreatedOnXML.Append(DateTime.Now.Second);
                strCreatedOnXML.Append("</SECOND></CREATEDON>");

                // The stamp goes just before the first closing SETELEMENT tag; if that tag is
                // absent, IndexOf gives -1 and Insert throws ArgumentOutOfRangeException, which
                // leaves through the catch block before the service is called.
                SetElementXML = SetElementXML.Insert(SetElementXML.IndexOf("</SETELEMENT>"), strCreatedOnXML.ToString());

                // The ref argument lets the service hand back its own version of the XML, which
                // then replaces the caller's string in place of the stamped input.
                strResult = ALArtProducerWSObj.CreateSetElement(ref SetElementXML);
                return strResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                // Runs on success and on failure alike, so every begin entry in the log gets a
                // matching end entry.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetElementFacade.cs", SessionID, "End CreateSetElement");
            }
        }

        /// <summary>
        /// Modifies the SetElement entity
        /// </summary>
        /// <param name="SetElementXML"></param>
        /// <returns></returns>
        public string UpdateSetElement(ref string SetElementXML)
        {
            StringBuilder strModifiedOnXML = new StringBuilder();
            string strResult = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetElementFacade.cs", SessionID, "Begin UpdateSetElement");
                // Same stamping as in CreateSetElement, but the values are wrapped in a MODIFIEDON
                // element.
                strModifiedOnXML.Append("<MODIFIEDON><DAY>");
                strModifiedOnXML.Append(DateTime.Now.Day);
                strModifiedOnXML.Append("</DAY><MONTH>");
                strModifiedOnXML.Append(DateTime.Now.Month);
                strModifiedOnXML.Append("</MONTH><YEAR>");
                strModifiedOnXML.Append(DateTime.Now.Year);
                strModifiedOnXML.Append("</YEAR><HOUR>");
                strModifiedOnXML.Append(DateTime.Now.Hour);
                strModifiedOnXML.Append("</HOUR><MINUTE>");
                strModifiedOnXML.Append(DateTime.Now.Minute);
                strModifiedOnXML.Append("</MINUTE><SECOND>");
                strModifiedOnXML.Append(DateTime.Now.Second);
                strModifiedOnXML.Append("</SECOND></MODIFIEDON>");

                SetElementXML = SetElementXML.Insert(SetElementXML.IndexOf("</SETELEMENT>"), strModifiedOnXML.ToString());

                strResult = ALArtProducerWSObj.UpdateSetElement(ref SetElementXML);
                return strResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetElementFacade.cs", SessionID, "End UpdateSetElement");
            }
        }

        /// <summary>
        /// Returns a set element
        /// </summary>
        /// <param name="SetElementID"></param>
        /// <param name="FieldCollectionXML"></param>
        /// <param name="SetElementXML"></param>
        /// <returns></returns>
        public string GetSetElement(string SetElementID, string FieldCollectionXML, out string SetElementXML)
        {
            string strResult = null;
            SetElementXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetElementFacade.cs", SessionID, "Begin GetSetElement");
                // Only null or empty is rejected here; any other text must parse as an unsigned
                // 64-bit number, or Convert.ToUInt64 throws and the exception propagates.
                if (!string.IsNullOrEmpty(SetElementID))
                {
                    strResult = ALArtProducerWSObj.GetSetElement(Convert.ToUInt64(SetElementID), FieldCollectionXML, out SetElementXML);
                    return strResult;
                }
                else
                {
                    // Instead of throwing, the invalid ID is reported as error XML in the return
                    // value, and SetElementXML stays null.
                    objError.AppendError("APFACADE_SETELEMENT_GETSETELEMENT_INVALIDID", this.GetType().ToString(), "GetSetElement", null, null);
                    strResult = objError.ErrorCollectionXML;
                    return strResult;
                }                
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetElementFacade.cs", SessionID, "End GetSetElement");
            }
        }

        /// <summary>
        /// Returns one or more set elements
        /// </summary>
        /// <param name="FilterList"></param>
        /// <param name="FieldCollectionXML"></param>
        /// <param name="SetElementXML"></param>
        /// <returns></returns>
        public string GetSetElements(string FilterList, string FieldCollectionXML, out string SetElementXML)
        {
            string strResult = null;
            SetElementXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetElementFacade.cs", SessionID, "Begin GetSetElements");
                // FilterList and FieldCollectionXML go to the service unchanged; no check is made
                // here, so any validation is left to the service.
                strResult = ALArtProducerWSObj.GetSetElements(FilterList, FieldCollectionXML, out SetElementXML);
                return strResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "SetElementFacade.cs", SessionID, "End GetSetElements");
            }
        }
    }
}
