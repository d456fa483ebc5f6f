using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DradaVia.SourceLinks;

/// <summary>
/// The loaded link rules, the registered plugin factories and the lookup tables built from them.
/// The tables are parallel, one entry per enabled rule in Links order, so that a marker's index
/// finds its pattern, groups, adornment and rule.
/// </summary>
internal class LinkOptionsLookup
{
    private static IPluginFactory[] s_Factories = new IPluginFactory[0];
    private static readonly List<Tuple<IPluginFactory, LinkSettingsStore>> s_CreatedLinks = new List<Tuple<IPluginFactory, LinkSettingsStore>>();
    private static HwLinkOptions[] s_TableLinks = new HwLinkOptions[0];

    internal static LinkOptionsLookup Instance { get; private set; }
    internal static Regex[] LinkRegex { get; private set; } = new Regex[0];
    internal static Tuple<int, int>[] Keywords { get; private set; } = new Tuple<int, int>[0];
    internal static LinkAdornment[] Adornments { get; private set; } = new LinkAdornment[0];

    /// <summary>
    /// Counts the rebuilds, so that caches of matches know when they are stale.
    /// </summary>
    internal static int Generation { get; private set; }

    private LinkOptionsLookup(SettingsHost host)
    {
        Host = host;
    }

    internal SettingsHost Host { get; private set; }

    internal IEnumerable<HwLinkOptions> Links => Host.Stores.Select(store => new HwLinkOptions(store));

    /// <summary>
    /// Reads the settings folder, loads the plugin factories it names and builds the tables.
    /// </summary>
    internal static LinkOptionsLookup Load(SettingsHost host)
    {
        // Everything of an earlier load goes: its rules with their host, its plugins and factories.
        Instance = null;
        ClearAll();
        PluginInstance.DisposeWhere();
        DisposeFactories(s_Factories);
        host.Load();
        Instance = new LinkOptionsLookup(host);
        LoadPluginFactories(host);
        Rebuild();
        return Instance;
    }

    internal static void DebugLog(string message, bool isError)
    {
        Trace.WriteLine(message, isError ? "SourceLinks error" : "SourceLinks");
    }

    internal static IPluginFactory[] GetFactories()
    {
        return s_Factories;
    }

    private static void RegisterFactory(IPluginFactory factory)
    {
        s_Factories = s_Factories.Concat(new[] { factory }).ToArray();
    }

    /// <summary>
    /// Registers the factory and adds an enabled rule for its plugin.
    /// </summary>
    internal static HwLinkOptions CreatePersistedLinkOptions(IPluginFactory factory, Guid id = default(Guid))
    {
        RegisterFactory(factory);
        PluginName name = PluginName.FromFactory(factory);
        if (id == Guid.Empty)
            id = HwLinkOptions.CreatePersistedLinkOptionsId();

        var store = new LinkSettingsStore(Instance.Host, setting => setting switch
        {
            LinkSettings.Enabled => bool.TrueString,
            LinkSettings.Id => id.ToString(),
            LinkSettings.Name or LinkSettings.PluginName => name.Name,
            LinkSettings.PluginId => name.Id.ToString(),
            _ => null,
        });
        s_CreatedLinks.Add(Tuple.Create(factory, store));
        Rebuild();
        return new HwLinkOptions(store);
    }

    /// <summary>
    /// Disposes the factories registered with CreatePersistedLinkOptions and their plugin
    /// instances, and drops the rules made for them; loaded factories stay.
    /// </summary>
    internal static void ClearAll()
    {
        IPluginFactory[] factories = s_CreatedLinks.Select(link => link.Item1).ToArray();
        foreach (Tuple<IPluginFactory, LinkSettingsStore> link in s_CreatedLinks)
            Instance?.Host.Remove(link.Item2);
        s_CreatedLinks.Clear();
        PluginInstance.DisposeWhere(instance => factories.Contains(instance.Factory));
        DisposeFactories(factories);
        Rebuild();
    }

    private static void DisposeFactories(IPluginFactory[] factories)
    {
        foreach (IPluginFactory factory in factories)
            PluginInstance.DisposeFactory(factory);
        s_Factories = s_Factories.Except(factories).ToArray();
    }

    internal static HwLinkOptions GetPersistedLinkOptions(Guid id)
    {
        return Instance?.Links.FirstOrDefault(link => link.Id == id);
    }

    internal HwLinkOptions GetLinkOptions(int index, bool logErrors)
    {
        HwLinkOptions[] links = s_TableLinks;
        if (index >= 0 && index < links.Length)
            return links[index];
        if (logErrors)
            SourceLinksHelper.LogError($"{nameof(GetLinkOptions)}: no link rule at index {index}");
        return null;
    }

    /// <summary>
    /// Builds the tables from the enabled rules. A bad or empty pattern is logged with the rule's
    /// name and leaves a null entry, so that the other rules still match.
    /// </summary>
    internal static void Rebuild()
    {
        HwLinkOptions[] links = Instance?.Links.Where(link => link.Enabled).ToArray() ?? new HwLinkOptions[0];
        var regexes = new Regex[links.Length];
        var keywords = new Tuple<int, int>[links.Length];
        var adornments = new LinkAdornment[links.Length];
        TimeSpan timeout = Instance == null ? Regex.InfiniteMatchTimeout : TimeSpan.FromMilliseconds(Instance.Host.GetOption<int>(Settings.RegexTimeout));

        for (int i = 0; i < links.Length; i++)
        {
            adornments[i] = new LinkAdornment(links[i]);
            string pattern = GetPattern(links[i]);
            try
            {
                if (string.IsNullOrEmpty(pattern))
                    throw new ArgumentException("The pattern is empty.");
                var regex = new Regex(pattern, RegexOptions.None, timeout);
                int keyword = regex.GroupNumberFromName("Keyword");
                if (keyword < 0 && regex.GetGroupNumbers().Contains(1))
                    keyword = 1;
                regexes[i] = regex;
                keywords[i] = Tuple.Create(keyword, regex.GroupNumberFromName("Value"));
            }
            catch (ArgumentException e)
            {
                SourceLinksHelper.LogError($"Link rule '{links[i].Name}' has a bad pattern '{pattern}': {e.Message}");
            }
        }

        s_TableLinks = links;
        LinkRegex = regexes;
        Keywords = keywords;
        Adornments = adornments;
        Generation++;
    }

