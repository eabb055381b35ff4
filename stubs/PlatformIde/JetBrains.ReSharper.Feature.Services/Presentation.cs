// Stand-in for the IDE's presentation helpers that the diagram popups call (RichTextPresenter is stubs/PlatformWpf's;
// JetBrains.UI.Extensions' WPF helpers, …Feature.Services.Presentation, …Descriptions, …Goto.Misc, …Descriptors,
// …FindReferencedCode, …HighlightUsages, …OccurrenceInformation, JetBrains.Util.NounUtil): rich text in WPF, element
// presentation styles, module names, search requests and their result browsers. Plain: a result browser and a usage
// highlighter keep what they were last given; nothing is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.UI.RichText;

namespace JetBrains.UI.Extensions
{
  public static class WpfPopupEx
  {
    /// <summary>Adds a row of its own height to the grid and puts the child in it.</summary>
    public static void AddRowChild(this Grid grid, string name, UIElement child)
    {
      grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
      Grid.SetRow(child, grid.RowDefinitions.Count - 1);
      grid.Children.Add(child);
    }

    /// <summary>Adds the handler of the routed event to the element.</summary>
    public static void OnEventC(this ContentElement element, RoutedEvent routedEvent, RoutedEventHandler handler) => element.AddHandler(routedEvent, handler);

    /// <summary>Sets the value of the dependency property.</summary>
    public static void Set(this DependencyObject element, DependencyProperty property, object value) => element.SetValue(property, value);

    public static TextBlock Append(this TextBlock textBlock, string text)
    {
      textBlock.Inlines.Add(new Run(text));
      return textBlock;
    }

    public static TextBlock Append(this TextBlock textBlock, Inline inline)
    {
      textBlock.Inlines.Add(inline);
      return textBlock;
    }
  }
}

namespace JetBrains.Util
{
  public static class NounUtil
  {
    /// <summary>The noun as is for one, with "s" (or "es") for any other count.</summary>
    public static string ToPluralOrSingular(string noun, int count)
    {
      if (count == 1 || string.IsNullOrEmpty(noun)) return noun;
      if (noun.EndsWith("s") || noun.EndsWith("x") || noun.EndsWith("ch") || noun.EndsWith("sh")) return noun + "es";
      if (noun.EndsWith("y") && noun.Length > 1 && "aeiou".IndexOf(noun[noun.Length - 2]) < 0) return noun.Substring(0, noun.Length - 1) + "ies";
      return noun + "s";
    }
  }
}

namespace JetBrains.ReSharper.Feature.Services.Presentation
{
  public static class PresentationUtil
  {
    public static KnownLanguage GetPresentationLanguage(IDeclaredElement element) => element.GetPresentationLanguage();
  }

  public static class PresenterStyles
  {
    /// <summary>A type by its short name.</summary>
    public static DeclaredElementPresenterStyle TypeElementPresenterStyle => new DeclaredElementPresenterStyle {ShowName = NameStyle.SHORT};
  }
}

namespace JetBrains.ReSharper.Feature.Services.Descriptions
{
  public static class XmlDocPresenterUtil
  {
    /// <summary>A member with its parameter types and its type; a new style each time.</summary>
    public static DeclaredElementPresenterStyle MemberPresentationStyle => new DeclaredElementPresenterStyle
    {
      ShowName = NameStyle.SHORT,
      ShowParameterTypes = true,
      ShowType = TypeStyle.Default
    };
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.Misc
{
  public static class GotoMenuItemUtil
  {
    /// <summary>The module's name (an assembly's with its version when asked).</summary>
    public static string GetModuleName(IModule module, bool withVersion) =>
      withVersion && module is JetBrains.ProjectModel.Model2.Assemblies.Interfaces.IAssembly assembly
        ? assembly.AssemblyName.Name + " " + assembly.AssemblyName.Version
        : module?.Name;
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Descriptors
{
  using JetBrains.ReSharper.Feature.Services.Navigation.Requests;

  /// <summary>What a result browser shows: a search and its occurrences.</summary>
  public abstract class SearchDescriptor
  {
    protected SearchDescriptor(object request, ICollection<IOccurrence> results)
    {
      Request = request;
      Results = results.ToList();
    }

    public object Request { get; }
    public IList<IOccurrence> Results { get; }
  }

  public class SearchUsagesDescriptor : SearchDescriptor
  {
    public SearchUsagesDescriptor(object request, ICollection<IOccurrence> results) : base(request, results)
    {
    }
  }

  public static class FindResultsBrowserUtil
  {
    /// <summary>The descriptor last shown.</summary>
    public static SearchDescriptor LastShown { get; private set; }

    public static void ShowResults(SearchDescriptor descriptor) => LastShown = descriptor;
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Requests
{
  /// <summary>The search for usages of elements within one file.</summary>
  public class SearchSingleFileDeclaredElementRequest
  {
    public SearchSingleFileDeclaredElementRequest(DeclaredElementInstance[] elements, DeclaredElementInstance[] initialElements, ISearchDomain searchDomain)
    {
      Elements = elements;
      SearchDomain = searchDomain;
    }

    public DeclaredElementInstance[] Elements { get; }
    public ISearchDomain SearchDomain { get; }
  }
}

namespace JetBrains.ReSharper.Features.Navigation.Features.FindReferencedCode
{
  using JetBrains.ReSharper.Feature.Services.Navigation.Descriptors;

  /// <summary>Finds the code a type uses: each reference from its declarations to another element.</summary>
  public class SearchSymbolReferencedCodeRequest
  {
    public SearchSymbolReferencedCodeRequest(ITypeElement typeElement)
    {
      TypeElement = typeElement;
    }

    public ITypeElement TypeElement { get; }

    public ICollection<IOccurrence> Search()
    {
      var result = new List<IOccurrence>();
      foreach (var declaration in TypeElement.GetDeclarations())
        new JetBrains.ReSharper.Psi.Resolve.RecursiveReferenceProcessor(reference =>
        {
          var target = reference.Resolve()?.DeclaredElement;
          if (target != null && !Equals(target, TypeElement))
            result.Add(new ReferenceOccurrence(reference, target, OccurrenceType.Occurrence));
        }).Process(declaration);
      return result;
    }
  }

  public class FindReferencedCodeDescriptor : SearchDescriptor
  {
    public FindReferencedCodeDescriptor(SearchSymbolReferencedCodeRequest request, ICollection<IOccurrence> results) : base(request, results)
    {
    }
  }
}

namespace JetBrains.ReSharper.Features.Navigation.Features.HighlightUsages
{
  using JetBrains.ReSharper.Feature.Services.Navigation.Descriptors;

  /// <summary>Highlights occurrences in an editor; here it keeps the last ones given.</summary>
  public class HighlightUsagesProvider
  {
    public ICollection<IOccurrence> LastOccurrences { get; private set; }

    public void HighlightOccurrences(ICollection<IOccurrence> occurrences, ISolution solution, JetBrains.TextControl.ITextControl textControl,
      SearchDescriptor descriptor, object options) => LastOccurrences = occurrences;
  }
}

namespace JetBrains.ReSharper.Feature.Services.Occurrences.OccurrenceInformation
{
  using JetBrains.ReSharper.Psi.Tree;
}
