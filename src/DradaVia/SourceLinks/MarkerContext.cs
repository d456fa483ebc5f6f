using System;
using System.Reflection;
using System.Text;

namespace DradaVia.SourceLinks
{
    /// <summary>
    /// What a plugin is told about one marker; only the marker that found it fills it in.
    /// </summary>
    public class MarkerContext
    {
        private readonly Func<string, object, object> m_GetVariableValue;

        internal MarkerContext(Func<string, object, object> getVariableValue)
        {
            m_GetVariableValue = getVariableValue;
        }

        public string FileName { get; internal set; }
        public string ProjectName { get; internal set; }
        public string SolutionName { get; internal set; }
        public int Line { get; internal set; }
        public int Column { get; internal set; }
        public string LineText { get; internal set; }
        public string MarkerText { get; internal set; }
        public string KeywordText { get; internal set; }
        public string ValueText { get; internal set; }
        public string Url { get; internal set; }
        public string Exe { get; internal set; }
        public string ExeArgs { get; internal set; }

        /// <summary>
        /// Values such as bounds and event data are worked out by the marker when asked; an unknown
        /// key gives null.
        /// </summary>
        public object GetVariableValue(string key, object userData = null)
        {
            return m_GetVariableValue?.Invoke(key, userData);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (PropertyInfo property in GetType().GetProperties())
                sb.AppendLine($"{property.Name}: {property.GetValue(this)}");
            return sb.ToString();
        }
    }
}
