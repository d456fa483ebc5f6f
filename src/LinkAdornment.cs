using System.Windows;
using System.Windows.Controls;
using DradaVia.SourceLinks;

/// <summary>
/// The WPF content shown for one link rule; it is made only when Visual Studio asks for it.
/// </summary>
internal class LinkAdornment
{
    internal enum AdornmentMode
    {
        None,
        QuickInfo
    }

    private readonly HwLinkOptions m_Options;

    internal LinkAdornment(HwLinkOptions options)
    {
        m_Options = options;
    }

    internal AdornmentMode Mode { get; set; }

    /// <summary>
    /// The rule's name, within the given size.
    /// </summary>
    internal UIElement GetQuickInfoContent(Size maxSize)
    {
        return new TextBlock
        {
            Text = m_Options.Name,
            FontWeight = FontWeights.Bold,
            MaxWidth = maxSize.Width,
            MaxHeight = maxSize.Height,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
    }
}
