/*
 * Stores audit entries through the object manager in one operation queue, then writes them back
 * into the caller's XML with the ids they received. Both public methods run Stamp and differ only
 * in the XPath that finds the entries: a single AUDITLOG root, or each AUDITLOG of an
 * AUDITLOGCOLLECTION whose CONFIGURATION supplies defaults. For each entry, Stamp fills in missing
 * fields, stamps the time, application, action and status, and queues one CREATEDATA operation. It
 * then executes the queue once and swaps each input entry for its stored counterpart.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.AuditsEngine
{
    /// <summary>
    /// Stamps audit log entries: each AUDITLOG (AUDITLOG_USER, SESSIONID, LOGDESCRIPTION, AUDITLOG_DAM details) is
    /// stored through the object manager with the time, the application, the action and whether it succeeded.
    /// </summary>
    public class Audits : ALBaseEngine
    {
        public Audits(UInt64 UserID, UInt64 SessionID, string Language, string TenantName) : base(SessionID, UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Stores one &lt;AUDITLOG&gt;; AuditXML comes back with the new AUDITLOGID (and the ids of its details).
        /// The user and session default to this engine's.
        /// </summary>
        public string StampAudit(ref string AuditXML, bool IsActionSuccessful, string ApplicationName, string ActionName)
        {
            // The root must be AUDITLOG itself; a collection root finds no entry here and returns
            // the no-entry error.
            return Stamp(ref AuditXML, "AUDITLOG", IsActionSuccessful, ApplicationName, ActionName, "StampAudit");
        }

        /// <summary>
        /// Stores every AUDITLOG of &lt;AUDITLOGCOLLECTION&gt;&lt;CONFIGURATION&gt;…&lt;/CONFIGURATION&gt;&lt;AUDITLOG&gt;…&lt;/AUDITLOGCOLLECTION&gt;;
        /// the fields under CONFIGURATION go into each AUDITLOG that lacks them.
        /// </summary>
        public string StampAuditEx(ref string AuditCollectionXML, bool IsActionSuccessful, string ApplicationName, string ActionName)
        {
            return Stamp(ref AuditCollectionXML, "AUDITLOGCOLLECTION/AUDITLOG", IsActionSuccessful, ApplicationName, ActionName, "StampAuditEx");
        }

        private string Stamp(ref string InputXML, string AuditLogPath, bool IsActionSuccessful, string ApplicationName, string ActionName, string FunctionName)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objInputDoc = new XmlDocument();
            XmlDocument objResultDoc = new XmlDocument();
            List<XmlElement> objAuditLogs = new List<XmlElement>();
            XmlNode objConfiguration = null;
            OperationQueue objQueue = new OperationQueue(true);
            string strQueueXML = null;
            string strErrorXML = null;

            try
            {
                objInputDoc.LoadXml(InputXML);
                // For StampAudit the root is AUDITLOG, so this finds nothing and no defaults are
                // merged.
                objConfiguration = objInputDoc.SelectSingleNode("AUDITLOGCOLLECTION/CONFIGURATION");
                // The entries are copied into a list first, because the next loop changes them and
                // the loop after execution replaces them in the document.
                foreach (XmlElement objAuditLog in objInputDoc.SelectNodes(AuditLogPath))
                {
                    objAuditLogs.Add(objAuditLog);
                }
                foreach (XmlElement objAuditLog in objAuditLogs)
                {
                    if (objConfiguration != null)
                    {
                        foreach (XmlNode objField in objConfiguration.SelectNodes("*"))
                        {
                            // A default is copied only when the entry has no element of that name,
                            // so the entry's own values win. For example, a CONFIGURATION
                            // SESSIONID fills only the entries that have no SESSIONID.
                            if (objAuditLog.SelectSingleNode(objField.Name) == null)
                            {
                                objAuditLog.AppendChild(objField.CloneNode(true));
                            }
                        }
                    }
                    // User and session are set only when absent, so values from the entry or the
                    // configuration are kept; the user element gets TYPE RELATION either way.
                    SetField(objAuditLog, "AUDITLOG_USER", UserID.ToString(), false).SetAttribute("TYPE", "RELATION");
                    SetField(objAuditLog, "SESSIONID", SessionID.ToString(), false);
                    // Time, application, action and status always overwrite what the entry held.
                    // The time is local, in the sortable yyyy-MM-ddTHH:mm:ss pattern.
                    SetField(objAuditLog, "LOGDATETIME", DateTime.Now.ToString("s"), true);
                    SetField(objAuditLog, "APPLICATIONNAME", ApplicationName, true);
                    SetField(objAuditLog, "ACTIONNAME", ActionName, true);
                    SetField(objAuditLog, "ACTIONSTATUS", IsActionSuccessful ? "SUCCESS" : "FAILURE", true);

                    Operation objOperation = new Operation("ENTITY", "CREATEDATA");
                    objOperation.AddParameter("INPUTXML", objAuditLog.OuterXml);
                    objQueue.AddOperation(objOperation);
                }
                // This is checked after the loop. With no entries, nothing is queued or executed
                // and an error naming the path is returned.
                if (objAuditLogs.Count == 0)
                {
                    objError.AppendError("AUDITSENGINE_AUDITS_NOAUDITLOG", GetType().ToString(), FunctionName, "The input holds no " + AuditLogPath + ".");
                    return objError.ErrorCollectionXML;
                }

                strQueueXML = objQueue.Xml;
                // Execute takes the queue XML by reference and returns it with each operation's
                // result. A non-null return leaves InputXML unchanged.
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("AUDITSENGINE_AUDITS_AUDITLOGCREATIONFAILED", GetType().ToString(), FunctionName, null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }

                // The stored entries, with their new ids, take the place of the input ones.
                objResultDoc.LoadXml(strQueueXML);
                // Stored entries are matched to inputs by position, so this relies on the returned
                // queue holding one AUDITLOG per operation, in the order they were added.
                XmlNodeList objStored = objResultDoc.SelectNodes("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/AUDITLOG");
                for (int i = 0; i < objAuditLogs.Count; i++)
                {
                    // ImportNode brings the stored entry into the input document. It takes the old
                    // entry's place, so a collection keeps its CONFIGURATION and its order.
                    objAuditLogs[i].ParentNode.ReplaceChild(objInputDoc.ImportNode(objStored[i], true), objAuditLogs[i]);
                }
                InputXML = objInputDoc.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                // The error code is built from the function name, for example
                // AUDITSENGINE_AUDITS_STAMPAUDITEXFAILED for StampAuditEx.
                objError.AppendError("AUDITSENGINE_AUDITS_" + FunctionName.ToUpper() + "FAILED", GetType().ToString(), FunctionName, ex, null);
                ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
                return objError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// The field element under the entry, made with Value when missing; with Replace the value is set anyway.
        /// </summary>
        private static XmlElement SetField(XmlElement AuditLog, string FieldName, string Value, bool Replace)
        {
            // Only a direct child of that name is found; the first one wins if there are several.
            XmlElement objField = (XmlElement)AuditLog.SelectSingleNode(FieldName);
            if (objField == null)
            {
                // AppendChild returns the appended node, so the new element is attached and kept
                // for the return in one step.
                objField = (XmlElement)AuditLog.AppendChild(AuditLog.OwnerDocument.CreateElement(FieldName));
                objField.InnerText = Value;
            }
            else if (Replace)
            {
                objField.InnerText = Value;
            }
            return objField;
        }
    }
}
