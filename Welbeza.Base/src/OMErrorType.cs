namespace Welbeza
{
	///<span class='code_keyword'>&lt;summary&gt;</span>
	/// Used to provide constants for the error types
	///<span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMErrorType
	{
		/// <summary>
		/// Members are numbered 0, 1, 2 by position.
		/// </summary>
		ERROR, 
		EXCEPTION,
		WARNING,
		// Other spellings of the members above, as other parts write them.
		Error = ERROR,
		VALIDATION = ERROR,
		PROCESSING = ERROR,
		SystemError = ERROR,
		EXTERNAL = EXCEPTION,
		BackEnd_Exception = EXCEPTION,
		SoftwareError = EXCEPTION,
		InDoubt = WARNING
	}
}
