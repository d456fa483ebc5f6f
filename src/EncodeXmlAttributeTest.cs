/*
 * Encodes a sample with markup characters, mixed line breaks and both quote kinds, passing true as
 * the second argument, and logs the output.
 */
using System.ComponentModel;
using DradaVia.SourceLinks;

[Category("EncodeXML")]
[DisplayName("EncodeXML_Attribute")]
class EncodeXmlAttributeTest : TestFramework.TestCase
{
	public override void Run()
	{
		string srcText = "<First line>\nSecond & line\r\n\"Third line\"\r'Last line'";
		string xmlText = PluginUtils.EncodeXML(srcText, true);
	
		this.Log(xmlText, false);
	}
}
