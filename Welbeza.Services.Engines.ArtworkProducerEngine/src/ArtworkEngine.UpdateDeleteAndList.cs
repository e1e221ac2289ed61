/*
 * Updates, deletes and lists artwork records for the artwork engine, combining object-model calls
 * through OMInterface, cache upkeep through ArtworkProducerCache and section-file upkeep through
 * ArtworkProducerCommon. The methods share one convention: null or empty means success, and most
 * failures are appended to objErrorCommon and returned as its ErrorCollectionXML; each method
 * replaces objErrorCommon with a fresh collection. UpdateArtwork writes the data first, then
 * refreshes the cache and renames the section. UpdateTEGEForArtworkAndStampMediaJob links incoming
 * text elements to stored value ids, updates the page, then stamps a media job or generates HTML
 * depending on format type. DeleteArtworks removes value records before each artwork, then its
 * section and cache.
 */
namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    using System;
    using System.Web;
    using System.Text;
    using System.Xml;
    using System.Collections.Specialized;
    using System.Xml.XPath;
    using System.IO;
    using System.Security;
    using Welbeza.Framework;

    /// <summary>
    /// This class is designed to create and return artwork instance.
    /// </summary>
    public partial class ArtworkEngine : ALBaseEngine
    {
        /// <summary>
        /// This mehtod is design to update artwork
        /// </summary>
        /// <param name="ArtworkXML">Artwork xml that contains artwork details to be updated</param>
        /// <param name="VerifyCache">
        /// This flag is used to indicate whether artwork cache for the artwork to be updated has to be 
        /// modified
        /// </param>
        /// <returns>
        /// Empty string/Null on successful execution. Error XML is retruned when any error occurs 
        /// </returns>
        public string UpdateArtwork(ref string ArtworkXML, bool VerifyCache)
        {
            // Carries each step's outcome (null or empty means success) and is overwritten several
            // times before the final return, so what is returned depends on which branch ran last.
            string xmlResult = null;
            string ArtworkName = null;
            string strArtworkId = null;
            ArtworkProducerCommon objArtProducer = null;
            try
            {
                // A new error collection per call keeps errors from earlier calls on this instance
                // out of this result; every AppendError below adds to it and ErrorCollectionXML
                // renders it.
                objErrorCommon = new ALErrorCommon();
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine UpdateArtwork Starts");
                // The data update goes first. The cache and section-name steps below run only when
                // it returns null; any non-null result is wrapped as an update failure in the else
                // branch.
                xmlResult = ArtworkProducerEngine.CreateAndUpdateData(ref ArtworkXML, "UPDATEDATA", UserID, Language, TenantName);

                if (xmlResult == null)
                {                    
                    // ARTWORKID is read after the update call, which takes ArtworkXML by
                    // reference, so the id comes from the XML as that call left it.
                    strArtworkId = ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKID>", "</ARTWORKID>");

                    // With VerifyCache false the whole cache block is skipped and xmlResult stays
                    // null, so only the section rename can produce a result.
                    if (VerifyCache == true)
                    {
                        // Built with the same user, language and tenant as this engine; it serves
                        // the format-id lookup and every cache check and rebuild below.
                        ArtworkProducerCache objArtCache = new ArtworkProducerCache(UserID, Language, TenantName);
                        string strFormatId = null;
                        bool IsFCachePresent = false;
                        bool IsACachePresent = false;
                        try
                        {
                            // The cache's format lookup is tried first. Any exception from it, not
                            // only a miss, falls to the catch that asks GetFormatIDForArtwork
                            // instead.
                            strFormatId = objArtCache.GetFormatID(TenantName, strArtworkId);
                        }
                        catch
                        {
                            // A failure of this fallback returns at once, so no cache is validated
                            // or rebuilt when the format id cannot be looked up.
                            xmlResult = GetFormatIDForArtwork(strArtworkId, out strFormatId);
                            if (xmlResult != null)
                            {
                                objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_GETFORMATIDFORARTWORK_FAILED", this.GetType().ToString(), "UpdateArtwork", null, xmlResult);
                                xmlResult = objErrorCommon.ErrorCollectionXML;
                                return xmlResult;
                            }

                            if (string.IsNullOrEmpty(strFormatId))
                            {
                                objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_GETFORMATID_FAILED", this.GetType().ToString(), "UpdateArtwork", null, xmlResult);
                                xmlResult = objErrorCommon.ErrorCollectionXML;
                            }
                        }                        
                        // Three outcomes: format and artwork caches both present, so the cached
                        // artwork details are updated from ArtworkXML; format cache present but
                        // artwork cache absent, so the artwork cache is built in EDIT mode; format
                        // cache absent, so the format cache is built first and then the artwork
                        // cache, the same order the checks use.
                        IsFCachePresent = objArtCache.ValidateFormatCache(strFormatId);
                        if (IsFCachePresent == true)
                        {
                            IsACachePresent = objArtCache.ValidateArtworkCacheWithFormatCache(strArtworkId, strFormatId);
                            if (IsACachePresent == false)
                            {
                                objArtCache.PrepareArtworkCache(strArtworkId,"EDIT");
                            }
                            else
                            {
                                // Only this branch assigns a cache result. The return values of
                                // the Prepare calls are not kept, so after them xmlResult stays
                                // null.
                                xmlResult = objArtCache.UpdateArtworkDetails(ArtworkXML, strArtworkId);                                
                            }
                        }
                        else
                        {
                            objArtCache.PrepareFormatCache(strFormatId);
                            objArtCache.PrepareArtworkCache(strArtworkId,"EDIT");
                        }
                    }

                    // Saves the cache outcome, because the rename steps below reuse xmlResult; it
                    // is restored at the end if renaming leaves nothing to report.
                    string strCacheResult = xmlResult;
                    //Update Artwork Name in the section file
                    if (ArtworkXML.Contains("<ARTWORKNAME>"))
                    {
                        // The name is decoded from special-character escaping before the
                        // alphanumeric conversion, so the section is renamed from the plain name.
                        ArtworkName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKNAME>", "</ARTWORKNAME>"));
                        if ((ArtworkName != null) && (strArtworkId != null))
                        {
                            objArtProducer = new ArtworkProducerCommon(UserID, Language, TenantName);
                            // ArtworkName is rewritten in place through ref. A non-empty return
                            // skips the rename, and that text becomes xmlResult and is returned.
                            xmlResult = ArtworkProducerEngine.ConvertToAlphaNumericString(ref ArtworkName);
                            if (string.IsNullOrEmpty(xmlResult))
                            {
                                xmlResult = objArtProducer.RenameSection(ArtworkName, strArtworkId);
                                if (xmlResult != null)
                                {
                                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_RENAMESECTION_FAILED", this.GetType().ToString(), "UpdateArtwork", null, xmlResult);
                                    xmlResult = objErrorCommon.ErrorCollectionXML;
                                }
                            }                            
                        }
                    }
                    // Example: the cache update returns error E and the rename then returns null,
                    // so E is restored and returned. If the rename fails instead, its error XML is
                    // returned and E is dropped.
                    if (string.IsNullOrEmpty(xmlResult))
                    {
                        xmlResult = strCacheResult;
                    }
                }
                else
                {
                    // The object-model result becomes the inner error, so callers see both the
                    // engine code and the underlying message.
                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_FAILED", this.GetType().ToString(), "UpdateArtwork", null, xmlResult);
                    xmlResult = objErrorCommon.ErrorCollectionXML;
                }
                return xmlResult;
            }          
            catch (System.Exception ex)
            {
                // Exceptions from any step, including the cache calls, end here. ReturnErrorXML is
                // an inherited field, passed in as the inner error and then overwritten with the
                // collection XML.
                objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_EXCEPTION", this.GetType().ToString(), "UpdateArtwork", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Runs on every exit, including the early return inside the cache catch, so start
                // and end log lines always pair.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine UpdateArtwork Ends");
            }
        }

        /// <summary>
        /// This mehtod updates the text and graphic element and modifies the artwork for a section. It also assoicates the default TE option with 
        /// the artwork and stamps a media job for an artwork generation.
        /// </summary>
        /// <param name="ArtworkXML">Artwork xml that contains artwork details to be updated</param>        
        /// <returns>
        /// Empty string/Null on successful execution. Error XML is retruned when any error occurs 
        /// </returns>
        public string UpdateTEGEForArtworkAndStampMediaJob(ref string ArtworkXML)
        {
            string strResult = null;
            XmlDocument objXMLDoc = null;
            XmlNode objSectionXML = null;            
            string strFormatID = null;
            string strArtworkID = null;
            string strStatus = null;
            // Builds the search request sent to GetHierarchialData for this artwork's stored text
            // element values.
            StringBuilder sbSearchXML = null;                                   
            OMInterface objOM = null;          
            XmlNode objStatusNode = null;                            
            XPathNavigator objText_TextValue_XPathNavigator = null;
            XPathNavigator objTextElement_XPathNavigator = null;
            XPathNodeIterator objNewTEValue_XPathNodeIterator = null;
            XmlNode objTE = null;
            XmlNode objTEV = null;            
            string strTextValueId = null;
            string strTextElementId = null;
            XmlNode objNewTextValueNode = null;           
            string strSectionData = null;
            string strFormatType = null;
            FormatEngine objFormat = null;
            string strFormatDetailsXML = null;
            string strDisplayStatus = null;
            string strArtworkName = null;
            StringBuilder sb = null;
            string strMediaJobDefination = null;
            MediaJobEngine objMediaJob = null;
            string strErrorMessage = null;
            string strBatchId = null;
            ArtworkJobEngine objArtworkJobEngine = null;
            // Both are set as out values by CalculateJobProgress and compared with
            // BatchJobStatus.Done and Error in the HTML branch.
            ArtworkJobEngine.BatchJobStatus batchStatus, jobStatus;
            ArtworkProducerCommon objArtProducerCommon = null;
            try
            {
                objErrorCommon = new ALErrorCommon();
                // This overload also passes SolutionName, which ArtworkProducerCommon receives for
                // the display-status lookup in the InDesign and Illustrator branch.
                objArtProducerCommon = new ArtworkProducerCommon(base.UserID, base.Language, base.TenantName, base.SolutionName);
                // A fresh dictionary per call. Each failure path clears it before adding
                // ARTWORKNAME, because StringDictionary.Add throws on a key that already exists.
                this.strdict_AdditionalInfo = new StringDictionary();
                objXMLDoc = new XmlDocument();
                // ArtworkXML must be well formed; LoadXml throws XmlException otherwise, which the
                // catch turns into error XML. Its root element is the one whose PAGE child is
                // edited below.
                objXMLDoc.LoadXml(ArtworkXML);
                objSectionXML = objXMLDoc.DocumentElement;

                // Status is optional. A missing attribute leaves strStatus null, which skips the
                // pending step.
                objStatusNode = objSectionXML.Attributes.GetNamedItem("Status", "");
                if (objStatusNode!=null)
                {
                    strStatus = objStatusNode.InnerText;
                }

                // These three values are read from the raw string, not from objXMLDoc; they are
                // used for logging, lookups and the job definition.
                strFormatID = ALCommon.GetInnerValue(ref ArtworkXML, "<FORMATID>", "</FORMATID>");
                strArtworkID = ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKID>", "</ARTWORKID>");
                strArtworkName = ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKNAME>", "</ARTWORKNAME>");
                
                          
                // The comparison upper-cases first, so "Pending" or "pending" also triggers
                // regeneration before the stored values are read.
                if (strStatus != null && strStatus.ToUpper() == "PENDING")
                {
                    // ArtworkXML is passed by reference here, but objXMLDoc was already loaded, so
                    // the edits below work on the document as it was parsed at entry.
                    strResult= GenerateArtwork_Cache_Section_TextElements(strFormatID,ref ArtworkXML);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        this.strdict_AdditionalInfo.Clear();
                        this.strdict_AdditionalInfo.Add("ARTWORKNAME", strArtworkName);
                        LogArtworkError(strArtworkID, ArtworkEngine.ErrorObjectType.Artwork, "APENGINE_ARTWORK_CACHE_UPDATE_AND_ASSOCIATING_DEFAULT_TE_OPTION_FAILED", null, strResult, ErrorType.Unknown, strdict_AdditionalInfo, true);

                        objErrorCommon.AppendError("APENGINE_ARTWORK_CACHE_UPDATE_AND_ASSOCIATING_DEFAULT_TE_OPTION_FAILED", this.GetType().ToString(), "UpdateTEGEForArtworkAndStampMediaJob", null, strResult);
                        return objErrorCommon.ErrorCollectionXML;
                    }
                }
                

                //Read New TEV ids associated with the artwork
                sbSearchXML = new StringBuilder(255);
                // Reads the artwork with its text element values and, through the nested
                // relationship, the text element each value belongs to. The result nests as
                // ARTWORK/ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT,
                // the path selected below.
                sbSearchXML.Append("<SEARCH>\r\n                            <TARGETOBJECT>ARTWORK</TARGETOBJECT>\r\n                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>\r\n                            <TARGETENTITY>\r\n                                    <PRIVILEGENAME>READ</PRIVILEGENAME>\r\n                                    <FILTERLIST>\r\n                                        <FILTER>\r\n                                            <EXPRESSION>ARTWORKID</EXPRESSION>\r\n                                             <OPERATOR>EQUALTO</OPERATOR>\r\n                                            <EXPRESSIONVALUE>");
                // Escapes XML-special characters so the id cannot break the search XML; for
                // example, an id containing & is sent as &amp;.
                sbSearchXML.Append(SecurityElement.Escape(strArtworkID));
                sbSearchXML.Append("</EXPRESSIONVALUE>\r\n                                            <FILTERID>1</FILTERID>\r\n                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>\r\n                                        </FILTER>\r\n                                     </FILTERLIST>\r\n                                     <SELECTLIST>\r\n                                        <EXPRESSION>\r\n                                            <FIELDNAME>ARTWORKID</FIELDNAME>\r\n                                            <ALIAS>ARTWORKID</ALIAS>\r\n                                        </EXPRESSION>\r\n                                        <EXPRESSION>\r\n                                            <FIELDNAME>ARTWORKNAME</FIELDNAME>\r\n                                            <ALIAS>ARTWORKNAME</ALIAS>\r\n                                        </EXPRESSION>\r\n                                        <EXPRESSION>\r\n                                            <FIELDNAME>ARTWORKDESCRIPTION</FIELDNAME>\r\n                                            <ALIAS>ARTWORKDESCRIPTION</ALIAS>\r\n                                        </EXPRESSION>\r\n                                    </SELECTLIST>\r\n                                    <RELATIONSHIP NAME='ARTWORK_TEXTELEMENTVALUE'>\r\n                                        <SELECTLIST>\r\n                                            <EXPRESSION>\r\n                                                <FIELDNAME>TEXTELEMENTVALUEID</FIELDNAME>\r\n                                                <ALIAS>TEXTELEMENTVALUEID</ALIAS>\r\n                                            </EXPRESSION>\r\n                                            <EXPRESSION>\r\n                                                <FIELDNAME>TEXTELEMENTACTUALVALUE</FIELDNAME>\r\n                                                <ALIAS>TEXTELEMENTACTUALVALUE</ALIAS>\r\n                                            </EXPRESSION>\r\n                                        </SELECTLIST>\r\n                                        <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>\r\n                                            <SELECTLIST>\r\n                                                <EXPRESSION>\r\n                                                    <FIELDNAME>TEXTELEMENTID</FIELDNAME>\r\n                                                    <ALIAS>TEXTELEMENTID</ALIAS>\r\n                                                </EXPRESSION>\r\n                                                <EXPRESSION>\r\n                                                    <FIELDNAME>TEXTTAGNAME</FIELDNAME>\r\n                                                    <ALIAS>TEXTTAGNAME</ALIAS>\r\n                                                </EXPRESSION>\r\n                                            </SELECTLIST>\r\n                                        </RELATIONSHIP>\r\n                                    </RELATIONSHIP>\r\n                                </TARGETENTITY>\r\n                          </SEARCH>");
                objOM = new OMInterface(UserID, Language, TenantName);

                // strSectionData is filled here with the search result and is later reused to hold
                // the PAGE XML sent to the update.
                strResult = objOM.GetHierarchialData(sbSearchXML.ToString(), ref strSectionData);
                if (!string.IsNullOrEmpty(strResult))
                {
                    this.strdict_AdditionalInfo.Clear();
                    this.strdict_AdditionalInfo.Add("ARTWORKNAME", strArtworkName);
                    LogArtworkError(strArtworkID, ArtworkEngine.ErrorObjectType.Artwork, "APENGINE_ARTWORK_READ_FAILED", null, strResult, ErrorType.Unknown, strdict_AdditionalInfo, true);

                    // Read failures are both logged against the artwork and returned, matching
                    // every other failure path in this method.
                    objErrorCommon.AppendError("APENGINE_ARTWORK_READ_FAILED", this.GetType().ToString(), "UpdateTEGEForArtworkAndStampMediaJob", null, strResult);
                    return objErrorCommon.ErrorCollectionXML;
                }


                //Update the TEV of TEG and ENG with the new TEVs associated with the Artwork
                objText_TextValue_XPathNavigator = new XPathDocument(new StringReader(strSectionData)).CreateNavigator();
                // Selects each stored text element so that its id and its value id can be paired
                // with the matching element in the input.
                objNewTEValue_XPathNodeIterator = objText_TextValue_XPathNavigator.Select("ARTWORKCOLLECTION/ARTWORK/ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT");
                while (objNewTEValue_XPathNodeIterator.MoveNext())
                {
                    strTextElementId = objNewTEValue_XPathNodeIterator.Current.SelectSingleNode("TEXTELEMENTID").Value;
                    objTextElement_XPathNavigator = objNewTEValue_XPathNodeIterator.Current;
                    // Two MoveToParent steps climb from TEXTELEMENT through
                    // TEXTELEMENT_TEXTELEMENTVALUE to TEXTELEMENTVALUE, whose TEXTELEMENTVALUEID
                    // child holds the stored value id.
                    objTextElement_XPathNavigator.MoveToParent();
                    objTextElement_XPathNavigator.MoveToParent();
                    strTextValueId = objTextElement_XPathNavigator.SelectSingleNode("TEXTELEMENTVALUEID").Value;
                    // The id is inserted without quotes, so XPath compares TEXTELEMENTID as a
                    // number; id 42, for example, matches an input TEXTELEMENT whose TEXTELEMENTID
                    // text is 42. Stored elements with no match in the input are skipped.
                    objTE = objSectionXML.SelectSingleNode("PAGE/GROUPELEMENT/TEXTELEMENT[TEXTELEMENTID=" + strTextElementId + "]");
                    if (objTE != null)
                    {
                        objTEV = objTE.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE");
                        ((XmlElement)objTEV).SetAttribute("MODIFIED", "TRUE");
                        objNewTextValueNode = objXMLDoc.CreateElement("TEXTELEMENTVALUEID");
                        objNewTextValueNode.InnerText = strTextValueId.ToString();
                        // After this, the input's value node carries both MODIFIED="TRUE" and the
                        // stored TEXTELEMENTVALUEID, and both travel in the PAGE XML sent below.
                        objTEV.AppendChild(objNewTextValueNode);
                    }
                }

                //Update Text and Graphic Elements and Modify Artwork 
                strSectionData = objSectionXML.SelectSingleNode("PAGE").OuterXml;
                // This is the UpdateArtwork overload that takes the artwork id and the page XML,
                // not the cache-aware overload above.
                strResult = UpdateArtwork(strArtworkID, ref strSectionData);
                if (!string.IsNullOrEmpty(strResult))
                {
                    this.strdict_AdditionalInfo.Clear();
                    this.strdict_AdditionalInfo.Add("ARTWORKNAME", strArtworkName);
                    LogArtworkError(strArtworkID, ArtworkEngine.ErrorObjectType.Artwork, "APENGINE_ARTWORK_FAILED_TO_UPDATE_TEXT_GRAPHIC_ELEMENTS", null, strResult, ErrorType.Unknown, strdict_AdditionalInfo, true);

                    objErrorCommon.AppendError("APENGINE_ARTWORK_FAILED_TO_UPDATE_TEXT_GRAPHIC_ELEMENTS", this.GetType().ToString(), "UpdateTEGEForArtworkAndStampMediaJob", null, strResult);
                    return objErrorCommon.ErrorCollectionXML;
                }

                //Retrieve Format Type to associate media Job definition
                objFormat = new FormatEngine(UserID, Language, TenantName);
                // The format details are needed only for FORMATTYPE, which picks the generation
                // path.
                strResult = objFormat.GetFormatDetails(strFormatID, ref strFormatDetailsXML);
                if (!string.IsNullOrEmpty(strResult))
                {
                    this.strdict_AdditionalInfo.Clear();
                    this.strdict_AdditionalInfo.Add("ARTWORKNAME", strArtworkName);
                    LogArtworkError(strArtworkID, ArtworkEngine.ErrorObjectType.Artwork, "APENGINE_ARTWORK_FAILED_TO_RETRIEVE_FORMAT_TYPE", null, strResult, ErrorType.Unknown, strdict_AdditionalInfo, true);

                    objErrorCommon.AppendError("APENGINE_ARTWORK_FAILED_TO_RETRIEVE_FORMAT_TYPE", this.GetType().ToString(), "UpdateTEGEForArtworkAndStampMediaJob", null, strResult);
                    return objErrorCommon.ErrorCollectionXML;
                }
                // Values other than INDESIGN, ILLUSTRATOR and HTML match no case (compared after
                // upper-casing), so the method returns null without stamping a job or generating
                // anything.
                strFormatType = ALCommon.GetInnerValue(ref strFormatDetailsXML, "<FORMATTYPE>", "</FORMATTYPE>");

                switch (strFormatType.ToUpper())
                {
                    case "INDESIGN":
                    case "ILLUSTRATOR":
                        sb = new StringBuilder(150);
                        // Fetches the display text for the "Artwork Generation In Progress"
                        // status, which fills DISPLAYSTATUS in the job XML.
                        objArtProducerCommon.GetDisplayStatus("Artwork", "Artwork Generation In Progress", out strDisplayStatus);
                        // Placeholders: {0} is the current time for created, modified and
                        // submitted; {1} is the format type, used as handler; {2} is UserID as
                        // creator; {3} is the artwork id in both ARTWORK_MEDIAJOB relations; {4}
                        // is the artwork name, so "Poster" gives JOBNAME "Poster Job"; {5} is the
                        // display status.
                        sb.AppendFormat(@"<MEDIAJOB>
	                                                                        <JOBNAME>{4} Job</JOBNAME>
	                                                                        <CREATEDON>{0}</CREATEDON>
	                                                                        <MODIFIEDON>{0}</MODIFIEDON>
	                                                                        <SUBMITTEDON>{0}</SUBMITTEDON>
	                                                                        <JOBTYPE>ARTWORK GENERATION JOB</JOBTYPE>
	                                                                        <JOBHANDLER>{1}</JOBHANDLER>
	                                                                        <JOBSTATUS>New</JOBSTATUS>
	                                                                        <MEDIAJOB_CREATOR TYPE='RELATION'>{2}</MEDIAJOB_CREATOR>
	                                                                        <ARTWORK_MEDIAJOB TYPE='RELATION'>{3}</ARTWORK_MEDIAJOB>
	                                                                        <ARTWORK_MEDIAJOB TYPE='RELATION'>
		                                                                        <ARTWORK MODIFIED='TRUE'>
			                                                                        <ARTWORKID>{3}</ARTWORKID>
			                                                                        <ARTWORKSTATUS>Artwork Generation In Progress</ARTWORKSTATUS>
                                                                                    <DISPLAYSTATUS>{5}</DISPLAYSTATUS>
		                                                                        </ARTWORK>
	                                                                        </ARTWORK_MEDIAJOB>
                                                                        </MEDIAJOB>
                                                                        ", ALCommon.CurrentDateTimeToXml(), strFormatType, UserID, strArtworkID, strArtworkName, strDisplayStatus);
                        strMediaJobDefination = sb.ToString();
                        objMediaJob = new MediaJobEngine(SessionID, UserID, Language, TenantName);
                        // Without a solution name the job is stamped under "ArtworkProducer";
                        // otherwise under the solution name. The HTML branch below follows the
                        // same rule.
                        if (string.IsNullOrEmpty(base.SolutionName))
                        {
                            strResult = objMediaJob.StampMediaJob(strFormatID, strArtworkID, "ArtworkProducer", ref strMediaJobDefination);
                        }
                        else
                        {
                            strResult = objMediaJob.StampMediaJob(strFormatID, strArtworkID, base.SolutionName, ref strMediaJobDefination);
                        }
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            this.strdict_AdditionalInfo.Clear();
                            this.strdict_AdditionalInfo.Add("ARTWORKNAME", strArtworkName);
                            LogArtworkError(strArtworkID, ArtworkEngine.ErrorObjectType.Artwork, "APENGINE_ARTWORK_MEDIAJOB_STAMPPING_FAILED", null, strResult, ErrorType.Unknown, strdict_AdditionalInfo, true);

                            objErrorCommon.AppendError("APENGINE_ARTWORK_MEDIAJOB_STAMPPING_FAILED", this.GetType().ToString(), "UpdateTEGEForArtworkAndStampMediaJob", null, strResult);
                            return objErrorCommon.ErrorCollectionXML;
                        }
                        break;
                    case "HTML":
                        if (string.IsNullOrEmpty(base.SolutionName))
                        {
                            // The HTML path generates directly instead of stamping a media job;
                            // strErrorMessage is an out value here but is not returned to the
                            // caller.
                            strResult = CreateArtwork_HTML(strArtworkID, strArtworkName, strFormatID, "ArtworkProducer", "ARTWORK GENERATION JOB", out strErrorMessage);
                        }
                        else
                        {
                            strResult = CreateArtwork_HTML(strArtworkID, strArtworkName, strFormatID, base.SolutionName, "ARTWORK GENERATION JOB", out strErrorMessage);
                        }
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            this.strdict_AdditionalInfo.Clear();
                            this.strdict_AdditionalInfo.Add("ARTWORKNAME", strArtworkName);
                            LogArtworkError(strArtworkID, ArtworkEngine.ErrorObjectType.Artwork, "APENGINE_ARTWORK_GENERATION_FAILED", null, strResult, ErrorType.Unknown, strdict_AdditionalInfo, true);

                            objErrorCommon.AppendError("APENGINE_ARTWORK_GENERATION_FAILED", this.GetType().ToString(), "UpdateTEGEForArtworkAndStampMediaJob", null, strResult);
                            return objErrorCommon.ErrorCollectionXML;
                        }
                        // Only HTML artworks recalculate batch progress here, and only when the
                        // artwork belongs to a batch.
                        if (IsArtworkPartOfBatch(UserID, Language, TenantName, strArtworkID, out strBatchId))
                        {
                            objArtworkJobEngine = new ArtworkJobEngine(SessionID, UserID, Language, TenantName, base.SolutionName);                                      
                            strResult = objArtworkJobEngine.CalculateJobProgress(strBatchId, out jobStatus, out batchStatus);               
                            // Post-processing starts once the batch as a whole is Done or Error
                            // while this job is still neither. If the job itself is already Done
                            // or Error, nothing starts here. strResult is checked only after this
                            // decision.
                            if (jobStatus != ArtworkJobEngine.BatchJobStatus.Done && jobStatus != ArtworkJobEngine.BatchJobStatus.Error)
                            {
                                if (batchStatus == ArtworkJobEngine.BatchJobStatus.Done || batchStatus == ArtworkJobEngine.BatchJobStatus.Error)
                                { 
                                    objArtworkJobEngine.HandlePostProcessing(strBatchId);
                                }
                            }
                            if (!string.IsNullOrEmpty(strResult))
                            {
                                this.strdict_AdditionalInfo.Clear();
                                this.strdict_AdditionalInfo.Add("ARTWORKNAME", strArtworkName);
                                LogArtworkError(strArtworkID, ArtworkEngine.ErrorObjectType.Artwork, "APENGINE_ARTWORK_CALCULATE_BATCHJOB_PROGRESS_FAILED", null, strResult, ErrorType.Unknown, strdict_AdditionalInfo, true);

                                objErrorCommon.AppendError("APENGINE_ARTWORK_CALCULATE_BATCHJOB_PROGRESS_FAILED", this.GetType().ToString(), "CreateBatchArtworks", null, strResult);
                                return objErrorCommon.ErrorCollectionXML;
                            }
                        }
                        break;
                }
                       
            }
            catch (Exception ex)
            {
                // Exception details go to the shared dictionary for LogArtworkError. The caller
                // gets the generation-failed error XML, with ReturnErrorXML as its inner error.
                this.strdict_AdditionalInfo.Add("APINAME", @"UpdateTEGEForArtworkAndStampMediaJob()");
                this.strdict_AdditionalInfo.Add("MESSAGE", ex.ToString());
                this.strdict_AdditionalInfo.Add("ARTWORKNAME", strArtworkName);

                strErrorMessage = "Exception thrown in UpdateTEGEForArtworkAndStampMediaJob() while Artwork generation. Exception details: " + ex.Message;
                LogArtworkError(strArtworkID, ArtworkEngine.ErrorObjectType.Artwork, "APENGINE_ARTWORK_EXCEPTION_OCCURED", strErrorMessage, null, ErrorType.Unknown, strdict_AdditionalInfo, true);

                objErrorCommon.AppendError("APENGINE_ARTWORK_GENERATION_FAILED", this.GetType().ToString(), "UpdateTEGEForArtworkAndStampMediaJob", ex, ReturnErrorXML);
                return objErrorCommon.ErrorCollectionXML;
            }
            // Reached when every step succeeded, or when the format type matched no case.
            return null;
        }
        /// <summary>
        /// This method deletes one or more artworks with the section XML. All the associated artwork 
        /// text elements values and artwork cache are also deleted.
        /// </summary>
        /// <param name="ArtworkIDList">Ids of the artoworks to be deleted</param>
        /// <returns>
        /// Empty string/Null on successful execution. Error XML is retruned when any error occurs 
        /// </returns>
        public string DeleteArtworks(string ArtworkIDList)
        {
            OperationQueue objOpeQueue = null;
            OperationQueue objQueue = null;
            Operation ope = null;
            OMInterface objOM = null;
            string strQueue = null;
            string strQueue1 = null;
            string strArtworkDetailsXML = null;
            string strResult = null;
            StringBuilder searchFilesb = null;
            XPathDocument objXPDoc = null;
            XPathNavigator objXPNavigator = null;
            StringReader objStringReader = null;
            XPathNodeIterator objNodeIterator = null;
            ArtworkProducerCommon objArtProCommon = null;
            ArtworkJobEngine objArtworkJobEngine = null;                        
            ArtworkJobEngine.BatchJobStatus batchStatus, jobStatus;
            string strBatchId = null;            
            try
            {
                
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine DeleteArtworks Starts");
                objErrorCommon = new ALErrorCommon();
                // Ids are split on ';' with empty parts dropped: "A1;;B2;" gives two ids. An empty
                // list gives none, so the loop is skipped and null is returned.
                string[] arrArtIds = ArtworkIDList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);               
                searchFilesb = new StringBuilder();                                                
                // Each id is handled fully (value records, artwork, batch progress, section,
                // cache) before the next one. The first failure returns, leaving later ids
                // untouched and not revisiting earlier ones.
                for (int i = 0; i < arrArtIds.Length; i++)
                {
                    // Two fresh queues per id: objQueue collects the text element value deletes
                    // and objOpeQueue the artwork delete, so they run as separate Execute calls in
                    // a fixed order.
                    objOpeQueue = new OperationQueue(false);
                    objQueue = new OperationQueue(false);
                    // The search reads the artwork with its ARTWORK_TEXTELEMENTVALUE relationship
                    // so that the value ids to delete can be collected.
                    searchFilesb.AppendFormat(@"<SEARCH>
	                                                <TARGETOBJECT>ARTWORK</TARGETOBJECT>
	                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                    <TARGETENTITY>
		                                                <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                        <FILTERLIST>
															<FILTER>
																<EXPRESSION>ARTWORKID</EXPRESSION>
																<OPERATOR>EQUALTO</OPERATOR>
																<EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
																<FILTERID>1</FILTERID>
																<ISCASESENSITIVE>False</ISCASESENSITIVE>
															</FILTER>
														</FILTERLIST>
                                                       	<RELATIONSHIP NAME='ARTWORK_TEXTELEMENTVALUE'/>
                                                </TARGETENTITY>
                                                </SEARCH>", SecurityElement.Escape(arrArtIds[i].ToString()));
                    
                    // Only a null result counts as success here; any non-null text, even empty,
                    // takes the error branch.
                    strResult = GetArtworkDetails_NSearch(searchFilesb.ToString(), out strArtworkDetailsXML);
                    if(strResult == null)
                    {
                        objStringReader = new StringReader(strArtworkDetailsXML);
                        objXPDoc = new XPathDocument(objStringReader);
                        objXPNavigator = objXPDoc.CreateNavigator();

                        // '//' finds value ids at any depth in the result, and each one becomes a
                        // DELETE of type TEXTELEMENTVALUE. An artwork with no values leaves
                        // objQueue empty.
                        objNodeIterator = objXPNavigator.Select("//ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTVALUEID");
                        while (objNodeIterator.MoveNext())
                        {
                            ope = new Operation("ENTITY", "DELETE");
                            ope.AddParameter("ENTITYID", objNodeIterator.Current.InnerXml);
                            ope.AddParameter("ENTITYTYPENAME", "TEXTELEMENTVALUE");
                            objQueue.AddOperation(ope);
                            ope = null;
                        }
                        objXPDoc = null;
                        objXPNavigator = null;
                        objNodeIterator = null;
                        objStringReader = null;
                    }
                    else
                    {
                        objErrorCommon.AppendError("APENGINE_ARTWORK_DELETEARTWORKS_GETARTWORKDETAILS_FAILED", this.GetType().ToString(), "DeleteArtworks", null, strResult);
                        strResult = objErrorCommon.ErrorCollectionXML;
                        return strResult;                        
                    }        
                    strResult = null;
                    // Clears the builder so the next id's search holds only its own SEARCH element
                    // instead of accumulating earlier ones.
                    searchFilesb.Remove(0, searchFilesb.Length);

                    ope = new Operation("ENTITY", "DELETE");                    
                    // The raw id goes into the operation, not the escaped form used in the search
                    // XML.
                    ope.AddParameter("ENTITYID", arrArtIds[i]);
                    ope.AddParameter("ENTITYTYPENAME", "ARTWORK");
                    objOpeQueue.AddOperation(ope);
                    ope = null;

                    strQueue = objOpeQueue.Xml;
                    strQueue1 = objQueue.Xml;
                    objOM = new OMInterface(UserID, Language, TenantName);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Before DeleteTextElementValue");
                    // Value records are deleted before the artwork itself. If this fails, the
                    // artwork delete is not attempted.
                    strResult = objOM.Execute(ref strQueue1);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine DeleteArtworks Starts");

                    if (strResult != null)
                    {
                        objErrorCommon.AppendError("APENGINE_ARTWORK_DELETEARTWORKS_DELETETEVALUES_FAILED", this.GetType().ToString(), "DeleteArtworks", null, strResult);
                        strResult = objErrorCommon.ErrorCollectionXML;
                        return strResult;
                    }
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Before DeleteArtwork");
                    strResult = objOM.Execute(ref strQueue);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "After DeleteArtwork");
                    if (strResult != null)
                    {
                        objErrorCommon.AppendError("APENGINE_ARTWORK_DELETEARTWORKS_FAILED", this.GetType().ToString(), "DeleteArtworks", null, strResult);
                        strResult = objErrorCommon.ErrorCollectionXML;
                        return strResult;
                    }
                    // Batch progress is recalculated after the artwork is deleted. The statuses
                    // are discarded and no post-processing runs here, unlike the HTML generation
                    // path.
                    if (IsArtworkPartOfBatch(UserID, Language, TenantName, arrArtIds[i], out strBatchId))
                    {
                        objArtworkJobEngine = new ArtworkJobEngine(SessionID, UserID, Language, TenantName, base.SolutionName);                        
                        strResult = objArtworkJobEngine.CalculateJobProgress(strBatchId, out jobStatus, out batchStatus);
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            objErrorCommon.AppendError("APENGINE_ARTWORK_CALCULATE_BATCHJOB_PROGRESS_FAILED", this.GetType().ToString(), "DeleteArtworks", null, strResult);
                            strResult = objErrorCommon.ErrorCollectionXML;
                            return strResult;
                        }
                    }

                    objArtProCommon = new ArtworkProducerCommon(UserID, Language, TenantName);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Before DeleteSection");
                    // The section file and then the cache are removed only after both object-model
                    // deletes have succeeded.
                    strResult = objArtProCommon.DeleteSection(arrArtIds[i]);
                    ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "After DeleteSection");
                    if (strResult != null)
                    {
                        objErrorCommon.AppendError("APENGINE_ARTWORK_DELETEARTWORKS_DELETESECTION_FAILED", this.GetType().ToString(), "DeleteArtworks", null, strResult);
                        strResult = objErrorCommon.ErrorCollectionXML;
                        return strResult;
                    }

                    ArtworkProducerCache objArtCache = new ArtworkProducerCache(UserID, Language, TenantName);
                    // The cache is deleted last, so a failed section delete leaves the cache entry
                    // for that id in place.
                    strResult = objArtCache.DeleteArtworkCache(arrArtIds[i]);
                    if (strResult != null)
                    {
                        objErrorCommon.AppendError("APENGINE_ARTWORK_DELETEARTWORKS_DELETEARTWORKCACHE_FAILED", this.GetType().ToString(), "DeleteArtworks", null, strResult);
                        strResult = objErrorCommon.ErrorCollectionXML;
                        return strResult;
                    }
                    objOpeQueue = null;
                }
                return null;
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from parsing the search result, is reported under
                // the exception code with ReturnErrorXML as its inner error.
                objErrorCommon.AppendError("APENGINE_ARTWORK_DELETEARTWORKS_EXCEPTION", this.GetType().ToString(), "DeleteArtworks", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                objOpeQueue = null;
                ope = null;
                objOM = null;
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine DeleteArtworks Ends");
            }
        }
        /// <summary>
        /// This method gets the artwork details as requested by the caller in the field collection
        /// </summary>
        /// <param name="FilterXML">An XML, contains all the filter to filter the results</param>
        /// <param name="FieldCollectionXML">
        /// An XML, contains all the field, that are requested by the caller to retrieve
        /// </param>
        /// <param name="ArtworkListXML">
        /// This argument we return, the details of artworks in XML format. Such as ARTWORKID, 
        /// ARTWORKNAME, ARTWORKSTATUS, ARTWORKPATH etc..
        /// </param>
        /// <returns>
        /// Empty string/Null on successful execution. Error XML is retruned when any error occurs.         
        /// </returns>        
        /// <example>
        /// Below code snippet shows how to call this method to retrieve all the artworks associated 
        /// for a given format Id.
        /// ArtworkInstance.GetAllArtworks (ref FilterXML, ref FieldCollectionXML, out ArtworkListXML)
        /// </example>
        public string GetAllArtworks(string FilterXML, string FieldCollectionXML, out string ArtworkListXML)
        {
            OMInterface objOM = null;
            string strOMResult = null;            
            string strArtworkListXML = null;            
            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine GetAllArtworks Starts");
                //Create an instance of Error Collection Class
                objErrorCommon = new ALErrorCommon();
                // Uses the base-class user and language with this engine's tenant for the data
                // query.
                objOM = new OMInterface(base.UserID, base.Language, TenantName);

                // A null or empty FieldCollectionXML passes null to GetData; otherwise the field
                // list is passed through unchanged.
                if ((FieldCollectionXML != null) && (FieldCollectionXML != ""))
                {
                    strOMResult = objOM.GetData(FilterXML, FieldCollectionXML, ref strArtworkListXML);
                }
                else
                {
                    strOMResult = objOM.GetData(FilterXML, null, ref strArtworkListXML);
                }

                // On failure the out value is "", and on exception it is null, so callers should
                // test the return value rather than the out value.
                if (strOMResult != null)
                {
                    ArtworkListXML = "";
                    objErrorCommon.AppendError("APENGINE_ARTWORK_GETALLARTWORKS_FAILED", this.GetType().ToString(), "GetAllArtworks", null, strOMResult);
                    strOMResult = objErrorCommon.ErrorCollectionXML;
                    return strOMResult;
                }
                else
                {
                    // Only on success does the out value carry the list XML that GetData produced.
                    ArtworkListXML = strArtworkListXML;                    
                }
                return null;
            }
            catch (System.Exception ex)
            {
                ArtworkListXML = null; 
                objErrorCommon.AppendError("APENGINE_ARTWORK_GETALLARTWORKS_EXCEPTION", this.GetType().ToString(), "GetAllArtworks", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                objOM = null;
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine GetAllArtworks Ends");
            }
        }
    }
}
