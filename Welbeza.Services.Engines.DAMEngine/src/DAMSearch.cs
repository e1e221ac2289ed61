/*
 * Builds XML search requests for a digital asset store, runs them through the framework's search
 * components, and reshapes the XML they return. GetCartContents turns a client configuration into
 * one CART request and flattens the returned cart into asset, collection and section lists.
 * GetCartContentCount reuses it to count IDs. ExecuteSearch runs a search, regroups assets and
 * collections found under sections, and prunes entries without a section through
 * GetAccesswiseDigitalAssetandCollections. It can then merge lists through the two RemoveDuplicate
 * methods. Results leave through ref or out parameters and errors as XML strings, and the fields
 * and one error collector are shared by all calls on an instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Dynamic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text;
using System.Configuration;
using System.IO;
using System.Security;
namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// This class is the search interface clients should use to perform 
    /// all searches in the web application and deeply integrated partner 
    /// applications
    /// </summary>
    public class DAMSearch : ALBaseEngine
    {
        /// <summary>
        /// ReturnErrorXML, ErrorXML and SearchXML are instance fields rather than locals, so each
        /// public method overwrites them and a value left by one call is still there for the next.
        /// SearchXML is the buffer the search components fill through ref in GetCartContents and
        /// GetCollectionAssets.
        /// </summary>
        string ReturnErrorXML;
        string ErrorXML;
        string SearchXML;
        /// <summary>
        /// Created anew in GetCollectionAssets for each collection search; no other method in this
        /// class reads it.
        /// </summary>
        SearchHelper SearchObj;
        ALEngineError ALEngineErrorObj;
        /// <summary>
        /// These two fields hold the parsed output of the internal cart search in
        /// GetCartContentCount. ExecuteSearch uses its own locals for the same job.
        /// </summary>
        XPathDocument xp_SearchDoc;
        XPathNavigator xp_SearchRootNav;
        /// <summary>
        /// Editable DOM of the latest cart or collection search output. GetCartContents and
        /// GetCollectionAssets change it in place, removing section wrappers and adding an
        /// attribute, before copying nodes out of it.
        /// </summary>
        XmlDocument SearchXMLDoc;
        /// <summary>
        /// Error collector used by every method of this instance. Failures are added with
        /// AppendError, and the combined ErrorCollectionXML is what most methods hand back to the
        /// caller.
        /// </summary>
        Welbeza.ALErrorCommon ALErrorLocalObj;

        /// <summary>
        /// This is the constructor for the class.
        /// </summary>
        /// <param name="UserID">User ID</param>        
        /// <param name="Language">Language</param>        
        /// <param name="TenantName">Tenant Name</param>        
        public DAMSearch(UInt64 UserID, String Language, String TenantName)
            : base(UserID, Language, TenantName)

        {
            // Both error objects are created once per instance, so every later method call on the
            // same DAMSearch reports through the same ALErrorLocalObj.
            ALEngineErrorObj = new ALEngineError();
            ALErrorLocalObj = new Welbeza.ALErrorCommon();
        }

        /// <summary>
        /// Loads an xml string into an XPathDocument without processing DTDs or resolving external entities.
        /// </summary>
        /// <param name="str_Xml">The xml to load</param>
        /// <returns>The loaded document</returns>
        private static XPathDocument LoadXPathDocument(string str_Xml)
        {
            // Used for the caller-supplied configuration strings. With DTDs prohibited, a document
            // containing a DOCTYPE makes reading throw an XmlException instead of being processed,
            // and the null resolver stops external resources from being fetched. Each caller runs
            // this inside try/catch, so such input ends up as error XML.
            XmlReaderSettings xrs_Settings = new XmlReaderSettings();
            xrs_Settings.DtdProcessing = DtdProcessing.Prohibit;
            xrs_Settings.XmlResolver = null;
            // The reader sits over a StringReader, so the whole document comes from the given
            // string. The resulting XPathDocument is read-only, which fits here because the
            // configuration is only queried, never edited.
            return new XPathDocument(XmlReader.Create(new StringReader(str_Xml), xrs_Settings));
        }

        /// <summary>
        /// This method returns the contents of a particular cart.
        /// </summary> 
        /// <param name="CartContentConfiguration">The column names and configuration data in xml, details of which are given
        ///                                   in the example above </param>
        /// <param name="CartContents">The string containing the collection  of nodes, listing all contents of the cart</param>
        /// <returns>Error XML in case of any error. Returned as a string</returns>
        /// <example>
        /// &lt;DAMCARTCONTENT&gt;
        /// &lt;DIGITALASSET&gt;
        /// &lt;SEARCHFIELDS&gt;
        /// &lt;COLUMN&gt;NAME&lt;/COLUMN&gt;
        /// &lt;COLUMN&gt;ORIGINALFILENAME&lt;/COLUMN&gt;
        /// &lt;COLUMN&gt;DEPARTMENTNAME&lt;/COLUMN&gt;
        /// &lt;/SEARCHFIELDS&gt;
        /// &lt;SEARCHFILTERS&gt;
        /// &lt;FILTER&gt;
        /// &lt;EXPRESSION&gt;FILETYPEINDICATOR&lt;/EXPRESSION&gt;
        /// &lt;OPERATOR&gt;EQUALTO&lt;/OPERATOR&gt;
        /// &lt;EXPRESSIONVALUE&gt;PHOTO&lt;/EXPRESSIONVALUE&gt;
        /// &lt;ISCASESENSITIVE&gt;TRUE&lt;/ISCASESENSITIVE&gt;
        /// &lt;/FILTER&gt;
        /// &lt;/SEARCHFILTERS&gt;
        /// &lt;SORTCOLUMN&gt;NAME&lt;/SORTCOLUMN&gt;
        /// &lt;SORTORDER&gt;ASC&lt;/SORTORDER&gt;
        /// &lt;/DIGITALASSET&gt;
        /// &lt;COLLECTION&gt;
        /// &lt;SEARCHFIELDS&gt;
        /// &lt;COLUMN&gt;NAME&lt;/COLUMN&gt;
        /// &lt;COLUMN&gt;DESCRIPTION&lt;/COLUMN&gt;
        /// &lt;/SEARCHFIELDS&gt;
        /// &lt;SORTCOLUMN&gt;NAME&lt;/SORTCOLUMN&gt;
        /// &lt;SORTORDER&gt;ASC&lt;/SORTORDER&gt;
        /// &lt;/COLLECTION&gt;
        /// &lt;SECTION&gt;
        /// &lt;SEARCHFIELDS&gt;
        /// &lt;COLUMN&gt;NAME&lt;/COLUMN&gt;
        /// &lt;COLUMN&gt;DESCRIPTION&lt;/COLUMN&gt;
        /// &lt;/SEARCHFIELDS&gt;
        /// &lt;SORTCOLUMN&gt;NAME&lt;/SORTCOLUMN&gt;
        /// &lt;SORTORDER&gt;ASC&lt;/SORTORDER&gt;
        /// &lt;/SECTION&gt;
        /// &lt;/DAMCARTCONTENT&gt;
        /// </example>
        /// <returns>&lt;SEARCHOUTPUTXML CARTID="25554"&gt;
        ///  &lt;DIGITALASSETCOLLECTION&gt;
        /// &lt;DIGITALASSET&gt;
        /// &lt;DIGITALASSETID&gt;1000&lt;/DIGITALASSETID&gt;
        /// &lt;NAME&gt;Sneezing&lt;/NAME&gt;
        /// &lt;ORIGINALFILENAME&gt;Checkout1.jpg&lt;/ORIGINALFILENAME&gt;
        /// &lt;DEPARTMENT_DIGITALASSET&gt;
        /// &lt;DEPARTMENT&gt;
        /// &lt;DEPARTMENTNAME&gt;king&lt;/DEPARTMENTNAME&gt;
        /// &lt;/DEPARTMENT&gt;
        /// &lt;/DEPARTMENT_DIGITALASSET&gt;
        /// &lt;SECTION_DIGITALASSET&gt;
        /// &lt;SECTION&gt;
        /// &lt;SECTIONID&gt;0&lt;/SECTIONID&gt;
        /// &lt;/SECTION&gt;
        /// &lt;/SECTION_DIGITALASSET&gt;
        /// &lt;/DIGITALASSET&gt;
        /// &lt;/DIGITALASSETCOLLECTION&gt;
        /// &lt;SECTIONCOLLECTION&gt;
        /// &lt;SECTION&gt;
        /// &lt;SECTIONID&gt;200&lt;/SECTIONID&gt;
        /// &lt;NAME&gt;SampleSection&lt;/NAME&gt;
        /// &lt;/SECTION&gt;
        /// &lt;/SECTIONCOLLECTION&gt;
        /// &lt;COLLECTIONCOLLECTION&gt;
        /// &lt;COLLECTION&gt;
        /// &lt;COLLECTIONID&gt;33455&lt;/COLLECTIONID&gt;
        /// &lt;NAME&gt;FlowerCollection&lt;/NAME&gt;
        /// &lt;DESCRIPTION&gt;FlowerCollection&lt;/DESCRIPTION&gt;
        /// &lt;SECTION_COLLECTION&gt;
        /// &lt;SECTION&gt;
        /// &lt;SECTIONID&gt;0&lt;/SECTIONID&gt;
        /// &lt;/SECTION&gt;
        /// &lt;/SECTION_COLLECTION&gt;
        /// &lt;/COLLECTION&gt;
        /// &lt;/COLLECTIONCOLLECTION&gt;
        /// &lt;/SEARCHOUTPUTXML&gt;
        /// </returns>
        public string GetCartContents(string CartContentConfiguration, ref string CartContents)
        {

            // xp_Section is reused for the DIGITALASSET, COLLECTION and SECTION blocks in turn.
            // The column and filter iterators are reselected for each block, so nothing from one
            // block leaks into the next.
            XPathDocument xp_ClientSearchConfigurationDoc = null;
            XPathNavigator xp_ClientSearchConfigurationRootNav = null;
            XPathNavigator xp_Section = null;
            XPathNodeIterator xp_ColumnIter = null;

            // Starts as the optional CARTID attribute from the configuration. After the search it
            // is replaced by the CARTID the search actually returned, which is the value written
            // on the output root.
            string CartID = null;
            ErrorXML = null;
            StringBuilder SearchOutPutXML = null;
            XmlNodeList xmlnl_SectionNodes;
            XmlNode xmln_ParentNodeOne;
            XmlNode xmln_ParentNodeTwo;            
            XmlNode xmln_MarkedForLinkNode;


            string str_SortColumn = null;
            string str_SortOrder = null;
            string str_MarkedForLinkAssetID = null;

            XPathNodeIterator xp_FilterIter = null;
            StringBuilder SearchXMLInput = null;
            StringBuilder sb_AssetSortXml = null;
            StringBuilder sb_CollectionSortXml = null;
            StringBuilder sb_SectionSortXml = null;
            StringBuilder sb_DAFilterXML = null;
            StringBuilder sb_DAColumnXml = null;
            StringBuilder sb_CollColumnXml = null;
            StringBuilder sb_SectColumnXml = null;
           
            StringBuilder sb_XpathForMarkedForLink = null;
            string MarkedAsSourceNode = null;            
            Framework.OMInterface omObj = null;


            // Any exception from parsing the configuration, building the request or reading the
            // search output lands in the catch below. The catch logs it and returns error XML
            // without assigning CartContents.
            try
            {
                
                // The capacities are only starting sizes. Each per-block builder stays empty when
                // its block is missing from the configuration, so the matching placeholder in the
                // request template becomes an empty string and only the template's fixed parts
                // remain.
                SearchXMLInput = new StringBuilder(500);
                sb_AssetSortXml = new StringBuilder(100);
                sb_CollectionSortXml = new StringBuilder(100);
                sb_SectionSortXml = new StringBuilder(100);
                sb_DAFilterXML = new StringBuilder(50);
                sb_DAColumnXml = new StringBuilder(50);
                sb_CollColumnXml = new StringBuilder(50);
                sb_SectColumnXml = new StringBuilder(50);
                sb_XpathForMarkedForLink = new StringBuilder(20);

                //Loading the clientsearchconfiguration file
                xp_ClientSearchConfigurationDoc = LoadXPathDocument(CartContentConfiguration);
                // CreateNavigator positions the navigator on the document node, so the section
                // paths below begin with the DAMCARTCONTENT root element's name.
                xp_ClientSearchConfigurationRootNav = xp_ClientSearchConfigurationDoc.CreateNavigator();

                // The attribute lookups run on the navigator created for the document.
                // GetAttribute returns an empty string when nothing is found, and an empty CartID
                // makes the request below filter on the calling user's cart instead of a given
                // cart.
                CartID = xp_ClientSearchConfigurationRootNav.GetAttribute("CARTID", "");

                // An empty result here, like an explicit TRUE, causes the CART_ASSETMARKEDFORLINK
                // relationship to be added to the request.
                MarkedAsSourceNode = xp_ClientSearchConfigurationRootNav.GetAttribute("FetchAssetMarkedForLink", "");


                //SEARCH ON DIGITAL ASSET STARTS HERE

                xp_Section = xp_ClientSearchConfigurationRootNav.SelectSingleNode("DAMCARTCONTENT/DIGITALASSET");

                // Each of the three blocks is optional and read independently. Without a
                // DIGITALASSET block, the asset sort, column and filter fragments stay empty and
                // the asset relationship keeps only its fixed fields and filters.
                if (xp_Section != null)
                {

                    xp_ColumnIter = xp_Section.Select("SEARCHFIELDS/COLUMN");
                    xp_FilterIter = xp_Section.Select("SEARCHFILTERS/FILTER");

                    //Sortcolumn and Sortorder                   
                    str_SortColumn = "NAME";
                    // Sorting defaults to NAME ascending. A SORTCOLUMN or SORTORDER child replaces
                    // either default on its own, so a block with only SORTORDER DESC sorts NAME
                    // descending.
                    str_SortOrder = "ASC";

                    if (xp_Section.SelectSingleNode("SORTCOLUMN") != null)
                        str_SortColumn = xp_Section.SelectSingleNode("SORTCOLUMN").Value;

                    if (xp_Section.SelectSingleNode("SORTORDER") != null)
                        str_SortOrder = xp_Section.SelectSingleNode("SORTORDER").Value;

                    // Sortxml has been built
                    sb_AssetSortXml.Append("<SORTLIST><SORTEXPRESSION>");
                    // SecurityElement.Escape replaces less-than, greater-than, ampersand, quote
                    // and apostrophe with entities, so a sort column written A&B arrives as
                    // A&amp;B and stays text inside the request. With the defaults, the fragment
                    // is a SORTLIST holding one SORTEXPRESSION with SORTORDER ASC and COLUMNNAME
                    // NAME.
                    sb_AssetSortXml.AppendFormat("<SORTORDER>{0}</SORTORDER><COLUMNNAME>{1}</COLUMNNAME>", SecurityElement.Escape(str_SortOrder), SecurityElement.Escape(str_SortColumn));
                    sb_AssetSortXml.Append("</SORTEXPRESSION></SORTLIST>");

                    //Building the columns for the xml
                    foreach (XPathNavigator xp_ClientColumnNod in xp_ColumnIter)
                    {
                        // Format item {0} appears twice, so each requested COLUMN becomes one
                        // EXPRESSION whose FIELDNAME and ALIAS are both the column name. COLUMN
                        // ORIGINALFILENAME yields ORIGINALFILENAME in both. These expressions are
                        // placed after the fixed DIGITALASSETID and NAME expressions of the asset
                        // relationship.
                        sb_DAColumnXml.AppendFormat(
                                                    @" <EXPRESSION>
					                                            <FIELDNAME>{0}</FIELDNAME>
					                                            <ALIAS>{0}</ALIAS>
				                                           </EXPRESSION>", SecurityElement.Escape(xp_ClientColumnNod.Value));
                    }

                    //Building filter for Digital Asset
                    foreach (XPathNavigator xp_ClientFilterNod in xp_FilterIter)
                    {
                        // Client FILTER elements are copied as markup rather than escaped, because
                        // they are already XML. They are appended after the two fixed
                        // MARKEDASDELETED and ISSYSTEMVAULT filters of the CART_DIGITALASSET
                        // relationship. Only this block adds client filters to the request.
                        sb_DAFilterXML.Append(xp_ClientFilterNod.OuterXml);                       
                    }
                
                }


                //SEARCH ON DIGITAL ASSET ENDS HERE


                //SEARCH ON COLLECTION STARTS HERE
                xp_Section = xp_ClientSearchConfigurationRootNav.SelectSingleNode("DAMCARTCONTENT/COLLECTION");

                // The COLLECTION block contributes only its sort and column fragments, which fill
                // placeholders {3} and {4} of the CART_COLLECTIONS relationship.
                if (xp_Section != null)
                {
                    xp_ColumnIter = xp_Section.Select("SEARCHFIELDS/COLUMN");
                    xp_FilterIter = xp_Section.Select("SEARCHFILTERS/FILTER");

                    //Sortcolumn and Sortorder

                    str_SortColumn = "NAME";
                    // The defaults are reset here because str_SortColumn and str_SortOrder still
                    // hold the asset block's values. Without the reset, an asset SORTORDER of DESC
                    // would carry into a collection block that gives none.
                    str_SortOrder = "ASC";

                    if (xp_Section.SelectSingleNode("SORTCOLUMN") != null)
                        str_SortColumn = xp_Section.SelectSingleNode("SORTCOLUMN").Value;

                    if (xp_Section.SelectSingleNode("SORTORDER") != null)
                        str_SortOrder = xp_Section.SelectSingleNode("SORTORDER").Value;

                    //Sort xml has been built
                    sb_CollectionSortXml.Append("<SORTLIST><SORTEXPRESSION>");
                    sb_CollectionSortXml.AppendFormat("<SORTORDER>{0}</SORTORDER><COLUMNNAME>{1}</COLUMNNAME>", SecurityElement.Escape(str_SortOrder), SecurityElement.Escape(str_SortColumn));
                    sb_CollectionSortXml.Append("</SORTEXPRESSION></SORTLIST>");

                    //Building the columns for Columns XML

                    foreach (XPathNavigator xp_ClientColumnNod in xp_ColumnIter)
                    {
                        sb_CollColumnXml.AppendFormat(
                                                @" <EXPRESSION>
					                                            <FIELDNAME>{0}</FIELDNAME>
					                                            <ALIAS>{0}</ALIAS>
				                                           </EXPRESSION>", SecurityElement.Escape(xp_ClientColumnNod.Value));
                    }

                }

                //SEARCH ON COLLECTION ENDS HERE


                //SEARCH ON SECTION STARTS HERE
                xp_Section = xp_ClientSearchConfigurationRootNav.SelectSingleNode("DAMCARTCONTENT/SECTION");

                // The SECTION block likewise contributes only sort and column fragments, filling
                // placeholders {5} and {6} of the CART_SECTIONS relationship, with its sort
                // defaults reset as above.
                if (xp_Section != null)
                {
                    xp_ColumnIter = xp_Section.Select("SEARCHFIELDS/COLUMN");
                    xp_FilterIter = xp_Section.Select("SEARCHFILTERS/FILTER");

                    //Sortcolumn and Sortorder

                    str_SortColumn = "NAME";
                    str_SortOrder = "ASC";

                    if (xp_Section.SelectSingleNode("SORTCOLUMN") != null)
                        str_SortColumn = xp_Section.SelectSingleNode("SORTCOLUMN").Value;

                    if (xp_Section.SelectSingleNode("SORTORDER") != null)
                        str_SortOrder = xp_Section.SelectSingleNode("SORTORDER").Value;

                    //Sort xml has been built
                    sb_SectionSortXml.Append("<SORTLIST><SORTEXPRESSION>");
                    sb_SectionSortXml.AppendFormat("<SORTORDER>{0}</SORTORDER><COLUMNNAME>{1}</COLUMNNAME>", SecurityElement.Escape(str_SortOrder), SecurityElement.Escape(str_SortColumn));
                    sb_SectionSortXml.Append("</SORTEXPRESSION></SORTLIST>");

                    //Building the columns for Columns XML

                    foreach (XPathNavigator xp_ClientColumnNod in xp_ColumnIter)
                    {
                        sb_SectColumnXml.AppendFormat(
                                                @" <EXPRESSION>
					                                            <FIELDNAME>{0}</FIELDNAME>
					                                            <ALIAS>{0}</ALIAS>
				                                           </EXPRESSION>", SecurityElement.Escape(xp_ClientColumnNod.Value));
                    }

                }
                
                
                //SEARCH ON SECTION ENDS HERE

                //Search XML has been built with above three XML as input
                SearchXMLInput.AppendFormat(@"<SEARCH>
	                                            <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
	                                            <TARGETOBJECT>CART</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                            <AUTHORIZATIONREQUIRED>TRUE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>	
	                    	                    <FILTERLIST>",
                                                TenantName,
                                                Language,
                                                UserID.ToString(),
                                                SessionID.ToString()
                                                );

                 //Passing cartID or the user's cart
                if (!string.IsNullOrEmpty(CartID))
                {
                    // The SEARCH envelope opened above targets the CART entity with authorization
                    // required, and identifies the caller through the base class's TenantName,
                    // Language, UserID and SessionID. A non-empty CartID selects that cart
                    // directly; the value is escaped because it comes from the configuration.
                    SearchXMLInput.AppendFormat(@"<FILTER>
                                                    <FILTERID>2</FILTERID>
				                                    <EXPRESSION>CARTID</EXPRESSION>
				                                    <OPERATOR>EQUALTO</OPERATOR>
				                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                    </FILTER>", SecurityElement.Escape(CartID));
                }
                else
                {
                    // Without a CartID, the cart is reached through the USER_CART relationship of
                    // the calling UserID. The numeric ID is written as is. Both branches use
                    // FILTERID 2, while the filters inside the relationships below use FILTERID 1.
                    SearchXMLInput.AppendFormat(@"<FILTER>
                                                    <FILTERID>2</FILTERID>
				                                    <EXPRESSION>USERID</EXPRESSION>
				                                    <OPERATOR>EQUALTO</OPERATOR>
				                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>USER_CART</RELATIONSHIPNAME>
			                                    </FILTER>", UserID.ToString());
                }
                // The cart-level FILTERLIST closes here, so the RELATIONSHIP elements that follow
                // become its siblings inside TARGETENTITY rather than its children.
                SearchXMLInput.AppendFormat("</FILTERLIST>");                

				//If value of FetchAssetMarkedForLink "True" or "", build an XML and add it to the input XML and if "False" do not 
				if (string.IsNullOrEmpty(MarkedAsSourceNode) || (MarkedAsSourceNode.ToUpper().Equals("TRUE")))
				{
					 // The relationship is requested when FetchAssetMarkedForLink is empty or
					 // equals TRUE in any letter case: 'true' and an empty value include it, while
					 // 'False' or 'no' leave it out. It asks only for DIGITALASSETID, which is
					 // matched against the cart's own assets after the search.
					 SearchXMLInput.AppendFormat(@"<RELATIONSHIP NAME='CART_ASSETMARKEDFORLINK'>
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                <ALIAS>DIGITALASSETID</ALIAS>
				                </EXPRESSION>
			                </SELECTLIST>
		                </RELATIONSHIP>");
				}
                
                // Placeholders map as follows: {0} is the asset sort; {1} is the client asset
                // filters, after the fixed ones; {2} is the extra asset columns. {3} and {4} are
                // the collection sort and columns, and {5} and {6} the section sort and columns.
                // Assets and collections exclude MARKEDASDELETED rows and require ISSYSTEMVAULT 0
                // through their section relationship. They also fetch SECTIONID through
                // SECTION_DIGITALASSET and SECTION_COLLECTION, which the flattening code below
                // depends on.
                SearchXMLInput.AppendFormat(@"<RELATIONSHIP NAME='CART_DIGITALASSET'>{0}
                            <FILTERLIST>
                                <FILTER>
					                <FILTERID>1</FILTERID>
					                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                <OPERATOR>EQUALTO</OPERATOR>
					                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
					                <ISCASESENSITIVE>False</ISCASESENSITIVE>
    			                </FILTER>
                                <FILTER>
					                <FILTERID>1</FILTERID>
					                <EXPRESSION>ISSYSTEMVAULT</EXPRESSION>
					                <OPERATOR>EQUALTO</OPERATOR>
					                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
					                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    <RELATIONSHIPNAME>SECTION_DIGITALASSET</RELATIONSHIPNAME>
    			                </FILTER>{1}
                            </FILTERLIST>
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>DIGITALASSETID</FIELDNAME>
					                <ALIAS>DIGITALASSETID</ALIAS>
				                </EXPRESSION>
				                <EXPRESSION>
					                <FIELDNAME>NAME</FIELDNAME>
					                <ALIAS>NAME</ALIAS>
				                </EXPRESSION>{2}
			                </SELECTLIST>
                            <RELATIONSHIP NAME='SECTION_DIGITALASSET'>
    			                <SELECTLIST>
                                     <EXPRESSION>
					                    <FIELDNAME>SECTIONID</FIELDNAME>
					                    <ALIAS>SECTIONID</ALIAS>
				                    </EXPRESSION>
    			                </SELECTLIST>
                            </RELATIONSHIP>
		                </RELATIONSHIP>	
                        <RELATIONSHIP NAME='CART_COLLECTIONS'>{3}
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>COLLECTIONID</FIELDNAME>
					                <ALIAS>COLLECTIONID</ALIAS>
				                </EXPRESSION>
				                <EXPRESSION>
					                <FIELDNAME>NAME</FIELDNAME>
					                <ALIAS>NAME</ALIAS>
				                </EXPRESSION>{4}
			                </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
					                <FILTERID>1</FILTERID>
					                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                <OPERATOR>EQUALTO</OPERATOR>
					                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
					                <ISCASESENSITIVE>False</ISCASESENSITIVE>
    			                </FILTER>
                                <FILTER>
					                <FILTERID>1</FILTERID>
					                <EXPRESSION>ISSYSTEMVAULT</EXPRESSION>
					                <OPERATOR>EQUALTO</OPERATOR>
					                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
					                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                    <RELATIONSHIPNAME>SECTION_COLLECTION</RELATIONSHIPNAME>
    			                </FILTER>
                            </FILTERLIST>
                            <RELATIONSHIP NAME='SECTION_COLLECTION'>
    			                <SELECTLIST>
                                     <EXPRESSION>
					                    <FIELDNAME>SECTIONID</FIELDNAME>
					                    <ALIAS>SECTIONID</ALIAS>
				                    </EXPRESSION>
    			                </SELECTLIST>
                            </RELATIONSHIP>
		                </RELATIONSHIP>	
                        <RELATIONSHIP NAME='CART_SECTIONS'>{5}
			                <SELECTLIST>
				                <EXPRESSION>
					                <FIELDNAME>SECTIONID</FIELDNAME>
					                <ALIAS>SECTIONID</ALIAS>
				                </EXPRESSION>
				                <EXPRESSION>
					                <FIELDNAME>NAME</FIELDNAME>
					                <ALIAS>NAME</ALIAS>
				                </EXPRESSION>{6}
			                </SELECTLIST>
                            <FILTERLIST>
                                <FILTER>
					                <FILTERID>1</FILTERID>
					                <EXPRESSION>MARKEDASDELETED</EXPRESSION>
					                <OPERATOR>EQUALTO</OPERATOR>
					                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
					                <ISCASESENSITIVE>False</ISCASESENSITIVE>
    			                </FILTER>
                                <FILTER>
					                <FILTERID>1</FILTERID>
					                <EXPRESSION>ISSYSTEMVAULT</EXPRESSION>
					                <OPERATOR>EQUALTO</OPERATOR>
					                <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
					                <ISCASESENSITIVE>False</ISCASESENSITIVE>
    			                </FILTER>
                            </FILTERLIST>
		                </RELATIONSHIP>	
		                </TARGETENTITY></SEARCH>",
						sb_AssetSortXml.ToString(),
                        sb_DAFilterXML.ToString(),                        
                        sb_DAColumnXml.ToString(),
                        sb_CollectionSortXml.ToString(),
                        sb_CollColumnXml.ToString(),
                        sb_SectionSortXml.ToString(),
                        sb_SectColumnXml.ToString());
             
                //Below code executes the search XML, builds output and passes errors to global error variable

                omObj = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // Any non-null return is treated as failure. The hierarchical result arrives in
                // the SearchXML field through ref.
                ErrorXML = omObj.GetHierarchialData(SearchXMLInput.ToString(), ref SearchXML);

                if (ErrorXML != null)
                {
                    // A failed search is reported under the same CARTIDREADFAILED code as a
                    // missing cart, with the returned error XML attached. Returning here leaves
                    // CartContents unassigned.
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCARTCONTENTS_CARTIDREADFAILED", GetType().ToString(), "GetCartContents", null, ErrorXML);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                // SEARCH XML has been converted to XMLDOCUMENT type
                SearchXMLDoc = new XmlDocument();
                // An XmlDocument is used rather than an XPathDocument because nodes are removed
                // and an attribute is added below before the XML is copied out.
                SearchXMLDoc.LoadXml(SearchXML);

                //If the cart is not present in the search output an error is returned
                if (SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CARTID") == null)
                {
                    // No CARTCOLLECTION/CART/CARTID in the output means the search matched no
                    // cart, for example when the user has none. This also returns early with
                    // CartContents unchanged.
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCARTCONTENTS_CARTIDREADFAILED", GetType().ToString(), "GetCartContents", null, ErrorXML);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                // The CARTID returned by the search is what goes on the output root, even when the
                // request filtered by user. A cart with ID 25554 gives a SEARCHOUTPUTXML root
                // carrying CARTID='25554'.
                CartID = SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CARTID").InnerText;
				
				//Mark the digital asset as marked for link as source in the search output xml, if the 
				//digital asset found in the search output xml
				if (SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CART_ASSETMARKEDFORLINK/DIGITALASSET/DIGITALASSETID") != null)
				{
					//Attribute MARKEDFORLINKASSOURCE is set to TRUE for the digital asset marked for link as source
					str_MarkedForLinkAssetID = SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CART_ASSETMARKEDFORLINK/DIGITALASSET/DIGITALASSETID").InnerText;
                    // Only the first marked asset ID is used. It is looked up among the cart's own
                    // assets, and the DIGITALASSET parent of the matching DIGITALASSETID gets
                    // MARKEDFORLINKASSOURCE set to TRUE, so a marked ID 1000 tags cart asset 1000.
                    // This has to run before the asset nodes are copied below, since the copies
                    // then carry the attribute.
                    sb_XpathForMarkedForLink.AppendFormat("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET/DIGITALASSETID[text()='{0}']", str_MarkedForLinkAssetID);
                    xmln_MarkedForLinkNode = SearchXMLDoc.SelectSingleNode(sb_XpathForMarkedForLink.ToString());
                    // When the marked asset is not among the cart's assets, no node matches and
                    // nothing is tagged.
                    if (xmln_MarkedForLinkNode != null)
                    {
                        ((XmlElement)xmln_MarkedForLinkNode.ParentNode).SetAttribute("MARKEDFORLINKASSOURCE", "TRUE");
                    }
				}


                // The output is assembled as text. The root element uses single-quoted attributes
                // and holds up to three lists: DIGITALASSETCOLLECTION, COLLECTIONCOLLECTION and
                // SECTIONCOLLECTION, in that order.
                SearchOutPutXML = new StringBuilder();

                //The root tag added
                SearchOutPutXML.AppendFormat("<SEARCHOUTPUTXML CARTID='{0}'>", CartID);
                
                // The list is driven by SECTIONID nodes rather than by asset nodes, so an asset
                // enters the output only if the search returned a section for it.
                xmlnl_SectionNodes = SearchXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET/SECTION_DIGITALASSET/SECTION/SECTIONID");

                // When no asset has a SECTIONID, the DIGITALASSETCOLLECTION element is left out
                // entirely rather than written empty.
                if ( xmlnl_SectionNodes.Count > 0)
                {
                    SearchOutPutXML.Append("<DIGITALASSETCOLLECTION>");
                    foreach (XmlNode xmln_ChildNodeOne in xmlnl_SectionNodes)
                    {
                        // The fixed path pins the ancestry. SECTIONID's parent is SECTION, its
                        // grandparent SECTION_DIGITALASSET, and its great-grandparent the
                        // DIGITALASSET itself. This walk relies on SECTIONID being selected at
                        // exactly that depth.
                        xmln_ParentNodeOne = xmln_ChildNodeOne.ParentNode.ParentNode.ParentNode;
                        xmln_ParentNodeTwo = xmln_ChildNodeOne.ParentNode.ParentNode;

                        // Removing the SECTION_DIGITALASSET wrapper before reading OuterXml drops
                        // the section data from the copied asset. The removal also changes
                        // SearchXMLDoc itself, which the field keeps after the method returns.
                        xmln_ParentNodeOne.RemoveChild(xmln_ParentNodeTwo);

                        SearchOutPutXML.Append(xmln_ParentNodeOne.OuterXml);                           
                    }
                    SearchOutPutXML.Append("</DIGITALASSETCOLLECTION>");
                }


                // Collections get the same treatment as assets. Only collections with a SECTIONID
                // under SECTION_COLLECTION are copied, and the COLLECTIONCOLLECTION element is
                // written only when at least one is found.
                xmlnl_SectionNodes = SearchXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_COLLECTIONS/COLLECTION/SECTION_COLLECTION/SECTION/SECTIONID");

                if (xmlnl_SectionNodes.Count > 0)
                {
                    SearchOutPutXML.Append("<COLLECTIONCOLLECTION>");
                    foreach (XmlNode xmln_ChildNodeOne in xmlnl_SectionNodes)
                    {
                        
                        // The same three-level walk: SECTIONID, then SECTION, then
                        // SECTION_COLLECTION (the wrapper that is removed), then the COLLECTION
                        // whose remaining markup is copied.
                        xmln_ParentNodeOne = xmln_ChildNodeOne.ParentNode.ParentNode.ParentNode;
                        xmln_ParentNodeTwo = xmln_ChildNodeOne.ParentNode.ParentNode;

                        xmln_ParentNodeOne.RemoveChild(xmln_ParentNodeTwo);

                        SearchOutPutXML.Append(xmln_ParentNodeOne.OuterXml);                          
                    }
                    SearchOutPutXML.Append("</COLLECTIONCOLLECTION>");
                }


                // Sections are copied as returned, with no section-based selection or removal,
                // because the SECTION entries are themselves the sections of the cart.
                xmlnl_SectionNodes = SearchXMLDoc.SelectNodes("CARTCOLLECTION/CART/CART_SECTIONS");

                if (xmlnl_SectionNodes.Count > 0)
                {
                    SearchOutPutXML.Append("<SECTIONCOLLECTION>");
                    // Only the first CART_SECTIONS node is read, and its SECTION children go into
                    // SECTIONCOLLECTION unchanged, carrying SECTIONID, NAME and any requested
                    // columns.
                    SearchOutPutXML.Append(SearchXMLDoc.SelectSingleNode("CARTCOLLECTION/CART/CART_SECTIONS").InnerXml);
                    SearchOutPutXML.Append("</SECTIONCOLLECTION>");
                }

                SearchOutPutXML.AppendFormat("</SEARCHOUTPUTXML>");
                // CartContents is assigned only here, at the end of the success path. Every early
                // return and every exception leaves the caller's value as it was.
                CartContents = SearchOutPutXML.ToString();

            }
            catch (Exception Ex)
            {
                // The exception is recorded with its own code, the collected error XML is logged
                // under the tenant, and that XML is returned instead of the cart contents.
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCARTCONTENTS_EXCEPTION", GetType().ToString(), "GetCartContents", Ex, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }
            // ErrorXML holds the search's return value, which the check above required to be null,
            // so a successful call returns null.
            return ErrorXML;
        }

       
        /// <summary>
        /// This method returns the number of assets in a particular cart.
        /// </summary> 
        /// <param name="CartContentCount">integer containing the total number of assets in a particular cart</param>
        /// <returns>Error string in case of any error. This error string is null if there is no error.</returns>
        public string GetCartContentCount(out int CartContentCount)
        {
            // The configuration is fixed, and the output buffer starts null so that a failed inner
            // call can be recognized by the buffer still being null.
            string str_InputCartSearchConfiguration = null;
            string str_OutputCartSearchSearchXML = null;

            ErrorXML = null;
            // The count is set before the try so every path, including exceptions, reports a
            // defined value, with zero as the failure value.
            CartContentCount = 0;
            try
            {
                // Only sort settings are given, with no columns, filters or CARTID attribute. The
                // inner call therefore searches the caller's own cart, includes the
                // marked-for-link relationship, and returns only the fixed ID and NAME fields.
                str_InputCartSearchConfiguration = @"<DAMCARTCONTENT>
	                                        <DIGITALASSET>
		                                        <SORTCOLUMN>NAME</SORTCOLUMN>
		                                        <SORTORDER>ASC</SORTORDER>
	                                        </DIGITALASSET>
	                                        <COLLECTION>
		                                        <SORTCOLUMN>NAME</SORTCOLUMN>
		                                        <SORTORDER>ASC</SORTORDER>
	                                        </COLLECTION>
	                                        <SECTION>
		                                        <SORTCOLUMN>NAME</SORTCOLUMN>
		                                        <SORTORDER>ASC</SORTORDER>
	                                        </SECTION>
                                        </DAMCARTCONTENT>";

                // GetCartContents assigns its ref output only on success, so after any failure the
                // string below is still null and its error XML is what this method returns.
                ErrorXML = GetCartContents(str_InputCartSearchConfiguration, ref  str_OutputCartSearchSearchXML);

                // An empty or null output skips the counting and leaves CartContentCount at 0.
                if (!string.IsNullOrEmpty(str_OutputCartSearchSearchXML))
                {
                    // The fields xp_SearchDoc and xp_SearchRootNav are overwritten with the parsed
                    // cart output on each call.
                    xp_SearchDoc = new XPathDocument(new StringReader(str_OutputCartSearchSearchXML));
                    xp_SearchRootNav = xp_SearchDoc.CreateNavigator();
                    // The three ID counts are summed. The cart flattening removes section wrappers
                    // from assets and collections, so SECTIONIDs come only from SECTIONCOLLECTION.
                    // A cart with 2 assets, 1 collection and 1 section gives 1 + 1 + 2 = 4.
                    CartContentCount = CartContentCount + (xp_SearchRootNav.Select("descendant::SECTIONID").Count);
                    CartContentCount = CartContentCount + (xp_SearchRootNav.Select("descendant::COLLECTIONID").Count);
                    CartContentCount = CartContentCount + (xp_SearchRootNav.Select("descendant::DIGITALASSETID").Count);
                }
            }
            catch (Exception Ex)
            {
                // Exceptions in parsing or counting are logged and returned as error XML, and
                // CartContentCount keeps whatever it had reached.
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCARTCONTENTCOUNT_EXCEPTION", GetType().ToString(), "GetCartContentCount", Ex, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }
            return ErrorXML;
        }
        

        /// <summary>
        /// This method returns the collection details of digital assets.
        /// </summary> 
        /// <param name="CollectionID">ID of the Collection from which digital assets to be retreived</param>
        /// <param name="DigitalAssetConfiguration">The column names and configuration data in xml, details of which are given
        ///                                   in the example above </param>
        /// <param name="CollectionAssets">The string containing the collection details</param>
        /// <returns>Error XML in case of any error. Returned as a string</returns>
        /// <example>
        /// &lt;COLLECTIONCONTENTS&gt;
        /// &lt;DIGITALASSET&gt;
        /// &lt;SEARCHFIELDS&gt;
        /// &lt;COLUMN&gt;NAME&lt;/COLUMN&gt;
        /// &lt;COLUMN&gt;ORIGINALFILENAME&lt;/COLUMN&gt;
        /// &lt;COLUMN&gt;DEPARTMENTNAME&lt;/COLUMN&gt;
        /// &lt;/SEARCHFIELDS&gt;
        /// &lt;SORTCOLUMN&gt;NAME&lt;/SORTCOLUMN&gt;
        /// &lt;SORTORDER&gt;ASC&lt;/SORTORDER&gt;
        /// &lt;/DIGITALASSET&gt;        
        /// &lt;/COLLECTIONCONTENTS&gt;
        /// </example>
        /// <returns>&lt;SEARCHOUTPUTXML&gt;
        ///  &lt;DIGITALASSETCOLLECTION&gt;
        /// &lt;DIGITALASSET&gt;
        /// &lt;DIGITALASSETID&gt;1000&lt;/DIGITALASSETID&gt;
        /// &lt;NAME&gt;Sneezing&lt;/NAME&gt;
        /// &lt;ORIGINALFILENAME&gt;Checkout1.jpg&lt;/ORIGINALFILENAME&gt;
        /// &lt;DEPARTMENT_DIGITALASSET&gt;
        /// &lt;DEPARTMENT&gt;
        /// &lt;DEPARTMENTNAME&gt;king&lt;/DEPARTMENTNAME&gt;
        /// &lt;/DEPARTMENT&gt;
        /// &lt;/DEPARTMENT_DIGITALASSET&gt;
        /// &lt;SECTION_DIGITALASSET&gt;
        /// &lt;SECTION&gt;
        /// &lt;SECTIONID&gt;0&lt;/SECTIONID&gt;
        /// &lt;/SECTION&gt;
        /// &lt;/SECTION_DIGITALASSET&gt;
        /// &lt;/DIGITALASSET&gt;
        /// &lt;/DIGITALASSETCOLLECTION&gt;              
        /// &lt;/SEARCHOUTPUTXML&gt;
        /// </returns>
        public string GetCollectionAssets(string CollectionID, string DigitalAssetConfiguration, ref string CollectionAssets)
        {

            // The configuration navigators are local to this call, while the search result and its
            // DOM go through the SearchXML and SearchXMLDoc fields.
            XPathDocument xp_ClientSearchConfigurationDoc = null;
            XPathNavigator xp_ClientSearchConfigurationRootNav = null;
            XPathNavigator xp_Section = null;
            XPathNodeIterator xp_ColumnIter = null;

           

            XmlNodeList xmlnl_SectionNodes;
            XmlNode xmln_ParentNodeOne;
            XmlNode xmln_ParentNodeTwo;
            StringBuilder SearchOutPutXML = null;



            string str_SortColumn = null;
            string str_SortOrder = null;



            try
            {
                //Loading the SearchConfiguration file
                xp_ClientSearchConfigurationDoc = LoadXPathDocument(DigitalAssetConfiguration);
                // The navigator starts at the document node, so the block path below begins with
                // the COLLECTIONCONTENTS root element's name.
                xp_ClientSearchConfigurationRootNav = xp_ClientSearchConfigurationDoc.CreateNavigator();

                // Only the DIGITALASSET block is read. Without it no search runs and
                // CollectionAssets becomes an empty SEARCHOUTPUTXML element.
                xp_Section = xp_ClientSearchConfigurationRootNav.SelectSingleNode("COLLECTIONCONTENTS/DIGITALASSET");





                // The builder starts with the opening root tag, so both the searched and the
                // skipped paths close the same element at the end.
                SearchOutPutXML = new StringBuilder("<SEARCHOUTPUTXML>");


                //---CODE FOR DIGITAL ASSET STARTS HERE----
                if (xp_Section != null)
                {
                    xp_ColumnIter = xp_Section.Select("SEARCHFIELDS/COLUMN");




                    //Getting the sortorder and sortcolumn
                    str_SortColumn = "NAME";
                    // Sorting defaults to NAME ascending. SORTCOLUMN or SORTORDER children replace
                    // the defaults independently.
                    str_SortOrder = "ASC";

                    if (xp_Section.SelectSingleNode("SORTCOLUMN") != null)
                        str_SortColumn = xp_Section.SelectSingleNode("SORTCOLUMN").Value;

                    if (xp_Section.SelectSingleNode("SORTORDER") != null)
                        str_SortOrder = xp_Section.SelectSingleNode("SORTORDER").Value;




                    // The shared field is cleared so DoSearch fills a fresh buffer through ref
                    // rather than appending to, or being confused with, an earlier result.
                    SearchXML = null;



                    // The helper is configured in this order: facets off, sort column and order,
                    // then Init with the DIGITALASSET entity as target, then filters and fields.
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = str_SortColumn;
                    SearchObj.SortOrder = str_SortOrder;
                    SearchObj.Init("DIGITALASSET", "ENTITY");

                    // The three filters keep assets that are not marked as deleted, that belong to
                    // the given CollectionID through COLLECTION_DIGITALASSETS, and whose section
                    // has ISSYSTEMVAULT 0. The last argument names the relationship path each
                    // filter applies through.
                    SearchObj.AddFilter("MARKEDASDELETED", "EQUALTO", "0", false, "DIGITALASSET");
                    SearchObj.AddFilter("COLLECTIONID", "EQUALTO", CollectionID, false, "DIGITALASSET.COLLECTION_DIGITALASSETS");
                    SearchObj.AddFilter("ISSYSTEMVAULT", "EQUALTO", "0", false, "DIGITALASSET.SECTION_DIGITALASSET");
                    // DIGITALASSETID and the sort column are always requested, and SECTIONID is
                    // fetched through SECTION_DIGITALASSET because the loop below finds assets by
                    // their SECTIONID.
                    SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                    SearchObj.AddFields(str_SortColumn, "DIGITALASSET");
                    SearchObj.AddFields("SECTIONID", "DIGITALASSET.SECTION_DIGITALASSET");

                    

                    foreach (XPathNavigator xp_ClientColumnNod in xp_ColumnIter)
                    {
                        // Each COLUMN value is added as a DIGITALASSET field, in document order,
                        // after the fixed fields.
                        SearchObj.AddFields(xp_ClientColumnNod.Value, "DIGITALASSET");
                    }


                    // Any non-null return counts as failure. The result XML arrives in the
                    // SearchXML field.
                    ErrorXML = SearchObj.DoSearch(ref SearchXML);


                    if (ErrorXML != null)
                    {
                        // The failure is recorded with the search's own error XML attached. The
                        // method returns before CollectionAssets is assigned.
                        ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCOLLECTIONASSETS_DIGITALASSETREADFAILED", GetType().ToString(), "GetCollectionAssets", null, ErrorXML);
                        ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                        return ReturnErrorXML;
                    }


                    // SEARCH XML has been converted to XMLDOCUMENT type
                    SearchXMLDoc = new XmlDocument();
                    // Loaded into an editable XmlDocument because section wrappers are removed
                    // from it before assets are copied.
                    SearchXMLDoc.LoadXml(SearchXML);

                    // The descendant axis finds SECTIONID at any depth. The parent walk below
                    // still assumes the depth DIGITALASSET/SECTION_DIGITALASSET/SECTION/SECTIONID.
                    xmlnl_SectionNodes = SearchXMLDoc.SelectNodes("descendant::SECTIONID");

                    // The collection element is opened only when at least one SECTIONID exists,
                    // matching the closing check after the loop, so an empty result adds nothing
                    // inside SEARCHOUTPUTXML.
                    if (xmlnl_SectionNodes.Count > 0)
                    {
                        SearchOutPutXML.Append("<DIGITALASSETCOLLECTION>");
                    }

                    foreach (XmlNode xmln_ChildNodeOne in xmlnl_SectionNodes)
                    {
                        // Three levels up is the DIGITALASSET and two levels up the
                        // SECTION_DIGITALASSET wrapper. Removing the wrapper first means the
                        // copied asset no longer contains its section. Assets the search returned
                        // without a SECTIONID are not copied.
                        xmln_ParentNodeOne = xmln_ChildNodeOne.ParentNode.ParentNode.ParentNode;
                        xmln_ParentNodeTwo = xmln_ChildNodeOne.ParentNode.ParentNode;

                        xmln_ParentNodeOne.RemoveChild(xmln_ParentNodeTwo);

                        SearchOutPutXML.Append(xmln_ParentNodeOne.OuterXml);
                    }

                    if (xmlnl_SectionNodes.Count > 0)
                    {
                        SearchOutPutXML.Append("</DIGITALASSETCOLLECTION>");
                    }


                }

                //---CODE FOR DIGITAL ASSET ENDS HERE----



                SearchOutPutXML.Append("</SEARCHOUTPUTXML>");
                // CollectionAssets is assigned only on paths that reach this point, never after an
                // error return.
                CollectionAssets = SearchOutPutXML.ToString();
            }
            catch (Exception Ex)
            {
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETCOLLECTIONASSETS_EXCEPTION", GetType().ToString(), "GetCollectionAssets", Ex, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }

            // On the searched path, ErrorXML holds DoSearch's result, which the earlier check
            // required to be null.
            return ErrorXML;
        }

        /// <summary>
        /// This method executes the search based on the configuration input xml and gives output
        /// </summary>
        /// <param name="str_SearchInputXML">XML with SEARCHXML config</param>
        /// <param name="str_SearchConfiguration">Configuration XML</param>
        /// <param name="str_SearchOutputXML">OutPut will be written here</param>
        /// <returns>The collected error XML</returns>
        public string ExecuteSearch(string str_SearchInputXML, string str_SearchConfiguration, ref string str_SearchOutputXML)
        {
            string strXmlError = null;
            string strRemoveDuplicateNodes = null;
            string strRemoveNode = null;
            string str_DistinctAssetListXML = null;
            string str_DistinctCollectionListXML = null;
            // These paths are relative to the document node and name only the top-level asset and
            // collection lists. Section-grouped copies under SECTIONCOLLECTION are outside what
            // the pruning step looks at.
            string str_DAXpath = "SEARCHOUTPUTXML/DIGITALASSETCOLLECTION";
            string str_CollXpath = "SEARCHOUTPUTXML/COLLECTIONCOLLECTION";
            // GETDATA is the default query type and is used whenever the configuration gives no
            // QUERYTYPE.
            string str_QueryMethod = "GETDATA";
            // These builders are replaced further down before they receive content. If the output
            // is empty they keep their initial state and are never used.
            StringBuilder sb_AssetXml = new StringBuilder();
            StringBuilder sb_CollectionXml = new StringBuilder();
            StringBuilder sb_SearchOutputXML = new StringBuilder();
            WelbezaSearch alSearchObj = null;
            XPathDocument xp_SearchOutput = null;
            XPathDocument xp_ConfigurationDocument = null;
            XPathNavigator xp_SearchOutputRootNav = null;
            XPathNavigator xp_ConfigurationRootNav = null;
            XPathNavigator xp_ConfigurationNode = null;
            XPathNodeIterator xp_IterSectionNode = null; 
            string str_XMLTemp = null;
            string str_TempXmlNode = null;
            XPathNavigator node_Asset = null;
            XPathNavigator node_Coll = null;

            try
            {
               
                //If valid configuration xml is passed then extract the configuration details from xml
                if (!string.IsNullOrEmpty(str_SearchConfiguration))
                {
                    // The configuration is optional. With a null or empty string, duplicate
                    // removal stays off, strRemoveNode stays null (section wrappers are removed
                    // later), and the query type stays GETDATA.
                    xp_ConfigurationDocument = LoadXPathDocument(str_SearchConfiguration);
                    xp_ConfigurationRootNav = xp_ConfigurationDocument.CreateNavigator();
                    // REMOVEDUPLICATENODES turns on the merge step further down only when it
                    // equals TRUE, ignoring case.
                    xp_ConfigurationNode = xp_ConfigurationRootNav.SelectSingleNode("SEARCHCONFIGURATION/REMOVEDUPLICATENODES");
                    if (xp_ConfigurationNode != null)
                        strRemoveDuplicateNodes = xp_ConfigurationNode.Value;

                    // REMOVESECTIONNODE equal to FALSE, ignoring case, keeps section data: it
                    // stamps a section block into regrouped items and stops the pruning step from
                    // deleting section wrappers.
                    xp_ConfigurationNode = xp_ConfigurationRootNav.SelectSingleNode("SEARCHCONFIGURATION/REMOVESECTIONNODE");
                    if (xp_ConfigurationNode != null)
                        strRemoveNode = xp_ConfigurationNode.Value;

                    xp_ConfigurationNode = xp_ConfigurationRootNav.SelectSingleNode("SEARCHCONFIGURATION/QUERYTYPE");
                    if (xp_ConfigurationNode != null)
                        str_QueryMethod = xp_ConfigurationNode.Value;

                    else
                    {
                        // This branch only repeats the default, so a configuration without
                        // QUERYTYPE behaves like no configuration for the query choice.
                        str_QueryMethod = "GETDATA";
                    }


                }

                //Based on the type Search or Hierarchy query is decided upon

                alSearchObj = new WelbezaSearch(UserID, Language, TenantName);

                // The comparison ignores case: 'getHierarchicalData' picks the hierarchical call.
                // GETDATA and any unrecognized value fall through to DoSearch.
                switch (str_QueryMethod.ToUpper())
                {                    
                    case "GETHIERARCHICALDATA":
                        // The hierarchical and plain searches take the same input and ref output,
                        // so the processing below is shared by both.
                        strXmlError = alSearchObj.GetHierarchialDataEx(str_SearchInputXML, ref str_SearchOutputXML);
                        break;

                    case "GETDATA":
                    default:
                        strXmlError = alSearchObj.DoSearch(str_SearchInputXML, ref str_SearchOutputXML);
                        break;
                }

                if (!string.IsNullOrEmpty(strXmlError))
                {
                    // A search failure stops the method at once, with the search's error XML
                    // attached. Later failures in pruning or merging are only recorded and
                    // processing continues.
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_SEARCHFAILED", GetType().ToString(), "ExecuteSearch", null, strXmlError);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }



                //This below code is the common sections code for search and get hierarchy XML


                //IF SearchOutPut XML is not blank then only check for section access permission
                if (!string.IsNullOrEmpty(str_SearchOutputXML))
                {
                    // Fresh builders open the two lists that will gather the assets and
                    // collections found inside sections. Their closing tags are appended after the
                    // loop.
                    sb_AssetXml = new StringBuilder("<DIGITALASSETCOLLECTION>");
                    sb_CollectionXml = new StringBuilder("<COLLECTIONCOLLECTION>");

                    // A read-only XPathDocument is enough here, because this step only reads the
                    // search output; edits happen later on separate copies.
                    xp_SearchOutput = new XPathDocument(new StringReader(str_SearchOutputXML));
                    xp_SearchOutputRootNav = xp_SearchOutput.CreateNavigator();

                   
                        //DIGITAL ASSET CODE STARTS HERE
                        if (xp_SearchOutputRootNav != null)
                        {
                            // Each SECTION under SECTIONCOLLECTION may carry its assets under
                            // SECTION_DIGITALASSET and its collections under SECTION_COLLECTION.
                            // An item in two sections is gathered twice, once per section.
                            xp_IterSectionNode = xp_SearchOutputRootNav.Select("SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION");
                            foreach (XPathNavigator navNode in xp_IterSectionNode)
                            {
                                node_Asset = navNode.SelectSingleNode("SECTION_DIGITALASSET");
                                node_Coll = navNode.SelectSingleNode("SECTION_COLLECTION");

                               

                                if (node_Asset != null)
                                {
                                    // string.Compare with ignoreCase true, so 'false' or 'False'
                                    // both select the branch that marks each item with its
                                    // section. A null strRemoveNode compares unequal and falls to
                                    // the plain copy.
                                    if (string.Compare(strRemoveNode, "FALSE", true) == 0)
                                    {
                                        // Each SECTION must have a SECTIONID child, since a
                                        // missing one makes Value fail on null and the catch
                                        // returns error XML. Section 200 yields a block of
                                        // SECTION_DIGITALASSET, SECTION and SECTIONID holding 200.
                                        str_TempXmlNode = "<SECTION_DIGITALASSET><SECTION><SECTIONID>" + navNode.SelectSingleNode("SECTIONID").Value + "</SECTIONID></SECTION></SECTION_DIGITALASSET>";                                        
                                        foreach (XPathNavigator childNode in node_Asset.Select("DIGITALASSET"))
                                        {
                                            str_XMLTemp = childNode.OuterXml;
                                            // The block is inserted just before the first closing
                                            // DIGITALASSET tag in the asset's markup. This makes
                                            // the section block the asset's last child, the same
                                            // shape GetAccesswiseDigitalAssetandCollections later
                                            // looks for.
                                            str_XMLTemp = str_XMLTemp.Insert(str_XMLTemp.IndexOf("</DIGITALASSET>"), str_TempXmlNode);
                                            sb_AssetXml.Append(str_XMLTemp);
                                        }
                                    }
                                    else
                                    {
                                        // Without the FALSE setting, the section's assets are
                                        // copied as they stand, with no section marker added.
                                        sb_AssetXml.Append(node_Asset.InnerXml);
                                    }
                                   

                                }

                                if (node_Coll != null)
                                {
                                    if (string.Compare(strRemoveNode, "FALSE", true) == 0)
                                    {
                                        // Collections get the same stamping as assets: a
                                        // SECTION_COLLECTION block holding this section's ID is
                                        // inserted before the first closing COLLECTION tag.
                                        str_TempXmlNode = "<SECTION_COLLECTION><SECTION><SECTIONID>" + navNode.SelectSingleNode("SECTIONID").Value + "</SECTIONID></SECTION></SECTION_COLLECTION>";
                                        foreach (XPathNavigator childNode in node_Coll.Select("COLLECTION"))
                                        {
                                            str_XMLTemp = childNode.OuterXml;
                                            str_XMLTemp = str_XMLTemp.Insert(str_XMLTemp.IndexOf("</COLLECTION>"), str_TempXmlNode);
                                            sb_CollectionXml.Append(str_XMLTemp);
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the section's collections are copied
                                        // unchanged.
                                        sb_CollectionXml.Append(node_Coll.InnerXml);
                                    }
                                   

                                }
                            }


                        }




                        // The two lists are closed here, even when empty. They are read only by
                        // the duplicate-removal step below.
                        sb_AssetXml.Append("</DIGITALASSETCOLLECTION>");                       
                        sb_CollectionXml.Append("</COLLECTIONCOLLECTION>");
                        //CODE FOR DIGITAL ASSET ENDS HERE


                       
                    

                    strXmlError = GetAccesswiseDigitalAssetandCollections(ref str_SearchOutputXML, str_DAXpath, str_CollXpath, strRemoveNode);

                    // The pruning runs on the full output string in place, after the
                    // section-grouped lists above were built from the unpruned output. A pruning
                    // failure is only recorded, so the caller still gets an output, with the error
                    // in the returned collection.
                    if (strXmlError != null)
                    {
                        ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_GETACCESSWISEDIGITALASSETANDCOLLECTIONS_FAILED", GetType().ToString(), "ExecuteSearch", null, strXmlError);
                    }

                    // Duplicate removal runs only when REMOVEDUPLICATENODES equals TRUE, ignoring
                    // case. Otherwise the pruned output is returned as it is.
                    if (!string.IsNullOrEmpty(strRemoveDuplicateNodes) && string.Compare(strRemoveDuplicateNodes, "TRUE", true) == 0)
                    {
                        if (xp_SearchOutputRootNav != null)
                        {
                            XPathNodeIterator xp_DifitalAssetIterater = null;
                            XPathNodeIterator xp_DigitalAssetrev = null;
                            StringBuilder DistintnctDigitalAssetsXML = null;
                            bool Flagfirst = true;
                            // Records every asset ID already written, so an asset from a later
                            // list is added only once.
                            HashSet<string> SeenAssetIDs = new HashSet<string>();
                            
                            //To Match only Current revision for Digital Assets Saved in Link type of State
                            xp_SearchOutput = new XPathDocument(new StringReader(str_SearchOutputXML));
                            xp_SearchOutputRootNav = xp_SearchOutput.CreateNavigator();
                            xp_DifitalAssetIterater = xp_SearchOutputRootNav.Select("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION");
                            // The merge applies only when the output holds more than one top-level
                            // DIGITALASSETCOLLECTION. With one or none, the pruned output passes
                            // on unchanged.
                            if (xp_DifitalAssetIterater.Count > 1)
                            {
                                DistintnctDigitalAssetsXML = new StringBuilder(500);
                                DistintnctDigitalAssetsXML.Append("<SEARCHOUTPUTXML><DIGITALASSETCOLLECTION>");
                                foreach (XPathNavigator xp_Nav in xp_DifitalAssetIterater)
                                {
                                    if (Flagfirst)
                                    {
                                        // The first list is copied whole, including any repeats
                                        // inside it, and its IDs seed the seen set.
                                        DistintnctDigitalAssetsXML.Append(xp_Nav.InnerXml);
                                        foreach (XPathNavigator xp_IdNav in xp_Nav.Select("DIGITALASSET/DIGITALASSETID"))
                                        {
                                            SeenAssetIDs.Add(xp_IdNav.InnerXml);
                                        }
                                        Flagfirst = false;
                                    }
                                    else
                                    {
                                        // From later lists, only assets that have a
                                        // DIGITALASSET_CURRENTREVISION child are considered.
                                        // Assets without one are left out.
                                        xp_DigitalAssetrev = xp_Nav.Select("DIGITALASSET/DIGITALASSET_CURRENTREVISION");
                                        foreach (XPathNavigator xp_digitalNav in xp_DigitalAssetrev)
                                        {
                                            // Moves from the DIGITALASSET_CURRENTREVISION element
                                            // up to its DIGITALASSET, so the ID lookup and the
                                            // copied markup cover the whole asset.
                                            xp_digitalNav.MoveToParent();
                                            // HashSet.Add returns false for an ID already seen. If
                                            // the first list held 1000 and 1001 and a later one
                                            // held 1001 and 1002, both with current revisions, the
                                            // result is 1000, 1001, 1002.
                                            if (SeenAssetIDs.Add(xp_digitalNav.SelectSingleNode("DIGITALASSETID").InnerXml))
                                            {
                                                DistintnctDigitalAssetsXML.Append(xp_digitalNav.OuterXml);
                                            }
                                        }

                                    }

                                }
                                DistintnctDigitalAssetsXML.Append("</DIGITALASSETCOLLECTION></SEARCHOUTPUTXML>");
                                // The rebuilt output holds only the merged assets. Collections and
                                // any other top-level elements of the search output are not
                                // carried into it.
                                str_SearchOutputXML = DistintnctDigitalAssetsXML.ToString();
                            }

                        }
                            
                        // Merges the assets gathered from sections with those in the current
                        // output, so each asset ID from the smaller list is added only when the
                        // larger one lacks it.
                        strXmlError = RemoveDuplicateAssetNode(sb_AssetXml.ToString(), str_SearchOutputXML, ref str_DistinctAssetListXML);

                        if (strXmlError != null)
                        {
                            ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_REMOVEDUPLICATEASSETNODE_FAILED", GetType().ToString(), "DoSearch", null, strXmlError);
                        }

                        // The same merge for collections. When the output was rebuilt above
                        // without collections, the section-gathered collections become the whole
                        // list.
                        strXmlError = RemoveDuplicateCollectionNode(sb_CollectionXml.ToString(), str_SearchOutputXML, ref str_DistinctCollectionListXML);

                        if (strXmlError != null)
                        {
                            ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_REMOVEDUPLICATECOLLECTIONNODE_FAILED", GetType().ToString(), "DoSearch", null, strXmlError);
                        }

                        // The final output holds just the two merged lists. SECTIONCOLLECTION and
                        // any other parts of the search output are dropped at this point.
                        sb_SearchOutputXML.AppendFormat("<SEARCHOUTPUTXML>{0}{1}</SEARCHOUTPUTXML>", str_DistinctAssetListXML, str_DistinctCollectionListXML);

                        str_SearchOutputXML = sb_SearchOutputXML.ToString();
                    }
                }
            }
            catch (Exception Ex)
            {
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_DOSEARCH_EXCEPTION", GetType().ToString(), "ExecuteSearch", Ex, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }

            // Returns whatever the shared collector holds, including the non-fatal merge and
            // pruning errors recorded above, rather than a plain null.
            return ALErrorLocalObj.ErrorCollectionXML;
        }


        /// <summary>
        /// Obtains the linked assets/
        /// </summary>
        /// <param name="str_SearchInputXML">Input XML contains the names of relationships for which the links are required</param>
        /// <param name="str_SearchOutputXML">Output contains the output xml</param>
        /// <returns>Error XML in case of error</returns>
        public string GetLinkedAssets(string str_SearchInputXML, ref string str_SearchOutputXML)
        {
            WelbezaSearch m_objSearch;
            string m_strDAXpath;
            string m_strCollXpath;

            try
            {
                m_objSearch = new WelbezaSearch(UserID, Language, TenantName);
                // These paths are evaluated from the document node, so they match only when the
                // output's root element itself is DIGITALASSETCOLLECTION or COLLECTIONCOLLECTION.
                m_strDAXpath = "DIGITALASSETCOLLECTION";
                m_strCollXpath = "COLLECTIONCOLLECTION";

                // Uses GetHierarchialData, not the Ex variant that ExecuteSearch calls. A
                // non-empty return stops the method.
                ErrorXML = m_objSearch.GetHierarchialData(str_SearchInputXML, ref str_SearchOutputXML);

                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETLINKEDASSETS_SEARCHFAILED", GetType().ToString(), "GetLinkedAssets", null, ErrorXML);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

                //To remove the assets which are not assigned to any section
                ErrorXML = GetAccesswiseDigitalAssetandCollections(ref str_SearchOutputXML, m_strDAXpath, m_strCollXpath, "True");
                // The first pass passes 'True', so top-level assets and collections without a
                // SECTIONID are deleted and the section wrappers of the rest are removed.
                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETACCESSWISEDIGITALASSETANDCOLLECTIONS_FAILED", GetType().ToString(), "GetLinkedAssets", null, ErrorXML);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }


                // The second pass reaches one level deeper, to the linked assets under each
                // asset's DIGITALASSET_LINKASSET, applying the same section-based removal. The
                // collection path is processed a second time.
                m_strDAXpath = "DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_LINKASSET";
                ErrorXML = GetAccesswiseDigitalAssetandCollections(ref str_SearchOutputXML, m_strDAXpath, m_strCollXpath, "True");
                if (!string.IsNullOrEmpty(ErrorXML))
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETACCESSWISEDIGITALASSETANDCOLLECTIONS_FAILED", GetType().ToString(), "GetLinkedAssets", null, ErrorXML);
                    ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                    return ReturnErrorXML;
                }

            }
            catch (Exception Ex)
            {
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETLINKEDASSETS_EXCEPTION", GetType().ToString(), "GetLinkedAssets", Ex, ReturnErrorXML);
                ReturnErrorXML = ALErrorLocalObj.ErrorCollectionXML;
                ALErrorLocalObj.LogError(TenantName, ReturnErrorXML);
                return ReturnErrorXML;
            }
            // str_SearchOutputXML has been rewritten by both passes. The return is the collector's
            // content.
            return ALErrorLocalObj.ErrorCollectionXML;
        }

        /// <summary>
        /// This method obtains the details of security policies.
        /// </summary> 
        /// <param name="SecurityPolicyIDList">Comma seperated list of  Security policyid</param>
        /// <param name="SecurityPolicyDetails">The string containing the security policy details</param>
        /// <returns>Error XML in case of any error.</returns>
        /// <returns>&lt;ROOT&gt;
        /// &lt; SECURITYPOLICY &gt;
        /// &lt; SECURITYPOLICYID &gt;dkjvndkv&lt; /SECURITYPOLICYID&gt; 
        /// &lt; POLICYNAME &gt;dkjvndkv&lt; /POLICYNAME &gt;
        /// &lt; POLICYDETAILS &gt;dkjvndkvdkjvndkv&lt; /POLICYDETAILS &gt; 
        ///  &lt;/SECURITYPOLICY&gt;
        /// &lt; SECURITYPOLICY &gt;
        /// &lt; SECURITYPOLICYID &gt;dkjvndkv&lt; /SECURITYPOLICYID&gt; 
        /// &lt; POLICYNAME &gt;dkjvndkv&lt; /POLICYNAME &gt;
        /// &lt; POLICYDETAILS &gt;dkjvndkvdkjvndkv&lt; /POLICYDETAILS &gt; 
        ///  &lt;/SECURITYPOLICY&gt;
        /// &lt;/ROOT&gt;
        /// </returns>
        public string GetSecurityPolicyDetails(string SecurityPolicyIDList, ref string SecurityPolicyDetails)
        {
            StringBuilder sb_InputXml = null;
            string str_Error = null;

            try
            {
                // OMInterface is created for this call with the instance's user, language and
                // tenant.
                Framework.OMInterface om = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                //Preparing the input xml for retreiving the SecurityPolicy details

                sb_InputXml = new StringBuilder(1200);
                // The list is placed inside parentheses for the IN operator, so '5,7' becomes
                // (5,7). Authorization is off and the READ privilege is named. The doubled quotes
                // in the verbatim string produce double-quoted SESSIONINFO attributes.
                sb_InputXml.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>SECURITYPOLICY</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
	                                                <SESSIONINFO UserID=""{2}"" Language=""{1}"" TenantName=""{0}""/>
	                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                                <TARGETENTITY>
		                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
		                                                <SELECTLIST>
			                                                <EXPRESSION>
				                                                <FIELDNAME>SECURITYPOLICYID</FIELDNAME>
				                                                <ALIAS>SECURITYPOLICYID</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>POLICYNAME</FIELDNAME>
				                                                <ALIAS>POLICYNAME</ALIAS>
			                                                </EXPRESSION>
			                                                <EXPRESSION>
				                                                <FIELDNAME>POLICYDETAILS</FIELDNAME>
				                                                <ALIAS>POLICYDETAILS</ALIAS>
			                                                </EXPRESSION>
		                                                </SELECTLIST>
		                                                <FILTERLIST>
			                                                <FILTER>
				                                                <EXPRESSION>SECURITYPOLICYID</EXPRESSION>
				                                                <OPERATOR>IN</OPERATOR>
				                                                <EXPRESSIONVALUE>({3})</EXPRESSIONVALUE>
				                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                                </FILTER>
		                                                </FILTERLIST>
	                                                </TARGETENTITY>
                                                </SEARCH>",
                                                    TenantName,
                                                    Language,
                                                    UserID.ToString(),
                                                    SecurityPolicyIDList                                                    
                                                    );

                //executing the input xml

                str_Error = om.GetHierarchialData(sb_InputXml.ToString(), ref SecurityPolicyDetails);
                // A non-null return from GetHierarchialData counts as failure. The policy XML is
                // written straight into the caller's ref parameter.
                if (str_Error != null)
                {
                    ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETSECURITYPOLICYDETAILS_SECURITYPOLICYREADFAILED", GetType().ToString(), "GetSecurityPolicyDetails", null, str_Error);
                    return ALErrorLocalObj.ErrorCollectionXML;
                }

            }
            catch (Exception Ex)
            {
                // Unlike the other public methods, exceptions here are recorded and returned but
                // not logged.
                ALErrorLocalObj.AppendError("DAMENGINE_DAMSEARCH_GETSECURITYPOLICYDETAILS_EXCEPTION", GetType().ToString(), "GetSecurityPolicyDetails", Ex, null);

                return ALErrorLocalObj.ErrorCollectionXML;
            }
            // Success returns an explicit null rather than the collector's content.
            return null;
        }

        /// <summary>
        /// This method will remove the digital assets and collection which are not avaible for user.
        /// </summary>
        /// <param name="str_OutputXml">The search output xml, rewritten with the nodes removed</param>
        /// <param name="str_DAXpath">Xpath of the digital asset collections</param>
        /// <param name="str_CollXpath">Xpath of the collection collections</param>
        /// <param name="str_RemoveSectionNode">FALSE keeps the section nodes in the output</param>
        /// <returns>Error message in case of error</returns>
        private string GetAccesswiseDigitalAssetandCollections(ref string str_OutputXml, string str_DAXpath, string str_CollXpath, string str_RemoveSectionNode)
        {
            XmlDocument SearchOutputXmlDoc = null;
            XPathNavigator SearchOutputXpathNav = null;
            XPathNodeIterator DAXpathIterator = null;
            XPathNodeIterator CollXpathIterator = null;
            XPathNodeIterator DASecNodeIterator = null;
            XPathNavigator DASecNodeNavigator = null;
            string str_Error = null;
            List<XPathNavigator> DANavigatorList = null;
            List<XPathNavigator> CollNavigatorList = null;
            List<XPathNavigator> SectionIDListDA = null;
            List<XPathNavigator> SectionIDListColl = null;
            // Section wrappers are removed unless the caller passes FALSE, ignoring case. A null
            // or any other value keeps the default true.
            bool boolRemoveSectionNode = true;


            try
            {
                DANavigatorList = new List<XPathNavigator>();
                CollNavigatorList = new List<XPathNavigator>();
                SectionIDListDA = new List<XPathNavigator>();
                SectionIDListColl = new List<XPathNavigator>();
                // An XmlDocument is needed because navigators over it can edit the tree, and
                // DeleteSelf below relies on that. XPathDocument navigators are read-only.
                SearchOutputXmlDoc = new XmlDocument();

                SearchOutputXmlDoc.LoadXml(str_OutputXml);
                SearchOutputXpathNav = SearchOutputXmlDoc.CreateNavigator();

                if (!string.IsNullOrEmpty(str_RemoveSectionNode) && string.Compare(str_RemoveSectionNode, "FALSE", true) == 0)
                {
                    boolRemoveSectionNode = false;
                }


                //Adding Digital Asset Navigator to list to avoid iteration error due to deletion of section.
                DAXpathIterator = SearchOutputXpathNav.Select(str_DAXpath);
                // Each matching node is scanned for DIGITALASSET children. An asset with no
                // SECTIONID is queued for deletion whole; one with a SECTIONID has its
                // SECTION_DIGITALASSET wrapper queued when removal is on.
                foreach (XPathNavigator DAXpathNavigator in DAXpathIterator)
                {
                    DASecNodeIterator = DAXpathNavigator.Select("DIGITALASSET");
                    foreach (XPathNavigator DASecNode in DASecNodeIterator)
                    {
                        DASecNodeNavigator = DASecNode.SelectSingleNode("SECTION_DIGITALASSET/SECTION/SECTIONID");
                        if (DASecNodeNavigator == null)
                        {
                            DANavigatorList.Add(DASecNode);

                        }
                        else if (boolRemoveSectionNode == true) //Save the Section navigator to delete
                        {
                            // Two moves take the navigator from SECTIONID to SECTION and then to
                            // SECTION_DIGITALASSET, the wrapper that is later deleted. Only the
                            // first wrapper per asset is found, through SelectSingleNode.
                            DASecNodeNavigator.MoveToParent();
                            DASecNodeNavigator.MoveToParent();
                            SectionIDListDA.Add(DASecNodeNavigator);
                        }
                    }
                }

                //Adding Collection Navigator to list to avoid iteration error due to deletion of section.
                CollXpathIterator = SearchOutputXpathNav.Select(str_CollXpath);
                // Collections follow the same rule as assets: no SECTIONID under
                // SECTION_COLLECTION queues the whole collection, otherwise its SECTION_COLLECTION
                // wrapper is queued when removal is on.
                foreach (XPathNavigator CollXpathNavigator in CollXpathIterator)
                {
                    DASecNodeIterator = CollXpathNavigator.Select("COLLECTION");
                    foreach (XPathNavigator DASecNode in DASecNodeIterator)
                    {
                        DASecNodeNavigator = DASecNode.SelectSingleNode("SECTION_COLLECTION/SECTION/SECTIONID");
                        if (DASecNodeNavigator == null)
                        {
                            CollNavigatorList.Add(DASecNode);
                        }
                        else if (boolRemoveSectionNode == true) //Save the Section navigator to delete
                        {
                            DASecNodeNavigator.MoveToParent();
                            DASecNodeNavigator.MoveToParent();
                            SectionIDListColl.Add(DASecNodeNavigator);
                        }
                    }
                }

                //Sending the results based on user privilege.
                //Remove the Digital Asset Node .
                foreach (XPathNavigator DANavigator in DANavigatorList)
                {
                    // Each asset lands in exactly one queue, whole or by its wrapper, so no node
                    // is deleted twice. For example, asset 1000 with no section disappears, while
                    // asset 1001 in section 200 stays with its section block removed.
                    DANavigator.DeleteSelf();
                }

                //Remove the collection Node.
                foreach (XPathNavigator CollNavigator in CollNavigatorList)
                {
                    CollNavigator.DeleteSelf();
                }

                // With FALSE, nothing was queued in the section lists, but the check keeps the
                // deletion explicit.
                if (boolRemoveSectionNode == true)
                {
                    //Remove the Section Node 
                    foreach (XPathNavigator SecNode in SectionIDListDA)
                    {
                        SecNode.DeleteSelf();
                    }
                    //Remove the Section Node 
                    foreach (XPathNavigator SecNode in SectionIDListColl)
                    {
                        SecNode.DeleteSelf();
                    }
                }

                // The caller's string is replaced only after every deletion succeeded.
                str_OutputXml = SearchOutputXmlDoc.OuterXml;

            }
            catch (Exception Ex)
            {
                // On any failure the caller's string keeps its previous value and only the
                // exception message is returned. Success returns null.
                str_Error = Ex.Message;
            }
            return str_Error;
        }

        /// <summary>
        /// This method merges the digital assets obtained through the sections with the digital assets
        /// of the search output, so that every digital asset is listed once.
        /// </summary>
        /// <param name="str_SectionAssetListXml">Input xml containing the digital assets obtained through the sections.</param>
        /// <param name="str_AssetListXML">input xml containing the digital asset details which is checked for permissions.</param>
        /// <param name="str_DistinctAssetListXML">Output xml with the distinct digital assets of the given input xml's</param>
        /// <returns>Error message in case of error</returns>
        private string RemoveDuplicateAssetNode(string str_SectionAssetListXml, string str_AssetListXML, ref string str_DistinctAssetListXML)
        {
            string cstrError = null;
            StringBuilder sb_DistinctXML = new StringBuilder();
            XPathDocument xp_SecAssetListDoc = null;
            XPathNavigator xp_SecAssetListNav = null;
            XPathNodeIterator xp_SecAssetListNodeIterator = null;
            XPathNodeIterator xp_AssetListNodeIterator = null;
            XPathDocument xp_AssetListDoc = null;
            XPathNavigator xp_AssetListNav = null;
            XPathNavigator xp_AssetListNodes = null;
            StringBuilder sb_Xpath = null;


            try
            {
                sb_Xpath = new StringBuilder();
                // The result is always wrapped in DIGITALASSETCOLLECTION. If either input is null
                // or empty, the output is that element with nothing inside.
                sb_DistinctXML.Append("<DIGITALASSETCOLLECTION>");

                if (!string.IsNullOrEmpty(str_SectionAssetListXml) && !string.IsNullOrEmpty(str_AssetListXML))
                {
                    //Loads the SearchOutput XML into the xml document
                    xp_AssetListDoc = new XPathDocument(new StringReader(str_AssetListXML));
                    xp_AssetListNav = xp_AssetListDoc.CreateNavigator();
                    // The search output is expected under a SEARCHOUTPUTXML root, while the
                    // section-gathered list is rooted directly at DIGITALASSETCOLLECTION, hence
                    // the different paths.
                    xp_AssetListNodeIterator = xp_AssetListNav.Select("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                    //Loads the SectionAssociation XML into the XPATHDocument.
                    xp_SecAssetListDoc = new XPathDocument(new StringReader(str_SectionAssetListXml));
                    xp_SecAssetListNav = xp_SecAssetListDoc.CreateNavigator();
                    xp_SecAssetListNodeIterator = xp_SecAssetListNav.Select("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID");

                    // The list with more IDs becomes the base and is copied whole, and on a tie
                    // the search output is the base. Only IDs from the smaller list are checked
                    // against it.
                    if (xp_SecAssetListNodeIterator.Count <= xp_AssetListNodeIterator.Count)
                    {
                        if (xp_AssetListNav.SelectSingleNode("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION") != null)
                        {
                            // Only the first DIGITALASSETCOLLECTION of the search output is copied
                            // as the base.
                            sb_DistinctXML.Append(xp_AssetListNav.SelectSingleNode("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION").InnerXml);
                        }

                        //Checks whether the DIGITAL ASSET is associated or not associated to any section
                        foreach (XPathNavigator xp_NodeIterator in xp_SecAssetListNodeIterator)
                        {

                            // The builder is cleared and refilled for each ID. Example: search
                            // output 1000, 1001, 1002 and section list 1001, 1003 give 2 <= 3, so
                            // 1001 is found and skipped and 1003 is appended.
                            sb_Xpath.Remove(0, sb_Xpath.Length);
                            sb_Xpath.AppendFormat("SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='{0}']", xp_NodeIterator.Value);
                            xp_AssetListNodes = xp_AssetListNav.SelectSingleNode(sb_Xpath.ToString());

                            if (xp_AssetListNodes == null)
                            {
                                // Moves from the DIGITALASSETID up to its DIGITALASSET, so the
                                // whole asset is appended. This is why each missing ID is copied
                                // only after this move succeeds.
                                if (xp_NodeIterator.MoveToParent())
                                {
                                    sb_DistinctXML.Append(xp_NodeIterator.OuterXml);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Here the section list is larger, so it becomes the base, and assets from
                        // the search output are appended only when their ID is absent from it.
                        if (xp_SecAssetListNav.SelectSingleNode("DIGITALASSETCOLLECTION") != null)
                        {
                            sb_DistinctXML.Append(xp_SecAssetListNav.SelectSingleNode("DIGITALASSETCOLLECTION").InnerXml);
                        }
                        //Checks whether the DIGITAL ASSET is associated or not associated to any section
                        foreach (XPathNavigator xp_NodeIterator in xp_AssetListNodeIterator)
                        {
                            sb_Xpath.Remove(0, sb_Xpath.Length);
                            // The lookup path matches the section list's layout, which has no
                            // SEARCHOUTPUTXML root.
                            sb_Xpath.AppendFormat("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSETID[text()='{0}']", xp_NodeIterator.Value);
                            xp_AssetListNodes = xp_SecAssetListNav.SelectSingleNode(sb_Xpath.ToString());

                            if (xp_AssetListNodes == null)
                            {
                                if (xp_NodeIterator.MoveToParent())
                                {
                                    sb_DistinctXML.Append(xp_NodeIterator.OuterXml);
                                }
                            }
                        }
                    }
                }
                // Closes the wrapper on the normal path. After an exception, the partial text
                // built so far is still handed back.
                sb_DistinctXML.Append("</DIGITALASSETCOLLECTION>");

            }
            catch (Exception Ex)
            {
                cstrError = Ex.Message;
            }
            // The output parameter is assigned after the try, so the caller receives whatever was
            // built even when an exception message is returned.
            str_DistinctAssetListXML = sb_DistinctXML.ToString();

            return cstrError;
        }


        /// <summary>
        /// This method merges the collections obtained through the sections with the collections
        /// of the search output, so that every collection is listed once.
        /// </summary>
        /// <param name="str_SectionCollListXML">Input xml containing the collections obtained through the sections.</param>
        /// <param name="str_CollectionListXML">Input xml containing the collection details of the search output.</param>
        /// <param name="str_DistinctCollectionListXML">Output xml with the distinct collections of the given input xml's</param>
        /// <returns>Error message in case of error</returns>
        private string RemoveDuplicateCollectionNode(string str_SectionCollListXML, string str_CollectionListXML, ref string str_DistinctCollectionListXML)
        {
            string cstrError = null;
            StringBuilder sb_DistinctXML = new StringBuilder();
            XPathDocument xp_SecCollListDoc = null;
            XPathNavigator xp_SecCollListNav = null;
            XPathDocument xp_CollectionListDoc = null;
            XPathNavigator xp_CollectionListNav = null;
            XPathNodeIterator xp_SecCollListNodeIterator = null;
            XPathNodeIterator xp_CollectionListNodeIterator = null;
            XPathNavigator xp_CollectionListNodes = null;
            StringBuilder sb_Xpath = null;

            try
            {
                sb_Xpath = new StringBuilder();
                // Collections follow the same rules as RemoveDuplicateAssetNode: an empty input
                // gives an empty COLLECTIONCOLLECTION, and the list with more COLLECTIONIDs is the
                // base.
                sb_DistinctXML.Append("<COLLECTIONCOLLECTION>");

                if (!string.IsNullOrEmpty(str_SectionCollListXML) && !string.IsNullOrEmpty(str_CollectionListXML))
                {
                    //Loads the SearchOutput XML into the xml document
                    xp_CollectionListDoc = new XPathDocument(new StringReader(str_CollectionListXML));
                    xp_CollectionListNav = xp_CollectionListDoc.CreateNavigator();
                    xp_CollectionListNodeIterator = xp_CollectionListNav.Select("SEARCHOUTPUTXML/COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID");

                    //Loads the CollectionAssociation XML into the xml document
                    xp_SecCollListDoc = new XPathDocument(new StringReader(str_SectionCollListXML));
                    xp_SecCollListNav = xp_SecCollListDoc.CreateNavigator();
                    xp_SecCollListNodeIterator = xp_SecCollListNav.Select("COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID");

                    // On a tie the search output is the base. For example, search collections
                    // 33455 and 33456 against section collections 33456 and 33457 give 2 <= 2, so
                    // only 33457 is appended.
                    if (xp_SecCollListNodeIterator.Count <= xp_CollectionListNodeIterator.Count)
                    {
                        if (xp_CollectionListNav.SelectSingleNode("SEARCHOUTPUTXML/COLLECTIONCOLLECTION") != null)
                        {
                            // Only the first COLLECTIONCOLLECTION of the search output is copied
                            // as the base.
                            sb_DistinctXML.Append(xp_CollectionListNav.SelectSingleNode("SEARCHOUTPUTXML/COLLECTIONCOLLECTION").InnerXml);
                        }

                        //Checks whether the Collection is associated or not associated to any section
                        foreach (XPathNavigator xp_NodeIterator in xp_SecCollListNodeIterator)
                        {
                            sb_Xpath.Remove(0, sb_Xpath.Length);
                            sb_Xpath.AppendFormat("SEARCHOUTPUTXML/COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID[text()='{0}']", xp_NodeIterator.Value);
                            xp_CollectionListNodes = xp_CollectionListNav.SelectSingleNode(sb_Xpath.ToString());

                            if (xp_CollectionListNodes == null)
                            {
                                // Moving from COLLECTIONID to COLLECTION makes the whole
                                // collection element, not just its ID, the appended markup.
                                if (xp_NodeIterator.MoveToParent())
                                {
                                    sb_DistinctXML.Append(xp_NodeIterator.OuterXml);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (xp_SecCollListNav.SelectSingleNode("COLLECTIONCOLLECTION") != null)
                        {
                            // When the section list is larger, it is copied whole and collections
                            // from the search output are added only for IDs it lacks.
                            sb_DistinctXML.Append(xp_SecCollListNav.SelectSingleNode("COLLECTIONCOLLECTION").InnerXml);
                        }

                        //Checks whether the Collection is associated or not associated to any section
                        foreach (XPathNavigator xp_NodeIterator in xp_CollectionListNodeIterator)
                        {
                            sb_Xpath.Remove(0, sb_Xpath.Length);
                            // The path starts at COLLECTIONCOLLECTION because the section-gathered
                            // list has no SEARCHOUTPUTXML root.
                            sb_Xpath.AppendFormat("COLLECTIONCOLLECTION/COLLECTION/COLLECTIONID[text()='{0}']", xp_NodeIterator.Value);
                            xp_CollectionListNodes = xp_SecCollListNav.SelectSingleNode(sb_Xpath.ToString());

                            if (xp_CollectionListNodes == null)
                            {
                                if (xp_NodeIterator.MoveToParent())
                                {
                                    sb_DistinctXML.Append(xp_NodeIterator.OuterXml);
                                }
                            }
                        }
                    }
                }
                sb_DistinctXML.Append("</COLLECTIONCOLLECTION>");

            }
            catch (Exception Ex)
            {
                cstrError = Ex.Message;
            }
            // Assigned after the try, so the caller always receives the text built so far,
            // alongside any exception message returned.
            str_DistinctCollectionListXML = sb_DistinctXML.ToString();

            return cstrError;
        }
    }


}
