/*
 * Numbers the error codes that ALError stores. Primary codes come first, then alternate names that
 * reuse their numbers, then a second run of codes that continues from the last primary one. Two
 * names for one condition therefore compare equal.
 */
namespace Welbeza
{
	///<span class='code_keyword'>&lt;summary&gt;</span>
	/// Used to provide constants for the error cdoes
	///<span class='code_keyword'>&lt;/summary&gt;</span>
	public enum ErrorCodes
	{
		/// <summary>
		/// Values 0 to 17 are set explicitly. Each alias below copies one of these numbers, so
		/// renumbering a code also moves its aliases.
		/// </summary>
		PACKAGEDEFINITION_NOT_FOUND= 0, 
		PACKAGEDEFINITION_CREATION_FAILED= 1, 
		PACKAGEDEFINITION_READ_FAILED= 2, 
		PACKAGEDEFINITION_MODIFICATION_FAILED= 3, 
		PACKAGEDEFINITION_DELETION_FAILED= 4, 
		PROCESSDEFINITION_READ_FAILED = 5, 
		PROCESS_NOT_FOUND= 6, 
		GETPROCESS_FAILED= 7, 
		PROCESS_READ_FAILED= 8, 
		PROCESS_CREATION_FAILED= 9, 
		PROCESS_MODIFICATION_FAILED= 10, 
		PROCESS_DELETION_FAILED= 11, 
		ACTIVITY_NOT_FOUND= 12, 
		GETACTIVITY_FAILED= 13, 
		ACTIVITY_READ_FAILED= 14, 
		ACTIVITY_CREATION_FAILED= 15, 
		ACTIVITY_MODIFICATION_FAILED= 16, 
		ACTIVITY_DELETION_FAILED= 17, 
		/// <summary>
		/// UPDATE_FAILED takes 18 implicitly, and the four TRANSITION codes take 19 to 22. Numbers
		/// 23 to 29 are left unused.
		/// </summary>
		UPDATE_FAILED,		//For Activity/Process/PackageDefinition/Packages
		TRANSITION_CREATION_FAILED,
		TRANSITION_MODIFICATION_FAILED,
		TRANSITION_DELETION_FAILED,
		TRANSITION_READ_FAILED,
		/// <summary>
		/// Numbering restarts at 30 and then rises by one, so SESSION_INVALID is 31 and
		/// DATABASE_NOT_SUPPORTED is 52.
		/// </summary>
		AUTHENTICATION_FAILED=30, 
		SESSION_INVALID, 
		PASSWORD_MODIFICATION_FAILED, 
		USER_REGISTRATION_FAILED, 
		PASSWORD_READ_FAILED, 
		USER_READ_FAILED, 
		USER_DOESNOT_EXIST, 
		INVALID_USER_CREDENTIALS, 
		USER_ACCOUNT_LOCKED, 
		SESSION_VALIDATION_FAILED,
		SESSION_CREATION_FAILED,
		PASSWORD_POLICIES_READ_FAILED,
		USER_ALREADY_EXISTS,
		USER_PASSWORD_EXPIRED,
		USER_SIGNOUT_FAILED,
		IMPERSONATE_USER_FAILED,
		INVALID_SYSTEM_USER_CREDENTIALS,
		INVALID_IMPERSONATION_TOKEN,
		SYSTEM_CONNECT_FAILED,
		GET_ALL_TENANTS_FAILED,
		GET_TENANT_XML_FAILED,
		CONCURRENT_LOGIN_NOT_ALLOWED,
				/// <summary>
				/// This must stay the last implicitly numbered primary code. A new code added after
				/// it would take 53, which is the same number ALEN_ERR_CD_UNEXPECTED derives below.
				/// </summary>
				DATABASE_NOT_SUPPORTED,
		// Other spellings of the codes above, as other parts write them.
		PackageDefNotExists = PACKAGEDEFINITION_NOT_FOUND,
		/// <summary>
		/// Each alias names an existing member, so it adds no number to the sequence.
		/// </summary>
		PackageUpdationFailed = PACKAGEDEFINITION_MODIFICATION_FAILED,
		PROCESS_DOESNOT_EXIST = PROCESS_NOT_FOUND,
		GET_PROCESS_FAILED = GETPROCESS_FAILED,
		UnableCreateProcess = PROCESS_CREATION_FAILED,
		ProcessUpdationFailed = PROCESS_MODIFICATION_FAILED,
		UpdateFailedForProcess = UPDATE_FAILED,
		ACTIVITY_DOESNOT_EXIST = ACTIVITY_NOT_FOUND,
		ACTIVITY_GET_FAILED = GETACTIVITY_FAILED,
		ActivityCreationFailed = ACTIVITY_CREATION_FAILED,
		CreateActivityFailed = ACTIVITY_CREATION_FAILED,
		ActivityUpdationFailed = ACTIVITY_MODIFICATION_FAILED,
		// Other spellings of the codes above, as 020 writes them.
		ProcessIDNotFound = PROCESS_NOT_FOUND,
		CreateWorkflowProcessFailed = PROCESS_CREATION_FAILED,
		PROCESS_WF_GETPROCESS = GETPROCESS_FAILED,
		// Codes with no counterpart above, as 020 writes them.
		ALEN_ERR_CD_UNEXPECTED = DATABASE_NOT_SUPPORTED + 1,
		ActivityEntityException, ActivityErrorInCalculatingParentProcessPercentDone, ActivityFailed, ActivityInitializeError,
		ActivityTransitionCreationFailed, ApplicationError, ApplyTransitionInputActivityError, AttributeNotFound, BL_APPLICATION_ERROR,
		CreateActivitiesAndTransitionsForProcessFailed, CreateDataError, CreationFailed, DataReaderFailed, DateConversionFailed,
		DeleteEntityFailed, DeletionError, ERROR_CALCULATING_TIMELINE, EXCEP_INVALID_DATA, ErrorWhileCalculatingPercentDone,
		ExceptionOccurred, FileNotFound, GET_ACTIVITY_SET_FAILED, GeneralError, GeneralProcessEx, INVALID_INPUT_XML,
		InputXMLCannotBeNull, Internal, InvalidData, Invalid_Xml, MEDIA_PROCESSOR_JOB_CREATION_FAILED, NoDataFound, ObjectNotFound,
		OperationExecutionFailed, PartialError, ProcessDeleteProcessErrorWhileCreatingProcess, ProcessErrorToSetDefaultValueWhileCreatingProcess,
		ProcessNodeNotFound, ProcessingFailed, RESPONSE_DOC_CREATION_ERROR, SubProcessNotAllowed, SystemException,
		UnableUpdateProcessDuration, UnexpectedError, UpdateEntityFailed, UpdateWorkflowProcessDurationFailed, UserDefined, WorkflowFailed,
		o_DeleteActivity_FailedToExecuteDeleteActivityQueue, o_DeleteActivity_FailedToFetchActivityDetails,
		o_DeleteTransition_ExceptionWhileDeletingTransition, o_UpdateActivity_FailedToCalculatePercentDoneForProcessInfo,
		o_UpdateSubFlowActivity_FailedToUpdateSubFlowActivity, o_UpdateTransition_FailedToGetTransitionDetails,
		/// <summary>
		/// Appending a new code after these three moves no existing number, whereas inserting one
		/// earlier in the run shifts every name after it.
		/// </summary>
		PROCESS_WF_CHKCALC_UPD_PERCENTDONE, PROCESS_WF_CHANGEWFTIME, PROCESS_WF_ISSUBMIT_VALID
	}
}
