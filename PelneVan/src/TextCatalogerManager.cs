/*
 * Extracts text from files attached to searchable-file alerts and stores it back on the object as
 * a facet, one tenant at a time. The manager maps file extensions to processor assembly and class
 * names from Welbeza.xml when it is constructed. ProcessSearchableFilesForAllTenants then lists
 * the enabled tenants from the same file and, for each one, impersonates the admin and searches
 * for NEW alerts. Each alert's file is copied to a temporary folder, handed to a processor chosen
 * by extension, cleaned and written with a delete-then-create facet call, and the alert's status
 * is set. curUserID, curLanguage, curSessionID and DeploymentMode are shared state:
 * DoImpersonateAdmin and getAllTenants fill them, and every later OMInterface, ALFile and
 * media-server call reads them.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using log4net;
using Welbeza;
using System.IO;
using System.Configuration;
using Welbeza.Framework;
using Welbeza.Services.Engines;
using Welbeza.Services.WindowsService;
using Welbeza.TextProcessors;
using ALServiceHeader = Welbeza.WebServices.ALInfrastructureWS.ALServiceHeader;

namespace PelneVan
{
    /// <summary>
    /// This class loads the extension-to-processor map from Welbeza.xml once at construction. It
    /// then runs per-tenant alert processing, using the session state kept in its public fields.
    /// </summary>
    public class TextCatalogerManager
    {
        private static readonly ILog log = LogManager.GetLogger("TextCataloger");
        /// <summary>
        /// Installation root, used as a raw prefix in GetTextProcessor with nothing added between,
        /// so "C:\App\" gives "C:\App\Binaries\X.dll"; a value without a trailing separator would
        /// produce "C:\AppBinaries\X.dll".
        /// </summary>
        private string InstalledPath;
        /// <summary>
        /// Maps an uppercase extension without the dot, such as "PDF", to the assembly and class
        /// that handle it; filled once by LoadTextProcessors and only read afterwards.
        /// </summary>
        private Dictionary<string, AssemblyClassNames> TextProcessorAssemblyNames;
        /// <summary>
        /// Full path of Welbeza.xml, read at construction for the processors and again on every
        /// getAllTenants call for tenants and DeploymentMode.
        /// </summary>
        private string WelbezaConfigXMLPath;
        /// <summary>
        /// Filled by Infrastructure.SystemConnect in DoImpersonateAdmin and passed on to
        /// ImpersonateAdmin for each tenant.
        /// </summary>
        public string ImpersonationToken;
        /// <summary>
        /// Session, user and language of the impersonated admin, updated in place through ref by
        /// InitStandardParam and passed to every OMInterface, ALFile and media-server call for the
        /// current tenant. curSessionID starts at 0, which makes the first InitStandardParam call
        /// skip its session check.
        /// </summary>
        public ulong curSessionID;
        public ulong curUserID;
        public string curLanguage;
        /// <summary>
        /// Set from the Settings entry named DeploymentMode in getAllTenants; when it equals
        /// LOADBALANCE in any case, CopyFileToTemporaryLocation does not pull files from the media
        /// server. It keeps its previous value if a later read finds no such entry.
        /// </summary>
        public string DeploymentMode;
        
        /// <summary>
        /// A missing or malformed Welbeza.xml, or an extension listed twice, throws here, so no
        /// manager is created.
        /// </summary>
        public TextCatalogerManager()
        {
            InstalledPath = ALCommon.GetInstallationDir();
            WelbezaConfigXMLPath = ALCommon.GetConfigurationXMLPath() + "Welbeza.xml";
            log.DebugFormat("Path for AL Config XML: {0}", WelbezaConfigXMLPath);
            LoadTextProcessors();
        }

        /// <summary>
        /// Loads all the various text processors
        /// </summary>
        private void LoadTextProcessors()
        {
            string systemDLLName = null;
            XmlNodeList nodeList = null;
            string extensions = null;
            string className = null;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(WelbezaConfigXMLPath);
            // Each TEXTPROCESSOR node needs EXTENSION, ASSEMBLYNAME and CLASSNAME children; if one
            // is absent SelectSingleNode returns null and reading InnerText throws.
            nodeList = xmlDoc.SelectNodes("Welbeza/TEXTCATALOGER/TEXTPROCESSORS/TEXTPROCESSOR");
            // With no matching nodes the dictionary is never created and stays null.
            if (nodeList.Count > 0)
            {
                //Load Text Processors
                TextProcessorAssemblyNames = new Dictionary<string, AssemblyClassNames>(nodeList.Count);
                foreach (XmlNode textProcessorNode in nodeList)
                {
                    //Get Node vars
                    extensions = textProcessorNode.SelectSingleNode("EXTENSION").InnerText;
                    systemDLLName = textProcessorNode.SelectSingleNode("ASSEMBLYNAME").InnerText;
                    className = textProcessorNode.SelectSingleNode("CLASSNAME").InnerText;
                    log.InfoFormat("TextProcessor Info - Extensions: {0}. Assembly: {1}. ClassName: {2}", extensions, systemDLLName, className);

                    //Extensions contains comma separated extensions. Split and add them individually
                    string[] extenstionsList = extensions.Split(',');
                    // Each piece is uppercased but not trimmed, so "pdf, doc" yields the keys
                    // "PDF" and " DOC". Dictionary.Add throws ArgumentException when an extension
                    // appears twice, whether in one node or across nodes, which stops
                    // construction.
                    foreach (string extension in extenstionsList)
                    {
                        // Add extension to Dictionary
                        TextProcessorAssemblyNames.Add(extension.ToUpper(), new AssemblyClassNames(systemDLLName, className));
                    }
                }
                nodeList = null;
            }
        }

        /// <summary>
        /// Gets the appropriate TextProcessor based on the file extension
        /// </summary>
        /// <param name="FileExtension"></param>
        /// <returns></returns>
        public ITextProcessor GetTextProcessor(string FileExtension)
        {
            // The key lookup is exact, so FileExtension must already be uppercase with no dot; the
            // caller uppercases the extension it cuts from the path.
            string AssemblyPath = null;
            Type TextProcessorType = null;
            Assembly TextProcessor = null;

            //check if TextProcessors definition contains provided extension
            if (!TextProcessorAssemblyNames.ContainsKey(FileExtension))
                return null;

            //load Assembly and Type
            AssemblyPath = String.Format(@"{0}Binaries\{1}.dll",
                                          InstalledPath,
                                          TextProcessorAssemblyNames[FileExtension].AssemblyName);
            // The assembly file is InstalledPath plus Binaries plus the configured name plus .dll,
            // for example "C:\App\" and "PdfText" give "C:\App\Binaries\PdfText.dll".
            log.InfoFormat("GetTextProcessor AssemblyPath: {0}", AssemblyPath);
            // The assembly is loaded and a new processor instance created on every call, so each
            // alert gets its own object; a missing or unloadable DLL makes LoadFrom throw to the
            // caller.
            TextProcessor = Assembly.LoadFrom(AssemblyPath);
            TextProcessorType = GetAssemblyType(TextProcessor, TextProcessorAssemblyNames[FileExtension].ClassName);
            if (TextProcessorType == null)
                return null;
            // Activator needs a public parameterless constructor, and the cast throws
            // InvalidCastException if the named class does not implement ITextProcessor.
            return (ITextProcessor)Activator.CreateInstance(TextProcessorType);     //Activate atcl type.
        }
   
        /// <summary>
        /// Returns the type in the provided assembly for the specified type name
        /// </summary>
        /// <param name="Assembly"></param>
        /// <param name="TextProcessorName"></param>
        /// <returns></returns>
        private Type GetAssemblyType(Assembly Assembly, string TextProcessorName)
        {
            // Compares only the simple type name, ignoring namespace, and returns the first match
            // in GetTypes order; null means no type of that name exists in the assembly.
            foreach (Type theClass in Assembly.GetTypes())
            {
                if (theClass.Name == TextProcessorName)
                    return theClass;
            }
            return null;
        }


        /// <summary>
        /// Controller that loops through and kicks off processing for each tenant
        /// </summary>
        public void ProcessSearchableFilesForAllTenants()
        {
            // getAllTenants returns the enabled names joined with a trailing comma, or null when
            // no tenant qualifies.
            string strTenants = getAllTenants();
            if (strTenants != null)
            {
                string[] Tenants = strTenants.Split(',');
                // The last split element is the empty string after the trailing comma, so it is
                // skipped: "A,B," splits into ["A","B",""], len is 2, and only A and B are
                // processed.
                int len = Tenants.Length - 1;
                for (int i = 0; i < len; i++)
                {
                    String TenantName = Tenants[i];
                    log.InfoFormat("Started processing searchable files for tenant {0}", TenantName);
                    // Tenants are handled in turn by the same manager, so the session fields set
                    // for one tenant are still present when the next starts and are checked by
                    // InitStandardParam.
                    ProcessSearchableFileAlertsForTenant(TenantName);
                    log.InfoFormat("Completed processing searchable files for tenant {0}", TenantName);
                }
            }
            else
            {
                // Also reached when the config file exists but no tenant passes
                // IsFullTextSearchSupported, since getAllTenants then returns null.
                log.Error("No tenant found");
            }
        }

        /// <summary>
        /// Processes Searchable File alerts pending for a give tenant
        /// </summary>
        /// <param name="TenantName"></param>
        /// <returns></returns>
        private string ProcessSearchableFileAlertsForTenant(string TenantName)
        {
            string SearchableFileAlertsXML = null;
            string TextExtension = null;
            string strTextFromFile = null;
            string CompleteFilePath = null;
            // Collects error XML fragments for failed alerts; it is closed in finally and returned
            // only if ErrorInProcessing was set, otherwise the method returns null.
            StringBuilder sbErrorMsg = new StringBuilder(200);
            bool ErrorInProcessing = false;
            string Result = null;
            OMError e = null;

            try
            {
                // Authenticate User
                Result = DoImpersonateAdmin(TenantName);
                // SystemConnect failures already throw inside DoImpersonateAdmin; a non-empty
                // result here is the impersonation error from InitStandardParam. The throw jumps
                // to the outer catch, which appends Result and ends this tenant.
                if (!String.IsNullOrEmpty(Result))
                {
                    log.ErrorFormat("Error: {0}. Details: {1}", "DoImpersonateAdmin", Result);
                    throw new OMErrorOccurred("Error in Impersonating Admin.", Result);
                }

                // Get all alerts
                Result = GetSearchableFileAlerts(TenantName, out SearchableFileAlertsXML);
                // GetSearchableFileAlerts returns null or throws, so a search failure reaches the
                // outer catch rather than this early return.
                if (!String.IsNullOrEmpty(Result))
                {
                    log.ErrorFormat("Error: {0}. Details: {1}", "GetSearchableFileAlerts", Result);
                    return Result;
                }

                XmlDocument xmlDocSearchableFileAlerts = new XmlDocument();
                xmlDocSearchableFileAlerts.LoadXml(SearchableFileAlertsXML);
                // A response where this path matches nothing gives an empty list, so the loop does
                // nothing and the method returns null with an empty ERRORCOLLECTION.
                XmlNodeList nodeListAlerts = xmlDocSearchableFileAlerts.SelectNodes("SEARCHABLE_FILE_ALERTCOLLECTION/SEARCHABLE_FILE_ALERT");
                log.InfoFormat("Tenant {1} - Found {0} Searchable File Alerts", nodeListAlerts.Count, TenantName);

                // Loop through alerts, parse the file, and insert into attribute
                sbErrorMsg.Append("<ERRORCOLLECTION>");
                foreach (XmlNode
                    node in nodeListAlerts)
                {
                    // Each listed child must be present and the IDs numeric; a missing element or
                    // a Convert.ToInt64 failure happens outside the per-alert try blocks and ends
                    // the whole tenant through the outer catch.
                    string ObjectName = node.SelectSingleNode("OBJECTNAME").InnerText;
                    string ObjectType = node.SelectSingleNode("OBJECTTYPE").InnerText;
                    long ObjectId = Convert.ToInt64(node.SelectSingleNode("OBJECTID").InnerText);
                    long FileId = Convert.ToInt64(node.SelectSingleNode("FILEID").InnerText);
                    long SchemaId = Convert.ToInt64(node.SelectSingleNode("SCHEMAID").InnerText);
                    string FieldName = node.SelectSingleNode("FIELDNAME").InnerText;
                    string FileName = node.SelectSingleNode("FILENAME").InnerText;
                    string OnMediaServer = node.SelectSingleNode("ONMEDIASERVER").InnerText;
                    string MediaServerURL = node.SelectSingleNode("MEDIASERVERURL").InnerText;
                    
                    log.InfoFormat("Started processing file {0}", FileName);

                    // 1. Copy file to a local directory
                    try
                    {
                        // On any failure this call marks the alert PENDING and rethrows; the catch
                        // below then marks it ERROR, so that later call sets the final status.
                        Result = CopyFileToTemporaryLocation(TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, FieldName, FileName
                                                , OnMediaServer, MediaServerURL, out CompleteFilePath);

                        log.InfoFormat("File copied to {0}", CompleteFilePath);
                        if (!String.IsNullOrEmpty(Result))
                        {
                            log.ErrorFormat("Error: {0}. Details: {1}", "CopyFileToTemporaryLocation", Result);
                            log.ErrorFormat("Skipping file. Details: {0}{1}{2}{3}{4}{5}{6}", TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, CompleteFilePath);
                            sbErrorMsg.Append(Result);
                            ErrorInProcessing = true;
                            continue;
                        }
                    }
                    catch (Exception se)
                    {
                        log.ErrorFormat("Error: {0}. Details: {1}:{2}", "ProcessAlertsForTenant-CopyFileToTemporaryLocation", se.Message, se.StackTrace);
                        // If this MarkAlert call throws, the exception leaves the loop and ends
                        // the tenant through the outer catch.
                        Result = MarkAlert(TenantName, ObjectId, ObjectType, ObjectName, FileId, "ERROR");
                        if (!String.IsNullOrEmpty(Result))
                        {
                            log.ErrorFormat("Error: {0}. Details: {1}", "MarkAlert", Result);
                            log.ErrorFormat("Skipping file. Details: {0}{1}{2}{3}{4}{5}{6}", TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, CompleteFilePath);
                            sbErrorMsg.Append(Result);
                            ErrorInProcessing = true;
                        }
                        //Done processing this alert. Move on to the next one.
                        continue;
                    }
                    // 2. Get text processor for the file's extension and use it to extract text
                    TextExtension = CompleteFilePath.Substring(CompleteFilePath.LastIndexOf(".") + 1).ToUpper();
                    // The extension is the text after the last dot, uppercased:
                    // "C:\Temp\81\report.pdf" gives "PDF". A path without a dot gives LastIndexOf
                    // -1, start index 0, so the whole path becomes the key and no processor is
                    // found.
                    ITextProcessor TextProcessor = GetTextProcessor(TextExtension);
                    if (TextProcessor != null)
                    {
                        try
                        {
                            // A non-null OMError is how a processor reports failure without
                            // throwing; the extracted text is used only when it is null.
                            e = TextProcessor.ExtractText(CompleteFilePath, out strTextFromFile);
                            // This path marks the alert ERROR, so the next run's search does not
                            // return it again.
                            if (e != null)
                            {
                                Result = e.Serialize();
                                log.ErrorFormat("Error: {0}. Details: {1}", "ExtractText", Result);
                                log.ErrorFormat("Skipping file. Details: {0}{1}{2}{3}{4}{5}{6}", TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, CompleteFilePath);
                                sbErrorMsg.Append(Result);
                                ErrorInProcessing = true;
                                Result = MarkAlert(TenantName, ObjectId, ObjectType, ObjectName, FileId, "ERROR");
                                if (!String.IsNullOrEmpty(Result))
                                {
                                    log.ErrorFormat("Error: {0}. Details: {1}", "MarkAlert", Result);
                                    sbErrorMsg.Append(Result);
                                }
                                continue;
                            }
                            // 3. Clean up text
                            CleanText(ref strTextFromFile);
                        }
                        catch (Exception ae)
                        {
                            log.ErrorFormat("Error: {0}. Details: {1}:{2}", "ProcessAlertsForTenant", ae.Message, ae.StackTrace);
                            // Exceptions from ExtractText or CleanText set the alert to PENDING,
                            // whereas an OMError result sets ERROR; the temporary copy and its
                            // folder are removed before moving on.
                            Result = MarkAlert(TenantName, ObjectId, ObjectType, ObjectName, FileId, "PENDING");
                            if (!String.IsNullOrEmpty(Result))
                            {
                                log.ErrorFormat("Error: {0}. Details: {1}", "MarkAlert", Result);
                                log.ErrorFormat("Skipping file. Details: {0}{1}{2}{3}{4}{5}{6}", TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, CompleteFilePath);
                                sbErrorMsg.Append(Result);
                                ErrorInProcessing = true;
                            }                            
                            try
                            {
                                // A delete failure here is only logged, since the alert is being
                                // abandoned anyway.
                                DeleteFileFromTemporaryLocation(CompleteFilePath);
                            }
                            catch (Exception de)
                            {
                                log.ErrorFormat("Error: {0}. Details: {1}:{2}", "ProcessAlertsForTenant-DeleteFileFromTemporaryLocation", de.Message, de.StackTrace);
                            }
                            //Done processing this alert. Move on to the next one.
                            continue;
                        }
                        // 6. Insert into Searchable File Text facet
                        Result = InsertNewTextIntoFacet(TenantName, ObjectId, ObjectType, ObjectName, FileId, strTextFromFile);
                        // A non-empty Result is the error XML returned by OMInterface.Execute for
                        // the delete-and-create facet request.
                        if (!String.IsNullOrEmpty(Result))
                        {
                            log.ErrorFormat("Error: {0}. Details: {1}", "InsertNewTextIntoFacet", Result);
                            log.ErrorFormat("Skipping file. Details: {0}{1}{2}{3}{4}{5}{6}", TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, CompleteFilePath);
                            sbErrorMsg.Append(Result);
                            ErrorInProcessing = true;
                            continue;
                        }

                        // 7. Set status to SUCCESS of the alert
                        Result = MarkAlert(TenantName, ObjectId, ObjectType, ObjectName, FileId, "SUCCESS");
                        // SUCCESS is set only after the facet write has returned no error.
                        if (!String.IsNullOrEmpty(Result))
                        {
                            log.ErrorFormat("Error: {0}. Details: {1}", "MarkAlert", Result);
                            log.ErrorFormat("Skipping file. Details: {0}{1}{2}{3}{4}{5}{6}", TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, CompleteFilePath);
                            sbErrorMsg.Append(Result);
                            ErrorInProcessing = true;
                            continue;
                        }

                    }
                    else
                    {
                        // Without a processor the alert gets the NO TEXTPROCESSOR status and the
                        // file is still deleted below; the values in the ERROR fragment are
                        // concatenated with no separators.
                        log.ErrorFormat("Error: {0}. Details: Returned NULL for file {1}", "GetTextProcessor", CompleteFilePath);
                        ErrorInProcessing = true;
                        sbErrorMsg.AppendFormat("<ERROR>No text processor found for file. Details: {0}{1}{2}{3}{4}{5}{6}</ERROR>",
                                                TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, CompleteFilePath);

                        // 7. Set status to NO TEXTPROCESSOR of the alert
                        Result = MarkAlert(TenantName, ObjectId, ObjectType, ObjectName, FileId, "NO TEXTPROCESSOR");
                        if (!String.IsNullOrEmpty(Result))
                        {
                            log.ErrorFormat("Error: {0}. Details: {1}", "MarkAlert", Result);
                            log.ErrorFormat("Skipping file. Details: {0}{1}{2}{3}{4}{5}{6}", TenantName, ObjectId, ObjectType, ObjectName, FileId, SchemaId, CompleteFilePath);
                            sbErrorMsg.Append(Result);
                            ErrorInProcessing = true;
                            continue;
                        }

                    }
                    // 8. Delete file from local directory
                    log.InfoFormat("Deleting file {0}", CompleteFilePath);
                    try
                    {
                        // Removes the file and then its folder; if the folder still holds anything
                        // else, the non-recursive directory delete throws IOException, which is
                        // logged before the next alert.
                        DeleteFileFromTemporaryLocation(CompleteFilePath);
                    }
                    catch (Exception de)
                    {
                        log.ErrorFormat("Error: {0}. Details: {1}:{2}", "ProcessAlertsForTenant-DeleteFileFromTemporaryLocation", de.Message, de.StackTrace);
                        continue;
                    }
                    log.InfoFormat("Finished processing file {0}", FileName);
                }
            }
            catch (Exception e1)
            {
                // Reached by failures outside the per-alert try blocks, such as impersonation,
                // search, unparsable alert XML or a throwing MarkAlert; Result holds whatever the
                // last call returned, which may be null.
                log.ErrorFormat("Error: {0}. Details: {1}:{2}", "ProcessAlertsForTenant", e1.Message, e1.StackTrace);
                ErrorInProcessing = true;
                sbErrorMsg.Append(Result);
            }
            finally
            {
                // Appended in finally, so the text built here is always a closed ERRORCOLLECTION
                // element.
                sbErrorMsg.Append("</ERRORCOLLECTION>");
            }

            if (ErrorInProcessing)
            {
                return sbErrorMsg.ToString();
            }
            return null;
        }

        /// <summary>
        /// Marks the status of an alert with the newstatus
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="ObjectId"></param>
        /// <param name="ObjectType"></param>
        /// <param name="ObjectName"></param>
        /// <param name="FileId"></param>
        /// <param name="NewStatus"></param>
        /// <returns></returns>
        private string MarkAlert(string TenantName, long ObjectId, string ObjectType, string ObjectName, long FileId, string NewStatus)
        {
            // A single non-transactional UPDATEDATA on the SEARCHABLE_FILE_ALERT entity,
            // identified by FILEID, OBJECTID, OBJECTTYPE and OBJECTNAME, with the access control
            // check turned off.
            string inputTransXML = @"<InputXML>
                                  <Transaction>false</Transaction>
                                  <Operation>
                                    <OBJECTNAME>ENTITY</OBJECTNAME>
                                    <METHOD>UPDATEDATA</METHOD>
                                    <ACCESSCONTROLCHECKREQUIRED>FALSE</ACCESSCONTROLCHECKREQUIRED>
                                    <PARAM Name='InputXML'>
                                      <SEARCHABLE_FILE_ALERT>
                                        <FILEID>{0}</FILEID>
                                        <OBJECTID>{1}</OBJECTID>
                                        <OBJECTTYPE>{2}</OBJECTTYPE>
                                        <OBJECTNAME>{3}</OBJECTNAME>
                                        <STATUS>{4}</STATUS>
                                      </SEARCHABLE_FILE_ALERT >
                                    </PARAM>
                                  </Operation>
                                </InputXML>";
            // ObjectType and ObjectName come from alert data and are escaped with
            // SecurityElement.Escape; the IDs are numbers, and NewStatus is one of the fixed
            // strings this class passes: ERROR, PENDING, SUCCESS or NO TEXTPROCESSOR.
            string strInputTransXML = string.Format(inputTransXML, FileId, ObjectId,
                                                    System.Security.SecurityElement.Escape(ObjectType),
                                                    System.Security.SecurityElement.Escape(ObjectName), NewStatus);
            string result = null;

            OMInterface om = null;
            string errorXML = null; // To accept the error xml if something goes wrong during the service part.
            try
            {
                // A new OMInterface is built per call with the impersonated user and language;
                // Execute returns error XML or null, which becomes this method's result, and
                // exceptions propagate to the caller.
                om = new OMInterface(curUserID, curLanguage, TenantName);
                errorXML = om.Execute(ref strInputTransXML);
                if (errorXML != null)
                {
                    result = errorXML;
                } 
            }
            catch
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Remove unwanted characters from the text
        /// </summary>
        /// <param name="TextToBeCleaned"></param>
        private void CleanText(ref string TextToBeCleaned)
        {
            // Null input is left as null; the later string.Format then writes an empty FILETEXT.
            if (TextToBeCleaned == null)
                return;


            // Remove control characters
            StringBuilder sbCleanedText = new StringBuilder();
            for (int i = 0; i < TextToBeCleaned.Length; i++)
            {
                char c = TextToBeCleaned[i];
                if ((c < 253) && (c > 0x1f))
                {
                    if ((c == '\t') || (c == '\n') || (c == '\r'))
                    {
                        sbCleanedText.Append(' ');
                    }
                    else
                    {
                        sbCleanedText.Append(c);
                    }
                }
                else
                {
                    sbCleanedText.Append(' ');
                }
            }

            // Replace xml escape characters with their properly encoded values
            sbCleanedText.Replace("&", "&amp;");
            // The & replacement must run before these: if it ran last, the &lt; produced here
            // would become &amp;lt;. For example, "a<b & c" becomes "a&lt;b &amp; c", which
            // InsertNewTextIntoFacet then inserts into its XML as is.
            sbCleanedText.Replace("<", "&lt;");
            sbCleanedText.Replace(">", "&gt;");
            sbCleanedText.Replace("\"", "&quot;");
            sbCleanedText.Replace("'", "&apos;");

            TextToBeCleaned = sbCleanedText.ToString();

        }

        /// <summary>
        /// Deletes files from temporary location: the copy that GetFile made and the folder it made for it
        /// </summary>
        /// <param name="CompleteFilePath"></param>
        private void DeleteFileFromTemporaryLocation(string CompleteFilePath)
        {
            // File.Delete raises no exception when the file is already gone but its folder exists.
            File.Delete(CompleteFilePath);
            // The folder is deleted non-recursively, so it throws IOException unless the file was
            // its only entry; both callers catch and log this.
            Directory.Delete(Path.GetDirectoryName(CompleteFilePath));
        }

        /// <summary>
        /// Constructs input XML and invokes OMInterface to insert ObjectText attribute 
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="ObjectId"></param>
        /// <param name="ObjectType"></param>
        /// <param name="ObjectName"></param>
        /// <param name="FileId"></param>
        /// <param name="FileText"></param>
        /// <returns></returns>
        private string InsertNewTextIntoFacet(string TenantName, long ObjectId, string ObjectType, string ObjectName, long FileId, string FileText)
        {
            // Creating input XML string
            string inputTransXML = @"<InputXML>
                                  <Transaction>false</Transaction>
                                  <Operation>
                                    <OBJECTNAME>FACET</OBJECTNAME>
                                    <METHOD>DELETE</METHOD>
                                    <Param Name='FacetID'>{0}</Param>
		                            <Param Name='FacetTypeName'>SEARCHABLE_FILE_TEXT</Param>
                                  </Operation>

                                  <Operation>
                                    <OBJECTNAME>FACET</OBJECTNAME>
                                    <METHOD>CREATE</METHOD>
                                    <PARAM Name='InputXML'>
                                      <SEARCHABLE_FILE_TEXT>
                                        <FILEID>{0}</FILEID>
                                        <OBJECTID>{1}</OBJECTID>
                                        <OBJECTTYPE>{2}</OBJECTTYPE>
                                        <OBJECTNAME>{3}</OBJECTNAME>
                                        <FILETEXT>{4}</FILETEXT>
                                      </SEARCHABLE_FILE_TEXT >
                                    </PARAM>
                                  </Operation>
                                </InputXML>";
            // DELETE runs first with FacetID set to FileId, then CREATE writes the new
            // SEARCHABLE_FILE_TEXT for the same FILEID, so any facet with that ID is removed
            // before the new one is created. FileText goes in unescaped, relying on CleanText
            // having encoded it.
            string strInputTransXML = string.Format(inputTransXML, FileId, ObjectId,
                                                    System.Security.SecurityElement.Escape(ObjectType),
                                                    System.Security.SecurityElement.Escape(ObjectName), FileText);
            

            // Calling ExecuteXML
            string result = null;
            
            try
            {
                // Passes back the error XML from Execute unchanged, or null on success.
                result = MakeExecuteRequest(TenantName, ref strInputTransXML);
                if (result != null)
                {
                    return result;
                }
            }
            catch
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// This is an utility function which pools the dispatch class for providing the 
        /// execution interface.
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="InputXML"></param>
        /// <param name="OutputXML"></param>
        /// <returns></returns>
        private string MakeSearchRequest(string TenantName, string InputXML, out string OutputXML)
        {
            OMInterface om = null;
            string t_result = null;
            // C# requires an out parameter to be assigned before any return, so it starts as null.
            OutputXML = null;

            try
            {
                om = new OMInterface(curUserID, curLanguage, TenantName);
                // GetHierarchialData runs the search XML and fills OutputXML through ref; a
                // non-null return is error XML.
                t_result = om.GetHierarchialData(InputXML, ref OutputXML);
                if (t_result != null)
                {
                    return t_result;
                }
            }
            catch
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// This is an utility function which pools the dispatch class for providing the 
        /// execution interface.
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="CommandXML"></param>
        /// <returns></returns>
        private string MakeExecuteRequest(string TenantName, ref string CommandXML)
        {
            OMInterface om = null;
            string t_result = null;

            try
            {
                // A fresh OMInterface per request with the current session user and language;
                // CommandXML is handed to Execute by ref.
                om = new OMInterface(curUserID, curLanguage, TenantName);
                t_result = om.Execute(ref CommandXML);
                if (t_result != null)
                {
                    return t_result;
                }
            }
            catch
            {
                throw;
            }
            return null;
        }

     
        /// <summary>
        /// Connects as the system user and impersonates the tenant's administrator
        /// </summary>
        /// <param name="TenantName"></param>
        /// <returns></returns>
        private string DoImpersonateAdmin(string TenantName)
        {
            ImpersonateAdmin impAdmin = null;
            string t_SysConnUsername = null;
            string t_SysConnPassword = null;

            StringBuilder sb = new StringBuilder();

            string t_result = null;

            // Both values pass through ALCommon.Encrypt before SystemConnect and match the strings
            // declared as constants in ImpersonateAdmin.
            t_SysConnUsername = ALCommon.Encrypt("SYSTEM_USER_NAME_PLACEHOLDER");
            t_SysConnPassword = ALCommon.Encrypt("SYSTEM_USER_PASSWORD_PLACEHOLDER");

            // SystemConnect writes the token into the ImpersonationToken field; a non-null result
            // is error text and is thrown, which the tenant loop's outer catch records.
            t_result = Infrastructure.SystemConnect(t_SysConnUsername, t_SysConnPassword, ref ImpersonationToken);
            if (t_result != null)
            {
                throw new OMErrorOccurred("Error in System Connect.",t_result);
            }

            impAdmin = new ImpersonateAdmin(TenantName, ImpersonationToken);
            // InitStandardParam updates the three session fields in place and returns null on
            // success or error text, which the caller treats as fatal for the tenant.
            t_result = impAdmin.InitStandardParam(ref curLanguage, ref curSessionID, ref curUserID);
            impAdmin = null;
            return t_result;
        }

        
        /// <summary>
        /// Copies the file from media location to a temporary directory
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="ObjectId"></param>
        /// <param name="ObjectType"></param>
        /// <param name="ObjectName"></param>
        /// <param name="FileId"></param>
        /// <param name="SchemaId"></param>
        /// <param name="FieldName"></param>
        /// <param name="FileName"></param>
        /// <param name="OnMediaServer"></param>
        /// <param name="MediaServerURL"></param>
        /// <param name="CompleteFilePath"></param>
        /// <returns></returns>
        private string CopyFileToTemporaryLocation(string TenantName, long ObjectId, string ObjectType, string ObjectName, long FileId
                                                    , long SchemaId, string FieldName, string FileName
                                                    , string OnMediaServer, string MediaServerURL, out string CompleteFilePath)
        {            
            StringBuilder sbFileXML = new StringBuilder();
            string strRetVal = null;
            try
            {
                // Builds the FILESYSTEM/FILE request that GetFile fills in, with FileRequired set
                // to Yes.
                sbFileXML.AppendFormat("<FILESYSTEM ObjectID=\"{0}\">", ObjectId);
                sbFileXML.Append(@"<FILE FileRequired=""Yes"">");
                sbFileXML.AppendFormat("<FIELDNAME>{0}</FIELDNAME>", FieldName);
                /*1. Welbeza to have been doing SPECIAL CHAR VALIDATION on File ATTRIBUTE related OPERATIONS
                         Ex: Hitting API issue if file name got special characters */
                //so to overcome that, the file name is trimmed and its special characters replaced
                /*2:  Need to do this TrimAndSpecialCharReplace only if we dont need Special Char Support in FileName.
                      otherwise we need to comment the below line or contact Welbeza team*/
                if ((FileName != null) && (FileName != ""))
                {
        
                    // 1: Remove special char support
                    FileName = ALCommon.TrimAndReplaceSpecialChars(FileName);
                }
                sbFileXML.AppendFormat("<NAME>{0}</NAME>", FileName);
                sbFileXML.AppendFormat("<OBJECTID>{0}</OBJECTID>", ObjectId);
                sbFileXML.AppendFormat("<SCHEMAID>{0}</SCHEMAID>", SchemaId);
                sbFileXML.AppendFormat("<ONMEDIASERVER>{0}</ONMEDIASERVER>", OnMediaServer);
                sbFileXML.AppendFormat("<MEDIASERVERURL>{0}</MEDIASERVERURL>", MediaServerURL);
                sbFileXML.Append("</FILE>");
                sbFileXML.Append("</FILESYSTEM>");

                string strGetFileXML = sbFileXML.ToString();              
                // ALFile is created per call with the impersonated user and language for this
                // tenant.
                ALFile alFile = new ALFile(curUserID, curLanguage, TenantName);
                // GetFile takes the request by ref and hands it back with the file details added;
                // PATH is later read from this returned text. Non-empty error output marks the
                // alert PENDING and throws, and the catch below marks it PENDING again before
                // rethrowing.
                strRetVal = alFile.GetFile(ref strGetFileXML);
                if (!String.IsNullOrEmpty(strRetVal))
                {
                    MarkAlert(TenantName, ObjectId, ObjectType, ObjectName, FileId, "PENDING");
                    throw new OMErrorOccurred("Error in GetFile operation", strRetVal);
                }

                // if the files are on MediaServer, copy the files from MediaServer to local drive after completing the GetFile operation
                if (Convert.ToBoolean(OnMediaServer))
                {
                    // Reached only when the alert's ONMEDIASERVER text converts to true;
                    // Convert.ToBoolean throws FormatException for text other than True or False,
                    // which ends in the catch below.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(strGetFileXML);
                    XmlNode nodeFile = xmlDoc.SelectSingleNode("FILESYSTEM/FILE");

                    Welbeza.Services.Engines.DirectoryEngine.MediaServerOperations MediaServer=null;

                    // The pull also needs the ONMEDIASERVER element in GetFile's returned XML to
                    // be true, and is skipped when DeploymentMode is LOADBALANCE in any case; a
                    // null DeploymentMode counts as not LOADBALANCE.
                    if (nodeFile.SelectSingleNode("ONMEDIASERVER") != null
                        && bool.Parse(nodeFile.SelectSingleNode("ONMEDIASERVER").InnerText) == true
                        && (DeploymentMode == null || DeploymentMode.ToUpper() != "LOADBALANCE"))
                          {
                                    MediaServer = new Welbeza.Services.Engines.DirectoryEngine.MediaServerOperations(curUserID, curLanguage, TenantName);
                                    // nodeFile is passed by ref, while the path below comes from a
                                    // fresh parse of strGetFileXML, not from this node.
                                    MediaServer.PullFileFromMediaServer(ref nodeFile);
                          }
                }

                //Extract Path from String
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(strGetFileXML);
                XmlNode pathNode = null;
                // A missing PATH element throws with the whole returned XML as ErrorXML.
                pathNode = doc.SelectSingleNode("FILESYSTEM/FILE/PATH");
                if (pathNode != null)
                {
                    CompleteFilePath = pathNode.InnerText;
                    return null;
                }
                else
                {
                    throw new OMErrorOccurred("Full File path could not be found", strGetFileXML);
                }
            } 
            catch 
            {
                // Every failure above, including the OMErrorOccurred thrown there, marks the alert
                // PENDING; if MarkAlert throws here, its exception replaces the original one.
                MarkAlert(TenantName, ObjectId, ObjectType, ObjectName, FileId, "PENDING");
                throw;
            }
        }

        /// <summary>
        /// Executes the Searchable File Alert search that returns completely populated attribute list
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="SearchableFileAlertsXML"></param>
        /// <returns></returns>
        private string GetSearchableFileAlerts(string TenantName, out string SearchableFileAlertsXML)
        {
            StringBuilder SearchableFileAlertsXMLBuilder = new StringBuilder();
            int FileCountInt;
            try
            {
                // A missing FileCountToProcess key gives Convert.ToInt32(null), which is 0, so no
                // limit is sent; only text that fails to parse, such as "abc", falls back to 50.
                FileCountInt = Convert.ToInt32(ConfigurationManager.AppSettings["FileCountToProcess"]);
            }
            catch
            {
                FileCountInt = 50;
            }

            //query the Alert needed to Extract its files and search for text
            SearchableFileAlertsXMLBuilder.Append("<SEARCH>");
            SearchableFileAlertsXMLBuilder.AppendFormat("<SESSIONINFO SessionID='{0}' UserID='{1}' TenantName='{2}' Language='{3}' />",
                                                        curSessionID, curUserID, TenantName, curLanguage);
                 
                                                                            //1. TargetObjectName == SEARCHABLE_FILE_ALERT Object
            SearchableFileAlertsXMLBuilder.Append("<TARGETOBJECT>SEARCHABLE_FILE_ALERT</TARGETOBJECT>");
                                                                            //2. TargetObjectType == ENTITY
            SearchableFileAlertsXMLBuilder.Append("<TARGETOBJECTTYPE>ENTITY</TARGETOBJECTTYPE>");
                                                                            //3. No Reference required
            SearchableFileAlertsXMLBuilder.Append("<AUTHORIZATIONREQUIRED>FALSE</AUTHORIZATIONREQUIRED>");
            // Zero or a negative count leaves MAXRESULTSIZE out of the search.
            if (FileCountInt > 0)
                SearchableFileAlertsXMLBuilder.AppendFormat("<MAXRESULTSIZE>{0}</MAXRESULTSIZE>", FileCountInt);   // Return only the specified number of matches
            

            // search criterion
            // New Status Alerts
            SearchableFileAlertsXMLBuilder.Append("<TARGETENTITY><FILTERLIST><FILTER><EXPRESSION>STATUS</EXPRESSION>");
            SearchableFileAlertsXMLBuilder.Append("<FILTERID>1</FILTERID>");
            SearchableFileAlertsXMLBuilder.Append("<OPERATOR>EQUALTO</OPERATOR>");
            // Only alerts whose STATUS is NEW are requested, with ISCASESENSITIVE set to False, so
            // an alert that MarkAlert has set to any other status is not fetched again by this
            // search.
            SearchableFileAlertsXMLBuilder.Append("<EXPRESSIONVALUE>NEW</EXPRESSIONVALUE>");
            SearchableFileAlertsXMLBuilder.Append("<ISCASESENSITIVE>False</ISCASESENSITIVE>");
            SearchableFileAlertsXMLBuilder.Append("</FILTER></FILTERLIST>");          
            SearchableFileAlertsXMLBuilder.Append("</TARGETENTITY></SEARCH>");
 
            string errorxml = null;
            try
            {
                // Runs with the session fields set by DoImpersonateAdmin, so impersonation must
                // come before this call.
                errorxml = MakeSearchRequest(TenantName, SearchableFileAlertsXMLBuilder.ToString(), out SearchableFileAlertsXML);
            }
            catch
            {
                throw;
            }

            // A search error is thrown rather than returned, so this method returns null whenever
            // it returns normally.
            if (errorxml != null)
            {
                throw new OMErrorOccurred("Error in getting NEW Searchable File Alerts.", errorxml);
            }

            return null;
        }
            
        /// <summary>
        /// Returns an array of tenants for which searchable file catalogging is enaled
        /// </summary>
        /// <returns></returns>
        private string getAllTenants()
        {
            string TenantListFullTextSearch = null;
 
            try
            {
                log.Info("Trying to access " + WelbezaConfigXMLPath);
            // A missing config file throws instead of returning null, so the run fails rather than
            // logging No tenant found.
            if (File.Exists(WelbezaConfigXMLPath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(WelbezaConfigXMLPath);
                // Every Tenant element anywhere in the document is considered; GetAttribute
                // returns an empty string when Name is absent.
                XmlNodeList allNodes = xmlDoc.SelectNodes("//Tenant");
                foreach (XmlNode
                    tenant in allNodes)
                {
                    string TenantName = ((XmlElement)tenant).GetAttribute("Name");
                    // One web-service call per tenant decides whether it is included.
                    bool isTenantEnabled = IsFullTextSearchSupported(TenantName);
                                        
                    if (isTenantEnabled)
                    {
                        
                        // Concatenating onto the initial null gives "A," for the first tenant and
                        // "A,B," after the second; the caller relies on this trailing comma.
                        TenantListFullTextSearch = TenantListFullTextSearch + TenantName + ",";
                    }
                }              
                // DeploymentMode is refreshed each time tenants are listed, which happens before
                // any file is copied in that run.
                XmlNode DeploymentModeSettingNode = xmlDoc.SelectSingleNode("//Settings/add[@name = 'DeploymentMode']");
                if (DeploymentModeSettingNode != null)
                {
                    // A matching node without a value attribute makes Attributes["value"] null,
                    // and reading Value throws.
                    DeploymentMode = DeploymentModeSettingNode.Attributes["value"].Value;
                }
            }
            else
            {
                // This resolves to PelneVan.FileNotFoundException. A type in the enclosing
                // namespace takes precedence over the one imported from System.IO.
                throw new FileNotFoundException();
            }
            // Null when no tenant qualifies.
            return TenantListFullTextSearch;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns false only when the tenant's DATABASETYPE setting, uppercased, equals the one
        /// excluded type; every other value returns true.
        /// </summary>
        private bool IsFullTextSearchSupported(string tName)
        {   
            string DatabaseType=null;
                 
            Welbeza.WebServices.ALInfrastructureWS.InfrastructureService InfraWS = new Welbeza.WebServices.ALInfrastructureWS.InfrastructureService();            
            // GetTenantSetting fills DatabaseType through ref; if it stays null, ToUpper throws
            // NullReferenceException, which propagates out of getAllTenants.
            InfraWS.GetTenantSetting(tName, "CONFIGURATION/DATABASE/DATABASETYPE", ref DatabaseType);            

            if(DatabaseType.ToUpper() == "TERADATA")
            {
               return false;
            }

            return true;
        }
    }


    /// <summary>
    /// Exception carrying an error message together with the error XML returned by an operation.
    /// </summary>
    public class OMErrorOccurred : Exception
    {
        /// <summary>
        /// configMessage is the short description and ErrorXML the error text from the failing
        /// call. The base Exception gets no message, so Message holds the framework default while
        /// ToString returns configMessage.
        /// </summary>
        public string configMessage;
        public string ErrorXML;

        public OMErrorOccurred(string temp, string tErrorXML)
        {
            configMessage = temp;
            ErrorXML = tErrorXML;            
        }

        public override string ToString()
        {
            return configMessage;
        }
    }

    /// <summary>
    /// Pairs the assembly file name without .dll and the simple class name for one extension;
    /// GetTextProcessor combines them into a path and a type lookup.
    /// </summary>
    internal struct AssemblyClassNames
    {
        public string AssemblyName, ClassName;

        public AssemblyClassNames(string pAssemblyName, string pClassName)
        {
            AssemblyName = pAssemblyName;
            ClassName = pClassName;
        }
    }


    /// <summary>
    /// Built without a message; ToString returns fixed text.
    /// </summary>
    internal class FileNotFoundException : Exception
    {	
        public override string ToString()
        {
            return "File does not exist.";
        }		
    }

    /// <summary>
    /// Impersonates the tenant's Admin user with the system connect token and reports the resulting
    /// session, user ID and language.
    /// </summary>
    internal class ImpersonateAdmin
    {
        //internal variables.
        public const ulong SystemUserID = 111111122211111;
        public const string SystemUserName = "SYSTEM_USER_NAME_PLACEHOLDER";
        public const string SystemUserPwd = "SYSTEM_USER_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Caller identity passed to Infrastructure.ImpersonateUser by both methods.
        /// </summary>
        const string str_CallerIdentity = "PELNEVAN";

        /// <summary>
        /// Filled only by InitALServiceHeader; InitStandardParam works on the caller's ref
        /// parameters instead.
        /// </summary>
        ulong SessionID;
        ulong UserID;
        string TenantName;
        string ImpersonationToken;


        /// <summary>
        /// The InitALServiceHeader parameter of the same name shadows this field, so that method
        /// writes to the caller's header and leaves this field unset.
        /// </summary>
        public ALServiceHeader RequestHeader;

        public ImpersonateAdmin(string tTenantName, string tImpersonationToken)
        {
            TenantName = tTenantName;
            ImpersonationToken = tImpersonationToken;
        }


        /// <summary>
        /// It gets the ALServiceHeader based on the given info.
        /// </summary>
        /// <param name="RequestHeader"></param>
        /// <returns></returns>
        public string InitALServiceHeader(ref ALServiceHeader RequestHeader)
        {
            //Establish connection to tenant and get possible info about user
            try
            {
                string t_UserInfoXML = null;
                //borrowed Temporarily from Infrastructure
                string tResult = Infrastructure.ImpersonateUser("Admin", TenantName, ImpersonationToken, str_CallerIdentity, ref SessionID, ref t_UserInfoXML);
                if (tResult == null && t_UserInfoXML != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(t_UserInfoXML);
                    UserID = Convert.ToUInt64(doc.SelectSingleNode("//USERID").InnerText);

                    // The header gets the session, user and tenant plus the fixed language
                    // English.
                    RequestHeader.SessionID = SessionID;
                    RequestHeader.UserID = UserID;
                    RequestHeader.TenantName = TenantName;
                    RequestHeader.Language = "English";

                    return null;
                }
                // A null result together with null user info also lands here and returns null,
                // leaving the header untouched.
                return tResult;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string InitStandardParam(ref string tLanguage, ref ulong tSessionID, ref ulong tUserID)
        {
            try
            {
                bool IsSessionValid = false;
                // A zero session ID, as on the first call, skips the check, so IsSessionValid
                // stays false and a new impersonation follows; otherwise the current session is
                // checked against this object's TenantName.
                if (tSessionID != 0)
                {
                    Infrastructure.IsSessionValid(tUserID, tSessionID, tLanguage, TenantName, ref IsSessionValid);
                }
                if (!IsSessionValid)
                {
                    //borrowed Temporarily from Infrastructure
                    string tUserInfoXML = null;
                    // tSessionID is overwritten through ref with the new session, then tUserID is
                    // parsed from the first USERID element and tLanguage set to English.
                    string tResult = Infrastructure.ImpersonateUser("Admin", TenantName, ImpersonationToken, str_CallerIdentity, ref tSessionID, ref tUserInfoXML);
                    if ((tResult == null) && (tUserInfoXML != null))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(tUserInfoXML);
                        tUserID = Convert.ToUInt64(doc.SelectSingleNode("//USERID").InnerText);
                        tLanguage = "English";
                        return null;
                    }
                    // If ImpersonateUser returns null with no user info, this also returns null,
                    // and only tSessionID may have changed.
                    return tResult;
                }
                else
                {
                    // A session that is still valid is reused without a new impersonation.
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
