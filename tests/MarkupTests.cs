/*
 * Checks the XML and XAML text that PluginUtils builds by parsing it with XmlDocument and
 * comparing what comes back with the input.
 */
using System.Linq;
using System.Xml;
using DradaVia.SourceLinks;
using Xunit;

/// <summary>
/// Tooltip markup read back by an XML parser.
/// </summary>
public class MarkupTests
{
    /// <summary>
    /// Holds the characters that XML escapes and all three line breaks: LF, CR LF and CR. A parser
    /// turns raw CR and CR LF into LF, so an exact round trip needs them encoded.
    /// </summary>
    private const string Text = "<First line>\nSecond & line\r\n\"Third line\"\r'Last line'";

    private static XmlElement Parse(string xml)
    {
        var document = new XmlDocument();
        document.LoadXml(xml);
        return document.DocumentElement;
    }

    [Fact]
    public void EncodeXml_ReadsBackExactly()
    {
        XmlElement element = Parse($"<e a=\"{PluginUtils.EncodeXML(Text, true)}\">{PluginUtils.EncodeXML(Text)}</e>");
        Assert.Equal(Text, element.InnerText);
        Assert.Equal(Text, element.GetAttribute("a"));
    }

    [Fact]
    public void WrapTextInXaml_MakesEachLineBreakAnElement()
    {
        XmlElement span = Parse(PluginUtils.WrapTextInXAML(Text, "Span"));
        // CR LF counts as one break, so three LineBreak elements split four text nodes.
        Assert.Equal(3, span.GetElementsByTagName("LineBreak").Count);
        Assert.Equal(new[] { "<First line>", "Second & line", "\"Third line\"", "'Last line'" },
            span.ChildNodes.OfType<XmlText>().Select(node => node.Value));
    }

    [Fact]
    public void WrapMarkupInXaml_TurnsTagsIntoInlines()
    {
        string xaml = PluginUtils.WrapMarkupInXAML("<H1>Head</H1><BR/><B>b</B><STRONG>s</STRONG><I>i</I><EM>e</EM><U>u</U><INS>n</INS><DEL>d</DEL><S>x</S>");
        XmlElement span = Parse(XmlFormatter.Format(xaml));

        Assert.Equal(new[] { "Span", "LineBreak", "Bold", "Bold", "Italic", "Italic", "Underline", "Underline", "Span", "Span" },
            span.ChildNodes.OfType<XmlElement>().Select(element => element.LocalName));
        // H1 becomes a Span with FontSize 24 and the last tag, S, a Span with Strikethrough. BR
        // adds nothing to InnerText.
        Assert.Equal("24", ((XmlElement)span.FirstChild).GetAttribute("FontSize"));
        Assert.Equal("Strikethrough", ((XmlElement)span.LastChild).GetAttribute("TextDecorations"));
        Assert.Equal("Headbsieundx", span.InnerText);
    }
}
