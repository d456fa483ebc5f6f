using System;
using System.Diagnostics;
using System.IO;
using DradaVia.SourceLinks;
using EditorStandIn;
using Microsoft.VisualStudio.Text.Formatting;

/// <summary>
/// Does Visual Studio's part and no more: opens a text file in a stand-in view, hands the view to
/// the extension's start, prints the markers of each line and clicks the first one.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        // Sends Trace output, such as LinkOptionsLookup.DebugLog messages, to the console.
        Trace.Listeners.Add(new ConsoleTraceListener());
        string filePath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("examples", "data", "example.txt"));
        var view = new StandInTextView(File.ReadAllText(filePath), filePath);
        new SourceLinksTextViewListener().TextViewCreated(view);

        // GetCurrent gives the editor attached or focused last, so null here means attaching the
        // listener set none.
        ActiveEditor editor = ActiveEditor.GetCurrent();
        if (editor == null)
        {
            Console.WriteLine("SourceLinks is not enabled.");
            return 1;
        }

        MarkerMatch first = null;
        foreach (ITextViewLine line in view.TextViewLines)
        {
            // Passing false lets cached matches for identical line text be reused; lines with no
            // markers are skipped.
            if (!editor.LineInfoCache.FindMarkers(line, false, out EditorContext editorContext))
                continue;
            foreach (MarkerMatch marker in editorContext.Markers)
            {
                MarkerContext context = marker.Marker;
                Console.WriteLine($"Line {context.Line}, column {context.Column}: '{context.MarkerText}', keyword '{context.KeywordText}', value '{context.ValueText}'");
                if (context.Url != null)
                    Console.WriteLine($"  Url: {context.Url}");
                if (context.Exe != null)
                    Console.WriteLine($"  Exe: {context.Exe} {context.ExeArgs}");
                IPlugin plugin = marker.GetPlugin();
                if (plugin != null)
                {
                    Console.WriteLine($"  Plugin URL: {plugin.GetUrl(context)}");
                    Console.WriteLine($"  Plugin tooltip: {plugin.GetTooltip(context)}");
                }
                // Keeps only the first marker across all lines, in view order.
                first = first ?? marker;
            }
        }

        if (first != null)
        {
            Console.WriteLine($"Clicking '{first.Marker.MarkerText}':");
            ActiveEditor.ExecuteLink(first, EventArgs.Empty);
        }
        return 0;
    }
}
