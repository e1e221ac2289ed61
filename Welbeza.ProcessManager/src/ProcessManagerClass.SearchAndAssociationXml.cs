/*
 * Builds the XML strings that ProcessManagerClass passes around: search requests with an optional
 * filter list, association documents cut from a relationship node, a field collection that sorts
 * requested fields into related-entity and related-facet groups, filled-in error documents, and
 * the WORKFLOWPROCESS document for a process. The type lookups all go through GetTypeDetails,
 * which sends one queued operation to OMInterface.GetTypeData. Several methods share a convention:
 * a non-null return string is error text passed back from that lookup, while the real result comes
 * out through an out parameter and null is returned on success. CreateFilterXML produces a
 * FILTERLIST root, which is the element CreateSearchXML selects from its FilterList argument.
 */
using System;
using System.Text;
using System.Xml;
using System.Security;
using System.Xml.XPath;
using ALCommonExtension;
using OperationQueue = Welbeza.OperationQueue;
using Operation = Welbeza.Operation;
using OMInterface = Welbeza.Framework.OMInterface;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass: WelbezaBase
    {
        #region "Private Methods"
        /// <summary>
        /// Parses AssociationXML, picks the relationship child of its root and deep-copies that
        /// child's children under a new root element named TargetEntity. The new root gets Type set
        /// to "TARGET" plus TargetObjectType, and TargetEntityType set to TargetObjectType; for
        /// example, TargetObjectType FACET gives Type="TARGETFACET" TargetEntityType="FACET". The
        /// relationship element itself is not copied, only its contents.
        /// </summary>
        private string CreateAssociationXML(string AssociationXML,string TargetEntity,string TargetObjectType, string RelationShipName)
        {
            XmlDocument doc = null;
            XmlDocument RetDoc = null;
            XmlElement ele = null;
            XmlElement SubEle = null;
            XmlNode newNode = null;
            XmlNodeList Nodelist = null;
            XmlAttribute Att = null;
            XmlAttribute Att1 = null;
            XmlNode RelNode = null;
            string RetXML = null;
            

            doc = new XmlDocument();
            RetDoc = new XmlDocument();
            doc.LoadXml(AssociationXML);
            ele = doc.DocumentElement;
            
            // RelationShipName is evaluated as an XPath expression relative to the root, so it
            // normally names a direct child element; only the first match is used, and if none
            // matches RelNode is null and reading ChildNodes throws.
            RelNode = ele.SelectSingleNode(RelationShipName);
            Nodelist = RelNode.ChildNodes;
            SubEle = RetDoc.CreateElement(TargetEntity);
            RetDoc.AppendChild(SubEle);

            Att = RetDoc.CreateAttribute("Type");
            Att.InnerText = "TARGET" + TargetObjectType;
            Att1 = RetDoc.CreateAttribute("TargetEntityType");
            Att1.InnerText = TargetObjectType;

            SubEle.Attributes.Append(Att);
            SubEle.Attributes.Append(Att1);
            
            foreach (XmlNode RelNodes in Nodelist)
            {
                    // ImportNode with deep set to true copies each child and its subtree into
                    // RetDoc, because nodes owned by doc cannot be appended to another document
                    // directly.
                    newNode = RetDoc.ImportNode(RelNodes, true);
                    SubEle.AppendChild(newNode);
            }

            RetXML = RetDoc.OuterXml;
            
            return RetXML;
            
        }

		/// <summary>
		/// Builds a SEARCH document whose children come in this order: TARGETOBJECT,
		/// TARGETOBJECTTYPE, ISCASESENSITIVE fixed to FALSE, then the imported FILTERLIST when
		/// FilterList is given. A null FilterList gives a search with no filter element at all.
		/// </summary>
		private string CreateSearchXML(string FilterList,string TargetEntity,string TargetObjectType)
		{
			XmlDocument doc = null;
			XmlDocument outputDoc = null;
			XmlElement Root = null;
			XmlElement SubRoot = null;
			XmlNode docNode = null;
			XmlNode newNode = null;
			string SearchXML = null;

			doc = new XmlDocument();
			// outputDoc is only a parse buffer for FilterList; nothing from it is returned except
			// the imported copy.
			outputDoc = new XmlDocument();

			Root = doc.CreateElement("SEARCH");
			doc.AppendChild(Root);

			SubRoot = doc.CreateElement("TARGETOBJECT");
			SubRoot.InnerText = TargetEntity;
			Root.AppendChild(SubRoot);

			SubRoot = doc.CreateElement("TARGETOBJECTTYPE");
			SubRoot.InnerText = TargetObjectType;
			Root.AppendChild(SubRoot);

			SubRoot = doc.CreateElement("ISCASESENSITIVE");
			SubRoot.InnerText = "FALSE";
			Root.AppendChild(SubRoot);

			// Only null skips the filter; an empty string still reaches LoadXml, which throws an
			// XmlException because there is no root element.
			if(FilterList != null)
			{
				outputDoc.LoadXml(FilterList);
				// The selection is by root element name, so FilterList must have FILTERLIST as its
				// root, as CreateFilterXML produces.
				docNode = outputDoc.SelectSingleNode("FILTERLIST");
				newNode = doc.ImportNode(docNode,true);
				Root.AppendChild(newNode);
			}
			
			SearchXML = doc.OuterXml;

			return SearchXML;
		}

        /// <summary>
        /// Returns a FILTERLIST document. With a non-null FieldName it holds one FILTER that
        /// matches FieldName EQUALTO FValue along NavPath, and the root carries Count="1"; with a
        /// null FieldName it is an empty FILTERLIST with no Count attribute.
        /// </summary>
        private string CreateFilterXML(string FieldName, string FValue, string NavPath)
        {
            XmlDocument doc = null;

            XmlElement Root = null;
            XmlElement SubRoot = null;
            XmlElement SubEle = null;
            XmlElement SubEle1 = null;
            XmlElement SubEle2 = null;
            XmlElement SubEle3 = null;
            XmlElement SubEle4 = null;
            XmlAttribute Att = null;

            doc = new XmlDocument();
            string FilterXml = null;

            Root = doc.CreateElement("FILTERLIST");
            doc.AppendChild(Root);
            
            if (FieldName != null)
            {
                Att = doc.CreateAttribute("Count");
                Att.InnerText = "1";
                Root.Attributes.Append(Att);

                SubRoot = doc.CreateElement("FILTER");
                SubEle = doc.CreateElement("FIELDNAME");
                SubEle.InnerText = FieldName;
                SubEle4 = doc.CreateElement("OPERATOR");
                SubEle4.InnerText = "EQUALTO";
                SubEle1 = doc.CreateElement("FIELDVALUE");
                // InnerText stores FValue and NavPath as text, so markup characters in them are
                // escaped in the output rather than parsed as elements.
                SubEle1.InnerText = FValue;
                SubEle2 = doc.CreateElement("NAVIGATIONPATH");
                SubEle2.InnerText = NavPath;
                SubEle3 = doc.CreateElement("ISCASESENSITIVE");
                SubEle3.InnerText = "NO";

                // The append calls, not the creation order, fix the child order: FIELDNAME,
                // OPERATOR, FIELDVALUE, NAVIGATIONPATH, ISCASESENSITIVE.
                SubRoot.AppendChild(SubEle);
                SubRoot.AppendChild(SubEle4);
                SubRoot.AppendChild(SubEle1);
                SubRoot.AppendChild(SubEle2);
                SubRoot.AppendChild(SubEle3);
                Root.AppendChild(SubRoot);
            }

            FilterXml = doc.OuterXml;

            return FilterXml;
        }

		/// <summary>
		/// Treats each child of FieldColl as a relationship name whose own children are field
		/// names. For each one it reads the relationship type and both end types through
		/// GetTypeDetails, then appends a RELATEDENTITYFIELDS or RELATEDFACETFIELDS element whose
		/// NavigationPath is TargetEntity, a dot and the relationship name. The first non-null
		/// error from a lookup is returned at once and ReturnFieldColl stays null. On success it
		/// returns null and ReturnFieldColl holds the FIELDCOLLECTION XML.
		/// </summary>
		private string PrepareFieldCollection(XmlNodeList FieldColl,string TargetEntity,out string ReturnFieldColl)
		{
			XmlDocument XmlOperationsDoc = null;
			XmlDocument outputDoc = null;
			XmlElement Root = null;
			XmlElement SubRootEle = null;
			XmlElement SubFieldRoot = null;
			XmlNode FirstChildNode = null;
			XmlNode TypeNode = null;
			XmlNode TypeIDNode = null;
			XmlNode SubTypeNode = null;
			XmlNode SubTypeIDNode = null;
			XmlNode TempNode = null;
			XmlNodeList childnodes = null;
			XmlAttribute Att = null;
			XmlAttribute Att1 = null;
			XmlAttributeCollection Attribs = null;
			string ObjectName = null;
			string RetObj = null;
			string ContainerName = null;
			string RelationTypeXML = null;
			string PrimTypeXML = null;
			string RetVal = null;
			string ContainerTypeXML = null;
			string ContaineeTypeXML = null;

			XmlOperationsDoc = new XmlDocument();
			outputDoc = new XmlDocument();
			// The out parameter is assigned before the loop so that every early error return
			// leaves it defined as null.
			ReturnFieldColl = null;
			Root = XmlOperationsDoc.CreateElement("FIELDCOLLECTION");
			XmlOperationsDoc.AppendChild(Root);
            foreach (XmlNode OnNode1 in FieldColl)
            {
                    ObjectName = OnNode1.Name;
                    
                    // The relationship is looked up by its element name; the result XML is
                    // expected to have a RELATIONSHIPTYPE root.
                    RetObj = GetTypeDetails("RELATION","READRELATIONSHIPBYNAME","RELATIONSHIPNAME",ObjectName,out RelationTypeXML);
					if(RetObj != null)
					{
						RetVal = RetObj;
						return RetVal;
					}
					
                    // When the lookup returns neither an error nor XML, this node adds nothing to
                    // the collection and the loop moves on.
                    if(RelationTypeXML != null)
                    {
                        outputDoc.LoadXml(RelationTypeXML);
                        // TypeNode and SubTypeNode are read again after outputDoc is reloaded
                        // below, so their values come from this relationship document and not from
                        // the type document.
                        TypeNode = outputDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
                        TypeIDNode = outputDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                        SubTypeNode = outputDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
                        SubTypeIDNode = outputDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");

                        // Any container type other than "ENTITY" is treated as a facet: "ENTITY"
                        // maps to ENTITYTYPE read by ENTITYTYPEID, and anything else maps to
                        // FACETTYPE read by FACETTYPEID.
                        ContainerName = TypeNode.InnerText == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE";
                        ContainerTypeXML = ContainerName == "ENTITYTYPE" ? "ENTITYTYPEID" : "FACETTYPEID";
                        // PrimTypeXML receives the container type's XML; its TYPENAME decides
                        // below whether the target entity is the container.
                        RetObj = GetTypeDetails(ContainerName, "READBYID", ContainerTypeXML, TypeIDNode.InnerText, out PrimTypeXML);
                        if (RetObj != null)
                        {
                            RetVal = RetObj;
							return RetVal;
                        }
						
                        // The contained end is mapped the same way and also looked up, so a
                        // failing lookup for either end aborts the whole collection with that
                        // error.
                        ContainerName = SubTypeNode.InnerText == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE";
						ContaineeTypeXML = ContainerName == "ENTITYTYPE" ? "ENTITYTYPEID" : "FACETTYPEID";
                        RetObj = GetTypeDetails(ContainerName, "READBYID", ContaineeTypeXML, SubTypeIDNode.InnerText, out ContainerTypeXML);
                        if (RetObj != null)
                        {
                            RetVal = RetObj;
							return RetVal;
                        }
						
                        // outputDoc now holds the container type, whose TYPE/TYPENAME is compared
                        // with TargetEntity.
                        outputDoc.LoadXml(PrimTypeXML);
                        TempNode = outputDoc.SelectSingleNode("TYPE/TYPENAME");

                        // The element kind is decided as follows. If TargetEntity is the
                        // container, it follows the contained type: FACET gives
                        // RELATEDFACETFIELDS, anything else gives RELATEDENTITYFIELDS. Otherwise
                        // it follows the container: ENTITY gives RELATEDENTITYFIELDS, anything
                        // else gives RELATEDFACETFIELDS. For example, with TargetEntity Order, a
                        // container named Order and a contained FACET, the result is
                        // RELATEDFACETFIELDS.
                        if(TargetEntity == TempNode.InnerText)
                        {
                            if(SubTypeNode.InnerText == "FACET")
                            {
                                SubFieldRoot = XmlOperationsDoc.CreateElement("RELATEDFACETFIELDS");
                                Att = XmlOperationsDoc.CreateAttribute("NavigationPath");
                                Att.InnerText = TargetEntity + "." + ObjectName;
                                SubFieldRoot.Attributes.Append(Att);
                                // The group element is appended even when the relationship node
                                // has no field children, so it appears empty in that case.
                                Root.AppendChild(SubFieldRoot);
                                
                                childnodes = OnNode1.ChildNodes;
                                if(childnodes.Count > 0)
                                {
                                    // Each field child becomes a FIELD element whose text is the
                                    // child's element name, with all of the child's attributes
                                    // copied by name and value. For example, <Amount
                                    // Required="1"/> becomes <FIELD Required="1">Amount</FIELD>.
                                    foreach(XmlNode Field in childnodes)
                                    {
                                        FirstChildNode = XmlOperationsDoc.CreateElement("FIELD");
                                        FirstChildNode.InnerText = Field.Name;
                                        Attribs = Field.Attributes;
                                        for (int i=0 ; i< Attribs.Count; i++)
                                        {
                                            Att1 = XmlOperationsDoc.CreateAttribute(Attribs.Item(i).Name);
                                            Att1.InnerText = Attribs.Item(i).InnerText;
                                            FirstChildNode.Attributes.Append(Att1);
                                        }

                                        SubFieldRoot.AppendChild(FirstChildNode);
                                        FirstChildNode = null;
                                    }
                                }
                            }
                            else
                            {
                                // This branch is reached when the target is the container and the
                                // contained type is not FACET.
                                SubRootEle = XmlOperationsDoc.CreateElement("RELATEDENTITYFIELDS");
                                Att = XmlOperationsDoc.CreateAttribute("NavigationPath");
                                Att.InnerText = TargetEntity + "." + ObjectName;
                                SubRootEle.Attributes.Append(Att);
                                Root.AppendChild(SubRootEle);

                                childnodes = OnNode1.ChildNodes;
                                if(childnodes.Count > 0)
                                {
                                    foreach(XmlNode Field in childnodes)
                                    {
                                        FirstChildNode = XmlOperationsDoc.CreateElement("FIELD");
                                        FirstChildNode.InnerText = Field.Name;
                                        Attribs = Field.Attributes;
                                        for (int i=0 ; i< Attribs.Count; i++)
                                        {
                                            Att1 = XmlOperationsDoc.CreateAttribute(Attribs.Item(i).Name);
                                            Att1.InnerText = Attribs.Item(i).InnerText;
                                            FirstChildNode.Attributes.Append(Att1);
                                        }

                                        SubRootEle.AppendChild(FirstChildNode);
                                        FirstChildNode = null;
                                    }
                                }
                            }
                        }
                        else if(TypeNode.InnerText == "ENTITY")
                        {
                            // Here the target is not the container's type name, and the container
                            // is an entity.
                            SubRootEle = XmlOperationsDoc.CreateElement("RELATEDENTITYFIELDS");
                            Att = XmlOperationsDoc.CreateAttribute("NavigationPath");
                            Att.InnerText = TargetEntity + "." + ObjectName;
                            SubRootEle.Attributes.Append(Att);
                            Root.AppendChild(SubRootEle);

                            childnodes = OnNode1.ChildNodes;
                            if(childnodes.Count > 0)
                            {
                                foreach(XmlNode Field in childnodes)
                                {
                                    FirstChildNode = XmlOperationsDoc.CreateElement("FIELD");
                                    FirstChildNode.InnerText = Field.Name;
                                    Attribs = Field.Attributes;
                                    for (int i=0 ; i< Attribs.Count; i++)
                                    {
                                        Att1 = XmlOperationsDoc.CreateAttribute(Attribs.Item(i).Name);
                                        Att1.InnerText = Attribs.Item(i).InnerText;
                                        FirstChildNode.Attributes.Append(Att1);
                                    }

                                    SubRootEle.AppendChild(FirstChildNode);
                                    FirstChildNode = null;
                                }
                            }
                        }
                        else
                        {
                            // This is the remaining case: the target is not the container's type
                            // name, and the container is not an entity.
                            SubFieldRoot = XmlOperationsDoc.CreateElement("RELATEDFACETFIELDS");
                            Att = XmlOperationsDoc.CreateAttribute("NavigationPath");
                            Att.InnerText = TargetEntity + "." + ObjectName;
                            SubFieldRoot.Attributes.Append(Att);
                            Root.AppendChild(SubFieldRoot);
                            
                            childnodes = OnNode1.ChildNodes;
                            if(childnodes.Count > 0)
                            {
                                foreach(XmlNode Field in childnodes)
                                {
                                    FirstChildNode = XmlOperationsDoc.CreateElement("FIELD");
                                    FirstChildNode.InnerText = Field.Name;
                                    Attribs = Field.Attributes;
                                    for (int i=0 ; i< Attribs.Count; i++)
                                    {
                                        Att1 = XmlOperationsDoc.CreateAttribute(Attribs.Item(i).Name);
                                        Att1.InnerText = Attribs.Item(i).InnerText;
                                        
                                        FirstChildNode.Attributes.Append(Att1);
                                    }

                                    SubFieldRoot.AppendChild(FirstChildNode);
                                    FirstChildNode = null;
                                }
                            }
                        }
                    }
                
            }
            
			// Groups appear in the order the relationship nodes occur in FieldColl; a relationship
			// that yields no type XML leaves no trace.
			ReturnFieldColl = XmlOperationsDoc.OuterXml;
			
			// null signals success, in line with the error returns above.
			return null;
		}
        /// <summary>
		/// This method is to get the Primary Key Name based on the XML node name given and the Type of the XML node object(WhereUsedEntity/RelatedFacet)  
		/// </summary>
		private string GetPrimaryKeyName(XmlNode FirstChildNode, string TgtObjectType,out string KeyName)
		{
			// Looks up the type named by FirstChildNode's element name and reports the FIELDNAME
			// of its first field marked as primary key through KeyName. The return value is the
			// lookup's error text, or null.
			XmlDocument doc = null;
			XmlNodeList nodelist = null;
			XmlNode TempNode = null;
			string RetObj = null;
			string RetVal = null;
			string OutputXml = null;
			string ObjectName = null;
			string TypeName = null;

			// KeyName stays null when the lookup fails, returns no XML, or lists no field whose
			// ISPRIMARYKEY text is exactly "TRUE".
			KeyName = null;
			// Only "ENTITY" selects the entity type lookup; every other TgtObjectType value is
			// read as a facet type by FACETTYPENAME.
			ObjectName = TgtObjectType == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE";
			TypeName = TgtObjectType == "ENTITY" ? "ENTITYTYPENAME" : "FACETTYPENAME";
			RetObj = GetTypeDetails(ObjectName,"READBYNAME",TypeName,FirstChildNode.Name,out OutputXml);
			if(RetObj != null)
			{
				RetVal = RetObj;
				return RetVal;
			}
			
			if(OutputXml != null)
			{
				doc = new XmlDocument();
				doc.LoadXml(OutputXml);
				// Fields are scanned in document order, and the comparison with "TRUE" is
				// case-sensitive.
				nodelist = doc.SelectNodes("TYPE/FIELDCOLLECTION/FIELD");
				foreach(XmlNode SubNode in nodelist)
				{
					TempNode = SubNode.SelectSingleNode("ISPRIMARYKEY");
					if(TempNode.InnerText == "TRUE")
					{
						TempNode = SubNode.SelectSingleNode("FIELDNAME");
                        KeyName = TempNode.InnerText;
						// Stopping at the first key means a type with several key fields reports
						// only the first one.
						break;
					}
					else
					{
						// Non-key fields reset KeyName to null, which changes nothing because a
						// found key ends the loop.
						KeyName = null;
					}
				}
			}

			return null;
		}
        /// <summary>
		/// This method is to get the Type details based on the input parameters 
		/// </summary>
		private string GetTypeDetails(string ObjectName, string MethodName, string ParameterName,string ParameterValue,out string ReturnRelationXML)
		{
			
			// Wraps one operation, ObjectName and MethodName with a single parameter, in a new
			// OperationQueue and serialises the queue to XML. It then passes that XML to
			// OMInterface.GetTypeData under the current UserID, CurrentLanguage and TenantName.
			// The type XML comes back through ReturnRelationXML, and GetTypeData's return value is
			// passed on unchanged; callers treat a non-null value as an error.
			OperationQueue OpQueue = null;
			Operation objOperation = null;
			OMInterface OMObj = null;
			string InputXML = null;
			string retVal = null;

			// Assigned first so that the out parameter has a value even if GetTypeData leaves the
			// ref argument untouched.
			ReturnRelationXML = null;
			OpQueue = new OperationQueue(false);
			objOperation = new Operation(ObjectName,MethodName);
			objOperation.AddParameter(ParameterName, ParameterValue);
			OpQueue.AddOperation(objOperation);

			// The queue must hold the operation before Xml is read, since that property supplies
			// the request text.
			InputXML = OpQueue.Xml;

			// A new OMInterface is created for every lookup; PrepareFieldCollection makes up to
			// three lookups per relationship this way.
			OMObj = new OMInterface(UserID, CurrentLanguage, TenantName);			
			retVal = OMObj.GetTypeData(InputXML, ref ReturnRelationXML);
			
			// Both paths return exactly what GetTypeData returned: a non-null value as is, and
			// null as null.
			if (retVal != null)
			{
				return retVal;
			}

			return null;
		}
        /// <summary>
		/// This method wraps the Error XML generated into a standard template. 
		/// </summary>
		private string PrepareErrorXML(string ErrorXML,ErrorCodes ErrorCode,ErrorObjectType ObjectType)
		{
			// Loads ErrorXML and overwrites the METHODNAME, ERRORCODE and OBJECTTYPE elements of
			// the first ERRORCOLLECTION/ERROR. Each element must already exist in the template; a
			// missing one leaves node null and the assignment throws.
			XmlDocument doc = null;
			XmlNode node = null;
			string RetVal = null;

			doc = new XmlDocument ();
			doc.LoadXml(ErrorXML);
			node = doc.SelectSingleNode("ERRORCOLLECTION/ERROR/METHODNAME");
			// GetExecutingMethodName skips stack frames declared by this object's type, so
			// METHODNAME names the nearest caller outside it.
			node.InnerText = this.GetExecutingMethodName();
			node = null;

			node = doc.SelectSingleNode("ERRORCOLLECTION/ERROR/ERRORCODE");
			// Enum ToString writes the member name, or the number when the value is not a defined
			// member.
			node.InnerText = ErrorCode.ToString();
			node = null;

			node = doc.SelectSingleNode("ERRORCOLLECTION/ERROR/OBJECTTYPE");
			node.InnerText = ObjectType.ToString();
			
			RetVal = doc.OuterXml;

			return RetVal;
		}
        /// <summary>
        /// Gets method name of the executing method.
        /// </summary>
        /// <returns></returns>
        private string GetExecutingMethodName()
        {
            // "Unknown" is kept when every frame on the stack is declared by this object's type.
            string MethodName = "Unknown";

            // false skips file and line information; only method identities are needed.
            System.Diagnostics.StackTrace ST = new System.Diagnostics.StackTrace(false);

            for (int i = 0; i < ST.FrameCount; i++)
            {
                System.Diagnostics.StackFrame SF = ST.GetFrame(i);
                System.Reflection.MethodBase MB = SF.GetMethod();
                // Ignore all methods declared by this type
                if (MB.DeclaringType != this.GetType())
                {
                    // MethodBase.ToString gives a signature such as "System.String
                    // Run(System.String)", not just the bare name.
                    MethodName = MB.ToString();
                    break;
                }
            }

            return MethodName;
        }
 		/// <summary>
 		/// Builds the WORKFLOWPROCESS XML for a process. Each value is taken from InputProcessNav
 		/// when that navigator has children and holds the element; otherwise it comes from
 		/// XPDLProcessNav or a fixed default. It then copies the user's relation nodes, adds empty
 		/// relation nodes for XPDL facets not already supplied, and appends user and group
 		/// relations. ReturnXML receives the text, ProcessStartDate the computed start, and
 		/// b_AddPCAUGNotificationEvent is set when COMPLETEACCESSONPROCESS lists groups or users.
 		/// It always returns null.
 		/// </summary>
 		private string CreateProcess_ProcessInfoXML(string PackageDefID, string ProcessDefID,XPathNavigator XPDLProcessNav, XPathNavigator InputProcessNav,  string str_SolutionName, out DateTime ProcessStartDate, out string ReturnXML,out bool b_AddPCAUGNotificationEvent)
		{
			XPathNavigator ProcessNameNav = null;
			XPathNavigator DescriptionNav = null;
			XPathNavigator DayNav = null;
			XPathNavigator MonthNav = null;
			XPathNavigator YearNav = null;
            XPathNavigator HourNav = null;
            XPathNavigator MinuteNav = null;
            XPathNavigator SecondNav = null;
			DateTime StartDate;
			string StrNodeType = null;
			string DefinedNodes = null;
			StringBuilder SB = null;
			XPathNavigator UserXPathNav = null;
			bool b_ModificationFlag = false;
			XPathNodeIterator NodeIter = null;
			XPathNavigator FNav = null;
			XPathNavigator TargetEntityNav = null;
			XPathNavigator RelationshipNameNav = null;
			string str_RelName = null;
			XPathNavigator IsFacetSeriesNav = null;

			// Out parameters get their defaults first; the flag only becomes true in the
			// complete-access sections near the end.
			b_AddPCAUGNotificationEvent = false;
			XmlDocument InputProcessDoc = null;
			InputProcessDoc = new XmlDocument();
			SB = new StringBuilder(1024);

			// Modification mode needs at least one child node; a null or empty input navigator
			// means only XPDL values and defaults are used.
			if (InputProcessNav != null && InputProcessNav.HasChildren)
				b_ModificationFlag = true;
			

			SB.Append("<WORKFLOWPROCESS>");
			if (b_ModificationFlag)
			{
				UserXPathNav = InputProcessNav.SelectSingleNode("WORKFLOWPROCESSID");
				if (UserXPathNav != null)
				{
					// The process ID is written only in modification mode and only when the input
					// has one; SecurityElement.Escape turns markup characters into entities.
					SB.AppendFormat("<WORKFLOWPROCESSID>{0}</WORKFLOWPROCESSID>", SecurityElement.Escape(UserXPathNav.Value));
				}
			}

			// The XPDL process name is the fallback whenever the input gives no PROCESSNAME.
			ProcessNameNav = XPDLProcessNav.SelectSingleNode("PROCESSNAME");
			SB.AppendFormat("<SOLUTIONNAME>{0}</SOLUTIONNAME>", str_SolutionName);
			SB.Append("<PROCESSNAME>");

			if (b_ModificationFlag)
			{
				UserXPathNav = InputProcessNav.SelectSingleNode("PROCESSNAME");
				if (UserXPathNav != null)
				{
					SB.AppendFormat("{0}</PROCESSNAME>", ALCommon.TrimAndReplaceSpecialChars(UserXPathNav.Value));
				}
				else
				{
					SB.AppendFormat("{0}</PROCESSNAME>", ALCommon.TrimAndReplaceSpecialChars(ProcessNameNav.Value));
				}
			}
			else
				SB.AppendFormat("{0}</PROCESSNAME>", ALCommon.TrimAndReplaceSpecialChars(ProcessNameNav.Value));


			DescriptionNav = XPDLProcessNav.SelectSingleNode("DESCRIPTION");
			// STATUS is always New and is written before DESCRIPTION.
			SB.Append("<STATUS>New</STATUS>");
			// DESCRIPTION is written only when the XPDL has one; a user description without an
			// XPDL description is not emitted.
			if (DescriptionNav != null)
			{
				SB.Append("<DESCRIPTION>");
				if (b_ModificationFlag)
				{
					UserXPathNav = InputProcessNav.SelectSingleNode("DESCRIPTION");
					if (UserXPathNav != null)
					{
						SB.AppendFormat("{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(UserXPathNav.Value));
					}
					else
						SB.AppendFormat("{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(DescriptionNav.Value));
				}
				else
					SB.AppendFormat("{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(DescriptionNav.Value));
			}

			if (b_ModificationFlag)
			{
				UserXPathNav = InputProcessNav.SelectSingleNode("WORKFLOWPROCESSUNIQUEID");
				// The unique ID is added only when it is non-empty, and it goes through
				// ALSpecialCharHandling rather than ALCommon.
				if (UserXPathNav != null && !string.IsNullOrEmpty(UserXPathNav.Value))
				{
					SB.Append("<WORKFLOWPROCESSUNIQUEID>" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(UserXPathNav.Value) + "</WORKFLOWPROCESSUNIQUEID>");
				}
			}
			
			// FILESYSTEM is copied whole, markup included, whenever the input has it.
			UserXPathNav = InputProcessNav != null ? InputProcessNav.SelectSingleNode("FILESYSTEM") : null;
			if (UserXPathNav != null)
			{
				SB.Append(UserXPathNav.OuterXml);	
			}

			SB.Append("<STARTDATE>");

			// Today is only a default, because every branch below replaces ProcessStartDate
			// through GetStartDate.
			ProcessStartDate = DateTime.Today;
			if (b_ModificationFlag)
			{
				UserXPathNav = InputProcessNav.SelectSingleNode("STARTDATE");
				// STARTDATE must have child elements; otherwise the current time is used. DAY,
				// MONTH and YEAR are then read as integers, so a missing or non-numeric part makes
				// this step fail.
				if (UserXPathNav != null && UserXPathNav.HasChildren)
				{
					DayNav = UserXPathNav.SelectSingleNode("DAY");
					MonthNav = UserXPathNav.SelectSingleNode("MONTH");
					YearNav = UserXPathNav.SelectSingleNode("YEAR");
					HourNav = UserXPathNav.SelectSingleNode("HOUR");
					MinuteNav = UserXPathNav.SelectSingleNode("MINUTE");
					SecondNav = UserXPathNav.SelectSingleNode("SECOND");

					// The input time is used only when HOUR, MINUTE and SECOND are all present;
					// otherwise the given date is combined with the current time of day.
					if (HourNav != null && MinuteNav != null && SecondNav != null)
					{
						StartDate = new DateTime(Convert.ToInt32(YearNav.Value), Convert.ToInt32(MonthNav.Value), Convert.ToInt32(DayNav.Value), Convert.ToInt32(HourNav.Value), Convert.ToInt32(MinuteNav.Value), Convert.ToInt32(SecondNav.Value));
					}
					else
					{
						StartDate = new DateTime(Convert.ToInt32(YearNav.Value), Convert.ToInt32(MonthNav.Value), Convert.ToInt32(DayNav.Value), DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
					}

					// Only the day, month and year of the date that GetStartDate returns are
					// written; the whitespace inside the format string is layout only.
					GetStartDate(StartDate, out ProcessStartDate);
					SB.AppendFormat("<DAY>{0}</DAY>\r\n\t\t\t\t\t                                  <MONTH>{1}</MONTH>\r\n\t\t\t\t\t                                  <YEAR>{2}</YEAR>", ProcessStartDate.Day.ToString(), ProcessStartDate.Month.ToString(), ProcessStartDate.Year.ToString());
					DayNav = null;
					MonthNav = null;
					YearNav = null;
					HourNav = null;
					MinuteNav = null;
					SecondNav = null;
				}
				else
				{
					// Modification input without usable STARTDATE children starts from the current
					// moment.
					GetStartDate(DateTime.Now, out ProcessStartDate);
					SB.AppendFormat("<DAY>{0}</DAY>\r\n\t\t\t\t\t                                  <MONTH>{1}</MONTH>\r\n\t\t\t\t\t                                  <YEAR>{2}</YEAR>", ProcessStartDate.Day.ToString(), ProcessStartDate.Month.ToString(), ProcessStartDate.Year.ToString());

				}
			}
			else
			{
				// New processes also start from the current moment, adjusted by GetStartDate.
				GetStartDate(DateTime.Now, out ProcessStartDate);
				SB.AppendFormat("<DAY>{0}</DAY>\r\n\t\t\t\t\t                                  <MONTH>{1}</MONTH>\r\n\t\t\t\t\t                                  <YEAR>{2}</YEAR>", ProcessStartDate.Day.ToString(), ProcessStartDate.Month.ToString(), ProcessStartDate.Year.ToString());
				
			}			
			SB.Append("</STARTDATE>");

			// DUEDATE repeats the computed start date's day, month and year.
			SB.AppendFormat(@"<DUEDATE>
                                                <DAY>{0}</DAY>
			                                    <MONTH>{1}</MONTH>
			                                    <YEAR>{2}</YEAR>
                                             </DUEDATE>", 
                                             ProcessStartDate.Day.ToString(), ProcessStartDate.Month.ToString(), ProcessStartDate.Year.ToString());

			// Opens PROCESS_INFORMATION with a fixed DURATIONUNIT of M and leaves FINISHMODE open
			// for the value appended next.
			SB.AppendFormat(@"<PROCESS_INFORMATION TYPE='RELATION'>
				                                <WORKFLOWPROCESSINFO>
				                                    <PACKAGEDEFINITIONID>{0}</PACKAGEDEFINITIONID>
				                                    <PROCESSDEFINITIONID>{1}</PROCESSDEFINITIONID>
				                                    <DURATIONUNIT>M</DURATIONUNIT>
				                                   <FINISHMODE>", PackageDefID, ProcessDefID);
			// FINISHMODE comes from the input first and the XPDL second; with neither it stays
			// empty.
			if (b_ModificationFlag)
			{
				UserXPathNav = InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE");
				if (UserXPathNav != null)
				{
					SB.Append(SecurityElement.Escape(UserXPathNav.Value));
				}
				else
				{
					if (XPDLProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE") != null)
						SB.Append(SecurityElement.Escape(XPDLProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE").Value));
				}
			}
			else
			{
				if (XPDLProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE") != null)
					SB.Append(SecurityElement.Escape(XPDLProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FINISHMODE").Value));
			}
			
			// Closes FINISHMODE and writes the completed duration, percent done and duration, all
			// as zero.
			SB.AppendFormat(@"</FINISHMODE>
				                                <COMPLETEDDURATION>0</COMPLETEDDURATION>
				                                <PERCENTDONE>0</PERCENTDONE>
				                                <DURATION>0</DURATION>");

			SB.Append("<STARTDATELOCKED>");
			// STARTDATELOCKED takes the input value in modification mode and otherwise "0".
			if (b_ModificationFlag)
			{
				UserXPathNav = InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/STARTDATELOCKED");
				if (UserXPathNav != null)
				{
					SB.Append(SecurityElement.Escape(UserXPathNav.Value));
				}
				else
				{
					SB.Append("0");
				}
			}
			else
			{
				SB.Append("0");
			}
			SB.Append("</STARTDATELOCKED>");

			// PROCESSCOST and PRIORITY come only from the input; there is no XPDL fallback.
			// PROCESSCOST always has CURRENCY and AMOUNT elements, which are left empty when the
			// input lacks them.
			if (b_ModificationFlag)
			{
				UserXPathNav = InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PROCESSCOST");
				if (UserXPathNav != null)
				{
					SB.Append("<PROCESSCOST>\r\n\t\t\t\t\t\t\t                     <CURRENCY>");
					if (UserXPathNav.SelectSingleNode("CURRENCY")!=null)
					{
						SB.Append(SecurityElement.Escape(UserXPathNav.SelectSingleNode("CURRENCY").Value));
					}
					SB.AppendFormat("</CURRENCY>\r\n\t\t\t\t\t\t\t                              <AMOUNT>");
					if (UserXPathNav.SelectSingleNode("AMOUNT")!=null)
					{
						SB.Append(SecurityElement.Escape(UserXPathNav.SelectSingleNode("AMOUNT").Value));
					}
					SB.AppendFormat("</AMOUNT>\r\n\t\t\t\t\t\t                        </PROCESSCOST>");
				}

				UserXPathNav = InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/PRIORITY");
				if (UserXPathNav != null)
				{
					SB.AppendFormat("<PRIORITY>{0}</PRIORITY>",SecurityElement.Escape(UserXPathNav.Value));
				}
			}
			
			TargetEntityNav = XPDLProcessNav.SelectSingleNode("PROCESS_DATAFIELDS");
			if (TargetEntityNav != null)
			{
				// OuterXml keeps the PROCESS_DATAFIELDS element itself inside RELEVANTDATAFIELDS;
				// the same applies to PROCESS_FORMALPARAMETERS below.
				SB.AppendFormat("<RELEVANTDATAFIELDS>{0}</RELEVANTDATAFIELDS>", TargetEntityNav.OuterXml);
			}

			TargetEntityNav = XPDLProcessNav.SelectSingleNode("PROCESS_FORMALPARAMETERS");
			if (TargetEntityNav != null)
			{
				SB.AppendFormat("<FORMALPARAMETERS>{0}</FORMALPARAMETERS>", TargetEntityNav.OuterXml);
			}

			// NOTIFYONRESPONSE follows the same rule as STARTDATELOCKED: the input value, or "0".
			SB.Append("<NOTIFYONRESPONSE>");
			if (b_ModificationFlag)
			{
				UserXPathNav = InputProcessNav.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/NOTIFYONRESPONSE");
				if (UserXPathNav != null)
				{
					SB.Append(SecurityElement.Escape(UserXPathNav.Value));
				}
				else
				{
					SB.Append("0");
				}
			}
			else
			{
				SB.Append("0");
			}
			
			SB.Append("</NOTIFYONRESPONSE>");


			SB.AppendFormat(@"</WORKFLOWPROCESSINFO>
					                            </PROCESS_INFORMATION>");

			// Selects the input's direct children that carry TYPE='RELATION'.
			string searchExp = "child::node()[@TYPE='RELATION']";
			if (InputProcessNav != null)
			{
				NodeIter = InputProcessNav.Select(searchExp);
				if (NodeIter.Count > 0)
				{
					while (NodeIter.MoveNext())
					{
						FNav = NodeIter.Current;
						// The listed names are compared in upper case and are skipped. Every other
						// relation node is copied and its name added to the comma-separated
						// DefinedNodes.
						if (FNav.Name.ToUpper() != "PROCESS_ACTIVITY" && FNav.Name.ToUpper() !="PROCESS_TRANSITION" && FNav.Name.ToUpper() !="PROCESS_FORMALPARAMTERS" && FNav.Name.ToUpper() !="PROCESS_EXTENDEDATTRIBUTE" && FNav.Name.ToUpper() !="PROCESS_RESOURCE" && FNav.Name.ToUpper() !="PROCESS_INFORMATION")
						{
							if (!string.IsNullOrEmpty(DefinedNodes))
								DefinedNodes = DefinedNodes + "," + FNav.Name;
							else
								DefinedNodes = FNav.Name;

							// The copy re-adds only TYPE='RELATION'; any other attributes on the
							// source node are dropped, while its inner XML is kept.
							SB.AppendFormat("<{0} TYPE='RELATION'>{1}</{0}>", FNav.Name, FNav.InnerXml);
						}
					}
				}
			}

			NodeIter = XPDLProcessNav.Select("PROCESS_RELATEDFACETS/FACET");
			if (NodeIter.Count > 0)
			{
				// DefinedNodes is upper-cased for the Contains test. "FALSE" stands in when
				// nothing was copied, so the string is never null.
				if (!string.IsNullOrEmpty(DefinedNodes))
					DefinedNodes = DefinedNodes.ToUpper();
				else
					DefinedNodes = "FALSE";

				while (NodeIter.MoveNext())
				{
					FNav = NodeIter.Current;
					RelationshipNameNav = FNav.SelectSingleNode("RELATIONSHIPNAME");
					TargetEntityNav = FNav.SelectSingleNode("FACETTYPENAME");
					str_RelName = RelationshipNameNav.Value;
					StrNodeType = TargetEntityNav.Value;
					// Contains is a substring test: with DefinedNodes "ORDERITEMS", a facet
					// relation named ITEM counts as already defined and is skipped.
					if (!DefinedNodes.Contains(str_RelName.ToUpper()))
					{
						IsFacetSeriesNav = FNav.SelectSingleNode("ISFACETSERIES");

						// Facets whose ISFACETSERIES is "TRUE", in any letter case, get no
						// placeholder relation.
						if (IsFacetSeriesNav == null || (IsFacetSeriesNav != null && IsFacetSeriesNav.Value.ToUpper() != "TRUE"))
						{
							// Writes an empty relation holding an empty element named by the facet
							// type, for example <Addr TYPE='RELATION'><AddressFacet/></Addr>.
							SB.AppendFormat("<{0} TYPE='RELATION'><{1}/></{0}>", str_RelName, StrNodeType);
						}
					}
				}
			}

			TargetEntityNav = XPDLProcessNav.SelectSingleNode("USERSGROUPS/NOTIFYONPROCESSCOMPLETION/GROUPS");
            // The presence test uses InnerXml, while the ID list passed on is the node's text
            // Value.
            if (TargetEntityNav != null && !string.IsNullOrEmpty(TargetEntityNav.InnerXml))
			{
                SB.Append(prepareUserGroupAssociationXml(TargetEntityNav.Value, "PROCESSCOMPLETION_GROUP"));
			}

			TargetEntityNav = XPDLProcessNav.SelectSingleNode("USERSGROUPS/NOTIFYONPROCESSCOMPLETION/USERS");
			if (TargetEntityNav != null && !string.IsNullOrEmpty(TargetEntityNav.InnerXml))
			{
                SB.Append(prepareUserGroupAssociationXml(TargetEntityNav.Value, "PROCESSCOMPLETION_USER"));
			}


			TargetEntityNav = XPDLProcessNav.SelectSingleNode("USERSGROUPS/COMPLETEACCESSONPROCESS/GROUPS");
			if (TargetEntityNav != null && !string.IsNullOrEmpty(TargetEntityNav.InnerXml))
			{
                SB.Append(prepareUserGroupAssociationXml(TargetEntityNav.Value, "PROCESSCOMPLETEACCESS_GROUP"));
                // Only the complete-access groups and users set this flag; the other user and
                // group sections leave it unchanged.
                b_AddPCAUGNotificationEvent = true;
			}

			TargetEntityNav = XPDLProcessNav.SelectSingleNode("USERSGROUPS/COMPLETEACCESSONPROCESS/USERS");
			if (TargetEntityNav != null && !string.IsNullOrEmpty(TargetEntityNav.InnerXml))
			{
                SB.Append(prepareUserGroupAssociationXml(TargetEntityNav.Value, "PROCESSCOMPLETEACCESS_USER"));
                b_AddPCAUGNotificationEvent = true;
			}

			TargetEntityNav = XPDLProcessNav.SelectSingleNode("USERSGROUPS/DENYACCESSONPROCESS/GROUPS");
			if (TargetEntityNav != null && !string.IsNullOrEmpty(TargetEntityNav.InnerXml))
			{
                SB.Append(prepareUserGroupAssociationXml(TargetEntityNav.Value, "PROCESSDENYACCESS_GROUP"));
			}

			TargetEntityNav = XPDLProcessNav.SelectSingleNode("USERSGROUPS/DENYACCESSONPROCESS/USERS");
			if (TargetEntityNav != null && !string.IsNullOrEmpty(TargetEntityNav.InnerXml))
			{
                SB.Append(prepareUserGroupAssociationXml(TargetEntityNav.Value, "PROCESSDENYACCESS_USER"));
			}

			TargetEntityNav = XPDLProcessNav.SelectSingleNode("USERSGROUPS/READERSFORPROCESS/GROUPS");
			if (TargetEntityNav != null && !string.IsNullOrEmpty(TargetEntityNav.InnerXml))
			{
                SB.Append(prepareUserGroupAssociationXml(TargetEntityNav.Value, "PROCESSREADER_GROUPS"));
			}

			TargetEntityNav = XPDLProcessNav.SelectSingleNode("USERSGROUPS/READERSFORPROCESS/USERS");
			if (TargetEntityNav != null && !string.IsNullOrEmpty(TargetEntityNav.InnerXml))
			{
                // The user readers use the relationship name READERS, while reader groups use
                // PROCESSREADER_GROUPS.
                SB.Append(prepareUserGroupAssociationXml(TargetEntityNav.Value, "READERS"));
			}

			SB.Append("</WORKFLOWPROCESS>");

			ReturnXML = SB.ToString();

			// The result is in ReturnXML; null means no error, in line with the other builders
			// here.
			return null;
		}
        /// <summary>
        /// Creates one relation element per ID of a comma separated user or group ID list.
        /// </summary>
        private string prepareUserGroupAssociationXml(string IDList, string RelationshipName)
        {
            // Split keeps empty and space-padded entries: "12,34" gives two elements, and "12,"
            // gives a second element that is empty.
            StringBuilder XmlStrBuilder = null;
            string[] UserIDArray = null;
            UserIDArray = IDList.Split(',');
            XmlStrBuilder = new StringBuilder(50);
            foreach (string newID in UserIDArray)
            {
                // The ID is escaped with SecurityElement.Escape, while RelationshipName is
                // inserted into the tag as given.
                XmlStrBuilder.Append("<" + RelationshipName + " TYPE='RELATION'>" + SecurityElement.Escape(newID) + "</" + RelationshipName + ">");
            }

            return XmlStrBuilder.ToString();
        }
        
		#endregion
    }
}
