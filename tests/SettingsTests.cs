/*
 * These tests write link rules and options into a throwaway SettingsFolder, read them back through
 * a new SettingsHost, and check the typed values, the generated ids, the defaults for options left
 * out, and the per-type and per-rule plugin settings stores. Each test disposes its folder, which
 * deletes it and clears the extension's static lookup.
 */
using System;
using System.IO;
using DradaVia.SourceLinks;
using Xunit;

/// <summary>
/// Link rules on disk, options, and the plugins' settings stores.
/// </summary>
public class SettingsTests
{
    [Fact]
    public void SavedRule_IsReadTypedByANewHost()
    {
        using (var folder = new SettingsFolder())
        {
            var stamp = new FileStamp(new DateTime(2026, 12, 13, 10, 20, 30, 456, DateTimeKind.Utc));
            // The name callback returns "Rule" only for LinkSettings.Name and null for every other
            // setting, so Name is the only value the store starts with; a store that has never
            // been saved reports dirty.
            var store = new LinkSettingsStore(new SettingsHost(folder.Folder), setting => setting == LinkSettings.Name ? "Rule" : null);
            Assert.True(store.IsDirty);
            // Disposing the writer ends the using block before Save runs, so the three written
            // values are in place when the store is saved.
            using (ISettingsWriter<LinkSettings> writer = store.CreateWriter())
            {
                writer.Write(LinkSettings.Behavior, HwLinkOptions.LinkBehavior.ShellExecute);
                writer.Write(LinkSettings.Enabled, true);
                writer.Write(LinkSettings.PluginDateTime, stamp);
            }
            store.Save();

            // A second host, not the one behind the store above, so every value checked below
            // comes only from the file on disk.
            var host = new SettingsHost(folder.Folder);
            host.Load();
            LinkSettingsStore loaded = Assert.Single(host.Stores);
            Assert.Equal(store.Id, loaded.Id);
            Assert.False(loaded.IsDirty);
            var rule = new HwLinkOptions(loaded);
            Assert.Equal("Rule", rule.Name);
            Assert.True(rule.Enabled);
            Assert.Equal(HwLinkOptions.LinkBehavior.ShellExecute, rule.Behavior);
            Assert.Equal(stamp, rule.PluginDateTime);
            // Keywords was never written, so it reads back as null.
            Assert.Null(rule.Keywords);
        }
    }

    [Fact]
    public void Load_GivesRulesWithoutIdAFreshOneAndOptionsTheirDefaults()
    {
        // The options file sets only MouseAction, so every other option checked below must come
        // from a default.
        using (var folder = new SettingsFolder((Settings.MouseAction, "AltClick")))
        {
            // Neither rule file has an Id or Enabled element, and this one also carries an element
            // the store does not know, which must not stop the load.
            File.WriteAllText(Path.Combine(folder.Folder, "Links", "a.xml"), "<LinkSettings><Name>A</Name><Unknown>x</Unknown></LinkSettings>");
            File.WriteAllText(Path.Combine(folder.Folder, "Links", "b.xml"), "<LinkSettings><Name>B</Name></LinkSettings>");
            var host = new SettingsHost(folder.Folder);
            host.Load();

            Assert.Equal(new[] { "A", "B" }, new[] { host.Stores[0].Name, host.Stores[1].Name });
            Assert.NotEqual(Guid.Empty, host.Stores[0].Id);
            Assert.NotEqual(host.Stores[0].Id, host.Stores[1].Id);
            // A rule file without an Enabled element loads as disabled.
            Assert.False(host.Stores[0].Enabled);
            Assert.Equal(HwMouseAction.AltClick, host.GetOption<HwMouseAction>(Settings.MouseAction));
            Assert.True(host.GetOption<bool>(Settings.Enabled));
            Assert.Equal(1000, host.GetOption<int>(Settings.RegexTimeout));
            Assert.Null(host.GetOption(Settings.PluginPaths));
        }
    }

    [Fact]
    public void PluginStores_KeepRuleAndTypeApartAndAreDeleted()
    {
        using (var folder = new SettingsFolder())
        {
            // Loads the lookup for this folder first, because the stores below are reached only
            // through the static PluginUtils calls.
            folder.Load();
            Guid link = Guid.NewGuid();
            // The store keyed by the factory type alone is kept apart from the SamplePlugin stores
            // keyed by rule id.
            using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory>())
                store["key"] = "type";
            using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory.SamplePlugin>(link))
                store["key"] = "rule";

            // A different rule id gives a different store, so the value written for the link id is
            // not seen here.
            using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory.SamplePlugin>(Guid.NewGuid()))
                Assert.Null(store["key"]);
            using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory.SamplePlugin>(link))
                Assert.Equal("rule", store["key"]);

            PluginUtils.DeleteSettingsStore<LinkOptionsLookup.SampleFactory.SamplePlugin>(link);
            // Deleting the same rule store a second time must not throw.
            PluginUtils.DeleteSettingsStore<LinkOptionsLookup.SampleFactory.SamplePlugin>(link);
            using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory.SamplePlugin>(link))
                Assert.Null(store["key"]);
            // Deleting the rule store leaves the store kept for the factory type.
            using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory>())
                Assert.Equal("type", store["key"]);
        }
    }
}
