/*
 * Resolves designer assemblies through the base loader and records each successful result.
 * SearchableAssemblies starts with the core, CodeDom, Windows Forms design and designer-host
 * assemblies, and grows as names are resolved.
 */
#region

using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms.Design;
using JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services.Loading;
using JetBrains.Util;

#endregion

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface
{
  public class WinFormsDesignerAssemblyLoader : DesignerAssemblyLoader
  {
    public WinFormsDesignerAssemblyLoader(ILogger logger, params FileSystemPath[] knownDirectories) : base(logger, knownDirectories)
    {
      SearchableAssemblies = new HashSet<Assembly>();

      SearchableAssemblies.Add(typeof(object).Assembly);
      SearchableAssemblies.Add(typeof(CodeCompileUnit).Assembly);
      SearchableAssemblies.Add(typeof(ComponentEditorForm).Assembly);
      SearchableAssemblies.Add(typeof(JetDesignSurface).Assembly);
    }

    public HashSet<Assembly> SearchableAssemblies { get; }

    public override Assembly GetAssemblyByName(string fullAssemblyName)
    {
      var assembly = base.GetAssemblyByName(fullAssemblyName);
      if (assembly == null)
        return null;

      // A set keeps repeated resolutions to one entry, and names the base loader cannot resolve
      // return null without being recorded.
      SearchableAssemblies.Add(assembly);
      return assembly;
    }
  }
}
