using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;
using Npgsql;
using Welbeza.DataAccessLayer;
using Welbeza.Diagnostic;
using Welbeza.FileAccessLayer;

namespace Welbeza.Framework
{
    /// <summary>
    /// The object manager: everything the engines store goes through it, into the tenant's PostgreSQL database as the
    /// data model (DataModel.xml) lays it out. XML strings in and out; each method returns null on success and the
    /// OMError XML (ERRORCOLLECTION/ERROR) otherwise, never an exception.
    /// </summary>
    public class OMInterface : WelbezaBase
    {
        private const int CREATE = 0, UPDATE = 1, NESTED = 2;
        // The file store of the running Execute, made at the first entity carrying or deleting files (FileStore).
        private FileSystemManager m_FileSystemManager = null;

        public OMInterface(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Runs the operations of an INPUTXML queue (see OperationQueue) in one transaction. On success the queue XML
        /// is given back with the new ids written into the entities (empty or missing keys, ASSEMBLYID, FILEID).
        /// </summary>
        public string Execute(ref string OperationQueueXML)
        {
            NpgsqlConnection objConnection = null;
            NpgsqlTransaction objTransaction = null;
            try
            {
                XmlDocument objQueueDoc = Load(OperationQueueXML);
                objConnection = OMDatabase.Open(TenantName);
                objTransaction = objConnection.BeginTransaction();
                // The queue's own element names in any case (005 writes <InputXML><Operation>)
                foreach (XmlElement objOperation in objQueueDoc.SelectNodes("*[translate(name(), 'inputxml', 'INPUTXML') = 'INPUTXML']/*[translate(name(), 'operation', 'OPERATION') = 'OPERATION']"))
                {
                    RunOperation(objConnection, objOperation);
                }
                objTransaction.Commit();
                if (m_FileSystemManager != null)
                {
                    OMError objFileError = m_FileSystemManager.CommitFileSystemOperations();
                    if (objFileError != null)
                    {
                        return objFileError.Serialize(true);
                    }
                }
                OperationQueueXML = objQueueDoc.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                // The file store reads its durable log on this connection, so the database work is undone first.
                if (m_FileSystemManager != null && objTransaction.Connection != null)
                {
                    objTransaction.Rollback();
                    m_FileSystemManager.RollbackFileSystemOperations();
                }
                return PrepareErrorXML(ex, OMErrorCodes.OMI_EXECUTE_FAILED, "Execute");
            }
            finally
            {
                if (m_FileSystemManager != null)
                {
                    m_FileSystemManager.CloseDatabaseConnection();
                    m_FileSystemManager = null;
                }
                if (objConnection != null)
                {
                    objConnection.Close();
                }
            }
        }

        /// <summary>
        /// Runs Work while this caller holds the tenant database's lock named LockName (other callers, in any process,
        /// wait for it), answering what Work answers: a first use that several may start at once is made once.
        /// </summary>
        public string RunLocked(string LockName, Func<string> Work)
        {
            try
            {
                using (NpgsqlConnection objConnection = OMDatabase.Open(TenantName))
                using (NpgsqlTransaction objTransaction = objConnection.BeginTransaction())
                {
                    NpgsqlCommand objCommand = new NpgsqlCommand("", objConnection);
                    objCommand.CommandText = "SELECT pg_advisory_xact_lock(hashtext(" + OMDatabase.Param(objCommand, LockName) + "))";
                    objCommand.ExecuteNonQuery();
                    return Work();
                }
            }
            catch (Exception ex)
            {
                return PrepareErrorXML(ex, OMErrorCodes.OMI_EXECUTE_FAILED, "RunLocked");
            }
        }

        /// <summary>
        /// Answers a SEARCH as &lt;ECOLLECTION&gt; XML (see OMSearch).
        /// </summary>
        public string GetHierarchialData(string SearchXML, ref string OutputXML)
        {
            try
            {
                XmlDocument objSearchDoc = Load(SearchXML);
                using (NpgsqlConnection objConnection = OMDatabase.Open(TenantName))
                {
                    OutputXML = new OMSearch(objConnection, UserID).Run(objSearchDoc.DocumentElement);
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML(ex, OMErrorCodes.OMI_GETDATA_FAILED, "GetHierarchialData");
            }
        }

        /// <summary>
        /// The flat search: SEARCH/FILTERLIST/FILTER with FIELDNAME, OPERATOR, FIELDVALUE and NAVIGATIONPATH
        /// ("E" or "E.RELATIONSHIP"), sorted by SEARCH/SORTCOLUMN (a field of the data model) in SORTORDER, and the fields
        /// named in FIELDCOLLECTION/TARGETENTITYFIELDS/FIELD (all when null), with the related objects of
        /// FIELDCOLLECTION/RELATEDENTITYFIELDS.
        /// </summary>
        public string GetData(string SearchXML, string FieldCollectionXML, ref string OutputXML)
        {
            try
            {
                XmlDocument objSearchDoc = Load(SearchXML);
                XmlElement objTarget = objSearchDoc.CreateElement("TARGETENTITY");
                XmlNode objFilterList = objSearchDoc.SelectSingleNode("SEARCH/FILTERLIST");
                if (objFilterList != null)
                {
                    foreach (XmlElement objFilter in objFilterList.SelectNodes("FILTER"))
                    {
                        string[] strPath = OMSearch.Text(objFilter, "NAVIGATIONPATH").Split('.');
                        if (strPath.Length > 1)
                        {
                            objFilter.AppendChild(objSearchDoc.CreateElement("RELATIONSHIPNAME")).InnerText = strPath[strPath.Length - 1];
                        }
                    }
                    objTarget.AppendChild(objFilterList);
                }
                if (OMSearch.Text(objSearchDoc.DocumentElement, "SORTCOLUMN") != "")
                {
                    XmlNode objSort = objTarget.AppendChild(objSearchDoc.CreateElement("SORTLIST")).AppendChild(objSearchDoc.CreateElement("SORTEXPRESSION"));
                    objSort.AppendChild(objSearchDoc.CreateElement("COLUMNNAME")).InnerText = OMSearch.Text(objSearchDoc.DocumentElement, "SORTCOLUMN");
                    objSort.AppendChild(objSearchDoc.CreateElement("SORTORDER")).InnerText = OMSearch.Text(objSearchDoc.DocumentElement, "SORTORDER");
                }
                if (!string.IsNullOrEmpty(FieldCollectionXML))
                {
                    XmlNode objSelect = objTarget.AppendChild(objSearchDoc.CreateElement("SELECTLIST"));
                    XmlDocument objFieldsDoc = Load(FieldCollectionXML);
                    foreach (XmlNode objField in objFieldsDoc.SelectNodes("FIELDCOLLECTION/TARGETENTITYFIELDS/FIELD"))
                    {
                        objSelect.AppendChild(objSearchDoc.CreateElement("EXPRESSION")).AppendChild(objSearchDoc.CreateElement("FIELDNAME")).InnerText = objField.InnerText.Trim();
                    }
                    // RELATEDENTITYFIELDS NavigationPath='E.REL1[.REL2…]': the objects of those relationships (all their
                    // fields when no FIELD is named), nested as a hierarchical search nests them
                    foreach (XmlElement objRelated in objFieldsDoc.SelectNodes("FIELDCOLLECTION/RELATEDENTITYFIELDS"))
                    {
                        XmlNode objScope = objTarget;
                        string[] strPath = objRelated.GetAttribute("NavigationPath").Split('.');
                        for (int i = 1; i < strPath.Length; i++)
                        {
                            XmlElement objRelNode = (XmlElement)objScope.SelectSingleNode("RELATIONSHIP[@NAME='" + strPath[i] + "']");
                            if (objRelNode == null)
                            {
                                objRelNode = (XmlElement)objScope.AppendChild(objSearchDoc.CreateElement("RELATIONSHIP"));
                                objRelNode.SetAttribute("NAME", strPath[i]);
                            }
                            objScope = objRelNode;
                        }
                        foreach (XmlNode objField in objRelated.SelectNodes("FIELD"))
                        {
                            XmlNode objRelSelect = objScope.SelectSingleNode("SELECTLIST") ?? objScope.AppendChild(objSearchDoc.CreateElement("SELECTLIST"));
                            objRelSelect.AppendChild(objSearchDoc.CreateElement("EXPRESSION")).AppendChild(objSearchDoc.CreateElement("FIELDNAME")).InnerText = objField.InnerText.Trim();
                        }
                    }
                }
                objSearchDoc.DocumentElement.AppendChild(objTarget);
                using (NpgsqlConnection objConnection = OMDatabase.Open(TenantName))
                {
                    OutputXML = new OMSearch(objConnection, UserID).Run(objSearchDoc.DocumentElement);
                }
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML(ex, OMErrorCodes.OMI_GETDATA_FAILED, "GetData");
            }
        }

        /// <summary>
        /// Describes types from the data model, for the last operation of the queue: RELATION READRELATIONSHIPBYNAME,
        /// ENTITYTYPE or FACETTYPE READBYNAME and READBYID, RELATION READTYPEHIERARCHY (the facet types below a type) and FACETTYPE
        /// READALL.
        /// </summary>
        public string GetTypeData(string OperationQueueXML, ref string OutputXML)
        {
            try
            {
                XmlNodeList objOperations = Load(OperationQueueXML).SelectNodes("INPUTXML/OPERATION");
                XmlElement objOperation = (XmlElement)objOperations[objOperations.Count - 1];
                XmlDocument objOutputDoc = new XmlDocument();
                string strOperation = OMSearch.Text(objOperation, "OBJECTNAME") + "." + OMSearch.Text(objOperation, "METHOD");
                switch (strOperation.ToUpperInvariant())
                {
                    case "RELATION.READRELATIONSHIPBYNAME":
                        OMRelationshipType objRel = OMDataModel.Relationship(Param(objOperation, "RELATIONSHIPNAME"));
                        objOutputDoc.LoadXml("<RELATIONSHIPTYPE><RELATIONSHIPTYPEID/><RELATIONSHIPNAME/><RELATIONSHIPTYPE/><CONTAINERTYPE/><CONTAINERTYPEID/><CONTAINSTYPE/><CONTAINSTYPEID/></RELATIONSHIPTYPE>");
                        SetText(objOutputDoc.DocumentElement, objRel.TypeID.ToString(), objRel.Name, objRel.One ? "ONETOONE" : "ONETOMANY",
                            OMDataModel.Entity(objRel.Parent).Facet ? "FACET" : "ENTITY", OMDataModel.Entity(objRel.Parent).TypeID.ToString(),
                            OMDataModel.Entity(objRel.Child).Facet ? "FACET" : "ENTITY", OMDataModel.Entity(objRel.Child).TypeID.ToString());
                        break;
                    case "ENTITYTYPE.READBYNAME":
                    case "FACETTYPE.READBYNAME":
                        objOutputDoc.AppendChild(TypeNode(objOutputDoc, OMDataModel.Entity(Param(objOperation, strOperation.StartsWith("ENTITY") ? "ENTITYTYPENAME" : "FACETTYPENAME")), true, null));
                        break;
                    case "ENTITYTYPE.READBYID":
                    case "FACETTYPE.READBYID":
                        string strTypeID = Param(objOperation, strOperation.StartsWith("ENTITY") ? "ENTITYTYPEID" : "FACETTYPEID");
                        foreach (OMEntityType objType in OMDataModel.Entities.Values)
                        {
                            if (objType.TypeID.ToString() == strTypeID)
                            {
                                objOutputDoc.AppendChild(TypeNode(objOutputDoc, objType, true, null));
                            }
                        }
                        if (objOutputDoc.DocumentElement == null)
                        {
                            throw new OMException(OMErrorCodes.ENTITY_TYPE_NOT_FOUND, OMErrorObjectType.ENTITYTYPE, strTypeID, "There is no type " + strTypeID + " in the data model.");
                        }
                        break;
                    case "RELATION.READTYPEHIERARCHY":
                        objOutputDoc.AppendChild(TypeNode(objOutputDoc, OMDataModel.Entity(Param(objOperation, "TYPENAME")), false, null));
                        break;
                    case "FACETTYPE.READALL":
                        objOutputDoc.AppendChild(objOutputDoc.CreateElement("FACETTYPECOLLECTION"));
                        foreach (OMEntityType objFacet in OMDataModel.Entities.Values)
                        {
                            if (objFacet.Facet)
                            {
                                objOutputDoc.DocumentElement.AppendChild(TypeNode(objOutputDoc, objFacet, true, null));
                            }
                        }
                        break;
                    default:
                        throw new OMException(OMErrorCodes.OPERATION_METHODNAME_INVALID, OMErrorObjectType.OPERATION, strOperation, "GetTypeData does not know the operation " + strOperation + ".");
                }
                OutputXML = objOutputDoc.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML(ex, OMErrorCodes.OMI_GETTYPEDATA_FAILED, "GetTypeData");
            }
        }

        /// <summary>
        /// Fills each FILE of &lt;FILESYSTEM ObjectID='id'&gt; (found by FILEID, or by the object and FIELDNAME, and the
        /// NAME when it has one) with the stored file details as the searches hand them out; a FILE with FileRequired='YES'
        /// gets a copy of the file, its whole path in PATH (ALFile.Retrieve).
        /// </summary>
        public string GetFiles(ref string FileSystemXML)
        {
            try
            {
                XmlDocument objFilesDoc = Load(FileSystemXML);
                string strObjectID = objFilesDoc.DocumentElement.GetAttribute("ObjectID");
                using (NpgsqlConnection objConnection = OMDatabase.Open(TenantName))
                {
                    foreach (XmlElement objFile in objFilesDoc.DocumentElement.SelectNodes(".//FILE"))
                    {
                        NpgsqlCommand objCommand = new NpgsqlCommand("SELECT \"filexml\" FROM \"filesystem\" WHERE \"fileid\" = @f OR (\"objectid\" = @o AND \"fieldname\" = @n " +
                            "AND (@m = '' OR \"filexml\" LIKE @m)) ORDER BY \"fileid\" LIMIT 1", objConnection);
                        XmlElement objName = objFilesDoc.CreateElement("NAME");
                        objName.InnerText = OMSearch.Text(objFile, "NAME");
                        objCommand.Parameters.AddWithValue("@m", objName.InnerText == "" ? "" : "%" + Regex.Replace(objName.OuterXml, @"[\\%_]", @"\$0") + "%");
                        objCommand.Parameters.AddWithValue("@f", OMSearch.Text(objFile, "FILEID") == "" ? 0L : long.Parse(OMSearch.Text(objFile, "FILEID")));
                        objCommand.Parameters.AddWithValue("@o", strObjectID == "" ? 0L : long.Parse(strObjectID));
                        objCommand.Parameters.AddWithValue("@n", OMSearch.Text(objFile, "FIELDNAME"));
                        string strFileXML = objCommand.ExecuteScalar() as string;
                        if (strFileXML == null)
                        {
                            throw new OMException(OMErrorCodes.FILESYSTEM_FILE_NOT_FOUND, OMErrorObjectType.FILESYSTEM, strObjectID, "No stored file for " + objFile.InnerXml);
                        }
                        objFile.InnerXml = strFileXML;
                        if (string.Compare(objFile.GetAttribute("FileRequired"), "YES", true) == 0)
                        {
                            ALFile.Retrieve(objFile);
                        }
                    }
                }
                FileSystemXML = objFilesDoc.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return PrepareErrorXML(ex, OMErrorCodes.OMI_GETFILES_FAILED, "GetFiles");
            }
        }

        #region Operations
        private void RunOperation(NpgsqlConnection Connection, XmlElement Operation)
        {
            string strOperation = (OMSearch.Text(Operation, "OBJECTNAME") + "." + OMSearch.Text(Operation, "METHOD")).ToUpperInvariant();
            XmlNode objInput = ParamNode(Operation, "INPUTXML");
            switch (strOperation)
            {
                case "ENTITY.CREATEDATA":
                case "FACET.CREATEDATA":
                case "FACET.CREATE":
                case "ENTITY.UPDATEDATA":
                case "ENTITY.UPDATE":
                case "FACET.UPDATEDATA":
                case "FACET.UPDATE":
                    foreach (XmlElement objEntityNode in Elements(objInput))
                    {
                        Save(Connection, objEntityNode, strOperation.Contains(".CREATE") ? CREATE : UPDATE);
                    }
                    break;
                case "ENTITY.BATCHUPDATE":
                    foreach (XmlElement objEntityNode in objInput.SelectNodes("ENTITYCOLLECTION/*"))
                    {
                        BatchUpdate(Connection, objEntityNode);
                    }
                    break;
                case "ENTITY.DELETE":
                    Delete(Connection, OMDataModel.Entity(Param(Operation, "ENTITYTYPENAME")), long.Parse(Param(Operation, "ENTITYID")), true);
                    break;
                case "FACET.DELETE":
                    // A facet that is not there counts as deleted: 005 deletes a file's text before it stores it again.
                    Delete(Connection, OMDataModel.Entity(Param(Operation, "FACETTYPENAME")), long.Parse(Param(Operation, "FACETID")), false);
                    break;
                case "RELATION.ASSOCIATEINSTANCE":
                    foreach (XmlElement objAssembly in objInput.SelectNodes("descendant-or-self::ASSEMBLY"))
                    {
                        OMRelationshipType objRel = null;
                        foreach (OMRelationshipType objOne in OMDataModel.Relationships.Values)
                        {
                            if (objOne.Name == OMSearch.Text(objAssembly, "RELATIONSHIPNAME") || objOne.TypeID.ToString() == OMSearch.Text(objAssembly, "RELATIONSHIPTYPEID"))
                            {
                                objRel = objOne;
                            }
                        }
                        if (objRel == null)
                        {
                            throw new OMException(OMErrorCodes.ASSOCIATION_NOT_FOUND, OMErrorObjectType.ASSOCIATION, OMSearch.Text(objAssembly, "RELATIONSHIPTYPEID"), "No relationship with RELATIONSHIPTYPEID " + OMSearch.Text(objAssembly, "RELATIONSHIPTYPEID") + ".");
                        }
                        XmlNode objIDNode = objAssembly.SelectSingleNode("ASSEMBLYID") ?? objAssembly.AppendChild(objAssembly.OwnerDocument.CreateElement("ASSEMBLYID"));
                        if (objIDNode.InnerText.Trim() == "")
                        {
                            objIDNode.InnerText = NewID().ToString();
                        }
                        Associate(Connection, objRel, long.Parse(OMSearch.Text(objAssembly, "CONTAINERID")), long.Parse(OMSearch.Text(objAssembly, "CONTAINSID")), long.Parse(objIDNode.InnerText));
                    }
                    break;
                case "RELATION.ASSOCIATEENTITYFACET":
                    foreach (XmlElement objAssociation in objInput.SelectNodes("descendant-or-self::ENTITYFACETASSOCIATION"))
                    {
                        Associate(Connection, OMDataModel.Relationship(OMSearch.Text(objAssociation, "RELATIONSHIPNAME")), long.Parse(OMSearch.Text(objAssociation, "ENTITYID")),
                            long.Parse(OMSearch.Text(objAssociation, "FACETID")), OMSearch.Text(objAssociation, "ASSOCIATIONID") == "" ? NewID() : long.Parse(OMSearch.Text(objAssociation, "ASSOCIATIONID")));
                    }
                    break;
                case "RELATION.REMOVEASSOCIATIONS":
                case "RELATION.DISASSOCIATEINSTANCEEX":
                    Disassociate(Connection, OMDataModel.Relationship(Param(Operation, "RELATIONSHIPNAME")).Name, OMSearch.Text(Operation, "PARAM[@Name='CONTAINERID']"), OMSearch.Text(Operation, "PARAM[@Name='CONTAINSID']"));
                    break;
                case "RELATION.DISASSOCIATEALLINSTANCESEX":
                    string strRelName = OMDataModel.Relationship(Param(Operation, "RELATIONSHIPNAME")).Name;
                    if (OMSearch.IsTrue(OMSearch.Text(Operation, "PARAM[@Name='ISCONTAINER']")))
                    {
                        Disassociate(Connection, strRelName, Param(Operation, "OBJECTID"), "");
                    }
                    if (OMSearch.IsTrue(OMSearch.Text(Operation, "PARAM[@Name='ISCONTAINS']")))
                    {
                        Disassociate(Connection, strRelName, "", Param(Operation, "OBJECTID"));
                    }
                    break;
                case "AUTHORIZATION.CREATE":
                    foreach (XmlElement objInstance in objInput.SelectNodes("AUTHORIZATION/OBJECTINSTANCE"))
                    {
                        foreach (XmlElement objEntry in objInstance.SelectNodes("ACCESSCONTROLLIST/ACCESSCONTROLENTRY"))
                        {
                            Run(Connection, "DELETE FROM \"authorization\" WHERE \"objectid\" = @p0 AND \"accessortype\" = @p3 AND \"accessorid\" = @p4; " +
                                "INSERT INTO \"authorization\" VALUES (@p0, @p1, @p2, @p5, @p3, @p4)", long.Parse(OMSearch.Text(objInstance, "OBJECTID")),
                                OMSearch.Text(objInstance, "OBJECTTYPENAME"), OMSearch.Text(objEntry, "PRIVILEGENAME"), OMSearch.Text(objEntry, "ACCESSORTYPE").ToUpperInvariant(),
                                long.Parse(OMSearch.Text(objEntry, "ACCESSORID")), NSearchCommon.GetPrivilegeValueFromName(OMSearch.Text(objEntry, "PRIVILEGENAME")));
                        }
                    }
                    break;
                case "AUTHORIZATION.REVOKE":
                    foreach (XmlElement objObject in objInput.SelectNodes("REVOKELIST/OBJECT"))
                    {
                        List<long> listAccessors = new List<long>();
                        foreach (XmlNode objAccessor in objObject.SelectNodes("ACCESSOR/ID"))
                        {
                            listAccessors.Add(long.Parse(objAccessor.InnerText.Trim()));
                        }
                        Run(Connection, "DELETE FROM \"authorization\" WHERE \"objectid\" = @p0" + (listAccessors.Count > 0 ? " AND \"accessorid\" = ANY(@p1)" : ""),
                            long.Parse(OMSearch.Text(objObject, "ID")), listAccessors.ToArray());
                    }
                    break;
                default:
                    throw new OMException(OMErrorCodes.OPERATION_OPERATION_INVALID, OMErrorObjectType.OPERATION, strOperation, "Unknown operation " + strOperation + ".");
            }
        }

        /// <summary>
        /// Inserts (CREATE) or updates (UPDATE) one entity from its XML; a NESTED entity is updated when it exists and
        /// inserted otherwise. A missing or empty key gets a new id, written into the XML. Child elements named after a
        /// relationship hold ids or nested entities to associate (DISASSOCIATE='TRUE' unlinks; PARENTID='TRUE' marks
        /// the parent's id when both ends are of one type); each FILESYSTEM holds files.
        /// </summary>
        private long Save(NpgsqlConnection Connection, XmlElement EntityNode, int Mode)
        {
            OMEntityType objEntity = OMDataModel.Entity(EntityNode.LocalName);
            XmlNode objKeyNode = EntityNode.SelectSingleNode(objEntity.Key);
            NpgsqlCommand objCommand = new NpgsqlCommand("", Connection);
            List<string> listColumns = new List<string>(), listValues = new List<string>(), listSets = new List<string>();
            List<XmlElement> listRelations = new List<XmlElement>();
            List<XmlElement> listFileSystems = new List<XmlElement>();

            if ((objKeyNode == null || objKeyNode.InnerText.Trim() == "") && Mode == UPDATE && objEntity.FindBy != "")
            {
                objKeyNode = FindKey(Connection, objEntity, EntityNode) ?? objKeyNode;
            }
            if (objKeyNode == null || objKeyNode.InnerText.Trim() == "")
            {
                if (Mode == UPDATE)
                {
                    throw new OMException(OMErrorCodes.ENTITY_NOT_FOUND, OMErrorObjectType.ENTITY, objEntity.Name, "The " + objEntity.Name + " to update has no " + objEntity.Key + ".");
                }
                objKeyNode = objKeyNode ?? EntityNode.AppendChild(EntityNode.OwnerDocument.CreateElement(objEntity.Key));
                objKeyNode.InnerText = NewID().ToString();
            }
            long lID = long.Parse(objKeyNode.InnerText.Trim());
            foreach (XmlElement objField in Elements(EntityNode))
            {
                if (objField == objKeyNode)
                {
                    continue;
                }
                if (objField.Name == "FILESYSTEM")
                {
                    listFileSystems.Add(objField);
                }
                else if (OMDataModel.Relationships.ContainsKey(objField.Name))
                {
                    listRelations.Add(objField);
                }
                else
                {
                    // A field given twice is saved once, with the value given last
                    string strInsertValue = null;
                    int iGiven = listColumns.IndexOf(OMDataModel.Quote(objField.Name));
                    if (iGiven >= 0)
                    {
                        listSets.RemoveAt(iGiven);
                        listColumns.RemoveAt(iGiven);
                        listValues.RemoveAt(iGiven);
                    }
                    listSets.Add(OMDataModel.Quote(objField.Name) + " = " + Assign(objCommand, objEntity, objField, out strInsertValue));
                    listColumns.Add(OMDataModel.Quote(objField.Name));
                    listValues.Add(strInsertValue);
                }
            }
            string strKey = OMDatabase.Param(objCommand, lID);
            objCommand.CommandText = string.Format("SELECT count(*) FROM {0} WHERE {1} = {2}", objEntity.Table, OMDataModel.Quote(objEntity.Key), strKey);
            bool bExists = Mode != CREATE && (long)objCommand.ExecuteScalar() > 0;
            if (Mode == UPDATE && !bExists)
            {
                throw new OMException(OMErrorCodes.ENTITY_NOT_FOUND, OMErrorObjectType.ENTITY, objEntity.Name, objEntity.Name + " " + lID + " does not exist.");
            }
            if (!bExists)
            {
                listColumns.Insert(0, OMDataModel.Quote(objEntity.Key));
                listValues.Insert(0, strKey);
                objCommand.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", objEntity.Table, string.Join(", ", listColumns.ToArray()), string.Join(", ", listValues.ToArray()));
                objCommand.ExecuteNonQuery();
            }
            else if (listSets.Count > 0)
            {
                objCommand.CommandText = string.Format("UPDATE {0} SET {1} WHERE {2} = {3}", objEntity.Table, string.Join(", ", listSets.ToArray()), OMDataModel.Quote(objEntity.Key), strKey);
                objCommand.ExecuteNonQuery();
            }
            foreach (XmlElement objFileSystem in listFileSystems)
            {
                ProcessFiles(Connection, objEntity, lID, objFileSystem);
                SaveFiles(Connection, objEntity, lID, objFileSystem);
            }
            foreach (XmlElement objRelNode in listRelations)
            {
                Relate(Connection, objEntity, lID, objRelNode);
            }
            return lID;
        }

        /// <summary>
        /// The key of the object that an UPDATE without the key means, found by the entity's FINDBY field (a
        /// SEARCHABLE_FILE_ALERT by its FILEID) and written into its XML; null when there is none.
        /// </summary>
        private static XmlNode FindKey(NpgsqlConnection Connection, OMEntityType Entity, XmlElement EntityNode)
        {
            XmlElement objFindNode = EntityNode.SelectSingleNode(Entity.FindBy) as XmlElement;
            NpgsqlCommand objCommand = new NpgsqlCommand("", Connection);
            if (objFindNode == null)
            {
                return null;
            }
            objCommand.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2} = {3}", OMDataModel.Quote(Entity.Key), Entity.Table, OMDataModel.Quote(Entity.FindBy),
                OMDatabase.Param(objCommand, OMDatabase.FromXml(Entity.KindOf(Entity.FindBy), objFindNode)));
            object objKey = objCommand.ExecuteScalar();
            if (objKey == null)
            {
                return null;
            }
            XmlNode objKeyNode = EntityNode.SelectSingleNode(Entity.Key) ?? EntityNode.AppendChild(EntityNode.OwnerDocument.CreateElement(Entity.Key));
            objKeyNode.InnerText = objKey.ToString();
            return objKeyNode;
        }

