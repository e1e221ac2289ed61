/*
 * Manages element groups, which hold ordered text and graphic elements, by composing XML search,
 * field-collection and update documents and sending them to the framework's OMInterface. Reads go
 * through GetData or GetHierarchialData, and writes go through an OperationQueue run by Execute.
 * Every public method returns null on success or an error collection XML string. The move and
 * delete operations chain the read methods, the TextElementEngine and GraphicElementEngine
 * lookups, UpdateElementGroup and ArtworkProducerEngine.ObjectReordering to keep display and group
 * orders contiguous. Each method replaces the shared objErrorCommon field, so nested calls on one
 * instance share error state.
 */
using System;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Text;
using Welbeza.Framework;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// UserID, Language, TenantName and SessionID come from ALBaseEngine. Every call builds its own
    /// OMInterface, WelbezaSearch or sibling engine from the first three, and SessionID only tags
    /// the log lines.
    /// </summary>
    public class ElementGroupEngine : ALBaseEngine
    {
        /// <summary>
        /// Error collector for the current call. Each public method assigns a fresh instance at its
        /// start. When one method calls another on the same instance, the callee's collector
        /// replaces the caller's, so the caller's later AppendError lands in a collection that
        /// already holds the inner error entry. The returned string therefore lists the inner
        /// failure followed by the outer one.
        /// </summary>
        private ALErrorCommon objErrorCommon;
        /// <summary>
        /// Holds the last error collection XML produced in any catch block of this instance. Each
        /// catch passes the field's current value to AppendError as the detail argument before
        /// overwriting it. A second exception on the same instance therefore carries the text of
        /// the first one.
        /// </summary>
        string ReturnErrorXML;

        #region Constructors
        /// <summary>
        /// Binds the engine to a user, language and tenant through ALBaseEngine. These three values
        /// are handed on to every OMInterface, WelbezaSearch and sibling engine the methods create.
        /// </summary>
        public ElementGroupEngine(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        { }

        /// <summary>
        /// Leaves user, language and tenant as ALBaseEngine's parameterless constructor sets them.
        /// The methods still pass those values on to every OMInterface they create.
        /// </summary>
        public ElementGroupEngine()
        {
        }

        #endregion Constructors


        #region Interface methods


        /// <summary>
        /// This method is used to Create a new Element Group.
        /// </summary>
        /// <param name="ElementGroupXML">XML which has ElementGroup details to be created</param>
        /// <returns>null in case of success</returns>
        public string CreateElementGroup(ref string ElementGroupXML)
        {
            OperationQueue oQueue = null;
            Operation oOperation = null;
            string strReturnXML = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strOMResult = null;

            try
            {
                // The matching end entry is written in the finally block. It is logged on success,
                // on the error return and after an exception alike, so every start entry has its
                // end entry.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine CreateElementGroup Starts");
                // A new collector per call keeps errors from an earlier call on this instance out
                // of this call's result.
                this.objErrorCommon = new ALErrorCommon();
                // The operation is added before the queue's Xml is read. Xml is taken into a
                // string, and strings are immutable, so anything added to the queue afterwards
                // would not reach Execute.
                oQueue = new OperationQueue(false);
                // Wraps the caller's XML unchanged as the INPUTXML parameter of a single ENTITY
                // CREATEDATA operation. The XML itself decides which entity and relations are
                // created.
                oOperation = new Operation("ENTITY", "CREATEDATA");
                oOperation.AddParameter("INPUTXML", ElementGroupXML);
                oQueue.AddOperation(oOperation);
                strReturnXML = oQueue.Xml;
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // Execute takes the request by reference, and the response is read back from the
                // same variable below. A non-null return value is an error text, which this method
                // wraps under its own error code.
                strOMResult = objOM.Execute(ref strReturnXML);
                if (strOMResult != null)
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_CREATEELEMENTGROUP_FAILED",
                                this.GetType().ToString(), "CreateElementGroup", null, strOMResult);
                    strOMResult = this.objErrorCommon.ErrorCollectionXML;
                    return strOMResult;
                }
                // ProcessReturnXML pulls the CREATEDATA result out of the response, and the caller
                // receives it through the ref parameter. On the failure and exception paths
                // ElementGroupXML still holds the caller's input.
                ElementGroupXML = ArtworkProducerEngine.ProcessReturnXML(ref strReturnXML, "CREATEDATA");

                 return null;
            }
            catch (Exception exc)
            {
                // The exception is recorded together with the instance's previous ReturnErrorXML.
                // The string returned is the whole collection, not only this entry.
                this.objErrorCommon.AppendError("APENGINE_GROUP_CREATEELEMENTGROUP_EXCEPTION",
                                                this.GetType().ToString(), "CreateElementGroup", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine CreateElementGroup Ends");
            }
        }

        /// <summary>
        /// This method is used to update the ElementGroup.
        /// </summary>
        /// <param name="ElementGroupXML">XML which has ElementGroup details to be updated</param>
        /// <returns>null in case of success</returns>
        public string UpdateElementGroup(ref string ElementGroupXML)
        {
            OperationQueue oQueue = null;
            Operation oOperation = null;
            string strReturnXML = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strOMResult = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine UpdateElementGroup Starts");
                this.objErrorCommon = new ALErrorCommon();
                oQueue = new OperationQueue(false);
                // Uses the same single-operation pattern as CreateElementGroup, but with
                // UPDATEDATA. The XML may carry relation sections marked TYPE='RELATION',
                // DISASSOCIATE='TRUE' or MODIFIED='TRUE', in the shapes MoveElements and
                // AppendElementsInDefaultGroup build.
                oOperation = new Operation("ENTITY", "UPDATEDATA");
                oOperation.AddParameter("INPUTXML", ElementGroupXML);
                oQueue.AddOperation(oOperation);
                strReturnXML = oQueue.Xml;
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                strOMResult = objOM.Execute(ref strReturnXML);
                // A non-null result returns before the ref parameter is touched, so callers such
                // as MoveElements and AppendElementsInDefaultGroup still hold the XML they sent.
                if (strOMResult != null)
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_UPDATEELEMENTGROUP_FAILED",
                                this.GetType().ToString(), "UpdateElementGroup", null, strOMResult);
                    strOMResult = this.objErrorCommon.ErrorCollectionXML;
                    return strOMResult;
                }
                ElementGroupXML = ArtworkProducerEngine.ProcessReturnXML(ref strReturnXML, "CREATEDATA");
                return null;
            }
            catch (Exception exc)
            {
                // Records the exception under the update error code. The ref parameter keeps
                // whatever value it had when the exception was thrown.
                this.objErrorCommon.AppendError("APENGINE_GROUP_UPDATEELEMENTGROUP_EXCEPTION",
                                                this.GetType().ToString(), "UpdateElementGroup", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine UpdateElementGroup Ends");
            }
        }

        /// <summary>
        /// This method is used to fetch the default ElementGroup.
        /// </summary>
        /// <param name="FilterXML">Additional Filters</param>
        /// <param name="FieldCollectionXML">Requried Fields to be retrieved</param>
        /// <param name="ReturnDefaultGroupXML">returns the default ElementGroup in XML string</param>
        /// <returns>null in case of success</returns>
        public string GetDefaultElementGroup(string FilterXML, string FieldCollectionXML,
                                                out string ReturnDefaultGroupXML)
        {
            string strMethodReturnValue = null;
            string strReturnMessage = null;
            StringBuilder sbInputXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetDefaultElementGroup Starts");
                this.objErrorCommon = new ALErrorCommon();
                sbInputXML = new StringBuilder();
                // Builds a SEARCH document on the ELEMENTGROUP entity. The caller's filters and
                // the default filter both sit inside one FILTERLIST.
                sbInputXML.Append("<SEARCH><TARGETOBJECT>ELEMENTGROUP</TARGETOBJECT>");
                sbInputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                sbInputXML.Append("<FILTERLIST>");
                // A null or empty FilterXML adds nothing, which leaves ISDEFAULT as the only
                // condition, so the search is not narrowed to any source. DeleteElementGroup
                // passes a source filter here for that reason. Any FilterXML given must consist of
                // complete FILTER elements, since it is inserted directly into the list.
                if (FilterXML != null && FilterXML != "")
                {
                    sbInputXML.Append(FilterXML);
                }

                // Matches groups whose ISDEFAULT field equals 1, the same text DeleteElementGroup
                // treats as the default marker. The line breaks and spaces inside the literal are
                // only whitespace between the XML tags.
                strReturnMessage = "<FILTER>\r\n" +
                                    "                                    <FIELDNAME>ISDEFAULT</FIELDNAME>\r\n" +
                                    "                                    <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                    "                                    <FIELDVALUE>1</FIELDVALUE>\r\n" +
                                    "                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                    "                                    <NAVIGATIONPATH>ELEMENTGROUP</NAVIGATIONPATH>\r\n" +
                                "                                </FILTER>";

                sbInputXML.Append(strReturnMessage);
                sbInputXML.Append("</FILTERLIST></SEARCH>");

                // Delegates the fetch to the string overload of GetElementGroup, which replaces
                // objErrorCommon with its own collector. An error here is therefore appended to a
                // collection that already holds GetElementGroup's entry.
                strMethodReturnValue = GetElementGroup(sbInputXML.ToString(), FieldCollectionXML, out ReturnDefaultGroupXML);
                if (strMethodReturnValue != null)
                {
                    // On failure the out value is reset to empty, replacing whatever
                    // GetElementGroup left there.
                    ReturnDefaultGroupXML = "";
                    this.objErrorCommon.AppendError("APENGINE_GROUP_GETDEFAULTELEMENTGROUP_FAILED",
                                    this.GetType().ToString(), "GetDefaultElementGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                }
                // Null when GetElementGroup succeeded, otherwise the wrapped error collection.
                return strMethodReturnValue;
            }
            catch (Exception exc)
            {
                // An out parameter must be assigned on every exit, including the exception path,
                // so it is emptied before the error is recorded.
                ReturnDefaultGroupXML = "";
                this.objErrorCommon.AppendError("APENGINE_GROUP_GETDEFAULTELEMENTGROUP_EXCEPTION",
                                                this.GetType().ToString(), "GetDefaultElementGroup", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetDefaultElementGroup Ends");
            }
        }

        /// <summary>
        /// This method is used to Get a ElementGroup
        /// </summary>
        /// <param name="InputXML">Search XML for Element Group to be fetched</param>
        /// <param name="FieldCollectionXML">Requried Fields to be retrieved</param>
        /// <param name="ReturnGroupXML">returns the Group in XML format</param>
        /// <returns>null in case of success</returns>
        public string GetElementGroup(string InputXML, string FieldCollectionXML, out string ReturnGroupXML)
        {
            Welbeza.Framework.OMInterface objOM = null;
            string strMethodReturnValue = null;
            string strReturnXml = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetElementGroup Starts");
                this.objErrorCommon = new ALErrorCommon();
                // Assigned early so the out parameter already has a value if OMInterface
                // construction or GetData throws.
                ReturnGroupXML = "";
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);

                // An empty FieldCollectionXML is passed to GetData as null, so GetData receives a
                // single form for no field list. Which fields come back in that case is decided by
                // OMInterface.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    strMethodReturnValue = objOM.GetData(InputXML, FieldCollectionXML, ref strReturnXml);
                }
                else
                {
                    strMethodReturnValue = objOM.GetData(InputXML, null, ref strReturnXml);
                }

                // GetData signals failure with a non-null string. The partial strReturnXml is
                // discarded, and the out value stays empty.
                if (strMethodReturnValue != null)
                {
                    ReturnGroupXML = "";
                    this.objErrorCommon.AppendError("APENGINE_GROUP_GETELEMENTGROUP_FAILED",
                                this.GetType().ToString(), "GetElementGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                // Only on success is the search response copied to the out parameter, unchanged.
                ReturnGroupXML = strReturnXml;
                return null;
            }
            catch (Exception exc)
            {
                ReturnGroupXML = "";
                this.objErrorCommon.AppendError("APENGINE_GROUP_GETELEMENTGROUP_EXCEPTION",
                                                this.GetType().ToString(), "GetElementGroup", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetElementGroup Ends");
            }
        }

        /// <summary>
        /// This method is used to Get a ElementGroup
        /// </summary>
        /// <param name="ElementGroupID">Id of the element group</param>
        /// <param name="FilterXML">Additional Filters</param>
        /// <param name="FieldCollectionXML">Requried Fields to be retrieved</param>
        /// <param name="ReturnGroupXML">returns the Group in XML format</param>
        /// <returns>null in case of success</returns>
        public string GetElementGroup(ulong ElementGroupID, string FilterXML, string FieldCollectionXML, out string ReturnGroupXML)
        {
            Welbeza.Framework.OMInterface objOM = null;
            string strMethodReturnValue = null;
            string strReturnXml = null;
            StringBuilder sbInputXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetElementGroup Starts");
                // Starts a fresh collector. When DeleteElementGroup calls this overload, the
                // collector it created is replaced here.
                this.objErrorCommon = new ALErrorCommon();
                ReturnGroupXML = "";
                sbInputXML = new StringBuilder();
                // Builds a search on ELEMENTGROUP keyed by ELEMENTGROUPID. For example, ID 42
                // yields a FILTER with FIELDVALUE 42 and operator EQUALTO on the ELEMENTGROUP
                // navigation path.
                sbInputXML.Append("<SEARCH>");
                sbInputXML.Append("<TARGETOBJECT>ELEMENTGROUP</TARGETOBJECT>");
                sbInputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                sbInputXML.Append("<FILTERLIST><FILTER>");
                sbInputXML.Append("<FIELDNAME>ELEMENTGROUPID</FIELDNAME>");
                sbInputXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                // ulong.ToString gives plain decimal digits, so the value can go into the XML
                // without escaping.
                sbInputXML.Append("<FIELDVALUE>" + ElementGroupID.ToString() + "</FIELDVALUE>");
                sbInputXML.Append("<NAVIGATIONPATH>ELEMENTGROUP</NAVIGATIONPATH>");
                sbInputXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                sbInputXML.Append("</FILTER>");
                // Extra filters are appended after the closing tag of the ID filter, still inside
                // FILTERLIST. They must therefore be complete FILTER elements themselves.
                if (!string.IsNullOrEmpty(FilterXML))
                {
                    sbInputXML.Append(FilterXML);
                }
                sbInputXML.Append("</FILTERLIST>");
                sbInputXML.Append("</SEARCH>");

                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                // Same empty-to-null handling of the field list as the string overload.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    strMethodReturnValue = objOM.GetData(sbInputXML.ToString(), FieldCollectionXML, ref strReturnXml);
                }
                else
                {
                    strMethodReturnValue = objOM.GetData(sbInputXML.ToString(), null, ref strReturnXml);
                }
                if (strMethodReturnValue != null)
                {
                    ReturnGroupXML = "";
                    this.objErrorCommon.AppendError("APENGINE_GROUP_GETELEMENTGROUP_FAILED",
                                this.GetType().ToString(), "GetElementGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                // On success the raw response, which may hold no group if the ID did not match, is
                // returned through the out parameter.
                ReturnGroupXML = strReturnXml;
                return null;
            }
            catch (Exception exc)
            {
                ReturnGroupXML = "";
                this.objErrorCommon.AppendError("APENGINE_GROUP_GETELEMENTGROUP_EXCEPTION",
                                                this.GetType().ToString(), "GetElementGroup", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetElementGroup Ends");
            }
        }

        /// <summary>
        /// This method is used to Get All Elements in a ElementGroup
        /// </summary>
        /// <param name="ElementType">GRAPHIC or TEXT</param>
        /// <param name="SourceFieldName">field of the source object</param>
        /// <param name="SourceFieldValue">value of the source field</param>
        /// <param name="RelationShipName">relationship between the source and the element group</param>
        /// <param name="InputXML">search XML for the elements, with $ELEMENTGROUPID$ as placeholder</param>
        /// <param name="ElementListXML">returns the elements in XML format</param>
        /// <returns>null in case of success</returns>
        public string GetAllElements(string ElementType, string SourceFieldName, string SourceFieldValue,
                            string RelationShipName, string InputXML, out string ElementListXML)
        {
            // Collects the elements of one type from every element group linked to a source
            // object, in group order. First GetAllElementGroups lists the groups. Then a separate
            // search runs for each group, and the element collections are concatenated into one
            // SEARCHOUTPUTXML document.
            string strMethodReturnValue = null;
            string strReturnXml = null;
            StringBuilder strbldrGroupInputXML = null;
            StringBuilder strbldrGroupOutputXML = null;
            StringBuilder strbldrElementInputXML = null;
            // Cursor into strReturnXml that GetInnerValue receives by reference, so successive
            // calls can walk through the ELEMENTGROUPID values in turn.
            int iNext;
            string strGetInnerOpeningTag;
            string strGetInnerclosingTag;
            string strElementCollectionOpenTag;
            string strElementCollectionCloseTag;
            string strRetElementID = "";
            string strOutputXML = "";
            WelbezaSearch objSearch;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetAllElements Starts");
                this.objErrorCommon = new ALErrorCommon();
                ElementListXML = null;
                //get all the element Group ID's
                strbldrGroupInputXML = new StringBuilder();
                // Field collection for the group search: group ID and order for the groups
                // themselves, plus the related element IDs through the navigation path that
                // matches ElementType.
                strbldrGroupInputXML.Append("<FIELDCOLLECTION>");
                strbldrGroupInputXML.Append("<TARGETENTITYFIELDS>");
                strbldrGroupInputXML.Append("<FIELD>ELEMENTGROUPID</FIELD>");
                strbldrGroupInputXML.Append("<FIELD>ELEMENTGROUPORDER</FIELD>");
                strbldrGroupInputXML.Append("</TARGETENTITYFIELDS>");
                // GRAPHIC and TEXT are compared after ToUpper, so values such as graphic or Text
                // also select a branch. Any other non-empty value opens no RELATEDENTITYFIELDS
                // section.
                if (!string.IsNullOrEmpty(ElementType))
                {
                    if (ElementType.ToUpper() == "GRAPHIC")
                    {
                        strbldrGroupInputXML.AppendFormat("<RELATEDENTITYFIELDS NavigationPath='{0}'>",
                        new object[] { "ELEMENTGROUP.ELEMENTGROUP_GRAPHICELEMENT" });
                        strbldrGroupInputXML.Append("<FIELD>GRAPHICELEMENTID</FIELD>");
                    }
                    else if (ElementType.ToUpper() == "TEXT")
                    {
                        strbldrGroupInputXML.AppendFormat("<RELATEDENTITYFIELDS NavigationPath='{0}'>",
                            new object[] { "ELEMENTGROUP.ELEMENTGROUP_TEXTELEMENT" });
                        strbldrGroupInputXML.Append("<FIELD>TEXTELEMENTID</FIELD>");
                    }
                }
                strbldrGroupInputXML.AppendFormat("</RELATEDENTITYFIELDS>", new object[0]);
                strbldrGroupInputXML.Append("</FIELDCOLLECTION>");
                // Passing null as FilterXML leaves the source relationship filter as the only
                // condition when all three source arguments are given. The groups come back sorted
                // by ELEMENTGROUPORDER ascending, and that fixes the order of the elements in the
                // output below.
                strMethodReturnValue = this.GetAllElementGroups(SourceFieldName, SourceFieldValue, RelationShipName, null,
                                                                strbldrGroupInputXML.ToString(), out strReturnXml);


                if (strMethodReturnValue == null)
                {
                    iNext = 0;
                    strGetInnerOpeningTag = "<ELEMENTGROUPID>";
                    strGetInnerclosingTag = "</ELEMENTGROUPID>";
                    strElementCollectionOpenTag = null;
                    strElementCollectionCloseTag = null;
                    // Any value other than GRAPHIC, after ToUpper, selects the
                    // TEXTELEMENTCOLLECTION tags. These are the tags extracted from each group's
                    // search response in the loop.
                    if (ElementType.ToUpper() == "GRAPHIC")
                    {
                        strElementCollectionOpenTag = "<GRAPHICELEMENTCOLLECTION>";
                        strElementCollectionCloseTag = "</GRAPHICELEMENTCOLLECTION>";
                    }
                    else
                    {
                        strElementCollectionOpenTag = "<TEXTELEMENTCOLLECTION>";
                        strElementCollectionCloseTag = "</TEXTELEMENTCOLLECTION>";
                    }
                    strRetElementID = "";
                    strOutputXML = "";
                    // One WelbezaSearch instance serves all per-group searches in the loop.
                    objSearch = new WelbezaSearch(this.UserID, this.Language, this.TenantName);
                    strbldrGroupOutputXML = new StringBuilder();
                    // The output gets a SEARCHOUTPUTXML root and a single collection wrapper. The
                    // contents of each group's collection are poured into that one wrapper.
                    strbldrGroupOutputXML.Append("<SEARCHOUTPUTXML>");
                    if (ElementType.ToUpper() == "GRAPHIC")
                    {
                        strbldrGroupOutputXML.Append("<GRAPHICELEMENTCOLLECTION>");
                    }
                    else
                    {
                        strbldrGroupOutputXML.Append("<TEXTELEMENTCOLLECTION>");
                    }

                    strbldrElementInputXML = new StringBuilder();

                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before retrieving Elements for Element Group");
                    // strRetElementID starts as the empty string so that the loop runs at least
                    // once. The loop ends when GetInnerValue finds no further ELEMENTGROUPID. With
                    // no groups, the result is only the root and the empty collection wrapper.
                    while (strRetElementID != null)
                    {
                        strRetElementID = ALCommon.GetInnerValue(
                                            ref strReturnXml,
                                            strGetInnerOpeningTag,
                                            strGetInnerclosingTag,
                                            ref iNext);
                        if (strRetElementID != null)
                        {
                            // Each group ID replaces every $ELEMENTGROUPID$ placeholder in the
                            // caller's template; for group 17, a filter on $ELEMENTGROUPID$
                            // becomes a filter on 17. Replace returns a new string, so the
                            // template stays intact for the next group.
                            strbldrElementInputXML.Append(InputXML.Replace("$ELEMENTGROUPID$", strRetElementID));
                            // strOutputXML is overwritten by each search, so only the current
                            // group's response is read below.
                            strMethodReturnValue = objSearch.DoSearch(strbldrElementInputXML.ToString(), ref strOutputXML);
                            // A failed search for one group is passed over, and the loop continues
                            // with the next group. Because the method returns null after the loop,
                            // such a failure does not appear in its result.
                            if (strMethodReturnValue == null)
                            {
                                try
                                {
                                    // Only the inner content of the collection is appended,
                                    // without its own tags, so each group's elements join the
                                    // single wrapper opened above.
                                    strbldrGroupOutputXML.Append(ALCommon.GetInnerValue(ref strOutputXML,
                                                                    strElementCollectionOpenTag,
                                                                    strElementCollectionCloseTag));
                                }
                                catch (Exception)
                                {
                                    //a group without elements of this type has no collection to read
                                }
                            }
                            // Clears the builder so the next group's search does not carry this
                            // group's request text.
                            strbldrElementInputXML.Remove(0, strbldrElementInputXML.Length);
                        }
                    }

                    ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After retrieving Elements for Element Group");

                    if (ElementType.ToUpper() == "GRAPHIC")
                    {
                        strbldrGroupOutputXML.Append("</GRAPHICELEMENTCOLLECTION>");
                    }
                    else
                    {
                        strbldrGroupOutputXML.Append("</TEXTELEMENTCOLLECTION>");
                    }
                    strbldrGroupOutputXML.Append("</SEARCHOUTPUTXML>");
                    // The out parameter receives the combined document only here. It stays null on
                    // every other path.
                    ElementListXML = strbldrGroupOutputXML.ToString();
                }
                else
                {
                    // The group lookup failed, so no per-group search is attempted. The error from
                    // GetAllElementGroups is wrapped under this method's code.
                    ElementListXML = null;
                    this.objErrorCommon.AppendError("APENGINE_GROUP_GETALLELEMENTS_FAILED",
                                this.GetType().ToString(), "GetAllElements", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                return null;
            }
            catch (Exception exc)
            {
                ElementListXML = null;
                this.objErrorCommon.AppendError("APENGINE_GROUP_GETALLELEMENTS_EXCEPTION",
                                                this.GetType().ToString(), "GetAllElements", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetAllElements Ends");
            }
        }

        /// <summary>
        /// This method is used to Get All ElementGroups related to a given source object.
        /// </summary>
        /// <param name="SourceFieldName">field of the source object</param>
        /// <param name="SourceFieldValue">value of the source field</param>
        /// <param name="RelationshipName">relationship between the source and the element group</param>
        /// <param name="FilterXML">Additional Filters</param>
        /// <param name="FieldCollectionXML">Requried Fields to be retrieved</param>
        /// <param name="GroupListXML">returns the list of groups in XML format</param>
        /// <returns>null in case of success</returns>
        public string GetAllElementGroups(string SourceFieldName, string SourceFieldValue,
                                        string RelationshipName, string FilterXML,
                                        string FieldCollectionXML, out string GroupListXML)
        {
            StringBuilder strbldrInputXML = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strMethodReturnValue = null;
            string strReturnXml = null;

            try
            {

                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetAllElementGroups Starts");
                this.objErrorCommon = new ALErrorCommon();
                strbldrInputXML = new StringBuilder();

                // Search on ELEMENTGROUP sorted ascending by ELEMENTGROUPORDER, so the groups come
                // back in their display order. AUTHORIZATIONREQUIRED FALSE is passed to the search
                // as part of the request.
                strbldrInputXML.Append("<SEARCH>");
                strbldrInputXML.Append("<TARGETOBJECT>ELEMENTGROUP</TARGETOBJECT>");
                strbldrInputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                strbldrInputXML.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                strbldrInputXML.Append("<SORTCOLUMN>ELEMENTGROUPORDER</SORTCOLUMN>");
                strbldrInputXML.Append("<SORTORDER>ASC</SORTORDER>");
                strbldrInputXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                strbldrInputXML.Append("<SEARCHALLFACETS>False</SEARCHALLFACETS>");
                strbldrInputXML.Append("<FILTERLIST>");
                // Caller filters come first in the list and must be complete FILTER elements.
                if (FilterXML != null && FilterXML != "")
                {
                    strbldrInputXML.Append(FilterXML);
                }
                // The source filter is added only when name, value and relationship are all
                // non-empty. If any of them is missing, only FilterXML limits the search; with no
                // FilterXML either, the FILTERLIST is empty.
                if (!string.IsNullOrEmpty(SourceFieldName) && !string.IsNullOrEmpty(SourceFieldValue)
                                && !string.IsNullOrEmpty(RelationshipName))
                {
                    // Field name and value are placed into the XML as given, so they must already
                    // be valid XML text. The relationship name is prefixed with ELEMENTGROUP. to
                    // form the navigation path; a relationship named R gives ELEMENTGROUP.R.
                    strbldrInputXML.Append("<FILTER><FIELDNAME>" + SourceFieldName + "</FIELDNAME>");
                    strbldrInputXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    strbldrInputXML.Append("<FIELDVALUE>" + SourceFieldValue.ToString() + "</FIELDVALUE>");
                    strbldrInputXML.Append("<NAVIGATIONPATH>ELEMENTGROUP." + RelationshipName + "</NAVIGATIONPATH>");
                    strbldrInputXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER>");
                }
                strbldrInputXML.Append("</FILTERLIST>");
                strbldrInputXML.Append("</SEARCH>");

                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    strMethodReturnValue = objOM.GetData(strbldrInputXML.ToString(), FieldCollectionXML, ref strReturnXml);
                }
                else
                {
                    strMethodReturnValue = objOM.GetData(strbldrInputXML.ToString(), null, ref strReturnXml);
                }

                if (strMethodReturnValue != null)
                {
                    GroupListXML = "";
                    this.objErrorCommon.AppendError("APENGINE_GROUP_GETALLELEMENTGROUPS_FAILED",
                                this.GetType().ToString(), "GetAllElementGroups", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                // On success the raw search response is handed back. DeleteElementGroup and
                // GetAllElements parse it for ELEMENTGROUPID and ELEMENTGROUPORDER values.
                GroupListXML = strReturnXml;
                return null;
            }
            catch (Exception exc)
            {
                GroupListXML = "";
                this.objErrorCommon.AppendError("APENGINE_GROUP_GETALLELEMENTGROUPS_EXCEPTION",
                                                this.GetType().ToString(), "GetAllElementGroups", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetAllElementGroups Ends");
            }
        }

        /// <summary>
        /// This method is used to fetch all Element Groups that form a page
        /// </summary>
        /// <param name="ArtworkPageID">ID of the page</param>
        /// <param name="FieldCollectionXML">Requried Fields to be retrieved</param>
        /// <param name="ElementGroupListXML">returns element group list in XML format</param>
        /// <returns>null in case of success</returns>
        public string GetAllElementGroups(ulong ArtworkPageID, string FieldCollectionXML,
                                            out string ElementGroupListXML)
        {
            StringBuilder strbldrInputXML = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strMethodReturnValue = null;
            string strReturnXml = null;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetAllElementGroups Starts");
                this.objErrorCommon = new ALErrorCommon();
                strbldrInputXML = new StringBuilder();
                // Same sorted search as the source-based overload, but with one fixed filter on
                // ARTWORKPAGEID through the ELEMENTGROUP.ARTWORKPAGE_ELEMENTGROUP path. There is
                // no FilterXML parameter, so the page ID is the only condition.
                strbldrInputXML.Append("<SEARCH>");
                strbldrInputXML.Append("<TARGETOBJECT>ELEMENTGROUP</TARGETOBJECT>");
                strbldrInputXML.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                strbldrInputXML.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
                strbldrInputXML.Append("<SORTCOLUMN>ELEMENTGROUPORDER</SORTCOLUMN>");
                strbldrInputXML.Append("<SORTORDER>ASC</SORTORDER>");
                strbldrInputXML.Append("<FILTERLIST><FILTER>");
                strbldrInputXML.Append("<FIELDNAME>ARTWORKPAGEID</FIELDNAME>");
                strbldrInputXML.Append("<OPERATOR>EQUALTO</OPERATOR>");
                strbldrInputXML.Append("<FIELDVALUE>" + ArtworkPageID.ToString() + "</FIELDVALUE>");
                strbldrInputXML.Append("<NAVIGATIONPATH>ELEMENTGROUP.ARTWORKPAGE_ELEMENTGROUP</NAVIGATIONPATH>");
                strbldrInputXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                strbldrInputXML.Append("</FILTER></FILTERLIST>");
                strbldrInputXML.Append("</SEARCH>");
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    strMethodReturnValue = objOM.GetData(strbldrInputXML.ToString(), FieldCollectionXML, ref strReturnXml);
                }
                else
                {
                    strMethodReturnValue = objOM.GetData(strbldrInputXML.ToString(), null, ref strReturnXml);
                }
                if (strMethodReturnValue != null)
                {
                    ElementGroupListXML = "";
                    this.objErrorCommon.AppendError("APENGINE_GROUP_GETALLELEMENTGROUPS_FAILED",
                                this.GetType().ToString(), "GetAllElementGroups", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                // The response is returned unchanged, with groups in ascending ELEMENTGROUPORDER.
                ElementGroupListXML = strReturnXml;
                return null;
            }
            catch (Exception exc)
            {
                ElementGroupListXML = "";
                this.objErrorCommon.AppendError("APENGINE_GROUP_GETALLELEMENTGROUPS_EXCEPTION",
                                                this.GetType().ToString(), "GetAllElementGroups", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetAllElementGroups Ends");
            }

        }

        /// <summary>
        /// This method is used to move elements to a new element group
        /// </summary>
        /// <param name="TextElementIDList">element ids seperated by ; for text elements</param>
        /// <param name="GraphicElementIDList">element ids seperated by ; for graphic elements</param>
        /// <param name="CurrentGroupID">ID of the element's current group</param>
        /// <param name="NewGroupID">ID of the new group where the elements have to be moved</param>
        /// <returns>null in case of success</returns>
        public string MoveElements(string TextElementIDList, string GraphicElementIDList,
                                    ulong CurrentGroupID, ulong NewGroupID)
        {
            // Moves text and graphic elements from one group to another in three writes.
            // ObjectReordering on the current group disassociates the elements and closes the gaps
            // in its display order. UpdateElementGroup associates them with the new group. A
            // second ObjectReordering gives them display orders after the new group's existing
            // elements. Text and graphic elements are prepared separately with the same steps, and
            // their fragments are merged into one document per write.
            TextElementEngine objTextEngine = null;
            ArtworkProducerEngine objAPEngine = null;
            GraphicElementEngine objGraphicEngine = null;
            string strInputXML = null;
            bool blnMoveTextElements = true;
            bool blnMoveGraphicElements = true;
            string strRetVal = null;
            string[] TextElementIDsToBeMoved = null;
            string[] GraphicElementIDsToBeMoved = null;
            int iCount = 0;
            string TextElementXML = null;
            string GraphicElementXML = null;
            string AffectedElementXML = null;
            StringBuilder TextElementMoveXML = null;
            StringBuilder GraphicElementMoveXML = null;
            StringBuilder currentGroupMoveXML = null;
            StringBuilder newGroupAssociateXML = new StringBuilder();
            StringBuilder orderUpdateXML = null;
            StringBuilder UpdateOrderingElementIDs = null;
            StringBuilder sbrDisasociateTextElements = new StringBuilder();
            StringBuilder sbrDisasociateGraphicElements = new StringBuilder();
            StringBuilder sbrAssociateTextElements = null;
            StringBuilder sbrAssociateGraphicElements = new StringBuilder();
            StringBuilder orderUpdateTextElementsXML = null;
            StringBuilder orderUpdateGraphicElementsXML = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine MoveElements Starts");
                this.objErrorCommon = new ALErrorCommon();

                //initialise both the elementID collections
                if (string.IsNullOrEmpty(TextElementIDList))
                {
                    blnMoveTextElements = false;
                }
                else
                {
                    // StringSplitOptions.None keeps empty entries, so '5;;9;' gives '5', '', '9',
                    // ''. The loop below skips the empty ones.
                    TextElementIDsToBeMoved = TextElementIDList.Split(new string[] { ";" },
                                                                        StringSplitOptions.None);
                }
                if (string.IsNullOrEmpty(GraphicElementIDList))
                {
                    blnMoveGraphicElements = false;
                }
                else
                {
                    GraphicElementIDsToBeMoved = GraphicElementIDList.Split(new string[] { ";" },
                                                                        StringSplitOptions.None);
                }

                if (blnMoveTextElements)
                {
                    objTextEngine = new TextElementEngine(this.UserID, this.Language, this.TenantName);

                    // Reads every text element of the current group with its display order. The
                    // orders are needed to work out which remaining elements shift up when the
                    // moved ones leave.
                    strInputXML = "<FIELDCOLLECTION>\r\n" +
                                            "                                            <TARGETENTITYFIELDS>\r\n" +
                                                "\t                                            <FIELD>TEXTELEMENTID</FIELD>\r\n" +
                                                "\t                                            <FIELD>ELEMENTDISPLAYORDER</FIELD>\r\n" +
                                            "                                            </TARGETENTITYFIELDS>\r\n" +
                                        "                                        </FIELDCOLLECTION>";
                    //get the current ordering for the elements in the current group
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before GetAllTextElements for current group");
                    // The returned XML is loaded into an XmlDocument below and edited in memory.
                    // Nothing is written back until the commit steps at the end of the method.
                    strRetVal = objTextEngine.GetAllTextElements(CurrentGroupID, strInputXML, out TextElementXML);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After GetAllTextElements for current group");
                    if (strRetVal != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_GETALLTEXTELEMENTSFORCURRENTGROUP_FAILED",
                                            this.GetType().ToString(), "MoveElements", null, strRetVal);
                        strRetVal = this.objErrorCommon.ErrorCollectionXML;
                        return strRetVal;
                    }
                    //get the elements already in the new group
                    strInputXML = "<FIELDCOLLECTION>\r\n" +
                                            "                                            <TARGETENTITYFIELDS>\r\n" +
                                                "\t                                            <FIELD>TEXTELEMENTID</FIELD>\r\n" +
                                            "                                            </TARGETENTITYFIELDS>\r\n" +
                                        "                                        </FIELDCOLLECTION>";
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before GetAllTextElements for new group");
                    // Only IDs are requested for the new group, because only their count is used.
                    strRetVal = objTextEngine.GetAllTextElements(NewGroupID, strInputXML, out AffectedElementXML);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After GetAllTextElements for new group");
                    if (strRetVal != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_GETALLTEXTELEMENTSFORNEWGROUP_FAILED",
                                            this.GetType().ToString(), "MoveElements", null, strRetVal);
                        strRetVal = this.objErrorCommon.ErrorCollectionXML;
                        return strRetVal;
                    }
                    //get the number of affected elements before moving
                    XPathDocument docAffectedElements = new XPathDocument(new System.IO.StringReader(AffectedElementXML));
                    XPathNodeIterator navAffectedElements = docAffectedElements.CreateNavigator().Select("//TEXTELEMENT");
                    // iCount becomes the first display order handed to moved elements in the new
                    // group. With 3 text elements already there, the moved ones get 4, 5 and so
                    // on, in the order of the input list.
                    iCount = navAffectedElements.Count + 1;
                    //clean up referenecs
                    docAffectedElements = null;
                    navAffectedElements = null;
                    //initialise document for the complete XML
                    System.Xml.XmlDocument docCompleteXML = new System.Xml.XmlDocument();
                    // An XmlDocument is used here instead of an XPathDocument because its
                    // navigator is editable. That lets the display orders be rewritten in place.
                    docCompleteXML.LoadXml(TextElementXML);
                    //initialise stringbuilders
                    StringBuilder sbrCompletePageXPath = new StringBuilder();
                    UpdateOrderingElementIDs = new StringBuilder();
                    sbrDisasociateTextElements = new StringBuilder();
                    sbrAssociateTextElements = new StringBuilder();
                    orderUpdateTextElementsXML = new StringBuilder();
                    orderUpdateTextElementsXML.Append("<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>");
                    sbrCompletePageXPath.Append("/*/TEXTELEMENT[");
                    for (int iInputCounter = 0; iInputCounter < TextElementIDsToBeMoved.Length; iInputCounter++)
                    {
                        // Empty entries from the split are skipped, so they add no XPath condition
                        // and use up no display order.
                        if (!string.IsNullOrEmpty(TextElementIDsToBeMoved[iInputCounter]))
                        {
                            //use select single node since we are guaranteed that there will be a unique id
                            System.Xml.XmlElement xmlCurrentElementToBeMoved
                                                    = (System.Xml.XmlElement)docCompleteXML.SelectSingleNode("/*/TEXTELEMENT [TEXTELEMENTID/ text() = '"
                                                                                                    + TextElementIDsToBeMoved[iInputCounter] + "']");
                            // The order is read from the in-memory document, so it already
                            // reflects the decrements made for IDs earlier in the list.
                            string strTextElementOrder = xmlCurrentElementToBeMoved.SelectSingleNode("ELEMENTDISPLAYORDER").InnerText;
                            //get the rest of the elements
                            XPathNodeIterator navCompletePage
                                = docCompleteXML.CreateNavigator().Select("/*/TEXTELEMENT [ELEMENTDISPLAYORDER/ text() > "
                                                                            + strTextElementOrder + "]");
                            while (navCompletePage.MoveNext())
                            {
                                XPathNavigator thisElement = navCompletePage.Current.SelectSingleNode("ELEMENTDISPLAYORDER");
                                // The decrement is written into the XmlDocument through the
                                // editable navigator. Later iterations and the final selection
                                // therefore see the shifted values.
                                int iCurrentDisplayOrder = Convert.ToInt32(thisElement.InnerXml);
                                thisElement.InnerXml = (iCurrentDisplayOrder - 1).ToString();
                                // IDs whose order changed are collected as $id$ tokens. The dollar
                                // signs keep ID 12 from matching inside $112$ in the Contains test
                                // below. An element may be added more than once, which that test
                                // tolerates.
                                UpdateOrderingElementIDs.Append("$"
                                        + navCompletePage.Current.SelectSingleNode("TEXTELEMENTID").InnerXml + "$");
                            }
                            //update XPath
                            if (iInputCounter == 0)
                            {
                                sbrCompletePageXPath.Append("TEXTELEMENTID/text() != '"
                                                    + TextElementIDsToBeMoved[iInputCounter] + "' ");
                            }
                            else
                            {
                                sbrCompletePageXPath.Append(" and TEXTELEMENTID/text() != '"
                                                    + TextElementIDsToBeMoved[iInputCounter] + "' ");
                            }
                            //manipulate XML for required sections
                            sbrDisasociateTextElements.Append("<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION' DISASSOCIATE='TRUE'>"
                                                            + TextElementIDsToBeMoved[iInputCounter]
                                                            + "</ELEMENTGROUP_TEXTELEMENT>");
                            // Association entries for the same IDs go to the new group through
                            // UpdateElementGroup.
                            sbrAssociateTextElements.Append("<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>"
                                                            + TextElementIDsToBeMoved[iInputCounter]
                                                            + "</ELEMENTGROUP_TEXTELEMENT>");
                            // iCount++ hands out consecutive orders after the new group's existing
                            // ones. With 3 existing elements and IDs '5;9', this writes order 4
                            // for element 5 and order 5 for element 9.
                            orderUpdateTextElementsXML.Append("<TEXTELEMENT MODIFIED='TRUE'>" +
                                                            "<TEXTELEMENTID>" + TextElementIDsToBeMoved[iInputCounter] + "</TEXTELEMENTID>"
                                                            + "<ELEMENTDISPLAYORDER>" + iCount++ + "</ELEMENTDISPLAYORDER>"
                                                            + "</TEXTELEMENT>");
                        }
                    }
                    orderUpdateTextElementsXML.Append("</ELEMENTGROUP_TEXTELEMENT>");
                    sbrCompletePageXPath.Append("]");
                    // Selects the current group's remaining elements, with the moved ones
                    // excluded. A moved element whose order was decremented is therefore not
                    // written back to the current group.
                    XPathNodeIterator navCompletePageToUpdate = docCompleteXML.CreateNavigator().Select(sbrCompletePageXPath.ToString());

                    StringBuilder orderingUpdateTextXML = new StringBuilder();
                    TextElementMoveXML = new StringBuilder();
                    TextElementMoveXML.Append(sbrDisasociateTextElements.ToString());
                    // The reorder section is built only when some order changed and at least one
                    // element stays behind. Moving the element with the highest order changes
                    // nothing, so this section is skipped.
                    if (UpdateOrderingElementIDs.Length > 0
                       && navCompletePageToUpdate.Count > 0)
                    {
                        bool blnMoveOrdering = false;
                        orderingUpdateTextXML.Append("<ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>");
                        while (navCompletePageToUpdate.MoveNext())
                        {
                            XPathNavigator thisElement = navCompletePageToUpdate.Current;
                            // Only elements whose order was decremented are emitted, each with its
                            // new order from the in-memory document. Unchanged elements stay out
                            // of the commit.
                            if (UpdateOrderingElementIDs.ToString().Contains("$"
                                                    + thisElement.SelectSingleNode("TEXTELEMENTID").InnerXml + "$"))
                            {
                                blnMoveOrdering = true;
                                orderingUpdateTextXML.Append("<TEXTELEMENT MODIFIED='TRUE'>");
                                orderingUpdateTextXML.Append("<TEXTELEMENTID>" + thisElement.SelectSingleNode("TEXTELEMENTID").InnerXml + "</TEXTELEMENTID>");
                                orderingUpdateTextXML.Append("<ELEMENTDISPLAYORDER>" + thisElement.SelectSingleNode("ELEMENTDISPLAYORDER").InnerXml + "</ELEMENTDISPLAYORDER>");
                                orderingUpdateTextXML.Append("</TEXTELEMENT>");
                            }
                        }
                        orderingUpdateTextXML.Append("</ELEMENTGROUP_TEXTELEMENT>");
                        // blnMoveOrdering keeps an empty relation wrapper out of the move
                        // document.
                        if (blnMoveOrdering)
                        {
                            TextElementMoveXML.Append(orderingUpdateTextXML.ToString());
                        }
                    }

                }

                // The graphic branch follows the text branch step for step with GRAPHICELEMENT
                // names. It resets iCount, UpdateOrderingElementIDs and its own builders before
                // use, so nothing from the text branch carries over.
                if (blnMoveGraphicElements)
                {
                    objGraphicEngine = new GraphicElementEngine(this.UserID, this.Language, this.TenantName);

                    strInputXML = "<FIELDCOLLECTION>\r\n" +
                                            "                                            <TARGETENTITYFIELDS>\r\n" +
                                                "\t                                            <FIELD>GRAPHICELEMENTID</FIELD>\r\n" +
                                                "\t                                            <FIELD>ELEMENTDISPLAYORDER</FIELD>\r\n" +
                                            "                                            </TARGETENTITYFIELDS>\r\n" +
                                        "                                        </FIELDCOLLECTION>";
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before GetAllGraphicElements for current group");
                    // Current group's graphic elements with display orders, loaded into an
                    // editable document below.
                    strRetVal = objGraphicEngine.GetAllGraphicElements(CurrentGroupID, strInputXML, out GraphicElementXML);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After GetAllGraphicElements for current group");
                    if (strRetVal != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_GETALLGRAPHICELEMENTSFORCURRENTGROUP_FAILED",
                                            this.GetType().ToString(), "MoveElements", null, strRetVal);
                        strRetVal = this.objErrorCommon.ErrorCollectionXML;
                        return strRetVal;
                    }

                    strInputXML = "<FIELDCOLLECTION>\r\n" +
                                            "                                            <TARGETENTITYFIELDS>\r\n" +
                                                "\t                                            <FIELD>GRAPHICELEMENTID</FIELD>\r\n" +
                                            "                                            </TARGETENTITYFIELDS>\r\n" +
                                        "                                        </FIELDCOLLECTION>";
                    //get the elements already in the new group
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before GetAllGraphicElements for new group");
                    strRetVal = objGraphicEngine.GetAllGraphicElements(NewGroupID, strInputXML, out AffectedElementXML);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After GetAllGraphicElements for new group");
                    if (strRetVal != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_GETALLGRAPHICELEMENTSFORNEWGROUP_FAILED",
                                            this.GetType().ToString(), "MoveElements", null, strRetVal);
                        strRetVal = this.objErrorCommon.ErrorCollectionXML;
                        return strRetVal;
                    }

                    //get the number of affected elements
                    XPathDocument docAffectedElements = new XPathDocument(new System.IO.StringReader(AffectedElementXML));
                    XPathNodeIterator navAffectedElements = docAffectedElements.CreateNavigator().Select("//GRAPHICELEMENT");
                    // Counts the graphic elements already in the new group. Graphic orders
                    // therefore continue from that count, not from the orders just assigned to
                    // text elements.
                    iCount = navAffectedElements.Count + 1;
                    //clean up referenecs
                    docAffectedElements = null;
                    navAffectedElements = null;
                    //initialise the xmldocument for select query
                    System.Xml.XmlDocument docCompleteXML = new System.Xml.XmlDocument();
                    docCompleteXML.LoadXml(GraphicElementXML);
                    //initialise stringbuilders 
                    StringBuilder sbrCompletePageXPath = new StringBuilder();
                    UpdateOrderingElementIDs = new StringBuilder();
                    sbrDisasociateGraphicElements = new StringBuilder();
                    sbrAssociateGraphicElements = new StringBuilder();
                    orderUpdateGraphicElementsXML = new StringBuilder();
                    orderUpdateGraphicElementsXML.Append("<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>");
                    sbrCompletePageXPath.Append("/*/GRAPHICELEMENT[");
                    // Same steps for each ID as in the text loop: find its order, shift later
                    // elements down by one, exclude the ID from the remaining-elements XPath, and
                    // add the disassociate, associate and order entries.
                    for (int iInputCounter = 0; iInputCounter < GraphicElementIDsToBeMoved.Length; iInputCounter++)
                    {
                        if (!string.IsNullOrEmpty(GraphicElementIDsToBeMoved[iInputCounter]))
                        {
                            //use select single node since we are guaranteed that there will be a unique id
                            System.Xml.XmlElement xmlCurrentElementToBeMoved
                                                    = (System.Xml.XmlElement)docCompleteXML.SelectSingleNode("/*/GRAPHICELEMENT [GRAPHICELEMENTID/ text() = '"
                                                                                                    + GraphicElementIDsToBeMoved[iInputCounter] + "']");
                            string strGraphicElementOrder = xmlCurrentElementToBeMoved.SelectSingleNode("ELEMENTDISPLAYORDER").InnerText;

                            //get the rest of the elements
                            XPathNodeIterator navCompletePage
                                = docCompleteXML.CreateNavigator().Select("/*/GRAPHICELEMENT [ELEMENTDISPLAYORDER/ text() > "
                                                                            + strGraphicElementOrder + "]");
                            while (navCompletePage.MoveNext())
                            {
                                XPathNavigator thisElement = navCompletePage.Current.SelectSingleNode("ELEMENTDISPLAYORDER");
                                // The order is parsed with Convert.ToInt32, so a non-numeric
                                // ELEMENTDISPLAYORDER throws and ends in the exception error.
                                int iCurrentDisplayOrder = Convert.ToInt32(thisElement.InnerXml);
                                thisElement.InnerXml = (iCurrentDisplayOrder - 1).ToString();
                                UpdateOrderingElementIDs.Append("$"
                                        + navCompletePage.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml + "$");
                            }
                            //update XPath
                            if (iInputCounter == 0)
                            {
                                sbrCompletePageXPath.Append("GRAPHICELEMENTID/text() != '"
                                                    + GraphicElementIDsToBeMoved[iInputCounter] + "' ");
                            }
                            else
                            {
                                sbrCompletePageXPath.Append(" and GRAPHICELEMENTID/text() != '"
                                                    + GraphicElementIDsToBeMoved[iInputCounter] + "' ");
                            }
                            //manipulate XML for required sections
                            sbrDisasociateGraphicElements.Append("<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION' DISASSOCIATE='TRUE'>"
                                                            + GraphicElementIDsToBeMoved[iInputCounter]
                                                            + "</ELEMENTGROUP_GRAPHICELEMENT>");
                            sbrAssociateGraphicElements.Append("<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>"
                                                            + GraphicElementIDsToBeMoved[iInputCounter]
                                                            + "</ELEMENTGROUP_GRAPHICELEMENT>");
                            orderUpdateGraphicElementsXML.Append("<GRAPHICELEMENT MODIFIED='TRUE'>" +
                                                            "<GRAPHICELEMENTID>" + GraphicElementIDsToBeMoved[iInputCounter] + "</GRAPHICELEMENTID>"
                                                            + "<ELEMENTDISPLAYORDER>" + iCount++ + "</ELEMENTDISPLAYORDER>"
                                                            + "</GRAPHICELEMENT>");
                        }
                    }
                    orderUpdateGraphicElementsXML.Append("</ELEMENTGROUP_GRAPHICELEMENT>");
                    sbrCompletePageXPath.Append("]");
                    // Remaining graphic elements, without the moved ones, used to emit only the
                    // decremented orders.
                    XPathNodeIterator navCompletePageToUpdate = docCompleteXML.CreateNavigator().Select(sbrCompletePageXPath.ToString());

                    StringBuilder orderingUpdateGraphicXML = new StringBuilder();
                    GraphicElementMoveXML = new StringBuilder();
                    GraphicElementMoveXML.Append(sbrDisasociateGraphicElements.ToString());
                    if (UpdateOrderingElementIDs.Length > 0
                       && navCompletePageToUpdate.Count > 0)
                    {
                        bool blnMoveOrdering = false;
                        orderingUpdateGraphicXML.Append("<ELEMENTGROUP_GRAPHICELEMENT TYPE='RELATION'>");
                        while (navCompletePageToUpdate.MoveNext())
                        {
                            XPathNavigator thisElement = navCompletePageToUpdate.Current;
                            if (UpdateOrderingElementIDs.ToString().Contains("$"
                                                    + thisElement.SelectSingleNode("GRAPHICELEMENTID").InnerXml + "$"))
                            {
                                blnMoveOrdering = true;
                                orderingUpdateGraphicXML.Append("<GRAPHICELEMENT MODIFIED='TRUE'>");
                                orderingUpdateGraphicXML.Append("<GRAPHICELEMENTID>" + thisElement.SelectSingleNode("GRAPHICELEMENTID").InnerXml + "</GRAPHICELEMENTID>");
                                orderingUpdateGraphicXML.Append("<ELEMENTDISPLAYORDER>" + thisElement.SelectSingleNode("ELEMENTDISPLAYORDER").InnerXml + "</ELEMENTDISPLAYORDER>");
                                orderingUpdateGraphicXML.Append("</GRAPHICELEMENT>");
                            }
                        }
                        orderingUpdateGraphicXML.Append("</ELEMENTGROUP_GRAPHICELEMENT>");
                        if (blnMoveOrdering)
                        {
                            GraphicElementMoveXML.Append(orderingUpdateGraphicXML.ToString());
                        }
                    }

                }
                //update the XML and reorder the pages
                if (blnMoveTextElements || blnMoveGraphicElements)
                {
                    // Each commit document starts with an ELEMENTGROUP root and the ID of the
                    // group it applies to. The current group gets the disassociation and its
                    // reordering; the new group gets the association and the order update.
                    currentGroupMoveXML = new StringBuilder();
                    newGroupAssociateXML = new StringBuilder();
                    orderUpdateXML = new StringBuilder();
                    currentGroupMoveXML.Append("<ELEMENTGROUP><ELEMENTGROUPID>" + CurrentGroupID + "</ELEMENTGROUPID>");
                    newGroupAssociateXML.Append("<ELEMENTGROUP><ELEMENTGROUPID>" + NewGroupID + "</ELEMENTGROUPID>");
                    orderUpdateXML.Append("<ELEMENTGROUP><ELEMENTGROUPID>" + NewGroupID + "</ELEMENTGROUPID>");
                }
                // Text fragments come before graphic fragments in each document, so both types go
                // in one write per step.
                if (blnMoveTextElements)
                {
                    currentGroupMoveXML.Append(TextElementMoveXML.ToString());
                    newGroupAssociateXML.Append(sbrAssociateTextElements.ToString());
                    orderUpdateXML.Append(orderUpdateTextElementsXML.ToString());
                }
                if (blnMoveGraphicElements)
                {
                    currentGroupMoveXML.Append(GraphicElementMoveXML.ToString());
                    newGroupAssociateXML.Append(sbrAssociateGraphicElements.ToString());
                    orderUpdateXML.Append(orderUpdateGraphicElementsXML.ToString());
                }
                if (blnMoveTextElements || blnMoveGraphicElements)
                {
                    currentGroupMoveXML.Append("</ELEMENTGROUP>");
                    newGroupAssociateXML.Append("</ELEMENTGROUP>");
                    orderUpdateXML.Append("</ELEMENTGROUP>");

                    //first disassociate the elements and reset order from the current group
                    string strCommitXML = currentGroupMoveXML.ToString();
                    objAPEngine = new ArtworkProducerEngine(this.UserID, this.Language, this.TenantName);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before ObjectReordering for current group");
                    strRetVal = objAPEngine.ObjectReordering(ref strCommitXML);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After ObjectReordering for current group");
                    if (strRetVal != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_OBJECTREORDERING_FAILED",
                                            this.GetType().ToString(), "MoveElements", null, strRetVal);
                        strRetVal = this.objErrorCommon.ErrorCollectionXML;
                        return strRetVal;
                    }

                    //associate the moved elements with the new group
                    strCommitXML = newGroupAssociateXML.ToString();
                    strRetVal = this.UpdateElementGroup(ref strCommitXML);
                    if (strRetVal != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_UPDATEELEMENTGROUP_FAILED",
                                            this.GetType().ToString(), "MoveElements", null, strRetVal);
                        strRetVal = this.objErrorCommon.ErrorCollectionXML;
                        return strRetVal;
                    }
                    //set the display order of the moved elements in the new group
                    strCommitXML = orderUpdateXML.ToString();
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before ObjectReordering for new group");
                    strRetVal = objAPEngine.ObjectReordering(ref strCommitXML);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After ObjectReordering for new group");
                    if (strRetVal != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_OBJECTREORDERING_FAILED",
                                            this.GetType().ToString(), "MoveElements", null, strRetVal);
                        strRetVal = this.objErrorCommon.ErrorCollectionXML;
                        return strRetVal;
                    }
                }
                else
                {
                    // Neither list had any text, so there is nothing to move. The error carries no
                    // detail text.
                    this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_FAILED",
                                        this.GetType().ToString(), "MoveElements", null, null);
                    strRetVal = this.objErrorCommon.ErrorCollectionXML;
                    return strRetVal;
                }

                return null;
            }
            catch (Exception exc)
            {
                this.objErrorCommon.AppendError("APENGINE_GROUP_MOVEELEMENTS_EXCEPTION",
                                                this.GetType().ToString(), "MoveElements", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine MoveElements Ends");
            }
        }

        /// <summary>
        /// This method is used to delete a element group.
        /// </summary>
        /// <param name="ElementGroupID">Id of the element group</param>
        /// <returns>null in case of success</returns>
        public string DeleteElementGroup(ulong ElementGroupID, string SourceName, string SourceFieldName,
                                    string SourceFieldValue, string RelationshipName)
        {
            // Deletes a non-default element group and then repairs what depended on it. The
            // remaining groups of the same source are renumbered to close the gap in
            // ELEMENTGROUPORDER. Any text or graphic elements the group held are appended to the
            // source's default group. Element lists are read before the delete, and the four
            // source arguments identify whose groups are renumbered and whose default group
            // receives the elements.
            string strMethodReturnValue = null;
            string strGroupXML = null;
            string strReturnXML = null;
            string strISDeafult = null;
            string strGroupOrder = null;
            TextElementEngine engine_TextElement = null;
            GraphicElementEngine engine_GraphicElement = null;
            StringBuilder sbInputXML = null;
            StringBuilder loopXML = null;
            string strTextElemList = null;
            string strGraphicElemList = null;
            string strGroupList = null;
            string strDefGroupXML = null;
            string strDefGroupID = null;
            OperationQueue oQueue = null;
            Operation oOperation = null;
            Welbeza.Framework.OMInterface objOM = null;
            string strOMResult = null;
            bool blnMoveTetoDefaultGroup = false;
            bool blnMoveGetoDefaultGroup = false;
            XPathDocument xpDoc;
            XPathNavigator xpNav;
            XPathExpression xpSelect;
            XPathNodeIterator xpItr;
            StringBuilder updateOrderXML;
            ulong ulOrder;

            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine DeleteElementGroup Starts");
                this.objErrorCommon = new ALErrorCommon();

                //Get Element Group to check for isdefault
                sbInputXML = new StringBuilder();
                // Requests the flag and the order together, so one read both guards the delete and
                // records the position needed for renumbering.
                sbInputXML.Append("<FIELDCOLLECTION><TARGETENTITYFIELDS>\r\n" +
                    "                                            <FIELD>ELEMENTGROUPID</FIELD>\r\n" +
                    "                                            <FIELD>ELEMENTGROUPNAME</FIELD>\r\n" +
                    "                                            <FIELD>ELEMENTGROUPORDER</FIELD>\r\n" +
                    "                                            <FIELD>ISDEFAULT</FIELD>\r\n" +
                    "                                      </TARGETENTITYFIELDS></FIELDCOLLECTION>");

                // Uses the ID overload of GetElementGroup with no extra filter. That call replaces
                // this method's error collector with its own.
                strMethodReturnValue = this.GetElementGroup(ElementGroupID, null, sbInputXML.ToString(), out strGroupXML);

                if (strMethodReturnValue != null)
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_GETELEMENTGROUP_FAILED",
                                    this.GetType().ToString(), "DeleteElementGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }

                //check if its default group
                strISDeafult = ALCommon.GetInnerValue(ref strGroupXML, "<ISDEFAULT>", "</ISDEFAULT>");
                // ISDEFAULT is compared as the text '1'. Any other text lets the delete go ahead.
                if (strISDeafult == "1")
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_DEFAULTGROUP_FAILED",
                                    this.GetType().ToString(), "DeleteElementGroup", null, null);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }

                //get the group order
                strGroupOrder = ALCommon.GetInnerValue(ref strGroupXML, "<ELEMENTGROUPORDER>", "</ELEMENTGROUPORDER>");




                //Get Text Elements that has to be moved
                engine_TextElement = new TextElementEngine(this.UserID, this.Language, this.TenantName);

                // The same builder is cleared and refilled for each field collection in this
                // method.
                sbInputXML.Remove(0, sbInputXML.Length);
                sbInputXML.Append("<FIELDCOLLECTION><TARGETENTITYFIELDS>\r\n" +
                                            "                                            <FIELD>TEXTELEMENTID</FIELD>\r\n" +
                                            "                                            <FIELD>ELEMENTDISPLAYORDER</FIELD>\r\n" +
                                            "                                      </TARGETENTITYFIELDS></FIELDCOLLECTION>");

                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before GetAllTextElements");
                // Text elements are read with their display orders while the group still exists.
                // The list is handed to AppendElementsInDefaultGroup after the delete.
                strMethodReturnValue = engine_TextElement.GetAllTextElements(ElementGroupID,
                                                sbInputXML.ToString(), out strTextElemList);
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After GetAllTextElements");
                if (strMethodReturnValue != null)
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_GETALLTEXTELEMENTS_FAILED",
                                    this.GetType().ToString(), "DeleteElementGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }

                // Only presence is tested: one TEXTELEMENT element in the response is enough to
                // schedule the move.
                if (ALCommon.GetInnerValue(ref strTextElemList, "<TEXTELEMENT>", "</TEXTELEMENT>") != null)
                {
                    blnMoveTetoDefaultGroup = true;
                }

                //Get Graphic Elements that has to be moved
                engine_GraphicElement = new GraphicElementEngine(this.UserID, this.Language, this.TenantName);

                sbInputXML.Remove(0, sbInputXML.Length);
                sbInputXML.Append("<FIELDCOLLECTION><TARGETENTITYFIELDS>\r\n" +
                                            "                                            <FIELD>GRAPHICELEMENTID</FIELD>\r\n" +
                                            "                                            <FIELD>ELEMENTDISPLAYORDER</FIELD>\r\n" +
                                            "                                      </TARGETENTITYFIELDS></FIELDCOLLECTION>");

                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before GetAllGraphicElements");
                strMethodReturnValue = engine_GraphicElement.GetAllGraphicElements(ElementGroupID,
                                                sbInputXML.ToString(), out strGraphicElemList);
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After GetAllGraphicElements");
                if (strMethodReturnValue != null)
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_GETALLGRAPHICELEMENTS_FAILED",
                                    this.GetType().ToString(), "DeleteElementGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                // The same presence test for graphic elements. The two flags are independent, so
                // either type or both may be moved.
                if (ALCommon.GetInnerValue(ref strGraphicElemList, "<GRAPHICELEMENT>", "</GRAPHICELEMENT>") != null)
                {
                    blnMoveGetoDefaultGroup = true;
                }

                //proceed to delete group
                oQueue = new OperationQueue(false);
                // The delete is a single ENTITY DELETE operation that names the group by ID and
                // entity type.
                oOperation = new Operation("ENTITY", "DELETE");
                oOperation.AddParameter("ENTITYID", ElementGroupID.ToString());
                oOperation.AddParameter("ENTITYTYPENAME", "ELEMENTGROUP");
                oQueue.AddOperation(oOperation);
                strReturnXML = oQueue.Xml;
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before deleting elementgroup");
                strOMResult = objOM.Execute(ref strReturnXML);
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After deleting elementgroup");
                //release ref
                oQueue = null;
                oOperation = null;
                objOM = null;
                // A failed delete returns before any renumbering or element move, so nothing else
                // has been changed.
                if (strOMResult != null)
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_FAILED",
                                this.GetType().ToString(), "DeleteElementGroup", null, strOMResult);
                    strOMResult = this.objErrorCommon.ErrorCollectionXML;
                    return strOMResult;
                }

                //update order of the other element groups
                sbInputXML.Remove(0, sbInputXML.Length);
                // Field collection for listing the source's groups with ID and order. The source
                // filter comes from the three source arguments passed next.
                sbInputXML.Append("<FIELDCOLLECTION>;\r\n" +
                                        "                                        <TARGETENTITYFIELDS>\r\n" +
                                        "                                            <FIELD>ELEMENTGROUPID</FIELD><FIELD>ELEMENTGROUPORDER</FIELD>\r\n" +
                                        "                                        </TARGETENTITYFIELDS>\r\n" +
                                        "                                       </FIELDCOLLECTION>");
                // If any of SourceFieldName, SourceFieldValue or RelationshipName is empty,
                // GetAllElementGroups adds no source filter, and the list is not limited to this
                // source.
                strMethodReturnValue = this.GetAllElementGroups(SourceFieldName, SourceFieldValue,
                                                RelationshipName, null, sbInputXML.ToString(), out strGroupList);
                if (strMethodReturnValue != null)
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_GETALLELEMENTGROUPS_FAILED",
                                    this.GetType().ToString(), "DeleteElementGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                xpDoc = new XPathDocument(new System.IO.StringReader(strGroupList));
                xpNav = xpDoc.CreateNavigator();
                // Selects the groups positioned after the deleted one. XPath 1.0 converts both
                // sides of > to numbers, so the quoted order still compares numerically, with '10'
                // greater than '9'. With orders 1 to 4 and group 2 deleted, groups 3 and 4 are
                // selected.
                xpSelect = XPathExpression.Compile("//ELEMENTGROUP [ELEMENTGROUPORDER/text() > '" + strGroupOrder + "']");
                xpItr = xpNav.Select(xpSelect);
                // When the deleted group was the last by order, nothing is selected and no update
                // is sent.
                if (xpItr.Count > 0)
                {
                    updateOrderXML = new StringBuilder();
                    ulOrder = 0;
                    // The root element is named by SourceName, with the source key as its first
                    // child. SourceName P, field F and value 7 give <P><F>7</F>. The values go in
                    // as given.
                    updateOrderXML.AppendFormat("<{0}><{1}>{2}</{3}>", new object[] { SourceName, SourceFieldName, SourceFieldValue, SourceFieldName });
                    while (xpItr.MoveNext())
                    {
                        xpNav = xpItr.Current;
                        // Each selected group is written with its order minus one, so 3 becomes 2
                        // and 4 becomes 3, and the sequence has no gap.
                        ulOrder = Convert.ToUInt64(xpNav.SelectSingleNode("ELEMENTGROUPORDER").Value);
                        xpNav = xpNav.SelectSingleNode("ELEMENTGROUPID");
                        // Each group is wrapped in its own ARTWORKPAGE_ELEMENTGROUP relation
                        // section with a MODIFIED group entry carrying the new order.
                        updateOrderXML.Append("<ARTWORKPAGE_ELEMENTGROUP TYPE='RELATION'>");
                        updateOrderXML.Append("<ELEMENTGROUP MODIFIED='TRUE'><ELEMENTGROUPID>" + xpNav.InnerXml + "</ELEMENTGROUPID>");
                        updateOrderXML.Append("<ELEMENTGROUPORDER>" + (ulOrder - 1) + "</ELEMENTGROUPORDER></ELEMENTGROUP>");
                        updateOrderXML.Append("</ARTWORKPAGE_ELEMENTGROUP>");
                    }
                    updateOrderXML.Append("</" + SourceName + ">");


                    // All renumbered groups go in one UPDATEDATA operation.
                    oQueue = new OperationQueue(false);
                    oOperation = new Operation("ENTITY", "UPDATEDATA");
                    oOperation.AddParameter("INPUTXML", updateOrderXML.ToString());
                    oQueue.AddOperation(oOperation);
                    strReturnXML = oQueue.Xml;
                    objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before updating order of remaining element groups");
                    strOMResult = objOM.Execute(ref strReturnXML);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After updating order of remaining element groups");
                    if (strOMResult != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_UPDATEGROUPORDERING_FAILED",
                                    this.GetType().ToString(), "DeleteElementGroup", null, strOMResult);
                        strOMResult = this.objErrorCommon.ErrorCollectionXML;
                        return strOMResult;
                    }

                    //release memory
                    oQueue = null;
                    oOperation = null;
                    objOM = null;
                }

                // The default group is looked up only when at least one element has to be moved.
                if (blnMoveTetoDefaultGroup || blnMoveGetoDefaultGroup)
                {
                    //Get the default Element Group.
                    loopXML = new StringBuilder();
                    // Source filter for the default-group lookup. It is the same condition
                    // GetAllElementGroups builds, so the default group found belongs to the same
                    // source.
                    loopXML.AppendFormat("<FILTER><FIELDNAME>{0}</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>{1}</FIELDVALUE>",
                                            SourceFieldName, SourceFieldValue);
                    loopXML.AppendFormat("<ISCASESENSITIVE>False</ISCASESENSITIVE><NAVIGATIONPATH>ELEMENTGROUP.{0}</NAVIGATIONPATH></FILTER>",
                                    RelationshipName);


                    sbInputXML.Remove(0, sbInputXML.Length);
                    // Requests the default group's text and graphic element IDs through both
                    // relationship paths. AppendElementsInDefaultGroup counts these to know where
                    // the display order continues.
                    sbInputXML.Append("<FIELDCOLLECTION>\r\n" +
                                            "\t\t                                    <TARGETENTITYFIELDS>\r\n" +
                                                "\t\t\t                                    <FIELD>ELEMENTGROUPID</FIELD>\r\n" +
                                                "\t\t\t                                    <FIELD>ELEMENTGROUPORDER</FIELD>\r\n" +
                                            "\t\t                                    </TARGETENTITYFIELDS>\r\n" +
                                            "\t\t                                    <RELATEDENTITYFIELDS NavigationPath='ELEMENTGROUP.ELEMENTGROUP_TEXTELEMENT'>\r\n" +
                                                "\t\t\t                                    <FIELD>TEXTELEMENTID</FIELD>\r\n" +
                                            "\t\t                                    </RELATEDENTITYFIELDS>\r\n" +
                                            "\t\t                                    <RELATEDENTITYFIELDS NavigationPath='ELEMENTGROUP.ELEMENTGROUP_GRAPHICELEMENT'>\r\n" +
                                                "\t\t\t                                    <FIELD>GRAPHICELEMENTID</FIELD>\r\n" +
                                            "\t\t                                    </RELATEDENTITYFIELDS>\r\n" +
                                        "\t                                    </FIELDCOLLECTION>");
                    // GetDefaultElementGroup adds the ISDEFAULT filter to this source filter.
                    strMethodReturnValue = this.GetDefaultElementGroup(loopXML.ToString(), sbInputXML.ToString(), out strDefGroupXML);
                    if (strMethodReturnValue != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_GETDEFAULTGROUP_FAILED",
                                        this.GetType().ToString(), "DeleteElementGroup", null, strMethodReturnValue);
                        strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                        return strMethodReturnValue;
                    }

                    //determine Default Element Group's ID
                    strDefGroupID = ALCommon.GetInnerValue(ref strDefGroupXML, "<ELEMENTGROUPID>", "</ELEMENTGROUPID>");
                    //release mem
                    xpNav = null;
                    xpDoc = null;
                }

                if (blnMoveTetoDefaultGroup)
                {
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before moving text elements to default element group");
                    // Text elements are appended first. Their starting order is counted from the
                    // default group XML read above, which is not read again before the graphic
                    // move.
                    strMethodReturnValue = this.AppendElementsInDefaultGroup("TEXTELEMENT", "TEXTELEMENTID", "ELEMENTGROUP_TEXTELEMENT",
                                                    ref strDefGroupID, ref strDefGroupXML, ref strTextElemList, ref xpDoc, ref xpNav);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After moving text elements to default element group");
                    if (strMethodReturnValue != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_MOVETETODEFAULTGROUP_FAILED",
                                        this.GetType().ToString(), "DeleteElementGroup", null, strMethodReturnValue);
                        strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                        return strMethodReturnValue;
                    }

                    xpNav = null;
                    xpDoc = null;
                }

                if (blnMoveGetoDefaultGroup)
                {
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Before moving graphic elements to default element group");
                    // Graphic elements are counted against the GRAPHICELEMENT entries of the same
                    // default group XML, so their orders continue the graphic sequence.
                    strMethodReturnValue = this.AppendElementsInDefaultGroup("GRAPHICELEMENT", "GRAPHICELEMENTID", "ELEMENTGROUP_GRAPHICELEMENT",
                                                    ref strDefGroupID, ref strDefGroupXML, ref strGraphicElemList, ref xpDoc, ref xpNav);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "After moving graphic elements to default element group");
                    if (strMethodReturnValue != null)
                    {
                        this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_MOVEGETODEFAULTGROUP_FAILED",
                                        this.GetType().ToString(), "DeleteElementGroup", null, strMethodReturnValue);
                        strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                        return strMethodReturnValue;
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                this.objErrorCommon.AppendError("APENGINE_GROUP_DELETEELEMENTGROUP_EXCEPTION",
                                                this.GetType().ToString(), "DeleteElementGroup", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine DeleteElementGroup Ends");
            }
        }

        /// <summary>
        /// This method is used to fetch Element Groups through a hierarchical search
        /// </summary>
        /// <param name="NSearchInputXML">XML with the necesaary selections to fetch the element groups.</param>
        /// <param name="NSearchOutputXML">returns element group list in XML format</param>
        /// <returns>null in case of success</returns>
        public string GetElementGroup_NSearch(string NSearchInputXML, out string NSearchOutputXML)
        {
            Welbeza.Framework.OMInterface objOM = null;
            // Assigned up front so every exit, including the early error returns, leaves the out
            // parameter set.
            NSearchOutputXML = null;
            string strMethodReturnValue;
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetElementGroup_NSearch Starts");
                this.objErrorCommon = new ALErrorCommon();
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.Language, this.TenantName);

                // Null or empty input is refused without calling OMInterface.
                if (NSearchInputXML != null && NSearchInputXML != "")
                {
                    // GetHierarchialData writes its result straight into the out parameter through
                    // ref.
                    strMethodReturnValue = objOM.GetHierarchialData(NSearchInputXML, ref NSearchOutputXML);
                }
                else
                {
                    //Invalid input xml
                    NSearchOutputXML = null;
                    this.objErrorCommon.AppendError("APENGINE_GROUP_GETELEMENTGROUP_NSEARCH_INVALIDINPUTXML_FAILED",
                                this.GetType().ToString(), 
                                "GetElementGroup_NSearch", 
                                null, 
                                null);                  
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                if (strMethodReturnValue != null)
                {
                    // On failure any partial output is discarded before the error is returned.
                    NSearchOutputXML = null;
                    this.objErrorCommon.AppendError("APENGINE_GROUP_GETELEMENTGROUP_NSEARCH_FAILED",
                                this.GetType().ToString(), "GetElementGroup_NSearch", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                // Reached only when strMethodReturnValue is null, so this returns null on success.
                return strMethodReturnValue;
            }
            catch (Exception exc)
            {
                NSearchOutputXML = null;
                this.objErrorCommon.AppendError("APENGINE_GROUP_GETELEMENTGROUP_NSEARCH_EXCEPTION",
                                                this.GetType().ToString(), "GetElementGroup_NSearch", exc, ReturnErrorXML);
                ReturnErrorXML = this.objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine GetElementGroup_NSearch Ends");
            }
        }

        #endregion Interface methods

        #region Internal Methods

        /// <summary>
        /// This method is used to append elements to the default element group
        /// </summary>
        /// <param name="ElementType">type of element</param>
        /// <param name="FieldName">field with the element's ID</param>
        /// <param name="RelationShipName">relationship between Group group to the element</param>
        /// <param name="DefaultElementGroupID">defaukt grou's ID</param>
        /// <param name="DefaultGroupXML">XML for default group</param>
        /// <param name="ElementListXML">XML with all the elemnts</param>
        /// <returns>null in case of success</returns>
        private string AppendElementsInDefaultGroup(string ElementType, string FieldName, string RelationShipName,
                                                        ref string DefaultElementGroupID, ref string DefaultGroupXML,
                                                        ref string ElementListXML, ref XPathDocument xpDoc,
                                                        ref XPathNavigator xpNav)
        {
            // Attaches a list of elements of one type to the default group and numbers them after
            // the elements it already has. It does this in two UpdateElementGroup calls: one adds
            // the relation entries, the other sets ELEMENTDISPLAYORDER. xpDoc and xpNav are passed
            // by reference, so the caller's variables end up holding this method's last navigator.
            string strMethodReturnValue = null; ;
            string strOutputXML = null;
            int iOrder = 0;
            XPathNodeIterator xpItr;
            StringBuilder sbInputXML = new StringBuilder();
            StringBuilder sbInputXMLforGroup = new StringBuilder();
            try
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine AppendElementsInDefaultGroup Starts");
                //first determine the # of elements already in the group
                xpDoc = new XPathDocument(new System.IO.StringReader(DefaultGroupXML));
                xpNav = xpDoc.CreateNavigator();
                xpItr = xpNav.Select("//" + ElementType);

                iOrder = xpItr.Count + 1;
                // Cleared before reuse; the same ref variables are then pointed at the element
                // list.
                xpDoc = null;
                xpNav = null;
                xpItr = null;


                //parse ElementXML and extract elements and map them up in default group
                xpDoc = new XPathDocument(new System.IO.StringReader(ElementListXML));
                xpNav = xpDoc.CreateNavigator();
                xpItr = xpNav.Select("//" + ElementType);
                // Order document: the group ID followed by one relation section, holding a
                // MODIFIED entry with its new display order for each element.
                sbInputXML.AppendFormat("<ELEMENTGROUP><ELEMENTGROUPID>{0}</ELEMENTGROUPID><{1} TYPE='RELATION'>",
                            DefaultElementGroupID, RelationShipName);
                // Association document: the group ID followed by one relation entry for each
                // element, with the element ID as its text.
                sbInputXMLforGroup.AppendFormat("<ELEMENTGROUP><ELEMENTGROUPID>{0}</ELEMENTGROUPID>",
                                                DefaultElementGroupID);
                while (xpItr.MoveNext())
                {
                    xpNav = xpItr.Current;
                    // Both documents take the element ID from the FieldName child of each node.
                    // IDs 5 and 8 give association entries 5 and 8, and order entries 3 and 4 when
                    // two elements were already present.
                    sbInputXMLforGroup.AppendFormat("<{0} TYPE='RELATION'>{1}</{2}>",
                                    RelationShipName, xpNav.SelectSingleNode(FieldName).InnerXml,
                                    RelationShipName);
                    sbInputXML.AppendFormat("<{0} MODIFIED='TRUE'>", ElementType);
                    sbInputXML.AppendFormat("<{0}>{1}</{2}>", FieldName, xpNav.SelectSingleNode(FieldName).InnerXml, FieldName);
                    sbInputXML.AppendFormat("<ELEMENTDISPLAYORDER>{0}</ELEMENTDISPLAYORDER>", iOrder++);
                    sbInputXML.AppendFormat("</{0}>", ElementType);
                }
                sbInputXML.AppendFormat("</{0}></ELEMENTGROUP>", RelationShipName);
                sbInputXMLforGroup.Append("</ELEMENTGROUP>");

                strOutputXML = sbInputXMLforGroup.ToString();
                // The association is sent first. The order update follows only if it succeeded.
                strMethodReturnValue = this.UpdateElementGroup(ref strOutputXML);
                if (strMethodReturnValue != null)
                {
                    // UpdateElementGroup has already replaced objErrorCommon with its own
                    // collector, so this entry joins that collection.
                    this.objErrorCommon.AppendError("APENGINE_GROUP_APPENDELEMENTSINDEFAULTGROUP_FAILED",
                                this.GetType().ToString(), "AppendElementsInDefaultGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                // The order document is sent as a second UPDATEDATA.
                strOutputXML = sbInputXML.ToString();

                strMethodReturnValue = this.UpdateElementGroup(ref strOutputXML);
                if (strMethodReturnValue != null)
                {
                    this.objErrorCommon.AppendError("APENGINE_GROUP_APPENDELEMENTSINDEFAULTGROUP_FAILED",
                                this.GetType().ToString(), "AppendElementsInDefaultGroup", null, strMethodReturnValue);
                    strMethodReturnValue = this.objErrorCommon.ErrorCollectionXML;
                    return strMethodReturnValue;
                }
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine AppendElementsInDefaultGroup Ends");
                return null;
            }
            catch (Exception exc)
            {
                // With no finally block, the end entry is logged on each exit path separately. The
                // exception is rethrown, and DeleteElementGroup's catch records it.
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "ElementGroup.cs", SessionID.ToString(), "Engine AppendElementsInDefaultGroup Ends");
                throw exc;
            }
        }
        #endregion Internal Methods
    }
}
