using System;
using System.ComponentModel.Composition;
using System.IO;
using DradaVia.SourceLinks;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

/// <summary>
/// The start: Visual Studio creates it through MEF and calls it for each document view. The first
/// view loads the settings; while the extension is enabled, each view gets an ActiveEditor.
/// </summary>
[Export(typeof(ITextViewCreationListener))]
[ContentType("text")]
[TextViewRole(PredefinedTextViewRoles.Document)]
internal sealed class SourceLinksTextViewListener : ITextViewCreationListener
{
    public void TextViewCreated(ITextView textView)
    {
        if (LinkOptionsLookup.Instance == null)
            LinkOptionsLookup.Load(new SettingsHost(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SourceLinks")));

        if (LinkOptionsLookup.Instance.Host.GetOption<bool>(Settings.Enabled))
            ActiveEditor.Attach(textView);
    }
}
