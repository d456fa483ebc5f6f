/*
 * Keeps the link-rule stores and the extension-wide options of one settings folder. Load rebuilds
 * both from disk and replaces what was held before. Save writes one store back to its own file,
 * and GetSettingsStorePath says where a rule's file belongs. An option read prefers the text from
 * Options.xml, then the built-in default below. The typed overload converts that text with the
 * type's TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DradaVia.SourceLinks;

/// <summary>
/// The settings folder: one file per link rule in Links/, the extension-wide options in Options.xml.
/// </summary>
internal class SettingsHost
{
    private readonly List<LinkSettingsStore> m_Stores = new List<LinkSettingsStore>();
    /// <summary>
    /// Holds only the options whose element name parsed as a Settings value, as text that is not
    /// yet converted.
    /// </summary>
    private readonly Dictionary<Settings, string> m_Options = new Dictionary<Settings, string>();

    /// <summary>
    /// Options that Options.xml leaves out take these values.
    /// </summary>
    private static readonly Dictionary<Settings, string> s_DefaultOptions = new Dictionary<Settings, string>
    {
        [Settings.Enabled] = bool.TrueString,
        [Settings.MouseAction] = nameof(HwMouseAction.CtrlClick),
        [Settings.RegexTimeout] = "1000",
        [Settings.IncludeDebugPlugins] = bool.FalseString,
    };

    public SettingsHost(string folder)
    {
        Folder = folder;
    }

    public string Folder { get; private set; }

    public IReadOnlyList<LinkSettingsStore> Stores => m_Stores;

    public void Add(LinkSettingsStore store)
    {
        m_Stores.Add(store);
    }

    public void Remove(LinkSettingsStore store)
    {
        m_Stores.Remove(store);
    }

    public string GetSettingsStorePath(Guid id)
    {
        // For example Folder\Links\{guid}.xml, with the Guid in its default hyphenated form; Load
        // scans this same folder and extension.
        return Path.Combine(Folder, "Links", $"{id}.xml");
    }

    public void Save(LinkSettingsStore store)
    {
        // Each entry becomes an element named by its key, which is the name that Load looks up
        // with root.Element.
        var root = new XElement("LinkSettings", store.Entries.Select(entry => new XElement(entry.Key.ToString(), entry.Value)));
        // Creates the Links folder on the first save and does nothing if it exists.
        Directory.CreateDirectory(Path.GetDirectoryName(store.FilePath));
        File.WriteAllText(store.FilePath, XmlFormatter.Format(root.ToString()));
    }

    /// <summary>
    /// Reads the rules in file-name order and the options; a file that doesn't load is logged and
    /// skipped, and unknown element names are ignored.
    /// </summary>
    public void Load()
    {
        // Clearing first makes a second Load replace the state rather than add to it.
        m_Stores.Clear();
        m_Options.Clear();

        string linksFolder = Path.Combine(Folder, "Links");
        if (Directory.Exists(linksFolder))
        {
            // Ordinal order keeps the sequence the same however the file system enumerates the
            // files.
            foreach (string file in Directory.GetFiles(linksFolder, "*.xml").OrderBy(file => file, StringComparer.Ordinal))
            {
                try
                {
                    XElement root = XDocument.Load(file).Root;
                    // The reader answers each setting with the text of its element, or null where
                    // the file has no such element.
                    new LinkSettingsStore(this, setting => root.Element(setting.ToString())?.Value);
                }
                catch (Exception e)
                {
                    SourceLinksHelper.LogException(e, true);
                }
            }
        }

        string optionsFile = Path.Combine(Folder, "Options.xml");
        try
        {
            if (File.Exists(optionsFile))
            {
                foreach (XElement option in XDocument.Load(optionsFile).Root.Elements())
                {
                    // The match is case-sensitive, and a name repeated in the file keeps its last
                    // value.
                    if (Enum.TryParse(option.Name.LocalName, out Settings key))
                        m_Options[key] = option.Value;
                }
            }
        }
        catch (Exception e)
        {
            SourceLinksHelper.LogException(e, true);
        }
    }

    public string GetOption(Settings key)
    {
        // Returns null only for a key that is neither in Options.xml nor among the defaults.
        if (m_Options.TryGetValue(key, out string value) || s_DefaultOptions.TryGetValue(key, out value))
            return value;
        return null;
    }

    /// <summary>
    /// The option converted to T; a value that doesn't convert is logged and gives the default.
    /// </summary>
    public T GetOption<T>(Settings key)
    {
        try
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(GetOption(key));
        }
        catch (Exception e)
        {
            SourceLinksHelper.LogException(e, true);
            // For example, a MouseAction of "Triple" fails to convert, is logged, and CtrlClick
            // comes back.
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(s_DefaultOptions[key]);
        }
    }
}
