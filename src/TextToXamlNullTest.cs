/*
 * Wraps the shared sample of markup characters and mixed line breaks in XAML through the
 * one-argument call and logs the raw result.
 */
using System.ComponentModel;
using DradaVia.SourceLinks;

[Category("Text2XAML")]
[DisplayName("Text2XAML_Null")]
class TextToXamlNullTest : TestFramework.TestCase
{
	public override void Run()
	{
		string srcText = "<First line>\nSecond & line\r\n\"Third line\"\r'Last line'";

		string xamlText = PluginUtils.WrapTextInXAML(srcText);

		this.Log(xamlText, false);
	}
}
