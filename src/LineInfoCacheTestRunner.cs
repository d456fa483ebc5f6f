using System.ComponentModel;

/// <summary>
/// Test that scrolls the active editor to its start and logs start, length and the three texts of
/// every marker on up to the first ten visible lines.
/// </summary>
[Category("LineInfoCache")]
[DisplayName("LineInfoCacheTest")]
internal class LineInfoCacheTestRunner : TestFramework.TestCase
{
    public override void Execute()
    {
        var g = ActiveEditor.GetCurrent();
        if (g == null)
            return;
        var cache = g.LineInfoCache;
        if (cache == null)
            return;
        var vw = g.GetTextView();
        if (vw == null)
            return;
        // Making the first character visible puts the top of the document into TextViewLines
        // before they are walked.
        var s = new Microsoft.VisualStudio.Text.SnapshotSpan(vw.TextSnapshot, 0, 1);
        vw.ViewScroller.EnsureSpanVisible(s);
        int i = 0;

        foreach(var tvl in vw.TextViewLines)
        {
            EditorContext editorContext;
            if (cache.FindMarkers(tvl, false, out editorContext))
            {
                var text = tvl.Extent.GetText();
                foreach (MarkerMatch m in editorContext.Markers)
                    Debug(string.Format("'{0}' '{1}' '{2}' '{3}' '{4}'", m.MarkerStart, m.MarkerLength, m.GetMarkerText(text), m.GetKeywordText(text), m.GetValueText(text)), false);
            }
            // The counter includes lines without markers, so at most ten lines are inspected.
            if (++i == 10)
                break;
        }
    }
}
