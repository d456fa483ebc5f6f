using System.Collections.Generic;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

/// <summary>
/// One editor line with the names of its file, project and solution, and the markers found on it.
/// </summary>
internal class EditorContext
{
    public EditorContext(ITextViewLine viewLine, IWpfTextView view, string fileName, string projectName, string solutionName)
    {
        ViewLine = viewLine;
        View = view;
        FileName = fileName;
        ProjectName = projectName;
        SolutionName = solutionName;
    }

    public ITextViewLine ViewLine { get; private set; }
    public IWpfTextView View { get; private set; }
    public string FileName { get; private set; }
    public string ProjectName { get; private set; }
    public string SolutionName { get; private set; }
    public List<MarkerMatch> Markers { get; } = new List<MarkerMatch>();
}
