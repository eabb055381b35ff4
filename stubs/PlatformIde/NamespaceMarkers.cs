// Stand-in for namespaces of the IDE platform that the diagram parts (027, 035) import but call none of the members
// of, so they hold no stand-in type.
namespace JetBrains.Application.Environment.RunsProducts
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.Icons
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.ActionSystem.ActionsRevised
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.ActionsRevised
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.ActionsRevised.Handlers
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Controls.BulbMenu
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Controls.BulbMenu.Items
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Controls.FileSystem.LookupAndGoto.Providers
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Controls.JetPopupMenu.Detail
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Controls.TreeView
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Diagramming.API.Layouts
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Diagramming.API.Unhandled
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Diagramming.Actions.DefaultImpl.Undo
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Diagramming.DefaultImpl.NodeElements
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Diagramming.Extensions
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Diagramming.GroupNodes
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Diagramming.ViewModelBasedImpl
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Framework
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Icons.ComponentPlacement
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Icons.Special.ThemedIcons
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.PersistableDocument
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.PersistentMap
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Progress
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Resources.BuildActions
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Settings
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.SolutionContext
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.TreeBrowser
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.TreeModels
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.TreeModels.API
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.UIAutomation
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.UI.Utils
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.Util
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Application.changes
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.CommonControls
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DocumentManagers.impl
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.DocumentModel.MiscViews
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.HabitatDetector
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.IDE
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.IDE.TreeBrowser
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Platform.UIInteractive.Ide.TreeGridBrowser
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Platform.VisualStudio.HabitatDetector
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ProjectModel.Assemblies.AssemblyToAssemblyResolvers
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ProjectModel.Assemblies.Impl
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ProjectModel.DataContext
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ProjectModel.Descriptor
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ProjectModel.Impl
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ProjectModel.ProjectsHost
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ProjectModel.Properties
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Diagrams.Presentation
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Actions
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.ActionsMenu
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.AspectLookupItems.Presentations
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Controls
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Descriptions
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Diagrams
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Diagrams.Types
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Diagrams.Types.DependenciesAndUsages
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Features.BuiltInFeatures
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Gestures
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.IoC
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Menu
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Builders
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.ContextNavigation
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.ExecutionHosting
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.FindUsages
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.Controllers
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.PresentationHints.Manager
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Goto.ProvidersAPI
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.InfoManagers
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.NavigationExtensions
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.ProductivityGuidelines
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.ReferencedCode
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Navigation.Requests
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Occurrences
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.QuickFixes
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Resources
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Tree
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.UI.CompletionPicker
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.Util
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Feature.Services.resources
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Inspections
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Inspections.Actions
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Inspections.AnalyzeReferences
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Inspections.ReferencesHierarchy
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Inspections.Resources
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Navigation
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Navigation.Features.FindDependentCode
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Navigation.Features.FindUsages
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Features.Navigation.resources
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Util
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.CodeAnnotations
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.DataContext
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.ExtensionsAPI.Resolve
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.Impl
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.Modules
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.Resolve
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.Resources
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Psi.Search
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Resources
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.ReSharper.Resources.Resources.Icons
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Text
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.TextControl.TextControlsManagement
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.UI.Controls.TreeGrid.Primitives
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.UI.Tree
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.UI.Utils
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.UI.WpfEx
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.UI.WpfEx.Extensions
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Util.Extension
{
  internal static class NamespaceMarker
  {
  }
}

namespace JetBrains.Util.Lifetimes
{
  internal static class NamespaceMarker
  {
  }
}
