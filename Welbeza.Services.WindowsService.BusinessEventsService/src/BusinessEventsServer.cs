/*
 * Answers change-log queries and maintenance for remote clients, reading and deleting entries
 * through ChangeLog and replying in XML. Each list query goes through ChangeList, which reads the
 * object's changes in ascending order and then narrows them by relationship and page. The
 * single-change, comparison and field-history calls build on that list. GetChangeByRelationship
 * asks it for a one-number range; CompareXMLsInRange and GetFieldChangesInRange index it by number
 * through Range. The three delete calls share Delete, which reads, archives if asked and then
 * deletes entry by entry. Every failure is turned into error XML by Error, so callers check the
 * returned string rather than catch exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.Services.WindowsService.BusinessEventsService
{
    /// <summary>
    /// IBusinessEventsServer over the change log, served as the .NET Remoting singleton "BusinessEvents". The caller
    /// sets SessionID, UserID, TenantName and Language before each call (003 BusinessEvent does). A change answers as
    /// its BUSINESSEVENTCHANGE element; lists are &lt;CHANGELIST TOTALCOUNT=""&gt; of them in SEQUENCENUMBER order,
    /// without CHANGEXML and CONFIGXML unless asked. FilterXML is a FILTERLIST of FILTER elements over the change's
    /// fields. Null means success, else error XML.
    /// </summary>
    public class BusinessEventsServer : MarshalByRefObject, IBusinessEventsServer
    {
        /// <summary>
        /// One singleton serves every client, so these four values are whatever the most recent
        /// caller set; every ChangeLog made by Log reads them at call time.
        /// </summary>
        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string TenantName { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Registers the tcp channel on the BusinessEventsServerIP address and BusinessEventsTCPChannelPortNumber port
        /// of the configuration, and the singleton on it.
        /// </summary>
        public static void Listen()
        {
            // The channel is named, bound to the configured address and port, and given a binary
            // formatter with TypeFilterLevel.Full so it can deserialize the full range of types in
            // remoting calls.
            Hashtable objProperties = new Hashtable();
            BinaryServerFormatterSinkProvider objFormatter = new BinaryServerFormatterSinkProvider();
            objProperties["name"] = "BusinessEvents";
            objProperties["bindTo"] = ConfigurationManager.AppSettings["BusinessEventsServerIP"];
            objProperties["port"] = Convert.ToInt32(ConfigurationManager.AppSettings["BusinessEventsTCPChannelPortNumber"]);
            objFormatter.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
            ChannelServices.RegisterChannel(new TcpChannel(objProperties, null, objFormatter), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(BusinessEventsServer), "BusinessEvents", WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// Returning null gives the singleton an infinite lease, so it is not collected between
        /// calls and lives as long as the process.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Same as GetChangeByRelationship with no relationship names, so a change is returned
        /// whatever relationships it tracks.
        /// </summary>
        public string GetChange(ulong ObjectId, ulong SequenceNumber, string SolutionName, string InitiatedObjectName, string InitiatedType, out string ChangeXML)
        {
            return GetChangeByRelationship(ObjectId, SequenceNumber, SolutionName, InitiatedObjectName, InitiatedType, null, out ChangeXML);
        }

        /// <summary>
        /// The range "n,n" limits the read to the single sequence number n; a read that finds
        /// nothing still returns null, with ChangeXML null.
        /// </summary>
        public string GetChangeByRelationship(ulong ObjectId, ulong SequenceNumber, string SolutionName, string InitiatedObjectName, string InitiatedType, string RelationshipNames, out string ChangeXML)
        {
            string strListXML = null;
            // No filter and no paging, and ChangeXMLRequired is true, so the returned element
            // keeps its CHANGEXML and CONFIGXML.
            string strErrorXML = ChangeList("GetChangeByRelationship", ObjectId, SolutionName, InitiatedObjectName, InitiatedType, SequenceNumber + "," + SequenceNumber,
                null, true, RelationshipNames, 0, 0, out strListXML);
            XmlDocument objListDoc = new XmlDocument();
            ChangeXML = null;
            if (strErrorXML == null)
            {
                objListDoc.LoadXml(strListXML);
                // Only the first BUSINESSEVENTCHANGE of the list is taken; an empty CHANGELIST
                // leaves ChangeXML null.
                ChangeXML = objListDoc.DocumentElement.HasChildNodes ? objListDoc.DocumentElement.FirstChild.OuterXml : null;
            }
            return strErrorXML;
        }

        public string GetAllChanges(ulong ObjectId, string SolutionName, string InitiatedObjectName, string FilterXML, bool ChangeXMLRequired, out string ChangeListXML)
        {
            return ChangeList("GetAllChanges", ObjectId, SolutionName, InitiatedObjectName, null, null, FilterXML, ChangeXMLRequired, null, 0, 0, out ChangeListXML);
        }

        public string GetChangesByPage(ulong ObjectId, string SolutionName, string InitiatedObjectName, string FilterXML, bool ChangeXMLRequired, ulong PageSize, ulong PageNumber, out string ChangeListXML)
        {
            // PageSize 0 means no paging; see ChangeList for how PageNumber picks the slice.
            return ChangeList("GetChangesByPage", ObjectId, SolutionName, InitiatedObjectName, null, null, FilterXML, ChangeXMLRequired, null, PageSize, PageNumber, out ChangeListXML);
        }

        public string GetAllChangesByRelationship(ulong ObjectId, string SolutionName, string InitiatedObjectName, string InitiatedType, string FilterXML, bool ChangeXMLRequired, string RelationshipNames, out string ChangeListXML)
        {
            return ChangeList("GetAllChangesByRelationship", ObjectId, SolutionName, InitiatedObjectName, InitiatedType, null, FilterXML, ChangeXMLRequired, RelationshipNames, 0, 0, out ChangeListXML);
        }

        public string GetChangesByPageByRelationship(ulong ObjectId, string SolutionName, string InitiatedObjectName, string InitiatedType, string FilterXML, bool ChangeXMLRequired, ulong PageSize, ulong PageNumber, string RelationshipNames, out string ChangeListXML)
        {
            return ChangeList("GetChangesByPageByRelationship", ObjectId, SolutionName, InitiatedObjectName, InitiatedType, null, FilterXML, ChangeXMLRequired, RelationshipNames, PageSize, PageNumber, out ChangeListXML);
        }

        /// <summary>
        /// Deletes the changes that FilterXML matches.
        /// </summary>
        public string DeleteChangeLog(string FilterXML)
        {
            return Delete("DeleteChangeLog", FilterXML, false, null);
        }

        /// <summary>
        /// Deletes every change of each object that has a change FilterXML matches.
        /// </summary>
        public string DeleteAllChanges(string FilterXML)
        {
            return Delete("DeleteAllChanges", FilterXML, true, null);
        }

        /// <summary>
        /// Moves the changes that FilterXML matches out of the log into a CHANGELIST file,
        /// &lt;InstallDir&gt;&lt;Tenant&gt;\Archive\BusinessEvents\&lt;yyyyMMddHHmmssfff&gt;.xml.
        /// </summary>
        public string ArchiveChanges(string FilterXML)
        {
            // The file name is the local time to the millisecond, so each archive run writes a new
            // file under the tenant's archive folder.
            return Delete("ArchiveChanges", FilterXML, false, ALCommon.GetInstallationDir() + TenantName + "\\Archive\\BusinessEvents\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml");
        }

        /// <summary>
        /// The fields (children of the change XML's root) whose value differs between the changes numbered
        /// LeftHandSequenceNumber and RightHandSequenceNumber: &lt;COMPARISON&gt;&lt;FIELD NAME=""&gt;&lt;LEFTVALUE/&gt;
        /// &lt;RIGHTVALUE/&gt;&lt;/FIELD&gt;…; ConfigXML is the right-hand change's configuration XML.
        /// </summary>
        public string CompareXMLsInRange(ulong ObjectID, string SolutionName, string InitiatedObjectName, string InitiatedType, ulong RightHandSequenceNumber, ulong LeftHandSequenceNumber, out string ComparisionResultXML, out string ConfigXML)
        {
            Dictionary<ulong, XmlElement> dictChanges = null;
            XmlDocument objResult = new XmlDocument();
            List<string> listNames = new List<string>();
            ComparisionResultXML = ConfigXML = null;
            // Range reads every change between the two numbers, whichever of them is larger, and
            // keys the results by sequence number.
            string strErrorXML = Range("CompareXMLsInRange", ObjectID, SolutionName, InitiatedObjectName, InitiatedType, RightHandSequenceNumber, LeftHandSequenceNumber, ref dictChanges);
            if (strErrorXML != null)
            {
                return strErrorXML;
            }
            // If both numbers are missing, the message names the left-hand one, for example "There
            // is no change numbered 5." when neither 5 nor 9 exists.
            if (!dictChanges.ContainsKey(LeftHandSequenceNumber) || !dictChanges.ContainsKey(RightHandSequenceNumber))
            {
                return Error("CompareXMLsInRange", null, "There is no change numbered " + (dictChanges.ContainsKey(LeftHandSequenceNumber) ? RightHandSequenceNumber : LeftHandSequenceNumber) + ".");
            }
            XmlNode objLeft = dictChanges[LeftHandSequenceNumber].SelectSingleNode("CHANGEXML/*");
            XmlNode objRight = dictChanges[RightHandSequenceNumber].SelectSingleNode("CHANGEXML/*");
            objResult.LoadXml("<COMPARISON LEFTSEQUENCENUMBER='" + LeftHandSequenceNumber + "' RIGHTSEQUENCENUMBER='" + RightHandSequenceNumber + "'/>");
            // The union covers the left change's fields and the right change's fields. From the
            // left root, ../../.. reaches the CHANGELIST, where the change with the right-hand
            // number is found, so a field present on only one side is still compared.
            foreach (XmlNode objField in objLeft.SelectNodes("*|" + "../../../*[SEQUENCENUMBER='" + RightHandSequenceNumber + "']/CHANGEXML/*/*"))
            {
                // A field present on both sides comes up twice in the union; listNames makes sure
                // it is compared only once.
                if (listNames.Contains(objField.Name))
                {
                    continue;
                }
                listNames.Add(objField.Name);
                string strLeft = Value(objLeft, objField.Name);
                string strRight = Value(objRight, objField.Name);
                // Values are compared as inner XML text, so a field missing on one side (null)
                // differs from a field that is present but empty.
                if (strLeft != strRight)
                {
                    XmlElement objDifference = (XmlElement)objResult.DocumentElement.AppendChild(objResult.CreateElement("FIELD"));
                    objDifference.SetAttribute("NAME", objField.Name);
                    objDifference.AppendChild(objResult.CreateElement("LEFTVALUE")).InnerXml = strLeft;
                    objDifference.AppendChild(objResult.CreateElement("RIGHTVALUE")).InnerXml = strRight;
                }
            }
            ComparisionResultXML = objResult.OuterXml;
            // The configuration returned is that of the right-hand change only.
            ConfigXML = Value(dictChanges[RightHandSequenceNumber], "CONFIGXML");
            return null;
        }

        /// <summary>
        /// The values FieldName took over the changes numbered LSeqNum to RSeqNum, each where it changed:
        /// &lt;FIELDCHANGELIST FIELDNAME=""&gt;&lt;FIELDCHANGE SEQUENCENUMBER="" CHANGEBYID=""&gt;&lt;VALUE/&gt;…. With a
        /// RelationshipName the field is that of the related object SelectedObjectID in the change XML
        /// (root/RelationshipName/*[any child = SelectedObjectID]/FieldName).
        /// </summary>
        public string GetFieldChangesInRange(ulong RSeqNum, ulong LSeqNum, string SelectedObjectID, string FieldName, string ObjectType, string ObjectTypeName, string RelationshipName, string ListConfigurationMXL,
            ulong ObjectID, string SolutionName, string FormWidgetName, string InitiatedObjectName, string InitiatedObjectType, out string FieldChangeXML)
        {
            Dictionary<ulong, XmlElement> dictChanges = null;
            XmlDocument objResult = new XmlDocument();
            string strPrevious = null;
            FieldChangeXML = null;
            string strErrorXML = Range("GetFieldChangesInRange", ObjectID, SolutionName, InitiatedObjectName, InitiatedObjectType, RSeqNum, LSeqNum, ref dictChanges);
            if (strErrorXML != null)
            {
                return strErrorXML;
            }
            objResult.LoadXml("<FIELDCHANGELIST/>");
            objResult.DocumentElement.SetAttribute("FIELDNAME", FieldName);
            // The changes come from Range, which added them in the ascending order of the list
            // read; each value is compared with the one before it.
            foreach (XmlElement objChange in dictChanges.Values)
            {
                XmlNode objRoot = objChange.SelectSingleNode("CHANGEXML/*");
                if (!string.IsNullOrEmpty(RelationshipName))
                {
                    // The node chosen is the child of the root named RelationshipName, then the
                    // first element under it that has any child equal to SelectedObjectID. When
                    // none matches, objRoot is null and the value counts as null.
                    objRoot = objRoot.SelectSingleNode("*[name()=" + ALXmlUtil.GetXpathValueString(RelationshipName) + "]/*[*=" + ALXmlUtil.GetXpathValueString(SelectedObjectID) + "]");
                }
                string strValue = objRoot == null ? null : Value(objRoot, FieldName);
                // An entry is written only when the value changes. For changes 5, 6 and 7 with
                // values A, A and B, entries are written for 5 and 7. A field that starts out null
                // writes nothing until it gets a value.
                if (strValue != strPrevious)
                {
                    XmlElement objFieldChange = (XmlElement)objResult.DocumentElement.AppendChild(objResult.CreateElement("FIELDCHANGE"));
                    objFieldChange.SetAttribute("SEQUENCENUMBER", Value(objChange, "SEQUENCENUMBER"));
                    objFieldChange.SetAttribute("CHANGEBYID", Value(objChange, "CHANGEBYID"));
                    // The value is kept as inner XML, so markup inside the field survives; a
                    // missing value is written as an empty VALUE.
                    objFieldChange.AppendChild(objResult.CreateElement("VALUE")).InnerXml = strValue ?? "";
                }
                strPrevious = strValue;
            }
            FieldChangeXML = objResult.OuterXml;
            return null;
        }

        /// <summary>
        /// The object's changes as a CHANGELIST, narrowed by the relationships (a change counts when it tracks all
        /// relationships or one of the comma-separated RelationshipNames) and cut to page PageNumber (from 1) of
        /// PageSize when PageSize is not 0.
        /// </summary>
        private string ChangeList(string FunctionName, ulong ObjectId, string SolutionName, string InitiatedObjectName, string InitiatedType, string SequenceRange,
            string FilterXML, bool ChangeXMLRequired, string RelationshipNames, ulong PageSize, ulong PageNumber, out string ChangeListXML)
        {
            List<XmlElement> listChanges = null;
            XmlDocument objResult = new XmlDocument();
            ulong ulCount = 0;
            ChangeListXML = null;
            try
            {
                // The read is always in ascending order with no limit; relationships and paging
                // are applied afterwards in memory.
                string strErrorXML = Log().Read(InitiatedObjectName, ObjectId.ToString(), SolutionName, InitiatedType, SequenceRange, FilterXML, "ASC", 0, ref listChanges);
                if (strErrorXML != null)
                {
                    return Error(FunctionName, null, strErrorXML);
                }
                objResult.LoadXml("<CHANGELIST/>");
                foreach (XmlElement objChange in listChanges)
                {
                    // A change is kept when no names are asked for, when it tracks all
                    // relationships, or when any requested name, trimmed, appears in its own
                    // comma-separated RELATIONSHIPNAMES. For example, "Owner, Folder" keeps a
                    // change that lists "Folder,Tag".
                    if (!string.IsNullOrEmpty(RelationshipNames) && Value(objChange, "TRACKALLRELATIONSHIPS") != "TRUE"
                        && !Array.Exists(RelationshipNames.Split(','), r => Array.IndexOf(Value(objChange, "RELATIONSHIPNAMES").Split(','), r.Trim()) >= 0))
                    {
                        continue;
                    }
                    // ulCount counts every change that passes the relationship test, including
                    // those outside the page, so TOTALCOUNT is the total and not the page size.
                    ulCount++;
                    // Pages start at 1, and PageNumber 0 is treated as 1. With PageSize 10 and
                    // PageNumber 3, only counts 21 to 30 are kept.
                    if (PageSize > 0 && (ulCount <= (Math.Max(PageNumber, 1) - 1) * PageSize || ulCount > Math.Max(PageNumber, 1) * PageSize))
                    {
                        continue;
                    }
                    if (!ChangeXMLRequired)
                    {
                        foreach (XmlNode objXml in objChange.SelectNodes("CHANGEXML|CONFIGXML"))
                        {
                            objChange.RemoveChild(objXml);
                        }
                    }
                    // The change belongs to the document the log read it into, so it is imported
                    // before being appended to the result.
                    objResult.DocumentElement.AppendChild(objResult.ImportNode(objChange, true));
                }
                objResult.DocumentElement.SetAttribute("TOTALCOUNT", ulCount.ToString());
                ChangeListXML = objResult.OuterXml;
                return null;
            }
            catch (Exception ex)
            {
                return Error(FunctionName, ex, null);
            }
        }

        /// <summary>
        /// The object's changes numbered from the lower to the higher of the two numbers, by number.
        /// </summary>
        private string Range(string FunctionName, ulong ObjectID, string SolutionName, string InitiatedObjectName, string InitiatedType, ulong FirstNumber, ulong SecondNumber,
            ref Dictionary<ulong, XmlElement> Changes)
        {
            string strListXML = null;
            XmlDocument objListDoc = new XmlDocument();
            // The smaller number always goes first, so callers may pass the two numbers in either
            // order.
            string strErrorXML = ChangeList(FunctionName, ObjectID, SolutionName, InitiatedObjectName, InitiatedType, Math.Min(FirstNumber, SecondNumber) + "," + Math.Max(FirstNumber, SecondNumber),
                null, true, null, 0, 0, out strListXML);
            if (strErrorXML == null)
            {
                objListDoc.LoadXml(strListXML);
                Changes = new Dictionary<ulong, XmlElement>();
                foreach (XmlElement objChange in objListDoc.DocumentElement.ChildNodes)
                {
                    // SEQUENCENUMBER goes through Convert.ToDecimal first, so number text in
                    // decimal form can still be parsed; if two changes share a number, the later
                    // one wins.
                    Changes[Convert.ToUInt64(Convert.ToDecimal(Value(objChange, "SEQUENCENUMBER")))] = objChange;
                }
            }
            return strErrorXML;
        }

        /// <summary>
        /// Deletes the matched changes (with WholeObjects, all changes of their objects), first writing them as a
        /// CHANGELIST to ArchivePath when one is given.
        /// </summary>
        private string Delete(string FunctionName, string FilterXML, bool WholeObjects, string ArchivePath)
        {
            List<XmlElement> listChanges = null;
            List<XmlElement> listObjectChanges = null;
            XmlDocument objArchive = new XmlDocument();
            try
            {
                ChangeLog objLog = Log();
                string strErrorXML = objLog.Read(null, null, null, null, null, FilterXML, "ASC", 0, ref listChanges);
                // When WholeObjects is set, each matched change pulls in every change of its
                // object, and changes already in the list are skipped by CHANGEID. The loop
                // rechecks Count on each pass, so changes added this way are visited as well.
                for (int i = 0; WholeObjects && strErrorXML == null && i < listChanges.Count; i++)
                {
                    strErrorXML = objLog.Read(Value(listChanges[i], "OBJECTNAME"), Value(listChanges[i], "OBJECTID"), null, null, null, null, "ASC", 0, ref listObjectChanges);
                    listChanges.AddRange(listObjectChanges.FindAll(c => !listChanges.Exists(d => Value(d, "CHANGEID") == Value(c, "CHANGEID"))));
                }
                // The archive is written before anything is deleted, so it holds every change
                // chosen for deletion even if a later delete fails.
                if (strErrorXML == null && ArchivePath != null)
                {
                    objArchive.LoadXml("<CHANGELIST/>");
                    listChanges.ForEach(c => objArchive.DocumentElement.AppendChild(objArchive.ImportNode(c, true)));
                    Directory.CreateDirectory(Path.GetDirectoryName(ArchivePath));
                    objArchive.Save(ArchivePath);
                }
                // Deletion stops at the first failing entry. Entries deleted before it stay
                // deleted, and the rest are kept.
                for (int i = 0; strErrorXML == null && i < listChanges.Count; i++)
                {
                    strErrorXML = objLog.Execute("DELETE", "ENTITYID", Value(listChanges[i], "CHANGEID"));
                }
                return strErrorXML == null ? null : Error(FunctionName, null, strErrorXML);
            }
            catch (Exception ex)
            {
                return Error(FunctionName, ex, null);
            }
        }

        private ChangeLog Log()
        {
            // A new ChangeLog is made for each operation from the current UserID, Language and
            // TenantName; UserID has to be numeric text for Convert.ToUInt64.
            return new ChangeLog(Convert.ToUInt64(UserID), Language, TenantName);
        }

        /// <summary>
        /// The inner XML of the node's child named Name, or null.
        /// </summary>
        private static string Value(XmlNode Node, string Name)
        {
            // The name is passed through ALXmlUtil.GetXpathValueString and compared with name(),
            // so only a direct child element with exactly that name matches, and only the first
            // one is used.
            XmlNode objChild = Node.SelectSingleNode("*[name()=" + ALXmlUtil.GetXpathValueString(Name) + "]");
            return objChild == null ? null : objChild.InnerXml;
        }

        private string Error(string FunctionName, Exception ExceptionObj, string Detail)
        {
            ALEngineError objError = new ALEngineError();
            if (ExceptionObj != null)
            {
                // The error code is built from the function name, for example
                // BUSINESSEVENTS_SERVER_GETALLCHANGESFAILED. An exception is recorded with its
                // details; otherwise the detail text, such as error XML from the log, is recorded.
                objError.AppendError("BUSINESSEVENTS_SERVER_" + FunctionName.ToUpper() + "FAILED", GetType().ToString(), FunctionName, ExceptionObj, null);
            }
            else
            {
                objError.AppendError("BUSINESSEVENTS_SERVER_" + FunctionName.ToUpper() + "FAILED", GetType().ToString(), FunctionName, Detail);
            }
            return objError.ErrorCollectionXML;
        }
    }
}
