using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Services.Engines.TMSEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
	/// <summary>
	/// Section operations of the DAM Engine.
	/// </summary>
	public partial class Section : ALBaseEngine
	{		
        /// <summary>
        /// Top-level move for one selected section. SectionNode must carry SECTIONID, PATH and NAME
        /// children, and TargetVaultNode must carry a VAULTID child, which the recursive helper
        /// reads. The result is ErrObj's error collection XML, built either at an early exit or
        /// after the final step.
        /// </summary>
        string MoveAccrossVault(XmlNode TargetVaultNode, string TargetSectionID, string SelectedSectionID,string TargetSectionPath, XmlNode SectionNode, ref System.Collections.Specialized.StringDictionary strDict_SectionAssetCountInPath, string RecycleBinID, string JobDetailsID, ref XmlNode JobXMLNode, ref XmlDocument CatalogJobDetailsXMLDoc)
		{
			string ReturnXML=null;
			string FacetsXml=null;
			XmlDocument FacetsXmlDoc=null;
			XmlNodeList FacetKeyNodeList=null;
			StringBuilder SBError=null;
			string SectionID=null;
			ALEngineError ErrObj =null;
			StringBuilder SBSearchXML=null;
			string SearchResult=null;
			XmlDocument SearchResultXml=null;
            OperationQueue OperQObj = null;

			try
			{
				TMEngine  TMEngineObj   = new TMEngine(UserID, Language, TenantName);
				SBError = new StringBuilder();
				XmlDocument FacetKeyDocument=new XmlDocument(); 
				ErrObj = new ALEngineError();
                OperQObj = new OperationQueue(true);
                // strdict_AdditionalInfo is an instance field, not a local. The recursive helper
                // replaces it with a new dictionary on every call, so once the recursive move
                // below returns, the field refers to whichever dictionary the last nested call
                // created.
                strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();
                StringBuilder SBAdditionalInfo = new StringBuilder(1000);
                
                // NodeCountForOperation only sets the builder's initial capacity; the builder
                // still grows to fit the search XML.
                SBSearchXML = new StringBuilder(NodeCountForOperation);

                SearchResultXml = new XmlDocument();

				//get the associated tables of Section
				ErrorXML=CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("SECTION","ENTITY",ref FacetsXml); 
				// GetAssociatedFacetTypeHierarchy signals failure through a non-null return rather
				// than an exception. Nothing has been moved at this point, so returning here
				// creates nothing in the target.
				if(ErrorXML != null)
				{
					SBError.Remove(0,SBError.Length);
					SBError.Append("Failed to retrieve Associated Facet Type Hierarchy.");
					CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED",JobDetailsID,SBError.ToString(),ErrorXML,null);
					ErrObj.AppendError("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED",this.GetType().ToString(),"MoveAccrossVault",null as System.Exception,ErrorXML);
					ReturnXML = ErrObj.ErrorCollectionXML;
					return ReturnXML;
				}
                
				FacetsXmlDoc=new XmlDocument();
				// Only the TYPE/RELATEDFACETTYPECOLLECTION/TYPE entries are used. Each must carry
				// a RelationshipName attribute and a PRIMARYKEY child, which the recursive helper
				// reads for every section it loads.
				FacetsXmlDoc.LoadXml(FacetsXml);
                
				//facetstypelist
				FacetKeyNodeList=FacetsXmlDoc.SelectNodes("TYPE/RELATEDFACETTYPECOLLECTION/TYPE");
                	
				// The same ID is passed to the recursive move twice: as SectionID, which is
				// carried unchanged down the recursion, and as SubSectionID, the section the first
				// call actually loads and recreates. JobDetailsID is likewise passed both as the
				// root job-details ID and as the one this level logs against.
				SectionID=SectionNode.SelectSingleNode("SECTIONID").InnerText;

                //call MoveSectionAlongWithSubsections method which will move a Section along with its Sub-Sections.
                ErrorXML = MoveSectionAlongWithSubsections(TargetVaultNode, TargetSectionID, SelectedSectionID, TargetSectionPath, SectionID, SectionID, FacetKeyNodeList, RecycleBinID, JobDetailsID, JobDetailsID, ref JobXMLNode, ref CatalogJobDetailsXMLDoc);

                // The search and source delete run only when the recursive move returned null or
                // empty. Any other result skips straight to the "Section move failed" branch, and
                // the source section is kept.
                if (String.IsNullOrEmpty(ErrorXML))
                {
                    //search for the digital assets and collections under the given path
                    SBSearchXML.AppendFormat(@"<SEARCH>
	                                                    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                    <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                                    <TARGETENTITY>
		                                                    <FILTERLIST>
			                                                    <FILTER>
				                                                    <EXPRESSION>PATH</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>
                                                                <FILTER>
				                                                    <EXPRESSION>PATH</EXPRESSION>
				                                                    <OPERATOR>STARTSWITH</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}\</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                    </FILTER>				                                            
		                                                    </FILTERLIST>
                                                            <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                    <ALIAS>DIGITALASSETID</ALIAS>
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
                                                        </TARGETENTITY>
                                                    </SEARCH>", TenantName,  Language, UserID.ToString(), SessionID.ToString(), ALCommon.TrimAndReplaceSpecialChars(SectionNode.SelectSingleNode("PATH").InnerText));


                    // SectionNode still holds the source PATH, because the recursive helper edits
                    // only its own search result. The two PATH filters cover the section itself
                    // and the paths below it. The trailing backslash on the STARTSWITH value means
                    // that for path 'Root\Photos', 'Root\Photos\2021' matches but 'Root\Photos
                    // Old' does not.
                    ErrorXML = OMIObj.GetHierarchialData(SBSearchXML.ToString(), ref SearchResult);

                    // A search failure returns at once. The source section is not deleted, and the
                    // copy already created in the target by the recursive move is left where it
                    // is.
                    if (!String.IsNullOrEmpty(ErrorXML))
                    {
                        SBError.Remove(0, SBError.Length);
                        SBError.Append("Failed to retrieve the Section(s) and its DigitalAsset(s).");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONREADFAILED", JobDetailsID, SBError.ToString(), null, null);
                        ErrObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "MoveAccrossVault", null as System.Exception, ErrorXML);
                        ReturnXML = ErrObj.ErrorCollectionXML;
                        return ReturnXML;
                    }

                    SearchResultXml.LoadXml(SearchResult);

                    // The path is taken from the document element, so a digital asset linked to
                    // any section in the result blocks the delete. This branch and the collection
                    // branch only record the error; control falls through to the final return with
                    // the source section kept.
                    if (SearchResultXml.DocumentElement.SelectSingleNode("SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID") != null)
                    {
                        SBError.Remove(0, SBError.Length);
                        SBError.Append("Could not delete Section from source heirarchy as it contains DigitalAsset(s) cataloged after move operation was stamped.");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_MOVE_SECTIONDELETIONFAILED_AS_IT_CONTAINS_DIGITALASSET", JobDetailsID, SBError.ToString(), null, null);
                        ErrObj.AppendError("DAMENGINE_SECTION_MOVE_SECTIONDELETIONFAILED_AS_IT_CONTAINS_DIGITALASSET", this.GetType().ToString(), "MoveAccrossVault", null as System.Exception, null as string);

                    }
                    else if (SearchResultXml.DocumentElement.SelectSingleNode("SECTION/SECTION_COLLECTION/COLLECTION/COLLECTIONID") != null)
                    {
                        // This is checked only when no digital asset was found, so at most one of
                        // the two refusal errors is recorded per call.
                        SBError.Remove(0, SBError.Length);
                        SBError.Append("Could not delete Section from source heirarchy as it contains Collection(s) created after move operation was stamped.");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_MOVE_SECTIONDELETIONFAILED_AS_IT_CONTAINS_COLLECTION", JobDetailsID, SBError.ToString(), null, null);
                        ErrObj.AppendError("DAMENGINE_SECTION_MOVE_SECTIONDELETIONFAILED_AS_IT_CONTAINS_COLLECTION", this.GetType().ToString(), "MoveAccrossVault", null as System.Exception, null as string);
                    }
                    else
                    {
                        // Reached only when nothing is left under the source path. A single ENTITY
                        // DELETE is queued for the top source section's ID. OperObj and
                        // OperationXML are instance fields, and OperationXML is passed by ref so
                        // Execute can rewrite it.
                        OperObj = new Operation("ENTITY", "DELETE");
                        OperObj.AddParameter("ENTITYID", SectionID);
                        OperObj.AddParameter("ENTITYTYPENAME", "SECTION");
                        OperQObj.AddOperation(OperObj);
                        OperationXML = OperQObj.Xml;
                        ErrorXML = OMIObj.Execute(ref OperationXML);
                        // Execute's failure is tested with a null check, so here even an empty
                        // string counts as a failure, unlike the String.IsNullOrEmpty tests used
                        // above.
                        if (ErrorXML != null)
                        {
                            CommonFunctionsObj.FormExtraInformationNode(SectionID, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);

                            // The dictionary is cleared before adding because StringDictionary.Add
                            // throws on a key that already exists, and the shared field may still
                            // hold entries left by a recursive call.
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                            strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                            strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

                            SBError.Remove(0, SBError.Length);
                            SBError.Append("Section move failed.");
                            CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", JobDetailsID, SBError.ToString(), ErrorXML, strdict_AdditionalInfo);
                            ErrObj.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                        }
                    }
                }
                else
                {
                    // ErrorXML here is exactly what the recursive move returned. It is attached as
                    // the inner cause both to the job-details log entry and to the error
                    // collection, with the source section's name and path as details.
                    CommonFunctionsObj.FormExtraInformationNode(SectionID, SectionNode.SelectSingleNode("NAME").InnerText, SectionNode.SelectSingleNode("PATH").InnerText);

                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("SECTIONNAME", SectionNode.SelectSingleNode("NAME").InnerText);
                    strdict_AdditionalInfo.Add("SECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);
                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionNode.SelectSingleNode("PATH").InnerText);

                    SBError.Remove(0, SBError.Length);
                    SBError.Append("Section move failed.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", JobDetailsID, SBError.ToString(), ErrorXML, strdict_AdditionalInfo);
                    ErrObj.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                }

			}
			catch(Exception Exp)
			{
				strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Exp.Message);
				SBError.Remove(0,SBError.Length);
				SBError.Append("Exception thrown while moving Section(s). Exception:"+Exp.Message);
				// The job-details entry is logged under the shared exception code with
				// ErrorType.Others, while the collection entry uses the section-move-failed code.
				CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION",JobDetailsID,SBError.ToString(),null,strdict_AdditionalInfo,ErrorType.Others);
                ErrObj.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveAccrossVault", Exp, null as string);
				// PrepareExceptionXML's output goes only to the tenant's exception trace.
				// ReturnXML is then overwritten, so the caller receives the error collection,
				// which already holds the exception through AppendError.
				ReturnXML=ALEngineError.PrepareExceptionXML(Exp);
				Diagnostic.ExceptionTracing.LogError(this.TenantName,ReturnXML);
				ReturnXML = ErrObj.ErrorCollectionXML;
				return ReturnXML;
			}
			// Reached after success and after the three failures that do not return early: asset
			// found, collection found and delete failed. The caller sees these only through this
			// collection.
			return ErrObj.ErrorCollectionXML;
		}

		/// <summary>
		/// Recreates the section SubSectionID under TargetSectionID in the target vault, moves what
		/// the job-details document lists for it, then calls itself for each listed child, passing
		/// the new section's ID and path as that child's target. SelectedSectionID is the root of
		/// the selection and filters every job-details lookup. SectionID and
		/// JobDetailsIDOfRootSection pass down unchanged, while JobDetailsID is the entry for the
		/// section handled by this call. Returns CreateSection's error XML if creation fails,
		/// otherwise the error collection.
		/// </summary>
		string MoveSectionAlongWithSubsections(XmlNode TargetVaultNode, string TargetSectionID, string SelectedSectionID, string TargetSectionPath,string SectionID, string SubSectionID,XmlNodeList RelationshipTypeNodes, string RecycleBinID, string JobDetailsIDOfRootSection, string JobDetailsID, ref XmlNode JobXMLNode, ref XmlDocument CatalogJobDetailsXMLDoc)
		{
            string ErrorMessage = null;
            string strErrorXML = null;
			XmlDocument SearchResultXMLDoc=null;
			XmlNodeList NodeList=null;
			XmlNodeList DigitalAssetNodes=null;
			// Filled by Welbeza.UniqueID.Read with the ID the recreated section receives. Children
			// are parented to this value.
			ulong UniqueID=0;
            XmlNode NewNode=null;
            XmlNode SectionCloneNode=null;
            XmlNode SecurityPolicyNode=null;
            StringBuilder SBTargetSectionPath = null;
            string CreateSectionXML = null;	
            StringBuilder SBError=null;
            StringBuilder SBSearchXML = null;
            string SearchResult = null;
			XmlNode SectionNode=null;
			XmlNode IsRootSectionNode=null;
            string PrimaryKeyValue=null;
			ALEngineError ErrObj =null;
			DigitalAsset DigitalAssetObj=null;
			Collection CollectionObj=null;
			string CommandName=null;
            string SectionPath=null;
            string SourceSectionID = null;
            string VaultID = null;
            StringBuilder SBSearch = null;
            XmlNodeList SubSectionNodes = null;

			try
			{
                SearchResultXMLDoc = new XmlDocument();
				SBError = new StringBuilder();
				NewNode=null;
				SBTargetSectionPath = new StringBuilder();
                SBSearchXML = new StringBuilder();
                SecurityPolicyNode = null;
				ErrObj = new ALEngineError();
				SearchResultXMLDoc = new XmlDocument();
				// The shared field is replaced with a new dictionary on every call, including each
				// nested one. Every later use clears it before adding keys.
				strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();
				DigitalAssetObj=new DigitalAsset(UserID,Language,TenantName);
				CollectionObj=new Collection(UserID,Language,TenantName);
                TMEngine TMEngineObj = new TMEngine(UserID, Language, TenantName);
                Cataloger CatalogerObj = new Cataloger(UserID, Language, TenantName);
                SBSearch = new StringBuilder(1000);
                // The VAULTID read here becomes the SECTION_VAULT relation of the recreated
                // section, and the same vault node is passed to every child.
                VaultID =TargetVaultNode.SelectSingleNode("VAULTID").InnerText;
				
                // Loads the section by ID with all its facets, its recycle-bin link, its security
                // policy ID, and the ID and PATH of each direct sub-section along with their
                // recycle-bin links. The closing TARGETENTITY and SEARCH tags are appended in the
                // next step, so the XML is only complete after both appends.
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
                                                        <RELATIONSHIP NAME='RECYCLEBIN_SECTION'/>		                                               
		                                                <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
					                                                <ALIAS>SECURITYPOLICYID</ALIAS>
				                                                </EXPRESSION>				                                                
			                                                </SELECTLIST>                                                            
		                                                </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SECTION_SUBSECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>SECTIONID</FIELDNAME>
					                                                <ALIAS>SECTIONID</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>PATH</FIELDNAME>
					                                                <ALIAS>PATH</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST> 
                                                            <RELATIONSHIP NAME='RECYCLEBIN_SECTION'/>                                                                                                          
		                                                </RELATIONSHIP>
	                                                   ", 
                                TenantName, Language, UserID.ToString(), SessionID.ToString(), SubSectionID);

                SBSearch.Append(@"</TARGETENTITY>
                                         </SEARCH>");

                // On a read failure nothing is created for this section or for any section below
                // it.
                ErrorXML = OMIObj.GetHierarchialData(SBSearch.ToString(), ref SearchResult);

                if (!String.IsNullOrEmpty(ErrorXML))
                {
                    SBError.Remove(0, SBError.Length);
                    SBError.Append("Failed to retrieve the Section and its Sub-Sections.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONSUBSECTIONREADFAILED", JobDetailsID, SBError.ToString(), null, null);
                    ErrObj.AppendError("DAMENGINE_SECTION_SECTIONSUBSECTIONREADFAILED", this.GetType().ToString(), "MoveSectionAlongWithSubsections", null as System.Exception, ErrorXML);
                    ErrorMessage = ErrObj.ErrorCollectionXML;
                    return ErrorMessage;
                }
                
                SearchResultXMLDoc.LoadXml(SearchResult);

				// Runs on the search result in place, once per related facet type from the
				// hierarchy read by MoveAccrossVault, using each type's RelationshipName attribute
				// and PRIMARYKEY child. It must come before the clone below, since the clone
				// copies whatever remains in the document.
				foreach(XmlNode RelNode in RelationshipTypeNodes)
				{
					CommandName=RelNode.Attributes.GetNamedItem("RelationshipName").Value;
					PrimaryKeyValue=RelNode.SelectSingleNode("PRIMARYKEY").InnerText;
					CommonFunctions.RemovePrimaryKeyNodes(PrimaryKeyValue,CommandName,SearchResultXMLDoc);
				}             
				
				// A missing SECTION element means no section was found with ID SubSectionID. That
				// case takes the 'Section not found' branch and returns without recursing.
				SectionNode=SearchResultXMLDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");

                if (SectionNode != null)
                {
                    // The source ID and source path are captured before the node is rewritten,
                    // because the collection move and the error details need the original values.
                    SourceSectionID = SectionNode.SelectSingleNode("SECTIONID").InnerText;
                    Welbeza.UniqueID.Read(ref UniqueID);
                    SectionPath = SectionNode.SelectSingleNode("PATH").InnerText;
                    SBTargetSectionPath.Remove(0, SBTargetSectionPath.Length);
                    // The new path is the target path plus the section name. For example, target
                    // 'Archive\2021' and name 'Photos' give 'Archive\2021\Photos', and that string
                    // is also the target path handed to this section's children.
                    SBTargetSectionPath.AppendFormat("{0}\\{1}", TargetSectionPath, SectionNode.SelectSingleNode("NAME").InnerText);
                    SectionNode.SelectSingleNode("PATH").InnerText = SBTargetSectionPath.ToString();
                    IsRootSectionNode = SectionNode.SelectSingleNode("ISROOTSECTION");
                    // A moved section is always stored as a non-root section, whatever it was at
                    // the source. The search result must contain ISROOTSECTION.
                    IsRootSectionNode.InnerText = "0";
                    // The current UserID becomes the recreated section's owner relation.
                    NewNode = SearchResultXMLDoc.CreateElement("SECTION_OWNER");
                    ((XmlElement)NewNode).SetAttribute("TYPE", "RELATION");
                    NewNode.InnerText = UserID.ToString();
                    SectionNode.AppendChild(NewNode);

                    // Assigning InnerText replaces the node's children with plain text. The
                    // right-hand side reads the nested SECURITYPOLICYID before the assignment
                    // discards it, leaving a flat relation that holds only the policy ID. The
                    // section must have a security policy for these lookups to succeed.
                    SecurityPolicyNode = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY");
                    SecurityPolicyNode.InnerText = SecurityPolicyNode.SelectSingleNode("SECURITYPOLICY/SECURITYPOLICYID").InnerText;
                    ((XmlElement)SecurityPolicyNode).SetAttribute("TYPE", "RELATION");

                    NewNode = SearchResultXMLDoc.CreateElement("SECTION_VAULT");
                    ((XmlElement)NewNode).SetAttribute("TYPE", "RELATION");
                    NewNode.InnerText = VaultID;
                    SectionNode.AppendChild(NewNode);

                    // The ID is replaced on SectionNode itself, before cloning, so the clone
                    // carries the new ID, while SectionNode keeps its SECTION_SUBSECTION children
                    // for the check further down.
                    SectionNode.SelectSingleNode("SECTIONID").InnerText = UniqueID.ToString();

                    // The clone is what gets created. The removals below touch only the clone, so
                    // SectionNode still lists the live sub-sections returned by the search.
                    SectionCloneNode = SectionNode.CloneNode(true);

                    // Digital-asset, collection and sub-section children are dropped from the
                    // create XML. Assets and collections are moved separately further down, and
                    // sub-sections are recreated by the recursion.
                    if (SectionCloneNode.SelectSingleNode("SECTION_DIGITALASSET") != null)
                    {
                        SectionCloneNode.RemoveChild(SectionCloneNode.SelectSingleNode("SECTION_DIGITALASSET"));
                    }
                    if (SectionCloneNode.SelectSingleNode("SECTION_COLLECTION") != null)
                    {
                        SectionCloneNode.RemoveChild(SectionCloneNode.SelectSingleNode("SECTION_COLLECTION"));
                    }

                    if (SectionCloneNode.SelectSingleNode("SECTION_SUBSECTION") != null)
                    {
                        SectionCloneNode.RemoveChild(SectionCloneNode.SelectSingleNode("SECTION_SUBSECTION"));
                    }

                    // The asset counters are dropped only when MARKEDASDELETED exists and is '0'.
                    // When it is missing or holds another value, the counters stay in the create
                    // XML.
                    if (SectionCloneNode.SelectSingleNode("MARKEDASDELETED") != null && SectionCloneNode.SelectSingleNode("MARKEDASDELETED").InnerText == "0")
                    {
                        if (SectionCloneNode.SelectSingleNode("ASSETCOUNTINPATH") != null)
                        {
                            SectionCloneNode.RemoveChild(SectionCloneNode.SelectSingleNode("ASSETCOUNTINPATH"));
                        }
                        if (SectionCloneNode.SelectSingleNode("ASSETCOUNTINSECTION") != null)
                        {
                            SectionCloneNode.RemoveChild(SectionCloneNode.SelectSingleNode("ASSETCOUNTINSECTION"));
                        }
                    }

                    // Parents the new section under TargetSectionID. For the first call that is
                    // the target chosen by MoveAccrossVault's caller; for each nested call it is
                    // the parent's freshly created ID.
                    NewNode = SearchResultXMLDoc.CreateElement("SECTION_SUBSECTION");
                    ((XmlElement)NewNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)NewNode).SetAttribute("PARENTID", "TRUE");
                    NewNode.InnerText = TargetSectionID;
                    SectionCloneNode.AppendChild(NewNode);

                    // If the source section had a recycle-bin ID, that link is swapped for one to
                    // RecycleBinID. A section without a recycle-bin ID keeps the
                    // RECYCLEBIN_SECTION node exactly as the search returned it.
                    if (SectionCloneNode.SelectSingleNode("RECYCLEBIN_SECTION/RECYCLEBIN/RECYCLEBINID") != null && !String.IsNullOrEmpty(SectionCloneNode.SelectSingleNode("RECYCLEBIN_SECTION/RECYCLEBIN/RECYCLEBINID").InnerText))
                    {
                        SectionCloneNode.RemoveChild(SectionCloneNode.SelectSingleNode("RECYCLEBIN_SECTION"));
                        NewNode = SearchResultXMLDoc.CreateElement("RECYCLEBIN_SECTION");
                        ((XmlElement)NewNode).SetAttribute("TYPE", "RELATION");
                        ((XmlElement)NewNode).SetAttribute("PARENTID", "TRUE");
                        NewNode.InnerText = RecycleBinID;
                        SectionCloneNode.AppendChild(NewNode);

                    }

                    // Files two levels below the clone's children, inside a BINDER, get FILEID
                    // appended to PATH. For example, PATH 'D:\store' with FILEID '42' becomes
                    // 'D:\store\42'. Files without a FILEID keep their PATH.
                    DigitalAssetNodes = SectionCloneNode.SelectNodes("*/*/FILESYSTEM/BINDER/FILE");
                    foreach (XmlNode FileNode in DigitalAssetNodes)
                    {
                        if (FileNode.SelectSingleNode("FILEID") != null)
                        {

                            FileNode.SelectSingleNode("PATH").InnerText = FileNode.SelectSingleNode("PATH").InnerText + @"\" + FileNode.SelectSingleNode("FILEID").InnerText;
                        }
                    }

                    // The same rewrite is applied to files placed directly under FILESYSTEM. Each
                    // call clones its own fresh search result, so a path is extended only once.
                    DigitalAssetNodes = SectionCloneNode.SelectNodes("*/*/FILESYSTEM/FILE");
                    foreach (XmlNode FileNode in DigitalAssetNodes)
                    {
                        if (FileNode.SelectSingleNode("FILEID") != null)
                        {

                            FileNode.SelectSingleNode("PATH").InnerText = FileNode.SelectSingleNode("PATH").InnerText + @"\" + FileNode.SelectSingleNode("FILEID").InnerText;
                        }
                    }

                    CreateSectionXML = SectionCloneNode.OuterXml;
                    // CreateSection takes the XML by ref and writes its result into the shared
                    // ErrorXML field. A non-null value is the only failure signal checked.
                    ErrorXML = CreateSection(ref CreateSectionXML);

                    // On failure this returns CreateSection's own error XML, not the collection,
                    // and stops before any asset, collection or child section is moved, so nothing
                    // below this section is moved either.
                    if (ErrorXML != null)
                    {
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        SBError.Remove(0, SBError.Length);
                        SBError.Append("Section move failed.");
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONMOVEFAILED", JobDetailsID, SBError.ToString(), ErrorXML, strdict_AdditionalInfo);
                        SBError.Remove(0, SBError.Length);
                        SBError.AppendFormat("Section move failed. Source Section: {0} Target Section: {1}", SectionPath, TargetSectionPath);
                        ErrObj.AppendError("DAMENGINE_SECTION_MOVESECTIONSFAILED", this.GetType().ToString(), "MoveSectionAlongWithSubsections", null as System.Exception, ErrorXML);
                        return ErrorXML;
                    }

                    //updating the status of the jobdetails table for Move Sections
                    CommonFunctionsObj.UpdateJobDetailsStatus(JobDetailsID, "Done");

                    // The job-details entry was marked Done before assets, collections and
                    // children are handled, so later failures are recorded in the collection
                    // without changing that status. The XPath filters insert the IDs unquoted, so
                    // they compare as numbers. For example, SubSectionID 105 under
                    // SelectedSectionID 100 gives JOBDETAILS[ENTITYTYPENAME='DIGITALASSET' and
                    // PARENTSECTIONID=105 and ROOTSECTIONID=100].
                    SBSearchXML.Remove(0, SBSearchXML.Length);
                    SBSearchXML.AppendFormat("JOBDETAILS[ENTITYTYPENAME='DIGITALASSET' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID, SelectedSectionID);
                    DigitalAssetNodes = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(SBSearchXML.ToString());
                    if (DigitalAssetNodes.Count > 0)
                    {
                        // Assets listed for this source section go to the new section ID and path.
                        // A failure is added to the collection, and processing continues with
                        // collections and children.
                        ErrorXML = DigitalAssetObj.Move(UniqueID.ToString(), SBTargetSectionPath.ToString(), TargetVaultNode, DigitalAssetNodes, ref JobXMLNode, ref CatalogJobDetailsXMLDoc);
                        if (ErrorXML != null)
                        {
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", SBTargetSectionPath.ToString());
                            ErrObj.AppendError("DAMENGINE_SECTION_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "MoveSectionAlongWithSubsections", null as XmlNode,strdict_AdditionalInfo, null, ErrorXML);
                        }
                    }

                    SBSearchXML.Remove(0, SBSearchXML.Length);
                    SBSearchXML.AppendFormat("JOBDETAILS[ENTITYTYPENAME='COLLECTION' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]", SubSectionID, SelectedSectionID);
                    NodeList = CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(SBSearchXML.ToString());
                    if (NodeList.Count > 0)
                    {
                        // MoveCollection receives both the original section ID and path and the
                        // new ones. Convert.ToUInt64 on the already-ulong UniqueID returns it
                        // unchanged.
                        ErrorXML = CollectionObj.MoveCollection(true, SourceSectionID, SectionPath, Convert.ToUInt64(UniqueID), SBTargetSectionPath.ToString(), NodeList);
                        if (ErrorXML != null)
                        {
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("SECTIONPATH", SBTargetSectionPath.ToString());
                            ErrObj.AppendError("DAMENGINE_SECTION_COLLECTIONMOVEFAILED", this.GetType().ToString(), "MoveSectionAlongWithSubsections", null as XmlNode, strdict_AdditionalInfo, null, ErrorXML);
                        }
                    }

                    // Compares the section's live sub-sections against the job details. Any child
                    // ID with no JOBDETAILS entry is reported and not moved, because the recursion
                    // below walks the job details, not the live children.
                    SubSectionNodes = SectionNode.SelectNodes("SECTION_SUBSECTION/SECTION/SECTIONID");
                    foreach (XmlNode SubSectionChildNode in  SubSectionNodes)
                    {
                        SBSearchXML.Remove(0, SBSearchXML.Length);
                        SBSearchXML.AppendFormat("JOBDETAILS[ENTITYID={0}]", SubSectionChildNode.InnerText);
                        if (CatalogJobDetailsXMLDoc.DocumentElement.SelectSingleNode(SBSearchXML.ToString()) == null)
                        {
                            SBError.Remove(0, SBError.Length);
                            strdict_AdditionalInfo.Clear();
                            // ParentNode is the child's SECTION element, so this PATH is the
                            // child's source path.
                            strdict_AdditionalInfo.Add("SUBSECTION", SubSectionChildNode.ParentNode.SelectSingleNode("PATH").InnerText);
                            SBError.AppendFormat("Sub-Section: {0} Created after the move operation was stamped.", SubSectionChildNode.ParentNode.SelectSingleNode("PATH").InnerText);
                            CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SUBSECTIONCREATEDAFTERMOVEOPERATION", JobDetailsID, SBError.ToString(), null,strdict_AdditionalInfo);
                            ErrObj.AppendError("DAMENGINE_SECTION_SUBSECTIONCREATEDAFTERMOVEOPERATION", this.GetType().ToString(),"MoveSectionAlongWithSubsections", null as System.Exception, null as string);
                        }
                    }

                    SBSearchXML.Remove(0, SBSearchXML.Length);
                    // Selects the ENTITYID of each child section listed for this section under the
                    // same root. Its JOBDETAILS element, the ENTITYID's parent, also supplies the
                    // JOBDETAILSID that the child logs against.
                    SBSearchXML.AppendFormat("JOBDETAILS[ENTITYTYPENAME='SECTION' and PARENTSECTIONID={0} and ROOTSECTIONID={1}]/ENTITYID", SubSectionID, SelectedSectionID);
                    SubSectionNodes= CatalogJobDetailsXMLDoc.DocumentElement.SelectNodes(SBSearchXML.ToString());
                    foreach (XmlNode SubSectionIDNode in SubSectionNodes)
                    {
                        // The child gets the new ID as its parent and the new path as its target
                        // path, so recursion depth follows the nesting in the job details. Its
                        // result goes into the local strErrorXML rather than the shared ErrorXML;
                        // a failed child is added to this collection and the loop moves on to its
                        // siblings.
                        strErrorXML = MoveSectionAlongWithSubsections(TargetVaultNode, UniqueID.ToString(), SelectedSectionID, SBTargetSectionPath.ToString(), SectionID, SubSectionIDNode.InnerText, RelationshipTypeNodes, RecycleBinID, JobDetailsIDOfRootSection, SubSectionIDNode.ParentNode.SelectSingleNode("JOBDETAILSID").InnerText, ref JobXMLNode, ref CatalogJobDetailsXMLDoc);
                        if (!String.IsNullOrEmpty(strErrorXML))
                        {
                            ErrObj.AppendError("DAMENGINE_SECTION_SECTIONMOVEFAILED", this.GetType().ToString(), "MoveSectionAlongWithSubsections", null as System.Exception, strErrorXML);
                        }
                    }
                }
                else
                {
                    // The 'Section not found' case returns the collection right away. Both callers
                    // test this method's result with String.IsNullOrEmpty.
                    SBError.Remove(0, SBError.Length);
                    SBError.Append("Section not found.");
                    CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_SECTIONNOTFOUND", JobDetailsID, SBError.ToString(), null, null);
                    // The missing ID is recorded with placeholder text for both the name and the
                    // path.
                    CommonFunctionsObj.FormExtraInformationNode(SubSectionID, "Section not Found", "Section not Found");
                    ErrObj.AppendError("DAMENGINE_SECTION_SECTIONNOTFOUND", this.GetType().ToString(), "MoveSectionAlongWithSubsections", CommonFunctionsObj.ExtraInformationNode, null as System.Exception, null as string);
                    ErrorMessage = ErrObj.ErrorCollectionXML;
                    return ErrorMessage;
                }

			}
			catch(Exception Exp)
            {
                // Any exception, such as one from a missing node like VAULTID or ISROOTSECTION,
                // ends this level here. Assets, collections and children not yet reached are not
                // moved.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Exp.Message);
				SBError.Remove(0,SBError.Length);
				SBError.AppendFormat("Exception thrown while moving Sections. Message : {0}",Exp.Message);
				CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION",JobDetailsID,SBError.ToString(),null,strdict_AdditionalInfo,ErrorType.Others);
				ErrObj.AppendError("DAMENGINE_SHARED_EXCEPTION",this.GetType().ToString(),"MoveSectionAlongWithSubsections",Exp, null as string);
				return ErrObj.ErrorCollectionXML;
			}
            // Reached after success and after the failures that do not return early: asset move,
            // collection move, an unlisted child or a failed child. Both callers treat any
            // non-empty result as a failed move.
            return ErrObj.ErrorCollectionXML;
		}
	}
}
