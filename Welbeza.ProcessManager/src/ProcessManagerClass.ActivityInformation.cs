/*
 * Builds XML fragments for one activity of a process definition, and builds the XML for a copy of
 * a workflow process with its related records. For most activity fields, a value in the optional
 * input request XML is used first, the stored activity definition node is the fallback, and a
 * fixed default is used when neither has it. GetTransitionRestriction and GetActivityInformation
 * delete the input sections they have read from the shared input navigator, so the order of calls
 * on the same input matters. CopyProcessAndRelatedFacets_OneLevel loads the current process and
 * strips the relation nodes that the association lists. It then overlays input values and appends
 * relation records, leftover input relations and facet XML from GetXMLForCopyProcess into one
 * WORKFLOWPROCESS document. When it fails, it returns a string and sets the out XML to null.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welbeza.Services.Engines;
using System.Web.Services;

namespace Welbeza.ProcessManager
{
    /// <summary>
    /// Builds activity and transition XML fragments for process definitions and copies a process
    /// with its related records, using WelbezaBase members such as UserID, CurrentLanguage and
    /// TenantName.
    /// </summary>
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Get the Transition Restriction node from input request XML.
        /// If transition restriction node does not exist then
        /// GEt the Transition Restriction node from the process definition xml passed.
        /// </summary>
        /// <param name="ActivityDefNode"> Get the activity definition node.</param>
        /// <param name="InputXMLRootNode">Input XML Root Node</param>
        /// <param name="TransRestriction">String for Transition Restriction if found any</param>
        /// <param name="IsParentID">Is it a ParentID</param>
        /// <returns>Return value of the method</returns>
        private string GetTransitionRestriction(XPathNavigator ActivityDefNode, XPathNavigator InputXMLRootNode, out string TransRestriction, ref bool IsParentID)
        {
            XPathNavigator transitionRestrictionNode = null;
            XPathNavigator typeNode = null;
            string strReturnXML = null;
            StringBuilder transitionRestrictionNodeXML = null;
            // The builder collects zero, one or two TRANSITIONRESTRICTION elements, Join before
            // Split, and TransRestriction is an empty string when neither restriction is found.
            transitionRestrictionNodeXML = new StringBuilder();

            // A non-empty input takes precedence for Join; if it has no JOIN node, the
            // definition's ACTIVITY_TRANSITIONRESTRICTIONS is checked instead.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
            {
                transitionRestrictionNode = InputXMLRootNode.SelectSingleNode("TRANSITIONRESTRICTIONSFORACTIVITY/TRANSITIONRESTRICTION/JOIN");
                if (transitionRestrictionNode != null)
                {
                    transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTION>");
                    transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");
                    // TYPE is optional; without it the restriction element carries only its type
                    // name.
                    typeNode = transitionRestrictionNode.SelectSingleNode("TYPE");
                    if (typeNode != null)
                    {
                        transitionRestrictionNodeXML.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", typeNode.Value);
                    }
                    transitionRestrictionNodeXML.Append("</TRANSITIONRESTRICTION>");
                    typeNode = null;
                    transitionRestrictionNode = null;
                }
                else
                {
                    // Fallback to the stored definition when the non-empty input has no Join
                    // restriction.
                    transitionRestrictionNode = ActivityDefNode.SelectSingleNode("ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION/JOIN");
                    if (transitionRestrictionNode != null)
                    {
                        transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTION>");
                        transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");
                        typeNode = transitionRestrictionNode.SelectSingleNode("TYPE");
                        if (typeNode != null)
                        {
                            transitionRestrictionNodeXML.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", typeNode.Value);
                        }
                        transitionRestrictionNodeXML.Append("</TRANSITIONRESTRICTION>");
                        typeNode = null;
                        transitionRestrictionNode = null;
                    }
                }
            }
            else
            {
                // With no input, or an input with no children, only the definition is read, so
                // ActivityDefNode must not be null here.
                transitionRestrictionNode = ActivityDefNode.SelectSingleNode("ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION/JOIN");
                if (transitionRestrictionNode != null)
                {
                    transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTION>");
                    transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTIONTYPENAME>Join</TRANSITIONRESTRICTIONTYPENAME>");
                    typeNode = transitionRestrictionNode.SelectSingleNode("TYPE");
                    if (typeNode != null)
                    {
                        transitionRestrictionNodeXML.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", typeNode.Value);
                    }
                    transitionRestrictionNodeXML.Append("</TRANSITIONRESTRICTION>");
                    typeNode = null;
                    transitionRestrictionNode = null;
                }
            }

            // When the input has children, Split is read only from the input; the definition is
            // consulted for Split only when the input is null or empty.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
            {
                transitionRestrictionNode = InputXMLRootNode.SelectSingleNode("TRANSITIONRESTRICTIONSFORACTIVITY/TRANSITIONRESTRICTION/SPLIT");
                if (transitionRestrictionNode != null)
                {
                    transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTION>");
                    transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTIONTYPENAME>Split</TRANSITIONRESTRICTIONTYPENAME>");
                    typeNode = transitionRestrictionNode.SelectSingleNode("TYPE");
                    if (typeNode != null)
                    {
                        transitionRestrictionNodeXML.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", typeNode.Value);
                    }
                    transitionRestrictionNodeXML.Append("</TRANSITIONRESTRICTION>");
                    typeNode = null;
                    transitionRestrictionNode = null;
                }
            }
            else
            {
                // Same element shape as the Join blocks, read from the definition's SPLIT node.
                transitionRestrictionNode = ActivityDefNode.SelectSingleNode("ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION/SPLIT");
                if (transitionRestrictionNode != null)
                {
                    transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTION>");
                    transitionRestrictionNodeXML.Append("<TRANSITIONRESTRICTIONTYPENAME>Split</TRANSITIONRESTRICTIONTYPENAME>");
                    typeNode = transitionRestrictionNode.SelectSingleNode("TYPE");
                    if (typeNode != null)
                    {
                        transitionRestrictionNodeXML.AppendFormat("<TRANSITIONRESTRICTIONTYPE>{0}</TRANSITIONRESTRICTIONTYPE>", typeNode.Value);
                    }
                    transitionRestrictionNodeXML.Append("</TRANSITIONRESTRICTION>");
                    typeNode = null;
                    transitionRestrictionNode = null;
                }
            }
            // Deleting the consumed TRANSITIONRESTRICTIONSFORACTIVITY section leaves the shared
            // input without it for later readers; this needs an editable navigator such as one
            // from an XmlDocument, since read-only navigators throw NotSupportedException.
            if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
            {
                transitionRestrictionNode = InputXMLRootNode.SelectSingleNode("TRANSITIONRESTRICTIONSFORACTIVITY");
                if (transitionRestrictionNode != null)
                {
                    transitionRestrictionNode.DeleteSelf();
                }
            }
            // Example: input with JOIN/TYPE "AND" and no SPLIT gives one element:
            // TRANSITIONRESTRICTION holding TRANSITIONRESTRICTIONTYPENAME Join and
            // TRANSITIONRESTRICTIONTYPE AND.
            TransRestriction = transitionRestrictionNodeXML.ToString();
            return strReturnXML;
        }

        /// <summary>
        /// Get ActivityInformation for the GetProcessDefinitionWithAllAttributes.
        /// </summary>
        /// <param name="PackageDefID">Package Definition ID</param>
        /// <param name="ProcessDefID">Process Definition ID</param>
        /// <param name="ActivityDefID">Activity Definition ID</param>
        /// <param name="ActivityDefNode">Activity Definition Node</param>
        /// <param name="InputXMLRootNode">Input XML Root Node</param>
        /// <param name="StartActivity">Is It a start Activity</param>
        /// <param name="EndActivity">Is It a end Activity</param>
        /// <param name="ActivityInformation">Activity Information</param>
        /// <param name="IsParentID">Is it a ParentID</param>
        /// <returns>Return value of the method</returns>
        private string GetActivityInformation(string PackageDefID, string ProcessDefID, string ActivityDefID, XPathNavigator ActivityDefNode, XPathNavigator InputXMLRootNode, string StartActivity, string EndActivity, out string ActivityInformation, ref bool IsParentID)
        {
            // xpNavigator is reused for every lookup below and reset after each value is appended.
            XPathNavigator xpNavigator = null;
            XPathNavigator actualParamNode = null;
            string strActReturnValue = null;
            string strParamXML = null;
            #region "Local Variables"
            long lngDurationInMinutes = 0;
            StringBuilder sbActivityInformation = null;
            #endregion
            bool IsStartActivity = false;
            bool IsEndActivity = false;
            try
            {
                #region " Revise Code "
                sbActivityInformation = new StringBuilder(500);
                #endregion

                // Only a case-insensitive "true" sets the flag; null, empty or any other text
                // leaves it false. The flags feed the graphic node and the default duration.
                if (!string.IsNullOrEmpty(StartActivity) && StartActivity.ToUpper() == "TRUE")
                    IsStartActivity = true;
                if (!string.IsNullOrEmpty(EndActivity) && EndActivity.ToUpper() == "TRUE")
                    IsEndActivity = true;

                // Opens ACTIVITYINFORMATION with the three IDs and the graphic node; the element
                // is closed only at the end, after STARTMODE, STARTDATELOCKED, FINISHMODE, COST,
                // DURATION, SLACKTIME, RESPONSEBREADCRUMBS, the parameters and the input-only
                // fields. The verbatim literal also copies its line breaks and indentation into
                // the output.
                sbActivityInformation.AppendFormat(@"<ACTIVITYINFORMATION>
                                            <PACKAGEDEFINITIONID>{0}</PACKAGEDEFINITIONID>
                                            <PROCESSDEFINITIONID>{1}</PROCESSDEFINITIONID>
                                            <ACTIVITYDEFINITIONID>{2}</ACTIVITYDEFINITIONID>
                                            {3}",
                                           PackageDefID, ProcessDefID, ActivityDefID,
                                           this.GetActivityGraphicInformationNode(ActivityDefNode, IsStartActivity, IsEndActivity));

                // STARTMODE order: input value, then definition value, then an empty element.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    #region "Revised code for getting the StartMode from Input XMl and if Not found then look for process definition XML "
                    xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<STARTMODE>{0}</STARTMODE>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
                        if (xpNavigator != null)
                        {
                            sbActivityInformation.AppendFormat("<STARTMODE>{0}</STARTMODE>", xpNavigator.Value);
                            xpNavigator = null;
                        }
                        else
                        {
                            sbActivityInformation.AppendFormat("<STARTMODE></STARTMODE>");
                        }
                    }
                    #endregion
                }
                else
                {
                    xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTMODE");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<STARTMODE>{0}</STARTMODE>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        sbActivityInformation.AppendFormat("<STARTMODE></STARTMODE>");
                    }
                }

                #region "Get the FinishMode from Input XMl and if Not found then look for process definition XML "
                // STARTDATELOCKED is taken only from the input and defaults to 0; the definition
                // is never consulted for it.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTDATELOCKED");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<STARTDATELOCKED>{0}</STARTDATELOCKED>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        sbActivityInformation.Append("<STARTDATELOCKED>0</STARTDATELOCKED>");
                    }

                    // FINISHMODE follows the same order as STARTMODE: input, definition, empty
                    // element.
                    xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<FINISHMODE>{0}</FINISHMODE>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE");
                        if (xpNavigator != null)
                        {
                            sbActivityInformation.AppendFormat("<FINISHMODE>{0}</FINISHMODE>", xpNavigator.Value);
                            xpNavigator = null;
                        }
                        else
                        {
                            sbActivityInformation.AppendFormat("<FINISHMODE></FINISHMODE>");
                        }
                    }
                }
                else
                {
                    // Without usable input, STARTDATELOCKED is always 0.
                    sbActivityInformation.Append("<STARTDATELOCKED>0</STARTDATELOCKED>");

                    xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/FINISHMODE");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<FINISHMODE>{0}</FINISHMODE>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        sbActivityInformation.AppendFormat("<FINISHMODE></FINISHMODE>");
                    }
                }
                #endregion

                // COST comes only from the definition's simulation data; CURRENCY is always empty
                // and AMOUNT is the definition's COST text or empty.
                xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/COST");
                if (xpNavigator != null)
                {
                    sbActivityInformation.AppendFormat(@"<COST>
                                                <CURRENCY></CURRENCY>
                                                <AMOUNT>{0}</AMOUNT>
                                            </COST>", xpNavigator.Value);
                    xpNavigator = null;
                }
                else
                {
                    sbActivityInformation.AppendFormat(@"<COST>
                                                <CURRENCY></CURRENCY>
                                                <AMOUNT></AMOUNT>
                                            </COST>");
                }

                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    #region "Revised code for getting the Duration from Input XMl and if Not found then look for process definition XML "
                    // First get the Duration and if empty then from SIMULATIONINFORMATIO node
                    xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/DURATION");
                    // An input DURATION is used verbatim, even if empty or "0"; only when the
                    // input lacks it does the definition value and its defaults apply.
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<DURATION>{0}</DURATION>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION");
                        // A missing or empty definition DURATION, or the exact string "0", is
                        // replaced by ConvertDaysToMinutes(1) for start or end activities and
                        // ConvertDaysToMinutes(2) otherwise. Example: a middle activity with
                        // DURATION "0" gets ConvertDaysToMinutes(2), while "00" passes through
                        // unchanged.
                        if (xpNavigator != null && !string.IsNullOrEmpty(xpNavigator.Value))
                        {
                            if (xpNavigator.Value == "0")
                            {
                                if (IsStartActivity || IsEndActivity)
                                    lngDurationInMinutes = ConvertDaysToMinutes(1);
                                else
                                    lngDurationInMinutes = ConvertDaysToMinutes(2);
                                sbActivityInformation.AppendFormat("<DURATION>{0}</DURATION>", lngDurationInMinutes.ToString());
                            }
                            else
                            {
                                sbActivityInformation.AppendFormat("<DURATION>{0}</DURATION>", xpNavigator.Value);
                            }
                            xpNavigator = null;
                        }
                        else
                        {
                            if (IsStartActivity || IsEndActivity)
                                lngDurationInMinutes = ConvertDaysToMinutes(1);
                            else
                                lngDurationInMinutes = ConvertDaysToMinutes(2);
                            sbActivityInformation.AppendFormat("<DURATION>{0}</DURATION>", lngDurationInMinutes.ToString());
                        }
                    }
                    #endregion
                }
                else
                {
                    // Same duration rules as the fallback above, applied when there is no usable
                    // input.
                    xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/DURATION");
                    if (xpNavigator != null && !string.IsNullOrEmpty(xpNavigator.Value))
                    {
                        if (xpNavigator.Value == "0")
                        {
                            if (IsStartActivity || IsEndActivity)
                                lngDurationInMinutes = ConvertDaysToMinutes(1);
                            else
                                lngDurationInMinutes = ConvertDaysToMinutes(2);
                            sbActivityInformation.AppendFormat("<DURATION>{0}</DURATION>", lngDurationInMinutes.ToString());
                        }
                        else
                        {
                            sbActivityInformation.AppendFormat("<DURATION>{0}</DURATION>", xpNavigator.Value);
                        }
                        xpNavigator = null;
                    }
                    else
                    {
                        if (IsStartActivity || IsEndActivity)
                            lngDurationInMinutes = ConvertDaysToMinutes(1);
                        else
                            lngDurationInMinutes = ConvertDaysToMinutes(2);
                        sbActivityInformation.AppendFormat("<DURATION>{0}</DURATION>", lngDurationInMinutes.ToString());
                    }
                }


                // SLACKTIME is read only from the definition and becomes 0 when missing or empty.
                xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_SIMULATIONINFORMATION/SIMULATIONINFORMATION/SLACKTIME");
                if (xpNavigator != null && !string.IsNullOrEmpty(xpNavigator.Value))
                {
                    sbActivityInformation.AppendFormat("<SLACKTIME>{0}</SLACKTIME>", xpNavigator.Value);
                    xpNavigator = null;
                }
                else
                {
                    sbActivityInformation.Append("<SLACKTIME>0</SLACKTIME>");
                }

                #region "Get the ResponseBreadCrum from Input XMl and if Not found then look for process definition XML "
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    // RESPONSEBREADCRUMBS order: input value, then the definition's extended
                    // attribute named exactly ResponseBreadCrumbs, then "0".
                    xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/RESPONSEBREADCRUMBS");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<RESPONSEBREADCRUMBS>{0}</RESPONSEBREADCRUMBS>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']");
                        // The extended attribute counts only if it has a VALUE child; the name
                        // match in the XPath predicate is exact and case-sensitive.
                        if (xpNavigator != null && xpNavigator.SelectSingleNode("VALUE") != null)
                        {
                            sbActivityInformation.AppendFormat("<RESPONSEBREADCRUMBS>{0}</RESPONSEBREADCRUMBS>", xpNavigator.SelectSingleNode("VALUE").Value);
                            xpNavigator = null;
                        }
                        else
                        {
                            sbActivityInformation.AppendFormat("<RESPONSEBREADCRUMBS>0</RESPONSEBREADCRUMBS>");
                        }
                    }
                }
                else
                {
                    // Without usable input, only the extended attribute or the "0" default is
                    // used.
                    xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE[EXTENDEDATTRIBUTENAME='ResponseBreadCrumbs']");
                    if (xpNavigator != null && xpNavigator.SelectSingleNode("VALUE") != null)
                    {
                        sbActivityInformation.AppendFormat("<RESPONSEBREADCRUMBS>{0}</RESPONSEBREADCRUMBS>", xpNavigator.SelectSingleNode("VALUE").Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        sbActivityInformation.AppendFormat("<RESPONSEBREADCRUMBS>0</RESPONSEBREADCRUMBS>");
                    }
                }
                #endregion

                // An ACTIVITY_WEBSERVICE node with children selects the web-service parameter
                // path; otherwise subflow actual parameters are looked for.
                xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_WEBSERVICE");
                if (xpNavigator != null && xpNavigator.HasChildren)
                {
                    #region " Revised Code "
                    // actualParamNode stays null when the input is null or empty, and
                    // PrepareActualParametersXML receives that null.
                    if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                    {
                        actualParamNode = InputXMLRootNode.SelectSingleNode("ACTIVITY_WEBSERVICE");
                    }
                    #endregion
                    // A non-empty string from PrepareActualParametersXML ends the method at once:
                    // ActivityInformation is null and the later steps, including the removal of
                    // ACTIVITY_INFORMATION from the input, are skipped. Callers must check the
                    // return value before using the out value.
                    strParamXML = PrepareActualParametersXML(actualParamNode, ActivityDefNode, out strActReturnValue);
                    if (!string.IsNullOrEmpty(strParamXML))
                    {
                        ActivityInformation = null;
                        return strParamXML;
                    }
                    // On success, the parameter text from the out value is wrapped in one
                    // ACTUALPARAMETERS element.
                    sbActivityInformation.Append("<ACTUALPARAMETERS>");
                    sbActivityInformation.Append(strActReturnValue);
                    sbActivityInformation.Append("</ACTUALPARAMETERS>");
                }
                else
                {
                    if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                    {
                        // OuterXml includes the source ACTUALPARAMETERS element itself, so the
                        // appended output has that element nested inside the new ACTUALPARAMETERS
                        // wrapper.
                        xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/ACTUALPARAMETERS");
                        if (xpNavigator != null && xpNavigator.HasChildren)
                        {
                            sbActivityInformation.AppendFormat("<ACTUALPARAMETERS>{0}</ACTUALPARAMETERS>", xpNavigator.OuterXml);
                            xpNavigator = null;
                        }
                        else
                        {
                            // If neither input nor definition has subflow parameters with
                            // children, no ACTUALPARAMETERS element is written at all.
                            xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/ACTUALPARAMETERS");
                            if (xpNavigator != null && xpNavigator.HasChildren)
                            {
                                sbActivityInformation.AppendFormat("<ACTUALPARAMETERS>{0}</ACTUALPARAMETERS>", xpNavigator.OuterXml);
                                xpNavigator = null;
                            }
                        }
                    }
                    else
                    {
                        xpNavigator = ActivityDefNode.SelectSingleNode("ACTIVITY_SUBFLOWINFORMATION/SUBFLOWINFORMATION/ACTUALPARAMETERS");
                        if (xpNavigator != null && xpNavigator.HasChildren)
                        {
                            sbActivityInformation.AppendFormat("<ACTUALPARAMETERS>{0}</ACTUALPARAMETERS>", xpNavigator.OuterXml);
                            xpNavigator = null;
                        }
                    }                    
                }

                #region "Get the StartQuantity "

                // The fields in this block come only from a non-empty input; STARTQUANTITY and
                // PRIORITY are omitted entirely when absent.
                if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                {
                    xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/STARTQUANTITY");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<STARTQUANTITY>{0}</STARTQUANTITY>", xpNavigator.Value);
                        xpNavigator = null;
                    }

                    xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/PRIORITY");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<PRIORITY>{0}</PRIORITY>", xpNavigator.Value);
                        xpNavigator = null;
                    }

                    //Added for task CompletedDuration node from Input XML
                    xpNavigator = InputXMLRootNode.SelectSingleNode("COMPLETEDDURATION");
                    // COMPLETEDDURATION and PERCENTDONE are direct children of the input root, not
                    // of ACTIVITY_INFORMATION, and default to 0 when missing.
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<COMPLETEDDURATION>{0}</COMPLETEDDURATION>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        sbActivityInformation.AppendFormat("<COMPLETEDDURATION>0</COMPLETEDDURATION>");
                    }

                    //Added for Task PercentDone from Input XML
                    xpNavigator = InputXMLRootNode.SelectSingleNode("PERCENTDONE");
                    if (xpNavigator != null)
                    {
                        sbActivityInformation.AppendFormat("<PERCENTDONE>{0}</PERCENTDONE>", xpNavigator.Value);
                        xpNavigator = null;
                    }
                    else
                    {
                        sbActivityInformation.AppendFormat("<PERCENTDONE>0</PERCENTDONE>");
                    }

                    if (InputXMLRootNode != null && InputXMLRootNode.HasChildren)
                    {
                        // CANCELAPPROVALIFREJECTED is written only when the input has it, with no
                        // definition fallback or default.
                        xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION/ACTIVITYINFORMATION/CANCELAPPROVALIFREJECTED");
                        if (xpNavigator != null)
                        {
                            sbActivityInformation.Append("<CANCELAPPROVALIFREJECTED>" + xpNavigator.Value + "</CANCELAPPROVALIFREJECTED>");
                            xpNavigator = null;
                        }
                    }

                    //Then the ACTIVITY_INFORMATION node will be remove.
                    xpNavigator = InputXMLRootNode.SelectSingleNode("ACTIVITY_INFORMATION");
                    // Removal must come after every read above, since they look inside
                    // ACTIVITY_INFORMATION; it happens only on this non-empty-input path and needs
                    // an editable navigator.
                    if (xpNavigator != null)
                    {
                        xpNavigator.DeleteSelf();
                    }
                }
                #endregion

                // Closes the element opened with the IDs; reached only when the web-service path
                // did not return early.
                sbActivityInformation.Append("</ACTIVITYINFORMATION>");

                ActivityInformation = sbActivityInformation.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // On the normal path this is null or empty, which callers can treat as success with
            // ActivityInformation set.
            return strParamXML;
        }

        /// <summary>
        /// This method get the named hierarchy from the database
        /// </summary>
        /// <param name="NamedHierarchyXML"> this parameter takes complete named hierarchy for given NHIERName</param>
        private string GetNamedHierarchyByName(string NamedHierarchyName, out string NamedHierarchyXML)
        {
            NamedHierarchy objNamedHierarchy = null;
            // A new NamedHierarchy is created on each call with this instance's user, language and
            // tenant.
            objNamedHierarchy = new NamedHierarchy(this.UserID, this.CurrentLanguage, this.TenantName);

            // Both the returned string and the out XML come straight from GetLookupData.
            return objNamedHierarchy.GetLookupData(NamedHierarchyName, out NamedHierarchyXML);
        }

        /// <summary>
        /// Copying one Process and its associated Facets. 
        /// </summary>
        private string CopyProcessAndRelatedFacets_OneLevel(string CurrentProcessXML, string AssociationXML, string InputXML, bool CopyAttachments,
                                                                    out string str_ReturnXML)
        {
            string strError = null;
            XmlDocument xmlDocCurrProcess = null;
            XmlDocument xmlDocAssociation = null;
            XmlDocument objInputForCopyProcess = null;
            XPathDocument idp = null;
            XPathNavigator navRevisedData = null;
            XPathNavigator navRelDataFields = null;
            XPathNavigator navRelFormalParam = null;
            XmlNode xmlNodeSourceProcess = null;
            XmlNode xmlNodeCurrProcess = null;
            XmlNode xmlNode = null;
            XmlNodeList xmlNodeRelatedProcess = null;
            XmlNode xmlNodeAssociation = null;
            XmlNode xmlNodeMatchingFacet = null;
            XmlNode xmlNodeToRemove = null;
            XmlNode xmlNodeAttachmentSystem = null;
            XmlNode xmlNodeInputRelatedProcess = null;
            XmlNode xmlNodeInputList = null;
            XmlNode xmlNodeProcessInformation = null;
            XmlNodeList xmlNodeListInputRelatedElement = null;
            XmlNodeList xmlNodeListChildren = null;
            XmlNodeList xmlNodeListToIgnore = null;
            XmlNodeList xmlNodeListRelatedFacets = null;
            XmlNodeList xmlNodeListInputFacets = null;
            StringBuilder sbReturnXML = null;
            StringBuilder sbInput = null;
            // Names compared or removed below: the ASSOCIATION operation keeps only a key
            // reference, WORKFLOWPROCESSID is stripped from the copy, WORKFLOWPROCESSINFO records
            // get extra definition data, and FILESYSTEM holds attachments.
            const string strAssociationType = "ASSOCIATION";
            const string strWorkflowProcessID = "WORKFLOWPROCESSID";
            const string strWorkflowProcessInfo = "WORKFLOWPROCESSINFO";
            const string strAttachment = "FILESYSTEM";
            string strConvertedXML = null;
            string strProcessDefID = null;
            string strPkgID = null;
            string strOutputXML = null;
            string strrelevantSet = null;
            string strFormalparameters = null;
            string strOper = null;
            string strKeyProperty = null;
            string strInputSelectNodes = null;
            bool blnInputXML = false;
            ALError objError = null;

            sbReturnXML = new StringBuilder();

            // sbInput is scratch space for building element names used as XPath queries, cleared
            // before each use.
            sbInput = new StringBuilder();

            xmlDocCurrProcess = new XmlDocument();
            xmlDocCurrProcess.LoadXml(CurrentProcessXML);
            // xmlNodeSourceProcess keeps the relation nodes; records are later read from it and
            // edited in place there.
            xmlNodeSourceProcess = xmlDocCurrProcess.DocumentElement;

            // InputXML is optional; when given, it is expected to have a WORKFLOWPROCESS root, and
            // blnInputXML turns on the overrides below.
            if (!string.IsNullOrEmpty(InputXML))
            {
                objInputForCopyProcess = new XmlDocument();
                objInputForCopyProcess.LoadXml(InputXML);

                xmlNodeInputRelatedProcess = objInputForCopyProcess.SelectSingleNode("WORKFLOWPROCESS");

                blnInputXML = true;
            }

            #region " Revised Code - Start "
            xmlNodeProcessInformation = xmlNodeSourceProcess.SelectSingleNode("PROCESS_INFORMATION/WORKFLOWPROCESSINFO");
            if (xmlNodeProcessInformation != null)
            {
                // When WORKFLOWPROCESSINFO exists, both ID children must be present, since
                // InnerText is read without a null check.
                strProcessDefID = xmlNodeProcessInformation.SelectSingleNode("PROCESSDEFINITIONID").InnerText;
                strPkgID = xmlNodeProcessInformation.SelectSingleNode("PACKAGEDEFINITIONID").InnerText;

                if (!string.IsNullOrEmpty(strProcessDefID) && !string.IsNullOrEmpty(strPkgID))
                {

                    // The package ID is parsed with Convert.ToUInt64, which throws on non-numeric
                    // or negative text.
                    strError = GetProcessDefinitionByID(Convert.ToUInt64(strPkgID), strProcessDefID, out strOutputXML);



                    // On success, the stored data fields and formal parameters are wrapped so they
                    // can be appended to the WORKFLOWPROCESSINFO record of the copy.
                    if (strOutputXML != null && string.IsNullOrEmpty(strError))
                    {
                        idp = new XPathDocument(new StringReader(strOutputXML));
                        navRevisedData = idp.CreateNavigator().SelectSingleNode("WORKFLOWPROCESS");
                        navRelDataFields = navRevisedData.SelectSingleNode("PROCESS_DATAFIELDS");
                        navRelFormalParam = navRevisedData.SelectSingleNode("PROCESS_FORMALPARAMETERS");
                        if (navRelDataFields != null)
                        {
                            strrelevantSet = "<RELEVANTDATAFIELDS>" + navRelDataFields.OuterXml + "</RELEVANTDATAFIELDS>";
                        }
                        if (navRelFormalParam != null)
                        {
                            strFormalparameters = "<FORMALPARAMETERS>" + navRelFormalParam.OuterXml + "</FORMALPARAMETERS>";
                        }
                    }
                    else if (strError.Contains("Process node with the given process id not found"))
                    {
                        // A not-found definition is not an error here, and the copy proceeds
                        // without the extra fields. Any other error stays in strError and the copy
                        // continues; it is returned at the end unless a facet call replaces it.
                        strError = null;
                    }
                }
            }
                
            #endregion

            // A second, separate document holds the copy, so removals and overrides on it leave
            // the relation nodes in xmlNodeSourceProcess untouched.
            xmlDocCurrProcess = new XmlDocument();
            xmlDocCurrProcess.LoadXml(CurrentProcessXML);
            xmlNodeCurrProcess = xmlDocCurrProcess.SelectSingleNode("WORKFLOWPROCESS");

            xmlDocAssociation = new XmlDocument();
            xmlDocAssociation.LoadXml(AssociationXML);
            xmlNodeAssociation = xmlDocAssociation.SelectSingleNode("ASSOCIATION");

            // Remove the RELATION nodes listed in the association from the copied process.
            strInputSelectNodes = "child::node()[(@Type='RELATION')]";
            xmlNodeListInputRelatedElement = xmlNodeAssociation.SelectNodes(strInputSelectNodes);
            if (xmlNodeListInputRelatedElement.Count > 0)
            {
                foreach (XmlNode xmlNodeItem in xmlNodeListInputRelatedElement)
                {
                    // The element name is upper-cased before lookup, and only the first matching
                    // child is removed per association entry. Example: an entry named Tasks
                    // removes the copy's TASKS child.
                    xmlNodeToRemove = xmlNodeCurrProcess.SelectSingleNode(xmlNodeItem.Name.ToUpper());
                    if (xmlNodeToRemove != null)
                    {
                        xmlNodeCurrProcess.RemoveChild(xmlNodeToRemove);
                    }
                }
            }


            // Prepare the output XML.

            //O/p xml will start here
            sbReturnXML.Append("<WORKFLOWPROCESS>");

            if (blnInputXML)
            {
                // Every non-relation input child overwrites the process element of the same
                // upper-cased name. A name with no match in the process is skipped.
                strInputSelectNodes = "child::node()[not(@TYPE='RELATION')]";
                // XPath attribute names are case-sensitive, so input children are filtered on TYPE
                // while association entries are filtered on Type.
                xmlNodeListInputFacets = xmlNodeInputRelatedProcess.SelectNodes(strInputSelectNodes);
                if (xmlNodeListInputFacets.Count > 0)
                {
                    foreach (XmlNode xmlNodeItem in xmlNodeListInputFacets)
                    {
                        // WORKFLOWPROCESSID and FILESYSTEM are never overwritten from input. An
                        // input child with child nodes replaces inner XML; otherwise only text is
                        // copied.
                        if ((xmlNodeItem.Name.ToUpper() != strWorkflowProcessID.ToUpper()) && (xmlNodeItem.Name.ToUpper() != strAttachment.ToUpper()))
                        {
                            sbInput.Remove(0, sbInput.Length);
                            sbInput.AppendFormat("{0}", xmlNodeItem.Name.ToUpper());
                            xmlNodeToRemove = xmlNodeCurrProcess.SelectSingleNode(sbInput.ToString());
                            if (xmlNodeToRemove != null && xmlNodeItem.HasChildNodes)
                            {
                                xmlNodeToRemove.InnerXml = xmlNodeItem.InnerXml;
                            }
                            else if (xmlNodeToRemove != null)
                            {
                                xmlNodeToRemove.InnerText = xmlNodeItem.InnerText;
                            }
                        }
                    }
                }
            }
            // The process ID is always removed, so the copy carries no identifier of the original.
            xmlNodeProcessInformation = xmlNodeCurrProcess.SelectSingleNode(strWorkflowProcessID);
            if (xmlNodeProcessInformation != null)
            {
                xmlNodeCurrProcess.RemoveChild(xmlNodeProcessInformation);
            }

            // Attachments are dropped when CopyAttachments is false, and an empty FILESYSTEM node
            // is dropped even when it is true.
            xmlNodeProcessInformation = xmlNodeCurrProcess.SelectSingleNode(strAttachment);
            if (CopyAttachments == false)
            {
                if (xmlNodeProcessInformation != null)
                {
                    xmlNodeCurrProcess.RemoveChild(xmlNodeProcessInformation);
                }
            }
            else
            {
                if (xmlNodeProcessInformation != null)
                {
                    if (!xmlNodeProcessInformation.HasChildNodes)
                    {
                        xmlNodeCurrProcess.RemoveChild(xmlNodeProcessInformation);
                    }
                }
            }
            // Only the inner XML is appended, because the WORKFLOWPROCESS wrapper is written
            // separately around all parts.
            sbReturnXML.Append(xmlNodeCurrProcess.InnerXml);
            //Above Completed the first half of the output XML where,
            //All the contents of Grand-Parents Process XML tags have been concatenated

            strInputSelectNodes = "child::node()[(@Type='RELATION') and ((count(child::node()[(@Type='RELATION')])) = 0) and (@IsFacet != 'True')]";
            // Selects leaf relations that are not facets. Under XPath comparison rules, an entry
            // with no IsFacet attribute fails the != test, so it must carry IsFacet with another
            // value to be chosen.
            xmlNodeRelatedProcess = xmlNodeAssociation.SelectNodes(strInputSelectNodes);

            if (xmlNodeRelatedProcess.Count > 0)
            {
                foreach (XmlNode xmlNodeChildFacet in xmlNodeRelatedProcess)
                {
                    // A missing PrimaryKey stops the whole copy with a serialized ALError and a
                    // null out XML.
                    if ((xmlNodeChildFacet as XmlElement).HasAttribute("PrimaryKey"))
                    {
                        strKeyProperty = (xmlNodeChildFacet as XmlElement).GetAttribute("PrimaryKey");
                    }
                    else
                    {
                        objError = new ALError(ErrorCodes.UserDefined, "Primary key not found.", ErrorObjectType.ProcessManager, "Entity", ErrorType.ProcessManager, null, InputXML);
                        strError = objError.Serialize();
                        str_ReturnXML = null;
                        return strError;
                    }

                    // A missing Operation stops the copy in the same way.
                    if ((xmlNodeChildFacet as XmlElement).HasAttribute("Operation"))
                    {
                        strOper = (xmlNodeChildFacet as XmlElement).GetAttribute("Operation");
                    }
                    else
                    {
                        objError = new ALError(ErrorCodes.UserDefined, "Operation not found for the current relationship.", ErrorObjectType.ProcessManager, "Entity", ErrorType.ProcessManager, null, InputXML);
                        strError = objError.Serialize();
                        str_ReturnXML = null;
                        return strError;
                    }

                    strInputSelectNodes = null;

                    sbInput.Remove(0, sbInput.Length);
                    sbInput.AppendFormat("{0}", xmlNodeChildFacet.Name);

                    // Unlike the removal step, the source relation is looked up by the association
                    // entry name as written, not upper-cased; each child of it is one record.
                    xmlNode = xmlNodeSourceProcess.SelectSingleNode(sbInput.ToString());
                    if (xmlNode != null)
                    {
                        xmlNodeListChildren = xmlNode.ChildNodes;
                        if (xmlNodeListChildren.Count > 0)
                        {
                            foreach (XmlNode xmlNodeListElement in xmlNodeListChildren)
                            {
                                // Any operation other than ASSOCIATION, compared
                                // case-insensitively, copies the full record; ASSOCIATION emits
                                // only the record's key.
                                if (strOper.ToUpper() != strAssociationType.ToUpper())
                                {
                                    if (blnInputXML)
                                    {
                                        // The relation name is taken from the association node,
                                        // because the inner loop reuses sbInput for field names.
                                        xmlNodeInputList = xmlNodeInputRelatedProcess.SelectSingleNode(xmlNodeChildFacet.Name);
                                        if (xmlNodeInputList != null)
                                        {
                                            // Input overrides come only from the first record
                                            // under the matching input relation. A field named
                                            // there that the record lacks is skipped.
                                            xmlNodeListInputFacets = xmlNodeInputList.FirstChild.ChildNodes;
                                            foreach (XmlNode xmlNodeItem in xmlNodeListInputFacets)
                                            {
                                                if ((xmlNodeItem.Name.ToUpper() != strKeyProperty.ToUpper()) && (xmlNodeItem.Name.ToUpper() != strAttachment.ToUpper()))
                                                {
                                                    sbInput.Remove(0, sbInput.Length);
                                                    sbInput.AppendFormat("{0}", xmlNodeItem.Name.ToUpper());
                                                    xmlNodeToRemove = xmlNodeListElement.SelectSingleNode(sbInput.ToString());
                                                    if (xmlNodeToRemove == null)
                                                        continue;
                                                    if (xmlNodeItem.HasChildNodes)
                                                    {
                                                        xmlNodeToRemove.InnerXml = xmlNodeItem.InnerXml;
                                                    }
                                                    else
                                                    {
                                                        xmlNodeToRemove.InnerText = xmlNodeItem.InnerText;
                                                    }
                                                }
                                            }
                                            // Removing the used input relation means only the
                                            // first source record of this relation receives
                                            // overrides, and the leftover-input step below does
                                            // not emit it again.
                                            xmlNodeInputRelatedProcess.RemoveChild(xmlNodeInputList);
                                        }
                                    }
                                    // The primary key is removed so the copied record carries no
                                    // identity of the source record.
                                    xmlNodeMatchingFacet = xmlNodeListElement.SelectSingleNode(strKeyProperty);
                                    if (xmlNodeMatchingFacet != null)
                                    {
                                        xmlNodeListElement.RemoveChild(xmlNodeMatchingFacet);
                                    }

                                    // Same attachment rule as at process level: drop when not
                                    // copying, and drop an empty FILESYSTEM node otherwise.
                                    xmlNodeAttachmentSystem = xmlNodeListElement.SelectSingleNode(strAttachment);
                                    if (CopyAttachments == false)
                                    {
                                        if (xmlNodeAttachmentSystem != null)
                                        {
                                            xmlNodeListElement.RemoveChild(xmlNodeAttachmentSystem);
                                        }
                                    }
                                    else
                                    {
                                        if (xmlNodeAttachmentSystem != null)
                                        {
                                            if (!xmlNodeAttachmentSystem.HasChildNodes)
                                            {
                                                xmlNodeListElement.RemoveChild(xmlNodeAttachmentSystem);
                                            }
                                        }
                                    }


                                    //Start Appending the Relationship Child Nodes of the Process in Output XML
                                    sbReturnXML.AppendFormat("<{0} TYPE='RELATION'>", xmlNode.Name);
                                    // Each record gets its own relation container. Example: a
                                    // Tasks relation with two records gives two Tasks
                                    // TYPE='RELATION' elements, each holding one record.
                                    sbReturnXML.AppendFormat("<{0}>", xmlNodeListElement.Name);

                                    //Appending all the children of Current Relationship Node to o/p XML

                                    sbReturnXML.Append(xmlNodeListElement.InnerXml);
                                    // Only a record named WORKFLOWPROCESSINFO in any casing
                                    // receives the definition's data fields and formal parameters
                                    // gathered earlier.
                                    if (xmlNodeListElement.Name.ToUpper() == strWorkflowProcessInfo)
                                    {
                                        if (strrelevantSet != null)
                                        {
                                            sbReturnXML.Append(strrelevantSet);
                                        }
                                        if (strFormalparameters != null)
                                        {
                                            sbReturnXML.Append(strFormalparameters);
                                        }
                                    }
                                    sbReturnXML.AppendFormat("</{0}>", xmlNodeListElement.Name);
                                    sbReturnXML.AppendFormat("</{0}>", xmlNode.Name);


                                }
                                else
                                {
                                    // For ASSOCIATION, the container holds just the key text; the
                                    // record must have the key child, since its InnerText is read
                                    // without a null check.
                                    sbReturnXML.AppendFormat("<{0} TYPE='RELATION'>", xmlNode.Name);
                                    sbReturnXML.Append(xmlNodeListElement.SelectSingleNode(strKeyProperty).InnerText);
                                    sbReturnXML.AppendFormat("</{0}>", xmlNode.Name);
                                }
                            }
                        }
                    }
                }
            }

            #region " Revised Code - Start "

            if (blnInputXML)
            {
                strInputSelectNodes = null;
                strInputSelectNodes = "child::node()[(@TYPE='RELATION') and (count(descendant::node()[(@TYPE='RELATION')]) = 0)]";
                // Input relations still present, meaning those not consumed by a matching source
                // relation and with no nested TYPE='RELATION' descendants, are appended verbatim.
                xmlNodeListToIgnore = xmlNodeInputRelatedProcess.SelectNodes(strInputSelectNodes);

                foreach (XmlNode xmlNodeChild in xmlNodeListToIgnore)
                {
                    sbReturnXML.Append(xmlNodeChild.OuterXml);
                }
            }

            #endregion

            #region "Related facets"
            // Facet relations are built by GetXMLForCopyProcess, which receives the source, the
            // input root (null without input) and the attachment flag.
            strInputSelectNodes = "child::node()[(@Type='RELATION') and (@IsFacet = 'True')]";
            xmlNodeListRelatedFacets = xmlNodeAssociation.SelectNodes(strInputSelectNodes);

            if (xmlNodeListRelatedFacets.Count > 0)
            {
                foreach (XmlNode xmlNodeItem in xmlNodeListRelatedFacets)
                {
                    strConvertedXML = null;
                    strError = GetXMLForCopyProcess(xmlNodeItem, xmlNodeSourceProcess, xmlNodeInputRelatedProcess, CopyAttachments, out strConvertedXML);


                    // A result is appended only with no error and non-empty XML; a non-null error
                    // ends the copy with null out XML, and an empty result with null error is
                    // skipped.
                    if (string.IsNullOrEmpty(strError) && !string.IsNullOrEmpty(strConvertedXML))
                    {
                        sbReturnXML.Append(strConvertedXML);
                    }
                    else if (strError != null)
                    {
                        str_ReturnXML = null;
                        return strError;
                    }
                }
            }
            #endregion

            // Closes the single WORKFLOWPROCESS root that wraps the process fields, relations and
            // facets.
            sbReturnXML.Append("</WORKFLOWPROCESS>");

            str_ReturnXML = sbReturnXML.ToString();

            // Null or empty on success; if no facet was processed, this can still be an error kept
            // from the definition lookup.
            return strError;
        }
    }
}
