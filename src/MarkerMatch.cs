/*
 * Records where one regular-expression link match sits in an editor line and turns it into a
 * populated MarkerContext. The constructor stores the match, keyword and value ranges as (start,
 * length) pairs shifted by matchStartIndex, and the text getters cut those ranges out of a line's
 * text. The Marker property builds the context once, filling in line, column and texts. Later
 * reads return it unchanged while its file, project and solution names match the editor context;
 * otherwise they refresh those names and re-expand the link target from the options for this
 * match's regex index. GetVariableValue supplies the context with event arguments and with
 * viewport, marker or caret rectangles taken from the EditorContext's view.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using DradaVia.SourceLinks;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Formatting;
using System.IO;
using System.Windows.Controls;
using Microsoft.VisualStudio;
using System.Xml.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.VisualStudio.Text.Operations;
using System.Xml.XPath;

internal class MarkerMatch
{
    /// <summary>
    /// Index into the LinkOptionsLookup tables for regex, adornment, keyword groups and options;
    /// -1, or any value outside the regex table, makes IsValid false.
    /// </summary>
    private readonly int _linkRegexIndex = -1;
    /// <summary>
    /// Offsets into the line text as (start, length); the keyword and value bounds use the same
    /// form and stay null when their group is unused or did not match.
    /// </summary>
    private Tuple<int, int> _markerBounds;
    private Tuple<int, int> _keywordBounds;
    private Tuple<int, int> _valueBounds;
    /// <summary>
    /// Built on first read of Marker and reused afterwards.
    /// </summary>
    private MarkerContext _markerContext;
    private readonly EditorContext _editorContext;
    /// <summary>
    /// Exposed to the context through the EVENT_ARGS and IS_MOUSE_EVENT variables.
    /// </summary>
    private EventArgs _eventArgs;

    public MarkerMatch(EditorContext editorContext, Match match, int matchStartIndex, int linkRegexIndex)
    {
        _editorContext = editorContext;
        _linkRegexIndex = linkRegexIndex;

        // matchStartIndex turns regex positions into line offsets: a match at index 3, found in
        // text that begins at offset 10, gives a start of 13.
        _markerBounds = Tuple.Create<int, int>(match.Index + matchStartIndex, match.Length);

        // The pair from GetGroupNumbers holds the group numbers for keyword and value; a negative
        // number means that group is not used, and an unmatched group leaves its bounds null so
        // the text getters return empty.
        var groups = GetGroupNumbers();
        if (groups != null)
        {
            if (groups.Item1 >= 0)
            {
                var g = match.Groups[groups.Item1];
                if (g != null && g.Success)
                    _keywordBounds = Tuple.Create<int, int>(g.Index + matchStartIndex, g.Length);
            }
            if (groups.Item2 >= 0)
            {
                var g = match.Groups[groups.Item2];
                if (g != null && g.Success)
                    _valueBounds = Tuple.Create<int, int>(g.Index + matchStartIndex, g.Length);
            }
        }
    }

    /// <summary>
    /// Returns a resolver for macro expansion that maps KEYWORD and VALUE to the context's matched
    /// texts and any other key to null.
    /// </summary>
    private static Func<string, string> CreateKeywordLookup(MarkerContext markerContext)
    {
        return new KeywordLookup { context = markerContext }.LookupValue;
    }

    /// <summary>
    /// Returns a resolver for FILE, SOLUTION and PROJECT path tokens that reads the context's names
    /// at lookup time.
    /// </summary>
    private static Func<string, string> CreateTokenResolver(MarkerContext markerContext)
    {
        return new TokenResolver { markerContext = markerContext }.Resolve;
    }

    /// <summary>
    /// Converts both corners in place through the view's WPF element into screen coordinates. If
    /// the view or its element is null, or the conversion throws, all four values keep their old
    /// contents, because nothing is assigned until both points have been converted.
    /// </summary>
    private static void MapPointToScreen(IWpfTextView view, ref double left, ref double top, ref double right, ref double bottom)
    {
        try
        {
            if (view?.VisualElement != null)
            {
                Point topLeft = view.VisualElement.PointToScreen(new Point(left, top));
                Point bottomRight = view.VisualElement.PointToScreen(new Point(right, bottom));
                left = topLeft.X;
                top = topLeft.Y;
                right = bottomRight.X;
                bottom = bottomRight.Y;
            }
        }
        catch (Exception e)
        {
            SourceLinksHelper.LogException(e, true);
        }
    }

    /// <summary>
    /// Returns the marker rectangle as [left, top, right, bottom], relative to the viewport or in
    /// screen coordinates. It returns null when the match is invalid, the line or view is missing,
    /// the span no longer fits the snapshot, or an exception is logged.
    /// </summary>
    private double[] MarkerBounds(bool returnScreenCoords)
    {
        if (!IsValid)
            return null;

        try
        {
            ITextViewLine tvl = _editorContext?.ViewLine;

            if (tvl == null)
                return null;
            Microsoft.VisualStudio.Text.SnapshotSpan? markerSpan = GetSpan(tvl.Snapshot);
            if (!markerSpan.HasValue)
                return null;

            // Only the first rectangle of the normalized bounds is used.
            var bounds = tvl.GetNormalizedTextBounds(markerSpan.Value);
            var tv = _editorContext?.View;
            if (tv != null && bounds != null && bounds.Count > 0)
            {
                var r = bounds[0];

                // Subtracting the viewport origin makes the values view-relative: a text left of
                // 250 with ViewportLeft at 200 gives 50.
                var left = r.Left - tv.ViewportLeft;
                var top = r.Top - tv.ViewportTop;
                var right = r.Right - tv.ViewportLeft;
                var bottom = r.Bottom - tv.ViewportTop;
                if (returnScreenCoords)
                {
                    MapPointToScreen(tv, ref left, ref top, ref right, ref bottom);
                }
                return new Double[] { left, top, right, bottom };
            }
        }
        catch (Exception e)
        {
            SourceLinksHelper.LogException(e, true);
        }
        return null;
    }

    /// <summary>
    /// Returns the visible area as [left, top, right, bottom], or null when the match is invalid,
    /// there is no view, or an exception is logged. Unlike the marker and caret rectangles, these
    /// values are not shifted by the viewport origin.
    /// </summary>
    private double[] ViewportBounds(bool returnScreenCoords)
    {
        if (!IsValid)
            return null;

        try
        {
            IWpfTextView view = _editorContext?.View;
            if (view != null)
            {
                var left = view.ViewportLeft;
                var top = view.ViewportTop;
                var right = view.ViewportRight;
                var bottom = view.ViewportBottom;
                if (returnScreenCoords)
                {
                    MapPointToScreen(view, ref left, ref top, ref right, ref bottom);
                }
                return new Double[] { left, top, right, bottom };
            }
        }
        catch (Exception e)
        {
            SourceLinksHelper.LogException(e, true);
        }
        return null;
    }

    /// <summary>
    /// Returns the caret rectangle relative to the viewport, in the same form as MarkerBounds. It
    /// also returns null when the marker's span can no longer be placed in the line's snapshot.
    /// </summary>
    private Double[] CaretBounds(bool returnScreenCoords)
    {
        if (!IsValid)
            return null;

        try
        {
            ITextViewLine tvl = _editorContext?.ViewLine;

            if (tvl == null)
                return null;
            Microsoft.VisualStudio.Text.SnapshotSpan? markerSpan = GetSpan(tvl.Snapshot);
            if (!markerSpan.HasValue)
                return null;

            var tv = _editorContext?.View;
            if (tv == null || tv.Caret == null)
                return null;

            var caret = tv.Caret;
            var left = caret.Left - tv.ViewportLeft;
            var top = caret.Top - tv.ViewportTop;
            var right = caret.Right - tv.ViewportLeft;
            var bottom = caret.Bottom - tv.ViewportTop;

            if (returnScreenCoords)
            {
                MapPointToScreen(tv, ref left, ref top, ref right, ref bottom);
            }
            return new Double[] { left, top, right, bottom };
        }
        catch (Exception e)
        {
            SourceLinksHelper.LogException(e, true);
        }
        return null;
    }

    internal EventArgs CurrentEventArgs
    {
        get => _eventArgs;
        set => _eventArgs = value;
    }

    internal MarkerContext Marker
    {
        get
        {
            if (!IsValid)
                return null;
            // A cached context is returned unchanged only while all three names still equal the
            // editor context's. Otherwise control falls through, refreshing the names and link
            // target while keeping the line data captured at creation.
            if (_markerContext != null)
            {
                if (_markerContext.FileName == _editorContext.FileName &&
                    _markerContext.ProjectName == _editorContext.ProjectName &&
                    _markerContext.SolutionName == _editorContext.SolutionName)
                {
                    return _markerContext;
                }
            }
            else
            {
                Func<string, object, object> getVariableValueFunc = GetVariableValue;
                // MarkerContext is created through its non-public constructor, which receives
                // GetVariableValue so that the context can ask this match for event and bounds
                // values.
                _markerContext = Activator.CreateInstance(typeof(MarkerContext),
                                                          BindingFlags.Instance |
                                                          BindingFlags.NonPublic, null,
                                                          new object[] { getVariableValueFunc }, null) as MarkerContext;

                try
                {
                    if (_editorContext.ViewLine != null)
                    {
                        ITextSnapshotLine lineSnapshot = _editorContext.ViewLine.Start.GetContainingLine();
                        if (lineSnapshot != null)
                        {
                            _markerContext.Line = lineSnapshot.LineNumber + 1;
                            _markerContext.LineText = lineSnapshot.GetText();
                            _markerContext.Column = this.MarkerStart + 1;
                            // The three texts are cut from this snapshot line's text, the string
                            // whose offsets the stored bounds are meant to index.
                            _markerContext.MarkerText = GetMarkerText(_markerContext.LineText);
                            _markerContext.KeywordText = GetKeywordText(_markerContext.LineText);
                            _markerContext.ValueText = GetValueText(_markerContext.LineText);
                        }
                    }
                }
                catch (Exception e)
                {
                    SourceLinksHelper.LogException(e, true);
                }
            }

            try
            {
                // These names are what the equality check above compares against on the next read.
                _markerContext.FileName = _editorContext.FileName;
                _markerContext.ProjectName = _editorContext.ProjectName;
                _markerContext.SolutionName = _editorContext.SolutionName;
            }
            catch (Exception e)
            {
                SourceLinksHelper.LogException(e, true);
            }

            try
            {
                // The target fields are cleared first, so that missing options, an empty UrlExe or
                // a logged exception leaves no link from an earlier read.
                _markerContext.Url = null;
                _markerContext.Exe = null;
                _markerContext.ExeArgs = null;
                HwLinkOptions linkOptions = GetOptions();
                if (linkOptions  != null)
                {
                    Func<string, string> replaceKeywordsFunc = CreateKeywordLookup(_markerContext);
                    string urlExe = linkOptions.UrlExe;
                    if (!string.IsNullOrEmpty(urlExe))
                    {
                        // KEYWORD and VALUE are expanded first. ShellExecute behavior then also
                        // expands path tokens into Exe, while any other behavior stores the
                        // keyword-expanded string as Url.
                        urlExe = SourceLinksHelper.ExpandMacros(urlExe, new Func<string, string>[] { replaceKeywordsFunc });
                        if (linkOptions.Behavior == HwLinkOptions.LinkBehavior.ShellExecute)
                        {
                            Func<string, string> replaceFileNameFunc = CreateTokenResolver(_markerContext);
                            _markerContext.Exe = SourceLinksHelper.ExpandMacros(urlExe, new Func<string, string>[] { replaceFileNameFunc });
                            _markerContext.ExeArgs = linkOptions.Args;
                            if (!string.IsNullOrEmpty(_markerContext.ExeArgs))
                            {
                                // The arguments get the same two passes in the same order:
                                // keywords first, then path tokens.
                                _markerContext.ExeArgs = SourceLinksHelper.ExpandMacros(_markerContext.ExeArgs, new Func<string, string>[] { replaceKeywordsFunc });
                                _markerContext.ExeArgs = SourceLinksHelper.ExpandMacros(_markerContext.ExeArgs, new Func<string, string>[] { replaceFileNameFunc });
                            }
                        }
                        else
                            _markerContext.Url = urlExe;
                    }
                }
            }
            catch (Exception e)
            {
                SourceLinksHelper.LogException(e, true);
            }

            return _markerContext;
        }
    }

    internal UIElement CreateAdornment(double maxWidth, double maxHeight)
    {
        // The adornment is taken from the LinkOptionsLookup table by regex index and switched to
        // QuickInfo mode before its content is requested. The result is null when no adornment
        // exists for that index.
        LinkAdornment adornment = GetAdornment();
        if (adornment != null)
        {
            adornment.Mode = LinkAdornment.AdornmentMode.QuickInfo;
            return adornment.GetQuickInfoContent(new System.Windows.Size(maxWidth, maxHeight));
        }
        return null;
    }

    public int Index
    {
        get => _linkRegexIndex;
    }

    /// <summary>
    /// Each of these lookups checks the index against its own table's length and returns null when
    /// the index is out of range.
    /// </summary>
    public Regex GetRegex()
    {
        if (_linkRegexIndex < LinkOptionsLookup.LinkRegex.Length && _linkRegexIndex >= 0)
            return LinkOptionsLookup.LinkRegex[_linkRegexIndex];
        return null;
    }
    public LinkAdornment GetAdornment()
    {
        if (_linkRegexIndex < LinkOptionsLookup.Adornments.Length && _linkRegexIndex >= 0)
            return LinkOptionsLookup.Adornments[_linkRegexIndex];
        return null;
    }
    public Tuple<int, int> GetGroupNumbers()
    {
        if (_linkRegexIndex < LinkOptionsLookup.Keywords.Length && _linkRegexIndex >= 0)
            return LinkOptionsLookup.Keywords[_linkRegexIndex];
        return null;
    }
    public HwLinkOptions GetOptions()
    {
        // Returns null when LinkOptionsLookup has no instance.
        return LinkOptionsLookup.Instance?.GetLinkOptions(_linkRegexIndex, true);
    }
    public IPlugin GetPlugin()
    {
        return GetOptions()?.Plugin;
    }

    /// <summary>
    /// Returns the matched substring, or empty when the bounds are missing or lineText is null or
    /// empty. lineText must be the text the offsets were measured in; the keyword and value getters
    /// below follow the same rule.
    /// </summary>
    public string GetMarkerText(string lineText)
    {
        if (_markerBounds == null || string.IsNullOrEmpty(lineText))
            return string.Empty;
        return lineText.Substring(_markerBounds.Item1, _markerBounds.Item2);
    }
    public string GetKeywordText(string lineText)
    {
        if (_keywordBounds == null || string.IsNullOrEmpty(lineText))
            return string.Empty;
        return lineText.Substring(_keywordBounds.Item1, _keywordBounds.Item2);
    }
    public string GetValueText(string lineText)
    {
        if (_valueBounds == null || string.IsNullOrEmpty(lineText))
            return string.Empty;
        return lineText.Substring(_valueBounds.Item1, _valueBounds.Item2);
    }

    /// <summary>
    /// Maps the view line's extent into the given snapshot and places the marker at its offset from
    /// the start of the first mapped span. It returns null when the line is gone or invalid,
    /// nothing maps, or the marker would fall outside the snapshot.
    /// </summary>
    public Microsoft.VisualStudio.Text.SnapshotSpan? GetSpan(ITextSnapshot snapshot)
    {
        if (_editorContext == null || _editorContext.ViewLine == null || !_editorContext.ViewLine.IsValid)
            return null;

        IMappingSpan mappingSpan = _editorContext.ViewLine.ExtentAsMappingSpan;
        if (mappingSpan == null)
            return null;

        var spans = mappingSpan.GetSpans(snapshot);

        if (spans != null && spans.Count != 0)
        {
            // With the line starting at 100, MarkerStart 13 and MarkerLength 5, the span runs from
            // 113 to 118 and needs a snapshot length of at least 118.
            int lineStart = spans[0].Start.Position;
            if (lineStart + MarkerStart < 0 || lineStart + MarkerStart + MarkerLength > snapshot.Length)
                return null;
            int start = lineStart + MarkerStart;
            if (start + MarkerLength > snapshot.Length)
                return null;
            return new Microsoft.VisualStudio.Text.SnapshotSpan(snapshot, start, MarkerLength);
        }
        return null;
    }
    /// <summary>
    /// True only when the regex index lies within the regex table and the constructor stored marker
    /// bounds; the bounds helpers and Marker all return null otherwise.
    /// </summary>
    public bool IsValid => _linkRegexIndex >= 0 && _linkRegexIndex < LinkOptionsLookup.LinkRegex.Length && _markerBounds != null;
    public int MarkerStart
    {
        get
        {
            // Without bounds the start reads as -1, and MarkerLength below reads as 0.
            if (_markerBounds == null)
                return -1;
            return _markerBounds.Item1;
        }
    }
    public int MarkerLength
    {
        get
        {
            if (_markerBounds == null)
                return 0;
            return _markerBounds.Item2;
        }
    }

    /// <summary>
    /// Answers MarkerContext's variable requests. Bounds keys return a four-element double array or
    /// null, as their helpers do, and any unknown key gets null.
    /// </summary>
    private object GetVariableValue(string key, object userData)
    {
        switch (key)
        {
            case "EVENT_ARGS": return CurrentEventArgs ?? System.EventArgs.Empty;
            // True for both WPF mouse events and editor hover events.
            case "IS_MOUSE_EVENT": return (CurrentEventArgs is MouseEventArgs) || (CurrentEventArgs is Microsoft.VisualStudio.Text.Editor.MouseHoverEventArgs);
            case "MARKER_BOUNDS": return MarkerBounds(false);
            case "MARKER_BOUNDS_SCREEN": return MarkerBounds(true);
            case "CARET_BOUNDS": return CaretBounds(false);
            case "CARET_BOUNDS_SCREEN": return CaretBounds(true);
            case "VIEWPORT_BOUNDS": return ViewportBounds(false);
            case "VIEWPORT_BOUNDS_SCREEN": return ViewportBounds(true);
            default: return null;
        }
    }

    private sealed class KeywordLookup
    {
        /// <summary>
        /// Held so that the bound LookupValue delegate can read the keyword and value texts when it
        /// is called.
        /// </summary>
        public MarkerContext context;

        internal string LookupValue(string key)
        {
            switch (key)
            {
                case "KEYWORD": return context.KeywordText;
                case "VALUE": return context.ValueText;
                default: return null;
            }
        }
    }

    /// <summary>
    /// Resolves FILE, SOLUTION and PROJECT tokens into path pieces. Each prefix builds its LazyPath
    /// on first use, from a getter that reads the context's name, and reuses it for later keys with
    /// the same prefix.
    /// </summary>
    private sealed class TokenResolver
    {
        public SourceLinksHelper.LazyPath fileParts;
        public MarkerContext markerContext;
        public SourceLinksHelper.LazyPath solutionParts;
        public SourceLinksHelper.LazyPath projectParts;
        public Func<string> fileNameGetter;
        public Func<string> solutionNameGetter;
        public Func<string> projectNameGetter;

        internal string Resolve(string key)
        {
            // The prefix picks the path source, and the suffix picks the LazyPath method: FILEDIR
            // goes to the file path's GetDirectory. An unknown key under a known prefix, or any
            // other key, yields null.
            if (key.StartsWith("FILE"))
            {
                if (fileParts == null)
                    fileParts = new SourceLinksHelper.LazyPath(fileNameGetter ?? (fileNameGetter = GetFileName));
                switch (key)
                {
                    case "FILEPATH": return fileParts.GetPath(null);
                    case "FILEDIR": return fileParts.GetDirectory(null);
                    case "FILENAME": return fileParts.GetFileName(null);
                    case "FILEEXT": return fileParts.GetExtension(null);
                    default: return null;
                }
            }
            if (key.StartsWith("SOLUTION"))
            {
                if (solutionParts == null)
                    solutionParts = new SourceLinksHelper.LazyPath(solutionNameGetter ?? (solutionNameGetter = GetSolutionName));
                switch (key)
                {
                    case "SOLUTIONPATH": return solutionParts.GetPath(null);
                    case "SOLUTIONDIR": return solutionParts.GetDirectory(null);
                    case "SOLUTIONNAME": return solutionParts.GetFileName(null);
                    case "SOLUTIONEXT": return solutionParts.GetExtension(null);
                    default: return null;
                }
            }
            if (key.StartsWith("PROJECT"))
            {
                // Unknown PROJECT keys leave the switch and reach the final null.
                if (projectParts == null)
                    projectParts = new SourceLinksHelper.LazyPath(projectNameGetter ?? (projectNameGetter = GetProjectName));
                switch (key)
                {
                    case "PROJECTPATH": return projectParts.GetPath(null);
                    case "PROJECTDIR": return projectParts.GetDirectory(null);
                    case "PROJECTNAME": return projectParts.GetFileName(null);
                    case "PROJECTEXT": return projectParts.GetExtension(null);
                }
            }
            return null;
        }

        /// <summary>
        /// These getters read the context's current values each time they are called, so they pick
        /// up names set after the resolver was created.
        /// </summary>
        internal string GetFileName()
        {
            return markerContext.FileName;
        }

        internal string GetSolutionName()
        {
            return markerContext.SolutionName;
        }

        internal string GetProjectName()
        {
            return markerContext.ProjectName;
        }
    }
}
