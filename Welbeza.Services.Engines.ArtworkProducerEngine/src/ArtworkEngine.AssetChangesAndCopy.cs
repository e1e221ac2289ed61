/*
 * Marks artworks for regeneration when a digital asset changes, and makes a new digital asset from
 * an existing one's current renditions. UpdateArtworksForMultipleAssetChanges splits a comma list
 * of asset IDs and runs UpdateArtworksForAssetChanges for each ID. That method searches for
 * artworks tied to the asset directly or through a text element's ASSETORDER, writes each one back
 * with REGENERATE set and the affected element IDs appended to its REGENERATIONXML PREPROCESS
 * list, then flags the artwork's book when that update succeeds. Both CopyDigitalAsset overloads
 * read the asset's description and the file path and format of its original, preview and thumbnail
 * renditions, then pass them to CreateDigitalAsset. Errors travel as XML strings, and a null or
 * empty return means success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.XPath;
using Welbeza;
using Welbeza.Framework;
using System.Drawing.Imaging;



namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine : ALBaseEngine
    {
        #region UpdateArtworksForAssetChanges

        /// <summary>
        /// This method gets all the ARTWORK of the ASSET using an ASSETID
        /// Artwork is searched using the ID filter and by checking ASSETORDER which should contain the ASSETID
        /// </summary>
        /// <param name="AssetID">Digital Asset ID which has been modified</param>
        /// <param name="JobType">APPLYFILTCACHING or APPLYINFOUPDATE or APPLYENTITYANALYSISUPDATE or APPLYIMAGERECOGNITION or APPLYNLP</param>
        /// <returns>Return error if regeneration fails or job is not added to Queue</returns>
        public string UpdateArtworksForAssetChanges(string AssetID, string JobType)
        {
            // Receives the error text from GetHierarchialData, where null means the search worked;
            // on failure it is replaced with the error collection XML and returned.
            string strSearchRequest = null;
            // sbArtworkXML is rebuilt from scratch for every artwork found, so no artwork's update
            // XML carries another artwork's elements.
            StringBuilder sbXMLRequest = null, sbArtworkXML = null;
            OMInterface objOMInterface = null;
            // Passed by ref to the update call, which may change it; it is reassigned for every
            // artwork anyway.
            string strArtworkUpdateXML = null;
            XPathDocument xpdDoc = null;
            XPathNavigator xpnRoot = null, xpnTemp = null;
            XPathNodeIterator xpniArtwork = null;
            XPathNodeIterator xpniElementIterator = null, xpniClipArtIterator = null;
            string strBookUpdateXML = null;
            // strErr starts as null, so the method returns null when no update fails. C#
            // concatenation treats a null string as empty, so the first += leaves just the
            // appended response.
            string strResponse = null, strStatus = null, strErr = null;
            // Starts empty and receives the search result by ref; if nothing is written into it,
            // the emptiness check below skips all processing.
            string strExistingXML = "";
            // Collects the ELEMENT tags for the current artwork; it is cleared at the top of each
            // loop pass.
            string strElement = null;
            

            // Built from the engine's user, language and tenant and used only for the search; the
            // updates go through CreateAndUpdateDataWithoutAccessControlCheck.
            objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

            try
            {

                //This is a complex query where the filters are specified indirectly two levels below
                sbXMLRequest = new StringBuilder(40);

                // Searches ARTWORK for ARTWORKID and REGENERATIONXML. Filter 1 matches artworks
                // linked to the asset through ARTWORK_DIGITALASSET. Filter 2 matches artworks
                // whose text element values have an ASSETORDER containing the ID, and the
                // combination ORs them. The nested relationships return the graphic element values
                // that reference the asset with their graphic element IDs, the matching text
                // element values with their text element IDs, and the owning spread and book.
                // AssetID fills all four {0} slots, and the engine's session values fill
                // SESSIONINFO.
                sbXMLRequest.AppendFormat(@"<SEARCH>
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
                                                        <FILTERID>1</FILTERID>
			                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
			                                            <OPERATOR>EQUALTO</OPERATOR>
			                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                            <RELATIONSHIPNAME>ARTWORK_DIGITALASSET</RELATIONSHIPNAME>
		                                            </FILTER>
                                                    <FILTER>
                                                        <FILTERID>2</FILTERID>        
			                                            <EXPRESSION>ASSETORDER</EXPRESSION>
			                                            <OPERATOR>CONTAINS</OPERATOR>
			                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
			                                            <RELATIONSHIPNAME>ARTWORK_TEXTELEMENTVALUE</RELATIONSHIPNAME>
		                                            </FILTER>
                                                    <FILTERCOMBINATION>((1) OR (2))</FILTERCOMBINATION>
	                                            </FILTERLIST>
                                                <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENTVALUEINFO'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>GRAPHICELEMENTVALUEID</FIELDNAME>
		                                                    <ALIAS>GRAPHICELEMENTVALUEID</ALIAS>
	                                                    </EXPRESSION>		                                            
                                                    </SELECTLIST>
                                                     <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
				                                            <OPERATOR>EQUALTO</OPERATOR>
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            <RELATIONSHIPNAME>GRAPHICELEMENTVALUEINFO_DIGITALASSET</RELATIONSHIPNAME>				                                            
			                                            </FILTER>
		                                            </FILTERLIST>
                                                    <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>
                                                        <SELECTLIST>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
		                                                        <ALIAS>GRAPHICELEMENTID</ALIAS>
	                                                        </EXPRESSION>		                                            
                                                        </SELECTLIST>            
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>     
                                                <RELATIONSHIP NAME='ARTWORK_TEXTELEMENTVALUE'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>TEXTELEMENTVALUEID</FIELDNAME>
		                                                    <ALIAS>TEXTELEMENTVALUEID</ALIAS>
	                                                    </EXPRESSION>		                                            
                                                    </SELECTLIST>
                                                     <FILTERLIST>
			                                            <FILTER>
				                                            <EXPRESSION>ASSETORDER</EXPRESSION>
				                                            <OPERATOR>CONTAINS</OPERATOR>
				                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
				                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>				                                            
			                                            </FILTER>
		                                            </FILTERLIST>
                                                    <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>
                                                        <SELECTLIST>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>TEXTELEMENTID</FIELDNAME>
		                                                        <ALIAS>TEXTELEMENTID</ALIAS>
	                                                        </EXPRESSION>		                                            
                                                        </SELECTLIST>            
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP> 
                                                <RELATIONSHIP NAME='SPREAD_ARTWORK'>
                                                    <SELECTLIST>
	                                                    <EXPRESSION>
		                                                    <FIELDNAME>SPREADID</FIELDNAME>
		                                                    <ALIAS>SPREADID</ALIAS>
	                                                    </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='BOOK_SPREAD'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>BOOKID</FIELDNAME>
                                                                <ALIAS>BOOKID</ALIAS>
                                                            </EXPRESSION>                                                            
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>                
                                                </RELATIONSHIP>                                           
                                            </TARGETENTITY>
                                            <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                        </SEARCH>", AssetID, this.Language, this.TenantName, this.UserID, this.SessionID);

                
                #region Find if any artworks are linked to the DigitalAsset

                // A non-null return means the search failed. It is turned into error-collection
                // XML here and returned to the caller, so no artwork is updated after a failure.
                strSearchRequest = objOMInterface.GetHierarchialData(sbXMLRequest.ToString(), ref strExistingXML);

                if (strSearchRequest != null)
                {
                    // Records the failure under the GETARTWORKDETAILS_FAILED code, together with
                    // the class name, the method name and the raw search error text.
                    objErrorCommon.AppendError("APENGINE_ARTWORK_GETARTWORKDETAILS_FAILED", this.GetType().ToString()
                        , "UpdateArtworksForAssetChanges", null, strSearchRequest);
                    // The caller gets objErrorCommon's error collection XML rather than the raw
                    // search text, and no artwork is touched.
                    strSearchRequest = objErrorCommon.ErrorCollectionXML;
                    return strSearchRequest;
                }

                // A null or empty result skips everything and the method returns null. A
                // collection with no ARTWORK nodes reaches the loop but makes no calls.
                if (!string.IsNullOrEmpty(strExistingXML))
                {
                    // XPathDocument is read-only, so each update is built as a new string rather
                    // than by editing this document.
                    xpdDoc = new XPathDocument(new StringReader(strExistingXML));
                    xpnRoot = xpdDoc.CreateNavigator();

                    // The XPaths below follow the search's relationship nesting: each ARTWORK node
                    // holds its own ARTWORKID and REGENERATIONXML, plus relationship elements that
                    // wrap the related entity nodes.
                    xpniArtwork = xpnRoot.Select("ARTWORKCOLLECTION/ARTWORK");

                    if (xpniArtwork != null)
                    {
                        // Makes one UPDATEDATA call per artwork. With three matching artworks that
                        // is three artwork updates plus up to three book updates. A failing
                        // artwork does not stop the loop.
                        while (xpniArtwork.MoveNext())
                        {
                            strElement="";
                            // The update XML names only the artwork ID, the REGENERATE flag and a
                            // rebuilt REGENERATIONXML. No other artwork field is sent.
                            sbArtworkXML = new StringBuilder();
                            sbArtworkXML.Append("<ARTWORK>");
                            // ARTWORKID is in the search's select list, so every returned ARTWORK
                            // node is expected to carry it.
                            sbArtworkXML.AppendFormat("<ARTWORKID>{0}</ARTWORKID>", xpniArtwork.Current.SelectSingleNode("ARTWORKID").Value);
                            // Every matched artwork is flagged for regeneration. This includes one
                            // found only through ARTWORK_DIGITALASSET, which may yield no element
                            // IDs and so adds no new ELEMENT tags.
                            sbArtworkXML.AppendFormat("<REGENERATE>1</REGENERATE>");

                            // Reaches the TEXTELEMENTID of each text element whose value's
                            // ASSETORDER contained the asset ID in the search.
                            xpniElementIterator = xpniArtwork.Current.Select(@"ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT/TEXTELEMENTID");
                            // Reaches the GRAPHICELEMENTID of each graphic element whose value's
                            // DIGITALASSETID equals the asset ID.
                            xpniClipArtIterator = xpniArtwork.Current.Select(@"ARTWORK_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT/GRAPHICELEMENTID");

                            // Text elements take priority. If an artwork has both text and graphic
                            // hits, only the TEXT elements are recorded in this pass, and the
                            // graphic iterator is never read.
                            if (xpniElementIterator.Count > 0)
                            {
                                while (xpniElementIterator.MoveNext())
                                {
                                    // Example: AssetID A7, JobType APPLYNLP and text elements T1
                                    // and T2 give two tags, one with ELEMENTTYPE TEXT and
                                    // ELEMENTID T1 and one with ELEMENTID T2. Both carry
                                    // PREVIOUSASSETID A7 and JOBTYPE APPLYNLP.
                                    strElement += "<ELEMENT PREVIOUSASSETID=\"" + AssetID + "\" JOBTYPE=\"" + JobType + "\" ELEMENTTYPE=\"TEXT\" ELEMENTID=\"" + xpniElementIterator.Current.Value + "\" />";
                                }
                            }
                            else if (xpniClipArtIterator.Count > 0)
                            {
                                while (xpniClipArtIterator.MoveNext())
                                {
                                    // Same tag shape as the text branch, with ELEMENTTYPE GRAPHIC
                                    // and the graphic element ID.
                                    strElement += "<ELEMENT PREVIOUSASSETID=\"" + AssetID + "\" JOBTYPE=\"" + JobType + "\" ELEMENTTYPE=\"GRAPHIC\" ELEMENTID=\"" + xpniClipArtIterator.Current.Value + "\" />";
                                }
                            }

                            // Entries already waiting in PREPROCESS are kept, and the new tags go
                            // after them. Running the method twice for the same asset therefore
                            // appends the same ELEMENT tags twice, since nothing here removes
                            // duplicates.
                            if (xpniArtwork.Current.SelectSingleNode("REGENERATIONXML/MODIFIED_ELEMENTS/PREPROCESS") != null)
                            {
                                // Example: an existing PREPROCESS with one ELEMENT for T9, plus
                                // new tags for T1 and T2, gives a PREPROCESS holding T9, T1, T2 in
                                // that order. InnerXml keeps the old children as markup, so they
                                // are copied verbatim.
                                sbArtworkXML.AppendFormat("<REGENERATIONXML><MODIFIED_ELEMENTS><PREPROCESS>{0}{1}</PREPROCESS></MODIFIED_ELEMENTS></REGENERATIONXML>", xpniArtwork.Current.SelectSingleNode("REGENERATIONXML/MODIFIED_ELEMENTS/PREPROCESS").InnerXml, strElement);
                            }
                            else
                            {
                                // With no earlier PREPROCESS, the new list holds only this run's
                                // tags. It is an empty PREPROCESS element when no element ID was
                                // found.
                                sbArtworkXML.AppendFormat("<REGENERATIONXML><MODIFIED_ELEMENTS><PREPROCESS>{0}</PREPROCESS></MODIFIED_ELEMENTS></REGENERATIONXML>", strElement);
                            }

                            // Besides the PREPROCESS contents, only an existing POSTPROCESS is
                            // carried into the new REGENERATIONXML. Other children of the old
                            // MODIFIED_ELEMENTS or REGENERATIONXML are not copied.
                            if (xpniArtwork.Current.SelectSingleNode("REGENERATIONXML/MODIFIED_ELEMENTS/POSTPROCESS") != null)
                            {
                                // Inserts the whole POSTPROCESS element (OuterXml, tags included)
                                // just before the closing MODIFIED_ELEMENTS tag, so it follows the
                                // new PREPROCESS. StringBuilder.Replace changes every occurrence
                                // of that closing tag in the builder.
                                sbArtworkXML.Replace("</MODIFIED_ELEMENTS>", xpniArtwork.Current.SelectSingleNode("REGENERATIONXML/MODIFIED_ELEMENTS/POSTPROCESS").OuterXml + "</MODIFIED_ELEMENTS>");
                            }

                            // The ARTWORK element is closed only after the POSTPROCESS insert, so
                            // the Replace above works on the REGENERATIONXML already in place.
                            sbArtworkXML.Append("</ARTWORK>");

                            strArtworkUpdateXML = sbArtworkXML.ToString();
                            // Writes the rebuilt artwork at once, through the variant whose name
                            // says it skips the access control check.
                            strResponse = ArtworkProducerEngine.CreateAndUpdateDataWithoutAccessControlCheck(ref strArtworkUpdateXML, "UPDATEDATA", this.UserID, this.Language, this.TenantName);
                            // An empty response is treated as success and leads to the book flag.
                            // A non-empty response whose ERRORTYPE is not ERROR is neither
                            // collected nor followed by a book update.
                            if (!string.IsNullOrEmpty(strResponse))
                            {
                                // GetInnerValue reads the ERRORTYPE value from the response. A
                                // response without that tag leaves strStatus null, and the null
                                // check below skips it.
                                strStatus = Welbeza.ALCommon.GetInnerValue(ref strResponse, "<ERRORTYPE>", "</ERRORTYPE>");
                                // ToUpper makes the comparison case-insensitive, so "Error" and
                                // "error" also count as failures.
                                if ((strStatus != null) && (strStatus.ToUpper() == "ERROR"))
                                {
                                    // Whole error responses are concatenated as they are and
                                    // wrapped once after the loop.
                                    strErr += strResponse;
                                }
                            }
                            else
                            {
                                //At present, artworks inside a spread inside a book will still be individually regenerated
                                xpnTemp = xpniArtwork.Current.SelectSingleNode("SPREAD_ARTWORK/SPREAD/BOOK_SPREAD/BOOK/BOOKID");
                                // Only artworks that sit in a spread inside a book get a book
                                // update. SelectSingleNode takes the first BOOKID if several are
                                // returned.
                                if (xpnTemp != null)
                                {
                                    // The book is only flagged with REGENERATE 1; its ID is the
                                    // only other value sent.
                                    strBookUpdateXML = "<BOOK><BOOKID>" + xpnTemp.Value + "</BOOKID><REGENERATE>1</REGENERATE></BOOK>";
                                    // The book update's response goes into strResponse, which is
                                    // not added to strErr and is reassigned on the next artwork.
                                    strResponse = ArtworkProducerEngine.CreateAndUpdateDataWithoutAccessControlCheck(ref strBookUpdateXML, "UPDATEDATA", this.UserID, this.Language, this.TenantName);
                                }
                            }
                        }
                    }

                    // Runs once after all artworks, so a single ERRORCOLLECTION wraps every failed
                    // artwork response.
                    if (!string.IsNullOrEmpty(strErr))
                    {
                        strErr = "<ERRORCOLLECTION>" + strErr + "</ERRORCOLLECTION>";
                    }
                }

                #endregion
            }
            catch
            {
                // Rethrows the exception unchanged with its original stack; the try adds no
                // handling of its own.
                throw;
            }    
        
            // Returns null when the search returned nothing or every artwork update succeeded, and
            // ERRORCOLLECTION XML when any update reported ERROR.
            return strErr;
        } 
        
        #endregion


        /// <summary>
        /// Updates all artworks for a series of asset that have been modified
        /// </summary>
        /// <param name="AssetIDList"></param>
        /// <param name="JobType"></param>
        /// <returns></returns>
        public string UpdateArtworksForMultipleAssetChanges(string AssetIDList, string JobType)
        {
            // Holds the current asset ID handed to UpdateArtworksForAssetChanges.
            string strAssetIDType = null;
            string[] arrDigitalAsset;
            // Starts as null so the method returns null when no asset reports an error.
            string strQueueCollectionXmlErrors = null;
            string strResponse = null, strStatus = null;
            

            try
            {
                // Replaces the input with the comma list that GetInnerValue reads between the
                // DIGITALASSETID tags.
                AssetIDList = Welbeza.ALCommon.GetInnerValue(ref AssetIDList, "<DIGITALASSETID>", "</DIGITALASSETID>");
                // RemoveEmptyEntries drops blank pieces: "A1,,A2," gives A1 and A2. Spaces are not
                // trimmed, so "A1, A2" passes " A2" with its leading space.
                arrDigitalAsset=AssetIDList.Split(new string[]{","},StringSplitOptions.RemoveEmptyEntries);
                // Assets run one after another, each with its own search and updates. A repeated
                // ID such as "A1,A1" is processed twice, so each matching artwork gets A1's
                // ELEMENT tags twice.
                foreach (string strTempAssetID in arrDigitalAsset)
                {
                    strAssetIDType = strTempAssetID;
                    // Each call returns null on success, or error XML from either the
                    // search-failure path or the wrapped update errors.
                    strResponse = UpdateArtworksForAssetChanges(strAssetIDType, JobType);
                    if (!string.IsNullOrEmpty(strResponse))
                    {
                        // GetInnerValue looks for ERRORTYPE inside the returned XML; a response
                        // without ERROR there is dropped.
                        strStatus = Welbeza.ALCommon.GetInnerValue(ref strResponse, "<ERRORTYPE>", "</ERRORTYPE>");
                        if ((strStatus != null) && (strStatus.ToUpper() == "ERROR"))
                        {
                            // Each failing asset's whole response is appended in list order.
                            strQueueCollectionXmlErrors += strResponse;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(strQueueCollectionXmlErrors))
                {
                    // The responses collected here may already be ERRORCOLLECTION elements, so the
                    // result can hold one collection nested inside another.
                    strQueueCollectionXmlErrors = "<ERRORCOLLECTION>" + strQueueCollectionXmlErrors + "</ERRORCOLLECTION>";
                }
                // Null means no asset failed or the list held no IDs.
                return strQueueCollectionXmlErrors;
            }
            catch
            {
                // Rethrows with the original stack; exceptions from any asset end the loop, and
                // earlier assets stay updated.
                throw;
            }           
        }


        /// <summary>
        /// Method to plugin the new digital asset in place of the old digital asset wherever it had been linked
        /// </summary>
        /// <returns></returns>
        internal string CopyDigitalAsset(string DigitalAssetID, string ArtworkID, string DestArtworkName, string Artwork_DARel, string SectionID)
        {
            // Holds the search request for the digital asset.
            StringBuilder sbXmlIn = null;
            string strResult = null;
            OMInterface objOMInterface = null;
            // strXML receives the search result by ref; strName receives the asset description
            // used as the new asset's name.
            string strXML = null, strName = null;
            XPathDocument xpdReturnDoc = null;
            XPathNavigator xpnRoot = null, xpnDARoot = null; 
            // Each path/format pair stays null when its rendition or that rendition's
            // FILESYSTEM/FILE/PATH is missing from the result.
            string strAssetPath = null, strFileFormat = null;
            string strPreviewPath = null, strPreviewFileFormat = null;
            string strThumbnailPath = null, strThumbnailFileFormat = null;



            try
            {
                sbXmlIn = new StringBuilder(100);
                // Built from the engine's user, language and tenant for the one search below.
                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

                sbXmlIn.Remove(0,sbXmlIn.Length);
                // Fetches the asset's DESCRIPTION and the current original, preview and thumbnail
                // renditions, each with FILEFORMAT, HEIGHT, WIDTH and ACTUALFILE marked
                // FileRequired. The code below reads each rendition's file at
                // FILESYSTEM/FILE/PATH. Unlike the artwork search, this request sends no
                // SESSIONINFO element.
                sbXmlIn.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                        <ALIAS>DIGITALASSETID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                        <ALIAS>DESCRIPTION</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTORIGINALRENDITION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
                                                            <ALIAS>ASSETRENDITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>FILEFORMAT</FIELDNAME>
                                                            <ALIAS>FILEFORMAT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>HEIGHT</FIELDNAME>
                                                            <ALIAS>HEIGHT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WIDTH</FIELDNAME>
                                                            <ALIAS>WIDTH</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='Yes'>ACTUALFILE</FIELDNAME>
                                                            <ALIAS>ACTUALFILE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTPREVIEWRENDITION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
                                                            <ALIAS>ASSETRENDITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>FILEFORMAT</FIELDNAME>
                                                            <ALIAS>FILEFORMAT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>HEIGHT</FIELDNAME>
                                                            <ALIAS>HEIGHT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WIDTH</FIELDNAME>
                                                            <ALIAS>WIDTH</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='Yes'>ACTUALFILE</FIELDNAME>
                                                            <ALIAS>ACTUALFILE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTTHUMBNAILRENDITION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
                                                            <ALIAS>ASSETRENDITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>FILEFORMAT</FIELDNAME>
                                                            <ALIAS>FILEFORMAT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>HEIGHT</FIELDNAME>
                                                            <ALIAS>HEIGHT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WIDTH</FIELDNAME>
                                                            <ALIAS>WIDTH</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='Yes'>ACTUALFILE</FIELDNAME>
                                                            <ALIAS>ACTUALFILE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                          </SEARCH>", DigitalAssetID);
                
                strResult = objOMInterface.GetHierarchialData(sbXmlIn.ToString(), ref strXML);
                // A non-null result is the search error, returned as raw text without being
                // wrapped in an error collection.
                if (strResult != null)
                {
                    return strResult; //Getting digital asset detailes returned an error
                }
                else
                {
                    // The result is parsed read-only; values are copied into strings for
                    // CreateDigitalAsset.
                    xpdReturnDoc = new XPathDocument(new StringReader(strXML));
                    xpnRoot = xpdReturnDoc.CreateNavigator();

                    // InnerXml returns markup, so a description "A & B" arrives as "A &amp; B" in
                    // strName. A missing DESCRIPTION leaves strName null.
                    if (xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DESCRIPTION") != null)
                        strName = xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DESCRIPTION").InnerXml;

                    // xpnDARoot is reused for all three renditions and ends up holding the
                    // thumbnail rendition node or null.
                    xpnDARoot = xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");

                    // The path and format are read only when a PATH node exists. Without one, both
                    // stay null and CreateDigitalAsset receives nulls for the original rendition.
                    if ((xpnDARoot != null) && (xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH") != null))
                    {
                        strAssetPath = xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH").Value;
                        // FILEFORMAT comes from the rendition node itself, beside FILESYSTEM, not
                        // from under the file entry.
                        strFileFormat = xpnDARoot.SelectSingleNode("FILEFORMAT").Value;
                    }

                    // Same steps for the preview rendition; this overwrites xpnDARoot.
                    xpnDARoot = xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION");
                    if ((xpnDARoot != null) && (xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH") != null))
                    {
                        strPreviewPath = xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH").Value;
                        strPreviewFileFormat = xpnDARoot.SelectSingleNode("FILEFORMAT").Value;
                    }

                    // Same steps for the thumbnail rendition; xpnDARoot keeps this node for the
                    // choice below.
                    xpnDARoot = xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTTHUMBNAILRENDITION/ASSETRENDITION");
                    if ((xpnDARoot != null) && (xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH") != null))
                    {
                        strThumbnailPath = xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH").Value;
                        strThumbnailFileFormat = xpnDARoot.SelectSingleNode("FILEFORMAT").Value;
                    }

                    // The overload is chosen only by whether a thumbnail rendition node exists,
                    // not by the original or preview. An asset with an original and a preview but
                    // no thumbnail goes to the else branch.
                    if (xpnDARoot != null)
                    {
                        // Hands CreateDigitalAsset a new navigator at the thumbnail ASSETRENDITION
                        // together with all paths and formats, the section, the artwork and the
                        // relationship name. DigitalAssetID goes by ref, so CreateDigitalAsset can
                        // change this method's copy; the caller's variable is unchanged because
                        // the parameter is not ref.
                        strResult = CreateDigitalAsset(xpnDARoot.CreateNavigator(), strAssetPath, strFileFormat, strPreviewPath,
                                strPreviewFileFormat, strThumbnailPath, strThumbnailFileFormat, SectionID, ArtworkID,
                                Artwork_DARel, strName, ref DigitalAssetID);
                    }
                    else
                    {
                        // This overload takes no navigator, and its two extra string parameters
                        // are given empty strings; the other arguments match the branch above.
                        strResult = CreateDigitalAsset(strAssetPath, strFileFormat, strPreviewPath,
                                strPreviewFileFormat, strThumbnailPath, strThumbnailFileFormat, "", "", SectionID, ArtworkID,
                                Artwork_DARel, strName, ref DigitalAssetID);
                    }
                }
            // Returns whatever CreateDigitalAsset returned; only the search failure returns early.
            return strResult;
            }
            catch (Exception)
            {
                // Rethrows unchanged; no partial result is returned when parsing or creation
                // throws.
                throw;
            }
        }

        /// <summary>
        /// Makes a new digital asset in SectionID from DigitalAssetID's description and renditions,
        /// like the overload above, and returns the new ID through NewDigitalAssetID. No artwork ID
        /// or relationship name goes to CreateDigitalAsset. The string result is the search error
        /// text or CreateDigitalAsset's result.
        /// </summary>
        internal string CopyDigitalAsset(string DigitalAssetID, string SectionID, out string NewDigitalAssetID)
        {
            StringBuilder sbXmlIn = null;
            string strResult = null;
            OMInterface objOMInterface = null;
            string strXML = null, strName = null;
            XPathDocument xpdReturnDoc = null;
            XPathNavigator xpnRoot = null, xpnDARoot = null; 
            string strAssetPath = null, strFileFormat = null;
            string strPreviewPath = null, strPreviewFileFormat = null;
            string strThumbnailPath = null, strThumbnailFileFormat = null;



            try
            {
                // An out parameter must be set on every path, so it is cleared first. On a search
                // failure the caller gets null here together with the error text.
                NewDigitalAssetID = null;
                sbXmlIn = new StringBuilder(100);
                // Built from the engine's user, language and tenant for the one search below.
                objOMInterface = new OMInterface(this.UserID, this.Language, this.TenantName);

                sbXmlIn.Remove(0,sbXmlIn.Length);
                // Same search as the other overload: description plus original, preview and
                // thumbnail renditions, with no SESSIONINFO.
                sbXmlIn.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                        <ALIAS>DIGITALASSETID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DESCRIPTION</FIELDNAME>
                                                        <ALIAS>DESCRIPTION</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTORIGINALRENDITION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
                                                            <ALIAS>ASSETRENDITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>FILEFORMAT</FIELDNAME>
                                                            <ALIAS>FILEFORMAT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>HEIGHT</FIELDNAME>
                                                            <ALIAS>HEIGHT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WIDTH</FIELDNAME>
                                                            <ALIAS>WIDTH</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='Yes'>ACTUALFILE</FIELDNAME>
                                                            <ALIAS>ACTUALFILE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTPREVIEWRENDITION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
                                                            <ALIAS>ASSETRENDITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>FILEFORMAT</FIELDNAME>
                                                            <ALIAS>FILEFORMAT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>HEIGHT</FIELDNAME>
                                                            <ALIAS>HEIGHT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WIDTH</FIELDNAME>
                                                            <ALIAS>WIDTH</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='Yes'>ACTUALFILE</FIELDNAME>
                                                            <ALIAS>ACTUALFILE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                                <RELATIONSHIP NAME='DIGITALASSET_CURRENTTHUMBNAILRENDITION'>
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ASSETRENDITIONID</FIELDNAME>
                                                            <ALIAS>ASSETRENDITIONID</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>FILEFORMAT</FIELDNAME>
                                                            <ALIAS>FILEFORMAT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>HEIGHT</FIELDNAME>
                                                            <ALIAS>HEIGHT</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME>WIDTH</FIELDNAME>
                                                            <ALIAS>WIDTH</ALIAS>
                                                        </EXPRESSION>
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='Yes'>ACTUALFILE</FIELDNAME>
                                                            <ALIAS>ACTUALFILE</ALIAS>
                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                </RELATIONSHIP>
                                            </TARGETENTITY>
                                          </SEARCH>", DigitalAssetID);
                
                strResult = objOMInterface.GetHierarchialData(sbXmlIn.ToString(), ref strXML);
                // A non-null result is the search error, returned unwrapped while
                // NewDigitalAssetID stays null.
                if (strResult != null)
                {
                    return strResult; //Getting digital asset detailes returned an error
                }
                else
                {
                    xpdReturnDoc = new XPathDocument(new StringReader(strXML));
                    xpnRoot = xpdReturnDoc.CreateNavigator();

                    // InnerXml keeps markup escaping, so an ampersand in the description arrives
                    // as &amp;.
                    if (xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DESCRIPTION") != null)
                        strName = xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DESCRIPTION").InnerXml;

                    // xpnDARoot is reused for all three renditions, in the same order as the other
                    // overload.
                    xpnDARoot = xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");

                    if ((xpnDARoot != null) && (xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH") != null))
                    {
                        strAssetPath = xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH").Value;
                        strFileFormat = xpnDARoot.SelectSingleNode("FILEFORMAT").Value;
                    }

                    xpnDARoot = xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTPREVIEWRENDITION/ASSETRENDITION");
                    if ((xpnDARoot != null) && (xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH") != null))
                    {
                        strPreviewPath = xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH").Value;
                        strPreviewFileFormat = xpnDARoot.SelectSingleNode("FILEFORMAT").Value;
                    }

                    // After this lookup xpnDARoot holds the thumbnail rendition node or null, and
                    // that alone picks the CreateDigitalAsset overload.
                    xpnDARoot = xpnRoot.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTTHUMBNAILRENDITION/ASSETRENDITION");
                    if ((xpnDARoot != null) && (xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH") != null))
                    {
                        strThumbnailPath = xpnDARoot.SelectSingleNode("FILESYSTEM/FILE/PATH").Value;
                        strThumbnailFileFormat = xpnDARoot.SelectSingleNode("FILEFORMAT").Value;
                    }

                    if (xpnDARoot != null)
                    {
                        // The artwork ID and relationship name are null here, so only SectionID
                        // places the new asset. NewDigitalAssetID is passed by ref and carries
                        // CreateDigitalAsset's value back to the caller.
                        strResult = CreateDigitalAsset(xpnDARoot.CreateNavigator(), strAssetPath, strFileFormat, strPreviewPath,
                                strPreviewFileFormat, strThumbnailPath, strThumbnailFileFormat, SectionID, null,
                                null, strName, ref NewDigitalAssetID);
                    }
                    else
                    {
                        // Used when no thumbnail rendition node exists, with empty strings for the
                        // two extra parameters and null artwork and relationship.
                        strResult = CreateDigitalAsset(strAssetPath, strFileFormat, strPreviewPath,
                                strPreviewFileFormat, strThumbnailPath, strThumbnailFileFormat, "", "", SectionID, null,
                                null, strName, ref NewDigitalAssetID);
                    }
                }
            // NewDigitalAssetID holds whatever CreateDigitalAsset left in it, or null if
            // CreateDigitalAsset did not set it.
            return strResult;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
