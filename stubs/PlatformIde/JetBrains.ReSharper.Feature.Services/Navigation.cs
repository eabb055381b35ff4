// Stand-in for the IDE's navigation and search features (JetBrains.ReSharper.Feature.Services.Navigation.*,
// JetBrains.ReSharper.Features.Navigation.Features.*, JetBrains.ReSharper.Psi.Search): search requests, context
// searches, "navigate from here" providers, referenced-code search, the go-to-type controller and the type chooser.
// Plain: requests and providers keep what they are given; searches find nothing the code model wasn't given; popups
// are not shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.Application.Progress;
using JetBrains.Application.Threading;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Resolve;
using JetBrains.ReSharper.Psi.Search;

namespace JetBrains.ReSharper.Psi.Search
{
  public interface ISearchReferenceVisitor
  {
  }

  [Flags]
  public enum SearchPattern
  {
    REFERENCES = 1,
    FIND_USAGES = 2,
    FIND_RELATED_ELEMENTS = 4,
    REDUNDANT = 8
  }

  /// <summary>A reference found by a search.</summary>
  public class FindResult
  {
    public FindResult(IReference reference)
    {
      Reference = reference;
    }

    public IReference Reference { get; }
  }
}

namespace JetBrains.ReSharper.Psi
{
  /// <summary>The services of each language; the stand-in's languages share the services registered (at first the CLR
  /// type-name serializer).</summary>
  public class LanguageManager
  {
    public static readonly LanguageManager Instance = new LanguageManager();

    private readonly Dictionary<Type, object> myServices = new Dictionary<Type, object>
    {
      {typeof(JetBrains.ReSharper.Psi.Caches.ITypeAnchorSerializer), new JetBrains.ReSharper.Psi.Caches.CLRTypeAnchorSerializer()}
    };

    public void Register<TService>(TService service) where TService : class => myServices[typeof(TService)] = service;

    public TService GetService<TService>(KnownLanguage language) where TService : class =>
      myServices.TryGetValue(typeof(TService), out var service) ? (TService) service : null;

