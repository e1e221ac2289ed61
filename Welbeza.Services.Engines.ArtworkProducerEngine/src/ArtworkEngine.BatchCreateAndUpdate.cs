/*
 * Creates artworks in batch and updates existing artworks, returning null on success or an error
 * collection XML string on failure. CreateBatchArtworks gives each ARTWORK node in the caller's
 * XML a new ID and a section. It queues one create operation and one format generation-count
 * operation per artwork, runs the whole queue in a single OMInterface call, and then writes the
 * updated XML back through the ref parameter. UpdateArtwork with an ID first refreshes the caches
 * and the book status when the artwork belongs to a book, then hands off to UpdateArtworkOnly.
 * UpdateArtworkOnly sends each text and graphic element to its engine and updates the tag cache,
 * then submits the built ARTWORK XML through UpdateArtwork(ref string). The methods share the
 * objErrorCommon and ReturnErrorXML fields, so each call replaces or appends to error state left
 * by the previous one.
 */
using System;
using System.IO;
using System.Text;
using System.Security;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Specialized;
using Welbeza;
using Welbeza.Framework;
using System.Web;
namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine : ALBaseEngine
    {
        /// <summary>
        /// This method is used to create a batch of Artworks.
        /// </summary>
        /// <param name="ArtworkCollectionXML">Reference parameter. Contains the XML in which the IDs will be populated for 
        /// each of the artworks generated.</param>
        /// <param name="JobID">JobID of the current processing job.</param>
        public string CreateBatchArtworks(string JobID, ref string ArtworkCollectionXML)
        {
            // status follows the convention used throughout this file: null means success, and any
            // other string carries error text.
            string status=null,colID,strDescription,strFormatID;
            XmlDocument xmldoc_ArtworkCollection;
            // One variable serves every artwork; UniqueID.Read overwrites it at the top of each
            // iteration, so it only ever holds the current artwork's ID.
            UInt64 intArtworkID = 0ul;
            XmlNode xmlnode_ArtworkIDNode, xmlnode_ArtworkDescriptionNode;
            XmlNodeList xmlnodelist_ArtworkCollection;
            OperationQueue ops_OperationQueue;
            Operation op_AddOp;
            OMInterface objOMI;

            string strInputXML,jobError;
            StringBuilder strinptxmlArtwork;
            string strCurrentArtworkName,strArtworkDimensionsInfo,strSectionXML = null;
            ArtworkJobEngine objjobengine = null;
            ArtworkProducerCommon objAPEngine;
            ArtworkJobEngine.BatchJobStatus cll_jobStatus, j_statusChanged;
             strDescription = null;

            ArtworkProducerCommon artcommon;

            try
            {
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine CreateBatchArtworks Starts");

                // The job engine is created before any parsing so that the catch block can log a
                // failure against JobID.
                objjobengine = new ArtworkJobEngine(UserID, Language, TenantName);

                // strdict_AdditionalInfo is a field that is replaced on each call; only the catch
                // block fills it, with the API name and the full exception text.
                strdict_AdditionalInfo = new StringDictionary();

                xmldoc_ArtworkCollection = new XmlDocument();
                // With a null resolver, loading the caller's XML does not fetch external entities
                // or DTDs.
                xmldoc_ArtworkCollection.XmlResolver = null;
                // One builder is reused for every artwork and cleared at the start of each
                // iteration.
                strinptxmlArtwork = new StringBuilder(255);
                // Create and generation-count operations are collected here and submitted together
                // after the loop. CreateSection is called inside the loop, outside this queue.
                ops_OperationQueue = new OperationQueue(true);
                objAPEngine = new ArtworkProducerCommon(UserID, Language, TenantName);

                // Malformed input makes LoadXml throw, which lands in the catch block and is
                // logged as a batch job error.
                xmldoc_ArtworkCollection.LoadXml(ArtworkCollectionXML);
                // Only direct ARTWORK children of the root element are processed. An empty
                // collection queues nothing, and Execute still runs on the empty queue.
                xmlnodelist_ArtworkCollection = xmldoc_ArtworkCollection.DocumentElement.SelectNodes("ARTWORK");
                foreach (XmlNode artwork in xmlnodelist_ArtworkCollection)
                {
                    // Clears the previous artwork's create XML so the builder holds only the
                    // current one.
                    strinptxmlArtwork.Remove(0, strinptxmlArtwork.Length);

                
                    // The new ID is drawn before anything else because the same value goes into
                    // the caller's XML, the section name and the create XML.
                    UniqueID.Read(ref intArtworkID);
                    // FORMATID and ARTWORKNAME are required; if either node is missing,
                    // SelectSingleNode returns null and .InnerText throws, which fails the whole
                    // batch through the catch block.
                    strFormatID = artwork.SelectSingleNode("FORMATID").InnerText;

                    // Status="Pending" is set on the caller's own node, so it appears in the XML
                    // returned through ArtworkCollectionXML.
                    xmlnode_ArtworkIDNode = artwork.SelectSingleNode("ARTWORKID");
                    ((XmlElement)artwork).SetAttribute("Status", "Pending");

                    // fix for ALNA-7193 batch artwork generation creating duplicated artworkid node
                    if (xmlnode_ArtworkIDNode == null)
                    {
                        xmlnode_ArtworkIDNode = xmldoc_ArtworkCollection.CreateElement("ARTWORKID");
                        artwork.AppendChild(xmlnode_ArtworkIDNode);
                    }
                
                    // Whether the node was found or just created, it now carries the new ID,
                    // replacing any value the caller supplied.
                    xmlnode_ArtworkIDNode.InnerText = intArtworkID.ToString();
                    strCurrentArtworkName = artwork.SelectSingleNode("ARTWORKNAME").InnerText;
                    // ARTWORKDESCRIPTION is optional. When it is absent, the description becomes
                    // an empty string and the create XML gets an empty element.
                    xmlnode_ArtworkDescriptionNode = artwork.SelectSingleNode("ARTWORKDESCRIPTION");
                    if (xmlnode_ArtworkDescriptionNode != null)
                    {
                        strDescription = xmlnode_ArtworkDescriptionNode.InnerText;
                    }
                    else
                    {
                        strDescription = string.Empty;
                    }
                    // The custom size relation is built only when both WIDTH and HEIGHT are
                    // present; either one alone yields no size info. Values are escaped with
                    // SecurityElement.Escape, so characters such as < and & become entities.
                    if (artwork.SelectSingleNode("WIDTH") != null && artwork.SelectSingleNode("HEIGHT") != null)
                    {
                        strArtworkDimensionsInfo = "<ARTWORK_ARTWORKINFO TYPE='RELATION'>\r\n                                                <ARTWORKINFO><CUSTOM_HEIGHT>" + SecurityElement.Escape(artwork.SelectSingleNode("HEIGHT").InnerText) +
                                                    "</CUSTOM_HEIGHT><CUSTOM_WIDTH>" + SecurityElement.Escape(artwork.SelectSingleNode("WIDTH").InnerText) + "</CUSTOM_WIDTH></ARTWORKINFO>\r\n                                            </ARTWORK_ARTWORKINFO>";
                    }
                    else { strArtworkDimensionsInfo = string.Empty; }

                    // The name is rewritten in place through ref, so both the section name and
                    // ARTWORKNAME below use the converted form.
                    ArtworkProducerEngine.ConvertToAlphaNumericString(ref strCurrentArtworkName);

                    //Create a section for the new artwork.
                    artcommon = new ArtworkProducerCommon(UserID, Language, TenantName);

                    // Mode is forced to generation here. Require color data only in generation not in import
                    artcommon.Mode = ArtworkProducerCommon.ModeType.Generation;
                    // Reset for each artwork so that a failed section creation leaves placeholder
                    // {8} empty instead of reusing the previous artwork's section.
                    strSectionXML = null;
                    // The section name joins the converted name and the ID; for example, name
                    // "Box" and ID 42 give "Box_42". When status is not null, the artwork is still
                    // queued, only without an ARTWORK_SECTION relation.
                    status = artcommon.CreateSection(strCurrentArtworkName + "_" + intArtworkID.ToString(), null, out colID);

                    if (status == null)
                    {
                        strSectionXML = "<ARTWORK_SECTION TYPE='RELATION'>" + colID + "</ARTWORK_SECTION>";
                    }

                    // {3} appears twice so CREATEDON and MODIFIEDON share one timestamp. {7} and
                    // {8} are pre-built relation fragments that may be empty strings. The name and
                    // description pass through TrimAndReplaceSpecialChars, while the IDs are
                    // inserted as they are.
                    strinptxmlArtwork.AppendFormat(@"<ARTWORK>
                                                     <ARTWORKID>{0}</ARTWORKID>
                                                     <ARTWORKNAME>{1}</ARTWORKNAME>
                                                     <ARTWORKDESCRIPTION>{2}</ARTWORKDESCRIPTION>
                                                     <ARTWORKSTATUS>Files Pending</ARTWORKSTATUS>
                                                     <DISPLAYSTATUS>Draft</DISPLAYSTATUS>
                                                     <CREATEDFROM>BATCH ARTWORK GENERATION</CREATEDFROM>
                                                     <CREATEDON>{3}</CREATEDON>
                                                     <MODIFIEDON>{3}</MODIFIEDON>
                                                        <ARTWORK_CREATOR TYPE='RELATION'>{4}</ARTWORK_CREATOR>
                                                        <ARTWORK_MODIFIER TYPE='RELATION'>{4}</ARTWORK_MODIFIER>
                                                        <FORMAT_ARTWORK TYPE='RELATION' PARENTID='TRUE'>{5}</FORMAT_ARTWORK>
                                                        <ARTWORKJOB_ARTWORK TYPE='RELATION' PARENTID='TRUE'>{6}</ARTWORKJOB_ARTWORK>
                                                        {7}
                                                        {8}
                                                 </ARTWORK>",
                        intArtworkID, ALCommon.TrimAndReplaceSpecialChars(strCurrentArtworkName), ALCommon.TrimAndReplaceSpecialChars(strDescription),
                        ALCommon.CurrentDateTimeToXml(), UserID, strFormatID, JobID, strArtworkDimensionsInfo, strSectionXML);

                    // Each artwork gets one ENTITY/CREATEDATA operation, which carries its XML as
                    // the INPUTXML parameter.
                    op_AddOp = new Operation("ENTITY", "CREATEDATA");
                    op_AddOp.AddParameter("INPUTXML", strinptxmlArtwork.ToString());
                    ops_OperationQueue.AddOperation(op_AddOp);

                    // The increment comes back as an operation through out and is queued, not run
                    // here. Each artwork adds one, so a format shared by three artworks receives
                    // three increment operations.
                    status = objAPEngine.IncrementGenerationCount(strFormatID, ArtworkProducerCommon.EntityType.Format, false, out op_AddOp);
                    ops_OperationQueue.AddOperation(op_AddOp);
                }


                

                // The queue is serialised to XML and passed by ref to Execute, which may rewrite
                // it.
                strInputXML = ops_OperationQueue.Xml;

                objOMI = new OMInterface(UserID, Language, TenantName);
                // All queued creates and increments for the batch go through this single Execute
                // call.
                status = objOMI.Execute(ref strInputXML);

                // On failure, the method returns before ArtworkCollectionXML is reassigned, so the
                // caller keeps its original string and job progress is not recalculated.
                if (String.IsNullOrEmpty(status) == false) // If error encountered
                {
                    objErrorCommon.AppendError("APENGINE_ARTWORK_BATCH_CREATION_FAILED", this.GetType().ToString(), "CreateBatchArtworks", null, status);
                    return objErrorCommon.ErrorCollectionXML;
                }
                // Job progress is recalculated only after the batch has been persisted.
                objjobengine.CalculateJobProgress(JobID,out j_statusChanged, out cll_jobStatus);


                // Returns the modified document: each ARTWORK now has its new ARTWORKID and
                // Status="Pending".
                ArtworkCollectionXML = xmldoc_ArtworkCollection.InnerXml;
                return null;
            }

            catch (Exception ex)
            {
                strdict_AdditionalInfo.Add("APINAME", "CreateBatchArtworks()");
                strdict_AdditionalInfo.Add("MESSAGE", ex.ToString());

                // The job log gets only ex.Message, while the MESSAGE entry above holds
                // ex.ToString() with the stack trace.
                jobError = "Exception thrown in batch Artwork creation. Exception details: " + ex.Message;
                objjobengine.LogBatchJobError(JobID, "APENGINE_ARTWORK_EXCEPTION_OCCURED", jobError, null, ErrorType.Error, strdict_AdditionalInfo);

                objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_EXCEPTION", this.GetType().ToString(), "CreateBatchArtworks", ex, null);
                return objErrorCommon.ErrorCollectionXML;
            }

            finally
            {
                // Runs on success, on error returns and after exceptions alike, so every call logs
                // its end.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine CreateBatchArtworks Ends");
            }
        }

        /// <summary>
        /// Convenience overload that always passes true for MakeAsyncCall.
        /// </summary>
        public string UpdateArtwork(string ArtworkID, ref string TextAndGraphicElementValueXML)
        {
            return UpdateArtwork(ArtworkID, ref TextAndGraphicElementValueXML, true);
        }

        /// <summary>
        /// Handles the book side of an update first, then delegates the element and artwork update
        /// to UpdateArtworkOnly.
        /// </summary>
        public string UpdateArtwork(string ArtworkID, ref string TextAndGraphicElementValueXML, bool MakeAsyncCall)
        {
            string status = null, bookID = null;
            string inputxml;
            ArtworkProducerCommon artcommon;
            string formatID;
            ArtworkProducerCache cache;

            try
            {
                // Unlike the batch path, this instance is built with SolutionName as well.
                artcommon = new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName);
                // if it is book artwork then update book modified on and book modified by
                if (IsBookArtwork(UserID, Language, TenantName, ArtworkID, out bookID))
                {
                    // For book artworks, the caches are brought into line before the book is
                    // touched. If the format cache is valid, the artwork cache is checked against
                    // it and rebuilt in EDIT mode only when they differ. If the format cache is
                    // invalid, the format cache is rebuilt first and then the artwork cache.
                    GetFormatIDForArtwork(ArtworkID, out formatID);
                    cache = new ArtworkProducerCache(UserID, Language, TenantName);

                    bool bFormatCacheValid = cache.ValidateFormatCache(formatID);
                    if (bFormatCacheValid)
                    {

                        bFormatCacheValid = cache.ValidateArtworkCacheWithFormatCache(ArtworkID, formatID);
                        if (!bFormatCacheValid)
                        {
                            cache.PrepareArtworkCache(ArtworkID, "EDIT");
                        }
                    }
                    else
                    {

                        cache.PrepareFormatCache(formatID);
                        cache.PrepareArtworkCache(ArtworkID, "EDIT");
                    }


                    string artLastModifier = null;


                    //Update displaystatus field of book status 6.6.x.
                    inputxml = "<BOOK><BOOKID>" + bookID + "</BOOKID><STATUS>Draft</STATUS><DISPLAYSTATUS>" + artcommon.GetDisplayStatus("Book", "Draft", out artLastModifier) +
                        "</DISPLAYSTATUS><MODIFIEDON>" + ALCommon.CurrentDateTimeToXml() + "</MODIFIEDON></BOOK>";

                    // Sets the book to Draft with a display status from GetDisplayStatus and the
                    // current time. If this fails, the method returns here and the artwork itself
                    // is not updated.
                    status = ArtworkProducerEngine.CreateAndUpdateData(ref inputxml, "UPDATEDATA", UserID, Language, TenantName);
                    if (!String.IsNullOrEmpty(status))
                    {
                        objErrorCommon.AppendError("APENGINE_BOOK_STATUS_UPDATE_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                        return objErrorCommon.ErrorCollectionXML;
                    }
                }

                //Update Artwork No need to update eventhough which book it belongs to 
                if (status == null)
                {
                    // Runs for non-book artworks and for book artworks whose book update returned
                    // null.
                    status = UpdateArtworkOnly(ArtworkID, ref TextAndGraphicElementValueXML, MakeAsyncCall);
                }



                return status;
            }
            catch (Exception ex)
            {
                // The previous ReturnErrorXML is passed as detail, and the field is then replaced
                // by the new collection XML.
                objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_EXCPETION", this.GetType().ToString(), "UpdateArtwork", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;

            }
            finally
            {
                // Only the end is logged here; the start entry is written by UpdateArtworkOnly.
                ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", SessionID.ToString(), "Engine UpdateArtwork Ends");
            }
        }

        /// <summary>
        /// Builds one ARTWORK update XML while sending each text and graphic element to its engine
        /// and the tag cache. The first failure returns an error XML without submitting the
        /// artwork, although updates already made for earlier elements remain.
        /// </summary>
        public string UpdateArtworkOnly(string ArtworkID, ref string TextAndGraphicElementValueXML, bool MakeAsyncCall)
        {
            StringReader StringReader; XPathDocument XPathDoc; XPathNavigator XPathNav;
            string status = null, fileinguidvid = null,  extdid = null;
            XPathNavigator xpathnav_Modifier;
            XPathNavigator xpath_node;

            TextElementEngine txtEngine;

            XPathNodeIterator xpathnav_metadatas;
            string txtelementinfoxml;
            StringBuilder ArtworkXML;
            string artworkinput;
            GraphicElementEngine geEngine;
            string strGEinptxml, fileinguid, filePath, dimensions;
            XPathDocument graphicxpathdoc;
            XPathNavigator graphicxpathnav;
            StringReader strdr;
            XPathNavigator xpath_id_node;
            ArtworkProducerCache cache;
            ArtworkProducerCommon artcommon;
            string artLastModifier = null;

           

            try
            {
                artcommon = new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName);

                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine UpdateArtwork Starts");
                // Starts a fresh error collection for this update. UpdateArtwork(ref string),
                // called near the end, replaces it again.
                objErrorCommon = new ALErrorCommon();

                txtEngine = new TextElementEngine(UserID, Language, TenantName);
                
                geEngine = new GraphicElementEngine(UserID, Language, TenantName);
                cache = new ArtworkProducerCache(UserID, Language, TenantName);

                ArtworkXML = new StringBuilder();
                // MODIFIED='TRUE' marks the root. Relation elements are appended as elements are
                // processed, and the modifier and closing tag are added last.
                ArtworkXML.Append("<ARTWORK MODIFIED='TRUE'>");
                ArtworkXML.AppendFormat("<ARTWORKID>{0}</ARTWORKID>", ArtworkID);

                //Received Modified on date only here.For some Updates modifedon is dumb in 4.6.x. So added manually
                ArtworkXML.Append("<ARTWORKSTATUS>Draft</ARTWORKSTATUS><DISPLAYSTATUS>" + artcommon.GetDisplayStatus("Artwork", "Draft", out artLastModifier) + "</DISPLAYSTATUS>");
                // The modified time is written as separate DAY to SECOND parts taken from local
                // time, not through CurrentDateTimeToXml as in the batch path.
                ArtworkXML.AppendFormat("<MODIFIEDON><DAY>{0}</DAY><MONTH>{1}</MONTH><YEAR>{2}</YEAR><HOUR>{3}</HOUR><MINUTE>{4}</MINUTE><SECOND>{5}</SECOND></MODIFIEDON>",
                    DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                StringReader = new StringReader(TextAndGraphicElementValueXML);
                // The caller's element XML is read with DTDs prohibited and no resolver (see
                // CreateSafeXmlReaderSettings).
                XPathDoc = new XPathDocument(XmlReader.Create(StringReader, CreateSafeXmlReaderSettings()));
                XPathNav = XPathDoc.CreateNavigator();

              
                //Disassociate if user changed textelement value on alowner update.
                xpathnav_Modifier = XPathNav.SelectSingleNode("//ARTWORK_MODIFIER");
                // An ARTWORK_MODIFIER flagged DISASSOCIATE="TRUE" in the input is passed on
                // unchanged. Otherwise the artwork's current last modifier is looked up and
                // disassociated, so that the single modifier relation added at the end with UserID
                // takes its place.
                if (xpathnav_Modifier != null && xpathnav_Modifier.GetAttribute("DISASSOCIATE", "") == "TRUE")
                {
                    ArtworkXML.AppendFormat("<ARTWORK_MODIFIER TYPE='RELATION' DISASSOCIATE='TRUE' >{0}</ARTWORK_MODIFIER>", xpathnav_Modifier.InnerXml);
                }
                else
                {
                    // disassociate the old modifier because the new modifier may not be created 
                    // user can change form artowrk and modified by text element value node.
                    string existing_modifier_id = null;
                    status = GetArtworkLastModifier(ArtworkID, out existing_modifier_id);

                    // When the artwork has no recorded modifier, there is nothing to disassociate
                    // and no element is added.
                    if (!string.IsNullOrEmpty(existing_modifier_id))
                    {
                        ArtworkXML.AppendFormat("<ARTWORK_MODIFIER TYPE='RELATION' DISASSOCIATE='TRUE' >{0}</ARTWORK_MODIFIER>", existing_modifier_id);
                    }
                }
                xpathnav_Modifier = null;
                
                #region " Find Text Elements " 
          
                // Selects every TEXTELEMENT anywhere in the input, at any depth.
                XPathNodeIterator elementIterator = XPathNav.Select("//TEXTELEMENT");
                while (elementIterator.MoveNext())
                {
                    txtelementinfoxml = elementIterator.Current.OuterXml;
                        // The value ID is read before the update because UpdateTextElement
                        // rewrites txtelementinfoxml through ref. An ID present only after the
                        // update marks a new value, which is then related to the artwork. For
                        // example, input without TEXTELEMENTVALUEID and output containing 77
                        // yields ARTWORK_TEXTELEMENTVALUE 77.
                        string existingValid = Welbeza.ALCommon.GetInnerValue(ref txtelementinfoxml, "<TEXTELEMENTVALUEID>", "</TEXTELEMENTVALUEID>");
                    status = txtEngine.UpdateTextElement(ref txtelementinfoxml);
                        if (status == null)
                        {
                            if (existingValid == null)
                            {
                            extdid = Welbeza.ALCommon.GetInnerValue(ref txtelementinfoxml, "<TEXTELEMENTVALUEID>", "</TEXTELEMENTVALUEID>");
                            if (extdid != null)
                            {
                                ArtworkXML.AppendFormat("<ARTWORK_TEXTELEMENTVALUE TYPE='RELATION'>{0}</ARTWORK_TEXTELEMENTVALUE>", extdid);
                            }
                        }
                        // The cached value is read from the original input node, not from the
                        // updated XML. A missing node throws and is reported through the catch
                        // block.
                        string tagName = elementIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENTVALUE/TEXTELEMENTACTUALVALUE").InnerXml;
                        string tagID = elementIterator.Current.SelectSingleNode("TEXTELEMENTID").InnerXml;
                        // Success moves on to the next element with continue, and a cache failure
                        // falls through to the error return. Because status is null at that point,
                        // the error is appended without detail text.
                        if (cache.ModifyTextTagValue(ArtworkID, tagID, tagName) == true)
                        {
                            continue;
                        }
                        objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                        status = objErrorCommon.ErrorCollectionXML;
                        return status;
                    }
                    // Reached only when UpdateTextElement itself returned an error.
                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATETEXTELEMENT_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                    status = objErrorCommon.ErrorCollectionXML;
                    return status;
                }
                #endregion " Find Text Elements "
                elementIterator=null;

                // UPDATECACHE/TE entries update only the tag cache and are never sent to the text
                // element engine. Note that their value path uses TEVALUE rather than
                // TEXTELEMENTVALUE.
                elementIterator = XPathNav.Select("//UPDATECACHE/TE");
                while (elementIterator.MoveNext())
                {
                    string tagName = elementIterator.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEVALUE/TEXTELEMENTACTUALVALUE").InnerXml;
                    string tagID = elementIterator.Current.SelectSingleNode("TEXTELEMENTID").InnerXml;
                    if (cache.ModifyTextTagValue(ArtworkID, tagID, tagName) == false)
                    {
                        objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                        status = objErrorCommon.ErrorCollectionXML;
                        return status;
                    }
                }


                #region " Find Graphic Elements " 
                // Only graphic elements that are direct children of a GROUPELEMENT are processed.
                elementIterator = XPathNav.Select("//GROUPELEMENT/GRAPHICELEMENT");

                if (elementIterator.Count > 0)
                {
                    while (elementIterator.MoveNext())
                    {
                        bool changed = false;
                        string geinfoid = null;
                        strGEinptxml = elementIterator.Current.OuterXml;

                        // The pre-update XML is kept because UpdateGraphicElement rewrites
                        // strGEinptxml through ref. The code below reads flags such as MODIFIED
                        // and PATH from this original and reads IDs from the updated copy
                        // (docGEinput).
                        string tmpGEinptxml = strGEinptxml;
                        status = geEngine.UpdateGraphicElement(ref strGEinptxml);

                        if (status == null)
                        {
                            #region Constructs
                            //=== Start === to Execute Constructs
                            //Input XML is not being altered after UpdateGraphicElement. Changing input XML in the middle has to be avoided
                            strdr = new StringReader(tmpGEinptxml);
                            graphicxpathdoc = new XPathDocument(XmlReader.Create(strdr, CreateSafeXmlReaderSettings()));
                            graphicxpathnav = graphicxpathdoc.CreateNavigator();
                            XPathDocument docGEinput = new XPathDocument(XmlReader.Create(new StringReader(strGEinptxml), CreateSafeXmlReaderSettings()));

                            xpath_id_node = graphicxpathnav.SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT");
                            if (xpath_id_node != null)
                            {
                                // The ID is taken from the updated XML; if that node is missing
                                // there, .InnerXml throws.
                                fileinguidvid = docGEinput.CreateNavigator().SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT/GRAPHICELEMENTID").InnerXml;
                                // GetAttribute returns an empty string when the attribute is
                                // absent, so a replaced file without MODIFIED is added as a new
                                // ARTWORK_GRAPHICELEMENT relation.
                                if (xpath_id_node.GetAttribute("MODIFIED", "") == "" || xpath_id_node.GetAttribute("MODIFIED", "") == null)
                                {
                                    if (fileinguidvid != null)
                                    {
                                        ArtworkXML.AppendFormat("<ARTWORK_GRAPHICELEMENT TYPE='RELATION'>{0}</ARTWORK_GRAPHICELEMENT>", fileinguidvid);
                                    }
                                }
                                xpath_node = graphicxpathnav.SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT/FILESYSTEM/FILE/PATH");
                                // A PATH in the original input is queued to the cache as an UPLOAD
                                // with PENDING status. The element's DIMENSIONS are set on
                                // cache.FileDimensions before the call and cleared after it, so
                                // they apply to this call only.
                                if (xpath_node != null)
                                {
                                    filePath = graphicxpathnav.SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT/FILESYSTEM/FILE/PATH").Value;
                                    fileinguid = elementIterator.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
                                    XPathNavigator xpdim = elementIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/DIMENSIONS");
                                    if (xpdim != null)
                                    {
                                        dimensions = xpdim.Value;
                                        cache.FileDimensions = dimensions;
                                    }
                                    if (cache.ModifyGraphicTagValue(ArtworkID, fileinguid, filePath, ArtworkProducerCache.GraphicTagUpdateType.UPLOAD, ArtworkProducerCache.GraphicTagUpdateStatus.PENDING, MakeAsyncCall) == false)
                                    {
                                        objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                                        status = objErrorCommon.ErrorCollectionXML;
                                        return status;
                                    }
                                    changed = true;
                                    cache.FileDimensions = null;
                                }
                                else
                                {
                                    // Without a PATH, the file is looked up by the replaced file's
                                    // ID through getExternalFileFromDB, but only when DIMENSIONS
                                    // are present. An empty lookup result leaves changed false.
                                    XPathNavigator xpdim = elementIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/DIMENSIONS");
                                    if (xpdim != null)
                                    {
                                        dimensions = xpdim.Value;
                                        cache.FileDimensions = dimensions;
                                        XPathNavigator xpfileid = graphicxpathnav.SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT/GRAPHICELEMENTID");
                                        if (xpfileid != null)
                                        {
                                            fileinguid = elementIterator.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
                                            filePath = getExternalFileFromDB(xpfileid.Value);

                                            if (!string.IsNullOrEmpty(filePath))
                                            {
                                                if (cache.ModifyGraphicTagValue(ArtworkID, fileinguid, filePath, ArtworkProducerCache.GraphicTagUpdateType.UPLOAD, ArtworkProducerCache.GraphicTagUpdateStatus.PENDING, MakeAsyncCall) == false)
                                                {
                                                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                                                    status = objErrorCommon.ErrorCollectionXML;
                                                    return status;
                                                }
                                                changed = true;
                                            }
                                            cache.FileDimensions = null;
                                        }
                                    }
                                }
                            }

                            // An unmodified value info becomes a new relation and sets geinfoid.
                            // Otherwise geinfoid stays null and is passed as null to the asset
                            // cache call below.
                            xpath_node = graphicxpathnav.SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE");
                            if (xpath_node != null)
                            {
                                if (xpath_node.GetAttribute("MODIFIED", "") == "" || xpath_node.GetAttribute("MODIFIED", "") == null)
                                {
                                    geinfoid = docGEinput.CreateNavigator().SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/GRAPHICELEMENTVALUEID").InnerXml;
                                    ArtworkXML.AppendFormat("<ARTWORK_GRAPHICELEMENTVALUEINFO TYPE='RELATION'>{0}</ARTWORK_GRAPHICELEMENTVALUEINFO>", geinfoid);
                                }
                            }
                            XPathNodeIterator xpath_inner_node_Iterator = graphicxpathnav.Select("GRAPHICELEMENT/GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE");
                            while (xpath_inner_node_Iterator.MoveNext())
                            {
                                // Defaults to true so that, when no active asset is processed, a
                                // flagged asset is still disassociated. If the cache reports the
                                // value unchanged, the disassociation is skipped.
                                bool bGEInfoValueChanged = true;
                                XPathNavigator xpath_current = xpath_inner_node_Iterator.Current;
                                // Picks the first asset whose DISASSOCIATE attribute is absent,
                                // empty or FALSE in any letter case, since translate uppercases
                                // it. For example, "false" matches here and "True" does not.
                                xpath_node = xpath_current.SelectSingleNode("GRAPHICELEMENTVALUEINFO_DIGITALASSET[(@DISASSOCIATE='') or not(@DISASSOCIATE) or ((translate(@DISASSOCIATE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='FALSE'))]");
                                if (xpath_node != null)
                                {
                                    fileinguidvid = xpath_node.InnerXml;
                                    ArtworkXML.AppendFormat("<ARTWORK_DIGITALASSET TYPE='RELATION'>{0}</ARTWORK_DIGITALASSET>", fileinguidvid);
                                    fileinguid = elementIterator.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
                                    if (cache.ModifyGraphicTagValue(ArtworkID, fileinguid, geinfoid, xpath_node.InnerXml, ArtworkProducerCache.GraphicTagUpdateType.ASSET, ArtworkProducerCache.GraphicTagUpdateStatus.PENDING, MakeAsyncCall, out bGEInfoValueChanged) == false)
                                    {
                                        objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                                        status = objErrorCommon.ErrorCollectionXML;
                                        return status;
                                    }
                                    changed = true;
                                }

                                // The counterpart selector: an asset whose DISASSOCIATE equals
                                // TRUE in any letter case is disassociated from the artwork.
                                xpath_node = xpath_current.SelectSingleNode("GRAPHICELEMENTVALUEINFO_DIGITALASSET[(translate(@DISASSOCIATE,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='TRUE')]");
                                if (xpath_node != null)
                                {
                                    if (bGEInfoValueChanged == true)
                                    {
                                        fileinguidvid = xpath_node.InnerXml;
                                        ArtworkXML.AppendFormat("<ARTWORK_DIGITALASSET TYPE='RELATION' DISASSOCIATE='TRUE'>{0}</ARTWORK_DIGITALASSET>", fileinguidvid);
                                    }
                                }
                            }
                            xpath_inner_node_Iterator = null;


                            xpath_node = null;
                            // No image is signalled either by a GRAPHICELEMENT_NOPHOTO element or
                            // by a value whose NOIMAGE text is '1'. The cache then gets NOIMAGE
                            // with an empty path and DONE status, not PENDING.
                            xpath_node = graphicxpathnav.SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_NOPHOTO");
                            if (xpath_node == null)
                            {
                                xpath_node = graphicxpathnav.SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE [NOIMAGE/text()='1']");
                            }

                            if (xpath_node != null)
                            {
                                filePath = "";
                                fileinguid = elementIterator.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
                                if (cache.ModifyGraphicTagValue(ArtworkID, fileinguid, filePath, ArtworkProducerCache.GraphicTagUpdateType.NOIMAGE, ArtworkProducerCache.GraphicTagUpdateStatus.DONE, MakeAsyncCall) == false)
                                {
                                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                                    status = objErrorCommon.ErrorCollectionXML;
                                    return status;
                                }
                                changed = true;
                            }

                            //  === END === to Execute Constructs

                            //=== to Execute delele Constructs
                            xpathnav_metadatas = graphicxpathnav.Select("GRAPHICELEMENT/DELETE_GRAPHICELEMENTVALUE");
                            // extdid is reset because it last held a text value ID. Delete IDs are
                            // joined with semicolons, so IDs 5 and 9 give "5;9" and need one
                            // DeleteGraphicElement call.
                            extdid = null;
                            while (xpathnav_metadatas.MoveNext())
                            {
                                if (extdid == null)
                                {
                                    extdid = xpathnav_metadatas.Current.InnerXml;
                                }
                                else
                                {
                                    extdid = extdid + ";" + xpathnav_metadatas.Current.InnerXml;
                                }
                            }

                            if (extdid != null)
                            {
                                status = geEngine.DeleteGraphicElement(extdid);

                                if (status != null)
                                {
                                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_DELETEGRAPHICELEMENT_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                                    status = objErrorCommon.ErrorCollectionXML;
                                    return status;
                                }
                            }

                            //====DELETE ENDS




                            //END GE EXECUTION.

                            #endregion Constructs


                            if (!changed)
                            {
                                //ALNA-7599 if user is not changed replaced files or asstes then dont update cache
                                if (elementIterator.Current.SelectSingleNode("DONTUPDATECACHE") == null)
                                {
                                    //ALNA-492 : REWORK ON UPLOAD DIMENSIONS LOGIC
                                    fileinguid = elementIterator.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml;
                                    // When none of the steps above touched the cache and
                                    // DONTUPDATECACHE is absent, a DEFAULT refresh with a null
                                    // path is queued, carrying the element's DIMENSIONS if it has
                                    // any.
                                    XPathNavigator xpdim = elementIterator.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE/DIMENSIONS");
                                    if (xpdim != null)
                                    {
                                        dimensions = xpdim.Value;
                                        cache.FileDimensions = dimensions;
                                    }

                                    if (cache.ModifyGraphicTagValue(ArtworkID, fileinguid, null, ArtworkProducerCache.GraphicTagUpdateType.DEFAULT, ArtworkProducerCache.GraphicTagUpdateStatus.PENDING, MakeAsyncCall) == false)
                                    {
                                        objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATECACHE_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                                        status = objErrorCommon.ErrorCollectionXML;
                                        return status;
                                    }
                                    cache.FileDimensions = null;
                                }
                            }
                            // Moves to the next graphic element. Falling past this point means
                            // UpdateGraphicElement returned an error.
                            continue;
                        }

                        objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_UPDATEGRAPHICELEMENT_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                        status = objErrorCommon.ErrorCollectionXML;
                        return status;
                    }




                }
                #endregion " Find Graphic Elements "

                // The current user becomes the new modifier. This comes after any disassociation
                // of the old modifier appended earlier.
                ArtworkXML.AppendFormat(@"<ARTWORK_MODIFIER TYPE=""RELATION"">{0}</ARTWORK_MODIFIER>", UserID);
                ArtworkXML.Append("</ARTWORK>");

                artworkinput = ArtworkXML.ToString();

                // This call resets objErrorCommon, so the error appended below starts a new
                // collection.
                status = UpdateArtwork(ref artworkinput);
                // The caller's element XML is replaced by the submitted artwork XML, and this
                // happens even when the update failed, because the assignment comes before the
                // status check.
                TextAndGraphicElementValueXML = artworkinput;
                if (status != null)
                {
                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                    status = objErrorCommon.ErrorCollectionXML;
                    return status;
                }


                return null;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_EXCPETION", this.GetType().ToString(), "UpdateArtwork", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                // Logs the end both on success and on the early error returns.
                txtEngine = null;
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine UpdateArtwork Ends");
            }
        }

        /// <summary>
        /// This method updates the Artwork metadata.
        /// </summary>
        /// <param name="ArtworkXML">XML containing the Artwork metadata.</param>
        /// <returns>null if no issue, otherwise the error XML.</returns>
        public string UpdateArtwork(ref string ArtworkXML)
        {
            // Wraps the two-argument overload, always passing true, in a fresh error collection
            // and start/end log entries.
            string status = null;
            try
            {
                objErrorCommon = new ALErrorCommon();
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine UpdateArtwork Starts");

                status = UpdateArtwork(ref ArtworkXML, true);
                if (status != null)
                {
                    objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_FAILED", this.GetType().ToString(), "UpdateArtwork", null, status);
                    status = objErrorCommon.ErrorCollectionXML;
                }

                return status;
            }
            catch (Exception ex)
            {
                objErrorCommon.AppendError("APENGINE_ARTWORK_UPDATEARTWORK_EXCEPTION", this.GetType().ToString(), "UpdateArtwork", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            finally
            {
                ALCommon.WriteLog(this.TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine UpdateArtwork Ends");
            }
        }

        /// <summary>
        /// Builds new reader settings on each call. DTDs are prohibited, so a document with a
        /// DOCTYPE makes the reader throw XmlException, and the null resolver stops any external
        /// resource from being fetched.
        /// </summary>
        private static XmlReaderSettings CreateSafeXmlReaderSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return settings;
        }
    }
}
