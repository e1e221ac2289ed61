/*
 * Builds the XML pieces used when a process instance is created from a process definition: an
 * ENTITY/CREATEDATA operation string for one transition, a check of an activity's join and split
 * restrictions, and lists of RESOURCE elements for participants. Each builder reads the definition
 * XML first, then lets caller-supplied input XML fill in or override values, matching input to
 * definition by an ID element or attribute. AddParticipantData hands every nested ACTUAL_RESOURCE
 * block to GetActualResource and deletes the input RESOURCE nodes it consumes, so the caller's
 * input navigator is changed afterwards. Results come back through out parameters.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Welbeza;
using System.IO;
using System.Security;

#pragma warning disable 1591

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        #region Private methods

        /// <summary>
        /// Produces an OPERATION string that asks the ENTITY object to CREATEDATA a TRANSITION.
        /// Each field comes from the definition's TRANSITION in TransitionXML when it has a
        /// non-empty value, and otherwise from InputTransitionNav when that is given.
        /// ActivityDef_ActivityInstMapping is searched by value to turn the from and to activity
        /// IDs into its keys, which are passed with XPDLNavigator to
        /// GenerateGraphicInfoNodeForTransition. When TransitionXML has no root element named
        /// TRANSITION, TransitionInfoXML is the empty string.
        /// </summary>
        private void CreateTransitionInputXML(XPathNavigator XPDLNavigator,Hashtable ActivityDef_ActivityInstMapping, string TransitionXML, XPathNavigator InputTransitionNav, string ProcessInstanceID, out string TransitionInfoXML)
        {
            XPathNavigator ConditionNav = null;
            string ConditionDefID = null;
            StringReader TransitionStringReader = null;
            XPathDocument TransitionXPathDoc = null;
            XPathNavigator TransitionNav = null;
            XPathNavigator TransitionNameNav = null;
            XPathNavigator ConditionNameNav = null;
            XPathNavigator TempNavigator = null;
            XPathNodeIterator ConditionNodeIter = null;
            StringBuilder TransitionInfoXMLBuilder = null;
            string FromActivityInstID = null;
            string ToActivityInstID = null;
            // Numbers the conditions 1, 2, 3 in the order they appear in the definition; each
            // value is written into its CONDITION as SEQUENCENUMBER.
            int ConditionSequenceNum = 1;

            TransitionInfoXMLBuilder = new StringBuilder(1000);

            TransitionStringReader = new StringReader(TransitionXML);
            // With XmlResolver set to null, no DTD or external entity is fetched while parsing;
            // TransitionXML that is not well-formed makes this throw XmlException.
            TransitionXPathDoc = new XPathDocument(XmlReader.Create(TransitionStringReader, new XmlReaderSettings { XmlResolver = null }));

            TransitionNav = TransitionXPathDoc.CreateNavigator();

            // TransitionNav starts at the document root, so this finds only a root element named
            // TRANSITION. TransitionNameNav keeps pointing at it, while TransitionNav is reused
            // below for each child field.
            TransitionNameNav = TransitionNav.SelectSingleNode("TRANSITION");
            if (TransitionNameNav != null)
            {
                // The verbatim literal keeps its line breaks and indentation in the output. It
                // contains no braces, so AppendFormat with no arguments writes it unchanged.
                TransitionInfoXMLBuilder.AppendFormat(@"<OPERATION>
                                                <OBJECTNAME>ENTITY</OBJECTNAME>
                                                <METHOD>CREATEDATA</METHOD>
                                                <PARAM Name='INPUTXML'>
                                                    <TRANSITION>");

                // TRANSITIONID is taken only from the input, never from the definition; without an
                // input ID the operation carries none.
                if (InputTransitionNav!=null && InputTransitionNav.SelectSingleNode("TRANSITIONID") != null)
                {
                    TransitionInfoXMLBuilder.AppendFormat("<TRANSITIONID>{0}</TRANSITIONID>", SecurityElement.Escape(InputTransitionNav.SelectSingleNode("TRANSITIONID").Value));
                }
                
                TransitionNav = TransitionNameNav.SelectSingleNode("TRANSITIONNAME");

                // Definition first, input second: the else branch runs only when the definition's
                // TRANSITIONNAME is missing or empty. It checks only that the input node exists,
                // so an empty input value still yields an empty TRANSITIONNAME element. The same
                // pattern repeats for DESCRIPTION, QUANTITY and the two activity IDs.
                if (TransitionNav != null && ! string.IsNullOrEmpty( TransitionNav.Value))
                {
                    // Name and description pass through ALCommon.TrimAndReplaceSpecialChars. The
                    // other fields use SecurityElement.Escape, which replaces <, >, &, quote and
                    // apostrophe with entity references.
                    TransitionInfoXMLBuilder.AppendFormat("<TRANSITIONNAME>{0}</TRANSITIONNAME>", ALCommon.TrimAndReplaceSpecialChars( TransitionNav.Value));
                    TransitionNav = null;
                }
                else if ( InputTransitionNav != null && InputTransitionNav.SelectSingleNode("TRANSITIONNAME") != null)
                {
                    TransitionInfoXMLBuilder.AppendFormat("<TRANSITIONNAME>{0}</TRANSITIONNAME>", ALCommon.TrimAndReplaceSpecialChars(InputTransitionNav.SelectSingleNode("TRANSITIONNAME").Value));
                }

                TransitionNav = TransitionNameNav.SelectSingleNode("DESCRIPTION");

                if (TransitionNav != null && ! string.IsNullOrEmpty( TransitionNav.Value))
                {
                    TransitionInfoXMLBuilder.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(TransitionNav.Value));
                    TransitionNav = null;
                }
                else if (InputTransitionNav != null && InputTransitionNav.SelectSingleNode("DESCRIPTION") != null)
                {
                    TransitionInfoXMLBuilder.AppendFormat("<DESCRIPTION>{0}</DESCRIPTION>", ALCommon.TrimAndReplaceSpecialChars(InputTransitionNav.SelectSingleNode("DESCRIPTION").Value));
                }

                TransitionNav = TransitionNameNav.SelectSingleNode("QUANTITY");

                if (TransitionNav != null && !string.IsNullOrEmpty(TransitionNav.Value))
                {
                    TransitionInfoXMLBuilder.AppendFormat("<QUANTITY>{0}</QUANTITY>", SecurityElement.Escape(TransitionNav.Value));
                    TransitionNav = null;
                }
                else if (InputTransitionNav != null && InputTransitionNav.SelectSingleNode("QUANTITY") != null)
                {
                    TransitionInfoXMLBuilder.AppendFormat("<QUANTITY>{0}</QUANTITY>", SecurityElement.Escape(InputTransitionNav.SelectSingleNode("QUANTITY").Value));
                }

                TransitionNav = TransitionNameNav.SelectSingleNode("FROMACTIVITY/ACTIVITYID");

                if (TransitionNav != null && !string.IsNullOrEmpty(TransitionNav.Value))
                {
                    // The raw ID is kept before escaping because it is compared with the mapping
                    // values below.
                    FromActivityInstID = TransitionNav.Value;
                    TransitionInfoXMLBuilder.AppendFormat("<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>", SecurityElement.Escape(TransitionNav.Value));
                    TransitionNav = null;
                }
                else if (InputTransitionNav != null && InputTransitionNav.SelectSingleNode("FROMACTIVITY/ACTIVITYID") != null)
                {
                    FromActivityInstID = InputTransitionNav.SelectSingleNode("FROMACTIVITY/ACTIVITYID").Value;
                    TransitionInfoXMLBuilder.AppendFormat("<FROMACTIVITY TYPE='RELATION'>{0}</FROMACTIVITY>", SecurityElement.Escape(FromActivityInstID));
                }

                TransitionNav = TransitionNameNav.SelectSingleNode("TOACTIVITY/ACTIVITYID");

                if (TransitionNav != null && ! string.IsNullOrEmpty(TransitionNav.Value))
                {
                    ToActivityInstID = TransitionNav.Value;
                    TransitionInfoXMLBuilder.AppendFormat("<TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY>", SecurityElement.Escape(TransitionNav.Value));
                    TransitionNav = null;
                }
                else if (InputTransitionNav != null && InputTransitionNav.SelectSingleNode("TOACTIVITY/ACTIVITYID") != null)
                {
                    ToActivityInstID = InputTransitionNav.SelectSingleNode("TOACTIVITY/ACTIVITYID").Value;
                    TransitionInfoXMLBuilder.AppendFormat("<TOACTIVITY TYPE='RELATION'>{0}</TOACTIVITY>", SecurityElement.Escape(ToActivityInstID));
                }

                // Reverse lookup: an ID is replaced by the key of the entry whose value, as a
                // string, equals it. With an entry whose key is A1 and value I7, a FROMACTIVITY of
                // I7 becomes A1 for the graphic info, while the FROMACTIVITY element already
                // written keeps I7. An ID with no matching value is passed on unchanged.
                System.Collections.IDictionaryEnumerator ADIAITIdEnumerator = ActivityDef_ActivityInstMapping.GetEnumerator();

                while (ADIAITIdEnumerator.MoveNext())
                {
                    // ToString is called on every mapping value, so none may be null; keys are
                    // cast to string, so they must be strings.
                    if (ADIAITIdEnumerator.Value.ToString() == FromActivityInstID)
                    {
                        FromActivityInstID = (string)ADIAITIdEnumerator.Key;
                    }
                    else if (ADIAITIdEnumerator.Value.ToString() == ToActivityInstID)
                    {
                        ToActivityInstID = (string)ADIAITIdEnumerator.Key;
                    }
                }

                // GenerateGraphicInfoNodeForTransition gets the mapped keys, not the IDs written
                // above. Its returned markup is appended as is, after TOACTIVITY and before the
                // conditions.
                TransitionInfoXMLBuilder.Append(GenerateGraphicInfoNodeForTransition(XPDLNavigator, FromActivityInstID, ToActivityInstID));
                // Conditions are listed from the definition only; an input condition whose
                // ConditionDefinitionID matches no definition CONDITIONID is not emitted.
                ConditionNodeIter = TransitionNameNav.Select("TRANSITION_CONDITION/CONDITION");

                // The TRANSITION_CONDITION wrapper is written only when the definition has at
                // least one condition, so a transition without conditions has no such element at
                // all.
                if (ConditionNodeIter.Count > 0)
                {
                    TransitionInfoXMLBuilder.Append("<TRANSITION_CONDITION TYPE='RELATION'>");
                    while (ConditionNodeIter.MoveNext())
                    {
                        TransitionInfoXMLBuilder.Append("<CONDITION>");
                        ConditionNameNav = ConditionNodeIter.Current;
                        // Every definition CONDITION must have a CONDITIONID child; otherwise
                        // SelectSingleNode returns null and reading Value throws
                        // NullReferenceException.
                        ConditionDefID = ConditionNameNav.SelectSingleNode("CONDITIONID").Value;

                        if (InputTransitionNav != null)
                        {
                            // The input condition is matched by its ConditionDefinitionID
                            // attribute, compared with the definition's CONDITIONID inside a
                            // single-quoted XPath literal; only the first match is used.
                            ConditionNav = InputTransitionNav.SelectSingleNode("TRANSITION_CONDITION/CONDITION[@ConditionDefinitionID = '" + ConditionDefID + "']");

                            // A matching input condition replaces the definition's fields
                            // entirely: only its OPERATOR, VALUE and EXPRESSIONTYPE are written,
                            // under those names, and no SCHEMAID is produced.
                            if (ConditionNav != null)
                            {
                                TempNavigator = ConditionNav.SelectSingleNode("OPERATOR");

                                if (TempNavigator != null && ! string.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLBuilder.AppendFormat("<OPERATOR>{0}</OPERATOR>",SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }
                                TempNavigator = ConditionNav.SelectSingleNode("VALUE");

                                if (TempNavigator != null && ! string.IsNullOrEmpty(TempNavigator.Value ))
                                {
                                    TransitionInfoXMLBuilder.AppendFormat("<VALUE>{0}</VALUE>",SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }

                                TempNavigator = ConditionNav.SelectSingleNode("EXPRESSIONTYPE");

                                if (TempNavigator != null && !string.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLBuilder.AppendFormat("<EXPRESSIONTYPE>{0}</EXPRESSIONTYPE>", SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }
                            }
                            else
                            {
                                // No matching input condition, so the definition's fields are
                                // used. Here VALUE is written as CONDITIONVALUE and DATAFIELDID as
                                // SCHEMAID, so the element names differ from those in the input
                                // branch above.
                                TempNavigator = ConditionNameNav.SelectSingleNode("OPERATOR");

                                if (TempNavigator != null && ! string.IsNullOrEmpty( TempNavigator.Value ))
                                {
                                    TransitionInfoXMLBuilder.AppendFormat("<OPERATOR>{0}</OPERATOR>",SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }

                                TempNavigator = ConditionNameNav.SelectSingleNode("EXPRESSIONTYPE");

                                if (TempNavigator != null && !string.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLBuilder.AppendFormat("<EXPRESSIONTYPE>{0}</EXPRESSIONTYPE>", SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }

                                TempNavigator = ConditionNameNav.SelectSingleNode("VALUE");

                                if (TempNavigator != null && !string.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLBuilder.AppendFormat("<CONDITIONVALUE>{0}</CONDITIONVALUE>", SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }

                                TempNavigator = ConditionNameNav.SelectSingleNode("DATAFIELDID");

                                if (TempNavigator != null && !string.IsNullOrEmpty(TempNavigator.Value))
                                {
                                    TransitionInfoXMLBuilder.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", SecurityElement.Escape(TempNavigator.Value));
                                    TempNavigator = null;
                                }
                            }
                        }
                        else
                        {
                            // Without any input transition, the definition's condition is copied
                            // exactly as in the fallback branch above, with the same
                            // CONDITIONVALUE and SCHEMAID element names.
                            TempNavigator = ConditionNameNav.SelectSingleNode("OPERATOR");

                            if (TempNavigator != null && !string.IsNullOrEmpty(TempNavigator.Value))
                            {
                                TransitionInfoXMLBuilder.AppendFormat("<OPERATOR>{0}</OPERATOR>", SecurityElement.Escape(TempNavigator.Value));
                                TempNavigator = null;
                            }

                            TempNavigator = ConditionNameNav.SelectSingleNode("EXPRESSIONTYPE");

                            if (TempNavigator != null && !string.IsNullOrEmpty(TempNavigator.Value))
                            {
                                TransitionInfoXMLBuilder.AppendFormat("<EXPRESSIONTYPE>{0}</EXPRESSIONTYPE>", SecurityElement.Escape(TempNavigator.Value));
                                TempNavigator = null;
                            }

                            TempNavigator = ConditionNameNav.SelectSingleNode("VALUE");

                            if (TempNavigator != null && !string.IsNullOrEmpty(TempNavigator.Value))
                            {
                                TransitionInfoXMLBuilder.AppendFormat("<CONDITIONVALUE>{0}</CONDITIONVALUE>", SecurityElement.Escape(TempNavigator.Value));
                                TempNavigator = null;
                            }

                            TempNavigator = ConditionNameNav.SelectSingleNode("DATAFIELDID");

                            if (TempNavigator != null && !string.IsNullOrEmpty(TempNavigator.Value))
                            {
                                TransitionInfoXMLBuilder.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", SecurityElement.Escape(TempNavigator.Value));
                                TempNavigator = null;
                            }
                        }

                        // Written in both branches and for every condition, even one whose other
                        // fields were all empty. The counter is local, so numbering restarts at 1
                        // on each call.
                        TransitionInfoXMLBuilder.AppendFormat("<SEQUENCENUMBER>{0}</SEQUENCENUMBER>", ConditionSequenceNum.ToString());
                        ConditionSequenceNum ++;

                        TransitionInfoXMLBuilder.Append("</CONDITION>");

                    }

                    TransitionInfoXMLBuilder.Append("</TRANSITION_CONDITION>");
                }

                // ProcessInstanceID links the new transition to its process instance as a RELATION
                // element.
                TransitionInfoXMLBuilder.AppendFormat("<PROCESS_TRANSITION TYPE='RELATION'>{0}</PROCESS_TRANSITION>", SecurityElement.Escape(ProcessInstanceID));

                // Closes TRANSITION, PARAM and OPERATION; the \r\n and spaces between them appear
                // in the output as whitespace.
                TransitionInfoXMLBuilder.AppendFormat("</TRANSITION>\r\n                                            </PARAM>\r\n                                          </OPERATION>");

            }

            // Reached in every case; the builder is still empty when no TRANSITION root was found.
            TransitionInfoXML = TransitionInfoXMLBuilder.ToString();
        }

        /// <summary>
        /// Checks the transition restriction in ActivityInputXML against the activity with the same
        /// ACTIVITYID in ProcessDefinitionXML. Returns true when the input has no
        /// TRANSITIONRESTRICTION or the definition has no such activity. Returns false when the
        /// definition activity exists without a TRANSITIONRESTRICTION. A JOIN or SPLIT present in
        /// the input but not in the definition is accepted only when the input holds more than one
        /// transition into, respectively out of, the activity.
        /// </summary>
        private bool ValidateActivityForTransitionRestrictions(string ActivityInputXML, string ProcessDefinitionXML , string ActivityDefinitionID)
        {
            XmlDocument ActivityInputXMLDoc = null;
            XmlDocument ProcessDefinitionXMLDoc = null;
            XmlNode ActivityInpNode = null;
            XmlNode ActDefNode = null;
            XmlNode DefRestrictionNode = null;
            XmlNode InputSplitNode = null;
            XmlNode DefSplitNode = null;
            XmlNode InputJoinNode = null;
            XmlNode DefJoinNode = null;
            XmlNodeList TransitionNodeList = null;

            bool RetVal = true;

            ActivityInputXMLDoc = new XmlDocument();
            ProcessDefinitionXMLDoc = new XmlDocument();
            // Both documents resolve no external resources; LoadXml throws XmlException when
            // either string is not well-formed XML.
            ActivityInputXMLDoc.XmlResolver = null;
            ProcessDefinitionXMLDoc.XmlResolver = null;

            ActivityInputXMLDoc.LoadXml(ActivityInputXML);
            ProcessDefinitionXMLDoc.LoadXml(ProcessDefinitionXML);

            // ActivityDefinitionID is placed inside a single-quoted XPath literal. The descendant
            // axis from the document node searches the whole definition, and the first ACTIVITY in
            // document order is used.
            ActDefNode = ProcessDefinitionXMLDoc.SelectSingleNode("descendant::ACTIVITY[ACTIVITYID='" + ActivityDefinitionID + "']");

            // Only the first TRANSITIONRESTRICTION found anywhere in the input is examined,
            // whichever activity it sits under.
            ActivityInpNode = ActivityInputXMLDoc.SelectSingleNode("//ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION");
            if (ActivityInpNode != null)
            {
                InputJoinNode = ActivityInpNode.SelectSingleNode("JOIN");
                InputSplitNode = ActivityInpNode.SelectSingleNode("SPLIT");
                if (ActDefNode != null)
                {
                    DefRestrictionNode = ActDefNode.SelectSingleNode("ACTIVITY_TRANSITIONRESTRICTIONS/TRANSITIONRESTRICTION");
                    if (DefRestrictionNode != null)
                    {
                        // When the definition already has both JOIN and SPLIT, or the input has
                        // neither, neither check below runs and RetVal stays true.
                        DefJoinNode = DefRestrictionNode.SelectSingleNode("JOIN");
                        DefSplitNode = DefRestrictionNode.SelectSingleNode("SPLIT");

                        // A JOIN given in the input that the definition lacks needs at least two
                        // incoming transitions. For example, two TRANSITION elements whose
                        // TOACTIVITY/ACTIVITYID equals the activity give Count 2 and true; one
                        // such transition gives false.
                        if (DefJoinNode == null && InputJoinNode != null)
                        {
                            TransitionNodeList = ActivityInputXMLDoc.SelectNodes("descendant::PROCESS_TRANSITION/TRANSITION[TOACTIVITY/ACTIVITYID='" + ActivityDefinitionID + "']");
                            if (TransitionNodeList.Count > 1)
                            {
                                 RetVal = true;
                            }
                            else
                            {
                                RetVal = false;
                            }

                        }

                        // The split check runs after the join check and assigns RetVal again, so
                        // when both apply, the outgoing count decides. Outgoing transitions are
                        // those whose FROMACTIVITY/ACTIVITYID equals the activity, with the same
                        // more-than-one rule.
                        if (DefSplitNode == null && InputSplitNode != null)
                        {
                            TransitionNodeList = ActivityInputXMLDoc.SelectNodes("descendant::PROCESS_TRANSITION/TRANSITION[FROMACTIVITY/ACTIVITYID='" + ActivityDefinitionID + "']");
                            if (TransitionNodeList.Count > 1)
                            {
                                RetVal = true;
                            }
                            else
                            {
                                RetVal = false;
                            }

                        }

                    }
                    else
                    {
                        // A definition activity without any TRANSITIONRESTRICTION makes any
                        // restriction given in the input fail.
                        RetVal = false;
                    }
                }
                
            }
            return RetVal;
        }

        /// <summary> Adds participant data like participantID, cost, resourcecount etc to the participantXML </summary>
        /// <param name="ParticipantNodeIter">XPathNodeIterator containing the participant information</param>
        /// <param name="InputParticipantNav">XPathNavigator containing the resource information given in the input</param>
        /// <param name="ProcessStartDate">Start date of the process, used as the planned start of each resource</param>
        /// <param name="ParticipantXML">Contains the generated resource nodes</param>
        /// <returns>Always null.</returns>
        private string AddParticipantData(XPathNodeIterator ParticipantNodeIter, XPathNavigator InputParticipantNav, DateTime ProcessStartDate, out string ParticipantXML)
        {
            XPathNavigator ParticipantNav = null;
            XmlDocument ParticipantXMLDoc = null;
            XmlNode ProcessResourceNode = null;
            XmlNode ParticipantResourceNode = null;
            XmlNode PlannedFromNode = null;
            XmlNode PlannedToNode = null;
            XmlNode EffortNode = null;
            XmlNode UnitNode = null;
            XmlNode CostNode = null;
            XmlNode CostAmountNode = null;
            XmlNode CostUnitNode = null;
            XmlNode UserAssignedNode = null;
            XmlNode ResourceCountNode = null;
            XmlNode YearNode = null;
            XmlNode MonthNode = null;
            XmlNode DayNode = null;
            XmlNode HourNode = null;
            XmlNode MinuteNode = null;
            XmlNode SecondNode = null;
            XmlNode ResourceTypeNode = null;
            XmlNode ActualEffortNode = null;
            string ParticipantDefinitionID = null;
            string EffortValue = null;
            string ActualResourceXML = null;
            
            XmlAttribute AttributeIDAttrib = null;
            DateTime PlannedStartValue, PlannedEndValue;
            XmlNode NotesNode = null;
            XPathNodeIterator ActualResourceNodeIter = null;
            XPathNavigator ActualResourceNav = null;
            XPathNavigator TempNav = null;   

            // Every RESOURCE built below is appended to this in-memory document under
            // PROCESS_RESOURCE. Only the inner markup is handed back, so the PROCESS_RESOURCE
            // element and its TYPE attribute are not part of ParticipantXML.
            ParticipantXMLDoc = new XmlDocument();
            
            
            //creating root node
            ProcessResourceNode = ParticipantXMLDoc.CreateElement("PROCESS_RESOURCE");
            AttributeIDAttrib = ParticipantXMLDoc.CreateAttribute("TYPE");
            AttributeIDAttrib.InnerText = "RELATION";
            ProcessResourceNode.Attributes.Append(AttributeIDAttrib);
            ParticipantXMLDoc.AppendChild(ProcessResourceNode);

            // First pass: one RESOURCE per participant definition in ParticipantNodeIter. Its
            // defaults come from the definition and are then overridden by the input RESOURCE
            // whose ResourceDefinitionID equals PARTICIPANTID.
            while (ParticipantNodeIter.MoveNext())
            {
                ParticipantNav = ParticipantNodeIter.Current;
                				
                //Creating RESOURCE node under activity
                ParticipantResourceNode = ParticipantXMLDoc.CreateElement("RESOURCE");
                

                //Getting participantDefID
                ParticipantDefinitionID = ParticipantNav.SelectSingleNode("PARTICIPANTID").Value;
                // Each participant must have PARTICIPANTID, PARTICIPANTTYPE and extended
                // attributes named Effort, Cost, CostUnit and Count. A missing one makes
                // SelectSingleNode return null, and the Value read throws NullReferenceException.
                // The predicate picks the VALUE whose sibling EXTENDEDATTRIBUTENAME matches
                // exactly, so the names are case-sensitive.
                EffortValue = ParticipantNav.SelectSingleNode("PARTICIPANT_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE/VALUE[parent::node()/EXTENDEDATTRIBUTENAME='Effort']").Value;

                ResourceTypeNode = ParticipantXMLDoc.CreateElement("RESOURCETYPE");
                ResourceTypeNode.InnerText = ParticipantNav.SelectSingleNode("PARTICIPANTTYPE").Value;

                //creating effort, unit and cost nodes
                EffortNode = ParticipantXMLDoc.CreateElement("PLANNEDEFFORT");
                EffortNode.InnerText = EffortValue;

                // EFFORTUNITS starts empty; only an input override gives it text.
                UnitNode = ParticipantXMLDoc.CreateElement("EFFORTUNITS");

                CostNode = ParticipantXMLDoc.CreateElement("COST");
                CostAmountNode = ParticipantXMLDoc.CreateElement("AMOUNT");
                CostUnitNode = ParticipantXMLDoc.CreateElement("CURRENCY");

                // Within COST, AMOUNT comes before CURRENCY here.
                CostNode.AppendChild(CostAmountNode);
                CostNode.AppendChild(CostUnitNode);

                CostAmountNode.InnerText = ParticipantNav.SelectSingleNode("PARTICIPANT_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE/VALUE[parent::node()/EXTENDEDATTRIBUTENAME='Cost']").Value;
                CostUnitNode.InnerText = ParticipantNav.SelectSingleNode("PARTICIPANT_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE/VALUE[parent::node()/EXTENDEDATTRIBUTENAME='CostUnit']").Value;

                UserAssignedNode = ParticipantXMLDoc.CreateElement("USERASSIGNED");
                // Definition-based resources get FALSE, and no input override changes it, because
                // USERASSIGNED is not read from the matched input resource.
                UserAssignedNode.InnerText = "FALSE";

                ResourceCountNode = ParticipantXMLDoc.CreateElement("RESOURCECOUNT");
                ResourceCountNode.InnerText = ParticipantNav.SelectSingleNode("PARTICIPANT_EXTENDEDATTRIBUTE/EXTENDEDATTRIBUTE/VALUE[parent::node()/EXTENDEDATTRIBUTENAME='Count']").Value ;

                NotesNode = ParticipantXMLDoc.CreateElement("NOTES");

                // Children are appended before any override sets their text, so later input values
                // change these same nodes and the order stays fixed. That order is NOTES,
                // RESOURCETYPE, PLANNEDEFFORT, EFFORTUNITS, COST, USERASSIGNED, RESOURCECOUNT,
                // PLANNEDFROM and PLANNEDTO. ACTUALEFFORT and ACTUAL_RESOURCE come last when
                // present.
                ParticipantResourceNode.AppendChild(NotesNode);
                ParticipantResourceNode.AppendChild(ResourceTypeNode);


                ParticipantResourceNode.AppendChild(EffortNode);
                ParticipantResourceNode.AppendChild(UnitNode);
                ParticipantResourceNode.AppendChild(CostNode);
                ParticipantResourceNode.AppendChild(UserAssignedNode);
                ParticipantResourceNode.AppendChild(ResourceCountNode);


                // Selects the document element by name; it is the same node as
                // ProcessResourceNode.
                ParticipantXMLDoc.SelectSingleNode("PROCESS_RESOURCE").AppendChild(ParticipantResourceNode);

                //Creating PlannedFromNode
                PlannedFromNode = ParticipantXMLDoc.CreateElement("PLANNEDFROM");

                YearNode = ParticipantXMLDoc.CreateElement("YEAR");
                MonthNode = ParticipantXMLDoc.CreateElement("MONTH");
                DayNode = ParticipantXMLDoc.CreateElement("DAY");
                HourNode = ParticipantXMLDoc.CreateElement("HOUR");
                MinuteNode = ParticipantXMLDoc.CreateElement("MINUTE");
                SecondNode = ParticipantXMLDoc.CreateElement("SECOND");

                PlannedFromNode.AppendChild(YearNode);
                PlannedFromNode.AppendChild(MonthNode);
                PlannedFromNode.AppendChild(DayNode);
                PlannedFromNode.AppendChild(HourNode);
                PlannedFromNode.AppendChild(MinuteNode);
                PlannedFromNode.AppendChild(SecondNode);

                // Date parts are written with ToString and no padding. For example, month 3 and
                // minute 7 come out as 3 and 7, not 03 and 07.
                YearNode.InnerText = ProcessStartDate.Year.ToString();
                MonthNode.InnerText = ProcessStartDate.Month.ToString();
                DayNode.InnerText = ProcessStartDate.Day.ToString();
                HourNode.InnerText = ProcessStartDate.Hour.ToString();
                MinuteNode.InnerText = ProcessStartDate.Minute.ToString();
                SecondNode.InnerText = ProcessStartDate.Second.ToString();

                ParticipantResourceNode.AppendChild(PlannedFromNode);

                //Creating PlannedToNode
                PlannedStartValue=ProcessStartDate; 
                // The planned end is whatever GetDueDate returns for the process start and this
                // participant's Effort text. PlannedStartValue and PlannedEndValue are also passed
                // to GetActualResource below.
                GetDueDate(PlannedStartValue, EffortValue, out PlannedEndValue);

                PlannedToNode = ParticipantXMLDoc.CreateElement("PLANNEDTO");

                YearNode = ParticipantXMLDoc.CreateElement("YEAR");
                MonthNode = ParticipantXMLDoc.CreateElement("MONTH");
                DayNode = ParticipantXMLDoc.CreateElement("DAY");
                HourNode = ParticipantXMLDoc.CreateElement("HOUR");
                MinuteNode = ParticipantXMLDoc.CreateElement("MINUTE");
                SecondNode = ParticipantXMLDoc.CreateElement("SECOND");

                YearNode.InnerText = PlannedEndValue.Year.ToString();
                MonthNode.InnerText = PlannedEndValue.Month.ToString();
                DayNode.InnerText = PlannedEndValue.Day.ToString();
                HourNode.InnerText = PlannedEndValue.Hour.ToString();
                MinuteNode.InnerText = PlannedEndValue.Minute.ToString();
                SecondNode.InnerText = PlannedEndValue.Second.ToString();

                // Appending PLANNEDTO before filling it changes nothing in the result, because the
                // DOM node is live; its children still go in YEAR-to-SECOND order.
                ParticipantResourceNode.AppendChild(PlannedToNode);

                PlannedToNode.AppendChild(YearNode);
                PlannedToNode.AppendChild(MonthNode);
                PlannedToNode.AppendChild(DayNode);
                PlannedToNode.AppendChild(HourNode);
                PlannedToNode.AppendChild(MinuteNode);
                PlannedToNode.AppendChild(SecondNode);

                // Without input navigator, the definition defaults stand and no ACTUALEFFORT or
                // ACTUAL_RESOURCE is added.
                if (InputParticipantNav != null)
                {
                    // Input resources are matched by ResourceDefinitionID inside a single-quoted
                    // XPath literal. Only the first match is used; any further input resource with
                    // the same ID is left for the second pass below.
                    TempNav = InputParticipantNav.SelectSingleNode("PROCESS_RESOURCE/RESOURCE[@ResourceDefinitionID='" + ParticipantDefinitionID + "']");

                    if (TempNav != null)
                    {
                        // Each override applies only when the input element exists; an existing
                        // but empty element replaces the default with empty text.
                        if (TempNav.SelectSingleNode("RESOURCECOUNT") != null)
                        {
                            ResourceCountNode.InnerText = TempNav.SelectSingleNode("RESOURCECOUNT").Value;

                        }

                        // An input COST must contain both CURRENCY and AMOUNT; otherwise the Value
                        // read throws NullReferenceException.
                        if (TempNav.SelectSingleNode("COST") != null)
                        {
                            CostUnitNode.InnerText = TempNav.SelectSingleNode("COST/CURRENCY").Value;
                            CostAmountNode.InnerText = TempNav.SelectSingleNode("COST/AMOUNT").Value;
                        }

                        // Overriding PLANNEDEFFORT does not recompute PLANNEDTO, which was already
                        // derived from the definition's Effort.
                        if (TempNav.SelectSingleNode("PLANNEDEFFORT") != null)
                        {
                            EffortNode.InnerText = TempNav.SelectSingleNode("PLANNEDEFFORT").Value;
                        }

                        // ACTUALEFFORT has no definition default, so it is created only from the
                        // input and lands after PLANNEDTO.
                        if (TempNav.SelectSingleNode("ACTUALEFFORT") != null)
                        {
                            ActualEffortNode = ParticipantXMLDoc.CreateElement("ACTUALEFFORT");
                            ActualEffortNode.InnerText = TempNav.SelectSingleNode("ACTUALEFFORT").Value;
                            ParticipantResourceNode.AppendChild(ActualEffortNode);
                        }

                        if (TempNav.SelectSingleNode("EFFORTUNITS") != null)
                        {
                            UnitNode.InnerText = TempNav.SelectSingleNode("EFFORTUNITS").Value;
                        }

                        if (TempNav.SelectSingleNode("NOTES") != null)
                        {
                            NotesNode.InnerText = TempNav.SelectSingleNode("NOTES").Value;
                        }

                        // The nested ACTUAL_RESOURCE is rebuilt by GetActualResource with the same
                        // planned start and end, and the returned fragment is parsed into this
                        // element through InnerXml.
                        if (TempNav.SelectSingleNode("ACTUAL_RESOURCE") != null)
                        {
                            XmlNode ActualResourceNode = null;
                            ActualResourceNode = ParticipantXMLDoc.CreateElement("ACTUAL_RESOURCE");
                            ParticipantResourceNode.AppendChild(ActualResourceNode);
                            AttributeIDAttrib = ParticipantXMLDoc.CreateAttribute("TYPE");
                            AttributeIDAttrib.InnerText = "RELATION";
                            ActualResourceNode.Attributes.Append(AttributeIDAttrib);

                            GetActualResource(TempNav.SelectSingleNode("ACTUAL_RESOURCE"), PlannedStartValue, PlannedEndValue, out ActualResourceXML);
                            ActualResourceNode.InnerXml = ActualResourceXML;
                        }

                        // Removing the consumed input resource keeps the second pass from adding
                        // it again, and it also changes the caller's input. This needs an editable
                        // navigator, such as one over an XmlDocument; a navigator over an
                        // XPathDocument is read-only, and DeleteSelf then throws
                        // NotSupportedException.
                        TempNav.DeleteSelf();
                    }



                }
            }

            //Adding All other Resource
            if (InputParticipantNav != null)
            {
                // Second pass: every input RESOURCE still present becomes its own RESOURCE built
                // only from its own elements. These are the input resources with no matching
                // participant definition, or with a repeated ID.
                ActualResourceNodeIter = InputParticipantNav.Select("PROCESS_RESOURCE/RESOURCE");

                if (ActualResourceNodeIter.Count > 0)
                {
                    ArrayList ActualResourceNavList = new ArrayList();
                    while (ActualResourceNodeIter.MoveNext())
                    {
                        ActualResourceNav = ActualResourceNodeIter.Current;

                        //add new resource node in that activity for each resource
                        ParticipantResourceNode = ParticipantXMLDoc.CreateElement("RESOURCE");
                        ParticipantXMLDoc.SelectSingleNode("PROCESS_RESOURCE").AppendChild(ParticipantResourceNode);

                        // Unlike the first pass, each element is created only when the input has
                        // it. A missing RESOURCETYPE, PLANNEDEFFORT, ACTUALEFFORT, EFFORTUNITS,
                        // RESOURCECOUNT or NOTES is absent from the output.
                        TempNav = ActualResourceNav.SelectSingleNode("RESOURCETYPE");

                        if (TempNav != null)
                        {
                            ResourceTypeNode = ParticipantXMLDoc.CreateElement("RESOURCETYPE");
                            ResourceTypeNode.InnerText = TempNav.Value;
                            ParticipantResourceNode.AppendChild(ResourceTypeNode);
                            TempNav = null;
                        }

                        //Creating PlannedFromNode
                        PlannedFromNode = ParticipantXMLDoc.CreateElement("PLANNEDFROM");

                        YearNode = ParticipantXMLDoc.CreateElement("YEAR");
                        MonthNode = ParticipantXMLDoc.CreateElement("MONTH");
                        DayNode = ParticipantXMLDoc.CreateElement("DAY");
                        HourNode = ParticipantXMLDoc.CreateElement("HOUR");
                        MinuteNode = ParticipantXMLDoc.CreateElement("MINUTE");
                        SecondNode = ParticipantXMLDoc.CreateElement("SECOND");

                        PlannedFromNode.AppendChild(YearNode);
                        PlannedFromNode.AppendChild(MonthNode);
                        PlannedFromNode.AppendChild(DayNode);
                        PlannedFromNode.AppendChild(HourNode);
                        PlannedFromNode.AppendChild(MinuteNode);
                        PlannedFromNode.AppendChild(SecondNode);

                        // PLANNEDFROM and PLANNEDTO are always written here, from ProcessStartDate
                        // and GetDueDate, whatever planned dates the input resource holds.
                        YearNode.InnerText = ProcessStartDate.Year.ToString();
                        MonthNode.InnerText = ProcessStartDate.Month.ToString();
                        DayNode.InnerText = ProcessStartDate.Day.ToString();
                        HourNode.InnerText = ProcessStartDate.Hour.ToString();
                        MinuteNode.InnerText = ProcessStartDate.Minute.ToString();
                        SecondNode.InnerText = ProcessStartDate.Second.ToString();

                        ParticipantResourceNode.AppendChild(PlannedFromNode);

                        //Creating PlannedToNode
                        PlannedStartValue = ProcessStartDate;
                        // GetDueDate receives the same start and the current EffortValue. The
                        // resulting end date is used for PLANNEDTO and for any ACTUAL_RESOURCE
                        // below.
                        GetDueDate(PlannedStartValue, EffortValue, out PlannedEndValue);

                        PlannedToNode = ParticipantXMLDoc.CreateElement("PLANNEDTO");

                        YearNode = ParticipantXMLDoc.CreateElement("YEAR");
                        MonthNode = ParticipantXMLDoc.CreateElement("MONTH");
                        DayNode = ParticipantXMLDoc.CreateElement("DAY");
                        HourNode = ParticipantXMLDoc.CreateElement("HOUR");
                        MinuteNode = ParticipantXMLDoc.CreateElement("MINUTE");
                        SecondNode = ParticipantXMLDoc.CreateElement("SECOND");

                        YearNode.InnerText = PlannedEndValue.Year.ToString();
                        MonthNode.InnerText = PlannedEndValue.Month.ToString();
                        DayNode.InnerText = PlannedEndValue.Day.ToString();
                        HourNode.InnerText = PlannedEndValue.Hour.ToString();
                        MinuteNode.InnerText = PlannedEndValue.Minute.ToString();
                        SecondNode.InnerText = PlannedEndValue.Second.ToString();

                        ParticipantResourceNode.AppendChild(PlannedToNode);

                        PlannedToNode.AppendChild(YearNode);
                        PlannedToNode.AppendChild(MonthNode);
                        PlannedToNode.AppendChild(DayNode);
                        PlannedToNode.AppendChild(HourNode);
                        PlannedToNode.AppendChild(MinuteNode);
                        PlannedToNode.AppendChild(SecondNode);


                        TempNav = ActualResourceNav.SelectSingleNode("PLANNEDEFFORT");

                        if (TempNav != null)
                        {
                            EffortNode = ParticipantXMLDoc.CreateElement("PLANNEDEFFORT");
                            EffortNode.InnerText = TempNav.Value;
                            ParticipantResourceNode.AppendChild(EffortNode);
                            TempNav = null;
                        }

                        TempNav = ActualResourceNav.SelectSingleNode("ACTUALEFFORT");

                        if (TempNav != null)
                        {
                            ActualEffortNode = ParticipantXMLDoc.CreateElement("ACTUALEFFORT");
                            ActualEffortNode.InnerText = TempNav.Value;
                            ParticipantResourceNode.AppendChild(ActualEffortNode);
                            TempNav = null;
                        }

                        TempNav = ActualResourceNav.SelectSingleNode("EFFORTUNITS");

                        if (TempNav != null)
                        {
                            UnitNode = ParticipantXMLDoc.CreateElement("EFFORTUNITS");
                            UnitNode.InnerText = TempNav.Value;
                            ParticipantResourceNode.AppendChild(UnitNode);
                            TempNav = null;
                        }

                        // COST is written with CURRENCY before AMOUNT, and a missing child gets a
                        // default: CURRENCY None and AMOUNT 0.
                        TempNav = ActualResourceNav.SelectSingleNode("COST");

                        if (TempNav != null)
                        {
                            CostNode = ParticipantXMLDoc.CreateElement("COST");
                            CostUnitNode = ParticipantXMLDoc.CreateElement("CURRENCY");

                            if (TempNav.SelectSingleNode("CURRENCY") != null)
                            {
                                CostUnitNode.InnerText = TempNav.SelectSingleNode("CURRENCY").Value;
                            }
                            else
                            {
                                CostUnitNode.InnerText = "None";
                            }

                            CostAmountNode = ParticipantXMLDoc.CreateElement("AMOUNT");

                            if (TempNav.SelectSingleNode("AMOUNT") != null)
                            {
                                CostAmountNode.InnerText = TempNav.SelectSingleNode("AMOUNT").Value;
                            }
                            else
                            {
                                CostAmountNode.InnerText = "0";
                            }

                            CostNode.AppendChild(CostUnitNode);
                            CostNode.AppendChild(CostAmountNode);
                            ParticipantResourceNode.AppendChild(CostNode);
                            TempNav = null;
                        }

                        // USERASSIGNED is always present; without an input value it reads False.
                        UserAssignedNode = ParticipantXMLDoc.CreateElement("USERASSIGNED");
                        ParticipantResourceNode.AppendChild(UserAssignedNode);
                        TempNav = ActualResourceNav.SelectSingleNode("USERASSIGNED");
                        if (TempNav != null)
                        {

                            UserAssignedNode.InnerText = TempNav.Value;
                            TempNav = null;

                        }

                        else
                        {
                            UserAssignedNode.InnerText = "False";
                        }

                        TempNav = ActualResourceNav.SelectSingleNode("RESOURCECOUNT");

                        if (TempNav != null)
                        {
                            ResourceCountNode = ParticipantXMLDoc.CreateElement("RESOURCECOUNT");
                            ResourceCountNode.InnerText = TempNav.Value;
                            ParticipantResourceNode.AppendChild(ResourceCountNode);
                            TempNav = null;

                        }

                        TempNav = ActualResourceNav.SelectSingleNode("NOTES");

                        if (TempNav != null)
                        {
                            NotesNode = ParticipantXMLDoc.CreateElement("NOTES");
                            NotesNode.InnerText = TempNav.Value;
                            ParticipantResourceNode.AppendChild(NotesNode);
                            TempNav = null;
                        }

                        // Same handling as in the first pass: GetActualResource fills the new
                        // ACTUAL_RESOURCE element using this resource's planned dates.
                        if (ActualResourceNav.SelectSingleNode("ACTUAL_RESOURCE") != null)
                        {
                            XmlNode ActualResourceNode = null;
                            ActualResourceNode = ParticipantXMLDoc.CreateElement("ACTUAL_RESOURCE");
                            ParticipantResourceNode.AppendChild(ActualResourceNode);
                            AttributeIDAttrib = ParticipantXMLDoc.CreateAttribute("TYPE");
                            AttributeIDAttrib.InnerText = "RELATION";
                            ActualResourceNode.Attributes.Append(AttributeIDAttrib);
                            GetActualResource(ActualResourceNav.SelectSingleNode("ACTUAL_RESOURCE"), PlannedStartValue, PlannedEndValue, out ActualResourceXML);
                            ActualResourceNode.InnerXml = ActualResourceXML;
                        }

                        // Each node is deleted after the loop, once the iterator is done with it.
                        ActualResourceNavList.Add(ActualResourceNav.Clone());
                    }

                    // After this loop, InputParticipantNav has no PROCESS_RESOURCE/RESOURCE nodes
                    // left: the first pass deleted the matched ones and this removes the rest.
                    foreach (XPathNavigator DeleteNav in ActualResourceNavList)
                    {
                        DeleteNav.DeleteSelf();
                    }

                }
            }
            // ParticipantXML holds the RESOURCE elements without their PROCESS_RESOURCE wrapper.
            // With no participants and no input resources, it is the empty string.
            ParticipantXML = ProcessResourceNode.InnerXml;

            
            return null;
        }

        /// <summary>Gets actual resource details of the UserTask</summary>
        /// <param name="ActualResourceNavigator">Navigator of ACTUAL_RESOURCE containing the resource details</param>
        /// <param name="StartDate">planned start date of the activity</param>
        /// <param name="EndDate">planned end date of the activity</param>
        /// <param name="ActualResourceXML">generated XML</param>
        /// <returns>Always null.</returns>
        private string GetActualResource(XPathNavigator ActualResourceNavigator, DateTime StartDate, DateTime EndDate, out string ActualResourceXML)
        {
            XmlDocument ActResourceXMLDoc = null;
            XPathNodeIterator ActResourceRcrdNode = null;
            XPathNavigator CrntActualResourceNode = null;
            XmlNode ActualResourceRoot = null;
            XmlNode StartDateTime = null;
            XmlNode EndDateTime = null;
            XmlNode ResourceCount = null;
            XmlNode UserAssigned = null;
            XmlNode ActualEffort = null;
            XmlNode Notes = null;
            XmlNode ResourceTypeNode =null;
            XmlNode ResourceCostNode = null;
            XmlNode CostUnitNode = null;
            XmlNode CostAmountNode = null;
            XmlNode EffortNode = null;
            XmlNode UnitNode = null;
            XmlNode ResourceNode = null;
            XmlNode DayNode = null;
            XmlNode YearNode = null;
            XmlNode MonthNode = null;
            XmlNode HourNode =null;
            XmlNode MinuteNode = null;
            XmlNode SecondNode = null;
            
            // A separate document builds the copy. Only the inner markup of its ACTUAL_RESOURCE
            // root is returned, and the caller parses that into its own ACTUAL_RESOURCE element.
            ActResourceXMLDoc = new XmlDocument();

            //Create the Root node
            ActualResourceRoot = ActResourceXMLDoc.CreateElement("ACTUAL_RESOURCE");
            ActResourceXMLDoc.AppendChild(ActualResourceRoot);

            // Only direct RESOURCE children of the given node are copied, and anything else under
            // it is dropped. With no RESOURCE children, ActualResourceXML is the empty string.
            ActResourceRcrdNode = ActualResourceNavigator.Select("RESOURCE");
            while (ActResourceRcrdNode.MoveNext())
            {
                CrntActualResourceNode = ActResourceRcrdNode.Current;

                if (CrntActualResourceNode != null)
                {

                    //Creating Resource Node under ActualResource Node
                    ResourceNode = ActResourceXMLDoc.CreateElement("RESOURCE");
                    ActualResourceRoot.AppendChild(ResourceNode);
                    ResourceTypeNode = ActResourceXMLDoc.CreateElement("RESOURCETYPE");


                    // RESOURCETYPE is appended only when the input has one.
                    if (CrntActualResourceNode.SelectSingleNode("RESOURCETYPE") != null)
                    {
                        ResourceTypeNode.InnerText = CrntActualResourceNode.SelectSingleNode("RESOURCETYPE").Value;
                        ResourceNode.AppendChild(ResourceTypeNode);
                    }
                    else
                    {
                        ResourceTypeNode.InnerText = "";
                    }



                    // The input's PLANNEDFROM acts only as a flag: its content is ignored, and the
                    // date written is StartDate, the planned start passed by the caller. Children
                    // go in HOUR, MINUTE, SECOND, DAY, MONTH, YEAR order, unlike the YEAR-first
                    // order used in AddParticipantData.
                    if (CrntActualResourceNode.SelectSingleNode("PLANNEDFROM") != null)
                    {
                        StartDateTime = ActResourceXMLDoc.CreateElement("PLANNEDFROM");
                        HourNode = ActResourceXMLDoc.CreateElement("HOUR");
                        MinuteNode = ActResourceXMLDoc.CreateElement("MINUTE");
                        SecondNode = ActResourceXMLDoc.CreateElement("SECOND");
                        DayNode = ActResourceXMLDoc.CreateElement("DAY");
                        MonthNode = ActResourceXMLDoc.CreateElement("MONTH");
                        YearNode = ActResourceXMLDoc.CreateElement("YEAR");


                        HourNode.InnerText = StartDate.Hour.ToString();
                        MinuteNode.InnerText = StartDate.Minute.ToString();
                        SecondNode.InnerText = StartDate.Second.ToString();
                        DayNode.InnerText = StartDate.Day.ToString();
                        MonthNode.InnerText = StartDate.Month.ToString();
                        YearNode.InnerText = StartDate.Year.ToString();

                        StartDateTime.AppendChild(HourNode);
                        StartDateTime.AppendChild(MinuteNode);
                        StartDateTime.AppendChild(SecondNode);
                        StartDateTime.AppendChild(DayNode);
                        StartDateTime.AppendChild(MonthNode);
                        StartDateTime.AppendChild(YearNode);
                        ResourceNode.AppendChild(StartDateTime);
                    }

                    // Likewise, PLANNEDTO is written from EndDate whenever the input has one,
                    // whatever its content.
                    if (CrntActualResourceNode.SelectSingleNode("PLANNEDTO") != null)
                    {
                        EndDateTime = ActResourceXMLDoc.CreateElement("PLANNEDTO");
                        HourNode = ActResourceXMLDoc.CreateElement("HOUR");
                        MinuteNode = ActResourceXMLDoc.CreateElement("MINUTE");
                        SecondNode = ActResourceXMLDoc.CreateElement("SECOND");
                        DayNode = ActResourceXMLDoc.CreateElement("DAY");
                        MonthNode = ActResourceXMLDoc.CreateElement("MONTH");
                        YearNode = ActResourceXMLDoc.CreateElement("YEAR");

                        HourNode.InnerText = EndDate.Hour.ToString();
                        MinuteNode.InnerText = EndDate.Minute.ToString();
                        SecondNode.InnerText = EndDate.Second.ToString();
                        DayNode.InnerText = EndDate.Day.ToString();
                        MonthNode.InnerText = EndDate.Month.ToString();
                        YearNode.InnerText = EndDate.Year.ToString();

                        EndDateTime.AppendChild(HourNode);
                        EndDateTime.AppendChild(MinuteNode);
                        EndDateTime.AppendChild(SecondNode);
                        EndDateTime.AppendChild(DayNode);
                        EndDateTime.AppendChild(MonthNode);
                        EndDateTime.AppendChild(YearNode);
                        ResourceNode.AppendChild(EndDateTime);
                    }

                    // The remaining fields are copied value for value and only when present. Their
                    // order is PLANNEDEFFORT, ACTUALEFFORT, EFFORTUNITS, COST, RESOURCECOUNT,
                    // USERASSIGNED, NOTES, whatever their order in the input.
                    if (CrntActualResourceNode.SelectSingleNode("PLANNEDEFFORT") != null)
                    {
                        EffortNode = ActResourceXMLDoc.CreateElement("PLANNEDEFFORT");
                        EffortNode.InnerText = CrntActualResourceNode.SelectSingleNode("PLANNEDEFFORT").Value;
                        ResourceNode.AppendChild(EffortNode);
                    }

                    if (CrntActualResourceNode.SelectSingleNode("ACTUALEFFORT") != null)
                    {
                        ActualEffort = ActResourceXMLDoc.CreateElement("ACTUALEFFORT");
                        ActualEffort.InnerText = CrntActualResourceNode.SelectSingleNode("ACTUALEFFORT").Value;
                        ResourceNode.AppendChild(ActualEffort);
                    }

                    if (CrntActualResourceNode.SelectSingleNode("EFFORTUNITS") != null)
                    {
                        UnitNode = ActResourceXMLDoc.CreateElement("EFFORTUNITS");
                        UnitNode.InnerText = CrntActualResourceNode.SelectSingleNode("EFFORTUNITS").Value;
                        ResourceNode.AppendChild(UnitNode);
                    }

                    // An input COST must hold both CURRENCY and AMOUNT; a missing child makes the
                    // Value read throw NullReferenceException. No defaults are filled in here,
                    // unlike the second pass of AddParticipantData.
                    if (CrntActualResourceNode.SelectSingleNode("COST") != null)
                    {
                        ResourceCostNode = ActResourceXMLDoc.CreateElement("COST");
                        CostUnitNode = ActResourceXMLDoc.CreateElement("CURRENCY");
                        CostAmountNode = ActResourceXMLDoc.CreateElement("AMOUNT");

                        ResourceCostNode.AppendChild(CostUnitNode);
                        ResourceCostNode.AppendChild(CostAmountNode);

                        CostUnitNode.InnerText = CrntActualResourceNode.SelectSingleNode("COST/CURRENCY").Value;
                        CostAmountNode.InnerText = CrntActualResourceNode.SelectSingleNode("COST/AMOUNT").Value;
                        ResourceNode.AppendChild(ResourceCostNode);
                    }

                    if (CrntActualResourceNode.SelectSingleNode("RESOURCECOUNT") != null)
                    {
                        ResourceCount = ActResourceXMLDoc.CreateElement("RESOURCECOUNT");
                        ResourceCount.InnerText = CrntActualResourceNode.SelectSingleNode("RESOURCECOUNT").Value;
                        ResourceNode.AppendChild(ResourceCount);
                    }

                    if (CrntActualResourceNode.SelectSingleNode("USERASSIGNED") != null)
                    {
                        UserAssigned = ActResourceXMLDoc.CreateElement("USERASSIGNED");
                        UserAssigned.InnerText = CrntActualResourceNode.SelectSingleNode("USERASSIGNED").Value;
                        ResourceNode.AppendChild(UserAssigned);
                    }

                    //Notes
                    if (CrntActualResourceNode.SelectSingleNode("NOTES") != null)
                    {
                        Notes = ActResourceXMLDoc.CreateElement("NOTES");
                        Notes.InnerText = CrntActualResourceNode.SelectSingleNode("NOTES").Value;
                        ResourceNode.AppendChild(Notes);
                    }
                }
            }
            // InnerXml serializes text set through InnerText in escaped form, so values containing
            // & or < come back intact when the caller assigns this string to InnerXml.
            ActualResourceXML = ActualResourceRoot.InnerXml;

            return null;
        }

        #endregion Private methods

    }

}
