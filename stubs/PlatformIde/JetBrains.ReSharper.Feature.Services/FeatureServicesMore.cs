// Stand-in for more of the IDE's feature services (message boxes are stubs/Platform's): navigation to a base list
// (the navigation to elements, …Navigation.NavigationExtensions, is stubs/Platform's), referenced-code search results
// (…Navigation.ReferencedCode), the presentation of assembly versions, assembly-reference helpers (the UI's task
// executors and module resolve contexts of source files are stubs/Platform's). Plain: navigation is reported to the
// listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.Application.UI.PopupLayout;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Resolve;

namespace JetBrains.ReSharper.Feature.Services.Navigation
{
  /// <summary>Navigates to where a type names another in its base list: here to the type's declaration.</summary>
  public static class NavigateToExtendsListService
  {
    public static bool Navigate(ITypeElement source, ITypeElement baseType) => source.Navigate(true);
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.ReferencedCode
{
  public enum ReferencedCodeKind
  {
    USAGE,
    EXTENDED_BY,
    GENERIC_ARGUMENT_BY
  }

  /// <summary>A reference from the searched files to an element declared elsewhere.</summary>
  public class FindResultReferencedCode : JetBrains.ReSharper.Psi.Search.FindResult
  {
    public FindResultReferencedCode(IReference reference, IClrDeclaredElement targetElement, ReferencedCodeKind kind) : base(reference)
    {
      TargetElement = targetElement;
      Kind = kind;
    }

    public IClrDeclaredElement TargetElement { get; }
    public ReferencedCodeKind Kind { get; }
  }
}

namespace JetBrains.ReSharper.Feature.Services.Util
{
  public static class AssemblyVersionUtil
  {
    /// <summary>The assembly's version as text ("1.2.0.0"), or empty when it has none.</summary>
    public static string PresentVersion(AssemblyNameInfo assemblyName) => assemblyName?.Version?.ToString() ?? "";
  }
}

namespace JetBrains.ProjectModel.Model2.Assemblies.Interfaces
{
  public static class AssemblyToAssemblyReferenceEx
  {
    public static bool IsValid(this IAssemblyToAssemblyReference reference) => reference != null;

    /// <summary>The referenced assembly, or null when the solution doesn't know it.</summary>
    public static IAssembly GetModuleToAssemblyResolveResult(this IAssemblyToAssemblyReference reference) =>
      (reference as IAssemblyToAssemblyReferenceWithTarget)?.GetModuleToAssemblyResolveResult();
  }
}
