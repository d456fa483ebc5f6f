/*
 * Mock IPluginFactory for tests that creates TestPlugin instances and injects failures: each
 * FaultFlags bit makes one factory or plugin member throw, and handler delegates let a test supply
 * plugin results. Logging flows through the static Log, gated by the static TestLoggingEnabled and
 * TestLogger fields that LoggingScope sets and later restores on Dispose. Messages have drive
 * paths shortened by FormatLogMessage before output. DisposeTestFactories strips test factories
 * out of a factory list after a test.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using DradaVia.SourceLinks;

[Guid("5678628E-98EA-4BF8-9D0F-427C7C344204")]
internal partial class TestPluginFactory : IPluginFactory, IDisposable
{
    /* Note: This file contains systems for mocking and testing plugins and plugin
     * factories that are registered for dynamic loading.
     */

    private static bool TestLoggingEnabled;
    private static Action<string> TestLogger;

    internal Func<MarkerContext, string> TooltipHandler;
    internal Func<MarkerContext, string> UrlHandler;
    internal Func<string> RegexHandler;
    internal Action<MarkerContext> ExecuteHandler;
    internal Action<MarkerContext> ContextExecuteHandler;
    internal Action DisposeHandler;

    private PluginFlags Flags;

    public string Name { get { Log($"IPluginFactory.Name called, returning: '{_Name}'"); if (_FailureMode.HasFlag(FaultFlags.ThrowInPluginName)) throw new Exception("Exception in factory Name"); return _Name; } }

    public IPlugin CreatePlugin(Guid linkId)
    {
        // The link lookup only feeds the log message; a null result logs as 'unknown', and the
        // lookup runs before the fault check.
        HwLinkOptions link = LinkOptionsLookup.GetPersistedLinkOptions(linkId);
        Log($"IPluginFactory.CreatePlugin called: Link='{link?.Name ?? "unknown"}'");
        if (_FailureMode.HasFlag(FaultFlags.ThrowInCreatePlugin)) throw new Exception("Exception in factory CreatePlugin");
        return new TestPlugin(instance: this);
    }

    private string _Name;
    private FaultFlags _FailureMode;

    internal FaultFlags FaultMode { get { return _FailureMode; } set { _FailureMode = value; } }

    [Flags]
    internal enum FaultFlags : uint
    {
        None                        = 0x0000,
        ThrowInPluginName           = 0x0001,
        ThrowInCreatePlugin         = 0x0002,
        ThrowInFactoryDispose       = 0x0004,
        ThrowInFactoryConstructor   = 0x0008,

        /// <summary>
        /// FactoryFaults covers the low 16 bits used by factory members and PluginFaults the high
        /// 16 bits used by plugin members, so setting FaultMode to PluginFaults makes each plugin
        /// fault check fire.
        /// </summary>
        FactoryFaults               = 0xFFFF,
        ThrowInPluginFlags          = 0x00010000,
        ThrowInPluginTooltip        = 0x00020000,
        ThrowInPluginUrl            = 0x00040000,
        ThrowInPluginExecute        = 0x00080000,
        ThrowInPluginRegex          = 0x00100000,
        ThrowInPluginConfigure      = 0x00200000,
        ThrowInPluginDispose        = 0x00400000,
        ThrowInPluginConstructor    = 0x00800000,
        ThrowInPluginContextExecute = 0x01000000,

        PluginFaults                = 0xFFFF0000,
    }

    /// <summary>
    /// Always throws: it passes ThrowInFactoryConstructor, which the main constructor checks after
    /// storing its fields.
    /// </summary>
    internal TestPluginFactory() : this(name: "AppDomain Test", flags: default(PluginFlags), failureMode: FaultFlags.ThrowInFactoryConstructor) { }
    internal TestPluginFactory(string name, PluginFlags flags = default(PluginFlags), FaultFlags failureMode = FaultFlags.None)
    {
        this._Name = name;
        this.Flags = flags;
        this._FailureMode = failureMode;
        if (this._FailureMode.HasFlag(FaultFlags.ThrowInFactoryConstructor)) throw new Exception("Exception in factory Ctor");

    }

    public void Dispose()
    {
        if (_FailureMode.HasFlag(FaultFlags.ThrowInFactoryDispose)) throw new Exception("Exception in factory Dispose");
    }

    /// <summary>
    /// Prepend log strings indicating when in IPlugin execution context the logging is taking place
    /// </summary>
    /// <param name="str"></param>
    internal static void Log(string str)
    {
        if (TestLoggingEnabled)
        {
            str = FormatLogMessage(str);

            if (TestPluginFactory.TestLogger != null) TestPluginFactory.TestLogger(str);
            else LinkOptionsLookup.DebugLog(str, false);
        }
    }

    internal static string FormatLogMessage(string ctxStr)
    {
        string pat = @"^([^:]: )(\b\w:\\.+)";
        // Per line (Multiline), a prefix of one non-colon character and ': ' followed by a drive
        // path, such as 'X: C:\src\a\b.cs', keeps 'X: ' and passes 'C:\src\a\b.cs' to ShortenPath
        // with 3; lines that do not match stay unchanged.
        string res = Regex.Replace(ctxStr, pat, m => m.Groups[1].Value + SourceLinksHelper.ShortenPath(m.Groups[2].Value, 3), RegexOptions.Multiline);
        return res;
    }

    internal static bool IsTestPlugin(IPlugin thePlugin) { return thePlugin is TestPlugin; }
    internal static void DisposeTestFactories(List<IPluginFactory> factories, bool disposeFactories = true)
    {
        if(factories == null) { return; }
        // Walks backwards so RemoveAt does not shift entries not yet visited; factories of other
        // types are left in the list.
        for (int i = factories.Count - 1; i >= 0; i--)
        {
            var fac = factories[i] as TestPluginFactory;
            if (fac != null)
            {
                factories.RemoveAt(i);

                if (disposeFactories) fac.Dispose();
            }
        }
    }

}
