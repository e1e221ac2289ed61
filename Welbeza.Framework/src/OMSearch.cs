using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Npgsql;

namespace Welbeza.Framework
{
    /// <summary>
    /// Runs a SEARCH (TARGETOBJECT, AUTHORIZATIONREQUIRED, MAXRESULTSIZE, TARGETENTITY with SELECTLIST, FILTERLIST,
    /// FILTERCOMBINATION, SORTLIST and nested RELATIONSHIP elements) as parameterized SQL and answers
    /// &lt;ECOLLECTION&gt;&lt;E&gt;fields, FILESYSTEM, &lt;REL&gt;&lt;CHILD&gt;…&lt;/CHILD&gt;&lt;/REL&gt;&lt;/E&gt;&lt;/ECOLLECTION&gt;.
    /// Filters inside a RELATIONSHIP narrow only that relationship's objects.
    /// </summary>
    internal class OMSearch
    {
        private NpgsqlConnection m_Connection;
        private UInt64 m_UserID;
        private XmlDocument m_OutputDoc = new XmlDocument();

        public OMSearch(NpgsqlConnection Connection, UInt64 UserID)
        {
            m_Connection = Connection;
            m_UserID = UserID;
        }

        public string Run(XmlNode SearchNode)
        {
            OMEntityType objEntity = OMDataModel.Entity(Text(SearchNode, "TARGETOBJECT"));
            XmlNode objScope = SearchNode.SelectSingleNode("TARGETENTITY") ?? SearchNode;
            XmlElement objCollection = m_OutputDoc.CreateElement(objEntity.Name + "COLLECTION");
            string strAuthorization = Text(SearchNode, "AUTHORIZATIONREQUIRED");
            string strMaxResult = Text(SearchNode, "MAXRESULTSIZE");
            NpgsqlCommand objCommand = new NpgsqlCommand();
            StringBuilder sbSql = new StringBuilder();
            List<string> listFields = null;
            Dictionary<long, List<XmlElement>> dictParents = new Dictionary<long, List<XmlElement>>();

            m_OutputDoc.AppendChild(objCollection);
            dictParents[0] = new List<XmlElement>(new XmlElement[] { objCollection });
            sbSql.AppendFormat("SELECT 0::bigint, {0} FROM {1} t WHERE {2}", Columns(objEntity, objScope, "t", out listFields), objEntity.Table,
                FilterClause(objCommand, objEntity, "t", objScope));
            // Authorization is asked for unless the search says FALSE; an object without AUTHORIZATION rows is open.
            if (strAuthorization == "" || IsTrue(strAuthorization))
            {
                sbSql.Append(" AND " + AuthorizationClause(objCommand, objEntity, "t", Text(objScope, "PRIVILEGENAME"), m_UserID));
            }
            sbSql.Append(OrderBy(objEntity, objScope, "t"));
            if (strMaxResult != "" && int.Parse(strMaxResult) > 0)
            {
                sbSql.Append(" LIMIT " + int.Parse(strMaxResult));
            }
            objCommand.CommandText = sbSql.ToString();
            Nest(objEntity, objScope, Read(objCommand, objEntity, listFields, null, dictParents));
            return m_OutputDoc.OuterXml;
        }

