/*
 * Builds the catalog record for one digital asset and submits it to the asset web service.
 * GetThumbnailAttributes finds the JPEG entry in FileFormatXMLDoc to pick a thumbnail generator,
 * then reads the file's height, width, depth and DPI through InvokeMediaProcessor or the managed
 * MediaProcessorWrapper. CreateDigitalAsset calls GenerateAssetRenditionNode to append original,
 * preview and thumbnail ASSETRENDITION elements to the cloned asset node held in ThreadContext,
 * and can hand each rendition file to TransferFileAndUpdatePath. On the last child it posts the
 * node, reloads what the service returns, marks it Cataloged and records the outcome. Error paths
 * share the strdict_AdditionalInfo member, clearing and refilling it before each LogError call.
 */
using Welbeza.WebServices.ALDAMWS;
using MEDIAPROCESSORWRAPPERLib;
using Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.XPath;
using Welbeza.Services.WindowsService.CatalogerHelper;

namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    internal partial class JobHandler
    {
        /// <summary>
        /// Fills ThreadContextObj.ThumbnailAttrObj with format, generator, height, width, depth and
        /// DPI for the file at DestinationName, and sets ThreadContextObj.MediaProcessor. When
        /// ThumbnailExists is already true nothing is read and the method returns true. It returns
        /// false in two cases: the format document has no FILEFORMAT element at all, or an
        /// exception is thrown. Exceptions are written only to the NTFS log, not through LogError.
        /// </summary>
        private bool GetThumbnailAttributes(string DestinationName, ThreadContext ThreadContextObj)
        {
            StringBuilder sbXpathStmt = null;
            XmlNode FileFormatNode = null;
            StringBuilder sb_ErrorMsg = null;
            string str_MatchingKey = null;
            // The lookup key is fixed, so the format entry chosen never depends on the extension
            // of DestinationName itself.
            string extension = "JPEG";
            InvokeMediaProcessor objInvokeMP = null;
            MediaProcessorWrapper objMPWrapper = null;
            // Stays false when no format entry matches or the entry has no GENERATORTYPE child,
            // and in both cases the InvokeMediaProcessor path below is taken.
            bool blnDotNet = false;
            string strExtraInfo = null;

            try
            {
                if (ThreadContextObj.ThumbnailExists == false)
                {
                    sbXpathStmt = new StringBuilder();
                    sb_ErrorMsg = new StringBuilder();

                    // This checks only that at least one FILEFORMAT element exists anywhere in the
                    // document. A document that has entries but no JPEG entry passes this check
                    // and is handled at the match below.
                    if (FileFormatXMLDoc.SelectSingleNode("//FILEFORMAT") == null)
                    {
                        sb_ErrorMsg.Append("FileFormats not found.");
                        LogError(
                            "CATALOGJOBPROCESSOR_JOBHANDLER_FILEFORMATSNOTFOUND",
                            sb_ErrorMsg.ToString(),
                            null,
                            null,
                            ErrorType.ERROR);

                        return false;
                    }

                    // XPath 1.0 has no lower-case function, so translate maps A-Z onto a-z to
                    // compare without regard to case. With extension "JPEG" the full expression is
                    // //FILEFORMAT[FILEEXTENSION[translate(text(), 'ABC…Z','abc…z')='jpeg']],
                    // which matches FILEEXTENSION text "JPEG", "Jpeg" or "jpeg" alike.
                    str_MatchingKey = "//FILEFORMAT[FILEEXTENSION[translate(text(), " +
                                        "'ABCDEFGHIJKLMNOPQRSTUVWXYZ'," +
                                        "'abcdefghijklmnopqrstuvwxyz')=";

                    sbXpathStmt.AppendFormat("{0}'{1}']]", str_MatchingKey, extension.ToLower());
                    // When nothing matches, the three attributes below are not set and
                    // ThumbnailGenerator keeps whatever value it already held when it is passed to
                    // the processor.
                    if ((FileFormatNode = FileFormatXMLDoc.SelectSingleNode(sbXpathStmt.ToString())) != null)
                    {
                        // The matched element is a FILEFORMAT node with its own FILEFORMAT child.
                        // If any of these three children is missing, SelectSingleNode returns
                        // null, InnerText throws, and the catch block returns false.
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat = FileFormatNode.SelectSingleNode("FILEFORMAT").InnerText;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator = FileFormatNode.SelectSingleNode("THUMBNAILGENERATOR").InnerText;
                        ThreadContextObj.MediaProcessor = FileFormatNode.SelectSingleNode("APPLICATIONTYPE").InnerText;

                        if (FileFormatNode != null && FileFormatNode.SelectSingleNode("GENERATORTYPE") != null)
                        {
                            // ToUpper makes the test case-insensitive, so ".net", ".Net" and
                            // ".NET" all choose the managed wrapper. Any other text chooses the
                            // InvokeMediaProcessor path.
                            if (FileFormatNode.SelectSingleNode("GENERATORTYPE").InnerText.ToUpper() == ".NET")
                            {
                                blnDotNet = true;
                            }
                            else
                            {
                                blnDotNet = false;
                            }
                        }
                    }

                    if (blnDotNet == false)
                    {
                        // Only the file path is given to SetFileAttributes. The generator and
                        // timeout are set before GetInfo, and Height, Width, Depth and DPI are
                        // read only after GetInfo returns.
                        objInvokeMP = new InvokeMediaProcessor();

                        objInvokeMP.SetFileAttributes(DestinationName, null, null, null, null, 0, 0, 0, 0, 0, null);


                        objInvokeMP.GeneratorName = ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator;
                        objInvokeMP.ThreadTimeout = this.ThreadTimeOut;

                        objInvokeMP.GetInfo();

                        ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight = objInvokeMP.Height;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth = objInvokeMP.Width;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth = objInvokeMP.Depth;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI = objInvokeMP.DPI;
                    }
                    else
                    {
                        // The case labels are exact, case-sensitive strings. Only these four
                        // generators get extra information built for the thumbnail. For any other
                        // generator strExtraInfo stays null and is passed to SetFileAttributes as
                        // null.
                        switch (ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator)
                        {
                            case "IllustratorCS3Wrapper.dll":
                            case "MSOfficeProcessorWrapper.dll":
                            case "CatalogerGenericQWrapper.dll":
                            case "FLVWrapper.dll":
                                {
                                    strExtraInfo = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.THUMBNAIL, ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator);
                                    break;
                                }
                        }
                        // The managed wrapper is created with this handler's session, user, tenant
                        // and language. Apart from the trailing extra-information argument it is
                        // driven in the same order as the other path.
                        objMPWrapper = new MediaProcessorWrapper(SessionID, UserID, TenantName, Language);
                        objMPWrapper.SetFileAttributes(DestinationName, null, null, null, null, 0, 0, 0, 0, 0, null, strExtraInfo);
                        objMPWrapper.GeneratorName = ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator;
                        objMPWrapper.ThreadTimeout = this.ThreadTimeOut;
                        objMPWrapper.GetInfo();

                        ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight = objMPWrapper.Height;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth = objMPWrapper.Width;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth = objMPWrapper.Depth;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI = objMPWrapper.DPI;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // The stack trace records where the failure happened. The caller only sees false
                // and gets no LogError entry for it.
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(e.Message, new StackTrace(true));

                return false;
            }
        }

        /// <summary>
        /// Appends the rendition nodes for one child to ThreadContextObj.ClonedDigitalAssetNode
        /// and, unless CatalogerAndOMTogether is set, transfers their files. Only when LastChild is
        /// true does it submit the asset and write a processing-details record through
        /// UpdateCatalogJobProcessingDetails. Returns true for a non-last child whose renditions
        /// were built, and true after a last-child submission the service accepted. Every failure
        /// returns false. The finally block writes a failure record whenever the body did not write
        /// one.
        /// </summary>
        private bool CreateDigitalAsset(ThreadContext ThreadContextObj, bool LastChild)
        {
            string str_CreateDigitalAssetResult = null;
            XmlDocument xmldoc_DigitalAsset = null;
            XmlNode XmlNode_DigitalAsset = null;
            string str_DigitalAssetNode = null;
            bool blnResult = false;
            XmlNode xmlnode_ChildInDigitalAsset = null;
            XmlNode xmlnode_ChildParenNode = null;
            StringBuilder sb_ErrorMessage = null;
            XmlNodeList XmlNodes_AssetRendition = null;
            string str_DigitalAssetID = null;
            StringBuilder sb_XpathStmt = null;
            string str_DigitalAssetName = null;
            // Read by the finally block to decide whether a failure record still has to be
            // written.
            bool blnCatalogUpdated = false;

            try
            {
                sb_ErrorMessage = new StringBuilder();
                sb_XpathStmt = new StringBuilder();

                // The original rendition goes first. Its call also creates the MARKEDASDELETED,
                // SECTION_DIGITALASSET and DIGITALASSET_CONTENTREVISION containers if they are
                // absent, so the preview and thumbnail calls append into the same
                // CONTENTREVISION_RENDITION element.
                blnResult = GenerateAssetRenditionNode(
                                ThreadContextObj,
                                RenditionType.ORIGINAL);

                if (blnResult == false)
                {
                    // strdict_AdditionalInfo is shared by every error path in this class. It is
                    // cleared first so that entries from an earlier error are not carried into
                    // this one.
                    strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                    sb_ErrorMessage.AppendFormat("DigitalAsset creation failed for {0}",
                                                   ThreadContextObj.OriginalAttrObj.OriginalFileName);

                    LogError(
                        "CATALOGJOBPROCESSOR_JOBHANDLER_CREATEDIGITALASSETFAILED",
                        sb_ErrorMessage.ToString(),
                        null,
                        strdict_AdditionalInfo,
                        ErrorType.ERROR);

                    return false;
                }

                if (str_CreateDigitalAssetResult == null)
                {
                    // PreviewExists is checked before UseOriginalAsPreview, so a generated preview
                    // wins when both are set. When neither is set, no preview rendition is added.
                    if (ThreadContextObj.PreviewExists == true)
                    {
                        blnResult = GenerateAssetRenditionNode(
                                              ThreadContextObj,
                                              RenditionType.PREVIEW);

                        if (blnResult == false)
                        {
                            // When the selection finds a node, that whole
                            // CONTENTREVISION_RENDITION element is detached from its
                            // CONTENTREVISION parent before the error is logged. When it finds
                            // none, the tree is left as it is.
                            xmldoc_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode.OwnerDocument;
                            XmlNode_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode;

                            xmlnode_ChildInDigitalAsset = XmlNode_DigitalAsset.SelectSingleNode(
                                                                 "DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION[ASSETRENDITION/RENDITIONTYPE=PREVIEW]");

                            if (xmlnode_ChildInDigitalAsset != null)
                            {
                                xmlnode_ChildParenNode = xmlnode_ChildInDigitalAsset.ParentNode;
                                xmlnode_ChildParenNode.RemoveChild(xmlnode_ChildInDigitalAsset);
                            }

                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                            sb_ErrorMessage.AppendFormat("Preview creation failed for {0}",
                                                           ThreadContextObj.OriginalAttrObj.OriginalFileName);

                            LogError(
                                "CATALOGJOBPROCESSOR_JOBHANDLER_PREVIEWGENERATIONFAILED",
                                sb_ErrorMessage.ToString(),
                                null,
                                strdict_AdditionalInfo,
                                ErrorType.ERROR);

                            return false;
                        }
                    }
                    else if (ThreadContextObj.UseOriginalAsPreview == true)
                    {
                        // The original file's name, path, size, extension, format, Mac creator and
                        // type, and temp path are copied into the preview attributes. Width,
                        // height, depth and DPI are not copied, so the preview rendition written
                        // next carries whatever values PreviewAttrObj already held for them.
                        ThreadContextObj.PreviewAttrObj.PreviewFileName = ThreadContextObj.OriginalAttrObj.OriginalFileName;
                        ThreadContextObj.PreviewAttrObj.PreviewFilePath = ThreadContextObj.OriginalAttrObj.OriginalFilePath;
                        ThreadContextObj.PreviewAttrObj.PreviewSize = ThreadContextObj.OriginalAttrObj.OriginalSize;
                        ThreadContextObj.PreviewAttrObj.PreviewFileExtension = ThreadContextObj.OriginalAttrObj.OriginalFileExtension;
                        ThreadContextObj.PreviewAttrObj.PreviewFileFormat = ThreadContextObj.OriginalAttrObj.OriginalFileFormat;

                        ThreadContextObj.PreviewAttrObj.PrvMacCreator = ThreadContextObj.OriginalAttrObj.OrgMacCreator;
                        ThreadContextObj.PreviewAttrObj.PrvMacType = ThreadContextObj.OriginalAttrObj.OrgMacType;
                        ThreadContextObj.PreviewAttrObj.TempPrvFilePath = ThreadContextObj.OriginalAttrObj.TempOrgFilePath;

                        blnResult = GenerateAssetRenditionNode(
                                              ThreadContextObj,
                                              RenditionType.PREVIEW);

                        if (blnResult == false)
                        {
                            xmldoc_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode.OwnerDocument;
                            XmlNode_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode;

                            xmlnode_ChildInDigitalAsset = XmlNode_DigitalAsset.SelectSingleNode(
                                                                 "DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION[ASSETRENDITION/RENDITIONTYPE=PREVIEW]");

                            if (xmlnode_ChildInDigitalAsset != null)
                            {
                                xmlnode_ChildParenNode = xmlnode_ChildInDigitalAsset.ParentNode;
                                xmlnode_ChildParenNode.RemoveChild(xmlnode_ChildInDigitalAsset);
                            }

                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                            sb_ErrorMessage.AppendFormat("Setting Original as Preview failed for {0}",
                                                           ThreadContextObj.OriginalAttrObj.OriginalFileName);

                            LogError(
                                "CATALOGJOBPROCESSOR_JOBHANDLER_SETTINGORGASPRVFAILED",
                                sb_ErrorMessage.ToString(),
                                null,
                                strdict_AdditionalInfo,
                                ErrorType.ERROR);

                            return false;
                        }
                    }

                    // The thumbnail is handled independently of which preview branch ran, or
                    // whether any ran.
                    if (ThreadContextObj.ThumbnailExists == true)
                    {
                        blnResult = GenerateAssetRenditionNode(
                                            ThreadContextObj,
                                            RenditionType.THUMBNAIL);

                        if (blnResult == false)
                        {
                            xmldoc_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode.OwnerDocument;
                            XmlNode_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode;

                            xmlnode_ChildInDigitalAsset = XmlNode_DigitalAsset.SelectSingleNode(
                                                                "DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION[ASSETRENDITION/RENDITIONTYPE=THUMBNAIL]");

                            if (xmlnode_ChildInDigitalAsset != null)
                            {
                                xmlnode_ChildParenNode = xmlnode_ChildInDigitalAsset.ParentNode;
                                xmlnode_ChildParenNode.RemoveChild(xmlnode_ChildInDigitalAsset);
                            }

                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);

                            sb_ErrorMessage.AppendFormat("Thumbnail creation failed for {0}",
                                                           ThreadContextObj.OriginalAttrObj.OriginalFileName);

                            LogError(
                                "CATALOGJOBPROCESSOR_JOBHANDLER_THUMBNAILGENERATIONFAILED",
                                sb_ErrorMessage.ToString(),
                                null,
                                strdict_AdditionalInfo,
                                ErrorType.ERROR);

                            return false;
                        }
                    }
                }

                // The rendition elements were appended into the cloned node's own document, so the
                // node read here already contains them.
                xmldoc_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode.OwnerDocument;
                XmlNode_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode;

                if (!CatalogerAndOMTogether)
                {
                    // The descendant axis also picks up renditions appended by earlier calls for
                    // other children. TransferFileAndUpdatePath skips any FILE whose ONMEDIASERVER
                    // text parses as true. Its result is not checked here, so a failed transfer
                    // does not stop the asset from being sent.
                    XmlNodes_AssetRendition = XmlNode_DigitalAsset.SelectNodes("DIGITALASSET_CONTENTREVISION/descendant::ASSETRENDITION");

                    foreach (XmlNode AssetRenditionNode in XmlNodes_AssetRendition)
                    {
                        TransferFileAndUpdatePath(AssetRenditionNode);
                    }
                }

                // Only the call for the last child sends the asset to the library service. Earlier
                // calls only build up the rendition nodes on the cloned asset node and return
                // true without a record of their own.
                blnCatalogUpdated = !LastChild;
                if (LastChild)
                {
                    // Reset before each submission. It becomes false only when the service reports
                    // a facet validation error below.
                    IsBusinessInfoValid = true;
                    // The serialized node is passed by reference and may be rewritten by the
                    // service. When the call succeeds, the rewritten text is what gets reloaded
                    // into the clone.
                    str_DigitalAssetNode = XmlNode_DigitalAsset.OuterXml;
                    
                    // calling the overloaded methed by passing the bool paramter (EnableVersioning)
                    str_CreateDigitalAssetResult = DAMWSObj.CreateDigitalAsset(EnableVersoning,ref str_DigitalAssetNode);
                  

                    // A non-empty result is treated as error XML. An empty-string result skips
                    // this check and, because it is not null, goes to the failure branch further
                    // down.
                    if (!string.IsNullOrEmpty(str_CreateDigitalAssetResult))
                    {
                        sb_XpathStmt.Remove(0, sb_XpathStmt.Length);
                        // Searches the whole returned document for this one error code. Any other
                        // error code leaves the result unchanged and leads to the failure branch.
                        sb_XpathStmt.Append("//ERRORCODE[text()='DAMENGINE_DIGITALASSET_FACETINFOVALIDATIONFAILED']");

                        XPathDocument xpdoc_Error = new XPathDocument(new StringReader(str_CreateDigitalAssetResult));
                        XPathNavigator xpnav_Error = xpdoc_Error.CreateNavigator();

                        if (xpnav_Error.SelectSingleNode(sb_XpathStmt.ToString()) != null)
                        {
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.OriginalAttrObj.OriginalFileName);
                            strdict_AdditionalInfo.Add("TARGETSECTIONPATH", ThreadContextObj.str_SectionPath);

                            sb_ErrorMessage.AppendFormat("Business information for DigitalAsset {0} in Section: {1} is not valid.",
                                                           ThreadContextObj.ParentDigitalAssetName,
                                                           ThreadContextObj.str_SectionPath);

                            LogError(
                                "CATALOGJOBPROCESSOR_JOBHANDLER_FACETINFOVALIDATIONFAILED",
                                sb_ErrorMessage.ToString(),
                                str_CreateDigitalAssetResult,
                                strdict_AdditionalInfo,
                                ErrorType.ERROR);

                            // A facet validation failure is logged but then treated as success:
                            // clearing the result sends control into the success branch. The asset
                            // is still marked Cataloged, and IsBusinessInfoValid is left false
                            // after this call.
                            IsBusinessInfoValid = false;
                            str_CreateDigitalAssetResult = null;
                        }
                    }

                    if (str_CreateDigitalAssetResult == null)
                    {
                        xmldoc_DigitalAsset = new XmlDocument();
                        // Replacing InnerXml keeps the clone's own element and attributes but
                        // swaps in every child the service returned, such as the assigned
                        // DIGITALASSETID.
                        xmldoc_DigitalAsset.LoadXml(str_DigitalAssetNode);

                        // Setting the Attribute Cataloged attribute to TRUE if the digital asset has been cataloged successfully
                        ThreadContextObj.ClonedDigitalAssetNode.InnerXml = xmldoc_DigitalAsset.DocumentElement.InnerXml;

                        sb_XpathStmt.Remove(0, sb_XpathStmt.Length);

                        // NAME must exist on the returned asset, otherwise InnerText throws and
                        // the catch block handles it. The name goes through
                        // ALXmlUtil.GetXpathValueString before it is placed in the predicate.
                        str_DigitalAssetName = ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode("NAME").InnerText;
                        sb_XpathStmt.AppendFormat("//DIGITALASSET[NAME={0}]", ALXmlUtil.GetXpathValueString(str_DigitalAssetName));

                        // The search runs over the whole owner document. If two DIGITALASSET
                        // elements share a NAME, the first in document order gets the attribute.
                        XmlNode_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode.OwnerDocument.SelectSingleNode(sb_XpathStmt.ToString());

                        // When no match is found, none of the steps below run and
                        // blnCatalogUpdated stays false. The finally block then writes a failure
                        // record with an empty ID, although the method still returns true.
                        if (XmlNode_DigitalAsset != null)
                        {
                            ((XmlElement)XmlNode_DigitalAsset).SetAttribute("Cataloged", "TRUE");
                            // The save follows the attribute change, so the file at AssetInfoPath
                            // carries Cataloged="TRUE" together with the reloaded asset content.
                            ThreadContextObj.ClonedDigitalAssetNode.OwnerDocument.Save(AssetInfoPath);

                            // TryParse leaves 0 when the text is not a valid unsigned number. For
                            // example, "12345" gives DigitalAssetID 12345, while "abc" gives 0 and
                            // the raw "abc" is still passed to UpdateCatalogJobProcessingDetails.
                            ulong uint_TempVar = 0;
                            str_DigitalAssetID = ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode("DIGITALASSETID").InnerText;
                            ulong.TryParse(str_DigitalAssetID, out uint_TempVar);
                            ThreadContextObj.DigitalAssetID = uint_TempVar;

                            // ContentRevisionID is set only when the service returned a revision
                            // ID. Otherwise it keeps any earlier value.
                            if (ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode(
                                                        "DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID") != null)
                            {
                                ThreadContextObj.ContentRevisionID = ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode(
                                                        "DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISIONID").InnerText;
                            }

                            // If this update fails, blnCatalogUpdated is still false. The finally
                            // block then makes one more attempt with the same ID but with the
                            // failure flag.
                            if (!UpdateCatalogJobProcessingDetails(ThreadContextObj, str_DigitalAssetID, true))
                            {
                                return false;
                            }

                            blnCatalogUpdated = true;
                        }
                    }
                    else
                    {
                        // This branch is reached when the service returned error text other than a
                        // facet validation error, or an empty string. It logs the failure and
                        // records it with an empty ID.
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);

                        sb_ErrorMessage.AppendFormat("DigitalAsset creation failed for {0}",
                                                       ThreadContextObj.ParentDigitalAssetName);

                        LogError(
                            "CATALOGJOBPROCESSOR_JOBHANDLER_CREATEDIGITALASSETFAILED",
                            sb_ErrorMessage.ToString(),
                            str_CreateDigitalAssetResult,
                            strdict_AdditionalInfo,
                            ErrorType.ERROR);

                        str_DigitalAssetID = "";

                        if (!UpdateCatalogJobProcessingDetails(ThreadContextObj, str_DigitalAssetID, false))
                        {
                            return false;
                        }
                        // Set once the failure record has been written, so the finally block does
                        // not write a second one.
                        blnCatalogUpdated = true;

                        // Marks the job as finished and unsuccessful, and returns false without
                        // marking the asset Cataloged.
                        IsProcessingComplete = true;
                        isJobSuccessed = false;

                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Uses ParentDigitalAssetName as the logged name, as the last-child paths do,
                // while the rendition failure paths use OriginalFileName.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);

                sb_ErrorMessage.AppendFormat("Exception thrown in CreateDigitalAsset for {0} : Message : {1}",
                                               ThreadContextObj.ParentDigitalAssetName, e.Message);

                LogError(
                    "CATALOGJOBPROCESSOR_JOBHANDLER_CREATEDIGITALASSETFAILED",
                    sb_ErrorMessage.ToString(),
                    null,
                    strdict_AdditionalInfo,
                    ErrorType.EXCEPTION);

                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(e.Message, new StackTrace(true));

                return false;
            }
            finally
            {
                // Each job must end with exactly one processing-details record. Both the success
                // path and the service-failure path set blnCatalogUpdated after writing their own
                // record, and a child that is not the last sets it as it needs none. An exception,
                // an early return, or a failed update at either call site leaves the flag false, so
                // a failure record is written here.
                if (!blnCatalogUpdated)
                {
                    // Turns a null ID into an empty string. This covers exceptions or early
                    // returns that happen before any ID was read.
                    if (string.IsNullOrEmpty(str_DigitalAssetID))
                    {
                        str_DigitalAssetID = "";
                    }

                    // The failure flag is passed here whatever caused the body to stop.
                    if (!UpdateCatalogJobProcessingDetails(ThreadContextObj, str_DigitalAssetID, false))
                    {
                        // A failure of this last update is only logged, with no stack trace. The
                        // value the method returns is not changed by it.
                        CatalogerHelper.CatalogerHelper.WriteLogToNTFS(
                            "Error occured in UpdateCatalogJobProcessingDetails for Digital Asset - "
                            + ThreadContextObj.ParentDigitalAssetName, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the file described by one ASSETRENDITION's FILESYSTEM/FILE element through
        /// FileTransferInfrastructure.SaveFile and replaces the FILESYSTEM content with the XML
        /// SaveFile gives back. Returns true when there is no FILE element, when the file is
        /// already on the media server, after a successful transfer, and also after a transfer
        /// failure that SaveFile reports, which is logged. Returns false only when an exception is
        /// thrown.
        /// </summary>
        private bool TransferFileAndUpdatePath(XmlNode AssetRenditionNode)
        {
            FileTransferInfrastructure objFileTransfer = null;
            string str_FileNode = null;
            XmlNode xNode_FileCollection = null;
            XmlDocument xmldoc = null;
            string strRetResult = null;
            StringBuilder sb_Log = null;
            XmlNode xmlnode_File = null;

            try
            {
                xmlnode_File = AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE");
                if (xmlnode_File != null)
                {
                    // Boolean.Parse ignores case, so "TRUE", "True" and "true" all count as
                    // already on the media server and the rendition is skipped. Text such as "1"
                    // or "yes" makes Parse throw a FormatException, and the catch block returns
                    // false.
                    if (xmlnode_File.SelectSingleNode("ONMEDIASERVER") != null && Boolean.Parse(
                        xmlnode_File.SelectSingleNode("ONMEDIASERVER").InnerText))
                    {
                        return true;
                    }

                    xmldoc = new XmlDocument();
                    sb_Log = new StringBuilder();

                    objFileTransfer = new FileTransferInfrastructure(SessionID.ToString(), UserID.ToString(),
                    TenantName, Language);

                    // The FILE element is wrapped in a FILECOLLECTION element before it goes to
                    // SaveFile. For example, the string sent is
                    // "<FILECOLLECTION><FILE>…</FILE></FILECOLLECTION>".
                    xNode_FileCollection = xmldoc.CreateElement("FILECOLLECTION");

                    objFileTransfer = new FileTransferInfrastructure(
                                                          SessionID.ToString(),
                                                          UserID.ToString(),
                                                          TenantName,
                                                          Language);

                    xNode_FileCollection.InnerXml = xmlnode_File.OuterXml;
                    str_FileNode = xNode_FileCollection.OuterXml;

                    // A null return means the transfer succeeded, and str_FileNode now holds the
                    // XML written back by SaveFile. A non-null return is the error text that is
                    // logged below.
                    if ((strRetResult = objFileTransfer.SaveFile(ref str_FileNode)) == null)
                    {
                        // The returned string is placed inside the wrapper, and then the wrapper's
                        // FILECOLLECTION child is selected. This only works if SaveFile gives back
                        // a string whose root is itself a FILECOLLECTION element; its children
                        // then replace those of FILESYSTEM. Any other root makes the select return
                        // null, the next access throws, and the method returns false.
                        xNode_FileCollection.InnerXml = str_FileNode;
                        AssetRenditionNode.SelectSingleNode("FILESYSTEM").InnerXml = xNode_FileCollection.SelectSingleNode("FILECOLLECTION").InnerXml;
                    }
                    else
                    {
                        strdict_AdditionalInfo.Clear();
                        // FILE must have a NAME child. If it lacks one, InnerText throws and the
                        // catch block returns false instead of logging the transfer failure.
                        strdict_AdditionalInfo.Add("FILENAME", xmlnode_File.SelectSingleNode("NAME").InnerText);

                        sb_Log.Remove(0, sb_Log.Length);

                        sb_Log.AppendFormat("Failed to transfer file {0}",
                            AssetRenditionNode.SelectSingleNode("FILESYSTEM/FILE/NAME").InnerText);


                        LogError(
                                "CATALOGJOBPROCESSOR_JOBHANDLER_FAILEDTOTRANSFERFILE",
                                sb_Log.ToString(),
                                strRetResult,
                                strdict_AdditionalInfo,
                                ErrorType.ERROR);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(e.Message, new StackTrace(true));

                return false;
            }
        }

        #region GenerateAssetrendition

        /// <summary>
        /// Appends one ASSETRENDITION element for the requested rendition type to
        /// ThreadContextObj.ClonedDigitalAssetNode, first creating any of the shared container
        /// elements that are missing. The values come from the matching original, preview or
        /// thumbnail attribute object. Returns false only when an exception is thrown, and logs an
        /// error code chosen for that rendition type.
        /// </summary>
        private bool GenerateAssetRenditionNode(ThreadContext ThreadContextObj, RenditionType RenditionTypeValue)
        {
            XmlDocument xmldoc_DigitalAsset = null;
            XmlNode ChildNode = null;
            XmlNode xmlnode_DigitalAsset = null;
            XmlNode xmlnode_ContentRevisionRendition = null;
            XmlNode xmlnode_AssetRendition = null;
            XmlNode xmlnode_AssetRenditionChild = null;
            XmlNode xmlnode_FileSystem = null;
            XmlNode xmlnode_File = null;
            StringBuilder sb_ErrorMessage = null;
            XmlNode MarkedAsDeletedNode = null;
            XmlNode SectionDigitalAssetNode = null;
            string strErrorCode = null;

            try
            {
                sb_ErrorMessage = new StringBuilder();

                xmldoc_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode.OwnerDocument;
                xmlnode_DigitalAsset = ThreadContextObj.ClonedDigitalAssetNode;

                // Added with "0" only when absent, so repeated calls for later renditions or other
                // children leave the existing value alone.
                if (xmlnode_DigitalAsset.SelectSingleNode("MARKEDASDELETED") == null)
                {
                    MarkedAsDeletedNode = xmldoc_DigitalAsset.CreateElement("MARKEDASDELETED");
                    MarkedAsDeletedNode.InnerText = "0";
                    xmlnode_DigitalAsset.AppendChild(MarkedAsDeletedNode);
                }

                // Added only when absent, so the SectionID present at the first call is the one
                // kept for the asset.
                if (xmlnode_DigitalAsset.SelectSingleNode("SECTION_DIGITALASSET") == null)
                {
                    SectionDigitalAssetNode = xmldoc_DigitalAsset.CreateElement("SECTION_DIGITALASSET");
                    ((XmlElement)SectionDigitalAssetNode).SetAttribute("TYPE", "RELATION");
                    ((XmlElement)SectionDigitalAssetNode).SetAttribute("PARENTID", "TRUE");
                    SectionDigitalAssetNode.InnerText = ThreadContextObj.SectionID.ToString();

                    xmlnode_DigitalAsset.AppendChild(SectionDigitalAssetNode);
                }

                // Creates the
                // DIGITALASSET_CONTENTREVISION/CONTENTREVISION/CONTENTREVISION_RENDITION chain
                // once. Every later rendition is appended into that same CONTENTREVISION_RENDITION
                // element.
                if (xmlnode_DigitalAsset.SelectSingleNode("DIGITALASSET_CONTENTREVISION") == null)
                {
                    ChildNode = xmldoc_DigitalAsset.CreateElement("DIGITALASSET_CONTENTREVISION");
                    ((XmlElement)ChildNode).SetAttribute("TYPE", "RELATION");
                    xmlnode_ContentRevisionRendition = xmldoc_DigitalAsset.CreateElement("CONTENTREVISION");

                    xmlnode_DigitalAsset.AppendChild(ChildNode);
                    ChildNode.AppendChild(xmlnode_ContentRevisionRendition);

                    xmlnode_AssetRendition = xmldoc_DigitalAsset.CreateElement("CONTENTREVISION_RENDITION");
                    ((XmlElement)xmlnode_AssetRendition).SetAttribute("TYPE", "RELATION");
                    xmlnode_ContentRevisionRendition.AppendChild(xmlnode_AssetRendition);
                }
                else
                {
                    // Assumes an existing DIGITALASSET_CONTENTREVISION already has both inner
                    // levels. If either is missing, the next access throws and the method returns
                    // false.
                    ChildNode = xmlnode_DigitalAsset.SelectSingleNode("DIGITALASSET_CONTENTREVISION");
                    xmlnode_ContentRevisionRendition = ChildNode.SelectSingleNode("CONTENTREVISION");
                    xmlnode_AssetRendition = xmlnode_ContentRevisionRendition.SelectSingleNode("CONTENTREVISION_RENDITION");

                }

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("ASSETRENDITION");
                // AppendChild returns the appended node, so from here on xmlnode_AssetRendition
                // points to the new ASSETRENDITION and every field below goes inside it. After the
                // original, preview and thumbnail calls, CONTENTREVISION_RENDITION holds three
                // sibling ASSETRENDITION elements in that order.
                xmlnode_AssetRendition = xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("NAME");

                // This and each field below cover only ORIGINAL, PREVIEW and THUMBNAIL. For any
                // other rendition type the element is still appended, with no text.
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalFileName;
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewFileName;
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName;
                }

                xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("RENDITIONTYPE");

                // The type is written in mixed case as "Original", "Preview" or "Thumbnail", while
                // the error codes in the catch block use upper case.
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = "Original";
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = "Preview";
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = "Thumbnail";
                }

                xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("FILEFORMAT");

                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalFileFormat;
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewFileFormat;
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat;
                }

                xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                // Size, DPI, width, height and depth are written with the attribute values' own
                // ToString output.
                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("FILESIZE");

                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalSize.ToString();
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewSize.ToString();
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailSize.ToString();
                }

                xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("DPI");

                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalDPI.ToString();
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewDPI.ToString();
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI.ToString();
                }

                xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("WIDTH");

                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalWidth.ToString();
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewWidth.ToString();
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth.ToString();
                }

                xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("HEIGHT");

                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalHeight.ToString();
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewHeight.ToString();
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight.ToString();
                }

                xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("DEPTH");

                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalDepth.ToString();
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewDepth.ToString();
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth.ToString();
                }

                xmlnode_AssetRendition.AppendChild(xmlnode_AssetRenditionChild);

                // FILESYSTEM/FILE is appended after DEPTH as the last child of the rendition. This
                // is the element TransferFileAndUpdatePath later reads and replaces.
                xmlnode_FileSystem = xmldoc_DigitalAsset.CreateElement("FILESYSTEM");
                xmlnode_File = xmldoc_DigitalAsset.CreateElement("FILE");

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("NAME");

                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalFileName;
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewFileName;
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName;
                }

                xmlnode_File.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("PATH");

                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OriginalAttrObj.OriginalFilePath;
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.PreviewAttrObj.PreviewFilePath;
                }
                else if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath;
                }

                xmlnode_File.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("FIELDNAME");
                // FIELDNAME is the fixed text "ACTUALFILE" for every rendition type.
                xmlnode_AssetRenditionChild.InnerText = "ACTUALFILE";
                xmlnode_File.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_AssetRenditionChild = xmldoc_DigitalAsset.CreateElement("ONMEDIASERVER");
                // ToUpper gives "TRUE" or "FALSE" when OnMediaServer is a bool. Boolean.Parse in
                // TransferFileAndUpdatePath accepts either.
                xmlnode_AssetRenditionChild.InnerText = ThreadContextObj.OnMediaServer.ToString().ToUpper();
                xmlnode_File.AppendChild(xmlnode_AssetRenditionChild);

                xmlnode_FileSystem.AppendChild(xmlnode_File);

                xmlnode_AssetRendition.AppendChild(xmlnode_FileSystem);

                return true;
            }
            catch (Exception e)
            {
                // The message and error code depend on the rendition type, so a log entry shows
                // which of the three calls in CreateDigitalAsset failed.
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    sb_ErrorMessage.AppendFormat("Exception thrown in GenerateAssetRenditionNode for ORIGINAL : Message : {0}", e.Message);
                    strErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_GENERATEASSETRENDITIONNODEFORORGFAILED";
                }
                if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    sb_ErrorMessage.AppendFormat("Exception thrown in GenerateAssetRenditionNode for PREVIEW : Message : {0}", e.Message);
                    strErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_GENERATEASSETRENDITIONNODEFORPREVFAILED";
                }
                if (RenditionTypeValue == RenditionType.THUMBNAIL)
                {
                    sb_ErrorMessage.AppendFormat("Exception thrown in GenerateAssetRenditionNode for THUMBNAIL : Message : {0}", e.Message);
                    strErrorCode = "CATALOGJOBPROCESSOR_JOBHANDLER_GENERATEASSETRENDITIONNODEFORTHUMBFAILED";
                }

                // The exception text goes both into the message and into the additional info under
                // EXCEPTIONMESSAGE.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", e.Message);

                LogError(
                    strErrorCode,
                     sb_ErrorMessage.ToString(),
                    null,
                    strdict_AdditionalInfo,
                    ErrorType.EXCEPTION);

                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(e.Message, new StackTrace(true));

                return false;
            }
        }

        #endregion GenerateAssetrendition

        /// <summary>
        /// Sets the job node's STATUS text to "Error" and persists it through UpdateCatalogJob, but
        /// only when it is not already exactly "Error" (case-sensitive). A failed UpdateCatalogJob
        /// is logged and still returns true. The in-memory STATUS stays "Error" in that case, so a
        /// second call does not retry the update. Returns false only on an exception, for example
        /// when there is no STATUS child.
        /// </summary>
        private bool MarkJobAsError(XmlNode JobNode)
        {
            StringBuilder sb_ErrorMessage = null;

            try
            {
                sb_ErrorMessage = new StringBuilder();

                if (JobNode.SelectSingleNode("STATUS").InnerText != "Error")
                {
                    JobNode.SelectSingleNode("STATUS").InnerText = "Error";

                    if (!UpdateCatalogJob(JobNode))
                    {
                        sb_ErrorMessage.Append("Marking job status as Error failed.");

                        LogError(
                            "CATALOGJOBPROCESSOR_JOBHANDLER_MARKINGJOBSTATUSASERRORFAILED",
                            sb_ErrorMessage.ToString(),
                            null,
                            null,
                            ErrorType.ERROR);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(e.Message, new StackTrace(true));

                return false;
            }
        }
    }
}
