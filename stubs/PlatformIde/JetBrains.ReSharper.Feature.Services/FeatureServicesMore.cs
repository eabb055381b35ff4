// Stand-in for more of the IDE's feature services (message boxes are stubs/Platform's): navigation to declared
// and project-model elements (…Navigation.NavigationExtensions), referenced-code search results
// (…Navigation.ReferencedCode), the presentation of assembly versions, assembly-reference helpers, the modal task
// executor (JetBrains.Application.UI.Progress.UITaskExecutor) and module resolve contexts of source files.
// Plain: navigation is reported to the listeners; tasks
// run at once on the calling thread.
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

namespace JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions
{
  /// <summary>Navigation to elements. The stand-in opens no editor: it tells <see cref="Navigated"/> of the target.</summary>
  public static class NavigationExtensions
  {
    /// <summary>Told of each element navigated to.</summary>
    public static event Action<object> Navigated;

    public static bool Navigate(this IProjectModelElement element, PopupWindowContextSource windowContext, bool transferFocus) => Report(element);

    internal static bool Report(object target)
    {
      if (target == null) return false;
      Navigated?.Invoke(target);
      return true;
    }
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation
{
  public static class DeclaredElementNavigationEx
  {
    /// <summary>Navigates to the element's declaration (see <see cref="NavigationExtensions.NavigationExtensions.Navigated"/>).</summary>
    public static bool Navigate(this IDeclaredElement element, bool transferFocus, PopupWindowContextSource windowContext = null) =>
      NavigationExtensions.NavigationExtensions.Report(element);
  }

  /// <summary>Navigates to where a type names another in its base list: here to the type's declaration.</summary>
  public static class NavigateToExtendsListService
  {
    public static bool Navigate(ITypeElement source, ITypeElement baseType) => NavigationExtensions.NavigationExtensions.Report(source);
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

namespace JetBrains.Application.UI.Progress
{
  public enum TaskCancelable
  {
    No,
    Yes
  }

  /// <summary>Runs a task with a progress indicator; here at once on the calling thread. The task fails when it
  /// throws or is cancelled.</summary>
  public class TaskExecutor
  {
    public bool ExecuteTask(string title, TaskCancelable cancelable, Action<IProgressIndicator> task)
    {
      var progress = new NullProgressIndicator {TaskName = title};
      try
      {
        task(progress);
        return !progress.IsCanceled;
      }
      catch (OperationCanceledException)
      {
        return false;
      }
    }
  }

  /// <summary>The task executors of the UI: one that keeps the UI thread, one that frees it.</summary>
  public class UITaskExecutor
  {
    public TaskExecutor SingleThreaded { get; } = new TaskExecutor();
    public TaskExecutor FreeThreaded { get; } = new TaskExecutor();
  }
}

namespace JetBrains.ReSharper.Psi
{
  public static class PsiSourceFileResolveEx
  {
    /// <summary>The context the file's references resolve in; here the universal one.</summary>
    public static IModuleReferenceResolveContext GetResolveContext(this IPsiSourceFile sourceFile) => UniversalModuleReferenceContext.Instance;
  }
}
