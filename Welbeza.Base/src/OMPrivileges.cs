namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Summary description for OMPrivileges.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMPrivileges
	{
		/// <summary>
		/// Starts at 1, so a default-valued 0 matches none of these names.
		/// </summary>
		NOACCESS = 1, 
		READ = 2,
		WRITE = 3,
		DELETE = 4,
		DENY = 5
	}
}
