using System.Collections.Specialized;

namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Summary description for BatchUpdateOutputParam.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public class BatchUpdateOutputParam
	{
		public StringCollection AccessDeniedIDCollection;
		
		public BatchUpdateOutputParam()
		{
			// Created here so callers can add IDs without a null check.
			AccessDeniedIDCollection = new StringCollection();
		}
	}
}
