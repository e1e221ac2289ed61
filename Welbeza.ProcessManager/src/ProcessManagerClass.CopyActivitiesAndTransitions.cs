/*
 * Builds the XML for a copy of a stored workflow process. The copy holds its activities, their
 * relation records and resources, and its transitions. Each activity gets a new ID, and stored
 * keys, attachments and values supplied by the user are adjusted along the way.
 * CopyProcessActivitiesAndTransitions walks the stored ACTIVITY elements and calls
 * CopyAssociatedResource for each ACTIVITY_RESOURCE. It then calls CopyTransitions with the
 * old-to-new activity ID table, so that copied transitions point at the copied activities.
 * GetXMLForCopyProcess copies one relation and recurses into its faceted child relations. Each
 * method returns serialized ALError XML on failure and puts the built text in an out parameter,
 * removing and overwriting child elements of the nodes it walks as it goes.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using log4net;
using System.IO;
using System.Xml.Linq;

namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : WelbezaBase
	{

		#region "Copy WorkFlowProcess"

		/// <summary>
		/// Copies every record of one relation into a run of wrapper elements. The relation is the
		/// first element anywhere under WFProcessNode that has the same name as RelationShipNode.
		/// RelationShipNode is the schema node. Its PrimaryKey and Operation attributes, and its
		/// child relations marked Type='RELATION' and IsFacet='True', decide what is dropped and
		/// which children recurse. Returns serialized error XML, or null on success with the text
		/// in XML_CopyProcess. That text is empty when the relation is absent.
		/// </summary>
		private string GetXMLForCopyProcess(XmlNode RelationShipNode, XmlNode WFProcessNode, XmlNode Root_InputXML, bool CopyAttachment, out string XML_CopyProcess)
		{
			string ReturnXML = null;
			XmlNode objNode_CurrentRelation = null;
			XmlNode objNode_InputRelation = null;
			XmlNode objNode_CurInputAttr = null;
			XmlNode objNode_CurrAttrOfWF = null;
			XmlNode objNode_FileSystem = null;
			XmlNode objNode_CreatedBy = null;
			XmlNodeList objNodeList_FirstLevelChild = null;
			XmlNodeList objNodeList_InputAttributes = null;
			XmlNodeList objNodeList_FacetedChild = null;
			StringBuilder strBld_XML = null;
			StringBuilder strBld_Path = null;
			string strNameOfPrimaryKey = null;
			string strOperation = null;
			string strPathOfNode = null;
			bool IsInputIsAvailable = false;

			strBld_XML = new StringBuilder(500);
			strBld_Path = new StringBuilder(50);

			// This only tells whether Root_InputXML has children at all. Whether it holds this
			// relation is checked for each record.
			if ((Root_InputXML != null) && Root_InputXML.HasChildNodes)
				IsInputIsAvailable = true;

			// Both PrimaryKey and Operation are required. Either one missing ends the copy with an
			// EXCEP_INVALID_DATA error and a null XML_CopyProcess before any record is touched.
			// The cast requires RelationShipNode to be an element.
			if (((XmlElement)RelationShipNode).HasAttribute("PrimaryKey"))
				strNameOfPrimaryKey = ((XmlElement)RelationShipNode).GetAttribute("PrimaryKey");//Get primary key of the current entity
			else
			{
				ALError objError = new ALError(ErrorCodes.EXCEP_INVALID_DATA, "Primary key not found.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, RelationShipNode.OuterXml);
				ReturnXML = objError.Serialize();
				XML_CopyProcess = null;
				return ReturnXML;
			}

			if (((XmlElement)RelationShipNode).HasAttribute("Operation"))
				strOperation = ((XmlElement)RelationShipNode).GetAttribute("Operation");//Get Operation of the current entity
			else
			{
				ALError objError = new ALError(ErrorCodes.EXCEP_INVALID_DATA, "Operation not found for the current relationship.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, RelationShipNode.OuterXml);
				ReturnXML = objError.Serialize();
				XML_CopyProcess = null;
				return ReturnXML;
			}

			strPathOfNode = null;
			strBld_Path.Remove(0, strBld_Path.Length);
			// Uses descendant:: so that the first relation of that name anywhere under the given node
			// is found, not just a direct child.
			strBld_Path.AppendFormat("descendant::{0}", RelationShipNode.Name);
			objNode_CurrentRelation = WFProcessNode.SelectSingleNode(strBld_Path.ToString());
			if (objNode_CurrentRelation != null)
			{

				// Each child node of the found relation is handled as one record.
				objNodeList_FirstLevelChild = objNode_CurrentRelation.ChildNodes;

				if (objNodeList_FirstLevelChild.Count > 0)//If child nodes are present then iterate through each node
				{
					foreach (XmlNode objNode_CurrentFirstLevelChild in objNodeList_FirstLevelChild)
					{
						// Operation is compared without regard to case. ASSOCIATION copies only
						// the primary key value of each record. Any other value copies the whole
						// record, with input values laid over it.
						if (strOperation.ToUpper() != "ASSOCIATION")
						{
							if (IsInputIsAvailable == true)
							{
								// The descendant path is built afresh here, because the attribute
								// loop below reuses strBld_Path.
								objNode_InputRelation = Root_InputXML.SelectSingleNode(String.Format("descendant::{0}", RelationShipNode.Name));

								if (objNode_InputRelation != null)
								{
									// Only the first record under the input relation is read, and
									// its values are laid over every stored record. Given input
									// records A and B, only A's values are applied.
									objNodeList_InputAttributes = objNode_InputRelation.FirstChild.ChildNodes;//Get the first child node for input relationship and get it's child attributes

									foreach (XmlNode objNode_CurrentInputAttr in objNodeList_InputAttributes)
									{
										// The primary key and FILESYSTEM are never taken from
										// input. The lookup uses the upper-cased input name and
										// XPath is case-sensitive, so a stored element is found
										// only if its name is written in upper case.
										if ((objNode_CurrentInputAttr.Name.ToUpper() != strNameOfPrimaryKey.ToUpper()) && (objNode_CurrentInputAttr.Name.ToUpper() != "FILESYSTEM"))
										{
											strBld_Path.Remove(0, strBld_Path.Length);
											strBld_Path.Append(objNode_CurrentInputAttr.Name.ToUpper());
											objNode_CurrAttrOfWF = objNode_CurrentFirstLevelChild.SelectSingleNode(strBld_Path.ToString());
											if (objNode_CurrAttrOfWF == null)
												continue;

											// HasChildNodes is true even for an element that holds
											// only text, so the markup is copied in most cases.
											// The InnerText branch runs for an empty input element
											// and clears the stored value.
											if (objNode_CurrentInputAttr.HasChildNodes)
												objNode_CurrAttrOfWF.InnerXml = objNode_CurrentInputAttr.InnerXml;
											else
												objNode_CurrAttrOfWF.InnerText = objNode_CurrentInputAttr.InnerText;
										}
									}
								}
							}

							// The primary key element is removed from the record itself, inside
							// WFProcessNode's document, so the copy carries no stored key.
							objNode_CreatedBy = objNode_CurrentFirstLevelChild.SelectSingleNode(strNameOfPrimaryKey);

							if (objNode_CreatedBy != null)
								objNode_CurrentFirstLevelChild.RemoveChild(objNode_CreatedBy);

							objNode_FileSystem = objNode_CurrentFirstLevelChild.SelectSingleNode("FILESYSTEM");

							// With CopyAttachment false, FILESYSTEM is always dropped. With it
							// true, FILESYSTEM is kept only when it has child nodes, so an empty
							// FILESYSTEM never reaches the copy.
							if (CopyAttachment == false)
							{
								if (objNode_FileSystem != null)
									objNode_CurrentFirstLevelChild.RemoveChild(objNode_FileSystem);
							}
							else if ((objNode_FileSystem != null) && (objNode_FileSystem.HasChildNodes == false))
							{
								objNode_CurrentFirstLevelChild.RemoveChild(objNode_FileSystem);
							}

							strPathOfNode = null;
							// Only direct children of RelationShipNode count as facets. They are
							// matched on the attribute spelled Type, while the wrappers written
							// here use TYPE, and XPath attribute names are case-sensitive.
							strPathOfNode = @"child::node()[(@Type='RELATION') and (@IsFacet = 'True')]";
							objNodeList_FacetedChild = RelationShipNode.SelectNodes(strPathOfNode);

							if (objNodeList_FacetedChild.Count > 0)
							{
								// The output shape is <REL TYPE='RELATION'><RECORD>plain fields,
								// then each facet's recursive output</RECORD></REL>. The clone is
								// taken after the input overlay and the key removal, so it carries
								// both. Facets are stripped from the clone only, which leaves the
								// record whole for the recursive calls that search under it.
								strBld_XML.Append("<" + objNode_CurrentRelation.Name + " TYPE='RELATION'>");
								objNode_CurInputAttr = objNode_CurrentFirstLevelChild.CloneNode(true);
								//Remove all the relation nodes
								foreach (XmlNode objNode_CurrentFacetedRelation in objNodeList_FacetedChild)
								{
									//Select and remove the child relation nodes which are one lvl below than the current first lvl node
									objNode_CurrAttrOfWF = objNode_CurInputAttr.SelectSingleNode(objNode_CurrentFacetedRelation.Name);
									if (objNode_CurrAttrOfWF != null)
										objNode_CurInputAttr.RemoveChild(objNode_CurrAttrOfWF);
								}

								strBld_XML.Append("<" + objNode_CurInputAttr.Name + ">");
								strBld_XML.Append(objNode_CurInputAttr.InnerXml);

								//iterate through all child relation nodes & call the copy method recursively
								foreach (XmlNode objNode_CurrentFacetedRelation in objNodeList_FacetedChild)
								{
									// Each child relation is read from the current record. A
									// failing child stops the copy and its error is returned.
									ReturnXML = GetXMLForCopyProcess(objNode_CurrentFacetedRelation, objNode_CurrentFirstLevelChild, Root_InputXML, CopyAttachment, out XML_CopyProcess);
									if (!String.IsNullOrEmpty(ReturnXML))
									{
										XML_CopyProcess = null;
										return ReturnXML;
									}
									// A child relation with no records returns an empty
									// XML_CopyProcess and adds nothing inside the record.
									if (String.IsNullOrEmpty(ReturnXML) && !String.IsNullOrEmpty(XML_CopyProcess))
										strBld_XML.Append(XML_CopyProcess);
								}

								strBld_XML.Append("</" + objNode_CurInputAttr.Name + ">");
							}
							else
							{
								// Without facets, the whole record, tag included, goes inside the
								// wrapper. Each record gets its own wrapper, so two records give
								// two REL elements side by side.
								strBld_XML.Append("<" + objNode_CurrentRelation.Name + " TYPE='RELATION'>");
								strBld_XML.Append(objNode_CurrentFirstLevelChild.OuterXml);

							}

							strBld_XML.Append("</" + objNode_CurrentRelation.Name + ">");
						}
						else
						{
							// The wrapper holds only the key text, as in <REL
							// TYPE='RELATION'>42</REL>. The key element is read here and not
							// removed.
							strBld_XML.Append("<" + objNode_CurrentRelation.Name + " TYPE='RELATION'>");
							strBld_XML.Append(objNode_CurrentFirstLevelChild.SelectSingleNode(strNameOfPrimaryKey).InnerText);
							strBld_XML.Append("</" + objNode_CurrentRelation.Name + ">");
						}
					}

				}
			}

			// This is reached on success, including when no matching relation was found, in which
			// case the text is empty.
			XML_CopyProcess = strBld_XML.ToString();

			return ReturnXML;
		}

		/// <summary>
		/// Copies the Process activities for the input nodes from the START node and its corresponding transitions
		/// </summary>
		/// <param name="CurrentProcessXML">Contains the node XML of the node to be copied</param>
		/// <param name="AssociationXML">contains the association XML of the node being copied</param>
		/// <param name="InputXML">Contais the input XML , that is passed by the user</param>
		/// <param name="CopyAttachments">Indicates whether to copy the attachments or not</param>
		/// <param name="ReturnXML">output out param</param>
		/// <param name="HT_ActDefID">Activity definition ID of each copied activity, keyed by its old activity ID</param>
		/// <returns>Error XML, if any</returns>
		private string CopyProcessActivitiesAndTransitions(string CurrentProcessXML, string AssociationXML, string InputXML, bool CopyAttachments, out string ReturnXML, out Hashtable HT_ActDefID)
		{
			string strErrorXML = null;
			XmlDocument objXMLDocument_CurrProc = null;
			XmlDocument objXMLDocument_InputXML = null;
			XmlDocument objXMLDocument_ActProcess = null;
			XmlDocument objXMLDocument_Association = null;

			XmlNode objNode_Root_CurrProc = null;
			XmlNode objNode_Root_ActProcess = null;
			XmlNode objNode_Root_AssociationXML = null;
			XmlNode objNode_InputActivity = null;
			XmlNode objNode_ActivityInformation = null;
			XmlNode objNode_CurrAttrOfWF = null;
			XmlNode objNode_CurAttrOfInput = null;
			XmlNode objNode_FileSystem = null;
			XmlNode objNode_CreatedBy = null;
			XmlNode objNode_CurrentActivity = null;
			XmlNode objNode_CurrentAssociation = null;

			XmlNodeList objNodeList_InputActivities = null;
			XmlNodeList objNodeList_InputAttributes = null;
			XmlNodeList objNodeList_FirstLevelChild = null;
			XmlNodeList objNodeList_AssociatedEntities = null;
			XmlNodeList objNodeList_AssociatedFacetedEntities = null;
			XmlNodeList objNodeList_Activities = null;

			StringBuilder strBld_XMLActivity = null;
			StringBuilder strBld = null;

			string strNameOfPrimaryKey = null;
			string strNameOfCurActivityPrimaryKey = null;
			string strNameOfTranPrimaryKey = null;
			string strOperation = null;
			string strPathOfNode = null;
			string strActivityResourceXML = null;
			string strActivityID = null;
			string strTransitionXML = null;
			string strActivityDefID = null;

			bool IsCheckInput = false;

			ALError objError = null;

			ulong ulong_OutID = 0;

			XmlNode objNode_ActivityAssociation = null;

			Hashtable HT_OldNewActID = null;

			// The table is created before any error return, so the caller always receives one. It
			// may be partly filled when an error stops the copy.
			HT_ActDefID = new Hashtable();

			strBld_XMLActivity = new StringBuilder();
			strBld = new StringBuilder();

			objXMLDocument_CurrProc = new XmlDocument();
			HT_OldNewActID = new Hashtable();

			//Load the Process activity for the current process
			objXMLDocument_CurrProc.LoadXml(CurrentProcessXML);
			// CurrentProcessXML is loaded into two documents. This one is the source that is read.
			// objXMLDocument_ActProcess is the copy whose activities are edited. Relation records
			// and ACTIVITY_RESOURCE are later read from the source, because the edited copy has
			// those relations removed.
			objNode_Root_CurrProc = objXMLDocument_CurrProc.DocumentElement;

			if (!String.IsNullOrEmpty(InputXML))
			{
				objXMLDocument_InputXML = new XmlDocument();
				objXMLDocument_InputXML.LoadXml(InputXML);
				// Only the first input ACTIVITY is used. When InputXML is empty or lacks this
				// path, IsCheckInput stays false, and objNode_InputActivity may be null when
				// passed on to CopyAssociatedResource.
				objNode_InputActivity = objXMLDocument_InputXML.SelectSingleNode("WORKFLOWPROCESS/PROCESS_ACTIVITY/ACTIVITY");
				if (objNode_InputActivity != null)
				{
					IsCheckInput = true;
				}
			}

			objXMLDocument_ActProcess = new XmlDocument();
			objXMLDocument_ActProcess.LoadXml(CurrentProcessXML);
			// ACTIVITYID is the key that input may never overwrite and that receives the new ID.
			strNameOfPrimaryKey = "ACTIVITYID";


			objNode_Root_ActProcess = objXMLDocument_ActProcess.SelectSingleNode("WORKFLOWPROCESS");


			objXMLDocument_Association = new XmlDocument();
			objXMLDocument_Association.LoadXml(AssociationXML);

			// The ASSOCIATION root lists, under PROCESS_ACTIVITY and PROCESS_TRANSITION, the
			// relation elements of activities and transitions, marked Type='RELATION'.
			objNode_Root_AssociationXML = objXMLDocument_Association.SelectSingleNode("ASSOCIATION");


			objNodeList_Activities = objNode_Root_CurrProc.SelectNodes("PROCESS_ACTIVITY/ACTIVITY");

			// With no stored activities nothing is written. ReturnXML becomes empty, transitions
			// are not copied and null is returned.
			if (objNodeList_Activities.Count > 0)
			{
				strBld_XMLActivity.Append("<PROCESS_ACTIVITY TYPE='RELATION'>");

				foreach (XmlNode objCurrentNode in objNodeList_Activities)
				{

					strActivityID = null;
					strActivityDefID = null;

					strActivityID = objCurrentNode.SelectSingleNode("ACTIVITYID").InnerText;

					strPathOfNode = null;
					// The old ID is placed as is between single quotes in the XPath literal, to
					// find the same activity in the edited copy.
					strPathOfNode = "PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID/text() = '" + strActivityID + "']";

					objNode_CurrentActivity = objNode_Root_ActProcess.SelectSingleNode(strPathOfNode);

					if (objNode_CurrentActivity != null)
					{
						objNode_ActivityInformation = objNode_CurrentActivity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");

						if (objNode_ActivityInformation != null)
						{
							strActivityDefID = objNode_ActivityInformation.SelectSingleNode("ACTIVITYDEFINITIONID").InnerText;
							// The table is keyed by the old ID. Hashtable.Add throws
							// ArgumentException if two activities share an ACTIVITYID. An activity
							// without ACTIVITY_INFORMATION gets no entry.
							HT_ActDefID.Add(strActivityID, strActivityDefID);
						}


						strPathOfNode = null;
						strPathOfNode = @"PROCESS_ACTIVITY/child::node()[(@Type='RELATION')]";

						// This list is the same on every pass. Each listed relation is removed
						// from the edited activity, so the copied body holds only plain fields.
						// Leaf relations are rebuilt below from the source. Relations that have
						// nested relations of their own are removed and not rebuilt in this
						// method.
						objNodeList_AssociatedEntities = objNode_Root_AssociationXML.SelectNodes(strPathOfNode);

						//Remove all the relations under short path
						if (objNodeList_AssociatedEntities.Count > 0)
						{
							foreach (XmlNode objNode_CurrentAssociatedEntity in objNodeList_AssociatedEntities)
							{
								objNode_CurrAttrOfWF = objNode_CurrentActivity.SelectSingleNode(objNode_CurrentAssociatedEntity.Name.ToUpper());

								if (objNode_CurrAttrOfWF != null)
									objNode_CurrentActivity.RemoveChild(objNode_CurrAttrOfWF);
							}
						}
						if (IsCheckInput == true)
						{
							strPathOfNode = null;
							strPathOfNode = @"child::node()[not(@TYPE='RELATION')]";

							// Relations of the input activity, marked TYPE='RELATION', are skipped
							// here and applied to each relation record further down.
							objNodeList_InputActivities = objNode_InputActivity.SelectNodes(strPathOfNode);

							if (objNodeList_InputActivities.Count > 0)
							{
								// The same single input ACTIVITY is applied to every copied
								// activity. A name that the stored activity lacks is skipped.
								foreach (XmlNode objNode_CurInputAttr in objNodeList_InputActivities)
								{
									if ((objNode_CurInputAttr.Name.ToUpper() != strNameOfPrimaryKey.ToUpper()) && (objNode_CurInputAttr.Name.ToUpper() != "FILESYSTEM"))
									{
										strBld.Remove(0, strBld.Length);
										strBld.AppendFormat("{0}", objNode_CurInputAttr.Name.ToUpper());
										objNode_CurAttrOfInput = objNode_CurrentActivity.SelectSingleNode(strBld.ToString());
										if (objNode_CurAttrOfInput == null)
											continue;
										if (objNode_CurInputAttr.HasChildNodes)
											objNode_CurAttrOfInput.InnerXml = objNode_CurInputAttr.InnerXml;
										else
											objNode_CurAttrOfInput.InnerText = objNode_CurInputAttr.InnerText;
									}
								}
							}

						}

						strNameOfCurActivityPrimaryKey = strNameOfPrimaryKey.ToUpper();

						// The value UniqueID.Read leaves in ulong_OutID replaces ACTIVITYID in the
						// edited copy. It is also stored against the old ID in HT_OldNewActID, the
						// table CopyTransitions uses to repoint transitions. This runs after the
						// input overlay, so the new ID is what the copy ends with.
						UniqueID.Read(ref ulong_OutID);
						objNode_CurrentActivity.SelectSingleNode(strNameOfCurActivityPrimaryKey).InnerText = ulong_OutID.ToString();
						HT_OldNewActID.Add(strActivityID, ulong_OutID.ToString());

						objNode_FileSystem = objNode_CurrentActivity.SelectSingleNode("FILESYSTEM");

						// FILESYSTEM follows the same rule as in GetXMLForCopyProcess. It is
						// dropped without CopyAttachments and kept only when not empty with it.
						if (CopyAttachments == false)
						{
							if (objNode_FileSystem != null)
								objNode_CurrentActivity.RemoveChild(objNode_FileSystem);
						}
						else if ((objNode_FileSystem != null) && (objNode_FileSystem.HasChildNodes == false))
						{
							objNode_CurrentActivity.RemoveChild(objNode_FileSystem);
						}

						strBld_XMLActivity.Append("<ACTIVITY>");
						// Only the inner XML is copied, so the new ACTIVITY element has none of
						// the stored element's attributes. It stays open so relations and
						// resources can be appended before it is closed.
						strBld_XMLActivity.Append(objNode_CurrentActivity.InnerXml);

						strPathOfNode = null;
						// Leaf relations are the PROCESS_ACTIVITY relations in the association XML
						// that have no RELATION children of their own.
						strPathOfNode = @"PROCESS_ACTIVITY/child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0)]";

						objNodeList_AssociatedFacetedEntities = objNode_Root_AssociationXML.SelectNodes(strPathOfNode);

						//Copy all the first level relation nodes
						if (objNodeList_AssociatedFacetedEntities.Count > 0)
						{

							foreach (XmlNode objNode_CurrentAssociatedEntity in objNodeList_AssociatedFacetedEntities)
							{
								// A leaf relation missing PrimaryKey or Operation aborts the whole
								// copy with ReturnXML null, including activities already built.
								// The error carries InputXML.
								if (((XmlElement)objNode_CurrentAssociatedEntity).HasAttribute("PrimaryKey"))
									strNameOfTranPrimaryKey = ((XmlElement)objNode_CurrentAssociatedEntity).GetAttribute("PrimaryKey");//Get primary key of the current entity
								else
								{
									objError = new ALError(ErrorCodes.EXCEP_INVALID_DATA, "Primary key not found.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, InputXML);
									strErrorXML = objError.Serialize();
									ReturnXML = null;
									return strErrorXML;
								}

								if (((XmlElement)objNode_CurrentAssociatedEntity).HasAttribute("Operation"))
									strOperation = ((XmlElement)objNode_CurrentAssociatedEntity).GetAttribute("Operation");//Get Operation of the current entity
								else
								{
									objError = new ALError(ErrorCodes.EXCEP_INVALID_DATA, "Operation not found for the current relationship.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, InputXML);
									strErrorXML = objError.Serialize();
									ReturnXML = null;
									return strErrorXML;
								}

								strPathOfNode = null;
								strBld.Remove(0, strBld.Length);
								strBld.AppendFormat("{0}", objNode_CurrentAssociatedEntity.Name.ToUpper());

								// The records are read from the source activity, because the
								// edited copy has already lost these relation elements.
								objNode_CurrentAssociation = objCurrentNode.SelectSingleNode(strBld.ToString());

								if (objNode_CurrentAssociation != null)
								{
									objNodeList_FirstLevelChild = objNode_CurrentAssociation.ChildNodes;

									if (objNodeList_FirstLevelChild.Count > 0)
									{
										foreach (XmlNode objNode_CurrentFirstLevelChild in objNodeList_FirstLevelChild)
										{
											if (strOperation.ToUpper() != "ASSOCIATION")
											{
												if (IsCheckInput == true)
												{
													// The relation name is used directly, because the
													// inner loop below reuses strBld.
													objNode_CurrAttrOfWF = objNode_InputActivity.SelectSingleNode(objNode_CurrentAssociatedEntity.Name.ToUpper());

													if (objNode_CurrAttrOfWF != null)
													{
														// As elsewhere, only the first record of the input
														// relation is used, and its values are applied to
														// every stored record.
														objNodeList_InputAttributes = objNode_CurrAttrOfWF.FirstChild.ChildNodes;

														foreach (XmlNode objNode_CurrentInputAttr in objNodeList_InputAttributes)
														{
															if ((objNode_CurrentInputAttr.Name.ToUpper() != strNameOfTranPrimaryKey.ToUpper()) && (objNode_CurrentInputAttr.Name.ToUpper() != "FILESYSTEM"))
															{
																strBld.Remove(0, strBld.Length);
																strBld.AppendFormat("{0}", objNode_CurrentInputAttr.Name.ToUpper());
																objNode_CurAttrOfInput = objNode_CurrentFirstLevelChild.SelectSingleNode(strBld.ToString());
																if (objNode_CurAttrOfInput == null)
																	continue;

																if (objNode_CurrentInputAttr.HasChildNodes)
																	objNode_CurAttrOfInput.InnerXml = objNode_CurrentInputAttr.InnerXml;
																else
																	objNode_CurAttrOfInput.InnerText = objNode_CurrentInputAttr.InnerText;
															}
														}
													}
												}

												// The relation's own primary key is removed from
												// each copied record. FILESYSTEM then follows the
												// CopyAttachments rule.
												objNode_CreatedBy = objNode_CurrentFirstLevelChild.SelectSingleNode(strNameOfTranPrimaryKey);

												if (objNode_CreatedBy != null)
													objNode_CurrentFirstLevelChild.RemoveChild(objNode_CreatedBy);

												objNode_FileSystem = objNode_CurrentFirstLevelChild.SelectSingleNode("FILESYSTEM");

												if (CopyAttachments == false)
												{
													if (objNode_FileSystem != null)
														objNode_CurrentFirstLevelChild.RemoveChild(objNode_FileSystem);
												}
												else if ((objNode_FileSystem != null) && (objNode_FileSystem.HasChildNodes == false))
												{
													objNode_CurrentFirstLevelChild.RemoveChild(objNode_FileSystem);
												}
												// Each record gets its own upper-cased wrapper. A
												// relation with three records adds three wrappers
												// inside ACTIVITY.
												strBld_XMLActivity.AppendFormat("<{0} TYPE='RELATION'>", objNode_CurrentAssociation.Name.ToUpper());
												strBld_XMLActivity.Append(objNode_CurrentFirstLevelChild.OuterXml);
												strBld_XMLActivity.AppendFormat("</{0}>", objNode_CurrentAssociation.Name.ToUpper());
											}
											else
											{
												strBld_XMLActivity.AppendFormat("<{0} TYPE='RELATION'>", objNode_CurrentAssociation.Name.ToUpper());
												// ASSOCIATION copies only the key text of the
												// related record.
												strBld_XMLActivity.Append(objNode_CurrentFirstLevelChild.SelectSingleNode(strNameOfTranPrimaryKey).InnerText);
												strBld_XMLActivity.AppendFormat("</{0}>", objNode_CurrentAssociation.Name.ToUpper());
											}
										}
									}
								}
							}
						}

						// ACTIVITY_RESOURCE is read from the source activity. Its copy goes inside
						// the open ACTIVITY element.
						objNode_ActivityAssociation = objCurrentNode.SelectSingleNode("ACTIVITY_RESOURCE");

						if (objNode_ActivityAssociation != null)
						{
							// objNode_InputActivity is null here when no input activity was given.
							strErrorXML = CopyAssociatedResource(objNode_ActivityAssociation, objNode_InputActivity, objNode_Root_AssociationXML, out strActivityResourceXML);

							if (!String.IsNullOrEmpty(strErrorXML))
							{

								ReturnXML = null;
								return strErrorXML;
							}
							strBld_XMLActivity.Append(strActivityResourceXML);
						}
						strBld_XMLActivity.Append("</ACTIVITY>");
					}
				}

				strBld_XMLActivity.Append("</PROCESS_ACTIVITY>");

				// The source root is passed, whose transitions still hold old activity IDs.
				// CopyTransitions swaps them using HT_OldNewActID.
				strErrorXML = CopyTransitions(HT_OldNewActID, objNode_Root_CurrProc, objNode_Root_AssociationXML, InputXML, out strTransitionXML);

				// If the transitions fail, ReturnXML still receives the activity XML without
				// transitions, and the error is returned with it.
				if (String.IsNullOrEmpty(strErrorXML))
					strBld_XMLActivity.Append(strTransitionXML);
			}

			ReturnXML = strBld_XMLActivity.ToString();
			return strErrorXML;
		}

		/// <summary>
		/// Builds the PROCESS_TRANSITION copy. It repoints ACTIVITYID values through
		/// Old_New_ActivityID and lays the first input TRANSITION over each transition. It drops
		/// TRANSITIONID and FILESYSTEM from each transition and from its leaf relation records,
		/// whatever the attachment setting. Leaf relations are wrapped as for activities.
		/// str_TransitionXML is empty when there is no PROCESS_TRANSITION or it has no TRANSITION.
		/// </summary>
		private string CopyTransitions(Hashtable Old_New_ActivityID, XmlNode WFProcessNode, XmlNode Root_AssociationXML, string InputXML, out string str_TransitionXML)
		{
			string strErrorXML = null;

			XmlDocument objXMLDocument_WFProc = null;
			XmlDocument objXMLDocument_Input = null;

			XmlNode objNode_Transition = null;
			XmlNode objNode_WFProcess = null;
			XmlNode objNode_CurrAttrOfWF = null;
			XmlNode objNode_CurAttrOfInput = null;
			XmlNode objNode_FileSystem = null;
			XmlNode objNode_CurrentEntity = null;
			XmlNode objNode_CurEntityAttr = null;
			XmlNode objNode_CurInputEntityAttr = null;
			XmlNode objNode_CreatedBy = null;
			XmlNode objNode_CurrentEntityInTrans = null;

			XmlNodeList objNodeList_Transitions = null;
			XmlNodeList objNodeList_InputEntityNode = null;
			XmlNodeList objNodeList_InputAttr = null;
			XmlNodeList objNodeList_AssociatedFacetedEntities = null;
			XmlNodeList objNodeList_FirstLevelChild = null;

			string strTransitionID = null;
			string strWFProcXML = null;
			string strNameOfCurTransPrimaryKey = null;
			string strOperation = null;
			string strEntityNode = null;

			StringBuilder strBld_XML = null;
			StringBuilder strBld_Path = null;
			bool blnCheckInput = false;
			ALError objError = null;

			strBld_Path = new StringBuilder();
			strBld_XML = new StringBuilder();

			objXMLDocument_WFProc = new XmlDocument();
			objNode_Transition = WFProcessNode.SelectSingleNode("PROCESS_TRANSITION");

			if (objNode_Transition != null)
			{
				strWFProcXML = objNode_Transition.InnerXml;

				IDictionaryEnumerator Enu = Old_New_ActivityID.GetEnumerator();
				while (Enu.MoveNext())
				{
					// Only whole ACTIVITYID elements are rewritten, so an old activity ID that is a
					// substring of another old ID, or that appears in some other value such as a
					// DESCRIPTION, is left as it is whatever the Hashtable enumeration order.
					strWFProcXML = strWFProcXML.Replace("<ACTIVITYID>" + Enu.Key.ToString() + "</ACTIVITYID>", "<ACTIVITYID>" + Enu.Value.ToString() + "</ACTIVITYID>");
				}

				// Writing the text back reparses it into WFProcessNode's document, so the source
				// transitions now carry the new IDs. With 12 mapped to 9001,
				// <ACTIVITYID>12</ACTIVITYID> becomes <ACTIVITYID>9001</ACTIVITYID>.
				objNode_Transition.InnerXml = strWFProcXML;



				if (!String.IsNullOrEmpty(InputXML))
				{
					objXMLDocument_Input = new XmlDocument();
					objXMLDocument_Input.LoadXml(InputXML);
					// Only the first input TRANSITION is used, and it is applied to every stored
					// transition.
					objNode_CurrentEntity = objXMLDocument_Input.SelectSingleNode("WORKFLOWPROCESS/PROCESS_TRANSITION/TRANSITION");

					if (objNode_CurrentEntity != null)
					{
						blnCheckInput = true;

					}
				}

				objXMLDocument_WFProc = new XmlDocument();
				// The copy is loaded after the ID rewrite, so it sees the new IDs. Removals and
				// overlays go to this copy, while leaf relation records are read from the source
				// transitions, which still hold them.
				objXMLDocument_WFProc.LoadXml(WFProcessNode.OuterXml);
				objNode_WFProcess = objXMLDocument_WFProc.SelectSingleNode("WORKFLOWPROCESS");

				//Get all the connectors from  the WorkFlowProcess
				objNodeList_Transitions = objNode_Transition.SelectNodes("TRANSITION");

				if (objNodeList_Transitions.Count > 0)
				{
					// This wrapper spells the attribute Type, while the other wrappers written
					// here use TYPE.
					strBld_XML.Append("<PROCESS_TRANSITION Type='RELATION'>");

					//Iterate through every connector node
					foreach (XmlNode objCurrentNode in objNodeList_Transitions)
					{
						//Get the transition ID
						strTransitionID = objCurrentNode.SelectSingleNode("TRANSITIONID").InnerText;

						//Select the individual Connector node from WorkFlowProcess
						objNode_CurrAttrOfWF = objNode_WFProcess.SelectSingleNode("PROCESS_TRANSITION/TRANSITION[TRANSITIONID/text() = '" + strTransitionID + "']");

						if (objNode_CurrAttrOfWF != null)
						{
							//Select all the short path Relations below the connector node
							strEntityNode = null;
							// Relations listed for transitions are removed from the copied
							// transition so that its body holds only plain fields.
							strEntityNode = @"PROCESS_TRANSITION/child::node()[(@Type='RELATION')]";

							objNodeList_InputEntityNode = Root_AssociationXML.SelectNodes(strEntityNode);

							//Remove all the relations under short path
							if (objNodeList_InputEntityNode.Count > 0)
							{
								foreach (XmlNode objNode_CurrentEntityNode in objNodeList_InputEntityNode)
								{
									objNode_CurEntityAttr = objNode_CurrAttrOfWF.SelectSingleNode(objNode_CurrentEntityNode.Name.ToUpper());

									if (objNode_CurEntityAttr != null)
										objNode_CurrAttrOfWF.RemoveChild(objNode_CurEntityAttr);
								}
							}

							//If user has passed the connector node as input then get the connector node
							if (blnCheckInput == true)
							{
								strEntityNode = null;
								strEntityNode = @"child::node()[not(@TYPE='RELATION')]";

								objNodeList_InputAttr = objNode_CurrentEntity.SelectNodes(strEntityNode);

								//Iterate for all the child node of the connector & replace it to the WorkFlowProcess children nodes
								if (objNodeList_InputAttr.Count > 0)
								{
									foreach (XmlNode objNode_CurrentInputAttr in objNodeList_InputAttr)
									{
										// TRANSITIONID and FILESYSTEM are never taken from input.
										// Other names overwrite only elements that already exist
										// under the upper-cased name.
										if ((objNode_CurrentInputAttr.Name.ToUpper() != "TRANSITIONID") && (objNode_CurrentInputAttr.Name.ToUpper() != "FILESYSTEM"))
										{
											strBld_Path.Remove(0, strBld_Path.Length);
											strBld_Path.AppendFormat("{0}", objNode_CurrentInputAttr.Name.ToUpper());
											objNode_CurAttrOfInput = objNode_CurrAttrOfWF.SelectSingleNode(strBld_Path.ToString());
											if (objNode_CurAttrOfInput == null)
												continue;

											if (objNode_CurrentInputAttr.HasChildNodes)
												objNode_CurAttrOfInput.InnerXml = objNode_CurrentInputAttr.InnerXml;
											else
												objNode_CurAttrOfInput.InnerText = objNode_CurrentInputAttr.InnerText;
										}
									}
								}
							}

							// Unlike ACTIVITYID, TRANSITIONID is removed and no new value is
							// written in its place.
							objNode_CreatedBy = objNode_CurrAttrOfWF.SelectSingleNode("TRANSITIONID");

							if (objNode_CreatedBy != null)
								objNode_CurrAttrOfWF.RemoveChild(objNode_CreatedBy);

							// remove the  File System Node
							objNode_FileSystem = objNode_CurrAttrOfWF.SelectSingleNode("FILESYSTEM");

							// Transitions take no attachment flag, so FILESYSTEM is always
							// dropped.
							if (objNode_FileSystem != null)
								objNode_CurrAttrOfWF.RemoveChild(objNode_FileSystem);

							//Append the Connector node into the final XML
							strBld_XML.Append("<TRANSITION>");
							strBld_XML.Append(objNode_CurrAttrOfWF.InnerXml);

							//Select all the first level associated entities below the transition node
							strEntityNode = null;
							strEntityNode = @"PROCESS_TRANSITION/child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0)]";

							objNodeList_AssociatedFacetedEntities = Root_AssociationXML.SelectNodes(strEntityNode);

							//Copy all the first level relation nodes
							if (objNodeList_AssociatedFacetedEntities.Count > 0)
							{

								foreach (XmlNode objNode_CurrentAssociatedEntity in objNodeList_AssociatedFacetedEntities)
								{
									// A leaf relation missing PrimaryKey or Operation ends the
									// copy with str_TransitionXML null.
									if (((XmlElement)objNode_CurrentAssociatedEntity).HasAttribute("PrimaryKey"))
										strNameOfCurTransPrimaryKey = ((XmlElement)objNode_CurrentAssociatedEntity).GetAttribute("PrimaryKey");//Get primary key of the current entity
									else
									{
										objError = new ALError(ErrorCodes.EXCEP_INVALID_DATA, "Primary key not found.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, InputXML);
										strErrorXML = objError.Serialize();
										str_TransitionXML = null;
										return strErrorXML;
									}

									if (((XmlElement)objNode_CurrentAssociatedEntity).HasAttribute("Operation"))
										strOperation = ((XmlElement)objNode_CurrentAssociatedEntity).GetAttribute("Operation");//Get Operation of the current entity
									else
									{
										objError = new ALError(ErrorCodes.EXCEP_INVALID_DATA, "Operation not found for the current relationship.", ErrorObjectType.Entity, "Entity", ErrorType.Error, null, InputXML);
										strErrorXML = objError.Serialize();
										str_TransitionXML = null;
										return strErrorXML;
									}

									strEntityNode = null;
									strBld_Path.Remove(0, strBld_Path.Length);
									strBld_Path.AppendFormat("{0}", objNode_CurrentAssociatedEntity.Name.ToUpper());
									// The relation is read from the source transition, because the
									// copy had it removed above.
									objNode_CurrentEntityInTrans = objCurrentNode.SelectSingleNode(strBld_Path.ToString());

									if (objNode_CurrentEntityInTrans != null)
									{
										objNodeList_FirstLevelChild = objNode_CurrentEntityInTrans.ChildNodes;

										if (objNodeList_FirstLevelChild.Count > 0)
										{
											foreach (XmlNode objNode_CurrentFirstLevelChild in objNodeList_FirstLevelChild)
											{
												if (strOperation.ToUpper() != "ASSOCIATION")
												{
													if (blnCheckInput == true)
													{
														// The relation name is used directly, because the
														// inner loop reuses strBld_Path.
														objNode_CurInputEntityAttr = objNode_CurrentEntity.SelectSingleNode(objNode_CurrentAssociatedEntity.Name.ToUpper());

														if (objNode_CurInputEntityAttr != null)
														{
															objNodeList_InputAttr = objNode_CurInputEntityAttr.FirstChild.ChildNodes;

															foreach (XmlNode objNode_CurrentInputAttr in objNodeList_InputAttr)
															{
																if ((objNode_CurrentInputAttr.Name.ToUpper() != strNameOfCurTransPrimaryKey.ToUpper()) && (objNode_CurrentInputAttr.Name.ToUpper() != "FILESYSTEM"))
																{
																	strBld_Path.Remove(0, strBld_Path.Length);
																	strBld_Path.AppendFormat("{0}", objNode_CurrentInputAttr.Name.ToUpper());
																	objNode_CurAttrOfInput = objNode_CurrentFirstLevelChild.SelectSingleNode(strBld_Path.ToString());
																	if (objNode_CurAttrOfInput == null)
																		continue;

																	if (objNode_CurrentInputAttr.HasChildNodes)
																		objNode_CurAttrOfInput.InnerXml = objNode_CurrentInputAttr.InnerXml;
																	else
																		objNode_CurAttrOfInput.InnerText = objNode_CurrentInputAttr.InnerText;
																}
															}
														}
													}

													// The relation's primary key and FILESYSTEM are
													// removed from each copied record.
													objNode_CreatedBy = objNode_CurrentFirstLevelChild.SelectSingleNode(strNameOfCurTransPrimaryKey);

													if (objNode_CreatedBy != null)
														objNode_CurrentFirstLevelChild.RemoveChild(objNode_CreatedBy);

													objNode_FileSystem = objNode_CurrentFirstLevelChild.SelectSingleNode("FILESYSTEM");

													if (objNode_FileSystem != null)
														objNode_CurrentFirstLevelChild.RemoveChild(objNode_FileSystem);

													// Each record gets its own upper-cased wrapper
													// inside TRANSITION.
													strBld_XML.AppendFormat("<{0} TYPE='RELATION'>", objNode_CurrentEntityInTrans.Name.ToUpper());
													strBld_XML.Append(objNode_CurrentFirstLevelChild.OuterXml);
													strBld_XML.AppendFormat("</{0}>", objNode_CurrentEntityInTrans.Name.ToUpper());
												}
												else
												{
													// ASSOCIATION copies only the key text.
													strBld_XML.AppendFormat("<{0} TYPE='RELATION'>", objNode_CurrentEntityInTrans.Name.ToUpper());
													strBld_XML.Append(objNode_CurrentFirstLevelChild.SelectSingleNode(strNameOfCurTransPrimaryKey).InnerText);
													strBld_XML.AppendFormat("</{0}>", objNode_CurrentEntityInTrans.Name.ToUpper());
												}
											}

										}
									}
								}
							}

							strBld_XML.Append("</TRANSITION>");
						}
					}

					strBld_XML.Append("</PROCESS_TRANSITION>");

				}
			}
			// On success this is the finished PROCESS_TRANSITION text, or empty when there was
			// nothing to copy.
			str_TransitionXML = strBld_XML.ToString();
			return strErrorXML;
		}

		/// <summary>
		/// Copies every RESOURCE under an activity without its RESOURCEID or FILESYSTEM.
		/// ACTUAL_RESOURCE is nested from CopyActualResource. Only the first resource error is
		/// returned, and a failure does not stop the loop.
		/// </summary>
		private string CopyAssociatedResource(XmlNode Activity_ResourceNode, XmlNode Input_ActivityNode, XmlNode Root_AssociationXML, out string str_ResourceXML)
		{
			string strErrorXML = null;
			XmlNode objNode_CurrentResource = null;
			StringBuilder strBld_ResourceXML = null;
			XmlNode objNode_CreatedBy = null;
			XmlNode objNode_CurrentResourceAttr = null;
			XmlNode objNode_CurrentResrtcResource = null;
			XmlNodeList objNodeList_Child = null;
			XmlNodeList objNodeList_Resource = null;
			string strActualResourceXML = null;
			string strPathOfNode = null;
			StringBuilder strBld_Path = null;
			str_ResourceXML = string.Empty;
			bool blnCheckInput = false;

			strBld_ResourceXML = new StringBuilder(100);
			strBld_Path = new StringBuilder(40);

			// The wrapper is written even when there is no RESOURCE, giving an empty
			// ACTIVITY_RESOURCE element.
			strBld_ResourceXML.Append("<ACTIVITY_RESOURCE TYPE='RELATION'>");
			objNodeList_Resource = Activity_ResourceNode.SelectNodes("RESOURCE");

			foreach (XmlNode objNode_CurResrc in objNodeList_Resource)
			{
				strActualResourceXML = null;
				// ACTUAL_RESOURCE is copied before the relation removal below. Its copy therefore
				// survives even when the association XML lists it and it is removed from the
				// resource.
				objNode_CurrentResrtcResource = objNode_CurResrc.SelectSingleNode("ACTUAL_RESOURCE");

				if (objNode_CurrentResrtcResource != null)
				{
					// The first error is kept. The partial text in
					// strActualResourceXML is still appended when non-empty.
					string strResourceError = CopyActualResource(objNode_CurrentResrtcResource, Input_ActivityNode, Root_AssociationXML, out strActualResourceXML);
					if (String.IsNullOrEmpty(strErrorXML))
						strErrorXML = strResourceError;
				}

				// Once set, blnCheckInput is never reset. The input node is the same on every
				// pass, so the result does not change between resources.
				if (Input_ActivityNode != null)
				{
					objNode_CurrentResource = Input_ActivityNode.SelectSingleNode("ACTIVITY_RESOURCE/RESOURCE");
					if (objNode_CurrentResource != null)
					{
						blnCheckInput = true;
					}
				}

				strPathOfNode = null;
				strPathOfNode = @"PROCESS_ACTIVITY/ACTIVITY_RESOURCE/child::node()[(@Type='RELATION')]";

				// The same list is built on every pass. Listed relations are removed from the
				// stored resource itself, in the caller's source document.
				objNodeList_Child = Root_AssociationXML.SelectNodes(strPathOfNode);

				if (objNodeList_Child.Count > 0)
				{
					foreach (XmlNode objChildNode in objNodeList_Child)
					{
						objNode_CurrentResourceAttr = objNode_CurResrc.SelectSingleNode(objChildNode.Name.ToUpper());
						if (objNode_CurrentResourceAttr != null)
						{
							objNode_CurResrc.RemoveChild(objNode_CurrentResourceAttr);
						}
					}
				}

				if (blnCheckInput == true)
				{
					strPathOfNode = null;
					strPathOfNode = @"ACTIVITY_RESOURCE/RESOURCE/child::node()[not(@TYPE='RELATION')]";

					// This path takes the plain children of every input RESOURCE, not only the
					// first. When two input resources share a name, the later one's value is the
					// one left on the stored resource.
					objNodeList_Child = Input_ActivityNode.SelectNodes(strPathOfNode);

					if (objNodeList_Child.Count > 0)
					{
						foreach (XmlNode objChild in objNodeList_Child)
						{
							if ((objChild.Name.ToUpper() != "RESOURCEID") && (objChild.Name.ToUpper() != "FILESYSTEM"))
							{
								strBld_Path.Remove(0, strBld_Path.Length);
								strBld_Path.AppendFormat("{0}", objChild.Name.ToUpper());
								objNode_CurrentResource = objNode_CurResrc.SelectSingleNode(strBld_Path.ToString());
								if (objChild.HasChildNodes)
									objNode_CurrentResource.InnerXml = objChild.InnerXml;
								else
									objNode_CurrentResource.InnerText = objChild.InnerText;
							}
						}
					}
				}

				// RESOURCEID and FILESYSTEM are always removed, whatever the attachment setting of
				// the caller.
				objNode_CreatedBy = objNode_CurResrc.SelectSingleNode("RESOURCEID");

				if (objNode_CreatedBy != null)
					objNode_CurResrc.RemoveChild(objNode_CreatedBy);

				objNode_CurrentResource = objNode_CurResrc.SelectSingleNode("FILESYSTEM");

				if (objNode_CurrentResource != null)
					objNode_CurResrc.RemoveChild(objNode_CurrentResource);

				strBld_ResourceXML.Append("<RESOURCE>");
				strBld_ResourceXML.Append(objNode_CurResrc.InnerXml);
				// The result has the form <RESOURCE>plain fields<ACTUAL_RESOURCE
				// TYPE='RELATION'>copied text</ACTUAL_RESOURCE></RESOURCE>. The inner wrapper is
				// left out when the copied text is empty.
				if (!String.IsNullOrEmpty(strActualResourceXML))
					strBld_ResourceXML.AppendFormat("<ACTUAL_RESOURCE TYPE='RELATION'>{0}</ACTUAL_RESOURCE>", strActualResourceXML);
				strBld_ResourceXML.Append("</RESOURCE>");
			}

			strBld_ResourceXML.AppendFormat("</ACTIVITY_RESOURCE>");
			str_ResourceXML = strBld_ResourceXML.ToString();
			return strErrorXML;
		}
		#endregion

		
	}

}
