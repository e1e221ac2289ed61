/*
 * Typed client of the file transfer service, which moves files between machines as byte arrays and
 * handles job folders on mount points. AppendChunk sends a file up one buffer at a time, and
 * GetFileSize plus DownloadChunk, with an offset and buffer size, read one back piece by piece. No
 * SOAP header is declared, so the methods that need a session take its parts as string parameters.
 * Void methods have no result element, so their first ref value is element 0 of the Invoke array,
 * not element 1.
 */
namespace Welbeza.WebServices.ALMTOMWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of ALServices/ALMTOMWS.asmx, the file transfer between machines in chunks.
    /// Only the web methods the parts call are here. Callers set Url, normally from
    /// ALCommon.GetWebServiceURL("ALMTOMWS").
    /// </summary>
    [WebServiceBinding(Name = "ALMTOMServiceSoap", Namespace = WebServiceNamespace.Value)]
    public class ALMTOMService : SoapHttpClientProtocol
    {
        private const string Ns = WebServiceNamespace.Value;

        [SoapDocumentMethod(Ns + "AppendChunk", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void AppendChunk(string FileName, byte[] Buffer, long Offset, int BytesRead, ref string FilePath)
        {
            // Void, so results[0] is the ref FilePath rather than a result. The byte[] is
            // serialized as base64, which grows it by a third: a 4,096-byte buffer travels as
            // 5,464 characters.
            object[] results = this.Invoke("AppendChunk", new object[] { FileName, Buffer, Offset, BytesRead, FilePath });
            FilePath = (string)results[0];
        }

        [SoapDocumentMethod(Ns + "DownloadChunk", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public byte[] DownloadChunk(string FilePath, long Offset, int BufferSize)
        {
            // Offset is long and BufferSize int; Offset has the same type as the size GetFileSize
            // returns.
            return (byte[])this.Invoke("DownloadChunk", new object[] { FilePath, Offset, BufferSize })[0];
        }

        [SoapDocumentMethod(Ns + "GetFileSize", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public long GetFileSize(string FilePath)
        {
            return (long)this.Invoke("GetFileSize", new object[] { FilePath })[0];
        }

        [SoapDocumentMethod(Ns + "FileExists", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool FileExists(string FilePath)
        {
            return (bool)this.Invoke("FileExists", new object[] { FilePath })[0];
        }

        [SoapDocumentMethod(Ns + "FolderExists", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public bool FolderExists(string FolderPath)
        {
            return (bool)this.Invoke("FolderExists", new object[] { FolderPath })[0];
        }

        [SoapDocumentMethod(Ns + "DeleteFile", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void DeleteFile(string FilePath)
        {
            // The response carries nothing the client reads, and a server fault surfaces as a
            // SoapException from Invoke.
            this.Invoke("DeleteFile", new object[] { FilePath });
        }

        [SoapDocumentMethod(Ns + "GetFiles", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetFiles(string[] FileNames, out FileResponse[] Files)
        {
            // The whole array of names goes as one parameter. FileResponse items come back as
            // element 1, each holding a name and base64-decoded bytes.
            object[] results = this.Invoke("GetFiles", new object[] { FileNames });
            Files = (FileResponse[])results[1];
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "SubmitJobToFileConverter", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string SubmitJobToFileConverter(ref string InputXML, string JobPath)
        {
            // The ref XML comes first in the request and JobPath second, matching the signature;
            // the returned XML in element 1 replaces InputXML.
            object[] results = this.Invoke("SubmitJobToFileConverter", new object[] { InputXML, JobPath });
            InputXML = (string)results[1];
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "PrepareFilesForJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void PrepareFilesForJob(ref string FileListXML, string UserName, string MountPoint)
        {
            object[] results = this.Invoke("PrepareFilesForJob", new object[] { FileListXML, UserName, MountPoint });
            // Void with one ref, so the file list comes back as element 0.
            FileListXML = (string)results[0];
        }

        [SoapDocumentMethod(Ns + "MoveJob", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public void MoveJob(string FileName, byte[] Buffer, long Offset, int BytesRead, string JobName, string SubFolderName, string MountPoint, string UserName)
        {
            // Takes the same chunk fields as AppendChunk plus job, subfolder, mount point and
            // user, and nothing is read from the response.
            this.Invoke("MoveJob", new object[] { FileName, Buffer, Offset, BytesRead, JobName, SubFolderName, MountPoint, UserName });
        }

        [SoapDocumentMethod(Ns + "GetPendingJobInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetPendingJobInfo(string MountPoint, string UserName, ref string PendingJobCollection)
        {
            object[] results = this.Invoke("GetPendingJobInfo", new object[] { MountPoint, UserName, PendingJobCollection });
            PendingJobCollection = (string)results[1];
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "GetOriginalFileDetails", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string GetOriginalFileDetails(string JobPath, ref string JobDetails)
        {
            object[] results = this.Invoke("GetOriginalFileDetails", new object[] { JobPath, JobDetails });
            JobDetails = (string)results[1];
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "SaveJobAssetInfo", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string SaveJobAssetInfo(string JobPath, string AssetInfo)
        {
            return (string)this.Invoke("SaveJobAssetInfo", new object[] { JobPath, AssetInfo })[0];
        }

        [SoapDocumentMethod(Ns + "SaveFileToArtworkJobFolder", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string SaveFileToArtworkJobFolder(string SourceFilePath, ref string DestinationFilePath, string FilePresentOn, string SessionID, string UserID, string TenantName, string Language)
        {
            // Session and user ids are strings here, unlike the ulong fields of the header
            // classes, so a caller passing header values converts them, for example 42UL to "42".
            // The destination path is replaced by element 1.
            object[] results = this.Invoke("SaveFileToArtworkJobFolder", new object[] { SourceFilePath, DestinationFilePath, FilePresentOn, SessionID, UserID, TenantName, Language });
            DestinationFilePath = (string)results[1];
            return (string)results[0];
        }

        [SoapDocumentMethod(Ns + "SaveFileToMediaServer", RequestNamespace = Ns, ResponseNamespace = Ns)]
        public string SaveFileToMediaServer(string SourceFilePath, ref string DestinationFilePath, string FilePresentOn, string SessionID, string UserID, string TenantName, string Language)
        {
            // Same parameters and order as SaveFileToArtworkJobFolder, so a call can switch
            // targets by method name alone. The destination path is replaced by element 1.
            object[] results = this.Invoke("SaveFileToMediaServer", new object[] { SourceFilePath, DestinationFilePath, FilePresentOn, SessionID, UserID, TenantName, Language });
            DestinationFilePath = (string)results[1];
            return (string)results[0];
        }
    }

    /// <summary>
    /// A file returned by GetFiles: its name and its content.
    /// </summary>
    [XmlType(Namespace = WebServiceNamespace.Value)]
    public class FileResponse
    {
        /// <summary>
        /// XmlSerializer maps these fields to elements of the same spelling, so renaming them would
        /// leave both unset after deserialization.
        /// </summary>
        public string FILENAME;
        public byte[] FILEDATA;
    }
}
