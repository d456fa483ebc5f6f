/*
 * Keeps one ActiveEditor per text view as a singleton in the view's property bag, and a static
 * field holds the one attached or focused last. Each instance owns the view's LineInfoCache and
 * supplies the file, solution and project names that markers report. The file name comes from the
 * buffer's ITextDocument. The solution and project names come from shell services reached through
 * the site of the buffer's IVsTextBuffer adapter. Every lookup that fails yields null rather than
 * throwing. ExecuteLink opens a marker's link.
 */
using System;
using System.Runtime.InteropServices;
using DradaVia.SourceLinks;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

/// <summary>
/// The extension's part of one editor view, kept in the view's properties; the view created or
/// focused last is the current one.
/// </summary>
internal class ActiveEditor
{
    /// <summary>
    /// Item id of a hierarchy's root, so GetCanonicalName returns the project's own file rather
    /// than one of its items.
    /// </summary>
    private const uint VSITEMID_ROOT = 0xFFFFFFFE;
    private static ActiveEditor s_Current;
    private readonly ITextView m_View;

    private ActiveEditor(ITextView view)
    {
        m_View = view;
        LineInfoCache = new LineInfoCache(view);
        // The handler is never removed; focusing the view again makes this editor current.
        view.GotAggregateFocus += (sender, e) => s_Current = this;
    }

    internal static ActiveEditor Attach(ITextView view)
    {
        // The property is keyed by the ActiveEditor type, which FromView reads. A second Attach on
        // the same view reuses the instance and adds no second focus handler, but still makes it
        // current.
        return s_Current = view.Properties.GetOrCreateSingletonProperty(() => new ActiveEditor(view));
    }

    internal static ActiveEditor FromView(ITextView view)
    {
        return view.Properties.TryGetProperty(typeof(ActiveEditor), out ActiveEditor editor) ? editor : null;
    }

    internal static ActiveEditor GetCurrent()
    {
        return s_Current;
    }

    internal LineInfoCache LineInfoCache { get; private set; }

    internal ITextView GetTextView()
    {
        return m_View;
    }

    /// <summary>
    /// Null when the buffer has no ITextDocument, for example a buffer not backed by a file.
    /// </summary>
    internal string FileName => m_View.TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document) ? document.FilePath : null;

    internal string SolutionName
    {
        get
        {
            IVsSolution solution = GetShellService<SVsSolution, IVsSolution>();
            // A nonzero HRESULT means failure, so any error yields null.
            if (solution == null || solution.GetSolutionInfo(out _, out string solutionFile, out _) != 0)
                return null;
            return solutionFile;
        }
    }

    internal string ProjectName
    {
        get
        {
            IVsUIShellOpenDocument shell = GetShellService<SVsUIShellOpenDocument, IVsUIShellOpenDocument>();
            string fileName = FileName;
            // The project is used only when the call succeeded and found is nonzero, meaning the
            // file belongs to a project.
            if (shell == null || fileName == null || shell.IsDocumentInAProject(fileName, out IVsUIHierarchy project, out _, out _, out int found) != 0 || found == 0)
                return null;
            return project.GetCanonicalName(VSITEMID_ROOT, out string projectFile) == 0 ? projectFile : null;
        }
    }

    /// <summary>
    /// Visual Studio keeps the buffer's adapter under its interface type, sited with the shell's
    /// service provider; without it there are no shell services.
    /// </summary>
    private T GetShellService<TService, T>() where T : class
    {
        if (!m_View.TextBuffer.Properties.TryGetProperty(typeof(IVsTextBuffer), out object adapter) || !(adapter is IObjectWithSite siteOwner))
            return null;

        Guid providerId = typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider).GUID;
        // GetSite fills site with the provider's IUnknown pointer, or leaves it zero when there is
        // none.
        siteOwner.GetSite(ref providerId, out IntPtr site);
        if (site == IntPtr.Zero)
            return null;
        var provider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)Marshal.GetObjectForIUnknown(site);
        // The runtime wrapper holds its own reference, so the pointer's reference from GetSite is
        // released here.
        Marshal.Release(site);

        Guid serviceId = typeof(TService).GUID;
        Guid interfaceId = typeof(T).GUID;
        // Asks for the service by its service GUID and for the interface by the interface GUID;
        // failure or a null pointer yields null.
        if (provider.QueryService(ref serviceId, ref interfaceId, out IntPtr service) != 0 || service == IntPtr.Zero)
            return null;
        object result = Marshal.GetObjectForIUnknown(service);
        Marshal.Release(service);
        return result as T;
    }

    /// <summary>
    /// Opens a marker's link: the rule's plugin runs it, else the URL or the command is started.
    /// </summary>
    internal static void ExecuteLink(MarkerMatch marker, EventArgs e)
    {
        // Stored on the marker before the plugin runs, so the marker holds the event that
        // triggered the link.
        marker.CurrentEventArgs = e;
        MarkerContext context = marker.Marker;
        IPlugin plugin = marker.GetPlugin();
        if (plugin != null)
        {
            try
            {
                plugin.Execute(context);
            }
            catch (Exception ex)
            {
                HwLinkOptions options = marker.GetOptions();
                // A throwing plugin is logged with its factory and rule id rather than passed to
                // the caller; options may be null, hence the null checks.
                PluginInstance.LogPluginException("Plugin threw an exception in IPlugin.Execute.", ex, options?.PluginName.GetPluginFactory(), plugin, options?.Id);
            }
        }
        else if (!string.IsNullOrEmpty(context?.Url))
            SourceLinksHelper.ShellExecute(context.Url, null);
        else if (!string.IsNullOrEmpty(context?.Exe))
            SourceLinksHelper.ShellExecute(context.Exe, context.ExeArgs);
    }
}
