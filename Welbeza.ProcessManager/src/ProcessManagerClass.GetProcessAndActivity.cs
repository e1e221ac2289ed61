/*
 * Fetches a workflow process, an activity set or an activity. Each getter builds a request XML
 * naming the wanted element plus the child parts and attributes the caller asks for. It passes
 * that request to NSearch with an ID filter from CreateFilterXML, then copies the first matching
 * element of the reply into a document of its own and hands it back through an out parameter.
 * Errors come back in the return value, mostly as serialized ALError XML. IsObjectReferenced scans
 * the package definition list for a reference ID. Two private helpers work on transition XML: one
 * gathers start-to-successor transitions into a caller-owned StringBuilder, the other searches
 * transitions recursively for a path to the end activity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
using System.IO;
using System.Xml;
using System.Text;
using Welbeza.Diagnostic;
using System.Xml.Linq;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        ///  This Initialise the valiable which shared by the WelbezaBase class.
        /// </summary>
        /// <param name="SessionID">Session ID</param>
        /// <param name="UserID">User associated with the request</param>
        /// <param name="CurrentLanguage">language that the request was initiated with</param>
        /// <param name="TenantName">Tenant Name</param>
        public ProcessManagerClass(ulong SessionID, ulong UserID, String CurrentLanguage, String TenantName) : base(SessionID, UserID, CurrentLanguage, TenantName)
        {

        }

        /// <summary>
        /// Gets the process by calling the Get Service
        /// </summary>
        /// <param name="ProcessID"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="ReturnProcessXML"></param>
        /// <returns></returns>
        public String GetProcess(ulong ProcessID, String AssociationXML, String AttributesXML, out String ReturnProcessXML)
        {
            String returnXML = null;
            String errorXML = null;
            String getServiceXML = null;
            String processType = null;
            StringBuilder getProcessXMLbuilder = null;
            XmlDocument docAssociation = null;
            XmlNode nodeProcess;
            XmlNode nodeProcessCloned;
            XmlDocument docTemp;
            XmlDocument docClonedReply;
            XmlNode recAssociation = null;
            XmlNode associationNode;
            String getAllFacetsValue = null;
            XmlNodeList nodesAssociation;
            StringBuilder bufEntities;
            String searchConditionXML;
            XmlDocument docProcess = null;

            try
            {
                // The request is built as text rather than as a DOM, so every fragment appended
                // below must already be well-formed XML. The opening tag is written without
                // GetAllFacets and may be swapped later by Replace.
                docAssociation = new XmlDocument();
                docTemp = new XmlDocument();
                getProcessXMLbuilder = new StringBuilder();
                getProcessXMLbuilder.Append("<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY'>");

                #region UDAs
                // Each child of the attributes document's root element is copied verbatim into the
                // request, so the root's own name is dropped; e.g. <X><NAME/><DESC/></X>
                // contributes <NAME/><DESC/>.
                if (AttributesXML != null)
                {
                    docTemp = new XmlDocument();
                    docTemp.LoadXml(AttributesXML);
                    XmlNodeList nodesAttribute = docTemp.DocumentElement.ChildNodes;
                    foreach (XmlNode nodeAttribute in nodesAttribute)
                    {
                        getProcessXMLbuilder.Append(nodeAttribute.OuterXml);
                    }
                }
                #endregion

                #region Association
                // With no association, getAllFacetsValue stays null, so neither the GetAllFacets
                // attribute nor the PROCESS_INFORMATION relation element is added below.
                if (AssociationXML != null)
                {
                    docAssociation.LoadXml(AssociationXML);
                    // If the root is not named ASSOCIATION, associationNode is null and the cast
                    // used for GetAttribute throws, which lands in the catch block and yields a
                    // GET_PROCESS_FAILED error.
                    associationNode = docAssociation.SelectSingleNode("ASSOCIATION");
                    nodesAssociation = docAssociation.SelectNodes("ASSOCIATION/*");
                    // recAssociation records whether the caller already asked for
                    // PROCESS_INFORMATION; it decides whether the default relation element is
                    // added after this region.
                    recAssociation = docAssociation.SelectSingleNode("ASSOCIATION/PROCESS_INFORMATION");
                    /*
                     * append everything apart from Association node in association xml
                     */
                    foreach (XmlNode nodeAssociation in nodesAssociation)
                    {
                        getProcessXMLbuilder.Append(nodeAssociation.OuterXml);
                    }
                    // XmlElement.GetAttribute returns an empty string, not null, when the
                    // attribute is absent, so a missing GetAllFacets takes the inner FALSE branch
                    // rather than the outer else.
                    getAllFacetsValue = ((XmlElement)associationNode).GetAttribute("GetAllFacets");
                    /*
                     * Checking for GetAllFacets attribute in the input Association XML
                     */
                    if (getAllFacetsValue != null)
                    {
                        // The comparison ignores case through ToUpper, so 'true' or 'True' both
                        // give GetAllFacets='TRUE'; any other value, including an empty one, gives
                        // 'FALSE'.
                        if (getAllFacetsValue.ToUpper() == "TRUE")
                        {
                            // StringBuilder.Replace rewrites every occurrence of the exact opening
                            // tag, which the builder holds at its start; the text must match
                            // character for character for the swap to take place.
                            getProcessXMLbuilder.Replace("<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY'>", "<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY' GetAllFacets='TRUE'>");
                        }
                        else
                        {
                            getProcessXMLbuilder.Replace("<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY'>", "<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY' GetAllFacets='FALSE'>");
                        }
                    }
                    /*
                     * Else Get dynamic entities as those present in association xml
                     */
                    else getProcessXMLbuilder.Replace("<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY'>", "<WORKFLOWPROCESS Type='TARGETENTITY' TargetEntityType='ENTITY' GetAllFacets='FALSE'>");
                }
                #endregion
                // The default relation element is added only when an association was given, it had
                // no PROCESS_INFORMATION child and GetAllFacets was not TRUE. Example:
                // <ASSOCIATION GetAllFacets='false'/> or <ASSOCIATION/> adds it;
                // GetAllFacets='TRUE' or a null AssociationXML does not.
                if (recAssociation == null && getAllFacetsValue != null && getAllFacetsValue.ToUpper() != "TRUE")
                {
                    getProcessXMLbuilder.Append("<PROCESS_INFORMATION Type='RELATION'/>");
                }
                // The root is closed last because the attribute and association fragments must sit
                // inside WORKFLOWPROCESS.
                getProcessXMLbuilder.Append("</WORKFLOWPROCESS>");

                processType = "WORKFLOWPROCESS";
                // The filter matches WORKFLOWPROCESSID against the decimal text of ProcessID. If
                // CreateFilterXML yields null, NSearch is skipped and getServiceXML stays null for
                // the load below.
                searchConditionXML = CreateFilterXML("WORKFLOWPROCESSID", ProcessID.ToString(), processType);
                //Check for search condition's XML string
                if (searchConditionXML != null)
                    /*
                     * call the get service
                     */
                    returnXML = NSearch(searchConditionXML, getProcessXMLbuilder.ToString(), ref getServiceXML);

                // NSearch returns null on success and puts the reply into getServiceXML through
                // the ref argument. A non-null return is its error text, which PrepareErrorXML
                // recasts with the process error code.
                if (returnXML != null)    //error has occured
                {
                    errorXML = PrepareErrorXML(returnXML, ErrorCodes.GET_PROCESS_FAILED, ErrorObjectType.ERROR_OBJECT_PROCESS);
                    ReturnProcessXML = null;
                    return errorXML;
                }

                docProcess = new XmlDocument();
                // The reply is expected to be a WORKFLOWPROCESSCOLLECTION; only its first
                // WORKFLOWPROCESS child is used, so any further matches are ignored.
                docProcess.LoadXml(getServiceXML);

                nodeProcess = docProcess.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                if (nodeProcess != null)
                {
                    docClonedReply = new XmlDocument();
                    // ImportNode with deep set to true copies the element and all its descendants
                    // into a fresh document, so the returned XML has WORKFLOWPROCESS as its root
                    // and no collection wrapper.
                    nodeProcessCloned = docClonedReply.ImportNode(nodeProcess, true);
                    docClonedReply.AppendChild(nodeProcessCloned);
                    ReturnProcessXML = docClonedReply.OuterXml;    //return the xml
                    // errorXML is still null here, so a null return together with a non-null
                    // ReturnProcessXML signals success.
                    return errorXML;
                }
                else
                {
                    // An empty collection is a business error rather than an exception; the
                    // ALError names the missing process as, e.g., 'ProcessId 42'.
                    bufEntities = new StringBuilder();
                    bufEntities.AppendFormat("ProcessId {0}", ProcessID);
                    ALError alEx = new ALError(ErrorCodes.PROCESS_DOESNOT_EXIST, "Process does not exist", ErrorObjectType.ERROR_OBJECT_PROCESS, "", ErrorType.Business, null, bufEntities.ToString());
                    ReturnProcessXML = null;
                    errorXML = alEx.Serialize();
                    return errorXML;
                }
            }
            catch (Exception Ex)
            {
                // Any exception from parsing or from the calls above becomes a GET_PROCESS_FAILED
                // application error carrying the ID and the raw association text, and the out
                // value is cleared.
                bufEntities = new StringBuilder(10);
                bufEntities.AppendFormat("Process ID = {0} , Association XML = {1}", ProcessID.ToString(), AssociationXML);
                ALError alEx = new ALError(ErrorCodes.GET_PROCESS_FAILED, "Exception Occured", ErrorObjectType.ERROR_OBJECT_PROCESS, "ENTITY", ErrorType.Application, Ex, bufEntities.ToString());
                ReturnProcessXML = null;
                returnXML = alEx.Serialize();
                return returnXML;
            }
        }

        /// <summary>
        /// Gets the activity set by calling the Get Service
        /// </summary>
        /// <param name="ActivitySetID"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="ReturnActivitySetXML"></param>
        /// <returns></returns>
        public String GetActivitySet(ulong ActivitySetID, String AssociationXML, out String ReturnActivitySetXML)
        {
            String returnXML = null;
            String preparedErrorXML = null;
            String errorXML = null;
            String entityType = null;
            String searchConditionXML = null;

            try
            {
                XmlDocument docAssociation = new XmlDocument();
                XmlDocument docGetActivitySet = new XmlDocument();

                #region Create Get Input XMl
                XmlDocument docProcess;
                XmlDocument docClonedReply;
                XmlElement workflowNode;
                XmlAttribute targetEntityType;
                XmlAttribute associationType;
                XmlNode returnNode;
                XmlNode cloneNode;
                XmlNode errorNode;
                StringBuilder bufEntities;

                docAssociation = new XmlDocument();
                docGetActivitySet = new XmlDocument();
                // A malformed AssociationXML throws here and returns a GET_ACTIVITY_SET_FAILED
                // error from the catch block.
                docAssociation.LoadXml(AssociationXML);
                XmlNodeList nodesAssociation = docAssociation.SelectNodes("ASSOCIATION/*");

                /*Create Process Node*/
                workflowNode = docGetActivitySet.CreateElement("ACTIVITYSET");
                // The request root is built through the DOM as <ACTIVITYSET Type='TARGETENTITY'
                // TargetEntityType='ENTITY'>. Unlike the other getters, no GetAllFacets attribute
                // or default relation child is added.
                associationType = docGetActivitySet.CreateAttribute("Type");
                associationType.Value = "TARGETENTITY";
                targetEntityType = docGetActivitySet.CreateAttribute("TargetEntityType");
                targetEntityType.Value = "ENTITY";
                workflowNode.Attributes.Append(associationType);
                workflowNode.Attributes.Append(targetEntityType);
                docGetActivitySet.AppendChild(workflowNode);

                /*
                 * append everything apart from Association node in association xml
                 */

                foreach (XmlNode nodeAssociation in nodesAssociation)
                {
                    // Each ASSOCIATION child must be imported into docGetActivitySet before it can
                    // be appended, since a node can only join the document that owns it; the
                    // ASSOCIATION element itself is left out.
                    returnNode = docGetActivitySet.ImportNode(nodeAssociation, true);
                    workflowNode.AppendChild(returnNode);
                    returnNode = null;
                }
                #endregion
                entityType = "ACTIVITYSET";
                // The filter matches ACTIVITYSETID against ActivitySetID. When the filter is null,
                // NSearch is skipped, so both errorXML and returnXML stay null for the load below.
                searchConditionXML = CreateFilterXML("ACTIVITYSETID", ActivitySetID.ToString(), entityType);

                if (searchConditionXML != null)
                {
                    errorXML = NSearch(searchConditionXML, docGetActivitySet.OuterXml, ref returnXML);
                }

                //error has occured
                if (errorXML != null)
                {
                    // NSearch's error text is parsed and edited in place rather than passed to
                    // PrepareErrorXML. It must contain ERROR/METHODNAME and ERROR/ERRORCODE,
                    // otherwise setting InnerText on a null node throws and the catch block
                    // reports instead.
                    docProcess = new XmlDocument();
                    docProcess.LoadXml(errorXML);

                    errorNode = docProcess.SelectSingleNode("ERROR/METHODNAME");
                    errorNode.InnerText = "get Error Method Name";
                    errorNode = null;

                    errorNode = docProcess.SelectSingleNode("ERROR/ERRORCODE");
                    // The code reported by the search is overwritten with GET_PROCESS_FAILED.
                    errorNode.InnerText = ErrorCodes.GET_PROCESS_FAILED.ToString();

                    ReturnActivitySetXML = null;

                    preparedErrorXML = docProcess.OuterXml;
                    // The edited error is logged under the tenant before it is returned.
                    Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, preparedErrorXML);
                    return preparedErrorXML;
                }

                docProcess = new XmlDocument();
                docProcess.LoadXml(returnXML);
                /*
                 * Read Process
                 */
                XmlNode nodeProcess = docProcess.SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");
                // The reply is read at WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS, and only the
                // first match is copied into its own document.
                if (nodeProcess != null)
                {
                    docClonedReply = new XmlDocument();
                    cloneNode = docClonedReply.ImportNode(nodeProcess, true);
                    docClonedReply.AppendChild(cloneNode);
                    ReturnActivitySetXML = docClonedReply.OuterXml;
                    // On success the method returns the same XML it puts in ReturnActivitySetXML.
                    // A non-null return is therefore not an error here, unlike in GetProcess and
                    // GetActivity.
                    return ReturnActivitySetXML;	//return the xml
                }
                else
                {
                    bufEntities = new StringBuilder();
                    bufEntities.AppendFormat("ProcessId {0}", ActivitySetID);
                    ALError alExce = new ALError(ErrorCodes.PROCESS_DOESNOT_EXIST, "Process does not exist", ErrorObjectType.ERROR_OBJECT_PROCESS, "PROCESS", ErrorType.Business, null, bufEntities.ToString());
                    ReturnActivitySetXML = null;
                    // When nothing matches, the out value is null and the method returns the plain
                    // text built above, e.g. 'ProcessId 7', rather than a serialized ALError.
                    return bufEntities.ToString();
                }
            }
            catch (Exception ex)
            {

                // Exceptions are reported as GET_ACTIVITY_SET_FAILED with the activity set ID,
                // logged for the tenant, and the out value is cleared.
                StringBuilder bufEntities = new StringBuilder(10);
                bufEntities.Append("Activity Set ID = " + ActivitySetID);

                ALError alEx = new ALError(ErrorCodes.GET_ACTIVITY_SET_FAILED, "Exception while getting activity set.", ErrorObjectType.ERROR_OBJECT_ACTIVITY_SET, "Entity", ErrorType.Application, ex, bufEntities.ToString());
                returnXML = alEx.Serialize();
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, returnXML);
                ReturnActivitySetXML = null;
                return returnXML;
            }
        }

        /// <summary>
        /// Get Complete Activity
        /// </summary>
        /// <param name="ActivityID"></param>
        /// <param name="AssociationXML"></param>
        /// <param name="ReturnActivityXML"></param>
        /// <returns></returns>
        public String GetActivity(ulong ActivityID, String AssociationXML, String AttributesXML, out String ReturnActivityXML)
        {
            String returnXML = null, preparedErrorXML = null;
            String errorXML = null;
            String entityType = null;
            String getAllFacetsValue = null;
            String searchConditionXML = null;

            try
            {
                // docAssociation is reused: it first holds AttributesXML, then LoadXml replaces
                // its content with AssociationXML. The attribute nodes are therefore imported
                // before the association is loaded.
                XmlDocument docAssociation = new XmlDocument();
                XmlDocument docGetActivity = new XmlDocument();

                #region Create Get Input XMl
                XmlDocument docActivity;
                XmlDocument docClonedReply;
                XmlElement activityNode;
                XmlAttribute targetEntityType;
                XmlAttribute associationType;
                XmlNode cloneNode;

                docAssociation = new XmlDocument();
                docGetActivity = new XmlDocument();

                /*Create Activity Node*/
                activityNode = docGetActivity.CreateElement("ACTIVITY");
                // The root is built as <ACTIVITY Type='TARGETENTITY' TargetEntityType='ENTITY'>;
                // GetAllFacets is added later with SetAttribute rather than by text replacement.
                associationType = docGetActivity.CreateAttribute("Type");
                associationType.Value = "TARGETENTITY";
                targetEntityType = docGetActivity.CreateAttribute("TargetEntityType");
                targetEntityType.Value = "ENTITY";
                activityNode.Attributes.Append(associationType);
                activityNode.Attributes.Append(targetEntityType);
                docGetActivity.AppendChild(activityNode);

                #region Get activity attributes
                if (AttributesXML != null)
                {
                    docAssociation = new XmlDocument();
                    docAssociation.LoadXml(AttributesXML);
                    XmlNode node;
                    // All children of the attributes root, including any text or comment nodes,
                    // are imported and appended in document order.
                    XmlNodeList nodesAssociation1 = docAssociation.DocumentElement.ChildNodes;
                    foreach (XmlNode nodeAssociation1 in nodesAssociation1)
                    {
                        node = docGetActivity.ImportNode(nodeAssociation1, true);
                        activityNode.AppendChild(node);
                        node = null;
                    }
                }
                #endregion

                #region Create Association
                XmlNode recAssociation = null;
                XmlNode associationNode = null;
                XmlNode newAssAttribute = null;
                if (AssociationXML != null)
                {
                    // LoadXml discards whatever docAssociation held, which leaves the request
                    // intact because the attribute nodes were already imported into
                    // docGetActivity.
                    docAssociation.LoadXml(AssociationXML);
                    associationNode = docAssociation.SelectSingleNode("ASSOCIATION");
                    XmlNodeList nodesAssociation = docAssociation.SelectNodes("ASSOCIATION/*");
                    recAssociation = docAssociation.SelectSingleNode("ASSOCIATION/ACTIVITY_INFORMATION");
                    /*
                     * append everything apart from Association node in association xml
                     */
                    foreach (XmlNode nodeAssociation in nodesAssociation)
                    {
                        newAssAttribute = docGetActivity.ImportNode(nodeAssociation, true);
                        activityNode.AppendChild(newAssAttribute);
                        newAssAttribute = null;
                    }
                    // As in GetProcess, GetAttribute gives an empty string for a missing
                    // GetAllFacets, and that ends up as GetAllFacets='FALSE'.
                    getAllFacetsValue = ((XmlElement)associationNode).GetAttribute("GetAllFacets");
                    /*
                     * Checking for GetAllFacets attribute in the input Association XML
                     */
                    if (getAllFacetsValue != null)
                    {
                        if (getAllFacetsValue.ToUpper() == "TRUE")
                        {
                            activityNode.SetAttribute("GetAllFacets", "TRUE");
                        }
                        else
                        {
                            activityNode.SetAttribute("GetAllFacets", "FALSE");
                        }
                    }
                    else
                        activityNode.SetAttribute("GetAllFacets", "FALSE");
                }
                #endregion

                // The default ACTIVITY_INFORMATION relation child is added only when the
                // association had none and getAllFacetsValue is null or upper-cases to FALSE.
                // Example: a null AssociationXML or GetAllFacets='false' adds it. An ASSOCIATION
                // with no GetAllFacets gives an empty string and does not, unlike GetProcess.
                if (recAssociation == null)
                {
                    if (getAllFacetsValue == null || getAllFacetsValue.ToUpper() == "FALSE")
                    {
                        XmlNode infoNode = docGetActivity.CreateElement("ACTIVITY_INFORMATION");
                        // A fresh attribute is created here because the earlier Type attribute
                        // already belongs to the ACTIVITY element.
                        associationType = docGetActivity.CreateAttribute("Type");
                        associationType.Value = "RELATION";
                        infoNode.Attributes.Append(associationType);
                        activityNode.AppendChild(infoNode);
                        infoNode = null;
                    }
                }

                #endregion

                entityType = "ACTIVITY";
                // The filter is on ACTIVITYID; a null filter skips NSearch and leaves returnXML
                // null for the load below.
                searchConditionXML = CreateFilterXML("ACTIVITYID", ActivityID.ToString(), entityType);
                //Check for search condition's XML string
                if (searchConditionXML != null)
                    errorXML = NSearch(searchConditionXML, docGetActivity.OuterXml, ref returnXML);

                // Search errors are recast with ACTIVITY_GET_FAILED and logged for the tenant
                // before returning.
                if (errorXML != null)    //error has occured
                {
                    ReturnActivityXML = null;
                    preparedErrorXML = PrepareErrorXML(errorXML, ErrorCodes.ACTIVITY_GET_FAILED, ErrorObjectType.ERROR_OBJECT_ACTIVITY);
                    Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, preparedErrorXML);
                    return preparedErrorXML;
                }

                docActivity = new XmlDocument();
                // The reply is read as an ACTIVITYCOLLECTION, and only its first ACTIVITY is
                // returned, copied by deep import so it becomes the root.
                docActivity.LoadXml(returnXML);

                //Activity element node
                XmlNode nodeActivity = docActivity.SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY");
                if (nodeActivity != null)	//check for if found
                {
                    docClonedReply = new XmlDocument();
                    cloneNode = docClonedReply.ImportNode(nodeActivity, true);
                    docClonedReply.AppendChild(cloneNode);
                    ReturnActivityXML = docClonedReply.OuterXml;	//return as xml string
                    // errorXML is null on this path, so success is a null return with
                    // ReturnActivityXML set.
                    return errorXML;
                }
                else
                {
                    StringBuilder bufEntities = new StringBuilder();
                    bufEntities.AppendFormat("ActivityId {0}", ActivityID);
                    // A missing activity yields an ACTIVITY_DOESNOT_EXIST business error such as
                    // 'ActivityId 9'.
                    ALError alEx = new ALError(ErrorCodes.ACTIVITY_DOESNOT_EXIST, "Activity does not exist", ErrorObjectType.ERROR_OBJECT_ACTIVITY, "", ErrorType.Business, null, bufEntities.ToString());
                    ReturnActivityXML = null;
                    errorXML = alEx.Serialize();
                    return errorXML;
                }
            }
            catch (Exception ex)
            {
                ReturnActivityXML = null;
                StringBuilder bufEntities = new StringBuilder();
                bufEntities.AppendFormat("ActivityID = {0} , AssociationXML = {1}", ActivityID, AssociationXML);
                // Exceptions are reported under GET_ACTIVITY_SET_FAILED with the activity ID and
                // the association text, and are not logged here.
                ALError enError = new ALError(ErrorCodes.GET_ACTIVITY_SET_FAILED, "An Exception has occured", ErrorObjectType.ERROR_OBJECT_ACTIVITY, "ACTIVITY", ErrorType.Application, ex, bufEntities.ToString());
                errorXML = enError.Serialize();
                return errorXML;
            }
        }

        /// <summary>
        /// Check whether the given object like process, Package Defination etc is being refered by any other object.
        /// </summary>
        /// <param name="objectID"> dependent object ID</param>
        /// <param name="objectType">dependent object type</param>
        /// <param name="isReferenced">return true if reference is found else false</param>
        /// <returns></returns>
        public String IsObjectReferenced(String ObjectID, String ObjectType, out Boolean IsReferenced)
        {
            String errorXML = null, processXML = null;
            XmlNode node;
            XmlNodeList nl;
            XmlDocument processDoc;
            ALError alExce = null;
            StringBuilder fieldvalue = null;
            try
            {
                // IsReferenced is set first so that it has a defined value on the early error
                // return.
                IsReferenced = false;
                // The full package definition list is fetched on each call; if that fails, its
                // error is passed back unchanged.
                errorXML = GetPackageDefinitionList(true, out processXML);
                if (errorXML != null)
                {
                    return errorXML;
                }

                processDoc = new XmlDocument();
                processDoc.LoadXml(processXML);
                node = processDoc.DocumentElement;
                fieldvalue = new StringBuilder();
                // Only PROCESS and PACKAGEDEFINITION are searched; any other ObjectType leaves
                // IsReferenced false and still returns null.
                switch (ObjectType)
                {
                    case ObjectTypes.PROCESS:
                        //Search for child items with package reference id
                        fieldvalue.AppendFormat("descendant::PROCESSREFID[text()='{0}']", ObjectID);
                        // The XPath matches any descendant PROCESSREFID whose text node equals
                        // ObjectID exactly, so '12' does not match ' 12' or '012'. ObjectID sits
                        // inside single quotes, so a value holding an apostrophe makes the
                        // expression invalid and ends in the catch block.
                        nl = node.SelectNodes(fieldvalue.ToString());
                        if (nl.Count >= 1)
                            IsReferenced = true;
                        break;


                    case ObjectTypes.PACKAGEDEFINITION:
                        //Search for child items with package reference id
                        fieldvalue.AppendFormat("descendant::PACKAGEREFID[text()='{0}']", ObjectID);
                        // The same exact text match is applied to PACKAGEREFID elements anywhere
                        // below the root.
                        nl = node.SelectNodes(fieldvalue.ToString());
                        if (nl.Count >= 1)
                            IsReferenced = true;
                        break;
                }
                // A null return signals success; the answer is carried only in IsReferenced.
                return null;
            }
            catch (Exception ex)
            {
                StringBuilder bufEntities = new StringBuilder(10);
                bufEntities.Append("ObjectID = " + ObjectID + " Object Type = " + ObjectType);
                // Failures are logged for the tenant and reported as RESPONSE_DOC_CREATION_ERROR,
                // with IsReferenced forced to false.
                alExce = new ALError(ErrorCodes.RESPONSE_DOC_CREATION_ERROR, "Exception while finding the reference of the given object.", ErrorObjectType.ERROR_OBJECT_PACKAGE_DEFINITION, "Entity", ErrorType.Application, ex, bufEntities.ToString());
                errorXML = alExce.Serialize();
                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, errorXML);
                IsReferenced = false;
                return errorXML;
            }
        }

        /// <summary>
        /// Default position and sizes are held as strings; e.g. ActivityWidth is "150" and
        /// ActivityHeight is "80".
        /// </summary>
        string Activity_XCoord = "10";
        string Activity_YCoord = "10";
        string SA_Width = "30";
        string SA_Height = "30";
        string EA_Width = "30";
        string EA_Height = "30";
        string ActivityWidth = "150";
        string ActivityHeight = "80";
        /// <summary>
        /// Each of these arrays is 2 by 2, two rows of two integers; e.g. SA_EA_Transition holds
        /// {40, 25} then {10, 25}.
        /// </summary>
        int[,] SA_EA_Transition = new int[2, 2] { { 40, 25 }, { 10, 25 } };
        int[,] SA_IA_Tansition = new int[2, 2] { { 40, 25 }, { 10, 55 } };
        int[,] IA_EA_Tansition = new int[2, 2] { { 160, 55 }, { 10, 25 } };
        int[,] IA_IA_Tansition = new int[2, 2] { { 160, 55 }, { 10, 55 } };

        /// <summary>
        /// Check for start end link and add the transition if the start and end link exists with the process which is deleted
        /// </summary>
        private void CheckForStartEndLink(XPathNavigator nav_ProcessActivity, XPathNavigator nav_ProcessTransition, string str_UpdateProcessXML, Hashtable HT_StartActivitySuccessors, ref StringBuilder sb_NewTransitionsXML)
        {
            // Only sb_NewTransitionsXML carries a result out. The removals and additions below
            // change a local copy of the transitions, which is used only to decide which
            // successors of the start activity still lack an incoming transition.
            string StartActivityID = null;
            string str_ProcessTransitionsXML = null;
            string destActivityName = null;
            StringBuilder sb_TransitionsXML = null;

            XmlDocument xmlDoc_ProcessTransition;
            XPathDocument x_PathDoc_NewProcess;
            XPathNodeIterator nodeIt_Transitions;
            XPathNavigator nav_StartActivity = null;
            XPathNavigator nav_EndActivity = null;
            XmlNode node_Transition = null;
            XmlNodeList nodeList_Transitions;
            IDictionaryEnumerator item_StartActivitySuccessor;

            XPathNavigator sourceActivityGraphicsInfo;
            XPathNavigator destActivityGraphicsInfo;

            sb_TransitionsXML = new StringBuilder(100);

            /*
            * get the Start Activity and End Activity
            */
            nav_StartActivity = nav_ProcessActivity.SelectSingleNode("ACTIVITY[STARTACTIVITY='True']");
            // Without a start activity, StartActivityID stays null. If any successor then needs a
            // transition, the XPath built below is invalid and throws, and this method does not
            // catch it.
            if (nav_StartActivity != null)
            {
                StartActivityID = nav_StartActivity.SelectSingleNode("ACTIVITYID").Value;
            }

            nav_EndActivity = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ENDACTIVITY='True']");
            if (nav_EndActivity != null)
            {
                string str_EndActivityID = nav_EndActivity.SelectSingleNode("ACTIVITYID").Value;
            }
            /*
             * Load XML of the Activities
             */
            xmlDoc_ProcessTransition = new XmlDocument();
            // nav_ProcessTransition is copied into its own XmlDocument so transitions can be
            // removed and added without touching the caller's navigator.
            xmlDoc_ProcessTransition.LoadXml(nav_ProcessTransition.OuterXml);
            XmlNode node_ProcessTransition = xmlDoc_ProcessTransition.DocumentElement;

            /*
             * Check if we have  any Transitions to Disassociate
             */

            /*
             * Remove the transition from the process
             */
            if (!string.IsNullOrEmpty(str_UpdateProcessXML))
            {
                // str_UpdateProcessXML is expected to be an open WORKFLOWPROCESS fragment without
                // its end tag; the tag is added here to make it parseable. The caller's string is
                // unchanged because it is passed by value.
                str_UpdateProcessXML += "</WORKFLOWPROCESS>";
                x_PathDoc_NewProcess = new XPathDocument(new StringReader(str_UpdateProcessXML));

                // Only PROCESS_TRANSITION elements with DISASSOCIATE='TRUE' are taken. The
                // navigator's Value is the element's concatenated text, which is matched against
                // TRANSITIONID; e.g. <PROCESS_TRANSITION
                // DISASSOCIATE='TRUE'>31</PROCESS_TRANSITION> removes TRANSITION 31.
                nodeIt_Transitions = x_PathDoc_NewProcess.CreateNavigator().Select("WORKFLOWPROCESS/PROCESS_TRANSITION[@DISASSOCIATE='TRUE']");

                foreach (XPathNavigator nav_Transition in nodeIt_Transitions)
                {
                    node_Transition = node_ProcessTransition.SelectSingleNode("TRANSITION[TRANSITIONID = '" + nav_Transition.Value + "']");
                    // IDs with no matching TRANSITION are skipped.
                    if (node_Transition != null)
                    {
                        node_ProcessTransition.RemoveChild(node_Transition);
                    }

                }
            }

            /*
             * Add the new transitions to the process ref doc
             * New Transitions are transitions between Activities which are linked to the Activity which is going to be deleted shortly
             * Start --(S1 S2 taken care of by below for loop) S1 --->(Activity which is going to deleted (say A)) A---(S2)--> next activity
             */

            if (sb_NewTransitionsXML.Length > 0)
            {
                // Entries already in sb_NewTransitionsXML use flat FROMACTIVITY and TOACTIVITY
                // text, as produced by the loop at the end of this method. They are wrapped in one
                // root so they parse as a single document.
                str_ProcessTransitionsXML = "<PROCESS_TRANSITIONS>" + sb_NewTransitionsXML.ToString() + "</PROCESS_TRANSITIONS>";
                x_PathDoc_NewProcess = new XPathDocument(new StringReader(str_ProcessTransitionsXML));
                nodeIt_Transitions = x_PathDoc_NewProcess.CreateNavigator().Select("PROCESS_TRANSITIONS/TRANSITION");
                foreach (XPathNavigator nav_Transition in nodeIt_Transitions)
                {
                    sb_TransitionsXML.Remove(0, sb_TransitionsXML.Length);
                    // Each entry is rewritten into the nested FROMACTIVITY/ACTIVITY/ACTIVITYID
                    // shape used by the stored transitions, with TRANSITIONID NEW, so the
                    // successor search below sees it.
                    sb_TransitionsXML.Append(@"<TRANSITION>
                                                           <TRANSITIONID>NEW</TRANSITIONID>     
                                                        <FROMACTIVITY>
                                                            <ACTIVITY>
                                                                <ACTIVITYID>" + nav_Transition.SelectSingleNode("FROMACTIVITY").Value + @"</ACTIVITYID>
                                                            </ACTIVITY>
                                                        </FROMACTIVITY>
                                                        <TOACTIVITY>
                                                            <ACTIVITY>
                                                                <ACTIVITYID>" + nav_Transition.SelectSingleNode("TOACTIVITY").Value + @"</ACTIVITYID>
                                                            </ACTIVITY>
                                                        </TOACTIVITY>
                                                      </TRANSITION>");

                    // Appending through InnerXml re-serializes and re-parses the whole transitions
                    // element on each pass. sb_NewTransitionsXML itself is not cleared, so these
                    // entries stay there for the caller.
                    node_ProcessTransition.InnerXml += sb_TransitionsXML.ToString();
                }
            }

            /*
             * For each of the successor activity of Start Activity
             */
            item_StartActivitySuccessor = HT_StartActivitySuccessors.GetEnumerator();
            while (item_StartActivitySuccessor.MoveNext())
            {
                // Only the Hashtable keys are used, as successor activity IDs, and their
                // enumeration order is unspecified. A successor counts as linked if any transition
                // enters it, whether from the start activity or from elsewhere.
                nodeList_Transitions = node_ProcessTransition.SelectNodes("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + item_StartActivitySuccessor.Key.ToString() + "']");
                /*
                 * If we dont have Transitions for Start link with the Successor activity
                 */
                if (nodeList_Transitions.Count == 0)
                {
                    // Example: successor 17 with no incoming transition gets a flat transition
                    // from the start activity to 17, named 'From Start Activity To ' followed by
                    // the name GetActivityName returns for 17, inserted as raw XML text.
                    destActivityName = GetActivityName(item_StartActivitySuccessor.Key.ToString(), nav_ProcessActivity);

                    // The IDs are spliced into the XPath without quotes, so ACTIVITYID is compared
                    // as a number. The two GRAPHICSINFO navigators are passed to
                    // GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity to build the new
                    // transition's GRAPHICSINFO content.
                    sourceActivityGraphicsInfo = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID=" + StartActivityID + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");
                    destActivityGraphicsInfo = nav_ProcessActivity.SelectSingleNode("ACTIVITY[ACTIVITYID=" + item_StartActivitySuccessor.Key.ToString() + "]/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/GRAPHICSINFO");

                    /*
                     * Create a new Transition between the Successor activity and Start activity
                     */

                    sb_NewTransitionsXML.Append(@"<TRANSITION>
                                                        <TRANSITIONNAME>From Start Activity To " + destActivityName + @"</TRANSITIONNAME>
                                                        <FROMACTIVITY TYPE='RELATION'>" + StartActivityID + @"</FROMACTIVITY>
                                                        <TOACTIVITY TYPE='RELATION'>" + item_StartActivitySuccessor.Key.ToString() + "</TOACTIVITY><GRAPHICSINFO>" + GenerateGraphicsInfoNodeFor_SrcActivityToDestActivity(sourceActivityGraphicsInfo, destActivityGraphicsInfo) + @"</GRAPHICSINFO>
                                                     </TRANSITION>");
                }
            }
        }

        /// <summary>
        /// Check for start end Transition. 
        /// If the transition link is there with start end then it returns back true else false
        /// </summary>
        private void CheckForStartToEndLink(XmlNodeList nodeList_Transitions, XmlNode node_ProcessTransition, string str_EndActivityID, ref bool IsStart_End_Linked)
        {
            // Depth-first search from the given transitions toward str_EndActivityID, following
            // FROMACTIVITY links in the nested ACTIVITY/ACTIVITYID shape. The flag is shared
            // through ref across all recursion levels, so callers start it as false. Example: for
            // the list [S to A] with A to E stored, A is not E, so A's outgoing [A to E] is
            // searched and E sets the flag.
            string activityID = null;
            XmlNodeList nodeList_Transition1;
            foreach (XmlNode node_Transition in nodeList_Transitions)
            {
                // Every transition needs TOACTIVITY/ACTIVITY/ACTIVITYID; without it
                // SelectSingleNode returns null and reading InnerText throws.
                activityID = node_Transition.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                /*
                * If we find the link between Start And End then return
                */
                if (activityID == str_EndActivityID)
                {
                    IsStart_End_Linked = true;
                    break;
                }
                else
                {
                    // Once a deeper call has set the flag, the next sibling stops the loop here,
                    // so no further branches are explored.
                    if (IsStart_End_Linked)
                    {
                        break;
                    }
                    // No record of visited activities is kept, so the search relies on the
                    // reachable transitions having no cycle that avoids the end activity.
                    nodeList_Transition1 = node_ProcessTransition.SelectNodes("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID = '" + activityID + "']");

                    if (nodeList_Transition1.Count > 0)
                    {
                        CheckForStartToEndLink(nodeList_Transition1, node_ProcessTransition, str_EndActivityID, ref IsStart_End_Linked);
                    }
                    else
                    {
                        // A dead end reaches this line only while the flag is still false, so it
                        // never clears a link already found.
                        IsStart_End_Linked = false;
                    }
                }

            }
        }
    }
}
