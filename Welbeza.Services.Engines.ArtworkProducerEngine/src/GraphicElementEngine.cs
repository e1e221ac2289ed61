/*
 * Manages graphic elements for the artwork producer. Each public method builds XML request text,
 * sends it through OMInterface (operation queues for create, update and delete, searches for
 * reads) or through ElementGroupEngine, and treats a null return as success. Anything else is
 * wrapped by the shared objErrorCommon field into an error collection XML, which the method
 * returns. After a graphic element is created, updated or deleted, the code keeps two related
 * stores in line with it. One is a section named tag_id, created under a campaign\design\format
 * path through ArtworkProducerCommon or Section. The other is a format cache kept through
 * ArtworkProducerCache. Display order is kept dense: a create appends at count + 1, and deleting
 * by numeric id moves every later element down by one.
 */
using System;
using System.Text;
using Welbeza;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Framework;
using Welbeza.Services.Engines.DAMEngine;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// The user, language, tenant and session values come from ALBaseEngine. They are passed on to
    /// every helper engine, OMInterface and cache object this class creates, so all of them act for
    /// the same user and tenant.
    /// </summary>
    public class GraphicElementEngine : ALBaseEngine
    {
        /// <summary>
        /// Error collector shared by all methods of an instance. Most methods assign a fresh one at
        /// their start. Nested calls (GetAllGraphicElements from CreateGraphicElement,
        /// DeleteGraphicElement from DeleteGraphicElements) replace it too, so the outer method
        /// appends its later errors to the collector the inner call left behind.
        /// </summary>
        ALErrorCommon objErrorCommon;
        /// <summary>
        /// Used only in catch blocks. It is never reset at the start of a method. Its current
        /// value, possibly error XML from an earlier exception on the same instance, is passed to
        /// AppendError, and the field is then overwritten with the new collection.
        /// </summary>
        private string ReturnErrorXML;
        /// <summary>
        /// Holds only the backslash. It is handed to RepalceUnwantedCharacter for campaign, design,
        /// format and tag names, because those names are joined with backslashes into section names
        /// and paths.
        /// </summary>
        private char[] CharToReplace = new char[] { '\\' };
        /// <summary>
        /// Passes nothing to the base, so the user, language and tenant values stay whatever
        /// ALBaseEngine sets by default.
        /// </summary>
        public GraphicElementEngine()
        { }
        /// <summary>
        /// Normal constructor. The three values given here are reused by every helper object the
        /// methods create.
        /// </summary>
        public GraphicElementEngine(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName) { }
        /// <summary>
        /// Creates a graphic element and places it in an element group. The group can be given by
        /// ElementGroupID, found as the default group related to SourceFieldName = SourceFieldValue
        /// through RelationShipName, or created as a new default group when neither yields an id.
        /// GraphicElementXML must contain a closing GRAPHICELEMENT tag, because fields are inserted
        /// in front of it. On return it holds the created data. Returns null on success, otherwise
        /// error collection XML.
        /// </summary>
        public string CreateGraphicElement(string ElementGroupID, string SourceFieldName, string SourceFieldValue, string RelationShipName, ref string GraphicElementXML)
        {
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string OperationQueueXML = null;
            OMInterface objOMInterface = null;
            string OperationQueueResultXml = null;
            StringBuilder sbFilter = null;
            StringBuilder sbFieldCollection = null;
            ElementGroupEngine objElementGroupEngine = null;
            string ReturnOutputElementGroupXML = null;
            int ElementDisplayOrder = 0;
            StringBuilder sbCreateInput = null;
            StringBuilder sbUpdateInput = null;
            string CreateGroupXML = null;
            string GraphicTagName = null;
            string OldGraphicElementID=null;
            string CreateGroupOutputXML;
            string GroupingFlag;
            string AssetSelection;
            string SearchXML;
            string ReturnOutputXML = null;
            string CampaignName, DesignName, FormatName,SectionPath, SectionName;
            try
            {
                // Logging and the fresh error collector come first, so every later failure path
                // can append to objErrorCommon.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine CreateGraphicElement Starts");
                objErrorCommon = new ALErrorCommon();
                // Three cases are handled. An empty id with all three source values looks up the
                // default group. An empty id without them leaves the id empty, and a new group is
                // built below. A given id is used directly, and only its element count is read.
                if (ElementGroupID == null || ElementGroupID == "")
                {
                    // All three source values must be non-empty; if any is missing, no lookup
                    // happens and the element will be created together with a new default group.
                    if (SourceFieldValue != null && SourceFieldValue != "" && SourceFieldName != null && SourceFieldName != "" && RelationShipName != null && RelationShipName !="")
                    {
                        // Filter on the group's related record. For relationship R the navigation
                        // path becomes ELEMENTGROUP.R, and the field and value are inserted as
                        // given, without escaping.
                        sbFilter = new StringBuilder();
                        sbFilter.Append("<FILTER><FIELDNAME>");
                        sbFilter.Append(SourceFieldName);
                        sbFilter.Append("</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>");
                        sbFilter.Append(SourceFieldValue);
                        sbFilter.Append("</FIELDVALUE>");
                        sbFilter.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                        sbFilter.Append("<NAVIGATIONPATH>ELEMENTGROUP.");
                        sbFilter.Append(RelationShipName);
                        sbFilter.Append("</NAVIGATIONPATH></FILTER>");

                        // Only the GRAPHICELEMENTID of each element already in the group is
                        // requested. That is enough to count them for the new display order.
                        sbFieldCollection = new StringBuilder();
                        sbFieldCollection.Append("<FIELDCOLLECTION>");
                        sbFieldCollection.Append("<RELATEDENTITYFIELDS NavigationPath='ELEMENTGROUP.ELEMENTGROUP_GRAPHICELEMENT'>");
                        sbFieldCollection.Append("<FIELD>GRAPHICELEMENTID</FIELD>");
                        sbFieldCollection.Append("</RELATEDENTITYFIELDS>");
                        sbFieldCollection.Append("</FIELDCOLLECTION>");

                        objElementGroupEngine = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before GetDefaultElementGroup");

                        // A null return means the lookup succeeded. ReturnOutputElementGroupXML
                        // then holds the group and its element ids.
                        OperationQueueResultXml = objElementGroupEngine.GetDefaultElementGroup(sbFilter.ToString(), sbFieldCollection.ToString(), out ReturnOutputElementGroupXML);

                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After GetDefaultElementGroup");

                        if (OperationQueueResultXml == null)
                        {

                            // If no default group exists for that source record, the result has no
                            // ELEMENTGROUPID. The id then stays without a value, and the
                            // default-group creation below runs.
                            ElementGroupID = ALCommon.GetInnerValue(ref ReturnOutputElementGroupXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                            // Counts closing GRAPHICELEMENTID tags. For example, a group that
                            // already holds 3 elements yields 3, and the new element gets order 4.
                            ElementDisplayOrder = ALCommon.GetTotalOccurrences(ref ReturnOutputElementGroupXML, "</GRAPHICELEMENTID>");
                        }
                        else
                        {
                            // The lookup's own error XML is nested inside a new entry, so the
                            // caller sees both the engine-level code and the cause.
                            objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_GETDEFAULTELEMENTGROUP_FAILED", this.GetType().ToString(), "CreateGraphicElement", null, OperationQueueResultXml);
                            OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                            return  OperationQueueResultXml;
                        }
                    }
                }
                else
                {
                    UInt64 ExistingGroupID;
                    // A non-numeric ElementGroupID skips the count, so the order stays 0 and
                    // becomes 1. The raw id is still written as the group relation below.
                    if (UInt64.TryParse(ElementGroupID, out ExistingGroupID))
                    {
                        string ExistingElementsXML = null;
                        // GetAllGraphicElements replaces objErrorCommon and already returns a
                        // finished error collection. That is why its result is returned unchanged
                        // rather than wrapped again.
                        OperationQueueResultXml = GetAllGraphicElements(ExistingGroupID, "<FIELDCOLLECTION><TARGETENTITYFIELDS><FIELD>GRAPHICELEMENTID</FIELD></TARGETENTITYFIELDS></FIELDCOLLECTION>", out ExistingElementsXML);
                        if (OperationQueueResultXml != null)
                        {
                            return OperationQueueResultXml;
                        }
                        // Same count rule as the default-group path: 0 existing ids gives order 1,
                        // and 5 gives order 6.
                        ElementDisplayOrder = ALCommon.GetTotalOccurrences(ref ExistingElementsXML, "</GRAPHICELEMENTID>");
                    }
                }

                // Fields added to the caller's element XML: display order, creator and, when
                // known, the group relation.
                sbCreateInput = new StringBuilder();
                sbCreateInput.Append("<ELEMENTDISPLAYORDER>");
                // ElementDisplayOrder stays 0 when no existing group was found. In that case the
                // new element gets order 1.
                sbCreateInput.Append(ElementDisplayOrder + 1);
                sbCreateInput.Append("</ELEMENTDISPLAYORDER>");
                // The creating user is linked as a relation, using this engine's UserID.
                sbCreateInput.Append("<GRAPHICELEMENT_CREATOR TYPE='RELATION'>");
                sbCreateInput.Append(this.UserID);
                sbCreateInput.Append("</GRAPHICELEMENT_CREATOR>");
                // Without a group id the element carries no group relation of its own. It is
                // instead nested inside the new group's ELEMENTGROUP_GRAPHICELEMENT below.
                if (ElementGroupID != null && ElementGroupID != "")
                {
                    sbCreateInput.Append("<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>");
                    sbCreateInput.Append(ElementGroupID);
                    sbCreateInput.Append("</ELEMENTGROUP_GRAPHICELEMENT>");
                }
                // The combined text is written back to the ref parameter, so the caller's string
                // already holds the added fields even if a later step fails.
                GraphicElementXML = ALCommon.InsertBefore(ref GraphicElementXML, "</GRAPHICELEMENT>", ref sbCreateInput);

                // No group id is known yet, so a default group is created. The new element is
                // embedded in it, and both are saved in one CreateElementGroup call.
                if (ElementGroupID == null || ElementGroupID == "")
                {
                    sbUpdateInput = new StringBuilder();
                    // The new group is always named Default, with order 1 and ISDEFAULT 1. That
                    // marks it as the group GetDefaultElementGroup looks for on later calls.
                    sbUpdateInput.Append("<ELEMENTGROUP><ELEMENTGROUPNAME>Default</ELEMENTGROUPNAME><DESCRIPTION>Default Group</DESCRIPTION><ELEMENTGROUPORDER>1</ELEMENTGROUPORDER><ISDEFAULT>1</ISDEFAULT>");
                    // CREATEDON is split into separate day, month, year, hour, minute and second
                    // elements taken from the local clock.
                    sbUpdateInput.AppendFormat("<CREATEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></CREATEDON>", System.DateTime.Now.Day, System.DateTime.Now.Month, System.DateTime.Now.Year, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second);

                    // Links the group to the source record, with an element named after the
                    // relationship. For example, relationship R and value 9 give <R
                    // TYPE='RELATION'>9</R>. If either is empty the group has no such link.
                    if (RelationShipName != null && SourceFieldValue != null && RelationShipName != "" && SourceFieldValue != "")
                    {
                        sbUpdateInput.AppendFormat("<{0} TYPE='RELATION'>{1}</{2}>", RelationShipName, SourceFieldValue, RelationShipName);
                    }
                    sbUpdateInput.AppendFormat("<ELEMENTGROUP_CREATOR TYPE='RELATION'>{0}</ELEMENTGROUP_CREATOR>", this.UserID);
                    // The complete element XML, including the fields inserted above, becomes the
                    // content of the group's element relation.
                    sbUpdateInput.AppendFormat("<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>{0}</ELEMENTGROUP_GRAPHICELEMENT></ELEMENTGROUP>", GraphicElementXML);
                    CreateGroupXML = sbUpdateInput.ToString();
                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before CreateElementGroup");

                    // The engine already exists when the default-group lookup ran; it is created
                    // here only for the path where the lookup was skipped.
                    if (objElementGroupEngine == null)
                    {
                        objElementGroupEngine = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                    }
                    // CreateGroupXML is passed by ref. On success the following lines read the
                    // created group's XML from it.
                    OperationQueueResultXml = objElementGroupEngine.CreateElementGroup(ref CreateGroupXML);

                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After CreateElementGroup");

                    if (OperationQueueResultXml != null)
                    {
                        objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_CREATEELEMENTGROUP_FAILED", this.GetType().ToString(), "CreateGraphicElement", null, OperationQueueResultXml);
                        OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                        return OperationQueueResultXml;
                    }
                                        
                    // From here the caller's GraphicElementXML holds the whole created group, not
                    // just the element. The id, format and group values below are read from that
                    // group XML.
                    GraphicElementXML = CreateGroupXML;
                    // The first GRAPHICELEMENTID in the group XML is the new element's id; it
                    // names the section and keys the cache.
                    OldGraphicElementID = ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");

                    // Matches only the single-quoted attribute form TYPE='RELATION'. If the
                    // returned XML uses double quotes, the format value stays empty.
                    CreateGroupOutputXML = ALCommon.GetInnerValue(ref GraphicElementXML, "<FORMAT_GRAPHICELEMENT TYPE='RELATION'>", "</FORMAT_GRAPHICELEMENT>");

                    ArtworkProducerCache objArtworkProducerCacheGroup = new ArtworkProducerCache(UserID, Language, TenantName);

                    // Updates the format cache for the new element. The value returned is replaced
                    // by later steps before any test, so a cache failure does not make the create
                    // fail.
                    OperationQueueResultXml = objArtworkProducerCacheGroup.CreateCacheForGraphicElement(GraphicElementXML, OldGraphicElementID, CreateGroupOutputXML);

                    // The new group's id is read back so the section lookup below can follow that
                    // group up to its campaign.
                    ElementGroupID = ALCommon.GetInnerValue(ref GraphicElementXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");

                }
                else
                {
                    // Known group: only the element is created, with a single CREATEDATA operation
                    // whose INPUTXML is the element XML built above.
                    objOperationQueue = new OperationQueue(false);
                    objOperation = new Operation("ENTITY", "CREATEDATA");
                    objOperation.AddParameter("INPUTXML", GraphicElementXML);
                    objOperationQueue.AddOperation(objOperation);
                    OperationQueueXML = objOperationQueue.Xml;
                    objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before CreateGraphicElement");

                    // OperationQueueXML is passed by ref. ProcessReturnXML below reads the created
                    // element from it.
                    OperationQueueResultXml = objOMInterface.Execute(ref OperationQueueXML);

                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After CreateGraphicElement");
                    if (OperationQueueResultXml != null)
                    {
                        objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_FAILED", this.GetType().ToString(), "CreateGraphicElement", null, OperationQueueResultXml);
                        OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                        return OperationQueueResultXml;
                    }
                    // The caller's GraphicElementXML is replaced by the created element as
                    // returned, which now carries its new GRAPHICELEMENTID.
                    GraphicElementXML = ArtworkProducerEngine.ProcessReturnXML(ref OperationQueueXML, "CREATEDATA");
                    OldGraphicElementID = ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");

                    CreateGroupOutputXML = ALCommon.GetInnerValue(ref GraphicElementXML, "<FORMAT_GRAPHICELEMENT TYPE='RELATION'>", "</FORMAT_GRAPHICELEMENT>");

                    ArtworkProducerCache objArtworkProducerCacheGE = new ArtworkProducerCache(UserID, Language, TenantName);

                    // Same cache step as in the new-group path. Its result is overwritten before
                    // being tested, so it does not decide the return value.
                    OperationQueueResultXml = objArtworkProducerCacheGE.CreateCacheForGraphicElement(GraphicElementXML, OldGraphicElementID, CreateGroupOutputXML);

                }

                // Read from the created data. These two flags decide whether the element needs a
                // section.
                GroupingFlag = ALCommon.GetInnerValue(ref GraphicElementXML, "<BELONGSTOSET>", "</BELONGSTOSET>");
                AssetSelection = ALCommon.GetInnerValue(ref GraphicElementXML, "<ALLOWASSETSELECTION>", "</ALLOWASSETSELECTION>");

                // Only the exact string "1" counts. Values such as "true" or "0", or a missing
                // tag, skip section creation, and the method returns null.
                if ((AssetSelection != null && AssetSelection == "1") || (GroupingFlag != null && GroupingFlag == "1"))
                {
                    // Re-read from GraphicElementXML. In both branches this is the created data,
                    // so the id matches the one given to the cache.
                    OldGraphicElementID = ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");

                    // Special characters in the tag name are decoded before the name is used in a
                    // section name.
                    GraphicTagName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICTAGNAME>", "</GRAPHICTAGNAME>"));
                    
                    // Only a null id skips the section step. In both branches above the id is set
                    // by this point, either given, looked up or read back from the new group.
                    if (ElementGroupID != null)
                    {
                        // Walks from the group up through artwork page, format and design to
                        // campaign, so one search returns all three names and ids needed for the
                        // section path.
                        SearchXML = "<SEARCH>" +
                                                    "<TARGETOBJECT>ELEMENTGROUP</TARGETOBJECT>" +
						                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                                    "<TARGETENTITY>" +
                                                            "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                                            "<FILTERLIST>" +
			                                                    "<FILTER>" +
                                                                    "<EXPRESSION>ELEMENTGROUPID</EXPRESSION>" +
				                                                    "<OPERATOR>EQUALTO</OPERATOR>" +
				                                                    "<EXPRESSIONVALUE>" + ElementGroupID + "</EXPRESSIONVALUE>" +
                                                                    "<FILTERID>1</FILTERID>" +
				                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
			                                                    "</FILTER>" +
		                                                     "</FILTERLIST>" +
                                                    "<RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>" +
                                                            "<RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>" +
                                                                    "<RELATIONSHIP NAME='DESIGN_FORMAT'>" +
                                                                                "<RELATIONSHIP NAME='CAMPAIGN_DESIGN'>" +
                                                                               "</RELATIONSHIP>" +
                                                                        "</RELATIONSHIP>" +
                                                            "</RELATIONSHIP>" +
                                                    "</RELATIONSHIP>" +
                                                    "</TARGETENTITY>" +
                                                  "</SEARCH>";
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before GETGROUPDETAILS");

                        // The interface exists already in the known-group branch. The new-group
                        // branch never created one, so it is built here.
                        if (objOMInterface == null)
                        {
                            objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                        }
                        // A null return means success, and ReturnOutputXML then holds the nested
                        // group hierarchy.
                        OperationQueueResultXml = objOMInterface.GetHierarchialData(SearchXML, ref ReturnOutputXML);

                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After GETGROUPDETAILS");

                        // Reset before the result is tested, so a failed search leaves them null
                        // and the error branch returns.
                        CampaignName = null;
                        DesignName = null;
                        FormatName = null;
                        SectionName = null;

                        if (OperationQueueResultXml == null)
                        {
                            // The names are decoded and then passed through the backslash
                            // replacement. Backslash is the separator between the levels of
                            // SectionName, so a name containing one would otherwise look like an
                            // extra level.
                            CampaignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref ReturnOutputXML, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>"));
                            DesignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref ReturnOutputXML, "<DESIGNNAME>", "</DESIGNNAME>"));
                            FormatName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref ReturnOutputXML, "<FORMATNAME>", "</FORMATNAME>"));
                            OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref FormatName, this.CharToReplace);
                            OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref CampaignName, this.CharToReplace);
                            OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref DesignName, this.CharToReplace);
                            OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref GraphicTagName, this.CharToReplace);

                            // Builds campaign_id\design_id\format_id. For example, campaign Spring
                            // 12, design Print 7 and format A4 3 give Spring_12\Print_7\A4_3.
                            SectionName = 
                                CampaignName
                                + "_" + ALCommon.GetInnerValue(ref ReturnOutputXML, "<CAMPAIGNID>", "</CAMPAIGNID>")
                                + "\\" + DesignName + "_" + ALCommon.GetInnerValue(ref ReturnOutputXML, "<DESIGNID>", "</DESIGNID>")
                                + "\\" + FormatName + "_" + ALCommon.GetInnerValue(ref ReturnOutputXML, "<FORMATID>", "</FORMATID>");

                        }
                        else
                        {
                            // A failed hierarchy search stops the method with an error even though
                            // the element and its cache entry were already created.
                            objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_GETGROUPDETAILS_FAILED", this.GetType().ToString(), "CreateGraphicElement", null, OperationQueueResultXml);
                            OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                            return OperationQueueResultXml;
                        }

                        // In C#, string concatenation never yields null, so after a successful
                        // search this test always passes. Missing parts become empty text, as in
                        // _\Print_7\A4_3.
                        if (SectionName != null)
                        {
                            ArtworkProducerCommon objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
                            SectionPath = null;
                            // Definition mode is set before CreateSection, and the other section
                            // calls in this file set it the same way.
                            objArtworkProducerCommon.Mode = ArtworkProducerCommon.ModeType.Definition;

                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before CreateSection");

                            // The section is named tag_id. For example, tag Logo on element 45
                            // gives Logo_45 under the SectionName path, which is how the ENDSWITH
                            // search in UpdateGraphicElement finds it again.
                            OperationQueueResultXml = objArtworkProducerCommon.CreateSection(GraphicTagName + "_" + OldGraphicElementID, SectionName, out SectionPath);

                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After CreateSection");
                            if (OperationQueueResultXml != null)
                            {
                                objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_CREATESECTION_FAILED", this.GetType().ToString(), "CreateGraphicElement", null, OperationQueueResultXml);
                                OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                                return OperationQueueResultXml;
                            }

                        }
                    }
                }
                // Success, including the case where neither flag is "1" and no section was needed.
                return null;
            }
            catch (Exception e)
            {
                // Any exception, including one from a helper, is turned into an error collection
                // instead of propagating to the caller.
                objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_EXCEPTION", this.GetType().ToString(), "CreateGraphicElement", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Runs on every return path and after exceptions, so each Starts log entry gets a
                // matching Ends entry.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine CreateGraphicElement Ends");
            }
        }

        /// <summary>
        /// Creates a graphic element whose XML is already complete, including any group relation.
        /// It adds no display order or creator fields. It then creates the section when asset
        /// selection or grouping is set, and finally updates the format cache. GraphicElementXML is
        /// replaced by the created data. Returns null on success, otherwise error collection XML.
        /// </summary>
        public string CreateGraphicElement(ref string GraphicElementXML)
        {
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string OperationQueueXML = null;
            OMInterface objOMInterface = null;
            string OperationQueueResultXml = null;
            string OldGraphicElementID=null;
            string GroupingFlag;
            string AssetSelection;
            string GraphicTagName = null;
            string OldOutputXML=null;
            string CampaignName, DesignName, FormatName, SectionPath,SectionName ;
            string SearchXML=null;
            string ReturnOutputXML=null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine CreateGraphicElement Starts");
                objErrorCommon = new ALErrorCommon();
                

                // A single CREATEDATA operation carrying the caller's XML unchanged.
                objOperationQueue = new OperationQueue(false);
                objOperation = new Operation("ENTITY", "CREATEDATA");
                objOperation.AddParameter("INPUTXML", GraphicElementXML);
                objOperationQueue.AddOperation(objOperation);
                OperationQueueXML = objOperationQueue.Xml;
                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

                // OperationQueueXML is passed by ref; the created element is read from it below.
                OperationQueueResultXml = objOMInterface.Execute(ref OperationQueueXML);

                if (OperationQueueResultXml != null)
                {
                    objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_FAILED", this.GetType().ToString(), "CreateGraphicElement", null, OperationQueueResultXml);
                    OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                    return OperationQueueResultXml;
                }
                // From here GraphicElementXML holds the created element, including its new
                // GRAPHICELEMENTID.
                GraphicElementXML = ArtworkProducerEngine.ProcessReturnXML(ref OperationQueueXML, "CREATEDATA");
                OldGraphicElementID = ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");


                // Matches only the double-quoted attribute form TYPE="RELATION" of the format
                // relation. The value goes to the cache call at the end.
                OldOutputXML = ALCommon.GetInnerValue(ref GraphicElementXML, "<FORMAT_GRAPHICELEMENT TYPE=\"RELATION\">", "</FORMAT_GRAPHICELEMENT>");

                GroupingFlag = ALCommon.GetInnerValue(ref GraphicElementXML, "<BELONGSTOSET>", "</BELONGSTOSET>");
                AssetSelection = ALCommon.GetInnerValue(ref GraphicElementXML, "<ALLOWASSETSELECTION>", "</ALLOWASSETSELECTION>");

                // As in the other overload, only the exact string "1" in either flag triggers
                // section creation.
                if ((AssetSelection != null && AssetSelection == "1") || (GroupingFlag != null && GroupingFlag == "1"))
                {
                    GraphicTagName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICTAGNAME>", "</GRAPHICTAGNAME>"));

                    // The group relation is searched first with single-quoted and then with
                    // double-quoted TYPE, so either form in the returned XML yields the group id.
                    string OldElementGroupID = ALCommon.GetInnerValue(ref GraphicElementXML, "<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>", "</ELEMENTGROUP_GRAPHICELEMENT>");

                    if (OldElementGroupID == null)
                    {
                        OldElementGroupID = ALCommon.GetInnerValue(ref GraphicElementXML, "<ELEMENTGROUP_GRAPHICELEMENT TYPE=\"RELATION\">", "</ELEMENTGROUP_GRAPHICELEMENT>");
                    }
                    
                    // If the element has no group relation in either form, the section step is
                    // skipped and only the cache is updated.
                    if (OldElementGroupID != null)
                    {
                        // Same upward walk from element group to campaign as in the other
                        // overload, keyed by the group id found above.
                        SearchXML = "<SEARCH>" +
                                                    "<TARGETOBJECT>ELEMENTGROUP</TARGETOBJECT>" +
						                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                                    "<TARGETENTITY>" +
                                                            "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                                            "<FILTERLIST>" +
			                                                    "<FILTER>" +
                                                                    "<EXPRESSION>ELEMENTGROUPID</EXPRESSION>" +
				                                                    "<OPERATOR>EQUALTO</OPERATOR>" +
				                                                    "<EXPRESSIONVALUE>" + OldElementGroupID + "</EXPRESSIONVALUE>" +
                                                                    "<FILTERID>1</FILTERID>" +
				                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
			                                                    "</FILTER>" +
		                                                     "</FILTERLIST>" +
                                                        "<RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>" +
                                                                "<RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>" +
                                                                    "<RELATIONSHIP NAME='DESIGN_FORMAT'>" +
                                                                                "<RELATIONSHIP NAME='CAMPAIGN_DESIGN'>" +
                                                                               "</RELATIONSHIP>" +
                                                                        "</RELATIONSHIP>" +
                                                                "</RELATIONSHIP>" +
                                                        "</RELATIONSHIP>" +
                                                        "</TARGETENTITY>" +
                                                      "</SEARCH>";

                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before Get Group Details");

                        // Reuses the interface created for the CREATEDATA call.
                        OperationQueueResultXml = objOMInterface.GetHierarchialData(SearchXML, ref ReturnOutputXML);

                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After Get Group Details");

                        // Cleared before the result test, so a failed search returns with the
                        // names still null.
                        CampaignName = null;
                        DesignName = null;
                        FormatName = null;
                        SectionName = null;

                        if (OperationQueueResultXml == null)
                        {
                            // Decoded names, plus the tag name, are passed through the backslash
                            // replacement before being joined with backslashes.
                            CampaignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref ReturnOutputXML, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>"));
                            DesignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref ReturnOutputXML, "<DESIGNNAME>", "</DESIGNNAME>"));
                            FormatName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref ReturnOutputXML, "<FORMATNAME>", "</FORMATNAME>"));
                            OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref FormatName, this.CharToReplace);
                            OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref CampaignName, this.CharToReplace);
                            OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref DesignName, this.CharToReplace);
                            OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref GraphicTagName, this.CharToReplace);



                            // Same campaign_id\design_id\format_id layout. For example,
                            // Spring_12\Print_7\A4_3.
                            SectionName = CampaignName
                                + "_" + ALCommon.GetInnerValue(ref ReturnOutputXML, "<CAMPAIGNID>", "</CAMPAIGNID>")
                                + "\\" + DesignName + "_" + ALCommon.GetInnerValue(ref ReturnOutputXML, "<DESIGNID>", "</DESIGNID>")
                                + "\\" + FormatName + "_" + ALCommon.GetInnerValue(ref ReturnOutputXML, "<FORMATID>", "</FORMATID>");
                        }
                        else
                        {
                            // The element already exists at this point. Only the section and cache
                            // steps are skipped by this return.
                            objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_GETGROUPDETAILS_FAILED", this.GetType().ToString(), "CreateGraphicElement", null, OperationQueueResultXml);
                            OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                            return OperationQueueResultXml;
                        }


                        // Always true after a successful search, because concatenation in C# does
                        // not produce null.
                        if (SectionName != null)
                        {

                            ArtworkProducerCommon objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
                            SectionPath = null;
                            objArtworkProducerCommon.Mode = ArtworkProducerCommon.ModeType.Definition;

                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before CreateSection");

                            // Section named tag_id, for example Logo_45, so later updates and
                            // deletes can find it by its id suffix.
                            OperationQueueResultXml = objArtworkProducerCommon.CreateSection(GraphicTagName + "_" + OldGraphicElementID, SectionName, out SectionPath);

                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After CreateSection");
                            if (OperationQueueResultXml != null)
                            {
                                objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_CREATESECTION_FAILED", this.GetType().ToString(), "CreateGraphicElement", null, OperationQueueResultXml);
                                OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                                return OperationQueueResultXml;
                            }

                        }
                    }

                }
                // Reached on every successful path, whether or not a section was created. The
                // cache is keyed by the new element id and the format value read earlier.
                ArtworkProducerCache objArtworkProducerCacheGE = new ArtworkProducerCache(UserID, Language, TenantName);

                // The cache call's return value is not tested, so the method returns null even if
                // this step fails.
                OperationQueueResultXml = objArtworkProducerCacheGE.CreateCacheForGraphicElement(GraphicElementXML, OldGraphicElementID, OldOutputXML);


                return null;
            }
            catch (Exception e)
            {
                objErrorCommon.AppendError("APENGINE_GE_CREATEGRAPHICELEMENT_EXCEPTION", this.GetType().ToString(), "CreateGraphicElement", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine CreateGraphicElement Ends");
            }
        }
        /// <summary>
        /// Saves changes to a graphic element through UPDATEDATA and accepts warning-level results.
        /// It then reads the element's format id and keeps its section in step. A missing section
        /// is created under the campaign\design\format path, and an existing one is renamed to the
        /// current tag name. Finally the format cache is refreshed. GraphicElementXML is replaced
        /// by the saved data, and the method returns null or error collection XML.
        /// </summary>
        public string UpdateGraphicElement(ref string GraphicElementXML)
        {

            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string OperationQueueXML = null;
            OMInterface objOMInterface = null;
            string OperationQueueResultXml = null;
            string OutputXML = null;
            string GroupingFlag;
            string AssetSelection;
            string OldGraphicElementID = null;
            string GraphicTagName = null;
            string FormatID=null;
            ArtworkProducerCommon objArtworkProducerCommon;
            string SearchXML=null;
            string ReturnOutputXML=null;
            XPathDocument myXPathDocument = null;
            XPathNavigator myNavigator = null;
            string SectionID, SectionPath;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine UpdateGraphicElement Starts");
                objErrorCommon = new ALErrorCommon();
                objOperationQueue = new OperationQueue(false);
                // UPDATEDATA on an ENTITY, carrying the caller's XML unchanged.
                objOperation = new Operation("ENTITY", "UPDATEDATA");
                objOperation.AddParameter("INPUTXML", GraphicElementXML);
                objOperationQueue.AddOperation(objOperation);
                OperationQueueXML = objOperationQueue.Xml;
                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

                // OperationQueueXML is passed by ref and read again below to extract the saved
                // element.
                OperationQueueResultXml = objOMInterface.Execute(ref OperationQueueXML);

                // A non-null result is not always a failure. It is parsed, and only an ERRORTYPE
                // other than WARNING stops the method.
                if (OperationQueueResultXml != null)
                {
                    myXPathDocument = new XPathDocument(new System.IO.StringReader(OperationQueueResultXml));
                    myNavigator = myXPathDocument.CreateNavigator();
                    string strValue;
                    // Only the first ERRORTYPE node is checked. A result without any ERRORTYPE
                    // node is treated like a warning, and the update goes on.
                    if (myNavigator.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE") != null)
                    {
                        strValue = myNavigator.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORTYPE").Value;
                        // Case-insensitive. "Warning" and "WARNING" both continue, while "ERROR"
                        // returns the wrapped error collection.
                        if (string.Compare(strValue, "WARNING", true) != 0)
                        {
                            objErrorCommon.AppendError("APENGINE_GE_UPDATEGRAPHICELEMENT_FAILED", this.GetType().ToString(), "UpdateGraphicElement", null, OperationQueueResultXml);
                            OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                            return OperationQueueResultXml;
                        }
                    }
                }
                // The saved element is read from the queue XML under the CREATEDATA key, and its
                // GRAPHICELEMENTID drives every later step.
                GraphicElementXML = ArtworkProducerEngine.ProcessReturnXML(ref OperationQueueXML, "CREATEDATA");
                OldGraphicElementID = ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICELEMENTID>", "</GRAPHICELEMENTID>");
                
                SearchXML = null;
                // Finds the element's format through FORMAT_GRAPHICELEMENT, with
                // AUTHORIZATIONREQUIRED set to False. GRAPHICTAGNAME is also selected, but only
                // FORMATID is read from the result.
                SearchXML = "<SEARCH>" +
                                                    "<TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>" +
						                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                                    "<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>" +
                                                    "<TARGETENTITY>" +
                                                        "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                                        "<FILTERLIST>" +
	                                                        "<FILTER>" +
                                                                "<EXPRESSION>GRAPHICELEMENTID</EXPRESSION>" +
		                                                         "<OPERATOR>EQUALTO</OPERATOR>" +
		                                                        "<EXPRESSIONVALUE>" + OldGraphicElementID + "</EXPRESSIONVALUE>" +
                                                                "<FILTERID>1</FILTERID>" +
		                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
	                                                        "</FILTER>" +
                                                        "</FILTERLIST>" +
                                                        "<SELECTLIST>" +
                                                            "<EXPRESSION>" +
                                                                "<FIELDNAME>GRAPHICTAGNAME</FIELDNAME>" +
                                                                "<ALIAS>GRAPHICTAGNAME</ALIAS>" +
                                                            "</EXPRESSION>" +
                                                        "</SELECTLIST>" +                                                                
                                                        "<RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>" +
                                                            "<SELECTLIST>" +
                                                                "<EXPRESSION>" +
                                                                    "<FIELDNAME>FORMATID</FIELDNAME>" +
                                                                    "<ALIAS>FORMATID</ALIAS>" +
                                                                "</EXPRESSION>" +
                                                            "</SELECTLIST>" +                                                            
                                                        "</RELATIONSHIP>" +
                                                    "</TARGETENTITY>" +
                                                  "</SEARCH>";

                // The format ID is needed only to refresh the format cache. If this lookup fails,
                // FormatID stays null and no error is raised.
                OperationQueueResultXml = objOMInterface.GetHierarchialData(SearchXML, ref OutputXML);
                if (OperationQueueResultXml == null)
                {
                    // FormatID stays null when the search fails or the element has no format, and
                    // the cache call at the end receives that null.
                    FormatID = ALCommon.GetInnerValue(ref OutputXML, "<FORMATID>", "</FORMATID>");
                }
                
                // Cleared so the section search below starts from a fresh request text.
                SearchXML = null;

                GroupingFlag = ALCommon.GetInnerValue(ref GraphicElementXML, "<BELONGSTOSET>", "</BELONGSTOSET>");
                AssetSelection = ALCommon.GetInnerValue(ref GraphicElementXML, "<ALLOWASSETSELECTION>", "</ALLOWASSETSELECTION>");

                // Only the exact string "1" in either flag leads to a section create or rename.
                // Otherwise only the cache is refreshed.
                if ((AssetSelection != null && AssetSelection == "1") || (GroupingFlag != null && GroupingFlag == "1"))
                {
                    GraphicTagName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref GraphicElementXML, "<GRAPHICTAGNAME>", "</GRAPHICTAGNAME>"));

                    // The backslash replacement runs once here, so both CreateSection and
                    // RenameSection receive the adjusted tag name.
                    OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref GraphicTagName, this.CharToReplace);

                    // Without an element id there is nothing to match section names against, so
                    // the section step is skipped.
                    if (OldGraphicElementID != null)
                    {
                        // Finds the element's section by its name suffix. For id 45 the filter
                        // value is _45, which matches Logo_45 but not Logo_145. The leading
                        // underscore keeps longer ids from matching.
                        SearchXML = "<SEARCH>" +
                                    "<TARGETOBJECT>SECTION</TARGETOBJECT>" +
                                    "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                    "<TARGETENTITY>" +
                                            "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                            "<FILTERLIST>" +
                                            "<FILTER>" +
                                                "<EXPRESSION>NAME</EXPRESSION>" +
                                                 "<OPERATOR>ENDSWITH</OPERATOR>" +
                                                "<EXPRESSIONVALUE>_" + OldGraphicElementID + "</EXPRESSIONVALUE>" +
                                                "<FILTERID>1</FILTERID>" +
                                                "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                            "</FILTER>" +
                                     "</FILTERLIST>" +
                                     "</TARGETENTITY>" +
                                  "</SEARCH>";
                        
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before Get SectionDetails");

                        OperationQueueResultXml = objOMInterface.GetHierarchialData(SearchXML, ref ReturnOutputXML);

                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After Get SectionDetails");

                        // A successful search with no matching section leaves SectionID null, and
                        // a new section is created below.
                        if (OperationQueueResultXml == null)
                        {
                            SectionID = ALCommon.GetInnerValue(ref ReturnOutputXML, "<SECTIONID>", "</SECTIONID>");
                        }
                        else
                        {
                            // A failed search stops the update after the data was saved, so
                            // neither the section nor the cache is changed.
                            objErrorCommon.AppendError("APENGINE_GE_UPDATEGRAPHICELEMENT_GETSECTIONDETAILS_FAILED", this.GetType().ToString(), "UpdateGraphicElement", null, OperationQueueResultXml);
                            OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                            return OperationQueueResultXml;
                        }
                        // Definition mode is set once, for either the create or the rename below.
                        objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
                        objArtworkProducerCommon.Mode = ArtworkProducerCommon.ModeType.Definition;

                        // The error branch above has already returned, so only SectionID decides
                        // here. Null means no section exists yet.
                        if (SectionID == null && OperationQueueResultXml == null)
                        {

                            SearchXML = null;
                            // Walks from the element through its group, artwork page, format and
                            // design to campaign. This is one level deeper than the create
                            // methods, because it starts from the element rather than the group.
                            SearchXML = "<SEARCH>" +
                                                    "<TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>" +
						                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                                    "<TARGETENTITY>" +
                                                            "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                                            "<FILTERLIST>" +
			                                                    "<FILTER>" +
                                                                    "<EXPRESSION>GRAPHICELEMENTID</EXPRESSION>" +
				                                                    "<OPERATOR>EQUALTO</OPERATOR>" +
				                                                    "<EXPRESSIONVALUE>" + OldGraphicElementID + "</EXPRESSIONVALUE>" +
                                                                    "<FILTERID>1</FILTERID>" +
				                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
			                                                    "</FILTER>" +
		                                                     "</FILTERLIST>" +
                                                    "<RELATIONSHIP NAME='ELEMENTGROUP_GRAPHICELEMENT'>" +
                                                         "<RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>" +
                                                            "<RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>" +
                                                              "<RELATIONSHIP NAME='DESIGN_FORMAT'>" +
                                                                            "<RELATIONSHIP NAME='CAMPAIGN_DESIGN'>" +
                                                                           "</RELATIONSHIP>" +
                                                               "</RELATIONSHIP>" +
                                                            "</RELATIONSHIP>" +
                                                        "</RELATIONSHIP>" +
                                                     "</RELATIONSHIP>" +
                                                    "</TARGETENTITY>" +
                                                  "</SEARCH>";

                        
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before Get Graphic Element Details");

                            OperationQueueResultXml = objOMInterface.GetHierarchialData(SearchXML, ref OutputXML);

                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After Get Graphic Element Details");

                            // Cleared before the result is tested, so a failed search returns with
                            // them still null.
                            string CampaignName = null;
                            string DesignName = null;
                            string FormatName = null;
                            string SectionName = null;

                            if (OperationQueueResultXml == null)
                            {
                                // The names are decoded and passed through the backslash
                                // replacement; the tag name was already replaced above.
                                CampaignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref OutputXML, "<CAMPAIGNNAME>", "</CAMPAIGNNAME>"));
                                DesignName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref OutputXML, "<DESIGNNAME>", "</DESIGNNAME>"));
                                FormatName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref OutputXML, "<FORMATNAME>", "</FORMATNAME>"));
                                OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref FormatName, this.CharToReplace);
                                OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref CampaignName, this.CharToReplace);
                                OperationQueueResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref DesignName, this.CharToReplace);

                                // Same campaign_id\design_id\format_id layout as at creation, so
                                // the new section lands where CreateGraphicElement would have put
                                // it.
                                SectionName = CampaignName + "_" + ALCommon.GetInnerValue(ref OutputXML, "<CAMPAIGNID>", "</CAMPAIGNID>")
                                    + "\\" + DesignName + "_" + ALCommon.GetInnerValue(ref OutputXML, "<DESIGNID>", "</DESIGNID>")
                                    + "\\" + FormatName + "_" + ALCommon.GetInnerValue(ref OutputXML, "<FORMATID>", "</FORMATID>");
                            }
                            else
                            {
                                objErrorCommon.AppendError("APENGINE_GE_UPDATEGRAPHICELEMENT_GETGEDETAILS_FAILED", this.GetType().ToString(), "UpdateGraphicElement", null, OperationQueueResultXml);
                                OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                                return OperationQueueResultXml;
                            }
                            // Always true after a successful search, because concatenation does
                            // not produce null.
                            if (SectionName != null)
                            {
                                SectionPath = null;

                                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before CreateSection");

                                // Creates the missing section as tag_id under the computed path.
                                OperationQueueResultXml = objArtworkProducerCommon.CreateSection(GraphicTagName + "_" + OldGraphicElementID, SectionName, out SectionPath);

                                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After CreateSection");
                                if (OperationQueueResultXml != null)
                                {
                                    objErrorCommon.AppendError("APENGINE_GE_UPDATEGRAPHICELEMENT_CREATESECTION_FAILED", this.GetType().ToString(), "UpdateGraphicElement", null, OperationQueueResultXml);
                                    OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                                    return OperationQueueResultXml;
                                }
                            }
                        }
                        else
                        {
                            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before RenameSection");

                            // Hands the current tag name and the element id to RenameSection. This
                            // is how a tag-name change reaches the existing section.
                            OperationQueueResultXml = objArtworkProducerCommon.RenameSection(GraphicTagName, OldGraphicElementID); ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before RenameSection");

                            if (OperationQueueResultXml != null)
                            {
                                objErrorCommon.AppendError("APENGINE_GE_UPDATEGRAPHICELEMENT_RENAMESECTION_FAILED", this.GetType().ToString(), "UpdateGraphicElement", null, OperationQueueResultXml);
                                OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                                return OperationQueueResultXml;
                            }

                        }

                    }
                }

                // Runs whether or not the section step ran. FormatID may be null when the format
                // search failed.
                ArtworkProducerCache objArtworkProducerCacheGE = new ArtworkProducerCache(UserID, Language, TenantName);

                // The cache call's result is not tested, and the method returns null either way.
                OperationQueueResultXml = objArtworkProducerCacheGE.CreateCacheForGraphicElement(GraphicElementXML, OldGraphicElementID, FormatID);

                return null;
            }
            catch (Exception e)
            {
                // Any exception, including an XPath parse error on the update result, becomes an
                // error collection.
                objErrorCommon.AppendError("APENGINE_GE_UPDATEGRAPHICELEMENTFAILED", this.GetType().ToString(), "UpdateGraphicElement", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine UpdateGraphicElement Ends");
            }
        }

        /// <summary>
        /// Reads one graphic element by id through GetData. The caller may limit the fields with
        /// FieldCollectionXML; null or empty means no field collection is sent. The out parameter
        /// receives the data on success and an empty string on any failure. Returns null or error
        /// collection XML.
        /// </summary>
        public string GetGraphicElement(UInt64 GraphicElementID, string FieldCollectionXML, out string ReturnGraphicElementDetailsXML)
        {
            StringBuilder sbGEInput = null;
            OMInterface objOMInterface = null;
            string GEDetailsXml = null;
            string OperationQueueResultXml = null;


            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine GetGraphicElement Starts");

                objErrorCommon = new ALErrorCommon();
                sbGEInput = new StringBuilder();

                sbGEInput.Append("<SEARCH>");
                sbGEInput.Append("<TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>");
                sbGEInput.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                sbGEInput.Append("<FILTERLIST><FILTER>");
                sbGEInput.Append("<FIELDNAME>GRAPHICELEMENTID</FIELDNAME>");
                sbGEInput.Append("<OPERATOR>EQUALTO</OPERATOR>");
                // The id comes from a UInt64, so the filter value is always a plain number.
                sbGEInput.Append("<FIELDVALUE>" + GraphicElementID.ToString() + "</FIELDVALUE>");
                sbGEInput.Append("<NAVIGATIONPATH>GRAPHICELEMENT</NAVIGATIONPATH>");
                sbGEInput.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbGEInput.Append("</FILTER></FILTERLIST>");
                sbGEInput.Append("</SEARCH>");



                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                // An empty field collection is sent as null rather than as an empty string.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    OperationQueueResultXml = objOMInterface.GetData(sbGEInput.ToString(), FieldCollectionXML, ref GEDetailsXml);
                }
                else
                {
                    OperationQueueResultXml = objOMInterface.GetData(sbGEInput.ToString(), null, ref GEDetailsXml);
                }

                if (OperationQueueResultXml != null)
                {
                    // The out parameter must be assigned on every path; failure gives an empty
                    // string, never null.
                    ReturnGraphicElementDetailsXML = "";
                    objErrorCommon.AppendError("APENGINE_GE_GETGRAPHICELEMENT_FAILED", this.GetType().ToString(), "GetGraphicElement", null, OperationQueueResultXml);
                    OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                    return OperationQueueResultXml;

                }

                // On success the raw GetData result is passed through unchanged.
                ReturnGraphicElementDetailsXML = GEDetailsXml;
                return null;
            }
            catch (Exception e)
            {
                // Set before error handling, so the out parameter holds an empty string even if
                // building the error XML fails.
                ReturnGraphicElementDetailsXML = "";
                objErrorCommon.AppendError("APENGINE_GE_GETGRAPHICELEMENT_EXCEPTION", this.GetType().ToString(), "GetGraphicElement", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine GetGraphicElement Ends");
            }
        }

        /// <summary>
        /// Lists the graphic elements of one element group through GetData. When sorting applies,
        /// results are ordered by ELEMENTDISPLAYORDER ascending. The out parameter receives the
        /// list on success and an empty string on failure. Returns null or error collection XML.
        /// </summary>
        public string GetAllGraphicElements(UInt64 GroupID, string FieldCollectionXML, out string ElementListXML)
        {
            StringBuilder sbGEInput = null;
            OMInterface objOMInterface = null;
            string GEListXml = null;
            string OperationQueueResultXml = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine GetAllGraphicElements Starts");

                objErrorCommon = new ALErrorCommon();
                sbGEInput = new StringBuilder();

                sbGEInput.Append("<SEARCH>");
                sbGEInput.Append("<TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>");
                sbGEInput.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                // Sorting is added when no field collection is given, or when the given one
                // mentions ELEMENTDISPLAYORDER. A collection that asks only for GRAPHICELEMENTID,
                // as CreateGraphicElement sends, gets no sort clause.
                if (!string.IsNullOrEmpty(FieldCollectionXML))
                {
                    if (FieldCollectionXML.Contains("ELEMENTDISPLAYORDER"))
                    {
                        sbGEInput.Append("<SORTCOLUMN>ELEMENTDISPLAYORDER</SORTCOLUMN>");
                        sbGEInput.Append("<SORTORDER>ASC</SORTORDER>");
                    }
                }
                else
                {
                    sbGEInput.Append("<SORTCOLUMN>ELEMENTDISPLAYORDER</SORTCOLUMN>");
                    sbGEInput.Append("<SORTORDER>ASC</SORTORDER>");
                }
                sbGEInput.Append("<FILTERLIST><FILTER>");
                sbGEInput.Append("<FIELDNAME>ELEMENTGROUPID</FIELDNAME>");
                sbGEInput.Append("<OPERATOR>EQUALTO</OPERATOR>");
                // Filters on the group id through ELEMENTGROUP.ELEMENTGROUP_GRAPHICELEMENT, so
                // only elements related to that group are returned.
                sbGEInput.Append("<FIELDVALUE>" + GroupID.ToString() + "</FIELDVALUE>");
                sbGEInput.Append("<NAVIGATIONPATH>ELEMENTGROUP.ELEMENTGROUP_GRAPHICELEMENT</NAVIGATIONPATH>");
                sbGEInput.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbGEInput.Append("</FILTER></FILTERLIST>");
                sbGEInput.Append("</SEARCH>");

                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                // An empty field collection is passed as null, as in GetGraphicElement.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    OperationQueueResultXml = objOMInterface.GetData(sbGEInput.ToString(), FieldCollectionXML, ref GEListXml);
                }
                else
                {
                    OperationQueueResultXml = objOMInterface.GetData(sbGEInput.ToString(), null, ref GEListXml);
                }

                if (OperationQueueResultXml != null)
                {
                    // The out parameter becomes an empty string on failure. CreateGraphicElement
                    // returns before counting in that case.
                    ElementListXML = "";
                    objErrorCommon.AppendError("APENGINE_GE_GETALLGRAPHICELEMENTS_FAILED", this.GetType().ToString(), "GetAllGraphicElements", null, OperationQueueResultXml);
                    OperationQueueResultXml = objErrorCommon.ErrorCollectionXML;
                    return OperationQueueResultXml;

                }

                ElementListXML = GEListXml;
                return null;
            }
            catch (Exception e)
            {
                ElementListXML = "";
                objErrorCommon.AppendError("APENGINE_GE_GETALLGRAPHICELEMENTS_EXCEPTION", this.GetType().ToString(), "GetAllGraphicElements", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine GetAllGraphicElements Ends");
            }
        }

        /// <summary>
        /// Deletes a semicolon-separated list of element ids one at a time. Each id goes through
        /// DeleteGraphicElement, which also renumbers the rest of the group. Then its section and
        /// its format cache entry are deleted. Processing stops at the first failure, and elements
        /// removed before that stay deleted. A null or empty list returns an invalid-input error.
        /// </summary>
        public string DeleteGraphicElements(string GraphicElementIDList)
        {
            string ResultXml = null;
            StringBuilder sbSearch = null;
            string SearchResultXml = null;
            string FormatID = null;
            string[] GraphicElementIDs;
            OMInterface objOMInterface = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine DeleteGraphicElements Starts");
                objErrorCommon = new ALErrorCommon();
                if (GraphicElementIDList != null && GraphicElementIDList != "")
                {
                    // Empty entries are kept and skipped later. For example, 45;46; gives 45, 46
                    // and an empty string.
                    GraphicElementIDs = GraphicElementIDList.Split(';');
                    // The format is looked up only for the first id and then used for every id in
                    // the list, so all listed elements are taken to share that format.
                    if (GraphicElementIDs[0] != null && GraphicElementIDs[0] != "")
                    {
                        sbSearch = new StringBuilder(16);
                        sbSearch.AppendFormat("<SEARCH>" +
                                                    "<TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>" +
						                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                                    "<TARGETENTITY>" +
                                                        "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                                        "<FILTERLIST>" +
	                                                        "<FILTER>" +
                                                                "<EXPRESSION>GRAPHICELEMENTID</EXPRESSION>" +
		                                                         "<OPERATOR>EQUALTO</OPERATOR>" +
		                                                        "<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>" +
                                                                "<FILTERID>1</FILTERID>" +
		                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
	                                                        "</FILTER>" +
                                                        "</FILTERLIST>" +
                                                        "<SELECTLIST>" +
                                                            "<EXPRESSION>" +
                                                                "<FIELDNAME>GRAPHICTAGNAME</FIELDNAME>" +
                                                                "<ALIAS>GRAPHICTAGNAME</ALIAS>" +
                                                            "</EXPRESSION>" +
                                                        "</SELECTLIST>" +                                                                
                                                        "<RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>" +
                                                            "<SELECTLIST>" +
                                                                "<EXPRESSION>" +
                                                                    "<FIELDNAME>FORMATID</FIELDNAME>" +
                                                                    "<ALIAS>FORMATID</ALIAS>" +
                                                                "</EXPRESSION>" +
                                                            "</SELECTLIST>" +                                                            
                                                        "</RELATIONSHIP>" +
                                                    "</TARGETENTITY>" +
                                                  "</SEARCH>", GraphicElementIDs[0]);
                        objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                        // A failed format search raises no error; FormatID simply stays null for
                        // the cache deletions.
                        ResultXml = objOMInterface.GetHierarchialData(sbSearch.ToString(), ref SearchResultXml);

                        if (ResultXml == null)
                        {
                            FormatID = ALCommon.GetInnerValue(ref SearchResultXml, "<FORMATID>", "</FORMATID>");
                        }
                    }

                    // The loop goes in list order. Each id finishes its element, section and cache
                    // steps before the next one starts.
                    for (int i = 0; i < GraphicElementIDs.Length; i++)
                    {
                        if (GraphicElementIDs[i] != null && GraphicElementIDs[i] != "")
                        {
                            // Convert.ToUInt64 throws on a non-numeric entry. The catch below
                            // turns that into an exception error, and ids after it are not
                            // processed.
                            ResultXml = DeleteGraphicElement(Convert.ToUInt64(GraphicElementIDs[i]));
                            if (ResultXml == null)
                            {
                                ArtworkProducerCommon objArtworkProducerCommonGE = null; ;
                                objArtworkProducerCommonGE = new ArtworkProducerCommon(UserID, Language, TenantName);
                                // The section is found by the element id given as text.
                                ResultXml = objArtworkProducerCommonGE.DeleteSection(GraphicElementIDs[i]);
                                if (ResultXml != null)
                                {
                                    objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENTS_DELETESECTION_FAILED", this.GetType().ToString(), "DeleteGraphicElements", null, ResultXml);
                                    ResultXml = objErrorCommon.ErrorCollectionXML;
                                    return ResultXml;
                                }
                                ArtworkProducerCache objArtworkProducerCache = new ArtworkProducerCache(UserID, Language, TenantName);
                                // Runs even when FormatID is null, because the null is passed
                                // straight to the cache call.
                                ResultXml = objArtworkProducerCache.DeleteGraphicElementFromFormatCache(GraphicElementIDs[i], FormatID);
                                if (ResultXml != null)
                                {
                                    objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENTS_DELETECACHE_FAILED", this.GetType().ToString(), "DeleteGraphicElements", null, ResultXml);
                                    ResultXml = objErrorCommon.ErrorCollectionXML;
                                    return ResultXml;
                                }

                            }
                            else
                            {
                                // DeleteGraphicElement already returned a full error collection,
                                // and it is wrapped once more here under this method's code.
                                objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENTS_DELETEGRAPHICELEMENT_FAILED", this.GetType().ToString(), "DeleteGraphicElements", null, ResultXml);
                                ResultXml = objErrorCommon.ErrorCollectionXML;
                                return ResultXml;
                            }
                        }
                    }
                }
                else
                {
                    // A null or empty list is rejected before any search or delete runs.
                    objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENTS_INVALIDINPUT_FAILED", this.GetType().ToString(), "DeleteGraphicElements", null, null);
                    ResultXml = objErrorCommon.ErrorCollectionXML;
                    return ResultXml;
                }
                // Reaching here always gives null. Either no non-empty id was processed, or the
                // last iteration ended with a null cache result.
                return ResultXml;
            }
            catch (Exception e)
            {
                objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENTS_EXCEPTION", this.GetType().ToString(), "DeleteGraphicElements", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine DeleteGraphicElements Ends");
            }
        }

        /// <summary>
        /// Deletes one graphic element and closes the gap it leaves in its group's display order.
        /// It reads the group and all sibling orders first, deletes the element, and then moves
        /// every sibling with a higher order down by one through UpdateElementGroup. After that it
        /// deletes the element's section. Returns null on success or error collection XML; a failed
        /// reorder is recorded but does not stop the section deletion.
        /// </summary>
        public string DeleteGraphicElement(UInt64 GraphicElementID)
        {
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string OperationQueueXML = null;
            OMInterface objOMInterface = null;
            string OperationQueueOutputXml = null;
            ElementGroupEngine objElementGroupEngine = null;
            StringBuilder FilterBuilder = null;
            StringBuilder FieldCollectionBuilder = null;
            string ElementGroupOutputXML = null;
            XPathDocument myXPathDocument = null;
            XPathNavigator myNavigator = null;
            XPathExpression myExpression = null;
            XPathNavigator currNode = null;
            XPathNodeIterator GreaterNodes = null;
            StringBuilder sbSave = null;
            UInt64 DisplayOrder = 0;
            string InputXML = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine DeleteGraphicElement Starts");
                objErrorCommon = new ALErrorCommon();

                // Finds the group that holds this element by filtering on its id through the
                // group-to-element navigation path.
                FilterBuilder = new StringBuilder();
                FilterBuilder.Append("<SEARCH><TARGETOBJECT>ELEMENTGROUP</TARGETOBJECT>");
                FilterBuilder.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                FilterBuilder.Append("<FILTERLIST>");
                FilterBuilder.Append("<FILTER><FIELDNAME>GRAPHICELEMENTID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>");
                FilterBuilder.Append(GraphicElementID);
                FilterBuilder.Append("</FIELDVALUE>");
                FilterBuilder.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                FilterBuilder.Append("<NAVIGATIONPATH>ELEMENTGROUP.ELEMENTGROUP_GRAPHICELEMENT</NAVIGATIONPATH></FILTER>");
                FilterBuilder.Append("</FILTERLIST></SEARCH>");

                // Requests the group id plus every element's id and display order, which is all
                // the renumbering below needs.
                FieldCollectionBuilder = new StringBuilder();
                FieldCollectionBuilder.Append("<FIELDCOLLECTION>");
                FieldCollectionBuilder.Append("<TARGETENTITYFIELDS><FIELD>ELEMENTGROUPID</FIELD></TARGETENTITYFIELDS>");
                FieldCollectionBuilder.Append("<RELATEDENTITYFIELDS NavigationPath='ELEMENTGROUP.ELEMENTGROUP_GRAPHICELEMENT'>");
                FieldCollectionBuilder.Append("<FIELD>GRAPHICELEMENTID</FIELD><FIELD>ELEMENTDISPLAYORDER</FIELD>");
                FieldCollectionBuilder.Append("</RELATEDENTITYFIELDS>");
                FieldCollectionBuilder.Append("</FIELDCOLLECTION>");

                objElementGroupEngine = new ElementGroupEngine(this.UserID, this.Language, this.TenantName);
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before GetElementGroup");

                // The group is read before the delete, because afterwards the deleted element's
                // display order could no longer be looked up.
                OperationQueueOutputXml = objElementGroupEngine.GetElementGroup(FilterBuilder.ToString(), FieldCollectionBuilder.ToString(), out ElementGroupOutputXML);

                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After GetElementGroup");
                if (OperationQueueOutputXml == null)
                {
                    objOperationQueue = new OperationQueue(false);
                    // DELETE on the GRAPHICELEMENT entity type, identified by the numeric id as
                    // text.
                    objOperation = new Operation("ENTITY", "DELETE");
                    objOperation.AddParameter("ENTITYID", GraphicElementID.ToString());
                    objOperation.AddParameter("ENTITYTYPENAME", "GRAPHICELEMENT");
                    objOperationQueue.AddOperation(objOperation);
                    OperationQueueXML = objOperationQueue.Xml;
                    objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                    OperationQueueOutputXml = objOMInterface.Execute(ref OperationQueueXML);
                    if (OperationQueueOutputXml == null)
                    {
                        // Parses the group XML captured before the delete, which still contains
                        // the removed element.
                        myXPathDocument = new XPathDocument(new System.IO.StringReader(ElementGroupOutputXML));
                        myNavigator = myXPathDocument.CreateNavigator();
                        // Picks the deleted element's node by comparing the id text. Its display
                        // order is the threshold for renumbering.
                        myExpression = XPathExpression.Compile("//GRAPHICELEMENT [GRAPHICELEMENTID/text() = '" + GraphicElementID.ToString() + "']");
                        currNode = myNavigator.SelectSingleNode(myExpression);
                        GreaterNodes = null;
                        // If the element has no display order, nothing is renumbered and the
                        // method goes straight to the section deletion.
                        currNode = currNode.SelectSingleNode("ELEMENTDISPLAYORDER");
                        if (currNode != null)
                        {
                            // Selects every element whose order is numerically greater. For
                            // example, with orders 1 to 4 and the deleted element at 2, the
                            // elements at 3 and 4 are selected.
                            myExpression = XPathExpression.Compile("//GRAPHICELEMENT [number(ELEMENTDISPLAYORDER/text()) > " + currNode.Value + "]");
                            GreaterNodes = myNavigator.Select(myExpression);
                            if (GreaterNodes.Count > 0)
                            {
                                // The group id is needed so the save can address the group.
                                // Without a non-empty id the renumbering is skipped.
                                myNavigator = myNavigator.SelectSingleNode("//ELEMENTGROUPCOLLECTION/ELEMENTGROUP/ELEMENTGROUPID");
                                if (myNavigator != null && myNavigator.Value != "")
                                {
                                    sbSave = new StringBuilder();
                                    // Only the shifted elements are sent, each marked
                                    // MODIFIED='TRUE' and carrying just its id and new order.
                                    sbSave.AppendFormat("<ELEMENTGROUP><ELEMENTGROUPID>{0}</ELEMENTGROUPID><ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>", myNavigator.Value);
                                    DisplayOrder = 0;
                                    while (GreaterNodes.MoveNext())
                                    {
                                        DisplayOrder = Convert.ToUInt64(GreaterNodes.Current.SelectSingleNode("ELEMENTDISPLAYORDER").Value);
                                        // Each selected element gets its old order minus one. In
                                        // the example, 3 becomes 2 and 4 becomes 3, so the orders
                                        // again run from 1 to 3 without a gap.
                                        sbSave.AppendFormat("<GRAPHICELEMENT MODIFIED='TRUE'><GRAPHICELEMENTID>{0}</GRAPHICELEMENTID><ELEMENTDISPLAYORDER>{1}</ELEMENTDISPLAYORDER></GRAPHICELEMENT>", GreaterNodes.Current.SelectSingleNode("GRAPHICELEMENTID").Value, DisplayOrder - 1);
                                    }
                                    sbSave.Append("</ELEMENTGROUP_GRAPHICELEMENT></ELEMENTGROUP>");
                                    InputXML = sbSave.ToString();
                                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before UpdateElementGroup");

                                    // InputXML is passed by ref to UpdateElementGroup.
                                    OperationQueueOutputXml = objElementGroupEngine.UpdateElementGroup(ref InputXML);

                                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After UpdateElementGroup");

                                    // A failed reorder is appended to objErrorCommon, and the
                                    // method continues to the section deletion.
                                    if (OperationQueueOutputXml != null)
                                    {
                                        objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENT_UPDATEELEMENTGROUP_FAILED", this.GetType().ToString(), "DeleteGraphicElement", null, OperationQueueOutputXml);
                                        OperationQueueOutputXml = objErrorCommon.ErrorCollectionXML;
                                    }
                                }
                            }
                        }
                        ArtworkProducerCommon objArtworkProducerCommon = null;

                        objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before DeleteSection");
                        // The section is deleted by the element id as text. Its result decides the
                        // value this method returns.
                        OperationQueueOutputXml = objArtworkProducerCommon.DeleteSection(GraphicElementID.ToString());
                        ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After DeleteSection");
                        // The wrapped collection also contains any reorder error appended above,
                        // because objErrorCommon accumulates within this call.
                        if (OperationQueueOutputXml != null)
                        {
                            objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENT_DELETESECTION_FAILED", this.GetType().ToString(), "DeleteGraphicElement", null, OperationQueueOutputXml);
                            OperationQueueOutputXml = objErrorCommon.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        // The element delete failed. The group lookup result is discarded, and no
                        // renumbering or section deletion runs.
                        objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENT_FAILED", this.GetType().ToString(), "DeleteGraphicElement", null, OperationQueueOutputXml);
                        OperationQueueOutputXml = objErrorCommon.ErrorCollectionXML;
                    }
                } else {
                    // Without the group lookup nothing is deleted, so the element and its siblings
                    // stay unchanged.
                    objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENT_GETELEMENTGROUP_FAILED", this.GetType().ToString(), "DeleteGraphicElement", null, OperationQueueOutputXml);
                    OperationQueueOutputXml = objErrorCommon.ErrorCollectionXML;
                }
                return OperationQueueOutputXml;
            }
            catch (Exception e)
            {
                objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENT_EXCEPTION", this.GetType().ToString(), "DeleteGraphicElement", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine DeleteGraphicElement Ends");
            }
        }
        /// <summary>
        /// Deletes a semicolon-separated list of element ids without renumbering display order. For
        /// each non-empty id it deletes the element and its section, and deletes the format cache
        /// entry when a format was found. Processing stops at the first failure, leaving earlier
        /// ids deleted. A null list makes Split throw, which the catch turns into an exception
        /// error.
        /// </summary>
        public string DeleteGraphicElement(string GraphicElementIDList)
        {
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            string OperationQueueXML = null;
            OMInterface objOMInterface = null;
            string OperationQueueOutputXml = null;
            StringBuilder SearchXML = null;
            string ReturnOutputXML = null;
            string FormatID = null;
            string[] GraphicElementIDs;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine DeleteGraphicElement Starts");

                objErrorCommon = new ALErrorCommon();
                // Empty entries from doubled or trailing semicolons are skipped in the loop.
                GraphicElementIDs = GraphicElementIDList.Split(';');
                // As in DeleteGraphicElements, the format of the first id is used for the whole
                // list.
                if (GraphicElementIDs[0] != null && GraphicElementIDs[0] != "")
                {
                    SearchXML = new StringBuilder(16);
                    SearchXML.AppendFormat("<SEARCH>" +
                                                "<TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>" +
						                        "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                                "<TARGETENTITY>" +
                                                    "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                                    "<FILTERLIST>" +
	                                                    "<FILTER>" +
                                                            "<EXPRESSION>GRAPHICELEMENTID</EXPRESSION>" +
		                                                     "<OPERATOR>EQUALTO</OPERATOR>" +
		                                                    "<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>" +
                                                            "<FILTERID>1</FILTERID>" +
		                                                    "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
	                                                    "</FILTER>" +
                                                    "</FILTERLIST>" +
                                                    "<SELECTLIST>" +
                                                        "<EXPRESSION>" +
                                                            "<FIELDNAME>GRAPHICTAGNAME</FIELDNAME>" +
                                                            "<ALIAS>GRAPHICTAGNAME</ALIAS>" +
                                                        "</EXPRESSION>" +
                                                    "</SELECTLIST>" +                                                                
                                                    "<RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>" +
                                                        "<SELECTLIST>" +
                                                            "<EXPRESSION>" +
                                                                "<FIELDNAME>FORMATID</FIELDNAME>" +
                                                                "<ALIAS>FORMATID</ALIAS>" +
                                                            "</EXPRESSION>" +
                                                        "</SELECTLIST>" +                                                            
                                                    "</RELATIONSHIP>" +
                                                "</TARGETENTITY>" +
                                              "</SEARCH>", GraphicElementIDs[0]);
                    objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                    OperationQueueOutputXml = objOMInterface.GetHierarchialData(SearchXML.ToString(), ref ReturnOutputXML);

                    // A failed format search raises no error; it only leaves FormatID null, which
                    // skips the cache step for every id.
                    if (OperationQueueOutputXml == null)
                    {
                        FormatID = ALCommon.GetInnerValue(ref ReturnOutputXML, "<FORMATID>", "</FORMATID>");
                    }
                }
                for (int i = 0; i < GraphicElementIDs.Length; i++)
                {
                    // Skips empty entries, so a list such as 45;;46 deletes only 45 and 46.
                    if (!(GraphicElementIDs[i] != "" && GraphicElementIDs[i] != null))
                        continue;

                    // A new queue and a new interface are built for each id, so every delete runs
                    // as its own operation.
                    objOperationQueue = new OperationQueue(false);
                    objOperation = new Operation("ENTITY", "DELETE");
                    objOperation.AddParameter("ENTITYID", GraphicElementIDs[i]);
                    objOperation.AddParameter("ENTITYTYPENAME", "GRAPHICELEMENT");
                    objOperationQueue.AddOperation(objOperation);
                    // Cleared once the operation is in the queue; the next iteration creates a new
                    // one.
                    objOperation = null;
                    OperationQueueXML = objOperationQueue.Xml;
                    objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);
                    OperationQueueOutputXml = objOMInterface.Execute(ref OperationQueueXML);
                    if (OperationQueueOutputXml != null)
                    {
                        // The first failing delete ends the loop. Ids after it are not attempted.
                        objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENT_FAILED", this.GetType().ToString(), "DeleteGraphicElement", null, OperationQueueOutputXml);
                        OperationQueueOutputXml = objErrorCommon.ErrorCollectionXML;
                        return OperationQueueOutputXml;
                    }

                    ArtworkProducerCommon objArtworkProducerCommonGE = null;
                    objArtworkProducerCommonGE = new ArtworkProducerCommon(UserID, Language, TenantName);
                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Before DeleteSection");
                    // The section is matched by the element id as text, the same key the single-id
                    // overload uses.
                    OperationQueueOutputXml = objArtworkProducerCommonGE.DeleteSection(GraphicElementIDs[i]);
                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "After DeleteSection");

                    if (OperationQueueOutputXml != null)
                    {
                        objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENT_DELETESECTION_FAILED", this.GetType().ToString(), "DeleteGraphicElement", null, OperationQueueOutputXml);
                        OperationQueueOutputXml = objErrorCommon.ErrorCollectionXML;
                        return OperationQueueOutputXml;
                    }

                    // The cache entry is removed only when a format id was found for the first
                    // element.
                    if (FormatID != null && FormatID != "")
                    {

                        ArtworkProducerCache objArtworkProducerCache = new ArtworkProducerCache(UserID, Language, TenantName);


                        OperationQueueOutputXml = objArtworkProducerCache.DeleteGraphicElementFromFormatCache(GraphicElementIDs[i], FormatID);


                        if (OperationQueueOutputXml != null)
                        {
                            objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENTS_DELETECACHE_FAILED", this.GetType().ToString(), "DeleteGraphicElements", null, OperationQueueOutputXml);
                            OperationQueueOutputXml = objErrorCommon.ErrorCollectionXML;
                            return OperationQueueOutputXml;
                        }
                    }

                    // Released before the next iteration, which builds its own queue and
                    // interface.
                    objOperationQueue = null;
                    objOMInterface = null;
                }
                // Every listed id was deleted along with its section and, where applicable, its
                // cache entry.
                return null;
            }
            catch (Exception e)
            {
                // Clears the locals before building the exception error collection.
                objOperationQueue = null;
                objOperation = null;
                objOMInterface = null;
                objErrorCommon.AppendError("APENGINE_GE_DELETEGRAPHICELEMENT_EXCEPTION", this.GetType().ToString(), "DeleteGraphicElement", e, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine DeleteGraphicElement Ends");
            }
        }

        /// <summary>
        /// Builds the full folder path of an element's section and creates every missing level on
        /// that path. The path is vault\Formats\campaign_id\design_id\format_id\tag_id, with names
        /// taken from one hierarchical search starting at the element's format. SectionID and
        /// SectionPath come back through out parameters. Returns null or error collection XML, but
        /// this method has no try block, so parse and lookup exceptions reach the caller.
        /// </summary>
        public string CreateSectionForGraphicElement(string GraphicElementID, out UInt64 SectionID, out string SectionPath)
        {
            OMInterface objOMInterface = null;
            Section objSection = null;
            string ResultXml;
            StringBuilder SearchXML;
            string OutputXML = null;
            SectionPath = null;//to get full path of section.
            XmlDocument xd = null;
            XmlNode xn = null;
            string CampaignName, DesignName, FormatName;
            XPathDocument xDoc = null;
            XPathNavigator navNode = null;
            // Local copy with the same single backslash as the field. It serves the same purpose
            // for the names joined into SectionPath.
            char[] CharToReplace = new char[] { '\\' };

            objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);


            SearchXML = new StringBuilder(20);
            // Placeholders 0 to 3 fill the session info, and placeholder 4, the element id, is
            // used twice. It filters the format by its related element and also restricts the
            // related element list to that element.
            SearchXML.AppendFormat("<SEARCH>" +
                                            "<TARGETOBJECT>FORMAT</TARGETOBJECT>" +
                                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                            "<TARGETENTITY>" +
                                                "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                                "<SELECTLIST>" +
						                            "<EXPRESSION>" +
						                                "<FIELDNAME>FORMATID</FIELDNAME>" +
						                                "<ALIAS>FORMATID</ALIAS>" +
						                            "</EXPRESSION>" +
						                            "<EXPRESSION>" +
						                                "<FIELDNAME>FORMATNAME</FIELDNAME>" +
						                                "<ALIAS>FORMATNAME</ALIAS>" +
						                            "</EXPRESSION>" +
						                        "</SELECTLIST>" +
                                                "<FILTERLIST>" +
                                                    "<FILTER>" +
                                                        "<EXPRESSION>GRAPHICELEMENTID</EXPRESSION>" +
                                                        "<OPERATOR>EQUALTO</OPERATOR>" +
                                                        "<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>" +                                                            
                                                        "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                                        "<RELATIONSHIPNAME>FORMAT_GRAPHICELEMENT</RELATIONSHIPNAME>" +
                                                    "</FILTER>" +
                                                "</FILTERLIST>" +                
                                                "<RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>" +  
                                                    "<SELECTLIST>" +
						                                "<EXPRESSION>" +
						                                    "<FIELDNAME>GRAPHICELEMENTID</FIELDNAME>" +
						                                    "<ALIAS>GRAPHICELEMENTID</ALIAS>" +
						                                "</EXPRESSION>" +
						                                "<EXPRESSION>" +
						                                    "<FIELDNAME>GRAPHICTAGNAME</FIELDNAME>" +
						                                    "<ALIAS>GRAPHICTAGNAME</ALIAS>" +
						                                "</EXPRESSION>" +
						                            "</SELECTLIST>" +
                                                    "<FILTERLIST>" +
                                                        "<FILTER>" +
                                                            "<EXPRESSION>GRAPHICELEMENTID</EXPRESSION>" +
                                                            "<OPERATOR>EQUALTO</OPERATOR>" +
                                                            "<EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>" +                                                            
                                                            "<ISCASESENSITIVE>False</ISCASESENSITIVE>" +                                                            
                                                        "</FILTER>" +
                                                    "</FILTERLIST>" +                                       
                                                "</RELATIONSHIP>" +
                                                "<RELATIONSHIP NAME='CAMPAIGN_FORMAT'>" +
                                                    "<SELECTLIST>" +
						                                "<EXPRESSION>" +
						                                    "<FIELDNAME>CAMPAIGNID</FIELDNAME>" +
						                                    "<ALIAS>CAMPAIGNID</ALIAS>" +
						                                "</EXPRESSION>" +
						                                "<EXPRESSION>" +
						                                    "<FIELDNAME>CAMPAIGNNAME</FIELDNAME>" +
						                                    "<ALIAS>CAMPAIGNNAME</ALIAS>" +
						                                "</EXPRESSION>" +
						                            "</SELECTLIST> " +
                                                "</RELATIONSHIP>" +
                                                "<RELATIONSHIP NAME='DESIGN_FORMAT'> " +
                                                    "<SELECTLIST>" +
						                                "<EXPRESSION>" +
						                                    "<FIELDNAME>DESIGNID</FIELDNAME>" +
						                                    "<ALIAS>DESIGNID</ALIAS>" +
						                                "</EXPRESSION>" +
						                                "<EXPRESSION>" +
						                                    "<FIELDNAME>DESIGNNAME</FIELDNAME>" +
						                                    "<ALIAS>DESIGNNAME</ALIAS>" +
						                                "</EXPRESSION>" +
						                            "</SELECTLIST> " +
                                                "</RELATIONSHIP>" +
                                            "</TARGETENTITY>" +
                                            "<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>" +
                                          "</SEARCH>", this.SessionID, this.UserID, this.TenantName, this.Language, GraphicElementID);


            // Only on success is the path built; on failure SectionPath keeps the null assigned
            // above.
            ResultXml = objOMInterface.GetHierarchialData(SearchXML.ToString(), ref OutputXML);

            if (ResultXml == null)
            {
                // The vault name is read from the tenant's configuration XML. When the node is
                // missing no prefix is set, and the path starts directly with the campaign level.
                xDoc = new XPathDocument(Welbeza.ALCommon.GetTenantXMLPath(this.TenantName));
                navNode = xDoc.CreateNavigator();
                navNode = navNode.SelectSingleNode("CONFIGURATION/ARTWORKPRODUCER/VAULTNAME");
                if (navNode != null)
                {
                    // Every section path starts with the vault name followed by \Formats\. For
                    // example, a vault named Art gives Art\Formats\.
                    SectionPath = navNode.Value + @"\Formats\";
                }

                xd = new XmlDocument();
                // With no resolver set, LoadXml does not fetch any external entity or DTD
                // referenced by the search result.
                xd.XmlResolver = null;
                xd.LoadXml(OutputXML);

                // SelectSingleNode returns null when the node is missing, so a result without
                // campaign, design or element data throws a NullReferenceException here.
                xn = xd.SelectSingleNode("/FORMATCOLLECTION/FORMAT/CAMPAIGN_FORMAT/ARTWORKCAMPAIGN/CAMPAIGNNAME");
                CampaignName = xn.InnerText.ToString();
                xn = xd.SelectSingleNode("/FORMATCOLLECTION/FORMAT/CAMPAIGN_FORMAT/ARTWORKCAMPAIGN/CAMPAIGNID");
                string CampaignID = xn.InnerText.ToString();
                xn = xd.SelectSingleNode("/FORMATCOLLECTION/FORMAT/DESIGN_FORMAT/DESIGN/DESIGNNAME");
                DesignName = xn.InnerText.ToString();
                xn = xd.SelectSingleNode("/FORMATCOLLECTION/FORMAT/DESIGN_FORMAT/DESIGN/DESIGNID");
                string DesignID = xn.InnerText.ToString();
                xn = xd.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FORMATNAME");
                FormatName = xn.InnerText.ToString();
                xn = xd.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FORMATID");
                string FormatID = xn.InnerText.ToString();
                xn = xd.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FORMAT_GRAPHICELEMENT/GRAPHICELEMENT/GRAPHICTAGNAME");
                string GraphicTagName = xn.InnerText.ToString();
                xn = xd.SelectSingleNode("/FORMATCOLLECTION/FORMAT/FORMAT_GRAPHICELEMENT/GRAPHICELEMENT/GRAPHICELEMENTID");
                // The parameter is replaced by the id from the search result, and that value forms
                // the last path segment.
                GraphicElementID = xn.InnerText.ToString();
                // The replacement runs on all four names before they are joined, because backslash
                // separates the levels of SectionPath.
                ResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref FormatName, CharToReplace);
                ResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref CampaignName, CharToReplace);
                ResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref DesignName, CharToReplace);
                ResultXml = ArtworkProducerEngine.RepalceUnwantedCharacter(ref GraphicTagName, CharToReplace);
                // += on a null string treats it as empty. For example, Art\Formats\ plus campaign
                // Spring 12, design Print 7, format A4 3 and tag Logo on element 45 gives
                // Art\Formats\Spring_12\Print_7\A4_3\Logo_45.
                SectionPath += CampaignName + "_" + CampaignID + @"\" + DesignName + "_" + DesignID + @"\" + FormatName + "_" + FormatID + @"\" + GraphicTagName + "_" + GraphicElementID;
            }

            // In this method the start log entry and the fresh error collector come only after the
            // search and path building.
            ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "GraphicElement.cs", this.SessionID.ToString(), "Engine CreateSectionForGraphicElement Starts");
            objErrorCommon = new ALErrorCommon();

            objSection = new Section(UserID, Language, TenantName);

            // CreateSectionsOnPath creates the levels of the path and returns the final section's
            // id through SectionID. If the search failed, SectionPath is still null when passed
            // here.
            ResultXml = objSection.CreateSectionsOnPath(SectionPath, out SectionID);
            if (ResultXml != null)
            {
                objErrorCommon.AppendError("APENGINE_APCOMMON_CREATESECTIONONPATH_FAILED", this.GetType().ToString(), "CreateSectionForGraphicElement", null, ResultXml);
                ResultXml = objErrorCommon.ErrorCollectionXML;
            }
            // Null on success, otherwise the wrapped error from section creation.
            return ResultXml;
        }


    }
}
