/*
 * Builds the thresholds tab as a grid with one spinner per issue type, showing each threshold in
 * megabytes. Each spinner is bound both ways to the threshold settings. Stored thresholds flow
 * into a property, and user edits on that property are written back as bytes. The finished grid is
 * assigned to the model's ThresholdsTab.
 */
using System;
using System.Linq;
using JetBrains.DataFlow;
using JetBrains.IDE.UI.Extensions;
using JetBrains.Lifetimes;
using JetBrains.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.SolutionComponents;

namespace JetBrains.DORSANEX.Ide.Rider.Presentation
{
  public class ThresholdsToolWindow
  {
    public ThresholdsToolWindow(Lifetime lifetime, DorsanexModel dorsanexModel, ThresholdSettings settings)
    {
      var headerElement = BeControls.GetHeader("Threshold values by issue type");
      var spanGrid = BeControls.GetSpanGrid("auto,auto,*");
      spanGrid.AddColumnElementToNewRow(headerElement);

      foreach (var issueType in Enum.GetValues(typeof(IssueType)).Cast<IssueType>())
      {
        // Each issue type gets its own property and its own captured providedMB, so an edit on one
        // spinner never writes another type's setting.
        var property = new Property<int>(lifetime, "Threshold_" + issueType);
        int? providedMB = null;
        settings.Sink.Provider
          .TransformSafe(thresholds =>
          {
            // Stored bytes are rounded up to whole megabytes for display, and that same megabyte
            // value is kept for the check in the change handler.
            providedMB = ThresholdSettings.BytesToMBCeiling(thresholds[issueType]);
            return providedMB.Value;
          }, 0)
          .FlowIntoProperty(lifetime, property);
        property.Change.Advise_HasNew(lifetime, args =>
        {
          // A value that came from the provider is already stored; keep its exact byte count.
          if (args.New == providedMB)
            return;
          settings.SetThreshold(issueType, ThresholdSettings.MBToBytes(args.New));
        });

        // The spinner accepts 0 up to int.MaxValue megabytes, and its label is the presented issue
        // type with " (MB)" appended.
        var spinner = property.GetBeSpinner(lifetime, 0, int.MaxValue).WithDescription(PresentIssueType(issueType), lifetime, GridOrientation.Horizontal);
        
        spanGrid.AddColumnElementsToNewRow(BeSizingType.Fill, true, (spinner, 2));
      }

      // The tab is published only after every issue type has its row, with a top margin of 5.
      dorsanexModel.ThresholdsTab.Value = spanGrid.WithMargin(BeMargins.Create((BeMarginType.Top, 5)));
    }

    private static string PresentIssueType(IssueType issueType)
    {
      return issueType.Present() + " (MB)";
    }
  }
}
