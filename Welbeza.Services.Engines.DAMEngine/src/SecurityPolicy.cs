/*
 * Manages security policy entities: creating one, updating one while re-applying changed access
 * rights to every section linked to it, and deleting a list of them after moving their sections to
 * the policy named DefaultSP. Each method builds operations into an OperationQueue, serialises it
 * through its Xml property and runs it with OMInterface.Execute, treating any non-null return as
 * failure. Reads go through SearchHelper or WelbezaSearch queries that return XML collections,
 * which are then walked with XmlDocument or XPath. Errors are gathered in ALEngineErrorObj and
 * returned as its ErrorCollectionXML string; create and delete return null on success.
 */
#region System namespace
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Data.Common;
using System.Collections.Specialized;
using System.Linq;
using System.Security;
#endregion

#region Welbeza namespace
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines.UGMEngine;
#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// The UserID, Language and TenantName passed to the constructor go to the base class and are
    /// reused for every helper each method creates.
    /// </summary>
    public class SecurityPolicy : ALBaseEngine
    {
        /// <summary>
        /// Accessor ID written into both the revoke and the grant entries for the EVERYONE
        /// permission.
        /// </summary>
        private const UInt64 EveryOneID = 500;

        /// <summary>
        /// Working objects that each method reassigns before use rather than carrying state between
        /// calls; the queue, operation, interface and search helpers are recreated inside the
        /// methods.
        /// </summary>
        OperationQueue QMQueueObj;
        Operation OperObj;
        OMInterface OMIObj;
        /// <summary>
        /// Every method declares its own local ErrorXML, which hides this field inside them.
        /// </summary>
        string ErrorXML;
        string OperationXML;
        /// <summary>
        /// Created once in the constructor. CreateSecurityPolicy and UpdateSecurityPolicy append to
        /// this same instance, while DeleteSecurityPolicy replaces it with a new instance first.
        /// </summary>
        ALEngineError ALEngineErrorObj;
        SearchHelper SearchObj;        
        CommonFunctions CommonFunctionsObj;
        WelbezaSearch obj_WelbezaSearch;
        /// <summary>
        /// Section name and path attached to a section-owner-not-found error; cleared before each
        /// use in UpdateSecurityPolicy.
        /// </summary>
        StringDictionary strdict_AdditionalInfo;

        #region Constructor
        /// <summary>
        /// Builds the error collector and the CommonFunctions helper up front because several
        /// methods use them; everything else is created where needed.
        /// </summary>
        public SecurityPolicy(UInt64 UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
        }
        #endregion

        /// <summary>
        /// Queues one ENTITY CREATEDATA operation with the caller's XML as INPUTXML and executes
        /// it. On success the ref argument is replaced with the result extracted by
        /// processReturnXML and null is returned; on failure the argument keeps its passed value
        /// and the error collection XML is returned.
        /// </summary>
        public string CreateSecurityPolicy(ref string SecurityPolicyXML)
        {
            string ErrorXML = null;

            try
            {                
                QMQueueObj = new OperationQueue(false);                

                OperObj = new Operation("ENTITY", "CREATEDATA");
                OperObj.AddParameter("INPUTXML", SecurityPolicyXML);
                QMQueueObj.AddOperation(OperObj);

                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // OperationXML is passed by reference and read again afterwards by
                // processReturnXML, so the CREATEDATA result is expected to come back through it.
                ErrorXML = OMIObj.Execute(ref OperationXML);

                // Any non-null return from Execute is treated as failure and wrapped under the
                // creation-failed code.
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_SECURITYPOLICYCREATIONFAILED", this.GetType().ToString(), "CreateSecurityPolicy", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                SecurityPolicyXML = CommonFunctions.processReturnXML(OperationXML, "CREATEDATA");
            }
            catch (Exception ex)
            {
                // Exceptions are logged for the tenant as XML and also appended, with the
                // exception, to the collection that is returned.
                ErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, ErrorXML);
                ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_SECURITYPOLICYCREATIONFAILED", this.GetType().ToString(), "CreateSecurityPolicy", ex, null);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }

            return null;
        }

        /// <summary>
        /// Compares the stored policy with the new policy XML and, only if group, owner or everyone
        /// rights differ, revokes and re-grants those rights on every linked section in batches,
        /// then saves the policy itself with ENTITY UPDATE. Read failures and a failed final update
        /// return at once; batch failures and sections without an owner are appended and processing
        /// goes on. The return value is the accumulated error collection XML.
        /// </summary>
        public string UpdateSecurityPolicy(string SecurityPolicyXML)
        {
            #region Variable declaration
            string ErrorXML = null;

            XmlDocument XMLDocObj = null;
            StringBuilder OpStrBuilderObj = null;
            XmlNode XMLNodeObj = null;
            string SecurityPolicyID;

            StringBuilder RevokeOpStrBuilderObj = null;
            string AdminUserID = null;
            XmlDocument XMLDocAdminUserResponseObj = null;
            XmlNode XMLNodeAdminUserObj = null;

            // Number of sections already covered by flushed batches, raised by 100 per flush;
            // compared with the section count after the loop to decide whether a tail batch
            // remains.
            int OperationCount = 0;
            // Maps group ID to new OMAccessRightValue for each group that must be granted: groups
            // whose rights changed and groups new to the policy.
            HybridDictionary HybridDictionaryObj = null;
            // Group IDs to revoke on every section: groups removed from the policy and groups
            // whose rights changed.
            List<string> ListSecurityPolicyDetailsChanged = new List<string>();
            // Group IDs seen in both versions; keeps them out of the pass that finds newly added
            // groups.
            List<string> ListSecurityPolicyDetailsSame = new List<string>();
            StringBuilder OpStrBuilderPolicyObj = null;            
            string SecurityPolicyResponse = null;

            XPathDocument XpathDocObj, XpathDocViewObj;
            XPathNavigator XPathNavigatorObj, XPathNavigatorViewObj;
            XPathNodeIterator XPathNodeIterObj, XPathNodeIterObjAcc;
            
            string GroupID = null;
            string GroupAccessRights = null;
            XPathNavigator XPathNavSection = null;
            string newgroupaccessRights = "";

            XPathNavigator XPathNavOldSecPolOwner;
            XPathNavigator XPathNavNewSecPolOwner;
            XPathNavigator XPathNavOldEveryOne;
            XPathNavigator XPathNavNewEveryOne;
            
            string oldOwnerValue;            
            string newOwnerValue;            
            string oldEveryOneValue;            
            string newEveryOneValue="";            
            string SectionDWAdminValue;
            bool OwnerChanged=false;
            bool EveryOneChanged=false;

            bool bIsUserAdmin = false;
            UserGroup objUserGroup;

            #endregion

            try
            {
                HybridDictionaryObj = new HybridDictionary();

                QMQueueObj = new OperationQueue(true);
                XMLDocObj = new XmlDocument();

                strdict_AdditionalInfo = new StringDictionary();

                OMIObj = new OMInterface(UserID, Language, TenantName);
                // The input must have a SECURITYPOLICYID child under its root; the ID is escaped
                // because it is formatted into the XML search requests below.
                XMLDocObj.LoadXml(SecurityPolicyXML);
                XMLNodeObj = XMLDocObj.DocumentElement;
                SecurityPolicyID = SecurityElement.Escape(XMLNodeObj.SelectSingleNode("SECURITYPOLICYID").InnerText);

                #region Get Admin userid
                // Looks up the user with login name Admin, keeping only the lowest USERID match
                // (ascending sort, one result). Its absence aborts the update before anything is
                // changed.
                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "USERID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("USER", "ENTITY");
                SearchObj.AddFilter("LOGINNAME", "EQUALTO", "Admin", false, "USER");
                SearchObj.AddFields("USERID", "USER");
                
                string resultXML = null;
                ErrorXML = SearchObj.DoSearch(ref resultXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", this.GetType().ToString(), "UpdateSecurityPolicy", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                XMLDocAdminUserResponseObj = new XmlDocument();
                XMLDocAdminUserResponseObj.LoadXml(resultXML);
                
                // An empty result collection means no such user and ends the method with the
                // not-found error.
                XMLNodeAdminUserObj = XMLDocAdminUserResponseObj.SelectSingleNode("USERCOLLECTION/USER");                
                if (XMLNodeAdminUserObj != null)
                {
                    AdminUserID = XMLNodeAdminUserObj.SelectSingleNode("USERID").InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_USERADMINNOTFOUND", this.GetType().ToString(), "UpdateSecurityPolicy", null, null);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }
                #endregion

                #region Get Old Security Policy XML and Old Section XML                
                RevokeOpStrBuilderObj = new StringBuilder(1024);
                // Reads the stored POLICYDETAILS of this policy so the old rights can be compared
                // with the new XML; the request sets AUTHORIZATIONREQUIRED to FALSE and limits the
                // result to one row.
                RevokeOpStrBuilderObj.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>SECURITYPOLICY</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <SESSIONINFO Language=""{0}"" UserID=""{1}"" TenantName=""{2}""/>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                	<MAXRESULTSIZE>1</MAXRESULTSIZE>
	                                                	<TARGETENTITY>
	                                                		<PRIVILEGENAME>READ</PRIVILEGENAME>
	                                                		<FILTERLIST>
	                                                			<FILTER>
	                                                				<EXPRESSION>SECURITYPOLICYID</EXPRESSION>
	                                                				<OPERATOR>EQUALTO</OPERATOR>
	                                                				<EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
	                                                				<ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                			</FILTER>
	                                                		</FILTERLIST>
	                                                		<SELECTLIST>
	                                                			<EXPRESSION>
	                                                				<FIELDNAME>POLICYDETAILS</FIELDNAME>
	                                                				<ALIAS>POLICYDETAILS</ALIAS>
	                                                			</EXPRESSION>
	                                                		</SELECTLIST>
	                                                	</TARGETENTITY>
	                                                </SEARCH>", Language, UserID, TenantName, SecurityPolicyID);
                obj_WelbezaSearch = new WelbezaSearch(UserID, Language, TenantName);
                ErrorXML = obj_WelbezaSearch.GetHierarchialData(RevokeOpStrBuilderObj.ToString(), ref SecurityPolicyResponse);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_SECURITYREADFAILED", this.GetType().ToString(), "UpdateSecurityPolicy", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }
                // Old side: children of the stored policy details, each an access element carrying
                // OMAccessRightValue with GROUPID children. New side: the same shape under the
                // root of the input XML.
                XpathDocObj = new XPathDocument(new StringReader(SecurityPolicyResponse));
                XPathNavigatorObj = XpathDocObj.CreateNavigator();
                XPathNodeIterObj = XPathNavigatorObj.Select("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/*");
                XpathDocViewObj = new XPathDocument(new StringReader(SecurityPolicyXML));
                XPathNavigatorViewObj = XpathDocViewObj.CreateNavigator();
                OpStrBuilderPolicyObj = new StringBuilder();

                // Classifies each old group. Found under the same element name in the new XML:
                // unchanged. Absent from the new XML: revoke only. Found under another element:
                // the two OMAccessRightValue values are compared case-insensitively; equal means
                // unchanged, different means revoke and grant the new value. Example: group 12
                // under element A with READ moving to element B with WRITE puts 12 in both lists
                // and maps 12 to WRITE.
                foreach (XPathNavigator node in XPathNodeIterObj)
                {
                    XPathNodeIterObjAcc = node.Select("GROUPID");
                    foreach (XPathNavigator GroupNode in XPathNodeIterObjAcc)
                    {
                        GroupID = GroupNode.Value;
                        // The builder is cleared each time because it is reused to form every
                        // XPath query.
                        OpStrBuilderPolicyObj.Remove(0, OpStrBuilderPolicyObj.Length);
                        OpStrBuilderPolicyObj.AppendFormat(@"SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/{0}/GROUPID[text()='{1}']", node.Name, GroupID);
                        XPathNavigatorObj = XPathNavigatorViewObj.SelectSingleNode(OpStrBuilderPolicyObj.ToString());
                        if (XPathNavigatorObj != null)
                        {
                            if (ListSecurityPolicyDetailsSame.Contains(GroupID) == false)
                                ListSecurityPolicyDetailsSame.Add(GroupID);
                        }
                        else
                        {
                            OpStrBuilderPolicyObj.Remove(0, OpStrBuilderPolicyObj.Length);
                            // Second lookup ignores the element name, so a group that only moved
                            // between elements is still found.
                            OpStrBuilderPolicyObj.AppendFormat(@"SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/*/GROUPID[text()='{0}']", GroupID);
                            XPathNavigatorObj = XPathNavigatorViewObj.SelectSingleNode(OpStrBuilderPolicyObj.ToString());
                            if (XPathNavigatorObj == null)
                            {
                                if (ListSecurityPolicyDetailsChanged.Contains(GroupID) == false)
                                    ListSecurityPolicyDetailsChanged.Add(GroupID);
                            }
                            else
                            {
                                GroupAccessRights = node.GetAttribute("OMAccessRightValue", "");
                                // Moves from the matched GROUPID up to its access element, whose
                                // attribute carries the new rights.
                                XPathNavigatorObj.MoveToParent();
                                newgroupaccessRights = XPathNavigatorObj.GetAttribute("OMAccessRightValue", "");
                                if (string.Compare(GroupAccessRights, newgroupaccessRights, true) == 0)
                                {
                                    if (ListSecurityPolicyDetailsSame.Contains(GroupID) == false)
                                        ListSecurityPolicyDetailsSame.Add(GroupID);
                                }
                                else
                                {
                                    // Recorded in both lists: the old right is revoked and,
                                    // through the dictionary, the new one is granted.
                                    if (ListSecurityPolicyDetailsSame.Contains(GroupID) == false)
                                        ListSecurityPolicyDetailsSame.Add(GroupID);

                                    if (ListSecurityPolicyDetailsChanged.Contains(GroupID) == false)
                                        ListSecurityPolicyDetailsChanged.Add(GroupID);

                                    if (HybridDictionaryObj.Contains(GroupID) == false)
                                        HybridDictionaryObj.Add(GroupID, newgroupaccessRights);
                                }
                            }
                        }
                    }
                }

                // Pass over the new XML: any group not met in the old policy is new and queued for
                // a grant with its element's rights, with no revoke. A group repeated in the new
                // XML is added only once because of the dictionary check.
                XPathNodeIterObjAcc = XPathNavigatorViewObj.Select("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/*/GROUPID");
                foreach (XPathNavigator GroupNode in XPathNodeIterObjAcc)
                {
                    GroupID = GroupNode.Value;
                    if (ListSecurityPolicyDetailsSame.Contains(GroupID) == false && HybridDictionaryObj.Contains(GroupID) == false)
                    {
                        GroupNode.MoveToParent();
                        newgroupaccessRights = GroupNode.GetAttribute("OMAccessRightValue", "");
                        HybridDictionaryObj.Add(GroupID, newgroupaccessRights);
                    }
                }

                
                XPathNavOldSecPolOwner = XpathDocObj.CreateNavigator(); 
                XPathNavOldSecPolOwner = XPathNavOldSecPolOwner.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/OWNER_PERMISSION");
                XPathNavNewSecPolOwner = XpathDocViewObj.CreateNavigator();                
                XPathNavNewSecPolOwner = XPathNavNewSecPolOwner.SelectSingleNode("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/OWNER_PERMISSION");
                oldOwnerValue = XPathNavOldSecPolOwner.GetAttribute("OMAccessRightValue", "");
                newOwnerValue = XPathNavNewSecPolOwner.GetAttribute("OMAccessRightValue", "");
                // Owner rights are compared case-insensitively; a difference later revokes and
                // re-grants rights for the owner of each section.
                if (string.Compare(oldOwnerValue, newOwnerValue, true) != 0)
                {
                    OwnerChanged = true;
                }
                
                XPathNavOldEveryOne = XpathDocObj.CreateNavigator();
                XPathNavOldEveryOne = XPathNavOldEveryOne.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/EVERYONE_PERMISSION");
                XPathNavNewEveryOne = XpathDocViewObj.CreateNavigator();
                XPathNavNewEveryOne = XPathNavNewEveryOne.SelectSingleNode("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/EVERYONE_PERMISSION");

                // A missing EVERYONE_PERMISSION element on either side counts as NOACCESS, so
                // removing the element from a policy that granted READ is still seen as a change,
                // while missing on both sides is not.
                if (XPathNavOldEveryOne != null)
                {
                    oldEveryOneValue = XPathNavOldEveryOne.GetAttribute("OMAccessRightValue", "");
                }
                else
                {
                    oldEveryOneValue = "NOACCESS";
                }

                if (XPathNavNewEveryOne != null)
                {
                    newEveryOneValue = XPathNavNewEveryOne.GetAttribute("OMAccessRightValue", "");                    
                }
                else
                {
                    newEveryOneValue = "NOACCESS";
                }

                if (string.Compare(oldEveryOneValue, newEveryOneValue, true) != 0)
                {
                    EveryOneChanged = true;
                }

                // The DW_COMPLETE_ACCESS value from the new XML is kept for the extra admin entry
                // added when a section's owner is an admin.
                XPathNavSection = XPathNavigatorViewObj.CreateNavigator(); 
                XPathNavSection = XPathNavSection.SelectSingleNode("SECURITYPOLICY/POLICYDETAILS/SECURITYPOLICY/DW_COMPLETE_ACCESS");
                SectionDWAdminValue = XPathNavSection.GetAttribute("OMAccessRightValue", "");

                #endregion
               
                // With nothing to revoke or grant and no owner or everyone change, the section
                // pass is skipped and only the policy entity is updated.
                if (ListSecurityPolicyDetailsChanged.Count > 0 || HybridDictionaryObj.Count > 0 || EveryOneChanged == true || OwnerChanged == true)
                {
                    #region Get section id and owner id for all the section under security policy
                    SecurityPolicyResponse = null;
                    RevokeOpStrBuilderObj.Remove(0, RevokeOpStrBuilderObj.Length);

                    // Fetches the sections bound to this policy through SECTION_SECURITYPOLICY,
                    // excluding MARKEDASDELETED equal to 2, with name, path and the owner's USERID
                    // through SECTION_OWNER.
                    RevokeOpStrBuilderObj.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <SESSIONINFO Language=""{0}"" UserID=""{1}"" TenantName=""{2}""/>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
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
            					                         <FILTERLIST>
			                                                <FILTER>
            				                                    <EXPRESSION>SECURITYPOLICYID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                <RELATIONSHIPNAME>SECTION_SECURITYPOLICY</RELATIONSHIPNAME>
			                                                </FILTER>
                                                            <FILTER>
            				                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
				                                                <OPERATOR>NOTEQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>2</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                 </FILTERLIST>
		                                                 <RELATIONSHIP NAME=""SECTION_OWNER"">
							                                 <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
	                                                </TARGETENTITY>
                                				</SEARCH>", Language, UserID, TenantName, SecurityPolicyID);
                    ErrorXML = obj_WelbezaSearch.GetHierarchialData(RevokeOpStrBuilderObj.ToString(), ref SecurityPolicyResponse);
                    // A failed section read returns before any revoke or grant has been sent.
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_SECTIONREADFAILED", this.GetType().ToString(), "UpdateSecurityPolicy", null, ErrorXML);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }

                    XpathDocObj = new XPathDocument(new StringReader(SecurityPolicyResponse));
                    XPathNavigatorObj = XpathDocObj.CreateNavigator();
                    XPathNodeIterObj = XPathNavigatorObj.Select("SECTIONCOLLECTION/SECTION/SECTIONID");
                    // Both builders start empty; per section they gain one OBJECT revoke fragment
                    // and one OBJECTINSTANCE grant fragment until a batch is flushed.
                    OpStrBuilderObj = new StringBuilder();
                    RevokeOpStrBuilderObj = new StringBuilder();
                    while (XPathNodeIterObj.MoveNext())
                    {
                        XPathNavigator node = XPathNodeIterObj.Current;
                        // GroupID is reused here for the section's ID; after moving up to the
                        // SECTION element, owner, name and path are read relative to it.
                        GroupID = node.Value;                        
                        node.MoveToParent();
                        
                        // The owner's USERID node; XPathNavigatorObj keeps pointing at it for the
                        // owner entries in both fragments below.
                        XPathNavigatorObj = node.SelectSingleNode("SECTION_OWNER/USER/USERID"); 
                        if (XPathNavigatorObj != null) 
                        {
                            #region Revoke Security Policy operations
                            // Revoke fragment for this section: one ACCESSOR per group in the
                            // changed list, plus the owner's user ID if owner rights changed and
                            // EveryOneID if everyone rights changed. The same group accessors are
                            // revoked on every section.
                            if (ListSecurityPolicyDetailsChanged.Count > 0 || OwnerChanged == true || EveryOneChanged == true)
                            {
                                RevokeOpStrBuilderObj.AppendFormat(@"<OBJECT><ID>{0}</ID>", GroupID);

                                foreach (string Id in ListSecurityPolicyDetailsChanged)
                                {
                                    RevokeOpStrBuilderObj.AppendFormat(@"<ACCESSOR><ID>{0}</ID></ACCESSOR>", Id);
                                }

                                if (OwnerChanged == true)
                                {
                                    RevokeOpStrBuilderObj.AppendFormat(@"<ACCESSOR><ID>{0}</ID></ACCESSOR>", XPathNavigatorObj.Value);
                                }

                                if (EveryOneChanged == true)
                                {
                                    RevokeOpStrBuilderObj.AppendFormat(@"<ACCESSOR><ID>{0}</ID></ACCESSOR>", EveryOneID);                                       
                                }                                

                                RevokeOpStrBuilderObj.Append("</OBJECT>");
                            }
                            #endregion

                            #region Authorization Operations
                            // Grant fragment: one GROUP entry per dictionary pair, then a USER
                            // entry for this section's owner with the new owner value, then an
                            // EVERYONE entry, each added only when its condition holds.
                            if (HybridDictionaryObj.Count > 0 || OwnerChanged == true || EveryOneChanged == true)
                            {
                                OpStrBuilderObj.Append("<OBJECTINSTANCE>");
                                OpStrBuilderObj.AppendFormat(@"<OBJECTID>{0}</OBJECTID>", GroupID);
                                OpStrBuilderObj.Append(@"<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                                OpStrBuilderObj.Append(@"<OBJECTTYPENAME>SECTION</OBJECTTYPENAME>");
                                OpStrBuilderObj.Append(@"<ACCESSCONTROLLIST>");

                                foreach (string SecPolGroupID in HybridDictionaryObj.Keys)
                                {
                                    OpStrBuilderObj.Append(@"<ACCESSCONTROLENTRY>");
                                    OpStrBuilderObj.AppendFormat(@"<PRIVILEGENAME>{0}</PRIVILEGENAME>",HybridDictionaryObj[SecPolGroupID]);
                                    OpStrBuilderObj.Append(@"<ACCESSORTYPE>GROUP</ACCESSORTYPE>");
                                    OpStrBuilderObj.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", SecPolGroupID);
                                    OpStrBuilderObj.Append(@"</ACCESSCONTROLENTRY>");
                                }

                                if (OwnerChanged == true)
                                {
                                    OpStrBuilderObj.Append(@"<ACCESSCONTROLENTRY>");
                                    OpStrBuilderObj.AppendFormat(@"<PRIVILEGENAME>{0}</PRIVILEGENAME>", newOwnerValue);
                                    OpStrBuilderObj.Append(@"<ACCESSORTYPE>USER</ACCESSORTYPE>");
                                    OpStrBuilderObj.AppendFormat(@"<ACCESSORID>{0}</ACCESSORID>", XPathNavigatorObj.Value);
                                    OpStrBuilderObj.Append(@"</ACCESSCONTROLENTRY>");
                                    
                                    // Logged In admin user's ACR needs to be updated with DWCompleteAccess ACR to avoid of EntityLockeForUser exception
                                    objUserGroup = new UserGroup(UserID, Language, TenantName);
                                    // If the owner ID does not parse, TryParse leaves 0 and that
                                    // value is passed to IsUserAdmin.
                                    ulong ulOwnerUserID = 0;
                                    ulong.TryParse(XPathNavigatorObj.Value, out ulOwnerUserID);
                                    objUserGroup.IsUserAdmin(ulOwnerUserID, ref bIsUserAdmin);
                                    if(bIsUserAdmin == true)
                                    {
                                        OpStrBuilderObj.Append(@"<ACCESSCONTROLENTRY>");
                                        // This entry is for the user found by login name Admin,
                                        // not for the owner, and carries the DW_COMPLETE_ACCESS
                                        // value.
                                        OpStrBuilderObj.AppendFormat(@"<PRIVILEGENAME>{0}</PRIVILEGENAME>", SectionDWAdminValue);
                                        OpStrBuilderObj.Append(@"<ACCESSORTYPE>USER</ACCESSORTYPE>");
                                        OpStrBuilderObj.AppendFormat(@"<ACCESSORID>{0}</ACCESSORID>", AdminUserID);
                                        OpStrBuilderObj.Append(@"</ACCESSCONTROLENTRY>");
                                   }
                                }

                                if (EveryOneChanged == true)
                                {
                                    OpStrBuilderObj.Append(@"<ACCESSCONTROLENTRY>");
                                    OpStrBuilderObj.AppendFormat(@"<PRIVILEGENAME>{0}</PRIVILEGENAME>", newEveryOneValue);
                                    OpStrBuilderObj.Append(@"<ACCESSORTYPE>EVERYONE</ACCESSORTYPE>");
                                    OpStrBuilderObj.AppendFormat(@"<ACCESSORID>{0}</ACCESSORID>", EveryOneID);
                                    OpStrBuilderObj.Append(@"</ACCESSCONTROLENTRY>");
                                }

                                OpStrBuilderObj.Append("</ACCESSCONTROLLIST>");
                                OpStrBuilderObj.Append("</OBJECTINSTANCE>");
                            }
                            #endregion
                            
                            // XPathNodeIterator positions count from 1, so a batch is flushed
                            // after sections 100, 200 and so on; the check sits inside the owner
                            // branch. Each flush queues the revokes before the grants, wrapped in
                            // REVOKELIST and AUTHORIZATION roots, and empties both builders.
                            if (XPathNodeIterObj.CurrentPosition % 100 == 0)
                            {
                                QMQueueObj = new OperationQueue(true);

                                if (!string.IsNullOrEmpty(RevokeOpStrBuilderObj.ToString())) //Revoke Security Policy Operations
                                {
                                    RevokeOpStrBuilderObj.Insert(0, "<REVOKELIST>");
                                    RevokeOpStrBuilderObj.Append("</REVOKELIST>");

                                    OperObj = new Operation("AUTHORIZATION", @"REVOKE");
                                    OperObj.AddParameter("INPUTXML", RevokeOpStrBuilderObj.ToString());
                                    QMQueueObj.AddOperation(OperObj);
                                    RevokeOpStrBuilderObj.Remove(0, RevokeOpStrBuilderObj.Length);
                                }

                                if (!string.IsNullOrEmpty(OpStrBuilderObj.ToString())) //New Security Policy Operations
                                {
                                    OpStrBuilderObj.Insert(0, "<AUTHORIZATION>");
                                    OpStrBuilderObj.Append("</AUTHORIZATION>");

                                    OperObj = new Operation("AUTHORIZATION", "CREATE");
                                    OperObj.AddParameter("INPUTXML", OpStrBuilderObj.ToString());
                                    QMQueueObj.AddOperation(OperObj);
                                    OpStrBuilderObj.Remove(0, OpStrBuilderObj.Length);
                                }
                                // Counts the flushed batch as 100 sections regardless of how many
                                // fragments it held.
                                OperationCount += 100;

                                OperationXML = QMQueueObj.Xml;
                                ErrorXML = OMIObj.Execute(ref OperationXML);
                                // A failed batch is recorded and the loop carries on with the next
                                // sections.
                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED", this.GetType().ToString(), "UpdateSecurityPolicy", null, ErrorXML);
                                }
                            }
                        }
                        else
                        {
                            // A section without an owner gets no operations; its name and path are
                            // added to the error collection and the loop continues.
                            CommonFunctionsObj.FormExtraInformationNode(node.SelectSingleNode("NAME").Value, node.SelectSingleNode("PATH").Value, "Section owner not found");
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", node.SelectSingleNode("NAME").Value);
                            strdict_AdditionalInfo.Add("SECTIONPATH", node.SelectSingleNode("PATH").Value);
                            ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "UpdateSecurityPolicy", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        }
                    }

                    // Flushes what is left after the last full batch. Example: 250 sections give
                    // flushes at positions 100 and 200, OperationCount reaches 200, and the
                    // remaining 50 are sent here; with exactly 200 sections this is skipped.
                    if (OperationCount < XPathNodeIterObj.Count && XPathNodeIterObj.Count>0)
                    {
                        QMQueueObj = new OperationQueue(true);

                        if (!string.IsNullOrEmpty(RevokeOpStrBuilderObj.ToString()))  //Revoke Security Policy Operations
                        {
                            RevokeOpStrBuilderObj.Insert(0, "<REVOKELIST>");
                            RevokeOpStrBuilderObj.Append("</REVOKELIST>");

                            OperObj = new Operation("AUTHORIZATION", @"REVOKE");
                            OperObj.AddParameter("INPUTXML", RevokeOpStrBuilderObj.ToString());
                            QMQueueObj.AddOperation(OperObj);
                            RevokeOpStrBuilderObj.Remove(0, RevokeOpStrBuilderObj.Length);
                        }

                        if (!string.IsNullOrEmpty(OpStrBuilderObj.ToString()))  //New Security Policy Operations
                        {
                            OpStrBuilderObj.Insert(0, "<AUTHORIZATION>");
                            OpStrBuilderObj.Append("</AUTHORIZATION>");

                            OperObj = new Operation("AUTHORIZATION", "CREATE");
                            OperObj.AddParameter("INPUTXML", OpStrBuilderObj.ToString());
                            QMQueueObj.AddOperation(OperObj);
                            OpStrBuilderObj.Remove(0, OpStrBuilderObj.Length);
                        }
                        OperationXML = QMQueueObj.Xml;
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED", this.GetType().ToString(), "UpdateSecurityPolicy", null, ErrorXML);
                        }
                    }
                    #endregion
                }

                #region Update Security Policy                
                // The policy entity itself is saved last, after the section rights, in its own
                // queue and with a new OMInterface.
                OperObj = new Operation("ENTITY", "UPDATE");
                OperObj.AddParameter("INPUTXML", SecurityPolicyXML);

                QMQueueObj = new OperationQueue(true);
                QMQueueObj.AddOperation(OperObj);

                OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED", this.GetType().ToString(), "UpdateSecurityPolicy", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including XML parse errors on the input or a missing expected
                // node, ends here and returns the collection.
                ErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, ErrorXML);
                ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_UPDATESECURITYPOLICYFAILED", this.GetType().ToString(), "UpdateSecurityPolicy", ex, null);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }

            // Also reached on success; returning the collection lets batch errors and owner-less
            // sections reach the caller even though the policy was saved.
            return ALEngineErrorObj.ErrorCollectionXML;

        }

        /// <summary>
        /// Deletes the security policy list
        /// </summary>
        public string DeleteSecurityPolicy(string SecurityPolicyIDListXML)
        {
            // For each listed policy, its sections are moved to the DefaultSP policy through
            // Section.SetAccessRights and its ENTITY DELETE is queued after them. Operations for
            // all policies share one queue run by a single Execute at the end, so an error from
            // SetAccessRights returns before anything in the queue is executed.
            string ErrorXML = null;
            try
            {
                Section sectionObj = new Section(UserID,Language,TenantName);

                // A new error collector, so this call reports only its own errors.
                ALEngineErrorObj = new ALEngineError();
                QMQueueObj = new OperationQueue(true);
                XmlDocument XMLDocObj = new XmlDocument();

                #region Get Default Security Policy Id
                // Finds the ID of the policy named DefaultSP, keeping the lowest match; without it
                // the delete stops before any change.
                SearchObj = new SearchHelper(UserID, Language, TenantName);

                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECURITYPOLICYID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;

                SearchObj.Init("SECURITYPOLICY", "ENTITY");
                SearchObj.AddFilter("POLICYNAME", "EQUALTO", "DefaultSP", false, "SECURITYPOLICY");
                SearchObj.AddFields("ENTITY", "SECURITYPOLICYID","SECURITYPOLICY");
                string DefaultSecurityPolicyResultXML = null;
                ErrorXML = SearchObj.DoSearch(ref DefaultSecurityPolicyResultXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_DEFAULTSECURITYPOLICYREADFAILED", this.GetType().ToString(), "DeleteSecurityPolicy", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                XmlDocument XMLDocDefaultSecurityPolicy = new XmlDocument();
                XMLDocDefaultSecurityPolicy.LoadXml(DefaultSecurityPolicyResultXML);

                XmlNode XMLNodeObj = XMLDocDefaultSecurityPolicy.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY");
                string DefaultSecurityPolicyId;
                if (XMLNodeObj != null)
                {
                    DefaultSecurityPolicyId = XMLNodeObj.SelectSingleNode("SECURITYPOLICYID").InnerText;                    
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_DEFAULTSECURITYPOLICYNOTFOUND", this.GetType().ToString(), "DeleteSecurityPolicy", null, null);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }
                #endregion

                #region Update the existing section with default security policy
                // Input is read as SECURITYPOLICYCOLLECTION/SECURITYPOLICY nodes, each with a
                // SECURITYPOLICYID; an empty collection still leads to Execute on a queue with no
                // operations added here.
                XMLDocObj.LoadXml(SecurityPolicyIDListXML);
                XmlNodeList xmlnodelistObj = XMLDocObj.SelectNodes("SECURITYPOLICYCOLLECTION/SECURITYPOLICY");
                XmlDocument xmldocSection = null;
                string SecurityPolicyId;
                string SectionResultXML = null;
                XmlNodeList xmlnodelistSection = null;
                XmlNode xmlnodeOwner = null;
                XmlNode xmlnodeSection = null;
                foreach (XmlNode xmlNodesp in xmlnodelistObj)
                {                    
                    SecurityPolicyId = xmlNodesp.SelectSingleNode("SECURITYPOLICYID").InnerText;

                    // A new SearchHelper per policy; no MaxResultSize is set, unlike the
                    // single-row lookups above.
                    SearchObj = new SearchHelper(UserID, Language, TenantName);

                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "SECTIONID";
                    SearchObj.SortOrder = "ASC";

                    SearchObj.Init("SECTION", "ENTITY");
                    SearchObj.AddFilter("SECURITYPOLICYID", "EQUALTO", SecurityPolicyId, false, "SECTION.SECTION_SECURITYPOLICY");
                    SearchObj.AddFields("SECTIONID", "SECTION");
                    SearchObj.AddFields("NAME", "SECTION");
                    SearchObj.AddFields("PATH", "SECTION");
                    SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

                    SectionResultXML = null;
                    ErrorXML = SearchObj.DoSearch(ref SectionResultXML);
                    // A failed section read returns at once, so nothing queued for earlier
                    // policies in the list is executed.
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_SECTIONREADFAILED", this.GetType().ToString(), "DeleteSecurityPolicy", null, ErrorXML);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                    xmldocSection = new XmlDocument();
                    xmldocSection.LoadXml(SectionResultXML);

                    xmlnodelistSection = xmldocSection.SelectNodes("SECTIONCOLLECTION/SECTION/SECTIONID");

                    foreach (XmlNode xmlnode in xmlnodelistSection)
                    {
                        // Owner is read relative to the SECTION element, the parent of the matched
                        // SECTIONID.
                        xmlnodeSection = xmlnode.ParentNode;
                        xmlnodeOwner = xmlnodeSection.SelectSingleNode("SECTION_OWNER/USER/USERID");

                        // QMQueueObj is passed by reference, so whatever SetAccessRights queues
                        // lands in the same queue, ahead of this policy's delete operation.
                        ErrorXML = sectionObj.SetAccessRights(Convert.ToUInt64(xmlnode.InnerText), xmlnodeOwner.InnerText, Convert.ToUInt64(DefaultSecurityPolicyId), DAM_SecurityPolicyLevel.Section, ref QMQueueObj, false);
                        if (string.IsNullOrEmpty(ErrorXML) == false)
                            return ErrorXML;
                    }

                    // Queued after its sections so that, within the queue, they are reassigned
                    // before the policy is removed.
                    OperObj = new Operation("ENTITY", "DELETE");
                    OperObj.AddParameter("ENTITYID", SecurityPolicyId);
                    OperObj.AddParameter("ENTITYTYPENAME", "SECURITYPOLICY");

                    QMQueueObj.AddOperation(OperObj);
                }
                string OperationXML = QMQueueObj.Xml;
                OMIObj = new OMInterface(UserID, Language, TenantName);
                // The single Execute covers the reassignments and deletions for every listed
                // policy.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_DELETESECURITYPOLICYFAILED", this.GetType().ToString(), "DeleteSecurityPolicy", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions, including a non-numeric ID in Convert.ToUInt64, are logged and
                // returned as the collection.
                ErrorXML = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, ErrorXML);
                ALEngineErrorObj.AppendError("DAMENGINE_SECURITYPOLICY_DELETESECURITYPOLICYFAILED", this.GetType().ToString(), "DeleteSecurityPolicy", ex, null);
                ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorXML;
            }

            return null;
        }
    }
}
