using System.IO;
using System.Linq;
using DradaVia.SourceLinks;
using EditorStandIn;
using Xunit;

/// <summary>
/// Markers found in a line, and the targets they resolve to.
/// </summary>
public class MarkerTests
{
    /// <summary>
    /// Keywords holds case and bug, split on ';'. With ValueType Number a value that isn't a
    /// number, such as bug:x, gives no marker.
    /// </summary>
    private static readonly (LinkSettings, string)[] s_Tracker =
    {
        (LinkSettings.Name, "Tracker"), (LinkSettings.Keywords, "case;bug"), (LinkSettings.KeywordSfx, ":"), (LinkSettings.ValueType, "Number"),
        (LinkSettings.UrlExe, "https://example.com/$(KEYWORD)/$(VALUE)?file=$(FILENAME)"),
    };

    [Fact]
    public void FindMarkers_GivesEachMatchOfEveryRule()
    {
        using (var folder = new SettingsFolder())
        {
            folder.AddRule(s_Tracker);
            folder.AddRule((LinkSettings.Name, "Wiki"), (LinkSettings.Keywords, "wiki;c++;v1.2"), (LinkSettings.KeywordSfx, "/"));
            StandInTextView view = folder.Open("first\nsee case:12, wiki/Home_page and bug:x v1x2/6 c++/7");

            MarkerMatch[] markers = SettingsFolder.Markers(view, 1);
            string text = view.TextViewLines[1].Extent.GetText();
            Assert.Equal(new[] { "case:12|case|12", "wiki/Home_page|wiki|Home_page", "c++/7|c++|7" },
                markers.Select(m => $"{m.GetMarkerText(text)}|{m.GetKeywordText(text)}|{m.GetValueText(text)}"));
            // GetSpan counts in the whole snapshot, not the line: first plus its line break take 6
            // characters and wiki starts 13 into the line, so 6 + 13 = 19, and wiki/Home_page is
            // 14 long.
            var span = markers[1].GetSpan(view.TextSnapshot).Value;
            Assert.Equal((19, 14), (span.Start.Position, span.Length));
        }
    }

    [Fact]
    public void PluginPatterns_BadOneIsLoggedAndOneWithoutValueMatchesEmpty()
    {
        using (var folder = new SettingsFolder())
        {
            folder.AddRule(s_Tracker);
            // bug=7 has '=' where the rule's suffix is ':', so the Tracker rule finds only case:5.
            StandInTextView view = folder.Open("case:5 bug=7");
            Assert.Single(SettingsFolder.Markers(view));
            var badFactory = new TestPluginFactory("Bad");
            HwLinkOptions bad = LinkOptionsLookup.CreatePersistedLinkOptions(badFactory);
            var noValueFactory = new TestPluginFactory("NoValue");
            HwLinkOptions noValue = LinkOptionsLookup.CreatePersistedLinkOptions(noValueFactory);
            PluginTestSetup.ApplyTestCase("BadRegex", badFactory, bad);
            PluginTestSetup.ApplyTestCase("RegexWithoutValue", noValueFactory, noValue);
            LinkOptionsLookup.Rebuild();

            // The pattern '(' of the Bad rule is logged and adds no marker. The NoValue rule
            // matches both keywords, and each of its markers has an empty value text.
            Assert.Contains("Link rule 'Bad' has a bad pattern '('", folder.Log);
            string text = view.TextViewLines[0].Extent.GetText();
            Assert.Equal(new[] { "Tracker case:5 case 5", "NoValue case:5 case ", "NoValue bug=7 bug " },
                SettingsFolder.Markers(view).Select(m => $"{m.GetOptions().Name} {m.GetMarkerText(text)} {m.GetKeywordText(text)} {m.GetValueText(text)}"));
        }
    }

    [Fact]
    public void Marker_ExpandsMacrosIntoUrlOrCommand()
    {
        using (var folder = new SettingsFolder())
        {
            folder.AddRule(s_Tracker);
            folder.AddRule((LinkSettings.Name, "Tool"), (LinkSettings.Keywords, "tool"), (LinkSettings.KeywordSfx, "#"),
                (LinkSettings.Behavior, "ShellExecute"), (LinkSettings.UrlExe, "$(FILEDIR)/$(KEYWORD).sh"),
                (LinkSettings.Args, "$(VALUE) $(FILEPATH) $(FILENAME)$(FILEEXT) $(PROJECTNAME) $(SOLUTIONDIR) $(OTHER)"));
            StandInTextView view = folder.Open("x\n  case:42 tool#run");

            MarkerContext[] contexts = SettingsFolder.Markers(view, 1).Select(m => m.Marker).ToArray();
            // FileName is expected to be src/file.cs under DataHome, and FILEPATH and FILEDIR are
            // built from that file.
            string file = Path.Combine(folder.DataHome, "src", "file.cs");
            // Line and Column count from 1: the second line gives 2, and case starts after two
            // spaces, at column 3.
            Assert.Equal((2, 3, "case:42", "case", "42"), (contexts[0].Line, contexts[0].Column, contexts[0].MarkerText, contexts[0].KeywordText, contexts[0].ValueText));
            // In the expected URL only KEYWORD and VALUE are replaced, and $(FILENAME) stays as
            // written.
            Assert.Equal("https://example.com/case/42?file=$(FILENAME)", contexts[0].Url);
            Assert.Equal(file, contexts[0].FileName);
            // The ShellExecute rule has no URL and its UrlExe becomes Exe. In its arguments
            // FILENAME and FILEEXT give file.cs, while PROJECTNAME, SOLUTIONDIR and OTHER stay as
            // written.
            Assert.Null(contexts[1].Url);
            Assert.Equal(Path.GetDirectoryName(file) + "/tool.sh", contexts[1].Exe);
            Assert.Equal($"run {file} file.cs $(PROJECTNAME) $(SOLUTIONDIR) $(OTHER)", contexts[1].ExeArgs);
        }
    }
}
