/*
 * Serializes a build-excerpts request. The option booleans are folded into one flag word, then
 * index, query words, markup strings, limits, lowercased mode names and the documents are written
 * in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelriNex.NativeApi;
namespace SelriNex.SphinxQL
{
	internal sealed class ExcerptsRequest : PayloadBuilder
	{
		public ExcerptsRequest(IEnumerable<string> documents, int documentCount, string index, string words, BuildExcerptsOptions options, Version version, Encoding encoding) : base(encoding)
		{
			this.documents = documents;
			this.documentCount = documentCount;
			this.index = index;
			this.words = words;
			this.options = options;
			this.version = version;
		}

		protected override void WriteContent(SphinxBinaryWriter writer)
		{
			// Bit 1 is always set and each enabled option adds its own bit, so ExactPhrase plus
			// WeightOrder gives 1|2|16 = 19.
			int flags = 1;
			if (this.options.ExactPhrase)
			{
				flags |= 2;
			}
			if (this.options.SinglePassage)
			{
				flags |= 4;
			}
			if (this.options.UseBoundaries)
			{
				flags |= 8;
			}
			if (this.options.WeightOrder)
			{
				flags |= 16;
			}
			if (this.options.QueryMode)
			{
				flags |= 32;
			}
			if (this.options.ForceAllWords)
			{
				flags |= 64;
			}
			if (this.options.LoadFiles)
			{
				flags |= 128;
			}
			if (this.options.AllowEmpty)
			{
				flags |= 256;
			}
			if (this.options.EmitZones)
			{
				flags |= 512;
			}
			// The scattered-files bit is only sent for version V202 or later; for older versions
			// the option is dropped.
			if (this.version >= SphinxVersion.V202)
			{
				if (this.options.LoadFilesScattered)
				{
					flags |= 1024;
				}
			}
			writer.Write(0);
			writer.Write(flags);
			writer.Write(this.index);
			writer.Write(this.words);
			writer.Write(this.options.BeforeMatch);
			writer.Write(this.options.AfterMatch);
			writer.Write(this.options.ChunkSeparator);
			writer.Write(this.options.Limit);
			writer.Write(this.options.Around);
			writer.Write(this.options.LimitPassages);
			writer.Write(this.options.LimitWords);
			writer.Write(this.options.StartPassageId);
			// Enum modes are written as their member names in lower case.
			writer.Write(this.options.HtmlStripMode.ToString().ToLowerInvariant());
			writer.Write(this.options.PassageBoundary.ToString().ToLowerInvariant());
			// The count is written as passed, not counted from documents, so it must equal how
			// many strings the sequence yields; that sequence is enumerated once here.
			writer.Write(this.documentCount);
			foreach (string text in this.documents)
			{
				writer.Write(text);
			}
		}

		private readonly IEnumerable<string> documents;

		private readonly int documentCount;

		private readonly string index;

		private readonly string words;

		private readonly BuildExcerptsOptions options;

		private readonly Version version;
	}
}
