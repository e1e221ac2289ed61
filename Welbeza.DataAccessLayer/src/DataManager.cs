using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Npgsql;

namespace Welbeza.DataAccessLayer
{
    /// <summary>
    /// A tenant's database for the file and XML stores: its DataProvider reads and writes the records, and
    /// FileSystemManager carries the file store (016 FileSystemManager) of the object manager's transaction to those
    /// that take part in it (023 XMLManager.Init).
    /// </summary>
    public class DataManager
    {
        private static HashSet<string> m_ReadyTenants = new HashSet<string>();
        private DataProvider m_DataProvider = null;
        private object m_FileSystemManager = null;

        /// <summary>
        /// Works on a connection of its own, opened at the first statement; each statement commits by itself.
        /// </summary>
        public DataManager(string TenantName)
        {
            m_DataProvider = new DataProvider(TenantName, null);
        }

        /// <summary>
        /// Works on the caller's open connection, so its statements belong to the caller's transaction.
        /// </summary>
        public DataManager(string TenantName, NpgsqlConnection Connection)
        {
            m_DataProvider = new DataProvider(TenantName, Connection);
        }

        public DataProvider DataProvider
        {
            get
            {
                return m_DataProvider;
            }
        }

        public object FileSystemManager
        {
            get
            {
                return m_FileSystemManager;
            }
            set
            {
                m_FileSystemManager = value;
            }
        }

        /// <summary>
        /// Opens a connection to the tenant's database, named in the tenant XML (CONFIGURATION/DATABASE, its
        /// CONNECTIONSTRING encrypted), after making the tables of Schema.sql the first time for the tenant.
        /// </summary>
        internal static NpgsqlConnection Open(string TenantName)
        {
            NpgsqlConnection objConnection = new NpgsqlConnection(GetConnectionString(TenantName));
            objConnection.Open();
            return objConnection;
        }

        /// <summary>
        /// Runs Schema.sql on a connection of its own (never inside a caller's transaction), once per tenant, when the
        /// database does not carry the comment the script ends with.
        /// </summary>
        internal static void EnsureSchema(string TenantName)
        {
            lock (m_ReadyTenants)
            {
                if (m_ReadyTenants.Contains(TenantName))
                {
                    return;
                }
                string strSchemaSql = null;
                using (StreamReader objReader = new StreamReader(typeof(DataManager).Assembly.GetManifestResourceStream("Welbeza.DataAccessLayer.Schema.sql")))
                {
                    strSchemaSql = objReader.ReadToEnd();
                }
                using (NpgsqlConnection objConnection = new NpgsqlConnection(GetConnectionString(TenantName)))
                {
                    objConnection.Open();
                    using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT obj_description(to_regclass('alfs_durablelog'), 'pg_class')", objConnection))
                    {
                        if (strSchemaSql.Contains("'" + (objCommand.ExecuteScalar() as string) + "';"))
                        {
                            m_ReadyTenants.Add(TenantName);
                            return;
                        }
                    }
                    using (NpgsqlCommand objCommand = new NpgsqlCommand(strSchemaSql, objConnection))
                    {
                        try
                        {
                            objCommand.ExecuteNonQuery();
                        }
                        catch (PostgresException)
                        {
                            // The object manager may be making the alert table at the same moment (IF NOT EXISTS
                            // does not hold between two sessions); the script is all undone and runs again.
                            objCommand.ExecuteNonQuery();
                        }
                    }
                }
                m_ReadyTenants.Add(TenantName);
            }
        }

        private static string GetConnectionString(string TenantName)
        {
            XmlDocument objTenantDoc = new XmlDocument();
            XmlNode objConnNode = null;
            XmlNode objTypeNode = null;

            objTenantDoc.XmlResolver = null;
            objTenantDoc.Load(ALCommon.GetTenantXMLPath(TenantName));
            objConnNode = objTenantDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING");
            objTypeNode = objTenantDoc.SelectSingleNode("CONFIGURATION/DATABASE/DATABASETYPE");
            if (objConnNode == null || objTypeNode == null || string.Compare(objTypeNode.InnerText, "POSTGRESQL", true) != 0)
            {
                throw new InvalidOperationException("The tenant XML of " + TenantName + " names no POSTGRESQL database (CONFIGURATION/DATABASE).");
            }
            return ALCommon.Decrypt(objConnNode.InnerText);
        }
    }
}
