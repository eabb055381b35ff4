/*
 * Runs the coupling calculation for an architecture diagram and shows its progress over the graph.
 * CalculateCoupling adds a thin busy indicator and a read-only label to the grid that holds the
 * diagram control. It then subscribes to the coupling helper's events for per-project results,
 * progress, interruption and completion, and finally starts the calculation over the descriptor's
 * projects-to-rescan. Each finished project updates the weights of its outgoing project-reference
 * edges. Interruption or completion removes the progress UI, and completion also refreshes all
 * graph styles; every subscription lasts as long as the descriptor lifetime.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.DataFlow;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Features.Diagramming.Architecture.Graph;
using JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.TreeGrid.Primitives;
using JetBrains.Util;
using JetBrains.Application.Threading;

namespace JetBrains.ReSharper.Features.Diagramming.Architecture.CodeMetrics
{
  [ZoneMarker(typeof(IUIInteractiveZone))]
  [SolutionComponent]
  public class CodeMetricsManager
  {
    private readonly ISolution mySolution;

    public CodeMetricsManager(ISolution solution)
    {
      mySolution = solution;
    }

    public virtual void CalculateCoupling(ArchitectureGraphDescriptor architectureGraphDescriptor)
    {
      // Asserts the caller runs under the shell's reentrancy guard, since WPF elements are created
      // and attached directly below.
      Shell.Instance.Locks.ReentrancyGuard.AssertGuarded();

      var couplingHelper = architectureGraphDescriptor.CouplingHelper;

      // The theme picks the colours: dark gray text and a light blue bar on a dark theme, black
      // text and a deeper blue bar otherwise.
      var baseBrush = architectureGraphDescriptor.ArchitectureYFilesWrapper.IsDarkTheme ? Brushes.DarkGray : Brushes.Black;

      var brush = architectureGraphDescriptor.ArchitectureYFilesWrapper.IsDarkTheme ? new SolidColorBrush(Color.FromRgb(123, 189, 255)) :
        new SolidColorBrush(Color.FromRgb(50, 116, 175)); 

      var processingProjectLabel = new System.Windows.Controls.TextBox
      {
        Background = System.Windows.Media.Brushes.Transparent,
        Foreground = baseBrush,
        Height = 20,
        Margin = new Thickness(70, 0, 0, 0),
        VerticalAlignment = VerticalAlignment.Top,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        BorderBrush = System.Windows.Media.Brushes.Transparent,
        IsReadOnly = true,
        Focusable = false
      };

      var busyIndicator = new MetroBusyIndicatorPresentation
      {
        IndicatorBrush = brush,
        Background = Brushes.Transparent,
        Height = 2,
        VerticalAlignment = VerticalAlignment.Top
      };

      // The progress UI is attached only when the diagram control's parent is a Grid.
      var container = architectureGraphDescriptor.YFilesControl.Parent as System.Windows.Controls.Grid;
      if (container != null)
      {
        // Removes indicators and text boxes left by an earlier run so repeated calls do not stack
        // them.
        CleanContainer(container);

        var containerChildren = (IAddChild) container;
        containerChildren.AddChild(busyIndicator);
        busyIndicator.IsBusy = true;

        containerChildren.AddChild(processingProjectLabel);
      }

      // Subscriptions are made before the calculation is started at the end of this method, so
      // events raised while it runs reach these handlers.
      couplingHelper.ProjectCalculationFinished.Advise(architectureGraphDescriptor.DescriptorLifetime,
        couplingData => UpdateReferences(architectureGraphDescriptor, couplingData));

      couplingHelper.ProjectIsBeingAnalyzed.Advise(architectureGraphDescriptor.DescriptorLifetime,
        project => HighlightProject(project, processingProjectLabel));

      couplingHelper.Interrupted.Advise(architectureGraphDescriptor.DescriptorLifetime,
        project => Interrupted(busyIndicator, container, processingProjectLabel));

      couplingHelper.Done.Advise(architectureGraphDescriptor.DescriptorLifetime,
        project => Finish(busyIndicator, container, processingProjectLabel, architectureGraphDescriptor));

      couplingHelper.CalculateCoupling(architectureGraphDescriptor.ProjectsToRescan);
    }

    /// <summary>
    /// Matches are collected first and removed afterwards, because removing from Children while
    /// enumerating it would break the enumeration; any TextBox child is removed, not only labels
    /// added here.
    /// </summary>
    private void CleanContainer(System.Windows.Controls.Grid container)
    {
      var localQueue = new LocalList<UIElement>();

      foreach (var child in container.Children)
      {
        if ((child is MetroBusyIndicatorPresentation) || (child is System.Windows.Controls.TextBox))
        {
          var uiElement = child as UIElement;
          localQueue.Add(uiElement);
        }
      }

      foreach (var item in localQueue.ResultingList())
      {
        container.Children.Remove(item);
      }
    }

    private void Interrupted(MetroBusyIndicatorPresentation busyIndicator, System.Windows.Controls.Grid container, System.Windows.Controls.TextBox processingProjectLabel)
    {
      container.Children.Remove(busyIndicator);
      container.Children.Remove(processingProjectLabel);
    }

    private void Finish(MetroBusyIndicatorPresentation busyIndicator, 
      System.Windows.Controls.Grid container, 
      System.Windows.Controls.TextBox processingProjectLabel, 
      ArchitectureGraphDescriptor descriptor)
    {
      container.Children.Remove(busyIndicator);
      container.Children.Remove(processingProjectLabel);

      // Full style refresh once all projects are done, on top of the per-edge refreshes made in
      // UpdateReferences.
      descriptor.ArchitectureYFilesWrapper.RefreshStyles();
    }

    private void HighlightProject(IProject project, System.Windows.Controls.TextBox processingProjectLabel)
    {
      processingProjectLabel.Text = $"Processing project {project.Name}...";
    }

    /// <summary>
    /// Marks the owner project as rescanned, then looks up its node in the persistent graph; a
    /// project with no project node gets no edge updates.
    /// </summary>
    protected virtual void UpdateReferences(ArchitectureGraphDescriptor descriptor, ProjectReferencesCoupling couplingData)
    {
      descriptor.ProjectRescanned(couplingData.Owner);

      var persistentGraph = descriptor.ViewGraph.PersistentOwner;

      var projectNode = persistentGraph.TryGetGraphElement(couplingData.Owner) as IArchitectureProjectNode;

      if (projectNode == null) return;

      // Edge updates go through ExecuteOrQueueEx bound to the solution lifetime and run under a
      // read lock.
      Shell.Instance.Locks.ExecuteOrQueueEx(mySolution.GetLifetime(), "UpdateGraphStyles",
        () =>
        {
          using (ReadLockCookie.Create())
          {
            var edgesToRefresh = new List<IDiagramGraphElement>();
            // Each outgoing edge that is a module-to-module reference resolving to a valid
            // project-to-project reference takes its target's count from ReferencesWeight: for
            // example, 7 references from A to B give edge A→B weight 7. Only these edges are
            // restyled.
            foreach (var edge in projectNode.Outcoming)
            {
              var architectureNode = edge as IArchitectureModuleToModuleReference;
              if (architectureNode == null) continue;

              var module = architectureNode.GetProjectModelElement(mySolution) as IProjectToProjectReference;

              if (module == null || !module.IsValid()) continue;

              var project = module.ResolveResult() as IProject;

              if (project == null) continue;

              var count = couplingData.ReferencesWeight[project];

              architectureNode.Weight = count;

              edgesToRefresh.Add(architectureNode);
            }

            descriptor.ArchitectureYFilesWrapper.RefreshStyles(edgesToRefresh);
          }
        });
    }

  }
}
