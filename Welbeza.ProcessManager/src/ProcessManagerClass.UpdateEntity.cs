/*
 * Turns entity and facet XML into object-manager operations and prepares workflow activity and
 * transition data for a process manager. UpdateEntity copies a record's plain fields into a create
 * or update operation, adds any association operations, and then handles its relationship
 * children: it disassociates them, associates them by ID, or calls itself again on each nested
 * record. Every call appends operation elements to the same ReturnXML string and shares one
 * PrimaryKeyTable cache of primary key names. GetOperationXML wraps one payload in an
 * OperationQueue and returns the queue XML through its ref argument, and each caller keeps only
 * the INPUTXML/OPERATION elements. The remaining methods order activities from the start activity,
 * fill in missing primary keys, batch transition creation into one Execute call, and build
 * activity date fragments.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using System.Web.Services.Protocols;
using ALCommonExtension;

using Welbeza.Services.Engines;
using Welbeza.Services;
using Welbeza.Framework;

namespace Welbeza.ProcessManager
{
	public partial class ProcessManagerClass : WelbezaBase
	{
        /// <summary>
        /// Builds operations for one record and its whole subtree and appends them to ReturnXML.
        /// TargetEntityID is the parent's ID on entry, and RelationShipName is the relationship
        /// that links this record to the parent. The method returns null on success. If an
        /// exception occurs, it returns the exception text. If a metadata lookup inside the
        /// nested-record branch fails, it returns that lookup's message at once, and operations
        /// already appended stay in ReturnXML.
        /// </summary>
        private string UpdateEntity(string TargetEntityID, string RelationShipName, string ObjectName,
                                               string InputXML, ErrorObjectType ObjectTypeName, 
                                               System.Collections.Hashtable PrimaryKeyTable, ref string ReturnXML)
        {
            XmlDocument XMLDoc = null;
            XmlDocument RelationshipDoc = null;
            XmlDocument TypeDoc = null;
            XmlDocument NewXMLDoc = null;
            XmlDocument destXmlDoc = null;
            XmlNode RootNode = null;
            XmlNode DestRootNode = null;
            XmlNode RelationType = null;
            XmlNode RelationshipTypeId = null;
            XmlNode ContainerTypeName = null;
            XmlNode ContainerTypeID = null;
            XmlNode ContainsTypeName = null;
            XmlNode ContainsTypeID = null;
            XmlNode relNode = null;
            XmlNode primaryKeyNode = null;
            StringBuilder retBuilder = null;
            StringBuilder disRetBuilder = null;
            XmlAttribute xa = null;
            XmlNode reltypeNode = null;
            XmlNode RelShipNodes = null;

            XmlNodeList ChildNodes = null;
            XmlNodeList RelationshipNodes = null;
            XmlNodeList OperationList = null;

            string TypeName = null;
            string PrimaryKeyName = null;
            string NodeXPath = null;
            string MetadataReturn = null;

            Hashtable relDetailsTable = null;
            bool updateFlag = false;
            string strError = null;

            string strInput = null;

            string TypeXML = null;
            string TypeDetails = null;
            string ContainerEntityID = null;

            ulong nextVal = 0;
            ulong nextrelvalue = 0;

            OperationQueue opQueue = null;
            Operation operation1 = null;
            string opStr1 = null;

            XmlNode entitytypenode = null;
            XmlNode facettypenode = null;
            XmlNode fetid = null;
            XmlNode fentid = null;
            XmlNode fenttypenode = null;
            XmlNode assoRelName = null;

            XmlNode assemblynode = null;
            XmlNode assemblyidnode = null;
            XmlNode containeridnode = null;
            XmlNode containertypeidnode = null;
            XmlNode containsidnode = null;
            XmlNode containstypeidnode = null;
            XmlNode type = null;
            XmlNode reltype = null;
            XmlNode reltypeid = null;
            XmlNode relname = null;

            XMLDoc = new XmlDocument();
            RelationshipDoc = new XmlDocument();
            TypeDoc = new XmlDocument();
            destXmlDoc = new XmlDocument();
            NewXMLDoc = new XmlDocument();
            relDetailsTable = new Hashtable();
            retBuilder = new StringBuilder();


            // DestRootNode copies only the root's name and none of its attributes, so MODIFIED is
            // the only attribute the output root can carry.
            XMLDoc.LoadXml(InputXML);
            NewXMLDoc = new XmlDocument();
            RootNode = XMLDoc.DocumentElement;
            DestRootNode = NewXMLDoc.CreateElement(RootNode.Name);
            NewXMLDoc.AppendChild(DestRootNode);

            //If the MODIFIED attribute is present, whatever its value, the data is treated as an update
            //In this case, add MODIFIED attribute to the root node and set it to TRUE
            xa = (XmlAttribute)RootNode.Attributes.GetNamedItem("MODIFIED");
            // This selects each child of the root not marked TYPE='RELATION', including text
            // nodes, so only plain data fields are copied into the create or update payload.
            NodeXPath = "child::node()[not(@TYPE='RELATION')]";
            // The presence of MODIFIED alone decides update against create; its value is never
            // read. For example, MODIFIED="FALSE" still produces an update.
            if (xa != null)
            {
                try
                {
                    xa = NewXMLDoc.CreateAttribute("MODIFIED");
                    xa.InnerText = "TRUE";
                    DestRootNode.Attributes.Append(xa);
                    updateFlag = true;
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                    return strError;
                }
            }
            else
            {
                updateFlag = false;
            }
            //if update flag is true, don't copy the relationship as we need to delete that
            if (updateFlag != true)
            {
                try
                {
                    if ((RelationShipName != null) && (RelationShipName != ""))
                    {
                        // PrimaryKeyTable is keyed by element name and shared across the
                        // recursion, so GetPrimaryKeyName runs once for each record type. The
                        // ContainsKey check keeps Add from throwing on a duplicate key.
                        if (!PrimaryKeyTable.ContainsKey(DestRootNode.Name))
                        {
                            GetPrimaryKeyName(DestRootNode, ObjectName, out PrimaryKeyName);
                            PrimaryKeyTable.Add(DestRootNode.Name, PrimaryKeyName);
                        }
                        else
                        {
                            PrimaryKeyName = PrimaryKeyTable[DestRootNode.Name].ToString();
                        }

                        relNode = NewXMLDoc.CreateElement(PrimaryKeyName);
                        // If the input lacks the primary key element, SelectSingleNode yields null
                        // and InnerText throws. The catch below then returns the exception text.
                        relNode.InnerText = RootNode.SelectSingleNode(PrimaryKeyName).InnerText;
                        // For an entity, a RELATION-typed element named after the relationship and
                        // holding the parent's ID is written into the payload itself, so the
                        // create carries its own link to the container.
                        if (ObjectName == "ENTITY")
                        {
                            RelShipNodes = NewXMLDoc.CreateElement(RelationShipName);
                            RelShipNodes.InnerText = TargetEntityID;
                            DestRootNode.AppendChild(RelShipNodes);
                            ((XmlElement)RelShipNodes).SetAttribute("TYPE", "RELATION");


                            // The return message is not checked here, and TypeDetails is loaded
                            // whatever the lookup reported.
                            MetadataReturn = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME",
                                                            RelationShipName, out TypeDetails);

                            RelationshipDoc.LoadXml(TypeDetails);

                            RelationType = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                            ContainsTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
                            // When the container and contains type IDs are equal, the relationship
                            // links a type to itself. The link element is then flagged
                            // PARENTID="TRUE".
                            if (RelationType.InnerText == ContainsTypeID.InnerText) //parent child design
                            {
                                ((XmlElement)RelShipNodes).SetAttribute("PARENTID", "TRUE");
                            }
                        }

                        // The parent's ID is kept for the entity-facet association below, and
                        // TargetEntityID becomes this record's own key. For example, a parent
                        // "100" and a child key "205" give ContainerEntityID "100" and
                        // TargetEntityID "205".
                        ContainerEntityID = TargetEntityID;
                        TargetEntityID = relNode.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                    return strError;
                }

            }

            try
            {
                // The key lookup runs again on every path, including update, because
                // TargetEntityID must hold this record's key. That key becomes CONTAINERID for the
                // relationship children handled below.
                ChildNodes = RootNode.SelectNodes(NodeXPath);
                if (!PrimaryKeyTable.ContainsKey(DestRootNode.Name))
                {
                    GetPrimaryKeyName(DestRootNode, ObjectName, out PrimaryKeyName);
                    PrimaryKeyTable.Add(DestRootNode.Name, PrimaryKeyName);
                }
                else
                {
                    PrimaryKeyName = PrimaryKeyTable[DestRootNode.Name].ToString();
                }
                primaryKeyNode = RootNode.SelectSingleNode(PrimaryKeyName);
                TargetEntityID = primaryKeyNode.InnerText;

                // ImportNode with deep=true is needed because the nodes belong to the original
                // document and cannot be appended to NewXMLDoc directly.
                foreach (XmlNode node in ChildNodes)
                {
                    DestRootNode.AppendChild(NewXMLDoc.ImportNode(node, true));
                }
                // Only XMLDoc is repointed; RootNode still refers to the original input tree,
                // which the relationship scan below reads.
                XMLDoc = NewXMLDoc;
                strInput = XMLDoc.OuterXml;
                // A null method name lets GetOperationXML choose CREATE, UPDATE, CREATEDATA or
                // UPDATEDATA. Only the OPERATION elements are kept, so operations from many calls
                // can be joined into one queue later.
                strError = GetOperationXML(ref strInput, updateFlag, ObjectName, null);
                destXmlDoc.LoadXml(strInput);

                OperationList = destXmlDoc.SelectNodes("INPUTXML/OPERATION");
                foreach (XmlNode xN in OperationList)
                {
                    retBuilder.Append(xN.OuterXml);
                }
                // A newly created facet also needs an association with its container, so one extra
                // operation is added in this case.
                if (ObjectName == "FACET" && updateFlag == false)
                {
                    strError = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME",
                                                        RelationShipName, out TypeDetails);
                    if (strError == null)
                    {
                        TypeDoc = new XmlDocument();
                        RelationshipDoc.LoadXml(TypeDetails);

                        RelationshipTypeId = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");
                        ContainerTypeName = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
                        ContainerTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                        ContainsTypeName = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
                        ContainsTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");

                        // For an entity container, an ENTITYFACETASSOCIATION record is built. It
                        // holds the facet's new key, the parent entity's ID, both type IDs, the
                        // relationship type ID and name, and a fresh association ID, and it is
                        // sent as ASSOCIATEENTITYFACET.
                        if (ContainerTypeName.InnerText == "ENTITY")
                        {
                            fenttypenode = TypeDoc.CreateElement("ENTITYFACETASSOCIATION");
                            TypeDoc.AppendChild(fenttypenode);
                            assoRelName = TypeDoc.CreateElement("ASSOCIATIONID");
                            // Each association takes a new value from UniqueID, so two facets
                            // created in one call get different ASSOCIATIONIDs.
                            UniqueID.Read(ref nextrelvalue);
                            
                            assoRelName.InnerText = nextrelvalue.ToString();
                            fetid = TypeDoc.CreateElement("FACETID");
                            fetid.InnerText = TargetEntityID;
                            facettypenode = TypeDoc.CreateElement("FACETTYPEID");
                            facettypenode.InnerText = ContainsTypeID.InnerText;
                            fentid = TypeDoc.CreateElement("ENTITYID");
                            fentid.InnerText = ContainerEntityID;
                            entitytypenode = TypeDoc.CreateElement("ENTITYTYPEID");
                            entitytypenode.InnerText = ContainerTypeID.InnerText;
                            relNode = TypeDoc.CreateElement("RELATIONSHIPNAME");
                            relNode.InnerText = RelationShipName;
                            fenttypenode.AppendChild(fetid);
                            fenttypenode.AppendChild(facettypenode);
                            fenttypenode.AppendChild(fentid);
                            fenttypenode.AppendChild(entitytypenode);
                            fenttypenode.AppendChild(TypeDoc.ImportNode(RelationshipTypeId, true));
                            fenttypenode.AppendChild(relNode);
                            fenttypenode.AppendChild(assoRelName);
                            strInput = TypeDoc.OuterXml;
                            strError = GetOperationXML(ref strInput, updateFlag, "RELATION", "ASSOCIATEENTITYFACET");
                            destXmlDoc.LoadXml(strInput);
                            OperationList = destXmlDoc.SelectNodes("INPUTXML/OPERATION");
                            foreach (XmlNode xN in OperationList)
                            {
                                retBuilder.Append(xN.OuterXml);
                            }
                        }
                        else
                        {
                            strError = GetOperationXML(ref strInput, updateFlag, "RELATION", "ASSOCIATEINSTANCE");
                            destXmlDoc.LoadXml(strInput);
                            OperationList = destXmlDoc.SelectNodes("INPUTXML/OPERATION");
                            foreach (XmlNode xN in OperationList)
                            {
                                retBuilder.Append(xN.OuterXml);
                            }

                        }
                    }
                }
                // This record's own operations are appended before its relationship children are
                // processed, so a parent's create or update always comes before its children's
                // operations in ReturnXML.
                ReturnXML = ReturnXML + retBuilder.ToString();
                // Each relationship child takes one of three paths: a DISASSOCIATE attribute
                // removes a link; text content links an existing instance by ID; element content
                // holds nested records to process recursively.
                NodeXPath = "child::node()[(@TYPE='RELATION')]";
                RelationshipNodes = RootNode.SelectNodes(NodeXPath);

                string mnodeText = null;
                foreach (XmlNode node in RelationshipNodes)
                {
                    //Has DISASSOCIATE attribute
                    disRetBuilder = new StringBuilder();
                    // The presence of DISASSOCIATE alone triggers removal; its value is not read.
                    xa = (XmlAttribute)node.Attributes.GetNamedItem("DISASSOCIATE");
                    if (xa != null)
                    {
                        OMInterface omInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                        opQueue = new OperationQueue(false);
                        // CONTAINERID is this record's key, CONTAINSID is the text of the
                        // relationship element, and RELATIONSHIPNAME is the element's name.
                        operation1 = new Operation("RELATION", "DISASSOCIATEINSTANCEEX");
                        operation1.AddParameter("CONTAINERID", TargetEntityID);
                        operation1.AddParameter("CONTAINSID", node.InnerText);
                        operation1.AddParameter("RELATIONSHIPNAME", node.Name);
                        opQueue.AddOperation(operation1);
                        opStr1 = opQueue.Xml;
                        OperationList = null;
                        destXmlDoc.LoadXml(opStr1);
                        OperationList = destXmlDoc.SelectNodes("INPUTXML/OPERATION");
                        foreach (XmlNode xN in OperationList)
                        {
                            disRetBuilder.Append(xN.OuterXml);
                        }
                        ReturnXML = ReturnXML + disRetBuilder.ToString();
                    }
                    else if (node.HasChildNodes && node.FirstChild.NodeType != XmlNodeType.Element)
                    {
                        strError = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME",
                                                            node.Name, out TypeDetails);
                        // If the relationship metadata cannot be read, this element produces no
                        // operation and processing moves to the next relationship child.
                        if (strError == null)
                        {
                            TypeDoc = new XmlDocument();
                            RelationshipDoc.LoadXml(TypeDetails);

                            RelationshipTypeId = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPEID");
                            ContainerTypeName = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
                            ContainerTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                            ContainsTypeName = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
                            ContainsTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");
                            reltypeNode = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/RELATIONSHIPTYPE");
                            mnodeText = reltypeNode.InnerText;

                            assemblynode = TypeDoc.CreateElement("ASSEMBLY");
                            TypeDoc.AppendChild(assemblynode);

                            assemblyidnode = TypeDoc.CreateElement("ASSEMBLYID");
                            // Every linked instance gets its own new ASSEMBLYID from UniqueID.
                            UniqueID.Read(ref nextVal);
                            assemblyidnode.InnerText = nextVal.ToString();
                            assemblynode.AppendChild(assemblyidnode);

                            containeridnode = TypeDoc.CreateElement("CONTAINERID");
                            containeridnode.InnerText = TargetEntityID;
                            assemblynode.AppendChild(containeridnode);

                            containertypeidnode = TypeDoc.CreateElement("CONTAINERTYPEID");
                            containertypeidnode.InnerText = ContainerTypeID.InnerText;
                            assemblynode.AppendChild(containertypeidnode);

                            containsidnode = TypeDoc.CreateElement("CONTAINSID");
                            containsidnode.InnerText = node.InnerText;
                            assemblynode.AppendChild(containsidnode);

                            containstypeidnode = TypeDoc.CreateElement("CONTAINSTYPEID");
                            containstypeidnode.InnerText = ContainsTypeID.InnerText;
                            assemblynode.AppendChild(containstypeidnode);

                            type = TypeDoc.CreateElement("TYPE");
                            // TYPE is written as ENTITY whatever the relationship's container or
                            // contains types are.
                            type.InnerText = "ENTITY";
                            assemblynode.AppendChild(type);
                            reltype = TypeDoc.CreateElement("RELATIONSHIPTYPE");
                            reltype.InnerText = mnodeText;
                            assemblynode.AppendChild(reltype);
                            reltypeid = TypeDoc.CreateElement("RELATIONSHIPTYPEID");
                            reltypeid.InnerText = RelationshipTypeId.InnerText;
                            assemblynode.AppendChild(reltypeid);
                            relname = TypeDoc.CreateElement("RELATIONSHIPNAME");
                            relname.InnerText = node.Name;
                            assemblynode.AppendChild(relname);
                            strInput = TypeDoc.OuterXml;
                            strError = GetOperationXML(ref strInput, updateFlag, "RELATION", "ASSOCIATEINSTANCE");
                            destXmlDoc.LoadXml(strInput);
                            StringBuilder asRetBuilder = new StringBuilder();
                            OperationList = destXmlDoc.SelectNodes("INPUTXML/OPERATION");
                            foreach (XmlNode xN in OperationList)
                            {
                                asRetBuilder.Append(xN.OuterXml);
                            }
                            ReturnXML = ReturnXML + asRetBuilder.ToString();
                            asRetBuilder = null;
                        }
                    }
                    else
                    {
                        // Each element child here is a full nested record. Relationship metadata
                        // is cached in relDetailsTable for each relationship name, so several
                        // children under one relationship read it only once within this call.
                        ChildNodes = node.ChildNodes;
                        foreach (XmlNode xN in ChildNodes)
                        {
                            if (relDetailsTable.ContainsKey(node.Name))
                            {
                                RelationshipDoc.LoadXml(relDetailsTable[node.Name].ToString());
                            }
                            else
                            {
                                MetadataReturn = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME",
                                                                node.Name, out TypeDetails);

                                relDetailsTable.Add(node.Name, TypeDetails);
                                RelationshipDoc.LoadXml(TypeDetails);
                            }


                            ContainerTypeName = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
                            ContainerTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
                            ContainsTypeName = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
                            ContainsTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");

                            // The lookup type follows the contains side: ENTITY reads ENTITYTYPE
                            // by ENTITYTYPEID; anything else reads FACETTYPE by FACETTYPEID.
                            // PrimaryKeyName here holds that lookup key name, not a record key.
                            TypeName = ContainsTypeName.InnerText == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE";
                            PrimaryKeyName = TypeName == "ENTITYTYPE" ? "ENTITYTYPEID" : "FACETTYPEID";

                            MetadataReturn = GetTypeDetails(TypeName, "READBYID", PrimaryKeyName,
                                                            ContainsTypeID.InnerText, out TypeXML);
                            if (MetadataReturn != null)
                            {
                                return MetadataReturn;
                            }


                            TypeDoc.LoadXml(TypeXML);
                            primaryKeyNode = TypeDoc.SelectSingleNode("TYPE/TYPENAME");

                            // A child is matched to a side of the relationship by comparing its
                            // element name with a type's TYPENAME. The contains type is checked
                            // first, then the container type. A child that matches neither
                            // produces no operations.
                            if (primaryKeyNode.InnerText == xN.Name)
                            {
                                // The recursive call receives this record's key as its parent ID
                                // and passes on the shared PrimaryKeyTable and ReturnXML. As a
                                // result, the child's create path adds the back-link or
                                // association to this record.
                                MetadataReturn = UpdateEntity(TargetEntityID, node.Name, ContainsTypeName.InnerText, xN.OuterXml, ObjectTypeName, PrimaryKeyTable, ref ReturnXML);
                                if (MetadataReturn != null)
                                    return MetadataReturn;

                            }
                            else
                            {
                                // The container type ID is read with the TypeName chosen from the
                                // contains side, so both lookups use the same type table.
                                MetadataReturn = GetTypeDetails(TypeName, "READBYID", PrimaryKeyName,
                                                                ContainerTypeID.InnerText, out TypeXML);
                                if (MetadataReturn != null)
                                {
                                    return MetadataReturn;
                                }
                                TypeDoc.LoadXml(TypeXML);
                                primaryKeyNode = TypeDoc.SelectSingleNode("TYPE/TYPENAME");

                                if (primaryKeyNode.InnerText == xN.Name)
                                {
                                    MetadataReturn = UpdateEntity(TargetEntityID, node.Name, ContainerTypeName.InnerText, xN.OuterXml, ObjectTypeName, PrimaryKeyTable, ref ReturnXML);
                                    if (MetadataReturn != null)
                                        return MetadataReturn;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                strError = ex.ToString();
                return strError;
            }
            // When strError is set, ReturnXML is cleared, so the caller receives no partial batch
            // alongside the error.
            if (strError != null)
            {
                ReturnXML = null;
            }
            return strError;
        }
        /// <summary>
        /// Wraps InputXML as the INPUTXML parameter of one operation and replaces InputXML with the
        /// serialized queue through the ref argument. An explicit MethodName, such as
        /// ASSOCIATEINSTANCE, is used as given. When MethodName is null, the name is chosen from
        /// the flags: an ENTITY update becomes UPDATEDATA, another object's update becomes UPDATE,
        /// an ENTITY create becomes CREATEDATA, and any other create becomes CREATE. For example, a
        /// FACET with UpdateFlag false yields a FACET CREATE operation.
        /// </summary>
        private string GetOperationXML(ref string InputXML, bool UpdateFlag, string ObjectName, 
                               string MethodName)
        {
            OperationQueue myOperationQueue = null;
            Operation myOperation = null;
            string opXml = null;
            string opOut = null;
            XmlDocument localDoc = null;

            localDoc = new XmlDocument();
            OMInterface omInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
            myOperationQueue = new OperationQueue(false);
            if (MethodName == null)
            {
                if (UpdateFlag == true)
                {
                    MethodName = ObjectName == "ENTITY" ? "UPDATEDATA" : "UPDATE";
                }
                else
                {
                    MethodName = ObjectName == "ENTITY" ? "CREATEDATA" : "CREATE";
                }
            }
            myOperation = new Operation(ObjectName, MethodName);
            myOperation.AddParameter("INPUTXML", InputXML);
            myOperationQueue.AddOperation(myOperation);
            opXml = myOperationQueue.Xml;
            InputXML = opXml;
            myOperationQueue = null;
            myOperation = null;
            return opOut;
        }

		/// <summary>
		/// Returns activity IDs in breadth-first order from the activity whose STARTACTIVITY text
		/// is 'True'. An ID reached twice is queued only once, so cycles in the transitions still
		/// terminate. For example, transitions A→B, A→C and B→C give A, B, C. The method returns
		/// null without PROCESS_ACTIVITY, and an empty array when no start activity exists.
		/// </summary>
		private string [] GetActivitySequence(System.Xml.XPath.XPathNavigator ProcessNavigator)
		{
			System.Xml.XPath.XPathNavigator ActivityNavigator = null;
            System.Xml.XPath.XPathNavigator TransitionNavigator = null;
			System.Xml.XPath.XPathNavigator NextActivityNavigator = null;
            System.Xml.XPath.XPathNavigator NextTransitionNavigator = null;
			System.Xml.XPath.XPathNodeIterator NodeIterator = null;
			string ActivityId = null;
            string NextActivityId = null;
            System.Collections.Queue ActivityNeeded = null;
            System.Collections.Queue Activities = null;
            System.Collections.Queue ActivityArray = null;
            string [] tempArray = null;

            ActivityNeeded = new System.Collections.Queue();
            ActivityArray = new System.Collections.Queue();
            Activities = new System.Collections.Queue();

			ActivityNavigator = ProcessNavigator.SelectSingleNode("PROCESS_ACTIVITY");
			TransitionNavigator = ProcessNavigator.SelectSingleNode("PROCESS_TRANSITION");

			if (ActivityNavigator != null)
			{
                NextActivityNavigator = ActivityNavigator.SelectSingleNode("ACTIVITY[STARTACTIVITY/text()='True']");
				if (NextActivityNavigator != null)
				{
					ActivityId = NextActivityNavigator.SelectSingleNode("ACTIVITYID").Value;
					ActivityNeeded.Enqueue(ActivityId);
					if (TransitionNavigator != null)
					{
						// Seeds the work queue with every direct successor of the start activity,
						// in document order.
						NodeIterator = TransitionNavigator.Select("TRANSITION[FROMACTIVITY/ACTIVITYID='" + ActivityId + "']");
						while (NodeIterator.MoveNext())
						{
                            NextTransitionNavigator = NodeIterator.Current;
                            NextActivityId = NextTransitionNavigator.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value;
                            Activities.Enqueue(NextActivityId);
						}
                        if (Activities.Count > 0)
						{
                                // Activities is the work list and ActivityNeeded is the visited
                                // list that also records the output order. The Contains check
                                // scans the queue, so each check costs time in proportion to the
                                // IDs already collected.
                                while (Activities.Count > 0)
								{
									ActivityId = (string)Activities.Dequeue();
									if (ActivityNeeded.Contains(ActivityId) == false)
									{
										ActivityNeeded.Enqueue(ActivityId);
										NodeIterator = TransitionNavigator.Select("TRANSITION[FROMACTIVITY/ACTIVITYID='" + ActivityId + "']");
										if (NodeIterator.Count > 0)
										{
											while (NodeIterator.MoveNext())
											{
                                                NextTransitionNavigator = NodeIterator.Current;
                                                NextActivityId = NextTransitionNavigator.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value;
                                                Activities.Enqueue(NextActivityId);
											}
										}
									}
								}
						}
					}
				}
				// Copying the queue into an array keeps the order in which the IDs were enqueued.
				ActivityArray = (System.Collections.Queue)ActivityNeeded.Clone();
				tempArray = new string[ActivityArray.Count];
				ActivityArray.CopyTo(tempArray, 0);
				return tempArray;
			}
			return null;
		}

		/// <summary>
		/// Adds a primary key element with a new UniqueID value to each element child of a
		/// relationship that lacks one. InputXML is rewritten in place only when every needed ID
		/// was obtained.
		/// </summary>
		private string GenerateUniqueIDForNewEntityFacet(ref string InputXML)
		{
			XmlDocument XMLDoc = null;
			XmlDocument RelationshipDoc = null;
			XmlDocument TypeDoc = null;
            string childName = null;
            string typeName = null;
            string primaryKeyName = null;
			string thisPK = null;
			string typeDetails = null;

			XmlNode ContainerTypeID = null;
			XmlNode ContainerTypeName = null;
			XmlNode ContainsTypeName = null;
			XmlNode ContainsTypeID = null;

			XmlNodeList RelationshipNodes = null;
			XmlNode ParentNode = null;
			XmlNode typenamenode = null;
			XmlNode primarykeynode = null;
			XmlNode primarykeyvalue = null;

			string returnMessage = null;
			OMError errorMessage = null;
			ulong nextVal = 0;
            System.Collections.Hashtable tParnetNameToPKName = null;

			XMLDoc = new XmlDocument();
			RelationshipDoc = new XmlDocument();
			TypeDoc = new XmlDocument();
			tParnetNameToPKName = new Hashtable();

			XMLDoc.LoadXml(InputXML);
			// This selects each descendant marked TYPE='RELATION' that has at least one child node
			// without MODIFIED='TRUE'. The inner loop then processes all of that node's element
			// children, whatever their MODIFIED value.
			string XPath = "descendant::node()[@TYPE='RELATION' and (child::node()[not(@MODIFIED='TRUE')])]";
			RelationshipNodes = XMLDoc.SelectNodes(XPath);

			foreach (System.Xml.XmlNode node in RelationshipNodes)
			{
				foreach (System.Xml.XmlNode cNode in node.ChildNodes)
				{
                    if (cNode.NodeType == System.Xml.XmlNodeType.Element)
					{
						ParentNode = cNode.ParentNode;
						typeName = ParentNode.Name;
						// Primary key names are cached in tParnetNameToPKName by relationship
						// name. Later children under the same relationship reuse the first child's
						// key name, whatever their own element name.
						if (!tParnetNameToPKName.ContainsKey(typeName))
						{
							returnMessage = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME", typeName, out typeDetails);

							RelationshipDoc.LoadXml(typeDetails);
							ContainerTypeName = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");
							ContainerTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");
							ContainsTypeName = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");
							ContainsTypeID = RelationshipDoc.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");

							childName = ContainsTypeName.InnerText == "ENTITY" ? "ENTITYTYPE" : "FACETTYPE";
							thisPK = childName == "ENTITYTYPE" ? "ENTITYTYPEID" : "FACETTYPEID";

                            // Facet relationships read the contains type. Entity relationships
                            // first read the container type, and if its TYPENAME differs from the
                            // child's element name, they fall back to reading the contains type.
                            if (childName == "FACETTYPE")
                            {
                                returnMessage = GetTypeDetails(childName, "READBYID", thisPK, ContainsTypeID.InnerText, out typeDetails);
                            }
                            else
                            {
                                returnMessage = GetTypeDetails(childName, "READBYID", thisPK, ContainerTypeID.InnerText, out typeDetails);
                            }

							TypeDoc.LoadXml(typeDetails);
							typenamenode = TypeDoc.SelectSingleNode("TYPE/TYPENAME");

							if (typenamenode.InnerText != cNode.Name)
							{
								returnMessage = GetTypeDetails(childName, "READBYID", thisPK, ContainsTypeID.InnerText, out typeDetails);

								if (returnMessage == null)
								{
									TypeDoc.LoadXml(typeDetails);
									typenamenode = TypeDoc.SelectSingleNode("TYPE/TYPENAME");
								}
								else
								{
									return returnMessage;
								}
							}
							// PRIMARYKEY comes from whichever type document was loaded last, which
							// is the one whose name was checked against the child or the fallback.
							primarykeynode = TypeDoc.SelectSingleNode("TYPE/PRIMARYKEY");
                            primaryKeyName = primarykeynode.InnerText;
							primarykeyvalue = cNode.SelectSingleNode(primaryKeyName);
                            tParnetNameToPKName.Add(typeName, primarykeynode.InnerText);
						}
						else
						{
                            primaryKeyName = tParnetNameToPKName[typeName].ToString();
							primarykeyvalue = cNode.SelectSingleNode(primaryKeyName);
						}

						// A child that already has its key element keeps its value; only a missing
						// key gets a new ID.
						if (primarykeyvalue == null)
						{
							primarykeyvalue = XMLDoc.CreateElement(primaryKeyName);
                            errorMessage = UniqueID.Read(ref nextVal);
                            if (errorMessage == null)
                            {
                                primarykeyvalue.InnerText = nextVal.ToString();
                                cNode.AppendChild(primarykeyvalue);
                            }
                            else
                            {
                                // On a UniqueID failure, the serialized error is returned at once,
                                // and InputXML keeps its original value because the rewrite below
                                // is skipped.
                                returnMessage = errorMessage.Serialize();
                                return returnMessage;
                            }
						}
					}
				}
			}
			InputXML = XMLDoc.OuterXml;
			return returnMessage;
		}

        /// <summary>
        /// Creates the transitions whose source and target activity definition IDs are both keys of
        /// CreatedActivities. All of their create operations are joined into one INPUTXML request
        /// and run through a single Execute call. When the input XML has a TRANSITION element for
        /// the same definition, it is passed to CreateTransitionInputXML with that transition. A
        /// non-null message from Execute is returned, and ReturnXML is then null.
        /// </summary>
        private string CreateTransitionsForCreatedActivity(string ProcessDefinitionXML,
                    string InputXML, System.Collections.Hashtable CreatedActivities, string ActivityDefinitionID, 
            string ProcessInstanceID,out string ReturnXML)
        {
            XmlDocument ProcessXMLDocument = null;
            XmlDocument InputXMLDocument = null;
            System.Xml.XPath.XPathNavigator tNavigator = null;
            XmlNode ProcessTransitionNode = null;
            string TempNodeName = null;
            XmlNodeList TempTransitionNodes = null;
            string TransitionDefinitionID = null;
            string FromActivityID = null;
            string ToActivityID = null;
            string TransitionData = null;
            string ReturnMessage = null;
            string searchXPath = null;
            StringBuilder taskXml = null;

            ProcessXMLDocument = new XmlDocument();
            InputXMLDocument = new XmlDocument();
            ProcessXMLDocument = new XmlDocument();
            taskXml = new StringBuilder();
            ReturnXML = null;

            if (InputXML != null)
            {
                InputXMLDocument.LoadXml(InputXML);
                tNavigator = InputXMLDocument.CreateNavigator();
            }

            ProcessXMLDocument.LoadXml(ProcessDefinitionXML);
            TempNodeName = "WORKFLOWPROCESS/PROCESS_TRANSITION";

            ProcessTransitionNode = ProcessXMLDocument.SelectSingleNode(TempNodeName);
            if (ProcessTransitionNode != null)
            {
                searchXPath = "TRANSITION[FROMACTIVITY/ACTIVITYID/text()!='" + ActivityDefinitionID;
                searchXPath = searchXPath + "' or TOACTIVITY/ACTIVITY/text()!='" + ActivityDefinitionID;
                searchXPath = searchXPath + "']";
                TempTransitionNodes = ProcessTransitionNode.SelectNodes(searchXPath);
                taskXml.Append("<INPUTXML>");
                foreach (XmlNode TransitionNode in TempTransitionNodes)
                {
                    TransitionDefinitionID = TransitionNode.SelectSingleNode("TRANSITIONID").InnerText;
                    // Matches a TRANSITION element anywhere in the input by its
                    // TransitionDefinitionID attribute. This is used only when InputXML was given.
                    searchXPath = "descendant::TRANSITION[@TransitionDefinitionID='" + TransitionDefinitionID + "']";
                    FromActivityID = TransitionNode.SelectSingleNode("FROMACTIVITY/ACTIVITYID").InnerText;
                    ToActivityID = TransitionNode.SelectSingleNode("TOACTIVITY/ACTIVITYID").InnerText;

                    // A transition whose activity at either end was not created in this run is
                    // left out, because it has no created instance to connect.
                    if (CreatedActivities.ContainsKey(FromActivityID) && CreatedActivities.ContainsKey(ToActivityID))
                    {
                        TempNodeName = TransitionNode.OuterXml;
                        System.Xml.XPath.XPathNavigator tNode = null;
                        if (tNavigator != null)
                        {
                            tNode = tNavigator.SelectSingleNode(searchXPath);
                        }
                        // TransitionData is the create operation for this transition, built as
                        // CreateActivitiesAndTransitionsForProcess builds it, with the input's
                        // values for this definition when the input has them.
                        CreateTransitionInputXML(ProcessXMLDocument.CreateNavigator(), CreatedActivities, TempNodeName, tNode, ProcessInstanceID, out TransitionData);
                        taskXml.AppendFormat("{0}", TransitionData);
                    }
                }
                // The TRANSACTION element is added after the transition operations and inside the
                // INPUTXML root, so it belongs to the same request.
                taskXml.AppendFormat(
                        @"<TRANSACTION>TRUE</TRANSACTION>
                                                        </INPUTXML>");
                if (taskXml.ToString().Length > 0)
                {
                    String InputXML1 = taskXml.ToString();
                    OMInterface omInterface = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                    // Execute takes the request by reference, and a non-null return is treated as
                    // an error message passed back to the caller.
                    ReturnMessage = omInterface.Execute(ref InputXML1);

                    if (ReturnMessage != null)
                    {
                        ReturnXML = null;
                        return ReturnMessage;
                    }
                }
            }
            return ReturnMessage;
        }

		/// <summary>
		/// Returns today's date unless the activity has a DUEDATE element with children. In that
		/// case the date is built from its DAY, MONTH and YEAR texts. A missing part throws a null
		/// reference, and non-numeric text fails Convert.ToInt16. An impossible combination, such
		/// as DAY 31 with MONTH 2, makes the DateTime constructor throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private System.DateTime GetActivityDueDate(System.Xml.XmlNode ActivityNode)
		{
			System.Xml.XmlNode DueDateNode = null;
			int day = 1; int month = 1; int year = 1;
			System.DateTime dueDate; 
			day = System.DateTime.Today.Day;
			month = System.DateTime.Today.Month;
			year = System.DateTime.Today.Year;
			if (ActivityNode != null)
			{
				DueDateNode = ActivityNode.SelectSingleNode("DUEDATE");
				if (DueDateNode != null && DueDateNode.HasChildNodes)
				{
					day = System.Convert.ToInt16(DueDateNode.SelectSingleNode("DAY").InnerText);
					month = System.Convert.ToInt16(DueDateNode.SelectSingleNode("MONTH").InnerText);
					year = System.Convert.ToInt16(DueDateNode.SelectSingleNode("YEAR").InnerText);
				}
			}
			dueDate = new System.DateTime(year, month, day);
			return dueDate;
		}

		/// <summary>
		/// Builds one ACTIVITY fragment keyed by its definition ID, with the process start date
		/// split into unpadded DAY, MONTH and YEAR values and the position in the sequence. For
		/// example, day 5 is written as "5". The 150-character capacity is only a starting size,
		/// and the builder grows as needed.
		/// </summary>
		private string PrepareActivityInputXML(string ActivityDefinitionID, System.DateTime ProcessStartDate, 
							int SequenceNo)
		{
			
			StringBuilder activitySB = null;
			activitySB = new StringBuilder(150);

			activitySB.AppendFormat(@"<ACTIVITY ActivityDefinitionID='{0}'>
			                                    <STARTDATE>
				                                    <DAY>{1}</DAY>
				                                    <MONTH>{2}</MONTH>
				                                    <YEAR>{3}</YEAR>
			                                    </STARTDATE>
                                                <SEQUENCENUMBER>{4}</SEQUENCENUMBER>
                                                </ACTIVITY>" , ActivityDefinitionID, ProcessStartDate.Day.ToString(),
                                                ProcessStartDate.Month.ToString(),ProcessStartDate.Year.ToString(),
                                                SequenceNo.ToString());
			return activitySB.ToString();
		}
    }
}
