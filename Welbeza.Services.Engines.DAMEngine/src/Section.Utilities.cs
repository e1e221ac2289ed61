/*
 * Provides helper routines for the Section engine's copy, move and recycle-bin work, and they
 * share instance state such as OMIObj, ALEngineErrorObj, CommonFunctionsObj,
 * strdict_AdditionalInfo, SearchObj and ErrorXML. CalculateCount keeps a caller-owned
 * path-to-count dictionary so that assets are not counted once under a parent and again under its
 * subsections. GetSectionPathsInRestoreOrder queries every ancestor prefix of a path and lists the
 * ones that carry a recycle-bin link. RemoveDeniedAccessNodesFromCopyJobXML prunes a cart document
 * in place and records a warning per removed item. IsAccessAllowed evaluates a security policy and
 * caches the verdict by policy ID in caller-supplied collections, while the remaining methods
 * count finished job rows, turn section XML into an ID list, and format a user's display name.
 */
namespace Welbeza.Services.Engines.DAMEngine
{
    #region using
    using System;
    using System.Xml;
    using Welbeza.Framework;
    using Welbeza;
    using System.Data.SqlClient;
    using System.Xml.XPath;
    using System.Collections.Specialized;
    using System.Text;
    using System.Collections.Generic;
    using System.Data;
    #endregion

    public partial class Section : ALBaseEngine
    {
        #region UTILITY_FUNCTIONS

