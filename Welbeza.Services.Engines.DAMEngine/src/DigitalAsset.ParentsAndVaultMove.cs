/*
 * Helpers of the digital asset engine that find parent assets to act on and that move an asset
 * into another vault. Both parent lookups take the newest content revision that lists a child,
 * confirm that it is the parent's current revision, and then add the parent's ID to a
 * caller-supplied collection. The first adds it when every other live child is also in a given
 * set, and the second when the parent's HASCHILDS value is "0". The vault move hands the asset to
 * MoveDigitalAssetAlongWithChildAsset and, only on success, queues topic unlinking, deletion of
 * the source asset and asset-count decrements, all run in one Execute call. Instance fields such
 * as SearchObj, ErrorXML, OperObj, QMQueueObj and strdict_AdditionalInfo are overwritten on each
 * call.
 */
using System;
using System.Xml;
using Welbeza.Diagnostic;
using System.Text;
using System.Collections.Specialized;
using System.Xml.XPath;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.MessageBoardEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Services.Engines.TMSEngine;

namespace Welbeza.Services.Engines.DAMEngine {
    public partial class DigitalAsset : ALBaseEngine {
        #region Private Methods...

        /// <summary>
        /// Gets the Parent Digital asset in case the last child is deleted.
        /// </summary>
        private string GetParentIncaseLastChild(string ChildAssetID, StringCollection DigitalAssetIDCollection, ref StringCollection ParentIDCollection) {
            string sErrors = null;
            string sInnerResponse;
            XmlDocument InnerDoc;
            XmlNode InnerNode;
            string sParentContentRevisionIDofChild;
            string sCurrentContentRevisionID;
            string sParentAssetID;
            XmlNode DAAssetNode;
            XmlNodeList childSiblings;
            StringBuilder sbFilter;
            // Counts siblings, in document order, that are also in DigitalAssetIDCollection,
            // stopping at the first one that is not; the parent qualifies only if this reaches the
            // sibling count.
            long lcountholder = 0;

            try {
                sbFilter = new StringBuilder();
                // A new SearchHelper is built for each query and stored in the shared SearchObj
                // field, so settings from any earlier search on this instance do not carry over.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "VERSIONNUMBER";
                SearchObj.SortOrder = "DESC";
                // Only one revision is read. With descending sort on VERSIONNUMBER, this is the
                // newest revision that lists ChildAssetID as a child.
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                // Filtering CONTENTREVISION on DigitalAssetID of child.
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", ChildAssetID, false, "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                // Reads the revision ID, the parent asset that owns the revision, and the ID and
                // deleted flag of every child; the sibling filter below depends on the last two
                // fields.
                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                SearchObj.AddFields("MARKEDASDELETED", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                sInnerResponse = null;
                // DoSearch fills the response through the ref argument; a non-null ErrorXML means
                // the search failed, and it is wrapped in an engine error and returned at once.
                ErrorXML = SearchObj.DoSearch(ref sInnerResponse);
                if (ErrorXML != null) {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "GetParentIncaseLastChild", null, ErrorXML);
                    sErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }

                InnerDoc = new XmlDocument();
                InnerDoc.LoadXml(sInnerResponse);
                // Only the first CONTENTREVISION in the collection is used, which matches
                // MaxResultSize of 1.
                InnerNode = InnerDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                DAAssetNode = InnerNode != null ? InnerNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/DIGITALASSET") : null;

                if (InnerNode != null) {
                    // The parent is the asset that owns the revision found, read through the
                    // DIGITALASSET_CONTENTREVISION relation.
                    sParentAssetID = DAAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                    sParentContentRevisionIDofChild = InnerNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                    // Filtering the child's for this perticulur Asset ID.
                    sbFilter.Remove(0, sbFilter.Length);
                    // ChildAssetID is placed unquoted into the XPath, so it is compared as a
                    // number. Example: children 10, 11 and 12, with 12 marked deleted and
                    // ChildAssetID 10, give the single sibling 11.
                    sbFilter.AppendFormat("CONTENTREVISION_CHILDASSET/DIGITALASSET[DIGITALASSETID!={0} and MARKEDASDELETED!=1]", ChildAssetID);
                    childSiblings = InnerNode.SelectNodes(sbFilter.ToString());
                } else {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_PARENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "GetParentIncaseLastChild", null, null);
                    sErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }
                // The second query finds the parent's current revision through
                // DIGITALASSET_CURRENTREVISION, so the first revision can be checked against it.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "CONTENTREVISIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                // Filtering CONTENTREVISION on DigitalAsset_CurrentRevision
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", sParentAssetID, false, "CONTENTREVISION.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                sInnerResponse = null;
                ErrorXML = SearchObj.DoSearch(ref sInnerResponse);
                if (ErrorXML != null) {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "GetParentIncaseLastChild", null, ErrorXML);
                    sErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }

