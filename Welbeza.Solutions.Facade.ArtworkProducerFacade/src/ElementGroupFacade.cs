/*
 * Wraps the artwork producer web service for element groups: creating, updating, reading, listing,
 * deleting and searching them, and moving elements between groups. The constructor builds one
 * service header from the session, user, tenant and language, and attaches it to a single proxy
 * that every method uses. Each method logs a begin and end entry, exchanges XML strings with the
 * service, returns an error XML string (null meaning success on the create paths), and rethrows
 * exceptions. The create and update paths can build their XML from a Form through FormFacade, then
 * add timestamp and relation elements before the closing ELEMENTGROUP tag before sending it.
 * Creating with a page ID first lists the page's existing groups to work out the new group's order
 * and default flag.
 */
#region Using directives
using System;
using Welbeza;
using Welbeza.CustomControls;
using System.IO;
using System.Text;
using System.Data;
using System.Collections.Generic;
using Welbeza.WebServices;
using Welbeza.WebServices.ALArtworkProducerWS;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welbeza.Solutions.Facade.CommonFacade;
#endregion
namespace Welbeza.Solutions.Facade.ArtworkProducerFacade
{
    #region ElementGroupFacade
    /// <summary>
    /// Every member shares the proxy and error object made in the constructor, so one instance
    /// serves one session, user and tenant; SolutionName, TenantName, SessionID, UserID and
    /// CurrentLanguage come from BaseFacade.
    /// </summary>
    public class ElementGroupFacade : Welbeza.Solutions.Facade.CommonFacade.BaseFacade
    {
        #region Private Declarations
        /// <summary>
        /// Header attached to the proxy in the constructor, so every service call carries the same
        /// session, user, tenant and language values.
        /// </summary>
        WebServices.ALArtworkProducerWS.ALServiceHeader RequestHeader;
        WebServices.ALArtworkProducerWS.ALArtworkProducerWS ALArtProducerWSObj;
        /// <summary>
        /// Created once in the constructor and not reset anywhere in this class; the validation
        /// branches append to it and then return its ErrorCollectionXML.
        /// </summary>
        Welbeza.ALErrorCommon objError;
        private string m_WidgetName;
        #endregion

        /// <summary>
        /// Used only by the Form-based create and update paths to locate the form configuration;
        /// set it before calling them. GetElementGroup ignores it and uses a fixed widget name.
        /// </summary>
        public string WidgetName
        {
            get { return m_WidgetName; }
            set { m_WidgetName = value; }
        }

        public ElementGroupFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage) : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            RequestHeader = new ALServiceHeader();
            // Convert.ToUInt64 throws FormatException for a non-numeric session or user ID, so
            // construction fails before any service call.
            RequestHeader.SessionID = Convert.ToUInt64(SessionID);
            RequestHeader.UserID = Convert.ToUInt64(UserID);
            RequestHeader.TenantName = TenantName;
            RequestHeader.Language = CurrentLanguage;

            ALArtProducerWSObj = new ALArtworkProducerWS();
            ALArtProducerWSObj.ALServiceHeaderValue = RequestHeader;
            // The proxy endpoint is looked up by service name rather than taken from the generated
            // proxy's default.
            ALArtProducerWSObj.Url = ALCommon.GetWebServiceURL("ALArtworkProducerWS");

