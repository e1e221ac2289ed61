namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Summary description for OMFileTransferMode.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMFileTransferMode
	{
			/// <summary>
			/// Numbered 0 and 1 by position.
			/// </summary>
			SYNCRONOUS, ASYNCRONOUS, 
			// Other spellings, as 013 writes them: each of its callers reads the file as soon as the search returns.
			Normal = SYNCRONOUS, Download = SYNCRONOUS, FTP = SYNCRONOUS, FROMVIRTUALTOCLIENT = SYNCRONOUS, ReadFile = SYNCRONOUS, None = SYNCRONOUS
	}
}