        /// <summary>
        /// The SQL value of a field for UPDATE (returned) and INSERT (InsertValue). A NUMBER field may be written as
        /// arithmetic on its stored value ("ASSETCOUNTINPATH+1"); an insert takes the number alone.
        /// </summary>
        private static string Assign(NpgsqlCommand Command, OMEntityType Entity, XmlElement Field, out string InsertValue)
        {
            string strKind = Entity.KindOf(Field.Name);
            Match objArithmetic = Regex.Match(Field.InnerText.Trim(), "^" + Regex.Escape(Field.Name) + @"\s*([+-])\s*([0-9.]+)$");
            if (strKind == null || strKind == "KEY" || strKind == "FILE")
            {
                throw new OMException(OMErrorCodes.ENTITY_MODIFICATION_FAILED, OMErrorObjectType.ENTITY, Entity.Name, "Field '" + Field.Name + "' is not in the data model of " + Entity.Name + ".");
            }
            if (strKind == "NUMBER" && objArithmetic.Success)
            {
                InsertValue = OMDatabase.Param(Command, OMDatabase.FromText(strKind, objArithmetic.Groups[1].Value + objArithmetic.Groups[2].Value));
                return "coalesce(" + OMDataModel.Quote(Field.Name) + ", 0) " + objArithmetic.Groups[1].Value + " " + OMDatabase.Param(Command, OMDatabase.FromText(strKind, objArithmetic.Groups[2].Value));
            }
            InsertValue = OMDatabase.Param(Command, OMDatabase.FromXml(strKind, Field));
            return InsertValue;
        }

