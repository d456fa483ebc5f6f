// A stand-in for the Visual Studio editor: the snapshot of a plain string and its lines. The
// members that the extension calls work; every other member throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Utilities;

namespace EditorStandIn
{
    internal sealed class StandInTextSnapshot : ITextSnapshot
    {
        private readonly string m_Text;
        private readonly List<StandInLine> m_Lines = new List<StandInLine>();

        /// <summary>
        /// Splits the text at each line break: CRLF, LF or CR.
        /// </summary>
        internal StandInTextSnapshot(ITextBuffer buffer, string text)
        {
            TextBuffer = buffer;
            m_Text = text;
            int start = 0;
            // Only CRLF, LF and CR break lines here, whereas the Visual Studio editor also breaks
            // lines at NEL, the Unicode line separator and the paragraph separator.
            foreach (Match lineBreak in Regex.Matches(text + "\n", "\r\n|\n|\r"))
            {
                m_Lines.Add(new StandInLine(this, m_Lines.Count, start, lineBreak.Index - start, Math.Min(lineBreak.Length, text.Length - lineBreak.Index)));
                start = lineBreak.Index + lineBreak.Length;
            }
        }

        public ITextBuffer TextBuffer { get; private set; }
        public int Length => m_Text.Length;
        public int LineCount => m_Lines.Count;
        public char this[int position] => m_Text[position];
        public IEnumerable<ITextSnapshotLine> Lines => m_Lines;
        internal IReadOnlyList<StandInLine> ViewLines => m_Lines;
        public string GetText(Span span) => m_Text.Substring(span.Start, span.Length);
        public string GetText(int startIndex, int length) => m_Text.Substring(startIndex, length);
        public string GetText() => m_Text;
        public ITextSnapshotLine GetLineFromLineNumber(int lineNumber) => m_Lines[lineNumber];
        public ITextSnapshotLine GetLineFromPosition(int position) => m_Lines[GetLineNumberFromPosition(position)];
        /// <summary>
        /// A position past the end gives the last line here, whereas the Visual Studio snapshot
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public int GetLineNumberFromPosition(int position) => m_Lines.FindLastIndex(line => line.Start.Position <= position);

    IContentType ITextSnapshot.ContentType => throw new NotSupportedException();
    ITextVersion ITextSnapshot.Version => throw new NotSupportedException();
    char[] ITextSnapshot.ToCharArray(int startIndex, int length) => throw new NotSupportedException();
    void ITextSnapshot.CopyTo(int sourceIndex, char[] destination, int destinationIndex, int count) => throw new NotSupportedException();
    ITrackingPoint ITextSnapshot.CreateTrackingPoint(int position, PointTrackingMode trackingMode) => throw new NotSupportedException();
    ITrackingPoint ITextSnapshot.CreateTrackingPoint(int position, PointTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    ITrackingSpan ITextSnapshot.CreateTrackingSpan(Span span, SpanTrackingMode trackingMode) => throw new NotSupportedException();
    ITrackingSpan ITextSnapshot.CreateTrackingSpan(Span span, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    ITrackingSpan ITextSnapshot.CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode) => throw new NotSupportedException();
    ITrackingSpan ITextSnapshot.CreateTrackingSpan(int start, int length, SpanTrackingMode trackingMode, TrackingFidelityMode trackingFidelity) => throw new NotSupportedException();
    void ITextSnapshot.Write(TextWriter writer, Span span) => throw new NotSupportedException();
    void ITextSnapshot.Write(TextWriter writer) => throw new NotSupportedException();
    }

    /// <summary>
    /// One line of the snapshot, which is also its line in the view.
    /// </summary>
    internal sealed class StandInLine : ITextSnapshotLine, ITextViewLine
    {
        private readonly int m_Start;

        internal StandInLine(ITextSnapshot snapshot, int lineNumber, int start, int length, int lineBreakLength)
        {
            Snapshot = snapshot;
            LineNumber = lineNumber;
            m_Start = start;
            Length = length;
            LineBreakLength = lineBreakLength;
        }

        public ITextSnapshot Snapshot { get; private set; }
        public int LineNumber { get; private set; }
        public int Length { get; private set; }
        public int LineBreakLength { get; private set; }
        public int LengthIncludingLineBreak => Length + LineBreakLength;
        public SnapshotPoint Start => new SnapshotPoint(Snapshot, m_Start);
        public SnapshotPoint End => Start + Length;
        public SnapshotPoint EndIncludingLineBreak => Start + LengthIncludingLineBreak;
        public SnapshotSpan Extent => new SnapshotSpan(Start, Length);
        public SnapshotSpan ExtentIncludingLineBreak => new SnapshotSpan(Start, LengthIncludingLineBreak);
        public IMappingSpan ExtentAsMappingSpan => new StandInMappingSpan(Extent);
        /// <summary>
        /// Always true here, whereas a Visual Studio view line becomes invalid once the view lays
        /// out its text again.
        /// </summary>
        public bool IsValid => true;
        public string GetText() => Extent.GetText();
        public string GetTextIncludingLineBreak() => ExtentIncludingLineBreak.GetText();
        public string GetLineBreakText() => new SnapshotSpan(End, LineBreakLength).GetText();

