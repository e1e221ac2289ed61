namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// This enum identifies the component that has raised the error 
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMErrorObjectType
	{
		/// <summary>
		/// No explicit values, so each member's number is its position; inserting one shifts all
		/// that follow.
		/// </summary>
		ENTITYTYPE, 
		FACETTYPE, 
		ENTITY, 
		FACET, 
		NAMEDHIERARCHY, 
		ASSOFIELDNAMEDHIERARCHY, 
		ASSOCIATION, 
		ACCESSORROLE, 
		ACCESSRULE, 
		ACCESSRULECLAUSE, 
		AUTHORIZATION, 
		TABLE, 
		UNIQUEID, 
		PARSER, 
		OBJECTQUEUE, 
		GETDATAQUERYBUILDER, 
		OBJECTMANAGERINTERFACE, 
		OPERATION, 
		OBJECTMANAGERCLASS, 
		DATAVALIDATOR, 
		FILESYSTEM, 
		XMLMANAGER, 
		DATAACCESSLAYER, 
		DEFERREDQUERY,
		OBJECTMANAGER_ODS_CLASS,
		ODSASSOFIELDNAMEDHIERARCHY,
		// Other spellings of the members above, as other parts write them.
		Welbeza_XMLManager = XMLMANAGER,
		Welbeza_FileSystemManager = FILESYSTEM,
		OMOT_FileObj = FILESYSTEM,
		Framework = FILESYSTEM,
		// Names with no counterpart above, as 007 writes them.
		Collection = ODSASSOFIELDNAMEDHIERARCHY + 1
	}
}
