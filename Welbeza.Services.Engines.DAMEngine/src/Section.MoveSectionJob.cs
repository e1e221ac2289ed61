/*
 * Moves a batch of sections, named by catalog job detail entries, under one target section and
 * returns the collected errors as XML. It first fetches the sections with their vault, asset count
 * and SECTION_SUBSECTION link, builds a reusable ASSEMBLY node from the SECTION_SUBSECTION
 * relationship type, and looks up the tenant's recycle bin ID. Each section is then handled on its
 * own. Within the target vault, its path rewrites, relinking and count rollup run in one Execute
 * call; across vaults the work is handed to MoveAccrossVault.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Xml.XPath;
using System.IO;
using System.Text;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza;

namespace Welbeza.Services.Engines.DAMEngine
{
    #region Section
    public partial class Section : ALBaseEngine
    {
        /// <summary>
        /// TargetSectionID and TargetSectionPath describe the new container for every section in
        /// the batch, and TargetVaultNode must have a VAULTID child. Each CatalogJobDetailNodes
        /// entry needs JOBDETAILSID and ENTITYID children, with ENTITYID being a section ID.
        /// CatalogJobDetailsXMLDoc is read for ROOTSECTIONID lookups and is passed by reference,
        /// with JobXMLNode, to MoveAccrossVault. A failed section read, a missing relationship type
        /// or a failed recycle bin read returns at once; otherwise the errors for all sections come
        /// back together.
        /// </summary>
        internal string MoveSection(UInt64 TargetSectionID, string TargetSectionPath, XmlNode TargetVaultNode, XmlNodeList CatalogJobDetailNodes, ref XmlNode JobXMLNode, ref XmlDocument CatalogJobDetailsXMLDoc)
        {
            string ReturnValue = null;
            string VaultID = null;
            string ID = null;
            string RelationshipXML = null;
            XmlDocument CreateXmlDoc = null;
            XmlNode RelationshipTypeNode = null, AssemblyNode = null;
            XmlNode AssemblyIDNode = null, ContainerTypeIDNode = null, ContainsTypeIDNode = null;
            XmlNode RelationshipTypeIDNode = null, RelationshipTypeNameNode = null, OperationTypeNode = null, ContainsIDNode = null, ContainerIDNode = null;
            string SectionsResult = null;
            XmlDocument xmldoc_SectionSearchResult = null;
            XmlNodeList SectionsSearchResult = null;
            StringBuilder SBQueryIDs = null;
            XmlNode SubSectionNode = null;
            string SubSectionID = null;
            string SubSectionPath = null;
            string ChildSectionPath = null;
            string str_SectionSearchResult = null;
            string CatalogJobDetailsID = null;
            XmlDocument SectionHierarchyDoc = null;
            XmlNodeList SectionHierarchySearchResult = null;
            StringBuilder SBNewSectionPath = null;
            StringBuilder SBPathFromNewSectionToRoot = null;
            StringBuilder SBSectionPathWithDelimiter = null;
            string SectionPath = null;
            UInt64 UniqueID_Value = 0;
            // Accumulates one error entry per failure across the whole batch; its
            // ErrorCollectionXML is the value returned at normal completion and from the catch
            // block.
            ALEngineError ALEngineErrorObj = null;
            StringBuilder SBCatalogJobDetailIDs = null;
            StringBuilder SBErrorXML = null;
            StringBuilder SBCommonPath = null;
            string SectionCommonPath = null;
            string StrAssetcountinpath = null;
            // Created once and passed by reference to CalculateCount and MoveAccrossVault for each
            // section, so whatever they record in it carries over from one section to the next
            // within this call.
            StringDictionary strdict_RollupCountInfo = null;
            string RollUpCountXmlForBatchUpdate = null;
            
            UInt64 SourceSectionRollUpCount = 0;
            StringBuilder sb_PathForCountRollup = null;

            #region TMS lib Variables
            StringBuilder SBInputXml = null;
            string OutputXML = null;
            XPathDocument xPathDocOutputXML = null;
            XPathNavigator xPathNavigatorOutputXML = null;
            // Recycle bin ID for the tenant, read once before the loop and handed to each
            // cross-vault move; stays null when no recycle bin is found.
            string cnBinName = null;
            #endregion

            // Starts as null so the first ID is appended with no leading comma, because
            // concatenating or formatting null yields an empty string. It becomes "," after the
            // first item and is reset to null before being reused for the done-status list.
            string strIDSeparator = null;
            string cnCatalogJobDetailsID = null;
            // Maps each section ID (ENTITYID) to its job detail ID (JOBDETAILSID), so failures
            // found while walking the search result, which carries only section IDs, can be logged
            // against the right job detail.
            HybridDictionary dctSectionIDAndCatalogJobDetailsIDMapper = null;
            string str_TargetVaultID = null;
            string str_CatalogJobDetailIDForSection = null;
            XmlNodeList catalogJobDetailsNodes = null;
            string cnExceptionMsg = null;
            try
            {
                SBErrorXML = new StringBuilder();
                OMIObj = new OMInterface(UserID, Language, TenantName);
                ALEngineErrorObj = new ALEngineError();
                SBSectionPathWithDelimiter = new StringBuilder();
                strdict_AdditionalInfo = new StringDictionary();
                sb_PathForCountRollup = new StringBuilder(1000);
                strdict_RollupCountInfo = new StringDictionary();
                SBQueryIDs = new StringBuilder(50);
                SBCatalogJobDetailIDs = new StringBuilder(50);
                dctSectionIDAndCatalogJobDetailsIDMapper = new HybridDictionary(50);

                // This holds the VAULTID of the target vault. It is compared
                // with each section's vault to choose between a move within the vault and a move
                // across vaults.
                str_TargetVaultID = TargetVaultNode.SelectSingleNode("VAULTID").InnerText;

                // Builds the IN list for the section search and, alongside it, a comma list of all
                // job detail IDs for batch-wide logging. For entries with ENTITYID 5 and 9 and
                // JOBDETAILSID 100 and 101, SBQueryIDs becomes "(5,9)" and SBCatalogJobDetailIDs
                // becomes "100,101".
                SBQueryIDs.Append("(");
                foreach (XmlNode cnCatalogJobDetailNode in CatalogJobDetailNodes)
                {
                    cnCatalogJobDetailsID = cnCatalogJobDetailNode.SelectSingleNode("JOBDETAILSID").InnerText;
                    ID = cnCatalogJobDetailNode.SelectSingleNode("ENTITYID").InnerText;
                    // HybridDictionary.Add throws ArgumentException on a repeated key, so two
                    // entries naming the same section end the whole method in the catch block,
                    // which logs against the job detail ID read on that pass.
                    dctSectionIDAndCatalogJobDetailsIDMapper.Add(ID, cnCatalogJobDetailsID);
                    SBCatalogJobDetailIDs.Append(strIDSeparator + cnCatalogJobDetailsID);
                    SBQueryIDs.AppendFormat("{0}{1}", strIDSeparator, ID);
                    if (strIDSeparator == null)
                    {
                        strIDSeparator = ",";
                    }
                }
                SBQueryIDs.Append(")");
                // Cleared so that an exception before the per-section loop is logged in the catch
                // block against the full job detail list, not against the last ID read here.
                cnCatalogJobDetailsID = null;
                SearchObj = new SearchHelper( UserID, Language, TenantName );
                SearchObj.SearchAllFacets = false;
                // Results come back ordered by PATH descending and the loop below follows that
                // order, so of two selected sections where one path extends the other, such as
                // Root\A\B and Root\A, the longer one normally comes first.
                SearchObj.SortColumnName = "PATH";
                SearchObj.SortOrder = "DESC";
                SearchObj.Init( "SECTION", "ENTITY");
                SearchObj.AddFilter("SECTIONID", "IN", SBQueryIDs.ToString(), false, "SECTION" );
                SearchObj.AddFields("SECTIONID", "SECTION" );
                SearchObj.AddFields("PATH", "SECTION" );
                SearchObj.AddFields("NAME", "SECTION" );
                SearchObj.AddFields("ASSETCOUNTINPATH", "SECTION" );
                // VAULTID of the related vault, later compared with the target vault's ID to
                // choose the same-vault or the cross-vault branch.
                SearchObj.AddFields("VAULTID", "SECTION.SECTION_VAULT" );
                // SECTIONID and PATH of the section related through SECTION_SUBSECTION. That ID
                // later becomes the CONTAINERID of the association that is removed, and that PATH
                // is where the asset count is decremented.
                SearchObj.AddFields("SECTIONID", "SECTION.SECTION_SUBSECTION", false, false );
                SearchObj.AddFields("PATH", "SECTION.SECTION_SUBSECTION", false, false );
                SectionsResult = null;
                ErrorXML = SearchObj.DoSearch(ref SectionsResult);
                
                // A failed section read aborts the whole batch before anything changes, and the
                // error is logged against every job detail ID gathered above.
                if (ErrorXML != null)
                {
                    SBErrorXML.Remove(0, SBErrorXML.Length);
                    SBErrorXML.Append("Failed to retrieve the Section(s).");
                    
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONREADFAILED", SBCatalogJobDetailIDs.ToString(), SBErrorXML.ToString(), ErrorXML, null, ErrorType.Business);
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "MoveSection", null,ErrorXML);

                    ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnValue;
                }

                // The relationship type definition supplies the container type, contains type and
                // relationship type values for the ASSEMBLY node that links each moved section to
                // its new container.
                ErrorXML = CommonFunctionsObj.getRelationshipByName("SECTION_SUBSECTION", out RelationshipXML);
                if (ErrorXML == null)
                {
                    CreateXmlDoc = new XmlDocument();
                    CreateXmlDoc.LoadXml(RelationshipXML);
                    RelationshipTypeNode = CreateXmlDoc.SelectSingleNode("RELATIONSHIPTYPE");
                    if (RelationshipTypeNode != null)
                    {
                        // One ASSEMBLY element is built here and reused for every section.
                        // ASSEMBLYID and CONTAINSID are overwritten for each section, CONTAINERID
                        // is set once to the target, and TYPE is fixed to ENTITY.
                        AssemblyNode = CreateXmlDoc.CreateElement("ASSEMBLY");
                        AssemblyIDNode = CreateXmlDoc.CreateElement("ASSEMBLYID");
                        AssemblyNode.AppendChild(AssemblyIDNode);
                        ContainerTypeIDNode = CreateXmlDoc.CreateElement("CONTAINERTYPEID");
                        ContainerTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
                        AssemblyNode.AppendChild(ContainerTypeIDNode);
                        ContainsTypeIDNode = CreateXmlDoc.CreateElement("CONTAINSTYPEID");
                        ContainsTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
                        AssemblyNode.AppendChild(ContainsTypeIDNode);
                        RelationshipTypeIDNode = CreateXmlDoc.CreateElement("RELATIONSHIPTYPEID");
                        RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
                        AssemblyNode.AppendChild(RelationshipTypeIDNode);
                        RelationshipTypeNameNode = CreateXmlDoc.CreateElement("RELATIONSHIPTYPE");
                        RelationshipTypeNameNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
                        AssemblyNode.AppendChild(RelationshipTypeNameNode);
                        OperationTypeNode = CreateXmlDoc.CreateElement("TYPE");
                        OperationTypeNode.InnerText = "ENTITY";
                        AssemblyNode.AppendChild(OperationTypeNode);
                        // CONTAINSID and CONTAINERID are left empty here and are filled in before
                        // each ASSOCIATEINSTANCE operation is queued.
                        ContainsIDNode = CreateXmlDoc.CreateElement("CONTAINSID");
                        AssemblyNode.AppendChild(ContainsIDNode);
                        ContainerIDNode = CreateXmlDoc.CreateElement("CONTAINERID");
                        AssemblyNode.AppendChild(ContainerIDNode);
                    }
                    else
                    {
                        // Without the relationship type no new link can be made, so the batch is
                        // aborted before any section is touched.
                        SBErrorXML.Remove(0, SBErrorXML.Length);
                        SBErrorXML.Append("Failed to retrieve Section-SubSection relationship.");
                        
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONSUBSECTIONRELATIONSHIPNOTFOUND", SBCatalogJobDetailIDs.ToString(), SBErrorXML.ToString(), ErrorXML, null, ErrorType.Business);
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSUBSECTIONRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MoveSection", null, null);

                        ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                        return ReturnValue;
                    }
                }
                #region Check Recyclebin existance in the tenant
                // Searches case-insensitively for the entity named RECYCLEBIN with authorization
                // switched off; the session attributes carry the current tenant, language, user
                // and session.
                SBInputXml = new StringBuilder(500);
                SBInputXml.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>RECYCLEBIN</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>NAME</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>RECYCLEBIN</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>				                                                
		                                                </FILTERLIST>		                                                                                           
	                                                </TARGETENTITY>
                                                </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString());
                #endregion

                ErrorXML = OMIObj.GetHierarchialData(SBInputXml.ToString(), ref OutputXML);
                // Unlike the section search checks above, this test also treats an empty error
                // string as success.
                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    SBErrorXML.Remove(0, SBErrorXML.Length);
                    SBErrorXML.Append("Failed to retrieve Recyclebin.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_RECYCLEBINREADFAILED", SBCatalogJobDetailIDs.ToString(), SBErrorXML.ToString(), ErrorXML, null, ErrorType.Business);
                    this.ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_RECYCLEBINREADFAILED", this.GetType().ToString(), "MoveSection", null, ErrorXML);
                    ReturnValue = this.ALEngineErrorObj.ErrorCollectionXML;
                    return ReturnValue;
                }
                xPathDocOutputXML = new XPathDocument(new System.IO.StringReader(OutputXML));
                xPathNavigatorOutputXML = xPathDocOutputXML.CreateNavigator();
                // If no recycle bin is found the navigator is null and cnBinName stays null; the
                // value is only used when a section moves across vaults.
                xPathNavigatorOutputXML = xPathNavigatorOutputXML.SelectSingleNode("RECYCLEBINCOLLECTION/RECYCLEBIN/RECYCLEBINID");
                if (xPathNavigatorOutputXML != null)
                {
                    cnBinName = xPathNavigatorOutputXML.Value;
                }

                // SectionsResult has the SECTIONCOLLECTION/SECTION shape asked for by the first
                // search. In the same-vault branch each SECTION node is both read and edited in
                // place before being sent as update input.
                SectionHierarchyDoc = new XmlDocument();
                SectionHierarchyDoc.LoadXml(SectionsResult);
                SectionHierarchySearchResult = SectionHierarchyDoc.SelectNodes("SECTIONCOLLECTION/SECTION");

                // Every section in the batch goes to the same target, so the container ID of the
                // shared ASSEMBLY node is set once here.
                ContainerIDNode.InnerText = TargetSectionID.ToString();
                SBPathFromNewSectionToRoot = new StringBuilder();
                SBNewSectionPath = new StringBuilder();
                SBCommonPath = new StringBuilder();

                // Per-section failures are logged and appended to ALEngineErrorObj without leaving
                // the loop, so one bad section does not stop the rest; only an exception ends the
                // loop early.
                foreach (XmlNode SectionNode in SectionHierarchySearchResult)
                {
                    VaultID = SectionNode.SelectSingleNode("SECTION_VAULT/VAULT/VAULTID").InnerText;
                    ID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                    // Null when the search returns a section ID that is not in the mapper, since
                    // HybridDictionary returns null for a missing key.
                    cnCatalogJobDetailsID = (string)dctSectionIDAndCatalogJobDetailsIDMapper[ID];
                    // The section linked through SECTION_SUBSECTION. It is absent when the search
                    // found no such link, and that case goes to the cannot-move-root branch at the
                    // end of the loop.
                    SubSectionNode = SectionNode.SelectSingleNode("SECTION_SUBSECTION/SECTION");
                    StrAssetcountinpath = SectionNode.SelectSingleNode("ASSETCOUNTINPATH").InnerText;

                    if (SubSectionNode != null)
                    {
                        SubSectionID = SubSectionNode.SelectSingleNode("SECTIONID").InnerText;
                        SubSectionPath = SubSectionNode.SelectSingleNode("PATH").InnerText;
                        // Sets this section as the contained side of the shared ASSEMBLY node
                        // before any operation that uses it is queued.
                        ContainsIDNode.InnerText = ID;
                        SBPathFromNewSectionToRoot.Remove(0, SBPathFromNewSectionToRoot.Length);
                        // Only the section's own NAME is kept here; appended to the target path,
                        // it forms the section's new path.
                        SBPathFromNewSectionToRoot.Append(SectionNode.SelectSingleNode("NAME").InnerText);
                        SectionPath = SectionNode.SelectSingleNode("PATH").InnerText;
                        SBSectionPathWithDelimiter.Remove(0, SBSectionPathWithDelimiter.Length);
                        // The trailing backslash keeps the prefix tests to whole path segments:
                        // for Root\A the prefix is Root\A\, which matches Root\A\B but not a
                        // sibling Root\AB.
                        SBSectionPathWithDelimiter.AppendFormat("{0}\\", SectionPath);
                        #region Section Move
                        // Plain string comparison of vault IDs. Equal IDs mean a path and
                        // relationship move inside one vault; any other value means the
                        // cross-vault branch.
                        if (VaultID == str_TargetVaultID)
                        {
                            #region Getting Hierarchical Data
                            SearchObj = new SearchHelper(UserID, Language, TenantName);
                            SearchObj.AuthorizationRequired = false;
                            SearchObj.SearchAllFacets = false;
                            SearchObj.SortColumnName = "SECTIONID";
                            SearchObj.SortOrder = "ASC";
                            SearchObj.Init("SECTION", "ENTITY");
                            // Fetches every section whose PATH begins with the delimited source
                            // path, which covers all descendants at any depth, together with each
                            // one's SECTION_OWNER user. The section's own ID is excluded and
                            // results are sorted by SECTIONID.
                            SearchObj.AddFilter("PATH", "STARTSWITH", SBSectionPathWithDelimiter.ToString(), false, "SECTION");
                            SearchObj.AddFilter("SECTIONID", "NOTEQUALTO", ID, false, "SECTION");
                            SearchObj.AddFields("SECTIONID", "SECTION");
                            SearchObj.AddFields("NAME", "SECTION");
                            SearchObj.AddFields("PATH", "SECTION");
                            SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
                            str_SectionSearchResult = null;
                            ErrorXML = SearchObj.DoSearch(ref str_SectionSearchResult);
                            #endregion
                            // If the descendants cannot be read, this section is skipped with an
                            // error and nothing is queued or executed for it.
                            if (ErrorXML != null)
                            {
                                SBErrorXML.Remove(0, SBErrorXML.Length);
                                SBErrorXML.Append("Failed to retrieve Section-SubSection Hierarchy.");
                                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONSUBSECTIONHIERARCHYREADFAILED", cnCatalogJobDetailsID, SBErrorXML.ToString(), ErrorXML, null, ErrorType.Business);
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSUBSECTIONHIERARCHYREADFAILED", GetType().ToString(), "MoveSection", null, ErrorXML);
                            }
                            else
                            {
                                xmldoc_SectionSearchResult = new XmlDocument();
                                xmldoc_SectionSearchResult.LoadXml(str_SectionSearchResult);
                                SectionsSearchResult = xmldoc_SectionSearchResult.SelectNodes("SECTIONCOLLECTION/SECTION");
                                // A fresh queue for each same-vault section, so the operations of
                                // different sections never run in the same Execute call.
                                QMQueueObj = new OperationQueue(true);

                                // Case-insensitive under the current culture; a target path equal
                                // to the section's own path is rejected in the matching else
                                // branch below.
                                if (TargetSectionPath.Equals(SectionPath, StringComparison.CurrentCultureIgnoreCase) == false)
                                {
                                    // Check if user is trying to move the section into its subsection
                                    if ( TargetSectionPath.StartsWith(SBSectionPathWithDelimiter.ToString(), StringComparison.CurrentCultureIgnoreCase) == false )
                                    {
                                        SBNewSectionPath.Remove(0, SBNewSectionPath.Length);
                                        // With target Root\C and section name B, the new path is
                                        // Root\C\B.
                                        SBNewSectionPath.AppendFormat("{0}\\{1}", TargetSectionPath, SBPathFromNewSectionToRoot);
                                        // The move goes ahead only if no section already exists at
                                        // the new path; otherwise the name-exists error below is
                                        // logged.
                                        if (SectionAlreadyExists(SBNewSectionPath.ToString()) == false)
                                        {
                                            foreach (XmlNode SectionsNode in SectionsSearchResult)
                                            {
                                                SBCommonPath.Remove(0, SBCommonPath.Length);
                                                ChildSectionPath = SectionsNode.SelectSingleNode("PATH").InnerText;
                                                // Cuts the first occurrence of the old section path
                                                // out of the child path and puts the new section
                                                // path in front. For source Root\A\B moved to
                                                // Root\C, child Root\A\B\D loses Root\A\B, leaving
                                                // \D, and becomes Root\C\B\D. Each rewritten child
                                                // node is queued as its own ENTITY UPDATE.
                                                SBCommonPath.AppendFormat("{0}{1}", SBNewSectionPath.ToString(), ChildSectionPath.Remove(ChildSectionPath.IndexOf(SectionPath), SectionPath.Length));
                                                SectionsNode.SelectSingleNode("PATH").InnerText = SBCommonPath.ToString();
                                                OperObj = new Operation("ENTITY", "UPDATE");
                                                OperObj.AddParameter("INPUTXML", SectionsNode.OuterXml);
                                                QMQueueObj.AddOperation(OperObj);
                                            }
                                            // From here on the node's PATH holds the new path, so
                                            // error details logged later for this section report
                                            // the new path.
                                            SectionNode.SelectSingleNode("PATH").InnerText = SBNewSectionPath.ToString();

                                            #region Remove Section-SubSection association
                                            // Removes the old link, in which the
                                            // SECTION_SUBSECTION-related section is the container
                                            // and this section is the contained one. It sits in
                                            // the same queue, before the new link is added.
                                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                                            OperObj.AddParameter("CONTAINERID", SubSectionID);
                                            OperObj.AddParameter("CONTAINSID", ID);
                                            OperObj.AddParameter("RELATIONSHIPNAME", "SECTION_SUBSECTION");
                                            QMQueueObj.AddOperation(OperObj);
                                            #endregion
                                            #region Associate Section
                                            // UniqueID.Read fills UniqueID_Value, which becomes
                                            // the ASSEMBLYID of the new link. CONTAINSID was set
                                            // to this section's ID above, and CONTAINERID to the
                                            // target ID before the loop.
                                            UniqueID.Read(ref UniqueID_Value);
                                            AssemblyIDNode.InnerText = UniqueID_Value.ToString();
                                            OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                                            OperObj.AddParameter("INPUTXML", AssemblyNode.OuterXml);
                                            QMQueueObj.AddOperation(OperObj);
                                            #endregion
                                            #region Update Section-SubSection Hierarchy
                                            // These children came from the related vault, the
                                            // SECTION_SUBSECTION link and the count field.
                                            // Removing them leaves the node with the section's own
                                            // fields and its new PATH for the ENTITY UPDATE. Later
                                            // error details read only SECTIONID, NAME and PATH,
                                            // which remain.
                                            SectionNode.RemoveChild(SectionNode.SelectSingleNode("SECTION_VAULT"));
                                            SectionNode.RemoveChild(SectionNode.SelectSingleNode("SECTION_SUBSECTION"));
                                            SectionNode.RemoveChild(SectionNode.SelectSingleNode("ASSETCOUNTINPATH"));
                                            OperObj = new Operation("ENTITY", "UPDATE");
                                            OperObj.AddParameter("INPUTXML", SectionNode.OuterXml);
                                            QMQueueObj.AddOperation(OperObj);
                                            #endregion
                                            // The common path of the target and the old container
                                            // path becomes EXCLUDETILLPATH on both rollup entries.
                                            // When it is non-empty it goes through
                                            // ALCommon.TrimAndReplaceSpecialChars, as the two
                                            // paths themselves do.
                                            SectionCommonPath = GetCommonPathBetweenSections(TargetSectionPath, SubSectionPath);
                                            if (!string.IsNullOrEmpty(SectionCommonPath))
                                            {
                                                SectionCommonPath = ALCommon.TrimAndReplaceSpecialChars(SectionCommonPath);
                                            }
                                            // CalculateCount works out the amount to roll up from
                                            // the old path and the ASSETCOUNTINPATH value. A
                                            // result of zero means no rollup operation is queued,
                                            // and the move proceeds without one.
                                            SourceSectionRollUpCount = CalculateCount(SectionPath, StrAssetcountinpath, "SUBSECTION", ref strdict_RollupCountInfo);
                                            if (SourceSectionRollUpCount > 0)
                                            {
                                                sb_PathForCountRollup.Remove(0, sb_PathForCountRollup.Length);
                                                sb_PathForCountRollup.Append("<SECTIONCOLLECTION>");
                                                // Two entries with the same VALUE and
                                                // EXCLUDETILLPATH: INCREMENT on the target path and
                                                // DECREMENT on the old container path. With a count
                                                // of 7, the target side gains 7 and the old side
                                                // loses 7.
                                                sb_PathForCountRollup.AppendFormat(@"<SECTION>
                                                                                     <PATH>{0}</PATH>
                                                                                     <VALUE>{1}</VALUE>
                                                                                     <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>
                                                                                     <EXCLUDETILLPATH>{2}</EXCLUDETILLPATH>
                                                                                 </SECTION>", ALCommon.TrimAndReplaceSpecialChars(TargetSectionPath), SourceSectionRollUpCount.ToString(), SectionCommonPath);
                                                sb_PathForCountRollup.AppendFormat(@"<SECTION>
                                                                                     <PATH>{0}</PATH>
                                                                                     <VALUE>{1}</VALUE>
                                                                                     <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                                                     <EXCLUDETILLPATH>{2}</EXCLUDETILLPATH>
                                                                                 </SECTION>", ALCommon.TrimAndReplaceSpecialChars(SubSectionPath), SourceSectionRollUpCount.ToString(), SectionCommonPath);
                                                sb_PathForCountRollup.Append("</SECTIONCOLLECTION>");

                                                // Converts the two-entry collection into the input
                                                // XML for one ENTITY BATCHUPDATE, returned through
                                                // RollUpCountXmlForBatchUpdate.
                                                ErrorXML = PrepareXmlForAssetCountRollUp(sb_PathForCountRollup.ToString(), ref RollUpCountXmlForBatchUpdate);
                                                if (!string.IsNullOrEmpty(ErrorXML))
                                                {
                                                    strdict_AdditionalInfo.Clear();
                                                    strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                                                    strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_XML_GENERATION_FOR_ROLLUPCOUNT_FAILED", cnCatalogJobDetailsID, string.Empty, ErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_XML_GENERATION_FOR_ROLLUPCOUNT_FAILED", GetType().ToString(), "MoveSection", null, ErrorXML);
                                                    // Moving on to the next section here leaves this
                                                    // section's queue unexecuted, so none of its path
                                                    // updates or relationship changes are applied; the
                                                    // queue is replaced at the start of the next
                                                    // same-vault section.
                                                    continue;
                                                }
                                                OperObj = new Operation("ENTITY", "BATCHUPDATE");
                                                OperObj.AddParameter("INPUTXML", RollUpCountXmlForBatchUpdate);
                                                QMQueueObj.AddOperation(OperObj);
                                            }
                                            // The queue holds, in order, the descendant path
                                            // updates, the removal of the old link, the new link,
                                            // the section update and the optional rollup batch
                                            // update, all sent in one Execute call.
                                            OperationXML = QMQueueObj.Xml;

                                            ErrorXML = OMIObj.Execute(ref OperationXML);
                                            // On failure the job details are not marked done; the
                                            // error carries the section's ID, name and PATH, which
                                            // now holds the new path set above.
                                            if (ErrorXML != null)
                                            {
                                                CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                                                strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                                strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", cnCatalogJobDetailsID, string.Empty, ErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                                            }
                                            else
                                            {
                                                #region Mark the section as done
                                                // On success, every job detail whose ROOTSECTIONID
                                                // equals this section's ID is set to Done, not only
                                                // the one from the mapper. SBCatalogJobDetailIDs and
                                                // strIDSeparator are reused for this list, so the
                                                // batch-wide list built at the start is replaced
                                                // from here on.
                                                strIDSeparator = null;
                                                SBCatalogJobDetailIDs.Remove(0, SBCatalogJobDetailIDs.Length);
                                                str_CatalogJobDetailIDForSection = System.String.Concat("JOBDETAILS[ROOTSECTIONID=", ID, "]");
                                                // For section ID 9 the XPath is
                                                // JOBDETAILS[ROOTSECTIONID=9], evaluated against the
                                                // children of the document element.
                                                catalogJobDetailsNodes = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(str_CatalogJobDetailIDForSection);
                                                foreach (XmlNode catalogJobDetailsNode in catalogJobDetailsNodes)
                                                {
                                                    cnCatalogJobDetailsID = catalogJobDetailsNode.SelectSingleNode("JOBDETAILSID").InnerText;
                                                    SBCatalogJobDetailIDs.Append(strIDSeparator + cnCatalogJobDetailsID);
                                                    if (strIDSeparator == null)
                                                    {
                                                        strIDSeparator = ",";
                                                    }
                                                }
                                                CommonFunctionsObj.UpdateJobDetailsStatus(SBCatalogJobDetailIDs.ToString(), "Done");
                                                #endregion
                                            }
                                        }
                                        else
                                        {
                                            // Rejected because a section with the same name
                                            // already sits under the target; nothing is queued or
                                            // executed for this section.
                                            SBErrorXML.Remove(0, SBErrorXML.Length);
                                            SBErrorXML.AppendFormat("Cannot move section: {0} as section with this name already exists in {1}", SectionNode.SelectSingleNode("NAME").InnerText, TargetSectionPath );
                                            CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SBErrorXML.ToString());
                                            strdict_AdditionalInfo.Clear();
                                            strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                            CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS", cnCatalogJobDetailsID, string.Empty, ErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS", GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                        }
                                    }
                                    else
                                    {
                                        // Rejected because the target lies inside this section's
                                        // own subtree; nothing is executed for it.
                                        CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                                        strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_CANNOTMOVESECTIONINTOITSSUBSECTION", cnCatalogJobDetailsID, string.Empty, ErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CANNOTMOVESECTIONINTOITSSUBSECTION", GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                    }
                                }
                                else
                                {
                                    // Rejected because the target path is the section's own path.
                                    CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                                    strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SOURCEANDTARGETSECTIONCANNOTBESAME", cnCatalogJobDetailsID, string.Empty, ErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SOURCEANDTARGETSECTIONCANNOTBESAME", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                }
                            }
                        }
                        #endregion
                        #region Copy Section Across Vaults
                        else
                        {
                            // For a section in another vault, the ROOTSECTIONID of its job detail
                            // entry is read from CatalogJobDetailsXMLDoc, for example via
                            // JOBDETAILSCOLLECTION/JOBDETAILS[JOBDETAILSID=100]/ROOTSECTIONID. If
                            // no such entry exists, reading InnerText on the null result throws
                            // and the catch block ends the batch.
                            str_CatalogJobDetailIDForSection = string.Concat("JOBDETAILSCOLLECTION/JOBDETAILS[JOBDETAILSID=", cnCatalogJobDetailsID, "]/ROOTSECTIONID");
                            CatalogJobDetailsID = CatalogJobDetailsXMLDoc.SelectSingleNode(str_CatalogJobDetailIDForSection).InnerText;

                            // MoveAccrossVault carries out the whole cross-vault move using the
                            // recycle bin ID found earlier and the shared rollup dictionary. A
                            // non-null error string is logged here as a move failure, and the loop
                            // continues.
                            ErrorXML = MoveAccrossVault(TargetVaultNode, TargetSectionID.ToString(), CatalogJobDetailsID, TargetSectionPath, SectionNode, ref strdict_RollupCountInfo, cnBinName, cnCatalogJobDetailsID, ref JobXMLNode, ref CatalogJobDetailsXMLDoc);
                            if (ErrorXML != null)
                            {
                                CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                                strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                                strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", cnCatalogJobDetailsID, string.Empty, ErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                            }
                        }
                        #endregion                       
                    }
                    else
                    {
                        // A section with no SECTION_SUBSECTION link is treated as a root section
                        // and is not moved.
                        CommonFunctionsObj.FormExtraInformationNode(SectionNode.SelectSingleNode("SECTIONID").InnerText, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                        strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_CANNOTMOVEROOTSECTION", cnCatalogJobDetailsID, string.Empty, ErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CANNOTMOVEROOTSECTION", GetType().ToString(), "MoveSection", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                    }
                }
            }
            catch (Exception objException)
            {
                // Any exception ends the whole batch. Sections already processed keep their
                // results, and the errors collected so far, plus this exception, are returned.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", objException.Message);
                SBErrorXML.Remove(0, SBErrorXML.Length);
                SBErrorXML.AppendFormat("Exception thrown while copying Sections. Message : {0}", objException.Message);
                ALEngineErrorObj.AppendError("DAMENGINE_SHARED_EXCEPTION",this.GetType().ToString(), "MoveSection", objException, null);
                // Logs against the job detail ID of the section in progress when there is one.
                // Otherwise it uses SBCatalogJobDetailIDs, which holds the full batch list unless
                // a section has already been marked done.
                if (!string.IsNullOrEmpty(cnCatalogJobDetailsID))
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", cnCatalogJobDetailsID, SBErrorXML.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
                }
                else if (!string.IsNullOrEmpty(SBCatalogJobDetailIDs.ToString()))
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", SBCatalogJobDetailIDs.ToString(), SBErrorXML.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
                }
                // Besides the job detail log, the exception is also written as XML to the tenant's
                // exception trace.
                cnExceptionMsg = ALEngineError.PrepareExceptionXML(objException);
                ExceptionTracing.LogError(TenantName, cnExceptionMsg);                
                ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
                return ReturnValue;
            }
            // Normal completion returns every error appended while the sections were processed.
            ReturnValue = ALEngineErrorObj.ErrorCollectionXML;
            return ReturnValue;
        }

    }
    #endregion  //End of Section class
}
