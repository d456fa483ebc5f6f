using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TestFramework
{
    /// <summary>
    /// A self-test of the product: Execute runs it, and the lines it logs collect in Output.
    /// </summary>
    internal abstract class TestCase
    {
        private readonly StringBuilder m_Output = new StringBuilder();

        public string Output => m_Output.ToString();

        public virtual void Run()
        {
        }

        public virtual void Execute()
        {
            Run();
        }

        public void Log(string message, bool debugOutput)
        {
            m_Output.AppendLine(message);
            if (debugOutput)
                LinkOptionsLookup.DebugLog(message, false);
        }

        public void LogMessage(string message, bool debugOutput = false)
        {
            Log(message, debugOutput);
        }

        public void Debug(string message, bool debugOutput)
        {
            Log(message, debugOutput);
        }

        /// <summary>
        /// Runs the tests of a category in display-name order and returns their log, a header line
        /// per test; a test that throws gets a FAILED line.
        /// </summary>
        public static string RunCategory(string category)
        {
            var result = new StringBuilder();
            var tests = SourceLinksHelper.GetLoadableTypes(typeof(TestCase).Assembly, typeof(TestCase))
                .Where(type => type.GetCustomAttribute<CategoryAttribute>()?.Category == category)
                .OrderBy(type => type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? type.Name, StringComparer.Ordinal);

            foreach (Type type in tests)
            {
                string name = type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? type.Name;
                result.AppendLine($"=== {name}");
                var test = (TestCase)Activator.CreateInstance(type, true);
                try
                {
                    test.Execute();
                }
                catch (Exception e)
                {
                    test.Log($"FAILED: {e.GetType().Name}: {e.Message}", true);
                }
                result.Append(test.Output);
            }
            return result.ToString();
        }
    }
}
