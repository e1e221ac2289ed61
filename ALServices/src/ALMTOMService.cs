using System;
using System.IO;
using System.Web.Services;
using Welbeza.Services.Engines;
using Welbeza.WebServices;
using FileResponse = Welbeza.WebServices.ALMTOMWS.FileResponse;

namespace Welbeza.ALServices
{
    /// <summary>
    /// ALMTOMWS.asmx and ALMEDIASERVERMTOMWS.asmx: files on this machine's disk, sent and fetched in chunks by 004's
    /// MTOMFileTransfer (Buffer travels as base64 in the SOAP message). Paths are this machine's paths, as the callers
    /// send them. Methods answering a string return null on success and the error XML otherwise; the others fail with
    /// a SOAP fault, which the callers catch.
    /// </summary>
    [WebService(Namespace = WebServiceNamespace.Value)]
    [WebServiceBinding(Name = "ALMTOMServiceSoap", Namespace = WebServiceNamespace.Value)]
    public class ALMTOMService : WebService
    {
        /// <summary>
        /// Writes BytesRead bytes of Buffer at Offset of FilePath; Offset 0 starts the file anew. An empty FilePath
        /// gets a new folder under this machine's temp folder, holding FileName; FilePath then tells the caller where
        /// the file is, and the caller sends it with the next chunks.
        /// </summary>
        [WebMethod]
        public void AppendChunk(string FileName, byte[] Buffer, long Offset, int BytesRead, ref string FilePath)
        {
            ulong ulFolderID = 0;
            if (string.IsNullOrEmpty(FilePath))
            {
                ALCommon.GenerateUniqueID(ref ulFolderID);
                FilePath = Path.Combine(ALCommon.GetTempPath(), ulFolderID.ToString(), FileName);
            }
            if (Offset == 0 && FilePath.LastIndexOfAny(new char[] { '\\', '/' }) > 0)
            {
                Directory.CreateDirectory(FilePath.Substring(0, FilePath.LastIndexOfAny(new char[] { '\\', '/' })));
            }
            using (FileStream objStream = new FileStream(FilePath, Offset == 0 ? FileMode.Create : FileMode.Open, FileAccess.Write))
            {
                objStream.Seek(Offset, SeekOrigin.Begin);
                objStream.Write(Buffer, 0, BytesRead);
            }
        }

        /// <summary>
        /// Up to BufferSize bytes of FilePath from Offset on; fewer at the end of the file.
        /// </summary>
        [WebMethod]
        public byte[] DownloadChunk(string FilePath, long Offset, int BufferSize)
        {
            byte[] objBuffer = new byte[BufferSize];
            int iRead = 0;
            using (FileStream objStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                objStream.Seek(Offset, SeekOrigin.Begin);
                iRead = objStream.Read(objBuffer, 0, BufferSize);
            }
            Array.Resize(ref objBuffer, iRead);
            return objBuffer;
        }

        [WebMethod]
        public long GetFileSize(string FilePath)
        {
            return new FileInfo(FilePath).Length;
        }

        [WebMethod]
        public bool FileExists(string FilePath)
        {
            return File.Exists(FilePath);
        }

        [WebMethod]
        public bool FolderExists(string FolderPath)
        {
            return Directory.Exists(FolderPath);
        }

        /// <summary>
        /// The whole content of each file named, in the order asked.
        /// </summary>
        [WebMethod]
        public string GetFiles(string[] FileNames, out FileResponse[] Files)
        {
            Files = new FileResponse[FileNames.Length];
            try
            {
                for (int i = 0; i < FileNames.Length; i++)
                {
                    Files[i] = new FileResponse();
                    Files[i].FILENAME = FileNames[i];
                    Files[i].FILEDATA = File.ReadAllBytes(FileNames[i]);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }

        /// <summary>
        /// Hands a job to the file converter: makes the job folder JobPath and puts the job (InputXML, whose INPUTFILE
        /// the caller has uploaded here) into it as FILECONVERTERINPUT.XML. The caller then waits for the converter's
        /// JobPath\FILECONVERTEROUTPUT.XML.
        /// </summary>
        [WebMethod]
        public string SubmitJobToFileConverter(ref string InputXML, string JobPath)
        {
            try
            {
                Directory.CreateDirectory(JobPath);
                File.WriteAllText(JobPath + "\\FILECONVERTERINPUT.XML", InputXML);
                return null;
            }
            catch (Exception ex)
            {
                return ALEngineError.PrepareExceptionXML(ex);
            }
        }
    }
}
