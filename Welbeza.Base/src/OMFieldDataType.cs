namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// OMFieldDataType.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMFieldDataType
	{
		/// <summary>
		/// Members are numbered by position, from STRING = 0 to TEXT = 5.
		/// </summary>
		STRING, BOOLEAN, DATETIME, INTEGER, DECIMAL, TEXT,
		// Other spellings of the members above, as other parts write them.
		StringType = STRING,
		IntegerType = INTEGER,
		LongType = INTEGER
	}

	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// The purpose of having a static class here is to declare
	/// const string attribute inside the class which is a predefined character combination
	/// in DB and series of WELBEZA COMPONENTS will use it for their internal
	/// operations.
	/// e.g.: currency, a→n internal type
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public static class OMInternalDataTypeForCurrency
	{
		/// <summary>
		/// Field name and value differ in spelling; the value string is what gets compared.
		/// </summary>
		public const string CURRENY_AMOUNT			= "CURRENCY_A";
	}	
}
