/*
 * Builds and runs XML search requests against the DAM store, and prepares the queued operations
 * and audit entries used when digital assets are linked, expired or revived. Search requests are
 * built as XML strings from fixed templates filled with session values and comma-separated asset
 * ID lists, then passed to a search object, which writes its results into a ref string. Those
 * results come back as XPath navigators or XmlDocuments and are walked asset by asset. For each
 * asset, the processing methods add operations to a caller-owned OperationQueue and add audit XML
 * to a caller-owned StringBuilder. Several methods share instance members instead of locals: the
 * ErrorXML string, the OperObj operation, the ALEngineErrorObj error object and the search
 * objects.
 */
using System;

using System.Data;

using System.Xml;



using System.Xml.XPath;

using System.Text;

using Welbeza;


using System.Collections.Generic;




using System.Diagnostics;

using System.Collections.Specialized;

namespace Welbeza.Services.Engines.DAMEngine
{
	/// <summary>
	/// Summary description for DigitalAsset.
	/// </summary>
	public partial class DigitalAsset : ALBaseEngine
	{
        /// <summary>
        /// Looks up one asset in an already fetched linked-asset collection, and writes each asset
        /// linked to it back into the asset's own XmlNode as two DIGITALASSET_LINKASSET relation
        /// elements. It returns the error object's ErrorCollectionXML on success and on failure
        /// alike, so callers must inspect that value rather than test it for null.
        /// </summary>
        internal string GetRelshipNodeForDigitalAsset_LinkAsset(XmlDocument xmlDoc_DigitalAsset, XmlNode xmlNod_DigitalAsset, string str_DigitalAssetID, XPathNavigator xpNav_LinkedAsset)
        {
            string ErrorXml = null;
            ALEngineError ALEngineErrorObj = null;
            StringBuilder XPathBuilder = null;
            XPathNodeIterator NodeSelected = null;
            XPathNavigator NavSelected = null;
            XmlElement RelshipNode = null;
            try
            {
                ALEngineErrorObj = new ALEngineError();
                XPathBuilder = new StringBuilder();
                // When no ID is passed, the ID is read from the node's own DIGITALASSETID child,
                // so at least one of the two must be supplied.
                if (string.IsNullOrEmpty(str_DigitalAssetID))
                {
                    str_DigitalAssetID = xmlNod_DigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText;
                }
                // The predicate matches the DIGITALASSETID text node exactly. For example, ID 42
                // yields DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='42'].
                XPathBuilder.AppendFormat("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='{0}']",str_DigitalAssetID);
                // If the asset is not in the linked-asset collection, the navigator is null and
                // the node is left unchanged.
                NavSelected = xpNav_LinkedAsset.SelectSingleNode(XPathBuilder.ToString());
                if (NavSelected != null)
                {
                    // The match is the DIGITALASSETID element, so the navigator steps up to its
                    // DIGITALASSET element before reading that asset's linked assets.
                    NavSelected.MoveToParent();
                    // The path is relative to the DIGITALASSET element, so only the IDs nested
                    // under this asset's own DIGITALASSET_LINKASSET relation are returned.
                    NodeSelected = NavSelected.Select("DIGITALASSET_LINKASSET/DIGITALASSET/DIGITALASSETID");
                    foreach (XPathNavigator SelectedNode in NodeSelected)
                    {
                        //Set DIGITALASSET_LINKASSET as child
                        RelshipNode = xmlDoc_DigitalAsset.CreateElement("DIGITALASSET_LINKASSET");
                        RelshipNode.SetAttribute("TYPE", "RELATION");
                        RelshipNode.InnerText = SelectedNode.Value;
                        // The element is created through xmlDoc_DigitalAsset, so that document
                        // must be the one that owns xmlNod_DigitalAsset, or AppendChild throws.
                        xmlNod_DigitalAsset.AppendChild(RelshipNode);

                        //Set DIGITALASSET_LINKASSET as parent
                        RelshipNode = xmlDoc_DigitalAsset.CreateElement("DIGITALASSET_LINKASSET");
                        RelshipNode.SetAttribute("TYPE", "RELATION");
                        // PARENTID="TRUE" is the only difference from the element above, so each
                        // linked ID is recorded once in each direction. Three linked assets
                        // therefore add six elements.
                        RelshipNode.SetAttribute("PARENTID", "TRUE");
                        RelshipNode.InnerText = SelectedNode.Value;
                        xmlNod_DigitalAsset.AppendChild(RelshipNode);
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception, including a missing DIGITALASSETID child when no ID was passed,
                // is turned into an error entry instead of being rethrown.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_GETRELSHIPNODEFORDIGITALASSET_LINKASSETFAILED", this.GetType().ToString(),
                                              "GetRelshipNodeForDigitalAsset_LinkAsset", exp, null);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Collects the asset IDs selected by str_DAXpath from a collection XML, then runs one
        /// authorized READ search that returns those assets with their linked assets and the
        /// sections of both. The result is written into str_LinkedAssetXML.
        /// </summary>
        internal string GetLinkedAssets(string str_DigitalAssetCollXML, string str_DAXpath, ref string str_LinkedAssetXML)
        {
            XPathDocument xPathDoc_DAColl = null;
            XPathNavigator xPathNav_Root = null;
            XPathNodeIterator Xpath_NODESELECTED = null;
            StringBuilder sb_IDList = null;
            StringBuilder sb_SearchBuilder = null;
            string strCollectionSeparator = string.Empty;
            string ErrorXml = null;
            DAMSearch DAMSearchObj = null;
            ALEngineError ALEngineErrorObj = null;
            try
            {
                sb_IDList = new StringBuilder();
                sb_SearchBuilder = new StringBuilder();
                DAMSearchObj = new DAMSearch(UserID, Language, TenantName);
                ALEngineErrorObj = new ALEngineError();
                // The collection XML is parsed into a read-only XPathDocument, because the IDs
                // only need to be read here.
                xPathDoc_DAColl = new XPathDocument(new System.IO.StringReader(str_DigitalAssetCollXML));
                xPathNav_Root = xPathDoc_DAColl.CreateNavigator();
                // str_DAXpath is evaluated from the document root, so it must be an absolute path
                // to nodes whose string value is an asset ID.
                Xpath_NODESELECTED = xPathNav_Root.Select(str_DAXpath);
                foreach (XPathNavigator xPathNav_NODESELECTED in Xpath_NODESELECTED)
                {
                    // The separator is empty before the first ID and a comma after it, so IDs 5, 8
                    // and 13 produce "5,8,13".
                    sb_IDList.AppendFormat("{0}{1}", strCollectionSeparator, xPathNav_NODESELECTED.Value);
                    strCollectionSeparator = ",";
                }

                // When the XPath selects nothing, no search is run, str_LinkedAssetXML keeps
                // whatever value the caller passed, and the error collection is returned.
                if (!string.IsNullOrEmpty(sb_IDList.ToString()))
                {
                    // The ID list is wrapped in parentheses for the IN filter, for example
                    // "(5,8,13)". The search asks for each asset's DIGITALASSET_LINKASSET
                    // relation, and for the SECTION_DIGITALASSET relation both of the linked
                    // assets and of the assets themselves.
                    sb_SearchBuilder.AppendFormat(@"<SEARCH>
	                <SESSIONINFO TenantName=""{0}"" Language=""{1}"" UserID=""{2}"" SessionID=""{3}""/>
	                <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                <AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>
	                <TARGETENTITY>
		            <PRIVILEGENAME>READ</PRIVILEGENAME>
                        <SELECTLIST>
			                <EXPRESSION>
				                <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                <ALIAS>DIGITALASSETID</ALIAS>
			                </EXPRESSION>
		                </SELECTLIST>
		                <FILTERLIST>
					      <FILTER>
					        <FILTERID>1</FILTERID>
					        <EXPRESSION>DIGITALASSETID</EXPRESSION>
					        <OPERATOR>IN</OPERATOR>
					        <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
					        <ISCASESENSITIVE>False</ISCASESENSITIVE>
					       </FILTER>
		                </FILTERLIST>
		                <RELATIONSHIP NAME=""DIGITALASSET_LINKASSET"">
			                <SELECTLIST>
			                    <EXPRESSION>
					                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                <ALIAS>DIGITALASSETID</ALIAS>
				                </EXPRESSION>
			                </SELECTLIST>
                            <RELATIONSHIP NAME=""SECTION_DIGITALASSET"">
			                    <SELECTLIST>
			                        <EXPRESSION>
					                    <FIELDNAME>SECTIONID</FIELDNAME>
				                    </EXPRESSION>
			                    </SELECTLIST>
		                    </RELATIONSHIP>  
		                </RELATIONSHIP>
		                <RELATIONSHIP NAME=""SECTION_DIGITALASSET"">
			                <SELECTLIST>
			                    <EXPRESSION>
					                <FIELDNAME>SECTIONID</FIELDNAME>
				                </EXPRESSION>
			            </SELECTLIST>
		                </RELATIONSHIP>
	                </TARGETENTITY>
                    </SEARCH>", TenantName, Language, UserID, SessionID, sb_IDList.ToString());

                    // The search result is written through the ref parameter. A non-empty return
                    // string from the search is treated as a failure.
                    ErrorXML = DAMSearchObj.GetLinkedAssets(sb_SearchBuilder.ToString(), ref str_LinkedAssetXML);

                    // The search's own error XML is passed as the inner error, so the returned
                    // collection wraps the search failure under this method's error code.
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_GETLINKEDASSETSFAILED", this.GetType().ToString(),
                                              "GetLinkedAssets", null, ErrorXML);
                        ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXml;
                    }
                }
            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_GETLINKEDASSETSFAILED", this.GetType().ToString(),
                                              "GetLinkedAssets", exp, null);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            // On success, this is the same ErrorCollectionXML property as on the error paths.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Runs a hierarchical search for every section that holds any of the given assets, sorted
        /// by SECTIONID ascending. For each section it returns the security policies, the owner and
        /// only the listed assets, with their deleted and expired flags. Unlike its sibling
        /// methods, it returns null on success.
        /// </summary>
        internal string GetSectionDetailsForLinkingAndUnLinking(string str_DigitalAssetIDList, ref string str_SearchOutputXML)
        {
            string ErrorXml = null;
            StringBuilder searchInputBuilder = null;
            ALEngineError ALEngineErrorObj = null;
            try
            {
                searchInputBuilder = new StringBuilder();
                ALEngineErrorObj = new ALEngineError();
                // The search object is stored in the obj_WelbezaSearch instance field rather than
                // a local, replacing whatever that field held before.
                obj_WelbezaSearch = new WelbezaSearch(UserID, Language, TenantName);
                // str_DigitalAssetIDList is substituted verbatim into both EXPRESSIONVALUE
                // elements with no parentheses added, so the caller must supply the list in
                // whatever form the IN operator expects. The second filter limits each section's
                // SECTION_DIGITALASSET children to the same IDs. This request sets
                // AUTHORIZATIONREQUIRED to FALSE, so no privilege is checked.
                searchInputBuilder.AppendFormat(@"<SEARCH>
	                                             <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                             <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                             <SESSIONINFO Language=""{0}"" UserID=""{1}"" TenantName=""{2}""/>
	                                             <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                             <TARGETENTITY>
		                                             <SORTLIST>
			                                             <SORTEXPRESSION>
				                                             <SORTORDER>ASC</SORTORDER>
				                                             <COLUMNNAME>SECTIONID</COLUMNNAME>
			                                             </SORTEXPRESSION>
		                                             </SORTLIST>
		                                             <SELECTLIST>
			                                             <EXPRESSION>
				                                             <FIELDNAME>SECTIONID</FIELDNAME>
			                                             </EXPRESSION>
                                                         <EXPRESSION>
				                                             <FIELDNAME>NAME</FIELDNAME>
			                                             </EXPRESSION>
                                                         <EXPRESSION>
				                                             <FIELDNAME>PATH</FIELDNAME>
			                                             </EXPRESSION>   
		                                             </SELECTLIST>
		                                             <FILTERLIST>
			                                             <FILTER>
				                                             <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                             <OPERATOR>IN</OPERATOR>
				                                             <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
				                                             <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                             <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
			                                             </FILTER>
		                                             </FILTERLIST>
		                                             <RELATIONSHIP NAME=""SECTION_SECURITYPOLICY"">
                                                        <SELECTLIST>
				                                             <EXPRESSION>
					                                             <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
				                                             </EXPRESSION>
				                                             <EXPRESSION>
					                                             <FIELDNAME>POLICYDETAILS</FIELDNAME>
				                                             </EXPRESSION>
			                                             </SELECTLIST>
                                                      </RELATIONSHIP>
                                                      <RELATIONSHIP NAME=""SECTION_OWNER"">
                                                        <SELECTLIST>
				                                             <EXPRESSION>
					                                             <FIELDNAME>USERID</FIELDNAME>
				                                             </EXPRESSION>
			                                             </SELECTLIST>
                                                      </RELATIONSHIP>
		                                             <RELATIONSHIP NAME=""SECTION_DIGITALASSET"">
			                                             <SELECTLIST>
				                                             <EXPRESSION>
					                                             <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                                             </EXPRESSION>
                                                               <EXPRESSION>
					                                             <FIELDNAME>NAME</FIELDNAME>
				                                             </EXPRESSION>
				                                             <EXPRESSION>
					                                             <FIELDNAME>MARKEDASDELETED</FIELDNAME>
				                                             </EXPRESSION>
                                                             <EXPRESSION>
					                                             <FIELDNAME>ASSETEXPIRED</FIELDNAME>
				                                             </EXPRESSION>
			                                             </SELECTLIST>
                                                         <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                <OPERATOR>IN</OPERATOR>
				                                                <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                </FILTERLIST>
		                                             </RELATIONSHIP>
                                                 </TARGETENTITY>   
	                                             </SEARCH>", Language, UserID, TenantName, str_DigitalAssetIDList);
                // The result goes into the caller's ref string. The returned error goes into the
                // shared ErrorXML member, overwriting any earlier value.
                ErrorXML = obj_WelbezaSearch.GetHierarchialData(searchInputBuilder.ToString(), ref str_SearchOutputXML);
                // Here a non-null value counts as failure, so an empty error string is reported as
                // an error, while GetLinkedAssets ignores an empty one.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(),
                                          "GetSectionDetailsForLinkingAndUnLinking", null, ErrorXML);
                    ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXml;
                }

            }
            catch (Exception exp)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(),
                                            "GetSectionDetailsForLinkingAndUnLinking", exp, null);
                ErrorXml = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXml;
            }
            // null is the success signal that callers of this method test for.
            return null;
        }

