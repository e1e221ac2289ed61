using System;

namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Summary description for ALInvalidKeyException.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public class ALInvalidKeyException : System.ApplicationException
	{
		/// <summary>
		/// Thrown by RegistrySettings when a key path or a named value cannot be found.
		/// </summary>
		public ALInvalidKeyException(string str_Message) : base (str_Message)
		{
			 
		}
	}
}
