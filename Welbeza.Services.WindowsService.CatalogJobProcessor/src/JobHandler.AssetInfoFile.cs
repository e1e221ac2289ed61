/*
 * Loads a cataloging job's AssetInfo XML, checks it against the job's Originals folder, and then
 * catalogs each listed asset into a section that is created on demand through the DAM web service.
 * ProcessAssetInfoFile has to run first: it reads the tenant settings and sets JobPath,
 * EnableVersoning and XMPSupportRequired, and it leaves DigitalAssetNodes holding the top-level
 * assets that are not yet cataloged. ProcessDigitalAssetList then resolves each asset's section
 * through SectionDetailsCache and hands the asset to ProcessDigitalAsset. ProcessDigitalAsset
 * creates the child assets and then their parent, and builds previews and thumbnails in a second
 * pass. Plugins can inspect or change the shared CatalogerContextObj at fixed points.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Collections.Specialized;
using Welbeza.WebServices;
using Welbeza.WebServices.ALDAMWS;
using Welbeza.Services.WindowsService.CatalogerHelper;
using System.Xml.Xsl;
using WrapperHelper = Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper;

namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    partial class JobHandler
    {
        /// <summary>
        /// Returns true only when the AssetInfo file loads and matches the Originals folder. Each
        /// validation failure is logged and returns false, and the job is left as it is, as the
        /// inline comments note.
        /// </summary>
        bool ProcessAssetInfoFile(XmlNode JobNode)
        {
            StringBuilder sbr = null;
            int os_fileCount = 0;
            DirectoryInfo dir_orgDocument = null;
            StringBuilder err = null;
            StringBuilder strbdr_OriginalsLocation = null;
            StringCollection strCol_TenantInfo = null;
            XmlNode AssetInformationNode = null;

            try
            {
                sbr = new StringBuilder();
                strbdr_OriginalsLocation = new StringBuilder();
                err = new StringBuilder();
                strCol_TenantInfo = new StringCollection();
                // The collection created just above is replaced by the tenant's entry, which is
                // read by position: 0 mount point, 1 versioning flag, 2 thread timeout, 3 combined
                // flag, 4 preferences XML, 5 XMP flag, 6 network folder. An unknown TenantName
                // yields null, so the indexing below throws and the catch returns false.
                strCol_TenantInfo = (StringCollection)TenantInfo[TenantName];
                MountPoint = strCol_TenantInfo[0];
                TenantCatalogingPreferencesXML = strCol_TenantInfo[4];
                XMPSupportRequired = strCol_TenantInfo[5];
                NetworkFolderPath = strCol_TenantInfo[6];
                // The comparison ignores case, so "true" or "True" enables versioning and any
                // other text disables it. The AssetInfo root attribute read further down can still
                // override this.
                if (strCol_TenantInfo[1].ToUpper() == "TRUE")
                {
                    EnableVersoning = true;
                }
                else
                {
                    EnableVersoning = false;
                }

                // A non-numeric value makes Convert.ToInt32 throw FormatException, which ends in
                // the catch block. A null value becomes 0.
                ThreadTimeOut = Convert.ToInt32(strCol_TenantInfo[2]);
                // This method only ever sets the flag to true and never clears it, so a "0" or
                // missing value leaves whatever value it already held.
                if (strCol_TenantInfo[3] != null && strCol_TenantInfo[3] == "1")
                {
                    CatalogerAndOMTogether = true;
                }
                //Evaluate Path
                if (!MountPoint.StartsWith("\\"))
                {
                    StringBuilder tempStringBuilder = new StringBuilder(100);
                    // A local mount point becomes a share on this machine named after its last
                    // folder. For example, "D:\Shares\Assets" becomes "\\<cataloger IP>\Assets". A
                    // trailing backslash makes Path.GetFileName return "", which gives
                    // "\\<cataloger IP>\".
                    tempStringBuilder.AppendFormat("\\\\{0}\\{1}", this.GetCatlogerMachineIPAddress(), Path.GetFileName(MountPoint));
                    CatalogerMountPointUNCPath = tempStringBuilder.ToString();
                }
                else
                {
                    //if assetserver is on different machine the the network path of the share is given.
                    CatalogerMountPointUNCPath = MountPoint;
                }
                // A non-empty JOBPATH in the job node wins. Otherwise the path is built from the
                // local MountPoint, not the UNC path, as MountPoint\LoginName\JOBNAME. A missing
                // JOBNAME node throws here.
                if (JobNode.SelectSingleNode("JOBPATH") != null && !string.IsNullOrEmpty(JobNode.SelectSingleNode("JOBPATH").InnerText))
                {
                    JobPath = JobNode.SelectSingleNode("JOBPATH").InnerText;
                }
                else
                {
                    sbr.AppendFormat("{0}\\{1}\\{2}", MountPoint, LoginName, JobNode.SelectSingleNode("JOBNAME").InnerText);
                    JobPath = sbr.ToString();
                }
                // Every job folder is derived from JobPath: Originals, the extensionless AssetInfo
                // file, Previews and Thumbnails. sbr is cleared before each path is built because
                // it is reused.
                strbdr_OriginalsLocation.AppendFormat("{0}\\Originals", JobPath);
                sbr.Remove(0, sbr.Length);
                sbr.AppendFormat("{0}\\AssetInfo", JobPath);
                AssetInfoPath = sbr.ToString();
                sbr.Remove(0, sbr.Length);

                // The document is stored in the shared context so that plugins work on the same
                // instance. If the AssetInfo file is missing or is not valid XML, Load throws and
                // the method returns false through the catch.
                CatalogerContextObj.JobInformationObj.AssetInfoDocument = new XmlDocument();
                CatalogerContextObj.JobInformationObj.AssetInfoDocument.Load(AssetInfoPath);
                CatalogerContextObj.JobInformationObj.JobPath = JobPath;

                // The root element is read from the context only after this plugin returns, so
                // every check below sees any change the plugin made to the document.
                InvokePlugin("BEFOREASSETINFOPROCESSING", CatalogerContextObj);

                AssetInformationNode = CatalogerContextObj.JobInformationObj.AssetInfoDocument.DocumentElement;

                //Get Versoning attribute from AssetInfo root node and override value set in preferences
                if (AssetInformationNode.Attributes.GetNamedItem("EnableVersioning") != null)
                {
                    // Only "FALSE", in any case, turns versioning off. Any other value of the
                    // attribute, including an empty one, turns it on, whatever the tenant
                    // preference says.
                    if (AssetInformationNode.Attributes.GetNamedItem("EnableVersioning").Value.ToUpper() == "FALSE")
                    {
                        EnableVersoning = false;
                    }
                    else
                    {
                        EnableVersoning = true;
                    }
                }
                // Check if the DigitalAsset Count matches with the number of Files inside the Originals Folder
                // Only if they match we proceed with the processing of files.
                os_fileCount = Convert.ToInt32(AssetInformationNode.SelectSingleNode("DIGITALASSETCOUNT").InnerText);
                if (Directory.Exists(strbdr_OriginalsLocation.ToString()))
                {
                    dir_orgDocument = new DirectoryInfo(strbdr_OriginalsLocation.ToString());
                    // This check only requires at least as many files as declared. With a count of
                    // 3 and 5 files it passes; with a count of 5 and 3 files the job aborts.
                    if (os_fileCount > dir_orgDocument.GetFiles().LongLength)
                    {
                        err.Append("File count in originals folder does not match Assetinfo file count, job processing Aborted.");
                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ORGFILECOUNTNOTMATCHWITHASSETINFO", err.ToString(), null, null, ErrorType.ERROR);
                        // Return from here Job will remain in processing state.
                        return false;
                    }
                }
                else
                {
                    err.Append("Originals folder not found, job processing Aborted.");
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ORGFOLDERNOTFOUND", err.ToString(), null, null, ErrorType.ERROR);
                    // Return from here Job will remain in processing state.
                    return false;
                }

                // Directory.CreateDirectory also creates any missing parent folders, so Previews
                // and Thumbnails exist before any rendition is generated.
                sbr.Remove(0, sbr.Length);
                sbr.AppendFormat("{0}\\Previews", JobPath);
                if (!Directory.Exists(sbr.ToString()))
                {
                    Directory.CreateDirectory(sbr.ToString());
                }
                sbr.Remove(0, sbr.Length);
                sbr.AppendFormat("{0}\\Thumbnails", JobPath);
                if (!Directory.Exists(sbr.ToString()))
                {
                    Directory.CreateDirectory(sbr.ToString());
                }

                // "//DIGITALASSET" matches every DIGITALASSET element in the document, including
                // children nested under PARENT_CHILDASSET, so children count toward the
                // DIGITALASSETCOUNT comparison below.
                DigitalAssetNodes = CatalogerContextObj.JobInformationObj.AssetInfoDocument.SelectNodes("//DIGITALASSET");

                // The counts must match exactly. After that, each NAME must exist as a file
                // directly under Originals, and the first missing file aborts the job.
                if (os_fileCount == DigitalAssetNodes.Count)
                {
                    foreach (XmlNode tmpDigitalAssetNode in DigitalAssetNodes)
                    {
                        sbr.Remove(0, sbr.Length);
                        sbr.AppendFormat("{0}\\{1}", strbdr_OriginalsLocation, tmpDigitalAssetNode.SelectSingleNode("NAME").InnerText);
                        if (!File.Exists(sbr.ToString()))
                        {
                            // strdict_AdditionalInfo is a shared member, so it is cleared before
                            // each log call to keep entries from earlier logs out of this one.
                            strdict_AdditionalInfo.Clear();
                            strdict_AdditionalInfo.Add("DIGITALASSETNAME", tmpDigitalAssetNode.SelectSingleNode("NAME").InnerText);
                            err.AppendFormat("The file name {0} provided in AssetInfo file is not in the Originals folder, job processing Aborted.", tmpDigitalAssetNode.SelectSingleNode("NAME").InnerText);
                            LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ORGFILENOTPRESENT", err.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                            // Return from here Job will remain in processing state.
                            return false;
                        }
                    }
                }
                else
                {
                    err.Append("AssetInfo filecount and the number of DigitalAsset node does not match, job processing Aborted.");
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FILECOUNTNOTMATCHWITHASSETINFO", err.ToString(), null, null, ErrorType.ERROR);
                    // Return from here Job will remain in processing state.
                    return false;
                }

                // The list is narrowed to top-level assets under a root SECTION that have no
                // Cataloged attribute. Assets already cataloged in an earlier run are skipped, and
                // children are reached only through their parent in ProcessDigitalAsset.
                DigitalAssetNodes = CatalogerContextObj.JobInformationObj.AssetInfoDocument.DocumentElement.SelectNodes("SECTION/DIGITALASSET[not(@Cataloged)]");
                InvokePlugin("AFTERASSETINFOPROCESSING", CatalogerContextObj);

                return true;
            }
            catch (Exception ex)
            {
                // Unlike ProcessDigitalAssetList, this catch does not mark the job as error. It
                // logs the failure to both logs and returns false.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);
                err.Remove(0, err.Length);
                err.AppendFormat("Exception thrown in ProcessAssetInfoFile : Message : {0}", ex.Message);
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PROCESSASSETINFOFAILED", err.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);
                WrapperHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                return false;
            }
        }

        /// <summary>
        /// Returns true only when user preferences load and every listed asset succeeds. It relies
        /// on the DigitalAssetNodes left by ProcessAssetInfoFile. Exceptions mark the whole job as
        /// error.
        /// </summary>
        bool ProcessDigitalAssetList(XmlNode JobNode)
        {
            // Common Variables
            string strResponse = null;
            XmlDocument xmldoc = null;
            string SectionName = null;
            ThreadContext ThreadContextObj = null;
            StringBuilder strbdr_LogBuilder = null;
            // Section paths found unusable during this call. Because the collection is local, it
            // starts empty for each job run.
            StringCollection strCollOfInvalidSectionsCreated = null;

            // Starts true and only ever switches to false. A single failed asset makes the whole
            // job report incomplete.
            bool JobCatalogedCompletely = true;
            bool onMediaServer = false;
            bool hasShareInfo = false;
            string[] separator = new string[] { "\\" };
            StringCollection strCollPath = null;
            StringBuilder strBSectionPath = null;
            int i;
            try
            {
                // Common Variables
                strbdr_LogBuilder = new StringBuilder();
                strCollOfInvalidSectionsCreated = new StringCollection();
                // If preferences cannot be loaded, no asset is processed and the method returns
                // false.
                if (GetUserPreferences(CatalogerContextObj))
                {
                    foreach (XmlNode DigitalAssetNode in DigitalAssetNodes)
                    {
                        strbdr_LogBuilder.Remove(0, strbdr_LogBuilder.Length);
                        // The section path comes from the Path attribute of the asset's parent
                        // SECTION element. A missing attribute throws, and the catch then marks
                        // the job as error.
                        SectionName = DigitalAssetNode.ParentNode.Attributes.GetNamedItem("Path").Value;
                        SectionName = SectionName.Trim();
                        // Spaces around separators are removed segment by segment. For example,
                        // "Photos \ Summer \Events" splits into "Photos", " Summer ", "Events" and
                        // rejoins as "Photos\Summer\Events". RemoveEmptyEntries also drops a
                        // leading backslash or doubled backslashes, but only on paths that contain
                        // this pattern.
                        if (SectionName.Contains(" \\") || SectionName.Contains("\\ "))
                        {
                            strCollPath = new StringCollection();
                            strBSectionPath = new StringBuilder();
                            strCollPath.AddRange(SectionName.Split(separator, StringSplitOptions.RemoveEmptyEntries));
                            for (i = 0; i < strCollPath.Count; i++)
                            {
                                if (i == 0)
                                {
                                    strBSectionPath.AppendFormat("{0}", strCollPath[i].Trim());
                                }
                                else
                                {
                                    strBSectionPath.AppendFormat("\\{0}", strCollPath[i].Trim());
                                }
                            }
                            SectionName = strBSectionPath.ToString();
                        }
                        ThreadContextObj = new ThreadContext();
                        ThreadContextObj.str_SectionPath = SectionName;
                        ThreadContextObj.OriginalAttrObj.OriginalFileName = DigitalAssetNode.SelectSingleNode("NAME").InnerText;
                        // SectionDetailsCache is an instance member keyed by the normalized path.
                        // A hit skips all web service calls and reuses the cached id and
                        // media-server flag.
                        if (!SectionDetailsCache.ContainsKey(SectionName))
                        {
                            // Sections already found unusable are not created again; each further
                            // asset in such a section is recorded and counted as failed.
                            if (strCollOfInvalidSectionsCreated.Contains(SectionName))
                            {
                                // Each further asset in a section already found unusable is
                                // recorded as failed without calling the service again.
                                UpdateCatalogJobProcessingDetails(ThreadContextObj, "", false);
                                JobCatalogedCompletely = false;
                                continue;
                            }

                            // A null response means success. In that case the call has set
                            // SectionID and onMediaServer, and any other response is an error
                            // document that is parsed further down.
                            strResponse = DAMWSObj.CreateSectionsOnPathEx(SectionName, out ThreadContextObj.SectionID, out onMediaServer);
                            if (strResponse == null)
                            {
                                // A null response with a zero SectionID caches nothing and marks
                                // nothing invalid, and the asset goes on below with SectionID 0.
                                if (ThreadContextObj.SectionID != 0)
                                {
                                    // Create permission is checked first. A non-null response is a
                                    // call failure and fails the asset, while hasShareInfo carries
                                    // the permission answer.
                                    strResponse = this.DAMWSObj.IsAccessAllowed(ThreadContextObj.SectionID, "DW_CREATE_PERMISSION", out hasShareInfo);
                                    if (strResponse != null)
                                    {
                                        strdict_AdditionalInfo.Clear();
                                        strdict_AdditionalInfo.Add("TARGETSECTIONPATH", SectionName);
                                        strbdr_LogBuilder.AppendFormat("IsAccessAllowed failed for TargetSection {0}", SectionName);
                                        LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ISACCESSALLOWEDFAILEDFORTARGETSECTION", strbdr_LogBuilder.ToString(), strResponse, strdict_AdditionalInfo, ErrorType.ERROR);
                                        UpdateCatalogJobProcessingDetails(ThreadContextObj, "", false);
                                        JobCatalogedCompletely = false;
                                        continue;
                                    }
                                    else if (!hasShareInfo)
                                    {
                                        // Without create permission, a section is still usable
                                        // when versioning is on and modify permission is granted.
                                        // Otherwise the path is marked invalid.
                                        if (EnableVersoning)
                                        {
                                            strResponse = this.DAMWSObj.IsAccessAllowed(ThreadContextObj.SectionID, "DW_MODIFY_PERMISSION", out hasShareInfo);
                                            if (strResponse != null)
                                            {
                                                strdict_AdditionalInfo.Clear();
                                                strdict_AdditionalInfo.Add("TARGETSECTIONPATH", SectionName);
                                                strbdr_LogBuilder.AppendFormat("IsAccessAllowed failed for TargetSection {0}", SectionName);
                                                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ISACCESSALLOWEDFAILEDFORTARGETSECTION", strbdr_LogBuilder.ToString(), strResponse, strdict_AdditionalInfo, ErrorType.ERROR);
                                                UpdateCatalogJobProcessingDetails(ThreadContextObj, "", false);
                                                JobCatalogedCompletely = false;
                                                continue;
                                            }
                                            else if (hasShareInfo)
                                            {
                                                this.SectionDetailsCache.Add(SectionName, new SectionDetails(ThreadContextObj.SectionID, onMediaServer));
                                            }
                                            else
                                            {
                                                // The current asset is not stopped here. It falls
                                                // through to processing below, and only later assets
                                                // in this section are stopped by the invalid-section
                                                // check.
                                                strCollOfInvalidSectionsCreated.Add(SectionName);
                                            }
                                        }
                                        else
                                        {
                                            strCollOfInvalidSectionsCreated.Add(SectionName);
                                        }
                                    }
                                    else
                                    {
                                        this.SectionDetailsCache.Add(SectionName, new SectionDetails(ThreadContextObj.SectionID, onMediaServer));
                                    }
                                }
                            }
                            else
                            {
                                xmldoc = new XmlDocument();
                                xmldoc.LoadXml(strResponse);
                                // Only an access-denied error marks the section invalid. Any other
                                // error fails just this asset, so the next asset in the same
                                // section tries to create it again.
                                if (xmldoc.SelectSingleNode("//ERRORCODE[text()='DAMENGINE_SECTION_ACCESSDENIED']") != null)
                                {
                                    strCollOfInvalidSectionsCreated.Add(SectionName);
                                    strdict_AdditionalInfo.Clear();
                                    strdict_AdditionalInfo.Add("TARGETSECTIONPATH", SectionName);
                                    strbdr_LogBuilder.AppendFormat("User does not have create item permission on section {0}", SectionName);
                                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_CRAETEITEMACCESSDENIED", strbdr_LogBuilder.ToString(), strResponse, strdict_AdditionalInfo, ErrorType.ERROR);
                                    UpdateCatalogJobProcessingDetails(ThreadContextObj, "", false);
                                    JobCatalogedCompletely = false;
                                    continue;
                                }
                                strdict_AdditionalInfo.Clear();
                                strdict_AdditionalInfo.Add("TARGETSECTIONPATH", SectionName);
                                strbdr_LogBuilder.AppendFormat("Unable To Create TargetSection {0}", SectionName);
                                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_UNABLETOCREATETARGETSECTION", strbdr_LogBuilder.ToString(), strResponse, strdict_AdditionalInfo, ErrorType.ERROR);
                                UpdateCatalogJobProcessingDetails(ThreadContextObj, "", false);
                                JobCatalogedCompletely = false;
                                continue;
                            }
                        }
                        else
                        {
                            // Cache hit: both values come from the SectionDetails stored when the
                            // section was first resolved.
                            ThreadContextObj.SectionID = ((SectionDetails)this.SectionDetailsCache[SectionName]).SectionID;
                            onMediaServer = ((SectionDetails)this.SectionDetailsCache[SectionName]).OnMediaServer;
                        }
                        ThreadContextObj.SectionID = ThreadContextObj.SectionID;
                        ThreadContextObj.OnMediaServer = onMediaServer;
                        // Clone makes a deep copy, so changes made while processing the asset do
                        // not alter the node in the loaded AssetInfo document.
                        ThreadContextObj.ClonedDigitalAssetNode = DigitalAssetNode.Clone();
                        ThreadContextObj.JobNode = JobNode;
                        // After any earlier failure in this job, the new context starts with
                        // IsSuccess set to false before it is processed.
                        if (!JobCatalogedCompletely)
                        {
                            ThreadContextObj.IsSuccess = false;
                        }
                        // The current asset is published in the shared context so the
                        // BEFOREASSETPROCESSING plugin sees which asset is next.
                        CatalogerContextObj.AssetInformationObj.AssetNode = ThreadContextObj.ClonedDigitalAssetNode;
                        CatalogerContextObj.AssetInformationObj.OriginalFileName = ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode("NAME").InnerText;
                        
                        InvokePlugin("BEFOREASSETPROCESSING", CatalogerContextObj);

                        // Failures inside ProcessDigitalAsset are reported back through IsSuccess.
                        // An exception in it is handled there instead and marks the job as error.
                        ProcessDigitalAsset(ThreadContextObj, CatalogerContextObj);
                        if (!ThreadContextObj.IsSuccess)
                        {
                            JobCatalogedCompletely = false;
                        }
                    }
                }
                else
                {
                    JobCatalogedCompletely = false;
                }
                return JobCatalogedCompletely;
            }
            catch (Exception ex)
            {
                // Any exception ends the loop. The remaining assets are not processed, and the job
                // is marked as error.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);
                strbdr_LogBuilder.AppendFormat("Exception thrown in ProcessDigitalAssetList : Message : {0}", ex.Message);
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PROCESSDIGITALASSETLISTFAILED", strbdr_LogBuilder.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);
                MarkJobAsError(JobNode);
                WrapperHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                return false;
            }
        }

        /// <summary>
        /// Handles one parent asset and its PARENT_CHILDASSET children as a group. The first pass
        /// creates every asset, children first and parent last. The second pass builds previews and
        /// thumbnails only if every creation succeeded.
        /// </summary>
        private void ProcessDigitalAsset(ThreadContext ThreadContextObj, CatalogerContext CatalogerContextObj)
        {
            StringBuilder errLogBuilder = null;
            bool IsParentThumbnailPreviewSuccess = true;
            XmlNodeList ChildAssetNodes = null;
            bool IsParent = false;
            XmlNode ClonedDigitalAssetNode = null;
            ThreadContext[] ThreadContextArray = null;
            bool xmpProcessStatus = true;
            try
            {
                errLogBuilder = new StringBuilder(100);
                ClonedDigitalAssetNode = ThreadContextObj.ClonedDigitalAssetNode;
                ThreadContextObj.ParentDigitalAssetName = ClonedDigitalAssetNode.SelectSingleNode("NAME").InnerText;
                ChildAssetNodes = ClonedDigitalAssetNode.SelectNodes("PARENT_CHILDASSET/DIGITALASSET");
                // One context per child plus one for the parent in the last slot. For example,
                // with 2 children, slots 0 and 1 are the children and slot 2 is the parent.
                ThreadContextArray = new ThreadContext[ChildAssetNodes.Count + 1];
                // The loop runs up to and including Count, so IsParent becomes true only on the
                // final index. CreateDigitalAsset receives this flag.
                for (int i = 0; i <= ChildAssetNodes.Count; i++)
                {
                    ThreadContextArray[i] = new ThreadContext();
                    if (i == ChildAssetNodes.Count)
                    {
                        IsParent = true;
                    }

                    if (IsParent)
                    {
                        ThreadContextArray[i].ClonedDigitalAssetNode = ClonedDigitalAssetNode;
                    }
                    else
                    {
                        ThreadContextArray[i].ClonedDigitalAssetNode = ChildAssetNodes[i];
                    }

                    // Each child context inherits the parent's job node, section, media-server
                    // flag, parent name and section path.
                    ThreadContextArray[i].JobNode = ThreadContextObj.JobNode;
                    ThreadContextArray[i].SectionID = ThreadContextObj.SectionID;
                    ThreadContextArray[i].OnMediaServer = ThreadContextObj.OnMediaServer;
                    ThreadContextArray[i].ParentDigitalAssetName = ThreadContextObj.ParentDigitalAssetName;
                    ThreadContextArray[i].str_SectionPath = ThreadContextObj.str_SectionPath;


                    // The steps are chained: asset info, then user preferences, then the
                    // generator. A failure in either of the first two marks the group failed but
                    // does not stop the remaining assets.
                    if (GetDigitalAssetInfo(ThreadContextArray[i]))
                    {
                        if (FillUserPreferences(ThreadContextArray[i], CatalogerContextObj))
                        {
                            if (LoadGenerator(ThreadContextArray[i]))
                            {
                                // XMP is extracted only when the tenant flag is "YES", in any
                                // case, and a metadata processor is set. xmpProcessStatus is
                                // overwritten on each extraction, so it holds only the most recent
                                // result.
                                if (XMPSupportRequired.ToUpper() == "YES" && !string.IsNullOrEmpty(ThreadContextArray[i].OriginalAttrObj.MetadataProcessor))
                                {
                                    xmpProcessStatus = ExtractXMP(ThreadContextArray[i], XMPFacetConfigXMLDocNav);
                                }
                                // The flag is never reset to true. After one creation fails,
                                // ORIGINAL attributes are skipped for every later asset in the
                                // group, although creation is still attempted.
                                if (!CreateDigitalAsset(ThreadContextArray[i], IsParent))
                                {
                                    IsParentThumbnailPreviewSuccess = false;
                                }
                                if (IsParentThumbnailPreviewSuccess)
                                {
                                    GetAttributes(ThreadContextArray[i], RenditionType.ORIGINAL);
                                }
                            }
                            else
                            {
                                // When no generator loads, XMP extraction and creation still run,
                                // but ORIGINAL attributes are not read for this asset.
                                if (XMPSupportRequired.ToUpper() == "YES" && !string.IsNullOrEmpty(ThreadContextArray[i].OriginalAttrObj.MetadataProcessor))
                                {
                                    xmpProcessStatus = ExtractXMP(ThreadContextArray[i], XMPFacetConfigXMLDocNav);
                                }
                                if (!CreateDigitalAsset(ThreadContextArray[i], IsParent))
                                {
                                    IsParentThumbnailPreviewSuccess = false;
                                }
                            }
                        }
                        else
                        {
                            IsParentThumbnailPreviewSuccess = false;
                        }
                    }
                    else
                    {
                        IsParentThumbnailPreviewSuccess = false;
                    }
                }
                // Any first-pass failure ends processing before renditions, so no asset in the
                // group gets a preview or thumbnail.
                if (!IsParentThumbnailPreviewSuccess)
                {
                    ThreadContextObj.IsSuccess = false;
                    return;
                }

                // Children are selected again from the same clone and rebound index for index to
                // the contexts built in the first pass, with the parent again in the last slot.
                ChildAssetNodes = ClonedDigitalAssetNode.SelectNodes("PARENT_CHILDASSET/DIGITALASSET");
                IsParent = false;
                for (int i = 0; i <= ChildAssetNodes.Count; i++)
                {
                    if (i == ChildAssetNodes.Count)
                    {
                        IsParent = true;
                        ThreadContextArray[i].ClonedDigitalAssetNode = ClonedDigitalAssetNode;
                    }
                    else
                    {
                        ThreadContextArray[i].ClonedDigitalAssetNode = ChildAssetNodes[i];
                    }
                    // A preview is generated only when none exists and the original is not used as
                    // the preview. An existing preview has only its attributes read. With
                    // UseOriginalAsPreview and no preview, nothing is done.
                    if (!ThreadContextArray[i].PreviewExists && !ThreadContextArray[i].UseOriginalAsPreview)
                    {
                        GenerateAssetPreview(ThreadContextArray[i]);
                    }
                    else if (ThreadContextArray[i].PreviewExists)
                    {
                        GetAttributes(ThreadContextArray[i], RenditionType.PREVIEW);
                    }

                    // A missing thumbnail is generated, and an existing one has only its
                    // attributes read. The results of the generation calls do not affect
                    // IsSuccess.
                    if (!ThreadContextArray[i].ThumbnailExists)
                    {
                        GenerateAssetThumbnail(ThreadContextArray[i]);
                    }
                    else if (ThreadContextArray[i].ThumbnailExists)
                    {
                        GetAttributes(ThreadContextArray[i], RenditionType.THUMBNAIL);
                    }
                }
                // The first flag is always true here, because a false value returned earlier, so
                // only the last XMP result can mark the asset as failed.
                if (!IsParentThumbnailPreviewSuccess || !xmpProcessStatus)
                {
                    ThreadContextObj.IsSuccess = false;
                }
            }
            catch (Exception ex)
            {
                // The catch records this asset as failed and marks the whole job as error, but it
                // leaves IsSuccess unchanged. The calling loop then goes on with the next asset.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", ex.Message);
                strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);
                errLogBuilder.AppendFormat("Exception thrown in ProcessDigitalAsset for {0} : Message : {1}", ThreadContextObj.ParentDigitalAssetName, ex.Message);
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_PROCESSDIGITALASSETFAILED", errLogBuilder.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);                
                UpdateCatalogJobProcessingDetails(ThreadContextObj, null, false);
                MarkJobAsError(ThreadContextObj.JobNode);
                WrapperHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
            }
        }

        /// <summary>
        /// The return value reflects only the ORIGINAL attribute read. Preview and thumbnail
        /// attributes are read only when the rendition exists and a thumbnail generator is set, and
        /// their results are not used.
        /// </summary>
        bool GetAssetAttributes(ThreadContext ThreadContextObj)
        {
            bool IsParentSucceeded = true;

            try
            {
                if (ThreadContextObj.PreviewExists && ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator != null)
                {
                    GetAttributes(ThreadContextObj, RenditionType.PREVIEW);
                }

                if (ThreadContextObj.ThumbnailExists && ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator != null)
                {
                    GetAttributes(ThreadContextObj, RenditionType.THUMBNAIL);
                }

                IsParentSucceeded = GetAttributes(ThreadContextObj, RenditionType.ORIGINAL);

                return IsParentSucceeded;
            }
            catch (Exception ex)
            {
                // The exception goes only to the NTFS log, and the method reports failure by
                // returning false.
                WrapperHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                return false;
            }

        }
    }
}
