/*
 * Pretty-prints XML with two-space indents and CRLF breaks, keeping a declaration only if the
 * input had one. On a load or write failure it returns whatever was written, often empty.
 */
using System.Text;
using System.Xml;

internal static class XmlFormatter
{
	internal static string Format(string xml)
	{
		var sb = new StringBuilder();
		try
		{
			var doc = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities.
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			var settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "  ";
			settings.NewLineChars = "\r\n";
			settings.NewLineHandling = NewLineHandling.Replace;
			settings.OmitXmlDeclaration = !(doc.FirstChild.NodeType == XmlNodeType.XmlDeclaration);

			using (XmlWriter writer = XmlWriter.Create(sb, settings))
				doc.Save(writer);
		}
		catch
		{
		}

		return sb.ToString();
	}
}
