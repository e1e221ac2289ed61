/*
 * Stores each queued change as one BUSINESSEVENTCHANGE record through the object manager and reads
 * such records back. AppendChange builds the record from a QueueContent. It then calls Read for
 * the object's single highest SEQUENCENUMBER, sets the next number and passes the record to
 * Execute as a CREATEDATA operation. Read turns its arguments into a SEARCH document whose filters
 * exist only for non-empty values. Execute wraps one ENTITY operation in an OperationQueue. The
 * instance fields carry the user, language and tenant that each OMInterface call runs under, and
 * failures travel as error XML strings, with null meaning success.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.Services.WindowsService.BusinessEventsService
{
    /// <summary>
    /// The change log in the object manager: one BUSINESSEVENTCHANGE per change, numbered per object
    /// (OBJECTNAME, OBJECTID) with SEQUENCENUMBER 1, 2, ... The object is the change XML's root element and its id the
    /// root's &lt;root name&gt;ID child (DIGITALASSET/DIGITALASSETID); an InitiatedObjectName names the object instead.
    /// </summary>
    public class ChangeLog
    {
        /// <summary>
        /// Used as the record's root element, the search's TARGETOBJECT, the prefix of the result
        /// path (BUSINESSEVENTCHANGECOLLECTION/BUSINESSEVENTCHANGE) and the ENTITYTYPENAME of a
        /// DELETE.
        /// </summary>
        private const string EntityName = "BUSINESSEVENTCHANGE";
        /// <summary>
        /// These three values are handed to every OMInterface that Read and Execute create, so all
        /// reads and writes of one change run under the change's own user and tenant.
        /// </summary>
        private UInt64 UserID;
        private string Language;
        private string TenantName;

        public ChangeLog(UInt64 UserID, string Language, string TenantName)
        {
            this.UserID = UserID;
            this.Language = Language;
            this.TenantName = TenantName;
        }

        /// <summary>
        /// Stores one queued change. Null on success, else the error XML.
        /// </summary>
        public static string AppendChange(QueueContent Change)
        {
            ALEngineError objError = new ALEngineError();
            XmlDocument objRecord = new XmlDocument();
            XmlDocument objChangeDoc = new XmlDocument();
            List<XmlElement> listLast = null;
            string strObjectName = null;
            string strErrorXML = null;
            try
            {
                // A UserID that does not convert to UInt64 throws here, and the catch below turns
                // that into error XML.
                ChangeLog objLog = new ChangeLog(Convert.ToUInt64(Change.UserID), Change.Language, Change.TenantName);
                objChangeDoc.LoadXml(Change.ChangeXML);
                // For change XML <DIGITALASSET><DIGITALASSETID> 42
                // </DIGITALASSETID>...</DIGITALASSET>, the object is DIGITALASSET unless
                // InitiatedObjectName is non-empty.
                strObjectName = string.IsNullOrEmpty(Change.InitiatedObjectName) ? objChangeDoc.DocumentElement.Name : Change.InitiatedObjectName;
                // The XPath is relative to the root, so it only finds a direct child named root
                // name plus ID. When none exists, OBJECTID is stored empty and Read gets a null
                // id, which drops that filter.
                XmlNode objID = objChangeDoc.DocumentElement.SelectSingleNode(objChangeDoc.DocumentElement.Name + "ID");

                objRecord.LoadXml("<" + EntityName + "/>");
                Field(objRecord, "OBJECTNAME", strObjectName);
                // Trimmed, so " 42 " is stored as "42", the same text that is filtered on below.
                Field(objRecord, "OBJECTID", objID == null ? "" : objID.InnerText.Trim());
                // Null values become empty elements through Field. TrackAllRelationships is stored
                // as TRUE or FALSE, and ChangeDate uses the sortable "s" pattern
                // yyyy-MM-ddTHH:mm:ss.
                foreach (string[] strField in new string[][] { new string[] { "SOLUTIONNAME", Change.SolutionName }, new string[] { "INITIATEDOBJECTNAME", Change.InitiatedObjectName },
                    new string[] { "INITIATEDTYPE", Change.InitiatedType }, new string[] { "CHANGEBYID", Change.ChangeByID }, new string[] { "CHANGEBYNAME", Change.ChangeByName },
                    new string[] { "CHANGEXMLTYPE", Change.ChangeXMLType }, new string[] { "CONFIGURATIONXMLTYPE", Change.ConfigurationXMLType },
                    new string[] { "RELATIONSHIPNAMES", Change.RelationshipNames }, new string[] { "TRACKALLRELATIONSHIPS", Change.TrackAllRelationships.ToString().ToUpper() },
                    new string[] { "CHANGEDATE", Change.ChangeDate.ToString("s") } })
                {
                    Field(objRecord, strField[0], strField[1]);
                }
                // InnerXml parses the string, so the change's root element is stored as child
                // markup rather than as escaped text.
                Field(objRecord, "CHANGEXML", null).InnerXml = objChangeDoc.DocumentElement.OuterXml;
                if (!string.IsNullOrEmpty(Change.ConfigXML))
                {
                    // ConfigXML must be a well-formed fragment, or InnerXml throws and the catch
                    // reports APPENDCHANGEFAILED.
                    Field(objRecord, "CONFIGXML", null).InnerXml = Change.ConfigXML;
                }

                // The next number of this object: one past the highest stored.
                strErrorXML = objLog.Read(strObjectName, objID == null ? null : objID.InnerText.Trim(), null, null, null, null, "DESC", 1, ref listLast);
                // The number and the insert depend on the read succeeding; a failed read skips
                // both and is reported below.
                if (strErrorXML == null)
                {
                    // The DESC sort with size 1 leaves at most the highest-numbered change in
                    // listLast. If it holds 7, this change gets 8; with no earlier change it gets
                    // 1.
                    Field(objRecord, "SEQUENCENUMBER", (listLast.Count == 0 ? 1 : Convert.ToDecimal(listLast[0].SelectSingleNode("SEQUENCENUMBER").InnerText) + 1).ToString());
                    strErrorXML = objLog.Execute("CREATEDATA", "INPUTXML", objRecord.OuterXml);
                }
                if (strErrorXML != null)
                {
                    // The object manager's error XML is kept as detail inside the BUSINESSEVENTS
                    // error.
                    objError.AppendError("BUSINESSEVENTS_CHANGELOG_CHANGECREATIONFAILED", typeof(ChangeLog).ToString(), "AppendChange", null, strErrorXML);
                    return objError.ErrorCollectionXML;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, such as unparsable change XML, is returned as error XML instead
                // of being thrown to the queue reader.
                objError.AppendError("BUSINESSEVENTS_CHANGELOG_APPENDCHANGEFAILED", typeof(ChangeLog).ToString(), "AppendChange", ex, null);
                return objError.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// The changes of the object (ObjectID, and ObjectName when given; all objects when neither is) in SolutionName, sorted by SEQUENCENUMBER
        /// (SortOrder ASC or DESC), at most MaxResultSize (0: all): InitiatedType narrows them, SequenceRange
        /// ("from,to") limits the numbers and FilterXML (a FILTERLIST of FILTER elements over the change's fields) adds
        /// conditions. Each comes as a BUSINESSEVENTCHANGE element.
        /// </summary>
        public string Read(string ObjectName, string ObjectID, string SolutionName, string InitiatedType, string SequenceRange, string FilterXML,
            string SortOrder, int MaxResultSize, ref List<XmlElement> Changes)
        {
            XmlDocument objSearch = new XmlDocument();
            XmlDocument objResult = new XmlDocument();
            string strResultXML = null;
            string strErrorXML = null;

            // MAXRESULTSIZE is emitted only when the value is greater than zero, so 0 (or less)
            // returns every match. SortOrder is inserted verbatim as the SORTORDER of
            // SEQUENCENUMBER.
            objSearch.LoadXml("<SEARCH><TARGETOBJECT>" + EntityName + "</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>" +
                (MaxResultSize > 0 ? "<MAXRESULTSIZE>" + MaxResultSize + "</MAXRESULTSIZE>" : "") + "<TARGETENTITY><FILTERLIST/><SORTLIST><SORTEXPRESSION><SORTORDER>" + SortOrder +
                "</SORTORDER><COLUMNNAME>SEQUENCENUMBER</COLUMNNAME></SORTEXPRESSION></SORTLIST></TARGETENTITY></SEARCH>");
            XmlNode objFilterList = objSearch.SelectSingleNode("SEARCH/TARGETENTITY/FILTERLIST");
            // Filter skips null or empty values. For example, AppendChange passes only the object
            // name and id, so only those two conditions apply.
            Filter(objFilterList, "OBJECTNAME", "EQUALTO", ObjectName);
            Filter(objFilterList, "OBJECTID", "EQUALTO", ObjectID);
            Filter(objFilterList, "SOLUTIONNAME", "EQUALTO", SolutionName);
            Filter(objFilterList, "INITIATEDTYPE", "EQUALTO", InitiatedType);
            // SequenceRange such as "3,5" becomes one INRANGE condition on the number.
            Filter(objFilterList, "SEQUENCENUMBER", "INRANGE", SequenceRange);
            if (!string.IsNullOrEmpty(FilterXML))
            {
                XmlDocument objFilterDoc = new XmlDocument();
                objFilterDoc.LoadXml(FilterXML);
                // "//FILTER" finds FILTER elements at any depth of FilterXML. Each one is imported
                // with its children into the search document.
                foreach (XmlNode objFilter in objFilterDoc.SelectNodes("//FILTER"))
                {
                    objFilterList.AppendChild(objSearch.ImportNode(objFilter, true));
                }
            }
            // On an error, Changes is left as it was and the error XML is returned.
            strErrorXML = new OMInterface(UserID, Language, TenantName).GetHierarchialData(objSearch.OuterXml, ref strResultXML);
            if (strErrorXML == null)
            {
                objResult.LoadXml(strResultXML);
                Changes = new List<XmlElement>();
                // The collected elements still belong to objResult, so callers can run XPath on
                // them, as AppendChange does for SEQUENCENUMBER.
                foreach (XmlElement objChange in objResult.SelectNodes(EntityName + "COLLECTION/" + EntityName))
                {
                    Changes.Add(objChange);
                }
            }
            return strErrorXML;
        }

        /// <summary>
        /// Runs one ENTITY operation (CREATEDATA with INPUTXML, DELETE with ENTITYID) on the change log.
        /// </summary>
        public string Execute(string MethodName, string ParameterName, string Value)
        {
            OperationQueue objQueue = new OperationQueue(true);
            Operation objOperation = new Operation("ENTITY", MethodName);
            string strQueueXML = null;
            objOperation.AddParameter(ParameterName, Value);
            // A DELETE names its entity type here, while CREATEDATA's INPUTXML names it through
            // its root element.
            if (MethodName == "DELETE")
            {
                objOperation.AddParameter("ENTITYTYPENAME", EntityName);
            }
            objQueue.AddOperation(objOperation);
            strQueueXML = objQueue.Xml;
            // The result is returned as is. AppendChange treats any non-null value as failure.
            return new OMInterface(UserID, Language, TenantName).Execute(ref strQueueXML);
        }

        private static XmlElement Field(XmlDocument Record, string FieldName, string Value)
        {
            // Fields are appended under the root in call order. The element is returned so callers
            // can set InnerXml instead of text.
            XmlElement objField = (XmlElement)Record.DocumentElement.AppendChild(Record.CreateElement(FieldName));
            // InnerText escapes markup characters, and null becomes an empty element.
            objField.InnerText = Value ?? "";
            return objField;
        }

        private static void Filter(XmlNode FilterList, string FieldName, string Operator, string Value)
        {
            // An empty value adds no condition at all, rather than a condition on an empty value.
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }
            // The value is escaped with SecurityElement.Escape before being concatenated.
            // Appending through InnerXml reparses the filters already in the list, and every
            // condition is case-insensitive.
            FilterList.InnerXml += "<FILTER><EXPRESSION>" + FieldName + "</EXPRESSION><OPERATOR>" + Operator + "</OPERATOR><EXPRESSIONVALUE>" +
                SecurityElement.Escape(Value) + "</EXPRESSIONVALUE><ISCASESENSITIVE>FALSE</ISCASESENSITIVE></FILTER>";
        }
    }
}
