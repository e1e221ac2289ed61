/*
 * Marks a section and the sections under it as deleted by setting MARKEDASDELETED to 1 on those
 * sections and on the collections and digital assets linked to them, after checking delete access
 * section by section. It also answers whether a section path is already in use. The delete method
 * first reads the section and its subtree with a hierarchical search that runs without
 * authorization, then walks the result rows checking the owner, the security policy and delete
 * access, and stops at the first failure. Only once every row passes does it build the
 * batch-update XML, queue an assembly association for the top section, add an asset-count
 * DECREMENT entry, and execute the whole queue in one call. It creates fresh QMQueueObj, OMIObj
 * and strdict_AdditionalInfo on each call, and reports every failure through the shared
 * ALEngineErrorObj.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using Welbeza.Diagnostic;
namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section:ALBaseEngine
    {
        /// <summary>
        /// Returns null when the sections were marked, and ALEngineErrorObj.ErrorCollectionXML on
        /// any failure, whether a search error, a missing owner or policy, denied access, a roll-up
        /// error, an execute error or an exception. AssemblyNode is changed in place: its
        /// CONTAINSID and ASSEMBLYID are overwritten before its XML is queued.
        /// strDict_SectionAssetCountInPath is passed on by reference to CalculateCount.
        /// </summary>
        private string CheckAccessControlAndMarkSectionAsDeleted(XmlNode SectionNode, XmlNode AssemblyNode, ref StringDictionary strDict_SectionAssetCountInPath)
        {
            // strRetVal stays null on the success path, which is what the final return relies on
            // to signal success.
            string strRetVal = null;
            string filterOutput = null;
            string OperationQueueXML = null;
            string strSectionID = null;
            XmlDocument SearchResultXmlDocObj = null;
            XmlNodeList SearchResultNodeList = null;
            XmlDocument EntityXmlDocObj = null;
            XmlNode EntityNode = null;
            XmlNode CollectionNode = null;
            XmlNode DigitalAssetNode = null;
            XmlNode MarkedAsDeletedNode = null;
            ulong AssemblyID = 0;

            StringBuilder SectionIdCommaSeparated = null;
            StringBuilder sb1 = null;
            StringBuilder sbAssetCountXml = null;
            string strSeparator = null;
            StringCollection scSecurityPolicyIDs = null;
            StringCollection scSecurityPolicyIDsWithDeleteAccess = null;
            bool bIsAllowed = false;

            string strSecurityPolicyID = null;

            StringBuilder sb = null;
            StringBuilder strSearchString = null;

            XmlNode SectionOwnerUserIDNode = null;
            XmlNode SecurityPolicyNode = null;

            XmlNode FILTERLISTNode = null;
            XmlNode FILTERNode = null;
            XmlNode EXPRESSIONNode = null;
            XmlNode OPERATORNode = null;
            XmlNode ISCASESENSITIVENode = null;
            XmlNode EXPRESSIONVALUENode = null;
            XmlNode CollectionIDValueNode = null;
            XmlNode DigitalAssetIDValueNode = null;

            XmlNodeList DigitalAssetIDNodeList = null;
            XmlNodeList CollectionIDNodeList = null;

            StringBuilder sbDigitalAssetID = null;
            StringBuilder CollIDCommSeparated = null;
            string digitalAssetIDSeparator = null;
            string collectionIDSeparator = null;
            string BatchUpdateInputXML = "";
            string ParentSectionPath = "";
            ulong AssetCountChangeBy = 0;
            string strChildSectionID = null;
            string strAssetCountInPath = null;

            try
            {
                // A new queue is created on every call. Operations are only added to it and are
                // not run until OMIObj.Execute near the end, so any early return before that point
                // leaves the data unchanged.
                QMQueueObj = new OperationQueue(true);
                scSecurityPolicyIDs = new StringCollection();
                scSecurityPolicyIDsWithDeleteAccess = new StringCollection();
                sb = new StringBuilder();
                SectionIdCommaSeparated = new StringBuilder();
                // The additional-info dictionary is cleared and refilled before each error that
                // uses it, so entries from one section never leak into another section's error.
                strdict_AdditionalInfo = new StringDictionary();
                strSearchString = new StringBuilder();

                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                sbDigitalAssetID = new StringBuilder(1000);
                CollIDCommSeparated = new StringBuilder(1000);
                sb1 = new StringBuilder(1000);
                sbAssetCountXml = new StringBuilder(1000);

                // The input node must have a PATH child. If it doesn't, this line throws, and the
                // catch block turns the exception into an error collection.
                ParentSectionPath = SectionNode.SelectSingleNode(@"PATH").InnerText;
                // The trailing backslash limits the prefix match to real descendants. For a path
                // Root\Photos the prefix is Root\Photos\, which matches Root\Photos\2020 but not
                // Root\PhotosOld. The section itself is matched separately by the EQUALTO filter.
                SectionIdCommaSeparated.AppendFormat(@"{0}\", ParentSectionPath);

                // The search asks for the section and its descendants together with each row's
                // owner, security policy with details, linked collection IDs, linked digital asset
                // IDs and ASSETCOUNTINPATH. AUTHORIZATIONREQUIRED is FALSE, so rows come back
                // whatever the user's rights are, and delete access is checked by hand in the loop
                // below. Both path values go through TrimAndReplaceSpecialChars before they are
                // placed into the XML text.
                strSearchString.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>PATH</EXPRESSION>
				                                                <OPERATOR>STARTSWITH</OPERATOR>
				                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
				                                                <FILTER>
				                                                <FILTERID>2</FILTERID>
				                                                <EXPRESSION>PATH</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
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
				                                                <EXPRESSION>
					                                                <FIELDNAME>POLICYDETAILS</FIELDNAME>
					                                                <ALIAS>POLICYDETAILS</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='SECTION_COLLECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                                <ALIAS>COLLECTIONID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
	                                                    <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                <ALIAS>DIGITALASSETID</ALIAS>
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
				                                                <FIELDNAME>ASSETCOUNTINPATH</FIELDNAME>
				                                                <ALIAS>ASSETCOUNTINPATH</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), Welbeza.ALCommon.TrimAndReplaceSpecialChars(SectionIdCommaSeparated.ToString()), Welbeza.ALCommon.TrimAndReplaceSpecialChars(ParentSectionPath));
                // The search result XML comes back through the ref argument strSectionID, while
                // the return value holds error text. A non-empty return means the read failed, and
                // nothing has been queued at this point.
                filterOutput = OMIObj.GetHierarchialData(strSearchString.ToString(), ref strSectionID);
                if (!string.IsNullOrEmpty(filterOutput))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, filterOutput);
                    strRetVal = ALEngineErrorObj.ErrorCollectionXML;
                    return (strRetVal);
                }
                SearchResultXmlDocObj = new XmlDocument();
                EntityXmlDocObj = new XmlDocument();
                // Expected shape is SECTIONCOLLECTION/SECTION rows. An empty collection skips both
                // loops and ends with a null, successful return without changing anything.
                SearchResultXmlDocObj.LoadXml(strSectionID);

                //  get the list of sections which would be marked as delete
                SearchResultNodeList = SearchResultXmlDocObj.SelectNodes(@"SECTIONCOLLECTION/SECTION");
                sb1 = new StringBuilder();
                sb1.Append(@"(");
                // This loop is a validation pass only and queues nothing. Each row needs an owner
                // and a security policy, and the user must pass the delete check, or the whole
                // method returns at that row with an error.
                foreach (XmlNode tempNode in SearchResultNodeList)
                {
                    strChildSectionID = tempNode.SelectSingleNode(@"SECTIONID").InnerText;
                    SecurityPolicyNode = tempNode.SelectSingleNode(@"SECTION_SECURITYPOLICY/SECURITYPOLICY");

                    SectionOwnerUserIDNode = tempNode.SelectSingleNode(@"SECTION_OWNER/USER/USERID");

                    // A row without SECTION_OWNER/USER/USERID takes the else branch and fails the
                    // whole delete with DAMENGINE_SECTION_SECTIONOWNERNOTFOUND.
                    if(SectionOwnerUserIDNode != null)
                    {
                        if (SecurityPolicyNode != null)
                        {
                            // The policy ID is the key for the delete-access cache kept in
                            // scSecurityPolicyIDsWithDeleteAccess.
                            strSecurityPolicyID = SecurityPolicyNode.SelectSingleNode(@"SECURITYPOLICYID").InnerText;
                            if (!scSecurityPolicyIDs.Contains(strSecurityPolicyID))
                            {
                                // check the delete access unless the current user owns the section and its policy is already known to allow it
                                if (SectionOwnerUserIDNode.InnerText != UserID.ToString() || !scSecurityPolicyIDsWithDeleteAccess.Contains(strSecurityPolicyID))
                                {
                                    // check if section has the required delete access
                                    bIsAllowed = IsAccessAllowed(SectionOwnerUserIDNode.InnerText, SecurityPolicyNode.SelectSingleNode(@"POLICYDETAILS").InnerXml, @"DW_DELETE_PERMISSION");
                                    // The first denied section ends the method. Because the queue
                                    // has not been executed, no section, collection or asset is
                                    // marked. The error carries the section's name and path both
                                    // in the extra-information node and in the additional-info
                                    // dictionary.
                                    if (!bIsAllowed)
                                    {
                                        sb.Remove(0, sb.Length);
                                        sb.AppendFormat("User does not have delete access on Section : {0} Path : {1}", tempNode.SelectSingleNode(@"NAME").InnerText, tempNode.SelectSingleNode(@"PATH").InnerText);
                                        CommonFunctionsObj.FormExtraInformationNode(strChildSectionID, tempNode.SelectSingleNode(@"NAME").InnerText, sb.ToString());

                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SECTIONNAME", tempNode.SelectSingleNode(@"NAME").InnerText);
                                        strdict_AdditionalInfo.Add("SECTIONPATH", tempNode.SelectSingleNode(@"PATH").InnerText);
                                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeleted", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                        strRetVal = ALEngineErrorObj.ErrorCollectionXML;
                                        return (strRetVal);
                                    }
                                    // When access is granted, the policy ID is remembered. A later
                                    // row owned by the current user under the same policy then
                                    // skips the IsAccessAllowed call. Rows owned by someone else
                                    // are still checked every time.
                                    if (bIsAllowed)
                                    {
                                        if (!scSecurityPolicyIDsWithDeleteAccess.Contains(strSecurityPolicyID))
                                        {
                                            scSecurityPolicyIDsWithDeleteAccess.Add(strSecurityPolicyID);
                                        }
                                    }
                                    else
                                    {
                                        sb.Remove(0, sb.Length);
                                        sb.AppendFormat("User does not have delete access on Section : {0} Path : {1}", tempNode.SelectSingleNode(@"NAME").InnerText, tempNode.SelectSingleNode(@"PATH").InnerText);
                                        CommonFunctionsObj.FormExtraInformationNode(strChildSectionID, tempNode.SelectSingleNode(@"NAME").InnerText, sb.ToString());

                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SECTIONNAME", tempNode.SelectSingleNode(@"NAME").InnerText);
                                        strdict_AdditionalInfo.Add("SECTIONPATH", tempNode.SelectSingleNode(@"PATH").InnerText);
                                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_DELETE_DELETEACCESSDENIED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeleted", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                        strRetVal = ALEngineErrorObj.ErrorCollectionXML;
                                        return (strRetVal);
                                    }
                                }
                            }
                            sb1.AppendFormat("{0}{1}", strSeparator, strChildSectionID);
                            if (strSeparator == null)
                            {
                                strSeparator = ",";
                            }
                        }
                        else
                        {
                            // A section with an owner but no SECTION_SECURITYPOLICY/SECURITYPOLICY
                            // stops the whole delete with
                            // DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND.
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, null);
                            strRetVal = ALEngineErrorObj.ErrorCollectionXML;
                            return (strRetVal);
                        }
                    }
                    else
                    {
                        // Unlike the access-denied branch, the extra-information node here gets
                        // the section ID and the PATH, not the name, plus a fixed message.
                        CommonFunctionsObj.FormExtraInformationNode(tempNode.SelectSingleNode(@"SECTIONID").InnerText, tempNode.SelectSingleNode(@"PATH").InnerText, @"Section owner not found");
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", tempNode.SelectSingleNode(@"NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", tempNode.SelectSingleNode(@"PATH").InnerText);

                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeleted", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        strRetVal = ALEngineErrorObj.ErrorCollectionXML;
                        return (strRetVal);
                    }
                }
                sb1.Append(@")");

                // The write phase runs only when the search returned at least one row.
                if (SearchResultNodeList.Count > 0)
                {
                    SearchResultXmlDocObj = new XmlDocument();
                    EntityXmlDocObj = new XmlDocument();
                    EntityXmlDocObj = new XmlDocument();
                    // The SECTION entity carries two filters: PATH equal to the parent path, and
                    // PATH starting with the parent path plus a backslash. Together they target
                    // the same rows the search returned, and the MARKEDASDELETED child gives the
                    // value to set. AuthorizationRequired is TRUE here, unlike the read search.
                    EntityNode = EntityXmlDocObj.CreateElement("SECTION");
                    ((XmlElement)EntityNode).SetAttribute("AuthorizationRequired", "TRUE");
                    FILTERLISTNode = EntityXmlDocObj.CreateElement("FILTERLIST");
                    EntityNode.AppendChild(FILTERLISTNode);
                    FILTERNode = EntityXmlDocObj.CreateElement("FILTER");
                    FILTERLISTNode.AppendChild(FILTERNode);
                    EXPRESSIONNode = EntityXmlDocObj.CreateElement("EXPRESSION");
                    EXPRESSIONNode.InnerText = "PATH";
                    FILTERNode.AppendChild(EXPRESSIONNode);
                    OPERATORNode = EntityXmlDocObj.CreateElement("OPERATOR");
                    OPERATORNode.InnerText = "EQUALTO";
                    FILTERNode.AppendChild(OPERATORNode);
                    ISCASESENSITIVENode = EntityXmlDocObj.CreateElement("ISCASESENSITIVE");
                    ISCASESENSITIVENode.InnerText = "NO";
                    FILTERNode.AppendChild(ISCASESENSITIVENode);
                    EXPRESSIONVALUENode = EntityXmlDocObj.CreateElement("EXPRESSIONVALUE");
                    EXPRESSIONVALUENode.InnerText = ParentSectionPath;
                    FILTERNode.AppendChild(EXPRESSIONVALUENode);
                    FILTERNode = EntityXmlDocObj.CreateElement("FILTER");
                    FILTERLISTNode.AppendChild(FILTERNode);
                    EXPRESSIONNode = EntityXmlDocObj.CreateElement("EXPRESSION");
                    EXPRESSIONNode.InnerText = "PATH";
                    FILTERNode.AppendChild(EXPRESSIONNode);
                    OPERATORNode = EntityXmlDocObj.CreateElement("OPERATOR");
                    OPERATORNode.InnerText = "STARTSWITH";
                    FILTERNode.AppendChild(OPERATORNode);
                    ISCASESENSITIVENode = EntityXmlDocObj.CreateElement("ISCASESENSITIVE");
                    ISCASESENSITIVENode.InnerText = "NO";
                    FILTERNode.AppendChild(ISCASESENSITIVENode);
                    EXPRESSIONVALUENode = EntityXmlDocObj.CreateElement("EXPRESSIONVALUE");
                    EXPRESSIONVALUENode.InnerText = SectionIdCommaSeparated.ToString();
                    FILTERNode.AppendChild(EXPRESSIONVALUENode);
                    MarkedAsDeletedNode = EntityXmlDocObj.CreateElement("MARKEDASDELETED");
                    MarkedAsDeletedNode.InnerText = "1";
                    EntityNode.AppendChild(MarkedAsDeletedNode);

                    // The COLLECTION entity uses an IN filter on COLLECTIONID. Its EXPRESSIONVALUE
                    // is left empty here and filled in after the IDs are gathered.
                    CollectionNode = EntityXmlDocObj.CreateElement("COLLECTION");
                    ((XmlElement)CollectionNode).SetAttribute("AuthorizationRequired", "TRUE");
                    FILTERLISTNode = EntityXmlDocObj.CreateElement("FILTERLIST");
                    CollectionNode.AppendChild(FILTERLISTNode);
                    FILTERNode = EntityXmlDocObj.CreateElement("FILTER");
                    FILTERLISTNode.AppendChild(FILTERNode);
                    EXPRESSIONNode = EntityXmlDocObj.CreateElement("EXPRESSION");
                    EXPRESSIONNode.InnerText = "COLLECTIONID";
                    FILTERNode.AppendChild(EXPRESSIONNode);
                    OPERATORNode = EntityXmlDocObj.CreateElement("OPERATOR");
                    OPERATORNode.InnerText = "IN";
                    FILTERNode.AppendChild(OPERATORNode);
                    ISCASESENSITIVENode = EntityXmlDocObj.CreateElement("ISCASESENSITIVE");
                    ISCASESENSITIVENode.InnerText = "NO";
                    FILTERNode.AppendChild(ISCASESENSITIVENode);
                    CollectionIDValueNode = EntityXmlDocObj.CreateElement("EXPRESSIONVALUE");
                    FILTERNode.AppendChild(CollectionIDValueNode);
                    MarkedAsDeletedNode = EntityXmlDocObj.CreateElement("MARKEDASDELETED");
                    MarkedAsDeletedNode.InnerText = "1";
                    CollectionNode.AppendChild(MarkedAsDeletedNode);

                    // The DIGITALASSET entity has the same layout as the collection entity. Its IN
                    // value is also filled in later, and the entity is added to the batch only
                    // when at least one asset ID was found.
                    DigitalAssetNode = EntityXmlDocObj.CreateElement("DIGITALASSET");
                    ((XmlElement)DigitalAssetNode).SetAttribute("AuthorizationRequired", "TRUE");
                    FILTERLISTNode = EntityXmlDocObj.CreateElement("FILTERLIST");
                    DigitalAssetNode.AppendChild(FILTERLISTNode);
                    FILTERNode = EntityXmlDocObj.CreateElement("FILTER");
                    FILTERLISTNode.AppendChild(FILTERNode);
                    EXPRESSIONNode = EntityXmlDocObj.CreateElement("EXPRESSION");
                    EXPRESSIONNode.InnerText = "DIGITALASSETID";
                    FILTERNode.AppendChild(EXPRESSIONNode);
                    OPERATORNode = EntityXmlDocObj.CreateElement("OPERATOR");
                    OPERATORNode.InnerText = "IN";
                    FILTERNode.AppendChild(OPERATORNode);
                    ISCASESENSITIVENode = EntityXmlDocObj.CreateElement("ISCASESENSITIVE");
                    ISCASESENSITIVENode.InnerText = "NO";
                    FILTERNode.AppendChild(ISCASESENSITIVENode);
                    DigitalAssetIDValueNode = EntityXmlDocObj.CreateElement("EXPRESSIONVALUE");
                    FILTERNode.AppendChild(DigitalAssetIDValueNode);
                    MarkedAsDeletedNode = EntityXmlDocObj.CreateElement("MARKEDASDELETED");
                    MarkedAsDeletedNode.InnerText = "1";
                    DigitalAssetNode.AppendChild(MarkedAsDeletedNode);

                    // Both separators start empty and become a comma after the first ID. IDs then
                    // join across all rows into one flat list: assets 7 and 8 under one section
                    // and 9 under another give 7,8,9. Nothing removes duplicates, so an ID linked
                    // to two sections appears twice.
                    strSeparator = "";
                    digitalAssetIDSeparator = "";
                    collectionIDSeparator = "";
                    foreach (XmlNode tempNode in SearchResultNodeList)
                    {
                        // The descendant axis picks up every DIGITALASSETID nested anywhere under
                        // the row's SECTION_DIGITALASSET element.
                        DigitalAssetIDNodeList = tempNode.SelectNodes(@"SECTION_DIGITALASSET/descendant::DIGITALASSETID");
                        foreach (XmlNode SubTempNode in DigitalAssetIDNodeList)
                        {
                            sbDigitalAssetID.AppendFormat("{0}{1}", digitalAssetIDSeparator, SubTempNode.InnerText);
                            digitalAssetIDSeparator = ",";
                        }

                        CollectionIDNodeList = tempNode.SelectNodes(@"SECTION_COLLECTION/descendant::COLLECTIONID");
                        foreach (XmlNode SubTempNode in CollectionIDNodeList)
                        {
                            CollIDCommSeparated.AppendFormat("{0}{1}", collectionIDSeparator, SubTempNode.InnerText);
                            collectionIDSeparator = ",";
                        }

                        // strSectionID is reused here to hold the current row's SECTIONID, because
                        // the search result XML it held before is no longer needed.
                        strSectionID = tempNode.SelectSingleNode(@"SECTIONID").InnerText;
                        // Only the row for the top section itself, whose path equals the input
                        // PATH, gets an assembly association and supplies ASSETCOUNTINPATH. If no
                        // row matches, strAssetCountInPath stays null when passed to
                        // CalculateCount, and no association is queued.
                        if (tempNode.SelectSingleNode(@"PATH").InnerText == ParentSectionPath)
                        {
                            AssemblyNode.SelectSingleNode(@"CONTAINSID").InnerText = strSectionID;

                            // Associate the assembly
                            Welbeza.UniqueID.Read(ref AssemblyID);
                            // A fresh unique ID from Welbeza.UniqueID.Read becomes the assembly's
                            // ID. The RELATION ASSOCIATEINSTANCE operation is queued ahead of the
                            // batch update, so it sits first in the queue XML.
                            AssemblyNode.SelectSingleNode(@"ASSEMBLYID").InnerText = AssemblyID.ToString();
                            OperObj = new Operation(@"RELATION", @"ASSOCIATEINSTANCE");
                            OperObj.AddParameter(@"INPUTXML", AssemblyNode.OuterXml);
                            QMQueueObj.AddOperation(OperObj);
                            strAssetCountInPath = tempNode.SelectSingleNode(@"ASSETCOUNTINPATH").InnerText;
                        }
                    }
                    // CalculateCount derives how much to decrement from the parent path and the
                    // top section's asset count, and may update the shared dictionary passed by
                    // reference. A result of 0 adds no roll-up entry.
                    AssetCountChangeBy = CalculateCount(ParentSectionPath, strAssetCountInPath, "PARENTSECTION", ref strDict_SectionAssetCountInPath);
                    if (AssetCountChangeBy > 0)
                    {
                        // The DECREMENT entry uses the first SECTION_SUBSECTION/SECTION/PATH of
                        // the input node, not ParentSectionPath. If that node is missing, the line
                        // throws and the catch block reports the failure.
                        sbAssetCountXml.AppendFormat(@"<SECTIONCOLLECTION>
                                                       <SECTION>                                                            
                                                            <PATH>{0}</PATH>
                                                            <VALUE>{1}</VALUE>
                                                            <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                       </SECTION>
                                                   </SECTIONCOLLECTION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(SectionNode.SelectSingleNode(@"SECTION_SUBSECTION/SECTION/PATH").InnerText), AssetCountChangeBy.ToString());
                        // PrepareXmlForAssetCountRollUp writes into BatchUpdateInputXML through
                        // its ref argument, so any roll-up content comes before the entity nodes
                        // added below. A non-empty return is treated as failure, and nothing has
                        // been executed yet.
                        filterOutput = PrepareXmlForAssetCountRollUp(sbAssetCountXml.ToString(), ref BatchUpdateInputXML);
                        if (!string.IsNullOrEmpty(filterOutput))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, filterOutput);
                            strRetVal = ALEngineErrorObj.ErrorCollectionXML;
                            return (strRetVal);
                        }
                    }

                    // The gathered asset IDs are wrapped in parentheses for the IN operator, so
                    // 7,8,9 becomes (7,8,9). sb1 is cleared first because it is reused for the
                    // collection list next.
                    if (!string.IsNullOrEmpty(sbDigitalAssetID.ToString()))
                    {
                        sb1.Remove(0, sb1.Length);
                        sb1.AppendFormat("({0})", sbDigitalAssetID.ToString());
                        DigitalAssetIDValueNode.InnerText = sb1.ToString();
                        CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref BatchUpdateInputXML, DigitalAssetNode.OuterXml);
                    }
                    // Collection IDs get the same parenthesised form as asset IDs. The entity is
                    // skipped when no row had a linked collection, so an empty IN list is never
                    // sent.
                    if (!string.IsNullOrEmpty(CollIDCommSeparated.ToString()))
                    {
                        sb1.Remove(0, sb1.Length);
                        sb1.AppendFormat("({0})", CollIDCommSeparated.ToString());
                        CollectionIDValueNode.InnerText = sb1.ToString();
                        CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref BatchUpdateInputXML, CollectionNode.OuterXml);
                    }

                    // The SECTION entity is added in every case, after any asset and collection
                    // entities, so the sections themselves are always part of the batch.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref BatchUpdateInputXML, EntityNode.OuterXml);

                    // The batch update goes into the same queue as the assembly association, so
                    // both are sent to the store through one Execute call.
                    OperObj = new Operation(@"ENTITY", @"BATCHUPDATE");
                    OperObj.AddParameter(@"INPUTXML", BatchUpdateInputXML);
                    QMQueueObj.AddOperation(OperObj);
                    OperationQueueXML = QMQueueObj.Xml;

                    // A new OMInterface is created for the execute call. The queue XML is passed
                    // by reference and may be rewritten by Execute.
                    OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                    // Here any non-null return counts as failure, whereas the earlier checks use
                    // IsNullOrEmpty.
                    filterOutput = OMIObj.Execute(ref OperationQueueXML);
                    if (filterOutput != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, filterOutput);
                        strRetVal = ALEngineErrorObj.ErrorCollectionXML;
                        return (strRetVal);
                    }
                }
            }
            catch (Exception e)
            {
                // filterOutput holds whatever the last step stored, or null if the exception came
                // before any call returned.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, filterOutput);
                // The exception details only go to the tenant's error log. The caller gets the
                // error collection XML, which overwrites strRetVal on the next line.
                strRetVal = ALEngineError.PrepareExceptionXML(e);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strRetVal);
                strRetVal = ALEngineErrorObj.ErrorCollectionXML;
                return (strRetVal);
            }
            // Reached both after a successful execute and when the search returned no rows.
            return null;
        }

        /// <summary>
        /// Returns true when a section with exactly this PATH exists. It also returns true when the
        /// search itself fails, after appending DAMENGINE_SECTION_SECTIONREADFAILED to
        /// ALEngineErrorObj. A caller that needs to tell those two cases apart must inspect the
        /// error object.
        /// </summary>
        private bool SectionAlreadyExists(string SectionPath)
        {
            string filterOutput = null;
            XmlDocument dsXmlObj = null;
            XmlNode sectionNode = null;
            string strSearchResultXML = null;
            try
            {
                // The search skips authorization and facets and is capped at one result sorted by
                // SECTIONID, so the answer depends only on whether any row matches.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.AuthorizationRequired = false;
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = @"SECTIONID";
                SearchObj.SortOrder = @"ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init(@"SECTION", @"ENTITY");

                // The filter compares the whole path for equality, so a path that is only a prefix
                // of another section's path does not count as a match.
                SearchObj.AddFilter(@"PATH", @"EQUALTO", SectionPath, false, @"SECTION");
                SearchObj.AddFields(@"SECTIONID", @"SECTION");
                strSearchResultXML = null;

                // DoSearch returns error text, and the result XML comes back through the ref
                // argument.
                filterOutput = SearchObj.DoSearch(ref strSearchResultXML);
                if (filterOutput != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "SectionAlreadyExists", null, filterOutput);
                    return (true); 
                }
                dsXmlObj = new XmlDocument();
                dsXmlObj.LoadXml(strSearchResultXML);
                // Only the first SECTION row is inspected, and with MaxResultSize at 1 it is the
                // only row requested.
                sectionNode = dsXmlObj.SelectSingleNode(@"SECTIONCOLLECTION/SECTION");
                if (sectionNode != null)
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
            catch (Exception e)
            {
                // Any exception from the search or from XML parsing is passed on to the caller
                // instead of being turned into a return value.
                throw e;
            }
        }
    }
}
