/*
 * Builds the XML search requests that fetch workflow process data for a timeline, and provides
 * small helpers that select, relevel and look up ActivityInfo entries in lists. Each of the two
 * private builders returns one SEARCH document aimed at the WORKFLOWPROCESS entity. One matches a
 * single process ID with EQUALTO; the other matches a set of IDs with IN and reaches one level
 * deeper into subflows. The only caller input placed in either document is the ID text, which is
 * escaped for XML first. The three list helpers take everything they use as arguments and touch no
 * fields of the class, and ChangeActivityLevel is the only one that alters the objects it is
 * given.
 */
using System;
using Welbeza.Diagnostic;
using System.Text;
using System.Collections.Generic;
using log4net;

namespace Welbeza.ProcessManager
{
    public partial class ProcessManagerClass : WelbezaBase
    {
        /// <summary>
        /// Returns the search request for the processes named in ProcessIDs. It selects their
        /// dates, status and name, plus nested process detail reached through subflow activities.
        /// ProcessIDs is inserted whole as the IN value, and this method neither splits, trims nor
        /// validates it, so its format is passed through exactly as given. Compared with
        /// PrepareXMLForTimeLineGetProcess, it also selects PROCESSNAME, PROCESSDEFINITIONID and
        /// PACKAGEDEFINITIONID. For each subflow it also pulls that subprocess's own dates,
        /// information, transitions and activities.
        /// </summary>
        private string PrepareXMLForTimeLineGetProcess2Level(string ProcessIDs)
        {
            System.Text.StringBuilder strIn = null;
            // A capacity of 1000 is only the starting size. The literal appended next is far
            // longer, so the builder grows as needed and the returned text does not depend on this
            // number.
            strIn = new StringBuilder(1000);

            // Relationships nest three deep. Each matched process lists its activities, each
            // activity its ACTIVITY_INFORMATION, and each SUBFLOWACTIVITY the subprocess it points
            // to, with that subprocess's PROCESS_INFORMATION, transitions and activities. At the
            // innermost level SUBFLOWACTIVITY returns only WORKFLOWPROCESSID, so a further
            // subprocess is identified there but not expanded. SecurityElement.Escape turns &, <,
            // >, double quotes and apostrophes into entities, so an ID text such as a<b is sent as
            // a&lt;b and cannot open or close elements in the request.
            strIn.Append(@"<SEARCH>
                                      <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                      <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                      <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                      <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                      <TARGETENTITY>
                                        <PRIVILEGENAME>READ</PRIVILEGENAME>
                                        <SELECTLIST>
                                          <EXPRESSION>
                                            <FIELDNAME>STARTDATE</FIELDNAME>
                                            <ALIAS>STARTDATE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>DUEDATE</FIELDNAME>
                                            <ALIAS>DUEDATE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                                            <ALIAS>ACTUALSTARTDATE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                            <ALIAS>ACTUALENDDATE</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>STATUS</FIELDNAME>
                                            <ALIAS>STATUS</ALIAS>
                                          </EXPRESSION>
                                          <EXPRESSION>
                                            <FIELDNAME>PROCESSNAME</FIELDNAME>
                                            <ALIAS>PROCESSNAME</ALIAS>
                                          </EXPRESSION>
                                        </SELECTLIST>
                                        <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                          <SELECTLIST>
                                            <EXPRESSION>
                                              <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                              <ALIAS>ACTIVITYNAME</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>STARTDATE</FIELDNAME>
                                              <ALIAS>STARTDATE</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>DUEDATE</FIELDNAME>
                                              <ALIAS>DUEDATE</ALIAS>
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
                                              <FIELDNAME>STATUS</FIELDNAME>
                                              <ALIAS>STATUS</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                              <ALIAS>ACTUALENDDATE</ALIAS>
                                            </EXPRESSION>
                                          </SELECTLIST>
                                          <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>DURATION</FIELDNAME>
                                                <ALIAS>DURATION</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                                <ALIAS>STARTDATELOCKED</ALIAS>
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
                                                <FIELDNAME>STARTDATE</FIELDNAME>
                                                <ALIAS>STARTDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>DUEDATE</FIELDNAME>
                                                <ALIAS>DUEDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                                                <ALIAS>ACTUALSTARTDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                                <ALIAS>ACTUALENDDATE</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>STATUS</FIELDNAME>
                                                <ALIAS>STATUS</ALIAS>
                                              </EXPRESSION>
                                              <EXPRESSION>
                                                <FIELDNAME>PROCESSNAME</FIELDNAME>
                                                <ALIAS>PROCESSNAME</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                              <SELECTLIST>
                                                <EXPRESSION>
                                                  <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
                                                  <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>DURATION</FIELDNAME>
                                                  <ALIAS>DURATION</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                                  <ALIAS>STARTDATELOCKED</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
                                                  <ALIAS>PROCESSDEFINITIONID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
                                                  <ALIAS>PACKAGEDEFINITIONID</ALIAS>
                                                </EXPRESSION>
                                              </SELECTLIST>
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
                                                </SELECTLIST>
                                              </RELATIONSHIP>
                                              <RELATIONSHIP NAME='TOACTIVITY'>
                                                <SELECTLIST>
                                                  <EXPRESSION>
                                                    <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                    <ALIAS>ACTIVITYID</ALIAS>
                                                  </EXPRESSION>
                                                </SELECTLIST>
                                              </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
                                              <SELECTLIST>
                                                <EXPRESSION>
                                                  <FIELDNAME>ACTIVITYNAME</FIELDNAME>
                                                  <ALIAS>ACTIVITYNAME</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>STARTDATE</FIELDNAME>
                                                  <ALIAS>STARTDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>DUEDATE</FIELDNAME>
                                                  <ALIAS>DUEDATE</ALIAS>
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
                                                  <FIELDNAME>STATUS</FIELDNAME>
                                                  <ALIAS>STATUS</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                  <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                                  <ALIAS>ACTUALENDDATE</ALIAS>
                                                </EXPRESSION>
                                              </SELECTLIST>
                                              <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                <SELECTLIST>
                                                  <EXPRESSION>
                                                    <FIELDNAME>DURATION</FIELDNAME>
                                                    <ALIAS>DURATION</ALIAS>
                                                  </EXPRESSION>
                                                  <EXPRESSION>
                                                    <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                                    <ALIAS>STARTDATELOCKED</ALIAS>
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
                                            </SELECTLIST>
                                          </RELATIONSHIP>
                                          <RELATIONSHIP NAME='TOACTIVITY'>
                                            <SELECTLIST>
                                              <EXPRESSION>
                                                <FIELDNAME>ACTIVITYID</FIELDNAME>
                                                <ALIAS>ACTIVITYID</ALIAS>
                                              </EXPRESSION>
                                            </SELECTLIST>
                                          </RELATIONSHIP>
                                        </RELATIONSHIP>
                                        <RELATIONSHIP NAME='PROCESS_INFORMATION'>
                                          <SELECTLIST>
                                            <EXPRESSION>
                                              <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
                                              <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>DURATION</FIELDNAME>
                                              <ALIAS>DURATION</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>STARTDATELOCKED</FIELDNAME>
                                              <ALIAS>STARTDATELOCKED</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>PROCESSDEFINITIONID</FIELDNAME>
                                              <ALIAS>PROCESSDEFINITIONID</ALIAS>
                                            </EXPRESSION>
                                            <EXPRESSION>
                                              <FIELDNAME>PACKAGEDEFINITIONID</FIELDNAME>
                                              <ALIAS>PACKAGEDEFINITIONID</ALIAS>
                                            </EXPRESSION>
                                          </SELECTLIST>
                                        </RELATIONSHIP>
                                        <FILTERLIST>
                                          <FILTER>
                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
                                            <OPERATOR>IN</OPERATOR>
                                            <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ProcessIDs) + @"</EXPRESSIONVALUE>
                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                            <FILTERID>1</FILTERID>
                                          </FILTER>
                                        </FILTERLIST>
                                      </TARGETENTITY>
                                    </SEARCH>");
            // The verbatim literal's spaces, line breaks and indentation are all part of the
            // returned text, and only the escaped IDs differ from one call to the next.
            return strIn.ToString();
        }

