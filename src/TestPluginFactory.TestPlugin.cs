/*
 * Mock IPlugin whose members each log their call through the factory's static Log and then act as
 * the creating TestPluginFactory directs: an installed handler delegate supplies the result,
 * otherwise a matching FaultFlags bit makes it throw, otherwise it returns a fixed default. The
 * plugin reads the factory's handlers, flags and fault mode at each call rather than keeping its
 * own, so a test can change them after the plugin is created.
 */
using System;
using DradaVia.SourceLinks;

partial class TestPluginFactory
{
    internal class TestPlugin : IPlugin, IDisposable
    {
        /// <summary>
        /// The creating factory, which every member dereferences; a null factory fails at the first
        /// log line of the constructor.
        /// </summary>
        private TestPluginFactory _Parent;

        public TestPlugin(TestPluginFactory instance)
        {
            this._Parent = instance;
            Log($"Plugin created: FactoryName='{_Parent._Name}', Flags='{_Parent.Flags}'");
            // The creation message is logged before this check, so a test sees the attempt even
            // when construction throws.
            if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginConstructor)) throw new Exception("Exception in plugin Ctor");
        }

        public PluginFlags Flags { get { Log($"IPlugin.Flags called, returning: '{_Parent.Flags}'"); if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginFlags)) throw new Exception("Exception in plugin Flags"); return _Parent.Flags; } }

        public string GetRegex()
        {
            Log("IPlugin.GetRegex called.");
            if(_Parent.RegexHandler != null)
            {
                // A handler overrides the fault flag: with both set, the handler's value is
                // returned and nothing throws.
                return _Parent.RegexHandler();
            }

            if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginRegex)) throw new Exception("Exception in plugin GetRegex");
            return string.Empty;
        }

        public void Configure()
        {
            Log($"IPlugin.Configure called.");
            if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginConfigure)) throw new Exception("Exception in plugin Configure"); 
        }

        public void Execute(MarkerContext ctx)
        {
            Log($"IPlugin.Execute called.");
            if(ctx!=null) Log(ctx.ToString());
            if (_Parent.ExecuteHandler != null)
            {
                _Parent.ExecuteHandler(ctx);
                return;
            }
            
            if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginExecute)) throw new Exception("Exception in plugin Execute");
        }

        public string GetTooltip(MarkerContext ctx)
        {
            // Checked before logging, so with SuppressUrlTooltips set the call leaves no log
            // entry, and neither the handler nor the tooltip fault flag runs.
            if (this._Parent.Flags.HasFlag(PluginFlags.SuppressUrlTooltips)) return null;

            Log($"IPlugin.GetTooltip called.");
            if (ctx != null) Log(ctx.ToString());
            if (_Parent.TooltipHandler != null)
            {
                return _Parent.TooltipHandler(ctx);
            }

            if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginTooltip)) throw new Exception("Exception in plugin GetTooltip");
            return "Test tooltip";
        }

        public string GetUrl(MarkerContext ctx)
        {
            Log($"IPlugin.GetUrl called.");
            if (ctx != null) Log(ctx.ToString());
            if (_Parent.UrlHandler != null)
            {
                return _Parent.UrlHandler(ctx);
            }

            if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginUrl)) throw new Exception("Exception in plugin GetUrl");
            return "Test url";
        }

        public void Dispose()
        {
            Log($"IPlugin.Dispose called.");
            // Unlike the other members, the handler does not replace the fault check: it runs
            // first, and then ThrowInPluginDispose can still throw.
            _Parent.DisposeHandler?.Invoke();
            if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginDispose)) throw new Exception("Exception in plugin Dispose");
        }

        public void ContextExecute(MarkerContext ctx)
        {
            Log($"IPlugin.ContextExecute called.");
            if (ctx != null) Log(ctx.ToString());
            if (_Parent.ContextExecuteHandler != null)
            {
                _Parent.ContextExecuteHandler(ctx);
                return;
            }

            if (_Parent._FailureMode.HasFlag(FaultFlags.ThrowInPluginContextExecute)) throw new Exception("Exception in plugin ContextExecute");
        }
    }
}
