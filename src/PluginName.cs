using System;
using System.Linq;
using DradaVia.SourceLinks;

/// <summary>
/// Names the plugin factory of a link rule: its name and, when known, its type GUID.
/// </summary>
internal class PluginName
{
    public string Name { get; private set; }
    public Guid Id { get; private set; }

    private PluginName(string name, Guid id)
    {
        Name = name;
        Id = id;
    }

    /// <summary>
    /// The name of rules without a plugin: valid, but no factory is registered under it.
    /// </summary>
    public static readonly PluginName DefaultPluginName = new PluginName("Default", Guid.Empty);

    public static PluginName Create(string name)
    {
        return new PluginName(name, Guid.Empty);
    }

    public static PluginName Create(string name, Guid id)
    {
        return new PluginName(name, id);
    }

    public static PluginName FromFactory(IPluginFactory factory)
    {
        return new PluginName(PluginInstance.GetFactoryName(factory), factory?.GetType().GUID ?? Guid.Empty);
    }

    public bool IsValid()
    {
        return !string.IsNullOrEmpty(Name);
    }

    /// <summary>
    /// The registered factory of this name and Id, else the one with this Id. Several factories of
    /// one type share its Id, so the name decides first.
    /// </summary>
    public IPluginFactory GetPluginFactory()
    {
        IPluginFactory[] factories = LinkOptionsLookup.GetFactories();
        return factories.FirstOrDefault(factory => Equals(Create(PluginInstance.GetFactoryName(factory, false), factory.GetType().GUID)))
            ?? factories.FirstOrDefault(factory => Id != Guid.Empty && factory.GetType().GUID == Id);
    }

    /// <summary>
    /// An empty Id matches any, so a name alone finds the plugin of a rule that knows its Id.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is PluginName other && Name == other.Name && (Id == other.Id || Id == Guid.Empty || other.Id == Guid.Empty);
    }

    public override int GetHashCode()
    {
        return Name?.GetHashCode() ?? 0;
    }
}
