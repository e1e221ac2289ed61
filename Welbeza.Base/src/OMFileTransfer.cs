namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Summary description for OMFileTransfer.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMFileTransfer
	{
		/// <summary>
		/// Numbered 0 to 2 by position.
		/// </summary>
		ORIGINAL, PREVIEW, THUMBNAIL
	}
}