        /// <summary>
        /// Reads the objects of each RELATIONSHIP under Scope for the given rows (one query per relationship) and
        /// appends them as &lt;REL&gt;&lt;CHILD&gt;…; then the same one level down.
        /// </summary>
        private void Nest(OMEntityType Entity, XmlNode Scope, Dictionary<long, List<XmlElement>> Rows)
        {
            if (Rows.Count == 0)
            {
                return;
            }
            foreach (XmlElement objRelNode in Scope.SelectNodes("RELATIONSHIP"))
            {
                OMRelationshipType objRel = OMDataModel.Relationship(objRelNode.GetAttribute("NAME"));
                bool bContainer = OMDataModel.IsContainer(objRel, Entity.Name, string.Compare(objRelNode.GetAttribute("HIERARCHY"), "BOTTOMUP", true) == 0);
                OMEntityType objRelated = OMDataModel.Entity(bContainer ? objRel.Child : objRel.Parent);
                NpgsqlCommand objCommand = new NpgsqlCommand();
                List<string> listFields = null;

                objCommand.CommandText = string.Format("SELECT a.{0}, {1} FROM \"assembly\" a JOIN {2} c ON c.{3} = a.{4} WHERE a.\"relationshipname\" = {5} AND a.{0} = ANY({6}) AND {7}{8}",
                    bContainer ? "\"containerid\"" : "\"containsid\"", Columns(objRelated, objRelNode, "c", out listFields), objRelated.Table,
                    OMDataModel.Quote(objRelated.Key), bContainer ? "\"containsid\"" : "\"containerid\"", OMDatabase.Param(objCommand, objRel.Name),
                    OMDatabase.Param(objCommand, new List<long>(Rows.Keys).ToArray()), FilterClause(objCommand, objRelated, "c", objRelNode), OrderBy(objRelated, objRelNode, "c"));
                Nest(objRelated, objRelNode, Read(objCommand, objRelated, listFields, objRel.Name, Rows));
            }
        }

        /// <summary>
        /// Runs the query (first column: the parent's id, then the key and the Fields) and puts one element per object
        /// under each of its parents: into the parent's &lt;RelName&gt; element, or straight into the collection.
        /// </summary>
        private Dictionary<long, List<XmlElement>> Read(NpgsqlCommand Command, OMEntityType Entity, List<string> Fields, string RelName, Dictionary<long, List<XmlElement>> Parents)
        {
            Dictionary<long, List<XmlElement>> dictRows = new Dictionary<long, List<XmlElement>>();

            Command.Connection = m_Connection;
            using (NpgsqlDataReader objReader = Command.ExecuteReader())
            {
                while (objReader.Read())
                {
                    long lID = objReader.GetInt64(1);
                    foreach (XmlElement objParent in Parents[objReader.GetInt64(0)])
                    {
                        XmlElement objRow = m_OutputDoc.CreateElement(Entity.Name);
                        XmlElement objField = m_OutputDoc.CreateElement(Entity.Key);
                        objField.InnerText = lID.ToString();
                        objRow.AppendChild(objField);
                        for (int i = 0; i < Fields.Count; i++)
                        {
                            string[] strPair = Fields[i].Split('|');
                            if (Entity.KindOf(strPair[0]) != "FILE")
                            {
                                objField = m_OutputDoc.CreateElement(strPair[1]);
                                OMDatabase.ToXml(Entity.KindOf(strPair[0]), objReader.GetValue(2 + i), objField);
                                objRow.AppendChild(objField);
                            }
                        }
                        if (RelName == null)
                        {
                            objParent.AppendChild(objRow);
                        }
                        else
                        {
                            (objParent.SelectSingleNode(RelName) ?? objParent.AppendChild(m_OutputDoc.CreateElement(RelName))).AppendChild(objRow);
                        }
                        if (!dictRows.ContainsKey(lID))
                        {
                            dictRows[lID] = new List<XmlElement>();
                        }
                        dictRows[lID].Add(objRow);
                    }
                }
            }
            AddFiles(Entity, Fields, dictRows);
            return dictRows;
        }

