/*
 * Decides which successor activities of a given activity in a process document can start, and
 * starts them. StartNextActivities walks the TRANSITION elements leaving that activity. It screens
 * each target through start conditions, start mode, its stored status (read through
 * GetCurrentStatus, which queries the object model), transition conditions and, for subflow
 * targets, solution-specific checks, then queues the targets that pass in a Hashtable. After the
 * loop, if any queued start date is not today, start dates are updated and timelines recalculated,
 * and only then is each queued activity or subflow process set Active. Every failure is wrapped in
 * ALEngineError XML and returned at once; a null result means success.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.Services;
using Welbeza.Services;
using Welbeza.Services.Engines;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns null on success or an error collection XML string. The input navigator must
        /// reach both the PROCESS_TRANSITION and PROCESS_ACTIVITY sections, since targets are
        /// screened against both.
        /// </summary>
        private string StartNextActivities(ulong ActivityID, XPathNavigator Root_InputProcessDoc)
        {
            // Holds the result of the most recent callee; null means success so far, and it is
            // what the method finally returns.
            string str_Return = null;
            XPathNodeIterator nodeIter_TargetTransitions = null;
            XPathNavigator nav_TRTOACT = null;
            XPathNavigator nav_TRFROMACT = null;
            XPathNavigator nav_ProcessTransition = null;
            XPathNavigator nav_TOACTIVITY = null;
            bool blnStartModeFound = false;
            string str_TOActivityID = null;
            string str_activityStatus = null;
            bool blnSubflowExists = false;
            bool blnTRConditionSatisfied = false;
            bool blnStartDateRecalRequired = false;
            // Key is the target activity ID as text; value is true for subflow targets and false
            // otherwise. Only keys are used when activating.
            Hashtable hashAutoActivities = null;
            // IDs of queued targets whose STARTDATE is not today; passed whole to
            // UpdateActivityStartDates and CalculateTimeLineForAutomaticActivity.
            Hashtable hashDateModification = null;
            IDictionaryEnumerator enumAutoActivities = null;
            DateTime selectedStartDate;
            // Starts true and is overwritten per transition by CheckForActivityStartConditions;
            // CheckSolutionSpecificConditions may clear it through its ref argument.
            bool blnCustomChecksSucceeded = true;
            string sSolutionName = "";
            Welbeza.Services.Engines.ALEngineError activityManagementClassException;
            StringDictionary activityManagementClassExceptionArguments;
            string str_startMode = "";

            // The descendant axis takes the first PROCESS_TRANSITION anywhere under the root; if
            // it is missing or empty, nothing is started and null is returned.
            nav_ProcessTransition = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");

            if (nav_ProcessTransition != null && nav_ProcessTransition.HasChildren == true)
            {
                // With ActivityID 42 the expression is
                // TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = 42], a numeric XPath
                // comparison, so text such as "042" also matches.
                nodeIter_TargetTransitions = nav_ProcessTransition.Select("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID/text() = "
                                                                        + ActivityID.ToString() + "]");

                // With no outgoing transitions the hashtables are never created, and all later
                // steps inside this block are skipped.
                if (nodeIter_TargetTransitions.Count > 0)
                {
                    hashAutoActivities = new Hashtable();
                    hashDateModification = new Hashtable();
                    
                    while (nodeIter_TargetTransitions.MoveNext())
                    {
                        nav_TRFROMACT = nodeIter_TargetTransitions.Current;
                        // sSolutionName is reset for every transition, so the check after the loop
                        // sees only the value left by the last transition processed.
                        sSolutionName = string.Empty;
                        // Throws NullReferenceException if a matched transition has no
                        // TOACTIVITY/ACTIVITY/ACTIVITYID node.
                        str_TOActivityID = nav_TRFROMACT.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").Value;

                        // A target whose start conditions fail is skipped silently; no error is
                        // returned for it.
                        blnCustomChecksSucceeded = CheckForActivityStartConditions(Root_InputProcessDoc, str_TOActivityID);

                        if (blnCustomChecksSucceeded)
                        {
                            // Also yields str_startMode, which later decides whether the
                            // solution-specific checks run; a target with no start mode found is
                            // skipped.
                            blnStartModeFound = CheckActivityStartMode(nav_TRFROMACT.SelectSingleNode("TOACTIVITY/ACTIVITY"), out str_startMode);
                            if (blnStartModeFound == true)
                            {
                                // Reset per transition because the flag is shared across loop
                                // passes and is reused again in the activation loop.
                                blnSubflowExists = false;
                                //To check subflow is existed or not
                                if (nav_TRFROMACT.SelectSingleNode("TOACTIVITY/ACTIVITY/SUBFLOWACTIVITY/WORKFLOWPROCESS") != null)
                                {
                                    blnSubflowExists = true;
                                }

                                // On success str_activityStatus comes back upper-cased, or null
                                // when no activity row was found; on failure it stays null and
                                // str_Return carries the error.
                                str_Return = GetCurrentStatus(str_TOActivityID, out str_activityStatus);

                                // Only targets in some other status go on. A null or empty status
                                // falls to the error branch below, which acts only when the lookup
                                // actually failed; otherwise the target is skipped.
                                if (!String.IsNullOrEmpty(str_activityStatus) && str_activityStatus.ToUpper() != "COMPLETED" && str_activityStatus.ToUpper() != "CANCELLED" && str_activityStatus.ToUpper() != "ACTIVE")
                                {

                                    // Unlike the descendant search above, this path needs
                                    // PROCESS_ACTIVITY to be a direct child of the root node; the
                                    // target ID is inserted unquoted, so it compares as a number.
                                    nav_TOACTIVITY = Root_InputProcessDoc.SelectSingleNode("PROCESS_ACTIVITY/ACTIVITY[ACTIVITYID=" + str_TOActivityID + "]");

                                    if (nav_TOACTIVITY != null)
                                    {
                                        //CHECK FOR START CONDITION SATISFACTION
                                        blnTRConditionSatisfied = CheckTRCondition(nav_TOACTIVITY, Root_InputProcessDoc);

                                        // A target whose transition condition is not met is not
                                        // queued in this call.
                                        if (blnTRConditionSatisfied == true)
                                        {
                                            // Subflow targets go through solution and date
                                            // handling; plain activities are queued directly in
                                            // the else branch.
                                            if (blnSubflowExists == true)
                                            {
                                                // AUTOMANUAL successors bypass the solution-specific
                                                // checks. For them sSolutionName stays empty and the
                                                // AUTOMANUAL branch below queues them instead.
                                                if (str_startMode.ToUpper() != "AUTOMANUAL")
                                                {
                                                    // Any non-null result here aborts the whole method,
                                                    // including successors not yet visited. The call may
                                                    // also clear blnCustomChecksSucceeded or set
                                                    // sSolutionName, which decides the branch below.
                                                    str_Return = CheckSolutionSpecificConditions(Root_InputProcessDoc, str_TOActivityID, str_activityStatus, ref blnCustomChecksSucceeded, ref sSolutionName);
                                                    // Returning here leaves earlier queued targets
                                                    // unactivated, because activation only happens after
                                                    // the loop.
                                                    if (str_Return != null)
                                                        return str_Return;
                                                }

                                                // A non-AUTOMANUAL subflow target is queued only if
                                                // the checks pass and the callee sets a solution
                                                // name other than MARKETING WORKBENCH; an empty name
                                                // means it is not queued.
                                                if (blnCustomChecksSucceeded && !string.IsNullOrEmpty(sSolutionName) && sSolutionName != "MARKETING WORKBENCH")
                                                {
                                                    //Start Date To Re-cal? If yes store its Id and startdate
                                                    XPathNavigator tempStartDate = nav_TOACTIVITY.SelectSingleNode("STARTDATE");
                                                    // A missing or childless STARTDATE needs no
                                                    // recalculation, but the target is still queued.
                                                    if (tempStartDate != null && tempStartDate.HasChildren)
                                                    {
                                                        // YEAR, MONTH and DAY text are parsed with
                                                        // Convert.ToInt32; non-numeric text throws
                                                        // FormatException, and a MONTH of 13 makes the
                                                        // DateTime constructor throw
                                                        // ArgumentOutOfRangeException.
                                                        selectedStartDate = new DateTime(Convert.ToInt32(tempStartDate.SelectSingleNode("YEAR").Value),
                                                                                            Convert.ToInt32(tempStartDate.SelectSingleNode("MONTH").Value),
                                                                                            Convert.ToInt32(tempStartDate.SelectSingleNode("DAY").Value));

                                                        // Both sides have a midnight time part, so this
                                                        // compares calendar days only; a start date either
                                                        // earlier or later than today triggers
                                                        // recalculation.
                                                        if (selectedStartDate != DateTime.Today)
                                                        {
                                                            blnStartDateRecalRequired = true;
                                                            // Hashtable.Add throws ArgumentException if this ID
                                                            // is already a key, e.g. when two transitions from
                                                            // the same source reach the same target in one call.
                                                            hashDateModification.Add(str_TOActivityID, true);
                                                        }
                                                    }

                                                    // Queued as a subflow target; the same duplicate-key
                                                    // rule for Add applies here.
                                                    hashAutoActivities.Add(str_TOActivityID, true);
                                                }
                                                else if (str_startMode.ToUpper() == "AUTOMANUAL")
                                                {
                                                    //Start Date To Re-cal? If yes store its Id and startdate
                                                    XPathNavigator tempStartDate = nav_TOACTIVITY.SelectSingleNode("STARTDATE");
                                                    if (tempStartDate != null && tempStartDate.HasChildren)
                                                    {
                                                        // AUTOMANUAL subflow targets reach this branch
                                                        // without solution checks and get the same
                                                        // start-date handling as the branch above.
                                                        selectedStartDate = new DateTime(Convert.ToInt32(tempStartDate.SelectSingleNode("YEAR").Value),
                                                                                            Convert.ToInt32(tempStartDate.SelectSingleNode("MONTH").Value),
                                                                                            Convert.ToInt32(tempStartDate.SelectSingleNode("DAY").Value));

                                                        if (selectedStartDate != DateTime.Today)
                                                        {
                                                            blnStartDateRecalRequired = true;
                                                            hashDateModification.Add(str_TOActivityID, true);
                                                        }
                                                    }

                                                    // Queued whatever solution name is in effect, since
                                                    // sSolutionName stays empty for AUTOMANUAL targets.
                                                    hashAutoActivities.Add(str_TOActivityID, true);
                                                }
                                            }
                                            else
                                            {
                                                // Non-subflow targets are queued with false in any
                                                // start mode, with no solution checks and no
                                                // start-date recalculation.
                                                hashAutoActivities.Add(str_TOActivityID, false);
                                            }
                                        }
                                    }
                                }
                                else if (!String.IsNullOrEmpty(str_Return))
                                {
                                    // Reached when the status lookup failed. The callee's error is
                                    // nested under ACTIVITY_READ_FAILED with the target ID, and
                                    // nothing queued so far is activated.
                                    activityManagementClassExceptionArguments = new StringDictionary();
                                    activityManagementClassExceptionArguments.Add("ACTIVITYID", str_TOActivityID);
                                    activityManagementClassExceptionArguments.Add("MOREINFO", "Error while getting activity current status.");

                                    activityManagementClassException = new Welbeza.Services.Engines.ALEngineError();
                                    activityManagementClassException.AppendError("ACTIVITY_READ_FAILED", 
                                                                                    GetType().ToString(), 
                                                                                    "StartNextActivities()", 
                                                                                    null, 
                                                                                    activityManagementClassExceptionArguments, 
                                                                                    null, 
                                                                                    str_Return);

                                    // ErrorCollectionXML turns the collected error into the XML
                                    // string this method returns.
                                    str_Return = activityManagementClassException.ErrorCollectionXML;

                                    return str_Return;
                                }
                            }
                        }
                    }

                    // sSolutionName is the last transition's value. If the last one set MARKETING
                    // WORKBENCH and nothing was queued, the method returns null having changed
                    // nothing. If it set that name but an earlier target was queued, Count is 1
                    // and the code proceeds.
                    if (sSolutionName != "MARKETING WORKBENCH" || hashAutoActivities.Count > 0)
                    {
                        // Set only by subflow targets whose start date differs from today.
                        if (blnStartDateRecalRequired)
                        {
                            // Start dates are written before timelines are recalculated and before
                            // any status change; if this update fails, nothing is activated.
                            str_Return = UpdateActivityStartDates(hashDateModification);

                            if (str_Return == null)
                            {
                                //Recalculate the timelines of target activities before updating the status
                                ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (StartNextActivities):- Before CalculateTimeLineForAutomaticActivity() function.");
                                str_Return = CalculateTimeLineForAutomaticActivity(hashDateModification, Root_InputProcessDoc);
                                ALCommon.WriteLog(base.TenantName, "Process Manager", "ProcessManager", base.SessionID.ToString(), "Process Manager (StartNextActivities):- After CalculateTimeLineForAutomaticActivity() function.");

                                if (str_Return != null)
                                {
                                    activityManagementClassExceptionArguments = new StringDictionary();
                                    // The source ActivityID is reported rather than a target,
                                    // because the timeline call covers all targets at once.
                                    activityManagementClassExceptionArguments.Add("ACTIVITYID", ActivityID.ToString());
                                    activityManagementClassExceptionArguments.Add("MOREINFO", "Error while Calculating Timeline for automatic Activity.");

                                    activityManagementClassException = new Welbeza.Services.Engines.ALEngineError();
                                    activityManagementClassException.AppendError("ACTIVITY_CALTIMELINE_FAILED",
                                                                                    GetType().ToString(),
                                                                                    "StartNextActivities()",
                                                                                    null,
                                                                                    activityManagementClassExceptionArguments,
                                                                                    null,
                                                                                    str_Return);

                                    str_Return = activityManagementClassException.ErrorCollectionXML;

                                    return str_Return;
                                }
                            }
                            else
                            {
                                // Reached when UpdateActivityStartDates returned an error. It is
                                // reported as ACTIVITY_MODIFICATION_FAILED against the source
                                // activity.
                                activityManagementClassExceptionArguments = new StringDictionary();
                                activityManagementClassExceptionArguments.Add("ACTIVITYID", ActivityID.ToString());
                                activityManagementClassExceptionArguments.Add("MOREINFO", "Error while updating Activity start dates.");

                                activityManagementClassException = new Welbeza.Services.Engines.ALEngineError();
                                activityManagementClassException.AppendError("ACTIVITY_MODIFICATION_FAILED",
                                                                                GetType().ToString(),
                                                                                "StartNextActivities()",
                                                                                null,
                                                                                activityManagementClassExceptionArguments,
                                                                                null,
                                                                                str_Return);

                                str_Return = activityManagementClassException.ErrorCollectionXML;

                                return str_Return;
                            }
                        }


                        // Now change the status of successors activities to active
                        if (str_Return == null)
                        {
                            // Hashtable enumeration does not follow insertion order, so targets
                            // are activated in no defined order; a failure stops the loop, and
                            // targets already set Active stay Active.
                            enumAutoActivities = hashAutoActivities.GetEnumerator();
                            while (enumAutoActivities.MoveNext())
                            {
                                // Looks up the first TOACTIVITY copy of this target anywhere in
                                // the document. Start mode and subflow status are read again from
                                // there rather than reused from the screening loop, and a target
                                // not found is skipped.
                                nav_TRTOACT = Root_InputProcessDoc.SelectSingleNode("descendant::TOACTIVITY/ACTIVITY[ACTIVITYID=" + enumAutoActivities.Key.ToString() + "]");
                                if (nav_TRTOACT != null)
                                {
                                    // Throws NullReferenceException if the TOACTIVITY copy has no
                                    // STARTMODE node.
                                    str_startMode = nav_TRTOACT.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE").Value;
                                    if (nav_TRTOACT.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS") != null)
                                    {
                                        // str_TOActivityID is reused to hold the subflow's process
                                        // ID, which ChangeProcessState receives in place of the
                                        // activity ID.
                                        str_TOActivityID = nav_TRTOACT.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID").Value;
                                        blnSubflowExists = true;
                                    }
                                    else
                                    {
                                        blnSubflowExists = false;
                                    }

                                    // AUTOMATIC and every other start mode, AUTOMANUAL included,
                                    // differ only in the last argument passed to the state change.
                                    if (str_startMode.ToUpper() == "AUTOMATIC")
                                    {
                                        if (blnSubflowExists == true)
                                        {
                                            //Update process status to active
                                            str_Return = ChangeProcessState(Convert.ToUInt64(str_TOActivityID), "Active", false, true);
                                        }
                                        else
                                        {
                                            str_Return = ChangeActivityState(Convert.ToUInt64(enumAutoActivities.Key.ToString()), "Active", false, true);
                                        }
                                    }
                                    else
                                    {
                                        if (blnSubflowExists == true)
                                        {
                                            //Update process status to active
                                            str_Return = ChangeProcessState(Convert.ToUInt64(str_TOActivityID), "Active", false, false);
                                        }
                                        else
                                        {
                                            str_Return = ChangeActivityState(Convert.ToUInt64(enumAutoActivities.Key.ToString()), "Active", false, false);
                                        }
                                    }

                                    // The error names the queued target ID even when the failed
                                    // call was ChangeProcessState on its subflow process.
                                    if (str_Return != null)
                                    {
                                        activityManagementClassExceptionArguments = new StringDictionary();
                                        activityManagementClassExceptionArguments.Add("ACTIVITYID", enumAutoActivities.Key.ToString());
                                        activityManagementClassExceptionArguments.Add("ACTIVITYSTATUS", "Active");
                                        activityManagementClassExceptionArguments.Add("MOREINFO", "Error while Updating Activity Status.");

                                        activityManagementClassException = new Welbeza.Services.Engines.ALEngineError();
                                        activityManagementClassException.AppendError("ACTIVITY_MODIFICATION_FAILED",
                                                                                        GetType().ToString(),
                                                                                        "StartNextActivities()",
                                                                                        null,
                                                                                        activityManagementClassExceptionArguments,
                                                                                        null,
                                                                                        str_Return);

                                        str_Return = activityManagementClassException.ErrorCollectionXML;

                                        return str_Return;
                                    }
                                }
                            }
                        }

                    }// its end of sSolutionName != "MARKETING WORKBENCH".....
                }
            }
   
            // Null when nothing needed starting or every step succeeded.
            return str_Return;
        }    


        /// <summary>
        /// Reads the stored STATUS of one activity through OMInterface.GetHierarchialData. It
        /// returns null on success or error XML, and sets str_CurrentStatus to the upper-cased
        /// status, or null if none was read.
        /// </summary>
        private string GetCurrentStatus(string ActivityID, out string str_CurrentStatus)
        {
            StringBuilder strbld_input = null;
            string str_Return = null;
            string str_Output = null;
            XPathDocument doc_Output = null;
            XPathNavigator nav_activityStatus = null;
            Welbeza.Framework.OMInterface omInteface = null;
            Welbeza.Services.Engines.ALEngineError errorCollection; //To append all errors together
            StringDictionary ExceptionDictionary = null;                
            
            // Assigned first, so every path, including the error path, leaves the out value null
            // unless a status is actually read.
            str_CurrentStatus = null;

            // 100 is only an initial capacity; the StringBuilder grows to fit the full request.
            strbld_input = new StringBuilder(100);
            // The request asks for the STATUS field of the ACTIVITY entity, filtered by a
            // case-insensitive ACTIVITYID equality, with authorization checks turned off.
            // SecurityElement.Escape escapes &, <, >, quote and apostrophe so the ID cannot break
            // the XML.
            strbld_input.Append(@"<SEARCH>
	                                            <TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                            <SELECTLIST>			                                            
			                                            <EXPRESSION>
				                                            <FIELDNAME>STATUS</FIELDNAME>
				                                            <ALIAS>STATUS</ALIAS>
			                                            </EXPRESSION>
                                                    </SELECTLIST>
                                                    <FILTERLIST>
		                                                <FILTER>
			                                                <EXPRESSION>ACTIVITYID</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ActivityID) +
                                                            @"</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                <FILTERID>1</FILTERID>
		                                                </FILTER>
	                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");

            // The query runs under the current user, language and tenant taken from the base
            // class.
            omInteface = new Welbeza.Framework.OMInterface(UserID, CurrentLanguage, TenantName);
            // Returns null on success and fills str_Output through the ref argument; any non-null
            // return is treated as an error message.
            str_Return = omInteface.GetHierarchialData(strbld_input.ToString(), ref str_Output);

            if (str_Return != null)
            {
                ExceptionDictionary = new StringDictionary();

                ExceptionDictionary.Add("ACTIVITYID", ActivityID.ToString());
                // The full request XML is kept in the error arguments so the failing query can be
                // seen.
                ExceptionDictionary.Add("INPUTXML", strbld_input.ToString());
                ExceptionDictionary.Add("MOREINFO", "Error in GetHierarchialData(), while getting activity current status.");

                errorCollection = new Welbeza.Services.Engines.ALEngineError();
                errorCollection.AppendError("ACTIVITY_READ_FAILED",
                                            GetType().ToString(),
                                            "GetCurrentStatus()",
                                            null,
                                            ExceptionDictionary,
                                            null,
                                            str_Return);

                // The caller reads this as a failure because str_CurrentStatus is still null and
                // this string is not empty.
                str_Return = errorCollection.ErrorCollectionXML;
            }
            else
            {
                doc_Output = new XPathDocument(new StringReader(str_Output));
                // Only the first ACTIVITY in the collection is read; with no matching row the
                // status stays null and the method still returns null.
                nav_activityStatus = doc_Output.CreateNavigator().SelectSingleNode("ACTIVITYCOLLECTION/ACTIVITY/STATUS");
                if (nav_activityStatus != null && !String.IsNullOrEmpty(nav_activityStatus.Value))
                {
                    // Upper-casing lets the caller compare against COMPLETED, CANCELLED and ACTIVE
                    // whatever case the store uses.
                    str_CurrentStatus = (nav_activityStatus.Value).ToUpper();
                }
            }

            // Null unless GetHierarchialData reported an error.
            return str_Return;
        }

      
    }
}
