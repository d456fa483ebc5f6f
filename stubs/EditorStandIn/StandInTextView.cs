// A stand-in for the Visual Studio editor: a text view over a plain string. The members that the
// extension calls work; every other member throws NotSupportedException.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Utilities;

namespace EditorStandIn
{
    /// <summary>
    /// A view that shows every line of its text at once, so scrolling has nothing to do.
    /// </summary>
    public sealed class StandInTextView : ITextView, IViewScroller
    {
        private readonly StandInTextBuffer m_Buffer;
        private readonly StandInTextViewLines m_Lines;

        public StandInTextView(string text, string filePath)
        {
            m_Buffer = new StandInTextBuffer(text, filePath);
            m_Lines = new StandInTextViewLines(m_Buffer.Snapshot);
        }

        public PropertyCollection Properties { get; } = new PropertyCollection();
        public ITextBuffer TextBuffer => m_Buffer;
        public ITextSnapshot TextSnapshot => m_Buffer.Snapshot;
        public ITextViewLineCollection TextViewLines => m_Lines;
        public IViewScroller ViewScroller => this;
        /// <summary>
        /// In this stub the event is raised only by Focus. The editor raises GotAggregateFocus
        /// whenever the view or its adornments gain keyboard focus.
        /// </summary>
        public event EventHandler GotAggregateFocus;

        /// <summary>
        /// Gives the view the focus, as a click into it would.
        /// </summary>
        public void Focus()
        {
            GotAggregateFocus?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The body is empty here, so nothing moves. The editor's IViewScroller.EnsureSpanVisible
        /// scrolls the viewport until the span is shown.
        /// </summary>
        public void EnsureSpanVisible(SnapshotSpan span)
        {
        }

    bool ITextView.InLayout => throw new NotSupportedException();
    ITextCaret ITextView.Caret => throw new NotSupportedException();
    ITextSelection ITextView.Selection => throw new NotSupportedException();
    ITrackingSpan ITextView.ProvisionalTextHighlight { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    ITextViewRoleSet ITextView.Roles => throw new NotSupportedException();
    IBufferGraph ITextView.BufferGraph => throw new NotSupportedException();
    ITextSnapshot ITextView.VisualSnapshot => throw new NotSupportedException();
    ITextViewModel ITextView.TextViewModel => throw new NotSupportedException();
    ITextDataModel ITextView.TextDataModel => throw new NotSupportedException();
    double ITextView.MaxTextRightCoordinate => throw new NotSupportedException();
    double ITextView.ViewportLeft { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    double ITextView.ViewportTop => throw new NotSupportedException();
    double ITextView.ViewportRight => throw new NotSupportedException();
    double ITextView.ViewportBottom => throw new NotSupportedException();
    double ITextView.ViewportWidth => throw new NotSupportedException();
    double ITextView.ViewportHeight => throw new NotSupportedException();
    double ITextView.LineHeight => throw new NotSupportedException();
    bool ITextView.IsClosed => throw new NotSupportedException();
    IEditorOptions ITextView.Options => throw new NotSupportedException();
    bool ITextView.IsMouseOverViewOrAdornments => throw new NotSupportedException();
    bool ITextView.HasAggregateFocus => throw new NotSupportedException();
    event EventHandler<TextViewLayoutChangedEventArgs> ITextView.LayoutChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler ITextView.ViewportLeftChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler ITextView.ViewportHeightChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler ITextView.ViewportWidthChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler<MouseHoverEventArgs> ITextView.MouseHover { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler ITextView.Closed { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler ITextView.LostAggregateFocus { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    void ITextView.DisplayTextLineContainingBufferPosition(SnapshotPoint bufferPosition, double verticalDistance, ViewRelativePosition relativeTo) => throw new NotSupportedException();
    void ITextView.DisplayTextLineContainingBufferPosition(SnapshotPoint bufferPosition, double verticalDistance, ViewRelativePosition relativeTo, double? viewportWidthOverride, double? viewportHeightOverride) => throw new NotSupportedException();
    SnapshotSpan ITextView.GetTextElementSpan(SnapshotPoint point) => throw new NotSupportedException();
    void ITextView.Close() => throw new NotSupportedException();
    void ITextView.QueueSpaceReservationStackRefresh() => throw new NotSupportedException();
    ITextViewLine ITextView.GetTextViewLineContainingBufferPosition(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    void IViewScroller.ScrollViewportVerticallyByPixels(double distanceToScroll) => throw new NotSupportedException();
    void IViewScroller.ScrollViewportVerticallyByLine(ScrollDirection direction) => throw new NotSupportedException();
    void IViewScroller.ScrollViewportVerticallyByLines(ScrollDirection direction, int count) => throw new NotSupportedException();
    bool IViewScroller.ScrollViewportVerticallyByPage(ScrollDirection direction) => throw new NotSupportedException();
    void IViewScroller.ScrollViewportHorizontallyByPixels(double distanceToScroll) => throw new NotSupportedException();
    void IViewScroller.EnsureSpanVisible(SnapshotSpan span, EnsureSpanVisibleOptions options) => throw new NotSupportedException();
    void IViewScroller.EnsureSpanVisible(VirtualSnapshotSpan span, EnsureSpanVisibleOptions options) => throw new NotSupportedException();
    }
}
