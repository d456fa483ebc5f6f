/*
 * Wraps the sample in XAML with "Span" as the second argument, logs an indented copy, then parses
 * the text with XamlReader and logs the parsed object's ToString.
 */
using System;
using System.ComponentModel;
using System.Windows.Markup;
using DradaVia.SourceLinks;

[Category("Text2XAML")]
[DisplayName("Text2XAML_Span")]
class TextToXamlSpanTest : TestFramework.TestCase
{
	public override void Run()
	{
		string srcText = "<First line>\nSecond & line\r\n\"Third line\"\r'Last line'";

		string xamlText = PluginUtils.WrapTextInXAML(srcText, "Span");

		this.Log(XmlFormatter.Format(xamlText), false);

		object elem = XamlReader.Parse(xamlText);
		if(elem != null)
			this.Log(elem.ToString(), false);
	}
}
