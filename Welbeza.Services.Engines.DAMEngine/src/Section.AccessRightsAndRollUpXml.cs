/*
 * Works out the highest access right the current user holds on each of a set of sections, and
 * builds asset-count roll-up XML that applies a count change to every ancestor path of a section.
 * GetMaxAccessRight batches the requested section IDs into one search for each section's owner and
 * security policy. It then ranks the policy entries against the user's group hierarchy, ownership
 * and the everyone entry. PrepareXmlForAssetCountRollUpBySectionID looks up each section's PATH,
 * adds it to the input, and passes the result to PrepareXmlForAssetCountRollUp, which turns each
 * path into a list of cumulative prefixes. All three return null on success, with the result in a
 * ref or out parameter, or else the error collection XML from the shared ALEngineErrorObj.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Data.Common;
using System.IO;
using System.Collections.Generic;

using Welbeza;
using Welbeza.Services;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Diagnostic;

namespace Welbeza.Services.Engines.DAMEngine
{
    public partial class Section : ALBaseEngine
    {
        /// <summary>
        /// Builds a SECTIONCOLLECTION of SECTIONID, ACCESSRIGHT and MARKEDASDELETED for each
        /// section the search returns. It returns null on success; on any failure it returns error
        /// XML and leaves AccessRightXML unchanged. After success, the out AccessRight holds the
        /// value computed for the last section processed.
        /// </summary>
        private String GetMaxAccessRight(String SectionIDListXML, out String AccessRight, ref String AccessRightXML)
        {
            XPathDocument SectionPolicyDoc = null, UserGroupDoc = null;
            String UserGroupXml = null;
            StringBuilder AccessRightXMLBuilder = null;
            string delimiter;
            string ErrorCollectionXML = null;
            GroupEngine GNobj = null;
            StringReader sr = null;
            XPathNodeIterator NodeIter = null, NodeIter1 = null;
            XPathNavigator SecurityPolicyNav = null, NodeNav = null, RAXMLDoc = null;
            String SectionIDList = null, temp;
            XPathExpression xPE;
            ulong OwnerBussinessAccessRight, EveryOneBussinessAccessRight;
            XPathDocument SectionListDoc = null;
            XPathNavigator SectionListXMLNav = null, SectionOwner = null;
            StringBuilder ConditionStringBuilder = null, SectionListFilter = null;
            Boolean found = false;
            StringBuilder TmpStringBuilder = null;
            int ic = 0;
            string FilterList;
            List<String> myList = null;

            try
            {

                // The out parameter is assigned first because several early error returns inside
                // the try leave the method before any section is processed.
                AccessRight = null;
                delimiter = ",";
                AccessRightXMLBuilder = new StringBuilder();
                SectionIDList = null;
                SectionListFilter = new StringBuilder();
                TmpStringBuilder = new StringBuilder();
                myList = new List<string>();



                // The input is expected to have the shape SECTIONCOLLECTION/SECTION/SECTIONID; IDs
                // anywhere else are ignored.
                SectionListDoc = new XPathDocument(new StringReader(SectionIDListXML));
                SectionListXMLNav = SectionListDoc.CreateNavigator();

                //Retrieve the Sections to execute
                NodeIter = SectionListXMLNav.Select("SECTIONCOLLECTION/SECTION/SECTIONID");

                // IDs are joined with commas and closed into a parenthesised batch every 10000
                // IDs. For example, 25000 IDs give three batches of 10000, 10000 and 5000, which
                // later become three FILTER elements.
                foreach (XPathNavigator FileNav in NodeIter)
                {
                    ic++;
                    if (string.IsNullOrEmpty(SectionIDList))
                    {
                        SectionIDList = FileNav.Value;
                    }
                    else
                    {
                        SectionIDList = SectionIDList + delimiter + FileNav.Value;
                    }

                    // Resetting ic and SectionIDList here starts the next batch from empty.
                    if (ic == 10000)
                    {
                        myList.Add("(" + SectionIDList + ")");
                        ic = 0;
                        SectionIDList = null;
                    }

                }

                // This flushes the partial last batch. When the count is an exact multiple of
                // 10000, SectionIDList is already null, so no empty "()" batch is added.
                if (SectionIDList != null)
                {
                    myList.Add("(" + SectionIDList + ")");
                    SectionIDList = null;
                }

                AccessRightXMLBuilder.Append( "<SECTIONCOLLECTION>");

                // With no SECTIONID nodes the search is skipped and AccessRightXML becomes an
                // empty SECTIONCOLLECTION. Otherwise the same count is used as MAXRESULTSIZE.
                if (NodeIter.Count > 0)
                {
                    // Administrators skip the group lookup, so NodeIter1 stays null; it is read
                    // only in the matching non-administrator branch below.
                    if (!IsUserAdministrator)
                    {
                        //<start>Get the User Hierarchy
                        GNobj = new GroupEngine(UserID, Language, TenantName);
                        // UserGroupXml is filled as GROUPCOLLECTION/GROUP/GROUPID. These group IDs
                        // are later matched against GROUPID children of each policy entry.
                        ErrorXML = GNobj.GetHierarchyForUser(UserID.ToString(), ref UserGroupXml);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_USERREADFAILED", this.GetType().ToString(), "GetMaxAccessRight", null, ErrorXML);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }

                        UserGroupDoc = new XPathDocument(new StringReader(UserGroupXml));
                        NodeNav = UserGroupDoc.CreateNavigator();
                        NodeIter1 = NodeNav.Select("GROUPCOLLECTION/GROUP/GROUPID");

                        //<end>Get the User Hierarchy                        
                    }
                    // The builder is cleared before the search request is formatted into it.
                    TmpStringBuilder.Remove(0, TmpStringBuilder.Length);
                    // AUTHORIZATIONREQUIRED is FALSE, so the search does not filter by the user's
                    // rights; the rights are computed from the returned policy below. The
                    // $AL$FILTERLIST$AL$ marker is replaced with the batch filters after
                    // formatting.
                    TmpStringBuilder.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <SESSIONINFO Language=""{0}"" UserID=""{1}"" TenantName=""{2}""/>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                    <MAXRESULTSIZE>{3}</MAXRESULTSIZE>
	                                                <TARGETENTITY>
		                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SECTIONID</FIELDNAME>
				                                                <ALIAS>SECTIONID</ALIAS>
			                                                </EXPRESSION>
                                                            <EXPRESSION>
                                                				<FIELDNAME>MARKEDASDELETED</FIELDNAME>
                                                				<ALIAS>MARKEDASDELETED</ALIAS>
                                                			</EXPRESSION>
		                                                 </SELECTLIST>
                                            		     $AL$FILTERLIST$AL$
		                            				     <RELATIONSHIP NAME=""SECTION_OWNER"">
                            							 <SELECTLIST>
				                            				<EXPRESSION>
					                            				<FIELDNAME>USERID</FIELDNAME>
					                            				<ALIAS>USERID</ALIAS>
				                            				</EXPRESSION>
			                            				</SELECTLIST>
		                            				    </RELATIONSHIP>
                                                        <RELATIONSHIP NAME=""SECTION_SECURITYPOLICY"">
                            							    <SELECTLIST>
	                                                			<EXPRESSION>
	                                                				<FIELDNAME>POLICYDETAILS</FIELDNAME>
	                                                				<ALIAS>POLICYDETAILS</ALIAS>
	                                                			</EXPRESSION>
	                                                		</SELECTLIST>
		                            				    </RELATIONSHIP>                                                       
	                            				</TARGETENTITY>
                            				</SEARCH>",
                                        Language, UserID, TenantName, NodeIter.Count, SectionListFilter.ToString());

                    // Each batch becomes its own FILTER with the IN operator on SECTIONID, so no
                    // single IN list holds more than 10000 IDs.
                    if (myList != null && myList.Count > 0)
                    {
                        FilterList = @"<FILTERLIST>";
                        for (int j = 0; j < myList.Count; j++)
                        {
                            FilterList = FilterList + @"<FILTER>
                                                                <EXPRESSION>SECTIONID</EXPRESSION>
                                                                <OPERATOR>IN</OPERATOR>
                                                                <EXPRESSIONVALUE>" + myList[j] + @"</EXPRESSIONVALUE>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>";
                        }

                        FilterList += @"</FILTERLIST>";
                        TmpStringBuilder = TmpStringBuilder.Replace("$AL$FILTERLIST$AL$", FilterList);
                    }
                    else
                    {
                        // Without batches the marker is removed, so the request carries no filter
                        // list.
                        TmpStringBuilder = TmpStringBuilder.Replace("$AL$FILTERLIST$AL$", "");
                    }
                    // SectionIDList is reused here as the ref buffer that receives the search
                    // result XML.
                    SectionIDList = null;
                    obj_WelbezaSearch = new Services.Engines.WelbezaSearch(UserID, Language, TenantName);
                    ErrorXML = obj_WelbezaSearch.GetHierarchialData(TmpStringBuilder.ToString(), ref SectionIDList);
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "GetMaxAccessRight", null, ErrorXML);
                        ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorCollectionXML;
                    }

                    // The result has the shape SECTIONCOLLECTION/SECTION, with SECTIONID,
                    // MARKEDASDELETED, the owner's USERID and the POLICYDETAILS. NodeIter now
                    // walks the returned sections, so an ID the search does not return gets no
                    // entry in the output.
                    SectionListDoc = new XPathDocument(new StringReader(SectionIDList));
                    SectionListXMLNav = SectionListDoc.CreateNavigator();
                    NodeIter = SectionListXMLNav.Select("SECTIONCOLLECTION/SECTION");

                    foreach (XPathNavigator SectionNode in NodeIter)
                    {
                        // The per-section state is reset here so that a previous section's rights
                        // or found flag cannot carry over.
                        SecurityPolicyNav = SectionNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                        SectionOwner = SectionNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                        OwnerBussinessAccessRight = 0;
                        EveryOneBussinessAccessRight = 0;
                        found = false;
                        AccessRight = "";

                        //Start of processing SECTIONSECURITYPOLICY

                        if (SecurityPolicyNav != null)
                        {
                            // The inner XML of POLICYDETAILS is parsed as its own document, whose
                            // root SECURITYPOLICY holds permission elements. Each element carries
                            // a BussinessAccessRightValue, and its element name is the access
                            // right name.
                            sr = new StringReader(SecurityPolicyNav.SelectSingleNode("POLICYDETAILS").InnerXml);
                            SectionPolicyDoc = new XPathDocument(sr);
                            RAXMLDoc = SectionPolicyDoc.CreateNavigator();
                            RAXMLDoc.MoveToRoot();
                            //If the user is an Administrator, he is the master. Return with the first entry in the SecurityPolicy
                            ConditionStringBuilder = new StringBuilder();
                            // delimiter is set back to null so the first group condition in the
                            // XPath gets no " or " prefix.
                            delimiter = null;
                            if (!IsUserAdministrator)
                            {

                                // A non-administrator who belongs to no groups gets DW_NOACCESS
                                // from the group step. The owner or everyone entries can still
                                // replace it.
                                if (NodeIter1.Count > 0)
                                {
                                    ConditionStringBuilder.Append("SECURITYPOLICY/*[GROUPID[");

                                    foreach (XPathNavigator UserGroupIDNav in NodeIter1)
                                    {
                                        ConditionStringBuilder.AppendFormat("{0}text()='{1}'", delimiter, UserGroupIDNav.Value);
                                        if (delimiter == null)
                                        {
                                            delimiter = @" or ";
                                        }
                                    }
                                    ConditionStringBuilder.Append("]]");

                                    xPE = XPathExpression.Compile(ConditionStringBuilder.ToString());
                                    // The numeric descending sort makes SelectSingleNode return
                                    // the matching entry with the highest value. For example, READ
                                    // at 10 and EDIT at 20 yield EDIT.
                                    xPE.AddSort("@BussinessAccessRightValue", XmlSortOrder.Descending, XmlCaseOrder.None, "", XmlDataType.Number);
                                    RAXMLDoc = RAXMLDoc.SelectSingleNode(xPE);

                                    if (RAXMLDoc != null)
                                    {
                                        // The best group-derived value is kept in
                                        // OwnerBussinessAccessRight so the owner permission can be
                                        // compared against it.
                                        AccessRight = RAXMLDoc.LocalName;
                                        OwnerBussinessAccessRight = Convert.ToUInt64(RAXMLDoc.GetAttribute("BussinessAccessRightValue", ""));
                                        found = true;
                                    }
                                    else
                                    {
                                        // No group entry matched. DW_NOACCESS stands unless the
                                        // owner or everyone step below replaces it.
                                        AccessRight = "DW_NOACCESS";
                                    }
                                }
                                else
                                {
                                    AccessRight = "DW_NOACCESS";
                                }

                                // A section with no owner in the result aborts the whole call, and
                                // the output built so far for other sections is discarded.
                                if (SectionOwner != null)
                                {
                                    // The owner is compared as a string with UserID.ToString(), so
                                    // the stored USERID text must match that form exactly.
                                    if (SectionOwner.Value == UserID.ToString())
                                    {
                                        ConditionStringBuilder.Remove(0, ConditionStringBuilder.Length);
                                        ConditionStringBuilder.Append("SECURITYPOLICY/OWNER_PERMISSION");
                                        xPE = XPathExpression.Compile(ConditionStringBuilder.ToString());
                                        // A fresh navigator from the policy document is needed
                                        // because RAXMLDoc may now be null or positioned on a
                                        // group entry.
                                        RAXMLDoc = SectionPolicyDoc.CreateNavigator();
                                        RAXMLDoc.MoveToRoot();
                                        RAXMLDoc = RAXMLDoc.SelectSingleNode(xPE);
                                        if (RAXMLDoc != null)
                                        {
                                            // found is set even when the owner value does not win,
                                            // so the everyone fallback is skipped whenever the
                                            // owner entry exists for the owner. The right name
                                            // comes from the OwnerAccessRightValue attribute, and
                                            // only when it is strictly greater. For example, group
                                            // 20 and owner 30 give the owner right, while owner 20
                                            // keeps the group right.
                                            found = true;
                                            EveryOneBussinessAccessRight = Convert.ToUInt64(RAXMLDoc.GetAttribute("BussinessAccessRightValue", ""));
                                            if (EveryOneBussinessAccessRight > OwnerBussinessAccessRight)
                                            {
                                                AccessRight = RAXMLDoc.GetAttribute("OwnerAccessRightValue", "");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "GetMaxAccessRight", null);
                                    ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                                    return ErrorCollectionXML;
                                }

                                // The everyone entry applies only when neither a group entry nor
                                // the owner entry matched. Its EveryoneAccessRightValue replaces
                                // DW_NOACCESS without any comparison; if EVERYONE_PERMISSION is
                                // absent, DW_NOACCESS remains.
                                if (!found)
                                {
                                    ConditionStringBuilder.Remove(0, ConditionStringBuilder.Length);
                                    ConditionStringBuilder.Append("SECURITYPOLICY/EVERYONE_PERMISSION");
                                    xPE = XPathExpression.Compile(ConditionStringBuilder.ToString());
                                    RAXMLDoc = SectionPolicyDoc.CreateNavigator();
                                    RAXMLDoc.MoveToRoot();
                                    RAXMLDoc = RAXMLDoc.SelectSingleNode(xPE);
                                    if (RAXMLDoc != null)
                                    {
                                        EveryOneBussinessAccessRight = Convert.ToUInt64(RAXMLDoc.GetAttribute("BussinessAccessRightValue", ""));
                                        AccessRight = RAXMLDoc.GetAttribute("EveryoneAccessRightValue", "");
                                    }
                                }
                            }
                            else
                            {
                                // For administrators, the highest-valued entry of any kind wins,
                                // regardless of group or ownership. If the policy has no entries,
                                // AccessRight stays the empty string.
                                ConditionStringBuilder.Append("SECURITYPOLICY/*");
                                xPE = XPathExpression.Compile(ConditionStringBuilder.ToString());
                                xPE.AddSort("@BussinessAccessRightValue", XmlSortOrder.Descending, XmlCaseOrder.None, "", XmlDataType.Number);
                                RAXMLDoc = RAXMLDoc.SelectSingleNode(xPE);

                                if (RAXMLDoc != null)
                                {
                                    AccessRight = RAXMLDoc.LocalName;
                                }
                            }

                            // One SECTION entry is appended per returned section. A missing
                            // SECTIONID or MARKEDASDELETED node throws, and the catch below
                            // reports it as a general failure.
                            AccessRightXMLBuilder.AppendFormat(@"<SECTION>
                                                                    <SECTIONID>{0}</SECTIONID>
                                                                    <ACCESSRIGHT>{1}</ACCESSRIGHT>
                                                                    <MARKEDASDELETED>{2}</MARKEDASDELETED>
                                                                </SECTION>", SectionNode.SelectSingleNode("SECTIONID").Value, AccessRight, SectionNode.SelectSingleNode("MARKEDASDELETED").Value);
                        }
                        else
                        {
                            // A section without a security policy aborts the whole call with an
                            // error, even if earlier sections succeeded.
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "GetMaxAccessRight", null);
                            ErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorCollectionXML;
                        }
                    }
                }
                // AccessRightXML is assigned only on this success path; every error return leaves
                // the caller's value untouched.
                AccessRightXMLBuilder.Append("</SECTIONCOLLECTION>");
                AccessRightXML = AccessRightXMLBuilder.ToString();
                return null;
            }
            catch (Exception e)
            {
                // The exception is logged for the tenant, added to the error collection, and the
                // out right is cleared before the error XML is returned.
                temp = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, temp);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_GETMAXACCESSDFAILED", this.GetType().ToString(), "GetMaxAccessRight", e);
                temp = ALEngineErrorObj.ErrorCollectionXML;
                AccessRight = null;
                return temp;
            }
        }

        /// <summary>
        /// Expects SECTIONCOLLECTION/SECTION entries with a required PATH and VALUE and an optional
        /// OPERATIONTYPE and EXCLUDETILLPATH. Each entry yields an ENTITYCOLLECTION SECTION holding
        /// a PATH IN filter over the path's cumulative prefixes and an ASSETCOUNTINPATH expression.
        /// It returns null on success and error XML on failure.
        /// </summary>
        public String PrepareXmlForAssetCountRollUp(String SectionCollectionXML,ref string AssetCountRollUpXML)
        {
            string PathString = @"\";
            XPathDocument SectionCollectionDoc = null;
            XPathNavigator SectionCollectionNav = null;
            XPathNodeIterator NodeIter = null;
            XPathNavigator NodeNav = null;

            // Paths are split on a single backslash.
            string[] SeperatorArray = { PathString };

            string Path = null;
            string tmpPath = null;
            string[] SplitedPath = null;
            StringBuilder RollUpHierarchyPath = null;
            StringBuilder tmpOutputXML = null;
            string delimiter="";
            string CountOperationType = null; //INCREMENT/DECREMENT can be optional.
            string CountValue=null;//Count on which increment/decrement operation will be performed, Operation Collection's first field
            StringBuilder CountOperation = null;
            StringBuilder tmpPathString = null;
            string tmpPathDelim="";
            StringBuilder NextSectionXml = null;
            StringBuilder SectionName = null;
            StringBuilder NodeCheck = null;
            String Error = null;
            try
            {
                NodeCheck = new StringBuilder(NodeCountForOperation);
                SectionName = new StringBuilder(1000);

                RollUpHierarchyPath = new StringBuilder(NodeCountForOperation);
                CountOperation = new StringBuilder(20);
                tmpPathString = new StringBuilder(NodeCountForOperation);
                tmpOutputXML = new StringBuilder(1000);
                NextSectionXml = new StringBuilder(NodeCountForOperation);

                SectionCollectionDoc = new XPathDocument(new StringReader(SectionCollectionXML));
                SectionCollectionNav = SectionCollectionDoc.CreateNavigator();
                NodeIter = SectionCollectionNav.Select("SECTIONCOLLECTION/SECTION");

                foreach (XPathNavigator OperationNav in NodeIter)
                {
                    // The per-entry builders are cleared at the start of each entry, while
                    // NextSectionXml keeps accumulating the output across all entries.
                    RollUpHierarchyPath.Remove(0, RollUpHierarchyPath.Length);
                    CountOperation.Remove(0, CountOperation.Length);
                    tmpOutputXML.Remove(0, tmpOutputXML.Length);

                    CountValue = "0";
                    CountOperationType = @"";
                    if (OperationNav.SelectSingleNode("OPERATIONTYPE") != null)
                    {
                        CountOperationType = OperationNav.SelectSingleNode("OPERATIONTYPE").Value;
                    }

                    // VALUE and PATH are read without a null check. A missing one throws a
                    // NullReferenceException, which the catch turns into error XML.
                    CountValue = OperationNav.SelectSingleNode("VALUE").Value;

                    Path = OperationNav.SelectSingleNode("PATH").Value;

                    // With VALUE 3, INCREMENT gives "ASSETCOUNTINPATH+3" and DECREMENT gives
                    // "ASSETCOUNTINPATH-3". Any other or absent type gives "3", which sets the
                    // count instead of changing it.
                    switch (CountOperationType)
                    {
                        case "INCREMENT":
                            CountOperation.AppendFormat("ASSETCOUNTINPATH+{0}", CountValue);
                            break;
                        case "DECREMENT":
                            CountOperation.AppendFormat("ASSETCOUNTINPATH-{0}", CountValue);
                            break;
                        default:
                            CountOperation.Append(CountValue);
                            break;
                    }

                    // EXCLUDETILLPATH names a leading path whose levels are left out of the
                    // roll-up. tmpOutputXML is seeded with it, quotes doubled, so the prefixes
                    // built later are still full paths.
                    NodeNav = OperationNav.SelectSingleNode("EXCLUDETILLPATH");
                    if (NodeNav != null)
                    {
                        tmpPath = NodeNav.Value;
                        if (!String.IsNullOrEmpty(tmpPath))
                        {
                            tmpOutputXML.Append(tmpPath);
                            tmpOutputXML = tmpOutputXML.Replace("'", "''");
                            tmpPathString.Remove(0, tmpPathString.Length);
                            tmpPathString.AppendFormat("{0}\\", Path);
                            // The comparison ignores case. When PATH plus a trailing backslash
                            // equals the excluded path, Path becomes empty; for example, "A\B"
                            // against "A\B\" splits to nothing and emits no entry.
                            if (String.Compare(tmpPathString.ToString(), tmpPath, true) == 0)
                            {
                                Path = string.Empty;
                            }
                            else
                            {
                                // With EXCLUDETILLPATH "A\B\" and PATH "A\B\C\D", Path becomes
                                // "C\D", and the loop below yields the prefixes A\B\C and A\B\C\D,
                                // so A and A\B are not counted.
                                if (Path.StartsWith(tmpPath, StringComparison.OrdinalIgnoreCase))
                                {
                                    Path = Path.Substring(tmpPath.Length).Trim();
                                }
                                else
                                {
                                    // When the path is not under the excluded prefix, the seed is
                                    // dropped and the full path is rolled up from its first level.
                                    tmpOutputXML.Remove(0, tmpOutputXML.Length);
                                }
                            }
                        }
                    }

                    delimiter = ""; tmpPathDelim = "";
                    tmpPathString.Remove(0, tmpPathString.Length);
                    NodeCheck.Remove(0, NodeCheck.Length);
                    // RemoveEmptyEntries keeps leading, trailing or doubled backslashes from
                    // producing empty segments.
                    SplitedPath = Path.Split(SeperatorArray, StringSplitOptions.RemoveEmptyEntries);
                    if (SplitedPath.Length > 0)
                    {
                        // Without an exclusion, "A\B\C" becomes ('A','A\B','A\B\C'). Each prefix
                        // has its single quotes doubled and is passed through
                        // ALCommon.TrimAndReplaceSpecialChars before quoting.
                        RollUpHierarchyPath.Append("(");//Expression, but the brackets are need to construct final expression
                        foreach (string tempString in SplitedPath)
                        {
                            tmpOutputXML.AppendFormat("{0}{1}", tmpPathDelim, tempString.Replace("'", "''"));
                            RollUpHierarchyPath.AppendFormat("{0}'{1}'", delimiter, ALCommon.TrimAndReplaceSpecialChars(tmpOutputXML.ToString()));

                            delimiter = ",";
                            tmpPathDelim = @"\";
                        }
                        RollUpHierarchyPath.Append(")");//Expression, but the brackets are need to construct final expression

                        // AuthorizationRequired is FALSE in each entry, and ASSETCOUNTINPATH
                        // carries the expression built above.
                        NextSectionXml.AppendFormat( @"<SECTION AuthorizationRequired='FALSE'>
                                                                    <FILTERLIST>
			                                                            <FILTER>
				                                                            <EXPRESSION>PATH</EXPRESSION>
				                                                            <OPERATOR>IN</OPERATOR>
				                                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                                            <ISCASESENSITIVE>NO</ISCASESENSITIVE>
			                                                            </FILTER>
		                                                            </FILTERLIST>
		                                                            <ASSETCOUNTINPATH>{1}</ASSETCOUNTINPATH>
	                                                            </SECTION>", RollUpHierarchyPath.ToString(),CountOperation.ToString());
                    }
                }

                // If no entry produced a prefix list, AssetCountRollUpXML is left unchanged and
                // null is still returned.
                if (!String.IsNullOrEmpty(NextSectionXml.ToString()))
                {
                    SectionName.Append("<ENTITYCOLLECTION>");
                    SectionName.Append(NextSectionXml.ToString());
                    SectionName.Append("</ENTITYCOLLECTION>");
                    AssetCountRollUpXML = SectionName.ToString();
                }
                return null;
            }
            catch (Exception e)
            {
                // Exceptions from parsing or missing nodes are logged for the tenant and returned
                // as error XML instead of being thrown.
                Error = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, Error);
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PREPARINGROLLUPXMLFAILED", this.GetType().ToString(), "PrepareXmlForAssetCountRollUp", e);
                Error = ALEngineErrorObj.ErrorCollectionXML;
                return Error;

            }

        }

        /// <summary>
        /// Resolves each SECTIONID in the input to its PATH through a search, adds a PATH element
        /// to each matching SECTION node, then delegates to PrepareXmlForAssetCountRollUp. The
        /// loading and search happen outside any try, so a malformed input or search result throws
        /// to the caller instead of returning error XML.
        /// </summary>
        public String PrepareXmlForAssetCountRollUpBySectionID(String SectionCollectionXML, ref string AssetCountRollUpXML)
        {
            OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
            StringBuilder SQLBuilder = new StringBuilder(1000);
            StringBuilder FilterString = new StringBuilder(NodeCountForOperation);

            System.Xml.XmlDocument PrepareXMLDoc = new XmlDocument();
            // With the resolver set to null, LoadXml does not fetch external resources that the
            // input refers to.
            PrepareXMLDoc.XmlResolver = null;
            PrepareXMLDoc.LoadXml(SectionCollectionXML);
            XmlNodeList SectionList;
            XmlNode NewNode;
            XmlNode ParentNode;

            String delimiter = "";
            string ApiResults = null;
            XPathDocument SectionDoc = null;
            XPathNavigator SectionListXMLNav=null;
            XPathNavigator tempNav=null;

            SectionList = PrepareXMLDoc.SelectNodes("SECTIONCOLLECTION/SECTION/SECTIONID");

            // All IDs go into a single comma-joined IN list with no batching. Three IDs 1, 2 and 3
            // give the value "(1,2,3)".
            foreach (XmlNode tempNode in SectionList)
            {
                FilterString.AppendFormat("{0}{1}", delimiter, tempNode.InnerText);
                delimiter = ",";
            }

            // Input with no SECTIONID returns null without touching AssetCountRollUpXML.
            if (!String.IsNullOrEmpty(FilterString.ToString()))
            {
                SQLBuilder.AppendFormat(   @"<SEARCH>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
	                                                <FILTERLIST>
		                                                <FILTER>
			                                                <FILTERID>1</FILTERID>
			                                                <EXPRESSION>SECTIONID</EXPRESSION>
			                                                <OPERATOR>IN</OPERATOR>
			                                                <EXPRESSIONVALUE>({4})</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>			                                                
	                                                </FILTERLIST>		                                                	                                                    
	                                                <SELECTLIST>
		                                                <EXPRESSION>
			                                                <FIELDNAME>SECTIONID</FIELDNAME>
			                                                <ALIAS>SECTIONID</ALIAS>
		                                                </EXPRESSION>			                                                
		                                                <EXPRESSION>
			                                                <FIELDNAME>PATH</FIELDNAME>
			                                                <ALIAS>PATH</ALIAS>
		                                                </EXPRESSION>                                                            
	                                                </SELECTLIST>
                                                </TARGETENTITY>
                                            </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), FilterString.ToString());

                // Any non-empty ErrorXML from the search counts as failure and is wrapped in a
                // section read error.
                ErrorXML = OMIObj.GetHierarchialData(SQLBuilder.ToString(), ref ApiResults);
                if (!String.IsNullOrEmpty(ErrorXML))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "PrepareXmlForAssetCountRollUpBySectionID", null, ErrorXML);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                SectionDoc = new XPathDocument(new StringReader(ApiResults));
                SectionListXMLNav = SectionDoc.CreateNavigator();
                // Each input SECTIONID is matched by text to a returned section. The matching PATH
                // is copied into a new PATH child of that input SECTION, and the other children
                // stay intact for the roll-up.
                foreach (XmlNode tempNode in SectionList)
                {
                    ParentNode = tempNode.ParentNode ;
                    // The match lands on the SECTIONID node, so MoveToParent is needed to reach
                    // the sibling PATH.
                    tempNav = SectionListXMLNav.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID[text()='" + tempNode.InnerText + "']");
                    // An ID that the search does not return gets no PATH.
                    // PrepareXmlForAssetCountRollUp then fails on that entry and returns error
                    // XML.
                    if (tempNav != null)
                    {
                        tempNav.MoveToParent();
                        NewNode = PrepareXMLDoc.CreateElement("PATH");
                        NewNode.InnerText = tempNav.SelectSingleNode("PATH").Value;
                        ParentNode.AppendChild(NewNode);
                    }
                }

                // The whole edited document is passed on, so VALUE, OPERATIONTYPE and
                // EXCLUDETILLPATH reach the roll-up builder together with the new PATH.
                return PrepareXmlForAssetCountRollUp(PrepareXMLDoc.InnerXml, ref AssetCountRollUpXML);
            }
            return null;
        }
    }
}
