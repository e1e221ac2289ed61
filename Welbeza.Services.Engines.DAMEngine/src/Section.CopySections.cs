/*
 * Copies the sections of a DAM catalog job into a target section and vault, one level at a time.
 * CopySections joins the job detail ids, reads the section facet types once, and calls
 * CopySectionAlongWithSubsections for each section row. It also creates the OMIObj field that the
 * recursive method uses for its searches, so that method has to be reached through CopySections.
 * Each level reads the source section, reshapes it into a new section under the target and creates
 * it. It then passes the job rows that name it as parent to CopyDigitalAssets, CopyCollections and
 * itself. Errors are logged against the job detail they belong to and collected, so a failure in
 * one branch does not stop the others.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;

using Welbeza;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.DAMEngine
{
	/// <summary>
	/// Section operations of the DAM Engine: the copy counterpart of MoveSection and
	/// MoveSectionAlongWithSubsections.
	/// </summary>
	public partial class Section : ALBaseEngine
	{
        /// <summary>
        /// Copies each section named in CatalogJobDetailNodes, with the sub-sections, digital assets and
        /// collections the job lists under it, below TargetSectionID in the target vault. Failures for one
        /// section are logged against its job detail and the loop goes on with the next section. Returns the
        /// collected error XML, or null when nothing failed.
        /// </summary>
        private string CopySections(string TargetSectionID, string TargetSectionPath, XmlNode TargetVaultNode, XmlNodeList CatalogJobDetailNodes, ref XmlDocument CopyXMLDoc, ref XmlDocument CatalogJobDetailsXMLDoc)
        {
            string FacetsXml = null;
            XmlDocument FacetsXmlDoc = null;
            XmlNodeList FacetKeyNodeList = null;
            string JobDetailsID = null;
            string RootSectionID = null;
            string strErrorXML = null;
            StringBuilder SBJobIDs = null;
            StringBuilder SBError = null;
            ALEngineError ErrObj = null;

            try
            {
                SBError = new StringBuilder();
                SBJobIDs = new StringBuilder(50);
                ErrObj = new ALEngineError();
                // strdict_AdditionalInfo and OMIObj are fields of the partial class. Every call of
                // CopySectionAlongWithSubsections gives strdict_AdditionalInfo a new dictionary,
                // while the OMIObj made here serves every level of the copy.
                strdict_AdditionalInfo = new StringDictionary();
                OMIObj = new OMInterface(UserID, Language, TenantName);

                foreach (XmlNode JobDetailsNode in CatalogJobDetailNodes)
                {
                    // The ids are joined with commas, so rows 11, 12 and 13 give 11,12,13; the
                    // first id gets no separator because a null argument formats as empty. Errors
                    // are logged against this list until a single detail is in hand.
                    SBJobIDs.AppendFormat("{0}{1}", SBJobIDs.Length == 0 ? null : ",", JobDetailsNode.SelectSingleNode("JOBDETAILSID").InnerText);
                }

                // The facet types of a section are read once; their keys are dropped from every copied section.
                ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("SECTION", "ENTITY", ref FacetsXml);
                // A failure here stops the whole copy: every detail in the list gets the error and
                // nothing is copied.
                if (ErrorXML != null)
                {
                    SBError.Append("Failed to retrieve Associated Facet Type Hierarchy.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED", SBJobIDs.ToString(), SBError.ToString(), ErrorXML, null, ErrorType.Business);
                    ErrObj.AppendError("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED", this.GetType().ToString(), "CopySections", null, ErrorXML);
                    return ErrObj.ErrorCollectionXML;
                }
                FacetsXmlDoc = new XmlDocument();
                FacetsXmlDoc.LoadXml(FacetsXml);
                // Each TYPE node names a related facet type by its PRIMARYKEY element and its
                // RelationshipName attribute; CopySectionAlongWithSubsections reads both to strip
                // keys.
                FacetKeyNodeList = FacetsXmlDoc.SelectNodes("TYPE/RELATEDFACETTYPECOLLECTION/TYPE");

                foreach (XmlNode JobDetailsNode in CatalogJobDetailNodes)
                {
                    JobDetailsID = JobDetailsNode.SelectSingleNode("JOBDETAILSID").InnerText;
                    // The job's rows below this section carry its ROOTSECTIONID, as MoveSection reads it.
                    RootSectionID = JobDetailsNode.SelectSingleNode("ROOTSECTIONID").InnerText;
                    // Each listed section is copied straight under TargetSectionID. An error is
                    // added to ErrObj without stopping the loop, so the result can hold errors
                    // from several sections.
                    strErrorXML = CopySectionAlongWithSubsections(TargetVaultNode, TargetSectionID, RootSectionID, TargetSectionPath, JobDetailsNode.SelectSingleNode("ENTITYID").InnerText, FacetKeyNodeList, JobDetailsID, ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);
                    if (!String.IsNullOrEmpty(strErrorXML))
                    {
                        ErrObj.AppendError("DAMENGINE_SECTION_COPYSECTIONSFAILED", this.GetType().ToString(), "CopySections", null, strErrorXML);
                    }
                }
                JobDetailsID = null;
            }
            catch (Exception Exp)
            {
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Exp.Message);
                SBError.Remove(0, SBError.Length);
                SBError.AppendFormat("Exception thrown while copying Sections. Message : {0}", Exp.Message);
                // Once the loop has started, the current detail gets the error; before that, the
                // whole id list does. If the list is still empty, nothing is logged against job
                // details, but the error is still returned and traced.
                if (!string.IsNullOrEmpty(JobDetailsID) || SBJobIDs.Length > 0)
                {
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", string.IsNullOrEmpty(JobDetailsID) ? SBJobIDs.ToString() : JobDetailsID, SBError.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
                }
                ErrObj.AppendError("DAMENGINE_SHARED_EXCEPTION", this.GetType().ToString(), "CopySections", Exp, null);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(Exp));
            }
            return ErrObj.ErrorCollectionXML;
        }

        /// <summary>
        /// Creates a copy of section SubSectionID under TargetSectionID with a new ID, the path
        /// TargetSectionPath\NAME, the copying user as owner, the source's security policy and the target vault.
        /// It then copies the job-listed assets and collections of that section and recurses into the
        /// job-listed sub-sections. RootSectionID scopes every job-details lookup; JobDetailsID is the row
        /// updated and logged for this level.
        /// </summary>
        private string CopySectionAlongWithSubsections(XmlNode TargetVaultNode, string TargetSectionID, string RootSectionID, string TargetSectionPath, string SubSectionID, XmlNodeList RelationshipTypeNodes, string JobDetailsID, ref XmlDocument CopyXMLDoc, ref XmlDocument CatalogJobDetailsXMLDoc)
        {
            string SearchResult = null;
            string CreateSectionXML = null;
            string SectionPath = null;
            string strErrorXML = null;
            ulong NewSectionID = 0;
            XmlDocument SearchResultXMLDoc = null;
            XmlNode SectionNode = null;
            XmlNode NewNode = null;
            XmlNode SecurityPolicyNode = null;
            XmlNodeList NodeList = null;
            StringBuilder SBSearch = null;
            StringBuilder SBTargetSectionPath = null;
            StringBuilder SBError = null;
            ALEngineError ErrObj = null;

            try
            {
                SBError = new StringBuilder();
                SBSearch = new StringBuilder(1000);
                SBTargetSectionPath = new StringBuilder();
                ErrObj = new ALEngineError();
                strdict_AdditionalInfo = new StringDictionary();

                // The search fetches the source section by SECTIONID, with authorization off and
                // all facets on, plus the id of its security policy. SubSectionID is inserted
                // unescaped, so it has to be a plain id.
                SBSearch.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
	                                                <TARGETENTITY>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <FILTERID>1</FILTERID>
				                                                <EXPRESSION>SECTIONID</EXPRESSION>
				                                                <OPERATOR>EQUALTO</OPERATOR>
				                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                </FILTERLIST>
		                                                <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
					                                                <ALIAS>SECURITYPOLICYID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
	                                                </TARGETENTITY>
                                                </SEARCH>",
                                TenantName, Language, UserID.ToString(), SessionID.ToString(), SubSectionID);

                // OMIObj must already be set by CopySections. ErrorXML is the class field, so the
                // last read's error stays in it.
                ErrorXML = OMIObj.GetHierarchialData(SBSearch.ToString(), ref SearchResult);
                if (!String.IsNullOrEmpty(ErrorXML))
                {
                    SBError.Append("Failed to retrieve the Section.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONREADFAILED", JobDetailsID, SBError.ToString(), ErrorXML, null, ErrorType.Business);
                    ErrObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "CopySectionAlongWithSubsections", null, ErrorXML);
                    return ErrObj.ErrorCollectionXML;
                }

                SearchResultXMLDoc = new XmlDocument();
                SearchResultXMLDoc.LoadXml(SearchResult);

                // Keys of the related facet rows are removed, so the copy gets rows of its own.
                foreach (XmlNode RelNode in RelationshipTypeNodes)
                {
                    // RelationshipTypeNodes is the facet list CopySections read, and it is the
                    // same for every level of the recursion.
                    CommonFunctions.RemovePrimaryKeyNodes(RelNode.SelectSingleNode("PRIMARYKEY").InnerText, RelNode.Attributes.GetNamedItem("RelationshipName").Value, SearchResultXMLDoc);
                }

                SectionNode = SearchResultXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (SectionNode == null)
                {
                    SBError.Append("Section not found.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONNOTFOUND", JobDetailsID, SBError.ToString(), null, null, ErrorType.Business);
                    CommonFunctionsObj.FormExtraInformationNode(SubSectionID, "Section not Found", "Section not Found");
                    ErrObj.AppendError("DAMENGINE_SECTION_SECTIONNOTFOUND", this.GetType().ToString(), "CopySectionAlongWithSubsections", CommonFunctionsObj.ExtraInformationNode, null as Exception, null as string);
                    return ErrObj.ErrorCollectionXML;
                }

                // SectionPath keeps the source path for logging and for the asset and collection
                // copies, before PATH is overwritten.
                SectionPath = SectionNode.SelectSingleNode("PATH").InnerText;
                // The new path is the target path, a backslash and the section name: target
                // \Photos and name Summer give \Photos\Summer. This string is also the target path
                // for everything below this section.
                SBTargetSectionPath.AppendFormat("{0}\\{1}", TargetSectionPath, SectionNode.SelectSingleNode("NAME").InnerText);
                SectionNode.SelectSingleNode("PATH").InnerText = SBTargetSectionPath.ToString();
                // UniqueID.Read fills NewSectionID by reference. The id goes into the section XML
                // and becomes the parent of the copied assets, collections and sub-sections.
                Welbeza.UniqueID.Read(ref NewSectionID);
                SectionNode.SelectSingleNode("SECTIONID").InnerText = NewSectionID.ToString();

                // The copy is a live, non-root section of the target vault whose asset counts grow as its
                // assets are copied in; CreateSection sets these fields afresh.
                foreach (string FieldName in new string[] { "ISROOTSECTION", "ISSYSTEMVAULT", "MARKEDASDELETED", "ASSETCOUNTINPATH", "ASSETCOUNTINSECTION" })
                {
                    if (SectionNode.SelectSingleNode(FieldName) != null)
                    {
                        SectionNode.RemoveChild(SectionNode.SelectSingleNode(FieldName));
                    }
                }

                // The copying user becomes the owner, marked by TYPE RELATION like the other
                // relation fields added here.
                NewNode = SearchResultXMLDoc.CreateElement("SECTION_OWNER");
                ((XmlElement)NewNode).SetAttribute("TYPE", "RELATION");
                NewNode.InnerText = UserID.ToString();
                SectionNode.AppendChild(NewNode);

                // The copy keeps the source's security policy.
                SecurityPolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY");
                if (SecurityPolicyNode != null)
                {
                    // The right side is read before the assignment runs. Setting InnerText then
                    // replaces the nested SECURITYPOLICY element with the bare id.
                    SecurityPolicyNode.InnerText = SecurityPolicyNode.SelectSingleNode("SECURITYPOLICY/SECURITYPOLICYID").InnerText;
                    ((XmlElement)SecurityPolicyNode).SetAttribute("TYPE", "RELATION");
                }

                NewNode = SearchResultXMLDoc.CreateElement("SECTION_VAULT");
                ((XmlElement)NewNode).SetAttribute("TYPE", "RELATION");
                NewNode.InnerText = TargetVaultNode.SelectSingleNode("VAULTID").InnerText;
                SectionNode.AppendChild(NewNode);

                // The new section is linked under TargetSectionID through SECTION_SUBSECTION, with
                // PARENTID set to TRUE.
                NewNode = SearchResultXMLDoc.CreateElement("SECTION_SUBSECTION");
                ((XmlElement)NewNode).SetAttribute("TYPE", "RELATION");
                ((XmlElement)NewNode).SetAttribute("PARENTID", "TRUE");
                NewNode.InnerText = TargetSectionID;
                SectionNode.AppendChild(NewNode);

                // Files of facet rows are read from PATH\FILEID, as in MoveSectionAlongWithSubsections.
                foreach (XmlNode FileNode in SectionNode.SelectNodes("*/*/FILESYSTEM/BINDER/FILE | */*/FILESYSTEM/FILE"))
                {
                    // Only file rows with a FILEID change: PATH store and FILEID 42 give store\42.
                    // Rows without a FILEID keep their PATH.
                    if (FileNode.SelectSingleNode("FILEID") != null)
                    {
                        FileNode.SelectSingleNode("PATH").InnerText = FileNode.SelectSingleNode("PATH").InnerText + @"\" + FileNode.SelectSingleNode("FILEID").InnerText;
                    }
                }

                CreateSectionXML = SectionNode.OuterXml;
                // CreateSection takes the XML by reference. On failure nothing below runs, so none
                // of this section's assets, collections or sub-sections are copied.
                strErrorXML = CreateSection(ref CreateSectionXML);
                if (strErrorXML != null)
                {
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("SECTIONPATH", SectionPath);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                    SBError.AppendFormat("Section copy failed. Source Section: {0} Target Section: {1}", SectionPath, TargetSectionPath);
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPYSECTIONSFAILED", JobDetailsID, SBError.ToString(), strErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                    ErrObj.AppendError("DAMENGINE_SECTION_COPYSECTIONSFAILED", this.GetType().ToString(), "CopySectionAlongWithSubsections", null as XmlNode, strdict_AdditionalInfo, null, strErrorXML);
                    return ErrObj.ErrorCollectionXML;
                }
                // The detail row is marked Done as soon as the section exists, before its children
                // are copied; their failures are logged on their own rows.
                CommonFunctionsObj.UpdateJobDetailsStatus(JobDetailsID, "Done");

                // Only the assets, collections and sub-sections recorded in the job for this section are copied.
                NodeList = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(String.Format("JOBDETAILS[ENTITYTYPENAME='DIGITALASSET' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID, RootSectionID));
                if (NodeList.Count > 0)
                {
                    // Errors from the assets are collected, and the collections and sub-sections
                    // are still copied.
                    strErrorXML = CopyDigitalAssets(NewSectionID.ToString(), SBTargetSectionPath.ToString(), TargetVaultNode, NodeList, true, SectionPath, ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);
                    if (strErrorXML != null)
                    {
                        ErrObj.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETFAILED", this.GetType().ToString(), "CopySectionAlongWithSubsections", null, strErrorXML);
                    }
                }

                NodeList = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(String.Format("JOBDETAILS[ENTITYTYPENAME='COLLECTION' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID, RootSectionID));
                if (NodeList.Count > 0)
                {
                    strErrorXML = CopyCollections(NewSectionID.ToString(), SBTargetSectionPath.ToString(), NodeList, true, SectionPath, ref CatalogJobDetailsXMLDoc);
                    if (strErrorXML != null)
                    {
                        ErrObj.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONSFAILED", this.GetType().ToString(), "CopySectionAlongWithSubsections", null, strErrorXML);
                    }
                }

                NodeList = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(String.Format("JOBDETAILS[ENTITYTYPENAME='SECTION' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID, RootSectionID));
                foreach (XmlNode SubSectionJobNode in NodeList)
                {
                    // Each sub-section row recurses with the new section as target and the new
                    // path as prefix, carrying its own JOBDETAILSID for logging.
                    strErrorXML = CopySectionAlongWithSubsections(TargetVaultNode, NewSectionID.ToString(), RootSectionID, SBTargetSectionPath.ToString(), SubSectionJobNode.SelectSingleNode("ENTITYID").InnerText, RelationshipTypeNodes, SubSectionJobNode.SelectSingleNode("JOBDETAILSID").InnerText, ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);
                    if (!String.IsNullOrEmpty(strErrorXML))
                    {
                        ErrObj.AppendError("DAMENGINE_SECTION_COPYSECTIONSFAILED", this.GetType().ToString(), "CopySectionAlongWithSubsections", null, strErrorXML);
                    }
                }
            }
            catch (Exception Exp)
            {
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Exp.Message);
                SBError.Remove(0, SBError.Length);
                SBError.AppendFormat("Exception thrown while copying Sections. Message : {0}", Exp.Message);
                // The exception is logged against this level's detail and returned; the caller
                // goes on with its other rows.
                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", JobDetailsID, SBError.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
                ErrObj.AppendError("DAMENGINE_SHARED_EXCEPTION", this.GetType().ToString(), "CopySectionAlongWithSubsections", Exp, null);
            }
            return ErrObj.ErrorCollectionXML;
        }
	}
}