    /// <summary>
    /// A plugin's pattern is kept in the rule, and asked again only when the rule has none or the
    /// plugin's assembly changed since.
    /// </summary>
    private static string GetPattern(HwLinkOptions link)
    {
        IPlugin plugin = link.Plugin;
        if (plugin == null)
        {
            string keywords = string.Join("|", (link.Keywords ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Regex.Escape));
            if (keywords.Length == 0)
                return null;
            string value = link.ValueType == "Number" ? @"\d+" : @"\w+";
            return $"(?<Keyword>{keywords}){Regex.Escape(link.KeywordSfx ?? string.Empty)}(?<Value>{value})";
        }

        IPluginFactory factory = link.PluginName.GetPluginFactory();
        FileStamp stamp = FileStamp.FromFile(factory.GetType().Assembly.Location);
        if (string.IsNullOrEmpty(link.PluginRegex) || !stamp.Equals(link.PluginDateTime))
        {
            try
            {
                link.PluginRegex = plugin.GetRegex();
                link.PluginDateTime = stamp;
            }
            catch (Exception e)
            {
                PluginInstance.LogPluginException("Plugin threw an exception in IPlugin.GetRegex.", e, factory, plugin, link.Id);
            }
        }
        return link.PluginRegex;
    }

    /// <summary>
    /// Registers every factory type with a parameterless constructor in the DLLs, or folders of
    /// DLLs, that PluginPaths names, and with IncludeDebugPlugins in this assembly too. A factory
    /// whose constructor throws is logged and skipped.
    /// </summary>
    private static void LoadPluginFactories(SettingsHost host)
    {
        var assemblies = new List<Assembly>();
        foreach (string entry in (host.GetOption(Settings.PluginPaths) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            try
            {
                string path = Path.Combine(host.Folder, entry.Trim());
                assemblies.AddRange((Directory.Exists(path) ? Directory.GetFiles(path, "*.dll") : new[] { path }).Select(Assembly.LoadFrom));
            }
            catch (Exception e)
            {
                SourceLinksHelper.LogError($"Plugin path '{entry}' can't be loaded: {e.Message}");
            }
        }
        if (host.GetOption<bool>(Settings.IncludeDebugPlugins))
            assemblies.Add(typeof(LinkOptionsLookup).Assembly);

        foreach (Type type in assemblies.SelectMany(assembly => SourceLinksHelper.GetLoadableTypes(assembly, typeof(IPluginFactory))))
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                if (constructor != null)
                    RegisterFactory((IPluginFactory)constructor.Invoke(null));
            }
            catch (TargetInvocationException e)
            {
                PluginInstance.LogPluginException($"Plugin factory '{type.FullName}' could not be created.", e.InnerException, null);
            }
        }
    }

    /// <summary>
    /// A plugin to try the extension with: "sample:N" links to a URL kept in its settings.
    /// </summary>
    [Guid("3C8D2F7A-5B14-4E0B-9F6A-2D7E1C4B8A90")]
    internal class SampleFactory : IPluginFactory
    {
        public string Name => "Sample";

        public IPlugin CreatePlugin(Guid linkId)
        {
            return new SamplePlugin(linkId);
        }

        public void Dispose()
        {
        }

        [Guid("9E41B6C2-07D3-4A8F-B5E1-6C2F9A3D7E14")]
        internal class SamplePlugin : IPlugin
        {
            private const string UrlFormatKey = "UrlFormat";
            private const string DefaultUrlFormat = "https://example.com/sample/{0}";
            private readonly Guid m_LinkId;

            internal SamplePlugin(Guid linkId)
            {
                m_LinkId = linkId;
            }

            public PluginFlags Flags => PluginFlags.None;

            public string GetRegex()
            {
                return @"\b(sample)[:#](?<Value>\d+)";
            }

            /// <summary>
            /// Writes the URL format into the rule's store, where it can be edited.
            /// </summary>
            public void Configure()
            {
                using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<SamplePlugin>(m_LinkId))
                    store[UrlFormatKey] = store[UrlFormatKey] ?? DefaultUrlFormat;
            }

            public void Execute(MarkerContext ctx)
            {
                SourceLinksHelper.ShellExecute(GetUrl(ctx), null);
            }

            public void ContextExecute(MarkerContext ctx)
            {
                Execute(ctx);
            }

            public string GetTooltip(MarkerContext ctx)
            {
                return PluginUtils.WrapTextInXAML($"Sample {ctx.ValueText}\n{GetUrl(ctx)}", "TextBlock");
            }

            public string GetUrl(MarkerContext ctx)
            {
                using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<SamplePlugin>(m_LinkId))
                    return string.Format(store[UrlFormatKey] ?? DefaultUrlFormat, ctx.ValueText);
            }

            public void Dispose()
            {
            }
        }
    }
}