        /// <summary>
        /// The ids (or nested entities, saved first) of one relationship element, associated with the entity or, with
        /// DISASSOCIATE='TRUE', unlinked from it.
        /// </summary>
        private void Relate(NpgsqlConnection Connection, OMEntityType Entity, long EntityID, XmlElement RelNode)
        {
            OMRelationshipType objRel = OMDataModel.Relationships[RelNode.Name];
            bool bContainer = OMDataModel.IsContainer(objRel, Entity.Name, OMSearch.IsTrue(RelNode.GetAttribute("PARENTID")));
            OMEntityType objOther = OMDataModel.Entity(bContainer ? objRel.Child : objRel.Parent);
            List<long> listIDs = new List<long>();
            bool bHasElements = false;

            foreach (XmlElement objChild in Elements(RelNode))
            {
                bHasElements = true;
                if (objChild.Name == objOther.Name)
                {
                    listIDs.Add(Save(Connection, objChild, NESTED));
                }
                else if (objChild.Name == objOther.Key)
                {
                    listIDs.Add(long.Parse(objChild.InnerText.Trim()));
                }
                else
                {
                    throw new OMException(OMErrorCodes.ASSOCIATION_CREATION_FAILED, OMErrorObjectType.ASSOCIATION, objRel.Name, objRel.Name + " of " + Entity.Name + " holds " + objOther.Name + ", not " + objChild.Name + ".");
                }
            }
            if (!bHasElements)
            {
                foreach (string strID in RelNode.InnerText.Split(','))
                {
                    if (strID.Trim() != "")
                    {
                        listIDs.Add(long.Parse(strID.Trim()));
                    }
                }
            }
            foreach (long lOther in listIDs)
            {
                if (OMSearch.IsTrue(RelNode.GetAttribute("DISASSOCIATE")))
                {
                    Disassociate(Connection, objRel.Name, (bContainer ? EntityID : lOther).ToString(), (bContainer ? lOther : EntityID).ToString());
                }
                else
                {
                    Associate(Connection, objRel, bContainer ? EntityID : lOther, bContainer ? lOther : EntityID, NewID());
                }
            }
        }

