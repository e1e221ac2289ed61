/*
 * Implements four digital-asset operations, each of which turns an XML request or a pair of ids
 * into hand-built XML and sends it to the object layer. Freeze and UnFreeze run one update per
 * listed asset. ChangeDigitalAssetOwner swaps the owner relation in a single queued execution.
 * IncrementDownloadCounts checks each related section's owner and security policy, then raises the
 * download count of assets that pass in one batch update. Per-item failures are appended to the
 * shared ALEngineErrorObj and processing goes on. The methods overwrite instance members such as
 * ErrorXML, OperObj, QMQueueObj, OMIObj and SearchObj as they run, so one call can see values
 * another left behind.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.Text;
using Welbeza.Framework;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        /// <summary>
        /// Sets ISFROZEN to 1, FROZENON to the current date and the FROZENBY relation to the
        /// calling user for every DIGITALASSETID under DIGITALASSETCOLLECTION/DIGITALASSET. One
        /// template document is built once, and each asset is sent to UpdateDigitalAsset as a
        /// separate call. The result is the ALEngineErrorObj collection, holding one entry per
        /// asset whose update returned error XML.
        /// </summary>
        public string Freeze(string DigitalAssetIDListXML)
        {
            String StrReturn = null;
            XmlDocument InputXML = null;
            XmlNodeList ltDigitalAsset = null;
            string DigitalAssetXML = null;

            XmlDocument DigitalAssetUpdateDoc = null;
            XmlNode nodeDigitalAsset = null;
            XmlNode nodeDigitalAssetID = null;
            XmlNode nodeISFROZEN = null;
            XmlNode nodeFROZENON = null;
            XmlNode nodeFROZENBY = null;
            try
            {
                // The template root carries MODIFY="TRUE"; its children are filled once here,
                // except the id, which is rewritten per asset inside the loop.
                DigitalAssetUpdateDoc = new XmlDocument();
                nodeDigitalAsset = DigitalAssetUpdateDoc.CreateElement("DIGITALASSET");
                ((XmlElement)nodeDigitalAsset).SetAttribute("MODIFY", "TRUE");
                DigitalAssetUpdateDoc.AppendChild(nodeDigitalAsset);

                nodeDigitalAssetID = DigitalAssetUpdateDoc.CreateElement("DIGITALASSETID");

                // FROZENBY is marked TYPE="RELATION" and holds the caller's UserID, so each frozen
                // asset is linked to whoever froze it.
                nodeFROZENBY = DigitalAssetUpdateDoc.CreateElement("DIGITALASSET_FROZENBY");
                ((XmlElement)nodeFROZENBY).SetAttribute("TYPE", "RELATION");
                nodeFROZENBY.InnerText = base.UserID.ToString();
                nodeDigitalAsset.AppendChild(nodeFROZENBY);

                nodeISFROZEN = DigitalAssetUpdateDoc.CreateElement("ISFROZEN");
                nodeFROZENON = DigitalAssetUpdateDoc.CreateElement("FROZENON");
                // GetCurrentDateNode is assigned as InnerXml, so it must return a well-formed
                // fragment. Because it is read once before the loop, every asset frozen in one
                // call gets the same FROZENON value.
                nodeFROZENON.InnerXml = CommonFunctions.GetCurrentDateNode();
                nodeDigitalAsset.AppendChild(nodeFROZENON);

                nodeISFROZEN.InnerText = "1";
                // The template's children end up in the order FROZENBY, FROZENON, DIGITALASSETID,
                // ISFROZEN. DIGITALASSETID is appended while still empty and gets its text inside
                // the loop.
                nodeDigitalAsset.AppendChild(nodeDigitalAssetID);
                nodeDigitalAsset.AppendChild(nodeISFROZEN);
                InputXML = new XmlDocument();
                // Malformed input XML throws here and is reported by the catch block, before any
                // asset has been touched.
                InputXML.LoadXml(DigitalAssetIDListXML);

                // The path is anchored at the document root, so input with any other root element
                // yields an empty list. In that case no update is made and only the existing error
                // collection is returned.
                ltDigitalAsset = InputXML.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                foreach (XmlNode ObjNode in ltDigitalAsset)
                {
                    // Only the shared id node's text changes on each pass, so the string
                    // serialised next carries just the current id. For example, ids 101 and 102
                    // produce two UpdateDigitalAsset calls, one with 101 and one with 102.
                    nodeDigitalAssetID.InnerText = ObjNode.InnerText;
                    DigitalAssetXML = DigitalAssetUpdateDoc.InnerXml;
                    // The update runs under the DW_MODIFY_PERMISSION check. A non-null result
                    // marks that asset as failed, but the loop carries on with the next id.
                    ErrorXML = UpdateDigitalAsset(DigitalAssetXML, "DW_MODIFY_PERMISSION");
                    if (ErrorXML != null)
                    {
                        // FormExtraInformationNode fills CommonFunctionsObj.ExtraInformationNode
                        // with the failing id, and AppendError reads that node on the next line.
                        // The two calls must stay in this order.
                        CommonFunctionsObj.FormExtraInformationNode(ObjNode.InnerText, null, null);
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETFREEZEFAILED", base.GetType().ToString(), "Freeze", CommonFunctionsObj.ExtraInformationNode, null, ErrorXML);
                    }

                    
                }

            }
            catch (Exception ex)
            {
                // The exception is turned into XML, logged under the tenant and appended to the
                // collection. Errors already recorded for earlier assets stay in the returned XML.
                StrReturn = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, StrReturn);
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_FREEZEDIGITALASSETSFAILED", base.GetType().ToString(), "Freeze", ex, null);
                StrReturn = ALEngineErrorObj.ErrorCollectionXML;
                return StrReturn;
            }

            // Reaching this point means no exception was thrown; per-asset failures appear only
            // inside this collection.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Clears the frozen state of each listed asset in two steps. First UpdateDigitalAsset sets
        /// ISFROZEN to 0. Only if that succeeds is every DIGITALASSET_FROZENBY relation held by the
        /// asset removed through an OMInterface execution. Either failing step appends the same
        /// DIGITALASSETUNFREEZEFAILED code for that asset.
        /// </summary>
        public string UnFreeze(string DigitalAssetIDListXML)
        {
            String StrReturn = null;
            XmlDocument InputXML = null;
            XmlNodeList ltDigitalAsset = null;
            string DigitalAssetXML = null;

            XmlDocument DigitalAssetUpdateDoc = null;
            XmlNode nodeDigitalAsset = null;
            XmlNode nodeDigitalAssetID = null;
            XmlNode nodeISFROZEN = null;
            try
            {
                DigitalAssetUpdateDoc = new XmlDocument();
                // One OMInterface is created before the loop and reused for every asset's relation
                // removal.
                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);
                nodeDigitalAsset = DigitalAssetUpdateDoc.CreateElement("DIGITALASSET");
                ((XmlElement)nodeDigitalAsset).SetAttribute("MODIFIED", "TRUE");
                DigitalAssetUpdateDoc.AppendChild(nodeDigitalAsset);
                nodeDigitalAssetID = DigitalAssetUpdateDoc.CreateElement("DIGITALASSETID");
                nodeISFROZEN = DigitalAssetUpdateDoc.CreateElement("ISFROZEN");
                nodeISFROZEN.InnerText = "0";
                nodeDigitalAsset.AppendChild(nodeDigitalAssetID);
                nodeDigitalAsset.AppendChild(nodeISFROZEN);
                InputXML = new XmlDocument();
                InputXML.LoadXml(DigitalAssetIDListXML);
                // Same input contract as Freeze: ids are read from
                // DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID, and any other root leaves
                // the list empty.
                ltDigitalAsset = InputXML.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                foreach (XmlNode ObjNode in ltDigitalAsset)
                {
                    nodeDigitalAssetID.InnerText = ObjNode.InnerText;
                    DigitalAssetXML = DigitalAssetUpdateDoc.InnerXml;
                    // ErrorXML is overwritten by this update and again by the relation step below,
                    // so each check sees only the result of its own step.
                    ErrorXML = UpdateDigitalAsset(DigitalAssetXML, "DW_MODIFY_PERMISSION");
                    if (ErrorXML != null)
                    {
                        CommonFunctionsObj.FormExtraInformationNode(ObjNode.InnerText, null, null);
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUNFREEZEFAILED", base.GetType().ToString(), "UnFreeze", CommonFunctionsObj.ExtraInformationNode, null, ErrorXML);
                    }
                    else
                    {
                        // The asset is named as the container (ISCONTAINER TRUE, ISCONTAINS FALSE)
                        // of its DIGITALASSET_FROZENBY relations, so those relations are removed
                        // from the asset's side.
                        OperObj = new Operation("RELATION", "DISASSOCIATEALLINSTANCESEX");
                        OperObj.AddParameter("OBJECTID", ObjNode.InnerText);
                        OperObj.AddParameter("OBJECTTYPE", "ENTITY");
                        OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_FROZENBY");
                        OperObj.AddParameter("ISCONTAINER", "TRUE");
                        OperObj.AddParameter("ISCONTAINS", "FALSE");

                        // QMQueueObj is recreated for each asset, so each execution carries only
                        // this asset's operation.
                        QMQueueObj = new OperationQueue(true);
                        QMQueueObj.AddOperation(OperObj);

                        OperationXML = QMQueueObj.Xml;
                        // Execute takes OperationXML by ref. A failure here is reported after the
                        // ISFROZEN update has already been applied, so that asset can end up
                        // unfrozen while still linked to the user who froze it.
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        if (ErrorXML != null)
                        {
                            CommonFunctionsObj.FormExtraInformationNode(ObjNode.InnerText, null, null);
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUNFREEZEFAILED", base.GetType().ToString(), "UnFreeze", CommonFunctionsObj.ExtraInformationNode, null, ErrorXML);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
               // Same handling as in Freeze: the exception is logged, appended and returned
               // together with any per-asset errors gathered so far.
               StrReturn = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, StrReturn);
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UNFREEZEDIGITALASSETSFAILED", base.GetType().ToString(), "UnFreeze", ex, null);
                StrReturn = ALEngineErrorObj.ErrorCollectionXML;
                return StrReturn;
            }

            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Replaces the DIGITALASSET_OWNER relation of one asset, and only an admin may do so. The
        /// method reads the current owner through a search and fetches the relation's type ids. It
        /// then queues removal of the old link followed by creation of a new ASSEMBLY link to
        /// OwnerID, and runs both in one Execute. It returns null on success and error-collection
        /// XML on any failure.
        /// </summary>
        public string ChangeDigitalAssetOwner(ulong DigitalAssetID, ulong OwnerID)
        {
            String strReturn = null;
            string strSearchResult = null;
            XmlDocument SearchXML = null;
            XmlNode OwnerIDNode = null;
            string OldOwnerID = null;
            string strRelationType = null;
            XmlDocument RelationDoc = null;
            XmlNode RelationNode = null;
            XmlDocument DataXML = null;
            XmlNode ContainerNode = null;
            ulong ulngUID = 0;

            try
            {
                // This check runs before ALEngineErrorObj is replaced, so the rejection is
                // appended to whatever collection the instance already holds. It is passed the
                // ErrorXML value left from earlier work.
                if (IsUserAdmin != true)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_USERNOTADMIN", base.GetType().ToString(),"ChangeDigitalAssetOwner",null,ErrorXML);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return strReturn;
                }

                // A fresh collection from here on means the errors returned below belong to this
                // call only.
                ALEngineErrorObj = new ALEngineError();
                SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;

                // An EQUALTO filter on the id with one result at most; only the owner's USERID is
                // fetched, through the DIGITALASSET_OWNER relation.
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID.ToString(), false, "DIGITALASSET");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_OWNER");

                // On failure strSearchResult is cleared and the method returns at once, so no
                // relation is changed.
                ErrorXML = SearchObj.DoSearch(ref strSearchResult);

                if (ErrorXML != null)
                {
                    strSearchResult = null;
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED", base.GetType().ToString(), "ChangeDigitalAssetOwner", null, ErrorXML);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return strReturn;
                }

                SearchXML = new XmlDocument();
                SearchXML.LoadXml(strSearchResult);

                OwnerIDNode = SearchXML.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_OWNER/USER/USERID");

                // If the asset is not found or has no owner, SelectSingleNode returns null and
                // reading InnerText throws. That ends in the catch block with
                // CHANGEDIGITALASSETOWNERFAILED.
                OldOwnerID = OwnerIDNode.InnerText;

                QMQueueObj = new OperationQueue(false);
                // READRELATIONSHIPBYNAME returns the type metadata for DIGITALASSET_OWNER, which
                // is needed to fill the new ASSEMBLY record.
                OperObj = new Operation("RELATION", "READRELATIONSHIPBYNAME");
                OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_OWNER");
                QMQueueObj.AddOperation(OperObj);

                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

                // GetTypeData fills strRelationType with XML whose RELATIONSHIPTYPE root holds the
                // four ids copied below. The variable is then reused as scratch for each copied
                // value.
                ErrorXML = OMIObj.GetTypeData(OperationXML, ref strRelationType);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_GETTYPEDATAFAILED", base.GetType().ToString(), "ChangeDigitalAssetOwner", null,ErrorXML);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return strReturn;
                }

                RelationDoc = new XmlDocument();
                RelationDoc.LoadXml(strRelationType);

                DataXML = new XmlDocument();

                // The ASSEMBLY record describes the new link: the asset is the container and
                // OwnerID is the contained entity of TYPE ENTITY.
                ContainerNode = DataXML.CreateElement("ASSEMBLY");

                DataXML.AppendChild(ContainerNode);

                RelationNode = DataXML.CreateElement("ASSEMBLYID");
                // UniqueID.Read fills ulngUID by ref with the id stored as ASSEMBLYID for the new
                // link.
                Welbeza.UniqueID.Read(ref ulngUID);
                RelationNode.InnerText = ulngUID.ToString();
                ContainerNode.AppendChild(RelationNode);

                RelationNode = DataXML.CreateElement("CONTAINERID");
                RelationNode.InnerText = DigitalAssetID.ToString();
                ContainerNode.AppendChild(RelationNode);

                RelationNode = DataXML.CreateElement("CONTAINSID");
                RelationNode.InnerText = OwnerID.ToString();
                ContainerNode.AppendChild(RelationNode);

                RelationNode = DataXML.CreateElement("TYPE");
                RelationNode.InnerText="ENTITY";
                ContainerNode.AppendChild(RelationNode);

                // Each of the four values is copied from the type metadata. A missing child makes
                // InnerText throw, and control goes to the catch block before anything is
                // executed.
                RelationNode = RelationDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                strRelationType = RelationNode.InnerText;
                RelationNode = DataXML.CreateElement("CONTAINERTYPEID");
                RelationNode.InnerText = strRelationType;
                ContainerNode.AppendChild(RelationNode);

                RelationNode = RelationDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
                strRelationType = RelationNode.InnerText;
                RelationNode = DataXML.CreateElement("CONTAINSTYPEID");
                RelationNode.InnerText = strRelationType;
                ContainerNode.AppendChild(RelationNode);

                RelationNode = RelationDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE");
                strRelationType = RelationNode.InnerText;
                RelationNode = DataXML.CreateElement("RELATIONSHIPTYPE");
                RelationNode.InnerText = strRelationType;
                ContainerNode.AppendChild(RelationNode);

                RelationNode = RelationDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");
                strRelationType = RelationNode.InnerText;
                RelationNode = DataXML.CreateElement("RELATIONSHIPTYPEID");
                RelationNode.InnerText = strRelationType;
                ContainerNode.AppendChild(RelationNode);

                QMQueueObj = null;
                QMQueueObj = new OperationQueue(true);

                // The removal is queued before the association, so the old owner link is gone
                // before the new one is added in the same Execute. If OwnerID equals the current
                // owner, the link is removed and then created again with a new ASSEMBLYID.
                OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                OperObj.AddParameter("CONTAINERID",DigitalAssetID.ToString());
                OperObj.AddParameter("CONTAINSID", OldOwnerID);
                OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_OWNER");
                QMQueueObj.AddOperation(OperObj);

                OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                // ASSOCIATEINSTANCE receives the whole ASSEMBLY element, with all seven child
                // values, as its INPUTXML.
                OperObj.AddParameter("INPUTXML", ContainerNode.OuterXml);
                QMQueueObj.AddOperation(OperObj);

                OperationXML = QMQueueObj.Xml;

                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

                // Both queued operations go in a single Execute call. An error leaves a fresh
                // collection with just CHANGEDIGITALASSETOWNERFAILED.
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CHANGEDIGITALASSETOWNERFAILED", base.GetType().ToString(), "ChangeDigitalAssetOwner", null,ErrorXML);
                    strReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return strReturn;
                }
                
            }
            catch (Exception ex)
            {
                strReturn = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, strReturn);
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CHANGEDIGITALASSETOWNERFAILED", base.GetType().ToString(), "ChangeDigitalAssetOwner", ex, null);
                strReturn = ALEngineErrorObj.ErrorCollectionXML;
                return strReturn;
            }

            // Success is signalled by null rather than by an empty error collection, so callers
            // must test for null.
            return null;
        }

        /// <summary>
        /// Raises DOWNLOADCOUNT by one for each listed asset that sits in a section whose owner and
        /// security policy pass a DW_VIEW_ORIGINAL check. The method searches all sections linked
        /// to the ids and decides per section, caching each policy's verdict by SECURITYPOLICYID so
        /// a policy is usually evaluated once. It then sends a single BATCHUPDATE filtered on the
        /// collected ids. Denied sections, and those lacking an owner or policy, add one error per
        /// asset or section to the returned collection.
        /// </summary>
        public string IncrementDownloadCounts(string DigitalAssetIDListXML)
        {
            String StrReturn = null;
            XmlDocument InputXML = null;
            string strSearchResult = null;
            XmlNode Digitalassets = null;
            XmlNodeList DigitalassetIDs = null;
            XmlNode SecurityPolicyNode = null;
            XmlDocument DataXML = null;
            XmlNodeList DigitalassetList = null;
            string datastr = null;
            XmlNode AuthorizationRequired = null;
            StringBuilder stbr_DigitalassetIDs = null;
            XmlDocument SearchXML = null;
            XmlNodeList SectionList = null;
            string strDigitalAssetIDSeparator = null;
            XmlNode INParameter = null;
            StringCollection strcolSuccessPolicyID = null;
            StringCollection str_colAuthorizedPolicyID = null;
            bool blnAuthorizationRequired = false;
            string strCurrentSPID = null;
            StringCollection strcol_RemainingPolicyID = null;
            StringCollection str_colscannedPolicyID = null;
            XmlNode nodeOwner = null;
            XmlNode nodeFilterCollection = null;
            XmlNode nodeFilter = null;
            XmlNode nodeExpression = null;
            XmlNode nodeOperator = null;
            XmlNode nodeCaseSensitive = null;
            XmlNode nodeExpressionValue = null;
            StringBuilder DigitalassetIdvalues = null;

            try
            {
                // The queue is created up front but only receives the batch operation if at least
                // one id passes the checks.
                QMQueueObj = new OperationQueue(true);
                // Policy caches: Success holds policies allowed without authorization and
                // Authorized holds those allowed with it. Remaining holds every denied policy,
                // while scanned holds only those denied in the branch where the section owner is
                // the caller.
                strcolSuccessPolicyID = new StringCollection();
                str_colAuthorizedPolicyID = new StringCollection();
                strcol_RemainingPolicyID = new StringCollection();
                stbr_DigitalassetIDs = new StringBuilder();
                str_colscannedPolicyID = new StringCollection();
                // strdict_AdditionalInfo is an instance field; it is recreated here and cleared
                // before each error so entries do not carry over between errors.
                strdict_AdditionalInfo = new StringDictionary();
                InputXML = new XmlDocument();
                InputXML.LoadXml(DigitalAssetIDListXML);
                DigitalassetIDs = InputXML.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
                
                // Builds an IN list from the input ids. Each one goes through ulong.Parse, so a
                // non-numeric id throws into the catch block. For example, ids 5 and 9 give
                // "(5,9)", and an empty input gives "()".
                datastr = "(";
                foreach(XmlNode Node in DigitalassetIDs)
                {
                    // strDigitalAssetIDSeparator starts null, so the first id is appended with no
                    // separator; after that it holds "," and each later id is prefixed with it.
                    datastr= datastr + strDigitalAssetIDSeparator  + ulong.Parse(Node.InnerText).ToString();
                    strDigitalAssetIDSeparator = ",";
                }
                datastr = datastr + ")";
                SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
                SearchObj.SearchAllFacets = false;
                // Sections come back in ascending SECTIONID order, and that order decides which
                // section first fixes a policy's cached verdict.
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.Init("SECTION", "ENTITY");
                // Sections are matched on their related assets' DIGITALASSETID, so every section
                // linked to any listed asset is returned, along with its owner, security policy
                // and asset id, name and count.
                SearchObj.AddFilter("DIGITALASSETID", "IN", datastr.ToString(), false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.AddFields("ENTITY", null, "SECTION");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("DIGITALASSETID", "SECTION.SECTION_DIGITALASSET", true, true);
                SearchObj.AddFields("NAME", "SECTION.SECTION_DIGITALASSET", true, true);
                SearchObj.AddFields("DOWNLOADCOUNT", "SECTION.SECTION_DIGITALASSET", true, true);

                strSearchResult = null;

                ErrorXML = SearchObj.DoSearch(ref strSearchResult);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", base.GetType().ToString(), "IncrementDownloadCounts", null, ErrorXML);
                    StrReturn = ALEngineErrorObj.ErrorCollectionXML;
                    return StrReturn;
                }

                
                SearchXML = new XmlDocument();

                DataXML = new XmlDocument();

                DataXML = new XmlDocument();
                SearchXML.LoadXml(strSearchResult);
                SectionList = SearchXML.SelectNodes("SECTIONCOLLECTION/SECTION");
                
                // The BATCHUPDATE is built before the section loop, but its EXPRESSIONVALUE is
                // filled, and the operation queued, only after every section has been processed.
                OperObj = new Operation("ENTITY", "BATCHUPDATE");

                INParameter = DataXML.CreateElement("ENTITYCOLLECTION");

                Digitalassets = DataXML.CreateElement("DIGITALASSET");
                ((XmlElement)Digitalassets).SetAttribute("AuthorizationRequired", "TRUE");
                INParameter.AppendChild(Digitalassets);

                // The filter reads as DIGITALASSETID IN (...), not case-sensitive; its value node
                // stays empty until the passing ids are known.
                nodeFilterCollection = DataXML.CreateElement("FILTERLIST");
                Digitalassets.AppendChild(nodeFilterCollection);

                nodeFilter = DataXML.CreateElement("FILTER");
                nodeFilterCollection.AppendChild(nodeFilter);

                nodeExpression = DataXML.CreateElement("EXPRESSION");
                nodeExpression.InnerText = "DIGITALASSETID";
                nodeFilter.AppendChild(nodeExpression);

                nodeOperator = DataXML.CreateElement("OPERATOR");
                nodeOperator.InnerText = "IN";
                nodeFilter.AppendChild(nodeOperator);

                nodeCaseSensitive = DataXML.CreateElement("ISCASESENSITIVE");
                nodeCaseSensitive.InnerText = "NO";
                nodeFilter.AppendChild(nodeCaseSensitive);

                nodeExpressionValue = DataXML.CreateElement("EXPRESSIONVALUE");
                nodeFilter.AppendChild(nodeExpressionValue);

                // The new value is the literal text DOWNLOADCOUNT+1, sent as is in the batch
                // update; no current count is read or added up here.
                AuthorizationRequired = DataXML.CreateElement("DOWNLOADCOUNT");
                AuthorizationRequired.InnerText = "DOWNLOADCOUNT+1";
                Digitalassets.AppendChild(AuthorizationRequired);

                // datastr is reused as the separator for the second id list. It starts empty so
                // the first passing id gets no leading comma, and the builder is cleared.
                datastr = "";
                stbr_DigitalassetIDs.Remove(0, stbr_DigitalassetIDs.Length);

                foreach (XmlNode Section in SectionList)
                {
                    // A section with no owner reports SECTIONOWNERNOTFOUND, and one with an owner
                    // but no policy reports SECURITYPOLICYNOTFOUND. Neither adds asset ids.
                    SecurityPolicyNode = Section.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    nodeOwner = Section.SelectSingleNode("SECTION_OWNER/USER/USERID");

                    if (nodeOwner != null)
                    {
                        if (SecurityPolicyNode != null)
                        {
                            // All DIGITALASSET nodes under the section's asset relation are taken,
                            // so every asset the search returned for this section is counted or
                            // reported together.
                            DigitalassetList = Section.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET");

                            strCurrentSPID = SecurityPolicyNode.SelectSingleNode("SECURITYPOLICYID").InnerText;
                                        
                            // A policy already in the Success cache skips every check and goes
                            // straight to id collection.
                            if (strcolSuccessPolicyID.Contains(strCurrentSPID) == false)
                            {
                                // The branch depends on whether the section owner is the calling
                                // user; in both branches IsAccessAllowed is given the section
                                // owner's id.
                                if (nodeOwner.InnerText == base.UserID.ToString())
                                {
                                    // If the policy is in the Authorized cache, the nested checks
                                    // are skipped and control falls through to id collection.
                                    if (str_colAuthorizedPolicyID.Contains(strCurrentSPID) == false)
                                    {
                                        if (str_colscannedPolicyID.Contains(strCurrentSPID) == false)
                                        {
                                            // IsAccessAllowed judges the policy's POLICYDETAILS
                                            // for DW_VIEW_ORIGINAL and sets
                                            // blnAuthorizationRequired by ref. Both the verdict
                                            // and that flag decide which cache the policy enters.
                                            if (!SectionObj.IsAccessAllowed(nodeOwner.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_VIEW_ORIGINAL", ref blnAuthorizationRequired))
                                            {
                                                // Denied: one VIEWORIGINALACCESSDENIED error per
                                                // asset, naming the section path and the asset name.
                                                // The policy goes into both Remaining and scanned,
                                                // and continue skips id collection for this section.
                                                foreach (XmlNode DANode in DigitalassetList)
                                                {
                                                    StrReturn = "";
                                                    StrReturn = StrReturn + "DigitalAsset download count increment failed.Source Section : " + Section.SelectSingleNode("PATH").InnerText + " DigitalAsset: " + DANode.SelectSingleNode("NAME").InnerText;
                                                    CommonFunctionsObj.FormExtraInformationNode(DANode.SelectSingleNode("DIGITALASSETID").InnerText, DANode.SelectSingleNode("NAME").InnerText, StrReturn);
                                                    strdict_AdditionalInfo.Clear();
                                                    strdict_AdditionalInfo.Add("SECTIONPATH", Section.SelectSingleNode("PATH").InnerText);
                                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", DANode.SelectSingleNode("NAME").InnerText);
                                                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTDOWNLOADCOUNT_VIEWORIGINALACCESSDENIED", base.GetType().ToString(), "IncrementDownloadCounts", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                                }
                                                if (strcol_RemainingPolicyID.Contains(strCurrentSPID) == false)
                                                {
                                                    strcol_RemainingPolicyID.Add(strCurrentSPID);
                                                }
                                                if (str_colscannedPolicyID.Contains(strCurrentSPID) == false)
                                                {
                                                    str_colscannedPolicyID.Add(strCurrentSPID);
                                                }
                                                continue;
                                            }
                                            else
                                            {
                                                // Allowed: the policy is cached as Authorized or
                                                // Success depending on the flag, and the section's
                                                // ids are collected below.
                                                if (blnAuthorizationRequired)
                                                {
                                                    if (str_colAuthorizedPolicyID.Contains(strCurrentSPID) == false)
                                                    {
                                                        str_colAuthorizedPolicyID.Add(strCurrentSPID);
                                                    }
                                                }
                                                else
                                                {
                                                    if (strcolSuccessPolicyID.Contains(strCurrentSPID) == false)
                                                    {
                                                        strcolSuccessPolicyID.Add(strCurrentSPID);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The policy was denied earlier in this branch, so
                                            // each asset is reported without a new check; this
                                            // message names the asset by id rather than by name.
                                            foreach (XmlNode DANode in DigitalassetList)
                                            {
                                                StrReturn = "";
                                                StrReturn = StrReturn + "DigitalAsset download count increment failed.Source Section : " + Section.SelectSingleNode("PATH").InnerText + " DigitalAsset: " + DANode.SelectSingleNode("DIGITALASSETID").InnerText;
                                                CommonFunctionsObj.FormExtraInformationNode(DANode.SelectSingleNode("DIGITALASSETID").InnerText, DANode.SelectSingleNode("NAME").InnerText, StrReturn);
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("SECTIONPATH", Section.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", DANode.SelectSingleNode("NAME").InnerText);
                                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTDOWNLOADCOUNT_VIEWORIGINALACCESSDENIED", base.GetType().ToString(), "IncrementDownloadCounts", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                            }
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    // For sections owned by someone else, only the Remaining cache
                                    // is consulted. For example, if an earlier section owned by
                                    // the caller was denied under policy P, this section is
                                    // reported denied without calling IsAccessAllowed.
                                    if (strcol_RemainingPolicyID.Contains(strCurrentSPID) == false)
                                    {
                                        if (!SectionObj.IsAccessAllowed(nodeOwner.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_VIEW_ORIGINAL", ref blnAuthorizationRequired))
                                        {
                                            foreach (XmlNode DANode in DigitalassetList)
                                            {
                                                StrReturn = "";
                                                StrReturn = StrReturn + "DigitalAsset download count increment failed.Source Section : " + Section.SelectSingleNode("PATH").InnerText + " DigitalAsset: " + DANode.SelectSingleNode("NAME").InnerText;
                                                CommonFunctionsObj.FormExtraInformationNode(DANode.SelectSingleNode("DIGITALASSETID").InnerText, DANode.SelectSingleNode("NAME").InnerText, StrReturn);
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("SECTIONPATH", Section.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Add("DIGITALASSETNAME", DANode.SelectSingleNode("NAME").InnerText);
                                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTDOWNLOADCOUNT_VIEWORIGINALACCESSDENIED", base.GetType().ToString(), "IncrementDownloadCounts", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                            }
                                            if (strcol_RemainingPolicyID.Contains(strCurrentSPID) == false)
                                            {
                                                strcol_RemainingPolicyID.Add(strCurrentSPID);
                                            }
                                            // The policy is added to Remaining but not to scanned,
                                            // so a later section owned by the caller with this
                                            // policy is evaluated again.
                                            continue;
                                        }
                                        else
                                        {
                                            if (blnAuthorizationRequired)
                                            {
                                                if (str_colAuthorizedPolicyID.Contains(strCurrentSPID) == false)
                                                {
                                                    str_colAuthorizedPolicyID.Add(strCurrentSPID);
                                                }
                                            }
                                            else
                                            {
                                                if (strcolSuccessPolicyID.Contains(strCurrentSPID) == false)
                                                {
                                                    strcolSuccessPolicyID.Add(strCurrentSPID);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A cached denial: every asset is reported using its id in
                                        // the message and nothing is collected.
                                        foreach (XmlNode DANode in DigitalassetList)
                                        {
                                            StrReturn = "";
                                            StrReturn = StrReturn + "DigitalAsset download count increment failed.Source Section : " + Section.SelectSingleNode("PATH").InnerText + " DigitalAsset: " + DANode.SelectSingleNode("DIGITALASSETID").InnerText;
                                            CommonFunctionsObj.FormExtraInformationNode(DANode.SelectSingleNode("DIGITALASSETID").InnerText, DANode.SelectSingleNode("NAME").InnerText, StrReturn);
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("SECTIONPATH", Section.SelectSingleNode("PATH").InnerText);
                                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", DANode.SelectSingleNode("NAME").InnerText);
                                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTDOWNLOADCOUNT_VIEWORIGINALACCESSDENIED", base.GetType().ToString(), "IncrementDownloadCounts", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                        }
                                        continue;
                                    }

                                    
                                }
                            }

                            // Collects the passing section's ids, each prefixed by datastr ("" at
                            // first, "," after). Sections holding 5,9 and then 12 give "5,9,12";
                            // an asset in two passing sections is listed twice.
                            foreach (XmlNode Node in DigitalassetList)
                            {
                                stbr_DigitalassetIDs.AppendFormat("{0}{1}", datastr, Node.SelectSingleNode("DIGITALASSETID").InnerText);
                                datastr = ",";
                            }

                        }
                        else
                        {
                            CommonFunctionsObj.FormExtraInformationNode(Section.SelectSingleNode("SECTIONID").InnerText, Section.SelectSingleNode("NAME").InnerText, Section.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", Section.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONNAME", Section.SelectSingleNode("NAME").InnerText);
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", base.GetType().ToString(), "IncrementDownloadCounts", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        }
                    }
                    else
                    {
                        CommonFunctionsObj.FormExtraInformationNode(Section.SelectSingleNode("SECTIONID").InnerText, Section.SelectSingleNode("NAME").InnerText, Section.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONPATH", Section.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONNAME", Section.SelectSingleNode("NAME").InnerText);
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "IncrementDownloadCounts", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
                }

                // If no section passed, no update is sent and only the gathered errors are
                // returned.
                if (string.IsNullOrEmpty(stbr_DigitalassetIDs.ToString()) == false)
                {
                    DigitalassetIdvalues = new StringBuilder();
                    // Wraps the ids to match the IN operator, turning "5,9,12" into "(5,9,12)".
                    DigitalassetIdvalues.AppendFormat("({0})", stbr_DigitalassetIDs.ToString());
                    nodeExpressionValue.InnerText = DigitalassetIdvalues.ToString();
                    OperObj.AddParameter("INPUTXML", INParameter.OuterXml);
                    QMQueueObj.AddOperation(OperObj);

                    OperationXML = QMQueueObj.Xml;

                    OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

                    // All passing assets are updated in this one Execute; a failure returns the
                    // collection with INCREMENTINGDIGITALASSETCOUNTFAILED added to any section
                    // errors.
                    ErrorXML = OMIObj.Execute(ref OperationXML);

                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTINGDIGITALASSETCOUNTFAILED", base.GetType().ToString(), "IncrementDownloadCounts", null, ErrorXML);
                        StrReturn = ALEngineErrorObj.ErrorCollectionXML;
                        return StrReturn;
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is appended before the exception XML is built; that XML is only
                // logged, and the returned value is the collection.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_INCREMENTINGDIGITALASSETCOUNTFAILED", base.GetType().ToString(), "IncrementDownloadCounts", ex, null);
                StrReturn = ALEngineError.PrepareExceptionXML(ex);
                Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, StrReturn);
                StrReturn = ALEngineErrorObj.ErrorCollectionXML;
                return StrReturn;
            }

            // Reached when no exception occurred; per-section and per-asset denials appear only
            // inside this collection.
            return ALEngineErrorObj.ErrorCollectionXML;
        }
    }
}
