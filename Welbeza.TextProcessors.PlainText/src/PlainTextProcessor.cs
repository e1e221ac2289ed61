using System;
using System.IO;
using System.Text;

namespace Welbeza.TextProcessors
{
    /// <summary>
    /// Reads the text of a plain-text file: its encoding from the byte order mark, UTF-8 when it has none.
    /// </summary>
    public class PlainTextProcessor : ITextProcessor
    {
        public OMError ExtractText(string FilePath, out string Text)
        {
            Text = null;
            try
            {
                using (StreamReader objReader = new StreamReader(FilePath, Encoding.UTF8, true))
                {
                    Text = objReader.ReadToEnd();
                }
                return null;
            }
            catch (Exception ex)
            {
                return new OMError(OMErrorCodes.FILESYSTEM_FILE_NOT_FOUND, "The text of " + FilePath + " could not be read: " + ex.Message,
                    OMErrorObjectType.FILESYSTEM, "PlainTextProcessor", OMErrorType.EXCEPTION, ex, null);
            }
        }
    }
}
