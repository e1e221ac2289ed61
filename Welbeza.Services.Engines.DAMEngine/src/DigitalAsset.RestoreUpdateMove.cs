/*
 * Restores digital assets from the recycle bin, updates an asset's fields, and moves assets into
 * another section, each reporting problems as an error-collection XML string. Restore first checks
 * that the caller is an administrator, then looks up the sections that hold the requested assets.
 * For each section not marked as deleted, it queues operations that detach the assets from the
 * recycle bin and raise the section's asset count, and one batch update clears the assets' deleted
 * flag; assets in deleted sections only add errors. All queued operations run together in one
 * Execute call at the end. Move checks the target section's owner and security policy before
 * passing the asset list to a MOVE catalog job, and the update method delegates to an overload
 * with a fixed permission name.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Text;
using System.Security;
using MEDIAPROCESSORWRAPPERLib;
using Welbeza;
using Welbeza.Framework;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Engines.SubscriptionEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.AuditsEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.MessageBoardEngine;

using Welbeza.Diagnostic;


using BINHEXTRACTLib;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Contains methods pertaining to DigitalAssets.<br />
    /// Methods include:<br />
    /// <li>RestoreDigitalAssets()</li>
    /// <li>UpdateDigitalAsset(string DigitalAssetXML)</li>
    /// </summary>
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// Restores the selected DigitalAssets. 
        /// </summary>
        /// <param name="DigitalAssetIDListXML">The IDs of the digital asset, to be restored.</param>
        /// <returns>An xml conatining the Error Collection, or null, if no errors.</returns>
        public string RestoreDigitalAssets(string DigitalAssetIDListXML)
        {
            string FunctionReturn = null;
            XmlDocument DigitalAssetIDDocument = null;
            // Has two roles: while the ID list is built it is the separator placed before each ID,
            // and afterwards it holds the recycle bin ID used as the container in every
            // disassociate operation.
            string RootIdentificationValue = null;
            XmlNodeList xnl_DAList = null;

            XmlNodeList xnl_SectionIDNodes = null;
            XmlDocument opXmlDoc = null;
            XmlNode XnodeDA = null;
            XmlNode XnodeIsChild = null;
            StringBuilder TargetEntities = null;

            XmlDocument SectionXmlInfo = null;
            // First receives the section search result XML, then is reset and reused both as the
            // separator for the restored-asset ID list and as the flag that at least one asset
            // will be restored.
            string SectionIDS = null;
            StringCollection ParentIDCollection = null;
            StringBuilder strbld_DAIDList = null;
            StringBuilder strbld_Message = null;
            StringBuilder strbld_Tmp = null;
            StringBuilder strbld_FilterValue = null;
            StringBuilder sbuilder_NewQuery = null;
            XmlNode XnodeSectionDocument = null;
            XmlNode XnodeSectionID = null;
            XmlNode XnodeAssetCount = null;
            StringBuilder strbld_DigitalAssetID = null;
            XmlNode Xnode_SectionMarkedAsDeleted = null;
            XmlNode Xnode_HasChild = null;
            XmlNode Xnode_FilterForBatchUpdate = null;
            XmlNode Xnode_ExpressionForBatchUpdateFilter = null;
            string Xml_SectionCount = null;
            // Separator for the parent ID list; it starts empty so the first parent ID gets no
            // leading comma.
            string ParentIDSeparator = null;
            Int16 Int16_MarkedAsDeleted = 0;
            bool IsValidUser = false;
            XmlNodeList XnodeList_DAList;
            try
            {
                // Collects every operation built below so that all of them run in the single
                // Execute call at the end, after the section search has finished.
                QMQueueObj = new OperationQueue(true);
                ParentIDCollection = new StringCollection();
                strbld_Message = new StringBuilder();
                strdict_AdditionalInfo = new StringDictionary();
                sbuilder_NewQuery = new StringBuilder(1000);

                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                strbld_Tmp = new StringBuilder(100);
                TargetEntities = new StringBuilder(1000);
                strbld_DigitalAssetID = new StringBuilder(1000);
                strbld_FilterValue = new StringBuilder(1000);

                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                //Check whether the user belongs to the Administrator group.
                if ((ErrorXML = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref IsValidUser)) != null)
                {
                    // A failure of the admin check itself is reported under a different error code
                    // from a plain non-admin result, so callers can tell the two cases apart.
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTOREDIGITALASSETS_CHECK_WHETHER_USER_IS_ADMIN_FAILED", this.GetType().ToString(), "RestoreDigitalAssets", null, ErrorXML);
                    return (ALEngineErrorObj.ErrorCollectionXML);
                }

                // IsValidUser is filled through the ref argument of the check above and stays
                // false unless that check sets it.
                if (IsValidUser == false)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_RESTOREDIGITALASSETS_USER_NOT_ADMIN_OR_IN_ADMINISTATOR_GROUP", this.GetType().ToString(), "RestoreDigitalAssets", null, null);
                    return (ALEngineErrorObj.ErrorCollectionXML);
                }

                DigitalAssetIDDocument = new XmlDocument();
                // Malformed input XML throws here, and the catch block turns the exception into
                // the returned error collection.
                DigitalAssetIDDocument.LoadXml(DigitalAssetIDListXML);

                // Get the list of nodes <DIGITALASSETID>xx</DIGITALASSETID>
                xnl_DAList = DigitalAssetIDDocument.SelectNodes(@"DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                strbld_DAIDList = new StringBuilder();
                // The list is wrapped in parentheses because it is placed as the value of an IN
                // filter in the search XML.
                strbld_DAIDList.Append("(");

                // Loop throught the DA list.
                foreach (XmlNode CurrentNode in xnl_DAList)
                {
                    // Append DA ID list in the format (20605,49324,....)
                    strbld_DAIDList.AppendFormat("{0}{1}", RootIdentificationValue, SecurityElement.Escape(CurrentNode.InnerText));
                    // On the first pass the separator is null, which AppendFormat writes as
                    // nothing, so IDs 20605 and 49324 become "(20605,49324)" with no leading
                    // comma. The IDs are XML-escaped because the list is pasted straight into the
                    // search XML string.
                    RootIdentificationValue = ",";
                }
                strbld_DAIDList.Append(")");

                //Append recyclebinID , where clause in expressin and get the section info.
                RootIdentificationValue = DigitalAssetIDDocument.DocumentElement.GetAttribute("RECYCLEBINID");

                // GetAttribute returns an empty string when RECYCLEBINID is absent, which triggers
                // the lookup further down. The ID list fills both {4} slots: the outer filter
                // selects only sections that relate to the requested assets, and the relationship
                // filter lists under each section only the requested assets, not every asset in
                // it.
                sbuilder_NewQuery.AppendFormat(@"<SEARCH>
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
                                                                <EXPRESSION>
					                                                <FIELDNAME>ISCHILD</FIELDNAME>
					                                                <ALIAS>ISCHILD</ALIAS>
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
				                                                <FIELDNAME>MARKEDASDELETED</FIELDNAME>
				                                                <ALIAS>MARKEDASDELETED</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>",TenantName, Language, UserID.ToString(), SessionID.ToString(), strbld_DAIDList.ToString());

                // SectionIDS receives XML shaped as SECTIONCOLLECTION/SECTION elements, each with
                // nested SECTION_DIGITALASSET/DIGITALASSET children, which is the layout the XPath
                // queries below rely on.
                ErrorXML = OMIObj.GetHierarchialData(sbuilder_NewQuery.ToString(), ref SectionIDS);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "RestoreDigitalAssets", null, ErrorXML);
                    FunctionReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return (FunctionReturn);
                }

                // The recycle bin ID is fetched only when the input did not carry it; on failure
                // the raw error XML is returned as-is rather than being added to the error
                // collection.
                if (string.IsNullOrEmpty(RootIdentificationValue))
                {
                    // Get the recycleBin ID.

                    ErrorXML = CommonFunctionsObj.GetRecycleBinID(ref RootIdentificationValue);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        return ErrorXML;
                    }
                }
                // The search result is parsed here, before SectionIDS is reset and reused further
                // down.
                SectionXmlInfo = new XmlDocument();
                opXmlDoc = new XmlDocument();
                SectionXmlInfo.LoadXml(SectionIDS);
                xnl_SectionIDNodes = SectionXmlInfo.SelectNodes(@"SECTIONCOLLECTION/SECTION");

                // A single DIGITALASSET node is built once and serialized up to two times: first
                // for the restored assets, then, after its filter and fields change, for the
                // parent assets.
                XnodeDA = opXmlDoc.CreateElement("DIGITALASSET"); 
                ((XmlElement)XnodeDA).SetAttribute("ForbidPartialBatchUpdate", "true");
                ((XmlElement)XnodeDA).SetAttribute("AuthorizationRequired", "TRUE");

                // Create OperationXml to update(Mark DA as available) the DAs
                //<DIGITALASSET ForbidPartialBatchUpdate="true" AuthorizationRequired="TRUE">
                //  <FILTERLIST>
                //    <FILTER>
                //      <EXPRESSION>DIGITALASSETID</EXPRESSION>
                //      <OPERATOR>IN</OPERATOR>
                //      <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                //      <EXPRESSIONVALUE>(xx,xx,...)</EXPRESSIONVALUE>
                //    </FILTER>
                //  </FILTERLIST>
                //  <MARKEDASDELETED>0</MARKEDASDELETED>
                //</DIGITALASSET>
                Xnode_FilterForBatchUpdate = opXmlDoc.CreateElement("FILTERLIST");
                XmlNode Xnode_Filter = opXmlDoc.CreateElement("FILTER");
                Xnode_FilterForBatchUpdate.AppendChild(Xnode_Filter);
                XmlNode Xnode_Expression = opXmlDoc.CreateElement("EXPRESSION");
                Xnode_Expression.InnerText = "DIGITALASSETID";
                Xnode_Filter.AppendChild(Xnode_Expression);
                Xnode_Expression = opXmlDoc.CreateElement("OPERATOR");
                Xnode_Expression.InnerText = "IN";
                Xnode_Filter.AppendChild(Xnode_Expression);
                Xnode_Expression = opXmlDoc.CreateElement("ISCASESENSITIVE");
                Xnode_Expression.InnerText = "NO";
                Xnode_Filter.AppendChild(Xnode_Expression);
                // A reference to the empty EXPRESSIONVALUE is kept so the ID list can be filled in
                // later, once every section has been seen.
                Xnode_ExpressionForBatchUpdateFilter = opXmlDoc.CreateElement("EXPRESSIONVALUE");
                Xnode_Filter.AppendChild(Xnode_ExpressionForBatchUpdateFilter);

                // Setting MARKEDASDELETED to 0 is what actually restores the assets in the batch
                // update.
                Xnode_SectionMarkedAsDeleted = opXmlDoc.CreateElement("MARKEDASDELETED");
                Xnode_SectionMarkedAsDeleted.InnerText = "0";

                XnodeDA.AppendChild(Xnode_FilterForBatchUpdate);
                XnodeDA.AppendChild(Xnode_SectionMarkedAsDeleted);
                // Create OperationXml to update Asset Count on Section.
                //<SECTION MODIFIED="TRUE"> 
                //  <SECTIONID>XXXXX</SECTIONID>
                //  <ASSETCOUNTINSECTION>ASSETCOUNTINSECTION+XXX</ASSETCOUNTINSECTION>
                //</SECTION>
                XnodeSectionDocument = SectionXmlInfo.CreateElement("SECTION");
                ((XmlElement)XnodeSectionDocument).SetAttribute("MODIFIED","TRUE");
                // One SECTION template is reused for every section; this works because its
                // OuterXml is captured as a string for each queued update before the next pass
                // overwrites SECTIONID and ASSETCOUNTINSECTION.
                XnodeSectionID = SectionXmlInfo.CreateElement("SECTIONID");
                XnodeAssetCount = SectionXmlInfo.CreateElement("ASSETCOUNTINSECTION");
                XnodeSectionDocument.AppendChild(XnodeSectionID);
                XnodeSectionDocument.AppendChild(XnodeAssetCount);
                // From here SectionIDS stays empty until the first asset in a non-deleted section
                // is found, and the batch update is added only if that happens.
                SectionIDS = "";
                ParentIDSeparator = "";
                // TargetEntities collects one INCREMENT entry per non-deleted section, which
                // becomes the input for the asset-count roll-up.
                TargetEntities.Append("<SECTIONCOLLECTION>");
                foreach (XmlNode CurrentNode in xnl_SectionIDNodes)
                {
                    // If MARKEDASDELETED is not a valid Int16, TryParse leaves the value at 0, so
                    // the section is treated as not deleted.
                    Int16.TryParse(CurrentNode.SelectSingleNode("MARKEDASDELETED").InnerText, out Int16_MarkedAsDeleted);
                    if (Int16_MarkedAsDeleted > 0)
                    {
                        // If Section is marked as deleted then get list of WelbeZaIDs 
                        // belonging to that section and then log and error in the
                        // error collection.

                        // Get the DigitalAsset Selected Node list
                        XnodeList_DAList = CurrentNode.SelectNodes(@"SECTION_DIGITALASSET/DIGITALASSET");
                        foreach (XmlNode XnodeDigitalAsset in XnodeList_DAList)
                        {
                            // The shared builder is emptied for each asset so each message holds
                            // only that asset's name and section path.
                            strbld_Message.Remove(0, strbld_Message.Length);
                            strbld_Message.AppendFormat("Unable to restore DigitalAsset: {0}.Section: {1} is marked as deleted.",
                                XnodeDigitalAsset.SelectSingleNode(@"NAME").InnerText,
                                CurrentNode.SelectSingleNode(@"PATH").InnerText);

                            // This must be called before AppendError, because the error reads this
                            // asset's details back through
                            // CommonFunctionsObj.ExtraInformationNode.
                            CommonFunctionsObj.FormExtraInformationNode(XnodeDigitalAsset.SelectSingleNode(@"DIGITALASSETID").InnerText,
                                XnodeDigitalAsset.SelectSingleNode(@"NAME").InnerText,
                                strbld_Message.ToString());

                            // The dictionary is cleared because StringDictionary.Add throws when a
                            // key already exists, and the same two keys are added for every asset.
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", XnodeDigitalAsset.SelectSingleNode(@"NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", CurrentNode.SelectSingleNode(@"PATH").InnerText);

                            // These errors only collect; the loop goes on with the other sections,
                            // and the final return carries them next to any restores that
                            // succeeded.
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_RESTORE_SECTIONMARKEDASDELETED",
                                this.GetType().ToString(), "RestoreDigitalAssets", CommonFunctionsObj.ExtraInformationNode,
                                strdict_AdditionalInfo, null, null);
                        }
                    }
                    else
                    {
                        // If Section is not marked as deleted the mark the DA node as availble
                        // add opertion to Rollup the asset count on Node.

                        // Get the DigitalAsset Selected Node list
                        XnodeList_DAList = CurrentNode.SelectNodes(@"SECTION_DIGITALASSET/DIGITALASSET");

                        // Loop with DigitalAsset Selected Node list
                        foreach (XmlNode XnodeDigitalAsset in XnodeList_DAList)
                        {
                            // The builder collects the IDs of
                            // the assets being restored, for example "20605,49324". The batch
                            // filter uses this list.
                            strbld_DigitalAssetID.AppendFormat("{0}{1}", SectionIDS, XnodeDigitalAsset.SelectSingleNode(@"DIGITALASSETID").InnerText);
                            // After the first ID the separator becomes a comma, and the non-empty
                            // value also marks that something is being restored.
                            SectionIDS = ",";

                            //Add Operation to Dis-Associate the child item from the recycle bin.
                            OperObj = new Operation("RELATION", "DISASSOCIATEINSTANCEEX");
                            // RootIdentificationValue now holds the recycle bin ID, taken from the
                            // input attribute or from the lookup, as the container the asset is
                            // detached from.
                            OperObj.AddParameter("CONTAINERID", RootIdentificationValue);
                            OperObj.AddParameter("CONTAINSID", XnodeDigitalAsset.SelectSingleNode("DIGITALASSETID").InnerText);
                            OperObj.AddParameter("RELATIONSHIPNAME", "RECYCLEBIN_DIGITALASSET");
                            QMQueueObj.AddOperation(OperObj);

                            // The XPath matches only when the ISCHILD text equals 1; when ISCHILD
                            // is missing or has any other value, no parent lookup is made.
                            if (XnodeDigitalAsset.SelectSingleNode(@"ISCHILD[text()=1]") != null)
                            {
                                XnodeIsChild = XnodeDigitalAsset.SelectSingleNode(@"DIGITALASSETID");
                                // The helper fills ParentIDCollection through the ref argument,
                                // and those IDs later become the filter of the HASCHILDS batch
                                // update.
                                GetParentOnlyIfHasChildSetToFalse(XnodeIsChild.InnerText, ref ParentIDCollection);
                            }
                        }
                        // ParentIDCollection is not cleared between sections, so the IDs it holds
                        // at this point are appended to the filter value for each section that is
                        // processed.
                        if (ParentIDCollection.Count > 0)
                        {
                            foreach (string s in ParentIDCollection)
                            {
                                // ParentIDSeparator is never reset between folders, so the parent IDs
                                // from all folders end up in one comma-separated list.
                                strbld_FilterValue.AppendFormat(@"{0}{1}", ParentIDSeparator, s);
                                ParentIDSeparator = ",";
                            }
                        }
                        // The count is an expression relative to the stored value, not a fixed
                        // number: a section with 3 restored assets gets "ASSETCOUNTINSECTION+3".
                        strbld_Tmp.Remove(0, strbld_Tmp.Length);
                        strbld_Tmp.AppendFormat(@"ASSETCOUNTINSECTION+{0}", XnodeList_DAList.Count);
                        XnodeSectionID.InnerText = CurrentNode.SelectSingleNode(@"SECTIONID").InnerText;
                        XnodeAssetCount.InnerText = strbld_Tmp.ToString();

                        // Add update operation to update asset count on Section.
                        OperObj = new Operation("ENTITY", "UPDATE");
                        // OuterXml turns the shared template into a string now, so later edits to
                        // the template do not alter this queued update.
                        OperObj.AddParameter("INPUTXML", XnodeSectionDocument.OuterXml);
                        QMQueueObj.AddOperation(OperObj);

                        // The section path goes through TrimAndReplaceSpecialChars before it is
                        // placed in the roll-up XML, and VALUE is the same asset count used in the
                        // increment above.
                        TargetEntities.AppendFormat(@"<SECTION>                                                            
                                                    <PATH>{0}</PATH>
                                                    <VALUE>{1}</VALUE>
                                                    <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>
                                                </SECTION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(CurrentNode.SelectSingleNode(@"PATH").InnerText), XnodeList_DAList.Count);
                    }
                }
                // The collection is closed even when no section was processed, so the roll-up
                // input is always well-formed XML.
                TargetEntities.Append("</SECTIONCOLLECTION>");

                // Append DA nodes to bulk update input xml only if any DigitalAsset is to be restored
                if (!string.IsNullOrEmpty(SectionIDS))
                {
                    // The roll-up output Xml_SectionCount becomes the batch update input, and the
                    // DIGITALASSET nodes are then added to it.
                    ErrorXML = SectionObj.PrepareXmlForAssetCountRollUp(TargetEntities.ToString(), ref Xml_SectionCount);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreDigitalAssets", null, ErrorXML);
                        FunctionReturn = ALEngineErrorObj.ErrorCollectionXML;
                        return (FunctionReturn);
                    }
                    // For example, restored IDs 20605 and 49324 give the filter value
                    // "(20605,49324)".
                    strbld_Tmp.Remove(0, strbld_Tmp.Length);
                    strbld_Tmp.AppendFormat("({0})", strbld_DigitalAssetID.ToString());
                    Xnode_ExpressionForBatchUpdateFilter.InnerText = strbld_Tmp.ToString();
                    // The node is added while it still holds MARKEDASDELETED=0 and the restored
                    // IDs, before the block below edits it; the two steps must stay in this order.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref Xml_SectionCount, XnodeDA.OuterXml);

                    // This stays empty when none of the restored assets were children or the
                    // helper added no parent IDs, and in that case no parent update is added.
                    if (!string.IsNullOrEmpty(strbld_FilterValue.ToString()))
                    {
                        Xnode_HasChild = opXmlDoc.CreateElement("HASCHILDS");
                        Xnode_HasChild.InnerText = "1";
                        XnodeDA.AppendChild(Xnode_HasChild);
                        // MARKEDASDELETED is removed so the second node sets only HASCHILDS=1 on
                        // the parents; left in place, it would also write 0 into their deleted
                        // flag.
                        XnodeDA.RemoveChild(Xnode_SectionMarkedAsDeleted);
                        strbld_Tmp.Remove(0, strbld_Tmp.Length);

                        strbld_Tmp.AppendFormat("({0})", strbld_FilterValue.ToString());
                        Xnode_ExpressionForBatchUpdateFilter.InnerText = strbld_Tmp.ToString();
                        CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref Xml_SectionCount, XnodeDA.OuterXml);
                    }
                    // The batch update is queued after every per-section disassociate and count
                    // update, so it is the last queued operation.
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", Xml_SectionCount);
                    QMQueueObj.AddOperation(OperObj);
                }

                // Execute the queued operations to update the digital assets.

                OperationXML = QMQueueObj.Xml;
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // Every queued operation runs in this one call; OperationXML is passed by ref, and
                // any returned error XML means the restore is reported as failed.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreDigitalAssets", null, ErrorXML);
                    FunctionReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return (FunctionReturn);
                }
                // On success the result is whatever the collection holds, including any errors for
                // assets in deleted sections.
                return (ALEngineErrorObj.ErrorCollectionXML);
            }
            catch (Exception e)
            {
                // ErrorXML may still hold the result of an earlier step, and it is passed along as
                // the inner error.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASAVAILABLEFAILED", this.GetType().ToString(), "RestoreDigitalAssets", null, ErrorXML);
                // The exception detail is only logged; the caller receives the error collection,
                // which the next lines return.
                FunctionReturn = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, FunctionReturn);
                FunctionReturn = ALEngineErrorObj.ErrorCollectionXML;
                return (FunctionReturn);
            }
        }

        /// <summary>
        /// Updates the fields of the Digital Asset.
        /// </summary>
        /// <param name="DigitalAssetXML">The Digital Asset XML containing updated values of the fields.</param>
        /// <returns>An xml conatining the Error Collection, or null, if no errors.</returns>
        public string UpdateDigitalAsset(string DigitalAssetXML)
        {
            string FunctionReturn = null;
            try
            {
                // The overload receives "DW_EDITSI_PERMISSION" as its second argument, and its
                // result is returned unchanged.
                FunctionReturn = UpdateDigitalAsset(DigitalAssetXML, "DW_EDITSI_PERMISSION");
            }
            catch (Exception e)
            {
                // Unlike the restore handler, this passes the exception object itself to
                // AppendError.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED", this.GetType().ToString(), "UpdateDigitalAsset", e, null);
                FunctionReturn = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, FunctionReturn);
                FunctionReturn = ALEngineErrorObj.ErrorCollectionXML;
                return (FunctionReturn);
            }
            return (FunctionReturn);
        }

        /// <summary>
        /// Moves the selected Digital Assets to the selected target Section.
        /// </summary>
        /// <param name="TargetSectionID">The ID of the target section.</param>
        /// <param name="DigitalAssetIDListXML">The IDs of the DigitalAsset, to be moved.</param>
        /// <returns>An xml conatining the Error Collection, or null, if no errors.</returns>
        public string Move(ulong TargetSectionID, string DigitalAssetIDListXML)
        {
            string FunctionReturn = null;
            string SearchResult = null;
            XmlDocument TargetSectionInfoXMLDocument = null;
            string TargetSectionPath = null;
            string VaultID = null;
            XmlNode SecurityPolicy = null;
            XmlNode OwnerID = null;
            ALEngineError clsALEngineError = null;
            string MoveContentsXML = null;
            bool PartialMovePossible = false;

            try
            {
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // Move records its errors on this local object instead of the shared
                // ALEngineErrorObj, so the collection it returns holds only this call's errors.
                clsALEngineError = new ALEngineError();

                // Get target section details. 
                SearchObj = new SearchHelper(this.UserID, this.Language, this.TenantName);
                // The search is limited to one row, filtered on SECTIONID equal to the target ID,
                // because only the target section's details are needed.
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "EQUALTO", TargetSectionID.ToString(), false, "SECTION");
                SearchObj.AddFields("PATH", "SECTION");
                // The whole related security policy entity is requested because its POLICYDETAILS
                // are read for the permission check below.
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchResult = null;
                // SearchResult is filled through the ref argument, and a non-null ErrorXML stops
                // the move before any parsing.
                ErrorXML = SearchObj.DoSearch(ref SearchResult);
                if (ErrorXML != null)
                {
                    clsALEngineError.AppendError("DAMENGINE_DIGITALASSET_TARGETSECTIONREADFAILED", this.GetType().ToString(), "Move", null, ErrorXML);
                    FunctionReturn = clsALEngineError.ErrorCollectionXML;
                    return (FunctionReturn);
                }

                TargetSectionInfoXMLDocument = new XmlDocument();
                TargetSectionInfoXMLDocument.LoadXml(SearchResult);

                // If no section matches, these nodes are absent and reading InnerText throws,
                // which the catch block reports as a move failure.
                TargetSectionPath = TargetSectionInfoXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/PATH").InnerText;
                VaultID = TargetSectionInfoXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_VAULT/VAULT/VAULTID").InnerText;
                // The policy and owner are kept as nodes, not text, so the checks below can test
                // whether each is present.
                SecurityPolicy = TargetSectionInfoXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                OwnerID = TargetSectionInfoXMLDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

                // The checks run in a fixed order: the owner must exist, then the security policy,
                // and only then is the permission tested; each failure returns its own error code.
                if (OwnerID != null)
                {
                    if (SecurityPolicy != null)
                    {
                        // The check uses the target section's owner ID, the policy details XML and
                        // "DW_CREATE_PERMISSION"; if access is not allowed, the move stops before
                        // any job is created.
                        if (!(SectionObj.IsAccessAllowed(OwnerID.InnerText, SecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION")))
                        {
                            clsALEngineError.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", this.GetType().ToString(), "Move", null, null);
                            FunctionReturn = clsALEngineError.ErrorCollectionXML;
                            return (FunctionReturn);
                        }
                    }
                    else
                    {
                        clsALEngineError.AppendError("DAMENGINE_DIGITALASSET_TARGETSECTIONSECURITYPOLICYNOTFOUND", this.GetType().ToString(), "Move", null, null);
                        FunctionReturn = clsALEngineError.ErrorCollectionXML;
                        return (FunctionReturn);
                    }
                }
                else
                {
                    clsALEngineError.AppendError("DAMENGINE_DIGITALASSET_TARGETSECTIONOWNERNOTFOUND", this.GetType().ToString(), "Move", null, null);
                    FunctionReturn = clsALEngineError.ErrorCollectionXML;
                    return (FunctionReturn);
                }

                // The assets go into a MOVE catalog job, as a cart's contents do, which the
                // COPY_MOVE queue's processor runs.
                MoveContentsXML = "<CARTCONTENTS>" + DigitalAssetIDListXML + "</CARTCONTENTS>";
                // The wrapped list is passed by ref together with MOVE and the target section ID,
                // and PartialMovePossible is also filled through its ref argument.
                ErrorXML = SectionObj.Stamp_Copy_Move_CatalogJob(Section.JobType.MOVE, null, TargetSectionID, ref MoveContentsXML, true, ref PartialMovePossible);
                if (ErrorXML != null)
                {
                    clsALEngineError.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "Move", null, ErrorXML);
                    FunctionReturn = clsALEngineError.ErrorCollectionXML;
                    return (FunctionReturn);
                }
            }
            catch (Exception ex)
            {
                // The exception is recorded on the local error object, so the collection returned
                // below holds it.
                clsALEngineError.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "Move", ex, null);
                FunctionReturn = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, FunctionReturn);
                FunctionReturn = clsALEngineError.ErrorCollectionXML;
                return (FunctionReturn);
            }
            // Reached only when every check passed and the job call returned no error.
            return (clsALEngineError.ErrorCollectionXML);
        }
    }
}
