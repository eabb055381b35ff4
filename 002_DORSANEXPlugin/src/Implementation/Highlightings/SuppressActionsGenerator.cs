/*
 * Builds the suppress actions offered in the bulb menu for a sequence point. All of them sit in a
 * "Suppress DORSANEX issues" submenu under the DORSANEX root anchor. The list holds actions for
 * the largest individual issues, then one action per distinct issue type, and finally one action
 * for the whole memory-allocation group.
 */
using System.Collections.Generic;
using System.Linq;
using DORSANEX.Plugin.Implementation.Util;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.PsiComponents;
using DORSANEX.Plugin.Presentation;
using JetBrains.Annotations;
using JetBrains.Application.UI.Controls.BulbMenu.Anchors;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Bulbs;
using JetBrains.ReSharper.Feature.Services.Intentions;
using JetBrains.Common.Util;

namespace DORSANEX.Plugin.Implementation.Highlightings
{
  public class SuppressActionsGenerator
  {
    private readonly SequencePointAggregator mySequencePointAggregator;


    public SuppressActionsGenerator(SequencePointAggregator sequencePointAggregator)
    {
      mySequencePointAggregator = sequencePointAggregator;
    }

    public IEnumerable<IntentionAction> Generate(SequencePointInfo sequencePoint)
    {
      var issues = mySequencePointAggregator.SequencePointToIssues.GetValueSafe(sequencePoint.SequencePoint);
      // With no recorded issues nothing is offered, not even the group-level action.
      if (issues == null)
        return Enumerable.Empty<IntentionAction>();
      var parentSubmenu = new SubmenuAnchor(DorsanexQuickFixAnchors.RootAnchor, "Suppress DORSANEX issues");
      var result        = new List<IntentionAction>();
      // Takes at most the five largest issues by TotalAmount. With 7 issues, the two smallest get
      // no individual action but are still covered by the type and group actions.
      foreach (var issue in issues.OrderByDescending(i => i.Occurrence.TotalAmount)
                                  .Take(5))
      {
        var issueInspection = Inspections.GetInspection(issue.Type);
        var issueAmount     = SizeConverter.ConvertToMB(issue.Occurrence.TotalAmount);
        var allocatedType   = IssueTypeNameConverter.Convert(issue.Occurrence.AllocatedTypeName);
        var name            = $"Suppress issue: {issueAmount} of {allocatedType} in {issue.Type.Present()}";
        // The message id narrows the suppression to one allocated type; closure issues get null
        // and are suppressed by inspection key alone.
        result.Add(
          new DisableWithAttributeAction(name, issueInspection.Key, issueInspection.Description, sequencePoint,
                                         GenerateMessageId(issue))
            .ToQuickFixIntention(parentSubmenu));
      }
      // Distinct keeps one action per type, so issues of types TopSoh, TopSoh and Loh yield two
      // actions.
      foreach (var inspectionType in
        issues.Select(i => i.Type)
              .Distinct())
      {
        var inspection = Inspections.GetInspection(inspectionType);
        var actionName = $"Suppress '{inspectionType.Present()}' issues";
        result.Add(new DisableWithAttributeAction(actionName, inspection.Key, inspection.Description, sequencePoint)
          .ToQuickFixIntention(parentSubmenu));
      }
      // The group node is found by key DORSANEX0001 in the inspection tree.
      var inspectionsNode = Inspections.MemoryInspectionsNode();
      result.Add(
        new DisableWithAttributeAction("Suppress all memory allocation issues",
                                       inspectionsNode.Key, inspectionsNode.Description, sequencePoint)
          .ToQuickFixIntention(parentSubmenu));
      return result;
    }

    [CanBeNull]
    private static string GenerateMessageId(Issue issue)
    {
      // TopSoh and Loh are identified by allocated type name, Closure has no id, and any other
      // type throws.
      switch (issue.Type)
      {
        case IssueType.TopSoh:
        case IssueType.Loh:
          return $"type: {issue.Occurrence.AllocatedTypeName}";
        case IssueType.Closure:
          return null;
        default:
          throw new System.ArgumentOutOfRangeException();
      }
    }
  }
}
