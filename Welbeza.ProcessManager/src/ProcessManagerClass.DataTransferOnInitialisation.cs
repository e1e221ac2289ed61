/*
 * Copies values into a subflow process when it starts, and builds or rewrites the XML that this
 * work needs. TransferDataOnProcessInitialisation reads three things: the subflow activity's
 * actual parameters, the data fields of the process that contains the activity, and the formal
 * parameters of the process the activity starts. It matches them up and groups the matched fields
 * by the stored entity they come from. GetDataFieldValues then supplies the values, and
 * UpdateProcessDataFieldsOnProcessInitialization writes them into the subflow's data fields.
 * GetWebServiceActivityDetails runs a hierarchical search for one activity's web service settings,
 * and GetRDFXMLWithUpdatedPrimaryKeyValues rewrites entity keys in data field navigation paths to
 * the keys of a process instance. The first two methods return null or empty on success and error
 * collection XML on failure; the third returns the rewritten data field XML, or serialized error
 * XML after an exception.
 */
#region namespaces
using System;
using System.Xml;
using System.Collections.Specialized;
using System.IO;
using System.Xml.XPath;

using Welbeza.Diagnostic;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using System.Collections.Generic;
#endregion

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region GetWebServiceActivityDetails
        /// <summary>
        /// Returns XML having details of web service and associated tables.
        /// </summary>
        /// <param name="str_ActivityID">
        /// Activity ID of corresponding webservice
        /// </param>
        /// <param name="XML_OutPutXML">
        /// Ouput XML
        /// </param>
        private string GetWebServiceActivityDetails(string str_ActivityID, 
            out string XML_OutPutXML)
        {
            // The engine call reports failure through its return value, so this stays null or
            // empty on success and is replaced by wrapped error XML otherwise.
            string stringReturn = null;
            System.Text.StringBuilder strBXMLInputXML = null;
            OMInterface oOM = null;
            StringDictionary oStrDict = null;
            ALEngineError oEngineError = null;
            // An out parameter must be definitely assigned before it can be passed by ref to
            // GetHierarchialData below, so it is cleared first.
            XML_OutPutXML = null;
            
            //'query to fetch the Web serive information
            strBXMLInputXML = new System.Text.StringBuilder(500);

            // The search targets the ACTIVITY entity without authorization and returns a tree. The
            // tree holds the activity ID and its ACTIVITY_INFORMATION (info ID and
            // ACTUALPARAMETERS). It also holds the ACTIVITY_WEBSERVICE relation with no select
            // list and the ACTIVITY_WSDL connection and credential settings. Through
            // PROCESS_ACTIVITY it adds the owning process ID and that process's
            // RELEVANTDATAFIELDS. Only the start of the filter is written here; the value and the
            // closing tags follow in the next two appends.
            strBXMLInputXML.Append("<SEARCH>\r\n" +
                                            "<TARGETOBJECT>ACTIVITY</TARGETOBJECT>\r\n" +
                                            "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n" +
                                            "<SEARCHALLFACETS>FALSE</SEARCHALLFACETS>\r\n" +
                                            "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>\r\n" +
                                            "<TARGETENTITY>\r\n" +
                                            "<PRIVILEGENAME>READ</PRIVILEGENAME>" +
                    "<SELECTLIST>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>ACTIVITYID</FIELDNAME>\r\n" +
                                            "<ALIAS>ACTIVITYID</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "</SELECTLIST>\r\n" +
                                            "<RELATIONSHIP NAME='ACTIVITY_INFORMATION'>" +
                                            "<SELECTLIST>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>ACTIVITYINFOID</FIELDNAME>\r\n" +
                                            "<ALIAS>ACTIVITYINFOID</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>ACTUALPARAMETERS</FIELDNAME>\r\n" +
                                            "<ALIAS>ACTUALPARAMETERS</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "</SELECTLIST>\r\n" +
                                            "</RELATIONSHIP>\r\n" +
                                            "<RELATIONSHIP NAME='ACTIVITY_WEBSERVICE'/>\r\n" +
                                            "<RELATIONSHIP NAME='ACTIVITY_WSDL'>" +
                                            "<SELECTLIST>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>REGISTEREDWSDLID</FIELDNAME>\r\n" +
                                            "<ALIAS>REGISTEREDWSDLID</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>ANONYMOUSACCESS</FIELDNAME>\r\n" +
                                            "<ALIAS>ANONYMOUSACCESS</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>CREDENTIALSINSOAPHEADER</FIELDNAME>\r\n" +
                                            "<ALIAS>CREDENTIALSINSOAPHEADER</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>USERNAME</FIELDNAME>\r\n" +
                                            "<ALIAS>USERNAME</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>PASSWORD</FIELDNAME>\r\n" +
                                            "<ALIAS>PASSWORD</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>USERNAMEPARAMNAME</FIELDNAME>\r\n" +
                                            "<ALIAS>USERNAMEPARAMNAME</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>PASSWORDPARAMNAME</FIELDNAME>\r\n" +
                                            "<ALIAS>PASSWORDPARAMNAME</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>WEBSERVICEPROTOCOL</FIELDNAME>\r\n" +
                                            "<ALIAS>WEBSERVICEPROTOCOL</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>CREDENTIALSENCODINGMETHOD</FIELDNAME>\r\n" +
                                            "<ALIAS>CREDENTIALSENCODINGMETHOD</ALIAS>\r\n" +
                                            "</EXPRESSION>" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>USELOGGEDINUSERDETAILS</FIELDNAME>" +
                                            "<ALIAS>USELOGGEDINUSERDETAILS</ALIAS>" +
                                            "</EXPRESSION>" +
                                            "</SELECTLIST>\r\n" +
                                            "</RELATIONSHIP>" +
                                            "<RELATIONSHIP NAME='PROCESS_ACTIVITY'>" +
                                            "<SELECTLIST>\r\n" +
                                            "<EXPRESSION>\r\n" +
                                            "<FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>\r\n" +
                                            "<ALIAS>WORKFLOWPROCESSID</ALIAS>\r\n" +
                                            "</EXPRESSION>\r\n" +
                                            "</SELECTLIST>\r\n" +
                                            "<RELATIONSHIP NAME='PROCESS_INFORMATION'>" +
                                            "<SELECTLIST>\r\n" +
                                            "<EXPRESSION>" +
                                            "<FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>" +
                                            "<ALIAS>WORKFLOWPROCESSINFOID</ALIAS>" +
                                            "</EXPRESSION>" +                                                                
                                            "<EXPRESSION>" +
                                            "<FIELDNAME>RELEVANTDATAFIELDS</FIELDNAME>" +
                                            "<ALIAS>RELEVANTDATAFIELDS</ALIAS>" +
                                            "</EXPRESSION>\r\n" +
                                            "</SELECTLIST>\r\n" +
                                            "</RELATIONSHIP>" +
                                            "</RELATIONSHIP>" +
                                            "<FILTERLIST>\r\n" +
                                            "<FILTER>\r\n" +
                                            "<EXPRESSION>ACTIVITYID</EXPRESSION>\r\n" +
                                            "<OPERATOR>EQUALTO</OPERATOR>");
            // The activity ID is inserted verbatim as the filter value; with ISCASESENSITIVE False
            // below, the EQUALTO match ignores case.
            strBXMLInputXML.Append("<EXPRESSIONVALUE>" + str_ActivityID + "</EXPRESSIONVALUE>");
            strBXMLInputXML.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                            "<FILTERID>1</FILTERID>\r\n" +
                                            "</FILTER>\r\n" +
                                            "</FILTERLIST>\r\n" +
                                            "</TARGETENTITY>\r\n" +
                                            "</SEARCH>");

            //'Perform the search
            oOM = new OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);

            // The log entries before and after bracket the engine call, so the log shows whether
            // GetHierarchialData returned.
            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                "Process Manager (GetWebServiceActivityDetails):- Before GetHierarchialData In GetWebServiceActivityDetails() function.");
            // GetHierarchialData fills XML_OutPutXML with the result tree through the ref
            // argument; its return value is treated as an error whenever it is non-empty.
            stringReturn = oOM.GetHierarchialData(strBXMLInputXML.ToString(), ref XML_OutPutXML);
            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                "Process Manager (GetWebServiceActivityDetails):- After GetHierarchialData In GetWebServiceActivityDetails() function.");
            // An empty string counts as success, the same as null.
            if ((!string.IsNullOrEmpty(stringReturn)))
            {
                oStrDict = new StringDictionary();
                // The generated query is attached to the error details, so the failing search can
                // be rebuilt from the error XML.
                oStrDict.Add("INPUTXML", strBXMLInputXML.ToString());
                oStrDict.Add("MOREINFO", "Error in GetHierarchialData().");
                oEngineError = new ALEngineError();
                // The engine's own error text goes in as the last argument, along with the
                // ACTIVITY_READ_FAILED code and the details dictionary.
                oEngineError.AppendError("ACTIVITY_READ_FAILED", this.GetType().ToString(), "GetWebServiceActivityDetails()", null, oStrDict, null, stringReturn);
                // The caller receives the whole error collection XML in place of the engine's raw
                // error string.
                stringReturn = oEngineError.ErrorCollectionXML;
            }
            // Callers must check for null or empty before reading XML_OutPutXML.
            return stringReturn;
        }
        #endregion
        #region TransferDataOnProcessInitialisation
        /// <summary>
        /// Returns xml which contains WS request XML/Parameters
        /// </summary>
        /// <param name="SubflowActivityID">
        /// Activity ID of subflow activity
        /// </param>
        /// <param name="str_Status">
        /// ;
        /// In(*.xml) - OPEN
        /// </param>
        public string TransferDataOnProcessInitialisation(string SubflowActivityID, 
            string str_Status)
        {
            string stringReturn = null;
            // Receives the activity data that is parsed below when the call returns null; a
            // non-null return value is the error.
            string ErrorXML = null;
            XPathDocument oXPathDocument = null;
            XPathNavigator ActiveNavigator = null;
            XPathNavigator navigator_ActualParameters = null;
            XPathNavigator navigator_RDF_Process = null;
            XPathNavigator navigator_FormalParameters = null;
            XPathNavigator navigator_FormalParameter = null;
            XPathNavigator navigator_RDF_Activity = null;
            XPathNavigator navigator_ActualParameter = null;
            XPathNavigator navigator_DataField = null;
            XPathNodeIterator OXPNI_FormalParameters = null;
            ParameterMap oParameterMapDetails = null;
            string strSequenceNumber = null;
            string strFormalId = null;
            string strDataFieldID = null;
            string strDataFieldName = null;
            // Holds one entry per stored entity found in the navigation paths. Each entry gathers
            // the parameter maps of the data fields read from that entity, and the list is handed
            // by ref to GetDataFieldValues.
            List<EntityFacetCollection> list_EntityFacetCollection = null;
            EntityFacetCollection oEntityFacetCollection = null;
            string strPrimaryKeyName = null;
            string strPrimaryKeyValue = null;
            string strType = null;
            string typeName = null;
            XPathNavigator storage = null;
            // Position of an already listed facet, used when a later parameter belongs to the same
            // entity.
            int eFCIndex = -1;
            string workFlowSubCategory = null;
            ALEngineError oEngineError = null;
            StringDictionary oStrDict = null;
            // Set from BASICTYPE or DECLAREDTYPE and copied onto each parameter map.
            string str_DataType = null;

            try
            {
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                    "Start TransferDataOnProcessInitialization() function.");
                //get the formal parameters of the subflow activity
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                    "Before GetFormalParametersAndActualParametersForSubflow() function.");
                // Fetches, in one XML tree, the subflow activity, its calling process and the
                // process it starts.
                stringReturn = GetFormalParametersAndActualParametersForSubflow(SubflowActivityID, out ErrorXML);
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                    "After GetFormalParametersAndActualParametersForSubflow() function.");
                // There are three outcomes. Data with no error leads to the transfer. A non-null
                // return is wrapped as GET_FORMAL_ACTUAL_PARAMETERS_FOR_ACTIVITY_FAILED. If both
                // are null, nothing happens and null is returned.
                if (stringReturn == null && ErrorXML != null)
                {
                    oXPathDocument = new XPathDocument(new StringReader(ErrorXML));
                    ActiveNavigator = oXPathDocument.CreateNavigator();
                    // All later paths are relative to this single ACTIVITY element; if it or the
                    // subcategory node is missing, the resulting exception is reported by the
                    // catch block.
                    ActiveNavigator = ActiveNavigator.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                    // These are the values the subflow activity passes, keyed by sequence number.
                    navigator_ActualParameters = ActiveNavigator.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTUALPARAMETERS");
                    // These are the data fields of the process that contains the subflow activity;
                    // values are read from them.
                    navigator_RDF_Activity = ActiveNavigator.SelectSingleNode("PROCESS_ACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                    // This node and the RELEVANTDATAFIELDS below belong to the process that the
                    // subflow activity starts. Its formal parameters define what it accepts, and
                    // its data fields receive the values.
                    navigator_FormalParameters = ActiveNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/FORMALPARAMETERS");
                    navigator_RDF_Process = ActiveNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS");
                    // The subcategory is read unconditionally and only used by the update step;
                    // calling Value on a missing node throws.
                    workFlowSubCategory = ActiveNavigator.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY").Value;

                    // Without formal parameters nothing is transferred, and the method returns the
                    // null it got from the fetch.
                    if (navigator_FormalParameters != null &&
                        !string.IsNullOrEmpty(navigator_FormalParameters.InnerXml))
                    {
                        //get a reference to the collection holding data field id of actual parameters
                        list_EntityFacetCollection = new List<EntityFacetCollection>();

                        //get the formal parameters in the model
                        OXPNI_FormalParameters = navigator_FormalParameters.Select("PROCESS_FORMALPARAMETERS/FORMALPARAMETER[MODE='IN' or MODE='INOUT']");
                        //foreach formal parameter
                        while (OXPNI_FormalParameters.MoveNext())
                        {
                            // The selection above keeps only IN and INOUT parameters, so OUT-only
                            // parameters are never mapped.
                            navigator_FormalParameter = OXPNI_FormalParameters.Current;
                            //get the formal parameter id
                            strFormalId = navigator_FormalParameter.SelectSingleNode("FORMALPARAMETERID").Value;
                            // Formal and actual parameters are paired by SEQUENCENUMBER, not by
                            // ID. For example, a formal parameter with sequence number 2 takes the
                            // actual parameter whose SEQUENCENUMBER is 2, whatever their IDs are.
                            strSequenceNumber = navigator_FormalParameter.SelectSingleNode("SEQUENCENUMBER").Value;

                            //get the coresponding actual parameter
                            navigator_ActualParameter = navigator_ActualParameters.SelectSingleNode("ACTUALPARAMETERS/ACTUALPARAMETER[SEQUENCENUMBER='" + strSequenceNumber + "']");
                            //if there is an actual parameter ID
                            if ((navigator_ActualParameter != null)
                                && (navigator_RDF_Activity != null))
                            {
                                //get the actual parameter id
                                strDataFieldID = navigator_ActualParameter.SelectSingleNode("ACTUALPARAMETERID").Value;
                                //get a reference to the record of data field with data field id
                                navigator_DataField = navigator_RDF_Activity.SelectSingleNode("PROCESS_DATAFIELDS/DATAFIELD[DATAFIELDID='" + strDataFieldID + "']");
                                // ACTUALPARAMETERID is looked up as a DATAFIELDID in the calling
                                // process. A parameter with no matching sequence number, or one
                                // naming no data field, is skipped without error.
                                if (navigator_DataField != null)
                                {
                                    strDataFieldName = navigator_DataField.SelectSingleNode("DATAFIELDNAME").Value;
                                    if (navigator_DataField.SelectSingleNode("DATATYPE/BASICTYPE") != null)
                                    {
                                        // BASICTYPE takes precedence when both BASICTYPE and
                                        // DECLAREDTYPE are present.
                                        str_DataType = navigator_DataField.SelectSingleNode("DATATYPE/BASICTYPE").Value;
                                    }
                                    else if (navigator_DataField.SelectSingleNode("DATATYPE/DECLAREDTYPE") != null)
                                    {
                                        str_DataType = navigator_DataField.SelectSingleNode("DATATYPE/DECLAREDTYPE").Value;
                                    }
                                    // The map joins the source data field's ID and name with the
                                    // formal parameter ID the value is meant for.
                                    oParameterMapDetails = new ParameterMap(strDataFieldID, strFormalId, strDataFieldName);
                                    oParameterMapDetails.DataType = str_DataType;
                                    // A data field without a NAVIGATIONPATH never gets an entity
                                    // facet and is not added to the list.
                                    storage = navigator_DataField.SelectSingleNode("STORAGE/NAVIGATIONPATH");
                                    if (storage != null)
                                    {
                                        // The path is read as nested elements: a root entity, a
                                        // RELATION element under it, a related entity with a Type
                                        // attribute under that, and possibly a further RELATION.
                                        // This query probes for the related entity to decide which
                                        // of four shapes the path has.
                                        navigator_DataField = storage.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                                        //if there is a main entity, take the primarykey name and value of sub-nodes, else take that of node inside.
                                        if (navigator_DataField != null)
                                        {
                                            // Shape one is root, relation, related entity and a
                                            // further relation. The inner relation supplies
                                            // TypeName and TypePrimaryKeyName, and the facet is
                                            // built from the related entity.
                                            navigator_DataField = navigator_DataField.SelectSingleNode("child::node()[@Type='RELATION']");
                                            if (navigator_DataField != null)
                                            {
                                                oParameterMapDetails.TypeName = navigator_DataField.GetAttribute("TypeName", "");
                                                oParameterMapDetails.TypePrimaryKeyName = navigator_DataField.GetAttribute("PrimaryKeyName", "");
                                                // MoveToParent steps from the inner relation back to
                                                // the related entity, whose key attributes then
                                                // describe the facet.
                                                navigator_DataField.MoveToParent();
                                                strPrimaryKeyName = navigator_DataField.GetAttribute("PrimaryKeyName", "");
                                                strPrimaryKeyValue = navigator_DataField.GetAttribute("PrimaryKeyValue", "");
                                                strType = navigator_DataField.GetAttribute("Type", "");
                                                // The element name, not an attribute, becomes the
                                                // facet's type name.
                                                typeName = navigator_DataField.Name;
                                                oEntityFacetCollection = new EntityFacetCollection(typeName, strPrimaryKeyName, strPrimaryKeyValue, strType);
                                            }
                                            else
                                            {
                                                // Shape two is a related entity with no further
                                                // relation. The navigator became null in the test
                                                // above, so the related entity is selected again and
                                                // becomes the facet; TypeName stays unset on the
                                                // map.
                                                navigator_DataField = storage.SelectSingleNode("child::node()/child::node()[@Type='RELATION']/child::node()[@Type]");
                                                strPrimaryKeyName = navigator_DataField.GetAttribute("PrimaryKeyName", "");
                                                strPrimaryKeyValue = navigator_DataField.GetAttribute("PrimaryKeyValue", "");
                                                strType = navigator_DataField.GetAttribute("Type", "");
                                                typeName = navigator_DataField.Name;
                                                oEntityFacetCollection = new EntityFacetCollection(typeName, strPrimaryKeyName, strPrimaryKeyValue, strType);
                                            }
                                        }
                                        else
                                        {
                                            // No related entity with a Type attribute exists, so
                                            // the relation directly under the root is checked
                                            // instead.
                                            navigator_DataField = storage.SelectSingleNode("child::node()/child::node()[@Type='RELATION']");
                                            if (navigator_DataField != null)
                                            {
                                                // Shape three: the root's relation supplies TypeName
                                                // and TypePrimaryKeyName, while the facet is built
                                                // from the root entity itself.
                                                oParameterMapDetails.TypeName = navigator_DataField.GetAttribute("TypeName", "");
                                                oParameterMapDetails.TypePrimaryKeyName = navigator_DataField.GetAttribute("PrimaryKeyName", "");
                                                navigator_DataField = storage.SelectSingleNode("child::node()");
                                                strPrimaryKeyName = navigator_DataField.GetAttribute("PrimaryKeyName", "");
                                                strPrimaryKeyValue = navigator_DataField.GetAttribute("PrimaryKeyValue", "");
                                                strType = navigator_DataField.GetAttribute("Type", "");
                                                typeName = navigator_DataField.Name;
                                                oEntityFacetCollection = new EntityFacetCollection(typeName, strPrimaryKeyName, strPrimaryKeyValue, strType);
                                            }
                                            else
                                            {
                                                // Shape four has no relation at all, and the root
                                                // entity alone becomes the facet. If the path has no
                                                // child node, the navigator stays null and the field
                                                // is skipped below.
                                                navigator_DataField = storage.SelectSingleNode("child::node()");
                                                if (navigator_DataField != null)
                                                {
                                                    strPrimaryKeyName = navigator_DataField.GetAttribute("PrimaryKeyName", "");
                                                    strPrimaryKeyValue = navigator_DataField.GetAttribute("PrimaryKeyValue", "");
                                                    strType = navigator_DataField.GetAttribute("Type", "");
                                                    typeName = navigator_DataField.Name;
                                                    oEntityFacetCollection = new EntityFacetCollection(typeName, strPrimaryKeyName, strPrimaryKeyValue, strType);
                                                }
                                            }
                                        }
                                        // A null navigator means no entity was found. In that case
                                        // oEntityFacetCollection may still hold the previous
                                        // parameter's facet, and this check keeps it from being
                                        // reused.
                                        if (navigator_DataField != null)
                                        {
                                            // Contains and IndexOf compare using
                                            // EntityFacetCollection's equality. When that equality
                                            // finds a listed facet, the new object is dropped and
                                            // the map joins the existing entry instead.
                                            if (!list_EntityFacetCollection.Contains(oEntityFacetCollection))
                                            {
                                                oEntityFacetCollection.AddDataField(oParameterMapDetails);
                                                list_EntityFacetCollection.Add(oEntityFacetCollection);
                                            }
                                            else
                                            {
                                                eFCIndex = list_EntityFacetCollection.IndexOf(oEntityFacetCollection);
                                                list_EntityFacetCollection[eFCIndex].AddDataField(oParameterMapDetails);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //call method to fetch value of data fields
                        ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                            "Before GetDataFieldValues() function.");
                        // A null return is treated as success. Anything else is wrapped below as
                        // GET_DATAFIELDS_FAILED.
                        stringReturn = this.GetDataFieldValues(ref list_EntityFacetCollection);
                        if (stringReturn == null)
                        {
                            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                                "After GetDataFieldValues() function.");
                            //call method to store value of parameter in process data field
                            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                                "Before UpdateProcessDataFieldsOnProcessInitialization() function.");
                            // The update runs only if the subflow process has data fields and at
                            // least one parameter was mapped. Otherwise stringReturn keeps the
                            // null from the previous call, and the method reports success.
                            if (navigator_RDF_Process != null &&
                                list_EntityFacetCollection.Count > 0)
                            {
                                // Passes the mapped entities, the subflow's data fields, its
                                // subcategory and the caller's status; a non-null return is an
                                // error string.
                                stringReturn = this.UpdateProcessDataFieldsOnProcessInitialization(list_EntityFacetCollection, navigator_RDF_Process, workFlowSubCategory,
                                    str_Status);
                            }
                            if (stringReturn != null)
                            {
                                oStrDict = new StringDictionary();
                                oStrDict.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                                oStrDict.Add("MOREINFO", "Error while updating process data fields on process initialization.");
                                oEngineError = new ALEngineError();
                                // The update's error string is passed along with the
                                // UPDATE_DATAFIELDS_FOR_PROCESS_FAILED code.
                                oEngineError.AppendError("UPDATE_DATAFIELDS_FOR_PROCESS_FAILED", this.GetType().ToString(), "UpdateProcessDataFieldsOnProcessInitialization()", null,
                                  stringReturn);
                                stringReturn = oEngineError.ErrorCollectionXML;
                            }
                            ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                                "After UpdateProcessDataFieldsOnProcessInitialization() function.");
                        }
                        else
                        {
                            oStrDict = new StringDictionary();
                            oStrDict.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                            oStrDict.Add("MOREINFO", "Error while getting data field values.");
                            oEngineError = new ALEngineError();
                            // The value-fetching error string is passed along with the
                            // GET_DATAFIELDS_FAILED code.
                            oEngineError.AppendError("GET_DATAFIELDS_FAILED", this.GetType().ToString(), "TransferDataOnProcessInitialisation()", null,
                              stringReturn);
                            stringReturn = oEngineError.ErrorCollectionXML;
                        }

                    }
                }
                else if (stringReturn != null)
                {
                    oStrDict = new StringDictionary();
                    oStrDict.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                    oStrDict.Add("MOREINFO", "Error while getting formal and actual parameters for subflow activity.");
                    oEngineError = new ALEngineError();
                    // The fetch returned an error string, which is passed with this code.
                    oEngineError.AppendError("GET_FORMAL_ACTUAL_PARAMETERS_FOR_ACTIVITY_FAILED", this.GetType().ToString(), "TransferDataOnProcessInitialisation()", null,
                      stringReturn);
                    stringReturn = oEngineError.ErrorCollectionXML;
                }
                ALCommon.WriteLog(this.TenantName, "Process Manager", "ProcessManager", this.SessionID.ToString(),
                    "End TransferDataOnProcessInitialisation() function.");
                // Null means success or nothing to transfer; any other value is error collection
                // XML.
                return stringReturn;
            }
            catch (Exception ex)
            {
                // Exceptions from the body, including XPath lookups on missing nodes, reach the
                // caller as PROCESS_DATA_TRANSFER_FAILED error XML rather than being thrown.
                oStrDict = new StringDictionary();
                oStrDict.Add("SUBFLOWACTIVITYID", SubflowActivityID);
                oStrDict.Add("MOREINFO", "Exception while transfering data on process initialisation.");
                oEngineError = new ALEngineError();
                // The exception carries the detail. The null is cast to string to pick the
                // AppendError overload that takes a string.
                oEngineError.AppendError("PROCESS_DATA_TRANSFER_FAILED", this.GetType().ToString(), "TransferDataOnProcessInitialisation()", ex, (string)null);
                stringReturn = oEngineError.ErrorCollectionXML;
                // Unlike the error returns above, this path is also written to the exception
                // trace.
                ExceptionTracing.LogError(TenantName, stringReturn);
                return stringReturn;
            }

        }

        #endregion

        /// <summary>
        /// Replaces the instance primary keys in the NAVIGATIONPATH element with the
        /// instance primary keys from the process instance data model
        /// </summary>
        public string GetRDFXMLWithUpdatedPrimaryKeyValues(XmlNode ProcessInstanceNode)
        {

            // This is a live node of the caller's document, so the attribute changes below alter
            // the caller's XML as well as the returned text.
            XmlNode RDF_DataField = null;
            XmlNode ntemp = null;
            XmlNodeList DataFieldCollection = null;
            XmlNodeList TempNodeCollection = null;
            XmlNodeList ChildNodeCollection = null;
            string strTempValue = null;
            string strPrimaryKeyValue = null;
            ALError MyError = null;
            System.Text.StringBuilder sMoreInfo = null;
            // Carries the method's result: the rewritten PROCESS_DATAFIELDS XML on success, null
            // when there are no data fields, or serialized error XML after an exception.
            string strMyError = null;
            try
            {
                // The predicate accepts only a RELEVANTDATAFIELDS element with a
                // PROCESS_DATAFIELDS child, so the OuterXml read at the end has a node to read.
                RDF_DataField = ProcessInstanceNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/RELEVANTDATAFIELDS[PROCESS_DATAFIELDS]");

                if (RDF_DataField != null)
                {
                    // Only fields whose STORAGE/INDATABASE is exactly True are processed; XPath
                    // string comparison is case-sensitive, so true in lower case is skipped.
                    DataFieldCollection = RDF_DataField.SelectNodes("PROCESS_DATAFIELDS/DATAFIELD[STORAGE/INDATABASE='True']");
                    foreach (XmlNode DataField in DataFieldCollection)
                    {
                        // Only top-level entities in each path that have a PrimaryKeyName
                        // attribute are visited here. In the ACTIVITY and WORKFLOWPROCESS cases,
                        // nested entities under their relations go to UpdateChildNodePrimaryKeys.
                        TempNodeCollection = DataField.SelectNodes("STORAGE/NAVIGATIONPATH/child::node()[@PrimaryKeyName]");
                        foreach (XmlNode Entity in TempNodeCollection)
                        {
                            // Names are upper-cased, so ACTIVITY and WORKFLOWPROCESS match in any
                            // case.
                            switch (Entity.Name.ToUpper())
                            {
                                case "ACTIVITY":
                                    // For an activity, the stored key holds a definition ID and is
                                    // matched against each instance activity's
                                    // ACTIVITYDEFINITIONID. For example, a stored value D1 finds
                                    // the instance activity defined by D1 and is replaced with
                                    // that activity's ACTIVITYID.
                                    strTempValue = ((XmlElement)Entity).GetAttribute("PrimaryKeyValue", "");
                                    ntemp = ProcessInstanceNode.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYDEFINITIONID='" + strTempValue + "']");
                                    // If no instance activity has that definition ID, the path
                                    // keeps its old key and its nested entities are not visited.
                                    if (ntemp != null)
                                    {
                                        strPrimaryKeyValue = ntemp.SelectSingleNode("ACTIVITYID").InnerText;
                                        ((XmlElement)Entity).SetAttribute("PrimaryKeyValue", strPrimaryKeyValue);
                                        // Nested entities under this activity's relations are
                                        // resolved against the matched activity node.
                                        ChildNodeCollection = Entity.SelectNodes("child::node()[@Type='RELATION']/child::node()[@PrimaryKeyName]");
                                        UpdateChildNodePrimaryKeys(ChildNodeCollection, ref ntemp);
                                    }
                                    break;
                                case "WORKFLOWPROCESS":
                                    strTempValue = ((XmlElement)Entity).GetAttribute("PrimaryKeyValue", "");
                                    // A process entity always takes the instance's own
                                    // WORKFLOWPROCESSID, whatever value it held before.
                                    strPrimaryKeyValue = ProcessInstanceNode.SelectSingleNode("WORKFLOWPROCESSID").InnerText;
                                    ((XmlElement)Entity).SetAttribute("PrimaryKeyValue", strPrimaryKeyValue);
                                    ChildNodeCollection = Entity.SelectNodes("child::node()[@Type='RELATION']/child::node()[@PrimaryKeyName]");
                                    // For a process, nested entities are resolved against the
                                    // whole process instance node.
                                    UpdateChildNodePrimaryKeys(ChildNodeCollection, ref ProcessInstanceNode);
                                    break;

                                default:
                                    // Any other entity is resolved only if the instance has an
                                    // element with the same name somewhere below it.
                                    if (ProcessInstanceNode.SelectSingleNode("descendant::" + Entity.Name) != null)
                                    {
                                        // The value comes from the first descendant, in document
                                        // order, named after the PrimaryKeyName attribute, not
                                        // necessarily inside the element found above. For example,
                                        // PrimaryKeyName X copies the text of the first X element
                                        // in the instance.
                                        ntemp = ProcessInstanceNode.SelectSingleNode("descendant::" + ((XmlElement)Entity).GetAttribute("PrimaryKeyName"));
                                        if (ntemp != null)
                                        {
                                            strPrimaryKeyValue = ntemp.InnerText;
                                            ((XmlElement)Entity).SetAttribute("PrimaryKeyValue", strPrimaryKeyValue);
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // Only the PROCESS_DATAFIELDS element is returned, as XML text with the
                    // rewritten keys.
                    strMyError = RDF_DataField.SelectSingleNode("PROCESS_DATAFIELDS").OuterXml;
                }
                else
                {
                    // Without data fields the caller gets null.
                    strMyError = null;
                }
            }
            catch (Exception ex)
            {
                sMoreInfo = new System.Text.StringBuilder(10);
                // The whole instance XML is attached to the error, including any attributes
                // already rewritten before the exception.
                sMoreInfo.Append("Process XML = " + ProcessInstanceNode.OuterXml);
                MyError = new ALError(ErrorCodes.UnexpectedError, "Exception in GetRDFXMLWithUpdatedPrimaryKeyValues().", ErrorObjectType.Entity, "Entity", ErrorType.Critical, ex, sMoreInfo.ToString());
                strMyError = MyError.Serialize();
                ExceptionTracing.LogError(TenantName, strMyError);
            }
            // A non-null result may be either data field XML or error XML, so callers must tell
            // them apart by content.
            return strMyError;
        }
    }
}
