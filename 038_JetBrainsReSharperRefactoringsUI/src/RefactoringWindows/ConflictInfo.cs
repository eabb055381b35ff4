/*
 * Wraps a refactoring conflict so that an occurrence browser can list it as an occurrence.
 * Description and severity come straight from the conflict. Navigation, text range and element
 * lookups return fixed values or nulls. When an inner occurrence is present, dumping, merge
 * context and the Occurrence property defer to it; otherwise the wrapper stands for itself.
 * ConflictInfoProvider reads element and range information through the Occurrence property.
 */
using JetBrains.Application.UI.PopupLayout;
using JetBrains.IDE;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceInformation;
using JetBrains.ReSharper.Feature.Services.Refactorings;
using JetBrains.ReSharper.Psi;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI.RefactoringWindows
{
  public class ConflictInfo : IOccurrence
  {
    public IConflict Conflict { get; private set; }
    private readonly ISolution mySolution;
    private readonly IOccurrence myOccurrence;
    /// <summary>
    /// Filled on the first read of MergeContext, after which every read returns this same instance.
    /// </summary>
    private OccurrenceMergeContext myMergeContext;

    public ConflictInfo(IConflict conflict, ISolution solution)
    {
      Conflict = conflict;
      mySolution = solution;
    }

    public ConflictSeverity Severity
    {
      get { return Conflict.Severity; }
    }

    #region IOccurrence Members

    public string Description
    {
      get { return Conflict.Description; }
    }

    public ISolution GetSolution()
    {
      return mySolution;
    }

    public OccurrenceType OccurrenceType
    {
      get { return OccurrenceType.Occurrence; }
    }

    public bool IsValid
    {
      get { return true; }
    }

    /// <summary>
    /// Reports success without opening an editor or moving the caret, so activating a conflict row
    /// goes nowhere.
    /// </summary>
    public bool Navigate(ISolution solution, PopupWindowContextSource windowContext, bool transferFocus, TabOptions tabOptions = TabOptions.Default)
    {
      return true;
    }

    public string DumpToString()
    {
      return myOccurrence != null ? myOccurrence.DumpToString() : Conflict.Description;
    }

    public OccurrencePresentationOptions PresentationOptions
    {
      get
      {
        return new OccurrencePresentationOptions();
      }
      set
      {
      }
    }

    public OccurrenceMergeContext MergeContext
    {
      get
      {
        // A context built around this wrapper is the default, and the inner occurrence's context
        // replaces it when one is present; whichever is chosen first is cached, so later reads
        // ignore any change.
        var emptyContext = new OccurrenceMergeContext(this);
        if (myOccurrence != null)
        {
          emptyContext = myOccurrence.GetMergeContext();
        }
        return myMergeContext ?? (myMergeContext = emptyContext);
      }
    }

    public IOccurrence Occurrence
    {
      get
      {
        // Falls back to the wrapper itself, so callers always get a non-null occurrence to query.
        return myOccurrence ?? this;
      }
    }

    public TextRange GetTextRange()
    {
      // The invalid range tells consumers that the conflict has no location in a document.
      return TextRange.InvalidRange;
    }

    public ProjectModelElementEnvoy GetProjectModelElementEnvoy()
    {
      return null;
    }

    public DeclaredElementEnvoy<ITypeMember> GetTypeMember()
    {
      return null;
    }

    public DeclaredElementEnvoy<ITypeElement> GetTypeElement()
    {
      return null;
    }

    public DeclaredElementEnvoy<INamespace> GetNamespace()
    {
      return null;
    }

    #endregion
  }
}
