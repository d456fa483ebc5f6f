/*
 * Supplies Quick Info in text buffers. For the marker under the trigger point it builds a stacked
 * panel of the marker's adornment and a tooltip, tracked over the marker's span. The tooltip comes
 * from the plugin as parsed XAML, else as raw text, else as the plugin's URL. A marker without a
 * plugin shows its URL or command line. The work runs synchronously, and the task is returned
 * already completed.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DradaVia.SourceLinks;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

[Export(typeof(IAsyncQuickInfoSourceProvider))]
[Name("SourceLinks QuickInfo")]
[ContentType("text")]
internal sealed class SourceLinksQuickInfoSourceProvider : IAsyncQuickInfoSourceProvider
{
    public IAsyncQuickInfoSource TryCreateQuickInfoSource(ITextBuffer textBuffer)
    {
        return new SourceLinksQuickInfoSource();
    }
}

/// <summary>
/// The tooltip of the marker under the pointer: the rule's adornment with the plugin's tooltip,
/// else the URL or command.
/// </summary>
internal sealed class SourceLinksQuickInfoSource : IAsyncQuickInfoSource
{
    public Task<QuickInfoItem> GetQuickInfoItemAsync(IAsyncQuickInfoSession session, CancellationToken cancellationToken)
    {
        ITextView view = session.TextView;
        ActiveEditor editor = ActiveEditor.FromView(view);
        SnapshotPoint? point = session.GetTriggerPoint(view.TextSnapshot);
        // If the view has no ActiveEditor or there is no trigger point, the marker stays null and
        // no Quick Info is given.
        MarkerMatch marker = point.HasValue ? editor?.LineInfoCache.FindMarkerAt(view.TextViewLines?.GetTextViewLineContainingBufferPosition(point.Value), point.Value) : null;
        if (marker == null)
            return Task.FromResult<QuickInfoItem>(null);

        var content = new StackPanel();
        UIElement adornment = marker.CreateAdornment(600, 400);
        if (adornment != null)
            content.Children.Add(adornment);
        object tooltip = GetTooltip(marker);
        if (tooltip != null)
            content.Children.Add(tooltip as UIElement ?? new TextBlock { Text = tooltip.ToString() });

        // Edge-exclusive tracking keeps text typed just before or after the marker out of the
        // span.
        ITrackingSpan span = view.TextSnapshot.CreateTrackingSpan(marker.GetSpan(view.TextSnapshot).Value, SpanTrackingMode.EdgeExclusive);
        return Task.FromResult(new QuickInfoItem(span, content));
    }

    /// <summary>
    /// The plugin's tooltip is XAML; one that doesn't parse is logged and shown as plain text.
    /// </summary>
    private static object GetTooltip(MarkerMatch marker)
    {
        MarkerContext context = marker.Marker;
        IPlugin plugin = marker.GetPlugin();
        if (plugin == null)
            return context?.Url ?? (context?.Exe != null ? $"{context.Exe} {context.ExeArgs}" : null);

        HwLinkOptions options = marker.GetOptions();
        try
        {
            string tooltip = plugin.GetTooltip(context);
            if (tooltip != null)
            {
                try
                {
                    return XamlReader.Parse(tooltip);
                }
                catch (Exception e)
                {
                    SourceLinksHelper.LogException(e, true);
                    return tooltip;
                }
            }
            // Reached when the plugin gives no tooltip: returns its URL, unless the plugin asks
            // for URL tooltips to be suppressed.
            return plugin.Flags.HasFlag(PluginFlags.SuppressUrlTooltips) ? null : plugin.GetUrl(context);
        }
        catch (Exception e)
        {
            // Any plugin failure, including one in GetUrl, is logged with its factory and rule and
            // leaves no tooltip.
            PluginInstance.LogPluginException("Plugin threw an exception while making the tooltip.", e, options?.PluginName.GetPluginFactory(), plugin, options?.Id);
            return null;
        }
    }

    /// <summary>
    /// Holds no resources, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}
