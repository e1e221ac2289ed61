/*
 * Creates, updates, reads and deletes artwork pages by building XML requests and passing them to
 * an OMInterface, which does the data work. The create, update and delete paths wrap their XML in
 * a one-operation OperationQueue and call Execute, while the read paths build a SEARCH document
 * and call GetData. Every public method returns null on success and an error-collection XML string
 * on failure, and hands any fetched data back through an out or ref parameter. Each method
 * replaces the shared objErrorCommon field when it starts. DeleteArtworkPage chains the other
 * methods: it deletes the page, closes the gap in page order, and moves the page's element groups
 * onto the source entity's default page.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// Artwork page operations for one user, language and tenant, which come from the base engine
    /// and are passed to each OMInterface and ElementGroupEngine this class creates.
    /// </summary>
    public class ArtworkPageEngine : ALBaseEngine
    {
        /// <summary>
        /// Error collector that each public method replaces with a new instance at its start; a
        /// method that calls another public method on this class therefore ends up appending to the
        /// instance the nested call created.
        /// </summary>
        private ALErrorCommon objErrorCommon;
        /// <summary>
        /// Holds the error-collection XML from the most recent exception path; it persists across
        /// calls on the same instance and is passed into the next exception's AppendError before
        /// being overwritten.
        /// </summary>
        private string ReturnErrorXML;

        public ArtworkPageEngine() : base()
        {}

        /// <summary>
        /// Passes the user id, language and tenant to the base engine; every OMInterface built
        /// later in this class is constructed from these same three values.
        /// </summary>
        public ArtworkPageEngine(ulong UserID, string Language, string TenantName)
            :base(UserID, Language, TenantName)
        {}

        /// <summary>
        /// Creates an artwork page from ArtworkPageXML through a single ENTITY/CREATEDATA
        /// operation, adding a default element group first when the input has none; on success
        /// ArtworkPageXML is overwritten with the processed create result and null is returned.
        /// </summary>
        public string CreateArtworkPage(ref string ArtworkPageXML)
        {
            OperationQueue objOpQueueA = null;
            Operation objOp = null;
            string strCreateArtworkPageOpQueueXML = null;
            OMInterface objOMi = null;
            string strReturnXML = null;
            string strArtworkPageName = null;
            StringBuilder objSB = null;
            string strDateCreated = null;
            try
            {
                // The matching "Ends" entry is written in the finally block, so both log lines
                // appear even when the method returns early or throws.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine CreateArtworkPage Starts");
                objErrorCommon = new ALErrorCommon();
                // Only when the lookup for ELEMENTGROUP content returns null is a default group
                // generated; input that already carries a group is sent unchanged.
                if (ALCommon.GetInnerValue(ref ArtworkPageXML, "<ELEMENTGROUP>", "</ELEMENTGROUP>") == null)
                {
                    strArtworkPageName = ALCommon.GetInnerValue(ref ArtworkPageXML, "<ARTWORKPAGENAME>", "</ARTWORKPAGENAME>");
                    objSB = new StringBuilder();
                    objSB.Append("<ARTWORKPAGE_ELEMENTGROUP TYPE='RELATION'>");
                    // The group name is the page name, a space, then the localized AP_Group_Shared
                    // resource text; for a page named "Cover" it reads "Cover " followed by that
                    // text.
                    objSB.AppendFormat(
                        "<ELEMENTGROUP><ELEMENTGROUPNAME>{0}</ELEMENTGROUPNAME><DESCRIPTION>This is Default Group</DESCRIPTION>",
                        (strArtworkPageName + " " + Localization.GetStringByPath("ALResource",
                                                                     this.TenantName,
                                                                     this.Language,
                                                                     "AP_Group_Shared")));
                    // The generated group is first in order and flagged as default, which
                    // DeleteArtworkPage later relies on when it looks for ISDEFAULT values of 1.
                    objSB.Append("<ELEMENTGROUPORDER>1</ELEMENTGROUPORDER><ISDEFAULT>1</ISDEFAULT>");
                    strDateCreated = ALCommon.GetInnerValue(ref ArtworkPageXML, "<CREATEDON>", "</CREATEDON>");
                    // CREATEDON is copied to the group only when the page XML has one; otherwise
                    // the element is omitted.
                    if (strDateCreated != null) objSB.AppendFormat("<CREATEDON>{0}</CREATEDON>", strDateCreated);
                    // The current UserID is recorded as the group creator through an
                    // ELEMENTGROUP_CREATOR relation.
                    objSB.AppendFormat("<ELEMENTGROUP_CREATOR TYPE='RELATION'>{0}</ELEMENTGROUP_CREATOR></ELEMENTGROUP>", this.UserID);
                    objSB.Append("</ARTWORKPAGE_ELEMENTGROUP>");
                    // The finished relation block is spliced into the page XML ahead of its
                    // closing ARTWORKPAGE tag, so the group is sent as part of the same create
                    // request.
                    ArtworkPageXML = ALCommon.InsertBefore(ref ArtworkPageXML, "</ARTWORKPAGE>", ref objSB);
                }
                objOpQueueA = new OperationQueue(false);
                objOp = new Operation("ENTITY", "CREATEDATA");
                objOp.AddParameter("INPUTXML", ArtworkPageXML);
                objOpQueueA.AddOperation(objOp);
                // The queue's XML is passed to Execute by reference and then read again by
                // ProcessReturnXML, which takes out the CREATEDATA result.
                strCreateArtworkPageOpQueueXML = objOpQueueA.Xml;
                objOMi = new OMInterface(UserID, Language, TenantName);
                strReturnXML = objOMi.Execute(ref strCreateArtworkPageOpQueueXML);
                // A null result from Execute means success; any other value is an error payload
                // that gets wrapped in this method's own failure code.
                if (strReturnXML == null)
                {
                    ArtworkPageXML = ArtworkProducerEngine.ProcessReturnXML(ref strCreateArtworkPageOpQueueXML, "CREATEDATA");
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_CREATEARTWORKPAGE_FAILED", GetType().ToString(), "CreateArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                }
                // On success this returns null; on failure it returns the error collection and
                // ArtworkPageXML keeps whatever the default-group step left in it.
                return (strReturnXML);
            }
            catch (Exception Ex)
            {
                objErrorCommon.AppendError("APENGINE_PAGE_CREATEARTWORKPAGE_EXCEPTION", GetType().ToString(), "CreateArtworkPage", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine CreateArtworkPage Ends");
            }
        }

        /// <summary>
        /// Same create path as CreateArtworkPage but sends ArtworkPageXML exactly as given, so no
        /// default element group is added when the input has none.
        /// </summary>
        public string CreateArtworkPageWODefGroup(ref string ArtworkPageXML)
        {
            OperationQueue objOpQueueA = null;
            Operation objOp = null;
            string strCreateArtworkPageOpQueueXML = null;
            OMInterface objOMi = null;
            string strReturnXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine CreateArtworkPageWODefGroup Starts");
                objErrorCommon = new ALErrorCommon();
                objOpQueueA = new OperationQueue(false);
                objOp = new Operation("ENTITY", "CREATEDATA");
                objOp.AddParameter("INPUTXML", ArtworkPageXML);
                objOpQueueA.AddOperation(objOp);
                strCreateArtworkPageOpQueueXML = objOpQueueA.Xml;
                objOMi = new OMInterface(UserID, Language, TenantName);
                strReturnXML = objOMi.Execute(ref strCreateArtworkPageOpQueueXML);
                if (strReturnXML == null)
                {
                    ArtworkPageXML = ArtworkProducerEngine.ProcessReturnXML(ref strCreateArtworkPageOpQueueXML, "CREATEDATA");
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_CREATEARTWORKPAGEWODEFGROUP_FAILED", GetType().ToString(), "CreateArtworkPageWODefGroup", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                }
                return (strReturnXML);
            }
            catch (Exception Ex)
            {
                objErrorCommon.AppendError("APENGINE_PAGE_CREATEARTWORKPAGEWODEFGROUP_EXCEPTION", GetType().ToString(), "CreateArtworkPageWODefGroup", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine CreateArtworkPageWODefGroup Ends");
            }
        }

        /// <summary>
        /// Sends ArtworkPageXML as an ENTITY/UPDATEDATA operation; on success the caller's XML is
        /// replaced with the processed UPDATEDATA result. DeleteArtworkPage uses this both to
        /// attach moved groups and to renumber them.
        /// </summary>
        public string UpdateArtworkPage(ref string ArtworkPageXML)
        {
            OperationQueue objOpQueueA = null;
            Operation objOp = null;
            string strUpdateArtworkPageOpQueueXML = null;
            OMInterface objOMi = null;
            string strReturnXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine UpdateArtworkPage Starts");
                objErrorCommon = new ALErrorCommon();
                objOpQueueA = new OperationQueue(false);
                objOp = new Operation("ENTITY", "UPDATEDATA");
                objOp.AddParameter("INPUTXML", ArtworkPageXML);
                objOpQueueA.AddOperation(objOp);
                strUpdateArtworkPageOpQueueXML = objOpQueueA.Xml;
                objOMi = new OMInterface(UserID, Language, TenantName);
                strReturnXML = objOMi.Execute(ref strUpdateArtworkPageOpQueueXML);
                if (strReturnXML == null)
                {
                    ArtworkPageXML = ArtworkProducerEngine.ProcessReturnXML(ref strUpdateArtworkPageOpQueueXML, "UPDATEDATA");
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_UPDATEARTWORKPAGE_FAILED", GetType().ToString(), "UpdateArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                }
                return (strReturnXML);
            }
            catch (Exception Ex)
            {
                objErrorCommon.AppendError("APENGINE_PAGE_UPDATEARTWORKPAGE_EXCEPTION", GetType().ToString(), "UpdateArtworkPage", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine UpdateArtworkPage Ends");
            }
        }

        /// <summary>
        /// Looks up one artwork page by ARTWORKPAGEID and returns it through ArtworkPageXML, which
        /// is set to an empty string on any failure.
        /// </summary>
        public string GetArtworkPage(ulong ArtworkPageID, string FieldCollectionXML, out string ArtworkPageXML)
        {
            StringBuilder objSb = null;
            OMInterface objOMi = null;
            string strReturnXML = null;
            string strReturn = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine GetArtworkPage Starts");
                objErrorCommon = new ALErrorCommon();
                objSb = new StringBuilder();
                objSb.Append("<SEARCH>");
                objSb.Append("<TARGETOBJECT>ARTWORKPAGE</TARGETOBJECT>");
                objSb.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                // The search is sent with AUTHORIZATIONREQUIRED set to False.
                objSb.Append("<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>");
                objSb.Append("<FILTERLIST><FILTER>");
                objSb.Append("<FIELDNAME>ARTWORKPAGEID</FIELDNAME>");
                objSb.Append("<OPERATOR>EQUALTO</OPERATOR>");
                objSb.Append("<FIELDVALUE>" + ArtworkPageID.ToString() + "</FIELDVALUE>");
                objSb.Append("<NAVIGATIONPATH>ARTWORKPAGE</NAVIGATIONPATH>");
                objSb.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                objSb.Append("</FILTER>");
                objSb.Append("</FILTERLIST>");
                objSb.Append("</SEARCH>");
                objOMi = new OMInterface(UserID, Language, TenantName);
                // Null and empty FieldCollectionXML are treated alike: both send null to GetData,
                // so the field set is left to GetData's own default.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    strReturnXML = objOMi.GetData(objSb.ToString(), FieldCollectionXML, ref strReturn);
                }
                else
                {
                    strReturnXML = objOMi.GetData(objSb.ToString(), null, ref strReturn);
                }
                // GetData signals success with a null return and delivers the data through
                // strReturn by reference.
                if (strReturnXML == null)
                {
                    ArtworkPageXML = strReturn;
                    return (null);
                }
                else
                {
                    ArtworkPageXML = "";
                    objErrorCommon.AppendError("APENGINE_PAGE_GETARTWORKPAGE_FAILED", GetType().ToString(), "GetArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
            }
            catch (Exception Ex)
            {
                ArtworkPageXML = "";
                objErrorCommon.AppendError("APENGINE_PAGE_GETARTWORKPAGE_EXCPETION", GetType().ToString(), "GetArtworkPage", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine GetArtworkPage Ends");
            }
        }

        /// <summary>
        /// Lists the artwork pages linked to a source entity, matched by SourceEntityFieldName
        /// equal to SourceEntityID along the ARTWORKPAGE.RelationshipName navigation path; any
        /// FilterXML is added as further filters.
        /// </summary>
        public string GetArtworkPages(ulong SourceEntityID, string SourceEntityFieldName, string RelationshipName, string FilterXML, string FieldCollectionXML, out string ArtworkPagesCollectionXML)
        {
            StringBuilder objSb = null;
            OMInterface objOMi = null;
            string strReturnXml = null;
            string strReturn = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine GetArtworkPages Starts");
                objErrorCommon = new ALErrorCommon();
                objSb = new StringBuilder();
                objSb.Append("<SEARCH>");
                objSb.Append("<TARGETOBJECT>ARTWORKPAGE</TARGETOBJECT>");
                objSb.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                objSb.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");

                // Results are sorted by ARTWORKPAGEORDER in ascending order when no field
                // collection is given, or when the given collection text contains ARTWORKPAGEORDER
                // anywhere; otherwise no sort is requested.
                if (!String.IsNullOrEmpty(FieldCollectionXML))
                {
                  // This is a plain substring test on the raw XML, so any mention of the name,
                  // even inside another field name, turns sorting on.
                  if (FieldCollectionXML.Contains("ARTWORKPAGEORDER"))
                  {
                    objSb.Append("<SORTCOLUMN>ARTWORKPAGEORDER</SORTCOLUMN>");
                    objSb.Append("<SORTORDER>ASC</SORTORDER>");
                  }
                }
                else
                {
                  objSb.Append("<SORTCOLUMN>ARTWORKPAGEORDER</SORTCOLUMN>");
                  objSb.Append("<SORTORDER>ASC</SORTORDER>");
                }

                objSb.Append("<FILTERLIST><FILTER>");
                objSb.Append("<FIELDNAME>" + SourceEntityFieldName + "</FIELDNAME>");
                objSb.Append("<OPERATOR>EQUALTO</OPERATOR>");
                objSb.Append("<FIELDVALUE>" + SourceEntityID.ToString() + "</FIELDVALUE>");
                objSb.Append("<NAVIGATIONPATH>ARTWORKPAGE." + RelationshipName +"</NAVIGATIONPATH>");
                objSb.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                objSb.Append("</FILTER>");

                // FilterXML is placed inside FILTERLIST after the built-in filter, so it must
                // consist of FILTER elements; when null or empty, only the source-entity filter
                // applies.
                if (!string.IsNullOrEmpty(FilterXML))
                {
                    objSb.Append(FilterXML);
                }

                objSb.Append("</FILTERLIST>");
                objSb.Append("</SEARCH>");
                objOMi = new OMInterface(UserID, Language, TenantName);
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    strReturnXml = objOMi.GetData(objSb.ToString(), FieldCollectionXML, ref strReturn);
                }
                else
                {
                    strReturnXml = objOMi.GetData(objSb.ToString(), null, ref strReturn);
                }
                if (strReturnXml == null)
                {
                    ArtworkPagesCollectionXML = strReturn;
                    return (null);
                }
                else
                {
                    ArtworkPagesCollectionXML = "";
                    objErrorCommon.AppendError("APENGINE_PAGE_GETARTWORKPAGES_FAILED", GetType().ToString(), "GetArtworkPages", null, strReturnXml);
                    strReturnXml = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXml);
                }
            }
            catch (Exception Ex)
            {
                ArtworkPagesCollectionXML = "";
                objErrorCommon.AppendError("APENGINE_PAGE_GETARTWORKPAGES_EXCEPTION", GetType().ToString(), "GetArtworkPages", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine GetArtworkPages Ends");
            }
        }

        /// <summary>
        /// Finds the source entity's artwork page whose ISDEFAULT is 1 by combining the
        /// relationship filter with an ISDEFAULT filter in one FILTERLIST.
        /// </summary>
        public string GetDefaultArtworkPage(ulong SourceEntityID, string SourceEntityName, string SourceEntityFieldName, string RelationshipName, string FieldCollectionXML, out string ArtworkPageXML)
        {
            StringBuilder objSb = null;
            OMInterface objOMi = null;
            string strReturnXml = null;
            string strReturn = null;
            // The out parameter is set to null up front so it is assigned on every path; the
            // exception path leaves it null.
            ArtworkPageXML = null;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine GetDefaultArtworkPage Starts");
                objErrorCommon = new ALErrorCommon();
                objSb = new StringBuilder();
                objSb.Append("<SEARCH>");
                objSb.Append("<TARGETOBJECT>ARTWORKPAGE</TARGETOBJECT>");
                objSb.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                objSb.Append("<FILTERLIST><FILTER>");
                objSb.Append("<FIELDNAME>" + SourceEntityFieldName + "</FIELDNAME>");
                objSb.Append("<OPERATOR>EQUALTO</OPERATOR>");
                objSb.Append("<FIELDVALUE>" + SourceEntityID.ToString() + "</FIELDVALUE>");
                objSb.Append("<NAVIGATIONPATH>ARTWORKPAGE." + RelationshipName + "</NAVIGATIONPATH>");
                objSb.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                objSb.Append("</FILTER>");
                // The second filter is evaluated against the page itself rather than through the
                // relationship, which restricts the related pages to the default one.
                objSb.Append("<FILTER>");
                objSb.Append("<FIELDNAME>ISDEFAULT</FIELDNAME>");
                objSb.Append("<OPERATOR>EQUALTO</OPERATOR>)");
                objSb.Append("<FIELDVALUE>1</FIELDVALUE>");
                objSb.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                objSb.Append("<NAVIGATIONPATH>ARTWORKPAGE</NAVIGATIONPATH>");
                objSb.Append("</FILTER>");
                objSb.Append("</FILTERLIST>");
                objSb.Append("</SEARCH>");
                objOMi = new OMInterface(UserID, Language, TenantName);
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    strReturnXml = objOMi.GetData(objSb.ToString(), FieldCollectionXML, ref strReturn);
                }
                else
                {
                    strReturnXml = objOMi.GetData(objSb.ToString(), null, ref strReturn);
                }
                if (strReturnXml == null)
                {
                    ArtworkPageXML = strReturn;
                    return (null);
                }
                else
                {
                    ArtworkPageXML = "";
                    objErrorCommon.AppendError("APENGINE_PAGE_GETDEFAULTARTWORKPAGE_FAILED", GetType().ToString(), "GetDefaultArtworkPage", null, strReturnXml);
                    strReturnXml = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXml);
                }
            }
            catch (Exception Ex)
            {
                objErrorCommon.AppendError("APENGINE_PAGE_GETDEFAULTARTWORKPAGE_EXCEPTION", GetType().ToString(), "GetDefaultArtworkPage", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine GetDefaultArtworkPage Ends");
            }
        }

        /// <summary>
        /// Deletes a non-default artwork page, then lowers by one the order of every sibling page
        /// ranked after it, then moves the deleted page's element groups to the source entity's
        /// default page; the default page's id comes back in MovedToArtworkPageID.
        /// </summary>
        public string DeleteArtworkPage(ulong ArtworkPageID, ulong SourceEntityID, string SourceEntityName, string SourceEntityFieldName, string RelationshipName , out string MovedToArtworkPageID)
        {
            OperationQueue objOpQueueA = null;
            Operation objOp = null;
            OMInterface objOMi = null;
            string strDeleteArtworkPageOpQueueXML = null;
            string strReturnXML = null;
            string strArtworkPageXML = null;
            ElementGroupEngine objElementGroupEngine = null;
            string strFieldCollectionXML = null;
            string strElementGroupsCollectionXML = null;
            string strArtworkPageOrder = null;
            string strArtworkPageID = null;
            string strGetArtworkPagesReturnXML = null;
            string strIsDefault = null;
            string strGetDefaultArtworkPageReturnXML = null;
            string strArtworkPageUpdateXML = null;

            XPathDocument objXPathDocument;
            XPathNavigator objXPathNavigator;
            XPathExpression strXPath;
            XPathNodeIterator objXPathNodeIterator;
            StringBuilder strBuilder;
            ulong iOrder;
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine DeleteArtworkPage Starts");
                objErrorCommon = new ALErrorCommon();
                // Cleared first so it stays null on every failure path; it is set only once the
                // default page has been found.
                MovedToArtworkPageID = null;
                strFieldCollectionXML = @"
                    <FIELDCOLLECTION>
			            <TARGETENTITYFIELDS>
				            <FIELD>ARTWORKPAGEORDER</FIELD>
				            <FIELD>ISDEFAULT</FIELD>
			            </TARGETENTITYFIELDS>
        		    </FIELDCOLLECTION>";
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Before GetArtworkPage");
                // Fetches just the order and default flag of the page to be deleted; both values
                // are needed before the delete, because they cannot be read afterward.
                strReturnXML = GetArtworkPage(ArtworkPageID, strFieldCollectionXML  ,out strArtworkPageXML);
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "After GetArtworkPage");
                if (strReturnXML != null)
                {
                    MovedToArtworkPageID = null;
                    objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_GETARTWORKPAGE_FAILED", GetType().ToString(), "DeleteArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
                strIsDefault = ALCommon.GetInnerValue(ref strArtworkPageXML, "<ISDEFAULT>", "</ISDEFAULT>");
                // A default page is never deleted: the method returns an error before anything is
                // changed, and MovedToArtworkPageID stays null.
                if (strIsDefault == "1")
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_DEFAULTPAGE_FAILED", GetType().ToString(), "DeleteArtworkPage", null, null);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
                strArtworkPageOrder = ALCommon.GetInnerValue(ref strArtworkPageXML, "<ARTWORKPAGEORDER>", "</ARTWORKPAGEORDER>");
                objElementGroupEngine = new ElementGroupEngine(UserID, Language, TenantName);
                strFieldCollectionXML = @"
                    <FIELDCOLLECTION>
			            <TARGETENTITYFIELDS>
				            <FIELD>ELEMENTGROUPID</FIELD>
				            <FIELD>ELEMENTGROUPORDER</FIELD>
                            <FIELD>ISDEFAULT</FIELD>
			            </TARGETENTITYFIELDS>
        		    </FIELDCOLLECTION>";
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Before GetAllElementGroups");
                // The page's element groups, with their ids, orders and default flags, are read
                // before the delete so they can be reattached to the default page afterward.
                strReturnXML = objElementGroupEngine.GetAllElementGroups(ArtworkPageID , strFieldCollectionXML , out strElementGroupsCollectionXML);
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "After GetAllElementGroups");
                if (strReturnXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_GETALLELEMENTGROUPS_FAILED", GetType().ToString(), "DeleteArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
                // The delete is a single ENTITY/DELETE operation addressed by entity id and the
                // ARTWORKPAGE type name; from here on, any failure returns an error with the page
                // already deleted.
                objOpQueueA = new OperationQueue(false);
                objOp = new Operation("ENTITY", "DELETE");
                objOp.AddParameter("ENTITYID", ArtworkPageID.ToString());
                objOp.AddParameter("ENTITYTYPENAME", "ARTWORKPAGE");
                objOpQueueA.AddOperation(objOp);
                strDeleteArtworkPageOpQueueXML = objOpQueueA.Xml;
                objOMi = new OMInterface(UserID, Language, TenantName);
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Before Deleting the ArtworkPage");
                strReturnXML = objOMi.Execute(ref strDeleteArtworkPageOpQueueXML);
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "After Deleting the ArtworkPage");
                if (strReturnXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_FAILED", GetType().ToString(), "DeleteArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
                objOpQueueA = null;
                objOp = null;
                objOMi = null;
                strFieldCollectionXML = @"<FIELDCOLLECTION>;
                                        <TARGETENTITYFIELDS>
                                            <FIELD>ARTWORKPAGEID</FIELD><FIELD>ARTWORKPAGEORDER</FIELD>
                                        </TARGETENTITYFIELDS>
                                       </FIELDCOLLECTION>";
                // Re-reads the remaining sibling pages with their ids and orders so the gap left
                // by the deleted page can be closed.
                strReturnXML = GetArtworkPages(SourceEntityID, SourceEntityFieldName, RelationshipName, null , strFieldCollectionXML, out strGetArtworkPagesReturnXML);
                if (strReturnXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_GETARTWORKPAGES_FAILED", GetType().ToString(), "DeleteArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
                objXPathDocument = new XPathDocument(new StringReader(strGetArtworkPagesReturnXML));
                objXPathNavigator = objXPathDocument.CreateNavigator();
                // In XPath a comparison between node text and a string is numeric, so a deleted
                // order of 2 selects pages ordered 3, 4 and so on, not a string comparison. If no
                // order was read, the value converts to NaN and no pages are selected.
                strXPath = XPathExpression.Compile("//ARTWORKPAGE [ARTWORKPAGEORDER/text() > '" + strArtworkPageOrder + "']");
                objXPathNodeIterator = objXPathNavigator.Select(strXPath);
                // When no sibling is ranked after the deleted page, for example when the last page
                // was deleted, the reorder request is skipped altogether.
                if (objXPathNodeIterator.Count > 0)
                {
                    strBuilder = new StringBuilder();
                    iOrder = 0;
                    // The order update is built as a change to the source entity, nesting each
                    // modified page under its RelationshipName relation, so all the renumbering
                    // goes out in one UPDATEDATA request.
                    strBuilder.Append("<" + SourceEntityName + "><" + SourceEntityFieldName+ ">" + SourceEntityID + "</" + SourceEntityFieldName + "><"+ RelationshipName + " TYPE='RELATION'> ");
                    while (objXPathNodeIterator.MoveNext())
                    {
                        objXPathNavigator = objXPathNodeIterator.Current;
                        // Each selected order is greater than the deleted page's order, so
                        // subtracting one keeps it at or above that order; for example, 3 and 4
                        // become 2 and 3 after order 2 is deleted.
                        iOrder = Convert.ToUInt64(objXPathNavigator.SelectSingleNode("ARTWORKPAGEORDER").Value);
                        strBuilder.Append("<ARTWORKPAGE MODIFIED='TRUE'><ARTWORKPAGEID>" + objXPathNavigator.SelectSingleNode("ARTWORKPAGEID") + "</ARTWORKPAGEID>");
                        strBuilder.Append("<ARTWORKPAGEORDER>" + (iOrder - 1) + "</ARTWORKPAGEORDER></ARTWORKPAGE>");
                    }
                    strBuilder.Append("</" + RelationshipName + "></" + SourceEntityName + ">");
                    objOpQueueA = new OperationQueue(false);
                    objOp = new Operation("ENTITY", "UPDATEDATA");
                    objOp.AddParameter("INPUTXML", strBuilder.ToString());
                    objOpQueueA.AddOperation(objOp);
                    strDeleteArtworkPageOpQueueXML = objOpQueueA.Xml;
                    objOMi = new OMInterface(UserID, Language, TenantName);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Before Order adjustment of pages");
                    strReturnXML = objOMi.Execute(ref strDeleteArtworkPageOpQueueXML);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "After Order adjustment of pages");
                    if (strReturnXML != null)
                    {
                        objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_PAGEORDERING_FAILED", GetType().ToString(), "DeleteArtworkPage", null, strReturnXML);
                        strReturnXML = objErrorCommon.ErrorCollectionXML;
                        return (strReturnXML);
                    }
                }
                // The default page is fetched together with the ids of its current element groups,
                // which are used to count how many groups it already has.
                strFieldCollectionXML = @"<FIELDCOLLECTION>
		                                    <TARGETENTITYFIELDS>
			                                    <FIELD>ARTWORKPAGEID</FIELD>
			                                    <FIELD>ARTWORKPAGEORDER</FIELD>
		                                    </TARGETENTITYFIELDS>
		                                    <RELATEDENTITYFIELDS NavigationPath='ARTWORKPAGE.ARTWORKPAGE_ELEMENTGROUP'>
			                                    <FIELD>ELEMENTGROUPID</FIELD>
		                                    </RELATEDENTITYFIELDS>
	                                    </FIELDCOLLECTION>";
                strReturnXML = GetDefaultArtworkPage(SourceEntityID, SourceEntityName, SourceEntityFieldName , RelationshipName , strFieldCollectionXML , out strGetDefaultArtworkPageReturnXML);
                if (strReturnXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_GETDEFAULTARTWORKPAGE_FAILED", GetType().ToString(), "DeleteArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
                strArtworkPageID = ALCommon.GetInnerValue(ref strGetDefaultArtworkPageReturnXML, "<ARTWORKPAGEID>", "</ARTWORKPAGEID>");
                // The default page's id is reported to the caller even if one of the later move
                // steps fails.
                MovedToArtworkPageID = strArtworkPageID;
                objXPathNavigator = null;
                objXPathDocument = null;
                objXPathDocument = new XPathDocument(new StringReader(strGetDefaultArtworkPageReturnXML));
                objXPathNavigator = objXPathDocument.CreateNavigator();
                objXPathNodeIterator = objXPathNavigator.Select("//ELEMENTGROUP");
                // Despite its name, this value is the first element-group order given to moved
                // groups: it starts after the default page's existing groups. If that page has 2
                // groups, three moved groups get orders 3, 4 and 5.
                int ArtworkPageOrder=objXPathNodeIterator.Count + 1;

                objXPathDocument = null;
                objXPathNavigator = null;
                objXPathNodeIterator = null;

                // Iterates the groups read from the deleted page before it was removed, not the
                // default page's groups.
                objXPathDocument = new XPathDocument(new StringReader(strElementGroupsCollectionXML));
                objXPathNavigator = objXPathDocument.CreateNavigator();
                objXPathNodeIterator = objXPathNavigator.Select("//ELEMENTGROUP");


                // Two separate update documents are built: sbArtworkPage attaches each moved group
                // to the default page, and sbElementGroup renumbers those groups under that page's
                // relation.
                StringBuilder  sbElementGroup = new StringBuilder();
                StringBuilder  sbArtworkPage = new StringBuilder();

                sbElementGroup.Append("<ARTWORKPAGE><ARTWORKPAGEID>" + strArtworkPageID + "</ARTWORKPAGEID><ARTWORKPAGE_ELEMENTGROUP TYPE='RELATION'>");
                sbArtworkPage.Append("<ARTWORKPAGE><ARTWORKPAGEID>" + strArtworkPageID + "</ARTWORKPAGEID>");

                while (objXPathNodeIterator.MoveNext())
                {
                    objXPathNavigator = objXPathNodeIterator.Current;
                    // Each moved group is added as its own ARTWORKPAGE_ELEMENTGROUP relation entry
                    // holding only the group id.
                    sbArtworkPage.Append("<ARTWORKPAGE_ELEMENTGROUP TYPE='RELATION'>" + objXPathNavigator.SelectSingleNode("ELEMENTGROUPID").InnerXml + "</ARTWORKPAGE_ELEMENTGROUP>");
                    sbElementGroup.Append("<ELEMENTGROUP MODIFIED='TRUE'>");
                    sbElementGroup.Append("<ELEMENTGROUPID>" + objXPathNavigator.SelectSingleNode("ELEMENTGROUPID").InnerXml + "</ELEMENTGROUPID>");
                    sbElementGroup.Append("<ELEMENTGROUPORDER>" + ArtworkPageOrder++ + "</ELEMENTGROUPORDER>");
                    // A moved group that was the default group on the deleted page has its flag
                    // reset to 0. Groups that were not default get no ISDEFAULT element, so their
                    // flag is left as it was.
                    if (objXPathNavigator.SelectSingleNode("ISDEFAULT").InnerXml == "1")
                    {
                        sbElementGroup.Append("<ISDEFAULT>0</ISDEFAULT>");
                    }
                    sbElementGroup.Append("</ELEMENTGROUP>");
                }
                sbElementGroup.Append("</ARTWORKPAGE_ELEMENTGROUP></ARTWORKPAGE>");
                sbArtworkPage.Append("</ARTWORKPAGE>");
                strArtworkPageUpdateXML = sbArtworkPage.ToString();

                // The groups are attached to the default page first, and only then renumbered
                // under that page's relation, so a failure here leaves the groups in place with
                // their old orders.
                strReturnXML = UpdateArtworkPage(ref strArtworkPageUpdateXML);
                if (strReturnXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_MOVEGROUPS_FAILED", GetType().ToString(), "DeleteArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
                strArtworkPageUpdateXML = sbElementGroup.ToString();
                strReturnXML = UpdateArtworkPage(ref strArtworkPageUpdateXML);
                if (strReturnXML != null)
                {
                    objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_MOVEDGROUPORDERING_FAILED", GetType().ToString(), "DeleteArtworkPage", null, strReturnXML);
                    strReturnXML = objErrorCommon.ErrorCollectionXML;
                    return (strReturnXML);
                }
                // Null signals that the delete, the page reordering and the group move all
                // succeeded.
                return (null);
            }
            catch (Exception Ex)
            {
                // On an exception the out value is reset to null, even if the default page's id
                // had already been assigned.
                MovedToArtworkPageID = null;
                objErrorCommon.AppendError("APENGINE_PAGE_DELETEARTWORKPAGE_EXCEPTION", GetType().ToString(), "DeleteArtworkPage", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ArtworkPage.cs", SessionID.ToString(), "Engine DeleteArtworkPage Ends");
            }
        }
    }
}
