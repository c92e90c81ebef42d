namespace SelriNex.NativeApi
{
	/// <summary>
	/// How an excerpt treats HTML markup; sent lower-cased.
	/// </summary>
	public enum HtmlStripMode
	{
		None,
		Strip,
		Index,
		Retain
	}
}
