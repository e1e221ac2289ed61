/*
 * Changes the stored status of one workflow process and carries out the side effects that each
 * transition needs. ChangeProcessState first loads the process, its definition information, its
 * parent subflow activity and its activities through one hierarchical search. It then chooses a
 * branch from the pair of stored status and requested status. Each allowed branch calls
 * ModifyProcessState and, depending on the pair, also cancels, completes, holds or reactivates
 * activities, transfers data, consolidates documents, posts queue messages or starts the next
 * processes. Failures come back as error-collection XML built through ALEngineError, most of them
 * as an early return from the failing step.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Collections.Specialized;
using System.Web.Services;
using System.Web.Services.Description;

using Welbeza.Services.Engines;
using Welbeza.Framework;
using Welbeza.Diagnostic;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns error-collection XML, or else whatever the last executed step left in errorXml,
        /// which is null or empty when nothing failed. ProcessStatus is compared case-sensitively
        /// with the stored status and then matched case-insensitively inside the branches.
        /// TransferData only matters when a process is moved to Active. A null ProcessStatus throws
        /// at the first ToUpper and is returned by the catch block as PROCESS_MODIFICATION_FAILED.
        /// </summary>
        public string ChangeProcessState(ulong WorkflowProcessID, string ProcessStatus, bool Check_IsSubmissionValid, bool TransferData)
        {
            // Shared by every step and captured by buildError, so each error that is built carries
            // the XML of the step that just failed as its inner error. The method also returns
            // this variable at its end.
            string errorXml = null;
            string processXml = null;
            // Holds the stored STATUS once the process is read. The closures below read it when
            // they run, not when they are created, so it must be set before any of them is called.
            string currentStatus = null;
            string activityStatus = null;
            // Stays null unless the process is a subflow, yet statusDetails can still add it under
            // SUBFLOWACTIVITYID when asked, so that detail can carry a null value.
            string subflowActivityId = null;
            // Set to true only when SUBFLOWACTIVITY/ACTIVITY has children. It gates data transfer,
            // the media rewrite and StartNextProcess.
            bool isSubflowProcess = false;
            StringBuilder searchXml = null;
            XPathNavigator processNode = null;
            XPathNavigator statusNode = null;
            XPathNavigator subflowActivityNode = null;
            XPathNavigator activityStatusNode = null;
            XPathNavigator infoNode = null;
            XPathNavigator processFileNode = null;
            OMInterface objectManager = null;
            string packageDefinitionId = null;
            string processDefinitionId = null;
            string solutionName = null;
            string workflowSubCategory = null;
            string workflowCategory = null;
            // Starts as an empty string rather than null because ToUpper is called on it in the
            // completion branch. When ANNOTATIONMETHOD is missing it stays empty, and the media
            // consolidation path is not taken.
            string annotationMethod = "";
            // Filled by ALCommon.IsMediaFile through its ref parameter during completion.
            string mediaType = null;
            StringDictionary errorDetails = null;
            // Decimal text of the ID, used in every error dictionary, log entry and queue message.
            string processId = WorkflowProcessID.ToString();

            // Builds the detail dictionary for a transition error. As a closure over currentStatus
            // and ProcessStatus, it reports their values at call time. For example, after the New
            // to Active media rewrite, NEW_STATUS reads "Submission In Progress", not "Active".
            // StringDictionary keys are case-insensitive and Add throws on a duplicate, so callers
            // add only new keys such as ACTIVITYID or MEDIATYPE, and they replace existing keys
            // through the indexer.
            Func<string, bool, StringDictionary> statusDetails = (moreInfo, withSubflowActivity) =>
            {
                StringDictionary details = new StringDictionary();
                details.Add("WORKFLOWPROCESSID", processId);
                // Set withSubflowActivity only when a subflow activity ID is meaningful for the
                // error.
                if (withSubflowActivity)
                {
                    details.Add("SUBFLOWACTIVITYID", subflowActivityId);
                }
                details.Add("PREVIOUS_STATUS", currentStatus);
                details.Add("NEW_STATUS", ProcessStatus);
                details.Add("MOREINFO", moreInfo);
                return details;
            };

            // Wraps the code and details in a new ALEngineError, passing the current errorXml as
            // the inner error XML. When logError is true, it also writes the result to the process
            // log. It only builds and returns the XML; each caller decides whether to return it or
            // to carry on.
            Func<string, StringDictionary, bool, string> buildError = (errorCode, details, logError) =>
            {
                ALEngineError engineError = new ALEngineError();
                // The recorded method name is always "ChangeProcessState()". The Active to
                // Cancelled modification failure builds its own error so that it can name
                // "ModifyProcessState()" instead.
                engineError.AppendError(errorCode, GetType().ToString(), "ChangeProcessState()", null, details, null, errorXml);
                string collectedError = engineError.ErrorCollectionXML;
                if (logError)
                {
                    AppendLog(PrepareErrorXML(processId, "WORKFLOWPROCESS", null, collectedError));
                }
                return collectedError;
            };

            // Both queue helpers are closures, so they send the status values at call time,
            // including a rewritten ProcessStatus. The process queue message carries the package
            // and process definition IDs from PROCESS_INFORMATION, which stay null when that node
            // is missing.
            Func<string> addMessageToProcessQ = () =>
                AddMessageToProcessQ(processId, "WORKFLOWPROCESS", currentStatus, ProcessStatus, packageDefinitionId, processDefinitionId, string.Empty, solutionName);

            // Always posts the event "PROCESS_STATUS_CHANGED". Only the three branches that move a
            // process to Active call it.
            Func<string> addMessageToInfrastructureQ = () =>
                AddMessageToProcessInfrastructureQ(processId, "WORKFLOWPROCESS", currentStatus, ProcessStatus, solutionName, "PROCESS_STATUS_CHANGED", false);

            try
            {
                // Trace entries are written on entry, around the search and on a normal exit. None
                // is written on early error returns.
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ChangeProcessState):- Entered in ChangeProcessState() function.");

                // Decides whether the search also asks for the process file, the workflow category
                // fields and the media topic. For example, "Completed" or "completed" both give
                // true. It is computed before any rewrite of ProcessStatus, but rewrites only
                // happen for Active targets, so this flag is unaffected.
                bool completing = ProcessStatus.ToUpper() == "COMPLETED";
                objectManager = new OMInterface(UserID, CurrentLanguage, TenantName);
                // The search text is assembled in pieces, so the SELECTLIST opened in the first
                // piece is closed only in the SOLUTIONNAME piece. The pieces must stay in this
                // order for the XML to be well-formed.
                searchXml = new StringBuilder();

                // Asks for the single WORKFLOWPROCESS row with the READ privilege and with
                // AUTHORIZATIONREQUIRED set to FALSE in the request.
                searchXml.Append(@"<SEARCH>
    <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
    <TARGETENTITY>
        <PRIVILEGENAME>READ</PRIVILEGENAME>
        <SELECTLIST>
            <EXPRESSION>
                <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                <ALIAS>WORKFLOWPROCESSID</ALIAS>
            </EXPRESSION>
            <EXPRESSION>
                <FIELDNAME>STATUS</FIELDNAME>
                <ALIAS>STATUS</ALIAS>
            </EXPRESSION>");
                if (completing)
                {
                    // Only for completion. The Active to Completed branch later looks for this
                    // file under FILESYSTEM/FILE[FIELDNAME='PROCESSFILE'].
                    searchXml.Append(@"<EXPRESSION>
                <FIELDNAME FileRequired='YES'>PROCESSFILE</FIELDNAME>
                <ALIAS>PROCESSFILE</ALIAS>
            </EXPRESSION>");
                }
                searchXml.Append(@"<EXPRESSION>
                <FIELDNAME>SOLUTIONNAME</FIELDNAME>
                <ALIAS>SOLUTIONNAME</ALIAS>
            </EXPRESSION>
        </SELECTLIST>");
                // These relationships sit inside TARGETENTITY after the main SELECTLIST. Their
                // WORKFLOWCATEGORY, WORKFLOWSUBCATEGORY and ANNOTATIONMETHOD values choose the
                // consolidation path on completion.
                if (completing)
                {
                    searchXml.Append(@"<RELATIONSHIP NAME='WORKFLOWPROCESS_WORKFLOWINFORMATION'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>WORKFLOWCATEGORY</FIELDNAME>
                    <ALIAS>WORKFLOWCATEGORY</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>ANNOTATIONMETHOD</FIELDNAME>
                    <ALIAS>ANNOTATIONMETHOD</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>WORKFLOWSUBCATEGORY</FIELDNAME>
                    <ALIAS>WORKFLOWSUBCATEGORY</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
        </RELATIONSHIP>
        <RELATIONSHIP NAME='WORKFLOWPROCESS_MEDIATOPIC'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>TOPICID</FIELDNAME>
                    <ALIAS>TOPICID</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
        </RELATIONSHIP>");
                }
                // This is the only formatted piece, and {0} is its only placeholder, so the
                // WorkflowProcessID digits become the filter value. PROCESS_INFORMATION supplies
                // the definition IDs and WEBDAVLOCATION. The top-level SUBFLOWACTIVITY is the
                // parent activity of a subflow process. PROCESS_ACTIVITY lists this process's
                // activities, which reach the activity helpers through processNode.
                searchXml.AppendFormat(@"<RELATIONSHIP NAME='PROCESS_INFORMATION'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
                    <ALIAS>PACKAGEDEFINITIONID</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
                    <ALIAS>PROCESSDEFINITIONID</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>WEBDAVLOCATION</FIELDNAME>
                    <ALIAS>WEBDAVLOCATION</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
        </RELATIONSHIP>
        <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>ACTIVITYID</FIELDNAME>
                    <ALIAS>ACTIVITYID</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>STATUS</FIELDNAME>
                    <ALIAS>STATUS</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                    <ALIAS>ACTUALSTARTDATE</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                    <ALIAS>ACTUALENDDATE</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                <SELECTLIST>
                    <EXPRESSION>
                        <FIELDNAME>STARTMODE</FIELDNAME>
                        <ALIAS>STARTMODE</ALIAS>
                    </EXPRESSION>
                    <EXPRESSION>
                        <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
                        <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
                    </EXPRESSION>
                </SELECTLIST>
            </RELATIONSHIP>
        </RELATIONSHIP>
        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
            <SELECTLIST>
                <EXPRESSION>
                    <FIELDNAME>ACTIVITYID</FIELDNAME>
                    <ALIAS>ACTIVITYID</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>STATUS</FIELDNAME>
                    <ALIAS>STATUS</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>STARTACTIVITY</FIELDNAME>
                    <ALIAS>STARTACTIVITY</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>ENDACTIVITY</FIELDNAME>
                    <ALIAS>ENDACTIVITY</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
                    <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
                </EXPRESSION>
                <EXPRESSION>
                    <FIELDNAME>TASKTYPE</FIELDNAME>
                    <ALIAS>TASKTYPE</ALIAS>
                </EXPRESSION>
            </SELECTLIST>
            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                <SELECTLIST>
                    <EXPRESSION>
                        <FIELDNAME>STARTMODE</FIELDNAME>
                        <ALIAS>STARTMODE</ALIAS>
                    </EXPRESSION>
                    <EXPRESSION>
                        <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
                        <ALIAS>PACKAGEDEFINITIONID</ALIAS>
                    </EXPRESSION>
                    <EXPRESSION>
                        <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
                        <ALIAS>PROCESSDEFINITIONID</ALIAS>
                    </EXPRESSION>
                    <EXPRESSION>
                        <FIELDNAME>ACTIVITYDEFINITIONID</FIELDNAME>
                        <ALIAS>ACTIVITYDEFINITIONID</ALIAS>
                    </EXPRESSION>
                </SELECTLIST>
            </RELATIONSHIP>
            <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
                <SELECTLIST>
                    <EXPRESSION>
                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
                    </EXPRESSION>
                    <EXPRESSION>
                        <FIELDNAME>STATUS</FIELDNAME>
                        <ALIAS>STATUS</ALIAS>
                    </EXPRESSION>
                </SELECTLIST>
            </RELATIONSHIP>
        </RELATIONSHIP>
        <FILTERLIST>
            <FILTER>
                <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                <OPERATOR>EQUALTO</OPERATOR>
                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                <FILTERID>1</FILTERID>
            </FILTER>
        </FILTERLIST>
    </TARGETENTITY>
</SEARCH>", WorkflowProcessID);

                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ChangeProcessState):- Before GetHierarchialData() function.");
                // Returns error XML, or null on success, and fills processXml through the ref
                // parameter.
                errorXml = objectManager.GetHierarchialData(searchXml.ToString(), ref processXml);
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ChangeProcessState):- After GetHierarchialData() function.");

                // A failed read stops everything before any status is touched. The error is
                // returned without being logged, with the read error as its inner XML.
                if (errorXml != null)
                {
                    errorDetails = new StringDictionary();
                    errorDetails.Add("WORKFLOWPROCESSID", processId);
                    errorDetails.Add("MOREINFO", "Error while getting process details.");
                    return buildError("PROCESS_READ_FAILED", errorDetails, false);
                }

                // DTDs in the returned XML are skipped and the resolver is null, so parsing
                // fetches nothing outside the string.
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver = null;
                XPathDocument processDocument;
                using (XmlReader processReader = XmlReader.Create(new StringReader(processXml), readerSettings))
                {
                    processDocument = new XPathDocument(processReader);
                }
                // Null when the result has no WORKFLOWPROCESS, for example when no row has this
                // ID. The next SelectSingleNode call on it then throws, and the catch block
                // returns PROCESS_MODIFICATION_FAILED.
                processNode = processDocument.CreateNavigator().SelectSingleNode("WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS");

                // These fields are read only when completing, because only then were they
                // requested. Missing nodes leave workflowSubCategory and workflowCategory null and
                // annotationMethod empty.
                if (completing)
                {
                    infoNode = processNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWSUBCATEGORY");
                    if (infoNode != null)
                    {
                        workflowSubCategory = infoNode.Value;
                    }
                    infoNode = processNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/WORKFLOWCATEGORY");
                    if (infoNode != null)
                    {
                        workflowCategory = infoNode.Value;
                    }
                    infoNode = processNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD");
                    if (infoNode != null)
                    {
                        annotationMethod = infoNode.Value;
                    }
                }

                // After this line infoNode points at WORKFLOWPROCESSINFO, or is null, and keeps
                // that value until the completion branch reads WEBDAVLOCATION from it. If the node
                // exists but lacks either definition ID, the Value call throws and the catch block
                // handles it.
                infoNode = processNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
                if (infoNode != null)
                {
                    packageDefinitionId = infoNode.SelectSingleNode("PACKAGEDEFINITIONID").Value;
                    processDefinitionId = infoNode.SelectSingleNode("PROCESSDEFINITIONID").Value;
                }
                // SOLUTIONNAME is required. A missing node throws here, and the catch block
                // returns the error.
                solutionName = processNode.SelectSingleNode("SOLUTIONNAME").Value;

                // A missing or empty stored status stops the change before anything is modified.
                statusNode = processNode.SelectSingleNode("STATUS");
                if (statusNode == null || string.IsNullOrEmpty(statusNode.Value))
                {
                    errorDetails = new StringDictionary();
                    errorDetails.Add("WORKFLOWPROCESSID", processId);
                    errorDetails.Add("MOREINFO", "Error while reading Process Current Status.");
                    return buildError("PROCESS_READ_FAILED", errorDetails, false);
                }
                currentStatus = statusNode.Value;

                // A process started from a parent activity has SUBFLOWACTIVITY/ACTIVITY with
                // children. If that activity has a STATUS, activityStatus is set equal to
                // ProcessStatus so the check below passes. If its STATUS is empty, activityStatus
                // becomes "None" and the check fails unless ProcessStatus is "None" in some letter
                // case. A process without a subflow activity always passes.
                subflowActivityNode = processNode.SelectSingleNode("SUBFLOWACTIVITY/ACTIVITY");
                if (subflowActivityNode != null && subflowActivityNode.HasChildren)
                {
                    activityStatusNode = subflowActivityNode.SelectSingleNode("STATUS");
                    if (activityStatusNode != null && !string.IsNullOrEmpty(activityStatusNode.Value))
                    {
                        activityStatus = ProcessStatus;
                    }
                    else
                    {
                        activityStatus = "None";
                    }
                    // ACTIVITYID must exist whenever the node has children. Otherwise Value on a
                    // null navigator throws.
                    subflowActivityId = subflowActivityNode.SelectSingleNode("ACTIVITYID").Value;
                    isSubflowProcess = true;
                }
                else
                {
                    activityStatus = ProcessStatus;
                }

                // For example, a request for "Active" on a subflow whose activity STATUS is empty
                // compares "NONE" with "ACTIVE" and returns PROCESS_READ_FAILED without logging.
                if (activityStatus.ToUpper() != ProcessStatus.ToUpper())
                {
                    errorDetails = new StringDictionary();
                    errorDetails.Add("WORKFLOWPROCESSID", processId);
                    errorDetails.Add("MOREINFO", "Reffering Activity State is different than new Process State.");
                    return buildError("PROCESS_READ_FAILED", errorDetails, false);
                }

                // This is an exact, case-sensitive comparison. When the text matches, no branch
                // runs and errorXml is still null from the successful read, so the method returns
                // null having changed nothing. For example, stored "Active" with requested
                // "ACTIVE" enters the ACTIVE case and fails in its default with "Process already
                // in Active state.".
                if (currentStatus != ProcessStatus)
                {
                    // This outer switch has no default. A stored status outside these seven
                    // values, once uppercased, runs no branch, and the method returns null with no
                    // change made.
                    switch (currentStatus.ToUpper())
                    {
                        case "NEW":
                            switch (ProcessStatus.ToUpper())
                            {
                                case "DRAFT":
                                    // Moving from New to Draft only updates the status. It posts
                                    // no queue message and cancels no activities.
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "New", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while modifying process status.", true), true);
                                    }
                                    break;

                                case "ACTIVE":
                                    // The && short-circuit means IsSubflowMediaProcess is only
                                    // asked for subflow processes. A subflow media process is not
                                    // activated directly. ProcessStatus is rewritten to
                                    // "Submission In Progress", and from then on
                                    // ModifyProcessState, both queue messages and the error
                                    // details all see that value.
                                    if (isSubflowProcess && IsSubflowMediaProcess(processId, solutionName))
                                    {
                                        ProcessStatus = "Submission In Progress";
                                    }
                                    // The rewritten status skips data transfer. Only a subflow
                                    // transfers anything. For a non-subflow process with
                                    // TransferData set, errorXml is still null here, so the check
                                    // passes.
                                    if (TransferData && ProcessStatus.ToUpper() != "SUBMISSION IN PROGRESS")
                                    {
                                        if (isSubflowProcess)
                                        {
                                            errorXml = TransferDataOnProcessInitialisation(subflowActivityId, ProcessStatus);
                                        }
                                        if (errorXml != null)
                                        {
                                            return buildError("DATA_TRANSFER_FAILED", statusDetails("Error while transferring data.", true), true);
                                        }
                                    }
                                    // The status is changed only after any data transfer has
                                    // succeeded.
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "New", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while updating Process and Parent Activity status.", true), true);
                                    }
                                    // A process queue failure here is logged through buildError
                                    // with logError true, but it does not stop the branch. The
                                    // infrastructure message is still posted, and its result
                                    // replaces errorXml.
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        errorXml = buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    // Whatever this call returns is what the method finally
                                    // returns for this branch.
                                    errorXml = addMessageToInfrastructureQ();
                                    if (errorXml != null)
                                    {
                                        return buildError("ADD_MSGTO_PINFRAQ_FAILED", statusDetails("Error while adding message to process infrastructure Q.", false), true);
                                    }
                                    break;

                                // The process and parent activity status are changed first. The
                                // activities are cancelled after that, then the process queue is
                                // told. No infrastructure message is sent on cancellation.
                                case "CANCELLED":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "New", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while updating Process and SubflowActivity status.", true), true);
                                    }
                                    // Receives the whole process node, which includes the
                                    // PROCESS_ACTIVITY list requested by the search.
                                    errorXml = CancellActivities(processNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("ACTIVITY_MODIFICATION_FAILED", statusDetails("Error while cancelling activities.", false), true);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    break;

                                // New to Submission In Progress only updates the status and posts
                                // the process queue message. No data is transferred here, even
                                // when TransferData is true.
                                case "SUBMISSION IN PROGRESS":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "New", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while modifying process status.", false), true);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    break;

                                default:
                                    // Any other target from New, for example "Completed" or
                                    // "OnHold", is rejected without logging.
                                    return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Process already in New state.", false), false);
                            }
                            break;

                        // Draft allows Active, Cancelled and Submission In Progress. The Active
                        // and Cancelled steps match the New branch but pass "Draft" to
                        // ModifyProcessState.
                        case "DRAFT":
                            switch (ProcessStatus.ToUpper())
                            {
                                case "ACTIVE":
                                    // The same media rewrite as in the New branch applies, and it
                                    // skips the data transfer below in the same way.
                                    if (isSubflowProcess && IsSubflowMediaProcess(processId, solutionName))
                                    {
                                        ProcessStatus = "Submission In Progress";
                                    }
                                    if (TransferData && ProcessStatus.ToUpper() != "SUBMISSION IN PROGRESS")
                                    {
                                        if (isSubflowProcess)
                                        {
                                            errorXml = TransferDataOnProcessInitialisation(subflowActivityId, ProcessStatus);
                                        }
                                        if (errorXml != null)
                                        {
                                            return buildError("DATA_TRANSFER_FAILED", statusDetails("Error while transfering data on process initialisation.", true), true);
                                        }
                                    }
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Draft", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while updating WorkflowProcess and Subflow Activity status.", true), true);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        // As in the New branch, a process queue failure is logged
                                        // and the infrastructure message is still posted.
                                        errorXml = buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    errorXml = addMessageToInfrastructureQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PINFRAQ_FAILED", statusDetails("Error while adding message to process infrastructure Q.", false), true);
                                    }
                                    break;

                                case "CANCELLED":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Draft", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while updating Workflowprocess and Subflow activity status.", true), true);
                                    }
                                    errorXml = CancellActivities(processNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("ACTIVITY_MODIFICATION_FAILED", statusDetails("Error while cancelling activities.", false), true);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    break;

                                // Both failures in this branch are returned without being written
                                // to the process log.
                                case "SUBMISSION IN PROGRESS":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "New", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while updating parent activity status.", true), false);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), false);
                                    }
                                    break;

                                default:
                                    return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Process already in Draft state.", false), false);
                            }
                            break;

                        // Submission In Progress allows only Active and Cancelled. There is no
                        // media rewrite here, so a subflow with TransferData set always transfers
                        // data before activation.
                        case "SUBMISSION IN PROGRESS":
                            switch (ProcessStatus.ToUpper())
                            {
                                case "ACTIVE":
                                    if (TransferData)
                                    {
                                        if (isSubflowProcess)
                                        {
                                            errorXml = TransferDataOnProcessInitialisation(subflowActivityId, ProcessStatus);
                                        }
                                        // For a non-subflow process errorXml is still null here,
                                        // so this check passes and activation goes ahead.
                                        if (!string.IsNullOrEmpty(errorXml))
                                        {
                                            return buildError("DATA_TRANSFER_FAILED", statusDetails("Error while transfering data on process initialisation.", false), true);
                                        }
                                    }
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Submission In Progress", subflowActivityNode);
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while updating Workflowprocess and parent activity status.", true), true);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        // A process queue failure is logged but not returned. The
                                        // infrastructure result that follows replaces errorXml.
                                        errorXml = buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    errorXml = addMessageToInfrastructureQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PINFRAQ_FAILED", statusDetails("Error while adding message to process infrastructure Q.", false), true);
                                    }
                                    break;

                                case "CANCELLED":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Submission In Progress", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        // ACTIVITYID is a key that statusDetails never adds, so
                                        // Add does not collide. It carries the parent activity ID,
                                        // which may be null. This error is returned unlogged.
                                        errorDetails = statusDetails("Error while updating WorkflowProcess and parent Activity status.", false);
                                        errorDetails.Add("ACTIVITYID", subflowActivityId);
                                        return buildError("PROCESS_MODIFICATION_FAILED", errorDetails, false);
                                    }
                                    errorXml = CancellActivities(processNode);
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ACTIVITY_MODIFICATION_FAILED", statusDetails("Error while cancelling activities.", false), false);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), false);
                                    }
                                    break;

                                default:
                                    return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Process already in Submission In Progress state.", false), false);
                            }
                            break;

                        // Active allows Cancelled, Completed and OnHold. Every other target is
                        // rejected by the default.
                        case "ACTIVE":
                            switch (ProcessStatus.ToUpper())
                            {
                                case "CANCELLED":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Active", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        // Built inline instead of through buildError so that the
                                        // recorded method name is "ModifyProcessState()". It is
                                        // still written to the process log before returning.
                                        ALEngineError modifyError = new ALEngineError();
                                        modifyError.AppendError("PROCESS_MODIFICATION_FAILED", GetType().ToString(), "ModifyProcessState()", null, statusDetails("Error while updating parent activity status.", true), null, errorXml);
                                        errorXml = modifyError.ErrorCollectionXML;
                                        AppendLog(PrepareErrorXML(processId, "WORKFLOWPROCESS", null, errorXml));
                                        return errorXml;
                                    }
                                    errorXml = CancellActivities(processNode);
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ACTIVITY_MODIFICATION_FAILED", statusDetails("Error while cancelling activities.", false), true);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        // Logged without stopping. For a non-subflow process this
                                        // built error is what the method returns at the end.
                                        errorXml = buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    // A cancelled subflow still calls StartNextProcess with the
                                    // parent activity ID, as completion does. A failure there is
                                    // returned.
                                    if (isSubflowProcess)
                                    {
                                        errorXml = StartNextProcess(subflowActivityId);
                                        if (!string.IsNullOrEmpty(errorXml))
                                        {
                                            return buildError("PROCESS_INITIATE_FAILED", statusDetails("Error while starting next processes.", false), true);
                                        }
                                    }
                                    break;

                                // Completion runs in this order: status, activities, consolidation
                                // chosen by category, data transfer for a subflow, the process
                                // queue, then next processes for a subflow. Consolidation failures
                                // are logged but never returned from here.
                                case "COMPLETED":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Active", subflowActivityNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while updating WorkflowProcess and parent Activity status.", true), true);
                                    }
                                    errorXml = CompleteActivies(processNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("ACTIVITY_MODIFICATION_FAILED", statusDetails("Error while completing activities.", false), true);
                                    }

                                    // For example, a null subcategory with category
                                    // "ApprovalsJob", or subcategory "ROUTE", takes the
                                    // single-file path. "Multi-FileRoute" takes the multi-file
                                    // path. Category "APPROVALSJOB" with subcategory "Review"
                                    // consolidates nothing. string.Compare orders null before any
                                    // string, so a null subcategory never matches and does not
                                    // throw.
                                    if ((string.IsNullOrEmpty(workflowSubCategory) && string.Compare(workflowCategory, "APPROVALSJOB", true) == 0) || string.Compare(workflowSubCategory, "Route", true) == 0)
                                    {
                                        // This node exists only because the completing search
                                        // asked for PROCESSFILE. When it is absent, nothing is
                                        // consolidated.
                                        processFileNode = processNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='PROCESSFILE']");
                                        if (processFileNode != null)
                                        {
                                            string fileName = processFileNode.SelectSingleNode("NAME").Value;
                                            // Reads the same node as annotationMethod but calls
                                            // Value directly, so a missing ANNOTATIONMETHOD node
                                            // throws here and the catch block returns the error.
                                            string processAnnotationMethod = processNode.SelectSingleNode("WORKFLOWPROCESS_WORKFLOWINFORMATION/WORKFLOWINFORMATION/ANNOTATIONMETHOD").Value;
                                            // Sets mediaType through the ref parameter. The media
                                            // branch needs both a true result and a non-null type.
                                            bool isMediaFile = ALCommon.IsMediaFile(TenantName, fileName, processAnnotationMethod, ref mediaType);
                                            // Media consolidation is used for non-video media
                                            // files only, and only when the annotation method is
                                            // "WELBEZA PROPRIETARY" in any letter case. Every
                                            // other file falls to the document consolidation
                                            // below.
                                            if (isMediaFile && mediaType != null && mediaType.ToUpper() != "VIDEO" && annotationMethod.ToUpper() == "WELBEZA PROPRIETARY")
                                            {
                                                // The last argument is passed as false. A failure is
                                                // logged with MEDIATYPE added, and the completion
                                                // continues.
                                                errorXml = CreateMediaConsolidatedDocument(processId, processNode, processFileNode, solutionName, mediaType, false);
                                                if (errorXml != null)
                                                {
                                                    errorDetails = statusDetails("Error while creating consolidated file for media.", false);
                                                    errorDetails.Add("MEDIATYPE", mediaType);
                                                    errorXml = buildError("PROCESS_CONSOLIDATION_FAILED", errorDetails, true);
                                                }
                                            }
                                            else if (infoNode != null)
                                            {
                                                // infoNode still holds the WORKFLOWPROCESSINFO node
                                                // selected before the status check. The document is
                                                // consolidated only when WEBDAVLOCATION is empty.
                                                // With a location set, nothing is consolidated. A
                                                // missing WEBDAVLOCATION node throws into the catch
                                                // block.
                                                string webDavLocation = infoNode.SelectSingleNode("WEBDAVLOCATION").Value;
                                                if (string.IsNullOrEmpty(webDavLocation))
                                                {
                                                    // A failure is logged. errorXml is later replaced by
                                                    // the transfer or queue result.
                                                    errorXml = ConsolidateDocument(processId);
                                                    if (!string.IsNullOrEmpty(errorXml))
                                                    {
                                                        errorXml = buildError("PROCESS_CONSOLIDATION_FAILED", statusDetails("Error while consolidating documents.", false), true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (string.Compare(workflowSubCategory, "Multi-FileRoute", true) == 0)
                                    {
                                        // Both multi-file steps run even if the first one fails.
                                        // Each failure is logged separately, and neither stops
                                        // completion.
                                        errorXml = ConsolidateDocument_MultiFile(processId, null);
                                        if (!string.IsNullOrEmpty(errorXml))
                                        {
                                            errorXml = buildError("MULTIFILE_PROCESS_CONSOLIDATION_FAILED", statusDetails("Error while consolidating documents for multifile approval.", false), true);
                                        }
                                        errorXml = UpdateFilesForMFApprovals(processId);
                                        if (!string.IsNullOrEmpty(errorXml))
                                        {
                                            errorXml = buildError("PROCESS_UPDATEFILES_FAILED", statusDetails("Error while updating files for multifile approval.", false), true);
                                        }
                                    }

                                    if (isSubflowProcess)
                                    {
                                        // Passes this process ID and the parent activity ID, so
                                        // the parent receives the completed process's data before
                                        // the next processes start.
                                        errorXml = TransferDataOnProcessCompletion(processId, subflowActivityId);
                                    }
                                    // For a non-subflow process, errorXml still holds the result
                                    // of the last consolidation step, so only a subflow transfer
                                    // result is checked here.
                                    if (isSubflowProcess && errorXml != null)
                                    {
                                        return buildError("DATA_TRANSFER_FAILED", statusDetails("Error while transfering data on process completion.", false), true);
                                    }
                                    // A process queue failure is logged. For a non-subflow process
                                    // this value becomes the method's return.
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        errorXml = buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    if (isSubflowProcess)
                                    {
                                        // Runs only for a subflow. Its failure is returned, unlike
                                        // the consolidation and queue failures above.
                                        errorXml = StartNextProcess(subflowActivityId);
                                        if (!string.IsNullOrEmpty(errorXml))
                                        {
                                            return buildError("PROCESS_INITIATE_FAILED", statusDetails("Error while starting next processes.", false), true);
                                        }
                                    }
                                    break;

                                case "ONHOLD":
                                    // When CheckActivieActivities reports active activities, they
                                    // are put on hold before the process status changes. Otherwise
                                    // only the status is changed. Errors in both paths are
                                    // returned without logging.
                                    if (CheckActivieActivities(processNode))
                                    {
                                        errorXml = OnHoldActiveActivities(processNode);
                                        if (errorXml != null)
                                        {
                                            return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while puting Active activities to OnHold.", false), false);
                                        }
                                        errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Active", subflowActivityNode);
                                        if (errorXml != null)
                                        {
                                            return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while modifying process status.", false), false);
                                        }
                                        errorXml = addMessageToProcessQ();
                                        if (!string.IsNullOrEmpty(errorXml))
                                        {
                                            return buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), false);
                                        }
                                    }
                                    else
                                    {
                                        errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "Active", subflowActivityNode);
                                        if (errorXml != null)
                                        {
                                            return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while modifying process status.", false), false);
                                        }
                                        errorXml = addMessageToProcessQ();
                                        if (!string.IsNullOrEmpty(errorXml))
                                        {
                                            // A process queue failure in this path is reported
                                            // under PROCESS_MODIFICATION_FAILED.
                                            return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while adding message to processQ.", false), false);
                                        }
                                    }
                                    break;

                                default:
                                    return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Process already in Active state.", false), false);
                            }
                            break;

                        // OnHold allows Active and Cancelled. Activation changes the status first
                        // and then reactivates the activities that were put on hold.
                        case "ONHOLD":
                            switch (ProcessStatus.ToUpper())
                            {
                                case "ACTIVE":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "OnHold", subflowActivityNode);
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while modifying WorkflowProcess and Parent Activity status.", false), true);
                                    }
                                    errorXml = ActivateOnHoldActivities(processNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("ACTIVITY_MODIFICATION_FAILED", statusDetails("Error while activating OnHold activities.", false), true);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), true);
                                    }
                                    break;

                                case "CANCELLED":
                                    errorXml = ModifyProcessState(WorkflowProcessID, ProcessStatus, "OnHold", subflowActivityNode);
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("PROCESS_MODIFICATION_FAILED", statusDetails("Error while modifying WorkflowProcess and parent Activity status.", false), false);
                                    }
                                    errorXml = CancellActivities(processNode);
                                    if (errorXml != null)
                                    {
                                        return buildError("ACTIVITY_MODIFICATION_FAILED", statusDetails("Error while cancelling activities from process.", false), false);
                                    }
                                    errorXml = addMessageToProcessQ();
                                    if (!string.IsNullOrEmpty(errorXml))
                                    {
                                        return buildError("ADD_MSGTO_PROCESSQ_FAILED", statusDetails("Error while adding message to processQ.", false), false);
                                    }
                                    break;

                                default:
                                    errorDetails = statusDetails("Process already in OnHold state.", false);
                                    // Replaces the requested status in the details with "OnHold",
                                    // so the error names the state the process stays in. For
                                    // example, stored "OnHold" with requested "Completed" reports
                                    // NEW_STATUS "OnHold".
                                    errorDetails["NEW_STATUS"] = "OnHold";
                                    return buildError("PROCESS_MODIFICATION_FAILED", errorDetails, false);
                            }
                            break;

                        // Cancelled and Completed are final. Any requested text that differs from
                        // the stored one, even only in case, is rejected here. For example, stored
                        // "Cancelled" with requested "CANCELLED" fails, while requested
                        // "Cancelled" returns null at the end.
                        case "CANCELLED":
                            errorDetails = statusDetails("Process already in Cancelled state.", false);
                            errorDetails["NEW_STATUS"] = "Cancelled";
                            return buildError("PROCESS_MODIFICATION_FAILED", errorDetails, false);

                        case "COMPLETED":
                            errorDetails = statusDetails("Process already in Completed state.", false);
                            errorDetails["NEW_STATUS"] = "Completed";
                            return buildError("PROCESS_MODIFICATION_FAILED", errorDetails, false);
                    }
                }

                // errorXml is what the chosen branch's last step left: null or empty on success,
                // or an error built for a step that was only logged. An example is a process queue
                // failure at the end of Active to Cancelled for a non-subflow process.
                ALCommon.WriteLog(TenantName, "Process Manager", "ProcessManager", SessionID.ToString(), "Process Manager (ChangeProcessState):- Leaving in ChangeProcessState() function.");
                return errorXml;
            }
            catch (Exception ex)
            {
                // Any exception lands here, such as a null processNode, a missing required node or
                // a null ProcessStatus. PROCESSSTATUS reports ProcessStatus as it stands now,
                // which may be the rewritten "Submission In Progress".
                errorDetails = new StringDictionary();
                errorDetails.Add("WORKFLOWPROCESSID", processId);
                errorDetails.Add("PROCESSSTATUS", ProcessStatus);
                errorDetails.Add("MOREINFO", "Exception while changing Process status.");
                ALEngineError engineError = new ALEngineError();
                // The exception object goes in as the cause, with no inner error XML.
                engineError.AppendError("PROCESS_MODIFICATION_FAILED", GetType().ToString(), "ChangeProcessState()", null, errorDetails, ex, null);
                errorXml = engineError.ErrorCollectionXML;
                // Recorded through ExceptionTracing rather than the process log used by
                // buildError.
                ExceptionTracing.LogError(TenantName, errorXml);
                return errorXml;
            }
        }
    }
}
