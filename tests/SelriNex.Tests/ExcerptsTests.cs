/*
 * Checks BuildExcerpts against a live searchd. It also checks how the request's flags word depends
 * on the server version, by building request bodies directly.
 */
using System;
using System.Net;
using System.Text;
using SelriNex.NativeApi;
using SelriNex.SphinxQL;
using Xunit;
namespace SelriNex.Tests
{
	public class ExcerptsTests
	{
		private static readonly string[] Documents = { "the quick brown fox jumps", "nothing to see here" };

		[Fact]
		public void ExcerptsHighlightTheWordsAsTheOptionsSay()
		{
			SphinxQLConnection connection = Searchd.Open();
			// The second document has no match and is expected back unchanged.
			Assert.Equal(new[] { "the quick brown <b>fox</b> jumps", "nothing to see here" }, connection.BuildExcerpts(Documents, "docs", "fox", new BuildExcerptsOptions()));
			BuildExcerptsOptions options = new BuildExcerptsOptions { BeforeMatch = "[", AfterMatch = "]" };
			Assert.Equal("the quick brown [fox] jumps", connection.BuildExcerpts(Documents, "docs", "fox", options)[0]);
			connection.Close();
		}

		[Fact]
		public void UnknownIndexGivesTheServerError()
		{
			SphinxQLConnection connection = Searchd.Open();
			SphinxQLException error = Assert.Throws<SphinxQLException>(() => connection.BuildExcerpts(Documents, "nosuchindex", "fox", new BuildExcerptsOptions()));
			// A non-zero API status makes BuildExcerpts throw with the server's message.
			Assert.Contains("nosuchindex", error.Message);
			connection.Close();
		}

		[Fact]
		public void LoadFilesScatteredIsSentOnlyToServersFrom202On()
		{
			BuildExcerptsOptions options = new BuildExcerptsOptions { ExactPhrase = true, LoadFilesScattered = true };
			Assert.Equal(1 | 2, Flags(options, new Version(2, 0, 1)));
			// Only bit 1024 differs, and it appears once the version reaches 2.0.2.
			Assert.Equal(1 | 2 | 1024, Flags(options, SphinxVersion.V202));
		}

		private static int Flags(BuildExcerptsOptions options, Version version)
		{
			byte[] payload = new ExcerptsRequest(Documents, Documents.Length, "docs", "fox", options, version, Encoding.UTF8).GetBytes();
			// The flags word is the body's second big-endian int, bytes 4 to 7, so it is read and
			// swapped back.
			return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(payload, 4));
		}
	}
}
