/*
 * Creates, updates, reads and deletes SETELEMENT entities by building operation or search XML and
 * sending it through OMInterface, with no follow-up work on other objects. Create and update send
 * one CREATEDATA or UPDATEDATA operation and, on success, replace the caller's XML with the
 * processed response. Reads wrap either an ID filter or caller-supplied filters in a SEARCH
 * request for GetData. Deletion queues one DELETE per comma-separated ID. Every method returns
 * null on success or an error collection XML from the objErrorCommon field, which each method
 * resets when it starts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Welbeza.Framework;
using System.Xml.XPath;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// This class is used to create, update, get and delete Set Elements
    /// </summary>
    public class SetElementEngine : ALBaseEngine
    {
        /// <summary>
        /// Per-instance error collector that every method reassigns at its start. The exception is
        /// GetSetElements failing before its reset, where the catch reuses whatever collector is
        /// already there.
        /// </summary>
        private Welbeza.ALErrorCommon objErrorCommon;
        /// <summary>
        /// Holds the error XML from the latest caught exception on this instance. Each catch passes
        /// it to AppendError before replacing it.
        /// </summary>
        private string ReturnErrorXML;

        public SetElementEngine()
            : base()
        {
        }

        public SetElementEngine(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
        }

        /// <summary>
        /// Method to create a Set Element
        /// </summary>
        /// <param name="SetElementXML">Set Element details in xml</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string CreateSetElement(ref string SetElementXML)
        {
            // In this method call create on OM and Returns the Status.
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", this.SessionID.ToString(), "Engine CreateSetElement Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();
                OperationQueue objOQ = null;
                Operation objOP = null;
                string RequestXML = null;
                OMInterface objOM = null;
                string OpResult = null;

                objOQ = new OperationQueue(false);
                // The caller's XML goes unchanged into a single CREATEDATA operation. Execute
                // takes the request by ref, and ProcessReturnXML then reads the created record out
                // of it.
                objOP = new Operation("ENTITY", "CREATEDATA");
                objOP.AddParameter("INPUTXML", SetElementXML);
                objOQ.AddOperation(objOP);

                RequestXML = objOQ.Xml;
                objOM = new OMInterface(UserID, Language, TenantName);
                OpResult = objOM.Execute(ref RequestXML);
                if (OpResult == null)
                {
                    // Only on success is the ref parameter overwritten, so after a failure the
                    // caller still holds its own input.
                    SetElementXML = ArtworkProducerEngine.ProcessReturnXML(ref RequestXML, "CREATEDATA");
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_SETELEMENT_CREATESETELEMENT_FAILED", this.GetType().ToString(), "CreateSetElement", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                }
                // OpResult is still null on the success path, which is the success result; on
                // failure it now holds the wrapped collection.
                return OpResult;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_SETELEMENT_CREATESETELEMENT_EXCEPTION", this.GetType().ToString(), "CreateSetElement", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", this.SessionID.ToString(), "Engine CreateSetElement Ends");
            }
        }

        /// <summary>
        /// Method to update a Set Element 
        /// </summary>
        /// <param name="SetElementXML">Set Element details in xml</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string UpdateSetElement(ref string SetElementXML)
        {
            // In this method call update on OM and Returns the status.
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", this.SessionID.ToString(), "Engine UpdateSetElement Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();
                OperationQueue objOQ = null;
                Operation objOP = null;
                string RequestXML = null;
                OMInterface objOM = null;
                string OpResult = null;

                objOQ = new OperationQueue(false);
                // Same flow as CreateSetElement, but with an UPDATEDATA operation whose response
                // is processed under that name.
                objOP = new Operation("ENTITY", "UPDATEDATA");
                objOP.AddParameter("INPUTXML", SetElementXML);
                objOQ.AddOperation(objOP);

                RequestXML = objOQ.Xml;
                objOM = new OMInterface(UserID, Language, TenantName);
                OpResult = objOM.Execute(ref RequestXML);
                if (OpResult == null)
                {
                    // On success the caller receives the processed UPDATEDATA response in place of
                    // its input.
                    SetElementXML = ArtworkProducerEngine.ProcessReturnXML(ref RequestXML, "UPDATEDATA");
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_SETELEMENT_UPDATESETELEMENT_FAILED", this.GetType().ToString(), "UpdateSetElement", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                }
                return OpResult;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_SETELEMENT_UPDATESETELEMENT_EXCEPTION", this.GetType().ToString(), "UpdateSetElement", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", this.SessionID.ToString(), "Engine UpdateSetElement Ends");
            }
        }

        /// <summary>
        /// Method to get details of a Set Element 
        /// </summary>
        /// <param name="SetElementID">Set Element ID of the Set Element</param>
        /// <param name="FieldCollectionXML">Attributes of Set Element that need to be returned</param>
        /// <param name="SetElementXML">Set Element details xml</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string GetSetElement(ulong SetElementID, string FieldCollectionXML, out string SetElementXML)
        {
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", this.SessionID.ToString(), "Engine GetSetElement Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                StringBuilder objSB = new StringBuilder();
                // Builds a SEARCH request with one case-insensitive EQUALTO filter on
                // SETELEMENTID, navigated from SETELEMENT. The ulong ID needs no escaping in the
                // XML.
                objSB.Append("<SEARCH>");
                objSB.Append("<TARGETOBJECT>SETELEMENT</TARGETOBJECT>");
                objSB.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                objSB.Append("<FILTERLIST><FILTER>");
                objSB.Append("<FIELDNAME>SETELEMENTID</FIELDNAME>");
                objSB.Append("<OPERATOR>EQUALTO</OPERATOR>");
                objSB.Append("<FIELDVALUE>" + SetElementID.ToString() + "</FIELDVALUE>");
                objSB.Append("<NAVIGATIONPATH>SETELEMENT</NAVIGATIONPATH>");
                objSB.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
                objSB.Append("</FILTER></FILTERLIST>");
                objSB.Append("</SEARCH>");

                //Calling GetData() method in OMInterface Class for Get Operation 
                OMInterface objOM = new OMInterface(UserID, Language, TenantName);
                string OpResult = null;
                string SetElementDetailsXML = null;

                // A null field list and an empty one both reach GetData as null.
                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    OpResult = objOM.GetData(objSB.ToString(), FieldCollectionXML, ref SetElementDetailsXML);
                }
                else
                {
                    OpResult = objOM.GetData(objSB.ToString(), null, ref SetElementDetailsXML);
                }

                if (OpResult != null)
                {
                    // Both the failure path and the exception path set the out value to an empty
                    // string rather than null.
                    SetElementXML = "";
                    objErrorCommon.AppendError("APENGINE_SETELEMENT_GETSETELEMENT_FAILED", this.GetType().ToString(), "GetSetElement", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                    return OpResult;
                }
                SetElementXML = SetElementDetailsXML;
                return null;
            }
            catch (Exception ex)
            {
                SetElementXML = "";
                objErrorCommon.AppendError("APENGINE_SETELEMENT_GETSETELEMENT_EXCEPTION", this.GetType().ToString(), "GetSetElement", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", this.SessionID.ToString(), "Engine GetSetElement Ends");
            }
        }

        /// <summary>
        /// Method to get details of Set Elements 
        /// </summary>        
        /// <param name="FilterList">Filters in Search XML</param>
        /// <param name="FieldCollectionXML">Attributes of Set Element that need to be returned</param>
        /// <param name="SetElementXML">Set Element details xml</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string GetSetElements(string FilterList, string FieldCollectionXML, out string SetElementXML)
        {
            try
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", this.SessionID.ToString(), "Engine GetSetElements Starts");
                objErrorCommon = new Welbeza.ALErrorCommon();

                StringBuilder objSB = new StringBuilder();
                objSB.Append("<SEARCH>");
                objSB.Append("<TARGETOBJECT>SETELEMENT</TARGETOBJECT>");
                objSB.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                // A null or empty FilterList adds no FILTERLIST element, so the search covers
                // every SETELEMENT. Filters without their own wrapper get one, so
                // <FILTER>...</FILTER> becomes <FILTERLIST><FILTER>...</FILTER></FILTERLIST>.
                if (!String.IsNullOrEmpty(FilterList))
                {
                    if (!FilterList.Contains("<FILTERLIST>"))
                    {
                        objSB.Append("<FILTERLIST>");
                        objSB.Append(FilterList);
                        objSB.Append("</FILTERLIST>");
                    }
                    else
                    {
                        // Any text that already contains <FILTERLIST> is copied as is, so the
                        // caller owns the wrapper and everything around it.
                        objSB.Append(FilterList);
                    }
                }

                objSB.Append("</SEARCH>");

                //Calling GetData() method in OMInterface Class for Get Operation 
                OMInterface objOM = new OMInterface(UserID, Language, TenantName);
                string OpResult = null;
                string SetElementDetailsXML = null;

                if (FieldCollectionXML != null && FieldCollectionXML != "")
                {
                    OpResult = objOM.GetData(objSB.ToString(), FieldCollectionXML, ref SetElementDetailsXML);
                }
                else
                {
                    OpResult = objOM.GetData(objSB.ToString(), null, ref SetElementDetailsXML);
                }

                if (OpResult != null)
                {
                    SetElementXML = "";
                    objErrorCommon.AppendError("APENGINE_SETELEMENT_GETSETELEMENTS_FAILED", this.GetType().ToString(), "GetSetElements", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                    return OpResult;
                }
                SetElementXML = SetElementDetailsXML;
                return null;
            }
            catch (Exception ex)
            {
                SetElementXML = "";
                // The collector may still be null if the exception came from the opening log call
                // on a fresh instance. On a reused instance it may still hold a previous call's
                // collector.
                if (objErrorCommon == null)
                    objErrorCommon = new Welbeza.ALErrorCommon();
                objErrorCommon.AppendError("APENGINE_SETELEMENT_GETSETELEMENTS_EXCEPTION", this.GetType().ToString(), "GetSetElements", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetCollection.cs", this.SessionID.ToString(), "Engine GetSetElements Ends");
            }
        }

        /// <summary>
        /// Method to delete a Set Element 
        /// </summary>
        /// <param name="SetElementIDList">Set Element IDs seperated by comma</param>
        /// <returns>Null if successful, Error xml if failed</returns>
        public string DeleteSetElements(string SetElementIDList)
        {
            try
            {
                objErrorCommon = new Welbeza.ALErrorCommon();
                OperationQueue objOQ = null;
                Operation objOP = null;
                string RequestXML = null;
                OMInterface objOM = null;
                string OpResult = null;

                // The list is split on commas with empty entries removed, so "5,,8," gives deletes
                // for 5 and 8. Spaces are not trimmed, so " 8" is sent as written, and a null list
                // throws and is reported as the exception error XML.
                objOQ = new OperationQueue(false);
                //Splitting the Entity ID List to individual ID strings based on "," delimeter
                string[] IDList = SetElementIDList.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                //Creating Delete Operations for each Entity ID in the ID List and adding them to Queue
                for (int i = 0; i < IDList.Length; i++)
                {
                    // Each ID gets its own DELETE operation in the one shared queue, and all of
                    // them go to OM in a single Execute call.
                    objOP = new Operation("ENTITY", "DELETE");
                    string strID = IDList[i];
                    objOP.AddParameter("ENTITYID", strID);
                    objOP.AddParameter("ENTITYTYPENAME", "SETELEMENT");
                    objOQ.AddOperation(objOP);
                }
                // With no IDs left after splitting, an empty queue is still executed.
                RequestXML = objOQ.Xml;
                objOM = new OMInterface(UserID, Language, TenantName);
                OpResult = objOM.Execute(ref RequestXML);
                // The failure is wrapped here but returned through the common return below, which
                // also returns null on success.
                if (OpResult != null)
                {
                    objErrorCommon.AppendError("APENGINE_SETELEMENT_DELETESETELEMENTS_FAILED", this.GetType().ToString(), "DeleteSetElements", null, OpResult);
                    OpResult = objErrorCommon.ErrorCollectionXML;
                }
                objOQ = null;
                objOP = null;
                objOM = null;
                return OpResult;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_SETELEMENT_DELETESETELEMENTS_EXCEPTION", this.GetType().ToString(), "DeleteSetElements", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Runs on every exit path, so the Ends entry is logged even when the delete fails
                // or throws.
                Welbeza.ALCommon.WriteLog(base.TenantName, "ArtworkProducer", "SetElement.cs", this.SessionID.ToString(), "Engine DeleteSetElements Ends");
            }
        }
    }
}
