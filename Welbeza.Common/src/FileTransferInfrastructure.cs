namespace Welbeza
{
    using System;
    using System.Configuration;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Dispatches file transfer operations to the configured file transfer implementation.
    /// </summary>
    public class FileTransferInfrastructure
    {
        #region VARIABLE DECLARATION

        /// <summary>
        /// assembly name fully qualified with path
        /// </summary>
        private string m_AssemblyName;

        /// <summary>
        /// Collection of Path where the file is present.
        /// </summary>
        private string m_GetFilePath;

        /// <summary>
        /// Name of the file to be downloaded
        /// </summary>
        private string m_DownloadFileName;

        /// <summary>
        /// array to hold the paramenter used to create the instance
        /// </summary>
        private object[] m_Parameter;

        /// <summary>
        /// boolean value to decide weather the deployment is multimachine or not
        /// </summary>
        private bool m_MultiMachine;

        /// <summary>
        /// Name of the service used to call the file transfer operations
        /// </summary>
        private string m_FileTransferServiceName;

        /// <summary>
        /// Flag to decide if a copy of the files has to be maintained on Web service machine or not
        /// </summary>
        private bool m_MaintainCopyOnWSMachine;

        /// <summary>
        /// property to decide whether to use the media server or the mt/om web service.
        /// </summary>
        private bool m_UseMediaServer;

        /// <summary>
        /// property to decide to consume which service.
        /// </summary>
        private ServiceName m_ToUseServiceName;

        /// <summary>
        /// Service name to be consumes for File Transfer
        /// </summary>
        private string m_ToUseServiceURL;
        #endregion

        #region PROPERTIES

        /// <summary>
        /// property to decide wether to use the media server or the mt/om web service.
        /// </summary>
        public bool UseMediaServer
        {
            get
            {
                return this.m_UseMediaServer;
            }

            set
            {
                this.m_UseMediaServer = value;
                // Turning the media server on forces multi-machine mode regardless of the
                // DeploymentMode setting, because that path always goes through a remote service.
                if (this.m_UseMediaServer)
                {
                    this.m_MultiMachine = true;
                    this.m_FileTransferServiceName = "ALMEDIASERVERMTOMWS";
                }
                else
                {
                    // Turning it off re-reads DeploymentMode from configuration, so the
                    // multi-machine flag goes back to the configured value instead of staying
                    // forced on.
                    this.initConfiguration();
                    this.m_FileTransferServiceName = "ALMTOMWS";
                }
            }
        }
        /// <summary>
        /// property to decide to consume which service.
        /// </summary>
        public ServiceName ToUseServiceName
        {
            get
            {
                return this.m_ToUseServiceName;
            }

            set
            {
                this.m_ToUseServiceName = value;
                // Values outside the two enum members fall through with no change to the service
                // name or the multi-machine flag.
                switch(this.m_ToUseServiceName)
                {
                    case ServiceName.ALMTOMWS:
                        this.initConfiguration();
                        this.m_FileTransferServiceName = "ALMTOMWS";
                        break;
                    case ServiceName.ALMEDIASERVERMTOMWS:
                        // Goes through the UseMediaServer setter so the media server case also
                        // forces multi-machine mode and sets the service name.
                        this.UseMediaServer = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Service name to be consumes for File Transfer
        /// </summary>
        public string ToUseServiceURL
        {
            get 
            {
                return this.m_ToUseServiceURL;
            }

            set 
            {
                // Setting an explicit service URL implies a remote call, so multi-machine mode is
                // forced on even when configuration says otherwise.
                this.m_MultiMachine = true;
                this.m_ToUseServiceURL = value;
            }
        }
 
        /// <summary>
        /// Service name to be consumes for File Transfer
        /// </summary>
        public string FileTransferServiceName
        {
            get
            {
                return this.m_FileTransferServiceName;
            }

            set
            {
                this.m_FileTransferServiceName = value;
            }
        }

        /// <summary>
        /// Flag to decide if a copy of the files has to be maintained on Web service machine or not
        /// </summary>
        public bool MaintainCopyOnWSMachine
        {
            get
            {
                return this.m_MaintainCopyOnWSMachine;
            }

            set
            {
                this.m_MaintainCopyOnWSMachine = value;
            }
        }

        /// <summary>
        /// Collection of Path where the file is present.
        /// </summary>
        public string GetFilePath
        {
            get
            {
                return this.m_GetFilePath;
            }

            set
            {
                this.m_GetFilePath = value;
                // Re-reads configuration on every assignment, but keeps any multi-machine flag
                // forced on by UseMediaServer or ToUseServiceURL.
                bool wasMultiMachine = this.m_MultiMachine;
                initConfiguration();
                this.m_MultiMachine = this.m_MultiMachine || wasMultiMachine;
            }
        }

        /// <summary>
        /// Name of the file to be downloaded
        /// </summary>
        public string DownloadFileName
        {
            get
            {
                return this.m_DownloadFileName;
            }

            set
            {
                this.m_DownloadFileName = value;
            }
        }

        #endregion

        #region ENUMERATION
        public enum ServiceName : int
        {
            ALMTOMWS = 0,
            ALMEDIASERVERMTOMWS = 1
        }
        #endregion

        #region INITIALIZER
        /// <summary>
        /// Parameter sessionID will be set only if the Service is mediaserver
        /// </summary>
        public FileTransferInfrastructure(string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            // The order of these four values must match the constructor parameters of the provider
            // type, because Activator.CreateInstance picks the constructor by argument count and
            // types.
            this.m_Parameter = new object[4];
            this.m_Parameter[0] = SessionID;
            this.m_Parameter[1] = UserID;
            this.m_Parameter[2] = TenantName;
            this.m_Parameter[3] = CurrentLanguage;
            this.m_UseMediaServer = false;
            // Going through the setter initialises the service name to ALMTOMWS and loads the
            // assembly name and deployment mode from configuration.
            this.ToUseServiceName = ServiceName.ALMTOMWS;
            this.m_DownloadFileName = "";
            // This call repeats the configuration load the setter above has already done.
            this.initConfiguration();                                 
        }
        #endregion

        #region CLASS METHODS

        /// <summary>
        /// This method is used to check the mode of deployment and MTOM parameters and retrieve the corresponding file.
        /// </summary>
        /// <param name="FileListXML">Collection of files contained in an XML string with values [FileName, FilePath, FilePresentOn, JobPath, JobPathPresentOn]</param>
        /// <returns>XML String containing both success and failure information of request </returns>
        public string GetFile(ref string FileListXML)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;
            string SuccessNFailureXMLAfterUpload = null;
            StringBuilder errMessage = null;
            string strRes;

            try
            {
                // The provider assembly is loaded from the UploadAssemblyName setting on each
                // call; if the setting is missing, m_AssemblyName is null and the catch below
                // returns an error XML instead of throwing.
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    // Only direct subclasses of FileTransferBase match, and the first match in
                    // GetTypes order wins. A type deriving through an intermediate class is
                    // skipped.
                    if (SelectedType.BaseType.FullName == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                // If no type matched, TypeToUse is null and CreateInstance throws, so the caller
                // gets an error XML through the catch, not the "not found" message.
                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    // The state is copied onto a new provider instance on every call, so settings
                    // changed on this object take effect on the next operation.
                    FileTransferClass.MultiMachine = m_MultiMachine;
                    FileTransferClass.MaintainCopyOnWSMachine = m_MaintainCopyOnWSMachine;
                    FileTransferClass.FileTransferServiceName = m_FileTransferServiceName;
                    FileTransferClass.FileTransferServiceURL = m_ToUseServiceURL;
                    // GetFilePath and DownloadFileName are passed only by GetFile and
                    // GetPreviewFile; the other operations do not hand them to the provider.
                    FileTransferClass.GetFilePath = GetFilePath;
                    FileTransferClass.DownloadFileName = m_DownloadFileName;
                    SuccessNFailureXMLAfterUpload = FileTransferClass.GetFile(ref FileListXML);
                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {

                errMessage = new StringBuilder();
                // The exception message goes into the XML without escaping, so a message holding <
                // or & can make the returned XML malformed.
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                strRes = errMessage.ToString();
                return strRes;
            }

            return SuccessNFailureXMLAfterUpload;
        }

        /// <summary>
        /// This method is used to check the mode of deployment and MTOM parameters and retrieve the preview file.
        /// </summary>
        /// <param name="FileListXML">Collection of files contained in an XML string with values [FileName, FilePath, FilePresentOn, JobPath, JobPathPresentOn]</param>
        /// <returns>XML String containing both success and failure information of request </returns>
        public string GetPreviewFile(ref string FileListXML)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;
            string SuccessNFailureXMLAfterUpload = null;
            StringBuilder errMessage = null;
            string strRes;

            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    // GetFile and GetPreviewFile compare BaseType.FullName while the other methods
                    // compare BaseType.ToString(); for a non-generic base type both give
                    // "Welbeza.FileTransferBase".
                    if (SelectedType.BaseType.FullName == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }



                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    FileTransferClass.MultiMachine = m_MultiMachine;
                    // MaintainCopyOnWSMachine is not passed to the provider here, unlike in
                    // GetFile.
                    FileTransferClass.FileTransferServiceName = m_FileTransferServiceName;
                    FileTransferClass.FileTransferServiceURL = m_ToUseServiceURL;
                    FileTransferClass.GetFilePath = GetFilePath;
                    FileTransferClass.DownloadFileName = m_DownloadFileName;
                    SuccessNFailureXMLAfterUpload = FileTransferClass.GetPreviewFile(ref FileListXML);

                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {

                errMessage = new StringBuilder();
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                strRes = errMessage.ToString();
                return strRes;
            }

            return SuccessNFailureXMLAfterUpload;
        }

    /// <summary>
    /// This method is used to check the mode of deployment and MTOM parameters and save the corresponding file.
    /// </summary>
    /// <param name="FileListXML">Collection of files contained in an XML string with values [FileName, FilePath, FilePresentOn, JobPath, JobPathPresentOn]</param>
    /// <returns>XML String containing both success and failure information of request </returns>
        public string SaveFile(ref string FileListXML)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;
            string SuccessNFailureXMLAfterUpload = null;
            StringBuilder errMessage = null;
            string strRes;

            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    // Same provider lookup as in GetFile; the first direct subclass of
                    // FileTransferBase is used.
                    if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                // The properties are set before the null check below, so a null instance would
                // throw here and end in the catch's error XML.
                FileTransferClass.MultiMachine = m_MultiMachine;
                FileTransferClass.FileTransferServiceName = m_FileTransferServiceName;
                FileTransferClass.FileTransferServiceURL = m_ToUseServiceURL;
                if (FileTransferClass != null)
                {
                    SuccessNFailureXMLAfterUpload = FileTransferClass.SaveFile(ref FileListXML);
                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {
                errMessage = new StringBuilder();
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                strRes = errMessage.ToString();
                return strRes;
            }

            return SuccessNFailureXMLAfterUpload;
        }

    /// <summary>
    /// This method is used to check the mode of deployment and MTOM parameters and Move the corresponding file.
    /// </summary>
    /// <param name="FileListXML">Collection of files contained in an XML string with values [FileName, FilePath, FilePresentOn, JobPath, JobPathPresentOn]</param>
    /// <param name="MountPoint">Mounting point for the machine hosting the Web Service</param>
    /// <returns>XML String containing both success and failure information of request </returns>
        public string MoveJob(ref string FileListXML, string MountPoint, string UserName)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;
            string SuccessNFailureXMLAfterUpload = null;
            StringBuilder errMessage = null;
            string strRes;

            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                // MoveJob sets no multi-machine, service name or URL on the provider, so it runs
                // with the provider's own defaults.
                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    // MountPoint and UserName are passed through unchanged; FileListXML is by ref,
                    // so the provider may rewrite the caller's string.
                    SuccessNFailureXMLAfterUpload = FileTransferClass.MoveJob(ref FileListXML, MountPoint, UserName);
                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {
                errMessage = new StringBuilder();
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                strRes = errMessage.ToString();
                return strRes;
            }

            return SuccessNFailureXMLAfterUpload;
        }

        #endregion

        #region PRIVATE METHOD

        /// <summary>
        /// This method is used to pull parameters from web config into the class variables.
        /// </summary>
        private void initConfiguration()
        {
            try
            {
                // A missing UploadAssemblyName leaves m_AssemblyName null; every operation then
                // fails inside its own try when the assembly is loaded.
                m_AssemblyName = System.Configuration.ConfigurationManager.AppSettings["UploadAssemblyName"];
                try
                {
                    if (System.Configuration.ConfigurationManager.AppSettings["DeploymentMode"] != null)
                    {
                        // Only "MULTI", in any letter case, turns on multi-machine mode; any other
                        // value or a missing key means single machine.
                        if (System.Configuration.ConfigurationManager.AppSettings["DeploymentMode"].ToString().ToUpper() == "MULTI")
                        {
                            m_MultiMachine = true;
                        }
                        else
                        {
                            m_MultiMachine = false;
                        }

                    }
                    else
                    {
                        m_MultiMachine = false;
                    }
                }
                catch (Exception ex)
                {
                    m_MultiMachine = false;
                    // The flag is reset to single machine before rethrowing. `throw ex` resets the
                    // stack trace to this point.
                    throw ex;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion


        # region MediaServer

        /// <summary>
        /// This method is to check the mode of deployment and transact with media server or mt/om web service accordingly.
        /// It will then check for the mode of deployment and MTOM parameters and submit artwork for pdf conversion.
        /// </summary>
        /// <param name="InputXML">Input collection passed to the method represented in XML format.</param>
        /// <param name="JobPath">Logical path for the job corresponding to which the original artwork will be converted.Related columns:alworkflowjob.jobpath </param>
        /// <param name="DestinationFilePath">Destination path for the converted file.</param>
        /// <returns>XML String containing either the result as a collection of query results from a media server for document details or error message.</returns>
        public string SubmitJobToFileConverter(ref string InputXML, string JobPath, string DestinationFilePath)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;
            string FileCollectionWithDetails = null;
            StringBuilder errMessage = null;
            string strRes;

            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    // This returns plain text, not XML: on failure the caller gets the bare
                    // exception message or the "not found" text with no ERROR wrapper.
                    FileCollectionWithDetails = FileTransferClass.SubmitJobToFileConverter(ref InputXML, JobPath, DestinationFilePath);
                }
                else
                {
                    // Unlike the other operations, this failure text has no XML envelope.
                    FileCollectionWithDetails = "File transfer object Not found.";
                }
            }
            catch (Exception ex)
            {
                errMessage = new StringBuilder();
                errMessage.AppendFormat("{0}", ex.Message);
                strRes = errMessage.ToString();
                return strRes;
            }

            return FileCollectionWithDetails;
        }

        #endregion

        #region Welbeza Helper

        /// <summary>
        /// Function to check  if the given folder exists.
        /// </summary>
        /// <param name="FolderPath">Folder  which needs to be checked.</param>
        /// <param name="MTOMWSUrl">URL of the MTOM web service.</param>
        /// <returns>Boolean value </returns>
        public bool IsFolderExists(string FolderPath, string MTOMWSUrl)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;

            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    // MTOMWSUrl goes directly to the provider; the service URL and multi-machine
                    // flag held by this object are not set on it.
                    return FileTransferClass.IsFolderExists(FolderPath, MTOMWSUrl);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing provider assembly, reports false, so it looks
                // the same as a folder that does not exist.
                return false;
            }

        }

        /// <summary>
        /// Function to check  if the given file exists.
        /// </summary>
        /// <param name="FilePath">file  which needs to be checked.</param>
        /// <param name="MTOMWSUrl">URL of the MTOM web service.</param>
        /// <returns>Boolean value </returns>
        public bool IsFileExists(string FilePath, string MTOMWSUrl)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;

            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    return FileTransferClass.IsFileExists(FilePath, MTOMWSUrl);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Load and lookup failures also return false, the same as a missing file.
                return false;
            }

        }

        /// <summary>
        /// This method retrieves the pending job information.
        /// </summary>
        /// <param name="MountPoint">Out Put path</param>
        /// <param name="UserName">User Name</param>
        /// <param name="PendingJobCollection">Pending job details</param>
        public string GetPendingJobInfo(string MountPoint, string UserName, ref string PendingJobCollection, bool IsAccessible)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;
            string SuccessNFailureXMLAfterUpload = null;
            StringBuilder errMessage = null;
            string strRes;
            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    // PendingJobCollection is by ref and filled by the provider; the return value
                    // holds only the success or error XML.
                    SuccessNFailureXMLAfterUpload = FileTransferClass.GetPendingJobInfo(MountPoint, UserName, ref PendingJobCollection, IsAccessible);
                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {
                // The capacity of 50 is only an initial buffer size; longer messages still fit
                // because StringBuilder grows.
                errMessage = new StringBuilder(50);
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                strRes = errMessage.ToString();
                return strRes;
            }
            return SuccessNFailureXMLAfterUpload;
        }

        /// <summary>
        /// This method returns the original file information.
        /// </summary>
        public string GetOriginalFileDetails(string JobPath, ref string JobDetails, bool IsAccessible)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;

            string SuccessNFailureXMLAfterUpload = null;
            StringBuilder errMessage = null;
            string strRes;
            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    // JobDetails is by ref and filled by the provider.
                    SuccessNFailureXMLAfterUpload = FileTransferClass.GetOriginalFileDetails(JobPath, ref JobDetails, IsAccessible);
                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {
                errMessage = new StringBuilder(50);
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                strRes = errMessage.ToString();
                return strRes;
            }
            return SuccessNFailureXMLAfterUpload;
        }

        /// <summary>
        /// To save the job asset info.
        /// </summary>
        public string SaveJobAssetInfo(string JobPath, string AssetInfo, bool IsAccessible)
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;
            string SuccessNFailureXMLAfterUpload = null;
            StringBuilder errMessage = null;
            string strRes;
            try
            {
                AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
                TypeCollection = AssemblyToUse.GetTypes();
                foreach (Type SelectedType in TypeCollection)
                {
                    if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                    {
                        TypeToUse = SelectedType;
                        break;
                    }
                }

                FileTransferClass = ((FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter)));
                if (FileTransferClass != null)
                {
                    // The provider is created without the multi-machine flag, service name or URL.
                    SuccessNFailureXMLAfterUpload = FileTransferClass.SaveJobAssetInfo(JobPath, AssetInfo, IsAccessible);
                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {
                errMessage = new StringBuilder(50);
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                strRes = errMessage.ToString();
                return strRes;
            }
            return SuccessNFailureXMLAfterUpload;
        }


        /// <summary>
        /// This method is to check the mode of deployment and transact with media server or mt/om web service accordingly.
        /// This method is used to save the file in Artwork Job folder
        /// </summary>
        /// <param name="SourceFilePath">Source path of the file</param>
        /// <param name="DestinationFilePath">destination path of the file</param>
        /// <returns>Fullpath of the file uploaded</returns>
        public string SaveFileToArtworkJobFolder(string SourceFilePath, ref string DestinationFilePath, string FilePresentOn, string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            string SuccessNFailureXMLAfterUpload = null;            
            FileTransferBase FileTransferClass = null;

            try
            {
                // GetFileTransferObject sets multi-machine, service name and URL, but not
                // MaintainCopyOnWSMachine, GetFilePath or DownloadFileName.
                FileTransferClass = GetFileTransferObject();
                if (FileTransferClass != null)
                {
                    // The session, user, tenant and language are passed again here, apart from the
                    // copies given to the provider constructor in m_Parameter.
                    SuccessNFailureXMLAfterUpload = FileTransferClass.SaveFileToArtworkJobFolder(SourceFilePath, ref DestinationFilePath, FilePresentOn, SessionID, UserID, TenantName, CurrentLanguage);
                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {
                StringBuilder errMessage = new StringBuilder(50);
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                return errMessage.ToString();

            }
            return SuccessNFailureXMLAfterUpload;
        }

        /// <summary>
        /// This method is to check the mode of deployment and transact with media server or mt/om web service accordingly.
        /// This method is used to save the file in MediaServer folder
        /// </summary>
        /// <param name="SourceFilePath">Source path of the file</param>
        /// <param name="DestinationFilePath">destination path of the file</param>
        /// <returns>Fullpath of the file uploaded</returns>
        public string SaveFileToMediaServer(string SourceFilePath, ref string DestinationFilePath, string FilePresentOn, string SessionID, string UserID, string TenantName, string CurrentLanguage)
        {
            string SuccessNFailureXMLAfterUpload = null;            
            FileTransferBase FileTransferClass = null;

            try
            {
                // Built the same way as in SaveFileToArtworkJobFolder; errors in the lookup are
                // caught below and returned as error XML.
                FileTransferClass = GetFileTransferObject();
                if (FileTransferClass != null)
                {
                    SuccessNFailureXMLAfterUpload = FileTransferClass.SaveFileToMediaServer(SourceFilePath, ref DestinationFilePath, FilePresentOn, SessionID, UserID, TenantName, CurrentLanguage);
                }
                else
                {
                    SuccessNFailureXMLAfterUpload = "<ERROR><MESSAGE>File transfer object Not found.</MESSAGE></ERROR>";
                }
            }
            catch (Exception ex)
            {
                StringBuilder errMessage = new StringBuilder(50);
                errMessage.AppendFormat("<ERROR><MESSAGE>{0}</MESSAGE></ERROR>", ex.Message);
                return errMessage.ToString();

            }
            return SuccessNFailureXMLAfterUpload;
        }

        /// <summary>
        /// This shared lookup throws on any failure and never returns null. If no type matches,
        /// CreateInstance throws on the null type, so callers' null checks never fire.
        /// </summary>
        private FileTransferBase GetFileTransferObject()
        {
            Type[] TypeCollection = null;
            Type TypeToUse = null;
            Assembly AssemblyToUse = null;
            FileTransferBase FileTransferClass = null;            

            AssemblyToUse = Assembly.LoadFrom(m_AssemblyName.ToString());
            TypeCollection = AssemblyToUse.GetTypes();
            foreach (Type SelectedType in TypeCollection)
            {
                if (SelectedType.BaseType.ToString() == "Welbeza.FileTransferBase")
                {
                    TypeToUse = SelectedType;
                    break;
                }
            }

            // Creates a new provider on each call with the four session values from the
            // constructor.
            FileTransferClass = (FileTransferBase)(Activator.CreateInstance(TypeToUse, m_Parameter));
            FileTransferClass.MultiMachine = m_MultiMachine;
            FileTransferClass.FileTransferServiceName = m_FileTransferServiceName;
            FileTransferClass.FileTransferServiceURL = m_ToUseServiceURL;
            return FileTransferClass;
        }
        #endregion
    }
}
