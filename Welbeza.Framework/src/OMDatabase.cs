using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Npgsql;

namespace Welbeza.Framework
{
    /// <summary>
    /// A known failure of an operation or search (unknown type, missing object ...); OMInterface turns it into the
    /// OMError XML of type ERROR. Any other exception comes back as type EXCEPTION.
    /// </summary>
    internal class OMException : Exception
    {
        public OMErrorCodes Code;
        public OMErrorObjectType ObjectType;
        public string ObjectTypeName;

        public OMException(OMErrorCodes Code, OMErrorObjectType ObjectType, string ObjectTypeName, string Message) : base(Message)
        {
            this.Code = Code;
            this.ObjectType = ObjectType;
            this.ObjectTypeName = ObjectTypeName;
        }
    }

    /// <summary>
    /// The tenant's PostgreSQL database: the connection named in the tenant XML (CONFIGURATION/DATABASE, as
    /// ALErrorCommon reads it), its tables made from the data model on first use, and the conversion of field values
    /// between their XML form and their columns.
    /// </summary>
    internal static class OMDatabase
    {
        private static HashSet<string> m_ReadyTenants = new HashSet<string>();

        public static NpgsqlConnection Open(string TenantName)
        {
            XmlDocument objTenantDoc = new XmlDocument();
            XmlNode objConnNode = null;
            XmlNode objTypeNode = null;
            NpgsqlConnection objConnection = null;

            objTenantDoc.XmlResolver = null;
            objTenantDoc.Load(ALCommon.GetTenantXMLPath(TenantName));
            objConnNode = objTenantDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING");
            objTypeNode = objTenantDoc.SelectSingleNode("CONFIGURATION/DATABASE/DATABASETYPE");
            if (objConnNode == null || objTypeNode == null || string.Compare(objTypeNode.InnerText, "POSTGRESQL", true) != 0)
            {
                throw new OMException(OMErrorCodes.GENERALDB_FAILURE, OMErrorObjectType.DATAACCESSLAYER, TenantName, "The tenant XML names no POSTGRESQL database (CONFIGURATION/DATABASE).");
            }
            objConnection = new NpgsqlConnection(ALCommon.Decrypt(objConnNode.InnerText));
            objConnection.Open();
            lock (m_ReadyTenants)
            {
                if (!m_ReadyTenants.Contains(TenantName))
                {
                    HashSet<string> setExisting = new HashSet<string>();
                    string strSql = null;
                    // Processes making a new database's tables at once would collide on them: one at a time
                    new NpgsqlCommand("SELECT pg_advisory_lock(hashtext('ALOM_DATAMODEL'))", objConnection).ExecuteNonQuery();
                    using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT table_name || '.' || column_name FROM information_schema.columns WHERE table_schema = current_schema()", objConnection))
                    using (NpgsqlDataReader objReader = objCommand.ExecuteReader())
                    {
                        while (objReader.Read())
                        {
                            setExisting.Add(objReader.GetString(0));
                        }
                    }
                    strSql = OMDataModel.SchemaSql(setExisting);
                    if (strSql != "")
                    {
                        using (NpgsqlCommand objCommand = new NpgsqlCommand(strSql, objConnection))
                        {
                            objCommand.ExecuteNonQuery();
                        }
                    }
                    new NpgsqlCommand("SELECT pg_advisory_unlock(hashtext('ALOM_DATAMODEL'))", objConnection).ExecuteNonQuery();
                    m_ReadyTenants.Add(TenantName);
                }
            }
            return objConnection;
        }

        /// <summary>
        /// Adds a parameter and returns its placeholder.
        /// </summary>
        public static string Param(NpgsqlCommand Command, object Value)
        {
            string strName = "@p" + Command.Parameters.Count;
            Command.Parameters.AddWithValue(strName, Value ?? DBNull.Value);
            return strName;
        }

        /// <summary>
        /// A text value as the column of the given kind stores it; "" is NULL for numbers and dates.
        /// </summary>
        public static object FromText(string Kind, string Value)
        {
            Value = Value == null ? "" : Value.Trim();
            switch (Kind)
            {
                case "KEY":
                    return long.Parse(Value, CultureInfo.InvariantCulture);
                case "NUMBER":
                    return Value == "" ? (object)DBNull.Value : decimal.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                case "DATE":
                    return Value == "" ? (object)DBNull.Value : DateTime.Parse(Value, CultureInfo.InvariantCulture);
            }
            return Value;
        }

        /// <summary>
        /// A field element's value for its column: dates from DAY/MONTH/YEAR[/HOUR/MINUTE/SECOND] (or a date text),
        /// XML fields as their inner XML, the rest as text.
        /// </summary>
        public static object FromXml(string Kind, XmlElement FieldNode)
        {
            if (Kind == "XML")
            {
                return FieldNode.InnerXml;
            }
            if (Kind == "DATE" && FieldNode.SelectSingleNode("YEAR") != null)
            {
                return new DateTime(Part(FieldNode, "YEAR"), Part(FieldNode, "MONTH"), Part(FieldNode, "DAY"),
                    Part(FieldNode, "HOUR"), Part(FieldNode, "MINUTE"), Part(FieldNode, "SECOND"));
            }
            if (Kind == "DATE" && FieldNode.SelectSingleNode("DATE") != null)
            {
                return FromText(Kind, FieldNode.SelectSingleNode("DATE").InnerText);
            }
            return FromText(Kind, FieldNode.InnerText);
        }

        private static int Part(XmlElement DateNode, string PartName)
        {
            XmlNode objPart = DateNode.SelectSingleNode(PartName);
            return objPart == null || objPart.InnerText.Trim() == "" ? 0 : int.Parse(objPart.InnerText.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a column value into a field element, the reverse of FromXml.
        /// </summary>
        public static void ToXml(string Kind, object Value, XmlElement FieldNode)
        {
            if (Value == null || Value is DBNull)
            {
                return;
            }
            if (Value is DateTime)
            {
                FieldNode.InnerXml = ALCommon.DateTimeToXml((DateTime)Value);
            }
            else if (Kind == "XML")
            {
                try
                {
                    FieldNode.InnerXml = (string)Value;
                }
                catch (XmlException)
                {
                    FieldNode.InnerText = (string)Value;
                }
            }
            else
            {
                FieldNode.InnerText = Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }
    }
}
