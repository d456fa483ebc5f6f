using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace DradaVia.SourceLinks
{
    /// <summary>
    /// Helpers for plugins: markup for tooltips, and settings stores kept per plugin type and per link
    /// rule.
    /// </summary>
    public static class PluginUtils
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Markup tag names and the XAML inline each becomes; a closing tag takes the first word.
        /// </summary>
        private static readonly Dictionary<string, string> s_MarkupTags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["H1"] = "Span FontWeight=\"Bold\" FontSize=\"24\"",
            ["H2"] = "Span FontWeight=\"Bold\" FontSize=\"20\"",
            ["H3"] = "Span FontWeight=\"Bold\" FontSize=\"18\"",
            ["H4"] = "Span FontWeight=\"Bold\" FontSize=\"16\"",
            ["H5"] = "Span FontWeight=\"Bold\" FontSize=\"14\"",
            ["H6"] = "Span FontWeight=\"Bold\" FontSize=\"12\"",
            ["B"] = "Bold",
            ["STRONG"] = "Bold",
            ["I"] = "Italic",
            ["EM"] = "Italic",
            ["U"] = "Underline",
            ["INS"] = "Underline",
            ["DEL"] = "Span TextDecorations=\"Strikethrough\"",
            ["S"] = "Span TextDecorations=\"Strikethrough\"",
            ["BR"] = "LineBreak",
        };

        /// <summary>
        /// Escapes text for element content or, with attribute, for an attribute value. A parser folds
        /// a raw CR into LF, and in an attribute also LF and tab into spaces, so those are written as
        /// character references.
        /// </summary>
        public static string EncodeXML(string text, bool attribute = false)
        {
            if (text == null)
                return null;

            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '\r': sb.Append("&#xD;"); break;
                    case '\n' when attribute: sb.Append("&#xA;"); break;
                    case '\t' when attribute: sb.Append("&#x9;"); break;
                    case '"' when attribute: sb.Append("&quot;"); break;
                    case '\'' when attribute: sb.Append("&apos;"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Plain text as XAML inlines, each line break a LineBreak; with a tag, wrapped in that element
        /// in the WPF namespace so that XamlReader takes it.
        /// </summary>
        public static string WrapTextInXAML(string text, string tag = null)
        {
            string xaml = string.Join("<LineBreak/>", Regex.Split(text ?? string.Empty, "\r\n|\n|\r").Select(line => EncodeXML(line)));
            return tag == null ? xaml : $"<{tag} xmlns=\"{XamlNamespace}\">{xaml}</{tag}>";
        }

        /// <summary>
        /// HTML-like markup as XAML inlines under a Span root; unknown tags are left as written.
        /// </summary>
        public static string WrapMarkupInXAML(string markup)
        {
            string xaml = Regex.Replace(markup ?? string.Empty, @"<(/?)(\w+)\s*(/?)>", m =>
            {
                if (!s_MarkupTags.TryGetValue(m.Groups[2].Value, out string element))
                    return m.Value;
                return m.Groups[1].Length > 0 ? $"</{element.Split(' ')[0]}>" : $"<{element}{m.Groups[3].Value}>";
            });
            return $"<Span xmlns=\"{XamlNamespace}\">{xaml}</Span>";
        }

        public static IPluginSettingsStore GetSettingsStore<T>() where T : IPluginFactory
        {
            return new PluginSettingsStore(GetSettingsStorePath(typeof(T), null));
        }

        public static IPluginSettingsStore GetSettingsStore<T>(Guid linkId) where T : IPlugin
        {
            return new PluginSettingsStore(GetSettingsStorePath(typeof(T), linkId));
        }

        public static void DeleteSettingsStore<T>() where T : IPluginFactory
        {
            DeleteFile(GetSettingsStorePath(typeof(T), null));
        }

        public static void DeleteSettingsStore<T>(Guid linkId) where T : IPlugin
        {
            DeleteFile(GetSettingsStorePath(typeof(T), linkId));
        }

        private static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Stores are named by the type's GuidAttribute; Type.GUID can't serve, since Mono gives a
        /// type without one Guid.Empty.
        /// </summary>
        private static string GetSettingsStorePath(Type type, Guid? linkId)
        {
            GuidAttribute attribute = type.GetCustomAttribute<GuidAttribute>();
            if (attribute == null)
                throw new ArgumentException($"Type '{type.FullName}' has no GuidAttribute.", nameof(type));

            string folder = Path.Combine(LinkOptionsLookup.Instance.Host.Folder, "Plugins");
            Guid typeGuid = new Guid(attribute.Value);
            return linkId.HasValue ? Path.Combine(folder, typeGuid.ToString(), $"{linkId.Value}.xml") : Path.Combine(folder, $"{typeGuid}.xml");
        }

        /// <summary>
        /// Loaded when created, written on Dispose when changed. Keys and values are kept as encoded
        /// names, so that any string without NUL fits into the XML file.
        /// </summary>
        private sealed class PluginSettingsStore : IPluginSettingsStore
        {
            private readonly string m_Path;
            private readonly Dictionary<string, string> m_Values = new Dictionary<string, string>();
            private bool m_Changed;

            internal PluginSettingsStore(string path)
            {
                m_Path = path;
                if (File.Exists(path))
                {
                    foreach (XElement setting in XDocument.Load(path).Root.Elements("Setting"))
                        m_Values[XmlConvert.DecodeName((string)setting.Attribute("Key"))] = XmlConvert.DecodeName((string)setting.Attribute("Value"));
                }
            }

            public string this[string key]
            {
                get => m_Values.TryGetValue(key, out string value) ? value : null;
                set
                {
                    if (string.Equals(this[key], value, StringComparison.Ordinal))
                        return;
                    if (value == null)
                        m_Values.Remove(key);
                    else
                        m_Values[key] = value;
                    m_Changed = true;
                }
            }

            public void Dispose()
            {
                if (!m_Changed)
                    return;

                Directory.CreateDirectory(Path.GetDirectoryName(m_Path));
                new XElement("Settings", m_Values.Select(pair => new XElement("Setting",
                    new XAttribute("Key", XmlConvert.EncodeName(pair.Key)),
                    new XAttribute("Value", XmlConvert.EncodeName(pair.Value))))).Save(m_Path);
                m_Changed = false;
            }
        }
    }
}
