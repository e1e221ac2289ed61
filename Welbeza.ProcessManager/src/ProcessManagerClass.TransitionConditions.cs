/*
 * Decides whether a workflow activity described in an XPath process document may proceed, and
 * checks package definition input. CheckTRCondition first requires the source activities of the
 * activity's incoming transitions to be finished, as its JOIN or SPLIT restriction demands, then
 * passes the activity ID and the JOIN type to CheckForTransitionCondition, which combines the
 * results of each incoming transition's conditions. ValidateCondition evaluates one condition by
 * resolving a field through the process relationship and its facet type, fetching the field's
 * value with a search, and comparing it to the configured value. The other helpers read single
 * flags from an activity node, and ValidatePackageInputXML returns serialized error XML, or null,
 * for a package definition. The methods only read the navigators they are given; the base class
 * supplies the user, language and tenant used for lookups.
 */
using System;
using System.Collections;
using Welbeza.Framework;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web.Services;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;


namespace Welbeza.ProcessManager
{
    /// <summary>
    ///  ProcessManager class
    /// </summary>
    #region Class: ProcessManagerClass

    //Class used to perform activities related to Workflow management like taking input of processes,starting and stopping them,
    //Monitoring the processes,List the processes and activities,Reassign activities,Window for the user action,Check resoure permissions.
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Function:CheckActivityFinishMode

        /***********Function Header Prologue**************************
        Function Name  : CheckActivityFinishMode
        Purpose        : This Function check whether the activity finish mode is automatic or automanual.
        Input Params   : ActivityNode
        Return values  :TRUE or FALSE
        *************************Prologue Ends***********************/

