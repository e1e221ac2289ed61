/*
 * Both methods turn parameter maps into per-entity batches of process data-field updates. Each
 * parameter is matched to a DATAFIELD in a process's RELEVANTDATAFIELDS XML, and the field's
 * STORAGE/NAVIGATIONPATH gives the target entity (element name, primary key name and value, Type)
 * and, where a RELATION node exists, relationship details. The completion path first reads the
 * parent process by subflow activity ID and matches ActualParameterID; the initialization path
 * receives the data-field navigator directly and matches FormalParameterID. Both group the
 * resulting ParameterMaps into EntityFacetCollections, send them to UpdateProcessDataFields with a
 * status, and wrap a non-empty result in ALEngineError XML, so null or empty means success.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Text;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
	/// <summary>
	/// This class contains properties & methods which give the information regarding Process Manager.
	/// </summary>
	///
	public partial class ProcessManagerClass : WelbezaBase
	{
		/// <summary>
		/// This function will update data fields of parent process when subflow is completed.
		/// </summary>
		private string UpdateProcessDataFieldsOnCompletion(List<EntityFacetCollection> lstEFObj, string SubflowActivityID)
		{
			// str_GetProcessXML receives GetHierarchialData's error result, which is null on
			// success. PXML first receives the query result through ref, then the update status,
			// then any error XML, so the final return carries whichever was set last.
			string str_GetProcessXML = null;
			string PXML = null;
			StringBuilder search_Process = null;
			OMInterface omObj = null;
			XPathDocument xpDoc = null;
			XPathNavigator XpNav_ProDoc = null;
			XPathNavigator XpNav_ProRecord = null;
			XPathNavigator XpNav_DataFields = null;
			XPathNavigator XpNav_DataField = null;
			XPathNavigator xPntemp = null;
			String PropertyType = null;
			String DataFieldName = null;
			String PKValue = null;
			String PKName = null;
			String StrRelatedTo = null;
			String DataFieldType = null;
			List<EntityFacetCollection> lstEFColl = null;
			EntityFacetCollection EFCollObj = null;
			ParameterMap PMobj = null;
			int elementIndex = -1;
			String strOverwriteBinderFiles = null;
            StringDictionary errorInfoDictionary = null;
            ALEngineError alError = null;

			// With an empty input list nothing is queried, and the method returns null.
			if (lstEFObj.Count > 0)
			{

				search_Process = new StringBuilder(1000);
				// The search selects the WORKFLOWPROCESS whose PROCESS_ACTIVITY relationship has
				// ACTIVITYID equal to the subflow activity ID, plus that process's
				// PROCESS_INFORMATION record with its RELEVANTDATAFIELDS. It runs with
				// AUTHORIZATIONREQUIRED set to FALSE.
				search_Process.AppendFormat(@"<SEARCH>
											<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
											<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
											<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
											<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
											<TARGETENTITY>
												<PRIVILEGENAME>READ</PRIVILEGENAME>
												<SELECTLIST>
													<EXPRESSION>
														<FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
														<ALIAS>WORKFLOWPROCESSID</ALIAS>
													</EXPRESSION>
												</SELECTLIST>						
												<FILTERLIST>
													<FILTER>
														<EXPRESSION>ACTIVITYID</EXPRESSION>
														<OPERATOR>EQUALTO</OPERATOR>
														<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
														<ISCASESENSITIVE>False</ISCASESENSITIVE>
														<RELATIONSHIPNAME>PROCESS_ACTIVITY</RELATIONSHIPNAME>
													</FILTER>
												</FILTERLIST>
												<RELATIONSHIP NAME='PROCESS_INFORMATION'>
													<SELECTLIST>
														<EXPRESSION>
															<FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
															<ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
														</EXPRESSION>
														<EXPRESSION>
															<FIELDNAME>RELEVANTDATAFIELDS</FIELDNAME>
															<ALIAS>RELEVANTDATAFIELDS</ALIAS>
														</EXPRESSION>	
													</SELECTLIST>
												</RELATIONSHIP>		                                          
											</TARGETENTITY>
										</SEARCH>", SubflowActivityID);

				omObj = new OMInterface(UserID, CurrentLanguage, TenantName);
				// A null return is taken as success, with PXML holding the result XML; any
				// non-null string is treated as error text and goes to the else branch.
				str_GetProcessXML = omObj.GetHierarchialData(search_Process.ToString(), ref PXML);

				if (str_GetProcessXML == null)
				{
					lstEFColl = new List<EntityFacetCollection>();
					xpDoc = new XPathDocument(new StringReader(PXML));
					XpNav_ProDoc = xpDoc.CreateNavigator();
					// Only the first WORKFLOWPROCESS is read. The result is expected to contain it
					// together with the PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS
					// path, because both navigators are dereferenced without checks.
					XpNav_ProRecord = XpNav_ProDoc.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
					XpNav_DataFields = XpNav_ProRecord.SelectSingleNode(@"PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");

					foreach (EntityFacetCollection objEFColl in lstEFObj)
					{
						foreach (ParameterMap paraMapObj in objEFColl.ParameterMapList)
						{
							// Parameters whose ActualParameterID matches no DATAFIELDID in the
							// parent's data fields are skipped silently.
							XpNav_DataField = XpNav_DataFields.SelectSingleNode(@"PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + paraMapObj.ActualParameterID + "']");
							if (XpNav_DataField != null)
							{
								DataFieldName = XpNav_DataField.SelectSingleNode(@"DATAFIELDNAME").Value;

								// BASICTYPE wins over DECLAREDTYPE. DataFieldType is not reset per
								// parameter, so a field with neither keeps the previous
								// parameter's type, or null for the first.
								if (XpNav_DataField.SelectSingleNode(@"DATATYPE/BASICTYPE") != null)
								{
									DataFieldType = XpNav_DataField.SelectSingleNode(@"DATATYPE/BASICTYPE").Value;
								}
								else if (XpNav_DataField.SelectSingleNode(@"DATATYPE/DECLAREDTYPE") != null)
								{
									DataFieldType = XpNav_DataField.SelectSingleNode(@"DATATYPE/DECLAREDTYPE").Value;
								}

								strOverwriteBinderFiles = null;
								if (XpNav_DataField.SelectSingleNode(@"OVERWRITEBINDERFILES") != null)
								{
									strOverwriteBinderFiles = XpNav_DataField.SelectSingleNode(@"OVERWRITEBINDERFILES").Value;
								}

								// Without a NAVIGATIONPATH the field produces no update. Otherwise
								// the path shape below decides where the entity and relation
								// details come from.
								xPntemp = XpNav_DataField.SelectSingleNode(@"STORAGE/NAVIGATIONPATH");

								if (xPntemp != null)
								{
									// First case: the path's first node has a RELATION child, and
									// that child has an element carrying a Type attribute; that
									// typed element is the entity.
									XpNav_DataField = xPntemp.SelectSingleNode(@"child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
									if (XpNav_DataField != null)
									{
										// If the typed element has its own RELATION child, the map
										// takes that relation's TypeName and PrimaryKeyName. This
										// branch sets no OverwriteBinderFiles or TransferType.
										XpNav_DataField = XpNav_DataField.SelectSingleNode(@"child::node()[@Type='RELATION']");
										if (XpNav_DataField != null)
										{
											PMobj = new ParameterMap();
											PMobj.TypeName = XpNav_DataField.GetAttribute("TypeName", "");
											PMobj.TypePrimaryKeyName = XpNav_DataField.GetAttribute("PrimaryKeyName", "");
											// MoveToParent steps back from the RELATION child to
											// the typed element, so the key, Type and name below
											// describe the entity, not the relation.
											XpNav_DataField.MoveToParent();

											PKName = XpNav_DataField.GetAttribute("PrimaryKeyName", "");
											PKValue = XpNav_DataField.GetAttribute("PrimaryKeyValue", "");
											PropertyType = XpNav_DataField.GetAttribute("Type", "");
											StrRelatedTo = XpNav_DataField.Name;

											PMobj.ParameterName = DataFieldName;
											PMobj.ParameterValue = paraMapObj.ParameterValue;
											PMobj.DataType = DataFieldType;

											EFCollObj = new EntityFacetCollection(StrRelatedTo, PKName, PKValue, PropertyType);
										}
										else
										{
											// XpNav_DataField is null at this point after the
											// failed RELATION lookup, so the typed element is
											// selected again from the path.
											XpNav_DataField = xPntemp.SelectSingleNode(@"child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");

											PKName = XpNav_DataField.GetAttribute("PrimaryKeyName", "");
											PKValue = XpNav_DataField.GetAttribute("PrimaryKeyValue", "");
											PropertyType = XpNav_DataField.GetAttribute("Type", "");
											StrRelatedTo = XpNav_DataField.Name;

											PMobj = new ParameterMap();
											PMobj.ParameterName = DataFieldName;
											PMobj.ParameterValue = paraMapObj.ParameterValue;
											PMobj.DataType = DataFieldType;
											if (DataFieldType.ToUpper() == "BINDER")
											{
												// A binder field with no OVERWRITEBINDERFILES value,
												// or an empty one, gets "FALSE". Note that
												// strOverwriteBinderFiles is reset for each
												// parameter.
												if (!string.IsNullOrEmpty(strOverwriteBinderFiles))
												{
													PMobj.OverwriteBinderFiles = strOverwriteBinderFiles;
												}
												else
												{
													PMobj.OverwriteBinderFiles = "FALSE";
												}
											}
											EFCollObj = new EntityFacetCollection(StrRelatedTo, PKName, PKValue, PropertyType);
										}
									}
									else
									{
										// Second case: there is no typed grandchild, but the first
										// node has a RELATION child. The map records that
										// relation's TypeName, key name and element name as
										// RelationshipName, plus the incoming map's TransferType.
										// The entity is the path's first node.
										XpNav_DataField = xPntemp.SelectSingleNode(@"child::node()/child::node()[@Type='RELATION']");
										if (XpNav_DataField != null)
										{
											PMobj = new ParameterMap();
											PMobj.ParameterName = DataFieldName;
											PMobj.ParameterValue = paraMapObj.ParameterValue;
											PMobj.DataType = DataFieldType;
											PMobj.TypeName = XpNav_DataField.GetAttribute("TypeName", "");
											PMobj.TypePrimaryKeyName = XpNav_DataField.GetAttribute("PrimaryKeyName", "");
											PMobj.RelationshipName = XpNav_DataField.Name;
											PMobj.TransferType = paraMapObj.TransferType;

											// The navigator is moved to the path's first node to
											// read the entity's key attributes.
											XpNav_DataField = xPntemp.SelectSingleNode(@"child::node()");

											PKName = XpNav_DataField.GetAttribute("PrimaryKeyName", "");
											PKValue = XpNav_DataField.GetAttribute("PrimaryKeyValue", "");
											PropertyType = XpNav_DataField.GetAttribute("Type", "");
											StrRelatedTo = XpNav_DataField.Name;

											EFCollObj = new EntityFacetCollection(StrRelatedTo, PKName, PKValue, PropertyType);
										}
										else
										{
											// Last case: the path's first node is the entity
											// itself. If the path has no child node at all,
											// nothing new is built here.
											XpNav_DataField = xPntemp.SelectSingleNode(@"child::node()");
											if (XpNav_DataField != null)
											{
												PKName = XpNav_DataField.GetAttribute("PrimaryKeyName", "");
												PKValue = XpNav_DataField.GetAttribute("PrimaryKeyValue", "");
												PropertyType = XpNav_DataField.GetAttribute("Type", "");
												StrRelatedTo = XpNav_DataField.Name;

												PMobj = new ParameterMap();
												PMobj.ParameterName = DataFieldName;
												PMobj.ParameterValue = paraMapObj.ParameterValue;
												PMobj.DataType = DataFieldType;
												if (DataFieldType.ToUpper() == "BINDER")
												{
													if (!string.IsNullOrEmpty(strOverwriteBinderFiles))
													{
														PMobj.OverwriteBinderFiles = strOverwriteBinderFiles;
													}
													else
													{
														PMobj.OverwriteBinderFiles = "FALSE";
													}
												}
												EFCollObj = new EntityFacetCollection(StrRelatedTo, PKName, PKValue, PropertyType);
											}
										}
									}


									// Contains and IndexOf rely on EntityFacetCollection's
									// equality. The first parameter resolving to an entity creates
									// its collection, and later ones judged equal are appended to
									// it. For example, two fields on the same entity produce one
									// collection holding two maps.
									if (!lstEFColl.Contains(EFCollObj))
									{
										EFCollObj.AddDataField(PMobj);
										lstEFColl.Add(EFCollObj);
									}
									else
									{
										elementIndex = lstEFColl.IndexOf(EFCollObj);
										if (elementIndex >= 0)
										{
											lstEFColl[elementIndex].AddDataField(PMobj);
										}
									}
								}

							}
						}
					}

					// "COMPLETED" is the status passed on. A null or empty result means success
					// and is returned unchanged at the end.
					PXML = UpdateProcessDataFields("COMPLETED", lstEFColl);

					if (!string.IsNullOrEmpty(PXML))
					{
                        errorInfoDictionary = new StringDictionary();
                        errorInfoDictionary.Add("MOREINFO", "Error while updating process data fields.");
                        alError = new ALEngineError();
                        // The returned error text is attached as inner detail under
                        // PROCESS_MODIFICATION_FAILED, and the serialized collection replaces
                        // PXML.
                        alError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateProcessDataFieldsOnCompletion()", null, errorInfoDictionary, null, PXML);
                        PXML = alError.ErrorCollectionXML;

						return PXML;
					}
				}
				else
				{
                    // The read failure records the activity ID and the full search XML as context,
                    // with the returned error text as inner detail.
                    errorInfoDictionary = new StringDictionary();
                    errorInfoDictionary.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                    errorInfoDictionary.Add("INPUTXML", search_Process.ToString());
                    errorInfoDictionary.Add("MOREINFO", "Error in  GetHierarchialData(), while getting parent process.");
                    alError = new ALEngineError();
                    alError.AppendError("PROCESS_READ_FAILED", this.GetType().ToString(), "UpdateProcessDataFieldsOnCompletion()", null, errorInfoDictionary, null, str_GetProcessXML);
                    PXML = alError.ErrorCollectionXML;

					return PXML;
				}

			}

			// Reached with null for an empty input list, or with the update's null or empty status
			// on success.
			return PXML;
		}

		/// <summary>
		/// This Function returns errorStatus
		/// </summary>
		/// <returns>errorStatus</returns>
		private string UpdateProcessDataFieldsOnProcessInitialization(List<EntityFacetCollection> lstEFColl, XPathNavigator XpNavRDF, string str_Workflowcategory, string str_ProcessStatus)
		{
			String str_Status = null;
			String str_DataFieldName = null;
			XPathNavigator XpNavTemp = null;
			XPathNavigator XpNavTemp1 = null;
			XPathNavigator XpNavChild = null;
			String PropertyType = null;
			String PKValue = null;
			String PKName = null;
			String StrRelatedTo = null;
			String DataFieldType = null;
			// BasicTransferType comes from the process's own TRANSFERTYPE, not the incoming map.
			// It is not reset per parameter, so a field without TRANSFERTYPE can inherit the
			// previous field's value.
			String BasicTransferType = null;
			List<EntityFacetCollection> EFCollList = null;
			EntityFacetCollection objEFCollec = null;
			ParameterMap paramMapObj = null;
            String strOverwriteBinderFiles = null;
            StringDictionary errorInfoDictionary = null;
            ALEngineError alError = null;


			// Grouped collections are built fresh here; the input list is only read.
			EFCollList = new List<EntityFacetCollection>();
			foreach (EntityFacetCollection EFColl in lstEFColl)
			{
				foreach (ParameterMap PMap in EFColl.ParameterMapList)
				{
					XpNavTemp = XpNavRDF.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + PMap.FormalParameterID + "']");

					if (XpNavTemp != null)
					{
						str_DataFieldName = XpNavTemp.SelectSingleNode(@"DATAFIELDNAME").Value;
						if (XpNavTemp.SelectSingleNode(@"DATATYPE/BASICTYPE") != null)
						{
							DataFieldType = XpNavTemp.SelectSingleNode(@"DATATYPE/BASICTYPE").Value;
						}
						else if (XpNavTemp.SelectSingleNode(@"DATATYPE/DECLAREDTYPE") != null)
						{
							DataFieldType = XpNavTemp.SelectSingleNode(@"DATATYPE/DECLAREDTYPE").Value;
						}

						if (XpNavTemp.SelectSingleNode(@"TRANSFERTYPE") != null)
						{
							BasicTransferType = XpNavTemp.SelectSingleNode(@"TRANSFERTYPE").Value;
						}

						// Resetting per parameter keeps one field's OVERWRITEBINDERFILES from
						// leaking into the next field's binder default.
						strOverwriteBinderFiles = null;
						if (XpNavTemp.SelectSingleNode(@"OVERWRITEBINDERFILES") != null)
						{
							strOverwriteBinderFiles = XpNavTemp.SelectSingleNode(@"OVERWRITEBINDERFILES").Value;
						}
						
						XpNavTemp1 = XpNavTemp.SelectSingleNode(@"STORAGE/NAVIGATIONPATH");
						if (XpNavTemp1 != null)
						{
							// First case: a typed element under the path's RELATION child is the
							// entity. Unlike the completion path, there is no check for a deeper
							// RELATION, and the binder default is applied here.
							XpNavChild = XpNavTemp1.SelectSingleNode(@"child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
							if (XpNavChild != null)
							{
								PKName = XpNavChild.GetAttribute("PrimaryKeyName", "");
								PKValue = XpNavChild.GetAttribute("PrimaryKeyValue", "");
								PropertyType = XpNavChild.GetAttribute("Type", "");
								StrRelatedTo = XpNavChild.Name;

								paramMapObj = new ParameterMap();
								paramMapObj.ParameterName = str_DataFieldName;
								paramMapObj.ParameterValue = PMap.ParameterValue;
								paramMapObj.DataType = DataFieldType;
								if (DataFieldType.ToUpper() == "BINDER")
								{
									if (!string.IsNullOrEmpty(strOverwriteBinderFiles))
									{
										paramMapObj.OverwriteBinderFiles = strOverwriteBinderFiles;
									}
									else
									{
										paramMapObj.OverwriteBinderFiles = "FALSE";
									}
								}
								objEFCollec = new EntityFacetCollection(StrRelatedTo, PKName, PKValue, PropertyType);
							}
							else
							{
								// Second case: the RELATION child supplies TypeName, key name and
								// RelationshipName. TransferType is set only when the data field
								// declared one.
								XpNavChild = XpNavTemp1.SelectSingleNode(@"child::node()/child::node()[@Type='RELATION']");
								if (XpNavChild != null)
								{
									paramMapObj = new ParameterMap();
									paramMapObj.ParameterName = str_DataFieldName;
									paramMapObj.ParameterValue = PMap.ParameterValue;
									paramMapObj.DataType = DataFieldType;
									paramMapObj.TypeName = XpNavChild.GetAttribute("TypeName", "");
									paramMapObj.TypePrimaryKeyName = XpNavChild.GetAttribute("PrimaryKeyName", "");
									paramMapObj.RelationshipName = XpNavChild.Name;

									if (BasicTransferType != null)
									{
										paramMapObj.TransferType = BasicTransferType;
									}

									// The path's first node then supplies the entity's key, Type
									// and name.
									XpNavChild = XpNavTemp1.SelectSingleNode(@"child::node()");

									PKName = XpNavChild.GetAttribute("PrimaryKeyName", "");
									PKValue = XpNavChild.GetAttribute("PrimaryKeyValue", "");
									PropertyType = XpNavChild.GetAttribute("Type", "");
									StrRelatedTo = XpNavChild.Name;

									objEFCollec = new EntityFacetCollection(StrRelatedTo, PKName, PKValue, PropertyType);
								}
								else
								{
									// Last case: the path's first node is the entity itself.
									XpNavChild = XpNavTemp1.SelectSingleNode(@"child::node()");

									if (XpNavChild != null)
									{
										PKName = XpNavChild.GetAttribute("PrimaryKeyName", "");
										PKValue = XpNavChild.GetAttribute("PrimaryKeyValue", "");
										PropertyType = XpNavChild.GetAttribute("Type", "");
										StrRelatedTo = XpNavChild.Name;

										paramMapObj = new ParameterMap();
										paramMapObj.ParameterName = str_DataFieldName;
										paramMapObj.ParameterValue = PMap.ParameterValue;
										paramMapObj.DataType = DataFieldType;
										if (DataFieldType.ToUpper() == "BINDER")
										{
											if (!string.IsNullOrEmpty(strOverwriteBinderFiles))
											{
												paramMapObj.OverwriteBinderFiles = strOverwriteBinderFiles;
											}
											else
											{
												paramMapObj.OverwriteBinderFiles = "FALSE";
											}
										}
										objEFCollec = new EntityFacetCollection(StrRelatedTo, PKName, PKValue, PropertyType);
									}
								}
							}

							// Grouping matches the completion path: equal collections share one
							// entry, and each resolved parameter adds its map to it.
							if (!EFCollList.Contains(objEFCollec))
							{
								objEFCollec.AddDataField(paramMapObj);
								EFCollList.Add(objEFCollec);
							}

							else
							{
								int indexValue = EFCollList.IndexOf(objEFCollec);
								if (indexValue >= 0)
								{
									EFCollList[indexValue].AddDataField(paramMapObj);
								}
							}
						}
					}
				}
			}

			// If no parameter resolved, UpdateProcessDataFields is not called and null is
			// returned.
			if (EFCollList.Count > 0)
			{
				str_Status = UpdateProcessDataFields(str_ProcessStatus, EFCollList);

				if (!string.IsNullOrEmpty(str_Status))
				{
                    errorInfoDictionary = new StringDictionary();
                    errorInfoDictionary.Add("MOREINFO", "Error while updating process data fields.");
                    alError = new ALEngineError();
                    // A non-empty status is wrapped under PROCESS_MODIFICATION_FAILED, and the
                    // resulting collection XML replaces it as the return value.
                    alError.AppendError("PROCESS_MODIFICATION_FAILED", this.GetType().ToString(), "UpdateProcessDataFieldsOnProcessInitialization()", null, errorInfoDictionary, null, str_Status);
                    str_Status = alError.ErrorCollectionXML;
				}
			}
			return str_Status;
		}
	}
}
