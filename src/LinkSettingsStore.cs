/*
 * Holds one link's settings as strings keyed by LinkSettings. They are filled at construction from
 * a loader callback, and the store is registered with a SettingsHost that supplies its file path
 * and does the saving. Typed access goes through the nested reader and writer, which convert with
 * a TypeDescriptor converter on read and ToString on write. A Dirty flag marks unsaved change: it
 * is set at construction when no file exists yet, and whenever SetValue actually changes or
 * removes a value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using DradaVia.SourceLinks;

class LinkSettingsStore : SettingsStoreBase<LinkSettings>
{
	/// <summary>
	/// Any exception during loading or registration is logged, not thrown, which can leave a partly
	/// filled store that was never added to the host.
	/// </summary>
	public LinkSettingsStore(SettingsHost hwStorage, Func<LinkSettings, string> loaderFunc)
	{
		try
		{
			m_hwStorage = hwStorage;
			
			foreach (LinkSettings setting in EnumExt<LinkSettings>.Values)
			{
				string value = loaderFunc(setting);
				// Empty loader results are skipped, so they read back as null, just like absent
				// keys.
				if (!string.IsNullOrEmpty(value))
					m_settings[setting] = value;
			}

			// A missing Id gets a freshly created one, so Id resolves to a real GUID unless the
			// stored text fails to parse.
			if (!m_settings.ContainsKey(LinkSettings.Id))
				m_settings[LinkSettings.Id] = HwLinkOptions.CreatePersistedLinkOptionsId().ToString();

			// FilePath is derived from Id, so this must come after the Id step; when no file
			// exists yet, the new store counts as unsaved.
			SetDirty(SettingsFlags.Dirty, !File.Exists(this.FilePath));

			hwStorage.Add(this);
		}
		catch (Exception ex)
		{
			SourceLinksHelper.LogException(ex, true);
		}
	}

	public Dictionary<LinkSettings, string> Entries => m_settings;

	[Flags]
	public enum SettingsFlags
	{
		None = 0,
		Dirty = 1 << 0,
	}
	public SettingsFlags State { get; private set; } = SettingsFlags.None;
	public bool HasFlag(SettingsFlags flag) => (State & flag) == flag;

	void SetDirty(SettingsFlags flag, bool value)
	{
		if (value)
			State |= flag;
		else
			State &= ~flag;
	}

	public bool IsDirty => HasFlag(SettingsFlags.Dirty);

	public int Version => 1;

	public string FilePath => m_hwStorage?.GetSettingsStorePath(this.Id);

	public string Name => GetValue(LinkSettings.Name);

	/// <summary>
	/// Null removes the key. Any other value is stored only if it differs ordinally from the
	/// current one, so writing the same text leaves Dirty unchanged.
	/// </summary>
	public void SetValue(LinkSettings settingName, string value)
	{
		if (value is null)
		{
			if (m_settings.Remove(settingName))
				SetDirty(SettingsFlags.Dirty, true);
		}
		else if (!string.Equals(GetValue(settingName), value))
		{
			m_settings[settingName] = value;
			SetDirty(SettingsFlags.Dirty, true);
		}
	}

	public string GetValue(LinkSettings settingName)
	{
		if (m_settings.TryGetValue(settingName, out string result))
			return result;
		else
			return null;
	}

	public bool Enabled
	{
		get
		{
			// Missing or unparsable text, such as "yes", reads as false.
			if (bool.TryParse(GetValue(LinkSettings.Enabled), out bool result))
				return result;
			else
				return false;
		}
	}

	public Guid Id
	{
		get
		{
			string textValue = GetValue(LinkSettings.Id);
			if (textValue != null)
			{
				Guid? id = SourceLinksHelper.ParseGuid(textValue);
				if (id.HasValue)
					return id.Value;
			}
			return Guid.Empty;
		}
	}

	/// <summary>
	/// Missing or empty text yields defaultValue. Strings pass through unchanged, PluginDateTime
	/// goes to FileStamp.Parse for non-string T, and other types use a converter that accepts
	/// strings; parse errors from that converter propagate.
	/// </summary>
	T GetValue<T>(LinkSettings settingName, T defaultValue = default(T))
	{
		string textValue = GetValue(settingName);
		if (textValue is null)
			return defaultValue;

		if (string.IsNullOrEmpty(textValue))
			return defaultValue;

		Type type = typeof(T);

		if (type == typeof(string))
			return (T)(object)textValue;
		else if (settingName == LinkSettings.PluginDateTime)
			return (T)(object)FileStamp.Parse(textValue);

		TypeConverter converter = TypeDescriptor.GetConverter(type);
		if (converter is object)
		{
			if (converter.CanConvertFrom(typeof(string)))
			{
				object typeValue = converter.ConvertFromString(textValue);
				return (T)typeValue;
			}
		}

		return defaultValue;
	}

	/// <summary>
	/// Always reports success. A null value becomes a removal through SetValue.
	/// </summary>
	bool PutValue<T>(LinkSettings settingName, T value)
	{
		SetValue(settingName, (value != null) ? value.ToString() : null);
		return true;
	}

	public ISettingsReader<LinkSettings> CreateReader() => new SettingsReader(this);

	public ISettingsWriter<LinkSettings> CreateWriter() => new SettingsWriter(this);

	public void Save()
	{
		m_hwStorage.Save(this);
	}

	/// <summary>
	/// Forwards writes to PutValue; Dispose does nothing, so disposing the writer releases nothing.
	/// </summary>
	class SettingsWriter : ISettingsWriter<LinkSettings>, IDisposable
	{
		LinkSettingsStore m_store;
		public SettingsWriter(LinkSettingsStore store)
		{
			m_store = store;
		}
		public void Dispose()
		{
		}

		public bool Write<T>(LinkSettings settingName, T value)
		{
			return m_store.PutValue<T>(settingName, value);
		}
	}

	class SettingsReader : ISettingsReader<LinkSettings>, IDisposable
	{
		LinkSettingsStore m_store;
		public SettingsReader(LinkSettingsStore store)
		{
			m_store = store;
		}
		public void Dispose()
		{
		}

		public T Read<T>(LinkSettings settingName, T defaultValue = default(T))
		{
			return m_store.GetValue<T>(settingName, defaultValue);
		}
	}

	SettingsHost m_hwStorage;
	readonly Dictionary<LinkSettings, string> m_settings = new Dictionary<LinkSettings, string>();
}