        private bool CheckActivityFinishMode(XPathNavigator ActivityNode)
        {

            // Returns true only when the activity node has an
            // ACTIVITY_INFORMATION/ACTIVITYINFORMATION child with children whose FINISHMODE text
            // is AUTOMATIC or AUTOMANUAL. Every missing or empty step along that path returns
            // false rather than throwing.
            XPathNavigator NODE = null;
            XPathNavigator NODE_FINISHMODE = null;

            // The path is relative to the activity node, so ActivityNode must be positioned on the
            // activity element itself and not on the document root.
            NODE = ActivityNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION");

            //If NODE is readable and childern are there .
            if (NODE != null && NODE.HasChildren == true)
            {
                // FINISHMODE must be a direct child of ACTIVITYINFORMATION; a FINISHMODE nested
                // deeper is not found, and the result is false.
                NODE_FINISHMODE = NODE.SelectSingleNode("FINISHMODE");

                //If NODE_FINISHMODE is readable and value is there .
                if (NODE_FINISHMODE != null && NODE_FINISHMODE.Value != string.Empty)
                {

                    //IF node_finishmode value is automatic.
                    if (NODE_FINISHMODE.Value.ToUpper() == "AUTOMATIC" || NODE_FINISHMODE.Value.ToUpper() == "AUTOMANUAL")
                    {
                        // The comparison goes through ToUpper, so "automatic", "Automanual" and
                        // "AUTOMATIC" all match; any other non-empty text such as "MANUAL" falls
                        // through to false.
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        #endregion CheckActivityFinishMode

        #region Function:CheckTRCondition

        /***********Function Header Prologue**************************
        Function Name  : CheckTRCondition
        Purpose        : This Function check whether the acivities transition restriction is met 
        Input Params   : ActivityNode,Root_InputProcessDoc
        Return values  : Returns boolean
        *************************Prologue Ends***********************/

        private bool CheckTRCondition(XPathNavigator ActivityNode, XPathNavigator Root_InputProcessDoc)
        {
            // Decides whether an activity may start by checking the finish state of the activities
            // on its incoming transitions, then, if that passes, the conditions on those
            // transitions. Restrictions of type JOIN with OR need any one finished source, JOIN
            // with AND and SPLIT need every source finished, and an activity with no restriction
            // node uses the all-sources rule too. A source that is itself a start or end activity
            // always counts as satisfied.
            XPathNavigator node = null;
            XPathNavigator node_transition = null;
            XPathNavigator node_transition_from = null;
            XPathNavigator node_trans_res = null;
            XPathNodeIterator iter_transition = null;
            XPathNodeIterator iter_trans_res = null;
            string TR_type_name = null;
            string TR_type = null;
            string Activity_ID = null;
            string ActivityStatus = null;
            // Starts false and is only set inside the loops over incoming transitions, so an
            // activity that no TRANSITION points to returns false here without the transition
            // conditions being checked.
            bool isTRConditionMet = false;
            bool checkforExpressionCondition = false;

            // ACTIVITYID must be present; its text is what the incoming transitions are matched
            // against in every branch below.
            Activity_ID = ActivityNode.SelectSingleNode("ACTIVITYID").Value;

            // Restrictions sit under the activity node itself; when this node is missing or has no
            // children, the else branch further down applies the all-sources rule.
            node = ActivityNode.SelectSingleNode("TRANSITIONRESTRICTIONSFORACTIVITY");

            if (node != null && node.HasChildren == true)
            {
                iter_trans_res = node.Select("TRANSITIONRESTRICTION");

                // Restrictions are processed in order and the flag is not reset between them, so
                // with several restrictions the last one that assigns it decides. For example, an
                // AND join that fails followed by an OR join whose first source is completed ends
                // with true, since the OR branch only ever sets true.
                while (iter_trans_res.MoveNext())
                {
                    node_trans_res = iter_trans_res.Current;

                    TR_type_name = node_trans_res.SelectSingleNode("TRANSITIONRESTRICTIONTYPENAME").Value;

                    // Type names other than JOIN and SPLIT leave the flag and TR_type untouched,
                    // so such a restriction has no effect on the outcome.
                    if (TR_type_name.ToUpper() == "JOIN")
                    {
                        // TR_type outlives the loop and later decides whether
                        // CheckForTransitionCondition treats the join as OR; with several JOIN
                        // restrictions the last one read wins.
                        TR_type = node_trans_res.SelectSingleNode("TRANSITIONRESTRICTIONTYPE").Value;

                        // The descendant axis returns the first PROCESS_TRANSITION anywhere under
                        // the root; any later PROCESS_TRANSITION elements are never consulted.
                        node_transition = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");

                        if (node_transition != null && node_transition.HasChildren == true)
                        {
                            // Selects the incoming transitions: those whose target activity
                            // carries this activity's ID. The source activity data, including its
                            // STATUS, is read from inside each transition element.
                            iter_transition = node_transition.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + Activity_ID + "']");

                            if (iter_transition.Count > 0)
                            {
                                // OR join: the flag only ever moves to true. Sources A RUNNING and
                                // B CANCELLED give false after A and true after B; sources that
                                // are all RUNNING leave it false. A type other than OR or AND
                                // leaves the flag unchanged.
                                if (TR_type.ToUpper() == "OR")
                                {
                                    while (iter_transition.MoveNext())
                                    {
                                        node_transition = iter_transition.Current;

                                        // Each transition must carry FROMACTIVITY/ACTIVITY with
                                        // STARTACTIVITY, ENDACTIVITY and, for other sources,
                                        // STATUS children; the code reads their values without
                                        // null checks.
                                        node_transition_from = node_transition.SelectSingleNode("FROMACTIVITY/ACTIVITY");

                                        //The TR Fails only if the FromActivity is not a Start or End Activity
                                        if (node_transition_from.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE" &&
                                                node_transition_from.SelectSingleNode("ENDACTIVITY").Value.ToUpper() != "TRUE")
                                        {
                                            // Only COMPLETED and CANCELLED, compared without case,
                                            // count as finished; any other status, such as
                                            // RUNNING, leaves the OR flag as it was.
                                            ActivityStatus = node_transition_from.SelectSingleNode("STATUS").Value;

                                            if (ActivityStatus.ToUpper() == "COMPLETED" ||
                                                        ActivityStatus.ToUpper() == "CANCELLED")
                                            {
                                                isTRConditionMet = true;
                                            }
                                        }
                                        else
                                        {
                                            // A start or end activity as source satisfies the join
                                            // regardless of its STATUS.
                                            isTRConditionMet = true;
                                        }
                                    }
                                }
                                else if (TR_type.ToUpper() == "AND")
                                {
                                    // AND join: every ordinary source must be finished. Sources A
                                    // COMPLETED then B RUNNING give true after A, then false at B
                                    // and the loop stops.
                                    while (iter_transition.MoveNext())
                                    {
                                        node_transition = iter_transition.Current;

                                        node_transition_from = node_transition.SelectSingleNode("FROMACTIVITY/ACTIVITY");

                                        //The TR Fails only if the FromActivity is not a Start or End Activity
                                        if (node_transition_from.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE" &&
                                                node_transition_from.SelectSingleNode("ENDACTIVITY").Value.ToUpper() != "TRUE")
                                        {
                                            ActivityStatus = node_transition_from.SelectSingleNode("STATUS").Value;

                                            if (ActivityStatus.ToUpper() == "COMPLETED" ||
                                                        ActivityStatus.ToUpper() == "CANCELLED")
                                            {
                                                isTRConditionMet = true;
                                            }
                                            else
                                            {
                                                isTRConditionMet = false;
                                                // Breaking here matters: without it a later finished
                                                // source would set the flag back to true and hide
                                                // the unfinished one.
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            isTRConditionMet = true;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else if (TR_type_name.ToUpper() == "SPLIT")
                    {
                        // SPLIT applies the same every-source rule as an AND join but never sets
                        // TR_type, so unless a JOIN restriction was also read, the later condition
                        // check runs in non-OR mode.
                        node_transition = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");
                        if (node_transition != null && node_transition.HasChildren == true)
                        {
                            // Same incoming-transition selection as the JOIN branch, matched on
                            // the target activity's ID.
                            iter_transition = node_transition.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + Activity_ID + "']");
                            if (iter_transition.Count > 0)
                            {
                                while (iter_transition.MoveNext())
                                {
                                    node_transition = iter_transition.Current;

                                    node_transition_from = node_transition.SelectSingleNode("FROMACTIVITY/ACTIVITY");

                                    //The TR Fails only if the FromActivity is not a Start or End Activity
                                    if (node_transition_from.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE" &&
                                            node_transition_from.SelectSingleNode("ENDACTIVITY").Value.ToUpper() != "TRUE")
                                    {
                                        ActivityStatus = node_transition_from.SelectSingleNode("STATUS").Value;

                                        if (ActivityStatus.ToUpper() == "COMPLETED" ||
                                                    ActivityStatus.ToUpper() == "CANCELLED")
                                        {
                                            // A finished source keeps the flag true so far; an
                                            // unfinished one below ends the loop with false.
                                            isTRConditionMet = true;
                                        }
                                        else
                                        {
                                            isTRConditionMet = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        isTRConditionMet = true;
                                    }
                                }
                            }
                        }

                    }
                }

            }

            //NO TRs defined if no transition node found
            else
            {
                // With no restrictions defined, the activity behaves like an AND join over all its
                // incoming transitions.
                node_transition = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");

                if (node_transition != null && node_transition.HasChildren == true)
                {

                    // An activity with no matching transitions leaves the flag false, so the
                    // method returns false.
                    iter_transition = node_transition.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + Activity_ID + "']");

                    if (iter_transition.Count > 0)
                    {
                        while (iter_transition.MoveNext())
                        {
                            node_transition = iter_transition.Current;

                            node_transition_from = node_transition.SelectSingleNode("FROMACTIVITY/ACTIVITY");

                            //The TR Fails only if the FromActivity is not a Start or End Activity
                            if (node_transition_from.SelectSingleNode("STARTACTIVITY").Value.ToUpper() != "TRUE" &&
                                    node_transition_from.SelectSingleNode("ENDACTIVITY").Value.ToUpper() != "TRUE")
                            {
                                ActivityStatus = node_transition_from.SelectSingleNode("STATUS").Value;

                                if (ActivityStatus.ToUpper() == "COMPLETED" ||
                                            ActivityStatus.ToUpper() == "CANCELLED")
                                {
                                    isTRConditionMet = true;
                                }
                                else
                                {
                                    isTRConditionMet = false;
                                    // Stops at the first unfinished ordinary source so that later
                                    // finished sources cannot overwrite the false result.
                                    break;
                                }
                            }
                            else
                            {
                                isTRConditionMet = true;
                            }
                        }
                    }
                }
            }

            // Transition conditions are evaluated only after the source-status check passes, so
            // their lookups are skipped for activities that are not ready.
            if (isTRConditionMet == true)
            {
                // IsOrJoin is true only when the last JOIN restriction read had type OR; SPLIT
                // restrictions and activities without restrictions pass false, so every incoming
                // transition's conditions must then pass.
                checkforExpressionCondition = CheckForTransitionCondition(Activity_ID, Root_InputProcessDoc, TR_type != null && TR_type.ToUpper() == "OR");

                if (checkforExpressionCondition == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        #endregion CheckTRCondition

        #region Function:CheckForTransitionCondition

        /***********Function Header Prologue**************************
        Function Name  : CheckForTransitionCondition
        Purpose        : This Function evaluate activities transition condition  
        Input Params   : ActivityID,Root_InputProcessDoc
        Return values  : Returns boolean
        *************************Prologue Ends***********************/

        private bool CheckForTransitionCondition(string ActivityID, XPathNavigator Root_InputProcessDoc, bool IsOrJoin)
        {
            // Evaluates the conditions on each incoming transition of the activity and combines
            // the transitions: with IsOrJoin false the first transition whose conditions fail ends
            // the check with false, with IsOrJoin true the first that passes ends it with true,
            // and otherwise the last transition's result is returned. For example, an AND join
            // with transitions passing, failing and passing stops at the second and returns false.
            string expType = null;
            // seq and both hashtables are reset for each transition with more than one condition,
            // so numbering and keys start afresh on every transition.
            int total_condition_cnt = 0, seq = 0;
            // Starts false, so an activity with no incoming transitions, or no PROCESS_TRANSITION
            // node, returns false. The value also carries over from one transition to the next
            // when a transition adds nothing to it.
            bool isExpresionConditionMet = false;

            Hashtable expression_type = null;
            Hashtable sequence_expCheck = null;

            XPathNavigator node_transition = null;
            XPathNavigator node_exp_condition = null;
            XPathNavigator node_cond = null;
            XPathNavigator node1 = null;

            XPathNodeIterator iter_transition = null;
            XPathNodeIterator cond_iter = null;

            // Both tables are keyed by the boxed int sequence number: one holds each condition's
            // result, the other the EXPRESSIONTYPE that links it to the following condition.
            expression_type = new Hashtable();
            sequence_expCheck = new Hashtable();

            // As in CheckTRCondition, only the first PROCESS_TRANSITION under the root is
            // searched.
            node_transition = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_TRANSITION");

            if (node_transition != null && node_transition.HasChildren == true)
            {

                iter_transition = node_transition.Select("TRANSITION[TOACTIVITY/ACTIVITY/ACTIVITYID = '" + ActivityID + "']");

                if (iter_transition.Count > 0)
                {
                    while (iter_transition.MoveNext())
                    {
                        node_transition = iter_transition.Current;

                        // TRANSITION_CONDITION is optional; the else branch below handles
                        // transitions that lack it or have it empty.
                        node_exp_condition = node_transition.SelectSingleNode("TRANSITION_CONDITION");

                        if (node_exp_condition != null && node_exp_condition.HasChildren == true)
                        {
                            cond_iter = node_exp_condition.Select("CONDITION");
                            // More than one CONDITION takes the sequence-combining path; one, or
                            // none, takes the simpler all-must-pass loop after it.
                            int countExp = cond_iter.Count;
                            if (countExp > 1)
                            {
                                total_condition_cnt = cond_iter.Count;
                                seq = 0;
                                sequence_expCheck.Clear();
                                expression_type.Clear();

                                while (cond_iter.MoveNext())
                                {
                                    node_cond = cond_iter.Current;

                                    // Every condition is evaluated before combining, with no
                                    // short-circuit, so each one's lookups run even when the
                                    // outcome is already settled.
                                    isExpresionConditionMet = ValidateCondition(ActivityID, node_cond, Root_InputProcessDoc);



                                    // Numbering: an explicit SEQUENCENUMBER is used as is, and a
                                    // missing one is the previous number plus one. Conditions with
                                    // numbers 1, missing and 5 are keyed 1, 2 and 5; with no
                                    // numbers at all they are keyed 1, 2, 3.
                                    node1 = node_cond.SelectSingleNode("SEQUENCENUMBER");
                                    if (node1 != null && node1.Value != string.Empty)
                                    {
                                        seq = Convert.ToInt32(node1.Value);
                                    }
                                    else
                                    {
                                        seq = seq + 1;
                                    }

                                    // Hashtable.Add throws ArgumentException on a repeated key, so
                                    // two conditions sharing a sequence number, or an explicit 2
                                    // followed by an unnumbered condition and then an explicit 3,
                                    // raise an exception out of this method.
                                    sequence_expCheck.Add(seq, isExpresionConditionMet);

                                    // A condition's EXPRESSIONTYPE is the operator joining it to
                                    // the next condition in sequence; the last condition's type is
                                    // never used.
                                    node1 = node_cond.SelectSingleNode("EXPRESSIONTYPE");

                                    if (node1 != null && node1.Value != string.Empty)
                                    {
                                        expType = node1.Value;
                                    }
                                    else
                                    {
                                        // "None" is not AND or OR, so it leaves the running result
                                        // unchanged wherever it is consulted.
                                        expType = "None";
                                    }

                                    expression_type.Add(seq, expType);

                                }


                                // The first pair, keys 1 and 2, is combined with the operator
                                // stored at key 1. Numbering must therefore include 1 and 2: with
                                // no key 1 the indexer returns null and ToString throws, and with
                                // no key 2 the second lookup does the same once it is reached.
                                switch (expression_type[1].ToString().ToUpper())
                                {
                                    case "AND":
                                        // Results are stored as bool, so ToString yields "True" or
                                        // "False" and the uppercase comparison with "TRUE" decides
                                        // the test.
                                        if (sequence_expCheck[1].ToString().ToUpper() == "TRUE" &&
                                            sequence_expCheck[2].ToString().ToUpper() == "TRUE")
                                        {
                                            isExpresionConditionMet = true;
                                        }
                                        else
                                        {
                                            isExpresionConditionMet = false;
                                        }
                                        break;
                                    case "OR":
                                        if (sequence_expCheck[1].ToString().ToUpper() == "TRUE" ||
                                            sequence_expCheck[2].ToString().ToUpper() == "TRUE")
                                        {
                                            isExpresionConditionMet = true;
                                        }
                                        else
                                        {
                                            isExpresionConditionMet = false;
                                        }
                                        break;
                                    // With neither AND nor OR at key 1, the running result stays
                                    // as the result of whichever condition was evaluated last.
                                    default:
                                        break;
                                }
                                // Folds the remaining conditions left to right with no precedence:
                                // results T, F, F with types OR, AND give (T OR F) = T, then T AND
                                // F = F. Only keys up to the number of conditions are reached, so
                                // with three conditions keyed 1, 2 and 5, key 5 is never combined.
                                for (int j = 2; j < total_condition_cnt; j++)
                                {
                                    // A step is skipped when key j or j+1 is missing, so a gap in
                                    // numbering silently drops that link and the result carries
                                    // forward unchanged.
                                    if (expression_type.Contains(j) == true && expression_type.Contains((j + 1)) == true)
                                    {
                                        expType = expression_type[j].ToString();
                                        switch (expType.ToUpper())
                                        {
                                            case "AND":
                                                if (isExpresionConditionMet == true &&
                                                    sequence_expCheck[(j + 1)].ToString().ToUpper() == "TRUE")
                                                {
                                                    isExpresionConditionMet = true;
                                                }
                                                else
                                                {
                                                    isExpresionConditionMet = false;
                                                }
                                                // continue here only moves on to the next j; the
                                                // switch has no other work after each case.
                                                continue;
                                            case "OR":
                                                if (isExpresionConditionMet == true ||
                                                    sequence_expCheck[(j + 1)].ToString().ToUpper() == "TRUE")
                                                {
                                                    isExpresionConditionMet = true;
                                                }
                                                else
                                                {
                                                    isExpresionConditionMet = false;
                                                }
                                                continue;
                                            // Any type other than AND or OR at position j leaves
                                            // the running result as it was and moves on.
                                            default:
                                                continue;
                                        }
                                    }
                                }
                                // A failed transition ends the check, or a passing one for an OR
                                // join. Otherwise this skips the single-condition loop for this
                                // transition. The iterator is already exhausted, so that loop
                                // would do nothing anyway.
                                if (isExpresionConditionMet == IsOrJoin)
                                {
                                    break;
                                }
                                continue;
                            }
                            // Single-condition path: conditions must all pass, and the loop stops
                            // at the first that fails. With zero CONDITION elements the loop does
                            // not run and the previous value is kept.
                            while (cond_iter.MoveNext())
                            {
                                node_cond = cond_iter.Current;
                                isExpresionConditionMet = ValidateCondition(ActivityID, node_cond, Root_InputProcessDoc);
                                if (isExpresionConditionMet == false)
                                {

                                    isExpresionConditionMet = false;
                                    break;
                                }

                            }
                            // The countExp guard keeps a TRANSITION_CONDITION without CONDITION
                            // elements from ending the check; such a transition just carries
                            // forward the result of the transition before it, or the initial
                            // false.
                            if (countExp > 0 && isExpresionConditionMet == IsOrJoin)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A transition without conditions always passes. Transitions are
                            // checked in turn, and the first one whose conditions fail ends the
                            // check with false; for an OR join the first one that passes ends it
                            // with true.
                            isExpresionConditionMet = true;
                            if (IsOrJoin)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Returns the result of the transition that ended the loop, or of the last transition
            // examined.
            return isExpresionConditionMet;
        }
        #endregion CheckForTransitionCondition

        #region Function:ValidateCondition

        /***********Function Header Prologue**************************
        Function Name  : ValidateCondition
        Purpose        : This Function Validates Given Condition  
        Input Params   : ActivityID,Condition,Root_InputProcessDoc
        Return values  : Returns boolean
        *************************Prologue Ends***********************/
        private bool ValidateCondition(string ActivityID, XPathNavigator Condition, XPathNavigator Root_InputProcessDoc)
        {
            // Evaluates one CONDITION: true only when the process record's current value for the
            // condition's field meets the operator against CONDITIONVALUE. Any missing piece along
            // the lookup chain, or any lookup whose response is not null, leaves the result false
            // rather than reporting an error.
            string Sch_ID = null;
            string RelName = null;

            string Fld_Name = null;
            string Opr = null;
            string Value = null;
            string conditionResponse = null;
            string propValue = null;
            string actualValue = null;
            string typeValue = null;
            string[] exp_value;
            string[] data_type;
            string DataType = null;
            string InputXMLforWorkflowSearch = null;

            bool isFound = false;

            StringBuilder xpathExpression = null;
            StringReader stremReader;
            XPathDocument getPropCollDoc;
            XPathDocument typeDoc;
            XPathDocument WFProcSearchDoc;
            XPathNavigator NODE;
            XPathNavigator NODE_PROCESSINFORMATION;
            XPathNavigator node1;
            XPathNavigator NODE_STRING_CONDITION;
            XPathNavigator NODE_RDFRELATIONSHIPNAME;

            Welbeza.Framework.OMInterface omInterFace = null;

            xpathExpression = new StringBuilder();
            // The lookup interface is built from the base class's user, language and tenant, so
            // every lookup below runs under that identity.
            omInterFace = new OMInterface(base.UserID, base.CurrentLanguage, base.TenantName);

            // Without a non-empty SCHEMAID the condition is never evaluated and the method returns
            // false.
            NODE_STRING_CONDITION = Condition.SelectSingleNode("SCHEMAID");

            //If NODE_STRING_CONDITION is not empty.
            if (NODE_STRING_CONDITION != null && NODE_STRING_CONDITION.Value != string.Empty)
            {
                Sch_ID = NODE_STRING_CONDITION.Value;

                // Once SCHEMAID is present, OPERATOR and CONDITIONVALUE must be present as well;
                // their values are read without null checks.
                Opr = Condition.SelectSingleNode("OPERATOR").Value;
                Value = Condition.SelectSingleNode("CONDITIONVALUE").Value;
            }


            if (Sch_ID != null)
            {

                // The relationship name comes from the process document's PROCESS_INFORMATION, so
                // every condition on a process is resolved through the same relationship.
                NODE_PROCESSINFORMATION = Root_InputProcessDoc.SelectSingleNode("descendant::PROCESS_INFORMATION");

                if (NODE_PROCESSINFORMATION != null && NODE_PROCESSINFORMATION.HasChildren == true)
                {
                    NODE_RDFRELATIONSHIPNAME = NODE_PROCESSINFORMATION.SelectSingleNode("RDFRELATIONSHIPNAME");

                    if (NODE_RDFRELATIONSHIPNAME != null && NODE_RDFRELATIONSHIPNAME.Value != string.Empty)
                    {
                        RelName = NODE_RDFRELATIONSHIPNAME.Value;

                        // The code treats a null response as success and then parses the
                        // relationship XML returned in propValue; any other response skips
                        // evaluation and leaves the result false.
                        conditionResponse = GetTypeDetails("RELATION", "READRELATIONSHIPBYNAME", "RELATIONSHIPNAME", RelName, out propValue);

                        if (conditionResponse == null)
                        {
                            stremReader = new StringReader(propValue);

                            getPropCollDoc = new XPathDocument(stremReader);

                            XPathNavigator RelnNode = getPropCollDoc.CreateNavigator();

                            XPathNavigator NODE_FACETTYPE = RelnNode.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPE");

                            // The container type ID is the value that drives the facet type lookup
                            // below.
                            XPathNavigator NODE_FacetTypeId = RelnNode.SelectSingleNode("RELATIONSHIPTYPE/CONTAINERTYPEID");

                            //Get The Containees Facettype
                            XPathNavigator containeesFacetId = RelnNode.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPE");

                            //Get The Containees FacettypeId
                            XPathNavigator containeesFacetTypeId = RelnNode.SelectSingleNode("RELATIONSHIPTYPE/CONTAINSTYPEID");


                            //If NODE_FacetTypeId is not empty.
                            if (NODE_FacetTypeId != null && NODE_FacetTypeId.Value != string.Empty)
                            {
                                // Reads the facet type by ID; as before, only a null response lets
                                // the returned field collection be parsed.
                                conditionResponse = GetTypeDetails("FACETTYPE", "READBYID", "FACETTYPEID", NODE_FacetTypeId.Value, out typeValue);

                                if (conditionResponse == null)
                                {
                                    stremReader = new StringReader(typeValue);
                                    typeDoc = new XPathDocument(stremReader);

                                    XPathNavigator Facettypenode = typeDoc.CreateNavigator();

                                    // Sch_ID goes into the predicate without quotes, so for a
                                    // numeric ID XPath 1.0 compares SCHEMAID text as a number: an
                                    // ID of 12 matches text "12" and also "012".
                                    node1 = Facettypenode.SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD[SCHEMAID/text() = " + Sch_ID + "]");

                                    if (node1 != null)
                                    {
                                        // FIELDNAME names the element to look for in the search
                                        // result and FIELDTYPE picks the comparison rules below.
                                        Fld_Name = node1.SelectSingleNode("FIELDNAME").Value;
                                        DataType = node1.SelectSingleNode("FIELDTYPE").Value;
                                        // WORKFLOWPROCESSID is read as a direct child of the root
                                        // navigator, not as a descendant, so the navigator must
                                        // sit on the process element.
                                        string WorkflowProcessID = Root_InputProcessDoc.SelectSingleNode("WORKFLOWPROCESSID").Value;

                                        StringBuilder inputXML = new StringBuilder();
                                        // The search asks for the workflow process, related
                                        // through RelName, whose WORKFLOWPROCESSID equals this
                                        // process's ID, with authorization checks turned off; {0}
                                        // and {1} are replaced by the relationship name and the
                                        // process ID.
                                        inputXML.AppendFormat(@"<SEARCH>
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
		                                                                        </SELECTLIST>
		                                                                        <RELATIONSHIP NAME='{0}'/>
		                                                                        <FILTERLIST>
			                                                                        <FILTER>
				                                                                        <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
				                                                                        <OPERATOR>EQUALTO</OPERATOR>
				                                                                        <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
				                                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                                                        <FILTERID>1</FILTERID>
			                                                                        </FILTER>
		                                                                        </FILTERLIST>
	                                                                        </TARGETENTITY>
                                                                        </SEARCH>", RelName, WorkflowProcessID);

                                        // A null response again means success, and the result XML
                                        // is written to InputXMLforWorkflowSearch through the ref
                                        // argument.
                                        conditionResponse = omInterFace.GetHierarchialData(inputXML.ToString(), ref InputXMLforWorkflowSearch);

                                        if (conditionResponse == null)
                                        {
                                            stremReader = new StringReader(InputXMLforWorkflowSearch);
                                            WFProcSearchDoc = new XPathDocument(stremReader);
                                            NODE = WFProcSearchDoc.CreateNavigator();


                                            // The descendant axis finds the first element with the
                                            // field's name anywhere in the result, whatever its
                                            // depth.
                                            xpathExpression.AppendFormat("descendant::{0}", Fld_Name);

                                            //All Set, Time to find the Node
                                            node1 = NODE.SelectSingleNode(xpathExpression.ToString());

                                            // A missing or empty field value makes the condition
                                            // fail regardless of operator, including NOT_EQUAL_TO.
                                            if (node1 != null && node1.Value != string.Empty)
                                            {
                                                actualValue = node1.Value;

                                                // The operator is uppercased, so its case does not
                                                // matter, but spelling must match exactly, for
                                                // example GRETAR_THAN. An operator not listed leaves
                                                // the result false, as does a listed operator with
                                                // an unsupported data type.
                                                switch (Opr.ToUpper())
                                                {
                                                    case "EQUAL_TO":
                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                // Convert.ToInt32 throws FormatException or
                                                                // OverflowException on text that is not an int, such
                                                                // as "12.5"; such exceptions are not caught here and
                                                                // leave this method.
                                                                if (Convert.ToInt32(actualValue) == Convert.ToInt32(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "FLOAT":
                                                                // Both values are parsed with the current culture
                                                                // and compared exactly, so "0.1" equals "0.10" but a
                                                                // value differing only by rounding does not match.
                                                                if (Convert.ToDouble(actualValue) == Convert.ToDouble(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "DATETIME":
                                                                // Date text is parsed with the current culture, so
                                                                // the same string can give different dates on
                                                                // servers with different regional settings.
                                                                if (Convert.ToDateTime(actualValue) == Convert.ToDateTime(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "STRING":
                                                                // String equality is ordinal and case-sensitive:
                                                                // "Open" does not equal "OPEN".
                                                                if (actualValue.Equals(Value))
                                                                {
                                                                    isFound = true;

                                                                }
                                                                break;

                                                            case "BOOLEAN":
                                                                // Convert.ToBoolean accepts "True" and "False" in
                                                                // any case and throws FormatException on "1" or
                                                                // "yes".
                                                                if (Convert.ToBoolean(actualValue) == Convert.ToBoolean(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;
                                                            default:

                                                                break;
                                                        }
                                                        break;
                                                    // Not-equal succeeds for the same data types as
                                                    // EQUAL_TO, with each comparison simply negated.
                                                    case "NOT_EQUAL_TO":
                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(actualValue) != Convert.ToInt32(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "FLOAT":
                                                                if (Convert.ToDouble(actualValue) != Convert.ToDouble(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(actualValue) != Convert.ToDateTime(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "STRING":
                                                                // Ordinal and case-sensitive, so "Open" and "OPEN"
                                                                // count as not equal.
                                                                if (!actualValue.Equals(Value))
                                                                {
                                                                    isFound = true;

                                                                }
                                                                break;

                                                            case "BOOLEAN":
                                                                if (Convert.ToBoolean(actualValue) != Convert.ToBoolean(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;
                                                            default:

                                                                break;
                                                        }

                                                        break;

                                                    // The ordering operators support only INTEGER, FLOAT
                                                    // and DATETIME; a STRING or BOOLEAN field falls to
                                                    // the default case and the condition is false.
                                                    case "LESS_THAN":
                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                // The field's current value is on the left: with
                                                                // actual 3 and configured 5, 3 < 5 gives true.
                                                                if (Convert.ToInt32(actualValue) < Convert.ToInt32(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "FLOAT":
                                                                if (Convert.ToDouble(actualValue) < Convert.ToDouble(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(actualValue) < Convert.ToDateTime(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            default:

                                                                break;
                                                        }
                                                        break;
                                                    // True when the field's current value is strictly
                                                    // larger than CONDITIONVALUE; equal values give
                                                    // false.
                                                    case "GRETAR_THAN":
                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(actualValue) > Convert.ToInt32(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "FLOAT":
                                                                if (Convert.ToDouble(actualValue) > Convert.ToDouble(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(actualValue) > Convert.ToDateTime(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            default:

                                                                break;
                                                        }
                                                        break;
                                                    // Inclusive form of LESS_THAN: actual 5 against
                                                    // configured 5 gives true.
                                                    case "LESS_THAN_EQUAL_TO":
                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(actualValue) <= Convert.ToInt32(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "FLOAT":
                                                                if (Convert.ToDouble(actualValue) <= Convert.ToDouble(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(actualValue) <= Convert.ToDateTime(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            default:

                                                                break;
                                                        }
                                                        break;
                                                    // Inclusive form of GRETAR_THAN: actual 5 against
                                                    // configured 5 gives true.
                                                    case "GRETAR_THAN_EQUAL_TO":
                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                if (Convert.ToInt32(actualValue) >= Convert.ToInt32(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "FLOAT":
                                                                if (Convert.ToDouble(actualValue) >= Convert.ToDouble(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;
                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(actualValue) >= Convert.ToDateTime(Value))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            default:

                                                                break;
                                                        }
                                                        break;
                                                    case "BETWEEN":
                                                        // CONDITIONVALUE holds both bounds separated by
                                                        // $AND$: "10$AND$20" splits into "10" and "20". At
                                                        // most two parts are produced, and empty parts are
                                                        // dropped.
                                                        exp_value = Value.Split(data_type = new string[] { "$AND$" }, 2, StringSplitOptions.RemoveEmptyEntries);

                                                        // Both bounds are required: a value without the
                                                        // separator, such as "10", yields one part and
                                                        // reading the second throws
                                                        // IndexOutOfRangeException.
                                                        string expFromVal = exp_value[0];
                                                        string expToVal = exp_value[1];

                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "INTEGER":
                                                                // Both bounds are inclusive: with 10 and 20, actual
                                                                // values 10, 15 and 20 pass and 21 fails. Bounds
                                                                // given high first, such as "20$AND$10", never
                                                                // match.
                                                                if (Convert.ToInt32(actualValue) >= Convert.ToInt32(expFromVal) &&
                                                                    Convert.ToInt32(actualValue) <= Convert.ToInt32(expToVal))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "FLOAT":
                                                                if (Convert.ToDouble(actualValue) >= Convert.ToDouble(expFromVal) &&
                                                                    Convert.ToDouble(actualValue) <= Convert.ToDouble(expToVal))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            case "DATETIME":
                                                                if (Convert.ToDateTime(actualValue) >= Convert.ToDateTime(expFromVal) &&
                                                                    Convert.ToDateTime(actualValue) <= Convert.ToDateTime(expToVal))
                                                                {
                                                                    isFound = true;
                                                                }

                                                                break;

                                                            default:

                                                                break;
                                                        }

                                                        break;
                                                    // LIKE applies exact ordinal equality on strings,
                                                    // with no wildcard handling, so it behaves as
                                                    // EQUAL_TO for STRING fields.
                                                    case "LIKE":
                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "STRING":
                                                                if (actualValue.Equals(Value))
                                                                {
                                                                    isFound = true;

                                                                }
                                                                break;

                                                            default:

                                                                break;
                                                        }
                                                        break;
                                                    case "CONTAINS":
                                                        //If data types are equals then go ahead and validate the values equals to or not 
                                                        switch (DataType.ToUpper())
                                                        {
                                                            case "STRING":
                                                                // Ordinal, case-sensitive substring test; an empty
                                                                // CONDITIONVALUE is contained in every string, so
                                                                // the condition then passes.
                                                                if (actualValue.Contains(Value))
                                                                {
                                                                    isFound = true;

                                                                }
                                                                break;

                                                            default:

                                                                break;
                                                        }
                                                        break;
                                                }
                                            }

                                        }
                                    }

                                }


                            }

                        }


                    }
                }
            }


            // Still false unless one operator and data type pair above matched.
            return isFound;
        }
        #endregion

        #region Function:CheckStarActivity

        /***********Function Header Prologue**************************
        Function Name  : CheckStarActivity
        Purpose        : Check whether he activity is start activity or not
        Input Params   : ActivityNode
        *************************Prologue Ends***********************/
        private bool CheckStarActivity(XPathNavigator ActivityNode)
        {

            // True only when the activity's STARTACTIVITY child reads TRUE in any case; a missing
            // node, empty text or any other value gives false.
            XPathNavigator NODE = null;
            NODE = ActivityNode.SelectSingleNode("STARTACTIVITY");

            if (NODE != null && !string.IsNullOrEmpty(NODE.Value))
            {
                if (NODE.Value.ToUpper() == "TRUE")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        #endregion CheckStarActivity

        #region Function:CheckWhetherSubflowActivity

        /***********Function Header Prologue**************************
        Function Name  : CheckWhetherSubflowActivity
        Purpose        : Check whether activity is a subflow activity
        Input Params   : ActivityNode
        ouput Params   : syb process ID,subprocess status
        *************************Prologue Ends***********************/
        private bool CheckWhetherSubflowActivity(XPathNavigator ActivityNode, out string SubFlowProcessID, out string SubFlowProcessStatus)
        {
            // Reports whether the activity runs a subflow and, if so, returns that subflow's
            // process ID and status. Every path that returns false sets both out values to null,
            // as C# requires out parameters to be assigned before returning.
            XPathNavigator NODE = null;
            XPathNavigator NODE_SUBFLOW = null;
            string IMPLEMENTATIONTYPE = null;
            NODE = ActivityNode.SelectSingleNode("IMPLEMENTATIONTYPE");
            if (NODE != null && !string.IsNullOrEmpty(NODE.Value))
            {
                IMPLEMENTATIONTYPE = NODE.Value;
                // IMPLEMENTATIONTYPE is compared without case, so "Subflow" also qualifies.
                if (IMPLEMENTATIONTYPE.ToUpper() == "SUBFLOW")
                {
                    NODE_SUBFLOW = ActivityNode.SelectSingleNode("SUBFLOWACTIVITY/WORKFLOWPROCESS");
                    // A subflow type without a populated SUBFLOWACTIVITY/WORKFLOWPROCESS node
                    // still returns false, so callers cannot tell it from an ordinary activity.
                    if (NODE_SUBFLOW != null && NODE_SUBFLOW.HasChildren == true)
                    {
                        // Both WORKFLOWPROCESSID and STATUS must exist under the subflow process
                        // node; their values are read without null checks.
                        SubFlowProcessID = NODE_SUBFLOW.SelectSingleNode("WORKFLOWPROCESSID").Value;
                        SubFlowProcessStatus = NODE_SUBFLOW.SelectSingleNode("STATUS").Value;
                        return true;
                    }
                    else
                    {
                        SubFlowProcessID = null;
                        SubFlowProcessStatus = null;
                        return false;
                    }
                }
                else
                {
                    SubFlowProcessID = null;
                    SubFlowProcessStatus = null;
                    return false;
                }

            }
            else
            {
                SubFlowProcessID = null;
                SubFlowProcessStatus = null;
                return false;
            }
        }
        #endregion

        #region Function:ValidatePackageInputXML

        /***********Function Header Prologue**************************
        Function Name  : ValidatePackageInputXML
        Purpose        : This Function checks whether the given InputXML is well formed or not
        Input Params   : InputXML
        Return values  : null/StatusXml
        *************************Prologue Ends***********************/

        private string ValidatePackageInputXML(string InputXML)
        {
            // Checks a package definition and returns serialized ALError XML, or null when every
            // check passes. Checks run in a fixed order and each failure overwrites StatusXml, so
            // only the last failure found is reported: an empty ID together with a missing
            // XPDLFILE node returns the XPDLFile error alone.
            string StatusXml = null;
            XmlDocument xDoc = null;
            XmlNode pkgdefNode = null;
            XmlNode pkgNameNode = null;
            XmlNode pkgFileNode = null;
            XmlNode pkgIDNode = null;
            string pkgName = null;
            string pkgId = null;
            ALError alError = null;
            bool exists = false;

            xDoc = new XmlDocument();
            // With no resolver, external resources referenced by the input, such as a DTD, are not
            // fetched while loading.
            xDoc.XmlResolver = null;

            // Malformed XML makes LoadXml throw XmlException; it is not caught here, so the caller
            // receives the exception rather than error XML.
            xDoc.LoadXml(InputXML);
            // Selected relative to the document, so PACKAGEDEFINITION must be the root element;
            // the same element nested deeper is not found.
            pkgdefNode = xDoc.SelectSingleNode("PACKAGEDEFINITION");

            if (pkgdefNode == null)
            {
                alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "Package definition node not found.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                StatusXml = alError.Serialize();
            }
            else
            {
                // An empty <PACKAGEDEFINITION/> has no child nodes and gets the incorrect-input
                // error with no further checks.
                if (pkgdefNode.ChildNodes.Count > 0)
                {
                    // A missing ID node and an empty ID text are reported with different messages;
                    // in both cases checking carries on.
                    pkgIDNode = pkgdefNode.SelectSingleNode("PACKAGEDEFINITIONID");
                    if (pkgIDNode != null)
                    {
                        pkgId = pkgIDNode.InnerText;
                        if (pkgId.Length <= 0)
                        {
                            //New PAckage has not id
                            alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "Package ID not given.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                            StatusXml = alError.Serialize();
                        }
                    }
                    else
                    {
                        alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "Package ID node not found.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                        StatusXml = alError.Serialize();
                    }
                    // The name checks run even when an ID error was already recorded, and a later
                    // error replaces it.
                    pkgNameNode = pkgdefNode.SelectSingleNode("PACKAGENAME");
                    if (pkgNameNode != null)
                    {
                        pkgName = pkgNameNode.InnerText;
                        if (pkgName.Length <= 0)
                        {
                            //Package name has not been given
                            alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "Package name not given.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                            StatusXml = alError.Serialize();
                        }
                        else
                        {
                            //Check whether package exists
                            exists = IsPackageExists(pkgName, pkgId);
                            // IsPackageExists receives the name and the ID as read; the ID is null
                            // when its node was missing and empty when it had no text.
                            if (exists)
                            {
                                alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "Package with the same name already exists.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                                StatusXml = alError.Serialize();
                            }
                        }
                    }
                    else
                    {
                        alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "Package name node not found.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                        StatusXml = alError.Serialize();
                    }
                    // XPDLFILE must exist and have at least one child node; an empty <XPDLFILE/>
                    // fails with the not-given message.
                    pkgFileNode = pkgdefNode.SelectSingleNode("XPDLFILE");
                    if (pkgFileNode != null)
                    {
                        if (pkgFileNode.ChildNodes.Count <= 0)
                        {
                            //No XPDL file is given.
                            alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "XPDL file not given.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                            StatusXml = alError.Serialize();
                            pkgFileNode = null;
                        }
                        pkgFileNode = null;
                    }
                    else
                    {
                        alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "XPDLFile node not found.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                        StatusXml = alError.Serialize();
                        pkgFileNode = null;
                    }
                }
                else
                {
                    //Empty xml was given
                    alError = new ALError(ErrorCodes.INVALID_INPUT_XML, "Incorrect InputXML.", ErrorObjectType.Entity, "Entity", ErrorType.Application, null, InputXML);
                    StatusXml = alError.Serialize();
                }
            }

            // Null means every check passed; otherwise this is the error XML of the last check
            // that failed.
            return StatusXml;

        }
        #endregion
    }
        #endregion

}
