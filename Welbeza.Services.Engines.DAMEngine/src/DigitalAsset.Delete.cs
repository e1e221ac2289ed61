/*
 * Deletes a batch of digital assets, but only after checking delete permission on the sections
 * that contain them. DeleteDigitalAsset turns the requested asset IDs into an IN list and runs one
 * hierarchical search for the matching sections, together with each section's owner, security
 * policy, vault and linked assets. It then walks each section and checks the policy through
 * SectionObj.IsAccessAllowed, caching results per policy ID, and queues an entity DELETE for every
 * asset in a section that passes. The queued operations are sent in one OMInterface.Execute call
 * after the loop. Refusals are gathered in ALEngineErrorObj, whose error collection XML is the
 * return value on every exit path.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using Welbeza.Framework;
using System.Collections.Specialized;
using System.Xml.XPath;
using System.Collections.Generic;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// Reads asset IDs from DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID in
        /// DigitalAssetIDListXML. An asset is deleted only if it appears under a returned section
        /// that has an owner and a security policy, and that policy grants DW_DELETE_PERMISSION. An
        /// asset refused for access gets its own DELETEACCESSDENIED error. A section lacking an
        /// owner or a policy gets one error for the whole section.
        /// </summary>
        public string DeleteDigitalAsset(string DigitalAssetIDListXML, string FilterXML)
        {
            string ReturnAttributesXML = null;
            XmlDocument xmldoc_Section = null;
            string OMResultXML = null;
            XmlNodeList xmlnodelist_Section = null;
            XmlNodeList xmlnodelist_DA = null;
            XmlNode xmlnode_SecPolicy = null;
            String digitalAssetID = null;
            StringBuilder sb_DAIDS = null;
            XmlDocument xmldoc_DAIDList = null;
            XmlNodeList xmlnodelist_DAIDList = null;
            string com = null;
            Hashtable hash_VaultSection = null;
            string SectionID = null;
            XmlNode xmlnode_OwnerID = null;
            StringBuilder sb_ExtraInfo = null;
            // strCol_Success, strCol_Partial, sc_SecPolicyResponse and sc_SecPolicyDeleteAccess
            // hold security policy IDs, not section or asset IDs. They are local to this call, so
            // permission results are shared between the sections of one request but never across
            // requests.
            StringCollection strCol_Success = null;
            StringCollection strCol_Partial = null;
            // bool_IsHold is passed by ref to every IsAccessAllowed call. It is read only straight
            // after a call that returned true, to choose between strCol_Partial and
            // strCol_Success.
            bool bool_IsHold = false;
            string SecPolicyID = null;
            StringCollection sc_SecPolicyResponse = null;
            StringCollection sc_SecPolicyDeleteAccess = null;

            try
            {
                // QMQueueObj, strdict_AdditionalInfo and OMIObj are instance members of the
                // partial class. They are re-created here so that queued operations and lookup
                // state from an earlier call do not carry into this one.
                QMQueueObj = new OperationQueue(true);
                strCol_Success = new StringCollection();
                strCol_Partial = new StringCollection();
                sc_SecPolicyResponse = new StringCollection();
                sb_ExtraInfo = new StringBuilder();
                sc_SecPolicyDeleteAccess = new StringCollection();
                strdict_AdditionalInfo = new StringDictionary();
                StringBuilder sb_SecFindHierarchyXml = new StringBuilder(1000);
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                xmldoc_DAIDList = new XmlDocument();
                // LoadXml throws on malformed input, which lands in the catch block before any
                // search or delete is attempted.
                xmldoc_DAIDList.LoadXml(DigitalAssetIDListXML);
                xmlnodelist_DAIDList = xmldoc_DAIDList.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                sb_DAIDS = new StringBuilder();
                sb_DAIDS.Append("(");
                // Builds the IN list used by both filters of the search. com starts null, which
                // AppendFormat renders as empty, so only later IDs get a leading comma: IDs 17 and
                // 42 give "(17,42)", and an empty collection gives "()". Each ID is XML-escaped
                // because it is spliced as text into the search document.
                foreach (XmlNode digitalID in xmlnodelist_DAIDList)
                {
                    sb_DAIDS.AppendFormat("{0}{1}", com, System.Security.SecurityElement.Escape(digitalID.InnerText));
                    com = ",";
                }
                sb_DAIDS.Append(")");
                // Searches SECTION entities linked through SECTION_DIGITALASSET to any requested
                // asset, with AUTHORIZATIONREQUIRED set to FALSE; delete permission is decided
                // afterwards by IsAccessAllowed for each policy. FILTERID 2 applies the same IN
                // list to the SECTION_DIGITALASSET relationship, so the assets listed under each
                // section are restricted to the requested IDs. Because this is a format string
                // whose {4} appears twice, any literal brace added to the template must be
                // doubled.
                sb_SecFindHierarchyXml.AppendFormat(@"<SEARCH>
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
		                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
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
				                                                <EXPRESSION>
					                                                <FIELDNAME>POLICYDETAILS</FIELDNAME>
					                                                <ALIAS>POLICYDETAILS</ALIAS>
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
				                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
			                                                    </FILTER>
		                                                    </FILTERLIST>
		                                                </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SECTION_VAULT'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>VAULTID</FIELDNAME>
					                                                <ALIAS>VAULTID</ALIAS>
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
		                                                </SELECTLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), sb_DAIDS.ToString());
                OMResultXML = null;
                // GetHierarchialData fills OMResultXML through the ref argument and returns
                // non-null error XML on failure. In that case the method returns before any delete
                // is queued or executed.
                ErrorXML = OMIObj.GetHierarchialData(sb_SecFindHierarchyXml.ToString(), ref OMResultXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "DeleteDigitalAsset", null, ErrorXML);
                    ReturnAttributesXML = ALEngineErrorObj.ErrorCollectionXML;
                    return (ReturnAttributesXML);
                }
                else
                {
                    xmldoc_Section = new XmlDocument();
                    new XmlDocument();
                    xmldoc_Section.LoadXml(OMResultXML);
                    // Each SECTION node is handled on its own. An asset linked to several returned
                    // sections that pass the check gets one DELETE operation per such section.
                    xmlnodelist_Section = xmldoc_Section.SelectNodes("SECTIONCOLLECTION/SECTION");
                    hash_VaultSection = new Hashtable();                    
                    foreach (XmlNode xmlnode_SectionTemp in xmlnodelist_Section)
                    {
                        // Get the list of DigitalAsset IDs and Section_Security details from the list of sections found
                        xmlnode_SecPolicy = xmlnode_SectionTemp.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                        // SelectSingleNode returns null when a node is absent, and the missing
                        // owner or policy is handled by the branches below. The later
                        // SECURITYPOLICYID, NAME, PATH, DIGITALASSETID and VAULTID lookups read
                        // InnerText directly. A missing node there throws, and the catch block
                        // ends the whole request before Execute runs.
                        xmlnode_OwnerID = xmlnode_SectionTemp.SelectSingleNode("SECTION_OWNER/USER/USERID");                        
                        if (xmlnode_OwnerID != null)
                        {
                            if (xmlnode_SecPolicy != null)
                            {
                                // descendant:: picks up DIGITALASSET nodes at any depth under
                                // SECTION_DIGITALASSET. This one list feeds both the denial loops
                                // and the queueing loop below, so both work on the same assets.
                                xmlnodelist_DA = xmlnode_SectionTemp.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET");
                                // The policy ID is the key for every cache below. When it is
                                // already in strCol_Success and another user owns the section, the
                                // next test is false and control drops straight to the queueing
                                // loop with no IsAccessAllowed call. For example, if section A
                                // passes with policy P, a later section B with policy P owned by
                                // someone else is queued unchecked.
                                SecPolicyID = xmlnode_SecPolicy.SelectSingleNode("SECURITYPOLICYID").InnerText;
                                //check if SecurityPolicyID is already stored in the success collection. If not, perform IsAccessAllowed check               
                                if (!strCol_Success.Contains(SecPolicyID) || xmlnode_OwnerID.InnerText == UserID.ToString())
                                {
                                    //Check for current section and user
                                    if (xmlnode_OwnerID.InnerText == UserID.ToString())
                                    {
                                        // These three collections cache one result per policy ID,
                                        // so sections that share a policy call IsAccessAllowed
                                        // only once. strCol_Success holds policies that were
                                        // allowed without hold, and it skips the check only for
                                        // sections owned by someone else. strCol_Partial holds policies that were allowed
                                        // with hold; when the user owns the section, that policy
                                        // is neither rechecked nor rejected, and its assets are
                                        // queued. sc_SecPolicyDeleteAccess holds policies denied
                                        // to the current user as owner.
                                        if (!strCol_Partial.Contains(SecPolicyID))
                                        {
                                            // Reached only for a section the current user owns
                                            // whose policy is not in strCol_Partial. If the policy
                                            // was already denied for an owned section, the else
                                            // branch reports each asset without a second
                                            // IsAccessAllowed call.
                                            if (!sc_SecPolicyDeleteAccess.Contains(SecPolicyID))
                                            {
                                                // Checks DW_DELETE_PERMISSION against the policy's
                                                // POLICYDETAILS inner XML, using the owner's ID,
                                                // which in this branch equals UserID.
                                                if (!SectionObj.IsAccessAllowed(xmlnode_OwnerID.InnerText, xmlnode_SecPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref bool_IsHold))
                                                {
                                                    // On denial, one DELETEACCESSDENIED error is
                                                    // appended for each asset in the section, naming the
                                                    // section PATH and the asset NAME.
                                                    foreach (XmlNode xmlnode_DATemp1 in xmlnodelist_DA)
                                                    {
                                                        // The builder is emptied for each asset so that each
                                                        // message holds only this asset's text.
                                                        sb_ExtraInfo.Remove(0, sb_ExtraInfo.Length);
                                                        sb_ExtraInfo.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText, xmlnode_DATemp1.SelectSingleNode("NAME").InnerText);
                                                        // FormExtraInformationNode is called with this
                                                        // asset's ID, name and message right before
                                                        // AppendError reads
                                                        // CommonFunctionsObj.ExtraInformationNode, which
                                                        // keeps the two calls paired for each asset.
                                                        CommonFunctionsObj.FormExtraInformationNode(xmlnode_DATemp1.SelectSingleNode("DIGITALASSETID").InnerText, xmlnode_DATemp1.SelectSingleNode("NAME").InnerText, sb_ExtraInfo.ToString());
                                                        // StringDictionary.Add throws on an existing key, so
                                                        // the dictionary is cleared before the two keys are
                                                        // added for each error.
                                                        strdict_AdditionalInfo.Clear();
                                                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", xmlnode_DATemp1.SelectSingleNode("NAME").InnerText);
                                                        strdict_AdditionalInfo.Add("SECTIONPATH", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText);
                                                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                                    }
                                                    // The denied policy is recorded in two caches.
                                                    // sc_SecPolicyResponse makes later sections owned by
                                                    // other users with this policy fail without a check.
                                                    // sc_SecPolicyDeleteAccess does the same for later
                                                    // sections the current user owns.
                                                    if (!sc_SecPolicyResponse.Contains(SecPolicyID))
                                                    {
                                                        sc_SecPolicyResponse.Add(SecPolicyID);
                                                    }
                                                    if (!sc_SecPolicyDeleteAccess.Contains(SecPolicyID))
                                                    {
                                                        sc_SecPolicyDeleteAccess.Add(SecPolicyID);
                                                    }
                                                    // continue skips both the queueing loop and the
                                                    // vault grouping at the end of the loop body for
                                                    // this section.
                                                    continue;
                                                }
                                                //If bool_IsHold is TRUE, add the current section into partial collection else add it into success collection
                                                if (bool_IsHold)
                                                {
                                                    // An allowed result with a hold goes to
                                                    // strCol_Partial, and one without a hold goes to
                                                    // strCol_Success. Either way, execution falls
                                                    // through to queue this section's assets.
                                                    if (!strCol_Partial.Contains(SecPolicyID))
                                                    {
                                                        strCol_Partial.Add(SecPolicyID);
                                                    }
                                                }
                                                else if (!strCol_Success.Contains(SecPolicyID))
                                                {
                                                    strCol_Success.Add(SecPolicyID);
                                                }
                                            }
                                            else
                                            {

                                                // The policy is already in sc_SecPolicyDeleteAccess,
                                                // so every asset of this owned section is reported
                                                // as denied from the cached result.
                                                foreach (XmlNode xmlnode_DATemp in xmlnodelist_DA)
                                                {
                                                    sb_ExtraInfo.Remove(0, sb_ExtraInfo.Length);
                                                    sb_ExtraInfo.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText, xmlnode_DATemp.SelectSingleNode("NAME").InnerText);
                                                    CommonFunctionsObj.FormExtraInformationNode(xmlnode_DATemp.SelectSingleNode("DIGITALASSETID").InnerText, xmlnode_DATemp.SelectSingleNode("NAME").InnerText, sb_ExtraInfo.ToString());
                                                    strdict_AdditionalInfo.Clear();
                                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", xmlnode_DATemp.SelectSingleNode("NAME").InnerText);
                                                    strdict_AdditionalInfo.Add("SECTIONPATH", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText);
                                                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                                }
                                                continue;

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Section owner is different from current user. Perform SecPolicy check with respect to section owner.
                                        if (!sc_SecPolicyResponse.Contains(SecPolicyID))
                                        {
                                            // Reached only when the policy is in neither
                                            // strCol_Success nor sc_SecPolicyResponse, so a policy
                                            // in strCol_Partial is checked again here. A denial
                                            // here is cached only in sc_SecPolicyResponse, so a
                                            // later section the current user owns with the same
                                            // policy still gets its own check.
                                            if (!SectionObj.IsAccessAllowed(xmlnode_OwnerID.InnerText, xmlnode_SecPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_DELETE_PERMISSION", ref bool_IsHold))
                                            {
                                                foreach (XmlNode xmlnode_DATemp1 in xmlnodelist_DA)
                                                {
                                                    sb_ExtraInfo.Remove(0, sb_ExtraInfo.Length);
                                                    sb_ExtraInfo.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText, xmlnode_DATemp1.SelectSingleNode("NAME").InnerText);
                                                    CommonFunctionsObj.FormExtraInformationNode(xmlnode_DATemp1.SelectSingleNode("DIGITALASSETID").InnerText, xmlnode_DATemp1.SelectSingleNode("NAME").InnerText, sb_ExtraInfo.ToString());
                                                    strdict_AdditionalInfo.Clear();
                                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", xmlnode_DATemp1.SelectSingleNode("NAME").InnerText);
                                                    strdict_AdditionalInfo.Add("SECTIONPATH", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText);
                                                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                                }
                                                // Both arms end in continue, so a denied section
                                                // never reaches the queueing loop. The Contains test
                                                // only keeps the policy ID from being added twice.
                                                if (sc_SecPolicyResponse.Contains(SecPolicyID))
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    sc_SecPolicyResponse.Add(SecPolicyID);
                                                }
                                                continue;
                                            }
                                            //If bool_IsHold is TRUE, add the current section into partial collection else add it into success collection
                                            if (bool_IsHold)
                                            {
                                                // Same hold split as in the owner branch. A policy
                                                // added to strCol_Success here lets later sections
                                                // owned by other users skip the check through the
                                                // outer condition.
                                                if (!strCol_Partial.Contains(SecPolicyID))
                                                {
                                                    strCol_Partial.Add(SecPolicyID);
                                                }
                                            }
                                            else if (!strCol_Success.Contains(SecPolicyID))
                                            {
                                                strCol_Success.Add(SecPolicyID);
                                            }
                                        }
                                        else
                                        {
                                            // The policy was already denied in this request, so
                                            // each asset is reported without calling
                                            // IsAccessAllowed again.
                                            foreach (XmlNode xmlnode_DATemp1 in xmlnodelist_DA)
                                            {
                                                sb_ExtraInfo.Remove(0, sb_ExtraInfo.Length);
                                                sb_ExtraInfo.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed.", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText, xmlnode_DATemp1.SelectSingleNode("NAME").InnerText);
                                                CommonFunctionsObj.FormExtraInformationNode(xmlnode_DATemp1.SelectSingleNode("DIGITALASSETID").InnerText, xmlnode_DATemp1.SelectSingleNode("NAME").InnerText, sb_ExtraInfo.ToString());
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", xmlnode_DATemp1.SelectSingleNode("NAME").InnerText);
                                                strdict_AdditionalInfo.Add("SECTIONPATH", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText);
                                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                            }
                                            continue;
                                        }

                                    }
                                }
                                //Iterate through the DigitalAsset collection and add the deletion operation to the queue
                                foreach (XmlNode xmlnode_DATemp in xmlnodelist_DA)
                                {
                                    // Each asset in a section that passed becomes its own ENTITY
                                    // DELETE operation with ENTITYID and ENTITYTYPENAME
                                    // DIGITALASSET. The operations are only queued here and run
                                    // after the loop, so an exception later in the loop means none
                                    // of them execute.
                                    digitalAssetID = xmlnode_DATemp.SelectSingleNode("DIGITALASSETID").InnerText;
                                    //Add the delete operation into the queue
                                    OperObj = new Operation("ENTITY", "DELETE");
                                    OperObj.AddParameter("ENTITYID", digitalAssetID);
                                    OperObj.AddParameter("ENTITYTYPENAME", "DIGITALASSET");
                                    QMQueueObj.AddOperation(OperObj);
                                }
                            }
                            else
                            {
                                //Add to additionalinfo
                                CommonFunctionsObj.FormExtraInformationNode(xmlnode_SectionTemp.SelectSingleNode("SECTIONID").InnerText, xmlnode_SectionTemp.SelectSingleNode("NAME").InnerText, xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText);
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SECTIONNAME", xmlnode_SectionTemp.SelectSingleNode("NAME").InnerText);
                                strdict_AdditionalInfo.Add("SECTIONPATH", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText);
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);

                            }
                        }
                        else
                        {
                            // The owner is tested before the policy, so a section lacking both
                            // reports only SECTIONOWNERNOTFOUND. Its assets are not queued, and
                            // control continues to the vault grouping.
                            CommonFunctionsObj.FormExtraInformationNode(xmlnode_SectionTemp.SelectSingleNode("SECTIONID").InnerText, xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText, "Section owner not found");
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", xmlnode_SectionTemp.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", xmlnode_SectionTemp.SelectSingleNode("PATH").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "DeleteDigitalAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        }

                        //group the sections into vaults into a hashtable
                        SectionID = xmlnode_SectionTemp.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                        if (!hash_VaultSection.ContainsKey(SectionID))
                        {
                            hash_VaultSection.Add(SectionID, xmlnode_SectionTemp.SelectSingleNode("SECTIONID").InnerText);
                        } 
                    }
                    OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                    // OperationXML takes the queue's XML and is passed by ref to Execute, so the
                    // whole batch of queued deletes goes out in this single call. Execute is
                    // called even when every section was refused and nothing was queued.
                    OperationXML = QMQueueObj.Xml;
                    ErrorXML = OMIObj.Execute(ref OperationXML);
                    // An execute failure appends DIGITALASSETDELETIONFAILED on top of any access
                    // errors already gathered in this call, and that combined collection is
                    // returned.
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETDELETIONFAILED", this.GetType().ToString(), "DeleteDigitalAsset", null, ErrorXML);
                        ReturnAttributesXML = ALEngineErrorObj.ErrorCollectionXML;
                        return (ReturnAttributesXML);
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception in the try block is recorded here with the exception object,
                // including malformed input XML and a lookup of a missing node.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETDELETIONFAILED", this.GetType().ToString(), "DeleteDigitalAsset", exp, null);
                // The PrepareExceptionXML output is used only for the log entry.
                // ReturnAttributesXML is then replaced by the error collection, which is what the
                // caller receives.
                ReturnAttributesXML = ALEngineError.PrepareExceptionXML(exp);
                Diagnostic.ExceptionTracing.LogError(TenantName, ReturnAttributesXML);
                ReturnAttributesXML = ALEngineErrorObj.ErrorCollectionXML;
                return (ReturnAttributesXML);
            }
            // Normal exit returns the gathered errors. These list denied assets and sections
            // without an owner or policy, while the deletes for the remaining assets have already
            // been executed.
            return (ALEngineErrorObj.ErrorCollectionXML);
        }
    }
}
