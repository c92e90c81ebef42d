/*
 * Runs statements over one searchd connection and prints each reply as lines of name=value pairs,
 * each followed by the runtime type name of the value, then a row count. A statement the server
 * refuses prints its message, and the loop goes on to the next statement. Afterwards it asks the
 * native listener for excerpts of two fixed texts and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelriNex.NativeApi;
using SelriNex.SphinxQL;
namespace SelriNex.Example
{
	/// <summary>
	/// Usage: SelriNex.Example.exe host sphinxql-port api-port [statement ...]. Without statements
	/// it runs a fixed sequence on the index "docs", then builds one excerpt.
	/// </summary>
	internal static class Program
	{
		private static readonly string[] FixedStatements =
		{
			"REPLACE INTO docs (id, gid, score, title, content) VALUES (1, 10, 1.5, 'first', 'the quick brown fox jumps'), (2, 20, 2.25, 'second', 'a lazy fox sleeps')",
			"SELECT * FROM docs WHERE MATCH('fox')",
			"SELECT * FROM nosuchindex WHERE MATCH('fox')"
		};

		private static void Main(string[] args)
		{
			// With the invariant culture, float and decimal values such as 2.25 print with a dot
			// whatever the machine's locale.
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			SphinxQLConnection connection = new SphinxQLConnection(args[0], int.Parse(args[1]));
			connection.SetApiPort(int.Parse(args[2]));
			connection.Open();
			// Any argument past the first three replaces the fixed statements entirely; with
			// exactly three, FixedStatements runs, and with fewer the int.Parse lines above throw.
			foreach (string statement in args.Length > 3 ? args.Skip(3).ToArray() : FixedStatements)
			{
				Console.WriteLine("> " + statement);
				try
				{
					IList<IList<RowData>> rows = connection.Execute(statement);
					foreach (IList<RowData> row in rows)
					{
						Console.WriteLine(string.Join("  ", row.Select(column => column.GetColumnName() + "=" + column.GetValue() + " (" + column.GetValue()?.GetType().Name + ")")));
					}
					Console.WriteLine(rows.Count + " row(s)");
				}
				catch (SphinxQLException exception)
				{
					Console.WriteLine("error: " + exception.Message);
				}
			}
			string[] documents = { "the quick brown fox jumps", "nothing to see here" };
			Console.WriteLine("excerpts of 'fox': " + string.Join(" | ", connection.BuildExcerpts(documents, "docs", "fox", new BuildExcerptsOptions())));
			connection.Close();
		}
	}
}
