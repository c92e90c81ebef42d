/*
 * Base for fluent builders. WithConfiguration stores the configuration, then runs the OnConfigured
 * hook so subclasses can react to it, and returns the builder for chaining.
 */
using System;
using System.Linq;
using SelriNex.FluentApi.Util;
namespace SelriNex.SphinxQL
{
	internal abstract class FluentBuilderBase : IFluentBuilder
	{
		protected abstract void OnConfigured();

		public string GetName()
		{
			return name;
		}

		private void SetName(string value)
		{
			name = value;
		}

		protected BuilderConfiguration Configuration()
		{
			return configuration;
		}

		private void SetConfiguration(BuilderConfiguration value)
		{
			configuration = value;
		}

		public IFluentBuilder WithConfiguration(BuilderConfiguration configuration)
		{
			this.SetConfiguration(configuration);
			this.OnConfigured();
			return this;
		}

		protected string FormatRange(int count, int start)
		{
			// Prefixes each number from start onward with a resource string and joins the results;
			// count 3 with start 1 yields entries for 1, 2 and 3.
			return EnumerableExtensions.JoinSelected<int>(Enumerable.Range(start, count), (int index) => StringResourceLoader.GetString(1263352892) + index);
		}

		private string name;

		private BuilderConfiguration configuration;
	}
}
