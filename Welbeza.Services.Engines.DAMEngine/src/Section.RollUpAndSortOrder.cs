using System;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using System.Collections.Generic;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
        /// <summary>
        /// Runs in two passes: the first searches asset links for the selected sections and appends
        /// an ASSETCOUNTINSECTION child to each matching input SECTION; the second turns every
        /// SECTION with a nonzero count into a roll-up entry and, where allowed, a direct count
        /// update. It has no try/catch, so parse errors or missing SECTIONCOLLECTION or SECTIONID
        /// nodes propagate to the caller as exceptions. Returns null on success or the error
        /// collection XML at the first failing step.
        /// </summary>
        public string RollUpAssetCountForSections(string SectionCollectionXML)
        {
            #region Local Variables Declaration

            // Collects the sanitized IDs of the selected sections as a comma-separated list for
            // the IN filter of the asset search, e.g. "A,B".
            StringBuilder ArrayValue = null;
            StringBuilder SearchInputXML = null;
            XPathDocument XpathDocInputXML = null;
            XPathNavigator XPathNavInputXML = null;
            XPathNodeIterator XPathNodeIterSectionListFromInput = null;
            XPathNodeIterator XPathNodeIterSectionWithAssetList = null;
            string ArrayValueDelimiter = null;
            string SearchOutputXML = null;
            StringBuilder SectionCollectionForRollUp = null;
            StringBuilder BatchUpdateInputXMLBuilder = null;
            string BatchUpdateInputXML = null;
            string CalculateAssetCountForSections = null;
            bool CalculateAssetCountForSection = true;
            string CalculateAssetCountForSectionInput = null;
            string OperationType = null;
            string UpdateAssetCountInSection = null;
            XPathNodeIterator XPathNodeIterSectionItem = null;
            UInt64 AssetCount = 0;
            XPathNavigator XPathNodeSectionCollection = null;
            string AssetCountString = null;
            string AssetOperationType = null;
            string AssetUpdateInSection = null;
            // Holds each selected section ID once, in first-seen order, and drives the per-section
            // counting loop after the search.
            StringCollection CollectSectionIDs = null;
            string diSectionID = null;

            #endregion Local Variables Declaration
            // Fresh interface and queue objects are put in the instance members on every call, so
            // operations queued by an earlier call are not carried into this one.
            OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
            this.QMQueueObj = new OperationQueue(true);
            ArrayValue = new StringBuilder(1000);
            SearchInputXML = new StringBuilder(1000);
            SectionCollectionForRollUp = new StringBuilder(1000);
            BatchUpdateInputXMLBuilder = new StringBuilder(1000);
            CollectSectionIDs = new StringCollection();

            // The input is read-only here; it is reloaded later as an XmlDocument so nodes can be
            // added to it.
            XpathDocInputXML = new XPathDocument(new StringReader(SectionCollectionXML));
            XPathNavInputXML = XpathDocInputXML.CreateNavigator();
            XPathNodeIterSectionListFromInput = XPathNavInputXML.Select("SECTIONCOLLECTION/SECTION");
            // The collection-level attributes read below supply defaults for sections that lack
            // their own attribute.
            XPathNodeSectionCollection = XPathNavInputXML.SelectSingleNode("SECTIONCOLLECTION");

            // Starting with an empty delimiter keeps a leading comma off the first ID; it becomes
            // "," after the first append.
            ArrayValueDelimiter = "";
            CalculateAssetCountForSections = XPathNodeSectionCollection.GetAttribute("CalculateAssetCount", "");
            if (!string.IsNullOrEmpty(CalculateAssetCountForSections))
            {
                bool.TryParse(CalculateAssetCountForSections, out CalculateAssetCountForSection);
            }
            // Per-section OperationType attributes override this value in the second pass; with
            // neither present, INCREMENT is sent.
            OperationType = XPathNodeSectionCollection.GetAttribute("OperationType", "");
            if (string.IsNullOrEmpty(OperationType))
            {
                OperationType = "INCREMENT";
            }
            // A missing attribute means direct count updates are on by default; sections can still
            // override it.
            UpdateAssetCountInSection = XPathNodeSectionCollection.GetAttribute("UpdateAssetCountInSection", "");
            if (string.IsNullOrEmpty(UpdateAssetCountInSection))
            {
                UpdateAssetCountInSection = "true";
            }
            foreach (XPathNavigator XPathNavInputXML2 in XPathNodeIterSectionListFromInput)
            {
                CalculateAssetCountForSectionInput = "";
                CalculateAssetCountForSectionInput = XPathNavInputXML2.GetAttribute("CalculateAssetCount", "");
                // A section is selected when its own CalculateAssetCount is "true" in any letter
                // case, or when it has none and the collection attribute is "true". With the
                // collection set to true: a section with no attribute is selected, a section with
                // "false" is not. With the collection attribute missing, only sections that say
                // "true" are selected.
                if ((string.IsNullOrEmpty(CalculateAssetCountForSectionInput) && (string.Compare(CalculateAssetCountForSections, "true", true) == 0))
                    || (string.Compare(CalculateAssetCountForSectionInput, "true", true) == 0))
                {
                    // Each selected SECTION needs a SECTIONID child; without one, Value is read
                    // from null and an exception is thrown.
                    diSectionID = XPathNavInputXML2.SelectSingleNode("SECTIONID").Value;
                    // A repeated ID is appended again here, but CollectSectionIDs keeps it once,
                    // so it is counted only one time.
                    ArrayValue.AppendFormat("{0}{1}", ArrayValueDelimiter, Welbeza.ALCommon.TrimAndReplaceSpecialChars(diSectionID));
                    ArrayValueDelimiter = ",";
                    if (!CollectSectionIDs.Contains(diSectionID))
                    {
                        CollectSectionIDs.Add(diSectionID);
                    }
                }
            }
            // With no section selected, the search is skipped and the input passes through
            // unchanged. Counts then come only from ASSETCOUNTINSECTION nodes the caller already
            // supplied.
            if (!string.IsNullOrEmpty(ArrayValue.ToString()))
            {
                // Asks for the selected sections, sorted by PATH descending, with the
                // DIGITALASSETID of each linked asset and, nested under it, that asset's
                // recycle-bin link. This nesting lets the count below leave out assets that sit in
                // the recycle bin.
                SearchInputXML.AppendFormat(@"<SEARCH>
                                                    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <TARGETENTITY>
                                                        <SORTLIST>
			                                                <SORTEXPRESSION>
				                                                <SORTORDER>DESC</SORTORDER>
				                                                <COLUMNNAME>PATH</COLUMNNAME>
			                                                </SORTEXPRESSION>
		                                                </SORTLIST>
	                                                    <FILTERLIST>
		                                                    <FILTER>
			                                                    <FILTERID>1</FILTERID>
			                                                    <EXPRESSION>SECTIONID</EXPRESSION>
			                                                    <OPERATOR>IN</OPERATOR>
			                                                    <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
			                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>	
                                                            </FILTER>		                                                
	                                                    </FILTERLIST>
	                                                    <RELATIONSHIP NAME='SECTION_DIGITALASSET'>                                                            
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                                                    <ALIAS>DIGITALASSETID</ALIAS>
			                                                    </EXPRESSION>				                                                
		                                                    </SELECTLIST>
                                                            <RELATIONSHIP NAME='RECYCLEBIN_DIGITALASSET'>
                                                             <SELECTLIST>
                                                                <EXPRESSION>
	                                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
	                                                                <ALIAS>DIGITALASSETID</ALIAS>
                                                                </EXPRESSION>				                                                
                                                            </SELECTLIST>  
                                                         </RELATIONSHIP>      
		                                                 </RELATIONSHIP>		                                                	                                                    
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>SECTIONID</FIELDNAME>
			                                                    <ALIAS>SECTIONID</ALIAS>
		                                                    </EXPRESSION>				                                                
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>PATH</FIELDNAME>
			                                                    <ALIAS>PATH</ALIAS>
		                                                    </EXPRESSION>                                                            
	                                                    </SELECTLIST>
                                                    </TARGETENTITY>
                                                </SEARCH>",
                                       this.TenantName, this.Language, this.UserID, this.SessionID, ArrayValue.ToString());
                // SearchOutputXML is filled through the ref parameter. A non-empty ErrorXML stops
                // the method before any count is written or update sent.
                ErrorXML = OMIObj.GetHierarchialData(SearchInputXML.ToString(), ref SearchOutputXML);

                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(),
                        "RollUpAssetCountForSections", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
                XmlDocument XmlDocForAssets = null;
                XmlNode XmlNodeAssetCount = null;
                XmlNode XmlNodeTemp = null;
                XPathNavigator XPathNavTemp = null;

                // The search result is parsed for reading counts, and the caller's XML is reloaded
                // as a mutable XmlDocument so the counts can be attached to the caller's own
                // SECTION nodes.
                XpathDocInputXML = new XPathDocument(new StringReader(SearchOutputXML));
                XPathNavInputXML = XpathDocInputXML.CreateNavigator();

                XmlDocForAssets = new XmlDocument();
                XmlDocForAssets.LoadXml(SectionCollectionXML);
                XmlNodeList XmlNodeList = XmlDocForAssets.SelectNodes("SECTIONCOLLECTION/SECTION");
                // Each distinct selected ID is looked up in both the search result and the input,
                // and the first SECTIONID with matching text is used in each. When an input ID
                // repeats, only its first SECTION gets the count.
                foreach (string strSectionID in CollectSectionIDs)
                {
                    AssetCount = 0;
                    XPathNavTemp = XPathNavInputXML.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID" +
                        "[text()='" + strSectionID + "']");
                    XmlNodeTemp = XmlDocForAssets.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID" +
                        "[text()='" + strSectionID + "']");
                    // A section missing from the search result gets no count node, so the second
                    // pass treats it as "0" and skips it.
                    if (XmlNodeTemp != null && XPathNavTemp != null)
                    {
                        // Both cursors move from the SECTIONID node up to its enclosing SECTION so
                        // the asset paths and the new child are taken relative to the section.
                        XPathNavTemp.MoveToParent();

                        XmlNodeTemp = XmlNodeTemp.ParentNode;

                        XPathNodeIterSectionWithAssetList = XPathNavTemp.Select("SECTION_DIGITALASSET/DIGITALASSET/RECYCLEBIN_DIGITALASSET/RECYCLEBIN/RECYCLEBINID");
                        XPathNodeIterSectionItem = XPathNavTemp.Select("SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID");
                        // Count equals linked assets minus linked assets that have a recycle-bin
                        // ID. Example: 5 DIGITALASSETID nodes and 2 RECYCLEBINID nodes give 3. A
                        // negative difference would make Convert.ToUInt64 throw OverflowException.
                        AssetCount = Convert.ToUInt64(XPathNodeIterSectionItem.Count - XPathNodeIterSectionWithAssetList.Count);
                        XmlNodeAssetCount = XmlDocForAssets.CreateElement("ASSETCOUNTINSECTION");
                        XmlNodeAssetCount.InnerText = AssetCount.ToString();
                        XmlNodeTemp.AppendChild(XmlNodeAssetCount);
                    }
                }
                // From here on, SearchOutputXML holds the caller's input with the added counts,
                // not the raw search result.
                SearchOutputXML = XmlDocForAssets.InnerXml;
            }
            else
            {
                SearchOutputXML = SectionCollectionXML;
            } 
            // The second pass reads every SECTION in the working XML, selected or not, so an
            // unselected section with a caller-supplied count still takes part in the roll-up.
            XpathDocInputXML = new XPathDocument(new StringReader(SearchOutputXML));
            XPathNavInputXML = XpathDocInputXML.CreateNavigator();
            XPathNodeIterSectionListFromInput = XPathNavInputXML.Select("SECTIONCOLLECTION/SECTION");
            SectionCollectionForRollUp.Remove(0, SectionCollectionForRollUp.Length);
            SectionCollectionForRollUp.Append("<SECTIONCOLLECTION>");

            foreach (XPathNavigator XPathNavInputSection in XPathNodeIterSectionListFromInput)
            {
                // These are reset for each section so values from the previous section never carry
                // over; a missing count stays "0".
                AssetOperationType = "";
                AssetUpdateInSection = "";
                AssetCountString = "0";

                // Section attributes win over the collection-level values, which themselves fall
                // back to INCREMENT and "true".
                AssetOperationType = XPathNavInputSection.GetAttribute("OperationType", "");
                if (string.IsNullOrEmpty(AssetOperationType))
                {
                    AssetOperationType = OperationType;
                }
                AssetUpdateInSection = XPathNavInputSection.GetAttribute("UpdateAssetCountInSection", "");
                if (string.IsNullOrEmpty(AssetUpdateInSection))
                {
                    AssetUpdateInSection = UpdateAssetCountInSection;
                }
                // Takes the first ASSETCOUNTINSECTION in document order, so a count already in the
                // input comes before one appended in the first pass.
                if (XPathNavInputSection.SelectSingleNode("ASSETCOUNTINSECTION") != null)
                {
                    AssetCountString = XPathNavInputSection.SelectSingleNode("ASSETCOUNTINSECTION").Value;
                }
                // Only the exact text "0" is skipped, so sections with a zero count add nothing to
                // either the roll-up or the direct update.
                if (AssetCountString != "0")
                {
                    SectionCollectionForRollUp.Append("<SECTION>");
                    SectionCollectionForRollUp.AppendFormat("<SECTIONID>{0}</SECTIONID>", XPathNavInputSection.SelectSingleNode("SECTIONID").Value);
                    // Each roll-up entry carries the section, the count as VALUE and the operation
                    // type that PrepareXmlForAssetCountRollUpBySectionID receives.
                    SectionCollectionForRollUp.AppendFormat("<VALUE>{0}</VALUE>", AssetCountString);
                    SectionCollectionForRollUp.AppendFormat("<OPERATIONTYPE>{0}</OPERATIONTYPE>", AssetOperationType);
                    SectionCollectionForRollUp.Append("</SECTION>");
                }

                // A direct write of ASSETCOUNTINSECTION onto the section itself is added only when
                // its update flag is "true" in any case and the count is nonzero. These entries
                // are merged into the batch later.
                if (string.Compare(AssetUpdateInSection, "true", true) == 0 && AssetCountString != "0")
                {
                    BatchUpdateInputXMLBuilder.AppendFormat(@"<SECTION AuthorizationRequired='FALSE'>
                                                                        <FILTERLIST>
			                                                                <FILTER>
				                                                                <EXPRESSION>SECTIONID</EXPRESSION>
				                                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                                                </FILTER>
		                                                                </FILTERLIST>
		                                                                <ASSETCOUNTINSECTION>{1}</ASSETCOUNTINSECTION>
                                                                     </SECTION>",
                        Welbeza.ALCommon.TrimAndReplaceSpecialChars(XPathNavInputSection.SelectSingleNode("SECTIONID").Value), AssetCountString);
                }
            }
            // The root is closed even when no entry was added, so the roll-up step always receives
            // a well-formed, possibly empty, collection.
            SectionCollectionForRollUp.Append("</SECTIONCOLLECTION>");

            // Builds the roll-up batch into BatchUpdateInputXML through the ref parameter; on
            // error nothing is executed.
            ErrorXML = PrepareXmlForAssetCountRollUpBySectionID(SectionCollectionForRollUp.ToString(), ref BatchUpdateInputXML);

            if (!string.IsNullOrEmpty(ErrorXML))
            {
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ROLLUPASSETCOUNTFAILED", this.GetType().ToString(),
                    "RollUpAssetCountForSections", null, ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }

            // The direct section updates are merged into the same batch XML, so roll-up and direct
            // updates run as one BATCHUPDATE operation.
            if (!string.IsNullOrEmpty(BatchUpdateInputXMLBuilder.ToString()))
            {
                CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref BatchUpdateInputXML, BatchUpdateInputXMLBuilder.ToString());
            }

            // When neither step produced anything, no operation is queued and the method returns
            // null.
            if (!string.IsNullOrEmpty(BatchUpdateInputXML))
            {
                this.OperObj = new Operation("ENTITY", "BATCHUPDATE");
                OperObj.AddParameter("INPUTXML", BatchUpdateInputXML);
                this.QMQueueObj.AddOperation(OperObj);
                // The serialized queue is passed by ref to Execute.
                OperationXML = QMQueueObj.Xml;
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ROLLUPASSETCOUNTFAILED", this.GetType().ToString(),
                        "RollUpAssetCountForSections", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }
            }

            return null;
        }
        /// <summary>
        /// Sets SORTORDER for the sections listed under the input root. Sections sharing the same
        /// requested sort order are grouped into one update. For non-administrators, each section
        /// is first read with its owner and security policy, and only sections that pass the
        /// DW_CREATE_PERMISSION check are grouped. A denied section adds an error to
        /// ALEngineErrorObj but does not stop the rest. The return value is the accumulated error
        /// collection XML, which can hold those per-section errors even when the batch update
        /// succeeded.
        /// </summary>
        public string UpdateSortOrder(string SectionCollectionXML)
        {
            #region Declarations
            // These locals hide the instance members of the same names that
            // RollUpAssetCountForSections uses, so this method builds its own queue and interface.
            OperationQueue QMQueueObj = null;
            Operation OperObj = null;
            OMInterface OMIObj = null;
            string sErrXml = null;
            string sOperXml = null;
            string TextValue = null;
            string strSectionId = null;


            XPathNavigator xPathNavTemp = null;
            // Maps requested sort-order text to a comma-joined list of section IDs, e.g. S1 and S2
            // with SORTORDER 3 and S3 with 5 give "3" → "S1,S2" and "5" → "S3".
            Hashtable hashSortOrder = null;
            XmlNodeList XmlNodeList = null;
            string strSortOrder = null;
            StringBuilder sbFilterValue = null;
            StringBuilder sbInputXML = null;
            string strBatchUpdateInputXML = null;
            string ArrayValueDelimiter = null;
            StringCollection strcollArchiveIdsAccess = null;
            StringCollection strcollArchiveIds = null;
            StringCollection strcollSecurityPolicies = null;
            StringCollection strcollSecurityPoliciesAccess = null;

            StringBuilder strbldSection = null;
            StringBuilder strbldSortOrderSections = null;
            XmlDocument XmlDoc = null;
            XmlNode XmlNodeTemp = null;
            XmlDocument XmlDocReceived = null;

            XPathNavigator xPathNavSecurityPolicy = null;
            XPathNodeIterator xPathNodeItrSectionDetails = null;
            XPathNodeIterator xPathNodeItrSecurityPolicy = null;
            XPathDocument xmlSectionDocument = null;
            XPathDocument xmlsecurityPolicyDocument = null;
            XPathNavigator xPathNavInputXML = null;
            XPathNavigator xPathNavSecPolicies = null;
            List<string> securityPolicyList = null;
            StringBuilder strBldSecPolicyId = null;
            string strvArrayValueDelimiter = null;
            string strSecurityPolicyDetails = null;
            #endregion

            try
            {
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);

                QMQueueObj = new OperationQueue(true);

                XmlDoc = new XmlDocument();

                hashSortOrder = new Hashtable();

                sbFilterValue = new StringBuilder(NodeCountForOperation);
                sbInputXML = new StringBuilder(NodeCountForOperation);
                strbldSection = new StringBuilder(500);

                XmlDocReceived = new XmlDocument();

                strcollArchiveIds = new StringCollection();
                strcollArchiveIdsAccess = new StringCollection();
                strcollSecurityPolicies = new StringCollection();
                strcollSecurityPoliciesAccess = new StringCollection();

                strbldSortOrderSections = new StringBuilder(200);

                // The additional-info dictionary is a member, cleared and refilled for each denied
                // section before it is passed to AppendError.
                strdict_AdditionalInfo = new StringDictionary();

                securityPolicyList = new List<string>();
                strBldSecPolicyId = new StringBuilder(NodeCountForOperation);

                obj_DAMSearch = new DAMSearch(UserID, Language, TenantName);

                XmlDoc.LoadXml(SectionCollectionXML);

                // Only SECTIONID nodes directly under SECTION children of the root are read; the
                // root name itself is not checked.
                XmlNodeList = XmlDoc.DocumentElement.SelectNodes("SECTION/SECTIONID");

                // Administrators skip the search and permission checks and go to the grouping
                // branch below.
                if (!IsUserAdministrator)
                {
                    foreach (XmlNode XmlNodeTempItem in XmlNodeList)
                    {
                        TextValue = XmlNodeTempItem.InnerText;

                        // ArrayValueDelimiter starts as null, which AppendFormat writes as
                        // nothing, so the list reads "A,B,C" with no leading comma.
                        sbFilterValue.AppendFormat("{0}{1}", ArrayValueDelimiter, Welbeza.ALCommon.TrimAndReplaceSpecialChars(TextValue));
                        if (ArrayValueDelimiter == null)
                        {
                            ArrayValueDelimiter = ",";
                        }
                    }
                    // Reads each requested section with its NAME, PATH, stored SORTORDER, owner
                    // USERID and SECURITYPOLICYID, which the permission check needs.
                    strbldSection.AppendFormat(@"<SEARCH>
	                                                    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                    <TARGETENTITY>
		                                                    <FILTERLIST>
			                                                    <FILTER>
				                                                    <FILTERID>1</FILTERID>
				                                                    <EXPRESSION>SECTIONID</EXPRESSION>
				                                                    <OPERATOR>IN</OPERATOR>
				                                                    <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
		                                                    </FILTERLIST>
		                                                    <RELATIONSHIP NAME='SECTION_OWNER'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>USERID</FIELDNAME>
					                                                    <ALIAS>USERID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>
		                                                    <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
					                                                    <ALIAS>SECURITYPOLICYID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>
		                                                    <SELECTLIST>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>SECTIONID</FIELDNAME>
				                                                    <ALIAS>SECTIONID</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>NAME</FIELDNAME>
				                                                    <ALIAS>NAME</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>PATH</FIELDNAME>
				                                                    <ALIAS>PATH</ALIAS>
			                                                    </EXPRESSION>
			                                                    <EXPRESSION>
				                                                    <FIELDNAME>SORTORDER</FIELDNAME>
				                                                    <ALIAS>SORTORDER</ALIAS>
			                                                    </EXPRESSION>
		                                                    </SELECTLIST>
	                                                    </TARGETENTITY>
                                                    </SEARCH>",
                                        this.TenantName, this.Language, this.UserID, this.SessionID, sbFilterValue.ToString());

                    // TextValue is reused to receive the search output; a non-empty error returns
                    // at once with nothing updated.
                    sErrXml = OMIObj.GetHierarchialData(strbldSection.ToString(), ref TextValue);

                    if (!string.IsNullOrEmpty(sErrXml))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(),
                             "UpdateSortOrder", null, sErrXml);
                        sErrXml = ALEngineErrorObj.ErrorCollectionXML;
                        return sErrXml;
                    }

                    xmlSectionDocument = new XPathDocument(new StringReader(TextValue));
                    xPathNavInputXML = xmlSectionDocument.CreateNavigator();
                    xPathNodeItrSectionDetails = xPathNavInputXML.Select("SECTIONCOLLECTION/SECTION");
                    // Collects policy IDs from all returned sections so their details can be
                    // fetched with one call instead of one per section.
                    xPathNodeItrSecurityPolicy = xPathNavInputXML.Select("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");

                    strvArrayValueDelimiter = "";
                    foreach (XPathNavigator XPathNav2 in xPathNodeItrSecurityPolicy)
                    {
                        // Each policy ID goes into the list once; e.g. P1, P2, P1 yields "P1,P2".
                        if (!securityPolicyList.Contains(XPathNav2.Value))
                        {
                            strBldSecPolicyId.AppendFormat("{0}{1}", strvArrayValueDelimiter, XPathNav2.Value);
                            strvArrayValueDelimiter = ",";
                            securityPolicyList.Add(XPathNav2.Value);
                        }
                    }
                    sErrXml = obj_DAMSearch.GetSecurityPolicyDetails(strBldSecPolicyId.ToString(), ref strSecurityPolicyDetails);
                    // Only a null result counts as success here; any non-null string, even empty,
                    // is returned as an error.
                    if (sErrXml != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYREADFAILED", this.GetType().ToString(),
                            "SetAccessRights", null, sErrXml);
                        sErrXml = ALEngineErrorObj.ErrorCollectionXML;
                        return sErrXml;

                    }
                    xmlsecurityPolicyDocument = new XPathDocument(new StringReader(strSecurityPolicyDetails));
                    xPathNavSecPolicies = xmlsecurityPolicyDocument.CreateNavigator();

                    ArrayValueDelimiter = null;
                    // Sections are taken from the search result, not the input, so requested IDs
                    // that the search did not return are silently left out.
                    foreach (XPathNavigator xPathNavSection in xPathNodeItrSectionDetails)
                    {
                        strSectionId = xPathNavSection.SelectSingleNode("SECTIONID").Value;
                        strSortOrder = xPathNavSection.SelectSingleNode("SORTORDER").Value;
                        // Only the first security policy of a section is passed to the permission
                        // check.
                        xPathNavSecurityPolicy = xPathNavSection.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                        xPathNavTemp = xPathNavSection.SelectSingleNode("SECTION_OWNER/USER/USERID");

                        // A section with no owner in the result is skipped with no error and no
                        // update.
                        if (xPathNavTemp != null)
                        {
                            if (xPathNavSecurityPolicy != null)
                            {
                                // The same four string collections are passed for every section in
                                // this loop.
                                if (!IsAccessAllowed(xPathNavSecPolicies, strSectionId, xPathNavTemp.Value,
                                                            "DW_CREATE_PERMISSION", xPathNavSecurityPolicy.Value, strcollArchiveIds,
                                                            strcollSecurityPolicies,strcollArchiveIdsAccess, strcollSecurityPoliciesAccess))
                                {
                                    // The message builder is cleared so each denial message names
                                    // only the current section.
                                    sbInputXML.Remove(0, sbInputXML.Length);

                                    sbInputXML.AppendFormat("User does not have create access on Section: {0} Path: {1}", xPathNavSection.SelectSingleNode("NAME").Value,
                                        xPathNavSection.SelectSingleNode("PATH").Value);

                                    CommonFunctionsObj.FormExtraInformationNode(strSectionId,
                                    xPathNavSection.SelectSingleNode("NAME").Value, sbInputXML.ToString());
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SECTIONNAME", xPathNavSection.SelectSingleNode("NAME").Value);
                                    strdict_AdditionalInfo.Add("SECTIONPATH", xPathNavSection.SelectSingleNode("PATH").Value);
                                    // The denial is recorded with the section name and path, and
                                    // the loop continues, so permitted sections are still updated.
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSORTORDERUPDATEFAILED", this.GetType().ToString(),
                                        "UpdateSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, sErrXml);
                                }
                                else
                                {
                                    // The new sort order comes from the caller's input, not the
                                    // stored SORTORDER read above; the input SECTION must have a
                                    // SORTORDER child or the exception path is taken.
                                    XmlNodeTemp = XmlDoc.DocumentElement.SelectSingleNode("SECTION/SECTIONID" +
                                                                            "[text()='" + strSectionId + "']");
                                    if (XmlNodeTemp != null)
                                    {
                                        strSortOrder = XmlNodeTemp.ParentNode.SelectSingleNode("SORTORDER").InnerText;
                                        // The first section for a sort order starts its list;
                                        // later ones are appended after a comma.
                                        if (hashSortOrder[strSortOrder] == null)
                                        {
                                            hashSortOrder[strSortOrder] = strSectionId;
                                        }
                                        else
                                        {
                                            hashSortOrder[strSortOrder] = hashSortOrder[strSortOrder] + "," + strSectionId;
                                        }
                                    }
                                    if (ArrayValueDelimiter == null)
                                    {
                                        ArrayValueDelimiter = ",";
                                    }
                                }
                            }
                            else
                            {
                                // A section that has an owner but no security policy gets an error
                                // and is not updated.
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "UpdateSortOrder", null, null);
                            }

                        }
                    }
                }
                else if (XmlNodeList.Count > 0)
                {
                    // Administrators group every requested ID directly; no search or permission
                    // check is made.
                    ArrayValueDelimiter = ",";
                    foreach (XmlNode XmlNodeTempItem in XmlNodeList)
                    {
                        strSectionId = XmlNodeTempItem.InnerText;
                        // The lookup returns the first SECTIONID with this text, so a repeated ID
                        // reuses the first SORTORDER and appears twice in its list.
                        XmlNodeTemp = XmlDoc.DocumentElement.SelectSingleNode("SECTION/SECTIONID" +
                                                                           "[text()='" + strSectionId + "']");
                        if (XmlNodeTemp != null)
                        {
                            strSortOrder = XmlNodeTemp.ParentNode.SelectSingleNode("SORTORDER").InnerText;
                            if (hashSortOrder[strSortOrder] == null)
                            {
                                hashSortOrder[strSortOrder] = strSectionId;
                            }
                            else
                            {
                                hashSortOrder[strSortOrder] = hashSortOrder[strSortOrder] + ArrayValueDelimiter + strSectionId;
                            }
                        }
                    }
                }
                // With nothing grouped, for example when every section was denied, no batch is
                // sent and only the accumulated errors are returned.
                if (hashSortOrder.Count > 0)
                {
                    // One SECTION node is built per distinct sort order, with an IN filter over
                    // its IDs; Hashtable key order is not fixed, so node order can vary.
                    foreach (string strKey in hashSortOrder.Keys)
                    {
                        strbldSortOrderSections.Append("<SECTION AuthorizationRequired=\"FALSE\">");
                        strbldSortOrderSections.AppendFormat(@"
	                                <FILTERLIST>
		                                <FILTER>
			                                <EXPRESSION>SECTIONID</EXPRESSION>
			                                <OPERATOR>IN</OPERATOR>
			                                <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
		                                </FILTER>
	                                </FILTERLIST><SORTORDER>{1}</SORTORDER></SECTION>",
                            hashSortOrder[strKey], strKey);
                    }
                    // strBatchUpdateInputXML starts as null and is filled through the ref
                    // parameter with the sort-order nodes wrapped for the batch update.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref strBatchUpdateInputXML, strbldSortOrderSections.ToString());
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", strBatchUpdateInputXML);


                    QMQueueObj.AddOperation(OperObj);
                    sOperXml = QMQueueObj.Xml;

                    sErrXml = OMIObj.Execute(ref sOperXml);
                    if (sErrXml != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(),
                            "UpdateSortOrder", null, sErrXml);
                        sErrXml = ALEngineErrorObj.ErrorCollectionXML;
                        return sErrXml;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including a missing SECTIONID, SORTORDER or NAME node, becomes
                // exception XML. It is logged for the tenant, added to the error collection, and
                // the collection is returned.
                sErrXml = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, sErrXml);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSORTORDERUPDATEFAILED", this.GetType().ToString(), "UpdateSortOrder", e, null);
                sErrXml = ALEngineErrorObj.ErrorCollectionXML;
                return sErrXml;
            }
            // Returns whatever ALEngineErrorObj has collected, including denial and missing-policy
            // errors from the loop above.
            sErrXml = ALEngineErrorObj.ErrorCollectionXML;
            return sErrXml;
        }

        /// <summary>
        /// Finds at most one section whose PATH equals SectionPath without regard to case, gets the
        /// caller's maximum access right on it through GetMaxAccessRight, and sets IsDeleted when
        /// its MARKEDASDELETED value is "1" or "2". Returns null or an error collection XML.
        /// </summary>
        public string GetMaxAccessRightBySectionPath(string SectionPath, out string AccessRight, out bool IsDeleted)
        {
            #region Declarations
            string sOutPutxml = null;
            string sErrXml = null;
            string SearchOutputXML = null;
            StringBuilder strSearchInputXML = null;
            XPathDocument XpathDoc = null;
            XPathNavigator XPathNav = null;
            #endregion
            // The out values start as null and false, so callers receive them unchanged on any
            // early error return.
            AccessRight = null;
            IsDeleted = false;
            try
            {
                strSearchInputXML = new StringBuilder(500);

                // MAXRESULTSIZE 1 limits the lookup to one matching section, and only its
                // SECTIONID is asked for, together with the READ privilege name.
                strSearchInputXML.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <SESSIONINFO Language=""{0}"" UserID=""{1}"" TenantName=""{2}"" SessionID=""{3}""/>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <MAXRESULTSIZE>1</MAXRESULTSIZE>
                                                <TARGETENTITY>
	                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
	                                                <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>SECTIONID</FIELDNAME>
			                                                <ALIAS>SECTIONID</ALIAS>
		                                                </EXPRESSION>                                                            
	                                                 </SELECTLIST>
                                        		     <FILTERLIST>
		                                                <FILTER>
                                        				    <EXPRESSION>PATH</EXPRESSION>
			                            				    <OPERATOR>EQUALTO</OPERATOR>
			                            				    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
			                            				    <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                            				    </FILTER>
	                            				     </FILTERLIST>		                            				     
                            				</TARGETENTITY>
                        				</SEARCH>", 
                        this.Language, this.UserID, this.TenantName, this.SessionID, Welbeza.ALCommon.TrimAndReplaceSpecialChars(SectionPath));
                // A new WelbezaSearch is stored in the member on each call.
                this.obj_WelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                sErrXml = obj_WelbezaSearch.GetHierarchialData(strSearchInputXML.ToString(), ref SearchOutputXML);
                // Only null counts as success; any other result is wrapped as a section-read error
                // and returned.
                if (sErrXml != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(),
                        "GetMaxAccessRightBySectionPath", null, sErrXml);
                    sErrXml = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrXml;
                }
                // GetMaxAccessRight sets AccessRight and returns its own XML in sOutPutxml; its
                // error string becomes this method's return value.
                sErrXml = GetMaxAccessRight(SearchOutputXML, out AccessRight, ref sOutPutxml);
                // The deleted flag is read only when access resolution succeeded and produced
                // output; otherwise IsDeleted stays false.
                if (string.IsNullOrEmpty(sErrXml) && !string.IsNullOrEmpty(sOutPutxml))
                {
                    XpathDoc = new XPathDocument(new StringReader(sOutPutxml));
                    XPathNav = XpathDoc.CreateNavigator();
                    XPathNav = XPathNav.SelectSingleNode("SECTIONCOLLECTION/SECTION/MARKEDASDELETED");
                    if (XPathNav != null)
                    {
                        // Any other value, such as "0" or empty, leaves IsDeleted false.
                        if (XPathNav.Value == "1" || XPathNav.Value == "2")
                        {
                            IsDeleted = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On exception, the error is logged for the tenant and added to the collection,
                // AccessRight is cleared, and the collection XML is returned.
                sErrXml = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(this.TenantName, sErrXml);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_GETMAXACCESSDFAILED", this.GetType().ToString(), "GetMaxAccessRight", e, null);
                sErrXml = ALEngineErrorObj.ErrorCollectionXML;
                AccessRight = null;
                return sErrXml;
            }

            // Holds GetMaxAccessRight's result, which is null when both the search and the access
            // step succeeded.
            return sErrXml;
        }
    }
}
