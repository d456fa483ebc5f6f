/*
 * Runs the product's built-in self-test categories through TestCase.RunCategory, which returns
 * their log output as text. The tests check that output line by line or by counting phrases.
 * Categories that need factories or settings run inside a SettingsFolder after Load, and
 * LineInfoCache runs after Open has started a view with one rule.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using DradaVia.SourceLinks;
using TestFramework;
using Xunit;

/// <summary>
/// The product's own self-tests, run by category as its runner does.
/// </summary>
public class SelfTestTests
{
    /// <summary>
    /// Ends every line, the last one too, with Environment.NewLine, so Lines("a", "b") gives a,
    /// newline, b, newline.
    /// </summary>
    private static string Lines(params string[] lines) => string.Concat(lines.Select(line => line + Environment.NewLine));

    /// <summary>
    /// Counts literal, non-overlapping occurrences, since Regex.Escape turns characters such as '.'
    /// or '(' into plain text.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void EncodeXml_LogsElementAndAttributeForms()
    {
        // The attribute form escapes quotes, apostrophes and every line break as a character
        // reference. The tag form keeps quotes and LF as they are and escapes only CR, which a
        // parser would otherwise turn into LF.
        Assert.Equal(Lines(
            "=== EncodeXML_Attribute",
            "&lt;First line&gt;&#xA;Second &amp; line&#xD;&#xA;&quot;Third line&quot;&#xD;&apos;Last line&apos;",
            "=== EncodeXML_Tag",
            "&lt;First line&gt;\nSecond &amp; line&#xD;\n\"Third line\"&#xD;'Last line'"), TestCase.RunCategory("EncodeXML"));
    }

    [Fact]
    public void Text2Xaml_LogsLineBreaksAndWrapsInPresentationNamespace()
    {
        // Only the Null case is checked, so other output of the category is allowed. CR LF yields
        // one LineBreak, as LF and CR each do.
        Assert.Contains(Lines("=== Text2XAML_Null", "&lt;First line&gt;<LineBreak/>Second &amp; line<LineBreak/>\"Third line\"<LineBreak/>'Last line'"), TestCase.RunCategory("Text2XAML"));

        // XamlReader can't load here, so the Span form is checked as XML.
        var document = new XmlDocument();
        document.LoadXml(PluginUtils.WrapTextInXAML("a\nb", "Span"));
        Assert.Equal("Span", document.DocumentElement.LocalName);
        Assert.Equal("http://schemas.microsoft.com/winfx/2006/xaml/presentation", document.DocumentElement.NamespaceURI);
    }

    [Fact]
    public void GuidTests_StoresNeedGuidAttribute()
    {
        using (var folder = new SettingsFolder())
        {
            folder.Load();
            string fromSample = TestCase.RunCategory("GuidAttributeFromSample");
            string missing = TestCase.RunCategory("MissingGuidAttribute");

            // Four stores are created and four deleted for the sample, with no failure.
            Assert.Equal(4, Count(fromSample, "created successfully"));
            Assert.Equal(4, Count(fromSample, "deleted successfully"));
            Assert.DoesNotContain("failed", fromSample);
            // A factory and a plugin without the Guid attribute each fail both getting and
            // deleting a store, yet two creations in that category still succeed.
            Assert.Contains(Lines(
                "GetSettingsStore for 'FactoryWOGuid' plugin factory failed with exception",
                "DeleteSettingsStore for 'FactoryWOGuid' plugin factory failed with exception"), missing);
            Assert.Contains(Lines(
                "GetSettingsStore for 'PluginWOGuid' plugin failed with exception",
                "DeleteSettingsStore for 'PluginWOGuid' plugin failed with exception"), missing);
            Assert.Equal(2, Count(missing, "created successfully"));
        }
    }

    [Fact]
    public void PluginTests_ReplaceInstancesAndCombineNames()
    {
        using (var folder = new SettingsFolder())
        {
            folder.Load();
            string disposing = TestCase.RunCategory("PluginInfoDisposing");
            string names = TestCase.RunCategory("PluginNameTest");

            Assert.Contains("OK, persisted item with test Id NOT found.", disposing);
            Assert.DoesNotContain("ERROR", disposing);
            // All three combined names must carry the same ID.
            for (int i = 1; i <= 3; i++)
                Assert.Contains($"Output: Name = PluginName AST {i}, ID = 5678628e-98ea-4bf8-9d0f-427c7c344204", names);
        }
    }

    [Fact]
    public void SettingsStore_KeepsEveryString()
    {
        using (var folder = new SettingsFolder())
        {
            folder.Load();
            // Three strings go through the settings store, and each comes back equal.
            Assert.Equal(3, Count(TestCase.RunCategory("SettingsStore"), "Input and output are: EQUAL"));
        }
    }

    [Fact]
    public void LineInfoCache_LogsMarkersOfTheStartedView()
    {
        using (var folder = new SettingsFolder())
        {
            folder.AddRule((LinkSettings.Name, "Tracker"), (LinkSettings.Keywords, "case;bug"), (LinkSettings.KeywordSfx, ":"), (LinkSettings.ValueType, "Number"));
            folder.Open("no link here\nfixed case:12 and bug:7");

            // Each marker line gives its start and length in the line, then the marker, keyword
            // and value. In "fixed case:12 and bug:7", case:12 starts at 6 and is 7 long, and
            // bug:7 starts at 18 and is 5 long. The first line gives none.
            Assert.Equal(Lines(
                "=== LineInfoCacheTest",
                "'6' '7' 'case:12' 'case' '12'",
                "'18' '5' 'bug:7' 'bug' '7'"), TestCase.RunCategory("LineInfoCache"));
        }
    }
}
