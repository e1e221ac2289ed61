/*
 * Copies the collections and digital assets named in catalog job detail nodes into a target
 * section, and records a job status or logged error for each item. CopyCollections gathers every
 * collection ID into one IN filter and runs a single search. It then rewrites each returned
 * COLLECTION element so it points at the target section and holds its asset links as relation
 * elements, and passes the element to CreateCollection. CopyDigitalAssets reads the tenant's
 * versioning flag and the related facet types once, then hands each asset to
 * CopyDigitalAssetAlongWithChildAsset. Both methods keep going after a per-item failure and gather
 * errors in an ALEngineError whose error collection XML they return. They also overwrite the
 * shared strdict_AdditionalInfo and ErrorXML fields.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Specialized;
using System.Text;


using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
using Welbeza.Services.Engines.MessageBoardEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.AuditsEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
public partial class Section : ALBaseEngine
{


/// <summary>
/// Each job detail node must carry JOBDETAILSID and ENTITYID children, with ENTITYID holding a
/// collection ID. TargetSectionPath and SectionPath are used only in error details, and SectionPath
/// can be replaced by the source path found in the search result.
/// </summary>
private string CopyCollections(string TargetSectionID, string TargetSectionPath,  XmlNodeList CatalogJobDetailNodes, bool FromCopySection,
									string SectionPath, ref XmlDocument CatalogJobDetailsXMLDoc)
	{
		string RetXML;
		string ret=null;
		 Cataloger CatalogObj;
		XmlDocument RelationshipsXMLDoc;
		 Collection CollectionObj;
		 string CollectionXML;
		 XmlElement ReElem;
		 string RelationshipOutXml = null;
		 StringBuilder ColsCond;
         String ListSeparator;
		 XmlDocument CollXMLDoc;
		 XmlNodeList CollNodes;
		 XmlNode CollNode;
		 XmlNode CollectionIDXmlNode;
		 string CollectionIDStr;
		 XmlNode ParentNode;

		ALEngineError oEngineError = null;
		XmlNodeList oRelatedFacetNamesNodeList;
		XmlNode objTmpNode;
		XmlNodeList DigitalAssetNodeList;

        string CatalogJobDetailsID = null;

		XmlNodeList BindPageFileNodes;
		XmlNodeList InnerFileNodes;

		StringBuilder sbErrMsg = null;

		string SectionPathTemp;
		XmlNode XmlNode_CollectionSection;
		XmlNode XmlNode_CollectionDigitalAsset;
		XmlNode ThumbnailNode;
		StringBuilder sbJobID = null;
		HybridDictionary hsCollectionJobIDRelation;

		try
		{
			CatalogObj = new Cataloger(UserID, Language, TenantName);
			CollectionObj = new Collection(UserID, Language, TenantName);
			RelationshipsXMLDoc = new XmlDocument();
			ReElem = null;
            ColsCond = new StringBuilder();
            ListSeparator = null;
			CollXMLDoc = new XmlDocument();
			objTmpNode = null;

			sbErrMsg = new StringBuilder();
			XmlNode_CollectionSection = null;
			XmlNode_CollectionDigitalAsset = null;
			ThumbnailNode = null;
			oRelatedFacetNamesNodeList = null;


			//11-11-14 to get Additional information
			strdict_AdditionalInfo = new StringDictionary();
			oEngineError = new ALEngineError();

			//MovedToNew Field to support Long values
			sbJobID = new StringBuilder(50);
			
			// Maps each collection ID to its job details ID so a search result can be matched back
			// to its job. A repeated collection ID makes Add throw, and the catch block below
			// turns that into a system error for the whole batch.
			hsCollectionJobIDRelation = new HybridDictionary(CatalogJobDetailNodes.Count);

			// With no job nodes nothing is searched or created, and the method returns the empty
			// error object's collection XML.
			if (CatalogJobDetailNodes.Count > 0)
			{
				ColsCond.Append("(");
				foreach(XmlNode node1 in CatalogJobDetailNodes)
				{
					CatalogJobDetailsID = node1.SelectSingleNode("JOBDETAILSID").InnerText;
					CollectionIDStr = node1.SelectSingleNode("ENTITYID").InnerText;

					//For mapping Collection and JobID
					hsCollectionJobIDRelation.Add(CollectionIDStr, CatalogJobDetailsID);

					// ListSeparator is null on the first pass and concatenating null adds nothing,
					// so for job IDs 11 and 12 with collections 5 and 7 this builds "11,12" and
					// the filter "(5,7)".
					sbJobID.Append(ListSeparator + CatalogJobDetailsID);
					
					ColsCond.AppendFormat("{0}{1}", ListSeparator, CollectionIDStr);

					if (ListSeparator == null)
					{
						ListSeparator = ",";
					}
				}
				ColsCond.Append(")");
				// Cleared so that an exception before the per-collection loop is logged against
				// the whole joined job list in sbJobID rather than the last job read.
				CatalogJobDetailsID = null;

				TMEngine TMObj = new TMEngine(UserID, Language, TenantName);

                // Fetches the related facet types of COLLECTION. On failure the error is logged
                // against every job ID and the method returns before any collection is created.
                ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("COLLECTION", "ENTITY", ref RelationshipOutXml);
				if(ErrorXML!=null)
				{
					sbErrMsg.Remove(0, sbErrMsg.Length);
					sbErrMsg.Append("Failed to retrieve Associated Facet Type Hierarchy.");
					CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", sbJobID.ToString(), sbErrMsg.ToString(), ErrorXML, null, ErrorType.Business);
					oEngineError.AppendError("DAMENGINE_SECTION_ASSOCIATEDFACETTYPESREADFAILED", this.GetType().ToString(),"CopyCollections",null, ErrorXML);
					ret = oEngineError.ErrorCollectionXML;

					return ret;
				}

				RelationshipsXMLDoc.LoadXml(RelationshipOutXml);
				
				// Each TYPE node is read below for a RelationshipName attribute and a PRIMARYKEY
				// child.
				oRelatedFacetNamesNodeList = RelationshipsXMLDoc.SelectNodes("descendant::RELATEDFACETTYPECOLLECTION/TYPE");

				// SearchObj is an instance field, so this call replaces whatever search it held
				// before.
				SearchObj = new SearchHelper(UserID, Language, TenantName);

				SearchObj.SearchAllFacets = false;

				SearchObj.GetAllFacets = true;
                SearchObj.Init("COLLECTION", "ENTITY");

                SearchObj.AddFilter("COLLECTIONID", "IN", ColsCond.ToString(), false, "COLLECTION");

                SearchObj.AddFields("COLLECTIONID", "COLLECTION");
				SearchObj.AddFields("NAME", "COLLECTION");
				SearchObj.AddFields("DESCRIPTION", "COLLECTION");
				SearchObj.AddFields("MARKEDASDELETED", "COLLECTION");
                // Requests the THUMBNAILFILE file entry, which is later found under
                // FILESYSTEM/FILE with FIELDNAME THUMBNAILFILE.
                SearchObj.AddFields("ENTITY", "THUMBNAILFILE", "COLLECTION", true, false, false, OMFileTransferMode.None);
                SearchObj.AddFields("DIGITALASSETID", "COLLECTION.COLLECTION_DIGITALASSETS");

				//Condition depending on Copy of Copy Section
				if (SectionPath == null)
				{
                    SearchObj.AddFields("PATH", "COLLECTION.SECTION_COLLECTION");
				}

				RetXML = null;

				ErrorXML = SearchObj.DoSearch(ref RetXML);
				if(ErrorXML!=null)
				{
					sbErrMsg.Remove(0, sbErrMsg.Length);
					sbErrMsg.Append("Failed to retrieve the Collection(s).");
					CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COLLECTIONREADFAILED", sbJobID.ToString(), sbErrMsg.ToString(), null, null, ErrorType.Business);
					oEngineError.AppendError("DAMENGINE_SECTION_COLLECTIONREADFAILED", this.GetType().ToString(),"CopyCollections",null, ErrorXML);
					ret = oEngineError.ErrorCollectionXML;
					
					return ret;
				}
				

				CollXMLDoc.LoadXml(RetXML);
				
				// RemovePrimaryKeyNodes is applied to the whole search result once per related
				// facet type, before any collection element is rewritten.
				foreach (XmlNode node in oRelatedFacetNamesNodeList)
				{
					String RelationshipName = node.Attributes.GetNamedItem("RelationshipName").Value;
					String PrimaryKeyStr = node.SelectSingleNode("PRIMARYKEY").InnerText;

					CommonFunctions.RemovePrimaryKeyNodes(PrimaryKeyStr, RelationshipName, CollXMLDoc);
				}

				CollNodes = CollXMLDoc.SelectNodes("COLLECTIONCOLLECTION/COLLECTION");
                foreach (XmlNode CollNode_Loop in CollNodes)
                {
                    CollNode = CollNode_Loop;
                    
                    XmlNode_CollectionSection = null;
                    XmlNode_CollectionDigitalAsset = null;
                    CollectionIDXmlNode = CollNode.SelectSingleNode("COLLECTIONID");
                    CollectionIDStr = CollectionIDXmlNode.InnerText;

                    // HybridDictionary returns null for a missing key, so a result ID whose text
                    // differs from the input ENTITYID leaves CatalogJobDetailsID null.
                    CatalogJobDetailsID = (string)hsCollectionJobIDRelation[CollectionIDStr];

                    //Section Path for section to section copy is coming
                    //null so assigning it again
                    objTmpNode = CollNode.SelectSingleNode("SECTION_COLLECTION/SECTION");

                    if (objTmpNode != null)
                    {
                        SectionPathTemp = objTmpNode.SelectSingleNode("PATH").InnerText;

                        // SectionPath is overwritten here and is not reset per collection, so a
                        // later collection without a SECTION node reports the previous
                        // collection's source path.
                        SectionPath = SectionPathTemp;

                        XmlNode_CollectionSection = CollNode.SelectSingleNode("SECTION_COLLECTION");

                        if (XmlNode_CollectionSection != null)
                        {
                            // The source section relation is dropped, and the SECTION_COLLECTION
                            // relation appended next points the copy at TargetSectionID.
                            CollNode.RemoveChild(XmlNode_CollectionSection);
                        }
                    }
                    ReElem = CollXMLDoc.CreateElement("SECTION_COLLECTION");
                    ReElem.SetAttribute("TYPE", "RELATION");
                    ReElem.InnerText = TargetSectionID;
                    CollNode.AppendChild(ReElem);

                    if (CollNode.SelectSingleNode("COLLECTION_DIGITALASSETS") != null)
                    {
                        XmlNode_CollectionDigitalAsset = CollNode.SelectSingleNode("COLLECTION_DIGITALASSETS");
                        // Each DIGITALASSETID becomes its own COLLECTION_DIGITALASSETS relation
                        // element, and then the nested container is removed. For example, assets 3
                        // and 9 yield two sibling elements with texts 3 and 9.
                        DigitalAssetNodeList = XmlNode_CollectionDigitalAsset.SelectNodes("DIGITALASSET/DIGITALASSETID");
						
                        foreach (XmlNode ChildDigitalAsset in DigitalAssetNodeList)
                        {
                            ReElem = CollXMLDoc.CreateElement("COLLECTION_DIGITALASSETS");
                            ReElem.SetAttribute("TYPE", "RELATION");
                            ReElem.InnerText = ChildDigitalAsset.InnerText;
                            CollNode.AppendChild(ReElem);
                        }

                        CollNode.RemoveChild(XmlNode_CollectionDigitalAsset);
                    }

                    //Change directory for thumbnail file in collection
                    ThumbnailNode = CollNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='THUMBNAILFILE']");
                    if (ThumbnailNode != null)
                    {
                        if (ThumbnailNode.SelectSingleNode("FILEID") != null)
                        {
                            // The file ID is appended to the stored path with a backslash, so PATH
                            // "X" and FILEID "F1" become "X\F1". Files without FILEID are left
                            // unchanged.
                            ThumbnailNode.SelectSingleNode("PATH").InnerText = ThumbnailNode.SelectSingleNode("PATH").InnerText + @"\" + ThumbnailNode.SelectSingleNode("FILEID").InnerText;
                        }

                    }
                    // change the directory for entityfiles in all entities.
                    BindPageFileNodes = CollNode.SelectNodes("*/*/FILESYSTEM/BINDER/FILE");
                    foreach (XmlNode ChildFile in BindPageFileNodes)
                    {
                        if (ChildFile.SelectSingleNode("FILEID") != null)
                        {
                            ChildFile.SelectSingleNode("PATH").InnerText = ChildFile.SelectSingleNode("PATH").InnerText + @"\" + ChildFile.SelectSingleNode("FILEID").InnerText;
                        }

                    }

                    InnerFileNodes = CollNode.SelectNodes("*/*/FILESYSTEM/FILE");
                    foreach (XmlNode ChildFile in InnerFileNodes)
                    {
                        if (ChildFile.SelectSingleNode("FILEID") != null)
                        {
                            ChildFile.SelectSingleNode("PATH").InnerText = ChildFile.SelectSingleNode("PATH").InnerText + @"\" + ChildFile.SelectSingleNode("FILEID").InnerText;

                        }

                    }

                    ParentNode = CollectionIDXmlNode.ParentNode;

                    // COLLECTIONID is removed before serialising, so CreateCollection receives the
                    // element without the source ID. CollectionIDStr still holds it for error
                    // reporting.
                    ParentNode.RemoveChild(CollectionIDXmlNode);
                    CollectionXML = CollNode.OuterXml;
                    ErrorXML = CollectionObj.CreateCollection(ref CollectionXML);

                    if (ErrorXML == null)
                    {
                        // Each collection's job detail is marked Done on its own, so earlier
                        // successes stay recorded even if a later collection fails.
                        CommonFunctionsObj.UpdateJobDetailsStatus(CatalogJobDetailsID, "Done");
                    }
                    else if (ErrorXML != null)
                    {
                        // The shared dictionary is cleared and refilled for each failed
                        // collection, so it describes only the current one when passed to the
                        // logger and the error object.
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", SectionPath);
                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", TargetSectionPath);
                        strdict_AdditionalInfo.Add("COLLECTIONNAME", CollNode.SelectSingleNode("NAME").InnerText);

                        sbErrMsg.Remove(0, sbErrMsg.Length);
                        sbErrMsg.AppendFormat("Source Section: {0} Target Section: {1}.", SectionPath, TargetSectionPath);
                        CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SECTION_COPYCOLLECTIONSFAILED", CatalogJobDetailsID, sbErrMsg.ToString(), ErrorXML, strdict_AdditionalInfo, ErrorType.Business);
                        // FormExtraInformationNode must run before ExtraInformationNode is read on
                        // the next line, since that property is what AppendError receives. The
                        // loop then continues with the next collection.
                        CommonFunctionsObj.FormExtraInformationNode(CollectionIDStr, CollNode.SelectSingleNode("NAME").InnerText, sbErrMsg.ToString());
                        oEngineError.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONSFAILED", this.GetType().ToString(), "CopyCollections", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
                    }
                }
            }
			ret = oEngineError.ErrorCollectionXML;
		}
		catch(Exception Ex)
		{
			strdict_AdditionalInfo.Clear();
            strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Ex.Message);

            sbErrMsg.Remove(0, sbErrMsg.Length);
            sbErrMsg.AppendFormat("Exception thrown while copying Collections. Message : {0}", Ex.Message);

            // An exception inside the per-collection loop is logged against that collection's job,
            // and one raised earlier is logged against the joined job list. When neither is set,
            // the error is only appended to the returned XML.
            if (!string.IsNullOrEmpty(CatalogJobDetailsID))
            {
                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", CatalogJobDetailsID, sbErrMsg.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
            }
            else if (!string.IsNullOrEmpty(sbJobID.ToString()))
            {
                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", sbJobID.ToString(), sbErrMsg.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
            }

            oEngineError.AppendError("DAMENGINE_SECTION_COPYCOLLECTIONFAILED",this.GetType().ToString(),"CopyCollections",Ex,null);

			ret = oEngineError.ErrorCollectionXML;
		}
        return ret;
	}


