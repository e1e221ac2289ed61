using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using Welbeza;
using Welbeza.CustomControls;

namespace UploadComponent
{
    /// <summary>
    /// The state of one upload while the module streams it: bytes read of the request's length, a note (its
    /// failure), and whether the module is done with it. Kept in the application's cache under its ID.
    /// </summary>
    public class StateInfo
    {
        public int ID;
        public long BytesRead;
        public long BytesTotal;
        public string Note;
        public bool Finished;
    }

    /// <summary>
    /// What the progress page shows of one upload, by its ID.
    /// </summary>
    public class Progress
    {
        private static readonly Random m_Random = new Random();
        private StateInfo m_State;

        public Progress(int ID)
        {
            m_State = ProgressUtils.GetState(ID);
        }

        // A new upload ID, for the form to post with and the progress page to ask for.
        public static int UniqueID()
        {
            lock (m_Random)
            {
                return m_Random.Next(1, int.MaxValue);
            }
        }

        // False until the module has begun reading the upload.
        public bool Started
        {
            get { return m_State != null; }
        }

        public int ID
        {
            get { return m_State == null ? 0 : m_State.ID; }
        }

        public long BytesRead
        {
            get { return m_State == null ? 0 : m_State.BytesRead; }
        }

        public long BytesTotal
        {
            get { return m_State == null ? 0 : m_State.BytesTotal; }
        }

        public int PercentDone
        {
            get { return (m_State == null || m_State.BytesTotal <= 0) ? 0 : (int)(m_State.BytesRead * 100 / m_State.BytesTotal); }
        }

        public string Note
        {
            get { return m_State == null ? null : m_State.Note; }
        }

        public bool Finished
        {
            get { return m_State != null && m_State.Finished; }
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        public Progress State;
    }

    public class Log
    {
        public static void ExceptionDetails(Exception ex)
        {
            ALCommon.WriteLog(string.Empty, "UploadComponent", "Upload", string.Empty, ex.ToString());
        }
    }

    /// <summary>
    /// Streams a multipart/form-data request body: each file goes to a temp file (UploadedFile), the other fields
    /// are handed back to ASP.NET for the page, and every read from the network counts in the upload's state.
    /// </summary>
    public class ProgressUtils
    {
        private const string CacheKeyPrefix = "UploadComponent.State.";

        // The state of the upload UploadID names (a new ID when it names none), kept for an hour after its last read.
        public static StateInfo CreateState(string UploadID)
        {
            StateInfo objState = new StateInfo();
            if (!int.TryParse(UploadID, out objState.ID))
            {
                objState.ID = Progress.UniqueID();
            }
            HttpRuntime.Cache.Insert(CacheKeyPrefix + objState.ID, objState, null, Cache.NoAbsoluteExpiration, TimeSpan.FromHours(1));
            return objState;
        }

        internal static StateInfo GetState(int ID)
        {
            return HttpRuntime.Cache[CacheKeyPrefix + ID] as StateInfo;
        }

