// File: MoveDigitalAssetAlongWithChildAsset.cs
using System;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections.Specialized;
using Welbeza;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class DigitalAsset : ALBaseEngine
	{     
        #region MoveDigitalAssetAlongWithChildAsset

        /// <summary>
        /// Recreates one digital asset, with all its content revisions and child assets, as a new
        /// asset in TargetSectionID. It reads the asset by ID and rewrites its relationship nodes
        /// into flat RELATION elements. It then calls CreateDigitalAsset once per revision under a
        /// single fresh unique ID: every non-current revision first, the current one last. After
        /// each successful create, the child assets of that revision are handled by recursive calls
        /// that receive the new revision ID as ParentContentRevisionID and IsParentDigitalAsset
        /// false. Create and child failures are collected as errors, while read failures return at
        /// once.
        /// </summary>
        internal string MoveDigitalAssetAlongWithChildAsset(string ParentDigitalAssetID, string ParentDigitalAssetName, string DigitalAssetID, bool IsParentDigitalAsset, string ParentContentRevisionID, XmlDocument DigitalAssetXMLDoc, string TargetSectionID, string TargetSectionPath, string SectionPath, XmlNodeList RelationshipTypeNodes, bool IsAssetDeleted, string RecycleBinID)
        {
            string str_RetVal;
            DigitalAsset DAMObj;
            string str_OutputXml;
            string str_ContentRevisionOutputXml;
            XmlDocument xmlDoc_ContentRevision;
            XmlNode xNode_CopiedDigitalAssets;
            StringBuilder objStringBuilder = null;
            XmlNode xNode_DigitalAsset;
            XmlNode xNode_ContentRevision;
            string str_ContentRevisionID;
            XmlNode xNode_DigitalAsset_ContentRevision;
            ulong ulng_UniqueID = 0;
            bool flag_ChildAssetCopyFailed;
            string str_RelationshipName;
            XmlNodeList xNodeList_ChildAssetDigitalAssetIDs = null;
            XmlNodeList xNodeList_ChildAssetContentRevisions;
            XmlNode xNode_DAOwnerNodeOfTargetSection;
            XmlNode xNode_DAOwner;
            XmlNode xNode_DAOwnerID;
            string str_DAOwnerID;
            string str_PrimaryKey;
            XmlNode xNode_DigitalAssetTopic;
            XmlNode xNode_DigitalAssetActualTopic;
            XmlNode xNode_DigitalAssetRelNode;
            XmlNodeList xNodeList_ContentRevison;
            XmlNode xNode_CurrentContentRevision;
            XmlNode xNode_DigitalAsset_LockedBy;
            XmlNode xNode_LockedByRelshipNode;
            XmlNode xNode_LockedByRelNode;
            XmlNode xNode_DigitalAsset_FrozenBy;
            XmlNode xNode_FrozenByRelshipNode;
            XmlNode xNode_FrozenByRelNode;
            XmlNode xNode_DigitalAsset_ExpiredBy;
            XmlNode xNode_ExpiredByNode;
            XmlNode xNodeDigitalAsset_RevivedBy;
            XmlNode xNode_RevivedByNode;
            string str_LinkedAssetXML = null;
            XPathDocument xpathDoc_LinkedAssetxPath;
            XPathNavigator xpNav_LinkedAssetDoc = null;
            string str_ActualTopicUserID;
            XmlNodeList xNodeList_MetadataValue;
            XmlNodeList xNodeList_ChildMetadataValue;
            ALEngineError errObj = null;

            try
            {
                // DAMObj is a separate engine instance with the same user, language and tenant. It
                // is used only for the CreateDigitalAsset calls.
                DAMObj = new DigitalAsset(UserID, Language, TenantName);
               
                Cataloger CatalogerObj = new Cataloger(UserID, Language, TenantName);
                objStringBuilder = new StringBuilder();
                errObj = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();

                // The first search reads the asset itself: an equality filter on DigitalAssetID,
                // at most one result. It includes the current revision entity and the user or
                // topic IDs of the owner, topic, locked-by, frozen-by, expired-by and revived-by
                // relations. SearchObj is an instance field, replaced again for the revision
                // search and by every recursive call.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.GetAllFacets = true;
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "DIGITALASSET");
                SearchObj.AddFields("ENTITY", null, "DIGITALASSET");
                SearchObj.AddFields("ENTITY", null, "DIGITALASSET.DIGITALASSET_CURRENTREVISION");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_OWNER");
                SearchObj.AddFields("TOPICID", "DIGITALASSET.DIGITALASSET_TOPIC");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_LOCKEDBY");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_FROZENBY");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_EXPIREDBY");
                SearchObj.AddFields("USERID", "DIGITALASSET.DIGITALASSET_REVIVEDBY");

                str_OutputXml = null;
                // DoSearch returns error XML on failure and delivers results through the ref
                // string. Any non-null error aborts this call with a read error.
                ErrorXML = SearchObj.DoSearch(ref str_OutputXml);
                if (ErrorXML != null)
                {
                    errObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED", GetType().ToString(),"CopyDigitalAssets", null, ErrorXML);
                    str_RetVal = errObj.ErrorCollectionXML;
                    goto FINISH;
                }

                // LoadXml replaces the whole content of the caller's document. That same document
                // is also passed to every recursive call, and each call reloads it with its own
                // search result.
                DigitalAssetXMLDoc.LoadXml(str_OutputXml);

                if (IsParentDigitalAsset)
                {
                    // Only the top-level call reads the asset name. Recursive calls keep the name
                    // they were given, so child error messages name the top asset.
                    ParentDigitalAssetName = DigitalAssetXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/NAME").InnerText;
                }

                // Each relationship type node must carry a RelationshipName attribute and a
                // PRIMARYKEY child. Both are handed with the asset document to
                // RemovePrimaryKeyNodes before any node below is read.
                foreach (XmlNode RelationshipTypeNode in RelationshipTypeNodes)
                {
                    str_RelationshipName = RelationshipTypeNode.Attributes.GetNamedItem("RelationshipName").Value;
                    str_PrimaryKey = RelationshipTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;
                    CommonFunctions.RemovePrimaryKeyNodes(str_PrimaryKey, str_RelationshipName, DigitalAssetXMLDoc);
                }

                // xNode_CopiedDigitalAssets and xNode_DigitalAsset are the same DIGITALASSET node.
                // It is edited in place and serialized through OuterXml for each create.
                xNode_CopiedDigitalAssets = DigitalAssetXMLDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");

                flag_ChildAssetCopyFailed = false;
                xNode_DigitalAsset = xNode_CopiedDigitalAssets;

                #region DigitalAsset Node processing

                // The current revision ID is kept for the two XPath filters further down. The
                // whole DIGITALASSET_CURRENTREVISION wrapper is then removed, because revision
                // content comes from the second search.
                xNode_DigitalAsset_ContentRevision = xNode_DigitalAsset.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION");
                str_ContentRevisionID = xNode_DigitalAsset_ContentRevision.SelectSingleNode("CONTENTREVISIONID").InnerText;
                xNode_DigitalAsset.RemoveChild(xNode_DigitalAsset_ContentRevision.ParentNode);
               
                // The owner is rewritten, for example DIGITALASSET_OWNER > USER > USERID "7"
                // becomes a DIGITALASSET_OWNER element with TYPE="RELATION" and text "7". A
                // missing owner or USERID raises NullReferenceException, which the catch turns
                // into a move error.
                xNode_DAOwnerNodeOfTargetSection = xNode_DigitalAsset.SelectSingleNode("DIGITALASSET_OWNER");
                xNode_DAOwnerID = xNode_DAOwnerNodeOfTargetSection.SelectSingleNode("USER/USERID");
                str_DAOwnerID = xNode_DAOwnerID.InnerText;
                xNode_DigitalAsset.RemoveChild(xNode_DAOwnerNodeOfTargetSection);
                xNode_DAOwner = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_OWNER");
                ((XmlElement)xNode_DAOwner).SetAttribute("TYPE", "RELATION");
                xNode_DAOwner.InnerText = str_DAOwnerID;
                xNode_DigitalAsset.AppendChild(xNode_DAOwner);

                // DIGITALASSET_TOPIC must exist, or the next SelectSingleNode throws. When it
                // holds no TOPIC/TOPICID, the element is dropped instead of rewritten.
                xNode_DigitalAssetTopic = xNode_DigitalAsset.SelectSingleNode("DIGITALASSET_TOPIC");

                xNode_DigitalAssetActualTopic = xNode_DigitalAssetTopic.SelectSingleNode("TOPIC/TOPICID");
                if (xNode_DigitalAssetActualTopic != null)
                {
                    str_ActualTopicUserID = xNode_DigitalAssetActualTopic.InnerText;
                    xNode_DigitalAsset.RemoveChild(xNode_DigitalAssetTopic);
                    xNode_DigitalAssetTopic = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_TOPIC");
                    ((XmlElement)xNode_DigitalAssetTopic).SetAttribute("TYPE", "RELATION");
                    xNode_DigitalAssetTopic.InnerText = str_ActualTopicUserID;
                    xNode_DigitalAsset.AppendChild(xNode_DigitalAssetTopic);
                }
                else
                {
                    xNode_DigitalAsset.RemoveChild(xNode_DigitalAssetTopic);
                }

                // The new SECTION_DIGITALASSET relation has PARENTID="TRUE" and holds
                // TargetSectionID, which ties the recreated asset to the target section.
                xNode_DigitalAssetRelNode = DigitalAssetXMLDoc.CreateElement("SECTION_DIGITALASSET");
                ((XmlElement)xNode_DigitalAssetRelNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)xNode_DigitalAssetRelNode).SetAttribute("PARENTID", "TRUE");
                xNode_DigitalAssetRelNode.InnerText = TargetSectionID;
                xNode_DigitalAsset.AppendChild(xNode_DigitalAssetRelNode);

                // Locked-by, frozen-by, expired-by and revived-by are optional and follow the
                // owner pattern. The new flat element is appended and then the nested original is
                // removed.
                xNode_DigitalAsset_LockedBy = xNode_DigitalAsset.SelectSingleNode("DIGITALASSET_LOCKEDBY");
                if (xNode_DigitalAsset_LockedBy != null)
                {
                    xNode_LockedByRelshipNode = xNode_DigitalAsset_LockedBy.SelectSingleNode("USER/USERID");
                    xNode_LockedByRelNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_LOCKEDBY");
                    ((XmlElement)xNode_LockedByRelNode).SetAttribute("TYPE", "RELATION");
                    xNode_LockedByRelNode.InnerText = xNode_LockedByRelshipNode.InnerText;
                    xNode_DigitalAsset.AppendChild(xNode_LockedByRelNode);
                    xNode_DigitalAsset.RemoveChild(xNode_DigitalAsset_LockedBy);
                    xNode_DigitalAsset_LockedBy = null;
                    xNode_LockedByRelNode = null;
                    xNode_LockedByRelshipNode = null;
                }

                xNode_DigitalAsset_FrozenBy = xNode_DigitalAsset.SelectSingleNode("DIGITALASSET_FROZENBY");
                if (xNode_DigitalAsset_FrozenBy != null)
                {
                    xNode_FrozenByRelshipNode = xNode_DigitalAsset_FrozenBy.SelectSingleNode("USER/USERID");
                    xNode_FrozenByRelNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_FROZENBY");
                    ((XmlElement)xNode_FrozenByRelNode).SetAttribute("TYPE", "RELATION");
                    xNode_FrozenByRelNode.InnerText = xNode_FrozenByRelshipNode.InnerText;
                    xNode_DigitalAsset.AppendChild(xNode_FrozenByRelNode);
                    xNode_DigitalAsset.RemoveChild(xNode_DigitalAsset_FrozenBy);
                    xNode_DigitalAsset_FrozenBy = null;
                    xNode_FrozenByRelNode = null;
                    xNode_FrozenByRelshipNode = null;
                }

                xNode_DigitalAsset_ExpiredBy = xNode_DigitalAsset.SelectSingleNode("DIGITALASSET_EXPIREDBY");
                if (xNode_DigitalAsset_ExpiredBy != null)
                {
                    xNode_ExpiredByNode = xNode_DigitalAsset_ExpiredBy.SelectSingleNode("USER/USERID");
                    // The element created here is DIGITALASSET_EXPIREDBY, even though it is held
                    // in xNode_RevivedByNode. The revived-by block below likewise reuses the
                    // expired-by variable. Only the names passed to CreateElement decide the
                    // output.
                    xNode_RevivedByNode = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_EXPIREDBY");
                    ((XmlElement)xNode_RevivedByNode).SetAttribute("TYPE", "RELATION");
                    xNode_RevivedByNode.InnerText = xNode_ExpiredByNode.InnerText;
                    xNode_DigitalAsset.AppendChild(xNode_RevivedByNode);
                    xNode_DigitalAsset.RemoveChild(xNode_DigitalAsset_ExpiredBy);
                }

                xNodeDigitalAsset_RevivedBy = xNode_DigitalAsset.SelectSingleNode("DIGITALASSET_REVIVEDBY");
                if (xNodeDigitalAsset_RevivedBy != null)
                {
                    xNode_RevivedByNode = xNodeDigitalAsset_RevivedBy.SelectSingleNode("USER/USERID");
                    xNode_DigitalAsset_ExpiredBy = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_REVIVEDBY");
                    ((XmlElement)xNode_DigitalAsset_ExpiredBy).SetAttribute("TYPE", "RELATION");
                    xNode_DigitalAsset_ExpiredBy.InnerText = xNode_RevivedByNode.InnerText;
                    xNode_DigitalAsset.AppendChild(xNode_DigitalAsset_ExpiredBy);
                    xNode_DigitalAsset.RemoveChild(xNodeDigitalAsset_RevivedBy);
                }

                // IsAssetDeleted and RecycleBinID are passed unchanged to every recursive call, so
                // the whole child tree gets the same recycle-bin relation.
                if (IsAssetDeleted)
                {
                    //move the deleted digital asset as recycle bin(DA) relationship node is present
                    xNode_DigitalAsset_ExpiredBy = DigitalAssetXMLDoc.CreateElement("RECYCLEBIN_DIGITALASSET");
                    ((XmlElement)xNode_DigitalAsset_ExpiredBy).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)xNode_DigitalAsset_ExpiredBy).SetAttribute("PARENTID", "TRUE");
                    xNode_DigitalAsset_ExpiredBy.InnerText = RecycleBinID;
                    xNode_DigitalAsset.AppendChild(xNode_DigitalAsset_ExpiredBy);
                }

                //Relink Child Assets
                if (ParentContentRevisionID != null)
                {
                    xNode_DigitalAssetRelNode = DigitalAssetXMLDoc.CreateElement("CONTENTREVISION_CHILDASSET");
                    ((XmlElement)xNode_DigitalAssetRelNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)xNode_DigitalAssetRelNode).SetAttribute("PARENTID", "TRUE");
                    xNode_DigitalAssetRelNode.InnerText = ParentContentRevisionID;
                    xNode_DigitalAsset.AppendChild(xNode_DigitalAssetRelNode);
                }
                // This empty placeholder has its content replaced with exactly one CONTENTREVISION
                // before each create.
                xNode_ContentRevision = DigitalAssetXMLDoc.CreateElement("DIGITALASSET_CONTENTREVISION");
                ((XmlElement)xNode_ContentRevision).SetAttribute("TYPE", "RELATION");
                xNode_DigitalAsset.AppendChild(xNode_ContentRevision);

                #endregion

                #region BINDER FILE AND FILE
                
                // For FILE nodes two levels below DIGITALASSET, under FILESYSTEM/BINDER or
                // directly under FILESYSTEM, the FILEID is appended to PATH after a backslash.
                // PATH "store\bin" with FILEID "17" gives "store\bin\17". Files without FILEID
                // keep their PATH, and a FILE with FILEID but no PATH throws.
                xNodeList_MetadataValue = DigitalAssetXMLDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/*/*/FILESYSTEM/BINDER/FILE");
                foreach (XmlNode xNode_Metadeta in xNodeList_MetadataValue)
                {
                    if (xNode_Metadeta.SelectSingleNode("FILEID") != null)
                    {
                        xNode_Metadeta.SelectSingleNode("PATH").InnerText = xNode_Metadeta.SelectSingleNode("PATH").InnerText + @"\" +xNode_Metadeta.SelectSingleNode("FILEID").InnerText;
                    }
                }

                xNodeList_ChildMetadataValue = DigitalAssetXMLDoc.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/*/*/FILESYSTEM/FILE");
                foreach (XmlNode xNode_ChildMetadeta in xNodeList_ChildMetadataValue)
                {
                    if (xNode_ChildMetadeta.SelectSingleNode("FILEID") != null)
                    {
                        xNode_ChildMetadeta.SelectSingleNode("PATH").InnerText = xNode_ChildMetadeta.SelectSingleNode("PATH").InnerText + @"\" + xNode_ChildMetadeta.SelectSingleNode("FILEID").InnerText;
                    }
                }
                #endregion

                #region ContentRevision
                
                // The second search reads every CONTENTREVISION linked to the source asset. It
                // includes the rendition fields, the file content (ACTUALFILE in ReadFile transfer
                // mode) and the asset IDs of each revision's child assets.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.SearchAllFacets = false;
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFields("ENTITY", null, "CONTENTREVISION");

                SearchObj.AddFields("ENTITY", "ASSETRENDITIONID", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "NAME", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "RENDITIONTYPE", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "FILENAME", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "FILEFORMAT", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "FILESIZE", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "DPI", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "HEIGHT", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "WIDTH", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "DEPTH", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "MEDIACREATEDIN", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "ACTUALFILE", "CONTENTREVISION.CONTENTREVISION_RENDITION", true, false, true, OMFileTransferMode.ReadFile);

                //Relink Child Assets
                SearchObj.AddFields("ENTITY", "DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");

                str_ContentRevisionOutputXml = null;
                ErrorXML = SearchObj.DoSearch(ref str_ContentRevisionOutputXml);

                // A failed revision read aborts the call before anything has been created.
                if (ErrorXML != null)
                {
                    errObj.AppendError("DAMENGINE_DIGITALASSET_CONTENTREVISIONREADFAILED", GetType().ToString(), "CopyDigitalAssets", null, ErrorXML);
                    str_RetVal = errObj.ErrorCollectionXML;
                    goto FINISH;
                }

                xmlDoc_ContentRevision = new XmlDocument();
                xmlDoc_ContentRevision.LoadXml(str_ContentRevisionOutputXml);
                #endregion ContentRevision

                #region Linked Assets
                //For root IDDSX, format is DigitalAssetCollection/DigitalAsset/DigitalAssetID
                ErrorXML = GetLinkedAssets(str_OutputXml, "DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID", ref str_LinkedAssetXML);

                // GetLinkedAssets works on the original asset search output, using the root asset
                // ID path. An error aborts the call. Null or empty linked XML leaves
                // xpNav_LinkedAssetDoc null, and the linking step after the loop is then skipped.
                if(ErrorXML != null)
                {
                    errObj.AppendError("DAMENGINE_DIGITALASSET_LINKEDASSETSREADFAILED", GetType().ToString(), "MoveDigitalAssetAlongWithChildAsset", null, ErrorXML);
                    str_RetVal = errObj.ErrorCollectionXML;
                    goto FINISH;
                }

                if (!String.IsNullOrEmpty(str_LinkedAssetXML))
                {
                    xpathDoc_LinkedAssetxPath = new XPathDocument(new System.IO.StringReader(str_LinkedAssetXML));
                    xpNav_LinkedAssetDoc = xpathDoc_LinkedAssetxPath.CreateNavigator();
                }
                #endregion Linked Assets

                // One new ID is written into DIGITALASSETID before any create, so every revision
                // create below sends this same new ID. The source DigitalAssetID is still what the
                // linked-asset step receives.
                Welbeza.UniqueID.Read(ref ulng_UniqueID);
                xNode_CopiedDigitalAssets.SelectSingleNode("DIGITALASSETID").InnerText = ulng_UniqueID.ToString();
                objStringBuilder.Remove(0, objStringBuilder.Length);
                // The predicate selects every revision except the current one. With current
                // revision 42 and revisions 40, 41 and 42, the loop handles 40 and then 41 in the
                // search result's order, and 42 is handled after the loop.
                objStringBuilder.AppendFormat("CONTENTREVISIONCOLLECTION/CONTENTREVISION[CONTENTREVISIONID!={0}]", str_ContentRevisionID);
                xNodeList_ContentRevison = xmlDoc_ContentRevision.SelectNodes(objStringBuilder.ToString());
                foreach (XmlNode xNode_ChildDACR in xNodeList_ContentRevison)
                {
                    // The list is reset for each revision, so a revision without child assets
                    // cannot reuse the previous revision's children.
                    xNodeList_ChildAssetDigitalAssetIDs = null;
                    // Revision and rendition IDs are stripped before sending. The ID given to the
                    // new revision is read back from the create output below.
                    xNode_ChildDACR.RemoveChild(xNode_ChildDACR.SelectSingleNode("CONTENTREVISIONID"));

                    xNodeList_ChildAssetContentRevisions = xNode_ChildDACR.SelectNodes("CONTENTREVISION_RENDITION/ASSETRENDITION");
                    foreach (XmlNode xNode_CR in xNodeList_ChildAssetContentRevisions)
                    {
                        xNode_CR.RemoveChild(xNode_CR.SelectSingleNode("ASSETRENDITIONID"));
                    }

                    // The child asset IDs are captured, and the CONTENTREVISION_CHILDASSET element
                    // is removed from this revision before it is sent. The children are handled by
                    // recursion only after the create succeeds.
                    if (xNode_ChildDACR.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID").Count > 0)
                    {
                        xNodeList_ChildAssetDigitalAssetIDs = xNode_ChildDACR.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID");
                        xNode_ChildDACR.RemoveChild(xNode_ChildDACR.SelectSingleNode("CONTENTREVISION_CHILDASSET"));
                    }

                    // The placeholder now holds only this revision, replacing whatever the
                    // previous iteration put there.
                    xNode_ContentRevision.InnerXml = xNode_ChildDACR.OuterXml;

                    str_OutputXml = xNode_CopiedDigitalAssets.OuterXml;
                    // If a non-current revision fails to create, an error is recorded and the loop
                    // moves on. The child assets of that revision are not moved.
                    ErrorXML = DAMObj.CreateDigitalAsset(true, ref str_OutputXml);
                    if (ErrorXML != null)
                    {
                        objStringBuilder.Remove(0, objStringBuilder.Length);
                        // A top-level failure names only the asset. A failure inside a recursive
                        // call also names the child asset, read from the NAME of the node being
                        // sent.
                        if (IsParentDigitalAsset)
                        {
                            objStringBuilder.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1}", SectionPath, ParentDigitalAssetName);
                            CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetID, ParentDigitalAssetName, objStringBuilder.ToString());
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                            errObj.AppendError("DAMENGINE_DIGITALASSET_MOVINGDIGITALASSETSFAILED", GetType().ToString(),
                                "MoveDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        }
                        else
                        {
                            objStringBuilder.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1} ChildAsset: {2}", SectionPath, ParentDigitalAssetName, xNode_CopiedDigitalAssets.SelectSingleNode("NAME").InnerText);
                            CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetID, ParentDigitalAssetName, objStringBuilder.ToString());
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                            strdict_AdditionalInfo.Add("CHILDDIGITALASSETNAME", xNode_CopiedDigitalAssets.SelectSingleNode("NAME").InnerText);
                            errObj.AppendError("DAMENGINE_DIGITALASSET_MOVINGCHILDDIGITALASSETSFAILED", GetType().ToString(),
                                "MoveDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        }
                    }
                    else
                    {
                        // On success the create output replaces the shared document. Its new
                        // CONTENTREVISIONID becomes ParentContentRevisionID for this revision's
                        // children. The parameter is overwritten on every successful revision.
                        DigitalAssetXMLDoc.LoadXml(str_OutputXml);

                        ParentContentRevisionID = DigitalAssetXMLDoc.SelectSingleNode("DIGITALASSET/DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
                        if (xNodeList_ChildAssetDigitalAssetIDs != null)
                        {
                            // Each child ID gets its own recursive call. A failure sets the flag
                            // and wraps the child's error XML in a MOVINGCHILDDIGITALASSETSFAILED
                            // entry, and the remaining children are still tried.
                            foreach (XmlNode xNode_DigitalAssetID in xNodeList_ChildAssetDigitalAssetIDs)
                            {
                                // Child failures set the flag, and their errors are added to
                                // this call's collection.
                                ErrorXML = MoveDigitalAssetAlongWithChildAsset(ParentDigitalAssetID, ParentDigitalAssetName, xNode_DigitalAssetID.InnerText, false, ParentContentRevisionID, DigitalAssetXMLDoc, TargetSectionID, TargetSectionPath, SectionPath, RelationshipTypeNodes, IsAssetDeleted, RecycleBinID);
                                if (ErrorXML != null)
                                {
                                    flag_ChildAssetCopyFailed = true;
                                    errObj.AppendError("DAMENGINE_DIGITALASSET_MOVINGCHILDDIGITALASSETSFAILED", GetType().ToString(), "MoveDigitalAssetAlongWithChildAsset", null, ErrorXML);
                                    
                                }
                            }
                        }
                    }
                }

                // The builder is reset and then holds the filter for the current revision. If no
                // revision with that ID is found, the node is null, and the NullReferenceException
                // that follows ends in the catch.
                objStringBuilder.Remove(0, objStringBuilder.Length);
                objStringBuilder.AppendFormat("CONTENTREVISIONCOLLECTION/CONTENTREVISION[CONTENTREVISIONID={0}]", str_ContentRevisionID);
                xNode_CurrentContentRevision = xmlDoc_ContentRevision.SelectSingleNode(objStringBuilder.ToString());

                xNode_CurrentContentRevision.RemoveChild(xNode_CurrentContentRevision.SelectSingleNode("CONTENTREVISIONID"));

                // The current revision's rendition IDs are stripped, as for the other revisions.
                xNodeList_ChildAssetContentRevisions = xNode_CurrentContentRevision.SelectNodes("CONTENTREVISION_RENDITION/ASSETRENDITION");
                foreach (XmlNode xNode_CR in xNodeList_ChildAssetContentRevisions)
                {
                    xNode_CR.RemoveChild(xNode_CR.SelectSingleNode("ASSETRENDITIONID"));
                }

                // The placeholder gets the current revision, replacing the last non-current one.
                xNode_ContentRevision.InnerXml = xNode_CurrentContentRevision.OuterXml;
                str_OutputXml = xNode_CopiedDigitalAssets.OuterXml;

                // Linked-asset relationships are added only for the current revision's create,
                // using the source asset ID and the navigator built above. A failure aborts the
                // call, after the non-current revisions have already been created.
                if (xpNav_LinkedAssetDoc != null)
                {
                    ErrorXML = GetRelshipNodeForDigitalAsset_LinkAsset(DigitalAssetXMLDoc, xNode_CopiedDigitalAssets, DigitalAssetID, xpNav_LinkedAssetDoc);
                    if(ErrorXML != null)
                    {
                        errObj.AppendError("DAMENGINE_DIGITALASSET_LINKEDASSETSRELSHIPNODECREATIONFAILED", GetType().ToString(), "MoveDigitalAssetAlongWithChildAsset", null, ErrorXML);
                        str_RetVal = errObj.ErrorCollectionXML;
                        goto FINISH;
                    }
                }
                // The asset is serialized again here so the relationship nodes just added are
                // included; the string from before the linking step would lack them.
                str_OutputXml = xNode_CopiedDigitalAssets.OuterXml;
                

                ErrorXML = DAMObj.CreateDigitalAsset(true, ref str_OutputXml);

                if (ErrorXML == null)
                {
                    DigitalAssetXMLDoc.LoadXml(str_OutputXml);


                    ParentContentRevisionID = DigitalAssetXMLDoc.SelectSingleNode("DIGITALASSET/DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText; 
                    // Child IDs are read directly from the current revision node returned by the
                    // search. Each child is recreated against the new revision ID read from the
                    // create output.
                    xNodeList_ChildAssetDigitalAssetIDs = xNode_CurrentContentRevision.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID");
                    foreach (XmlNode xNode_DigitalAssetID in xNodeList_ChildAssetDigitalAssetIDs)
                    {
                        ErrorXML = MoveDigitalAssetAlongWithChildAsset(ParentDigitalAssetID, ParentDigitalAssetName, xNode_DigitalAssetID.InnerText, false, ParentContentRevisionID, DigitalAssetXMLDoc, TargetSectionID, TargetSectionPath, SectionPath, RelationshipTypeNodes, IsAssetDeleted, RecycleBinID);
                        if (ErrorXML != null)
                        {
                            flag_ChildAssetCopyFailed = true;
                            errObj.AppendError("DAMENGINE_DIGITALASSET_MOVINGCHILDDIGITALASSETSFAILED", GetType().ToString(), "MoveDigitalAssetAlongWithChildAsset", null, ErrorXML);
                        }
                    }
                }
                else
                {
                    // A failed current-revision create gets the same error format as in the loop.
                    // Children of the current revision are not moved.
                    objStringBuilder.Remove(0, objStringBuilder.Length);
                    if (IsParentDigitalAsset)
                    {
                        objStringBuilder.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1}", SectionPath, ParentDigitalAssetName);
                        CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetID, ParentDigitalAssetName, objStringBuilder.ToString());
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                        errObj.AppendError("DAMENGINE_DIGITALASSET_MOVINGDIGITALASSETSFAILED", GetType().ToString(),
                            "MoveDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
                    else
                    {
                        objStringBuilder.AppendFormat("DigitalAsset move failed. Source Section: {0} DigitalAsset: {1} ChildAsset: {2}", SectionPath, ParentDigitalAssetName, xNode_CopiedDigitalAssets.SelectSingleNode("NAME").InnerText);
                        CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetID, ParentDigitalAssetName, objStringBuilder.ToString());
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                        strdict_AdditionalInfo.Add("CHILDDIGITALASSETNAME", xNode_CopiedDigitalAssets.SelectSingleNode("NAME").InnerText);
                        errObj.AppendError("DAMENGINE_DIGITALASSET_MOVINGCHILDDIGITALASSETSFAILED", GetType().ToString(),
                            "MoveDigitalAssetAlongWithChildAsset", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception, the error is built from ex and the collection so far is
                // returned. That includes any create or child errors already appended.
                objStringBuilder.Remove(0, objStringBuilder.Length);
                objStringBuilder.AppendFormat("Exception thrown while moving DigitalAssets. Message : {0}", ex.Message);
                errObj.AppendError("DAMENGINE_DIGITALASSET_MOVINGDIGITALASSETSFAILED", GetType().ToString(), "MoveDigitalAssetAlongWithChildAsset", ex, null);
                str_RetVal = errObj.ErrorCollectionXML;
                goto FINISH;
            }

            // On a normal end, the result holds every create and child error gathered across all
            // revisions.
            return errObj.ErrorCollectionXML;
        FINISH: return str_RetVal;
        }

        #endregion
    }
}
