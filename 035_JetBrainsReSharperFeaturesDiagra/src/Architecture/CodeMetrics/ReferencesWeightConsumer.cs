/*
 * Search results consumer that turns referenced-code search hits into coupling weights for one
 * project. Build filters each hit; if the hit qualifies, Build increments the count for the
 * project that contains the target element. Build always returns null, so no occurrences are
 * collected and the only output is CalculatedCoupling.
 */
using JetBrains.Application;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Navigation.ReferencedCode;
using JetBrains.ReSharper.Feature.Services.Navigation.Requests;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Psi.Search;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics
{
  public class ReferencesWeightConsumer : SearchResultsConsumer
  {
    private readonly IProject myProject;
    private readonly ProjectReferencesCoupling myCalculatedCoupling;

    /// <summary>
    /// Serializes Build calls so that increments to the shared coupling dictionary never
    /// interleave.
    /// </summary>
    private readonly object myLockObj = new object();
    public ReferencesWeightConsumer(IProject project) : base(null, null)
    {
      myProject = project;
      myCalculatedCoupling = new ProjectReferencesCoupling(project);
    }
    

    public ProjectReferencesCoupling CalculatedCoupling
    {
      get { return myCalculatedCoupling; }
    }


    public override IOccurrence Build(FindResult result)
    {
      lock (myLockObj)
      {
        var res = result as FindResultReferencedCode;
        if (res != null)
        {
          // Inheritance hits, generic-argument hits and references from doc comments are not
          // counted as coupling.
          if (res.Kind == ReferencedCodeKind.EXTENDED_BY ||
              res.Kind == ReferencedCodeKind.GENERIC_ARGUMENT_BY ||
              res.Reference is IDocCommentReference)
            return null;
          var targetElement = res.TargetElement;
          if (targetElement != null)
          {
            // Targets whose module is not a project are skipped; a target inside the owner project
            // is counted under the owner's own key.
            var p = targetElement.Module.ContainingProjectModule as IProject;
            if (res.Reference != null && p != null)
            {
              // Only references with a valid document range are counted.
              if (res.Reference.GetDocumentRange().IsValid())
              {
                myCalculatedCoupling.Increment(p);
              }
            }
          }
        }
      }

      return null;
    }
  }
}
