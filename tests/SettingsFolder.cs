using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DradaVia.SourceLinks;
using EditorStandIn;
using Microsoft.VisualStudio.Text.Formatting;
using Xunit;

// The extension keeps its rules and plugins in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A temporary settings folder for the extension, with its log collected while it lives.
/// </summary>
internal sealed class SettingsFolder : IDisposable
{
    private readonly StringWriter m_Log = new StringWriter();
    private readonly TraceListener m_Listener;

    public SettingsFolder(params (Settings, string)[] options)
    {
        DataHome = Path.Combine(Path.GetTempPath(), "SourceLinksTests", Guid.NewGuid().ToString("N"));
        Folder = Path.Combine(DataHome, "SourceLinks");
        Directory.CreateDirectory(Path.Combine(Folder, "Links"));
        new XElement("Settings", options.Select(option => new XElement(option.Item1.ToString(), option.Item2))).Save(Path.Combine(Folder, "Options.xml"));
        m_Listener = new TextWriterTraceListener(m_Log);
        Trace.Listeners.Add(m_Listener);
    }

    public string DataHome { get; }
    public string Folder { get; }

    public string Log
    {
        get
        {
            Trace.Flush();
            return m_Log.ToString();
        }
    }

    public Guid AddRule(params (LinkSettings, string)[] values)
    {
        Guid id = Guid.NewGuid();
        new XElement("LinkSettings", values.Select(value => new XElement(value.Item1.ToString(), value.Item2)),
            new XElement("Enabled", "True"), new XElement("Id", id)).Save(Path.Combine(Folder, "Links", $"{id}.xml"));
        return id;
    }

    public LinkOptionsLookup Load()
    {
        return LinkOptionsLookup.Load(new SettingsHost(Folder));
    }

    /// <summary>
    /// Opens the text in a stand-in view and starts the extension on it, as Visual Studio does on
    /// its first view.
    /// </summary>
    public StandInTextView Open(string text)
    {
        typeof(LinkOptionsLookup).GetProperty(nameof(LinkOptionsLookup.Instance), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        var view = new StandInTextView(text, Path.Combine(DataHome, "src", "file.cs"));
        new SourceLinksTextViewListener().TextViewCreated(view);
        return view;
    }

    public static MarkerMatch[] Markers(StandInTextView view, int line = 0)
    {
        ActiveEditor.GetCurrent().LineInfoCache.FindMarkers(view.TextViewLines[line], false, out EditorContext context);
        // Rules load in the order of their file names, which are random ids here.
        return context.Markers.OrderBy(marker => marker.MarkerStart).ToArray();
    }

    public void Dispose()
    {
        LinkOptionsLookup.ClearAll();
        Trace.Listeners.Remove(m_Listener);
        Directory.Delete(DataHome, true);
    }
}