        /// <summary>
        /// Adjusts a section's asset count against the sections already recorded in
        /// strDict_SectionAssetCountInPath, then records this section with its unadjusted count.
        /// PARENTSECTION returns 0 and records nothing when an ancestor is already present.
        /// SUBSECTION subtracts and removes every recorded descendant. For example, with "a\b\c"=5
        /// and "a\b\d"=3 recorded, SUBSECTION on "A\B" with count "20" returns 12 and leaves only
        /// "a\b"=20. Any other CheckFor value returns the parsed count unchanged.
        /// </summary>
        private ulong CalculateCount(string SectionPath, string OrgAssetCountInPath, string CheckFor, ref StringDictionary strDict_SectionAssetCountInPath)
        {
            string ParentSectionPath = null;
            StringBuilder ChildSectionPath = null;
            ulong AssetCountInChildSectionPath = 0;
            ulong OrgAssetCountInPathToBeModified = 0;
            ulong SectionAssetCountInPath = 0;
            StringCollection KeyListToBeRemoved = null;

            // A count that does not parse as an unsigned number leaves the working value at 0, but
            // the raw string is still what gets stored at the end.
            ulong.TryParse(OrgAssetCountInPath, out OrgAssetCountInPathToBeModified);
            SectionAssetCountInPath = OrgAssetCountInPathToBeModified;

            // With nothing recorded yet there is nothing to compare against, so the first call
            // always returns its own count and seeds the dictionary.
            if (strDict_SectionAssetCountInPath.Count > 0)
            {
                switch (CheckFor)
                {
                    case "PARENTSECTION":
                        // SectionPath must contain at least one backslash here, because
                        // LastIndexOf would return -1 and Substring(0, -1) throws. "A\B\C" starts
                        // the walk at "A\B".
                        ParentSectionPath = SectionPath.Substring(0, SectionPath.LastIndexOf(@"\"));
                        while (!string.IsNullOrEmpty(ParentSectionPath))
                        {
                            // StringDictionary keys are case-insensitive, so "A\B" finds a stored
                            // "a\b". Returning here also skips the Add below, so a covered section
                            // is never recorded.
                            if (strDict_SectionAssetCountInPath.ContainsKey(ParentSectionPath))
                            {
                                return 0; // Do NOT modify the OrgAssetCountInPath if ParentSectionPath exist in strDict_SectionAssetCountInPath
                            }

                            // Once the remaining path is a single segment such as "A", there is no
                            // further parent to test, and cutting again would pass -1 to
                            // Substring.
                            if (ParentSectionPath.LastIndexOf(@"\") == -1)
                            {
                                break;
                            }
                            ParentSectionPath = ParentSectionPath.Substring(0, ParentSectionPath.LastIndexOf(@"\"));
                        }
                        break;

                    case "SUBSECTION":
                        // Matches are collected first and deleted afterwards, because removing
                        // entries from a StringDictionary while enumerating its Keys throws
                        // InvalidOperationException.
                        KeyListToBeRemoved = new StringCollection();
                        ChildSectionPath = new StringBuilder();
                        // The trailing backslash keeps a sibling such as "A\BC" from matching
                        // "A\B". The test is Contains rather than StartsWith, so the pattern
                        // counts wherever it occurs inside a key.
                        ChildSectionPath.AppendFormat("{0}{1}", SectionPath.ToUpper(), @"\");

                        foreach (string strDictKey in strDict_SectionAssetCountInPath.Keys)
                        {
                            // StringDictionary hands its keys back lowercased, which is why both
                            // sides are uppercased before comparing.
                            if (strDictKey.ToUpper().Contains(ChildSectionPath.ToString().ToUpper()))
                            {
                                // An entry whose stored count is not numeric is neither subtracted
                                // nor removed, so it stays in the dictionary.
                                if (ulong.TryParse(strDict_SectionAssetCountInPath[strDictKey], out AssetCountInChildSectionPath))
                                {
                                    OrgAssetCountInPathToBeModified -= AssetCountInChildSectionPath;
                                    KeyListToBeRemoved.Add(strDictKey);
                                }
                            }
                        }

                        foreach (string KeyToBeRemoved in KeyListToBeRemoved)
                        {
                            strDict_SectionAssetCountInPath.Remove(KeyToBeRemoved);
                        }
                        break;

                    default:
                        break;
                }
            }

            // The original string is stored, not the reduced value. StringDictionary.Add throws
            // ArgumentException when the key already exists, ignoring case, so each path may be
            // recorded only once per dictionary.
            strDict_SectionAssetCountInPath.Add(SectionPath, OrgAssetCountInPath);
            return OrgAssetCountInPathToBeModified;
        }

        #endregion

        #region COPYMOVE_FUNCTIONS

        /// <summary>
        /// Overloiaded GetSectionPathsInRestoreOrder. This function is called when the error node has to be APPENDed.
        /// </summary>
        /// <param name="SectionPath">The path of the Section whose direct parent path list is required (with longest path first)</param>
        /// <param name="SectionPathListInRestoreOrder">The direct parent path list (with longest path first)</param>        
        /// <returns></returns>
        private string GetSectionPathsInRestoreOrder(string SectionPath, out string SectionPathListInRestoreOrder)
        {
            XPathDocument SectionsHierarchy = null;
            XPathNavigator SectionsHierarchyNavigator = null;
            XPathNodeIterator DirectParentsHierarchyNodes = null;
            StringBuilder _sbSearchXML = null;
            StringBuilder _sbFilterXML = null;
            StringBuilder _sbScopeToken = null;
            string GetSectionsHierarchyWSResult = null;
            string FilterTemplate = null;
            string HierarchyOutputXML = null;            
            // This array first serves as the Split delimiter. After that its only slot is reused
            // as the running separator: empty before the first segment and a backslash after it,
            // and later empty before the first result row and "<br>" after it.
            string[] SectionPathSepartors = { @"\" };
            string[] Paths = null;
            StringBuilder SortedSectionPaths = null;
            ALErrorCommon ALErrorCommonObj = null;
            StringBuilder ErrorCollectionXML = null;
            int i = 0;
            short Row = 1;

            try
            {
                // The out parameter is set before anything can fail, and the catch block sets it
                // again, so every exit leaves it assigned.
                SectionPathListInRestoreOrder = string.Empty;
                ALErrorCommonObj = new ALErrorCommon();

                _sbSearchXML = new StringBuilder(900);
                SortedSectionPaths = new StringBuilder(200);
                _sbFilterXML = new StringBuilder(300);
                _sbScopeToken = new StringBuilder(500);

                // Requests SECTION entities with authorization off and sorted ascending by PATH,
                // selecting SECTIONID, PATH and the RECYCLEBINID reached through the
                // RECYCLEBIN_SECTION relationship. TARGETENTITY is left open here and closed when
                // the parts are joined further down.
                _sbScopeToken.AppendFormat(
                    @"<SEARCH>
	                                            <TARGETOBJECT>SECTION</TARGETOBJECT>
		                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
		                                            <SESSIONINFO TenantName=""{0}"" Language=""{1}"" UserID=""{2}""/>
		                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
		                                            <TARGETENTITY>
			                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                         <SORTLIST>
			                                                <SORTEXPRESSION>
				                                                <SORTORDER>ASC</SORTORDER>
				                                                <COLUMNNAME>PATH</COLUMNNAME>
			                                                </SORTEXPRESSION>
		                                                </SORTLIST>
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
                                                        <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>
					                                                <ALIAS>RECYCLEBINID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>",
                    TenantName, Language, UserID);

                // One copy of this template is emitted per ancestor prefix, and each copy matches
                // PATH exactly but without regard to case.
                FilterTemplate = @"<FILTER>
				                     <EXPRESSION>PATH</EXPRESSION>
				                     <OPERATOR>EQUALTO</OPERATOR>
				                     <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                     <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                      </FILTER>";

                _sbFilterXML.Remove(0, _sbFilterXML.Length);
                _sbFilterXML.AppendFormat("{0}", "<FILTERLIST>");

                // "A\B\C" splits into A, B and C. The loop then emits filters for "A", "A\B" and
                // "A\B\C", each segment passed through TrimAndReplaceSpecialChars before it is
                // appended.
                Paths = SectionPath.Split(SectionPathSepartors, StringSplitOptions.RemoveEmptyEntries);
                SectionPathSepartors[0] = "";
                for (i = 0; i < Paths.Length; i++)
                {
                    SortedSectionPaths.AppendFormat("{0}{1}", SectionPathSepartors[0], Welbeza.ALCommon.TrimAndReplaceSpecialChars(Paths[i]));
                    _sbFilterXML.AppendFormat(FilterTemplate, SortedSectionPaths.ToString());
                    SectionPathSepartors[0] = @"\";
                }

                _sbFilterXML.Append("</FILTERLIST>");

                GetSectionsHierarchyWSResult = string.Empty;

                _sbSearchXML.Remove(0, _sbSearchXML.Length);
                _sbSearchXML.AppendFormat("{0}{1}{2}", _sbScopeToken, _sbFilterXML, "</TARGETENTITY></SEARCH>");
                // A non-empty return value is error text. The hierarchy data itself comes back
                // through the ref argument.
                HierarchyOutputXML = OMIObj.GetHierarchialData(_sbSearchXML.ToString(), ref GetSectionsHierarchyWSResult);

                // In case of error returned from Common Ant Call, Append error node                    
                if (!string.IsNullOrEmpty(HierarchyOutputXML))
                {
                    ALErrorCommonObj.AppendError("DAMENGINE_SECTION_PARENTSECTIONHIERARCHYREADFAILED", this.GetType().ToString(), "GetSectionPathsInRestoreOrder", null, HierarchyOutputXML);
                    return ALErrorCommonObj.ErrorCollectionXML;
                }
                else
                {
                    // Reached only on success, so the ref result is expected to hold a
                    // SECTIONCOLLECTION document.
                    SectionsHierarchy = new XPathDocument(new System.IO.StringReader(GetSectionsHierarchyWSResult));
                    SectionsHierarchyNavigator = SectionsHierarchy.CreateNavigator();
                    // Only SECTION rows that have a RECYCLEBIN_SECTION child are selected, so
                    // ancestors without that relationship are left out of the list.
                    DirectParentsHierarchyNodes = SectionsHierarchyNavigator.Select("SECTIONCOLLECTION/SECTION/RECYCLEBIN_SECTION");
                    SectionPathSepartors[0] = "";
                    ErrorCollectionXML = new StringBuilder(NodeCountForOperation);
                    
                    foreach (XPathNavigator HierarchyNodeNavigator in DirectParentsHierarchyNodes)
                    {
                        // The iterator is positioned on RECYCLEBIN_SECTION, so the navigator steps
                        // up to SECTION before it reads PATH.
                        HierarchyNodeNavigator.MoveToParent();
                        // Builds numbered entries in the search's ascending PATH order. Two
                        // matches give "1.A <br>2.A\B ", with a trailing space after each entry.
                        ErrorCollectionXML.AppendFormat("{0}{1}.{2} ", SectionPathSepartors[0], Row.ToString(), HierarchyNodeNavigator.SelectSingleNode("PATH").Value);
                        Row++;
                        SectionPathSepartors[0] = "<br>";
                    }

                    SectionPathListInRestoreOrder = ErrorCollectionXML.ToString();                    
                }
                // A null return means success, and the caller reads the result from
                // SectionPathListInRestoreOrder.
                return null;
            }
            catch (Exception GSPIROException)
            {
                // On an exception the caller gets an empty list together with the error collection
                // XML.
                SectionPathListInRestoreOrder = string.Empty;
                ALErrorCommonObj.AppendError("DAMENGINE_SECTION_GETSECTIONPATHSINRESTOREORDERFAILED", this.GetType().ToString(), "GetSectionPathsInRestoreOrder", GSPIROException, null);
                return ALErrorCommonObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// To remove Digital-Assets/Collections for which the user does not have View Original/Delete Permission
        /// on their Source Section.
        /// </summary>
        /// <param name="xpNav_NoAccessSection">Section for which the access is denied</param>
        /// <param name="CartContentXMLDoc">XML containing the CartContents</param>
        /// <returns></returns>
        private string RemoveDeniedAccessNodesFromCopyJobXML(XPathNavigator xpNav_NoAccessSection, XmlDocument CartContentXMLDoc, string CatalogJobID, Section.JobType TypeOfJob, bool ErrorDueToSubSectionAccessDenied, string SubSectionID, XPathNavigator xpNav_SubSection)
        {
            XPathNodeIterator DigitalAssetNodes = null;
            XPathNodeIterator CollectionNodes = null;
            XmlNode RemoveDigitalAssetNode = null;
            XmlNode RemoveCollectionNode = null;
            XmlNode RemoveSectionNode = null;
            XmlNode DigitalAssetsNode = null;
            XmlNode CollectionsNode = null;
            XmlNode SectionsNode = null;
            StringBuilder ErrorInfo = null;

            try
            {
                // The shared strdict_AdditionalInfo field is replaced on every call and cleared
                // before each item. Its Add would throw if a key from the previous item were still
                // present.
                strdict_AdditionalInfo = new StringDictionary();
                ErrorInfo = new StringBuilder(200);

                // CartContentXMLDoc is changed in place, so the caller sees the pruned document
                // after the call.
                DigitalAssetsNode = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION");
                DigitalAssetNodes = xpNav_NoAccessSection.Select("SECTION_DIGITALASSET/DIGITALASSET");
                foreach (XPathNavigator DigitalAssetNode in DigitalAssetNodes)
                {
                    // Finds the DIGITALASSETID text node in the cart that equals the denied
                    // section's asset ID. Its parent DIGITALASSET element is what gets removed
                    // further down.
                    RemoveDigitalAssetNode = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='" + DigitalAssetNode.SelectSingleNode("DIGITALASSETID").Value + "']");
                    if (RemoveDigitalAssetNode != null)
                    {
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_NoAccessSection.SelectSingleNode("NAME").Value);
                        strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", DigitalAssetNode.SelectSingleNode("NAME").Value);                        
                        // This must run before AppendError, because AppendError is passed
                        // CommonFunctionsObj.ExtraInformationNode, which this call fills for the
                        // current item.
                        CommonFunctionsObj.FormExtraInformationNode(DigitalAssetNode.SelectSingleNode("DIGITALASSETID").Value, DigitalAssetNode.SelectSingleNode("NAME").Value, string.Empty);

                        ErrorInfo.Remove(0, ErrorInfo.Length);
                        // A COPY job is refused for lack of "View Original" access and a MOVE job
                        // for lack of "Delete" access. Each records a warning through
                        // ALEngineErrorObj and also logs it against CatalogJobID.
                        if (TypeOfJob == Section.JobType.COPY)
                        {
                            ErrorInfo.AppendFormat("Unable to copy DigitalAsset: {0}. User does not have \"View Original\" access on Source Section: {1}.", DigitalAssetNode.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                            ALEngineErrorObj.AppendError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", this.GetType().ToString(),"CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);


                            CommonFunctionsObj.LogError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", CatalogJobID, ErrorInfo.ToString(), null, strdict_AdditionalInfo, ErrorType.Warning);
                        }
                        else if (TypeOfJob == Section.JobType.MOVE)
                        {
                            ErrorInfo.AppendFormat("Unable to move DigitalAsset: {0}. User does not have \"Delete\" access on Source Section: {1}.", DigitalAssetNode.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                            ALEngineErrorObj.AppendError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                            CommonFunctionsObj.LogError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", CatalogJobID, ErrorInfo.ToString(), null, strdict_AdditionalInfo, ErrorType.Warning);
                        }

                        // The removal always goes through the collection node read once above,
                        // which is the direct parent of every matched DIGITALASSET.
                        DigitalAssetsNode.RemoveChild(RemoveDigitalAssetNode.ParentNode);
                    }
                }

                CollectionsNode = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST");
                CollectionNodes = xpNav_NoAccessSection.Select("SECTION_COLLECTION/COLLECTION");
                foreach (XPathNavigator CollectionNode in CollectionNodes)
                {
                    // Collections are pruned the same way as assets, matched on COLLECTIONID and
                    // removed as their parent COLLECTION element.
                    RemoveCollectionNode = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST/COLLECTION/COLLECTIONID[text()='" + CollectionNode.SelectSingleNode("COLLECTIONID").Value + "']");
                    if (RemoveCollectionNode != null)
                    {
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_NoAccessSection.SelectSingleNode("NAME").Value);
                        strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                        strdict_AdditionalInfo.Add("COLLECTIONNAME", CollectionNode.SelectSingleNode("NAME").Value);                        
                        CommonFunctionsObj.FormExtraInformationNode(CollectionNode.SelectSingleNode("COLLECTIONID").Value, CollectionNode.SelectSingleNode("NAME").Value, string.Empty);

                        ErrorInfo.Remove(0, ErrorInfo.Length);
                        if (TypeOfJob == Section.JobType.COPY)
                        {
                            ErrorInfo.AppendFormat("Unable to copy Collection: {0}. User does not have \"View Original\" access on Source Section: {1}.", CollectionNode.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                            ALEngineErrorObj.AppendError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                            CommonFunctionsObj.LogError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", CatalogJobID, ErrorInfo.ToString(), null, strdict_AdditionalInfo, ErrorType.Warning);
                        }
                        else if (TypeOfJob == Section.JobType.MOVE)
                        {
                            ErrorInfo.AppendFormat("Unable to move Collection: {0}. User does not have \"Delete\" access on Source Section: {1}.", CollectionNode.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                            ALEngineErrorObj.AppendError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                            CommonFunctionsObj.LogError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", CatalogJobID, ErrorInfo.ToString(), null, strdict_AdditionalInfo, ErrorType.Warning);
                        }

                        CollectionsNode.RemoveChild(RemoveCollectionNode.ParentNode);
                    }
                }

                SectionsNode = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION");
                // The SECTIONID value is placed into the XPath unquoted, so it is compared as a
                // number against each SECTION's SECTIONID.
                RemoveSectionNode = CartContentXMLDoc.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION/SECTION[SECTIONID=" + xpNav_NoAccessSection.SelectSingleNode("SECTIONID").Value + "]");
                if (RemoveSectionNode != null)
                {
                    strdict_AdditionalInfo.Clear();
                    // When the denial comes from a subsection, the reported name and path are the
                    // subsection's. The extra-information node below still names the denied
                    // section.
                    if (ErrorDueToSubSectionAccessDenied == false)
                    {
                        strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_NoAccessSection.SelectSingleNode("NAME").Value);
                        strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                    }
                    else
                    {
                        strdict_AdditionalInfo.Add("SECTIONNAME", xpNav_SubSection.SelectSingleNode("NAME").Value);
                        strdict_AdditionalInfo.Add("SECTIONPATH", xpNav_SubSection.SelectSingleNode("PATH").Value);
                    }                    
                    CommonFunctionsObj.FormExtraInformationNode(xpNav_NoAccessSection.SelectSingleNode("SECTIONID").Value, xpNav_NoAccessSection.SelectSingleNode("NAME").Value, string.Empty);

                    ErrorInfo.Remove(0, ErrorInfo.Length);
                    if (TypeOfJob == Section.JobType.COPY)
                    {
                        if (ErrorDueToSubSectionAccessDenied == false)
                        {
                            ErrorInfo.AppendFormat("Unable to copy Section: {0}. User does not have \"View Original\" access on Section: {1}.", xpNav_NoAccessSection.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                        }
                        else
                        {
                            // With no subsection navigator the message text stays empty, yet the
                            // error is still appended and logged.
                            if (xpNav_SubSection != null)
                            {
                                ErrorInfo.AppendFormat("Unable to copy Section: {0}. User does not have \"View Original\" access on Section: {1}.", xpNav_NoAccessSection.SelectSingleNode("NAME").Value, xpNav_SubSection.SelectSingleNode("PATH").Value);
                            }
                        }
                        ALEngineErrorObj.AppendError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        CommonFunctionsObj.LogError("DAMENGINE_COPY_SOURCESECTIONVIEWORIGINALEACCESSDENIED", CatalogJobID, ErrorInfo.ToString(), null, strdict_AdditionalInfo, ErrorType.Warning);
                    }
                    else if (TypeOfJob == Section.JobType.MOVE)
                    {
                        if (ErrorDueToSubSectionAccessDenied == false)
                        {
                            ErrorInfo.AppendFormat("Unable to move Section: {0}. User does not have \"Delete\" access on Section: {1}.", xpNav_NoAccessSection.SelectSingleNode("NAME").Value, xpNav_NoAccessSection.SelectSingleNode("PATH").Value);
                        }
                        else
                        {
                            if (xpNav_SubSection != null)
                            {
                                ErrorInfo.AppendFormat("Unable to move Section: {0}. User does not have \"Delete\" access on Section: {1}.", xpNav_NoAccessSection.SelectSingleNode("NAME").Value, xpNav_SubSection.SelectSingleNode("PATH").Value);
                            }
                        }
                        ALEngineErrorObj.AppendError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", this.GetType().ToString(), "CopyMoveContents", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo, null, null);
                        CommonFunctionsObj.LogError("DAMENGINE_MOVE_SOURCESECTIONDELETEACCESSDENIED", CatalogJobID, ErrorInfo.ToString(), null, strdict_AdditionalInfo, ErrorType.Warning);
                    }

                    // The matched node is the SECTION itself, so it is removed directly rather
                    // than through its parent.
                    SectionsNode.RemoveChild(RemoveSectionNode);
                }
            }
            catch (Exception)
            {
                throw;
            }
            // ALEngineErrorObj is not reset here, so the returned XML holds every error it has
            // gathered, including any from earlier calls.
            return ALEngineErrorObj.ErrorCollectionXML;
        }

        /// <summary>
        /// To get the common path between given section path and
        /// the path to check.
        /// </summary>
        /// <returns>
        /// Common path between given section path and
        /// the path to check.
        /// </returns>
        public string GetCommonPathBetweenSections(string SectionPath, string SectionPathToCheck)
        {
            string LongestPath = null;
            string ShortestPath = null;
            string[] PathTokens = { @"\" };
            string[] PathTokensA = null;
            string[] PathTokensB = null;
            string CommonPath = null;
            StringBuilder CheckPath = null;
            try
            {
                CheckPath = new StringBuilder();

                // Both paths are split on backslashes only so their segment counts can be
                // compared. The comparison itself works on the original strings.
                PathTokensA = SectionPath.Split(PathTokens, StringSplitOptions.RemoveEmptyEntries);
                PathTokensB = SectionPathToCheck.Split(PathTokens, StringSplitOptions.RemoveEmptyEntries);

                // The path with fewer segments is the one shortened step by step. On a tie,
                // SectionPath plays that role.
                if (PathTokensA.Length > PathTokensB.Length)
                {
                    ShortestPath = SectionPathToCheck;
                    LongestPath = SectionPath;
                }
                else
                {
                    ShortestPath = SectionPath;
                    LongestPath = SectionPathToCheck;
                }

                // The trailing backslash stops A\B from matching A\BC. The test is a prefix match,
                // so a path that holds the other only in its middle shares nothing with it.
                CheckPath.AppendFormat("{0}{1}", ShortestPath, @"\");
                // Example: "A\B\C" against "A\B\D\E" fails on "A\B\C\", then succeeds on "A\B\",
                // and returns "A\B\" with its trailing backslash.
                while (!string.IsNullOrEmpty(ShortestPath))
                {
                    if (LongestPath.StartsWith(CheckPath.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        CommonPath = CheckPath.ToString();
                        break;
                    }

                    // With no backslash left, the single-segment prefix has already been tried and
                    // failed, so the loop ends and CommonPath stays null.
                    if (ShortestPath.LastIndexOf(@"\") == -1)
                    {
                        break;
                    }
                    ShortestPath = ShortestPath.Substring(0, ShortestPath.LastIndexOf(@"\"));
                    CheckPath.Remove(0, CheckPath.Length);
                    CheckPath.AppendFormat("{0}{1}", ShortestPath, @"\");
                }
            }
            catch (Exception)
            {
                // An exception, such as a null argument, returns an empty string, while a plain
                // lack of a shared prefix returns null.
                return string.Empty;
            }
            return CommonPath;
        }

        /// <summary>
        /// Checks whether the user has the requested access permission
        /// </summary>
        /// <param name="xpNav_SecurityPolicyRoot"></param>
        /// <param name="SectionID"></param>
        /// <param name="OwnerID"></param>
        /// <param name="RequestedAccessRight"></param>
        /// <param name="SecurityPolicyID"></param>
        /// <param name="SPIDCollectionForAnyUser"></param>
        /// <param name="SPIDCollectionForOwner"></param>
        /// <param name="SPIDCollectionDeniedForAnyUser"></param>
        /// <param name="SPIDCollectionDeniedForOwner"></param>
        /// <returns></returns>
        public bool IsAccessAllowed(XPathNavigator xpNav_SecurityPolicyRoot, string SectionID, string OwnerID, string RequestedAccessRight, string SecurityPolicyID, StringCollection SPIDCollectionForAnyUser, StringCollection SPIDCollectionForOwner, StringCollection SPIDCollectionDeniedForAnyUser, StringCollection SPIDCollectionDeniedForOwner)
        {
            XPathNavigator SCNav = null;            
            bool OwnerSpecificPolicy = false;

            try
            {
                // The policy is looked for first under a SECURITYPOLICYCOLLECTION wrapper and then
                // as a top-level SECURITYPOLICY, so either shape of input works. The ID is
                // compared as text.
                SCNav = xpNav_SecurityPolicyRoot.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/SECURITYPOLICYID[text()='" + SecurityPolicyID + "']");
                if (SCNav == null) 
                {
                    SCNav = xpNav_SecurityPolicyRoot.SelectSingleNode("SECURITYPOLICY/SECURITYPOLICYID[text()='" + SecurityPolicyID + "']");
                }
               
                // An unknown policy ID falls through to the final return false.
                if (SCNav != null)
                {
                    // Moves from SECURITYPOLICYID up to SECURITYPOLICY so that its POLICYDETAILS
                    // child can be read.
                    SCNav.MoveToParent();

                    // The four caller-owned collections cache verdicts by SecurityPolicyID alone,
                    // not by RequestedAccessRight or section. A policy already granted for any
                    // user returns true without being evaluated.
                    if (SPIDCollectionForAnyUser.Contains(SecurityPolicyID) == false)
                    {
                        // The caller counts as owner when OwnerID equals the string form of
                        // UserID. Owners consult the owner caches first.
                        if (OwnerID == UserID.ToString()) // Owner
                        {
                            if (!SPIDCollectionForOwner.Contains(SecurityPolicyID))
                            {
                                if (!SPIDCollectionDeniedForOwner.Contains(SecurityPolicyID))
                                {
                                    {
                                        // The policy XML is handed to the overload that takes the
                                        // owner, the details, the right and a flag. That overload
                                        // sets OwnerSpecificPolicy when the grant depended on
                                        // ownership.
                                        if (IsAccessAllowed(OwnerID, SCNav.SelectSingleNode("POLICYDETAILS").InnerXml, RequestedAccessRight, ref OwnerSpecificPolicy) == false)
                                        {
                                            // An owner denial also marks the policy denied for any
                                            // user, so later non-owners are refused from the cache
                                            // without evaluating it.
                                            if (SPIDCollectionDeniedForOwner.Contains(SecurityPolicyID) == false)
                                            {
                                                SPIDCollectionDeniedForOwner.Add(SecurityPolicyID);
                                            }
                                            if (SPIDCollectionDeniedForAnyUser.Contains(SecurityPolicyID) == false)
                                            {
                                                SPIDCollectionDeniedForAnyUser.Add(SecurityPolicyID);
                                            }
                                            return false;
                                        }
                                        else
                                        {
                                            // A grant that relied on ownership is cached only for
                                            // owners. Any other grant goes to the any-user cache,
                                            // which later calls check before everything else.
                                            if (OwnerSpecificPolicy == true)
                                            {
                                                if (SPIDCollectionForOwner.Contains(SecurityPolicyID) == false)
                                                {
                                                    SPIDCollectionForOwner.Add(SecurityPolicyID);
                                                }
                                            }
                                            else
                                            {
                                                if (SPIDCollectionForAnyUser.Contains(SecurityPolicyID) == false)
                                                {
                                                    SPIDCollectionForAnyUser.Add(SecurityPolicyID);
                                                }
                                            }
                                            return true;
                                        }
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // A non-owner is refused from the cache once the policy is in the
                            // any-user denied list. Otherwise the policy is evaluated.
                            if (!SPIDCollectionDeniedForAnyUser.Contains(SecurityPolicyID))
                            {
                                {
                                    if (IsAccessAllowed(OwnerID, SCNav.SelectSingleNode("POLICYDETAILS").InnerXml, RequestedAccessRight, ref OwnerSpecificPolicy) == false)
                                    {
                                        // A non-owner denial is recorded only in the any-user
                                        // denied list, and the owner caches are left untouched.
                                        if (SPIDCollectionDeniedForAnyUser.Contains(SecurityPolicyID) == false)
                                        {
                                            SPIDCollectionDeniedForAnyUser.Add(SecurityPolicyID);
                                        }
                                        return false;
                                    }
                                    else
                                    {
                                        if (OwnerSpecificPolicy == true)
                                        {
                                            if (SPIDCollectionForOwner.Contains(SecurityPolicyID) == false)
                                            {
                                                SPIDCollectionForOwner.Add(SecurityPolicyID);
                                            }
                                        }
                                        else
                                        {
                                            if (SPIDCollectionForAnyUser.Contains(SecurityPolicyID) == false)
                                            {
                                                SPIDCollectionForAnyUser.Add(SecurityPolicyID);
                                            }
                                        }

                                        return true;
                                    }
                                }
                            }
                            else
                            {
                                return false;
                            }

                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                
            }            
            // Reached when the policy is not found or an exception is raised. Both are treated as
            // no access.
            return false;
        }
        
        /// <summary>
        /// Gets the count of assets in that SectionPath - whose rows in JobDetailsEntity returned SUCCESS/MINORERROR after move job
        /// </summary>
        /// <param name="CatalogJobID"></param>
        /// <param name="RootSectionID"></param>
        /// <returns></returns>
        private long GetAssetCountThatGotSuccessfullyMoved(string CatalogJobID, string RootSectionID)
        {
            string SearchResultXML = null;
            XmlDocument SearchResultXMLDoc = null;

            // Replaces the shared SearchObj field with a new helper for this query.
            SearchObj = new SearchHelper(UserID, Language, TenantName);
            SearchObj.SearchAllFacets = false;
            SearchObj.SortColumnName = "SEQUENCEORDER";
            SearchObj.SortOrder = "ASC";
            SearchObj.Init("JOBDETAILS", "ENTITY");
            SearchObj.AddFilter("CATALOGJOBID", "EQUALTO", CatalogJobID, false, "JOBDETAILS");
            SearchObj.AddFilter("ROOTSECTIONID", "EQUALTO", RootSectionID, false, "JOBDETAILS");
            SearchObj.AddFilter("ENTITYTYPENAME", "EQUALTO", "DIGITALASSET", false, "JOBDETAILS");
            // Only DIGITALASSET rows of this job and root section with status "Done" are counted.
            SearchObj.AddFilter("STATUS", "EQUALTO", "Done", false, "JOBDETAILS");  
            SearchObj.AddFields("JOBDETAILSID", "JOBDETAILS");

            SearchResultXML = null;
            // The error text goes into the ErrorXML field and is not inspected here. The count is
            // always read from the result XML.
            ErrorXML = SearchObj.DoSearch(ref SearchResultXML);
            SearchResultXMLDoc = new XmlDocument();
            SearchResultXMLDoc.LoadXml(SearchResultXML);

            // Counts the JOBDETAILS children of the result root, one per matching job-detail row.
            return SearchResultXMLDoc.DocumentElement.SelectNodes("JOBDETAILS").Count;
        }

        /// <summary>
        /// To convert SectionXML to a comma separated SectionID
        /// </summary>
        /// <param name="SectionIDListXML"></param>
        /// <returns></returns>
        string GetCommaSeparatedIDList(string SectionIDListXML)
        {
            XPathDocument SectionsDataXMLDoc = null;
            XPathNavigator SectionsDataXMLDocNav = null;
            XPathNodeIterator SectionIDNodes = null;
            StringBuilder SectionIDList = null;
            string Separator = null;
            if (!string.IsNullOrEmpty(SectionIDListXML))
            {

                // Renaming is a plain text replace, so a SECTIONLIST root is read with the same
                // XPath as a SECTIONCOLLECTION one. It also rewrites that word anywhere else in
                // the string.
                SectionIDListXML = SectionIDListXML.Replace("SECTIONLIST", "SECTIONCOLLECTION");
                SectionIDList = new StringBuilder();
                SectionsDataXMLDoc = new XPathDocument(new System.IO.StringReader(SectionIDListXML));
                SectionsDataXMLDocNav = SectionsDataXMLDoc.CreateNavigator();
                SectionIDNodes = SectionsDataXMLDocNav.Select("SECTIONCOLLECTION/SECTION/SECTIONID");
                SectionIDList.Append("(");
                foreach (XPathNavigator SectionIDNode in SectionIDNodes)
                {
                    // Separator starts null, which AppendFormat writes as empty text. Two IDs 4
                    // and 9 give "(4,9)", and XML with no SECTIONID nodes gives "()".
                    SectionIDList.AppendFormat("{0}{1}", Separator, SectionIDNode.Value);
                    Separator = ",";
                }
                SectionIDList.Append(")");
                return SectionIDList.ToString();
            }
            // Null or empty input returns null rather than "()".
            return null;
        }

        #endregion

        #region CLEAR_RECYCLE-BIN_FUNCTIONS

        /// <summary>
        /// To fetch the AdminName from the UserNav
        /// </summary>
        private void GetUserName(XPathNavigator UserNav, ref string AdminName, ref string AdminID)
        {
            string LoginName = null;
            string FirstName = null;
            string MiddleInitial = null;
            string LastName = null;
            try
            {
                // Each of LOGINNAME, FIRSTNAME, MIDDLEINITIAL, LASTNAME and USERID must be
                // present. A missing child makes SelectSingleNode return null and the .Value read
                // throw.
                if (UserNav != null)
                {
                    LoginName = UserNav.SelectSingleNode("LOGINNAME").Value;
                    FirstName = UserNav.SelectSingleNode("FIRSTNAME").Value;
                    MiddleInitial = UserNav.SelectSingleNode("MIDDLEINITIAL").Value;
                    LastName = UserNav.SelectSingleNode("LASTNAME").Value;
                    AdminID = UserNav.SelectSingleNode("USERID").Value;
                }
                else
                {
                    LoginName = UserNav.SelectSingleNode("LOGINNAME").Value;
                    FirstName = UserNav.SelectSingleNode("FIRSTNAME").Value;
                    MiddleInitial = UserNav.SelectSingleNode("MIDDLEINITIAL").Value;
                    LastName = UserNav.SelectSingleNode("LASTNAME").Value;
                    AdminID = UserNav.SelectSingleNode("USERID").Value;
                }
                // The display name is built from the parts using the format returned by
                // GetUserNameFormat. AdminID is set directly from USERID above.
                AdminName = Welbeza.ALCommon.FormatUserName(FirstName, LastName, MiddleInitial, LoginName, Welbeza.ALCommon.GetUserNameFormat());
            }
            catch (Exception Ex)
            {
                // Any failure is passed on to the caller, leaving the ref arguments assigned or
                // not depending on how far the reads got.
                throw Ex;
            }
        }
        #endregion

        #region Job_Properties

        /// <summary>
        /// MOVE takes the value 1 implicitly. RemoveDeniedAccessNodesFromCopyJobXML checks this to
        /// choose between the "View Original" and "Delete" messages and error codes.
        /// </summary>
        public enum JobType { COPY = 0, MOVE };
        #endregion

        #region Instance Variables

        static string Lock = "";

        #endregion Instance Variables

    }
}
