using System;
using System.Globalization;
using System.IO;

/// <summary>
/// Base of the settings stores keyed by T.
/// </summary>
internal abstract class SettingsStoreBase<T>
{
}

internal interface ISettingsReader<TKey> : IDisposable
{
    T Read<T>(TKey key, T defaultValue = default(T));
}

internal interface ISettingsWriter<TKey> : IDisposable
{
    bool Write<T>(TKey key, T value);
}

internal static class EnumExt<T> where T : struct, Enum
{
    public static readonly T[] Values = (T[])Enum.GetValues(typeof(T));
}

/// <summary>
/// A file's last write time in UTC, kept in settings as round-trip text.
/// </summary>
internal struct FileStamp
{
    public DateTime Time { get; private set; }

    public FileStamp(DateTime time)
    {
        Time = time;
    }

    public static FileStamp FromFile(string path)
    {
        return new FileStamp(File.GetLastWriteTimeUtc(path));
    }

    public static FileStamp Parse(string text)
    {
        return new FileStamp(DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
    }

    public override string ToString()
    {
        return Time.ToString("o", CultureInfo.InvariantCulture);
    }
}
