/*
 * Restores a deleted section by turning it and the sections beneath it into batch-update XML
 * fragments that are appended to a string the caller holds. GetOperationXMLForSectionRestore
 * searches for the section and every section whose path lies under it, along with their
 * recycle-bin links, collections and digital assets, and walks the results in ascending path
 * order. Sections being brought back, and their assets and collections that have no recycle-bin
 * entry of their own, get MARKEDASDELETED 0. Sub sections that carry their own recycle-bin entry,
 * and everything under them, get MARKEDASDELETED 1. The method also records the recycle-bin link
 * on the Operation, queues an asset-count increment, and adds the restored section IDs to the
 * caller's list; that list, the batch string and the count dictionary are passed in and so carry
 * state from one call to the next.
 */
#region USING DIRECTIVES

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Welbeza;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using System.Collections.Specialized;
using System.IO;

using System.Xml.XPath;
#endregion

// Description: DAM Engine for processing messages related to Section entity.

namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class  acts as the DAM Directory Engine 
    ///  which processes the messages related to the Section entity
    /// </summary>
	public partial class Section : ALBaseEngine
    {
        #region PRIVATE METHODS

        /// <summary>
        /// This function get called in the loop for section restore operation
        /// and builds the operation xml with the information of asset, collection and child sections
        /// </summary>
        /// <param name="SectionNode">This contains the restore section node</param>
        /// <param name="strDict_SectionAssetCountInPath">stringdictionary containing count their respective path</param>
        /// <param name="strList_RestoredSection">List containing section ids which are already restored</param>
        /// <param name="str_BatchUpdateInputXML">This holds the outputxml string</param>
        /// <param name="obj_Operation">This holds the XmlNode of the restore operation</param>
        /// <returns>Error if any, Else empty string</returns>       
        private string GetOperationXMLForSectionRestore(XmlNode SectionNode, StringDictionary strDict_SectionAssetCountInPath, List<string> strList_RestoredSection,ref string str_BatchUpdateInputXML, Operation obj_Operation)
        {
            //Section xml contain the child Sections and their respective asset and collection inforamtion
            string strError = null;
            string strPath;
            string strReturnXmlFromEngine = null;
            string strSearchOutputXml = null;
            string strSectionID;
            XmlDocument objDom = null;         
            XmlNode objSectionNode = null;
            XmlNode objDigitalAssetNode = null;
            XmlNode objCollectionNode = null;
            StringBuilder SBSectiontXml;
            StringBuilder SBCollectionIDs;
            string CollectionIDSeparator = null;
            XmlNode objEntityToDelete = null;
            StringBuilder sbSectionIDs =null; 
            string string_Split = null;
            XmlNode ObjFilterNode = null;
            XmlNode ObjFilter = null;
            XmlNode objExpression = null;
            XmlNode objOperator = null;
            XmlNode objCaseSenstive = null;
            XmlNode ObjExpressionValue = null;
            XmlNode objCollectionExpressionValue = null;
            XmlNode objNonDeleted = null;
            StringBuilder strparentSection = null;
            string strSectionIDSeparator = null;
            StringBuilder strSectionColCount;
            ulong ulng_SubSectionAssetCount = 0;
            string strStringOfCounts = null;
            // List_Section_Update_Path holds the paths of sub sections that must stay deleted.
            // List_Section_Update_IDs holds the IDs of sections being restored.
            // list_SectionID_Total holds every section ID already handled or deliberately skipped,
            // so that the main loop visits each section at most once.
            List<string> List_Section_Update_Path = null;
            List<string> List_Section_Update_IDs = null;
            List<string> list_SectionID_Total = null;
            XPathDocument doc = null;
            XPathNavigator nav = null;
            XPathNavigator nav1 = null;
            XPathNodeIterator ni_SectionID = null;
            XPathNodeIterator ni_SubSection = null;
            XPathNodeIterator ni_Assets = null;
            XPathNodeIterator ni_Collections = null;
            string relationshipName = null;

            try
            {
                SBSectiontXml = new StringBuilder(); 
                strSectionColCount = new StringBuilder();
                strPath = null;
                // strdict_AdditionalInfo and OMIObj are instance members, not locals, so each call
                // resets the dictionary and replaces the OMInterface with one built for the
                // current user, language and tenant.
                strdict_AdditionalInfo = new StringDictionary();
                StringBuilder strSearchParameters = new StringBuilder(1000);
                OMIObj = new OMInterface(this.UserID, this.Language, this.TenantName);
                SBCollectionIDs = new StringBuilder(1000);
                StringBuilder SBDigitalAssetIDs = new StringBuilder(1000);
                StringBuilder SBChildSectionDeleteIds = new StringBuilder(1000);
                StringBuilder SBChildCollectionDeleteIds = new StringBuilder(1000);
                StringBuilder strSubSectionXPath = new StringBuilder(NodeCountForOperation);
                List_Section_Update_Path = new List<string>();
                List_Section_Update_IDs = new List<string>();
                list_SectionID_Total = new List<string>();
                StringBuilder strChildSection = new StringBuilder(NodeCountForOperation);
                strparentSection = new StringBuilder();

    	        // The restore node must contain a PATH child. If it does not, the null dereference
    	        // here is caught below and reported as an update failure.
    	        strPath = SectionNode.SelectSingleNode("PATH").InnerText;
                // Appending a backslash makes the prefix match only true descendants. For example,
                // path A becomes A\, which matches A\B but not a sibling named AB.
                strparentSection.AppendFormat("{0}\\", strPath);

                //Search built to get the information about section asset count in path
                strSearchParameters.AppendFormat(@"<SEARCH>
	                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
                                                        <SORTLIST>
		                                                <SORTEXPRESSION>
			                                                <SORTORDER>ASC</SORTORDER>
			                                                <COLUMNNAME>PATH</COLUMNNAME>
		                                                </SORTEXPRESSION>
		                                                </SORTLIST>
		                                                <FILTERLIST>
		                                                <FILTER>
			                                                <FILTERID>1</FILTERID>
			                                                <EXPRESSION>PATH</EXPRESSION>
			                                                <OPERATOR>STARTSWITH</OPERATOR>
			                                                <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
		                                                <FILTER>
			                                                <FILTERID>2</FILTERID>
			                                                <EXPRESSION>PATH</EXPRESSION>
			                                                <OPERATOR>EQUALTO</OPERATOR>
			                                                <EXPRESSIONVALUE>{5}</EXPRESSIONVALUE>
			                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
		                                                </FILTER>
		                                                </FILTERLIST>
		                                                <RELATIONSHIP NAME='RECYCLEBIN_SECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>RECYCLEBINID</FIELDNAME>
					                                                <ALIAS>RECYCLEBINID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
		                                                </RELATIONSHIP>
		                                                <RELATIONSHIP NAME='SECTION_COLLECTION'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                                <ALIAS>COLLECTIONID</ALIAS>
				                                                </EXPRESSION>
			                                                 </SELECTLIST>
                                                             <RELATIONSHIP NAME='RECYCLEBIN_COLLECTION'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>RECYCLEBINID</FIELDNAME>
					                                                    <ALIAS>RECYCLEBINID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>
		                                                </RELATIONSHIP>
	                                                    <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                <SELECTLIST>
				                                                <EXPRESSION>
					                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                <ALIAS>DIGITALASSETID</ALIAS>
				                                                </EXPRESSION>
			                                                </SELECTLIST>
                                                            <RELATIONSHIP NAME='RECYCLEBIN_DIGITALASSET'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>RECYCLEBINID</FIELDNAME>
					                                                    <ALIAS>RECYCLEBINID</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
		                                                    </RELATIONSHIP>
		                                                </RELATIONSHIP>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SECTIONID</FIELDNAME>
				                                                <ALIAS>SECTIONID</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>NAME</FIELDNAME>
				                                                <ALIAS>NAME</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>PATH</FIELDNAME>
				                                                <ALIAS>PATH</ALIAS>
			                                                </EXPRESSION>
                                                            <EXPRESSION>
				                                                <FIELDNAME>ASSETCOUNTINPATH</FIELDNAME>
				                                                <ALIAS>ASSETCOUNTINPATH</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), Welbeza.ALCommon.TrimAndReplaceSpecialChars(strparentSection.ToString()), Welbeza.ALCommon.TrimAndReplaceSpecialChars(strPath));

                //Executing Search
                strReturnXmlFromEngine = OMIObj.GetHierarchialData(strSearchParameters.ToString(), ref strSearchOutputXml);
                // A non-empty return from GetHierarchialData means the search failed. On success
                // the result XML arrives through the ref argument strSearchOutputXml instead.
                if (!string.IsNullOrEmpty(strReturnXmlFromEngine))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, strReturnXmlFromEngine);
                    strError = ALEngineErrorObj.ErrorCollectionXML;
                    return strError;

                }

                //Loading the search output in the xmldom
                  
                doc = new XPathDocument(new StringReader(strSearchOutputXml));
                nav = doc.CreateNavigator();
                // The search sorts by PATH in ascending order, so a parent section always appears
                // before any section whose path starts with the parent's path plus a backslash.
                // The skip logic below relies on that ordering.
                ni_SectionID = nav.Select("SECTIONCOLLECTION/SECTION");

                sbSectionIDs = new StringBuilder();
                sbSectionIDs.Append("(");
                //Looping for each section selected
                foreach (XPathNavigator nav_temp in ni_SectionID)
                {
                    strSectionID = nav_temp.SelectSingleNode("SECTIONID").Value;
                    // A section already in list_SectionID_Total was either handled earlier or
                    // marked as lying under a separately deleted sub section, so it is ignored.
                    if (!(list_SectionID_Total.Contains(strSectionID)))
                    {
                        nav1 = nav_temp.SelectSingleNode("RECYCLEBIN_SECTION/RECYCLEBIN/RECYCLEBINID");

                        //Sub sections deleted on their own stay deleted, together with everything beneath them
                        if (nav1 != null && nav_temp.SelectSingleNode("PATH").Value != strPath)
                        {
                            // Worked example: restoring A returns A, A\B, A\B\C and A\D. If A\B
                            // has its own recycle-bin entry, its path is kept here, and its ID and
                            // the ID of A\B\C go into the total list. A\B\C is then skipped, and
                            // only A and A\D are restored.
                            List_Section_Update_Path.Add(nav_temp.SelectSingleNode("PATH").Value);
                            list_SectionID_Total.Add(strSectionID);
                            strSubSectionXPath.Remove(0, strSubSectionXPath.Length);
                            // The path plus a backslash is passed through GetXpathValueString and
                            // used in a starts-with test on PATH text nodes. This selects every
                            // descendant of this sub section in the same search result.
                            strSubSectionXPath.AppendFormat("SECTIONCOLLECTION/SECTION/PATH[starts-with(text(),{0})]", Welbeza.ALXmlUtil.GetXpathValueString(nav_temp.SelectSingleNode("PATH").Value + "\\"));
                            ni_SubSection = nav.Select(strSubSectionXPath.ToString());

                            foreach (XPathNavigator nav_temp1 in ni_SubSection)
                            {
                                // The selected nodes are PATH elements, so moving to the parent
                                // reaches the SECTION element that owns the SECTIONID.
                                nav_temp1.MoveToParent();
                                list_SectionID_Total.Add(nav_temp1.SelectSingleNode("SECTIONID").Value);
                            }
                            // Skipping here means the separately deleted section's assets and
                            // collections are never added to the restore ID lists.
                            continue;
                        }

                        List_Section_Update_IDs.Add(strSectionID);
                        sbSectionIDs.AppendFormat("{0}{1}", strSectionIDSeparator, strSectionID);
                        // The separator starts as null, which AppendFormat writes as nothing, so
                        // the first ID has no leading comma. IDs 5 and 7 therefore produce 5 and
                        // then ,7.
                        if (strSectionIDSeparator == null)
                        {
                            strSectionIDSeparator = ",";
                        }
                        ni_Assets = nav_temp.Select("SECTION_DIGITALASSET/DIGITALASSET");
                        foreach (XPathNavigator nav_asset in ni_Assets)
                        {
                            nav1 = nav_asset.SelectSingleNode("RECYCLEBIN_DIGITALASSET/RECYCLEBIN/RECYCLEBINID");
                            // Only assets without their own recycle-bin entry are collected for
                            // restoring. An asset deleted individually keeps its deleted state.
                            // The separator switches to a comma after the first ID.
                            if (nav1 == null)
                            {
                                SBDigitalAssetIDs.AppendFormat("{0}{1}", string_Split, nav_asset.SelectSingleNode("DIGITALASSETID").Value);
                                string_Split = ",";
                            }
                        }

                        ni_Collections = nav_temp.Select("SECTION_COLLECTION/COLLECTION");
                        foreach (XPathNavigator nav_coll in ni_Collections)
                        {
                            nav1 = nav_coll.SelectSingleNode("RECYCLEBIN_COLLECTION/RECYCLEBIN/RECYCLEBINID");
                            // Collections are handled the same way as assets: only those without a
                            // RECYCLEBIN_COLLECTION entry are added, comma separated.
                            if (nav1 == null)
                            {
                                SBCollectionIDs.AppendFormat("{0}{1}", CollectionIDSeparator, nav_coll.SelectSingleNode("COLLECTIONID").Value);
                                CollectionIDSeparator = ",";
                            }
                        }

                        // Only the section being restored matches the requested path exactly. Its
                        // recycle-bin ID and the RECYCLEBIN_SECTION relationship are recorded on
                        // obj_Operation, and its ASSETCOUNTINPATH value is kept for the count
                        // calculation.
                        if (nav_temp.SelectSingleNode("PATH").Value == strPath)
                        {
                            relationshipName = nav_temp.SelectSingleNode("RECYCLEBIN_SECTION/RECYCLEBIN/RECYCLEBINID").Value;
                            obj_Operation.AddParameter("CONTAINERID", relationshipName);
                            obj_Operation.AddParameter("CONTAINSID", strSectionID);
                            obj_Operation.AddParameter("RELATIONSHIPNAME", @"RECYCLEBIN_SECTION");
                            strStringOfCounts = nav_temp.SelectSingleNode("ASSETCOUNTINPATH").Value;
                        }
                    }
                }
                sbSectionIDs.Append(")");
                //Section node with the complete details to build the xml
                if (ni_SectionID.Count > 0)
                {
                    //Initializing the Batchupdate XML
                    objDom = new XmlDocument();

                    objDom = new XmlDocument();
                    // ENTITYCOLLECTION only groups the SECTION elements. Only its InnerXml is
                    // emitted, so the wrapper itself never reaches the batch string.
                    objEntityToDelete = objDom.CreateElement("ENTITYCOLLECTION");
                    //Building the sectionXml to set the MarkedAsDeleted node
                    objSectionNode = objDom.CreateElement("SECTION");
                    ((XmlElement)objSectionNode).SetAttribute("AuthorizationRequired", "FALSE");
                    // This first SECTION element clears the deleted flag on the restored section,
                    // matched by the EQUALTO filter on its path, and on its descendants, matched
                    // by the STARTSWITH filter on the path plus a backslash.
                    objEntityToDelete.AppendChild(objSectionNode);

                    ObjFilterNode = objDom.CreateElement("FILTERLIST");
                    objSectionNode.AppendChild(ObjFilterNode);

                    ObjFilter = objDom.CreateElement("FILTER");
                    ObjFilterNode.AppendChild(ObjFilter);
                    objExpression = objDom.CreateElement("EXPRESSION");
                    objExpression.InnerText = "PATH";
                    ObjFilter.AppendChild(objExpression);
                    objOperator = objDom.CreateElement("OPERATOR");
                    objOperator.InnerText = "EQUALTO";
                    ObjFilter.AppendChild(objOperator);
                    objCaseSenstive = objDom.CreateElement("ISCASESENSITIVE");
                    objCaseSenstive.InnerText = "NO";
                    ObjFilter.AppendChild(objCaseSenstive);
                    ObjExpressionValue = objDom.CreateElement("EXPRESSIONVALUE");
                    ObjExpressionValue.InnerText = strPath;
                    ObjFilter.AppendChild(ObjExpressionValue);

                    ObjFilter = objDom.CreateElement("FILTER");
                    ObjFilterNode.AppendChild(ObjFilter);
                    objExpression = objDom.CreateElement("EXPRESSION");
                    objExpression.InnerText = "PATH";
                    ObjFilter.AppendChild(objExpression);
                    objOperator = objDom.CreateElement("OPERATOR");
                    objOperator.InnerText = "STARTSWITH";
                    ObjFilter.AppendChild(objOperator);
                    objCaseSenstive = objDom.CreateElement("ISCASESENSITIVE");
                    objCaseSenstive.InnerText = "NO";
                    ObjFilter.AppendChild(objCaseSenstive);
                    ObjExpressionValue = objDom.CreateElement("EXPRESSIONVALUE");
                    ObjExpressionValue.InnerText = strparentSection.ToString();
                    ObjFilter.AppendChild(ObjExpressionValue);
                    objNonDeleted = objDom.CreateElement("MARKEDASDELETED");
                    objNonDeleted.InnerText = "0";
                    objSectionNode.AppendChild(objNonDeleted);
                    // Each separately deleted sub section gets its own SECTION element, placed
                    // after the restoring one. This element sets MARKEDASDELETED back to 1 for
                    // that sub section and everything under it.
                    foreach (string str in List_Section_Update_Path)
                    {
                        strChildSection.Remove(0, strChildSection.Length);
                        // The builder is cleared before reuse so that each path gets exactly one
                        // trailing backslash. For example, A\B becomes A\B\.
                        strChildSection.AppendFormat("{0}\\", str);
                        
                        //Building the Child sectionXml to keep the separately deleted child sections deleted
                        objSectionNode = objDom.CreateElement("SECTION");
                        ((XmlElement)objSectionNode).SetAttribute("AuthorizationRequired", "FALSE");
                        objEntityToDelete.AppendChild(objSectionNode);

                        ObjFilterNode = objDom.CreateElement("FILTERLIST");
                        objSectionNode.AppendChild(ObjFilterNode);

                        ObjFilter = objDom.CreateElement("FILTER");
                        ObjFilterNode.AppendChild(ObjFilter);
                        objExpression = objDom.CreateElement("EXPRESSION");
                        objExpression.InnerText = "PATH";
                        ObjFilter.AppendChild(objExpression);
                        objOperator = objDom.CreateElement("OPERATOR");
                        objOperator.InnerText = "EQUALTO";
                        ObjFilter.AppendChild(objOperator);
                        objCaseSenstive = objDom.CreateElement("ISCASESENSITIVE");
                        objCaseSenstive.InnerText = "NO";
                        ObjFilter.AppendChild(objCaseSenstive);
                        ObjExpressionValue = objDom.CreateElement("EXPRESSIONVALUE");
                        ObjExpressionValue.InnerText = str;
                        ObjFilter.AppendChild(ObjExpressionValue);

                        ObjFilter = objDom.CreateElement("FILTER");
                        ObjFilterNode.AppendChild(ObjFilter);
                        objExpression = objDom.CreateElement("EXPRESSION");
                        objExpression.InnerText = "PATH";
                        ObjFilter.AppendChild(objExpression);
                        objOperator = objDom.CreateElement("OPERATOR");
                        objOperator.InnerText = "STARTSWITH";
                        ObjFilter.AppendChild(objOperator);
                        objCaseSenstive = objDom.CreateElement("ISCASESENSITIVE");
                        objCaseSenstive.InnerText = "NO";
                        ObjFilter.AppendChild(objCaseSenstive);
                        ObjExpressionValue = objDom.CreateElement("EXPRESSIONVALUE");
                        ObjExpressionValue.InnerText = strChildSection.ToString();
                        ObjFilter.AppendChild(ObjExpressionValue);
                        objNonDeleted = objDom.CreateElement("MARKEDASDELETED");
                        objNonDeleted.InnerText = "1";
                        objSectionNode.AppendChild(objNonDeleted);
                    }
                    //Building the collectionXml to set the MarkedAsDeleted node
                    objCollectionNode = objDom.CreateElement("COLLECTION");
                    ((XmlElement)objCollectionNode).SetAttribute("AuthorizationRequired", "TRUE");
                    // Unlike the section and asset elements, the collection element sets
                    // AuthorizationRequired to TRUE. Its IN filter value is left empty here and
                    // filled in once the collection ID list is known.
                    ObjFilterNode = objDom.CreateElement("FILTERLIST");
                    objCollectionNode.AppendChild(ObjFilterNode);

                    ObjFilter = objDom.CreateElement("FILTER");
                    ObjFilterNode.AppendChild(ObjFilter);
                    objExpression = objDom.CreateElement("EXPRESSION");
                    objExpression.InnerText = "COLLECTIONID";
                    ObjFilter.AppendChild(objExpression);
                    objOperator = objDom.CreateElement("OPERATOR");
                    objOperator.InnerText = "IN";
                    ObjFilter.AppendChild(objOperator);
                    objCaseSenstive = objDom.CreateElement("ISCASESENSITIVE");
                    objCaseSenstive.InnerText = "NO";
                    ObjFilter.AppendChild(objCaseSenstive);
                    objCollectionExpressionValue = objDom.CreateElement("EXPRESSIONVALUE");
                    // A separate variable keeps the collection's value node reachable after
                    // ObjExpressionValue is reassigned for the asset element.
                    ObjFilter.AppendChild(objCollectionExpressionValue);
                    objNonDeleted = objDom.CreateElement("MARKEDASDELETED");
                    objNonDeleted.InnerText = "0";
                    objCollectionNode.AppendChild(objNonDeleted);

                    //Building the DigitalasetXml to set the MarkedAsDeleted node
                    objDigitalAssetNode = objDom.CreateElement("DIGITALASSET");
                    ((XmlElement)objDigitalAssetNode).SetAttribute("AuthorizationRequired", "FALSE");
                    ObjFilterNode = objDom.CreateElement("FILTERLIST");
                    objDigitalAssetNode.AppendChild(ObjFilterNode);

                    ObjFilter = objDom.CreateElement("FILTER");
                    ObjFilterNode.AppendChild(ObjFilter);
                    objExpression = objDom.CreateElement("EXPRESSION");
                    objExpression.InnerText = "DIGITALASSETID";
                    ObjFilter.AppendChild(objExpression);
                    objOperator = objDom.CreateElement("OPERATOR");
                    objOperator.InnerText = "IN";
                    ObjFilter.AppendChild(objOperator);
                    objCaseSenstive = objDom.CreateElement("ISCASESENSITIVE");
                    objCaseSenstive.InnerText = "NO";
                    ObjFilter.AppendChild(objCaseSenstive);
                    // From here on, ObjExpressionValue refers to the digital-asset filter value.
                    // The asset ID list is written into it later, so this assignment must stay the
                    // last one before that write.
                    ObjExpressionValue = objDom.CreateElement("EXPRESSIONVALUE");
                    ObjFilter.AppendChild(ObjExpressionValue);
                    objNonDeleted = objDom.CreateElement("MARKEDASDELETED");
                    objNonDeleted.InnerText = "0";
                    objDigitalAssetNode.AppendChild(objNonDeleted);
                    //Resetting the separators of the collection, asset and section ID lists

                    CollectionIDSeparator = "";
                    string_Split = "";
                    strSectionIDSeparator = "";

                    // CalculateCount takes the restored path, the restored section's
                    // ASSETCOUNTINPATH value and the caller's count dictionary, passed by ref. It
                    // returns the number of assets to add back through the roll-up.
                    ulng_SubSectionAssetCount=CalculateCount(strPath, strStringOfCounts, "SUBSECTION",ref strDict_SectionAssetCountInPath);

                    // A zero count produces no roll-up XML. Otherwise a single SECTION entry is
                    // built with the path read from SECTION_SUBSECTION/SECTION/PATH in the restore
                    // node and the count as an INCREMENT value. For example, a count of 4 yields
                    // VALUE 4 with OPERATIONTYPE INCREMENT.
                    if (ulng_SubSectionAssetCount > 0)
                    {
                        strSectionColCount.AppendFormat("<SECTIONCOLLECTION>\r\n{0}\r\n{1}\r\n{2}\r\n{3}\r\n{4}\r\n</SECTIONCOLLECTION>", "<SECTION>",
                            "<PATH>" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(SectionNode.SelectSingleNode("SECTION_SUBSECTION/SECTION/PATH").InnerText) + "</PATH>",
                            "<VALUE>" + ulng_SubSectionAssetCount.ToString() + "</VALUE>",
                            "<OPERATIONTYPE>INCREMENT</OPERATIONTYPE>", "</SECTION>");
                        // PrepareXmlForAssetCountRollUp appends to str_BatchUpdateInputXML through
                        // ref. A non-empty return is treated as a failure and ends the method
                        // early with the error collection XML.
                        strReturnXmlFromEngine = PrepareXmlForAssetCountRollUp(strSectionColCount.ToString(), ref str_BatchUpdateInputXML);
                        if (!string.IsNullOrEmpty(strReturnXmlFromEngine))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, strReturnXmlFromEngine);
                            strError = ALEngineErrorObj.ErrorCollectionXML;
                            return strError;
                        }
                    }

                    // If no eligible assets were found, the DIGITALASSET element is left out
                    // entirely instead of being emitted with an empty IN list.
                    if (!string.IsNullOrEmpty(SBDigitalAssetIDs.ToString()))
                    {
                        SBChildCollectionDeleteIds.Remove(0, SBChildCollectionDeleteIds.Length);
                        // The comma-separated IDs are wrapped in parentheses to form the IN value.
                        // For example, 11,12 becomes (11,12).
                        SBChildCollectionDeleteIds.AppendFormat("({0})", SBDigitalAssetIDs.ToString());

                        ObjExpressionValue.InnerText = SBChildCollectionDeleteIds.ToString();
                        CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref str_BatchUpdateInputXML, objDigitalAssetNode.OuterXml);
                    }

                    if (!string.IsNullOrEmpty(SBCollectionIDs.ToString()))
                    {
                        // The same builder is reused for the collection IDs, so it is cleared
                        // first to keep asset IDs out of the collection filter.
                        SBChildCollectionDeleteIds.Remove(0, SBChildCollectionDeleteIds.Length);
                        SBChildCollectionDeleteIds.AppendFormat("({0})", SBCollectionIDs.ToString());

                        objCollectionExpressionValue.InnerText = SBChildCollectionDeleteIds.ToString();
                        CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref str_BatchUpdateInputXML, objCollectionNode.OuterXml);
                    }
                    // The batch string receives fragments in this order: the asset element, then
                    // the collection element, then every SECTION element from the restore subtree.
                    CommonFunctions.AddEntityNodeToBatchUpdateInputXML(ref str_BatchUpdateInputXML, objEntityToDelete.InnerXml);
                    // Only sections that were actually restored are added to the caller's list.
                    // Sub sections that stay deleted, and their descendants, are not included.
                    strList_RestoredSection.AddRange(List_Section_Update_IDs);
                }
            }
            catch (Exception e)
            {
                // On any exception, an update-failure entry is appended and the exception details
                // are logged. The method then returns the accumulated error collection XML, not
                // the exception XML.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONUPADTIONFAILED", this.GetType().ToString(), "CheckAccessControlAndMarkSectionAsDeletedOrAvailable", null, strReturnXmlFromEngine);
                strError = ALEngineError.PrepareExceptionXML(e);
                ExceptionTracing.LogError(TenantName, strError);
                strError = ALEngineErrorObj.ErrorCollectionXML;
                return strError;
            }
            // Success returns null, whether or not any XML was appended.
            return null;
        }

        #endregion
	}
}
