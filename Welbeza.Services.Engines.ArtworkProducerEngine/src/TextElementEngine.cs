/*
 * Creates, updates, reads and deletes text elements that belong to an element group. Create,
 * update and delete each put one ENTITY operation in an OperationQueue and run it through
 * OMInterface.Execute, while the read methods build a SEARCH XML and pass it to
 * OMInterface.GetData or ServiceOperations.NSearch. Deleting with reordering first looks up the
 * owning group, then deletes the element, then moves every later sibling's display order down by
 * one through ArtworkProducerEngine.ObjectReordering. Every public method returns null on success
 * and an error-collection XML on failure, and hands its data back through ref or out parameters.
 * Each call replaces the shared objErrorCommon field, so concurrent calls on one instance share
 * that error state.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Text;

using Welbeza;
using Welbeza.Framework;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// Engine for text elements; UserID, Language, TenantName and SessionID are not declared here
    /// and come from ALBaseEngine, and every OMInterface and helper engine below is built from the
    /// same three identity values.
    /// </summary>
    public class TextElementEngine : ALBaseEngine
    {

        #region Private Members

        /// <summary>
        /// Holds the Execute result in CreateTextElement and UpdateTextElement; the read and delete
        /// methods declare a local ErrorXML that hides this field.
        /// </summary>
        private String ErrorXML;

        /// <summary>
        /// Replaced at the start of every public method, so the errors collected and read back
        /// through ErrorCollectionXML belong to the current call only.
        /// </summary>
        private Welbeza.ALErrorCommon objErrorCommon;
        /// <summary>
        /// Passed as the inner error to AppendError in each catch block and then overwritten with
        /// the new collection, so the value passed in is whatever an earlier catch on this instance
        /// left (null on the first).
        /// </summary>
        private String ReturnErrorXML;

        #endregion Private Members

        #region Public Methods

        /// <summary>
        /// Uses the base class defaults for user, language and tenant.
        /// </summary>
        public TextElementEngine() : base() { }

        /// <summary>
        /// Stores the caller's identity in the base class; every later OMInterface call runs as
        /// this user and tenant.
        /// </summary>
        public TextElementEngine(UInt64 UserID, String Language, String TenantName)
            : base(UserID, Language, TenantName)
        { }


        /*
        '*******************************************************************************
        ' Routine Name : CreateTextElement
        '
        ' Description  : This routine Create a TextElement
        '
        ' 
        ' Inputs       : TextElementXML, UserID, Language, TenantName
        '
        ' Outputs      :
        '
        '         TRUE   <ERROR XML>         
        '         FALSE  <RESULT>
        '                      <RETURNVALUE>
        '                        <TEXTELEMENTID></TEXTELEMENTID>
        '                      </RETURNVALUE>
        '                </RESULT>'
        '
        '*******************************************************************************
        */
        public String CreateTextElement(ref String TextElementXML)
        {
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            String strResultXML = null;
            OMInterface objOMInterface = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine CreateTextElement Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();
                // A queue holding a single operation; its Xml becomes the request that Execute
                // runs.
                objOperationQueue = new OperationQueue(false);
                // CREATEDATA on an ENTITY, with the caller's text element XML passed unchanged as
                // INPUTXML.
                objOperation = new Operation(@"ENTITY", @"CREATEDATA");
                objOperation.AddParameter(@"INPUTXML", TextElementXML);
                objOperationQueue.AddOperation(objOperation);
                // Passed by ref to Execute, which may replace it with the result that
                // ProcessReturnXML reads afterwards.
                strResultXML = objOperationQueue.Xml;
                objOMInterface = new OMInterface(UserID, Language, TenantName);
                // Execute returns null on success and error XML on failure; the rest of the method
                // branches only on that null check.
                ErrorXML = objOMInterface.Execute(ref strResultXML);
                // On success the caller's TextElementXML is overwritten through the ref parameter
                // with the processed result, which the header describes as holding the new
                // TEXTELEMENTID.
                if (ErrorXML != null)
                {
                    // Wraps the data layer's error under this method's failure code, so the
                    // returned collection holds both levels.
                    objErrorCommon.AppendError(@"APENGINE_TE_CREATETEXTELEMENT_FAILED", this.GetType().ToString(), @"CreateTextElement", null, ErrorXML);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ErrorXML;
                }
                else
                    TextElementXML = ArtworkProducerEngine.ProcessReturnXML(ref strResultXML, @"CREATEDATA");
                // Only reached on success, where ErrorXML is null, so the caller gets null and
                // reads the result from TextElementXML.
                return ErrorXML;
            }
            catch (Exception Ex)
            {
                // Any exception, including one from ProcessReturnXML, becomes an error collection
                // instead of escaping to the caller.
                objErrorCommon.AppendError(@"APENGINE_TE_CREATETEXTELEMENT_EXCEPTION", this.GetType().ToString(), @"CreateTextElement", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Runs on every path, including the returns inside try and catch, so each Starts
                // log line gets a matching Ends.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine CreateTextElement Ends");
            }
        }


        /*
          '*******************************************************************************
        ' Routine Name : UpdateTextElement
        '
        ' Description  : This routine Updates a TextElement 
        '
        ' 
        ' Inputs       : TextElementXML, UserID, Language, TenantName
        '
        ' Outputs      :
        '
        '         TRUE   <ERROR XML>         
        '         FALSE  <RESULT>
        '                      <RETURNVALUE>
        '                        <TEXTELEMENTID></TEXTELEMENTID>
        '                      </RETURNVALUE>
        '                </RESULT>'
        '
        '*******************************************************************************
         */

        public String UpdateTextElement(ref String TextElementXML)
        {
            OperationQueue objOperationQueue = null;
            Operation objOperation = null;
            String strResultXML = null;
            OMInterface objOMInterface = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine UpdateTextElement Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();
                objOperationQueue = new OperationQueue(false);
                // Same flow as CreateTextElement, but with an UPDATEDATA operation carrying the
                // caller's XML.
                objOperation = new Operation(@"ENTITY", @"UPDATEDATA");
                objOperation.AddParameter(@"INPUTXML", TextElementXML);
                objOperationQueue.AddOperation(objOperation);
                strResultXML = objOperationQueue.Xml;
                objOMInterface = new OMInterface(UserID, Language, TenantName);
                // A null result means the update succeeded; non-null is error XML from the data
                // layer.
                ErrorXML = objOMInterface.Execute(ref strResultXML);
                if (ErrorXML != null)
                {
                    // Failure leaves the caller's TextElementXML unchanged, because the ref
                    // parameter is written only on the success branch.
                    objErrorCommon.AppendError(@"APENGINE_TE_UPDATETEXTELEMENT_FAILED", this.GetType().ToString(), @"UpdateTextElement", null, ErrorXML);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ErrorXML;
                }
                else
                    TextElementXML = ArtworkProducerEngine.ProcessReturnXML(ref strResultXML, @"CREATEDATA");
                // Null here, since the failure branch has already returned.
                return ErrorXML;
            }
            catch (Exception Ex)
            {
                // Exceptions are turned into an error collection tagged with the update exception
                // code.
                objErrorCommon.AppendError(@"APENGINE_TE_UPDATETEXTELEMENT_EXCEPTION", this.GetType().ToString(), @"UpdateTextElement", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Logged on all exit paths.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine UpdateTextElement Ends");
            }
        }



        /*************************************
           ' Routine Name  : GetAllTextElements
           ' Description    : This routine Get All Text Elements
           ' Inputs         : 
                              String GroupID,
                              String FieldCollectionXML
           ' Output         : String FieldList
        ' Return Value   :
              '         TRUE    <ERROR XML>         
              '         FALSE   NOTHING
         *************************************/
        public String GetAllTextElements(UInt64 GroupID, String FieldCollectionXML, out String FieldList)
        {
            StringBuilder SpecificDataXML = null;
            OMInterface objOMInterface = null;
            String TextElementList = null;
            String ErrorXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine GetAllTextElements Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                SpecificDataXML = new StringBuilder();

                // Builds one SEARCH request for TEXTELEMENT entities; its sort and filter parts
                // follow.
                SpecificDataXML.Append(@"<SEARCH>");
                SpecificDataXML.Append(@"<TARGETOBJECT>" + "TEXTELEMENT" + "</TARGETOBJECT>");
                SpecificDataXML.Append(@"<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");


                // With no field collection, results are always sorted by ELEMENTDISPLAYORDER
                // ascending. With one, the sort is added only if that name occurs anywhere in the
                // text (a plain substring test), so a collection without the field leaves the
                // order to GetData.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    if (FieldCollectionXML.Contains("ELEMENTDISPLAYORDER"))
                    {
                        SpecificDataXML.Append(@"<SORTCOLUMN>ELEMENTDISPLAYORDER</SORTCOLUMN>");
                        SpecificDataXML.Append(@"<SORTORDER>ASC</SORTORDER>");
                    }
                }
                else
                {
                    
                        SpecificDataXML.Append(@"<SORTCOLUMN>ELEMENTDISPLAYORDER</SORTCOLUMN>");
                        SpecificDataXML.Append(@"<SORTORDER>ASC</SORTORDER>");
                }

                // A single filter: ELEMENTGROUPID equal to GroupID, reached through the group's
                // relation path, so only text elements linked to that group match.
                SpecificDataXML.Append(@"<FILTERLIST><FILTER>");

                SpecificDataXML.Append(@"<FIELDNAME>ELEMENTGROUPID</FIELDNAME>");
                SpecificDataXML.Append(@"<OPERATOR>EQUALTO</OPERATOR>");
                // GroupID is a UInt64, so ToString gives plain decimal digits and nothing needs
                // escaping inside the XML.
                SpecificDataXML.Append(@"<FIELDVALUE>" + GroupID.ToString() + "</FIELDVALUE>");
                SpecificDataXML.Append(@"<NAVIGATIONPATH>ELEMENTGROUP.ELEMENTGROUP_TEXTELEMENT</NAVIGATIONPATH>");
                SpecificDataXML.Append(@"<ISCASESENSITIVE>False</ISCASESENSITIVE>");


                SpecificDataXML.Append(@"</FILTER></FILTERLIST>");
                SpecificDataXML.Append(@"</SEARCH>");

                objOMInterface = new OMInterface(UserID, Language, TenantName);

                // An empty string is treated like null, and in both cases null is passed to
                // GetData rather than an empty field collection.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    ErrorXML = objOMInterface.GetData(SpecificDataXML.ToString(), FieldCollectionXML, ref TextElementList);
                }
                else
                {
                    ErrorXML = objOMInterface.GetData(SpecificDataXML.ToString(), null, ref TextElementList);

                }

                // The out parameter is set to "" on every failure path, since C# requires it to be
                // assigned before returning.
                if (ErrorXML != null)
                {
                    FieldList = "";
                    objErrorCommon.AppendError(@"APENGINE_TE_GETALLTEXTELEMENTS_FAILED", this.GetType().ToString(), @"GetAllTextElements", null, ErrorXML);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ErrorXML;
                }
                else
                {
                    // Success returns null and gives the raw GetData result XML through FieldList.
                    FieldList = TextElementList;
                    return null;
                }

            }
            catch (Exception Ex)
            {
                // Exceptions also give an empty FieldList, so callers never see an unassigned or
                // stale list.
                FieldList = "";
                objErrorCommon.AppendError(@"APENGINE_TE_GETALLTEXTELEMENTS_EXCEPTION", this.GetType().ToString(), @"GetAllTextElements", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Logged on all exit paths.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine GetAllTextElements Ends");
            }
        }


        /*************************************
             ' Routine Name  ; GetTextElement
             
             ' Description    : This routine Gets a Text Element
          ' Inputs         : 
                            ulong TextElementID,
                            String FieldCollectionXML
             ' Output         : String TextElementXML
             ' Return Value   :
                '         TRUE    <ERROR XML>         
                '         FALSE   NOTHING
          *************************************/

        public String GetTextElement(UInt64 TextElementID, String FieldCollectionXML, out String TextElementXML)
        {
            StringBuilder SpecificDataXML = null;
            OMInterface objOMInterface = null;
            String ResultXML = null;
            String ErrorXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine GetTextElement Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                SpecificDataXML = new StringBuilder();

                // Same SEARCH shape as GetAllTextElements, but with no sort and a filter on the
                // element's own id.
                SpecificDataXML.Append(@"<SEARCH>");
                SpecificDataXML.Append(@"<TARGETOBJECT>" + "TEXTELEMENT" + "</TARGETOBJECT>");
                SpecificDataXML.Append(@"<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");

                SpecificDataXML.Append(@"<FILTERLIST><FILTER>");

                // TEXTELEMENTID EQUALTO the given id, with the navigation path on TEXTELEMENT
                // itself, so at most the one element is targeted.
                SpecificDataXML.Append(@"<FIELDNAME>TEXTELEMENTID</FIELDNAME>");
                SpecificDataXML.Append(@"<OPERATOR>EQUALTO</OPERATOR>");
                SpecificDataXML.Append(@"<FIELDVALUE>" + TextElementID.ToString() + "</FIELDVALUE>");
                SpecificDataXML.Append(@"<NAVIGATIONPATH>TEXTELEMENT</NAVIGATIONPATH>");
                SpecificDataXML.Append(@"<ISCASESENSITIVE>False</ISCASESENSITIVE>");

                SpecificDataXML.Append(@"</FILTER></FILTERLIST>");
                SpecificDataXML.Append(@"</SEARCH>");

                objOMInterface = new OMInterface(UserID, Language, TenantName);

                // An empty field collection is passed as null, the same as in GetAllTextElements.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    ErrorXML = objOMInterface.GetData(SpecificDataXML.ToString(), FieldCollectionXML, ref ResultXML);
                }
                else
                {
                    ErrorXML = objOMInterface.GetData(SpecificDataXML.ToString(), null, ref ResultXML);

                }

                if (ErrorXML != null)
                {
                    // Failure returns error XML and an empty TextElementXML.
                    TextElementXML = "";
                    objErrorCommon.AppendError(@"APENGINE_TE_GETTEXTELEMENT_FAILED", this.GetType().ToString(), @"GetTextElement", null, ErrorXML);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ErrorXML;
                }
                else
                {
                    // Success gives the GetData result unchanged; the method does not check
                    // whether it actually contains an element.
                    TextElementXML = ResultXML;
                    return null;
                }

            }
            catch (Exception Ex)
            {
                // The out parameter must be assigned on the exception path too.
                TextElementXML = "";
                objErrorCommon.AppendError(@"APENGINE_TE_GETTEXTELEMENT_EXCEPTION", this.GetType().ToString(), @"GetTextElement", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Logged on all exit paths.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine GetTextElement Ends");
            }
        }

        /*************************************
         ' Routine Name  ; DeleteTextElements
         ' Description    : This routine Deletes Text Elements
         ' Inputs         : String TextElementIDList
         ' Output         : none 
         ' Return Value   :
            '         TRUE   <ERROR XML>         
            '         FALSE  NOTHING
      *************************************/
        public String DeleteTextElements(String TextElementIDList)
        {
            String ErrorXML = null;
            String[] aryTextElementID;
            int i;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine DeleteTextElements Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                // A null or empty list is rejected before anything is deleted and returns the
                // invalid-input error.
                if (TextElementIDList != null && TextElementIDList != "")
                {
                    // Ids are separated by ';'. For example, "12;;34;" splits into "12", "", "34",
                    // "", the empty tokens are skipped, and elements 12 and 34 are deleted in that
                    // order.
                    aryTextElementID = TextElementIDList.Split(';');
                    for (i = 0; i < aryTextElementID.Length; i++)
                    {
                        if (aryTextElementID[i] != null && aryTextElementID[i] != "")
                        {
                            // Each id goes through DeleteTextElement, so every deletion also
                            // reorders its group's remaining elements. A non-numeric token such as
                            // "abc" makes Convert.ToUInt64 throw, which the catch block reports.
                            ErrorXML = DeleteTextElement(Convert.ToUInt64(aryTextElementID[i]));
                        }
                        // Stops at the first failure; elements deleted before it stay deleted.
                        if (ErrorXML != null)
                        {
                            break;
                        } // End If
                    }// End For
                }
                else
                {
                    //Invalid input
                    objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENTS_INVALIDINPUT_FAILED", this.GetType().ToString(), @"DeleteTextElements", null, null);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ErrorXML;
                }

                // Wraps the failing element's error collection under the list-level failure code.
                if (ErrorXML != null)
                {
                    objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENTS_FAILED", this.GetType().ToString(), @"DeleteTextElements", null, ErrorXML);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ErrorXML;
                }
                else
                    return null;

            }
            catch (Exception Ex)
            {
                // An exception partway through also leaves earlier deletions in place.
                objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENTS_EXCEPTION", this.GetType().ToString(), @"DeleteTextElements", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Logged on all exit paths.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine DeleteTextElements Ends");
            }
        }

        /*************************************
        ' Routine Name  : DeleteTextElement
        ' Description    : This routine Deletes Text Element
        ' Inputs         : UInt64 TextElementID
        ' Output         : none 
       ' Return Value   :
            '         TRUE   <ERROR XML>         
            '         FALSE  NOTHING
       *************************************/
        public String DeleteTextElement(UInt64 TextElementID)
        {

            #region Digital Asset Management Changes

            OperationQueue OperationQueueObj = null;
            Operation OperationObj = null;
            String InputXML = null;
            Welbeza.Framework.OMInterface OMInterfaceObj = null;
            String ErrorXML = null;

            ElementGroupEngine ElementGroupEngineObj = null;
            String tempInputXML = null;
            StringBuilder ElementGroupFiltersXML = null;
            StringBuilder ElementGroupfieldCollectionXML = null;
            String ElementGroupList = null;

            #endregion


            ArtworkProducerEngine ArtworkProducerEngineObj = null;
            XPathDocument Document;
            XPathNavigator Navigator;
            XPathExpression Expression;
            XPathNavigator Node;
            XPathNodeIterator Iterator;

            StringBuilder ReOrderXML;
            UInt64 TextElementDisplayOrder = 0;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine DeleteTextElement Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                #region Digital Asset Management Changes


                // Looks up the element group linked to this text element before deleting it, since
                // the search reaches the group through this element's id and the relation.
                ElementGroupFiltersXML = new StringBuilder();

                //GetElementGroupCollection - to get the ElementGroupID...

                ElementGroupFiltersXML.Append(@"<SEARCH><TARGETOBJECT>ELEMENTGROUP</TARGETOBJECT>");
                ElementGroupFiltersXML.Append(@"<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                ElementGroupFiltersXML.Append(@"<FILTERLIST>");
                ElementGroupFiltersXML.Append(@"<FILTER><FIELDNAME>TEXTELEMENTID</FIELDNAME><OPERATOR>EQUALTO</OPERATOR><FIELDVALUE>");
                ElementGroupFiltersXML.Append(TextElementID);
                ElementGroupFiltersXML.Append(@"</FIELDVALUE>");
                ElementGroupFiltersXML.Append(@"<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                ElementGroupFiltersXML.Append(@"<NAVIGATIONPATH>ELEMENTGROUP.ELEMENTGROUP_TEXTELEMENT</NAVIGATIONPATH></FILTER>");
                ElementGroupFiltersXML.Append(@"</FILTERLIST></SEARCH>");

                // Asks for the group id and, through the group's text element relation, each
                // related element's id and display order; the reordering below depends on this
                // list covering the group's other text elements.
                ElementGroupfieldCollectionXML = new StringBuilder();

                ElementGroupfieldCollectionXML.Append(@"<FIELDCOLLECTION>");
                ElementGroupfieldCollectionXML.Append(@"<TARGETENTITYFIELDS><FIELD>ELEMENTGROUPID</FIELD></TARGETENTITYFIELDS>");
                ElementGroupfieldCollectionXML.Append(@"<RELATEDENTITYFIELDS NavigationPath='ELEMENTGROUP.ELEMENTGROUP_TEXTELEMENT'>");
                ElementGroupfieldCollectionXML.Append(@"<FIELD>TEXTELEMENTID</FIELD><FIELD>ELEMENTDISPLAYORDER</FIELD>");
                ElementGroupfieldCollectionXML.Append(@"</RELATEDENTITYFIELDS>");
                ElementGroupfieldCollectionXML.Append(@"</FIELDCOLLECTION>");

                ElementGroupEngineObj = new ElementGroupEngine(UserID, Language, TenantName);

                // If this lookup fails, nothing is deleted and the group-lookup failure code is
                // returned.
                ErrorXML = ElementGroupEngineObj.GetElementGroup(ElementGroupFiltersXML.ToString(), ElementGroupfieldCollectionXML.ToString(), out ElementGroupList);

                if (ErrorXML == null)
                {
                    #region Existing code
                    OperationQueueObj = new OperationQueue(false);
                    // The delete itself is one DELETE operation identified by ENTITYID and
                    // ENTITYTYPENAME.
                    OperationObj = new Operation(@"ENTITY", @"DELETE");
                    OperationObj.AddParameter(@"ENTITYID", TextElementID.ToString());
                    OperationObj.AddParameter(@"ENTITYTYPENAME", @"TEXTELEMENT");
                    OperationQueueObj.AddOperation(OperationObj);
                    InputXML = OperationQueueObj.Xml;
                    OMInterfaceObj = new OMInterface(UserID, Language, TenantName);
                    ErrorXML = OMInterfaceObj.Execute(ref InputXML);
                    //If the deletion was successfull..
                    if (ErrorXML == null)
                    {
                        // Parses the group list fetched before the delete, so it still contains
                        // the deleted element and its old display order.
                        Document = new XPathDocument(new StringReader(ElementGroupList));

                        Navigator = Document.CreateNavigator();

                        // Finds the deleted element's node by comparing the TEXTELEMENTID text to
                        // the id's decimal string.
                        Expression = XPathExpression.Compile(@"//TEXTELEMENT [TEXTELEMENTID/text() = '" + TextElementID.ToString() + @"']");

                        Node = Navigator.SelectSingleNode(Expression);

                        Iterator = null;

                        // Reads that element's display order; the later sibling selection is
                        // relative to it.
                        Node = Node.SelectSingleNode(@"ELEMENTDISPLAYORDER");

                        // With no display order there is nothing to shift, and the method returns
                        // success right after the delete.
                        if (Node != null)
                        {
                            // number() compares the orders numerically, not as text. For example,
                            // with orders 1, 2, 3, 4 and order 2 deleted, this selects the
                            // elements at 3 and 4.
                            Expression = XPathExpression.Compile(@"//TEXTELEMENT [number(ELEMENTDISPLAYORDER/text()) > " + Node.Value + @"]");

                            Iterator = Navigator.Select(Expression);

                            // If the deleted element was last in order, no siblings follow it and
                            // no reordering request is sent.
                            if (Iterator.Count > 0)
                            {
                                // Navigator now points at the group id node instead of the
                                // document root; the first matching ELEMENTGROUPID is used.
                                Navigator = Navigator.SelectSingleNode(@"//ELEMENTGROUPCOLLECTION/ELEMENTGROUP/ELEMENTGROUPID");

                                if (Navigator != null && Navigator.Value != "")
                                {
                                    ReOrderXML = new StringBuilder();
                                    // Starts a relation update for that group; each selected
                                    // sibling is added as a TEXTELEMENT marked MODIFIED.
                                    ReOrderXML.AppendFormat(@"<ELEMENTGROUP><ELEMENTGROUPID>{0}</ELEMENTGROUPID><ELEMENTGROUP_TEXTELEMENT TYPE='RELATION'>", Navigator.Value);

                                    while (Iterator.MoveNext())
                                    {
                                        // The order is parsed as UInt64; for the example above, 3
                                        // and 4 become 2 and 3, so the orders stay contiguous as
                                        // 1, 2, 3.
                                        TextElementDisplayOrder = Convert.ToUInt64(Iterator.Current.SelectSingleNode(@"ELEMENTDISPLAYORDER").Value);

                                        ReOrderXML.AppendFormat(@"<TEXTELEMENT MODIFIED='TRUE'><TEXTELEMENTID>{0}</TEXTELEMENTID><ELEMENTDISPLAYORDER>{1}</ELEMENTDISPLAYORDER></TEXTELEMENT>",
                                            Iterator.Current.SelectSingleNode(@"TEXTELEMENTID").Value,
                                            TextElementDisplayOrder - 1
                                            );
                                    } // End while Iterator.MoveNext()

                                    ReOrderXML.Append(@"</ELEMENTGROUP_TEXTELEMENT></ELEMENTGROUP>");

                                    ArtworkProducerEngineObj = new ArtworkProducerEngine(UserID, Language, TenantName);
                                    tempInputXML = ReOrderXML.ToString();
                                    // ObjectReordering receives the assembled XML by ref, so it is
                                    // copied into a local first.
                                    ErrorXML = ArtworkProducerEngineObj.ObjectReordering(ref tempInputXML);

                                    // By this point the element has already been deleted; a
                                    // reorder failure returns an error but does not restore the
                                    // element.
                                    if (ErrorXML != null)
                                    {
                                        objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENT_OBJECTREORDERING_FAILED", this.GetType().ToString(), @"DeleteTextElement", null, ErrorXML);
                                        ErrorXML = objErrorCommon.ErrorCollectionXML;
                                        return ErrorXML;
                                    } // End If ErrorXML != null
                                } // End If Navigator != null && Navigator.Value
                            } // End If Iterator.Count > 0
                        } //End if Node != null                        
                    } // endifErrorXML == null
                    else
                    {
                        // The delete failed, so no reordering is attempted.
                        objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENT_FAILED", this.GetType().ToString(), @"DeleteTextElement", null, ErrorXML);
                        ErrorXML = objErrorCommon.ErrorCollectionXML;
                        return ErrorXML;
                    }
                    #endregion Existing code
                } // End If ErrorXML == null
                else
                {
                    // Group lookup failed, so no delete was sent.
                    objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENT_GETELEMENTGROUP_FAILED", this.GetType().ToString(), @"DeleteTextElement", null, ErrorXML);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ErrorXML;

                } // end If

                #endregion Digital Asset Management Changes

                // Only reached when every step succeeded or reordering was skipped, so ErrorXML is
                // null here.
                return ErrorXML;
            }
            catch (Exception Ex)
            {
                // Exceptions, including XML parsing or number conversion errors, are reported with
                // this code; steps already committed stay committed.
                objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENTFAILED", this.GetType().ToString(), @"DeleteTextElement", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Logged on all exit paths.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine DeleteTextElement Ends");
            }
        }

        /*************************************
       ' Routine Name  : DeleteTextElementWOReOrdering
       ' Description    : This routine Deletes Text Element without reordering the remaining elements
       ' Inputs         : UInt64 TextElementID
       ' Output         : none 
      ' Return Value   :
           '         TRUE   <ERROR XML>         
           '         FALSE  NOTHING
      *************************************/
        public String DeleteTextElementWOReOrdering(UInt64 TextElementID)
        {

            OperationQueue OperationQueueObj = null;
            Operation OperationObj = null;
            String InputXML = null;
            Welbeza.Framework.OMInterface OMInterfaceObj = null;
            String ErrorXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine DeleteTextElementWOReOrdering Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                // Sends the same DELETE operation as DeleteTextElement but skips the group lookup
                // and reordering. The remaining orders keep their gap, so deleting order 2 of 1 to
                // 4 leaves 1, 3, 4.
                OperationQueueObj = new OperationQueue(false);
                OperationObj = new Operation(@"ENTITY", @"DELETE");
                OperationObj.AddParameter(@"ENTITYID", TextElementID.ToString());
                OperationObj.AddParameter(@"ENTITYTYPENAME", @"TEXTELEMENT");
                OperationQueueObj.AddOperation(OperationObj);
                InputXML = OperationQueueObj.Xml;
                OMInterfaceObj = new OMInterface(UserID, Language, TenantName);
                // A null result means the delete succeeded.
                ErrorXML = OMInterfaceObj.Execute(ref InputXML);
                if (ErrorXML != null)
                {
                    // Wraps the data layer error under the delete failure code.
                    objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENT_FAILED", this.GetType().ToString(), @"DeleteTextElement", null, ErrorXML);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                    return ErrorXML;
                }
                else
                    return ErrorXML;
            }
            catch (Exception Ex)
            {
                // Exceptions become an error collection tagged with this method's name.
                objErrorCommon.AppendError(@"APENGINE_TE_DELETETEXTELEMENTFAILED", this.GetType().ToString(), @"DeleteTextElementWOReOrdering", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Logged on all exit paths.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine DeleteTextElementWOReOrdering Ends");
            }
        }




        /*
         '*******************************************************************************
        ' Routine Name : GetAllTextAndGraphicElementsWithValue
        '
        ' Description  : This routine will be used to get all the TEXTELEMENT data with their value from given ELEMENTGROUP.
        '
        ' 
        ' Inputs       : ulong GroupID, string AssociationXML, ref string TextAndGraphicElementList
        '
        ' Output       : error XML if there is an error.
        '
        '*******************************************************************************
        */
        public String GetAllTextAndGraphicElementsWithValue(String GroupID, String AssociationXML, ref String TextAndGraphicElementList)
        {
            String ErrorXML = null;
            ServiceOperations serviceOperations = null;
            String FilterXML = null;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine GetAllTextAndGraphicElementsWithValue Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                // Unlike the other methods, this one goes through ServiceOperations instead of
                // building the SEARCH XML by hand.
                serviceOperations = new ServiceOperations(UserID, Language, TenantName);

                // Filters ELEMENTGROUP on ELEMENTGROUPID equal to GroupID; GroupID is a string
                // here and is passed through without numeric conversion.
                FilterXML = serviceOperations.CreateFilterXML("ELEMENTGROUPID", GroupID, "ELEMENTGROUP");

                // AssociationXML is passed through unchanged, and the search result is written
                // into the caller's ref parameter.
                ErrorXML = serviceOperations.NSearch(FilterXML, AssociationXML, ref TextAndGraphicElementList);

                // Failure wraps the search error; success leaves ErrorXML null, so the single
                // return below covers both cases.
                if (ErrorXML != null)
                {
                    objErrorCommon.AppendError(@"APENGINE_TE_GETALLTEXTANDGRAPHICELEMENTSWITHVALUE_FAILED", this.GetType().ToString(), @"GetAllTextAndGraphicElementsWithValue", null, ErrorXML);
                    ErrorXML = objErrorCommon.ErrorCollectionXML;
                } // end if

                return ErrorXML;
            }
            catch (Exception Ex)
            {
                // Exceptions become an error collection tagged with this method's exception code.
                objErrorCommon.AppendError(@"APENGINE_TE_GETALLTEXTANDGRAPHICELEMENTSWITHVALUE_EXCEPTION", this.GetType().ToString(), @"GetAllTextAndGraphicElementsWithValue", Ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Logged on all exit paths.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "TextElement.cs", SessionID.ToString(), @"Engine GetAllTextAndGraphicElementsWithValue Ends");
            }
        }

        #endregion Public Methods
    }

}
