using System;

namespace DradaVia.SourceLinks
{
    /// <summary>
    /// Switches a plugin reports through IPlugin.Flags.
    /// </summary>
    [Flags]
    public enum PluginFlags
    {
        None = 0,
        /// <summary>
        /// The URL is not shown as the link's tooltip.
        /// </summary>
        SuppressUrlTooltips = 1 << 0,
    }

    /// <summary>
    /// One plugin instance serves one link rule: it supplies the rule's pattern, tooltip and URL and
    /// runs its actions.
    /// </summary>
    public interface IPlugin : IDisposable
    {
        PluginFlags Flags { get; }
        string GetRegex();
        void Configure();
        void Execute(MarkerContext ctx);
        void ContextExecute(MarkerContext ctx);
        string GetTooltip(MarkerContext ctx);
        string GetUrl(MarkerContext ctx);
    }

    /// <summary>
    /// Creates the plugin of each link rule that names this factory.
    /// </summary>
    public interface IPluginFactory : IDisposable
    {
        string Name { get; }
        IPlugin CreatePlugin(Guid linkId);
    }

    /// <summary>
    /// String settings of a plugin type or of one of its link rules; a missing key reads null.
    /// </summary>
    public interface IPluginSettingsStore : IDisposable
    {
        string this[string key] { get; set; }
    }
}
