/*
 * Creates and updates asset rendition records, renders image files on demand, and produces cached
 * low-resolution JPEG copies for sets of tagged assets. Create and update both find the owning
 * digital asset and its section, check the section owner's modify permission against the section's
 * security policy, and check the uploaded file's size against the vault. They then rebuild the
 * rendition NAME, fill in image attributes through a media processor, write the record through an
 * operation queue and adjust the vault's used disk space. Low-resolution generation reuses cached
 * files where it can, renders the rest through the path-based DynamicRendering overload, and
 * delivers them by file copy or a file-transfer service. Search helpers, the last error string,
 * the queue objects and the error collection are instance fields that the methods reassign or
 * append to, so errors raised by nested calls show up in the collection the outer method returns.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Configuration;
using System.IO;
using System.Text;
using Welbeza;
using Welbeza.Framework;
using Welbeza.Diagnostic;
using OperatorValues = Welbeza.OMOperator;
using Welbeza.Services;
using System.Collections;
using System.Collections.Generic;
namespace Welbeza.Services.Engines.DAMEngine
{
    /// <summary>
    /// Engine for asset renditions. Each instance keeps one error collection for its whole life, so
    /// AppendError calls from any method, including nested calls such as a render inside
    /// low-resolution generation, build up in the same collection until the instance is discarded.
    /// </summary>
    public class AssetRendition : ALBaseEngine
    {
        /// <summary>
        /// Operation queue rebuilt before each OMInterface call. Its Xml property is the request
        /// text, which is passed by reference to Execute; after the call that same variable holds
        /// the output, which CreateAssetRendition keeps as RenditionXML.
        /// </summary>
        private OperationQueue QMQueueObj;
        /// <summary>
        /// A single ENTITY operation (CREATEDATA, UPDATEDATA or UPDATE) whose INPUTXML parameter
        /// carries the record XML. It must be added to QMQueueObj before the queue's Xml is read,
        /// or the request goes out without it.
        /// </summary>
        private Operation OperObj;
        /// <summary>
        /// Object-manager interface that executes queued operations and runs hierarchical searches.
        /// Some paths create a fresh instance right before a call instead of reusing the one made
        /// at the start of the method.
        /// </summary>
        private OMInterface OMIObj;
        /// <summary>
        /// Last error string returned by a search, file, render or execute call. Null, or for some
        /// callers empty, means success. Each step overwrites it, so it has to be tested right
        /// after the call that set it and before the next call replaces it.
        /// </summary>
        private string ErrorXML;
        /// <summary>
        /// Search helper that is created anew and reconfigured (Init, filters, fields, sort,
        /// MaxResultSize) before each DoSearch in this class, so filters and fields from one search
        /// do not carry into the next.
        /// </summary>
        private SearchHelper SearchObj;
        /// <summary>
        /// Error collection created once in the constructor. Methods append entries and return its
        /// ErrorCollectionXML, so a caller sees every error appended on this instance so far, not
        /// only the errors from its own call.
        /// </summary>
        private ALEngineError ALEngineErrorObj;
        /// <summary>
        /// Section engine used here only for the DW_MODIFY_PERMISSION check against a section's
        /// security policy.
        /// </summary>
        private Section SectionObj;

        /// <summary>
        /// Processing conditions handed to the next path-based DynamicRendering call. That call
        /// copies them to its renderer and resets this field to null. The low-resolution helpers
        /// therefore set it immediately before each render so that every render receives the
        /// conditions.
        /// </summary>
        public string ProcessingConditions;

        /// <summary>
        /// Passes user, language and tenant to the base engine. These values, together with
        /// SessionID from the base, go into every search, queue, transfer and media request built
        /// by this class.
        /// </summary>
        public AssetRendition(ulong UserID, string Language, string TenantName)
            : base(UserID, Language, TenantName)
        {
            ALEngineErrorObj = new ALEngineError();
            SectionObj = new Section(UserID, Language, TenantName);
        }

        #region "Public Methods"
        /// <summary>
        /// Creates AssetRendition.
        /// </summary>
        public string CreateAssetRendition(ref string RenditionXML)
        {
            // Returns null on success, with RenditionXML replaced by the processed CREATEDATA
            // output; on any failure it returns the error collection XML. RenditionXML needs an
            // ASSETRENDITION root with CONTENTREVISION_RENDITION, NAME, RENDITIONTYPE and
            // FILESYSTEM/FILE with a PATH. A missing node raises an exception, which the catch
            // block turns into ASSETRENDITIONCREATIONFAILED.
            string strOutput = null;
            string strDigitalassetID = null;
            string strOutputXML = null;
            string strInputXML = null;
            string strErrorXML = null;
            string strParentContentRevisionID = null;
            XmlNode xnParentContentRevision = null;
            XmlNode xnPath = null;
            XmlNode xnCurrentContentRevisionID = null;
            string strCurrentContentRevisionID = null;
            string strTargetXML = null;
            XmlDocument xndSearchDoc = null;
            XmlDocument xndDigitalAssetDoc = null;
            XmlNode xnTarget = null;
            XmlNode xnSecurityPolicy = null;
            string sFilePath = null;
            ulong ulFilesize = 0;
            XmlNode xnFileSize = null;
            XmlNode xnRenditionID = null;
            ulong ulFileId = 0;
            StringBuilder sbName = null;
            string strFileExtension = null;
            string sExtension = null;
            XmlNode xnAssetRenditionFile = null;
            string strRenditionType = null;
            XmlNode xnCurrentThumbnail = null;
            string strSectionTargetXML = null;
            XmlDocument xndSectionDoc = null;
            XmlNode xnSection = null;
            XmlNode xnSectionUser = null;
            string strSectionID = null;
            CommonFunctions CommonFunctionsObj = null;
            DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            bool bUseMediaProcessor = false;
            XmlNode xnRootNode = null;
            string strPath = null;
            MediaRequestRouter oMediaRequestProcessor = null;
            StringBuilder sb_Input = null;
            string str_MetadataProcessor = null;
            string strPhotoshopFileName = null;
            try
            {
                xndSearchDoc = new XmlDocument();
                sbName = new StringBuilder();
                CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);

                #region Reading RenditionXML

                // xndSearchDoc owns the caller's XML. Every element appended later (FILESIZE,
                // ASSETRENDITIONID, the current-thumbnail or current-preview relation, the media
                // attributes) is created from this document, because XmlNode.AppendChild requires
                // the new node to belong to the same document.
                xndSearchDoc.LoadXml(RenditionXML);
                xnRootNode = xndSearchDoc.SelectSingleNode("ASSETRENDITION");

                // The text of CONTENTREVISION_RENDITION is the revision that owns the new
                // rendition. It is compared later with the asset's current revision, which decides
                // whether the current thumbnail or preview link and the XMP metadata request
                // apply.
                xnParentContentRevision = xnRootNode.SelectSingleNode("CONTENTREVISION_RENDITION");
                strParentContentRevisionID = xnParentContentRevision.InnerText;

                #endregion Reading Values from XML

                #region Searching
                // Finds the digital asset that owns the parent revision and, in the same call, the
                // asset's current revision ID. MaxResultSize 1 with ascending DIGITALASSETID means
                // the lowest matching asset ID is returned if several match.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.Init("DIGITALASSET", "ENTITY");
                SearchObj.AddFilter("CONTENTREVISIONID", OperatorValues.EQUALTO, strParentContentRevisionID, false, "DIGITALASSET.DIGITALASSET_CONTENTREVISION");
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "DIGITALASSETID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.AddFields("DIGITALASSETID", "DIGITALASSET");
                SearchObj.AddFields("CONTENTREVISIONID", "DIGITALASSET.DIGITALASSET_CURRENTREVISION");

                strTargetXML = null;

                // DoSearch fills strTargetXML by reference. A non-null ErrorXML ends the method
                // with DIGITALASSETREADFAILED, with the search error attached as detail.
                ErrorXML = SearchObj.DoSearch(ref strTargetXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETREADFAILED", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                xndDigitalAssetDoc = new XmlDocument();

                xndDigitalAssetDoc.LoadXml(strTargetXML);

                xnTarget = xndDigitalAssetDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET");

                // An empty collection means no asset links to the given revision. This is reported
                // as DIGITALASSETNOTFOUND before any file is touched.
                if (xnTarget != null)
                {
                    strDigitalassetID = xnTarget.SelectSingleNode("DIGITALASSETID").InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETNOTFOUND", this.GetType().ToString(), "CreateAssetRendition", null, null);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                // The current revision arrives through the DIGITALASSET_CURRENTREVISION relation.
                // Without it the revision comparison further down cannot be made, so the method
                // stops with CURRENTCONTENTREVISIONNOTFOUND.
                xnCurrentContentRevisionID = xndDigitalAssetDoc.SelectSingleNode("DIGITALASSETCOLLECTION/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION");

                if (xnCurrentContentRevisionID != null)
                {
                    strCurrentContentRevisionID = xnCurrentContentRevisionID.SelectSingleNode("CONTENTREVISIONID").InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_CURRENTCONTENTREVISIONNOTFOUND", this.GetType().ToString(), "CreateAssetRendition", null, null);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                #endregion Searching

                #region "Section Search"

                // Second search: the section linked to the asset with the lowest SECTIONID,
                // together with its security policy, its vault and its owner's user ID. These
                // drive the permission check, the vault mount point and the disk-space
                // bookkeeping.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", OperatorValues.EQUALTO, strDigitalassetID, false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_VAULT");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

                strSectionTargetXML = null;

                ErrorXML = SearchObj.DoSearch(ref strSectionTargetXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECTIONREADFAILED", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                xndSectionDoc = new XmlDocument();
                xndSectionDoc.LoadXml(strSectionTargetXML);
                // When the asset has no section, xnSection is null and the reads that follow
                // throw. The method then ends in the catch block with ASSETRENDITIONCREATIONFAILED
                // rather than a section-specific code.
                xnSection = xndSectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");
                strSectionID = xnSection.SelectSingleNode("SECTIONID").InnerText;
                xnSecurityPolicy = xnSection.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                xnPath = xnSection.SelectSingleNode("SECTION_VAULT/VAULT");

                // The vault node is kept whole because it is used again later for its MOUNTPOINT,
                // for the free-space check and for its VAULTID in the disk-space update.
                if (xnPath != null)
                {
                    strPath = xnPath.SelectSingleNode("MOUNTPOINT").InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_VAULTNOTFOUND", this.GetType().ToString(), "CreateAssetRendition", null, null);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                xnSectionUser = xnSection.SelectSingleNode("SECTION_OWNER/USER/USERID");

                // Checks run in the order owner, policy, permission, and each failure returns its
                // own code: SECTIONOWNERNOTFOUND, SECURITYPOLICYNOTFOUND, ACCESSDENIED. The
                // owner's user ID and the policy's POLICYDETAILS markup go to IsAccessAllowed
                // together with DW_MODIFY_PERMISSION.
                if (xnSectionUser != null)
                {
                    if (xnSecurityPolicy != null)
                    {
                        if (!SectionObj.IsAccessAllowed(xnSectionUser.InnerText, xnSecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION")) //Condition change for Policy Editor.
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ACCESSDENIED", this.GetType().ToString(), "CreateAssetRendition", null, null);
                            strOutput = ALEngineErrorObj.ErrorCollectionXML;
                            return strOutput;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "CreateAssetRendition", null, null);
                        strOutput = ALEngineErrorObj.ErrorCollectionXML;
                        return strOutput;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "CreateAssetRendition", null, null);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                #endregion "Section Search"

                #region uploading rendition file

                // The uploaded file entry. CheckforUsingMediaServer receives it by reference and
                // may replace it, so PATH is read only after that call.
                xnAssetRenditionFile = xnRootNode.SelectSingleNode("FILESYSTEM/FILE");

                // The returned flag decides whether DirectoryOperations works through the media
                // server when it measures the file.
                bUseMediaProcessor = CommonFunctionsObj.CheckforUsingMediaServer(xnPath, ref xnAssetRenditionFile);

                sFilePath = xnAssetRenditionFile.SelectSingleNode("PATH").InnerText;

                DirectoryOperationsObj = new DirectoryEngine.DirectoryOperations(UserID, Language, TenantName, bUseMediaProcessor);

                // ulFilesize receives the size that is stored in FILESIZE, checked against the
                // vault's free space and later added to the vault's used disk space.
                ErrorXML = DirectoryOperationsObj.GetFileSize(sFilePath, ref ulFilesize);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_GETFILESIZE", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                // When the vault lacks room, DISKISFULL is appended but the method does not return
                // here. The else block, which names, stores and counts the rendition, is skipped
                // entirely.
                if (!Vault.CheckIfDiskSpaceAvailable(ulFilesize, ref xnPath))
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DISKISFULL", this.GetType().ToString(), "CreateAssetRendition", null, null);
                }
                else
                {
                    // A FILESIZE supplied by the caller is kept as it is; only a missing one is
                    // filled with the measured size. UpdateAssetRendition instead overwrites an
                    // existing value.
                    if (xnRootNode.SelectSingleNode("FILESIZE") == null)
                    {
                        xnFileSize = xndSearchDoc.CreateElement("FILESIZE");
                        xnFileSize.InnerText = ulFilesize.ToString();
                        xnRootNode.AppendChild(xnFileSize);
                    }

                    xnRenditionID = xnRootNode.SelectSingleNode("ASSETRENDITIONID");

                    // A caller-supplied ASSETRENDITIONID is reused. Otherwise a new ID from
                    // UniqueID is added, and it becomes part of both the record and the rebuilt
                    // file name.
                    if (xnRenditionID == null)
                    {
                        xnRenditionID = xndSearchDoc.CreateElement("ASSETRENDITIONID");

                        UniqueID.Read(ref ulFileId);

                        xnRenditionID.InnerText = Convert.ToString(ulFileId);

                        xnRootNode.AppendChild(xnRenditionID);
                    }

                    sbName.Remove(0, sbName.Length);
                    
                    strPhotoshopFileName = xnRootNode.SelectSingleNode("NAME").InnerText;
                    // GetFileFormat returns the FILEFORMAT already present in the XML, or derives
                    // one from the file path and writes it into the node. The THUMBNAIL override
                    // below changes only the name suffix and sExtension, not the FILEFORMAT
                    // element already written.
                    strFileExtension = GetFileFormat(ref xnRootNode, sFilePath);

                    strRenditionType = xnRootNode.SelectSingleNode("RENDITIONTYPE").InnerText;

                    //For Icons or Thumbnails output image format will always be JPEG.
                    if (strRenditionType.ToUpper() == "THUMBNAIL")
                    {
                        strFileExtension = "JPEG";
                    }

                    // Names follow NAME.RENDITIONTYPE.ID with an optional extension. With NAME
                    // cover.psd, type PREVIEW and ID 9001: format JPEG gives
                    // cover.psd.PREVIEW.9001.JPEG. An empty format takes the extension from NAME
                    // and gives cover.psd.PREVIEW.9001.psd. A NAME of cover with no dot gives
                    // cover.PREVIEW.9001.
                    if (strFileExtension == "" || strFileExtension == null)
                    {
                        sExtension = string.Empty;
                        if (strPhotoshopFileName.Contains("."))
                        {
                            // GetExtension returns the text from the last dot, such as .psd, and
                            // the Substring drops the dot to leave psd. A NAME ending in a dot
                            // yields an empty string and so falls to the three-part name.
                            sExtension = Path.GetExtension(strPhotoshopFileName);
                            sExtension = sExtension.Substring(sExtension.LastIndexOf('.') + 1);
                        }

                        if (sExtension == "")
                        {
                            sbName.AppendFormat("{0}.{1}.{2}", strPhotoshopFileName, strRenditionType, xnRootNode.SelectSingleNode("ASSETRENDITIONID").InnerText);
                        }
                        else
                        {
                            sbName.AppendFormat("{0}.{1}.{2}.{3}", strPhotoshopFileName, strRenditionType, xnRootNode.SelectSingleNode("ASSETRENDITIONID").InnerText, sExtension);
                        }
                    }
                    else
                    {
                        // sExtension also goes to GetRenditionAttributes, which uses it to find
                        // the file-format record and its preview generator. For thumbnails that
                        // lookup therefore uses JPEG rather than the uploaded file's format.
                        sExtension = strFileExtension;

                        sbName.AppendFormat("{0}.{1}.{2}.{3}", strPhotoshopFileName, strRenditionType, xnRootNode.SelectSingleNode("ASSETRENDITIONID").InnerText, strFileExtension);
                    }
                    // The rebuilt name replaces NAME in the record here and, further down, the
                    // NAME of the ACTUALFILE entry, so both carry the same value in the CREATEDATA
                    // input.
                    xnRootNode.SelectSingleNode("NAME").InnerText = sbName.ToString();

                    xnAssetRenditionFile = xnRootNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");
                    // Only the FILE whose FIELDNAME is ACTUALFILE gets the vault's mount point as
                    // a MountPoint attribute and is handed to UpdateFileNode with the vault node.
                    // A failure there ends the method with MOVEFILE before any record is created.
                    if (xnAssetRenditionFile != null)
                    {
                        ((XmlElement)xnAssetRenditionFile).SetAttribute("MountPoint", strPath);

                        ErrorXML = CommonFunctionsObj.UpdateFileNode(ref xnAssetRenditionFile, xnPath);

                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_MOVEFILE", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                            strOutput = ALEngineErrorObj.ErrorCollectionXML;
                            return strOutput;
                        }

                        // The name is set after UpdateFileNode returns, so whatever that call
                        // wrote, the ACTUALFILE entry sent with CREATEDATA carries the rebuilt
                        // name.
                        xnAssetRenditionFile.SelectSingleNode("NAME").InnerText = sbName.ToString();
                    }

                    // Only a rendition on the asset's current revision becomes the asset's current
                    // thumbnail or preview; renditions of older revisions skip this step. A
                    // relation element already present in the input is left as supplied.
                    if (strParentContentRevisionID == strCurrentContentRevisionID)
                    {
                        if (strRenditionType.ToUpper() == "THUMBNAIL")
                        {
                            if (xnRootNode.SelectSingleNode("DIGITALASSET_CURRENTTHUMBNAILRENDITION") == null)
                            {
                                // The element holds the digital asset ID as text, with
                                // TYPE=RELATION and PARENTID=TRUE attributes, and goes to
                                // CREATEDATA as part of the rendition XML.
                                xnCurrentThumbnail = xndSearchDoc.CreateElement("DIGITALASSET_CURRENTTHUMBNAILRENDITION");
                                ((XmlElement)xnCurrentThumbnail).SetAttribute("TYPE", "RELATION");
                                ((XmlElement)xnCurrentThumbnail).SetAttribute("PARENTID", "TRUE");
                                xnCurrentThumbnail.InnerText = strDigitalassetID;
                                xnRootNode.AppendChild(xnCurrentThumbnail);
                            }
                        }
                        else if (strRenditionType.ToUpper() == "PREVIEW")
                        {
                            if (xnRootNode.SelectSingleNode("DIGITALASSET_CURRENTPREVIEWRENDITION") == null)
                            {
                                xnCurrentThumbnail = xndSearchDoc.CreateElement("DIGITALASSET_CURRENTPREVIEWRENDITION");
                                ((XmlElement)xnCurrentThumbnail).SetAttribute("TYPE", "RELATION");
                                ((XmlElement)xnCurrentThumbnail).SetAttribute("PARENTID", "TRUE");
                                xnCurrentThumbnail.InnerText = strDigitalassetID;
                                xnRootNode.AppendChild(xnCurrentThumbnail);
                            }
                        }
                    }


                    // Adds HEIGHT, WIDTH, DEPTH and DPI from the media processor when HEIGHT or
                    // WIDTH is missing. A non-empty return is the error collection from a failed
                    // file-format search and is returned as it is, before anything has been
                    // created.
                    strErrorXML = GetRenditionAttributes(sFilePath, sExtension, strRenditionType, ref xnRootNode, ref xndSearchDoc);

                    if (!string.IsNullOrEmpty(strErrorXML))
                        return strErrorXML;

                    // RenditionXML is overwritten with the enriched XML before the create call, so
                    // the caller's variable holds that XML even if CREATEDATA then fails.
                    RenditionXML = xnRootNode.OuterXml;
                    //Updating assetrendition information.
                    QMQueueObj = new OperationQueue();
                    OMIObj = new OMInterface(UserID, Language, TenantName);

                    OperObj = new Operation("ENTITY", "CREATEDATA");
                    OperObj.AddParameter("INPUTXML", RenditionXML);
                    QMQueueObj.AddOperation(OperObj);

                    strInputXML = QMQueueObj.Xml;

                    // Execute takes the queue XML by reference and leaves the output in the same
                    // variable. That output becomes RenditionXML, and a non-null error ends with
                    // ASSETRENDITIONCREATIONFAILED.
                    ErrorXML = OMIObj.Execute(ref strInputXML);

                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONCREATIONFAILED", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                        strOutput = ALEngineErrorObj.ErrorCollectionXML;
                        return strOutput;
                    }

                    RenditionXML = strInputXML;

                    // The UpdateVaultDiskSpace attribute on the root controls the vault
                    // bookkeeping. A missing or empty attribute counts as TRUE, and any value
                    // other than FALSE, compared without regard to case, adds ulFilesize to the
                    // vault's used space.
                    string str_UpdateVaultDiskSpace = ((XmlElement)xnRootNode).GetAttribute("UpdateVaultDiskSpace");

                    if (string.IsNullOrEmpty(str_UpdateVaultDiskSpace))
                        str_UpdateVaultDiskSpace = "TRUE";

                    if (string.Compare(str_UpdateVaultDiskSpace, "FALSE", true) != 0)
                    {
                        // GetTotalUsedDiskSpaceXml builds an UPDATE record for the vault named by
                        // VAULTID with the ADD action. When that call reports an error, the update
                        // is skipped without an error entry and the create still succeeds; only a
                        // failed Execute is reported.
                        ErrorXML = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(xnPath.SelectSingleNode("VAULTID").InnerText, ulFilesize, "ADD", ref strOutputXML);

                        if (String.IsNullOrEmpty(ErrorXML))
                        {
                            QMQueueObj = new OperationQueue();

                            OperObj = new Operation("ENTITY", "UPDATE");
                            OperObj.AddParameter("INPUTXML", strOutputXML);
                            QMQueueObj.AddOperation(OperObj);

                            strInputXML = QMQueueObj.Xml;

                            ErrorXML = OMIObj.Execute(ref strInputXML);

                            if (ErrorXML != null)
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_UPDATEVAULTTOTALUSEDDISKSPACEFAILED", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                                strOutput = ALEngineErrorObj.ErrorCollectionXML;
                                return strOutput;
                            }
                        }
                    }

                    // The CREATEDATA output passes through processReturnXML before it reaches the
                    // caller in RenditionXML.
                    RenditionXML = CommonFunctions.processReturnXML(RenditionXML, "CREATEDATA");
                }

                // For original renditions of the current revision, request the media processor
                // to update the facet information from the file's metadata.

                if (strRenditionType.ToUpper() == "ORIGINAL" && !string.IsNullOrEmpty(sFilePath) && strParentContentRevisionID == strCurrentContentRevisionID && CommonFunctions.IsXMPSupportRequired(TenantName))
                {
                    // This step runs only for ORIGINAL renditions that have a file path, belong to
                    // the current revision, and whose tenant needs XMP support. GetXMPProcessor
                    // names the metadata processor for the file; an error from it is returned as
                    // it is, not wrapped in the collection.
                    ErrorXML = CommonFunctionsObj.GetXMPProcessor(sFilePath, ref str_MetadataProcessor);
                    if (ErrorXML != null)
                    {
                        return ErrorXML;
                    }

                    // An empty processor name means no request is sent, and the method goes on to
                    // succeed.
                    if (!string.IsNullOrEmpty(str_MetadataProcessor))
                    {
                        #region Run XMPProcessor - UPDATE_FACETINFO_FROM_FILEINFO on this file as part of this operation asynchronously

                        // The request is an INPUT document naming the
                        // UPDATE_FACETINFO_FROM_FILEINFO operation, the asset, the processor and
                        // the file path, with ISFILEONMEDIASERVER fixed to FALSE. It is sent to
                        // the XMPProcessor queue, and a failed send returns
                        // XMPUPDATEREQUEST_FAILED.
                        sb_Input = new StringBuilder(256);
                        oMediaRequestProcessor = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");

                        // Request XMP processor to update operation status
                        sb_Input.Append("<INPUT>");
                        sb_Input.Append("<USERID>" + UserID + "</USERID>");
                        sb_Input.Append("<SESSIONID>" + SessionID + "</SESSIONID>");
                        sb_Input.Append("<TENANTNAME>" + TenantName + "</TENANTNAME>");
                        sb_Input.Append("<LANGUAGE>" + Language + "</LANGUAGE>");
                        sb_Input.Append("<OPERATION>UPDATE_FACETINFO_FROM_FILEINFO</OPERATION>");
                        sb_Input.Append("<DIGITALASSETID>" + strDigitalassetID + "</DIGITALASSETID>");
                        sb_Input.Append("<METADATAPROCESSOR>" + str_MetadataProcessor + "</METADATAPROCESSOR>");
                        sb_Input.Append("<FILEPATH>" + sFilePath + "</FILEPATH>");
                        sb_Input.Append("<ISFILEONMEDIASERVER>FALSE</ISFILEONMEDIASERVER>");
                        sb_Input.Append("</INPUT>");

                        ErrorXML = oMediaRequestProcessor.SendRequestToMediaProcessor(sb_Input.ToString(), "XMPProcessor", "1", null);

                        if (!string.IsNullOrEmpty(ErrorXML))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_XMPUPDATEREQUEST_FAILED", this.GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }

                        #endregion Run XMPProcessor - UPDATE_FACETINFO_FROM_FILEINFO on this file as part of this operation asynchronously
                    }
                }

                #endregion uploading rendition file
            }
            catch (Exception ex)
            {
                // Any exception, including those caused by missing XML nodes, appends
                // ASSETRENDITIONCREATIONFAILED with the exception attached, logs the exception XML
                // for the tenant and returns the error collection.
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONCREATIONFAILED", this.GetType().ToString(), "CreateAssetRendition", ex, null);
                strOutput = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, strOutput);
                strOutput = ALEngineErrorObj.ErrorCollectionXML;
                return strOutput;
            }
            // Null signals success; the result travels back to the caller through RenditionXML.
            return null;
        }

        #region update
        /// <summary>
        /// Updates an existing rendition described by RenditionXML, whose root must carry
        /// ASSETRENDITIONID. Unlike create, it finds the revision and asset from the rendition
        /// itself, overwrites FILESIZE with the new file's size, reads media attributes only when
        /// ISFILEUPDATED is true, and moves the vault's used space from the old size to the new
        /// one. Returns null on success, otherwise the error collection XML. The caller's string is
        /// not changed, because it is passed by value.
        /// </summary>
        public string UpdateAssetRendition(string RenditionXML)
        {            
            string strErrorXML = null;
            string strOutput = null;
            string strOutputXML = null;
            XmlNode xnCurrentRevisionCollection = null;
            string strDigitalAssetID = null;
            string strRenditionID = null;
            XmlNode xnCurrentRendition_Revision = null;
            string strTargetXML = null;
            XmlDocument xndDoc = null;
            XmlDocument xndRevisionDoc = null;
            XmlNode xnSecurityPolicy = null;
            XmlNode xnPath = null;
            string sFilePath = null;
            ulong ulFilesize = 0;
            XmlNode xnFileSize = null;
            ulong ulOldFilesize = 0;
            string strOldFilesize = null;
            string strSectionTargetXML = null;
            XmlDocument xndSectionDoc = null;
            XmlNode xnSection = null;
            XmlNode xnSectionUser = null;
            string strSectionID = null;
            CommonFunctions CommonFunctionsObj = null;
            StringBuilder sbName = null;
            string strFileExtension = null;
            string sExtension = null;
            XmlNode xnAssetRenditionFile = null;
            string strRenditionType = null;
            DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            bool bUseMediaProcessor = false;
            StringBuilder sb_SearchFilter = null;
            XmlNode xnRootNode = null;
            string CurrentContentRevisionID = null;
            string ParentContentRevisionID = null;
            string str_MetadataProcessor = null;
            string strIsFileUpdated = null;
            XmlNode xnSectionTargetNodeFileSystem = null;
            string strPhotoshopFileName = null;
            MediaRequestRouter oMediaRequestProcessor = null;
            StringBuilder sb_Input = null;
            

            try
            {
                xndDoc = new XmlDocument();
                sbName = new StringBuilder();
                CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
                sb_SearchFilter = new StringBuilder(256);
                OMIObj = new OMInterface(UserID, Language, TenantName);
                
                xndDoc.LoadXml(RenditionXML);
                xnRootNode = xndDoc.SelectSingleNode("ASSETRENDITION");
                strRenditionID = xnRootNode.SelectSingleNode("ASSETRENDITIONID").InnerText;

                // ISFILEUPDATED defaults to TRUE when it is absent or empty. FALSE, in any case,
                // lets a metadata-only update through the file block even without
                // FILESYSTEM/FILE/PATH, and it skips the media attribute reading.
                strIsFileUpdated = ((XmlElement)xnRootNode).GetAttribute("ISFILEUPDATED", "");
                if (string.IsNullOrEmpty(strIsFileUpdated))
                    strIsFileUpdated = "TRUE";

                // A single hierarchical query, starting from the CONTENTREVISION linked to this
                // rendition, returns the revision ID, its asset ID, the asset's current revision
                // ID and the rendition FILESIZE. It replaces the two searches that create uses.
                // AUTHORIZATIONREQUIRED is FALSE; access is decided by the section check below.
                sb_SearchFilter.AppendFormat(@"<SEARCH>
                                                <SESSIONINFO TenantName='{0}' Language='{1}' UserID='{2}' SessionID='{3}'/>
                                                <TARGETOBJECT>CONTENTREVISION</TARGETOBJECT>
                                                <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
                                                <TARGETENTITY>
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>ASSETRENDITIONID</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>{4}</EXPRESSIONVALUE>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>  
                                                            <RELATIONSHIPNAME>CONTENTREVISION_RENDITION</RELATIONSHIPNAME>    
                                                        </FILTER>
                                                    </FILTERLIST>		                                                
                                                    <SELECTLIST>
	                                                        <EXPRESSION>
		                                                        <FIELDNAME>CONTENTREVISIONID</FIELDNAME>
		                                                        <ALIAS>CONTENTREVISIONID</ALIAS>
	                                                        </EXPRESSION>
                                                    </SELECTLIST>
                                                    <RELATIONSHIP NAME='DIGITALASSET_CONTENTREVISION'>
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>DIGITALASSETID</FIELDNAME>
			                                                    <ALIAS>DIGITALASSETID</ALIAS>
		                                                    </EXPRESSION>
	                                                    </SELECTLIST>
                                                        <RELATIONSHIP NAME='DIGITALASSET_CURRENTREVISION'>
	                                                        <SELECTLIST>
		                                                        <EXPRESSION>
			                                                        <FIELDNAME>CONTENTREVISIONID</FIELDNAME>
			                                                        <ALIAS>CONTENTREVISIONID</ALIAS>
		                                                        </EXPRESSION>
	                                                        </SELECTLIST>
                                                        </RELATIONSHIP>   
                                                    </RELATIONSHIP>  
                                                    <RELATIONSHIP NAME='CONTENTREVISION_RENDITION'>
	                                                    <SELECTLIST>
		                                                    <EXPRESSION>
			                                                    <FIELDNAME>FILESIZE</FIELDNAME>
			                                                    <ALIAS>FILESIZE</ALIAS>
		                                                    </EXPRESSION>
	                                                    </SELECTLIST>
                                                    </RELATIONSHIP>    
                                                </TARGETENTITY> 
                                            </SEARCH>", TenantName, Language, UserID, SessionID, strRenditionID);

                strTargetXML = null;
                // GetHierarchialData fills strTargetXML by reference. A non-null error ends the
                // method with DIGITALASSETREADFAILED.
                ErrorXML = OMIObj.GetHierarchialData(sb_SearchFilter.ToString(), ref strTargetXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETREADFAILED", this.GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }
                xndRevisionDoc = new XmlDocument();
                xndRevisionDoc.LoadXml(strTargetXML);

                xnCurrentRevisionCollection = xndRevisionDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION");

                // An empty result for the rendition ID ends the method with
                // CONTENTREVISIONNOTFOUND. Under a found revision, the asset and current-revision
                // nodes are read without checks, so a missing one throws into the catch block.
                if (xnCurrentRevisionCollection != null)
                {                    
                    ParentContentRevisionID = xnCurrentRevisionCollection.SelectSingleNode("CONTENTREVISIONID").InnerText;
                    strDigitalAssetID = xnCurrentRevisionCollection.SelectSingleNode("DIGITALASSET_CONTENTREVISION/DIGITALASSET/DIGITALASSETID").InnerText;
                    CurrentContentRevisionID = xnCurrentRevisionCollection.SelectSingleNode("DIGITALASSET_CONTENTREVISION/DIGITALASSET/DIGITALASSET_CURRENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_CONTENTREVISIONNOTFOUND", this.GetType().ToString(), "UpdateAssetRendition", null, null);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                // The first FILESIZE found under the revision's CONTENTREVISION_RENDITION relation
                // is taken as the old size. TryParse leaves 0 when the text is not a valid
                // unsigned number, but strOldFilesize stays non-empty, so the DELETE step below
                // still runs, with 0.
                xnCurrentRendition_Revision = xndRevisionDoc.SelectSingleNode("CONTENTREVISIONCOLLECTION/CONTENTREVISION/CONTENTREVISION_RENDITION/ASSETRENDITION/FILESIZE");

                if (xnCurrentRendition_Revision != null && !string.IsNullOrEmpty(xnCurrentRendition_Revision.InnerText))
                {
                    strOldFilesize = xnCurrentRendition_Revision.InnerText;
                    UInt64.TryParse(strOldFilesize, out ulOldFilesize);
                    xnCurrentRendition_Revision = null;
                }

                // Same section lookup and permission chain as in CreateAssetRendition, keyed by
                // the asset found above, with the error entries naming UpdateAssetRendition.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.Init("SECTION", "ENTITY");
                SearchObj.AddFilter("DIGITALASSETID", OperatorValues.EQUALTO, strDigitalAssetID, false, "SECTION.SECTION_DIGITALASSET");
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "SECTIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_SECURITYPOLICY");
                SearchObj.AddFields("ENTITY", null, "SECTION.SECTION_VAULT");
                SearchObj.AddFields("USERID", "SECTION.SECTION_OWNER");

                strSectionTargetXML = null;

                ErrorXML = SearchObj.DoSearch(ref strSectionTargetXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECTIONREADFAILED", this.GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                xndSectionDoc = new XmlDocument();
                xndSectionDoc.LoadXml(strSectionTargetXML);

                xnSection = xndSectionDoc.SelectSingleNode("SECTIONCOLLECTION/SECTION");

                strSectionID = xnSection.SelectSingleNode("SECTIONID").InnerText;
                xnSecurityPolicy = xnSection.SelectSingleNode("SECTION_SECURITYPOLICY/SECURITYPOLICY");
                // The vault node is not checked here. When it is missing, the later free-space
                // check and the VAULTID reads throw and end in the catch block.
                xnPath = xnSection.SelectSingleNode("SECTION_VAULT/VAULT");
                xnSectionUser = xnSection.SelectSingleNode("SECTION_OWNER/USER/USERID");

                if (xnSectionUser != null)
                {
                    if (xnSecurityPolicy != null)
                    {
                        if (!SectionObj.IsAccessAllowed(xnSectionUser.InnerText, xnSecurityPolicy.SelectSingleNode("POLICYDETAILS").InnerXml, "DW_MODIFY_PERMISSION")) //Condition change for Policy Editor.
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ACCESSDENIED", this.GetType().ToString(), "UpdateAssetRendition", null, null);
                            strOutput = ALEngineErrorObj.ErrorCollectionXML;
                            return strOutput;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECURITYPOLICYNOTFOUND", this.GetType().ToString(), "UpdateAssetRendition", null, null);
                        strOutput = ALEngineErrorObj.ErrorCollectionXML;
                        return strOutput;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SECTIONOWNERNOTFOUND", this.GetType().ToString(), "UpdateAssetRendition", null, null);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                #region uploading rendition file

                // blnDiskIsFull stays false unless a new file fails the space check. When it is
                // true, naming and storing are skipped and only the DISKISFULL entry remains.
                bool blnDiskIsFull = false;

                // The block runs when a new file path is supplied or ISFILEUPDATED is False. An
                // update with neither condition changes nothing in the record or the vault.
                if (xnRootNode.SelectSingleNode("FILESYSTEM/FILE/PATH") != null || (string.Compare(strIsFileUpdated, "False", true) == 0))
                {
                    blnDiskIsFull = false;

                    if (xnRootNode.SelectSingleNode("FILESYSTEM/FILE/PATH") != null)
                    {
                        xnSectionTargetNodeFileSystem = xnRootNode.SelectSingleNode("FILESYSTEM/FILE");

                        // CheckforUsingMediaServer may replace the file node, so PATH is read from
                        // the node it leaves behind.
                        bUseMediaProcessor = CommonFunctionsObj.CheckforUsingMediaServer(xnPath, ref xnSectionTargetNodeFileSystem);

                        sFilePath = xnSectionTargetNodeFileSystem.SelectSingleNode("PATH").InnerText;

                        DirectoryOperationsObj = new DirectoryEngine.DirectoryOperations(UserID, Language, TenantName, bUseMediaProcessor);

                        ErrorXML = DirectoryOperationsObj.GetFileSize(sFilePath, ref ulFilesize);
                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_GETFILESIZE", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                            strOutput = ALEngineErrorObj.ErrorCollectionXML;
                            return strOutput;
                        }

                        if (!Vault.CheckIfDiskSpaceAvailable(ulFilesize, ref xnPath))
                        {
                            blnDiskIsFull = true;
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DISKISFULL", this.GetType().ToString(), "UpdateAssetRendition", null, null);
                        }
                        else
                        {
                            // Here an existing FILESIZE is overwritten, so the record carries the
                            // measured size of the new file, and the same value is the one added
                            // to the vault below.
                            if (xnRootNode.SelectSingleNode("FILESIZE") == null)
                            {
                                xnFileSize = xndDoc.CreateElement("FILESIZE");
                                xnFileSize.InnerText = ulFilesize.ToString();
                                xnRootNode.AppendChild(xnFileSize);
                            }
                            else
                            {
                                xnRootNode.SelectSingleNode("FILESIZE").InnerText = ulFilesize.ToString();
                            }
                        }
                    }
                    
                    // This block also runs when no path was given (ISFILEUPDATED False). In that
                    // case sFilePath is null and ulFilesize is 0, so GetFileFormat has to work
                    // from a FILEFORMAT already present in the XML, since there is no path to
                    // derive one from.
                    if (!blnDiskIsFull)
                    {
                        sbName.Remove(0, sbName.Length);
                        
                        strPhotoshopFileName = xnRootNode.SelectSingleNode("NAME").InnerText;
                        strFileExtension = GetFileFormat(ref xnRootNode, sFilePath);

                        strRenditionType = xnRootNode.SelectSingleNode("RENDITIONTYPE").InnerText;

                        //For Icons and Thumbnails output image format will always be JPEG.
                        if (strRenditionType.ToUpper() == "THUMBNAIL")
                        {
                            strFileExtension = "JPEG";
                        }

                        // Same NAME.RENDITIONTYPE.ID naming with an optional extension as on
                        // create. strRenditionID and the node's ASSETRENDITIONID text hold the
                        // same value here.
                        if (strFileExtension == "" || strFileExtension == null)
                        {
                            sExtension = string.Empty;
                            if (strPhotoshopFileName.Contains("."))
                            {
                                sExtension = Path.GetExtension(strPhotoshopFileName);
                                sExtension = sExtension.Substring(sExtension.LastIndexOf('.') + 1);
                            }

                            if (sExtension == "")
                            {
                                sbName.AppendFormat("{0}.{1}.{2}", strPhotoshopFileName, strRenditionType, xnRootNode.SelectSingleNode("ASSETRENDITIONID").InnerText);
                            }
                            else
                            {
                                sbName.AppendFormat("{0}.{1}.{2}.{3}", strPhotoshopFileName, strRenditionType, xnRootNode.SelectSingleNode("ASSETRENDITIONID").InnerText, sExtension);
                            }
                        }
                        else
                        {
                            sExtension = strFileExtension;

                            sbName.AppendFormat("{0}.{1}.{2}.{3}", strPhotoshopFileName, strRenditionType, strRenditionID, strFileExtension);
                        }
                        xnRootNode.SelectSingleNode("NAME").InnerText = sbName.ToString();

                        // Only the NAME of the ACTUALFILE entry changes. Unlike create, no
                        // MountPoint attribute is set and UpdateFileNode is not called.
                        xnAssetRenditionFile = xnRootNode.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");
                        if (xnAssetRenditionFile != null)
                        {
                            xnAssetRenditionFile.SelectSingleNode("NAME").InnerText = sbName.ToString();
                        }

                        // Media attributes are re-read only for a changed file, so a metadata-only
                        // update keeps the stored HEIGHT, WIDTH, DEPTH and DPI.
                        // GetRenditionAttributes itself acts only when HEIGHT or WIDTH is missing
                        // from the XML, so values a caller sends are saved unchanged.
                        if (string.Compare(strIsFileUpdated, "True", true) == 0)
                        {
                            strErrorXML = GetRenditionAttributes(sFilePath, sExtension, strRenditionType, ref xnRootNode, ref xndDoc);

                            if (!string.IsNullOrEmpty(strErrorXML))
                                return strErrorXML;
                        }

                        RenditionXML = xnRootNode.OuterXml;

                        //Updating assetrendition information.
                        QMQueueObj = new OperationQueue();

                        // UPDATEDATA writes the rebuilt record. Its output text is not returned to
                        // the caller, and a failure ends with ASSETRENDITIONUPDATIONFAILED.
                        OperObj = new Operation("ENTITY", "UPDATEDATA");

                        OperObj.AddParameter("INPUTXML", RenditionXML);

                        QMQueueObj.AddOperation(OperObj);

                        strOutputXML = QMQueueObj.Xml;

                        ErrorXML = OMIObj.Execute(ref strOutputXML);

                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONUPDATIONFAILED", this.GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                            strOutput = ALEngineErrorObj.ErrorCollectionXML;
                            return strOutput;
                        }


                        QMQueueObj = new OperationQueue();

                        string strTotalUsedDiskSpace = null;

                        // Vault bookkeeping runs only when the XML has FILESYSTEM. When an old
                        // size is known, a DELETE request for it is executed first and must
                        // succeed; then an ADD request for the new size is queued. For an old size
                        // of 2000 and a new one of 3500, the vault receives a DELETE of 2000 and
                        // then an ADD of 3500.
                        if (xnRootNode.SelectSingleNode("FILESYSTEM") != null)
                        {
                            if (!String.IsNullOrEmpty(strOldFilesize))
                            {
                                ErrorXML = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(xnPath.SelectSingleNode("VAULTID").InnerText, ulOldFilesize, "DELETE", ref strTotalUsedDiskSpace);

                                if (String.IsNullOrEmpty(ErrorXML) && !String.IsNullOrEmpty(strTotalUsedDiskSpace))
                                {
                                    QMQueueObj = new OperationQueue();

                                    OperObj = new Operation("ENTITY", "UPDATE");
                                    OperObj.AddParameter("INPUTXML", strTotalUsedDiskSpace);
                                    QMQueueObj.AddOperation(OperObj);
                                    // Cleared before the same variable is reused as the ref target
                                    // of the ADD call, so the DELETE text cannot be queued twice.
                                    strTotalUsedDiskSpace = null;

                                    strOutputXML = QMQueueObj.Xml;
                                    OMIObj = new OMInterface(UserID, Language, TenantName);
                                    ErrorXML = OMIObj.Execute(ref strOutputXML);

                                    if (ErrorXML != null)
                                    {
                                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_VAULTTOTLAUSEDDISKSPACEUPDATIONFAILED", this.GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                                        strOutput = ALEngineErrorObj.ErrorCollectionXML;
                                        return strOutput;
                                    }
                                }
                            }

                            // A fresh queue holds at most the ADD operation. When the ADD XML
                            // could not be built, or FILESYSTEM is absent, the queue stays empty
                            // but is still executed below.
                            QMQueueObj = new OperationQueue();

                            ErrorXML = CommonFunctionsObj.GetTotalUsedDiskSpaceXml(xnPath.SelectSingleNode("VAULTID").InnerText, ulFilesize, "ADD", ref strTotalUsedDiskSpace);

                            if (String.IsNullOrEmpty(ErrorXML) && !String.IsNullOrEmpty(strTotalUsedDiskSpace))
                            {
                                OperObj = new Operation("ENTITY", "UPDATE");
                                OperObj.AddParameter("INPUTXML", strTotalUsedDiskSpace);
                                QMQueueObj.AddOperation(OperObj);
                            }
                        }

                        strOutputXML = QMQueueObj.Xml;

                        OMIObj = new OMInterface(UserID, Language, TenantName);

                        // Executed with a new OMInterface. A non-null error ends with
                        // VAULTTOTLAUSEDDISKSPACEUPDATIONFAILED, after the rendition record itself
                        // has already been updated.
                        ErrorXML = OMIObj.Execute(ref strOutputXML);

                        if (ErrorXML != null)
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_VAULTTOTLAUSEDDISKSPACEUPDATIONFAILED", this.GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                            strOutput = ALEngineErrorObj.ErrorCollectionXML;
                            return strOutput;
                        }
                    }


                }

                // For original renditions of the current revision, request the media processor
                // to update the facet information from the file's metadata.

                if (strRenditionType.ToUpper() == "ORIGINAL" && !string.IsNullOrEmpty(sFilePath) && ParentContentRevisionID == CurrentContentRevisionID && CommonFunctions.IsXMPSupportRequired(TenantName))
                {
                    // Same XMP request as in create, keyed by the revision IDs from the
                    // hierarchical search. sFilePath is set only when a new PATH was given, so
                    // metadata-only updates send no request.
                    ErrorXML = CommonFunctionsObj.GetXMPProcessor(sFilePath, ref str_MetadataProcessor);
                    if (ErrorXML != null)
                    {
                        return ErrorXML;
                    }

                    if (!string.IsNullOrEmpty(str_MetadataProcessor))
                    {
                        #region Run XMPProcessor - UPDATE_FACETINFO_FROM_FILEINFO on this file as part of this operation asynchronously

                        sb_Input = new StringBuilder(256);
                        oMediaRequestProcessor = new MediaRequestRouter(TenantName, UserID.ToString(), SessionID.ToString(), Language, "DAM");

                        // Request XMP processor to update operation status
                        sb_Input.Append("<INPUT>");
                        sb_Input.Append("<USERID>" + UserID + "</USERID>");
                        sb_Input.Append("<SESSIONID>" + SessionID + "</SESSIONID>");
                        sb_Input.Append("<TENANTNAME>" + TenantName + "</TENANTNAME>");
                        sb_Input.Append("<LANGUAGE>" + Language + "</LANGUAGE>");
                        sb_Input.Append("<OPERATION>UPDATE_FACETINFO_FROM_FILEINFO</OPERATION>");
                        sb_Input.Append("<DIGITALASSETID>" + strDigitalAssetID + "</DIGITALASSETID>");
                        sb_Input.Append("<METADATAPROCESSOR>" + str_MetadataProcessor + "</METADATAPROCESSOR>");
                        sb_Input.Append("<FILEPATH>" + sFilePath + "</FILEPATH>");
                        sb_Input.Append("<ISFILEONMEDIASERVER>FALSE</ISFILEONMEDIASERVER>");
                        sb_Input.Append("</INPUT>");

                        ErrorXML = oMediaRequestProcessor.SendRequestToMediaProcessor(sb_Input.ToString(), "XMPProcessor", "1", null);

                        if (!string.IsNullOrEmpty(ErrorXML))
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_DIGITALASSET_STAMPING_XMPUPDATEREQUEST_FAILED", this.GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }

                        #endregion Run XMPProcessor - UPDATE_FACETINFO_FROM_FILEINFO on this file as part of this operation asynchronously
                    }
                }

                #endregion uploading rendition file
            }
            catch (Exception ex)
            {
                // Any exception appends ASSETRENDITIONUPDATIONFAILED with the exception attached,
                // logs the exception XML for the tenant and returns the collection.
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONUPDATIONFAILED", this.GetType().ToString(), "UpdateAssetRendition", ex, null);
                strOutput = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, strOutput);
                strOutput = ALEngineErrorObj.ErrorCollectionXML;
                return strOutput;
            }
            // Null signals success.
            return null;
        }

        #endregion update

        /// <summary>
        /// Renders highresolution images into required formats
        /// </summary>
        /// <param name="AssetRenditionID">Digital asset ID of high resolution image</param>
        /// <param name="TargetHeight">Expected output image height</param>
        /// <param name="TargetWidth">Expected output image width</param>
        /// <param name="TargetDPI">Expected output image DPI</param>
        /// <param name="TargetFormat">Expected output image extension</param>
        /// <param name="UseLongest">If TRUE, uses longest side for dynamic resizing. If FALSE, uses target height and width</param>
        /// <param name="RenderedFilePath">Path of dynamically rendered file</param>
        /// <returns>Operation result</returns>
        public string DynamicRendering(ulong AssetRenditionID, int TargetHeight, int TargetWidth, int TargetDPI, string TargetFormat, bool UseLongest, out string RenderedFilePath)
        {
            // Renders a stored rendition into a new file under DefaultPath\Dynamic Previews and
            // returns its path through RenderedFilePath. The return value is the error collection,
            // so any earlier error on this instance is returned as well. With UseLongest,
            // TargetHeight is read as the size of the longest side, and both targets are
            // recomputed from the stored dimensions.
            string strOutputXML = null;
            XmlDocument xndSearchDoc = null;
            XmlNode xnAssetRendition = null;
            string strOutput = null;
            string strFilePath = null;
            XmlNode xnFile = null;
            StringBuilder sbPath = null;
            ulong ulUniqueID = 0;
            string strNewFilePath = null;
            bool bMediaProcessorIsinSameMachine = false;
            string strDefaultPath = null;
            int iOriginalImageHeight = 0;
            int iOriginalImageWidth = 0;
            string strAssetRenditionID = null;
            DynamicRendering objDynamicRendering = null;
            CommonFunctions CommonFunctionsObj = null;
            DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;
            bool blnUseMediaProcessor = false;
            string strFileExtension = null;
            string strAttributeXML = null;
            string strTargetFilePath = null;
            string strRenditionType = null;

            try
            {
                // Assigned first so that every return path, including the early errors, leaves
                // RenderedFilePath null unless rendering succeeds.
                RenderedFilePath = null;

                // Whether the tenant's media server is active decides how the renderer and
                // DirectoryOperations handle file paths.
                blnUseMediaProcessor = ALCommon.IsMediaServerActivated(TenantName);
                objDynamicRendering = new DynamicRendering(UserID, SessionID, Language, TenantName, blnUseMediaProcessor);
                sbPath = new StringBuilder();
                CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
                DirectoryOperationsObj = new DirectoryEngine.DirectoryOperations(UserID, Language, TenantName, blnUseMediaProcessor);

                // Looks up the rendition by ID, with its stored HEIGHT, WIDTH and FILEFORMAT and
                // the ACTUALFILE entry including its file details.
                SearchObj = new SearchHelper(UserID, Language, TenantName);
                SearchObj.Init("ASSETRENDITION", "ENTITY");
                SearchObj.AddFilter("ASSETRENDITIONID", OperatorValues.EQUALTO, AssetRenditionID.ToString(), false, "ASSETRENDITION");
                SearchObj.SearchAllFacets = false;
                SearchObj.SortColumnName = "ASSETRENDITIONID";
                SearchObj.SortOrder = "ASC";
                SearchObj.MaxResultSize = 1;
                SearchObj.AddFields("HEIGHT", "ASSETRENDITION");
                SearchObj.AddFields("WIDTH", "ASSETRENDITION");
                SearchObj.AddFields("FILEFORMAT", "ASSETRENDITION");
                SearchObj.AddFields("ENTITY", "ACTUALFILE", "ASSETRENDITION", true, false, true, OMFileTransferMode.Normal);

                strOutputXML = null;
                ErrorXML = SearchObj.DoSearch(ref strOutputXML);

                if (ErrorXML != null)
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONREADFAILED", this.GetType().ToString(), "DynamicRendering", null, ErrorXML);
                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                    return strOutput;
                }

                xndSearchDoc = new XmlDocument();
                xndSearchDoc.LoadXml(strOutputXML);
                xnAssetRendition = xndSearchDoc.SelectSingleNode("ASSETRENDITIONCOLLECTION/ASSETRENDITION");

                if (xnAssetRendition != null)
                {
                    // The stored format is the extension later given to GetRenditionAttributes for
                    // finding the file-format record.
                    strFileExtension = xnAssetRendition.SelectSingleNode("FILEFORMAT").InnerText;

                    if (UseLongest)
                    {
                        // Convert.ToInt32 throws FormatException on empty or non-numeric text,
                        // which the catch turns into RENDITIONGENERATIONFAILED.
                        iOriginalImageHeight = Convert.ToInt32(xnAssetRendition.SelectSingleNode("HEIGHT").InnerText);
                        iOriginalImageWidth = Convert.ToInt32(xnAssetRendition.SelectSingleNode("WIDTH").InnerText);
                        // When either stored size is zero or negative, the sizes are read from the
                        // stored file and saved to the record before scaling.
                        if (iOriginalImageHeight <= 0 || iOriginalImageWidth <= 0)
                        {
                            // The attribute document holds only ASSETRENDITIONID, so
                            // GetRenditionAttributes always finds HEIGHT and WIDTH missing, and
                            // the UPDATEDATA below changes only the fields it adds.
                            StringBuilder sb_AttributeXML = new StringBuilder(100);
                            sb_AttributeXML.AppendFormat(
                                                        @"<ASSETRENDITION>
                                                            <ASSETRENDITIONID>{0}</ASSETRENDITIONID>                                                            
                                                        </ASSETRENDITION>", AssetRenditionID.ToString());

                            XmlDocument oAttributeDoc = new XmlDocument();
                            oAttributeDoc.LoadXml(sb_AttributeXML.ToString());

                            XmlNode oAttributeNode = oAttributeDoc.DocumentElement;

                            if (xnAssetRendition.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']/PATH") != null && !string.IsNullOrEmpty(xnAssetRendition.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']/PATH").InnerText))
                            {
                                // strRenditionType has not been set in this method, so
                                // RenditionType reaches GetRenditionAttributes as null. A non-null
                                // return is the file-format search error.
                                ErrorXML = GetRenditionAttributes(xnAssetRendition.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']/PATH").InnerText, strFileExtension, strRenditionType, ref oAttributeNode, ref oAttributeDoc);

                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONREADFAILED", this.GetType().ToString(), "DynamicRendering", null, ErrorXML);
                                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                                    return strOutput;
                                }

                                strAttributeXML = oAttributeNode.OuterXml;

                                OMIObj = new OMInterface(UserID, Language, TenantName);

                                QMQueueObj = new OperationQueue();

                                OperObj = new Operation("ENTITY", "UPDATEDATA");

                                OperObj.AddParameter("INPUTXML", strAttributeXML);

                                QMQueueObj.AddOperation(OperObj);

                                strOutputXML = QMQueueObj.Xml;

                                ErrorXML = OMIObj.Execute(ref strOutputXML);

                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONUPDATIONFAILED", this.GetType().ToString(), "UpdateAssetRendition", null, ErrorXML);
                                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                                    return strOutput;
                                }

                                // The stored sizes are replaced only by sizes the processor
                                // actually produced; otherwise the old values go on to
                                // GetTargetAttributes.
                                if (oAttributeNode.SelectSingleNode("HEIGHT") != null && !string.IsNullOrEmpty(oAttributeNode.SelectSingleNode("HEIGHT").InnerText) && oAttributeNode.SelectSingleNode("WIDTH") != null && !string.IsNullOrEmpty(oAttributeNode.SelectSingleNode("WIDTH").InnerText))
                                {
                                    iOriginalImageHeight = Convert.ToInt32(oAttributeNode.SelectSingleNode("HEIGHT").InnerText);
                                    iOriginalImageWidth = Convert.ToInt32(oAttributeNode.SelectSingleNode("WIDTH").InnerText);
                                }
                            }
                        }
                        // TargetHeight doubles as the longest-side size: it goes in as
                        // TargetAttribute and both targets come back scaled. For a stored size of
                        // 800 wide by 400 high and a TargetHeight of 200, the result is width 200
                        // and height 100.
                        GetTargetAttributes(iOriginalImageHeight, iOriginalImageWidth, TargetHeight, ref TargetHeight, ref TargetWidth);
                    }

                    if (xnAssetRendition.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']") != null)
                    {
                        xnFile = xnAssetRendition.SelectSingleNode("FILESYSTEM/FILE[FIELDNAME='ACTUALFILE']");

                        if (xnFile.SelectSingleNode("PATH") != null)
                        {
                            // CopyFileToMediaServer takes the ACTUALFILE node by reference and may
                            // change it, so PATH is read afterwards.
                            CommonFunctionsObj.CopyFileToMediaServer(ref xnFile);

                            strFilePath = xnFile.SelectSingleNode("PATH").InnerText;

                            // bMediaProcessorIsinSameMachine is initialised to false and not
                            // changed in this method, so this branch runs whenever the file has a
                            // PATH.
                            if (!bMediaProcessorIsinSameMachine)
                            {
                                //move this file to the machine's temp path
                                strAssetRenditionID = strFilePath.Substring(strFilePath.LastIndexOf('.') + 1);

                                UniqueID.Read(ref ulUniqueID);

                                sbPath.Remove(0, sbPath.Length);
                                // The temp file is named from the machine Temp variable, a fresh
                                // unique ID and that suffix, for example 77.PSD, so each call gets
                                // its own temp name.
                                sbPath.AppendFormat("{0}\\{1}.{2}", Environment.GetEnvironmentVariable("Temp", EnvironmentVariableTarget.Machine), ulUniqueID, strAssetRenditionID);
                                strNewFilePath = sbPath.ToString();

                                // MoveFile relocates the stored file to the temp path, and
                                // rendering reads from there. A failure ends the method with
                                // MOVEFILE.
                                ErrorXML = DirectoryOperationsObj.MoveFile(strFilePath, strNewFilePath);

                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_MOVEFILE", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                                    return strOutput;
                                }
                            }

                            // DefaultPath must exist in appSettings. A missing key returns null,
                            // and ToString then throws, which is handled by the catch.
                            strDefaultPath = ConfigurationManager.AppSettings["DefaultPath"].ToString();

                            //Dynamic Preview Path
                            UniqueID.Read(ref ulUniqueID);
                            sbPath.Remove(0, sbPath.Length);

                            sbPath.AppendFormat("{0}\\Dynamic Previews", strDefaultPath);

                            // The Dynamic Previews folder is created on first use; a failed
                            // creation ends the method with CREATEFOLDER.
                            if (!DirectoryOperationsObj.IsFolderExists(sbPath.ToString()))
                            {
                                ErrorXML = DirectoryOperationsObj.CreateFolder(sbPath.ToString());
                                if (ErrorXML != null)
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_CREATEFOLDER", this.GetType().ToString(), "CreateAssetRendition", null, ErrorXML);
                                    strOutput = ALEngineErrorObj.ErrorCollectionXML;
                                    return strOutput;
                                }

                            }

                            strFileExtension = strFileExtension.ToUpper();

                            // The output name is the source file name after its last slash or
                            // backslash, an underscore, the unique ID and TargetFormat. For
                            // example, cover.jpg with ID 88 and format PNG gives cover.jpg_88.PNG
                            // inside the Dynamic Previews folder.
                            sbPath.AppendFormat(@"\{0}_{1}.{2}", strFilePath.Substring(strFilePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1), ulUniqueID, TargetFormat);

                            strTargetFilePath = sbPath.ToString();

                            // Render gets the temp path as its source, plus the requested format,
                            // size and DPI. On failure RENDITIONGENERATIONFAILED is appended and
                            // RenderedFilePath stays null.
                            ErrorXML = objDynamicRendering.Render(strNewFilePath, strTargetFilePath, TargetFormat, TargetHeight, TargetWidth, TargetDPI);

                            if (ErrorXML == null)
                            {
                                RenderedFilePath = sbPath.ToString();
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_RENDITIONGENERATIONFAILED", this.GetType().ToString(), "DynamicRendering", null, ErrorXML);
                            }
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONFILENOTFOUND", this.GetType().ToString(), "DynamicRendering", null, null);
                            return ALEngineErrorObj.ErrorCollectionXML;
                        }
                    }
                    else
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONFILENOTFOUND", this.GetType().ToString(), "DynamicRendering", null, null);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_ASSETRENDITIONNOTFOUND", this.GetType().ToString(), "DynamicRendering", null, null);
                    return ALEngineErrorObj.ErrorCollectionXML;
                }

                // Success also returns the error collection, so callers test RenderedFilePath to
                // see whether a file was produced.
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception ex)
            {
                RenderedFilePath = null;
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_RENDITIONGENERATIONFAILED", this.GetType().ToString(), "DynamicRendering", ex, null);
                strOutput = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, strOutput);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// This method will convert PPT document to PDF document and place the PDF document on media folder
        /// </summary>
        /// <param name="DigitalAssetID">Digital asset ID of the PPT</param>
        /// <param name="PDFFilePath">Path of dynamically generated PDF file</param>
        /// <returns>Operation output</returns>
        public string ConvertPPTToPDF(ulong DigitalAssetID, out string PDFFilePath)
        {
            string strOutput = null;

            try
            {
                PDFFilePath = null;
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception ex)
            {
                PDFFilePath = null;
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_PDFGENERATIONFROMPPTFAILED", this.GetType().ToString(), "ConvertPPTToPDF", ex, null);
                strOutput = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, strOutput);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }

        /// <summary>
        /// Renders files into required formats
        /// </summary>
        /// <param name="FilePath">Path of the file to be renderd</param>
        /// <param name="TargetHeight">Expected output image height</param>
        /// <param name="TargetWidth">Expected output image width</param>
        /// <param name="TargetDPI">Expected output image DPI</param>
        /// <param name="TargetFormat">Expected output image extension</param>
        /// <param name="UseLongest">If TRUE, uses longest side for dynamic resizing. If FALSE, uses target height and width</param>
        /// <param name="RenderedFilePath">Path of dynamically rendered file</param>
        /// <returns>Operation result</returns>
        public string DynamicRendering(string FilePath, int TargetHeight, int TargetWidth, int TargetDPI, string TargetFormat, bool UseLongest, string ActionListXML, out string RenderedFilePath)
        {
            // Renders any file path into DefaultPath\Dynamic Previews at the requested size, DPI
            // and format, applying an optional action list. Unlike the ID overload, it neither
            // searches a record nor moves the source; it renders straight from FilePath. The
            // low-resolution helpers call it with size 0 by 0, 72 DPI and JPG.
            StringBuilder sbPath = null;
            ulong ulUniqueID = 0;
            string strDefaultPath = null;
            DynamicRendering objDynamicRendering = null;
            bool blnUseMediaProcessor = false;
            string strOutput = null;
            DirectoryEngine.DirectoryOperations DirectoryOperationsObj = null;

            try
            {
                RenderedFilePath = null;

                sbPath = new StringBuilder();
                blnUseMediaProcessor = ALCommon.IsMediaServerActivated(TenantName);
                objDynamicRendering = new DynamicRendering(UserID, SessionID, Language, TenantName, blnUseMediaProcessor);
                strDefaultPath = ConfigurationManager.AppSettings["DefaultPath"].ToString();
                DirectoryOperationsObj = new DirectoryEngine.DirectoryOperations(UserID, Language, TenantName, blnUseMediaProcessor);

                // Unique ID that makes the output name distinct for each call.
                UniqueID.Read(ref ulUniqueID);
                sbPath.Remove(0, sbPath.Length);
                sbPath.AppendFormat("{0}\\Dynamic Previews", strDefaultPath);

                if (!DirectoryOperationsObj.IsFolderExists(sbPath.ToString()))
                {
                    ErrorXML = DirectoryOperationsObj.CreateFolder(sbPath.ToString());
                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_CREATEFOLDER", this.GetType().ToString(), "DynamicRendering", null, ErrorXML);
                        return ALEngineErrorObj.ErrorCollectionXML;
                    }

                }

                // Same naming as the ID overload, for example scan.tif with ID 88 and format JPG
                // gives scan.tif_88.JPG.
                sbPath.AppendFormat(@"\{0}_{1}.{2}", FilePath.Substring(FilePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1), ulUniqueID, TargetFormat);

                // The action list, such as the crop list from generateLowResolutionFile, goes to
                // the renderer unchanged.
                objDynamicRendering.ActionListInformation = ActionListXML;
                // ProcessingConditions is handed over and then cleared, so conditions set by one
                // helper call apply to this render only and do not carry into a later call on the
                // same instance.
                objDynamicRendering.ProcessingConditions = this.ProcessingConditions;
                this.ProcessingConditions = null;
                ErrorXML = objDynamicRendering.Render(FilePath, sbPath.ToString(), TargetFormat, TargetHeight, TargetWidth, TargetDPI);

                if (ErrorXML == null)
                {
                    RenderedFilePath = sbPath.ToString();
                }
                else
                {
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_RENDITIONGENERATIONFAILED", this.GetType().ToString(), "DynamicRendering", null, ErrorXML);
                }

                // The collection is returned on success as well; a non-null RenderedFilePath is
                // the success signal.
                return ALEngineErrorObj.ErrorCollectionXML;
            }
            catch (Exception ex)
            {
                RenderedFilePath = null;
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_RENDITIONGENERATIONFAILED", this.GetType().ToString(), "DynamicRendering", ex, null);
                strOutput = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, strOutput);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }


        /// <summary>
        /// Produces 72 DPI JPEG copies for the tags in HighResFileDetails and returns, through
        /// generatedLowResFileDetails, a tags document whose tag entries carry a FilePath
        /// attribute. The input is a tags root with an optional sharedDriveRootForSolution
        /// attribute and tag children of type ASSET (value is a digital asset ID), DEFAULT (graphic
        /// elements) and UPLOAD (value is a file path). Files already present in LowResMedia are
        /// reused; the rest are rendered and delivered according to the shared drive and media
        /// server settings. Returns the error collection XML.
        /// </summary>
        public string GenerateLowResolutionFiles(string HighResFileDetails, ref string generatedLowResFileDetails)
        {
            bool IsMediaServerActived = false;
            string strOutput = null;
            StringBuilder sb_Output = null;
            StringBuilder sbQuery = null;
            StringBuilder sbGraphicElementQuery = null;
            StringBuilder sb_FilePath = null;
            string strAssetFileID = null;
            string strGraphicElementFileID = null;
            XPathDocument HighResDetailDoc = null;
            XPathNavigator HighResNavigator = null;
            XPathNodeIterator xniteratorTag = null;
            XPathNodeIterator xniterator = null;
            XPathNodeIterator xniteratorUpload = null;
            string strGraphicElementID = null;
            XPathDocument xpdSearchXML = null;
            XPathNavigator xpnFile = null;
            XPathNavigator xpnModifiedOn = null;
            XPathNavigator xpn_HighResDetailsRoot = null;
            string strInputXML = null;
            StringBuilder sb_GetFileCollectionXML = null;
            StringBuilder sb_FileCollectionXML = null;
            StringBuilder sb_TagCollectionXML = null;
            string str_Path = null;
            FileTransferInfrastructure ftObject = null;
            string strWebServieURI_Entity = null;
            // Default transfer service. Below it is changed to the media server service only when
            // there is no shared root and the media server is active.
            string strFileTransferServiceName = "ALSOLUTIONMTOMWS";
            string strExistingFile = null;
            string sharedDriveRootForSolution = "";
            DirectoryEngine.DirectoryOperations objDirectoryOperations = null;
            // Maps a tag key (asset ID, graphic element ID or chosen file ID) to its rendered temp
            // file. The two generate helpers fill it, and it is read when rendered files are
            // copied to LowResMedia.
            Hashtable htExternalFilesInfo = null;
            // Maps an asset or graphic element ID to a cache key made of its FILEID plus the parts
            // of MODIFIEDON, so a changed file gets a new low-resolution name.
            Dictionary<string, string> dictAssetFileIds = null;
            WelbezaSearch SearchEngineObj = null;
            // Parts are appended in this order when present. FILEID 501 with DAY 3 and MONTH 7
            // present gives 501_3_7; absent parts are skipped.
            string[] strModifiedOnParts = new string[] { "DAY", "MONTH", "YEAR", "HOUR", "MINUTE", "SECOND" };

            try
            {
                sb_FilePath = new StringBuilder(100);
                sb_Output = new StringBuilder(100);
                sbQuery = new StringBuilder(100);
                sb_FileCollectionXML = new StringBuilder(100);
                sb_TagCollectionXML = new StringBuilder(100);

                IsMediaServerActived = ALCommon.IsMediaServerActivated(TenantName);
                OMIObj = new OMInterface(UserID, Language, TenantName);
                HighResDetailDoc = new XPathDocument(new StringReader(HighResFileDetails));

                HighResNavigator = HighResDetailDoc.CreateNavigator();

                objDirectoryOperations = new DirectoryEngine.DirectoryOperations(UserID, Language, TenantName, IsMediaServerActived);

                htExternalFilesInfo = new Hashtable();
                sb_GetFileCollectionXML = new StringBuilder(100);
                sbGraphicElementQuery = new StringBuilder(100);
                dictAssetFileIds = new Dictionary<string, string>();

                //Get the shared path for solutions.
                sharedDriveRootForSolution = HighResNavigator.SelectSingleNode("tags").GetAttribute("sharedDriveRootForSolution", "");
                // sharedDriveRootForSolution on the tags root selects where LowResMedia lives;
                // without it the installation directory is used. Both formats end str_Path with a
                // backslash, so cache names are appended directly.
                if (!string.IsNullOrEmpty(sharedDriveRootForSolution))
                {
                    str_Path = string.Format(@"{0}\LowResMedia\", sharedDriveRootForSolution);
                    strFileTransferServiceName = "ALSOLUTIONMTOMWS";
                }
                else
                {
                    //Use the installation directory
                    str_Path = string.Format(@"{0}\LowResMedia\", ALCommon.GetInstallationDir());
                    // Without a shared root, files go through the media server's transfer service
                    // when the media server is active.
                    if (IsMediaServerActived)
                    {
                        strFileTransferServiceName = "ALMEDIASERVERMTOMWS";
                    }
                    else
                    {
                        strFileTransferServiceName = "ALSOLUTIONMTOMWS";
                    }
                }

                strWebServieURI_Entity = ALCommon.GetWebServiceURL(strFileTransferServiceName);

                // The file-transfer object checks, through strWebServieURI_Entity, whether
                // low-resolution files already exist, and later saves or fetches files.
                ftObject = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(), TenantName, Language);
                ftObject.FileTransferServiceName = strFileTransferServiceName;

                // ASSET tag values are joined with commas for an IN filter; tags with values 11
                // and 12 give 11,12.
                xniteratorTag = HighResNavigator.Select(@"tags/tag[@type='ASSET']");

                string Delimeter = "";
                while (xniteratorTag.MoveNext())
                {
                    sbQuery.AppendFormat("{0}{1}", Delimeter, xniteratorTag.Current.GetAttribute("value", ""));
                    Delimeter = ",";
                }

                xniteratorTag = null;

                #region Search For File Path

                // First pass: fetch the current original rendition's file details for each listed
                // asset, only to build cache keys. Assets with MARKEDASDELETED other than 0 are
                // left out.
                if (sbQuery.Length > 0)
                {
                    sb_Output.Append("<SEARCHCOLLECTION>");
                    sb_Output.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>                                            
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTER>
                                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                            <FILTERID>2</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>                                                
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>NAME</FIELDNAME>
                                                            <ALIAS>NAME</ALIAS>
                                                        </EXPRESSION>
                                                     </SELECTLIST>  
                                                    <RELATIONSHIP NAME='DIGITALASSET_CURRENTORIGINALRENDITION'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME>ACTUALFILE</FIELDNAME>
                                                                <ALIAS>ACTUALFILE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                               <SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'/>
                                             </SEARCH>"
                        , sbQuery.ToString(), SessionID, UserID, TenantName, Language);

                    sb_Output.AppendFormat(@"<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                        </SEARCHCOLLECTION>", SessionID, UserID, TenantName, Language);

                    SearchEngineObj = new WelbezaSearch(UserID, Language, TenantName);

                    // GetHierarchialDataEx runs the SEARCHCOLLECTION, and the results are read
                    // from under SEARCHOUTPUTXML. An error ends the method with
                    // DIGITALASSETREADFAILED.
                    ErrorXML = SearchEngineObj.GetHierarchialDataEx(sb_Output.ToString(), ref strInputXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETREADFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                        strOutput = ALEngineErrorObj.ErrorCollectionXML;
                        return strOutput;
                    }

                    if (!string.IsNullOrEmpty(strInputXML))
                    {
                        xpdSearchXML = new XPathDocument(new StringReader(strInputXML));
                        xpn_HighResDetailsRoot = xpdSearchXML.CreateNavigator();
                        xniteratorTag = xpn_HighResDetailsRoot.Select(@"SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET");

                        foreach (XPathNavigator item in xniteratorTag)
                        {
                            // Assets without a current original rendition get no cache key, so
                            // their cache path falls back to the asset ID itself.
                            xpnFile = item.SelectSingleNode("DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");
                            if (xpnFile != null)
                            {
                                strGraphicElementID = item.SelectSingleNode("DIGITALASSETID").Value;

                                strAssetFileID = xpnFile.SelectSingleNode("FILESYSTEM/FILE/FILEID").Value;

                                xpnModifiedOn = xpnFile.SelectSingleNode("FILESYSTEM/FILE/MODIFIEDON");
                                if (xpnModifiedOn != null)
                                {
                                    foreach (string strPart in strModifiedOnParts)
                                    {
                                        if (xpnModifiedOn.SelectSingleNode(strPart) != null)
                                        {
                                            strAssetFileID = string.Concat(strAssetFileID, "_", xpnModifiedOn.SelectSingleNode(strPart).Value);
                                        }
                                    }
                                }

                                // The first key stored for an ID wins; a repeated ID in the
                                // results is skipped rather than letting Dictionary.Add throw.
                                if (!dictAssetFileIds.ContainsKey(strGraphicElementID))
                                {
                                    dictAssetFileIds.Add(strGraphicElementID, strAssetFileID);
                                }
                            }
                        }
                    }
                }

                #endregion Search For File Path

                // Emptied so it can collect only the assets that are still missing a cached file.
                sbQuery.Remove(0, sbQuery.Length);

                #region Search For Graphic Element File Path

                // DEFAULT tags are joined by their id attribute for the GRAPHICELEMENT search,
                // while their cache lookups below use the value attribute.
                xniterator = HighResNavigator.Select(@"tags/tag[@type='DEFAULT']");

                Delimeter = "";
                while (xniterator.MoveNext())
                {
                    sbGraphicElementQuery.AppendFormat("{0}{1}", Delimeter, xniterator.Current.GetAttribute("id", ""));
                    Delimeter = ",";
                }

                if (sbGraphicElementQuery.Length > 0)
                {
                    sb_Output.Remove(0, sb_Output.Length);
                    // Unlike the asset search, this one is sent on its own through
                    // GetHierarchialData, and its results are read from GRAPHICELEMENTCOLLECTION
                    // at the root.
                    sb_Output.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>                                            
                                                    <FILTERLIST>                                                        
                                                        <FILTER>
                                                            <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>                                                            
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>                                                
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>ORIGINALFILE</FIELDNAME>
                                                            <ALIAS>ORIGINALFILE</ALIAS>
                                                        </EXPRESSION>
                                                     </SELECTLIST>  
                                                </TARGETENTITY>
                                               <SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'/>
                                             </SEARCH>"
                        , sbGraphicElementQuery.ToString(), SessionID, UserID, TenantName, Language);

                    SearchEngineObj = new WelbezaSearch(UserID, Language, TenantName);

                    ErrorXML = SearchEngineObj.GetHierarchialData(sb_Output.ToString(), ref strInputXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DEFAULTGEREADFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                        strOutput = ALEngineErrorObj.ErrorCollectionXML;
                        return strOutput;
                    }

                    if (!string.IsNullOrEmpty(strInputXML))
                    {
                        xpdSearchXML = new XPathDocument(new StringReader(strInputXML));
                        xpn_HighResDetailsRoot = xpdSearchXML.CreateNavigator();
                        xniterator = xpn_HighResDetailsRoot.Select(@"GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT");

                        while (xniterator.MoveNext())
                        {
                            strGraphicElementID = xniterator.Current.SelectSingleNode("GRAPHICELEMENTID").Value;

                            strGraphicElementFileID = xniterator.Current.SelectSingleNode("FILESYSTEM/FILE/FILEID").Value;

                            xpnModifiedOn = xniterator.Current.SelectSingleNode("FILESYSTEM/FILE/MODIFIEDON");
                            if (xpnModifiedOn != null)
                            {
                                foreach (string strPart in strModifiedOnParts)
                                {
                                    if (xpnModifiedOn.SelectSingleNode(strPart) != null)
                                    {
                                        strGraphicElementFileID = string.Concat(strGraphicElementFileID, "_", xpnModifiedOn.SelectSingleNode(strPart).Value);
                                    }
                                }
                            }

                            // Graphic elements and assets share one dictionary, so an ID already
                            // stored from the asset pass keeps its key.
                            if (!dictAssetFileIds.ContainsKey(strGraphicElementID))
                            {
                                dictAssetFileIds.Add(strGraphicElementID, strGraphicElementFileID);
                            }
                        }
                    }

                    // Emptied so it can collect only the graphic elements without a cached file.
                    sbGraphicElementQuery.Remove(0, sbGraphicElementQuery.Length);
                }

                #endregion Search For Graphic Element File Path

                #region Generate LowRes for Allready existed Files.

                // Second pass: each tag whose cache file exists is written straight to the output,
                // and the others are queued for rendering. The cache path is str_Path, then the
                // cache key (or the tag's own value when no key exists), then .jpg.
                Delimeter = "";
                sb_TagCollectionXML.AppendFormat("<tags>");
                xniteratorTag = HighResNavigator.Select(@"tags/tag[@type='ASSET']");

                foreach (XPathNavigator item in xniteratorTag)
                {
                    sb_FilePath.Remove(0, sb_FilePath.Length);
                    // Asset 11 with key 501_3_7 is looked for as 501_3_7.jpg in LowResMedia; an
                    // asset with no key is looked for as 11.jpg.
                    if (!dictAssetFileIds.TryGetValue(item.GetAttribute("value", ""), out strExistingFile))
                    {
                        sb_FilePath.AppendFormat(@"{0}{1}.jpg", str_Path, item.GetAttribute("value", ""));
                    }
                    else
                    {
                        sb_FilePath.AppendFormat(@"{0}{1}.jpg", str_Path, strExistingFile);
                    }

                    if (!ftObject.IsFileExists(sb_FilePath.ToString(), strWebServieURI_Entity))
                    {
                        sbQuery.AppendFormat("{0}{1}", Delimeter, item.GetAttribute("value", ""));
                        Delimeter = ",";
                    }
                    else
                    {
                        // The FilePath attribute carries the cache path after
                        // TrimAndReplaceSpecialChars.
                        sb_TagCollectionXML.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}'/>", item.GetAttribute("id", ""), item.GetAttribute("type", ""), item.GetAttribute("value", ""), ALCommon.TrimAndReplaceSpecialChars(sb_FilePath.ToString()));
                    }
                }

                Delimeter = "";
                xniterator = HighResNavigator.Select(@"tags/tag[@type='DEFAULT']");

                while (xniterator.MoveNext())
                {
                    sb_FilePath.Remove(0, sb_FilePath.Length);

                    // Graphic elements missing a cached file are queued by their value attribute
                    // for the later GRAPHICELEMENT search.
                    if (!dictAssetFileIds.TryGetValue(xniterator.Current.GetAttribute("value", ""), out strExistingFile))
                    {
                        sb_FilePath.AppendFormat(@"{0}{1}.jpg", str_Path, xniterator.Current.GetAttribute("value", ""));
                    }
                    else
                    {
                        sb_FilePath.AppendFormat(@"{0}{1}.jpg", str_Path, strExistingFile);
                    }

                    if (!ftObject.IsFileExists(sb_FilePath.ToString(), strWebServieURI_Entity))
                    {
                        sbGraphicElementQuery.AppendFormat("{0}{1}", Delimeter, xniterator.Current.GetAttribute("value", ""));
                        Delimeter = ",";
                    }
                    else
                    {
                        sb_TagCollectionXML.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}'/>", xniterator.Current.GetAttribute("id", ""), xniterator.Current.GetAttribute("type", ""), xniterator.Current.GetAttribute("value", ""), ALCommon.TrimAndReplaceSpecialChars(sb_FilePath.ToString()));
                    }
                }

                #region UPLOAD

                // UPLOAD tags name external files by path in value and are not looked up in the
                // repository.
                xniteratorUpload = HighResNavigator.Select(@"tags/tag[@type='UPLOAD']");

                string str_Media = null;
                string str_ArtworkID = null;
                string str_ObjectID = null;
                string strUseCachedFile = null;
                foreach (XPathNavigator item in xniteratorUpload)
                {
                    str_Media = item.GetAttribute("value", "");
                    str_ArtworkID = item.GetAttribute("ArtworkID", "");
                    str_ObjectID = item.GetAttribute("ObjectID", "");

                    strUseCachedFile = item.GetAttribute("UseCachedFile", "");


                    string strFileID = null;

                    // A cached upload is reused only when ArtworkID and ObjectID are both set and
                    // UseCachedFile is Yes in any case. Its key is ArtworkID_ObjectID, for example
                    // 7_42, looked for as 7_42.jpg. If that file is missing, the same key names
                    // the new render.
                    if (!string.IsNullOrEmpty(str_ArtworkID) && !string.IsNullOrEmpty(str_ObjectID) && string.Compare(strUseCachedFile, "Yes", true) == 0)
                    {
                        strFileID = string.Format("{0}_{1}", str_ArtworkID, str_ObjectID);

                        sb_FilePath.Remove(0, sb_FilePath.Length);
                        sb_FilePath.AppendFormat(@"{0}{1}.jpg", str_Path, strFileID);
                        if (ftObject.IsFileExists(sb_FilePath.ToString(), strWebServieURI_Entity))
                        {
                            sb_TagCollectionXML.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}'/>", item.GetAttribute("id", ""), item.GetAttribute("type", ""), item.GetAttribute("value", ""), ALCommon.TrimAndReplaceSpecialChars(sb_FilePath.ToString()));
                            continue;
                        }
                    }
                    else
                    {
                        // Otherwise a new unique ID names the output, so these uploads are
                        // rendered on every call.
                        ulong ulFileId = 0;
                        ALCommon.GenerateUniqueID(ref ulFileId);
                        strFileID = ulFileId.ToString();
                    }
                    // Renders the path and records it under strFileID in the two file collections,
                    // the output tags and htExternalFilesInfo.
                    this.generateLowResForExternalFiles(str_Media, "SERVICES", HighResNavigator, item.GetAttribute("id", ""), str_Path, ref sb_FileCollectionXML, ref sb_GetFileCollectionXML, ref sb_TagCollectionXML, htExternalFilesInfo, IsMediaServerActived, strFileID);
                }

                #endregion

                // The delivery step runs when anything may need rendering. xniteratorUpload.Count
                // counts all UPLOAD tags, including cached ones already skipped. Otherwise only
                // the closing tag is added and the cached results are returned.
                if (sbQuery.Length > 0 || sbGraphicElementQuery.Length > 0 || xniteratorUpload.Count > 0)
                {
                    sb_Output.Remove(0, sb_Output.Length);
                    sb_Output.Append("<SEARCHCOLLECTION>");

                    if (sbQuery.Length > 0)
                    {
                        // This search requests the ACTUALFILE with FileRequired YES, unlike the
                        // first pass, and covers only assets without a cached file.
                        sb_Output.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>DIGITALASSET</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>                                            
                                                    <FILTERLIST>
                                                        <FILTER>
                                                            <EXPRESSION>MARKEDASDELETED</EXPRESSION>
                                                            <OPERATOR>EQUALTO</OPERATOR>
                                                            <EXPRESSIONVALUE>0</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>
                                                        <FILTER>
                                                            <EXPRESSION>DIGITALASSETID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                            <FILTERID>2</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>                                                
                                                    </FILTERLIST> 
                                                    <SELECTLIST>
                                                        <EXPRESSION>
                                                            <FIELDNAME>NAME</FIELDNAME>
                                                            <ALIAS>NAME</ALIAS>
                                                        </EXPRESSION>
                                                     </SELECTLIST>  
                                                    <RELATIONSHIP NAME='DIGITALASSET_CURRENTORIGINALRENDITION'>
                                                        <SELECTLIST>
                                                            <EXPRESSION>
                                                                <FIELDNAME  FileRequired='YES'>ACTUALFILE</FIELDNAME>
                                                                <ALIAS>ACTUALFILE</ALIAS>
                                                            </EXPRESSION>
                                                        </SELECTLIST>
                                                    </RELATIONSHIP>
                                                </TARGETENTITY>
                                               <SESSIONINFO SessionID='{1}' UserID='{2}' TenantName='{3}' Language='{4}'/>
                                             </SEARCH>"
                        , sbQuery.ToString(), SessionID, UserID, TenantName, Language);
                    }

                    if (sbGraphicElementQuery.Length > 0)
                    {
                        // Graphic elements without a cached file are fetched with their
                        // ORIGINALFILE, in the same SEARCHCOLLECTION as the assets.
                        sb_Output.AppendFormat(@"<SEARCH>
	                                            <TARGETOBJECT>GRAPHICELEMENT</TARGETOBJECT>
	                                            <TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>
                                                <AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>
	                                            <TARGETENTITY>
		                                            <PRIVILEGENAME>READ</PRIVILEGENAME>                                            
                                                    <FILTERLIST>                                                        
                                                        <FILTER>
                                                            <EXPRESSION>GRAPHICELEMENTID</EXPRESSION>
                                                            <OPERATOR>IN</OPERATOR>
                                                            <EXPRESSIONVALUE>({0})</EXPRESSIONVALUE>
                                                            <FILTERID>1</FILTERID>
                                                            <ISCASESENSITIVE>False</ISCASESENSITIVE>
                                                        </FILTER>                                                
                                                    </FILTERLIST> 
                                                    <SELECTLIST>                                                        
                                                        <EXPRESSION>
                                                            <FIELDNAME FileRequired='YES'>ORIGINALFILE</FIELDNAME>
                                                            <ALIAS>ORIGINALFILE</ALIAS>
                                                        </EXPRESSION>
                                                     </SELECTLIST>                                                      
                                                </TARGETENTITY>                                                
                                             </SEARCH>"
                        , sbGraphicElementQuery.ToString());
                    }

                    sb_Output.AppendFormat(@"<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}'/>
                                        </SEARCHCOLLECTION>", SessionID, UserID, TenantName, Language);

                    SearchEngineObj = new WelbezaSearch(UserID, Language, TenantName);

                    ErrorXML = SearchEngineObj.GetHierarchialDataEx(sb_Output.ToString(), ref strInputXML);
                    if (!string.IsNullOrEmpty(ErrorXML))
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_DIGITALASSETREADFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                        strOutput = ALEngineErrorObj.ErrorCollectionXML;
                        return strOutput;
                    }

                    if (!string.IsNullOrEmpty(strInputXML))
                    {
                        xpdSearchXML = new XPathDocument(new StringReader(strInputXML));
                        xpn_HighResDetailsRoot = xpdSearchXML.CreateNavigator();
                        xniteratorTag = xpn_HighResDetailsRoot.Select(@"SEARCHOUTPUTXML/DIGITALASSETCOLLECTION/DIGITALASSET");

                        // The FILECOLLECTION openers are added only if an UPLOAD render has not
                        // already added them, so each collection opens once.
                        if (sb_GetFileCollectionXML.ToString().IndexOf("<FILECOLLECTION>") == -1)
                        {
                            sb_GetFileCollectionXML.Append("<FILECOLLECTION>");
                        }
                        if (sb_FileCollectionXML.ToString().IndexOf("<FILECOLLECTION>") == -1)
                        {
                            sb_FileCollectionXML.Append("<FILECOLLECTION>");
                        }

                        // Each asset's original file is rendered through
                        // generateLowResolutionFile, which names the output by the cache key when
                        // the asset has one.
                        foreach (XPathNavigator item in xniteratorTag)
                        {
                            xpnFile = item.SelectSingleNode("DIGITALASSET_CURRENTORIGINALRENDITION/ASSETRENDITION");
                            if (xpnFile != null)
                            {
                                strGraphicElementID = item.SelectSingleNode("DIGITALASSETID").Value;
                                xpnFile = xpnFile.SelectSingleNode("FILESYSTEM/FILE");

                                generateLowResolutionFile(xpnFile, HighResNavigator, strGraphicElementID, str_Path, ref sb_FileCollectionXML, ref sb_GetFileCollectionXML, ref sb_TagCollectionXML, htExternalFilesInfo, IsMediaServerActived, dictAssetFileIds);
                            }
                        }

                        xniteratorTag = xpn_HighResDetailsRoot.Select(@"SEARCHOUTPUTXML/GRAPHICELEMENTCOLLECTION/GRAPHICELEMENT");
                        // generateLowResolutionFile does nothing for a graphic element whose
                        // FILESYSTEM/FILE is missing, because it receives a null navigator.
                        foreach (XPathNavigator item in xniteratorTag)
                        {
                            strGraphicElementID = item.SelectSingleNode("GRAPHICELEMENTID").Value;
                            xpnFile = item.SelectSingleNode("FILESYSTEM/FILE");

                            generateLowResolutionFile(xpnFile, HighResNavigator, strGraphicElementID, str_Path, ref sb_FileCollectionXML, ref sb_GetFileCollectionXML, ref sb_TagCollectionXML, htExternalFilesInfo, IsMediaServerActived, dictAssetFileIds);
                        }
                    }

                    // Closes the three documents; the tags document is what the caller finally
                    // receives.
                    sb_TagCollectionXML.AppendFormat("</tags>");
                    sb_FileCollectionXML.Append("</FILECOLLECTION>");
                    sb_GetFileCollectionXML.Append("</FILECOLLECTION>");

                    string strFinalResultsAppendRemotePaths = null;
                    // Delivery depends on two settings. Without a shared root and with the media
                    // server active, each rendered file is copied. Without the media server, files
                    // are saved through the transfer service. With a shared root and the media
                    // server active, files are fetched from the media server and then saved to the
                    // solution service.
                    if (string.IsNullOrEmpty(sharedDriveRootForSolution) && IsMediaServerActived)
                    {
                        // Each rendered file in htExternalFilesInfo is copied to its LowResMedia
                        // name. generatedLowResFileDetails is set after any successful copy, and
                        // failed copies append SAVEFILETOLOWRESMEDIAFAILED.
                        foreach (string key in htExternalFilesInfo.Keys)
                        {
                            if (!dictAssetFileIds.TryGetValue(key, out strExistingFile))
                            {
                                strFinalResultsAppendRemotePaths = string.Format(@"{0}\{1}.jpg", str_Path, key);
                            }
                            else
                            {
                                strFinalResultsAppendRemotePaths = string.Format(@"{0}\{1}.jpg", str_Path, strExistingFile);
                            }
                            ErrorXML = objDirectoryOperations.CopyFile((string)htExternalFilesInfo[key], strFinalResultsAppendRemotePaths);
                            if (string.IsNullOrEmpty(ErrorXML))
                            {
                                generatedLowResFileDetails = sb_TagCollectionXML.ToString();
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SAVEFILETOLOWRESMEDIAFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                            }
                        }
                        // With no rendered files, the tags collected so far are returned as they
                        // are.
                        if (htExternalFilesInfo.Count == 0)
                        {
                            generatedLowResFileDetails = sb_TagCollectionXML.ToString();
                        }
                    }
                    else if ((string.IsNullOrEmpty(sharedDriveRootForSolution) && !IsMediaServerActived) || (!string.IsNullOrEmpty(sharedDriveRootForSolution) && !IsMediaServerActived))
                    {
                        //Get the Flag for checking if solution is install on welbeza or not.
                        string str_IsSolutionsInstalled = ALCommon.ReadRegistryValue(@"SOFTWARE\WELBEZA", "SolutionsInstalled");
                        // A SolutionsInstalled registry value of 0 makes the transfer object use
                        // the service URL explicitly.
                        if (str_IsSolutionsInstalled == "0")
                        {

                            ftObject.ToUseServiceURL = ALCommon.GetWebServiceURL(strFileTransferServiceName);
                        }

                        ftObject.FileTransferServiceName = strFileTransferServiceName;

                        strInputXML = sb_FileCollectionXML.ToString();

                        // SaveFile sends each FILE in sb_FileCollectionXML from its PATH to its
                        // DESTINATIONPATH under LowResMedia. The output tags are returned only
                        // when the save succeeds.
                        ErrorXML = ftObject.SaveFile(ref strInputXML);

                        if (string.IsNullOrEmpty(ErrorXML))
                        {
                            generatedLowResFileDetails = sb_TagCollectionXML.ToString();
                        }
                        else
                        {
                            ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SAVEFILETOLOWRESMEDIAFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                        }
                    }
                    else if (!string.IsNullOrEmpty(sharedDriveRootForSolution))
                    {
                        // Rendered files are first fetched from the media server, where SOURCEPATH
                        // equals DESTINATIONPATH, and only then saved to the shared root. A failed
                        // fetch appends GETFILEFROMMEDIASERVERFAILED and skips the save.
                        if (IsMediaServerActived == true)
                        {
                            ftObject.ToUseServiceURL = ALCommon.GetWebServiceURL("ALMEDIASERVERMTOMWS");

                            strInputXML = sb_GetFileCollectionXML.ToString();

                            ErrorXML = ftObject.GetFile(ref strInputXML);
                            if (string.IsNullOrEmpty(ErrorXML))
                            {
                                ftObject.FileTransferServiceName = strFileTransferServiceName;

                                ftObject.ToUseServiceURL = ALCommon.GetWebServiceURL(strFileTransferServiceName);

                                strInputXML = sb_FileCollectionXML.ToString();

                                ErrorXML = ftObject.SaveFile(ref strInputXML);

                                if (string.IsNullOrEmpty(ErrorXML))
                                {
                                    generatedLowResFileDetails = sb_TagCollectionXML.ToString();
                                }
                                else
                                {
                                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_SAVEFILETOLOWRESMEDIAFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                                }
                            }
                            else
                            {
                                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_GETFILEFROMMEDIASERVERFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                            }
                        }
                    }
                }
                else
                {
                    sb_TagCollectionXML.AppendFormat("</tags>");
                    generatedLowResFileDetails = sb_TagCollectionXML.ToString();
                }

                #endregion Search For Allready Placed Files.
                // Errors from renders, delivery and nested calls all surface here.
                // generatedLowResFileDetails may still hold the tags when errors were appended.
                strOutput = ALEngineErrorObj.ErrorCollectionXML;

                return strOutput;
            }
            catch (Exception ex)
            {
                // Any exception, including a duplicate key thrown from a helper, appends
                // LOWRESGENERATIONFAILED, is logged for the tenant, and the collection is
                // returned.
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_LOWRESGENERATIONFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", ex, null);
                strOutput = ALEngineError.PrepareExceptionXML(ex);
                ExceptionTracing.LogError(TenantName, strOutput);
                return ALEngineErrorObj.ErrorCollectionXML;
            }
        }
        #endregion

        #region "Private Methods"

        /// <summary>
        /// Scales the target size by the rendition's aspect ratio, applying the target attribute to the longest side.
        /// </summary>
        /// <param name="RenditionHeight">Height of the rendition</param>
        /// <param name="RenditionWidth">Width of the rendition</param>
        /// <param name="TargetAttribute">Size of the longest side</param>
        /// <param name="TargetHeight">Calculated target height</param>
        /// <param name="TargetWidth">Calculated target width</param>
        /// <returns>Always NULL.</returns>
        private string GetTargetAttributes(int RenditionHeight, int RenditionWidth, int TargetAttribute, ref int TargetHeight, ref int TargetWidth)
        {
            double dHeightToWidthRatio = 0;

            // dHeightToWidthRatio holds width divided by height. Landscape (width larger) fixes
            // the width to TargetAttribute and divides; portrait or square fixes the height and
            // multiplies. For 400 wide by 800 high with 200: the ratio is 0.5, height 200, width
            // 100. The int casts truncate, so 300 wide by 700 high with 100 gives width 42.
            dHeightToWidthRatio = (double)RenditionWidth / RenditionHeight;

            if (RenditionWidth > RenditionHeight)
            {
                TargetWidth = TargetAttribute;
                TargetHeight = (int)(TargetWidth / dHeightToWidthRatio);
            }
            else if (RenditionWidth < RenditionHeight || RenditionWidth == RenditionHeight)
            {
                TargetHeight = TargetAttribute;
                TargetWidth = (int)(TargetHeight * dHeightToWidthRatio);
            }

            return null;
        }


        /// <summary>
        /// Builds the extra information XML for a dynamic rendering request.
        /// </summary>
        private string GenerateExtraInformationForMediaProcessor(string UniqueID, string JobPath)
        {
            StringBuilder sbExtraInformation = null;
            StringBuilder sbPath = new StringBuilder(100);
            sbPath.AppendFormat(@"{0}\{1}", JobPath, UniqueID);
            sbExtraInformation = new StringBuilder(500);
            sbExtraInformation.Append("<EXTRAINFORMATION>");
            sbExtraInformation.Append("<REQUESTGENERATOR>DYNAMICRENDERING</REQUESTGENERATOR>");            
            sbExtraInformation.AppendFormat("<JOBID>{0}</JOBID>", UniqueID);
            sbExtraInformation.AppendFormat("<OUTPUTFOLDERPATH>{0}</OUTPUTFOLDERPATH>", ALCommon.TrimAndReplaceSpecialChars(sbPath.ToString()));
            sbExtraInformation.AppendFormat("<ISMEDIAPROCESSORONSAMENETWORK>TRUE</ISMEDIAPROCESSORONSAMENETWORK>");
            sbExtraInformation.Append("</EXTRAINFORMATION>");

            return sbExtraInformation.ToString();
        }

        /// <summary>
        /// Reads height, width, depth and DPI of the rendition file through the media processor.
        /// </summary>
        private string GetRenditionAttributes(string Path, string Extension, string RenditionType, ref XmlNode RenditionNode, ref XmlDocument RenditionXMLDoc)
        {
            // Fills HEIGHT, WIDTH, DEPTH and DPI on RenditionNode using the preview generator
            // configured for Extension. Missing elements are created through RenditionXMLDoc,
            // which must own RenditionNode. Nothing happens when both HEIGHT and WIDTH already
            // exist, and a generator failure (non-zero ReturnValue) leaves the node unchanged
            // without an error. Returns null except after a failed file-format search, whose error
            // collection is returned; exceptions propagate to the caller.
            string strOutput = null;
            XPathDocument xpdDoc = null;
            XPathNavigator xpnFileColl = null;
            XPathNavigator xpnFileNavigator = null;
            string strGenerator = null;
            StringBuilder sbPath = null;
            MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass oMediaProcessorObj = null;
            Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper ManagedMediaProcessorWrapperObj = null;
            int iThreadTimeout = 0;
            StringBuilder sbQuery = null;
            XmlNode xnAttribute = null;
            bool bManagedMediaProcessor = false;
            string strApplicationType = null;
            string strInputXML = null;

            try
            {
                if (RenditionNode.SelectSingleNode("HEIGHT") == null || RenditionNode.SelectSingleNode("WIDTH") == null)
                {
                    // Searches FILEFORMAT records by extension. The XPath below repeats the match
                    // after translate lowers the stored text, so JPEG, Jpeg and jpeg all find the
                    // same record.
                    SearchObj = new SearchHelper(UserID, Language, TenantName);
                    SearchObj.Init("FILEFORMAT", "ENTITY");
                    SearchObj.AddFilter("FILEEXTENSION", OperatorValues.EQUALTO, Extension, false, "FILEFORMAT");
                    SearchObj.SearchAllFacets = false;
                    SearchObj.SortColumnName = "FILEFORMATID";
                    SearchObj.SortOrder = "ASC";
                    SearchObj.AddFields("ENTITY", null, "FILEFORMAT");

                    strInputXML = null;

                    ErrorXML = SearchObj.DoSearch(ref strInputXML);

                    if (ErrorXML != null)
                    {
                        ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_FILEFORMATREADFAILED", this.GetType().ToString(), "DynamicRendering", null, ErrorXML);
                        strOutput = ALEngineErrorObj.ErrorCollectionXML;
                        return strOutput;
                    }

                    xpdDoc = new XPathDocument(new StringReader(strInputXML));
                    xpnFileColl = xpdDoc.CreateNavigator();

                    sbQuery = new StringBuilder();
                    sbQuery.AppendFormat("FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='{0}']]", Extension.ToLower());

                    if (xpnFileColl.SelectSingleNode(sbQuery.ToString()) != null)
                    {
                        xpnFileNavigator = xpnFileColl.SelectSingleNode(sbQuery.ToString());

                        if (xpnFileNavigator != null)
                        {
                            // PREVIEWGENERATOR and APPLICATIONTYPE must exist on the matched
                            // record. A GENERATORTYPE of .NET, in any case, selects the managed
                            // wrapper; anything else selects the COM wrapper.
                            strGenerator = xpnFileNavigator.SelectSingleNode("PREVIEWGENERATOR").Value;
                            strApplicationType = xpnFileNavigator.SelectSingleNode("APPLICATIONTYPE").Value;
                            if(xpnFileNavigator.SelectSingleNode("GENERATORTYPE") != null && xpnFileNavigator.SelectSingleNode("GENERATORTYPE").Value.ToUpper() == ".NET")
                            {
                                bManagedMediaProcessor = true;
                            }
                        }
                    }
                    
                    // Without a generator name nothing is read, and null is returned.
                    if (strGenerator != null && strGenerator.Length > 0)
                    {
                        sbPath = new StringBuilder();
                        // Generators are loaded from a Binaries folder appended directly to the
                        // installation directory string.
                        sbPath.AppendFormat(@"{0}Binaries", ALCommon.GetInstallationDir());

                        // MediaprocessingTimeOut from appSettings, when present, becomes the
                        // thread timeout. When it is absent the value stays 0, which the COM
                        // wrapper still receives and the managed wrapper is not given.
                        if (ConfigurationManager.AppSettings["MediaprocessingTimeOut"] != null)
                        {
                            iThreadTimeout = Convert.ToInt32(ConfigurationManager.AppSettings["MediaprocessingTimeOut"]);
                        }

                        if (bManagedMediaProcessor == false)
                        {
                            oMediaProcessorObj = new MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass();
                            // The COM wrapper gets only the path and the extension. GetInfo fills
                            // Height, Width, Depth and DPI, and a ReturnValue of 0 marks success.
                            oMediaProcessorObj.SetFileAttributes(Path, null, null, null, Extension, 0, 0, 0, 0, 0, null);
                            oMediaProcessorObj.GeneratorName = strGenerator;
                            oMediaProcessorObj.MediaProcessorFolderPath = sbPath.ToString();
                            oMediaProcessorObj.ThreadTimeout = iThreadTimeout;

                            oMediaProcessorObj.GetInfo();

                            if (oMediaProcessorObj.ReturnValue == 0)
                            {
                                // Each value either overwrites an existing element or appends a
                                // new one, so repeated calls do not produce duplicate elements.
                                if (RenditionNode.SelectSingleNode("HEIGHT") == null)
                                {
                                    xnAttribute = RenditionXMLDoc.CreateElement("HEIGHT");
                                    xnAttribute.InnerText = oMediaProcessorObj.Height.ToString();
                                    RenditionNode.AppendChild(xnAttribute);
                                }
                                else
                                {
                                    RenditionNode.SelectSingleNode("HEIGHT").InnerText = oMediaProcessorObj.Height.ToString();
                                }

                                if (RenditionNode.SelectSingleNode("WIDTH") == null)
                                {
                                    xnAttribute = RenditionXMLDoc.CreateElement("WIDTH");
                                    xnAttribute.InnerText = oMediaProcessorObj.Width.ToString();
                                    RenditionNode.AppendChild(xnAttribute);
                                }
                                else
                                {
                                    RenditionNode.SelectSingleNode("WIDTH").InnerText = oMediaProcessorObj.Width.ToString();
                                }

                                if (RenditionNode.SelectSingleNode("DEPTH") == null)
                                {
                                    xnAttribute = RenditionXMLDoc.CreateElement("DEPTH");
                                    xnAttribute.InnerText = oMediaProcessorObj.Depth.ToString();
                                    RenditionNode.AppendChild(xnAttribute);
                                }
                                else
                                {
                                    RenditionNode.SelectSingleNode("DEPTH").InnerText = oMediaProcessorObj.Depth.ToString();
                                }

                                if (RenditionNode.SelectSingleNode("DPI") == null)
                                {
                                    xnAttribute = RenditionXMLDoc.CreateElement("DPI");
                                    xnAttribute.InnerText = oMediaProcessorObj.DPI.ToString();
                                    RenditionNode.AppendChild(xnAttribute);
                                }
                                else
                                {
                                    RenditionNode.SelectSingleNode("DPI").InnerText = oMediaProcessorObj.DPI.ToString();
                                }
                            }
                        }
                        else if (bManagedMediaProcessor == true)
                        {
                            // These two application types get an EXTRAINFORMATION block with
                            // REQUESTGENERATOR set to UPLOADRENDITION, and the DLL name goes into
                            // APPLICATIONTYPE after TrimAndReplaceSpecialChars.
                            if (strApplicationType == "MSOfficeProcessorWrapper.dll" || strApplicationType == "CatalogerGenericQWrapper.dll")
                            {
                                StringBuilder sb_ExtraInfo = new StringBuilder(100);
                                sb_ExtraInfo.AppendFormat(
                                    @"<EXTRAINFORMATION>
	                                                                    <REQUESTGENERATOR>UPLOADRENDITION</REQUESTGENERATOR>
	                                                                    <OUTPUTFOLDERPATH></OUTPUTFOLDERPATH>
	                                                                    <ISMEDIAPROCESSORONSAMENETWORK/>
	                                                                    <APPLICATIONTYPE>{0}</APPLICATIONTYPE>
	                                                                    <JOBID/>
	                                                                    <JOBPATH></JOBPATH>", ALCommon.TrimAndReplaceSpecialChars(strApplicationType));
                                sb_ExtraInfo.Append("</EXTRAINFORMATION>");
                                strInputXML = sb_ExtraInfo.ToString();
                            }
                            else if (strApplicationType == "FLVWrapper.dll")
                            {
                                StringBuilder sb_ExtraInfo = new StringBuilder(100);
                                // For the FLV wrapper, APPLICATIONTYPE is fixed to FLVGENERATOR,
                                // the DLL name goes into MEDIAPROCESSOR, and the extension and
                                // rendition type fill EXTENTIONTYPE and RENDITIONTYPE.
                                sb_ExtraInfo.AppendFormat(
                                    @"<EXTRAINFORMATION>
                                                                        <APPLICATIONTYPE>FLVGENERATOR</APPLICATIONTYPE>
                                                                        <MEDIAPROCESSOR>{1}</MEDIAPROCESSOR>
	                                                                    <REQUESTGENERATOR>UPLOADRENDITION</REQUESTGENERATOR>
	                                                                    <OUTPUTFOLDERPATH></OUTPUTFOLDERPATH>
	                                                                    <ISMEDIAPROCESSORONSAMENETWORK/>
	                                                                    <RENDITIONTYPE>{2}</RENDITIONTYPE>
                                                                        <EXTENTIONTYPE>{0}</EXTENTIONTYPE>
	                                                                    <JOBID/>
	                                                                    <JOBPATH></JOBPATH>", Extension, ALCommon.TrimAndReplaceSpecialChars(strApplicationType), RenditionType);
                                sb_ExtraInfo.Append("</EXTRAINFORMATION>");
                                strInputXML = sb_ExtraInfo.ToString();
                            }

                            // Unlike the COM wrapper, the managed wrapper needs session, user,
                            // tenant and language, and it takes the extra information as the last
                            // argument of SetFileAttributes.
                            ManagedMediaProcessorWrapperObj = new Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper(SessionID, UserID, TenantName, Language);
                            ManagedMediaProcessorWrapperObj.SetFileAttributes(Path, null, null, null, Extension, 0, 0, 0, 0, 0, (string)null, strInputXML);
                            ManagedMediaProcessorWrapperObj.GeneratorName = strGenerator;
                            ManagedMediaProcessorWrapperObj.MediaProcessorFolderPath = sbPath.ToString();
                            if (iThreadTimeout != 0)
                            {
                                ManagedMediaProcessorWrapperObj.ThreadTimeout = iThreadTimeout;
                            }
                            
                            ManagedMediaProcessorWrapperObj.GetInfo();

                            if (ManagedMediaProcessorWrapperObj.ReturnValue == 0)
                            {
                                if (RenditionNode.SelectSingleNode("HEIGHT") == null)
                                {
                                    xnAttribute = RenditionXMLDoc.CreateElement("HEIGHT");
                                    xnAttribute.InnerText = ManagedMediaProcessorWrapperObj.Height.ToString();
                                    RenditionNode.AppendChild(xnAttribute);
                                }
                                else
                                {
                                    RenditionNode.SelectSingleNode("HEIGHT").InnerText = ManagedMediaProcessorWrapperObj.Height.ToString();
                                }

                                if (RenditionNode.SelectSingleNode("WIDTH") == null)
                                {
                                    xnAttribute = RenditionXMLDoc.CreateElement("WIDTH");
                                    xnAttribute.InnerText = ManagedMediaProcessorWrapperObj.Width.ToString();
                                    RenditionNode.AppendChild(xnAttribute);
                                }
                                else
                                {
                                    RenditionNode.SelectSingleNode("WIDTH").InnerText = ManagedMediaProcessorWrapperObj.Width.ToString();
                                }

                                if (RenditionNode.SelectSingleNode("DEPTH") == null)
                                {
                                    xnAttribute = RenditionXMLDoc.CreateElement("DEPTH");
                                    xnAttribute.InnerText = ManagedMediaProcessorWrapperObj.Depth.ToString();
                                    RenditionNode.AppendChild(xnAttribute);
                                }
                                else
                                {
                                    RenditionNode.SelectSingleNode("DEPTH").InnerText = ManagedMediaProcessorWrapperObj.Depth.ToString();
                                }

                                if (RenditionNode.SelectSingleNode("DPI") == null)
                                {
                                    xnAttribute = RenditionXMLDoc.CreateElement("DPI");
                                    xnAttribute.InnerText = ManagedMediaProcessorWrapperObj.DPI.ToString();
                                    RenditionNode.AppendChild(xnAttribute);
                                }
                                else
                                {
                                    RenditionNode.SelectSingleNode("DPI").InnerText = ManagedMediaProcessorWrapperObj.DPI.ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown unchanged, so each caller's catch block records its own
                // error code.
                throw;
            }

            return strOutput;
        }

        /// <summary>
        /// Gets file format for the given file path and returns file extension
        /// </summary>
        /// <param name="FilePath">Path of the input file</param>
        /// <returns>File format extension</returns>
        internal string GetFileFormat(ref XmlNode RenditionNode, string FilePath)
        {
            // Returns the format name for a rendition. A non-empty FILEFORMAT already in the node
            // wins. Otherwise the path's extension is matched, ignoring case, against the
            // file-format collection and the record's FILEFORMAT is used, or the upper-cased
            // extension when no record matches. The result is also written into FILEFORMAT, except
            // when the collection cannot be loaded; in that case an empty string comes back and
            // the node is left alone.
            XmlNode xnFormat = null;
            string sExtension = null;
            XPathDocument xpnFileColl = null;
            XPathNavigator xpnFileNavigator = null;
            string strFileformat = null;
            string sQuery = null;
            StringBuilder sb_Query = null;

            xnFormat = RenditionNode.SelectSingleNode("FILEFORMAT");

            if (xnFormat != null && !string.IsNullOrEmpty(xnFormat.InnerText))
            {
                sExtension = xnFormat.InnerText;
                return sExtension;
            }

            CommonFunctions CommonFunctionsObj = new CommonFunctions(UserID, Language, TenantName);
            string strErrorXML = CommonFunctionsObj.GetFileFormatCollectionXML(ref xpnFileColl);
            if (!string.IsNullOrEmpty(strErrorXML)) // Doesnt Get FFC means do not return error
                return string.Empty;

            // GetExtension gives .tif for a path ending in scan.tif, and the Substring drops the
            // dot, leaving tif. A path with no extension yields an empty string.
            strFileformat = Path.GetExtension(FilePath);
            strFileformat = strFileformat.Substring(strFileformat.IndexOf(".") + 1);
            sQuery = "FILEFORMATCOLLECTION/FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";

            sb_Query = new StringBuilder(100);
            sb_Query.AppendFormat("{0}'{1}']]", sQuery, strFileformat.ToLower());


            if (xpnFileColl.CreateNavigator().SelectSingleNode(sb_Query.ToString()) != null)
            {
                xpnFileNavigator = xpnFileColl.CreateNavigator().SelectSingleNode(sb_Query.ToString());
                if (xpnFileNavigator != null)
                {
                    // A matched record with an empty FILEFORMAT child leaves sExtension null, and
                    // that null is what is written and returned.
                    xpnFileNavigator = xpnFileNavigator.SelectSingleNode("FILEFORMAT");
                    if (xpnFileNavigator != null && !string.IsNullOrEmpty(xpnFileNavigator.Value))
                    {
                        sExtension = xpnFileNavigator.Value;
                    }
                }
            }
            else
            {
                // With no matching record, the extension itself is upper-cased, so tif becomes
                // TIF.
                sExtension = strFileformat.ToUpper();
            }

            // A new node is created through RenditionNode's owner document so it can be appended.
            // Callers later read it as the stored format.
            if (xnFormat != null)
            {
                xnFormat.InnerText = sExtension;
            }
            else
            {
                xnFormat = RenditionNode.OwnerDocument.CreateElement("FILEFORMAT");
                xnFormat.InnerText = sExtension;
                RenditionNode.AppendChild(xnFormat);
            }

            return sExtension;
        }


        internal string TransferFileToMediaServer(string SourceFilePath, string str_FileName)
        {
            // Sends one file to the media server's transfer service. NAME is as given, and PATH
            // and DESTINATIONPATH are both set to the source path. Returns the SaveFile error and
            // also leaves it in ErrorXML.
            StringBuilder sbMedia;
            string strInputXML;

            FileTransferInfrastructure ftObject = null;
            string str_FileTransferServiceName = "ALMEDIASERVERMTOMWS";

            ftObject = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(), TenantName, Language);
            ftObject.ToUseServiceURL = ALCommon.GetWebServiceURL(str_FileTransferServiceName);

            sbMedia = new StringBuilder(100);
            ErrorXML = null;
            sbMedia.AppendFormat(@"<FILECOLLECTION>
                                            <FILE>
                                                <NAME>{0}</NAME>
                                                <PATH>{1}</PATH>
                                                <DESTINATIONPATH>{1}</DESTINATIONPATH>
                                            </FILE>
                                          </FILECOLLECTION>", ALCommon.TrimAndReplaceSpecialChars(str_FileName), ALCommon.TrimAndReplaceSpecialChars(SourceFilePath));
            strInputXML = sbMedia.ToString();

            ErrorXML = ftObject.SaveFile(ref strInputXML);
            return ErrorXML;
        }


        internal string generateLowResolutionFile(XPathNavigator xpNav_FileSystem, XPathNavigator xpNav_HighResDetailsRoot, string ID, string OutputFolderPath, ref StringBuilder sb_FileCollectionXML, ref StringBuilder sb_GetFileCollectionXML, ref StringBuilder sb_Output, Hashtable coll_LowResFiles, bool IsMediaServerActived, Dictionary<string, string> dict_AssetFileIds)
        {
            // Renders one repository file, given as a FILESYSTEM/FILE navigator, to a 72 DPI JPG
            // and records it in three outputs: a FILE to save, a FILE to fetch from the media
            // server, and an output tag with its final FilePath. A null navigator does nothing.
            // The method always returns null; failures only append LOWRESGENERATIONFAILED.
            string strPath = null;
            XPathNavigator xpNav_Tag = null;
            XPathNavigator xpnFileIDs = null;

            string[] strArray = null;
            string strSeparator = ";";
            StringBuilder sb_ActionList = new StringBuilder(100);

            int iResolution = 72;
            string strOutputFilePath = null;
            string str_DIGITALASSETID = null;
            if (xpNav_FileSystem != null)
            {
                // The tag is found by its value attribute, which matches the asset or graphic
                // element ID. The ID is placed into the XPath inside single quotes as it is.
                xpNav_Tag = xpNav_HighResDetailsRoot.SelectSingleNode("tags/tag[@value='" + ID + "']");
                if (xpNav_Tag != null && !string.IsNullOrEmpty(xpNav_Tag.GetAttribute("Dimensions", "")))
                {
                    sb_ActionList.Remove(0, sb_ActionList.Length);

                    // Dimensions is read as x;y;width;height and turned into a crop argument;
                    // 10;20;300;200 gives 300x200+10+20. Fewer than four parts throws
                    // IndexOutOfRangeException, which GenerateLowResolutionFiles catches.
                    strArray = xpNav_Tag.GetAttribute("Dimensions", "").Split(strSeparator.ToCharArray());
                    sb_ActionList.Append("<ACTIONLIST>");
                    sb_ActionList.AppendFormat(@"<ACTION SEQUENCENUMBER='1' NAME='crop' ARGUMENT='{0}x{1}+{2}+{3}'/>", strArray[2], strArray[3], strArray[0], strArray[1]);
                    sb_ActionList.Append("</ACTIONLIST>");
                }

                strPath = xpNav_FileSystem.SelectSingleNode("PATH").Value;

                xpnFileIDs = xpNav_FileSystem.SelectSingleNode("ONMEDIASERVER");

                // When the media server is active, files whose ONMEDIASERVER is FALSE, in any
                // case, are sent to it before rendering.
                if (IsMediaServerActived == true && xpnFileIDs != null && string.Compare(xpnFileIDs.Value, "FALSE", true) == 0)
                {
                    TransferFileToMediaServer(strPath, Path.GetFileName(strPath));
                }

                // Set immediately before the render, which consumes and clears it.
                this.ProcessingConditions = "<USE_FALTTEN_ATTRIBUTE>FALSE</USE_FALTTEN_ATTRIBUTE>";

                // Width and height 0 with UseLongest false are passed to the renderer unchanged,
                // with 72 DPI and JPG output. The action list is empty text when the tag has no
                // Dimensions.
                ErrorXML = this.DynamicRendering(strPath, 0, 0, iResolution, "JPG", false, sb_ActionList.ToString(), out strOutputFilePath);

                if (!string.IsNullOrEmpty(strOutputFilePath))
                {
                    xpNav_Tag = xpNav_HighResDetailsRoot.SelectSingleNode("tags/tag[@value='" + ID + "']");
                    if (xpNav_Tag != null)
                    {
                        // The output is named by the ID's cache key when there is one, otherwise
                        // by the ID. This matches the cached-file name GenerateLowResolutionFiles
                        // looks for on the next call.
                        if (!dict_AssetFileIds.TryGetValue(ID, out str_DIGITALASSETID))
                        {
                            sb_FileCollectionXML.AppendFormat(@"<FILE>
                                                                <NAME>{2}.jpg</NAME>
                                                                <PATH>{0}</PATH>
                                                                <DESTINATIONPATH>{1}\\{2}.jpg</DESTINATIONPATH>
                                                            </FILE>", ALCommon.TrimAndReplaceSpecialChars(strOutputFilePath), OutputFolderPath, ID);
                        }
                        else
                        {
                            sb_FileCollectionXML.AppendFormat(@"<FILE>
                                                                <NAME>{2}.jpg</NAME>
                                                                <PATH>{0}</PATH>
                                                                <DESTINATIONPATH>{1}\\{2}.jpg</DESTINATIONPATH>
                                                            </FILE>", ALCommon.TrimAndReplaceSpecialChars(strOutputFilePath), OutputFolderPath, str_DIGITALASSETID);

                        }

                        // The fetch entry uses the rendered temp path as both SOURCEPATH and
                        // DESTINATIONPATH. It is sent only when files move from the media server
                        // to a shared root.
                        sb_GetFileCollectionXML.AppendFormat(@"<FILE>                                                                                
                                                                <SOURCEPATH>{0}</SOURCEPATH>
                                                                <DESTINATIONPATH>{0}</DESTINATIONPATH>
                                                            </FILE>", ALCommon.TrimAndReplaceSpecialChars(strOutputFilePath));

                        // Hashtable.Add throws ArgumentException for a key already present, so a
                        // second render for the same ID in one run fails through the caller's
                        // catch block.
                        coll_LowResFiles.Add(ID, strOutputFilePath);
                        if (!dict_AssetFileIds.TryGetValue(ID, out str_DIGITALASSETID))
                        {
                            sb_Output.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}\\{4}.jpg'/>", xpNav_Tag.GetAttribute("id", ""), xpNav_Tag.GetAttribute("type", ""), xpNav_Tag.GetAttribute("value", ""), OutputFolderPath, ID);
                        }
                        else
                        {
                            sb_Output.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}\\{4}.jpg'/>", xpNav_Tag.GetAttribute("id", ""), xpNav_Tag.GetAttribute("type", ""), xpNav_Tag.GetAttribute("value", ""), OutputFolderPath, str_DIGITALASSETID);

                        }
                    }
                }
                else
                {
                    // ErrorXML holds the render's error collection, so it is attached as the
                    // detail of this entry.
                    ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_LOWRESGENERATIONFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
                }
            }
            return null;
        }

        internal string generateLowResForExternalFiles(string str_InputHighFilePath, string FilePresentOn, XPathNavigator xpNav_HighResDetailsRoot, string tagID, string OutputFolderPath, ref StringBuilder sb_FileCollectionXML, ref StringBuilder sb_GetFileCollectionXML, ref StringBuilder sb_Output, Hashtable coll_LowResFiles, bool IsMediaServerActived, string ID)
        {
            // Renders an external file path from an UPLOAD tag to a 72 DPI JPG with no crop, and
            // records it under ID (the cache key or unique file ID chosen by the caller) in the
            // same three outputs as generateLowResolutionFile. The tag is found by its id
            // attribute because UPLOAD values are paths. Each FILECOLLECTION is opened the first
            // time this method writes to it.
            int iResolution = 72;
            string strOutputFilePath = null;
            this.ProcessingConditions = "<USE_FALTTEN_ATTRIBUTE>FALSE</USE_FALTTEN_ATTRIBUTE>";
            ErrorXML = this.DynamicRendering(str_InputHighFilePath, 0, 0, iResolution, "JPG", false, null, out strOutputFilePath);

            if (!string.IsNullOrEmpty(strOutputFilePath))
            {
                XPathNavigator xpNav_Tag = xpNav_HighResDetailsRoot.SelectSingleNode("tags/tag[@id='" + tagID + "']");
                if (xpNav_Tag != null)
                {
                    if (sb_GetFileCollectionXML.ToString().IndexOf("<FILECOLLECTION>") == -1)
                    {
                        sb_GetFileCollectionXML.Append("<FILECOLLECTION>");
                    }
                    if (sb_FileCollectionXML.ToString().IndexOf("<FILECOLLECTION>") == -1)
                    {
                        sb_FileCollectionXML.Append("<FILECOLLECTION>");
                    }

                    sb_FileCollectionXML.AppendFormat(@"<FILE>
                                                            <NAME>{2}.jpg</NAME>
                                                            <PATH>{0}</PATH>
                                                            <DESTINATIONPATH>{1}\\{2}.jpg</DESTINATIONPATH>
                                                        </FILE>", ALCommon.TrimAndReplaceSpecialChars(strOutputFilePath), OutputFolderPath, ID);

                    sb_GetFileCollectionXML.AppendFormat(@"<FILE>                                                                                
                                                            <SOURCEPATH>{0}</SOURCEPATH>
                                                            <DESTINATIONPATH>{0}</DESTINATIONPATH>
                                                        </FILE>", ALCommon.TrimAndReplaceSpecialChars(strOutputFilePath));
                    // Two UPLOAD tags with the same ArtworkID and ObjectID and no cached file
                    // produce the same key, and the second Add throws ArgumentException.
                    coll_LowResFiles.Add(ID, strOutputFilePath);
                    sb_Output.AppendFormat("<tag id='{0}' type='{1}' value='{2}' FilePath='{3}\\{4}.jpg'/>", xpNav_Tag.GetAttribute("id", ""), xpNav_Tag.GetAttribute("type", ""), xpNav_Tag.GetAttribute("value", ""), OutputFolderPath, ID);
                }
            }
            else
            {
                ALEngineErrorObj.AppendError("DAMENGINE_ASSETRENDITION_LOWRESGENERATIONFAILED", this.GetType().ToString(), "GenerateLowResolutionFiles", null, ErrorXML);
            }

            // Always null; failures appear only in the error collection.
            return null;
        }
        #endregion
    }
}