        /// <summary>
        /// Returns the search request for one process, matched by EQUALTO on WORKFLOWPROCESSID. It
        /// is a lighter form of PrepareXMLForTimeLineGetProcess2Level: the top level omits
        /// PROCESSNAME, and its PROCESS_INFORMATION omits the definition and package IDs. Each
        /// subflow activity yields only the subprocess's WORKFLOWPROCESSID and
        /// WORKFLOWPROCESSINFOID, so this request alone returns no dates, transitions or activities
        /// for any subprocess.
        /// </summary>
        private string PrepareXMLForTimeLineGetProcess(string ProcessID)
        {
            System.Text.StringBuilder strIn = null;
            // Same starting capacity as the multi-ID builder; the builder grows to fit the much
            // longer literal, so this value only affects allocation.
            strIn = new StringBuilder(1000);
            // Up to SUBFLOWACTIVITY, the selected activity fields, the ACTIVITY_INFORMATION fields
            // and the transition structure with FROMACTIVITY and TOACTIVITY match the multi-ID
            // request field for field. The filter compares against ProcessID as one escaped value,
            // and the tabs mixed into this literal's indentation also become part of the text.
            strIn.Append(@"<SEARCH>
                                        <TARGETOBJECT>WORKFLOWPROCESS</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <SEARCHALLFACETS>FALSE</SEARCHALLFACETS>
                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <SELECTLIST>
										        <EXPRESSION>
                                                    <FIELDNAME>STARTDATE</FIELDNAME>
                                                    <ALIAS>STARTDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>DUEDATE</FIELDNAME>
                                                    <ALIAS>DUEDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ACTUALSTARTDATE</FIELDNAME>
                                                    <ALIAS>ACTUALSTARTDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>ACTUALENDDATE</FIELDNAME>
                                                    <ALIAS>ACTUALENDDATE</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>STATUS</FIELDNAME>
                                                    <ALIAS>STATUS</ALIAS>
                                                </EXPRESSION>
	                                        </SELECTLIST>
                                            <RELATIONSHIP NAME='PROCESS_ACTIVITY'>
	                                            <SELECTLIST>
													<EXPRESSION>
			                                            <FIELDNAME>ACTIVITYNAME</FIELDNAME>
			                                            <ALIAS>ACTIVITYNAME</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>STARTDATE</FIELDNAME>
			                                            <ALIAS>STARTDATE</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>DUEDATE</FIELDNAME>
			                                            <ALIAS>DUEDATE</ALIAS>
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
			                                            <FIELDNAME>STATUS</FIELDNAME>
			                                            <ALIAS>STATUS</ALIAS>
		                                            </EXPRESSION>
													<EXPRESSION>
			                                            <FIELDNAME>ACTUALENDDATE</FIELDNAME>
			                                            <ALIAS>ACTUALENDDATE</ALIAS>
		                                            </EXPRESSION>
	                                            </SELECTLIST>
	                                            <RELATIONSHIP NAME='ACTIVITY_INFORMATION'>
                                                    <SELECTLIST>
													    <EXPRESSION>
			                                                <FIELDNAME>DURATION</FIELDNAME>
			                                                <ALIAS>DURATION</ALIAS>
		                                                </EXPRESSION>
		                                                <EXPRESSION>
			                                                <FIELDNAME>STARTDATELOCKED</FIELDNAME>
			                                                <ALIAS>STARTDATELOCKED</ALIAS>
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
				                                    <RELATIONSHIP NAME='PROCESS_INFORMATION'>
														<SELECTLIST>
															<EXPRESSION>
																<FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
																<ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
															</EXPRESSION>																    
														</SELECTLIST>
				                                    </RELATIONSHIP>
			                                    </RELATIONSHIP>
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
		                                            </SELECTLIST>
	                                            </RELATIONSHIP>
	                                            <RELATIONSHIP NAME='TOACTIVITY'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ACTIVITYID</FIELDNAME>
				                                            <ALIAS>ACTIVITYID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
	                                            </RELATIONSHIP>
                                            </RELATIONSHIP>
                                            <RELATIONSHIP NAME='PROCESS_INFORMATION'>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>WORKFLOWPROCESSINFOID</FIELDNAME>
			                                            <ALIAS>WORKFLOWPROCESSINFOID</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>DURATION</FIELDNAME>
			                                            <ALIAS>DURATION</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>STARTDATELOCKED</FIELDNAME>
			                                            <ALIAS>STARTDATELOCKED</ALIAS>
		                                            </EXPRESSION>				                                           
			                                    </SELECTLIST>
		                                    </RELATIONSHIP>
		                                    <FILTERLIST>
	                                            <FILTER>
		                                            <EXPRESSION>WORKFLOWPROCESSID</EXPRESSION>
		                                            <OPERATOR>EQUALTO</OPERATOR>
		                                            <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ProcessID) + @"</EXPRESSIONVALUE>
		                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                            <FILTERID>1</FILTERID>
	                                            </FILTER>
                                            </FILTERLIST>
	                                    </TARGETENTITY>
                                    </SEARCH>");
            // As with the multi-ID builder, the returned text keeps the literal's whitespace, and
            // the escaped ID is its only varying part.
            return strIn.ToString();
        }

