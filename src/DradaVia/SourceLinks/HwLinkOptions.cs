/*
 * Presents one LinkSettingsStore as a link rule. Id, Name and Enabled come straight from the
 * store. Every other setting is read through a new reader on each property access, and PluginRegex
 * and PluginDateTime are written back through a new writer. Nothing is cached, so each read shows
 * the store's current contents.
 */
using System;

namespace DradaVia.SourceLinks
{
    /// <summary>
    /// One link rule, read and written through its LinkSettingsStore.
    /// </summary>
    internal class HwLinkOptions
    {
        internal enum LinkBehavior
        {
            OpenUrl,
            ShellExecute
        }

        internal HwLinkOptions(LinkSettingsStore store)
        {
            Store = store;
        }

        internal LinkSettingsStore Store { get; private set; }

        /// <summary>
        /// Each call gives a new random Guid.
        /// </summary>
        internal static Guid CreatePersistedLinkOptionsId()
        {
            return Guid.NewGuid();
        }

        public Guid Id => Store.Id;
        public string Name => Store.Name;
        public bool Enabled => Store.Enabled;
        public string Keywords => Read<string>(LinkSettings.Keywords);
        public string KeywordSfx => Read<string>(LinkSettings.KeywordSfx);
        public string ValueType => Read<string>(LinkSettings.ValueType);
        public string UrlExe => Read<string>(LinkSettings.UrlExe);
        public string Args => Read<string>(LinkSettings.Args);
        /// <summary>
        /// An unset behavior reads as OpenUrl.
        /// </summary>
        public LinkBehavior Behavior => Read(LinkSettings.Behavior, LinkBehavior.OpenUrl);

        public string PluginRegex
        {
            get => Read<string>(LinkSettings.PluginRegex);
            set => Write(LinkSettings.PluginRegex, value);
        }

        internal FileStamp PluginDateTime
        {
            get => Read<FileStamp>(LinkSettings.PluginDateTime);
            // GetPattern compares this stamp with the plugin assembly's current one to decide
            // whether the stored PluginRegex is stale.
            set => Write(LinkSettings.PluginDateTime, value);
        }

        /// <summary>
        /// A rule that names no plugin has the default name, for which no factory is registered.
        /// </summary>
        public PluginName PluginName
        {
            get
            {
                string name = Read<string>(LinkSettings.PluginName);
                // The plugin id is read only when a name is stored; a missing id reads as the
                // default Guid.
                return name == null ? PluginName.DefaultPluginName : PluginName.Create(name, Read<Guid>(LinkSettings.PluginId));
            }
        }

        public IPlugin Plugin => PluginInstance.GetPlugin(Id, PluginName);

        private T Read<T>(LinkSettings key, T defaultValue = default(T))
        {
            // Each read opens and disposes its own reader, so reading three properties opens three
            // readers.
            using (ISettingsReader<LinkSettings> reader = Store.CreateReader())
                return reader.Read(key, defaultValue);
        }

        private void Write<T>(LinkSettings key, T value)
        {
            // Each write opens and disposes its own writer, so every setter call is written on its
            // own.
            using (ISettingsWriter<LinkSettings> writer = Store.CreateWriter())
                writer.Write(key, value);
        }
    }
}
