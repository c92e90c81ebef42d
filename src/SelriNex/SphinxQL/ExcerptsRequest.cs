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
			int num = 1;
			bool exactPhrase = this.options.ExactPhrase;
			if (exactPhrase)
			{
				num |= 2;
			}
			bool singlePassage = this.options.SinglePassage;
			if (singlePassage)
			{
				num |= 4;
			}
			bool useBoundaries = this.options.UseBoundaries;
			if (useBoundaries)
			{
				num |= 8;
			}
			bool weightOrder = this.options.WeightOrder;
			if (weightOrder)
			{
				num |= 16;
			}
			bool queryMode = this.options.QueryMode;
			if (queryMode)
			{
				num |= 32;
			}
			bool forceAllWords = this.options.ForceAllWords;
			if (forceAllWords)
			{
				num |= 64;
			}
			bool loadFiles = this.options.LoadFiles;
			if (loadFiles)
			{
				num |= 128;
			}
			bool allowEmpty = this.options.AllowEmpty;
			if (allowEmpty)
			{
				num |= 256;
			}
			bool emitZones = this.options.EmitZones;
			if (emitZones)
			{
				num |= 512;
			}
			bool v = this.version >= SphinxVersion.V202;
			if (v)
			{
				bool loadFilesScattered = this.options.LoadFilesScattered;
				if (loadFilesScattered)
				{
					num |= 1024;
				}
			}
			writer.Write(0);
			writer.Write(num);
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
			writer.Write(this.options.HtmlStripMode.ToString().ToLowerInvariant());
			writer.Write(this.options.PassageBoundary.ToString().ToLowerInvariant());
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
