namespace SelriNex.SphinxQL
{
	/// <summary>
	/// No licence ships with this build and none can be installed, so none is ever found: result
	/// sets stay capped for the unlicensed.
	/// </summary>
	internal static class LicenseValidator
	{
		internal static bool IsLicensed()
		{
			return false;
		}
	}
}
