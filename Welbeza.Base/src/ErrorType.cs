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
		Business = ERROR, KnownError = ERROR, ALEngineError = ERROR, Warning = ERROR, System = EXCEPTION, Others = EXCEPTION,
		// Names with no counterpart above, as 007 and 008 write them.
		Unknown, JobError, ServerSideError, Technical, Fatal, STD, FileOpsError, UnManagedCodeError,
		// Other spellings of the members above, as 020 writes them.
		Other = Others, SystemError = System,
		// Names with no counterpart above, as 020 writes them.
		NonCritical = UnManagedCodeError + 1, Message, Application, DB, Critical, Value, FW_ERR, ProcessManager, ProcessEngine, None, MethodEntry,
		FUNCTIONALITYFAILED
	}
}
