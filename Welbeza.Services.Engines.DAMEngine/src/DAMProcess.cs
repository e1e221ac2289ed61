/*
 * Batches create, update and delete requests for DAM asset processor records into one operation
 * queue and runs it through the framework's OMInterface as the engine's user, language and tenant.
 * Each public method parses the caller's XML, queues one operation per matching node, serializes
 * the queue, executes it, and turns a returned error XML or a caught exception into an error
 * collection XML string; null means success. Queue, current operation, interface and error
 * collector are instance fields reset by every call, so concurrent calls on one instance overwrite
 * each other's state.
 */
using System;
using System.Xml;
using Welbeza.Diagnostic;


namespace Welbeza.Services.Engines.DAMEngine
{
    public class DAMProcess : ALBaseEngine
    {
        OperationQueue QMQueueObj;
        Operation OperObj;
        Welbeza.Framework.OMInterface OMIObj;
        /// <summary>
        /// Holds the error XML from the most recent Execute call; null there means the batch
        /// succeeded.
        /// </summary>
        string ErrorXML;
        /// <summary>
        /// Holds the serialized queue, which Execute may replace through its ref parameter before
        /// the caller reads it back.
        /// </summary>
        string OperationXML;
        /// <summary>
        /// Recreated as the first statement of each method's try block, so the catch block always
        /// has a collector to append to.
        /// </summary>
        ALEngineError ALEngineErrorObj;

