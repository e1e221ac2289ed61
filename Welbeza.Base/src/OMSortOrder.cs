namespace Welbeza
{
	/// <span class='code_keyword'>&lt;summary&gt;</span>
	/// OMSortOrder.
	/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMSortOrder
	{
		/// <summary>
		/// ASC is 0, the default value.
		/// </summary>
		ASC, DESC,
		// Other spellings of the members above, as other parts write them.
		Ascending = ASC
	}
}
