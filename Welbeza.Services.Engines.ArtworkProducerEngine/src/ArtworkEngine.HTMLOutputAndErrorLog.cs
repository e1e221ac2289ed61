/*
 * Builds an HTML artwork package. The method records a media job, loads the format's text-element
 * types and the artwork's graphic link settings and additional files, then copies the artwork's
 * HTML template into a cleared cache Output folder and parses it as XML. Tag values from the
 * artwork cache are written into elements whose id matches a tag name, and graphics are copied
 * into an images folder and wired into img sources or background styles with optional links. The
 * edited markup is written back, zipped, copied to a preview folder and passed to SaveHTMLArtwork,
 * while exceptions mark the job and artwork as Error. The other methods copy graphic tag files to
 * temp paths, wrap two cache lookups, and log artwork errors while driving batch post-processing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Threading;
using System.Text;
using System.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using Welbeza;
using Welbeza.IOProxy;
using Welbeza.Framework;
using Welbeza.Services.Plugins.ManagedPlugInsWrapper;


namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine : ALBaseEngine
    {
        /// <summary>
        /// Returns null on success, a callee's error string when a lookup step reports one, or the
        /// error collection XML when an exception is caught. ZipFilePath is null on every path
        /// except success, where it holds the zip inside the cache Output folder.
        /// </summary>
        public string CreateArtwork_HTML (string ArtworkID, string ArtworkName, string FormatID, string SolutionName, string JobType, out string ZipFilePath)
        {
            // Cleared first so that every early return and the exception path leave the out
            // parameter as null.
            ZipFilePath = null;
            // Every path through the body ends in a return during the first pass, so the loop body
            // runs exactly once.
            while (true)
            {
                // MediaJobID first carries the job input XML into StampMediaJob and only later
                // holds the job ID, so the catch block tests whatever it holds at the moment of
                // failure.
                string MediaJobID = null, strRet = null, DisplayStatus, HtmlPathArtwork = null;
                XPathNavigator xPathNode = null;
                ArtworkProducerCommon objArtworkProducerCommon = null;
                string strReturn = null;
                IOProxy.Context ioProxyContext = null;
                try
                {
                    // Create IOProxyContext
                    StringBuilder sbAdditionalInfo = new StringBuilder(20);
                    // The thread id, API name, artwork id, name, format id and job type are packed
                    // into one XML string that travels with the IO proxy context, which is then
                    // passed to the folder deletions below.
                    sbAdditionalInfo.AppendFormat(@"<ADDITIOALINFO><THREADID>{4}</THREADID><APINAME>ArtworkProducerEngine.ArtworkEngine.CreateArtwork_HTML</APINAME><ARTWORKID>{0}</ARTWORKID><ARTWORKNAME>{1}</ARTWORKNAME><FORMATID>{2}</FORMATID><JOBTYPE>{3}</JOBTYPE></ADDITIOALINFO>", ArtworkID, ArtworkName, FormatID, JobType, Thread.CurrentThread.ManagedThreadId);
                    ioProxyContext = new IOProxy.Context(UserID, SessionID, TenantName, SolutionName, sbAdditionalInfo.ToString());

                    // The display status text for the "Artwork Generation In Progress" state is
                    // looked up here so it can be written into the job XML's DISPLAYSTATUS
                    // element.
                    objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName, SolutionName);
                    // Update the display status
                    objArtworkProducerCommon.GetDisplayStatus("Artwork", "Artwork Generation In Progress", out DisplayStatus);

                    // Stamp Media job
                    // Instantiate MediaJobEngine
                    MediaJobEngine objMediaJobEngine = new MediaJobEngine(SessionID, UserID, Language, TenantName);

                    // Create input.xml
                    StringBuilder input = new StringBuilder();
                    // The job input is assembled as a MEDIAJOB XML fragment that StampMediaJob
                    // receives by ref.
                    input.AppendFormat(@"<MEDIAJOB>");
                    // Append job name, batch job name or artwork name
                    if (ArtworkName != null)
                    {
                        // The artwork name goes through TrimAndReplaceSpecialChars before " Job"
                        // is appended, so the special-character handling applies to the name part
                        // only.
                        input.AppendFormat(@"<JOBNAME>{0}</JOBNAME>", Welbeza.ALSpecialCharHandling.TrimAndReplaceSpecialChars(ArtworkName) + " Job");
                    }
                    else
                    {
                        // With a null artwork name the job name is just " Job", leading space
                        // included.
                        input.AppendFormat(@"<JOBNAME>{0}</JOBNAME>", " Job");
                    }
                    // Placeholders {0} to {5} are reused for CREATEDON, MODIFIEDON and
                    // SUBMITTEDON, so all three stamps get the same local date and time parts. {7}
                    // fills both the relation value and the nested ARTWORKID, and the nested
                    // ARTWORK element marked MODIFIED='TRUE' carries the in-progress status for
                    // the artwork.
                    input.AppendFormat(@"<CREATEDON>
                                            <DAY>{0}</DAY>
                                            <MONTH>{1}</MONTH>
                                            <YEAR>{2}</YEAR>
                                            <HOUR>{3}</HOUR>
                                            <MINUTE>{4}</MINUTE>
                                            <SECOND>{5}</SECOND>
                                        </CREATEDON>
                                        <MODIFIEDON>
                                            <DAY>{0}</DAY>
                                            <MONTH>{1}</MONTH>
                                            <YEAR>{2}</YEAR>
                                            <HOUR>{3}</HOUR>
                                            <MINUTE>{4}</MINUTE>
                                            <SECOND>{5}</SECOND>
                                        </MODIFIEDON>
                                        <SUBMITTEDON>
                                            <DAY>{0}</DAY>
                                            <MONTH>{1}</MONTH>
                                            <YEAR>{2}</YEAR>
                                            <HOUR>{3}</HOUR>
                                            <MINUTE>{4}</MINUTE>
                                            <SECOND>{5}</SECOND>
                                        </SUBMITTEDON>
                                        <JOBTYPE>ARTWORK GENERATION JOB</JOBTYPE>
                                        <JOBHANDLER>HTML</JOBHANDLER>
                                        <JOBSTATUS>New</JOBSTATUS>
                                        <MEDIAJOB_CREATOR TYPE='RELATION'>{6}</MEDIAJOB_CREATOR>
                                        <ARTWORK_MEDIAJOB TYPE='RELATION'>{7}</ARTWORK_MEDIAJOB>
                                        <ARTWORK_MEDIAJOB TYPE='RELATION'>
                                            <ARTWORK MODIFIED='TRUE'>
                                                <ARTWORKID>{7}</ARTWORKID>
                                                <ARTWORKSTATUS>Artwork Generation In Progress</ARTWORKSTATUS>
                                                <DISPLAYSTATUS>{8}</DISPLAYSTATUS>
                                            </ARTWORK>
                                        </ARTWORK_MEDIAJOB>
                                    </MEDIAJOB>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, UserID, ArtworkID, DisplayStatus);

                    // Call media job engine to create a new job record in the DB
                    MediaJobID = input.ToString();
                    // MediaJobID is passed by ref, so after this call it holds whatever
                    // StampMediaJob wrote back rather than the input XML.
                    strRet = objMediaJobEngine.StampMediaJob(FormatID, ArtworkID, SolutionName, ref MediaJobID);
                    // A non-null result is returned directly. Because this return sits inside try,
                    // the catch block does not run, so no Error status is written to the job or
                    // the artwork on this path.
                    if (strRet != null)
                        return strRet; //exit the function

                    // The text between the <JOBID> and </JOBID> markers replaces MediaJobID. From
                    // here on that value is the job ID used in ArtworkInfo and in the catch block.
                    MediaJobID = ALCommon.GetInnerValue(ref MediaJobID, "<JOBID>", "</JOBID>");

                    StringBuilder sbInput = new StringBuilder();
                    // One OMInterface instance serves both searches below, each of which fills its
                    // ref string with hierarchical result XML.
                    OMInterface omObject = new OMInterface(UserID, Language, TenantName);
                    string TextElements = null, Artwork = null;

                    // Selects every text element related to the format through FORMAT_TEXTELEMENT,
                    // with its id and DATATYPE. The tag loop later uses DATATYPE to decide whether
                    // a value is inserted as HTML, with link rewriting, or as raw inner XML.
                    sbInput.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>TEXTELEMENT</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                        <TARGETENTITY>
                                            <PRIVILEGENAME>READ</PRIVILEGENAME>
                                            <FILTERLIST>
                                                <FILTER>
                                                    <EXPRESSION>FORMATID</EXPRESSION>
                                                     <OPERATOR>EQUALTO</OPERATOR>
                                                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>
                                                    <FILTERID>1</FILTERID>
                                                    <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    <RELATIONSHIPNAME>FORMAT_TEXTELEMENT</RELATIONSHIPNAME>
                                                </FILTER>
                                             </FILTERLIST>
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>TEXTELEMENTID</FIELDNAME>
                                                    <ALIAS>TEXTELEMENTID</ALIAS>
                                                </EXPRESSION>
                                                <EXPRESSION>
                                                    <FIELDNAME>DATATYPE</FIELDNAME>
                                                    <ALIAS>DATATYPE</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                        </TARGETENTITY>
                                  </SEARCH>", FormatID);

                    // TextElements is filled through ref and later parsed into xPathTE. A non-null
                    // return is handed back without touching the job or artwork status.
                    strRet = omObject.GetHierarchialData(sbInput.ToString(), ref TextElements);
                    if (strRet != null)
                    {
                        return strRet; // exit function
                    }

                    sbInput = new StringBuilder();
                    // Reads the artwork's graphic element values, with their link settings and the
                    // owning graphic element id, plus the format's ADDITIONALFILES field, where
                    // FileRequired='Yes' requests the file entries. The graphics loop and the
                    // additional-files step both navigate this result.
                    sbInput.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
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
                                            <SELECTLIST>
                                                <EXPRESSION>
                                                    <FIELDNAME>ARTWORKID</FIELDNAME>
                                                    <ALIAS>ARTWORKID</ALIAS>
                                                </EXPRESSION>
                                            </SELECTLIST>
                                            <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENTVALUEINFO'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>SHOWURL</FIELDNAME>
                                                        <ALIAS>SHOWURL</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>URL</FIELDNAME>
                                                        <ALIAS>URL</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>URLTARGET</FIELDNAME>
                                                        <ALIAS>URLTARGET</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>URLTYPE</FIELDNAME>
                                                        <ALIAS>URLTYPE</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>URLPROTOCOL</FIELDNAME>
                                                        <ALIAS>URLPROTOCOL</ALIAS>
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
                                            <RELATIONSHIP NAME='FORMAT_ARTWORK'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME FileRequired='Yes'>ADDITIONALFILES</FIELDNAME>
                                                        <ALIAS>ADDITIONALFILES</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                            </RELATIONSHIP>
                                        </TARGETENTITY>
                                  </SEARCH>", ArtworkID);
                    // Artwork receives the result XML for xPathArt. As with the earlier search, an
                    // error string is returned as is.
                    strRet = omObject.GetHierarchialData(sbInput.ToString(), ref Artwork);
                    if (strRet != null)
                    {
                        return strRet; // Exit function
                    }

                    //Form an XML document object and load the ouput XML file so that it can be loaded in an XPath object
                    XPathDocument xPathTextElements = new XPathDocument(new StringReader(TextElements));
                    // xPathTE is only read inside the text tag loop, to find the DATATYPE of a
                    // tag's text element.
                    XPathNavigator xPathTE = xPathTextElements.CreateNavigator();

                    XPathDocument xPathArtworkElements = new XPathDocument(new StringReader(Artwork));
                    // xPathArt is read twice: to find a graphic's URL settings and to find the
                    // additional files of the format.
                    XPathNavigator xPathArt = xPathArtworkElements.CreateNavigator();

                    string strPathArtworkOriginal = Welbeza.Services.Engines.ArtworkProducerEngine.ArtworkProducerCache.GetArtworkOriginalFilePath(TenantName, ArtworkID);
                    
                    // The Output folder path ends in a backslash, so later concatenations such as
                    // @"\images\" produce a doubled separator, for example ...\Output\\images\.
                    string strOutputPath = ArtworkProducerCache.GetCacheFolderPath(TenantName, ArtworkID, Services.Engines.ArtworkProducerEngine.ArtworkProducerCache.CacheType.ArtworkCache) + @"\Output\";
                 
                    // Used to strip trailing backslashes so the folder deletions get the path
                    // without its final separator.
                    char[] achTrimChars = { '\\' };

                    // An existing Output folder is removed completely, so files from an earlier
                    // run never end up in the new zip.
                    if (Directory.Exists(strOutputPath))
                    {
                        // Delete folder contents
                        SASMOMDirectory.DeleteFolder(strOutputPath.TrimEnd(achTrimChars), true, ioProxyContext);
                    }
                    // The template keeps its original file name inside the Output folder, and this
                    // cached copy is what gets edited and overwritten at the end.
                    string strPathArtworkCache = strOutputPath + Path.GetFileName(strPathArtworkOriginal);
                    Directory.CreateDirectory(strOutputPath);
                    // File.Copy without overwrite would throw if the target existed; it does not,
                    // because the folder was just deleted and recreated.
                    File.Copy(strPathArtworkOriginal, strPathArtworkCache);

                    XmlDocument TextTags = new XmlDocument();
                    // With a null resolver, no external DTDs or entities are fetched while the
                    // template or tag values are loaded.
                    TextTags.XmlResolver = null;

                    // Support special chars like % < in the html element attributes
                    bool bt = false;
                    // stmp keeps the text of the html element's attributes, for example '
                    // lang="en"', which is cut out before parsing and put back verbatim
                    // afterwards.
                    string stmp = null;

                    string content = File.ReadAllText(strPathArtworkCache);
                    // The two searches are case-sensitive, so only "<html" and "<HTML" are
                    // handled. A mixed form such as "<Html" leaves stmp null and keeps its
                    // attributes in the parsed XML.
                    int ihtmlpos = content.IndexOf("<html", 0);

                    if (ihtmlpos < 0)
                    {
                        ihtmlpos = content.IndexOf("<HTML", 0);
                    }
                    else
                    {
                        bt = true;
                    }
                    if (ihtmlpos >= 0)
                    {
                        // Moves past the five characters of "<html" so the cut starts at the first
                        // attribute character. A missing tag stays at -1 and skips the cut.
                        ihtmlpos = ihtmlpos + 5;
                    }
                    if (ihtmlpos > 0)
                    {
                        // Example: in '<html lang="en"><body>' the start is 5 and the first '>' is
                        // at 15, so stmp becomes ' lang="en"' and the tag is reduced to '<html>'.
                        // The tag is left alone when '>' directly follows "<html".
                        int istrt = content.IndexOf(">", ihtmlpos);
                        if (istrt > ihtmlpos)
                        {
                            stmp = content.Substring(ihtmlpos, istrt - ihtmlpos);

                            // remove the html string with the attributes
                            content = content.Remove(ihtmlpos, istrt - ihtmlpos);
                        }
                    }

                    // Keeps only the part from the first html start tag through the end of the
                    // last "</html>" (7 characters), dropping any doctype or text outside it so
                    // the rest can load as one XML root.
                    content = content.Substring(content.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase), content.LastIndexOf("</html>", StringComparison.InvariantCultureIgnoreCase) - content.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase) + 7);

                    // Only the opening tag is checked, so an xmlns:xsl declaration elsewhere does
                    // not count.
                    string result = content.Substring(0, content.IndexOf(">") + 1);
                    if (!result.Contains(@"xmlns:xsl"))
                    {
                        // The inserted declaration is the exact text that the restore step later
                        // searches for. XmlDocument's OuterXml writes it back as <html
                        // xmlns:xsl="..."> with a single space and no trailing space, which is the
                        // form the Replace calls match.
                        content = content.Insert(content.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase) + 5, " xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" ");
                    }

                    // Loading fails with an exception, and so goes to the catch block, when the
                    // trimmed template is not well-formed XML.
                    TextTags.LoadXml(content);

                    //Handle images
                    string strImageFolder = strOutputPath + @"\images\"; ;
                    if (Directory.Exists(strImageFolder))
                    {
                        // Delete folder contents
                        SASMOMDirectory.DeleteFolder(strOutputPath.TrimEnd(achTrimChars), true, ioProxyContext);
                    }
                    // The images folder is created before any graphic or additional file is copied
                    // into it.
                    Directory.CreateDirectory(strImageFolder);

                    ArtworkProducerCache objArtProdCache = new ArtworkProducerCache(UserID, Language, TenantName);

                    string TagValuesXml = null;
                    // Returns the artwork's tag values as XML with ARTWORK/TEXTTAGS/TAG and
                    // ARTWORK/GRAPHICTAGS/TAG entries, each carrying NAME and ID attributes.
                    strRet = objArtProdCache.GetAllTagValues(ArtworkID, out TagValuesXml);
                    //Form an XML document object and load the ouput XML file so that it can be loaded in an XPath object
                    XPathDocument xPathDocTagValues = new XPathDocument(new StringReader(TagValuesXml));
                    XPathNavigator xPathTagValues = xPathDocTagValues.CreateNavigator();

                    //resolve the tags for Anouncers
                    XPathNodeIterator xPathItTag = xPathTagValues.Select("ARTWORK/TEXTTAGS/TAG");
                    // For each text tag, NAME picks the template elements to fill by their id, and
                    // ID picks the text element whose DATATYPE decides how the value is inserted.
                    while (xPathItTag.MoveNext())
                    {
                        XPathNavigator xPathItCurrentTag = xPathItTag.Current;
                        string strValue = xPathItCurrentTag.GetAttribute("NAME", ""); //The name of the tag  
                        string strTextElementID = xPathItCurrentTag.GetAttribute("ID", ""); //The ID of the text element

                        // A tag whose text element is not among the format's text elements is
                        // skipped, so nothing in the template changes for it.
                        XPathNavigator xPathNodeTE = xPathTE.SelectSingleNode("TEXTELEMENTCOLLECTION/TEXTELEMENT [TEXTELEMENTID/text()='" + strTextElementID + "']");
                        if (xPathNodeTE != null)
                        {
                            string dataType = xPathNodeTE.SelectSingleNode("DATATYPE").InnerXml;
                            string sData = strValue.ToUpper();

                            // DOM is case sensitive but people put upper level node id sometimes. We change
                            // all to upper case so that node should be found.
                            String xmlNodePath = "//*[translate(@id,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + sData + "']";
                            XmlNodeList idNodes = TextTags.SelectNodes(xmlNodePath);

                            foreach (XmlElement n in idNodes) {
                                // For HTML text elements the tag's string value is parsed as
                                // markup. Every other data type copies the tag node's own inner
                                // XML unchanged.
                                if (dataType == "HTML")
                                {
                                    string sTextValue = xPathItCurrentTag.Value;
                                    // Link rewriting runs only when the value contains "<a " or
                                    // "<A ". Other HTML values are assigned directly as inner XML.
                                    if (!String.IsNullOrEmpty(sTextValue) && (sTextValue.Contains("<a ") || sTextValue.Contains("<A ")))
                                    {

                                        XmlDocument tmp = new XmlDocument();
                                        tmp.XmlResolver = null;
                                        // Bare ampersands, as in "?a=1&b=2", would make the
                                        // wrapper fail to load as XML, so they are swapped for
                                        // "$amp;" and swapped back after the links are edited.
                                        sTextValue = sTextValue.Replace("&", "$amp;");
                                        
                                        // The ROOT wrapper gives the fragment a single root, so
                                        // values with several top-level nodes still load.
                                        tmp.LoadXml("<ROOT>" + sTextValue + "</ROOT>");
                                        
                                        // GetAttribute returns an empty string for a missing
                                        // attribute, so any link without altransitionpage, or with
                                        // a value other than UNSUBSCRIBE, VIEWEMAILONLINE or
                                        // SENDTOFRIEND in any case, is marked "clickthrough".
                                        XmlNodeList links = tmp.SelectNodes("//a");
                                        foreach (XmlElement link in links)
                                        {
                                            if (!link.GetAttribute("altransitionpage").ToUpper().Equals("UNSUBSCRIBE") && !link.GetAttribute("altransitionpage").ToUpper().Equals("VIEWEMAILONLINE") && !link.GetAttribute("altransitionpage").ToUpper().Equals("SENDTOFRIEND"))
                                            {
                                                link.SetAttribute("altransitionpage", "clickthrough");
                                            }
                                        }
                                        // Element names in XPath are case-sensitive, so uppercase
                                        // A links need their own pass with the same rule.
                                        links = tmp.SelectNodes("//A");
                                        foreach (XmlElement link in links)
                                        {
                                            if (!link.GetAttribute("altransitionpage").ToUpper().Equals("UNSUBSCRIBE") && !link.GetAttribute("altransitionpage").ToUpper().Equals("VIEWEMAILONLINE") && !link.GetAttribute("altransitionpage").ToUpper().Equals("SENDTOFRIEND"))
                                            {
                                                link.SetAttribute("altransitionpage", "clickthrough");
                                            }
                                        }
                                         // The edited inner XML of ROOT drops the wrapper again
                                         // before the ampersand placeholder is turned back into
                                         // "&".
                                         sTextValue = tmp.CreateNavigator().SelectSingleNode("ROOT").InnerXml;
                                         n.InnerXml = sTextValue.Replace("$amp;", "&"); 

                                    }
                                    else
                                    {

                                        // A value without links is set as inner XML, so plain text
                                        // and markup alike become child content of the element.
                                        n.InnerXml = xPathItCurrentTag.Value;
                                    }
                                }
                                else
                                {
                                    n.InnerXml = xPathItCurrentTag.InnerXml;
                                }

                            }
                        }
                    }

                    //resolve the tags for Graphics
                    xPathItTag = xPathTagValues.Select("ARTWORK/GRAPHICTAGS/TAG");
                    // For each graphic tag, the tag text is a source file path that is copied into
                    // the images folder. Every template element whose id matches the tag name then
                    // gets the image, as an img src or a CSS background, and optionally a link.
                    while (xPathItTag.MoveNext())
                    {
                        XPathNavigator xPathItCurrentTag = xPathItTag.Current;
                        string strValue = xPathItCurrentTag.Value;
                        string lstrFileName = Path.GetFileName(strValue);
                        string strFilePath = strImageFolder + lstrFileName;

                        // A copy overwrites an existing file of the same name, so two tags with
                        // the same file name end up sharing the last copied file.
                        if (File.Exists(strValue))
                        {
                            // Target File(strFilePath) path should be created path WITHOUT CHANGING any special chars.
                            File.Copy(strValue, strFilePath, true);
                        }
                        else
                            strFilePath = "";

                        // The reference written into the markup uses the URL-encoded file name
                        // with '+' turned back into spaces. For example, "my logo&v2.png" encodes
                        // to "my+logo%26v2.png" and becomes "my logo%26v2.png".
                        strFilePath = strImageFolder + System.Web.HttpUtility.UrlEncode(lstrFileName).Replace("+", " ");
                        string strAttributeName = xPathItCurrentTag.GetAttribute("NAME", ""); //The name of the tag   
                        string sAttribute = strAttributeName.ToUpper();

                        // Uses the same upper-case id match as the text tags, so one graphic can
                        // feed several elements.
                        XmlNodeList idNodes = TextTags.SelectNodes("//*[translate(@id,'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='" + sAttribute + "']");
                        foreach (XmlElement n in idNodes)
                        {
                            // Turns the absolute path into one relative to the Output folder. For
                            // example, ...\Output\\images\a.png loses the prefix ...\Output\\ and
                            // becomes images\a.png, then images/a.png after the separator swap.
                            strFilePath = strFilePath.Replace(strOutputPath + @"\", "");
                            strFilePath = strFilePath.Replace(@"\", "/");
                            // Images get the path as src. Other elements get it as a CSS
                            // background, replacing an existing background-image declaration or
                            // adding one.
                            if (n.Name.ToUpper() == "IMG")
                            {
                                n.SetAttribute("src", strFilePath);
                            }
                            else if (n.HasAttribute("style", ""))
                            {
                                string strStyle = n.GetAttribute("style", "");
                                if (strStyle.Contains("background-image"))
                                {
                                    // strBI starts at the first "background-image", so the
                                    // declaration always sits at index 0 of it.
                                    string strBI = strStyle.Substring(strStyle.IndexOf("background-image"));
                                    if (strBI.Contains(";"))
                                    {
                                        string repString = strStyle.Substring(0, strStyle.IndexOf("background-image"));
                                        // Removes the old declaration up to, but not including,
                                        // its semicolon. Example:
                                        // "color:red;background-image:url(old.png);width:10px"
                                        // becomes "color:red;" plus ";width:10px", and the new
                                        // declaration is then appended at the end.
                                        strBI = strBI.Remove(strBI.IndexOf("background-image"), strBI.IndexOf(";"));
                                        strStyle = repString + strBI;
                                        strStyle = strStyle + ";background-image:url(" + strFilePath + ");";
                                    }
                                    else
                                    {
                                        // With no semicolon after it, the old declaration runs to
                                        // the end of the style, so everything from it onward is
                                        // cut before the new one is appended.
                                        strStyle = strStyle.Remove(strStyle.IndexOf("background-image"));

                                        strStyle = strStyle + ";background-image:url(" + strFilePath + ");";
                                    }
                                }
                                else
                                    strStyle = strStyle + ";background-image:url(" + strFilePath + ");";
                                n.SetAttribute("style", strStyle);
                            }
                            else
                            {
                                var strStyle = "background-image:url(" + strFilePath + ");";
                                n.SetAttribute("style", strStyle);
                            }

                            // Check whether the graphic has URL
                            string strGraphicElementName = xPathItCurrentTag.GetAttribute("ID", ""); //The id of the tag   
                            // The tag's ID attribute is the graphic element id used to find that
                            // graphic's URL settings in the artwork search result. Without a
                            // match, no link is added.
                            XPathNavigator xPathGraphics = xPathArt.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORK_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE [GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT/GRAPHICELEMENTID/text()='" + strGraphicElementName + "']");

                            if (xPathGraphics != null)
                            {
                                string sShowURL = xPathGraphics.SelectSingleNode("SHOWURL").InnerXml;
                                string strURLType = xPathGraphics.SelectSingleNode("URLTYPE").InnerXml;
                                // A URL type of NONE, in any case, leaves the element without a
                                // link.
                                if (strURLType.ToUpper().ToString() != "NONE")
                                {
                                    string strURL = xPathGraphics.SelectSingleNode("URL").InnerXml;
                                    string strURLTarget = xPathGraphics.SelectSingleNode("URLTARGET").InnerXml;
                                    string strURLProtocol = xPathGraphics.SelectSingleNode("URLPROTOCOL").InnerXml;
                                    // The protocol is prefixed directly with no separator added,
                                    // so URLPROTOCOL must already end in its separator.
                                    strURL = strURLProtocol + strURL;

                                    string alTransitionPage = null;
                                    // The URL type is matched case-insensitively onto the
                                    // altransitionpage value. An unrecognised type leaves it null,
                                    // and then no altransitionpage attribute is written.
                                    if (String.Compare(strURLType, "UNSUBSCRIBE", true) == 0)
                                    {
                                        alTransitionPage = "unsubscribe";
                                    }
                                    else if (String.Compare(strURLType, "TRACKING", true) == 0)
                                    {
                                        alTransitionPage = "clickthrough";
                                    }
                                    else if (String.Compare(strURLType, "SENDTOFRIEND", true) == 0)
                                    {
                                        alTransitionPage = "SendToFriend";
                                    } else if (String.Compare(strURLType, "VIEWEMAILONLINE", true) == 0)
                                    {
                                        alTransitionPage = "ViewEmailOnline";
                                    } else
                                    {
                                        alTransitionPage = null;
                                    }

                                    if (n.Name.ToUpper() == "IMG")
                                    {
                                        // The parent name is compared exactly with lowercase "a".
                                        // Any other parent gets a new anchor wrapped around the
                                        // image.
                                        if (n.ParentNode.Name != "a")
                                        {
                                            XmlElement link = TextTags.CreateElement("a");
                                            XmlAttribute href = TextTags.CreateAttribute("href");
                                            href.Value = strURL;
                                            if (!String.IsNullOrEmpty(alTransitionPage))
                                            {
                                                link.SetAttribute("altransitionpage", alTransitionPage);
                                            }
                                            XmlAttribute target = TextTags.CreateAttribute("target");
                                            // Only "SAME" opens in the current window. "NEW" and
                                            // every other value, including empty, give "_blank".
                                            switch (strURLTarget)
                                            {
                                                case "SAME":
                                                    target.Value = "_self";
                                                    break;
                                                case "NEW":
                                                    target.Value = "_blank";
                                                    break;
                                                default:
                                                    target.Value = "_blank";
                                                    break;
                                            }
                                            link.Attributes.Append(href);
                                            link.Attributes.Append(target);
                                            // The anchor first takes the image's place in the
                                            // tree, and the detached image is then appended inside
                                            // it. Appending first would remove the image from its
                                            // parent and make ReplaceChild fail.
                                            n.ParentNode.ReplaceChild(link, n);
                                            link.AppendChild(n);
                                        }
                                        else if (n.ParentNode.Attributes["id"] != null &&
                                            String.Compare(n.ParentNode.Attributes["id"].Value, "A_" + n.Attributes["id"].Value, true) == 0)
                                        {
                                            // Missing href and target attributes are created empty
                                            // first so the indexer below can assign their values.
                                            if (n.ParentNode.Attributes["href"] == null)
                                            {
                                                XmlAttribute href = TextTags.CreateAttribute("href");
                                                n.ParentNode.Attributes.Append(href);
                                            }
                                            n.ParentNode.Attributes["href"].Value = strURL;
                                            if (!String.IsNullOrEmpty(alTransitionPage))
                                            {
                                                ((XmlElement)n.ParentNode).SetAttribute("altransitionpage", alTransitionPage);
                                            }
                                            if (n.ParentNode.Attributes["target"] == null)
                                            {
                                                XmlAttribute target = TextTags.CreateAttribute("target");
                                                n.ParentNode.Attributes.Append(target);
                                            }
                                            switch (strURLTarget)
                                            {
                                                case "SAME":
                                                    n.ParentNode.Attributes["target"].Value = "_self";
                                                    break;
                                                case "NEW":
                                                    n.ParentNode.Attributes["target"].Value = "_blank";
                                                    break;
                                                default:
                                                    n.ParentNode.Attributes["target"].Value = "_blank";
                                                    break;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // Non-image elements cannot be wrapped like an img, so the
                                        // link becomes an onclick handler that calls window.open
                                        // with the URL and the target window name.
                                        string strOnClick = null;
                                        if (n.Attributes["onclick"] == null)
                                        {
                                            XmlAttribute onClick = TextTags.CreateAttribute("onclick");
                                            n.Attributes.Append(onClick);
                                        }
                                        switch (strURLTarget)
                                        {
                                            case "SAME":
                                                strOnClick = "_self";
                                                break;
                                            case "NEW":
                                                strOnClick = "_blank";
                                                break;
                                            default:
                                                strOnClick = "_blank";
                                                break;
                                        }
                                        // The URL is placed inside single quotes in the script
                                        // text as it stands.
                                        n.Attributes["onclick"].Value = "window.open('" + strURL + "','" + strOnClick + "','');";
                                        if (!String.IsNullOrEmpty(alTransitionPage))
                                        {
                                            n.SetAttribute("altransitionpage", alTransitionPage);
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Get the file(s) uploaded in the additional files of the format
                    XPathNavigator additionalFilesNavigator = xPathArt.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FILESYSTEM/BINDER[FIELDNAME='ADDITIONALFILES']");
                    if (additionalFilesNavigator != null)
                    {
                        // save it to artwork cache/images folder
                        foreach (XPathNavigator fileNav in additionalFilesNavigator.Select("FILE"))
                        {
                            // copy file to the images folder
                            xPathNode = fileNav.SelectSingleNode("DISPLAYNAME");
                            // DISPLAYNAME is preferred as the target name, and the stored NAME is
                            // used only when it is missing or empty.
                            if (xPathNode != null && !string.IsNullOrEmpty(xPathNode.Value))
                            {
                                HtmlPathArtwork = strImageFolder + "\\" + xPathNode.Value;
                            }
                            else
                            {
                                HtmlPathArtwork = strImageFolder + "\\" + fileNav.SelectSingleNode("NAME").Value;
                            }
                            // A name that resolves outside the images folder, such as "..\x.css",
                            // throws here. The catch block then marks the job and artwork as
                            // Error.
                            if (!IsPathInsideFolder(HtmlPathArtwork, strImageFolder))
                            {
                                throw new IOException("The additional file name resolves outside the images folder: " + HtmlPathArtwork);
                            }
                            // Copies from the stored PATH and overwrites, so a later file with the
                            // same resolved name replaces an earlier one.
                            File.Copy(fileNav.SelectSingleNode("PATH").Value, HtmlPathArtwork, true);
                        }
                    }

                    // save in output folder before zipping it
                    string resultContent = TextTags.OuterXml;

                    // Restore the attributes of the html element
                    if (!string.IsNullOrEmpty(stmp))
                    {
                        // Only the form matching the case of the original tag is replaced. When
                        // the template had no attributes, stmp is empty and the declaration stays
                        // in the output.
                        if (bt == true)
                        {
                            resultContent = resultContent.Replace("<html xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">", "<html" + stmp + ">");
                        }
                        else
                            resultContent = resultContent.Replace("<HTML xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">", "<HTML" + stmp + ">");
                    }

                    // Overwrites the cached copy of the template, which already sits in the folder
                    // that gets zipped.
                    File.WriteAllText(strPathArtworkCache, resultContent, Encoding.UTF8);

                    // And zip the artwork
                    ZipWrapper objZip = new ZipWrapper();
                    // With paths preserved, the images subfolder stays a subfolder in the zip,
                    // which keeps the relative images/ references in the markup valid.
                    objZip.PreservePaths = true;
                    string sZipFileName = ArtworkName + "_Zip";  // ArtworkName_Zip format
                    // The name is passed by ref and replaced with the converted result before
                    // zipping.
                    ArtworkProducerEngine.ConvertToAlphaNumericString(ref sZipFileName);
                    // The Output folder is both the source and the destination, so the zip is
                    // created inside the folder it packs. Any result other than "SUCCESS" is
                    // treated as an error message and thrown.
                    strRet = objZip.ZipFiles(strOutputPath, strOutputPath, sZipFileName);
                    if (strRet != "SUCCESS")
                    {
                        throw new IOException(strRet);
                    }
                    ZipFilePath = strOutputPath + "\\" + sZipFileName + ".zip";

                    // Copy the zip to the preview files folder under a unique name
                    string zipPrevPath = ALCommon.GetTempPath() + @"Artwork Preview Files\";
                    if (!Directory.Exists(zipPrevPath))
                    {
                        Directory.CreateDirectory(zipPrevPath);
                    }
                    // A new GUID name per run keeps preview copies from different runs from
                    // overwriting one another.
                    zipPrevPath = zipPrevPath + Guid.NewGuid().ToString() + ".zip";

                    // The copy happens only if the zip exists, but zipPrevPath is passed on either
                    // way.
                    if (File.Exists(ZipFilePath))
                    {
                        File.Copy(ZipFilePath, zipPrevPath, true);
                    }

                    // The list is positional with no keys, so adding or reordering entries changes
                    // what SaveHTMLArtwork gets at each index.
                    List<string> ArtworkInfo = new List<string>();
                    ArtworkInfo.Add(SolutionName);
                    ArtworkInfo.Add(ArtworkID);
                    ArtworkInfo.Add(ArtworkName);
                    ArtworkInfo.Add(FormatID);
                    ArtworkInfo.Add(JobType);
                    ArtworkInfo.Add(MediaJobID);
                    ArtworkInfo.Add(zipPrevPath);
                    SaveHTMLArtwork(ArtworkInfo);
                    strReturn = null; // success Exit function
                }
                catch (Exception exp)
                {
                    // Update Error in Job
                    if (!string.IsNullOrEmpty(MediaJobID))
                    {
                        // Update the job status to error and exit
                        ArtworkProducerCommon.UpdateJobStatus(UserID, Language, TenantName, SessionID, "Error", MediaJobID);
                    }
                    // Update the artwork status to error and exit
                    Welbeza.Services.Engines.ArtworkProducerEngine.ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Error", ArtworkID);
                    // The error is added to the existing ReturnErrorXML collection, and the
                    // updated collection XML becomes both the stored and the returned value.
                    objErrorCommon.AppendError("APENGINE_ARTWORK_CREATEARTWORK_HTML_EXCEPTION",
                                                this.GetType().ToString(), "CreateArtwork_HTML",
                                                exp, ReturnErrorXML);
                    ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                    strReturn = ReturnErrorXML;
                }

                return strReturn;

            }
        }

        // Checks that the given path resolves to a location below the given folder
        private static bool IsPathInsideFolder(string path, string folder)
        {
            // A separator is appended after trimming so that a sibling such as ...\images2 does
            // not pass as inside ...\images. GetFullPath also resolves ".." segments and doubled
            // separators before the prefix comparison.
            string fullFolder = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // The comparison ignores case, to match Windows path rules.
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        // This function gets the tag values for a given ArtworkID from the DB
        public string GetTagValuesForArtwork(string ArtworkID, out string TagValuesXML)
        {
            // Returns null on success. When the cache lookup reports an error, that string is
            // returned and TagValuesXML keeps whatever the lookup set.
            TagValuesXML = null;

            ArtworkProducerCache objArtProdCache = new ArtworkProducerCache(UserID, Language, TenantName);

            string strRet = objArtProdCache.GetAllTagValues(ArtworkID, out TagValuesXML);
            if (strRet != null)
            {
                return strRet;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(TagValuesXML);

            // Resolve the paths of the graphics block as the cache path is generated on the server side and sent across the http layer
            XmlNodeList iNodes = doc.SelectNodes("ARTWORK/GRAPHICTAGS/TAG");
            string strAppData = ALCommon.GetTempPath();

            foreach (XmlElement iNode in iNodes)
            {
                string tagfilesrcpath = iNode.InnerText;

                if (File.Exists(tagfilesrcpath))
                {
                    // Copy the file from the artwork cache to the temp folder under a unique name
                    string destfilename = strAppData + System.Guid.NewGuid().ToString() + Path.GetExtension(tagfilesrcpath);
                    File.Copy(tagfilesrcpath, destfilename, true);
                    iNode.InnerXml = destfilename;

                }
            }

            // The whole document, with the rewritten graphic paths, replaces the out value.
            TagValuesXML = doc.OuterXml;

            return null;
        }

        /// <summary>
        /// Passes straight through to ArtworkProducerCache and returns its result and its batch job
        /// id.
        /// </summary>
        public static bool IsArtworkPartOfBatch(ulong UserID, string Language, string TenantName, string ArtworkID, out string BatchJobID)
        {
            BatchJobID = null;

            bool retVal = ArtworkProducerCache.IsArtworkPartOfBatch(UserID, Language, TenantName, ArtworkID, out BatchJobID);

            return retVal;

        }

        /// <summary>
        /// Passes straight through to ArtworkProducerCache and returns its result and its book id.
        /// </summary>
        public static bool IsBookArtwork(ulong UserID, string Language, string TenantName, string ArtworkID, out string BookID)
        {
            BookID = null;

            bool retVal = ArtworkProducerCache.IsBookArtwork(UserID, Language, TenantName, ArtworkID, out BookID);

            return retVal;
        }

        // This function is called when there is an error in the artwork object creation.
        public string LogArtworkError(string ObjectID, ArtworkEngine.ErrorObjectType ObjectType, string ErrorCode, string ErrorDetails, string InnerError, Welbeza.ErrorType ErrorTypeValue, StringDictionary strdict_AdditionalInfo, bool bUpdateArtwork)
        {
            // If the status update is requested then
            if (bUpdateArtwork)
            {
                // The artwork status is changed only when an update is requested and the object is
                // an artwork, using the engine's SolutionName member.
                if (ObjectType == ErrorObjectType.ARTWORK)
                {
                    // Update the artwork status to error
                    Welbeza.Services.Engines.ArtworkProducerEngine.ArtworkProducerCommon.UpdateArtworkStatus(UserID, Language, TenantName, SolutionName, "Error", ObjectID);
                }
            }

            string strBatchID = null;

            // Check whether the artwork is part of a batch.
            bool bIsPartOfBatch = IsArtworkPartOfBatch(UserID, Language, TenantName, ObjectID, out strBatchID);

            if (bIsPartOfBatch)
            {
                // Pass the batchartworkjobid to get its stats
                ArtworkJobEngine objArtworkJobEngine = new ArtworkJobEngine(SessionID, UserID, Language, TenantName, SolutionName);
                // Both values are overwritten by the out parameters of CalculateJobProgress, so
                // these initial values never matter.
                ArtworkJobEngine.BatchJobStatus batchJobStatus = new ArtworkJobEngine.BatchJobStatus();
                ArtworkJobEngine.BatchJobStatus batchJobProgressStatus = new ArtworkJobEngine.BatchJobStatus();

                objArtworkJobEngine.CalculateJobProgress(strBatchID, out batchJobStatus, out batchJobProgressStatus);

                // Post-processing runs only while the batch's recorded status is neither Done nor
                // Error but its calculated progress has reached Done or Error. A batch already
                // closed is therefore not processed again.
                if (batchJobStatus != ArtworkJobEngine.BatchJobStatus.Done && batchJobStatus != ArtworkJobEngine.BatchJobStatus.Error)
                {
                    // If the batch progress status is error or complete then really handle the post processing
                    if (batchJobProgressStatus == ArtworkJobEngine.BatchJobStatus.Error || batchJobProgressStatus == ArtworkJobEngine.BatchJobStatus.Done)
                    {
                        objArtworkJobEngine.HandlePostProcessing(strBatchID);
                    }
                }
            }

            ArtworkProducerCommon objArtworkProducerCommon = new ArtworkProducerCommon(UserID, Language, TenantName);

            // Log the error against the artwork or the media job
            if (ObjectType == ErrorObjectType.ARTWORK)
            {
                objArtworkProducerCommon.LogError(ErrorCode, "ArtworkProducer", ErrorDetails, InnerError, ErrorTypeValue, strdict_AdditionalInfo, ObjectID, "ARTWORK_JOBERROR");
            }
            else
            {
                objArtworkProducerCommon.LogError(ErrorCode, "ArtworkProducer", ErrorDetails, InnerError, ErrorTypeValue, strdict_AdditionalInfo, ObjectID, "MEDIAJOBWATCHER_JOBERROR");
            }

            // Always returns null, so the outcome of the status update and logging calls is not
            // reported to the caller.
            return null;
        }
    }
}
