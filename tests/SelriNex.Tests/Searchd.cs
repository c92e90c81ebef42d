using System;
using SelriNex.SphinxQL;
namespace SelriNex.Tests
{
	/// <summary>
	/// Opens a connection to the searchd that run.sh started (SPHINX_HOST, SPHINX_QL_PORT, SPHINX_API_PORT).
	/// </summary>
	internal static class Searchd
	{
		internal static SphinxQLConnection Open()
		{
			SphinxQLConnection connection = new SphinxQLConnection(Setting("SPHINX_HOST", "localhost"), int.Parse(Setting("SPHINX_QL_PORT", "19306")));
			connection.SetApiPort(int.Parse(Setting("SPHINX_API_PORT", "19312")));
			connection.Open();
			return connection;
		}

		private static string Setting(string name, string fallback)
		{
			return Environment.GetEnvironmentVariable(name) ?? fallback;
		}
	}
}
