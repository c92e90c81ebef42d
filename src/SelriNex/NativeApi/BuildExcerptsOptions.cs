/*
 * Holds the settings of one excerpt request as plain mutable properties with no checks. A new
 * instance already carries the initializer defaults, so callers set only what they change, as the
 * excerpt tests do with BeforeMatch and AfterMatch.
 */
namespace SelriNex.NativeApi
{
	/// <summary>
	/// The options of an excerpt request, with the server's documented defaults.
	/// </summary>
	public sealed class BuildExcerptsOptions
	{
		public string BeforeMatch { get; set; } = "<b>";

		public string AfterMatch { get; set; } = "</b>";

		public string ChunkSeparator { get; set; } = " ... ";

		public int Limit { get; set; } = 256;

		public int Around { get; set; } = 5;

		public int LimitPassages { get; set; }

		public int LimitWords { get; set; }

		public int StartPassageId { get; set; } = 1;

		public HtmlStripMode HtmlStripMode { get; set; } = HtmlStripMode.Index;

		public PassageBoundary PassageBoundary { get; set; } = PassageBoundary.None;

		public bool ExactPhrase { get; set; }

		public bool SinglePassage { get; set; }

		public bool UseBoundaries { get; set; }

		public bool WeightOrder { get; set; }

		public bool QueryMode { get; set; }

		public bool ForceAllWords { get; set; }

		public bool LoadFiles { get; set; }

		public bool AllowEmpty { get; set; }

		public bool EmitZones { get; set; }

		/// <summary>
		/// The excerpt tests expect this flag in the request only when the server version is at
		/// least 2.0.2.
		/// </summary>
		public bool LoadFilesScattered { get; set; }
	}
}