            objError = new ALErrorCommon();
        }

        #region CreateElementGroup
        /// <summary>
        /// Sends the caller's XML unchanged, with no timestamp, creator or order added. Because the
        /// service takes the XML by ref, the caller's string is replaced by the service's returned
        /// XML, and the new ID is read from that.
        /// </summary>
        public string CreateElementGroup(ref string ElementGroupXML, out string ElementGroupID)
        {
            string strErrorXML = null;
            ElementGroupID = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin CreateElementGroup");
                strErrorXML = ALArtProducerWSObj.CreateElementGroup(ref ElementGroupXML);

                // On a service error ElementGroupID stays null and the error XML is returned as
                // is.
                if (strErrorXML != null)
                    return strErrorXML;

                // Pulls the text between the ELEMENTGROUPID tags of the returned XML; this is the
                // only place the new ID comes from.
                ElementGroupID = ALCommon.GetInnerValue(ref ElementGroupXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                return null;
            }
            catch (Exception CreateElementGroupExcep)
            {
                throw CreateElementGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End CreateElementGroup");
            }
        }
        /// <summary>
        /// Although ElementGroupXML is declared ref, it is handed on by value, so the caller's
        /// string keeps its original content; only ElementGroupID and the error XML come back.
        /// </summary>
        public string CreateElementGroup(string ArtworkPageID, ref string ElementGroupXML, out string ElementGroupID)
        {
            string strErrorXML = null;
            ElementGroupID = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin CreateElementGroup");

                // Passing ElementGroupXML without ref selects the private (string, string, out
                // string) overload, not this method, so there is no recursion.
                strErrorXML = CreateElementGroup(ArtworkPageID, ElementGroupXML, out ElementGroupID);
                
                return strErrorXML;
            }
            catch (Exception CreateElementGroupExcep)
            {
                throw CreateElementGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End CreateElementGroup");
            }
        }
        /// <summary>
        /// Builds the element group XML from the form in "Create" mode using the
        /// ElementGroup_Details configuration found through SolutionName and WidgetName, then hands
        /// it to the private overload for stamping, ordering and creation.
        /// </summary>
        public string CreateElementGroup(string ArtworkPageID, ref Form objFormControl, out string ElementGroupID)
        {
            string strErrorXML = null;
            FormFacade objFormFacade= null;
            string FormInputXML = null;

            ElementGroupID = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin CreateElementGroup");

                objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objFormFacade.FormName = "ElementGroup_Details";
                objFormFacade.SolutionName = SolutionName;
                objFormFacade.ConfigurationXML = objFormFacade.GetConfigurationXMLPath(SolutionName, WidgetName, "ElementGroup_Details_FormConfiguration");

                // Only the XML built from the form is passed on. An error from building it is
                // returned without calling create.
                strErrorXML = objFormFacade.GetFormDataXML("Create", "DATAFIELD", objFormControl, null, ref FormInputXML);

                if (strErrorXML != null)
                    return strErrorXML;

                // FormInputXML is local, so the XML returned by the service is not passed back;
                // the caller gets only the ID and the error XML.
                strErrorXML = CreateElementGroup(ArtworkPageID, FormInputXML, out ElementGroupID);

                return strErrorXML;
            }
            catch (Exception CreateElementGroupExcep)
            {
                throw CreateElementGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End CreateElementGroup");
            }
        }
        /// <summary>
        /// Core create step shared by the page-aware overloads. It inserts creation time, page and
        /// creator relations, then the group order and default flag, all before the closing
        /// ELEMENTGROUP tag, and only then calls the service. Order of insertion matters only in
        /// that every piece must land inside the ELEMENTGROUP element.
        /// </summary>
        private string CreateElementGroup(string ArtworkPageID, string ElementGroupXML, out string ElementGroupID)
        {
            string strErrorXML = null;
            StringBuilder sbCreatedOn = null;
            string FilterXML = null;
            string GroupOrder = null;
            ElementGroupID = null;
            XPathDocument doc;
            XPathNodeIterator nodes;
            int count;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin CreateElementGroup");

                if (strErrorXML == null)
                {
                    // Each part reads DateTime.Now on its own and is written without padding; a
                    // local time of 9:07:03 gives HOUR 9, MINUTE 7, SECOND 3.
                    sbCreatedOn = new StringBuilder();
                    sbCreatedOn.Append("<CREATEDON><DAY>");
                    sbCreatedOn.Append(DateTime.Now.Day);
                    sbCreatedOn.Append("</DAY><MONTH>");
                    sbCreatedOn.Append(DateTime.Now.Month);
                    sbCreatedOn.Append("</MONTH><YEAR>");
                    sbCreatedOn.Append(DateTime.Now.Year);
                    sbCreatedOn.Append("</YEAR><HOUR>");
                    sbCreatedOn.Append(DateTime.Now.Hour);
                    sbCreatedOn.Append("</HOUR><MINUTE>");
                    sbCreatedOn.Append(DateTime.Now.Minute);
                    sbCreatedOn.Append("</MINUTE><SECOND>");
                    sbCreatedOn.Append(DateTime.Now.Second);
                    sbCreatedOn.Append("</SECOND></CREATEDON>");

                    // With a null page ID no page relation is added, and the listing below is then
                    // asked for page 0, because Convert.ToUInt64 turns a null string into 0.
                    if (ArtworkPageID != null)
                        sbCreatedOn.Append("<ARTWORKPAGE_ELEMENTGROUP TYPE='RELATION'>" + ArtworkPageID + "</ARTWORKPAGE_ELEMENTGROUP>");
                    
                    // The current user from the constructor is always linked as the creator.
                    sbCreatedOn.Append("<ELEMENTGROUP_CREATOR TYPE='RELATION'>" + UserID + "</ELEMENTGROUP_CREATOR>");
                    
                    ElementGroupXML = ALCommon.InsertBefore(ref ElementGroupXML, "</ELEMENTGROUP>", ref sbCreatedOn);
                }

                // Requests only the ID and order fields of the existing groups; it is passed as
                // the field collection argument of the page-based GetAllElementGroups, and only
                // the count of groups is used.
                FilterXML = "\r\n                    <FIELDCOLLECTION>\r\n\t\t\t            <TARGETENTITYFIELDS>\r\n\t\t\t\t            <FIELD>ELEMENTGROUPID</FIELD>\r\n                            <FIELD>ELEMENTGROUPORDER</FIELD>\r\n\t\t\t            </TARGETENTITYFIELDS>\r\n        \t\t    </FIELDCOLLECTION>";

                string Result = null;

                // A listing error stops the create before anything is sent to the service.
                strErrorXML = GetAllElementGroups(ArtworkPageID, FilterXML, out Result);

                if (strErrorXML != null)
                    return strErrorXML;

                // StringReader throws ArgumentNullException if the listing came back null without
                // an error, and XPathDocument throws if the text is not well-formed XML; both
                // surface through the rethrow.
                doc = new XPathDocument(new StringReader(Result));
                nodes = doc.CreateNavigator().Select("//ELEMENTGROUP");

                if (nodes != null)
                {
                    // New order is the existing count plus one: a page with 2 groups gives
                    // ELEMENTGROUPORDER 3 and ISDEFAULT 0, while a page with none gives order 1
                    // and ISDEFAULT 1, so the first group on a page becomes its default.
                    count = nodes.Count;
                    count++;
                    GroupOrder = "<ELEMENTGROUPORDER>" + count.ToString() + "</ELEMENTGROUPORDER>";

                    if (count == 1)
                        GroupOrder += "<ISDEFAULT>1</ISDEFAULT>";
                    else
                        GroupOrder += "<ISDEFAULT>0</ISDEFAULT>";

                    ElementGroupXML = ALCommon.InsertBefore(ref ElementGroupXML, "</ELEMENTGROUP>", ref GroupOrder);
                }

                // The service rewrites the XML through ref; the ID is then read from that returned
                // text.
                strErrorXML = ALArtProducerWSObj.CreateElementGroup(ref ElementGroupXML);

                if (strErrorXML != null)
                    return strErrorXML;

                ElementGroupID = ALCommon.GetInnerValue(ref ElementGroupXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                return null;
            }
            catch (Exception CreateElementGroupExcep)
            {
                throw CreateElementGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End CreateElementGroup");
            }
        }
        #endregion

        #region UpdateElementGroup
        /// <summary>
        /// Rebuilds the group XML from the form in "EDIT" mode, passing ObjInfoList to the form
        /// facade, then adds a single modification timestamp and modifier relations before the
        /// service update. ObjInfoList is forwarded but not reassigned here.
        /// </summary>
        public string UpdateElementGroup(string PreviousModifierID, ref Form objFormControl, ref List<ObjectInfo> ObjInfoList)
        {
            string strErrorXML = null;
            string FormInputXML = null;
            StringBuilder sbModifiedOn = null;
            DateTime dtModifiedOn;
            FormFacade objFormFacade = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin UpdateElementGroup");
                
                objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                objFormFacade.FormName = "ElementGroup_Details";
                objFormFacade.SolutionName = SolutionName;
                objFormFacade.ConfigurationXML = objFormFacade.GetConfigurationXMLPath(SolutionName, WidgetName, "ElementGroup_Details_FormConfiguration");
                
                // On a form error nothing is sent and that error is returned from the else branch.
                strErrorXML = objFormFacade.GetFormDataXML("EDIT", "DATAFIELD", objFormControl, ObjInfoList, ref FormInputXML);

                if (strErrorXML == null)
                {
                    
                    sbModifiedOn = new StringBuilder();
                    // The clock is read once here, so all six parts of MODIFIEDON come from the
                    // same instant.
                    dtModifiedOn = DateTime.Now;
                    sbModifiedOn.Append("<MODIFIEDON><DAY>");
                    sbModifiedOn.Append(dtModifiedOn.Day);
                    sbModifiedOn.Append("</DAY><MONTH>");
                    sbModifiedOn.Append(dtModifiedOn.Month);
                    sbModifiedOn.Append("</MONTH><YEAR>");
                    sbModifiedOn.Append(dtModifiedOn.Year);
                    sbModifiedOn.Append("</YEAR><HOUR>");
                    sbModifiedOn.Append(dtModifiedOn.Hour);
                    sbModifiedOn.Append("</HOUR><MINUTE>");
                    sbModifiedOn.Append(dtModifiedOn.Minute);
                    sbModifiedOn.Append("</MINUTE><SECOND>");
                    sbModifiedOn.Append(dtModifiedOn.Second);
                    sbModifiedOn.Append("</SECOND></MODIFIEDON>");

                    // The old modifier link is marked DISASSOCIATE before the new one is added, so
                    // the group ends up related to the current user only; with no previous ID just
                    // the new link is sent.
                    if (!string.IsNullOrEmpty(PreviousModifierID))
                        sbModifiedOn.Append("<ELEMENTGROUP_MODIFIER TYPE='RELATION' DISASSOCIATE='TRUE'>" + PreviousModifierID + "</ELEMENTGROUP_MODIFIER>");

                    sbModifiedOn.Append("<ELEMENTGROUP_MODIFIER TYPE='RELATION'>" + UserID + "</ELEMENTGROUP_MODIFIER>");
                    
                    // IndexOf gives -1 when the closing tag is missing, and Insert then throws
                    // ArgumentOutOfRangeException; a null FormInputXML throws
                    // NullReferenceException here.
                    int ElementGrpDtlsNode = FormInputXML.IndexOf("</ELEMENTGROUP>");
                    
                    FormInputXML = FormInputXML.Insert(ElementGrpDtlsNode, sbModifiedOn.ToString());

                    // FormInputXML is local, so any XML the service writes back is dropped; only
                    // the error result reaches the caller.
                    strErrorXML = ALArtProducerWSObj.UpdateElementGroup(ref FormInputXML);

                    if (strErrorXML != null)
                        return strErrorXML;
                }
                else
                {
                    return strErrorXML;
                }

                return null;
            }
            catch (Exception UpdateElementGroupExcep)
            {
                throw UpdateElementGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End UpdateElementGroup");
            }
        }
        /// <summary>
        /// Updates from ready-made XML; a MODIFIEDON already present is kept, and only when it is
        /// absent is the current time added. No modifier relation is added on this path. A null
        /// ElementGroupXML throws NullReferenceException at the IndexOf check.
        /// </summary>
        public string UpdateElementGroup(ref string ElementGroupXML)
        {
            string strErrorXML = null;
            StringBuilder sbModifiedOn = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin UpdateElementGroup");
                if (ElementGroupXML.IndexOf("</MODIFIEDON>", 0) == -1)
                {
                    sbModifiedOn = new StringBuilder();
                    sbModifiedOn.Append("<MODIFIEDON><DAY>");
                    sbModifiedOn.Append(DateTime.Now.Day);
                    sbModifiedOn.Append("</DAY><MONTH>");
                    sbModifiedOn.Append(DateTime.Now.Month);
                    sbModifiedOn.Append("</MONTH><YEAR>");
                    sbModifiedOn.Append(DateTime.Now.Year);
                    sbModifiedOn.Append("</YEAR><HOUR>");
                    sbModifiedOn.Append(DateTime.Now.Hour);
                    sbModifiedOn.Append("</HOUR><MINUTE>");
                    sbModifiedOn.Append(DateTime.Now.Minute);
                    sbModifiedOn.Append("</MINUTE><SECOND>");
                    sbModifiedOn.Append(DateTime.Now.Second);
                    sbModifiedOn.Append("</SECOND></MODIFIEDON>");

                    ElementGroupXML = ALCommon.InsertBefore(ref ElementGroupXML, "</ELEMENTGROUP>", ref sbModifiedOn);
                }
                // The service may rewrite the caller's string through ref; its error XML, or null,
                // is returned directly.
                strErrorXML = ALArtProducerWSObj.UpdateElementGroup(ref ElementGroupXML);
                return strErrorXML;
            }
            catch (Exception UpdateElementGroupExcep)
            {
                throw UpdateElementGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End UpdateElementGroup");
            }
        }
        #endregion

        #region GetDefaultGroup
        /// <summary>
        /// Pass-through to the service with no local checks; the filter and field collection are
        /// sent unchanged.
        /// </summary>
        public string GetDefaultGroup(string FilterXML, string FieldCollectionXML, out string DefaultGroupXML)
        {
            string strErrorXML = null;
            DefaultGroupXML = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin GetDefaultGroup");
                strErrorXML = ALArtProducerWSObj.GetDefaultElementGroup(FilterXML, FieldCollectionXML, out DefaultGroupXML);
                return strErrorXML;
            }
            catch (Exception GetDefaultGroupExcep)
            {
                throw GetDefaultGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End GetDefaultGroup");
            }
        }
        #endregion

        #region GetElementGroup
        /// <summary>
        /// Produces either empty data XML for a new group (CREATE) or the stored group (EDIT,
        /// READONLY), then turns it into form input XML and object info for that mode.
        /// Configuration comes from the fixed AP_Defn_ElementGroupWidget path, not from WidgetName.
        /// </summary>
        public string GetElementGroup(string ElementGroupID, string Mode, out string ElementGroupXML, out string FormInputXML, out List<ObjectInfo> objInfoList)
        {
            string strErrorXML = null;
            FormFacade objFormFacade = null;
            string FilterXML = null;
            string FieldCollectionXML = null;
            
            FormInputXML = null;
            ElementGroupXML = null;
            objInfoList = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin GetDefaultGroup");

                // A null or empty mode means READONLY; any other value is upper-cased, so "edit"
                // becomes "EDIT".
                if (Mode == null || Mode == "")
                    Mode = "READONLY";
                else
                    Mode = Mode.ToUpper();

                // && binds tighter than ||, so this reads as (EDIT or READONLY with a non-empty
                // ID) or CREATE; CREATE needs no ID, and any other mode, or EDIT/READONLY without
                // an ID, falls to the error branch.
                if ((Mode == "EDIT" || Mode == "READONLY") && (ElementGroupID != null && ElementGroupID != "") || Mode == "CREATE")
                {
                    objFormFacade = new FormFacade(SessionID, UserID, TenantName, CurrentLanguage);
                    // READONLY leaves FormName unset on the form facade.
                    if (Mode == "CREATE" || Mode == "EDIT")
                        objFormFacade.FormName = "ElementGroup_Details";
                    
                    objFormFacade.SolutionName = SolutionName;
                    objFormFacade.ConfigurationXML = objFormFacade.GetConfigurationXMLPath(SolutionName,"AP_Defn_ElementGroupWidget", "ElementGroup_Details_FormConfiguration");

                    strErrorXML = objFormFacade.GetSearchAndFieldCollectionXML(ref FilterXML, ref FieldCollectionXML);

                    if (strErrorXML == null)
                    {
                        if (Mode == "CREATE")
                        {
                            // CREATE makes no service call; the data XML is built locally from the
                            // field collection.
                            strErrorXML = objFormFacade.CreateDataXML(FieldCollectionXML, ref ElementGroupXML);
                        }
                        else
                        {
                            // Adds the modifier's USERID to the requested fields, so the returned
                            // XML carries the ELEMENTGROUP_MODIFIER relation that the Form-based
                            // update replaces; ElementGroupID must be numeric or Convert throws
                            // FormatException.
                            string RelatedEntityStmt = "<RELATEDENTITYFIELDS NavigationPath='ELEMENTGROUP.ELEMENTGROUP_MODIFIER'><FIELD>USERID</FIELD></RELATEDENTITYFIELDS>";
                            FieldCollectionXML = ALCommon.InsertBefore(ref FieldCollectionXML, "</FIELDCOLLECTION>", ref RelatedEntityStmt);
                            strErrorXML = ALArtProducerWSObj.GetElementGroup( Convert.ToUInt64( ElementGroupID), null, FieldCollectionXML, out ElementGroupXML);
                        }
                        if (strErrorXML == null)
                            strErrorXML = objFormFacade.GetFormInputXML(Mode, ElementGroupXML, ref FormInputXML, ref objInfoList);
                    }
                }
                else
                {
                    // Reached for an unknown mode or for EDIT/READONLY without an ID; the error is
                    // returned, not thrown.
                    objError.AppendError("APFACADE_ELEMENTGROUP_GETDEFAULTGROUP_INVALIDID", this.GetType().ToString(), "GetDefaultGroup", null, null);
                    strErrorXML = objError.ErrorCollectionXML;
                }
                return strErrorXML;
            }
            catch (Exception GetElementGroupExcep)
            {
                throw GetElementGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End GetDefaultGroup");
            }
        }
        /// <summary>
        /// Direct read by ID with caller-supplied filter and field collection; a null or empty ID
        /// returns the error XML without a service call, and a non-numeric ID throws
        /// FormatException.
        /// </summary>
        public string GetElementGroup(string ElementGroupID, string FilterXML, string FieldCollectionXML, out string ElementGroupXML)
        {
            string strErrorXML = null;
            ElementGroupXML = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin GetDefaultGroup");
                if (!string.IsNullOrEmpty(ElementGroupID))
                {
                    strErrorXML = ALArtProducerWSObj.GetElementGroup(Convert.ToUInt64(ElementGroupID), FilterXML, FieldCollectionXML, out ElementGroupXML);
                    return strErrorXML;
                }
                else
                {
                    objError.AppendError("APFACADE_ELEMENTGROUP_GETELEMENTGROUP_INVALIDID", this.GetType().ToString(), "GetElementGroup", null, null);
                    strErrorXML = objError.ErrorCollectionXML;
                    return strErrorXML;
                }
            }
            catch (Exception GetDefaultGroupExcep)
            {
                throw GetDefaultGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End GetElementGroup");
            }
        }
        #endregion

        #region GetAllElementGroups
        /// <summary>
        /// Lists groups reached through a named relationship from a source field value; Filter and
        /// FieldCollectionXML are passed by ref but are not changed here.
        /// </summary>
        public string GetAllElementGroups(string SourceFieldName, string SourceFieldValue, 
                                            string RelationshipName, ref string Filter, 
                                            ref string FieldCollectionXML,  out string GroupList)
        {
            string strErrorXML = null;
            GroupList = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin GetAllElementGroups");
                strErrorXML = ALArtProducerWSObj.GetAllElementGroups(SourceFieldName, SourceFieldValue, RelationshipName, Filter, FieldCollectionXML, out GroupList);
                return strErrorXML;
            }
            catch (Exception GetAllElementGrpsExcep)
            {
                throw GetAllElementGrpsExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End GetAllElementGroups");
            }
        }
        /// <summary>
        /// Lists the groups on one artwork page and is what the private create uses for ordering; a
        /// null page ID becomes 0 and a non-numeric one throws FormatException.
        /// </summary>
        public string GetAllElementGroups(string ArtworkPageID, string FieldCollectionXML, out string ElementGroupListXML)
        {
            string strErrorXML = null;
            ElementGroupListXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin GetAllElementGroups");
                strErrorXML = ALArtProducerWSObj.GetAllElementGroups(Convert.ToUInt64(ArtworkPageID), FieldCollectionXML, out ElementGroupListXML);
                return strErrorXML;
            }
            catch (Exception GetAllElementGrpsExcep)
            {
                throw GetAllElementGrpsExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End GetAllElementGroups");
            }
        }
        #endregion

        #region GetAllElements
        /// <summary>
        /// All five inputs must be non-empty, otherwise the error XML is returned without a service
        /// call.
        /// </summary>
        public string GetAllElements(string ElementType, string SourceFieldName, string SourceFieldValue,
                                        string RelationShipName, string InputXML, out string ElementListXML)
        {
            string strErrorXML = null;
            ElementListXML = null;
            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin GetAllElements");
                
                if (!string.IsNullOrEmpty(ElementType)
                        && !string.IsNullOrEmpty(SourceFieldName)
                        && !string.IsNullOrEmpty(SourceFieldValue)
                        && !string.IsNullOrEmpty(RelationShipName)
                        && !string.IsNullOrEmpty(InputXML))
                {
                    if (InputXML != null)
                    {
                        StringBuilder sbXML = new StringBuilder();
                        // Session details are appended as attributes inside the wrapper, so "<X/>"
                        // becomes "<INPUTXML><X/><SESSIONINFO SessionID='…' UserID='…'
                        // TenantName='…' Language='…'/></INPUTXML>"; the closing INPUTXML tag is
                        // part of this appended text.
                        sbXML.AppendFormat("<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/></INPUTXML>", SessionID, UserID, TenantName, CurrentLanguage);
                        InputXML = InputXML.Insert(0,"<INPUTXML>");
                        InputXML = InputXML.Insert(InputXML.Length, sbXML.ToString());
                    }
                    strErrorXML = ALArtProducerWSObj.GetAllElements(ElementType, SourceFieldName, SourceFieldValue, RelationShipName, InputXML, out ElementListXML);
                    return strErrorXML;
                }
                else
                {
                    objError.AppendError("APFACADE_ELEMENTGROUP_GETALLELEMENTS_INVALIDINPUT", this.GetType().ToString(), "GetAllElements", null, null);
                    strErrorXML = objError.ErrorCollectionXML;
                    return strErrorXML;
                }
            }
            catch (Exception GetAllElementGrpsExcep)
            {
                throw GetAllElementGrpsExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End GetAllElements");
            }
        }
        #endregion

        /// <summary>
        /// Deletes one group in the context of its source entity and relationship; all five inputs
        /// must be non-empty, and a non-numeric ElementGroupID throws FormatException.
        /// </summary>
        public string DeleteElementGroup(string ElementGroupID, string SourceName, string SourceFieldName,
                                            string SourceFieldValue, string RelationshipName)
        {
            string strErrorXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin DeleteElementGroup");
                if (!string.IsNullOrEmpty(ElementGroupID)
                        && !string.IsNullOrEmpty(SourceName)
                        && !string.IsNullOrEmpty(SourceFieldName)
                        && !string.IsNullOrEmpty(SourceFieldValue)
                        && !string.IsNullOrEmpty(RelationshipName))
                {
                    strErrorXML = ALArtProducerWSObj.DeleteElementGroup(Convert.ToUInt64(ElementGroupID), SourceName, SourceFieldName, SourceFieldValue, RelationshipName);
                    return strErrorXML;
                }
                else
                {
                    objError.AppendError("APFACADE_ELEMENTGROUP_DELETEELEMENTGROUP_INVALIDINPUT", this.GetType().ToString(), "DeleteElementGroup", null, null);
                    strErrorXML = objError.ErrorCollectionXML;
                    return strErrorXML;
                }
            }
            catch (Exception DeleteElementGrpExcep)
            {
                throw DeleteElementGrpExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End DeleteElementGroup");
            }
        }

        #region GetElementGroup_NSearch
        /// <summary>
        /// Pass-through search that returns null on success.
        /// </summary>
        public string GetElementGroup_NSearch(string SearchInputXML, out string SearchOutputXML)
        {
            string strErrorXML = null;
            SearchOutputXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin GetElementGroup_NSearch");
                strErrorXML = ALArtProducerWSObj.GetElementGroup_NSearch(SearchInputXML, out SearchOutputXML);
                if (strErrorXML != null)
                {
                    // On an error any output the service set is cleared, so callers never get a
                    // result together with an error.
                    SearchOutputXML = null;
                    return strErrorXML;
                }

                return null;
            }
            catch (Exception GetElementGrp_NSearchExcep)
            {
                throw GetElementGrp_NSearchExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End GetElementGroup_NSearch");
            }
        }
        #endregion

        #region MoveElements
        /// <summary>
        /// Moves the listed text and graphic elements from one group to another; the ID lists are
        /// passed unchanged, and the group IDs are converted, so null becomes 0 and a non-numeric
        /// value throws FormatException.
        /// </summary>
        public string MoveElements(string TextElementIDList, string GraphicElementIDList, string CurrentGroupID, string NewGroupID)
        {
            string strErrorXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "Begin MoveElements");

                // There is no local validation; the service's error XML, or null, is returned as
                // is.
                strErrorXML = ALArtProducerWSObj.MoveElements(TextElementIDList, GraphicElementIDList, Convert.ToUInt64(CurrentGroupID), Convert.ToUInt64(NewGroupID));

                return strErrorXML;
            }

            catch (Exception MoveGraphicGroupExcep)
            {
                throw MoveGraphicGroupExcep;
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroupFacade.cs", SessionID, "End MoveElements");
            }
        }
        #endregion


    }
    #endregion
}
