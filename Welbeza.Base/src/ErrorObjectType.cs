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
		SYSTEM_MANAGER,
		// Other spellings of the members above, as other parts write them.
		Activity = ACTIVITY,
		ActivityObj = ACTIVITY,
		ActivityInstance = ACTIVITY,
		ERROR_OBJECT_ACTIVITY = ACTIVITY,
		ERROR_OBJECT_ACTIVITY_SET = ACTIVITYSET,
		Process = PROCESS,
		ProcessObj = PROCESS,
		ProcessInstance = PROCESS,
		WorkflowProcess = PROCESS,
		ERROR_OBJECT_PROCESS = PROCESS,
		ERROR_OBJECT_PACKAGE_DEFINITION = PACKAGEDEFINITION,
		Transition = TRANSITION,
		// Other spellings of the members above, as 020 writes them.
		Workflow = PROCESS,
		XPDLPackage = PACKAGEDEFINITION,
		// Names with no counterpart above, as 020 writes them.
		ENTITY = SYSTEM_MANAGER + 1,
		PROCESS_MANAGER, ApplicationService, ClientParameter, DAMEngine, EntityConstraint, Fixed, Generic, Global, InkDesign, None, SystemError,
		Entity = ENTITY,
		EntityObject = ENTITY,
		ProcessManager = PROCESS_MANAGER
	}
}