        /// <summary>
        /// Appends FILESYSTEM/FILE (FILESYSTEM/BINDER/FILE for a binder's file) for the file fields selected (all of them
        /// when nothing is selected), as they are kept (PATH the store's folder, FILEID the file's name in it); a field
        /// selected with FileRequired='YES' hands out a copy of each file, its whole path in PATH (ALFile.Retrieve).
        /// </summary>
        private void AddFiles(OMEntityType Entity, List<string> Fields, Dictionary<long, List<XmlElement>> Rows)
        {
            List<string> listFileFields = new List<string>();
            List<string> listRequired = new List<string>();
            foreach (string strField in Fields)
            {
                if (Entity.KindOf(strField.Split('|')[0]) == "FILE")
                {
                    listFileFields.Add(strField.Split('|')[0]);
                    if (strField.Split('|').Length > 2)
                    {
                        listRequired.Add(strField.Split('|')[0]);
                    }
                }
            }
            if (listFileFields.Count == 0 || Rows.Count == 0)
            {
                return;
            }
            using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT \"objectid\", \"filexml\" FROM \"filesystem\" WHERE \"objectid\" = ANY(@ids) AND \"fieldname\" = ANY(@names) ORDER BY \"fileid\"", m_Connection))
            {
                objCommand.Parameters.AddWithValue("@ids", new List<long>(Rows.Keys).ToArray());
                objCommand.Parameters.AddWithValue("@names", listFileFields.ToArray());
                using (NpgsqlDataReader objReader = objCommand.ExecuteReader())
                {
                    while (objReader.Read())
                    {
                        foreach (XmlElement objRow in Rows[objReader.GetInt64(0)])
                        {
                            XmlNode objFileSystem = objRow.SelectSingleNode("FILESYSTEM") ?? objRow.AppendChild(m_OutputDoc.CreateElement("FILESYSTEM"));
                            XmlElement objFile = m_OutputDoc.CreateElement("FILE");
                            objFile.InnerXml = objReader.GetString(1);
                            if (listRequired.Contains(Text(objFile, "FIELDNAME")))
                            {
                                ALFile.Retrieve(objFile);
                            }
                            (Binder(objFileSystem, objFile) ?? objFileSystem).AppendChild(objFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The BINDER of FileSystem for a file kept from a binder (its BINDERNAME, see OMInterface.SaveFiles), made with
        /// the binder's FIELDNAME and NAME for its first file; null for a file of no binder.
        /// </summary>
        private XmlNode Binder(XmlNode FileSystem, XmlElement File)
        {
            XmlNode objName = File.SelectSingleNode("BINDERNAME");
            if (objName == null)
            {
                return null;
            }
            File.RemoveChild(objName);
            foreach (XmlNode objBinder in FileSystem.SelectNodes("BINDER"))
            {
                if (Text(objBinder, "FIELDNAME") == Text(File, "FIELDNAME") && Text(objBinder, "NAME") == objName.InnerText.Trim())
                {
                    return objBinder;
                }
            }
            XmlNode objNew = FileSystem.AppendChild(m_OutputDoc.CreateElement("BINDER"));
            objNew.AppendChild(m_OutputDoc.CreateElement("FIELDNAME")).InnerText = Text(File, "FIELDNAME");
            objNew.AppendChild(m_OutputDoc.CreateElement("NAME")).InnerText = objName.InnerText;
            return objNew;
        }

        /// <summary>
        /// The SELECT columns after the key, from SELECTLIST/EXPRESSION (FIELDNAME, ALIAS; fields the entity does not
        /// have are skipped), or every attribute when there is no SELECTLIST. Fields lists "FIELD|ALIAS" in the same order (file fields take no column;
        /// "FIELD|ALIAS|YES" for one selected with FileRequired='YES').
        /// </summary>
        private static string Columns(OMEntityType Entity, XmlNode Scope, string Alias, out List<string> Fields)
        {
            StringBuilder sbColumns = new StringBuilder(Alias + "." + OMDataModel.Quote(Entity.Key));
            XmlNodeList objExpressions = Scope.SelectNodes("SELECTLIST/EXPRESSION");
            Fields = new List<string>();
            if (objExpressions.Count == 0)
            {
                foreach (string strAttribute in Entity.Attributes.Keys)
                {
                    Fields.Add(strAttribute + "|" + strAttribute);
                }
            }
            foreach (XmlNode objExpression in objExpressions)
            {
                string strField = Text(objExpression, "FIELDNAME");
                string strAlias = Text(objExpression, "ALIAS");
                // A field the entity does not have is left out of the answer (006 asks the users' TOPICID)
                if (strField != Entity.Key && Entity.KindOf(strField) != null)
                {
                    Fields.Add(strField + "|" + (strAlias == "" ? strField : strAlias) +
                        (string.Compare(((XmlElement)objExpression.SelectSingleNode("FIELDNAME")).GetAttribute("FileRequired"), "YES", true) == 0 ? "|YES" : ""));
                }
            }
            foreach (string strField in Fields)
            {
                string strName = strField.Split('|')[0];
                sbColumns.Append(", " + (Entity.KindOf(strName) == "FILE" ? "NULL" : Alias + "." + OMDataModel.Quote(strName)));
            }
            return sbColumns.ToString();
        }

        private static string OrderBy(OMEntityType Entity, XmlNode Scope, string Alias)
        {
            List<string> listSort = new List<string>();
            foreach (XmlNode objSort in Scope.SelectNodes("SORTLIST/SORTEXPRESSION"))
            {
                string strColumn = Text(objSort, "COLUMNNAME");
                Check(Entity, strColumn);
                listSort.Add(Alias + "." + OMDataModel.Quote(strColumn) + (string.Compare(Text(objSort, "SORTORDER"), "DESC", true) == 0 ? " DESC" : " ASC"));
            }
            return listSort.Count == 0 ? " ORDER BY " + Alias + "." + OMDataModel.Quote(Entity.Key) : " ORDER BY " + string.Join(", ", listSort.ToArray());
        }

        /// <summary>
        /// The WHERE condition of the FILTERLIST under Scope: the filters joined by FILTERCOMBINATION (filter
        /// numbers with AND, OR, NOT and parentheses) or else all of them with AND, where the matching filters
        /// (EQUALTO, IN, STARTSWITH, ENDSWITH, LIKE, CONTAINS) on one field are alternatives joined with OR: STATUS
        /// Released or In-Progress, ORIGINALPATH empty or under a folder.
        /// </summary>
        public static string FilterClause(NpgsqlCommand Command, OMEntityType Entity, string Alias, XmlNode Scope)
        {
            Dictionary<string, string> dictByID = new Dictionary<string, string>();
            List<string> listAll = new List<string>();
            Dictionary<string, int> dictMatching = new Dictionary<string, int>();
            XmlNodeList objFilters = Scope.SelectNodes("FILTERLIST/FILTER");
            string strCombination = Text(Scope, "FILTERLIST/FILTERCOMBINATION");
            StringBuilder sbClause = new StringBuilder();

            if (strCombination == "")
            {
                strCombination = Text(Scope, "FILTERCOMBINATION");
            }
            for (int i = 0; i < objFilters.Count; i++)
            {
                string strCondition = FilterCondition(Command, Entity, Alias, (XmlElement)objFilters[i]);
                string strID = Text(objFilters[i], "FILTERID");
                string strField = Text(objFilters[i], "EXPRESSION") + Text(objFilters[i], "FIELDNAME") + "|" + Text(objFilters[i], "RELATIONSHIPNAME");
                bool bMatching = Array.IndexOf(new string[] { "EQUALTO", "IN", "STARTSWITH", "ENDSWITH", "LIKE", "CONTAINS" }, Text(objFilters[i], "OPERATOR").ToUpperInvariant()) >= 0;
                dictByID[strID == "" ? (i + 1).ToString() : strID] = strCondition;
                if (bMatching && dictMatching.ContainsKey(strField))
                {
                    listAll[dictMatching[strField]] += " OR " + strCondition;
                    continue;
                }
                if (bMatching)
                {
                    dictMatching[strField] = listAll.Count;
                }
                listAll.Add(strCondition);
            }
            if (listAll.Count == 0)
            {
                return "TRUE";
            }
            if (strCombination == "")
            {
                return "((" + string.Join(") AND (", listAll.ToArray()) + "))";
            }
            if (!NSearchCommon.ValidateFilterCombination(strCombination))
            {
                throw new OMException(OMErrorCodes.GETDATA_FAILED, OMErrorObjectType.GETDATAQUERYBUILDER, Entity.Name, "Unbalanced FILTERCOMBINATION: " + strCombination);
            }
            foreach (Match objToken in Regex.Matches(strCombination, @"\d+|\(|\)|[A-Za-z]+|\S"))
            {
                string strToken = objToken.Value.ToUpperInvariant();
                if (dictByID.ContainsKey(strToken))
                {
                    sbClause.Append(dictByID[strToken]);
                }
                else if (strToken == "AND" || strToken == "OR" || strToken == "NOT" || strToken == "(" || strToken == ")")
                {
                    sbClause.Append(" " + strToken + " ");
                }
                else
                {
                    throw new OMException(OMErrorCodes.GETDATA_FAILED, OMErrorObjectType.GETDATAQUERYBUILDER, Entity.Name, "FILTERCOMBINATION names no filter '" + strToken + "'.");
                }
            }
            // A combination built as " AND (1) AND (2)" starts with its conjunction.
            return "(" + Regex.Replace(sbClause.ToString().Trim(), @"^(AND|OR)\s", "") + ")";
        }

        /// <summary>
        /// One FILTER (EXPRESSION or FIELDNAME, OPERATOR, EXPRESSIONVALUE or FIELDVALUE, ISCASESENSITIVE). With a
        /// RELATIONSHIPNAME the field belongs to the related entity, and the object must have a related object that
        /// matches.
        /// </summary>
        private static string FilterCondition(NpgsqlCommand Command, OMEntityType Entity, string Alias, XmlElement Filter)
        {
            string strField = Text(Filter, "EXPRESSION") == "" ? Text(Filter, "FIELDNAME") : Text(Filter, "EXPRESSION");
            string strValue = (Filter.SelectSingleNode("EXPRESSIONVALUE") ?? Filter.SelectSingleNode("FIELDVALUE") ?? Filter.OwnerDocument.CreateElement("V")).InnerText;
            string strRelName = Text(Filter, "RELATIONSHIPNAME");
            bool bCaseSensitive = IsTrue(Text(Filter, "ISCASESENSITIVE"));

            if (strRelName == "")
            {
                return Compare(Command, Entity, Alias + "." + OMDataModel.Quote(strField), strField, Text(Filter, "OPERATOR").ToUpperInvariant(), strValue, bCaseSensitive);
            }
            OMRelationshipType objRel = OMDataModel.Relationship(strRelName);
            bool bContainer = OMDataModel.IsContainer(objRel, Entity.Name, false);
            OMEntityType objRelated = OMDataModel.Entity(bContainer ? objRel.Child : objRel.Parent);
            string strN = Command.Parameters.Count.ToString();
            return string.Format("EXISTS (SELECT 1 FROM \"assembly\" x{0} JOIN {1} o{0} ON o{0}.{2} = x{0}.{3} WHERE x{0}.\"relationshipname\" = {4} AND x{0}.{5} = {6}.{7} AND {8})",
                strN, objRelated.Table, OMDataModel.Quote(objRelated.Key), bContainer ? "\"containsid\"" : "\"containerid\"", OMDatabase.Param(Command, objRel.Name),
                bContainer ? "\"containerid\"" : "\"containsid\"", Alias, OMDataModel.Quote(Entity.Key),
                Compare(Command, objRelated, "o" + strN + "." + OMDataModel.Quote(strField), strField, Text(Filter, "OPERATOR").ToUpperInvariant(), strValue, bCaseSensitive));
        }

        /// <summary>
        /// The comparison of a column with a filter value; the operator comes from NSearchCommon.GetSearchOperatorValue.
        /// Text compares without case unless asked; IN and NOTIN take "a,b,c" or "(a,b,c)".
        /// </summary>
        private static string Compare(NpgsqlCommand Command, OMEntityType Entity, string Column, string Field, string Operator, string Value, bool CaseSensitive)
        {
            string strKind = Check(Entity, Field);
            string strSqlOperator = NSearchCommon.GetSearchOperatorValue(Operator).Trim();
            bool bText = strKind == "TEXT" || strKind == "XML";
            bool bLower = !CaseSensitive && (bText || strSqlOperator.EndsWith("LIKE"));
            string strColumn = bText || strSqlOperator.EndsWith("LIKE") ? "coalesce(" + Column + "::text, '')" : Column;
            List<string> listValues = new List<string>();

            if (strKind == "FILE" || strSqlOperator == "")
            {
                throw new OMException(OMErrorCodes.GETDATA_FAILED, OMErrorObjectType.GETDATAQUERYBUILDER, Entity.Name, "Cannot filter " + Field + " with operator '" + Operator + "'.");
            }
            if (bLower)
            {
                strColumn = "lower(" + strColumn + ")";
                Value = Value.ToLowerInvariant();
            }
            switch (Operator)
            {
                // The prefix or suffix is literal: its \ (folder paths), % and _ are escaped for LIKE
                case "STARTSWITH":
                    return strColumn + " LIKE " + OMDatabase.Param(Command, Regex.Replace(Value, @"[\\%_]", @"\$0") + "%");
                case "ENDSWITH":
                    return strColumn + " LIKE " + OMDatabase.Param(Command, "%" + Regex.Replace(Value, @"[\\%_]", @"\$0"));
                case "CONTAINS":
                case "LIKE":
                case "NOTLIKE":
                    return strColumn + " " + strSqlOperator + " " + OMDatabase.Param(Command, Value.Contains("%") ? Value : "%" + Value + "%");
                case "IS":
                case "IS NOT":
                    return Column + " " + strSqlOperator + " NULL";
                case "IN":
                case "NOTIN":
                case "INRANGE":
                    foreach (string strOne in Value.Trim().TrimStart('(').TrimEnd(')').Split(','))
                    {
                        listValues.Add(OMDatabase.Param(Command, OMDatabase.FromText(bText ? "TEXT" : strKind, strOne.Trim().Trim('\''))));
                    }
                    if (Operator == "INRANGE")
                    {
                        return strColumn + " BETWEEN " + listValues[0] + " AND " + listValues[listValues.Count - 1];
                    }
                    return strColumn + " " + strSqlOperator + " (" + string.Join(", ", listValues.ToArray()) + ")";
            }
            object objValue = OMDatabase.FromText(bText ? "TEXT" : strKind, Value);
            if (objValue is DBNull)
            {
                return Column + (Operator == "NOTEQUALTO" ? " IS NOT NULL" : " IS NULL");
            }
            return strColumn + " " + strSqlOperator + " " + OMDatabase.Param(Command, objValue);
        }

        /// <summary>
        /// The rows the user may reach with the privilege (READ by default): those without AUTHORIZATION rows, and
        /// those with a row granting at least that privilege (up to DELETE) to the user, to EVERYONE, or to a group
        /// the user belongs to (GROUP_USER).
        /// </summary>
        public static string AuthorizationClause(NpgsqlCommand Command, OMEntityType Entity, string Alias, string PrivilegeName, UInt64 UserID)
        {
            int iPrivilege = NSearchCommon.GetPrivilegeValueFromName(PrivilegeName == "" ? "READ" : PrivilegeName);
            string strUser = OMDatabase.Param(Command, (long)UserID);
            return string.Format("(NOT EXISTS (SELECT 1 FROM \"authorization\" z WHERE z.\"objectid\" = {0}.{1}) OR EXISTS (SELECT 1 FROM \"authorization\" z WHERE z.\"objectid\" = {0}.{1} " +
                "AND z.\"privilegevalue\" BETWEEN {2} AND {3} AND (z.\"accessortype\" = 'EVERYONE' OR (z.\"accessortype\" = 'USER' AND z.\"accessorid\" = {4}) OR (z.\"accessortype\" = 'GROUP' " +
                "AND z.\"accessorid\" IN (SELECT g.\"containerid\" FROM \"assembly\" g WHERE g.\"relationshipname\" = 'GROUP_USER' AND g.\"containsid\" = {4})))))",
                Alias, OMDataModel.Quote(Entity.Key), OMDatabase.Param(Command, iPrivilege), (int)OMPrivileges.DELETE, strUser);
        }

        private static string Check(OMEntityType Entity, string Field)
        {
            string strKind = Entity.KindOf(Field);
            if (strKind == null)
            {
                throw new OMException(OMErrorCodes.GETDATA_FAILED, OMErrorObjectType.GETDATAQUERYBUILDER, Entity.Name, "Field '" + Field + "' is not in the data model of " + Entity.Name + ".");
            }
            return strKind;
        }

        public static string Text(XmlNode Node, string Path)
        {
            XmlNode objNode = Node.SelectSingleNode(Path);
            return objNode == null ? "" : objNode.InnerText.Trim();
        }

        public static bool IsTrue(string Value)
        {
            return string.Compare(Value, "TRUE", true) == 0 || string.Compare(Value, "YES", true) == 0;
        }
    }
}
