/*
 * Builds the tag-value input XML that drives a proof for one artwork.
 * ModifyArtworkForUpdatedTagElements first makes sure the artwork's cache and values XML exist,
 * then calls PrepareArtworkTagCollection. That method reads the artwork's text and graphic tags
 * and copies or fetches each graphic into the cache's Input folder. It records each resolved
 * graphic as DONE through ArtworkProducerCache and gathers upper-cased tag names mapped to values
 * or file paths. The result goes to PrepareTagValueList_InputXML together with network and job
 * paths from MediaRequestRouter; its XPathNavigator form fills a template's text and href slots
 * and can reconcile them with the cached Artwork.xml. GetFacetDataForWSCall is separate: it runs
 * one OMInterface hierarchy search for an artwork, or for the book that holds it, and returns the
 * matched node's XML by ref.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using Welbeza.Framework;
using System.IO;
using System.Threading;
using Welbeza;

namespace Welbeza.Services.Engines.ArtworkProducerEngine
{
    public partial class ArtworkEngine : Welbeza.Services.Engines.ALBaseEngine
    {
        /// <summary>
        /// Runs one GetHierarchialData search keyed by ArtworkID and returns OMInterface's status
        /// string unchanged, passing the first matched node's XML out through ArtworkDetails. With
        /// IsRelatedToBook false it searches ARTWORK entities directly. With true it searches
        /// SPREAD entities linked to the artwork through SPREAD_ARTWORK and expands BOOK_SPREAD, so
        /// the node handed back is a BOOK that holds such a spread.
        /// </summary>
        private string GetFacetDataForWSCall(string ArtworkID, bool IsRelatedToBook, ref string ArtworkDetails)
        {
            string ReturnValue = null;
            StringBuilder HierarchialData_InputXML = null;
            Welbeza.Framework.OMInterface ObjOMInterface = null;
            string ReturnXML = null;
            XPathDocument ResultXML = null;
            XPathNavigator Navigator = null;
            XPathNavigator BookNavigator = null;

            HierarchialData_InputXML = new StringBuilder();
            // The two templates differ in their SESSIONINFO. The artwork search sends SessionID
            // and the spread search does not, and the placeholder order differs, so each
            // AppendFormat argument list must follow its own template's numbering.
            if (IsRelatedToBook == false)
            {
                // ArtworkID is placed unquoted as the EXPRESSIONVALUE of an EQUALTO filter, and
                // only ARTWORKID is in the select list.
                HierarchialData_InputXML.AppendFormat(@"<SEARCH>
                                        <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                        <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                        <AUTHORIZATIONREQUIRED>False</AUTHORIZATIONREQUIRED>
                                        <SEARCHALLFACETS>True</SEARCHALLFACETS>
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
                                        </TARGETENTITY>                                  
                                        <SESSIONINFO Language='{1}' TenantName='{2}' UserID='{3}' SessionID='{4}'/>
                                        </SEARCH>", ArtworkID, Language, TenantName, UserID, SessionID);
            }
            else
            {
                // The filter goes through the SPREAD_ARTWORK relationship, so it matches spreads
                // containing the artwork; the nested BOOK_SPREAD relationship then brings in each
                // matched spread's book.
                HierarchialData_InputXML.AppendFormat(@"<SEARCH>
                                            <TARGETOBJECT>SPREAD</TARGETOBJECT>
                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                            <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                            <SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
                                            <SESSIONINFO UserID='{0}' TenantName='{1}' Language='{2}'/>
                                            <TARGETENTITY>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>ARTWORKID</EXPRESSION>
                                                        <OPERATOR>EQUALTO</OPERATOR>
                                                        <EXPRESSIONVALUE>{3}</EXPRESSIONVALUE>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        <RELATIONSHIPNAME>SPREAD_ARTWORK</RELATIONSHIPNAME>
                                                    </FILTER>
                                                </FILTERLIST>  <RELATIONSHIP NAME=""BOOK_SPREAD""><SEARCHALLFACETS>TRUE</SEARCHALLFACETS>
                                                    </RELATIONSHIP>
                                             </TARGETENTITY>
                                            </SEARCH>
                                                    ", UserID, TenantName, Language, ArtworkID);
            }
            // A new OMInterface is created for each call from the engine's current user, language
            // and tenant.
            ObjOMInterface = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
            ReturnValue = ObjOMInterface.GetHierarchialData(HierarchialData_InputXML.ToString(), ref ReturnXML);
            // The response is parsed whatever ReturnValue says. If ReturnXML is still null, the
            // StringReader constructor throws ArgumentNullException, and nothing in this method
            // catches it.
            ResultXML = new System.Xml.XPath.XPathDocument(new System.IO.StringReader(ReturnXML));
            Navigator = ResultXML.CreateNavigator();
            if (IsRelatedToBook == false)
            {
                // Only the first ARTWORK under ARTWORKCOLLECTION is used, even though the variable
                // is named for a book.
                BookNavigator = Navigator.SelectSingleNode("ARTWORKCOLLECTION/ARTWORK");
            }
            else
            {
                // SelectSingleNode returns the first match in document order, so when several
                // spreads match, the first spread's first book is the one returned.
                BookNavigator = Navigator.SelectSingleNode("SPREADCOLLECTION/SPREAD/BOOK_SPREAD/BOOK");
            }
            // When no node matches, ArtworkDetails keeps whatever value the caller passed in.
            if (BookNavigator != null)
            {
                ArtworkDetails = BookNavigator.OuterXml;
            }
            return ReturnValue;
        }

        /// <summary>
        /// Takes the artwork ID, format ID  and creates the necessary input xml and sends the changed value to the respective xml,
        /// creating the artwork cache first if it does not exist yet
        /// </summary>
        /// <param name="FormatID">the format id on which the artwork is based</param>
        /// <param name="ArtworkID">the artwork whose different element values are to be changed</param>
        /// <param name="ArtworkName">the name of the artwork</param>
        /// <returns>null on success, otherwise the error xml</returns>
        public string ModifyArtworkForUpdatedTagElements(string FormatID, string ArtworkID, string ArtworkName)
        {
            string ArtwrokCachePath_SourceFileSP = null;
            string ArtworkValueXMLPath = null;
            ArtworkProducerCache oArtProdCache = null;
            string Str_ArtworkName_WithoutSpecialChars = null;
            string ReturnValue = null;
            string InputFilePath = null;
            
            try
            {
                // The tenant-and-artwork cache folder is the base for both the Input and Output
                // subfolders built below.
                ArtwrokCachePath_SourceFileSP = ArtworkProducerCache.GetCacheFolderPath(TenantName, ArtworkID, ArtworkProducerCache.CacheType.ArtworkCache);
                // The trailing backslash matters: PrepareArtworkTagCollection appends bare file
                // names to this path. A cache folder F gives F\Input\logo.png.
                InputFilePath = ArtwrokCachePath_SourceFileSP + @"\Input\";
                // The values XML path is resolved separately from the cache folder. Whether that
                // file exists decides whether the cache must be built first.
                ArtworkValueXMLPath = ArtworkProducerCache.GetArtworkValuesXMLPath(TenantName, ArtworkID);
                oArtProdCache = new ArtworkProducerCache(UserID, Language, TenantName);
                Str_ArtworkName_WithoutSpecialChars = ArtworkName;
                // The name is copied before the call because ConvertToAlphaNumericString rewrites
                // its argument in place through ref. The cleaned copy later names the _Inp.xml
                // output, and ArtworkName itself is left as passed.
                ArtworkProducerEngine.ConvertToAlphaNumericString(ref Str_ArtworkName_WithoutSpecialChars);

                // A missing values XML leads to building the edit-mode cache in the folder
                // resolved above. Any non-empty string it returns is treated as error XML and
                // returned at once, and tag collection is skipped.
                if (!File.Exists(ArtworkValueXMLPath))
                {
                    oArtProdCache.ArtworkCachePath = ArtwrokCachePath_SourceFileSP;
                    ReturnValue = oArtProdCache.ArtworkCacheForEditMode(ArtworkID);
                    if (!string.IsNullOrEmpty(ReturnValue))
                    {
                        return ReturnValue;
                    }                    
                }        
                // The Output folder is created only when missing, so repeated runs reuse it.
                string OutputPath = ArtwrokCachePath_SourceFileSP + @"\Output";
                if (!Directory.Exists(OutputPath))
                {
                    Directory.CreateDirectory(OutputPath);
                }
                // The Input folder is passed as the job path, so copied graphics, downloaded files
                // and the generated input XML all land under Input. A non-empty result is an error
                // string and is returned as is.
                ReturnValue = PrepareArtworkTagCollection(FormatID, ArtworkID, Str_ArtworkName_WithoutSpecialChars, ArtworkValueXMLPath, InputFilePath);  
                if (!string.IsNullOrEmpty(ReturnValue))
                {
                    return ReturnValue;
                }       
            }
            catch (Exception ex)
            {
                // Any exception raised here or inside the tag collection, such as file, XPath or
                // parse failures, is appended to the shared error collection along with the
                // previous ReturnErrorXML. The collection's XML then becomes both the field's new
                // value and the return value.
                objErrorCommon.AppendError("APENGINE_ARTWORK_MODIFYARTWORKFORUPDATEDTAGELEMENTS_EXCEPTION", this.GetType().ToString(), "ModifyArtworkForUpdatedTagElements", ex, ReturnErrorXML);
                ReturnErrorXML = objErrorCommon.ErrorCollectionXML;
                return ReturnErrorXML;
            }
            // null is the success signal, as the summary states.
            return null;
        }

        /// <summary>
        /// Builds the tag-name-to-value dictionary for one artwork and passes it on to write the
        /// proof input XML. It returns null on success, or the first error string from GetFile or
        /// MediaRequestRouter. Phase one reads tags from the values XML at ArtworkXMLPath and
        /// resolves what it can locally. Phase two batches the remaining graphic element and asset
        /// IDs into one OMInterface search and downloads those files. Phase three computes paths
        /// and writes the input XML. JobPath must end with a separator, and exceptions are left to
        /// the caller.
        /// </summary>
        public string PrepareArtworkTagCollection(string FormatID, string ArtworkID, string str_ArtworkName_WithoutSpecialChars, string ArtworkXMLPath, string JobPath)
        {
            List<string> lstRevisionId_UploadAndDefault;
            List<string> lstRevisionId_Asset;
            XPathDocument ArtworkXpDoc;
            XPathNavigator xpNav_ArtworkXML;
            XPathNavigator xpNav_ReloadedArtworkXML;
            Dictionary<string, string> dctTagNameValue;
            XPathNodeIterator xpNodeList_TextTag;
            XPathNodeIterator xpNodeList_GraphicTag;
            string str_GraphicTag_Status;
            string str_GraphicTag_ValueType;
            string str_GraphicTag_ID;
            string OriginalFullPath;
            string str_GraphicTag_FileName;
            // These query strings stay null when their ID list is empty, and a null string drops
            // that relationship from the combined search.
            string str_RevisionIdStringForQuery_UploadAndDefault = null;
            string str_RevisionIdStringForQuery_Asset = null;
            string OM_GetRevisionDataForArtwork_InputXML = null;
            StringBuilder InputStringForIn_UploadAndDefault;
            string strSearchForDefaultAndUploadType = null;
            StringBuilder InputStringForIn_Asset;
            string strRelationForAsset = null;
            StringBuilder GET_Relation_ArtworkRevision_InputXML;
            XPathDocument xpDoc_ArtworkRevision;
            string ArtworkRevision_InnerXML;
            string ReturnValue;
            XPathNodeIterator xpNodeList_DigitalAsset;
            XPathNavigator xpNav_MatchTagInArtworkXML;
            XPathNavigator xpNav_FileSystem;
            string FinalValue;
            Welbeza.Framework.OMInterface OM;
            XPathDocument xpDoc_FormatDetails;
            XPathNavigator xpNav_FormatDetails;
            ArtworkProducerCache objArtCache;
            string PrintReadyXML;
            string FormatDetailXMLPath;
            string InputXMLPath;
            string JobPath_ForInput;
            string NetworkPath;
            DateTime OutBoxStartTime;
            DateTime TimeStamp;
            TimeSpan TimeElapsed;
            double ElapsedMinutesForCheckingInOutBox;
            bool bIsFileFound_InOutBox = false;
            Welbeza.MediaRequestRouter objLocator;

            // The format details XML names the template: the DISPLAYNAME of the FILE whose
            // FIELDNAME is ORIGINALFILE, used near the end to build the template path.
            xpDoc_FormatDetails = new XPathDocument(ArtworkProducerCache.GetFormatDetailsXMLPath(TenantName, FormatID));
            xpNav_FormatDetails = xpDoc_FormatDetails.CreateNavigator();
            xpNav_FormatDetails = xpNav_FormatDetails.SelectSingleNode("FORMATDETAILS");
            PrintReadyXML = xpNav_FormatDetails.SelectSingleNode("FORMAT/FILESYSTEM/FILE[FIELDNAME/text()='ORIGINALFILE']/DISPLAYNAME").Value;
            
            lstRevisionId_UploadAndDefault = new List<string>();
            lstRevisionId_Asset = new List<string>();
            // Keys are NAME attributes upper-cased. Dictionary.Add throws ArgumentException on a
            // repeated key, so two tags whose names differ only in case, or a text tag and a
            // graphic tag with the same name, end the method with an exception.
            dctTagNameValue = new Dictionary<string, string>();
            // One cache object serves every ModifyGraphicTagValue call below. Each call passes the
            // tag ID, the new local path, the update type and GraphicTagUpdateStatus.DONE.
            objArtCache = new ArtworkProducerCache(UserID, Language, TenantName);

            #region Preparing the list of Graphic Revisions

            ArtworkXpDoc = new XPathDocument(ArtworkXMLPath);
            xpNav_ArtworkXML = ArtworkXpDoc.CreateNavigator();
            xpNodeList_TextTag = xpNav_ArtworkXML.Select(@"ARTWORK/ARTWORKVALUES/TEXTTAGS/TAG");
            while (xpNodeList_TextTag.MoveNext())
            {
                // Visible text tags always contribute their VALUE, and hidden ones only when
                // AUTOPOPULATE is "1". ISHIDDEN is compared with "1" exactly, so a missing
                // attribute, which reads as an empty string, counts as visible.
                if (xpNodeList_TextTag.Current.GetAttribute("ISHIDDEN", "") != "1")
                {
                    dctTagNameValue.Add(xpNodeList_TextTag.Current.GetAttribute("NAME", "").ToUpper(), xpNodeList_TextTag.Current.SelectSingleNode("VALUE").Value);
                }
                else
                {
                    if (xpNodeList_TextTag.Current.GetAttribute("AUTOPOPULATE", "") == "1")
                    {
                        dctTagNameValue.Add(xpNodeList_TextTag.Current.GetAttribute("NAME", "").ToUpper(), xpNodeList_TextTag.Current.SelectSingleNode("VALUE").Value);
                    }
                }
            }
            // Graphic tags branch on VALUETYPE, compared case-sensitively, and then on STATUS,
            // compared case-insensitively through string.Compare with ignoreCase true. A VALUETYPE
            // other than DEFAULT, UPLOAD, ASSET or NOIMAGE adds nothing to the dictionary or to
            // either ID list.
            xpNodeList_GraphicTag = xpNav_ArtworkXML.Select(@"ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG");
            while (xpNodeList_GraphicTag.MoveNext())
            {
                str_GraphicTag_Status = xpNodeList_GraphicTag.Current.GetAttribute("STATUS", "");
                str_GraphicTag_ValueType = xpNodeList_GraphicTag.Current.GetAttribute("VALUETYPE", "");

                // A DEFAULT tag whose status is neither PENDING nor DONE is skipped entirely.
                if (str_GraphicTag_ValueType == "DEFAULT")
                {
                    if (string.Compare(str_GraphicTag_Status, "PENDING", true) == 0)
                    {
                        str_GraphicTag_ID = xpNodeList_GraphicTag.Current.GetAttribute("ID", "");
                        // A PENDING default takes the format's own original graphic for this tag
                        // ID. That file is copied into JobPath, and the copy's path becomes both
                        // the dictionary value and the recorded cache value.
                        OriginalFullPath = ArtworkProducerCache.GetGraphicElementOriginalFilePath(TenantName, FormatID, str_GraphicTag_ID);
                        str_GraphicTag_FileName = Path.GetFileName(OriginalFullPath);
                        // Copying with overwrite true replaces any earlier file of the same name,
                        // so two tags whose sources share a file name end up pointing at one file
                        // in JobPath.
                        File.Copy(OriginalFullPath, JobPath + str_GraphicTag_FileName, true);
                        dctTagNameValue.Add(xpNodeList_GraphicTag.Current.GetAttribute("NAME", "").ToUpper(), JobPath + str_GraphicTag_FileName);

                        objArtCache.ModifyGraphicTagValue(ArtworkID, str_GraphicTag_ID, JobPath + str_GraphicTag_FileName, ArtworkProducerCache.GraphicTagUpdateType.DEFAULT, ArtworkProducerCache.GraphicTagUpdateStatus.DONE);
                    }
                    else if (string.Compare(str_GraphicTag_Status, "DONE", true) == 0)
                    {
                        // For a DONE tag, the tag text already holds the resolved path and is used
                        // as is.
                        dctTagNameValue.Add(xpNodeList_GraphicTag.Current.GetAttribute("NAME", "").ToUpper(), xpNodeList_GraphicTag.Current.Value);
                    }
                }
                else if (str_GraphicTag_ValueType == "UPLOAD")
                {
                    // For IN_OUTBOX, the tag text is a full path to a waiting file. The file is
                    // copied into JobPath under its own name and recorded with update type UPLOAD.
                    if (string.Compare(str_GraphicTag_Status, "IN_OUTBOX", true) == 0)
                    {
                        str_GraphicTag_FileName = Path.GetFileName(xpNodeList_GraphicTag.Current.Value);
                        File.Copy(xpNodeList_GraphicTag.Current.Value, JobPath + str_GraphicTag_FileName, true);
                        dctTagNameValue.Add(xpNodeList_GraphicTag.Current.GetAttribute("NAME", "").ToUpper(), JobPath + str_GraphicTag_FileName);
                        str_GraphicTag_ID = xpNodeList_GraphicTag.Current.GetAttribute("ID", "");
                        objArtCache.ModifyGraphicTagValue(ArtworkID, str_GraphicTag_ID, JobPath + str_GraphicTag_FileName, ArtworkProducerCache.GraphicTagUpdateType.UPLOAD, ArtworkProducerCache.GraphicTagUpdateStatus.DONE);
                    }
                    else if (string.Compare(str_GraphicTag_Status, "DONE", true) != 0)
                    {
                        // Any other unfinished UPLOAD status means the tag text is a graphic
                        // element ID. It is queued for the batched ARTWORK_GRAPHICELEMENT lookup
                        // below.
                        lstRevisionId_UploadAndDefault.Add(xpNodeList_GraphicTag.Current.Value);
                    }
                    else
                    {
                        dctTagNameValue.Add(xpNodeList_GraphicTag.Current.GetAttribute("NAME", "").ToUpper(), xpNodeList_GraphicTag.Current.Value);
                    }
                }
                else if (str_GraphicTag_ValueType == "ASSET")
                {
                    // An IN_OUTBOX asset is handled like an IN_OUTBOX upload, except that it is
                    // recorded with update type ASSET.
                    if (string.Compare(str_GraphicTag_Status, "IN_OUTBOX", true) == 0)
                    {
                        str_GraphicTag_FileName = Path.GetFileName(xpNodeList_GraphicTag.Current.Value);
                        File.Copy(xpNodeList_GraphicTag.Current.Value, JobPath + str_GraphicTag_FileName, true);
                        dctTagNameValue.Add(xpNodeList_GraphicTag.Current.GetAttribute("NAME", "").ToUpper(), JobPath + str_GraphicTag_FileName);
                        str_GraphicTag_ID = xpNodeList_GraphicTag.Current.GetAttribute("ID", "");
                        objArtCache.ModifyGraphicTagValue(ArtworkID, str_GraphicTag_ID, JobPath + str_GraphicTag_FileName, ArtworkProducerCache.GraphicTagUpdateType.ASSET, ArtworkProducerCache.GraphicTagUpdateStatus.DONE);
                    }
                    else if (string.Compare(str_GraphicTag_Status, "DONE", true) != 0)
                    {
                        // A PENDING asset that carries a STARTTIME is waited on in case it reaches
                        // the outbox. A PENDING asset without STARTTIME, and any other unfinished
                        // status, goes straight to the asset ID queue.
                        if (string.Compare(str_GraphicTag_Status, "PENDING", true) == 0)
                        {
                            if (!string.IsNullOrEmpty(xpNodeList_GraphicTag.Current.GetAttribute("STARTTIME", "")))
                            {
                                str_GraphicTag_ID = xpNodeList_GraphicTag.Current.GetAttribute("ID", "");
                                // STARTTIME is parsed with DateTime.Parse under the current
                                // culture and compared with local DateTime.Now. Its text must be
                                // in a form that culture reads, or Parse throws FormatException.
                                OutBoxStartTime = DateTime.Parse(xpNodeList_GraphicTag.Current.GetAttribute("STARTTIME", ""));
                                TimeStamp = DateTime.Now;
                                TimeElapsed = TimeStamp.Subtract(OutBoxStartTime);
                                ElapsedMinutesForCheckingInOutBox = TimeElapsed.TotalMinutes;
                                bIsFileFound_InOutBox = false;
                                // The five-minute budget counts from STARTTIME, not from now. A
                                // STARTTIME two minutes old leaves about three minutes, roughly 60
                                // polls at 3 seconds each. One older than five minutes skips the
                                // loop and queues the asset at once.
                                while (ElapsedMinutesForCheckingInOutBox < 5)
                                {
                                    // Each pass sleeps before checking, then reloads the values
                                    // XML from disk so that status changes made since the last
                                    // read become visible.
                                    Thread.Sleep(3000);
                                    ArtworkXpDoc = new XPathDocument(ArtworkXMLPath);
                                    xpNav_ReloadedArtworkXML = ArtworkXpDoc.CreateNavigator();
                                    xpNav_MatchTagInArtworkXML = xpNav_ReloadedArtworkXML.SelectSingleNode(@"ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG[@ID='" + str_GraphicTag_ID + "']");
                                    // If the tag has disappeared from the reloaded file, the wait
                                    // ends and the asset is queued by ID.
                                    if (xpNav_MatchTagInArtworkXML == null)
                                        break;
                                    else
                                    {
                                        str_GraphicTag_Status = xpNav_MatchTagInArtworkXML.GetAttribute("STATUS", "");
                                        // Once the tag turns IN_OUTBOX, its file is copied and
                                        // recorded exactly as in the IN_OUTBOX branch above. The
                                        // flag then keeps it out of the queue.
                                        if (string.Compare(str_GraphicTag_Status, "IN_OUTBOX", true) == 0)
                                        {
                                            str_GraphicTag_FileName = Path.GetFileName(xpNav_MatchTagInArtworkXML.Value);
                                            File.Copy(xpNav_MatchTagInArtworkXML.Value, JobPath + str_GraphicTag_FileName, true);
                                            // The same duplicate-key rule applies to this Add.
                                            dctTagNameValue.Add(xpNav_MatchTagInArtworkXML.GetAttribute("NAME", "").ToUpper(), JobPath + str_GraphicTag_FileName);
                                            objArtCache.ModifyGraphicTagValue(ArtworkID, str_GraphicTag_ID, JobPath + str_GraphicTag_FileName, ArtworkProducerCache.GraphicTagUpdateType.ASSET, ArtworkProducerCache.GraphicTagUpdateStatus.DONE);
                                            bIsFileFound_InOutBox = true;
                                            break;
                                        }
                                        TimeStamp = DateTime.Now;
                                        TimeElapsed = TimeStamp.Subtract(OutBoxStartTime);
                                        ElapsedMinutesForCheckingInOutBox = TimeElapsed.TotalMinutes;
                                    }
                                }
                                if (!bIsFileFound_InOutBox)
                                {
                                    // The queued ID is the tag text from the first read, not from
                                    // any reloaded copy.
                                    lstRevisionId_Asset.Add(xpNodeList_GraphicTag.Current.Value);
                                }
                            }
                            else
                            {
                                lstRevisionId_Asset.Add(xpNodeList_GraphicTag.Current.Value);
                            }
                        }
                        else
                        {
                            lstRevisionId_Asset.Add(xpNodeList_GraphicTag.Current.Value);
                        }
                    }
                    else
                    {
                        dctTagNameValue.Add(xpNodeList_GraphicTag.Current.GetAttribute("NAME", "").ToUpper(), xpNodeList_GraphicTag.Current.Value);
                    }                    
                }
                else if (str_GraphicTag_ValueType == "NOIMAGE")
                {
                    // NOIMAGE tags that are not DONE join the upload queue, so they are looked up
                    // as graphic elements and later recorded with update type UPLOAD.
                    if (string.Compare(str_GraphicTag_Status, "DONE", true) != 0)
                    {
                        lstRevisionId_UploadAndDefault.Add(xpNodeList_GraphicTag.Current.Value);
                    }
                    else
                    {
                        dctTagNameValue.Add(xpNodeList_GraphicTag.Current.GetAttribute("NAME", "").ToUpper(), xpNodeList_GraphicTag.Current.Value);
                    }  
                }
            }

            #endregion

            // The remote search runs only when something is queued. Otherwise the method goes
            // straight to writing the input XML from the locally resolved values.
            if (lstRevisionId_Asset.Count > 0 || lstRevisionId_UploadAndDefault.Count > 0)
            {
                if (lstRevisionId_UploadAndDefault.Count > 0)
                {
                    // IDs are joined with commas and no quoting: ["11","12","13"] becomes
                    // 11,12,13, and the filter value becomes (11,12,13). List.Remove deletes the
                    // first equal item, which is element zero itself, so the foreach appends only
                    // the rest.
                    str_RevisionIdStringForQuery_UploadAndDefault = lstRevisionId_UploadAndDefault[0];
                    lstRevisionId_UploadAndDefault.Remove(lstRevisionId_UploadAndDefault[0]);
                    foreach (string RevisionId in lstRevisionId_UploadAndDefault)
                    {
                        str_RevisionIdStringForQuery_UploadAndDefault = str_RevisionIdStringForQuery_UploadAndDefault + "," + RevisionId;
                    }
                    InputStringForIn_UploadAndDefault = new StringBuilder();
                    // For each queued graphic element, this fragment selects GRAPHICELEMENTID and
                    // ORIGINALFILE.
                    InputStringForIn_UploadAndDefault.AppendFormat(@"<RELATIONSHIP NAME='ARTWORK_GRAPHICELEMENT'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>GRAPHICELEMENTID</FIELDNAME>
                                                        <ALIAS>GRAPHICELEMENTID</ALIAS>
                                                    </EXPRESSION>
                                                    <EXPRESSION>
                                                        <FIELDNAME>ORIGINALFILE</FIELDNAME>
                                                        <ALIAS>ORIGINALFILE</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </RELATIONSHIP>", str_RevisionIdStringForQuery_UploadAndDefault);
                    strSearchForDefaultAndUploadType = InputStringForIn_UploadAndDefault.ToString();
                }
                if (lstRevisionId_Asset.Count > 0)
                {
                    // Asset IDs are joined the same way as the upload IDs above.
                    str_RevisionIdStringForQuery_Asset = lstRevisionId_Asset[0];
                    lstRevisionId_Asset.Remove(lstRevisionId_Asset[0]);
                    foreach (string RevisionId in lstRevisionId_Asset)
                    {
                        str_RevisionIdStringForQuery_Asset = str_RevisionIdStringForQuery_Asset + "," + RevisionId;
                    }
                    InputStringForIn_Asset = new StringBuilder();
                    // The asset fragment walks DIGITALASSET_CONTENTREVISION and then
                    // CONTENTREVISION_RENDITION, keeps only ORIGINAL renditions, and selects
                    // ACTUALFILE and RENDITIONTYPE.
                    InputStringForIn_Asset.AppendFormat(@"<RELATIONSHIP NAME='ARTWORK_DIGITALASSET'>
                                                <SELECTLIST>
                                                    <EXPRESSION>
                                                        <FIELDNAME>DIGITALASSETID</FIELDNAME>
                                                        <ALIAS>DIGITALASSETID</ALIAS>
                                                    </EXPRESSION>
                                                </SELECTLIST>
                                                <RELATIONSHIP NAME='DIGITALASSET_CONTENTREVISION'>
                                                    <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>
                                                        <FILTERLIST>
                                                            <FILTER>
                                                                <EXPRESSION>RENDITIONTYPE</EXPRESSION>
                                                                <OPERATOR>EQUALTO</OPERATOR>
                                                                <EXPRESSIONVALUE>ORIGINAL</EXPRESSIONVALUE>
                                                                <FILTERID>1</FILTERID>
                                                                <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                            </FILTER>
                                                        </FILTERLIST>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ACTUALFILE</FIELDNAME>
                                                                <ALIAS>ACTUALFILE</ALIAS>
                                                            </EXPRESSION>
                                                            <EXPRESSION>
                                                                <FIELDNAME>RENDITIONTYPE</FIELDNAME>
                                                                <ALIAS>RENDITIONTYPE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </RELATIONSHIP>
                                                <FILTERLIST>
                                                    <FILTER>
                                                        <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                        <OPERATOR>IN</OPERATOR>
                                                        <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                        <FILTERID>1</FILTERID>
                                                        <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                    </FILTER>
                                                </FILTERLIST>
                                            </RELATIONSHIP>", str_RevisionIdStringForQuery_Asset);
                    strRelationForAsset = InputStringForIn_Asset.ToString();
                }

                GET_Relation_ArtworkRevision_InputXML = new StringBuilder();
                // Both fragments are placed into one ARTWORK search for this artwork. A null
                // fragment is written by AppendFormat as empty text, so the search carries only
                // the relationships that have IDs.
                GET_Relation_ArtworkRevision_InputXML.AppendFormat(@"<SEARCH>
                                                <TARGETOBJECT>ARTWORK</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <PRIVILEGENAME>READ</PRIVILEGENAME>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>ARTWORKID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{2}</EXPRESSIONVALUE>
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
                                                    {0}
                                                    {1}
                                                </TARGETENTITY>   
                                            </SEARCH>", strRelationForAsset, strSearchForDefaultAndUploadType, ArtworkID);

                OM = new Welbeza.Framework.OMInterface(UserID, Language, TenantName);
                // The search status is overwritten by the first GetFile result below. Only the
                // response text decides what happens next.
                ReturnValue = OM.GetHierarchialData(GET_Relation_ArtworkRevision_InputXML.ToString(), ref OM_GetRevisionDataForArtwork_InputXML);
                xpDoc_ArtworkRevision = new XPathDocument(new System.IO.StringReader(OM_GetRevisionDataForArtwork_InputXML));
                xpNodeList_DigitalAsset = xpDoc_ArtworkRevision.CreateNavigator().Select(@"ARTWORKCOLLECTION/ARTWORK/ARTWORK_GRAPHICELEMENT/GRAPHICELEMENT");
                while (xpNodeList_DigitalAsset.MoveNext())
                {
                    // Each graphic element's FILESYSTEM fragment goes to GetFile with field
                    // ORIGINALFILE and JobPath as the target. A non-null result is returned as the
                    // error at once, and any cache updates already made stay in place.
                    ArtworkRevision_InnerXML = xpNodeList_DigitalAsset.Current.SelectSingleNode("FILESYSTEM").OuterXml;
                    ReturnValue = GetFile(ArtworkRevision_InnerXML, "ORIGINALFILE", JobPath, null);
                    if (ReturnValue != null)
                        return ReturnValue;
                    // The recorded path is JobPath, a backslash, then the element's DISPLAYNAME.
                    FinalValue = JobPath + @"\" + xpNodeList_DigitalAsset.Current.SelectSingleNode("FILESYSTEM/FILE/DISPLAYNAME").InnerXml;
                    // The tag is found by matching its text to the returned GRAPHICELEMENTID. The
                    // match is made against the values XML as first loaded, not a reloaded copy.
                    xpNav_MatchTagInArtworkXML = xpNav_ArtworkXML.SelectSingleNode(@"ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG [text() = '" + xpNodeList_DigitalAsset.Current.SelectSingleNode("GRAPHICELEMENTID").InnerXml + "']");
                    dctTagNameValue.Add(xpNav_MatchTagInArtworkXML.GetAttribute("NAME", "").ToUpper(), FinalValue);
                    objArtCache.ModifyGraphicTagValue(ArtworkID, xpNav_MatchTagInArtworkXML.GetAttribute("ID", ""), FinalValue, ArtworkProducerCache.GraphicTagUpdateType.UPLOAD, ArtworkProducerCache.GraphicTagUpdateStatus.DONE);
                }
                // Downloaded assets are processed after graphic elements, each with its own
                // GetFile call.
                xpNodeList_DigitalAsset = xpDoc_ArtworkRevision.CreateNavigator().Select(@"ARTWORKCOLLECTION/ARTWORK/ARTWORK_DIGITALASSET/DIGITALASSET");
                while (xpNodeList_DigitalAsset.MoveNext())
                {
                    // The ORIGINAL rendition is matched in two spellings, Original and ORIGINAL,
                    // before its ACTUALFILE is fetched into JobPath.
                    xpNav_FileSystem = xpNodeList_DigitalAsset.Current.SelectSingleNode(@"DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE/text()='Original' or RENDITIONTYPE/text()='ORIGINAL']/FILESYSTEM");
                    ArtworkRevision_InnerXML = xpNav_FileSystem.OuterXml;
                    ReturnValue = GetFile(ArtworkRevision_InnerXML, "ACTUALFILE", JobPath, null);
                    if (ReturnValue != null)
                        return ReturnValue;
                    xpNav_MatchTagInArtworkXML = xpNav_ArtworkXML.SelectSingleNode(@"ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG [text() = '" + xpNodeList_DigitalAsset.Current.SelectSingleNode("DIGITALASSETID").InnerXml + "']");
                    // The recorded path puts the tag ID before the file name and falls back to
                    // NAME when DISPLAYNAME is empty. Tag ID 7 with DISPLAYNAME cover.png gives
                    // JobPath, a backslash, then 7_cover.png.
                    if (!string.IsNullOrEmpty(xpNav_FileSystem.SelectSingleNode("FILE/DISPLAYNAME").Value))
                    {
                        FinalValue = JobPath + @"\" + xpNav_MatchTagInArtworkXML.GetAttribute("ID", "") + "_" + xpNav_FileSystem.SelectSingleNode("FILE/DISPLAYNAME").Value;
                    }
                    else
                    {
                        FinalValue = JobPath + @"\" + xpNav_MatchTagInArtworkXML.GetAttribute("ID", "") + "_" + xpNav_FileSystem.SelectSingleNode("FILE/NAME").Value;
                    }
                    
                    // These entries are recorded with update type ASSET, unlike the graphic
                    // element entries above.
                    dctTagNameValue.Add(xpNav_MatchTagInArtworkXML.GetAttribute("NAME", "").ToUpper(), FinalValue); 
                    objArtCache.ModifyGraphicTagValue(ArtworkID, xpNav_MatchTagInArtworkXML.GetAttribute("ID", ""), FinalValue, ArtworkProducerCache.GraphicTagUpdateType.ASSET, ArtworkProducerCache.GraphicTagUpdateStatus.DONE);
                }
            }
            // The template path is JobPath plus the ORIGINALFILE display name with its extension
            // replaced by .xml, so Page.abc gives Page.xml. The output is the cleaned artwork name
            // plus _Inp.xml.
            FormatDetailXMLPath = JobPath + "\\" + Path.GetFileNameWithoutExtension(PrintReadyXML) + ".xml";
            InputXMLPath = JobPath + @"\" + str_ArtworkName_WithoutSpecialChars + "_Inp.xml";
            objLocator = new Welbeza.MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, SolutionName);
            // For the INDESIGN key the router supplies a network path and then a job path. A
            // non-null return from either call is an error and stops the method before any XML is
            // written.
            ReturnValue = objLocator.GetNetworkPath("INDESIGN", out NetworkPath);
            if (ReturnValue != null)
                return ReturnValue;
            ReturnValue = objLocator.GetJobPath("INDESIGN", out JobPath_ForInput);
            if (ReturnValue != null)
                return ReturnValue;
            // The dictionary, both router paths, and the special tag PROOF with an empty value go
            // to the PrepareTagValueList_InputXML overload that takes a dictionary. Its outcome is
            // not inspected, and null is returned.
            PrepareTagValueList_InputXML(dctTagNameValue, FormatDetailXMLPath, InputXMLPath, "PROOF", "", JobPath_ForInput, NetworkPath);
            return null;
        }
        private void PrepareTagValueList_InputXML(XPathNavigator xpNav_TagValueXML, string PrintReadyXML, string OutputXMLPath, string SpecialTagName, string SpecialTagValue, string JobPath, string NetworkPath,string str_ArtworkCacheFolder,bool VerifyInputXMLWithArtworkXML)
        {
            XmlNodeList oSelectTags = null;
            XmlNode oPrintElementRoot = null;
            XmlDocument oRenditionDoc = new XmlDocument();
            XPathNavigator matchingNode = null;
            bool IsOutputXMLCreatedBefore = false;
            XPathNodeIterator xpNodeList_TextGraphicTag;
            string str_VM_Internalname;
            string str_ArtworkTagType;
            XmlDocument VersionMasterXmlDoc;
            XPathNavigator VersionMasterXmlRoot;
            XmlNodeList artworkmatchedXmlNodes;

            // The output file's existence alone picks the mode, so an output left from an earlier
            // run is updated rather than rebuilt from the template.
            if (System.IO.File.Exists(OutputXMLPath))
            {
                IsOutputXMLCreatedBefore = true;
            }
            if (!IsOutputXMLCreatedBefore)
            {
                oRenditionDoc.Load(PrintReadyXML);
                oPrintElementRoot = oRenditionDoc.SelectSingleNode("Root");
                // Unmatched graphic slots are pointed into this Input folder under the artwork
                // cache.
                string str_ArtworkCacheFolder_Input = str_ArtworkCacheFolder+ @"\Input\";

                oSelectTags = oPrintElementRoot.SelectNodes("//*");
                foreach (XmlNode pTag in oSelectTags)
                {
                    if (pTag.Attributes.Count == 0)
                    {
                        if (pTag.SelectNodes("child::*").Count == 0)
                        {
                            // The special tag, compared case-insensitively, gets SpecialTagValue.
                            // Every other text slot gets its VALUE, or is emptied when the
                            // collection has no tag of that exact, case-sensitive name.
                            if (pTag.Name.ToUpper() != SpecialTagName.ToUpper())
                            {
                                matchingNode = xpNav_TagValueXML.SelectSingleNode("TAGVALUECOLLECTION/TAG[NAME='" + pTag.Name + "']");

                                if (matchingNode != null)
                                {
                                    pTag.InnerText = matchingNode.SelectSingleNode("VALUE").Value;
                                }
                                else
                                {
                                    pTag.InnerText = "";
                                }
                            }
                            else
                            {
                                pTag.InnerText = SpecialTagValue;
                            }
                        }
                    }
                    else
                    {
                        matchingNode = xpNav_TagValueXML.SelectSingleNode("TAGVALUECOLLECTION/TAG[NAME='" + pTag.Name + "']");
                        if (matchingNode != null)
                        {
                            if (!string.IsNullOrEmpty(matchingNode.SelectSingleNode("VALUE").Value))
                            {
                                ((XmlElement)(pTag)).SetAttribute("href","file:///"+ matchingNode.SelectSingleNode("VALUE").Value.Replace(JobPath, NetworkPath));
                            }
                            else
                            {
                                // An empty VALUE removes the href if one exists, leaving the slot
                                // with no image reference.
                                if (pTag.Attributes["href"] != null)
                                {
                                    ((XmlElement)(pTag)).RemoveAttribute("href");
                                }
                            }
                        }
                        else
                        {
                            if (pTag.Name != "Root")
                            {
                               string oldfileName = ((XmlElement)(pTag)).GetAttribute("href");
                                oldfileName = oldfileName.Substring(oldfileName.LastIndexOf("/") + 1);
                                oldfileName = (str_ArtworkCacheFolder_Input + oldfileName);
                                ((XmlElement)(pTag)).SetAttribute("href", "file:///" + oldfileName.Replace(JobPath, NetworkPath));
                            }
                        }
                    }
                }
                // A $lt; or $gt; inside a value passes through InnerText escaping as plain text.
                // It becomes a real angle bracket only in the written string, so values can carry
                // markup into the output file.
                StreamWriter OutFile_Text = new StreamWriter(OutputXMLPath);
                string strXML = null;
                strXML = oRenditionDoc.InnerXml;
                strXML = strXML.Replace("$lt;", "<");
                strXML = strXML.Replace("$gt;", ">");
                OutFile_Text.Write(strXML);
                OutFile_Text.Close();
            }
            else
            {
                // Update mode reloads the earlier output and edits only the tags named in the
                // collection. Every other element keeps its previous content.
                oRenditionDoc.Load(OutputXMLPath);
                oPrintElementRoot = oRenditionDoc.SelectSingleNode("Root");
                if (oPrintElementRoot != null)
                {
                    xpNodeList_TextGraphicTag = xpNav_TagValueXML.Select("TAGVALUECOLLECTION/TAG");
                    foreach (XPathNavigator xpNav_TextGraphicTag in xpNodeList_TextGraphicTag)
                    {
                        str_ArtworkTagType = xpNav_TextGraphicTag.SelectSingleNode("TAGTYPE").Value;
                        str_VM_Internalname = xpNav_TextGraphicTag.SelectSingleNode("NAME").Value;
                        // NAME is used as an XPath relative to Root, so a plain name selects only
                        // Root's direct children of that name, not deeper elements.
                        oSelectTags = oPrintElementRoot.SelectNodes(str_VM_Internalname);
                        if (oSelectTags != null)
                        {
                            // TAGTYPE decides the edit: TEXT replaces inner text, GRAPHIC rewrites
                            // href with the same JobPath-to-NetworkPath swap, and any other type
                            // is ignored.
                            switch (str_ArtworkTagType)
                            {
                                case "TEXT":
                                    foreach (XmlNode pTag in oSelectTags)
                                    {
                                        pTag.InnerText = xpNav_TextGraphicTag.SelectSingleNode("VALUE").Value;
                                    }
                                    break;
                                case "GRAPHIC":
                                    
                                    foreach (XmlNode pTag in oSelectTags)
                                    {
                                        ((XmlElement)(pTag)).SetAttribute("href", "file:///" + xpNav_TextGraphicTag.SelectSingleNode("VALUE").Value.Replace(JobPath, NetworkPath));
                                    }
                                    break;
                            }
                        }
                    }
                }

                    // The file is rewritten even when Root is missing, with the same $lt; and $gt;
                    // replacement as in build mode.
                    File.WriteAllText(OutputXMLPath, oRenditionDoc.OuterXml.Replace("$lt;", "<").Replace("$gt;", ">"));
                
            }

            #region Verification
            // Verification reloads the output just written and gathers all of its elements, then
            // loads Artwork.xml from the cache folder. The gathered list is passed by ref to the
            // helpers for tags the collection lacks.
            if(VerifyInputXMLWithArtworkXML)
            {
                oRenditionDoc = new XmlDocument();
                oRenditionDoc.Load(OutputXMLPath);
                oPrintElementRoot = oRenditionDoc.SelectSingleNode("Root");
                oSelectTags = oPrintElementRoot.SelectNodes("//*");

                VersionMasterXmlDoc = new XmlDocument();
                VersionMasterXmlDoc.Load(str_ArtworkCacheFolder + @"\Artwork.xml");
                VersionMasterXmlRoot = VersionMasterXmlDoc.CreateNavigator();

                // Only text tags with ISHIDDEN exactly '0' are checked, a narrower test than the
                // not-"1" rule used when collecting. Those not named in the collection go to
                // updateTextTagValue.
                xpNodeList_TextGraphicTag = VersionMasterXmlRoot.Select(@"ARTWORK/ARTWORKVALUES/TEXTTAGS/TAG[@ISHIDDEN='0']");
                foreach (XPathNavigator xnModifiedText in xpNodeList_TextGraphicTag)
                {
                    matchingNode = xpNav_TagValueXML.SelectSingleNode("TAGVALUECOLLECTION/TAG[NAME='" + xnModifiedText.GetAttribute("NAME", "") + "']");
                    if (matchingNode == null)
                    {
                        updateTextTagValue(xnModifiedText
                            , ref oSelectTags);
                    }
                }
                // Every graphic tag is checked. Tags absent from the collection go to
                // updateGraphicTagValue.
                xpNodeList_TextGraphicTag = VersionMasterXmlRoot.Select(@"ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG");
                foreach (XPathNavigator xnModifiedGraphic in xpNodeList_TextGraphicTag)
                {
                    matchingNode = xpNav_TagValueXML.SelectSingleNode("TAGVALUECOLLECTION/TAG[NAME='" + xnModifiedGraphic.GetAttribute("NAME", "") + "']");
                    if (matchingNode == null)
                    {
                        updateGraphicTagValue(xnModifiedGraphic
                            , ref oSelectTags);
                    }
                    else
                    {
                        artworkmatchedXmlNodes = null;
                        // For a graphic tag the collection does name, every same-named tag in
                        // Artwork.xml is set to STATUS DONE with the collection's VALUE as its
                        // text.
                        artworkmatchedXmlNodes = VersionMasterXmlDoc.SelectNodes("ARTWORK/ARTWORKVALUES/GRAPHICTAGS/TAG[@NAME='" + xnModifiedGraphic.GetAttribute("NAME", "") + "']");
                        if (artworkmatchedXmlNodes != null && artworkmatchedXmlNodes.Count > 0)
                        {
                            foreach (XmlNode artworkXmlNode in artworkmatchedXmlNodes)
                            {
                                ((XmlElement)(artworkXmlNode)).SetAttribute("STATUS", "DONE");
                                artworkXmlNode.InnerText = matchingNode.SelectSingleNode("VALUE").Value;
                            }
                        }
                    }
                }
                // Artwork.xml is saved over itself first, then the output is rewritten. This
                // second write uses OuterXml directly, without the $lt; and $gt; replacement.
                VersionMasterXmlDoc.Save(str_ArtworkCacheFolder + @"\Artwork.xml");
                File.WriteAllText(OutputXMLPath, oRenditionDoc.OuterXml);
            }
            #endregion
        }
    }
}
