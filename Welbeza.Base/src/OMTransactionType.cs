namespace Welbeza
{
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Represents the types of the transactions
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
	public enum OMTransactionType
	{
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Declares the transaction to be read transaction
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		READ,
		/// <span class='code_keyword'>&lt;summary&gt;</span>
		/// Declares the transaction to be update transaction
		/// <span class='code_keyword'>&lt;/summary&gt;</span>
		WRITE
	}
}
