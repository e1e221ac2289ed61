/*
 * Wraps the Artwork Producer web service for graphic elements. Each public method logs a Begin
 * entry, checks its main input, calls the shared ALArtworkProducerWS proxy and returns the
 * service's error XML, where null means no error. The constructor must run first because it builds
 * the one request header and proxy that every call reuses. Empty input never reaches the service:
 * an error is appended to the facade's single ALErrorCommon and its collection XML is returned.
 * The create and update paths stamp the element XML with the local time and current user before
 * sending it. The End log entry is written in a finally block, so it appears even when an
 * exception propagates.
 */
using System;




using System.Text;
using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALArtworkProducerWS;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    /// <summary>
    /// This class contains all the functions that are part of Graphic Element facade in Artwork Producer
    /// </summary>
    public class GraphicElementFacade : BaseFacade
    {
        /// <summary>
        /// Carries session, user, tenant and language to the service; it is built once in the
        /// constructor and attached to the proxy, so every call through this facade sends the same
        /// identity.
        /// </summary>
        private ALServiceHeader RequestHeader;
        /// <summary>
        /// Single proxy instance shared by all methods; its header and Url are set only in the
        /// constructor.
        /// </summary>
        private ALArtworkProducerWS ALArtProducerWSObj;
        /// <summary>
        /// One error collector per facade instance, reused by every validation branch; each branch
        /// returns ErrorCollectionXML right after calling AppendError.
        /// </summary>
        private ALErrorCommon objError;
        private string m_WidgetName;
        public string WidgetName
        {
            get { return m_WidgetName; }
            set { m_WidgetName = value; }
        }
        /// <summary>
        /// Convert.ToUInt64 turns a null SessionID or UserID into 0 and throws FormatException or
        /// OverflowException for text that is not an unsigned 64-bit number, so the facade cannot
        /// be built with non-numeric IDs.
        /// </summary>
        public GraphicElementFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID,UserID,TenantName,CurrentLanguage)
        {
            RequestHeader = new ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            // The Url is read once here and later calls never refresh it.
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");
            objError = new ALErrorCommon();
        }

        /// <summary>
        /// Forwards the source field and relationship arguments to the service unchanged and adds
        /// no creator or timestamp details, unlike the XML-only overload below. GraphicElementID is
        /// read from the XML the service hands back through ref, whether or not ErrorXML is null. A
        /// null or empty GraphicElementXML skips the service and returns the validation error, with
        /// GraphicElementID left null.
        /// </summary>
        public string CreateGraphicElement(string ElementGroupID, string SourceFieldName, string SourceFieldValue, string RelationShipName, ref string GraphicElementXML, out string GraphicElementID)
        {
            string ErrorXML = null;
            GraphicElementID = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "Begin CreateGraphicElement");

                if ((GraphicElementXML != null) && (GraphicElementXML != ""))
                {
                    ErrorXML = ALArtProducerWSObj.CreateGraphicElement(ElementGroupID, SourceFieldName, SourceFieldValue, RelationShipName, ref GraphicElementXML);
                    GraphicElementID = ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");
                }
                else
                {
                    objError.AppendError("APFACADE_GRAPHICELEMENT_CREATEGRAPHICELEMENT_INVALIDINPUT", this.GetType().ToString(), "CreateGraphicElement", null, null);
                    ErrorXML = objError.ErrorCollectionXML;
                    return ErrorXML;
                }

                return ErrorXML;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "End CreateGraphicElement");
            }
        }

        /// <summary>
        /// Calls the webservice AL_CreateGraphicElement() to create a new Graphic Element
        /// passing the inputs. Returns the error XML containing the errors that
        /// might have occured in AL_CreateGraphicElement
        /// </summary>
        
        public string CreateGraphicElement(ref string GraphicElementXML, out string GraphicElementID)
        {
            string ErrorXML = null;
            GraphicElementID = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "Begin CreateGraphicElement");

                if (!string.IsNullOrEmpty(GraphicElementXML))
                {

                    // Builds the CREATEDON block from DateTime.Now, so the stamp is in local
                    // server time with unpadded numbers; for example, 5 March at 09:07:03 gives
                    // DAY 5, MONTH 3, HOUR 9, MINUTE 7, SECOND 3.
                    StringBuilder sbCreatorDetails = new StringBuilder();
                    sbCreatorDetails.Append("<CREATEDON>");
                    sbCreatorDetails.Append("<DAY>");
                    sbCreatorDetails.Append(DateTime.Now.Day);
                    sbCreatorDetails.Append("</DAY>");
                    sbCreatorDetails.Append("<MONTH>");
                    sbCreatorDetails.Append(DateTime.Now.Month);
                    sbCreatorDetails.Append("</MONTH>");
                    sbCreatorDetails.Append("<YEAR>");
                    sbCreatorDetails.Append(DateTime.Now.Year);
                    sbCreatorDetails.Append("</YEAR>");
                    sbCreatorDetails.Append("<HOUR>");
                    sbCreatorDetails.Append(DateTime.Now.Hour);
                    sbCreatorDetails.Append("</HOUR>");
                    sbCreatorDetails.Append("<MINUTE>");
                    sbCreatorDetails.Append(DateTime.Now.Minute);
                    sbCreatorDetails.Append("</MINUTE>");
                    sbCreatorDetails.Append("<SECOND>");
                    sbCreatorDetails.Append(DateTime.Now.Second);
                    sbCreatorDetails.Append("</SECOND>");
                    sbCreatorDetails.Append("</CREATEDON>");
                    //Element creator
                    sbCreatorDetails.Append("<GRAPHICELEMENT_CREATOR TYPE='RELATION'>");
                    sbCreatorDetails.Append(UserID);
                    sbCreatorDetails.Append("</GRAPHICELEMENT_CREATOR>");

                    // The stamped fragment is inserted with </GRAPHICELEMENT> as the anchor and
                    // the result replaces GraphicElementXML, so the service, and through ref the
                    // caller, gets the augmented XML rather than the original.
                    GraphicElementXML = ALCommon.InsertBefore(ref GraphicElementXML, "</GRAPHICELEMENT>", ref sbCreatorDetails);

                    ErrorXML = ALArtProducerWSObj.CreateGraphicElement(ref GraphicElementXML);

                    // Unlike the other overload, the ID is extracted only when the service
                    // reported no error, so on failure GraphicElementID stays null.
                    if (ErrorXML == null)
                    {
                        GraphicElementID = ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");
                    }
                    return ErrorXML;
                }
                else
                {
                    objError.AppendError("APFACADE_GRAPHICELEMENT_CREATEGRAPHICELEMENT_INVALIDINPUT", this.GetType().ToString(), "CreateGraphicElement", null, null);
                    ErrorXML = objError.ErrorCollectionXML;
                    return ErrorXML;
                }
                
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "End CreateGraphicElement");
            }
        }

        /// <summary>
        /// Calls the webservice AL_UpdateGraphicElement() to update an existing Graphic Element
        /// passing the inputs. Returns the error XML containing the errors that
        /// might have occured in AL_UpdateGraphicElement
        /// </summary>
        public string UpdateGraphicElement(string PreviousModifierID, ref string GraphicElementXML)
        {
            string ErrorXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "Begin UpdateGraphicElement");

                if (!string.IsNullOrEmpty(GraphicElementXML))
                {

                    // Built the same way as the creation stamp, from DateTime.Now in local time,
                    // but wrapped in MODIFIEDON.
                    StringBuilder sbModifierDetails = new StringBuilder();
                    sbModifierDetails.Append("<MODIFIEDON>");
                    sbModifierDetails.Append("<DAY>");
                    sbModifierDetails.Append(DateTime.Now.Day);
                    sbModifierDetails.Append("</DAY>");
                    sbModifierDetails.Append("<MONTH>");
                    sbModifierDetails.Append(DateTime.Now.Month);
                    sbModifierDetails.Append("</MONTH>");
                    sbModifierDetails.Append("<YEAR>");
                    sbModifierDetails.Append(DateTime.Now.Year);
                    sbModifierDetails.Append("</YEAR>");
                    sbModifierDetails.Append("<HOUR>");
                    sbModifierDetails.Append(DateTime.Now.Hour);
                    sbModifierDetails.Append("</HOUR>");
                    sbModifierDetails.Append("<MINUTE>");
                    sbModifierDetails.Append(DateTime.Now.Minute);
                    sbModifierDetails.Append("</MINUTE>");
                    sbModifierDetails.Append("<SECOND>");
                    sbModifierDetails.Append(DateTime.Now.Second);
                    sbModifierDetails.Append("</SECOND>");
                    sbModifierDetails.Append("</MODIFIEDON>");

                    // A given previous modifier is written first with DISASSOCIATE='TRUE',
                    // followed by the current user; with PreviousModifierID null or empty, only
                    // the current user is added. Example: previous modifier 12 and UserID 40 yield
                    // an entry for 12 flagged for disassociation, then an entry for 40.
                    if (!string.IsNullOrEmpty(PreviousModifierID))
                        sbModifierDetails.AppendFormat("<GRAPHICELEMENT_MODIFIER TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</GRAPHICELEMENT_MODIFIER>", PreviousModifierID);
                    sbModifierDetails.AppendFormat("<GRAPHICELEMENT_MODIFIER TYPE='RELATION'>{0}</GRAPHICELEMENT_MODIFIER>", UserID);

                    GraphicElementXML = ALCommon.InsertBefore(ref GraphicElementXML, "</GRAPHICELEMENT>", ref sbModifierDetails);

                    ErrorXML = ALArtProducerWSObj.UpdateGraphicElement(ref GraphicElementXML);

                    // Success is signalled by returning null; any error XML from the service is
                    // passed back as it is.
                    if (ErrorXML != null)
                    {
                        return ErrorXML;
                    }
                    return null;
                }
                else
                {
                    objError.AppendError("APFACADE_GRAPHICELEMENT_UPDATEGRAPHICELEMENT_INVALIDINPUT", this.GetType().ToString(), "UpdateGraphicElement", null, null);
                    ErrorXML = objError.ErrorCollectionXML;
                    return ErrorXML;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "End UpdateGraphicElement");
            }
        }

        /// <summary>
        /// Calls the webservice AL_GetGraphicElement() to get an existing Graphic Element
        /// passing the inputs. Returns the error XML containing the errors that
        /// might have occured in AL_GetGraphicElement
        /// </summary>
        public string GetGraphicElement(string GraphicElementID, ref string FieldCollectionXML, out string GraphicElementDetailsXML)
        {
            string ErrorXML = null;
            GraphicElementDetailsXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "Begin GetGraphicElement");

                if (!string.IsNullOrEmpty(GraphicElementID))
                {
                    // Convert.ToUInt64 throws for a non-numeric or negative ID, and that exception
                    // reaches the caller instead of being turned into error XML. The details come
                    // back only through the out parameter.
                    ErrorXML = ALArtProducerWSObj.GetGraphicElement(Convert.ToUInt64(GraphicElementID), FieldCollectionXML, out GraphicElementDetailsXML);
                }
                else
                {
                    objError.AppendError("APFACADE_GRAPHICELEMENT_GETGRAPHICELEMENT_INVALIDID", this.GetType().ToString(), "GetGraphicElement", null, null);
                    ErrorXML = objError.ErrorCollectionXML;
                }
                return ErrorXML;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "End GetGraphicElement");
            }
        }

        /// <summary>
        /// Calls the webservice AL_DeleteGraphicElements() to delete the graphic elements whose
        /// ids are passed as a string. Returns the error XML containing the errors that
        /// might have occured in AL_DeleteGraphicElements
        /// </summary>
        public string DeleteGraphicElements(string GraphicElementIDList)
        {
            string ErrorXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "Begin DeleteGraphicElements");

                if (!string.IsNullOrEmpty(GraphicElementIDList))
                {
                    // The ID list string is passed through verbatim; this method does not split or
                    // check its contents.
                    ErrorXML = ALArtProducerWSObj.DeleteGraphicElements(GraphicElementIDList);
                    return ErrorXML;
                }
                else
                {
                    objError.AppendError("APFACADE_GRAPHICELEMENT_DELETEGRAPHICELEMENTS_INVALIDINPUT", this.GetType().ToString(), "DeleteGraphicElements", null, null);
                    ErrorXML = objError.ErrorCollectionXML;
                    return ErrorXML;
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "End DeleteGraphicElements");
            }
        }
        /// <summary>
        /// This method will call the AL_CreateSectionForGraphicElement of ArtworkProducerWS
        /// </summary>
        public string CreateSectionForGraphicElement(string GraphicElementID,out UInt64 SectionID, out string SectionPath)
        {
            string ErrorXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "Begin CreateSectionForGraphicElement");
                // No input check is made here, so a null or empty GraphicElementID goes straight
                // to the service; SectionID and SectionPath are whatever the service assigns.
                ErrorXML = ALArtProducerWSObj.CreateSectionForGraphicElement(GraphicElementID,out SectionID, out SectionPath);
                return ErrorXML;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "GraphicElementFacade.cs", SessionID, "End CreateSectionForGraphicElement");
            }
        }

    }
}
