// Stand-in for the IDE's usage search (JetBrains.ReSharper.Psi.Search: IFinder, search domains, SearchDomainFactory):
// finds inheritors and base types in the code model. Plain: the finder looks through the types the code model was
// given; a search domain says only whether libraries are in it.
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.Progress;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Psi.Search
{
  /// <summary>Where a search looks (a solution, some files).</summary>
  public interface ISearchDomain
  {
  }

  public sealed class SolutionSearchDomain : ISearchDomain
  {
    public SolutionSearchDomain(ISolution solution, bool includeLibraries)
    {
      Solution = solution;
      IncludeLibraries = includeLibraries;
    }

    public ISolution Solution { get; }
    public bool IncludeLibraries { get; }
  }

  public sealed class FilesSearchDomain : ISearchDomain
  {
    public FilesSearchDomain(IEnumerable<IPsiSourceFile> files)
    {
      Files = files.ToList();
    }

    public IList<IPsiSourceFile> Files { get; }
  }

  public class SearchDomainFactory
  {
    public static readonly SearchDomainFactory Instance = new SearchDomainFactory();

    public ISearchDomain CreateSearchDomain(ISolution solution, bool includeLibraries) => new SolutionSearchDomain(solution, includeLibraries);

    public ISearchDomain CreateSearchDomain(IPsiSourceFile sourceFile) => new FilesSearchDomain(new[] {sourceFile});
  }

  public interface IFinder
  {
    /// <summary>The types that name the type as their base class or interface.</summary>
    IEnumerable<ITypeElement> FindImmediateInheritors(ITypeElement typeElement, ISearchDomain searchDomain, IProgressIndicator progress);

    /// <summary>The types the type names as its base class and interfaces.</summary>
    IEnumerable<IDeclaredElement> FindImmediateBaseElements(IDeclaredElement element, IProgressIndicator progress, bool searchInLibraries);
  }

  /// <summary>Searches the types of a code model.</summary>
  public class Finder : IFinder
  {
    private readonly ISymbolScope mySymbols;

    public Finder(ISymbolScope symbols = null)
    {
      mySymbols = symbols;
    }

    public IEnumerable<ITypeElement> FindImmediateInheritors(ITypeElement typeElement, ISearchDomain searchDomain, IProgressIndicator progress)
    {
      if (mySymbols == null) return new ITypeElement[0];
      return mySymbols.GetAllTypeElements()
        .Where(candidate => !Equals(candidate, typeElement) &&
                            candidate.GetSuperTypes().Any(superType => Equals(superType.GetTypeElement(), typeElement)))
        .ToList();
    }

    public IEnumerable<IDeclaredElement> FindImmediateBaseElements(IDeclaredElement element, IProgressIndicator progress, bool searchInLibraries) =>
      (element as ITypeElement)?.GetSuperTypes().Select(superType => superType.GetTypeElement()).Where(type => type != null).Cast<IDeclaredElement>().ToList() ??
      new List<IDeclaredElement>();
  }
}
