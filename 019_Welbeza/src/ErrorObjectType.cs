namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// This enum identifies the component that has raised the error 
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum ErrorObjectType
	{
		/// <summary>
		/// Numbered by position; ALError writes the name, not the number, into OBJECTTYPE.
		/// </summary>
		PACKAGEDEFINITION,
		PROCESSDEFINITION,
		PROCESS,
		ACTIVITY,
		ACTIVITYSET,
		TRANSITION,
		AUTHENTICATION,
		SYSTEM_MANAGER
	}
}