        /// <summary>
        /// Builds a section search that is used when expiring assets. It returns the sections
        /// holding the given assets and, for each section, the owner, the security policy and only
        /// the listed assets, together with their expired-by and revived-by users. It uses the
        /// OMIObj member and the shared ALEngineErrorObj, and returns null on success.
        /// </summary>
        private string getSectionfromDigitalAssetIDList(string DigitalAssetIDs, ref string SectionCollectionXML)
        {
            StringBuilder sbXmlBuilder = null;
            sbXmlBuilder = new StringBuilder(200);
            // The ID list is parenthesized in both filters: FILTERID 1 selects the sections, and
            // FILTERID 2 trims the nested assets to the same IDs. processAssetExpired later reads
            // the DIGITALASSET_REVIVEDBY/USER/USERID path that this request selects, and
            // getSecurityPolicyDetails reads the SECTION_SECURITYPOLICY path.
            sbXmlBuilder.AppendFormat(@"<SEARCH>
                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETOBJECT>SECTION</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <FILTERID>1</FILTERID>
                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>      
                                                        <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>                                                              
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
                                                <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
		                                                    <ALIAS>DIGITALASSETID</ALIAS>
	                                                    </EXPRESSION>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>NAME</FIELDNAME>
		                                                    <ALIAS>NAME</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
	                                                    <FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
	                                                        <OPERATOR>IN</OPERATOR>
	                                                        <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <RELATIONSHIP NAME='DIGITALASSET_EXPIREDBY'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>USERID</FIELDNAME>
		                                                    <ALIAS>USERID</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='DIGITALASSET_REVIVEDBY'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>USERID</FIELDNAME>
		                                                    <ALIAS>USERID</ALIAS>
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
	                                                    <FIELDNAME>NAME</FIELDNAME>
	                                                    <ALIAS>NAME</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
	                                                    <FIELDNAME>PATH</FIELDNAME>
	                                                    <ALIAS>PATH</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </TARGETENTITY>
                                        </SEARCH>", 
                                                    this.TenantName, 
                                                    this.Language, 
                                                    this.UserID.ToString(), 
                                                    this.SessionID.ToString(), 
                                                    DigitalAssetIDs.ToString());

            // The output string is reset before the call, so a stale value from the caller is not
            // left behind when the search writes nothing.
            SectionCollectionXML = "";
            // The error from the search is kept in the shared ErrorXML member as well as being
            // checked here.
            ErrorXML = OMIObj.GetHierarchialData(sbXmlBuilder.ToString(), ref SectionCollectionXML);
            if (ErrorXML != null)
            {
                // The error is appended to the instance-level error object, not to a fresh one,
                // and the collection XML of that object is returned.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(),
                                              "MarkDigitalAssetAsExpired", null, ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            return null;
        }

        /// <summary>
        /// Gathers the distinct security policy IDs from a section collection navigator, such as
        /// the result of getSectionfromDigitalAssetIDList. It fetches their details in one call,
        /// writes them to SecurityPolicyDetails, and returns null on success or error XML on
        /// failure.
        /// </summary>
        private string getSecurityPolicyDetails(XPathNavigator xpNav_SectionCollection, ref string SecurityPolicyDetails)
        {
            XPathNodeIterator xpnodeIter = null;
            string strSecurityPolicyIDSeparator = "";
            List<string> strDistinctPolicyIDList = null;
            StringBuilder strbXMLBuilder = null;
            DAMSearch objDAMSearch = null;

            // The list only tracks IDs already added, so that a policy shared by several sections
            // is requested once.
            strDistinctPolicyIDList = new List<string>();
            strbXMLBuilder = new StringBuilder(100);
            objDAMSearch = new DAMSearch(this.UserID, this.Language, this.TenantName);

            // The path starts at SECTIONCOLLECTION, so the navigator must be positioned at the
            // document root, not at a section.
            xpnodeIter = xpNav_SectionCollection.Select("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
            strSecurityPolicyIDSeparator = "";
            foreach (XPathNavigator xpnavPolicyId in xpnodeIter)
            {
                if (!strDistinctPolicyIDList.Contains(xpnavPolicyId.Value))
                {
                    // strSecurityPolicyIDSeparator is the separator: it is empty
                    // for the first distinct ID and a comma afterwards, so IDs 7, 9, 7 produce
                    // "7,9".
                    strbXMLBuilder.AppendFormat("{0}{1}", strSecurityPolicyIDSeparator, xpnavPolicyId.Value);
                    strSecurityPolicyIDSeparator = ",";
                    strDistinctPolicyIDList.Add(xpnavPolicyId.Value);
                }
            }
            // The lookup runs even when no policy IDs were found, in which case an empty string is
            // passed.
            ErrorXML = objDAMSearch.GetSecurityPolicyDetails(strbXMLBuilder.ToString(), ref SecurityPolicyDetails);

            // As in the section search, any non-null error string is treated as failure.
            if (ErrorXML != null)
            {
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONSECURITYPOLICYREADFAILED", this.GetType().ToString(),
                                              "MarkDigitalAssetAsExpired", null, ErrorXML);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            return null;
        }

        /// <summary>
        /// For every asset under one section of the search result, this queues the assembly
        /// instance and the removal of any revived-by relation, adds an audit entry when auditing
        /// is on, and builds a comma-separated list of the processed asset IDs. It returns that
        /// list, which is empty when the section has no assets.
        /// </summary>
        private StringBuilder processAssetExpired(ref OperationQueue QMQueueObj,
                                                string AssemblyXML,
                                                XPathNavigator SelectedSection,
                                                ref StringBuilder AuditInputXml,
                                                bool IsAuditable,
                                                string ReasonForAssetExpiry)
        {
            XPathNodeIterator xpnodeIter_DigitalAsset = null;
            string strSectionPath = null;
            string strNewDigitalAssetId = null;
            string strDigitalAssetName = null;
            StringBuilder sbAuditXml = null;
            StringBuilder sbMarkedAssetsCollectionID = null;
            string strDAIdListSeparator = null;
            XPathNavigator tmpXPathNav = null;
            sbAuditXml = new StringBuilder(50);
            sbMarkedAssetsCollectionID = new StringBuilder(100);
            // The path is relative to the section navigator, so SelectedSection must be positioned
            // on a SECTION element.
            xpnodeIter_DigitalAsset = SelectedSection.Select(@"SECTION_DIGITALASSET/DIGITALASSET");

            if (xpnodeIter_DigitalAsset != null)
            {
                // The section must have a PATH child, because .Value is read from the result
                // directly.
                strSectionPath = SelectedSection.SelectSingleNode("PATH").Value;
                sbAuditXml.Append("<AUDITLOG>");
                sbAuditXml.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
                sbAuditXml.Append("<AUDITLOG_DAM>");
                // One audit template is built per section, and $ASSETNAME$ is filled in per asset.
                // A null or empty reason is inserted as is; any other reason is trimmed and
                // cleaned by TrimAndReplaceSpecialChars before being inserted.
                sbAuditXml.AppendFormat("<LOGDESCRIPTION>DigitalAsset '$ASSETNAME$' is expired from '{0}' path. \n {1}</LOGDESCRIPTION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(strSectionPath),
                    string.IsNullOrEmpty(ReasonForAssetExpiry) ? ReasonForAssetExpiry : Welbeza.ALCommon.TrimAndReplaceSpecialChars(ReasonForAssetExpiry));
                sbAuditXml.Append("<ENTITY_NAME>DIGITALASSET</ENTITY_NAME>");
                sbAuditXml.Append("<ADDITIONAL_INFORMATION/>");
                sbAuditXml.Append("</AUDITLOG_DAM>");
                sbAuditXml.Append("</AUDITLOG_DAM>");
                sbAuditXml.Append("</AUDITLOG>");
                // The operations are queued in a fixed order for each asset: the assembly instance
                // first, then the revived-by removal.
                foreach (XPathNavigator xpNav_DigitalAsset in xpnodeIter_DigitalAsset)
                {
                    strNewDigitalAssetId = xpNav_DigitalAsset.SelectSingleNode("DIGITALASSETID").Value;
                    strDigitalAssetName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(xpNav_DigitalAsset.SelectSingleNode("NAME").Value);

                    // Create Operation for each DA to create instance                        
                    addOperationInQueueForAssembly(ref QMQueueObj, AssemblyXML, strNewDigitalAssetId);

                    // Delete DIGITALASSET_REVIVEDBY
                    tmpXPathNav = xpNav_DigitalAsset.SelectSingleNode("DIGITALASSET_REVIVEDBY/USER/USERID");
                    // An asset that has never been revived has no revived-by user, so no removal
                    // is queued for it.
                    if (tmpXPathNav != null)
                    {
                        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                        OperObj.AddParameter("CONTAINERID", strNewDigitalAssetId);
                        OperObj.AddParameter("CONTAINSID", tmpXPathNav.Value);
                        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_REVIVEDBY");
                        QMQueueObj.AddOperation(OperObj);
                    }

                    // Process auditing details. If Auditing is enabled
                    if (IsAuditable)
                    {
                        // Each asset gets its own complete AUDITLOG block appended to the caller's
                        // builder. For example, two assets produce two AUDITLOG elements that
                        // differ only in the asset name.
                        AuditInputXml.Append(sbAuditXml.ToString().Replace("$ASSETNAME$", strDigitalAssetName));
                    }
                    // The separator starts as null, and appending null adds nothing, so assets 11
                    // and 12 produce "11,12" with no leading comma.
                    sbMarkedAssetsCollectionID.Append(strDAIdListSeparator);
                    sbMarkedAssetsCollectionID.Append(strNewDigitalAssetId);
                    strDAIdListSeparator = ",";
                }
            }
            // The builder is returned rather than a string, so the caller can keep appending to
            // it.
            return sbMarkedAssetsCollectionID;
        }


        /// <summary>
        /// Fills the assembly XML template for one asset and queues it as an ASSOCIATEINSTANCE
        /// relation operation. The operation is built in the shared OperObj member.
        /// </summary>
        private void addOperationInQueueForAssembly(ref OperationQueue QMQueueObj, string AssemblyXML, string DigitalAssetID)
        {
            ulong ulAssemblyId = 0;
            string strInputXml = null;

            // A new unique ID is read on every call, so each asset gets a distinct assembly ID
            // even when the same template is reused.
            UniqueID.Read(ref ulAssemblyId);

            // The template must contain the $ASSEMBLYID$ and $CONTAINERID$ placeholders. For
            // example, ID 900 and asset 11 replace every occurrence of each placeholder with 900
            // and 11.
            strInputXml = AssemblyXML.Replace("$ASSEMBLYID$", ulAssemblyId.ToString()).Replace("$CONTAINERID$", DigitalAssetID);

            // OperObj is replaced here, and each new Operation is added to the queue before the
            // next one is created.
            OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
            OperObj.AddParameter("INPUTXML", strInputXml);
            QMQueueObj.AddOperation(OperObj);
        }

        /// <summary>
        /// Decides whether an asset's expiry date has passed and records the result on the asset
        /// node itself. The node is changed even when the method returns false.
        /// </summary>
        private bool IsDigitalAssetExpired(XmlNode DigitalAssetNode)
        {
            bool IsAssetExpired = false;
            XmlNode xmlnodExpiryDate = null;
            XmlNode xmlnodDay = null;
            XmlNode xmlnodAssetExpired = null;
            XmlElement xmlelemExpiryUser = null;

            // Every asset node comes out of this method with an ASSETEXPIRED child. A missing one
            // is added with the value "0", whether or not expiry checking is enabled.
            xmlnodAssetExpired = DigitalAssetNode.SelectSingleNode("ASSETEXPIRED");
            if (xmlnodAssetExpired == null)
            {
                xmlnodAssetExpired = DigitalAssetNode.OwnerDocument.CreateElement("ASSETEXPIRED");
                xmlnodAssetExpired.InnerText = "0";
                DigitalAssetNode.AppendChild(xmlnodAssetExpired);
            }

            //if IsAssetExpiryEnabled is enabled
            if (IsAssetExpiryEnabled)
            {
                // Checking only happens when IsAssetExpiryEnabled is set and the asset has an
                // EXPIRYDATE element. Otherwise the method returns false.
                xmlnodExpiryDate = DigitalAssetNode.SelectSingleNode("EXPIRYDATE");
                if (xmlnodExpiryDate != null)
                {
                    xmlnodDay = xmlnodExpiryDate.SelectSingleNode("DAY");
                    // An EXPIRYDATE with no DAY child, or with an empty one, counts as not
                    // expired.
                    if (xmlnodDay != null && !string.IsNullOrEmpty(xmlnodDay.InnerText))
                    {
                        // The date comparison is done by CommonFunctions.IsExpiryDateOver, which
                        // is given the whole EXPIRYDATE element.
                        IsAssetExpired = CommonFunctions.IsExpiryDateOver(xmlnodExpiryDate);
                        if (IsAssetExpired)
                        {
                            xmlnodAssetExpired.InnerText = "1";
                            // if expired, set DIGITALASSET_EXPIREDBY
                            xmlelemExpiryUser = (XmlElement)DigitalAssetNode.SelectSingleNode("DIGITALASSET_EXPIREDBY");
                            // An existing DIGITALASSET_EXPIREDBY element is kept as it is. A new
                            // one records the current UserID as a parent-side relation.
                            if (xmlelemExpiryUser == null)
                            {
                                xmlelemExpiryUser = DigitalAssetNode.OwnerDocument.CreateElement("DIGITALASSET_EXPIREDBY");
                                xmlelemExpiryUser.SetAttribute("TYPE", "RELATION");
                                xmlelemExpiryUser.SetAttribute("PARENTID", "TRUE");
                                xmlelemExpiryUser.InnerText = this.UserID.ToString();
                                DigitalAssetNode.AppendChild(xmlelemExpiryUser);
                            }
                        }
                    }
                }
            }
            // A false result never resets the flag: an ASSETEXPIRED already holding "1" stays "1"
            // when the date check returns false or is skipped.
            return IsAssetExpired;
        }

        /// <summary>
        /// For every asset under one section of the search result, this queues the assembly
        /// instance and the removal of any expired-by relation, adds an audit entry that includes
        /// the revival reason, and records the asset ID in AssetIDCollectionToBeProcessed.
        /// </summary>
        private void processAssetsForRevival(ref OperationQueue QMQueueObj, string AssemblyXML,
                                                        XPathNavigator SelectedSection,
                                                        System.Xml.XmlDocument IDListInputXML,
                                                        ref StringBuilder AuditInputXml,
                                                        bool IsAuditable,
                                                        StringCollection AssetIDCollectionToBeProcessed)
        {
            XPathNodeIterator xpnodeIter_DigitalAsset = null;
            string strSectionPath = null;
            string strNewDigitalAssetId = null;
            string strDigitalAssetName = null;
            string strReasonForAssetRevival = null;
            StringBuilder sbAuditXml = null;
            sbAuditXml = new StringBuilder(50);
            xpnodeIter_DigitalAsset = SelectedSection.Select(@"SECTION_DIGITALASSET/DIGITALASSET");

            // The collection-level reason is the fallback for assets that have no reason of their
            // own. It must be present whenever any asset lacks the ReasonForAssetRevival
            // attribute, because its InnerText is read directly.
            XmlNode xmlnodReasonForAssetRevival = IDListInputXML.SelectSingleNode(@"DIGITALASSETCOLLECTION/REASONFORASSETREVIVAL");
            XmlNode xmlnodDigitalAsset = null;

            if (xpnodeIter_DigitalAsset != null)
            {
                // The section must have a PATH child, because .Value is read from the result
                // directly.
                strSectionPath = SelectedSection.SelectSingleNode("PATH").Value;
                sbAuditXml.Append("<AUDITLOG>");
                sbAuditXml.Append("<AUDITLOG_DAM TYPE=\"RELATION\">");
                sbAuditXml.Append("<AUDITLOG_DAM>");
                // This template has two placeholders: $ASSETNAME$ and $REASONFORASSETREVIVAL$ are
                // both filled in per asset, while the section path is fixed once here.
                sbAuditXml.AppendFormat("<LOGDESCRIPTION>DigitalAsset '$ASSETNAME$' is revived from '{0}' path. \n Reason for revival: $REASONFORASSETREVIVAL$</LOGDESCRIPTION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(strSectionPath));
                sbAuditXml.Append("<ENTITY_NAME>DIGITALASSET</ENTITY_NAME>");
                sbAuditXml.Append("<ADDITIONAL_INFORMATION/>");
                sbAuditXml.Append("</AUDITLOG_DAM>");
                sbAuditXml.Append("</AUDITLOG_DAM>");
                sbAuditXml.Append("</AUDITLOG>");
                foreach (XPathNavigator xpNav_DigitalAsset in xpnodeIter_DigitalAsset)
                {
                    strNewDigitalAssetId = xpNav_DigitalAsset.SelectSingleNode("DIGITALASSETID").Value;
                    strDigitalAssetName = Welbeza.ALCommon.TrimAndReplaceSpecialChars(xpNav_DigitalAsset.SelectSingleNode("NAME").Value);

                    // The node matched is the DIGITALASSETID element itself, so the per-asset
                    // reason is read from an attribute on that element, not from DIGITALASSET.
                    xmlnodDigitalAsset = IDListInputXML.SelectSingleNode(@"DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='" + strNewDigitalAssetId + "']");
                    // A per-asset attribute that is present but empty falls through to the
                    // collection-level reason.
                    if (xmlnodDigitalAsset != null && !string.IsNullOrEmpty(((XmlElement)xmlnodDigitalAsset).GetAttribute("ReasonForAssetRevival")))
                    {
                        strReasonForAssetRevival = ((XmlElement)xmlnodDigitalAsset).GetAttribute("ReasonForAssetRevival");
                    }
                    else
                    {
                        // For example, an asset whose ID element has no attribute receives the
                        // text of REASONFORASSETREVIVAL.
                        strReasonForAssetRevival = xmlnodReasonForAssetRevival.InnerText;
                    }

                    // Create Operation for each DA to create instance                        
                    addOperationInQueueForAssembly(ref QMQueueObj, AssemblyXML, strNewDigitalAssetId);

                    // Delete DIGITALASSET_EXPIREDBY
                    XPathNavigator xpNav_DigitalAsset_ExpiredBy = xpNav_DigitalAsset.SelectSingleNode("DIGITALASSET_EXPIREDBY/USER/USERID");
                    // An asset with no expired-by user queues only the assembly operation, not
                    // this removal.
                    if (xpNav_DigitalAsset_ExpiredBy != null)
                    {
                        OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                        OperObj.AddParameter("CONTAINERID", strNewDigitalAssetId);
                        OperObj.AddParameter("CONTAINSID", xpNav_DigitalAsset_ExpiredBy.Value);
                        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_EXPIREDBY");
                        QMQueueObj.AddOperation(OperObj);
                    }

                    // Process auditing details. If Auditing is enabled
                    if (IsAuditable)
                    {
                        // The template is copied for each asset, so filling in the placeholders
                        // never changes the shared template.
                        string strAudit = sbAuditXml.ToString();
                        strAudit = strAudit.Replace("$ASSETNAME$", strDigitalAssetName);
                        // The reason is cleaned with TrimAndReplaceSpecialChars before insertion.
                        // The asset name was already cleaned when it was read.
                        strAudit = strAudit.Replace("$REASONFORASSETREVIVAL$", Welbeza.ALCommon.TrimAndReplaceSpecialChars(strReasonForAssetRevival));
                        AuditInputXml.Append(strAudit.ToString());
                    }

                    //Add new digitalasset to collection of assets, so that security policy wouldn't be set on those assets later.
                    AssetIDCollectionToBeProcessed.Add(strNewDigitalAssetId);
                }
            }
        }
    }
}
