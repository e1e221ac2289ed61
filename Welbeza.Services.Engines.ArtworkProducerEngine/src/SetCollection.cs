/*
 * Provides create, update, read and delete operations for SETCOLLECTION entities by turning each
 * request into operation-queue XML or SEARCH XML and handing it to OMInterface under the inherited
 * user, language and tenant. Each data method returns null on success and an error-collection XML
 * string on failure or exception, while the entity data travels through ref or out string
 * parameters. Every method writes a start log line, replaces the shared objErrorCommon field with
 * a new collector, and writes the end log line from a finally block. The six-argument
 * GetSetCollections only assembles a filter fragment and hands it to the three-argument overload,
 * which wraps it into the full search.
 */
using System;
using System.Text;
using System.Xml;
using Welbeza;
using Welbeza.Framework;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// Relies on the ALBaseEngine base for UserID, Language, TenantName and SessionID, which every
    /// method reads both for logging and for constructing OMInterface.
    /// </summary>
    public class SetCollection : ALBaseEngine
    {
        /// <summary>
        /// Error collector that every method replaces with a new instance before its work; because
        /// it is an instance field, a nested call such as the one the six-argument
        /// GetSetCollections makes swaps it out from under the caller.
        /// </summary>
        ALErrorCommon objErrorCommon;
        /// <summary>
        /// Holds the error XML from the last exception; each catch block passes its current value
        /// into AppendError before overwriting it, so it carries over between calls on the same
        /// instance and is null until the first exception.
        /// </summary>
        string ReturnErrorXML;
        #region "<------------ Instanciation ------------>"

        /// <summary>
        /// Create a new instance
        /// </summary>
        public SetCollection()
        {

        }

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Language"></param>
        /// <param name="TenantName"></param>
        public SetCollection(ulong UserID, string Language, string TenantName) : base(UserID, Language, TenantName)
        {

        }

        #endregion

        #region <<<<<<<<<<<<<<<<<<<< CreateSetCollection >>>>>>>>>>>>>>>>>>>>

        /// <summary>
        /// Wraps the caller's entity XML in a single CREATEDATA operation and runs it through
        /// OMInterface.Execute; on success SetCollectionXML is overwritten with what
        /// ProcessReturnXML extracts, and on failure the input string is left unchanged and error
        /// XML is returned.
        /// </summary>
        public string CreateSetCollection(ref string SetCollectionXML)
        {
            string functionReturnValue = null;

            OperationQueue queue = null;
            Operation operation = null;
            string SaveXML = null;
            OMInterface om_interface = null;
            string ResultXML = null;

            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine CreateSetCollection Starts");

                objErrorCommon = new ALErrorCommon();


                //Create a set of operations.
                queue = new OperationQueue(false);
                operation = new Operation("ENTITY", "CREATEDATA");

                // The whole entity document goes in as one INPUTXML parameter; this method neither
                // parses nor checks it.
                operation.AddParameter("INPUTXML", SetCollectionXML);

                queue.AddOperation(operation);

                SaveXML = queue.Xml;

                om_interface = new OMInterface(base.UserID, base.Language, base.TenantName);
                // Execute reports failure by returning a non-null string; null means the queued
                // operation succeeded.
                ResultXML = om_interface.Execute(ref SaveXML);
                if ((ResultXML != null))
                {
                    objErrorCommon.AppendError("APENGINE_SETCOLLECTION_CREATESETCOLLECTION_FAILED", base.GetType().ToString(), "CreateSetCollection", null, ResultXML);
                    ResultXML = objErrorCommon.ErrorCollectionXML;
                    functionReturnValue = ResultXML;
                    return functionReturnValue;
                }
                // SaveXML was passed by ref to Execute, so ProcessReturnXML reads the value as it
                // stands after Execute, selected by the same CREATEDATA name used to build the
                // operation.
                SetCollectionXML = ArtworkProducerEngine.ProcessReturnXML(ref SaveXML, "CREATEDATA");
                functionReturnValue = null;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                // The exception and the previous ReturnErrorXML both go into the collector, and
                // its combined XML becomes the new ReturnErrorXML as well as the return value.
                objErrorCommon.AppendError("APENGINE_SETCOLLECTION_CREATESETCOLLECTION_EXCEPTION", base.GetType().ToString(), "CreateSetCollection", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                functionReturnValue = ReturnErrorXML;
                return functionReturnValue;
            }
            finally
            {
                // Runs on every exit, including the early error return and the catch path, so each
                // start log line gets a matching end line.
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine CreateSetCollection Ends");
            }
        }

        #endregion
        #region <<<<<<<<<<<<<<<<<<<< UpdateSetCollection >>>>>>>>>>>>>>>>>>>>

        /// <summary>
        /// Same flow as CreateSetCollection but with an UPDATEDATA operation; the processed entity
        /// XML replaces SetCollectionXML only when Execute returns null.
        /// </summary>
        public string UpdateSetCollection(ref string SetCollectionXML)
        {
            string functionReturnValue = null;

            OperationQueue queue = null;
            Operation operation = null;
            string SaveXML = null;
            OMInterface om_interface = null;
            string ResultXML = null;

            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine UpdateSetCollection Starts");

                objErrorCommon = new ALErrorCommon();


                //Create a set of operations.
                queue = new OperationQueue(false);
                operation = new Operation("ENTITY", "UPDATEDATA");

                operation.AddParameter("INPUTXML", SetCollectionXML);

                queue.AddOperation(operation);

                SaveXML = queue.Xml;

                om_interface = new OMInterface(base.UserID, base.Language, base.TenantName);
                ResultXML = om_interface.Execute(ref SaveXML);
                if ((ResultXML != null))
                {
                    objErrorCommon.AppendError("APENGINE_SETCOLLECTION_UPDATESETCOLLECTION_FAILED", base.GetType().ToString(), "UpdateSetCollection", null, ResultXML);
                    ResultXML = objErrorCommon.ErrorCollectionXML;
                    functionReturnValue = ResultXML;
                    return functionReturnValue;
                }
                // Uses UPDATEDATA to match the operation queued above, so the result is read for
                // the update rather than a create.
                SetCollectionXML = ArtworkProducerEngine.ProcessReturnXML(ref SaveXML, "UPDATEDATA");
                functionReturnValue = null;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_SETCOLLECTION_UPDATESETCOLLECTION_EXCEPTION", base.GetType().ToString(), "UpdateSetCollection", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                functionReturnValue = ReturnErrorXML;
                return functionReturnValue;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine UpdateSetCollection Ends");
            }
        }

        #endregion
        #region <<<<<<<<<<<<<<<<<<<< GetSetCollection >>>>>>>>>>>>>>>>>>>>

        /// <summary>
        /// Fetches one set collection with an equality search on its numeric ID; the found XML
        /// comes back through SetCollectionXML with a null return, or error XML is returned and
        /// SetCollectionXML is empty.
        /// </summary>
        public string GetSetCollection(ulong SetCollectionID, string FieldCollectionXML, out string SetCollectionXML)
        {
            string functionReturnValue = null;

            OMInterface om_interface = null;
            string StrOutXmls = null;
            string StrError = null;
            StringBuilder Xml = null;

            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine GetSetCollection Starts");

                objErrorCommon = new ALErrorCommon();

                // Assigned before the search is built so the out parameter already holds an empty
                // string if a later step fails.
                SetCollectionXML = "";

                Xml = new StringBuilder();
                //Write search criteria
                Xml.Append("<SEARCH>");
                Xml.Append("<TARGETOBJECT>SETCOLLECTION</TARGETOBJECT>");
                Xml.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                Xml.Append("<FILTERLIST><FILTER>");
                Xml.Append("<FIELDNAME>SETCOLLECTIONID</FIELDNAME>");
                Xml.Append("<OPERATOR>EQUALTO</OPERATOR>");
                // The ulong ID is written as decimal text, so ID 42 yields
                // <FIELDVALUE>42</FIELDVALUE>; a number needs no XML escaping.
                Xml.Append("<FIELDVALUE>" + SetCollectionID.ToString() + "</FIELDVALUE>");
                Xml.Append("<NAVIGATIONPATH>SETCOLLECTION</NAVIGATIONPATH>");
                Xml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                Xml.Append("</FILTER>");

                Xml.Append("</FILTERLIST>");
                Xml.Append("</SEARCH>");


                om_interface = new OMInterface(base.UserID, base.Language, base.TenantName);
                // Null and empty FieldCollectionXML are treated alike: in both cases GetData
                // receives null rather than an empty string.
                if ((FieldCollectionXML != null && FieldCollectionXML != ""))
                {
                    StrError = om_interface.GetData(Xml.ToString(), FieldCollectionXML, ref StrOutXmls);
                }
                else
                {
                    StrError = om_interface.GetData(Xml.ToString(), null, ref StrOutXmls);
                }

                // GetData reports failure with a non-null string, whose raw text is wrapped into
                // this engine's error collection under its own error code.
                if ((StrError != null))
                {
                    SetCollectionXML = "";
                    objErrorCommon.AppendError("APENGINE_SETCOLLECTION_GETSETCOLLECTION_FAILED", base.GetType().ToString(), "GetSetCollection", null, StrError);
                    StrError = objErrorCommon.ErrorCollectionXML;
                    functionReturnValue = StrError;
                    return functionReturnValue;
                }

                SetCollectionXML = StrOutXmls;
                functionReturnValue = null;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                // The out parameter must be definitely assigned on this path too, so it is reset
                // here even though it was cleared at the start.
                SetCollectionXML = "";
                objErrorCommon.AppendError("APENGINE_SETCOLLECTION_GETSETCOLLECTION_EXCEPTION", base.GetType().ToString(), "GetSetCollection", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                functionReturnValue = ReturnErrorXML;
                return functionReturnValue;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine GetSetCollection Ends");
            }
        }

        #endregion
        #region <<<<<<<<<<<<<<<<<<<< DeleteSetCollections >>>>>>>>>>>>>>>>>>>>

        /// <summary>
        /// Deletes every ID in a comma-separated list through a single Execute call, with one
        /// DELETE operation per ID; it returns null on success or error XML, and hands back no
        /// result data.
        /// </summary>
        public string DeleteSetCollections(string SetCollectionIDList, string SourceFieldName, ulong SourceFieldValue, string RelationshipName)
        {
            string functionReturnValue = null;

            OperationQueue queue = null;
            Operation operation = null;
            OMInterface om_interface = null;
            string SaveXML = null;
            string ResultXML = null;

            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine DeleteSetCollections Starts");

                objErrorCommon = new ALErrorCommon();

                //Create a set of operations.
                queue = new OperationQueue(false);
                // RemoveEmptyEntries drops blanks, so "5,,7," gives the two IDs 5 and 7; entries
                // are neither trimmed nor parsed, so "5, 7" passes " 7" as the second ENTITYID. An
                // empty list queues no operations but still reaches Execute.
                string[] IDArray = SetCollectionIDList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < IDArray.Length; i++)
                {
                    // A new Operation is created for each ID so that each queued delete carries
                    // only its own ENTITYID and type name.
                    operation = new Operation("ENTITY", "DELETE");
                    string SetCollectionID = IDArray[i];
                    operation.AddParameter("ENTITYID", SetCollectionID);
                    operation.AddParameter("ENTITYTYPENAME", "SETCOLLECTION");
                    queue.AddOperation(operation);
                }

                SaveXML = queue.Xml;

                om_interface = new OMInterface(base.UserID, base.Language, base.TenantName);
                ResultXML = om_interface.Execute(ref SaveXML);
                // Unlike create and update, a failure here does not return early but falls through
                // to the shared return below, where a null ResultXML means every delete succeeded.
                if ((ResultXML != null))
                {
                    objErrorCommon.AppendError("APENGINE_SETCOLLECTION_DELETESETCOLLECTIONS_FAILED", base.GetType().ToString(), "DeleteSetCollections", null, ResultXML);
                    ResultXML = objErrorCommon.ErrorCollectionXML;
                }
                queue = null;
                operation = null;
                om_interface = null;
                functionReturnValue = ResultXML;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_SETCOLLECTION_DELETESETCOLLECTIONS_EXCEPTION", base.GetType().ToString(), "DeleteSetCollections", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                functionReturnValue = ReturnErrorXML;
                return functionReturnValue;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine DeleteSetCollections Ends");
            }
        }

        #endregion 
        #region <<<<<<<<<<<<<<<<<<<< ReadSetCollections >>>>>>>>>>>>>>>>>>>>

        /// <summary>
        /// Builds a filter fragment from FilterXML and an optional relationship filter, then
        /// delegates the search to the three-argument overload, which wraps the fragment in SEARCH
        /// and FILTERLIST.
        /// </summary>
        public string GetSetCollections(string SourceFieldName, ulong SourceFieldValue, string RelationshipName, string FilterXML, string FieldCollectionXML, out string SetCollectionXML)
        {
            string functionReturnValue = null;

            StringBuilder Xml = null;
            string StrError = null;

            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine GetSetCollections Starts");

                objErrorCommon = new ALErrorCommon();

                Xml = new StringBuilder();
                //Write search criteria
                if ((FilterXML != null && FilterXML != ""))
                {
                    // Caller filters come first and are copied verbatim, so FilterXML must already
                    // be a sequence of well-formed FILTER elements.
                    Xml.Append(FilterXML);
                }

                // The relationship filter is added only when all three source values are given; a
                // null or empty field name or relationship, or a SourceFieldValue of 0, skips it.
                // For example, name PARENTID, value 9 and relationship PARENT yield a FILTER on
                // PARENTID EQUALTO 9 with navigation path SETCOLLECTION.PARENT.
                if ((!string.IsNullOrEmpty(SourceFieldName)) && SourceFieldValue != 0 && (!string.IsNullOrEmpty(RelationshipName)))
                {
                    Xml.Append("<FILTER><FIELDNAME>" + SourceFieldName + "</FIELDNAME>");
                    Xml.Append("<OPERATOR>EQUALTO</OPERATOR>");
                    Xml.Append("<FIELDVALUE>" + SourceFieldValue.ToString() + "</FIELDVALUE>");
                    Xml.Append("<NAVIGATIONPATH>SETCOLLECTION." + RelationshipName + "</NAVIGATIONPATH>");
                    Xml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE></FILTER>");
                }

                // The inner call reassigns objErrorCommon and writes its own start and end log
                // lines, so one call here logs two nested pairs, and the AppendError below goes to
                // the collector the inner call created. On success SetCollectionXML keeps the
                // value the overload set.
                StrError = GetSetCollections(Xml.ToString(), FieldCollectionXML, out SetCollectionXML);

                if ((StrError != null))
                {
                    // Cleared so that a failed search never hands back partial data through the
                    // out parameter.
                    SetCollectionXML = "";
                    objErrorCommon.AppendError("APENGINE_SETCOLLECTION_GETSETCOLLECTIONS_FAILED", base.GetType().ToString(), "GetSetCollections", null, StrError);
                    StrError = objErrorCommon.ErrorCollectionXML;
                    functionReturnValue = StrError;
                    return functionReturnValue;
                }


                functionReturnValue = null;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                // On an exception the out parameter is reset to empty, overriding anything the
                // inner overload had already returned.
                SetCollectionXML = "";
                objErrorCommon.AppendError("APENGINE_SETCOLLECTION_GETSETCOLLECTIONS_EXCEPTION", base.GetType().ToString(), "GetSetCollections", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                functionReturnValue = ReturnErrorXML;
                return functionReturnValue;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine GetSetCollections Ends");
            }
        }
        /// <summary>
        /// Runs a SETCOLLECTION search sorted in ascending order by SETCOLLECTIONORDER, with
        /// FilterXML placed verbatim inside FILTERLIST; a null or empty filter leaves FILTERLIST
        /// empty, so no filter is applied.
        /// </summary>
        public string GetSetCollections( string FilterXML, string FieldCollectionXML, out string SetCollectionXML)
        {
            string functionReturnValue = null;

            StringBuilder Xml = null;
            OMInterface om_interface = null;
            string SetCollectionsXML = null;
            string StrError = null;

            try
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine GetSetCollections Starts");

                objErrorCommon = new ALErrorCommon();

                Xml = new StringBuilder();
                //Write search criteria
                Xml.Append("<SEARCH>");
                Xml.Append("<TARGETOBJECT>SETCOLLECTION</TARGETOBJECT>");
                Xml.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                Xml.Append("<SORTCOLUMN>SETCOLLECTIONORDER</SORTCOLUMN>");
                Xml.Append("<SORTORDER>ASC</SORTORDER>");
                Xml.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                Xml.Append("<SEARCHALLFACETS>False</SEARCHALLFACETS>");

                Xml.Append("<FILTERLIST>");
                //START of Read via filter
                if ((FilterXML != null && FilterXML != ""))
                {
                    Xml.Append(FilterXML);
                }
                //END of Read via filter

                Xml.Append("</FILTERLIST>");
                Xml.Append("</SEARCH>");

                om_interface = new OMInterface(base.UserID, base.Language, base.TenantName);
                // As in GetSetCollection, an empty FieldCollectionXML is passed to GetData as
                // null.
                if ((FieldCollectionXML != null && FieldCollectionXML != ""))
                {
                    StrError = om_interface.GetData(Xml.ToString(), FieldCollectionXML, ref SetCollectionsXML);
                }
                else
                {
                    StrError = om_interface.GetData(Xml.ToString(), null, ref SetCollectionsXML);
                }

                if ((StrError != null))
                {
                    SetCollectionXML = "";
                    objErrorCommon.AppendError("APENGINE_SETCOLLECTION_GETSETCOLLECTIONS_FAILED", base.GetType().ToString(), "GetSetCollections", null, StrError);
                    StrError = objErrorCommon.ErrorCollectionXML;
                    functionReturnValue = StrError;
                    return functionReturnValue;
                }

                // The out parameter is assigned only here and on the two error paths, which
                // together cover every exit, as the out contract requires.
                SetCollectionXML = SetCollectionsXML;
                functionReturnValue = null;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                // The empty string replaces any results, so on any exception callers see no data
                // and only the returned error XML.
                SetCollectionXML = "";
                objErrorCommon.AppendError("APENGINE_SETCOLLECTION_GETSETCOLLECTIONS_EXCEPTION", base.GetType().ToString(), "GetSetCollections", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                functionReturnValue = ReturnErrorXML;
                return functionReturnValue;
            }
            finally
            {
                ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", base.SessionID.ToString(), "Engine GetSetCollections Ends");
            }
        }
        #endregion 


     
        
    }
}
