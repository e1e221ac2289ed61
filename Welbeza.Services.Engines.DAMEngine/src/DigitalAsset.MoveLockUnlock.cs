/*
 * Moves digital assets between sections and sets or clears their lock flag, all by building XML
 * requests and sending them through the engine's OMI interface. Move reads every affected section
 * and asset in one hierarchical search. It then gives each asset its own operation queue: unlink
 * from the source section, link to the target, adjust section counts and roll-ups, rewrite file
 * locations when the vault changes, and add child assets through MoveChildAssets, all before one
 * Execute call. Lock and UnLock reuse one template DIGITALASSET element, rewriting its ID for each
 * asset and passing it to UpdateDigitalAsset. Failures are gathered per asset into an error
 * collection that is returned as XML, not thrown.
 */
using System ;
using System.Collections.Specialized ;
using System.Text ;
using System.Xml ;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class DigitalAsset : ALBaseEngine
	{
		//Public method to move the DigitalAssets from their source sections to the Target section
		public string Move (string TargetSectionID , string TargetSectionPath , XmlNode TargetVaultNode , XmlNodeList CatalogJobDetailNodes , ref XmlNode CopyXMLNode, ref XmlDocument CatalogJobDetailsXMLDoc)
		{
			// Every exit returns MoveErrorObj.ErrorCollectionXML, so callers read failures from
			// that XML. A failed search or relationship read returns at once, while a failure on
			// one asset is recorded and the loop goes on to the next. Each CatalogJobDetailNodes
			// entry must hold JOBDETAILSID and ENTITYID, and TargetVaultNode must hold VAULTID and
			// MOUNTPOINT.
			string Result = null ;
			string SourceVaultID = null ;
			string SectionID = null ;
			//This is to store from section markedasdeleted flag as 0
			string SourceMarkedasDeleted ="0" ;
			//This is to store digitalasset markedasdeleted flag as 0
			string IsDigitalAssetDeleted = "0";

			XmlDocument RelationshipXMLdoc = null ;
			XmlNode RelationshipTypeNode = null ;
			XmlNode RelationshipNode = null ;
			XmlNode ContainerTypeIDNode = null ;
			XmlNode ContainsTypeIDNode = null ;
			XmlNode RelationshipTypeIDNode = null ;
			XmlNode RelationshipTypeNode1 = null ;
			XmlNode TypeNode = null ;
			XmlNode ContainsNode = null ;
			XmlNode ContainerNode = null ;
			StringBuilder strBuilder_selectexpr = null;
			string strSeparator = null;
			string RetrievedXML = null;
			string RelationshipXML = null;

			XmlDocument XmlDocMove = null ;
			XmlNodeList XMLNodeListSourceSection = null ;
			XmlNodeList DigitalAssetNodeList = null ;
			string DigitalAssetID = null ;
			XmlNode AssemblyIDNode = null ;
			// Filled once per asset by UniqueID.Read and written into ASSEMBLYID, so each
			// association request sent for an asset carries its own freshly read number.
			System.UInt64 NextID = 0 ;
			string DigitalAssetName = null ;
			string SourceSectionPath = null ;
			StringBuilder StrbDescription = null ;
			ALEngineError MoveErrorObj = null;
			XmlNode SectionIDNode = null;
			XmlNode NodeMoveXML = null;
			XmlNode AssetCountNode = null;
			StringBuilder strbuilder_InputXML = null;
			// Holds the path two sections share, computed per asset; it bounds the count roll-up
			// for both the target and the source path.
			string m_CommonSectionPath = null ;
			string StrAssetCountRollUpXML = null ;
			StringBuilder StrbuilderSearchXmlinput = null ;
			bool OnMediaServer = false ;
			XmlNode OnMediaServerNode = null ;
			XmlNodeList DigitalAssetNodes = null ;
			string jobID = null;
			// Comma-joined job detail IDs that are used when an error concerns many assets at
			// once; it is rebuilt in the same-section branch and used as the fallback in the catch
			// block.
			StringBuilder strBuilder_JobDetailIDListXML = null;
			// Maps asset ID to job detail ID, so each asset found in the search results can be
			// logged against and marked Done on its own job.
			HybridDictionary hyd_assetid_jobid = null;
			string m_TargetVaultID = null;
			string m_TargetVaultMountPoint = null;

			try{
				//Creating Object for OMI
				this.OMIObj =new Welbeza.Framework.OMInterface (this.UserID , this.Language , this.TenantName) ;
				StrbDescription = new StringBuilder() ;
				//Creating Engine object for ALEngineError class
				MoveErrorObj = new ALEngineError() ;
				this.strdict_AdditionalInfo= new StringDictionary();
				strbuilder_InputXML = new StringBuilder(1000);
				StrbuilderSearchXmlinput = new StringBuilder(100);
				strBuilder_JobDetailIDListXML = new StringBuilder(50);
				hyd_assetid_jobid = new HybridDictionary (50);

				// A missing VAULTID or MOUNTPOINT throws NullReferenceException here. At that
				// point jobID and the job list are still empty, so the catch block records the
				// error in the collection but logs nothing against job details.
				m_TargetVaultID = TargetVaultNode.SelectSingleNode("VAULTID").InnerText;
				m_TargetVaultMountPoint = TargetVaultNode.SelectSingleNode("MOUNTPOINT").InnerText;
				
				OnMediaServerNode = TargetVaultNode.SelectSingleNode ("ONMEDIASERVER");
				// A missing or empty ONMEDIASERVER means false. bool.Parse accepts "true" or
				// "false" in any case, and any other text throws FormatException, which ends the
				// whole move in the catch block.
				if (OnMediaServerNode != null && !string.IsNullOrEmpty (OnMediaServerNode.InnerText))
				{
					OnMediaServer = bool.Parse (OnMediaServerNode.InnerText);
				}
				else
				{
					OnMediaServer = false ;
				}
			
				// The same loop builds two lists, one for the search filter and one for job
				// logging. For assets 11, 12 and 13 with jobs 7, 8 and 9 the filter is
				// "(11,12,13)" and the job list is "7,8,9". With no nodes the filter is "()".
				strBuilder_selectexpr = new StringBuilder();
				strBuilder_selectexpr.Append("(");
				foreach (XmlNode XMLNode_CatalogJobDetailNodes in CatalogJobDetailNodes)
				{
					jobID = XMLNode_CatalogJobDetailNodes.SelectSingleNode("JOBDETAILSID").InnerText;
					DigitalAssetID = XMLNode_CatalogJobDetailNodes.SelectSingleNode("ENTITYID").InnerText;
					// HybridDictionary.Add throws ArgumentException on a repeated key, so two job
					// details for the same ENTITYID send the call to the catch block before any
					// search runs.
					hyd_assetid_jobid.Add(DigitalAssetID , jobID);
					// On the first pass strSeparator is null and concatenates as an empty string,
					// so no leading comma appears; it becomes "," only after the first ID.
					strBuilder_JobDetailIDListXML.Append (strSeparator + jobID) ;
					strBuilder_selectexpr.AppendFormat("{0}{1}", strSeparator, DigitalAssetID);
					if (strSeparator == null)
						strSeparator = ",";
				}
				strBuilder_selectexpr.Append(")");

				// Cleared so that an exception before per-asset work begins is logged against the
				// whole job list in the catch block, not against the last job read in the loop.
				jobID = null;
				// One search returns the sections that hold the listed assets, each with its
				// SECTION_DIGITALASSET assets (ID, name, deleted flag, content revisions and
				// renditions) and its vault (ID, on-media-server flag, mount point). The same ID
				// list fills both FILTER blocks, on the section and inside the
				// SECTION_DIGITALASSET relationship.
				StrbuilderSearchXmlinput.AppendFormat("<SEARCH>\r\n" +
					"                                                    <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>\r\n" +
					"                                                    <TARGETOBJECT>SECTION</TARGETOBJECT>\r\n" +
					"                                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
					"                                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
					"                                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n" +
					"                                                    <TARGETENTITY>\r\n" +
					"                                                        <FILTERLIST>\r\n" +
					"\t\t\t                                                <FILTER>\r\n" +
					"\t\t\t\t                                                <EXPRESSION>DIGITALASSETID</EXPRESSION>\r\n" +
					"\t\t\t\t                                                <OPERATOR>IN</OPERATOR>\r\n" +
					"\t\t\t\t                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>\r\n" +
					"\t\t\t\t                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
					"                                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>\r\n" +
					"\t\t\t                                                </FILTER>\r\n" +
					"\t\t                                                </FILTERLIST>\t\t   \r\n" +
					"                                                        <RELATIONSHIP NAME='SECTION_DIGITALASSET'>\r\n" +
					"                                                            <FILTERLIST>\r\n" +
					"\t\t\t                                                    <FILTER>\r\n" +
					"\t\t\t\t                                                    <EXPRESSION>DIGITALASSETID</EXPRESSION>\r\n" +
					"\t\t\t\t                                                    <OPERATOR>IN</OPERATOR>\r\n" +
					"\t\t\t\t                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>\r\n" +
					"\t\t\t\t                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
					"\t\t\t                                                    </FILTER>\r\n" +
					"\t\t                                                    </FILTERLIST>\t\t\r\n" +
					"                                                            <SELECTLIST>\r\n" +
					"                                                                <EXPRESSION>\r\n" +
					"                                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>\r\n" +
					"                                                                    <ALIAS>DIGITALASSETID</ALIAS>\r\n" +
					"                                                                </EXPRESSION>\r\n" +
					"                                                                <EXPRESSION>\r\n" +
					"                                                                    <FIELDNAME>NAME</FIELDNAME>\r\n" +
					"                                                                    <ALIAS>NAME</ALIAS>\r\n" +
					"                                                                </EXPRESSION>\r\n" +
					"                                                                <EXPRESSION>\r\n" +
					"                                                                    <FIELDNAME>MARKEDASDELETED</FIELDNAME>\r\n" +
					"                                                                    <ALIAS>MARKEDASDELETED</ALIAS>\r\n" +
					"                                                                </EXPRESSION>\r\n" +
					"                                                            </SELECTLIST>\r\n" +
					"                                                            <RELATIONSHIP NAME='DIGITALASSET_CONTENTREVISION'>\r\n" +
					"                                                                <SELECTLIST>\r\n" +
					"                                                                    <EXPRESSION>\r\n" +
					"                                                                        <FIELDNAME>CONTENTREVISIONID</FIELDNAME>\r\n" +
					"                                                                        <ALIAS>CONTENTREVISIONID</ALIAS>\r\n" +
					"                                                                    </EXPRESSION>\r\n" +
					"                                                                </SELECTLIST>\r\n" +
					"                                                                <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>\r\n" +
					"                                                                    <SELECTLIST>\r\n" +
					"                                                                        <EXPRESSION>\r\n" +
					"                                                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>\r\n" +
					"                                                                            <ALIAS>ASSETRENDITIONID</ALIAS>\r\n" +
					"                                                                        </EXPRESSION>\r\n" +
					"                                                                        <EXPRESSION>\r\n" +
					"                                                                            <FIELDNAME FileRequired='NO'>ACTUALFILE</FIELDNAME>\r\n" +
					"                                                                            <ALIAS>ACTUALFILE</ALIAS>\r\n" +
					"                                                                        </EXPRESSION>\r\n" +
					"                                                                    </SELECTLIST>\r\n" +
					"                                                                </RELATIONSHIP>\r\n" +
					"                                                            </RELATIONSHIP>\r\n" +
					"                                                        </RELATIONSHIP>\r\n" +
					"                                                        <RELATIONSHIP NAME='SECTION_VAULT'>\r\n" +
					"                                                            <SELECTLIST>\r\n" +
					"                                                                <EXPRESSION>\r\n" +
					"                                                                    <FIELDNAME>VAULTID</FIELDNAME>\r\n" +
					"                                                                    <ALIAS>VAULTID</ALIAS>\r\n" +
					"                                                                </EXPRESSION>\r\n" +
					"                                                                <EXPRESSION>\r\n" +
					"                                                                    <FIELDNAME>ONMEDIASERVER</FIELDNAME>\r\n" +
					"                                                                    <ALIAS>ONMEDIASERVER</ALIAS>\r\n" +
					"                                                                </EXPRESSION>\r\n" +
					"                                                                <EXPRESSION>\r\n" +
					"                                                                    <FIELDNAME>MOUNTPOINT</FIELDNAME>\r\n" +
					"                                                                    <ALIAS>MOUNTPOINT</ALIAS>\r\n" +
					"                                                                </EXPRESSION>\r\n" +
					"                                                            </SELECTLIST>\r\n" +
					"                                                        </RELATIONSHIP>       \r\n" +
					"                                                    </TARGETENTITY>\r\n" +
					"                                                </SEARCH>" , this.TenantName , this.Language , this.UserID.ToString() , this.SessionID.ToString() , strBuilder_selectexpr.ToString()) ;
				
				RetrievedXML = null;
				// A non-null return means the search failed; on success RetrievedXML holds a
				// SECTIONCOLLECTION document, which is parsed further down.
				ErrorXML = OMIObj.GetHierarchialData (StrbuilderSearchXmlinput.ToString() , ref RetrievedXML);

				if (ErrorXML != null)
				{
					StrbDescription.Remove (0 , StrbDescription.Length);
					StrbDescription.Append ("Failed to retrieve the DigitalAsset(s).") ;
					// The failure is logged against every job at once through the comma-joined
					// list, because no asset was read yet.
					CommonFunctionsObj.LogErrorForJobDetails ("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED", strBuilder_JobDetailIDListXML.ToString() , StrbDescription.ToString() , ErrorXML , null , Welbeza.ErrorType.KnownError) ;  //Logging the JobResult & Error details
					MoveErrorObj.AppendError ("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED" , this.GetType().ToString() , "Move" , (Exception) null , ErrorXML) ;
					Result = MoveErrorObj.ErrorCollectionXML ;
					return Result ;
				}

				//Retrieve Section to Digital Asset relationship 
				ErrorXML = CommonFunctionsObj.getRelationshipByName("SECTION_DIGITALASSET" , out RelationshipXML);

				// Only a successful read builds the association template. If no RELATIONSHIPTYPE
				// element is found, RelationshipNode, AssemblyIDNode and ContainsNode stay null,
				// and the per-asset steps that use them throw into the catch block.
				if(ErrorXML == null)
				{
					// The ASSEMBLY element built here is never attached to RelationshipXMLdoc; it
					// works as a reusable template whose OuterXml is serialized once per asset
					// after CONTAINSID and ASSEMBLYID are filled.
					RelationshipXMLdoc = new XmlDocument();
					RelationshipXMLdoc.LoadXml (RelationshipXML);

					RelationshipTypeNode = RelationshipXMLdoc.SelectSingleNode("RELATIONSHIPTYPE");

					if(RelationshipTypeNode != null)
					{
						RelationshipNode = RelationshipXMLdoc.CreateElement ("ASSEMBLY");
						AssemblyIDNode = RelationshipXMLdoc.CreateElement("ASSEMBLYID");
						RelationshipNode.AppendChild(AssemblyIDNode);

						ContainerTypeIDNode = RelationshipXMLdoc.CreateElement("CONTAINERTYPEID");
						// The container, contains and relationship type IDs are copied from the
						// SECTION_DIGITALASSET definition, so the new link has the same type as
						// the link being removed.
						ContainerTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
						RelationshipNode.AppendChild(ContainerTypeIDNode);

						ContainsTypeIDNode = RelationshipXMLdoc.CreateElement("CONTAINSTYPEID");
						ContainsTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
						RelationshipNode.AppendChild(ContainsTypeIDNode);

						RelationshipTypeIDNode = RelationshipXMLdoc.CreateElement("RELATIONSHIPTYPEID");
						RelationshipTypeIDNode.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
						RelationshipNode.AppendChild(RelationshipTypeIDNode);

						RelationshipTypeNode1 = RelationshipXMLdoc.CreateElement("RELATIONSHIPTYPE");
						RelationshipTypeNode1.InnerText = RelationshipTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
						RelationshipNode.AppendChild(RelationshipTypeNode1);

						TypeNode = RelationshipXMLdoc.CreateElement("TYPE");
						TypeNode.InnerText = "ENTITY";
						RelationshipNode.AppendChild(TypeNode);

						// Left empty here and set to each asset's ID just before the template is
						// serialized.
						ContainsNode = RelationshipXMLdoc.CreateElement ("CONTAINSID");
						RelationshipNode.AppendChild(ContainsNode);

						// Fixed to the target section for the whole call, since every asset is
						// linked under that section.
						ContainerNode = RelationshipXMLdoc.CreateElement("CONTAINERID") ;
						ContainerNode.InnerText = TargetSectionID;
						RelationshipNode.AppendChild(ContainerNode);
					}
				}
				else
				{
					// Without the relationship definition no asset can be relinked, so the call
					// returns before any section is processed and logs against all jobs.
					StrbDescription.Remove (0 , StrbDescription.Length);
					StrbDescription.Append ("Failed to retrieve Associated Facet Type Hierarchy.") ;
					CommonFunctionsObj.LogErrorForJobDetails ("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", strBuilder_JobDetailIDListXML.ToString() ,  StrbDescription.ToString() , ErrorXML , null , Welbeza.ErrorType.KnownError) ;  //Logging the JobResult & Error details
					MoveErrorObj.AppendError ("DAMENGINE_SHARED_RELATIONSHIPREADFAILED" , this.GetType().ToString() , "Move" , (Exception) null , ErrorXML) ;
					Result = MoveErrorObj.ErrorCollectionXML ;
					return Result ;
				}


				// Created before LoadXml so the SECTION update element can be owned by this
				// document. That element is never appended to the tree, so LoadXml does not
				// discard it.
				XmlDocMove =  new XmlDocument();

				//Section node used to update the asset count of the sections
				NodeMoveXML = XmlDocMove.CreateElement("SECTION");
				((XmlElement) NodeMoveXML).SetAttribute("MODIFIED", "TRUE");
				// One SECTIONID and ASSETCOUNTINSECTION pair is reused for both count updates. The
				// values are rewritten and OuterXml is taken as a string each time, so an earlier
				// operation keeps its own copy.
				SectionIDNode = XmlDocMove.CreateElement("SECTIONID");			
				AssetCountNode = XmlDocMove.CreateElement("ASSETCOUNTINSECTION");			
			
				NodeMoveXML.AppendChild(SectionIDNode);
				NodeMoveXML.AppendChild(AssetCountNode);

				//Load the RetrieveXML into an XmlDocument
				XmlDocMove.LoadXml(RetrievedXML);

				//Retreive all the Sections from the XML
				XMLNodeListSourceSection = XmlDocMove.SelectNodes("SECTIONCOLLECTION/SECTION");

				// Sections are processed in the order the search returns them, and assets inside
				// each section in document order.
				foreach(XmlNode XMLNode_SourceSection in XMLNodeListSourceSection)//Iterate each source section
				{
					// SourceSectionPath holds the section PATH and is used as a path in
					// messages and roll-up input. SectionID holds the real ID for the relationship
					// and count updates.
					SourceVaultID = XMLNode_SourceSection.SelectSingleNode ("SECTION_VAULT/VAULT/VAULTID").InnerText ;
					SectionID = XMLNode_SourceSection.SelectSingleNode("SECTIONID").InnerText ;
					SourceSectionPath = XMLNode_SourceSection.SelectSingleNode("PATH").InnerText ;
					SourceMarkedasDeleted = XMLNode_SourceSection.SelectSingleNode("MARKEDASDELETED").InnerText ;
					DigitalAssetNodeList = XMLNode_SourceSection.SelectNodes ("SECTION_DIGITALASSET/descendant::DIGITALASSET");
					// IDs are compared as strings. When an asset already sits in the target
					// section, nothing is queued for any asset in that section: each one gets an
					// error entry, and one job detail log covers all of them.
					if(SectionID == TargetSectionID)  // If Source and Target Sections are same, Send an error.
					{
						// The job list is rebuilt from only this section's assets, so the log
						// below and any later exception fallback cover these jobs and no longer
						// the full input list.
						strBuilder_JobDetailIDListXML.Remove(0 , strBuilder_JobDetailIDListXML.Length);
						strSeparator = null;
						foreach(XmlNode DigitalAssetNodesForError in DigitalAssetNodeList)
						{
							DigitalAssetID = DigitalAssetNodesForError.SelectSingleNode("DIGITALASSETID").InnerText ;
							strBuilder_JobDetailIDListXML.Append(strSeparator + (string)hyd_assetid_jobid[DigitalAssetID]);
							if (strSeparator == null)
								strSeparator = ",";

							StrbDescription.Remove(0 , StrbDescription.Length);
							StrbDescription.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}. Source and Target sections are same." , SourceSectionPath , TargetSectionPath , DigitalAssetNodesForError.SelectSingleNode("NAME").InnerText);

							CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNodesForError.SelectSingleNode ("DIGITALASSETID").InnerText , DigitalAssetNodesForError.SelectSingleNode("NAME").InnerText ,StrbDescription.ToString());
							strdict_AdditionalInfo.Clear();
							strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SourceSectionPath);
							strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
							strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetNodesForError.SelectSingleNode("NAME").InnerText);
							// One error entry is appended per asset, so a section with three
							// assets adds three SOURCEANDTARGETSECTIONCANNOTBESAME entries but
							// writes only one job detail log.
							MoveErrorObj.AppendError("DAMENGINE_DIGITALASSET_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME", this.GetType().ToString(), "Move", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (Exception) null, (string) null);
						}
						StrbDescription.Remove(0 , StrbDescription.Length);
						StrbDescription.AppendFormat("Source Section: {0} Target Section: {1}. Source and Target sections are same." , SourceSectionPath , TargetSectionPath);
						CommonFunctionsObj.LogErrorForJobDetails ("DAMENGINE_DIGITALASSET_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME", strBuilder_JobDetailIDListXML.ToString() , StrbDescription.ToString() , null , null , Welbeza.ErrorType.KnownError);
					}
					else // Iterate each digitalasset under the source section
					{
						// A new queue is built for each asset, so each asset's operations go out
						// in a single Execute call and one failed asset does not stop the next.
						foreach(XmlNode XMLNode_SourceDigitalAsset in DigitalAssetNodeList)
						{
							DigitalAssetID = XMLNode_SourceDigitalAsset.SelectSingleNode ("DIGITALASSETID").InnerText ;
							// The lookup is by the asset ID from the search result, which ties the
							// result back to the job detail that asked for it.
							jobID = (string)hyd_assetid_jobid[DigitalAssetID];
							DigitalAssetName = XMLNode_SourceDigitalAsset.SelectSingleNode("NAME").InnerText;
							IsDigitalAssetDeleted = XMLNode_SourceDigitalAsset.SelectSingleNode("MARKEDASDELETED").InnerText ;
							// Fills the template's CONTAINSID with the asset being relinked before
							// RelationshipNode.OuterXml is taken.
							ContainsNode.InnerText = DigitalAssetID ;
							
							//Remove existing AssetHierarchy linkage
							QMQueueObj = new OperationQueue(true);
							// The unlink comes first in the queue, from SectionID (the real source
							// section), and the ASSOCIATEINSTANCE to the target follows it.
							OperObj = new Operation ("RELATION" , "REMOVEASSOCIATIONS");
							OperObj.AddParameter("CONTAINERID" , SectionID) ;
							OperObj.AddParameter("CONTAINSID" , DigitalAssetID);
							OperObj.AddParameter("RELATIONSHIPNAME" , "SECTION_DIGITALASSET");
							QMQueueObj.AddOperation(OperObj);

							// A new ASSEMBLYID for each asset; without it every association in the
							// call would reuse the previous asset's ID.
							UniqueID.Read(ref NextID);
							AssemblyIDNode.InnerText = NextID.ToString();
							OperObj = new Operation("RELATION" , "ASSOCIATEINSTANCE") ;
							OperObj.AddParameter("INPUTXML" , RelationshipNode.OuterXml) ;
							QMQueueObj.AddOperation(OperObj) ;

							// Counts change only when neither the source section nor the asset is
							// marked deleted. A deleted asset is still relinked and still has its
							// files moved, but leaves both section counts as they are.
							if(SourceMarkedasDeleted == "0" && IsDigitalAssetDeleted == "0")
							{
								//Increment target section asset count and decrement source section asset count by 1
								SectionIDNode.InnerText = TargetSectionID;					
								// The count is sent as an expression that refers to the column,
								// not as a computed number. For example, a target at 4 and a
								// source at 9 end at 5 and 8.
								AssetCountNode.InnerText = "ASSETCOUNTINSECTION+1"	;					
								OperObj = new Operation("ENTITY" , "UPDATE") ;
								OperObj.AddParameter("INPUTXML" , NodeMoveXML.OuterXml) ;
								QMQueueObj.AddOperation(OperObj) ;

								// The same nodes now point at the source section. The target's
								// OuterXml was already captured at 332, so this rewrite does not
								// alter that queued operation.
								SectionIDNode.InnerText = SectionID;					
								AssetCountNode.InnerText = "ASSETCOUNTINSECTION-1"	;					
								OperObj = new Operation("ENTITY" , "UPDATE") ;
								OperObj.AddParameter("INPUTXML" , NodeMoveXML.OuterXml) ;
								QMQueueObj.AddOperation(OperObj) ;
							}

							// Computed for every asset, but used only by the roll-up block below;
							// TrimAndReplaceSpecialChars is applied only when the common path is
							// not empty.
							m_CommonSectionPath = SectionObj.GetCommonPathBetweenSections(TargetSectionPath, SourceSectionPath);
							if (!string.IsNullOrEmpty(m_CommonSectionPath))
							{
								m_CommonSectionPath = Welbeza.ALCommon.TrimAndReplaceSpecialChars(m_CommonSectionPath);
							}

							// Builds a two-entry SECTIONCOLLECTION, INCREMENT 1 on the target path
							// and DECREMENT 1 on the source path, each carrying the common path as
							// EXCLUDETILLPATH. A shared ancestor would otherwise get +1 and -1, a
							// net change of zero.
							if(SourceMarkedasDeleted == "0" && IsDigitalAssetDeleted == "0")
							{
								strbuilder_InputXML.Remove(0, strbuilder_InputXML.Length);
								strbuilder_InputXML.Append("<SECTIONCOLLECTION>"); 
								strbuilder_InputXML.AppendFormat("<SECTION>                                                                             \r\n" +
									"                                                                     <PATH>{0}</PATH>\r\n" +
									"                                                                     <VALUE>1</VALUE>\r\n" +
									"                                                                     <OPERATIONTYPE>INCREMENT</OPERATIONTYPE>\r\n" +
									"                                                                     <EXCLUDETILLPATH>{1}</EXCLUDETILLPATH>\r\n" +
									"                                                                 </SECTION>", 
									Welbeza.ALCommon.TrimAndReplaceSpecialChars(TargetSectionPath), m_CommonSectionPath);
								strbuilder_InputXML.AppendFormat("<SECTION>                                                                             \r\n" +
									"                                                                     <PATH>{0}</PATH>\r\n" +
									"                                                                     <VALUE>1</VALUE>\r\n" +
									"                                                                     <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>\r\n" +
									"                                                                     <EXCLUDETILLPATH>{1}</EXCLUDETILLPATH>\r\n" +
									"                                                                 </SECTION>",
									Welbeza.ALCommon.TrimAndReplaceSpecialChars(SourceSectionPath), m_CommonSectionPath);
								strbuilder_InputXML.Append("</SECTIONCOLLECTION>");

								// A non-empty Result means the roll-up XML could not be built; on
								// success StrAssetCountRollUpXML holds the BATCHUPDATE input.
								Result = SectionObj.PrepareXmlForAssetCountRollUp(strbuilder_InputXML.ToString(), ref StrAssetCountRollUpXML);

								//If the XML generation for the rollup count fails, log the error and skip the DigitalAsset
								if(!(string.IsNullOrEmpty(Result)))
								{
									StrbDescription.Remove(0, StrbDescription.Length);
									StrbDescription.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}", SourceSectionPath , TargetSectionPath, DigitalAssetName);
									CommonFunctionsObj.FormExtraInformationNode(DigitalAssetID, DigitalAssetName, StrbDescription.ToString());
									strdict_AdditionalInfo.Clear();
									strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SourceSectionPath);
									strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
									strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetName);
									StrbDescription.Remove(0 , StrbDescription.Length);
									StrbDescription.AppendFormat("Source Section: {0} Target Section: {1}. XML generation for updating DigitalAsset rollup count for Section failed.", SourceSectionPath , TargetSectionPath);
									CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_XML_GENERATION_FOR_ROLLUPCOUNT_FAILED", jobID, StrbDescription.ToString(), Result, strdict_AdditionalInfo, Welbeza.ErrorType.KnownError);
									MoveErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "Move", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (Exception) null, Result);
									// Skips to the next asset before Execute, so none of this
									// asset's queued unlink, link or count operations run and its
									// job is not marked Done.
									continue;
								}

								OperObj = new Operation("ENTITY" , "BATCHUPDATE") ;
								OperObj.AddParameter("INPUTXML" , StrAssetCountRollUpXML) ;
								QMQueueObj.AddOperation(OperObj) ;
							}

							//Update the vault info in DigitalAsset if target vault is different than source vault
							if(SourceVaultID != m_TargetVaultID)
							{
								// Every FILE under the asset's FILESYSTEM nodes is rewritten in
								// place in the search result, to the target mount point and the
								// target's on-media-server flag. The whole asset node is then sent
								// as the update input.
								DigitalAssetNodes = XMLNode_SourceDigitalAsset.SelectNodes ("descendant::FILESYSTEM/FILE");
								foreach(XmlNode FileNode in DigitalAssetNodes)
								{
									((XmlElement) FileNode).SetAttribute ("MountPoint" , m_TargetVaultMountPoint);
									if (OnMediaServer)
									{
										((XmlElement) FileNode).SetAttribute ("OnMediaServer" , "TRUE");
									}
									else
									{
										((XmlElement) FileNode).SetAttribute ("OnMediaServer" , "FALSE");
									}
								}

								// The UPDATEDATA with MOVEFILES is queued only when the asset has
								// file nodes; an asset without files only gets its relationship
								// and count changes.
								if(DigitalAssetNodes.Count > 0)
								{
									OperObj = new Operation("ENTITY" , "UPDATEDATA") ;
									OperObj.AddAttribute ("MOVEFILES" , "TRUE") ;
									OperObj.AddParameter("INPUTXML" , XMLNode_SourceDigitalAsset.OuterXml) ;
									QMQueueObj.AddOperation(OperObj) ;
								}
							}
							
							//Move Children Assets with the digitalasset if present
							Result = MoveChildAssets(DigitalAssetID , SectionID , TargetSectionID , TargetSectionPath, RelationshipNode , QMQueueObj);
							// A failure to move the child assets is logged and returned as a failed queue run is.
							ErrorXML = Result;
							// A non-null result from MoveChildAssets means the queue is never
							// executed and that result is logged as the move failure, the same way
							// an Execute error is.
							if(Result == null)
							{
								// QMQueueObj.Xml serializes every operation queued for this asset,
								// including any added by MoveChildAssets, into one request.
								OperationXML = QMQueueObj.Xml ;
								ErrorXML = OMIObj.Execute (ref OperationXML) ;
							}
							// Both a child-asset failure and an Execute failure reach this block,
							// log against this asset's own job and append one
							// DIGITALASSETMOVEFAILED entry; the loop then continues with the next
							// asset.
							if(ErrorXML != null)//If Fails
							{
								StrbDescription.Remove(0 , StrbDescription.Length);
								StrbDescription.AppendFormat("Source Section: {0} Target Section: {1} DigitalAsset: {2}", SourceSectionPath , TargetSectionPath, DigitalAssetName);
								CommonFunctionsObj.FormExtraInformationNode(DigitalAssetID , DigitalAssetName ,StrbDescription.ToString());
								strdict_AdditionalInfo.Clear();
								strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SourceSectionPath);
								strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
								strdict_AdditionalInfo.Add("DIGITALASSETNAME", XMLNode_SourceDigitalAsset.SelectSingleNode("NAME").InnerText);
								StrbDescription.Remove(0 , StrbDescription.Length);
								StrbDescription.AppendFormat("Source Section: {0} Target Section: {1}.",SourceSectionPath , TargetSectionPath);
								CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED" , jobID , StrbDescription.ToString() , ErrorXML ,strdict_AdditionalInfo, Welbeza.ErrorType.KnownError);
								MoveErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED", this.GetType().ToString(), "Move", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, (Exception) null, ErrorXML);
							}
							else
							{
								// Only an asset whose full queue ran without error is marked Done;
								// failed or skipped assets keep their earlier status.
								CommonFunctionsObj.UpdateJobDetailsStatus(jobID , "Done");	// Update the Job Details record				
							}
						}
					}
				}
			}
			catch(Exception ExceptionObj) 
			{
				// Any exception ends the whole move, including assets not yet processed, and the
				// error collection gathered so far is returned with the exception entry added.
				strdict_AdditionalInfo.Clear();
				strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ExceptionObj.Message);
				StrbDescription.Remove(0 , StrbDescription.Length);
				StrbDescription.AppendFormat("Exception thrown while moving DigitalAsset(s). Message : {0}", ExceptionObj.Message);
				// The exception is logged against the current asset's job when one was being
				// processed; otherwise it goes against the job list, and against nothing when that
				// list is empty.
				if(!string.IsNullOrEmpty(jobID))
					CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION" , jobID , StrbDescription.ToString() , null , strdict_AdditionalInfo , Welbeza.ErrorType.Exception) ;  //Logging the JobResult & Error details
				else if(!string.IsNullOrEmpty(strBuilder_JobDetailIDListXML.ToString()))
						CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION" , strBuilder_JobDetailIDListXML.ToString() , StrbDescription.ToString() , null , strdict_AdditionalInfo , Welbeza.ErrorType.Exception) ;  //Logging the JobResult & Error details

				// The exception is recorded twice, once in the returned collection and once in the
				// tenant's exception trace log; Result is then replaced by the collection XML.
				MoveErrorObj.AppendError ("DAMENGINE_DIGITALASSET_DIGITALASSETMOVEFAILED" , this.GetType().ToString() , "Move" , ExceptionObj  , (string) null) ;
				Result = ALEngineError.PrepareExceptionXML (ExceptionObj) ;
				Welbeza.Diagnostic.ExceptionTracing.LogError (this.TenantName, Result) ;
				Result =  MoveErrorObj.ErrorCollectionXML ;
				return Result ;
			}

			// Reached after all sections have run; it holds every per-asset error entry, or an
			// empty collection when none were appended.
			return MoveErrorObj.ErrorCollectionXML ;
		}

		//Lock the DAM using Id's Provided in the input
		public string Lock(string DigitalAssetIDListXML)
		{
			//Declarations
			string Result = null ;
			// Lock expects DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID input and returns
			// ALEngineErrorObj.ErrorCollectionXML. Each asset is updated on its own, so one
			// failure does not stop the rest, while malformed input XML throws XmlException into
			// the catch block.
			XmlDocument XMLdoc = null ;
			XmlNodeList DigitalAssetNodes = null ;

			string DigitalAssetXML = null  ;
			
			XmlDocument DAMXMLDoc = null ;
			XmlNode RootNode = null ;
			XmlNode DigitalAssetIDNode = null ;
			XmlNode IsLockedNode = null ;
			XmlNode LockedByNode = null ;
			XmlNode LockedOnNode = null ;

			try
			{
				// One template document is built for the call; only the DIGITALASSETID text
				// changes between assets, so every asset in the call gets the same user, date and
				// flag.
				DAMXMLDoc = new XmlDocument();
			
				RootNode = DAMXMLDoc.CreateElement("DIGITALASSET");
				((XmlElement) RootNode).SetAttribute("MODIFY", "TRUE") ;
				DAMXMLDoc.AppendChild(RootNode);

				DigitalAssetIDNode = DAMXMLDoc.CreateElement("DIGITALASSETID");
				
				//set digitalasset_lockedby
				LockedByNode = DAMXMLDoc.CreateElement ("DIGITALASSET_LOCKEDBY");
				((XmlElement) LockedByNode).SetAttribute ("TYPE" , "RELATION") ;
				// The lock owner is the calling user's ID, sent as a RELATION-typed child, so the
				// update links the asset to that user as well as setting fields.
				LockedByNode.InnerText = this.UserID.ToString() ;
				RootNode.AppendChild(LockedByNode);

				//set lockedon
				LockedOnNode = DAMXMLDoc.CreateElement ("LOCKEDON");
				// The date is read once before the loop, so every asset locked in one call shares
				// the same LOCKEDON value.
				LockedOnNode.InnerXml = CommonFunctions.GetCurrentDateNode ();
				RootNode.AppendChild(LockedOnNode);
		
				IsLockedNode = DAMXMLDoc.CreateElement ("ISLOCKED");
				
				IsLockedNode.InnerText = "1";

				// Children appear in the order LOCKEDBY, LOCKEDON, DIGITALASSETID, ISLOCKED,
				// because the ID and flag are appended after the two nodes added above.
				RootNode.AppendChild(DigitalAssetIDNode);
				RootNode.AppendChild(IsLockedNode);
			
				XMLdoc = new XmlDocument();
				XMLdoc.LoadXml(DigitalAssetIDListXML);		

				// Only DIGITALASSETID elements on this exact path are read; an ID placed anywhere
				// else is ignored, and an empty match locks nothing and returns the collection
				// untouched.
				DigitalAssetNodes = XMLdoc.SelectNodes ("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");	

				foreach(XmlNode DigitalAssetNode in DigitalAssetNodes)
				{
					DigitalAssetIDNode.InnerText = DigitalAssetNode.InnerText;
					// The template is serialized after each ID change, so each UpdateDigitalAsset
					// call gets a string holding only the current asset.
					DigitalAssetXML = DAMXMLDoc.InnerXml;

					// The update runs under DW_MODIFY_PERMISSION, so lock and unlock both need
					// modify rights on each asset.
					ErrorXML = UpdateDigitalAsset(DigitalAssetXML , "DW_MODIFY_PERMISSION" )  ;

					// A failed asset adds one UPDATEDIGITALASSETFAILED entry holding its ID, and
					// the loop moves on.
					if(ErrorXML != null)
					{
						CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNode.InnerText , null , null);
						ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UPDATEDIGITALASSETFAILED" , this.GetType().ToString() , "Lock", CommonFunctionsObj.ExtraInformationNode, (Exception) null ,  ErrorXML) ;	
					}//End IF
				}//End ForEach
			}//End Try
			catch(Exception ExceptionObj) 
			{
				// An exception stops the remaining assets; assets already updated stay locked, and
				// the collection returned holds their earlier errors plus this exception.
				Result = ALEngineError.PrepareExceptionXML(ExceptionObj) ;
				Welbeza.Diagnostic.ExceptionTracing.LogError (TenantName, Result) ;
				ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_LOCKDIGITALASSETSFAILED" , this.GetType().ToString() , "Lock" , ExceptionObj , (string) null) ;
				Result = ALEngineErrorObj.ErrorCollectionXML ;
				return Result ;
			}

			return ALEngineErrorObj.ErrorCollectionXML ;
		}
				
		//Unlock the DAM using Id's Provided in the input
		public string UnLock(string DigitalAssetIDListXML)
		{
			//Declarations
			string Result = null ;
			// UnLock takes the same DIGITALASSETCOLLECTION input as Lock and undoes it in two
			// steps per asset: first ISLOCKED goes to 0, then the DIGITALASSET_LOCKEDBY relation
			// is removed.
			XmlDocument XMLdoc = null ;
			XmlNodeList DigitalAssetNodes = null ;

			string DigitalAssetXML = null  ;
			
			XmlDocument DAMXMLDoc = null ;
			XmlNode RootNode = null ;
			XmlNode DigitalAssetIDNode = null ;
			XmlNode IsLockedNode = null ;
	
			try
			{
				DAMXMLDoc = new XmlDocument();
				// A new OMI interface is created here because the relation removal below sends its
				// queue through OMIObj directly, not through UpdateDigitalAsset.
				OMIObj =new Welbeza.Framework.OMInterface (this.UserID , this.Language , this.TenantName) ;

				RootNode = DAMXMLDoc.CreateElement("DIGITALASSET");
				((XmlElement) RootNode).SetAttribute("MODIFY", "TRUE") ;
				DAMXMLDoc.AppendChild(RootNode);

				DigitalAssetIDNode = DAMXMLDoc.CreateElement("DIGITALASSETID");
				
				IsLockedNode = DAMXMLDoc.CreateElement ("ISLOCKED");
				// Only the flag is sent; no LOCKEDBY or LOCKEDON node is added, so the update
				// writes ISLOCKED alone.
				IsLockedNode.InnerText = "0";

				RootNode.AppendChild(DigitalAssetIDNode);
				RootNode.AppendChild(IsLockedNode);
			
				XMLdoc = new XmlDocument();
				XMLdoc.LoadXml(DigitalAssetIDListXML);		

				DigitalAssetNodes = XMLdoc.SelectNodes ("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");	

				foreach(XmlNode DigitalAssetNode in DigitalAssetNodes)
				{
					// As in Lock, the single template is rewritten with each asset's ID and
					// serialized again before the update.
					DigitalAssetIDNode.InnerText = DigitalAssetNode.InnerText;
					DigitalAssetXML = DAMXMLDoc.InnerXml;

					ErrorXML = UpdateDigitalAsset(DigitalAssetXML , "DW_MODIFY_PERMISSION" )  ;

					if(ErrorXML != null)
					{
						CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNode.InnerText , null , null);
						ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UPDATEDIGITALASSETFAILED" , this.GetType().ToString() , "UnLock", CommonFunctionsObj.ExtraInformationNode, (Exception) null ,  ErrorXML) ;
					}
					else
					{
						// The lock owner link is removed only after the flag update succeeds; when
						// the update fails, the asset keeps both its flag and its LOCKEDBY
						// relation.
						QMQueueObj = new OperationQueue(true);

						//disassociate digitalasset_lockedby
						OperObj = new Operation("RELATION" , "DISASSOCIATEALLINSTANCESEX") ;
						// All DIGITALASSET_LOCKEDBY instances where this asset is the container
						// are removed, whichever user they point to.
						OperObj.AddParameter ("OBJECTID" , DigitalAssetNode.InnerText) ;
						OperObj.AddParameter ("OBJECTTYPE" , "ENTITY") ;
						OperObj.AddParameter ("RELATIONSHIPNAME" , "DIGITALASSET_LOCKEDBY") ;
						OperObj.AddParameter ("ISCONTAINER" , "TRUE") ;
						OperObj.AddParameter ("ISCONTAINS" , "FALSE") ;
						QMQueueObj.AddOperation (OperObj) ;

						OperationXML = QMQueueObj.Xml;
						ErrorXML = OMIObj.Execute (ref OperationXML) ;

						// The flag is already 0 at this point, so a failure here leaves an
						// unlocked asset that still has a LOCKEDBY link, reported under its own
						// error code.
						if(ErrorXML != null)
						{
							CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNode.InnerText  , null , null);
							ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DISASSOCIATINGDIGITALASSETANDLOCKEDBYUSERFAILED" , this.GetType().ToString() , "UnLock", CommonFunctionsObj.ExtraInformationNode, (Exception) null ,  ErrorXML) ;
						}
					}//End IF
				}//End ForEach
			}//End Try
			catch(Exception ExceptionObj) 
			{
				// As in Lock, assets unlocked before the exception stay unlocked and the rest are
				// left as they were.
				Result = ALEngineError.PrepareExceptionXML(ExceptionObj) ;
				Welbeza.Diagnostic.ExceptionTracing.LogError (TenantName, Result) ;
				ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_UNLOCKDIGITALASSETSFAILED" , this.GetType().ToString() , "UnLock" , ExceptionObj , (string) null) ;
				Result = ALEngineErrorObj.ErrorCollectionXML ;
				return Result ;
			}

			return ALEngineErrorObj.ErrorCollectionXML ;
		}
	}
}
