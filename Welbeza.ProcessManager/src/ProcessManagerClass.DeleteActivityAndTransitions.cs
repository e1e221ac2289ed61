/*
 * Deletes workflow activities and transitions through the OM operation queue and updates
 * transitions; every method returns null on success or a serialized ALError string on failure.
 * DeleteActivity first reads the activity together with its process and subflow relations,
 * subtracts the activity's durations from the process totals and executes the entity delete. For
 * an activity that is neither a start nor an end activity, it then builds a WORKFLOWPROCESS
 * fragment, recalculates percent done, pushes the new totals to any SUBFLOWACTIVITY and calls
 * UpdateProcess. UpdateTransitions marks the TRANSITION node as modified, obtains the transition
 * XML through Update, wraps it in a transactional INPUTXML and executes it. DeleteTransition
 * queues a single entity delete, and each method serializes and logs any exception under the
 * tenant name.
 */
using System;
using System.Text;
using System.Xml;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using Welbeza.Services.Engines;


namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// The activity's details are read before the delete because the durations to subtract and
        /// the process and subflow IDs all come from that record. For a start or end activity only
        /// the delete runs. Otherwise the process totals, the percent done and any subflow activity
        /// are updated after it.
        /// </summary>
        public string DeleteActivity(UInt64 ActivityID)
        {
            // Holds the null-means-success result of each helper call in turn; the value it has
            // when the method returns is the method's result.
            string sReturn = null;
            OMInterface udtOM = null;
            OperationQueue udtQueue = null;
            Operation udtOperation = null;
            string sDeleteActivityXML = null;
            string sGetActivityDetailsOutputXML = null;
            StringBuilder sbWhereString = null;
            StringBuilder sbAssociationString = null;
            ALError udtALError = null;
            XmlDocument xmlDocGetActivityDetailsOutputXML = null;
            XmlDocument xmlDocActivityUpdateXML = null;
            XmlNode xmlNodeSubFlowActivity = null;
            XmlNode xmlNodeActDurationValue = null;
            XmlNode xmlNodeActCompletedDurValue = null;
            XmlNode xmlNodeProcessDurationValue = null;
            XmlNode xmlNodeProcessCompletedDurValue = null;
            XmlNode xmlNodeWorkflowProcessInfoValue = null;
            XmlNode xmlNodeWorkflowProcessInfoNewValue = null;
            XmlNode xmlNodeWorkflowProcessInfoIDValue = null;
            XmlNode xmlNodeWorkflowProcessIDValue = null;
            XmlNode xmlNodeWorkflowProcessValue = null;
            XmlNode xmlNodeSubFlowActivityVal = null;
            XmlAttribute xmlAttr = null;
            string sActDurationValue = null;
            string sActCompletedDurValue = null;
            string sProcessInfoID = null;
            string sWorkflowProcessID = null;
            // These process totals stay 0 when the fetched DURATION or COMPLETEDDURATION node is
            // missing or empty.
            UInt64 iProcessDurationValue = 0;
            UInt64 iProcessCompletedDurValue = 0;
            Double dPercentDone = 0.0;
            // Together with bEndActivity this decides whether anything beyond the entity delete
            // happens.
            bool bStartActivity = false;
            bool bEndActivity = false;



            try
            {
                sbWhereString = new StringBuilder();
                sbAssociationString = new StringBuilder();
                xmlDocGetActivityDetailsOutputXML = new XmlDocument();
                xmlDocActivityUpdateXML = new XmlDocument();

                // The association pulls in the activity's own ACTIVITY_INFORMATION, the owning
                // process with its PROCESS_INFORMATION and any
                // SUBFLOWACTIVITY with its ACTIVITY_INFORMATION. The XPath lookups below depend on
                // that nesting.
                sbAssociationString.AppendFormat(@"<ASSOCIATION>
                                                <ACTIVITY_INFORMATION Type='RELATION'/>
                                                <PROCESS_ACTIVITY Type='RELATION'>
                                                    <PROCESS_INFORMATION Type='RELATION'/>
                                                    <SUBFLOWACTIVITY Type='RELATION'>
                                                        <ACTIVITY_INFORMATION Type='RELATION'/>
                                                    </SUBFLOWACTIVITY>
                                                </PROCESS_ACTIVITY>
                                            </ASSOCIATION>");


                // GetActivity returns null and fills the output XML on success. Any other value is
                // replaced by a new critical error that only carries the ActivityID locator, not
                // GetActivity's own message.
                sReturn = this.GetActivity(ActivityID, sbAssociationString.ToString(), null, out sGetActivityDetailsOutputXML);
                if (sReturn != null)
                {
                    // Produces a locator such as "ActivityID = 42" for the error record.
                    sbWhereString.AppendFormat("ActivityID = {0}", ActivityID);
                    udtALError = new ALError(ErrorCodes.o_DeleteActivity_FailedToFetchActivityDetails, "Error Reading Activity Details", ErrorObjectType.Activity, "Entity", ErrorType.Critical, null, sbWhereString.ToString());
                    sReturn = udtALError.Serialize();
                    return sReturn;
                }

                // Malformed output makes LoadXml throw, and the catch block turns that into a
                // critical error. The same happens when the STARTACTIVITY or ENDACTIVITY node
                // checked next is missing, because its InnerText is read without a null test.
                xmlDocGetActivityDetailsOutputXML.LoadXml(sGetActivityDetailsOutputXML);

                //Get the StartActivity value of the Activity
                if (xmlDocGetActivityDetailsOutputXML.SelectSingleNode("descendant::ACTIVITY/STARTACTIVITY").InnerText.ToUpper() == "TRUE")
                    bStartActivity = true;

                //Get the EndActivity value of the Activity
                if (xmlDocGetActivityDetailsOutputXML.SelectSingleNode("descendant::ACTIVITY/ENDACTIVITY").InnerText.ToUpper() == "TRUE")
                    bEndActivity = true;

                // A missing or empty DURATION becomes "0", so the Convert.ToUInt64 call further
                // down never receives an empty string.
                xmlNodeActDurationValue = xmlDocGetActivityDetailsOutputXML.SelectSingleNode("descendant::ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                if (xmlNodeActDurationValue != null && xmlNodeActDurationValue.InnerText != "")
                    sActDurationValue = xmlNodeActDurationValue.InnerText;
                else
                    sActDurationValue = "0";

                // Same fallback as the duration: a missing or empty COMPLETEDDURATION is treated
                // as "0".
                xmlNodeActCompletedDurValue = xmlDocGetActivityDetailsOutputXML.SelectSingleNode("descendant::ACTIVITY/ACTIVITY_INFORMATION/ACTIVITYINFORMATION/COMPLETEDDURATION");
                if (xmlNodeActCompletedDurValue != null && xmlNodeActCompletedDurValue.InnerText != "")
                    sActCompletedDurValue = xmlNodeActCompletedDurValue.InnerText;
                else
                    sActCompletedDurValue = "0";

                // The lookups that follow are relative to this WORKFLOWPROCESS node. If it is
                // absent, the next line throws and the catch block reports the failure.
                xmlNodeWorkflowProcessValue = xmlDocGetActivityDetailsOutputXML.SelectSingleNode("descendant::ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS");

                // When the ID is missing or empty, sWorkflowProcessID stays null, and the fragment
                // built later gets an empty WORKFLOWPROCESSID element.
                xmlNodeWorkflowProcessIDValue = xmlNodeWorkflowProcessValue.SelectSingleNode("WORKFLOWPROCESSID");
                if (xmlNodeWorkflowProcessIDValue != null && xmlNodeWorkflowProcessIDValue.InnerText != "")
                    sWorkflowProcessID = xmlNodeWorkflowProcessIDValue.InnerText;

                // The process-information ID goes into the WORKFLOWPROCESSINFOID of the update
                // fragment. It stays null when the node is missing or empty.
                xmlNodeWorkflowProcessInfoValue = xmlNodeWorkflowProcessValue.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/WORKFLOWPROCESSINFOID");
                if (xmlNodeWorkflowProcessInfoValue != null && xmlNodeWorkflowProcessInfoValue.InnerText != "")
                    sProcessInfoID = xmlNodeWorkflowProcessInfoValue.InnerText;

                // A non-numeric DURATION text makes Convert.ToUInt64 throw, which ends in the
                // catch block.
                xmlNodeProcessDurationValue = xmlNodeWorkflowProcessValue.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/DURATION");
                if (xmlNodeProcessDurationValue != null && xmlNodeProcessDurationValue.InnerText != "")
                    iProcessDurationValue = Convert.ToUInt64(xmlNodeProcessDurationValue.InnerText);

                // Read the same way as the process duration: parsed only when the node exists and
                // has text.
                xmlNodeProcessCompletedDurValue = xmlNodeWorkflowProcessValue.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO/COMPLETEDDURATION");
                if (xmlNodeProcessCompletedDurValue != null && xmlNodeProcessCompletedDurValue.InnerText != "")
                    iProcessCompletedDurValue = Convert.ToUInt64(xmlNodeProcessCompletedDurValue.InnerText);

                //Deduct the current Activity's duration from Process's duration
                UInt64 iActDurationValue = Convert.ToUInt64(sActDurationValue);
                // The subtraction stops at zero, so an unsigned value never wraps. Example: a
                // process of 10 and an activity of 4 gives 6, while a process of 3 and an activity
                // of 5 gives 0.
                iProcessDurationValue = iProcessDurationValue > iActDurationValue ? iProcessDurationValue - iActDurationValue : 0;
                UInt64 iActCompletedDurValue = Convert.ToUInt64(sActCompletedDurValue);
                // Same floor at zero for completed duration. A process completed value of 2 and an
                // activity completed value of 2 gives 0.
                iProcessCompletedDurValue = iProcessCompletedDurValue > iActCompletedDurValue ? iProcessCompletedDurValue - iActCompletedDurValue : 0;

                //Begin delete Activity
                udtQueue = new OperationQueue(false);
                // A single ENTITY/DELETE operation names the activity by ID and by the entity type
                // name ACTIVITY.
                udtOperation = new Operation("ENTITY", "DELETE");
                udtOperation.AddParameter("ENTITYID", ActivityID.ToString());
                udtOperation.AddParameter("ENTITYTYPENAME", "ACTIVITY");
                udtQueue.AddOperation(udtOperation);
                // The queue is serialized to XML and passed by reference to Execute, which may
                // rewrite the buffer.
                sDeleteActivityXML = udtQueue.Xml;

                udtOM = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                // Execute returns null on success. A failure stops the method before any process
                // duration is changed.
                sReturn = udtOM.Execute(ref sDeleteActivityXML);
                if (sReturn != null)
                {
                    // PrepareErrorXML wraps the OM error with the delete-queue error code and the
                    // Activity object type.
                    sReturn = PrepareErrorXML(sReturn, ErrorCodes.o_DeleteActivity_FailedToExecuteDeleteActivityQueue, ErrorObjectType.Activity);
                    return sReturn;
                }

                //Modify the Process's WORKFLOWPROCESSINFO to udpate the Durations

                if (!bStartActivity && !bEndActivity)
                {
                    // The variable now points into a new, separate document rather than the
                    // fetched one. It becomes the root of a fragment: WORKFLOWPROCESS, holding
                    // WORKFLOWPROCESSID and PROCESS_INFORMATION TYPE=RELATION, which holds
                    // WORKFLOWPROCESSINFO MODIFIED=TRUE.
                    xmlNodeWorkflowProcessValue = xmlDocActivityUpdateXML.CreateElement("WORKFLOWPROCESS");
                    xmlDocActivityUpdateXML.AppendChild(xmlNodeWorkflowProcessValue);

                    // The ID element is created unconditionally here, which guarantees that the
                    // SelectSingleNode("WORKFLOWPROCESSID") further down finds a node.
                    xmlNodeWorkflowProcessInfoIDValue = xmlDocActivityUpdateXML.CreateElement("WORKFLOWPROCESSID");
                    xmlNodeWorkflowProcessInfoIDValue.InnerText = sWorkflowProcessID;
                    xmlNodeWorkflowProcessValue.AppendChild(xmlNodeWorkflowProcessInfoIDValue);

                    xmlNodeWorkflowProcessInfoValue = xmlDocActivityUpdateXML.CreateElement("PROCESS_INFORMATION");
                    xmlAttr = xmlDocActivityUpdateXML.CreateAttribute("TYPE");
                    xmlAttr.InnerText = "RELATION";
                    xmlNodeWorkflowProcessInfoValue.Attributes.Append(xmlAttr);
                    xmlNodeWorkflowProcessValue.AppendChild(xmlNodeWorkflowProcessInfoValue);

                    // The MODIFIED=TRUE attribute marks this WORKFLOWPROCESSINFO as a record whose
                    // values have changed.
                    xmlNodeWorkflowProcessInfoNewValue = xmlDocActivityUpdateXML.CreateElement("WORKFLOWPROCESSINFO");
                    xmlAttr = xmlDocActivityUpdateXML.CreateAttribute("MODIFIED");
                    xmlAttr.InnerText = "TRUE";
                    xmlNodeWorkflowProcessInfoNewValue.Attributes.Append(xmlAttr);
                    xmlNodeWorkflowProcessInfoValue.AppendChild(xmlNodeWorkflowProcessInfoNewValue);

                    xmlNodeWorkflowProcessInfoIDValue = xmlDocActivityUpdateXML.CreateElement("WORKFLOWPROCESSINFOID");
                    xmlNodeWorkflowProcessInfoIDValue.InnerText = sProcessInfoID;
                    xmlNodeWorkflowProcessInfoNewValue.AppendChild(xmlNodeWorkflowProcessInfoIDValue);

                    xmlNodeProcessDurationValue = xmlDocActivityUpdateXML.CreateElement("DURATION");
                    // Writes the reduced total, for example "6" for the 10 minus 4 case traced
                    // above.
                    xmlNodeProcessDurationValue.InnerText = iProcessDurationValue.ToString();
                    xmlNodeWorkflowProcessInfoNewValue.AppendChild(xmlNodeProcessDurationValue);

                    xmlNodeProcessCompletedDurValue = xmlDocActivityUpdateXML.CreateElement("COMPLETEDDURATION");
                    // Writes the reduced completed total as decimal text, for example "0" when
                    // both completed values were 2.
                    xmlNodeProcessCompletedDurValue.InnerText = iProcessCompletedDurValue.ToString();
                    xmlNodeWorkflowProcessInfoNewValue.AppendChild(xmlNodeProcessCompletedDurValue);

                    // These receive CalculatePercentDone's output durations. The subflow update
                    // below uses the locally reduced totals instead.
                    UInt64 iOutCompletedDurValue = 0;
                    UInt64 iOutDurationValue = 0;
                    //Calculate the precentage complete..
                    sReturn = CalculatePercentDone(xmlNodeWorkflowProcessValue, iProcessDurationValue, iProcessCompletedDurValue, false, out dPercentDone, out iOutCompletedDurValue, out iOutDurationValue);
                    // CalculatePercentDone gets the fragment root, the reduced totals and false,
                    // and yields dPercentDone. A non-null result is wrapped as a critical Process
                    // error, and the method returns before any subflow or process update.
                    if (sReturn != null)
                    {
                        udtALError = new ALError(ErrorCodes.o_UpdateActivity_FailedToCalculatePercentDoneForProcessInfo, "Error while updating Process duration.", ErrorObjectType.Process, "Entity", ErrorType.Critical, null, sReturn);
                        sReturn = udtALError.Serialize();
                        return sReturn;
                    }


                    //Begin update SubFlow
                    xmlNodeSubFlowActivity = xmlDocGetActivityDetailsOutputXML.SelectSingleNode("descendant::ACTIVITY/PROCESS_ACTIVITY/WORKFLOWPROCESS/SUBFLOWACTIVITY");
                    // The SUBFLOWACTIVITY is taken from the fetched document, not the fragment. It
                    // is only acted on when it exists and has child nodes; otherwise this step is
                    // skipped.
                    if (xmlNodeSubFlowActivity != null && xmlNodeSubFlowActivity.HasChildNodes == true)
                    {
                        xmlNodeSubFlowActivityVal = xmlNodeSubFlowActivity.SelectSingleNode("ACTIVITY");
                        // The reduced totals and the new percent are handed down to the subflow
                        // activity. Convert.ToUInt64 on a UInt64 returns the same value, and new
                        // DateTime(1, 1, 1) equals DateTime.MinValue.
                        sReturn = UpdateSubFlowActivity(xmlNodeSubFlowActivityVal, Convert.ToUInt64(iProcessCompletedDurValue), iProcessDurationValue, dPercentDone, new DateTime(1, 1, 1));
                        if (sReturn != null)
                        {
                            // The activity has already been deleted when this branch returns, and
                            // UpdateProcess has not run yet.
                            udtALError = new ALError(ErrorCodes.o_UpdateSubFlowActivity_FailedToUpdateSubFlowActivity, "Error while updating SubFlow Activity.", ErrorObjectType.Activity, "Entity", ErrorType.NonCritical, null, sReturn);
                            sReturn = udtALError.Serialize();
                            return sReturn;
                        }
                    }

                    // The ID is copied before RemoveAll clears every child and attribute of the
                    // root. UpdateProcess therefore receives only a fragment like
                    // <WORKFLOWPROCESS><WORKFLOWPROCESSID>7</WORKFLOWPROCESSID></WORKFLOWPROCESS>.
                    xmlNodeWorkflowProcessIDValue = xmlNodeWorkflowProcessValue.SelectSingleNode("WORKFLOWPROCESSID").CloneNode(true);
                    xmlNodeWorkflowProcessValue.RemoveAll();
                    xmlNodeWorkflowProcessValue.AppendChild(xmlNodeWorkflowProcessIDValue);

                    // sDeleteActivityXML is reused here as the input buffer for UpdateProcess,
                    // which takes it by reference.
                    sDeleteActivityXML = xmlNodeWorkflowProcessValue.OuterXml;
                    sReturn = this.UpdateProcess(true, false, ref sDeleteActivityXML);
                    if (sReturn != null)
                    {
                        // An UpdateProcess failure is reported as a non-critical Activity error
                        // that carries the inner error text.
                        udtALError = new ALError(ErrorCodes.o_UpdateActivity_FailedToCalculatePercentDoneForProcessInfo, "Error while updating Process in delete activity.", ErrorObjectType.Activity, "Entity", ErrorType.NonCritical, null, sReturn);
                        sReturn = udtALError.Serialize();
                        return sReturn;
                    }
                }

                // This line is reached with null on both success paths: the start-or-end path and
                // the full update path.
                return sReturn;

            }
            catch (Exception Ex)
            {
                // The catch builds the same "ActivityID = n" locator used for the fetch failure.
                // Only this exception path writes to ExceptionTracing.
                sbWhereString.AppendFormat("ActivityID = {0}", ActivityID);
                //Error While Deleting the Activity
                udtALError = new ALError(ErrorCodes.o_DeleteActivity_FailedToExecuteDeleteActivityQueue, "Exception while deleting Activity", ErrorObjectType.Activity, "Entity", ErrorType.Critical, Ex, sbWhereString.ToString());
                sReturn = udtALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, sReturn);
                return sReturn;
            }
        }//End DeleteActivity

        /// <summary>
        /// Method to Update the Transition using API.  Transition ID is required while Updating the Transition.
        /// </summary>
        /// <param name="InputXML">
        /// ref document 
        /// String input XML is the document contain below given nodes and values
        /// </param>
        ///  <returns>
        /// Returns either the document or null
        /// if null then success
        /// if doc then error
        /// </returns>
        public string UpdateTransitions(ref string InputXML)
        {
            // Takes the same null-means-success convention as the other methods. On success,
            // InputXML is replaced by the executed output; on an execute failure it is set to
            // null.
            string sReturn = null;
            ALError udtALError = null;
            XmlDocument xmlDocInputXML = null;
            XmlNode xmlNodeTransition = null;
            XmlNode xmlNodeTransitionID = null;
            string sXmlPath = null;
            XmlAttribute xmlAttr = null;
            string sTransitionXML = null;
            string sOutputXML = null;
            OMInterface objOM = null;

            try
            {
                xmlDocInputXML = new XmlDocument();
                if (InputXML != null)
                {
                    xmlDocInputXML.LoadXml(InputXML);
                    // A path relative to the document matches only the root element. Input such as
                    // <ROOT><TRANSITION/></ROOT> therefore gets the "Transition node not provided"
                    // error.
                    xmlNodeTransition = xmlDocInputXML.SelectSingleNode("TRANSITION");
                    if (xmlNodeTransition != null)
                    {
                        // If the TRANSITION already has a MODIFIED attribute,
                        // XmlAttributeCollection.Append replaces it, so the node ends up with a
                        // single MODIFIED="TRUE".
                        xmlAttr = xmlDocInputXML.CreateAttribute("MODIFIED");
                        xmlAttr.InnerText = "TRUE";
                        xmlNodeTransition.Attributes.Append(xmlAttr);
                        xmlNodeTransitionID = xmlNodeTransition.SelectSingleNode("TRANSITIONID");
                        if (xmlNodeTransitionID != null)
                        {
                            // A missing TRANSITIONID element and an empty one both produce the
                            // same "Transition id not provided" error.
                            if (xmlNodeTransitionID.InnerText != null && xmlNodeTransitionID.InnerText != "")
                            {
                                // The transition ID text becomes Update's first argument.
                                sXmlPath = xmlNodeTransitionID.InnerText;
                                // InputXML is rewritten to the TRANSITION element, now carrying
                                // MODIFIED="TRUE". Later error records and the catch block report
                                // this rewritten text rather than the caller's original input.
                                InputXML = xmlNodeTransition.OuterXml;
                                // Update fills sTransitionXML, which is the payload executed next.
                                // A non-null result stops the method before anything is executed.
                                sReturn = this.Update(sXmlPath, null, "ENTITY", ref InputXML, ErrorObjectType.Transition, ref sTransitionXML);
                                if (sReturn != null)
                                {
                                    udtALError = new ALError(ErrorCodes.o_UpdateTransition_FailedToGetTransitionDetails, "Error while updating Transitions.", ErrorObjectType.Transition, "Entity", ErrorType.NonCritical, null, InputXML);
                                    sReturn = udtALError.Serialize();
                                    return sReturn;
                                }
                                // Builds <INPUTXML>{transition
                                // XML}<TRANSACTION>TRUE</TRANSACTION></INPUTXML>. AppendFormat is
                                // given no arguments, so its text, including the whitespace, is
                                // appended unchanged.
                                StringBuilder sbUpdateTransition = new StringBuilder();
                                sbUpdateTransition.Append("<INPUTXML>");
                                sbUpdateTransition.Append(sTransitionXML);
                                sbUpdateTransition.AppendFormat(@"<TRANSACTION>TRUE</TRANSACTION>
                                                                </INPUTXML>");
                                sOutputXML = sbUpdateTransition.ToString();
                                objOM = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                                // On success, the output that Execute writes back into sOutputXML
                                // is returned to the caller through InputXML.
                                sReturn = objOM.Execute(ref sOutputXML);
                                if (sReturn != null)
                                {
                                    // On an execute failure, the OM error is wrapped by
                                    // PrepareErrorXML and InputXML is cleared to null, so the
                                    // caller gets no partial output.
                                    sReturn = PrepareErrorXML(sReturn, ErrorCodes.o_UpdateSubFlowActivity_FailedToUpdateSubFlowActivity, ErrorObjectType.Activity);
                                    InputXML = null;
                                    return sReturn;
                                }
                                //Output XML
                                InputXML = sOutputXML;
                            }
                            else
                            {
                                // An empty TRANSITIONID returns this non-critical error. Nothing
                                // has been sent to Update or Execute at this point.
                                udtALError = new ALError(ErrorCodes.o_UpdateTransition_FailedToGetTransitionDetails, "Transition id not provided.", ErrorObjectType.Transition, "Entity", ErrorType.NonCritical, null, InputXML);
                                sReturn = udtALError.Serialize();
                                return sReturn;
                            }
                        }
                        else
                        {
                            udtALError = new ALError(ErrorCodes.o_UpdateTransition_FailedToGetTransitionDetails, "Transition id not provided.", ErrorObjectType.Transition, "Entity", ErrorType.NonCritical, null, InputXML);
                            sReturn = udtALError.Serialize();
                            return sReturn;
                        }
                    }
                    else
                    {
                        // This branch runs when the document root is not TRANSITION.
                        udtALError = new ALError(ErrorCodes.o_UpdateTransition_FailedToGetTransitionDetails, "Transition node not provided.", ErrorObjectType.Transition, "Entity", ErrorType.NonCritical, null, InputXML);
                        sReturn = udtALError.Serialize();
                        return sReturn;
                    }
                }
                else
                {
                    // Only a null InputXML reaches this branch. An empty string is not null, so it
                    // goes to LoadXml, which throws, and it ends as a critical error in the catch
                    // block.
                    udtALError = new ALError(ErrorCodes.o_UpdateTransition_FailedToGetTransitionDetails, "InputXML is empty.", ErrorObjectType.Transition, "Entity", ErrorType.NonCritical, null, InputXML);
                    sReturn = udtALError.Serialize();
                    return sReturn;
                }
                return sReturn;
            }
            catch (Exception Ex)
            {
                // Exceptions from LoadXml, Update or Execute all end here as critical errors and
                // are logged under the tenant name.
                udtALError = new ALError(ErrorCodes.o_UpdateTransition_FailedToGetTransitionDetails, "Exception while modifing Transition", ErrorObjectType.Transition, "Entity", ErrorType.Critical, Ex, InputXML);
                sReturn = udtALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, sReturn);
                return sReturn;
            }
        }//End Update transition

        /// <summary>
        /// Method to Delete Transition.
        /// </summary>
        /// <param name="TransitionID">
        /// Transition id to be deleted
        /// </param>
        /// <returns>
        /// Returns either the document or null
        /// if null then success
        /// if doc then error
        /// </returns>
        public string DeleteTransition(Int64 TransitionID)
        {
            // Returns null when the delete succeeds and a serialized error otherwise, the same
            // convention as DeleteActivity.
            string sReturn = null;
            OMInterface udtOM = null;
            OperationQueue udtQueue = null;
            Operation udtOperation = null;
            string sTransitionXML = null;
            StringBuilder sbWhereString = null;
            ALError udtALError = null;
            try
            {
                sbWhereString = new StringBuilder();

                // A single ENTITY/DELETE operation is queued with the decimal ID, so 15 becomes
                // "15", and the entity type name TRANSITION.
                udtQueue = new OperationQueue(false);
                udtOperation = new Operation("ENTITY", "DELETE");
                udtOperation.AddParameter("ENTITYID", TransitionID.ToString());

                udtOperation.AddParameter("ENTITYTYPENAME", "TRANSITION");
                udtQueue.AddOperation(udtOperation);
                sTransitionXML = udtQueue.Xml;

                udtOM = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);
                // A non-null Execute result is passed through PrepareErrorXML and returned as is.
                // Exceptions go to the catch block instead.
                sReturn = udtOM.Execute(ref sTransitionXML);
                if (sReturn != null)
                {
                    sReturn = PrepareErrorXML(sReturn, ErrorCodes.o_DeleteActivity_FailedToExecuteDeleteActivityQueue, ErrorObjectType.Activity);
                }

                return sReturn;
            }
            catch (Exception Ex)
            {
                // Builds a locator such as "TransitionID = 15" for the critical error, which is
                // then serialized and logged.
                sbWhereString.AppendFormat("TransitionID = {0}", TransitionID);
                //Error While Deleting the Transition
                udtALError = new ALError(ErrorCodes.o_DeleteTransition_ExceptionWhileDeletingTransition, "Exception while deleting Transition.", ErrorObjectType.Transition, "Entity", ErrorType.Critical, Ex, sbWhereString.ToString());
                sReturn = udtALError.Serialize();
                ExceptionTracing.LogError(base.TenantName, sReturn);
                return sReturn;
            }
        }
    }
}
