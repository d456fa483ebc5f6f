/*
 * Keeps a process-wide registry of plugin instances, each tied to one link-options Id and holding
 * the factory that makes its plugin. GetPlugin is the usual entry point: under the registry lock
 * it returns the cached plugin when the Id and name match, or disposes the old entry and registers
 * a new one, so each Id has at most one live instance. The plugin itself is created lazily on
 * first read of Plugin. Dispose frees the plugin, clears the fields and removes the instance from
 * the registry. Calls into factories and plugins are wrapped so that their exceptions are logged,
 * not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.VisualStudio.Shell.Interop;
using DradaVia.SourceLinks;

[DebuggerDisplay("{Name}, Link: {LinkText}")]
internal class PluginInstance : IDisposable
{
    public Guid Id {get; private set;}
    public IPluginFactory Factory {get; private set;}

    /// <summary>
    /// Stays null until Plugin is first read, and again after a failed creation.
    /// </summary>
    private IPlugin m_Plugin = null;
    public bool IsDisposed {get; private set;}
    public PluginName PluginName {get; private set;}

    internal PluginInstance(IPluginFactory pluginFactory, Guid id)
    {
        Factory = pluginFactory;
        PluginName = PluginName.FromFactory(pluginFactory);
        Id = id;
        IsDisposed = false;

        // Every constructed instance registers itself, and only Dispose removes it.
        lock (s_AllPluginInfoList)
        {
            s_AllPluginInfoList.Add(this);
        }
    }

    /// <summary>
    /// Shared by all threads and guarded by locking the list itself; C# locks are re-entrant, so
    /// the nested locks in GetPlugin and Dispose cannot deadlock.
    /// </summary>
    static List<PluginInstance> s_AllPluginInfoList = new List<PluginInstance>();
    static internal PluginInstance[] GetAllInstances()
    {
        lock (s_AllPluginInfoList)
        {
            // Returns a snapshot, so callers can dispose entries while looping without changing
            // the collection they walk.
            return s_AllPluginInfoList.ToArray();
        }
    }
    static internal void ForEachInstance(Action<PluginInstance> action)
    {
        if (action == null)
            return;

        PluginInstance[] pluginInfoCopy = GetAllInstances();
        foreach (PluginInstance pluginInfo in pluginInfoCopy)
        {
            action?.Invoke(pluginInfo);
        }
    }
    /// <summary>
    /// With a null predicate, every registered instance is disposed.
    /// </summary>
    static internal void DisposeWhere(Predicate<PluginInstance> predicate = null)
    {
        PluginInstance[] pluginInfoCopy = GetAllInstances();
        foreach (PluginInstance pluginInfo in pluginInfoCopy)
        {
            if (predicate == null || predicate.Invoke(pluginInfo))
                pluginInfo.Dispose();
        }
    }  
    static internal void DisposeById(Guid persistedLinkOptionsId)
    {
        PluginInstance[] pluginInfoCopy = GetAllInstances();
        foreach (PluginInstance pluginInfo in pluginInfoCopy)
        {
            if (pluginInfo.Id == persistedLinkOptionsId)
            {
                pluginInfo.Dispose();
                // Stops at the first match, since GetPlugin keeps at most one instance per Id.
                break;
            }
        }
    }
    static internal IPlugin GetPlugin(Guid persistedLinkOptionsId, PluginName name)
    {
        if (name == null)
        {
            SourceLinksHelper.LogError($"{nameof(GetPlugin)}: PluginName is null");
            return null;
        }
        else if (!name.IsValid())
        {
            SourceLinksHelper.LogError($"{nameof(GetPlugin)}: PluginName is invalid");
            return null;
        }
        else if (persistedLinkOptionsId == Guid.Empty)
        {
            SourceLinksHelper.LogError($"{nameof(GetPlugin)}: Empty GUID");
            return null;
        }

        // Lookup and creation run under the list's lock, so two threads can't both add an instance
        // for the same Id.
        lock (s_AllPluginInfoList)
        {
            PluginInstance[] pluginInfoCopy = GetAllInstances();
            foreach (PluginInstance pluginInfo in pluginInfoCopy)
            {
                if (pluginInfo.Id == persistedLinkOptionsId)
                {
                    // Same Id and same name reuses the instance; the plugin may still be null if
                    // its creation failed.
                    if (pluginInfo.PluginName.Equals(name))
                        return pluginInfo.Plugin;

                     // Remove existing plugin info, will load new plugin below
                    pluginInfo.Dispose();
                    break;
                }
            }

            // After a mismatch the old instance is already gone, so a null factory leaves this Id
            // with no instance at all.
            IPluginFactory pluginFactory = name.GetPluginFactory();
            if (pluginFactory != null)
                return new PluginInstance(pluginFactory, persistedLinkOptionsId).Plugin;
            else
            {
                // A missing factory for the default name is expected and is not logged.
                if (!ReferenceEquals(name, PluginName.DefaultPluginName))
                    SourceLinksHelper.LogError($"{nameof(GetPlugin)}: Factory is null");
                return null;
            }
        }
    }
    /// <summary>
    /// Returns true only if an instance with this Id was found and disposed.
    /// </summary>
    static internal bool DeletePlugin(Guid persistedLinkOptionsId)
    {
        if (persistedLinkOptionsId == Guid.Empty)
        {
            SourceLinksHelper.LogError($"{nameof(DeletePlugin)}: Empty GUID");
            return false;
        }

        PluginInstance[] pluginInfoCopy = GetAllInstances();
        foreach (PluginInstance pluginInfo in pluginInfoCopy)
        {
            if (pluginInfo.Id == persistedLinkOptionsId)
            {
                pluginInfo.Dispose();                    
                return true;
            }
        }
        return false;
    }

    static internal void LogPluginException(string message, Exception pluginException, IPluginFactory pluginFactory, IPlugin plugin = null, Guid? persistedLinkOptionsId = null)
    {
        try
        {
            // Throwing and catching the wrapper gives it a filled-in stack trace before it is
            // logged.
            throw new PluginException(message, pluginException, pluginFactory, plugin, persistedLinkOptionsId);
        }
        catch (PluginException vaPluginException)
        {
            SourceLinksHelper.LogExceptionWithDebugOutput(vaPluginException);
        }
    }

    static internal string GetFactoryName(IPluginFactory pluginFactory, bool showErrMsg = true)
    {
        try
        {
            return pluginFactory?.Name;
        }
        catch (Exception e)
        {
            if (showErrMsg)
                LogPluginException("Plugin factory threw an exception in IPluginFactory.Name.", e, pluginFactory);
        }
        return null;
    }
    static internal void DisposeFactory(IPluginFactory pluginFactory, bool showErrMsg = true)
    {
        try
        {
            pluginFactory?.Dispose();
        }
        catch (Exception e)
        {
            if (showErrMsg)
                LogPluginException("Plugin factory threw an exception in IPluginFactory.Dispose.", e, pluginFactory);
        }
    }
    static internal IPlugin CreatePluginFromFactory(IPluginFactory pluginFactory, Guid persistedLinkOptionsId, bool showErrMsg = true)
    {
        try
        {
            // Returns null for a null factory or a failed creation; failures are logged only when
            // showErrMsg is set.
            return pluginFactory?.CreatePlugin(persistedLinkOptionsId);
        }
        catch (Exception e)
        {
            if (showErrMsg)
                LogPluginException($"Plugin factory \"{GetFactoryName(pluginFactory, showErrMsg)}\" threw an exception in IPluginFactory.CreatePlugin.", e, pluginFactory, null, persistedLinkOptionsId);
        }
        return null;
    }

    public IPlugin Plugin
    {
        get
        {
            if (IsDisposed)
                return null;
            else if (m_Plugin != null)
                return m_Plugin;

            // A null result is not cached as final, so the next read calls the factory again.
            return m_Plugin = CreatePluginFromFactory(Factory, Id);
        }
    }

    public HwLinkOptions LinkOptions => LinkOptionsLookup.GetPersistedLinkOptions(Id);
    /// <summary>
    /// Shown by DebuggerDisplay; falls back to "Invalid" when no persisted link options exist for
    /// the Id, for example after Dispose has reset it.
    /// </summary>
    string Name => LinkOptions is {} linkOptions ? $"{linkOptions.Name}, {linkOptions.Id}" : "Invalid";

    public void Dispose()
    {
        if (IsDisposed)
            return;

        try
        {
            m_Plugin?.Dispose();
        }
        catch (Exception e)
        {
            // Plugin still returns m_Plugin here, because IsDisposed is not yet set.
            LogPluginException("Plugin threw an exception in IPlugin.Dispose.", e, Factory, Plugin, Id);
        }
        finally
        {
            m_Plugin = null;                
            Factory = null;
            // Clearing the Id means later lookups by the old Id no longer match this object.
            Id = Guid.Empty;
            IsDisposed = true;

            lock (s_AllPluginInfoList)
            {
                s_AllPluginInfoList.Remove(this);
            }
        }
    }
}
