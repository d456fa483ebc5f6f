/*
 * Logs the link markers found on the first visible lines of the active editor. It gets the editor,
 * its line-info cache and its text view, and returns quietly if any is missing. It scrolls the
 * start of the document into view, asks the cache for markers on each formatted line and writes
 * each marker's start, length and texts to the debug output.
 */
using System.ComponentModel;

[Category("LineInfoCache")]
[DisplayName("LineInfoCacheTest")]
internal class LineInfoCacheTestRunner : TestFramework.TestCase
{
    public override void Execute()
    {
        var editor = ActiveEditor.GetCurrent();
        if (editor == null)
            return;
        var cache = editor.LineInfoCache;
        if (cache == null)
            return;
        var view = editor.GetTextView();
        if (view == null)
            return;
        var span = new Microsoft.VisualStudio.Text.SnapshotSpan(view.TextSnapshot, 0, 1);
        view.ViewScroller.EnsureSpanVisible(span);
        int i = 0;

        foreach(var tvl in view.TextViewLines)
        {
            EditorContext editorContext;
            if (cache.FindMarkers(tvl, false, out editorContext))
            {
                var text = tvl.Extent.GetText();
                foreach (MarkerMatch m in editorContext.Markers)
                    Debug(string.Format("'{0}' '{1}' '{2}' '{3}' '{4}'", m.MarkerStart, m.MarkerLength, m.GetMarkerText(text), m.GetKeywordText(text), m.GetValueText(text)), false);
            }
            // Only ten lines are examined, and every line counts toward that limit whether or not
            // it had markers.
            if (++i == 10)
                break;
        }
    }
}
