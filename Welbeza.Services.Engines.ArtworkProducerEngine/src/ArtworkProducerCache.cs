/*
 * Keeps a per-tenant disk cache of format and artwork files. A format folder holds FormatInfo.xml,
 * Original, AdditionalFiles for binder files and GE_<id>\Original for each graphic element. An
 * artwork folder holds Artwork.xml and an Input folder with flattened copies of those files.
 * Format caches are built from caller XML or an object-model search. Artwork caches are rebuilt
 * from searches in create or edit mode, then refreshed by comparing MODIFIEDON stamps with the
 * format cache. Tag updates rewrite Artwork.xml in place, and asset downloads may run on a pool
 * thread. Most string-returning methods give null on success and error XML otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Diagnostics;
using System.Configuration;

using Welbeza;
using Welbeza.Services.Engines.DAMEngine;
using Welbeza.Framework;
using Welbeza.IOProxy;

using System.Web;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    /// <summary>
    /// ALBaseEngine supplies UserID, Language, TenantName, SessionID and SolutionName, which every
    /// cache path, search and context below uses. Most public methods overwrite the instance fields
    /// objErrorCommon, ArtworkCachePath and ReturnErrorXML. Two calls running at once on one
    /// instance therefore share and replace each other's values. The asset handler may also run on
    /// a pool thread and read fields of this same instance.
    /// </summary>
    public class ArtworkProducerCache : ALBaseEngine
    {
        /// <summary>
        /// Selects which configured root GetCacheFolderPath uses. FormatCache reads the
        /// AP_FormatCachePath application setting and ArtworkCache reads AP_ArtworkCachePath. Both
        /// caches then share the layout root + tenant + "\" + object ID.
        /// </summary>
        public enum CacheType
        {
            FormatCache,
            ArtworkCache
        }

        /// <summary>
        /// Mirrors the VALUETYPE attribute written on graphic TAG elements in Artwork.xml.
        /// ModifyGraphicTagValue switches on it to choose the image source. DEFAULT takes the
        /// graphic element's original from the format cache, UPLOAD takes a caller file path, ASSET
        /// takes a digital asset ID that is downloaded, and NOIMAGE clears the image.
        /// </summary>
        public enum GraphicTagUpdateType
        {
            UPLOAD,
            ASSET,
            DEFAULT,
            NOIMAGE
        }

        /// <summary>
        /// For DEFAULT, UPLOAD and ASSET updates, DONE means TagValue already holds the final value
        /// and is stored unchanged. PENDING makes ModifyGraphicTagValue produce the file itself.
        /// For NOIMAGE the file work happens only when the status is DONE.
        /// </summary>
        public enum GraphicTagUpdateStatus
        {
            DONE,
            PENDING
        }


        /// <summary>
        /// Error collector whose ErrorCollectionXML is returned as a method's error result. Most
        /// public methods replace it with a new ALErrorCommon when they start.
        /// CopyFormatCacheToArtworkCache, ValidateFormatInfoXml and the two artwork builders append
        /// to whichever collector an earlier call on this instance created.
        /// </summary>
        ALErrorCommon objErrorCommon;        
        /// <summary>
        /// Holds the last error collection XML produced in a catch block. Each catch passes it to
        /// AppendError as the last argument, then replaces it with the collector's new XML.
        /// </summary>
        private string ReturnErrorXML;
        /// <summary>
        /// Artwork cache root of the artwork this instance handled last. PrepareArtworkCache,
        /// CopyFormatCacheToArtworkCache, ValidateArtworkCacheWithFormatCache,
        /// ValidateFormatInfoXml, ValidateArtworkJob and DeleteArtworkCache set it.
        /// ArtworkCacheForCreateMode and ArtworkCacheForEditMode only read it, so they build into
        /// whatever folder the last setter chose, normally PrepareArtworkCache just before.
        /// </summary>
        public string ArtworkCachePath;
        /// <summary>
        /// Optional image-action XML made of the FlipAction, RotateAction, CropAction and
        /// ResizeAction elements that processFile understands. When a caller sets it to a non-empty
        /// value before ModifyGraphicTagValue, DEFAULT and UPLOAD images are rendered with these
        /// actions before they reach the Input folder. When it is empty they are copied unchanged.
        /// </summary>
        public string FileDimensions;
        /// <summary>
        /// Windows identity of the thread that called GetArtworkAsset. It is captured so
        /// Handle_GetArtworkAsset can impersonate it even on a thread-pool thread that would
        /// otherwise run as the process identity. Each GetArtworkAsset call replaces it.
        /// </summary>
        WindowsIdentity OrgIdentity = null;

        /// <summary>
        /// Passes the user, language and tenant straight to the base engine; no cache folder is
        /// touched until a method is called.
        /// </summary>
        public ArtworkProducerCache(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
        }



        /// <summary>
        /// Writes or updates the format cache from the caller's FORMAT XML. In CREATE mode the
        /// stamped FORMAT goes into a new FormatInfo.xml, and the ORIGINALFILE and binder files are
        /// copied or moved into Original and AdditionalFiles. In any other mode the stored format
        /// is fetched by ID and MODIFIEDON stamps are carried over from the current FormatInfo.xml.
        /// The original and binder files are then replaced according to the caller XML and its
        /// Operation attributes. Returns null on success or an error collection XML.
        /// </summary>
        public string CreateCacheForFormat(string FormatXml, string FormatID, string Mode)
        {
            OMInterface objOMInterface = null;
            string returnXml = null;
            string InputXml = null;
            string String_CacheRootPath_Format = null;
            string String_CacheFormatPath_Format = null;
            string String_CacheOriginalPath_format = null;
            string String_FormatFilePath = null;
            string String_FormatFileName = null;
            string String_BinderFileName = null;
            string String_BinderFilePath = null;
            StringBuilder strBldr_InputXml = null;
            StringBuilder strBldr_ReturnXml = null;
            XPathDocument xpathDoc_tempDoc = null;
            XPathNavigator XPathNavigator_Root = null;
            XPathNavigator XPathNavigator_Current = null;
            XPathNavigator XPathNavigator_Artwork = null;
            XmlDocument oDoc_CacheXML = null;
            XmlDocument xmlDoc_tempXML = null;
            XmlDocument xmlDocFormat = null;
            XmlNode oNode_ArwtworkInfo = null;
            XPathNodeIterator xpathNodeIterator_Format = null;
            XPathNodeIterator xpathNodeIterator_Binders = null;
            XPathNodeIterator xpathNodeIterator_Artwork = null;

            try
            {
                // The ADDITIOALINFO string records the thread ID, API name and raw arguments: {0}
                // is FormatXml, {1} FormatID, {2} Mode and {3} the managed thread ID. It becomes
                // the Context passed to SASMOMDirectory.DeleteFolder in edit mode.
                StringBuilder objContext = new StringBuilder(20);
                objContext.AppendFormat("<ADDITIOALINFO>"
                                        + "<THREADID>{3}</THREADID>"
                                        + "<APINAME>ArtworkProducerEngine.ArtworkProducerCache.CreateCacheForFormat</APINAME>"
                                        + "<FORMATXML>{0}</FORMATXML>"
                                        + "<FORMATID>{1}</FORMATID>"
                                        + "<MODE>{2}</MODE>"
                                        + "</ADDITIOALINFO>", FormatXml, FormatID, Mode, Thread.CurrentThread.ManagedThreadId.ToString());
                // oContext is used only by the folder deletes in the edit branch; building it
                // first gives every delete in this call the same context.
                Context oContext = new Context(UserID, SessionID, TenantName, SolutionName, objContext.ToString());

                // A new collector per call keeps errors appended by earlier calls on this instance
                // out of this call's error XML.
                objErrorCommon = new ALErrorCommon();
                // GetCacheFolderPath also creates the folder when it is missing, so the format
                // root exists from here on, even in edit mode. The later Directory.Exists test on
                // it is therefore true unless something removes the folder in between.
                String_CacheFormatPath_Format = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);
                String_CacheRootPath_Format = String_CacheFormatPath_Format;
                // Original holds the format's ORIGINALFILE copy; ValidateFormatCache,
                // GetFormatOriginalFilePath and UpdateArtworkCacheOriginalFile look for it here.
                String_CacheOriginalPath_format = String_CacheFormatPath_Format + "\\Original";
                strBldr_InputXml = new StringBuilder(16);

                // FormatXml is parsed here, before the IsNullOrEmpty test below. A null string
                // throws from StringReader and an empty one fails in XPathDocument, so both end in
                // the catch block and return error XML. This read-only copy keeps the caller's
                // PATH and DISPLAYNAME values for the file moves.
                xpathDoc_tempDoc = new XPathDocument(new StringReader(FormatXml));
                XPathNavigator_Root = xpathDoc_tempDoc.CreateNavigator();


                // Filled only in the edit branch, from the FormatInfo.xml already on disk, so that
                // its stamps can be reused.
                oDoc_CacheXML = new XmlDocument();

                string AdditionalFilePath_Artwork = null;
                // The format's binder files live in AdditionalFiles; ValidateFormatCache expects
                // one file there for each BINDER/FILE DISPLAYNAME.
                AdditionalFilePath_Artwork = String_CacheRootPath_Format + "\\AdditionalFiles";

                // Mode is compared case-insensitively through ToUpper. Any value other than CREATE
                // takes the update path, and a null Mode throws and returns error XML.
                if (Mode.ToUpper() == "CREATE")
                {
                    if (!string.IsNullOrEmpty(FormatXml))
                    {
                        // A second, editable parse of the same XML. MODIFIEDON children are added
                        // to this DOM, and its OuterXml is what FormatInfo.xml stores.
                        xmlDocFormat = new XmlDocument();
                        xmlDocFormat.LoadXml(FormatXml);
                        StringBuilder strFileElement = new StringBuilder(16);
                        // MODIFIEDON splits the current local time into DAY, MONTH, YEAR, HOUR,
                        // MINUTE and SECOND. ValidateFormatInfoXml rebuilds a DateTime from these
                        // six fields in both the format cache and an artwork's copy, and treats
                        // any difference as a changed file. This stamp is therefore what later
                        // tells artwork caches to refresh.
                        strFileElement.AppendFormat(@"<MODIFIEDON>
                                                    <DAY>{0}</DAY> 
                                                    <MONTH>{1}</MONTH>
                                                    <YEAR>{2}</YEAR>
                                                    <HOUR>{3}</HOUR>
                                                    <MINUTE>{4}</MINUTE>   
                                                    <SECOND>{5}</SECOND>
                                                </MODIFIEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                        // //FILE matches FILE elements at every depth, so the original file, the
                        // binder files and any other FILE in the format all get a stamp.
                        xpathNodeIterator_Artwork = xmlDocFormat.CreateNavigator().Select("//FILE");
                        if (xpathNodeIterator_Artwork.Count > 0)
                        {
                            while (xpathNodeIterator_Artwork.MoveNext())
                            {
                                XPathNavigator_Current = xpathNodeIterator_Artwork.Current.SelectSingleNode("MODIFIEDON");
                                // A FILE without MODIFIEDON gets the new stamp, and an empty
                                // MODIFIEDON is deleted and replaced. A MODIFIEDON that already
                                // has children is left alone, so a stamp supplied by the caller is
                                // kept as is.
                                if (XPathNavigator_Current == null)
                                {
                                    xpathNodeIterator_Artwork.Current.AppendChild(strFileElement.ToString());
                                }
                                else if (!XPathNavigator_Current.HasChildren)
                                {
                                    XPathNavigator_Current.DeleteSelf();
                                    xpathNodeIterator_Artwork.Current.AppendChild(strFileElement.ToString());
                                }
                            }
                        }


                        // FormatInfo.xml starts as FORMATDETAILS holding the stamped FORMAT and an
                        // empty GRAPHICELEMENTCOLLECTION. CreateCacheForGraphicElement later fills
                        // the collection one GRAPHICELEMENT at a time.
                        strBldr_InputXml.AppendFormat(@"<FORMATDETAILS>{0}
                                                            <GRAPHICELEMENTCOLLECTION></GRAPHICELEMENTCOLLECTION>
                                                        </FORMATDETAILS>", xmlDocFormat.OuterXml);


                        // Read from the unstamped navigator. PATH is where the original file sits
                        // now and DISPLAYNAME is the name it gets inside Original. Without an
                        // ORIGINALFILE entry both stay null and no original is copied.
                        XPathNavigator_Artwork = XPathNavigator_Root.SelectSingleNode("FORMAT/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']");
                        if (XPathNavigator_Artwork != null)
                        {
                            String_FormatFilePath = XPathNavigator_Artwork.SelectSingleNode("PATH").Value;
                            String_FormatFileName = XPathNavigator_Artwork.SelectSingleNode("DISPLAYNAME").Value;
                        }

                        // Harmless when the folder already exists; CreateDirectory does nothing in
                        // that case.
                        Directory.CreateDirectory(String_CacheRootPath_Format);
                        if (!string.IsNullOrEmpty(String_FormatFilePath))
                        {
                            Directory.CreateDirectory(String_CacheOriginalPath_format);
                            // Copied without overwrite, so a file of the same name already in
                            // Original raises an IOException. The call then returns error XML with
                            // FormatInfo.xml not yet written.
                            File.Copy(String_FormatFilePath, String_CacheOriginalPath_format + "\\" + String_FormatFileName);
                        }
                        // Every binder FILE in the caller XML is placed in AdditionalFiles; the
                        // folder is created only when at least one binder exists.
                        xpathNodeIterator_Format = XPathNavigator_Root.Select("FORMAT/FILESYSTEM/BINDER/FILE");
                        if (xpathNodeIterator_Format.Count > 0)
                        {
                            Directory.CreateDirectory(String_CacheRootPath_Format + "\\AdditionalFiles");
                            while (xpathNodeIterator_Format.MoveNext())
                            {
                                String_BinderFilePath = xpathNodeIterator_Format.Current.SelectSingleNode("PATH").Value;
                                // The cached name is the text after the last backslash or slash of
                                // PATH, so "C:\in\set\art.indd" gives "art.indd". A PATH with
                                // neither separator makes LastIndexOfAny return -1, so the whole
                                // PATH is used as the name.
                                String_BinderFileName = String_BinderFilePath.Substring(String_BinderFilePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                                // Counts every FILE in the caller XML with this same PATH, the
                                // binder itself included. With more than one match another entry
                                // still needs the source file, so it is copied with overwrite.
                                // With only this binder the source is moved, and File.Move throws
                                // IOException if the target name already exists.
                                xpathNodeIterator_Artwork = XPathNavigator_Root.Select("//FILE[PATH/text()='" + String_BinderFilePath + "']");
                                if (xpathNodeIterator_Artwork.Count > 1)
                                    File.Copy(String_BinderFilePath, String_CacheRootPath_Format + "\\AdditionalFiles\\" + String_BinderFileName, true);
                                else
                                    File.Move(String_BinderFilePath, String_CacheRootPath_Format + "\\AdditionalFiles\\" + String_BinderFileName);
                            }
                        }
                        // FormatInfo.xml is written last, after every copy and move has succeeded.
                        // If anything above throws, the folder has no FormatInfo.xml;
                        // ValidateFormatCache then reports the cache invalid and the artwork
                        // builders call PrepareFormatCache.
                        File.WriteAllText(String_CacheRootPath_Format + "\\FormatInfo.xml", strBldr_InputXml.ToString());
                    }
                }
                else
                {
                    // Edit mode asks the object model for the stored FORMAT with its
                    // FORMAT_FORMATINFO relationship. FormatID goes directly into EXPRESSIONVALUE,
                    // and the result replaces the FORMAT part of FormatInfo.xml below.
                    strBldr_ReturnXml = new StringBuilder(16);
                    strBldr_ReturnXml.Append("<SEARCH>"
                                            + "<TARGETOBJECT>FORMAT</TARGETOBJECT>"
                                            + "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>"
                                            + "<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>"
                                            + "<TARGETENTITY>"
                                            + "        <PRIVILEGENAME>READ</PRIVILEGENAME>"
                                            + "        <FILTERLIST>"
                                            + "            <FILTER>"
                                            + "                <EXPRESSION>FORMATID</EXPRESSION>"
                                            + "                 <OPERATOR>EQUALTO</OPERATOR>"
                                            + "                <EXPRESSIONVALUE>" + FormatID + "</EXPRESSIONVALUE>"
                                            + "                <FILTERID>1</FILTERID>"
                                            + "                <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                            + "            </FILTER>"
                                            + "         </FILTERLIST>"
                                            + "         <RELATIONSHIP NAME='FORMAT_FORMATINFO'>"
                                            + "             "
                                            + "         </RELATIONSHIP>"
                                            + " </TARGETENTITY>"
                                            + "</SEARCH>");

                    objOMInterface = new OMInterface(UserID, Language, TenantName);
                    // GetHierarchialData returns null on success and fills InputXml through the
                    // ref argument. Any other return value is the search's error XML, handled in
                    // the else branch.
                    returnXml = objOMInterface.GetHierarchialData(strBldr_ReturnXml.ToString(), ref InputXml);


                    if (returnXml == null)
                    {
                        // True in practice because GetCacheFolderPath created the folder. The real
                        // guard is the FormatInfo.xml check, so an edit on a format that was never
                        // cached writes no FormatInfo.xml and only touches files.
                        if (Directory.Exists(String_CacheRootPath_Format))
                        {
                            if (File.Exists(String_CacheRootPath_Format + "\\FormatInfo.xml"))
                            {
                                // The existing cache is loaded so the stamp of each unchanged file
                                // can be copied forward instead of being renewed.
                                oDoc_CacheXML.Load(String_CacheRootPath_Format + "\\FormatInfo.xml");
                                xmlDoc_tempXML = new XmlDocument();
                                // The search result is loaded into a DOM so MODIFIEDON nodes can
                                // be added to its FILE elements.
                                xmlDoc_tempXML.LoadXml(InputXml);
                                if (xmlDoc_tempXML != null)
                                {
                                    // Each FILE in the search result is matched to the cached FILE
                                    // with the same DISPLAYNAME. When the result has no stamp, the
                                    // cached stamp is copied if one exists, otherwise a stamp of
                                    // now is added. Reusing the old stamp means
                                    // ValidateFormatInfoXml sees no change for files the edit did
                                    // not replace.
                                    xpathNodeIterator_Artwork = xmlDoc_tempXML.CreateNavigator().Select("//FILE");
                                    if (xpathNodeIterator_Artwork.Count > 0)
                                    {
                                        StringBuilder strFileElement = new StringBuilder(16);
                                        strFileElement.AppendFormat(@"<MODIFIEDON>
                                                    <DAY>{0}</DAY> 
                                                    <MONTH>{1}</MONTH>
                                                    <YEAR>{2}</YEAR>
                                                    <HOUR>{3}</HOUR>
                                                    <MINUTE>{4}</MINUTE>   
                                                    <SECOND>{5}</SECOND>
                                                </MODIFIEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                                        while (xpathNodeIterator_Artwork.MoveNext())
                                        {
                                            XPathNavigator_Current = xpathNodeIterator_Artwork.Current.SelectSingleNode("MODIFIEDON");
                                            if (XPathNavigator_Current == null)
                                            {
                                                string str_Displayanme = xpathNodeIterator_Artwork.Current.SelectSingleNode("DISPLAYNAME").InnerXml;
                                                XmlNode nodeModifiedon = oDoc_CacheXML.SelectSingleNode("//FILE[DISPLAYNAME/text()='" + str_Displayanme + "']/MODIFIEDON");
                                                if (nodeModifiedon == null)
                                                    xpathNodeIterator_Artwork.Current.AppendChild(strFileElement.ToString());
                                                else
                                                    xpathNodeIterator_Artwork.Current.AppendChild(nodeModifiedon.OuterXml);
                                            }
                                            else if (!XPathNavigator_Current.HasChildren)
                                            {
                                                // An empty MODIFIEDON is removed through the DOM
                                                // before the cached or new stamp is appended. The
                                                // node to remove is looked up by DISPLAYNAME across
                                                // the whole result, so with two FILEs of the same
                                                // name it is the first one's empty stamp that goes.
                                                string str_Displayanme = xpathNodeIterator_Artwork.Current.SelectSingleNode("DISPLAYNAME").InnerXml;
                                                XmlNode nodeModifiedon = oDoc_CacheXML.SelectSingleNode("//FILE[DISPLAYNAME/text()='" + str_Displayanme + "']/MODIFIEDON");
                                                XmlNode nodeModifiedon1 = xmlDoc_tempXML.SelectSingleNode("//FILE[DISPLAYNAME/text()='" + str_Displayanme + "']/MODIFIEDON");
                                                XmlNode nodefile = xmlDoc_tempXML.SelectSingleNode("//FILE[DISPLAYNAME/text()='" + str_Displayanme + "']");
                                                nodefile.RemoveChild(nodeModifiedon1);
                                                if (nodeModifiedon == null)
                                                    xpathNodeIterator_Artwork.Current.AppendChild(strFileElement.ToString());
                                                else
                                                    xpathNodeIterator_Artwork.Current.AppendChild(nodeModifiedon.OuterXml);

                                            }
                                        }
                                    }
                                    // The stamped result replaces InputXml so the FORMAT text cut
                                    // out next includes the stamps.
                                    InputXml = xmlDoc_tempXML.OuterXml;
                                }

                                // Only the content of FORMATDETAILS/FORMAT is replaced; the
                                // GRAPHICELEMENTCOLLECTION already in the cache stays as it was.
                                // If the cached file has no FORMATDETAILS/FORMAT the lookup is
                                // null and the next line throws into the catch block.
                                oNode_ArwtworkInfo = oDoc_CacheXML.SelectSingleNode("FORMATDETAILS/FORMAT");
                                // GetInnerValue returns the text between the <FORMAT> and
                                // </FORMAT> markers of the search result, which becomes the new
                                // inner XML of the cached FORMAT element.
                                oNode_ArwtworkInfo.InnerXml = ALCommon.GetInnerValue(ref InputXml, "<FORMAT>", "</FORMAT>");
                                oDoc_CacheXML.Save(String_CacheRootPath_Format + "\\FormatInfo.xml");
                            }
                            // The new original comes from the caller's FormatXml, not from the
                            // search result. PATH is the file the caller supplies and DISPLAYNAME
                            // is its name in the cache.
                            XPathNavigator_Artwork = XPathNavigator_Root.SelectSingleNode("FORMAT/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']");
                            if (XPathNavigator_Artwork != null)
                            {
                                String_FormatFilePath = XPathNavigator_Artwork.SelectSingleNode("PATH").Value;
                                String_FormatFileName = XPathNavigator_Artwork.SelectSingleNode("DISPLAYNAME").Value;

                                // The original is replaced only when Original already exists; an
                                // edit on a cache that never had an original copies nothing here.
                                if (Directory.Exists(String_CacheOriginalPath_format))
                                {
                                    // The whole Original folder is deleted and recreated so that
                                    // an original with a new name does not sit beside the old one.
                                    // GetFormatOriginalFilePath returns the first file it finds
                                    // there, so the folder must hold a single file.
                                    IOProxy.SASMOMDirectory.DeleteFolder(String_CacheOriginalPath_format, true, oContext);
                                    Directory.CreateDirectory(String_CacheOriginalPath_format);

                                    // The folder was just emptied, so this normally takes the move
                                    // branch and the file leaves its source path. The overwrite
                                    // copy runs only when a file of that name is already present.
                                    if (!File.Exists(String_CacheOriginalPath_format + "\\" + String_FormatFileName))
                                        File.Move(String_FormatFilePath, String_CacheOriginalPath_format + "\\" + String_FormatFileName);
                                    else
                                        File.Copy(String_FormatFilePath, String_CacheOriginalPath_format + "\\" + String_FormatFileName, true);
                                }
                            }
                            // Binder files whose Operation attribute is DELETE in any letter case
                            // are removed from AdditionalFiles by DISPLAYNAME. translate()
                            // upper-cases the attribute because XPath 1.0 has no upper-case
                            // function.
                            xpathNodeIterator_Binders = XPathNavigator_Root.Select("FORMAT/FILESYSTEM/BINDER/FILE [translate(@Operation, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')='DELETE']");
                            while (xpathNodeIterator_Binders.MoveNext())
                            {
                                XPathNavigator_Current = xpathNodeIterator_Binders.Current;
                                if (XPathNavigator_Current != null)
                                {
                                    String_BinderFileName = XPathNavigator_Current.SelectSingleNode("DISPLAYNAME").Value;
                                    string str_FileName = AdditionalFilePath_Artwork + "\\" + String_BinderFileName;

                                    // Deletes are best effort: a missing file is skipped and a
                                    // failed delete is swallowed, so the remaining deletes and the
                                    // CREATE pass still run.
                                    if (File.Exists(str_FileName))
                                    {
                                        try
                                        {
                                            File.Delete(str_FileName);
                                        }
                                        catch { }
                                    }
                                }
                            }

                            // CREATE binders are handled after the deletes, so a binder deleted
                            // and re-created under the same name in one call ends up present with
                            // the new content.
                            xpathNodeIterator_Binders = XPathNavigator_Root.Select("FORMAT/FILESYSTEM/BINDER/FILE [translate(@Operation, 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')='CREATE']");
                            while (xpathNodeIterator_Binders.MoveNext())
                            {
                                XPathNavigator_Current = xpathNodeIterator_Binders.Current;
                                if (XPathNavigator_Current != null)
                                {
                                    String_BinderFilePath = XPathNavigator_Current.SelectSingleNode("PATH").Value;
                                    String_BinderFileName = XPathNavigator_Current.SelectSingleNode("DISPLAYNAME").Value;
                                    // AdditionalFiles may not exist yet when the format had no
                                    // binders at creation time.
                                    if (!Directory.Exists(AdditionalFilePath_Artwork))
                                    {
                                        Directory.CreateDirectory(AdditionalFilePath_Artwork);

                                    }

                                    // A new name is moved from its source; an existing name is
                                    // overwritten by a copy and the source stays in place.
                                    if (!File.Exists(AdditionalFilePath_Artwork + "\\" + String_BinderFileName))
                                        File.Move(String_BinderFilePath, AdditionalFilePath_Artwork + "\\" + String_BinderFileName);
                                    else
                                        File.Copy(String_BinderFilePath, AdditionalFilePath_Artwork + "\\" + String_BinderFileName, true);
                                }
                            }

                        }
                    }
                    else
                    {
                        // A failed search is wrapped in an error whose detail is the search's own
                        // error XML, and the collection is returned instead of null.
                        objErrorCommon.AppendError("APENGINE_FORMATCACHE_CREATECACHEFORFORMAT_GETFORMATDETAILS_FAILED",
                                                       this.GetType().ToString(), "CreateCacheForFormat", null, returnXml);
                        returnXml = objErrorCommon.ErrorCollectionXML;
                    }
                }
                // Null means success in both modes; CREATE mode always returns null unless an
                // exception occurred.
                return returnXml;
            }

            catch (Exception anException)
            {
                // Exceptions from parsing, file moves, folder deletes or missing nodes all end
                // here. ReturnErrorXML is passed as the previous detail and is then replaced by
                // this call's collection.
                objErrorCommon.AppendError("APENGINE_FORMATCACHE_CREATECACHEFORFORMAT_EXCEPTION", this.GetType().ToString(), "CreateCacheForFormat", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }

        /// <summary>
        /// Adds or replaces one GRAPHICELEMENT entry in an existing format cache's FormatInfo.xml,
        /// and copies that element's ORIGINALFILE into GE_&lt;id&gt;\Original. Nothing is written
        /// when FormatInfo.xml is missing or the XML has no ORIGINALFILE entry. Returns null in
        /// those cases and on success, or error XML after an exception.
        /// </summary>
        public string CreateCacheForGraphicElement(string GraphicElementXml, string GraphicElementID, string FormatID)
        {
            string returnXml = null;
            string String_CacheFormatPath = null;
            string CacheRootPath = null;
            string String_CacheGraphicElementPath = null;
            string String_CacheGraphicElementPath_Original = null;
            string GraphicElementID_recd = null;
            string GraphicTagName_recd = null;
            string String_Graphic_OriginalFilePath = null;
            string String_Graphic_OriginalFilename = null;
            StringBuilder strBldr_InputXml = null;
            StringBuilder strBldr_Request = null;
            XmlDocument xmlDoc_InputXML = null;
            XmlDocument oDoc_CacheXML = null;
            XPathNavigator xpathNav_Root = null;
            XPathNavigator xpNav_File = null;
            XmlNode XMLNode_GECollection = null;
            XmlNode XMLNode_Node = null;
            XmlNode XmlNode_RemovingNode = null;

            try
            {
                StringBuilder objContext = new StringBuilder(20);
                objContext.AppendFormat("<ADDITIOALINFO>"
                                        + "<THREADID>{3}</THREADID>"
                                        + "<APINAME>ArtworkProducerEngine.ArtworkProducerCache.CreateCacheForGraphicElement</APINAME>"
                                        + "<GRAPHICELEMENTXML>{0}</GRAPHICELEMENTXML>"
                                        + "<GRAPHICELEMENTID>{1}</GRAPHICELEMENTID>"
                                        + "<FORMATID>{2}</FORMATID>"
                                        + "</ADDITIOALINFO>", GraphicElementXml, GraphicElementID, FormatID, Thread.CurrentThread.ManagedThreadId.ToString());
                Context oContext = new Context(UserID, SessionID, TenantName, SolutionName, objContext.ToString());

                objErrorCommon = new ALErrorCommon();
                String_CacheFormatPath = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);
                CacheRootPath = String_CacheFormatPath;
                // The folder name uses the GraphicElementID argument, while the FormatInfo.xml
                // entry uses the GRAPHICELEMENTID inside the XML. ValidateFormatCache builds the
                // folder name from the entry's ID, so when the two differ it looks in a GE_ folder
                // this call did not fill.
                String_CacheGraphicElementPath = CacheRootPath + "\\GE_" + GraphicElementID;
                String_CacheGraphicElementPath_Original = String_CacheGraphicElementPath + "\\Original";

                strBldr_Request = new StringBuilder(16);
                strBldr_InputXml = new StringBuilder(16);

                xmlDoc_InputXML = new XmlDocument();

                // The XML is parsed before the IsNullOrEmpty test, so null or empty input throws
                // here and returns error XML rather than being skipped.
                xmlDoc_InputXML.LoadXml(GraphicElementXml);

                xpathNav_Root = xmlDoc_InputXML.CreateNavigator();

                oDoc_CacheXML = new XmlDocument();

                if (!string.IsNullOrEmpty(GraphicElementXml))
                {
                    // Always true after GetCacheFolderPath created the folder; the FormatInfo.xml
                    // check is the one that stops the call when no format cache was built.
                    if (Directory.Exists(String_CacheFormatPath))
                    {
                        if (File.Exists(String_CacheFormatPath + "\\FormatInfo.xml"))
                        {
                            // Only the FILE whose FIELDNAME is ORIGINALFILE is cached; any other
                            // FILE under the element's FILESYSTEM is left out of the entry and not
                            // copied.
                            xpNav_File = xpathNav_Root.SelectSingleNode("GRAPHICELEMENT/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']");
                            if (xpNav_File != null)
                            {
                                // Both values are required: a missing GRAPHICELEMENTID or
                                // GRAPHICTAGNAME gives a null navigator, and the call ends in the
                                // catch block.
                                GraphicElementID_recd = xpathNav_Root.SelectSingleNode("GRAPHICELEMENT/GRAPHICELEMENTID").InnerXml;
                                GraphicTagName_recd = xpathNav_Root.SelectSingleNode("GRAPHICELEMENT/GRAPHICTAGNAME").InnerXml;
                                // The serialized FILE is what the entry stores, after the stamp is
                                // put into it below.
                                string strFileSystemXml = xpNav_File.OuterXml;

                                StringBuilder strFileElement = new StringBuilder(16);
                                strFileElement.AppendFormat(@"<MODIFIEDON>
                                                            <DAY>{0}</DAY> 
                                                            <MONTH>{1}</MONTH>
                                                            <YEAR>{2}</YEAR>
                                                            <HOUR>{3}</HOUR>
                                                            <MINUTE>{4}</MINUTE>   
                                                            <SECOND>{5}</SECOND>
                                                        </MODIFIEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                                // Without MODIFIEDON, the stamp is spliced into the serialized
                                // FILE just before its first "</FILE>". An existing MODIFIEDON is
                                // always replaced, even one with children. Every call therefore
                                // marks the element as changed, and artwork caches recopy its file
                                // on their next validation.
                                XPathNavigator xpNav_Node = xpNav_File.SelectSingleNode("MODIFIEDON");
                                if (xpNav_Node == null)
                                    strFileSystemXml = strFileSystemXml.Insert(strFileSystemXml.IndexOf("</FILE>"), strFileElement.ToString());
                                else
                                {
                                    xpNav_Node.DeleteSelf();
                                    xpNav_File.AppendChild(strFileElement.ToString());
                                    strFileSystemXml = xpNav_File.OuterXml;
                                }
                                // The entry holds GRAPHICELEMENTID, GRAPHICTAGNAME and a
                                // FILESYSTEM with the stamped FILE. This is the shape
                                // ValidateFormatCache and ValidateFormatInfoXml read through
                                // FILESYSTEM/FILE.
                                strBldr_InputXml.AppendFormat(@"<GRAPHICELEMENTID>{0}</GRAPHICELEMENTID>
                                                        <GRAPHICTAGNAME>{1}</GRAPHICTAGNAME>                                                        
                                                        <FILESYSTEM>{2}</FILESYSTEM>",
                                                                        GraphicElementID_recd, GraphicTagName_recd,
                                                                        strFileSystemXml);

                                // The element is created before Load, but Load refills the same
                                // XmlDocument object. The element's owner document therefore still
                                // matches, and AppendChild below accepts it.
                                XmlElement XMLElement_GraphicElement = oDoc_CacheXML.CreateElement("GRAPHICELEMENT");
                                XMLElement_GraphicElement.InnerXml = strBldr_InputXml.ToString();

                                oDoc_CacheXML.Load(String_CacheFormatPath + "\\FormatInfo.xml");
                                XMLNode_GECollection = oDoc_CacheXML.SelectSingleNode("FORMATDETAILS/GRAPHICELEMENTCOLLECTION");
                                if (XMLNode_GECollection != null)
                                {
                                    // An entry with the same ID is removed before the new one is
                                    // appended. Each ID appears once, and an updated entry moves
                                    // to the end of the collection.
                                    XMLNode_Node = XMLNode_GECollection.SelectSingleNode("GRAPHICELEMENT[GRAPHICELEMENTID/text()='" + GraphicElementID_recd + "']");
                                    if (XMLNode_Node != null)
                                    {
                                        XmlNode_RemovingNode = XMLNode_GECollection.RemoveChild(XMLNode_Node);
                                    }
                                    XMLNode_GECollection.AppendChild(XMLElement_GraphicElement);
                                    // Saved only when the collection exists. A FormatInfo.xml
                                    // without GRAPHICELEMENTCOLLECTION is left unchanged, but the
                                    // file copy below still runs.
                                    oDoc_CacheXML.Save(String_CacheFormatPath + "\\FormatInfo.xml");
                                }


                                String_Graphic_OriginalFilePath = xpNav_File.SelectSingleNode("PATH").Value;
                                String_Graphic_OriginalFilename = xpNav_File.SelectSingleNode("DISPLAYNAME").Value;

                                // An existing Original folder is emptied and recreated so an
                                // earlier file with another name does not remain.
                                // GetGraphicElementOriginalFilePath returns the first file listed
                                // there, so the folder must hold just the current one.
                                if (Directory.Exists(String_CacheGraphicElementPath_Original))
                                {
                                    IOProxy.SASMOMDirectory.DeleteFolder(String_CacheGraphicElementPath_Original, true, oContext);
                                    Directory.CreateDirectory(String_CacheGraphicElementPath_Original);
                                    // Copied, not moved, so the caller's source file stays where
                                    // it is.
                                    File.Copy(String_Graphic_OriginalFilePath, String_CacheGraphicElementPath_Original + "\\" + String_Graphic_OriginalFilename, true);
                                }
                                else
                                {
                                    Directory.CreateDirectory(String_CacheGraphicElementPath_Original);
                                    File.Copy(String_Graphic_OriginalFilePath, String_CacheGraphicElementPath_Original + "\\" + String_Graphic_OriginalFilename, true);
                                }
                            }
                        }
                    }
                }
                // returnXml is never assigned in this method, so every path that does not throw
                // returns null.
                return returnXml;
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_FORMATCACHE_CREATECACHEFORGRAPHICELEMENT_EXCEPTION", this.GetType().ToString(), "CreateCacheForGraphicElement", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }

        /// <summary>
        /// Copies every file of the format cache, from all subfolders, flat into the artwork's
        /// Input folder, and records the artwork root in ArtworkCachePath. Returns null on success,
        /// or error XML when the format folder is missing.
        /// </summary>
        public string CopyFormatCacheToArtworkCache(string FormatID, string ArtworkID)
        {
            string String_FormatCachePath = null;
            string returnXml = null;

            // Sets the shared ArtworkCachePath as a side effect; ArtworkCacheForCreateMode reads
            // it after this call.
            ArtworkCachePath = GetCacheFolderPath(TenantName, ArtworkID, CacheType.ArtworkCache);
            String_FormatCachePath = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);
            // GetCacheFolderPath has just created the format folder if it was missing, so this is
            // normally true, and an empty format cache simply copies nothing.
            if (Directory.Exists(String_FormatCachePath))
            {
                if (Directory.Exists(ArtworkCachePath + "\\Input"))
                {
                    // CopyFiles flattens the tree: root files, Original, AdditionalFiles and every
                    // GE_<id>\Original land directly in Input with overwrite. Files of the same
                    // name in different subfolders replace one another, and the later copy wins.
                    // For example, a "logo.png" in both GE_7\Original and AdditionalFiles leaves a
                    // single Input\logo.png.
                    CopyFiles(String_FormatCachePath, ArtworkCachePath + "\\Input");
                }
                else
                {
                    // CreateDirectory also creates the artwork root if it is missing.
                    Directory.CreateDirectory(ArtworkCachePath + "\\Input");
                    CopyFiles(String_FormatCachePath, ArtworkCachePath + "\\Input");
                }
            }
            else
            {
                // objErrorCommon is not created here, so the error is appended to the collector an
                // earlier call on this instance set up.
                objErrorCommon.AppendError("APENGINE_FORMATCACHE_COPYFORMATCACHETOARTWORKCACHE_FORMATCACHEPATH_FAILED",
                                              this.GetType().ToString(), "CopyFormatCacheToArtworkCache", null, "Format Cache folder does not exists.");
                returnXml = objErrorCommon.ErrorCollectionXML;
            }
            return returnXml;

        }

        #region 0012191: Multiple page IWEP2 for books

        #region CacheFolder
        /// <summary>
        /// Builds root + TenantName + "\" + ObjectID from the setting Type selects. No separator is
        /// inserted between the setting and the tenant, so the setting must end with one:
        /// "D:\Cache\Fmt\", tenant "T1" and ID "42" give "D:\Cache\Fmt\T1\42". A missing setting
        /// formats as empty, giving a path relative to the current directory. The folder is created
        /// when absent, so every path lookup in this class creates an empty folder as a side
        /// effect.
        /// </summary>
        public static string GetCacheFolderPath(string TenantName,string ObjectID,CacheType Type)
        {
            StringBuilder strCacheFolderPath = null;
            strCacheFolderPath = new StringBuilder(30);
            
            if(Type == CacheType.FormatCache)
            {
                // The argument order is setting, ObjectID, TenantName, while the format string
                // places {2} (tenant) before {1} (ID).
                strCacheFolderPath.AppendFormat("{0}{2}\\{1}",
                        System.Configuration.ConfigurationManager.AppSettings["AP_FormatCachePath"], ObjectID, TenantName);

                string strPath = strCacheFolderPath.ToString();

                // Creating the folder here lets callers write into it without their own
                // CreateDirectory. It is also why Directory.Exists checks on these paths are
                // normally true.
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
            }
            else
            {
                strCacheFolderPath.AppendFormat("{0}{2}\\{1}",
                        System.Configuration.ConfigurationManager.AppSettings["AP_ArtworkCachePath"],ObjectID,TenantName);

                string strPath = strCacheFolderPath.ToString();

                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
            }
            
            // The same string is returned for both cache types; only the configured root differs.
            return strCacheFolderPath.ToString();
        }
        #endregion

        #region FORMAT INFO
        /// <summary>
        /// FormatInfo.xml sits directly in the format root; calling this also creates the format
        /// folder when missing.
        /// </summary>
        public static string GetFormatDetailsXMLPath(string TenantName, string FormatID)
        {
            return (GetCacheFolderPath(TenantName,FormatID, CacheType.FormatCache) + "\\FormatInfo.xml");
        }
        #endregion

        #region ARTWORK INFO
        /// <summary>
        /// Artwork.xml sits in the artwork root, not in Input. Calling this creates the artwork
        /// folder when missing but not Artwork.xml, so callers still test File.Exists.
        /// </summary>
        public static string GetArtworkValuesXMLPath(string TenantName, string ArtworkID)
        {
            return (GetCacheFolderPath(TenantName, ArtworkID, CacheType.ArtworkCache) + "\\Artwork.xml");
        }
        #endregion


        #region Graphic Element Original FIle Path
        /// <summary>
        /// Returns the first file Directory.GetFiles lists in GE_&lt;id&gt;\Original; the folder is
        /// expected to hold one file, which CreateCacheForGraphicElement and PrepareFormatCache
        /// arrange. Directory.GetFiles throws DirectoryNotFoundException when the GE folder does
        /// not exist, and an empty folder throws the generic exception below. Callers such as
        /// ModifyGraphicTagValue let these propagate.
        /// </summary>
        public static string GetGraphicElementOriginalFilePath(string TenantName, string FormatID, string GraphicElementID)
        {
            string folderPath = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache)
                                + "\\GE_" + GraphicElementID + "\\Original";

            // Only the GE folder can be missing at this point, since GetCacheFolderPath has
            // already created the format root.
            string[] fileNames = Directory.GetFiles(folderPath);

            if (fileNames != null && fileNames.Length > 0 && !string.IsNullOrEmpty(fileNames[0]))
            {
                if (!string.IsNullOrEmpty(fileNames[0]))
                {
                    return fileNames[0];
                }
                else
                {
                    throw new Exception("Could not find the requested Graphic Element file.");
                }
            }
            else
            {
                throw new Exception("Could not find the requested Graphic Element file.");
            }
        }
        #endregion

        #region Format Original File Path
        /// <summary>
        /// Returns the first file in the format's Original folder; edit-mode CreateCacheForFormat
        /// empties that folder before placing a new original, so it holds one file. Throws
        /// DirectoryNotFoundException when Original is missing, and the generic exception when it
        /// is empty.
        /// </summary>
        public static string GetFormatOriginalFilePath(string TenantName, string FormatID)
        {
            string folderPath = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache)
                                + "\\Original";

            string[] fileNames = Directory.GetFiles(folderPath);

            if (fileNames != null && fileNames.Length > 0 && !string.IsNullOrEmpty(fileNames[0]))
            {
                if (!string.IsNullOrEmpty(fileNames[0]))
                {
                    return fileNames[0];
                }
                else
                {
                    throw new Exception("Could not find the requested Graphic Element file.");
                }
            }
            else
            {
                throw new Exception("Could not find the requested Graphic Element file.");
            }
        }
        #endregion
        #region Artwork Original File Path
        /// <summary>
        /// Reads Artwork.xml as plain text and returns the ORIGINALFILEPATH value after
        /// DecodeSpecialCharacters. This undoes the TrimAndReplaceSpecialChars encoding the cache
        /// builders apply when writing it. File.ReadAllText throws FileNotFoundException when the
        /// artwork cache has not been built.
        /// </summary>
        public static string GetArtworkOriginalFilePath(string TenantName, string ArtworkID)
        {
            string artworkXmlPath = GetArtworkValuesXMLPath(TenantName, ArtworkID);
            string artworkXmlString = File.ReadAllText(artworkXmlPath);

            return ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref artworkXmlString, "<ORIGINALFILEPATH>", "</ORIGINALFILEPATH>"));
        }
        #endregion
        #region Modify Text Tag Value
        /// <summary>
        /// Sets one text tag's VALUE and makes it visible by writing ISHIDDEN="0". Returns false
        /// and saves nothing when no TEXTTAGS/TAG has the given ID attribute. A missing Artwork.xml
        /// throws from Load.
        /// </summary>
        public bool ModifyTextTagValue(string ArtworkID, string TEID, string TagValue)
        {
            string artworkXmlPath = GetArtworkValuesXMLPath(TenantName, ArtworkID);

            XmlDocument artworkValuesXml = new XmlDocument();
            artworkValuesXml.Load(artworkXmlPath);

            XmlNode nodeText = artworkValuesXml.SelectSingleNode("ARTWORK/ARTWORKVALUES/TEXTTAGS/TAG[@ID='" + TEID + "']");

            if (nodeText != null)
            {
                ((XmlElement)nodeText).SetAttribute("ISHIDDEN", "0");
                // InnerXml parses TagValue as markup, so it must be a well-formed fragment.
                // Escaped text or elements pass, while a bare "<" or "&" throws XmlException
                // before the save. A TAG without a VALUE child gives a null node and throws.
                nodeText.SelectSingleNode("VALUE").InnerXml = TagValue;

                artworkValuesXml.Save(artworkXmlPath);
            }
            else
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Modify Graphic Tag Value
        /// <summary>
        /// Replaces one graphic tag's value in Artwork.xml according to UpdateType and Status,
        /// copying, rendering or requesting the image file as needed, then saves. Returns false
        /// when the tag does not exist, when DEFAULT finds no format ID, or when a pending ASSET
        /// has no asset ID; exceptions from file copies and lookups propagate.
        /// DisAssociateArtworkDigitalAsset is true except when an ASSET update leaves the old file
        /// name still matched by a tag.
        /// </summary>
        public bool ModifyGraphicTagValue(string ArtworkID, string GEID, string GEValueInfoID, string TagValue, GraphicTagUpdateType UpdateType, GraphicTagUpdateStatus Status, bool MakeAsyncCall, out bool DisAssociateArtworkDigitalAsset)
        {
            // Ends with a backslash, so file names are appended directly, for example Input\ +
            // "<guid>.png".
            string folderPath = GetCacheFolderPath(TenantName, ArtworkID, CacheType.ArtworkCache)
                                    + "\\Input\\";

            string artworkValuesPath = GetArtworkValuesXMLPath(TenantName, ArtworkID);


            XmlDocument artworkValuesXml = new XmlDocument();
            // Up to three load attempts, one second apart. i starts at 3 and is decremented before
            // each attempt, so attempts run with i at 2, 1 and 0, and then the loop ends. If all
            // three fail, artworkValuesXml stays empty, the lookup below finds no TAG and the
            // method returns false.
            int i = 3;
            string fileName = null;
            // Preset to true; only the ASSET branch can set it to false.
            DisAssociateArtworkDigitalAsset = true;

            while (i > 0)
            {
                try
                {
                    i--;
                    artworkValuesXml.Load(artworkValuesPath);
                }
                catch (Exception)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }

            // The TAG is found by its ID attribute; GEID is placed inside the quoted XPath literal
            // as is.
            XmlNode nodeGraphic = artworkValuesXml.SelectSingleNode("ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG[@ID='" + GEID + "']");

            if (nodeGraphic != null)
            {
                switch (UpdateType)
                {
                    // DEFAULT: the previous file is deleted first when the tag was UPLOAD or ASSET
                    // with STATUS DONE. DeleteOldGEFiles leaves DEFAULT and NOIMAGE files alone.
                    case GraphicTagUpdateType.DEFAULT:
                        XmlNode nodeGraphicType = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                        XmlNode nodeGraphicStatus = nodeGraphic.Attributes.GetNamedItem("STATUS");
                        // A TAG without VALUETYPE or STATUS attributes gives null above, and
                        // reading Value here throws to the caller.
                        DeleteOldGEFiles(nodeGraphicType.Value, nodeGraphicStatus.Value, ((XmlElement)nodeGraphic).InnerText);

                        // PENDING: the graphic element's original is taken from the format cache
                        // and placed in Input, rendered first when FileDimensions is set, and the
                        // tag is pointed at it.
                        if (Status != GraphicTagUpdateStatus.DONE)
                        {
                            // GetFormatID reads FORMATID from Input\FormatInfo.xml, and first
                            // rebuilds the artwork cache in edit mode if that file is missing.
                            string formatID = GetFormatID(TenantName, ArtworkID);

                            if (string.IsNullOrEmpty(formatID))
                            {
                                return false;
                            }
                            // Throws when the format cache has no GE_<id>\Original folder or it is
                            // empty; the exception propagates to the caller with Artwork.xml
                            // unsaved.
                            string graphicElementFilePath = GetGraphicElementOriginalFilePath(TenantName, formatID, GEID);

                            // The Input copy keeps the original's file name, the same name the
                            // cache builders give DEFAULT tag files, so this overwrites any
                            // existing copy of it.
                            string graphicElementFileName = folderPath + Path.GetFileName(graphicElementFilePath);

                            if (!string.IsNullOrEmpty(FileDimensions))
                            {
                                // The original is copied to a temp file with a new GUID name so
                                // rendering never touches the format cache.
                                // processAndGetFileToArtworkJobFolder writes the rendered result
                                // back under that same temp name. It returns the temp path whether
                                // or not rendering succeeded, so a failed render copies the
                                // unrendered image.
                                fileName = ALCommon.GetTempPath() + Guid.NewGuid() + Path.GetExtension(graphicElementFilePath);
                                File.Copy(graphicElementFilePath, fileName, true);

                                fileName = processAndGetFileToArtworkJobFolder(fileName, Path.GetFileName(fileName), FileDimensions, "SERVICES");

                                File.Copy(fileName, graphicElementFileName, true);
                            }
                            else
                            {
                                File.Copy(graphicElementFilePath, graphicElementFileName, true);
                            }

                            ((XmlElement)nodeGraphic).InnerText = graphicElementFileName;
                            // The tag now holds the Input path, with VALUETYPE DEFAULT and STATUS
                            // DONE.
                            nodeGraphicType = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                            nodeGraphicType.Value = "DEFAULT";

                            nodeGraphicType = nodeGraphic.Attributes.GetNamedItem("STATUS");
                            nodeGraphicType.Value = "DONE";
                        }
                        else
                        {
                            ((XmlElement)nodeGraphic).InnerText = TagValue;
                            // DONE: TagValue is taken as the final file path and stored without
                            // any file work.
                            nodeGraphicType = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                            nodeGraphicType.Value = "DEFAULT";

                            nodeGraphicType = nodeGraphic.Attributes.GetNamedItem("STATUS");
                            nodeGraphicType.Value = "DONE";
                        }
                        // Saved in both branches; an exception earlier leaves the file on disk as
                        // it was.
                        artworkValuesXml.Save(artworkValuesPath);
                        break;

                    // UPLOAD: TagValue is the path of the uploaded image. Under PENDING it is
                    // copied into Input, or rendered first when FileDimensions is set, under a new
                    // GUID name with TagValue's extension. Under DONE it is stored as is.
                    case GraphicTagUpdateType.UPLOAD:


                        XmlNode nodeGraphicType1 = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                        XmlNode nodeGraphicStatus1 = nodeGraphic.Attributes.GetNamedItem("STATUS");
                        DeleteOldGEFiles(nodeGraphicType1.Value, nodeGraphicStatus1.Value, ((XmlElement)nodeGraphic).InnerText);

                        if (Status != GraphicTagUpdateStatus.DONE)
                        {
                            string formatID = GetFormatID(TenantName, ArtworkID);

                            string graphicElementFilePath = GetGraphicElementOriginalFilePath(TenantName, formatID, GEID);

                            string graphicElementFileName = Path.GetFileName(graphicElementFilePath);

                            string fileNameAddedToFolder = folderPath + Guid.NewGuid() + Path.GetExtension(TagValue);

                            if (!string.IsNullOrEmpty(FileDimensions))
                            {
                                fileName = ALCommon.GetTempPath() + Guid.NewGuid() + Path.GetExtension(TagValue);
                                File.Copy(TagValue, fileName, true);
                                fileName = processAndGetFileToArtworkJobFolder(fileName, Path.GetFileName(fileName), FileDimensions, "SERVICES");
                                File.Copy(fileName, fileNameAddedToFolder, true);
                            }
                            else
                            {
                                File.Copy(TagValue, fileNameAddedToFolder, true);
                            }
                            ((XmlElement)nodeGraphic).InnerText = fileNameAddedToFolder;
                            // The tag now points at the Input copy with VALUETYPE UPLOAD; STATUS
                            // becomes DONE next.
                            nodeGraphicType1 = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                            nodeGraphicType1.Value = "UPLOAD";

                            nodeGraphicType1 = nodeGraphic.Attributes.GetNamedItem("STATUS");
                            nodeGraphicType1.Value = "DONE";
                        }
                        else
                        {
                            ((XmlElement)nodeGraphic).InnerText = TagValue;
                            nodeGraphicType1 = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                            nodeGraphicType1.Value = "UPLOAD";

                            nodeGraphicType1 = nodeGraphic.Attributes.GetNamedItem("STATUS");
                            nodeGraphicType1.Value = "DONE";
                        }
                        artworkValuesXml.Save(artworkValuesPath);
                        break;

                    // ASSET: TagValue is a digital asset ID. Under PENDING the tag is marked
                    // ASSET/PENDING with a STARTTIME and the asset ID as text, saved, and
                    // GetArtworkAsset fetches the file. Under DONE, TagValue is stored as the
                    // final path. Afterwards the previous file is deleted unless another tag's
                    // value still ends with its name suffix.
                    case GraphicTagUpdateType.ASSET:

                        XmlNode nodeGraphicType2 = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                        XmlNode nodeGraphicStatus2 = nodeGraphic.Attributes.GetNamedItem("STATUS");
                        // The old path and status are captured before the tag is overwritten,
                        // because the cleanup at the end needs the values the tag had before this
                        // update.
                        string oldFilePath = ((XmlElement)nodeGraphic).InnerText;
                        string oldFileStatus = nodeGraphicStatus2.Value;
                        XmlNode nodeGraphicAttribute2 = null;
                        if (Status != GraphicTagUpdateStatus.DONE)
                        {
                            // An empty asset ID returns false with the tag unchanged and nothing
                            // saved.
                            if (String.IsNullOrEmpty(TagValue))
                            {
                                return false;
                            }
                            else
                            {
                                nodeGraphicAttribute2 = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                                nodeGraphicAttribute2.Value = "ASSET";

                                nodeGraphicAttribute2 = nodeGraphic.Attributes.GetNamedItem("STATUS");
                                nodeGraphicAttribute2.Value = "PENDING";

                                ((XmlElement)nodeGraphic).SetAttribute("STARTTIME", DateTime.Now.ToString());
                                ((XmlElement)nodeGraphic).InnerText = TagValue;
                                // STARTTIME was written with DateTime.Now.ToString(), so its
                                // format follows this thread's culture. The save happens before
                                // GetArtworkAsset because Handle_GetArtworkAsset reloads
                                // Artwork.xml from disk to set STATUS and the file path, so the
                                // PENDING marking must already be on disk.
                                artworkValuesXml.Save(artworkValuesPath);

                                // With MakeAsyncCall, the fetch is queued to the thread pool and
                                // this method continues at once; the tag stays PENDING until the
                                // handler sets STATUS to IN_OUTBOX. Without it, the fetch runs
                                // here and may rewrite Artwork.xml on disk before the cleanup
                                // below.
                                GetArtworkAsset(ArtworkID, GEID, GEValueInfoID, TagValue, MakeAsyncCall);
                            }
                        }
                        else
                        {
                            ((XmlElement)nodeGraphic).InnerText = TagValue;

                            nodeGraphicAttribute2 = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                            nodeGraphicAttribute2.Value = "ASSET";

                            nodeGraphicAttribute2 = nodeGraphic.Attributes.GetNamedItem("STATUS");
                            nodeGraphicAttribute2.Value = "DONE";

                            artworkValuesXml.Save(artworkValuesPath);
                        }

                        // The old file name is cut from its first underscore. Edit-mode asset
                        // files are named <GEID>_<assetID><ext>, so "7_34.jpg" gives "_34.jpg", a
                        // suffix shared by every placement of asset 34. A name without an
                        // underscore is kept whole.
                        string anOldFileName = Path.GetFileName(oldFilePath);
                        int _Index = anOldFileName.IndexOf("_");
                        if (_Index >= 0)
                            anOldFileName = anOldFileName.Substring(_Index, anOldFileName.Length - _Index);

                        if (!string.IsNullOrEmpty(anOldFileName))
                        {
                            // Looks for any graphic TAG whose text ends with that suffix. XPath
                            // 1.0 has no ends-with, so the last string-length characters of text()
                            // are compared through substring(). The in-memory document already
                            // holds the new value, so the tag just updated is included. When no
                            // tag matches, the old file is deleted when its old status was DONE,
                            // and the flag stays true.
                            if (artworkValuesXml.SelectSingleNode("ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG[ " + ALXmlUtil.GetXpathValueString(anOldFileName) + "=substring(text(),string-length(text()) - string-length(" + ALXmlUtil.GetXpathValueString(anOldFileName) + ") +1 ) ]") == null)
                            {
                                // nodeGraphicType2 is the same attribute node that was just set to
                                // ASSET, so DeleteOldGEFiles receives ASSET together with the old
                                // status.
                                DeleteOldGEFiles(nodeGraphicType2.Value, oldFileStatus, oldFilePath);
                                DisAssociateArtworkDigitalAsset = true;
                                break;
                            }
                        }

                        // InnerText of the attribute node reads its current value, which is ASSET
                        // after the update, so this branch runs. The old file is deleted when its
                        // recorded status was DONE, and the flag is then set to false because some
                        // tag still ends with the same suffix.
                        if (nodeGraphicType2.InnerText != "DEFAULT")
                        {
                            DeleteOldGEFiles(nodeGraphicType2.Value, oldFileStatus, oldFilePath);
                        }
                        DisAssociateArtworkDigitalAsset = false;
                        break;

                    // NOIMAGE: the previous UPLOAD or ASSET file with STATUS DONE is deleted
                    // first. With DONE, the Input copy of the element's default file is also
                    // deleted, and the tag becomes NOIMAGE/DONE with TagValue as its text. With
                    // PENDING only the deletion happens, and the unchanged document is saved.
                    case GraphicTagUpdateType.NOIMAGE:
                        XmlNode nodeGraphicType3 = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                        XmlNode nodeGraphicStatus3 = nodeGraphic.Attributes.GetNamedItem("STATUS");
                        DeleteOldGEFiles(nodeGraphicType3.Value, nodeGraphicStatus3.Value, ((XmlElement)nodeGraphic).InnerText);

                        if (Status == GraphicTagUpdateStatus.DONE)
                        {
                            string formatID = GetFormatID(TenantName, ArtworkID);

                            // Throws when the format cache lacks the element's original folder or
                            // file, which leaves Artwork.xml unsaved.
                            string graphicElementFilePath = GetGraphicElementOriginalFilePath(TenantName, formatID, GEID);

                            string graphicElementFileName = Path.GetFileName(graphicElementFilePath);

                            // Path.GetFileName of a bare name returns it unchanged, so this is
                            // Input\ plus the original's name, the file a DEFAULT tag for this
                            // element uses.
                            string graphicTagFilePath = folderPath + Path.GetFileName(graphicElementFileName);

                            if (File.Exists(graphicTagFilePath))
                            {
                                File.Delete(graphicTagFilePath);
                            }

                            ((XmlElement)nodeGraphic).InnerText = TagValue;
                            nodeGraphicType3 = nodeGraphic.Attributes.GetNamedItem("VALUETYPE");
                            nodeGraphicType3.Value = "NOIMAGE";

                            nodeGraphicType3 = nodeGraphic.Attributes.GetNamedItem("STATUS");
                            nodeGraphicType3.Value = "DONE";
                        }

                        artworkValuesXml.Save(artworkValuesPath);
                        break;
                }

            }
            else
            {
                // No TAG with this ID: nothing is changed or saved.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Modifies Graphic Tag Value without a graphic element value info id.
        /// </summary>
        public bool ModifyGraphicTagValue(string ArtworkID, string GEID, string TagValue, GraphicTagUpdateType UpdateType, GraphicTagUpdateStatus Status, bool MakeAsyncCall, out bool DisAssociateArtworkDigitalAsset)
        {
            // Passes a null GEValueInfoID, so Handle_GetArtworkAsset selects the graphic element
            // value by artwork ID and graphic element ID instead of by value ID.
            return ModifyGraphicTagValue(ArtworkID, GEID, null, TagValue, UpdateType, Status, MakeAsyncCall, out DisAssociateArtworkDigitalAsset);
        }

        /// <summary>
        /// Modifies Graphic Tag Value
        /// </summary>
        public bool ModifyGraphicTagValue(string ArtworkID, string GEID, string TagValue, GraphicTagUpdateType UpdateType, GraphicTagUpdateStatus Status, bool MakeAsyncCall)
        {
            // Local that receives and discards the DisAssociateArtworkDigitalAsset result.
            bool _ReplaceArtworkDigitalAsset;

            return ModifyGraphicTagValue(ArtworkID, GEID, TagValue, UpdateType, Status, MakeAsyncCall, out _ReplaceArtworkDigitalAsset);
        }

        /// <summary>
        /// Modifies Graphic Tag Value
        /// </summary>
        public bool ModifyGraphicTagValue(string ArtworkID, string GEID, string TagValue, GraphicTagUpdateType UpdateType, GraphicTagUpdateStatus Status)
        {
            // MakeAsyncCall is true here, so an ASSET update returns before the asset file is in
            // place.
            return ModifyGraphicTagValue(ArtworkID, GEID, TagValue, UpdateType, Status, true);
        }
        #endregion

        #region PrepareArtworkCache
        /// <summary>
        /// Deletes the artwork's cache folder and rebuilds it. CREATE in any case builds from the
        /// format's defaults; any other Mode builds from the values stored for the artwork. Returns
        /// null on success, or error XML wrapping the builder's error.
        /// </summary>
        public string PrepareArtworkCache(string ArtworkID, string Mode)
        {
            string ReturnXml = null;
            Context oContext = null;
            StringBuilder strBldr_AddtionlInfo = null;
            strBldr_AddtionlInfo = new StringBuilder(20);
            strBldr_AddtionlInfo.AppendFormat("<ADDITIOALINFO>"
                                                + "<THREADID>{2}</THREADID>"
                                                + "<APINAME>ArtworkProducerEngine.ArtworkProducerCache.PrepareArtworkCache</APINAME>"
                                                + "<ARTWORKID>{0}</ARTWORKID>"
                                                + "<MODE>{1}</MODE>"
                                                + "</ADDITIOALINFO>", ArtworkID, Mode, Thread.CurrentThread.ManagedThreadId.ToString());
            // The context is used only for the folder delete; the builders run their own searches
            // without it.
            oContext = new Context(UserID, SessionID, TenantName, SolutionName, strBldr_AddtionlInfo.ToString());
            // Neither builder creates a collector of its own, so this new one is the collector
            // they append to.
            objErrorCommon = new ALErrorCommon();

            // Must run before the builders, because both read ArtworkCachePath instead of taking
            // the path as an argument. GetCacheFolderPath also creates the folder, which the next
            // lines delete.
            ArtworkCachePath = GetCacheFolderPath(TenantName, ArtworkID, CacheType.ArtworkCache);

            if (Directory.Exists(ArtworkCachePath))
            {
                // Removes the artwork folder with its Input files and Artwork.xml, so nothing from
                // the previous cache survives. The builders recreate ArtworkCachePath\Input, and
                // CreateDirectory creates the root along with it.
                Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(ArtworkCachePath, true, oContext);
            }

            // A null Mode throws here, outside any try block, so the exception reaches the caller.
            if (Mode.ToUpper() == "CREATE")
            {
                // A non-null result is the builder's error XML, which is appended as the detail of
                // a wrapping error.
                ReturnXml = ArtworkCacheForCreateMode(ArtworkID);
                if (ReturnXml != null)
                {
                    objErrorCommon.AppendError("APENGINE_APCACHE_PREPAREARTWORKCACHE_ARTWORKCACHEFORCREATEMODE_FAILED",
                                              this.GetType().ToString(), "ArtworkCacheForCreateMode", null, ReturnXml);
                    ReturnXml = objErrorCommon.ErrorCollectionXML;
                }
            }
            else
            {
                ReturnXml = ArtworkCacheForEditMode(ArtworkID);
                if (ReturnXml != null)
                {
                    objErrorCommon.AppendError("APENGINE_APCACHE_PREPAREARTWORKCACHE_ARTWORKCACHEFOREDITMODE_FAILED",
                                              this.GetType().ToString(), "ArtworkCacheForEditMode", null, ReturnXml);
                    ReturnXml = objErrorCommon.ErrorCollectionXML;
                }
            }
            return ReturnXml;
        }
        #endregion 

        /// <summary>
        /// Rebuilds a format cache from scratch using the object model. It fetches the FORMAT with
        /// its info and graphic elements, stamps every FILE and writes FormatInfo.xml. Through
        /// ALFile.GetFile it downloads the format's original and binder files and each graphic
        /// element's original. Returns null on success, the last graphic element download's error
        /// XML, or error XML after a failed search or an exception.
        /// </summary>
        public string PrepareFormatCache(string FormatID)
        {
            OMInterface objOMInterface = null;
            string returnXml = null;
            string InputXml = null;
            string String_CacheRootPath_format = null;
            string String_CacheFormatPath_format = null;
            string String_CacheOriginalPath_format = null;
            string String_CacheOriginalPath_format_Graphic = null;
            string String_FormatFilePath = null;
            string String_FormatFileName = null;
            string String_GEID_Current = null;
            StringBuilder strBldr_FinalRespone = null;
            StringBuilder strBldr_InputXml = null;
            XPathDocument xpathDoc_tempDoc = null;
            XPathNavigator XPathNavigator_Root = null;
            XPathNodeIterator xpNodeItrFormat_GraphicElement = null;
            XPathNodeIterator xPathNodeItrAdditionalFiles = null;
            XPathDocument xPathDocDAssets_OrgPath = null;
            XPathNavigator xPathNavigatorDAssets_Current = null;
            Context oContext = null;
            XPathNavigator XPathNavigator_Format_OriginalFilePath = null;


            try
            {
                StringBuilder objContext = new StringBuilder(20);
                objContext.AppendFormat("<ADDITIOALINFO>"
                                        + "<THREADID>{1}</THREADID>"
                                        + "<APINAME>ArtworkProducerEngine.ArtworkProducerCache.PrepareFormatCache</APINAME>"
                                        + "<FORMATID>{0}</FORMATID>"
                                        + "</ADDITIOALINFO>", FormatID, Thread.CurrentThread.ManagedThreadId.ToString());
                oContext = new Context(UserID, SessionID, TenantName, SolutionName, objContext.ToString());

                objErrorCommon = new ALErrorCommon();
                String_CacheFormatPath_format = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);
                String_CacheRootPath_format = String_CacheFormatPath_format;
                String_CacheOriginalPath_format = String_CacheFormatPath_format + "\\Original";
                strBldr_InputXml = new StringBuilder(16);


                if (Directory.Exists(String_CacheFormatPath_format))
                {
                    // The old cache is removed first so files of deleted graphic elements or
                    // binders do not remain; the folder is recreated once the search has returned
                    // data.
                    Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(String_CacheFormatPath_format, true, oContext);
                }

                strBldr_FinalRespone = new StringBuilder(16);
                // Besides FORMAT_FORMATINFO, the FORMAT_GRAPHICELEMENT relationship returns each
                // element's ID, tag name and ORIGINALFILE. These become the
                // GRAPHICELEMENTCOLLECTION of FormatInfo.xml.
                strBldr_FinalRespone.Append("<SEARCH>"
                                        + "<TARGETOBJECT>FORMAT</TARGETOBJECT>"
                                        + "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>"
                                        + "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>"
                                        + "<TARGETENTITY>"
                                        + "        <PRIVILEGENAME>READ</PRIVILEGENAME>"
                                        + "        <FILTERLIST>"
                                        + "            <FILTER>"
                                        + "                <EXPRESSION>FORMATID</EXPRESSION>"
                                        + "                 <OPERATOR>EQUALTO</OPERATOR>"
                                        + "                <EXPRESSIONVALUE>" + FormatID + "</EXPRESSIONVALUE>"
                                        + "                <FILTERID>1</FILTERID>"
                                        + "                <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                        + "            </FILTER>"
                                        + "         </FILTERLIST>"
                                        + "         <RELATIONSHIP NAME='FORMAT_FORMATINFO'>"
                                        + "             "
                                        + "         </RELATIONSHIP>"
                                        + "         <RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>"
                                        + "                    <ALIAS>GRAPHICELEMENTID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>"
                                        + "                    <ALIAS>GRAPHICTAGNAME</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>ORIGINALFILE</FIELDNAME>"
                                        + "                    <ALIAS>ORIGINALFILE</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "             "
                                        + "         </RELATIONSHIP>"
                                        + " </TARGETENTITY>"
                                        + "</SEARCH>");

                objOMInterface = new OMInterface(UserID, Language, TenantName);
                returnXml = objOMInterface.GetHierarchialData(strBldr_FinalRespone.ToString(), ref InputXml);

                if (returnXml == null)
                {
                    // A null InputXml throws in StringReader, before the IsNullOrEmpty test below,
                    // and returns error XML.
                    xpathDoc_tempDoc = new XPathDocument(new StringReader(InputXml));
                    XPathNavigator_Root = xpathDoc_tempDoc.CreateNavigator();

                    if (!string.IsNullOrEmpty(InputXml))
                    {
                        // Recreates the format folder that was removed above.
                        Directory.CreateDirectory(String_CacheFormatPath_format);


                        #region FormatInfo.xml
                        XmlDocument xmlDoc_tempXML = new XmlDocument();
                        xmlDoc_tempXML.LoadXml(InputXml);

                        StringBuilder strFileElement = new StringBuilder(16);
                        // Every FILE in the result gets the current time unless it already has a
                        // filled MODIFIEDON. After a rebuild, every artwork cache compared with
                        // this format therefore sees new stamps and refreshes its files.
                        strFileElement.AppendFormat(@"<MODIFIEDON>
                                                    <DAY>{0}</DAY> 
                                                    <MONTH>{1}</MONTH>
                                                    <YEAR>{2}</YEAR>
                                                    <HOUR>{3}</HOUR>
                                                    <MINUTE>{4}</MINUTE>   
                                                    <SECOND>{5}</SECOND>
                                                </MODIFIEDON>", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                        XPathNodeIterator iter = xmlDoc_tempXML.CreateNavigator().Select("//FILE");
                        if (iter.Count > 0)
                        {
                            XPathNavigator xpNav_Node = null;
                            while (iter.MoveNext())
                            {
                                xpNav_Node = iter.Current.SelectSingleNode("MODIFIEDON");
                                if (xpNav_Node == null)
                                    iter.Current.AppendChild(strFileElement.ToString());
                                else if (!xpNav_Node.HasChildren)
                                {
                                    xpNav_Node.DeleteSelf();
                                    iter.Current.AppendChild(strFileElement.ToString());
                                }
                            }
                        }
                        // The stamped XML replaces InputXml so the slices taken next carry the
                        // stamps.
                        InputXml = xmlDoc_tempXML.OuterXml;

                        // Everything inside FORMATCOLLECTION: the FORMAT element, with its
                        // FORMAT_GRAPHICELEMENT block nested in it.
                        string str_FormatCollectionXML = ALCommon.GetInnerValue(ref InputXml, "<FORMATCOLLECTION>", "</FORMATCOLLECTION>");

                        string str_FormatCollectionWithoutGEInnerXML = null;
                        string str_GEInnerXML = null;
                        if (str_FormatCollectionXML.Contains("<FORMAT_GRAPHICELEMENT>"))
                        {
                            //Taking all those elements except FORMAT_GRAPHICELEMENT in str_FormatCollectionWithoutGEInnerXML
                            str_FormatCollectionWithoutGEInnerXML = str_FormatCollectionXML.Substring(0, str_FormatCollectionXML.IndexOf("<FORMAT_GRAPHICELEMENT>"));
                            // 24 is the length of "</FORMAT_GRAPHICELEMENT>", so the block is cut
                            // out together with both tags. For
                            // "<FORMAT><ID/><FORMAT_GRAPHICELEMENT><GRAPHICELEMENT/></FORMAT_GRAPHICELEMENT></FORMAT>"
                            // the remaining text is "<FORMAT><ID/></FORMAT>".
                            str_FormatCollectionWithoutGEInnerXML += str_FormatCollectionXML.Substring(str_FormatCollectionXML.IndexOf("</FORMAT_GRAPHICELEMENT>") + 24);

                            //Taking only FORMAT_GRAPHICELEMENT in GEInnerXML
                            str_GEInnerXML = ALCommon.GetInnerValue(ref InputXml, "<FORMAT_GRAPHICELEMENT>", "</FORMAT_GRAPHICELEMENT>");
                        }
                        else
                        {
                            // With no graphic elements, the whole collection content is the FORMAT
                            // part and no GRAPHICELEMENTCOLLECTION is written.
                            str_FormatCollectionWithoutGEInnerXML = str_FormatCollectionXML;
                        }
                        
                        if (!string.IsNullOrEmpty(str_FormatCollectionWithoutGEInnerXML))
                        {
                            // FormatInfo.xml gets the shape the other builders produce:
                            // FORMATDETAILS with FORMAT and, when there are elements, a
                            // GRAPHICELEMENTCOLLECTION of entries with ID, tag name and
                            // FILESYSTEM. Without elements the collection is omitted, so
                            // CreateCacheForGraphicElement later finds no collection to add to.
                            strBldr_InputXml.AppendFormat("<FORMATDETAILS>{0}", str_FormatCollectionWithoutGEInnerXML);
                            if (!string.IsNullOrEmpty(str_GEInnerXML))
                            {
                                strBldr_InputXml.AppendFormat("<GRAPHICELEMENTCOLLECTION>{0}" +
                                "</GRAPHICELEMENTCOLLECTION>", str_GEInnerXML);
                            }

                            strBldr_InputXml.AppendFormat(@"</FORMATDETAILS>");
                        }
                        #endregion




                        // Read from the unstamped navigator built before the stamping; only the
                        // file locations are needed here.
                        XPathNavigator_Format_OriginalFilePath = XPathNavigator_Root.SelectSingleNode("FORMATCOLLECTION/FORMAT/FILESYSTEM/FILE[FIELDNAME/text()="
                                                      + "'ORIGINALFILE']");

                        if (XPathNavigator_Format_OriginalFilePath != null)
                        {
                            // Moving to the parent gives the whole FILESYSTEM block, binders
                            // included, so one GetFile request downloads the original and the
                            // binder files together.
                            XPathNavigator_Format_OriginalFilePath.MoveToParent();
                            String_FormatFilePath = XPathNavigator_Format_OriginalFilePath.OuterXml;

                            // A new ALFile per download; its GetFile takes the FILESYSTEM request
                            // string and rewrites it in place.
                            ALFile obj_ALFile_Object = new ALFile(UserID, Language, TenantName);
                            // Extracts the OBJECTID value. With one "<OBJECTID>981</OBJECTID>",
                            // the substring starts at "<OBJECTID>" and ends before "</OBJECTID>",
                            // giving "<OBJECTID>981", and the Replace below leaves "981".
                            string folderPath = String_FormatFilePath.Substring((String_FormatFilePath.LastIndexOf("<OBJECTID>")), (String_FormatFilePath.IndexOf("</OBJECTID>") - String_FormatFilePath.IndexOf("<OBJECTID>")));

                            folderPath = folderPath.Replace("<OBJECTID>", "");

                            // Each FILE is marked FileRequired="Yes", and the block is wrapped in
                            // a FILESYSTEM carrying the object ID, which is the request form
                            // ALFile.GetFile takes.
                            String_FormatFilePath = String_FormatFilePath.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");

 
                            String_FormatFilePath = "<FILESYSTEM ObjectID=\"" + folderPath + "\">" + String_FormatFilePath + "</FILESYSTEM>";
                            // GetFile rewrites the string through ref with local PATHs of the
                            // downloaded files and returns null on success. On failure its error
                            // XML stays in returnXml and this step is skipped.
                            returnXml = obj_ALFile_Object.GetFile(ref String_FormatFilePath);


                            if (returnXml == null)
                            {
                                // The response nests the request inside another FILESYSTEM, which
                                // is why the paths below start with a doubled FILESYSTEM.
                                xPathDocDAssets_OrgPath = new XPathDocument(new StringReader(String_FormatFilePath));
                                xPathNavigatorDAssets_Current = xPathDocDAssets_OrgPath.CreateNavigator();

                                // Binder files from the download are copied into AdditionalFiles;
                                // the folder is created only when at least one binder is present.
                                xPathNodeItrAdditionalFiles = xPathNavigatorDAssets_Current.Select("FILESYSTEM/FILESYSTEM/BINDER/FILE");
                                if (xPathNodeItrAdditionalFiles.Count > 0)
                                {
                                    Directory.CreateDirectory(String_CacheRootPath_format + "\\AdditionalFiles");
                                    while (xPathNodeItrAdditionalFiles.MoveNext())
                                    {
                                        String_FormatFilePath = xPathNodeItrAdditionalFiles.Current.SelectSingleNode("PATH").Value;
                                        String_FormatFileName = xPathNodeItrAdditionalFiles.Current.SelectSingleNode("DISPLAYNAME").Value;
                                        if (!string.IsNullOrEmpty(String_FormatFilePath))
                                        {
                                            // Binder copies are named by DISPLAYNAME and overwrite
                                            // existing files, matching the name
                                            // ValidateFormatCache looks for in AdditionalFiles.
                                            File.Copy(String_FormatFilePath, String_CacheRootPath_format + "\\AdditionalFiles\\" + String_FormatFileName, true);
                                        }
                                    }
                                }

                                XPathNavigator_Format_OriginalFilePath = xPathNavigatorDAssets_Current.SelectSingleNode("FILESYSTEM/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']");
                                if (XPathNavigator_Format_OriginalFilePath != null)
                                {
                                    // Original is created only when the response has an
                                    // ORIGINALFILE entry. A FILE with an empty PATH creates the
                                    // folder but copies nothing, which ValidateFormatCache then
                                    // reports as invalid.
                                    Directory.CreateDirectory(String_CacheOriginalPath_format);
                                    String_FormatFilePath = XPathNavigator_Format_OriginalFilePath.SelectSingleNode("PATH").Value;
                                    String_FormatFileName = XPathNavigator_Format_OriginalFilePath.SelectSingleNode("DISPLAYNAME").Value;
                                    if (!string.IsNullOrEmpty(String_FormatFilePath))
                                    {
                                        File.Copy(String_FormatFilePath, String_CacheOriginalPath_format + "\\" + String_FormatFileName, true);
                                    }
                                }
                            }
                        }

                        // Each graphic element's FILESYSTEM is downloaded with the same request
                        // pattern, and its ORIGINALFILE is copied into GE_<id>\Original under
                        // DISPLAYNAME. A failed download skips only that element. returnXml keeps
                        // the result of the latest download, and that is what the method returns.
                        xpNodeItrFormat_GraphicElement = XPathNavigator_Root.Select("FORMATCOLLECTION/FORMAT/FORMAT_GRAPHICELEMENT/GRAPHICELEMENT");
                        while (xpNodeItrFormat_GraphicElement.MoveNext())
                        {
                            String_GEID_Current = xpNodeItrFormat_GraphicElement.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                            string String_GTagName_Current = xpNodeItrFormat_GraphicElement.Current.SelectSingleNode("GRAPHICTAGNAME").Value;
                            String_FormatFilePath =
                                xpNodeItrFormat_GraphicElement.Current.SelectSingleNode("FILESYSTEM").OuterXml;

                            ALFile obj_ALFile_GObject = new ALFile(UserID, Language, TenantName);

                            string folderPath = String_FormatFilePath.Substring((String_FormatFilePath.LastIndexOf("<OBJECTID>")), (String_FormatFilePath.IndexOf("</OBJECTID>") - String_FormatFilePath.IndexOf("<OBJECTID>")));

                            folderPath = folderPath.Replace("<OBJECTID>", "");

                            String_FormatFilePath = String_FormatFilePath.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");

 
                            String_FormatFilePath = "<FILESYSTEM ObjectID=\"" + folderPath + "\">" + String_FormatFilePath + "</FILESYSTEM>";
                            returnXml = obj_ALFile_GObject.GetFile(ref String_FormatFilePath);

                            if (returnXml == null)
                            {
                                xPathDocDAssets_OrgPath = new XPathDocument(new StringReader(String_FormatFilePath));
                                xPathNavigatorDAssets_Current = xPathDocDAssets_OrgPath.CreateNavigator();
                                XPathNavigator_Format_OriginalFilePath = xPathNavigatorDAssets_Current.SelectSingleNode("FILESYSTEM/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']");
                                if (XPathNavigator_Format_OriginalFilePath != null)
                                {

                                    String_FormatFilePath = XPathNavigator_Format_OriginalFilePath.SelectSingleNode("PATH").Value;
                                    String_FormatFileName = XPathNavigator_Format_OriginalFilePath.SelectSingleNode("DISPLAYNAME").Value;
                                    if (!string.IsNullOrEmpty(String_FormatFilePath))
                                    {
                                        // The GE folder is created only when there is a file to
                                        // put in it; GetGraphicElementOriginalFilePath throws for
                                        // elements that have none.
                                        String_CacheOriginalPath_format_Graphic = String_CacheFormatPath_format + "\\GE_" + String_GEID_Current + "\\Original";
                                        Directory.CreateDirectory(String_CacheOriginalPath_format_Graphic);
                                        File.Copy(String_FormatFilePath, String_CacheOriginalPath_format_Graphic + "\\" + String_FormatFileName, true);
                                    }
                                }
                            }
                        }
                        // Written after all downloads, so a throw above leaves no FormatInfo.xml
                        // and the next ValidateFormatCache fails.
                        File.WriteAllText(String_CacheRootPath_format + "\\FormatInfo.xml", strBldr_InputXml.ToString());
                    }
                }
                else
                {
                    // A failed search reports the search's error XML as detail and returns the
                    // collection.
                    objErrorCommon.AppendError("APENGINE_FORMATCACHE_CREATECACHEFORFORMAT_GETFORMATDETAILS_FAILED",
                                                   this.GetType().ToString(), "CreateCacheForFormat", null, returnXml);
                    returnXml = objErrorCommon.ErrorCollectionXML;
                }
                return returnXml;
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_FORMATCACHE_CREATECACHEFORFORMAT_EXCEPTION", this.GetType().ToString(), "CreateCacheForFormat", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }

        /// <summary>
        /// Checks that a format cache is complete on disk, without comparing timestamps.
        /// FormatInfo.xml must exist, and each graphic element entry's DISPLAYNAME must exist in
        /// GE_&lt;id&gt;\Original. The ORIGINALFILE must exist in Original and each binder in
        /// AdditionalFiles. Returns false at the first missing file.
        /// </summary>
        public bool ValidateFormatCache(string FormatID)
        {
            string folderPath = null;
            string graphicElementID = null;
            string fileName = null;
            bool isValid = false;

            XPathDocument formatInfoXml = null;

            XPathNavigator xpNav_root = null;
            XPathNavigator xpNav_temp = null;
            XPathNodeIterator xpNode_iterator = null;
            XPathNodeIterator xpNode_Binderiterator = null;

            folderPath = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);

            // Normally true because GetCacheFolderPath just created the folder; the FormatInfo.xml
            // test is the one that decides.
            if (Directory.Exists(folderPath))
            {
                if (File.Exists(folderPath + "\\FormatInfo.xml"))
                {
                    formatInfoXml = new XPathDocument(folderPath + "\\FormatInfo.xml");
                    xpNav_root = formatInfoXml.CreateNavigator();

                    xpNode_iterator = xpNav_root.Select("FORMATDETAILS/GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT");

                    if (xpNode_iterator.Count > 0)
                    {
                        // graphicElementID and fileName are declared outside the loop, so an entry
                        // missing one of them reuses the value the previous entry left. An entry
                        // is skipped only while one of them has never been set.
                        while (xpNode_iterator.MoveNext())
                        {
                            if (xpNode_iterator.Current.SelectSingleNode("GRAPHICELEMENTID") != null)
                            {
                                graphicElementID = xpNode_iterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                            }

                            if (xpNode_iterator.Current.SelectSingleNode("FILESYSTEM/FILE/DISPLAYNAME") != null)
                            {
                                fileName = xpNode_iterator.Current.SelectSingleNode("FILESYSTEM/FILE/DISPLAYNAME").Value;
                            }

                            if (!string.IsNullOrEmpty(graphicElementID) && !string.IsNullOrEmpty(fileName))
                            {
                                // One missing element file makes the whole cache invalid, which
                                // makes the artwork builders call PrepareFormatCache.
                                isValid = ValidateGraphicElementFile(TenantName, FormatID, graphicElementID, fileName);

                                if (!isValid)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    // With no ORIGINALFILE entry there is nothing to check here, and the cache can
                    // still be valid.
                    xpNav_temp = xpNav_root.SelectSingleNode("FORMATDETAILS/FORMAT/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']");

                    if (xpNav_temp != null)
                    {
                        fileName = xpNav_temp.SelectSingleNode("DISPLAYNAME").Value;
                        if (!File.Exists(folderPath + "\\Original\\" + fileName))
                        {
                            return false;
                        }
                    }


                    // A binder entry without a DISPLAYNAME child gives a null navigator and
                    // throws; the exception is not caught in this method.
                    xpNode_Binderiterator = xpNav_root.Select("FORMATDETAILS/FORMAT/FILESYSTEM/BINDER/FILE");
                    if (xpNode_Binderiterator.Count > 0)
                    {
                        while (xpNode_Binderiterator.MoveNext())
                        {
                            fileName = xpNode_Binderiterator.Current.SelectSingleNode("DISPLAYNAME").Value;
                            if (!File.Exists(folderPath + "\\AdditionalFiles\\" + fileName))
                            {
                                return false;
                            }
                        }
                    }
                    // Reached only when every listed file exists.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks an artwork cache against the format cache and refreshes it in the process. Both
        /// FormatInfo.xml files must exist. ValidateFormatInfoXml then copies changed graphic
        /// element and binder files and rewrites Artwork.xml. ValidateArtworkJob checks that every
        /// DONE file exists and deletes NOIMAGE files. Returns false at any failed step, and the
        /// caller then rebuilds.
        /// </summary>
        public bool ValidateArtworkCacheWithFormatCache(string ArtworkID, string FormatID)
        {
            string folderPath_Format = null;

            // Both lookups create their folders if missing, so Directory.Exists below is normally
            // true and the FormatInfo.xml tests decide.
            ArtworkCachePath = GetCacheFolderPath(TenantName, ArtworkID, CacheType.ArtworkCache);
            folderPath_Format = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);

            if (Directory.Exists(ArtworkCachePath))
            {
                if (File.Exists(ArtworkCachePath + "\\Input\\FormatInfo.xml"))
                {
                    if (File.Exists(folderPath_Format + "\\FormatInfo.xml"))
                    {
                        // Runs before ValidateArtworkJob so that files refreshed from the format
                        // cache are already in Input when their existence is checked.
                        if (ValidateFormatInfoXml(ArtworkID, FormatID))
                        {
                            if (ValidateArtworkJob(ArtworkID))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True when the named file is in the format cache's GE_&lt;id&gt;\Original. Only this
        /// exact name counts, unlike GetGraphicElementOriginalFilePath, which takes whatever file
        /// comes first.
        /// </summary>
        public static bool ValidateGraphicElementFile(string TenantName, string FormatID, string GraphicElementID, string FileName)
        {
            string folderPath = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache)
                                    + "\\GE_" + GraphicElementID + "\\Original\\";
            if (File.Exists(folderPath + FileName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads FORMATID from the artwork's Input\FormatInfo.xml. When that file is missing, the
        /// artwork cache is first rebuilt in edit mode, which deletes and recreates the artwork
        /// folder and changes ArtworkCachePath. Returns null when no FORMAT/FORMATID is found. If
        /// the rebuild failed, XmlReader.Create throws for the missing file.
        /// </summary>
        public string GetFormatID(string TenantName, string ArtworkID)
        {
            string artworkValuesXmlPath = GetCacheFolderPath(TenantName, ArtworkID, CacheType.ArtworkCache)
                              + "\\Input\\FormatInfo.xml";

            if (!File.Exists(artworkValuesXmlPath))
            {
                PrepareArtworkCache(ArtworkID, "EDIT");
            }

            XmlReader reader = XmlReader.Create(artworkValuesXmlPath);
            // MoveToContent stops on the root FORMATDETAILS. ReadToDescendant then finds the first
            // FORMAT below it, and the first FORMATID inside that.
            reader.MoveToContent();
            if (reader.ReadToDescendant("FORMAT"))
            {
                if (reader.ReadToDescendant("FORMATID"))
                {
                    string format = reader.ReadElementContentAsString();
                    // The reader is closed before the ID is returned, so the file is not held
                    // open.
                    reader.Close();
                    return format;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes the artwork cache folder of every ID in a semicolon-separated list. Empty
        /// entries from doubled or trailing separators are skipped, so "12;;13;" deletes 12 and 13.
        /// Returns null, or error XML when a delete throws, in which case later IDs are left in
        /// place.
        /// </summary>
        public string DeleteArtworkCache(string ArtworkIDList)
        {
            string String_returnXml = null;

            string[] ArtworkIDArray = ArtworkIDList.Split(';');
            objErrorCommon = new ALErrorCommon();
            Context oContext = null;

            try
            {
                StringBuilder objContext = new StringBuilder(20);
                objContext.AppendFormat("<ADDITIOALINFO>"
                                        + "<THREADID>{1}</THREADID>"
                                        + "<APINAME>ArtworkProducerEngine.ArtworkProducerCache.DeleteArtworkCache</APINAME>"
                                        + "<ARTWORKIDLIST>{0}</ARTWORKIDLIST>"
                                        + "</ADDITIOALINFO>", ArtworkIDList, Thread.CurrentThread.ManagedThreadId.ToString());
                oContext = new Context(UserID, SessionID, TenantName, SolutionName, objContext.ToString());
                for (int i = 0; i < ArtworkIDArray.Length; i++)
                {
                    if (ArtworkIDArray[i] != "" && ArtworkIDArray[i] != null)
                    {
                        // GetCacheFolderPath creates a missing folder just before the delete
                        // removes it again. ArtworkCachePath is left pointing at the last ID's
                        // deleted folder.
                        ArtworkCachePath = GetCacheFolderPath(TenantName, ArtworkIDArray[i], CacheType.ArtworkCache);

                        if (Directory.Exists(ArtworkCachePath))
                        {
                            Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(ArtworkCachePath, true, oContext);
                        }
                    }
                }
                return String_returnXml;
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_APCACHE_DELETEARTWORKCACHE_EXCEPTION", this.GetType().ToString(), "DeleteArtworkCache", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }

        }

        /// <summary>
        /// Same as DeleteArtworkCache, but for format cache folders; artwork caches copied from a
        /// deleted format are not touched.
        /// </summary>
        public string DeleteFormatCache(string FormatIDList)
        {
            string String_returnXml = null;
            string String_CacheFolderPath = null;
            string[] FormatIDArray = FormatIDList.Split(';');
            objErrorCommon = new ALErrorCommon();
            Context oContext = null;

            try
            {
                StringBuilder objContext = new StringBuilder(20);
                objContext.AppendFormat("<ADDITIOALINFO>"
                                        + "<THREADID>{1}</THREADID>"
                                        + "<APINAME>ArtworkProducerEngine.ArtworkProducerCache.DeleteFormatCache</APINAME>"
                                        + "<FORMATIDLIST>{0}</FORMATIDLIST>"
                                        + "</ADDITIOALINFO>", FormatIDList, Thread.CurrentThread.ManagedThreadId.ToString());
                oContext = new Context(UserID, SessionID, TenantName, SolutionName, objContext.ToString());
                for (int i = 0; i < FormatIDArray.Length; i++)
                {
                    if (FormatIDArray[i] != "" && FormatIDArray[i] != null)
                    {
                        String_CacheFolderPath = GetCacheFolderPath(TenantName, FormatIDArray[i], CacheType.FormatCache);
                        if (Directory.Exists(String_CacheFolderPath))
                        {
                            Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(String_CacheFolderPath, true, oContext);
                        }
                    }
                }

                return String_returnXml;
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_APCACHE_DELETEFORMATCACHE_EXCEPTION", this.GetType().ToString(), "DeleteFormatCache", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }

        /// <summary>
        /// Removes graphic elements from a format cache by deleting each GE_&lt;id&gt; folder and
        /// its GRAPHICELEMENT entry in FormatInfo.xml, then saving. A missing FormatInfo.xml throws
        /// during Load, before any folder is deleted. With an empty FormatID nothing is loaded and
        /// the final Save throws. Both cases return error XML.
        /// </summary>
        public string DeleteGraphicElementFromFormatCache(string GraphicElementIDList, string FormatID)
        {
            string String_returnXml = null;
            string FormatCacheFolderPath = null;

            XmlDocument formatInfoXmlDoc = null;
            string[] GraphicElementIDArray = GraphicElementIDList.Split(';');

            Context oContext = null;
            objErrorCommon = new ALErrorCommon();
            try
            {
                StringBuilder objContext = new StringBuilder(20);
                objContext.AppendFormat("<ADDITIOALINFO>"
                                        + "<THREADID>{1}</THREADID>"
                                        + "<APINAME>ArtworkProducerEngine.ArtworkProducerCache.DeleteGraphicElementFromFormatCache</APINAME>"
                                        + "<GRAPHICELEMENTIDLIST>{0}</GRAPHICELEMENTIDLIST>"
                                        + "<FORMATID>{2}</FORMATID>"
                                        + "</ADDITIOALINFO>", GraphicElementIDList, Thread.CurrentThread.ManagedThreadId.ToString(), FormatID);
                oContext = new Context(UserID, SessionID, TenantName, SolutionName, objContext.ToString());

                if (!string.IsNullOrEmpty(FormatID))
                {
                    FormatCacheFolderPath = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);

                    formatInfoXmlDoc = new XmlDocument();
                    // Loaded once before the loop so all removals are saved together at the end.
                    formatInfoXmlDoc.Load(FormatCacheFolderPath + "\\FormatInfo.xml");
                }

                for (int i = 0; i < GraphicElementIDArray.Length; i++)
                {
                    if (GraphicElementIDArray[i] != "" && GraphicElementIDArray[i] != null)
                    {
                        // IDs are split on ';' and empty ones skipped, as in DeleteArtworkCache.
                        if (Directory.Exists(FormatCacheFolderPath + "\\GE_" + GraphicElementIDArray[i]))
                        {
                            Welbeza.IOProxy.SASMOMDirectory.DeleteFolder(FormatCacheFolderPath + "\\GE_" + GraphicElementIDArray[i], true, oContext);
                        }

                        if (formatInfoXmlDoc != null)
                        {
                            XmlNode nodeGE = formatInfoXmlDoc.SelectSingleNode("FORMATDETAILS/GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT[GRAPHICELEMENTID/text()='" + GraphicElementIDArray[i] + "']");
                            if (nodeGE != null)
                            {
                                // Entries are removed from the loaded document only; nothing
                                // reaches disk until the Save after the loop.
                                formatInfoXmlDoc.SelectSingleNode("FORMATDETAILS/GRAPHICELEMENTCOLLECTION").RemoveChild(nodeGE);
                            }
                        }
                    }
                }
                formatInfoXmlDoc.Save(FormatCacheFolderPath + "\\FormatInfo.xml");

                return String_returnXml;
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_APCACHE_DELETEGRAPHICELEMENTFROMFORMATCACHE_EXCEPTION", this.GetType().ToString(), "DeleteGraphicElementFromFormatCache", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }

        }

        /// <summary>
        /// Copies the name, description and custom size fields from ArtworkXML into the cached
        /// Artwork.xml. If Artwork.xml is missing, the cache is rebuilt in edit mode instead, and
        /// that rebuild's result is returned without applying ArtworkXML. Otherwise it returns
        /// null. Only fields present in ArtworkXML change, and nothing is saved if none is present.
        /// </summary>
        public string UpdateArtworkDetails(string ArtworkXML, string ArtworkID)
        {
            string ReturnXml = null;
            string ArtworkFolderPath = GetArtworkValuesXMLPath(TenantName, ArtworkID);
            bool TagCreated = false;
            
            if (!File.Exists(ArtworkFolderPath))
            {
                ReturnXml = PrepareArtworkCache(ArtworkID, "EDIT");
                return ReturnXml;
            }
            
            // Loaded lazily on the first field found in ArtworkXML, so an ArtworkXML with none of
            // these fields never reads or rewrites the file.
            XmlDocument ArtworkValuesXml = null;            

            XPathDocument xPathDoc_ModifiedArtworkDoc = new XPathDocument(new StringReader(ArtworkXML));
            XPathNavigator xPathNav_ModifiedArtworkElement = xPathDoc_ModifiedArtworkDoc.CreateNavigator();
            XPathNavigator xpathNav_Artwork = null;

            //Artwork Name

            xpathNav_Artwork = xPathNav_ModifiedArtworkElement.SelectSingleNode("ARTWORK/ARTWORKNAME");
            // The name is copied only into an existing ARTWORKNAME; a cache without that element
            // is left as is.
            if (xpathNav_Artwork != null)
            {
                if (ArtworkValuesXml == null)
                {
                    ArtworkValuesXml = new XmlDocument();
                    ArtworkValuesXml.Load(ArtworkFolderPath);
                }
                XmlElement nodeText = (XmlElement)ArtworkValuesXml.SelectSingleNode("ARTWORK/ARTWORKNAME");

                if (nodeText != null)
                {
                    // InnerXml copies the field's markup as is, so escaped characters stay escaped
                    // in the cache.
                    nodeText.InnerXml = xpathNav_Artwork.InnerXml;
                }
            }

            //Artwork Description

            xpathNav_Artwork = xPathNav_ModifiedArtworkElement.SelectSingleNode("ARTWORK/ARTWORKDESCRIPTION");
            if (xpathNav_Artwork != null)
            {
                if (ArtworkValuesXml == null)
                {
                    ArtworkValuesXml = new XmlDocument();
                    ArtworkValuesXml.Load(ArtworkFolderPath);
                }
                XmlElement nodeText = (XmlElement)ArtworkValuesXml.SelectSingleNode("ARTWORK/ARTWORKDESCRIPTION");

                if (nodeText != null)
                {
                    nodeText.InnerXml = xpathNav_Artwork.InnerXml;
                }
            }

            //Custom Height

            xpathNav_Artwork = xPathNav_ModifiedArtworkElement.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/CUSTOM_HEIGHT");
            if (xpathNav_Artwork != null)
            {
                if (ArtworkValuesXml == null)
                {
                    ArtworkValuesXml = new XmlDocument();
                    ArtworkValuesXml.Load(ArtworkFolderPath);
                }
                // CUSTOM_HEIGHT, CUSTOM_WIDTH and ARTWORKDIMENSIONUNIT live inside
                // ARTWORK_ARTWORKINFO/ARTWORKINFO, which both artwork builders copy whole from the
                // search result.
                XmlElement nodeText = (XmlElement)ArtworkValuesXml.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/CUSTOM_HEIGHT");

                if (nodeText != null)
                {
                    nodeText.InnerXml = xpathNav_Artwork.InnerXml;
                }
                else
                {
                    // When the cached field is missing, CreateArtworkInfoNode replaces the whole
                    // ARTWORK_ARTWORKINFO block with one built from ArtworkXML, holding ID,
                    // height, width and unit at once. TagCreated then skips the remaining fields,
                    // since the new block already has them.
                    CreateArtworkInfoNode(xPathNav_ModifiedArtworkElement, ref ArtworkValuesXml);
                    TagCreated = true;
                }
            }

            //Custom Width

            if (!TagCreated)
            {
                // Skipped once the height step rebuilt the block, because the width came with it.
                xpathNav_Artwork = xPathNav_ModifiedArtworkElement.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/CUSTOM_WIDTH");
                if (xpathNav_Artwork != null)
                {
                    if (ArtworkValuesXml == null)
                    {
                        ArtworkValuesXml = new XmlDocument();
                        ArtworkValuesXml.Load(ArtworkFolderPath);
                    }
                    XmlElement nodeText = (XmlElement)ArtworkValuesXml.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/CUSTOM_WIDTH");

                    if (nodeText != null)
                    {
                        nodeText.InnerXml = xpathNav_Artwork.InnerXml;
                    }
                    else
                    {
                        CreateArtworkInfoNode(xPathNav_ModifiedArtworkElement, ref ArtworkValuesXml);
                        TagCreated = true;
                    }
                }
            }

            // Artwork Dimension Unit

            if (!TagCreated)
            {
                xpathNav_Artwork = xPathNav_ModifiedArtworkElement.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/ARTWORKDIMENSIONUNIT");
                if (xpathNav_Artwork != null)
                {
                    if (ArtworkValuesXml == null)
                    {
                        ArtworkValuesXml = new XmlDocument();
                        ArtworkValuesXml.Load(ArtworkFolderPath);
                    }
                    XmlElement nodeText = (XmlElement)ArtworkValuesXml.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/ARTWORKDIMENSIONUNIT");

                    if (nodeText != null)
                    {
                        nodeText.InnerXml = xpathNav_Artwork.InnerXml;
                    }
                    else
                    {
                        CreateArtworkInfoNode(xPathNav_ModifiedArtworkElement, ref ArtworkValuesXml);
                        TagCreated = true;
                    }
                }
            }
            // Saved only when at least one field caused the file to be loaded.
            if (ArtworkValuesXml != null)
            {
                ArtworkValuesXml.Save(ArtworkFolderPath);
            }
            // Always null on this path; errors here are exceptions that reach the caller.
            return null;
        }

        /// <summary>
        /// Returns, through TagValues, an ARTWORK element with TEXTTAGS and GRAPHICTAGS built from
        /// Artwork.xml, rebuilding the cache in edit mode when the file is missing. Each TAG keeps
        /// NAME, ISHIDDEN, ID and AUTOPOPULATE plus its inner XML. Other attributes such as
        /// VALUETYPE and STATUS are not copied. Returns null on success, or error XML with
        /// TagValues left null.
        /// </summary>
        public string GetAllTagValues(string ArtworkID, out string TagValues)
        {
            StringBuilder strBldr_InputXml = new StringBuilder();
            TagValues = null;

            try
            {
                objErrorCommon = new ALErrorCommon();
                strBldr_InputXml.Append("<ARTWORK>");

                string artworkValuesXmlPath = GetArtworkValuesXMLPath(TenantName, ArtworkID);

                if (!File.Exists(artworkValuesXmlPath))
                {
                    PrepareArtworkCache(ArtworkID, "EDIT");
                }

                XPathDocument artworkValuesXml = new XPathDocument(artworkValuesXmlPath);
                XPathNavigator xpNavigator = artworkValuesXml.CreateNavigator();
                // A missing ARTWORK root gives null here, and the Select below throws into the
                // catch block.
                XPathNavigator xpNavigatorArtwork = xpNavigator.SelectSingleNode("ARTWORK");

                XPathNodeIterator xpNodeIterator = xpNavigatorArtwork.Select("ARTWORKVALUES/TEXTTAGS/TAG");
                bool hasTextTags = false;

                // The TEXTTAGS wrapper is written only when there is at least one text tag;
                // GRAPHICTAGS below follows the same rule.
                if (xpNodeIterator.Count > 0)
                {
                    strBldr_InputXml.Append("<TEXTTAGS>");
                    hasTextTags = true;
                }

                while (xpNodeIterator.MoveNext())
                {
                    // GetAttribute returns an empty string for a missing attribute, so a tag
                    // without ISHIDDEN or AUTOPOPULATE comes out with empty values rather than
                    // being skipped.
                    strBldr_InputXml.AppendFormat("<TAG NAME=\"{0}\" ISHIDDEN=\"{1}\" ID='{2}' AUTOPOPULATE='{3}'>", xpNodeIterator.Current.GetAttribute("NAME", ""),
                                                                        xpNodeIterator.Current.GetAttribute("ISHIDDEN", ""),
                                                                        xpNodeIterator.Current.GetAttribute("ID", ""),
                                                                        xpNodeIterator.Current.GetAttribute("AUTOPOPULATE", ""));
                    // InnerXml keeps the VALUE element and its markup as stored. For graphic tags
                    // it is the file path or asset ID text.
                    strBldr_InputXml.Append(xpNodeIterator.Current.InnerXml);
                    strBldr_InputXml.Append("</TAG>");
                }
                if (hasTextTags)
                {
                    strBldr_InputXml.Append("</TEXTTAGS>");
                }


                xpNodeIterator = xpNavigatorArtwork.Select("ARTWORKVALUES/GRAPHICTAGS/TAG");
                bool hasGraphicTags = false;
                if (xpNodeIterator.Count > 0)
                {
                    strBldr_InputXml.Append("<GRAPHICTAGS>");
                    hasGraphicTags = true;
                }

                while (xpNodeIterator.MoveNext())
                {
                    strBldr_InputXml.AppendFormat("<TAG NAME=\"{0}\" ISHIDDEN=\"{1}\" ID='{2}' AUTOPOPULATE='{3}'>", xpNodeIterator.Current.GetAttribute("NAME", ""),
                                                                        xpNodeIterator.Current.GetAttribute("ISHIDDEN", ""),
                                                                        xpNodeIterator.Current.GetAttribute("ID", ""),
                                                                        xpNodeIterator.Current.GetAttribute("AUTOPOPULATE", ""));
                    strBldr_InputXml.Append(xpNodeIterator.Current.InnerXml);
                    strBldr_InputXml.Append("</TAG>");
                }
                if (hasGraphicTags)
                {
                    strBldr_InputXml.Append("</GRAPHICTAGS>");
                }

                strBldr_InputXml.Append("</ARTWORK>");

                // TagValues is set only after the whole string is built, so after an exception it
                // stays null.
                TagValues = strBldr_InputXml.ToString();
                return null;
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_APCACHE_GETALLTAGVALUE_EXCEPTION", this.GetType().ToString(), "GetAllTagValue", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }

        #region Validate Artwork Cache

        /// <summary>
        /// Checks if artwork is part of a Batch Job. 
        /// BatchJobID can be null if artwork is not part of any Batch Job.
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Language"></param>
        /// <param name="TenantName"></param>
        /// <param name="ArtworkID"></param>
        /// <param name="BatchJobID"></param>
        /// <returns></returns>
        public static bool IsArtworkPartOfBatch(ulong UserID, string Language, string TenantName, string ArtworkID, out string BatchJobID)
        {
            // Artwork.xml is checked first. When it exists only its BATCHJOBID decides, and a file
            // without one returns false without a search. Only when the file is missing is the
            // object model asked for the artwork's ARTWORKJOB_ARTWORK JOBID; the cache is not
            // built here.
            string artworkValuesXmlPath = GetArtworkValuesXMLPath(TenantName, ArtworkID);
            BatchJobID = null;


            if (File.Exists(artworkValuesXmlPath))
            {
                // MoveToContent goes to the ARTWORK root. ReadToDescendant then scans below it for
                // the first BATCHJOBID, which the builders write right after the description.
                XmlReader reader = XmlReader.Create(artworkValuesXmlPath);
                reader.MoveToContent();

                if (reader.ReadToDescendant("BATCHJOBID"))
                {
                    BatchJobID = reader.ReadElementContentAsString();
                    reader.Close();
                    return true;
                }
                reader.Close();
            }
            else
            {
                #region Search Implementation
                StringBuilder strBldr_Search = new StringBuilder();

                strBldr_Search.AppendFormat("<SEARCH>" +
                                        "<TARGETOBJECT>ARTWORK</TARGETOBJECT>" +
                                        "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                        "<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>" +
                                        "<TARGETENTITY>" +
                                        "    <PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                        "    <FILTERLIST>" +
                                        "        <FILTER>" +
                                        "            <EXPRESSION>ARTWORKID</EXPRESSION>" +
                                        "            <OPERATOR>EQUALTO</OPERATOR>" +
                                        "            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>" +
                                        "            <FILTERID>1</FILTERID>" +
                                        "            <ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                        "        </FILTER>" +
                                        "    </FILTERLIST>" +
                                        "    <SELECTLIST>" +
                                        "        <EXPRESSION>" +
                                        "            <FIELDNAME>ARTWORKID</FIELDNAME>" +
                                        "            <ALIAS>ARTWORKID</ALIAS>" +
                                        "        </EXPRESSION>" +
                                        "    </SELECTLIST>" +
                                        "    <RELATIONSHIP NAME='ARTWORKJOB_ARTWORK'>" +
                                        "        <SELECTLIST>" +
                                        "            <EXPRESSION>" +
                                        "                <FIELDNAME>JOBID</FIELDNAME>" +
                                        "                <ALIAS>JOBID</ALIAS>" +
                                        "            </EXPRESSION>" +
                                        "        </SELECTLIST>" +
                                        "    </RELATIONSHIP>" +
                                        "</TARGETENTITY>" +
                                        "</SEARCH>", ArtworkID);

                string response = null;
                OMInterface obj = new OMInterface(UserID, Language, TenantName);
                // The return value of GetHierarchialData is not kept. A failed search leaves
                // response null, so BatchJobID stays null and the result is false.
                obj.GetHierarchialData(strBldr_Search.ToString(), ref response);

                if (response != null)
                {
                    // GetInnerValue takes the text between the <JOBID> markers; an artwork without
                    // a job gives an empty string, and the result is false.
                    BatchJobID = ALCommon.GetInnerValue(ref response, "<JOBID>", "</JOBID>");
                }

                if (string.IsNullOrEmpty(BatchJobID))
                {
                    return false;
                }
                return true;
                #endregion
            }
            // Reached only when Artwork.xml exists but has no BATCHJOBID.
            return false;
        }

        /// <summary>
        /// Checks if artwork is part of a Spread/Book. 
        /// BookID can be null if artwork is not part of any Spread/Book.
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Language"></param>
        /// <param name="TenantName"></param>
        /// <param name="ArtworkID"></param>
        /// <param name="BookID"></param>
        /// <returns></returns>
        public static bool IsBookArtwork(ulong UserID, string Language, string TenantName, string ArtworkID, out string BookID)
        {
            // Same pattern as IsArtworkPartOfBatch, but for BOOKID. The cached Artwork.xml is used
            // when present; otherwise the search follows SPREAD_ARTWORK and BOOK_SPREAD to the
            // book.
            string artworkValuesXmlPath = GetArtworkValuesXMLPath(TenantName, ArtworkID);
            BookID = null;


            if (File.Exists(artworkValuesXmlPath))
            {
                XmlReader reader = XmlReader.Create(artworkValuesXmlPath);
                reader.MoveToContent();

                if (reader.ReadToDescendant("BOOKID"))
                {
                    BookID = reader.ReadElementContentAsString();
                    reader.Close();
                    return true;
                }
                reader.Close();
            }
            else
            {
                #region Search Implementation
                StringBuilder strBldr_Search = new StringBuilder();

                strBldr_Search.AppendFormat("<SEARCH>" +
                                        "<TARGETOBJECT>ARTWORK</TARGETOBJECT>" +
                                        "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>" +
                                        "<AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>" +
                                        "<TARGETENTITY>" +
                                        "    <PRIVILEGENAME>READ</PRIVILEGENAME>" +
                                        "    <FILTERLIST>" +
                                        "        <FILTER>" +
                                        "            <EXPRESSION>ARTWORKID</EXPRESSION>" +
                                        "            <OPERATOR>EQUALTO</OPERATOR>" +
                                        "            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>" +
                                        "            <FILTERID>1</FILTERID>" +
                                        "            <ISCASESENSITIVE>False</ISCASESENSITIVE>" +
                                        "        </FILTER>" +
                                        "    </FILTERLIST>" +
                                        "    <SELECTLIST>" +
                                        "        <EXPRESSION>" +
                                        "            <FIELDNAME>ARTWORKID</FIELDNAME>" +
                                        "            <ALIAS>ARTWORKID</ALIAS>" +
                                        "        </EXPRESSION>" +
                                        "    </SELECTLIST>" +
                                        "    <RELATIONSHIP NAME='SPREAD_ARTWORK'>" +
                                        "        <SELECTLIST>" +
                                        "            <EXPRESSION>" +
                                        "                <FIELDNAME>SPREADID</FIELDNAME>" +
                                        "                <ALIAS>SPREADID</ALIAS>" +
                                        "            </EXPRESSION>" +
                                        "        </SELECTLIST>" +
                                        "        <RELATIONSHIP NAME='BOOK_SPREAD'>" +
                                        "            <SELECTLIST>" +
                                        "                <EXPRESSION>" +
                                        "                    <FIELDNAME>BOOKID</FIELDNAME>" +
                                        "                    <ALIAS>BOOKID</ALIAS>" +
                                        "                </EXPRESSION>" +
                                        "            </SELECTLIST>" +
                                        "        </RELATIONSHIP>" +
                                        "    </RELATIONSHIP>" +
                                        "</TARGETENTITY>" +
                                        "</SEARCH>", ArtworkID);

                string response = null;
                OMInterface obj = new OMInterface(UserID, Language, TenantName);
                obj.GetHierarchialData(strBldr_Search.ToString(), ref response);

                if (response != null)
                {
                    // An artwork on no spread, or a spread in no book, gives an empty BOOKID and
                    // false.
                    BookID = ALCommon.GetInnerValue(ref response, "<BOOKID>", "</BOOKID>");
                }

                if (string.IsNullOrEmpty(BookID))
                {
                    return false;
                }
                return true;
                #endregion
            }
            // Reached only when Artwork.xml exists without BOOKID.
            return false;
        }
        #endregion

        #endregion

        #region CopyFiles
        /// <summary>
        /// Copies every file under SourceFolderPath, at any depth, directly into
        /// DestinationFolderPath with overwrite, without recreating subfolders. Files in a folder
        /// are copied before its subfolders are visited, so a same-named file from a subfolder
        /// replaces one from its parent. A missing source does nothing, and any copy failure
        /// propagates to the caller.
        /// </summary>
        private void CopyFiles(string SourceFolderPath, string DestinationFolderPath)
        {
            FileInfo[] fileInfoFiles = null;
            int i = 0;
            int j = 0;

            if (Directory.Exists(SourceFolderPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(SourceFolderPath);
                DirectoryInfo[] subDir = dirInfo.GetDirectories();
                fileInfoFiles = dirInfo.GetFiles();

                for (i = 0; i < fileInfoFiles.Length; i++)
                {
                    try
                    {
                        File.Copy(fileInfoFiles[i].FullName, DestinationFolderPath + "\\" + fileInfoFiles[i].Name, true);
                    }
                    catch (Exception anException)
                    {
                        // The exception is rethrown, so the first failed copy stops the whole copy
                        // and later files are not copied.
                        throw anException;
                    }
                }
                for (j = 0; j < subDir.Length; j++)
                {
                    string subDirPath = subDir[j].FullName;
                    // The recursion passes the same destination, which is what flattens the tree.
                    CopyFiles(subDirPath, DestinationFolderPath);
                }
            }
        }
        #endregion
        #region ArtworkCache For Create Mode
        /// <summary>
        /// Builds Artwork.xml for a new artwork from its format's defaults. It searches the artwork
        /// with its job, book and info and the format's text and graphic elements, makes sure the
        /// format cache is complete, and copies that cache into Input. It then writes text tags
        /// with default option values and DEFAULT graphic tags. Uses the ArtworkCachePath set by
        /// PrepareArtworkCache. Returns null on success or error XML.
        /// </summary>
        private string ArtworkCacheForCreateMode(string ArtworkID)
        {
            OMInterface obj_OMInterface = null;
            string returnResult = null;
            string InputXml = null;
            string FormatID = null;
            string artworkName = null;
            string artworkDescription = null;

            string String_DAssetFileName = null;

            StringBuilder strBldr_FinalRespone = null;
            StringBuilder strBldr_InputXml = null;
            XPathDocument xpathDoc_tempDoc = null;

            XPathNavigator XPathNavigator_Root = null;
            XPathNavigator XPathNavigator_Artwork = null;
            XPathNavigator xPathNavigator_ArtworkInfo = null;


            XPathNodeIterator xPathNodeItrArtwork_Text = null;
            XPathNodeIterator xPathNodeItrArtwork_Graphics = null;

            try
            {
                strBldr_FinalRespone = new StringBuilder(16);
                // Text elements bring only their default option, through the ISDEFAULTOPTION=1
                // filter on TEXTELEMENT_OPTION; that option supplies each text tag's initial
                // VALUE.
                strBldr_FinalRespone.Append("<SEARCH>"
                                        + "<TARGETOBJECT>ARTWORK</TARGETOBJECT>"
                                        + "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>"
                                        + "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>"
                                        + "<TARGETENTITY>"
                                        + "        <PRIVILEGENAME>READ</PRIVILEGENAME>"
                                        + "        <FILTERLIST>"
                                        + "            <FILTER>"
                                        + "                <EXPRESSION>ARTWORKID</EXPRESSION>"
                                        + "                 <OPERATOR>EQUALTO</OPERATOR>"
                                        + "                <EXPRESSIONVALUE>" + ArtworkID + "</EXPRESSIONVALUE>"
                                        + "                <FILTERID>1</FILTERID>"
                                        + "                <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                        + "            </FILTER>"
                                        + "         </FILTERLIST>"
                                        + "         <SELECTLIST>"
                                        + "            <EXPRESSION>"
                                        + "                <FIELDNAME>ARTWORKID</FIELDNAME>"
                                        + "                <ALIAS>ARTWORKID</ALIAS>"
                                        + "            </EXPRESSION>"
                                        + "            <EXPRESSION>"
                                        + "                <FIELDNAME>ARTWORKNAME</FIELDNAME>"
                                        + "                <ALIAS>ARTWORKNAME</ALIAS>"
                                        + "            </EXPRESSION>"
                                        + "            <EXPRESSION>"
                                        + "                <FIELDNAME>ARTWORKDESCRIPTION</FIELDNAME>"
                                        + "                <ALIAS>ARTWORKDESCRIPTION</ALIAS>"
                                        + "            </EXPRESSION>"
                                        + "        </SELECTLIST>"
                                        + "        <RELATIONSHIP NAME='ARTWORKJOB_ARTWORK'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>JOBID</FIELDNAME>"
                                        + "                    <ALIAS>JOBID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "        </RELATIONSHIP>"
                                        + "        <RELATIONSHIP NAME='SPREAD_ARTWORK'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>SPREADID</FIELDNAME>"
                                        + "                    <ALIAS>SPREADID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "            <RELATIONSHIP NAME='BOOK_SPREAD'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>BOOKID</FIELDNAME>"
                                        + "                        <ALIAS>BOOKID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "            </RELATIONSHIP>"
                                        + "         </RELATIONSHIP>"
                                        + "         <RELATIONSHIP NAME='ARTWORK_ARTWORKINFO'>"
                                        + "             "
                                        + "         </RELATIONSHIP>"
                                        + "         <RELATIONSHIP NAME='FORMAT_ARTWORK'>"
                                        + "            <RELATIONSHIP NAME='FORMAT_TEXTELEMENT'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>TEXTELEMENTID</FIELDNAME>"
                                        + "                        <ALIAS>TEXTELEMENTID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>TEXTTAGNAME</FIELDNAME>"
                                        + "                        <ALIAS>TEXTTAGNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>ISHIDDEN</FIELDNAME>"
                                        + "                        <ALIAS>ISHIDDEN</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                        + "                        <ALIAS>AUTOPOPULATE</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "                <RELATIONSHIP NAME='TEXTELEMENT_OPTION'>"
                                        + "                    <SELECTLIST>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>OPTIONVALUE</FIELDNAME>"
                                        + "                            <ALIAS>OPTIONVALUE</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                    </SELECTLIST>"
                                        + "                    <FILTERLIST>"
                                        + "                        <FILTER>"
                                        + "                            <EXPRESSION>ISDEFAULTOPTION</EXPRESSION>"
                                        + "                             <OPERATOR>EQUALTO</OPERATOR>"
                                        + "                            <EXPRESSIONVALUE>1</EXPRESSIONVALUE>"
                                        + "                            <FILTERID>1</FILTERID>"
                                        + "                            <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                        + "                        </FILTER>"
                                        + "                     </FILTERLIST>"
                                        + "                </RELATIONSHIP>"
                                        + "            </RELATIONSHIP> "
                                        + "            <RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICTAGNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                        + "                        <ALIAS>AUTOPOPULATE</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>ORIGINALFILE</FIELDNAME>"
                                        + "                        <ALIAS>ORIGINALFILE</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>ALLOWEXTERNALFILEUPLOAD</FIELDNAME>"
                                        + "                        <ALIAS>ALLOWEXTERNALFILEUPLOAD</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>ALLOWASSETSELECTION</FIELDNAME>"
                                        + "                        <ALIAS>ALLOWASSETSELECTION</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "            </RELATIONSHIP>"
                                        + "         </RELATIONSHIP>"
                                        + " </TARGETENTITY>"
                                        + "</SEARCH>");

                obj_OMInterface = new OMInterface(UserID, Language, TenantName);
                returnResult = obj_OMInterface.GetHierarchialData(strBldr_FinalRespone.ToString(), ref InputXml);
                if (returnResult == null)
                {
                    // GetInnerValue takes the text between the <FORMATID> markers of the search
                    // result; an empty value skips the build below.
                    FormatID = ALCommon.GetInnerValue(ref InputXml, "<FORMATID>", "</FORMATID>");

                    // An incomplete format cache is rebuilt. The rebuild's result is not checked,
                    // so the copy below uses whatever files exist afterwards.
                    bool isValid = ValidateFormatCache(FormatID);

                    if (!isValid)
                    {
                        PrepareFormatCache(FormatID);
                    }

                    // With no FORMATID in the result nothing is written and null is returned, so
                    // PrepareArtworkCache reports success with no Artwork.xml.
                    if (!string.IsNullOrEmpty(FormatID))
                    {
                        Directory.CreateDirectory(ArtworkCachePath + "\\Input");
                        //Copy Format Cache to ArtworkCache
                        returnResult = CopyFormatCacheToArtworkCache(FormatID, ArtworkID);
                        // CopyFormatCacheToArtworkCache has filled Input with the flattened format
                        // cache: FormatInfo.xml, the original, the binder files and every graphic
                        // element original, by file name.
                        if (returnResult == null)
                        {
                            // The search result is parsed read-only to walk the artwork, text and
                            // graphic nodes.
                            xpathDoc_tempDoc = new XPathDocument(new StringReader(InputXml));
                            XPathNavigator_Root = xpathDoc_tempDoc.CreateNavigator();

                            if (XPathNavigator_Root != null)
                            {
                                strBldr_InputXml = new StringBuilder(16);

                                strBldr_InputXml.Append("<ARTWORK>");

                                // ARTWORKNAME and ARTWORKDESCRIPTION are copied as whole elements;
                                // a result without either gives null and throws into the catch
                                // block.
                                artworkName = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORKNAME").OuterXml;
                                artworkDescription = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORKDESCRIPTION").OuterXml;

                                strBldr_InputXml.AppendFormat("<ARTWORKID>{0}</ARTWORKID>{1}{2}", ArtworkID, artworkName, artworkDescription);


                                // BATCHJOBID and BOOKID are written only when the artwork belongs
                                // to a job or a book. IsArtworkPartOfBatch and IsBookArtwork read
                                // them back from here.
                                XPathNavigator xpNavBatchID = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORKJOB_ARTWORK/ARTWORKJOB/JOBID");
                                if (xpNavBatchID != null)
                                {
                                    strBldr_InputXml.AppendFormat("<BATCHJOBID>{0}</BATCHJOBID>", xpNavBatchID.InnerXml);
                                }

                                XPathNavigator xpNavBookID = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/SPREAD_ARTWORK/SPREAD/BOOK_SPREAD/BOOK/BOOKID");
                                if (xpNavBookID != null)
                                {
                                    strBldr_InputXml.AppendFormat("<BOOKID>{0}</BOOKID>", xpNavBookID.Value);
                                }

                                // The whole ARTWORK_ARTWORKINFO block is copied;
                                // UpdateArtworkDetails later edits its CUSTOM_HEIGHT, CUSTOM_WIDTH
                                // and ARTWORKDIMENSIONUNIT.
                                xPathNavigator_ArtworkInfo = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORK_ARTWORKINFO");
                                if (xPathNavigator_ArtworkInfo != null)
                                {
                                    strBldr_InputXml.Append(xPathNavigator_ArtworkInfo.OuterXml);
                                }


                                XPathNavigator_Artwork = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FILESYSTEM/FILE[FIELDNAME/text()="
                                                                                            + "'ORIGINALFILE']");

                                if (XPathNavigator_Artwork != null)
                                {
                                    String_DAssetFileName = XPathNavigator_Artwork.SelectSingleNode("DISPLAYNAME").Value;

                                    // ORIGINALFILEPATH is written only when the format original
                                    // reached Input through the copy above, and ValidateArtworkJob
                                    // treats its absence as an invalid cache. The path is encoded
                                    // with TrimAndReplaceSpecialChars, which
                                    // GetArtworkOriginalFilePath decodes.
                                    if (File.Exists(ArtworkCachePath + "\\Input\\" + String_DAssetFileName))
                                    {
                                        strBldr_InputXml.AppendFormat("<ORIGINALFILEPATH>{0}</ORIGINALFILEPATH>",
                                        ArtworkCachePath + "\\Input\\" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(String_DAssetFileName));
                                    }
                                }

                                xPathNodeItrArtwork_Text = XPathNavigator_Root.Select("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FORMAT_TEXTELEMENT/TEXTELEMENT");

                                if (xPathNodeItrArtwork_Text.Count > 0)
                                {
                                    // ARTWORKVALUES is opened here only when text tags exist; the
                                    // graphic section below opens it when this one did not.
                                    strBldr_InputXml.Append("<ARTWORKVALUES><TEXTTAGS>");
                                    while (xPathNodeItrArtwork_Text.MoveNext())
                                    {
                                        string str_currentTag = xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTTAGNAME").InnerXml;
                                        // The tag name is encoded before it goes into the
                                        // single-quoted NAME attribute.
                                        ALSpecialCharHandling.EncodeSpecialCharacters(ref str_currentTag);
                                        XPathNavigator xpNav_DefaultValue = xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTELEMENT_OPTION/TEXTELEMENTOPTION/OPTIONVALUE");
                                        string str_DefaultValue = "";
                                        if (xpNav_DefaultValue != null)
                                            str_DefaultValue = xpNav_DefaultValue.InnerXml;
                                        // The template places {4} AUTOPOPULATE before {3}, the
                                        // default option value that goes inside VALUE as markup.
                                        // VALUE stays empty when the element has no default
                                        // option.
                                        strBldr_InputXml.AppendFormat(@"<TAG NAME='{0}' ID='{1}' ISHIDDEN='{2}' AUTOPOPULATE='{4}'><VALUE>{3}</VALUE></TAG>",
                                            str_currentTag,
                                            xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTELEMENTID").InnerXml,
                                            xPathNodeItrArtwork_Text.Current.SelectSingleNode("ISHIDDEN").InnerXml,
                                            str_DefaultValue,
                                            xPathNodeItrArtwork_Text.Current.SelectSingleNode("AUTOPOPULATE").InnerXml
                                            );
                                    }
                                    strBldr_InputXml.Append("</TEXTTAGS>");
                                }


                                // Graphic tags start as DEFAULT/DONE, pointing at the element's
                                // original in Input. An element whose file did not arrive in Input
                                // gets no TAG.
                                xPathNodeItrArtwork_Graphics = XPathNavigator_Root.Select("ARTWORKCOLLECTION/ARTWORK/FORMAT_ARTWORK/FORMAT/FORMAT_GRAPHICELEMENT/GRAPHICELEMENT");

                                if (xPathNodeItrArtwork_Graphics.Count > 0)
                                {
                                    // Checking the built text for "<ARTWORKVALUES>" tells whether
                                    // the text section already opened the wrapper, so it is opened
                                    // only once.
                                    if (strBldr_InputXml.ToString().Contains("<ARTWORKVALUES>"))
                                    {
                                        strBldr_InputXml.Append("<GRAPHICTAGS>");
                                    }
                                    else
                                    {
                                        strBldr_InputXml.Append("<ARTWORKVALUES><GRAPHICTAGS>");
                                    }

                                    while (xPathNodeItrArtwork_Graphics.MoveNext())
                                    {
                                        XPathNavigator_Artwork = xPathNodeItrArtwork_Graphics.Current.SelectSingleNode("FILESYSTEM/FILE");

                                        if (XPathNavigator_Artwork != null)
                                        {
                                            String_DAssetFileName = XPathNavigator_Artwork.SelectSingleNode("DISPLAYNAME").Value;

                                            // CopyFiles placed the element originals in Input by
                                            // their file names, so the DISPLAYNAME finds them. Two
                                            // elements with the same file name share one Input
                                            // file.
                                            if (File.Exists(ArtworkCachePath + "\\Input\\" + String_DAssetFileName))
                                            {
                                                string curentTagName = xPathNodeItrArtwork_Graphics.Current.SelectSingleNode("GRAPHICTAGNAME").Value;
                                                ALSpecialCharHandling.EncodeSpecialCharacters(ref curentTagName);
                                                // Placeholders: {0} is the encoded tag name, {1} the
                                                // element ID, {2} the encoded Input path and {3}
                                                // AUTOPOPULATE.
                                                strBldr_InputXml.AppendFormat(@"<TAG NAME='{0}' ID='{1}' VALUETYPE='DEFAULT' STATUS='DONE' AUTOPOPULATE='{3}'>{2}</TAG>",
                                                    curentTagName,
                                                    xPathNodeItrArtwork_Graphics.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml,
                                                    ArtworkCachePath + "\\Input\\" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(String_DAssetFileName),
                                                    xPathNodeItrArtwork_Graphics.Current.SelectSingleNode("AUTOPOPULATE").InnerXml);
                                            }
                                        }
                                    }
                                    strBldr_InputXml.Append("</GRAPHICTAGS>");
                                }
                                // ARTWORKVALUES is closed only if a section opened it; with
                                // neither text nor graphic elements, Artwork.xml has no
                                // ARTWORKVALUES at all.
                                if (strBldr_InputXml.ToString().Contains("<ARTWORKVALUES>"))
                                {
                                    strBldr_InputXml.Append("</ARTWORKVALUES>");
                                }


                                strBldr_InputXml.Append("</ARTWORK>");
                                // The builder always holds at least "<ARTWORK></ARTWORK>", so the
                                // file is always written at this point.
                                if (!string.IsNullOrEmpty(strBldr_InputXml.ToString()))
                                {
                                    File.WriteAllText(ArtworkCachePath + "\\Artwork.xml", strBldr_InputXml.ToString());
                                }
                            }
                        }
                        else
                        {
                            // A failed copy is wrapped in its own error, with the copy's error XML
                            // as detail.
                            objErrorCommon.AppendError("APENGINE_APCACHE_ARTWORKCACHEFORCREATEMODE_COPYFORMATCACHETOARTWORKCACHE_FAILED",
                                                          this.GetType().ToString(), "CopyFormatCacheToArtworkCache", null, returnResult);
                            returnResult = objErrorCommon.ErrorCollectionXML;
                        }
                    }
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_APCACHE_ARTWORKCACHEFORCREATEMODE_GETARTWORKDETAILS_FAILED",
                                                  this.GetType().ToString(), "ArtworkCacheForCreateMode", null, returnResult);
                    returnResult = objErrorCommon.ErrorCollectionXML;
                }
                return returnResult;
            }
            catch (Exception anException)
            {
                // Any exception, such as a missing name node or a failed copy, is reported through
                // the collector PrepareArtworkCache created.
                objErrorCommon.AppendError("APENGINE_FORMATCACHE_ARTWORKCACHEFORCREATEMODE_EXCEPTION", this.GetType().ToString(), "ArtworkCacheForCreateMode", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }
        #endregion

        #region ArtworkCache For Edit Mode
        public string ArtworkCacheForEditMode(string ArtworkID)
        {
            string returnResult = null;
            OMInterface obj_OMInterface = null;
            string InputXml = null;
            string FormatID = null;
            string artworkName = null;
            string artworkDescription = null;
            string String_GE_ID = null;
            string String_FormatFilePath = null;
            string processedFilePath = null;
            string String_FormatFileName = null;
            string String_GraphicElementFilePath = null;
            string String_GraphicFIleName = null;
            string String_ArtworkTextValues = null;
            string processedFileName = null;
            string str_FilePresentOn = null;
            string String_FormatDetailsXml = null;
            string str_InputAssetID = null;

            int TotalTextValues = 0;
            int TotalGraphicValues = 0;
            StringBuilder strBldr_GraphicValues = null;
            StringBuilder strBldr_TextValues = null;
            StringBuilder strBldr_InputXml = null;
            StringBuilder strBldr_FinalRespone = null;
            StringBuilder strBldr_ValuesRespone = null;
            StringBuilder strBldr_FormatCacheData = null;
            StringBuilder strBldr_FileExtractionInfo = new StringBuilder(100);


            XPathDocument xpathDoc_tempDoc = null;
            XPathDocument xpathDoc_FormatCacheDoc = null;

            XPathNavigator XPathNavigator_Root = null;
            XPathNavigator xPathNavigatorFormat_Root = null;
            XPathNavigator XPathNavigator_Format = null;
            XPathNavigator XPathNavigator_Artwork = null;
            XPathNavigator xPathNavigator_ArtworkInfo = null;
            XPathNavigator xPathNavigatorArtwork_Current = null;

            XPathNodeIterator xPathNodeItrArtwork_Text = null;
            XPathNodeIterator xPathNodeItrArtwork_Graphics = null;
            XPathNodeIterator xPathNodeItrArtwork_GraphicAssets = null;
            XPathNodeIterator xPathNodeItrAsset_GraphicElements = null;
            XPathNodeIterator xPathNodeItrFormat_Graphics = null;

            Welbeza.FileTransferInfrastructure objFileTransferInfrastructure = null;

            strBldr_TextValues = new StringBuilder(16);
            strBldr_GraphicValues = new StringBuilder(16);
            objFileTransferInfrastructure = new Welbeza.FileTransferInfrastructure(SessionID.ToString(),
                                                                         UserID.ToString(),
                                                                                TenantName, Language);
            objFileTransferInfrastructure.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMEDIASERVERMTOMWS");

            try
            {
                strBldr_ValuesRespone = new StringBuilder(16);
                strBldr_ValuesRespone.Append("<SEARCH>"
                                        + "<TARGETOBJECT>ARTWORK</TARGETOBJECT>"
                                        + "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>"
                                        + "<TARGETENTITY>"
                                        + "        <PRIVILEGENAME>READ</PRIVILEGENAME>"
                                        + "        <FILTERLIST>"
                                        + "            <FILTER>"
                                        + "                <EXPRESSION>ARTWORKID</EXPRESSION>"
                                        + "                 <OPERATOR>EQUALTO</OPERATOR>"
                                        + "                <EXPRESSIONVALUE>" + ArtworkID + "</EXPRESSIONVALUE>"
                                        + "                <FILTERID>1</FILTERID>"
                                        + "                <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                        + "            </FILTER>"
                                        + "         </FILTERLIST>"
                                        + "         <SELECTLIST>"
                                        + "            <EXPRESSION>"
                                        + "                <FIELDNAME>ARTWORKID</FIELDNAME>"
                                        + "                <ALIAS>ARTWORKID</ALIAS>"
                                        + "            </EXPRESSION>"
                                        + "            <EXPRESSION>"
                                        + "                <FIELDNAME>ARTWORKNAME</FIELDNAME>"
                                        + "                <ALIAS>ARTWORKNAME</ALIAS>"
                                        + "            </EXPRESSION>"
                                        + "            <EXPRESSION>"
                                        + "                <FIELDNAME>ARTWORKDESCRIPTION</FIELDNAME>"
                                        + "                <ALIAS>ARTWORKDESCRIPTION</ALIAS>"
                                        + "            </EXPRESSION>"
                                        + "        </SELECTLIST>"
                                        + "        <RELATIONSHIP NAME='ARTWORKJOB_ARTWORK'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>JOBID</FIELDNAME>"
                                        + "                    <ALIAS>JOBID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "        </RELATIONSHIP>"
                                        + "        <RELATIONSHIP NAME='SPREAD_ARTWORK'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>SPREADID</FIELDNAME>"
                                        + "                    <ALIAS>SPREADID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "            <RELATIONSHIP NAME='BOOK_SPREAD'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>BOOKID</FIELDNAME>"
                                        + "                        <ALIAS>BOOKID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "            </RELATIONSHIP>"
                                        + "         </RELATIONSHIP>"
                                        + "         <RELATIONSHIP NAME='ARTWORK_ARTWORKINFO'>"
                                        + "             "
                                        + "         </RELATIONSHIP>"
                                        + "         <RELATIONSHIP NAME='FORMAT_ARTWORK'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
	                                    +"		            <FIELDNAME>FORMATID</FIELDNAME>"
		                                +"		            <ALIAS>FORMATID</ALIAS>"
	                                    +"                 </EXPRESSION>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>FORMATTYPE</FIELDNAME>"
                                        + "                    <ALIAS>FORMATTYPE</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "        </RELATIONSHIP>"
                                        + "         <RELATIONSHIP NAME='ARTWORK_TEXTELEMENTVALUE'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>TEXTELEMENTVALUEID</FIELDNAME>"
                                        + "                    <ALIAS>TEXTELEMENTVALUEID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>TEXTELEMENTACTUALVALUE</FIELDNAME>"
                                        + "                    <ALIAS>TEXTELEMENTACTUALVALUE</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "            <RELATIONSHIP NAME='TEXTELEMENT_TEXTELEMENTVALUE'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>TEXTELEMENTID</FIELDNAME>"
                                        + "                        <ALIAS>TEXTELEMENTID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>TEXTTAGNAME</FIELDNAME>"
                                        + "                        <ALIAS>TEXTTAGNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>ISHIDDEN</FIELDNAME>"
                                        + "                        <ALIAS>ISHIDDEN</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                        + "                        <ALIAS>AUTOPOPULATE</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "            </RELATIONSHIP>"
                                        + "        </RELATIONSHIP>"
                                        + "        <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENT'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>"
                                        + "                    <ALIAS>GRAPHICELEMENTID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>"
                                        + "                    <ALIAS>GRAPHICTAGNAME</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>"
                                        + "                    <ALIAS>GRAPHICELEMENTNAME</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>ORIGINALFILE</FIELDNAME>"
                                        + "                    <ALIAS>ORIGINALFILE</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                        + "                    <ALIAS>AUTOPOPULATE</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "            <RELATIONSHIP NAME='GRAPHICELEMENT_REPLACEDFILE' HIERARCHY='BOTTOMUP'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICTAGNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>ORIGINALFILE</FIELDNAME>"
                                        + "                        <ALIAS>ORIGINALFILE</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                        + "                        <ALIAS>AUTOPOPULATE</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "            </RELATIONSHIP>"
                                        + "        </RELATIONSHIP>"
                                        + "        <RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENTVALUEINFO'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>GRAPHICELEMENTVALUEID</FIELDNAME>"
                                        + "                    <ALIAS>GRAPHICELEMENTVALUEID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "           <FILTERLIST>"
                                        + "                <FILTER>"
                                        + "                    <EXPRESSION>NOIMAGE</EXPRESSION>"
                                        + "                    <OPERATOR>EQUALTO</OPERATOR>"
                                        + "                    <EXPRESSIONVALUE>1</EXPRESSIONVALUE>"
                                        + "                    <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                        + "                </FILTER>"
                                        + "            </FILTERLIST>"
                                        + "            <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICTAGNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                        + "                        <ALIAS>AUTOPOPULATE</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST> "
                                        + "            </RELATIONSHIP>"
                                        + "        </RELATIONSHIP>"
                                        + "        <RELATIONSHIP NAME='ARTWORK_DIGITALASSET'>"
                                        + "            <SELECTLIST>"
                                        + "                <EXPRESSION>"
                                        + "                    <FIELDNAME>DIGITALASSETID</FIELDNAME>"
                                        + "                    <ALIAS>DIGITALASSETID</ALIAS>"
                                        + "                </EXPRESSION>"
                                        + "            </SELECTLIST>"
                                        + "            <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'>"
                                        + "                <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>"
                                        + "                    <FILTERLIST>"
                                        + "                        <FILTER>"
                                        + "                            <EXPRESSION>RENDITIONTYPE</EXPRESSION>"
                                        + "                            <OPERATOR>EQUALTO</OPERATOR>"
                                        + "                            <EXPRESSIONVALUE>ORIGINAL</EXPRESSIONVALUE>"
                                        + "                            <FILTERID>1</FILTERID>"
                                        + "                            <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                        + "                        </FILTER>"
                                        + "                    </FILTERLIST>"
                                        + "                    <SELECTLIST>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>ACTUALFILE</FIELDNAME>"
                                        + "                            <ALIAS>ACTUALFILE</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>RENDITIONTYPE</FIELDNAME>"
                                        + "                            <ALIAS>RENDITIONTYPE</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                    </SELECTLIST>"
                                        + "                </RELATIONSHIP>"
                                        + "            </RELATIONSHIP>"
                                        + "             <!--<RELATIONSHIP NAME='GRAPHICELEMENT_DIGITALASSET'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICTAGNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTNAME</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>ORIGINALFILE</FIELDNAME>"
                                        + "                        <ALIAS>ORIGINALFILE</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "            </RELATIONSHIP>-->"
                                        + "            <RELATIONSHIP NAME='GRAPHICELEMENTVALUEINFO_DIGITALASSET'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>GRAPHICELEMENTVALUEID</FIELDNAME>"
                                        + "                        <ALIAS>GRAPHICELEMENTVALUEID</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>DIMENSIONS</FIELDNAME>"
                                        + "                        <ALIAS>DIMENSIONS</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "               <FILTERLIST>"
                                        + "                    <FILTER>"
                                        + "                        <EXPRESSION>ARTWORKID</EXPRESSION>"
                                        + "                         <OPERATOR>EQUALTO</OPERATOR>"
                                        + "                        <EXPRESSIONVALUE>" + ArtworkID + "</EXPRESSIONVALUE>"
                                        + "                        <FILTERID>1</FILTERID>"
                                        + "                        <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                        + "                        <RELATIONSHIPNAME>ARTWORK_GRAPHICELEMENTVALUEINFO</RELATIONSHIPNAME>"
                                        + "                    </FILTER>"
                                        + "                </FILTERLIST>"
                                        + "                <RELATIONSHIP NAME='GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO'>"
                                        + "                    <SELECTLIST>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>"
                                        + "                            <ALIAS>GRAPHICELEMENTID</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>"
                                        + "                            <ALIAS>GRAPHICTAGNAME</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>GRAPHICELEMENTNAME</FIELDNAME>"
                                        + "                            <ALIAS>GRAPHICELEMENTNAME</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>ORIGINALFILE</FIELDNAME>"
                                        + "                            <ALIAS>ORIGINALFILE</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                        + "                            <ALIAS>AUTOPOPULATE</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                    </SELECTLIST> "
                                        + "                </RELATIONSHIP>"
                                        + "            </RELATIONSHIP>"
                                        + "        </RELATIONSHIP>"
                                        + " </TARGETENTITY>"
                                        + "</SEARCH>");


                obj_OMInterface = new OMInterface(UserID, Language, TenantName);
                returnResult = obj_OMInterface.GetHierarchialData(strBldr_ValuesRespone.ToString(), ref InputXml);
                
                if (returnResult == null)
                {
                    Directory.CreateDirectory(ArtworkCachePath + "\\Input");

                    FormatID = ALCommon.GetInnerValue(ref InputXml, "<FORMATID>", "</FORMATID>");

                    bool isValid = ValidateFormatCache(FormatID);

                    if (!isValid)
                    {
                        PrepareFormatCache(FormatID);
                    }

                    xpathDoc_tempDoc = new XPathDocument(new StringReader(InputXml));
                    XPathNavigator_Root = xpathDoc_tempDoc.CreateNavigator();



                    strBldr_InputXml = new StringBuilder(16);

                    strBldr_InputXml.Append("<ARTWORK>");

                    artworkName = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORKNAME").OuterXml;
                    artworkDescription = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORKDESCRIPTION").OuterXml;

                    strBldr_InputXml.AppendFormat("<ARTWORKID>{0}</ARTWORKID>{1}{2}", ArtworkID, artworkName, artworkDescription);

                    XPathNavigator xpNavBatchID = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORKJOB_ARTWORK/ARTWORKJOB/JOBID");
                    if (xpNavBatchID != null)
                    {
                        strBldr_InputXml.AppendFormat("<BATCHJOBID>{0}</BATCHJOBID>", xpNavBatchID.InnerXml);
                    }

                    XPathNavigator xpNavBookID = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/SPREAD_ARTWORK/SPREAD/BOOK_SPREAD/BOOK/BOOKID");
                    if (xpNavBookID != null)
                    {
                        strBldr_InputXml.AppendFormat("<BOOKID>{0}</BOOKID>", xpNavBookID.Value);
                    }

                    xPathNavigator_ArtworkInfo = XPathNavigator_Root.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK/ARTWORK_ARTWORKINFO");
                    if (xPathNavigator_ArtworkInfo != null)
                    {
                        strBldr_InputXml.Append(xPathNavigator_ArtworkInfo.OuterXml);
                    }

                    xPathNodeItrArtwork_Text = XPathNavigator_Root.Select("ARTWORKCOLLECTION/ARTWORK/ARTWORK_TEXTELEMENTVALUE/TEXTELEMENTVALUE");
                    if (xPathNodeItrArtwork_Text.Count > 0)
                    {
                        strBldr_TextValues.Append("(");
                        strBldr_InputXml.Append("<ARTWORKVALUES><TEXTTAGS>");
                        while (xPathNodeItrArtwork_Text.MoveNext())
                        {
                            XPathNavigator_Artwork = xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT");
                            if (XPathNavigator_Artwork != null)
                            {
                                String_ArtworkTextValues = XPathNavigator_Artwork.SelectSingleNode("TEXTTAGNAME").Value;
                                ALSpecialCharHandling.EncodeSpecialCharacters(ref String_ArtworkTextValues);
                                strBldr_InputXml.AppendFormat(@"<TAG NAME='{0}' ID='{1}' ISHIDDEN='{3}' AUTOPOPULATE='{4}'>
                                                        <VALUE>{2}</VALUE>
                                                      </TAG>",
                                String_ArtworkTextValues,
                                xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT/TEXTELEMENTID").InnerXml,
                                xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTELEMENTACTUALVALUE").InnerXml,
                                xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT/ISHIDDEN").InnerXml,
                                xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT/AUTOPOPULATE").InnerXml
                                );
                                strBldr_TextValues.Append(xPathNodeItrArtwork_Text.Current.SelectSingleNode("TEXTELEMENT_TEXTELEMENTVALUE/TEXTELEMENT/TEXTELEMENTID").InnerXml);

                                if (TotalTextValues < xPathNodeItrArtwork_Text.Count - 1)
                                {
                                    strBldr_TextValues.Append(",");
                                }
                                TotalTextValues++;
                            }
                        }
                        strBldr_TextValues.Append(")");
                        strBldr_InputXml.Append("</TEXTTAGS>");
                    }

                    xPathNodeItrArtwork_Graphics = XPathNavigator_Root.Select("ARTWORKCOLLECTION/ARTWORK/ARTWORK_GRAPHICELEMENT/GRAPHICELEMENT");
                    if (xPathNodeItrArtwork_Graphics.Count > 0)
                    {
                        strBldr_GraphicValues.Append("(");
                        if (strBldr_InputXml.ToString().Contains("<ARTWORKVALUES>"))
                        {
                            strBldr_InputXml.Append("<GRAPHICTAGS>");
                        }
                        else
                        {
                            strBldr_InputXml.Append("<ARTWORKVALUES><GRAPHICTAGS>");
                        }

                        while (xPathNodeItrArtwork_Graphics.MoveNext())
                        {
                            XPathNavigator_Artwork = xPathNodeItrArtwork_Graphics.Current.SelectSingleNode("GRAPHICELEMENT_REPLACEDFILE/GRAPHICELEMENT");
                            if (XPathNavigator_Artwork != null)
                            {
                                if (XPathNavigator_Artwork.SelectSingleNode("GRAPHICELEMENTID") != null)
                                {
                                    String_GE_ID = XPathNavigator_Artwork.SelectSingleNode("GRAPHICELEMENTID").Value;
                                    strBldr_GraphicValues.Append(String_GE_ID);
                                }
                                String_ArtworkTextValues = xPathNodeItrArtwork_Graphics.Current.SelectSingleNode("GRAPHICTAGNAME").InnerXml;

                                if (String_ArtworkTextValues != "NOPHOTO")
                                {
                                    xPathNavigatorArtwork_Current = xPathNodeItrArtwork_Graphics.Current.SelectSingleNode("FILESYSTEM");
                                    if (xPathNavigatorArtwork_Current != null)
                                    {
                                        String_FormatFilePath = xPathNavigatorArtwork_Current.OuterXml;

                                        ALFile obj_ALFile_Object = new ALFile(UserID, Language, TenantName);
                                        string folderPath = String_FormatFilePath.Substring((String_FormatFilePath.LastIndexOf("<OBJECTID>")), (String_FormatFilePath.IndexOf("</OBJECTID>") - String_FormatFilePath.IndexOf("<OBJECTID>")));

                                        folderPath = folderPath.Replace("<OBJECTID>", "");

                                        String_FormatFilePath = String_FormatFilePath.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");


                                        String_FormatFilePath = "<FILESYSTEM ObjectID=\"" + folderPath + "\">" + String_FormatFilePath + "</FILESYSTEM>";
                                        returnResult = obj_ALFile_Object.GetFile(ref String_FormatFilePath);

                                        if (returnResult != null)
                                        {
                                            this.objErrorCommon.AppendError("APENGINE_APCACHE_ARTWORKCACHEFOREDITMODE_GETGEFILE_FAILED", this.GetType().ToString(), "ArtworkCacheForEditMode", null, returnResult);
                                            returnResult = objErrorCommon.ErrorCollectionXML;
                                        }
                                        else
                                        {
                                            processedFilePath = ALCommon.GetInnerValue(ref String_FormatFilePath, "<PATH>", "</PATH>");
                                            processedFilePath = ALSpecialCharHandling.DecodeSpecialCharacters(processedFilePath);

                                            processedFileName = Guid.NewGuid().ToString() + System.IO.Path.GetExtension(processedFilePath);

                                            if (processedFilePath != null)
                                            {
                                                File.Copy(processedFilePath, ArtworkCachePath + "\\Input\\" + processedFileName, true);
                                            }

                                            if (File.Exists(ArtworkCachePath + "\\Input\\" + processedFileName))
                                            {
                                                #region UPLOAD
                                                String_GraphicFIleName = XPathNavigator_Artwork.SelectSingleNode("GRAPHICTAGNAME").Value;
                                                ALSpecialCharHandling.EncodeSpecialCharacters(ref String_GraphicFIleName);
                                                strBldr_InputXml.AppendFormat("<TAG NAME=\"{0}\" ID='{1}' VALUETYPE='UPLOAD'"
                                                                            + " STATUS='DONE' AUTOPOPULATE='{3}'>{2}</TAG>",
                                                        String_GraphicFIleName,
                                                        String_GE_ID,
                                                        ArtworkCachePath + "\\Input\\" + processedFileName,
                                                        XPathNavigator_Artwork.SelectSingleNode("AUTOPOPULATE").Value);
                                                #endregion
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    String_GraphicFIleName = XPathNavigator_Artwork.SelectSingleNode("GRAPHICTAGNAME").Value;
                                    ALSpecialCharHandling.EncodeSpecialCharacters(ref String_GraphicFIleName);

                                    #region NOIMAGE
                                    strBldr_InputXml.AppendFormat("<TAG NAME='{0}' ID='{1}' VALUETYPE='NOIMAGE'"
                                                                 + " STATUS='DONE' AUTOPOPULATE='{2}'></TAG>",
                                                                String_GraphicFIleName,
                                                                String_GE_ID,
                                                                XPathNavigator_Artwork.SelectSingleNode("AUTOPOPULATE").Value);
                                    #endregion
                                }
                                if (TotalGraphicValues < xPathNodeItrArtwork_Graphics.Count - 1)
                                {
                                    strBldr_GraphicValues.Append(",");
                                }
                                TotalGraphicValues++;
                            }
                        }
                    }

                    xPathNodeItrArtwork_Graphics = XPathNavigator_Root.Select("ARTWORKCOLLECTION/ARTWORK/ARTWORK_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENTVALUE");
                    if (xPathNodeItrArtwork_Graphics.Count > 0)
                    {
                        if (TotalGraphicValues == 0)
                        {
                            strBldr_GraphicValues.Append("(");
                            if (strBldr_InputXml.ToString().Contains("<ARTWORKVALUES>"))
                            {
                                strBldr_InputXml.Append("<GRAPHICTAGS>");
                            }
                            else
                            {
                                strBldr_InputXml.Append("<ARTWORKVALUES><GRAPHICTAGS>");
                            }
                        }

                        while (xPathNodeItrArtwork_Graphics.MoveNext())
                        {
                            XPathNavigator_Artwork = xPathNodeItrArtwork_Graphics.Current.SelectSingleNode("GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT");
                            if (XPathNavigator_Artwork != null)
                            {
                                if (XPathNavigator_Artwork.SelectSingleNode("GRAPHICELEMENTID") != null)
                                {
                                    String_GE_ID = XPathNavigator_Artwork.SelectSingleNode("GRAPHICELEMENTID").Value;
                                    if (TotalGraphicValues > 0)
                                    {
                                        strBldr_GraphicValues.Append("," + String_GE_ID);
                                    }
                                    else
                                    {
                                        strBldr_GraphicValues.Append(String_GE_ID);
                                    }
                                }

                                String_GraphicFIleName = XPathNavigator_Artwork.SelectSingleNode("GRAPHICTAGNAME").Value;
                                ALSpecialCharHandling.EncodeSpecialCharacters(ref String_GraphicFIleName);



                                #region NOIMAGE
                                strBldr_InputXml.AppendFormat("<TAG NAME='{0}' ID='{1}' VALUETYPE='NOIMAGE'"
                                                             + " STATUS='DONE' AUTOPOPULATE='{2}'></TAG>",
                                                            String_GraphicFIleName,
                                                            String_GE_ID,
                                                            XPathNavigator_Artwork.SelectSingleNode("AUTOPOPULATE").Value);
                                #endregion

                                TotalGraphicValues++;
                            }
                        }
                    }

                    xPathNodeItrArtwork_GraphicAssets = XPathNavigator_Root.Select("ARTWORKCOLLECTION/ARTWORK/ARTWORK_DIGITALASSET/DIGITALASSET");

                    if (xPathNodeItrArtwork_GraphicAssets.Count > 0)
                    {
                        if (TotalGraphicValues == 0)
                        {
                            strBldr_GraphicValues.Append("(");

                            if (strBldr_InputXml.ToString().Contains("<ARTWORKVALUES>"))
                            {
                                strBldr_InputXml.Append("<GRAPHICTAGS>");
                            }
                            else
                            {
                                strBldr_InputXml.Append("<ARTWORKVALUES><GRAPHICTAGS>");
                            }
                        }

                        while (xPathNodeItrArtwork_GraphicAssets.MoveNext())
                        {
                            str_InputAssetID = xPathNodeItrArtwork_GraphicAssets.Current.SelectSingleNode("DIGITALASSETID").Value;
                            xPathNodeItrAsset_GraphicElements = xPathNodeItrArtwork_GraphicAssets.Current.Select("GRAPHICELEMENTVALUEINFO_DIGITALASSET/GRAPHICELEMENTVALUE/GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO/GRAPHICELEMENT");

                            while (xPathNodeItrAsset_GraphicElements.MoveNext())
                            {
                                strBldr_FileExtractionInfo.Remove(0, strBldr_FileExtractionInfo.Length);

                                XPathNavigator_Artwork = xPathNodeItrAsset_GraphicElements.Current;

                                if (XPathNavigator_Artwork != null)
                                {
                                    if (XPathNavigator_Artwork.SelectSingleNode("GRAPHICELEMENTID") != null)
                                    {
                                        String_GE_ID = XPathNavigator_Artwork.SelectSingleNode("GRAPHICELEMENTID").Value;
                                        if (TotalGraphicValues > 0)
                                        {
                                            strBldr_GraphicValues.Append("," + String_GE_ID);
                                        }
                                        else
                                        {
                                            strBldr_GraphicValues.Append(String_GE_ID);

                                        }
                                    }

                                    xPathNavigatorArtwork_Current = xPathNodeItrArtwork_GraphicAssets.Current.SelectSingleNode("DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE/text()='Original' or RENDITIONTYPE/text()='ORIGINAL']/FILESYSTEM");
                                    if (xPathNavigatorArtwork_Current != null)
                                    {
                                        String_FormatFilePath = xPathNavigatorArtwork_Current.OuterXml;

                                        ALFile obj_ALFile_Object = new ALFile(UserID, Language, TenantName);
                                        string folderPath = String_FormatFilePath.Substring((String_FormatFilePath.LastIndexOf("<OBJECTID>")), (String_FormatFilePath.IndexOf("</OBJECTID>") - String_FormatFilePath.IndexOf("<OBJECTID>")));

                                        folderPath = folderPath.Replace("<OBJECTID>", "");

                                        String_FormatFilePath = String_FormatFilePath.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");


                                        String_FormatFilePath = "<FILESYSTEM ObjectID=\"" + folderPath + "\">" + String_FormatFilePath + "</FILESYSTEM>";
                                        returnResult = obj_ALFile_Object.GetFile(ref String_FormatFilePath);

                                        if (returnResult != null)
                                        {
                                            this.objErrorCommon.AppendError("APENGINE_APCACHE_ARTWORKCACHEFOREDITMODE_GETDAFILE_FAILED", this.GetType().ToString(), "ArtworkCacheForEditMode", null, returnResult);
                                            returnResult = objErrorCommon.ErrorCollectionXML;
                                        }
                                        else
                                        {
                                            String_GraphicFIleName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref String_FormatFilePath, "<DISPLAYNAME>", "</DISPLAYNAME>"));

                                            if(string.IsNullOrEmpty(String_GraphicFIleName))
                                            {
                                                String_GraphicFIleName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref String_FormatFilePath, "<NAME>", "</NAME>"));
                                            }

                                            String_GraphicFIleName = str_InputAssetID + String_GraphicFIleName.Substring(String_GraphicFIleName.LastIndexOf('.'));

                                            processedFilePath = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref String_FormatFilePath, "<PATH>", "</PATH>"));

                                            if (processedFilePath != null)
                                            {
                                                string temp_path = processedFilePath;
                                                string str_FileExtention = String_GraphicFIleName.Substring(String_GraphicFIleName.LastIndexOf(".") + 1);

                                                str_FilePresentOn = ALCommon.GetInnerValue(ref String_FormatFilePath, "<ONMEDIASERVER>", "</ONMEDIASERVER>");

                                                if (string.Compare(str_FilePresentOn, "FALSE", true) == 0)
                                                    str_FilePresentOn = "SERVICES";
                                                else
                                                    str_FilePresentOn = "MEDIASERVER";

                                                XPathNavigator xpNav_Dimensions = xPathNodeItrArtwork_GraphicAssets.Current.SelectSingleNode("GRAPHICELEMENTVALUEINFO_DIGITALASSET/GRAPHICELEMENTVALUE/DIMENSIONS");
                                                if (xpNav_Dimensions != null && !string.IsNullOrEmpty(xpNav_Dimensions.InnerXml))
                                                {
                                                    returnResult = processFile(ref temp_path, xpNav_Dimensions.Value, str_FileExtention, str_FilePresentOn);

                                                    if (string.IsNullOrEmpty(returnResult))
                                                    {
                                                        if (ALCommon.IsMediaServerActivated(TenantName) && !IsMediaServerAndServicesTogether())
                                                        {
                                                            strBldr_FileExtractionInfo.AppendFormat(@"<FILECOLLECTION>
                                                                                                <FILE>
                                                                                                    <SOURCEPATH>{0}</SOURCEPATH>
                                                                                                    <DESTINATIONPATH>{1}\\Input\\{3}_{2}</DESTINATIONPATH>
                                                                                                </FILE>
                                                                                            </FILECOLLECTION>",
                                                                                             ALCommon.TrimAndReplaceSpecialChars(temp_path),
                                                                                             ArtworkCachePath,
                                                                                             ALCommon.TrimAndReplaceSpecialChars(String_GraphicFIleName),
                                                                                             String_GE_ID);
                                                            String str_Response = strBldr_FileExtractionInfo.ToString();
                                                            returnResult = objFileTransferInfrastructure.GetFile(ref str_Response);
                                                        }
                                                        else
                                                        {
                                                            File.Copy(temp_path, ArtworkCachePath + "\\Input\\" + String_GE_ID + "_" + String_GraphicFIleName, true);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (ALCommon.IsMediaServerActivated(TenantName) && string.Compare(str_FilePresentOn, "MEDIASERVER", true) == 0 && !IsMediaServerAndServicesTogether())
                                                    {
                                                        strBldr_FileExtractionInfo.AppendFormat(@"<FILECOLLECTION>
                                                                                                <FILE>
                                                                                                    <SOURCEPATH>{0}</SOURCEPATH>
                                                                                                    <DESTINATIONPATH>{1}\\Input\\{3}_{2}</DESTINATIONPATH>
                                                                                                </FILE></FILECOLLECTION>",
                                                                                             ALCommon.TrimAndReplaceSpecialChars(processedFilePath),
                                                                                             ArtworkCachePath,
                                                                                             ALCommon.TrimAndReplaceSpecialChars(String_GraphicFIleName),
                                                                                             String_GE_ID);
                                                        String str_Response = strBldr_FileExtractionInfo.ToString();
                                                        returnResult = objFileTransferInfrastructure.GetFile(ref str_Response);
                                                    }
                                                    else
                                                    {
                                                        processedFilePath = ALSpecialCharHandling.DecodeSpecialCharacters(processedFilePath);
                                                        String_GraphicFIleName = ALSpecialCharHandling.DecodeSpecialCharacters(String_GraphicFIleName);

                                                        File.Copy(processedFilePath, ArtworkCachePath + "\\Input\\" + String_GE_ID + "_" + String_GraphicFIleName, true);   
                                                    }
                                                }
                                            }

                                            if (File.Exists(ArtworkCachePath + "\\Input\\" + String_GE_ID + "_" + String_GraphicFIleName))
                                            {
                                                #region ASSET
                                                String_ArtworkTextValues = XPathNavigator_Artwork.SelectSingleNode("GRAPHICTAGNAME").Value;
                                                ALSpecialCharHandling.EncodeSpecialCharacters(ref String_ArtworkTextValues);

                                                strBldr_InputXml.AppendFormat("<TAG NAME='{0}' ID='{1}' VALUETYPE='ASSET'"
                                                                            + " STATUS='DONE' AUTOPOPULATE='{3}'>{2}</TAG>",
                                                        String_ArtworkTextValues,
                                                        String_GE_ID,
                                                        ALSpecialCharHandling.TrimAndReplaceSpecialChars(ArtworkCachePath + "\\Input\\" + String_GE_ID + "_" + String_GraphicFIleName),
                                                        XPathNavigator_Artwork.SelectSingleNode("AUTOPOPULATE").Value);
                                                #endregion
                                            }
                                        }
                                    }

                                    TotalGraphicValues++;
                                }
                            }
                        }
                    }

                    if (strBldr_InputXml.ToString().Contains("<GRAPHICTAGS>"))
                    {
                        strBldr_InputXml.Append("</GRAPHICTAGS>");
                    }
                    if (TotalGraphicValues > 0)
                    {
                        strBldr_GraphicValues.Append(")");
                    }

                    if (strBldr_InputXml.ToString().Contains("<ARTWORKVALUES>"))
                    {
                        strBldr_InputXml.Append("</ARTWORKVALUES>");
                    }
                    else
                    {
                        strBldr_InputXml.Append("<ARTWORKVALUES></ARTWORKVALUES>");
                    }

                    StringBuilder strBldr_TextElementFilter = new StringBuilder(16);
                    StringBuilder strBldr_GraphicElementFilter = new StringBuilder(16);

                    if (!string.IsNullOrEmpty(strBldr_TextValues.ToString()))
                    {
                        strBldr_TextElementFilter.AppendFormat("<FILTERLIST>" +
        "		                                            <FILTER>" +
        "			                                            <EXPRESSION>TEXTELEMENTID</EXPRESSION>" +
        "			                                            <OPERATOR>NOTIN</OPERATOR>" +
        "			                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>" +
        "			                                            <FILTERID>1</FILTERID>" +
        "			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>" +
        "		                                            </FILTER>" +
        "	                                            </FILTERLIST>", strBldr_TextValues.ToString());

                    }

                    if (TotalGraphicValues > 0)
                    {
                        strBldr_GraphicElementFilter.AppendFormat("<FILTERLIST>" +
        "		                                            <FILTER>" +
        "			                                            <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>" +
        "			                                            <OPERATOR>NOTIN</OPERATOR>" +
        "			                                            <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>" +
        "			                                            <FILTERID>1</FILTERID>" +
        "			                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>" +
        "		                                            </FILTER>" +
        "	                                            </FILTERLIST>", strBldr_GraphicValues.ToString());
                    }

                    strBldr_FinalRespone = new StringBuilder(16);
                    strBldr_FinalRespone.Append("<SEARCH>"
                                            + "<TARGETOBJECT>FORMAT</TARGETOBJECT>"
                                            + "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>"
                                            + "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>"
                                            + "<TARGETENTITY>"
                                            + "	        <PRIVILEGENAME>READ</PRIVILEGENAME>"
                                            + "        <FILTERLIST>"
		                                    +"		        <FILTER>"
			                                +"			        <EXPRESSION>FORMATID</EXPRESSION>"
			                                +"			        <OPERATOR>EQUALTO</OPERATOR>"
			                                +"			        <EXPRESSIONVALUE>" + FormatID + "</EXPRESSIONVALUE>"
			                                +"			        <FILTERID>1</FILTERID>"
			                                +"			        <ISCASESENSITIVE>False</ISCASESENSITIVE>"
		                                    +"		        </FILTER>"
	                                        +"	       </FILTERLIST>"                                                
                                            + "        <SELECTLIST>"
		                                    +"		        <EXPRESSION>"
			                                +"			        <FIELDNAME>FORMATID</FIELDNAME>"
			                                +"			        <ALIAS>FORMATID</ALIAS>"
		                                    +"		        </EXPRESSION>"
                                            + "		        <EXPRESSION>"
			                                +"			        <FIELDNAME>ORIGINALFILE</FIELDNAME>"
			                                +"			        <ALIAS>ORIGINALFILE</ALIAS>"
		                                    +"		        </EXPRESSION>"		
	                                        +"	        </SELECTLIST>"                                                
                                            + "        <RELATIONSHIP NAME='FORMAT_TEXTELEMENT'>"
                                            + "            <SELECTLIST>"
                                            + "                <EXPRESSION>"
                                            + "                    <FIELDNAME>TEXTELEMENTID</FIELDNAME>"
                                            + "                    <ALIAS>TEXTELEMENTID</ALIAS>"
                                            + "                </EXPRESSION>"
                                            + "                <EXPRESSION>"
                                            + "                    <FIELDNAME>TEXTTAGNAME</FIELDNAME>"
                                            + "                    <ALIAS>TEXTTAGNAME</ALIAS>"
                                            + "                </EXPRESSION>"
                                            + "                <EXPRESSION>"
                                            + "                    <FIELDNAME>ISHIDDEN</FIELDNAME>"
                                            + "                    <ALIAS>ISHIDDEN</ALIAS>"
                                            + "                </EXPRESSION>"
                                            + "                <EXPRESSION>"
                                            + "                    <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                            + "                    <ALIAS>AUTOPOPULATE</ALIAS>"
                                            + "                </EXPRESSION>"
                                            + "            </SELECTLIST>" + strBldr_TextElementFilter.ToString()
                                            + "        </RELATIONSHIP>"
                                            + "        <RELATIONSHIP NAME='FORMAT_GRAPHICELEMENT'>"
                                            + "            <SELECTLIST>"
                                            + "                <EXPRESSION>"
		                                    +"	                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>"
		                                    +"	                        <ALIAS>GRAPHICELEMENTID</ALIAS>"
                                            + "                </EXPRESSION>"
                                            + "                <EXPRESSION>"
		                                    +"	                        <FIELDNAME>GRAPHICTAGNAME</FIELDNAME>"
		                                    +"	                        <ALIAS>GRAPHICTAGNAME</ALIAS>"
                                            + "                </EXPRESSION>"                                            
                                            + "                <EXPRESSION>"
		                                    +"	                        <FIELDNAME>ORIGINALFILE</FIELDNAME>"
		                                    +"	                        <ALIAS>ORIGINALFILE</ALIAS>"
                                            + "                </EXPRESSION>"
                                            + "                <EXPRESSION>"
                                            + "                    <FIELDNAME>AUTOPOPULATE</FIELDNAME>"
                                            + "                    <ALIAS>AUTOPOPULATE</ALIAS>"
                                            + "                </EXPRESSION>"
                                            + "            </SELECTLIST>" + strBldr_GraphicElementFilter.ToString()
                                            + "         </RELATIONSHIP>"
                                            + "     </TARGETENTITY>"
                                            + "</SEARCH>");
                    obj_OMInterface = new OMInterface(UserID, Language, TenantName);
                    returnResult = obj_OMInterface.GetHierarchialData(strBldr_FinalRespone.ToString(), ref String_FormatDetailsXml);
                    if (returnResult == null)
                    {
                        xpathDoc_FormatCacheDoc = new XPathDocument(new StringReader(String_FormatDetailsXml));
                        xPathNavigatorFormat_Root = xpathDoc_FormatCacheDoc.CreateNavigator();

                        string folderPath = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);

                        if (xPathNavigatorFormat_Root != null)
                        {
                            XPathNavigator_Format = xPathNavigatorFormat_Root.SelectSingleNode("FORMATCOLLECTION/FORMAT/FILESYSTEM/FILE[FIELDNAME/text()="
                                                                                            + "'ORIGINALFILE']");

                            if (XPathNavigator_Format != null)
                            {
                                String_FormatFileName = XPathNavigator_Format.SelectSingleNode("DISPLAYNAME").Value;

                                if (File.Exists(folderPath + "\\Original\\" + String_FormatFileName))
                                {
                                    File.Copy(folderPath + "\\Original\\" + String_FormatFileName, ArtworkCachePath + "\\Input\\" + String_FormatFileName, true);
                                }
                                if (File.Exists(ArtworkCachePath + "\\Input\\" + String_FormatFileName))
                                {
                                    strBldr_InputXml.AppendFormat("<ORIGINALFILEPATH>{0}</ORIGINALFILEPATH>",
                                    ArtworkCachePath + "\\Input\\" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(String_FormatFileName));
                                }
                            }



                            xPathNodeItrFormat_Graphics = xPathNavigatorFormat_Root.Select("FORMATCOLLECTION/FORMAT/FORMAT_TEXTELEMENT/TEXTELEMENT");

                            if (xPathNodeItrFormat_Graphics.Count > 0)
                            {
                                strBldr_FormatCacheData = new StringBuilder(16);
                                while (xPathNodeItrFormat_Graphics.MoveNext())
                                {
                                    string String_LockValue = xPathNodeItrFormat_Graphics.Current.SelectSingleNode("ISHIDDEN").Value;
                                    String_GraphicFIleName = xPathNodeItrFormat_Graphics.Current.SelectSingleNode("TEXTTAGNAME").Value;
                                    ALSpecialCharHandling.EncodeSpecialCharacters(ref String_GraphicFIleName);
                                    strBldr_FormatCacheData.AppendFormat("<TAG NAME='{0}' ID='{1}' ISHIDDEN='{2}' AUTOPOPULATE='{3}'><VALUE></VALUE></TAG>",
                                     String_GraphicFIleName,
                                    xPathNodeItrFormat_Graphics.Current.SelectSingleNode("TEXTELEMENTID").InnerXml, String_LockValue,
                                    xPathNodeItrFormat_Graphics.Current.SelectSingleNode("AUTOPOPULATE").Value);
                                }
                                if (strBldr_InputXml.ToString().Contains("</TEXTTAGS>"))
                                {
                                    strBldr_InputXml = strBldr_InputXml.Insert(strBldr_InputXml.ToString().IndexOf("</TEXTTAGS>"), strBldr_FormatCacheData.ToString());
                                }
                                else
                                {
                                    strBldr_InputXml = strBldr_InputXml.Insert(strBldr_InputXml.ToString().IndexOf("</ARTWORKVALUES>"), "<TEXTTAGS>" + strBldr_FormatCacheData.ToString() + "</TEXTTAGS>");
                                }
                            }


                            xPathNodeItrFormat_Graphics = xPathNavigatorFormat_Root.Select("FORMATCOLLECTION/FORMAT/FORMAT_GRAPHICELEMENT/GRAPHICELEMENT");

                            if (xPathNodeItrFormat_Graphics.Count > 0)
                            {
                                String_GraphicElementFilePath = null;
                                strBldr_FormatCacheData = new StringBuilder(16);
                                while (xPathNodeItrFormat_Graphics.MoveNext())
                                {
                                    String_GE_ID = xPathNodeItrFormat_Graphics.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                                    XPathNavigator_Format = xPathNodeItrFormat_Graphics.Current.SelectSingleNode("FILESYSTEM/FILE");
                                    if (XPathNavigator_Format != null)
                                    {
                                        String_GraphicFIleName = XPathNavigator_Format.SelectSingleNode("DISPLAYNAME").Value;

                                        String_GraphicElementFilePath = ArtworkProducerCache.GetGraphicElementOriginalFilePath(TenantName, FormatID, String_GE_ID);

                                        if (File.Exists(String_GraphicElementFilePath))
                                        {
                                            File.Copy(String_GraphicElementFilePath, ArtworkCachePath + "\\Input\\" + String_GraphicFIleName, true);
                                        }


                                        if (File.Exists(ArtworkCachePath + "\\Input\\" + String_GraphicFIleName))
                                        {
                                            #region DEFAULT
                                            String_ArtworkTextValues = xPathNodeItrFormat_Graphics.Current.SelectSingleNode("GRAPHICTAGNAME").Value;
                                            ALSpecialCharHandling.EncodeSpecialCharacters(ref String_ArtworkTextValues);

                                            strBldr_FormatCacheData.AppendFormat("<TAG NAME='{0}' ID='{1}' VALUETYPE='DEFAULT'"
                                                                           + " STATUS='DONE' AUTOPOPULATE='{3}'>{2}</TAG>",
                                                String_ArtworkTextValues,
                                                String_GE_ID,
                                                ArtworkCachePath + "\\Input\\" +
                                                ALSpecialCharHandling.TrimAndReplaceSpecialChars(String_GraphicFIleName),
                                                xPathNodeItrFormat_Graphics.Current.SelectSingleNode("AUTOPOPULATE").Value);
                                            #endregion
                                        }
                                    }
                                }

                                if (strBldr_InputXml.ToString().Contains("</GRAPHICTAGS>"))
                                {
                                    strBldr_InputXml = strBldr_InputXml.Insert(strBldr_InputXml.ToString().IndexOf("</GRAPHICTAGS>"), strBldr_FormatCacheData.ToString());
                                }
                                else
                                {
                                    strBldr_InputXml = strBldr_InputXml.Insert(strBldr_InputXml.ToString().IndexOf("</ARTWORKVALUES>"), "<GRAPHICTAGS>" + strBldr_FormatCacheData.ToString() + "</GRAPHICTAGS>");
                                }
                            }
                            // Copy the Format Cache FormatInfo.xml to the Input folder.
                            if (File.Exists(folderPath + "\\FormatInfo.xml"))
                            {
                                File.Copy(folderPath + "\\FormatInfo.xml", ArtworkCachePath + "\\Input\\FormatInfo.xml", true);
                            }

                            // Copy all binder files from the Format Cache Folder to the Input folder
                            if (Directory.Exists(folderPath + "\\AdditionalFiles"))
                            {
                                string[] files = Directory.GetFiles(folderPath + "\\AdditionalFiles");

                                for (int i = 0; i < files.Length; i++)
                                {
                                    String_FormatFileName = files[i].Substring(files[i].LastIndexOf("\\") + 1);
                                    File.Copy(files[i], ArtworkCachePath + "\\Input\\" + String_FormatFileName, true);
                                }
                            }
                        }
                    }

                    strBldr_InputXml.Append("</ARTWORK>");
                    if (!string.IsNullOrEmpty(strBldr_InputXml.ToString()))
                    {
                        File.WriteAllText(ArtworkCachePath + "\\Artwork.xml", strBldr_InputXml.ToString());
                    }
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_APCACHE_ARTWORKCACHEFOREDITMODE_GETARTWORKDETAILS_FAILED",
                                                              this.GetType().ToString(), "ArtworkCacheForEditMode", null, returnResult);
                    returnResult = objErrorCommon.ErrorCollectionXML;
                }
                return returnResult;
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_FORMATCACHE_ARTWORKCACHEFOREDITMODE_EXCEPTION", this.GetType().ToString(), "ArtworkCacheForEditMode", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
        }
        #endregion

        #region CleanUp ArtworkCache
        public string CleanUpArtwokCache()
        {
            string returnResult = null;
            string InputXml = null;

            StringBuilder strBldr_ArtworkID = null;

            XPathDocument xpathDoc_tempDoc = null;
            XPathNavigator XPathNavigator_Root = null;
            XPathNodeIterator xpathNodeIterator_Artwork = null;

            string ArtworkID = null;
            StringCollection objStringCollection_CurrentArtworkIDs = null;
            StringBuilder strBldr_ArtworkCacheFolderPath = null;
            string ArtworkCacheFolderPath = null;
            string[] ArtworkCacheDirectories = null;
            long l_OutIntValue = 0;
            string String_ArtworkIDList = "";
            string str_CurretFolderName = null;
            Welbeza.Framework.OMInterface objOMInterface = null;

            try
            {
                objErrorCommon = new ALErrorCommon();
                strBldr_ArtworkID = new StringBuilder(100);
                objOMInterface = new OMInterface(UserID, Language, TenantName);
                strBldr_ArtworkID.AppendFormat("<SEARCH>"
                                                + "<TARGETOBJECT>ARTWORK</TARGETOBJECT>"
                                                + "<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>"
                                                + "<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>"
                                                + "<SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>"
                                                + "<TARGETENTITY>"
                                                + "    <SELECTLIST>"
                                                + "      <EXPRESSION>"
                                                + "        <FIELDNAME>ARTWORKID</FIELDNAME>"
                                                + "        <ALIAS>ARTWORKID</ALIAS>"
                                                + "      </EXPRESSION>"
                                                + "    </SELECTLIST>"
                                                + " </TARGETENTITY>"
                                                + "</SEARCH>", UserID, TenantName, Language);
                        
                returnResult = objOMInterface.GetHierarchialData(strBldr_ArtworkID.ToString(), ref InputXml);

                if(returnResult == null)
                {
                    xpathDoc_tempDoc = new XPathDocument(new StringReader(InputXml));
                    XPathNavigator_Root = xpathDoc_tempDoc.CreateNavigator();
                    xpathNodeIterator_Artwork = XPathNavigator_Root.Select("ARTWORKCOLLECTION/ARTWORK/ARTWORKID");

                    if (xpathNodeIterator_Artwork.Count>0)
                    {
                        objStringCollection_CurrentArtworkIDs = new StringCollection();
                        strBldr_ArtworkCacheFolderPath = new StringBuilder(30);
                        while (xpathNodeIterator_Artwork.MoveNext())
                        {
                            ArtworkID = xpathNodeIterator_Artwork.Current.Value;

                            objStringCollection_CurrentArtworkIDs.Add(ArtworkID);
                        }


                        strBldr_ArtworkCacheFolderPath.AppendFormat("{0}{1}",
                            System.Configuration.ConfigurationManager.AppSettings["AP_ArtworkCachePath"], TenantName);

                        ArtworkCacheFolderPath = strBldr_ArtworkCacheFolderPath.ToString();

                        if (Directory.Exists(ArtworkCacheFolderPath))
                        {

                            ArtworkCacheDirectories = Directory.GetDirectories(ArtworkCacheFolderPath, "*", SearchOption.TopDirectoryOnly);

                            if (ArtworkCacheDirectories != null && ArtworkCacheDirectories.Length > 0)
                            {
                                foreach (string DirectoryPath in ArtworkCacheDirectories)
                                {


                                    str_CurretFolderName = DirectoryPath.Substring(DirectoryPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

                                    if (long.TryParse(str_CurretFolderName, out l_OutIntValue))
                                    {
                                        if (!objStringCollection_CurrentArtworkIDs.Contains(str_CurretFolderName))
                                        {
                                            String_ArtworkIDList = String_ArtworkIDList + str_CurretFolderName + ";";
                                        }
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(String_ArtworkIDList))
                            {
                                returnResult = DeleteArtworkCache(String_ArtworkIDList);

                                if (returnResult != null)
                                {
                                    objErrorCommon.AppendError("APENGINE_BOOK_CACHE_CLEANUP_FAILED", this.GetType().ToString(),
                                        "CleanUpArtwokCacheForBooks", null, returnResult);
                                    return returnResult;
                                }
                            }
                        }
                    }
                }
                else
                {
                    objErrorCommon.AppendError("APENGINE_BOOK_CACHE_CLEANUP_FAILED", this.GetType().ToString(),
                          "CleanUpArtwokCacheForBooks", null, returnResult);
                    return returnResult; 
                }
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_BOOK_CACHE_CLEANUP_FAILED", this.GetType().ToString(),
                          "CleanUpArtwokCacheForBooks", anException, null);
                return objErrorCommon.ErrorCollectionXML;
            }
            return null;
        }
        #endregion
        #region Handle_GetArtworkAsset
        private void GetArtworkAsset(string ArtworkID, string GEID, string GEValueInfoID, string DAID, bool Async)
        {
            List<string> objParams = new List<string>();
            objParams.Add(ArtworkID);
            objParams.Add(GEID);
            objParams.Add(DAID);
            objParams.Add(GEValueInfoID);
                
            OrgIdentity = WindowsIdentity.GetCurrent();
            if (Async)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(Handle_GetArtworkAsset), objParams);
            }
            else
            {
                Handle_GetArtworkAsset(objParams);
            }
        }

        private void Handle_GetArtworkAsset(Object data)
        {
            WindowsImpersonationContext ImpersonationContext = null;
            try
            {
                #region Impersonation
                Thread.CurrentPrincipal = new WindowsPrincipal(this.OrgIdentity);
                ImpersonationContext = this.OrgIdentity.Impersonate();
                #endregion

                string requestXml = null;
                string digitalAssetPath = null;
                string processFormat = null;
                bool isMediaServerActivated = false;
                List<string> objData = (List<string>)data;
                string paramArtworkID = objData[0];
                string paramGEID = objData[1];
                string paramDAID = objData[2];
                string paramGEValueInfoId = null;

                if (objData.Count == 4)
                {
                    paramGEValueInfoId = objData[3];
                }
                StringBuilder obj = null;
                obj = new StringBuilder(20);
                if (string.IsNullOrEmpty(paramGEValueInfoId))
                {
                    obj.AppendFormat("<FILTERLIST>"
                                                + "                    <FILTER>"
                                                + "                        <EXPRESSION>ARTWORKID</EXPRESSION>"
                                                + "                        <OPERATOR>EQUALTO</OPERATOR>"
                                                + "                        <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>"
                                                + "                        <FILTERID>1</FILTERID>"
                                                + "                        <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                                + "                        <RELATIONSHIPNAME>ARTWORK_GRAPHICELEMENTVALUEINFO</RELATIONSHIPNAME>"
                                                + "                    </FILTER>"
                                                + "                    <FILTER>"
                                                + "                        <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>"
                                                + "                        <OPERATOR>EQUALTO</OPERATOR>"
                                                + "                        <EXPRESSIONVALUE>{1}</EXPRESSIONVALUE>"
                                                + "                        <FILTERID>2</FILTERID>"
                                                + "                        <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                                + "                        <RELATIONSHIPNAME>GRAPHICELEMENT_GRAPHICELEMENTVALUEINFO</RELATIONSHIPNAME>"
                                                + "                    </FILTER>"
                                                + "                </FILTERLIST>", paramArtworkID, paramGEID);
                }
                else
                {
                    obj.AppendFormat("<FILTERLIST>"
                                                + "                <FILTER>"
                                                + "                    <EXPRESSION>GRAPHICELEMENTVALUEID</EXPRESSION>"
                                                + "                    <OPERATOR>EQUALTO</OPERATOR>"
                                                + "                    <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>"
                                                + "                    <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                                + "                </FILTER>"
                                                + "            </FILTERLIST>",paramGEValueInfoId);
                }
                StringBuilder objRequestXml = new StringBuilder();
                objRequestXml.AppendFormat("<SEARCH>"
                                        + "        <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>"
                                        + "        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>"
                                        + "        <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>"
                                        + "        <TARGETENTITY>"
                                        + "            <PRIVILEGENAME>READ</PRIVILEGENAME>"
                                        + "            <FILTERLIST>"
		                                +"                <FILTER>"
	                                    +"	                <EXPRESSION>DIGITALASSETID</EXPRESSION>"
	                                    +"	                <OPERATOR>EQUALTO</OPERATOR>"
	                                    +"	                <EXPRESSIONVALUE>{0}</EXPRESSIONVALUE>"
	                                    +"	                <FILTERID>1</FILTERID>"
	                                    +"	                <ISCASESENSITIVE>False</ISCASESENSITIVE>"
		                                +"                </FILTER>"
	                                    +"            </FILTERLIST>"
                                        + "            <SELECTLIST>"
		                                +"                <EXPRESSION>"
		                                +"                    <FIELDNAME>DIGITALASSETID</FIELDNAME>"
		                                +"                    <ALIAS>DIGITALASSETID</ALIAS>"
		                                +"                </EXPRESSION>"
	                                    +"            </SELECTLIST>"
                                        + "            <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'>"
                                        + "                <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>"
                                        + "                    <FILTERLIST>"
                                        + "                        <FILTER>"
                                        + "                            <EXPRESSION>RENDITIONTYPE</EXPRESSION>"
                                        + "                            <OPERATOR>EQUALTO</OPERATOR>"
                                        + "                            <EXPRESSIONVALUE>ORIGINAL</EXPRESSIONVALUE>"
                                        + "                            <FILTERID>1</FILTERID>"
                                        + "                            <ISCASESENSITIVE>False</ISCASESENSITIVE>"
                                        + "                        </FILTER>"
                                        + "                    </FILTERLIST>"
                                        + "                    <SELECTLIST>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>ACTUALFILE</FIELDNAME>"
                                        + "                            <ALIAS>ACTUALFILE</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                        <EXPRESSION>"
                                        + "                            <FIELDNAME>RENDITIONTYPE</FIELDNAME>"
                                        + "                            <ALIAS>RENDITIONTYPE</ALIAS>"
                                        + "                        </EXPRESSION>"
                                        + "                    </SELECTLIST>"
                                        + "                </RELATIONSHIP>"
                                        + "            </RELATIONSHIP>"
                                        + "            <RELATIONSHIP NAME='GRAPHICELEMENTVALUEINFO_DIGITALASSET'>"
                                        + "                <SELECTLIST>"
                                        + "                    <EXPRESSION>"
                                        + "                        <FIELDNAME>DIMENSIONS</FIELDNAME>"
                                        + "                        <ALIAS>DIMENSIONS</ALIAS>"
                                        + "                    </EXPRESSION>"
                                        + "                </SELECTLIST>"
                                        + "                {1}"
                                        + "            </RELATIONSHIP>"
                                        + "        </TARGETENTITY>"
                                        + "    </SEARCH>", paramDAID, obj.ToString());

                string response = null;
                Welbeza.Framework.OMInterface objOMInterface = null;
                objOMInterface = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                
                string String_returnXml = objOMInterface.GetHierarchialData(objRequestXml.ToString(), ref response);
                if (String_returnXml != null)
                {
                    return;
                }

                string fileNodes = ALCommon.GetInnerValue(ref response, "<FILE>", "</FILE>");
                fileNodes = "<FILE>" + fileNodes + "</FILE>";

                string folderPath = fileNodes.Substring((fileNodes.LastIndexOf("<OBJECTID>")), (fileNodes.IndexOf("</OBJECTID>") - fileNodes.IndexOf("<OBJECTID>")));

                folderPath = folderPath.Replace("<OBJECTID>", "");

                fileNodes = fileNodes.Replace("<FILE>", "<FILE FileRequired=\"Yes\">");

                
                fileNodes = "<FILESYSTEM ObjectID=\"" + folderPath + "\">" + fileNodes + "</FILESYSTEM>";
                String_returnXml = objOMInterface.GetFiles(ref fileNodes);

                if (String_returnXml != null)
                {
                    return;
                }

                string temp = GetFormatID(TenantName, paramArtworkID);

                string String_GraphicFilePath = GetGraphicElementOriginalFilePath(TenantName, temp, paramGEID);
                string temp_filename = Path.GetFileName(String_GraphicFilePath);
                digitalAssetPath = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref fileNodes, "<PATH>", "</PATH>"));

                isMediaServerActivated = ALCommon.IsMediaServerActivated(TenantName);
                if (isMediaServerActivated)
                {
                    string str_Temp = ALCommon.GetInnerValue(ref fileNodes, "<ONMEDIASERVER>", "</ONMEDIASERVER>");
                    if (string.Compare(str_Temp, "TRUE", true) == 0)
                        processFormat = "MEDIASERVER";
                    else
                        processFormat = "SERVICES";
                }
                else
                {
                    processFormat = "SERVICES";
                }
                string dynamicRenderingPath = digitalAssetPath.Substring(0, digitalAssetPath.LastIndexOf("\\"));

                string str_FileName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref fileNodes, "<DISPLAYNAME>", "</DISPLAYNAME>"));
                if (string.IsNullOrEmpty(str_FileName))
                {
                    str_FileName = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref fileNodes, "<NAME>", "</NAME>"));
                }
                str_FileName = paramDAID + str_FileName.Substring(str_FileName.LastIndexOf("."));

                ulong i = SessionID;
                Welbeza.FileTransferInfrastructure objFileTransferInfrastructure = new Welbeza.FileTransferInfrastructure(i.ToString(),
                                                                                    UserID.ToString(),
                                                                                    TenantName, Language);
                objFileTransferInfrastructure.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMEDIASERVERMTOMWS");

                StringBuilder obj_FileExtractionInfo = new StringBuilder(100);

                string String_Dimensions = ALSpecialCharHandling.DecodeSpecialCharacters(ALCommon.GetInnerValue(ref response, "<DIMENSIONS>", "</DIMENSIONS>"));

                if (!string.IsNullOrEmpty(String_Dimensions))
                {
                    string str_FileExtention = str_FileName.Substring(str_FileName.LastIndexOf(".") + 1);
                    // Render the required size image.
                    String_returnXml = processFile(ref digitalAssetPath, String_Dimensions, str_FileExtention, processFormat);

                    if (string.IsNullOrEmpty(String_returnXml))
                    {
                        if (isMediaServerActivated && !IsMediaServerAndServicesTogether())
                        {
                            obj_FileExtractionInfo.AppendFormat(@"<FILECOLLECTION>
                                                                    <FILE>                                                                                
                                                                        <SOURCEPATH>{0}</SOURCEPATH>
                                                                        <DESTINATIONPATH>{1}\\{3}_{2}</DESTINATIONPATH>
                                                                    </FILE>
                                                                    </FILECOLLECTION>",
                                              ALCommon.TrimAndReplaceSpecialChars(digitalAssetPath),
                                              dynamicRenderingPath,
                                              ALCommon.TrimAndReplaceSpecialChars(str_FileName),
                                              paramGEID);

                            requestXml = obj_FileExtractionInfo.ToString();
                            String_returnXml = objFileTransferInfrastructure.GetFile(ref requestXml);
                            if (string.IsNullOrEmpty(String_returnXml))
                            {
                                digitalAssetPath = dynamicRenderingPath + "\\" + paramGEID + "_" + str_FileName;
                            }
                        }
                        else
                        {
                            File.Copy(digitalAssetPath, dynamicRenderingPath + "\\" + paramGEID + "_" + str_FileName, true);
                            digitalAssetPath = dynamicRenderingPath + "\\" + paramGEID + "_" + str_FileName;
                        }
                    }
                }
                else
                {
                    if (ALCommon.IsMediaServerActivated(TenantName) && string.Compare(processFormat, "MEDIASERVER", true) == 0 && !IsMediaServerAndServicesTogether())
                    {
                        obj_FileExtractionInfo.AppendFormat(@"<FILECOLLECTION>
                                                                    <FILE>                                                                                
                                                                    <SOURCEPATH>{0}</SOURCEPATH>
                                                                    <DESTINATIONPATH>{1}\\{3}_{2}</DESTINATIONPATH>
                                                                </FILE></FILECOLLECTION>",
                                              ALCommon.TrimAndReplaceSpecialChars(digitalAssetPath),
                                              dynamicRenderingPath,
                                              ALCommon.TrimAndReplaceSpecialChars(str_FileName),
                                              paramGEID);

                        requestXml = obj_FileExtractionInfo.ToString();
                        String_returnXml = objFileTransferInfrastructure.GetFile(ref requestXml);
                        if (string.IsNullOrEmpty(String_returnXml))
                        {
                            digitalAssetPath = dynamicRenderingPath + "\\" + paramGEID + "_" + str_FileName;
                        }
                    }
                    else
                    {
                        File.Copy(digitalAssetPath, dynamicRenderingPath + "\\" + paramGEID + "_" + str_FileName, true);
                        digitalAssetPath = dynamicRenderingPath + "\\" + paramGEID + "_" + str_FileName;
                    }
                }

                string str_CacheXmlPath = GetArtworkValuesXMLPath(TenantName, paramArtworkID);

                XmlDocument xmlDoc_tempDoc = new XmlDocument();

                xmlDoc_tempDoc.Load(str_CacheXmlPath);

                XmlNode node = xmlDoc_tempDoc.SelectSingleNode("ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG[@ID='" + paramGEID + "']");

                node.Attributes.GetNamedItem("STATUS").Value = "IN_OUTBOX";

                ((XmlElement)node).InnerText = digitalAssetPath;

                xmlDoc_tempDoc.Save(str_CacheXmlPath);
            }
            catch (Exception)
            {
	            return;
            }
            finally
            {
                if (ImpersonationContext != null)
                {
                    ImpersonationContext.Undo();
                }
            }
        }
        #endregion

        #region Private methods
        #region Validate FormatInfo.XML
        private bool ValidateFormatInfoXml(string ArtworkID, string FormatID)
        {
            XPathDocument artworkDoc = null;
            XPathDocument formatDoc = null;
            XmlDocument artworkValueDoc = null;
            XPathNavigator xpNav_artwork = null;
            XPathNavigator xpNav_format = null;
            XPathNavigator xpNav_temp = null;

            string formatCacheFolder = null;
            string day = null;
            string month = null;
            string year = null;
            string hour = null;
            string minute = null;
            string second = null;
            string fileName = null;

            StringBuilder builder = null;

            bool hasChanged = false;

            try
            {

                ArtworkCachePath = GetCacheFolderPath(TenantName, ArtworkID, CacheType.ArtworkCache);
                formatCacheFolder = GetCacheFolderPath(TenantName, FormatID, CacheType.FormatCache);

                artworkDoc = new XPathDocument(ArtworkCachePath + "\\Input\\FormatInfo.xml");
                xpNav_artwork = artworkDoc.CreateNavigator();

                formatDoc = new XPathDocument(formatCacheFolder + "\\FormatInfo.xml");
                xpNav_format = formatDoc.CreateNavigator();

                artworkValueDoc = new XmlDocument();
                artworkValueDoc.Load(ArtworkCachePath + "\\Artwork.xml");

                // Check Original file

                XPathNavigator xpNav_fileInfo = xpNav_format.SelectSingleNode("FORMATDETAILS/FORMAT/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']");

                if (xpNav_fileInfo != null)
                {
                    day = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/DAY").Value;
                    month = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/MONTH").Value;
                    year = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/YEAR").Value;
                    hour = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/HOUR").Value;
                    minute = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/MINUTE").Value;
                    second = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/SECOND").Value;

                    DateTime modifiedDate = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(minute), Convert.ToInt32(second));

                    xpNav_temp = xpNav_artwork.SelectSingleNode("FORMATDETAILS/FORMAT/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']");

                    if (xpNav_temp != null)
                    {
                        day = xpNav_temp.SelectSingleNode("MODIFIEDON/DAY").Value;
                        month = xpNav_temp.SelectSingleNode("MODIFIEDON/MONTH").Value;
                        year = xpNav_temp.SelectSingleNode("MODIFIEDON/YEAR").Value;
                        hour = xpNav_temp.SelectSingleNode("MODIFIEDON/HOUR").Value;
                        minute = xpNav_temp.SelectSingleNode("MODIFIEDON/MINUTE").Value;
                        second = xpNav_temp.SelectSingleNode("MODIFIEDON/SECOND").Value;

                        DateTime temp = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(minute), Convert.ToInt32(second));

                        if (modifiedDate != temp)
                        {
                            return false;
                        }

                    }
                }


                // Graphic Element
                XPathNodeIterator xpNav_iterator = xpNav_format.Select("FORMATDETAILS/GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT");

                if (xpNav_iterator.Count > 0)
                {
                    int count = 0;
                    string graphicElementID = null;
                    string graphicTagName = null;

                    builder = new StringBuilder(16);
                    builder.Append("FORMATDETAILS/GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT[");

                    while (xpNav_iterator.MoveNext())
                    {
                        graphicElementID = xpNav_iterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                        graphicTagName = xpNav_iterator.Current.SelectSingleNode("GRAPHICTAGNAME").Value;

                        builder.AppendFormat("GRAPHICELEMENTID/text() !='{0}'", graphicElementID);

                        if (count < xpNav_iterator.Count - 1)
                        {
                            builder.Append(" and ");
                        }
                        count++;

                        xpNav_fileInfo = xpNav_iterator.Current.SelectSingleNode("FILESYSTEM/FILE");
                        if (xpNav_fileInfo != null)
                        {
                            day = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/DAY").Value;
                            month = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/MONTH").Value;
                            year = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/YEAR").Value;
                            hour = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/HOUR").Value;
                            minute = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/MINUTE").Value;
                            second = xpNav_fileInfo.SelectSingleNode("MODIFIEDON/SECOND").Value;

                            DateTime modifiedDate = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(minute), Convert.ToInt32(second));

                            xpNav_temp = xpNav_artwork.SelectSingleNode("FORMATDETAILS/GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT[GRAPHICELEMENTID/text()='" + graphicElementID + "']/FILESYSTEM/FILE");

                            if (xpNav_temp != null)
                            {

                                day = xpNav_temp.SelectSingleNode("MODIFIEDON/DAY").Value;
                                month = xpNav_temp.SelectSingleNode("MODIFIEDON/MONTH").Value;
                                year = xpNav_temp.SelectSingleNode("MODIFIEDON/YEAR").Value;
                                hour = xpNav_temp.SelectSingleNode("MODIFIEDON/HOUR").Value;
                                minute = xpNav_temp.SelectSingleNode("MODIFIEDON/MINUTE").Value;
                                second = xpNav_temp.SelectSingleNode("MODIFIEDON/SECOND").Value;

                                DateTime temp = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(minute), Convert.ToInt32(second));

                                if (modifiedDate != temp)
                                {
                                    // update file
                                    hasChanged = true;

                                    fileName = xpNav_fileInfo.SelectSingleNode("DISPLAYNAME").Value;

                                    if (File.Exists(formatCacheFolder + "\\GE_" + graphicElementID + "\\Original\\" + fileName))
                                    {
                                        File.Copy(formatCacheFolder + "\\GE_" + graphicElementID + "\\Original\\" + fileName, ArtworkCachePath + "\\Input\\" + fileName, true);
                                    }

                                    XmlNode node = artworkValueDoc.SelectSingleNode("ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG[@ID='" + graphicElementID + "']");
                                    if (node != null)
                                    {
                                        node.InnerXml = ArtworkCachePath + "\\Input\\" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(fileName);
                                    }
                                }
                            }
                            else
                            {
                                hasChanged = true;
                                fileName = xpNav_fileInfo.SelectSingleNode("DISPLAYNAME").Value;

                                if (File.Exists(formatCacheFolder + "\\GE_" + graphicElementID + "\\Original\\" + fileName))
                                {
                                    File.Copy(formatCacheFolder + "\\GE_" + graphicElementID + "\\Original\\" + fileName, ArtworkCachePath + "\\Input\\" + fileName, true);
                                }

                                XmlNode node = artworkValueDoc.SelectSingleNode("ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG[@ID='" + graphicElementID + "']");

                                if (node != null)
                                {
                                    node.InnerXml = ArtworkCachePath + "\\Input\\" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(fileName);
                                }
                                else
                                {
                                    XmlNode tagNode = artworkValueDoc.SelectSingleNode("ARTWORK/ARTWORKVALUES/GRAPHICTAGS");

                                    if (tagNode != null)
                                    {
                                        node = artworkValueDoc.CreateElement("TAG");
                                        node.InnerXml = ArtworkCachePath + "\\Input\\" + ALSpecialCharHandling.TrimAndReplaceSpecialChars(fileName);

                                        ((XmlElement)node).SetAttribute("NAME", graphicTagName);
                                        ((XmlElement)node).SetAttribute("ID", graphicElementID);
                                        ((XmlElement)node).SetAttribute("VALUETYPE", "DEFAULT");
                                        ((XmlElement)node).SetAttribute("STATUS", "DONE");

                                        tagNode.AppendChild(node);
                                    }
                                }
                            }
                        }
                    }

                    builder.Append("]");

                    xpNav_iterator = xpNav_artwork.Select(builder.ToString());

                    if (xpNav_iterator.Count > 0)
                    {
                        hasChanged = true;

                        while (xpNav_iterator.MoveNext())
                        {
                            graphicElementID = xpNav_iterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value;
                            graphicTagName = xpNav_iterator.Current.SelectSingleNode("GRAPHICTAGNAME").Value;
                            fileName = xpNav_iterator.Current.SelectSingleNode("FILESYSTEM/FILE/DISPLAYNAME").Value;

                            if (File.Exists(ArtworkCachePath + "\\Input\\" + fileName))
                            {
                                File.Delete(ArtworkCachePath + "\\Input\\" + fileName);
                            }

                            XmlNode node = artworkValueDoc.SelectSingleNode("ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG[@ID='" + graphicElementID + "']");

                            if (node != null)
                            {
                                XmlNode parent = artworkValueDoc.SelectSingleNode("ARTWORK/ARTWORKVALUES/GRAPHICTAGS");
                                parent.RemoveChild(node);
                            }
                        }
                    }

                }

                artworkValueDoc.Save(ArtworkCachePath + "\\Artwork.xml");

                // Binder file

                XPathNodeIterator xpNav_Binderiterator = xpNav_format.Select("FORMATDETAILS/FORMAT/FILESYSTEM/BINDER/FILE");
                XPathNavigator xpNav_Binders = null;

                if (xpNav_Binderiterator.Count > 0)
                {
                    while (xpNav_Binderiterator.MoveNext())
                    {
                        fileName = xpNav_Binderiterator.Current.SelectSingleNode("DISPLAYNAME").Value;
                        day = xpNav_Binderiterator.Current.SelectSingleNode("MODIFIEDON/DAY").Value;
                        month = xpNav_Binderiterator.Current.SelectSingleNode("MODIFIEDON/MONTH").Value;
                        year = xpNav_Binderiterator.Current.SelectSingleNode("MODIFIEDON/YEAR").Value;
                        hour = xpNav_Binderiterator.Current.SelectSingleNode("MODIFIEDON/HOUR").Value;
                        minute = xpNav_Binderiterator.Current.SelectSingleNode("MODIFIEDON/MINUTE").Value;
                        second = xpNav_Binderiterator.Current.SelectSingleNode("MODIFIEDON/SECOND").Value;

                        DateTime modifiedDate = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(minute), Convert.ToInt32(second));

                        xpNav_Binders = xpNav_artwork.SelectSingleNode("FORMATDETAILS/FORMAT/FILESYSTEM/BINDER/FILE[DISPLAYNAME/text()='" + fileName + "']");

                        if (xpNav_Binders != null)
                        {
                            day = xpNav_Binders.SelectSingleNode("MODIFIEDON/DAY").Value;
                            month = xpNav_Binders.SelectSingleNode("MODIFIEDON/MONTH").Value;
                            year = xpNav_Binders.SelectSingleNode("MODIFIEDON/YEAR").Value;
                            hour = xpNav_Binders.SelectSingleNode("MODIFIEDON/HOUR").Value;
                            minute = xpNav_Binders.SelectSingleNode("MODIFIEDON/MINUTE").Value;
                            second = xpNav_Binders.SelectSingleNode("MODIFIEDON/SECOND").Value;

                            DateTime temp = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(minute), Convert.ToInt32(second));

                            if (modifiedDate != temp)
                            {
                                hasChanged = true;

                                if (File.Exists(formatCacheFolder + "\\AdditionalFiles\\" + fileName))
                                {
                                    File.Copy(formatCacheFolder + "\\AdditionalFiles\\" + fileName, ArtworkCachePath + "\\Input\\" + fileName, true);
                                }
                            }
                        }
                    }
                }

                if (hasChanged)
                {
                    File.Copy(formatCacheFolder + "\\FormatInfo.xml", ArtworkCachePath + "\\Input\\FormatInfo.xml", true);
                }
                return true;
            }
            catch (Exception anException)
            {
                objErrorCommon.AppendError("APENGINE_APCACHE_VALIDATEFORMATINFOXML_EXCEPTION", this.GetType().ToString(), "ValidateFormatInfoXml", anException, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return false;
            }
        }
        #endregion

        #region Validate ArtworkJob
        private bool ValidateArtworkJob(string ArtworkID)
        {
            XPathDocument artworkValuesDoc = null;
            XPathNavigator xpNav = null;
            XPathNodeIterator xpNode_iterator = null;
            string origFilePath = null;
            string fileName = null;

            ArtworkCachePath = GetCacheFolderPath(TenantName, ArtworkID, CacheType.ArtworkCache);
            if (Directory.Exists(ArtworkCachePath))
            {
                if (File.Exists(ArtworkCachePath + "\\Artwork.xml"))
                {
                    artworkValuesDoc = new XPathDocument(ArtworkCachePath + "\\Artwork.xml");
                    xpNav = artworkValuesDoc.CreateNavigator();

                    if (xpNav != null)
                    {
                        if (xpNav.SelectSingleNode("ARTWORK/ORIGINALFILEPATH") != null)
                        {
                            origFilePath = xpNav.SelectSingleNode("ARTWORK/ORIGINALFILEPATH").Value;

                            if (!File.Exists(origFilePath))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }

                        xpNode_iterator = xpNav.Select("ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG");
                        if (xpNode_iterator.Count > 0)
                        {
                            while (xpNode_iterator.MoveNext())
                            {
                                fileName = xpNode_iterator.Current.InnerXml;
                                string valueType = xpNode_iterator.Current.GetAttribute("STATUS", "");
                                string status = xpNode_iterator.Current.GetAttribute("VALUETYPE", "");

                                if (status.ToUpper() != "NOIMAGE")
                                {

                                    if (string.Compare(valueType, "DONE", true) == 0)
                                    {
                                        if (!File.Exists(fileName))
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    if (File.Exists(fileName))
                                    {
                                        File.Delete(fileName);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Delete Old GraphicElement Files
        private void DeleteOldGEFiles(string ValueType, string Status, string GEValue)
        {
            if (!string.IsNullOrEmpty(ValueType))
            {
                switch (ValueType.ToUpper())
                {
                    case "UPLOAD":

                    case "ASSET":
                        if (Status.ToUpper() == "DONE")
                        {
                            File.Delete(GEValue);
                        }
                        break;
                }
            }
        }

        #endregion
        #region Process File
        public string processFile(ref string InputPath, string Dimensions, string TargetFormat, string str_FilePresentOn)
        {
            string correctedScaleActionXml = null;
            XPathDocument xPathDoc_ScaleActionXml = null;
            XPathNavigator xPathNav_ScaleActionRootNode = null;
            StringBuilder strBldr_Actionlist = null;
            int i_SequenceNumber = 1;
            AssetRendition objAssetRendition = null;
            string string_returnResult = null;
            string temp_path = null;
            string String_returnXml = null;

            #region Seperate the Scale actions from the input Action List Xml
            StringBuilder strBldr_FileInfo = new StringBuilder(100);
            correctedScaleActionXml = string.Format("<ImageActionList>{0}</ImageActionList>", Dimensions);
            xPathDoc_ScaleActionXml = new XPathDocument(new StringReader(correctedScaleActionXml));
            xPathNav_ScaleActionRootNode = xPathDoc_ScaleActionXml.CreateNavigator();
            xPathNav_ScaleActionRootNode = xPathNav_ScaleActionRootNode.SelectSingleNode("ImageActionList");

            strBldr_Actionlist = new StringBuilder(100);
            strBldr_Actionlist.Append("<ACTIONLIST>");

            foreach (XPathNavigator node in xPathNav_ScaleActionRootNode.Select("*"))
            {
                switch (node.LocalName.ToUpper())
                {
                    #region Handle_FlipAction
                    case "FLIPACTION":
                        if (node.GetAttribute("Direction", "") == "0")
                        {
                            strBldr_Actionlist.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='flip' ARGUMENT='0'/>", i_SequenceNumber.ToString());
                        }
                        else
                        {
                            strBldr_Actionlist.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='flip' ARGUMENT='1'/>", i_SequenceNumber.ToString());
                        }
                        i_SequenceNumber++;
                        break;
                    #endregion Handle_FlipAction

                    #region Handle_RotateAction
                    case "ROTATEACTION":
                        strBldr_Actionlist.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='rotate' ARGUMENT='{1}'/>",
                                                           i_SequenceNumber.ToString(), node.GetAttribute("Angle", ""));
                        i_SequenceNumber++;
                        break;
                    #endregion Handle_RotateAction

                    #region Handle_CropAction
                    case "CROPACTION":
                        strBldr_Actionlist.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='crop' ARGUMENT='{1}x{2}+{3}+{4}'/>",
                                                        i_SequenceNumber.ToString(), node.GetAttribute("width", ""),
                                                        node.GetAttribute("height", ""), node.GetAttribute("x", ""), node.GetAttribute("y", ""));
                        i_SequenceNumber++;
                        break;
                    #endregion Handle_CropAction

                    #region Handle_ResizeAction
                    case "RESIZEACTION":
                        strBldr_Actionlist.AppendFormat("<ACTION SEQUENCENUMBER='{0}' NAME='resize' ARGUMENT='{1}x{2}'/>",
                                                        i_SequenceNumber.ToString(), node.GetAttribute("width", ""), node.GetAttribute("height", ""));
                        i_SequenceNumber++;
                        break;
                    #endregion

                }
            }
            strBldr_Actionlist.Append("</ACTIONLIST>");
            #endregion

            #region Process the Graphic Element

            if (ALCommon.IsMediaServerActivated(TenantName) && string.Compare(str_FilePresentOn, "MEDIASERVER", true) != 0 && !IsMediaServerAndServicesTogether())
            {
                ulong i = SessionID;
                Welbeza.FileTransferInfrastructure objFileTransferInfrastructure = new Welbeza.FileTransferInfrastructure(i.ToString(),
                                                                                    UserID.ToString(),
                                                                                    TenantName, Language);
                objFileTransferInfrastructure.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMEDIASERVERMTOMWS");

                strBldr_FileInfo.AppendFormat("<FILECOLLECTION>" +
                    "<FILE>" +
                        "<NAME>{1}.jpg</NAME>" +
                        "<PATH>{0}</PATH>" +
                        "<DESTINATIONPATH>{0}</DESTINATIONPATH>" +
                    "</FILE></FILECOLLECTION>", ALCommon.TrimAndReplaceSpecialChars(InputPath),ALCommon.TrimAndReplaceSpecialChars(Path.GetFileName(InputPath)));

                string t_Temp = strBldr_FileInfo.ToString();

                string_returnResult = objFileTransferInfrastructure.SaveFile(ref t_Temp);
                if (string.IsNullOrEmpty(string_returnResult))
                {
                    String_returnXml = ALCommon.GetInnerValue(ref t_Temp, "<NEWPATH>", "</NEWPATH>");
                    InputPath = String_returnXml;
                }
                else
                {
                    return string_returnResult;
                }
            }

            objAssetRendition = new AssetRendition(UserID, Language, TenantName);
            objAssetRendition.ProcessingConditions = "<USE_FALTTEN_ATTRIBUTE>FALSE</USE_FALTTEN_ATTRIBUTE>";
            string_returnResult = objAssetRendition.DynamicRendering(InputPath,
                                                                        0,
                                                                        0,
                                                                        0,
                                                                       TargetFormat,
                                                                       false,
                                                                       strBldr_Actionlist.ToString(),
                                                                      out temp_path);


            if (string.IsNullOrEmpty(string_returnResult))
            {
                InputPath = temp_path;
            }
            return string_returnResult;
            #endregion
        }

        public bool IsMediaServerAndServicesTogether()
        {
            bool returnValue = false;

            string servicesInstalled = null;
            string msInstalled = null;

            msInstalled = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "MediaServer Installed");
            servicesInstalled = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "WebServicesInstalled");

            if (msInstalled == "1" && servicesInstalled == "1")
            {
                returnValue = true;
            }
            return returnValue;
            
        }

        
        #endregion

        #region Dynamic Content Rendering using ScaleAction
        private string processAndGetFileToArtworkJobFolder(string FilePath, string str_FileName, string str_Dimensions, string str_FilePresentOn)
        {
            bool isMediaServerActivated = false;
            string str_returnResult = null;
            string str_FilePath = null;
            StringBuilder strBldr_FileInfo = null;
            Welbeza.FileTransferInfrastructure objFileTransferInfrastructure = null;


            string String_DynamicRenderingPath = null;

            str_FilePath = FilePath;
            ulong i = SessionID;
            objFileTransferInfrastructure = new Welbeza.FileTransferInfrastructure(i.ToString(),
                                                                           UserID.ToString(),
                                                                                  TenantName, Language);
            strBldr_FileInfo = new StringBuilder(100);

            isMediaServerActivated = ALCommon.IsMediaServerActivated(TenantName);
            String_DynamicRenderingPath = FilePath.Substring(0, FilePath.LastIndexOf("\\"));
            string str_FileExtention = str_FileName.Substring(str_FileName.LastIndexOf(".") + 1);
            str_returnResult = processFile(ref str_FilePath, str_Dimensions, str_FileExtention, str_FilePresentOn);

            if (string.IsNullOrEmpty(str_returnResult))
            {
                if (isMediaServerActivated && !IsMediaServerAndServicesTogether())
                {
                    objFileTransferInfrastructure.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMEDIASERVERMTOMWS");
                    strBldr_FileInfo.AppendFormat(@"<FILECOLLECTION>
                                                                <FILE>                                                                                
                                                                    <SOURCEPATH>{0}</SOURCEPATH>
                                                                    <DESTINATIONPATH>{1}\\{2}</DESTINATIONPATH>
                                                                </FILE>
                                                                </FILECOLLECTION>",
                                        ALCommon.TrimAndReplaceSpecialChars(str_FilePath), 
                                        String_DynamicRenderingPath,
                                        ALCommon.TrimAndReplaceSpecialChars(str_FileName));
                    string t_Temp = strBldr_FileInfo.ToString();
                    str_returnResult = objFileTransferInfrastructure.GetFile(ref t_Temp);
                    if (string.IsNullOrEmpty(str_returnResult))
                    {
                        FilePath = (String_DynamicRenderingPath + "\\" + str_FileName);
                    }
                }
                else
                {
                    File.Copy(str_FilePath, String_DynamicRenderingPath + "\\" + str_FileName, true);
                    FilePath = (String_DynamicRenderingPath + "\\" + str_FileName);
                }

            }
            
            return FilePath;
        }
        #endregion

        #region UpdateArtworkCacheOriginalFile
        public string UpdateArtworkCacheOriginalFile(string ArtworkID)
        {

            string returnXml = null;
            string folderPath = null;
            string folderPath_Format = null;
            string formatId = null;

            ArtworkEngine artworkEngine = new ArtworkEngine(UserID, Language, TenantName);
            artworkEngine.GetFormatIDForArtwork(ArtworkID, out formatId);

            folderPath = ArtworkProducerCache.GetCacheFolderPath(TenantName, ArtworkID,
                    CacheType.ArtworkCache) + "\\Input";

            folderPath_Format = ArtworkProducerCache.GetCacheFolderPath(TenantName, formatId,
                    CacheType.FormatCache);

            if (!Directory.Exists(folderPath))
            {
                bool isValid = ValidateFormatCache(formatId);

                if (isValid)
                {
                    isValid = ValidateArtworkCacheWithFormatCache(ArtworkID, formatId);

                    if (!isValid)
                    {
                        returnXml = PrepareArtworkCache(ArtworkID, "EDIT");
                    }
                }
                else
                {
                    PrepareFormatCache(formatId);
                    returnXml = PrepareArtworkCache(ArtworkID, "EDIT");
                }
            }
            else
            {
                folderPath += "\\Main.html";
                folderPath_Format += "\\Original\\Main.html";

                if (File.Exists(folderPath_Format))
                {
                    System.IO.File.Copy(folderPath_Format, folderPath, true);
                }
            }


            return returnXml;
        }
        #endregion
        #endregion
        #region CreateArtworkInfoNode
        private void CreateArtworkInfoNode(XPathNavigator xpNav_RootArtwork, ref XmlDocument xDoc_CacheXML)
        {
            XmlElement oNode_ArtworkRoot = (XmlElement)xDoc_CacheXML.SelectSingleNode("ARTWORK");
            XmlElement oNode_ArtworkInfo = (XmlElement)oNode_ArtworkRoot.SelectSingleNode("ARTWORK_ARTWORKINFO");

            if (oNode_ArtworkInfo != null)
            {
                oNode_ArtworkRoot.RemoveChild(oNode_ArtworkInfo);
            }


            XmlElement oNode_ArtworkArtworkInfo = xDoc_CacheXML.CreateElement("ARTWORK_ARTWORKINFO");
            XmlElement oNode_ArtworkInfoInfo = xDoc_CacheXML.CreateElement("ARTWORKINFO");
            XmlElement oNode_ArtworkInfoID = xDoc_CacheXML.CreateElement("ARTWORKINFOID");
            XmlElement oNode_CustomHeight = xDoc_CacheXML.CreateElement("CUSTOM_HEIGHT");
            XmlElement oNode_CustomWidth = xDoc_CacheXML.CreateElement("CUSTOM_WIDTH");
            XmlElement oNode_DimensionUnit = xDoc_CacheXML.CreateElement("ARTWORKDIMENSIONUNIT");

            XPathNavigator xpNav_Temp = xpNav_RootArtwork.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/CUSTOM_HEIGHT");

            if (xpNav_Temp != null)
            {
                oNode_CustomHeight.InnerXml = xpNav_Temp.InnerXml;
            }
            xpNav_Temp = xpNav_RootArtwork.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/CUSTOM_WIDTH");

            if (xpNav_Temp != null)
            {
                oNode_CustomWidth.InnerXml = xpNav_Temp.InnerXml;
            }

            xpNav_Temp = xpNav_RootArtwork.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/ARTWORKINFOID");

            if (xpNav_Temp != null)
            {
                oNode_ArtworkInfoID.InnerXml = xpNav_Temp.InnerXml;
            }
            xpNav_Temp = xpNav_RootArtwork.SelectSingleNode("ARTWORK/ARTWORK_ARTWORKINFO/ARTWORKINFO/ARTWORKDIMENSIONUNIT");

            if (xpNav_Temp != null)
            {
                oNode_DimensionUnit.InnerXml = xpNav_Temp.InnerXml;
            }

            oNode_ArtworkInfoInfo.AppendChild(oNode_ArtworkInfoID);
            oNode_ArtworkInfoInfo.AppendChild(oNode_CustomHeight);
            oNode_ArtworkInfoInfo.AppendChild(oNode_CustomWidth);
            oNode_ArtworkInfoInfo.AppendChild(oNode_DimensionUnit);
            oNode_ArtworkArtworkInfo.AppendChild(oNode_ArtworkInfoInfo);

            oNode_ArtworkRoot.AppendChild(oNode_ArtworkArtworkInfo);
        }
        #endregion
    }
}
