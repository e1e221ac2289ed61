/*
 * Copies one digital asset, and through recursion every child asset linked to its current content
 * revision, into a target section. It reads the source asset with its current revision, facets,
 * user relationships and, on request, comment topics. It strips identifiers, counters and
 * timestamps, and rewrites nested relationships as flat RELATION elements that point at the target
 * section, the users and any parent revision. Each rendition file is marked for a copy to the
 * target vault's mount point. Options in CopyXMLDoc decide whether comments are copied, which
 * relations are excluded and what raw XML is appended. When CreateDigitalAsset succeeds, the new
 * content revision ID is handed to a recursive call for each child, and errors are logged against
 * JobDetailsID and collected into the returned error XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.Text;
using System.Xml.Xsl;
using Welbeza;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// The Section class provides methods for all Section related services.
    /// </summary>
    /// <remarks>
    /// This class has methods for creation of Section, updation of Section, destruction of Section,
    /// reading Section's properties, read's informations related to Section like its DigitalAssets and etc.
    /// </remarks>
    /// <seealso cref="Section"/>

    public partial class Section : ALBaseEngine
    {
        /// <summary>
        /// Returns the XML of an ALEngineError collection. The same property is returned on
        /// success, so callers test for a non-null result. IsVersoningEnabled only affects the
        /// CreateDigitalAsset call for this asset, because children are always copied with false. A
        /// null ParentContentRevisionID means no CONTENTREVISION_CHILDASSET link is added.
        /// CopyXMLDoc and CatalogJobDetailsXMLDoc are passed by ref and unchanged to each child
        /// call. CopyXMLDoc is only read here.
        /// </summary>
        private string CopyDigitalAssetAlongWithChildAsset(bool IsVersoningEnabled, string ParentDigitalAssetID,
                                                            string ParentDigitalAssetName, string DigitalAssetID,
                                                            bool IsParentDigitalAsset, string ParentContentRevisionID,
                                                            string TargetSectionID, string TargetSectionPath, XmlNode TargetVaultNode,
                                                            string SectionPath, string JobDetailsID, bool FromCopySection,
                                                            XmlNodeList RelationshipTypeNodes,
                                                            ref XmlDocument CopyXMLDoc, ref XmlDocument CatalogJobDetailsXMLDoc)
        {
            #region Variable Declarations

            // s_ReturnXML does two jobs. It first receives the linked-asset XML from
            // GetLinkedAssets, and on the early-return paths it is later overwritten with the
            // error collection XML.
            string s_ReturnXML = null, s_DigitalAssetXML = null;
            XmlNode DigitalAssetNode = null, RelshipNode = null;
            StringBuilder sb_readXML = null, sb_ErrorDetails = null;
            string parentID = null, Value = null, ContentRevisionID = null;
            // strArr_ExcludeRelation is the separator array used to split EXCLUDERELATION text on
            // commas, not a list of relation names.
            string[] strArr_ExcludeRelation = { "," }, strArr_ExcludedNodes = null;
            XmlNodeList RenditionNodeList = null;
            XmlNode ChildAssetNode = null;
            DigitalAsset DigitalAssetObj = null;
            string strREndintionNodes = null;
            XmlDocument xd_ConRevisioNDigitalAssetCollection = null;
            XmlDocument xd_ContentRevisionCollection = null;
            StringBuilder sb_ConRevID = null;
            XmlNode RevisionNode = null;
            XmlNodeList ChildAssetNodeList = null;
            string s_ChildAssetXML = null;
            ALEngineError engErr = null;
            XmlNode NODE = null, RelationNode = null;
            XmlNode sectionNode = null, DigitalAssetSharedID = null;
            XPathDocument resultDoc = null;
            XPathNavigator ChildReader = null;
            DigitalAsset daDigitalAssetObj = null;
            XmlNode DigitalAssetNodeChild = null;
            XmlNode OperationNode = null;
            XmlNode BinderNode = null;

            XmlNodeList FileNodes;

            #endregion Variable Declarations

            try
            {
                // The helpers and the error collector are created anew on every call. A recursive
                // child call therefore has its own engErr, and its errors reach this call only
                // through its returned XML.
                DigitalAssetObj = new DigitalAsset(UserID, Language, TenantName);
                Cataloger CatalogerObj = new Cataloger(UserID, Language, TenantName);
                sb_readXML = new StringBuilder(NodeCountForOperation);
                sb_ConRevID = new StringBuilder();
                sb_ErrorDetails = new StringBuilder();
                engErr = new ALEngineError();
                // strdict_AdditionalInfo, OMIObj, SearchObj and ErrorXML are class members, not
                // locals. Each call, including every recursive child call, reassigns them, so the
                // parent continues with whatever the last child left. Each use of
                // strdict_AdditionalInfo clears it first.
                strdict_AdditionalInfo = new StringDictionary();
                xd_ConRevisioNDigitalAssetCollection = new XmlDocument();

                OMIObj = new OMInterface(UserID, Language, TenantName);

                string s_DigitalAssetmounPath = null;
                bool i_OnMediaServer = false;

                // get the mountpoint from the caller
                s_DigitalAssetmounPath = TargetVaultNode.SelectSingleNode("MOUNTPOINT").InnerText;

                // MOUNTPOINT must exist, or the line above throws into the catch block.
                // ONMEDIASERVER is optional and defaults to false. When present, Boolean.Parse
                // accepts only "true" or "false" in any letter case, and any other text throws a
                // FormatException that fails the whole copy through the catch block.
                XmlNode OnMediaServerNode = TargetVaultNode.SelectSingleNode("ONMEDIASERVER");

                if (OnMediaServerNode != null && !String.IsNullOrEmpty(OnMediaServerNode.InnerText))
                {
                    i_OnMediaServer = Boolean.Parse(OnMediaServerNode.InnerText);
                }
                else
                {
                    i_OnMediaServer = false;
                }

                // The first search reads the asset by its ID with its current content revision,
                // without an authorization check or all facets. The query is plain text that is
                // closed at the end of the builder, so every optional relationship block appended
                // in between lands inside TARGETENTITY.
                sb_readXML.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                </FILTERLIST>		                                               
		                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'>
		                                                </RELATIONSHIP>",
                        TenantName, Language, UserID, SessionID, DigitalAssetID);

                // The source section link and its PATH are only requested when no SectionPath was
                // given. Recursive child calls pass the path found further down, so children never
                // request it.
                if (String.IsNullOrEmpty(SectionPath))
                {
                    sb_readXML.AppendFormat(@"<RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                <SELECTLIST>																																				
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>");
                }

                sb_readXML.AppendFormat(@"<RELATIONSHIP NAME='DIGITALASSET_LOCKEDBY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
	                                                    <RELATIONSHIP NAME='DIGITALASSET_FROZENBY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>USERID</FIELDNAME>
					                                                <ALIAS>USERID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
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
		                                                </RELATIONSHIP>");
                // Comment topics with their forum ID and posts are read when either a per-asset or
                // a list-wide ISCOPYCOMMENT element exists. Only the element's presence matters.
                // The same two-part test decides the topic rewrite later, so both places must
                // change together.
                if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET[DIGITALASSETID='" + DigitalAssetID + "']/ISCOPYCOMMENT") != null ||
                    CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/ISCOPYCOMMENT") != null)
                {
                    sb_readXML.Append(@"<RELATIONSHIP NAME='DIGITALASSET_TOPIC'>
	                                                        <RELATIONSHIP NAME='FORUMTOPIC'>
                                                                <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>FORUMID</FIELDNAME>
					                                                    <ALIAS>FORUMID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
                                                            </RELATIONSHIP>
	                                                        <RELATIONSHIP NAME='TOPICPOST'></RELATIONSHIP>
		                                                </RELATIONSHIP>");
                }
                sb_readXML.Append("</TARGETENTITY></SEARCH>");

                s_DigitalAssetXML = null;
                // A non-null ErrorXML means the read failed. The error is added to engErr and
                // logged for the job with the source and target paths, and the collection is
                // returned at once with nothing created.
                ErrorXML = OMIObj.GetHierarchialData(sb_readXML.ToString(), ref s_DigitalAssetXML);
                if (ErrorXML != null)
                {
                    engErr.AppendError("DAMENGINE_SECTION_DIGITALASSETREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);

                    sb_ErrorDetails.Remove(0, sb_ErrorDetails.Length);
                    sb_ErrorDetails.AppendFormat("DigitalAsset read failed.Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);

                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPY_DIGITALASSETREADFAILED",
                                                                JobDetailsID, sb_ErrorDetails.ToString(), null, null, ErrorType.Error);

                    s_ReturnXML = engErr.ErrorCollectionXML;
                    return s_ReturnXML;
                }

                // The second search reads the same asset with all facets but selects only
                // DIGITALASSETID. Whatever it returns beyond that ID is merged into the first
                // result below.
                sb_readXML = new StringBuilder();
                sb_readXML.AppendFormat(@"<SEARCH>
	                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                        <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                        <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
	                                        <TARGETENTITY>
		                                        <FILTERLIST>
			                                        <FILTER>
				                                        <FILTERID>1</FILTERID>
				                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                        <OPERATOR>EQUALTO</OPERATOR>
				                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                        </FILTER>
		                                        </FILTERLIST>
                                                <SELECTLIST>
	                                                <EXPRESSION>
		                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
		                                                <ALIAS>DIGITALASSETID</ALIAS>
	                                                </EXPRESSION>
                                                </SELECTLIST>
	                                        </TARGETENTITY>
                                        </SEARCH>", TenantName, Language, UserID, SessionID, DigitalAssetID);

                s_ChildAssetXML = null;
                ErrorXML = OMIObj.GetHierarchialData(sb_readXML.ToString(), ref s_ChildAssetXML);
                if (ErrorXML != null)
                {
                    engErr.AppendError("DAMENGINE_SECTION_DIGITALASSETREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);

                    sb_ErrorDetails.Remove(0, sb_ErrorDetails.Length);
                    sb_ErrorDetails.AppendFormat("DigitalAsset read failed.Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);

                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPY_DIGITALASSETREADFAILED",
                                                                JobDetailsID, sb_ErrorDetails.ToString(), null, null, ErrorType.Error);

                    s_ReturnXML = engErr.ErrorCollectionXML;
                    return s_ReturnXML;
                }

                // The facet result is cut down to its inner fragment by exact text replacement.
                // For example,
                // "<DIGITALASSETCOLLECTION><DIGITALASSET><DIGITALASSETID>42</DIGITALASSETID><F>..</F></DIGITALASSET></DIGITALASSETCOLLECTION>"
                // becomes "<F>..</F>". A replacement only takes effect when the serialized text
                // matches exactly, with no attributes or whitespace in the tags.
                xd_ConRevisioNDigitalAssetCollection.LoadXml(s_DigitalAssetXML);
                s_ChildAssetXML = s_ChildAssetXML.Replace("<DIGITALASSETID>" + DigitalAssetID + "</DIGITALASSETID>", "");
                s_ChildAssetXML = s_ChildAssetXML.Replace("<DIGITALASSETCOLLECTION><DIGITALASSET>", "");
                s_ChildAssetXML = s_ChildAssetXML.Replace("</DIGITALASSET></DIGITALASSETCOLLECTION>", "");

                // Setting InnerXml re-parses the old content plus the fragment, so the leftover
                // must be well-formed XML. If the first read returned no DIGITALASSET, this throws
                // into the catch block.
                xd_ConRevisioNDigitalAssetCollection.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET").InnerXml =
                    xd_ConRevisioNDigitalAssetCollection.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET").InnerXml + s_ChildAssetXML;

                // For each FILE two levels below the asset inside FILESYSTEM/BINDER, the FILEID is
                // appended to PATH with a backslash. For example, PATH "Vault\Docs" with FILEID
                // "77" becomes "Vault\Docs\77". A FILE that has a FILEID but no PATH throws.
                FileNodes = xd_ConRevisioNDigitalAssetCollection.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/*/*/FILESYSTEM/BINDER/FILE");
                foreach(XmlNode f in FileNodes)
                {
                    if (f.SelectSingleNode("FILEID") != null)
                    {
                        f.SelectSingleNode("PATH").InnerText = f.SelectSingleNode("PATH").InnerText + "\\" + f.SelectSingleNode("FILEID").InnerText;
                    }
                }

                 // This applies the same PATH and FILEID join to FILE elements directly under
                 // FILESYSTEM, without a BINDER.
                 FileNodes = xd_ConRevisioNDigitalAssetCollection.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET/*/*/FILESYSTEM/FILE");
                foreach(XmlNode f in FileNodes)
                {
                    if (f.SelectSingleNode("FILEID") != null)
                    {
                        f.SelectSingleNode("PATH").InnerText = f.SelectSingleNode("PATH").InnerText + "\\" + f.SelectSingleNode("FILEID").InnerText;
                    }

                }
                
                // Only the top-level call takes the name from the source asset. Children are
                // called with false and keep the name they receive, so child error messages name
                // the top asset.
                if (IsParentDigitalAsset)
                {
                    ParentDigitalAssetName = xd_ConRevisioNDigitalAssetCollection.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/NAME").InnerText;
                }

                // RemovePrimaryKeyNodes receives the whole merged document along with each
                // metadata node's PRIMARYKEY text and RelationshipName attribute. A metadata node
                // that lacks either one throws, which ends in the catch block.
                foreach (XmlNode xnRelationshipTypeNode in RelationshipTypeNodes)
                {
                    // Optimization: Get the primary key and relationship attribute 
                    // tag from pre-read relationship meta-data
                    String sRelationshipAttribute =
                        xnRelationshipTypeNode.Attributes.GetNamedItem("RelationshipName").Value;
                    Value = xnRelationshipTypeNode.SelectSingleNode("PRIMARYKEY").InnerText;

                    CommonFunctions.RemovePrimaryKeyNodes(Value, sRelationshipAttribute, xd_ConRevisioNDigitalAssetCollection);
                }

                DigitalAssetNode = xd_ConRevisioNDigitalAssetCollection.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");
                // This depends on the SECTION_DIGITALASSET relationship having been requested
                // above under the same condition, so the source section link is taken out before
                // the target's is added.
                if (String.IsNullOrEmpty(SectionPath))
                {
                    // The read must contain SECTION/SECTIONID and SECTION/PATH. The path assigned
                    // here becomes the source path for every later message and is passed on to
                    // each child call.
                    sectionNode = DigitalAssetNode.SelectSingleNode("SECTION_DIGITALASSET");
                    parentID = sectionNode.SelectSingleNode("SECTION/SECTIONID").InnerText;
                    SectionPath = sectionNode.SelectSingleNode("SECTION/PATH").InnerText;
                    DigitalAssetNode.RemoveChild(sectionNode);
                }

                daDigitalAssetObj = new DigitalAsset(UserID, Language, TenantName);
                // This runs before DIGITALASSETID is removed further down, because the given XPath
                // points at that ID inside the serialized asset.
                ErrorXML = daDigitalAssetObj.GetLinkedAssets(DigitalAssetNode.OuterXml, "DIGITALASSET/DIGITALASSETID", ref s_ReturnXML);
                if (ErrorXML != null)
                {
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

                    engErr.AppendError("DAMENGINE_DIGITALASSET_LINKEDASSETSREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);

                    sb_ErrorDetails.Remove(0, sb_ErrorDetails.Length);
                    sb_ErrorDetails.AppendFormat("DigitalAsset's link read failed.Source Section : {0} Target Section : {1}.",
                                                    SectionPath, TargetSectionPath);

                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_COPY_LINKEDASSETSREADFAILED",
                                                                JobDetailsID, sb_ErrorDetails.ToString(), ErrorXML,
                                                                strdict_AdditionalInfo, ErrorType.Error);

                    s_ReturnXML = engErr.ErrorCollectionXML;
                    return s_ReturnXML;
                }

                // An empty linked-asset result leaves ChildReader null, which skips the
                // link-relationship step after the revision is built.
                if (!String.IsNullOrEmpty(s_ReturnXML))
                {
                    resultDoc = new XPathDocument(new System.IO.StringReader(s_ReturnXML));
                    ChildReader = resultDoc.CreateNavigator();
                }

                // The source ID and the whole DIGITALASSET_CURRENTREVISION wrapper, the parent of
                // the CONTENTREVISION node, are removed so the create call does not get them. The
                // revision ID is kept for the revision search. An asset with no current revision
                // throws here.
                DigitalAssetNodeChild = DigitalAssetNode.SelectSingleNode("DIGITALASSETID");
                ChildAssetNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION");
                ContentRevisionID = ChildAssetNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
                DigitalAssetNode.RemoveChild(ChildAssetNode.ParentNode);
                DigitalAssetNode.RemoveChild(DigitalAssetNodeChild);

                // The copy starts with a download count of "0" when the element exists.
                // NEXTVERSIONNUMBER is dropped when present.
                XmlNode DownloadCount = DigitalAssetNode.SelectSingleNode("DOWNLOADCOUNT");
                if (DownloadCount != null)
                {
                    DownloadCount.InnerText = "0";
                }

                XmlNode NextVersionNode = DigitalAssetNode.SelectSingleNode("NEXTVERSIONNUMBER");
                if (NextVersionNode != null)
                {
                    DigitalAssetNode.RemoveChild(NextVersionNode);
                }

                // This link replaces the removed source section link. Its text is the target
                // section ID, marked TYPE="RELATION" and PARENTID="TRUE".
                RelationNode = xd_ConRevisioNDigitalAssetCollection.CreateElement("SECTION_DIGITALASSET");
                ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)RelationNode).SetAttribute("PARENTID", "TRUE");
                RelationNode.InnerText = TargetSectionID;
                DigitalAssetNode.AppendChild(RelationNode);

                // Handling for locked Digital Assets.
                RelshipNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_LOCKEDBY");
                // Each user relationship read as nested USER/USERID is flattened. For example,
                // <DIGITALASSET_LOCKEDBY><USER><USERID>5</USERID></USER></DIGITALASSET_LOCKEDBY>
                // becomes <DIGITALASSET_LOCKEDBY TYPE="RELATION">5</DIGITALASSET_LOCKEDBY>. The
                // new element is appended before the old one is removed, and RelshipNode still
                // refers to the old one. A relation without USER/USERID throws.
                if (RelshipNode != null)
                {
                    NODE = RelshipNode.SelectSingleNode("USER/USERID");
                    RelationNode = xd_ConRevisioNDigitalAssetCollection.CreateElement("DIGITALASSET_LOCKEDBY");
                    ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                    RelationNode.InnerText = NODE.InnerText;
                    DigitalAssetNode.AppendChild(RelationNode);
                    DigitalAssetNode.RemoveChild(RelshipNode);
                    RelationNode = null;
                    NODE = null;
                }
                // This applies the same flattening to the frozen-by user.
                RelshipNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_FROZENBY");
                if (RelshipNode != null)
                {
                    NODE = RelshipNode.SelectSingleNode("USER/USERID");
                    RelationNode = xd_ConRevisioNDigitalAssetCollection.CreateElement("DIGITALASSET_FROZENBY");
                    ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                    RelationNode.InnerText = NODE.InnerText;
                    DigitalAssetNode.AppendChild(RelationNode);
                    DigitalAssetNode.RemoveChild(RelshipNode);
                    RelationNode = null;
                    NODE = null;
                }
                // This applies the same flattening to the expired-by user.
                RelshipNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_EXPIREDBY");
                if (RelshipNode != null)
                {
                    NODE = RelshipNode.SelectSingleNode("USER/USERID");
                    RelationNode = xd_ConRevisioNDigitalAssetCollection.CreateElement("DIGITALASSET_EXPIREDBY");
                    ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                    RelationNode.InnerText = NODE.InnerText;
                    DigitalAssetNode.AppendChild(RelationNode);
                    DigitalAssetNode.RemoveChild(RelshipNode);
                }
                // This applies the same flattening to the revived-by user.
                RelshipNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_REVIVEDBY");
                if (RelshipNode != null)
                {
                    NODE = RelshipNode.SelectSingleNode("USER/USERID");
                    RelationNode = xd_ConRevisioNDigitalAssetCollection.CreateElement("DIGITALASSET_REVIVEDBY");
                    ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                    RelationNode.InnerText = NODE.InnerText;
                    DigitalAssetNode.AppendChild(RelationNode);
                    DigitalAssetNode.RemoveChild(RelshipNode);
                }

				// In recursive calls this value is the new revision ID of the parent copy just
				// created, so the child copy becomes a child of that revision. In the top-level
				// call the caller's value is used as given.
				if (ParentContentRevisionID != null)
                {
                    RelshipNode = xd_ConRevisioNDigitalAssetCollection.CreateElement("CONTENTREVISION_CHILDASSET");
                    ((XmlElement)RelshipNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)RelshipNode).SetAttribute("PARENTID", "TRUE");
                    RelshipNode.InnerText = ParentContentRevisionID;
                    DigitalAssetNode.AppendChild(RelshipNode);
                }

                // The revision relation is appended empty now and filled once the revision search
                // has run, so it sits after the relations appended above.
                RevisionNode = xd_ConRevisioNDigitalAssetCollection.CreateElement("DIGITALASSET_CONTENTREVISION");
                ((XmlElement)RevisionNode).SetAttribute("TYPE", "RELATION");                
                DigitalAssetNode.AppendChild(RevisionNode);

                // Read the contentrevision of the DigitalAsset along with the renditions
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                // Two filters, the asset ID through the revision's relation path and the current
                // revision ID, together with a result size of 1, restrict the read to the current
                // revision. It returns the full revision entity, the listed rendition fields and
                // the IDs of its child assets.
                SearchObj.SearchAllFacets = false;
                SearchObj.MaxResultSize = 1;
                SearchObj.Init("CONTENTREVISION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", DigitalAssetID, false, "CONTENTREVISION.DIGITALASSET_CONTENTREVISION");
                SearchObj.AddFilter("CONTENTREVISIONID", "EQUALTO", ContentRevisionID, false, "CONTENTREVISION");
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
                SearchObj.AddFields("ENTITY", "ACTUALFILE", "CONTENTREVISION.CONTENTREVISION_RENDITION");
                SearchObj.AddFields("ENTITY", "DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");

                strREndintionNodes = null;
                // On failure the error is logged with both section paths and returned. At this
                // point nothing has been created.
                ErrorXML = SearchObj.DoSearch(ref strREndintionNodes);
                if (ErrorXML != null)
                {
                    engErr.AppendError("DAMENGINE_SECTION_CONTENTREVISIONREADFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", null, ErrorXML);

                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

                    sb_ErrorDetails.Remove(0, sb_ErrorDetails.Length);
                    sb_ErrorDetails.AppendFormat("Content Revision read failed.Source Section : {0} Target Section : {1}.", SectionPath, TargetSectionPath);

                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPY_CONTENTREVISIONREADFAILED",
                                                                JobDetailsID, sb_ErrorDetails.ToString(), null, strdict_AdditionalInfo, ErrorType.Error);

                    s_ReturnXML = engErr.ErrorCollectionXML;
                    return s_ReturnXML;
                }

                xd_ContentRevisionCollection = new XmlDocument();
                xd_ContentRevisionCollection.LoadXml(strREndintionNodes);

                sb_ConRevID.Remove(0, sb_ConRevID.Length);
                // The predicate compares CONTENTREVISIONID without quotes, so XPath matches it
                // numerically. For example, [CONTENTREVISIONID=105] matches the text "105". If no
                // revision matches, ConReNode is null and the next line throws into the catch
                // block.
                sb_ConRevID.AppendFormat("CONTENTREVISIONCOLLECTION/CONTENTREVISION[CONTENTREVISIONID={0}]", ContentRevisionID);
                XmlNode ConReNode = xd_ContentRevisionCollection.SelectSingleNode(sb_ConRevID.ToString());
                // The revision's own ID and VERSIONNUMBER are removed so the new revision is not
                // sent the source's values. The NextVersionNode variable is reused for this.
                ConReNode.RemoveChild(ConReNode.SelectSingleNode("CONTENTREVISIONID"));

                NextVersionNode = ConReNode.SelectSingleNode("VERSIONNUMBER");
                if (NextVersionNode != null)
                {
                    ConReNode.RemoveChild(NextVersionNode);
                }

                // For each rendition, ASSETRENDITIONID is removed. Its FILESYSTEM/FILE, when
                // present, gets Operation="Copy", the target MountPoint and OnMediaServer "TRUE"
                // or "FALSE" from the vault node, and its PATH is joined with FILEID as above.
                RenditionNodeList = ConReNode.SelectNodes("CONTENTREVISION_RENDITION/ASSETRENDITION");

                foreach (XmlNode RenditionNode1 in RenditionNodeList)
                {
                    RenditionNode1.RemoveChild(RenditionNode1.SelectSingleNode("ASSETRENDITIONID"));

                    OperationNode = RenditionNode1.SelectSingleNode("FILESYSTEM/FILE");
                    if (OperationNode != null)
                    {
                        ((XmlElement)OperationNode).SetAttribute("Operation", "Copy");
                        ((XmlElement)OperationNode).SetAttribute("MountPoint", s_DigitalAssetmounPath);

                        if (i_OnMediaServer)
                        {
                            ((XmlElement)OperationNode).SetAttribute("OnMediaServer", "TRUE");
                        }
                        else
                        {
                            ((XmlElement)OperationNode).SetAttribute("OnMediaServer", "FALSE");
                        }

                        if (OperationNode.SelectSingleNode("FILEID") != null)
                        {
                            OperationNode.SelectSingleNode("PATH").InnerText = OperationNode.SelectSingleNode("PATH").InnerText + "\\"
                                                                               + OperationNode.SelectSingleNode("FILEID").InnerText;
                        }
                    }
                }

                // The child-asset relation is cloned before it is taken out of the revision. The
                // ID nodes are then read from the clone so they survive the removal. The new
                // revision is sent without the old child links, and each child gets its link to
                // the new revision from its own recursive call. Only the first
                // CONTENTREVISION_CHILDASSET element is cloned and removed.
                if (ConReNode.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET/DIGITALASSETID").Count > 0)
                {
                    DigitalAssetSharedID = ConReNode.SelectSingleNode("CONTENTREVISION_CHILDASSET").CloneNode(true);
                    ChildAssetNodeList = DigitalAssetSharedID.SelectNodes("DIGITALASSET/DIGITALASSETID");
                    ConReNode.RemoveChild(ConReNode.SelectSingleNode("CONTENTREVISION_CHILDASSET"));
                }

                // ConReNode belongs to a different XmlDocument, so it is copied in as text and
                // re-parsed into the asset's document. This replaces the empty content of the
                // relation appended earlier.
                RevisionNode.InnerXml = ConReNode.OuterXml;

                if (ChildReader != null)
                {
                    // The call receives the merged document, the asset node, the source asset ID
                    // and the navigator over the linked-asset XML. The ID comes from the parameter
                    // because the asset node no longer holds it.
                    ErrorXML = daDigitalAssetObj.GetRelshipNodeForDigitalAsset_LinkAsset(xd_ConRevisioNDigitalAssetCollection, DigitalAssetNode, DigitalAssetID, ChildReader);
                    if (ErrorXML != null)
                    {
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);

                        sb_ErrorDetails.Remove(0, sb_ErrorDetails.Length);
                        sb_ErrorDetails.AppendFormat("Failed to link the DigitalAsset(s).Source Section : {0} Target Section : {1}.",
                                                        SectionPath, TargetSectionPath);

                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_LINKEDASSETSRELSHIPNODECREATIONFAILED",
                                                                    JobDetailsID, sb_ErrorDetails.ToString(), null, strdict_AdditionalInfo, ErrorType.Error);

                        engErr.AppendError("DAMENGINE_DIGITALASSET_COPY_LINKEDASSETSRELSHIPNODECREATIONFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset",
                                            null, ErrorXML);
                        s_ReturnXML = engErr.ErrorCollectionXML;
                        return s_ReturnXML;
                    }
                }

                s_DigitalAssetXML = DigitalAssetNode.OuterXml;

                // The asset's DATECATALOGED, CREATEDON and LASTUPDATEDON are removed when present,
                // along with DATECREATED and MODIFIEDON inside the copied revision, so the create
                // call is not sent the source's values.
                BinderNode = null;
                BinderNode = DigitalAssetNode.SelectSingleNode("DATECATALOGED");
                if (BinderNode != null)
                {
                    BinderNode.ParentNode.RemoveChild(BinderNode);
                }

                BinderNode = DigitalAssetNode.SelectSingleNode("CREATEDON");
                if (BinderNode != null)
                {
                    BinderNode.ParentNode.RemoveChild(BinderNode);
                }
                BinderNode = DigitalAssetNode.SelectSingleNode("LASTUPDATEDON");
                if (BinderNode != null)
                {
                    BinderNode.ParentNode.RemoveChild(BinderNode);
                }
                BinderNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/CONTENTREVISION/DATECREATED");
                if (BinderNode != null)
                {
                    BinderNode.ParentNode.RemoveChild(BinderNode);
                }
                BinderNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_CONTENTREVISION/CONTENTREVISION/MODIFIEDON");
                if (BinderNode != null)
                {
                    BinderNode.ParentNode.RemoveChild(BinderNode);
                }

                // This is the same per-asset or list-wide ISCOPYCOMMENT test that added the topic
                // relationship to the first search.
                if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET[DIGITALASSETID='" + DigitalAssetID + "']/ISCOPYCOMMENT") != null ||
                    CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/ISCOPYCOMMENT") != null)
                {
                    ulong l_CommentID = 0;
                    string s_ForumID = null;

                    RelshipNode = DigitalAssetNode.SelectSingleNode("DIGITALASSET_TOPIC");
                    if (RelshipNode != null)
                    {
                        // UniqueID.Read fills l_CommentID, which becomes the TOPICID of the copied
                        // topic. It is only called when a topic was read.
                        UniqueID.Read(ref l_CommentID);
                        s_ForumID = RelshipNode.SelectSingleNode("TOPIC/FORUMTOPIC/FORUM/FORUMID").InnerText;
                        // The topic is rebuilt under a flat DIGITALASSET_TOPIC relation. The forum
                        // ID is read before the nested FORUMTOPIC is removed, and is then appended
                        // as text. For example, FORUM/FORUMID 9 becomes <FORUMTOPIC
                        // TYPE="RELATION">9</FORUMTOPIC> at the end of TOPIC. TOPIC must contain
                        // TOPICID, or setting it throws.
                        RelationNode = xd_ConRevisioNDigitalAssetCollection.CreateElement("DIGITALASSET_TOPIC");
                        ((XmlElement)RelationNode).SetAttribute("TYPE", "RELATION");
                        RelationNode.InnerXml = RelshipNode.SelectSingleNode("TOPIC").OuterXml;
                        RelationNode.SelectSingleNode("TOPIC/TOPICID").InnerText = l_CommentID.ToString();
                        RelationNode.SelectSingleNode("TOPIC/FORUMTOPIC").ParentNode.RemoveChild(RelationNode.SelectSingleNode("TOPIC/FORUMTOPIC"));
                        RelationNode.SelectSingleNode("TOPIC").InnerXml = RelationNode.SelectSingleNode("TOPIC").InnerXml+
                                                                                "<FORUMTOPIC TYPE=\"RELATION\">" + s_ForumID + "</FORUMTOPIC>";

                        // TOPICPOST is marked as a relation only when it holds at least one POST.
                        if (RelationNode.SelectNodes("TOPIC/TOPICPOST/POST").Count > 0)
                        {
                            ((XmlElement)RelationNode.SelectSingleNode("TOPIC/TOPICPOST")).SetAttribute("TYPE", "RELATION");
                        }

                        //For removing postid from the xml - for avoiding insert conflicts
                        foreach (XmlNode postNode in RelationNode.SelectNodes("TOPIC/TOPICPOST/POST"))
                        {
                            // Every POST must have a POSTID element, or this line throws into the
                            // catch block.
                            postNode.SelectSingleNode("POSTID").ParentNode.RemoveChild(postNode.SelectSingleNode("POSTID"));
                        }

                        // The files attached to posts get the same PATH and FILEID join as the
                        // asset's files.
                        FileNodes = RelationNode.SelectNodes("TOPIC/TOPICPOST/POST/FILESYSTEM/BINDER/FILE");
                        foreach(XmlNode f in FileNodes)
                        {
                            if (f.SelectSingleNode("FILEID") != null)
                            {
                                f.SelectSingleNode("PATH").InnerText = f.SelectSingleNode("PATH").InnerText + "\\" + f.SelectSingleNode("FILEID").InnerText;
                            }
                        }

                        // The rebuilt topic is appended and the original read-time topic is
                        // removed. Without a topic in the read, the asset node is left unchanged.
                        DigitalAssetNode.AppendChild(RelationNode);
                        DigitalAssetNode.RemoveChild(RelshipNode);
                    }
                }

                // A per-asset EXCLUDERELATION takes precedence. If that entry lacks one, or no
                // entry exists for this asset, the list-wide one applies. The text is split on
                // commas with empty entries dropped, so
                // "DIGITALASSET_LOCKEDBY,,DIGITALASSET_TOPIC" yields two names.
                if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET[DIGITALASSETID='" + DigitalAssetID + "']/EXCLUDERELATION") != null)
                {
                    strArr_ExcludedNodes = CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET[DIGITALASSETID='" + DigitalAssetID +
                                                                        "']/EXCLUDERELATION").InnerText.Split(strArr_ExcludeRelation, StringSplitOptions.RemoveEmptyEntries);
                }
                else if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/EXCLUDERELATION") != null)
                {
                    strArr_ExcludedNodes = CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/EXCLUDERELATION").InnerText.Split(strArr_ExcludeRelation, StringSplitOptions.RemoveEmptyEntries);
                }

                // Each name is evaluated as an XPath relative to the asset node, and only its
                // first match is removed. Exclusions run after the rewrites above, so names refer
                // to the flat relation elements, which include SECTION_DIGITALASSET. A match that
                // is not a direct child makes RemoveChild throw.
                if (strArr_ExcludedNodes != null && strArr_ExcludedNodes.Length > 0)
                {
                    foreach (string ExcludedNode in strArr_ExcludedNodes)
                    {
                        if (DigitalAssetNode.SelectSingleNode(ExcludedNode) != null)
                        {
                            DigitalAssetNode.RemoveChild(DigitalAssetNode.SelectSingleNode(ExcludedNode));
                        }
                    }
                }

                // Caller overrides are appended as raw XML after all the other steps. An entry for
                // this item is used without its DIGITALASSETID element, which is removed by a text
                // replace of its exact serialized form. If there is no such entry, the first
                // DIGITALASSET entry in the list is applied, also without its DIGITALASSETID, to
                // every item, including children and the assets of a copied section.
                if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET[DIGITALASSETID='" + DigitalAssetID +
                                                            "']/DIGITALASSETID") != null)
                {
                    // The override XML is appended after the exclusions, so elements supplied here
                    // are not excluded. They also sit beside any element of the same name that is
                    // already present. Malformed XML throws an XmlException into the catch block.
                    DigitalAssetNode.InnerXml = DigitalAssetNode.InnerXml +
                                                CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET[DIGITALASSETID='" +
                                                            DigitalAssetID + "']").InnerXml.Replace(
                                                         CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET[DIGITALASSETID='" +
                                                         DigitalAssetID + "']/DIGITALASSETID").OuterXml, "");
                }
                else if (CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET") != null)
                {
                    DigitalAssetNode.InnerXml = DigitalAssetNode.InnerXml +
                                                CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET").InnerXml.Replace(
                                                         CopyXMLDoc.SelectSingleNode("COPY/DIGITALASSETLIST/DIGITALASSET/DIGITALASSETID").OuterXml, "");
                }

                // On success, CreateDigitalAsset replaces this string through ref with the XML of
                // the created asset.
                s_DigitalAssetXML = DigitalAssetNode.OuterXml;

                ErrorXML = DigitalAssetObj.CreateDigitalAsset(IsVersoningEnabled, ref s_DigitalAssetXML);
                if (ErrorXML == null)
                {
                    // The new revision ID is read from the returned XML. If it is missing, this
                    // line throws into the catch block, and the asset stays created.
                    xd_ConRevisioNDigitalAssetCollection.LoadXml(s_DigitalAssetXML);
                    ParentContentRevisionID = xd_ConRevisioNDigitalAssetCollection.SelectSingleNode("*/DIGITALASSET_CONTENTREVISION/CONTENTREVISION/" +
                                                                                                    "CONTENTREVISIONID").InnerText;

                    // ChildAssetNodeList is non-null only when the source revision had child
                    // assets. Each child is copied with versioning off, as a non-parent, under the
                    // new revision ID, into the same target and with the now-known source path.
                    // Recursion is depth-first, so a child's own children are handled inside its
                    // call.
                    if (ChildAssetNodeList != null)
                    {
                        foreach (XmlNode ChildAssetNode1 in ChildAssetNodeList)
                        {
                            ErrorXML = CopyDigitalAssetAlongWithChildAsset(false, ParentDigitalAssetID, ParentDigitalAssetName,
                                                                                ChildAssetNode1.InnerText, false, ParentContentRevisionID,
                                                                                TargetSectionID, TargetSectionPath, TargetVaultNode, SectionPath, JobDetailsID, FromCopySection,
                                                                                RelationshipTypeNodes, ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);

                            // A failed child only adds an error. The loop moves on to the next
                            // child, and the parent copy and the siblings already copied remain.
                            if (ErrorXML != null)
                            {
                                engErr.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETSFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset",
                                                    null, ErrorXML);
                            }
                        }
                    }
                }
                else
                {
                    // When the create fails, no children are copied. The error is collected and
                    // control falls through to the final return.
                    sb_ErrorDetails.Remove(0, sb_ErrorDetails.Length);

                    // The top-level asset and a child get different error codes and messages. Both
                    // include the source and target paths and the top asset's name.
                    if (IsParentDigitalAsset)
                    {
                        sb_ErrorDetails.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}", SectionPath, TargetSectionPath,
                                                        ParentDigitalAssetName);

                        // FormExtraInformationNode gets the top asset's name, this asset's NAME
                        // and the message before its ExtraInformationNode is passed to
                        // AppendError.
                        CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetName, DigitalAssetNode.SelectSingleNode("NAME").InnerText,
                                                                    sb_ErrorDetails.ToString());

                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);

                        engErr.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETSFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset",
                                            CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);

                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPYDIGITALASSETSFAILED",
                                                                    JobDetailsID, sb_ErrorDetails.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Error);
                    }
                    else
                    {
                        // The child message names both the top asset and this child. The child's
                        // NAME is read from the node sent to the create call, with overrides
                        // already appended.
                        sb_ErrorDetails.AppendFormat("Error occured while copying child DigitalAsset.Source Section:" +
                            " {0} Target Section: {1} DigitalAsset: {2} ChildAsset: {3}", SectionPath, TargetSectionPath,
                                                        ParentDigitalAssetName, DigitalAssetNode.SelectSingleNode("NAME").InnerText);

                        CommonFunctionsObj.FormExtraInformationNode(ParentDigitalAssetName, DigitalAssetNode.SelectSingleNode("NAME").InnerText,
                                                                    sb_ErrorDetails.ToString());

                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ParentDigitalAssetName);
                        strdict_AdditionalInfo.Add("CHILDDIGITALASSETNAME", DigitalAssetNode.SelectSingleNode("NAME").InnerText);

                        engErr.AppendError("DAMENGINE_SECTION_COPYCHILDDIGITALASSETSFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset",
                                            CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);

                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPYCHILDDIGITALASSETSFAILED",
                                                                    JobDetailsID, sb_ErrorDetails.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try block lands here, including those from missing nodes.
                // It is logged as an exception with its message, added to engErr and returned.
                // Assets created before the exception remain.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);

                sb_ErrorDetails.Remove(0, sb_ErrorDetails.Length);
                sb_ErrorDetails.AppendFormat("Exception thrown while copying DigitalAssets. Message : {0}", ex.Message);

                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION",
                                                            JobDetailsID, sb_ErrorDetails.ToString(), null, strdict_AdditionalInfo, ErrorType.Exception);

                engErr.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETFAILED", this.GetType().ToString(), "CopyDigitalAssetAlongWithChildAsset", ex, null);

                s_ReturnXML = engErr.ErrorCollectionXML;
                return s_ReturnXML;
            }
            // The normal end returns the collected errors, which include any child failures or a
            // failed create.
            return engErr.ErrorCollectionXML;
        }
    }
}
