using System;

namespace Welbeza.TextProcessors
{
    /// <summary>
    /// A text processor of the text cataloguer (005): reads the text of one file. ExtractText gives null on success
    /// with the file's text in Text, or the OMError that tells why it could not.
    /// </summary>
    public interface ITextProcessor
    {
        OMError ExtractText(string FilePath, out string Text);
    }
}
