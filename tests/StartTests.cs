using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DradaVia.SourceLinks;
using EditorStandIn;
using Xunit;

/// <summary>
/// The start as Visual Studio runs it, and opening a link.
/// </summary>
public class StartTests
{
    [Fact]
    public void TextViewCreated_LoadsTheSettingsAndAttachesTheView()
    {
        using (var folder = new SettingsFolder())
        {
            // With the keyword "case" and the suffix ":", the text "case:2 case:3" yields two
            // markers.
            folder.AddRule((LinkSettings.Name, "Tracker"), (LinkSettings.Keywords, "case"), (LinkSettings.KeywordSfx, ":"));
            StandInTextView first = folder.Open("case:1");
            // Made directly rather than through Open, so this view uses the settings that opening
            // the first view already loaded.
            StandInTextView second = new StandInTextView("case:2 case:3", "other.cs");
            new SourceLinksTextViewListener().TextViewCreated(second);

            Assert.Same(second, ActiveEditor.GetCurrent().GetTextView());
            Assert.Equal(2, SettingsFolder.Markers(second).Length);
            first.Focus();
            Assert.Same(first, ActiveEditor.GetCurrent().GetTextView());
            Assert.Equal("case:1", Assert.Single(SettingsFolder.Markers(first)).Marker.MarkerText);
        }
        // A second folder in the same test; disposing the first one cleared the static lookup, so
        // this Open loads the disabled options.
        using (var folder = new SettingsFolder((Settings.Enabled, "false")))
        {
            StandInTextView view = folder.Open("case:1");
            // With the extension disabled, the view is not made current, and the current editor
            // may be missing altogether, hence the null check.
            Assert.NotSame(view, ActiveEditor.GetCurrent()?.GetTextView());
        }
    }

    [Fact]
    public void ExecuteLink_HandsTheContextToThePlugin()
    {
        using (var folder = new SettingsFolder())
        {
            StandInTextView view = folder.Open("x run#5");
            var factory = new TestPluginFactory("Runner") { RegexHandler = () => @"(run)#(?<Value>\d+)" };
            // Added after the view is open, so the rule comes from the factory and not from a file
            // on disk.
            LinkOptionsLookup.CreatePersistedLinkOptions(factory);
            MarkerContext received = null;
            factory.ExecuteHandler = context =>
            {
                received = context;
                // Throws only after the context has been captured; ExecuteLink must log the
                // exception rather than pass it on, or the asserts below would never run.
                throw new InvalidOperationException("Runner failed");
            };

            ActiveEditor.ExecuteLink(Assert.Single(SettingsFolder.Markers(view)), EventArgs.Empty);

            // For "x run#5" the Value group captures "5", and the context is expected to report
            // column 3.
            Assert.Equal(("5", 3), (received.ValueText, received.Column));
            Assert.Contains("Plugin threw an exception in IPlugin.Execute. Factory: 'Runner'", folder.Log);
            Assert.Contains("Runner failed", folder.Log);
        }
    }

    [Fact]
    public void ExecuteLink_RunsTheCommandOfAShellExecuteRule()
    {
        using (var folder = new SettingsFolder())
        {
            string done = Path.Combine(folder.DataHome, "src", "made.done");
            folder.AddRule((LinkSettings.Name, "Make"), (LinkSettings.Keywords, "make"), (LinkSettings.KeywordSfx, "#"),
                (LinkSettings.Behavior, "ShellExecute"), (LinkSettings.UrlExe, "touch"), (LinkSettings.Args, "$(FILEDIR)/$(VALUE).done"));
            folder.AddRule((LinkSettings.Name, "Broken"), (LinkSettings.Keywords, "broken"), (LinkSettings.KeywordSfx, "#"),
                (LinkSettings.Behavior, "ShellExecute"), (LinkSettings.UrlExe, "/no/such/tool"));
            StandInTextView view = folder.Open("make#made broken#1");
            // touch cannot create the file unless its directory exists, so the directory is made
            // before any link runs.
            Directory.CreateDirectory(Path.GetDirectoryName(done));

            MarkerMatch[] markers = SettingsFolder.Markers(view);
            // Markers come back sorted by start, so the make marker is first and the broken one
            // second.
            ActiveEditor.ExecuteLink(markers[0], EventArgs.Empty);
            ActiveEditor.ExecuteLink(markers[1], EventArgs.Empty);

            var clock = Stopwatch.StartNew();
            // The command runs in a separate process, so the test polls for its file for up to ten
            // seconds.
            while (!File.Exists(done) && clock.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(50);
            Assert.True(File.Exists(done));
            // The Broken rule names an executable that does not exist, and starting it is expected
            // to log a Win32Exception.
            Assert.Contains("SourceLinks error: Win32Exception", folder.Log);
        }
    }
}
