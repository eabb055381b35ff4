/*
 * Drives the Dorsanex status bar indicator through the model's StatusBarState property. While the
 * constructing lifetime is alive, the indicator shows the off icon with a ready tooltip. When that
 * lifetime ends, it shows the same icon with a disabled tooltip. UpdateIndicator replaces the
 * state with icons and a tooltip chosen from the processing state and issue count. Every icon is
 * first transformed through the icon host.
 */
using System;
using DORSANEX.Plugin.Interfaces;
using DORSANEX.Plugin.Interfaces.Services;
using JetBrains.Application.changes;
using JetBrains.Annotations;
using JetBrains.Application.Components;
using JetBrains.Application.Settings;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DataFlow;
using JetBrains.DocumentManagers;
using JetBrains.DORSANEX.Ide.Rider.Presentation;
using JetBrains.IDE.UI;
using JetBrains.Lifetimes;
using JetBrains.ProjectModel;
using JetBrains.Rider.Model;
using JetBrains.UI.Icons;
using JetBrains.Util;

namespace JetBrains.DORSANEX.Ide.Rider.IdeEvents
{
  public class DorsanexHost
  {
    private readonly DorsanexModel myModel;
    private readonly IconHostBase myIconHost;

    public DorsanexHost(Lifetime lifetime, DorsanexModel model, IconHostBase iconHost)
    {
      myModel = model;
      myIconHost = iconHost;
      // Bracket runs the first action now and the second when the lifetime terminates, so the
      // indicator falls back to the disabled text once the scope goes away.
      lifetime.Bracket(() =>
      {
        var icons = GetDisabledIcon().ToList(icon => myIconHost.Transform(icon));
        myModel.StatusBarState.Value = new StatusBarState(icons, "Dynamic program analysis is ready", 0);
      }, () =>
      {
        var icons = GetDisabledIcon().ToList(icon => myIconHost.Transform(icon));
        myModel.StatusBarState.Value = new StatusBarState(icons, "Dynamic program analysis is disabled", 0);
      });
    }

    /// <summary>
    /// Example: Ready with 3 issues gives the failure icon, the tooltip "Dynamic program analysis:
    /// 3 issues found" and a count of 3. Any state other than Processing or Ready throws in icon
    /// selection before the tooltip is built.
    /// </summary>
    public void UpdateIndicator(ProcessingState state, int issuesCount, double progress)
    {
      var icons = GetCurrentIcon(state, progress, issuesCount > 0).ToList(icon => myIconHost.Transform(icon));
      var tooltip = GetTooltip(state, issuesCount);

      myModel.StatusBarState.Value = new StatusBarState(icons, tooltip, issuesCount);
    }

    /// <summary>
    /// Only Processing and Ready are handled; any other state throws.
    /// </summary>
    private static string GetTooltip(ProcessingState state, int issuesCount)
    {
      switch (state)
      {
        case ProcessingState.Processing:
        {
          // While processing, a count of 2 reads "2 issues found" and a count of 0 shows the
          // in-progress text. In Ready, even 0 is reported as "0 issues found".
          return issuesCount > 0 ? IssuesFound(issuesCount) : InProgress();
        }
        case ProcessingState.Ready:
        {
          return IssuesFound(issuesCount);
        }
        default:
          throw new ArgumentOutOfRangeException(nameof(state), state, null);
      }

      string IssuesFound(int count) => $"Dynamic program analysis: {count} issues found";
    
      string InProgress() => "Dynamic program analysis is in progress";
    }

    private static IconId[] GetCurrentIcon(ProcessingState state, double fProgressFraction, bool hasIssues)
    {
      switch (state)
      {
        case ProcessingState.Processing:
        {
          // Processing returns the whole progress frame array, so the indicator gets several
          // icons, while Ready returns exactly one.
          return DorsanexIndicatorRoundImages.ourProgressAnimationImages;
        }
        case ProcessingState.Ready:
        {
          return new[] {hasIssues ? DorsanexIndicatorRoundImages.ourFinsihedErrorsImage : DorsanexIndicatorRoundImages.ourFinsihedNoErrorsImage};
        }
        default:
          throw new ArgumentException("Unsupported state", nameof(state));
      }
    }

    private static IconId[] GetDisabledIcon()
    {
      return new[] { DorsanexIndicatorRoundImages.ourOffImage };
    }
  }
}
