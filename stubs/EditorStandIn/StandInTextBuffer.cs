// A stand-in for the Visual Studio editor: the buffer of a text view and its document. The members
// that the extension calls work; every other member throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace EditorStandIn
{
    /// <summary>
    /// A buffer that holds one snapshot and the document of its file.
    /// </summary>
    internal sealed class StandInTextBuffer : ITextBuffer
    {
        internal StandInTextBuffer(string text, string filePath)
        {
            Snapshot = new StandInTextSnapshot(this, text);
            Properties.AddProperty(typeof(ITextDocument), new StandInTextDocument(this, filePath));
        }

        internal StandInTextSnapshot Snapshot { get; private set; }
        public PropertyCollection Properties { get; } = new PropertyCollection();
        public ITextSnapshot CurrentSnapshot => Snapshot;

    IContentType ITextBuffer.ContentType => throw new NotSupportedException();
    bool ITextBuffer.EditInProgress => throw new NotSupportedException();
    event EventHandler<SnapshotSpanEventArgs> ITextBuffer.ReadOnlyRegionsChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler<TextContentChangedEventArgs> ITextBuffer.Changed { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler<TextContentChangedEventArgs> ITextBuffer.ChangedLowPriority { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler<TextContentChangedEventArgs> ITextBuffer.ChangedHighPriority { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler<TextContentChangingEventArgs> ITextBuffer.Changing { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler ITextBuffer.PostChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler<ContentTypeChangedEventArgs> ITextBuffer.ContentTypeChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    ITextEdit ITextBuffer.CreateEdit(EditOptions options, int? reiteratedVersionNumber, object editTag) => throw new NotSupportedException();
    ITextEdit ITextBuffer.CreateEdit() => throw new NotSupportedException();
    IReadOnlyRegionEdit ITextBuffer.CreateReadOnlyRegionEdit() => throw new NotSupportedException();
    void ITextBuffer.TakeThreadOwnership() => throw new NotSupportedException();
    bool ITextBuffer.CheckEditAccess() => throw new NotSupportedException();
    void ITextBuffer.ChangeContentType(IContentType newContentType, object editTag) => throw new NotSupportedException();
    /// <summary>
    /// Edits throw in this stub, unlike the Visual Studio buffer, which applies them and returns a
    /// new snapshot, so CurrentSnapshot stays the one snapshot made in the constructor.
    /// </summary>
    ITextSnapshot ITextBuffer.Insert(int position, string text) => throw new NotSupportedException();
    ITextSnapshot ITextBuffer.Delete(Span deleteSpan) => throw new NotSupportedException();
    ITextSnapshot ITextBuffer.Replace(Span replaceSpan, string replaceWith) => throw new NotSupportedException();
    bool ITextBuffer.IsReadOnly(int position) => throw new NotSupportedException();
    bool ITextBuffer.IsReadOnly(int position, bool isEdit) => throw new NotSupportedException();
    bool ITextBuffer.IsReadOnly(Span span) => throw new NotSupportedException();
    bool ITextBuffer.IsReadOnly(Span span, bool isEdit) => throw new NotSupportedException();
    NormalizedSpanCollection ITextBuffer.GetReadOnlyExtents(Span span) => throw new NotSupportedException();
    }

    internal sealed class StandInTextDocument : ITextDocument
    {
        internal StandInTextDocument(ITextBuffer buffer, string filePath)
        {
            TextBuffer = buffer;
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
        public ITextBuffer TextBuffer { get; private set; }

    bool ITextDocument.IsDirty => throw new NotSupportedException();
    DateTime ITextDocument.LastSavedTime => throw new NotSupportedException();
    DateTime ITextDocument.LastContentModifiedTime => throw new NotSupportedException();
    Encoding ITextDocument.Encoding { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    bool ITextDocument.IsReloading => throw new NotSupportedException();
    event EventHandler<EncodingChangedEventArgs> ITextDocument.EncodingChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler<TextDocumentFileActionEventArgs> ITextDocument.FileActionOccurred { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    event EventHandler ITextDocument.DirtyStateChanged { add => throw new NotSupportedException(); remove => throw new NotSupportedException(); }
    void ITextDocument.SetEncoderFallback(EncoderFallback fallback) => throw new NotSupportedException();
    void ITextDocument.Rename(string newFilePath) => throw new NotSupportedException();
    ReloadResult ITextDocument.Reload() => throw new NotSupportedException();
    ReloadResult ITextDocument.Reload(EditOptions options) => throw new NotSupportedException();
    void ITextDocument.Save() => throw new NotSupportedException();
    void ITextDocument.SaveAs(string filePath, bool overwrite) => throw new NotSupportedException();
    void ITextDocument.SaveAs(string filePath, bool overwrite, bool createFolder) => throw new NotSupportedException();
    void ITextDocument.SaveAs(string filePath, bool overwrite, IContentType newContentType) => throw new NotSupportedException();
    void ITextDocument.SaveAs(string filePath, bool overwrite, bool createFolder, IContentType newContentType) => throw new NotSupportedException();
    void ITextDocument.SaveCopy(string filePath, bool overwrite) => throw new NotSupportedException();
    void ITextDocument.SaveCopy(string filePath, bool overwrite, bool createFolder) => throw new NotSupportedException();
    void ITextDocument.UpdateDirtyState(bool isDirty, DateTime lastContentModifiedTime) => throw new NotSupportedException();
    void IDisposable.Dispose() => throw new NotSupportedException();
    }
}
