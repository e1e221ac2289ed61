/*
 * Stores an error XML as one row of the tenant's exceptionlog table. The message, method, type and
 * code come out of the XML by XPath, and the time, machine and app domain are added to them. If
 * parsing, connecting or inserting fails, TraceLog writes the whole error XML to the log file
 * instead.
 */
using System;
using System.Xml;
using Npgsql;
using Welbeza.Framework;

namespace Welbeza.Diagnostic
{
    /// <summary>
    /// Logs errors of the engines: into the tenant database's EXCEPTIONLOG table (the columns ALErrorCommon.LogError
    /// fills), else into the tenant's ExceptionTracing log file through ALCommon.WriteLog. It never throws: the
    /// callers log from their catch blocks.
    /// </summary>
    public class ExceptionTracing
    {
        public static void LogError(string TenantName, string ErrorXML)
        {
            try
            {
                XmlDocument objErrorDoc = new XmlDocument();
                // With no resolver, loading the error XML fetches no external DTDs or entities.
                objErrorDoc.XmlResolver = null;
                objErrorDoc.LoadXml(ErrorXML);
                using (NpgsqlConnection objConnection = OMDatabase.Open(TenantName))
                using (NpgsqlCommand objCommand = new NpgsqlCommand("INSERT INTO \"exceptionlog\" (\"message\", \"methodname\", \"errortype\", \"errorcode\", \"objecttype\", \"objecttypename\", " +
                    "\"logdatetime\", \"exceptiontype\", \"errorinformation\", \"machinename\", \"appdomainname\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)", objConnection))
                {
                    // These paths must keep the order of @p0 to @p5 in the INSERT, because Param
                    // names each parameter after the current count. For example,
                    // 'METHODNAME|FUNCTIONNAME' becomes (//METHODNAME | //FUNCTIONNAME)[1], which
                    // is whichever of the two comes first in the document.
                    foreach (string strPath in new string[] { "MESSAGE", "METHODNAME|FUNCTIONNAME", "ERRORTYPE", "ERRORCODE", "OBJECTTYPE", "OBJECTTYPENAME" })
                    {
                        XmlNode objNode = objErrorDoc.SelectSingleNode("(//" + strPath.Replace("|", " | //") + ")[1]");
                        // A missing node passes null, and Param stores that as DBNull.
                        OMDatabase.Param(objCommand, objNode == null ? null : objNode.InnerText);
                    }
                    // Parameters @p6 to @p10 follow in column order: log time, exception type, the
                    // full error XML, machine name and app domain name.
                    OMDatabase.Param(objCommand, DateTime.Now);
                    OMDatabase.Param(objCommand, Text(objErrorDoc, "//EXCEPTIONTYPE"));
                    OMDatabase.Param(objCommand, ErrorXML);
                    OMDatabase.Param(objCommand, Environment.MachineName);
                    OMDatabase.Param(objCommand, AppDomain.CurrentDomain.FriendlyName);
                    objCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The failure's message goes before the error XML, so the log shows why the row is
                // missing.
                TraceLog("Error not logged in the database (" + ex.Message + "): " + ErrorXML, "ExceptionTracing", TenantName, DateTime.Now);
            }
        }

        /// <summary>
        /// Writes a trace line into the tenant's log folder (ALCommon.WriteLog), under the given module.
        /// </summary>
        public static void TraceLog(string Message, string ModuleName, string TenantName, DateTime LogTime)
        {
            try
            {
                ALCommon.WriteLog(TenantName, ModuleName, "ExceptionTracing", "", LogTime.ToString("s") + " " + Message);
            }
            catch (Exception)
            {
            }
        }

        private static string Text(XmlDocument Doc, string Path)
        {
            XmlNode objNode = Doc.SelectSingleNode(Path);
            return objNode == null ? null : objNode.InnerText;
        }
    }
}
