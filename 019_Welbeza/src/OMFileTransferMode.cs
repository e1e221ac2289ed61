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
			SYNCRONOUS, ASYNCRONOUS 
	}
}
