/*
 * Changes a plugin factory or link options according to a named test case. A run can then be fed
 * broken tooltip markup, an unparsable pattern, or a pattern lacking the expected capture group.
 */
using System.Windows;
using System.Windows.Controls;

//*************************************************************************************************

internal class PluginTestSetup
{
  internal static void ApplyTestCase( string TestType, TestPluginFactory Factory, DradaVia.SourceLinks.HwLinkOptions Options )
  {
    // Names are compared exactly and case-sensitively; any other name leaves the factory and
    // options unchanged.
    if( TestType == "BadXAML" )
      Bad_XAML( Factory );
    else if( TestType == "BadRegex" )
      Bad_Regex( Options );
    else if( TestType == "RegexWithoutValue" )
      Regex_WithoutValue( Options );
  }

  static void Bad_XAML(
    TestPluginFactory               Factory
  )
  {
    string Markup =
      @"<H1>HEADER1</H1><BR/>"
      + @"<H2>HEADER2</H2><BR/>"
      + @"<H3>HEADER3</H3><BR/>"
      + @"<H4>HEADER4</H4><BR/>"
      + @"<H5>HEADER5</H5><BR/>"
      + @"<H6>HEADER6</H6><BR/>"
      + @"<B>BOLD</B><BR/>"
      + @"<STRONG>STRONG</STRONG><BR/>"
      + @"<I>ITALIC</I><BR/>"
      + @"<EM>EMPHASIZED</EM><BR/>"
      + @"<U>UNDERLINED</U><BR/>"
      + @"<DEL>DELETED</DEL><BR/>"
      + @"<INS>INSERTED</INS><BR/>"
      + @"<S>STRIKETHROUGH</S>"
      ;

    string Tooltip = DradaVia.SourceLinks.PluginUtils.WrapMarkupInXAML( Markup );
    // The handler ignores its argument and returns the first half of the wrapped markup (integer
    // division), cutting the XAML off partway through.
    Factory.TooltipHandler = ( MC ) => Tooltip.Substring( 0, Tooltip.Length / 2 );
  }

  static void Bad_Regex(
    DradaVia.SourceLinks.HwLinkOptions   Options
  )
  {
    // An unclosed group, which is not a valid regular expression pattern.
    Options.PluginRegex = "(";
  }

  static void Regex_WithoutValue(
    DradaVia.SourceLinks.HwLinkOptions   Options
  )
  {
    // Only the second assignment stays in effect. It matches text such as "case=42" but names its
    // capture xxxxx, so a match has no group called Value.
    Options.PluginRegex = @"(case|bug)[:=\s]+(?<Value>\w+)";

    //   no group match 
    Options.PluginRegex = @"(case|bug)[:=\s]+(?<xxxxx>\w+)";
  }
}

//*************************************************************************************************
