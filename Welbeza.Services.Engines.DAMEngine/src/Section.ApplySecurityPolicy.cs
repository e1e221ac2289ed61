/*
 * Applies one security policy to a section and, depending on the level, to its subsections or to a
 * single asset section, by queuing relationship and authorization operations. SetAccessRights
 * first finds the user ID of the Admin login and treats the caller as administrator when the two
 * match. It then runs a hierarchical section search whose filter and result XPath depend on the
 * level, and gathers the found sections with their current policy IDs in DefSectionDict. For a
 * non-administrator, sections with no owner in the result are skipped and every other section must
 * have a policy granting complete access. The requested policy's group, owner, complete-access and
 * everyone rights become access-control entries. Each section needing a change gets its old policy
 * link removed, its rights revoked and re-created, and a new link queued, in batches of
 * NodeCountForOperation that are executed only when IsExecuteOperation is true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using System.IO;
using System.Collections.Specialized;
using System.Xml.XPath;



namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class Section:ALBaseEngine
	{
        /// <summary>
        /// Returns the XML of a local ALEngineError. At each handled failure one error is appended
        /// and the method returns at once, keeping whatever was already added to OperationQueueObj.
        /// OwnerID is the fallback owner for sections whose owner cannot be read from the search
        /// result. For SECTIONSUB by a non-administrator it is replaced by the root section's
        /// owner. OperationQueueObj is passed by ref because each executed batch replaces it with a
        /// new OperationQueue(true), which the caller then holds.
        /// </summary>
        internal string SetAccessRights(UInt64 SectionID, string OwnerID, UInt64 SecurityPolicyID,
                            DAM_SecurityPolicyLevel Level, ref OperationQueue OperationQueueObj, bool IsExecuteOperation)
        {
            string CompiledStatus = null;
            string RelationshipXML = null;
            string SecurityPolicyXML = null;
            string SecurityPolicyID_Str = null;
            XmlNode BaseSecurityPolicyNode = null;
            XmlNode BasePolicyDetailsNode = null;
            StringBuilder DataXML = null;
            StringBuilder RevokeDataXML = null;
            StringBuilder CompleteAccessXML = null;
            StringBuilder GroupAccessXML = null;
            StringBuilder HelperObj = null;
            XmlNode GroupIDNode = null;
            XmlNodeList GroupIDNodeList = null;
            XmlNode AccessRightValueNode = null;
            // Holds the Admin user ID parsed for comparison with UserID; TryParse leaves it at 0
            // when the text is not a number.
            UInt64 tempOwnerID = 0;
            // Receives a fresh value from UniqueID.Read for each ASSOCIATEINSTANCE operation, so
            // every new section-to-policy link gets its own ASSEMBLYID.
            UInt64 DefAssemblyID = 0;

            XmlDocument RelationshipTypeDocument = null;
            XmlDocument BaseSecurityPolicyDocument = null;
            XmlNode RelationshipTypeNode = null;
            XmlNode AssemblyNode = null;
            XmlNode AssemblyIDNode = null;
            XmlNode ContainerTypeIDNode = null;
            XmlNode ContainsTypeIDNode = null;
            XmlNode RelationshipTypeIDNode = null;
            XmlNode RelationshipTypeNameNode = null;
            XmlNode TypeNode = null;
            XmlNode ContainsIDNode = null;
            XmlNode ContainerIDNode = null;
            // These three hold privilege names read from the OMAccessRightValue attributes of the
            // requested policy's DW_COMPLETE_ACCESS, OWNER_PERMISSION and EVERYONE_PERMISSION
            // nodes.
            string SharedResourceRights = null;
            string SharedResourceOwnerRights = null;
            string SharedResourceEveryOneRights = null;
            ALEngineError ALEngineErrorObj = null;
            XmlNode NodeObj;
            string sectionOwnerID;

            //XPath related
            XPathDocument AdminXPathDoc = null;
            XPathDocument sectionXmlDocument = null;
            XPathNavigator sectionXmlNavigator=null; 
            XPathNavigator sectionNode = null;
            XPathNavigator sectionNode2 = null;
            StringBuilder XPathSection = null;
            StringCollection TempListObj = null;
            StringCollection AccessListObj = null;
            StringCollection TempListObj2 = null;
            StringCollection AccessListObj2 = null;
            // Output of the string-based IsAccessAllowed overload; only that call's return value
            // decides the outcome here.
            bool accessValue = false;
            // Stays true unless an ASSET-level search finds no section. When false, sections still
            // get revoke entries but no REMOVEASSOCIATIONS operation, since no current policy link
            // was read.
            bool tagEveryone = true;
            StringBuilder SXml = null;
            StringBuilder sectionXml = null;
            XPathDocument OpXmlDocument = null;
            XPathNavigator OpXmlNavigator = null;
            XPathNodeIterator OpXmlNodeIterator = null;
            string sectionID;
            string sp_ID;
            XPathDocument SearchXmlDocument = null;
            XPathNavigator SearchXmlNavigator = null;
            string strSearchXml=null;
            StringBuilder strSearch = null;
            StringBuilder strSectionSelectList = null;
            StringBuilder EveryOneAccessXML = null;
            StringBuilder SearchXp = null;
            // Maps section ID to that section's current policy ID and defines which sections the
            // final loop may rewrite. StringDictionary.Add throws on a duplicate key, which is why
            // most adds are guarded by ContainsKey. Its keys enumerate in no guaranteed order.
            StringDictionary DefSectionDict = null;
            string AdminUserSearchXML = null;
            // Comma-separated policy IDs to fetch in one call. separator starts empty so the first
            // ID has no leading comma. Example: section policies 5, 7, 5 and requested policy 9
            // give "5,7,9".
            StringBuilder securityPolicyIDList = null;
            string separator = string.Empty;
            string SecurityPolicyListXml=null;
            // count grows by NodeCountForOperation for each batch executed inside the loop.
            // recordCount is the 1-based position of the current DefSectionDict key, so a batch
            // closes after every NodeCountForOperation keys, skipped keys included.
            int count = 0;
            int recordCount = 1;
            // True only when the caller's UserID equals the Admin login's user ID; it turns off
            // the owner requirement, the complete-access checks and the fetch of existing section
            // policies.
            bool isAdmin=false;
            List<string> lstsecurityPolicyID = null;
            UInt64 xmlAdmin=0;

            try
            {
                // OMIObj runs the hierarchical section search and executes the queued operation
                // XML, both under the current user, language and tenant.
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ALEngineErrorObj = new ALEngineError();
                // Filled with SECTIONNAME and SECTIONPATH just before each access-denied or
                // owner-not-found error is appended.
                strdict_AdditionalInfo = new StringDictionary();
                TempListObj = new StringCollection();
                AccessListObj = new StringCollection();
                TempListObj2 = new StringCollection();
                AccessListObj2 = new StringCollection();
                DefSectionDict = new StringDictionary();
                strSearch = new StringBuilder(1000);
                // NodeCountForOperation is both the initial capacity of these builders and the
                // batch size used in the final loop.
                DataXML = new StringBuilder(NodeCountForOperation);
                GroupAccessXML = new StringBuilder(NodeCountForOperation);
                strSectionSelectList = new StringBuilder(NodeCountForOperation);
                EveryOneAccessXML = new StringBuilder(NodeCountForOperation);
                securityPolicyIDList = new StringBuilder(NodeCountForOperation);
                lstsecurityPolicyID = new List<string>();
                sectionXml = new StringBuilder(NodeCountForOperation);
                SearchXp = new StringBuilder(NodeCountForOperation);

                // Reads the USERID of the user whose LOGINNAME equals Admin. That ID decides
                // isAdmin and becomes the accessor of the complete-access entry on every section.
                obj_DAMSearch = new DAMSearch(UserID, Language, TenantName);
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "USERID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("USER", "ENTITY");
                SearchObj.AddFilter("LOGINNAME", "EQUALTO", "Admin", false, "USER");
                SearchObj.AddFields("USERID", "USER");
                AdminUserSearchXML = null;
                // A non-null ErrorXML means the search failed. It is passed to AppendError, and
                // the method stops before anything is queued.
                ErrorXML = SearchObj.DoSearch(ref AdminUserSearchXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED",
                         this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                    return CompiledStatus;
                }


                AdminXPathDoc = new XPathDocument(new StringReader(AdminUserSearchXML));
                XPathNavigator AdminXPathNav = AdminXPathDoc.CreateNavigator();
                // Only the first USER element under USERCOLLECTION is read.
                AdminXPathNav = AdminXPathNav.SelectSingleNode("USERCOLLECTION/USER");

                if (AdminXPathNav != null)
                {
                    sp_ID = AdminXPathNav.SelectSingleNode("USERID").Value;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERADMINNOTFOUND",
                         this.GetType().ToString(), "SetAccessRights", null, null);
                    CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                    return CompiledStatus;
                }
                tempOwnerID = 0;
                // sp_ID keeps the Admin ID as text for the complete-access entry built later; a
                // non-numeric value leaves tempOwnerID at 0.
                UInt64.TryParse(sp_ID, out tempOwnerID);

                // Administrators skip the owner and complete-access checks below.
                if (tempOwnerID == UserID)
                {
                    isAdmin = true;
                }
                

                // For SECTIONSUB the root section is read first, because the later search filters
                // on its PATH. The root's own policy is recorded in DefSectionDict here.
                if (Level == DAM_SecurityPolicyLevel.SECTIONSUB)
                {
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.MaxResultSize = 1;
                    SearchObj.Init("SECTION", "ENTITY");
                    SearchObj.AddFilter("SECTIONID", "EQUALTO", SectionID.ToString(), false, "SECTION");
                    SearchObj.AddFields("SECTIONID", "SECTION");
                    SearchObj.AddFields("NAME", "SECTION");
                    SearchObj.AddFields("PATH", "SECTION");
                    SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                    SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                    SecurityPolicyListXml = null;
                    ErrorXML = SearchObj.DoSearch(ref SecurityPolicyListXml);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED",
                             this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                        CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                        return CompiledStatus;
                    }

                    XPathDocument SecurityPolicyListDocument = new XPathDocument(new StringReader(SecurityPolicyListXml));
                    XPathNavigator SecurityPolicyListNavigator = SecurityPolicyListDocument.CreateNavigator();

                    XPathNavigator sectionNode1 = SecurityPolicyListNavigator.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                    if (sectionNode1 != null)
                    {

                        HelperObj = new StringBuilder();
                        // Path plus a trailing backslash, so a PATH of A\B gives A\B\ and the
                        // STARTSWITH filter below targets sections beneath it. That is why the
                        // root itself is registered by this lookup.
                        HelperObj.AppendFormat("{0}\\", sectionNode1.SelectSingleNode("PATH").Value);
                        if (!isAdmin)
                        {
                            sectionNode2 = sectionNode1.SelectSingleNode("SECTION_OWNER/USER/USERID");
                            if (sectionNode2 != null)
                            {
                                // Overwrites the OwnerID parameter with the root's owner, making
                                // it the fallback owner for every section in the final loop.
                                OwnerID = sectionNode2.Value;
                                XPathNavigator sectionNode3 = sectionNode1.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                                if (sectionNode3 != null)
                                {
                                    SecurityPolicyID_Str = sectionNode3.SelectSingleNode("SECURITYPOLICYID").Value;
                                    // Checks the root owner against the root policy's
                                    // POLICYDETAILS for DW_COMPLETE_ACCESS. A denial ends the
                                    // whole call before any operation is queued.
                                    if (!IsAccessAllowed(OwnerID, sectionNode3.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_COMPLETE_ACCESS", ref accessValue))
                                    {

                                        CommonFunctionsObj.FormExtraInformationNode(sectionNode1.SelectSingleNode("SECTIONID").Value, sectionNode1.SelectSingleNode("NAME").Value, sectionNode1.SelectSingleNode("PATH").Value);
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SECTIONNAME", sectionNode1.SelectSingleNode("NAME").Value);
                                        strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode1.SelectSingleNode("PATH").Value);
                                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COMPLETEACCESSDENIED",
                                             this.GetType().ToString(), "SetAccessRights", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                        CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                                        return CompiledStatus;
                                    }
                                    // Recorded only after the check passes; a root with an owner
                                    // but no policy is not added here.
                                    DefSectionDict.Add(SectionID.ToString(), SecurityPolicyID_Str);
                                }
                            }
                            else
                            {
                                // The owner-not-found error carries ID, path and a fixed message
                                // as extra information, whereas the access-denied error carries
                                // ID, name and path.
                                CommonFunctionsObj.FormExtraInformationNode(sectionNode1.SelectSingleNode("SECTIONID").Value, sectionNode1.SelectSingleNode("PATH").Value, "Section owner not found");
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SECTIONNAME", sectionNode1.SelectSingleNode("NAME").Value);
                                strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode1.SelectSingleNode("PATH").Value);
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND",
                                     this.GetType().ToString(), "SetAccessRights", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                                return CompiledStatus;
                            }
                        }
                        else
                        {
                            // Administrators skip all checks. The root is recorded even without a
                            // policy, with a null value, because SecurityPolicyID_Str is still
                            // null on this path.
                            XPathNavigator sectionNode3 = sectionNode1.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                            if (sectionNode3 != null)
                            {
                                SecurityPolicyID_Str = sectionNode3.SelectSingleNode("SECURITYPOLICYID").Value;
                            }
                            DefSectionDict.Add(SectionID.ToString(), SecurityPolicyID_Str);
                        }
                    }
                }

                // Relationship fragment that adds each section's owner USERID and current
                // SECURITYPOLICYID to the results. It goes on the top-level entity and, for
                // SECTION, also inside the subsection relationship.
                sectionXml.Append("<RELATIONSHIP NAME='SECTION_OWNER'>\r\n                                                    <SELECTLIST>\r\n                                                        <EXPRESSION>\r\n\t                                                        <FIELDNAME>USERID</FIELDNAME>\r\n\t                                                        <ALIAS>USERID</ALIAS>\r\n                                                        </EXPRESSION>\t\t\t\t                                                \r\n                                                    </SELECTLIST>\r\n                                                </RELATIONSHIP>\r\n                                                <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>\r\n                                                    <SELECTLIST>\r\n                                                        <EXPRESSION>\r\n\t                                                        <FIELDNAME>SECURITYPOLICYID</FIELDNAME>\r\n\t                                                        <ALIAS>SECURITYPOLICYID</ALIAS>\r\n                                                        </EXPRESSION>\r\n                                                    </SELECTLIST>\r\n                                                  </RELATIONSHIP>");

                // Select list of SECTIONID, NAME and PATH, used for the top-level sections and for
                // the SECTION_SUBSECTION relationship.
                strSectionSelectList.Append("<SELECTLIST>\r\n                                                <EXPRESSION>\r\n\t                                                <FIELDNAME>SECTIONID</FIELDNAME>\r\n\t                                                <ALIAS>SECTIONID</ALIAS>\r\n                                                </EXPRESSION>\r\n                                                <EXPRESSION>\r\n\t                                                <FIELDNAME>NAME</FIELDNAME>\r\n\t                                                <ALIAS>NAME</ALIAS>\r\n                                                </EXPRESSION>\r\n                                                <EXPRESSION>\r\n\t                                                <FIELDNAME>PATH</FIELDNAME>\r\n\t                                                <ALIAS>PATH</ALIAS>\r\n                                                </EXPRESSION>\t\t\t                                                \r\n                                            </SELECTLIST>");

                //XPath to fetch sections and subsections
                strSearch.Append("<SEARCH>\r\n\t                                                <SESSIONINFO TenantName='" + TenantName
                   + "' Language='" + Language + "' UserID='"
                   + UserID + "' SessionID='"
                   + SessionID + "'/>\r\n\t                                                " +
                                                "<TARGETOBJECT>SECTION</TARGETOBJECT>\r\n\t                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n\t                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t                                                <TARGETENTITY>");

                // The search is sent with AUTHORIZATIONREQUIRED set to FALSE, and the
                // complete-access checks are done in code below. Filter 1 always excludes sections
                // marked as deleted. The level-specific filter appended next has FILTERID 2.
                strSearch.Append("<FILTERLIST>\r\n                                                        <FILTER>\r\n                                                            <FILTERID>1</FILTERID>\r\n                                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>\r\n                                                            <OPERATOR>EQUALTO</OPERATOR>\r\n                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>\r\n                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                                                        </FILTER>");               
                // Level decides both the filter and the XPath that picks section nodes from the
                // result. ASSET and SECTION match one section ID; SECTIONSUB matches by path
                // prefix.
                switch (Level)
                {
                    // ASSET reads only the one section; if it is not found, tagEveryone is cleared
                    // further down.
                    case DAM_SecurityPolicyLevel.ASSET:
                        strSearch.AppendFormat(@"<FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <EXPRESSION>SECTIONID</EXPRESSION>
	                                                        <OPERATOR>EQUALTO</OPERATOR>
	                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>", SectionID.ToString());
                        strSearch.Append("</FILTERLIST>");
                        SearchXp.Append(@"SECTIONCOLLECTION/SECTION");
                        break;
                    // SECTION also requests SECTION_SUBSECTION with the same fields and
                    // relationships. //SECTION then selects SECTION elements at any depth,
                    // including those returned inside that relationship.
                    case DAM_SecurityPolicyLevel.SECTION:
                        strSearch.AppendFormat(@"<FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <EXPRESSION>SECTIONID</EXPRESSION>
	                                                        <OPERATOR>EQUALTO</OPERATOR>
	                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>", SectionID.ToString());
                        strSearch.Append("</FILTERLIST>");
                        strSearch.AppendFormat(@"<RELATIONSHIP NAME='SECTION_SUBSECTION'>
                                                            {0}{1}                                                             
                                                        </RELATIONSHIP>",strSectionSelectList.ToString(),sectionXml.ToString());
                        SearchXp.Append(@"//SECTION");
                        break;
                    // The path prefix built from the root lookup passes through
                    // TrimAndReplaceSpecialChars before it becomes the filter value.
                    case DAM_SecurityPolicyLevel.SECTIONSUB:
                        strSearch.AppendFormat(@"<FILTER>
	                                                        <FILTERID>2</FILTERID>
	                                                        <EXPRESSION>PATH</EXPRESSION>
	                                                        <OPERATOR>STARTSWITH</OPERATOR>
	                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
	                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(HelperObj.ToString()));
                        strSearch.Append("</FILTERLIST>");
                        SearchXp.Append(@"SECTIONCOLLECTION/SECTION");
                        break;
                }
                // The owner and policy relationships and the top-level select list follow the
                // filter list, then the target entity and search are closed.
                strSearch.Append(sectionXml.ToString());
                strSearch.Append(strSectionSelectList.ToString());
                strSearch.Append(@"</TARGETENTITY>
                                           </SEARCH>");

                // The result XML is parsed once. Its navigator is used again in the final loop to
                // find each section's owner.
                ErrorXML = OMIObj.GetHierarchialData(strSearch.ToString(), ref strSearchXml);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED",
                         this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                    return CompiledStatus;
                }

                SearchXmlDocument = new XPathDocument(new StringReader(strSearchXml));
                SearchXmlNavigator = SearchXmlDocument.CreateNavigator();
                XPathNodeIterator SearchxpIn;
                // SearchxpIn is walked once by the loop below, and its Count is read after that.
                SearchxpIn = SearchXmlNavigator.Select(SearchXp.ToString());

                //Used to fetch all security policy ID
                if (!isAdmin)
                {
                    XPathNodeIterator iterxpIn;
                    iterxpIn = SearchXmlNavigator.Select(SearchXp.ToString() + "/SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                    foreach (XPathNavigator navigObj in iterxpIn)
                    {
                        if (!lstsecurityPolicyID.Contains(navigObj.Value))
                        {
                            securityPolicyIDList.AppendFormat("{0}{1}", separator, navigObj.Value);
                            separator = ",";
                            lstsecurityPolicyID.Add(navigObj.Value);
                        }
                    }
                }

                // The requested policy is always appended last, so its details are fetched even
                // when no section uses it yet. For an administrator the list is just that one ID.
                securityPolicyIDList.AppendFormat("{0}{1}", separator, SecurityPolicyID);
                SecurityPolicyListXml = null;
                // One call fetches the details of every listed policy. XPathNav1 over the result
                // serves both the access checks and the lookup of the requested policy.
                ErrorXML = obj_DAMSearch.GetSecurityPolicyDetails(securityPolicyIDList.ToString(), ref SecurityPolicyListXml);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYREADFAILED",
                         this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                    return CompiledStatus;
                }

                XPathDocument XPathDoc1 = new XPathDocument(new StringReader(SecurityPolicyListXml));
                XPathNavigator XPathNav1 = XPathDoc1.CreateNavigator();

                // Builds DefSectionDict from the search result. For non-administrators, each
                // section with an owner must have a policy that passes the complete-access check.
                foreach (XPathNavigator sectionNode3 in SearchxpIn)
                {
                    sectionID = sectionNode3.SelectSingleNode("SECTIONID").Value;
                    sectionNode = sectionNode3.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    if (!isAdmin)
                    {
                        sectionNode2 = sectionNode3.SelectSingleNode("SECTION_OWNER/USER/USERID");
                        if (sectionNode2 == null)
                        {
                            // Sections whose owner is missing from the result are not added here,
                            // so the final loop leaves their rights alone.
                            continue;
                        }
                        if (sectionNode != null)
                        {
                            SecurityPolicyID_Str = sectionNode.SelectSingleNode("SECURITYPOLICYID").Value;
                            // This overload looks up the section's policy in XPathNav1 by ID. The
                            // same four StringCollections are passed on every iteration, so
                            // anything they hold carries from one section to the next.
                            if (!IsAccessAllowed(XPathNav1, sectionID, sectionNode2.Value
                                , "DW_COMPLETE_ACCESS", SecurityPolicyID_Str, TempListObj, AccessListObj,
                                TempListObj2, AccessListObj2
                                ))
                            {
                                CommonFunctionsObj.FormExtraInformationNode(sectionNode3.SelectSingleNode("SECTIONID").Value, sectionNode3.SelectSingleNode("NAME").Value, sectionNode3.SelectSingleNode("PATH").Value);
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SECTIONNAME", sectionNode3.SelectSingleNode("NAME").Value);
                                strdict_AdditionalInfo.Add("SECTIONPATH", sectionNode3.SelectSingleNode("PATH").Value);
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_COMPLETEACCESSDENIED",
                                     this.GetType().ToString(), "SetAccessRights", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                                return CompiledStatus;
                            }
                            // Skips sections already recorded, such as the SECTIONSUB root added
                            // earlier.
                            if (DefSectionDict.ContainsKey(sectionID))
                            {
                                continue;
                            }
                            DefSectionDict.Add(sectionID, SecurityPolicyID_Str);

                        }
                        else
                        {
                            // A non-administrator cannot change a section that has an owner but no
                            // policy. This error goes to this.ALEngineErrorObj, the instance's
                            // collector, and that collector's XML is returned.
                            this.ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND",
                              this.GetType().ToString(), "SetAccessRights", null, null);
                            CompiledStatus = this.ALEngineErrorObj.ErrorCollectionXML;
                            return CompiledStatus;
                        }
                    }
                    else
                    {
                        // Administrators record every section that has a policy, with no owner
                        // requirement and no access check; sections without a policy are not
                        // added.
                        if (sectionNode != null)
                        {
                            SecurityPolicyID_Str = sectionNode.SelectSingleNode("SECURITYPOLICYID").Value;
                            if (!DefSectionDict.ContainsKey(sectionID))
                            {
                                DefSectionDict.Add(sectionID, SecurityPolicyID_Str);
                            }
                        }

                    }
                }


                // Count reports the total number of matches even after the loop has walked the
                // iterator. When an ASSET search finds nothing, the section is still added with an
                // empty policy ID and tagEveryone is cleared. Its rights are then revoked and
                // re-created without removing a policy link.
                if (SearchxpIn.Count == 0 && Level == DAM_SecurityPolicyLevel.ASSET)
                {
                    tagEveryone = false;
                    if (!DefSectionDict.ContainsKey(SectionID.ToString()))
                    {
                        DefSectionDict.Add(SectionID.ToString(), string.Empty);
                    }
                }

                //Fetching Security Policy 
                sectionNode = XPathNav1.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/SECURITYPOLICYID[text()='" + SecurityPolicyID + "']");
                // The requested policy is found in the fetched details by its SECURITYPOLICYID
                // text. Without it there is nothing to apply, and the call ends with
                // SECURITYPOLICYREADFAILED.
                if (sectionNode == null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYREADFAILED",
                         this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                    return CompiledStatus;
                }

                // Moves from the ID element up to its SECURITYPOLICY element and copies that
                // element into an XmlDocument for XmlNode-based reading.
                sectionNode.MoveToParent();
                SecurityPolicyXML = sectionNode.OuterXml;
                BaseSecurityPolicyDocument = new XmlDocument();
                BaseSecurityPolicyDocument.LoadXml(SecurityPolicyXML);
                BaseSecurityPolicyNode = BaseSecurityPolicyDocument.SelectSingleNode("SECURITYPOLICY");
                if (BaseSecurityPolicyNode != null)
                {
                    BasePolicyDetailsNode = BaseSecurityPolicyNode.SelectSingleNode("POLICYDETAILS");
                    // Each GROUPID at any depth under POLICYDETAILS/SECURITYPOLICY yields one
                    // group entry, whose privilege comes from the OMAccessRightValue attribute of
                    // the GROUPID's parent.
                    GroupIDNodeList = BasePolicyDetailsNode.SelectNodes("SECURITYPOLICY/descendant::GROUPID");

                    XmlNode CompleteAccessNode = BasePolicyDetailsNode.SelectSingleNode("SECURITYPOLICY/DW_COMPLETE_ACCESS");
                    // DW_COMPLETE_ACCESS and OWNER_PERMISSION are read without null checks, so the
                    // policy must contain both; EVERYONE_PERMISSION is optional.
                    SharedResourceRights = CompleteAccessNode.Attributes.GetNamedItem("OMAccessRightValue").Value;

                    XmlNode OwnerPermissionNode = BasePolicyDetailsNode.SelectSingleNode("SECURITYPOLICY/OWNER_PERMISSION");
                    SharedResourceOwnerRights = OwnerPermissionNode.Attributes.GetNamedItem("OMAccessRightValue").Value;

                    XmlNode EverOnePermissionNode = BasePolicyDetailsNode.SelectSingleNode("SECURITYPOLICY/EVERYONE_PERMISSION");
                    if (EverOnePermissionNode != null)
                    {
                        SharedResourceEveryOneRights = EverOnePermissionNode.Attributes.GetNamedItem("OMAccessRightValue").Value;

                    }
                    else
                    {
                        // A policy without EVERYONE_PERMISSION gives everyone the NOACCESS
                        // privilege.
                        SharedResourceEveryOneRights = "NOACCESS";
                    }

                    // These fragments are built once from the requested policy and copied into the
                    // access list of every rewritten section.
                    CompleteAccessXML = new StringBuilder(NodeCountForOperation);
                    GroupAccessXML = new StringBuilder(NodeCountForOperation);
                    EveryOneAccessXML = new StringBuilder(NodeCountForOperation);

                    if (GroupIDNodeList.Count > 0)
                    {
                        // Example: a GROUPID of 12 whose parent's OMAccessRightValue is P yields
                        // one entry with PRIVILEGENAME P, ACCESSORTYPE GROUP and ACCESSORID 12.
                        foreach (XmlNode GroupIDNode2 in GroupIDNodeList)
                        {
                            GroupIDNode = GroupIDNode2.ParentNode;
                            GroupAccessXML.Append("<ACCESSCONTROLENTRY>");
                            GroupAccessXML.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>",
                                     GroupIDNode.Attributes.GetNamedItem("OMAccessRightValue").Value);
                            GroupAccessXML.Append("<ACCESSORTYPE>GROUP</ACCESSORTYPE>");
                            GroupAccessXML.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", GroupIDNode2.InnerText);
                            GroupAccessXML.Append("</ACCESSCONTROLENTRY>");
                        }
                    }

                    CompleteAccessXML.Append("<ACCESSCONTROLENTRY>");
                    CompleteAccessXML.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", SharedResourceRights);
                    CompleteAccessXML.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                    // sp_ID here is still the Admin user ID read at the start; it is reassigned
                    // per section only in the final loop, after this entry is built.
                    CompleteAccessXML.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", sp_ID);
                    CompleteAccessXML.Append("</ACCESSCONTROLENTRY>");

                    EveryOneAccessXML.Append("<ACCESSCONTROLENTRY>");
                    EveryOneAccessXML.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", SharedResourceEveryOneRights);
                    EveryOneAccessXML.Append("<ACCESSORTYPE>EVERYONE</ACCESSORTYPE>");
                    // EveryOneID supplies the accessor ID of the EVERYONE entry.
                    EveryOneAccessXML.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", EveryOneID);
                    EveryOneAccessXML.Append("</ACCESSCONTROLENTRY>");
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND",
                        this.GetType().ToString(), "SetAccessRights", null, null);
                    CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                    return CompiledStatus;
                }

                // The SECTION_SECURITYPOLICY relationship definition supplies the type IDs and
                // name for an ASSEMBLY element that describes one section-to-policy link.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("SECTION_SECURITYPOLICY", out RelationshipXML);
                if (ErrorXML == null)
                {
                    RelationshipTypeDocument = new XmlDocument();
                    RelationshipTypeDocument.LoadXml(RelationshipXML);

                    RelationshipTypeNode = RelationshipTypeDocument.SelectSingleNode("RELATIONSHIPTYPE");
                    if (RelationshipTypeNode != null)
                    {
                        // AssemblyNode is created by the document but never appended to it. It
                        // acts as a template whose ASSEMBLYID and CONTAINERID are overwritten for
                        // each section before its OuterXml is queued.
                        AssemblyNode = RelationshipTypeDocument.CreateElement("ASSEMBLY");

                        AssemblyIDNode = RelationshipTypeDocument.CreateElement("ASSEMBLYID");
                        AssemblyNode.AppendChild(AssemblyIDNode);

                        ContainerTypeIDNode = RelationshipTypeDocument.CreateElement("CONTAINERTYPEID");
                        ContainerTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        AssemblyNode.AppendChild(ContainerTypeIDNode);

                        ContainsTypeIDNode = RelationshipTypeDocument.CreateElement("CONTAINSTYPEID");
                        ContainsTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        AssemblyNode.AppendChild(ContainsTypeIDNode);

                        RelationshipTypeIDNode = RelationshipTypeDocument.CreateElement("RELATIONSHIPTYPEID");
                        RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        AssemblyNode.AppendChild(RelationshipTypeIDNode);

                        RelationshipTypeNameNode = RelationshipTypeDocument.CreateElement("RELATIONSHIPTYPE");
                        RelationshipTypeNameNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        AssemblyNode.AppendChild(RelationshipTypeNameNode);

                        TypeNode = RelationshipTypeDocument.CreateElement("TYPE");
                        TypeNode.InnerText = "ENTITY";
                        AssemblyNode.AppendChild(TypeNode);

                        // CONTAINSID is the requested policy and stays fixed. CONTAINERID starts
                        // as SectionID and is replaced for each section later.
                        ContainsIDNode = RelationshipTypeDocument.CreateElement("CONTAINSID");
                        ContainsIDNode.InnerText = SecurityPolicyID.ToString();
                        AssemblyNode.AppendChild(ContainsIDNode);

                        ContainerIDNode = RelationshipTypeDocument.CreateElement("CONTAINERID");
                        ContainerIDNode.InnerText = SectionID.ToString();
                        AssemblyNode.AppendChild(ContainerIDNode);
                    }


                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYRELATIONSHIPNOTFOUND",
                        this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                    CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                    return CompiledStatus;
                }


                // Revoke and create buffers start empty for the batching loop. XPathSection keeps
                // the result XPath because SearchXp is reused to locate each section.
                RevokeDataXML = new StringBuilder();
                DataXML = new StringBuilder();
                XPathSection = new StringBuilder();
                RevokeDataXML.Remove(0, RevokeDataXML.Length);
                DataXML.Remove(0, DataXML.Length);
                XPathSection.Append(SearchXp.ToString());

                // Turns DefSectionDict into queued operations, closing a batch after every
                // NodeCountForOperation keys.
                foreach (string sectionKey in DefSectionDict.Keys)
                {
                    sectionID = sectionKey;
                    SecurityPolicyID_Str = DefSectionDict[sectionKey];

                    // A section is rewritten when it is the requested section or its current
                    // policy differs from the requested one. Example: SectionID 10,
                    // SecurityPolicyID 9 and entries 10→9, 11→9, 12→5 rewrite 10 and 12 and skip
                    // 11.
                    if (sectionID == SectionID.ToString() || SecurityPolicyID_Str != SecurityPolicyID.ToString())
                    {
                        SearchXp.Remove(0, SearchXp.Length);
                        // Finds the section in the search result by its ID text, then moves up to
                        // the section to read its owner. When either is missing, the OwnerID
                        // parameter is used.
                        SearchXp.AppendFormat("{0}/SECTIONID[text()='{1}']", XPathSection.ToString(), sectionID);
                        sectionNode2 = SearchXmlNavigator.SelectSingleNode(SearchXp.ToString());
                        if (sectionNode2 != null)
                        {
                            sectionNode2.MoveToParent();
                            sectionNode2 = sectionNode2.SelectSingleNode("SECTION_OWNER/USER/USERID");
                            sp_ID = sectionNode2 != null ? sectionNode2.Value : OwnerID;
                        }
                        else
                        {
                            sp_ID = OwnerID;
                        }



                        // With tagEveryone, the current policy link is removed before the new one
                        // is associated below, so the queue holds the removal first. Both branches
                        // add the section to the revoke list.
                        if (tagEveryone)
                        {
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", sectionID);
                            OperObj.AddParameter("CONTAINSID", SecurityPolicyID_Str);
                            OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_SECURITYPOLICY");
                            OperationQueueObj.AddOperation(OperObj);
                            RevokeDataXML.AppendFormat("<OBJECT><ID>{0}</ID></OBJECT>", sectionID);
                        }
                        else
                        {
                            RevokeDataXML.AppendFormat("<OBJECT><ID>{0}</ID></OBJECT>", sectionID);
                        }

                        // Each section's access list holds, in order: the group entries, an owner
                        // entry with OWNER_PERMISSION rights for this section's owner, the
                        // complete-access entry for the Admin user, and the everyone entry.
                        DataXML.Append("<OBJECTINSTANCE>");
                        DataXML.AppendFormat("<OBJECTID>{0}</OBJECTID>", sectionID);
                        DataXML.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                        DataXML.Append("<OBJECTTYPENAME>SECTION</OBJECTTYPENAME>");
                        DataXML.Append("<ACCESSCONTROLLIST>");

                        DataXML.Append(GroupAccessXML.ToString());
                        DataXML.Append("<ACCESSCONTROLENTRY>");
                        DataXML.AppendFormat("<PRIVILEGENAME>{0}</PRIVILEGENAME>", SharedResourceOwnerRights);
                        DataXML.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                        DataXML.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", sp_ID);
                        DataXML.Append("</ACCESSCONTROLENTRY>");

                        DataXML.Append(CompleteAccessXML.ToString());
                        DataXML.Append(EveryOneAccessXML.ToString());

                        DataXML.Append("</ACCESSCONTROLLIST>");
                        DataXML.Append("</OBJECTINSTANCE>");


                        // AssemblyNode is shared, so its OuterXml is captured in the operation
                        // right away, before the next section overwrites ASSEMBLYID and
                        // CONTAINERID.
                        AssemblyIDNode = AssemblyNode.SelectSingleNode("ASSEMBLYID");
                        UniqueID.Read(ref DefAssemblyID);
                        AssemblyIDNode.InnerText = DefAssemblyID.ToString();
                        ContainerIDNode = AssemblyNode.SelectSingleNode("CONTAINERID");
                        ContainerIDNode.InnerText = sectionID;
                        OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                        OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
                        OperationQueueObj.AddOperation(OperObj);

                    }
                    // After every NodeCountForOperation keys, the buffered revoke and create XML
                    // is wrapped and queued after that batch's relationship operations. Example:
                    // with 100 and 250 keys, batches close at keys 100 and 200, and the last 50
                    // are handled after the loop.
                    if (recordCount % NodeCountForOperation == 0)
                    {
                        if (!string.IsNullOrEmpty(RevokeDataXML.ToString()))
                        {
                            RevokeDataXML.Insert(0, "<REVOKELIST>");
                            RevokeDataXML.Append("</REVOKELIST>");
                            OperObj = new Operation("AUTHORIZATION", "REVOKE");
                            OperObj.AddParameter("INPUTXML", RevokeDataXML.ToString());
                            OperationQueueObj.AddOperation(OperObj);
                        }

                        if (!string.IsNullOrEmpty(DataXML.ToString()))
                        {
                            DataXML.Insert(0, "<AUTHORIZATION>");
                            DataXML.Append("</AUTHORIZATION>");
                            OperObj = new Operation("AUTHORIZATION", "CREATE");
                            OperObj.AddParameter("INPUTXML", DataXML.ToString());
                            OperationQueueObj.AddOperation(OperObj);
                        }

                        // When executing, the whole queue is sent, including any operations the
                        // caller had queued before. count grows by NodeCountForOperation, and the
                        // caller's reference is replaced by a fresh queue.
                        if (IsExecuteOperation)
                        {
                            if ((!string.IsNullOrEmpty(RevokeDataXML.ToString())) || (!string.IsNullOrEmpty(DataXML.ToString())))
                            {
                                count = count + NodeCountForOperation;
                                RevokeDataXML.Remove(0, RevokeDataXML.Length);
                                DataXML.Remove(0, DataXML.Length);
                                OperationXML = OperationQueueObj.Xml;
                                ErrorXML = OMIObj.Execute(ref OperationXML);
                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SETTINGACCESSRIGHTSFAILED",
                                   this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                                    CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                                    return CompiledStatus;
                                }
                                OperationQueueObj = new OperationQueue(true);
                            }
                        }
                        else
                        {
                            RevokeDataXML.Remove(0, RevokeDataXML.Length);
                            DataXML.Remove(0, DataXML.Length);
                        }
                    }
                    // Incremented for every key, whether it was rewritten or skipped.
                    recordCount++;
                }


                // count is below the key count whenever keys remain after the last executed batch.
                // It always is when IsExecuteOperation is false, because count then stays 0.
                // Example: 250 keys with batches executed at 100 and 200 give count 200, so the
                // last 50 are flushed here.
                if (count < DefSectionDict.Count && DefSectionDict.Count > 0)
                {
                    if (!string.IsNullOrEmpty(RevokeDataXML.ToString()))
                    {
                        RevokeDataXML.Insert(0, "<REVOKELIST>");
                        RevokeDataXML.Append("</REVOKELIST>");
                        OperObj = new Operation("AUTHORIZATION", "REVOKE");
                        OperObj.AddParameter("INPUTXML", RevokeDataXML.ToString());
                        OperationQueueObj.AddOperation(OperObj);
                    }
                    if (!string.IsNullOrEmpty(DataXML.ToString()))
                    {
                        DataXML.Insert(0, "<AUTHORIZATION>");
                        DataXML.Append("</AUTHORIZATION>");
                        OperObj = new Operation("AUTHORIZATION", "CREATE");
                        OperObj.AddParameter("INPUTXML", DataXML.ToString());
                        OperationQueueObj.AddOperation(OperObj);
                    }

                    // Executed and reset as in the loop; without execution, the caller receives
                    // the queue with all operations still in it.
                    if (IsExecuteOperation)
                    {
                        OperationXML = OperationQueueObj.Xml;
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SETTINGACCESSRIGHTSFAILED",
                       this.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                            CompiledStatus = ALEngineErrorObj.ErrorCollectionXML;
                            return CompiledStatus;
                        }
                        OperationQueueObj = new OperationQueue(true);
                    }


                }
                // Reached only when no step failed, so nothing has been appended to the local
                // collector on this path.
                return ALEngineErrorObj.ErrorCollectionXML;


            }
            catch (Exception e)
            {
                throw e;

            }
            finally
            {
                // Runs on every exit, including early error returns and rethrown exceptions, and
                // only drops references to the parsed documents.
                SearchXmlDocument = null;
                BaseSecurityPolicyDocument = null;
                RelationshipTypeDocument = null;
                AdminXPathDoc = null;
            }
        }

	}

}