        /// <summary>
        /// Returns new ActivityInfo objects built from each entry of TempActivityInfoList whose
        /// LevelID equals Level, in input order. Each match is passed to the ActivityInfo
        /// constructor rather than added directly, so the result holds different objects from the
        /// input list. For example, running ChangeActivityLevel on the result reassigns LevelID on
        /// those new objects, not on the ones TempActivityInfoList holds. For input levels
        /// "1","2","2" and Level "2", the result has two new entries built from the second and
        /// third items.
        /// </summary>
        private List<ActivityInfo> GetActivityInfoList(List<ActivityInfo> TempActivityInfoList, string Level)
        {
            List<ActivityInfo> ActivityInfoObjList = null;
            ActivityInfo ActivityInfoObj = null;
            // The result list is created before the loop, so when no entry matches Level the
            // caller gets an empty list rather than null.
            ActivityInfoObjList = new List<ActivityInfo>();
            // The index loop walks the whole input once. An empty input gives an empty result, and
            // a null input fails when Count is read.
            for (int i = 0; i < TempActivityInfoList.Count; i++)
            {
                // The test uses == against the Level argument, so only entries whose LevelID
                // compares equal to it are taken. Entries at other levels are skipped without
                // being changed.
                if (TempActivityInfoList[i].LevelID == Level)
                {
                    // Building a fresh object here is what separates the returned entries from the
                    // input list. The contents come from the ActivityInfo constructor that takes
                    // an existing ActivityInfo.
                    ActivityInfoObj = new ActivityInfo(TempActivityInfoList[i]);
                    // Appending in loop order keeps matches in the same relative order as
                    // TempActivityInfoList. Duplicates in the input each produce their own new
                    // object.
                    ActivityInfoObjList.Add(ActivityInfoObj);
                }
            }

            // The caller owns this new list; adding to or removing from it does not change
            // TempActivityInfoList.
            return ActivityInfoObjList;
        }

