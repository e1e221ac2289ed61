/*
 * Logs a batch of subscription events as stored EVENTLOG entities and writes each stored id back
 * into the caller's XML. LogEvent builds one ENTITY CREATEDATA operation per incoming EVENTLOG and
 * runs them all in one OperationQueue through OMInterface.Execute. It then pairs the ids in the
 * returned queue XML with the incoming EVENTLOG nodes by position. Text supplies each copied
 * value, so an absent optional part such as TARGETENTITY leaves its field empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Welbeza.Diagnostic;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.SubscriptionEngine
{
    /// <summary>
    /// Events that subscriptions follow: each logged event (its name, the subscribed entity, the entity it happened
    /// to and its state) is stored as an EVENTLOG.
    /// </summary>
    public class Event : ALBaseEngine
    {
        public Event(UInt64 UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Stores each EVENTLOG of &lt;EVENTLOGCOLLECTION&gt;&lt;EVENTLOG&gt;&lt;EVENT&gt;&lt;EVENTID/&gt;&lt;NAME/&gt;&lt;/EVENT&gt;
        /// &lt;ENTITYSTATEXML&gt;&lt;STATEXML&gt;&lt;SUBSCRIPTION&gt;&lt;SUBSCRIBEDENTITY&gt;&lt;ENTITYID/&gt;&lt;/SUBSCRIBEDENTITY&gt;[&lt;TARGETENTITY&gt;
        /// &lt;ENTITYID/&gt;&lt;/TARGETENTITY&gt;]&lt;/SUBSCRIPTION&gt;&lt;STATE/&gt;&lt;/STATEXML&gt;&lt;/ENTITYSTATEXML&gt;&lt;/EVENTLOG&gt;…;
        /// EVENTID comes back holding the id of the stored entry.
        /// </summary>
        public string LogEvent(ref string EventLogXML)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objEventLogDoc = new XmlDocument();
            XmlDocument objResultDoc = new XmlDocument();
            // Holds the source EVENTLOG nodes in the order their operations are queued, so the
            // i-th stored id can later be written into the i-th of them.
            List<XmlNode> listEventLogs = new List<XmlNode>();
            OperationQueue objQueue = new OperationQueue(true);
            string strQueueXML = null;
            string strErrorXML = null;

            try
            {
                objEventLogDoc.LoadXml(EventLogXML);
                foreach (XmlNode objEventLog in objEventLogDoc.SelectNodes("EVENTLOGCOLLECTION/EVENTLOG"))
                {
                    XmlDocument objEntryDoc = new XmlDocument();
                    Operation objOperation = new Operation("ENTITY", "CREATEDATA");
                    // Every entry starts from this fixed template; EVENTLOGID is left empty for
                    // the create operation to fill.
                    objEntryDoc.LoadXml("<EVENTLOG><EVENTLOGID/><EVENTNAME/><SUBSCRIBEDENTITYID/><TARGETENTITYID/><USERID/><LOGGEDON/><ENTITYSTATEXML/></EVENTLOG>");
                    objEntryDoc.DocumentElement.SelectSingleNode("EVENTNAME").InnerText = Text(objEventLog, "EVENT/NAME");
                    objEntryDoc.DocumentElement.SelectSingleNode("SUBSCRIBEDENTITYID").InnerText = Text(objEventLog, "ENTITYSTATEXML/STATEXML/SUBSCRIPTION/SUBSCRIBEDENTITY/ENTITYID");
                    objEntryDoc.DocumentElement.SelectSingleNode("TARGETENTITYID").InnerText = Text(objEventLog, "ENTITYSTATEXML/STATEXML/SUBSCRIPTION/TARGETENTITY/ENTITYID");
                    objEntryDoc.DocumentElement.SelectSingleNode("USERID").InnerText = UserID.ToString();
                    // Local time in the sortable pattern yyyy-MM-ddTHH:mm:ss, with no time zone.
                    objEntryDoc.DocumentElement.SelectSingleNode("LOGGEDON").InnerText = DateTime.Now.ToString("s");
                    // The whole STATEXML subtree is copied; without an input ENTITYSTATEXML the
                    // entry's element stays empty.
                    if (objEventLog.SelectSingleNode("ENTITYSTATEXML") != null)
                    {
                        objEntryDoc.DocumentElement.SelectSingleNode("ENTITYSTATEXML").InnerXml = objEventLog.SelectSingleNode("ENTITYSTATEXML").InnerXml;
                    }
                    objOperation.AddParameter("INPUTXML", objEntryDoc.OuterXml);
                    objQueue.AddOperation(objOperation);
                    listEventLogs.Add(objEventLog);
                }
                // An empty collection queues nothing, and EventLogXML is returned untouched.
                if (listEventLogs.Count == 0)
                {
                    return null;
                }
                strQueueXML = objQueue.Xml;
                // Execute replaces strQueueXML with the queue as run; on failure EventLogXML keeps
                // its input form.
                strErrorXML = new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
                if (strErrorXML != null)
                {
                    objError.AppendError("SUBSCRIPTIONENGINE_EVENT_EVENTLOGCREATIONFAILED", GetType().ToString(), "LogEvent", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                objResultDoc.LoadXml(strQueueXML);
                // The queue echoes each operation's INPUTXML with EVENTLOGID set, in queue order,
                // which matches listEventLogs.
                XmlNodeList objStoredIDs = objResultDoc.SelectNodes("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/EVENTLOG/EVENTLOGID");
                for (int i = 0; i < listEventLogs.Count; i++)
                {
                    // Missing EVENT and EVENTID elements are created, so every logged entry
                    // carries its id afterwards.
                    XmlNode objEvent = listEventLogs[i].SelectSingleNode("EVENT") ?? listEventLogs[i].AppendChild(objEventLogDoc.CreateElement("EVENT"));
                    (objEvent.SelectSingleNode("EVENTID") ?? objEvent.AppendChild(objEventLogDoc.CreateElement("EVENTID"))).InnerText = objStoredIDs[i].InnerText;
                }
                EventLogXML = objEventLogDoc.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                // Bad input XML, or a result holding fewer ids than logs, ends here; EventLogXML
                // is then not rewritten.
                objError.AppendError("SUBSCRIPTIONENGINE_EVENT_LOGEVENTFAILED", GetType().ToString(), "LogEvent", ex, null);
                ExceptionTracing.LogError(TenantName, ALEngineError.PrepareExceptionXML(ex));
                return objError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Returns the trimmed inner text of the first node at Path, or an empty string when there
        /// is none.
        /// </summary>
        private static string Text(XmlNode Node, string Path)
        {
            XmlNode objNode = Node.SelectSingleNode(Path);
            return objNode == null ? "" : objNode.InnerText.Trim();
        }
    }
}
