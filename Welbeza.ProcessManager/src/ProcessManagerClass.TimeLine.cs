/*
 * Calculates expected start and due dates for the activities of a workflow process instance and
 * saves them back. CalculateTimeLine loads the process through OMInterface.GetHierarchialData,
 * then walks the activities breadth-first along transitions from the start activity. Each
 * activity's start comes from the due date of a predecessor row already built, and its due date
 * comes from GetDueDate and the activity duration. Results are written into the loaded process XML
 * and gathered as rows in an ACTIVITYCOLLECTION document; activities that cannot be dated yet go
 * to an ACTIVITYDEPENDENCY document. Both documents are merged by UpdateCreatedActivityXML and
 * saved through Update and Execute, and sub-process activities recurse into CalculateTimeLine,
 * sharing its out parameters.
 */
using System;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// This function calculates the Expected Start Date and Expected Due date for the activities of a process instance
        /// </summary>
        /// <param name="ProcessInstanceID">The WorkFlow processInstanceID</param>
        /// <param name="StartDate">The Start Date of the activity</param>
        /// <param name="ReturnXML">This is the output parameter and contains Serialized XML of various Workflow entities like Workflow Process, Activity, Transition, Attachments, Terminator etc.</param>
        /// <param name="TotalProcessDuration">This is the out param containing the total time taken by the process.</param>
        /// <param name="UpdatedProcessDueDate">This is the out param containing the updated process Due Date.</param>
        /// <returns>
        /// Returns null in case of successful execution.
        /// Returns serialized xml in case of error.
        /// ReturnXML contains Serialized XML of various Workflow entities like Workflow Process, Sub Process, Activity, Transition, Attachments, Terminator etc.
        /// </returns>
        public string CalculateTimeLine(string ProcessInstanceID, DateTime StartDate, out string ReturnXML, out string TotalProcessDuration, out DateTime UpdatedProcessDueDate)
        {
            string strInputXML = null;
            string strInput = null;
            System.Xml.XmlDocument xmlDOMProcess = null;
            System.Xml.XmlDocument inputXML = null;
            System.Xml.XmlDocument inputXMLForDependentActivities = null;
            System.Xml.XmlDocument XmlDOM = null;
            System.Xml.XmlDocument xmlOutputDom = null;
            System.Xml.XmlNode root = null;
            System.Xml.XmlNode inputRootNode = null;
            System.Xml.XmlNode xmlNode = null;
            System.Xml.XmlNode processNode = null;
            System.Xml.XmlNode activityNodes = null;
            System.Xml.XmlNode transitionNode = null;
            System.Xml.XmlNode activityNode = null;
            System.Xml.XmlNode statusNode = null;
            System.Xml.XmlNode startDateNode = null;
            System.Xml.XmlNode dueDateNode = null;
            System.Xml.XmlNode cmplNode = null;
            System.Xml.XmlNode activitysetnode = null;
            System.Xml.XmlNode activitynode = null;
            System.Xml.XmlNode sourceActivityNode = null;
            System.Xml.XmlNode dependencyNode = null;
            System.Xml.XmlNode activityid = null;
            System.Xml.XmlNode sourceactivityid = null;
            System.Xml.XmlNode actInfo = null;
            System.Xml.XmlNode durationNode = null;
            System.Xml.XmlNode modifiedNode = null;
            System.Xml.XmlNode subProcessNode = null;
            System.Xml.XmlNodeList activityNodesList = null;
            System.Xml.XmlNodeList transitionNodeList = null;
            string activityID = null;
            string toActivityID = null;
            string endActivityFlag = null;
            string tmpID = null;
            string relatedActivityID = null;
            string outputProcessDefID;
            // Holds activity IDs waiting to be processed in the breadth-first walk. An ID can be
            // queued more than once when several transitions lead to it; the visited table drops
            // the repeats.
            System.Collections.Queue queue = null;
            // Visited set keyed by activity ID; only the keys are used. It ends up holding the
            // start activity and each ID dequeued in the walk, and it later drives the XPath that
            // picks out activities the walk never reached.
            System.Collections.Hashtable hashTable = null;
            bool dateModified = false;
            bool subProcessFlag = false;
            DateTime startDateValue;
            DateTime dueDateValue;
            DateTime computedDueDate;
            int day = 0, month = 0, year = 0;
            long totalDuration = 0;
            long txtDuration = 0;
            Welbeza.Framework.OMInterface objOM = null;
            System.Text.StringBuilder sb = null;
            System.Text.StringBuilder sbDate = null;
            string strInputXMLForUpdate = null;
            // Semicolon-separated predecessor IDs from
            // GetMaxDurationFromPredecessorsAndActivityID. Each one is checked against the visited
            // table before an activity is dated.
            string lastPredecessorIDs = null;
            string strCheckCompleteXML = null;
            string[] arrayCmpl;
            string outInputXML = null;
            bool isStartSuccessor = false;
            bool predecessorsDone = true;
            bool recheck = false;
            // Holds the start activity's direct successors as ";A;B;", so membership can be tested
            // with a delimiter on both sides of the ID.
            System.Text.StringBuilder sbCmpl = null;
            System.Text.StringBuilder sbActInfo = null;
            string txtActivityInfoID = null;
            string txtDuration1 = null;
            string strErrorXML = null;
            ALError Error = null;
            System.Text.StringBuilder errorInfo = null;

            try
            {
                xmlDOMProcess = new System.Xml.XmlDocument();
                // With XmlResolver set to null, LoadXml does not resolve external DTDs or entities
                // named in the loaded text. The same is done for xmlOutputDom below.
                xmlDOMProcess.XmlResolver = null;
                inputXML= new System.Xml.XmlDocument();
                inputXMLForDependentActivities = new System.Xml.XmlDocument();
                XmlDOM = new System.Xml.XmlDocument();
                xmlOutputDom = new System.Xml.XmlDocument();
                xmlOutputDom.XmlResolver = null;
                sb= new System.Text.StringBuilder(300);
                ReturnXML = null;

                // A single OMInterface for the current user, language and tenant handles both the
                // initial read of the process and the final Execute of each update transaction.
                objOM = new Welbeza.Framework.OMInterface(this.UserID, this.CurrentLanguage, this.TenantName);
                processNode = null;
                strInput = PrepareXMLForGetProcess(ProcessInstanceID);
                TotalProcessDuration = null;
                // The out parameters get defaults here so that every return path leaves them
                // assigned. Each nested CalculateTimeLine call overwrites them.
                UpdatedProcessDueDate = new DateTime();

                // GetHierarchialData returns null on success and puts the full process XML into
                // strInputXMLForUpdate. Every later step works on that XML, so a non-null result
                // skips the calculation and is passed back as the error.
                strInputXML = objOM.GetHierarchialData(strInput, ref strInputXMLForUpdate);

                if (strInputXML == null)
                {
                    totalDuration = 0;

                    // ACTIVITYCOLLECTION gets one ACTIVITY row per activity dated in this call.
                    // Rows are also looked up later as the source of a successor's start date, so
                    // a row must exist before its successors can be dated.
                    root = inputXML.CreateElement("ACTIVITYCOLLECTION");
                    inputXML.AppendChild(root);

                    xmlDOMProcess.LoadXml(strInputXMLForUpdate);
                    // The loaded text wraps the process in an outer element. Reloading the
                    // DocumentElement's InnerXml drops that wrapper so WORKFLOWPROCESS becomes the
                    // root. This works only with exactly one element inside the wrapper; otherwise
                    // LoadXml throws and the catch block returns an error.
                    xmlDOMProcess.LoadXml(xmlDOMProcess.DocumentElement.InnerXml);

                    processNode = xmlDOMProcess.SelectSingleNode("WORKFLOWPROCESS");
                    activitysetnode = processNode.SelectSingleNode("PROCESS_ACTIVITY");
                    transitionNode = processNode.SelectSingleNode("PROCESS_TRANSITION");
                    // The process information ID is kept for PrepareXMLForUpdate. A missing
                    // WORKFLOWPROCESS or PROCESS_INFORMATION path gives a null reference, which
                    // ends in the catch block.
                    outputProcessDefID=processNode.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID").InnerText;
                    // ACTIVITYDEPENDENCY collects activities that could not be dated during the
                    // walk, each stored with the ID of the activity it depends on.
                    activityNodes = inputXMLForDependentActivities.CreateElement("ACTIVITYDEPENDENCY");
                    inputXMLForDependentActivities.AppendChild(activityNodes);

                    // STARTACTIVITY must read exactly 'True'. Without a start activity nothing is
                    // calculated: outInputXML stays null, and the method returns null with
                    // TotalProcessDuration "0".
                    activityNode = activitysetnode.SelectSingleNode("ACTIVITY[STARTACTIVITY/text()='True']");
                    if (activityNode != null)
                    {
                        statusNode = activityNode.SelectSingleNode("STATUS");
                        startDateNode = activityNode.SelectSingleNode("STARTDATE");
                        dueDateNode = activityNode.SelectSingleNode("DUEDATE");
                        durationNode = activityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                        txtActivityInfoID = activityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText;

                        // Only a start activity with status NEW or DRAFT (in any casing) gets its
                        // dates reset from StartDate. In any other state the stored dates are kept
                        // and the activity is flagged MODIFIED FALSE.
                        if (statusNode.InnerText.ToUpper() == "NEW" || statusNode.InnerText.ToUpper() == "DRAFT")
                        {
                            dateModified = true;
                        }
                        else
                        {
                            dateModified = false;
                        }
                        tmpID = activityNode.SelectSingleNode("ACTIVITYID").InnerText;

                        activitynode = inputXML.CreateElement("ACTIVITY");
                        root.AppendChild(activitynode);

                        activityid = inputXML.CreateElement("ACTIVITYID");
                        activityid.InnerText = tmpID;
                        activitynode.AppendChild(activityid);

                        sbActInfo = new System.Text.StringBuilder();
                        // bool.ToString gives "True" or "False", which is upper-cased to TRUE or
                        // FALSE for the MODIFIED attribute and for the MODIFIED element below.
                        sbActInfo.AppendFormat("<ACTIVITYINFORMATION MODIFIED='{0}'><ACTIVITYINFORMATIONID>{1}</ACTIVITYINFORMATIONID>",dateModified.ToString().ToUpper(), txtActivityInfoID);
                        sbActInfo.AppendFormat("<DURATION>{0}</DURATION>", durationNode.InnerText);
                        sbActInfo.AppendFormat("</ACTIVITYINFORMATION>");

                        actInfo = inputXML.CreateElement("ACTIVITY_INFORMATION");
                        ((System.Xml.XmlElement)(actInfo)).SetAttribute("TYPE", "RELATION"); 
                        actInfo.InnerXml = sbActInfo.ToString();
                        activitynode.AppendChild(actInfo);

                        modifiedNode = inputXML.CreateElement("MODIFIED");
                        modifiedNode.InnerText = dateModified.ToString().ToUpper();
                        activitynode.AppendChild(modifiedNode);

                        if (dateModified)
                        {
                            // The stored STARTDATE must hold numeric DAY, MONTH and YEAR values
                            // that form a valid date. Otherwise Convert.ToInt32 or the DateTime
                            // constructor throws, and the catch block returns an error.
                            day = Convert.ToInt32(startDateNode.SelectSingleNode("DAY").InnerText);
                            month = Convert.ToInt32(startDateNode.SelectSingleNode("MONTH").InnerText);
                            year = Convert.ToInt32(startDateNode.SelectSingleNode("YEAR").InnerText);

                            startDateValue = new DateTime(year, month, day);
                            // The comparison includes time of day, so a StartDate with a time part
                            // always differs from the stored midnight date. When they differ, the
                            // local reference switches to a detached STARTDATE built from
                            // StartDate's date with a zero time.
                            if (StartDate != startDateValue)
                            {
                                sbDate = new System.Text.StringBuilder(125);
                                sbDate.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR>" +
                                                "<HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>"
                                                , StartDate.Day.ToString()
                                                , StartDate.Month.ToString()
                                                , StartDate.Year.ToString());
                                startDateNode = inputXML.CreateElement("STARTDATE");
                                startDateNode.InnerXml = sbDate.ToString();
                            }

                            sbDate = null;

                            // For a NEW or DRAFT start activity, DUEDATE is set to the same day as
                            // StartDate, so its own duration does not move its due date. Example:
                            // StartDate 5 March gives STARTDATE and DUEDATE of 5/3 with time
                            // 0:0:0, and its direct successors start from 5/3.
                            sbDate = new System.Text.StringBuilder(125);
                            sbDate.AppendFormat("<DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR>" +
                                            "<HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>"
                                            , StartDate.Day.ToString()
                                            , StartDate.Month.ToString()
                                            , StartDate.Year.ToString());
                            dueDateNode = inputXML.CreateElement("DUEDATE");
                            dueDateNode.InnerXml = sbDate.ToString();
                        }

                        // Copies of the chosen dates go into the start row, and the stored
                        // STARTDATE and DUEDATE are swapped in the process XML. Removing and
                        // re-appending moves both date elements to the end of the activity
                        // element, even when dateModified is false and the stored dates are simply
                        // re-added.
                        activitynode.AppendChild(inputXML.ImportNode(startDateNode, true));
                        activitynode.AppendChild(inputXML.ImportNode(dueDateNode, true));

                        activityNode.RemoveChild(activityNode.SelectSingleNode("STARTDATE"));
                        activityNode.RemoveChild(activityNode.SelectSingleNode("DUEDATE"));
                        activityNode.AppendChild(xmlDOMProcess.ImportNode(startDateNode, true));
                        activityNode.AppendChild(xmlDOMProcess.ImportNode(dueDateNode, true));

                        subProcessNode = activityNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");

                        if (subProcessNode != null)
                        {
                            // check if the activity has a related entity, If yes call the Method only for related entity.
                            strInputXML = CalculateTimeLine(subProcessNode.InnerText, StartDate, out  ReturnXML, out  TotalProcessDuration, out  UpdatedProcessDueDate);
                            if (strInputXML != null)
                                return strInputXML;
                        }

                        hashTable = new System.Collections.Hashtable();
                        // Marking the start activity as visited means transitions that loop back
                        // to it are not processed again.
                        hashTable.Add(tmpID, true);
                        
                        if (transitionNode != null)
                        {
                            // Only outgoing transitions of the start activity seed the walk. If
                            // the start activity has none, or the process has no
                            // PROCESS_TRANSITION, nothing is saved for this process and
                            // TotalProcessDuration comes back "0".
                            transitionNodeList = transitionNode.SelectNodes("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + tmpID + "']");
                            if (transitionNodeList.Count > 0)
                            {
                                queue = new System.Collections.Queue();
                                sbCmpl = new System.Text.StringBuilder();
                                foreach (System.Xml.XmlNode transition in transitionNodeList)
                                {
                                    toActivityID = transition.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                                    queue.Enqueue(toActivityID);
                                    // Example: successors A1 and B2 give ";A1;B2;". Testing ";A1;"
                                    // matches, while a shorter ID such as "A" does not, because
                                    // the delimiters must surround it.
                                    sbCmpl.AppendFormat(";{0}", toActivityID);
                                }
                                sbCmpl.Append(";");

                                if (queue.Count > 0)
                                {

                                    // Breadth-first walk: each distinct ID is processed once. Its
                                    // successors are queued whether or not its dates could be
                                    // computed, so every reachable activity is visited even when
                                    // some of them are deferred.
                                    while (queue.Count > 0)
                                    {
                                        activityID = (string)queue.Dequeue();
                                        activityNode = null;
                                        subProcessFlag = false;
                                        recheck = false;
                                        // These flags are reset on each iteration because the same
                                        // locals serve every activity.
                                        dateModified = false;
                                        predecessorsDone = true;
                                        if (!hashTable.ContainsKey(activityID))
                                        {
                                            // The activity is marked visited before its
                                            // predecessors are checked. An activity deferred below
                                            // is therefore not revisited in this walk, and it
                                            // appears only in the dependency document.
                                            hashTable.Add(activityID, true);
                                            // An ID that comes from a transition but has no
                                            // matching ACTIVITY leaves activityNode null. The next
                                            // line then throws, and the catch block handles it.
                                            activityNode = activitysetnode.SelectSingleNode("ACTIVITY[ACTIVITYID/text()='" + activityID + "']");
                                            statusNode = activityNode.SelectSingleNode("STATUS");
                                            subProcessNode = activityNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                                            if (subProcessNode != null)
                                            {
                                                recheck = true;
                                            }
                                            // A sub-process activity counts as modified whatever
                                            // its status, because its duration and due date are
                                            // rebuilt from the nested calculation below.
                                            if (statusNode.InnerText.ToUpper() == "NEW" || statusNode.InnerText.ToUpper() == "DRAFT" || recheck)
                                            {
                                                dateModified = true;
                                            }

                                            txtActivityInfoID = activityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText;
                                            endActivityFlag = activityNode.SelectSingleNode("ENDACTIVITY").InnerText;
                                            startDateNode = activityNode.SelectSingleNode("STARTDATE");
                                            dueDateNode = activityNode.SelectSingleNode("DUEDATE");
                                            durationNode = activityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                                            txtDuration1 = durationNode.InnerText;
                                            // totalDuration is a plain sum over reached activities
                                            // that are neither end activities nor sub-processes,
                                            // and it includes activities that get deferred.
                                            // Parallel branches add up rather than taking the
                                            // longest path: branches of 3 and 5 give 8. An empty
                                            // DURATION makes Convert.ToInt64 throw.
                                            if (endActivityFlag.ToUpper() != "TRUE" & !recheck)
                                                totalDuration = totalDuration + Convert.ToInt64(txtDuration1);

                                            transitionNodeList = transitionNode.SelectNodes("TRANSITION[FROMACTIVITY/ACTIVITY/ACTIVITYID='" + activityID + "']");
                                            if (transitionNodeList.Count > 0)
                                            {
                                                foreach (System.Xml.XmlNode transition in transitionNodeList)
                                                {
                                                    toActivityID = transition.SelectSingleNode("TOACTIVITY/ACTIVITY/ACTIVITYID").InnerText;
                                                    queue.Enqueue(toActivityID);
                                                }

                                            }
                                            // Direct successors of the start activity take their
                                            // start from the start row without a predecessor
                                            // lookup. For any other activity,
                                            // GetMaxDurationFromPredecessorsAndActivityID supplies
                                            // the predecessor IDs and the related activity whose
                                            // due date becomes its start. The serialized process
                                            // XML passed in is rebuilt on each call, so it
                                            // includes dates written by earlier iterations.
                                            isStartSuccessor = sbCmpl.ToString().Contains(";" + activityID + ";");
                                            if (!isStartSuccessor)
                                                GetMaxDurationFromPredecessorsAndActivityID(activityID, xmlDOMProcess.OuterXml, out lastPredecessorIDs, out relatedActivityID);
                                            else
                                                relatedActivityID = tmpID;

                                            if (lastPredecessorIDs != null && lastPredecessorIDs != "")
                                            {
                                                // Empty pieces from leading, trailing or doubled
                                                // semicolons are ignored. Example: "P1;P2;" splits
                                                // into P1, P2 and an empty string; if P2 is not yet
                                                // visited, predecessorsDone becomes false and the
                                                // activity is deferred.
                                                arrayCmpl = lastPredecessorIDs.Split(';');
                                                predecessorsDone = true;

                                                for (int i = 0; i < arrayCmpl.Length; i++)
                                                {
                                                    if (arrayCmpl[i] != "" && !hashTable.ContainsKey(arrayCmpl[i]))
                                                    {
                                                        predecessorsDone = false;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (predecessorsDone)
                                            {
                                                // A source row exists only for the start activity or
                                                // for an activity already dated earlier in this
                                                // walk. Without one, the activity goes to the
                                                // dependency document even though all its
                                                // predecessors were visited.
                                                sourceActivityNode = root.SelectSingleNode("ACTIVITY[ACTIVITYID='" + relatedActivityID + "']");
                                                if (sourceActivityNode != null)
                                                {
                                                    cmplNode = sourceActivityNode.SelectSingleNode("DUEDATE");
                                                    day = Convert.ToInt32(cmplNode.SelectSingleNode("DAY").InnerText);
                                                    month = Convert.ToInt32(cmplNode.SelectSingleNode("MONTH").InnerText);
                                                    year = Convert.ToInt32(cmplNode.SelectSingleNode("YEAR").InnerText);

                                                    startDateValue = new DateTime(year, month, day);
                                                    // An activity that is neither a direct successor of
                                                    // the start nor an end activity starts after a gap:
                                                    // GetDueDate is applied to the related due date with
                                                    // ConvertDaysToMinutes(2). A start successor, or any
                                                    // activity whose ENDACTIVITY is not FALSE, starts on
                                                    // the related due date itself.
                                                    if (!isStartSuccessor && endActivityFlag.ToUpper() == "FALSE")
                                                    {
                                                        txtDuration = ConvertDaysToMinutes(2);

                                                        GetDueDate(startDateValue, txtDuration.ToString(), out computedDueDate);
                                                    }
                                                    else
                                                    {
                                                        computedDueDate = startDateValue;
                                                    }

                                                    // An empty STARTDATE first gets DAY, MONTH and YEAR
                                                    // children with a zero time. If STARTDATE has
                                                    // children but lacks one of these three,
                                                    // SelectSingleNode returns null and the assignment
                                                    // throws.
                                                    if (!startDateNode.HasChildNodes)
                                                    {
                                                        startDateNode.InnerXml = "<DAY/><MONTH/><YEAR/><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>";
                                                    }

                                                    // These writes change the activity's STARTDATE
                                                    // inside xmlDOMProcess itself, so later predecessor
                                                    // lookups and the save see the new value.
                                                    startDateNode.SelectSingleNode("DAY").InnerText = computedDueDate.Day.ToString();
                                                    startDateNode.SelectSingleNode("MONTH").InnerText = computedDueDate.Month.ToString();
                                                    startDateNode.SelectSingleNode("YEAR").InnerText = computedDueDate.Year.ToString();

                                                    if (!isStartSuccessor && endActivityFlag.ToUpper() == "FALSE")
                                                    {
                                                        if (durationNode.InnerText != "" || durationNode.InnerText != null)
                                                        {
                                                            // A duration of "0" makes the due date equal the
                                                            // start date. Any other duration text is passed to
                                                            // GetDueDate from the computed start.
                                                            if (durationNode.InnerText != "0")
                                                                GetDueDate(computedDueDate, durationNode.InnerText, out dueDateValue);
                                                            else
                                                                dueDateValue = computedDueDate;

                                                            if (!dueDateNode.HasChildNodes)
                                                            {
                                                                dueDateNode.InnerXml = "<DAY/><MONTH/><YEAR/><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>";
                                                            }

                                                            dueDateNode.SelectSingleNode("DAY").InnerText = dueDateValue.Day.ToString();
                                                            dueDateNode.SelectSingleNode("MONTH").InnerText = dueDateValue.Month.ToString();
                                                            dueDateNode.SelectSingleNode("YEAR").InnerText = dueDateValue.Year.ToString();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // This branch covers direct start successors and end
                                                        // activities. A start successor that is not an end
                                                        // activity gets its start plus its duration, as
                                                        // above. An activity whose ENDACTIVITY is not FALSE
                                                        // ends on its start date; for example, a start of
                                                        // 5/3 gives a due date of 5/3.
                                                        if (endActivityFlag.ToUpper() == "FALSE")
                                                        {
                                                            if (durationNode.InnerText != "0")
                                                                GetDueDate(computedDueDate, durationNode.InnerText, out dueDateValue);
                                                            else
                                                                dueDateValue = computedDueDate;
                                                        }
                                                        else
                                                        {
                                                            dueDateValue = computedDueDate;
                                                        }

                                                        if (!dueDateNode.HasChildNodes)
                                                        {
                                                            dueDateNode.InnerXml = "<DAY/><MONTH/><YEAR/><HOUR>0</HOUR><MINUTE>0</MINUTE><SECOND>0</SECOND>";
                                                        }

                                                        dueDateNode.SelectSingleNode("DAY").InnerText = dueDateValue.Day.ToString();
                                                        dueDateNode.SelectSingleNode("MONTH").InnerText = dueDateValue.Month.ToString();
                                                        dueDateNode.SelectSingleNode("YEAR").InnerText = dueDateValue.Year.ToString();
                                                    }



                                                    // For a sub-process activity, the nested calculation
                                                    // starts on the computed start date. The activity's
                                                    // DURATION becomes the sub-process total, which is
                                                    // also added to totalDuration, and its DUEDATE is
                                                    // overwritten with the sub-process due date. A
                                                    // nested error is checked only after these writes,
                                                    // and it returns before this call saves anything.
                                                    subProcessNode = activityNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                                                    if (subProcessNode != null)
                                                    {
                                                        subProcessFlag = true;
                                                        // check if the activity has a related entity, If yes call the Method only for related entity.
                                                        strInputXML = CalculateTimeLine(subProcessNode.InnerText, computedDueDate, out  ReturnXML, out  TotalProcessDuration, out  UpdatedProcessDueDate);

                                                        durationNode.InnerText = TotalProcessDuration;
                                                        totalDuration = totalDuration + Convert.ToInt64(TotalProcessDuration);
                                                        GetDueDate(computedDueDate, durationNode.InnerText, out dueDateValue);

                                                        dueDateNode.SelectSingleNode("DAY").InnerText = UpdatedProcessDueDate.Day.ToString();
                                                        dueDateNode.SelectSingleNode("MONTH").InnerText = UpdatedProcessDueDate.Month.ToString();
                                                        dueDateNode.SelectSingleNode("YEAR").InnerText = UpdatedProcessDueDate.Year.ToString();
                                                        if (strInputXML != null)
                                                        {
                                                            return strInputXML;
                                                        }
                                                    }

                                                    // Since each ID is processed once, a new row is
                                                    // normally created here with the dates, the MODIFIED
                                                    // flag and ACTIVITY_INFORMATION. The else branch
                                                    // only swaps the dates on a row that already exists.
                                                    activitynode = root.SelectSingleNode("ACTIVITY[ACTIVITYID='" + activityID + "']");
                                                    if (activitynode == null)
                                                    {
                                                        activitynode = inputXML.CreateElement("ACTIVITY");
                                                        root.AppendChild(activitynode);

                                                        activityid = inputXML.CreateElement("ACTIVITYID");
                                                        activityid.InnerText = activityID;
                                                        activitynode.AppendChild(activityid);

                                                        activitynode.AppendChild(inputXML.ImportNode(startDateNode, true));
                                                        activitynode.AppendChild(inputXML.ImportNode(dueDateNode, true));

                                                        modifiedNode = inputXML.CreateElement("MODIFIED");
                                                        // The MODIFIED element reflects NEW or DRAFT status
                                                        // or a sub-process, while the ACTIVITYINFORMATION
                                                        // attribute below is always TRUE.
                                                        modifiedNode.InnerText = dateModified.ToString().ToUpper();
                                                        activitynode.AppendChild(modifiedNode);

                                                        if (subProcessFlag)
                                                        {
                                                            durationNode.InnerText = TotalProcessDuration;
                                                        }

                                                        sbActInfo = new System.Text.StringBuilder();
                                                        sbActInfo.AppendFormat("<ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>",txtActivityInfoID);
                                                        sbActInfo.AppendFormat("<DURATION>{0}</DURATION>", durationNode.InnerText);
                                                        sbActInfo.AppendFormat("</ACTIVITYINFORMATION>");

                                                        actInfo = inputXML.CreateElement("ACTIVITY_INFORMATION");
                                                        ((System.Xml.XmlElement)(actInfo)).SetAttribute("TYPE", "RELATION"); 
                                                        actInfo.InnerXml = sbActInfo.ToString();
                                                        activitynode.AppendChild(actInfo);
                                                    }
                                                    else
                                                    {
                                                        activitynode.RemoveChild(activitynode.SelectSingleNode("STARTDATE"));
                                                        activitynode.RemoveChild(activitynode.SelectSingleNode("DUEDATE"));
                                                        activitynode.AppendChild(inputXML.ImportNode(startDateNode, true));
                                                        activitynode.AppendChild(inputXML.ImportNode(dueDateNode, true));
                                                    }
                                                }
                                                else
                                                {
                                                    // The related activity has no row yet, so no dates
                                                    // are computed for this activity. It is listed in
                                                    // ACTIVITYDEPENDENCY with the related ID as
                                                    // SOURCEACTIVITYID.
                                                    dependencyNode = inputXMLForDependentActivities.CreateElement("ACTIVITY");
                                                    activityNodes.AppendChild(dependencyNode);

                                                    activityid = inputXMLForDependentActivities.CreateElement("ACTIVITYID");
                                                    activityid.InnerText = activityID;

                                                    sourceactivityid = inputXMLForDependentActivities.CreateElement("SOURCEACTIVITYID");
                                                    sourceactivityid.InnerText = relatedActivityID;
                                                    dependencyNode.AppendChild(activityid);
                                                    dependencyNode.AppendChild(sourceactivityid);
                                                    // The dependency entry carries the same
                                                    // ACTIVITYINFORMATION, with MODIFIED='TRUE'. A copy goes to
                                                    // this activity's own row in inputXML only if that row
                                                    // exists. For a sub-process activity that
                                                    // includes the sub-process total as its duration.
                                                    if (subProcessFlag)
                                                    {
                                                        durationNode.InnerText = TotalProcessDuration;
                                                    }

                                                    sbActInfo = new System.Text.StringBuilder();
                                                    sbActInfo.AppendFormat("<ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>",txtActivityInfoID);
                                                    sbActInfo.AppendFormat("<DURATION>{0}</DURATION>", durationNode.InnerText);
                                                    sbActInfo.AppendFormat("</ACTIVITYINFORMATION>");

                                                    actInfo = inputXMLForDependentActivities.CreateElement("ACTIVITY_INFORMATION");
                                                    ((System.Xml.XmlElement)(actInfo)).SetAttribute("TYPE", "RELATION"); 
                                                    actInfo.InnerXml = sbActInfo.ToString();
                                                    dependencyNode.AppendChild(actInfo);
                                                    actInfo = null;
                                                    // This copy is created from inputXML because an
                                                    // XmlNode can only be appended inside the document
                                                    // that created it. The node built for the dependency
                                                    // document cannot be reused there.
                                                    actInfo = inputXML.CreateElement("ACTIVITY_INFORMATION");
                                                    ((System.Xml.XmlElement)(actInfo)).SetAttribute("TYPE", "RELATION"); 
                                                    actInfo.InnerXml = sbActInfo.ToString();
                                                    activitynode = root.SelectSingleNode("ACTIVITY[ACTIVITYID='" + activityID + "']");
                                                    if (activitynode != null)
                                                        activitynode.AppendChild(actInfo);
                                                }
                                            }
                                            else
                                            {
                                                // A predecessor has not been visited yet, so the
                                                // same dependency entry is written without computing
                                                // dates. subProcessFlag is still false on this path,
                                                // because it is set only after dating, so DURATION
                                                // keeps the activity's own value.
                                                dependencyNode = inputXMLForDependentActivities.CreateElement("ACTIVITY");
                                                activityNodes.AppendChild(dependencyNode);

                                                activityid = inputXMLForDependentActivities.CreateElement("ACTIVITYID");
                                                activityid.InnerText = activityID;

                                                sourceactivityid = inputXMLForDependentActivities.CreateElement("SOURCEACTIVITYID");
                                                sourceactivityid.InnerText = relatedActivityID;
                                                dependencyNode.AppendChild(activityid);
                                                dependencyNode.AppendChild(sourceactivityid);

                                                if (subProcessFlag)
                                                {
                                                    durationNode.InnerText = TotalProcessDuration;
                                                }

                                                sbActInfo = new System.Text.StringBuilder();
                                                sbActInfo.AppendFormat("<ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>",txtActivityInfoID);
                                                sbActInfo.AppendFormat("<DURATION>{0}</DURATION>", durationNode.InnerText);
                                                sbActInfo.AppendFormat("</ACTIVITYINFORMATION>");

                                                actInfo = inputXMLForDependentActivities.CreateElement("ACTIVITY_INFORMATION");
                                                ((System.Xml.XmlElement)(actInfo)).SetAttribute("TYPE", "RELATION"); 
                                                actInfo.InnerXml = sbActInfo.ToString();
                                                dependencyNode.AppendChild(actInfo);
                                                actInfo = null;
                                                actInfo = inputXML.CreateElement("ACTIVITY_INFORMATION");
                                                ((System.Xml.XmlElement)(actInfo)).SetAttribute("TYPE", "RELATION"); 
                                                actInfo.InnerXml = sbActInfo.ToString();
                                                activitynode = root.SelectSingleNode("ACTIVITY[ACTIVITYID='" + activityID + "']");
                                                if (activitynode != null)
                                                    activitynode.AppendChild(actInfo);
                                            }
                                        }
                                    }

                                    // Runs once after the queue empties. UpdateCreatedActivityXML
                                    // receives the collected rows and the dependency entries as
                                    // strings, and PrepareXMLForUpdate turns its result, StartDate
                                    // and totalDuration into the update request. A null request
                                    // skips saving and leaves strInputXML null.
                                    strCheckCompleteXML = UpdateCreatedActivityXML(inputXML.OuterXml, inputXMLForDependentActivities.OuterXml);

                                    outInputXML = PrepareXMLForUpdate(ProcessInstanceID, StartDate, strCheckCompleteXML, outputProcessDefID, totalDuration);

                                    if (outInputXML != null)
                                    {

                                        // On a null result, the ReturnXML left by Update becomes
                                        // the body of an INPUTXML transaction that is flagged
                                        // TRANSACTION TRUE and run by objOM.Execute.
                                        strInputXML = Update(ProcessInstanceID, "", "ENTITY", ref outInputXML, ErrorObjectType.Global, ref ReturnXML);

                                        if (strInputXML == null)
                                        {
                                            XmlDOM = null;
                                            XmlDOM = new System.Xml.XmlDocument();

                                            inputRootNode = XmlDOM.CreateElement("INPUTXML");
                                            XmlDOM.AppendChild(inputRootNode);

                                            inputRootNode.InnerXml = ReturnXML;
                                            xmlNode = XmlDOM.CreateElement("TRANSACTION");
                                            xmlNode.InnerText = "TRUE";
                                            inputRootNode.AppendChild(xmlNode);

                                            strInput = XmlDOM.OuterXml;
                                            strInputXML = objOM.Execute(ref strInput);

                                            // An Execute failure is wrapped by PrepareErrorXML
                                            // with the unexpected-error code and returned at once,
                                            // skipping the remaining steps.
                                            if(strInputXML!=null)
                                            {
                                                strErrorXML = PrepareErrorXML(strInputXML, ErrorCodes.ALEN_ERR_CD_UNEXPECTED, ErrorObjectType.Global);                                            
                                                return strErrorXML;
                                            }
                                        }
                                    }
                                }
                                // Builds an XPath that selects the activities the walk never
                                // visited. Example: visited S, A1 and B2 give
                                // ACTIVITY[ACTIVITYID/text()!='S' and ACTIVITYID/text()!='A1' and
                                // ACTIVITYID/text()!='B2']. Hashtable order varies but does not
                                // change the meaning, and the start activity is always present, so
                                // the closing bracket is always added.
                                int loop = 0;
                                foreach (System.Collections.DictionaryEntry activity in hashTable)
                                {
                                    if (loop == 0)
                                    {
                                        sb.AppendFormat("ACTIVITY[ACTIVITYID/text()!='{0}'", activity.Key);
                                    }
                                    else
                                    {
                                        sb.AppendFormat(" and ACTIVITYID/text()!='{0}'", activity.Key);
                                    }
                                    loop++;
                                }
                                if (loop > 0)
                                {
                                    sb.Append("]");
                                }
                                activityNodesList = activitysetnode.SelectNodes(sb.ToString());
                                if (activityNodesList.Count > 0)
                                {
                                    // Among unreached activities, only those with a sub-process
                                    // are dated here. Each nested calculation starts on StartDate
                                    // with no predecessor or gap. The activity's duration becomes
                                    // the sub-process total, which is not added to totalDuration.
                                    foreach (System.Xml.XmlNode activity in activityNodesList)
                                    {
                                        startDateNode = activity.SelectSingleNode("STARTDATE");
                                        dueDateNode = activity.SelectSingleNode("DUEDATE");
                                        txtActivityInfoID = activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/ACTIVITYINFORMATIONID").InnerText;
                                        durationNode = activity.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");

                                        activityID = activity.SelectSingleNode("ACTIVITYID").InnerText;

                                        // The stored start date must still parse as numbers even
                                        // though the dates written below come from StartDate;
                                        // otherwise the catch block returns an error.
                                        day = Convert.ToInt32(startDateNode.SelectSingleNode("DAY").InnerText);
                                        month = Convert.ToInt32(startDateNode.SelectSingleNode("MONTH").InnerText);
                                        year = Convert.ToInt32(startDateNode.SelectSingleNode("YEAR").InnerText);

                                        // Drops the time of day from StartDate; for example, 5
                                        // March 14:30 becomes 5 March 00:00.
                                        computedDueDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day);

                                        subProcessNode = activity.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS/WORKFLOWPROCESSID");
                                        if (subProcessNode != null)
                                        {

                                            // check if the activity has a related entity, If yes call the Method only for related entity.
                                            strInputXML = CalculateTimeLine(subProcessNode.InnerText, StartDate, out  ReturnXML, out  TotalProcessDuration, out  UpdatedProcessDueDate);
                                            if (strInputXML != null)
                                                return strInputXML;

                                            activitynode = inputXML.CreateElement("ACTIVITY");
                                            root.AppendChild(activitynode);

                                            activityid = inputXML.CreateElement("ACTIVITYID");
                                            activityid.InnerText = activityID;
                                            activitynode.AppendChild(activityid);

                                            durationNode.InnerText = TotalProcessDuration;
                                            GetDueDate(computedDueDate, durationNode.InnerText, out dueDateValue);

                                            // The process XML's DUEDATE and STARTDATE must already
                                            // hold YEAR, MONTH and DAY children. Copies of both
                                            // are then placed in a new row.
                                            dueDateNode.SelectSingleNode("YEAR").InnerText = dueDateValue.Year.ToString();
                                            dueDateNode.SelectSingleNode("MONTH").InnerText = dueDateValue.Month.ToString();
                                            dueDateNode.SelectSingleNode("DAY").InnerText = dueDateValue.Day.ToString();

                                            startDateNode.SelectSingleNode("YEAR").InnerText = computedDueDate.Year.ToString();
                                            startDateNode.SelectSingleNode("MONTH").InnerText = computedDueDate.Month.ToString();
                                            startDateNode.SelectSingleNode("DAY").InnerText = computedDueDate.Day.ToString();
                                            activitynode.AppendChild(inputXML.ImportNode(startDateNode, true));
                                            activitynode.AppendChild(inputXML.ImportNode(dueDateNode, true));
                                            dateModified = true;
                                            modifiedNode = inputXML.CreateElement("MODIFIED");
                                            modifiedNode.InnerText = "TRUE";
                                            modifiedNode.InnerText = dateModified.ToString().ToUpper();
                                            activitynode.AppendChild(modifiedNode);


                                            sbActInfo = new System.Text.StringBuilder();
                                            sbActInfo.AppendFormat("<ACTIVITYINFORMATION MODIFIED='TRUE'><ACTIVITYINFORMATIONID>{0}</ACTIVITYINFORMATIONID>",txtActivityInfoID);
                                            sbActInfo.AppendFormat("<DURATION>{0}</DURATION>", durationNode.InnerText);
                                            sbActInfo.AppendFormat("</ACTIVITYINFORMATION>");

                                            actInfo = inputXML.CreateElement("ACTIVITY_INFORMATION");
                                            ((System.Xml.XmlElement)(actInfo)).SetAttribute("TYPE", "RELATION"); 
                                            actInfo.InnerXml = sbActInfo.ToString();
                                            activitynode.AppendChild(actInfo);
                                        }
                                    }

                                    // A second save runs whenever the walk left any activity
                                    // unvisited, after the save above. It resends the whole
                                    // ACTIVITYCOLLECTION, including rows already sent, together
                                    // with any sub-process rows just added, and it uses the same
                                    // totalDuration.
                                    strCheckCompleteXML = UpdateCreatedActivityXML(inputXML.OuterXml,
                                        inputXMLForDependentActivities.OuterXml);

                                    outInputXML = PrepareXMLForUpdate(ProcessInstanceID, StartDate, strCheckCompleteXML,
                                        outputProcessDefID, totalDuration);

                                    if (outInputXML != null)
                                    {

                                        strInputXML = Update(ProcessInstanceID, "", "ENTITY", ref outInputXML,
                                            ErrorObjectType.Global, ref ReturnXML);

                                        if (strInputXML == null)
                                        {

                                            XmlDOM = null;
                                            XmlDOM = new System.Xml.XmlDocument();

                                            inputRootNode = XmlDOM.CreateElement("INPUTXML");
                                            XmlDOM.AppendChild(inputRootNode);

                                            inputRootNode.InnerXml = ReturnXML;
                                            xmlNode = XmlDOM.CreateElement("TRANSACTION");
                                            xmlNode.InnerText = "TRUE";
                                            inputRootNode.AppendChild(xmlNode);

                                            strInput = XmlDOM.OuterXml;
                                            strInputXML = objOM.Execute(ref strInput);

                                            if(strInputXML!=null)
                                            {
                                                strErrorXML = PrepareErrorXML(strInputXML, ErrorCodes.ALEN_ERR_CD_UNEXPECTED, ErrorObjectType.Global);
                                                return strErrorXML;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A non-null strInputXML here holds an error from GetHierarchialData or from
                    // the last Update call. ReturnXML is then cleared and that text is returned.
                    if (strInputXML != null)
                    {
                        ReturnXML = null;
                    }
                    else
                    {
                        if (outInputXML != null)
                        {
                            // On success, ReturnXML is set to the update request rather than to
                            // Update's output. The process due date is read from the first
                            // WORKFLOWPROCESS element found at any depth; if there is none,
                            // xmlNode is null and the next call throws.
                            xmlOutputDom.LoadXml(outInputXML);

                            xmlNode = xmlOutputDom.SelectSingleNode("descendant::WORKFLOWPROCESS");
                            ReturnXML = outInputXML;
                            System.Xml.XmlNode parentDueDateNode = null;
                            parentDueDateNode = xmlNode.SelectSingleNode("DUEDATE");
                            // Without a DUEDATE child, UpdatedProcessDueDate keeps its earlier
                            // value: either the default, or the one left by the last nested call.
                            if (parentDueDateNode != null)
                            {
                                year = Convert.ToInt32(parentDueDateNode.SelectSingleNode("YEAR").InnerText);
                                month = Convert.ToInt32(parentDueDateNode.SelectSingleNode("MONTH").InnerText);
                                day = Convert.ToInt32(parentDueDateNode.SelectSingleNode("DAY").InnerText);
                                UpdatedProcessDueDate = new DateTime(year, month, day);
                            }
                        }

                        // This is set from this call's own sum, replacing any totals that nested
                        // calls wrote into the shared out parameter.
                        TotalProcessDuration = totalDuration.ToString();
                    }
                }

                return strInputXML;
            }
            catch (Exception ex)
            {
                // Any exception ends here, including null references from missing XML nodes and
                // format errors from date or duration text. It is serialized as a critical ALError
                // tagged with the process ID, logged for the tenant and returned, and all out
                // parameters are cleared.
                errorInfo = new System.Text.StringBuilder(10);
                errorInfo.Append("Process ID = " + ProcessInstanceID);
                Error = new ALError(ErrorCodes.ALEN_ERR_CD_UNEXPECTED,
                "Exception while calculating timeline.", ErrorObjectType.Global,
                                    "Entity", ErrorType.Critical, ex, errorInfo.ToString());
                strInputXML = Error.Serialize();

                Welbeza.Diagnostic.ExceptionTracing.LogError(TenantName, strInputXML);
    
                ReturnXML = null;
                TotalProcessDuration = null;
                UpdatedProcessDueDate = new DateTime();

                return strInputXML;
            }
        }
    }
}
