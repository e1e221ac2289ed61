/*
 * Creates, saves and fills in Artwork records by sending XML requests through OMInterface,
 * FormatEngine and the artwork cache, and reports every failure as a returned string, where null
 * or empty means success. Both create methods first run CREATEDATA, which hands the XML back by
 * ref and so carries the new ARTWORKID, and then grant the creating user DELETE on that record.
 * CreateArtwork also raises the format's generation count and generates cache, sections and text
 * elements, while CreateBlankArtwork only creates and links one section. SaveArtwork writes edited
 * HTML as the format's original file, refreshes caches, reads element ids through GetTextTagValues
 * and passes the extracted values to UpdateArtwork.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.Data;
using System.Text;
using System.Xml.XPath;
using System.IO;
using Welbeza;
using Welbeza.Framework;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// Engine for creating and saving Artworks.
    /// </summary>
    /// 
    public partial class ArtworkEngine : ALBaseEngine
    {
        /// <summary>
        /// Error collector whose ErrorCollectionXML becomes the returned error; the create methods
        /// replace it with a new instance, so each call reports only its own errors.
        /// </summary>
        private Welbeza.ALErrorCommon objErrorCommon;

        /// <summary>
        /// Holds the error XML from the last caught exception; it is handed to AppendError as extra
        /// detail and then overwritten, so its value outlives a single call.
        /// </summary>
        string ReturnErrorXML;
        System.Collections.Specialized.StringDictionary strdict_AdditionalInfo;

        /// <summary>
        /// Constructor_
        /// </summary>
        public ArtworkEngine()
        {
            objErrorCommon = new ALErrorCommon();
        }

        /// <summary>
        /// A parameterized constructor which takes the userid,
        /// Language and tenant name as inputs
        /// </summary>
        /// <param name="UserID">userid of type u long</param>
        /// <param name="Language">The specific language selected</param>
        /// <param name="TenantName">The tenant name</param>
        public ArtworkEngine(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            objErrorCommon = new ALErrorCommon();
        }

        /// <summary>
        /// Session-aware constructor: SessionID appears in every log line and forms part of
        /// SaveArtwork's temporary folder path, so callers that save HTML need this overload.
        /// </summary>
        public ArtworkEngine(ulong SessionID, ulong UserID, string Language, string TenantName, string SolutionName)
            : base(SessionID, UserID, Language, TenantName, SolutionName)
        {
            objErrorCommon = new ALErrorCommon();
        }

        /// <summary>
        /// Creates an Artwork....
        /// </summary>
        /// <remarks>
        /// Creating an Artwork results in the following activities on the respective objects,
        /// Artwork - 
        /// Create Data on the metadata for the artwork
        /// Incrementation of generation count for the format on which it is based
        /// Grants the DELETE privilege for the Artwork creator on the artwork record
        /// To populate values for the TextElements of the artwork and to create the Section cache
        /// 
        /// <Br/>
        /// <u>Messages Involved </u>
        /// CreateData, IncrementGenerationCount, AUTHORIZATION CREATE
        /// 
        /// <u>Artwork objects involved </u>
        /// Artwork, Format, Section
        /// </remarks>
        /// <param name="ArtworkXML">
        /// The XML with the information for the new Artwork
        /// 
        /// The Input XML has the following layout, which is same as the corresponding CreateTemplate XML layout.
        /// 
        /// <ARTWORK><ARTWORKID>0</ARTWORKID><ARTWORKNAME>artworkname</ARTWORKNAME><ARTWORKTYPE>GRAPHIC</ARTWORKTYPE>
        /// <ARTWORK_FORMAT TYPE="RELATION"><FORMAT><FORMATID>1</FORMATID><FORMATNAME>formatname</FORMATNAME></FORMAT></ARTWORK_FORMAT>
        /// <ARTWORK_USER TYPE="RELATION"><USER><USERID>1</USERID><USERNAME>admin</USERNAME></USER></ARTWORK_USER></ARTWORK>
        /// </param>
        /// <returns>
        /// The result of generating the Artwork sections and text elements if the process was successful,
        /// or an Error XML if some error happened during the execution of the process
        /// </returns>
        public string CreateArtwork(ref string ArtworkXML)
        {
            string ReturnResult = null;
            ArtworkProducerCache objArtworkCache = new ArtworkProducerCache(UserID, Language, TenantName);
            OMInterface objOMInterface = null;
            OperationQueue queue = null;
            Operation oper = null;
            string strArtworkID = null;
            System.Text.StringBuilder outXmlBuilder = null;
            string strFormatId;
            ArtworkProducerCommon objAXMLCommon = null;

            try
            {
                // Paired with the "Ends" entry in the finally block, so the log brackets each call
                // whether or not it throws.
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine CreateArtwork Starts");

                objAXMLCommon = new ArtworkProducerCommon(UserID, Language, TenantName);

                // The format id is the inner text of the FORMAT_ARTWORK relation element, taken
                // before CreateAndUpdateData receives the XML by ref; it is used for the
                // generation count and for the generation step.
                strFormatId = Welbeza.ALCommon.GetInnerValue(ref ArtworkXML, "<FORMAT_ARTWORK TYPE=\"RELATION\">", "</FORMAT_ARTWORK>");

                // A new collector per call keeps errors left by earlier calls on this instance out
                // of this result.
                objErrorCommon = new ALErrorCommon();

                //1. Create Data on the metadata for the artwork

                ReturnResult = ArtworkProducerEngine.CreateAndUpdateData(ref ArtworkXML, "CREATEDATA", UserID, Language, TenantName);

                // Increment Generation Count only when no error are encountered during CreateData
                if (string.IsNullOrEmpty(ReturnResult))
                {
                    // Runs only when CreateData reported nothing; whatever it returns decides
                    // whether the DELETE grant is attempted.
                    ReturnResult = objAXMLCommon.IncrementGenerationCount(strFormatId, ArtworkProducerCommon.EntityType.Format, true, out oper);
                }

                //2. Grants the DELETE privilege for the Artwork creator on the artwork record
                if (string.IsNullOrEmpty(ReturnResult))
                {
                    // ARTWORKID is read after CreateAndUpdateData, so the value comes from the XML
                    // as that call left it, which carries the id of the record just created.
                    strArtworkID = Welbeza.ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKID>", "</ARTWORKID>");
                    outXmlBuilder = new StringBuilder();

                    // Access-control request: one entry giving the current UserID the DELETE
                    // privilege on the ARTWORK entity with the id above.
                    outXmlBuilder.Append("<AUTHORIZATION>");
                    outXmlBuilder.Append("<OBJECTINSTANCE>");
                    outXmlBuilder.AppendFormat("<OBJECTID>{0}</OBJECTID>", strArtworkID);
                    outXmlBuilder.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                    outXmlBuilder.Append("<OBJECTTYPENAME>ARTWORK</OBJECTTYPENAME>");
                    outXmlBuilder.Append("<ACCESSCONTROLLIST>");
                    outXmlBuilder.Append("<ACCESSCONTROLENTRY>");
                    outXmlBuilder.AppendFormat("<PRIVILEGENAME>DELETE</PRIVILEGENAME>");
                    outXmlBuilder.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                    outXmlBuilder.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", UserID);
                    outXmlBuilder.Append("</ACCESSCONTROLENTRY>");
                    outXmlBuilder.Append("</ACCESSCONTROLLIST>");
                    outXmlBuilder.Append("</OBJECTINSTANCE>");
                    outXmlBuilder.Append("</AUTHORIZATION>");

                    objOMInterface = new OMInterface(UserID, Language, TenantName);

                    // The request is wrapped as an AUTHORIZATION/CREATE operation whose INPUTXML
                    // parameter holds the XML built above; queue.Xml is the serialized queue that
                    // Execute consumes.
                    queue = new OperationQueue(true);
                    oper = new Operation("AUTHORIZATION", "CREATE");
                    oper.AddParameter("INPUTXML", outXmlBuilder.ToString());
                    queue.AddOperation(oper);

                    string objXml = queue.Xml;

                    ReturnResult = objOMInterface.Execute(ref objXml);
                }

                // Any non-null result from the three steps is wrapped into the error collection
                // and returned; only a null result goes on to
                // GenerateArtwork_Cache_Section_TextElements, whose result becomes the return
                // value.
                if (ReturnResult != null)
                {
                    objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_FAILED", this.GetType().ToString(), "CreateArtwork", null, ReturnResult);
                    ReturnResult = objErrorCommon.ErrorCollectionXML;
                }
                else
                {
                    //- To populate values for the TextElements of the artwork with the values of the artwork created 
                    //- Creates the Section Cache for the Artwork
                    ReturnResult = GenerateArtwork_Cache_Section_TextElements(strFormatId, ref ArtworkXML);
                }

                return ReturnResult;
            }
            catch (Exception objException)
            {
                // Exceptions are turned into error XML rather than rethrown, so callers always
                // receive a string.
                objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_EXCEPTION", this.GetType().ToString(), "CreateArtwork", objException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                // Runs on success, failure and exception alike.
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine CreateArtwork Ends");
            }
        }

        /// <summary>
        /// Saves the updated artwork with the textelements values in to the Artwork Metadata
        /// </summary>
        /// <param name="ArtworkID">
        /// ArtworkID is the Artwork which is going to be saved after updating with the textelement information
        /// </param>
        /// <param name="ArtworkHTML">
        /// ArtworkHTML is the artwork which is updated with textelements information
        /// </param>
        /// <returns>
        /// Returns the result of updating the Artwork with the textelement and graphicelement information
        /// </returns>
        public string SaveArtwork(string ArtworkID, string ArtworkHTML)
        {
            FormatEngine objFormatEngine = null;
            string ReturnResult = null;
            string strUpdateFormatXML = null;
            string strFormatID = null;
            string strFormatsFolder = null;
            string strOutputXML = null;
            string strFileName = null;
            string strFileToUpdate = null;
            string strAttributeValue = null;
            string strTemplateID = null;
            string TextTagValues = null;
            string tm_textelementid = null;
            string tm_textelementvalueId = null;
            string strGraphicTagName = null;
            string strGraphicElementID = null;
            string strGraphicElementValueID = null;
            string strShowURL = null;
            string strURL = null;
            string strURLProtocol = null;
            string strURLTarget = null;
            string strURLType = null;
            StringBuilder objSB = new StringBuilder();
            StringBuilder objOutPutSB = null;
            StringBuilder objTextElementOutXml = null;
            StringBuilder objGraphicOutXml = null;
            XPathDocument ArtworkGetDoc = null;
            XPathDocument objHTMLXPath = null;
            XPathDocument objArtworkXpath = null;
            XPathNavigator objArtworkNav = null;
            XPathNavigator objArtworkTextElementValueNav = null;
            XPathNavigator objArtworkGraphicElementValueNav = null;
            XPathNavigator objHTMLCreatedNav = null;
            XPathNavigator objArtworkCreatedNav = null;
            XPathNodeIterator objTextTagIterator = null;
            XPathNodeIterator objGraphicTagIterator = null;
            XPathNavigator objTextTagNav;

            //Getting the FormatID for the Format on which the Artwork is based.
            GetFormatIDForArtwork(ArtworkID, out strFormatID);

            // Per-session, per-format working folder, e.g. session 42 and format 7 give
            // <temp>\Integration\42\7\Main.html.
            strFormatsFolder = ALCommon.GetTempPath() + "\\Integration\\" + this.SessionID + "\\" +strFormatID;
            strFileName = "Main.html";
            strFileToUpdate = strFormatsFolder + "\\Main.html";

            if (!(Directory.Exists(strFormatsFolder)))
            {
                Directory.CreateDirectory(strFormatsFolder);
            }

            // Overwrites any Main.html already in the folder with the edited HTML exactly as
            // passed in.
            File.WriteAllText(strFileToUpdate, ArtworkHTML);

            /////Creates new File(with the html) and adds it to the Format record - note that THIS IS NOT CREATING AN ARTWORK
            strOutputXML = "Operation='UPDATE'";            
            // Describes the file as an UPDATE of the format's ORIGINALFILE field; name, display
            // name and path are passed through TrimAndReplaceSpecialChars before they go into the
            // XML.
            objSB.Append("<FILESYSTEM>");

            objSB.AppendFormat("<FILE {0}><NAME>{1}</NAME><DISPLAYNAME>{2}</DISPLAYNAME><PATH>{3}</PATH><FIELDNAME>ORIGINALFILE</FIELDNAME></FILE>",
             strOutputXML, ALCommon.TrimAndReplaceSpecialChars(strFileName), ALCommon.TrimAndReplaceSpecialChars(strFileName), ALCommon.TrimAndReplaceSpecialChars(strFileToUpdate));

            objSB.Append("</FILESYSTEM>");

            strAttributeValue = objSB.ToString();

            objOutPutSB = new StringBuilder(30);
            // Wraps the file description in a FORMAT element keyed by the format id, so the update
            // targets the format record and not the artwork.
            objOutPutSB.AppendFormat("<FORMAT><FORMATID>{0}</FORMATID>", strFormatID);
            objOutPutSB.Append(strAttributeValue);
            objOutPutSB.Append("</FORMAT>");

            strUpdateFormatXML = objOutPutSB.ToString();

            objFormatEngine = new FormatEngine(UserID, Language, TenantName);
            ReturnResult = objFormatEngine.UpdateFormat(ref strUpdateFormatXML, true);
            // A format update failure stops the save before any cache or artwork change is made.
            if (!string.IsNullOrEmpty(ReturnResult))
            {
                return ReturnResult;
            }

            ArtworkProducerCache objArtworkCache = new ArtworkProducerCache(UserID, Language, TenantName);

            // The format cache is prepared only when its Original subfolder is missing; the
            // artwork cache's original file is refreshed on every save.
            if (!Directory.Exists(ArtworkProducerCache.GetCacheFolderPath(TenantName, strFormatID, ArtworkProducerCache.CacheType.FormatCache) + "\\Original"))
            {
                ReturnResult = objArtworkCache.PrepareFormatCache(strFormatID);
            }

            objArtworkCache.UpdateArtworkCacheOriginalFile(ArtworkID);
            
            //Following are to update the artwork
            ReturnResult = GetTextTagValues(ArtworkID, strFormatID, out TextTagValues);
            // Without the search result there is nothing to map the HTML onto, so an error here
            // ends the save.
            if (!string.IsNullOrEmpty(ReturnResult))
            {
                return ReturnResult;
            }

          

                // One builder is reused for each text element and appended into the
                // PAGE/GROUPELEMENT output that becomes the artwork update.
                objTextElementOutXml = new StringBuilder(30);

                objOutPutSB = new StringBuilder(30);

                objOutPutSB.Append("<PAGE><GROUPELEMENT>");

                // All ids come from the ARTWORK node of the search result: the format's
                // TEXTELEMENT list drives the loop, and the artwork's existing values decide
                // update or insert.
                ArtworkGetDoc = new XPathDocument(new StringReader(TextTagValues));
                objArtworkNav = ArtworkGetDoc.CreateNavigator();
                objArtworkNav = objArtworkNav.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK");

                objTextTagIterator = objArtworkNav.Select("FORMAT_ARTWORK/FORMAT/FORMAT_TEXTELEMENT/TEXTELEMENT");

                // Keeps only the text from the first "<html" through the end of the last "</html>"
                // (7 characters); for "x<html>a</html>y" this yields "<html>a</html>". If either
                // tag is missing, IndexOf returns -1 and Substring throws, and nothing in this
                // method catches it.
                ArtworkHTML = ArtworkHTML.Substring(ArtworkHTML.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase), ArtworkHTML.LastIndexOf("</html>", StringComparison.InvariantCultureIgnoreCase) - ArtworkHTML.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase) + 7);
                // The opening html tag, up to its first '>', is checked for an XSL namespace
                // declaration.
                strAttributeValue = ArtworkHTML.Substring(0, ArtworkHTML.IndexOf(">") + 1);

                if (!strAttributeValue.Contains("xmlns:xsl"))
                {
                    // Inserts the XSL namespace right after "<html" so that any xsl:-prefixed
                    // markup in the page has a declared prefix and can be loaded as XML below.
                    ArtworkHTML = ArtworkHTML.Insert(ArtworkHTML.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase) + 5, " xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" ");
                }

                // The trimmed HTML must be well-formed XML for XPathDocument to load it; the
                // navigator is searched by element id for each tag.
                objHTMLXPath = new XPathDocument(new StringReader(ArtworkHTML));
                objHTMLCreatedNav = objHTMLXPath.CreateNavigator();
                string contentss = null;

                while (objTextTagIterator.MoveNext())
                {
                    strFileToUpdate = null;
                    tm_textelementvalueId = null;
                    tm_textelementid = null;
                    // Clears the reused builder so each text element's XML starts empty.
                    objTextElementOutXml.Remove(0, objTextElementOutXml.Length);

                    //built the Artwork_TextElementValue XML for Textelement
                    objTextElementOutXml.Append("<TEXTELEMENT MODIFIED='TRUE'>");
                    tm_textelementid = objTextTagIterator.Current.SelectSingleNode("TEXTELEMENTID").Value.ToString();
                    objTextElementOutXml.AppendFormat("<TEXTELEMENTID>{0}</TEXTELEMENTID>", tm_textelementid);

                    // strFileToUpdate is reused here to hold the element's TEXTTAGNAME, which is
                    // the id prefix searched for in the HTML.
                    strFileToUpdate = objTextTagIterator.Current.SelectSingleNode("TEXTTAGNAME").Value.ToString();

                    objTextElementOutXml.Append("<TEXTELEMENT_TEXTELEMENTVALUE TYPE='RELATION'>");
                    // Finds the artwork's existing value for this text element; if one exists it
                    // is updated by its id, otherwise a new value element is written.
                    objArtworkTextElementValueNav = objArtworkNav.SelectSingleNode("ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE [TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT/TEXTELEMENTID/text()='" + tm_textelementid + "']");

                    if (objArtworkTextElementValueNav != null)
                    {
                        tm_textelementvalueId = objArtworkTextElementValueNav.SelectSingleNode("TEXTELEMENTVALUEID").Value;
                        objTextElementOutXml.Append("<TEXTELEMENTVALUE MODIFIED='TRUE'>");
                        objTextElementOutXml.AppendFormat("<TEXTELEMENTVALUEID>{0}</TEXTELEMENTVALUEID>", tm_textelementvalueId);
                    }
                    else
                    {
                        objTextElementOutXml.Append("<TEXTELEMENTVALUE>");
                    }

                    if (!string.IsNullOrEmpty(strFileToUpdate))
                    {
                        // Matches the first element in document order whose id, with ASCII letters
                        // uppercased, starts with the uppercased tag name: tag "Headline" matches
                        // id "headline_1". Because this is a prefix test, a shorter tag name can
                        // also match a longer id.
                        objTextTagNav = objHTMLCreatedNav.SelectSingleNode("//*[(starts-with(translate(@id,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'),'" + strFileToUpdate.ToUpper().ToString() + "'))]");
                        strShowURL = null;

                        if (objTextTagNav != null)
                        {
                            // InnerXml keeps child markup, so formatted text inside the element is
                            // stored with its tags.
                            strShowURL = objTextTagNav.InnerXml;
                        }

                        // Decoding and then re-encoding brings the value to a single encoded form
                        // before it is embedded in TEXTELEMENTACTUALVALUE.
                        strShowURL = ALSpecialCharHandling.DecodeSpecialCharacters(strShowURL);
                        ALSpecialCharHandling.EncodeSpecialCharacters(ref strShowURL);
                        objTextElementOutXml.AppendFormat("<TEXTELEMENTACTUALVALUE>{0}</TEXTELEMENTACTUALVALUE>", strShowURL);
                    }

                    objTextElementOutXml.Append("</TEXTELEMENTVALUE>");
                    objTextElementOutXml.Append("</TEXTELEMENT_TEXTELEMENTVALUE>");
                    objTextElementOutXml.Append("</TEXTELEMENT>");

                    objOutPutSB.Append(objTextElementOutXml);

                }

                // Graphic elements follow the same update-or-insert pattern, but take their link
                // data from an anchor in the HTML instead of inner text.
                objGraphicOutXml = new StringBuilder(30);

                // A second navigator over the same search result is used only to look up existing
                // graphic element values.
                objArtworkXpath = new XPathDocument(new StringReader(TextTagValues));
                objArtworkCreatedNav = objArtworkXpath.CreateNavigator();
                objArtworkCreatedNav = objArtworkCreatedNav.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK");

                // The graphic list is read from the first navigator's format node, the same source
                // the text loop used.
                objGraphicTagIterator = objArtworkNav.Select("FORMAT_ARTWORK/FORMAT/FORMAT_GRAPHICELEMENT/GRAPHICELEMENT");

                while (objGraphicTagIterator.MoveNext())
                {
                    strGraphicTagName = null;
                    strGraphicElementID = null;
                    strGraphicElementValueID = null;
                    // Clears the reused builder for this graphic element.
                    objGraphicOutXml.Remove(0, objGraphicOutXml.Length);
                    objGraphicOutXml.Append("<GRAPHICELEMENT MODIFIED='TRUE'>");
                    strGraphicElementID = objGraphicTagIterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value.ToString();
                    objGraphicOutXml.AppendFormat("<GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>", strGraphicElementID);
                    strGraphicTagName = objGraphicTagIterator.Current.SelectSingleNode("GRAPHICTAGNAME").Value.ToString();

                    objGraphicOutXml.Append("<GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO TYPE='RELATION'>");
                    // An existing value for this graphic element is updated by its id; otherwise a
                    // new value element is written.
                    objArtworkGraphicElementValueNav = objArtworkCreatedNav.SelectSingleNode("ARTWORK_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE [GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT/GRAPHICELEMENTID/text()='" + strGraphicElementID + "']");

                    if (objArtworkGraphicElementValueNav != null)
                    {
                        strGraphicElementValueID = objArtworkGraphicElementValueNav.SelectSingleNode("GRAPHICELEMENTVALUEID").Value;
                        objGraphicOutXml.Append("<GRAPHICELEMENTVALUE MODIFIED='TRUE'>");
                        objGraphicOutXml.AppendFormat("<GRAPHICELEMENTVALUEID>{0}</GRAPHICELEMENTVALUEID>", strGraphicElementValueID);
                    }
                    else
                    {
                        objGraphicOutXml.Append("<GRAPHICELEMENTVALUE>");
                    }

                    if (!string.IsNullOrEmpty(strGraphicTagName))
                    {
                        contentss = null;
                        strShowURL = null;
                        strURL = null;
                        strURLTarget = null;
                        strURLType = null;
                        strURLProtocol = null;

                        // Graphic elements are found by ids that start with "A_" plus the tag
                        // name, case-insensitively for ASCII letters; tag "logo" matches ids such
                        // as "a_logo1".
                        XPathNodeIterator objGraphicNav1 = objHTMLCreatedNav.CreateNavigator().Select("//*[(starts-with(translate(@id,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ'),'A_" + strGraphicTagName.ToUpper().ToString() + "'))]");

                        // Every match is visited but only the last one's OuterXml is kept, so with
                        // ids "a_logo1" and "A_LOGO2" the second element supplies the link.
                        while (objGraphicNav1.MoveNext())
                        {
                            contentss = objGraphicNav1.Current.OuterXml;
                        }

                        // No matching element means no link: SHOWURL 0, URLTYPE NONE and empty
                        // protocol, URL and target.
                        if (string.IsNullOrEmpty(contentss))
                        {
                            strShowURL = "0";
                            strURL = "";
                            strURLTarget = "";
                            strURLProtocol = "";
                            strURLType = "NONE";

                            objGraphicOutXml.AppendFormat("<SHOWURL>{0}</SHOWURL>", strShowURL);
                            objGraphicOutXml.AppendFormat("<URLPROTOCOL>{0}</URLPROTOCOL>", strURLProtocol);
                            objGraphicOutXml.AppendFormat("<URL>{0}</URL>", strURL);
                            objGraphicOutXml.AppendFormat("<URLTARGET>{0}</URLTARGET>", strURLTarget);
                            objGraphicOutXml.AppendFormat("<URLTYPE>{0}</URLTYPE>", strURLType);
                        }
                        else
                        {
                            // A matching element is treated as a link, so SHOWURL is set to 1.
                            strShowURL = "1";
                            strShowURL = ALSpecialCharHandling.DecodeSpecialCharacters(strShowURL);
                            ALSpecialCharHandling.EncodeSpecialCharacters(ref strShowURL);
                            objGraphicOutXml.AppendFormat("<SHOWURL>{0}</SHOWURL>", strShowURL);

                            strURLProtocol = contentss.Substring(contentss.ToUpper().IndexOf("HREF=\"") + 6, contentss.ToUpper().IndexOf("://") - contentss.ToUpper().IndexOf("HREF=\"") - 6);
                            strURLProtocol = strURLProtocol + "://";
                            strURLProtocol = ALSpecialCharHandling.DecodeSpecialCharacters(strURLProtocol);
                            ALSpecialCharHandling.EncodeSpecialCharacters(ref strURLProtocol);
                            if (!string.IsNullOrEmpty(strURLProtocol.Trim()))
                                objGraphicOutXml.AppendFormat("<URLPROTOCOL>{0}</URLPROTOCOL>", strURLProtocol);

                            // The URL ends at the quote before " TARGET=" or, without a target
                            // attribute, at the first '">' that closes the start tag.
                            int colonindex = contentss.ToUpper().IndexOf("\" TARGET=");
                            if (colonindex == -1)
                                colonindex = contentss.ToUpper().IndexOf("\">");

                            strURL = contentss.Substring(contentss.ToUpper().IndexOf(" HREF=") + 7, colonindex - contentss.ToUpper().IndexOf(" HREF=") - 7);
                            strURL = ALSpecialCharHandling.DecodeSpecialCharacters(strURL);
                            ALSpecialCharHandling.EncodeSpecialCharacters(ref strURL);
                            if (!string.IsNullOrEmpty(strURL.Trim()))
                                objGraphicOutXml.AppendFormat("<URL>{0}</URL>", strURL);

                            // Reads the text between the last TARGET=" (8 characters) and the
                            // first '">'; "_blank" in any case maps to NEW, and every other value
                            // maps to SAME.
                            strURLTarget = contentss.Substring(contentss.ToUpper().LastIndexOf("TARGET=\"") + 8, contentss.ToUpper().IndexOf("\">") - contentss.ToUpper().LastIndexOf("TARGET=\"") - 8);
                            if (strURLTarget.ToUpper().ToString().Equals("_BLANK"))
                            {
                                strURLTarget = "NEW";
                            }
                            else
                            {
                                strURLTarget = "SAME";
                            }
                            objGraphicOutXml.AppendFormat("<URLTARGET>{0}</URLTARGET>", strURLTarget);
                            // Every matched link is stored with URLTYPE TRACKING.
                            strURLType = "TRACKING";
                            strURLType = ALSpecialCharHandling.DecodeSpecialCharacters(strURLType);
                            ALSpecialCharHandling.EncodeSpecialCharacters(ref strURLType);
                            if (!string.IsNullOrEmpty(strURLType.Trim()))
                                objGraphicOutXml.AppendFormat("<URLTYPE>{0}</URLTYPE>", strURLType);
                        }
                    }

                    objGraphicOutXml.Append("</GRAPHICELEMENTVALUE>");
                    objGraphicOutXml.Append("</GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO>");
                    objGraphicOutXml.Append("</GRAPHICELEMENT>");
                    objOutPutSB.Append(objGraphicOutXml);
                }

                // Closes the page XML, which now holds one TEXTELEMENT per format text element
                // followed by one GRAPHICELEMENT per format graphic element.
                objOutPutSB.Append("</GROUPELEMENT></PAGE>");
               
                strTemplateID = objOutPutSB.ToString();

            // The assembled PAGE XML is applied to the artwork, and its result is the method's
            // return value.
            ReturnResult = UpdateArtwork(ArtworkID, ref strTemplateID, false);

            return ReturnResult;
        }

        /// <summary>
        /// Gets the textelements corresponding to the Artwork and the format on which it is created
        /// </summary>
        /// <param name="ArtworkID">
        /// ArtworkID of the Artwork that is being made ready for editing 
        /// </param>
        /// <param name="FormatId">
        /// FormatId of the Format on which the Artwork is created
        /// </param>
        /// <param name="TextTagValues">
        /// Textelement values of the textelements corresponding to the Format and ArtworkID passed
        /// are passed back in the out parameter TextTagValues
        /// </param>
        /// <returns>
        /// Returns the error string if any error has occured or else returns empty string
        /// </returns>
        public string GetTextTagValues(string ArtworkID, string FormatId, out string TextTagValues)
        {
            string ReturnResult = null;
            
            // An out parameter must be assigned before it is passed by ref to GetHierarchialData.
            TextTagValues = null;
            // Build an XML to fetch the required params from the ObjectManager
            StringBuilder objSearchXml = null;
            OMInterface objOmIntf = null;

            // The builder's starting capacity of 255 only sizes its first allocation; it grows to
            // fit the search text.
            objSearchXml = new StringBuilder(255);
            // Requests the ARTWORK row with the given id under READ privilege, along with its text
            // and graphic element values, each linked to its element id, and the FORMAT_ARTWORK
            // relation filtered to FormatId with the format's text and graphic elements and their
            // tag names. Both ids pass through SecurityElement.Escape, so characters such as & and
            // < become XML entities.
            objSearchXml.Append(@"<SEARCH>
                            <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                           <TARGETENTITY>
                              <PRIVILEGENAME>READ</PRIVILEGENAME>
                              <FILTERLIST>
                                <FILTER>
                                  <EXPRESSION>ARTWORKID</EXPRESSION>
                                  <OPERATOR>EQUALTO</OPERATOR>
                                  <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(ArtworkID) + @"</EXPRESSIONVALUE>
                                  <FILTERID>1</FILTERID>
                                  <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                </FILTER>
                              </FILTERLIST>
                              <SELECTLIST>
                                <EXPRESSION>
                                  <FIELDNAME>ARTWORKID</FIELDNAME>
                                  <ALIAS>ARTWORKID</ALIAS>
                                </EXPRESSION>
                              </SELECTLIST>
                             <RELATIONSHIP NAME='ARTWORK_TEXTELEMENTVALUE'>
                                <SELECTLIST>
                                  <EXPRESSION>
                                    <FIELDNAME>TEXTELEMENTVALUEID</FIELDNAME>
                                    <ALIAS>TEXTELEMENTVALUEID</ALIAS>
                                  </EXPRESSION>
                                  <EXPRESSION>
                                    <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                    <ALIAS>TEXTELEMENTID</ALIAS>
                                  </EXPRESSION>
                                </SELECTLIST>
                                <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>
                                  <SELECTLIST>
                                    <EXPRESSION>
                                      <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                      <ALIAS>TEXTELEMENTID</ALIAS>
                                    </EXPRESSION>
                                  </SELECTLIST>
                                </RELATIONSHIP>
                              </RELATIONSHIP>
                              <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENTVALUEINFO'>
                                <SELECTLIST>
                                  <EXPRESSION>
                                    <FIELDNAME>GRAPHICELEMENTVALUEID</FIELDNAME>
                                    <ALIAS>GRAPHICELEMENTVALUEID</ALIAS>
                                  </EXPRESSION>
                                </SELECTLIST>
                                <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>
                                  <SELECTLIST>
                                    <EXPRESSION>
                                      <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                      <ALIAS>GRAPHICELEMENTID</ALIAS>
                                    </EXPRESSION>
                                  </SELECTLIST>
                                </RELATIONSHIP>
                              </RELATIONSHIP>
                              <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENT'>
                                <SELECTLIST>
                                  <EXPRESSION>
                                    <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                    <ALIAS>GRAPHICELEMENTID</ALIAS>
                                  </EXPRESSION>
                                </SELECTLIST>
                              </RELATIONSHIP>
                              <RELATIONSHIP NAME='FORMAT_ARTWORK'>
                                <SELECTLIST>
                                  <EXPRESSION>
                                    <FIELDNAME>FORMATID</FIELDNAME>
                                    <ALIAS>FORMATID</ALIAS>
                                  </EXPRESSION>
                                </SELECTLIST>
                                <FILTERLIST>
                                  <FILTER>
                                    <EXPRESSION>FORMATID</EXPRESSION>
                                    <OPERATOR>EQUALTO</OPERATOR>
                                    <EXPRESSIONVALUE>" + System.Security.SecurityElement.Escape(FormatId) + @"</EXPRESSIONVALUE>
                                    <FILTERID>1</FILTERID>
                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                  </FILTER>
                                </FILTERLIST>
                                <RELATIONSHIP NAME='FORMAT_TEXTELEMENT'>
                                  <SELECTLIST>
                                    <EXPRESSION>
                                      <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                      <ALIAS>TEXTELEMENTID</ALIAS>
                                    </EXPRESSION>
                                    <EXPRESSION>
                                      <FIELDNAME>TEXTTAGNAME</FIELDNAME>
                                      <ALIAS>TEXTTAGNAME</ALIAS>
                                    </EXPRESSION>
                                  </SELECTLIST>                                  
                                </RELATIONSHIP>
                                <RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>
                                  <SELECTLIST>
                                    <EXPRESSION>
                                      <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                      <ALIAS>GRAPHICELEMENTID</ALIAS>
                                    </EXPRESSION>
                                    <EXPRESSION>
                                      <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>
                                      <ALIAS>GRAPHICTAGNAME</ALIAS>
                                    </EXPRESSION>
                                  </SELECTLIST>                                  
                                </RELATIONSHIP>
                              </RELATIONSHIP>
                            </TARGETENTITY>
                          </SEARCH>");

            // The result is returned as ARTWORKCOLLECTION/ARTWORK, the shape SaveArtwork
            // navigates.
            objOmIntf = new OMInterface(UserID, Language, TenantName);
            // On failure the returned string holds the error and TextTagValues may stay null.
            // SaveArtwork returns that error instead of parsing.
            ReturnResult = objOmIntf.GetHierarchialData(objSearchXml.ToString(), ref TextTagValues);
            return ReturnResult;
        }

        /// <summary>
        /// This function creates a blank artwork which has no textelement values associated with it
        /// </summary>
        /// <param name="ArtworkXML">
        /// The input ArtworkXML is the XML that contains the basic Artwork information
        /// Sample Artwork Xml
        /// <ARTWORK>
        /// <ARTWORKID></ARTWORKID>
        /// <ARTWORKNAME>A4_test 8x12cm_2</ARTWORKNAME>
        /// <ARTWORKTYPE>GRAPHIC</ARTWORKTYPE>
        /// <ARTWORK_FORMAT TYPE="RELATION">
        /// <FORMAT>
        /// <FORMATID>5</FORMATID>
        /// </FORMAT>
        /// </ARTWORK_FORMAT>
        /// <ARTWORK_USER TYPE="RELATION">
        /// <USER>
        /// <USERID>1</USERID>
        /// <USERNAME></USERNAME>
        /// </USER>
        /// </ARTWORK_USER>
        /// </ARTWORK>
        /// </param>
        /// <returns>
        /// Returns the result of connecting the created section to the Artwork, or an Error XML
        /// </returns>
        public string CreateBlankArtwork(ref string ArtworkXML)
        {
            string ReturnResult = null;
            ArtworkProducerCache objArtworkCache = new ArtworkProducerCache(UserID, Language, TenantName);
            OMInterface objOMInterface = null;
            OperationQueue queue = null;
            Operation oper = null;
            string strArtworkID = null;
            System.Text.StringBuilder outXmlBuilder = null;
            
            try
            {
                // Paired with the "Ends" entry in the finally block, so each call is bracketed in
                // the log.
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine CreateBlankArtwork Starts");

                ArtworkProducerCommon objAXMLCommon = new ArtworkProducerCommon(UserID, Language, TenantName);

                outXmlBuilder = null;
                strArtworkID = null;
                //1. Create an Artwork - Create Data on the metadata for the artwork
                objErrorCommon = new ALErrorCommon();

                // Creates the record the same way CreateArtwork does, but no generation count is
                // incremented for a blank artwork.
                ReturnResult = ArtworkProducerEngine.CreateAndUpdateData(ref ArtworkXML, "CREATEDATA", UserID, Language, TenantName);

                // Same DELETE grant for the creating user as CreateArtwork, built from the
                // ARTWORKID that the CreateData call left in the XML.
                if (string.IsNullOrEmpty(ReturnResult))
                {
                    strArtworkID = Welbeza.ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKID>", "</ARTWORKID>");
                    outXmlBuilder = new StringBuilder();

                    outXmlBuilder.Append("<AUTHORIZATION>");
                    outXmlBuilder.Append("<OBJECTINSTANCE>");
                    outXmlBuilder.AppendFormat("<OBJECTID>{0}</OBJECTID>", strArtworkID);
                    outXmlBuilder.Append("<OBJECTTYPE>ENTITY</OBJECTTYPE>");
                    outXmlBuilder.Append("<OBJECTTYPENAME>ARTWORK</OBJECTTYPENAME>");
                    outXmlBuilder.Append("<ACCESSCONTROLLIST>");
                    outXmlBuilder.Append("<ACCESSCONTROLENTRY>");
                    outXmlBuilder.AppendFormat("<PRIVILEGENAME>DELETE</PRIVILEGENAME>");
                    outXmlBuilder.Append("<ACCESSORTYPE>USER</ACCESSORTYPE>");
                    outXmlBuilder.AppendFormat("<ACCESSORID>{0}</ACCESSORID>", UserID);
                    outXmlBuilder.Append("</ACCESSCONTROLENTRY>");
                    outXmlBuilder.Append("</ACCESSCONTROLLIST>");
                    outXmlBuilder.Append("</OBJECTINSTANCE>");
                    outXmlBuilder.Append("</AUTHORIZATION>");

                    objOMInterface = new OMInterface(UserID, Language, TenantName);

                    queue = new OperationQueue(true);
                    oper = new Operation("AUTHORIZATION", "CREATE");
                    oper.AddParameter("INPUTXML", outXmlBuilder.ToString());
                    queue.AddOperation(oper);

                    string objXml = queue.Xml;

                    ReturnResult = objOMInterface.Execute(ref objXml);
                }

                // A non-null result from creation or the grant is returned as error XML, and no
                // section is created.
                if (ReturnResult != null)
                {
                    objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_FAILED", this.GetType().ToString(), "CreateBlankArtwork", null, ReturnResult);
                    ReturnResult = objErrorCommon.ErrorCollectionXML;
                }
                else
                {
                    ReturnResult = null;
                    strArtworkID = Welbeza.ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKID>", "</ARTWORKID>");
                    // A fresh collector means a section failure is reported without errors from
                    // the creation steps.
                    objErrorCommon = new ALErrorCommon();

                    string strOutputXml = null;
                    // The artwork name is the basis of the section name.
                    string strArtworkname = Welbeza.ALCommon.GetInnerValue(ref ArtworkXML, "<ARTWORKNAME>", "</ARTWORKNAME>");
                    ArtworkProducerCommon objAXMLCommon1 = new ArtworkProducerCommon(UserID, Language, TenantName);
                    string strSectionId = null;
                    //Create an artwork - The artwork would have no textelements
                    objAXMLCommon1.Mode = ArtworkProducerCommon.ModeType.Generation;
                    //Create an artwork - Create the corresponding section for the artwork created
                    
                    strSectionId = strArtworkname;
                    // The name is converted in place; an empty result means the conversion
                    // succeeded, and the converted name is then used.
                    ReturnResult = ArtworkProducerEngine.ConvertToAlphaNumericString(ref strSectionId);
                    if (string.IsNullOrEmpty(ReturnResult))
                    {
                        // The section name is the converted name plus "_" plus the artwork id,
                        // e.g. id 15 gives "<converted name>_15", which ties the section name to
                        // this artwork.
                        ReturnResult = objAXMLCommon1.CreateSection(strSectionId + "_" + strArtworkID, null, out strOutputXml);
                    }
                    else
                    {
                        // If conversion reported a problem, the raw artwork name is used with the
                        // same "_" plus id suffix.
                        ReturnResult = objAXMLCommon1.CreateSection(strArtworkname + "_" + strArtworkID, null, out strOutputXml);
                    }

                    // A section failure is recorded here and returned without linking a section.
                    if (ReturnResult != null)
                    {
                        // The section error is wrapped and returned at once, so UpdateArtwork is
                        // never called without a section to link.
                        objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_CREATESECTION_FAILED", this.GetType().ToString(), "CreateBlankArtwork", null, ReturnResult);
                        ReturnResult = objErrorCommon.ErrorCollectionXML;
                        return ReturnResult;
                    }

                    //Append SectionId to ArtworkXML
                    //This would connect the Artwork - Artwork_Section relation

                    StringBuilder outSectionXML = new StringBuilder(50);
                    // The XML that CreateSection returned goes inside an ARTWORK_SECTION relation
                    // on this artwork's id, linking the new section to the artwork.
                    outSectionXML.AppendFormat("<ARTWORK><ARTWORKID>{1}</ARTWORKID><ARTWORK_SECTION TYPE='RELATION'>{0}</ARTWORK_SECTION></ARTWORK>", strOutputXml, strArtworkID);
                    string strXMLInput = outSectionXML.ToString();
                    // The link update's result becomes the method's return value.
                    ReturnResult = UpdateArtwork(ref strXMLInput, false);
                }

                return ReturnResult;
            }
            catch (Exception objException)
            {
                // Exceptions are turned into error XML under the same error code CreateArtwork
                // uses, with CreateBlankArtwork as the method name.
                objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_EXCEPTION", this.GetType().ToString(), "CreateBlankArtwork", objException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return (ReturnErrorXML);
            }
            finally
            {
                // Runs on success, failure and exception alike.
                Welbeza.ALCommon.WriteLog(TenantName, "ArtworkProducer", "Artwork.cs", this.SessionID.ToString(), "Engine CreateBlankArtwork Ends");
            }
        }
    }
}