        // Reads the request body of App's request (when it is multipart/form-data) and leaves its files for Upload.Files.
        // With DumpPath, the raw body is also written to a file of that name in the temp directory.
        internal static void DoUpload(ProgressModule Module, HttpApplication App, StateInfo State, Settings Info, string DumpPath)
        {
            HttpRequest objRequest = App.Request;
            Match objBoundary = Regex.Match(objRequest.ContentType, "^multipart/form-data;.*boundary=\"?([^\";]+)", RegexOptions.IgnoreCase);
            if (!objBoundary.Success)
            {
                return;
            }
            State.BytesTotal = objRequest.ContentLength;
            MemoryStream objForm = new MemoryStream();
            UploadedFileCollection objFiles = new UploadedFileCollection();
            Stream objDump = null;
            try
            {
                if (DumpPath != null)
                {
                    // Its name only (either separator: MONO_IOMAP reads '\\' as one), so that it stays in the temp directory
                    objDump = new FileStream(Path.Combine(Info.Advanced.TempDirectory, DumpPath.Substring(DumpPath.LastIndexOfAny(new char[] { '/', '\\' }) + 1)), FileMode.Create);
                }
                ReadParts(new ProgressReader(objRequest.GetBufferlessInputStream(), Module, State, objDump), objBoundary.Groups[1].Value,
                          objRequest.ContentEncoding, objForm, objFiles);
            }
            finally
            {
                if (objDump != null)
                {
                    objDump.Close();
                }
            }
            App.Context.Items[Upload.FilesKey] = objFiles;
            // Mono's HttpRequest reads its Form (and Files) from this field once it is set: the fields without the files.
            typeof(HttpRequest).GetField("input_stream", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(objRequest, new MemoryStream(objForm.GetBuffer(), 0, (int)objForm.Length, false, true));
        }

        // The parts of the body: fields are copied to Form as a multipart body of their own, files to temp files.
        private static void ReadParts(ProgressReader Input, string Boundary, Encoding HeaderEncoding, Stream Form, UploadedFileCollection Files)
        {
            byte[] arrDelimiter = Encoding.ASCII.GetBytes("\r\n--" + Boundary);
            byte[] arrHeadersEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            byte[] arrText;

            // The body opens with the first delimiter, whose line break is not sent.
            CopyUntil(Input, arrDelimiter, 2, null);
            while (Input.ReadByte() == '\r' && Input.ReadByte() == '\n')
            {
                MemoryStream objHeaders = new MemoryStream();
                if (!CopyUntil(Input, arrHeadersEnd, 0, objHeaders))
                {
                    break;
                }
                string strHeaders = HeaderEncoding.GetString(objHeaders.ToArray());
                Match objName = Regex.Match(strHeaders, ";\\s*name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                Match objFileName = Regex.Match(strHeaders, ";\\s*filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                if (!objFileName.Success)
                {
                    arrText = Encoding.ASCII.GetBytes("--" + Boundary + "\r\n");
                    Form.Write(arrText, 0, arrText.Length);
                    objHeaders.WriteTo(Form);
                    Form.Write(arrHeadersEnd, 0, arrHeadersEnd.Length);
                    CopyUntil(Input, arrDelimiter, 0, Form);
                    Form.Write(arrHeadersEnd, 0, 2);
                }
                else if (objFileName.Groups[1].Value.Length == 0)
                {
                    // An input with no file chosen
                    CopyUntil(Input, arrDelimiter, 0, null);
                    Files.Add(objName.Groups[1].Value, new UploadedFile(string.Empty, null, string.Empty, 0));
                }
                else
                {
                    string strTempFile = TempFile.Create();
                    long lLength;
                    using (FileStream objFile = new FileStream(strTempFile, FileMode.CreateNew))
                    {
                        CopyUntil(Input, arrDelimiter, 0, objFile);
                        lLength = objFile.Length;
                    }
                    Match objType = Regex.Match(strHeaders, "^Content-Type:\\s*(\\S+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    Files.Add(objName.Groups[1].Value, new UploadedFile(objFileName.Groups[1].Value, objType.Groups[1].Value, strTempFile, lLength));
                }
            }
            arrText = Encoding.ASCII.GetBytes("--" + Boundary + "--\r\n");
            Form.Write(arrText, 0, arrText.Length);
        }

        // Copies Input to Output (when not null) up to Pattern, which is read but not copied; Matched bytes of the
        // pattern count as read already. False when the input ends first.
        private static bool CopyUntil(ProgressReader Input, byte[] Pattern, int Matched, Stream Output)
        {
            // arrBorder[j]: the longest proper prefix of Pattern[0..j) that also ends it
            int[] arrBorder = new int[Pattern.Length + 1];
            int j = Matched;
            int iByte;
            arrBorder[0] = -1;
            for (int i = 0, k = -1; i < Pattern.Length; )
            {
                while (k >= 0 && Pattern[k] != Pattern[i])
                {
                    k = arrBorder[k];
                }
                arrBorder[++i] = ++k;
            }
            while ((iByte = Input.ReadByte()) != -1)
            {
                while (j > 0 && Pattern[j] != iByte)
                {
                    // The first bytes of the partial match were data after all.
                    if (Output != null)
                    {
                        Output.Write(Pattern, 0, j - arrBorder[j]);
                    }
                    j = arrBorder[j];
                }
                if (Pattern[j] == iByte)
                {
                    j++;
                }
                else if (Output != null)
                {
                    Output.WriteByte((byte)iByte);
                }
                if (j == Pattern.Length)
                {
                    return true;
                }
            }
            if (Output != null)
            {
                Output.Write(Pattern, 0, j);
            }
            return false;
        }
    }

    /// <summary>
    /// The request body a byte at a time, read from the network in blocks; each block counts in the upload's state,
    /// raises the module's progress event, and goes to the dump file when there is one.
    /// </summary>
    internal class ProgressReader
    {
        private Stream m_Input;
        private ProgressModule m_Module;
        private StateInfo m_State;
        private Stream m_Dump;
        private byte[] m_Buffer = new byte[65536];
        private int m_Count;
        private int m_Position;

        public ProgressReader(Stream Input, ProgressModule Module, StateInfo State, Stream Dump)
        {
            m_Input = Input;
            m_Module = Module;
            m_State = State;
            m_Dump = Dump;
        }

        public int ReadByte()
        {
            if (m_Position == m_Count)
            {
                m_Position = 0;
                m_Count = Math.Max(m_Input.Read(m_Buffer, 0, m_Buffer.Length), 0);
                if (m_Count == 0)
                {
                    return -1;
                }
                if (m_Dump != null)
                {
                    m_Dump.Write(m_Buffer, 0, m_Count);
                }
                m_State.BytesRead += m_Count;
                m_Module.DoUpdateProgress(m_State.ID);
            }
            return m_Buffer[m_Position++];
        }
    }
}
