/*
 * Exercises PluginInstance and PluginName through test cases that route the test factory's
 * messages into the test log. The disposing test checks that several GetPlugin calls sharing one
 * link Id leave a single entry, which one DeletePlugin removes. The name test logs what
 * PluginName.Create returns for differing names that share one GUID.
 */
using System;
using System.ComponentModel;
using DradaVia.SourceLinks;

[DisplayName("PluginInfo - Disposing"), Category("PluginInfoDisposing")]
class PluginInfoDisposingTest : TestFramework.TestCase
{
    public override void Run()
    {
        // Inside this scope the test factory's messages go to WriteMessage; ClearAll runs before
        // it ends.
        using (TestPluginFactory.BeginSinkScope(WriteMessage))
        {
            string defaultFactoryName = "PluginInfo AST {0}";

            LogMessage($"Creating new AST plugin factories.");
            for (int i = 1; i <= 3; ++i)
                LinkOptionsLookup.CreatePersistedLinkOptions(new TestPluginFactory(string.Format(defaultFactoryName, i)), Guid.NewGuid());

            Guid guid = HwLinkOptions.CreatePersistedLinkOptionsId();

            LogMessage($"Getting plugins for equal link GUID.");
            for (int i = 1; i <= 3; ++i)
                PluginInstance.GetPlugin(guid, PluginName.Create(string.Format(defaultFactoryName, i)));

            LogMessage($"Deleting last item.");
            PluginInstance.DeletePlugin(guid);

            LogMessage($"Checking for persisted items.");
            // A true result from DeletePlugin here means an instance outlived the delete above;
            // the first false result ends the loop.
            for (int i = 0; i < 3; ++i)
                if (PluginInstance.DeletePlugin(guid))
                    LogMessage($"** ERROR, found persisted item with test Id! **");
                else
                {
                    LogMessage($"OK, persisted item with test Id NOT found.");
                    break;
                }

            LogMessage($"Removing AST plugin factories.");
            LinkOptionsLookup.ClearAll();
        }
    }

    private void WriteMessage(string message)
    {
        LogMessage(message, true);
    }
}

[Category("PluginNameTest"), DisplayName("PluginName Test")]
class PluginNameTest : TestFramework.TestCase
{
    public override void Run()
    {
        using (TestPluginFactory.BeginSinkScope(WriteMessage))
        {
            string defaultFactoryName = "PluginName AST {0}";

            LogMessage($"Creating new AST plugin factory.");
            LinkOptionsLookup.CreatePersistedLinkOptions(new TestPluginFactory("PluginName AST"));

            LogMessage($"Getting plugin names for different names with equal GUID.");
            for (int i = 1; i <= 3; ++i)
            {
                LogMessage($"Input: Name = {string.Format(defaultFactoryName, i)}, ID = {typeof(TestPluginFactory).GUID}");               
                // The name changes on each pass while the GUID stays the same, and the output
                // shows what Create keeps of each.
                PluginName name = PluginName.Create(string.Format(defaultFactoryName, i), typeof(TestPluginFactory).GUID);               
                LogMessage($"Output: Name = {name.Name}, ID = {name.Id}");
            }

            LogMessage($"Removing AST plugin factories.");
            LinkOptionsLookup.ClearAll();
        }
    }

    private void WriteMessage(string message)
    {
        LogMessage(message, true);
    }
}
