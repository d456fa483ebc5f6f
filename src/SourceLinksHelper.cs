using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

/// <summary>
/// Logging, macro expansion and path helpers shared by the extension; every log line goes through
/// LinkOptionsLookup.DebugLog.
/// </summary>
internal static class SourceLinksHelper
{
    internal static void LogError(string message)
    {
        LinkOptionsLookup.DebugLog(message, true);
    }

    internal static void LogException(Exception e, bool isError)
    {
        LinkOptionsLookup.DebugLog($"{e.GetType().Name}: {e.Message}", isError);
    }

    internal static void LogExceptionWithDebugOutput(Exception e)
    {
        LinkOptionsLookup.DebugLog(e.ToString(), true);
    }

    internal static Guid? ParseGuid(string text)
    {
        return Guid.TryParse(text, out Guid id) ? id : (Guid?)null;
    }

    /// <summary>
    /// Replaces each $(NAME) with the first non-null answer of the resolvers; a macro that none
    /// answers stays as written.
    /// </summary>
    internal static string ExpandMacros(string text, IEnumerable<Func<string, string>> resolvers)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        return Regex.Replace(text, @"\$\((\w+)\)", m => resolvers.Select(resolve => resolve(m.Groups[1].Value)).FirstOrDefault(value => value != null) ?? m.Value);
    }

    /// <summary>
    /// The last count parts of a path behind "...\".
    /// </summary>
    internal static string ShortenPath(string path, int count)
    {
        string[] parts = path.Split('\\', '/');
        return parts.Length <= count ? path : @"...\" + string.Join(@"\", parts, parts.Length - count, count);
    }

    /// <summary>
    /// Starts a URL, document or program; a failure is logged, never thrown.
    /// </summary>
    internal static void ShellExecute(string file, string args)
    {
        try
        {
            Process.Start(new ProcessStartInfo(file, args ?? string.Empty) { UseShellExecute = true })?.Dispose();
        }
        catch (Exception e)
        {
            LogException(e, true);
        }
    }

    /// <summary>
    /// The concrete types of an assembly that derive from baseType and load; under Mono the WPF
    /// ones don't.
    /// </summary>
    internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly, Type baseType)
    {
        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            types = e.Types;
        }
        return types.Where(type =>
        {
            try
            {
                return type != null && !type.IsAbstract && baseType.IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        });
    }

    /// <summary>
    /// Parts of a path that is asked for once, on first use; each part falls back to defaultValue
    /// when empty.
    /// </summary>
    internal class LazyPath
    {
        private readonly Lazy<string> m_Path;

        public LazyPath(Func<string> getPath)
        {
            m_Path = new Lazy<string>(getPath);
        }

        public string GetPath(string defaultValue) => GetPart(path => path, defaultValue);
        public string GetDirectory(string defaultValue) => GetPart(Path.GetDirectoryName, defaultValue);
        public string GetFileName(string defaultValue) => GetPart(Path.GetFileNameWithoutExtension, defaultValue);
        public string GetExtension(string defaultValue) => GetPart(Path.GetExtension, defaultValue);

        private string GetPart(Func<string, string> part, string defaultValue)
        {
            string path = m_Path.Value;
            string result = string.IsNullOrEmpty(path) ? null : part(path);
            return string.IsNullOrEmpty(result) ? defaultValue : result;
        }
    }
}
