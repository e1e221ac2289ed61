/*
 * Unlinks peer-to-peer asset links and marks an asset in the user's cart as the source for later
 * linking. UnLinkAssets checks every asset ID in the request and loads their section details.
 * Then, for each source asset, it checks unlink rights and the deleted flag, queues removal of the
 * link in both directions and runs that queue on its own. Failures are gathered as one error node
 * per source asset. MarkAsSourceAssetForLink checks the asset's flags and section access, finds
 * the user's cart, and in one queue removes any earlier mark and associates the new one. Both
 * methods reassign the instance fields OMIObj, obj_WelbezaSearch, strdict_AdditionalInfo, OperObj
 * and ErrorXML on each call.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using Welbeza.Framework;
using Welbeza;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Welbeza.Services.Engines.DAMEngine
{   
	public partial class DigitalAsset : ALBaseEngine
	{
		/// <summary>
		/// Expects DIGITALASSETCOLLECTION/DIGITALASSET elements, each with a DIGITALASSETID and an
		/// UNLINKASSET element that has a TYPE attribute and its own nested DIGITALASSETCOLLECTION
		/// of linked asset IDs. If any per-asset error node was written, the result document is
		/// returned. Otherwise it returns the ErrorCollectionXML of the last error object created.
		/// </summary>
		public string UnLinkAssets(string UnLinkAssetXML)
		{
			// Set only after at least one pair of remove operations has been queued for the
			// current source, so an empty queue is never executed.
			bool boolProcess = false;
			string strSourceAssetID = null;
			string strLinkedAssetID = null;
			string strLinkType = null;
			string strOutXML = null; 
			string strAccessRightsForUnlinkAsset = null;
			string strExecutionResult = null;
			string strRelationShipXML = string.Empty; 
			string strLinkedStatus = null;

			string strLinkedAssetName = null;
			string strSectionPath = null;
			string strSourceAssetName = null;

			StringBuilder stbXPath = null;
			StringBuilder stbInValue = null;

			System.Xml.XPath.XPathDocument objXPathDocument = null;
			System.Xml.XPath.XPathDocument objXPathDocument1 = null;
			System.Xml.XPath.XPathNavigator objXPathNavigator = null;
			System.Xml.XPath.XPathNavigator objXPathNavigatorTemp = null;	
			System.Xml.XPath.XPathNavigator objXPathNavigatorTemp1 = null;
			System.Xml.XPath.XPathNavigator objXPathNavigatorTemp4 = null;	
			System.Xml.XPath.XPathNavigator objXPathNavigatorTemp3 = null;
	
			XmlDocument objXmlDocument = null;
			XmlElement objXmlElement = null;
			StringBuilder sbPath = null;

			XPathNodeIterator objXPathNodeIterator = null;
			XPathNodeIterator objXPathNodeIterator1 = null;
			ALEngineError objError = null;
			OperationQueue objParentOperationQueue = null;
			CommonFunctions objCommonFunctions = null;
			StringCollection strCol_Sections = new StringCollection();
			StringCollection strCol_DigitalAssets = new StringCollection();
			// CheckAccessForDigitalAsset fills these collections, and only this one is read here:
			// an asset ID found in it is treated as one the user may not unlink.
			StringCollection strCol_DigitalAssetsUnLinkAccess = new StringCollection();
			StringCollection strCol_DigitalAssetsWithAccessAllowed = new StringCollection();
							
			try
			{
				objError = new ALEngineError();
				sbPath = new StringBuilder();

				strSourceAssetID = null;
				strLinkedAssetID = null;
				strLinkType = null;
				strRelationShipXML = null;

				stbXPath = new StringBuilder();
				StringBuilder stbXPath1 = new StringBuilder();
				stbInValue = new StringBuilder();
				objCommonFunctions = new CommonFunctions(this.UserID, this.Language, this.TenantName);

				// DTD processing is ignored and no resolver is set, so parsing the request does
				// not act on a DTD or fetch external resources.
				XmlReaderSettings objReaderSettings = new XmlReaderSettings();
				objReaderSettings.DtdProcessing = DtdProcessing.Ignore;
				objReaderSettings.XmlResolver = null;
				objXPathDocument = new XPathDocument(XmlReader.Create(new StringReader(UnLinkAssetXML), objReaderSettings));
				objXPathNavigator = objXPathDocument.CreateNavigator();
				
				//Create OperationQueue Object
				objParentOperationQueue = new OperationQueue(true); //Execute in transaction
				// These are instance fields, not locals, so each call replaces the objects that
				// any earlier call on this engine left in them.
				OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
				obj_WelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
				strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();
														
				objXmlDocument = new XmlDocument();
				// Root of the result. PrepareErrorNodeForDigitalAsset appends one node per failed
				// source asset under it, and at the end the presence of such a node decides what
				// is returned.
				objXmlElement = objXmlDocument.CreateElement("DIGITALASSETCOLLECTION");
				objXmlDocument.AppendChild(objXmlElement);
				
				// "//DIGITALASSETID" matches IDs at any depth, so source and linked IDs go into
				// one list. For example, IDs 12, 7 and 12 give "(12,7,12)". Duplicates are kept,
				// and a request with no IDs gives "()".
				objXPathNodeIterator = objXPathNavigator.Select("//DIGITALASSETID");
				stbInValue.Append("(");
				string strSeparator = string.Empty;
				foreach (System.Xml.XPath.XPathNavigator navLocal in objXPathNodeIterator)
				{
					UInt64 uintAssetID = 0;
					// TryParse rejects empty, signed, non-digit and too-large values, so one bad
					// ID anywhere ends the whole call before any operation is queued.
					if (!UInt64.TryParse(navLocal.Value, out uintAssetID))
					{
						objError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETFAILED", this.GetType().ToString(), "UnLinkAssets", (System.Exception)null, null);
						return objError.ErrorCollectionXML;
					}
					stbInValue.AppendFormat("{0}{1}", strSeparator, uintAssetID.ToString());
					strSeparator = ",";
				}
				stbInValue.Append(")");

				// A failure from the section lookup is returned as it is, without being wrapped in
				// this method's own error code.
				ErrorXML = GetSectionDetailsForLinkingAndUnLinking(stbInValue.ToString(), ref strOutXML);
				if (ErrorXML != null)
				{
					return ErrorXML;
				}

				// The section XML is later searched by asset ID under
				// SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET to read each asset's
				// name, deleted flag and section name and path.
				objXPathDocument1 = new XPathDocument(new StringReader(strOutXML));
				objXPathNavigatorTemp1 = objXPathDocument1.CreateNavigator();

				// The same tenant setting, ACCESSRIGHTSFORLINKASSET, supplies the rights that are
				// checked for unlinking.
				ErrorXML = CommonFunctionsObj.GetTenantSetting(this.TenantName, "ACCESSRIGHTSFORLINKASSET", ref strAccessRightsForUnlinkAsset);
				if (ErrorXML != null)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTREADFORUNLINKFAILED", this.GetType().ToString(), "UnLinkAssets", (System.Exception)null, ErrorXML);
					return objError.ErrorCollectionXML;
				}

				// Fills the four collections from the section XML. From here on the unlink-access
				// collection is the only access information this method reads.
				ErrorXML = CheckAccessForDigitalAsset(objXPathNavigatorTemp1, strAccessRightsForUnlinkAsset, strCol_Sections, strCol_DigitalAssets, strCol_DigitalAssetsUnLinkAccess, strCol_DigitalAssetsWithAccessAllowed);
				if (ErrorXML != null)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTCHECKFORDIGITALASSETFAILED", this.GetType().ToString(), "UnLinkAssets", (System.Exception)null, ErrorXML);
					return objError.ErrorCollectionXML;
				}

#region Unlink Assets
				// Only top-level source assets are iterated; the linked IDs nested under
				// UNLINKASSET are handled inside the PEERTOPEER case.
				objXPathNodeIterator = objXPathNavigator.Select("DIGITALASSETCOLLECTION/DIGITALASSET");
				foreach (System.Xml.XPath.XPathNavigator objXPathNavigatorTemp2 in objXPathNodeIterator)
				{
					// Each source gets its own non-transactional queue and its own error object,
					// so sources are executed and reported independently and errors from one
					// source never appear in another's node.
					objParentOperationQueue = new OperationQueue(false); //Execute Without Transaction
					boolProcess = false;
					objError = new ALEngineError();

					// Reparsing normalizes the text, so "0042" becomes "42", which must match the
					// text() predicate below. It cannot fail here, because every DIGITALASSETID
					// was already checked with TryParse.
					strSourceAssetID = UInt64.Parse(objXPathNavigatorTemp2.SelectSingleNode("DIGITALASSETID").Value).ToString();
					// If UNLINKASSET is missing, the GetAttribute call on the null navigator
					// throws and the outer catch ends the whole call. If TYPE is absent, it
					// returns an empty string, which matches no case below.
					objXPathNavigator = objXPathNavigatorTemp2.SelectSingleNode("UNLINKASSET");
					strLinkType = objXPathNavigator.GetAttribute("TYPE", "");
					objXPathNodeIterator1 = objXPathNavigator.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

					sbPath.Remove(0, sbPath.Length);
					// After the parse the ID contains only digits, so it can be placed directly
					// inside the quoted XPath literal.
					sbPath.AppendFormat("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", strSourceAssetID);

					// The search hits the DIGITALASSETID element, and one MoveToParent puts the
					// navigator on its DIGITALASSET element. From there NAME and MARKEDASDELETED
					// are children, and two more moves reach the SECTION with its NAME and PATH.
					objXPathNavigatorTemp = objXPathNavigatorTemp1.SelectSingleNode(sbPath.ToString());
					if (objXPathNavigatorTemp != null)
						objXPathNavigatorTemp.MoveToParent();

					// A denied source is rejected as a whole, with no operations queued. Its error
					// node is written at once because the continue skips the shared write near the
					// end of the loop.
					if (strCol_DigitalAssetsUnLinkAccess.Contains(strSourceAssetID))
					{
						stbXPath1.Remove(0, stbXPath1.Length);
						// Despite its name, strLinkedAssetName holds the source asset's name in
						// this branch.
						strLinkedAssetName = objXPathNavigatorTemp.SelectSingleNode("NAME").Value;

						objXPathNavigatorTemp.MoveToParent();
						objXPathNavigatorTemp.MoveToParent();

						string strSectionName = objXPathNavigatorTemp.SelectSingleNode("NAME").Value;
						strSectionPath = objXPathNavigatorTemp.SelectSingleNode("PATH").Value;

						stbXPath1.AppendFormat("User does not have access for unlinking on Section: {0}. DigitalAsset: {1}.", strSectionPath, strLinkedAssetName);
						objCommonFunctions.FormExtraInformationNode(strSourceAssetID, strLinkedAssetName, stbXPath1.ToString());

						// The dictionary is a shared field, so it is cleared before each error.
						// Its entries are passed to AppendError as extra values for the message.
						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("SECTIONPATH", strSectionPath);
						strdict_AdditionalInfo.Add("DIGITALASSETNAME", strLinkedAssetName);

						objError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETS_UNLINKINGACCESSDENIED", this.GetType().ToString(), "UnLinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null, null);

						this.PrepareErrorNodeForDigitalAsset(objXmlDocument, objXmlElement, strSourceAssetID, objError);
						continue; // next source asset 
					}

					if (objXPathNavigatorTemp != null)
					{
						// A MARKEDASDELETED value of exactly "1" counts as deleted. The check is
						// skipped when the source was not found in the section XML.
						objXPathNavigatorTemp3 = objXPathNavigatorTemp.SelectSingleNode("MARKEDASDELETED");
						if (string.Compare(objXPathNavigatorTemp3.Value, "1") == 0)
						{
							stbXPath1.Remove(0, stbXPath1.Length);
							strLinkedAssetName = objXPathNavigatorTemp.SelectSingleNode("NAME").Value;

							objXPathNavigatorTemp.MoveToParent();
							objXPathNavigatorTemp.MoveToParent();

							string strSectionName = objXPathNavigatorTemp.SelectSingleNode("NAME").Value;
							strSectionPath = objXPathNavigatorTemp.SelectSingleNode("PATH").Value;

							stbXPath1.AppendFormat("Source DigitalAsset: {0} is marked as deleted.", strLinkedAssetName);
							objCommonFunctions.FormExtraInformationNode(strSourceAssetID, strLinkedAssetName, stbXPath1.ToString());

							strdict_AdditionalInfo.Clear();
							strdict_AdditionalInfo.Add("DIGITALASSETNAME", strLinkedAssetName);

							objError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_SOURCEASSETMARKEDASDELETED", this.GetType().ToString(), "UnLinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null, null);

							this.PrepareErrorNodeForDigitalAsset(objXmlDocument, objXmlElement, strSourceAssetID, objError);
							continue; // next source asset 
						}
					}

					//Prepare the Operation and Operationqueue
					switch (strLinkType)
					{
						case "PARENTCHILD":
						case "CONTAINERCONTAINS":
							break;

						case "PEERTOPEER":
							{
								// Each linked asset gets the same denied and deleted checks as the
								// source. A failing linked asset only adds an error and moves on,
								// so the pairs for the other linked assets are still removed.
								foreach (System.Xml.XPath.XPathNavigator objXPathNavigatorTemp6 in objXPathNodeIterator1)
								{
									strLinkedAssetID = UInt64.Parse(objXPathNavigatorTemp6.Value).ToString();

									sbPath.Remove(0, sbPath.Length);
									sbPath.AppendFormat("SECTIONCOLLECTION/SECTION/SECTION_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", strLinkedAssetID);

									// The linked asset is looked up in the section XML the same
									// way, then moved up to its DIGITALASSET element.
									objXPathNavigatorTemp4 = objXPathNavigatorTemp1.SelectSingleNode(sbPath.ToString());
									if (objXPathNavigatorTemp4 != null)
										objXPathNavigatorTemp4.MoveToParent();

									if (strCol_DigitalAssetsUnLinkAccess.Contains(strLinkedAssetID))
									{
										stbXPath1.Remove(0, stbXPath1.Length);
										strLinkedAssetName = objXPathNavigatorTemp4.SelectSingleNode("NAME").Value;

										objXPathNavigatorTemp4.MoveToParent();
										objXPathNavigatorTemp4.MoveToParent();

										string strSectionName = objXPathNavigatorTemp4.SelectSingleNode("NAME").Value;
										strSectionPath = objXPathNavigatorTemp4.SelectSingleNode("PATH").Value;

										stbXPath1.AppendFormat("User does not have access for unlinking on Section: {0}. DigitalAsset: {1}.", strSectionPath, strLinkedAssetName);
										objCommonFunctions.FormExtraInformationNode(strLinkedAssetID, strLinkedAssetName, stbXPath1.ToString());

										strdict_AdditionalInfo.Clear();
										strdict_AdditionalInfo.Add("SECTIONPATH", strSectionPath);
										strdict_AdditionalInfo.Add("DIGITALASSETNAME", strLinkedAssetName);

										objError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETS_UNLINKINGACCESSDENIED", this.GetType().ToString(), "UnLinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null, null);

										// No node is written here. The error stays in objError and
										// is written for the source asset after the queue runs.
										continue; // next linked asset 											
									}

									if (objXPathNavigatorTemp4 != null)
									{
										objXPathNavigatorTemp3 = objXPathNavigatorTemp4.SelectSingleNode("MARKEDASDELETED");
										if (string.Compare(objXPathNavigatorTemp3.Value, "1") == 0)
										{
											stbXPath1.Remove(0, stbXPath1.Length);
											strLinkedAssetName = objXPathNavigatorTemp4.SelectSingleNode("NAME").Value;
											stbXPath1.AppendFormat("DigitalAsset: {0} to be unlinked, is marked as deleted.", strLinkedAssetName);
											objCommonFunctions.FormExtraInformationNode(strLinkedAssetID, strLinkedAssetName, stbXPath1.ToString());

											strdict_AdditionalInfo.Clear();
											strdict_AdditionalInfo.Add("DIGITALASSETNAME", strLinkedAssetName);

											objError.AppendError("DAMENGINE_DIGITALASSET_LINKASSETS_ASSETTOBEUNLINKEDMARKEDASDELETED", this.GetType().ToString(), "UnLinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null, null);
											continue; // next linked asset 
										}
									}

									// The link is kept as two DIGITALASSET_LINKASSET associations,
									// one in each direction. For source 12 and linked 7, both 12→7
									// and 7→12 are removed, so neither asset still points at the
									// other.
									OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
									OperObj.AddParameter("CONTAINERID", strSourceAssetID);
									OperObj.AddParameter("CONTAINSID", strLinkedAssetID);
									OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_LINKASSET");
									objParentOperationQueue.AddOperation(OperObj);

									OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
									OperObj.AddParameter("CONTAINERID", strLinkedAssetID);
									OperObj.AddParameter("CONTAINSID", strSourceAssetID);
									OperObj.AddParameter("RELATIONSHIPNAME", "DIGITALASSET_LINKASSET");
									objParentOperationQueue.AddOperation(OperObj);

									boolProcess = true;
								}
							}
							break;
					}

					if (boolProcess)
					{
						strRelationShipXML = objParentOperationQueue.Xml;
						// Runs every pair queued for this source in one call. A failure is
						// recorded against the source asset, not against a particular linked
						// asset.
						ErrorXML = OMIObj.Execute(ref strRelationShipXML);
						if (ErrorXML != null)
						{
							stbXPath1.Remove(0, stbXPath1.Length);
							// Here the navigator is still on the source's DIGITALASSET element,
							// because the denied and deleted branches that move it higher both end
							// with continue.
							strLinkedAssetName = objXPathNavigatorTemp.SelectSingleNode("NAME").Value;
							stbXPath1.AppendFormat("UnLink Assets failed for Source DigitalAsset: {0}.", strLinkedAssetName);
							objCommonFunctions.FormExtraInformationNode(strSourceAssetID, strLinkedAssetName, stbXPath1.ToString());

							strdict_AdditionalInfo.Clear();
							strdict_AdditionalInfo.Add("DIGITALASSETNAME", strLinkedAssetName);

							objError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETFAILED", this.GetType().ToString(), "UnLinkAssets", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null, ErrorXML);
						}
					}//if (boolProcess)

					// Writes one node that holds every error gathered for this source: skipped
					// linked assets and a failed execution.
					if (!string.IsNullOrEmpty(objError.ErrorCollectionXML))
					{
						this.PrepareErrorNodeForDigitalAsset(objXmlDocument, objXmlElement, strSourceAssetID, objError);
					}

				} // foreach (System.Xml.XPath.XPathNavigator objXPathNavigatorTemp2 in objXPathNodeIterator)
#endregion
			}
			catch (Exception exp)
			{
				// An exception ends the whole call and returns only the current error object.
				// Nodes already gathered in the result document are dropped, and queues already
				// executed for earlier sources have already run.
				objError.AppendError("DAMENGINE_DIGITALASSET_UNLINKASSETFAILED", this.GetType().ToString(), "UnLinkAssets", exp, null);
				return objError.ErrorCollectionXML;
			}
			// Sources that succeed add no node, so a node here means that at least one source
			// failed.
			if (objXmlDocument.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET") != null)
			{
				return objXmlDocument.OuterXml;
			}
			else
			{
				return objError.ErrorCollectionXML;
			}
		}

		/// <summary>
		/// This method Mark DigitalAsset for Linking in the users cart. Only one asset can be marked for linking from a Cart.
		/// If there exists already a marked asset in users cart, then the marked asset is removed from the cart and the 
		/// new asset is marked.
		/// </summary>
		public string MarkAsSourceAssetForLink(string str_DigitalAssetID)
		{
			// Returns null when the same asset is already marked. Otherwise it returns the error
			// object's ErrorCollectionXML, including on the success path.
			UInt64 uintSectionID = 0;
			UInt64 uintAssemblyID = 0;
			string strProcessingResult = null;
			string strInXML = null;
			string strOutXML = null;
			string strCartID = null;
			string strValue = null;
			string strAccessRightsForLinkAsset = null;
			string strRelationshipXML = null;
			string strTmpDgAssetID = null;

			bool boolIsAccessAllowed = false;

			System.Text.StringBuilder sbTargetEntity = null;
			System.Text.StringBuilder sbSearch = null;
			System.Xml.XPath.XPathDocument objXPathDoc = null;
			System.Xml.XPath.XPathNavigator objXPathNav = null;
			System.Xml.XPath.XPathNavigator objXPathNavTmp = null;

			System.Xml.XPath.XPathNavigator objXPathNavNode = null;
			System.Xml.XPath.XPathNavigator objXPathNavNode1 = null;
			System.Xml.XPath.XPathNavigator objXPathNavNode2 = null;
			System.Xml.XPath.XPathNavigator objXPathMarkedAsDeleted = null;
			System.Xml.XPath.XPathNavigator objXPathAssetExpired = null;

			OperationQueue objParentOperationQueue = null;

			ALEngineError objError = null;
			CommonFunctions objCommonFunctions = null;

			XmlDocument objXmlDocument = null;
			XmlElement objXmlElement = null;
			StringBuilder sbXPath = null;
			string strDigitalAssetName = null;
			try
			{
				objCommonFunctions = new CommonFunctions(this.UserID, this.Language, this.TenantName);
				// A transactional queue, so removing the old mark and adding the new one run
				// together.
				objParentOperationQueue = new OperationQueue(true); //Execute in transaction
				objError = new ALEngineError();
				OMIObj = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
				SectionObj = new Section(this.UserID, this.Language, this.TenantName);

				sbTargetEntity = new StringBuilder();
				StringBuilder sbQuery = new StringBuilder();
				sbSearch = new StringBuilder();
				obj_WelbezaSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
				objXmlDocument = new XmlDocument();
				objXmlElement = objXmlDocument.CreateElement("DIGITALASSETCOLLECTION");
				objXmlDocument.AppendChild(objXmlElement);
				sbXPath = new StringBuilder();
				strdict_AdditionalInfo = new System.Collections.Specialized.StringDictionary();

				// Authorization is turned off in the search because access is checked separately
				// through the asset's section. The ID is XML-escaped before insertion, and the
				// search returns the asset's flags and name along with its related SECTIONIDs.
				sbSearch.AppendFormat("<SEARCH>\r\n\t" +
					"<TARGETOBJECT>DIGITALASSET</TARGETOBJECT>\r\n\t" +
					"<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
					"<SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}'/>\r\n\t" +
					"<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n\t" +
					"<TARGETENTITY>\r\n\t\t" +
					"<SORTLIST>\r\n\t\t\t" +
					"<SORTEXPRESSION>\r\n\t\t\t\t" +
					"<SORTORDER>ASC</SORTORDER>\r\n\t\t\t\t" +
					"<COLUMNNAME>DIGITALASSETID</COLUMNNAME>\r\n\t\t\t" +
					"</SORTEXPRESSION>\r\n\t\t" +
					"</SORTLIST>\r\n\t\t" +
					"<SELECTLIST>\r\n\t\t\t" +
					"<EXPRESSION>\r\n\t\t\t\t" +
					"<FIELDNAME>DIGITALASSETID</FIELDNAME>\r\n\t\t\t" +
					"</EXPRESSION>\r\n\t\t\t" +
					"<EXPRESSION>\r\n\t\t\t\t" +
					"<FIELDNAME>MARKEDASDELETED</FIELDNAME>\r\n\t\t\t" +
					"</EXPRESSION>\r\n" +
					"<EXPRESSION>\r\n\t\t\t\t" +
					"<FIELDNAME>ASSETEXPIRED</FIELDNAME>\r\n\t\t\t" +
					"</EXPRESSION>\r\n" +
					"<EXPRESSION>\r\n\t\t\t\t" +
					"<FIELDNAME>NAME</FIELDNAME>\r\n\t\t\t" +
					"</EXPRESSION>\r\n\t\t" +
					"</SELECTLIST>\r\n\t\t" +
					"<FILTERLIST>\r\n\t\t\t" +
					"<FILTER>\r\n\t\t\t\t" +
					"<EXPRESSION>DIGITALASSETID</EXPRESSION>\r\n\t\t\t\t" +
					"<OPERATOR>EQUALTO</OPERATOR>\r\n\t\t\t\t" +
					"<EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>\r\n\t\t\t\t" +
					"<ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n\t\t\t" +
					"</FILTER>\r\n\t\t" +
					"</FILTERLIST>\r\n\t\t" +
					"<RELATIONSHIP NAME=\"SECTION_DIGITALASSET\">\r\n\t\t\t" +
					"<SELECTLIST>\r\n\t\t\t\t" +
					"<EXPRESSION>\r\n\t\t\t\t\t" +
					"<FIELDNAME>SECTIONID</FIELDNAME>\r\n\t\t\t\t" +
					"</EXPRESSION>\r\n\t\t\t" +
					"</SELECTLIST>\r\n\t\t" +
					"</RELATIONSHIP>\r\n\t" +
					"</TARGETENTITY>\r\n" +
					"</SEARCH>", this.Language, this.UserID.ToString(), this.TenantName, System.Security.SecurityElement.Escape(str_DigitalAssetID));
				ErrorXML = obj_WelbezaSearch.GetHierarchialData(sbSearch.ToString(), ref strOutXML);
				if (ErrorXML != null)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}
				objXPathDoc = new XPathDocument(new StringReader(strOutXML));
				objXPathNav = objXPathDoc.CreateNavigator();

				//Check for MarkedAsDeleted=Y in DigitalAsset
				sbQuery.Remove(0, sbQuery.Length);
				sbQuery.Append("DIGITALASSETCOLLECTION/DIGITALASSET/MARKEDASDELETED");
				objXPathMarkedAsDeleted = objXPathNav.SelectSingleNode(sbQuery.ToString());
				// If no asset matches the ID, the node is null, the Value call throws, and the
				// catch returns the general mark-as-source failure. A value of "1" means deleted.
				if (string.Compare(objXPathMarkedAsDeleted.Value, "1") == 0)
				{
					sbXPath.Remove(0, sbXPath.Length);
					strDigitalAssetName = objXPathNav.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/NAME").Value;
					sbXPath.AppendFormat("DigitalAsset: {0} is marked as deleted.", strDigitalAssetName);
					objCommonFunctions.FormExtraInformationNode(str_DigitalAssetID, strDigitalAssetName, sbXPath.ToString());

					strdict_AdditionalInfo.Clear();
					strdict_AdditionalInfo.Add("DIGITALASSETNAME", strDigitalAssetName);

					objError.AppendError("DAMENGINE_DIGITALASSET_SOURCEASSETFORLINKISMARKEDASDELETED", this.GetType().ToString(), "MarkAsSourceAssetForLink", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null, null);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}

				//Check for AssetExpired = Y in DigitalAsset
				if (IsAssetExpiryEnabled)
				{
					// The expiry check runs only when IsAssetExpiryEnabled is set. As with the
					// deleted flag, "1" means expired.
					sbQuery.Remove(0, sbQuery.Length);
					sbQuery.Append("DIGITALASSETCOLLECTION/DIGITALASSET/ASSETEXPIRED");
					objXPathAssetExpired = objXPathNav.SelectSingleNode(sbQuery.ToString());
					if (string.Compare(objXPathAssetExpired.Value, "1") == 0)
					{
						sbXPath.Remove(0, sbXPath.Length);
						strDigitalAssetName = objXPathNav.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/NAME").Value;
						sbXPath.AppendFormat("DigitalAsset: {0} is marked as expired.", strDigitalAssetName);
						objCommonFunctions.FormExtraInformationNode(str_DigitalAssetID, strDigitalAssetName, sbXPath.ToString());

						strdict_AdditionalInfo.Clear();
						strdict_AdditionalInfo.Add("DIGITALASSETNAME", strDigitalAssetName);

						objError.AppendError("DAMENGINE_DIGITALASSET_ASSETEXPIRED", this.GetType().ToString(), "MarkAsSourceAssetForLink", objCommonFunctions.ExtraInformationNode, strdict_AdditionalInfo, (System.Exception)null, null);
						strProcessingResult = objError.ErrorCollectionXML;
						return objError.ErrorCollectionXML;
					}
				}

				sbQuery.Remove(0, sbQuery.Length);
				sbQuery.Append("DIGITALASSETCOLLECTION/DIGITALASSET/SECTION_DIGITALASSET/SECTION/SECTIONID");
				// Only the first related section is used. An asset with no section is reported as
				// access denied.
				objXPathNavNode = objXPathNav.SelectSingleNode(sbQuery.ToString());
				if (objXPathNavNode == null)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}

				ErrorXML = CommonFunctionsObj.GetTenantSetting(this.TenantName, "ACCESSRIGHTSFORLINKASSET", ref strAccessRightsForLinkAsset);
				if (ErrorXML != null)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_ACCESSRIGHTREADFORLINKFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}

				// The return value of TryParse is ignored, so a non-numeric SECTIONID leaves 0,
				// and 0 is passed on to IsAccessAllowed.
				UInt64.TryParse(objXPathNavNode.Value, out uintSectionID);
				ErrorXML = SectionObj.IsAccessAllowed(uintSectionID, strAccessRightsForLinkAsset, out boolIsAccessAllowed);
				if (ErrorXML != null)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_ISACCESSALLOWEDFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}

				if (!boolIsAccessAllowed)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}

				sbQuery.Remove(0, sbQuery.Length);
				// Finds the current user's cart through the USER_CART relationship. Placeholder
				// {1}, the UserID, is used both in SESSIONINFO and in the filter, and any asset
				// already marked comes back under CART_ASSETMARKEDFORLINK.
				sbQuery.AppendFormat(@"<SEARCH>
	                                <TARGETOBJECT>CART</TARGETOBJECT>
	                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                    <SESSIONINFO Language='{0}' UserID='{1}' TenantName='{2}'/>
	                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                <TARGETENTITY>
		                                <SORTLIST>
			                                <SORTEXPRESSION>
				                                <SORTORDER>ASC</SORTORDER>
				                                <COLUMNNAME>CARTID</COLUMNNAME>
			                                </SORTEXPRESSION>
		                                </SORTLIST>
		                                <SELECTLIST>
			                                <EXPRESSION>
				                                <FIELDNAME>CARTID</FIELDNAME>
			                                </EXPRESSION>
		                                </SELECTLIST>
                                        <RELATIONSHIP NAME=""CART_ASSETMARKEDFORLINK"">
		                                <SELECTLIST>
			                                <EXPRESSION>
    			                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
			                                    </EXPRESSION>
                                            <EXPRESSION>
    			                                <FIELDNAME>MARKEDASDELETED</FIELDNAME>
			                                 </EXPRESSION>
		                                 </SELECTLIST>
	                                     </RELATIONSHIP>
                                         <FILTERLIST>
			                                <FILTER>
				                                <EXPRESSION>USERID</EXPRESSION>
				                                <OPERATOR>EQUALTO</OPERATOR>
				                                <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                <RELATIONSHIPNAME>USER_CART</RELATIONSHIPNAME>
			                                </FILTER>
		                                </FILTERLIST>
	                                </TARGETENTITY>
                                    </SEARCH>", this.Language, this.UserID.ToString(), this.TenantName);
				// Despite its name, strCartID receives the whole search result XML, not just the
				// ID.
				ErrorXML = obj_WelbezaSearch.GetHierarchialData(sbQuery.ToString(), ref strCartID);
				if (ErrorXML != null)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_CARTIDREADFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}

				objXPathDoc = new XPathDocument(new StringReader(strCartID));
				objXPathNav = objXPathDoc.CreateNavigator();

				//Cart Exists
				objXPathNavTmp = objXPathNav.SelectSingleNode("CARTCOLLECTION/CART/CARTID");
				// The cart ID is kept in strValue and used as the container in both operations
				// below. A missing cart is reported under the method name "ClearFromCart".
				if (objXPathNavTmp != null)
					strValue = objXPathNavTmp.Value;
				else
				{
					// Error Cart does not exists
					objError.AppendError("DAMENGINE_DIGITALASSET_CARTFORUSERDOESNOTEXISTS", this.GetType().ToString(), "ClearFromCart", (System.Exception)null, null);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}

				sbQuery.Remove(0, sbQuery.Length);
				sbQuery.Append("CARTCOLLECTION/CART/CART_ASSETMARKEDFORLINK/DIGITALASSET/DIGITALASSETID");
				// Only the first marked asset is read. The comparison is on the raw strings, so
				// "012" and "12" count as different assets.
				objXPathNavNode1 = objXPathNav.SelectSingleNode(sbQuery.ToString());
				if (objXPathNavNode1 != null)
				{
					strTmpDgAssetID = objXPathNavNode1.Value;
					if (string.Compare(str_DigitalAssetID, strTmpDgAssetID) == 0)
					{
						// Marking the already-marked asset again returns null at once; nothing is
						// queued or executed.
						return null; // No error if Same Asset is marked for link again
					}
				}

				//Remove the previously marked asset from the Cart
				if (!String.IsNullOrEmpty(strTmpDgAssetID))
				{
					// The earlier mark is removed in the same queue and ahead of the new
					// association, so the cart keeps at most one marked asset.
					OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
					OperObj.AddParameter("CONTAINERID", strValue);
					OperObj.AddParameter("CONTAINSID", strTmpDgAssetID);
					OperObj.AddParameter("RELATIONSHIPNAME", "CART_ASSETMARKEDFORLINK");
					objParentOperationQueue.AddOperation(OperObj);
				}
				//Mark the new asset in the Cart
				ErrorXML = objCommonFunctions.getRelationshipByName("CART_ASSETMARKEDFORLINK", out strRelationshipXML);
				// The relationship metadata provides the container, contains and relationship type
				// IDs that the ASSEMBLY node below needs. A lookup error and a missing
				// RELATIONSHIPTYPE both produce the same "relationship not found" error.
				if (ErrorXML == null)
				{
					objXPathDoc = new XPathDocument(new StringReader(strRelationshipXML));
					objXPathNav = objXPathDoc.CreateNavigator();

					objXPathNavNode2 = objXPathNav.SelectSingleNode("RELATIONSHIPTYPE");
					if (objXPathNavNode2 != null)
					{
						//Form the RELATION NODE
						UniqueID.Read(ref uintAssemblyID);
						// Builds the association with a fresh ID from UniqueID.Read, with the cart
						// as container and the escaped asset ID as the contained item.
						sbTargetEntity.Append("<ASSEMBLY>");
						sbTargetEntity.AppendFormat("<ASSEMBLYID>{0}</ASSEMBLYID>", uintAssemblyID.ToString());
						sbTargetEntity.AppendFormat("<CONTAINERTYPEID>{0}</CONTAINERTYPEID>", objXPathNavNode2.SelectSingleNode("CONTAINERTYPEID").Value);
						sbTargetEntity.AppendFormat("<CONTAINSTYPEID>{0}</CONTAINSTYPEID>", objXPathNavNode2.SelectSingleNode("CONTAINSTYPEID").Value);
						sbTargetEntity.AppendFormat("<RELATIONSHIPTYPEID>{0}</RELATIONSHIPTYPEID>", objXPathNavNode2.SelectSingleNode("RELATIONSHIPTYPEID").Value);
						sbTargetEntity.AppendFormat("<RELATIONSHIPTYPE>{0}</RELATIONSHIPTYPE>", objXPathNavNode2.SelectSingleNode("RELATIONSHIPTYPE").Value);
						sbTargetEntity.AppendFormat("<TYPE>{0}</TYPE>", "ENTITY");
						sbTargetEntity.AppendFormat("<CONTAINSID>{0}</CONTAINSID>", System.Security.SecurityElement.Escape(str_DigitalAssetID));
						sbTargetEntity.AppendFormat("<CONTAINERID>{0}</CONTAINERID>", strValue);
						sbTargetEntity.Append("</ASSEMBLY>");

						// Added after any removal, so the queue holds at most two operations.
						OperObj = new Operation("RELATION", "ASSOCIATEINSTANCE");
						OperObj.AddParameter("INPUTXML", sbTargetEntity.ToString());
						objParentOperationQueue.AddOperation(OperObj);
					}
					else
					{
						objError.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMARKEDFORLINKRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
						strProcessingResult = objError.ErrorCollectionXML;
						return objError.ErrorCollectionXML;
					}
				}
				else
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_DIGITALASSETMARKEDFORLINKRELATIONSHIPNOTFOUND", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}

				//Associate
				strInXML = objParentOperationQueue.Xml;
				// Executes the removal and the association together in the transaction requested
				// when the queue was created.
				ErrorXML = OMIObj.Execute(ref strInXML);
				if (ErrorXML != null)
				{
					objError.AppendError("DAMENGINE_DIGITALASSET_MARKASSOURCEASSETFORLINKFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", (System.Exception)null, ErrorXML);
					strProcessingResult = objError.ErrorCollectionXML;
					return objError.ErrorCollectionXML;
				}
			}
			catch (Exception Exp)
			{
				// Any exception, including a null navigator from an unmatched search, ends up here
				// as the general mark-as-source failure.
				objError.AppendError("DAMENGINE_DIGITALASSET_MARKASSOURCEASSETFORLINKFAILED", this.GetType().ToString(), "MarkAsSourceAssetForLink", Exp, null);
				strProcessingResult = objError.ErrorCollectionXML;
				return objError.ErrorCollectionXML;
			}
			// Reached only after a successful execution, returning the still-unused error object's
			// collection XML.
			return objError.ErrorCollectionXML;
		}
	}	
}
