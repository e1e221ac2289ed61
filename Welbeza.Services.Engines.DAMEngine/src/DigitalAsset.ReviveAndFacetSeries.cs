/*
 * Revives expired digital assets, moves every asset matched by a facet-series filter to permanent
 * deletion, and rewrites one asset's facet data from an input document. ReviveAssets validates
 * expiry dates and groups asset IDs by expiry date in an audit document. It then resolves each
 * asset's section and keeps only assets in sections the user may edit, unless the user is an
 * administrator. Finally it runs one batch update through the operation queue and optionally
 * stamps an audit entry. Errors gather in ALEngineErrorObj, and its ErrorCollectionXML is the
 * usual return value. OverwriteOldFacetsWithNewInformation only queues operations on the caller's
 * queue; it executes nothing itself.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Specialized ;
using System.Text ;

using Welbeza;
using Welbeza.Diagnostic;

using Welbeza.Framework ;
using Welbeza.Services.Engines.NotificationEngine ;
using Welbeza.Services.Engines.AuditsEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
	/// <summary>
	/// This class provides the services(Methods) on assets
	/// </summary>
	public partial class DigitalAsset : ALBaseEngine
    {
		/// <summary>
		/// Takes a DIGITALASSETCOLLECTION document and returns ALEngineErrorObj.ErrorCollectionXML,
		/// both on success and on failure. An asset with a bad date or in a section the user cannot
		/// edit adds an error entry and is skipped. The other assets are still revived. Lookup,
		/// execute and audit failures return at once.
		/// </summary>
		public string ReviveAssets(string DigitalAssetCollectionXML)
		{
			//-------Variable decalaration

			XPathDocument xpathDigitalAssetCollectionDoc = null;
			XPathNavigator xpathDigitalAssetCollection = null;

			// Comma-separated IDs of the assets that pass the expiry check, for example "12,15";
			// it is the input to the section lookup.
			StringBuilder strDigitalAssetIDCollection = null;

			string OverallSectionCollectionXML = null;

			XPathDocument xpathSectionCollectionDoc = null;
			XPathNavigator xpathSectionCollection = null;
			XPathNodeIterator xpathSectionIterator = null;

			XPathDocument xpathDoc_SectionSecurityPolicies = null;
			XPathNavigator xpathSectionSecurityPolicies = null;
			string OverallSecurityPolicies = null;

			string strSectionID = null;
			XPathNavigator xpathSecurityPolicyID = null;
			XPathNavigator xpathOwnerID = null;

			StringCollection sc_userActivePrivileges = null;
			StringCollection sc_CurrentSiDataSecurityRoleIDs = null;
			StringCollection sc_CurrentSiAdminRoleIDs = null;
			StringCollection sc_ActiveAdminRoleIDs = null;

			StringBuilder sbErrorMsg = null;
			string lstr_AssetIDSeparator = null;

			Section sectionElement = null;

			StringBuilder strTemp = null;

			//-------------------------


			string OverallRevivedDigitalAssetProperties = null;
			XPathNodeIterator xpathRelationshipType = null;

			// Relationship fragment handed to processAssetsForRevival for every section; it stays
			// empty when the REVIVEDBY relationship lookup returns an error.
			StringBuilder strEntityCollection = new StringBuilder(100);

			bool isAuditsEnabled =false;

            //---[Start : AuditTrail Enhancements]---
            StringBuilder strSessionInfo = null;
            XmlDocument xDoc_AuditLog = null;
            //---[End : AuditTrail Enhancements]---


			try
			{
				//Parse the DigitalAsset XML
				xpathDigitalAssetCollectionDoc = new XPathDocument(new System.IO.StringReader(DigitalAssetCollectionXML));
				xpathDigitalAssetCollection = xpathDigitalAssetCollectionDoc.CreateNavigator();

				strDigitalAssetIDCollection = new StringBuilder(100);



				// A new OMInterface and a new OperationQueue are created on every call, so nothing
				// queued by an earlier call is carried into this one.
				OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

				sc_userActivePrivileges = new StringCollection();
				sc_CurrentSiDataSecurityRoleIDs = new StringCollection();
				sc_ActiveAdminRoleIDs = new StringCollection();
				sc_CurrentSiAdminRoleIDs = new StringCollection();
				sbErrorMsg = new StringBuilder(50);
				sectionElement = new Section(UserID, Language, TenantName);

				QMQueueObj = new OperationQueue(true);

				strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();
				
				strTemp = new StringBuilder(50);
				xDoc_AuditLog = new XmlDocument();

				strSessionInfo = new StringBuilder(1000);


				// Filled by processAssetsForRevival with the IDs it actually revived; only these
				// IDs reach the batch update below.
				StringCollection strCol_RevivedAssetIDCollection = new StringCollection();

				// With no DIGITALASSETID in the input, the ID list stays empty, the block below is
				// skipped and the call returns the current error collection.
				if(xpathDigitalAssetCollection.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID")!= null)
				{
					XPathNavigator xpthExpiryDate_COMMON = xpathDigitalAssetCollection.SelectSingleNode("DIGITALASSETCOLLECTION/EXPIRYDATE");

					// The shared date counts as valid only when it is present, not empty and not
					// over; a missing shared date makes every asset without its own date invalid.
					bool bISExpiryDateValid = true;
					if( (xpthExpiryDate_COMMON != null) && (!String.IsNullOrEmpty(xpthExpiryDate_COMMON.InnerXml)) )
					{
						if(CommonFunctions.IsExpiryDateOver(xpthExpiryDate_COMMON))
						{
							bISExpiryDateValid = false;
						}
					}
					else
						bISExpiryDateValid = false;

					// Root of the audit document, which later also drives the batch update; the
					// shared revival reason is copied into it once.
					xDoc_AuditLog = new XmlDocument();
					XmlElement xNode_DigitalAssetCollection = xDoc_AuditLog.CreateElement("DIGITALASSETCOLLECTION");
                    xDoc_AuditLog.AppendChild(xNode_DigitalAssetCollection);

					XPathNavigator xpth_ReasonForAssetRevival_COMMON = xpathDigitalAssetCollection.SelectSingleNode("DIGITALASSETCOLLECTION/REASONFORASSETREVIVAL");
					if(xpth_ReasonForAssetRevival_COMMON != null)
					{
						XmlNode xNode_ReasonForAssetRevival_COMMON = xDoc_AuditLog.CreateNode(XmlNodeType.Element,"REASONFORASSETREVIVAL","");
						// InnerXml parses its value as markup; the text is first passed through
						// TrimAndReplaceSpecialChars.
						xNode_ReasonForAssetRevival_COMMON.InnerXml = Welbeza.ALCommon.TrimAndReplaceSpecialChars(xpth_ReasonForAssetRevival_COMMON.Value);
						xNode_DigitalAssetCollection.AppendChild(xNode_ReasonForAssetRevival_COMMON);
					}

					string lstrDelimiter = "";

					foreach(XPathNavigator xpthDigitalAssetIDNavigator in xpathDigitalAssetCollection.Select("DIGITALASSETCOLLECTION/DIGITALASSET"))
					{
						bool bIsThisExpiredAsset = false;
						// Every DIGITALASSET element needs a DIGITALASSETID child; a missing one
						// throws, which ends the whole call in the catch below.
						string xstrDigitalAssetID = xpthDigitalAssetIDNavigator.SelectSingleNode("DIGITALASSETID").Value;

						XPathNavigator xpthReasonForAssetRevival_PER_ASSET = xpthDigitalAssetIDNavigator.SelectSingleNode("REASONFORASSETREVIVAL");
						XPathNavigator xpthExpiryDate_PER_ASSET = xpthDigitalAssetIDNavigator.SelectSingleNode("EXPIRYDATE");

						// A non-empty per-asset date takes priority over the shared one. For
						// example, with no shared date, an asset dated in the future is kept,
						// while an asset with no date of its own is rejected as expired.
						if((xpthExpiryDate_PER_ASSET != null) && (!String.IsNullOrEmpty(xpthExpiryDate_PER_ASSET.InnerXml)))
						{
							if(CommonFunctions.IsExpiryDateOver(xpthExpiryDate_PER_ASSET))
							{
								bIsThisExpiredAsset = true;
							}
						}
						else if(!bISExpiryDateValid)
						{
							bIsThisExpiredAsset = true;
						}

						if( bIsThisExpiredAsset )
						{
							strTemp.Remove(0, strTemp.Length);
							strTemp.AppendFormat("Expiry date specified for Digital Asset in not valid");
							CommonFunctionsObj.FormExtraInformationNode(xstrDigitalAssetID, "", strTemp.ToString());
							ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSRT_INVALIDEXPIRYDATE", GetType().ToString(), "ReviveAssets", CommonFunctionsObj.ExtraInformationNode, null, null, ErrorXML);
							// The rejected asset is left out of both the ID list and the audit
							// document, so no later step sees it.
							continue;
						}


						strDigitalAssetIDCollection.AppendFormat("{0}{1}", lstrDelimiter, xstrDigitalAssetID );

						// The first ID goes in with an empty delimiter and every later one with a
						// comma, so the list never begins with a comma.
						lstrDelimiter = ",";

						// Only an absent per-asset node falls back to the shared date; an empty
						// per-asset node is passed on as it is.
						if( xpthExpiryDate_PER_ASSET == null)
							xpthExpiryDate_PER_ASSET = xpthExpiryDate_COMMON;

						// The batch update below reads DIGITALASSET groups, each with an
						// EXPIRYDATE and DIGITALASSETID children, from this audit document, so
						// this call is what fills those groups.
						updateAssetCollectionXMLForCommonExpiryDate(xpthExpiryDate_PER_ASSET,xpthReasonForAssetRevival_PER_ASSET, xstrDigitalAssetID, ref xDoc_AuditLog);
					}
				}

				if(  strDigitalAssetIDCollection.Length > 0)
				{

					// Read once here; the same flag decides whether processAssetsForRevival
					// gathers session info and whether an audit entry is stamped at the end.
					isAuditsEnabled = CommonFunctionsObj.IsAuditsEnabled();

					ErrorXML = CommonFunctionsObj.getRelationshipByName("DIGITALASSET_REVIVEDBY",out OverallRevivedDigitalAssetProperties);
					if(ErrorXML == null)
					{
						//Prepare xml fragment to create the relationship information
						XPathDocument xpathRevivedPropDoc  = new XPathDocument (new System.IO.StringReader(OverallRevivedDigitalAssetProperties));
						XPathNavigator xpathRevivedRelationshipNavigator  = xpathRevivedPropDoc.CreateNavigator();
	
						xpathRelationshipType = xpathRevivedRelationshipNavigator.Select("RELATIONSHIPTYPE") ;
	
						if(xpathRelationshipType  !=  null)
						{
							// ASSEMBLYID and CONTAINERID stay as literal $...$ placeholders here.
							// The type IDs come from the REVIVEDBY relationship, and the current
							// user is the contained entity.
							strEntityCollection.AppendFormat(@"<ASSEMBLY>
                                        <ASSEMBLYID>$ASSEMBLYID$</ASSEMBLYID>
                                        <CONTAINERTYPEID>{0}</CONTAINERTYPEID>
                                        <CONTAINSTYPEID>{1}</CONTAINSTYPEID>
                                        <RELATIONSHIPTYPEID>{2}</RELATIONSHIPTYPEID>
                                        <RELATIONSHIPTYPE>{3}</RELATIONSHIPTYPE>
                                        <TYPE>ENTITY</TYPE>
                                        <CONTAINSID>{4}</CONTAINSID>
                                        <CONTAINERID>$CONTAINERID$</CONTAINERID>
                                    </ASSEMBLY>", xpathRelationshipType.Current.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID").InnerXml,
							xpathRelationshipType.Current.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID").InnerXml,
							xpathRelationshipType.Current.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID").InnerXml,
							xpathRelationshipType.Current.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE").InnerXml,
                            UserID);       

						}
						else
						{
							ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSET_REVIVEDBYRELATIONSHIPNOTFOUND", GetType().ToString(), "MarkDigitalAssetAsExpired",null, null) ;
								return ALEngineErrorObj.ErrorCollectionXML ;
						  
						}
					}
                    //#2217 - Start
					ErrorXML = getSectionfromDigitalAssetIDList(strDigitalAssetIDCollection.ToString(),ref OverallSectionCollectionXML) ;
					if( !String.IsNullOrEmpty( ErrorXML) )
						return ErrorXML ;
                    //#2217 - End
					xpathSectionCollectionDoc = new XPathDocument( new System.IO.StringReader(OverallSectionCollectionXML));
					xpathSectionCollection = xpathSectionCollectionDoc.CreateNavigator();
					xpathSectionIterator = xpathSectionCollection.Select("SECTIONCOLLECTION/SECTION");

                    //---Start: User Enhancement----
					bool bUserIsAdminOrBelongsToAdminGroup = false;

					// Administrators skip the per-section security policy checks and have every
					// section processed.
					ErrorXML = CommonFunctionsObj.CheckWhetherUserIsAdminOrBelongsToAdministratorGroup(ref bUserIsAdminOrBelongsToAdminGroup);

					if(!String.IsNullOrEmpty(ErrorXML))
					{
						return ErrorXML;
					}
					if(!bUserIsAdminOrBelongsToAdminGroup)
					{
                        //---End: User Enhancement----                    
						ErrorXML = getSecurityPolicyDetails(xpathSectionCollection, ref OverallSecurityPolicies);
						if( !String.IsNullOrEmpty( ErrorXML) )
							return ErrorXML ;

						xpathDoc_SectionSecurityPolicies = new XPathDocument(new System.IO.StringReader(OverallSecurityPolicies));
						xpathSectionSecurityPolicies = xpathDoc_SectionSecurityPolicies.CreateNavigator();

						strDigitalAssetIDCollection.Remove(0, strDigitalAssetIDCollection.Length);

						foreach(XPathNavigator xpthNavSection in xpathSectionIterator)
						{
							strSectionID = xpthNavSection.SelectSingleNode("SECTIONID").Value;
							xpathSecurityPolicyID = xpthNavSection.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID") ;
							xpathOwnerID = xpthNavSection.SelectSingleNode("SECTION_OWNER/USER/USERID");

							// A section without an owner is skipped silently, so its assets get
							// neither revived nor reported.
							if(xpathOwnerID != null)
							{
								if( xpathSecurityPolicyID != null )
								{
								
									// Needs edit permission on the section. The same four
									// privilege and role collections are passed for every section
									// in the loop.
									if( ! sectionElement.IsAccessAllowed(xpathSectionSecurityPolicies, strSectionID, xpathOwnerID.Value, "DW_EDITSI_PERMISSION", xpathSecurityPolicyID.Value, sc_userActivePrivileges, sc_CurrentSiAdminRoleIDs, sc_ActiveAdminRoleIDs, sc_CurrentSiDataSecurityRoleIDs) )
									{
										strTemp.Remove(0, strTemp.Length);
										strTemp.AppendFormat("User does not have edit access on Section: {0} Path: {1}", xpthNavSection.SelectSingleNode("NAME").Value, xpthNavSection.SelectSingleNode("PATH").Value);

										// Each asset in a denied section gets its own error entry
										// carrying the section name and path.
										foreach(XPathNavigator xpthDANav in xpthNavSection.Select("SECTION_DIGITALASSET/DIGITALASSET"))
										{
											CommonFunctionsObj.FormExtraInformationNode(xpthDANav.SelectSingleNode("DIGITALASSETID").Value, xpthDANav.SelectSingleNode("NAME").Value, strTemp.ToString()); 
											// StringDictionary.Add throws on a duplicate key, so
											// the dictionary is cleared before the two keys are
											// added again for each asset.
											strdict_AdditionalInfo.Clear();
											strdict_AdditionalInfo.Add("SECTIONNAME", xpthNavSection.SelectSingleNode("NAME").Value);
											strdict_AdditionalInfo.Add("SECTIONPATH", xpthNavSection.SelectSingleNode("PATH").Value);
											ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_REVIVE_EDITACCESSDENIED", GetType().ToString(), "ReviveAssets", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, ErrorXML);
										}
										continue;
									}
									else
									{
										processAssetsForRevival(ref QMQueueObj, strEntityCollection.ToString(), xpthNavSection, xDoc_AuditLog, ref strSessionInfo, isAuditsEnabled, strCol_RevivedAssetIDCollection);
									}
								}
								else
								{
									// An owned section with no security policy is reported, and
									// its assets are not processed; the loop goes on with the next
									// section.
									ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", GetType().ToString(), "ReviveAssets", null, null) ;
								}
							}
						}
                        //---Start: User Enhancement----
					}
					else
					{
						// Takes a fresh iterator over the same sections before processing every
						// one of them without access checks.
						xpathSectionIterator = xpathSectionCollection.Select("SECTIONCOLLECTION/SECTION");

						foreach(XPathNavigator xpthNavSection in xpathSectionIterator)
						{
							processAssetsForRevival(ref QMQueueObj, strEntityCollection.ToString(), xpthNavSection, xDoc_AuditLog, ref strSessionInfo, isAuditsEnabled, strCol_RevivedAssetIDCollection);
						}
					}
                    //---End: User Enhancement----
					if( strCol_RevivedAssetIDCollection.Count > 0)
					{

						StringBuilder strbuilder_InputXML = new StringBuilder(50);
						// Template for one group of assets sharing an expiry date. It clears
						// ASSETEXPIRED, stamps LASTUPDATEDON and leaves $FILTERVALUE$ and
						// $EXPIRYDATE$ to be filled per group. Authorization is off for this
						// update because edit access was checked in the section loop.
						strbuilder_InputXML.AppendFormat(@"<DIGITALASSET AuthorizationRequired='FALSE'>
	                                                        <FILTERLIST>
		                                                        <FILTER>
			                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
			                                                        <OPERATOR>IN</OPERATOR>
			                                                        <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                                        <EXPRESSIONVALUE>($FILTERVALUE$)</EXPRESSIONVALUE>
		                                                        </FILTER>
	                                                        </FILTERLIST><ASSETEXPIRED>0</ASSETEXPIRED>
                                                            <LASTUPDATEDON>{0}</LASTUPDATEDON>
                                                            <EXPIRYDATE>$EXPIRYDATE$</EXPIRYDATE>
                                                        </DIGITALASSET>", CommonFunctions.GetCurrentDateNode());

						//ReviveExpiredDigitalAssets
						StringBuilder strbuilder_EntityCollection = new StringBuilder("<ENTITYCOLLECTION>");
                    
						// One DIGITALASSET element per expiry-date group in the audit document.
						// For example, a group with IDs 12, 15 and 18, where 15 was denied, gives
						// the filter (12,18) with that group's date.
						XmlNodeList xNodeList_IndividualAssetExpiry = xDoc_AuditLog.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET");
						foreach(XmlNode xNode_IndividualAssetExpiry in xNodeList_IndividualAssetExpiry)
						{
							// sbErrorMsg is reused here to build the ID list, so it is emptied and
							// the separator reset for each group.
							sbErrorMsg.Remove(0, sbErrorMsg.Length);
							lstr_AssetIDSeparator = "";
							XmlNode xNode_IndividualExpiryDate = xNode_IndividualAssetExpiry.SelectSingleNode("EXPIRYDATE");
							XmlNodeList xNodeList_ExpiryAssetIDList = xNode_IndividualAssetExpiry.SelectNodes("DIGITALASSETID");
							foreach(XmlNode xNode_AssetID in xNodeList_ExpiryAssetIDList)
							{
								if(strCol_RevivedAssetIDCollection.Contains(xNode_AssetID.InnerText))
								{
									sbErrorMsg.AppendFormat("{0}{1}", lstr_AssetIDSeparator, xNode_AssetID.InnerText );
									lstr_AssetIDSeparator = ",";
								}
							}

							string xstr_Temp = strbuilder_InputXML.ToString();
							xstr_Temp = xstr_Temp.Replace("$FILTERVALUE$",sbErrorMsg.ToString());
							xstr_Temp = xstr_Temp.Replace("$EXPIRYDATE$",xNode_IndividualExpiryDate.InnerXml);
							strbuilder_EntityCollection.Append(xstr_Temp);
						}

						strbuilder_EntityCollection.Append("</ENTITYCOLLECTION>");
						// The queue was passed by reference to processAssetsForRevival for each
						// section. Whatever that method queued is sent in the same Execute call,
						// ahead of this batch update.
						OperObj = new Operation("ENTITY","BATCHUPDATE");
						OperObj.AddParameter("INPUTXML", strbuilder_EntityCollection.ToString());
						QMQueueObj.AddOperation(OperObj); 

						OperationXML =  QMQueueObj.Xml;
						ErrorXML = OMIObj.Execute(ref  OperationXML);
						if(ErrorXML != null)
						{
							ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETUPDATIONFAILED", GetType().ToString(), "ReviveAssets", null, ErrorXML);
							return  ALEngineErrorObj.ErrorCollectionXML;
						}

                        //---[Start : AuditTrail Enhancements]--
						if(isAuditsEnabled)
						{
							// Wraps the session info gathered during processing in an
							// AUDITLOGCOLLECTION. A CONFIGURATION header carrying the user, the
							// session and a fixed description is put in front.
							strSessionInfo = strSessionInfo.Insert(0, @"<AUDITLOGCOLLECTION>
                                                <CONFIGURATION>
                                                $AUDITLOG_USER$
                                                $SESSIONID$
                                                <LOGDESCRIPTION>Asset Revived</LOGDESCRIPTION>
                                                </CONFIGURATION>");

							strSessionInfo = strSessionInfo.Replace("$AUDITLOG_USER$","<AUDITLOG_USER TYPE=\"RELATION\">" + UserID + "</AUDITLOG_USER>");
							strSessionInfo = strSessionInfo.Replace("$SESSIONID$", "<SESSIONID>" + SessionID + "</SESSIONID>");

							strSessionInfo.Append("</AUDITLOGCOLLECTION>");

							if(strSessionInfo != null)
							{
								Audits AuditsObj = new Audits(UserID, SessionID, Language, TenantName);
								string sAuditData = strSessionInfo.ToString();
								// The batch update has already been executed at this point, so a
								// stamping failure is reported but comes after the assets were
								// updated.
								ErrorXML = AuditsObj.StampAuditEx(ref sAuditData, true, "DIGITAL LIBRARY", "ASSET REVIVED");

								if( !String.IsNullOrEmpty( ErrorXML) )
								{
									ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_AUDIT_ENTRY_FAILED", GetType().ToString(), "ReviveAssets", null, ErrorXML);
									return  ALEngineErrorObj.ErrorCollectionXML;
								}
							}
						}
                        //---[End : AuditTrail Enhancements]--
                    }
				}
			}
			catch(Exception xe)
			{
				// Any exception, including a malformed input document, is recorded as one revive
				// failure, and the collected errors are returned.
				ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_REVIVEDIGITALASSETFAILED", GetType().ToString(), "MarkDigitalAssetAsExpired", xe, null);
				return  ALEngineErrorObj.ErrorCollectionXML;
			}

			return ALEngineErrorObj.ErrorCollectionXML;
		}






		/// <summary>
		/// Searches for the assets matched by a caller-supplied filter, marks them for delete, then
		/// marks the same IDs for permanent deletion in the recycle bin. Returns null on success or
		/// when nothing matches; otherwise it returns the error collection.
		/// </summary>
		public string DeleteAssetsRelatedToFacetSeries(string FacetSeriesFilterXML)
		{
			string strGetDigitalAssetIDsErrorMessage = null;
			StringBuilder strDigitalAssetGetInputXML = null;
			string strDigitalAssetIDsOutputXML = null;

			RecycleBin objRecycleBin = null;

			XPathDocument xpathDigitalAssetCollectionDoc = null;
			XPathNavigator xpathDigitalAssetCollection = null;
			XPathNodeIterator xpathDigitalAssetIDIterator = null;

			StringBuilder strDigitalAssetIDCollection = null;

			try
			{
				OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

				strDigitalAssetGetInputXML = new StringBuilder(20);
				// FacetSeriesFilterXML is inserted as-is inside TARGETENTITY as placeholder {4},
				// so the caller supplies a complete filter fragment. The search only selects
				// DIGITALASSETID, with authorization off.
				strDigitalAssetGetInputXML.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                        <ALIAS>DIGITALASSETID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                {4}
                                            </TARGETENTITY>
                                            <SESSIONINFO SessionID='{0}' Language='{1}' TenantName='{2}' UserID='{3}'></SESSIONINFO>
                                         </SEARCH>", SessionID.ToString(), Language, TenantName, UserID.ToString(), FacetSeriesFilterXML);


				//Get the all digital assets related to series
				strGetDigitalAssetIDsErrorMessage = OMIObj.GetHierarchialData(strDigitalAssetGetInputXML.ToString(), ref strDigitalAssetIDsOutputXML);

				// GetHierarchialData signals success with a null return.
				if(strGetDigitalAssetIDsErrorMessage == null)
				{
					xpathDigitalAssetCollectionDoc = new XPathDocument(new System.IO.StringReader(strDigitalAssetIDsOutputXML));
					xpathDigitalAssetCollection = xpathDigitalAssetCollectionDoc.CreateNavigator();

					xpathDigitalAssetIDIterator = xpathDigitalAssetCollection.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

					// When no asset matches, nothing is marked and the method falls through to
					// return null.
					if(xpathDigitalAssetIDIterator.Count > 0)
					{
						//Call the MarkDigitalAssetForDelete()
						strGetDigitalAssetIDsErrorMessage = MarkDigitalAssetForDelete(strDigitalAssetIDsOutputXML);
						if(strGetDigitalAssetIDsErrorMessage == null)
						{
							//Call the Recyclebin - MarkForPermanentDel()

							strDigitalAssetIDCollection = new StringBuilder(16);
							strDigitalAssetIDCollection.Append("<DIGITALASSET><DIGITALASSETIDCOLLECTION>");
							strDigitalAssetIDCollection.AppendFormat("<DIGITALASSETID>");
							// Reading Count above does not move the iterator, so MoveNext starts
							// from the first ID. CurrentPosition is 1-based, so IDs 7 and 9 become
							// <DIGITALASSETID>7,9</DIGITALASSETID>.
							while(xpathDigitalAssetIDIterator.MoveNext())
							{
								if(xpathDigitalAssetIDIterator.CurrentPosition == 1)
								{
									strDigitalAssetIDCollection.Append(xpathDigitalAssetIDIterator.Current.Value);
								}
								else
								{
									strDigitalAssetIDCollection.AppendFormat(",{0}", xpathDigitalAssetIDIterator.Current.Value);
								}
							}
							strDigitalAssetIDCollection.AppendFormat("</DIGITALASSETID>");
							strDigitalAssetIDCollection.Append("</DIGITALASSETIDCOLLECTION></DIGITALASSET>");

							objRecycleBin = new RecycleBin(UserID, Language, TenantName);
							strGetDigitalAssetIDsErrorMessage = objRecycleBin.MarkForPermanentDelete(strDigitalAssetIDCollection.ToString());

							if(strGetDigitalAssetIDsErrorMessage != null)
							{
								ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETPERMANENTDELETEFAILED", GetType().ToString(), "DeleteAssetsRelatedToFacetSeries", null, strGetDigitalAssetIDsErrorMessage);
								return  ALEngineErrorObj.ErrorCollectionXML;
							}
						}
						else
						{
							ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ASSETDELETEFAILED", GetType().ToString(), "DeleteAssetsRelatedToFacetSeries", null, strGetDigitalAssetIDsErrorMessage);
							return  ALEngineErrorObj.ErrorCollectionXML;
						}
					}
				}
				else
				{
					ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_GETASSETIDFAILED", GetType().ToString(), "DeleteAssetsRelatedToFacetSeries", null, strGetDigitalAssetIDsErrorMessage);
					return  ALEngineErrorObj.ErrorCollectionXML;
				}
			}
			catch(Exception xe)
			{
				// Exceptions are turned into one error entry, and the collected error XML is
				// returned.
				ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DELETEASSETSRELATEDTOFACETFAILED", GetType().ToString(), "DeleteAssetsRelatedToFacetSeries", xe, null);
				return  ALEngineErrorObj.ErrorCollectionXML;
			}
			return null;
		}


		/// <summary>
		/// Overwrites the Assets's facet with new information provided in the document
		/// </summary> 
		/// <param name="InputDigitalAssetXMLDoc">
		/// InputDigitalAssetXMLDoc is XmlDocument which holds with new facet information
		/// </param>
		/// <param name="DigitalAssetID">
		/// DigitalAssetID is Unique ID for the Asset
		/// </param>
		/// <param name="QMQueueObjWithTransaction">
		/// QMQueueObj is Queue Manager instance for OM Engine
		/// </param>
		/// <returns>
		/// ErrorXML field of base class will be returned when some error occurs while
		/// execution of FacetOverwrite operation else Null string will be returned.
		/// </returns>
		private string OverwriteOldFacetsWithNewInformation(XmlDocument InputDigitalAssetXMLDoc, UInt64 DigitalAssetID, ref OperationQueue QMQueueObjWithTransaction)
		{
			// Carries over into the method the XML doc comment describes: it queues its work on
			// the caller's queue and also adds DISASSOCIATE elements to InputDigitalAssetXMLDoc.
			XPathDocument xpthDocAssetFacetHierarchy = null;
			XPathNavigator xpthNavgrAssetFacetHierarchy = null;

			XPathNodeIterator xpathNode = null;
			XmlNode xmlFromAsset = null;

			StringBuilder xstrGetAssetInputXml = null;
			string xstrFacetSearchXml = null;
			string xstrGetAssetOutputXml = null;
			string xsFacetName = null;
			string xsTagName = null;

			XmlDocument xDocGetAssetOutputXml = null;

			string strDigitalAssetOutputXML = null;
			// Filled by AddFacetHierarchyToBeSearched and later read by UpdateFacetHierarchy and
			// by the XMP disassociation step. The keys are facet type names and the values are the
			// field names looked up under them.
			HybridDictionary xhdAssetFacetNameValues = null;

			StringCollection scGlobalRelationWhichContainsOnlyXMPData = null;
			StringCollection scNonExistingXMPRelations = null;
			XmlNode xFullFacetNode = null;
			XmlNode xDigitalAssetIDNode = null;
			bool xbFullUpdate = false;
			string xstrTagName = null;
			XmlNode xmlToAsset = null;
			string xstrFacetValue = null;
			XPathNavigator xpNavgrToFacetRelation = null;
			string xsFacetEntityName = null;
			XmlNode nodeTemp = null;

			try
			{
				xhdAssetFacetNameValues = new HybridDictionary();
				scNonExistingXMPRelations = new StringCollection();

				//To overwrite values in search NOT IN updation
				xFullFacetNode = InputDigitalAssetXMLDoc.CreateElement("DIGITALASSET");

				xDigitalAssetIDNode = InputDigitalAssetXMLDoc.CreateElement("DIGITALASSETID");
				xDigitalAssetIDNode.InnerText = DigitalAssetID.ToString();
				xFullFacetNode.AppendChild(xDigitalAssetIDNode);
				//---

				scGlobalRelationWhichContainsOnlyXMPData = new StringCollection();
				// Replaces the empty collection created on the line above.
				scGlobalRelationWhichContainsOnlyXMPData = CommonFunctions.GetRelationshipNamesWhichContainOnlyXMPData(this.TenantName);

				// For each XMP-only relationship the input does not mention, queues removal of all
				// its instances with the asset as container. The name is also remembered for the
				// step after the search.
				for(int i = 0; i < scGlobalRelationWhichContainsOnlyXMPData.Count; i++)
				{
					if(InputDigitalAssetXMLDoc.DocumentElement.SelectSingleNode(scGlobalRelationWhichContainsOnlyXMPData[i]) == null)
					{
						OperObj = new Operation("RELATION", "DISASSOCIATEALLINSTANCESEX");
						OperObj.AddParameter("OBJECTID", DigitalAssetID.ToString());
						OperObj.AddParameter("OBJECTTYPE", "ENTITY");
						OperObj.AddParameter("RELATIONSHIPNAME", scGlobalRelationWhichContainsOnlyXMPData[i]);
						OperObj.AddParameter("ISCONTAINER", "TRUE");
						OperObj.AddParameter("ISCONTAINS", "FALSE");

						scNonExistingXMPRelations.Add(scGlobalRelationWhichContainsOnlyXMPData[i]);
						QMQueueObjWithTransaction.AddOperation(OperObj);
					}
				}

				//Load Asset Facet File
				CommonFunctionsObj.ReadAsset_FacetTypeHierarchy(out xpthDocAssetFacetHierarchy);
				xpthNavgrAssetFacetHierarchy = xpthDocAssetFacetHierarchy.CreateNavigator();

				//Get all COMPLETE Asset types -- Get all the Top Level parent for Assets
				xpathNode = xpthNavgrAssetFacetHierarchy.Select("*/RELATEDFACETTYPECOLLECTION/TYPE");

				// With no top-level facet types, no search or update happens, but the
				// disassociation operations queued above stay on the queue.
				if(xpathNode.Count > 0)
				{
					//Prepare Get Facet Input Xml
					xstrGetAssetInputXml = new StringBuilder(50);
					// This search XML is left open on purpose: each facet type appends its own
					// fragment, and the closing tags are added after the loop.
					xstrGetAssetInputXml.AppendFormat(@"<SEARCH>
                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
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
                                                    </FILTER>
                                                </FILTERLIST>		                                                
                                                <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
		                                                    <ALIAS>DIGITALASSETID</ALIAS>
	                                                    </EXPRESSION>
                                                </SELECTLIST>
                                        ", this.TenantName, Language, this.UserID.ToString(), SessionID.ToString(), DigitalAssetID);

					//Combine all the relation names with filters
					while(xpathNode.MoveNext())
					{
						// Each top-level type adds its search fragment and records its facet name
						// and value field in xhdAssetFacetNameValues.
						xstrFacetSearchXml = AddFacetHierarchyToBeSearched(xpathNode.Current, ref xhdAssetFacetNameValues);

						xstrGetAssetInputXml.Append(xstrFacetSearchXml);
					}
					//Add search part after selcted data
					xstrGetAssetInputXml.Append(@"</TARGETENTITY> </SEARCH>");

					//Call GetHierarchicalData()
					ErrorXML = OMIObj.GetHierarchialData(xstrGetAssetInputXml.ToString(), ref xstrGetAssetOutputXml);
					if(ErrorXML != null)
					{
						ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETREADFAILED", GetType().ToString(), "OverwriteOldFacetsWithNewInformation", null, ErrorXML);
						return ALEngineErrorObj.ErrorCollectionXML;
					}

					//Load XML in XmlDoc document
					xDocGetAssetOutputXml = new XmlDocument();
					xDocGetAssetOutputXml.LoadXml(xstrGetAssetOutputXml);

					//Get all COMPLETE Asset types -- Get all the Top Level parent for Assets
					xpathNode = xpthNavgrAssetFacetHierarchy.Select("*/RELATEDFACETTYPECOLLECTION/TYPE");

					while(xpathNode.MoveNext())
					{
						//Overwrite all the top Facets in the document
						UpdateFacetHierarchy(InputDigitalAssetXMLDoc, xDocGetAssetOutputXml, xpathNode.Current, "DIGITALASSET", xhdAssetFacetNameValues);

						xsFacetName = xpathNode.Current.GetAttribute("RelationshipName", "");

						//#1657; update only required facets -- Xpath for finding node e.g.(DIGITALASSET/XMP_06050902)
						xsTagName = "DIGITALASSET/" + xsFacetName;

						// Only facets present in the input are copied into the update node, so
						// facets the input leaves out are left as they are.
						xmlFromAsset = InputDigitalAssetXMLDoc.SelectSingleNode(xsTagName.ToString());
						if(xmlFromAsset != null)
						{
							xbFullUpdate = true;
							// ImportNode with deep true adds a full copy to the update node, and
							// the original stays in the input document.
							xFullFacetNode.AppendChild(InputDigitalAssetXMLDoc.ImportNode(xmlFromAsset, true));
						}
					}

					//This is for XMPs which are newly uploaded - can't use disassociate with XMP tag.
					for(int i = 0; i < scNonExistingXMPRelations.Count; i++)
					{
						xstrTagName = "DIGITALASSET/" + scNonExistingXMPRelations[i];
						xmlToAsset = xDocGetAssetOutputXml.DocumentElement.SelectSingleNode(xstrTagName);

						if(xmlToAsset != null)
						{
							xstrTagName = "*/RELATEDFACETTYPECOLLECTION/TYPE[@RelationshipName='" + scNonExistingXMPRelations[i] + "']";
							xpNavgrToFacetRelation = xpthNavgrAssetFacetHierarchy.SelectSingleNode(xstrTagName);

							if(xpNavgrToFacetRelation != null)
							{
								xsFacetEntityName = xpNavgrToFacetRelation.SelectSingleNode("TYPENAME").Value;
								xstrFacetValue = (string)xhdAssetFacetNameValues[xsFacetEntityName];

								xstrTagName = xsFacetEntityName + "/" + xstrFacetValue;
								nodeTemp = xmlToAsset.SelectSingleNode(xstrTagName);

								if(nodeTemp != null)
								{
									xmlFromAsset = InputDigitalAssetXMLDoc.CreateElement(scNonExistingXMPRelations[i]);
									((XmlElement)xmlFromAsset).SetAttribute("TYPE", "RELATION");
									((XmlElement)xmlFromAsset).SetAttribute("DISASSOCIATE", "TRUE");
									xmlFromAsset.InnerText = nodeTemp.InnerText;
									InputDigitalAssetXMLDoc.DocumentElement.AppendChild(xmlFromAsset);
								}
							}
						}
					}
					//-----------------------

					if(xbFullUpdate)
					{
						OperObj = new Operation("ENTITY", "UPDATEDATA");
						OperObj.AddParameter("INPUTXML", xFullFacetNode.OuterXml);
						QMQueueObjWithTransaction.AddOperation(OperObj);
					}
				}
				// Null means every operation was queued; nothing has been executed yet.
				return null;
			}
			catch(Exception xe)
			{
				// Besides adding an error entry, the exception is also written out through
				// ExceptionTracing.LogError for the tenant.
				ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETCREATIONFAILED", GetType().ToString(), "OverwriteOldFacetsWithNewInformation", xe, null);
				strDigitalAssetOutputXML = ALEngineError.PrepareExceptionXML(xe);
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strDigitalAssetOutputXML);
				return ALEngineErrorObj.ErrorCollectionXML;
			}
		}
		
    }
}
