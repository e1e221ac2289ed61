/*
 * Moves files and conversion jobs between this machine and a remote ALMTOMService SOAP endpoint.
 * When the work runs on one machine, it uses the local file system instead. Uploads read a local
 * file in ChunkSize pieces and send each piece with its byte offset through AppendChunk or
 * MoveJob. Downloads ask GetFileSize first, then pull DownloadChunk pieces until that many bytes
 * are written. The file-list methods take an XML list by ref, write the new paths into it and
 * return null on success or an error string. ChunkSize, NumRetries, LocalSaveFolder, the download
 * name, MultiMachine and the service URL live on the instance, so each call sees what earlier
 * calls left there.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.XPath;
using System.Net.NetworkInformation;
using System.Text;
using System.Configuration;
using System.Messaging;
using Welbeza.WebServices.ALMTOMWS;
using System.Runtime.InteropServices;

namespace Welbeza
{
    /// <summary>
    /// Client side wrapper around the MTOM file transfer web service. If more capabilities are needed. Edit the<br/>
    /// Service Reference ALMTOMWS.ALMTOMService.
    /// </summary>
    public class MTOMFileTransfer : FileTransferBase
    {
        /// <summary>
        /// Counts failed download chunks in GetFile, SubmitJobToFileConverter and GetPreviewFile,
        /// and is compared with MaxRetries. Nothing in this class resets it, so failures add up
        /// over the life of the instance.
        /// </summary>
        protected int NumRetries;

        /// <summary>
        /// A specific MTOM chunk size, preferrably set to max memory available (but I hope we'll never hit file size
        /// greater than 10MB.
        /// </summary>
        public int ChunkSize = 1048576;      // Max chunk size for file upload in multiple of 1024, e.g. 512KB

        /// <summary>
        /// The storage destination, whether this a file or JobFolder.
        /// </summary>
        protected string LocalFileName;

        /// <summary>
        /// Path of the file currently being uploaded or downloaded. SaveFile, MoveJob and GetFile
        /// set it per file, and in GetFile it ends up as the NEWPATH written back into the list.
        /// </summary>
        public string LocalFilePath;

        /// <summary>
        /// A maximum amount of upload retries, could be deadlock or a just a bad ethernet cable.
        /// </summary>
        public int MaxRetries = 50;            // Max number of retries for file upload

        /// <summary>
        /// How often to look, two seconds apart, for the file converter's output before the job is given up.
        /// </summary>
        public int MaxPolls = 1800;            // An hour


        /// <summary>
        /// Backing field for GetFilePath. GetFile and GetPreviewFile fall back to it as the save
        /// folder while LocalSaveFolder is still null or empty.
        /// </summary>
        public string m_GetFilePath;
        /// <summary>
        /// Backing field for DownloadFileName. When it is empty, GetFile and GetPreviewFile choose
        /// a name for each file. Both clear it to "" after each file, so a name set before a call
        /// applies only to the first file of the list.
        /// </summary>
        public string m_DownloadFileName;
        /// <summary>
        /// Folder that downloads go to when a FILE carries no DESTINATIONPATH.
        /// SubmitJobToFileConverter sets it from its destination path, and GetFile writes it into
        /// DESTINATIONPATH on success.
        /// </summary>
        public string LocalSaveFolder;
        /// <summary>
        /// When true, SaveFile and GetFile go through the web service at GetWebServiceURL instead
        /// of the local file system. SaveFileToMediaServer sets it to true and leaves it set.
        /// </summary>
        public bool m_MultiMachine;
        /// <summary>
        /// Chooses, in the local branch of GetFile, between copying the source (which keeps it) and
        /// moving it.
        /// </summary>
        private bool m_MaintainCopyOnWSMachine;

        /// <summary>
        /// Service name that ALCommon.GetWebServiceURL resolves when no explicit URL is set. The
        /// constructor defaults it to "ALMTOMWS".
        /// </summary>
        private string m_FileTransferServiceName;
        /// <summary>
        /// Explicit endpoint. When it is non-empty, GetWebServiceURL returns it and ignores the
        /// service name.
        /// </summary>
        private string m_FileTransferServiceURL;


        #region Constructor

        /// <summary>
        /// Only the service name is set here. The URL stays null, so GetWebServiceURL resolves the
        /// name until FileTransferServiceURL is assigned.
        /// </summary>
        public MTOMFileTransfer(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
            m_FileTransferServiceName = "ALMTOMWS";
        }

        #endregion

        #region Properties


        public override string GetFilePath
        {
            get
            {
                return m_GetFilePath;
            }
            set
            {
                m_GetFilePath = value;
            }
        }
        public override string DownloadFileName
        {
            get
            {
                return m_DownloadFileName;
            }
            set
            {
                m_DownloadFileName = value;
            }
        }

        public override bool MultiMachine
        {
            get
            {
                return m_MultiMachine;
            }
            set
            {
                m_MultiMachine = value;
            }
        }

        public override bool MaintainCopyOnWSMachine
        {
            get
            {
                return m_MaintainCopyOnWSMachine;
            }
            set
            {
                m_MaintainCopyOnWSMachine = value;
            }
        }

        public override string FileTransferServiceName
        {
            get
            {
                return m_FileTransferServiceName;
            }
            set
            {
                m_FileTransferServiceName = value;
            }
        }

        public override string FileTransferServiceURL
        {
            get
            {
                return m_FileTransferServiceURL;
            }
            set
            {
                m_FileTransferServiceURL = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Stores every FILE of a FILECOLLECTION list, each with PATH, NAME and an optional
        /// DESTINATIONPATH, by uploading it in MultiMachine mode or copying it locally otherwise.
        /// On full success it writes PATH, NEWPATH and FILESOURCEPATH into each FILE, replaces
        /// FileListXML and returns null. If any source was missing, it returns the collected
        /// ERRORCOLLECTION and leaves FileListXML unchanged. An exception returns an
        /// ERRORCOLLECTION holding one message.
        /// </summary>
        public override string SaveFile(ref string FileListXML)
        {
            ALMTOMService objMTOM = null;
            string strError = null;
            XmlDocument docFileList = null;
            XmlDocument docErrorDescription = null;
            XmlNodeList oNodeList = null;
            XmlNode oNode = null;
            string destinationFolder = null;
            string saveFile = null;
            // Set on the first missing file. It guards the lazy creation of the error collection
            // and selects the error return at the end.
            bool errorOccurred = false;
            XmlNode errorNode = null;
            XmlNode fileNode = null;
            XmlNode lNode = null;
            XmlNode elementToEdit = null;
            FileResponse objDownload = null;

            XmlDocument xmlDocOutput = null;
            XmlNode childNode = null;

            string newFilePath = "";
            bool fileTransferSuccess = false;

            try
            {
                docFileList = new XmlDocument();
                docFileList.LoadXml(FileListXML);

                // Retrieve the list of file nodes.
                oNodeList = docFileList.SelectNodes("FILECOLLECTION/FILE");

                // For all file nodes, retrieve the source file path using XPath.
                foreach (XmlNode tempNode in oNodeList)
                {
                    // A FILE without PATH or NAME makes SelectSingleNode return null, so the
                    // InnerText access throws and the outer catch ends the whole call.
                    lNode = tempNode.SelectSingleNode("PATH");
                    saveFile = lNode.InnerText;

                    //READING DESTINATION PATH
                    if (tempNode.SelectSingleNode("DESTINATIONPATH") != null)
                    {
                        destinationFolder = tempNode.SelectSingleNode("DESTINATIONPATH").InnerText;
                    }
                    else
                    {
                        destinationFolder = null;
                    }

                    lNode = tempNode.SelectSingleNode("NAME");
                    string localFileName = lNode.InnerText;

                    // A missing source does not stop the loop: it adds an ERROR entry and the
                    // remaining files are still processed. The call then returns the errors
                    // instead of the updated list.
                    if (!File.Exists(saveFile))
                    {
                        // The error document and its ERRORCOLLECTION root are created on the first
                        // failure and reused for later ones. The root is never appended to the
                        // document; its OuterXml is what gets returned.
                        if (!errorOccurred)
                        {
                            docErrorDescription = new XmlDocument();
                            errorNode = docErrorDescription.CreateElement("ERRORCOLLECTION");
                            errorOccurred = true;
                        }
                        XmlNode errorCollectionSubNode = docErrorDescription.CreateElement("ERROR");
                        errorNode.AppendChild(errorCollectionSubNode);
                        lNode = docErrorDescription.CreateElement("FILENAME");
                        lNode.InnerText = saveFile;
                        errorCollectionSubNode.AppendChild(lNode);

                        lNode = docErrorDescription.CreateElement("MESSAGE");
                        lNode.InnerText = "File Not Present";
                        errorCollectionSubNode.AppendChild(lNode);

                        // The timestamp parts are appended as children of the MESSAGE element. The
                        // message therefore reads as its text followed by DAY, MONTH, YEAR, HOUR,
                        // MINUTE and SECONDS elements in local time.
                        fileNode = docErrorDescription.CreateElement("DAY");
                        fileNode.InnerText = DateTime.Now.Day.ToString();
                        lNode.AppendChild(fileNode);
                        fileNode = null;

                        fileNode = docErrorDescription.CreateElement("MONTH");
                        fileNode.InnerText = DateTime.Now.Month.ToString();
                        lNode.AppendChild(fileNode);
                        fileNode = null;

                        fileNode = docErrorDescription.CreateElement("YEAR");
                        fileNode.InnerText = DateTime.Now.Year.ToString();
                        lNode.AppendChild(fileNode);
                        fileNode = null;

                        fileNode = docErrorDescription.CreateElement("HOUR");
                        fileNode.InnerText = DateTime.Now.Hour.ToString();
                        lNode.AppendChild(fileNode);
                        fileNode = null;

                        fileNode = docErrorDescription.CreateElement("MINUTE");
                        fileNode.InnerText = DateTime.Now.Minute.ToString();
                        lNode.AppendChild(fileNode);
                        fileNode = null;

                        fileNode = docErrorDescription.CreateElement("SECONDS");
                        fileNode.InnerText = DateTime.Now.Second.ToString();
                        lNode.AppendChild(fileNode);
                        fileNode = null;

                        errorCollectionSubNode.AppendChild(lNode);
                    }
                    else
                    {
                        fileTransferSuccess = false;

                        // MultiMachine picks the transfer: an upload through the service, or the
                        // local file used where it already lies.
                        if (MultiMachine)
                        {
                            // A fresh proxy is made for each file. Its Url is assigned even when
                            // empty, but the empty case returns before any service call is made.
                            objMTOM = new ALMTOMService();
                            objDownload = new FileResponse();
                            newFilePath = GetWebServiceURL();
                            objMTOM.Url = newFilePath;

                            // Sanity check to make sure we have a web service accessible remotely
                            if (!String.IsNullOrEmpty(newFilePath))
                            {
                                objDownload.FILENAME = localFileName;
                                LocalFilePath = saveFile;
                                LocalFileName = System.IO.Path.GetFileName(LocalFilePath);
                                long totalUploadedBytes = 0;
                                // The ChunkSize app setting is in kilobytes: "512" gives 512 *
                                // 1024 = 524288 bytes, and an absent or empty value falls back to
                                // 1048576. A non-numeric value makes int.Parse throw, which the
                                // outer catch turns into an error collection.
                                if (ConfigurationManager.AppSettings["ChunkSize"] != null && ConfigurationManager.AppSettings["ChunkSize"].ToString()!="")
                                {
                                    ChunkSize=int.Parse(ConfigurationManager.AppSettings["ChunkSize"].ToString())*1024;
                                }
                                else
                                {
                                    ChunkSize = 1048576;
                                }

                                // The buffer is reused for every chunk, and each AppendChunk call
                                // passes the number of bytes actually read. For example, a file of
                                // 2621440 bytes with 1048576-byte chunks sends 1048576, 1048576
                                // and 524288 bytes at offsets 0, 1048576 and 2097152.
                                byte[] chunk = new byte[ChunkSize];

                                if (!File.Exists(LocalFilePath))
                                {
                                    throw new Exception(string.Format("Could not find file {0}", LocalFilePath));
                                }

                                using (var fileStream = new FileStream(LocalFilePath, FileMode.Open, FileAccess.Read))
                                {
                                    var chunkSize = fileStream.Read(chunk, 0, ChunkSize);
                                    // newFilePath starts as the requested destination, or empty,
                                    // and is passed by ref to every AppendChunk. Whatever path the
                                    // service leaves in it after the last chunk becomes the file's
                                    // PATH and NEWPATH.
                                    if (String.IsNullOrEmpty(destinationFolder))
                                        newFilePath = "";
                                    else
                                        newFilePath = destinationFolder;

                                    while (chunkSize > 0)
                                    {
                                        try
                                        {
                                            // totalUploadedBytes tells the service where each
                                            // piece goes. There is no retry: the first failing
                                            // chunk closes the stream, and the wrapped exception
                                            // leaves through the outer catch as error XML.
                                            objMTOM.AppendChunk(LocalFileName, chunk, totalUploadedBytes, chunkSize, ref newFilePath);
                                            totalUploadedBytes += chunkSize;
                                        }
                                        catch (Exception e)
                                        {
                                            fileStream.Close();
                                            throw new Exception(string.Format("Error occurred during upload, too many retries. \n{0}", e.ToString()));
                                        }

                                        // Read returns 0 at end of file, which ends the loop. An
                                        // empty file therefore sends no chunk at all but still
                                        // counts as transferred.
                                        chunkSize = fileStream.Read(chunk, 0, ChunkSize);
                                    }
                                    fileTransferSuccess = true;
                                    fileStream.Close();
                                }
                            }
                            else
                            {
                                // With no resolvable service URL the method returns an empty
                                // string, which is neither null nor error XML. FileListXML is left
                                // as passed.
                                return "";
                            }
                        }
                        else
                        {
                            // Without MultiMachine no transfer happens. The file's current PATH
                            // becomes its new path unless a destination is given.
                            fileTransferSuccess = true;

                            newFilePath = tempNode.SelectSingleNode("PATH").InnerText;

                            //NOTE: When "savefile" CALL HAS CALLED even if we pass destination folder we are saving the asset to source file.
                            //SO WE COPY THE BASE FILE TO DESTINATION FOLDER.
                            if (!string.IsNullOrEmpty(destinationFolder))
                            {
                                // The copy only happens when the destination has a backslash after
                                // its first character. D:\out\a.pdf creates D:\out if needed and
                                // copies there, while a bare a.pdf leaves the source path as the
                                // result.
                                if (destinationFolder.LastIndexOf("\\") > 0)
                                {
                                    //IF DIRECTORY DONOT EXIST THEN CREATE DIRECTORY.
                                    string dir = destinationFolder.Substring(0, destinationFolder.LastIndexOf("\\"));

                                    if (!Directory.Exists(dir))
                                    {
                                        Directory.CreateDirectory(dir);
                                    }

                                    // File.Copy without overwrite throws when the destination file
                                    // already exists, which ends the whole call with an error
                                    // collection.
                                    File.Copy(newFilePath, destinationFolder);
                                    newFilePath = destinationFolder;
                                }
                            }
                        }

                        // PATH, NEWPATH and FILESOURCEPATH are created when absent and overwritten
                        // when present. PATH and NEWPATH both end up holding the stored location,
                        // and FILESOURCEPATH keeps the source path that was read.
                        if (fileTransferSuccess)
                        {
                            elementToEdit = tempNode.SelectSingleNode("PATH");
                            if (elementToEdit == null)
                            {
                                elementToEdit = tempNode.OwnerDocument.CreateElement("PATH");
                                // Append the child node to parent.
                                tempNode.AppendChild(elementToEdit);
                            }
                            elementToEdit.InnerText = newFilePath;

                            elementToEdit = tempNode.SelectSingleNode("NEWPATH");
                            if (elementToEdit == null)
                            {
                                elementToEdit = tempNode.OwnerDocument.CreateElement("NEWPATH");
                                // Append the child node to parent.
                                tempNode.AppendChild(elementToEdit);
                            }
                            elementToEdit.InnerText = newFilePath;

                            elementToEdit = tempNode.SelectSingleNode("FILESOURCEPATH");
                            if (elementToEdit == null)
                            {
                                elementToEdit = tempNode.OwnerDocument.CreateElement("FILESOURCEPATH");
                                // Append the child node to parent.
                                tempNode.AppendChild(elementToEdit);
                            }
                            elementToEdit.InnerText = saveFile;
                        }
                        else
                        {
                            if (!errorOccurred)
                            {
                                docErrorDescription = new XmlDocument();
                                errorNode = docErrorDescription.CreateElement("ERRORCOLLECTION");
                                errorOccurred = true;
                            }

                            xmlDocOutput = new XmlDocument();
                            xmlDocOutput.LoadXml(strError);
                            childNode = docErrorDescription.ImportNode(xmlDocOutput.DocumentElement, true);
                            errorNode.AppendChild(childNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, even one raised by a single file, abandons the rest of the list
                // and reports only its message.
                return "<ERRORCOLLECTION><ERROR><MESSAGE>" + ex.Message + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }

            // FileListXML is only replaced when no file was missing. SaveFileToArtworkJobFolder
            // and SaveFileToMediaServer read NEWPATH from it only after a null or empty return.
            if (errorOccurred)
            {
                return errorNode.OuterXml;
            }
            else
            {
                FileListXML = docFileList.OuterXml;
                return null;
            }
        }


        /// <summary>
        /// Submit a job to the server, and retrieve the results
        /// </summary>
        /// <param name="InputXML"></param>
        /// <param name="JobPath"></param>
        /// <param name="DestinationFilePath"></param>
        /// <returns></returns>
        public override string SubmitJobToFileConverter(ref string InputXML, string JobPath, string DestinationFilePath)
        {
            ALMTOMService objMTOM = null;
            string strError = null;
            string result = null;
            string inputFile = null;
            string remoteEndpoint = null;
            string catalogerInstalled = null;
            string webServicesAddress = null;
            StringBuilder destFolder = null;
            ulong UniqueID = 0;
            XmlDocument docInput = null;
            string fileName = null;
            XmlNode fNode = null;
            XmlNode oNode = null;
            StringBuilder docOutputPath = null;
            bool bOutputStatus = false;
            StringBuilder errStatus = null;
            FileResponse[] objDownload = null;
            string[] strFilenames = null;
            XmlDocument docOutputFile = null;
            XmlNode errNode = null;
            XmlNode missingElement = null;

            try
            {
                docInput = new XmlDocument();
                docOutputFile = new XmlDocument();
                destFolder = new StringBuilder();
                docOutputPath = new StringBuilder();
                errStatus = new StringBuilder();

                XmlDocument docJobOptions = new XmlDocument();
                // A new unique ID names the job folder: JobPath C:\Jobs with ID 123 gives
                // C:\Jobs\123. That folder is where the converter's output XML is later looked
                // for.
                ALCommon.GenerateUniqueID(ref UniqueID);

                // Update it to use the Job GUID
                destFolder.AppendFormat("{0}\\{1}", JobPath, UniqueID);
                JobPath = destFolder.ToString();

                // Load the input filter xml
                docInput.LoadXml(InputXML);

                // Get Input File name from input filter xml
                fNode = docInput.DocumentElement.SelectSingleNode("INPUTFILE");
                // INPUTFILE must carry a FILENAME attribute. If the element or the attribute is
                // missing, this line throws and the method returns the exception message.
                fileName = fNode.Attributes.GetNamedItem("FILENAME").Value;

                // Create the remote address of the MTOM web service
                webServicesAddress = ALCommon.ReadRegistryValue(Constants.REGISTRY_ROOT, Constants.REGISTRY_WEBSERVICES_ADDRESS);
                // The endpoint comes from the registry web-services address, not from
                // FileTransferServiceURL or MultiMachine. If no endpoint results, a plain error
                // text is returned.
                remoteEndpoint = ALCommon.BuildWebServiceUrl(webServicesAddress, "ALServices/ALMTOMWS.asmx");

                if (!string.IsNullOrEmpty(remoteEndpoint))
                {
                    objMTOM = new ALMTOMService();
                    objMTOM.Url = remoteEndpoint;

                    inputFile = Path.GetFileName(fileName);

                    // Make sure the source primary file does exist
                    if (!File.Exists(fileName))
                    {

                        // Errors from this method are plain text, not ERRORCOLLECTION XML. A null
                        // return means the converted file was downloaded.
                        errStatus.AppendFormat("Source file not found. Path: {0}", fileName);
                        return errStatus.ToString();
                    }

                    // Transfer the asset to the remote endpoint
                    if (ConfigurationManager.AppSettings["ChunkSize"] != null && ConfigurationManager.AppSettings["ChunkSize"].ToString() != "")
                    {
                        ChunkSize = int.Parse(ConfigurationManager.AppSettings["ChunkSize"].ToString()) * 1024;
                    }
                    else
                    {
                        ChunkSize = 1048576;
                    }

                    long totalUploadedBytes = 0;
                    byte[] chunk = new byte[ChunkSize];
                    if (!File.Exists(fileName))
                    {
                        throw new Exception(string.Format("Could not find file {0}", fileName));
                    }
                    using (var fileStream = new FileStream(fileName, FileMode.Open))
                    {
                        var chunkSize = fileStream.Read(chunk, 0, ChunkSize);

                        // result starts empty and is passed by ref to each AppendChunk. After the
                        // last chunk it holds the path the service reported, which then replaces
                        // FILENAME so the submitted job names the uploaded copy.
                        result = "";

                        while (chunkSize > 0)
                        {
                            try
                            {
                                // This is the same single-attempt upload as in SaveFile: one
                                // failed chunk closes the file, and the outer catch turns the
                                // exception into this method's error text.
                                objMTOM.AppendChunk(inputFile, chunk, totalUploadedBytes, chunkSize, ref result);
                                totalUploadedBytes += chunkSize;
                            }
                            catch (Exception e)
                            {
                                fileStream.Close();
                                throw new Exception(string.Format("Error occurred during upload, too many retries. \n{0}", e.ToString()));
                            }

                            chunkSize = fileStream.Read(chunk, 0, ChunkSize);
                        }

                        // Update the input filter to use the new path of the source file
                        ((XmlElement)fNode).SetAttribute("FILENAME", result);

                        // Update input file and let us know the transfer was successful
                        InputXML = docInput.InnerXml;
                    }

                    // Submit the job to the server
                    result = objMTOM.SubmitJobToFileConverter(ref InputXML, JobPath);
                    // The service's SubmitJobToFileConverter returns null on acceptance and may
                    // rewrite InputXML through ref. Any other value is reported as a submit
                    // failure.
                    if (result == null)
                    {
                        // Calculate path to job output file
                        docOutputPath.AppendFormat("{0}\\FILECONVERTEROUTPUT.XML", JobPath);
                        // Poll for file existence, up to MaxPolls times: a converter that never answers must not hang the call
                        int polls = 0;
                        // The loop asks the service whether FILECONVERTEROUTPUT.XML exists and
                        // sleeps two seconds between checks. With MaxPolls 1800, the 1800th failed
                        // check returns the timeout after 1799 sleeps, roughly 3598 seconds of
                        // waiting.
                        while (!objMTOM.FileExists(docOutputPath.ToString()))
                        {
                            if (++polls >= MaxPolls)
                            {
                                errStatus.Append("File generation timed out");
                                return errStatus.ToString();
                            }
                            System.Threading.Thread.Sleep(2000);
                        }

                        // Retrieve the output file
                        // Pass back the output of the job processing
                        objDownload = new FileResponse[1];
                        strFilenames = new string[1];
                        strFilenames[0] = docOutputPath.ToString();
                        // GetFiles fills objDownload through out, replacing the array allocated
                        // above. A null result means FILEDATA of the first entry holds the output
                        // file's bytes.
                        result = objMTOM.GetFiles(strFilenames, out objDownload);
                        if (result == null)
                        {
                            // Load the remote output file
                            Encoding ascii = Encoding.ASCII;
                            // The bytes are decoded as ASCII, so any byte above 127 becomes '?'.
                            // Malformed content makes LoadXml throw, which reaches the outer
                            // catch.
                            docOutputFile.LoadXml(ascii.GetString(objDownload[0].FILEDATA));

                        }
                        else
                        {
                            errStatus.Append("Failed to retrieve FILECONVERTEROUTPUT.XML");
                            return errStatus.ToString();
                        }

                        // Check the outputfilestatus for a Success
                        if ((errNode = docOutputFile.DocumentElement.SelectSingleNode("OUTPUT[@ErrorMessage='Success']")) != null)
                        {
                            // Use the new file path from the output file
                            docInput.LoadXml(InputXML);

                            // Get OutputFile node.
                            oNode = docInput.DocumentElement.SelectSingleNode("OUTPUTFILE");

                            // HEIGHT, WIDTH, QUALITY, DPI and DEPTH are each copied from the
                            // successful OUTPUT element onto OUTPUTFILE only when present.
                            // Attributes the converter did not report keep the values already in
                            // InputXML.
                            if ((missingElement = errNode.Attributes.GetNamedItem("HEIGHT")) != null)
                            {
                                ((XmlElement)oNode).SetAttribute("HEIGHT", missingElement.InnerText);
                            }

                            if ((missingElement = errNode.Attributes.GetNamedItem("WIDTH")) != null)
                            {
                                ((XmlElement)oNode).SetAttribute("WIDTH", missingElement.InnerText);
                            }

                            if ((missingElement = errNode.Attributes.GetNamedItem("QUALITY")) != null)
                            {
                                ((XmlElement)oNode).SetAttribute("QUALITY", missingElement.InnerText);
                            }

                            if ((missingElement = errNode.Attributes.GetNamedItem("DPI")) != null)
                            {
                                ((XmlElement)oNode).SetAttribute("DPI", missingElement.InnerText);
                            }

                            if ((missingElement = errNode.Attributes.GetNamedItem("DEPTH")) != null)
                            {
                                ((XmlElement)oNode).SetAttribute("DEPTH", missingElement.InnerText);
                            }

                            // Update the input filter xml
                            InputXML = docInput.InnerXml;

                            // DestinationFilePath is split at its last backslash: C:\out\page.jpg
                            // gives LocalSaveFolder C:\out and DownloadFileName page.jpg. A path
                            // without a backslash becomes the folder as a whole, and GetFileName
                            // returns it unchanged as the name.
                            if (DestinationFilePath.Contains("\\"))
                            {
                                LocalSaveFolder = DestinationFilePath.Substring(0, DestinationFilePath.LastIndexOf('\\'));
                            }
                            else
                            {
                                LocalSaveFolder = DestinationFilePath;
                            }
                            DownloadFileName = Path.GetFileName(DestinationFilePath);
                            fileName = oNode.Attributes.GetNamedItem("FILENAME").Value;
                            // The converted file's name comes from OUTPUTFILE FILENAME after the
                            // service's updates, and its size bounds the download loop. A size of
                            // 0 writes an empty file.
                            long totalOutputDownloadSize = objMTOM.GetFileSize(fileName);
                            long readSize = 0;
                            // FileMode.Create truncates an existing destination, so a rerun
                            // rewrites the file from byte 0.
                            using (var destinationFileStream = new FileStream(DestinationFilePath, FileMode.Create, FileAccess.Write))
                            {
                                while (readSize < totalOutputDownloadSize)
                                {
                                    try
                                    {
                                        // A failed chunk is retried at the same offset, because
                                        // readSize only advances after a successful write. The
                                        // instance-wide NumRetries decides when to give up.
                                        byte[] chunk1 = objMTOM.DownloadChunk(fileName, readSize, ChunkSize);

                                        destinationFileStream.Write(chunk1, 0, chunk1.Length);
                                        readSize += chunk1.Length;
                                    }
                                    catch (Exception e)
                                    {

                                        NumRetries++;
                                        // With MaxRetries 50 and NumRetries starting at 0, the
                                        // 50th failure returns the error text. The partly written
                                        // destination file stays on disk.
                                        if (NumRetries < MaxRetries)
                                        {
                                            bOutputStatus = false;
                                        }
                                        else
                                        {
                                            errStatus.Append("Failed to retrieve rendered file");
                                            return errStatus.ToString();
                                        }
                                    }
                                }
                                bOutputStatus = true;
                            }
                            if (!bOutputStatus)
                            {
                                errStatus.Append("File generation failed");
                                return errStatus.ToString();
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            // Reached when the output XML has no OUTPUT element whose ErrorMessage
                            // attribute is exactly Success.
                            errStatus.Append("File generation failed");
                            return errStatus.ToString();
                        }
                    }
                    else
                    {
                        errStatus.Append("Failed to submit the job to FileConverter");
                        return errStatus.ToString();
                    }
                }
                else
                {
                    errStatus.Append("Failed to generate MTOM web service url");
                    return errStatus.ToString();
                }
            }
            catch (Exception transferError)
            {
                // Every exception, including the wrapped upload failure, is reported as its
                // message alone.
                errStatus.AppendFormat("{0}", transferError.Message);
                return errStatus.ToString();
            }
        }


        /// <summary>
        /// Places a job's files into the job folder tree under MountPoint. The registry
        /// CatalogerInstalled value picks the mode. "1" creates the folders here and moves the
        /// files locally. "0" has the service prepare the folders and uploads each file through the
        /// service's MoveJob. Any other value does nothing and returns null. The result is null on
        /// success or ERRORCOLLECTION XML.
        /// </summary>
        public override string MoveJob(ref string FileListXML, string MountPoint, string UserName)
        {
            ALMTOMService alMTOMWS = null;
            string strError = null;
            XmlDocument docFileList = null;
            XmlDocument docErrorDescription = null;
            XmlNodeList nlFileNodes = null;
            XmlNode foundNode = null;
            string fileToSave = null;
            string fileName = null;
            bool moveFileError = false;
            XmlNode errorCollectionSubNode = null;
            XmlNode subElement = null;
            XmlDocument xmlDocOutput = null;

            string remoteAddress = null;
            string catalogerInstalled = null;
            string port = null;
            string communicationProtocol = null;
            XmlNode errorXmlNode = null;
            XPathDocument updatedFileListDoc = null;
            XPathNavigator navigatorLayoutResult = null;
            XPathNodeIterator jobFolderIterator = null;
            XPathNodeIterator lstFolderNodes = null;
            string newFilePathLocal = null;
            string jobNameLocal = "";
            string UpdatedMountPoint = null;
            try
            {
                catalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\", "CatalogerInstalled");
                if (catalogerInstalled == "1")//in Non SpaceSaver Mode
                {
                    //Using XPathNavigator class to find out the Job folders.

                    updatedFileListDoc = new XPathDocument(new StringReader(FileListXML));
                    // The list is read as FOLDERCOLLECTION/FOLDER elements with a Name attribute.
                    // Each FOLDER holds named SUBFOLDER elements whose FILE elements contain
                    // source paths, plus an optional FILE directly under the FOLDER.
                    navigatorLayoutResult = updatedFileListDoc.CreateNavigator();

                    //Prepare folder structure for job
                    PrepareJobFolderStructure(navigatorLayoutResult, UserName, ref MountPoint);

                    // PrepareJobFolderStructure has already appended UserName to MountPoint
                    // through ref, so it must run first. With MountPoint M:\Mount, user ann and
                    // FOLDER Job1 this gives M:\Mount\ann\Job1. Only the first FOLDER is used.
                    if (navigatorLayoutResult.SelectSingleNode("FOLDERCOLLECTION/FOLDER") != null)
                    {
                        UpdatedMountPoint = MountPoint + "\\" + navigatorLayoutResult.SelectSingleNode("FOLDERCOLLECTION/FOLDER").GetAttribute("Name", "");
                    }

                    jobFolderIterator = navigatorLayoutResult.Select("FOLDERCOLLECTION/FOLDER/SUBFOLDER");


                    // The subfolders of every FOLDER are walked, but all of them are resolved
                    // against the first folder's path. A file C:\tmp\a.tif under SUBFOLDER
                    // Originals moves to M:\Mount\ann\Job1\Originals\a.tif.
                    foreach (XPathNavigator xRowNav in jobFolderIterator)
                    {
                        jobNameLocal = UpdatedMountPoint + "\\" + xRowNav.GetAttribute("Name", "");

                        //Prepare/Cater folder structure for subfolders in original folder
                        lstFolderNodes = xRowNav.Select("FILE");

                        foreach (XPathNavigator subNav in lstFolderNodes)
                        {
                            newFilePathLocal = jobNameLocal + "\\" + (Path.GetFileName(subNav.Value));
                            // File.Move throws if the target already exists or the source is
                            // missing. The catch then returns an ERRORCOLLECTION, and files
                            // already moved stay where they are.
                            File.Move(subNav.Value, newFilePathLocal);
                        }
                    }
                    // Preparing staging folder structure
                    if (navigatorLayoutResult.SelectSingleNode("FOLDERCOLLECTION/FOLDER/FILE") != null)
                    {
                        newFilePathLocal = UpdatedMountPoint + "\\AssetInfo";
                        // The first FILE directly under a FOLDER is moved to a file named
                        // AssetInfo in the job folder. GetPendingJobInfo leaves any job folder
                        // holding AssetInfo out of its list.
                        File.Move(navigatorLayoutResult.SelectSingleNode("FOLDERCOLLECTION/FOLDER/FILE").Value, newFilePathLocal);
                    }
                }
                else if (catalogerInstalled == "0") //in SpaceSaver Mode
                {
                    communicationProtocol = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Communication Protocol");
                    port = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Server Address");
                    // The registry protocol, the server address and /ALServices/ALMTOMWS.asmx are
                    // joined with nothing in between, so any :// must already be part of the
                    // protocol value.
                    remoteAddress = communicationProtocol + port + "/ALServices/ALMTOMWS.asmx";

                    docFileList = new XmlDocument();
                    // Load the file list xml from input
                    docFileList.LoadXml(FileListXML);

                    // Make sure we have a remote address to upload our assets to

                    if (!string.IsNullOrEmpty(remoteAddress))
                    {
                        alMTOMWS = new ALMTOMService();
                        alMTOMWS.Url = remoteAddress;

                        //cater in space saver mode, Need to create folder structure for job 
                        alMTOMWS.PrepareFilesForJob(ref FileListXML, UserName, MountPoint);

                        foundNode = docFileList.SelectSingleNode("descendant::FOLDER");

                        if (foundNode != null)
                        {
                            // Only the first FOLDER's Name is used, as the job name for every
                            // upload.
                            jobNameLocal = foundNode.Attributes.GetNamedItem("Name").Value;
                        } 
                        // descendant::FILE picks up FILE elements at any depth: those under
                        // SUBFOLDER and any directly under FOLDER.
                        nlFileNodes = docFileList.SelectNodes("descendant::FILE");

                        // Go through each file node
                        foreach (XmlNode node in nlFileNodes)
                        {
                            // Locally prepared file
                            fileToSave = node.InnerText;
                            fileName = Path.GetFileName(fileToSave);
                            // Make sure the file is there
                            if (!File.Exists(fileToSave))
                            {
                                // Missing files are collected into the same timestamped
                                // ERRORCOLLECTION shape as in SaveFile, and the loop goes on with
                                // the next file.
                                if (!moveFileError)
                                {
                                    docErrorDescription = new XmlDocument();
                                    errorXmlNode = docErrorDescription.CreateElement("ERRORCOLLECTION");
                                    moveFileError = true;
                                }
                                errorCollectionSubNode = docErrorDescription.CreateElement("ERROR");
                                errorXmlNode.AppendChild(errorCollectionSubNode);
                                foundNode = docErrorDescription.CreateElement("FILENAME");
                                foundNode.InnerText = fileToSave;
                                errorCollectionSubNode.AppendChild(foundNode);

                                foundNode = docErrorDescription.CreateElement("MESSAGE");
                                foundNode.InnerText = "File Not Present";
                                errorCollectionSubNode.AppendChild(foundNode);

                                subElement = docErrorDescription.CreateElement("DAY");
                                subElement.InnerText = DateTime.Now.Day.ToString();
                                foundNode.AppendChild(subElement);

                                subElement = docErrorDescription.CreateElement("MONTH");
                                subElement.InnerText = DateTime.Now.Month.ToString();
                                foundNode.AppendChild(subElement);

                                subElement = docErrorDescription.CreateElement("YEAR");
                                subElement.InnerText = DateTime.Now.Year.ToString();
                                foundNode.AppendChild(subElement);

                                subElement = docErrorDescription.CreateElement("HOUR");
                                subElement.InnerText = DateTime.Now.Hour.ToString();
                                foundNode.AppendChild(subElement);

                                subElement = docErrorDescription.CreateElement("MINUTE");
                                subElement.InnerText = DateTime.Now.Minute.ToString();
                                foundNode.AppendChild(subElement);

                                subElement = docErrorDescription.CreateElement("SECONDS");
                                subElement.InnerText = DateTime.Now.Second.ToString();
                                foundNode.AppendChild(subElement);

                                errorCollectionSubNode.AppendChild(foundNode);
                            }
                            else
                            {
                                // Since the file exists we can just pass on the file path and name
                                FileResponse fileResponse = new FileResponse();
                                fileResponse.FILENAME = fileName;
                                LocalFilePath = fileToSave;
                                LocalFileName = System.IO.Path.GetFileName(LocalFilePath);
                                long totalUploadedBytes = 0;
                                if (ConfigurationManager.AppSettings["ChunkSize"] != null && ConfigurationManager.AppSettings["ChunkSize"].ToString() != "")
                                {
                                    ChunkSize = int.Parse(ConfigurationManager.AppSettings["ChunkSize"].ToString()) * 1024;
                                }
                                else
                                {
                                    ChunkSize = 1048576;
                                }

                                byte[] chunk = new byte[ChunkSize];

                                bool fileTransferSuccess = false;

                                //Check file existence in local machine
                                if (!File.Exists(LocalFilePath))
                                {
                                    throw new Exception(string.Format("Could not find file {0}", LocalFilePath));
                                }

                                using (var fileStream = new FileStream(LocalFilePath, FileMode.Open, FileAccess.Read))
                                {
                                    // Read a piece of data off the disk
                                    var chunkSize = fileStream.Read(chunk, 0, ChunkSize);

                                    // Start looping as long as we haven't read the whole file off p
                                    while (chunkSize > 0)
                                    {
                                        try
                                        {
                                            // Send the server a chunk of the file
                                            if (node.ParentNode.LocalName == "SUBFOLDER")
                                            {
                                                // Each chunk goes to the service's MoveJob with its
                                                // offset, the job name, the SUBFOLDER Name when the
                                                // file sits in one (empty otherwise), the mount
                                                // point and the user. The service call alone
                                                // receives the bytes; nothing is written locally.
                                                alMTOMWS.MoveJob(LocalFileName, chunk, totalUploadedBytes, chunkSize, jobNameLocal, ((XmlElement)node.ParentNode).GetAttribute("Name"),MountPoint,UserName);
                                            }
                                            else
                                            {
                                                alMTOMWS.MoveJob(LocalFileName, chunk, totalUploadedBytes, chunkSize, jobNameLocal, "", MountPoint, UserName);
                                            }

                                            // Increment the total number of bytes sent
                                            totalUploadedBytes += chunkSize;
                                        }
                                        catch (Exception e)
                                        {
                                            fileStream.Close();
                                            // As in SaveFile there is no retry. The first failed
                                            // chunk aborts the whole MoveJob, and the catch below
                                            // turns the message into an ERRORCOLLECTION.
                                            throw new Exception(string.Format("Error occurred during upload, too many retries. \n{0}", e.ToString()));
                                        }

                                        // Read next chunk off the disk
                                        chunkSize = fileStream.Read(chunk, 0, ChunkSize);
                                    }
                                    fileTransferSuccess = true;
                                    fileStream.Close();

                                    // Check if the transfer was successful. 
                                    if (!fileTransferSuccess)
                                    {
                                        if (!moveFileError)
                                        {
                                            docErrorDescription = new XmlDocument();
                                            errorXmlNode = docErrorDescription.CreateElement("ERRORCOLLECTION");
                                            moveFileError = true;
                                        }

                                        xmlDocOutput = new XmlDocument();
                                        xmlDocOutput.LoadXml(strError);
                                        errorCollectionSubNode = docErrorDescription.ImportNode(xmlDocOutput.DocumentElement, true);
                                        errorXmlNode.AppendChild(errorCollectionSubNode);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        docErrorDescription = new XmlDocument();
                        errorXmlNode = docErrorDescription.CreateElement("ERRORCOLLECTION");
                        errorCollectionSubNode = docErrorDescription.CreateNode(XmlNodeType.Element, "ERROR", "");
                        subElement = docErrorDescription.CreateNode(XmlNodeType.Element, "MESSAGE", "");
                        subElement.InnerText = "Settings for MTOM WebService not found";
                        errorCollectionSubNode.AppendChild(subElement);
                        errorXmlNode.AppendChild(errorCollectionSubNode);
                        return errorXmlNode.OuterXml;

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is returned as an ERRORCOLLECTION with one message: registry
                // reads, XML parsing, the ArgumentException from EnsureInsideFolder, or a move.
                // Here the message is set through InnerText, so its text is XML-escaped.
                docErrorDescription = new XmlDocument();
                errorXmlNode = docErrorDescription.CreateElement("ERRORCOLLECTION");
                errorCollectionSubNode = docErrorDescription.CreateNode(XmlNodeType.Element, "ERROR", "");
                subElement = docErrorDescription.CreateNode(XmlNodeType.Element, "MESSAGE", "");
                subElement.InnerText = ex.Message;
                errorCollectionSubNode.AppendChild(subElement);
                errorXmlNode.AppendChild(errorCollectionSubNode);
                return errorXmlNode.OuterXml;
            }


            // Missing files return their collected errors here. Otherwise null means every
            // existing file was moved or uploaded.
            if (moveFileError)
            {
                return errorXmlNode.OuterXml;
            }
            return null;
        }

        /// <summary>
        /// Fetches every FILE of the list, at any depth, to this machine. With MultiMachine it
        /// downloads from the service in chunks; otherwise it copies or moves the local file. Each
        /// successful FILE gets DESTINATIONPATH set to LocalSaveFolder and NEWPATH set to the file
        /// actually written. It also gets CHANGEDDESTINATIONFILEPATH when a locked target forced a
        /// new name. The call returns null with FileListXML replaced, "" when no service URL
        /// resolves, or an ERRORCOLLECTION with one message on any exception.
        /// </summary>
        public override string GetFile(ref string FileListXML)
        {
            XmlDocument docFileList = null;
            XmlNodeList nlFileNodes = null;
            XmlNode newNode2 = null;
            XmlNode newNode1 = null;
            string saveTo = null;
            string saveFrom = null;
            ALMTOMService objMTOM = null;
            string strError = null;
            string newFilePath = "";
            ulong ID = 0;
            string uniqueFileName = "";
            bool fileTransferSuccess = false;
            XmlNode newNode = null;

            XmlDocument xmlDocOutput = null;
            XmlNode childNode = null;
            XmlNode errorNode = null;
            try
            {
                docFileList = new XmlDocument();
                docFileList.LoadXml(FileListXML);

                nlFileNodes = docFileList.SelectNodes("descendant::FILE");
                xmlDocOutput = new XmlDocument();


                //Bug Fix: 84501 - To Get Destination file path
                if (LocalSaveFolder == null || LocalSaveFolder == "")
                {
                    // A LocalSaveFolder left by an earlier call, for example
                    // SubmitJobToFileConverter, takes precedence over GetFilePath.
                    LocalSaveFolder = m_GetFilePath;
                }


                foreach (XmlNode fileNode in nlFileNodes)
                {
                    // SOURCEPATH wins over PATH. A FILE with neither throws here and ends the call
                    // with error XML.
                    if (fileNode.SelectSingleNode("SOURCEPATH") != null)
                    {
                        saveFrom = fileNode.SelectSingleNode("SOURCEPATH").InnerText;
                    }
                    else
                    {
                        saveFrom = fileNode.SelectSingleNode("PATH").InnerText;
                    }

                    if (fileNode.SelectSingleNode("DESTINATIONPATH") != null)
                    {
                        saveTo = fileNode.SelectSingleNode("DESTINATIONPATH").InnerText;
                        // The destination's parent directory is created up front. A
                        // DESTINATIONPATH without any backslash makes LastIndexOf return -1 and
                        // Substring throw, so the call returns error XML.
                        Directory.CreateDirectory(saveTo.Substring(0, saveTo.LastIndexOf("\\")));
                    }
                    else
                    {
                        saveTo = null;
                    }

                    fileTransferSuccess = false;

                    string localAddress = "";
                    if (MultiMachine)
                    {
                        objMTOM = new ALMTOMService();
                        FileResponse objDownLoad = new FileResponse();
                        localAddress = GetWebServiceURL();
                        objMTOM.Url = localAddress;

                        if (!string.IsNullOrEmpty(localAddress))
                        {
                            // The name is chosen in this order: a DownloadFileName set before the
                            // call, then a non-empty DISPLAYNAME, then the source file's name.
                            if (string.IsNullOrEmpty(m_DownloadFileName))
                            {
                                if (fileNode.SelectSingleNode("DISPLAYNAME") != null && !string.IsNullOrEmpty(fileNode.SelectSingleNode("DISPLAYNAME").InnerText))
                                {
                                    m_DownloadFileName = fileNode.SelectSingleNode("DISPLAYNAME").InnerText;
                                }
                                else
                                {
                                    m_DownloadFileName = Path.GetFileName(saveFrom);
                                }
                            }
                            if (string.IsNullOrEmpty(saveTo))
                            {
                                // With no DESTINATIONPATH the file goes to LocalSaveFolder plus
                                // the chosen name. C:\Downloads\ and report.pdf give
                                // C:\Downloads\report.pdf, because the trailing backslash is
                                // trimmed first.
                                LocalFilePath = LocalSaveFolder.TrimEnd('\\') + "\\" + m_DownloadFileName;
                                saveTo = LocalFilePath;
                            }
                            else
                            {
                                LocalFilePath = saveTo;
                            }

                            bool IsSharedResourcesFlow = false;

                            // The download is skipped when three things hold: a SHAREDDRIVEROOT
                            // app setting exists, source and target resolve to the same full path
                            // ignoring case, and the source contains that root. The file is then
                            // already in place, and truncating the target would empty the source
                            // itself.
                            try
                            {
                                ///// This following block checks if the sharedresource override check has been done so that we avoid retrieving the file even if it is present at the same path
                                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SHAREDDRIVEROOT"])
                                    && System.IO.Path.GetFullPath(saveFrom).ToUpper() == System.IO.Path.GetFullPath(saveTo).ToUpper()
                                    && saveFrom.Contains(System.Configuration.ConfigurationManager.AppSettings["SHAREDDRIVEROOT"]))
                                {
                                    IsSharedResourcesFlow = true;
                                }
                                else
                                {
                                    IsSharedResourcesFlow = false;
                                }

                                if (!IsSharedResourcesFlow)
                                {
                                    if (File.Exists(LocalFilePath))
                                    {
                                        // An existing target is cut to zero bytes because the
                                        // download below opens it with FileMode.Append. Without
                                        // this, the new bytes would follow the old content.
                                        File.Create(LocalFilePath).Close();
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Only a sharing violation, matched on the exception message text,
                                // switches to a unique name. With ID 42 and report.pdf the target
                                // becomes 42_report.pdf in LocalSaveFolder, even when
                                // DESTINATIONPATH pointed elsewhere. Other errors end the call as
                                // error XML.
                                if (e.Message.Contains("used by another process."))
                                {
                                    //use of of file so changed the name
                                    UniqueID.Read(ref ID);
                                    uniqueFileName = ID.ToString() + "_" + m_DownloadFileName;

                                    LocalFilePath = LocalSaveFolder.TrimEnd('\\') + "\\" + uniqueFileName;
                                    if (File.Exists(LocalFilePath))
                                    {
                                        File.Create(LocalFilePath).Close();
                                    }
                                }
                                else
                                {
                                    throw new Exception(string.Format("Error occurred during upload {0}, too many retries.", e.Message));
                                }
                            }
                            if (!IsSharedResourcesFlow)
                            {
                                // The size reported by the service bounds the loop. A zero-length
                                // source skips it and leaves an empty target file.
                                long totalOutputDownloadSize = objMTOM.GetFileSize(saveFrom);

                                long readSize = 0;
                                // Append continues after whatever the file holds. After the
                                // truncation above, or for a new file, that is nothing.
                                using (var destinationFileStream = new FileStream(LocalFilePath, FileMode.Append, FileAccess.Write))
                                {
                                    while (readSize < totalOutputDownloadSize)
                                    {
                                        try
                                        {
                                            // Downloads use the current ChunkSize: the 1048576
                                            // default, or the value last set by an upload on this
                                            // instance. The config setting is not read again here.
                                            byte[] chunk1 = objMTOM.DownloadChunk(saveFrom, readSize, ChunkSize);

                                            destinationFileStream.Write(chunk1, 0, chunk1.Length);
                                            readSize += chunk1.Length;
                                        }
                                        catch (Exception e)
                                        {

                                            NumRetries++;
                                            // Failures retry at the same offset until NumRetries,
                                            // counted across the instance, reaches MaxRetries.
                                            // Then the stream is closed and the exception ends the
                                            // call as error XML.
                                            if (NumRetries >= MaxRetries)
                                            {
                                                destinationFileStream.Close();                                                
                                                throw new Exception(string.Format("Error occurred during upload {0}, too many retries.", e.Message));
                                            }
                                        }
                                    }
                                    destinationFileStream.Close();
                                   
                                }
                            }
                            // Also reached in the shared-resource case, so the list records the
                            // existing file as the result without any transfer.
                            fileTransferSuccess = true;
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        // Local mode skips a missing source quietly: fileTransferSuccess stays
                        // false, so the FILE gets no new elements and no error is reported.
                        if (File.Exists(saveFrom))
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(m_DownloadFileName))
                                {
                                    if (fileNode.SelectSingleNode("DISPLAYNAME") != null && !string.IsNullOrEmpty(fileNode.SelectSingleNode("DISPLAYNAME").InnerText))
                                    {
                                        m_DownloadFileName = fileNode.SelectSingleNode("DISPLAYNAME").InnerText;
                                    }
                                    else
                                    {
                                        m_DownloadFileName = Path.GetFileName(saveFrom);
                                    }
                                }
                                if (string.IsNullOrEmpty(saveTo))
                                {
                                    LocalFilePath = LocalSaveFolder.TrimEnd('\\') + "\\" + m_DownloadFileName;
                                }
                                else
                                {
                                    LocalFilePath = saveTo;
                                }

                                try
                                {
                                    // Here an existing target is deleted, because File.Copy
                                    // without overwrite and File.Move both throw when the target
                                    // exists.
                                    if (File.Exists(LocalFilePath))
                                        File.Delete(LocalFilePath);
                                }
                                catch (Exception e)
                                {
                                    if (e.Message.Contains("used by another process."))
                                    {
                                        //use of of file so changed the name
                                        UniqueID.Read(ref ID);
                                        uniqueFileName = ID.ToString() + "_" + m_DownloadFileName;

                                        // The unique name lands in LocalSaveFolder and later marks
                                        // the FILE with CHANGEDDESTINATIONFILEPATH.
                                        LocalFilePath = LocalSaveFolder.TrimEnd('\\') + "\\" + uniqueFileName;
                                    }
                                    else
                                    {
                                        throw new Exception(string.Format("Error occurred during download {0}, too many retries.", e.Message));
                                    }
                                }

                                // MaintainCopyOnWSMachine keeps the source in place by copying it.
                                // Otherwise the source is moved and disappears from its old
                                // location.
                                if (MaintainCopyOnWSMachine)
                                {
                                    File.Copy(saveFrom, LocalFilePath);
                                }
                                else
                                {
                                    File.Move(saveFrom, LocalFilePath);
                                }
                                fileTransferSuccess = true;
                            }
                            catch (Exception StoreErr)
                            {
                                fileTransferSuccess = false;
                                throw new Exception(string.Format("Error occurred during download {0}, too many retries.", StoreErr.Message));
                            }
                        }
                    }


                    // DESTINATIONPATH is overwritten with the folder, not the file. The full path
                    // actually written is in NEWPATH.
                    if (fileTransferSuccess)
                    {
                        newNode2 = fileNode.SelectSingleNode("DESTINATIONPATH");
                        if (newNode2 == null)
                        {
                            newNode2 = fileNode.OwnerDocument.CreateElement("DESTINATIONPATH");
                            // Append the child node to parent.
                            fileNode.AppendChild(newNode2);
                        }
                        newNode2.InnerText = LocalSaveFolder;

                        newNode1 = fileNode.SelectSingleNode("NEWPATH");
                        if (newNode1 == null)
                        {
                            newNode1 = fileNode.OwnerDocument.CreateElement("NEWPATH");
                            // Append the child node to parent.
                            fileNode.AppendChild(newNode1);
                        }
                        newNode1.InnerText = LocalFilePath;

                        // uniqueFileName is declared outside the loop and never cleared. After one
                        // renamed file, every later successful FILE in the same call also gets
                        // this element.
                        if (!String.IsNullOrEmpty(uniqueFileName))
                        {
                            newNode = docFileList.CreateElement("CHANGEDDESTINATIONFILEPATH");
                            newNode.InnerText = LocalFilePath;
                            fileNode.AppendChild(newNode);
                        }

                    }
                    // Clearing the name makes the next FILE choose its own name from DISPLAYNAME
                    // or its source.
                    m_DownloadFileName = "";
                }
                FileListXML = docFileList.OuterXml;
            }
            catch (Exception ex)
            {
                // Any exception abandons the remaining files. FileListXML keeps its original
                // value, because it is only assigned after the loop.
                return  "<ERRORCOLLECTION><ERROR><MESSAGE>" + ex.Message + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            return null;
        }

        /// <summary>
        /// Places each FILE's SOURCEPATH file into the tenant's media streaming mount point, named
        /// after DownloadFileName or the source file name. When MultiMachine is set, or the
        /// configured streaming server IP is not one of this host's addresses, the bytes are
        /// streamed to the media server's service. Otherwise the file is moved locally. Successful
        /// files get a DESTINATIONPATH element. Missing configuration returns an ERRORCOLLECTION,
        /// while other exceptions propagate to the caller.
        /// </summary>
        public override string GetPreviewFile(ref string FileListXML)
        {
            XmlDocument docFileList = null;
            XmlNodeList nlFileNodes = null;
            XmlNode newNode = null;
            XmlNode newNode1 = null;
            string saveFrom = null;
            ALMTOMService objLocalMTOM = null;
            ALMTOMService objMediaMTOM = null;
            string strError = null;
            string localAddress = "";
            string remoteAddress = "";
            bool fileTransferSuccess = false;
            string communicatonProtocol = "";
            FileStream sourceFileStream = null;
            try
            {
                docFileList = new XmlDocument();
                docFileList.LoadXml(FileListXML);

                nlFileNodes = docFileList.SelectNodes("descendant::FILE");


                //Bug Fix: 84501 - To Get Destination file path
                if (LocalSaveFolder == null || LocalSaveFolder == "")
                {
                    LocalSaveFolder = m_GetFilePath;
                }



                foreach (XmlNode fileNode in nlFileNodes)
                {
                    newNode1 = fileNode.SelectSingleNode("SOURCEPATH");
                    // SOURCEPATH is required. Without it InnerText throws, and the exception
                    // propagates to the caller.
                    saveFrom = newNode1.InnerText;

                    fileTransferSuccess = false;

                    bool IsSameMachine = false;
                    string hostName = System.Net.Dns.GetHostName();
                    System.Net.IPHostEntry OurIP;
                    OurIP = System.Net.Dns.GetHostByName(hostName);
                    string tenantXMLPath = "";
                    XPathDocument configDoc;
                    XPathNavigator tenantConfigNav;
                    XPathNavigator mediaServerNav;
                    XPathNavigator mountPointNav;
                    string remoteMountPoint;
                    // The tenant configuration is read again for every FILE. It supplies
                    // MEDIASTREAMING_SERVER_IP and MEDIASTREAMING_MOUNTPOINT.
                    tenantXMLPath = ALCommon.GetTenantXMLPath(TenantName);

                    configDoc = new XPathDocument(tenantXMLPath);
                    tenantConfigNav = configDoc.CreateNavigator();

                    mediaServerNav = tenantConfigNav.SelectSingleNode("//MEDIASTREAMING/MEDIASTREAMING_SERVER_IP");
                    // An empty or missing IP returns at once. Files handled for earlier FILE nodes
                    // stay transferred, but their DESTINATIONPATH never reaches FileListXML, which
                    // is only assigned after the loop.
                    if (mediaServerNav != null && mediaServerNav.Value != null && mediaServerNav.Value != "")
                    {
                        remoteAddress = mediaServerNav.Value;
                    }
                    else
                    {
                        strError = "Error in Tenant Configuration Xml , Media Streaming settings not available.";
                        return "<ERRORCOLLECTION><ERROR><MESSAGE>" + strError + "</MESSAGE></ERROR></ERRORCOLLECTION>";
                    }
                    // A missing MediaStreamingCommunicationProtocol setting makes ToString throw.
                    // The value is joined to the server IP and the fixed service path with nothing
                    // in between.
                    communicatonProtocol = ConfigurationManager.AppSettings["MediaStreamingCommunicationProtocol"].ToString();

                    localAddress = communicatonProtocol + remoteAddress + "/ALServices/ALMTOMWS.asmx";

                    mountPointNav = tenantConfigNav.SelectSingleNode("//MEDIASTREAMING/MEDIASTREAMING_MOUNTPOINT");
                    if (string.IsNullOrEmpty(m_DownloadFileName))
                    {
                        m_DownloadFileName = Path.GetFileName(saveFrom);
                    }
                    // The target is the mount point, a backslash, then the file name: E:\stream
                    // and clip.mp4 give E:\stream\clip.mp4.
                    remoteMountPoint = mountPointNav.Value + "\\" + m_DownloadFileName;


                    // Make sure we have a web service accessible remotely
                    foreach (IPAddress ipadd in OurIP.AddressList)
                    {
                        // Same machine means the configured IP string equals one of the addresses
                        // Dns returns for this host's name. A host name in the setting never
                        // matches.
                        if (remoteAddress == ipadd.ToString())
                        {
                            IsSameMachine = true;
                        }
                    }

                    if (MultiMachine || !IsSameMachine)
                    {
                        objLocalMTOM = new ALMTOMService();
                        objMediaMTOM = new ALMTOMService();
                        objMediaMTOM.Url = localAddress;
                        // A mount point folder missing on the media server ends the call with an
                        // ERRORCOLLECTION, without updating FileListXML.
                        if (!objMediaMTOM.FolderExists(mountPointNav.Value))
                        {
                            strError = "Media streaming mount point folder " + mountPointNav.Value + " not present on media streaming server machine " + remoteAddress + ".";
                            return "<ERRORCOLLECTION><ERROR><MESSAGE>" + strError + "</MESSAGE></ERROR></ERRORCOLLECTION>";
                        }
                        // A file already present at the target is not copied again.
                        // fileTransferSuccess then stays false, so that FILE gets no
                        // DESTINATIONPATH.
                        if (!objMediaMTOM.FileExists(remoteMountPoint))
                        {
                            if (string.IsNullOrEmpty(m_DownloadFileName))
                            {
                                m_DownloadFileName = Path.GetFileName(saveFrom);
                            }

                            long totalOutputDownloadSize = 0;
                            byte[] chunk1 = null;
                            if (MultiMachine)
                            {
                                // In MultiMachine mode the size and the bytes come through the
                                // file-transfer service. Otherwise they come from the local disk
                                // through one FileStream opened here.
                                localAddress = GetWebServiceURL();
                                objLocalMTOM.Url = localAddress;
                                totalOutputDownloadSize = objLocalMTOM.GetFileSize(saveFrom);
                            }
                            else
                            {
                                totalOutputDownloadSize = new FileInfo(saveFrom).Length;
                                chunk1 = new byte[ChunkSize];
                                sourceFileStream = new FileStream(saveFrom, FileMode.Open, FileAccess.Read);
                            }

                            long readSize = 0;
                            // Each pass moves at most ChunkSize bytes. With a 512 KB setting, a
                            // 1572864-byte file needs three AppendChunk calls, at offsets 0,
                            // 524288 and 1048576.
                            while (readSize < totalOutputDownloadSize)
                            {
                                try
                                {
                                    int chunkLength;
                                    if (MultiMachine)
                                    {
                                        chunk1 = objLocalMTOM.DownloadChunk(saveFrom, readSize, ChunkSize);
                                        chunkLength = chunk1.Length;
                                    }
                                    else
                                    {
                                        // Seeking to readSize before each read lets a failed
                                        // AppendChunk be retried from the same offset.
                                        sourceFileStream.Position = readSize;
                                        chunkLength = sourceFileStream.Read(chunk1, 0, ChunkSize);
                                    }
                                    // A null file name is passed, and remoteMountPoint carries the
                                    // target path by ref. Each chunk is sent with readSize as its
                                    // offset.
                                    objMediaMTOM.AppendChunk(null, chunk1, readSize, chunkLength, ref remoteMountPoint);
                                    readSize += chunkLength;
                                }
                                catch (Exception e)
                                {
                                    NumRetries++;
                                    // The limit here is passed only once NumRetries exceeds
                                    // MaxRetries, which is one failure more than the download
                                    // loops in GetFile and SubmitJobToFileConverter allow.
                                    if (NumRetries > MaxRetries)
                                    {
                                        if (sourceFileStream != null)
                                        {
                                            sourceFileStream.Close();
                                        }
                                        throw new Exception(string.Format("Error occurred during copying the file to media server {0}, too many retries.", e.Message));
                                    }
                                }
                            }
                            // After the copy the source is deleted through objLocalMTOM, so the
                            // file is left only at the media server target.
                            objLocalMTOM.DeleteFile(saveFrom);
                            if (sourceFileStream != null)
                            {
                                sourceFileStream.Close();
                            }

                            fileTransferSuccess = true;

                        }
                    }
                    else if (File.Exists(saveFrom))
                    {
                        try
                        {
                            // On the same machine the file is moved into the mount point unless a
                            // file already exists there. In that case the source stays and success
                            // is still recorded.
                            if (!File.Exists(remoteMountPoint))
                            {
                                //If the conversion happens on the local machine
                                //The entire stuff after this comment is only to move the file from one location to another
                                File.Move(saveFrom, remoteMountPoint);
                            }
                            fileTransferSuccess = true;
                        }
                        catch (Exception StoreErr)
                        {
                            fileTransferSuccess = false;
                            throw new Exception(string.Format("Error occurred during download {0}, too many retries.", StoreErr.Message));
                        }
                    }
                    if (fileTransferSuccess)
                    {
                        // A new DESTINATIONPATH element is appended each time. It holds
                        // LocalSaveFolder, not the media server path.
                        newNode = docFileList.CreateElement("DESTINATIONPATH");
                        newNode.InnerText = LocalSaveFolder;
                        fileNode.AppendChild(newNode);
                    }
                    m_DownloadFileName = "";
                }
                FileListXML = docFileList.OuterXml;
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown, so callers of this method must catch them instead of
                // checking for error XML.
                throw ex;
            }
            return null;
        }

        /// <summary>
        /// Creates MountPoint\UserName, then one directory per FOLDER Name and, inside each, one
        /// per SUBFOLDER Name, skipping directories that already exist. Every path is checked with
        /// EnsureInsideFolder against its parent before creation. A Name such as ..\other therefore
        /// throws ArgumentException before anything is created for it. MountPoint comes back with
        /// the user folder appended.
        /// </summary>
        private void PrepareJobFolderStructure(XPathNavigator FileListNavigator, string UserName, ref string MountPoint)
        {
            DirectoryInfo info = null;
            XPathNodeIterator jobFolderIterator = null;
            string directoryPath = null;
            string folderName = null;
            string locationPath = null;

            // Create the user folder in staging compatible formatted job folders
            directoryPath = MountPoint + "\\" + UserName;
            EnsureInsideFolder(MountPoint, directoryPath);
            info = new DirectoryInfo(directoryPath);

            // Create the user folder in non-existent and pre-Jan 11 based installations
            if (!info.Exists)
            {
                info.Create();
            }
            // The ref update lets MoveJob build job paths from the user folder without adding
            // UserName again.
            MountPoint = MountPoint + "\\" + UserName;

            jobFolderIterator = FileListNavigator.Select("FOLDERCOLLECTION/FOLDER");

            foreach (XPathNavigator xRowNav in jobFolderIterator)
            {
                folderName = xRowNav.GetAttribute("Name", "");
                locationPath = MountPoint + "\\" + folderName;
                EnsureInsideFolder(MountPoint, locationPath);
                info = new DirectoryInfo(locationPath);
                if (!info.Exists)
                {
                    info.Create();// Create job Folder Based on file list collection
                }

                //Prepare/Cater folder structure for subfolders in original folder
                XPathNodeIterator lstSubFolderNodes = xRowNav.Select("SUBFOLDER");
                foreach (XPathNavigator subNav in lstSubFolderNodes)
                {
                    folderName = subNav.GetAttribute("Name", "");
                    directoryPath = locationPath + "\\" + folderName;
                    EnsureInsideFolder(locationPath, directoryPath);
                    info = new DirectoryInfo(directoryPath);
                    if (!info.Exists)
                    {
                        info.Create(); // Create original subfolder Based on file list collection
                    }
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException unless path, once resolved, equals or lies under baseFolder,
        /// compared case-insensitively. GetFullPath collapses .. segments, and one trailing slash
        /// is added to both. So C:\Mount\..\Other becomes C:/Other/ and fails against C:/Mount/,
        /// and C:/MountX/ does not count as inside C:/Mount/. An empty base is treated as the root
        /// of the current drive.
        /// </summary>
        private static void EnsureInsideFolder(string baseFolder, string path)
        {
            // Compared with '/' throughout: on Mono (MONO_IOMAP) GetFullPath gives '/' where the paths were joined with '\'.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "\\" : baseFolder).Replace('\\', '/').TrimEnd('/') + "/";
            string fullPath = Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/') + "/";
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(string.Format("Folder {0} is not located under {1}", path, baseFolder));
            }
        }


        /// <summary>
        /// Asks the service whether the folder exists, using MTOMWSUrl when one is given and the
        /// instance's GetWebServiceURL otherwise. Service errors propagate to the caller.
        /// </summary>
        public override bool IsFolderExists(string FolderPath, string MTOMWSUrl)
        {
            ALMTOMService objMTOM = null;
            objMTOM = new ALMTOMService();
            if(string.IsNullOrEmpty(MTOMWSUrl))
            {
                objMTOM.Url = GetWebServiceURL();
            }
            else
            {
                objMTOM.Url = MTOMWSUrl;
            }
            return objMTOM.FolderExists(FolderPath);
        }

        /// <summary>
        /// Works like IsFolderExists, but for a single file path.
        /// </summary>
        public override bool IsFileExists(string FilePath, string MTOMWSUrl)
        {
            ALMTOMService objMTOM = null;
            objMTOM = new ALMTOMService();
            if (string.IsNullOrEmpty(MTOMWSUrl))
            {
                objMTOM.Url = GetWebServiceURL();
            }
            else
            {
                objMTOM.Url = MTOMWSUrl;
            }
            return objMTOM.FileExists(FilePath);
        }

        /// <summary>
        /// Lists a user's job folders that hold no AssetInfo file as JOBCOLLECTION/JOB entries with
        /// NAME and LOCATION. When IsAccessible is true, MountPoint\UserName is read directly and
        /// null is returned. Otherwise the service's status is returned. Any exception is returned
        /// as an ERRORCOLLECTION.
        /// </summary>
        public override string GetPendingJobInfo(string MountPoint, string UserName, ref string PendingJobCollection, bool IsAccessible)
        {
            string Status = null;
            string catalogerInstalled = null;
            StringBuilder strBuilder = null;
            ALMTOMService objMTOM = null;
            StringBuilder strUrlBui = null;
            DirectoryInfo folderInfo = null;
            string path = null;

            try
            {
                strBuilder = new StringBuilder(100);

                if (IsAccessible)
                {
                    path = Path.Combine(MountPoint, UserName);
                    // A missing user folder leaves PendingJobCollection as passed in and still
                    // returns null.
                    if (Directory.Exists(path))
                    {
                        folderInfo = new DirectoryInfo(path);
                        strBuilder.Append("<JOBCOLLECTION>");
                        foreach (DirectoryInfo tempFolder in folderInfo.GetDirectories())
                        {
                            if (!File.Exists(Path.Combine(tempFolder.FullName, "AssetInfo")))
                            {
                                strBuilder.Append("<JOB>");
                                strBuilder.AppendFormat("<NAME>{0}</NAME>", ALCommon.TrimAndReplaceSpecialChars(tempFolder.Name));
                                strBuilder.AppendFormat("<LOCATION>{0}</LOCATION>", ALCommon.TrimAndReplaceSpecialChars(tempFolder.FullName));
                                strBuilder.Append("</JOB>");
                            }
                        }
                        strBuilder.Append("</JOBCOLLECTION>");
                        PendingJobCollection = strBuilder.ToString();
                    }
                }
                else
                {
                    catalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\", "CatalogerInstalled");
                    strUrlBui = new StringBuilder(100);
                    // A null registry value makes Equals throw, and the catch reports it as an
                    // ERRORCOLLECTION. With "1" the configured service name is resolved; otherwise
                    // a URL is built from the cataloger protocol and server address in the
                    // registry.
                    if (catalogerInstalled.Equals("1"))
                    {
                        strUrlBui.Append(FileTransferServiceName);
                    }
                    else
                    {
                        strUrlBui.AppendFormat("{0}{1}/ALServices/ALMTOMWS.asmx", ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Communication Protocol"), ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Server Address"));
                    }

                    objMTOM = new ALMTOMService();
                    objMTOM.Url = ALCommon.GetWebServiceURL(strUrlBui.ToString());

                    Status = objMTOM.GetPendingJobInfo(MountPoint, UserName, ref PendingJobCollection);
                }
            }
            catch (Exception ex)
            {                
                Status = "<ERRORCOLLECTION><ERROR><MESSAGE>" + ex.Message + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            return Status;
        }

        /// <summary>
        /// Describes the files in JobPath\Originals as one JOB element with a Location attribute,
        /// holding a FILE element with a Name attribute for each file. Subdirectories are not
        /// listed. When the job is not accessible, the service is asked, using the same endpoint
        /// choice as GetPendingJobInfo.
        /// </summary>
        public override string GetOriginalFileDetails(string JobPath, ref string JobDetails, bool IsAccessible)
        {
            string Status = null;
            DirectoryInfo folderInfo = null;
            StringBuilder strBuilder = null;
            string catalogerInstalled = null;
            string originalsCollection = "Originals";
            StringBuilder strUrlBui = null;
            ALMTOMService objMTOM = null;
            string path = null;

            try
            {
                strBuilder = new StringBuilder(100);
                if (IsAccessible)
                {
                    path = Path.Combine(JobPath, originalsCollection);
                    // A missing Originals folder leaves JobDetails as passed in and returns null.
                    if (Directory.Exists(path))
                    {
                        folderInfo = new DirectoryInfo(path);
                        strBuilder.AppendFormat("<JOB Location=\"{0}\">", ALCommon.TrimAndReplaceSpecialChars(folderInfo.FullName));
                        foreach (FileInfo tempFile in folderInfo.GetFiles())
                        {
                            strBuilder.AppendFormat("<FILE Name=\"{0}\"></FILE>", ALCommon.TrimAndReplaceSpecialChars(tempFile.Name));
                        }
                        strBuilder.Append("</JOB>");
                        JobDetails = strBuilder.ToString();
                    }
                }
                else
                {
                    catalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\", "CatalogerInstalled");
                    strUrlBui = new StringBuilder(100);
                    if (catalogerInstalled.Equals("1"))
                    {
                        strUrlBui.Append(FileTransferServiceName);
                    }
                    else
                    {
                        strUrlBui.AppendFormat("{0}{1}/ALServices/ALMTOMWS.asmx", ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Communication Protocol"), ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Server Address"));
                    }

                    objMTOM = new ALMTOMService();
                    objMTOM.Url = ALCommon.GetWebServiceURL(strUrlBui.ToString());

                    Status = objMTOM.GetOriginalFileDetails(JobPath, ref JobDetails);
                }
            }
            catch (Exception ex)
            {
                Status = "<ERRORCOLLECTION><ERROR><MESSAGE>" + ex.Message + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            return Status;
        }


        /// <summary>
        /// Writes AssetInfo into the job folder, overwriting an existing one, either directly or
        /// through the service. Once the file is present, GetPendingJobInfo stops listing that job.
        /// The local write returns null.
        /// </summary>
        public override string SaveJobAssetInfo(string JobPath, string AssetInfo, bool IsAccessible)
        {
            string assetInfoFileName = "AssetInfo";
            string Status = null;
            string catalogerInstalled = null;
            StringBuilder strBuilder = null;
            ALMTOMService objMTOM = null;
            try
            {
                if (IsAccessible)
                {
                    File.WriteAllText(Path.Combine(JobPath, assetInfoFileName), AssetInfo);
                }
                else
                {
                    catalogerInstalled = ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\", "CatalogerInstalled");
                    strBuilder = new StringBuilder(100);
                    if (catalogerInstalled.Equals("1"))
                    {
                        strBuilder.Append(FileTransferServiceName);
                    }
                    else
                    {
                        strBuilder.AppendFormat("{0}{1}/ALServices/ALMTOMWS.asmx", ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Communication Protocol"), ALCommon.ReadRegistryValue("SOFTWARE\\WELBEZA\\CATALOGER", "Server Address"));
                    }

                    objMTOM = new ALMTOMService();
                    objMTOM.Url = ALCommon.GetWebServiceURL(strBuilder.ToString());
                    Status = objMTOM.SaveJobAssetInfo(JobPath, AssetInfo);
                }
            }
            catch (Exception ex)
            {
                Status = "<ERRORCOLLECTION><ERROR><MESSAGE>" + ex.Message + "</MESSAGE></ERROR></ERRORCOLLECTION>";
            }
            return Status;
        }


        /// <summary>
        /// Copies a file into a job folder according to where it is present, matched
        /// case-insensitively. SOLUTION with the web-services registry flag "1" copies locally with
        /// overwrite. Otherwise a one-file list goes through SaveFile, and on success
        /// DestinationFilePath becomes the NEWPATH it produced. SERVICES and MEDIASERVER forward
        /// the call to the service. Any other value returns null without doing anything.
        /// </summary>
        public override string SaveFileToArtworkJobFolder(string SourceFilePath, ref string DestinationFilePath, string FilePresentOn, string SessionID, string UserID, string TenantName, string Language)
        {
            string servicesInstalled = null;            
            StringBuilder fileListXML = new StringBuilder();
            string fileName = null;
            string destinationPathExsact;            
            string strError = null;
            ALMTOMService objMTOM = null;
            
            switch (FilePresentOn.ToUpper())
            {
                case "SOLUTION":
                    servicesInstalled = ALCommon.ReadRegistryValue(Constants.REGISTRY_ROOT, Constants.REGISTRY_WEBSERVICES_KEY);
                    if (servicesInstalled == "1")
                    {
                        File.Copy(SourceFilePath, DestinationFilePath, true);
                    }
                    else
                    {
                        fileName = Path.GetFileName(SourceFilePath);

                        fileListXML.Append("<FILECOLLECTION>");
                        fileListXML.Append("<FILE>");
                        fileListXML.AppendFormat("<PATH>{0}</PATH>", ALCommon.TrimAndReplaceSpecialChars(SourceFilePath));
                        fileListXML.AppendFormat("<NAME>{0}</NAME>", ALCommon.TrimAndReplaceSpecialChars(fileName));
                        fileListXML.AppendFormat("<DESTINATIONPATH>{0}</DESTINATIONPATH>", ALCommon.TrimAndReplaceSpecialChars(DestinationFilePath));
                        fileListXML.Append("</FILE>");
                        fileListXML.Append("</FILECOLLECTION>");

                        destinationPathExsact = fileListXML.ToString();
                        // The list carries the PATH, NAME and DESTINATIONPATH fields that SaveFile
                        // reads. A non-empty result is returned as the error, with
                        // DestinationFilePath left as passed.
                        strError = SaveFile(ref destinationPathExsact);

                        if (!string.IsNullOrEmpty(strError))
                        {
                            break;
                        }
                        DestinationFilePath = ALCommon.GetInnerValue(ref destinationPathExsact, "<NEWPATH>", "</NEWPATH>");
                    }
                    break;

                case "SERVICES":

                    objMTOM = new ALMTOMService();
                    objMTOM.Url = GetWebServiceURL();
                    // The base class's CurrentLanguage is sent in place of the Language parameter,
                    // and FilePresentOn is forwarded as passed.
                    strError = objMTOM.SaveFileToArtworkJobFolder(
                            SourceFilePath,
                            ref DestinationFilePath,
                            FilePresentOn, SessionID, UserID,
                            TenantName,
                            CurrentLanguage);

                    break;

                case "MEDIASERVER":

                    objMTOM = new ALMTOMService();
                    objMTOM.Url = GetWebServiceURL();
                    strError = objMTOM.SaveFileToArtworkJobFolder(
                            SourceFilePath,
                            ref DestinationFilePath,
                            FilePresentOn, SessionID, UserID,
                            TenantName,
                            CurrentLanguage);
                    break;

            }

            return strError;

        }

        /// <summary>
        /// Makes a file available to the media server and reports its path there through
        /// DestinationFilePath. Registry flags for the media server and web services choose among
        /// three routes: reuse the source path, upload through SaveFile, or delegate to the
        /// service. MEDIASERVER and unknown values do nothing and return null.
        /// </summary>
        public override string SaveFileToMediaServer(string SourceFilePath, ref string DestinationFilePath, string FilePresentOn, string SessionID, string UserID, string TenantName, string Language)
        {
            string mediaServerInstalled = null; 
            string webServicesInstalled = null;
            StringBuilder fileListXML = new StringBuilder();
            string fileName;
            ALMTOMService objMTOM = null;
            string strError = null;
            
            fileName = Path.GetFileName(SourceFilePath);
            mediaServerInstalled = ALCommon.ReadRegistryValue(Constants.REGISTRY_ROOT, Constants.REGISTRY_MEDIASERVER_KEY);
            switch (FilePresentOn.ToUpper())
            {
                case "SOLUTION":
                    if (mediaServerInstalled == "1")
                    {
                        DestinationFilePath = SourceFilePath;
                    }
                    else
                    {                        
                        fileListXML.Append("<FILECOLLECTION>");
                        fileListXML.Append("<FILE>");
                        fileListXML.AppendFormat("<PATH>{0}</PATH>", ALCommon.TrimAndReplaceSpecialChars(SourceFilePath));
                        fileListXML.AppendFormat("<NAME>{0}</NAME>", ALCommon.TrimAndReplaceSpecialChars(fileName));
                        // DESTINATIONPATH is the source path itself, so the upload asks for the
                        // same path on the receiving side.
                        fileListXML.AppendFormat("<DESTINATIONPATH>{0}</DESTINATIONPATH>", ALCommon.TrimAndReplaceSpecialChars(SourceFilePath));
                        fileListXML.Append("</FILE>");
                        fileListXML.Append("</FILECOLLECTION>");

                        string fileStore = fileListXML.ToString();

                        // FileTransferServiceURL and MultiMachine are changed on the instance and
                        // not restored. Later calls on this object also go to the media server
                        // service in MultiMachine mode.
                        FileTransferServiceURL = ALCommon.GetWebServiceURL(Constants.ALMEDIASERVERMTOMWSNAME);
                        
                        MultiMachine = true;

                        strError = SaveFile(ref fileStore);

                        if (!string.IsNullOrEmpty(strError))
                        {
                            break;
                        }
                        DestinationFilePath = ALCommon.GetInnerValue(ref fileStore, "<NEWPATH>", "</NEWPATH>");
                    }
                    break;
                case "SERVICES":
                    webServicesInstalled = ALCommon.ReadRegistryValue(Constants.REGISTRY_ROOT, Constants.REGISTRY_WEBSERVICES_KEY);
                    // With both flags "1", the source path is reported back unchanged and no
                    // transfer happens.
                    if (mediaServerInstalled == "1" && webServicesInstalled == "1")
                    {
                        DestinationFilePath = SourceFilePath;
                        return null;
                    }

                    objMTOM = new ALMTOMService();
                    objMTOM.Url = GetWebServiceURL();
                    strError = objMTOM.SaveFileToMediaServer(
                            SourceFilePath,
                            ref DestinationFilePath,
                            FilePresentOn, SessionID, UserID,
                            TenantName,
                            CurrentLanguage);

                    break;

                case "MEDIASERVER":

                    break;
            }
            return strError;
        }

        /// <summary>
        /// Gives the endpoint for the file-transfer proxies: FileTransferServiceURL if set,
        /// otherwise the service name resolved by ALCommon.GetWebServiceURL. An empty result makes
        /// SaveFile and GetFile return "".
        /// </summary>
        private string GetWebServiceURL()
        {            
            if (!string.IsNullOrEmpty(FileTransferServiceURL))
            {
                return FileTransferServiceURL;
            }

            return ALCommon.GetWebServiceURL(FileTransferServiceName);
        }

        #endregion
    }
}
