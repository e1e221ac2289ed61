/*
 * Refreshes an artwork's text and graphic elements after changes to the digital assets they use.
 * The method first reads the artwork's REGENERATIONXML and maps each PREPROCESS ELEMENT's ID to
 * the job types recorded for it. It also sets aside any existing POSTPROCESS entries for elements
 * that are not in that map. It then fetches the artwork's format tree, limited to those element
 * IDs, and rebuilds each element: text values come from taxonomy option values or a web-service
 * call over the assets in ASSETORDER, and graphic values are kept or cleared. Two XML strings grow
 * side by side, the page update XML and the POSTPROCESS change list, and both are written back
 * through the UpdateArtwork overloads before the artwork is regenerated and collected errors are
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Web;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Drawing.Imaging;
using System.Runtime.Remoting;
using System.Configuration.Assemblies;
using System.Security.Principal;
using System.Resources;
using System.Web.Security;
using Welbeza.Framework;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Services.Engines.NotificationEngine;



namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine : ALBaseEngine
    {
        /// <summary>
        /// Processes one artwork's pending asset changes and writes the results back.
        /// TaxonomyDataXML is handed to GetOption for each element. IsRelatedToBook selects the
        /// BOOK or ARTWORK form of the web-service parameter and suppresses GenerateArtwork.
        /// UpdatedList receives $AL$NEW_UPDATES$AL$ and/or $AL$OLD_UPDATES$AL$, appended to
        /// whatever the caller passed in. Every normal exit returns null; failures are gathered in
        /// objErrorCommon and written to the job error log, and exceptions propagate unchanged.
        /// </summary>
        public string UpdateArtworkForDAMChanges(string ArtworkID, string TaxonomyDataXML, Boolean IsRelatedToBook,ref string UpdatedList)
        {
            #region Variables

            // Holds the result of each service call in turn; the method treats null as success and
            // anything else as error text. The value carries over between steps, so a later check
            // sees whatever the most recent call left behind.
            string sRetVal = null;
            StringBuilder sFullTextSearchInput = null;
            OMInterface objOMInterface = null;
            // Receives the XML result of GetHierarchialData. The same variable serves the artwork
            // query and the format query, so the first result is gone once the second call
            // returns.
            string sOutXML = null;

            // The navigation objects are reused as well: xdoc and xnav first cover the artwork
            // result, then the format result, and xnav is finally narrowed to the first FORMAT
            // node.
            XPathDocument xdoc = null;
            XPathNavigator xnav = null;
            XPathNodeIterator xnodeIterator = null;

            string Changes_ELEMENTID = null;
            string Changes_JOBTYPE = null;

            // The page update XML, a PAGE/GROUPELEMENT document into which each rebuilt
            // TEXTELEMENT and GRAPHICELEMENT is appended before it is passed to UpdateArtwork.
            StringBuilder sUpdatedXml = null;
            // Per text element, the comma-terminated IDs of the assets that produced a non-empty
            // option value on the taxonomy path, for example "5,9,".
            StringBuilder sUpdatedFacetIds = null;

            XPathNodeIterator xnodeIterator_Asset = null;
            string FormatID = null;
            string FormatType = null;
            string Usage = null;
            // Comma-separated asset IDs stored on the existing TEXTELEMENTVALUE; a non-empty value
            // is what marks a text element as asset-based.
            string AssetOrder = null;
            // Reused for several purposes: the rebuilt text value of the current text element,
            // then the current asset ID of a graphic element, and at the end the whole page update
            // XML passed by ref to UpdateArtwork.
            string OptionValue = null;
            // Asset IDs that should stay linked to the text value. It starts as the new asset list
            // and shrinks as existing links are matched, so whatever remains is the set of IDs
            // still to be linked.
            string SeperatedFacets = null;
            // The list written to ASSETORDER. On the taxonomy path it keeps only the assets that
            // produced a value; on the web-service path it is the returned ASSETIDLIST content.
            string sFinalAssetOrder = null;
            string sWSFacetIds = null;
            string sFacetDataXML = null;
            string sTagPrefix = null;
            string sTagSuffix = null;
            // Number of assets that yielded a non-empty option value on the taxonomy path; this is
            // the figure passed to IsValidRange. The web-service path leaves it at 0.
            int FinalFacetCnt = 0;
            string TAGTYPE = null;
            string sElementIds = null;
            // Set when an element's job types give more DELETEASSETS than RESTOREASSETS, or more
            // ASSETSEXPIRED than REVIVEASSETS; it steers the element toward the branch that clears
            // it.
            Boolean bError;
            string sChangedElement = null;
            // True when the artwork already held POSTPROCESS entries. It adds the
            // $AL$OLD_UPDATES$AL$ marker and makes the retained entries in removedElementsXML part
            // of the new POSTPROCESS list.
            Boolean bOldUpdate = false;

            // Maps each changed element ID to its job types joined with commas, e.g.
            // "DELETEASSETS,RESTOREASSETS"; it stays null when the artwork query returns nothing.
            Dictionary<string, string> dictChangedElements = null;
            // Concatenated OuterXml of the existing POSTPROCESS entries whose element is not being
            // reprocessed now; null when there are none.
            string removedElementsXML = null;
            XPathNodeIterator xNodeIterator = null;

            string sPrevValue = null;

            #region Variables For Validation
            // Validation settings for the current text element. The type, length and range values
            // are out arguments of ReturnValidationDetails, so their initial values here are
            // overwritten before use. sValidateMandatory is read from ISMULTIPLEALLOWED, and
            // sValidateErrorMessage collects failure tokens.
            string sValidateDataType = null;
            Boolean bValidateLength = false;
            Boolean bValidateRange = false;
            int iValidateLength = 0;
            int iValidateRangeFrom = 0;
            int iValidateRangeTo = 1;
            int iValidateDefaultCnt = 0;
            string sValidateMandatory = null;
            string sValidateErrorMessage = null;
            #endregion

            // The POSTPROCESS change list, with one ELEMENT entry per processed text or graphic
            // element, appended in processing order. It stays null if nothing was processed, and
            // only a non-empty list leads to any write-back.
            string Change = null;
            
            // Values returned by ComputeStringFrequency for each job type of the current element.
            // They are recomputed only for elements whose job types mention DELETEASSETS or
            // ASSETSEXPIRED.
            int DeleteAssetsCount =0;
            int RestoreAssetsCount=0;
            int AssetsExpiredCount=0;
            int ReviveAssetsCount=0;

            // DATASOURCE of the current text element. It is compared in upper case, so
            // "WebService" also selects the web-service path.
            string sDataSource = null;
            // Parameter XML built by GetFacetDataForWSCall; the format type is inserted into it
            // before GetOption_Webservice is called.
            string sWSCallParam = null;
            // The WEBSERVICENAME from the tag configuration, passed on to GetOption_Webservice.
            string sTagLevelName = null;

            //Multi-TagTaxonomy Assignment
            string sOptionValueRelationName = null;
            // Together with sOptionValueRelationName, these form the XPath steps from a
            // DIGITALASSET node to its option value in the facet data. All three fall back to
            // defaults when any one of them is missing.
            string sOptionValueRelatedObjectName = null;
            string sOptionValueColumnName = null;
            //Multi-TagTaxonomy Asignment

            #endregion
            try
            {
                // Both hierarchical queries below run through this interface, using the caller's
                // user, language and tenant.
                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

                //Fetching the Artwork
                sFullTextSearchInput = new StringBuilder(40);
                // First query: the artwork's ARTWORKID and REGENERATIONXML, filtered by ArtworkID.
                // Placeholders {0} to {4} take the artwork ID and the session values, which are
                // placed into the XML text as given, so they must not contain markup or quote
                // characters.
                sFullTextSearchInput.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>ARTWORKID</FIELDNAME>
			                                            <ALIAS>ARTWORKID</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>REGENERATIONXML</FIELDNAME>
			                                            <ALIAS>REGENERATIONXML</ALIAS>
		                                            </EXPRESSION>
	                                            </SELECTLIST>
	                                            <FILTERLIST>
                                                    <FILTER>
			                                            <EXPRESSION>ARTWORKID</EXPRESSION>
			                                            <OPERATOR>EQUALTO</OPERATOR>
			                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>			                                            
		                                            </FILTER>
	                                            </FILTERLIST>                                                                                         
                                            </TARGETENTITY>
                                            <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                        </SEARCH>", ArtworkID, this.Language, this.TenantName, this.UserID, this.SessionID);

                // GetHierarchialData returns null on success and fills sOutXML with an
                // ARTWORKCOLLECTION document.
                sRetVal = objOMInterface.GetHierarchialData(sFullTextSearchInput.ToString(), ref sOutXML);

                // A failure is recorded in objErrorCommon, but the method does not stop here; what
                // follows depends only on whether sOutXML has content.
                if (sRetVal != null)
                {
                    //Log the error in table 
                    objErrorCommon.AppendError("APENGINE_ARTWORK_GETARTWORKDETAILS_FAILED", this.GetType().ToString(), "UpdateArtworksForAssetChanges", null, sRetVal);
                    sRetVal = objErrorCommon.ErrorCollectionXML;
                }

                // With no output, dictChangedElements stays null and bOldUpdate stays false, so no
                // element is processed and UpdatedList is left as it was passed in.
                if (!String.IsNullOrEmpty(sOutXML))
                {
                    // The result is parsed as XML; malformed output raises an exception that the
                    // catch block rethrows.
                    xdoc = new XPathDocument(new StringReader(sOutXML));
                    xnav = xdoc.CreateNavigator();

                    // Each PREPROCESS ELEMENT records one job against one element, and the same
                    // element can appear several times with different job types.
                    xnodeIterator = xnav.Select("ARTWORKCOLLECTION/ARTWORK/REGENERATIONXML/MODIFIED_ELEMENTS/PREPROCESS/ELEMENT");
                    dictChangedElements = new Dictionary<string, string>();

                    while (xnodeIterator.MoveNext())
                    {
                        // GetAttribute with an empty namespace URI reads the plain attribute; a
                        // missing attribute comes back as an empty string rather than null.
                        Changes_ELEMENTID = xnodeIterator.Current.GetAttribute("ELEMENTID",string.Empty);
                        Changes_JOBTYPE = xnodeIterator.Current.GetAttribute("JOBTYPE", string.Empty);
                        // Job types for a repeated ID are joined in document order. Entries (E1,
                        // DELETEASSETS) and then (E1, RESTOREASSETS) give
                        // dictChangedElements["E1"] = "DELETEASSETS,RESTOREASSETS", which the
                        // delete/restore counting reads later.
                        if (!dictChangedElements.ContainsKey(Changes_ELEMENTID))
                        {
                            dictChangedElements.Add(Changes_ELEMENTID, Changes_JOBTYPE);
                        }
                        else
                        {
                            dictChangedElements[Changes_ELEMENTID] = dictChangedElements[Changes_ELEMENTID] + "," + Changes_JOBTYPE;
                        }
                    }
                    
                    //Getting existing post process info
                    if (xnav.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/REGENERATIONXML/MODIFIED_ELEMENTS/POSTPROCESS/ELEMENT") != null)
                    {
                        // Existing POSTPROCESS entries are the change list left by an earlier run.
                        // Their presence alone sets bOldUpdate, even if every one of them is
                        // superseded below.
                        bOldUpdate = true;
                        xNodeIterator = xnav.Select("ARTWORKCOLLECTION/ARTWORK/REGENERATIONXML/MODIFIED_ELEMENTS/POSTPROCESS/ELEMENT");
                        while (xNodeIterator.MoveNext())
                        {
                            // Entries for elements in the new change set are dropped, because this
                            // run writes fresh entries for them; the others are kept. For example,
                            // old entries for E1 and E2 with E1 reprocessed leave only the E2
                            // entry in removedElementsXML.
                            if (!(dictChangedElements.ContainsKey(xNodeIterator.Current.GetAttribute("ELEMENTID",String.Empty))))
                            {
                                // Appending to a null string starts from empty, so no initial
                                // value is needed.
                                removedElementsXML += xNodeIterator.Current.OuterXml;
                            }
                        }
                    }


                }
                //For new Updates
                if (dictChangedElements != null && dictChangedElements.Count>0)
                {

                    // Builds the IN list for the format query from the map keys. Starting from
                    // null, keys 11 and 12 give "11,12,", and the trailing comma is then cut to
                    // give "11,12". The Count > 0 test guarantees at least one key, so the
                    // Substring length is never negative.
                    foreach (string key in dictChangedElements.Keys)
                    {
                        sElementIds += key + ",";
                    }

                    sElementIds = sElementIds.Substring(0, sElementIds.Length-1);                    

                    //Fetching all the format details
                    sFullTextSearchInput = new StringBuilder(40);
                    // Second query: the artwork's format, down through pages and element groups to
                    // the graphic and text elements whose IDs are in the list at {5}. Element
                    // values are filtered by ARTWORKID, so only this artwork's values come back,
                    // each with its linked DIGITALASSETID. The tag configuration, data source and
                    // the columns used for validation come back with the elements.
                    sFullTextSearchInput.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>FORMAT</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
	                                            <SELECTLIST>
		                                            <EXPRESSION>
			                                            <FIELDNAME>FORMATID</FIELDNAME>
			                                            <ALIAS>FORMATID</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>FORMATTYPE</FIELDNAME>
			                                            <ALIAS>FORMATTYPE</ALIAS>
		                                            </EXPRESSION>
		                                            <EXPRESSION>
			                                            <FIELDNAME>USAGE</FIELDNAME>
			                                            <ALIAS>USAGE</ALIAS>
		                                            </EXPRESSION>
	                                            </SELECTLIST>
	                                            <FILTERLIST>
                                                    <FILTER>
			                                            <EXPRESSION>ARTWORKID</EXPRESSION>
			                                            <OPERATOR>EQUALTO</OPERATOR>
			                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                            <RELATIONSHIPNAME>FORMAT_ARTWORK</RELATIONSHIPNAME>
		                                            </FILTER>
	                                            </FILTERLIST>
	                                            <RELATIONSHIP NAME='FORMAT_ARTWORKPAGE'>
		                                            <SELECTLIST>
			                                            <EXPRESSION>
				                                            <FIELDNAME>ARTWORKPAGEID</FIELDNAME>
				                                            <ALIAS>ARTWORKPAGEID</ALIAS>
			                                            </EXPRESSION>
		                                            </SELECTLIST>
		                                            <RELATIONSHIP NAME='ARTWORKPAGE_ELEMENTGROUP'>
			                                            <SELECTLIST>
				                                            <EXPRESSION>
					                                            <FIELDNAME>ELEMENTGROUPID</FIELDNAME>
					                                            <ALIAS>ELEMENTGROUPID</ALIAS>
				                                            </EXPRESSION>
			                                            </SELECTLIST>
			                                            <RELATIONSHIP NAME='ELEMENTGROUP_GRAPHICELEMENT'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
						                                            <ALIAS>GRAPHICELEMENTID</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>
						                                            <ALIAS>GRAPHICTAGNAME</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>
						                                            <ALIAS>GRAPHICELEMENTNAME</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>TAGCONFIGURATIONXML</FIELDNAME>
						                                            <ALIAS>TAGCONFIGURATIONXML</ALIAS>
					                                            </EXPRESSION>                                                                                                                                   
				                                            </SELECTLIST>
                                                            <FILTERLIST>
                                                                <FILTER>
			                                                        <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>
			                                                        <OPERATOR>IN</OPERATOR>
			                                                        <EXPRESSIONVALUE>({5})</EXPRESSIONVALUE>
			                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>			                                                        
		                                                        </FILTER>
	                                                        </FILTERLIST>                                                                    
				                                            <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>GRAPHICELEMENTVALUEID</FIELDNAME>
							                                            <ALIAS>GRAPHICELEMENTVALUEID</ALIAS>
						                                            </EXPRESSION>                                                                    					                                            
					                                            </SELECTLIST>	
                                                                <FILTERLIST>
						                                            <FILTER>
							                                            <EXPRESSION>ARTWORKID</EXPRESSION>
							                                            <OPERATOR>EQUALTO</OPERATOR>
							                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
							                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                                            <RELATIONSHIPNAME>ARTWORK_GRAPHICELEMENTVALUEINFO</RELATIONSHIPNAME>
						                                            </FILTER>
					                                            </FILTERLIST>				                                            
					                                            <RELATIONSHIP NAME='GRAPHICELEMENTVALUEINFO_DIGITALASSET'>
						                                            <SELECTLIST>
							                                            <EXPRESSION>
								                                            <FIELDNAME>DIGITALASSETID</FIELDNAME>
								                                            <ALIAS>DIGITALASSETID</ALIAS>
							                                            </EXPRESSION>                                                                        
						                                            </SELECTLIST>
					                                            </RELATIONSHIP>
				                                            </RELATIONSHIP>
			                                            </RELATIONSHIP>
			                                            <RELATIONSHIP NAME='ELEMENTGROUP_TEXTELEMENT'>
				                                            <SELECTLIST>
					                                            <EXPRESSION>
						                                            <FIELDNAME>TEXTELEMENTID</FIELDNAME>
						                                            <ALIAS>TEXTELEMENTID</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>TEXTTAGNAME</FIELDNAME>
						                                            <ALIAS>TEXTTAGNAME</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>TEXTELEMENTNAME</FIELDNAME>
						                                            <ALIAS>TEXTELEMENTNAME</ALIAS>
					                                            </EXPRESSION>
					                                            <EXPRESSION>
						                                            <FIELDNAME>EDITABLE</FIELDNAME>
						                                            <ALIAS>EDITABLE</ALIAS>
					                                            </EXPRESSION>
					                                            <EXPRESSION>
						                                            <FIELDNAME>ISMULTIPLEALLOWED</FIELDNAME>
						                                            <ALIAS>ISMULTIPLEALLOWED</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>TAGCONFIGURATIONXML</FIELDNAME>
						                                            <ALIAS>TAGCONFIGURATIONXML</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>FIELDNODE</FIELDNAME>
						                                            <ALIAS>FIELDNODE</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
						                                            <FIELDNAME>DATATYPE</FIELDNAME>
						                                            <ALIAS>DATATYPE</ALIAS>
					                                            </EXPRESSION>
                                                                <EXPRESSION>
					                                                <FIELDNAME>DATASOURCE</FIELDNAME>
					                                                <ALIAS>DATASOURCE</ALIAS>
				                                                </EXPRESSION> 	                                                                
				                                            </SELECTLIST>
                                                            <FILTERLIST>
                                                                <FILTER>
			                                                        <EXPRESSION>TEXTELEMENTID</EXPRESSION>
			                                                        <OPERATOR>IN</OPERATOR>
			                                                        <EXPRESSIONVALUE>({5})</EXPRESSIONVALUE>
			                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>			                                                        
		                                                        </FILTER>
	                                                        </FILTERLIST>      
				                                            <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>
					                                            <SELECTLIST>
						                                            <EXPRESSION>
							                                            <FIELDNAME>TEXTELEMENTVALUEID</FIELDNAME>
							                                            <ALIAS>TEXTELEMENTVALUEID</ALIAS>
						                                            </EXPRESSION>
						                                            <EXPRESSION>
							                                            <FIELDNAME>TEXTELEMENTACTUALVALUE</FIELDNAME>
							                                            <ALIAS>TEXTELEMENTACTUALVALUE</ALIAS>
						                                            </EXPRESSION>                                                                     
                                                                    <EXPRESSION>
							                                            <FIELDNAME>ASSETORDER</FIELDNAME>
							                                            <ALIAS>ASSETORDER</ALIAS>
						                                            </EXPRESSION>        
					                                            </SELECTLIST>	
                                                                <FILTERLIST>
						                                            <FILTER>
							                                            <EXPRESSION>ARTWORKID</EXPRESSION>
							                                            <OPERATOR>EQUALTO</OPERATOR>
							                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
							                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
							                                            <RELATIONSHIPNAME>ARTWORK_TEXTELEMENTVALUE</RELATIONSHIPNAME>
						                                            </FILTER>
					                                            </FILTERLIST>				                                           
                                                                <RELATIONSHIP NAME='TEXTELEMENTVALUE_DIGITALASSET'>
                                                                    <SELECTLIST>
						                                                <EXPRESSION>
							                                                <FIELDNAME>DIGITALASSETID</FIELDNAME>
							                                                <ALIAS>DIGITALASSETID</ALIAS>
						                                                </EXPRESSION>                                                                        
					                                                </SELECTLIST>
                                                                </RELATIONSHIP>
				                                            </RELATIONSHIP>
			                                            </RELATIONSHIP>
		                                            </RELATIONSHIP>
	                                            </RELATIONSHIP>
                                            </TARGETENTITY>
                                            <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                        </SEARCH>", ArtworkID, this.Language, this.TenantName, this.UserID, this.SessionID,sElementIds);


                    // The format result overwrites the artwork result in sOutXML.
                    sRetVal = objOMInterface.GetHierarchialData(sFullTextSearchInput.ToString(), ref sOutXML);

                    // If this query fails or returns nothing, no element is rebuilt and nothing is
                    // written; only the OLD_UPDATES marker can still be added further down.
                    if (sRetVal == null && !String.IsNullOrEmpty(sOutXML))
                    {
                        xdoc = new XPathDocument(new StringReader(sOutXML));
                        xnav = xdoc.CreateNavigator();
                        // Only the first FORMAT node is used, and every element path below is
                        // relative to it; if there is no FORMAT node, the whole rebuild is
                        // skipped.
                        xnav = xnav.SelectSingleNode("FORMATCOLLECTION/FORMAT");
                        //Getting the format Details
                        if (xnav != null)
                        {
                            // FORMATID, FORMATTYPE and USAGE are read with .Value directly, so
                            // each node must be present. They feed GenerateArtwork, and FormatType
                            // also goes into the web-service parameter and decides whether HTML
                            // output is skipped.
                            FormatID = xnav.SelectSingleNode("FORMATID").Value;
                            FormatType = xnav.SelectSingleNode("FORMATTYPE").Value;
                            Usage = xnav.SelectSingleNode("USAGE").Value;
                            sUpdatedXml = new StringBuilder(40);
                            // The page update document is opened once; each rebuilt element is
                            // appended inside GROUPELEMENT, and the document is closed after both
                            // loops.
                            sUpdatedXml.Append("<PAGE><GROUPELEMENT>");

                            //Populating the Text
                            xnodeIterator = xnav.Select("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_TEXTELEMENT/TEXTELEMENT");

                            // Text elements are processed first. Each element returned here
                            // carries an ID from the change map, because the query filtered
                            // TEXTELEMENTID by the same ID list.
                            while (xnodeIterator.MoveNext())
                            {
                                // A fresh builder for each element keeps one element's asset IDs
                                // from leaking into the next.
                                sUpdatedFacetIds = new StringBuilder(40);

                                // Only the first TEXTELEMENTVALUE's ASSETORDER is read. An element
                                // without one, or with an empty one, is not asset-based and is
                                // skipped entirely: it gets no page XML and no Change entry.
                                if (xnodeIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/ASSETORDER") != null) 
                                {
                                    AssetOrder = xnodeIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/ASSETORDER").Value;
                                }
                                else
                                {
                                    AssetOrder = null;
                                }

                                // The value before the update, used as PREVIOUSVALUE in the change
                                // entry. It stays null when the element has no TEXTELEMENTVALUE node
                                // yet.
                                sPrevValue = xnodeIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTACTUALVALUE") != null ? xnodeIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTACTUALVALUE").InnerXml : null;

                                if (!String.IsNullOrEmpty(AssetOrder))//For Asset-Based Update
                                {
                                    #region For Asset-BasedUpdate
                                    // Per-element state is reset here; otherwise each of these
                                    // variables would carry over from the previous text element.
                                    bError = false;
                                    OptionValue = null;
                                    SeperatedFacets = null;
                                    sFinalAssetOrder = null;
                                    sWSFacetIds = null;
                                    FinalFacetCnt = 0;
                                    sValidateErrorMessage = null;

                                    // Indexing the map throws if the ID is absent; the IN filter
                                    // built from the same keys is what keeps this lookup in range.
                                    sChangedElement = dictChangedElements[xnodeIterator.Current.SelectSingleNode("TEXTELEMENTID").Value];
                                    // ISMULTIPLEALLOWED is read into sValidateMandatory; a value
                                    // of "1" lets the element be rebuilt even when bError is set.
                                    sValidateMandatory = xnodeIterator.Current.SelectSingleNode("ISMULTIPLEALLOWED").Value;
                                    // InnerXml returns the node's content as text, which is empty
                                    // for an empty node. The node must exist, because ToUpper is
                                    // called on the result.
                                    sDataSource = xnodeIterator.Current.SelectSingleNode("DATASOURCE").InnerXml;

                                    // Counting runs only when a deletion or an expiry is present;
                                    // otherwise bError stays false. The two comparisons are
                                    // independent, so either one alone flags the element: a delete
                                    // value of 2 against a restore value of 1 sets bError, while 1
                                    // against 1 leaves it clear.
                                    if (sChangedElement.Contains("DELETEASSETS") || sChangedElement.Contains("ASSETSEXPIRED"))
                                    {
                                        DeleteAssetsCount = ComputeStringFrequency(sChangedElement, "DELETEASSETS");
                                        RestoreAssetsCount = ComputeStringFrequency(sChangedElement, "RESTOREASSETS");

                                        if (DeleteAssetsCount > RestoreAssetsCount)
                                        {
                                            bError = true;
                                        }

                                        AssetsExpiredCount = ComputeStringFrequency(sChangedElement, "ASSETSEXPIRED");
                                        ReviveAssetsCount = ComputeStringFrequency(sChangedElement, "REVIVEASSETS");

                                        if (AssetsExpiredCount > ReviveAssetsCount)
                                        {
                                            bError = true;
                                        }
                                    }

                                    // && binds tighter than ||, so this reads: not flagged, or
                                    // flagged with ISMULTIPLEALLOWED "1", or a web-service data
                                    // source. A flagged element with any other ISMULTIPLEALLOWED
                                    // value and a non-web-service source goes to the else branch
                                    // and is blanked. A web-service element is always rebuilt
                                    // here.
                                    if (!(bError) || (bError && sValidateMandatory =="1" || sDataSource.ToUpper() == "WEBSERVICE"))
                                    {
                                        // The tag name is sent to GetOption and written as TAGNAME
                                        // in the change entry.
                                        TAGTYPE = xnodeIterator.Current.SelectSingleNode("TEXTTAGNAME").Value;



                                        // The prefix and suffix from ADDITIONALINFO wrap option
                                        // values. When absent they are empty, so concatenation
                                        // leaves the values unchanged.
                                        if (xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGPREFIX") != null)
                                        {
                                            sTagPrefix = xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGPREFIX").Value;
                                        }
                                        else
                                        {
                                            sTagPrefix = String.Empty;
                                        }
                                        if (xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGSUFFIX") != null)
                                        {
                                            sTagSuffix = xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/ADDITIONALINFO/TAGSUFFIX").Value;
                                        }
                                        else
                                        {
                                            sTagSuffix = String.Empty;
                                        }

                                        // The option-value lookup path comes from the tag's own
                                        // configuration. These variables are reset per element, so
                                        // a value read for an earlier element is not reused.
                                        sOptionValueRelationName = null;
                                        sOptionValueRelatedObjectName = null;
                                        sOptionValueColumnName = null;
                                        if (xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/RELATIONSHIPNAME") != null)
                                        {
                                            sOptionValueRelationName = xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/RELATIONSHIPNAME").Value;
                                        }

                                        if (xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/RELATEDOBJECTNAME") != null)
                                        {
                                            sOptionValueRelatedObjectName = xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/RELATEDOBJECTNAME").Value;
                                        }

                                        if (xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/OPTIONVALUECOLUMN") != null)
                                        {
                                            sOptionValueColumnName = xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/OPTIONVALUEINFO/OPTIONVALUECOLUMN").Value;
                                        }


                                        // A partial configuration is discarded. If any of the
                                        // three parts is missing or empty, all three take the
                                        // default path, so a relation and object given without a
                                        // column still end up as
                                        // DIGITALASSET_TAGTAXONOMY/TAGTAXONOMY/OPTIONVALUE.
                                        if ((String.IsNullOrEmpty(sOptionValueRelationName) || String.IsNullOrEmpty(sOptionValueRelatedObjectName) || String.IsNullOrEmpty(sOptionValueColumnName)))
                                        {
                                            sOptionValueRelationName = "DIGITALASSET_TAGTAXONOMY";
                                            sOptionValueRelatedObjectName = "TAGTAXONOMY";
                                            sOptionValueColumnName = "OPTIONVALUE";
                                        }


                                        // Web-service sources take their option value and asset
                                        // list from an external call rather than from the facet
                                        // data.
                                        if (sDataSource.ToUpper() == "WEBSERVICE")
                                        {
                                            // Without a WEBSERVICENAME this branch does nothing:
                                            // OptionValue and the asset lists stay null. The
                                            // element is then written below only if sRetVal still
                                            // holds null from earlier steps, in which case it gets
                                            // an empty value and all of its existing asset links
                                            // are removed.
                                            if (xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/DATASOURCE_CONFIG/WEBSERVICE_CONFIG/WEBSERVICENAME") != null)
                                            {
                                                // GetFacetDataForWSCall builds the call parameter
                                                // for this artwork, in BOOK or ARTWORK form
                                                // depending on IsRelatedToBook, and returns null on
                                                // success.
                                                sRetVal = GetFacetDataForWSCall(ArtworkID, IsRelatedToBook,ref sWSCallParam);
                                                sTagLevelName = xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML/TAGCONFIGURATION/DATASOURCE_CONFIG/WEBSERVICE_CONFIG/WEBSERVICENAME").Value;

                                                if (sRetVal == null)
                                                {
                                                if (IsRelatedToBook)
                                                {
                                                    // The upper-cased format type is inserted just
                                                    // before the closing root tag. For example,
                                                    // FormatType "pdf" turns "...</ARTWORK>" into
                                                    // "...<FORMATTYPE>PDF</FORMATTYPE></ARTWORK>".
                                                    sWSCallParam = sWSCallParam.Replace("</BOOK>", "<FORMATTYPE>" + FormatType.ToUpper() + "</FORMATTYPE></BOOK>");
                                                }
                                                else
                                                {
                                                    sWSCallParam = sWSCallParam.Replace("</ARTWORK>", "<FORMATTYPE>" + FormatType.ToUpper() + "</FORMATTYPE></ARTWORK>");
                                                }
                                               
                                                // GetOption_Webservice is called with "TEXT" and
                                                // returns the text in OptionValue and the asset list
                                                // in sWSFacetIds. Unlike the taxonomy path, the
                                                // prefix and suffix wrap the returned text once as a
                                                // whole rather than each asset's value.
                                                sRetVal = GetOption_Webservice(sWSCallParam, "TEXT",IsRelatedToBook,sTagLevelName, out OptionValue,out sWSFacetIds);

                                                if (!string.IsNullOrEmpty(OptionValue))
                                                {
                                                    OptionValue = sTagPrefix + OptionValue + sTagSuffix;
                                                }

                                                // When the result has an ASSETIDLIST wrapper,
                                                // stripping both tags leaves the ID list:
                                                // "<ASSETIDLIST>5,9</ASSETIDLIST>" becomes "5,9".
                                                // That list serves both as ASSETORDER and as the set
                                                // of links to keep. Without the wrapper both stay
                                                // null, so every existing asset link is removed
                                                // below.
                                                if (sWSFacetIds.Contains("<ASSETIDLIST>"))
                                                {
                                                    SeperatedFacets = sWSFacetIds.Replace("<ASSETIDLIST>", "").Replace("</ASSETIDLIST>", "");
                                                    sFinalAssetOrder = SeperatedFacets;

                                                }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //Getting the options of Text element
                                            ArtworkProducerEngine objArtworkProducerEngine = new ArtworkProducerEngine(this.UserID, this.Language, this.TenantName,this.SolutionName);
                                            string sTagConfigXML = xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML").InnerXml;
                                            // GetOption uses the tag name, the element's
                                            // TAGCONFIGURATIONXML content and TaxonomyDataXML to
                                            // return facet data as a DIGITALASSETCOLLECTION, which
                                            // is searched below for each asset's option value.
                                            sRetVal = objArtworkProducerEngine.GetOption(TAGTYPE, sTagConfigXML, TaxonomyDataXML,IsRelatedToBook,out sFacetDataXML);

                                            // If GetOption fails, the element is not written and
                                            // the error is recorded as a PopulateOptions failure.
                                            // If it succeeds with no data, the element is written
                                            // with an empty value and all of its links are
                                            // removed.
                                            if (sRetVal == null && !String.IsNullOrEmpty(sFacetDataXML))
                                            {
                                                System.Xml.XPath.XPathDocument xpathDoc = null;
                                                System.Xml.XPath.XPathNavigator xpathNav = null;
                                                xpathDoc = new XPathDocument(new StringReader(sFacetDataXML));
                                                xpathNav = xpathDoc.CreateNavigator();
                                                string[] SeperatedFacetAssetIDs;
                                                string sTempOptionValue;

                                                // The stored ASSETORDER decides which assets are
                                                // looked up and in what order; empty entries from
                                                // doubled or trailing commas are dropped.
                                                SeperatedFacetAssetIDs = AssetOrder.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                                XPathNavigator Nav_OptionValue=null;

                                                foreach (string sAssetID in SeperatedFacetAssetIDs)
                                                {
                                                    // The asset ID and the configured names are spliced
                                                    // into the XPath. With the defaults, asset 5 gives
                                                    // DIGITALASSETCOLLECTION/DIGITALASSET[DIGITALASSETID
                                                    // =
                                                    // '5']/DIGITALASSET_TAGTAXONOMY/TAGTAXONOMY/OPTIONVALUE.
                                                    // Only the first match is used, and an asset missing
                                                    // from the facet data contributes nothing.
                                                    Nav_OptionValue= xpathNav.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET[DIGITALASSETID = '" + sAssetID + "']/" + sOptionValueRelationName + "/" + sOptionValueRelatedObjectName + "/" + sOptionValueColumnName);

                                                    if (Nav_OptionValue != null)
                                                    {
                                                        sTempOptionValue = Nav_OptionValue.InnerXml;

                                                        if (!string.IsNullOrEmpty(sTempOptionValue))
                                                        {
                                                            // Each non-empty value is wrapped and appended on a
                                                            // new line, and only such assets are counted and
                                                            // kept. With ASSETORDER "5,7,9", values "Red", ""
                                                            // and "Blue", prefix "[" and suffix "]", OptionValue
                                                            // becomes "[Red]\r\n[Blue]", the ID list becomes
                                                            // "5,9," and FinalFacetCnt is 2. Asset 7 leaves
                                                            // ASSETORDER and, if it is linked, is disassociated
                                                            // below.
                                                            sTempOptionValue = sTagPrefix + sTempOptionValue + sTagSuffix;

                                                            if (!string.IsNullOrEmpty(OptionValue))
                                                            {
                                                                sTempOptionValue = OptionValue + "\r\n" + sTempOptionValue;
                                                            }
                                                            OptionValue = sTempOptionValue;

                                                            if (!String.IsNullOrEmpty(sAssetID))
                                                                sUpdatedFacetIds.AppendFormat("{0},", sAssetID);
                                                            FinalFacetCnt++;
                                                        }
                                                    }
                                                }

                                                // The trailing comma is kept. Later splitting drops
                                                // the resulting empty entry, and the comma lets the
                                                // matching loop below take out the last ID as well.
                                                sFinalAssetOrder = sUpdatedFacetIds.ToString();
                                                SeperatedFacets = sUpdatedFacetIds.ToString();
                                            }
                                        }

                                        // The element is written only when sRetVal is null; on the
                                        // taxonomy path that means GetOption succeeded.
                                        if (sRetVal == null)
                                        {
                                            sUpdatedXml.Append("<TEXTELEMENT MODIFIED='TRUE'>");
                                            sUpdatedXml.AppendFormat("<TEXTELEMENTID>{0}</TEXTELEMENTID>", xnodeIterator.Current.SelectSingleNode("TEXTELEMENTID").Value);
                                            sUpdatedXml.Append("<TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'>");

                                            // A text element without a value gets a new
                                            // TEXTELEMENTVALUE; an existing value is updated in
                                            // place through its TEXTELEMENTVALUEID and flagged
                                            // MODIFIED.
                                            if (xnodeIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE") == null)
                                            {
                                                sUpdatedXml.Append("<TEXTELEMENTVALUE>");
                                            }
                                            else
                                            {
                                                sUpdatedXml.Append("<TEXTELEMENTVALUE MODIFIED='TRUE'>");
                                                sUpdatedXml.AppendFormat("<TEXTELEMENTVALUEID>{0}</TEXTELEMENTVALUEID>", xnodeIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTVALUEID").Value);
                                            }
                                            // OptionValue goes into the XML as it is, and a null
                                            // value formats as empty.
                                            sUpdatedXml.AppendFormat("<TEXTELEMENTACTUALVALUE>{0}</TEXTELEMENTACTUALVALUE>", OptionValue);
                                            sUpdatedXml.AppendFormat("<ASSETORDER>{0}</ASSETORDER>", sFinalAssetOrder);
                                            // The assets currently linked to the value are
                                            // compared with the new list. Links not in the list
                                            // are removed, and matched IDs are taken out of
                                            // SeperatedFacets so they are not linked twice.
                                            xnodeIterator_Asset = xnodeIterator.Current.Select("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTVALUE_DIGITALASSET/DIGITALASSET/DIGITALASSETID");

                                            //Disassociating the Assets that are no longer used
                                            while (xnodeIterator_Asset.MoveNext())
                                            {
                                                // With SeperatedFacets "5,9," and existing links 5
                                                // and 8: for 5, ",5,9,," contains ",5,", so the ID
                                                // is taken out and ",5,9," becomes ",9," and then
                                                // "9,". For 8, ",9,," lacks ",8,", so 8 is
                                                // disassociated. Wrapping both strings in commas
                                                // stops 5 from matching 15.
                                                if (String.IsNullOrEmpty(SeperatedFacets))
                                                {
                                                    sUpdatedXml.AppendFormat("<TEXTELEMENTVALUE_DIGITALASSET  TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TEXTELEMENTVALUE_DIGITALASSET>", xnodeIterator_Asset.Current.Value);
                                                }
                                                else if (!("," + SeperatedFacets + ",").Contains("," + xnodeIterator_Asset.Current.Value + ","))
                                                {
                                                    sUpdatedXml.AppendFormat("<TEXTELEMENTVALUE_DIGITALASSET  TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</TEXTELEMENTVALUE_DIGITALASSET>", xnodeIterator_Asset.Current.Value);
                                                }
                                                else
                                                {
                                                    SeperatedFacets = ("," + SeperatedFacets).Replace("," + xnodeIterator_Asset.Current.Value + ",", ",").Substring(1);
                                                }
                                            }

                                            // Whatever is left in SeperatedFacets is new and gets
                                            // a link; in the example above, that is asset 9.
                                            if (!String.IsNullOrEmpty(SeperatedFacets))
                                            {
                                                string[] SeperatedFacets1 = SeperatedFacets.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                                for (int i = 0; i < SeperatedFacets1.Length; i++)
                                                {
                                                    sUpdatedXml.AppendFormat("<TEXTELEMENTVALUE_DIGITALASSET  TYPE='RELATION'>{0}</TEXTELEMENTVALUE_DIGITALASSET>", SeperatedFacets1[i].ToString());
                                                }
                                            }
                                            sUpdatedXml.Append("</TEXTELEMENTVALUE>");
                                            sUpdatedXml.Append("</TEXTELEMENT_TEXTELEMENTVALUE>");
                                            sUpdatedXml.Append("</TEXTELEMENT>");
                                        }
                                        else
                                        {
                                            // When option retrieval failed, the element gets no
                                            // page XML, but validation still runs and a Change
                                            // entry is still appended for it.
                                            objErrorCommon.AppendError("APENGINE_ARTWORK_GETOPTIONS_FAILED", this.GetType().ToString(), "PopulateOptions", null, sRetVal);
                                        }
                                    }
                                    else //If Assets are deleted and not published or expired
                                    {
                                        // Blanking branch: the element is written with an empty
                                        // value and an empty ASSETORDER, and no asset links are
                                        // written. OptionValue is still null from the reset, so
                                        // MODIFIEDVALUE is empty and FinalFacetCnt is 0 in the
                                        // checks below.
                                        TAGTYPE = xnodeIterator.Current.SelectSingleNode("TEXTTAGNAME").Value;

                                        sUpdatedXml.Append("<TEXTELEMENT MODIFIED='TRUE'>");
                                        sUpdatedXml.AppendFormat("<TEXTELEMENTID>{0}</TEXTELEMENTID>", xnodeIterator.Current.SelectSingleNode("TEXTELEMENTID").Value);
                                        sUpdatedXml.Append("<TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'>");

                                        if (xnodeIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE") == null)
                                        {
                                            sUpdatedXml.Append("<TEXTELEMENTVALUE>");
                                        }
                                        else
                                        {
                                            sUpdatedXml.Append("<TEXTELEMENTVALUE MODIFIED='TRUE'>");
                                            sUpdatedXml.AppendFormat("<TEXTELEMENTVALUEID>{0}</TEXTELEMENTVALUEID>", xnodeIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTVALUEID").Value);
                                        }
                                        sUpdatedXml.AppendFormat("<TEXTELEMENTACTUALVALUE></TEXTELEMENTACTUALVALUE>");
                                        sUpdatedXml.Append("<ASSETORDER></ASSETORDER>");
                                        sUpdatedXml.Append("</TEXTELEMENTVALUE>");
                                        sUpdatedXml.Append("</TEXTELEMENT_TEXTELEMENTVALUE>");
                                        sUpdatedXml.Append("</TEXTELEMENT>");
                                    }

                                    #region Validation
                                    //Validate the Text
                                    ReturnValidationDetails(xnodeIterator.Current, out sValidateDataType, out bValidateLength, out iValidateLength, out bValidateRange,
                                        out iValidateRangeFrom, out iValidateRangeTo, out iValidateDefaultCnt);

                                    // Validation runs for every asset-based text element,
                                    // whichever branch was taken. ReturnValidationDetails reads
                                    // the rules from the element node, and the data type check
                                    // sees the final OptionValue, which may be null.
                                    if (!IsValidDataType(sValidateDataType, OptionValue))
                                    {
                                        // Failure tokens are concatenated, so a type failure plus
                                        // a length failure give
                                        // "$AL$INVALID_DATATYPE$AL$$AL$INVALID_LENGTH$AL$".
                                        sValidateErrorMessage += "$AL$INVALID_DATATYPE$AL$";
                                    }

                                    // The range check applies to the number of assets that
                                    // produced a value, passed as strings together with the
                                    // configured bounds.
                                    if (bValidateRange && !IsValidRange(FinalFacetCnt.ToString(), iValidateRangeFrom.ToString(), iValidateRangeTo.ToString()))
                                    {
                                        sValidateErrorMessage += "$AL$INVALID_RANGE$AL$";
                                    }

                                    // Length is checked only when there is a value, so an empty
                                    // result never fails on length.
                                    if (!string.IsNullOrEmpty(OptionValue))
                                    {
                                        if (bValidateLength && !IsValidLength(OptionValue, iValidateLength))
                                        {
                                            sValidateErrorMessage += "$AL$INVALID_LENGTH$AL$";
                                        }
                                    }

                                    //If there is a validation error publish it to artwork
                                    if (!String.IsNullOrEmpty(sValidateErrorMessage))
                                    {
                                        // A failed validation yields an entry with
                                        // ERROROCCURED="TRUE", which later adds ERRORPRESENT to
                                        // the regeneration XML. The previous and new values pass
                                        // through TrimAndReplaceSpecialChars before going into the
                                        // attributes, while the tag and element names are inserted
                                        // as read.
                                        Change += "<ELEMENT ELEMENTID=\"" + xnodeIterator.Current.SelectSingleNode("TEXTELEMENTID").Value + "\" TAGNAME=\"" + TAGTYPE + "\" ELEMENTNAME=\"" + xnodeIterator.Current.SelectSingleNode("TEXTELEMENTNAME").Value +
                                            "\" TAGTYPE=\"TEXT\" ERRORSTRING=\"" + sValidateErrorMessage + "\" ERROROCCURED=\"TRUE\" PREVIOUSVALUE=\"" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(sPrevValue) + "\" MODIFIEDVALUE=\"" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(OptionValue) + "\"/>";
                                    }
                                    else
                                    {
                                        // Without validation errors the entry reads TEXT_UPDATED,
                                        // and this holds for a blanked element too.
                                        Change += "<ELEMENT ELEMENTID=\"" + xnodeIterator.Current.SelectSingleNode("TEXTELEMENTID").Value + "\" TAGNAME=\"" + TAGTYPE + "\" ELEMENTNAME=\"" + xnodeIterator.Current.SelectSingleNode("TEXTELEMENTNAME").Value +
                                            "\" TAGTYPE=\"TEXT\" ERRORSTRING=\"TEXT_UPDATED\" PREVIOUSVALUE=\"" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(sPrevValue) + "\" MODIFIEDVALUE=\"" + Welbeza.ALCommon.TrimAndReplaceSpecialChars(OptionValue) + "\"/>";
                                    }
                                    #endregion

                                    #endregion
                                }
                            }

                            //For Formats with Elements
                            xnodeIterator = xnav.Select("FORMAT_ARTWORKPAGE/ARTWORKPAGE/ARTWORKPAGE_ELEMENTGROUP/ELEMENTGROUP/ELEMENTGROUP_GRAPHICELEMENT/GRAPHICELEMENT");
                            // Graphic elements follow. There is no ASSETORDER gate here: every
                            // graphic element returned by the filtered query is processed.
                            while (xnodeIterator.MoveNext())
                            {
                                bError = false;
                                // The same lookup rule applies as for text elements: the ID must
                                // be a map key, which the IN filter ensures.
                                sChangedElement = dictChangedElements[xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value];

                                // The same delete/restore and expiry/revive comparison flags the
                                // element. Unlike text elements, there is no ISMULTIPLEALLOWED or
                                // web-service exception, so any flagged graphic element is
                                // cleared.
                                if (sChangedElement.Contains("DELETEASSETS") || sChangedElement.Contains("ASSETSEXPIRED"))
                                {
                                    DeleteAssetsCount = ComputeStringFrequency(sChangedElement, "DELETEASSETS");
                                    RestoreAssetsCount = ComputeStringFrequency(sChangedElement, "RESTOREASSETS");

                                    if (DeleteAssetsCount > RestoreAssetsCount)
                                    {
                                        bError = true;
                                    }

                                    AssetsExpiredCount = ComputeStringFrequency(sChangedElement, "ASSETSEXPIRED");
                                    ReviveAssetsCount = ComputeStringFrequency(sChangedElement, "REVIVEASSETS");

                                    if (AssetsExpiredCount > ReviveAssetsCount)
                                    {
                                        bError = true;
                                    }
                                }

                                if (!(bError))
                                {
                                    // OptionValue is reset so that a value from the text loop or
                                    // the previous graphic cannot carry over.
                                    OptionValue = null;
                                    TAGTYPE = xnodeIterator.Current.SelectSingleNode("GRAPHICTAGNAME").Value;
                                    string sTagConfigXML = xnodeIterator.Current.SelectSingleNode("TAGCONFIGURATIONXML").InnerXml;

                                    //Getting the options of Graphic element
                                    ArtworkProducerEngine objArtworkProducerEngine = new ArtworkProducerEngine(this.UserID, this.Language, this.TenantName, this.SolutionName);
                                    // GetOption is called even when the tag configuration is
                                    // empty; its facet data decides below whether the current
                                    // asset still qualifies.
                                    sRetVal = objArtworkProducerEngine.GetOption(TAGTYPE, sTagConfigXML, TaxonomyDataXML,IsRelatedToBook,out sFacetDataXML);

                                    if (xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEINFO_DIGITALASSET/DIGITALASSET/DIGITALASSETID") != null)
                                    {
                                        // The first linked DIGITALASSETID is taken as the
                                        // element's current asset. An element with no asset gets
                                        // an empty string, so the Contains test below always has a
                                        // string.
                                        OptionValue = xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEINFO_DIGITALASSET/DIGITALASSET/DIGITALASSETID").Value;

                                    }
                                    else
                                    {
                                        OptionValue = "";
                                    }

                                    //If there is no search on Graphic element
                                    if (String.IsNullOrEmpty(sTagConfigXML))
                                    {
                                        // With no tag configuration there is no search, so the
                                        // current asset is kept. If there is one, the cache is
                                        // told to update the graphic tag with that asset and
                                        // PENDING status. An IMAGE_UPDATED entry is written either
                                        // way, and no page XML is produced for the element.
                                        if (!String.IsNullOrEmpty(OptionValue))
                                        {
                                            ArtworkProducerCache objArtworkProducerCache = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);
                                            // ModifyGraphicTagValue returns false on failure. The
                                            // error goes to objErrorCommon and sRetVal becomes the
                                            // error collection, which the next element's GetOption
                                            // call overwrites.
                                            if (!objArtworkProducerCache.ModifyGraphicTagValue(ArtworkID, xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value, OptionValue, ArtworkProducerCache.GraphicTagUpdateType.ASSET, ArtworkProducerCache.GraphicTagUpdateStatus.PENDING, false))
                                            {
                                                objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtworkForDAMChanges", null, sRetVal);
                                                sRetVal = objErrorCommon.ErrorCollectionXML;
                                            }
                                        }
                                        Change += "<ELEMENT ELEMENTID=\"" + xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value + "\" TAGNAME=\"" + TAGTYPE + "\" ELEMENTNAME=\"" + xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTNAME").Value +
                                    "\" TAGTYPE=\"GRAPHIC\" ERRORSTRING=\"IMAGE_UPDATED\" ASSETID=\"" + OptionValue + "\"/>";
                                    }
                                    else if (sRetVal == null && !String.IsNullOrEmpty(sFacetDataXML) && sFacetDataXML.Contains(OptionValue))
                                    {
                                        // Second case: the search succeeded and the current asset
                                        // ID appears in the facet XML text, checked as a plain
                                        // substring. The asset is kept exactly as in the case
                                        // above, with a cache update and an IMAGE_UPDATED entry
                                        // but no page XML.
                                        if (!String.IsNullOrEmpty(OptionValue))
                                        {
                                            ArtworkProducerCache objArtworkProducerCache = new ArtworkProducerCache(this.UserID, this.Language, this.TenantName);
                                            if (!objArtworkProducerCache.ModifyGraphicTagValue(ArtworkID, xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value, OptionValue, ArtworkProducerCache.GraphicTagUpdateType.ASSET, ArtworkProducerCache.GraphicTagUpdateStatus.PENDING, false))
                                            {
                                                objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtworkForDAMChanges", null, sRetVal);
                                                sRetVal = objErrorCommon.ErrorCollectionXML;
                                            }
                                        }

                                        Change += "<ELEMENT ELEMENTID=\"" + xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value + "\" TAGNAME=\"" + TAGTYPE + "\" ELEMENTNAME=\"" + xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTNAME").Value +
                                        "\" TAGTYPE=\"GRAPHIC\" ERRORSTRING=\"IMAGE_UPDATED\" ASSETID=\"" + OptionValue + "\"/>";
                                    }
                                    else if (sRetVal == null)
                                    {
                                        // Third case: the search succeeded but the current asset
                                        // is not found in the facet data, or that data is empty.
                                        // The image is removed: NOIMAGE is set to 1, the old asset
                                        // link is dropped, and an IMAGE_REMOVED entry flagged
                                        // ERROROCCURED is added.
                                        sUpdatedXml.Append("<GRAPHICELEMENT MODIFIED='TRUE'>");
                                        sUpdatedXml.AppendFormat("<GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>", xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value);
                                        sUpdatedXml.Append("<GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO TYPE='RELATION'>");

                                        if (xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE") == null)
                                        {
                                            sUpdatedXml.Append("<GRAPHICELEMENTVALUE>");
                                        }
                                        else
                                        {
                                            sUpdatedXml.Append("<GRAPHICELEMENTVALUE MODIFIED='TRUE'>");
                                            sUpdatedXml.AppendFormat("<GRAPHICELEMENTVALUEID>{0}</GRAPHICELEMENTVALUEID>", xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEID").Value);
                                        }
                                        sUpdatedXml.Append("<NOIMAGE>1</NOIMAGE>");

                                        // The disassociate relation is written only when the
                                        // element had a current asset.
                                        if (!String.IsNullOrEmpty(OptionValue))
                                            sUpdatedXml.AppendFormat("<GRAPHICELEMENTVALUEINFO_DIGITALASSET TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</GRAPHICELEMENTVALUEINFO_DIGITALASSET>", OptionValue);

                                        sUpdatedXml.Append("</GRAPHICELEMENTVALUE>");
                                        sUpdatedXml.Append("</GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO>");
                                        sUpdatedXml.Append("<GRAPHICELEMENT_NOPHOTO></GRAPHICELEMENT_NOPHOTO>");
                                        sUpdatedXml.Append("</GRAPHICELEMENT>");

                                        Change += "<ELEMENT ELEMENTID=\"" + xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value + "\" TAGNAME=\"" + TAGTYPE + "\" ELEMENTNAME=\"" + xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTNAME").Value +
                                        "\" TAGTYPE=\"GRAPHIC\" ERRORSTRING=\"IMAGE_REMOVED\" ERROROCCURED=\"TRUE\"/>";
                                    }
                                    else
                                    {
                                        // GetOption failed: the error is recorded, and the element
                                        // gets neither page XML nor a Change entry.
                                        objErrorCommon.AppendError("APENGINE_ARTWORK_GETOPTIONS_FAILED", this.GetType().ToString(), "PopulateOptions", null, sRetVal);
                                    }

                                }
                                else //If Assets are deleted and not published or expired
                                {
                                    // Flagged graphic elements are cleared regardless of the
                                    // search result. Unlike the third case above, no disassociate
                                    // relation is written for the current asset.
                                    TAGTYPE = xnodeIterator.Current.SelectSingleNode("GRAPHICTAGNAME").Value;

                                    sUpdatedXml.Append("<GRAPHICELEMENT MODIFIED='TRUE'>");
                                    sUpdatedXml.AppendFormat("<GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>", xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value);
                                    sUpdatedXml.Append("<GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO TYPE='RELATION'>");

                                    if (xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE") == null)
                                    {
                                        sUpdatedXml.Append("<GRAPHICELEMENTVALUE>");
                                    }
                                    else
                                    {
                                        sUpdatedXml.Append("<GRAPHICELEMENTVALUE MODIFIED='TRUE'>");
                                        sUpdatedXml.AppendFormat("<GRAPHICELEMENTVALUEID>{0}</GRAPHICELEMENTVALUEID>", xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEID").Value);
                                    }
                                    sUpdatedXml.Append("<NOIMAGE>1</NOIMAGE>");
                                    sUpdatedXml.Append("</GRAPHICELEMENTVALUE>");
                                    sUpdatedXml.Append("</GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO>");
                                    sUpdatedXml.Append("<GRAPHICELEMENT_NOPHOTO></GRAPHICELEMENT_NOPHOTO>");
                                    sUpdatedXml.Append("</GRAPHICELEMENT>");


                                    // This is the same IMAGE_REMOVED error entry as in the third
                                    // case, so the artwork will be marked ERRORPRESENT.
                                    Change += "<ELEMENT ELEMENTID=\"" + xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value + "\" TAGNAME=\"" + TAGTYPE + "\" ELEMENTNAME=\"" + xnodeIterator.Current.SelectSingleNode("GRAPHICELEMENTNAME").Value +
                                    "\" TAGTYPE=\"GRAPHIC\" ERRORSTRING=\"IMAGE_REMOVED\" ERROROCCURED=\"TRUE\"/>";
                                }
                            }
                            // Closes the page XML, which is well formed even when no element was
                            // appended.
                            sUpdatedXml.Append("</GROUPELEMENT></PAGE>");
                            // From here on OptionValue holds the page XML. Everything below,
                            // including both writes, regeneration, logging and the NEW_UPDATES
                            // marker, runs only when Change has at least one entry.
                            OptionValue = sUpdatedXml.ToString();

                            //Regenrating
                            if (!String.IsNullOrEmpty(Change))
                            {
                                //Formatting
                                Change = "<ARTWORK><ARTWORKID>" + ArtworkID + "</ARTWORKID><REGENERATE>0</REGENERATE><REGENERATIONXML><MODIFIED_ELEMENTS><POSTPROCESS>" + Change + "</POSTPROCESS></MODIFIED_ELEMENTS></REGENERATIONXML></ARTWORK>";
                                //Adding the error flag as there is a modification incomplete.
                                if (Change.Contains("ERROROCCURED=\"TRUE\""))
                                {
                                    // By this point Change has been wrapped into
                                    // ARTWORK/REGENERATIONXML/MODIFIED_ELEMENTS/POSTPROCESS with
                                    // REGENERATE 0. A single ERROROCCURED entry is enough to
                                    // insert ERRORPRESENT 1 just before REGENERATE.
                                    Change =Change.Replace("<REGENERATE>", "<ERRORPRESENT>1</ERRORPRESENT><REGENERATE>");
                                }
                                //If there is any error in the incremental update (Upd-I), Need to retain the Upd-O as well.
                                if (bOldUpdate)
                                {
                                    // The old entries kept in removedElementsXML are inserted
                                    // before the closing POSTPROCESS tag, after the new ones, so
                                    // writing this list keeps pending results for elements that
                                    // were not reprocessed in this run. A null removedElementsXML
                                    // adds nothing.
                                    Change = Change.Replace("</POSTPROCESS>", removedElementsXML + "</POSTPROCESS>");
                                }

                                // UpdateArtwork(ref Change, true) writes the regeneration XML; a
                                // failure is recorded but does not stop the page update.
                                sRetVal = UpdateArtwork(ref Change, true);
                                if (sRetVal != null)
                                {
                                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_FAILED", this.GetType().ToString(), "UpdateArtworkForDAMChanges", null, sRetVal);
                                }

                                //Updating the artworkpages
                                sRetVal = UpdateArtwork(ArtworkID, ref OptionValue);

                                // The second overload writes the page XML for the artwork. Its
                                // result alone, not the first call's, decides whether
                                // GenerateArtwork runs.
                                if (sRetVal != null)
                                {
                                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_FAILED", this.GetType().ToString(), "UpdateArtworkForDAMChanges", null, sRetVal);
                                }

                                //Publishing Xml. The Xml does not support HTML or Book
                                if (sRetVal == null && !IsRelatedToBook && String.Compare(FormatType,"HTML",true)!=0 )
                                {
                                    // Output is regenerated only for artworks not tied to a book
                                    // and for formats other than HTML, compared without regard to
                                    // case. GenerateArtwork's return value is not inspected,
                                    // because sRetVal is replaced on the next line.
                                    sRetVal = GenerateArtwork(FormatID, FormatType, Usage, ArtworkID);
                                }

                                //Log in jobqueue
                                sRetVal = objErrorCommon.ErrorCollectionXML;
                                // sRetVal now holds objErrorCommon's collected errors. When that
                                // is not null, they are logged once against the artwork as
                                // ARTWORK_JOBERROR, and the method still returns null.
                                if (sRetVal != null)
                                {
                                    ArtworkProducerCommon objArtworkProducer = new ArtworkProducerCommon(this.UserID, this.Language, this.TenantName, this.SolutionName);
                                    objArtworkProducer.LogError("ArtworkProducer", sRetVal, Welbeza.ErrorType.ServerSideError, ArtworkID, "ARTWORK_JOBERROR");
                                }

                                // NEW_UPDATES is added whenever Change had entries, whether or not
                                // the writes succeeded.
                                UpdatedList += "$AL$NEW_UPDATES$AL$";
                            }
                        }
                    }
                }
                if (bOldUpdate)
                {
                    // OLD_UPDATES is added whenever earlier POSTPROCESS entries existed,
                    // independently of any new work. A run with both appends
                    // "$AL$NEW_UPDATES$AL$$AL$OLD_UPDATES$AL$" to the caller's value, and a null
                    // starting value is treated as empty.
                    UpdatedList += "$AL$OLD_UPDATES$AL$";
                }

            }
            catch
            {
                // throw; rethrows the original exception with its stack trace; the method does no
                // cleanup of its own.
                throw;
            }

            // Every normal exit returns null, so callers learn about errors from the job error log
            // and UpdatedList, not from this value.
            return null;
        }
    }
}