    object ITextViewLine.IdentityTag => throw new NotSupportedException();
    bool ITextViewLine.IsFirstTextViewLineForSnapshotLine => throw new NotSupportedException();
    bool ITextViewLine.IsLastTextViewLineForSnapshotLine => throw new NotSupportedException();
    double ITextViewLine.Baseline => throw new NotSupportedException();
    IMappingSpan ITextViewLine.ExtentIncludingLineBreakAsMappingSpan => throw new NotSupportedException();
    double ITextViewLine.Left => throw new NotSupportedException();
    double ITextViewLine.Top => throw new NotSupportedException();
    double ITextViewLine.Height => throw new NotSupportedException();
    double ITextViewLine.TextTop => throw new NotSupportedException();
    double ITextViewLine.TextBottom => throw new NotSupportedException();
    double ITextViewLine.TextHeight => throw new NotSupportedException();
    double ITextViewLine.TextLeft => throw new NotSupportedException();
    double ITextViewLine.TextRight => throw new NotSupportedException();
    double ITextViewLine.TextWidth => throw new NotSupportedException();
    double ITextViewLine.Width => throw new NotSupportedException();
    double ITextViewLine.Bottom => throw new NotSupportedException();
    double ITextViewLine.Right => throw new NotSupportedException();
    double ITextViewLine.EndOfLineWidth => throw new NotSupportedException();
    double ITextViewLine.VirtualSpaceWidth => throw new NotSupportedException();
    LineTransform ITextViewLine.LineTransform => throw new NotSupportedException();
    LineTransform ITextViewLine.DefaultLineTransform => throw new NotSupportedException();
    VisibilityState ITextViewLine.VisibilityState => throw new NotSupportedException();
    double ITextViewLine.DeltaY => throw new NotSupportedException();
    TextViewLineChange ITextViewLine.Change => throw new NotSupportedException();
    /// <summary>
    /// These throw in this stub, whereas a Visual Studio view line maps an x coordinate to a buffer
    /// position.
    /// </summary>
    SnapshotPoint? ITextViewLine.GetBufferPositionFromXCoordinate(double xCoordinate, bool textOnly) => throw new NotSupportedException();
    SnapshotPoint? ITextViewLine.GetBufferPositionFromXCoordinate(double xCoordinate) => throw new NotSupportedException();
    VirtualSnapshotPoint ITextViewLine.GetVirtualBufferPositionFromXCoordinate(double xCoordinate) => throw new NotSupportedException();
    VirtualSnapshotPoint ITextViewLine.GetInsertionBufferPositionFromXCoordinate(double xCoordinate) => throw new NotSupportedException();
    bool ITextViewLine.ContainsBufferPosition(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    SnapshotSpan ITextViewLine.GetTextElementSpan(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    TextBounds ITextViewLine.GetCharacterBounds(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    TextBounds ITextViewLine.GetCharacterBounds(VirtualSnapshotPoint bufferPosition) => throw new NotSupportedException();
    TextBounds ITextViewLine.GetExtendedCharacterBounds(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    TextBounds ITextViewLine.GetExtendedCharacterBounds(VirtualSnapshotPoint bufferPosition) => throw new NotSupportedException();
    TextBounds? ITextViewLine.GetAdornmentBounds(object identityTag) => throw new NotSupportedException();
    Collection<TextBounds> ITextViewLine.GetNormalizedTextBounds(SnapshotSpan bufferSpan) => throw new NotSupportedException();
    bool ITextViewLine.IntersectsBufferSpan(SnapshotSpan bufferSpan) => throw new NotSupportedException();
    ReadOnlyCollection<object> ITextViewLine.GetAdornmentTags(object providerTag) => throw new NotSupportedException();
    }

    /// <summary>
    /// A span of the one buffer there is, so mapping it changes nothing.
    /// </summary>
    internal sealed class StandInMappingSpan : IMappingSpan
    {
        private readonly SnapshotSpan m_Span;

        internal StandInMappingSpan(SnapshotSpan span)
        {
            m_Span = span;
        }

        public NormalizedSnapshotSpanCollection GetSpans(ITextSnapshot targetSnapshot)
        {
            // Any snapshot other than its own gives an empty collection here, whereas the Visual
            // Studio mapping span also maps into other versions and buffers.
            return targetSnapshot == m_Span.Snapshot ? new NormalizedSnapshotSpanCollection(m_Span) : new NormalizedSnapshotSpanCollection();
        }

    IMappingPoint IMappingSpan.Start => throw new NotSupportedException();
    IMappingPoint IMappingSpan.End => throw new NotSupportedException();
    ITextBuffer IMappingSpan.AnchorBuffer => throw new NotSupportedException();
    IBufferGraph IMappingSpan.BufferGraph => throw new NotSupportedException();
    NormalizedSnapshotSpanCollection IMappingSpan.GetSpans(ITextBuffer targetBuffer) => throw new NotSupportedException();
    NormalizedSnapshotSpanCollection IMappingSpan.GetSpans(Predicate<ITextBuffer> match) => throw new NotSupportedException();
    }
}
