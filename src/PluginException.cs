using System;
using DradaVia.SourceLinks;

/// <summary>
/// A fault in plugin code; its message names the factory, plugin type and link rule involved.
/// </summary>
internal class PluginException : Exception
{
    public PluginException(string message, Exception inner, IPluginFactory factory, IPlugin plugin, Guid? linkId)
        : base($"{message} Factory: '{PluginInstance.GetFactoryName(factory, false)}', Plugin: '{plugin?.GetType().FullName}', Link: '{linkId}'", inner)
    {
    }
}
