using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Welbeza.Framework
{
    /// <summary>
    /// One entity of the data model: its key and its attributes, each with its kind (TEXT, NUMBER, DATE, XML or FILE).
    /// Its table is alent_&lt;name&gt;; the key is a bigint column; FILE fields live in the filesystem table.
    /// </summary>
    internal class OMEntityType
    {
        public string Name;
        public string Key;
        public int TypeID;
        public bool Facet;
        // The field that finds the object when an UPDATE carries no key ("" for none)
        public string FindBy;
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();

        public string Table
        {
            get { return OMDataModel.Quote("alent_" + Name); }
        }

        /// <summary>
        /// The kind of a field: "KEY" for the key, the attribute's kind, or null when the entity has no such field.
        /// </summary>
        public string KindOf(string FieldName)
        {
            string strKind = null;
            if (FieldName == Key)
            {
                return "KEY";
            }
            Attributes.TryGetValue(FieldName, out strKind);
            return strKind;
        }
    }

    /// <summary>
    /// One relationship of the data model: the parent (container) and child (contains) entity. ONE="TRUE" keeps one
    /// child per parent, so a new association replaces the old one; COMPOSITION="TRUE" makes the children part of the
    /// parent, deleted with it.
    /// </summary>
    internal class OMRelationshipType
    {
        public string Name;
        public string Parent;
        public string Child;
        public bool One;
        public bool Composition;
        public int TypeID;
    }

    /// <summary>
    /// The data model shipped as DataModel.xml next to this assembly, read once.
    /// </summary>
    internal static class OMDataModel
    {
        public static Dictionary<string, OMEntityType> Entities = new Dictionary<string, OMEntityType>();
        public static Dictionary<string, OMRelationshipType> Relationships = new Dictionary<string, OMRelationshipType>();

        static OMDataModel()
        {
            XmlDocument objModelDoc = new XmlDocument();
            int iTypeID = 0;
            objModelDoc.XmlResolver = null;
            // CodeBase, not Location: a shadow-copied assembly (ASP.NET, test runners) is loaded away from its files.
            objModelDoc.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(OMDataModel).Assembly.CodeBase).LocalPath), "DataModel.xml"));
            foreach (XmlElement objEntityNode in objModelDoc.SelectNodes("DATAMODEL/ENTITY"))
            {
                OMEntityType objEntity = new OMEntityType();
                objEntity.Name = objEntityNode.GetAttribute("NAME");
                objEntity.Key = objEntityNode.GetAttribute("KEY");
                objEntity.TypeID = ++iTypeID;
                objEntity.Facet = objEntityNode.GetAttribute("FACET") == "TRUE";
                objEntity.FindBy = objEntityNode.GetAttribute("FINDBY");
                foreach (string strKind in new string[] { "TEXT", "NUMBER", "DATE", "XML", "FILE" })
                {
                    foreach (string strAttribute in objEntityNode.GetAttribute(strKind).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        objEntity.Attributes[strAttribute] = strKind;
                    }
                }
                Entities[objEntity.Name] = objEntity;
            }
            foreach (XmlElement objRelNode in objModelDoc.SelectNodes("DATAMODEL/RELATIONSHIP"))
            {
                OMRelationshipType objRel = new OMRelationshipType();
                objRel.Name = objRelNode.GetAttribute("NAME");
                objRel.Parent = objRelNode.GetAttribute("PARENT");
                objRel.Child = objRelNode.GetAttribute("CHILD");
                objRel.One = objRelNode.GetAttribute("ONE") == "TRUE";
                objRel.Composition = objRelNode.GetAttribute("COMPOSITION") == "TRUE";
                objRel.TypeID = ++iTypeID;
                Relationships[objRel.Name] = objRel;
            }
        }

        public static OMEntityType Entity(string EntityName)
        {
            OMEntityType objEntity = null;
            if (EntityName == null || !Entities.TryGetValue(EntityName, out objEntity))
            {
                throw new OMException(OMErrorCodes.ENTITY_TYPE_NOT_FOUND, OMErrorObjectType.ENTITYTYPE, EntityName, "Entity type '" + EntityName + "' is not in the data model.");
            }
            return objEntity;
        }

        public static OMRelationshipType Relationship(string RelationshipName)
        {
            OMRelationshipType objRel = null;
            if (RelationshipName == null || !Relationships.TryGetValue(RelationshipName, out objRel))
            {
                throw new OMException(OMErrorCodes.ASSOCIATION_NOT_FOUND, OMErrorObjectType.ASSOCIATION, RelationshipName, "Relationship '" + RelationshipName + "' is not in the data model.");
            }
            return objRel;
        }

        /// <summary>
        /// Whether EntityName is the container side of the relationship as seen from that entity: the parent, unless
        /// only the child matches or the caller says otherwise (PARENTID='TRUE', HIERARCHY='BOTTOMUP').
        /// </summary>
        public static bool IsContainer(OMRelationshipType Rel, string EntityName, bool Reverse)
        {
            if (Rel.Parent != EntityName && Rel.Child != EntityName)
            {
                throw new OMException(OMErrorCodes.ASSOCIATION_NOT_FOUND, OMErrorObjectType.ASSOCIATION, Rel.Name, "Relationship '" + Rel.Name + "' does not join entity '" + EntityName + "'.");
            }
            if (Rel.Parent == Rel.Child)
            {
                return !Reverse;
            }
            return Rel.Parent == EntityName;
        }

        public static string Quote(string Name)
        {
            return "\"" + Name.ToLowerInvariant() + "\"";
        }

        /// <summary>
        /// The statements that create the tables and columns missing from Existing ("table.column" names): one table
        /// per entity, then the assembly (relation instances), authorization, filesystem and exceptionlog tables.
        /// </summary>
        public static string SchemaSql(HashSet<string> Existing)
        {
            StringBuilder sbSql = new StringBuilder();
            foreach (OMEntityType objEntity in Entities.Values)
            {
                string strTable = "alent_" + objEntity.Name.ToLowerInvariant();
                if (!Existing.Contains(strTable + "." + objEntity.Key.ToLowerInvariant()))
                {
                    sbSql.AppendFormat("CREATE TABLE IF NOT EXISTS {0} ({1} bigint PRIMARY KEY);\n", objEntity.Table, Quote(objEntity.Key));
                }
                foreach (KeyValuePair<string, string> objAttribute in objEntity.Attributes)
                {
                    if (objAttribute.Value != "FILE" && !Existing.Contains(strTable + "." + objAttribute.Key.ToLowerInvariant()))
                    {
                        sbSql.AppendFormat("ALTER TABLE {0} ADD COLUMN IF NOT EXISTS {1} {2};\n", objEntity.Table, Quote(objAttribute.Key),
                            objAttribute.Value == "NUMBER" ? "numeric" : objAttribute.Value == "DATE" ? "timestamp" : "text");
                    }
                }
            }
            if (!Existing.Contains("assembly.assemblyid"))
            {
                sbSql.Append("CREATE TABLE IF NOT EXISTS \"assembly\" (\"assemblyid\" bigint PRIMARY KEY, \"relationshipname\" text NOT NULL, \"containerid\" bigint NOT NULL, \"containsid\" bigint NOT NULL);\n");
                sbSql.Append("CREATE INDEX IF NOT EXISTS \"assembly_container\" ON \"assembly\" (\"relationshipname\", \"containerid\");\n");
                sbSql.Append("CREATE INDEX IF NOT EXISTS \"assembly_contains\" ON \"assembly\" (\"relationshipname\", \"containsid\");\n");
                sbSql.Append("CREATE TABLE IF NOT EXISTS \"authorization\" (\"objectid\" bigint NOT NULL, \"objecttypename\" text, \"privilegename\" text, \"privilegevalue\" int, \"accessortype\" text, \"accessorid\" bigint);\n");
                sbSql.Append("CREATE INDEX IF NOT EXISTS \"authorization_object\" ON \"authorization\" (\"objectid\");\n");
                sbSql.Append("CREATE TABLE IF NOT EXISTS \"filesystem\" (\"fileid\" bigint PRIMARY KEY, \"objectid\" bigint NOT NULL, \"fieldname\" text, \"filexml\" text);\n");
                sbSql.Append("CREATE TABLE IF NOT EXISTS \"exceptionlog\" (\"exceptionlogid\" serial PRIMARY KEY, \"message\" text, \"methodname\" text, \"stacktrace\" text, \"errortype\" text, \"errorcode\" text, \"objecttype\" text, \"objecttypename\" text, \"logdatetime\" timestamp, \"exceptiontype\" text, \"errorinformation\" text, \"machinename\" text, \"appdomainname\" text, \"assemblyname\" text);\n");
            }
            return sbSql.ToString();
        }
    }
}
