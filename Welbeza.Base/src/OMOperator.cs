namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// OMOperator.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMOperator
	{
		/// <summary>
		/// Numbered by position from LIKE = 0; reordering changes the stored values.
		/// </summary>
		LIKE, EQUALTO, GREATERTHAN, LESSTHAN, GREATERTHANEQUALTO, LESSTHANEQUALTO, IN, BETWEEN, NOTEQUALTO, NOTIN, NOTLIKE,
		// Other spellings of the members above, as other parts write them.
		Equalto = EQUALTO,
		EqualTo = EQUALTO,
		Equals = EQUALTO,
		LessThan = LESSTHAN,
		ContainedIn = IN
	}
}
