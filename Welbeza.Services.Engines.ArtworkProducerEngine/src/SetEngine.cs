/*
 * Creates, updates, deletes and searches SET entities by packing each request into an
 * OperationQueue or a SEARCH XML string and handing it to OMInterface under the caller's user,
 * language and tenant. Each public method creates a new objErrorCommon, writes a start and an end
 * log line, and returns null on success or an error-collection XML string on failure. Results go
 * back through ref or out parameters. CreateSet fills in a missing SETORDER through
 * GetNewSetOrder, which finds the highest order among sets of the same collection. The
 * source-field GetSets overload adds a relationship FILTER and then delegates to the FilterXML
 * overload, which runs the search.
 */
using System;
using System.Xml;

namespace Welbeza.Services.Engines.ArtworkProducerEngine {
    public class SetEngine : ALBaseEngine {

        public SetEngine() {
        }

        /// <summary>
        /// The user, language and tenant kept by the base class are used to build every OMInterface
        /// and log call below.
        /// </summary>
        public SetEngine(ulong UserID, string Language, string TenantName) : base(UserID, Language, TenantName) {
        }
        /// <summary>
        /// Error collector shared by the methods. Most paths replace it before appending, but the
        /// catch blocks append to whatever instance is current at that moment.
        /// </summary>
        private Welbeza.ALErrorCommon objErrorCommon;
        /// <summary>
        /// Holds the error XML built by the most recent catch block. It is passed into AppendError
        /// on the next exception and then overwritten with the new collection XML.
        /// </summary>
        private string ReturnErrorXML;
        /// <summary>
        /// SetXML must be XML whose root is SET. On success it is replaced by the created entity
        /// XML taken from the OM response, and the method returns null.
        /// </summary>
        public string CreateSet(ref string SetXML) {
            OperationQueue objOpQueue = null;
            Operation objOp = null;
            string strQueueXML = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strOMError = null;
            string tempXML = "";
            System.Xml.XmlDocument tmpDoc;
            System.Xml.XmlNode objOrder;
            System.Xml.XmlNode objSetCollID;
            string Id;
            int iNewSetOrder;
            System.Xml.XmlElement objSet;
            System.Xml.XmlElement objNewOrder;
            try {
                tmpDoc = new System.Xml.XmlDocument();
                tmpDoc.LoadXml(SetXML);
                // When the caller already supplied SETORDER, that value is kept and no order
                // lookup is made.
                objOrder = tmpDoc.SelectSingleNode("SET/SETORDER");
                if ((objOrder == null)) {
                    // Without SETORDER a SETCOLLECTION_SET child is required. If it is absent,
                    // reading InnerText throws and the catch block returns the CREATESET_EXCEPTION
                    // error XML.
                    objSetCollID = tmpDoc.SelectSingleNode("SET/SETCOLLECTION_SET");
                    Id = objSetCollID.InnerText;
                    // An empty collection id skips numbering, so the set is created without any
                    // SETORDER element.
                    if ((!string.IsNullOrEmpty(Id))) {
                        strOMError = this.GetNewSetOrder(Id, out iNewSetOrder);
                        // This early return happens before the start log line, but the finally
                        // block still writes the end line.
                        if ((strOMError != null)) {
                            this.objErrorCommon = new Welbeza.ALErrorCommon();
                            objErrorCommon.AppendError("APENGINE_SET_CREATESET_FAILED", this.GetType().ToString(), "CreateSet", null, strOMError);
                            return objErrorCommon.ErrorCollectionXML;
                        }
                        objSet = ((System.Xml.XmlElement)(tmpDoc.SelectSingleNode("SET")));
                        objNewOrder = tmpDoc.CreateElement("SETORDER");
                        objNewOrder.InnerText = iNewSetOrder.ToString();
                        // The new SETORDER is appended as the last child of SET. Example: if the
                        // collection's sets have orders 1, 2 and 5, then <SETORDER>6</SETORDER> is
                        // added. SetXML is rewritten so the create below sends the numbered XML.
                        objSet.AppendChild(objNewOrder);
                        SetXML = tmpDoc.OuterXml;
                    }
                }
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine CreateSet Starts");

                this.objErrorCommon = new Welbeza.ALErrorCommon();

                objOpQueue = new OperationQueue(false);

                tempXML = SetXML;

                //Compose xml for Create Entity operation in OM
                objOp = new Operation("ENTITY", "CREATEDATA");
                objOp.AddParameter("INPUTXML", tempXML);

                objOpQueue.AddOperation(objOp);

                strQueueXML = objOpQueue.Xml;
                objOM = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                // Execute takes the queue XML by ref and, on success, leaves the OM response in
                // strQueueXML for ProcessReturnXML to read the CREATEDATA result from.
                strOMError = objOM.Execute(ref strQueueXML);

                //If Operation is success, no return values.
                if ((strOMError == null)) {
                    // strOMError is still null here, so the method returns null and SetXML now
                    // holds the processed result.
                    SetXML = Convert.ToString(ArtworkProducerEngine.ProcessReturnXML(ref strQueueXML, "CREATEDATA"));
                }
                else {
                    // On failure SetXML keeps the input, including any SETORDER added above.
                    objErrorCommon.AppendError("APENGINE_SET_CREATESET_FAILED", this.GetType().ToString(), "CreateSet", null, strOMError);
                    strOMError = objErrorCommon.ErrorCollectionXML;
                }
                return strOMError;
            } catch (Exception ex) {
                if (objErrorCommon == null) {
                    objErrorCommon = new Welbeza.ALErrorCommon();
                }
                objErrorCommon.AppendError("APENGINE_SET_CREATESET_EXCEPTION", this.GetType().ToString(), "CreateSet", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            } finally {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine CreateSet Ends");
            }
        }

        /// <summary>
        /// Sends SetXML unchanged as the UPDATEDATA input. The ref parameter is never reassigned,
        /// so it reads the same after the call.
        /// </summary>
        public string UpdateSet(ref string SetXML) {
            OperationQueue objOpQueue = null;
            Operation objOp = null;
            string strQueueXML = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strOMError = null;
            try {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine UpdateSet Starts");

                this.objErrorCommon = new Welbeza.ALErrorCommon();

                objOpQueue = new OperationQueue(false);

                objOp = new Operation("ENTITY", "UPDATEDATA");
                objOp.AddParameter("INPUTXML", SetXML);

                objOpQueue.AddOperation(objOp);

                strQueueXML = objOpQueue.Xml;
                objOM = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                strOMError = objOM.Execute(ref strQueueXML);

                // Only a non-null OM error counts as failure. Nothing from the response is read
                // back.
                if ((strOMError != null)) {
                    objErrorCommon.AppendError("APENGINE_SET_UPDATESET_FAILED", this.GetType().ToString(), "UpdateSet", null, strOMError);
                    strOMError = objErrorCommon.ErrorCollectionXML;
                    return strOMError;
                }
                return null;
            } catch (Exception ex) {
                objErrorCommon.AppendError("APENGINE_SET_UPDATESET_EXCEPTION", this.GetType().ToString(), "UpdateSet", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            } finally {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine UpdateSet Ends");
            }
        }

        /// <summary>
        /// SetID is a comma-separated list of ids. Each id becomes its own DELETE operation in one
        /// queue, and the whole queue runs in a single Execute call.
        /// </summary>
        public string DeleteSets(string SetID) {
            OperationQueue objOpq = null;
            string sbFilter = null;
            Welbeza.Framework.OMInterface objOMInterface = null;
            string strOMError = null;
            string[] delSetArg;
            int fnd;
            Operation objOp;
            try {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine DeleteSets Starts");

                this.objErrorCommon = new Welbeza.ALErrorCommon();

                // A null or empty SetID makes no OM call. It returns an error collection with the
                // DELETESETS_EXCEPTION code and no exception attached.
                if (((SetID != null) && (SetID != ""))) {
                    objOpq = new OperationQueue(false);

                    // Segments are not trimmed, so "12, 15" passes " 15" as the second ENTITYID.
                    delSetArg = SetID.Split(',');
                    for (fnd = 0; (fnd <= (delSetArg.Length - 1)); fnd++) {
                        // Processing stops at the first empty segment. "12,,15" deletes only 12,
                        // while "12,15," deletes both. With ",12" nothing is queued, but the empty
                        // queue is still executed.
                        if (((delSetArg[fnd] == null) || (delSetArg[fnd] == ""))) {
                            break;
                        }
                        objOp = new Operation("ENTITY", "DELETE");
                        objOp.AddParameter("ENTITYID", delSetArg[fnd]);
                        objOp.AddParameter("ENTITYTYPENAME", "SET");
                        objOpq.AddOperation(objOp);
                        objOp = null;
                    }

                    sbFilter = objOpq.Xml;
                    objOMInterface = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
                    strOMError = objOMInterface.Execute(ref sbFilter);

                    if ((strOMError == null)) {
                        return null;
                    }
                    objErrorCommon.AppendError("APENGINE_SET_DELETESETS_FAILED", this.GetType().ToString(), "DeleteSets", null, strOMError);
                    strOMError = objErrorCommon.ErrorCollectionXML;
                    return strOMError;
                }
                objErrorCommon.AppendError("APENGINE_SET_DELETESETS_EXCEPTION", this.GetType().ToString(), "DeleteSets", null, null);
                strOMError = objErrorCommon.ErrorCollectionXML;
                return strOMError;
            } catch (Exception ex) {
                objErrorCommon.AppendError("APENGINE_SET_DELETESETSFAILED", this.GetType().ToString(), "DeleteSets", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            } finally {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine DeleteSets Ends");
            }
        }

        /// <summary>
        /// Finds sets related to one source record. Passing 0 for SourceFieldValue, or an empty
        /// name or relationship, leaves FilterXML as the only filter.
        /// </summary>
        public string GetSets(string SourceFieldName, ulong SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string SetXML) {
            System.Text.StringBuilder sbFilter = null;
            string strOMError = null;
            try {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine GetSets Starts");

                this.objErrorCommon = new Welbeza.ALErrorCommon();

                sbFilter = new System.Text.StringBuilder();

                if (((FilterXML != null) && (FilterXML != ""))) {
                    // FilterXML is inserted unescaped into the FILTERLIST built by the other
                    // overload, so it must already be well-formed filter markup.
                    sbFilter.Append(FilterXML);
                }

                // All three values are needed to add the relationship filter. Otherwise it is
                // silently left out.
                if (!string.IsNullOrEmpty(SourceFieldName) && SourceFieldValue > 0 && !string.IsNullOrEmpty(RelationshipName)) {
                    // Names are escaped because they go into element text, while the numeric value
                    // needs no escaping. Example: "SETCOLLECTIONID", 42 and "SETCOLLECTION_SET"
                    // give a FILTER on SETCOLLECTIONID = 42 with navigation path
                    // SET.SETCOLLECTION_SET.
                    sbFilter.Append("<FILTER><FIELDNAME>" + System.Security.SecurityElement.Escape(SourceFieldName) + "</FIELDNAME>");
                    sbFilter.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    sbFilter.Append("<FIELDVALUE>" + Convert.ToString(SourceFieldValue) + "</FIELDVALUE>");
                    sbFilter.Append("<NAVIGATIONPATH>SET." + System.Security.SecurityElement.Escape(RelationshipName) + "</NAVIGATIONPATH>");
                    sbFilter.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER>");
                }

                // The inner overload logs, builds its own error collection and clears SetXML on
                // failure. That error XML is then wrapped again here in a second GETSETS_FAILED
                // entry.
                strOMError = GetSets(sbFilter.ToString(), FieldCollectionXML, out SetXML);
                if ((strOMError != null)) {
                    SetXML = "";
                    objErrorCommon.AppendError("APENGINE_SET_GETSETS_FAILED", this.GetType().ToString(), "GetSets", null, strOMError);
                    strOMError = objErrorCommon.ErrorCollectionXML;
                    return strOMError;
                }
                return null;
            } catch (Exception ex) {
                SetXML = "";
                objErrorCommon.AppendError("APENGINE_SET_GETSETS_EXCEPTION", this.GetType().ToString(), "GetSets", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            } finally {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine GetSets Ends");
            }
        }

        /// <summary>
        /// Builds a SEARCH over SET entities sorted ascending by SETORDER, with FilterXML placed
        /// inside FILTERLIST, and returns the raw search result through SetXML.
        /// </summary>
        public string GetSets(string FilterXML, string FieldCollectionXML, out string SetXML) {
            System.Text.StringBuilder sbFilter = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strSearchXML = null;
            string strOMError = null;
            try {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine GetSets Starts");

                this.objErrorCommon = new Welbeza.ALErrorCommon();

                sbFilter = new System.Text.StringBuilder();

                sbFilter.Append("<SEARCH>");
                sbFilter.Append("<TARGETOBJECT>SET</TARGETOBJECT>");
                sbFilter.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                sbFilter.Append("<SORTCOLUMN>SETORDER</SORTCOLUMN>");
                sbFilter.Append("<SORTORDER>ASC</SORTORDER>");
                sbFilter.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbFilter.Append("<SEARCHALLFACETS>False</SEARCHALLFACETS>");
                // With no FilterXML the FILTERLIST stays empty, so the search is limited only by
                // what GetData applies.
                sbFilter.Append("<FILTERLIST>");

                if (((FilterXML != null) && (FilterXML != ""))) {
                    sbFilter.Append(FilterXML);
                }

                sbFilter.Append("</FILTERLIST>");
                sbFilter.Append("</SEARCH>");

                objOM = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);

                // An empty FieldCollectionXML is passed as null, exactly like a null one.
                if (((FieldCollectionXML != null) && (FieldCollectionXML != ""))) {
                    strOMError = objOM.GetData(sbFilter.ToString(), FieldCollectionXML, ref strSearchXML);
                }
                else {
                    strOMError = objOM.GetData(sbFilter.ToString(), null, ref strSearchXML);
                }

                if ((strOMError != null)) {
                    SetXML = "";
                    objErrorCommon.AppendError("APENGINE_SET_GETSETS_FAILED", this.GetType().ToString(), "GetSets", null, strOMError);
                    strOMError = objErrorCommon.ErrorCollectionXML;
                    return strOMError;
                }

                // SetXML is assigned only after GetData succeeds. Every failure path sets it to an
                // empty string.
                SetXML = strSearchXML;
                return null;
            } catch (Exception ex) {
                SetXML = "";
                objErrorCommon.AppendError("APENGINE_SET_GETSETS_EXCEPTION", this.GetType().ToString(), "GetSets", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            } finally {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "Set.cs", Convert.ToString(base.SessionID), "Engine GetSets Ends");
            }
        }
        /// <summary>
        /// Returns the OM error string, or null once iNewSetOrder is set. On error iNewSetOrder
        /// stays 0. There is no try block here, so exceptions reach CreateSet's catch.
        /// </summary>
        private string GetNewSetOrder(string SetCollID, out int iNewSetOrder) {
            iNewSetOrder = 0;
            System.Text.StringBuilder sbSearch = new System.Text.StringBuilder();
            string searchResultXML = null;

            // The collection id is escaped because it is formatted into element text. The search
            // asks only for SETORDER on sets linked through SETCOLLECTION_SET.
            sbSearch.AppendFormat(@" <SEARCH>
                                            <TARGETOBJECT>SET</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE> 
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>SETCOLLECTIONID</EXPRESSION>
                                                         <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>SETCOLLECTION_SET</RELATIONSHIPNAME>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>SETORDER</FIELDNAME>
                                                        <ALIAS>SETORDER</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                             </TARGETENTITY>
                                          </SEARCH>", System.Security.SecurityElement.Escape(SetCollID));


            Welbeza.Framework.OMInterface objOM = new Welbeza.Framework.OMInterface(base.UserID, base.Language, base.TenantName);
            // The hierarchical result is expected to nest SET elements under SETCOLLECTION, which
            // the XPath below relies on.
            string strError = objOM.GetHierarchialData(sbSearch.ToString(), ref searchResultXML);
            if (strError != null) {
                return strError;
            }

            // searchResultXML must be well-formed. Otherwise XPathDocument throws and CreateSet
            // reports an exception.
            System.Xml.XPath.XPathDocument doc = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(searchResultXML));
            System.Xml.XPath.XPathExpression expr = System.Xml.XPath.XPathExpression.Compile("SETCOLLECTION/SET");
            // The sort is numeric and descending, so the first selected node has the highest
            // order. A text sort would rank "9" above "10". Example: orders 2, 10 and 9 sort to
            // 10, 9, 2, so 10 is picked and the new order is 11.
            expr.AddSort("SETORDER/text()", System.Xml.XPath.XmlSortOrder.Descending, System.Xml.XPath.XmlCaseOrder.None, Welbeza.ALCommon.GetCurrentCulture(), System.Xml.XPath.XmlDataType.Number);
            System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator().SelectSingleNode(expr);

            if ((nav != null)) {
                int Order;
                // If the top set's SETORDER is not an integer, for example empty, it counts as 0
                // and the new order becomes 1.
                if ((!int.TryParse(nav.SelectSingleNode("SETORDER").InnerXml, out Order))) {
                    Order = 0;
                }
                iNewSetOrder = (Order + 1);
            }
            else {
                // A collection with no sets yet starts numbering at 1.
                iNewSetOrder = 1;
            }
            return null;
        }
    }
}