        /// <summary>
        /// Adds a relation instance unless it exists; for a ONE relationship the parent's other child is let go first.
        /// </summary>
        private static void Associate(NpgsqlConnection Connection, OMRelationshipType Rel, long ContainerID, long ContainsID, long AssemblyID)
        {
            Run(Connection, (Rel.One ? "DELETE FROM \"assembly\" WHERE \"relationshipname\" = @p0 AND \"containerid\" = @p1 AND \"containsid\" <> @p2; " : "") +
                "INSERT INTO \"assembly\" SELECT @p3, @p0, @p1, @p2 WHERE NOT EXISTS (SELECT 1 FROM \"assembly\" WHERE \"relationshipname\" = @p0 AND \"containerid\" = @p1 AND \"containsid\" = @p2)",
                Rel.Name, ContainerID, ContainsID, AssemblyID);
        }

        /// <summary>
        /// Removes the relation instances between the two objects; an empty id matches any object on that side.
        /// </summary>
        private static void Disassociate(NpgsqlConnection Connection, string RelName, string ContainerID, string ContainsID)
        {
            Run(Connection, "DELETE FROM \"assembly\" WHERE \"relationshipname\" = @p0" + (ContainerID.Trim() == "" ? "" : " AND \"containerid\" = @p1") +
                (ContainsID.Trim() == "" ? "" : " AND \"containsid\" = @p2"), RelName,
                ContainerID.Trim() == "" ? 0L : long.Parse(ContainerID), ContainsID.Trim() == "" ? 0L : long.Parse(ContainsID));
        }

