/*
 * Moves process data-field values between the records that store them and the ParameterMap objects
 * that carry them, using OMInterface searches and update queues. Callers group the fields of each
 * record in an EntityFacetCollection. GetDataFieldValues sends one search per record and fills
 * each map's ParameterValue, and UpdateProcessDataFields turns such a list back into one queue of
 * UPDATEDATA operations. The static helpers compare DataType or Type without regard to case and
 * decide whether a field is read and written as plain text, XML parts, binder files or
 * related-object ids, so the read and write formats match. The data methods report failure by
 * returning error XML, with null meaning success.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Process data fields: reading and writing the records that the data fields of a process (RELEVANTDATAFIELDS)
    /// are stored on, for the data transfer between a process and its subflows and web-service activities.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Reads a subflow activity with its actual parameters, the data fields of the process it belongs to
        /// (PROCESS_ACTIVITY) and the formal parameters, data fields and workflow subcategory of the process it
        /// starts (SUBFLOWACTIVITY), as ACTIVITYCOLLECTION/ACTIVITY. Null on success; the error XML otherwise.
        /// </summary>
        private string GetFormalParametersAndActualParametersForSubflow(string SubflowActivityID, out string OutputXML)
        {
            StringBuilder inputXML = null;
            OMInterface objOMInterface = null;
            string returnXml = null;
            StringDictionary parameterDictionary = null;
            ALEngineError objALError = null;

            OutputXML = null;
            inputXML = new StringBuilder(1000);
            inputXML.Append("<SEARCH><TARGETOBJECT>ACTIVITY</TARGETOBJECT><TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
            inputXML.Append("<SEARCHALLFACETS>FALSE</SEARCHALLFACETS><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
            inputXML.Append("<TARGETENTITY><PRIVILEGENAME>READ</PRIVILEGENAME>");
            inputXML.Append("<SELECTLIST><EXPRESSION><FIELDNAME>ACTIVITYID</FIELDNAME><ALIAS>ACTIVITYID</ALIAS></EXPRESSION></SELECTLIST>");
            inputXML.Append("<FILTERLIST><FILTER><EXPRESSION>ACTIVITYID</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>");
            // The id is escaped so that characters such as < or & in it cannot break the request
            // XML.
            inputXML.Append(SecurityElement.Escape(SubflowActivityID));
            inputXML.Append("</EXPRESSIONVALUE><ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>1</FILTERID></FILTER></FILTERLIST>");
            // Nested RELATIONSHIP elements chain: the inner PROCESS_INFORMATION is followed from
            // the process reached through PROCESS_ACTIVITY, not from the activity itself, and
            // likewise under SUBFLOWACTIVITY.
            inputXML.Append("<RELATIONSHIP NAME='ACTIVITY_INFORMATION'><SELECTLIST>");
            inputXML.Append("<EXPRESSION><FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME><ALIAS>ACTIVITYINFORMATIONID</ALIAS></EXPRESSION>");
            inputXML.Append("<EXPRESSION><FIELDNAME>ACTUALPARAMETERS</FIELDNAME><ALIAS>ACTUALPARAMETERS</ALIAS></EXPRESSION>");
            inputXML.Append("</SELECTLIST></RELATIONSHIP>");
            inputXML.Append("<RELATIONSHIP NAME='PROCESS_ACTIVITY'><SELECTLIST>");
            inputXML.Append("<EXPRESSION><FIELDNAME>WORKFLOWPROCESSID</FIELDNAME><ALIAS>WORKFLOWPROCESSID</ALIAS></EXPRESSION></SELECTLIST>");
            inputXML.Append("<RELATIONSHIP NAME='PROCESS_INFORMATION'><SELECTLIST>");
            inputXML.Append("<EXPRESSION><FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME><ALIAS>WORKFLOWPROCESSINFOID</ALIAS></EXPRESSION>");
            inputXML.Append("<EXPRESSION><FIELDNAME>RELEVANTDATAFIELDS</FIELDNAME><ALIAS>RELEVANTDATAFIELDS</ALIAS></EXPRESSION>");
            inputXML.Append("</SELECTLIST></RELATIONSHIP></RELATIONSHIP>");
            inputXML.Append("<RELATIONSHIP NAME='SUBFLOWACTIVITY'><SELECTLIST>");
            inputXML.Append("<EXPRESSION><FIELDNAME>WORKFLOWPROCESSID</FIELDNAME><ALIAS>WORKFLOWPROCESSID</ALIAS></EXPRESSION></SELECTLIST>");
            inputXML.Append("<RELATIONSHIP NAME='PROCESS_INFORMATION'><SELECTLIST>");
            inputXML.Append("<EXPRESSION><FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME><ALIAS>WORKFLOWPROCESSINFOID</ALIAS></EXPRESSION>");
            inputXML.Append("<EXPRESSION><FIELDNAME>FORMALPARAMETERS</FIELDNAME><ALIAS>FORMALPARAMETERS</ALIAS></EXPRESSION>");
            inputXML.Append("<EXPRESSION><FIELDNAME>RELEVANTDATAFIELDS</FIELDNAME><ALIAS>RELEVANTDATAFIELDS</ALIAS></EXPRESSION>");
            inputXML.Append("</SELECTLIST></RELATIONSHIP>");
            inputXML.Append("<RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'><SELECTLIST>");
            inputXML.Append("<EXPRESSION><FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME><ALIAS>WORKFLOWSUBCATEGORY</ALIAS></EXPRESSION>");
            inputXML.Append("</SELECTLIST></RELATIONSHIP></RELATIONSHIP>");
            inputXML.Append("</TARGETENTITY></SEARCH>");

            objOMInterface = new OMInterface(UserID, CurrentLanguage, TenantName);
            // OutputXML is filled through ref, and a non-empty return string is the engine's
            // error.
            returnXml = objOMInterface.GetHierarchialData(inputXML.ToString(), ref OutputXML);

            // On failure the output is cleared so the caller never sees a partial result. The
            // engine's error is wrapped as ACTIVITY_READ_FAILED together with the activity id and
            // the full request, for diagnosis.
            if (!string.IsNullOrEmpty(returnXml))
            {
                OutputXML = null;
                parameterDictionary = new StringDictionary();
                parameterDictionary.Add("ACTIVITYID", SubflowActivityID);
                parameterDictionary.Add("INPUTXML", inputXML.ToString());
                parameterDictionary.Add("MOREINFO", "Error in GetHierarchialData().");
                objALError = new ALEngineError();
                objALError.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(), "GetFormalParametersAndActualParametersForSubflow()", null, parameterDictionary, null, returnXml);
                returnXml = objALError.ErrorCollectionXML;
            }

            return returnXml;
        }

        /// <summary>
        /// Fills ParameterValue of every data field in the list from the record it is stored on: a field's value
        /// (its inner XML when it has parts, such as a date), a BINDER field's FILE elements, a field relating to
        /// another type (TypeName) the ids of the related objects joined with ',', and a field of a related record
        /// (RelationshipName without TypeName) that record's value. Null on success; the error XML otherwise.
        /// </summary>
        private string GetDataFieldValues(ref List<EntityFacetCollection> EntityFacetList)
        {
            StringBuilder sbSearch = null;
            OMInterface objOM = null;
            string strError = null;
            string strOutputXML = null;
            string strRelationshipName = null;
            List<string> listRelationships = null;
            XmlDocument xmlResult = null;
            XmlNode xnRecord = null;
            XmlNode xnValue = null;
            StringBuilder sbValue = null;
            StringDictionary sdInfo = null;
            ALEngineError objALError = null;

            try
            {
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Start GetDataFieldValues() function.");
                objOM = new OMInterface(UserID, CurrentLanguage, TenantName);
                // There is one search per record. A failure on any record returns at once, leaving
                // the values already set for earlier records in place.
                foreach (EntityFacetCollection objEF in EntityFacetList)
                {
                    sbSearch = new StringBuilder(500);
                    // The target is a FACET only when Type says FACET, in any case. Any other
                    // Type, including null, searches an ENTITY.
                    sbSearch.AppendFormat("<SEARCH><TARGETOBJECT>{0}</TARGETOBJECT><TARGETOBJECTTYPE>{1}</TARGETOBJECTTYPE>", SecurityElement.Escape(objEF.TypeName), IsFacet(objEF) ? "FACET" : "ENTITY");
                    sbSearch.Append("<SEARCHALLFACETS>FALSE</SEARCHALLFACETS><AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED><TARGETENTITY><PRIVILEGENAME>READ</PRIVILEGENAME><SELECTLIST>");
                    sbSearch.AppendFormat("<EXPRESSION><FIELDNAME>{0}</FIELDNAME><ALIAS>{0}</ALIAS></EXPRESSION>", SecurityElement.Escape(objEF.PrimaryKeyName));
                    foreach (ParameterMap objPM in objEF.ParameterMapList)
                    {
                        // Only fields stored directly on the record go in this select list. Fields
                        // read through a relationship are requested by the RELATIONSHIP elements
                        // added below.
                        if (string.IsNullOrEmpty(objPM.TypeName) && string.IsNullOrEmpty(objPM.RelationshipName))
                        {
                            // Binder fields carry FileRequired='YES' so that their files come
                            // back. They are read later from the record's FILESYSTEM element, not
                            // from an element of their own name.
                            sbSearch.AppendFormat("<EXPRESSION><FIELDNAME{1}>{0}</FIELDNAME><ALIAS>{0}</ALIAS></EXPRESSION>", SecurityElement.Escape(objPM.ParameterName), IsBinder(objPM) ? " FileRequired='YES'" : "");
                        }
                    }
                    sbSearch.Append("</SELECTLIST><FILTERLIST><FILTER>");
                    sbSearch.AppendFormat("<EXPRESSION>{0}</EXPRESSION><OPERATOR>EQUALTO</OPERATOR><EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>", SecurityElement.Escape(objEF.PrimaryKeyName), SecurityElement.Escape(objEF.PrimaryKeyValue));
                    sbSearch.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE><FILTERID>1</FILTERID></FILTER></FILTERLIST>");
                    // The list is reset for each record so that deduplication does not carry over
                    // from one record's search to the next.
                    listRelationships = new List<string>();
                    foreach (ParameterMap objPM in objEF.ParameterMapList)
                    {
                        // One RELATIONSHIP per relationship, however many fields read through it.
                        strRelationshipName = string.IsNullOrEmpty(objPM.TypeName) ? objPM.RelationshipName : RelationshipOf(objPM);
                        // For example, fields CITY and ZIP that both have RelationshipName ADDRESS
                        // produce a single RELATIONSHIP NAME='ADDRESS', and the second one is
                        // skipped here. A field with neither TypeName nor RelationshipName gives
                        // an empty name and adds nothing.
                        if (string.IsNullOrEmpty(strRelationshipName) || listRelationships.Contains(strRelationshipName))
                        {
                            continue;
                        }
                        listRelationships.Add(strRelationshipName);
                        // A related-type relationship needs only the related objects' primary
                        // keys, which later become the comma-joined value.
                        if (!string.IsNullOrEmpty(objPM.TypeName))
                        {
                            sbSearch.AppendFormat("<RELATIONSHIP NAME='{0}'><SELECTLIST><EXPRESSION><FIELDNAME>{1}</FIELDNAME><ALIAS>{1}</ALIAS></EXPRESSION></SELECTLIST></RELATIONSHIP>",
                                SecurityElement.Escape(strRelationshipName), SecurityElement.Escape(objPM.TypePrimaryKeyName));
                        }
                        else
                        {
                            // The related record's fields (all of them: several data fields may read it).
                            sbSearch.AppendFormat("<RELATIONSHIP NAME='{0}'/>", SecurityElement.Escape(strRelationshipName));
                        }
                    }
                    sbSearch.Append("</TARGETENTITY></SEARCH>");

                    // Cleared before each call so a failed call cannot leave the previous record's
                    // result behind.
                    strOutputXML = null;
                    strError = objOM.GetHierarchialData(sbSearch.ToString(), ref strOutputXML);
                    // Any non-null return counts as failure, including an empty string.
                    if (strError != null)
                    {
                        sdInfo = new StringDictionary();
                        sdInfo.Add("INPUTXML", sbSearch.ToString());
                        sdInfo.Add("MOREINFO", "Error in GetHierarchialData(), while reading data field values.");
                        objALError = new ALEngineError();
                        objALError.AppendError("GET_DATAFIELDS_FAILED", this.GetType().ToString(), "GetDataFieldValues()", null, sdInfo, null, strError);
                        return objALError.ErrorCollectionXML;
                    }

                    xmlResult = new XmlDocument();
                    xmlResult.LoadXml(strOutputXML);
                    // The result is expected as TYPECOLLECTION/TYPE, for example
                    // CUSTOMERCOLLECTION/CUSTOMER for TypeName CUSTOMER. Only the first record is
                    // read.
                    xnRecord = xmlResult.SelectSingleNode(objEF.TypeName + "COLLECTION/" + objEF.TypeName);
                    // A missing record is reported as an error with its key name and value, rather
                    // than leaving the fields' values untouched.
                    if (xnRecord == null)
                    {
                        sdInfo = new StringDictionary();
                        sdInfo.Add(objEF.PrimaryKeyName, objEF.PrimaryKeyValue);
                        sdInfo.Add("MOREINFO", "The record holding the data fields does not exist.");
                        objALError = new ALEngineError();
                        objALError.AppendError("GET_DATAFIELDS_FAILED", this.GetType().ToString(), "GetDataFieldValues()", null, sdInfo, null, (string)null);
                        return objALError.ErrorCollectionXML;
                    }

                    foreach (ParameterMap objPM in objEF.ParameterMapList)
                    {
                        if (!string.IsNullOrEmpty(objPM.TypeName))
                        {
                            sbValue = new StringBuilder();
                            // The path uses RelationshipOf, so a related-type field without a
                            // RelationshipName is read under the element named after the field.
                            // For example, related keys 12 and 15 give "12,15", and no related
                            // objects give an empty string, not null.
                            foreach (XmlNode xnID in xnRecord.SelectNodes(RelationshipOf(objPM) + "/" + objPM.TypeName + "/" + objPM.TypePrimaryKeyName))
                            {
                                sbValue.Append(sbValue.Length > 0 ? "," : "").Append(xnID.InnerText);
                            }
                            objPM.ParameterValue = sbValue.ToString();
                        }
                        else if (IsBinder(objPM))
                        {
                            sbValue = new StringBuilder();
                            // The files of all binder fields arrive in one FILESYSTEM element and
                            // are told apart by FIELDNAME. The value is the FILE elements
                            // concatenated with no single root, which UpdateProcessDataFields
                            // wraps again.
                            foreach (XmlNode xnFile in xnRecord.SelectNodes("FILESYSTEM/FILE[FIELDNAME='" + objPM.ParameterName + "']"))
                            {
                                sbValue.Append(xnFile.OuterXml);
                            }
                            objPM.ParameterValue = sbValue.ToString();
                        }
                        else
                        {
                            xnValue = string.IsNullOrEmpty(objPM.RelationshipName) ? xnRecord.SelectSingleNode(objPM.ParameterName) :
                                xnRecord.SelectSingleNode(objPM.RelationshipName + "/*/" + objPM.ParameterName);
                            // A value with child elements, such as a date stored as parts, keeps
                            // its markup so that IsXmlValue can write it back unescaped. A plain
                            // value gives its text. A missing element gives null, which
                            // UpdateProcessDataFields then skips.
                            objPM.ParameterValue = xnValue == null ? null : (xnValue.SelectSingleNode("*") != null ? xnValue.InnerXml : xnValue.InnerText);
                        }
                    }
                }
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "End GetDataFieldValues() function.");
                return null;
            }
            catch (Exception ex)
            {
                // Exceptions, such as malformed result XML, are also written to the exception log.
                // The engine errors above are only returned.
                objALError = new ALEngineError();
                objALError.AppendError("GET_DATAFIELDS_FAILED", this.GetType().ToString(), "GetDataFieldValues()", ex, (string)null);
                strError = objALError.ErrorCollectionXML;
                ExceptionTracing.LogError(TenantName, strError);
                return strError;
            }
        }

        /// <summary>
        /// Writes the data field values of the list into the records they are stored on, one UPDATEDATA per
        /// record in one transaction: a field as its value (a DATETIME or XML value as XML), a BINDER field's FILE
        /// elements as copies, a field relating to another type as associations with the listed ids. Status is the
        /// state of the process the values are written for. Null on success; the error XML otherwise.
        /// </summary>
        private string UpdateProcessDataFields(string Status, List<EntityFacetCollection> EntityFacetList)
        {
            OperationQueue objQueue = null;
            Operation objOperation = null;
            OMInterface objOM = null;
            StringBuilder sbRecord = null;
            StringBuilder sbFiles = null;
            XmlDocument xmlFiles = null;
            string strQueueXML = null;
            string strError = null;
            ALEngineError objALError = null;

            try
            {
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Start UpdateProcessDataFields() function, process status " + Status + ".");
                // The operations for all records are queued first and run together in a single
                // Execute call below, so nothing is written until every record has been built.
                objQueue = new OperationQueue(true);
                foreach (EntityFacetCollection objEF in EntityFacetList)
                {
                    sbRecord = new StringBuilder(200);
                    sbFiles = new StringBuilder();
                    // The record element opens with its primary key, which identifies the record
                    // to update. This first-child layout is also what executeFacetCache reads its
                    // cache key from.
                    sbRecord.AppendFormat("<{0}><{1}>{2}</{1}>", objEF.TypeName, objEF.PrimaryKeyName, SecurityElement.Escape(objEF.PrimaryKeyValue));
                    foreach (ParameterMap objPM in objEF.ParameterMapList)
                    {
                        // Null means the value was not read or had no element, so the stored value
                        // is left as it is. An empty string, by contrast, is written and clears
                        // the field.
                        if (objPM.ParameterValue == null)
                        {
                            continue;
                        }
                        if (!string.IsNullOrEmpty(objPM.TypeName))
                        {
                            sbRecord.AppendFormat("<{0}>", RelationshipOf(objPM));
                            // For example, "12, ,15" with TypePrimaryKeyName CUSTOMERID writes
                            // CUSTOMERID elements for 12 and 15 inside the relationship element,
                            // and the blank entry is dropped. An empty value writes an empty
                            // relationship element.
                            foreach (string strID in objPM.ParameterValue.Split(','))
                            {
                                if (strID.Trim() != "")
                                {
                                    sbRecord.AppendFormat("<{0}>{1}</{0}>", objPM.TypePrimaryKeyName, SecurityElement.Escape(strID.Trim()));
                                }
                            }
                            sbRecord.AppendFormat("</{0}>", RelationshipOf(objPM));
                        }
                        else if (IsBinder(objPM))
                        {
                            // The files are copied: the FILE elements lose the ids of the record they were read from.
                            xmlFiles = new XmlDocument();
                            // The wrapper gives the concatenated FILE elements a single root so
                            // they parse as one document. A malformed value throws and ends in the
                            // catch below.
                            xmlFiles.LoadXml("<FILESYSTEM>" + objPM.ParameterValue + "</FILESYSTEM>");
                            // Only FILEID and OBJECTID directly under a FILE are removed. Other
                            // FILE children, such as FIELDNAME, stay, so each file still belongs
                            // to its field.
                            foreach (XmlNode xnID in xmlFiles.SelectNodes("FILESYSTEM/FILE/FILEID | FILESYSTEM/FILE/OBJECTID"))
                            {
                                xnID.ParentNode.RemoveChild(xnID);
                            }
                            sbFiles.Append(xmlFiles.DocumentElement.InnerXml);
                        }
                        else
                        {
                            // DATETIME and XML values are written unescaped because they hold
                            // element parts, as read with InnerXml. Any other value is escaped as
                            // text.
                            sbRecord.AppendFormat("<{0}>{1}</{0}>", objPM.ParameterName, IsXmlValue(objPM) ? objPM.ParameterValue : SecurityElement.Escape(objPM.ParameterValue));
                        }
                    }
                    // The files of all binder fields of the record share one FILESYSTEM element,
                    // placed after the other fields. No FILESYSTEM element is written when no
                    // binder had files.
                    if (sbFiles.Length > 0)
                    {
                        sbRecord.Append("<FILESYSTEM>").Append(sbFiles.ToString()).Append("</FILESYSTEM>");
                    }
                    sbRecord.AppendFormat("</{0}>", objEF.TypeName);

                    // The operation kind follows IsFacet just as the search did, so a record is
                    // updated as the same kind it was read as.
                    objOperation = new Operation(IsFacet(objEF) ? "FACET" : "ENTITY", "UPDATEDATA");
                    objOperation.AddParameter("INPUTXML", sbRecord.ToString());
                    objQueue.AddOperation(objOperation);
                }

                strQueueXML = objQueue.Xml;
                objOM = new OMInterface(UserID, CurrentLanguage, TenantName);
                strError = objOM.Execute(ref strQueueXML);
                // Errors from Execute are wrapped as UPDATE_DATAFIELDS_FAILED and returned without
                // being logged. Exceptions thrown while building the queue are also logged, below.
                if (!string.IsNullOrEmpty(strError))
                {
                    objALError = new ALEngineError();
                    objALError.AppendError("UPDATE_DATAFIELDS_FAILED", this.GetType().ToString(), "UpdateProcessDataFields()", null, strError);
                    return objALError.ErrorCollectionXML;
                }
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "End UpdateProcessDataFields() function.");
                return null;
            }
            catch (Exception ex)
            {
                objALError = new ALEngineError();
                objALError.AppendError("UPDATE_DATAFIELDS_FAILED", this.GetType().ToString(), "UpdateProcessDataFields()", ex, (string)null);
                strError = objALError.ErrorCollectionXML;
                ExceptionTracing.LogError(TenantName, strError);
                return strError;
            }
        }

        /// <summary>
        /// Sets PrimaryKeyValue on each navigation-path node of the list (a record under a RELATION node) from the
        /// instance XML: the key of the record found under the same relationship and record name below InstanceNode,
        /// then the same for the nodes below it. A node with no such record keeps its value.
        /// </summary>
        private void UpdateChildNodePrimaryKeys(XmlNodeList ChildNodeCollection, ref XmlNode InstanceNode)
        {
            XmlNode xnInstanceChild = null;
            XmlNode xnKey = null;

            foreach (XmlNode ChildNode in ChildNodeCollection)
            {
                // ChildNode's parent is the RELATION node, so the path is relationship/record. For
                // example, a CUSTOMER node under an ORDER_CUSTOMER relation looks for
                // ORDER_CUSTOMER/CUSTOMER below InstanceNode, and only the first match is used.
                xnInstanceChild = InstanceNode.SelectSingleNode(ChildNode.ParentNode.Name + "/" + ChildNode.Name);
                if (xnInstanceChild != null)
                {
                    // The PrimaryKeyName attribute names the key element inside the instance
                    // record. When that element is absent, the node's existing PrimaryKeyValue
                    // stays.
                    xnKey = xnInstanceChild.SelectSingleNode(((XmlElement)ChildNode).GetAttribute("PrimaryKeyName"));
                    if (xnKey != null)
                    {
                        ((XmlElement)ChildNode).SetAttribute("PrimaryKeyValue", xnKey.InnerText);
                    }
                    // The recursion takes the record nodes that have a PrimaryKeyName under this
                    // node's RELATION children and matches them against the instance record just
                    // found. When no instance record matches, the whole subtree below is left
                    // unchanged.
                    UpdateChildNodePrimaryKeys(ChildNode.SelectNodes("child::node()[@Type='RELATION']/child::node()[@PrimaryKeyName]"), ref xnInstanceChild);
                }
            }
        }

        /// <summary>
        /// Runs a facet update queue and then drops the cached copies of the facets it changed (cache items named
        /// FACETNAME_ID), so that no stale copy is read afterwards. Null on success; the error XML otherwise.
        /// </summary>
        private string executeFacetCache(OMInterface OMObject, string QueueXML, string strUserID)
        {
            string strError = null;
            XmlDocument xmlQueue = null;

            // QueueXML is passed by ref, so the cache keys are read from whatever XML Execute
            // leaves in it.
            strError = OMObject.Execute(ref QueueXML);
            // Cache items are removed only when Execute returns null. On any error the cache is
            // left as it is and the error is returned.
            if (strError == null)
            {
                xmlQueue = new XmlDocument();
                xmlQueue.LoadXml(QueueXML);
                foreach (XmlNode xnFacet in xmlQueue.SelectNodes("INPUTXML/OPERATION/PARAM[@Name='INPUTXML']/*"))
                {
                    if (xnFacet.FirstChild != null)
                    {
                        // The key is the element name plus the trimmed text of its first child,
                        // taken as the primary key, so an ADDRESS element whose first child holds
                        // " 42 " removes ADDRESS_42. An element with no children removes nothing.
                        CacheManager.RemoveCacheItem(xnFacet.Name + "_" + xnFacet.FirstChild.InnerText.Trim());
                    }
                }
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "executeFacetCache(): facets updated for user " + strUserID + ".");
            }
            return strError;
        }

        private static bool IsFacet(EntityFacetCollection EntityFacet)
        {
            // A null Type compares as not equal, so it counts as an entity.
            return string.Compare(EntityFacet.Type, "FACET", true) == 0;
        }

        private static bool IsBinder(ParameterMap DataField)
        {
            return string.Compare(DataField.DataType, "BINDER", true) == 0;
        }

        private static bool IsXmlValue(ParameterMap DataField)
        {
            // DATETIME and XML values are written raw, so they must already be well-formed XML
            // fragments for the update request to parse.
            return string.Compare(DataField.DataType, "DATETIME", true) == 0 || string.Compare(DataField.DataType, "XML", true) == 0;
        }

        // The relationship of a field that relates to another type: its RelationshipName, else the field's name.
        private static string RelationshipOf(ParameterMap DataField)
        {
            return string.IsNullOrEmpty(DataField.RelationshipName) ? DataField.ParameterName : DataField.RelationshipName;
        }
    }
}
