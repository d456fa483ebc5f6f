/*
 * Declares three enumerations of named constants; each member's integer value is implicit,
 * counting from zero in declaration order, so inserting or reordering members changes the number
 * behind any stored or cast value.
 */
using System;
using System.ComponentModel.Composition;
using System.IO.MemoryMappedFiles;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DradaVia.SourceLinks {
   enum Settings {
     PluginPaths,
     IncludeDebugPlugins,
     Enabled,
     EnableInPlainText,
     MouseAction,
     ShowAction,
     RegexTimeout
   }

   enum LinkSettings {
     Enabled,
     Name,
     Id,
     Keywords,
     KeywordSfx,
     ValueType,
     UrlExe,
     Args,
     Behavior,
     PluginName,
     PluginId,
     PluginRegex,
     PluginDateTime
   }

   /// <summary>
   /// Only this enum is public; the other two have the default internal access.
   /// </summary>
   public enum HwMouseAction {
     /// <summary>
     /// DoubleClick is zero, so a default-initialized value of this type selects it.
     /// </summary>
     DoubleClick,
     CtrlClick,
     AltClick
   }

}