                // LoadXml replaces the first response in the reused InnerDoc, so InnerNode now
                // points into the second result.
                InnerDoc.LoadXml(sInnerResponse);
                InnerNode = InnerDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                if (InnerNode != null) {
                    sCurrentContentRevisionID = InnerNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                    //If Parent ContentRevisionID of Child Asset matches to CurrentContentRevisionID and 
                    // parent's ID does not exists already in the collection.
                    if (sParentContentRevisionIDofChild == sCurrentContentRevisionID && !ParentIDCollection.Contains(sParentAssetID)) {
                        //This check is to incorporate the All child's task.
                        //For eg: in case of delete all, the delete operation is performed in a loop so xml need not be recontructed.
                        if (childSiblings.Count > 0) {
                            // Example: siblings 11 and 12 with DigitalAssetIDCollection {11, 12}
                            // give a count of 2, so the parent is added. With the collection {12},
                            // the loop breaks on 11 with a count of 0, so it is not.
                            foreach (XmlNode node in childSiblings) {
                                if (!DigitalAssetIDCollection.Contains(node.SelectSingleNode("DIGITALASSETID").InnerText)) {
                                    break;
                                }
                                lcountholder += 1;
                            }
                            if (lcountholder == childSiblings.Count && !ParentIDCollection.Contains(sParentAssetID)) {
                                ParentIDCollection.Add(sParentAssetID);
                            }
                        } else {
                            // No live siblings remain, so the child is the parent's last one and
                            // the parent is added directly.
                            ParentIDCollection.Add(sParentAssetID);
                        }
                    }
                } else {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "GetParentIncaseLastChild", null, null);
                    sErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }
            } catch (Exception ex) {
                throw ex;
            }
            // Returns the shared ALEngineErrorObj collection rather than sErrors, so the result
            // reflects every error appended to that object, not only errors from this call.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Gets the Parent Digital asset only if its HasChilds flag is false.
        /// </summary>
        private string GetParentOnlyIfHasChildSetToFalse(string ChildAssetID, ref StringCollection ParentIDCollection) {
            string sErrors = null;
            string sInnerResponse;
            XmlDocument InnerDoc;
            XmlNode InnerNode;
            string sParentContentRevisionIDofChild;
            string sCurrentContentRevisionID;
            string sParentAssetID;
            XmlNode DAAssetNode;
            XmlNode HasChildNode;

            try {
                // Runs the same newest-revision-of-the-child query as GetParentIncaseLastChild,
                // but also reads the parent's HASCHILDS field instead of each child's deleted
                // flag.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "VERSIONNUMBER";
                SearchObj.SortOrder = "DESC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                // Filtering CONTENTREVISION on DigitalAssetID of child.
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", ChildAssetID, false, "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields("HASCHILDS", "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET", true, true);
                sInnerResponse = null;
                ErrorXML = SearchObj.DoSearch(ref sInnerResponse);
                if (ErrorXML != null) {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "GetParentIncaseLastChild", null, ErrorXML);
                    sErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }

                InnerDoc = new XmlDocument();
                InnerDoc.LoadXml(sInnerResponse);
                InnerNode = InnerDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                DAAssetNode = InnerNode != null ? InnerNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/DIGITALASSET") : null;

                if (InnerNode != null) {
                    // HasChildNode is kept for the final check, which is made only after the
                    // parent's current revision is confirmed.
                    sParentAssetID = DAAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                    HasChildNode = DAAssetNode.SelectSingleNode("HASCHILDS");
                    sParentContentRevisionIDofChild = InnerNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                } else {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_PARENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "GetParentIncaseLastChild", null, null);
                    sErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }

                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "CONTENTREVISIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                // Filtering CONTENTREVISION on DigitalAsset_CurrentRevision
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", sParentAssetID, false, "CONTENTREVISION.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
                sInnerResponse = null;
                ErrorXML = SearchObj.DoSearch(ref sInnerResponse);
                if (ErrorXML != null) {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "GetParentIncaseLastChild", null, ErrorXML);
                    sErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }

                InnerDoc.LoadXml(sInnerResponse);
                InnerNode = InnerDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
                if (InnerNode != null) {
                    sCurrentContentRevisionID = InnerNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                    //If Parent ContentRevisionID of Child Asset matches to CurrentContentRevisionID and 
                    // parent's ID does not exists already in the collection.
                    if (sParentContentRevisionIDofChild == sCurrentContentRevisionID && !ParentIDCollection.Contains(sParentAssetID) && HasChildNode.InnerText == "0") {
                        // The match on HASCHILDS is an exact text comparison with "0". Example:
                        // revision IDs equal, parent not yet collected and HASCHILDS "0" add the
                        // parent; HASCHILDS "1" leaves the collection unchanged.
                        ParentIDCollection.Add(sParentAssetID);
                    }
                } else {
                    ALEngineErrorObj.AppendError("DAMENGINE_CONTENTREVISION_CURRENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "GetParentIncaseLastChild", null, null);
                    sErrors = ALEngineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }
            } catch (Exception ex) {
                throw ex;
            }
            // As in GetParentIncaseLastChild, the shared error collection is returned.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Function which will create errorxml. If error Xml is generated System execution will stop.
        /// </summary>
        private string MoveAccrossVault(ulong TargetSectionID, ulong TargetSectionVaultID, string TargetSectionPath, string SectionPath, string DigitalAssetID, string DigitalAssetName, string SectionID) {
            string sErrors = null;
            string sRelatedFacetTypesXml = null;
            XmlDocument RelatedFacetTypeDoc;
            XmlNodeList RelatedFacetTypesInfo;
            XmlDocument TempXmlDoc;
            StringBuilder sbErrorMessage;
            // A local error object is used here rather than ALEngineErrorObj, so the returned XML
            // holds only errors raised during this move.
            ALEngineError AlengineErrorObj = null;
            StringBuilder sbSMXmlForAssetCountRollUp;
            string sBatchUpdateInputXml = null;

            try {
                TMEngine TMEngineObj = new TMEngine(UserID, Language, TenantName);
                sbErrorMessage = new StringBuilder();
                TempXmlDoc = new XmlDocument();
                QMQueueObj = new OperationQueue(true);
                AlengineErrorObj = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();
                sbSMXmlForAssetCountRollUp = new StringBuilder();

                // The facet-type hierarchy for DIGITALASSET entities is read first; its
                // RELATEDFACETTYPECOLLECTION/TYPE nodes are passed on to the move.
                ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("DIGITALASSET", "ENTITY", ref sRelatedFacetTypesXml);
                if (ErrorXML != null) {
                    AlengineErrorObj.AppendError("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED", this.GetType().ToString(), "MoveAccrossVault", null, ErrorXML);
                    sErrors = AlengineErrorObj.ErrorCollectionXML;
                    return sErrors;
                }
                RelatedFacetTypeDoc = new XmlDocument();
                RelatedFacetTypeDoc.LoadXml(sRelatedFacetTypesXml);
                RelatedFacetTypesInfo = RelatedFacetTypeDoc.SelectNodes("TYPE/RELATEDFACETTYPECOLLECTION/TYPE");
                // The asset is passed as its own parent, with IsParentDigitalAsset true, no parent
                // revision and an empty scratch document; the target section ID is passed as a
                // string.
                ErrorXML = MoveDigitalAssetAlongWithChildAsset(DigitalAssetID, DigitalAssetName, DigitalAssetID, true, null, TempXmlDoc, TargetSectionID.ToString(), TargetSectionPath, SectionPath, RelatedFacetTypesInfo);
                if (ErrorXML == null) {
                    // A fresh queue is started, so that only the source-side cleanup queued below
                    // runs in the Execute call further down.
                    QMQueueObj = new OperationQueue(true);
                    // Topic relations are disassociated before the DELETE is queued, so the source
                    // entity's topic links are removed in the same run as the entity itself.
                    OperObj = new Operation("RELATION", "DISASSOCIATEALLINSTANCESEX");
                    OperObj.AddParameter("OBJECTID", DigitalAssetID);
                    OperObj.AddParameter("OBJECTTYPE", "ENTITY");
                    OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_TOPIC");
                    OperObj.AddParameter("ISCONTAINER", "TRUE");
                    OperObj.AddParameter("ISCONTAINS", "FALSE");
                    QMQueueObj.AddOperation(OperObj);
                    OperObj = new Operation("ENTITY", "DELETE");
                    OperObj.AddParameter("ENTITYID", DigitalAssetID);
                    OperObj.AddParameter("ENTITYTYPENAME", "DIGITALASSET");
                    QMQueueObj.AddOperation(OperObj);

                    sbSMXmlForAssetCountRollUp.Remove(0, sbSMXmlForAssetCountRollUp.Length);
                    // The roll-up request decrements the count by 1 for the source section path;
                    // the path is passed through TrimAndReplaceSpecialChars before it is embedded
                    // in the XML.
                    sbSMXmlForAssetCountRollUp.AppendFormat(@"<SECTIONCOLLECTION>
                                                    <SECTION>                                                        
                                                        <PATH>{0}</PATH>
                                                        <VALUE>1</VALUE>
                                                        <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                    </SECTION>
                                                </SECTIONCOLLECTION>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(SectionPath));

                    //Move asset will decrement asset counts.
                    ErrorXML = SectionObj.PrepareXmlForAssetCountRollUp(sbSMXmlForAssetCountRollUp.ToString(), ref sBatchUpdateInputXml);
                    // PrepareXmlForAssetCountRollUp returns its batch input through
                    // sBatchUpdateInputXml; if it fails, nothing queued so far is executed.
                    if (!string.IsNullOrEmpty(ErrorXML)) {
                        AlengineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", null, ErrorXML);
                        sErrors = AlengineErrorObj.ErrorCollectionXML;
                        return sErrors;
                    }

                    sbSMXmlForAssetCountRollUp.Remove(0, sbSMXmlForAssetCountRollUp.Length);
                    // This second fragment sets the source section's own ASSETCOUNTINSECTION to an
                    // expression that is one less than its current value. The section is chosen by
                    // a filter on SectionID.
                    sbSMXmlForAssetCountRollUp.AppendFormat(@"<SECTION>                                                                                                          
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>SECTIONID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>NO</ISCASESENSITIVE>
                                                        </FILTER>
                                                    </FILTERLIST>
                                                    <ASSETCOUNTINSECTION>ASSETCOUNTINSECTION-1</ASSETCOUNTINSECTION>
                                                </SECTION>", SectionID);

                    // The section fragment is added to the roll-up batch XML, so a single
                    // BATCHUPDATE operation applies both count changes.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref sBatchUpdateInputXml, sbSMXmlForAssetCountRollUp.ToString());
                    OperObj = new Operation("ENTITY", "BATCHUPDATE");
                    OperObj.AddParameter("INPUTXML", sBatchUpdateInputXml);
                    QMQueueObj.AddOperation(OperObj);

                    OperationXML = QMQueueObj.Xml;
                    // The disassociation, the delete and the batch update are executed together in
                    // the order they were queued; OperationXML is passed by ref to Execute.
                    ErrorXML = OMIObj.Execute(ref OperationXML);
                    if (ErrorXML != null) {
                        sbErrorMessage.Remove(0, sbErrorMessage.Length);
                        // This message names the source section and the asset, and is attached to
                        // the error as extra information together with the source path, target
                        // path and asset name.
                        sbErrorMessage.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1}", SectionPath, DigitalAssetName);
                        CommonFunctionsObj.FormExtraInformationNode(DigitalAssetID, DigitalAssetName, sbErrorMessage.ToString());
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetName);
                        AlengineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                    }
                } else {
                    // The move itself failed, so the source asset is not deleted and no counts
                    // change; the error carries the same source, target and name details.
                    CommonFunctionsObj.FormExtraInformationNode(DigitalAssetID, DigitalAssetName, sbErrorMessage.ToString());
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetName);
                    AlengineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                }
            } catch (Exception e) {
                // On an exception, the details are logged for the tenant, but the caller receives
                // the local error collection, not the raw exception XML.
                AlengineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", e, null);
                sErrors = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, sErrors);
                sErrors = AlengineErrorObj.ErrorCollectionXML;
                return sErrors;
            }
            return AlengineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Function to Unlink Old Digital Assets and Link New Digital Assets
        /// </summary>
        private string UnLinkOldDigitalAssetsAndLinkNewDigitalAssets(XmlDocument DigitalAssetXMLDoc, ulong DigitalAssetID, ref OperationQueue QMQueueObjWithTransaction) {
            string sErrors = null;

            try {
                // A scratch document owns the new DIGITALASSET element; the element is never
                // attached to it, but it can still be serialised through OuterXml.
                XmlDocument XMLDocument = new XmlDocument();
                // Removes all DIGITALASSET_LINKASSET relations of the asset. It is only queued on
                // the caller's queue and runs when that queue is executed.
                OperObj = new Operation("RELATION", "DISASSOCIATEALLINSTANCESEX");
                OperObj.AddParameter("OBJECTID", DigitalAssetID.ToString());
                OperObj.AddParameter("OBJECTTYPE", "ENTITY");
                OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_LINKASSET");
                OperObj.AddParameter("ISCONTAINER", "TRUE");
                OperObj.AddParameter("ISCONTAINS", "TRUE");
                QMQueueObjWithTransaction.AddOperation(OperObj);

                XmlElement DigitalAssetNode = XMLDocument.CreateElement("DIGITALASSET");
                XmlElement DigitalAssetIDNode = XMLDocument.CreateElement("DIGITALASSETID");
                DigitalAssetIDNode.InnerText = DigitalAssetID.ToString();
                DigitalAssetNode.AppendChild(DigitalAssetIDNode);
                // The new links are taken from the DIGITALASSET_LINKASSET children of the supplied
                // asset document.
                XmlNodeList DigitalAssetRelationships = DigitalAssetXMLDoc.SelectNodes("DIGITALASSET/DIGITALASSET_LINKASSET");

                foreach (XmlNode DigitalAssetRelationship in DigitalAssetRelationships) {
                    // ImportNode is needed because the nodes belong to DigitalAssetXMLDoc, and
                    // XmlNode.AppendChild rejects nodes from another document.
                    DigitalAssetNode.AppendChild(XMLDocument.ImportNode(DigitalAssetRelationship, true));
                }

                // With no link nodes, only the disassociation is queued, so the asset ends up with
                // no links once the caller's queue runs.
                if (DigitalAssetRelationships.Count > 0) {
                    OperObj = new Operation("ENTITY", "UPDATEDATA");
                    OperObj.AddParameter("INPUTXML", DigitalAssetNode.OuterXml);
                    QMQueueObjWithTransaction.AddOperation(OperObj);
                }

                // Success is signalled by null, because nothing here contacts the store.
                return null;
            } catch (Exception ex) {
                // Unlike MoveAccrossVault, errors here go into the shared ALEngineErrorObj, and
                // that object's whole collection is returned.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETCREATIONFAILED", this.GetType().ToString(), "UnLinkOldDigitalAssetsAndLinkNewDigitalAssets", ex, null);
                sErrors = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, sErrors);
                sErrors = ALEngineErrorObj.ErrorCollectionXML;
                return sErrors;
            }
        }

        /// <summary>
        /// A shorter overload that forwards every argument and supplies false and null for the two
        /// trailing parameters.
        /// </summary>
        internal string MoveDigitalAssetAlongWithChildAsset(string ParentDigitalAssetID, string ParentDigitalAssetName, string DigitalAssetID, bool IsParentDigitalAsset, string ParentContentRevisionID, XmlDocument DigitalAssetXMLDoc, string TargetSectionID, string TargetSectionPath, string SectionPath, XmlNodeList RelationshipTypeNodes) {
            return MoveDigitalAssetAlongWithChildAsset(ParentDigitalAssetID, ParentDigitalAssetName, DigitalAssetID, IsParentDigitalAsset, ParentContentRevisionID, DigitalAssetXMLDoc, TargetSectionID, TargetSectionPath, SectionPath, RelationshipTypeNodes, false, null);
        }
        #endregion Private Methods...
    }
}
