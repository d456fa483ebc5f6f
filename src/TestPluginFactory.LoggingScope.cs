using System;
using System.Linq;

partial class TestPluginFactory
{
    /// <summary>
    /// When logging is enabled and no logger callback is specified, 
    /// the message goes to the debug log using <see cref="LinkOptionsLookup.DebugLog(string, bool)"/>.
    /// 
    /// The supplied callback can be used to control where logging (from factories and plugins) is being
    /// recorded during the tests.
    /// </summary>
    /// <param name="TestLogger"></param>
    /// <returns></returns>
    internal static IDisposable BeginSinkScope(Action<string> TestLogger)
    {
        return new LoggingScope(TestLogger);
    }
    internal static IDisposable BeginLogScope(bool TestLoggingEnabled, bool? Revert = null)
    {
        return new LoggingScope(TestLoggingEnabled, Revert);
    }
    private class LoggingScope : IDisposable
    {
        bool prior;
        Action<string> _LogHandler;
        /// <summary>
        /// Revert, when given, is the logging state restored on Dispose instead of the current one.
        /// The logger is captured only so Dispose can put it back.
        /// </summary>
        public LoggingScope(bool TestLoggingEnabled, bool? Revert = null) { this.prior = Revert.HasValue ? Revert.Value : TestPluginFactory.TestLoggingEnabled; this._LogHandler = TestPluginFactory.TestLogger; TestPluginFactory.TestLoggingEnabled = TestLoggingEnabled; }
        /// <summary>
        /// Always enables logging as well as installing the sink, and restores both on Dispose.
        /// </summary>
        public LoggingScope(Action<string> TestLogger) { this.prior = TestPluginFactory.TestLoggingEnabled; this._LogHandler = TestPluginFactory.TestLogger; TestPluginFactory.TestLoggingEnabled = true; TestPluginFactory.TestLogger = TestLogger; }
        /// <summary>
        /// Scopes restore whatever they captured, so nested scopes must be disposed in reverse
        /// order of creation.
        /// </summary>
        public void Dispose() { TestPluginFactory.TestLoggingEnabled = this.prior; TestPluginFactory.TestLogger = this._LogHandler; }
    }
}