    public TService GetService<TService, TLanguage>() where TService : class => null;
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Requests
{
  public class SearchReferencesContext
  {
  }

  /// <summary>The results of a search as they come, and the callback told when it is done.</summary>
  public class AsyncSearchResult
  {
    private readonly List<IOccurrence> myOccurrences = new List<IOccurrence>();

    public SearchCallback Callback { get; } = new SearchCallback();
    public IList<IOccurrence> Occurrences => myOccurrences;
    public void Add(IEnumerable<IOccurrence> occurrences) => myOccurrences.AddRange(occurrences);

    public class SearchCallback
    {
      public bool IsComplete { get; private set; }
      public void Complete() => IsComplete = true;
    }
  }

  /// <summary>A search whose results are shown as usages.</summary>
  public abstract class SearchUsagesRequest
  {
    protected SearchUsagesRequest(ISolution solution, ISearchDomain searchDomain)
    {
      Solution = solution;
      SearchDomain = searchDomain;
    }

    public ISolution Solution { get; }
    public ISearchDomain SearchDomain { get; }
    public abstract string Title { get; }
    public abstract ICollection SearchTargets { get; }
    protected abstract ITaskExecutor CreateTaskExecutor();
    public abstract ICollection<IOccurrence> Search(IProgressIndicator progressIndicator);
  }

  /// <summary>The search for the usages of a declared element.</summary>
  public class SearchDeclaredElementUsagesRequest
  {
    public SearchDeclaredElementUsagesRequest(IDeclaredElement target, SearchPattern pattern, ISearchDomain searchDomain)
    {
      Target = target;
      Pattern = pattern;
      SearchDomain = searchDomain;
    }

    public IDeclaredElement Target { get; }
    public SearchPattern Pattern { get; }
    public ISearchDomain SearchDomain { get; }

    public ICollection<IOccurrence> Search() => Search(NullProgressIndicator.Instance);

    public virtual ICollection<IOccurrence> Search(IProgressIndicator progressIndicator)
    {
      var result = new AsyncSearchResult();
      SearchReferencesAsync(new SearchReferencesContext(), Target?.GetSolution()?.GetPsiServices().AsyncFinder, result);
      return result.Occurrences;
    }

    protected virtual void SearchReferencesAsync(SearchReferencesContext context, IFinder finder, AsyncSearchResult result) => result.Callback.Complete();
  }

  /// <summary>Turns the references a search finds into occurrences.</summary>
  public class SearchResultsConsumer
  {
    public SearchResultsConsumer(object owner, object filter)
    {
    }

    public virtual IOccurrence Build(FindResult result) => new ReferenceOccurrence(result.Reference, result.Reference.Resolve().DeclaredElement, OccurrenceType.Occurrence);
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.ReferencedCode
{
  using JetBrains.ReSharper.Feature.Services.Navigation.Requests;

  /// <summary>Finds the code other projects use in files: hands each reference out of the files to the consumer.</summary>
  public class ReferencedCodeSearcher
  {
    public static ReferencedCodeSearcher GetInstance(ISolution solution) => new ReferencedCodeSearcher();

    /// <summary>The source files of the projects' files (those the code model has).</summary>
    public IEnumerable<IPsiSourceFile> ConvertToSourceFiles(IEnumerable<IProjectModelElement> elements)
    {
      var files = new List<IPsiSourceFile>();
      var visitor = new ProjectFilesCollector(files);
      foreach (var element in elements) element.Accept(visitor);
      return files.Distinct().ToList();
    }

    /// <summary>Hands the consumer each reference of the files to an element declared outside them.</summary>
    public void ConsumeReferencedCodeUsages(IEnumerable<IPsiSourceFile> files, SearchResultsConsumer consumer, IProgressIndicator progress,
      bool includeCompilerGenerated, bool searchInLibraries, bool consumeAll)
    {
      var fileSet = new HashSet<IPsiSourceFile>(files);
      foreach (var file in fileSet)
      {
        var tree = file.GetPrimaryPsiFile();
        if (tree == null) continue;
        new RecursiveReferenceProcessor(reference =>
        {
          var target = reference.Resolve()?.DeclaredElement as IClrDeclaredElement;
          if (target == null || target.GetSourceFiles().Any(fileSet.Contains)) return;
          consumer.Build(new FindResultReferencedCode(reference, target, ReferencedCodeKind.USAGE));
        }).Process(tree);
      }
    }

    private sealed class ProjectFilesCollector : RecursiveProjectVisitor
    {
      private readonly List<IPsiSourceFile> myFiles;

      public ProjectFilesCollector(List<IPsiSourceFile> files)
      {
        myFiles = files;
      }

      public override void VisitProjectFile(IProjectFile projectFile)
      {
        var sourceFile = projectFile.ToSourceFile();
        if (sourceFile != null) myFiles.Add(sourceFile);
      }
    }
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
{
  /// <summary>An entry of the "navigate to" menu.</summary>
  public class ContextNavigation
  {
    public ContextNavigation(string text, string description, NavigationActionGroup group, Action execution)
    {
      Text = text;
      Description = description;
      Group = group;
      Execution = execution;
    }

    public string Text { get; }
    public string Description { get; }
    public NavigationActionGroup Group { get; }
    public Action Execution { get; }
  }

  public interface INavigateFromHereProvider
  {
    IEnumerable<ContextNavigation> CreateWorkflow(IDataContext dataContext);
  }

  public interface IFindUsagesProvider : INavigateFromHereProvider
  {
  }

  /// <summary>A search the context offers (go to implementation, find usages, …).</summary>
  public abstract class ContextSearchBase
  {
    public abstract bool IsContextApplicable(IDataContext dataContext);
    protected virtual bool IsAvailableInternal(IDataContext context) => true;
    public bool IsAvailable(IDataContext context) => IsContextApplicable(context) && IsAvailableInternal(context);
  }

  public abstract class ImplementationContextSearch : ContextSearchBase
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting
{
  using JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation;

  public class DefaultNavigationExecutionHost : INavigationExecutionHost
  {
    public static INavigationExecutionHost GetInstance(ISolution solution) => new DefaultNavigationExecutionHost();
  }
}

namespace JetBrains.ReSharper.Features.Navigation.Features.FindUsages
{
  using JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation;

  public abstract class FindUsagesProjectModelElementsContextSearch : ContextSearchBase
  {
    protected FindUsagesProjectModelElementsContextSearch()
    {
    }

    protected FindUsagesProjectModelElementsContextSearch(Lifetime lifetime, JetBrains.TextControl.TextControlsManagement.TextControlManager textControlManager,
      IShellLocks locks, JetBrains.Application.Environment.RunsProducts.ProductConfigurations configurations)
    {
    }
  }
}

namespace JetBrains.ReSharper.Features.Navigation.Features.FindDependentCode
{
  using JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation;

  public abstract class FindUsagesOfModuleReferenceContextSearch : ContextSearchBase
  {
  }
}

namespace JetBrains.ReSharper.Psi.Caches
{
  /// <summary>A type named in text, to be found in a declarations cache.</summary>
  public interface ITypeAnchor
  {
    string ClrName { get; }
  }

  /// <summary>Reads and writes type names of a language.</summary>
  public interface ITypeAnchorSerializer
  {
    ITypeAnchor Deserialize(string text);
  }

  /// <summary>Type names as CLR names ("Namespace.Outer+Inner").</summary>
  public class CLRTypeAnchorSerializer : ITypeAnchorSerializer
  {
    public ITypeAnchor Deserialize(string text) => string.IsNullOrEmpty(text) ? null : new Anchor(text.Trim());

    public string Serialize(ITypeAnchor anchor, ISymbolScope declarationsCache) => anchor.ClrName;

    private sealed class Anchor : ITypeAnchor
    {
      public Anchor(string clrName)
      {
        ClrName = clrName;
      }

      public string ClrName { get; }
    }
  }
}
