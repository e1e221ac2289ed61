/*
 * Builds the XML text of entity search requests and of a status-change message for the process
 * manager, and sends that message on. Three private builders return search documents as strings:
 * one for a single activity with its subflow, process, sibling activities, transitions and
 * definition IDs; a narrower activity search that keeps only the process and its subflow link; and
 * one for a workflow process with its activities. Each search embeds the SessionID, UserID,
 * TenantName and CurrentLanguage members as they stand at call time, so these must be set before a
 * builder runs. Only AddMessageToProcessInfrastructureQ sends anything: it wraps a status change
 * in XML and passes it to a MediaRequestRouter, returning the router's reply unchanged.
 */
using System.Xml;
using System.Text;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {      


        /// <summary>
        /// Create xml for the Given Activity id
        /// </summary>
        /// <param name="str_ActivityID">Activity id</param>
        /// <returns>activity Search xml</returns>
        private string getSearchXMLForActivity(string str_ActivityID)
        {
            // The builder starts as null and is created on the next line, so nothing reads it
            // before it holds an instance.
            StringBuilder strBldr_srchStr = null;
            // The capacity of 100 is only a starting size. The template appended below is several
            // thousand characters long, so the builder grows on the first append, and the length
            // of the result is not limited by this number.
            strBldr_srchStr = new StringBuilder(100);
            // The template is passed to AppendFormat with the activity ID as the only argument,
            // and {0} inside EXPRESSIONVALUE is the single placeholder meant to be filled. The
            // session attributes are joined into the format string itself before formatting, so
            // any brace in TenantName or CurrentLanguage would be read as format syntax. The
            // activity ID is inserted as it is, without XML escaping. The filter matches
            // ACTIVITYID EQUALTO the given value with ISCASESENSITIVE False. AUTHORIZATIONREQUIRED
            // is FALSE, while PRIVILEGENAME still asks for READ. For example, an ID of A17
            // produces <EXPRESSIONVALUE>A17</EXPRESSIONVALUE>.
            strBldr_srchStr.AppendFormat("<SEARCH>" +
	                                    @"<TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO SessionID='" + SessionID.ToString() + @"' UserID='" + UserID.ToString() + @"' TenantName='" + TenantName + @"' Language='" + CurrentLanguage + @"'/>
	                                    <TARGETENTITY>
		                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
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
				                                    <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
				                                    <ALIAS>ACTIVITYTYPE</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
				                                    <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
			                                    </EXPRESSION>
		                                    </SELECTLIST>
		                                    <FILTERLIST>
			                                    <FILTER>
				                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                    <OPERATOR>EQUALTO</OPERATOR>
				                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                    <FILTERID>1</FILTERID>
			                                    </FILTER>
		                                    </FILTERLIST>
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
		                                    <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                    <SELECTLIST>
				                                    <EXPRESSION>
					                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                    </EXPRESSION>
				                                    <EXPRESSION>
					                                    <FIELDNAME>STATUS</FIELDNAME>
					                                    <ALIAS>STATUS</ALIAS>
				                                    </EXPRESSION>
				                                    <EXPRESSION>
					                                    <FIELDNAME>SOLUTIONNAME</FIELDNAME>
					                                    <ALIAS>SOLUTIONNAME</ALIAS>
				                                    </EXPRESSION>
			                                    </SELECTLIST>
			                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
				                                    <SELECTLIST>
					                                    <EXPRESSION>
						                                    <FIELDNAME>FINISHMODE</FIELDNAME>
						                                    <ALIAS>FINISHMODE</ALIAS>
					                                    </EXPRESSION>
				                                    </SELECTLIST>
			                                    </RELATIONSHIP>
                                                <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                                    <SELECTLIST>
					                                    <EXPRESSION>
						                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
						                                    <ALIAS>ACTIVITYID</ALIAS>
					                                    </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>STARTDATE</FIELDNAME>
                                                            <ALIAS>STARTDATE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='TRANSITIONRESTRICTIONSFORACTIVITY'/>
                                                </RELATIONSHIP>                
			                                    <RELATIONSHIP NAME='PROCESS_TRANSITION'>
				                                    <SELECTLIST>
					                                    <EXPRESSION>
						                                    <FIELDNAME>TRANSITIONID</FIELDNAME>
						                                    <ALIAS>TRANSITIONID</ALIAS>
					                                    </EXPRESSION>
				                                    </SELECTLIST>
				                                    <RELATIONSHIP NAME='FROMACTIVITY'>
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
					                                    </SELECTLIST>
				                                    </RELATIONSHIP>
				                                    <RELATIONSHIP NAME='TOACTIVITY'>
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
					                                    </SELECTLIST>
					                                    <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
						                                    <SELECTLIST>
							                                    <EXPRESSION>
								                                    <FIELDNAME>STARTMODE</FIELDNAME>
								                                    <ALIAS>STARTMODE</ALIAS>
							                                    </EXPRESSION>
						                                    </SELECTLIST>
					                                    </RELATIONSHIP>
                                                        <RELATIONSHIP NAME='SUBFLOWACTIVITY'>
					                                        <SELECTLIST>
						                                    <EXPRESSION>
						                                        <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
						                                        <ALIAS>WORKFLOWPROCESSID</ALIAS>
					                                        </EXPRESSION>
					                                        </SELECTLIST>
			                                            </RELATIONSHIP>
				                                    </RELATIONSHIP>
			                                    </RELATIONSHIP>
		                                    </RELATIONSHIP>
                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
	                                            <SELECTLIST>
			                                        <EXPRESSION>
				                                        <FIELDNAME>ACTIVITYINFORMATIONID</FIELDNAME>
				                                        <ALIAS>ACTIVITYINFORMATIONID</ALIAS>
			                                        </EXPRESSION>
			                                        <EXPRESSION>
				                                        <FIELDNAME>STARTMODE</FIELDNAME>
				                                        <ALIAS>STARTMODE</ALIAS>
			                                        </EXPRESSION>
			                                        <EXPRESSION>
				                                        <FIELDNAME>FINISHMODE</FIELDNAME>
				                                        <ALIAS>FINISHMODE</ALIAS>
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
	                                    </TARGETENTITY>
                                    </SEARCH>", str_ActivityID);
            // Returns the finished search text. It is a nested tree of relationships:
            // SUBFLOWACTIVITY directly under the activity; PROCESS_ACTIVITY, whose level selects
            // WORKFLOWPROCESSID, STATUS and SOLUTIONNAME and holds PROCESS_INFORMATION with
            // FINISHMODE; a second PROCESS_ACTIVITY inside that, selecting ACTIVITYID and
            // STARTDATE with an empty TRANSITIONRESTRICTIONSFORACTIVITY; and PROCESS_TRANSITION
            // with FROMACTIVITY and TOACTIVITY, where only TOACTIVITY adds STARTMODE and a subflow
            // ID. Last comes ACTIVITY_INFORMATION with the package, process and activity
            // definition IDs. Code that reads the result has to follow this same nesting and the
            // aliases given here.
            return strBldr_srchStr.ToString();
        }

        /// <summary>
        /// Creates Xml message and sends it to the infrastructure queue
        /// </summary>
        private string AddMessageToProcessInfrastructureQ(string str_InstanceID,
            string str_InstanceType, string str_PrevStatus,
            string str_NewStatus, string str_SolutionName, string str_Event, bool TransferData)
        {
            // Holds the router's reply. It stays null only if no send takes place, because it is
            // overwritten by the return value of SendRequestToMediaProcessor.
            string mediaResponse = null;
            // Starts at 0 and is filled through the ref call to UniqueID.Read. The value that call
            // leaves here becomes the message ID sent with the request.
            ulong ulng_MessageID = 0;
            // Created fresh on each call rather than kept in a field, so every message is routed
            // with the session values current at that moment.
            MediaRequestRouter objMediaRequestRouter = null;
            // Holds the message body built below. It becomes a string only when it is handed to
            // the router.
            StringBuilder str_MsgXML = null;

            // As in the search builders, 100 is just the starting capacity. The builder grows as
            // the concatenated fields need.
            str_MsgXML = new StringBuilder(100);
            // The body is seven sibling elements with no single root element, in a fixed order:
            // instance ID, instance type, previous status, new status, solution name, transfer
            // flag, event. Values are joined as they are, with no escaping. A null string argument
            // becomes an empty element, such as <EVENT></EVENT>. TransferData.ToString() writes
            // True or False. AppendFormat gets no arguments here, so the joined text must contain
            // no braces, or it would be parsed as a format item. For example, IDs P1, PROCESS,
            // statuses 1 and 2, solution S, event E and true give
            // <INSTANCEID>P1</INSTANCEID>…<TRANSFERDATA>True</TRANSFERDATA><EVENT>E</EVENT>.
            str_MsgXML.AppendFormat("<INSTANCEID>" + str_InstanceID + "</INSTANCEID>" +
                "<INSTANCETYPE>" + str_InstanceType + "</INSTANCETYPE>" +
                "<PREVSTATUS>" + str_PrevStatus + "</PREVSTATUS>" +
                "<NEWSTATUS>" + str_NewStatus + "</NEWSTATUS>" +
                "<SOLUTIONNAME>" + str_SolutionName + "</SOLUTIONNAME>" +
                "<TRANSFERDATA>" + TransferData.ToString() + "</TRANSFERDATA>" +
                "<EVENT>" + str_Event + "</EVENT>");

            // The router is given the tenant, user and session as strings, the current language,
            // and the fixed name PROCESSMANAGER. The message is therefore sent under the identity
            // of the current session.
            objMediaRequestRouter = new MediaRequestRouter(TenantName, UserID.ToString(),
                SessionID.ToString(), CurrentLanguage, "PROCESSMANAGER");

            // The message ID is obtained just before sending, so each call to this method requests
            // its own ID. If Read leaves the value untouched, 0 is what gets sent.
            UniqueID.Read(ref ulng_MessageID);

            //Send Message to Media Processor
            mediaResponse = objMediaRequestRouter.SendRequestToMediaProcessor(str_MsgXML.ToString(),
                "PROCESSMANAGERINFRASTRUCTURE", ulng_MessageID.ToString(), "");

            // The reply is returned as received, with no parsing or checks here. What counts as
            // success or failure is left to the caller. The target PROCESSMANAGERINFRASTRUCTURE,
            // the message ID text and an empty final argument were passed in the call above.
            return mediaResponse;

        }


        /// <summary>
        /// Create xml for the Given process id
        /// </summary>
        /// <param name="str_ProcessID">process id</param>
        /// <returns> string</returns>
        private string getSearchXMLforProcessStatusChanged(string str_ProcessID)
        {
            // Same pattern as the activity builders: declared as null, then created right away.
            StringBuilder strBldr_srchStr = null;
            // The initial capacity of 100 is far below the size of the template, so the builder
            // expands during the append.
            strBldr_srchStr = new StringBuilder(100);
            // Unlike the activity builders, this uses Append rather than AppendFormat, and the
            // process ID is joined straight into EXPRESSIONVALUE, so braces in any value cause no
            // format error. The target object is WORKFLOWPROCESS, filtered by WORKFLOWPROCESSID
            // EQUALTO the given ID without case sensitivity. SESSIONINFO comes before
            // AUTHORIZATIONREQUIRED here, and FILTERLIST comes after the relationships, the
            // reverse of the activity searches. The tree selects PROCESS_INFORMATION definition
            // IDs, the SUBFLOWACTIVITY that points to this process, and each PROCESS_ACTIVITY with
            // its status, start and end flags, implementation and task type, its
            // ACTIVITY_INFORMATION definition IDs, and any SUBFLOWACTIVITY of its own.
            strBldr_srchStr.Append("<SEARCH>" +
	                                            @"<TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                                <SESSIONINFO SessionID='" + SessionID.ToString() + @"' UserID='" + UserID.ToString() + @"' TenantName='" + TenantName + @"' Language='" + CurrentLanguage + @"'/>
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
			                                            </EXPRESSION>
                                                        <EXPRESSION>
				                                            <FIELDNAME>SOLUTIONNAME</FIELDNAME>
				                                            <ALIAS>SOLUTIONNAME</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
                                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
				                                            <SELECTLIST>					                                            
                                                                <EXPRESSION>
						                                            <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
						                                            <ALIAS>PACKAGEDEFINITIONID</ALIAS>
					                                            </EXPRESSION>
                                                                 <EXPRESSION>
						                                            <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
						                                            <ALIAS>PROCESSDEFINITIONID</ALIAS>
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
			                                            </SELECTLIST>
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
				                                            <EXPRESSIONVALUE>" + str_ProcessID + @"</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                            <FILTERID>1</FILTERID>
			                                            </FILTER>
		                                            </FILTERLIST>
	                                            </TARGETENTITY>
                                            </SEARCH>");

            // Returns the process search text. A caller reading the reply would find the process
            // fields at the top, and under PROCESS_ACTIVITY the per-activity fields, which include
            // TASKTYPE; the first activity builder does not select that field.
            return strBldr_srchStr.ToString();
        }

        /// <summary>
        /// Create xml for the Given Activity id
        /// </summary>
        /// <param name="str_ActivityID">Activity id</param>
        /// <returns>activity Search xml</returns>
        private string getSearchXMLForActivity_ForTimeline(string str_ActivityID)
        {
            // Declared null and created on the next line, as in the other builders.
            StringBuilder strBldr_srchStr = null;
            // The starting capacity of 100 has no effect on the result. The template is longer
            // than that, so the builder grows.
            strBldr_srchStr = new StringBuilder(100);
            // Formatted exactly like getSearchXMLForActivity: the activity ID fills the single {0}
            // placeholder, and the session values are part of the format string, so braces in them
            // would be parsed as format items. The top level selects the same six activity fields
            // and uses the same case-insensitive ACTIVITYID filter. The tree is smaller, though:
            // just PROCESS_ACTIVITY with the process ID, status and solution name, plus a nested
            // SUBFLOWACTIVITY with the ID and status of the linked process. There is no top-level
            // SUBFLOWACTIVITY, no sibling activities, no transitions and no ACTIVITY_INFORMATION.
            strBldr_srchStr.AppendFormat("<SEARCH>" +
	                                    @"<TARGETOBJECT>ACTIVITY</TARGETOBJECT>
	                                    <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                    <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
	                                    <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <SESSIONINFO SessionID='" + SessionID.ToString() + @"' UserID='" + UserID.ToString() + @"' TenantName='" + TenantName + @"' Language='" + CurrentLanguage + @"'/>
	                                    <TARGETENTITY>
		                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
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
				                                    <FIELDNAME>ACTIVITYTYPE</FIELDNAME>
				                                    <ALIAS>ACTIVITYTYPE</ALIAS>
			                                    </EXPRESSION>
			                                    <EXPRESSION>
				                                    <FIELDNAME>IMPLEMENTATIONTYPE</FIELDNAME>
				                                    <ALIAS>IMPLEMENTATIONTYPE</ALIAS>
			                                    </EXPRESSION>
		                                    </SELECTLIST>
		                                    <FILTERLIST>
			                                    <FILTER>
				                                    <EXPRESSION>ACTIVITYID</EXPRESSION>
				                                    <OPERATOR>EQUALTO</OPERATOR>
				                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
				                                    <FILTERID>1</FILTERID>
			                                    </FILTER>
		                                    </FILTERLIST>
		                                    <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
			                                    <SELECTLIST>
				                                    <EXPRESSION>
					                                    <FIELDNAME>WORKFLOWPROCESSID</FIELDNAME>
					                                    <ALIAS>WORKFLOWPROCESSID</ALIAS>
				                                    </EXPRESSION>
				                                    <EXPRESSION>
					                                    <FIELDNAME>STATUS</FIELDNAME>
					                                    <ALIAS>STATUS</ALIAS>
				                                    </EXPRESSION>
				                                    <EXPRESSION>
					                                    <FIELDNAME>SOLUTIONNAME</FIELDNAME>
					                                    <ALIAS>SOLUTIONNAME</ALIAS>
				                                    </EXPRESSION>
			                                    </SELECTLIST>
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
	                                    </TARGETENTITY>
                                    </SEARCH>", str_ActivityID);
            // Returns the shorter activity search. Since it has no transitions or definition IDs,
            // a caller that needs those fields has to use the result of getSearchXMLForActivity
            // instead.
            return strBldr_srchStr.ToString();
        }
    }
}
