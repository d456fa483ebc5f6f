/*
 * Three round-trip tests write a string as both key and value into the sample factory's settings
 * store. Each then reopens the store in a fresh instance, reads the key back, logs only whether
 * the result is ordinally equal, and deletes the store. They differ only in input: multiline text
 * with markup characters, quotes and an underscore-delimited hex sequence; every char from 1 to
 * 255; and every char from 1 to 65535.
 */
using System;
using System.ComponentModel;
using DradaVia.SourceLinks;

[Category("SettingsStore")]
[DisplayName("Save/Load settings Multiline")]
class MultilineSettingsStoreTest : TestFramework.TestCase
{
	public override void Run()
	{
		string s = "<First_line>\nSecond & line\r\n\"Third_x0020_line\"\r'Last line'";

		// Write to the plugin store 
		using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory>())
			store[s] = s;

		// Read back from plugin store 
		using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory>())
		{
			// The first instance is disposed before this one is opened, which makes the read a
			// save/load round trip rather than a same-instance lookup.
			string output = store[s];
			// Only EQUAL or DIFFERENT is logged, so the log never holds the sample's raw
			// characters.
			Log("Input and output are: " 
				+ ((string.Equals(s, output, StringComparison.Ordinal))?"EQUAL":"DIFFERENT"), false);
		}

		// Delete the settings store
		PluginUtils.DeleteSettingsStore<LinkOptionsLookup.SampleFactory>();
	}
}

[Category("SettingsStore")]
[DisplayName("Save/Load settings ASCII")]
class AsciiSettingsStoreTest : TestFramework.TestCase
{
	public override void Run()
	{
		// Length 255: index i holds char i + 1, so U+0000 is never included.
		char[] chars = new char[byte.MaxValue];
		// The loop stops at i = 254, so the byte counter never has to reach 255 and wrap.
		for (byte i = 0; i < byte.MaxValue; i++)
			chars[i] = (char)(i + 1);
		string s = new string(chars);

		// Write to the plugin store 
		using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory>())
			store[s] = s;

		// Read back from plugin store 
		using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory>())
		{
			string output = store[s];
			Log("Input and output are: " 
				+ ((string.Equals(s, output, StringComparison.Ordinal))?"EQUAL":"DIFFERENT"), false);
		}

		// Delete the settings store
		PluginUtils.DeleteSettingsStore<LinkOptionsLookup.SampleFactory>();
	}
}

[Category("SettingsStore")]
[DisplayName("Save/Load settings Unicode")]
class UnicodeSettingsStoreTest : TestFramework.TestCase
{
	public override void Run()
	{
		// Length 65535 with codes 1 through 65535, which runs through the whole surrogate range
		// D800–DFFF and ends at U+FFFF.
		char[] chars = new char[ushort.MaxValue];
		for (int i = 0; i < ushort.MaxValue; i++)
			chars[i] = (char)(i + 1);
		string s = new string(chars);

		// Write to the plugin store 
		using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory>())
			store[s] = s;

		// Read back from plugin store 
		using (IPluginSettingsStore store = PluginUtils.GetSettingsStore<LinkOptionsLookup.SampleFactory>())
		{
			string output = store[s];
			Log("Input and output are: " 
				+ ((string.Equals(s, output, StringComparison.Ordinal))?"EQUAL":"DIFFERENT"), false);
		}

		// Delete the settings store
		PluginUtils.DeleteSettingsStore<LinkOptionsLookup.SampleFactory>();
	}
}
