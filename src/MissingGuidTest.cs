/*
 * Runs the base class's factory and plugin settings-store checks on the library's sample types and
 * on local types that lack any GuidAttribute, logging whether creating and deleting each store
 * succeeds or throws. Every member of the local types throws NotSupportedException.
 */
using System;
using System.ComponentModel;
using DradaVia.SourceLinks;

[Category("MissingGuidAttribute")]
[DisplayName("Missing GuidAttribute test")]
class MissingGuidTest : PluginFactoryTestBase
{
	public override void Run()
	{
		// The sample types run first under the label Default, giving a reference line next to the
		// attribute-less case.
		CheckFactoryStore<LinkOptionsLookup.SampleFactory>("Default");
		CheckFactoryStore<FactoryWithoutGuid>("FactoryWOGuid");

		CheckPluginStore<LinkOptionsLookup.SampleFactory.SamplePlugin>("Default");
		CheckPluginStore<PluginWithoutGuid>("PluginWOGuid");
	}

	/// <summary>
	/// Declared without GuidAttribute; that absence is the case this category checks.
	/// </summary>
	class FactoryWithoutGuid : IPluginFactory
	{
		public string Name => throw new NotSupportedException();

		public IPlugin CreatePlugin(Guid linkId)
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
			throw new NotSupportedException();
		}
	}
	
	class PluginWithoutGuid : IPlugin
	{
		public PluginFlags Flags => throw new NotSupportedException();

		public void Configure()
		{
			throw new NotSupportedException();
		}

		public void ContextExecute(MarkerContext ctx)
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
			throw new NotSupportedException();
		}

		public void Execute(MarkerContext ctx)
		{
			throw new NotSupportedException();
		}

		public string GetRegex()
		{
			throw new NotSupportedException();
		}

		public string GetTooltip(MarkerContext ctx)
		{
			throw new NotSupportedException();
		}

		public string GetUrl(MarkerContext ctx)
		{
			throw new NotSupportedException();
		}
	}
}
