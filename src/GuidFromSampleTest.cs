/*
 * Runs the base class's settings-store checks for a factory and a plugin twice each: first on the
 * library's sample types, then on local types that carry an explicit GuidAttribute. Every member
 * of the local types throws NotSupportedException.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DradaVia.SourceLinks;

[Category("GuidAttributeFromSample")]
[DisplayName("GuidAttribute from sample test")]
class GuidFromSampleTest : PluginFactoryTestBase
{
	public override void Run()
	{
		// The sample factory runs first under the label Default, so its log line sits beside the
		// GUID-attributed case for comparison.
		CheckFactoryStore<LinkOptionsLookup.SampleFactory>("Default");
		CheckFactoryStore<SampleGuidFactory>("FactoryWSampleGuid");

		CheckPluginStore<LinkOptionsLookup.SampleFactory.SamplePlugin>("Default");
		CheckPluginStore<SampleGuidPlugin>("PluginWSampleGuid");
	}

	/// <summary>
	/// A member call on these types would throw, and the base class logs such exceptions instead of
	/// letting them escape Run.
	/// </summary>
	[Guid("8bb807e9-35c6-41e8-bc12-8ef06635e3a0")]
	class SampleGuidFactory : IPluginFactory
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
	
	[Guid("0d81a919-c5ba-4e7f-9984-7dc816087ae1")]
	class SampleGuidPlugin : IPlugin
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
