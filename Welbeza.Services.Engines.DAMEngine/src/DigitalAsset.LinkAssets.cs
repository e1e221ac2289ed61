/*
 * Links digital assets to one another from an XML request and returns either a per-asset result
 * document or an error collection. All DIGITALASSETID values in the request are first gathered to
 * fetch section details and access flags in one call. Then, for each source DIGITALASSET, the
 * method checks the source's state and searches for links that already exist. For PEERTOPEER
 * requests it queues two ASSOCIATEINSTANCE operations per new target and executes them together.
 * OMIObj, obj_WelbezaSearch, strdict_AdditionalInfo, OperObj and ErrorXML are class members that
 * this method overwrites on every call.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Collections.Specialized;
using System.Collections.Generic;

using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.DirectoryEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
	//********************
	// Class Declaration
	//********************
	public partial class DigitalAsset : Welbeza.Services.Engines.ALBaseEngine
	{
		/// <summary>
		/// To Link DigitalAssets
		/// </summary>
		public string LinkAssets(string LinkAssetXML)
		{
			// Overwritten by UniqueID.Read before each ASSEMBLY element is built, so every queued
			// association carries its own ASSEMBLYID.
			ulong ul_AssemblyID = 0;
			// Set only when at least one peer-to-peer association was queued for the current
			// source asset; it decides whether the queue is executed at all.
			bool bool_RaiseAsset = false;

			string str_AccessRights = null;
			string str_RelationshipListXML = null;
			string str_ContainertypeID = null;
			string str_ContainsTypeID = null;
			string str_RelationshipTypeId = null;
			string str_RelationshipType = null;

			string ent_digitalassetid = null;
			string str_OutputXML = null;
			string str_RaiseLinkAssetXML = null;

			// Separator for the comma lists: empty before the first ID and "," after it, so the
			// list never starts with a comma. It is reset for each source asset before the target
			// list is rebuilt.
			string str_Val = "";
			string str_SectionDigitalAssetIDIn = null;
			string str_SectionDigitalName = null;
			string str_SectionDigitalPath = null;
			string str_LinkedAssetID = null;
			string str_LinkedAssetName = null;
			string str_LinkedAssetPath = null;


			StringBuilder sb_RaiseLinkAssetXMl = null;

			StringBuilder sb_QueryData = null;
			StringBuilder sb_CommonBuilder = null;
			StringBuilder sb_Search = null;

			XPathDocument xpathdoc_RelationshipListXML = null;
			XPathDocument xpathdoc_InputXML = null;
			XPathDocument xpathdoc_SectionListXML = null;
			XPathDocument xpathdoc_LinkedAssetListXML = null;

			XPathNavigator xpathnav_RelationshipListXML = null;
			XPathNavigator xpathnav_InputXML = null;
			XPathNavigator xpathnav_SectionListXML = null;
			XPathNavigator xpathnav_LinkedAssetListXML = null;
			XPathNavigator xpathnav_SecDigital = null;
			XPathNavigator xpathnav_SecDigitalMarkedAsDeletedNode = null;
			XPathNavigator xpathnav_ParentSec = null;
			XPathNavigator xpathnav_AlreadyLinkedAssetID = null;
			XPathNavigator xpathnav_AssetExpiryNode = null;

			XmlDocument xmldoc_RaiseInputXML = null;
			XmlElement xmlelmt_RaiseInputXMLRoot = null;

			StringBuilder sbu_DigitalAssetIDInList = null;
			XPathNodeIterator xpnode_IterInputXML = null;
			XPathNodeIterator xpnode_IterAssemblyCICollection = null;

			// Replaced for each source asset inside the loop, so errors collected for one source
			// are never attached to another source's result node.
			ALEngineError aleerr_ErrObj = new ALEngineError();

			OperationQueue OperQueObj = null;
			CommonFunctions objCommonFunctions = null;
			// These four collections are filled by CheckAccessForDigitalAsset. Below, an ID's
			// presence in arlSecDigitalMarkedAsDeleted is reported as "linking access denied", for
			// source and target assets alike.
			StringCollection arlLinkAccessDeniedAssets = new StringCollection();
			StringCollection arlSourceAssetMarkedAsDeleted = new StringCollection();
			StringCollection arlLinkingAccessDeniedSection = new StringCollection();
			StringCollection arlSecDigitalMarkedAsDeleted = new StringCollection();
			XPathNodeIterator itr_LinkedAsset = null;

			try
			{
				sbu_DigitalAssetIDInList = new StringBuilder();
				sb_QueryData = new StringBuilder();
				sb_CommonBuilder = new StringBuilder();			
				sb_RaiseLinkAssetXMl = new StringBuilder();
				sb_Search = new StringBuilder();

				// FormExtraInformationNode on this object sets ExtraInformationNode, and every
				// AppendError below reads that property right after the call. The call must
				// therefore come first, or the error would carry the previous asset's extra
				// information.
				objCommonFunctions = new CommonFunctions(base.UserID,base.Language,base.TenantName);
				xpathdoc_InputXML = new XPathDocument(new StringReader(LinkAssetXML));			
				xpathnav_InputXML = xpathdoc_InputXML.CreateNavigator();
				// This queue is replaced for each source asset in the loop, so each source's
				// associations are executed in a separate OMIObj.Execute call.
				OperQueObj = new OperationQueue(false);	
				OMIObj = new Welbeza.Framework.OMInterface(base.UserID,base.Language,base.TenantName);
                obj_WelbezaSearch = new WelbezaSearch(base.UserID, base.Language, base.TenantName);
				strdict_AdditionalInfo = new StringDictionary();


				// Result document. PrepareErrorNodeForDigitalAsset adds per-source error entries
				// under this DIGITALASSETCOLLECTION root, and the method returns it only if such a
				// DIGITALASSET child exists at the end.
				xmldoc_RaiseInputXML = new XmlDocument();
				xmlelmt_RaiseInputXMLRoot = xmldoc_RaiseInputXML.CreateElement("DIGITALASSETCOLLECTION");
				xmldoc_RaiseInputXML.AppendChild(xmlelmt_RaiseInputXMLRoot);

                // get all the section ids where the user has access for digital assetid.
                xpnode_IterInputXML = xpathnav_InputXML.Select("//DIGITALASSETID");
                // The "//" path matches both source IDs and the IDs nested under LINKASSET, so one
                // section lookup covers every asset involved. For example, a source 12 with
                // targets 5 and 9 gives "(12,5,9)".
                sbu_DigitalAssetIDInList.Append("(");

                foreach (XPathNavigator nav_input in xpnode_IterInputXML)
                {
                    // ulong.Parse with the invariant culture rejects non-numeric or out-of-range
                    // IDs by throwing. The catch block turns that into a single LINKASSETFAILED
                    // error before anything is queued.
                    sbu_DigitalAssetIDInList.AppendFormat("{0}{1}", str_Val, ulong.Parse(nav_input.Value, System.Globalization.CultureInfo.InvariantCulture));
                    str_Val = ",";
                }

                sbu_DigitalAssetIDInList.Append(")");

				// A failure here is returned exactly as received, without being wrapped in a
				// DAMENGINE error code as the later failures are.
				ErrorXML = GetSectionDetailsForLinkingAndUnLinking (sbu_DigitalAssetIDInList.ToString(),ref str_OutputXML);
				if (ErrorXML != null)
				{
					return (ErrorXML);
				}
				
				// The section list is navigated as
				// SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET. The asset's NAME,
				// MARKEDASDELETED and ASSETEXPIRED are read at the DIGITALASSET level, and the
				// section's NAME and PATH two levels higher.
				xpathdoc_SectionListXML = new XPathDocument(new StringReader(str_OutputXML));
				xpathnav_SectionListXML = xpathdoc_SectionListXML.CreateNavigator() ;

                //Obtains AccessRight Mask Setting
                ErrorXML = CommonFunctionsObj.GetTenantSetting(base.TenantName, "ACCESSRIGHTSFORLINKASSET", ref str_AccessRights);
                if (ErrorXML != null)
                {
                    aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTREADFORLINKFAILED",
                        this.GetType().ToString(), "LinkAssets", null, ErrorXML);
                    return aleerr_ErrObj.ErrorCollectionXML;
                }

                // Uses the tenant's ACCESSRIGHTSFORLINKASSET mask against the section list to fill
                // the four collections. Only a failure of the check itself stops the whole call;
                // denied assets are reported one by one in the loop.
                ErrorXML = CheckAccessForDigitalAsset(xpathnav_SectionListXML, str_AccessRights, arlLinkAccessDeniedAssets, arlSourceAssetMarkedAsDeleted, arlLinkingAccessDeniedSection, arlSecDigitalMarkedAsDeleted);
                if (ErrorXML != null)
                {
                    aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTCHECKFORDIGITALASSETFAILED",
                        this.GetType().ToString(), "LinkAssets", null, ErrorXML);
                    return aleerr_ErrObj.ErrorCollectionXML;
                }
			
				// Looks up the DIGITALASSET_LINKASSET relationship type. Its four identifiers are
				// copied into every ASSEMBLY element built below.
				ErrorXML = objCommonFunctions.getRelationshipByName("DIGITALASSET_LINKASSET",out str_RelationshipListXML);
					
				if (ErrorXML==null)
				{
					xpathdoc_RelationshipListXML = new XPathDocument(new StringReader(str_RelationshipListXML));
					xpathnav_RelationshipListXML = xpathdoc_RelationshipListXML.CreateNavigator();
					
					// Both a failed lookup and a result without a RELATIONSHIPTYPE element end the
					// call with the same RELATIONSHIPNOTFOUND error. In the second case ErrorXML
					// is null, so no inner error is attached.
					if((xpathnav_RelationshipListXML.SelectSingleNode("RELATIONSHIPTYPE"))!= null)
					{
						str_ContainertypeID = (xpathnav_RelationshipListXML.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID")).Value ;
						str_ContainsTypeID = (xpathnav_RelationshipListXML.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID")).Value ;
						str_RelationshipTypeId = (xpathnav_RelationshipListXML.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID")).Value ;
						str_RelationshipType = (xpathnav_RelationshipListXML.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE")).Value ;
					}
					else
					{
						aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALWELBEZAASSETRELATIONSHIPNOTFOUND",
						this.GetType().ToString(), "LinkAssets", null, ErrorXML);
                        return aleerr_ErrObj.ErrorCollectionXML;
					}
				}
				else
				{
					aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALWELBEZAASSETRELATIONSHIPNOTFOUND",
						this.GetType().ToString(), "LinkAssets", null, ErrorXML);
					return aleerr_ErrObj.ErrorCollectionXML;
				}
				
				//Now get All the DIgitalAsset IDs to be Linked.
				xpnode_IterAssemblyCICollection = xpathnav_InputXML .Select("DIGITALASSETCOLLECTION/DIGITALASSET");

				// One pass per source asset. Failures found here are recorded for this source and
				// the loop moves to the next one. An exception, however, ends the whole call
				// through the catch block.
				foreach (XPathNavigator nav_Ass in xpnode_IterAssemblyCICollection)
				{
					// These resets keep the operation queue, error collection, execute flag and
					// list separator from leaking between source assets.
					OperQueObj = new OperationQueue(false);
					aleerr_ErrObj = new ALEngineError();
					bool_RaiseAsset = false;
                    str_Val = "";

					// Parsing and re-formatting makes the ID canonical ("007" becomes "7") before
					// it is used in XPath text() comparisons, the search filter and the ASSEMBLY
					// elements.
					ent_digitalassetid = ulong.Parse(nav_Ass.SelectSingleNode("DIGITALASSETID").Value, System.Globalization.CultureInfo.InvariantCulture).ToString();
					// xpathnav_InputXML now points at this source's LINKASSET element, so the
					// relative paths below resolve inside it. A missing TYPE attribute yields an
					// empty string, which matches no case of the later switch.
					xpathnav_InputXML  = nav_Ass.SelectSingleNode("LINKASSET") ;
					//CR_45362
					string strLinkAssetType = xpathnav_InputXML .GetAttribute("TYPE","");

					// These are the target IDs for this source. The same iterator is enumerated
					// twice: once to build the IN list and once in the PEERTOPEER branch.
					itr_LinkedAsset = xpathnav_InputXML.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

					sb_QueryData.Remove(0,sb_QueryData.Length);					

					sb_QueryData.AppendFormat ("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']",ent_digitalassetid);
					// The match lands on the DIGITALASSETID text node's element; the MoveToParent
					// below moves the navigator up to the DIGITALASSET element, whose NAME and
					// flags are read from there on.
					xpathnav_ParentSec = xpathnav_SectionListXML.SelectSingleNode(sb_QueryData.ToString());

                    if (xpathnav_ParentSec != null)
                        xpathnav_ParentSec.MoveToParent();

					// Source asset appears in the access result, so it is refused with
					// LINKINGACCESSDENIED. The message uses the section PATH and the asset NAME.
					if(arlSecDigitalMarkedAsDeleted.Contains(ent_digitalassetid))
					{
                        sb_Search.Remove(0, sb_Search.Length);

                        str_SectionDigitalName = xpathnav_ParentSec.SelectSingleNode("NAME").Value;
						// The two moves climb from DIGITALASSET through SECTION_DIGITALASSET to
						// SECTION, where the section's NAME and PATH are read. This leaves
						// xpathnav_ParentSec on the section, which is harmless only because the
						// branch ends with continue.
						xpathnav_ParentSec.MoveToParent();
						xpathnav_ParentSec.MoveToParent();
						str_SectionDigitalAssetIDIn = xpathnav_ParentSec.SelectSingleNode("NAME").Value;
						str_SectionDigitalPath = xpathnav_ParentSec.SelectSingleNode("PATH").Value;
                        sb_Search.AppendFormat("User does not have access for linking on Section: {0}. DigitalAsset: {1}."
                            , str_SectionDigitalPath, str_SectionDigitalName);

						objCommonFunctions.FormExtraInformationNode(ent_digitalassetid,str_SectionDigitalName,sb_Search.ToString());
						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("SECTIONPATH",str_SectionDigitalPath);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", str_SectionDigitalName);
                        
                        aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_LINKINGACCESSDENIED",
						this.GetType().ToString(), "LinkAssets",objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null,null);

						// Records the error under this source's result node and skips to the next
						// source, so no search or linking happens for it.
						PrepareErrorNodeForDigitalAsset(xmldoc_RaiseInputXML,xmlelmt_RaiseInputXMLRoot,ent_digitalassetid,aleerr_ErrObj);
                        continue;
					}
					// When the source is not found in the section list, the deleted and expired
					// checks are skipped and linking proceeds without them.
					if (xpathnav_ParentSec != null)
					{
						//Check the marked as deleted flag.
						xpathnav_SecDigitalMarkedAsDeletedNode = xpathnav_ParentSec.SelectSingleNode("MARKEDASDELETED");
						// The flag is compared as text, so only the exact value "1" blocks the
						// source.
						if(String.Compare(xpathnav_SecDigitalMarkedAsDeletedNode.Value,"1")==0)
						{
                            sb_Search.Remove(0, sb_Search.Length);
							str_SectionDigitalName = xpathnav_ParentSec.SelectSingleNode("NAME").Value; 
							xpathnav_ParentSec.MoveToParent();
							xpathnav_ParentSec.MoveToParent();
							str_SectionDigitalAssetIDIn = xpathnav_ParentSec.SelectSingleNode("NAME").Value;
							str_SectionDigitalPath = xpathnav_ParentSec.SelectSingleNode("PATH").Value;
                            sb_Search.AppendFormat("Source DigitalAsset: {0} is marked as deleted.", str_SectionDigitalName);

							objCommonFunctions.FormExtraInformationNode(ent_digitalassetid,str_SectionDigitalName,sb_Search.ToString());
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", str_SectionDigitalName);
                            
                            aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_SOURCEASSETMARKEDASDELETED",
							this.GetType().ToString(), "LinkAssets",objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null,null);

							PrepareErrorNodeForDigitalAsset(xmldoc_RaiseInputXML,xmlelmt_RaiseInputXMLRoot,ent_digitalassetid,aleerr_ErrObj);
							continue;
						}

						#region CR_39483
						// The expiry check runs only when IsAssetExpiryEnabled is set. It follows
						// the same navigation and skip-to-next-source pattern as the deleted
						// check.
						if (IsAssetExpiryEnabled)
						{
							xpathnav_AssetExpiryNode = xpathnav_ParentSec.SelectSingleNode("ASSETEXPIRED");
							if (String.Compare(xpathnav_AssetExpiryNode.Value, "1") == 0)
							{
								sb_Search.Remove(0, sb_Search.Length);
								str_SectionDigitalName = xpathnav_ParentSec.SelectSingleNode("NAME").Value;
								xpathnav_ParentSec.MoveToParent();
								xpathnav_ParentSec.MoveToParent();
								str_SectionDigitalAssetIDIn = xpathnav_ParentSec.SelectSingleNode("NAME").Value;
								str_SectionDigitalPath = xpathnav_ParentSec.SelectSingleNode("PATH").Value;
								sb_Search.AppendFormat("Source DigitalAsset: {0} is marked as expired.", str_SectionDigitalName);

								objCommonFunctions.FormExtraInformationNode(ent_digitalassetid, str_SectionDigitalName, sb_Search.ToString());
								strdict_AdditionalInfo.Clear();
								strdict_AdditionalInfo.Add("DIGITALASSETNAME", str_SectionDigitalName);

								aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_SOURCEASSETMARKEDASEXPIRED",
								this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);

								PrepareErrorNodeForDigitalAsset(xmldoc_RaiseInputXML, xmlelmt_RaiseInputXMLRoot, ent_digitalassetid, aleerr_ErrObj);
								continue;
							}
						}
						#endregion
					}

					// The shared builder is reused here to hold only this source's target IDs. For
					// example, targets 5 and 9 give "(5,9)", and no targets gives "()".
					sbu_DigitalAssetIDInList.Remove(0,sbu_DigitalAssetIDInList.Length);
					sbu_DigitalAssetIDInList.Append("(");

					foreach (XPathNavigator nav_AssetIds in itr_LinkedAsset)
					{
						sbu_DigitalAssetIDInList.AppendFormat("{0}{1}", str_Val, ulong.Parse(nav_AssetIds.Value, System.Globalization.CultureInfo.InvariantCulture));
						str_Val = ",";
					}

					sbu_DigitalAssetIDInList.Append(")");
					str_SectionDigitalAssetIDIn = sbu_DigitalAssetIDInList.ToString();

					sb_Search.Remove(0,sb_Search.Length);
                    // The search reads the source asset by ID, with authorization not required.
                    // Through the DIGITALASSET_LINKASSET relationship it returns only linked
                    // assets whose IDs are in the target list, so any target present in the result
                    // is already linked.
                    sb_Search.AppendFormat(@"<SEARCH>
	                                               <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                               <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
		                                           <SESSIONINFO Language=""{0}"" UserID=""{1}"" TenantName=""{2}""/>
		                                           <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
		                                           <TARGETENTITY>
			                                           <SORTLIST>
				                                           <SORTEXPRESSION>
					                                           <SORTORDER>ASC</SORTORDER>
					                                           <COLUMNNAME>DIGITALASSETID</COLUMNNAME>
				                                           </SORTEXPRESSION>
			                                           </SORTLIST>
			                                           <SELECTLIST>
				                                           <EXPRESSION>
					                                           <FIELDNAME>MARKEDASDELETED</FIELDNAME>
				                                           </EXPRESSION>
                                                            <EXPRESSION>
					                                           <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                                           </EXPRESSION>
			                                           </SELECTLIST>
			                                           <FILTERLIST>
				                                           <FILTER>
					                                           <EXPRESSION>DIGITALASSETID</EXPRESSION>
					                                           <OPERATOR>EQUALTO</OPERATOR>
					                                           <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
					                                           <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                           </FILTER>
			                                           </FILTERLIST>
                                                       <RELATIONSHIP NAME=""DIGITALASSET_LINKASSET"">
			                                           <SELECTLIST>
				                                           <EXPRESSION>
					                                           <FIELDNAME>DIGITALASSETID</FIELDNAME>
				                                           </EXPRESSION>
                                                            <EXPRESSION>
					                                           <FIELDNAME>NAME</FIELDNAME>
				                                           </EXPRESSION>
				                                           <EXPRESSION>
					                                           <FIELDNAME>MARKEDASDELETED</FIELDNAME>
				                                           </EXPRESSION>
                                                           <EXPRESSION>
					                                           <FIELDNAME>ASSETEXPIRED</FIELDNAME>
				                                           </EXPRESSION>
			                                           </SELECTLIST>
                                                        <FILTERLIST>
				                                           <FILTER>
					                                           <EXPRESSION>DIGITALASSETID</EXPRESSION>
					                                           <OPERATOR>IN</OPERATOR>
					                                           <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
					                                           <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                           </FILTER>
			                                           </FILTERLIST>
		                                           </RELATIONSHIP>
		                                           </TARGETENTITY>
	                                               </SEARCH>",
                                          base.Language,
                                          base.UserID.ToString(),
                                          base.TenantName,
                                          ent_digitalassetid,
                                          str_SectionDigitalAssetIDIn);

					// If the search fails, the error is recorded without the inner ErrorXML and
					// the source is skipped.
					ErrorXML = obj_WelbezaSearch.GetHierarchialData(sb_Search.ToString(),ref str_OutputXML);
					if (ErrorXML != null)
					{
						aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_SOURCEWELBEZAEDASSETREADFAILED",
							this.GetType().ToString(), "LinkAssets", null,null);
						PrepareErrorNodeForDigitalAsset(xmldoc_RaiseInputXML,xmlelmt_RaiseInputXMLRoot,ent_digitalassetid,aleerr_ErrObj);

						continue;
					}
				
					xpathdoc_LinkedAssetListXML = new XPathDocument(new StringReader(str_OutputXML));
					xpathnav_LinkedAssetListXML = xpathdoc_LinkedAssetListXML.CreateNavigator() ;
					
					// Only PEERTOPEER queues anything. CONTAINERCONTAINS, PARENTCHILD and any
					// other or missing TYPE leave the queue empty and bool_RaiseAsset false, so
					// such sources produce no result node unless an earlier step failed.
					switch(strLinkAssetType)
					{
						case "CONTAINERCONTAINS":
						case "PARENTCHILD":
							break;
						
						case "PEERTOPEER":
                            // Each target is handled on its own. A refused target appends an error
                            // and moves to the next target; the other targets of the same source
                            // can still be linked.
                            foreach (XPathNavigator nav_AssetId in itr_LinkedAsset)
                            {
								// Check if AssetID is present in the resultant xml of Search XML
								// if it not present 
								// means that the DigitalAsset is not already linked.
                                str_LinkedAssetID = ulong.Parse(nav_AssetId.Value, System.Globalization.CultureInfo.InvariantCulture).ToString();
                                sb_Search.Remove(0, sb_Search.Length);
								// This path looks into the search result for the target under the
								// source's DIGITALASSET_LINKASSET relationship.
								sb_Search.AppendFormat("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_LINKASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", str_LinkedAssetID);

								xpathnav_AlreadyLinkedAssetID = xpathnav_LinkedAssetListXML.SelectSingleNode(sb_Search.ToString());
								
								// No existing link was found, so the target must pass the access,
								// deleted and expired checks before it is queued.
								if (xpathnav_AlreadyLinkedAssetID == null)
								{
									sb_QueryData.Remove (0,sb_QueryData.Length);

									sb_QueryData.AppendFormat ("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']" ,str_LinkedAssetID);
					
									// to get the name of the DigitalAsset being linked
									// in order to give error messages.
									xpathnav_SecDigital = xpathnav_SectionListXML.SelectSingleNode (sb_QueryData.ToString());
									// The MoveToParent puts the navigator on the target's
									// DIGITALASSET element, the same way as for the source.
									if (xpathnav_SecDigital != null)
										xpathnav_SecDigital.MoveToParent();
							

									// This continue moves on to the next target, not the next
									// source. The error stays in aleerr_ErrObj until it is
									// recorded after the switch.
									if (arlSecDigitalMarkedAsDeleted.Contains(str_LinkedAssetID))
									{
                                        sb_Search.Remove(0, sb_Search.Length);

                                        str_LinkedAssetName = xpathnav_SecDigital.SelectSingleNode("NAME").Value;
										xpathnav_SecDigital.MoveToParent();
										xpathnav_SecDigital.MoveToParent();
										str_SectionDigitalAssetIDIn = xpathnav_SecDigital.SelectSingleNode("NAME").Value;
										str_LinkedAssetPath = xpathnav_SecDigital.SelectSingleNode("PATH").Value;
                                        sb_Search.AppendFormat("User does not have access for linking on Section: {0}. DigitalAsset: {1}.", str_LinkedAssetPath, str_LinkedAssetName);

										objCommonFunctions.FormExtraInformationNode(str_LinkedAssetID,str_LinkedAssetName,sb_Search.ToString());
										strdict_AdditionalInfo.Clear();
										strdict_AdditionalInfo.Add("DIGITALASSETNAME",str_LinkedAssetName);
                                        strdict_AdditionalInfo.Add("SECTIONPATH", str_LinkedAssetPath);
                                        
                                        aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_LINKINGACCESSDENIED",
										this.GetType().ToString(), "LinkAssets",objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null,null);
										continue;						
									}

									if (xpathnav_SecDigital != null)
									{
										//Check the marked as deleted flag.
										xpathnav_SecDigitalMarkedAsDeletedNode = xpathnav_SecDigital.SelectSingleNode("MARKEDASDELETED");
										// Only the exact text "1" marks the target as deleted. As
										// in the source checks, the navigator then climbs to
										// SECTION to read NAME and PATH.
										if(String.Compare(xpathnav_SecDigitalMarkedAsDeletedNode.Value,"1")==0)
										{
                                            sb_Search.Remove(0, sb_Search.Length);
											str_LinkedAssetName = xpathnav_SecDigital.SelectSingleNode("NAME").Value; 
											xpathnav_SecDigital.MoveToParent();
											xpathnav_SecDigital.MoveToParent();
											str_SectionDigitalAssetIDIn = xpathnav_SecDigital.SelectSingleNode("NAME").Value;
											str_LinkedAssetPath = xpathnav_SecDigital.SelectSingleNode("PATH").Value;
                                            sb_Search.AppendFormat("DigitalAsset: {0} to be linked, is marked as deleted.", str_LinkedAssetName);

											objCommonFunctions.FormExtraInformationNode(str_LinkedAssetID,str_LinkedAssetName,sb_Search.ToString());
											strdict_AdditionalInfo.Clear();
											strdict_AdditionalInfo.Add("DIGITALASSETNAME",str_LinkedAssetName);
                                            
                                            aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_ASSETTOBELINKEDMARKEDASDELETED",
												this.GetType().ToString(), "LinkAssets",objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null,null);
											continue;
										}

										#region CR_39483
										// The target expiry check is also gated by
										// IsAssetExpiryEnabled.
										if (IsAssetExpiryEnabled)
										{
											xpathnav_AssetExpiryNode = xpathnav_SecDigital.SelectSingleNode("ASSETEXPIRED");
											if (String.Compare(xpathnav_AssetExpiryNode.Value, "1") == 0)
											{
												sb_Search.Remove(0, sb_Search.Length);
												str_LinkedAssetName = xpathnav_SecDigital.SelectSingleNode("NAME").Value;
												xpathnav_SecDigital.MoveToParent();
												xpathnav_SecDigital.MoveToParent();
												str_SectionDigitalAssetIDIn = xpathnav_SecDigital.SelectSingleNode("NAME").Value;
												str_LinkedAssetPath = xpathnav_SecDigital.SelectSingleNode("PATH").Value;
												sb_Search.AppendFormat("DigitalAsset: {0} to be linked, is marked as expired.", str_LinkedAssetName);

												objCommonFunctions.FormExtraInformationNode(str_LinkedAssetID, str_LinkedAssetName, sb_Search.ToString());
												strdict_AdditionalInfo.Clear();
												strdict_AdditionalInfo.Add("DIGITALASSETNAME", str_LinkedAssetName);

												aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_ASSETTOBELINKEDMARKEDASEXPIRED",
												this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
												continue;
											}
										}
										#endregion
									}

									// First association: the source is the CONTAINER and the
									// target the CONTAINS. Each ASSEMBLY gets a fresh ID from
									// UniqueID.Read.
									sb_RaiseLinkAssetXMl.Remove(0,sb_RaiseLinkAssetXMl.Length);
									UniqueID.Read (ref ul_AssemblyID);

                                    sb_RaiseLinkAssetXMl.Append("<ASSEMBLY>");
                                    sb_RaiseLinkAssetXMl.AppendFormat("<ASSEMBLYID>{0}</ASSEMBLYID>", ul_AssemblyID.ToString());
                                    sb_RaiseLinkAssetXMl.AppendFormat("<CONTAINERTYPEID>{0}</CONTAINERTYPEID>", str_ContainertypeID);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<CONTAINSTYPEID>{0}</CONTAINSTYPEID>", str_ContainsTypeID);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<RELATIONSHIPTYPEID>{0}</RELATIONSHIPTYPEID>", str_RelationshipTypeId);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<RELATIONSHIPTYPE>{0}</RELATIONSHIPTYPE>", str_RelationshipType);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<TYPE>{0}</TYPE>", "ENTITY");
                                    sb_RaiseLinkAssetXMl.AppendFormat("<CONTAINSID>{0}</CONTAINSID>", str_LinkedAssetID);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<CONTAINERID>{0}</CONTAINERID>", ent_digitalassetid);
                                    sb_RaiseLinkAssetXMl.Append("</ASSEMBLY>");

                                    // Operations only go into the queue here; nothing is written
                                    // until OperQueObj is executed after the switch.
                                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                                    OperObj.AddParameter("INPUTXML",sb_RaiseLinkAssetXMl.ToString());
								    OperQueObj.AddOperation(OperObj);

									// Second association with the roles swapped (the target is the
									// CONTAINER), so a peer link is stored in both directions. For
									// source 12 and target 5 the pair is 12→5 and 5→12.
									sb_RaiseLinkAssetXMl.Remove(0,sb_RaiseLinkAssetXMl.Length);
									UniqueID.Read (ref ul_AssemblyID);

                                    sb_RaiseLinkAssetXMl.Append("<ASSEMBLY>");
                                    sb_RaiseLinkAssetXMl.AppendFormat("<ASSEMBLYID>{0}</ASSEMBLYID>", ul_AssemblyID.ToString());
                                    sb_RaiseLinkAssetXMl.AppendFormat("<CONTAINERTYPEID>{0}</CONTAINERTYPEID>", str_ContainertypeID);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<CONTAINSTYPEID>{0}</CONTAINSTYPEID>", str_ContainsTypeID);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<RELATIONSHIPTYPEID>{0}</RELATIONSHIPTYPEID>", str_RelationshipTypeId);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<RELATIONSHIPTYPE>{0}</RELATIONSHIPTYPE>", str_RelationshipType);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<TYPE>{0}</TYPE>", "ENTITY");
                                    sb_RaiseLinkAssetXMl.AppendFormat("<CONTAINSID>{0}</CONTAINSID>", ent_digitalassetid);
                                    sb_RaiseLinkAssetXMl.AppendFormat("<CONTAINERID>{0}</CONTAINERID>", str_LinkedAssetID);
                                    sb_RaiseLinkAssetXMl.Append("</ASSEMBLY>");

                                    OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
                                    OperObj.AddParameter("INPUTXML",sb_RaiseLinkAssetXMl.ToString());
								    OperQueObj.AddOperation(OperObj);

                                    // Marks that this source has queued work to execute.
                                    bool_RaiseAsset = true;
                                }
                                else
                                {
                                    // The target is already linked, so an ASSETALREADYLINKED error
                                    // is appended and nothing is queued for it.
                                    sb_CommonBuilder.Remove(0, sb_CommonBuilder.Length);

                                    // The match moves up to the linked DIGITALASSET element in the
                                    // search result. The target's NAME is read from there only
                                    // when present.
                                    xpathnav_AlreadyLinkedAssetID.MoveToParent();
                                    if (xpathnav_AlreadyLinkedAssetID.SelectSingleNode("NAME") != null)
                                    {
                                        str_LinkedAssetName = xpathnav_AlreadyLinkedAssetID.SelectSingleNode("NAME").Value;
                                    }

                                    // xpathnav_ParentSec is still on the source's DIGITALASSET
                                    // element on this path, so NAME here is the source asset's
                                    // name.
                                    if (xpathnav_ParentSec != null && xpathnav_ParentSec.SelectSingleNode("NAME") != null)
                                    {
                                        str_SectionDigitalName = xpathnav_ParentSec.SelectSingleNode("NAME").Value;
                                    }

                                    sb_CommonBuilder.AppendFormat("Digital Asset '{0}' is already linked with Source DigitalAsset: {1}.", str_LinkedAssetName, str_SectionDigitalName);

                                    objCommonFunctions.FormExtraInformationNode(str_LinkedAssetID, str_LinkedAssetName, sb_CommonBuilder.ToString());
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", str_LinkedAssetName);
                                    strdict_AdditionalInfo.Add("DIGITALASSETID", str_LinkedAssetID);

                                    aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_ASSETALREADYLINKED",
                                        this.GetType().ToString(), "LinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                                }
                            }//end of foreach (XPathNavigator nav_AssetId in itr_LinkedAsset)
							break;
					}

					// All operations queued for this source go to OMIObj as one serialized queue
					// in a single Execute call.
					if (bool_RaiseAsset)
					{
						str_RaiseLinkAssetXML = OperQueObj.Xml;
						ErrorXML = OMIObj.Execute(ref	 str_RaiseLinkAssetXML);
						if (ErrorXML != null)
						{
							sb_CommonBuilder.Remove(0,sb_CommonBuilder.Length);
							// The source NAME comes from xpathnav_ParentSec, which sits on the
							// source's DIGITALASSET element on this path.
							str_SectionDigitalName = xpathnav_ParentSec.SelectSingleNode("NAME").Value;
							sb_CommonBuilder.AppendFormat("Link Assets failed for Source DigitalAsset: {0}." , str_SectionDigitalName);
							objCommonFunctions.FormExtraInformationNode(ent_digitalassetid,str_SectionDigitalName,sb_CommonBuilder.ToString());
							strdict_AdditionalInfo.Clear();
							strdict_AdditionalInfo.Add("DIGITALASSETNAME",str_SectionDigitalName);
                            aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETFAILED",
								this.GetType().ToString(), "LinkAssets",objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
						}
					}

					// Target-level errors (refused, deleted, expired, already linked or failed
					// execution) are recorded here once per source. A source can therefore get an
					// error node even though some of its targets were linked.
					if (!string.IsNullOrEmpty(aleerr_ErrObj.ErrorCollectionXML))
					{
						PrepareErrorNodeForDigitalAsset(xmldoc_RaiseInputXML,xmlelmt_RaiseInputXMLRoot,ent_digitalassetid,aleerr_ErrObj);
					}
				}//end of foreach for input.

			}
			catch(Exception exc)
			{
                // Any exception, such as an unparsable ID or malformed XML, adds LINKASSETFAILED
                // to the current error object and returns only that collection. Result nodes
                // already built for earlier sources are not returned.
                aleerr_ErrObj.AppendError("DAMENGINE_DIGITALASSET_LINKASSETFAILED",
					this.GetType().ToString(), "LinkAssets", exc, null);
				return (aleerr_ErrObj.ErrorCollectionXML);
			}//end of catch block

			// A DIGITALASSET child under the root means at least one source recorded errors, so
			// the whole per-asset result document is returned.
			if (xmldoc_RaiseInputXML.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET") != null)
			{
				return xmldoc_RaiseInputXML.OuterXml ;
			}
			else
			{
				// No source recorded errors, so this returns the last error object. By the check
				// above, it reported a null or empty collection.
				return aleerr_ErrObj.ErrorCollectionXML;
			}
		}
	}//end of Class
}//end of NameSpace
