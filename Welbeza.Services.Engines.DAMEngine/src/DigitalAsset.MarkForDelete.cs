/*
 * Moves a set of digital assets into a recycle bin by marking them deleted, after checking delete
 * permission on each section that holds them. MarkDigitalAssetForDelete reads the requested IDs
 * and loads the holding sections with their owner, security policy and matching assets. It also
 * builds an association template from the RECYCLEBIN_DIGITALASSET relationship. For each section
 * that passes the check it queues one recycle-bin association per asset and a section count
 * update, then adds a batch update that sets MARKEDASDELETED and sets HASCHILDS to 0 on parent IDs
 * gathered through GetParentIncaseLastChild. The queued operations run in one Execute call and a
 * DELETEASSETS event is stamped; the error collection XML is returned, or the recycle bin lookup's
 * own error XML when that lookup fails.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Collections.Specialized;
using System.Text;

using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.NotificationEngine;
using Welbeza.Services.Engines.InfrastructureEngine;
namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class DigitalAsset:ALBaseEngine
	{
		/// <summary>
		/// Expects input shaped as DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID, with an
		/// optional RECYCLEBINID attribute on the root. Access denials for one section are recorded
		/// and processing moves on to the next section, so the returned error XML can list denials
		/// while the permitted assets are still marked.
		/// </summary>
		public string MarkDigitalAssetForDelete(string DigitalAssetIDListXML)
		{
			// Several of these locals become templates built once and then rewritten per section
			// or per asset: AssemblyNode, SectionNode and BatchUpdateInputNode. Each operation
			// takes a copy of a template's OuterXml string at queue time, so later rewrites of the
			// template don't alter operations already queued.
			XmlDocument DigitalAssetsInfoXMLDoc=null;
			string SectionsInfoXML=null;
			XmlNodeList SectionNodeList=null;
			XmlNodeList DigitalAssetNodeList=null;
			XmlNode SecurityPolicyNode=null;
			XmlDocument BatchUpdateInputDoc=null;
			XmlNode ListViewFilterCriteriaNode=null;
			XmlNode MarkedAsDeletedNode=null;
			StringBuilder DigitalAssetIDListBuilderObj=null;
			XPathDocument XPObj=null;
			XPathNavigator Xnav=null;
			XPathNodeIterator XPNIObj=null;
			string Comma=null;
			XmlDocument RelXMLDoc=null;
			XmlNode AssemblyNode=null;
			XmlNode AssemblyIDNode=null;
			XmlNode ContainerTypeIDNode=null;
			XmlNode ContainsTypeIDNode=null;
			XmlNode RelTypeIDNode=null;
			XmlNode RelNameNode=null;
			XmlNode TypeNode=null;
			XmlNode ContainsIDNode=null;
			XmlNode ContainerIDNode=null;
			string RelXmlString=null;
			XmlNode RelTypeNode=null;
			ulong AssemblyID=0;
			XmlNode SectionOwnerNode=null;
			StringBuilder DeleteMessageStr=null;
			StringCollection FailedSecurityPolicyIDCollection=null;
			StringCollection PartiallyAccessibleSecurityPolicyIDCollection=null;
			XmlNode HasChildsNode=null;
			StringCollection CommonParentIDCollection=null;
			StringCollection FinalHasNoChildCollection=null;
			bool InheritenceStatusFlag=false;
			string SecurityPolicyID=null;
			StringCollection SuccessPolicyIDCollection=null;
			StringCollection FailedPolicyIDCollection=null;
			StringBuilder SectionFromDigitalAssetInfoLoadInputXMLBuilder=null;
			XmlNode SectionNode=null;
			XmlNode SectionUpdateSectionIDNode=null;
			XmlNode AssetCountInSectionNode=null;
			StringBuilder AssetCountInSectionValueBuilder=null;
			StringBuilder SectionInfoForRollUpBuilder=null;
			XmlNode BatchUpdateInputNode=null;
			XmlNode BatchUpdateInputFilterNode=null;
			XmlNode BatchUpdateInputFilterRelNode=null;
			XmlNode BatchUpdateInputFilterCriteriaNode=null;
			XmlNode BatchUpdateInputFilterCriteriaNode1=null;
			string DigitalAssetIDSeparator=null;
			string ParentAssetIDSeparator=null;
			StringBuilder DigitalAssetIDListInSectionBuilder=null;
			string SectionsInfoForRollUpXML=null;
			StringBuilder DigitalAssetIDList=null;
			StringBuilder EventDataXMLBuilder = null;
			string EventMessageStampXML = null;
			string RecycleBinID=null;
			
			try
			{
				// Every write in this method is only queued here: the associations, the section
				// updates and the batch update. They are sent together by the single Execute call
				// near the end, so a failure before that point leaves nothing written by this
				// queue.
				QMQueueObj=new OperationQueue(true);
				
				// These four collections cache per-policy outcomes across the section loop, so a
				// policy shared by many sections is usually evaluated once. Success holds policies
				// that passed without the inheritance flag. PartiallyAccessible holds policies
				// that passed with it set. FailedSecurity records failures seen when the owner is
				// the current user. FailedPolicy records failures from either branch.
				FailedSecurityPolicyIDCollection=new StringCollection();
				PartiallyAccessibleSecurityPolicyIDCollection=new StringCollection();
				FailedPolicyIDCollection=new StringCollection();
				SuccessPolicyIDCollection=new StringCollection();
				DeleteMessageStr=new StringBuilder();
				// strdict_AdditionalInfo is a member that is cleared and refilled before each
				// AppendError call. Each error therefore carries only its own section path and
				// asset or section name.
				strdict_AdditionalInfo = new StringDictionary();
				SectionFromDigitalAssetInfoLoadInputXMLBuilder=new StringBuilder();

				// OMIObj is a member. It is used here for the section search and replaced with a
				// fresh instance before the final Execute.
				OMIObj=new Welbeza.Framework.OMInterface(UserID,Language,TenantName);

				//Prepare the DigitalAsset id list
				AssetCountInSectionValueBuilder=new StringBuilder(100);
				SectionInfoForRollUpBuilder=new StringBuilder(1000);
				DigitalAssetIDListBuilderObj=new StringBuilder(1000);
				DigitalAssetIDListInSectionBuilder=new StringBuilder(1000);
				
				// The navigator is kept in Xnav because it is used twice: once for the ID list and
				// again for the RECYCLEBINID attribute on the root.
				XPObj=new XPathDocument(new System.IO.StringReader(DigitalAssetIDListXML));
				Xnav=XPObj.CreateNavigator();
				XPNIObj=Xnav.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");
				DigitalAssetIDList=new StringBuilder();
				// Wraps the IDs in parentheses so the string can serve as an IN value in the
				// search. For example, IDs 12 and 15 give "(12,15)", and input with no IDs gives
				// "()".
				DigitalAssetIDList.Append("(");
				foreach(XPathNavigator XnavObj in XPNIObj)
				{//:01
					// Comma starts as null, which AppendFormat writes as nothing, so the first ID
					// has no leading separator and every later one gets ",".
					DigitalAssetIDList.AppendFormat("{0}{1}",Comma,XnavObj.Value);
					Comma=",";
				}
				DigitalAssetIDList.Append(")");
				// GetAttribute returns an empty string when the attribute is absent, which is why
				// the fallback below tests with IsNullOrEmpty.
				RecycleBinID=Xnav.SelectSingleNode("DIGITALASSETCOLLECTION").GetAttribute("RECYCLEBINID","");
				// Searches for sections linked to any requested asset through SECTION_DIGITALASSET
				// where the link is not marked deleted. The search pulls each section's owner
				// USERID, its SECURITYPOLICYID and POLICYDETAILS, and its PATH. The ID list fills
				// {4} twice: once to pick the sections and once in the relationship filter, so
				// each section returns only the requested assets and not every asset it holds.
				// AUTHORIZATIONREQUIRED is FALSE, so delete permission is checked by this method
				// itself in the section loop.
				SectionFromDigitalAssetInfoLoadInputXMLBuilder.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
                                                        <FILTERLIST>
		                                                    <FILTER>
		                                                        <FILTERID>1</FILTERID>
		                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
		                                                        <OPERATOR>IN</OPERATOR>
		                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
		                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>      
                                                                <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>                                                              
	                                                        </FILTER>
                                                            <FILTER>
			                                                    <FILTERID>3</FILTERID>
			                                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
			                                                    <OPERATOR>EQUALTO</OPERATOR>
			                                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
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
					                                                <FIELDNAME>ISCHILD</FIELDNAME>
					                                                <ALIAS>ISCHILD</ALIAS>
				                                                </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>NAME</FIELDNAME>
					                                                <ALIAS>NAME</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <FILTERLIST>
				                                                <FILTER>
				                                                    <FILTERID>2</FILTERID>
				                                                    <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                    <OPERATOR>IN</OPERATOR>
				                                                    <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
			                                                    </FILTER>
                                                                <FILTER>
				                                                    <FILTERID>3</FILTERID>
				                                                    <EXPRESSION>MARKEDASDELETED</EXPRESSION>
				                                                    <OPERATOR>EQUALTO</OPERATOR>
				                                                    <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
				                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>                                                                    
			                                                    </FILTER>
		                                                    </FILTERLIST>
		                                                </RELATIONSHIP>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SECTIONID</FIELDNAME>
				                                                <ALIAS>SECTIONID</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>NAME</FIELDNAME>
				                                                <ALIAS>NAME</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>PATH</FIELDNAME>
				                                                <ALIAS>PATH</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>",TenantName,Language,UserID.ToString(),SessionID.ToString(),
                                                DigitalAssetIDList.ToString());
				
				SectionsInfoXML=null;
				//Load all the section details along with the defined securitypoicy and policydetails
				ErrorXML=OMIObj.GetHierarchialData(SectionFromDigitalAssetInfoLoadInputXMLBuilder.ToString(),ref SectionsInfoXML);
				// A failed section read aborts before anything has been queued.
				if(ErrorXML!=null)
				{//:1
					ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED",base.GetType().ToString(),"MarkDigitalAssetForDelete",null,ErrorXML);
					return ALEngineErrorObj.ErrorCollectionXML;
				}//:1

				// If recyclebin ID is not filled, get it from system configuration
				if(string.IsNullOrEmpty(RecycleBinID))
				{
					// The system-configured recycle bin is used only when the caller supplied
					// none; a lookup error is returned as is, not added to the error collection.
					ErrorXML=CommonFunctionsObj.GetRecycleBinID(ref RecycleBinID);
					if(!string.IsNullOrEmpty(ErrorXML))
						return ErrorXML;
				}

				//Form the relationship between the digitalasset and trashcan assembly input XML.
				ErrorXML=CommonFunctionsObj.getRelationshipByName("RECYCLEBIN_DIGITALASSET",out RelXmlString);
				if(ErrorXML==null)
				{
					RelXMLDoc=new XmlDocument();
					RelXMLDoc.LoadXml(RelXmlString);
					RelTypeNode=RelXMLDoc.SelectSingleNode("RELATIONSHIPTYPE");
					if(RelTypeNode!=null)
					{
						// The ASSEMBLY template is built once. CONTAINERID holds the recycle bin
						// ID. ASSEMBLYID and CONTAINSID are left empty here and filled for each
						// asset just before that asset's association is queued.
						AssemblyNode=RelXMLDoc.CreateElement("ASSEMBLY");
						AssemblyIDNode=RelXMLDoc.CreateElement("ASSEMBLYID");
						AssemblyNode.AppendChild(AssemblyIDNode);
						ContainerTypeIDNode=RelXMLDoc.CreateElement("CONTAINERTYPEID");
						ContainerTypeIDNode.InnerText=RelTypeNode.SelectSingleNode("CONTAINERTYPEID").InnerText;
						AssemblyNode.AppendChild(ContainerTypeIDNode);
						ContainsTypeIDNode=RelXMLDoc.CreateElement("CONTAINSTYPEID");
						ContainsTypeIDNode.InnerText=RelTypeNode.SelectSingleNode("CONTAINSTYPEID").InnerText;
						AssemblyNode.AppendChild(ContainsTypeIDNode);
						RelTypeIDNode=RelXMLDoc.CreateElement("RELATIONSHIPTYPEID");
						RelTypeIDNode.InnerText=RelTypeNode.SelectSingleNode("RELATIONSHIPTYPEID").InnerText;
						AssemblyNode.AppendChild(RelTypeIDNode);
						RelNameNode=RelXMLDoc.CreateElement("RELATIONSHIPTYPE");
						RelNameNode.InnerText=RelTypeNode.SelectSingleNode("RELATIONSHIPTYPE").InnerText;
						AssemblyNode.AppendChild(RelNameNode);

						TypeNode=RelXMLDoc.CreateElement("TYPE");
						TypeNode.InnerText="ENTITY";
						AssemblyNode.AppendChild(TypeNode);
						ContainsIDNode=RelXMLDoc.CreateElement("CONTAINSID");
						AssemblyNode.AppendChild(ContainsIDNode);
						ContainerIDNode=RelXMLDoc.CreateElement("CONTAINERID");
						ContainerIDNode.InnerText=RecycleBinID;
						AssemblyNode.AppendChild(ContainerIDNode);
					}
					else
					{
						// Without the relationship type no association can be formed, so the whole
						// request stops with this error.
						ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETRECYCLEBINRELATIONSHIPNOTFOUND",base.GetType().ToString(),"MarkDigitalAssetForDelete",null,null);
						return ALEngineErrorObj.ErrorCollectionXML;
					}
				}

				DigitalAssetsInfoXMLDoc=new XmlDocument();
				BatchUpdateInputDoc=new XmlDocument();

				//Prepare the XML Document for getting all the information of the all the sections
				DigitalAssetsInfoXMLDoc.LoadXml(SectionsInfoXML);
				SectionNodeList=DigitalAssetsInfoXMLDoc.SelectNodes("SECTIONCOLLECTION/SECTION");

				// Template for the DIGITALASSET batch update entity, filtered by DIGITALASSETID IN
				// an ID list. ForbidPartialBatchUpdate and AuthorizationRequired are set as
				// attributes on the entity. The filter's EXPRESSIONVALUE stays empty until after
				// the section loop.
				BatchUpdateInputNode=BatchUpdateInputDoc.CreateElement("DIGITALASSET");
				((XmlElement)BatchUpdateInputNode).SetAttribute("ForbidPartialBatchUpdate","true");
				((XmlElement)BatchUpdateInputNode).SetAttribute("AuthorizationRequired","TRUE");
				BatchUpdateInputFilterNode=BatchUpdateInputDoc.CreateElement("FILTERLIST");
				BatchUpdateInputFilterRelNode=BatchUpdateInputDoc.CreateElement("FILTER");
				BatchUpdateInputFilterNode.AppendChild(BatchUpdateInputFilterRelNode);
				BatchUpdateInputFilterCriteriaNode=BatchUpdateInputDoc.CreateElement("EXPRESSION");
				BatchUpdateInputFilterCriteriaNode.InnerText="DIGITALASSETID";
				BatchUpdateInputFilterRelNode.AppendChild(BatchUpdateInputFilterCriteriaNode);
				BatchUpdateInputFilterCriteriaNode=BatchUpdateInputDoc.CreateElement("OPERATOR");
				BatchUpdateInputFilterCriteriaNode.InnerText="IN";
				BatchUpdateInputFilterRelNode.AppendChild(BatchUpdateInputFilterCriteriaNode);
				BatchUpdateInputFilterCriteriaNode=BatchUpdateInputDoc.CreateElement("ISCASESENSITIVE");
				BatchUpdateInputFilterCriteriaNode.InnerText="NO";
				BatchUpdateInputFilterRelNode.AppendChild(BatchUpdateInputFilterCriteriaNode);
				// A reference to EXPRESSIONVALUE is kept in its own variable because its text is
				// rewritten twice after the loop: first to the marked asset IDs, then to the
				// parent IDs.
				BatchUpdateInputFilterCriteriaNode1=BatchUpdateInputDoc.CreateElement("EXPRESSIONVALUE");
				BatchUpdateInputFilterRelNode.AppendChild(BatchUpdateInputFilterCriteriaNode1);
				
				// MARKEDASDELETED=1 is the field change of the first batch entity; it is removed
				// again before the second, parent-only entity is snapshotted.
				MarkedAsDeletedNode=BatchUpdateInputDoc.CreateElement("MARKEDASDELETED");
				MarkedAsDeletedNode.InnerText="1";
				BatchUpdateInputNode.AppendChild(BatchUpdateInputFilterNode);
				BatchUpdateInputNode.AppendChild(MarkedAsDeletedNode);

				// Reusable SECTION update template flagged MODIFIED. SECTIONID and
				// ASSETCOUNTINSECTION are overwritten for each section that passes the permission
				// check.
				SectionNode=DigitalAssetsInfoXMLDoc.CreateElement("SECTION");
				((XmlElement)SectionNode).SetAttribute("MODIFIED","TRUE");
				SectionUpdateSectionIDNode=DigitalAssetsInfoXMLDoc.CreateElement("SECTIONID");
				AssetCountInSectionNode=DigitalAssetsInfoXMLDoc.CreateElement("ASSETCOUNTINSECTION");
				SectionNode.AppendChild(SectionUpdateSectionIDNode);
				SectionNode.AppendChild(AssetCountInSectionNode);
				
				// CommonParentIDCollection and FinalHasNoChildCollection are reset per section.
				// The parent ID list they feed, DigitalAssetIDListBuilderObj, accumulates across
				// all sections.
				CommonParentIDCollection=new StringCollection();
				FinalHasNoChildCollection=new StringCollection();
				DigitalAssetIDSeparator="";
				ParentAssetIDSeparator="";
				// The roll-up collection is opened before the loop and closed after it, so it is
				// well formed even when no section adds an entry.
				SectionInfoForRollUpBuilder.Append("<SECTIONCOLLECTION>");
				
				//Start looping the Section for validating the security policy.
				foreach(XmlNode SectionNodeObj in SectionNodeList)
				{
					// A section missing either its owner or its security policy is reported and
					// skipped, while the loop carries on with the remaining sections.
					SecurityPolicyNode=SectionNodeObj.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
					SectionOwnerNode=SectionNodeObj.SelectSingleNode("SECTION_OWNER/USER/USERID");

					if(SectionOwnerNode!=null)
					{
						if(SecurityPolicyNode!=null)
						{
							// The descendant axis collects every DIGITALASSET under the
							// relationship node. These are the requested, not-deleted assets the
							// search returned for this section.
							DigitalAssetNodeList=SectionNodeObj.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET");
							SecurityPolicyID=SecurityPolicyNode.SelectSingleNode("SECURITYPOLICYID").InnerText;

							// A policy already in SuccessPolicyIDCollection skips every check and
							// goes straight to queuing this section's assets.
							if(SuccessPolicyIDCollection.Contains(SecurityPolicyID)==false)
							{
								// The section owner's USERID text is compared with the current
								// user's ID as strings, and this choice selects which failure
								// cache is consulted.
								if(SectionOwnerNode.InnerText==UserID.ToString())
								{
									// In this owner branch, a policy already recorded as partially
									// accessible falls through to queuing without being checked
									// again.
									if(PartiallyAccessibleSecurityPolicyIDCollection.Contains(SecurityPolicyID)==false)
									{
										if(FailedSecurityPolicyIDCollection.Contains(SecurityPolicyID)==false)
										{
											// IsAccessAllowed is asked whether the section owner
											// holds DW_DELETE_PERMISSION under the policy details
											// XML. It also reports through the ref flag whether
											// the result came with inheritance.
											if(SectionObj.IsAccessAllowed(SectionOwnerNode.InnerText,SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml,"DW_DELETE_PERMISSION",ref InheritenceStatusFlag)==false)
											{
												foreach(XmlNode DigitalAssetNodeObj in DigitalAssetNodeList)
												{
													// One error is added per asset in the denied
													// section. The shared message builder is emptied
													// first so messages don't run together.
													DeleteMessageStr.Remove(0,DeleteMessageStr.Length);
													DeleteMessageStr.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed."
														,SectionNodeObj.SelectSingleNode("PATH").InnerText,DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText);
													CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText,DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText
														,DeleteMessageStr.ToString());
													strdict_AdditionalInfo.Clear();
													strdict_AdditionalInfo.Add("DIGITALASSETNAME",DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText);
													strdict_AdditionalInfo.Add("SECTIONPATH",SectionNodeObj.SelectSingleNode("PATH").InnerText);
													ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED",base.GetType().ToString(),"MarkDigitalAssetForDelete",CommonFunctionsObj.ExtraInformationNode,strdict_AdditionalInfo,null,null);
												}
												// A failure here goes into both failure caches, so
												// later sections with this policy are rejected
												// without a check in either branch.
												if(FailedPolicyIDCollection.Contains(SecurityPolicyID)==false)
												{
													FailedPolicyIDCollection.Add(SecurityPolicyID);
												}
												if(FailedSecurityPolicyIDCollection.Contains(SecurityPolicyID)==false)
												{
													FailedSecurityPolicyIDCollection.Add(SecurityPolicyID);
												}
												// continue skips the preparation region, so nothing
												// is queued or counted for this section's assets.
												continue;
											}
											// With the inheritance flag set the policy is cached
											// as partially accessible, otherwise as a full
											// success. For example, if policy 7 passes without the
											// flag, every later section using policy 7 hits the
											// check at the top and skips straight to queuing.
											if (InheritenceStatusFlag)
											{
												if (PartiallyAccessibleSecurityPolicyIDCollection.Contains(SecurityPolicyID)==false)
												{
													PartiallyAccessibleSecurityPolicyIDCollection.Add(SecurityPolicyID);
												}
											}
											else if (SuccessPolicyIDCollection.Contains(SecurityPolicyID)==false)
											{
												SuccessPolicyIDCollection.Add(SecurityPolicyID);
											}
										}
										else
										{
											// The policy already failed for an owner-user section,
											// so these assets are reported as denied without
											// calling IsAccessAllowed again.
											foreach(XmlNode DigitalAssetNodeObj in DigitalAssetNodeList)
											{
												DeleteMessageStr.Remove(0,DeleteMessageStr.Length);
												DeleteMessageStr.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed."
													,SectionNodeObj.SelectSingleNode("PATH").InnerText,DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText);
												CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText,DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText
													,DeleteMessageStr.ToString());
												strdict_AdditionalInfo.Clear();
												strdict_AdditionalInfo.Add("DIGITALASSETNAME",DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText);
												strdict_AdditionalInfo.Add("SECTIONPATH",SectionNodeObj.SelectSingleNode("PATH").InnerText);
												ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED",base.GetType().ToString(),"MarkDigitalAssetForDelete",CommonFunctionsObj.ExtraInformationNode,strdict_AdditionalInfo,null,null);
											}
											continue;
										}
									}
								}
								else if(FailedPolicyIDCollection.Contains(SecurityPolicyID)==false)
								{
									// Owner differs from the current user. This branch consults
									// only FailedPolicyIDCollection, so a policy cached as
									// partially accessible is checked again here for each section
									// that uses it. As in the other branch, the section owner's ID
									// is the one passed to IsAccessAllowed.
									if(SectionObj.IsAccessAllowed(SectionOwnerNode.InnerText,SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml,"DW_DELETE_PERMISSION",ref InheritenceStatusFlag)==false)
									{
										foreach(XmlNode DigitalAssetNodeObj in DigitalAssetNodeList)
										{
											DeleteMessageStr.Remove(0,DeleteMessageStr.Length);
											DeleteMessageStr.AppendFormat("User does not have delete access on Section : {0} DigitalAsset: {1} deletion failed."
												,SectionNodeObj.SelectSingleNode("PATH").InnerText,DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText);
											CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText,DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText
												,DeleteMessageStr.ToString());
											strdict_AdditionalInfo.Clear();
											strdict_AdditionalInfo.Add("DIGITALASSETNAME",DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText);
											strdict_AdditionalInfo.Add("SECTIONPATH",SectionNodeObj.SelectSingleNode("PATH").InnerText);
											ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED",base.GetType().ToString(),"MarkDigitalAssetForDelete",CommonFunctionsObj.ExtraInformationNode,strdict_AdditionalInfo,null,null);
										}
										// Only FailedPolicyIDCollection is updated here. A later
										// section with the same policy whose owner is the current
										// user is therefore still evaluated in its own branch.
										if(FailedPolicyIDCollection.Contains(SecurityPolicyID)==false)
										{
											FailedPolicyIDCollection.Add(SecurityPolicyID);
										}
										continue;
									}
									if (InheritenceStatusFlag)
									{
										if (PartiallyAccessibleSecurityPolicyIDCollection.Contains(SecurityPolicyID)==false)
										{
											PartiallyAccessibleSecurityPolicyIDCollection.Add(SecurityPolicyID);
										}
									}
									else if (SuccessPolicyIDCollection.Contains(SecurityPolicyID)==false)
									{
										SuccessPolicyIDCollection.Add(SecurityPolicyID);
									}
								}
								else
								{
									// The policy already failed in this branch. Note that this
									// message names the asset by its DIGITALASSETID, where the
									// other denial messages use its NAME.
									foreach(XmlNode DigitalAssetNodeObj in DigitalAssetNodeList)
									{
										DeleteMessageStr.Remove(0,DeleteMessageStr.Length);
										DeleteMessageStr.AppendFormat("DigitalAsset Deletion failed.Source Section : {0} DigitalAsset: {1}"
											,SectionNodeObj.SelectSingleNode("PATH").InnerText,DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText);
										CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText,DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText
											,DeleteMessageStr.ToString());
										strdict_AdditionalInfo.Clear();
										strdict_AdditionalInfo.Add("DIGITALASSETNAME",DigitalAssetNodeObj.SelectSingleNode("NAME").InnerText);
										strdict_AdditionalInfo.Add("SECTIONPATH",SectionNodeObj.SelectSingleNode("PATH").InnerText);
										ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETE_DELETEACCESSDENIED",base.GetType().ToString(),"MarkDigitalAssetForDelete",CommonFunctionsObj.ExtraInformationNode,strdict_AdditionalInfo,null,null);
									}
									continue;
								}
							}
				
							#region "Prepare all the Digital Asset ID list"

							// Prepare all DAs and Child DAs from this Section
							if(SectionNodeObj.SelectNodes("SECTION_DIGITALASSET/descendant::DIGITALASSET[ISCHILD=1]")!=null)
							{
								// Both collections are emptied per section.
								// CommonParentIDCollection is then filled with every asset ID in
								// the section, not only the children, before
								// GetParentIncaseLastChild consults it.
								CommonParentIDCollection.Clear();
								FinalHasNoChildCollection.Clear();
								
								foreach(XmlNode CommonParentNode in DigitalAssetNodeList)
								{
									CommonParentIDCollection.Add(CommonParentNode.SelectSingleNode("DIGITALASSETID").InnerText);
								}
							}

							foreach(XmlNode DigitalAssetNodeObj in DigitalAssetNodeList)
							{
								// DigitalAssetIDSeparator serves only as the separator. It is empty
								// before the first asset and "," afterwards, and it is also the
								// test at the roll-up step for whether any asset was queued at
								// all.
								DigitalAssetIDListInSectionBuilder.AppendFormat("{0}{1}",DigitalAssetIDSeparator,DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText);
								DigitalAssetIDSeparator=",";
								
								// Associate the DigitalAsset with the recycle bin
								UniqueID.Read(ref AssemblyID);

								// Each association gets a fresh ID from UniqueID.Read as
								// ASSEMBLYID, with CONTAINSID set to the current asset. For
								// example, assets 12 and 15 yield two ASSOCIATEINSTANCE operations
								// that share the same CONTAINERID.
								AssemblyNode.SelectSingleNode("ASSEMBLYID").InnerText=AssemblyID.ToString();
								AssemblyNode.SelectSingleNode("CONTAINSID").InnerText=DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText;
								OperObj=new Operation("RELATION","ASSOCIATEINSTANCE");
								OperObj.AddParameter("INPUTXML",AssemblyNode.OuterXml);
								QMQueueObj.AddOperation(OperObj);
								// Only assets whose ISCHILD text is 1 are passed to
								// GetParentIncaseLastChild. It receives the section's ID list and
								// adds to FinalHasNoChildCollection through the ref parameter.
								if (DigitalAssetNodeObj.SelectSingleNode("ISCHILD[text()=1]")!= null)
								{
									GetParentIncaseLastChild(DigitalAssetNodeObj.SelectSingleNode("DIGITALASSETID").InnerText,CommonParentIDCollection,ref FinalHasNoChildCollection);
								}
							}
							// Collect the parent DAIDs which have no more children
							if (FinalHasNoChildCollection.Count>0)
							{
								// IDs left in FinalHasNoChildCollection for this section are
								// appended to the cross-section parent list. Nothing here removes
								// duplicates between sections.
								foreach(string LastChildIDValue in FinalHasNoChildCollection)
								{
									// ParentAssetIDSeparator is the separator for the parent ID
									// list. It is non-empty only once some
									// parent has lost its last child, and the HASCHILDS update
									// depends on that.
									DigitalAssetIDListBuilderObj.AppendFormat("{0}{1}",ParentAssetIDSeparator,LastChildIDValue);
									ParentAssetIDSeparator=",";
								}
							}
							AssetCountInSectionValueBuilder.Remove(0, AssetCountInSectionValueBuilder.Length);
							// Builds the count expression for the section update. For example, 3
							// assets in the section give "ASSETCOUNTINSECTION-3".
							AssetCountInSectionValueBuilder.AppendFormat("ASSETCOUNTINSECTION-{0}",DigitalAssetNodeList.Count);
							
							// Decrement No of DigitalAssets in the section.
							SectionUpdateSectionIDNode.InnerText=SectionNodeObj.SelectSingleNode("SECTIONID").InnerText;
							// The section template receives this section's ID and decrement
							// expression, and its OuterXml is queued as one ENTITY UPDATE per
							// section.
							AssetCountInSectionNode.InnerText=AssetCountInSectionValueBuilder.ToString();
							OperObj=new Operation("ENTITY","UPDATE");
							OperObj.AddParameter("INPUTXML",SectionNode.OuterXml);
							QMQueueObj.AddOperation(OperObj);
							// Adds a DECREMENT entry for the roll-up, keyed by the section PATH
							// after TrimAndReplaceSpecialChars. For example, a path holding 3 of
							// the assets gives VALUE 3.
							SectionInfoForRollUpBuilder.AppendFormat(@"<SECTION>                                                            
                                                            <PATH>{0}</PATH>
                                                            <VALUE>{1}</VALUE>
                                                            <OPERATIONTYPE>DECREMENT</OPERATIONTYPE>
                                                         </SECTION>",Welbeza.ALCommon.TrimAndReplaceSpecialChars(SectionNodeObj.SelectSingleNode("PATH").InnerText)
                                                         ,DigitalAssetNodeList.Count);

							#endregion
						}
						else
						{
							// A section with an owner but no security policy cannot be checked, so
							// it is reported and its assets are left untouched.
							CommonFunctionsObj.FormExtraInformationNode(SectionNodeObj.SelectSingleNode("SECTIONID").InnerText,SectionNodeObj.SelectSingleNode("NAME").InnerText
								,SectionNodeObj.SelectSingleNode("PATH").InnerText);
							strdict_AdditionalInfo.Clear();
							strdict_AdditionalInfo.Add("SECTIONNAME",SectionNodeObj.SelectSingleNode("NAME").InnerText);
							strdict_AdditionalInfo.Add("SECTIONPATH",SectionNodeObj.SelectSingleNode("PATH").InnerText);
							ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND",base.GetType().ToString(),"MarkDigitalAssetForDelete",CommonFunctionsObj.ExtraInformationNode,strdict_AdditionalInfo,null,null);
						}
					}
					else
					{
						// A section without an owner is reported and skipped before any policy
						// handling.
						CommonFunctionsObj.FormExtraInformationNode(SectionNodeObj.SelectSingleNode("SECTIONID").InnerText,SectionNodeObj.SelectSingleNode("NAME").InnerText
							,SectionNodeObj.SelectSingleNode("PATH").InnerText);
						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("SECTIONNAME",SectionNodeObj.SelectSingleNode("NAME").InnerText);
						strdict_AdditionalInfo.Add("SECTIONPATH",SectionNodeObj.SelectSingleNode("PATH").InnerText);
						ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND",base.GetType().ToString(),"MarkDigitalAssetForDelete",CommonFunctionsObj.ExtraInformationNode,strdict_AdditionalInfo,null,null);
					}
				}
				// Closing tag completes the roll-up XML, whether or not any section contributed an
				// entry.
				SectionInfoForRollUpBuilder.Append("</SECTIONCOLLECTION>");
				// Do asset count roll up
				if(string.IsNullOrEmpty(DigitalAssetIDSeparator)==false)
				{//:08
					// The roll-up and batch update run only if at least one asset was queued.
					// PrepareXmlForAssetCountRollUp turns the DECREMENT entries into the batch
					// input XML that the entity nodes are then added to.
					ErrorXML=SectionObj.PrepareXmlForAssetCountRollUp(SectionInfoForRollUpBuilder.ToString(),ref SectionsInfoForRollUpXML);
					if(string.IsNullOrEmpty(ErrorXML)==false)
					{
						ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASDELETEDFAILED",base.GetType().ToString(),"MarkDigitalAssetForDelete",null,ErrorXML);
						return ALEngineErrorObj.ErrorCollectionXML;
					}
					
					// Mark as Deleted in the batch update input
					AssetCountInSectionValueBuilder.Remove(0,AssetCountInSectionValueBuilder.Length);
					// The filter uses only IDs from sections that passed the check, not the
					// caller's full list, so denied assets are not marked. For example, if only 12
					// and 15 passed, the value is "(12,15)".
					AssetCountInSectionValueBuilder.AppendFormat("({0})",DigitalAssetIDListInSectionBuilder.ToString());
					BatchUpdateInputFilterCriteriaNode1.InnerText=AssetCountInSectionValueBuilder.ToString();
					
					// The entity is added while it still carries MARKEDASDELETED=1. This must
					// happen before the node is changed for the parent update below.
					CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref SectionsInfoForRollUpXML,BatchUpdateInputNode.OuterXml);
					
					if(string.IsNullOrEmpty(ParentAssetIDSeparator)==false)
					{//:09
						// The same node is reused for the parents: HASCHILDS=0 is added,
						// MARKEDASDELETED is dropped and the filter is switched to the parent IDs,
						// such as "(40)". A second entity is then added to the batch input.
						HasChildsNode=BatchUpdateInputDoc.CreateElement("HASCHILDS");
						HasChildsNode.InnerText="0";
						BatchUpdateInputNode.AppendChild(HasChildsNode);
						BatchUpdateInputNode.RemoveChild(MarkedAsDeletedNode);
						AssetCountInSectionValueBuilder.Remove(0,AssetCountInSectionValueBuilder.Length);
						AssetCountInSectionValueBuilder.AppendFormat("({0})",DigitalAssetIDListBuilderObj.ToString());
						BatchUpdateInputFilterCriteriaNode1.InnerText=AssetCountInSectionValueBuilder.ToString();
						CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref SectionsInfoForRollUpXML,BatchUpdateInputNode.OuterXml);
					}//:09
					
					// The batch update is queued after all associations and section updates, so it
					// runs last in the queue.
					OperObj=new Operation("ENTITY","BATCHUPDATE");
					OperObj.AddParameter("INPUTXML",SectionsInfoForRollUpXML);
					QMQueueObj.AddOperation(OperObj);
					
				}//:08

				// The whole queue is sent in one Execute call. On failure the event below is not
				// stamped and the error collection is returned.
				OperationXML=QMQueueObj.Xml;
				OMIObj=new Welbeza.Framework.OMInterface(UserID,Language,TenantName);
				ErrorXML=OMIObj.Execute(ref OperationXML);
				if(ErrorXML!=null)
				{//:010
					ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASDELETEDFAILED",base.GetType().ToString(),"MarkDigitalAssetForDelete",null,ErrorXML);
					return ALEngineErrorObj.ErrorCollectionXML;
				}//:010

                // The event is stamped only when some asset was processed. For example, the data
                // becomes <DIGITALASSETID>12,15</DIGITALASSETID>, a comma list without
                // parentheses.
                if (DigitalAssetIDListInSectionBuilder.Length > 0)
                {//:011
                    #region "Stamp Event"

                    EventMessageEngine EventMessageEngineObj = null;
                    StringBuilder EventInfoXMLBuilder = null;

                    EventInfoXMLBuilder = new StringBuilder(20);
                    EventInfoXMLBuilder.Append("<EVENT TYPE='DELETEASSETS' />");

                    EventDataXMLBuilder = new StringBuilder(16);
                    EventDataXMLBuilder.Append("<DIGITALASSETID>");
                    EventDataXMLBuilder.Append(DigitalAssetIDListInSectionBuilder.ToString());
                    EventDataXMLBuilder.Append("</DIGITALASSETID>");

                    EventMessageEngineObj = new EventMessageEngine(SessionID, UserID, Language, TenantName);

                    // The event is stamped under the DAM area with type DELETEASSETS, and its
                    // result XML goes into EventMessageStampXML.
                    ErrorXML = EventMessageEngineObj.StampEvent("DAM"
                                                                , "DELETEASSETS"
                                                                , EventInfoXMLBuilder.ToString()
                                                                , EventDataXMLBuilder.ToString()
                                                                , ref EventMessageStampXML);

                    #endregion
                }//:011
			}
			catch(Exception ex)
			{
				// Any exception from the try block ends up here. That includes a
				// NullReferenceException from SelectSingleNode finding no node before InnerText is
				// read. The exception is added to the error collection, logged as exception XML,
				// and that collection is returned.
				ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_MARKASDELETEDFAILED",base.GetType().ToString(),"MarkDigitalAssetForDelete",ex,null);
				string tmpstr=null;
				tmpstr=ALEngineError.PrepareExceptionXML(ex);
				ExceptionTracing.LogError(TenantName,tmpstr);
				return ALEngineErrorObj.ErrorCollectionXML;
			}
			// A normal finish still returns the error collection, which may hold per-section
			// denial, missing-owner or missing-policy errors alongside the assets that were
			// marked.
			return ALEngineErrorObj.ErrorCollectionXML;
		}
	}
}