        /// <summary>
        /// Sets the LevelID of each entry to one less than the first entry's level, changing the
        /// given objects in place and returning the same list instance. Only element 0 is read, so
        /// every entry ends with that one value. For example, levels "3","3" both become "2", and
        /// "3","4" also both become "2". The list must hold at least one entry, or reading element
        /// 0 throws ArgumentOutOfRangeException.
        /// </summary>
        private List<ActivityInfo> ChangeActivityLevel(List<ActivityInfo> ActivityInfoObjList)
        {
            // Convert.ToInt32 parses the level text as an integer, so "3" gives 3. Text that is
            // not an integer throws FormatException, and a null LevelID converts to 0.
            int LevelID = Convert.ToInt32(ActivityInfoObjList[0].LevelID);
            // No lower bound is applied. A first level of "0" gives -1, which is then written to
            // every entry as "-1".
            LevelID = LevelID - 1;
            // The loop covers element 0 as well, so the first entry receives the same decremented
            // value as the others.
            for (int i = 0; i < ActivityInfoObjList.Count; i++)
            {
                // The level is stored back as its decimal string through ToString, so 2 is written
                // as "2". That keeps it comparable with string levels such as the Level argument
                // of GetActivityInfoList.
                ActivityInfoObjList[i].LevelID = LevelID.ToString();
            }

            // The same list object that came in is returned, so a caller holding the argument
            // already sees the new levels. Using the return value is optional.
            return ActivityInfoObjList;
        }

        /// <summary>
        /// Searches ActivityInfoList in order and returns the first entry whose ActivityID equals
        /// SuccessorActivityID, or null when none does. The object returned is the list's own
        /// entry, not a copy, so changes made through it appear in ActivityInfoList. If several
        /// entries share the ID, only the earliest one is ever found. An empty list returns null,
        /// and a null list fails when Count is read.
        /// </summary>
        private ActivityInfo GetActivtiyInfoObj(List<ActivityInfo> ActivityInfoList, string SuccessorActivityID)
        {
            // The scan is linear, with one comparison per entry until a match, so the cost grows
            // with the list length.
            for (int i = 0; i < ActivityInfoList.Count; i++)
            {
                // Equality uses ==, and a SuccessorActivityID that matches no entry falls through
                // to the null return.
                if (ActivityInfoList[i].ActivityID == SuccessorActivityID)
                {
                    // Returning inside the loop stops the search at the first hit, which is why
                    // later duplicates are never examined.
                    return ActivityInfoList[i];
                }
            }
            // Null signals "not found", so callers must check for it before using the result.
            return null;
        }

    }
}
