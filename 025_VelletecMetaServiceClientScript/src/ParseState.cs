namespace Velletec.MetaService.Client.Script
{
	/// <summary>
	/// Represents a state structure for script parsing.
	/// </summary>
	internal struct ParseState
	{
		/// <summary>.meta script source.</summary>
		public string Source;

		/// <summary>Current script line number.</summary>
		public int LineNumber;

		/// <summary>Current domain.</summary>
		public string Domain;

		/// <summary>Curren parse status.</summary>
		public ParseStatus Status;

		/// <summary>Any status data.</summary>
		public object Data;
	}
}
