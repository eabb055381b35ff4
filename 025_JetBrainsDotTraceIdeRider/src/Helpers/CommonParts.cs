/*
 * Builds pieces of the Rider UI model shared by dotTrace views. These are a table header whose
 * text tracks the root method and whether backtraces are shown, rich text for filter
 * presentations, an indefinite progress spinner on a tree grid, and plain rich text from a string.
 * The header and the spinner stay live through subscriptions tied to the lifetime passed in.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application.UI.RdControls.PropertiesGrid;
using JetBrains.Application.UI.RdControls.UIAutomation;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DotTrace.DataStructures.Filters;
using JetBrains.DotTrace.Features.Filtration;
using JetBrains.IDE.UI.Extensions;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.UI.PropertyGrid.RdControls.BoundControl;
using JetBrains.UI.RichText;

namespace JetBrains.DotTrace.Ide.Rider.Helpers
{
  static class CommonParts
  {
    public static BeBorder TableHeader(Lifetime lifetime, IDataProvider<string> rootMethodName,
      IDataProvider<bool> rootStackIsBacktrace, string defaultHeader)
    {
      var tableHeaderText = BeControls.GetRichText();

      // The callback rebuilds the whole header from both values. For example, with default "Call
      // Tree" and method Foo, isBacktrace false gives "Call Tree under 'Foo'" and true gives
      // "Backtraces for 'Foo'".
      rootMethodName.Combine(rootStackIsBacktrace).Subscribe(lifetime, (methodName, isBacktrace) =>
      {
        var headerPart = isBacktrace ? "Backtraces" : defaultHeader;
        var forUnder = isBacktrace ? "for" : "under";

        var richText = new RichTextModel(new List<RichStringModel>());
        richText.Parts.AppendPlainText(headerPart);
        // A null method name leaves only the header part, such as "Backtraces".
        if (methodName != null)
          richText.Parts.AppendPlainText(" " + forUnder + " '" + methodName + "'");
        tableHeaderText.Text.Value = richText;
      });

      // The header text sits in a border drawn only along its bottom, with a bottom margin of 1.
      return new BeBorder(BeShowBorders.Bottom)
      {
        Content =
        {
          Value = tableHeaderText.WithMargin(
            BeMargins.Create(
              (BeMarginType.Bottom, 1)))
        }
      };
    }

    [NotNull]
    public static RichText ToRichText([NotNull] this FilterPresentationModel model)
    {
      switch (model.PresentationType)
      {
        case PresentationModelType.String:
          return new RichText(model.Text);
        case PresentationModelType.Enum:
          // Enum filters carry thread presentation flags. The text is the id, two spaces, then a
          // short thread name that is bold only when the flags equal FirstStubAndInfo.
          var flags = (DotTrace.DataStructures.Other.ThreadPresentation) model.Flags;
          var text = EnumFilterModelBuilder.ThreadShortName(model.Text, flags, model.BFlag);
          return new RichText()
            .Append(model.Id.ToString()).Append("  ")
            .Append(text, UI.RichText.TextStyle.Create().Bold(flags == DotTrace.DataStructures.Other.ThreadPresentation.FirstStubAndInfo));
        default:
          // Any presentation type other than String or Enum throws.
          throw new System.ArgumentOutOfRangeException();
      }
    }

    [NotNull]
    public static BeTreeGrid WithIndefiniteProgress([NotNull] this BeTreeGrid tree, [NotNull] Lifetime lifetime, [CanBeNull] IDataProvider<bool> inProgress)
    {
      // Without a progress source the grid gets no progress indicator and is returned as it is.
      if (inProgress == null)
        return tree;

      var progressModel = BeControls.GetIndefiniteProgress();
      tree.Progress.Value = progressModel;
      // The spinner's InProgress follows inProgress for the given lifetime.
      inProgress.BindToRd(lifetime, progressModel.InProgress);
      return tree;
    }

    [NotNull]
    public static RichTextModel ToModelRichText([NotNull] this string text)
    {
      // Produces a single regular, default-effect part with no foreground set, the same shape
      // AppendPlainText builds with its defaults.
      return BeCreationExtensions.ToModelRichText(new RichStringModel(text, null, null, null, EffectStyle.Default, FontStyle.Regular));
    }
  }
}