        /// <summary>
        /// Sets the fields of every object an ENTITYCOLLECTION entry's FILTERLIST selects (only those the user may
        /// write to, with AuthorizationRequired='TRUE').
        /// </summary>
        private void BatchUpdate(NpgsqlConnection Connection, XmlElement EntityNode)
        {
            OMEntityType objEntity = OMDataModel.Entity(EntityNode.LocalName);
            NpgsqlCommand objCommand = new NpgsqlCommand("", Connection);
            List<string> listSets = new List<string>();
            string strInsertValue = null;

            foreach (XmlElement objField in Elements(EntityNode))
            {
                if (objField.Name != "FILTERLIST")
                {
                    listSets.Add(OMDataModel.Quote(objField.Name) + " = " + Assign(objCommand, objEntity, objField, out strInsertValue));
                }
            }
            if (listSets.Count == 0)
            {
                return;
            }
            objCommand.CommandText = string.Format("UPDATE {0} t SET {1} WHERE {2}", objEntity.Table, string.Join(", ", listSets.ToArray()),
                OMSearch.FilterClause(objCommand, objEntity, "t", EntityNode));
            if (OMSearch.IsTrue(EntityNode.GetAttribute("AuthorizationRequired")))
            {
                objCommand.CommandText += " AND " + OMSearch.AuthorizationClause(objCommand, objEntity, "t", "WRITE", UserID);
            }
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the object with the children of its COMPOSITION relationships, its relation instances, authorization
        /// rows, file rows and stored files (through the file store, so they commit and roll back with the queue); when it
        /// does not exist, an error if MustExist.
        /// </summary>
        private void Delete(NpgsqlConnection Connection, OMEntityType Entity, long EntityID, bool MustExist)
        {
            foreach (OMRelationshipType objRel in OMDataModel.Relationships.Values)
            {
                if (objRel.Composition && objRel.Parent == Entity.Name)
                {
                    List<long> listChildren = new List<long>();
                    using (NpgsqlCommand objChildren = new NpgsqlCommand("SELECT \"containsid\" FROM \"assembly\" WHERE \"relationshipname\" = @p0 AND \"containerid\" = @p1", Connection))
                    {
                        OMDatabase.Param(objChildren, objRel.Name);
                        OMDatabase.Param(objChildren, EntityID);
                        using (NpgsqlDataReader objReader = objChildren.ExecuteReader())
                        {
                            while (objReader.Read())
                            {
                                listChildren.Add(objReader.GetInt64(0));
                            }
                        }
                    }
                    foreach (long lChild in listChildren)
                    {
                        Delete(Connection, OMDataModel.Entity(objRel.Child), lChild, false);
                    }
                }
            }
            NpgsqlCommand objCommand = new NpgsqlCommand(string.Format("DELETE FROM {0} WHERE {1} = @p0", Entity.Table, OMDataModel.Quote(Entity.Key)), Connection);
            objCommand.Parameters.AddWithValue("@p0", EntityID);
            if (objCommand.ExecuteNonQuery() == 0 && MustExist)
            {
                throw new OMException(OMErrorCodes.ENTITY_NOT_FOUND, OMErrorObjectType.ENTITY, Entity.Name, Entity.Name + " " + EntityID + " does not exist.");
            }
            Run(Connection, "DELETE FROM \"assembly\" WHERE \"containerid\" = @p0 OR \"containsid\" = @p0; DELETE FROM \"authorization\" WHERE \"objectid\" = @p0; " +
                "DELETE FROM \"filesystem\" WHERE \"objectid\" = @p0", EntityID);
            if (Entity.Attributes.ContainsValue("FILE"))
            {
                OMError objError = FileStore(Connection).DeleteFileSystem((ulong)EntityID);
                if (objError != null)
                {
                    throw new OMException(objError.ErrorCode, OMErrorObjectType.FILESYSTEM, Entity.Name, objError.ErrorMessage +
                        (objError.ExceptionObject == null ? "" : ": " + objError.ExceptionObject.Message));
                }
            }
        }

        /// <summary>
        /// The file store (016 FileSystemManager) of the running Execute, on its connection, made at its first use.
        /// </summary>
        private FileSystemManager FileStore(NpgsqlConnection Connection)
        {
            if (m_FileSystemManager == null)
            {
                m_FileSystemManager = new FileSystemManager(UserID, TenantName, false, new DataManager(TenantName, Connection));
            }
            return m_FileSystemManager;
        }

        /// <summary>
        /// Hands an entity's FILESYSTEM to the file store (016 FileSystemManager), which stores its files and writes
        /// its rows on this connection, so they commit and roll back with the queue (Execute). The store looks the
        /// type and its file fields up in ALOM_ENTITYTYPE (ALOM_FACETTYPE) and ALOM_SCHEMA, kept here from the data
        /// model: the type row when it is missing or names another type, a field's row once (its SCHEMAID stays).
        /// </summary>
        private void ProcessFiles(NpgsqlConnection Connection, OMEntityType Entity, long ObjectID, XmlElement FileSystem)
        {
            DataManager objTypeData = new DataManager(TenantName, Connection);
            string strType = Entity.Facet ? "FACETTYPE" : "ENTITYTYPE";
            string strTypeName = string.Format("<{0}NAME>{1}</{0}NAME>", strType, Entity.Name);
            string strTypeXML = null;
            string strSchemaXML = null;
            OMError objError = null;

            // Queues saving files at the same time would both find a type or field row missing and both insert it:
            // the lock, held until this transaction ends, lets one register them at a time.
            new NpgsqlCommand("SELECT pg_advisory_xact_lock(hashtext('ALOM_SCHEMA'))", Connection).ExecuteNonQuery();
            objTypeData.DataProvider.AddClause(strType + "ID", OMFieldDataType.INTEGER, OMOperator.EQUALTO, Entity.TypeID.ToString(), OMConjunction.NOTHING);
            objError = objTypeData.DataProvider.ReadRecord("TYPE", "ALOM_" + strType, null, ref strTypeXML);
            if (objError == null && strTypeXML == null)
            {
                objError = objTypeData.DataProvider.CreateRecord("ALOM_" + strType, string.Format("<TYPE><{0}ID>{1}</{0}ID>{2}</TYPE>", strType, Entity.TypeID, strTypeName));
            }
            else if (objError == null && !strTypeXML.Contains(strTypeName))
            {
                objTypeData.DataProvider.AddClause(strType + "ID", OMFieldDataType.INTEGER, OMOperator.EQUALTO, Entity.TypeID.ToString(), OMConjunction.NOTHING);
                objError = objTypeData.DataProvider.UpdateRecord("ALOM_" + strType, "<TYPE>" + strTypeName + "</TYPE>");
            }
            foreach (KeyValuePair<string, string> objAttribute in Entity.Attributes)
            {
                if (objError == null && objAttribute.Value == "FILE")
                {
                    objTypeData.DataProvider.AddClause("OBJECTTYPEID", OMFieldDataType.INTEGER, OMOperator.EQUALTO, Entity.TypeID.ToString(), OMConjunction.AND);
                    objTypeData.DataProvider.AddClause("FIELDNAME", OMFieldDataType.STRING, OMOperator.EQUALTO, objAttribute.Key, OMConjunction.NOTHING);
                    objError = objTypeData.DataProvider.ReadRecord("SCHEMA", "ALOM_SCHEMA", null, ref strSchemaXML);
                    if (objError == null && strSchemaXML == null)
                    {
                        objError = objTypeData.DataProvider.CreateRecord("ALOM_SCHEMA", string.Format("<SCHEMA><SCHEMAID>{0}</SCHEMAID><OBJECTTYPEID>{1}</OBJECTTYPEID><FIELDNAME>{2}</FIELDNAME></SCHEMA>",
                            NewID(), Entity.TypeID, objAttribute.Key));
                    }
                }
            }
            objError = objError ?? FileStore(Connection).ProcessFileSystem((ulong)ObjectID, Entity.Facet ? "FACET" : "ENTITY", (ulong)Entity.TypeID, FileSystem.OuterXml);
            if (objError != null)
            {
                throw new OMException(objError.ErrorCode, OMErrorObjectType.FILESYSTEM, Entity.Name, objError.ErrorMessage +
                    (objError.ExceptionObject == null ? "" : ": " + objError.ExceptionObject.Message));
            }
        }

        /// <summary>
        /// Keeps each FILE (or FIELDTYPE) with a FIELDNAME under FILESYSTEM as the searches hand it out, replacing the
        /// object's earlier files of that field (a file of a binder given with Operation='UPDATE' replaces only itself);
        /// a FILE with Operation='DELETE' is dropped. A file the file store (016) took is kept as the store keeps it
        /// (StoredFile): its folder in PATH, its id, which is its name in that folder, in FILEID. FILEID and OBJECTID are
        /// written into the XML. A binder's file is kept with the binder's NAME (BINDERNAME), by which the searches put
        /// it back under its BINDER.
        /// </summary>
        private static void SaveFiles(NpgsqlConnection Connection, OMEntityType Entity, long ObjectID, XmlElement FileSystem)
        {
            List<string> listReplaced = new List<string>();
            foreach (XmlElement objFile in FileSystem.SelectNodes(".//FILE | .//FIELDTYPE"))
            {
                string strFieldName = OMSearch.Text(objFile, "FIELDNAME");
                if (strFieldName == "")
                {
                    continue;
                }
                if (Entity.KindOf(strFieldName) != "FILE")
                {
                    throw new OMException(OMErrorCodes.FILESYSTEM_FILECREATION_FAILED, OMErrorObjectType.FILESYSTEM, Entity.Name, "'" + strFieldName + "' is not a file field of " + Entity.Name + ".");
                }
                bool bBinder = objFile.ParentNode.Name == "BINDER";
                if (string.Compare(objFile.GetAttribute("Operation"), "DELETE", true) == 0)
                {
                    Run(Connection, "DELETE FROM \"filesystem\" WHERE \"objectid\" = @p0 AND \"fieldname\" = @p1 AND (\"fileid\"::text = @p2 OR @p2 = '' AND \"filexml\" LIKE @p3)",
                        ObjectID, strFieldName, OMSearch.Text(objFile, "FILEID"), "%<NAME>" + Regex.Replace(SecurityElement.Escape(OMSearch.Text(objFile, "NAME")), @"[\\%_]", @"\$0") + "</NAME>%");
                    continue;
                }
                string[] strStored = StoredFile(Connection, Entity, ObjectID, strFieldName, objFile);
                XmlNode objIDNode = objFile.SelectSingleNode("FILEID") ?? objFile.AppendChild(objFile.OwnerDocument.CreateElement("FILEID"));
                XmlNode objObjectNode = objFile.SelectSingleNode("OBJECTID") ?? objFile.AppendChild(objFile.OwnerDocument.CreateElement("OBJECTID"));
                if (strStored != null)
                {
                    objIDNode.InnerText = strStored[1];
                }
                else if (objIDNode.InnerText.Trim() == "" || (objObjectNode.InnerText.Trim() != "" && objObjectNode.InnerText.Trim() != ObjectID.ToString()))
                {
                    // A file given with another object's FILEID (an imported or copied one) is a file of its own
                    objIDNode.InnerText = NewID().ToString();
                }
                objObjectNode.InnerText = ObjectID.ToString();
                // The caller's XML keeps its own PATH (the file it gave); the kept FILE names the stored one
                XmlElement objKept = (XmlElement)objFile.CloneNode(true);
                string[] strNames = { "PATH", "FILEID", "SCHEMAID", "SEQUENCEORDER" };
                for (int i = 0; strStored != null && i < strNames.Length; i++)
                {
                    if (strStored[i] != null)
                    {
                        (objKept.SelectSingleNode(strNames[i]) ?? objKept.AppendChild(objKept.OwnerDocument.CreateElement(strNames[i]))).InnerText = strStored[i];
                    }
                }
                // Readers take DESCRIPTION and FILESIZE from every stored file: empty, and the stored file's size, when not given
                if (objKept.SelectSingleNode("DESCRIPTION") == null)
                {
                    objKept.AppendChild(objKept.OwnerDocument.CreateElement("DESCRIPTION"));
                }
                if (strStored != null && OMSearch.Text(objKept, "FILESIZE") == "")
                {
                    (objKept.SelectSingleNode("FILESIZE") ?? objKept.AppendChild(objKept.OwnerDocument.CreateElement("FILESIZE"))).InnerText = new FileInfo(strStored[0] + "\\" + strStored[1]).Length.ToString();
                }
                bool bReplace = !listReplaced.Contains(strFieldName) && !(bBinder && string.Compare(((XmlElement)objFile.ParentNode).GetAttribute("Operation"), "UPDATE", true) == 0);
                Run(Connection, (bReplace ? "DELETE FROM \"filesystem\" WHERE (\"objectid\" = @p1 AND \"fieldname\" = @p2) OR \"fileid\" = @p0; " : "DELETE FROM \"filesystem\" WHERE \"fileid\" = @p0; ") +
                    "INSERT INTO \"filesystem\" VALUES (@p0, @p1, @p2, @p3)", long.Parse(objIDNode.InnerText.Trim()), ObjectID, strFieldName, objKept.InnerXml +
                    (bBinder ? "<BINDERNAME>" + SecurityElement.Escape(OMSearch.Text(objFile.ParentNode, "NAME")) + "</BINDERNAME>" : ""));
                listReplaced.Add(strFieldName);
            }
        }

        /// <summary>
        /// Where the file store (016) keeps the FILE just stored for the object's field FieldName (the field's SCHEMA row),
        /// found by its NAME (or, for a file copied in the store by its FILEID, that file's name): PATH (the store's folder), FILEID (the store's id, the file's
        /// name in that folder), the field's SCHEMAID and, for a binder's file, its SEQUENCEORDER (null when it has
        /// none); null when the store did not take it. Of the object's files of that name, the one this transaction wrote
        /// comes first (the store keeps times to the second: an edited review comment's new comments.xml beside the old).
        /// </summary>
        private static string[] StoredFile(NpgsqlConnection Connection, OMEntityType Entity, long ObjectID, string FieldName, XmlElement File)
        {
            using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT f.\"path\", f.\"fileid\", f.\"schemaid\", b.\"sequenceorder\" FROM \"alfs_file\" f " +
                "LEFT JOIN \"alfs_assofilebinder\" b ON b.\"fileid\" = f.\"fileid\" WHERE f.\"objectid\" = @p0 AND (f.\"name\" = @p1 OR f.\"name\" = " +
                "(SELECT s.\"name\" FROM \"alfs_file\" s WHERE s.\"fileid\"::text = @p2)) AND f.\"schemaid\" = " +
                "(SELECT \"schemaid\" FROM \"alom_schema\" WHERE \"objecttypeid\" = @p3 AND \"fieldname\" = @p4) ORDER BY f.\"xmin\" = pg_current_xact_id()::xid DESC, f.\"createdon\" DESC, f.\"fileid\" DESC LIMIT 1", Connection))
            {
                OMDatabase.Param(objCommand, ObjectID);
                OMDatabase.Param(objCommand, OMSearch.Text(File, "NAME"));
                OMDatabase.Param(objCommand, OMSearch.Text(File, "FILEID"));
                OMDatabase.Param(objCommand, (long)Entity.TypeID);
                OMDatabase.Param(objCommand, FieldName);
                using (NpgsqlDataReader objReader = objCommand.ExecuteReader())
                {
                    if (!objReader.Read())
                    {
                        return null;
                    }
                    string[] strValues = new string[4];
                    for (int i = 0; i < strValues.Length; i++)
                    {
                        strValues[i] = objReader.IsDBNull(i) ? null : objReader.GetValue(i).ToString();
                    }
                    return strValues;
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The TYPE description of an entity: TYPENAME, PRIMARYKEY and, with Fields, FIELDCOLLECTION; without, the
        /// RELATEDFACETTYPECOLLECTION of the facet types it holds (recursive).
        /// </summary>
        private static XmlElement TypeNode(XmlDocument Doc, OMEntityType Entity, bool Fields, string RelName)
        {
            XmlElement objType = Doc.CreateElement("TYPE");
            if (RelName != null)
            {
                objType.SetAttribute("RelationshipName", RelName);
            }
            objType.InnerXml = "<TYPEID/><TYPENAME/><PRIMARYKEY/>";
            SetText(objType, Entity.TypeID.ToString(), Entity.Name, Entity.Key);
            XmlNode objCollection = objType.AppendChild(Doc.CreateElement(Fields ? "FIELDCOLLECTION" : "RELATEDFACETTYPECOLLECTION"));
            if (Fields)
            {
                objCollection.InnerXml = string.Format("<FIELD><FIELDNAME>{0}</FIELDNAME><FIELDTYPE>KEY</FIELDTYPE><ISPRIMARYKEY>TRUE</ISPRIMARYKEY></FIELD>", Entity.Key);
                foreach (KeyValuePair<string, string> objAttribute in Entity.Attributes)
                {
                    objCollection.InnerXml += string.Format("<FIELD><FIELDNAME>{0}</FIELDNAME><FIELDTYPE>{1}</FIELDTYPE><ISPRIMARYKEY>FALSE</ISPRIMARYKEY></FIELD>", objAttribute.Key, objAttribute.Value);
                }
                return objType;
            }
            foreach (OMRelationshipType objRel in OMDataModel.Relationships.Values)
            {
                if (objRel.Parent == Entity.Name && objRel.Child != Entity.Name && OMDataModel.Entity(objRel.Child).Facet)
                {
                    objCollection.AppendChild(TypeNode(Doc, OMDataModel.Entity(objRel.Child), false, objRel.Name));
                }
            }
            return objType;
        }

        private static void SetText(XmlNode Parent, params string[] Values)
        {
            for (int i = 0; i < Values.Length; i++)
            {
                Parent.ChildNodes[i].InnerText = Values[i];
            }
        }

        private static string Param(XmlElement Operation, string Name)
        {
            XmlNode objParam = ParamNode(Operation, Name);
            if (objParam == null)
            {
                throw new OMException(OMErrorCodes.OPERATION_PARAMETER_NOTFOUND, OMErrorObjectType.OPERATION, Name, "The operation has no parameter " + Name + ".");
            }
            return objParam.InnerText.Trim();
        }

        /// <summary>
        /// The operation's PARAM named Name (upper case); the element and the name are matched in any case (005 writes
        /// &lt;Param Name='FacetID'&gt;).
        /// </summary>
        private static XmlNode ParamNode(XmlElement Operation, string Name)
        {
            return Operation.SelectSingleNode("*[translate(name(), 'param', 'PARAM') = 'PARAM'][translate(@Name, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ') = '" + Name + "']");
        }

        private static List<XmlElement> Elements(XmlNode Parent)
        {
            List<XmlElement> listElements = new List<XmlElement>();
            if (Parent != null)
            {
                foreach (XmlNode objChild in Parent.ChildNodes)
                {
                    if (objChild is XmlElement)
                    {
                        listElements.Add((XmlElement)objChild);
                    }
                }
            }
            return listElements;
        }

        private static void Run(NpgsqlConnection Connection, string Sql, params object[] Values)
        {
            using (NpgsqlCommand objCommand = new NpgsqlCommand(Sql, Connection))
            {
                foreach (object objValue in Values)
                {
                    OMDatabase.Param(objCommand, objValue);
                }
                objCommand.ExecuteNonQuery();
            }
        }

        private static long NewID()
        {
            UInt64 ulID = 0;
            OMError objError = UniqueID.Read(ref ulID);
            if (objError != null)
            {
                throw new OMException(objError.ErrorCode, OMErrorObjectType.UNIQUEID, "UniqueID", objError.ErrorMessage);
            }
            return (long)ulID;
        }

        private static XmlDocument Load(string XML)
        {
            XmlDocument objDoc = new XmlDocument();
            objDoc.XmlResolver = null;
            objDoc.LoadXml(XML);
            return objDoc;
        }

        /// <summary>
        /// The OMError XML for a failure: type ERROR for a known one, EXCEPTION (also logged with ExceptionTracing)
        /// for any other exception.
        /// </summary>
        private string PrepareErrorXML(Exception ex, OMErrorCodes ErrorCode, string MethodName)
        {
            OMException objKnown = ex as OMException;
            string strErrorXML;
            if (objKnown != null)
            {
                return new OMError(objKnown.Code, objKnown.Message, objKnown.ObjectType, objKnown.ObjectTypeName, OMErrorType.ERROR, null, null).Serialize(true);
            }
            strErrorXML = new OMError(ErrorCode, ex.Message, OMErrorObjectType.OBJECTMANAGERINTERFACE, MethodName, OMErrorType.EXCEPTION, ex, null).Serialize(true);
            ExceptionTracing.LogError(TenantName, strErrorXML);
            return strErrorXML;
        }
        #endregion
    }
}
