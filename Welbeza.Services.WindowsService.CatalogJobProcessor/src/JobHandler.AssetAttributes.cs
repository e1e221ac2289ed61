/*
 * Collects file facts for one catalog job's digital asset, then hands each rendition to a media
 * processor to learn its attributes. GetDigitalAssetInfo runs first. It finds the original under
 * the job's Originals folder and a matching preview and thumbnail by base name, and records their
 * names, sizes, paths and extensions in the ThreadContext; for Mac BinHex files it also extracts
 * the data fork into a $CatTemp$ folder. GetAttributes then reads those ThreadContext fields for
 * one rendition, stages the file at a temp or UNC path, and calls either the unmanaged
 * InvokeMediaProcessorClass, whose dimensions it copies back, or the managed
 * MediaProcessorWrapper. Both methods catch exceptions, log them through LogError and
 * WriteLogToNTFS, and return false.
 */
#region Assembly References
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web.Services;
using Welbeza.Services.WindowsService.CatalogerHelper;
using Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper;
using MEDIAPROCESSORWRAPPERLib;
using BINHEXTRACTLib;
#endregion

 namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    /// <summary>
    /// Handler Class for JobProcessor. Responsible for processing Jobs. XML of catalogJob is sent to JobHandler instance.
    /// </summary>
    internal partial class JobHandler
    {
        # region public methods

        /// <summary>
        /// Sends the given rendition to its media processor to get its attributes.
        /// </summary>
        /// <returns></returns>
        private bool GetAttributes(ThreadContext ThreadContextObj, RenditionType RenditionTypeValue)
        {
            // Works on exactly one rendition per call, chosen by RenditionTypeValue. If the
            // generator name is empty, or the type is none of the three handled, no file is
            // touched and no processor is called, yet the method still returns true. Each branch
            // runs in the same order: pick the extension, build the path in TempFilePath, pass it
            // to SetFileAttributes, copy identifiers and settings onto the processor, then call
            // GetInfo.
            InvokeMediaProcessorClass objInvokeMediaProcessor = null;
            FileInfo FileInfoObj = null;
            StringBuilder TempFilePath = null;
            // Filled once by ALCommon.GenerateUniqueID and used as the base name of any temp copy
            // made in this call, so a call makes at most one copy, named like <key>.<extension>.
            ulong uniquekeyshortvalue = 0;
            string TempExtension = null;
            MediaProcessorWrapper objManagedMediaProcessorWrapper = null;
            // Assigned only when one of the four listed generators matches. In every default
            // branch it stays null, and null is what the managed wrapper then receives as extra
            // information.
            string ExtraInformation = null;
            string TempIntermidiatePath = null;
            string assetPtr = "0";
            string alertPtr = "0";
            try
            {
                // Both processor objects are built up front, though a call uses at most one of
                // them; the rendition's ManagedGenerator flag decides which one.
                objInvokeMediaProcessor = new InvokeMediaProcessorClass();
                // The managed wrapper is built with the handler's session, user, tenant and
                // language values.
                objManagedMediaProcessorWrapper = new MediaProcessorWrapper(SessionID, UserID, TenantName, Language);
                // TempFilePath is built by appending. It starts empty here, and it is cleared
                // before it is rewritten with the UNC form of a copied file.
                TempFilePath = new StringBuilder();
                StringBuilder ErrorInfo = new StringBuilder();
                // The key is generated before the branch is chosen, so it exists even on paths
                // that never make a copy.
                ALCommon.GenerateUniqueID(ref uniquekeyshortvalue);
                if (RenditionTypeValue == RenditionType.ORIGINAL)
                {
                    // An empty or null generator skips the whole original branch, and the method
                    // falls through to return true.
                    if (!string.IsNullOrEmpty(ThreadContextObj.OriginalAttrObj.OriginalGenerator))
                    {
                        if (ThreadContextObj.OriginalAttrObj.OriginalFileExtension == null)
                        {
                            // When no extension was recorded, the text after the last dot is used:
                            // "scan.final.psd" gives "psd". With no dot, LastIndexOf returns -1,
                            // so Remove(0, 0) keeps the whole name. GetDigitalAssetInfo does not
                            // assign OriginalFileExtension for a BinHex original, so such an
                            // original reaches this line while that property is still null.
                            TempExtension = (ThreadContextObj.OriginalAttrObj.OriginalFileName).Remove(0, (ThreadContextObj.OriginalAttrObj.OriginalFileName).LastIndexOf('.') + 1);
                        }
                        else
                        {
                            TempExtension = ThreadContextObj.OriginalAttrObj.OriginalFileExtension;
                        }

                        // The four named wrapper DLLs get a UNC path built by GetUNCPath for the
                        // MediaProcessor host. Any other generator gets a local copy in
                        // TempFolderPath.
                        switch (ThreadContextObj.OriginalAttrObj.OriginalGenerator)
                        {
                            //New changes to process path of the files with Multi-Byte characters (for Illustrator,MSOffice,PDF and MPEG Wrappers only)
                            case "IllustratorCS3Wrapper.dll":
                            case "MSOfficeProcessorWrapper.dll":
                            case "CatalogerGenericQWrapper.dll":
                            case "FLVWrapper.dll":
                                // The file is copied to <MountPoint>\Temp under the unique key
                                // only when IsFilePathContainsSpecialCharacters reports a match,
                                // and the UNC form of that copy is what gets passed on. Otherwise
                                // the file's own location is converted to UNC and used directly.
                                if (IsFilePathContainsSpecialCharacters(ThreadContextObj.OriginalAttrObj.OriginalFilePath))
                                {
                                    // Example: with MountPoint "D:\Store", key 42 and extension
                                    // "doc", the copy lands at D:\Store\Temp\42.doc before
                                    // GetUNCPath converts it.
                                    TempFilePath.AppendFormat("{0}\\Temp", MountPoint);
                                    if (!Directory.Exists(TempFilePath.ToString()))
                                    {
                                        // CreateDirectory runs only when the folder is missing.
                                        // The CopyTo below needs the folder to exist.
                                        Directory.CreateDirectory(TempFilePath.ToString());
                                    }

                                    TempFilePath.AppendFormat("\\{0}.{1}", uniquekeyshortvalue, TempExtension); //uniquekey
                                    FileInfoObj = new FileInfo(ThreadContextObj.OriginalAttrObj.OriginalFilePath);
                                    // FileInfo.CopyTo without an overwrite flag throws IOException
                                    // when the target already exists. That exception ends in the
                                    // catch block, and the method returns false.
                                    FileInfoObj.CopyTo(TempFilePath.ToString());

                                    TempIntermidiatePath = TempFilePath.ToString();
                                    // The local copy path is kept in TempIntermidiatePath because
                                    // the builder is emptied next and GetUNCPath still needs that
                                    // path.
                                    TempFilePath.Remove(0, TempFilePath.Length);
                                    TempFilePath.Append(GetUNCPath(TempIntermidiatePath, ThreadContextObj.MediaProcessor));
                                }
                                else
                                {
                                    // No copy is made on this path, so the flag is cleared. The
                                    // copy branch above does not assign this flag.
                                    ThreadContextObj.OriginalAttrObj.IsFileCopiedToTempLocation = false;
                                    TempFilePath.Append(GetUNCPath(ThreadContextObj.OriginalAttrObj.OriginalFilePath.ToString(), ThreadContextObj.MediaProcessor));
                                }

                                // The intermediate path for the original is recorded here (and for the
                                // local copy below). For preview and thumbnail, the intermediate
                                // path is recorded after SetFileAttributes in each generator
                                // branch.
                                ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath = TempFilePath.ToString();
                                //Changes added for Shell Task and Extra Information
                                ExtraInformation = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.ORIGINAL, ThreadContextObj.OriginalAttrObj.OriginalGenerator);
                                break;

                            default:
                                // The default generator always works on a local copy named
                                // <TempFolderPath>\<key>.<extension>. GetDigitalAssetInfo trims
                                // trailing separators from TempFolderPath, so this format yields a
                                // single backslash, for example C:\Temp\42.tif.
                                TempFilePath.AppendFormat("{0}\\{1}.{2}", ThreadContextObj.TempFolderPath, uniquekeyshortvalue, TempExtension); //uniquekey
                                FileInfoObj = new FileInfo(ThreadContextObj.OriginalAttrObj.OriginalFilePath);
                                FileInfoObj.CopyTo(TempFilePath.ToString());
                                ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath = TempFilePath.ToString();
                                break;
                        }

                        // Unmanaged generators go through InvokeMediaProcessorClass, and their
                        // dimensions are read from that same object right after GetInfo. Managed
                        // generators go through MediaProcessorWrapper, and this method reads
                        // nothing back from it.
                        if (!ThreadContextObj.OriginalAttrObj.ManagedGenerator)
                        {
                            // For a BinHex original, the second argument is TempOrgFilePath, the
                            // data fork extracted by GetDigitalAssetInfo, instead of the original
                            // file. The first argument is the staged path in both cases.
                            if (ThreadContextObj.IsBinHex)
                            {
                                objInvokeMediaProcessor.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.OriginalAttrObj.TempOrgFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null);
                            }
                            else
                            {
                                objInvokeMediaProcessor.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.OriginalAttrObj.OriginalFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null);
                            }
                            // The generator name passed on is the same DLL name that picked the
                            // switch case above.
                            objInvokeMediaProcessor.GeneratorName = ThreadContextObj.OriginalAttrObj.OriginalGenerator;
                            objInvokeMediaProcessor.ThreadTimeout = this.ThreadTimeOut; //Setting the ThreadTimeout value from Mastersettings

                            // The object identifiers and the asset and alert pointer strings are
                            // copied from the ThreadContext onto the processor before GetInfo. The
                            // locals assetPtr and alertPtr receive the same values.
                            objInvokeMediaProcessor.ObjectIDLD = ThreadContextObj.ObjectIDLD;
                            objInvokeMediaProcessor.ObjectIDLH = ThreadContextObj.ObjectIDLH;

                            assetPtr = ThreadContextObj.OriginalAttrObj.AssetPtr;
                            alertPtr = ThreadContextObj.OriginalAttrObj.AlertPtr;
                            objInvokeMediaProcessor.AssetPtr = ThreadContextObj.OriginalAttrObj.AssetPtr;
                            objInvokeMediaProcessor.AlertPtr = ThreadContextObj.OriginalAttrObj.AlertPtr;


                            // GetInfo is called only after every property above has been set.
                            // Height, Width, Depth and DPI are then read from the same object and
                            // stored on OriginalAttrObj.
                            objInvokeMediaProcessor.GetInfo();
                            ThreadContextObj.OriginalAttrObj.OriginalHeight = objInvokeMediaProcessor.Height;
                            ThreadContextObj.OriginalAttrObj.OriginalWidth = objInvokeMediaProcessor.Width;
                            ThreadContextObj.OriginalAttrObj.OriginalDepth = objInvokeMediaProcessor.Depth;
                            ThreadContextObj.OriginalAttrObj.OriginalDPI = objInvokeMediaProcessor.DPI;
                        }
                        else
                        {
                            if (ThreadContextObj.IsBinHex)
                            {
                                // The managed call takes two more arguments than the unmanaged
                                // one: the ExtraInformation string and the MediaProcessor host
                                // from the ThreadContext.
                                objManagedMediaProcessorWrapper.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.OriginalAttrObj.TempOrgFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null, ExtraInformation, ThreadContextObj.MediaProcessor);
                            }
                            else
                            {                                
                                objManagedMediaProcessorWrapper.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.OriginalAttrObj.OriginalFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null, ExtraInformation, ThreadContextObj.MediaProcessor);
                            }

                            // The generator name, timeout, identifiers and pointers are set in the
                            // same order as in the unmanaged branch.
                            objManagedMediaProcessorWrapper.GeneratorName = ThreadContextObj.OriginalAttrObj.OriginalGenerator;
                            objManagedMediaProcessorWrapper.ThreadTimeout = this.ThreadTimeOut; //Setting the ThreadTimeout value from Mastersettings


                            objManagedMediaProcessorWrapper.ObjectIDLD = ThreadContextObj.ObjectIDLD;
                            objManagedMediaProcessorWrapper.ObjectIDLH = ThreadContextObj.ObjectIDLH;

                            assetPtr = ThreadContextObj.OriginalAttrObj.AssetPtr;
                            alertPtr = ThreadContextObj.OriginalAttrObj.AlertPtr;
                            objManagedMediaProcessorWrapper.AssetPtr = ThreadContextObj.OriginalAttrObj.AssetPtr;
                            objManagedMediaProcessorWrapper.AlertPtr = ThreadContextObj.OriginalAttrObj.AlertPtr;
                            // Each connection and certificate string is copied only when it is
                            // non-empty, so an empty ReferenceParameters value leaves the
                            // wrapper's own value in place.
                            if (!string.IsNullOrEmpty(ReferenceParameters.AppServerURL))
                            {
                                objManagedMediaProcessorWrapper.AppServerURL = ReferenceParameters.AppServerURL;
                            }
                            if (!string.IsNullOrEmpty(ReferenceParameters.CertificateCommonName))
                            {
                                objManagedMediaProcessorWrapper.CCCDName = ReferenceParameters.CertificateCommonName;
                            }
                            if (!string.IsNullOrEmpty(ReferenceParameters.CertificateContext))
                            {
                                objManagedMediaProcessorWrapper.CertContext = ReferenceParameters.CertificateContext;
                            }
                            if (!string.IsNullOrEmpty(ReferenceParameters.StoreName))
                            {
                                objManagedMediaProcessorWrapper.CertStore = ReferenceParameters.StoreName;
                            }

                            // Use128BitEncryption is assigned without a check, unlike the string
                            // settings above.
                            objManagedMediaProcessorWrapper.Use128BitEncryption = ReferenceParameters.Encryptionstrength; 

                            // The asset node is marked GetOrgInfoRequestSent before GetInfo runs,
                            // so the mark is already recorded if GetInfo then throws.
                            Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.SetProcessingStatusInAssetInfo(ref CatalogerContextObj, "GetOrgInfoRequestSent", "True", CatalogerContextObj.AssetInformationObj.AssetNode);
                            objManagedMediaProcessorWrapper.GetInfo();
                        }
                    }
                }
                else if (RenditionTypeValue == RenditionType.PREVIEW)
                {
                    // Same sequence as the original, applied to PreviewAttrObj with IsPrvBinHex
                    // and TempPrvFilePath.
                    if (!string.IsNullOrEmpty(ThreadContextObj.PreviewAttrObj.PreviewGenerator))
                    {
                        if (ThreadContextObj.PreviewAttrObj.PreviewFileExtension == null)
                        {
                            // The fallback works as for the original. GetDigitalAssetInfo does not
                            // assign PreviewFileExtension for a BinHex preview, so such a preview
                            // reaches this line while the property is still null. An empty string
                            // counts as recorded, because only null is tested.
                            TempExtension = (ThreadContextObj.PreviewAttrObj.PreviewFileName).Remove(0, (ThreadContextObj.PreviewAttrObj.PreviewFileName).LastIndexOf('.') + 1);
                        }
                        else
                        {
                            TempExtension = ThreadContextObj.PreviewAttrObj.PreviewFileExtension;
                        }

                        switch (ThreadContextObj.PreviewAttrObj.PreviewGenerator)
                        {
                            //New changes to process path of the files with Multi-Byte characters (for Illustrator,MSOffice,PDF and MPEG Wrappers only)
                            case "IllustratorCS3Wrapper.dll":
                            case "MSOfficeProcessorWrapper.dll":
                            case "CatalogerGenericQWrapper.dll":
                            case "FLVWrapper.dll":
                                // The special-character test runs on the preview's own path,
                                // independent of whether the original was copied.
                                if (IsFilePathContainsSpecialCharacters(ThreadContextObj.PreviewAttrObj.PreviewFilePath))
                                {
                                    TempFilePath.AppendFormat("{0}\\Temp", MountPoint);
                                    if (!Directory.Exists(TempFilePath.ToString()))
                                    {
                                        Directory.CreateDirectory(TempFilePath.ToString());
                                    }

                                    TempFilePath.AppendFormat("\\{0}.{1}", uniquekeyshortvalue, TempExtension); //uniquekey
                                    FileInfoObj = new FileInfo(ThreadContextObj.PreviewAttrObj.PreviewFilePath);
                                    FileInfoObj.CopyTo(TempFilePath.ToString());

                                    TempIntermidiatePath = TempFilePath.ToString();
                                    TempFilePath.Remove(0, TempFilePath.Length);
                                    TempFilePath.Append(GetUNCPath(TempIntermidiatePath, ThreadContextObj.MediaProcessor));
                                }
                                else
                                {
                                    TempFilePath.Append(GetUNCPath(ThreadContextObj.PreviewAttrObj.PreviewFilePath.ToString(), ThreadContextObj.MediaProcessor));
                                    // The flag is cleared after the path is appended; nothing
                                    // reads it in between.
                                    ThreadContextObj.PreviewAttrObj.IsFileCopiedToTempLocation = false;
                                }
                                //Changes added for Shell Task and Extra Information
                                ExtraInformation = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.PREVIEW, ThreadContextObj.PreviewAttrObj.PreviewGenerator);
                                break;

                            default:
                                // A preview with any other generator is copied to
                                // <TempFolderPath>\<key>.<extension>, using the extension chosen
                                // above.
                                TempFilePath.AppendFormat("{0}\\{1}.{2}", ThreadContextObj.TempFolderPath, uniquekeyshortvalue, TempExtension);
                                FileInfoObj = new FileInfo(ThreadContextObj.PreviewAttrObj.PreviewFilePath);
                                FileInfoObj.CopyTo(TempFilePath.ToString());
                                break;
                        }

                        if (!ThreadContextObj.PreviewAttrObj.ManagedGenerator)
                        {
                            if (ThreadContextObj.IsPrvBinHex)
                            {
                                // A BinHex preview hands over its extracted data fork as the
                                // second argument, just as the original does.
                                objInvokeMediaProcessor.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.PreviewAttrObj.TempPrvFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null);
                            }
                            else
                            {
                                objInvokeMediaProcessor.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.PreviewAttrObj.PreviewFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null);
                            }
                            objInvokeMediaProcessor.GeneratorName = ThreadContextObj.PreviewAttrObj.PreviewGenerator;
                            objInvokeMediaProcessor.ThreadTimeout = this.ThreadTimeOut; //Setting the ThreadTimeout value from Mastersettings


                            objInvokeMediaProcessor.ObjectIDLD = ThreadContextObj.ObjectIDLD;
                            objInvokeMediaProcessor.ObjectIDLH = ThreadContextObj.ObjectIDLH;

                            assetPtr = ThreadContextObj.PreviewAttrObj.AssetPtr;
                            alertPtr = ThreadContextObj.PreviewAttrObj.AlertPtr;
                            objInvokeMediaProcessor.AssetPtr = ThreadContextObj.PreviewAttrObj.AssetPtr;
                            objInvokeMediaProcessor.AlertPtr = ThreadContextObj.PreviewAttrObj.AlertPtr;


                            // Preview dimensions are read back from the unmanaged processor only
                            // after GetInfo returns.
                            objInvokeMediaProcessor.GetInfo();
                            ThreadContextObj.PreviewAttrObj.PreviewHeight = objInvokeMediaProcessor.Height;
                            ThreadContextObj.PreviewAttrObj.PreviewWidth = objInvokeMediaProcessor.Width;
                            ThreadContextObj.PreviewAttrObj.PreviewDepth = objInvokeMediaProcessor.Depth;
                            ThreadContextObj.PreviewAttrObj.PreviewDPI = objInvokeMediaProcessor.DPI;
                            // This assignment comes after GetInfo, so if GetInfo throws, this call
                            // never sets IntermidiatePrvFilePath.
                            ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath = TempFilePath.ToString();
                        }
                        else
                        {
                            if (ThreadContextObj.IsPrvBinHex)
                            {
                                // These managed calls for preview, and the matching ones for
                                // thumbnail, pass ExtraInformation but not
                                // ThreadContextObj.MediaProcessor, unlike the original's managed
                                // call.
                                objManagedMediaProcessorWrapper.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.PreviewAttrObj.TempPrvFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null, ExtraInformation);
                            }
                            else
                            {
                                objManagedMediaProcessorWrapper.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.PreviewAttrObj.PreviewFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null, ExtraInformation);
                            }
                            // In the managed branch this is set before GetInfo, the reverse of the
                            // unmanaged branch above.
                            ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath = TempFilePath.ToString();
                            objManagedMediaProcessorWrapper.GeneratorName = ThreadContextObj.PreviewAttrObj.PreviewGenerator;
                            objManagedMediaProcessorWrapper.ThreadTimeout = this.ThreadTimeOut; //Setting the ThreadTimeout value from Mastersettings


                            objManagedMediaProcessorWrapper.ObjectIDLD = ThreadContextObj.ObjectIDLD;
                            objManagedMediaProcessorWrapper.ObjectIDLH = ThreadContextObj.ObjectIDLH;

                            assetPtr = ThreadContextObj.PreviewAttrObj.AssetPtr;
                            alertPtr = ThreadContextObj.PreviewAttrObj.AlertPtr;
                            objManagedMediaProcessorWrapper.AssetPtr = ThreadContextObj.PreviewAttrObj.AssetPtr;
                            objManagedMediaProcessorWrapper.AlertPtr = ThreadContextObj.PreviewAttrObj.AlertPtr;
                            // The same non-empty checks as for the original keep an empty setting
                            // from overwriting the wrapper's value.
                            if (!string.IsNullOrEmpty(ReferenceParameters.AppServerURL))
                            {
                                objManagedMediaProcessorWrapper.AppServerURL = ReferenceParameters.AppServerURL;
                            }
                            if (!string.IsNullOrEmpty(ReferenceParameters.CertificateCommonName))
                            {
                                objManagedMediaProcessorWrapper.CCCDName = ReferenceParameters.CertificateCommonName;
                            }
                            if (!string.IsNullOrEmpty(ReferenceParameters.CertificateContext))
                            {
                                objManagedMediaProcessorWrapper.CertContext = ReferenceParameters.CertificateContext;
                            }
                            if (!string.IsNullOrEmpty(ReferenceParameters.StoreName))
                            {
                                objManagedMediaProcessorWrapper.CertStore = ReferenceParameters.StoreName;
                            }

                            objManagedMediaProcessorWrapper.Use128BitEncryption = ReferenceParameters.Encryptionstrength; 
                            // Preview requests are marked GeneratePrvRequestSent on the asset node
                            // before GetInfo.
                            Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.SetProcessingStatusInAssetInfo(ref CatalogerContextObj, "GeneratePrvRequestSent", "True", CatalogerContextObj.AssetInformationObj.AssetNode);
                            objManagedMediaProcessorWrapper.GetInfo();
                        }
                    }
                }
                else
                {
                    // A rendition type other than ORIGINAL, PREVIEW or THUMBNAIL falls through all
                    // three branches and reaches return true without calling a processor.
                    if (RenditionTypeValue == RenditionType.THUMBNAIL)
                    {
                        if (!string.IsNullOrEmpty(ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator))
                        {
                            if (ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension == null)
                            {
                                // The fallback works as for original and preview: the text after
                                // the last dot, or the whole name when there is no dot.
                                TempExtension = (ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName).Remove(0, (ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName).LastIndexOf('.') + 1);
                            }
                            else
                            {
                                TempExtension = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension;
                            }

                            switch (ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator)
                            {
                                //New changes to process path of the files with Multi-Byte characters (for Illustrator,MSOffice,PDF and MPEG Wrappers only)
                                case "IllustratorCS3Wrapper.dll":
                                case "MSOfficeProcessorWrapper.dll":
                                case "CatalogerGenericQWrapper.dll":
                                case "FLVWrapper.dll":
                                    // Only a path with special characters is copied to
                                    // <MountPoint>\Temp. Any other path is converted to UNC as it
                                    // is.
                                    if (IsFilePathContainsSpecialCharacters(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath))
                                    {
                                        TempFilePath.AppendFormat("{0}\\Temp", MountPoint);
                                        if (!Directory.Exists(TempFilePath.ToString()))
                                        {
                                            Directory.CreateDirectory(TempFilePath.ToString());
                                        }

                                        TempFilePath.AppendFormat("\\{0}.{1}", uniquekeyshortvalue, TempExtension); //uniquekey
                                        FileInfoObj = new FileInfo(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath);
                                        FileInfoObj.CopyTo(TempFilePath.ToString());

                                        TempIntermidiatePath = TempFilePath.ToString();
                                        TempFilePath.Remove(0, TempFilePath.Length);
                                        TempFilePath.Append(GetUNCPath(TempIntermidiatePath, ThreadContextObj.MediaProcessor));
                                    }
                                    else
                                    {
                                        TempFilePath.Append(GetUNCPath(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath.ToString(), ThreadContextObj.MediaProcessor));
                                        ThreadContextObj.ThumbnailAttrObj.IsFileCopiedToTempLocation = false;
                                    }
                                    //Changes added for Shell Task and Extra Information
                                    ExtraInformation = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.THUMBNAIL, ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator);
                                    break;

                                default:
                                    // This default branch takes the extension straight from
                                    // ThumbnailFileName instead of TempExtension. The copy is
                                    // therefore named after the file's own suffix even when
                                    // ThumbnailFileExtension holds a value, while TempExtension is
                                    // still what SetFileAttributes receives.
                                    TempFilePath.AppendFormat("{0}\\{1}.{2}", ThreadContextObj.TempFolderPath, uniquekeyshortvalue, (ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName).Remove(0, (ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName).LastIndexOf('.') + 1));
                                    FileInfoObj = new FileInfo(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath);
                                    FileInfoObj.CopyTo(TempFilePath.ToString());
                                    break;
                            }

                            if (!ThreadContextObj.ThumbnailAttrObj.ManagedGenerator)
                            {
                                // A BinHex thumbnail hands over TempThumbFilePath, the data fork
                                // extracted by GetDigitalAssetInfo.
                                if (ThreadContextObj.IsThumbBinHex)
                                {
                                    objInvokeMediaProcessor.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.ThumbnailAttrObj.TempThumbFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null);
                                }
                                else
                                {
                                    objInvokeMediaProcessor.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null);
                                }
                                objInvokeMediaProcessor.GeneratorName = ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator;
                                objInvokeMediaProcessor.ThreadTimeout = this.ThreadTimeOut; //Setting the ThreadTimeout value from Mastersettings


                                objInvokeMediaProcessor.ObjectIDLD = ThreadContextObj.ObjectIDLD;
                                objInvokeMediaProcessor.ObjectIDLH = ThreadContextObj.ObjectIDLH;

                                assetPtr = ThreadContextObj.ThumbnailAttrObj.AssetPtr;
                                alertPtr = ThreadContextObj.ThumbnailAttrObj.AlertPtr;
                                objInvokeMediaProcessor.AssetPtr = ThreadContextObj.ThumbnailAttrObj.AssetPtr;
                                objInvokeMediaProcessor.AlertPtr = ThreadContextObj.ThumbnailAttrObj.AlertPtr;


                                // Thumbnail dimensions are read back after GetInfo, and the
                                // intermediate path is recorded last.
                                objInvokeMediaProcessor.GetInfo();
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailHeight = objInvokeMediaProcessor.Height;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailWidth = objInvokeMediaProcessor.Width;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailDepth = objInvokeMediaProcessor.Depth;
                                ThreadContextObj.ThumbnailAttrObj.ThumbnailDPI = objInvokeMediaProcessor.DPI;
                                ThreadContextObj.ThumbnailAttrObj.IntermidiateThumFilePath = TempFilePath.ToString();
                            
                            }
                            else
                            {
                                if (ThreadContextObj.IsThumbBinHex)
                                {
                                    objManagedMediaProcessorWrapper.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.ThumbnailAttrObj.TempThumbFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null, ExtraInformation);
                                }
                                else
                                {
                                    objManagedMediaProcessorWrapper.SetFileAttributes(TempFilePath.ToString(), ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath, null, null, TempExtension, 0, 0, 0, 0, 0, null, ExtraInformation);
                                }
                                // As for the preview, the managed branch records the intermediate
                                // path before GetInfo.
                                ThreadContextObj.ThumbnailAttrObj.IntermidiateThumFilePath = TempFilePath.ToString();

                                objManagedMediaProcessorWrapper.GeneratorName = ThreadContextObj.ThumbnailAttrObj.ThumbnailGenerator;
                                objManagedMediaProcessorWrapper.ThreadTimeout = this.ThreadTimeOut; //Setting the ThreadTimeout value from Mastersettings


                                objManagedMediaProcessorWrapper.ObjectIDLD = ThreadContextObj.ObjectIDLD;
                                objManagedMediaProcessorWrapper.ObjectIDLH = ThreadContextObj.ObjectIDLH;

                                assetPtr = ThreadContextObj.ThumbnailAttrObj.AssetPtr;
                                alertPtr = ThreadContextObj.ThumbnailAttrObj.AlertPtr;
                                objManagedMediaProcessorWrapper.AssetPtr = ThreadContextObj.ThumbnailAttrObj.AssetPtr;
                                objManagedMediaProcessorWrapper.AlertPtr = ThreadContextObj.ThumbnailAttrObj.AlertPtr;

                                if (!string.IsNullOrEmpty(ReferenceParameters.AppServerURL))
                                {
                                    objManagedMediaProcessorWrapper.AppServerURL = ReferenceParameters.AppServerURL;
                                }
                                if (!string.IsNullOrEmpty(ReferenceParameters.CertificateCommonName))
                                {
                                    objManagedMediaProcessorWrapper.CCCDName = ReferenceParameters.CertificateCommonName;
                                }
                                if (!string.IsNullOrEmpty(ReferenceParameters.CertificateContext))
                                {
                                    objManagedMediaProcessorWrapper.CertContext = ReferenceParameters.CertificateContext;
                                }
                                if (!string.IsNullOrEmpty(ReferenceParameters.StoreName))
                                {
                                    objManagedMediaProcessorWrapper.CertStore = ReferenceParameters.StoreName;
                                }

                                objManagedMediaProcessorWrapper.Use128BitEncryption = ReferenceParameters.Encryptionstrength; 
                                // Thumbnail requests are marked GenerateThbRequestSent on the
                                // asset node before GetInfo.
                                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.SetProcessingStatusInAssetInfo(ref CatalogerContextObj, "GenerateThbRequestSent", "True", CatalogerContextObj.AssetInformationObj.AssetNode);
                                objManagedMediaProcessorWrapper.GetInfo();
                            }
                        }
                    }
                }
                // Reaching this line means no step threw an exception. It does not mean a
                // processor was called, since empty generators and other rendition types also end
                // here.
                return true;
            }
            catch (Exception objException)
            {
                // Every exception is logged under the GENERATORNOTFOUND code, including a failed
                // copy or directory creation, and is also written to the NTFS log with a stack
                // trace.
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_GENERATORNOTFOUND","Exception occurred: " + objException.Message.ToString(), null, null, ErrorType.EXCEPTION);
                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(objException.Message, new StackTrace(true));
                return false;
            }
        }

        /// <summary>
        /// Populates ThreadContext for Original, Preview and Thumbnail using cloned nodes.
        /// </summary>
        /// <param name="ThreadContextObj"></param>
        /// <returns></returns>
        private bool GetDigitalAssetInfo(ThreadContext ThreadContextObj)
        {
            // Must run before GetAttributes, which reads the names, sizes, paths, extensions,
            // BinHex flags, data-fork paths and TempFolderPath filled here. After logging, it
            // returns false when the original is missing or anything throws; otherwise it returns
            // true.
            FileInfo FileInfoObj = null;
            StringBuilder tempFilePath = null;
            string DigitalAssetName = null;
            string TempDigitalAssetName = null;
            StringBuilder tempStr = null;
            string[] FileInfoArray = null;
            StringBuilder ConfigSettings = null;
            bool result = false;
            // One BinHeXtractWrapperClass instance serves the original, preview and thumbnail
            // checks. Each GetMacTypeAndCreator call replaces the values read from IsBinHex, Type
            // and Creator, so they are read right after each call.
            BinHeXtractWrapperClass objBinHextract = null;

            try
            {
                tempFilePath = new StringBuilder();
                tempStr = new StringBuilder();
                ConfigSettings = new StringBuilder();
                objBinHextract = new BinHeXtractWrapperClass();

                // The original's file name comes from the NAME child of the cloned node.
                // SelectSingleNode returns null when that child is absent, and reading InnerText
                // then throws into the catch block.
                DigitalAssetName = ThreadContextObj.ClonedDigitalAssetNode.SelectSingleNode("NAME").InnerText;
                // The original must sit at <JobPath>\Originals\<NAME>.
                tempFilePath.AppendFormat("{0}\\Originals\\{1}", this.JobPath, DigitalAssetName);

                if (File.Exists(tempFilePath.ToString()))
                {
                    FileInfoObj = new FileInfo(tempFilePath.ToString());
                    // Name, length and full path are taken from the file on disk, so OriginalSize
                    // is the current file size in bytes.
                    ThreadContextObj.OriginalAttrObj.OriginalFileName = FileInfoObj.Name;
                    ThreadContextObj.OriginalAttrObj.OriginalSize = FileInfoObj.Length;
                    ThreadContextObj.OriginalAttrObj.OriginalFilePath = tempFilePath.ToString();
                }
                else
                {
					// strdict_AdditionalInfo is a shared field, so it is cleared before this log
					// entry's file name is added.
					strdict_AdditionalInfo.Clear();
                    strdict_AdditionalInfo.Add("ORIGINALFILENAME", DigitalAssetName);
                    ConfigSettings.AppendFormat("Original file {0} not found.", DigitalAssetName);
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_ORGFILENOTFOUND", ConfigSettings.ToString(), null, strdict_AdditionalInfo, ErrorType.ERROR);
                    // The job's processing details are updated with a false result before
                    // returning. A missing original is thus recorded as a failure, and no preview
                    // or thumbnail lookup follows.
                    UpdateCatalogJobProcessingDetails(ThreadContextObj, null, false);
                    return false;
                }

                //populate the preview and thumbnail information and exists fields.
                if (DigitalAssetName.Contains("."))
                {
                    // The base name drops only the last extension: "cover.v2.jpg" becomes
                    // "cover.v2", and the search pattern becomes "cover.v2.*". A name with no dot
                    // is used whole, giving "cover.*".
                    TempDigitalAssetName = DigitalAssetName.Remove(DigitalAssetName.LastIndexOf('.'));
                }
                else
                {
                    TempDigitalAssetName = DigitalAssetName;
                }
                tempStr.AppendFormat("{0}.*", TempDigitalAssetName);

                tempFilePath.Remove(0, tempFilePath.Length);
                tempFilePath.AppendFormat("{0}\\Previews", this.JobPath);
                if (Directory.Exists(tempFilePath.ToString()))
                {
                    // Any file in Previews with the same base name matches, whatever its
                    // extension, and only the first entry returned by Directory.GetFiles is used.
                    // If the folder is missing or nothing matches, PreviewExists and the preview
                    // fields are not set by this method.
                    FileInfoArray = Directory.GetFiles(tempFilePath.ToString(), tempStr.ToString());
                    if (FileInfoArray.Length > 0)
                    {
                        FileInfoObj = new FileInfo(FileInfoArray[0]);
                        // The preview's name is stored both on the shared CatalogerContextObj
                        // asset information and on the ThreadContext.
                        CatalogerContextObj.AssetInformationObj.PreviewFileName = FileInfoObj.Name;
                        ThreadContextObj.PreviewAttrObj.PreviewFileName = FileInfoObj.Name;
                        ThreadContextObj.PreviewAttrObj.PreviewSize = FileInfoObj.Length;
                        ThreadContextObj.PreviewAttrObj.PreviewFilePath = FileInfoObj.FullName;
                        ThreadContextObj.PreviewExists = true;
                    }
                }

                tempFilePath.Remove(0, tempFilePath.Length);
                tempFilePath.AppendFormat("{0}\\Thumbnails", this.JobPath);
                if (Directory.Exists(tempFilePath.ToString()))
                {
                    // Thumbnails use the same base-name pattern, and again only the first match is
                    // used.
                    FileInfoArray = Directory.GetFiles(tempFilePath.ToString(), tempStr.ToString());
                    if (FileInfoArray.Length > 0)
                    {
                        FileInfoObj = new FileInfo(FileInfoArray[0]);
                        CatalogerContextObj.AssetInformationObj.ThumbnailFileName = FileInfoObj.Name;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName = FileInfoObj.Name;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailSize = FileInfoObj.Length;
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath = FileInfoObj.FullName;
                        ThreadContextObj.ThumbnailExists = true;
                    }
                }

                tempFilePath.Remove(0, tempFilePath.Length);
                tempFilePath.AppendFormat("{0}\\Temporary", this.JobPath);
                // The machine-level Temp variable is used here rather than the service account's
                // own user Temp (ALCommon.GetTempPath: the process temp folder where there is none, as on Mono).
                ThreadContextObj.TempFolderPath = ALCommon.GetTempPath().TrimEnd('\\', '/');

                //Implemented code to check IsBinHex property.
                objBinHextract.GetMacTypeAndCreator(ThreadContextObj.OriginalAttrObj.OriginalFilePath);
                // Convert.ToBoolean turns the wrapper's IsBinHex value into a bool. Only a true
                // result records the trimmed Mac type and creator and sets IsBinHex.
                result = Convert.ToBoolean(objBinHextract.IsBinHex);

                if (result)
                {
                    ThreadContextObj.OriginalAttrObj.OrgMacType = objBinHextract.Type.Trim();
                    ThreadContextObj.OriginalAttrObj.OrgMacCreator = objBinHextract.Creator.Trim();
                    ThreadContextObj.IsBinHex = true;
                }

                // For an original that is not BinHex, extensions are derived and the method
                // returns here. In that case the preview and thumbnail are never checked for
                // BinHex, and no data fork is extracted.
                if (!ThreadContextObj.IsBinHex)
                {
                    if (ThreadContextObj.OriginalAttrObj.OriginalFileName.Contains("."))
                    {
                        // The text after the last dot becomes the extension, and a name with no
                        // dot gets an empty string. GetAttributes tests this value only for null,
                        // so it uses the empty string as the extension instead of deriving one
                        // from the name.
                        ThreadContextObj.OriginalAttrObj.OriginalFileExtension = ThreadContextObj.OriginalAttrObj.OriginalFileName.Remove(0, (ThreadContextObj.OriginalAttrObj.OriginalFileName).LastIndexOf('.') + 1);
                    }
                    else
                    {
                        ThreadContextObj.OriginalAttrObj.OriginalFileExtension = "";
                    }

                    // A preview or thumbnail that was not found keeps its extension unassigned
                    // here.
                    if (ThreadContextObj.PreviewExists)
                    {
                        if (ThreadContextObj.PreviewAttrObj.PreviewFileName.Contains("."))
                        {
                            ThreadContextObj.PreviewAttrObj.PreviewFileExtension = ThreadContextObj.PreviewAttrObj.PreviewFileName.Remove(0, (ThreadContextObj.PreviewAttrObj.PreviewFileName).LastIndexOf('.') + 1);
                        }
                        else
                        {
                            ThreadContextObj.PreviewAttrObj.PreviewFileExtension = "";
                        }
                    }
                    if (ThreadContextObj.ThumbnailExists)
                    {
                        if (ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName.Contains("."))
                        {
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName.Remove(0, (ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName).LastIndexOf('.') + 1);
                        }
                        else
                        {
                            ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension = "";
                        }
                    }
                    return true;
                }


                tempFilePath.Remove(0, tempFilePath.Length);
                // A BinHex original has its data fork extracted to
                // <JobPath>\Originals\$CatTemp$\<original name>. That path is stored as
                // TempOrgFilePath, and GetAttributes passes it to the processor in place of the
                // original.
                tempFilePath.AppendFormat("{0}\\Originals\\$CatTemp$", this.JobPath);
                if (!Directory.Exists(tempFilePath.ToString()))
                {
                    // The $CatTemp$ folder is created on demand so that the extraction below has a
                    // target directory.
                    Directory.CreateDirectory(tempFilePath.ToString());
                }

                tempFilePath.AppendFormat("\\{0}", ThreadContextObj.OriginalAttrObj.OriginalFileName);
                ThreadContextObj.OriginalAttrObj.TempOrgFilePath = tempFilePath.ToString();

                // Extraction is skipped when a file already exists at that path, and the existing
                // file is used as it is.
                if (!File.Exists(ThreadContextObj.OriginalAttrObj.TempOrgFilePath))
                {
                    objBinHextract.GetDataForkFromFile(ThreadContextObj.OriginalAttrObj.OriginalFilePath, ThreadContextObj.OriginalAttrObj.TempOrgFilePath);
                }

                // Preview and thumbnail are checked for BinHex only on this path. Each is judged
                // on its own, and the shared result variable is overwritten by each check.
                if (ThreadContextObj.PreviewExists)
                {
                    objBinHextract.GetMacTypeAndCreator(ThreadContextObj.PreviewAttrObj.PreviewFilePath);
                    result = Convert.ToBoolean(objBinHextract.IsBinHex);
                    if (!result)
                    {
                        // For a name with no dot, LastIndexOf returns -1 and Remove(0, 0) makes
                        // the whole name the extension.
                        ThreadContextObj.PreviewAttrObj.PreviewFileExtension = ThreadContextObj.PreviewAttrObj.PreviewFileName.Remove(0, (ThreadContextObj.PreviewAttrObj.PreviewFileName).LastIndexOf('.') + 1);
                    }
                    else
                    {
                        // A BinHex preview's data fork goes to
                        // <JobPath>\Previews\$CatTemp$\<preview name>, stored as TempPrvFilePath
                        // for GetAttributes. PreviewFileExtension stays unassigned by this method.
                        ThreadContextObj.IsPrvBinHex = true;
                        ThreadContextObj.PreviewAttrObj.PrvMacCreator = objBinHextract.Creator.Trim();
                        ThreadContextObj.PreviewAttrObj.PrvMacType = objBinHextract.Type.Trim();

                        tempFilePath.Remove(0, tempFilePath.Length);
                        tempFilePath.AppendFormat("{0}\\Previews\\$CatTemp$", this.JobPath);
                        if (!Directory.Exists(tempFilePath.ToString()))
                        {
                            Directory.CreateDirectory(tempFilePath.ToString());
                        }

                        tempFilePath.AppendFormat("\\{0}", ThreadContextObj.PreviewAttrObj.PreviewFileName);
                        ThreadContextObj.PreviewAttrObj.TempPrvFilePath = tempFilePath.ToString();

                        // As with the original, an existing extracted file is reused and not
                        // written again.
                        if (!File.Exists(ThreadContextObj.PreviewAttrObj.TempPrvFilePath))
                        {
                            objBinHextract.GetDataForkFromFile(ThreadContextObj.PreviewAttrObj.PreviewFilePath, ThreadContextObj.PreviewAttrObj.TempPrvFilePath);
                        }
                    }
                }

                if (ThreadContextObj.ThumbnailExists)
                {
                    objBinHextract.GetMacTypeAndCreator(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath);
                    result = Convert.ToBoolean(objBinHextract.IsBinHex);
                    if (!result)
                    {
                        // The extension is derived the same way as for a preview that is not
                        // BinHex.
                        ThreadContextObj.ThumbnailAttrObj.ThumbnailFileExtension = ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName.Remove(0, (ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName).LastIndexOf('.') + 1);
                    }
                    else
                    {
                        // A BinHex thumbnail's data fork goes to
                        // <JobPath>\Thumbnails\$CatTemp$\<thumbnail name>, stored as
                        // TempThumbFilePath.
                        ThreadContextObj.IsThumbBinHex = true;
                        ThreadContextObj.ThumbnailAttrObj.ThumbMacCreator = objBinHextract.Creator.Trim();
                        ThreadContextObj.ThumbnailAttrObj.ThumbMacType = objBinHextract.Type.Trim();

                        tempFilePath.Remove(0, tempFilePath.Length);
                        tempFilePath.AppendFormat("{0}\\Thumbnails\\$CatTemp$", this.JobPath);
                        if (!Directory.Exists(tempFilePath.ToString()))
                        {
                            Directory.CreateDirectory(tempFilePath.ToString());
                        }

                        tempFilePath.AppendFormat("\\{0}", ThreadContextObj.ThumbnailAttrObj.ThumbnailFileName);
                        ThreadContextObj.ThumbnailAttrObj.TempThumbFilePath = tempFilePath.ToString();

                        if (!File.Exists(ThreadContextObj.ThumbnailAttrObj.TempThumbFilePath))
                        {
                            objBinHextract.GetDataForkFromFile(ThreadContextObj.ThumbnailAttrObj.ThumbnailFilePath, ThreadContextObj.ThumbnailAttrObj.TempThumbFilePath);
                        }
                    }
                }
                // Reached only for a BinHex original, after the data forks of the original and of
                // any BinHex preview or thumbnail exist.
                return true;
            }
            catch (Exception objException)
            {
                // The shared additional-info dictionary is rebuilt for the exception.
                // ParentDigitalAssetName is used instead of the NAME value, which may not have
                // been read when the exception occurred.
                strdict_AdditionalInfo.Clear();
                strdict_AdditionalInfo.Add("EXCEPTIONMESSAGE", objException.Message);
                strdict_AdditionalInfo.Add("DIGITALASSETNAME", ThreadContextObj.ParentDigitalAssetName);
                ConfigSettings.AppendFormat("Exception thrown in GetDigitalAssetInfo for DigitalAsset: {0} : Message : {1}", ThreadContextObj.ParentDigitalAssetName, objException.Message);
                LogError("CATALOGJOBPROCESSOR_JOBHANDLER_GETDIGITALASSETINFOFAILED", ConfigSettings.ToString(), null, strdict_AdditionalInfo, ErrorType.EXCEPTION);
                // As with a missing original, the processing details are updated with a false
                // result, then the NTFS log entry is written and false is returned.
                UpdateCatalogJobProcessingDetails(ThreadContextObj, null, false);
                Welbeza.Services.WindowsService.CatalogerHelper.CatalogerHelper.WriteLogToNTFS(objException.Message, new StackTrace(true));
                return false;
            }
        }
        # endregion region
    }
}
