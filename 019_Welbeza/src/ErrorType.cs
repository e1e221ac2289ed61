namespace Welbeza
{
	///<span class='code_keyword'>&lt;summary&gt;</span>
	/// Used to provide constants for the error types
	///<span class='code_keyword'>&lt;/summary&gt;</span>
	public enum ErrorType
	{
		/// <summary>
		/// ALError.Serialize writes these names into ERRORTYPE; only EXCEPTION makes the
		/// constructor keep the exception.
		/// </summary>
		ERROR = 0, 
		EXCEPTION,
		// Other spellings of the members above, as other parts write them.
		Error = ERROR,
		Exception = EXCEPTION,
		Business = ERROR, KnownError = ERROR, ALEngineError = ERROR, Warning = ERROR, System = EXCEPTION, Others = EXCEPTION
	}
}
