/*
 * Encodes the same sample of markup characters, mixed line breaks and quotes through the
 * one-argument call and logs the output.
 */
using System.ComponentModel;
using DradaVia.SourceLinks;

[Category("EncodeXML")]
[DisplayName("EncodeXML_Tag")]
class EncodeXmlTagTest : TestFramework.TestCase
{
	public override void Run()
	{
		string srcText = "<First line>\nSecond & line\r\n\"Third line\"\r'Last line'";
		string xmlText = PluginUtils.EncodeXML(srcText);

		this.Log(xmlText, false);
	}
}
