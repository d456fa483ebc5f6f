/*
 * Gives each document text view a mouse processor that opens a link on the configured gesture. On
 * left button down it checks the gesture and maps the pointer to a buffer position through the
 * view line under it. It then asks the editor's LineInfoCache for a marker there. Only when a
 * marker is found does it run the link and mark the event handled.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using DradaVia.SourceLinks;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Utilities;

[Export(typeof(IMouseProcessorProvider))]
[Name("SourceLinks MouseProcessor")]
[ContentType("text")]
[TextViewRole(PredefinedTextViewRoles.Document)]
internal sealed class SourceLinksMouseProcessorProvider : IMouseProcessorProvider
{
    public IMouseProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
    {
        return new SourceLinksMouseProcessor(wpfTextView);
    }
}

/// <summary>
/// Opens the link under the pointer on the gesture that the MouseAction option names.
/// </summary>
internal sealed class SourceLinksMouseProcessor : MouseProcessorBase
{
    private readonly IWpfTextView m_View;

    internal SourceLinksMouseProcessor(IWpfTextView view)
    {
        m_View = view;
    }

    public override void PreprocessMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        ActiveEditor editor = ActiveEditor.FromView(m_View);
        if (editor == null || !IsGesture(e))
            return;

        Point position = e.GetPosition(m_View.VisualElement);
        // Pointer coordinates are relative to the visual element, so the viewport offsets are
        // added to get view coordinates before the line and column lookup.
        ITextViewLine line = m_View.TextViewLines.GetTextViewLineContainingYCoordinate(position.Y + m_View.ViewportTop);
        SnapshotPoint? point = line?.GetBufferPositionFromXCoordinate(position.X + m_View.ViewportLeft);
        MarkerMatch marker = point.HasValue ? editor.LineInfoCache.FindMarkerAt(line, point.Value) : null;
        if (marker != null)
        {
            ActiveEditor.ExecuteLink(marker, e);
            e.Handled = true;
        }
    }

    private static bool IsGesture(MouseButtonEventArgs e)
    {
        switch (LinkOptionsLookup.Instance.Host.GetOption<HwMouseAction>(Settings.MouseAction))
        {
            case HwMouseAction.DoubleClick: return e.ClickCount == 2;
            case HwMouseAction.AltClick: return Keyboard.Modifiers == ModifierKeys.Alt;
            // Any value other than DoubleClick or AltClick, CtrlClick included, needs Control held
            // alone, so Ctrl+Shift does not match.
            default: return Keyboard.Modifiers == ModifierKeys.Control;
        }
    }
}
