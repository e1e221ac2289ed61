/*
 * Records the outcome of cataloging one asset in a job. JobHandler works out per-asset status
 * codes and an overall job status, then sends them as a CATALOGJOB XML record to UpdateCatalogJob.
 * UpdateCatalogJobProcessingDetails first calls GetJobDetails, which serializes the thread
 * context's preview, thumbnail and original attributes, their rendition IDs and the cloned asset
 * node into one JOBDATA string. The caller cuts the cloned node back out and places the rest
 * inside the record's JOBDETAILSXML element. Along the way it reads and writes shared fields of
 * the class: NoOfProcessedAssets against iTotalAssets, IsProcessingComplete, isJobSuccessed and
 * LoggedERRORID. Both methods catch any exception, write it with WriteLogToNTFS, and report
 * failure through their return value instead of throwing.
 */
using System;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Welbeza;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Welbeza.Services.WindowsService.CatalogerHelper;
using System.Data.SqlClient;
using System.Text;


namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    partial class JobHandler
    {
        /// <summary>
        /// This function Updates the Catalog Job Processing Details
        /// </summary>
        /// <param name="ThreadContextObj">ThreadContext object</param>
        /// <param name="AssetID">Asset ID</param>
        /// <param name="IsAssetCreatedSuccessfully">Asset Created Status</param>
        /// <returns>returns True/False</returns>
        private bool UpdateCatalogJobProcessingDetails(ThreadContext ThreadContextObj, string AssetID, bool IsAssetCreatedSuccessfully)
        {
            // Filled only on the path where UpdateCatalogJob fails, to build the message passed to
            // LogError.
            StringBuilder ErrorCodeWithParams = null;
            // Holds the CATALOGJOB record text before it is parsed into UpdateXmlDoc.
            string ProcessJobDetails = null;
            XmlNode CatalogJobNode = null;
            XmlDocument UpdateXmlDoc = null;
            // Holds the JOBDATA text from GetJobDetails, which is trimmed of the cloned asset node
            // before being stored.
            string JobDetailsNode_XmlString = null;
            string strPreviewGenerated = null;
            string strThumbnailGenerated = null;
            string CurrentUdatedOn = null;
            string JobProcessingStatus = null;
            string CatalogJobStatus = null;
            string strAssetCreated = null;
            // Starts as "0", but the success path sets it to "1" or "3" and the failure path sets
            // it to "3". So "0" never reaches the record.
            string strIsValidBusinessInfo = "0";

            // Start and end offsets of the CLONEDDIGITALASSETNODE span inside
            // JobDetailsNode_XmlString, used to cut that span out.
            int firstPos = 0;
            int lastPos = 0;

            // Status flags written into the record as the text "0", "1", "2" or "3". The branches
            // below decide which one each flag gets.
            string isThumbnailAcquisitionFailed = null;
            string isPreviewAcquisitionFailed = null;
            string isNeedsToBeOrgAsThumbnail = null;
            string isNeedsToBeOrgAsPreview = null;
            string isNeedsToBeOrgAsOutputFile = null;

            try
            {
                UpdateXmlDoc = new XmlDocument();
                ErrorCodeWithParams = new StringBuilder();

                //Get Process Job details XML
                JobDetailsNode_XmlString = GetJobDetails(ThreadContextObj);
                // GetJobDetails returns an empty string on any exception. For a created asset that
                // counts as failure: the method returns false before any status field is changed
                // or any record is sent. For a failed asset it carries on and saves the error
                // record anyway.
                if (IsAssetCreatedSuccessfully && string.IsNullOrEmpty(JobDetailsNode_XmlString))
                {
                    return false;
                }
                //Check Whether AssetCreated or not
                if (IsAssetCreatedSuccessfully == true)
                {
                    // The original-output flag is "2" when OriginalGenerator is
                    // MSOfficeProcessorWrapper.dll or FLVWrapper.dll (compared case-insensitively)
                    // or is empty. It is "0" for any other generator. Example: "flvwrapper.DLL"
                    // also gives "2".
                    if ((string.Compare(ThreadContextObj.OriginalAttrObj.OriginalGenerator, "MSOfficeProcessorWrapper.dll", true) == 0)
                      || (string.Compare(ThreadContextObj.OriginalAttrObj.OriginalGenerator, "FLVWrapper.dll", true) == 0))
                        isNeedsToBeOrgAsOutputFile = "2"; //PD-2386 
                    else if (!string.IsNullOrEmpty(ThreadContextObj.OriginalAttrObj.OriginalGenerator)) //modified for Thumbnail.Data.IO Issue
                        isNeedsToBeOrgAsOutputFile = "0";
                    else
                        isNeedsToBeOrgAsOutputFile = "2";

                    // The preview flag defaults to "0". Only the cases below change it.
                    isNeedsToBeOrgAsPreview = "0";
                    // Example: UseOriginalAsPreview true gives PREVIEWGENERATED "1" and
                    // PRVATTRIBUTEUPDATED "1". A preview that exists with an empty
                    // PreviewGenerator gives "1" and "2". A preview that exists with a named
                    // generator gives "1" and "0".
                    if (ThreadContextObj.UseOriginalAsPreview == true || ThreadContextObj.PreviewExists==true)
                    {
                        strPreviewGenerated = "1";

                        if (ThreadContextObj.UseOriginalAsPreview == true)
                        {
                            isNeedsToBeOrgAsPreview = "1";
                        }
                        else if (string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.PreviewGenerator))
                        {
                            isNeedsToBeOrgAsPreview = "2";
                        }
                        else
                        {
                            isNeedsToBeOrgAsPreview = "0";
                        }
                    }
                    else
                    {
                        // There is no preview and the original is not used as one. With no preview
                        // generator configured, both flags become "2". Otherwise PREVIEWGENERATED
                        // is "0" and the preview flag keeps its default "0".
                        if (string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.PreviewGenerator))
                        {
                            strPreviewGenerated = "2";
                            isNeedsToBeOrgAsPreview = "2";
                        }
                        else
                        {
                            strPreviewGenerated = "0";
                            
                        }
                    }

                    // This runs after the block above, so for an existing preview made by either
                    // wrapper DLL it overwrites whatever that block chose, including "1" from
                    // UseOriginalAsPreview.
                    if (ThreadContextObj.PreviewExists == true)
                    {
                        if (string.Compare(ThreadContextObj.PreviewAttrObj.PreviewGenerator, "MSOfficeProcessorWrapper.dll", true) == 0 || string.Compare(ThreadContextObj.PreviewAttrObj.PreviewGenerator, "FLVWrapper.dll", true) == 0)
                            isNeedsToBeOrgAsPreview = "2";
                    }

                    // The thumbnail flags follow the same scheme as the preview ones, with no
                    // use-original case. An existing thumbnail gives THUMBNAILGENERATED "1", with
                    // THBATTRIBUTEUPDATED "2" only when no generator is named. A missing thumbnail
                    // with no generator gives "2" for both. A missing thumbnail with a generator
                    // gives "0" and "0".
                    isNeedsToBeOrgAsThumbnail = "0";
                    if (ThreadContextObj.ThumbnailExists == true)
                    {
                        strThumbnailGenerated = "1";
                        if (string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator))
                        {
                            isNeedsToBeOrgAsThumbnail = "2";
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator))
                        {
                            strThumbnailGenerated = "2";
                            isNeedsToBeOrgAsThumbnail = "2";
                        }
                        else
                        {
                            strThumbnailGenerated = "0";
                            
                        }
                    }
                    // IsBusinessInfoValid is a shared field of the class. It maps to "1" when true
                    // and "3" when false, and the job status check just below relies on that.
                    if (IsBusinessInfoValid == true)
                    { strIsValidBusinessInfo = "1"; }
                    else
                    {  strIsValidBusinessInfo = "3"; }
                    
                    ///If Design Media, No Preview generation and if Vedio file, No Thumbnail Generation and Design Media is not 3D Maya File
                    ///then set job status done.
                    if ((string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator) &&
                         string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.PreviewGenerator)) &&
                           (string.IsNullOrEmpty(ThreadContextObj.OriginalAttrObj.OriginalGenerator)))
                    {
                        //Get Job Processing Status
                        if (string.Compare(strIsValidBusinessInfo, "1", true) == 0)
                        {
                            // Reached only when no thumbnail, preview or original generator is
                            // configured, so no further processing step remains for this asset.
                            JobProcessingStatus = "Done";
                        }
                        // strIsValidBusinessInfo can only be "1" or "3" here, so exactly one of
                        // these two branches sets the status.
                        if (string.Compare(strIsValidBusinessInfo, "3", true) == 0)
                        {
                            JobProcessingStatus = "Error";
                        }
                    }
                    else
                    {
                        // At least one generator is configured, so the asset still has work
                        // pending and the record is marked In-Progress.
                        JobProcessingStatus = "In-Progress";
                    }

                    // ASSETCREATED is "1" only on this success path. The failure path below sets
                    // it to "3".
                    strAssetCreated = "1";
                }
                else
                {
                    // Asset creation failed, so every flag, including business info, is set to "3"
                    // and the asset's status is Error, whatever the thread context holds.
                    isNeedsToBeOrgAsOutputFile = "3";
                    strPreviewGenerated = "3";
                    isNeedsToBeOrgAsPreview = "3";
                    strThumbnailGenerated = "3";
                    isNeedsToBeOrgAsThumbnail = "3";
                    strAssetCreated = "3";
                    strIsValidBusinessInfo = "3";
                    JobProcessingStatus = "Error";
                }

                // Passes this asset's status with the job ID. The result is kept only when this
                // asset is Done and every asset has been processed; every other path below
                // overwrites it.
                CatalogJobStatus = GetCatalogerJobStatus(CatalogJobID, JobProcessingStatus);

                // The overall job status depends on this asset's status and on whether
                // NoOfProcessedAssets has reached iTotalAssets. Until the counts match, the job
                // stays In-Progress.
                if (string.Compare(JobProcessingStatus, "Done", true) == 0)
                {
                    // Example: with iTotalAssets 5, a Done asset at NoOfProcessedAssets 5 uses the
                    // status from GetCatalogerJobStatus, while at 3 it gives In-Progress.
                    if (NoOfProcessedAssets == iTotalAssets)
                    {
                        // If GetCatalogerJobStatus returns something other than Done or Error,
                        // that value is stored unchanged and neither completion flag is touched.
                        if (string.Compare(CatalogJobStatus, "Done", true) == 0)
                        {
                            //Set Job Status flag to Done
                            IsProcessingComplete = true;
                            // IsProcessingComplete and isJobSuccessed are shared fields. They keep
                            // these values even if the record update later fails.
                            isJobSuccessed = true;
                        }
                        else if (string.Compare(CatalogJobStatus, "Error", true) == 0)
                        {
                            //Set Job Status flag to Error
                            IsProcessingComplete = true;
                            isJobSuccessed = false;
                        }
                    }
                    else
                    {
                        //Consider Job Status as In-Progress
                        CatalogJobStatus = "In-Progress";
                    }
                }
                else if (string.Compare(JobProcessingStatus, "Error", true) == 0)
                {
                    // Example: with iTotalAssets 5, an Error asset at NoOfProcessedAssets 5 ends
                    // the job as Error and unsuccessful. At 4 of 5, the job stays In-Progress.
                    if (NoOfProcessedAssets == iTotalAssets)
                    {
                        CatalogJobStatus = "Error";
                        //Set Job Status flag to Error
                        IsProcessingComplete = true;
                        isJobSuccessed = false;
                    }
                    else
                    {
                        //Consider Job Status as In-Progress
                        CatalogJobStatus = "In-Progress";
                    }
                }
                else
                {
                    // Reached when this asset is In-Progress, meaning it still has a generator to
                    // run, so the job cannot be finished yet.
                    CatalogJobStatus = "In-Progress";
                }

                //Prepare whole Job Processing XML
                ProcessJobDetails = string.Format(@"<CATALOGJOB>
                                                        <CATALOGJOBID>{0}</CATALOGJOBID>
                                                        <STATUS>{10}</STATUS>
                                                        <NOOFPROCESSEDASSETS>{11}</NOOFPROCESSEDASSETS>
                                                        <CATALOGJOB_PROCESSINGDETAILS TYPE='RELATION'>
                                                            <CATALOGJOBDETAILS>
                                                                <ASSETID>{1}</ASSETID>
                                                                <ASSETNAME>{2}</ASSETNAME>
                                                                <ASSETCREATED>{12}</ASSETCREATED>
                                                                <ORGATTRIBUTEUPDATED>{6}</ORGATTRIBUTEUPDATED>
                                                                <PREVIEWGENERATED>{3}</PREVIEWGENERATED>
                                                                <PRVATTRIBUTEUPDATED>{7}</PRVATTRIBUTEUPDATED>
                                                                <THUMBNAILGENERATED>{4}</THUMBNAILGENERATED>
                                                                <THBATTRIBUTEUPDATED>{8}</THBATTRIBUTEUPDATED>
                                                                <PROCESSINGSTATUS>{9}</PROCESSINGSTATUS>
                                                                <JOBDETAILSXML></JOBDETAILSXML>
                                                                <UPDATEDON>{5}</UPDATEDON>
                                                                <ERRORIDLIST>{13}</ERRORIDLIST> 
                                                                <ISVALIDBUSINESSINFO>{14}</ISVALIDBUSINESSINFO>  
                                                            </CATALOGJOBDETAILS>
                                                        </CATALOGJOB_PROCESSINGDETAILS>
                                                    </CATALOGJOB>",
                                                            CatalogJobID,            //{0}
                                                            AssetID,                 //{1}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFileName), //{2}
                                                            strPreviewGenerated,     //{3}
                                                            strThumbnailGenerated,   //{4}
                                                            ALCommon.DateTimeToXml(DateTime.Now),  //{5}   
                                                            isNeedsToBeOrgAsOutputFile,                  //{6}
                                                            isNeedsToBeOrgAsPreview,                   //{7}
                                                            isNeedsToBeOrgAsThumbnail,                 //{8}
                                                            JobProcessingStatus,     //{9}
                                                            CatalogJobStatus,        //{10}
                                                            NoOfProcessedAssets.ToString(),  //{11}
                                                            strAssetCreated,         //{12}
                                                            LoggedERRORID,
                                                            strIsValidBusinessInfo
                                                   );
                // The record above uses its placeholders out of order; the last two arguments fill
                // {13} ERRORIDLIST and {14} ISVALIDBUSINESSINFO. Clearing LoggedERRORID right
                // after formatting means each logged error list goes into exactly one record. It
                // is cleared even if parsing or the update below fails.
                LoggedERRORID = null;

                //load Xml into Xml Document
                UpdateXmlDoc.LoadXml(ProcessJobDetails);

                // Only ASSETNAME goes through TrimAndReplaceSpecialChars. The other values are
                // inserted as they are, so markup they contain can make LoadXml throw, which ends
                // in the catch below. After a successful load the root element is CATALOGJOB, so
                // this lookup finds it.
                CatalogJobNode = UpdateXmlDoc.SelectSingleNode("CATALOGJOB");

                //insert Xml string (Job Details Info) in Node
                if (CatalogJobNode != null)
                {
                    // GetJobDetails embeds the whole cloned asset node inside
                    // CLONEDDIGITALASSETNODE. This span is cut out so the stored job details keep
                    // everything except that node.
                    firstPos = JobDetailsNode_XmlString.IndexOf("<CLONEDDIGITALASSETNODE>");
                    // Adds the closing tag's length of 25 so the cut covers the tag itself.
                    // Example: opening tag at 100 and closing tag at 400 give lastPos 425.
                    lastPos = JobDetailsNode_XmlString.LastIndexOf("</CLONEDDIGITALASSETNODE>") + "</CLONEDDIGITALASSETNODE>".Length;
                    // For an empty details string, IndexOf returns -1 for firstPos, so nothing is
                    // removed.
                    if (firstPos != -1 && lastPos != -1)
                    {
                        // Removes lastPos minus firstPos characters. In the example that is 325
                        // characters starting at 100, which takes out the opening tag, the node
                        // and the closing tag together.
                        JobDetailsNode_XmlString = JobDetailsNode_XmlString.Remove(firstPos, lastPos - firstPos);
                    }
                    // InnerXml parses the string as child markup. An empty string from a failed
                    // GetJobDetails reaches this point only for a failed asset, whose record is
                    // then saved with empty JOBDETAILSXML.
                    CatalogJobNode.SelectSingleNode("CATALOGJOB_PROCESSINGDETAILS/CATALOGJOBDETAILS/JOBDETAILSXML").InnerXml = JobDetailsNode_XmlString;
                    //Updating CatalogJob


                    if (UpdateCatalogJob(CatalogJobNode) != true)
                    {
                        // strdict_AdditionalInfo is a shared field. It is cleared and refilled
                        // with the parent asset name before LogError is called.
                        strdict_AdditionalInfo.Clear();
                        strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);
                        ErrorCodeWithParams.AppendFormat("DigitalAsset creation failed for {0}, Updating Job processing details have failed", ThreadContextObj.ParentDigitalAssetName);
                        // The error is logged with the parent asset's name, and the method returns
                        // false. Status fields set earlier in this call keep their new values.
                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_UPDATEJOBPROCESSINGDETAILSFAILED", ErrorCodeWithParams.ToString(), null, null, ErrorType.ERROR);

                        return false;
                    }
                }

                // Also returned when UpdateCatalogJob reports success.
                return true;
            }
            catch (Exception ex)
            {
               
                // Any exception, including an XmlException from LoadXml or a failure inside the
                // called helpers, is only written to the log. The caller sees false.
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS("Exception Occured while Updating Job Processing Details in Method ( " + MethodBase.GetCurrentMethod().Name + " )", new StackTrace(true));
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));

                return false;
            }
        }

        ///  <summary>
        ///  This function Gets the Process Job details XML
        ///  </summary>
        ///  <param name="ThreadContextObj">ThreadContext object</param>
        ///  <returns>returns the XmlString</returns>
        private string GetJobDetails(ThreadContext ThreadContextObj)
        {
            // Fragments for the preview, thumbnail and original sections, plus the format details
            // and the finished JOBDATA text returned to the caller.
            string ImpParams = null;
            string PreviewJobDetails = null;
            string ThumbnailJobDetails = null;
            string OriginalJobDetails = null;
            string FormatDetails = null;
            string GetCatalogJobDetails = null;

            try
            {
                // The preview section has three shapes. An existing preview lists its own file and
                // rendition ID. Using the original as preview lists the original's file with the
                // preview rendition ID. Otherwise only the non-empty intermediate fields are
                // written.
                if (ThreadContextObj.PreviewExists == true)
                {
                    // The XPath starts with "//", so it searches the whole document that owns
                    // ClonedDigitalAssetNode, not just that node's subtree. translate lower-cases
                    // RENDITIONTYPE, so "Preview" and "PREVIEW" both match. If no such rendition
                    // exists, SelectSingleNode returns null, InnerText throws, and the method
                    // returns an empty string.
                    PreviewJobDetails = string.Format(@"<PREVIEWFILENAME>{0}</PREVIEWFILENAME>           
                                                    <PREVIEWFILEPATH>{1}</PREVIEWFILEPATH>           
                                                    <PREVIEWFILEEXTENSION>{2}</PREVIEWFILEEXTENSION>                                                    
                                                    <ASSETRENDITIONID>{3}</ASSETRENDITIONID>
                                                    <PREVIEWFILEFORMAT>{4}</PREVIEWFILEFORMAT>",
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.PreviewAttrObj.PreviewFileName),                                                                                       //{0}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.PreviewAttrObj.PreviewFilePath),                                                                                       //{1}
                                                            ThreadContextObj.PreviewAttrObj.PreviewFileExtension,                                                                                                              //{2}
                                                            ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode("//CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='preview']]/ASSETRENDITIONID").InnerText,    //{3}
                                                            ThreadContextObj.PreviewAttrObj.PreviewFileFormat                                                                                                                 //{4}
                                                       );
                }
                else if (ThreadContextObj.UseOriginalAsPreview == true)
                {
                    // PreviewJobDetails is still null here, and string.Format writes a null
                    // argument as empty text, so {0} adds nothing. The file fields come from the
                    // original, but ASSETRENDITIONID is still the preview rendition, so that
                    // rendition must exist.
                    PreviewJobDetails = string.Format(@"{0}<PREVIEWFILENAME>{1}</PREVIEWFILENAME>           
                                                    <PREVIEWFILEPATH>{2}</PREVIEWFILEPATH>           
                                                    <PREVIEWFILEEXTENSION>{3}</PREVIEWFILEEXTENSION>
                                                    <ASSETRENDITIONID>{4}</ASSETRENDITIONID>
                                                    <PREVIEWFILEFORMAT>{5}</PREVIEWFILEFORMAT>", 
                                                            PreviewJobDetails,                                                                                                  //{0}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFileName),                                    //{1}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),                                    //{2}
                                                            ThreadContextObj.OriginalAttrObj.OriginalFileExtension,                                                           //{3}
                                                            ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode("//CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='preview']]/ASSETRENDITIONID").InnerText,   //{4}
                                                            ThreadContextObj.OriginalAttrObj.OriginalFileFormat                                                               //{5}
                                                       );
                }
                else
                {
                    // With no preview yet, each field is appended only when its text is non-empty.
                    // Example: only a file name and extension give just those two elements
                    // followed by PREVIEWFILEFORMAT.
                    if (!string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.PreviewFileName))
                    {
                        PreviewJobDetails = string.Format("<PREVIEWFILENAME>{0}</PREVIEWFILENAME>", ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.PreviewAttrObj.PreviewFileName));
                    }
                    if (!string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.PreviewFilePath))
                    {
                        PreviewJobDetails = string.Format("{0}<PREVIEWFILEPATH>{1}</PREVIEWFILEPATH>", PreviewJobDetails, ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.PreviewAttrObj.PreviewFilePath));
                    }
                    if (!string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.PreviewFileExtension))
                    {
                        PreviewJobDetails = string.Format("{0}<PREVIEWFILEEXTENSION>{1}</PREVIEWFILEEXTENSION>", PreviewJobDetails, ThreadContextObj.PreviewAttrObj.PreviewFileExtension);
                    }
                    if (!string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath))
                    {
                        PreviewJobDetails = string.Format("{0}<INTERMIDIATEPRVFILEPATH>{1}</INTERMIDIATEPRVFILEPATH>", PreviewJobDetails, ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath));
                    }
                    if (!string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.TempPrvFilePath))
                    {
                        PreviewJobDetails = string.Format("{0}<TEMPPRVFILEPATH>{1}</TEMPPRVFILEPATH>", PreviewJobDetails, ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.PreviewAttrObj.TempPrvFilePath));
                    }
                    // The check is on the ToString text of IsFileCopiedToTempLocation. The value
                    // is written upper-cased, so True is stored as TRUE.
                    if (!string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.IsFileCopiedToTempLocation.ToString()))
                    {
                        PreviewJobDetails = string.Format("{0}<ISFILECOPIEDTOTEMPLOCATION>{1}</ISFILECOPIEDTOTEMPLOCATION>", PreviewJobDetails, ThreadContextObj.PreviewAttrObj.IsFileCopiedToTempLocation.ToString().ToUpper());
                    }

                    // PREVIEWFILEFORMAT is always appended in this branch, even when empty, so the
                    // element is present in all three preview shapes.
                    PreviewJobDetails = string.Format("{0}<PREVIEWFILEFORMAT>{1}</PREVIEWFILEFORMAT>", PreviewJobDetails, ThreadContextObj.PreviewAttrObj.PreviewFileFormat);
                }

                // Appended to whichever preview shape was built, so the generator, Mac type and
                // creator, and the upper-cased managed-generator value are always present. A null
                // generator becomes an empty element.
                PreviewJobDetails = string.Format(@"{0}<PREVIEWGENERATOR>{1}</PREVIEWGENERATOR>       
                                                           <PRVMACTYPE>{2}</PRVMACTYPE>   
                                                           <PRVMACCREATOR>{3}</PRVMACCREATOR>
                                                           <MANAGEDGENERATOR>{4}</MANAGEDGENERATOR>", PreviewJobDetails,
                                                           ThreadContextObj.PreviewAttrObj.PreviewGenerator,
                                                           ThreadContextObj.PreviewAttrObj.PrvMacType,
                                                           ThreadContextObj.PreviewAttrObj.PrvMacCreator,
                                                           ThreadContextObj.PreviewAttrObj.ManagedGenerator.ToString().ToUpper()
                                                   );

                // The thumbnail section is built the same way as the preview one, without a
                // use-original case. Here the thumbnail rendition ID is looked up, and a missing
                // thumbnail rendition makes InnerText throw into the catch.
                if (ThreadContextObj.ThumbnailExists == true)
                {
                    ThumbnailJobDetails = string.Format(@"<THUMBNAILFILENAME>{0}</THUMBNAILFILENAME>
                                                    <THUMBNAILFILEPATH>{1}</THUMBNAILFILEPATH>
                                                    <THUMBNAILFILEEXTENSION>{2}</THUMBNAILFILEEXTENSION>
                                                    <ASSETRENDITIONID>{3}</ASSETRENDITIONID>",
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName),                             //{0}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath),                             //{1}
                                                            ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension,                                                    //{2}
                                                            ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode("//CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='thumbnail']]/ASSETRENDITIONID").InnerText          //{3}
                                                       );
                }
                else
                {
                    // Only non-empty fields are appended while no thumbnail exists, so a thumbnail
                    // that was never attempted produces just the common elements added below.
                    if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName))
                    {
                        ThumbnailJobDetails = string.Format("<THUMBNAILFILENAME>{0}</THUMBNAILFILENAME>", ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName));
                    }
                    if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath))
                    {
                        ThumbnailJobDetails = string.Format("{0}<THUMBNAILFILEPATH>{1}</THUMBNAILFILEPATH>", ThumbnailJobDetails, ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath));
                    }
                    if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension))
                    {
                        ThumbnailJobDetails = string.Format("{0}<THUMBNAILFILEEXTENSION>{1}</THUMBNAILFILEEXTENSION>", ThumbnailJobDetails, ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension);
                    }
                    if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.IntermidiateThumFilePath))
                    {
                        ThumbnailJobDetails = string.Format("{0}<INTERMIDIATETHUMFILEPATH>{1}</INTERMIDIATETHUMFILEPATH>", ThumbnailJobDetails, ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.IntermidiateThumFilePath));
                    }
                    if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.TempThumbFilePath))
                    {
                        ThumbnailJobDetails = string.Format("{0}<TEMPTHUMBFILEPATH>{1}</TEMPTHUMBFILEPATH>", ThumbnailJobDetails, ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.TempThumbFilePath));
                    }
                    // Unlike the preview section, this value is written as ToString returns it,
                    // without upper-casing.
                    if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.IsFileCopiedToTempLocation.ToString()))
                    {
                        ThumbnailJobDetails = string.Format("{0}<ISFILECOPIEDTOTEMPLOCATION>{1}</ISFILECOPIEDTOTEMPLOCATION>", ThumbnailJobDetails, ThreadContextObj.ThumbnailAttrObj.IsFileCopiedToTempLocation.ToString());
                    }
                }

                // The thumbnail format lives in this shared tail rather than in the branches, so
                // it is written whether or not a thumbnail exists. ThumbMacCreator is the only
                // value here passed through TrimAndReplaceSpecialChars.
                ThumbnailJobDetails = string.Format(@"{0}<THUMBNAILFILEFORMAT>{1}</THUMBNAILFILEFORMAT>
                                                    <THUMBNAILGENERATOR>{2}</THUMBNAILGENERATOR>
                                                    <THUMBMACTYPE>{3}</THUMBMACTYPE>
                                                    <THUMBMACCREATOR>{4}</THUMBMACCREATOR>
                                                    <MANAGEDGENERATOR>{5}</MANAGEDGENERATOR>", ThumbnailJobDetails,
                                                    ThreadContextObj.ThumbnailAttrObj.ThumbnailFileFormat,
                                                    ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator,
                                                    ThreadContextObj.ThumbnailAttrObj.ThumbMacType,
                                                    ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ThumbnailAttrObj.ThumbMacCreator),
                                                    ThreadContextObj.ThumbnailAttrObj.ManagedGenerator.ToString().ToUpper()
                                                   );

                // The original section is always written in full with no existence check. This
                // means the cloned asset must hold an original rendition, or the lookup for {9}
                // throws and the method returns an empty string.
                OriginalJobDetails = string.Format(@"<ORIGINALFILENAME>{0}</ORIGINALFILENAME>
                                                    <ORIGINALFILEPATH>{1}</ORIGINALFILEPATH>
                                                    <ORIGINALFILEEXTENSION>{2}</ORIGINALFILEEXTENSION>
                                                    <ORIGINALFILEFORMAT>{3}</ORIGINALFILEFORMAT>
                                                    <ORIGINALSIZE>{4}</ORIGINALSIZE>                                                    
                                                    <ORGMACTYPE>{5}</ORGMACTYPE>
                                                    <ORGMACCREATOR>{6}</ORGMACCREATOR>
                                                    <ORIGINALGENERATOR>{7}</ORIGINALGENERATOR>
                                                    <MANAGEDGENERATOR>{8}</MANAGEDGENERATOR>
                                                    <ASSETRENDITIONID>{9}</ASSETRENDITIONID>
                                                    <TEMPORGFILEPATH>{10}</TEMPORGFILEPATH>
                                                    <INTERMIDIATEORGFILEPATH>{11}</INTERMIDIATEORGFILEPATH>",
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFileName),                               //{0}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OriginalFilePath),                               //{1}
                                                            ThreadContextObj.OriginalAttrObj.OriginalFileExtension,                                                      //{2}
                                                            ThreadContextObj.OriginalAttrObj.OriginalFileFormat,                                                         //{3}
                                                            ThreadContextObj.OriginalAttrObj.OriginalSize,                                                               //{4}       
                                                            ThreadContextObj.OriginalAttrObj.OrgMacType,                                                                 //{5}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.OrgMacCreator),                                  //{6}
                                                            ThreadContextObj.OriginalAttrObj.OriginalGenerator,                                                          //{7}
                                                            ThreadContextObj.OriginalAttrObj.ManagedGenerator.ToString().ToUpper(),                                      //{8}
                                                            ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode("//CONTENTREVISION_RENDITION/ASSETRENDITION[RENDITIONTYPE[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')='original']]/ASSETRENDITIONID").InnerText,  //{9}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.TempOrgFilePath),                                                            //{10}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath)                         //{11}
                                                   );
                // FORMATDETAILS holds the FormatDetails node's markup as is, or stays empty when
                // there is none.
                if (ThreadContextObj.FormatDetails != null)
                {
                    FormatDetails = ThreadContextObj.FormatDetails.OuterXml;
                }
                else
                {
                    FormatDetails = "";
                }

                // Placeholders are out of order: {17} to {19} carry the preview, thumbnail and
                // original fragments, and {20} to {22} carry the trailing values. The fragments
                // are inserted as raw markup, so they become child elements when the caller parses
                // this with InnerXml. CLONEDDIGITALASSETNODE holds the full OuterXml of the cloned
                // asset, which the caller strips before storing.
                GetCatalogJobDetails = string.Format(@"<JOBDATA>
                                                <CATALOGJOBID>{0}</CATALOGJOBID>
                                                <PREVIEWEXISTS>{1}</PREVIEWEXISTS>
                                                <THUMBNAILEXISTS>{2}</THUMBNAILEXISTS>
                                                <ISBINHEX>{3}</ISBINHEX>
                                                <ISTHUMBBINHEX>{4}</ISTHUMBBINHEX>
                                                <ISPRVBINHEX>{5}</ISPRVBINHEX>
                                                <GENTHUMBFROMPREVIEW>{6}</GENTHUMBFROMPREVIEW>
                                                <THBFROMORGGENERATOR>{7}</THBFROMORGGENERATOR>
                                                <FORMATDETAILS>{8}</FORMATDETAILS>
                                                <PREVIEWATTROBJ>{17}</PREVIEWATTROBJ>
                                                <THUMBNAILATTROBJ>{18}</THUMBNAILATTROBJ>
                                                <ORIGINALATTROBJ>{19}</ORIGINALATTROBJ>
                                                <DIGITALASSETID>{9}</DIGITALASSETID>
                                                <CONTENTREVISIONID>{10}</CONTENTREVISIONID>
                                                <SECTIONID>{11}</SECTIONID>
                                                <ONMEDIASERVER>{12}</ONMEDIASERVER>
                                                <TEMPFOLDERPATH>{13}</TEMPFOLDERPATH>
                                                <PARENTDIGITALASSETNAME>{14}</PARENTDIGITALASSETNAME>
                                                <SECTIONPATH>{15}</SECTIONPATH>
                                                <MEDIAPROCESSOR>{16}</MEDIAPROCESSOR>
                                                <USEORIGINALASPREVIEW>{20}</USEORIGINALASPREVIEW>
                                                <CLONEDDIGITALASSETNODE>{21}</CLONEDDIGITALASSETNODE>
                                                <TENANTCATALOGINGPREFERENCESXML>{22}</TENANTCATALOGINGPREFERENCESXML>
                                           </JOBDATA>",
                                                            CatalogJobID,                                                                               //{0}
                                                            ThreadContextObj.PreviewExists.ToString().ToUpper(),                                        //{1}
                                                            ThreadContextObj.ThumbnailExists.ToString().ToUpper(),                                      //{2}
                                                            ThreadContextObj.IsBinHex.ToString().ToUpper(),                                             //{3}
                                                            ThreadContextObj.IsThumbBinHex.ToString().ToUpper(),                                        //{4}
                                                            ThreadContextObj.IsPrvBinHex.ToString().ToUpper(),                                          //{5}
                                                            ThreadContextObj.GenThumbFromPreview.ToString().ToUpper(),                                  //{6}
                                                            ThreadContextObj.ThbFromOrgGenerator,                                                       //{7}
                                                            FormatDetails,                                                                              //{8}
                                                            ThreadContextObj.DigitalAssetID.ToString(),                                                 //{9}
                                                            ThreadContextObj.ContentRevisionID,                                                         //{10}
                                                            ThreadContextObj.SectionID.ToString(),                                                      //{11}
                                                            ThreadContextObj.OnMediaServer.ToString().ToUpper(),                                        //{12}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.TempFolderPath),                                            //{13}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.ParentDigitalAssetName),                                    //{14}
                                                            ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.str_SectionPath),                                           //{15}
                                                            ThreadContextObj.MediaProcessor,
                                                            PreviewJobDetails,
                                                            ThumbnailJobDetails,
                                                            OriginalJobDetails,
                                                            ThreadContextObj.UseOriginalAsPreview.ToString().ToUpper(),
                                                            ThreadContextObj.ClonedDigitalAssetNode.OuterXml,
                                                            TenantCatalogingPreferencesXML                                                              //{22}
                                                   );
                // Returned as one unparsed string. Nothing here checks that it is well formed;
                // that only surfaces when the caller assigns it through InnerXml.
                return GetCatalogJobDetails;
            }
            catch (Exception ex)
            {
                // The failure is only logged. The empty return value is what callers see, and the
                // job record update treats it as a failure.
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS("Exception Occured while getting Job Processing Details in Method ( " + MethodBase.GetCurrentMethod().Name + " )", new StackTrace(true));
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                // An empty string, never null, is the failure signal. For an empty result the
                // caller's search for the cloned node finds nothing to remove.
                return string.Empty;
            }
        }
    }
}