        public DAMProcess(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {

        }

        /// <summary>Create multiple Process Nodes in the System.</summary>
        /// <param name="DAMProcessXML">The XML in which the Process Nodes are to be created.</param>
        /// <returns>Error Collection XML in case the Process Nodes could not be created, else null string.</returns>
        public string CreateProcesses(ref string DAMProcessXML)
        {
            string ErrorCollectionXML = null;
            XmlDocument DAMProcessXMLDom = null;
            XmlNodeList DAMProcessXMLNodeList;

            try
            {

                ALEngineErrorObj = new ALEngineError();

                QMQueueObj = new OperationQueue(true);

                DAMProcessXMLDom = new XmlDocument();

                DAMProcessXMLDom.LoadXml(DAMProcessXML);

                // Only DAMASSETPROCESSORS children of a DAMPROCESSCOLLECTION root match; if none
                // match, an empty queue is still executed.
                DAMProcessXMLNodeList = DAMProcessXMLDom.SelectNodes("DAMPROCESSCOLLECTION/DAMASSETPROCESSORS");

                // Each matching node becomes its own CREATEDATA operation, so a collection with
                // three processors yields a queue of three operations run in one Execute call.
                foreach (XmlNode DAMProcessNode in DAMProcessXMLNodeList)
                {
                    OperObj = new Operation("ENTITY", "CREATEDATA");
                    // The whole processor element, including its tag, is passed as the operation
                    // input rather than just its contents.
                    OperObj.AddParameter("INPUTXML", DAMProcessNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }

                OperationXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                // A non-null return marks the batch as failed and skips the write-back below,
                // leaving the caller's XML as it was.
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_PROCESSCREATIONFAILED", GetType().ToString(), "CreateProcesses", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                // On success the caller's input is overwritten with what processReturnXML extracts
                // from the executed CREATEDATA operations, so the ref argument carries results
                // back instead of the original request.
                DAMProcessXML = CommonFunctions.processReturnXML(OperationXML, "CREATEDATA");

                // Null signals success; the created data reaches the caller only through the ref
                // parameter.
                return null;

            }

            catch (Exception GeneralExceptionObj)
            {
                // The exception is first rendered to XML and logged under the tenant, then
                // appended to the collector so the returned collection carries the error code and
                // method name.
                ErrorCollectionXML = ALEngineError.PrepareExceptionXML(GeneralExceptionObj);
                ExceptionTracing.LogError(TenantName, ErrorCollectionXML);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_PROCESSCREATIONFAILED", GetType().ToString(), "CreateProcesses", GeneralExceptionObj, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
        }


        /// <summary>Update multiple Processs in the System.</summary>
        /// <param name="DAMProcessXML">The XML in which the Processs are to be updated.</param>
        /// <returns>Error Collection XML in case the Processs could not be updated, else null string.</returns>
        public string  UpdateProcesses(string DAMProcessXML)
        {
            string ErrorCollectionXML = null;
            XmlDocument DAMProcessXMLDom = null;
            XmlNodeList DAMProcessXMLNodeList;

            try
            {

                ALEngineErrorObj = new ALEngineError();

                QMQueueObj = new OperationQueue(true);

                DAMProcessXMLDom = new XmlDocument();

                DAMProcessXMLDom.LoadXml(DAMProcessXML);

                // Uses the same selection path as creation, so the same document shape can be sent
                // to both methods.
                DAMProcessXMLNodeList = DAMProcessXMLDom.SelectNodes("DAMPROCESSCOLLECTION/DAMASSETPROCESSORS");

                foreach (XmlNode DAMProcessNode in DAMProcessXMLNodeList)
                {
                    // Unlike creation, the executed operation XML is not handed back, so any data
                    // the update produces is discarded.
                    OperObj = new Operation("ENTITY", "UPDATE");
                    OperObj.AddParameter("INPUTXML", DAMProcessNode.OuterXml);
                    QMQueueObj.AddOperation(OperObj);
                }

                OperationXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                // Errors here return the collection with the update error code instead of
                // throwing.
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_UPDATEPROCESSFAILED", GetType().ToString(), "UpdateProcesses", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                return null;

            }

            catch (Exception GeneralExceptionObj)
            {
                ErrorCollectionXML = ALEngineError.PrepareExceptionXML(GeneralExceptionObj);
                ExceptionTracing.LogError(TenantName, ErrorCollectionXML);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_UPDATEPROCESSFAILED", GetType().ToString(), "UpdateProcesses", GeneralExceptionObj, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
        }

        /// <summary>methos to delete DAMAssetProcessors</summary>
        /// <param name="DAMProcessIDListXML">The ID List XML in for DAMProcessIDListXML are to be deleted.</param>
        /// <returns>Error Collection XML in case the processors could not be deleted, else null string.</returns>
        public string DeleteProcesses(string DAMProcessIDListXML)
        {
            string ErrorCollectionXML = null;
            XmlDocument DAMProcessIDXMLDom = null;
            
            string LSXMLDAMProcessID = null;

            XmlNodeList DAMProcessIDListNodeList;

            try
            {
                ALEngineErrorObj = new ALEngineError();

                QMQueueObj = new OperationQueue(true);

                DAMProcessIDXMLDom = new XmlDocument();

                DAMProcessIDXMLDom.LoadXml(DAMProcessIDListXML);

                // Selects one level deeper than the other methods: each DAMASSETPROCESSORSID
                // element yields one delete, so a processor listing two ID elements queues two
                // deletions.
                DAMProcessIDListNodeList = DAMProcessIDXMLDom.SelectNodes("DAMPROCESSCOLLECTION/DAMASSETPROCESSORS/DAMASSETPROCESSORSID");

                foreach (XmlNode DAMProcessIDNode in DAMProcessIDListNodeList)
                {
                    OperObj = new Operation("ENTITY", "DELETE");

                    // The ID text is passed through unparsed; an empty element still queues a
                    // delete with an empty ID.
                    LSXMLDAMProcessID = DAMProcessIDNode.InnerText;
                    
                    OperObj.AddParameter("ENTITYID", LSXMLDAMProcessID);
                    // The entity type is fixed here because only the ID comes from the input.
                    OperObj.AddParameter("ENTITYTYPENAME", "DAMASSETPROCESSORS");

                    QMQueueObj.AddOperation(OperObj);
                }

                OperationXML = QMQueueObj.Xml;

                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);

                //Delete the Processs
                ErrorXML = OMIObj.Execute(ref OperationXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_DELETEPROCESSFAILED", GetType().ToString(), "DeleteProcesses", null, ErrorXML);
                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorCollectionXML;
                }

                return null;

            }

            catch (Exception GeneralExceptionObj)
            {
                // Mirrors the other methods' exception path, logging under the tenant before
                // returning the delete error code.
                ErrorCollectionXML = ALEngineError.PrepareExceptionXML(GeneralExceptionObj);
                ExceptionTracing.LogError(TenantName, ErrorCollectionXML);
                ALEngineErrorObj.AppendError("DAMENGINE_DAMPROCESS_DELETEPROCESSFAILED", GetType().ToString(), "DeleteProcesses", GeneralExceptionObj, null);
                ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return ErrorCollectionXML;
            }
                        
        }

    }
}
