/*
 * Wraps the remote artwork producer web service for text elements. The constructor builds a
 * session header and proxy, the same way as the other artwork facades. Get and list calls parse
 * the string ID to ulong before forwarding it, and clear the out XML whenever the service returns
 * a result string. Create inserts a CREATEDON block before the first closing TEXTELEMENT tag, and
 * update inserts a MODIFIEDON block before every closing TEXTELEMENT tag, before the XML is sent.
 * The delete and combined-element lookup methods reject a null or empty ID with error XML from
 * objError instead of calling the service. Every method writes Begin/End log lines and rethrows
 * exceptions.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public class TextElementFacade : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        // create object for web reference
        Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;

        /// <summary>
        /// The proxy shared by every method here; it carries RequestHeader and the configured URL.
        /// </summary>
        Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS ALArtProducerWSObj;

        /// <summary>
        /// Collects validation errors. Its ErrorCollectionXML is returned in place of a service
        /// result when an input is null or empty.
        /// </summary>
        Welbeza.ALErrorCommon objError;

        /// <summary>
        /// Constructor for TextElement class by passing following parameters
        /// </summary>
        /// <param name="SessionID"></param>
        /// <param name="UserID"></param>
        /// <param name="TenantName"></param>
        /// <param name="CurrentLanguage"></param>
        public TextElementFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            // Get web service URL from configuration;
            RequestHeader = new WebServices.ALArtworkProducerWS.ALServiceHeader();
            // Convert.ToUInt64 maps a null string to 0 but throws on empty, non-numeric or
            // negative text, so bad IDs fail when the facade is created.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;
            ALArtProducerWSObj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new Welbeza.ALErrorCommon();
        }

        /// <summary>
        /// Used to get Information about a text element
        /// </summary>
        /// <param name="TextElementID"></param>
        /// <param name="TextElementXML"></param>
        /// <returns></returns>
        public string GetTextElement(string TextElementID, ref string FieldCollectionXML, out string TextElementXML)
        {
            string retVal = null;
            TextElementXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "Begin GetTextElement");

                // ulong.Parse throws on a null, empty or non-numeric ID, and the catch rethrows
                // it. FieldCollectionXML is passed by value here, even though the parameter is
                // ref.
                retVal = ALArtProducerWSObj.GetTextElement(ulong.Parse(TextElementID), FieldCollectionXML, out TextElementXML);
                if (retVal != null)
                {
                    // When the service returns a result string, any XML it filled in is dropped,
                    // so the caller gets either the XML or the result, never both.
                    TextElementXML = null;
                    return retVal;
                }

                // Null here means the service returned null, and TextElementXML then holds the
                // element data.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "End GetTextElement");
            }
        }

        /// <summary>
        /// Used to Create a text element
        /// </summary>
        /// <param name="InputXML"></param>
        /// <returns></returns>
        public string CreateTextElement(ref string InputXML)
        {
            string retVal = null;
            int nPos;
            StringBuilder sCreateOnXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "Begin CreateTextElement");
                // The date parts are written as plain integers without zero padding; for example,
                // a day of 5 becomes <DAY>5</DAY>.
                sCreateOnXML = new StringBuilder();
                sCreateOnXML.Append("<CREATEDON><DAY>");
                sCreateOnXML.Append(System.DateTime.Now.Day);
                sCreateOnXML.Append("</DAY><MONTH>");
                sCreateOnXML.Append(System.DateTime.Now.Month);
                sCreateOnXML.Append("</MONTH><YEAR>");
                sCreateOnXML.Append(System.DateTime.Now.Year);
                sCreateOnXML.Append("</YEAR><HOUR>");
                sCreateOnXML.Append(System.DateTime.Now.Hour);
                sCreateOnXML.Append("</HOUR><MINUTE>");
                sCreateOnXML.Append(System.DateTime.Now.Minute);
                sCreateOnXML.Append("</MINUTE><SECOND>");
                sCreateOnXML.Append(System.DateTime.Now.Second);
                sCreateOnXML.Append("</SECOND></CREATEDON>");

                // Only the first closing TEXTELEMENT tag gets the CREATEDON block. If the tag is
                // missing, IndexOf gives -1, Insert throws ArgumentOutOfRangeException, and the
                // catch rethrows it.
                nPos = InputXML.IndexOf("</TEXTELEMENT>");
                InputXML = InputXML.Insert(nPos, sCreateOnXML.ToString());

                // InputXML goes by ref with the inserted block, so the caller sees the stamped XML
                // and anything the service writes back.
                retVal = ALArtProducerWSObj.CreateTextElement(ref InputXML);

                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "End CreateTextElement");
            }
        }

        /// <summary>
        /// Used to Update a text element
        /// </summary>
        /// <param name="TextElementXML"></param>
        /// <returns></returns>
        public string UpdateTextElement(ref string TextElementXML)
        {
            string retVal = null;
            int nPos, nStartPos;
            StringBuilder sModifiedOnXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "Begin UpdateTextElement");
                sModifiedOnXML = new StringBuilder();
                sModifiedOnXML.Append("<MODIFIEDON><DAY>");
                sModifiedOnXML.Append(System.DateTime.Now.Day);
                sModifiedOnXML.Append("</DAY><MONTH>");
                sModifiedOnXML.Append(System.DateTime.Now.Month);
                sModifiedOnXML.Append("</MONTH><YEAR>");
                sModifiedOnXML.Append(System.DateTime.Now.Year);
                sModifiedOnXML.Append("</YEAR><HOUR>");
                sModifiedOnXML.Append(System.DateTime.Now.Hour);
                sModifiedOnXML.Append("</HOUR><MINUTE>");
                sModifiedOnXML.Append(System.DateTime.Now.Minute);
                sModifiedOnXML.Append("</MINUTE><SECOND>");
                sModifiedOnXML.Append(System.DateTime.Now.Second);
                sModifiedOnXML.Append("</SECOND></MODIFIEDON>");

                // The loop stamps every TEXTELEMENT in the XML. Unlike CreateTextElement, a
                // missing closing tag just means nothing is inserted.
                nPos = 0;

                while(true)
                {
                    // The search restarts from nPos so that a closing tag that has already been
                    // stamped is not stamped again.
                    nStartPos = TextElementXML.IndexOf("</TEXTELEMENT>", nPos);
                    if (nStartPos == -1)
                    {
                        break;
                    }

                    // Inserting before the tag shifts that tag right by the block's length, so it
                    // now starts at nStartPos plus sModifiedOnXML.Length.
                    TextElementXML = TextElementXML.Insert(nStartPos, sModifiedOnXML.ToString());
                    // The next search starts one character past where the shifted closing tag now
                    // begins. For example, with a tag at 20 and a block of 120 characters, the tag
                    // moves to 140 and the search resumes at 141, which skips it and finds only
                    // later elements.
                    nPos = nStartPos + sModifiedOnXML.Length + 1;
                }

                // The stamped XML is sent by ref, so the caller receives the MODIFIEDON blocks and
                // any changes the service writes back.
                retVal = ALArtProducerWSObj.UpdateTextElement(ref TextElementXML);
                if (retVal != null)
                {
                    return retVal;
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "End UpdateTextElement");
            }
        }

        /// <summary>
        /// Used to Get All TextElements
        /// </summary>
        /// <param name="GroupID"></param>
        /// <returns></returns>        
        public string GetAllTextElements(string GroupID, ref string FieldCollectionXML, out string TextElementList)
        {
            TextElementList = null;
            string retVal = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "Begin GetAllTextElements");

                // GroupID must parse as ulong, or ulong.Parse throws. A result string from the
                // service causes the list to be cleared below, the same as in GetTextElement.
                retVal = ALArtProducerWSObj.GetAllTextElements(ulong.Parse(GroupID), FieldCollectionXML, out TextElementList);
                if (retVal != null)
                {
                    TextElementList = null;
                    return retVal;
                }

                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "End GetAllTextElements");
            }
        }

        /// <summary>
        /// Used to delete multiple text ealemnts=
        /// </summary>
        /// <param name="TextElementIDList"></param>
        /// <returns></returns>
        public string DeleteTextElements(string TextElementIDList)
        {
            string retVal = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "Begin DeleteTextElements");
                // A null or empty list never reaches the service. The caller gets error XML with
                // the INVALIDINPUT key instead.
                if (TextElementIDList != null && TextElementIDList != "")
                {
                    // The ID list goes to the service as a raw string, without parsing, unlike the
                    // single-ID methods.
                    retVal = ALArtProducerWSObj.DeleteTextElements(TextElementIDList);
                    return retVal;
                }
                else
                {
                    // The error is recorded with this class's type name and the method name, and
                    // the collected errors are returned as XML.
                    objError.AppendError("APFACADE_TEXTELEMENT_DELETETEXTELEMENTS_INVALIDINPUT", this.GetType().ToString(), "DeleteTextElements");
                    retVal = objError.ErrorCollectionXML;
                }
                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "End DeleteTextElements");
            }
        }

        /// <summary>
        /// Used to delete a text element
        /// </summary>
        /// <param name="TextElementID"></param>
        /// <returns></returns>
        public string DeleteTextElement(string TextElementID)
        {
            string retVal = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "Begin DeleteTextElement");

                if (TextElementID != null && TextElementID != "")
                {
                    // Convert.ToUInt64 throws on a non-numeric or negative ID; such text passes
                    // the null/empty check above and fails here.
                    retVal = ALArtProducerWSObj.DeleteTextElement(Convert.ToUInt64(TextElementID));
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                else
                {
                    objError.AppendError("APFACADE_TEXTELEMENT_DELETETEXTELEMENT_INVALIDID", this.GetType().ToString(), "DeleteTextElement");
                    retVal = objError.ErrorCollectionXML;
                }
                // Reached with null when the service returned null, or with error XML when the ID
                // was null or empty.
                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "End DeleteTextElement");
            }
        }

        /// <summary>
        /// This method gets all text and graphic elements with predefined values for the text and graphic elements in the group ID
        /// </summary>
        /// <param name="GroupID"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="TextAndGraphicElementList"></param>
        /// <returns></returns>
        public string GetAllTextAndGraphicElementsWithValue(string GroupID, string AssociationXML, ref string TextAndGraphicElementList)
        {
            string retVal = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "Begin GetAllTextAndGraphicElementsWithValue");

                if (GroupID != null && GroupID != "")
                {
                    // GroupID is forwarded as a string. TextAndGraphicElementList goes by ref, so
                    // the caller's value is sent and can be replaced by the service's output.
                    retVal = ALArtProducerWSObj.GetAllTextAndGraphicElementsWithValue(GroupID, AssociationXML, ref TextAndGraphicElementList);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
                else
                {
                    // Error XML with the INVALIDID key is returned in place of a service call when
                    // GroupID is null or empty, and the ref list is left as the caller passed it.
                    objError.AppendError("APFACADE_TEXTELEMENT_GETALLTEXTANDGRAPHICELEMENTSWITHVALUE_INVALIDID", this.GetType().ToString(), "GetAllTextAndGraphicElementsWithValue");
                    retVal = objError.ErrorCollectionXML;
                }
                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElementFacade.cs", SessionID, "End GetAllTextAndGraphicElementsWithValue");
            }
        }
    }
}
