/*
 * Gives test cases two checks that open and then delete a settings store, one for a factory type
 * and one for a plugin type under a fixed link id. Every outcome is logged rather than thrown.
 * Deletion runs in finally, so it is attempted even when opening fails and one check does not
 * leave a store behind for the next.
 */
using System;
using DradaVia.SourceLinks;

abstract class PluginFactoryTestBase : TestFramework.TestCase
{
	protected void CheckFactoryStore<T>(string name) where T : IPluginFactory
	{
		try
		{
			// The store is disposed right after the success line is logged.
			using (PluginUtils.GetSettingsStore<T>())
				Log(string.Format("SettingsStore for '{0}' plugin factory created successfully", name), true);
		}
		catch (Exception)
		{
			Log(string.Format("GetSettingsStore for '{0}' plugin factory failed with exception", name), true);
		}
		finally
		{
			try
			{
				PluginUtils.DeleteSettingsStore<T>();
				Log(string.Format("SettingsStore for '{0}' plugin factory deleted successfully", name), true);
			}
			catch (Exception)
			{
				Log(string.Format("DeleteSettingsStore for '{0}' plugin factory failed with exception", name), true);
			}
		}
	}

	protected void CheckPluginStore<T>(string name) where T : IPlugin
	{
		// A constant link id lets the get and delete calls address the same plugin store.
		Guid linkId = new Guid("5539F773-A8E6-4918-BEB5-42D1A1A25E2D");
		try
		{
			using (PluginUtils.GetSettingsStore<T>(linkId))
				Log(string.Format("SettingsStore for '{0}' plugin created successfully", name), true);
		}
		catch (Exception)
		{
			Log(string.Format("GetSettingsStore for '{0}' plugin failed with exception", name), true);
		}
		finally
		{
			try
			{
				PluginUtils.DeleteSettingsStore<T>(linkId);
				Log(string.Format("SettingsStore for '{0}' plugin deleted successfully", name), true);
			}
			catch (Exception)
			{
				Log(string.Format("DeleteSettingsStore for '{0}' plugin failed with exception", name), true);
			}
		}
	}
}
