/*
 * Exercises the plugin registry. PluginInstance keeps one plugin per link id, made by the factory
 * whose name is asked for, while LinkOptionsLookup loads, registers and clears factories.
 * Factories are registered with CreatePersistedLinkOptions before any GetPlugin call. Each failure
 * tested here gives null or leaves a factory out, and writes a line to the SettingsFolder log
 * instead of throwing.
 */
using System;
using System.Linq;
using DradaVia.SourceLinks;
using Xunit;

/// <summary>
/// Plugin instances per rule id, untrusted plugin code, and the loading of factories.
/// </summary>
public class PluginRegistryTests
{
    [Fact]
    public void GetPlugin_ReusesReplacesAndDeletesTheInstanceOfAnId()
    {
        using (var folder = new SettingsFolder())
        {
            folder.Load();
            var first = new TestPluginFactory("First");
            LinkOptionsLookup.CreatePersistedLinkOptions(first);
            LinkOptionsLookup.CreatePersistedLinkOptions(new TestPluginFactory("Second"));
            bool firstDisposed = false;
            // firstDisposed must turn true once the same id is asked for under Second's name.
            first.DisposeHandler = () => firstDisposed = true;
            Guid id = Guid.NewGuid();

            IPlugin plugin = PluginInstance.GetPlugin(id, PluginName.Create("First"));
            Assert.NotNull(plugin);
            // Asking again with the same id and name gives the very same instance.
            Assert.Same(plugin, PluginInstance.GetPlugin(id, PluginName.Create("First")));

            IPlugin replacement = PluginInstance.GetPlugin(id, PluginName.Create("Second"));
            Assert.True(firstDisposed);
            Assert.NotNull(replacement);
            Assert.NotSame(plugin, replacement);

            // DeletePlugin is true only while the id still has a plugin, so the second call finds
            // none.
            Assert.True(PluginInstance.DeletePlugin(id));
            Assert.False(PluginInstance.DeletePlugin(id));
        }
    }

    [Fact]
    public void GetPlugin_LogsFaultsAndBadArgumentsAndGivesNull()
    {
        using (var folder = new SettingsFolder())
        {
            folder.Load();
            LinkOptionsLookup.CreatePersistedLinkOptions(new TestPluginFactory("Faulty", failureMode: TestPluginFactory.FaultFlags.ThrowInCreatePlugin));
            Guid id = Guid.NewGuid();

            Assert.Null(PluginInstance.GetPlugin(id, PluginName.Create("Faulty")));
            // The log names the factory and the link id passed in, and leaves the Plugin field
            // empty.
            Assert.Contains($"PluginException: Plugin factory \"Faulty\" threw an exception in IPluginFactory.CreatePlugin. Factory: 'Faulty', Plugin: '', Link: '{id}'", folder.Log);

            // Each of these four calls gives null and logs one of the messages checked below. The
            // test doesn't tie a message to a call.
            Assert.Null(PluginInstance.GetPlugin(id, null));
            Assert.Null(PluginInstance.GetPlugin(id, PluginName.Create("")));
            Assert.Null(PluginInstance.GetPlugin(Guid.Empty, PluginName.Create("Faulty")));
            Assert.Null(PluginInstance.GetPlugin(id, PluginName.Create("Unknown")));
            Assert.Contains("GetPlugin: PluginName is null", folder.Log);
            Assert.Contains("GetPlugin: PluginName is invalid", folder.Log);
            Assert.Contains("GetPlugin: Empty GUID", folder.Log);
            Assert.Contains("GetPlugin: Factory is null", folder.Log);
        }
    }

    [Fact]
    public void Load_TakesDebugPluginsFromThisAssemblyAndClearAllKeepsThem()
    {
        using (var folder = new SettingsFolder((Settings.IncludeDebugPlugins, "true")))
        {
            // With IncludeDebugPlugins on, Load adds the SampleFactory nested in
            // LinkOptionsLookup. The log shows that building TestPluginFactory failed in its
            // constructor, so that factory is left out.
            folder.Load();

            Assert.Contains(LinkOptionsLookup.GetFactories(), factory => factory is LinkOptionsLookup.SampleFactory);
            Assert.DoesNotContain(LinkOptionsLookup.GetFactories(), factory => factory is TestPluginFactory);
            Assert.Contains("Plugin factory 'TestPluginFactory' could not be created.", folder.Log);
            Assert.Contains("Exception in factory Ctor", folder.Log);

            var created = new TestPluginFactory("Created");
            LinkOptionsLookup.CreatePersistedLinkOptions(created);
            // ClearAll drops the factory added with CreatePersistedLinkOptions and its link, but
            // keeps the factories that Load found.
            LinkOptionsLookup.ClearAll();
            Assert.DoesNotContain(created, LinkOptionsLookup.GetFactories());
            Assert.Contains(LinkOptionsLookup.GetFactories(), factory => factory is LinkOptionsLookup.SampleFactory);
            Assert.DoesNotContain(LinkOptionsLookup.Instance.Links, link => link.Name == "Created");
        }
    }

    [Fact]
    public void Load_TakesFactoriesFromPluginPathsOnly()
    {
        using (var folder = new SettingsFolder())
        {
            folder.Load();
            Assert.Empty(LinkOptionsLookup.GetFactories());
        }
        // PluginPaths is a list split on ';'. The missing file is logged, and the product assembly
        // after it still gives SampleFactory.
        using (var folder = new SettingsFolder((Settings.PluginPaths, "missing.dll;" + typeof(LinkOptionsLookup).Assembly.Location)))
        {
            folder.Load();
            Assert.Contains(LinkOptionsLookup.GetFactories(), factory => factory is LinkOptionsLookup.SampleFactory);
            Assert.Contains("missing.dll", folder.Log);
        }
    }
}
