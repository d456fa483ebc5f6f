// A stand-in for the Visual Studio editor: the lines of a text view. The members that the
// extension calls work; every other member throws NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

namespace EditorStandIn
{
    /// <summary>
    /// Every line of the snapshot, each one visible.
    /// </summary>
    internal sealed class StandInTextViewLines : ITextViewLineCollection
    {
        private readonly StandInTextSnapshot m_Snapshot;

        internal StandInTextViewLines(StandInTextSnapshot snapshot)
        {
            m_Snapshot = snapshot;
        }

        public int Count => m_Snapshot.ViewLines.Count;
        public ITextViewLine this[int index] { get => m_Snapshot.ViewLines[index]; set => throw new NotSupportedException(); }
        public IEnumerator<ITextViewLine> GetEnumerator() => m_Snapshot.ViewLines.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// These throw here although every line counts as visible. The editor's collection gives the
    /// first and last lines shown in the viewport.
    /// </summary>
    ITextViewLine ITextViewLineCollection.FirstVisibleLine => throw new NotSupportedException();
    ITextViewLine ITextViewLineCollection.LastVisibleLine => throw new NotSupportedException();
    SnapshotSpan ITextViewLineCollection.FormattedSpan => throw new NotSupportedException();
    bool ITextViewLineCollection.IsValid => throw new NotSupportedException();
    bool ITextViewLineCollection.ContainsBufferPosition(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    bool ITextViewLineCollection.IntersectsBufferSpan(SnapshotSpan bufferSpan) => throw new NotSupportedException();
    ITextViewLine ITextViewLineCollection.GetTextViewLineContainingBufferPosition(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    ITextViewLine ITextViewLineCollection.GetTextViewLineContainingYCoordinate(double y) => throw new NotSupportedException();
    Collection<ITextViewLine> ITextViewLineCollection.GetTextViewLinesIntersectingSpan(SnapshotSpan bufferSpan) => throw new NotSupportedException();
    SnapshotSpan ITextViewLineCollection.GetTextElementSpan(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    TextBounds ITextViewLineCollection.GetCharacterBounds(SnapshotPoint bufferPosition) => throw new NotSupportedException();
    Collection<TextBounds> ITextViewLineCollection.GetNormalizedTextBounds(SnapshotSpan bufferSpan) => throw new NotSupportedException();
    int ITextViewLineCollection.GetIndexOfTextLine(ITextViewLine textLine) => throw new NotSupportedException();
    int IList<ITextViewLine>.IndexOf(ITextViewLine item) => throw new NotSupportedException();
    void IList<ITextViewLine>.Insert(int index, ITextViewLine item) => throw new NotSupportedException();
    void IList<ITextViewLine>.RemoveAt(int index) => throw new NotSupportedException();
    bool ICollection<ITextViewLine>.IsReadOnly => throw new NotSupportedException();
    void ICollection<ITextViewLine>.Add(ITextViewLine item) => throw new NotSupportedException();
    void ICollection<ITextViewLine>.Clear() => throw new NotSupportedException();
    bool ICollection<ITextViewLine>.Contains(ITextViewLine item) => throw new NotSupportedException();
    void ICollection<ITextViewLine>.CopyTo(ITextViewLine[] array, int arrayIndex) => throw new NotSupportedException();
    bool ICollection<ITextViewLine>.Remove(ITextViewLine item) => throw new NotSupportedException();
    }
}
