/*
 * Updates a stored digital asset from an input XML document and prepares the facet XML used around
 * such an update. UpdateDigitalAsset reads the asset's section, owner, security policy and status
 * through one hierarchical search. It rejects the call when the asset is missing, deleted, expired
 * or not open to a non-admin user, then queues and runs an UPDATEDATA operation, with change
 * tracking and audit stamping around it. AddFacetHierarchyToBeSearched walks a facet type tree to
 * build nested RELATIONSHIP search fragments, and fills a map from type name to primary key field
 * name. UpdateFacetHierarchy reads a map of that shape while walking the same tree over the input
 * and stored asset XML, copying stored keys and file or binder IDs into the input so matched
 * facets are marked for update and the rest for creation.
 */
#region USING DIRECTIVES

using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections.Specialized;

using Welbeza.Framework;
using Welbeza.Services.Engines.AuditsEngine;

#endregion

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class DigitalAsset : ALBaseEngine
    {
        #region PRIVATE METHODS
  
        /// <summary>
        /// Reconciles one facet type of the input asset with the stored asset, then recurses into
        /// its related types. XPathRelationShip is the path down to the parent level,
        /// DigitalAsset_FacetRelNode is a TYPE node of the facet type tree, and
        /// FacetType_PrimaryKeyColl maps each TYPENAME to the element name of its key.
        /// InputDigitalAssetXMLDoc is changed in place: key elements are added or overwritten,
        /// MODIFIED='TRUE' and Operation attributes are set, and IDs that must not be reused are
        /// removed. CurrentDigitalAssetXMLDoc is only read.
        /// </summary>
        private void UpdateFacetHierarchy(XmlDocument InputDigitalAssetXMLDoc, XmlDocument CurrentDigitalAssetXMLDoc, XPathNavigator DigitalAsset_FacetRelNode, string XPathRelationShip, HybridDictionary FacetType_PrimaryKeyColl)
        {
            bool IsSeries = false;
            XPathNodeIterator FacetRelNodeIter = null;
            StringBuilder XPathFacetType = null;
            XmlNodeList TempFileNodesList = null;
            XmlNode CurrDigitalAsset_FacetTypePKNode = null;
            XmlNodeList InputFacetRelNodeList = null;
            XmlNodeList TempFacetRelNodesList = null;
            string NewFileName = null;
            bool WillHaveUpdation = false;
            XmlNode PrimaryKeyNode = null;
            string TempSeriesAttr = null;
            string RelationShipName = null;
            string TypeName = null;
            // Filled by UniqueID.Read whenever an input node needs a fresh key, and reused across
            // iterations.
            ulong NewID = 0;
            XmlNode NewFileIDNode = null;
            XmlNode NewBinderIDNode = null;
            XmlNode FileIDNode = null;
            XmlNode BinderIDNode = null;
            XmlNode ObjectIDNode = null;
            XmlNode CurrentIDNode = null;

            XPathFacetType = new StringBuilder(20);

            //Get the name of the relationship
            RelationShipName = DigitalAsset_FacetRelNode.GetAttribute("RelationshipName", "");
            //Get the Type Name of the current facet
            TypeName = DigitalAsset_FacetRelNode.SelectSingleNode("TYPENAME").Value;

            //Prepare XPath of the current FacetType "Section/Digital Asset/<XPathRelationShip>/<RelationShipName>/<TypeName>/<PrimaryKeyValue>"
            XPathFacetType.Remove(0, XPathFacetType.Length);
            // With XPathRelationShip 'A', relationship 'R', type 'T' and key name 'TID', this
            // gives 'A/R/T/TID'; a TypeName missing from the map yields 'A/R/T/', which is not a
            // valid path.
            XPathFacetType.AppendFormat("{0}/{1}/{2}/{3}", XPathRelationShip, RelationShipName, TypeName, (string)FacetType_PrimaryKeyColl[TypeName]);
            // Only the first stored facet of this type is found; for a non-series type this is the
            // one stored record that every input node is reconciled with.
            CurrDigitalAsset_FacetTypePKNode = CurrentDigitalAssetXMLDoc.DocumentElement.SelectSingleNode(XPathFacetType.ToString());

            XPathFacetType.Remove(0, XPathFacetType.Length);
            // The key segment is dropped, so 'A/R/T' selects every input node of this type.
            XPathFacetType.AppendFormat("{0}/{1}/{2}", XPathRelationShip, RelationShipName, TypeName);
            // The input path is evaluated from the document node, while the stored key above was
            // searched from the document element.
            InputFacetRelNodeList = InputDigitalAssetXMLDoc.SelectNodes(XPathFacetType.ToString());

            TempSeriesAttr = DigitalAsset_FacetRelNode.GetAttribute("IsSeries", "");
            if (!string.IsNullOrEmpty(TempSeriesAttr))
            {
                // Convert.ToBoolean accepts only 'true' or 'false' in any letter case, and throws
                // FormatException for anything else; an absent or empty attribute leaves the type
                // non-series.
                IsSeries = Convert.ToBoolean(TempSeriesAttr);
            }

            // Each input node of the type is handled on its own.
            foreach (XmlNode FacetRelNode in InputFacetRelNodeList)
            {
                // Reset for each node, so a node counts as an update only when a stored match was
                // found for it.
                WillHaveUpdation = false;
                //Check whether type is seriesable or not
                if (IsSeries)
                {
                    //Check whether input XML has PK of that Type or not
                    if ((PrimaryKeyNode = FacetRelNode.SelectSingleNode((string)FacetType_PrimaryKeyColl[TypeName])) != null)
                    {
                        // A member of a series is reconciled with the stored member of the same key.
                        // A key that no stored member holds is left as it came, not marked for update.
                        if ((CurrDigitalAsset_FacetTypePKNode = CurrentDigitalAssetXMLDoc.DocumentElement.SelectSingleNode(XPathFacetType.ToString() + "/" + PrimaryKeyNode.Name + "[.='" + PrimaryKeyNode.InnerText + "']")) != null)
                        {
                            //Add MODIFIED as TRUE 
                            ((XmlElement)FacetRelNode).SetAttribute("MODIFIED", "TRUE");

                            // CurrDigitalAsset_FacetTypePKNode now points at the matched stored
                            // key, so the file, binder and OBJECTID values set below come from
                            // this series member, not from the first member found earlier. A
                            // failed match sets it to null, but the update block is then skipped.
                            WillHaveUpdation = true;
                        }
                    }
                    else
                    {
                        // A series member without a key is new: it gets a fresh ID as its key
                        // element, stays unmarked, and its files, binders and related types are
                        // not visited.
                        UniqueID.Read(ref NewID);
                        PrimaryKeyNode = InputDigitalAssetXMLDoc.CreateElement((string)FacetType_PrimaryKeyColl[TypeName]);
                        PrimaryKeyNode.InnerText = NewID.ToString();
                        FacetRelNode.AppendChild(PrimaryKeyNode);
                    }
                }
                else
                {
                    //Check whether the current asset already has this facet
                    if (CurrDigitalAsset_FacetTypePKNode != null)
                    {
                        ((XmlElement)FacetRelNode).SetAttribute("MODIFIED", "TRUE");

                        // In a non-series type every input node meets the same single stored
                        // record, so each one is marked and receives the stored key value,
                        // whatever key it carried.
                        WillHaveUpdation = true;

                        //Check whether input XML has PK of that Type or not
                        if ((PrimaryKeyNode = FacetRelNode.SelectSingleNode((string)FacetType_PrimaryKeyColl[TypeName])) == null)
                        {
                            // The key element is created in the input document and appended as the
                            // last child of the facet node.
                            PrimaryKeyNode = InputDigitalAssetXMLDoc.CreateElement((string)FacetType_PrimaryKeyColl[TypeName]);
                            PrimaryKeyNode.InnerText = CurrDigitalAsset_FacetTypePKNode.InnerText;
                            FacetRelNode.AppendChild(PrimaryKeyNode);
                        }
                        else
                        {
                            // An input key that differs from the stored one is overwritten, e.g.
                            // input 55 with stored 12 becomes 12.
                            PrimaryKeyNode.InnerText = CurrDigitalAsset_FacetTypePKNode.InnerText;
                        }
                    }
                    else
                    {
                        //Add PK using UniqueID Operation and add to FacetRelNode
                        UniqueID.Read(ref NewID);
                        // With no stored facet of this type the node is new; it is left without
                        // MODIFIED, so its files, binders and related types are not touched.
                        PrimaryKeyNode = InputDigitalAssetXMLDoc.CreateElement((string)FacetType_PrimaryKeyColl[TypeName]);
                        PrimaryKeyNode.InnerText = NewID.ToString();
                        FacetRelNode.AppendChild(PrimaryKeyNode);
                    }
                }

                // Only nodes matched to a stored facet get here, so
                // CurrDigitalAsset_FacetTypePKNode is not null and its parent is the stored facet
                // element whose files and binders are compared.
                if (WillHaveUpdation)
                {
                    // Each input node marked for update supplies its own file and binder nodes.
                    TempFileNodesList = FacetRelNode.SelectNodes("FILESYSTEM/FILE");
                    foreach(XmlNode TempFileNode in TempFileNodesList)
                    {
                        // FIELDNAME is required on every file node, since its value is read
                        // without a null check; stored files are matched by this name, not by
                        // FILEID.
                        NewFileName = TempFileNode.SelectSingleNode("FIELDNAME").InnerText;
                        //Check whether current type has a file field of same field name 
                        if ((CurrentIDNode = CurrDigitalAsset_FacetTypePKNode.ParentNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='" + NewFileName + "']/FILEID")) != null)
                        {
                            //Check whether input file node has FILEID
                            if ((NewFileIDNode = TempFileNode.SelectSingleNode("FILEID")) != null)
                            {
                                // An input FILEID is replaced by the stored one, so the update
                                // targets the stored file whatever ID came in.
                                NewFileIDNode.InnerText = CurrentIDNode.InnerText;
                            }
                            else
                            {
                                //Add FILEID node to the file node in input XML
                                NewFileIDNode = TempFileNode.OwnerDocument.CreateElement("FILEID");
                                NewFileIDNode.InnerText = CurrentIDNode.InnerText;
                                TempFileNode.AppendChild(NewFileIDNode);
                            }
                            ((XmlElement)TempFileNode).SetAttribute("Operation", "UPDATE");
                        }
                        else
                        {
                            //Check whether input file node has FILEID
                            //This code is to handle multiple files loaded using a single import as the users might not be interested downloading all the files
                            if ((NewFileIDNode = TempFileNode.SelectSingleNode("FILEID")) != null)
                            {
                                // A file field with no stored counterpart keeps no ID before it is
                                // marked CREATE.
                                NewFileIDNode.ParentNode.RemoveChild(NewFileIDNode);
                            }

                            ((XmlElement)TempFileNode).SetAttribute("Operation", "CREATE");
                        }

                        //Check whether input file node has OBJECTID
                        if ((ObjectIDNode = TempFileNode.SelectSingleNode("OBJECTID")) != null)
                        {
                            // OBJECTID is only overwritten where present, and then with the stored
                            // facet key, so the file refers to the record being updated.
                            ObjectIDNode.InnerText = CurrDigitalAsset_FacetTypePKNode.InnerText;
                        }
                    }

                    // Binders use the same field-name matching as files; FIELDNAME is required on
                    // each binder node too.
                    TempFacetRelNodesList = FacetRelNode.SelectNodes("FILESYSTEM/BINDER");
                    foreach (XmlNode TempFacetRelNode in TempFacetRelNodesList)
                    {
                        NewFileName = TempFacetRelNode.SelectSingleNode("FIELDNAME").InnerText;
                        //Check whether current type has a binder field of same field name 
                        if ((CurrentIDNode = CurrDigitalAsset_FacetTypePKNode.ParentNode.SelectSingleNode("FILESYSTEM/BINDER[FIELDNAME='" + NewFileName + "']/BINDERID")) != null)
                        {
                            //Check whether input binder node has BINDERID
                            if ((NewBinderIDNode = TempFacetRelNode.SelectSingleNode("BINDERID")) != null)
                            {
                                // As with files, the stored BINDERID wins over any ID in the
                                // input.
                                NewBinderIDNode.InnerText = CurrentIDNode.InnerText;
                            }
                            else
                            {
                                //Add BINDERID node to the binder node in input XML
                                NewBinderIDNode = TempFacetRelNode.OwnerDocument.CreateElement("BINDERID");
                                NewBinderIDNode.InnerText = CurrentIDNode.InnerText;
                                TempFacetRelNode.AppendChild(NewBinderIDNode);
                            }

                            // Inside a matched binder, each child FILE loses its FILEID, BINDERID
                            // and SEQUENCEORDER and has its OBJECTID pointed at the stored facet
                            // key; each SelectSingleNode below removes only the first such element
                            // of a file.
                            TempFileNodesList = TempFacetRelNode.SelectNodes("FILE");
                            //Removing inherited fileids
                            foreach (XmlNode FacetRelNode1 in TempFileNodesList)
                            {
                                if((FileIDNode = FacetRelNode1.SelectSingleNode("FILEID")) != null)
                                    FacetRelNode1.RemoveChild(FileIDNode);

                                if ((BinderIDNode = FacetRelNode1.SelectSingleNode("BINDERID")) != null)
                                    FacetRelNode1.RemoveChild(BinderIDNode);

                                XmlNode TempSeqOrder = FacetRelNode1.SelectSingleNode("SEQUENCEORDER");
                                if (TempSeqOrder != null)
                                    FacetRelNode1.RemoveChild(TempSeqOrder);

                                //Check whether input file node has OBJECTID
                                if ((ObjectIDNode = FacetRelNode1.SelectSingleNode("OBJECTID")) != null)
                                {
                                    // Child files get the same stored key as the binder itself
                                    // gets below.
                                    ObjectIDNode.InnerText = CurrDigitalAsset_FacetTypePKNode.InnerText;
                                }
                            }
                            ((XmlElement)TempFacetRelNode).SetAttribute("Operation", "UPDATE");
                        }
                        else
                        {
                            //Check whether input binder node has BINDERID
                            if ((NewBinderIDNode = TempFacetRelNode.SelectSingleNode("BINDERID")) != null)
                            {
                                // A new binder loses any BINDERID it came with before being marked
                                // CREATE; its child FILE nodes are left unchanged.
                                NewBinderIDNode.ParentNode.RemoveChild(NewBinderIDNode);
                            }

                            ((XmlElement)TempFacetRelNode).SetAttribute("Operation", "CREATE");
                        }

                        //Check whether input binder node has OBJECTID
                        if ((ObjectIDNode = TempFacetRelNode.SelectSingleNode("OBJECTID")) != null)
                        {
                            // Set for both matched and new binders, as for files above.
                            ObjectIDNode.InnerText = CurrDigitalAsset_FacetTypePKNode.InnerText;
                        }
                    }

                    // Extends the path so the recursive calls resolve child types one level
                    // deeper, e.g. 'A' with 'R' and 'T' becomes 'A/R/T'.
                    XPathRelationShip = XPathRelationShip + "/" + RelationShipName + "/" + TypeName;
                    //Navigate in Facet node in the DigitalAsset_FacetRel Node
                    //using NODE DigitalAsset_FacetRelNode pass the facet's relationship to RelatedFacetTypeCollection/TYPE constructed above
                    FacetRelNodeIter = DigitalAsset_FacetRelNode.Select("RELATEDFACETTYPECOLLECTION/TYPE");
                    // The recursive call gets the documents and the path, not FacetRelNode, so it
                    // selects every input node at the deeper path across the document; it is made
                    // again for each input node marked for update.
                    while (FacetRelNodeIter.MoveNext())
                    {
                        UpdateFacetHierarchy(InputDigitalAssetXMLDoc, CurrentDigitalAssetXMLDoc, FacetRelNodeIter.Current, XPathRelationShip, FacetType_PrimaryKeyColl);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the RELATIONSHIP search fragment for one facet type, with the fragments of all
        /// its related types nested inside it, and records each type's key field name in
        /// FacetType_PrimaryKeyColl. The dictionary is a reference type, so entries added by the
        /// recursive calls are visible to the caller. A type without a PRIMARYKEY node yields an
        /// empty string.
        /// </summary>
        private string AddFacetHierarchyToBeSearched(XPathNavigator DigitalAsset_FacetRelNode, ref HybridDictionary FacetType_PrimaryKeyColl)
        {
            StringBuilder FacetSearchXml = null;
            XPathNodeIterator FacetRelNodeIterObj = null;
            XPathNavigator PrimaryKeyNode = null;
            string RelationShipName = null;
            string TypeName = null;
            XPathNodeIterator FileAndBinderExprValue = null; ;

            // PRIMARYKEY, the relationship name, TYPENAME and the FILE or BINDER fields are all
            // read before the key check below, so a missing TYPENAME fails even for a type that
            // would be skipped.
            FacetSearchXml = new StringBuilder(50);
            //Get the PK type node
            PrimaryKeyNode = DigitalAsset_FacetRelNode.SelectSingleNode("PRIMARYKEY");
            //Get the name of the relationship
            RelationShipName = DigitalAsset_FacetRelNode.GetAttribute("RelationshipName", "");
            //Get the Type Name of the current facet
            TypeName = DigitalAsset_FacetRelNode.SelectSingleNode("TYPENAME").Value;
            //Select attributes of file type and binder 
            FileAndBinderExprValue = DigitalAsset_FacetRelNode.Select("FIELDCOLLECTION/FIELD[FIELDTYPE='FILE' or FIELDTYPE='BINDER']");

            //If the is no PK node then don't take the input XML as such we should not search this facet type and also facets related to this facet
            if (PrimaryKeyNode != null)
            {
                //Prepare search xml
                //First Select attribute in a relationship is the PK node value of that facet type
                FacetSearchXml.AppendFormat(@"<RELATIONSHIP NAME='{0}'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>{1}</FIELDNAME>
                                                        <ALIAS>{1}</ALIAS>
                                                    </EXPRESSION>
                                            ", RelationShipName, PrimaryKeyNode.Value);
                // The key field opens the SELECTLIST, and each FILE or BINDER field follows with
                // FileRequired='NO'; e.g. key 'TID' and file field 'IMG' give the expressions TID
                // and then IMG.
                while (FileAndBinderExprValue.MoveNext())
                {
                    FacetSearchXml.AppendFormat(@"<EXPRESSION>
                                                    <FIELDNAME FileRequired='NO'>{0}</FIELDNAME>
                                                    <ALIAS>{0}</ALIAS>
                                                </EXPRESSION>", FileAndBinderExprValue.Current.SelectSingleNode("FIELDNAME").Value);
                }
                // SELECTLIST is closed before child relationships are appended, so children sit
                // next to it inside this RELATIONSHIP, the same layout the section search in
                // UpdateDigitalAsset uses.
                FacetSearchXml.Append("</SELECTLIST>");
                //Add Facet Type to primary key Collection. This will be used later to generate XPath to handle versioning and relationship
                if (!FacetType_PrimaryKeyColl.Contains(TypeName))
                {
                    // The first key name recorded for a type wins; a type reached again through
                    // another relationship keeps its earlier entry, and Add never meets a
                    // duplicate key.
                    FacetType_PrimaryKeyColl.Add(TypeName, PrimaryKeyNode.Value);
                }

                //Navigate in Facet node in the DigitalAsset_FacetRel Node
                //using NODE DigitalAsset_FacetRelNode pass the facet's relationship to RelatedFacetTypeCollection/TYPE constructed above inorder to generate the search xml recursively
                FacetRelNodeIterObj = DigitalAsset_FacetRelNode.Select("RELATEDFACETTYPECOLLECTION/TYPE");
                while (FacetRelNodeIterObj.MoveNext())
                {
                    // Child fragments are appended in tree order; a child without a key adds an
                    // empty string, which also leaves out its own descendants.
                    FacetSearchXml.Append(AddFacetHierarchyToBeSearched(FacetRelNodeIterObj.Current, ref FacetType_PrimaryKeyColl));
                }
                FacetSearchXml.Append("</RELATIONSHIP>");
            }

            // Without a PRIMARYKEY nothing was appended, so the result is empty.
            return (FacetSearchXml.ToString());
        }

        /// <summary>
        /// Checks and applies an update for one asset. DigitalAssetXML is the asset document with
        /// DIGITALASSETID under its root element, and AccessRight is checked against the section's
        /// security policy for non-admin users. Returns null on success, or the error collection
        /// XML of ALEngineErrorObj on any failure, including exceptions.
        /// </summary>
        private string UpdateDigitalAsset(string DigitalAssetXML, string AccessRight)
        {
            string ErrXML = null;
            XmlDocument DigitalAssetXMLDoc = null;
            string DigitalAssetID = null;
            XmlNode TempAssetSecurityPolicyNode = null;
            string TempOperationXML = null;
            string RetXML = null;
            XmlDocument XMLDoc = null;
            XmlNode TempNode = null;
            XmlNode SectionOwnerNode = null;
            XmlNode LastUpdatedOnNode = null;
            StringBuilder SearchXML = null;
            XmlNode AuditInfoNode = null;
            string AuditInformationInnerXml = null;
            Audits AuditObj = null;
            bool IsAuditStampingRequired = false;
            XmlNode ReviveByNode = null;
            bool CheckIfAssetDeleted = true;
            string TempAttr=null;
            XPathDocument NoDataXMLDoc = null;
            XPathNodeIterator FacetRelNodeIter = null;

            try
            {
                // QMQueueObj, OMIObj, OperObj, OperationXML and ErrorXML are not declared in this
                // method; they are class members shared with the rest of the class and are
                // replaced or overwritten on each call.
                QMQueueObj = new OperationQueue(true);
                SearchXML = new StringBuilder(1000);
                OMIObj = new OMInterface(base.UserID, base.Language, base.TenantName);

                DigitalAssetXMLDoc = new XmlDocument();
                // Malformed input throws here and is reported through the catch block as an update
                // failure.
                DigitalAssetXMLDoc.LoadXml(DigitalAssetXML);
                TempNode = DigitalAssetXMLDoc.DocumentElement;
                // DIGITALASSETID is required; without it the dereference throws and the catch
                // block handles it.
                DigitalAssetID = TempNode.SelectSingleNode("DIGITALASSETID").InnerText;

                //Get CheckIfAssetDeleted from the document
                TempAttr = ((XmlElement)TempNode).GetAttribute("CheckIfAssetDeleted");
                // bool.TryParse writes false when parsing fails, so a value other than 'true' or
                // 'false' turns the deleted check off, while an absent attribute keeps the default
                // of true.
                if (!string.IsNullOrEmpty(TempAttr))
                    bool.TryParse(TempAttr, out CheckIfAssetDeleted);

                //Get Digital Asset and Section related data
                SearchXML.AppendFormat(@"<SEARCH>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <FILTERID>1</FILTERID>
                                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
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
			                                                    <FIELDNAME>ASSETEXPIRED</FIELDNAME>
			                                                    <ALIAS>ASSETEXPIRED</ALIAS>
		                                                    </EXPRESSION> 
                                                            <EXPRESSION>
			                                                    <FIELDNAME>MARKEDASDELETED</FIELDNAME>
			                                                    <ALIAS>MARKEDASDELETED</ALIAS>
		                                                    </EXPRESSION>                                                           
	                                                    </SELECTLIST>
                                                        <FILTERLIST>
		                                                    <FILTER>
		                                                        <FILTERID>2</FILTERID>
		                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
		                                                        <OPERATOR>EQUALTO</OPERATOR>
		                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
	                                                        </FILTER>
                                                        </FILTERLIST>
                                                        <RELATIONSHIP NAME='DIGITALASSET_REVIVEDBY'>
                                                             <SELECTLIST>
		                                                        <EXPRESSION>
			                                                        <FIELDNAME>USERID</FIELDNAME>
			                                                        <ALIAS>USERID</ALIAS>
		                                                        </EXPRESSION>
	                                                        </SELECTLIST>
                                                        </RELATIONSHIP>
                                                    </RELATIONSHIP>                                                   
                                                </TARGETENTITY>
                                            </SEARCH>", TenantName, Language, Convert.ToString(UserID), Convert.ToString(SessionID), System.Security.SecurityElement.Escape(DigitalAssetID));

                // The search fetches, for the section holding this asset, the owner's USERID, the
                // security policy with its details, and the asset's ID, ASSETEXPIRED and
                // MARKEDASDELETED values plus the reviving user. The asset ID is XML-escaped since
                // it is placed in element text, and authorization is left to the checks below. A
                // non-null ErrorXML means the search failed.
                ErrorXML = OMIObj.GetHierarchialData(SearchXML.ToString(), ref RetXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", base.GetType().ToString(), "UpdateDigitalAsset", null, ErrorXML);
                    RetXML = ALEngineErrorObj.ErrorCollectionXML;
                    goto ReturnErr;
                }
                XMLDoc = new XmlDocument();
                // RetXML holds the search result only until an error path replaces it with error
                // XML.
                XMLDoc.LoadXml(RetXML);

                // A result without the asset under its section is reported as not found.
                if (XMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET") == null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETNOTFOUND", base.GetType().ToString(), "UpdateDigitalAsset", null, null);
                    RetXML = ALEngineErrorObj.ErrorCollectionXML;
                    goto ReturnErr;
                }

                //Check whether asset is deleted or not
                if (CheckIfAssetDeleted)
                {
                    // CheckIfAssetDeleted gets the stored DIGITALASSET node fetched above; a
                    // non-empty result is already error XML and is returned as it is.
                    ErrXML = CommonFunctionsObj.CheckIfAssetDeleted(XMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET"), "UpdateDigitalAsset", ALEngineErrorObj);
                    if (!string.IsNullOrEmpty(ErrXML))
                    {
                        RetXML = ErrXML;
                        goto ReturnErr;
                    }
                }


                // The expiry check uses the stored ASSETEXPIRED value, not the input's, and only
                // the exact text '1' counts as expired.
                if (IsAssetExpiryEnabled)
                {
                    //check whether asset is expired or not
                    if (XMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/ASSETEXPIRED[text()='1']") != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", base.GetType().ToString(), "UpdateDigitalAsset", null, null);
                        RetXML = ALEngineErrorObj.ErrorCollectionXML;
                        goto ReturnErr;
                    }
                }

                // Both nodes are read for every user but only used for non-admins.
                TempAssetSecurityPolicyNode = XMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
                SectionOwnerNode = XMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");

                //Check whether current user is administrator or not
                if (!IsUserAdmin)
                {
                    // For a non-admin the owner must exist, then the policy must exist, then
                    // IsAccessAllowed must pass, each with its own error code; admins skip all
                    // three checks.
                    if (SectionOwnerNode != null)
                    {
                        if (TempAssetSecurityPolicyNode != null)
                        {
                            // POLICYDETAILS must exist under the policy node, or the dereference
                            // throws and ends in the catch block.
                            if (!SectionObj.IsAccessAllowed(SectionOwnerNode.InnerText, TempAssetSecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, AccessRight))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", base.GetType().ToString(), "UpdateDigitalAsset", null, null);
                                RetXML = ALEngineErrorObj.ErrorCollectionXML;
                                goto ReturnErr;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND", base.GetType().ToString(), "UpdateDigitalAsset", null, null);
                            RetXML = ALEngineErrorObj.ErrorCollectionXML;
                            goto ReturnErr;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "UpdateDigitalAsset", null, null);
                        RetXML = ALEngineErrorObj.ErrorCollectionXML;
                        goto ReturnErr;
                    }
                }

                #region GENERATE ID'S AND UPDATE THE XML

                // An input LASTUPDATEDON is kept; only a missing one is filled, with the current
                // date from GetCurrentDateNode as inner XML.
                if (TempNode.SelectSingleNode("LASTUPDATEDON") == null)
                {
                    LastUpdatedOnNode = DigitalAssetXMLDoc.CreateElement("LASTUPDATEDON");
                    LastUpdatedOnNode.InnerXml = CommonFunctions.GetCurrentDateNode();
                    TempNode.AppendChild(LastUpdatedOnNode);
                }

                #endregion             

                #region GET AUDIT INFORMATION
                // AUDITINFORMATION is detached before the document is serialised, so it never
                // reaches UPDATEDATA; its content is kept for stamping after the update.
                AuditInfoNode = TempNode.SelectSingleNode("AUDITINFORMATION");
                if (AuditInfoNode != null)
                {
                    AuditInformationInnerXml = AuditInfoNode.InnerXml;
                    TempNode.RemoveChild(AuditInfoNode);

                    // This expiry branch reads the input's ASSETEXPIRED, not the stored one, and
                    // runs only when audit information came along; an input with ASSETEXPIRED '1'
                    // and no audit block neither stamps nor removes the reviving user.
                    if (TempNode.SelectSingleNode("ASSETEXPIRED") != null)
                    {
                        if (TempNode.SelectSingleNode("ASSETEXPIRED").InnerText == "1")
                        {
                            //Set the flag
                            IsAuditStampingRequired = true;

                            // The reviving user comes from the stored asset; with none stored,
                            // nothing is queued.
                            ReviveByNode = XMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSET_REVIVEDBY/USER/USERID");
                            //Call SQM Operation to Disassociate User
                            if (ReviveByNode != null)
                            {
                                // Added to the queue before UPDATEDATA, so it comes first in the
                                // queue executed below.
                                OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                                OperObj.AddParameter("CONTAINERID", DigitalAssetID);
                                OperObj.AddParameter("CONTAINSID", ReviveByNode.InnerText);
                                OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_REVIVEDBY");
                                QMQueueObj.AddOperation(OperObj);
                            }
                        }
                    }
                }
                #endregion

                #region CHANGE MANAGEMENT AUDIT

                // Runs on DigitalAssetXMLDoc before it is serialised, so whatever it sets becomes
                // part of the update.
                if (CommonFunctions.IsChangeManagementTrackingRequired(base.TenantName))
                {
                    //Get Facet Hierarchy
                    CommonFunctionsObj.ReadAsset_FacetTypeHierarchy(out NoDataXMLDoc);
                    // The hierarchy is walked from the TYPE nodes of RELATEDFACETTYPECOLLECTION
                    // under the document element returned by ReadAsset_FacetTypeHierarchy.
                    FacetRelNodeIter = NoDataXMLDoc.CreateNavigator().Select("*/RELATEDFACETTYPECOLLECTION/TYPE");
                    CommonFunctionsObj.SetPrimaryKeyandTrackChangesForAllFacetRelationshipNodes(FacetRelNodeIter, DigitalAssetXMLDoc, null);
                }

                #endregion

                #region ADD UPDATEDATA OPERATION TO THE QUEUE

                // The input string is replaced by the edited document here; the change event below
                // also uses this edited XML.
                DigitalAssetXML = DigitalAssetXMLDoc.InnerXml;
                OperObj = new Operation("ENTITY", "UPDATEDATA");
                OperObj.AddParameter("INPUTXML", DigitalAssetXML);
                QMQueueObj.AddOperation(OperObj);

                #endregion

                #region EXECUTE THE QUEUE
                OperationXML = QMQueueObj.Xml;
                // Every queued operation runs in this one call; OperationXML is passed by
                // reference, and a non-null ErrorXML means failure.
                ErrorXML = OMIObj.Execute(ref OperationXML);
                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED", base.GetType().ToString(), "UpdateDigitalAsset", null, ErrorXML);
                    RetXML = ALEngineErrorObj.ErrorCollectionXML;
                    goto ReturnErr;
                }

                #endregion EXECUTE THE QUEUE

                // Checked again after the queue ran, so the change event is raised only once the
                // update succeeded.
                if (CommonFunctions.IsChangeManagementTrackingRequired(base.TenantName))
                {
                    // The event carries the serialised input with the edits made above, not the
                    // stored state.
                    BusinessEvent.AppendChangeByRelationship(Convert.ToString(base.SessionID), Convert.ToString(base.UserID), base.TenantName, base.Language, "DAM", null, null, null, Convert.ToString(base.UserID), DateTime.Now, DigitalAssetXML,
                        null, "INNERXML", null, false, null);
                }

                //Stamp Audits if all the following conditions are true
                //1. Audits are Enabled
                //2. IsAuditStampingRequired is true
                //3. Audit information is there
                if (CommonFunctionsObj.IsAuditsEnabled())
                {
                    //Stamp Audit Information
                    if (IsAuditStampingRequired)
                    {
                        // Stamping runs after the update was executed, so a failure here returns
                        // an error even though the update went through.
                        if (!string.IsNullOrEmpty(AuditInformationInnerXml))
                        {
                            //Stamp Audit
                            AuditObj = new Audits(UserID, SessionID, Language, TenantName);
                            // Stamped as an asset expiry event, the only case that sets
                            // IsAuditStampingRequired.
                            ErrorXML = AuditObj.StampAudit(ref AuditInformationInnerXml, true, "DIGITAL LIBRARY", "ASSET EXPIRED");

                            if (!string.IsNullOrEmpty(ErrorXML))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_AUDIT_ENTRY_FAILED", base.GetType().ToString(), "UpdateDigitalAsset", null, ErrorXML);
                                RetXML = ALEngineErrorObj.ErrorCollectionXML;
                                goto ReturnErr;
                            }
                        }
                    }
                }

            }
            catch (Exception Exp)
            {
                // Covers parsing errors, missing nodes and exceptions from the called services;
                // the exception XML is logged, then RetXML is replaced by the error collection so
                // callers get the same format as on other failures.
                ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED", base.GetType().ToString(), "UpdateDigitalAsset", Exp, null);
                RetXML = ALEngineError.PrepareExceptionXML(Exp);
                Diagnostic.ExceptionTracing.LogError(base.TenantName, RetXML);
                RetXML = ALEngineErrorObj.ErrorCollectionXML;
                goto ReturnErr;
            }

            // Success returns null; every failure jumps to ReturnErr with RetXML holding the error
            // XML.
            return (null);
        ReturnErr:
            return (RetXML);
        }

        #endregion

    }
}
