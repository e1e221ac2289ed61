/*
 * Removes a set of child assets from a parent digital asset's current content revision. It first
 * finds the section holding the parent and checks the caller's modify permission against that
 * section's owner and security policy. It then reads the parent's current revision and its list of
 * child assets. For each child ID in the input XML it queues an entity update that clears the
 * child flag, plus a relation removal. When the input count equals the existing child count, it
 * also queues an update marking the parent as having no children. The queued operations run in one
 * Execute call, and every path returns the engine's error collection XML.
 */
using System;
using System.Xml;

using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines.AuditsEngine;

namespace Welbeza.Services.Engines.DAMEngine
{
	public partial class DigitalAsset : ALBaseEngine
	{
		/// <summary>
		/// ChildAssetIDListXML must load as XML, or the catch handles the failure. The result holds
		/// only the errors appended along the way, so it carries no error entries when the method
		/// succeeds.
		/// </summary>
		public string DisAssociateParentChild(ulong ParentAssetID,string ChildAssetIDListXML)
		{			
			string OUTPUTXML = null;

			XmlDocument ONInputXmlDoc = null;                    
			XmlNodeList ONInputXmlNodeList = null;
			XmlDocument ONOutputXmlDoc = null;
			string ONOutputXML = null;
			XmlNode SecurityPolicyNode = null;
			XmlNode OwnerNode = null;
			XmlDocument OutputXmlDoc = null;
			XmlNode DigitalAsset = null;
			XmlNode DigitalAssetID = null;
			XmlDocument CROutputXmlDoc = null;
			XmlNode ContentRevisionNode = null;		
			string ContentRevisionID = null;
			XmlNodeList ChildAssetRevisionNodes = null;

			try
			{
				// Nothing queued here touches data until the single Execute call near the end.
				QMQueueObj = new OperationQueue(true);
				
				OutputXmlDoc = new XmlDocument();

				SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.SortColumnName = "SECTIONID";
				SearchObj.SortOrder = "ASC";
				// Only the first section, by ascending SECTIONID, is used for the permission
				// check.
				SearchObj.MaxResultSize = 1;
				SearchObj.Init("SECTION", "ENTITY");		
				SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", ParentAssetID.ToString(), false, "SECTION.SECTION_DIGITALASSET");
				SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
				SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");
				ONOutputXML = null;
				ErrorXML = SearchObj.DoSearch(ref ONOutputXML);
				if(ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONREADFAILED", this.GetType().ToString(),"DisAssociateParentChild",null,ErrorXML);
					OUTPUTXML = ALEngineErrorObj.ErrorCollectionXML;
					return OUTPUTXML;
				}			

				ONOutputXmlDoc = new XmlDocument();
				ONOutputXmlDoc.LoadXml(ONOutputXML);
				// SelectSingleNode returns null when a path is absent; the null checks below turn
				// each absence into a distinct error.
				SecurityPolicyNode = ONOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY");
				OwnerNode = ONOutputXmlDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
				
				if (OwnerNode != null) 
				{					
					if (SecurityPolicyNode != null) 
					{
						// The owner ID and the policy's POLICYDETAILS inner XML are checked for
						// the modify permission. If POLICYDETAILS is missing, the resulting
						// exception ends up in the catch block.
						if(!SectionObj.IsAccessAllowed(OwnerNode.InnerText, SecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION")) //Here we get the owner of that relation by back tracking
						{
							ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_ACCESSDENIED",this.GetType().ToString(),"DisAssociateParentChild",null,null);
							OUTPUTXML = ALEngineErrorObj.ErrorCollectionXML;
							return OUTPUTXML;
						}	
					}
					else
					{
						ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECURITYPOLICYNOTFOUND",this.GetType().ToString(),"DisAssociateParentChild",null,null);
						OUTPUTXML = ALEngineErrorObj.ErrorCollectionXML;
						return OUTPUTXML;
					}
				}
				else
				{
					ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_SECTIONOWNERNOTFOUND",this.GetType().ToString(),"DisAssociateParentChild",null,null);
					OUTPUTXML = ALEngineErrorObj.ErrorCollectionXML;
					return OUTPUTXML;
				}

				SearchObj = new SearchHelper(base.UserID, base.Language, base.TenantName);
				SearchObj.SearchAllFacets = false;
				SearchObj.SortColumnName = "CONTENTREVISIONID";
				SearchObj.SortOrder = "ASC";
				SearchObj.MaxResultSize = 1;
				SearchObj.Init("CONTENTREVISION", "ENTITY");
				// Filtering through DIGITALASSET_CURRENTREVISION restricts the read to the
				// parent's current revision, together with that revision's child asset IDs.
				SearchObj.AddFilter("DIGITALASSETID", "EQUALTO", ParentAssetID.ToString(), false, "CONTENTREVISION.DIGITALASSET_CURRENTREVISION");
				SearchObj.AddFields("CONTENTREVISIONID", "CONTENTREVISION");
				SearchObj.AddFields("DIGITALASSETID", "CONTENTREVISION.CONTENTREVISION_CHILDASSET");
				ONOutputXML = null;
				ErrorXML = SearchObj.DoSearch(ref ONOutputXML);
				if(ErrorXML != null)
				{
					ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CURRENTCONTENTREVISIONREADFAILED", this.GetType().ToString(),"DisAssociateParentChild",null, ErrorXML);
					OUTPUTXML = ALEngineErrorObj.ErrorCollectionXML;
					return OUTPUTXML;
				}

				CROutputXmlDoc = new XmlDocument();
				CROutputXmlDoc.LoadXml(ONOutputXML);
				ContentRevisionNode = CROutputXmlDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");
				if (ContentRevisionNode != null)				
				{
					// This revision ID becomes the container ID for every relation removal queued
					// below.
					ContentRevisionID = ContentRevisionNode.SelectSingleNode("CONTENTREVISIONID").InnerText;
					ChildAssetRevisionNodes = ContentRevisionNode.SelectNodes("CONTENTREVISION_CHILDASSET/DIGITALASSET");					
				}
				else
				{
					ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_CURRENTCONTENTREVISIONNOTFOUND",this.GetType().ToString(),"DisAssociateParentChild",null,null);
					OUTPUTXML = ALEngineErrorObj.ErrorCollectionXML;
					return OUTPUTXML;
				}

				ONInputXmlDoc = new XmlDocument();
				ONInputXmlDoc.LoadXml(ChildAssetIDListXML);
				// The descendant path matches DIGITALASSETID at any depth. For example, a list
				// holding IDs 5 and 7 yields two nodes.
				ONInputXmlNodeList = ONInputXmlDoc.SelectNodes("//DIGITALASSETID");					
										
				// One element is built once and reused. Its ID text is overwritten for each child,
				// and OuterXml is read as a string when each operation is queued.
				DigitalAsset = OutputXmlDoc.CreateElement("DIGITALASSET");
				DigitalAssetID = OutputXmlDoc.CreateElement("DIGITALASSETID");
				DigitalAsset.AppendChild(DigitalAssetID);
				
				ContentRevisionNode = OutputXmlDoc.CreateElement("ISCHILD");							
				ContentRevisionNode.InnerText = "0"; //Which means the asset is not a child asset fo any another content revision
				DigitalAsset.AppendChild(ContentRevisionNode);

				foreach(XmlNode ONInputNode in ONInputXmlNodeList)
				{
					DigitalAssetID.InnerText = ONInputNode.InnerText;

					// Two operations are queued per child: an ISCHILD=0 update on the child
					// entity, then removal of its CONTENTREVISION_CHILDASSET link.
					OperObj = new Operation("ENTITY", "UPDATEDATA");
					OperObj.AddParameter("INPUTXML", DigitalAsset.OuterXml);
					QMQueueObj.AddOperation(OperObj);

					OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
					OperObj.AddParameter("CONTAINERID", ContentRevisionID);
					OperObj.AddParameter("CONTAINSID", ONInputNode.InnerText);
					OperObj.AddParameter("RELATIONSHIPNAME", "CONTENTREVISION_CHILDASSET");                    
					QMQueueObj.AddOperation(OperObj);
				}

				// Only counts are compared, not IDs, and duplicate input IDs each count. For
				// example, 3 existing children and 3 listed IDs cause the parent to get
				// HASCHILDS=0.
				if (ChildAssetRevisionNodes.Count == ONInputXmlNodeList.Count) //Here it means if all child assets are getting disassociated, then the parent assets is no longer going to a a child asset, it can become an independednt asset
				{
					// ISCHILD is dropped so the parent's update carries only HASCHILDS.
					DigitalAsset.RemoveChild(DigitalAsset.SelectSingleNode("ISCHILD"));

					ContentRevisionNode = OutputXmlDoc.CreateElement("HASCHILDS");							
					ContentRevisionNode.InnerText = "0"; //Which means the asset do not have any child assets
					DigitalAsset.AppendChild(ContentRevisionNode);

					DigitalAssetID.InnerText = ParentAssetID.ToString();
					OperObj = new Operation("ENTITY", "UPDATEDATA");
					OperObj.AddParameter("INPUTXML", DigitalAsset.OuterXml);
					QMQueueObj.AddOperation(OperObj);
				}				

				// With an empty input list nothing runs. Even when 0 equals 0 above queued a
				// parent update, that update is not executed.
				if(ONInputXmlNodeList.Count > 0)
				{
					OMIObj = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
					OperationXML = QMQueueObj.Xml;
					// A failure here is recorded but does not return early; the error reaches the
					// caller through the final return.
					ErrorXML = OMIObj.Execute(ref OperationXML);
					if (ErrorXML != null && ErrorXML != null)
					{											
						ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_FAILEDTODISASSOCIATEPARENTCHILD",this.GetType().ToString(),"DisAssociateParentChild",null,ErrorXML);								
					}
				}
			}
			catch (Exception Exp)
			{
				ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_FAILEDTODISASSOCIATEPARENTCHILD", this.GetType().ToString(),"DisAssociateParentChild",Exp,null);
				// The exception XML is logged under the tenant, then replaced by the error
				// collection as the returned value.
				OUTPUTXML = ALEngineError.PrepareExceptionXML(Exp);
					Welbeza.Diagnostic.ExceptionTracing.LogError(base.TenantName, OUTPUTXML);
				OUTPUTXML = ALEngineErrorObj.ErrorCollectionXML;
				return OUTPUTXML;
			}

			return ALEngineErrorObj.ErrorCollectionXML;
		}
	}
}
