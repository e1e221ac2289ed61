/*
 * Queues copy and move jobs for sections, collections and digital assets. Copy finds the target
 * section by ID or by path prefix through a hierarchical search, checks create permission against
 * the section's security policy, and rebuilds the requested items into a COPY document.
 * CreateCatalogJob stores that document as a catalog job, and Copy then sends the job ID to the
 * media processor queue. MoveFromCart checks the target first, reads the current cart, gathers its
 * undeleted items into ID lists and passes them to moveCartContents. CheckHierarchicalAccess walks
 * section links recursively, removing denied sections from a cart document and filling the policy
 * ID collections it gets by reference.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Data;
using System.Data .SqlClient;
using System .Diagnostics;
using System.Collections.Specialized;
using System.Collections.Generic;
using Welbeza.Services.Engines.UGMEngine;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using Welbeza.Services.Engines.TMSEngine;
using Welbeza.Services.Engines.DirectoryEngine;
using Welbeza.Diagnostic;
using System.Data.Common;
using Welbeza.Services.Engines.NotificationEngine;



namespace Welbeza .Services .Engines .DAMEngine
{
    public partial class Section : ALBaseEngine 
    {
        #region Private Methods

        /// <summary>
        /// This function will be used to check whether the user has permissions to perform operations on the hierarchy of Source section.
        /// </summary>
        private string CheckHierarchicalAccess(string SourceSectionID, XmlDocument CartContentXMLDoc, ulong CatalogJobID, JobType TypeOfJob,
                                                        string RequiredAccessOnSource, XPathNavigator xpNav_SecurityPolicyDetails, XPathNavigator xpNav_Section ,
                                                        XPathNavigator xpNav_SubSection, ref bool PartialCopyMovePossible,
                                                        ref StringCollection SPIDCollectionForAnyUser, ref StringCollection
                                                        SPIDCollectionForOwner,ref StringCollection SPIDCollectionDeniedForAnyUser
                                                        , ref StringCollection SPIDCollectionDeniedForOwner)
        {
                #region Declarations

                XPathNodeIterator   xpNodeIter_Section = null;
                XPathNavigator      xpNav_SecurityPolicy = null;
                XPathNavigator      xpNav_UserID = null;
                // Holds the matched section's ID, which also becomes the source ID of the
                // recursive call further down.
                string              SectionID = null;
                string              SecurityPolicyID = null;
                string              ErrorXML = null; 

	            #endregion			

                // SourceSectionID is placed into the expression without quotes, so XPath reads it
                // as a number: for 42 it matches sections whose
                // SECTION_SUBSECTION/SECTION/SECTIONID text converts to 42. Each matched section
                // is checked and then used as the next source, so the walk goes one link at a time
                // until a level matches nothing.
                xpNodeIter_Section = xpNav_SubSection.Select("SECTIONCOLLECTION/SECTION[SECTION_SUBSECTION/SECTION/SECTIONID=" + SourceSectionID + "]");

                foreach (XPathNavigator xpNavItr_Section in xpNodeIter_Section)
                {
                    // The policy and owner are both optional in the XPath sense, so their absence
                    // is tested below rather than raising an exception here.
                    xpNav_SecurityPolicy = xpNavItr_Section.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                    xpNav_UserID = xpNavItr_Section.SelectSingleNode("SECTION_OWNER/USER/USERID");
                    SectionID = xpNavItr_Section.SelectSingleNode("SECTIONID").Value;

                    // A matched section without an owner stops the whole walk with
                    // SECTIONOWNERNOTFOUND, even if earlier sections were already checked and
                    // pruned.
                    if (xpNav_UserID != null)
                    {
                        if (xpNav_SecurityPolicy != null)
                        {
                            SecurityPolicyID = xpNav_SecurityPolicy.SelectSingleNode("SECURITYPOLICYID").Value;

                            // The policy ID collections are passed through on every call, so
                            // checks made at deeper levels add to the same sets the caller sees.
                            if (!IsAccessAllowed(xpNav_SecurityPolicyDetails, SectionID, xpNav_UserID.Value,
                                RequiredAccessOnSource, SecurityPolicyID, SPIDCollectionForAnyUser,
                                SPIDCollectionForOwner, SPIDCollectionDeniedForAnyUser, SPIDCollectionDeniedForOwner))
                            {
                                // Once set to true, the flag stays true for the rest of the walk
                                // unless a later missing owner or policy sets it to false before
                                // returning an error.
                                PartialCopyMovePossible = true;
                                // Pruning happens before the recursive call, so the sections
                                // linked below a denied section are still visited and checked
                                // against the same cart document.
                                RemoveDeniedAccessNodesFromCopyJobXML(xpNav_Section, CartContentXMLDoc, CatalogJobID.ToString(),
                                    TypeOfJob, true, SectionID, xpNavItr_Section);
                            }
                        }
                        else
                        {
                            // The flag is cleared on this error path so the caller does not treat
                            // the result as a partial operation.
                            PartialCopyMovePossible = false;
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", base.GetType().ToString(), "CopyMoveContents", null, null);
                            ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorXML;
                        }
                    }
                    else
                    {
                        PartialCopyMovePossible = false;
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "CopyMoveContents", null, null);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                    
                    //To handle recursion
                    ErrorXML = CheckHierarchicalAccess(SectionID, CartContentXMLDoc, CatalogJobID, TypeOfJob, RequiredAccessOnSource,
                                             xpNav_SecurityPolicyDetails, xpNav_Section, xpNav_SubSection, ref PartialCopyMovePossible, ref SPIDCollectionForAnyUser, ref
                                            SPIDCollectionForOwner, ref SPIDCollectionDeniedForAnyUser, ref SPIDCollectionDeniedForOwner);
                    // The first error from any depth is returned straight up the call chain, which
                    // also stops the remaining siblings in this loop from being checked.
                    if (ErrorXML != null)
                    {
                        return ErrorXML;
                    }
                }
                // Null means every reached section had both an owner and a policy, whether or not
                // any of them was pruned.
                return null;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Copies the cart into SectionID as a COPY job. Both ref arguments are handed on, so the
        /// caller receives whatever Stamp_Copy_Move_CatalogJob writes back into the selected
        /// contents and the partial flag.
        /// </summary>
        public string PasteFromCart(UInt64 SectionID, ref string SelectedContentsXML, bool ValidationRequired, ref bool PartialCopyMovePossible)
        {
            return Stamp_Copy_Move_CatalogJob(JobType.COPY, null, SectionID, ref SelectedContentsXML, ValidationRequired, ref PartialCopyMovePossible);
        }

        /// <summary>
        /// Builds a COPY job for the target section given by SectionID, or by SectionPath when a
        /// path is supplied. The job takes its items from InputXML's COLLECTIONLIST,
        /// SECTIONCOLLECTION and DIGITALASSETCOLLECTION. Once the target is found and its owner
        /// passes the create check, the job is stored and then queued. The method returns null on
        /// success, or when InputXML names no items; otherwise it returns error XML.
        /// </summary>
        public string Copy(UInt64 SectionID, string SectionPath, string InputXML)
        {
            XmlDocument objInputDom = null;
            string ErrorXML = null;
            XmlDocument xmlDoc = null;
            XmlNode xNode = null;
            XmlNode NewNode = null;
            XmlNode NewNode2 = null;
            XmlNode NewNode3 = null;
            XmlNode NewNode4 = null;
            string output = null;
            XmlDocument xmlOut = null;
            XmlNode ssNode = null;
            XmlNode secpolNode = null;
            XmlNode secnode = null;
            XmlNodeList xnList = null;
            XmlNodeList xnList2 = null;
            XmlNodeList xnList3 = null;
            string strHeader = null;
            // Comma is the separator for several asset IDs packed into one DIGITALASSETID value.
            string[] delimiters = { "," };
            string[] strheader = null;
            TMEngine TMEngineObj = null;
            string output2 = null;
            XPathDocument xpDoc = null;
            XPathNavigator xpNav = null;
            XPathNavigator xpNav2 = null;
            string assetrelation = null;
            // Maps a facet name to the name of its primary-key field. It stays filled for the
            // whole call, so each facet type is looked up through TMEngine at most once when a key
            // is found.
            Hashtable primarykeys = null;
            // Maps a facet name to the ID generated for it within the current input asset. A value
            // of 0 means no ID has been generated yet; a missing key means the facet has no known
            // primary key.
            Hashtable primarykeysvalue = null;
            string relationname = null;
            string itemname = null;
            string relationshipxpath = null;
            string FacetName = null;
            UInt64 ui64Id = 0;
            XPathNavigator navItr_Facet = null;
            XPathDocument xpDocItr_Facet = null;
            // Collects facet names whose generated IDs are reset to 0 before each input
            // DIGITALASSET element.
            List<string> primarykeystorequery = new List<string>();
            UInt64 CatalogJobID = 0;
            MediaRequestRouter mediaRouterObj = null;

            #region Variable Declarations

            // Target section's security policy ID, taken from the search result.
            string strSecurityPolicyList = null;

            // Policy details XML; its POLICYDETAILS content drives the create-permission check.
            string strSecurityPolicyDetails = null;

            #endregion

            try
            {
                TMEngineObj = new TMEngine(UserID, Language, TenantName);
                obj_DAMSearch = new DAMSearch(UserID, Language, TenantName);

                xmlDoc = new XmlDocument();
                // NodeCountForOperation only sets the builder's starting capacity; the search XML
                // can grow past it.
                StringBuilder stb_InputStrForSearch = new StringBuilder(NodeCountForOperation);
                OMIObj = new OMInterface(UserID, Language, TenantName);
                primarykeys = new Hashtable();
                primarykeysvalue = new Hashtable();

                // The COPY element is never attached to xmlDoc; only its OuterXml is used when the
                // catalog job is stored.
                xNode = xmlDoc.CreateElement("COPY");
                NewNode = xmlDoc.CreateElement("TARGETSECTIONID");
                xNode.AppendChild(NewNode);
                NewNode.InnerText = SectionID.ToString();
                // Appending a node that is already a child moves it instead of copying it, so COPY
                // still holds a single TARGETSECTIONID.
                xNode.AppendChild(NewNode);

                //To get the target section's data
                if (string.IsNullOrEmpty(SectionPath))
                {
                    // With no path, the search filters on an exact SECTIONID match against the ID
                    // passed in.
                    SectionPath =  "  <FILTER>\r\n" +
                                        "                                        <FILTERID>1</FILTERID>\r\n" +
                                        "                                        <EXPRESSION>SECTIONID</EXPRESSION>\r\n" +
                                        "                                        <OPERATOR>EQUALTO</OPERATOR>\r\n" +
                                        "                                        <EXPRESSIONVALUE>" + SectionID + "</EXPRESSIONVALUE>\r\n" +
                                        "                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                    "                                    </FILTER>" ;
                }
                else
                {
                    // With a path, the search filters on PATH STARTSWITH. The path is XML-escaped
                    // and followed by two literal backslash characters, because the C# literal
                    // "\\\\" yields two: a path Root\Images becomes the value Root\Images\\.
                    SectionPath =  "  <FILTER>\r\n" +
                                        "                                        <FILTERID>1</FILTERID>\r\n" +
                                        "                                        <EXPRESSION>PATH</EXPRESSION>\r\n" +
                                        "                                        <OPERATOR>STARTSWITH</OPERATOR>\r\n" +
                                        "                                        <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(SectionPath) + "\\\\</EXPRESSIONVALUE>\r\n" +
                                        "                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n" +
                                    "                                    </FILTER>";
                }
                //To get the security policy and ownerid for the target section
                stb_InputStrForSearch.AppendFormat(@"<SEARCH>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETOBJECT>SECTION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
	                                                <FILTERLIST>{4}</FILTERLIST>		                                                	                                                    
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
			                                        <RELATIONSHIP NAME=""SECTION_SECURITYPOLICY"">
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
                                            </SEARCH>", TenantName, Language, UserID.ToString(), SessionID.ToString(),SectionPath);

                // The template's {4} slot receives the filter XML now held in SectionPath. The
                // search asks for SECTIONID, PATH, the SECTION_SECURITYPOLICY ID and the
                // SECTION_OWNER user ID. Any non-empty ErrorXML counts as a failure.
                ErrorXML = OMIObj.GetHierarchialData(stb_InputStrForSearch.ToString(), ref output);

                if (! string.IsNullOrEmpty(ErrorXML) )
                {
                    // The search error is wrapped as an inner error under TARGETSECTIONREADFAILED.
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONREADFAILED", base.GetType().ToString(), "Copy", null, ErrorXML);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }
                xmlOut = new System.Xml.XmlDocument();
                // A null or malformed output makes LoadXml throw, which is caught below and
                // reported as DAMENGINE_SECTION_PASTEFROMCARTFAILED.
                xmlOut.LoadXml(output);

                // When the search returns no section, the copy ends with TARGETSECTIONNOTFOUND
                // before any job is built.
                ssNode = xmlOut.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                if (ssNode != null)
                {
                    // SectionID is replaced by the first section the search returns. When a path
                    // was given, this can differ from the ID the caller passed, and the job's
                    // TARGETSECTIONID is rewritten here with the resolved value.
                    SectionID = UInt64.Parse(xmlOut.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTIONID").InnerText);    
                    // NewNode is the TARGETSECTIONID element already inside COPY, so the stored
                    // job carries the resolved ID.
                    NewNode.InnerText = SectionID.ToString();
                    secpolNode = xmlOut.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_SECURITYPOLICY/SECURITYPOLICY/SECURITYPOLICYID");
                    secnode = xmlOut.SelectSingleNode("SECTIONCOLLECTION/SECTION/SECTION_OWNER/USER/USERID");
                    // The owner is tested first. A section without an owner fails with
                    // SECTIONOWNERNOTFOUND whatever its policy.
                    if (secnode != null)
                    {
                        if (secpolNode != null)
                        {
                            strSecurityPolicyList = secpolNode.InnerText;
                        }

                        // Fetches the full details of the target's policy. The error code records
                        // SetAccessRights as the method name, not Copy.
                        ErrorXML = obj_DAMSearch.GetSecurityPolicyDetails(strSecurityPolicyList.ToString(), ref strSecurityPolicyDetails);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONSECURITYPOLICYREADFAILED", base.GetType().ToString(), "SetAccessRights", null, ErrorXML);
                            ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorXML;
                        }

                        // The details are parsed into a read-only XPathDocument because they are
                        // only queried.
                        XPathDocument xpSecurityPolicyTemp = new XPathDocument(new System.IO.StringReader(strSecurityPolicyDetails));
                        XPathNavigator NavSecurityPolicyDetails = xpSecurityPolicyTemp.CreateNavigator();

                        if (secpolNode != null)
                        {
                            // The create check runs against the first policy's POLICYDETAILS,
                            // using the owner ID read from SECTION_OWNER rather than the caller's
                            // UserID. If the result has no POLICYDETAILS node, the InnerXml access
                            // throws and the catch below handles it.
                            if (!IsAccessAllowed(secnode.InnerText, NavSecurityPolicyDetails.SelectSingleNode("SECURITYPOLICYCOLLECTION/SECURITYPOLICY/POLICYDETAILS").InnerXml, "DW_CREATE_PERMISSION"))
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_ACCESSDENIED", base.GetType().ToString(), "Copy", null, null);
                                                    ErrorXML =  ALEngineErrorObj.ErrorCollectionXML;
                                return   ErrorXML;
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECURITYPOLICYNOTFOUND", base.GetType().ToString(), "Copy", null, null);
                            ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_SECTIONOWNERNOTFOUND", base.GetType().ToString(), "Copy", null, null);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_TARGETSECTIONNOTFOUND", base.GetType().ToString(), "Copy", null, null);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                // With empty InputXML, no item lists are added. The job is then stored and queued
                // with only TARGETSECTIONID.
                if (!string.IsNullOrEmpty(InputXML))
                {
                    // Collects the whole inner XML of DIGITALASSETLIST: the collection-level flags
                    // first, then one DIGITALASSET element per asset ID.
                    StringBuilder stb_DALists = new StringBuilder(NodeCountForOperation);

                    #region Preparation of a DOM containing the selectedcontents

                    objInputDom = new XmlDocument();
                    objInputDom.LoadXml(InputXML);//Load the incoming request into a xmldom

                    #region Preparation of CollectionList
                    xnList = objInputDom.SelectNodes("INPUTXML/COLLECTIONLIST/COLLECTION");
                    //To check the document having collectionlist nodes then start generating a dom
                    if (xnList.Count > 0)
                    {
                        //Create a node pertaining to COLLECTION
                        NewNode2 = xmlDoc.CreateElement("COLLECTIONLIST");
                        xNode.AppendChild(NewNode2);
                        // The input COLLECTIONLIST content is copied into the job unchanged.
                        NewNode2.InnerXml = objInputDom.SelectSingleNode("INPUTXML/COLLECTIONLIST").InnerXml;
                    }
                    #endregion

                    #region Preparation of SectionList
                    xnList2 = objInputDom.SelectNodes("INPUTXML/SECTIONCOLLECTION/SECTION");
                    //To check the document having sectionlist nodes then start generating a dom
                    if (xnList2.Count > 0)
                    {
                        //Create a node pertaining to SECTION
                        NewNode4 = xmlDoc.CreateElement("SECTIONLIST");
                        xNode.AppendChild(NewNode4);
                        // The input's SECTIONCOLLECTION content goes under an element named
                        // SECTIONLIST. Unlike the asset list, it is not rebuilt.
                        NewNode4.InnerXml = objInputDom.SelectSingleNode("INPUTXML/SECTIONCOLLECTION").InnerXml;
                    }
                    #endregion

                    #region Preparation of DigitalAssetList
                    xnList3 = objInputDom.SelectNodes("INPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET");
                    //To check the document having dalists nodes then start generating a dom
                    if (xnList3.Count > 0)
                    {
                        //Create a node pertaining to DIGITALASSET
                        NewNode3 = xmlDoc.CreateElement("DIGITALASSETLIST");
                        xNode.AppendChild(NewNode3);

                        // Only the first collection-level EXCLUDERELATION and ISCOPYCOMMENT are
                        // copied, and they sit in DIGITALASSETLIST ahead of every DIGITALASSET.
                        if (objInputDom.SelectNodes("INPUTXML/DIGITALASSETCOLLECTION/EXCLUDERELATION").Count > 0)
                        {
                            stb_DALists.Append(objInputDom.SelectSingleNode("INPUTXML/DIGITALASSETCOLLECTION/EXCLUDERELATION").OuterXml);
                        }
                        if (objInputDom.SelectNodes("INPUTXML/DIGITALASSETCOLLECTION/ISCOPYCOMMENT").Count > 0)
                        {
                            stb_DALists.Append(objInputDom.SelectSingleNode("INPUTXML/DIGITALASSETCOLLECTION/ISCOPYCOMMENT").OuterXml);
                        }

                        // Fetches the relationship types defined for DIGITALASSET. An asset child
                        // is treated as a relationship only when its element name appears among
                        // them.
                        ErrorXML = TMEngineObj.GetAssociatedObjectTypes("ENTITY", "DIGITALASSET", ref assetrelation);
                        if (!string.IsNullOrEmpty(ErrorXML))
                        {
                            ALEngineErrorObj.AppendError("ENGINECOMMON_DIGITALASSET_ASSOCIATEDOBJECTTYPESREADFAILED", base.GetType().ToString(), "Copy", null, ErrorXML);
                            ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                            return ErrorXML;
                        }
                        xpDoc = new XPathDocument(new System.IO.StringReader(assetrelation));
                        xpNav = xpDoc.CreateNavigator();

                        // Template query; $RELATIONSHIPNAME$ is replaced by a child element's name
                        // to test whether that name is a known relationship.
                        relationshipxpath = "//FACETCOLLECTION/RELATIONSHIPTYPE/RELATIONSHIPNAME[text()='$RELATIONSHIPNAME$']";

                        foreach (XmlNode tempNode in objInputDom.SelectNodes("INPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET"))
                        {
                            // Reset for each input asset so the ID from the previous asset is not
                            // reused.
                            ui64Id = 0;

                            strHeader = tempNode.SelectSingleNode("DIGITALASSETID").InnerText;
                            // RemoveEmptyEntries drops blanks, so "101,,102" gives two IDs. Each
                            // ID becomes its own DIGITALASSET element, and each of them copies the
                            // same child relations from this input element.
                            strheader = strHeader.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
                            // Before each input element, every generated facet ID is set back to
                            // 0. IDs split from one input element share generated facet records,
                            // while separate input elements get fresh ones.
                            if (primarykeysvalue.Count > 0)
                            {
                                foreach (System.Collections.DictionaryEntry dEntry in primarykeysvalue)
                                {
                                    primarykeystorequery.Add(dEntry.Key.ToString());
                                }
                                foreach (string prikey in primarykeystorequery)
                                {
                                    primarykeysvalue[prikey] = 0;
                                }
                            }
                            foreach (string digitalassetid in strheader)
                            {
                                // Asset-level EXCLUDERELATION and ISCOPYCOMMENT come first, then
                                // the asset ID, and then the child relations in input order.
                                stb_DALists.Append("<DIGITALASSET>");
                                if (tempNode.SelectNodes("EXCLUDERELATION").Count > 0)
                                {
                                    stb_DALists.Append(tempNode.SelectSingleNode("EXCLUDERELATION").OuterXml);
                                }
                                if (tempNode.SelectNodes("ISCOPYCOMMENT").Count > 0)
                                {
                                    stb_DALists.Append(tempNode.SelectSingleNode("ISCOPYCOMMENT").OuterXml);
                                }
                                stb_DALists.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", digitalassetid);
                                // Every element child except DIGITALASSETID passes through this
                                // loop. Known relationships may be rewritten, and anything else is
                                // copied as written.
                                foreach (XmlNode childnode in tempNode.SelectNodes("*"))
                                {
                                    relationname = childnode.Name;
                                    if (! relationname.Equals("DIGITALASSETID"))
                                    {
                                        // The child's element name is spliced into the template
                                        // query, so a name must match a RELATIONSHIPNAME text
                                        // exactly, including case.
                                        xpNav2 = xpNav.SelectSingleNode(relationshipxpath.Replace("$RELATIONSHIPNAME$", relationname));

                                        if (xpNav2 != null)
                                        {
                                            //if child is not existing
                                            if (childnode.SelectSingleNode("*") == null)
                                            {
                                                //appnend as such to the missingnode
                                                stb_DALists.Append(childnode.OuterXml);
                                            }// if child exists
                                            else
                                            {
                                                //check for the existance of cache for that object.
                                                FacetName = childnode.SelectSingleNode("*").Name;
                                                // if yes get its primary key 
                                                if (primarykeys.ContainsKey(FacetName))
                                                {
                                                    // Cache hit: the primary-key field name was found
                                                    // earlier in this call, so TMEngine is not asked
                                                    // again.
                                                    itemname = primarykeys[FacetName].ToString();
                                                }// if not call the api and create one for that object type.
                                                else
                                                {
                                                    string facetoutxml = "";
                                                    // The call's return value is not checked. An empty
                                                    // facetoutxml leaves the facet uncached, and the
                                                    // child falls through to the copied-as-is branch
                                                    // below.
                                                    TMEngineObj.GetTypeInfobyName("FACET", FacetName, out facetoutxml);
                                                    if (!string.IsNullOrEmpty(facetoutxml))
                                                    {
                                                        xpDocItr_Facet = new XPathDocument(new System.IO.StringReader(facetoutxml));
                                                        navItr_Facet = xpDocItr_Facet.CreateNavigator();
                                                        // The first FIELD with ISPRIMARYKEY text TRUE gives
                                                        // the key field name. The facet is cached only when
                                                        // such a field exists.
                                                        if (navItr_Facet.SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD[ISPRIMARYKEY[text()='TRUE']]") != null)
                                                        {
                                                            itemname = navItr_Facet.SelectSingleNode("TYPE/FIELDCOLLECTION/FIELD[ISPRIMARYKEY[text()='TRUE']]").SelectSingleNode("FIELDNAME").InnerXml;
                                                            primarykeys.Add(FacetName, itemname);
                                                            // The value starts as a boxed int 0, which the
                                                            // Equals(0) test below relies on.
                                                            primarykeysvalue.Add(FacetName, 0);
                                                        }
                                                    }
                                                }
                                                // A facet with no primary-key field known is copied through as it stands.
                                                if (primarykeysvalue[FacetName] == null)
                                                {
                                                    stb_DALists.Append(childnode.OuterXml);
                                                }
                                                //gnerate the ID;
                                                else if (primarykeysvalue[FacetName].Equals(0))
                                                {
                                                    // Draws a new unique ID for the facet record written
                                                    // for the first ID in this input element.
                                                    Welbeza.UniqueID.Read(ref ui64Id);
                                                    // The key element goes right after the facet's
                                                    // opening tag. For facet KEYWORD with key KEYWORDID,
                                                    // <KEYWORD><NAME>x</NAME> becomes
                                                    // <KEYWORD><KEYWORDID>N</KEYWORDID><NAME>x</NAME>.
                                                    // The string Replace changes every exact "<KEYWORD>"
                                                    // and misses tags that carry attributes.
                                                    stb_DALists.Append(childnode.OuterXml.Replace("<" + FacetName + ">", "<" + FacetName + "><" + itemname + ">" + ui64Id + "</" + itemname + ">"));
                                                    // Storing the ID makes later IDs split from the same
                                                    // input element refer to this record instead of
                                                    // creating another.
                                                    primarykeysvalue[FacetName] = ui64Id;
                                                }
                                                else
                                                {
                                                    // Writes a reference element named after the
                                                    // relationship, not after the facet, with the
                                                    // earlier generated ID as its text.
                                                    stb_DALists.AppendFormat("<{0} TYPE=\"RELATION\">{1}</{0}>", 
                                                                                            relationname, primarykeysvalue[FacetName]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Children whose names are not known relationships are
                                            // kept unchanged in the asset.
                                            stb_DALists.Append(childnode.OuterXml);
                                        }
                                    }
                                }
                                stb_DALists.Append("</DIGITALASSET>");
                            }
                        }
                        // Setting InnerXml parses the whole string, so any malformed fragment
                        // copied from the input throws here and is handled by the catch.
                        NewNode3.InnerXml = stb_DALists.ToString();
                    }
                    #endregion

                    // When the input names no collections, sections or assets, the method returns
                    // null without storing or queuing a job.
                    if (xnList3.Count == 0 && xnList2.Count == 0 && xnList.Count == 0)
                    {
                        return null;
                    }

                    #endregion
                }

                #region Commit Copy job to the database.

                // The job ID is drawn just before the job is stored, and the queue message below
                // refers to the job by this ID.
                Welbeza.UniqueID.Read(ref CatalogJobID);
                // The COPY element's OuterXml becomes the job's JOBXML. A non-empty result is
                // already wrapped error XML, so it is returned as is.
                output2 = CreateCatalogJob(CatalogJobID, xNode.OuterXml, JobType.COPY, null);
                if (!string.IsNullOrEmpty(output2))
                {
                    return output2;
                }
                #endregion

                #region Send Copy Job XML to MediaProcessor Queue

                // Sending the Stamp Request to MediaProcessorWrapperQueue

                StringBuilder stb_MessageXML_new = new StringBuilder(256);

                mediaRouterObj = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");
                // The message holds only the session fields and the job ID, not the job XML. The
                // job is therefore stored before the message that names it is sent.
                stb_MessageXML_new.Append("<INPUT>");
                stb_MessageXML_new.Append("<USERID>" + UserID  + "</USERID>");
                stb_MessageXML_new.Append("<SESSIONID>" + SessionID + "</SESSIONID>");
                stb_MessageXML_new.Append("<TENANTNAME>" + TenantName + "</TENANTNAME>");
                stb_MessageXML_new.Append("<LANGUAGE>" + Language + "</LANGUAGE>");
                stb_MessageXML_new.Append("<CATALOGJOBID>" + CatalogJobID.ToString() + "</CATALOGJOBID>");
                stb_MessageXML_new.Append("<JOBTYPE>COPY</JOBTYPE>");                
                stb_MessageXML_new.Append("</INPUT>");
                
                // A non-empty return counts as a failure. The catalog job stored above is not
                // removed by this method when the send fails.
                output2 = mediaRouterObj.SendRequestToMediaProcessor(stb_MessageXML_new.ToString(),"COPY_MOVE", "1", null);
                if (!string.IsNullOrEmpty(output2))
                {
                    // The error names Stamp_Copy_Move_CatalogJob as the method, not Copy.
                    ALEngineErrorObj.AppendError("DAMENGINE_SECTION_STAMPING_MSMQREQUEST_FAILED", base.GetType().ToString(), "Stamp_Copy_Move_CatalogJob", null, output2);
                    ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                    return ErrorXML;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception is logged with its details and returned as PASTEFROMCARTFAILED
                // error XML that includes the exception.
                ErrorXML = ALEngineError.PrepareExceptionXML(ex);

                ExceptionTracing.LogError(TenantName , ErrorXML);

                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PASTEFROMCARTFAILED", base.GetType().ToString(), "Copy", ex, null);
                output2 =  ALEngineErrorObj.ErrorCollectionXML;
                return output2;
            }
            return null;

        }
        
        /// <summary>
        /// Wraps JobXML in a CATALOGJOB element with a Released status, priority 1, a local submit
        /// time and the current user as creator, and passes it to Cataloger. Returns null on
        /// success, or error XML built from Cataloger's error.
        /// </summary>
        private string CreateCatalogJob(UInt64 CatalogJobID,string JobXML, JobType TypeOfJob, string JobName)
        {
            XmlDocument xmlDoc = null;

            #region Variable Declarations

                Cataloger objCataloger = null;
                XmlNode xCatalogJobNode = null;
                XmlNode xNode = null;
                string CatalogJobXML = null;
                string OutXML = null;

            #endregion

            JobName = null;
            objCataloger = new Cataloger(UserID, Language, TenantName);
            xmlDoc = new XmlDocument();

            //Start of Catalog Job XML
            xCatalogJobNode = xmlDoc.CreateElement("CATALOGJOB");

            //CatalogJobID
            xNode = xmlDoc.CreateElement("CATALOGJOBID");
            xNode.InnerText = CatalogJobID.ToString();
            xCatalogJobNode.AppendChild(xNode);

            //JobName
            xNode = xmlDoc.CreateElement("JOBNAME");
            // An empty name is replaced by a time-stamped name from GetJobName.
            if (string.IsNullOrEmpty( JobName))
            {
                JobName = GetJobName(TypeOfJob);
            }
            xNode.InnerText = JobName;
            xCatalogJobNode.AppendChild(xNode);

            //Status
            xNode = xmlDoc.CreateElement("STATUS");
            xNode.InnerText = "Released";
            xCatalogJobNode.AppendChild(xNode);

            //Priority
            xNode = xmlDoc.CreateElement("PRIORITY");
            xNode.InnerText = "1";
            xCatalogJobNode.AppendChild(xNode);

            //TypeOfJob
            xNode = xmlDoc.CreateElement("TYPEOFJOB");
            // Every job type other than COPY is recorded as MOVE.
            if (TypeOfJob == JobType.COPY)
            {
                xNode.InnerText = "COPY";
            }
            else
            {
                xNode.InnerText = "MOVE";
            }
            xCatalogJobNode.AppendChild(xNode);

            //JobXML
            xNode = xmlDoc.CreateElement("JOBXML");
            // JobXML is parsed as a fragment, so malformed job XML throws here instead of being
            // stored as text.
            xNode.InnerXml = JobXML;
            xCatalogJobNode.AppendChild(xNode);

            //Submit Time
            xNode = xmlDoc.CreateElement("SUBMITTIME");
            XmlNode xNode1 = null;
            xNode1 = xmlDoc.CreateElement("DAY");
            // Each part is written as a plain number without zero padding: 9:05:03 gives HOUR 9,
            // MINUTE 5, SECOND 3.
            xNode1.InnerText = System.DateTime.Now.Day.ToString();
            xNode.AppendChild(xNode1);

            xNode1 = xmlDoc.CreateElement("MONTH");
            xNode1.InnerText = System.DateTime.Now.Month.ToString();
            xNode.AppendChild(xNode1);

            xNode1 = xmlDoc.CreateElement("YEAR");
            xNode1.InnerText = System.DateTime.Now.Year.ToString();
            xNode.AppendChild(xNode1);

            xNode1 = xmlDoc.CreateElement("HOUR");
            xNode1.InnerText = System.DateTime.Now.Hour.ToString();
            xNode.AppendChild(xNode1);

            xNode1 = xmlDoc.CreateElement("MINUTE");
            xNode1.InnerText = System.DateTime.Now.Minute.ToString();
            xNode.AppendChild(xNode1);

            xNode1 = xmlDoc.CreateElement("SECOND");
            xNode1.InnerText = System.DateTime.Now.Second.ToString();
            xNode.AppendChild(xNode1);

            xCatalogJobNode.AppendChild(xNode);

            //Catalog Job's User Reference Node
            xNode = xmlDoc.CreateElement("CATALOGJOB_CREATOR");
            ((XmlElement)xNode).SetAttribute("TYPE", "RELATION");
            // The creator is a relation to the current user, written as an element with
            // TYPE="RELATION".
            xNode.InnerText = UserID.ToString();
            xCatalogJobNode.AppendChild(xNode);

            CatalogJobXML = xCatalogJobNode.OuterXml;
            // ErrorXML is not declared in this method, so this assignment writes to a member of
            // the class.
            ErrorXML = objCataloger.CreateCatalogJob(ref CatalogJobXML);

            if (ErrorXML != null)
            {
                // The Cataloger error is kept as the inner error, and the method label is Copy.
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CATALOGJOBCREATIONFAILED", base.GetType().ToString(), "Copy", null, ErrorXML);
                OutXML = ALEngineErrorObj.ErrorCollectionXML;
            }
            
            // Null when Cataloger reported no error.
            return OutXML;
        }
        /// <summary>
        /// This Method returns the time formatted JobName for Copy/Move types of catalog jobs
        /// </summary>
        private string GetJobName(JobType TypeOfJob)
        {
            StringBuilder strJobName;

            strJobName = new StringBuilder(50);

            if (TypeOfJob == JobType.COPY)
            {
                // The parts are joined without separators or padding. Month 3, day 7 and 9:05:03
                // add 37953 after the year, so different times can give names of different length.
                strJobName.AppendFormat("PASTE_{0}{1}{2}{3}{4}{5}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            }
            else
            {
                // Every job type other than COPY gets the MOVE_ prefix, matching how
                // CreateCatalogJob records the type.
                strJobName.AppendFormat("MOVE_{0}{1}{2}{3}{4}{5}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            }
            return strJobName.ToString();
        }
        /// <summary>
        /// Moves the current cart's undeleted collections, sections and assets into
        /// TargetSectionID. It checks access on the target, reads the cart, builds one ID list per
        /// kind and hands the lists to moveCartContents. It returns the error collection of
        /// ALEngineErrorObj.
        /// </summary>
        public string MoveFromCart(UInt64 TargetSectionID)
        {
            #region Variable Declarations

            string                  ErrorXML = null;
            string                  strTargetSecurityPolicyID = null; 
            string                  strTargetSectionOwnerId = null;

            XmlDocument             xmlCartDoc = null;
            XmlNode                 xNode = null;
            XmlNode                 xNode1 = null;

            string                  output = null;
            string                  output2 = null;
            Cart                    objCart = null;

            XmlNode                 NewNodeInput1 = null;
            XmlNode                 NewNodeInput2 = null;
            XmlNode                 NewNodeInput3 = null;
            XmlNode                 NewNodeInput4 = null;
            XmlNode                 NewNodeInput5 = null;
            XmlNode                 NewNodeInput6 = null;

            XmlNodeList             xNLCollection = null;
            XmlNodeList             xNLSection = null;
            XmlNodeList             xNLDA = null;

            StringBuilder           strBuilder_CollectionIDs = null;
            StringBuilder           strBuilder_DigitalAssetIDs = null;
            StringBuilder           strBuilder_SectionIDs = null;
            XmlNode                 xNodeOut = null;
            string                  strCartID = null;

            
            #endregion

            try
            {
                // Runs before the cart is read, so a target without access stops the move early.
                // On success it fills the target's policy ID and owner ID for moveCartContents.
                ErrorXML = checkTargetSectionAccessRights(TargetSectionID, ref strTargetSecurityPolicyID, ref strTargetSectionOwnerId);
                if (ErrorXML != null)
                {
                    return ErrorXML;
                }

                //Prepare Cart XML
                xmlCartDoc = new XmlDocument();

                //CARTCONTENTS
                xNode = xmlCartDoc.CreateElement("CARTCONTENTS");
                xmlCartDoc.AppendChild(xNode);

                //Digital assets
                NewNodeInput4 = xmlCartDoc.CreateElement("CART_DIGITALASSET");
                xNode.AppendChild(NewNodeInput4);
                NewNodeInput2 = xmlCartDoc.CreateElement("DIGITALASSET");
                NewNodeInput4.AppendChild(NewNodeInput2);
                xNode1 = xmlCartDoc.CreateElement("DIGITALASSETID");
                NewNodeInput2.AppendChild(xNode1);
                xNode1 = xmlCartDoc.CreateElement("MARKEDASDELETED");
                NewNodeInput2.AppendChild(xNode1);

                //Collections
                NewNodeInput5 = xmlCartDoc.CreateElement("CART_COLLECTIONS");
                xNode.AppendChild(NewNodeInput5);
                NewNodeInput1 = xmlCartDoc.CreateElement("COLLECTION");
                NewNodeInput5.AppendChild(NewNodeInput1);
                xNode1 = xmlCartDoc.CreateElement("COLLECTIONID");
                NewNodeInput1.AppendChild(xNode1);
                xNode1 = xmlCartDoc.CreateElement("MARKEDASDELETED");
                NewNodeInput1.AppendChild(xNode1);
                // Appending the same node again moves it instead of adding a copy, so each cart
                // section holds one template element.
                NewNodeInput5.AppendChild(NewNodeInput1);

                //Sections
                NewNodeInput6 = xmlCartDoc.CreateElement("CART_SECTIONS");
                xNode.AppendChild(NewNodeInput6);
                NewNodeInput3 = xmlCartDoc.CreateElement("SECTION");
                NewNodeInput6.AppendChild(NewNodeInput3);
                xNode1 = xmlCartDoc.CreateElement("SECTIONID");
                NewNodeInput3.AppendChild(xNode1);
                xNode1 = xmlCartDoc.CreateElement("MARKEDASDELETED");
                NewNodeInput3.AppendChild(xNode1);
                NewNodeInput6.AppendChild(NewNodeInput3);

                // InnerXml of the document is the CARTCONTENTS template as a string.
                output2 = xmlCartDoc.InnerXml;
                objCart = new Cart(UserID, Language, TenantName);
                ErrorXML = objCart.PasteFromCart(output2, ref output);
                if (ErrorXML != null)
                {
                    return ErrorXML;
                }

                // If the cart read returns nothing, no error is appended here, and the
                // method falls through to return the collection as it stands.
                if (ErrorXML == null && output != null)
                {
                    // Loading the result replaces the template in the same document, so the XPath
                    // queries below run on the returned cart.
                    xmlCartDoc.LoadXml(output);

                    // The cart ID stays null when the result has no CARTID.
                    if ((xNodeOut = xmlCartDoc.SelectSingleNode("CARTCOLLECTION/CART/CARTID")) != null)
                    {
                        strCartID = xNodeOut.InnerText;
                    }

                    //Collectionlist 
                    strBuilder_CollectionIDs = new StringBuilder();
                    // Only items whose MARKEDASDELETED text is exactly 0 are moved. Items marked
                    // otherwise, or without the flag, are skipped.
                    xNLCollection = xmlCartDoc.SelectNodes("CARTCOLLECTION/CART/CART_COLLECTIONS/COLLECTION[MARKEDASDELETED='0']");
                    if (xNLCollection.Count > 0)
                    {
                        // The list wrapper is written only when there are items, so an empty kind
                        // reaches moveCartContents as an empty string.
                        strBuilder_CollectionIDs.Append("<COLLECTIONLIST>");
                        foreach (XmlNode xNode2 in xNLCollection)
                        {
                            strBuilder_CollectionIDs.AppendFormat("<COLLECTION>\r\n                                                           <COLLECTIONID>{0}</COLLECTIONID>\r\n                                                       </COLLECTION>", xNode2.SelectSingleNode("COLLECTIONID").InnerText);
                        }
                        strBuilder_CollectionIDs.Append("</COLLECTIONLIST>");
                    }

                    //SectionList
                    strBuilder_SectionIDs = new StringBuilder();
                    xNLSection = xmlCartDoc.SelectNodes("CARTCOLLECTION/CART/CART_SECTIONS/SECTION[MARKEDASDELETED='0']");
                    if (xNLSection.Count > 0)
                    {
                        strBuilder_SectionIDs.Append("<SECTIONLIST>");
                        foreach (XmlNode xNode2 in xNLSection)
                        {
                            strBuilder_SectionIDs.AppendFormat("<SECTION>\r\n                                                         <SECTIONID>{0}</SECTIONID>\r\n                                                    </SECTION>", xNode2.SelectSingleNode("SECTIONID").InnerText);
                        }
                        strBuilder_SectionIDs.Append("</SECTIONLIST>");
                    }

                    //DigitalAssetlist
                    strBuilder_DigitalAssetIDs = new StringBuilder();
                    xNLDA = xmlCartDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET[MARKEDASDELETED='0']");
                    if (xNLDA.Count > 0)
                    {
                        strBuilder_DigitalAssetIDs.Append("<DIGITALASSETLIST>");
                        foreach (XmlNode xNode2 in xNLDA)
                        {
                            strBuilder_DigitalAssetIDs.AppendFormat("<DIGITALASSET>\r\n                                                         <DIGITALASSETID>{0}</DIGITALASSETID>\r\n                                                    </DIGITALASSET>", xNode2.SelectSingleNode("DIGITALASSETID").InnerText);
                        }
                        strBuilder_DigitalAssetIDs.Append("</DIGITALASSETLIST>");
                    }
                    
                    // A cart whose items are all marked deleted counts as empty and ends with
                    // CARTISEMPTY before anything is moved.
                    if (xNLDA.Count == 0 && xNLSection.Count == 0 && xNLCollection.Count == 0)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_SECTION_CARTISEMPTY", base.GetType().ToString(), "MoveFromCart", null, null);
                        ErrorXML = ALEngineErrorObj.ErrorCollectionXML;
                        return ErrorXML;
                    }

                    // The ID lists are XML fragments, and the cart ID lets moveCartContents refer
                    // to the cart that was read.
                    moveCartContents(TargetSectionID,
                                        strTargetSecurityPolicyID,
                                        strCartID, strTargetSectionOwnerId,
                                        strBuilder_CollectionIDs.ToString(),
                                        strBuilder_DigitalAssetIDs.ToString(),
                                        strBuilder_SectionIDs.ToString());
                }
              }
            catch (Exception ex1)
            {
                // Exceptions are logged with their details and added to the error collection that
                // the method returns below.
                ErrorXML = ALEngineError.PrepareExceptionXML(ex1);
                ExceptionTracing.LogError(TenantName, ErrorXML);
                
                ALEngineErrorObj.AppendError("DAMENGINE_SECTION_PASTEFROMCARTFAILED", base.GetType().ToString(), "PasteFromCart", ex1, null);                                           
            }

            // Returns whatever ALEngineErrorObj has collected, including an error appended in the
            // catch above.
            return ALEngineErrorObj.ErrorCollectionXML ;
        }

        #endregion
    }
}
