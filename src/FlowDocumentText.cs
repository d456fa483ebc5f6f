/*
 * Reads a WPF FlowDocument as a flat sequence of text elements, then uses it to measure the widest
 * line or to build a single FormattedText. Measuring and converting walk the same enumeration. The
 * conversion walks it twice: once to collect the plain string, then again to apply each Run's
 * formatting at matching character offsets. Both passes must therefore advance through the text in
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

internal class FlowDocumentText
{
  /// <summary>
  /// Enumerates all TextElement instances in the document in linear order.
  /// </summary>
  public static IEnumerable<TextElement> EnumerateTextElements( FlowDocument document )
  {
    // Steps from one context boundary to the next, stopping past ContentEnd or when no further
    // position exists.
    for( TextPointer position = document.ContentStart;
         position != null && position.CompareTo( document.ContentEnd ) <= 0;
         position = position.GetNextContextPosition( LogicalDirection.Forward ) )
    {
      // An element is yielded when the pointer sits just before its closing tag, so elements come
      // out in order of their ends: a Run inside a Span is yielded before that Span.
      if( position.GetPointerContext( LogicalDirection.Forward ) == TextPointerContext.ElementEnd &&
          position.Parent is TextElement )
      {
        yield return (TextElement)position.Parent;
      }
    }
  }

  /// <summary>
  /// Calculates the maximum line width over all lines in a document.
  /// </summary>
  public static double GetMaxLineWidth( FlowDocument doc )
  {
    // Widths accumulate across elements until a LineBreak. Paragraph boundaries do not reset the
    // count, so consecutive paragraphs are summed as one line.
    double maxLineWidth = 0;
    double currentLineWidth = 0;

    foreach( TextElement element in FlowDocumentText.EnumerateTextElements( doc ) )
    {
      if( element is Run )
      {
        Run run = (Run)element;

        FormattedText formattedText = new FormattedText(
          run.Text,
          System.Globalization.CultureInfo.CurrentCulture,
          run.FlowDirection,
          new Typeface( run.FontFamily, run.FontStyle, run.FontWeight, run.FontStretch ),
          run.FontSize,
          run.Foreground
        );

        currentLineWidth += formattedText.Width;
      }
      else if( element is InlineUIContainer )
      {
        InlineUIContainer uiContainer = (InlineUIContainer)element;
        // The child is offered the page width left on the current line, or unlimited width when
        // PageWidth is NaN.
        uiContainer.Child.Measure( new Size(
          double.IsNaN( doc.PageWidth ) ? double.PositiveInfinity : doc.PageWidth - currentLineWidth,
          double.PositiveInfinity
        ) );

        currentLineWidth += uiContainer.Child.DesiredSize.Width;
      }
      else if( element is BlockUIContainer )
      {
        BlockUIContainer blockUIContainer = (BlockUIContainer)element;
        blockUIContainer.Child.Measure( new Size(
           double.IsNaN( doc.PageWidth ) ? double.PositiveInfinity : doc.PageWidth - currentLineWidth,
           double.PositiveInfinity
        ) );

        // Block containers also add their left and right padding to the child's measured width.
        currentLineWidth += blockUIContainer.Child.DesiredSize.Width + blockUIContainer.Padding.Left + blockUIContainer.Padding.Right;
      }
      else if( element is LineBreak )
      {
        if( maxLineWidth < currentLineWidth )
          maxLineWidth = currentLineWidth;
        currentLineWidth = 0;
      }
    }

    // The last line has no LineBreak after it, so it is checked here. Example: Run 40, inline
    // child 20, LineBreak, Run 30 gives lines of 60 and 30, and 60 is returned.
    if( maxLineWidth < currentLineWidth )
      maxLineWidth = currentLineWidth;

    return maxLineWidth;
  }

  /// <summary>
  /// Converts a flow document into a plain text flat formatted text.
  /// </summary>
  public static FormattedText ToFormattedText( FlowDocument doc )
  {
    // The sequence is lazy, so each foreach below walks the document again from ContentStart.
    IEnumerable<TextElement> allTextElements = FlowDocumentText.EnumerateTextElements( doc );
    // Only Run, LineBreak, Span and Paragraph are supported; any other element makes the whole
    // conversion return null.
    if( allTextElements == null )
      return null;

    StringBuilder textBuilder = new StringBuilder();

    //get the entire plain string from all runs and ensure no unsupported elements exist
    foreach( TextElement element in allTextElements )
    {
      if( element is Run )
        textBuilder.Append( ( (Run)element ).Text );
      else if( element is LineBreak )
        textBuilder.AppendLine();
      else if( !( element is Span || element is Paragraph ) )
        return null;
    }

    // The whole string starts with the document's own font settings; each Run's settings are laid
    // over its range below.
    FormattedText formattedText = new FormattedText(
      textBuilder.ToString(),
      System.Globalization.CultureInfo.CurrentCulture,
      doc.FlowDirection,
      new Typeface( doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch ),
      doc.FontSize,
      doc.Foreground
    );

    // Offsets track the string built above. A LineBreak appended Environment.NewLine there, so it
    // advances location by that length. Example: runs "ab", LineBreak, "cd" on Windows give
    // "ab\r\ncd", and the second run starts at 4.
    int location = 0;

    //now go back through runs to set formatting
    foreach( TextElement element in allTextElements )
    {
      if( element is Run )
      {
        Run run = (Run)element;
        int runLength = run.Text.Length;
        formattedText.SetFontFamily( run.FontFamily, location, runLength );
        formattedText.SetFontSize( run.FontSize, location, runLength );
        formattedText.SetFontStretch( run.FontStretch, location, runLength );
        formattedText.SetFontStyle( run.FontStyle, location, runLength );
        formattedText.SetFontWeight( run.FontWeight, location, runLength );
        formattedText.SetForegroundBrush( run.Foreground, location, runLength );
        formattedText.SetTextDecorations( run.TextDecorations, location, runLength );
        location += runLength;
      }
      else if( element is LineBreak )
        location += Environment.NewLine.Length;
    }

    return formattedText;
  }
}
