/*
 * Validates a selection of sections, collections and digital assets against a target section and
 * records the items that survive as a COPY or MOVE catalog job. It then sends a request for that
 * job to the media processor. Stamp_Copy_Move_CatalogJob loads SelectedContentsXML into a template
 * document and checks the target section through OMIObj searches and IsAccessAllowed. When
 * ValidationRequired is set, it removes items that clash with the target or that the user may not
 * touch, appending an error for each to ALEngineErrorObj. The pruned template goes back through
 * the ref parameter, a JOB element built from it is stored by CreateCatalogJob, and a MOVE from a
 * cart has its queued cart removals executed before a request carrying the job ID goes out through
 * MediaRequestRouter. The return value is the error collection XML, and PartialCopyMovePossible
 * tells the caller that some items were dropped while others remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Welbeza.Services.Engines.DAMEngine
{
       public partial class Section: ALBaseEngine
    {
        /// <summary>
        /// This function is used to perform either COPY or MOVE depending on type of job.
        /// </summary>
        internal string Stamp_Copy_Move_CatalogJob(JobType TypeOfJob, string CartID, ulong SectionID, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible)
        {
            // Holds the return value. Every failure path sets it from
            // ALEngineErrorObj.ErrorCollectionXML, so it carries all errors appended so far, not
            // just the last one.
            string strErrorCollectionXML = null; 

            XmlDocument templateDocument = null;
            string strOutput;
            XmlNode NotificationNode;
            XmlNode TargetSectionIDNode;
            XmlNode SectionListNode;
            XmlNode CollectionListNode;
            XmlNode AssetListNode;
            string strTargetObjectValue = null;           
            XmlDocument BusinessDocument = null;
            XmlNode TargetSectionListNode;
            XmlNode TargetSectionSecurityPolicyNode;
            XmlNode SectionOwnerNode;
            XmlNodeList CollectionNodes;
            XmlNodeList SectionNodes;
            XmlNodeList AssetNodes;
            Welbeza.MediaRequestRouter MediaRouter;
            // Filled by Welbeza.UniqueID.Read and then used as the one ID for this job. It is
            // passed to RemoveDeniedAccessNodesFromCopyJobXML and CheckHierarchicalAccess, stored
            // by CreateCatalogJob and sent in the media request.
            ulong ulong_CatalogJobID = 0;
            StringBuilder strbldr = null;
            StringBuilder strbldr_SecondaryRelns;
            StringBuilder strbldr_SectionIDs;
            StringBuilder strbldr_CollectionIDs;
            StringBuilder strbldr_AssetIDs;
            // Separator used to build comma and OR lists. It is empty before the first item and
            // set after it, so IDs 12 and 15 become "12,15" with no leading comma. It must be
            // reset to empty before each new list starts.
            string strconcatStr = string.Empty;
            string strSearchResultXML = null;

            XPathDocument BusinessXPathDocument = null;
            XPathNavigator BusinessXPathDocumentNavigator = null;
            XPathNavigator SectionOwnerXPathNavigator = null;
            XPathNavigator SectionSecurityPolicyXPathNavigator = null;
            XPathNavigator ContentXPathNavigator = null;

            string strParentNodeName = null;
            StringCollection strcollPolicyIDsForBasicRightsLookup = null;
            StringCollection strcollPolicyIDsForSharingRightsLookup = null;
            StringCollection strcollPolicyIDsForAccessSpecifierLookup = null;
            StringCollection strcollPolicyIDsForOwnerPermissionsLookup = null;
            XPathNodeIterator xpathDocNavIterator = null;
            XPathNodeIterator DigitalAssetIterator = null;
            XPathNodeIterator CollectionIterator = null;
            XPathNodeIterator PolicyIDIterator = null;
            // Counts the FILTER elements added to the selection search, one per non-empty list of
            // section, collection or asset IDs. It ends between 0 and 3, and its value at each
            // increment becomes that filter's FILTERID.
            short int_Filterids = 0;
            StringBuilder strbldr_FilterCombination = null;
            StringBuilder strbldr_FilterIDCombination = null;
            XPathNavigator TargetSectionPathNavigator;
            string strPathOfTargetSection = null;
            XPathDocument policyXPathDoc;
            string strSecurityPolicyID = null;
            StringCollection collSectionIDs = null;
            StringBuilder strbldrPolicies = null;
            // Policy IDs already written to strbldrPolicies. Each ID is checked here before it is
            // appended, so the list sent to GetSecurityPolicyDetails holds every ID once.
            List<string> collPolicyFound = null;
            XmlNode CurrentNodeToRemove = null;
            XmlNode SelectedSectionNode = null;
            string strParameterValue = null;
            string strDictionaryKey = null;
            string strContentID = null;
            string strJobName;
            XmlNode JobDetailsNode;
            XmlNode JobName;
          
            try
            {
                // Starts false on every call whatever the caller passed in. Later steps set it
                // true when they drop an item, and hard failures set it back to false before
                // returning.
                PartialCopyMovePossible = false;
                templateDocument = new XmlDocument();
                // OMIObj, strdict_AdditionalInfo, QMQueueObj and obj_DAMSearch are class fields
                // that are replaced at the start of each call. Queued operations or dictionary
                // entries from an earlier call therefore do not carry into this one.
                OMIObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                strdict_AdditionalInfo = new StringDictionary();
                // for template document
                strbldr = new StringBuilder(1000);

                // These four collections are created once per call and handed to every
                // IsAccessAllowed call and, by ref, to every CheckHierarchicalAccess call.
                // Whatever those calls keep in them is shared by all sections checked in this
                // call.
                strcollPolicyIDsForBasicRightsLookup = new StringCollection();
                strcollPolicyIDsForSharingRightsLookup = new StringCollection();
                strcollPolicyIDsForAccessSpecifierLookup = new StringCollection();
                strcollPolicyIDsForOwnerPermissionsLookup = new StringCollection(); 
                // for string builders
                strbldr_FilterCombination = new StringBuilder(500);
                strbldr_SecondaryRelns = new StringBuilder(500);
                strbldr_FilterIDCombination = new StringBuilder(30);              
                // A fresh queue per call. The only operations it holds at the end are the cart
                // removals added for a MOVE further down.
                QMQueueObj = new OperationQueue(true);
                // for policyid steps
                collPolicyFound = new System.Collections.Generic.List<string>(); 
                strbldrPolicies = new StringBuilder(1000);
                // for get policy details                       
                obj_DAMSearch = new DAMSearch(UserID, Language, TenantName);
                collSectionIDs = new StringCollection();
                // for set right based on user role
                string requestedJob = null;
                // Chooses the right each source section must grant: DW_VIEW_ORIGINAL for a COPY
                // and DW_DELETE_PERMISSION for a MOVE. Any other job type leaves it null, and that
                // null is what IsAccessAllowed and CheckHierarchicalAccess receive.
                if (TypeOfJob == JobType.COPY)
                {
                    requestedJob = "DW_VIEW_ORIGINAL";
                }
                else if (TypeOfJob == JobType.MOVE)
                {
                    requestedJob = "DW_DELETE_PERMISSION";
                }
              
                //Creating document from selected content XML
                templateDocument.LoadXml(SelectedContentsXML);
                //Create Node JOB
                XmlNode JobNode = templateDocument.CreateElement("JOB");

                // The template root is expected to be CARTCONTENTS. Later lookups mix
                // DocumentElement-relative paths with absolute CARTCONTENTS/... paths, and these
                // reach the same nodes only with that root. NOTIFICATIONDETAILS is optional and is
                // copied into the job only when present.
                NotificationNode = templateDocument.DocumentElement.SelectSingleNode("NOTIFICATIONDETAILS");
                if (NotificationNode != null)
                {
                    // Deep clone, so the notification details go into the job with all their
                    // children while the original stays in the template that is later written back
                    // to SelectedContentsXML.
                    JobNode.AppendChild(NotificationNode.CloneNode(true));
                }

                //Create node TARGETSECTIONID
                TargetSectionIDNode = templateDocument.CreateElement("TARGETSECTIONID");
                // TARGETSECTIONID comes after any NOTIFICATIONDETAILS and before the content
                // lists, which are appended to JobNode near the end.
                TargetSectionIDNode.InnerText = SectionID.ToString();
                JobNode.AppendChild(TargetSectionIDNode);

                //Read the auto incremented data from ALUNIQUEID table.
                Welbeza.UniqueID.Read(ref ulong_CatalogJobID);        
              
                // for target section xml data
                strbldr.AppendFormat(@"<SEARCH>
                                                        <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                        <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                        <TARGETENTITY>
                                                            <FILTERLIST>
                                                                <FILTER>
			                                                        <EXPRESSION>SECTIONID</EXPRESSION>
			                                                        <OPERATOR>EQUALTO</OPERATOR>
			                                                        <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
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
                                                            <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'/>
                                                            <RELATIONSHIP NAME='SECTION_OWNER'>
		                                                        <SELECTLIST>
		                                                            <EXPRESSION>
	                                                                    <FIELDNAME>USERID</FIELDNAME>
	                                                                    <ALIAS>USERID</ALIAS>
                                                                    </EXPRESSION>
                                                                </SELECTLIST>
                                                           </RELATIONSHIP>
                                                        </TARGETENTITY>
                                                    </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), SectionID.ToString());
                //call get section operation to retrieve target section details
                strTargetObjectValue = null;
                // First search: the target section by SECTIONID with its PATH, its security policy
                // and its owner's USERID, with authorization switched off. A non-null return from
                // GetHierarchialData is error text, and the result XML arrives in
                // strTargetObjectValue. On failure the method stops before the template is
                // changed.
                strOutput = OMIObj.GetHierarchialData(strbldr.ToString(), ref strTargetObjectValue);
                if (strOutput != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", this.GetType().ToString(), "PasteFromCart", null, strOutput);
                    strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }

                BusinessDocument = new XmlDocument();
                // The result has the shape SECTIONCOLLECTION/SECTION, with one child element per
                // requested relationship holding the related records.
                BusinessDocument.LoadXml(strTargetObjectValue);
                // No SECTION element means the ID matched nothing. That case ends in
                // TARGETSECTIONNOTFOUND, and strPathOfTargetSection is still null when the extra
                // information node is formed.
                TargetSectionListNode = BusinessDocument.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (TargetSectionListNode != null)
                {                   
                    // The target PATH drives every later containment and name-clash test, so it is
                    // read before any other check.
                    strPathOfTargetSection = TargetSectionListNode.SelectSingleNode("PATH").InnerText;
                    TargetSectionSecurityPolicyNode = TargetSectionListNode.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    SectionOwnerNode = TargetSectionListNode.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    // The owner and the security policy must both exist even when
                    // ValidationRequired is false. Only the DW_CREATE_PERMISSION check below
                    // depends on ValidationRequired.
                    if (SectionOwnerNode != null)
                    {
                        if (TargetSectionSecurityPolicyNode != null)
                        {
                            // Short-circuit order: when ValidationRequired is false,
                            // IsAccessAllowed is not called. Otherwise the target's owner and the
                            // POLICYDETAILS markup of its policy must grant DW_CREATE_PERMISSION,
                            // or the method stops with ACCESSDENIED.
                            if (ValidationRequired && !IsAccessAllowed(SectionOwnerNode.InnerText, TargetSectionSecurityPolicyNode.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                // FormExtraInformationNode must run before ExtraInformationNode is
                                // read, because AppendError takes the node that call has just
                                // built. Every error with extra information in this method follows
                                // this order.
                                CommonFunctionsObj.FormExtraInformationNode(SectionID.ToString(), strPathOfTargetSection, "");
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", this.GetType().ToString(), "PasteFromCart", CommonFunctionsObj.ExtraInformationNode);
                                strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                                return strErrorCollectionXML;
                            }
                        }
                        else
                        {
                            CommonFunctionsObj.FormExtraInformationNode(SectionID.ToString(), strPathOfTargetSection, "");
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "PasteFromCart", CommonFunctionsObj.ExtraInformationNode);
                            strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                            return strErrorCollectionXML;
                        }
                    }
                    else
                    {
                        // Unlike the other target failures, this one passes no extra information
                        // node to AppendError.
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "PasteFromCart");
                        strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                        return strErrorCollectionXML;
                    }
                }
                else
                {
                    CommonFunctionsObj.FormExtraInformationNode(SectionID.ToString(), strPathOfTargetSection, "");
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", this.GetType().ToString(), "PasteFromCart", CommonFunctionsObj.ExtraInformationNode);
                    strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }

                // Everything from here to the JOBDETAILS step is validation. One search covers the
                // selected sections and the sections that hold the selected collections and
                // assets. The results are checked for clashes with the target, and for
                // non-administrators also for permissions, and items may be removed from the
                // template along the way. With ValidationRequired false, the selection goes into
                // the job unchanged.
                if (ValidationRequired)
                {                        
                    //For  Selected Sections
                    strbldr_SecondaryRelns.Append(@"<SELECTLIST>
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
		                                  </SELECTLIST>
                                           <RELATIONSHIP NAME='SECTION_OWNER'>
		                                        <SELECTLIST>
			                                            <EXPRESSION>
		                                                    <FIELDNAME>USERID</FIELDNAME>
		                                                    <ALIAS>USERID</ALIAS>
	                                                    </EXPRESSION>
                                                </SELECTLIST>
                                           </RELATIONSHIP>
                                           <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
                                                        <ALIAS>SECURITYPOLICYID</ALIAS>
                                                    </EXPRESSION>		                                                
                                                 </SELECTLIST>
                                           </RELATIONSHIP>
                                           ");

                    strbldr_SectionIDs = new StringBuilder(250);
                    // This path is relative to the document element, so it resolves to
                    // CARTCONTENTS/SECTIONCOLLECTION/SECTION.
                    SectionNodes = templateDocument.DocumentElement.SelectNodes("SECTIONCOLLECTION/SECTION");
                    foreach (XmlNode SectionIDNode in SectionNodes)
                    {
                        // The raw SECTIONID text is kept for the Contains test further down. That
                        // test decides whether a result section was itself selected, or only
                        // reached through one of its collections or assets.
                        collSectionIDs.Add(SectionIDNode.SelectSingleNode("SECTIONID").InnerText);

                        strbldr_SectionIDs.Append(strconcatStr);
                        // Parsing with Integer style and invariant culture turns each ID into a
                        // plain decimal before it goes into the IN list, so " 007" becomes "7".
                        // Text that is not an unsigned integer throws and ends in the catch block
                        // with PASTEFROMCARTFAILED.
                        strbldr_SectionIDs.Append(ulong.Parse(SectionIDNode.SelectSingleNode("SECTIONID").InnerText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        strconcatStr = ",";
                    }
                    // For IDs 12 and 15 the list becomes "(12,15)" and int_Filterids goes from 0
                    // to 1. That 1 is this filter's FILTERID and the number used for it in
                    // FILTERCOMBINATION.
                    if (strbldr_SectionIDs.Length > 0)
                    {
                        strbldr_SectionIDs.Insert(0, "(");
                        strbldr_SectionIDs.Append(")");
                        int_Filterids = (short)(int_Filterids + 1);
                        strbldr_FilterCombination.AppendFormat(@"<FILTER>
					                                         <FILTERID>{0}</FILTERID>
					                                         <EXPRESSION>SECTIONID</EXPRESSION>
					                                         <OPERATOR>IN</OPERATOR>
					                                         <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
                                                         <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                         </FILTER>", int_Filterids.ToString(), strbldr_SectionIDs.ToString());
                    }

                    // Reset because the section loop left it as ",", which would otherwise put a
                    // comma in front of the first collection ID.
                    strconcatStr = string.Empty;
                    //For  Selected Collections
                    strbldr_CollectionIDs = new StringBuilder(250);
                    // "*" matches the root element, so this is the same
                    // CARTCONTENTS/COLLECTIONLIST path that the other selections address.
                    CollectionNodes = templateDocument.SelectNodes("*/COLLECTIONLIST/COLLECTION");
                    foreach (XmlNode CollectionIDNode in CollectionNodes)
                    {
                        strbldr_CollectionIDs.Append(strconcatStr);
                        // Same parsing as for sections. A non-numeric COLLECTIONID throws here and
                        // ends in the catch block.
                        strbldr_CollectionIDs.Append(ulong.Parse(CollectionIDNode.SelectSingleNode("COLLECTIONID").InnerText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        strconcatStr = ",";
                    }
                    if (strbldr_CollectionIDs.Length > 0)
                    {
                        strbldr_CollectionIDs.Insert(0, "(");
                        strbldr_CollectionIDs.Append(")");
                        int_Filterids = (short)(int_Filterids + 1);
                        // This COLLECTIONID filter is tied to the SECTION_COLLECTION relationship,
                        // so the search returns sections related to any selected collection, not
                        // the collections themselves.
                        strbldr_FilterCombination.AppendFormat(@"<FILTER>
					                                          <FILTERID>{0}</FILTERID>
					                                          <EXPRESSION>COLLECTIONID</EXPRESSION>
					                                          <OPERATOR>IN</OPERATOR>
					                                          <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
                                                          <ISCASESENSITIVE>False</ISCASESENSITIVE>
					                                          <RELATIONSHIPNAME>SECTION_COLLECTION</RELATIONSHIPNAME>
			                                        </FILTER>", int_Filterids.ToString(), strbldr_CollectionIDs.ToString());
                        // Adds each section's related collections to the results, limited to the
                        // selected IDs. The same-section MOVE step below reads them under
                        // SECTION_COLLECTION/COLLECTION.
                        strbldr_SecondaryRelns.AppendFormat(@"<RELATIONSHIP NAME='SECTION_COLLECTION'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>COLLECTIONID</FIELDNAME>
					                                                    <ALIAS>COLLECTIONID</ALIAS>
				                                                    </EXPRESSION>
                                                                      <EXPRESSION>
					                                                    <FIELDNAME>NAME</FIELDNAME>
					                                                    <ALIAS>NAME</ALIAS>
				                                                    </EXPRESSION>
			                                                    </SELECTLIST>
                                                               <FILTERLIST>
                                                                    <FILTER>
				                                                        <EXPRESSION>COLLECTIONID</EXPRESSION>
				                                                        <OPERATOR>IN</OPERATOR>
				                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                                        <ISCASESENSITIVE>FALSE</ISCASESENSITIVE>
			                                                        </FILTER>
		                                                        </FILTERLIST>
		                                                    </RELATIONSHIP>", strbldr_CollectionIDs.ToString());
                    }                   

                    strconcatStr = string.Empty;
                    //For  Selected Assets
                    strbldr_AssetIDs = new StringBuilder(250);
                    // The asset list is built in the same way from
                    // DIGITALASSETCOLLECTION/DIGITALASSET under the root.
                    AssetNodes = templateDocument.DocumentElement.SelectNodes("DIGITALASSETCOLLECTION/DIGITALASSET");
                    foreach (XmlNode AssetIDNode in AssetNodes)
                    {
                        strbldr_AssetIDs.Append(strconcatStr);
                        strbldr_AssetIDs.Append(ulong.Parse(AssetIDNode.SelectSingleNode("DIGITALASSETID").InnerText, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        strconcatStr = ",";
                    }
                    if (strbldr_AssetIDs.Length > 0)
                    {
                        strbldr_AssetIDs.Insert(0, "(");
                        strbldr_AssetIDs.Append(")");
                        int_Filterids = (short)(int_Filterids + 1);
                        // This DIGITALASSETID filter goes through SECTION_DIGITALASSET and matches
                        // sections that hold any selected asset.
                        strbldr_FilterCombination.AppendFormat(@"<FILTER>
					                                           <FILTERID>{0}</FILTERID>
					                                           <EXPRESSION>DIGITALASSETID</EXPRESSION>
					                                           <OPERATOR>IN</OPERATOR>
					                                           <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>
					                                           <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                           <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
				                                       </FILTER>", int_Filterids.ToString(), strbldr_AssetIDs.ToString());
                        // Brings the selected assets of each section into the results, where the
                        // same-section MOVE step reads them under
                        // SECTION_DIGITALASSET/DIGITALASSET.
                        strbldr_SecondaryRelns.AppendFormat(@"<RELATIONSHIP NAME='SECTION_DIGITALASSET'>
			                                                    <SELECTLIST>
				                                                    <EXPRESSION>
					                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                                                    <ALIAS>DIGITALASSETID</ALIAS>
				                                                    </EXPRESSION>
                                                                     <EXPRESSION>
					                                                    <FIELDNAME>NAME</FIELDNAME>
					                                                    <ALIAS>NAME</ALIAS>
				                                                    </EXPRESSION>   
			                                                    </SELECTLIST>
                                                                <FILTERLIST>
                                                                    <FILTER>
				                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                                        <OPERATOR>IN</OPERATOR>
				                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                        </FILTER>
		                                                        </FILTERLIST>
		                                                    </RELATIONSHIP>", strbldr_AssetIDs.ToString());
                    }

                    // Reset before the FILTERID combination loop for the same reason as the
                    // earlier resets.
                    strconcatStr = string.Empty;
                    // Filter combination for sections, collections and digital assets
                    for (int intI = 0; intI < int_Filterids; intI++)
                    {
                        // With int_Filterids at 3 this yields "(1) OR (2) OR (3)", one term per
                        // FILTERID, so a section matching any one filter is returned.
                        strbldr_FilterIDCombination.AppendFormat("{0}({1})", strconcatStr, (intI + 1).ToString());
                        strconcatStr = " OR ";
                    }
                    // With two or more filters the combination is prepended. For sections plus
                    // assets the list reads <FILTERLIST><FILTERCOMBINATION>((1) OR
                    // (2))</FILTERCOMBINATION>, then both FILTER elements, then </FILTERLIST>.
                    // With a single filter no FILTERCOMBINATION element is written.
                    if (int_Filterids > 1)
                    {
                        strbldr_FilterIDCombination.Insert(0, "<FILTERCOMBINATION>(");
                        strbldr_FilterIDCombination.Append(")</FILTERCOMBINATION>");
                        strbldr_FilterIDCombination.Insert(0, "<FILTERLIST>");
                        strbldr_FilterCombination.Insert(0, strbldr_FilterIDCombination.ToString());
                        strbldr_FilterCombination.Append("</FILTERLIST>");
                    }
                    else
                    {
                        strbldr_FilterCombination.Insert(0, "<FILTERLIST>");
                        strbldr_FilterCombination.Append("</FILTERLIST>");
                    }
                    // With nothing selected the search is skipped. The method then reaches the
                    // empty-cart check after JOBDETAILS is added.
                    if (SectionNodes.Count > 0 || CollectionNodes.Count > 0 || AssetNodes.Count > 0)
                    {
                        strbldr.Remove(0, strbldr.Length);
                        // Results are sorted by PATH ascending, so a parent section comes before
                        // its subsections in every loop over them below.
                        strbldr.AppendFormat(@"<SEARCH>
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
	                                                            {4}
                                                                {5} 
                                                            </TARGETENTITY>
                                                        </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), strbldr_FilterCombination.ToString(), strbldr_SecondaryRelns.ToString());
                        strSearchResultXML = null;
                        strOutput = OMIObj.GetHierarchialData(strbldr.ToString(), ref strSearchResultXML);
                        // Empty or null output means success. Any text is treated as a read
                        // failure, and the method returns before the template is touched.
                        if (!string.IsNullOrEmpty(strOutput))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, strOutput);
                            strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                            return strErrorCollectionXML;
                        }
                        // The results are read through an XPathDocument, a read-only store. All
                        // removals are therefore made on templateDocument, never on these results.
                        BusinessXPathDocument = new XPathDocument(new System.IO.StringReader(strSearchResultXML));
                        BusinessXPathDocumentNavigator = BusinessXPathDocument.CreateNavigator();
                        // Each result is either a selected section or a section holding a selected
                        // collection or asset. The loop classifies it against the target and
                        // prunes the template.
                        xpathDocNavIterator = BusinessXPathDocumentNavigator.Select("SECTIONCOLLECTION/SECTION");
                        string strSectionID = null;
                        string strTempName = null;
                        string strTempPath = null;
                        foreach (XPathNavigator nav in xpathDocNavIterator)
                        {
                            // These are reset for each section so that codes set for the previous
                            // section cannot trigger removals for this one.
                            strTempName = null;
                            strParameterValue = null;
                            strDictionaryKey = null;
                            // PATH is held in strParentNodeName and used as the source path in the
                            // error details below.
                            strSectionID = nav.SelectSingleNode("SECTIONID").Value;
                            strParentNodeName = nav.SelectSingleNode("PATH").Value;
                            // Three cases, compared case-insensitively under the current culture:
                            // the result section is the target itself, the target lies inside it,
                            // or neither.
                            if (!strPathOfTargetSection.Equals(strParentNodeName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // The trailing backslash keeps similar names apart. With target
                                // "Lib\Photos\2020", a source "Lib\Photos" is an ancestor, while
                                // "Lib\Pho" is not, because "Lib\Pho\" is not a prefix of the
                                // target.
                                if (!strPathOfTargetSection.StartsWith((strParentNodeName + "\\"), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Neither case applies, so the section's would-be path under
                                    // the target is built, for example "Lib\Archive" + "\" +
                                    // "Raw", and checked with SectionAlreadyExists.
                                    strTempPath = strPathOfTargetSection + "\\" + nav.SelectSingleNode("NAME").Value;
                                    if (SectionAlreadyExists(strTempPath))
                                    {
                                        PartialCopyMovePossible = true;
                                        // A name clash marks only this section for removal. It has
                                        // no effect on the section's collections or assets.
                                        strParameterValue = "DAMENGINE_SECTION_SECTIONWITHTHISNAMEEXISTS";
                                    }
                                }
                                else
                                {
                                    PartialCopyMovePossible = true;
                                    if (TypeOfJob == JobType.MOVE)
                                    {
                                        // Placing a section inside one of its own subsections is
                                        // refused. Only the error code depends on the job type.
                                        strParameterValue = "DAMENGINE_SECTION_CANNOTMOVESECTIONINTOITSSUBSECTION";
                                    }
                                    else
                                    {
                                        strParameterValue = "DAMENGINE_SECTION_CANNOTCOPYSECTIONINTOITSSUBSECTION";
                                    }
                                }
                            }
                            else
                            {
                                // Source and target are the same section. For a MOVE all three
                                // codes are set, so the selected assets and collections held in
                                // this section are dropped as well. For a COPY only the section
                                // code is set, so its assets and collections stay in the job.
                                PartialCopyMovePossible = true;
                                if (TypeOfJob == JobType.MOVE)
                                {
                                    strDictionaryKey = "DAMENGINE_DIGITALASSET_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME";
                                    strTempName = "DAMENGINE_COLLECTION_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME";
                                    strParameterValue = "DAMENGINE_SECTION_MOVE_SOURCEANDTARGETSECTIONCANNOTBESAME";
                                }
                                else
                                {
                                    strParameterValue = "DAMENGINE_SECTION_COPY_SOURCEANDTARGETSECTIONCANNOTBESAME";
                                }
                            }
                            // strDictionaryKey is set only in the MOVE same-section branch above,
                            // so asset removal happens only there.
                            if (strDictionaryKey != null && TypeOfJob == JobType.MOVE)
                            {
                                //Digital asset start
                                AssetListNode = templateDocument.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION");
                                // Assets under this result section, already limited by the
                                // relationship filter to the selected asset IDs.
                                DigitalAssetIterator = nav.Select("SECTION_DIGITALASSET/DIGITALASSET");
                                foreach (XPathNavigator DAnav in DigitalAssetIterator)
                                {
                                    strContentID = DAnav.SelectSingleNode("DIGITALASSETID").Value;
                                    // Finds the DIGITALASSETID text node in the template, whose
                                    // parent DIGITALASSET is the element removed below. Null means
                                    // the asset is no longer in the template, or never was, and
                                    // nothing is reported.
                                    CurrentNodeToRemove = templateDocument.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='" + strContentID + "']");
                                    if (CurrentNodeToRemove != null)
                                    {
                                        ContentXPathNavigator = nav.SelectSingleNode("SECTION_DIGITALASSET/DIGITALASSET[DIGITALASSETID='" + strContentID + "']");
                                        // StringDictionary.Add throws on a key that is already
                                        // present, so the shared dictionary is cleared before each
                                        // error is described.
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", strParentNodeName);
                                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", strPathOfTargetSection);
                                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ContentXPathNavigator.SelectSingleNode("NAME").Value);
                                        CommonFunctionsObj.FormExtraInformationNode(strContentID, DAnav.SelectSingleNode("NAME").Value, "");
                                        ALEngineErrorObj.AppendError(strDictionaryKey, this.GetType().ToString(), "Stamp_Copy_Move_CatalogJob", CommonFunctionsObj.ExtraInformationNode, strdict_AdditionalInfo);
                                        // Removing the asset from the template keeps it out of the
                                        // DIGITALASSETLIST built later and out of the
                                        // SelectedContentsXML handed back.
                                        AssetListNode.RemoveChild(CurrentNodeToRemove.ParentNode);
                                    }
                                }
                            }
                            //Digital asset end


                            if (strTempName != null && TypeOfJob == JobType.MOVE)
                            {
                                //Collections start
                                CollectionListNode = templateDocument.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST");
                                // Collections of this same section, limited to the selected IDs,
                                // handled like the assets above.
                                CollectionIterator = nav.Select("SECTION_COLLECTION/COLLECTION");

                                foreach (XPathNavigator CLnav in CollectionIterator)
                                {
                                    strContentID = CLnav.SelectSingleNode("COLLECTIONID").Value;
                                    // Null means the collection is not in the template any more,
                                    // and the collection is then skipped without an error.
                                    CurrentNodeToRemove = templateDocument.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST/COLLECTION/COLLECTIONID[text()='" + strContentID + "']");
                                    if (CurrentNodeToRemove != null)
                                    {
                                        ContentXPathNavigator = nav.SelectSingleNode("SECTION_COLLECTION/COLLECTION[COLLECTIONID='" + strContentID + "']");
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("SOURCESECTIONPATH", strParentNodeName);
                                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", strPathOfTargetSection);
                                        strdict_AdditionalInfo.Add("COLLECTIONNAME", ContentXPathNavigator.SelectSingleNode("NAME").Value);
                                        CommonFunctionsObj.FormExtraInformationNode(strContentID, CLnav.SelectSingleNode("NAME").Value, "");
                                        ALEngineErrorObj.AppendError(strTempName, this.GetType().ToString(), "Stamp_Copy_Move_CatalogJob", CommonFunctionsObj.ExtraInformationNode,  strdict_AdditionalInfo);
                                        // Removing the parent COLLECTION keeps this collection out
                                        // of the job and out of the returned selection.
                                        CollectionListNode.RemoveChild(CurrentNodeToRemove.ParentNode);
                                    }
                                }
                            }
                            //Collections end

                            if (strParameterValue != null && collSectionIDs.Contains(strSectionID))
                            {
                                //Sections start
                                SectionListNode = templateDocument.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION");
                                // Looks up the SECTION entry by its SECTIONID text. Its parent
                                // SECTION element is what is removed from SECTIONCOLLECTION.
                                CurrentNodeToRemove = templateDocument.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION/SECTION/SECTIONID[text()='" + nav.SelectSingleNode("SECTIONID").Value + "']");
                                if (CurrentNodeToRemove != null)
                                {
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("SECTIONNAME", nav.SelectSingleNode("NAME").Value);
                                    strdict_AdditionalInfo.Add("SECTIONPATH", nav.SelectSingleNode("PATH").Value);
                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", strPathOfTargetSection);
                                    strdict_AdditionalInfo.Add("SOURCESECTIONPATH", strParentNodeName);
                                    CommonFunctionsObj.FormExtraInformationNode(nav.SelectSingleNode("SECTIONID").Value, nav.SelectSingleNode("NAME").Value, "");
                                    // The error code is the one chosen above: a name clash,
                                    // placement into its own subsection, or same source and
                                    // target.
                                    ALEngineErrorObj.AppendError(strParameterValue, this.GetType().ToString(), "Stamp_Copy_Move_CatalogJob", CommonFunctionsObj.ExtraInformationNode);
                                    SectionListNode.RemoveChild(CurrentNodeToRemove.ParentNode);
                                }
                            }
                            
                            //Sections end
                            
                        }
                        // Administrators skip the per-section permission checks. Everyone else
                        // goes through the descendant search, the policy lookup and the
                        // IsAccessAllowed and CheckHierarchicalAccess calls below.
                        if (!IsUserAdministrator)
                        {
                            strbldr.Remove(0, strbldr.Length);
                            // Both builders are emptied and reused, so none of the
                            // selection-search filters leak into the descendant search.
                            strbldr_FilterCombination.Remove(0, strbldr_FilterCombination.Length);
                            strbldr_FilterCombination.Append("<FILTERLIST>");
                            // One PATH STARTSWITH filter per result section, with a trailing
                            // backslash, so "Lib\Photos\" matches "Lib\Photos\2020" but not
                            // "Lib\PhotosOld". The same iterator is walked here and in two more
                            // loops below.
                            foreach (XPathNavigator SecPolDefSecItr in xpathDocNavIterator)
                            {
                                strbldr_FilterCombination.AppendFormat(@"<FILTER>
		                                                         <EXPRESSION>PATH</EXPRESSION>
		                                                         <OPERATOR>STARTSWITH</OPERATOR>
		                                                         <EXPRESSIONVALUE>{0}\</EXPRESSIONVALUE>
                                                                 <ISCASESENSITIVE>False</ISCASESENSITIVE>
	                                                         </FILTER>", Welbeza.ALCommon.TrimAndReplaceSpecialChars(SecPolDefSecItr.SelectSingleNode("PATH").Value));
                            }
                            strbldr_FilterCombination.Append("</FILTERLIST>");

                            // Descendant search: ID, path and name of every section under the
                            // result sections, with their owner, policy and a bottom-up
                            // SECTION_SUBSECTION relationship.
                            strbldr.AppendFormat(@"<SEARCH>
	                                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                                            <TARGETOBJECT>SECTION</TARGETOBJECT>
	                                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                            <TARGETENTITY>
                                                                    {4}
                                                                    <SELECTLIST>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>SECTIONID</FIELDNAME>
                                                                            <ALIAS>SECTIONID</ALIAS>
                                                                        </EXPRESSION>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>PATH</FIELDNAME>
                                                                            <ALIAS>PATH</ALIAS>
                                                                        </EXPRESSION>
                                                                        <EXPRESSION>
                                                                            <FIELDNAME>NAME</FIELDNAME>
                                                                            <ALIAS>NAME</ALIAS>
                                                                        </EXPRESSION>
                                                                    </SELECTLIST>
                                                                    <RELATIONSHIP NAME='SECTION_SUBSECTION' HIERARCHY='BOTTOMUP'>
                                                                        <SELECTLIST>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>SECTIONID</FIELDNAME>
                                                                                <ALIAS>SECTIONID</ALIAS>
                                                                            </EXPRESSION>		                                               
                                                                         </SELECTLIST>
                                                                    </RELATIONSHIP>        
                                                                    <RELATIONSHIP NAME='SECTION_SECURITYPOLICY'>
                                                                        <SELECTLIST>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
                                                                                <ALIAS>SECURITYPOLICYID</ALIAS>
                                                                            </EXPRESSION>		                                               
                                                                         </SELECTLIST>
                                                                    </RELATIONSHIP>
                                                                    <RELATIONSHIP NAME='SECTION_OWNER'>
                                                                        <SELECTLIST>
                                                                            <EXPRESSION>
                                                                                <FIELDNAME>USERID</FIELDNAME>
                                                                                <ALIAS>USERID</ALIAS>
                                                                            </EXPRESSION>
                                                                        </SELECTLIST>                                                        
                                                                   </RELATIONSHIP>
	                                                            </TARGETENTITY>
                                                            </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(), strbldr_FilterCombination.ToString(), strbldr_SecondaryRelns.ToString());

                            strSearchResultXML = null;
                            // Its result is kept in strSearchResultXML, while xpathDocNavIterator
                            // still points at the selection results.
                            strOutput = OMIObj.GetHierarchialData(strbldr.ToString(), ref strSearchResultXML);
                            if (!string.IsNullOrEmpty(strOutput))
                            {
                                // Cleared before this hard failure so that an aborted call never
                                // reports a partial result.
                                PartialCopyMovePossible = false;
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, strOutput);
                                strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                                return strErrorCollectionXML;
                            }
                            // The descendant results are used in two ways: their policy IDs join
                            // the lookup list, and the document's navigator is passed to
                            // CheckHierarchicalAccess.
                            policyXPathDoc = new XPathDocument(new System.IO.StringReader(strSearchResultXML));
                            // Reset so the first policy ID has no leading comma.
                            strconcatStr = ""; // will be used for getpolicy details                      
                            // Policy IDs of the result sections go in first, then those of their
                            // descendants. With policies 5 and 7 here and 7 and 9 below, the list
                            // becomes "5,7,9".
                            foreach (XPathNavigator SecDefUserItr in xpathDocNavIterator)
                            {
                                PolicyIDIterator = SecDefUserItr.Select("SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                                foreach (XPathNavigator SecPolDefSecfItr in PolicyIDIterator)
                                {
                                    // The Contains test on the List keeps the comma list free of
                                    // repeats, whichever loop meets an ID first.
                                    if (!collPolicyFound.Contains(SecPolDefSecfItr.Value))
                                    {
                                        strbldrPolicies.AppendFormat("{0}{1}", strconcatStr, SecPolDefSecfItr.Value);
                                        strconcatStr = ",";
                                        collPolicyFound.Add(SecPolDefSecfItr.Value);
                                    }
                                }
                            }

                            // Reassigned to the descendant results. This navigator, not the
                            // selection results, is what CheckHierarchicalAccess receives below.
                            BusinessXPathDocumentNavigator = policyXPathDoc.CreateNavigator();
                            PolicyIDIterator = BusinessXPathDocumentNavigator.Select("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                            foreach (XPathNavigator SecPolDefSecItr in PolicyIDIterator)
                            {
                                if (!collPolicyFound.Contains(SecPolDefSecItr.Value))
                                {
                                    strbldrPolicies.AppendFormat("{0}{1}", strconcatStr, SecPolDefSecItr.Value);
                                    strconcatStr = ",";
                                    collPolicyFound.Add(SecPolDefSecItr.Value);
                                }
                            }
                            // One lookup covers every collected policy. The details XML comes back
                            // in strSecurityPolicyID, and a non-null return is error text.
                            strOutput = obj_DAMSearch.GetSecurityPolicyDetails(strbldrPolicies.ToString(), ref strSecurityPolicyID);
                            if (strOutput != null)
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYREADFAILED", this.GetType().ToString(), "CopyMoveContents", null, strOutput);
                                strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                                return strErrorCollectionXML;
                            }
                            // The details are parsed here, before strSecurityPolicyID is reused
                            // for a single policy ID inside the loop, so overwriting that variable
                            // does not affect this navigator.
                            TargetSectionPathNavigator = new XPathDocument(new System.IO.StringReader(strSecurityPolicyID)).CreateNavigator();
                            // Authorization check for each selected section
                            foreach (XPathNavigator Sectionobj in xpathDocNavIterator)
                            {
                                // Each result section is checked with its own owner and policy
                                // against the details loaded above.
                                SectionSecurityPolicyXPathNavigator = Sectionobj.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                                SectionOwnerXPathNavigator = Sectionobj.SelectSingleNode("SECTION_OWNER/USER/USERID"); 
                                strSectionID = Sectionobj.SelectSingleNode("SECTIONID").Value;
                                if (SectionOwnerXPathNavigator != null)
                                {
                                    if (SectionSecurityPolicyXPathNavigator != null)
                                    {
                                        // The section's own policy ID tells IsAccessAllowed which
                                        // policy in the details navigator applies.
                                        strSecurityPolicyID = SectionSecurityPolicyXPathNavigator.SelectSingleNode("SECURITYPOLICYID").Value;

                                        // The four lookup collections are passed on every call, so
                                        // all sections in this call share them.
                                        if (!IsAccessAllowed(TargetSectionPathNavigator, strSectionID, SectionOwnerXPathNavigator.Value, requestedJob, strSecurityPolicyID, strcollPolicyIDsForBasicRightsLookup, strcollPolicyIDsForSharingRightsLookup, strcollPolicyIDsForAccessSpecifierLookup, strcollPolicyIDsForOwnerPermissionsLookup))
                                        {
                                            // A denied section does not stop the job. It goes to
                                            // RemoveDeniedAccessNodesFromCopyJobXML with the
                                            // template and the job ID, and the caller is told that
                                            // only part of the selection may go ahead.
                                            PartialCopyMovePossible = true;
                                            RemoveDeniedAccessNodesFromCopyJobXML(Sectionobj, templateDocument, ulong_CatalogJobID.ToString(), TypeOfJob, false, null, null);
                                        }
                                    }
                                    //If there is no specific security policy, it should be reported as error.
                                    else
                                    {                                 
                                        // A missing policy or owner ends the whole method, unlike
                                        // a denial, and no partial result is reported.
                                        PartialCopyMovePossible = false;
                                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "CopyMoveContents", null);
                                        strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                                        return strErrorCollectionXML;
                                    }
                                }
                                else
                                {
                                    PartialCopyMovePossible = false;
                                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "CopyMoveContents", null);
                                    strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                                    return strErrorCollectionXML;
                                }
                                // CheckHierarchicalAccess runs only when this section still has a
                                // SECTION entry in the template. Sections reached only through a
                                // collection or asset, or whose entry is no longer there, skip it.
                                SelectedSectionNode = templateDocument.DocumentElement.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID[text()='" + strSectionID + "']");
                                if (SelectedSectionNode != null)
                                {
                                    // A non-null result is a complete error collection and is
                                    // returned unchanged. The flag and the lookup collections are
                                    // passed by ref, so the call can change both.
                                    strErrorCollectionXML = CheckHierarchicalAccess(strSectionID, templateDocument, ulong_CatalogJobID, TypeOfJob, requestedJob, TargetSectionPathNavigator, Sectionobj, BusinessXPathDocumentNavigator, ref PartialCopyMovePossible, ref strcollPolicyIDsForBasicRightsLookup, ref strcollPolicyIDsForSharingRightsLookup, ref strcollPolicyIDsForAccessSpecifierLookup, ref strcollPolicyIDsForOwnerPermissionsLookup);
                                    if (strErrorCollectionXML != null)
                                    {
                                        return strErrorCollectionXML;
                                    }
                                }
                            }
                        }
                    }
                }
                // Job name for the catalog job.
                strJobName = GetJobName(TypeOfJob);
                // JOBDETAILS/JOBNAME is appended to the template root, not to JobNode, so it is
                // part of the SelectedContentsXML returned to the caller.
                JobDetailsNode = templateDocument.CreateElement("JOBDETAILS");
                JobName = templateDocument.CreateElement("JOBNAME");
                JobName.InnerText = strJobName;
                JobDetailsNode.AppendChild(JobName);
                // added the new node in the xml. We should not impact any previous logic.
                templateDocument.DocumentElement.AppendChild(JobDetailsNode);

                // Written back before the validation-error return, so a caller that receives
                // errors also gets the pruned selection with the job name.
                SelectedContentsXML = templateDocument.InnerXml;
                // With validation on, any error appended so far, including those for single
                // removed items, ends the method here, before any job is created or cart entry is
                // touched.
                if (ValidationRequired && !string.IsNullOrEmpty(ALEngineErrorObj.ErrorCollectionXML))
                {
                    strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }

                //Selecting all COLLECTION tags in template document
                CollectionNodes = templateDocument.SelectNodes("CARTCONTENTS/COLLECTIONLIST/COLLECTION");
                if (CollectionNodes.Count > 0)
                {
                    // For a MOVE, each collection is queued for removal from the cart under
                    // CART_COLLECTIONS. Nothing runs until Execute, after the catalog job has been
                    // created.
                    if (TypeOfJob == JobType.MOVE)
                    {
                        foreach (XmlNode CollectionIDNode in CollectionNodes)
                        {
                            // OperObj is a field that is overwritten for each operation. Each
                            // Operation is complete before it is queued, so only the queued ones
                            // matter.
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", CartID);
                            OperObj.AddParameter("CONTAINSID", CollectionIDNode.SelectSingleNode("COLLECTIONID").InnerText);
                            OperObj.AddParameter("RELATIONSHIPNAME", "CART_COLLECTIONS");
                            QMQueueObj.AddOperation(OperObj);
                        }
                    }
                    // JobNode is appended to before its content is set. The InnerXml copy moves
                    // the children of the template's COLLECTIONLIST into the job without taking
                    // them out of the template.
                    CollectionListNode = templateDocument.CreateElement("COLLECTIONLIST");
                    JobNode.AppendChild(CollectionListNode);
                    CollectionListNode.InnerXml = templateDocument.SelectSingleNode("CARTCONTENTS/COLLECTIONLIST").InnerXml;
                }

                //Selecting all SECTION tags in template document
                SectionNodes = templateDocument.SelectNodes("CARTCONTENTS/SECTIONCOLLECTION/SECTION");
                if (SectionNodes.Count > 0)
                {
                    // Sections are queued for removal from the cart under CART_SECTIONS, and only
                    // for a MOVE.
                    if (TypeOfJob == JobType.MOVE)
                    {
                        foreach (XmlNode SectionIDNode in SectionNodes)
                        {
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", CartID);
                            OperObj.AddParameter("CONTAINSID", SectionIDNode.SelectSingleNode("SECTIONID").InnerText);
                            OperObj.AddParameter("RELATIONSHIPNAME", "CART_SECTIONS");
                            QMQueueObj.AddOperation(OperObj);
                        }
                    }
                    // In the job, the content of SECTIONCOLLECTION goes under a SECTIONLIST
                    // element.
                    SectionListNode = templateDocument.CreateElement("SECTIONLIST");
                    JobNode.AppendChild(SectionListNode);
                    SectionListNode.InnerXml = templateDocument.SelectSingleNode("CARTCONTENTS/SECTIONCOLLECTION").InnerXml;
                }

                //Selecting all ASSET tags in template document
                AssetNodes = templateDocument.SelectNodes("CARTCONTENTS/DIGITALASSETCOLLECTION/DIGITALASSET");
                if (AssetNodes.Count > 0)
                {
                    // Assets are queued for removal from the cart under CART_DIGITALASSET, and
                    // only for a MOVE.
                    if (TypeOfJob == JobType.MOVE)
                    {
                        foreach (XmlNode AssetIDNode in AssetNodes)
                        {
                            OperObj = new Operation("RELATION", "REMOVEASSOCIATIONS");
                            OperObj.AddParameter("CONTAINERID", CartID);
                            OperObj.AddParameter("CONTAINSID", AssetIDNode.SelectSingleNode("DIGITALASSETID").InnerText);
                            OperObj.AddParameter("RELATIONSHIPNAME", "CART_DIGITALASSET");
                            QMQueueObj.AddOperation(OperObj);
                        }
                    }
                    // DIGITALASSETCOLLECTION content goes under DIGITALASSETLIST. JOB children end
                    // up in this order: notification details, target ID, collections, sections,
                    // assets.
                    AssetListNode = templateDocument.CreateElement("DIGITALASSETLIST");
                    JobNode.AppendChild(AssetListNode);
                    AssetListNode.InnerXml = templateDocument.SelectSingleNode("CARTCONTENTS/DIGITALASSETCOLLECTION").InnerXml;
                }
                // Reached when nothing was selected, or when pruning left nothing without a
                // validation error stopping the method. No job is created, and since no list had
                // entries, no cart removal was queued.
                if (AssetNodes.Count == 0 && SectionNodes.Count == 0 && CollectionNodes.Count == 0)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CARTISEMPTY", this.GetType().ToString(), "PasteFromCart");
                    strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }

                // Stores the JOB XML under the ID read at the start. A non-empty result is an
                // error collection and stops the method before any cart removal or media request.
                strErrorCollectionXML = CreateCatalogJob(ulong_CatalogJobID, JobNode.OuterXml, TypeOfJob, strJobName);
                if (!string.IsNullOrEmpty(strErrorCollectionXML))
                {
                    return strErrorCollectionXML;
                }

                OperationXML = QMQueueObj.Xml;
                // The queued removals from the cart run here, and only for a MOVE from a cart. For a
                // COPY the queue holds no operations from this method; a MOVE without a cart (Move,
                // MoveSection) leaves every cart as it was.
                if (CartID != null)
                {
                    OMIObj.Execute(ref OperationXML);
                }

                strbldr.Remove(0, strbldr.Length);
                // The request body holds user, session, tenant, language, the catalog job ID and
                // the job type name inside INPUT. It carries identifiers only, not the job XML.
                strbldr.AppendFormat(@"<INPUT>");
                strbldr.Append(@"<USERID>" + UserID + "</USERID>");
                strbldr.Append(@"<SESSIONID>" + SessionID + "</SESSIONID>");
                strbldr.Append(@"<TENANTNAME>" + TenantName + "</TENANTNAME>");
                strbldr.Append(@"<LANGUAGE>" + Language + "</LANGUAGE>");
                strbldr.Append(@"<CATALOGJOBID>" + ulong_CatalogJobID.ToString() + "</CATALOGJOBID>");
                strbldr.Append(@"<JOBTYPE>" + TypeOfJob.ToString() + "</JOBTYPE>");
                strbldr.Append(@"</INPUT>");

                MediaRouter = new Welbeza.MediaRequestRouter (TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");
                // A non-empty return from SendRequestToMediaProcessor is error text.
                strOutput = MediaRouter.SendRequestToMediaProcessor(strbldr.ToString(), "COPY_MOVE", "1", null);

                // By this point the catalog job is stored and any cart removals have run. This
                // branch adds the failure to the error collection and returns without undoing
                // either.
                if (!string.IsNullOrEmpty(strOutput))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_MSMQREQUEST_FAILED", this.GetType().ToString(), "Stamp_Copy_Move_CatalogJob", null, strOutput);
                    strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                    return strErrorCollectionXML;
                }
            }
            catch (Exception ex)
            {
                // After an unexpected exception nothing tells which items would pass, so no
                // partial result is reported and the exception is logged with the error.
                PartialCopyMovePossible = false;
                // The exception is turned into XML and logged under the tenant before it is added
                // to the error collection returned to the caller.
                strOutput = ALEngineError.PrepareExceptionXML(ex);
                Diagnostic.ExceptionTracing.LogError(TenantName, strOutput);
                //add error to ALEngineErrorObj error collection
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PASTEFROMCARTFAILED", this.GetType().ToString(), "Stamp_Copy_Move_CatalogJob", ex, null);
                strErrorCollectionXML = ALEngineErrorObj.ErrorCollectionXML;
                return strErrorCollectionXML;
            }
            // The success path returns the same collection the failure paths read, so whether it
            // is null, empty or holds entries depends on what ALEngineErrorObj contains at this
            // point.
            return ALEngineErrorObj.ErrorCollectionXML;
        }


    }

}
