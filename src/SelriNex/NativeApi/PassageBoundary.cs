namespace SelriNex.NativeApi
{
	/// <summary>
	/// The boundary that an excerpt's passages do not cross; sent lower-cased.
	/// </summary>
	public enum PassageBoundary
	{
		None,
		Sentence,
		Paragraph,
		Zone
	}
}
