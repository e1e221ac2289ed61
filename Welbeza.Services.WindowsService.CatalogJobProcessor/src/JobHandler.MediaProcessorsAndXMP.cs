/*
 * Resolves file paths, builds requests and reads results for the media processors and plug-ins
 * that a cataloging job calls, and merges XMP metadata into an asset's XML. GetPreviewAttributes
 * finds the file format by extension and picks a COM or managed wrapper. For the managed wrapper
 * it first builds an EXTRAINFORMATION fragment through GenerateExtraInformationForMediaProcessor.
 * GetDestinationFileName, through GetUNCPath, rewrites local mount-point paths to the UNC share
 * when a processor is not installed locally but is on the same network; the registry and app
 * settings decide which case applies. ExtractXMP calls the metadata handler with the tenant's
 * facet configuration and passes the result to MergeStandardFacetAndXMPFields. Most methods share
 * the instance's FileFormatXMLDoc, MountPoint, CatalogerMountPointUNCPath and JobPath.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using Welbeza.Services.WindowsService.CatalogerHelper;
using System.Security.Policy;

namespace Welbeza.Services.WindowsService.CatalogJobProcessor
{
    internal partial class JobHandler
    {
        /// <summary>
        /// Runs every plug-in registered for a code point. It finds the CODEPOINT whose Name
        /// matches case-insensitively, then handles each PLUGIN child in document order: it loads
        /// the DLLPATH assembly, finds the type named in TYPENAME and calls METHODTOINVOKE with the
        /// code point and context. The method returns true when there is no plug-in document, no
        /// matching code point, or every plug-in ran. Any failure is rethrown instead, so the
        /// method never returns false.
        /// </summary>
        private bool InvokePlugin(string CodePoint, CatalogerHelper.CatalogerContext CatalogerContextObj)
        {
            Assembly assembly = null;
            Type[] mytypeArray = null;
            Type t = null;
            object obj = null;
            XPathNavigator xPathNavigatorObj = null;
            XPathNodeIterator xpnIterator = null;
            XPathNavigator xpNavigator = null;
            StringBuilder strBuilder = null;
            XPathExpression expr = null;
            XPathNavigator xPathNavigatorObjTemp = null;
            string MethodToInvoke = null;
            string TypeName = null;

            try
            {
                strBuilder = new StringBuilder();
                if (this.PluginsXMLDoc != null)
                {
                    xPathNavigatorObj = this.PluginsXMLDoc.CreateNavigator();
                    // XPath 1.0 has no upper-case function, so translate upper-cases the attribute
                    // and the C# side upper-cases CodePoint. For example, "preInsert" then matches
                    // Name="PREINSERT". Only ASCII letters are folded.
                    strBuilder.AppendFormat("CODEPOINTCOLLECTION/CODEPOINT[(translate(@Name, 'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')='{0}')]", CodePoint.ToUpper());
                    expr = XPathExpression.Compile(strBuilder.ToString());
                    // Only the first matching CODEPOINT is used, so duplicate entries with the
                    // same name are ignored.
                    if ((xPathNavigatorObjTemp = xPathNavigatorObj.SelectSingleNode(expr)) != null)
                    {
                        xpnIterator = xPathNavigatorObjTemp.Select("PLUGIN");
                        while (xpnIterator.MoveNext())
                        {
                            xpNavigator = xpnIterator.Current;
                            // A PLUGIN without DLLPATH, METHODTOINVOKE or TYPENAME gives a null
                            // node, and reading .Value throws. That exception is logged and
                            // rethrown, so the later plug-ins for this code point do not run.
                            assembly = Assembly.LoadFrom(xpNavigator.SelectSingleNode("DLLPATH").Value);
                            MethodToInvoke = xpNavigator.SelectSingleNode("METHODTOINVOKE").Value;
                            // GetTypes throws ReflectionTypeLoadException if any type in the
                            // assembly cannot be loaded, even when it is not the configured one.
                            mytypeArray = assembly.GetTypes();
                            TypeName = xpNavigator.SelectSingleNode("TYPENAME").Value;
                            t = null;
                            foreach (Type mytype in mytypeArray)
                            {
                                // The comparison uses the simple type name without its namespace,
                                // and the first type found in the assembly's order wins.
                                if (mytype.Name.ToUpper() == (TypeName.ToUpper()))
                                {
                                    t = mytype;
                                    break;
                                }
                            }

                            // t is reset at the start of each PLUGIN, so a plug-in whose type is
                            // not found is skipped.
                            if (t != null)
                            {
                                // CreateInstance needs a public parameterless constructor; without
                                // one a MissingMethodException reaches the catch below.
                                obj = System.Activator.CreateInstance(t);
                                // The CodePoint is passed along so that errors can be reported appropriately
                                t.InvokeMember(MethodToInvoke, BindingFlags.InvokeMethod, null, obj, new object[] { CodePoint, CatalogerContextObj });
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception Ex)
            {
                // The exception is logged and then rethrown with its original stack, so callers
                // must handle plug-in failures themselves.
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new StackTrace(true));
                throw;
            }
        }

        /// <summary>
        /// Looks up the first FILEFORMAT anywhere in the format document whose FILEFORMATID equals
        /// the ID and writes its FILEEXTENSION text into PreviewFormat. The ID is inserted
        /// unquoted, so XPath compares it as a number: "5" also matches a stored "05". It returns
        /// false, leaving PreviewFormat unchanged, when nothing matches. It also returns false
        /// after logging when the XPath is invalid (an empty ID, for example) or when FILEEXTENSION
        /// is missing.
        /// </summary>
        private bool GetPreviewFormatFromID(string PreviewFormatID, ref string PreviewFormat)
        {
            StringBuilder strBuilder = null;
            XmlNode xmlNode = null;

            try
            {
                strBuilder = new StringBuilder();

                strBuilder.AppendFormat("//FILEFORMAT[FILEFORMATID={0}]", PreviewFormatID);

                if ((xmlNode = this.FileFormatXMLDoc.SelectSingleNode(strBuilder.ToString())) != null)
                {
                    PreviewFormat = xmlNode.SelectSingleNode("FILEEXTENSION").InnerText;
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception Ex)
            {
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new StackTrace(true));
                return false;
            }
        }

        /// <summary>
        /// Reads the WebServiceTimeout app setting as an integer. A missing or non-numeric value
        /// gives 3,600,000, which is one hour if read as milliseconds. Any parsable value,
        /// including zero or a negative number, is returned as it is.
        /// </summary>
        public static int GetWebServiceTimeout()
        {
            int TimeOut = 0;
            // 1000 * 60 * 60 => 1 hour.
            if (Int32.TryParse(ConfigurationManager.AppSettings["WebServiceTimeout"], out TimeOut))
                return TimeOut;
            return 1000 * 60 * 60;
        }

        /// <summary>
        /// This functions concats all the extra information that the Media processor needs.
        /// </summary>
        private string GenerateExtraInformationForMediaProcessor(ThreadContext ThreadContextObj, RenditionType enum_RenditionType, string GeneratorName)
        {
            // Builds the EXTRAINFORMATION XML fragment passed to the managed media processor for
            // the four wrapper DLLs handled below. A null, empty or unrecognised generator name
            // yields an empty string. On an exception the method logs it and returns whatever had
            // already been appended, which may be an unclosed fragment.
            StringBuilder strComment = new StringBuilder(500);
            string OutputFolderPath = null;
            string Application = null;
            string JobProcessingDetails = null;
            string DigitalAssetID = string.Empty;
            string MpeagGenType = null;

            try
            {
                // append request for media processor
                string UpdateAssetProcessJobQueue = ConfigurationManager.AppSettings["UpdateAssetProcessJobQueue"];
                // GetJobDetails runs before the generator check, so it is called even when the
                // result will be empty.
                JobProcessingDetails = GetJobDetails(ThreadContextObj);

                if (!string.IsNullOrEmpty(GeneratorName))
                {
                    switch (GeneratorName)
                    {
                        case "IllustratorCS3Wrapper.dll":
                            // The special-character test is made on JobPath. A matching job path
                            // moves the Temp output folder under MountPoint instead.
                            if (IsFilePathContainsSpecialCharacters(this.JobPath))
                            {// temp folder will be always inside drive like e:\temp & not on a network/UNC path
                                OutputFolderPath = this.MountPoint + "\\Temp";
                            }
                            else
                            {
                                OutputFolderPath = this.JobPath + "\\Temp";
                            }

                            // The folder is created up front so that the processor has somewhere
                            // to write; CreateDirectory also creates any missing parent folders.
                            if (!Directory.Exists(OutputFolderPath))
                            {
                                Directory.CreateDirectory(OutputFolderPath);
                            }

                            strComment.Append("<EXTRAINFORMATION>");
                            strComment.Append("<REQUESTGENERATOR>CATALOGER</REQUESTGENERATOR>");
                            strComment.AppendFormat("<OUTPUTFOLDERPATH>{0}</OUTPUTFOLDERPATH>", ALCommon.TrimAndReplaceSpecialChars(OutputFolderPath));
                            strComment.AppendFormat("<CATALOGERINSTALLED>{0}</CATALOGERINSTALLED>", ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CatalogerInstalled"));
                            strComment.AppendFormat("<WEBSERVICESINSTALLED>{0}</WEBSERVICESINSTALLED>", ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "WebServicesInstalled"));
                            // The Illustrator branch reads the single global
                            // ISMEDIAPROCESSORONSAMENETWORK setting. The other wrappers use a
                            // per-application key through IsMediaProcessorOnSameNetwork.
                            strComment.AppendFormat("<ISMEDIAPROCESSORONSAMENETWORK>{0}</ISMEDIAPROCESSORONSAMENETWORK>", ConfigurationManager.AppSettings["ISMEDIAPROCESSORONSAMENETWORK"]);
                            // Lower-casing gives "true" or "false" rather than .NET's "True" or
                            // "False".
                            strComment.AppendFormat("<THUMBNAILEXISTS>{0}</THUMBNAILEXISTS>", ThreadContextObj.ThumbnailExists.ToString().ToLower());
                            strComment.AppendFormat("<MOUNTPOINT>{0}</MOUNTPOINT>", ALCommon.TrimAndReplaceSpecialChars(this.MountPoint));
                            strComment.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", ThreadContextObj.DigitalAssetID.ToString());
                            strComment.AppendFormat("<CATALOGERANDOMTOGETHER>{0}</CATALOGERANDOMTOGETHER>", this.CatalogerAndOMTogether.ToString());
                            strComment.AppendFormat("<UPDATEPROCESSQPATH>{0}</UPDATEPROCESSQPATH>", UpdateAssetProcessJobQueue);
                            strComment.AppendFormat("<RENDITIONTYPE>{0}</RENDITIONTYPE>", enum_RenditionType.ToString());
                            strComment.AppendFormat("<GEN_THB_FRM_PRV_CALL>{0}</GEN_THB_FRM_PRV_CALL>", Is_GenerateThb_From_Preview_Call.ToString());
                            strComment.AppendFormat("<JOBPROCESSINGDETAILS>{0}</JOBPROCESSINGDETAILS>", JobProcessingDetails);
                            strComment.AppendFormat("<LOGINNAME>{0}</LOGINNAME>", this.LoginName);
                            strComment.AppendFormat("<NETWORKFOLDERPATH>{0}</NETWORKFOLDERPATH>", NetworkFolderPath);                            
                            strComment.Append("</EXTRAINFORMATION>");
                            break;
                        // These three wrappers share one element layout and differ only in the
                        // application name and APPLICATIONTYPE chosen just below.
                        case "MSOfficeProcessorWrapper.dll":
                        case "CatalogerGenericQWrapper.dll":
                        case "FLVWrapper.dll":
                            if (IsFilePathContainsSpecialCharacters(this.JobPath))
                            {
                                OutputFolderPath = this.MountPoint + "\\Temp";
                            }
                            else
                            {
                                OutputFolderPath = this.JobPath + "\\Temp";
                            }

                            if (!Directory.Exists(OutputFolderPath))
                            {
                                Directory.CreateDirectory(OutputFolderPath);
                            }

                            strComment.Append("<EXTRAINFORMATION>");
                            strComment.Append("<REQUESTGENERATOR>CATALOGER</REQUESTGENERATOR>");
                            strComment.AppendFormat("<OUTPUTFOLDERPATH>{0}</OUTPUTFOLDERPATH>", ALCommon.TrimAndReplaceSpecialChars(OutputFolderPath));

                            // The application name drives both the per-application network setting
                            // key and the APPLICATIONTYPE element.
                            switch (GeneratorName)
                            {
                                case "MSOfficeProcessorWrapper.dll":
                                    Application = "MSOFFICEPROCESSOR";
                                    break;
                                case "CatalogerGenericQWrapper.dll":
                                    Application = "IMAGEPROCESSOR";
                                    break;
                                case "FLVWrapper.dll":
                                    Application = "FLVGENERATOR";
                                    // The comparison ignores case. Any other MediaProcessor value,
                                    // including null, selects mencoder.
                                    if (string.Compare(ThreadContextObj.MediaProcessor, "ffmpeg.exe", true) == 0)
                                    {
                                        MpeagGenType = "ffmpeg";
                                    }
                                    else
                                    {
                                        MpeagGenType = "mencoder";
                                    }
                                    break;
                            }
                            // For example, FLVWrapper.dll reads the app setting
                            // FLVGENERATOR_ISONSAMENETWORK here.
                            strComment.AppendFormat("<ISMEDIAPROCESSORONSAMENETWORK>{0}</ISMEDIAPROCESSORONSAMENETWORK>", IsMediaProcessorOnSameNetwork(Application));


                            // For the FLV generator the processor receives the encoder name
                            // ("ffmpeg" or "mencoder") rather than FLVGENERATOR.
                            if (string.Compare(Application, "FLVGENERATOR", true) == 0)
                            {
                                strComment.AppendFormat("<APPLICATIONTYPE>{0}</APPLICATIONTYPE>", ALCommon.TrimAndReplaceSpecialChars(MpeagGenType));
                            }
                            else
                            {
                                strComment.AppendFormat("<APPLICATIONTYPE>{0}</APPLICATIONTYPE>", ALCommon.TrimAndReplaceSpecialChars(Application));
                            }

                            strComment.AppendFormat("<JOBID>{0}</JOBID>", this.CatalogJobID);
                            // This element is written only when the job node has a JOBNAME child.
                            // It takes the form UNCroot\LoginName\JobName.
                            if (ThreadContextObj.JobNode.SelectSingleNode("JOBNAME") != null)
                                strComment.AppendFormat("<CATALOGERUNCPATH_WITHJOBNAME>{0}\\{1}\\{2}</CATALOGERUNCPATH_WITHJOBNAME>", ALCommon.TrimAndReplaceSpecialChars(this.CatalogerMountPointUNCPath), this.LoginName, ALCommon.TrimAndReplaceSpecialChars(ThreadContextObj.JobNode.SelectSingleNode("JOBNAME").InnerText));
                            strComment.AppendFormat("<CATALOGERUNCPATH>{0}</CATALOGERUNCPATH>", ALCommon.TrimAndReplaceSpecialChars(this.CatalogerMountPointUNCPath));
                            strComment.AppendFormat("<JOBPATH>{0}</JOBPATH>", ALCommon.TrimAndReplaceSpecialChars(this.JobPath));
                            strComment.AppendFormat("<DIGITALASSETID>{0}</DIGITALASSETID>", ThreadContextObj.DigitalAssetID.ToString());
                            strComment.AppendFormat("<CATALOGERANDOMTOGETHER>{0}</CATALOGERANDOMTOGETHER>", this.CatalogerAndOMTogether.ToString());
                            strComment.AppendFormat("<UPDATEPROCESSQPATH>{0}</UPDATEPROCESSQPATH>", UpdateAssetProcessJobQueue);
                            strComment.AppendFormat("<RENDITIONTYPE>{0}</RENDITIONTYPE>", enum_RenditionType.ToString());
                            strComment.AppendFormat("<GEN_THB_FRM_PRV_CALL>{0}</GEN_THB_FRM_PRV_CALL>", Is_GenerateThb_From_Preview_Call.ToString());
                            strComment.AppendFormat("<MOUNTPOINT>{0}</MOUNTPOINT>", ALCommon.TrimAndReplaceSpecialChars(this.MountPoint));
                            strComment.AppendFormat("<JOBPROCESSINGDETAILS>{0}</JOBPROCESSINGDETAILS>", JobProcessingDetails);
                            strComment.AppendFormat("<LOGINNAME>{0}</LOGINNAME>", this.LoginName);
                            strComment.AppendFormat("<NETWORKFOLDERPATH>{0}</NETWORKFOLDERPATH>", NetworkFolderPath);
                            strComment.Append("</EXTRAINFORMATION>");

                            break;
                    }
                }
                return strComment.ToString();
            }
            catch (Exception ex)
            {
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
                return strComment.ToString();
            }
        }

        /// <summary>
        /// Returns Destination FileName and Current FileName includes UNC Path if Media Processor is install else JobPath
        /// </summary>
        internal void GetDestinationFileName(ThreadContext ThreadContextObj, string DestinationFormat, RenditionType enum_RenditionType, string GeneratorName, ref string CurrentFileName, ref string DestinationFileName)
        {
            // Results come back only through the two ref parameters. For the four wrapper DLLs,
            // the destination and the current rendition path are translated for the processor's
            // application via GetUNCPath. For any other non-empty generator, a fresh file in the
            // thread's temp folder and the intermediate rendition path are used. A null or empty
            // generator name leaves both refs unchanged. Exceptions are logged and swallowed, so a
            // ref may already be updated when a later step fails.
            UInt64 UID = 0;
            StringBuilder strByUser = null;
            string ApplicationName = null;
            StringBuilder DestinationConvertedPath = new StringBuilder(100);

            strByUser = new StringBuilder();
            try
            {
                // This ID is used by the wrapper branch. The default branch generates a second ID
                // and names its file with that one.
                ALCommon.GenerateUniqueID(ref UID);
                if (!string.IsNullOrEmpty(GeneratorName))
                {
                    switch (GeneratorName)
                    {
                        case "IllustratorCS3Wrapper.dll":
                        case "MSOfficeProcessorWrapper.dll":
                        case "CatalogerGenericQWrapper.dll":
                        case "FLVWrapper.dll":
                            // Only a destination that matches the validator regex is replaced. For
                            // example, MountPoint "E:\Jobs", UID 42 and format "jpg" give
                            // "E:\Jobs\Temp\42.jpg". Otherwise the caller's name is kept.
                            if (IsFilePathContainsSpecialCharacters(DestinationFileName))
                            {// temp folder will be always inside drive like e:\temp & not on a network/UNC path
                                strByUser.AppendFormat("{0}\\Temp\\{1}.{2}", this.MountPoint, UID, DestinationFormat);
                                DestinationFileName = strByUser.ToString();
                            }

                            // ***Conditional Statement To Check Either Imageprocessor,FLVgenerator Or MsOffice Processor***//

                            switch (GeneratorName)
                            {
                                case "MSOfficeProcessorWrapper.dll":
                                    ApplicationName = "MSOFFICEPROCESSOR";
                                    break;
                                case "CatalogerGenericQWrapper.dll":
                                    ApplicationName = "IMAGEPROCESSOR";
                                    break;
                                case "FLVWrapper.dll":
                                    ApplicationName = "FLVGENERATOR";
                                    break;
                                // Within this outer case only IllustratorCS3Wrapper.dll reaches
                                // the default, so Illustrator uses the thread's MediaProcessor
                                // value as its application name.
                                default:
                                    ApplicationName = ThreadContextObj.MediaProcessor;
                                    break;
                            }

                            // The UNC translation runs after any Temp substitution above, so a
                            // substituted name is translated as well.
                            DestinationFileName = GetUNCPath(DestinationFileName, ApplicationName);
                            // Only ORIGINAL and PREVIEW set CurrentFileName; any other rendition
                            // type leaves the caller's value unchanged.
                            switch (enum_RenditionType)
                            {
                                case JobHandler.RenditionType.ORIGINAL:
                                    // The special-character test is made on the original path, but
                                    // the intermediate copy is the path handed on in that case.
                                    if (IsFilePathContainsSpecialCharacters(ThreadContextObj.OriginalAttrObj.OriginalFilePath))
                                    {
                                        CurrentFileName = GetUNCPath(ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath, ApplicationName);
                                    }
                                    else
                                    {
                                        CurrentFileName = GetUNCPath(ThreadContextObj.OriginalAttrObj.OriginalFilePath, ApplicationName);
                                    }
                                    break;
                                case JobHandler.RenditionType.PREVIEW:
                                    if (IsFilePathContainsSpecialCharacters(ThreadContextObj.PreviewAttrObj.PreviewFilePath))
                                    {
                                        CurrentFileName = GetUNCPath(ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath, ApplicationName);
                                    }
                                    else
                                    {
                                        CurrentFileName = GetUNCPath(ThreadContextObj.PreviewAttrObj.PreviewFilePath, ApplicationName);
                                    }
                                    break;
                            }
                            break;
                        default:
                            ALCommon.GenerateUniqueID(ref UID);
                            // This branch does no UNC translation and always uses the intermediate
                            // rendition path, whatever characters the path holds.
                            DestinationConvertedPath.AppendFormat("{0}\\{1}.{2}", ThreadContextObj.TempFolderPath, UID, DestinationFormat);
                            DestinationFileName = DestinationConvertedPath.ToString();
                            switch (enum_RenditionType)
                            {
                                case JobHandler.RenditionType.ORIGINAL:
                                    CurrentFileName = ThreadContextObj.OriginalAttrObj.IntermidiateOrgFilePath;
                                    break;
                                case JobHandler.RenditionType.PREVIEW:
                                    CurrentFileName = ThreadContextObj.PreviewAttrObj.IntermidiatePrvFilePath;
                                    break;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(ex.Message, new StackTrace(true));
            }
        }

        /// <summary>
        /// Reads the registry value "&lt;ApplicationName&gt; MediaProcessor Installed" under
        /// SOFTWARE\WELBEZA. For example, "IMAGEPROCESSOR MediaProcessor Installed". It returns
        /// true only for the exact string "1". A missing value, "true" or " 1" all count as not
        /// installed.
        /// </summary>
        private bool IsMediaProcessorInstalled(string ApplicationName)
        {
            string ApplicationInstalled = null;
            StringBuilder registryKeyToRead = new StringBuilder(100);

            registryKeyToRead.AppendFormat("{0} MediaProcessor Installed", ApplicationName);
            ApplicationInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", registryKeyToRead.ToString());
            if (!string.IsNullOrEmpty(ApplicationInstalled))
            {
                if (ApplicationInstalled == "1")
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

        /// <summary>
        /// Despite the builder's name, this reads the app setting
        /// "&lt;ApplicationName&gt;_ISONSAMENETWORK", not the registry. It returns true only for a
        /// case-insensitive "TRUE". A missing or empty setting means false.
        /// </summary>
        private bool IsMediaProcessorOnSameNetwork(string ApplicationName)
        {
            string IsMediaProcessorOnSameNetwork = null;
            StringBuilder regKey = new StringBuilder(100);

            regKey.AppendFormat("{0}_ISONSAMENETWORK", ApplicationName);
            IsMediaProcessorOnSameNetwork = ConfigurationManager.AppSettings[regKey.ToString()];
            if (!string.IsNullOrEmpty(IsMediaProcessorOnSameNetwork))
            {
                if (string.Compare(IsMediaProcessorOnSameNetwork, "TRUE", true) == 0)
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

        /// <summary>
        /// Returns the raw CatalogerMachineIP registry value without any parsing or validation.
        /// </summary>
        private string GetCatlogerMachineIPAddress()
        {
            return ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA", "CatalogerMachineIP");
        }

        /// <summary>
        /// Returns true when the FileNameValidatorRegexString pattern finds a non-empty match
        /// anywhere in the whole path, folders included, not just in the file name. A zero-length
        /// match counts as no match. A null path or missing setting makes Regex.Match throw
        /// ArgumentNullException into the caller's handler.
        /// </summary>
        private bool IsFilePathContainsSpecialCharacters(string SourceFilePath)
        {
            string FileName = Path.GetFileName(SourceFilePath);
            string RegexStr = ConfigurationManager.AppSettings["FileNameValidatorRegexString"];
            Match match = Regex.Match(SourceFilePath, RegexStr);
            if (!string.IsNullOrEmpty(match.Value))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// If Application Installed then path always maintain LocalPath else Intermediate path always maintain uncPath
        /// </summary>
        private string GetUNCPath(string FilePath, string ApplicationType)
        {
            // A path is rewritten only when the processor is not installed on this machine but is
            // on the same network. String.Replace is ordinal and case-sensitive, and it replaces
            // every occurrence. For example, MountPoint "E:\Share" and UNC root "\\server\Share"
            // turn "E:\Share\job\a.tif" into "\\server\Share\job\a.tif". A path that uses
            // different casing for the mount point is left unchanged.
            if (!(IsMediaProcessorInstalled(ApplicationType)) && IsMediaProcessorOnSameNetwork(ApplicationType))
            {
                FilePath = FilePath.Replace(this.MountPoint, this.CatalogerMountPointUNCPath);
            }
            return FilePath;
        }

        /// <summary>
        /// Converts UNC Path to Local Path
        /// </summary>
        private string GetPhysicalfilePath(string FilePath)
        {
            // Reverses GetUNCPath's substitution unconditionally, with the same case-sensitive
            // ordinal replacement.
            FilePath = FilePath.Replace(CatalogerMountPointUNCPath, this.MountPoint);
            return FilePath;
        }

        /// <summary>
        /// Extracts XMP from the asset's original file and merges it into the asset's cloned XML
        /// node. It returns true when the tenant has no facet configuration, when nothing was
        /// extracted, or when the merge succeeded. It returns false after logging an error when
        /// extraction fails, when the merge reports an error, or on any exception.
        /// </summary>
        private bool ExtractXMP(ThreadContext ThreadContextObjForEachChildAsset, XPathNavigator XMPFacetConfigXMLDocNav)
        {
            StringBuilder ErrMsg = null;
            string ErrorMessage = null;
            XPathNavigator XMPFacetCollectionNav = null;
            string MetadataInXMLString = null;
            string TenantNameUpper = null;
            XPathDocument XPathDocForXMPNavigation = null;

            try
            {
                ErrMsg = new StringBuilder(100);
                TenantNameUpper = "*/" + this.TenantName.ToUpper();
                if ((XMPFacetCollectionNav = XMPFacetConfigXMLDocNav.SelectSingleNode(TenantNameUpper)) != null)
                {

                    // An empty error string means success; the extracted metadata comes back
                    // through the ref parameter as XML text.
                    ErrorMessage = Welbeza.Metadata.MetadataHandler.ExtractXMPFromFile(ThreadContextObjForEachChildAsset.OriginalAttrObj.MetadataProcessor, ThreadContextObjForEachChildAsset.OriginalAttrObj.OriginalFilePath, XMPFacetCollectionNav.InnerXml, ref MetadataInXMLString);

                    if (string.IsNullOrEmpty(ErrorMessage))
                    {
                        if (!string.IsNullOrEmpty(MetadataInXMLString))
                        {
                            XPathDocForXMPNavigation = new XPathDocument(new StringReader(MetadataInXMLString));
                            XMPFacetCollectionNav = XPathDocForXMPNavigation.CreateNavigator();
                            // The merge expects a Root element. If there is none, the navigator is
                            // null and the merge's own catch returns the exception message, which
                            // is logged as an update failure.
                            XMPFacetCollectionNav = XMPFacetCollectionNav.SelectSingleNode("Root");
                            ErrorMessage = MergeStandardFacetAndXMPFields(XMPFacetCollectionNav, ThreadContextObjForEachChildAsset.ClonedDigitalAssetNode);
                            if (!string.IsNullOrEmpty(ErrorMessage))
                            {
                                // One builder is reused for every message, so it is cleared before
                                // each message is written.
                                ErrMsg.Remove(0, ErrMsg.Length);
                                ErrMsg.AppendFormat("XMP extraction for \"{0}\" succedded, but failed to update Assetinfo. Error Message: {1}", ThreadContextObjForEachChildAsset.OriginalAttrObj.OriginalFilePath, ErrorMessage);
                                LogError(null, ErrMsg.ToString(), null, null, ErrorType.ERROR);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        ErrMsg.Remove(0, ErrMsg.Length);
                        ErrMsg.AppendFormat("Failed to extract XMP from \"{0}\". Error Message: {1}", ThreadContextObjForEachChildAsset.OriginalAttrObj.OriginalFilePath, ErrorMessage);
                        LogError(null, ErrMsg.ToString(), null, null, ErrorType.ERROR);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception Ex)
            {
                ErrMsg.Remove(0, ErrMsg.Length);
                ErrMsg.AppendFormat("Failed to extract XMP from \"{0}\". Exception: {1}", ThreadContextObjForEachChildAsset.OriginalAttrObj.OriginalFilePath, Ex.Message);
                LogError(null, ErrMsg.ToString(), null, null, ErrorType.EXCEPTION);

                // The exception path reports through both LogError and the local NTFS log.
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new StackTrace(true));
                return false;
            }
        }

        /// <summary>
        /// Merges XMP fields into the asset XML. Each top-level XMP element is matched by name to
        /// the first descendant of the asset node. When one is found, each of that element's
        /// grandchildren overwrites the same-named descendant of the match, or else becomes a new
        /// element appended to the match's last child. XMP elements with no match are appended
        /// whole to the asset node. It returns null on success or the exception message on failure.
        /// </summary>
        private string MergeStandardFacetAndXMPFields(XPathNavigator XMPFacetCollectionNav, System.Xml.XmlNode DigitalAssetNode)
        {
            XPathNodeIterator xPathNodeIterator = null;
            XPathNodeIterator xPathNodeIterator_Child = null;
            XPathNavigator XPathNavigatorForParentNode = null;
            XPathNavigator XPathNavigatorForChildNode = null;
            StringBuilder ErrMsg = null;
            XmlNode xmlNoteFound_Parent = null;
            XmlNode xmlNodeFound_Child = null;

            try
            {
                ErrMsg = new StringBuilder();

                xPathNodeIterator = XMPFacetCollectionNav.SelectChildren(XPathNodeType.Element);
                while (xPathNodeIterator.MoveNext())
                {
                    XPathNavigatorForParentNode = xPathNodeIterator.Current;
                    ErrMsg.Remove(0, ErrMsg.Length);
                    // Here the builder holds an XPath expression, not an error message; element
                    // names are inserted as they are.
                    ErrMsg.Append("descendant::" + XPathNavigatorForParentNode.Name);
                    if ((xmlNoteFound_Parent = DigitalAssetNode.SelectSingleNode(ErrMsg.ToString())) != null)
                    {
                        xPathNodeIterator_Child = XPathNavigatorForParentNode.Select("*/*");
                        while (xPathNodeIterator_Child.MoveNext())
                        {
                            XPathNavigatorForChildNode = xPathNodeIterator_Child.Current;
                            ErrMsg.Remove(0, ErrMsg.Length);
                            ErrMsg.Append("descendant::" + XPathNavigatorForChildNode.Name);
                            xmlNodeFound_Child = xmlNoteFound_Parent.SelectSingleNode(ErrMsg.ToString());
                            if (xmlNodeFound_Child != null)
                            {
                                // If the XMP field has child elements its markup is copied;
                                // otherwise only its text value is.
                                if (XPathNavigatorForChildNode.SelectSingleNode("*") != null)
                                {
                                    xmlNodeFound_Child.InnerXml = XPathNavigatorForChildNode.InnerXml;
                                }
                                else
                                {
                                    xmlNodeFound_Child.InnerText = XPathNavigatorForChildNode.Value;
                                }

                            }
                            else
                            {
                                // The element is created by the asset's owner document so that it
                                // can be appended into that document.
                                xmlNodeFound_Child = xmlNoteFound_Parent.OwnerDocument.CreateElement(XPathNavigatorForChildNode.Name);
                                if (XPathNavigatorForChildNode.SelectSingleNode("*") != null)
                                {
                                    xmlNodeFound_Child.InnerXml = XPathNavigatorForChildNode.InnerXml;
                                }
                                else
                                {
                                    xmlNodeFound_Child.InnerText = XPathNavigatorForChildNode.Value;
                                }
                                // New fields go under the matched parent's last child. A parent
                                // with no children gives a null LastChild, and the resulting
                                // exception is returned as the error message.
                                xmlNoteFound_Parent.LastChild.AppendChild(xmlNodeFound_Child);
                            }
                        }
                    }
                    else
                    {
                        // Setting InnerXml re-parses the node's whole content, so its earlier
                        // child nodes are replaced by new instances.
                        DigitalAssetNode.InnerXml = DigitalAssetNode.InnerXml + XPathNavigatorForParentNode.OuterXml;
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new StackTrace(true));
                return Ex.Message;
            }
        }

        /// <summary>
        /// Reads the preview's height, width, depth and DPI by running the generator configured for
        /// the file's extension. A GENERATORTYPE of ".NET" selects the managed wrapper; any other
        /// value, or none, selects the COM wrapper. It returns false when the format document has
        /// no FILEFORMAT entries or on any exception.
        /// </summary>
        private bool GetPreviewAttributes(string DestinationName, ThreadContext ThreadContextObj)
        {
            StringBuilder X_Path_String = null;
            XmlNode xmlNode = null;
            StringBuilder LogMessage = null;
            string strByUser = null;
            MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass MediaProcessorObj = null;
            Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper MediaProcWrapper = null;
            bool IsGenerator_NET = false;
            string ExtraInformation = null;
            string Extension = null;
            string GeneratorName = null;

            try
            {
                LogMessage = new StringBuilder();
                X_Path_String = new StringBuilder();

                // The extension is the text after the last dot. For example, "b.Preview.JPG" gives
                // "JPG". A name without a dot yields the whole name, because LastIndexOf returns
                // -1.
                Extension = DestinationName.Substring((DestinationName.LastIndexOf(".") + 1));

                // A missing FILEFORMAT list is reported with its own error code before any lookup
                // is tried.
                if (this.FileFormatXMLDoc.SelectSingleNode("//FILEFORMAT") == null)
                {
                    LogMessage.Append("FileFormats not found.");
                    LogError("CATALOGJOBPROCESSOR_JOBHANDLER_FILEFORMATSNOTFOUND", LogMessage.ToString(), null, null, ErrorType.ERROR);
                    return false;
                }

                // Both sides are lower-cased, so the stored extension "JPG" matches a file ending
                // in ".jpg".
                strByUser = "//FILEFORMAT[FILEEXTENSION[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz')=";
                X_Path_String.AppendFormat("{0}'{1}']]", strByUser, Extension.ToLower());
                if ((xmlNode = this.FileFormatXMLDoc.SelectSingleNode(X_Path_String.ToString())) != null)
                {
                    // A matched format must have PREVIEWGENERATOR; if it is missing, the lookup
                    // throws and the method returns false. If no format matches, GeneratorName
                    // stays null and the COM path runs with that null name.
                    GeneratorName = xmlNode.SelectSingleNode("PREVIEWGENERATOR").InnerText;
                    if (xmlNode != null && xmlNode.SelectSingleNode("GENERATORTYPE") != null)
                    {
                        if (xmlNode.SelectSingleNode("GENERATORTYPE").InnerText.ToUpper() == ".NET")
                        {
                            IsGenerator_NET = true;
                        }
                        else
                        {
                            IsGenerator_NET = false;
                        }
                    }
                }

                if (!(IsGenerator_NET))
                {
                    MediaProcessorObj = new MEDIAPROCESSORWRAPPERLib.InvokeMediaProcessorClass();
                    // Only the file name is supplied; the remaining attribute arguments are null
                    // or zero because this call only reads information.
                    MediaProcessorObj.SetFileAttributes(DestinationName, null, null, null, null, 0, 0, 0, 0, 0, null);
                    MediaProcessorObj.GeneratorName = GeneratorName;
                    MediaProcessorObj.ThreadTimeout = ThreadTimeOut;
                    MediaProcessorObj.GetInfo();
                    ThreadContextObj.PreviewAttrObj.PreviewHeight = MediaProcessorObj.Height;
                    ThreadContextObj.PreviewAttrObj.PreviewWidth = MediaProcessorObj.Width;
                    ThreadContextObj.PreviewAttrObj.PreviewDepth = MediaProcessorObj.Depth;
                    ThreadContextObj.PreviewAttrObj.PreviewDPI = MediaProcessorObj.DPI;
                }
                else
                {
                    // Both case groups build the extra information as an ORIGINAL rendition. Any
                    // other .NET generator gets null ExtraInformation.
                    switch (GeneratorName)
                    {
                        case "IllustratorCS3Wrapper.dll":
                            ExtraInformation = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.ORIGINAL, GeneratorName);
                            break;
                        case "MSOfficeProcessorWrapper.dll":
                        case "CatalogerGenericQWrapper.dll":
                        case "FLVWrapper.dll":
                            ExtraInformation = GenerateExtraInformationForMediaProcessor(ThreadContextObj, RenditionType.ORIGINAL, GeneratorName);
                            break;
                    }
                    // The managed wrapper is built with the session, user, tenant and language of
                    // this handler.
                    MediaProcWrapper = new Welbeza.Services.MediaProcessor.ManagedMediaProcessorWrapper.MediaProcessorWrapper(this.SessionID, this.UserID, this.TenantName, JobHandler.Language);
                    MediaProcWrapper.SetFileAttributes(DestinationName, null, null, null, null, 0, 0, 0, 0, 0, null, ExtraInformation);
                    MediaProcWrapper.GeneratorName = GeneratorName;
                    MediaProcWrapper.ThreadTimeout = ThreadTimeOut;
                    MediaProcWrapper.GetInfo();
                    ThreadContextObj.PreviewAttrObj.PreviewHeight = MediaProcWrapper.Height;
                    ThreadContextObj.PreviewAttrObj.PreviewWidth = MediaProcWrapper.Width;
                    ThreadContextObj.PreviewAttrObj.PreviewDepth = MediaProcWrapper.Depth;
                    ThreadContextObj.PreviewAttrObj.PreviewDPI = MediaProcWrapper.DPI;
                }
                return true;
            }
            catch (Exception Ex)
            {
                // Any failure, including one from either wrapper's GetInfo, is logged and reported
                // as false.
                CatalogerHelper.CatalogerHelper.WriteLogToNTFS(Ex.Message, new StackTrace(true));
                return false;
            }
        }
    }
}
