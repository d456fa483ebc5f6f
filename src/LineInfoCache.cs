using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

/// <summary>
/// Finds the markers of one view's lines. Matches are cached by the hash of the line's text until
/// the link tables are rebuilt.
/// </summary>
internal class LineInfoCache
{
    private readonly ITextView m_View;
    private readonly Dictionary<uint, Tuple<string, List<Tuple<Match, int>>>> m_Matches = new Dictionary<uint, Tuple<string, List<Tuple<Match, int>>>>();
    private int m_Generation = -1;

    public LineInfoCache(ITextView view)
    {
        m_View = view;
    }

    /// <summary>
    /// One MarkerMatch per match of each link pattern on the line; true when there are any.
    /// </summary>
    public bool FindMarkers(ITextViewLine line, bool forceUpdate, out EditorContext editorContext)
    {
        ActiveEditor editor = ActiveEditor.FromView(m_View);
        editorContext = new EditorContext(line, m_View as IWpfTextView, editor?.FileName, editor?.ProjectName, editor?.SolutionName);

        if (m_Generation != LinkOptionsLookup.Generation)
        {
            m_Matches.Clear();
            m_Generation = LinkOptionsLookup.Generation;
        }

        string text = line.Extent.GetText();
        uint hash = Fnv1aHash.Compute(text);
        if (forceUpdate || !m_Matches.TryGetValue(hash, out var cached) || cached.Item1 != text)
            m_Matches[hash] = cached = Tuple.Create(text, MatchLine(text));

        foreach (Tuple<Match, int> match in cached.Item2)
            editorContext.Markers.Add(new MarkerMatch(editorContext, match.Item1, 0, match.Item2));
        return editorContext.Markers.Count > 0;
    }

    /// <summary>
    /// The marker of the line that holds the point, or null.
    /// </summary>
    public MarkerMatch FindMarkerAt(ITextViewLine line, SnapshotPoint point)
    {
        if (line == null || !FindMarkers(line, false, out EditorContext editorContext))
            return null;
        return editorContext.Markers.FirstOrDefault(marker => marker.GetSpan(point.Snapshot)?.Contains(point) == true);
    }

    private static List<Tuple<Match, int>> MatchLine(string text)
    {
        var matches = new List<Tuple<Match, int>>();
        Regex[] regexes = LinkOptionsLookup.LinkRegex;
        for (int i = 0; i < regexes.Length; i++)
        {
            if (regexes[i] == null)
                continue;
            try
            {
                foreach (Match match in regexes[i].Matches(text))
                    matches.Add(Tuple.Create(match, i));
            }
            catch (RegexMatchTimeoutException e)
            {
                SourceLinksHelper.LogException(e, true);
            }
        }
        return matches;
    }
}
