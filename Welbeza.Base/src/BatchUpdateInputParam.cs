/*
 * Holds the inputs of one batch update as public fields with no logic of their own; most of them
 * are strings.
 */
using System;

namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Summary description for BatchUpdateInputParam.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public class BatchUpdateInputParam
	{
		public string 	TableName;			
		public string 	PrimaryKeyName;		
		public string 	FilterListXML;
		public string 	UserID;
		public string 	GroupIDs;	
		public UInt32 	AllowPartialAccess;						
		public string 	InputXML;
		public string   ObjectTypeInfoXML;
		public string	ObjectTypeName;
		/// <summary>
		/// This is the only field with an initializer: it starts as true.
		/// </summary>
		public bool		AccessCheckRequired	= true;
	}
}
