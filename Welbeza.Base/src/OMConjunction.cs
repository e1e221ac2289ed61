namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// Conjuctions like AND, OR, NOTHING could be used with the OMWhereClause
	/// Conjuction would mean set operators like UNION, etc.
	/// This is for association tables and history tables.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMConjunction
	{
		/// <summary>
		/// Members take the default values 0, 1, 2.
		/// </summary>
		AND,
		OR,
		NOTHING,
		// Other spellings of the members above, as other parts write them.
		And = AND,
		Or = OR,
		Last = NOTHING
	}
}
