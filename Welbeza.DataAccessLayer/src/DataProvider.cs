/*
 * Turns XML records into parameterized PostgreSQL statements and turns result rows back into XML.
 * Each public method queues or consumes clauses, builds its SQL through InsertSql and WhereClause,
 * and checks every column name against ColumnType, which also gives the column's type. Values are
 * then converted by FromXml, FromText or ListOf and bound by AddValue. Statements run through Run
 * or ReadRows on the Connection property, which makes sure the tenant's schema exists and opens a
 * connection on first use. Four pieces of state carry from one call to the next: the clause list,
 * the parameter counter, the prepared values and the column cache. Exceptions are caught in each
 * public method and returned through Error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Npgsql;
using NpgsqlTypes;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// Reads and writes the records of a tenant's tables as XML. A record is an element whose children are its columns
    /// (dates as DAY/MONTH/YEAR/HOUR/MINUTE/SECOND, xml columns as their inner XML, names in upper case). The WHERE
    /// clause of the next read, update, delete or prepared delete comes from the AddClause calls before it, in order,
    /// each joined to the next by its conjunction (the last one's is not used). Values always go as parameters; those
    /// of a prepared query are kept until Execute runs the SQL holding it. Each method returns null on success and
    /// the OMError otherwise.
    /// </summary>
    public class DataProvider
    {
        /// <summary>
        /// One queued condition of a WHERE clause; its Conjunction links it to the clause that
        /// comes after it, not the one before.
        /// </summary>
        private class Clause
        {
            public string FieldName;
            public OMOperator Operator;
            public string Value;
            public OMConjunction Conjunction;
        }

        private string m_TenantName = null;
        private NpgsqlConnection m_Connection = null;
        /// <summary>
        /// True when constructed without a connection; only then does Connection open one on demand
        /// and Close close it.
        /// </summary>
        private bool m_OwnConnection = false;
        private int m_ParamCount = 0;
        /// <summary>
        /// Emptied in the finally block of Read, UpdateRecord, DeleteRecord and PrepareDeleteQuery,
        /// so clauses last until the next of these, whether it succeeds or fails; CreateRecord,
        /// Execute, ExecuteQuery and PrepareInsertQuery leave them in place.
        /// </summary>
        private List<Clause> m_Clauses = new List<Clause>();
        /// <summary>
        /// Placeholder name mapped to its bound value for SQL returned by the Prepare methods; an
        /// entry stays until an Execute whose SQL names it.
        /// </summary>
        private Dictionary<string, NpgsqlParameter> m_PreparedValues = new Dictionary<string, NpgsqlParameter>();
        /// <summary>
        /// Column name to information_schema data_type per table, keyed by the lower-case table
        /// name; filled on a table's first use and never refreshed.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> m_TableColumns = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// A null Connection makes this provider own its connection, opened lazily.
        /// </summary>
        internal DataProvider(string TenantName, NpgsqlConnection Connection)
        {
            m_TenantName = TenantName;
            m_Connection = Connection;
            m_OwnConnection = Connection == null;
        }

        #region Public interface
        /// <summary>
        /// Only queues the clause; the column and operator are checked when the next statement
        /// builds its WHERE, so a bad clause shows up as that statement's error. The column's type
        /// is looked up in the database at that point.
        /// </summary>
        public OMError AddClause(string FieldName, OMFieldDataType FieldDataType, OMOperator Operator, string Value, OMConjunction Conjunction)
        {
            Clause objClause = new Clause();
            objClause.FieldName = FieldName;
            objClause.Operator = Operator;
            objClause.Value = Value;
            objClause.Conjunction = Conjunction;
            m_Clauses.Add(objClause);
            return null;
        }

        /// <summary>
        /// The first record that the clauses select, as &lt;RootName&gt; with its non-null columns (only those of
        /// FIELDCOLLECTION/FIELD/FIELDNAME when FieldCollectionXML is given); null when none.
        /// </summary>
        public OMError ReadRecord(string RootName, string TableName, string FieldCollectionXML, ref string RecordXML)
        {
            // Not all records and no empty elements: the SQL gets LIMIT 1 and null columns are
            // left out.
            return Read(RootName, TableName, FieldCollectionXML, false, false, ref RecordXML);
        }

        /// <summary>
        /// Every record that the clauses select, each as &lt;RootName&gt; with its non-null columns, in
        /// &lt;RootNameCOLLECTION&gt;; null when none.
        /// </summary>
        public OMError ReadAllRecord(string RootName, string TableName, string FieldCollectionXML, ref string RecordsXML)
        {
            return Read(RootName, TableName, FieldCollectionXML, true, false, ref RecordsXML);
        }

        /// <summary>
        /// As ReadAllRecord, with an empty element for each null column.
        /// </summary>
        public OMError ReadAllRecordEx(string RootName, string TableName, string FieldCollectionXML, ref string RecordsXML)
        {
            return Read(RootName, TableName, FieldCollectionXML, true, true, ref RecordsXML);
        }

        public OMError CreateRecord(string TableName, string RecordXML)
        {
            List<NpgsqlParameter> listValues = new List<NpgsqlParameter>();
            try
            {
                // Each child element of RecordXML names a column; ColumnType rejects a name the
                // table lacks before any SQL runs.
                Run(InsertSql(TableName, RecordXML, listValues), listValues);
                return null;
            }
            catch (Exception ex)
            {
                return Error(OMErrorCodes.CREATE_RECORD_FAILED, TableName, ex);
            }
        }

        /// <summary>
        /// Sets the columns given in RecordXML on the records that the clauses select.
        /// </summary>
        public OMError UpdateRecord(string TableName, string RecordXML)
        {
            List<NpgsqlParameter> listValues = new List<NpgsqlParameter>();
            List<string> listSets = new List<string>();
            XmlDocument objRecordDoc = new XmlDocument();
            try
            {
                objRecordDoc.XmlResolver = null;
                objRecordDoc.LoadXml(RecordXML);
                // Only element children become SET items; whitespace, text and comment nodes are
                // skipped.
                foreach (XmlNode objField in objRecordDoc.DocumentElement.ChildNodes)
                {
                    if (objField is XmlElement)
                    {
                        string strType = ColumnType(TableName, objField.Name);
                        listSets.Add(Quote(objField.Name) + " = " + AddValue(listValues, strType, FromXml(strType, (XmlElement)objField)));
                    }
                }
                // With no column elements no UPDATE runs, yet success is returned and the clauses
                // are still cleared by the finally block.
                if (listSets.Count > 0)
                {
                    // The SET values are added to listValues before WhereClause adds its own, so
                    // the placeholder numbers follow the order of the SQL text.
                    Run("UPDATE " + Quote(TableName) + " SET " + string.Join(", ", listSets.ToArray()) + WhereClause(TableName, listValues), listValues);
                }
                return null;
            }
            catch (Exception ex)
            {
                return Error(OMErrorCodes.UPDATE_RECORD_FAILED, TableName, ex);
            }
            finally
            {
                m_Clauses.Clear();
            }
        }

        public OMError DeleteRecord(string TableName)
        {
            List<NpgsqlParameter> listValues = new List<NpgsqlParameter>();
            try
            {
                // With no clauses queued, WhereClause returns "" and every row of the table is
                // deleted.
                Run("DELETE FROM " + Quote(TableName) + WhereClause(TableName, listValues), listValues);
                return null;
            }
            catch (Exception ex)
            {
                return Error(OMErrorCodes.DELETE_RECORD_FAILED, TableName, ex);
            }
            finally
            {
                m_Clauses.Clear();
            }
        }

        /// <summary>
        /// Runs SQL (statements may be joined with ';'), binding the values of the prepared queries it holds.
        /// </summary>
        public OMError Execute(string SQL)
        {
            // Matching values are removed from m_PreparedValues before the SQL runs, so they are
            // gone even when it fails, and running the same SQL again binds nothing.
            List<NpgsqlParameter> listValues = PreparedValuesOf(SQL);
            try
            {
                Run(SQL, listValues);
                return null;
            }
            catch (Exception ex)
            {
                return Error(OMErrorCodes.GENERALDB_FAILURE, SQL, ex);
            }
        }

        /// <summary>
        /// The rows of a query, each as &lt;RowName&gt; with every column (empty when null), in
        /// &lt;RowNameCOLLECTION&gt;; null when there are none.
        /// </summary>
        public OMError ExecuteQuery(string SQL, string RowName, ref string ResultXML)
        {
            try
            {
                // The SQL runs as given, with no parameters; every column is written and nulls
                // appear as empty elements.
                using (NpgsqlCommand objCommand = new NpgsqlCommand(SQL, Connection))
                {
                    ResultXML = ReadRows(objCommand, RowName, true, true);
                }
                return null;
            }
            catch (Exception ex)
            {
                return Error(OMErrorCodes.GENERALDB_FAILURE, SQL, ex);
            }
        }

        public OMError PrepareInsertQuery(string TableName, string RecordXML, ref string SQL)
        {
            List<NpgsqlParameter> listValues = new List<NpgsqlParameter>();
            try
            {
                SQL = InsertSql(TableName, RecordXML, listValues);
                // Nothing runs yet; the values wait under their unique placeholder names until
                // Execute gets SQL containing them.
                KeepPreparedValues(listValues);
                return null;
            }
            catch (Exception ex)
            {
                return Error(OMErrorCodes.CREATE_RECORD_FAILED, TableName, ex);
            }
        }

        public OMError PrepareDeleteQuery(string TableName, ref string SQL)
        {
            List<NpgsqlParameter> listValues = new List<NpgsqlParameter>();
            try
            {
                // Built from the queued clauses like DeleteRecord, but only returned; its values
                // are kept for a later Execute.
                SQL = "DELETE FROM " + Quote(TableName) + WhereClause(TableName, listValues);
                KeepPreparedValues(listValues);
                return null;
            }
            catch (Exception ex)
            {
                return Error(OMErrorCodes.DELETE_RECORD_FAILED, TableName, ex);
            }
            finally
            {
                m_Clauses.Clear();
            }
        }

        /// <summary>
        /// Closes the connection this provider opened; a caller's connection stays as it is.
        /// </summary>
        public void Close()
        {
            // After a close m_Connection is null, so the next statement opens a fresh connection
            // of its own.
            if (m_OwnConnection && m_Connection != null)
            {
                m_Connection.Close();
                m_Connection = null;
            }
        }
        #endregion

        #region Statements
        private NpgsqlConnection Connection
        {
            get
            {
                // Called on every access; it returns at once once the tenant is marked ready, and
                // it works on its own connection, so schema creation never joins a caller's
                // transaction.
                DataManager.EnsureSchema(m_TenantName);
                if (m_Connection == null)
                {
                    // Only reached for an owned connection, since a caller's connection is
                    // non-null from the start.
                    m_Connection = DataManager.Open(m_TenantName);
                }
                return m_Connection;
            }
        }

        private OMError Read(string RootName, string TableName, string FieldCollectionXML, bool AllRecords, bool EmptyForNull, ref string RecordXML)
        {
            List<NpgsqlParameter> listValues = new List<NpgsqlParameter>();
            string strSelect = "*";
            try
            {
                if (!string.IsNullOrEmpty(FieldCollectionXML))
                {
                    List<string> listFields = new List<string>();
                    XmlDocument objFieldsDoc = new XmlDocument();
                    objFieldsDoc.XmlResolver = null;
                    objFieldsDoc.LoadXml(FieldCollectionXML);
                    foreach (XmlNode objField in objFieldsDoc.SelectNodes("FIELDCOLLECTION/FIELD/FIELDNAME"))
                    {
                        // Called only to reject a field the table lacks; the type it returns is
                        // not needed here.
                        ColumnType(TableName, objField.InnerText.Trim());
                        listFields.Add(Quote(objField.InnerText.Trim()));
                    }
                    strSelect = string.Join(", ", listFields.ToArray());
                }
                // Placeholders in the WHERE are bound below from listValues. LIMIT 1 has no ORDER
                // BY, so which row counts as first is left to the database.
                using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT " + strSelect + " FROM " + Quote(TableName) + WhereClause(TableName, listValues) + (AllRecords ? "" : " LIMIT 1"), Connection))
                {
                    objCommand.Parameters.AddRange(listValues.ToArray());
                    RecordXML = ReadRows(objCommand, RootName, AllRecords, EmptyForNull);
                }
                return null;
            }
            catch (Exception ex)
            {
                return Error(OMErrorCodes.READ_RECORD_FAILED, TableName, ex);
            }
            finally
            {
                m_Clauses.Clear();
            }
        }

        /// <summary>
        /// The rows as XML: one &lt;RowName&gt; alone, or all of them in &lt;RowNameCOLLECTION&gt;; null when none.
        /// </summary>
        private static string ReadRows(NpgsqlCommand Command, string RowName, bool AllRows, bool EmptyForNull)
        {
            XmlDocument objDoc = new XmlDocument();
            // Rows are always collected under a COLLECTION element; for a single row only its
            // first child is returned.
            XmlElement objCollection = objDoc.CreateElement(RowName + "COLLECTION");
            using (NpgsqlDataReader objReader = Command.ExecuteReader())
            {
                while (objReader.Read())
                {
                    XmlElement objRow = (XmlElement)objCollection.AppendChild(objDoc.CreateElement(RowName));
                    for (int i = 0; i < objReader.FieldCount; i++)
                    {
                        // With EmptyForNull a null column still gets its element, and ToXml leaves
                        // it empty.
                        if (!objReader.IsDBNull(i) || EmptyForNull)
                        {
                            // Column names come back lower case from PostgreSQL and are written
                            // upper case, e.g. first_name becomes FIRST_NAME.
                            XmlElement objField = (XmlElement)objRow.AppendChild(objDoc.CreateElement(objReader.GetName(i).ToUpperInvariant()));
                            ToXml(objReader.GetDataTypeName(i), objReader.GetValue(i), objField);
                        }
                    }
                }
            }
            // No rows gives null rather than an empty collection, so callers test for null.
            if (objCollection.ChildNodes.Count == 0)
            {
                return null;
            }
            return AllRows ? objCollection.OuterXml : objCollection.FirstChild.OuterXml;
        }

        private string InsertSql(string TableName, string RecordXML, List<NpgsqlParameter> Values)
        {
            List<string> listColumns = new List<string>();
            List<string> listPlaceholders = new List<string>();
            XmlDocument objRecordDoc = new XmlDocument();
            objRecordDoc.XmlResolver = null;
            objRecordDoc.LoadXml(RecordXML);
            foreach (XmlNode objField in objRecordDoc.DocumentElement.ChildNodes)
            {
                if (objField is XmlElement)
                {
                    string strType = ColumnType(TableName, objField.Name);
                    listColumns.Add(Quote(objField.Name));
                    listPlaceholders.Add(AddValue(Values, strType, FromXml(strType, (XmlElement)objField)));
                }
            }
            return "INSERT INTO " + Quote(TableName) + " (" + string.Join(", ", listColumns.ToArray()) + ") VALUES (" + string.Join(", ", listPlaceholders.ToArray()) + ")";
        }

        /// <summary>
        /// " WHERE ..." from the clauses (empty without clauses); EQUALTO, LESSTHAN and IN, whose value is a
        /// comma-separated list, in "(...)" or "{...}" or bare.
        /// </summary>
        private string WhereClause(string TableName, List<NpgsqlParameter> Values)
        {
            StringBuilder sbWhere = new StringBuilder();
            for (int i = 0; i < m_Clauses.Count; i++)
            {
                Clause objClause = m_Clauses[i];
                string strType = ColumnType(TableName, objClause.FieldName);
                if (i > 0)
                {
                    // The previous clause's conjunction joins it to this one. A(OR), B(AND), C
                    // gives A OR B AND C, which SQL reads as A OR (B AND C) because AND binds
                    // tighter.
                    sbWhere.Append(m_Clauses[i - 1].Conjunction == OMConjunction.OR ? " OR " : " AND ");
                }
                switch (objClause.Operator)
                {
                    case OMOperator.EQUALTO:
                        sbWhere.AppendFormat("{0} = {1}", Quote(objClause.FieldName), AddValue(Values, strType, FromText(strType, objClause.Value)));
                        break;
                    case OMOperator.LESSTHAN:
                        sbWhere.AppendFormat("{0} < {1}", Quote(objClause.FieldName), AddValue(Values, strType, FromText(strType, objClause.Value)));
                        break;
                    case OMOperator.IN:
                        // The list is bound as one array parameter, so "IN (1,2,3)" becomes "col"
                        // = ANY(@pN); an empty list yields an empty array and matches no row.
                        sbWhere.AppendFormat("{0} = ANY({1})", Quote(objClause.FieldName), AddValue(Values, strType, ListOf(strType, objClause.Value)));
                        break;
                    default:
                        // Any other operator throws, and the calling method turns that into its
                        // error.
                        throw new NotSupportedException("The operator " + objClause.Operator + " is not supported.");
                }
            }
            // The leading space lets callers append the result directly after the table name.
            return sbWhere.Length == 0 ? "" : " WHERE " + sbWhere.ToString();
        }

        private void Run(string SQL, List<NpgsqlParameter> Values)
        {
            using (NpgsqlCommand objCommand = new NpgsqlCommand(SQL, Connection))
            {
                objCommand.Parameters.AddRange(Values.ToArray());
                objCommand.ExecuteNonQuery();
            }
        }

        private void KeepPreparedValues(List<NpgsqlParameter> Values)
        {
            foreach (NpgsqlParameter objValue in Values)
            {
                m_PreparedValues[objValue.ParameterName] = objValue;
            }
        }

        /// <summary>
        /// Takes out the prepared values whose placeholders SQL holds.
        /// </summary>
        private List<NpgsqlParameter> PreparedValuesOf(string SQL)
        {
            List<NpgsqlParameter> listValues = new List<NpgsqlParameter>();
            // Each @p name is looked up once; a repeated placeholder finds its value already
            // removed and is not added twice.
            foreach (Match objMatch in Regex.Matches(SQL, @"@p[0-9]+"))
            {
                NpgsqlParameter objValue = null;
                // A placeholder with no kept value is skipped, so SQL that names no prepared
                // values runs without parameters.
                if (m_PreparedValues.TryGetValue(objMatch.Value, out objValue))
                {
                    listValues.Add(objValue);
                    m_PreparedValues.Remove(objMatch.Value);
                }
            }
            return listValues;
        }
        #endregion

        #region Columns and values
        /// <summary>
        /// The data type of a column (information_schema), or an exception when the table has no such column.
        /// </summary>
        private string ColumnType(string TableName, string ColumnName)
        {
            string strTable = TableName.ToLowerInvariant();
            string strType = null;
            Dictionary<string, string> dictColumns = null;
            if (!m_TableColumns.TryGetValue(strTable, out dictColumns))
            {
                dictColumns = new Dictionary<string, string>();
                // current_schema() limits the lookup to the schema the connection resolves
                // unqualified names in, which is where the unqualified quoted table names of the
                // statements point.
                using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT column_name, data_type FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = @t", Connection))
                {
                    objCommand.Parameters.AddWithValue("@t", strTable);
                    using (NpgsqlDataReader objReader = objCommand.ExecuteReader())
                    {
                        while (objReader.Read())
                        {
                            // column_name is lower case, matching the lowering done by Quote and
                            // by the lookup below.
                            dictColumns[objReader.GetString(0)] = objReader.GetString(1);
                        }
                    }
                }
                m_TableColumns[strTable] = dictColumns;
            }
            if (!dictColumns.TryGetValue(ColumnName.ToLowerInvariant(), out strType))
            {
                // Thrown before any SQL is built from the name, so only names the table actually
                // has ever reach Quote.
                throw new ArgumentException("The table " + TableName + " of tenant " + m_TenantName + " has no column " + ColumnName + ".");
            }
            return strType;
        }

        private static string Quote(string Name)
        {
            // Lower-casing matches how PostgreSQL folds unquoted names, and doubling " keeps the
            // name one identifier: Quote("Order") gives "order".
            return "\"" + Name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        }

        private string AddValue(List<NpgsqlParameter> Values, string DataType, object Value)
        {
            NpgsqlParameter objValue = new NpgsqlParameter("@p" + (m_ParamCount++), Value);
            // Only xml columns get an explicit type; other parameters take their type from the CLR
            // value (long, decimal, bool, DateTime, string, arrays). A DBNull value keeps no
            // explicit type.
            if (DataType == "xml" && !(Value is DBNull))
            {
                objValue.NpgsqlDbType = NpgsqlDbType.Xml;
            }
            Values.Add(objValue);
            return objValue.ParameterName;
        }

        /// <summary>
        /// A field element's value for its column: a date from its DAY/MONTH/YEAR[/HOUR/MINUTE/SECOND] children, an
        /// xml column's inner XML, the rest from the text.
        /// </summary>
        private static object FromXml(string DataType, XmlElement Field)
        {
            // A timestamp field given as child parts needs YEAR; a missing HOUR, MINUTE or SECOND
            // counts as 0, and a missing MONTH or DAY also gives 0, which DateTime rejects with an
            // exception.
            if (DataType.StartsWith("timestamp") && Field.SelectSingleNode("YEAR") != null)
            {
                return new DateTime(Part(Field, "YEAR"), Part(Field, "MONTH"), Part(Field, "DAY"), Part(Field, "HOUR"), Part(Field, "MINUTE"), Part(Field, "SECOND"));
            }
            if (DataType == "xml")
            {
                // Empty or whitespace-only inner XML stores NULL; otherwise the markup itself is
                // stored, untrimmed.
                return Field.InnerXml.Trim() == "" ? (object)DBNull.Value : Field.InnerXml;
            }
            // For a date or timestamp field without a YEAR child, its text is parsed as a date
            // instead.
            return FromText(DataType, Field.InnerText);
        }

        private static int Part(XmlElement DateNode, string PartName)
        {
            XmlNode objPart = DateNode.SelectSingleNode(PartName);
            // An empty or missing part is 0; non-numeric text throws FormatException.
            return objPart == null || objPart.InnerText.Trim() == "" ? 0 : int.Parse(objPart.InnerText.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A text value as its column stores it; "" is NULL except for text.
        /// </summary>
        private static object FromText(string DataType, string Value)
        {
            string strValue = Value == null ? "" : Value.Trim();
            if (DataType == "text" || DataType == "character varying" || DataType == "character")
            {
                // Text columns keep the value untrimmed, and "" stays an empty string; only a null
                // value becomes NULL.
                return Value == null ? (object)DBNull.Value : Value;
            }
            // For every other type, blank or whitespace-only text means NULL.
            if (strValue == "")
            {
                return DBNull.Value;
            }
            switch (DataType)
            {
                case "bigint":
                case "integer":
                case "smallint":
                    // All integer widths are parsed as long; a value too large for the column
                    // fails in the database, not here.
                    return long.Parse(strValue, CultureInfo.InvariantCulture);
                case "numeric":
                case "double precision":
                case "real":
                    // NumberStyles.Float accepts a sign, decimal point and exponent, so "1.5e3"
                    // gives 1500.
                    return decimal.Parse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture);
                case "boolean":
                    // "1" is true and "0" false; any other text goes to bool.Parse, which accepts
                    // "true" or "false" in any case and throws otherwise.
                    return strValue == "1" || (strValue != "0" && bool.Parse(strValue));
                case "xml":
                    return strValue;
            }
            if (DataType.StartsWith("timestamp") || DataType == "date")
            {
                // Invariant culture, so "2024-03-05" or "03/05/2024 10:00" parse the same on every
                // server locale.
                return DateTime.Parse(strValue, CultureInfo.InvariantCulture);
            }
            return strValue;
        }

        private static object ListOf(string DataType, string Value)
        {
            List<long> listNumbers = new List<long>();
            List<string> listTexts = new List<string>();
            // Example: "(1, 2,,3)" on an integer column loses its brackets, splits to "1", " 2",
            // "", "3", drops the blank item and gives long[] {1, 2, 3}.
            foreach (string strItem in Value.Trim().TrimStart('(', '{').TrimEnd(')', '}').Split(','))
            {
                if (strItem.Trim() != "")
                {
                    listTexts.Add(strItem.Trim());
                    if (DataType == "bigint" || DataType == "integer" || DataType == "smallint")
                    {
                        listNumbers.Add(long.Parse(strItem.Trim(), CultureInfo.InvariantCulture));
                    }
                }
            }
            // Integer columns get a long[] and every other type a string[], which then binds as a
            // text array.
            return DataType == "bigint" || DataType == "integer" || DataType == "smallint" ? (object)listNumbers.ToArray() : listTexts.ToArray();
        }

        /// <summary>
        /// Writes a column value into its element, the reverse of FromXml.
        /// </summary>
        private static void ToXml(string DataTypeName, object Value, XmlElement Field)
        {
            // Null leaves the element as it was created, empty, which gives the empty elements of
            // EmptyForNull.
            if (Value == null || Value is DBNull)
            {
                return;
            }
            if (Value is DateTime)
            {
                // Dates become the DAY/MONTH/YEAR/... children that FromXml reads back.
                Field.InnerXml = ALCommon.DateTimeToXml((DateTime)Value);
            }
            else if (DataTypeName == "xml")
            {
                try
                {
                    // Content that is not well-formed XML falls back to escaped text, so a stray
                    // '<' is still returned rather than failing the read.
                    Field.InnerXml = (string)Value;
                }
                catch (XmlException)
                {
                    Field.InnerText = (string)Value;
                }
            }
            else
            {
                // Invariant culture keeps numbers such as 1.5 with a dot, so FromText can parse
                // them back.
                Field.InnerText = Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        private OMError Error(OMErrorCodes ErrorCode, string ObjectTypeName, Exception ex)
        {
            // ObjectTypeName carries the table name, or the SQL for Execute and ExecuteQuery; the
            // exception's message and the exception itself go into the OMError.
            return new OMError(ErrorCode, ex.Message, OMErrorObjectType.DATAACCESSLAYER, ObjectTypeName, OMErrorType.EXCEPTION, ex, null);
        }
        #endregion
    }
}
