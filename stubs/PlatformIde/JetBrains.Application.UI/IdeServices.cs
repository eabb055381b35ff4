// Stand-in for the IDE's services that the diagram parts call and that a host gives them: data constants of the code
// model, drag and drop, action requirements, documents and text controls, the solution explorer, change tracking,
// commit clients, the container's component descriptions, presentation of symbols and documentation, icon packs,
// and the host's action groups the diagram actions are put into. Plain: each holds what it is given; the host's
// menus, editors and windows are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.DocumentModel;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.TextControl;
using JetBrains.UI.Icons;
using JetBrains.UI.Icons.CompiledIcons;
using JetBrains.UI.RichText;

namespace JetBrains.ReSharper.Psi.DataContext
{
  public static class PsiDataConstants
  {
    public static readonly DataConstant<ICollection<IDeclaredElement>> DECLARED_ELEMENTS = new DataConstant<ICollection<IDeclaredElement>>("DECLARED_ELEMENTS");
  }
}

namespace JetBrains.UI.WpfEx
{
  /// <summary>Reads what was dropped on a WPF element.</summary>
  public interface IDragDropHelper
  {
    ICollection<string> GetDroppedFiles(string format, IDataObject data);
  }

  public class DefaultDragDropHelper : IDragDropHelper
  {
    public const string CF_VSSTGPROJECTITEMS = "CF_VSSTGPROJECTITEMS";
    public const string CF_VSREFPROJECTS = "CF_VSREFPROJECTS";

    public ICollection<string> GetDroppedFiles(string format, IDataObject data) =>
      data != null && data.GetDataPresent(DataFormats.FileDrop) ? (string[]) data.GetData(DataFormats.FileDrop) : new string[0];
  }
}

namespace JetBrains.ReSharper.Feature.Services.Gestures
{
  /// <summary>A feature part that carries out a drop: moves a project item into a folder.</summary>
  public interface IDragDropExecutor
  {
    string PresentableName { get; }

    /// <summary>The executor's options (shared between runs).</summary>
    IDictionary<string, object> Parameters { get; }

    void Execute(IProjectItem item, IProjectFolder target, IDictionary<string, object> parameters);
  }
}

namespace JetBrains.Application.UI.ActionSystem.ActionsRevised
{
  /// <summary>What an action needs before it can run (a committed file, say).</summary>
  public interface IActionRequirement
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Actions
{
  using JetBrains.Application.UI.ActionSystem.ActionsRevised;

  public sealed class CurrentPsiFileRequirement : IActionRequirement
  {
    public static IActionRequirement FromDataContext(IDataContext context) => new CurrentPsiFileRequirement();
  }

  /// <summary>The host's group "Hierarchies" of a solution item's menu, and its project part.</summary>
  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class IntoSolutionItemGroup_Hierarchies : IAction
  {
  }

  [ActionGroup(ActionGroupInsertStyles.Embedded)]
  public class IntoSolutionItemGroup_Hierarchies_Project : IAction
  {
  }
}

namespace JetBrains.Application.UI.ActionsRevised.Handlers
{
  /// <summary>Checks action requirements: the platform's <see cref="JetBrains.Application.RequirementsManager"/> under the
  /// name the diagram parts import.</summary>
  public class RequirementsManager : JetBrains.Application.RequirementsManager
  {
  }
}

namespace JetBrains.IDE
{
  /// <summary>The solution explorer tool window.</summary>
  public interface ISolutionExplorer
  {
    void ShowInSolutionExplorer(IProjectModelElement element, bool activate);
  }
}

namespace JetBrains.ReSharper.Psi
{
  /// <summary>The icons of declared elements.</summary>
  public class PsiIconManager
  {
    public IconId GetImage(IDeclaredElement element, KnownLanguage language, bool withModifiers) => null;

    public IconId GetImage(IDeclaredElement element) => GetImage(element, KnownLanguage.ANY, true);
  }
}

namespace JetBrains.ReSharper.Feature.Services.Descriptions
{
  /// <summary>Describes declared elements in popups.</summary>
  public interface IDeclaredElementDescriptionPresenter
  {
  }

  /// <summary>Turns XML documentation into rich text: the text of the summary.</summary>
  public static class XmlDocRichTextPresenter
  {
    public static XmlDocRichText Run(XmlNode node, bool inline, KnownLanguage language, IPsiModule module) => new XmlDocRichText(new RichText(node?.InnerText?.Trim() ?? ""));
  }

  /// <summary>Documentation made rich text.</summary>
  public class XmlDocRichText
  {
    public XmlDocRichText(RichText richText)
    {
      RichText = richText;
    }

    public RichText RichText { get; }
  }
}

namespace JetBrains.ReSharper.Feature.Services.IoC
{
  public enum IoCType
  {
    Component,
    Service,
    Other
  }

  /// <summary>A type registered in a container.</summary>
  public interface IComponentDescription
  {
    IoCType Type { get; }
  }

  /// <summary>The container registrations of types; the host fills it.</summary>
  public class InversionOfControlService
  {
    private readonly Dictionary<ITypeElement, List<IComponentDescription>> myComponents = new Dictionary<ITypeElement, List<IComponentDescription>>();

    public IEnumerable<IComponentDescription> GetComponentInfos(ITypeElement typeElement) =>
      myComponents.TryGetValue(typeElement, out var list) ? list.ToList() : new List<IComponentDescription>();
  }
}

namespace JetBrains.Application.Extensibility
{
  /// <summary>The feature parts of a solution.</summary>
  public class SolutionFeaturePartsContainer : FeaturePartsContainer
  {
  }
}

namespace JetBrains.Util
{
  /// <summary>A named value of a set of values; equal when the names are.</summary>
  public abstract class EnumPattern
  {
    protected EnumPattern(string name)
    {
      Name = name;
    }

    public string Name { get; }
    public override string ToString() => Name;
    public override bool Equals(object obj) => obj is EnumPattern other && other.GetType() == GetType() && other.Name == Name;
    public override int GetHashCode() => Name.GetHashCode();
  }
}

namespace JetBrains.Application.Environment.RunsProducts
{
  /// <summary>The products the IDE runs.</summary>
  public class ProductConfigurations
  {
  }
}
