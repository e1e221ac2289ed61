/*
 * Wraps the artwork producer web service for artwork pages. Each instance builds one service proxy
 * whose request header carries the session, user, tenant and language. Every public method writes
 * a begin and an end log entry around its work. Each one returns null on success or an error XML
 * string on a service or validation failure, and rethrows any exception. Reading, creating and
 * editing go through a FormFacade set to the ArtworkPage_Details form, which converts between form
 * controls, data XML and form input XML. CreateArtworkPage first calls GetArtworkPages to count
 * the pages already linked to the same source entity, and that count sets the new page's order and
 * default flag.
 */
#region namespace
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Welbeza.Solutions.Facade.CommonFacade;
#endregion

namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    public class ArtworkPageFacade : BaseFacade
    {
        #region Private Variables
        /// <summary>
        /// Built once in the constructor and attached to the proxy, so every service call made by
        /// this instance carries the same session, user, tenant and language values.
        /// </summary>
        private Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;
        private Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS ALArtProducerWSObj;
        /// <summary>
        /// Shared error builder used only for local input validation; its ErrorCollectionXML
        /// becomes the returned error string.
        /// </summary>
        ALErrorCommon objError;
        #endregion
        #region Private Members

        /// <summary>
        /// Passed with the solution name to GetConfigurationXMLPath by the form-based methods, so
        /// it should be assigned before they are called; until then it is null.
        /// </summary>
        private string m_WidgetName;
        public string WidgetName
        {
            get { return m_WidgetName; }
            set { m_WidgetName = value; }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// SessionID and UserID must be numeric strings within ulong range. Convert.ToUInt64 throws
        /// FormatException or OverflowException otherwise, so the facade is never built with a bad
        /// header. A null string converts to 0.
        /// </summary>
        public ArtworkPageFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            RequestHeader = new Welbeza.WebServices.ALArtworkProducerWS.ALServiceHeader();
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            ALArtProducerWSObj = new Welbeza.WebServices.ALArtworkProducerWS.ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            // The endpoint is looked up by service name, so every facade made for this service
            // points at the same configured URL.
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new ALErrorCommon();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// This method will call the GetArtworkPage()
        /// </summary>
        /// <param name="ArtworkPageID">ArtworkPageID input parameter</param>
        /// <param name="FieldCollectionXML">FieldCollectionXML input parameter</param>
        /// <param name="ArtworkPageXML">ArtworkPageXML output parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string GetArtworkPage(string ArtworkPageID, string FieldCollectionXML, out string ArtworkPageXML)
        {
            string strError = null;
            ArtworkPageXML = null;
            try
            {

                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "Begin GetArtworkPage");

                ArtworkPageXML = null;
                // Only a non-empty ID reaches the service. A null or empty ID returns the
                // APFACADE_ARTWORKPAGE_GETARTWORKPAGE_INVALIDID error XML and leaves
                // ArtworkPageXML null. Non-numeric text still throws from Convert.ToUInt64, and
                // the catch rethrows it.
                if (!string.IsNullOrEmpty(ArtworkPageID))
                {
                    // The service result passes through unchanged: null means ArtworkPageXML holds
                    // the page, and anything else is the service's error XML.
                    strError = ALArtProducerWSObj.GetArtworkPage(Convert.ToUInt64(ArtworkPageID), FieldCollectionXML, out ArtworkPageXML);
                    return strError;
                }
                else
                {
                    objError.AppendError("APFACADE_ARTWORKPAGE_GETARTWORKPAGE_INVALIDID", this.GetType().ToString(), "GetArtworkPage", null, null);
                    strError = objError.ErrorCollectionXML;
                    return strError;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs on every exit, including the early returns and rethrown exceptions, so each
                // Begin log entry is matched by an End entry.
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "End GetArtworkPage");
            }
        }
        /// <summary>
        /// This method will call the GetArtworkPage()
        /// </summary>
        /// <param name="ArtworkPageID">ArtworkPageID input parameter</param>
        /// <param name="Mode">Mode input parameter</param>
        /// <param name="ExtraFieldCollectionXML">ExtraFieldCollectionXML input parameter</param>
        /// <param name="ArtworkPageXML">ArtworkPageXML output parameter</param>
        /// <param name="FormInputXML">FormInputXML output parameter</param>
        /// <param name="ObjInfoList">ObjInfoList output parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string GetArtworkPage(string ArtworkPageID, string Mode, string ExtraFieldCollectionXML, out string ArtworkPageXML, out string FormInputXML, out List<ObjectInfo> objInfoList)
        {
            string strError = null;
            FormFacade objFormFacade = null;
            string strSearchxml = null;
            string strFieldCollectionXML = null;
            ArtworkPageXML = null;
            FormInputXML = null;
            objInfoList = null;

            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "Begin GetArtworkPage");

                // A fresh FormFacade is made on each call and pointed at the ArtworkPage_Details
                // form and its configuration file. The field collection below comes from that
                // configuration.
                objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objFormFacade.FormName = "ArtworkPage_Details";
                objFormFacade.SolutionName = this.SolutionName;
                objFormFacade.ConfigurationXML = objFormFacade.GetConfigurationXMLPath(base.SolutionName, WidgetName, "ArtworkPage_Details_FormConfiguration");

                objFormFacade.GetSearchAndFieldCollectionXML(ref strSearchxml, ref strFieldCollectionXML);
                // ToUpper makes the mode match regardless of case, and a null Mode throws
                // NullReferenceException. A Mode other than EDIT or CREATE skips both branches, so
                // GetFormInputXML then receives a null ArtworkPageXML.
                if (Mode.ToUpper() == "EDIT")
                {
                    if (!string.IsNullOrEmpty(ExtraFieldCollectionXML))
                    {
                        // Caller-supplied extra fields are passed to ALCommon.InsertBefore,
                        // anchored at the closing FIELDCOLLECTION tag, so they go to the service
                        // together with the configured fields.
                        strFieldCollectionXML = ALCommon.InsertBefore(ref strFieldCollectionXML, "</FIELDCOLLECTION>", ref ExtraFieldCollectionXML);
                    }
                    // Unlike the first overload, the ID is not checked for empty here: null
                    // converts to 0, and non-numeric text throws.
                    strError = ALArtProducerWSObj.GetArtworkPage(Convert.ToUInt64(ArtworkPageID), strFieldCollectionXML, out ArtworkPageXML);
                    if (strError != null)
                        return strError;
                }
                else if (Mode.ToUpper() == "CREATE")
                {
                    // In CREATE mode no service call is made, and the page XML is built from the
                    // field collection alone.
                    objFormFacade.CreateDataXML(strFieldCollectionXML, ref ArtworkPageXML);
                }

                // Both modes meet here: the page XML is turned into form input XML plus the object
                // info list for the same Mode.
                strError = objFormFacade.GetFormInputXML(Mode, ArtworkPageXML, ref FormInputXML, ref objInfoList);
                if (strError != null)
                {
                    // On failure both XML outputs are cleared, so a caller never gets page XML
                    // together with an error string.
                    ArtworkPageXML = null;
                    FormInputXML = null;
                    return strError;
                }
                return null;

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "End GetArtworkPage");
            }
        }
        /// <summary>
        /// This method will call the Create artwork page
        /// </summary>
        /// <param name="objFormControl">objFormControl input parameter</param>
        /// <param name="SourceEntityID">SourceEntityID input parameter</param>
        /// <param name="SourceEntityFieldName">SourceEntityFieldName input parameter</param>
        /// <param name="RelationshipName">RelationshipName input parameter</param>
        /// <param name="ArtworkPageID">ArtworkPageID output parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string CreateArtworkPage(ref Welbeza.CustomControls.Form objFormControl, string SourceEntityID, string SourceEntityFieldName, string RelationshipName, out string ArtworkPageID)
        {

            FormFacade objFormFacade = null;
            string strError = null;
            string strArtworkPageXML = null;
            string strArtworkPageOrder = null;
            string strCollectionXML = null;
            StringBuilder strAuditXML = null;
            ArtworkPageID = null;
            string strDefaultRelationXML = null;

            try
            {

                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "Begin CreateArtworkPage");

                objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objFormFacade.FormName = "ArtworkPage_Details";
                objFormFacade.SolutionName = this.SolutionName;
                objFormFacade.ConfigurationXML = objFormFacade.GetConfigurationXMLPath(base.SolutionName, WidgetName, "ArtworkPage_Details_FormConfiguration");

                // Reads the form's values as Create-mode data XML. This XML needs a closing
                // ARTWORKPAGE tag, because every later insertion uses IndexOf on it. A missing tag
                // gives -1, and Insert then throws ArgumentOutOfRangeException.
                strError = objFormFacade.GetFormDataXML("Create", "DATAFIELD", objFormControl, null, ref strArtworkPageXML);
                if (strError != null)
                    return strError;


                // Creation audit block in local time, one element per component with no zero
                // padding; a time of 9:05:03 gives HOUR 9, MINUTE 5, SECOND 3. The creator
                // relation carries the session's UserID.
                strAuditXML = new StringBuilder();
                strAuditXML.Append("<CREATEDON>");

                strAuditXML.Append("<DAY>");
                strAuditXML.Append(DateTime.Now.Day);
                strAuditXML.Append("</DAY>");
                strAuditXML.Append("<MONTH>");
                strAuditXML.Append(DateTime.Now.Month);
                strAuditXML.Append("</MONTH>");
                strAuditXML.Append("<YEAR>");
                strAuditXML.Append(DateTime.Now.Year);
                strAuditXML.Append("</YEAR>");
                strAuditXML.Append("<HOUR>");
                strAuditXML.Append(DateTime.Now.Hour);
                strAuditXML.Append("</HOUR>");
                strAuditXML.Append("<MINUTE>");
                strAuditXML.Append(DateTime.Now.Minute);
                strAuditXML.Append("</MINUTE>");
                strAuditXML.Append("<SECOND>");
                strAuditXML.Append(DateTime.Now.Second);
                strAuditXML.Append("</SECOND>");
                strAuditXML.Append("</CREATEDON>");

                strAuditXML.Append("<ARTWORKPAGE_CREATOR TYPE='RELATION'>" + UserID + "</ARTWORKPAGE_CREATOR>");
                // Each insertion goes just before the closing tag, so later insertions land after
                // earlier ones. The page ends with the audit elements, then the source relation,
                // then the order elements.
                strArtworkPageXML = strArtworkPageXML.Insert(strArtworkPageXML.IndexOf("</ARTWORKPAGE>"), strAuditXML.ToString());


                //Checking whether the artwork page first or not

                strError = GetArtworkPages(SourceEntityID, SourceEntityFieldName, RelationshipName, null, null, out strCollectionXML);

                // The relationship name itself becomes the element name. For example,
                // RelationshipName CAMPAIGN_PAGE with SourceEntityID 42 gives <CAMPAIGN_PAGE
                // TYPE='RELATION'>42</CAMPAIGN_PAGE>. This is added before the listing result is
                // checked.
                strDefaultRelationXML = "<" + RelationshipName + " TYPE='RELATION'>" + SourceEntityID + "</" + RelationshipName + ">";
                strArtworkPageXML = strArtworkPageXML.Insert(strArtworkPageXML.IndexOf("</ARTWORKPAGE>"), strDefaultRelationXML);

                // A failed listing stops the create before any service write and returns the
                // listing's error XML.
                if (strError == null)
                {
                    System.Xml.XPath.XPathDocument xPDoc = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(strCollectionXML));
                    System.Xml.XPath.XPathNodeIterator xPathNodeIt = xPDoc.CreateNavigator().Select("/ARTWORKPAGECOLLECTION/ARTWORKPAGE");

                    // The new page goes after the existing ones. With 2 pages already under
                    // ARTWORKPAGECOLLECTION the order is 3 and ISDEFAULT is 0. With none, the
                    // order is 1 and ISDEFAULT is 1, so the first page of an entity becomes its
                    // default.
                    int artWorkPageCount = xPathNodeIt.Count + 1;
                    strArtworkPageOrder = "<ARTWORKPAGEORDER>" + artWorkPageCount.ToString() + "</ARTWORKPAGEORDER>";

                    if (artWorkPageCount == 1)
                    {
                        strArtworkPageOrder = strArtworkPageOrder + "<ISDEFAULT>1</ISDEFAULT>";
                    }
                    else
                        strArtworkPageOrder = strArtworkPageOrder + "<ISDEFAULT>0</ISDEFAULT>";
                }
                else
                    return strError;

                strArtworkPageXML = strArtworkPageXML.Insert(strArtworkPageXML.IndexOf("</ARTWORKPAGE>"), strArtworkPageOrder);

                // The XML is passed by ref, so the version returned by the service replaces the
                // local copy. The new ID is read from that version.
                strError = ALArtProducerWSObj.CreateArtworkPage(ref strArtworkPageXML);
                if (strError != null)
                    return strError;

                // Runs only after a successful create; the ID is the text between the
                // ARTWORKPAGEID tags of the XML as returned.
                ArtworkPageID = ALCommon.GetInnerValue(ref strArtworkPageXML, "<ARTWORKPAGEID>", "</ARTWORKPAGEID>");

                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "End CreateArtworkPage");
            }
        }
        /// <summary>
        /// This method will call the Edit artwork page
        /// </summary>
        /// <param name="PreviousModifierID">PreviousModifierID input parameter</param>
        /// <param name="objFormControl">objFormControl input parameter</param>
        /// <param name="objInfoList">objInfoList input parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string UpdateArtworkPage(string PreviousModifierID, ref Welbeza.CustomControls.Form objFormControl, ref List<ObjectInfo> objInfoList)
        {

            FormFacade objFormFacade = null;
            string strError = null;
            string strArtworkPageXML = null;
            StringBuilder strAuditXML = null;
            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "Begin UpdateArtworkPage");

                objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objFormFacade.FormName = "ArtworkPage_Details";
                objFormFacade.SolutionName = this.SolutionName;
                objFormFacade.ConfigurationXML = objFormFacade.GetConfigurationXMLPath(base.SolutionName, WidgetName, "ArtworkPage_Details_FormConfiguration");

                // Edit-mode data XML is built from the form together with the object info list
                // passed in by the caller.
                strError = objFormFacade.GetFormDataXML("Edit", "DATAFIELD", objFormControl, objInfoList, ref strArtworkPageXML);
                if (strError != null)
                    return strError;


                strAuditXML = new StringBuilder();
                strAuditXML.Append("<MODIFIEDON>");

                strAuditXML.Append("<DAY>");
                strAuditXML.Append(DateTime.Now.Day);
                strAuditXML.Append("</DAY>");
                strAuditXML.Append("<MONTH>");
                strAuditXML.Append(DateTime.Now.Month);
                strAuditXML.Append("</MONTH>");
                strAuditXML.Append("<YEAR>");
                strAuditXML.Append(DateTime.Now.Year);
                strAuditXML.Append("</YEAR>");
                strAuditXML.Append("<HOUR>");
                strAuditXML.Append(DateTime.Now.Hour);
                strAuditXML.Append("</HOUR>");
                strAuditXML.Append("<MINUTE>");
                strAuditXML.Append(DateTime.Now.Minute);
                strAuditXML.Append("</MINUTE>");
                strAuditXML.Append("<SECOND>");
                strAuditXML.Append(DateTime.Now.Second);
                strAuditXML.Append("</SECOND>");
                strAuditXML.Append("</MODIFIEDON>");

                // When a previous modifier is known, its relation is sent with DISASSOCIATE='TRUE'
                // ahead of the relation for the current UserID. A null or empty PreviousModifierID
                // sends only the new relation. No CREATEDON block is built on this path.
                if (!string.IsNullOrEmpty(PreviousModifierID))
                    strAuditXML.Append("<ARTWORKPAGE_MODIFIER TYPE='RELATION' DISASSOCIATE='TRUE'>" + PreviousModifierID + "</ARTWORKPAGE_MODIFIER>");

                strAuditXML.Append("<ARTWORKPAGE_MODIFIER TYPE='RELATION'>" + UserID + "</ARTWORKPAGE_MODIFIER>");
                // Needs a closing ARTWORKPAGE tag in the form data XML, the same as the create
                // path; without it IndexOf returns -1 and Insert throws.
                strArtworkPageXML = strArtworkPageXML.Insert(strArtworkPageXML.IndexOf("</ARTWORKPAGE>"), strAuditXML.ToString());

                strError = ALArtProducerWSObj.UpdateArtworkPage(ref strArtworkPageXML);
                if (strError != null)
                {
                    return strError;
                }

                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "End UpdateArtworkPage");
            }
        }
        /// <summary>
        /// This method will call the DeleteArtworkPage()
        /// </summary>
        /// <param name="ArtworkPageID">ArtworkPageID input parameter</param>
        /// <param name="SourceEntityID">SourceEntityID input parameter</param>
        /// <param name="SourceEntityFieldName">SourceEntityFieldName input parameter</param>
        /// <param name="RelationshipName">RelationshipName input parameter</param>
        /// <param name="MovedToArtworkPageID">MovedToArtworkPageID output parameter</param>
        /// <returns>A string value, null in case of success else error xml</returns>
        public string DeleteArtworkPage(string ArtworkPageID, string SourceEntityID, string SourceEntityName, string SourceEntityFieldName, string RelationshipName, out string MovedToArtworkPageID)
        {
            string strError = null;
            MovedToArtworkPageID = null;
            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "Begin DeleteArtworkPage");

                // Both IDs go through ulong.Parse, so null throws ArgumentNullException and
                // non-numeric text throws FormatException. These surface as rethrown exceptions,
                // not as error XML. MovedToArtworkPageID is filled straight from the service's out
                // value.
                strError = ALArtProducerWSObj.DeleteArtworkPage(ulong.Parse(ArtworkPageID), ulong.Parse(SourceEntityID), SourceEntityName, SourceEntityFieldName, RelationshipName, out MovedToArtworkPageID);
                if (strError != null)
                {
                    return strError;
                }
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "End DeleteArtworkPage");
            }
        }
        /// <summary>
        /// Lists the pages linked to a source entity, passing the filter and field collection to
        /// the service as given; CreateArtworkPage passes null for both. SourceEntityID goes
        /// through ulong.Parse, so empty or non-numeric text throws rather than returning error
        /// XML.
        /// </summary>
        public string GetArtworkPages(string SourceEntityID, string SourceEntityFieldName, string RelationshipName, string FilterXML, string FieldCollectionXML, out string ArtworkPagesCollectionXML)
        {

            ArtworkPagesCollectionXML = null;
            string strError = null;
            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "Begin GetArtworkPages");

                strError = ALArtProducerWSObj.GetArtworkPages(ulong.Parse(SourceEntityID), SourceEntityFieldName, RelationshipName, FilterXML, FieldCollectionXML, out ArtworkPagesCollectionXML);

                if (strError != null)
                {
                    // Cleared on error, so callers that check the returned string first never act
                    // on partial collection XML.
                    ArtworkPagesCollectionXML = null;
                    return strError;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "ArtworkPageFacade.cs", base.SessionID, "End GetArtworkPages");
            }
        }

        #endregion
    }
}
