namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Summary description for OMConstant.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public class OMConstant
	{
	
		#region Fixed values
		/// <summary>
		/// String value that the other components compare against; changing it changes what they
		/// match.
		/// </summary>
		public const string DEFAULT_RULE = "DEFAULT RULE";
		#endregion
	
	}
}