/// <summary>
/// Each job detail node must carry JOBDETAILSID and ENTITYID, with ENTITYID holding a digital asset
/// ID. The copying itself, including target vault, section paths and both XML documents, is
/// delegated per asset to CopyDigitalAssetAlongWithChildAsset.
/// </summary>
private string CopyDigitalAssets(string TargetSectionID, string TargetSectionPath, XmlNode TargetVaultNode, XmlNodeList CatalogJobDetailNodes, bool FromCopySection,
									string SectionPath, ref XmlDocument CopyXMLDoc, ref XmlDocument CatalogJobDetailsXMLDoc)
	{
		string RetXML = null;
		string ret =null;
		ALEngineError oEngineError = null;
		bool VersionEnable;
		 StringBuilder strBuilderConfigXml;
		 XmlDocument TmpConfigXml;
		 XmlNode VersionEnableNode;
		XmlDocument RelationshipsXMLNode;
		XmlNodeList oRelatedFacetNamesNodeList;

		//11-11-14 to get Additional information
        string CatalogJobDetailsID = null;
		StringBuilder sbErrMsg = null;
		string DigitalAssetIDStr;
		string JobIDSeparator = null;

		StringBuilder sbJobID = null;

		
		try
		{
			oEngineError = new ALEngineError();
			strBuilderConfigXml = new StringBuilder();
			TmpConfigXml = new XmlDocument();
		
			RelationshipsXMLNode = null;
			oRelatedFacetNamesNodeList = null;


			
			//11-11-14 to get Additional information
			strdict_AdditionalInfo = new StringDictionary();
			sbErrMsg = new StringBuilder();

			//MovedToNew Field to support Long values
			sbJobID = new StringBuilder(50);


		
			if (CatalogJobDetailNodes.Count > 0)
			{
				// This first pass only builds the comma-joined job ID list, for example "11,12",
				// used by the catch block if a failure occurs before the per-asset loop.
				foreach(XmlNode node1 in CatalogJobDetailNodes)
				{
					CatalogJobDetailsID = node1.SelectSingleNode("JOBDETAILSID").InnerText;
					sbJobID.Append(JobIDSeparator + CatalogJobDetailsID);
					
					if (JobIDSeparator == null)
					{
						JobIDSeparator = ",";
					}

				}

				CatalogJobDetailsID = null;

				TMEngine TMObj = new TMEngine(UserID, Language, TenantName);
			
				// Loads the tenant configuration file and reads CATALOGER/ENABLEVERSONING under
				// its root. A missing or empty node means no versioning.
				strBuilderConfigXml.AppendFormat("{0}",Welbeza.ALCommon.GetTenantXMLPath(TenantName));
				TmpConfigXml.Load(strBuilderConfigXml.ToString());
				VersionEnableNode = TmpConfigXml.SelectSingleNode("*/CATALOGER/ENABLEVERSONING");

				
				
				// Convert.ToBoolean accepts only "true" or "false" in any letter case. Any other
				// text throws FormatException, which the catch turns into a failure for the whole
				// batch.
				if(VersionEnableNode != null && VersionEnableNode.InnerText != "" )
				{
							// Convert the string to bool.
							VersionEnable = Convert.ToBoolean(VersionEnableNode.InnerText);
				}
				else
				{
					VersionEnable = false;
				}

                // Unlike CopyCollections, a failure to read the DIGITALASSET relationships is only
                // appended to the returned errors and is not logged against the jobs, and no asset
                // is copied.
                ErrorXML = CommonFunctionsObj.GetAssociatedFacetTypeHierarchy("DIGITALASSET", "ENTITY", ref RetXML);
				if(ErrorXML!=null)
				{
					oEngineError.AppendError("DAMENGINE_SHARED_RELATIONSHIPREADFAILED", this.GetType().ToString(), "CopyDigitalAssets", null, ErrorXML);
					ret = oEngineError.ErrorCollectionXML;

					return ret;
				}

				RelationshipsXMLNode = new XmlDocument();
				RelationshipsXMLNode.LoadXml(RetXML);
				
				oRelatedFacetNamesNodeList = RelationshipsXMLNode.SelectNodes("descendant::RELATEDFACETTYPECOLLECTION/TYPE");
				
				// This second pass does the copying. CatalogJobDetailsID is set per asset here, so
				// an exception is logged against the asset being copied at that moment.
				foreach(XmlNode node1 in CatalogJobDetailNodes)
				{
					CatalogJobDetailsID = node1.SelectSingleNode("JOBDETAILSID").InnerText;
					DigitalAssetIDStr = node1.SelectSingleNode("ENTITYID").InnerText;
					
					// The entity ID is passed in two argument positions, and the same related
					// facet types list and versioning flag are reused for every asset.
					ErrorXML = CopyDigitalAssetAlongWithChildAsset(VersionEnable, DigitalAssetIDStr, null, DigitalAssetIDStr, true, null, TargetSectionID, TargetSectionPath, TargetVaultNode, SectionPath, CatalogJobDetailsID,
						FromCopySection, oRelatedFacetNamesNodeList, ref CopyXMLDoc, ref CatalogJobDetailsXMLDoc);
					
					// A failed asset is only appended to the error collection and the loop moves
					// on. Only assets whose helper call returned no error are marked Done.
					if(ErrorXML!=null)
					{
						oEngineError.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETFAILED", this.GetType().ToString(),"CopyDigitalAssets",null, ErrorXML);
					}
					else
					{
						CommonFunctionsObj.UpdateJobDetailsStatus(CatalogJobDetailsID, "Done");
					}
				}// End foreach
			}
			ret = oEngineError.ErrorCollectionXML;
	
		}
		catch(Exception Ex)
		{
			strdict_AdditionalInfo.Clear();
            strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", Ex.Message);

            sbErrMsg.Remove(0, sbErrMsg.Length);
            sbErrMsg.AppendFormat("Exception thrown while copying DigitalAssets. Message : {0}", Ex.Message);

            // Same fallback as in CopyCollections: the current job if one is set, otherwise the
            // joined list, otherwise no job log at all.
            if (!string.IsNullOrEmpty(CatalogJobDetailsID))
            {
                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", CatalogJobDetailsID, sbErrMsg.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
            }
            else if (!string.IsNullOrEmpty(sbJobID.ToString()))
            {
                CommonFunctionsObj.LogErrorForJobDetails("DAMENGINE_SHARED_EXCEPTION", sbJobID.ToString(), sbErrMsg.ToString(), null, strdict_AdditionalInfo, ErrorType.System);
            }


            oEngineError.AppendError("DAMENGINE_SECTION_COPYDIGITALASSETFAILED",this.GetType().ToString(),"CopyDigitalAssets",Ex,null);


			ret = oEngineError.ErrorCollectionXML;
		}

        return ret;
	}
}
}
