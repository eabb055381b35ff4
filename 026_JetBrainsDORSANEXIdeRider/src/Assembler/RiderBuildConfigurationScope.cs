/*
 * Sets up the Rider part of a per-build-configuration scope on top of the shared base scope. The
 * constructor registers the issues tool window and the indicator updater to be built as their own
 * types and builds them at once, then builds the highlighting service, so all three exist as soon
 * as the scope does.
 */
using Armature;
using Armature.Core;
using DORSANEX.Plugin.Assembler;
using DORSANEX.Plugin.Implementation;
using DORSANEX.Plugin.Interfaces.Containers;
using DORSANEX.Plugin.Interfaces.IdeEvents;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.DORSANEX.Ide.Rider.IdeEvents;
using JetBrains.DORSANEX.Ide.Rider.Presentation;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Application.changes;
using JetBrains.Application.Settings;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DataFlow;
using JetBrains.DocumentManagers;
using JetBrains.IDE.StackTrace;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.ProjectModel;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.UI.Icons;

namespace JetBrains.DORSANEX.Ide.Rider.Assembler
{
  public class RiderBuildConfigurationScope : BuildConfigurationScope
  {
    public RiderBuildConfigurationScope(Lifetime lifetime, [NotNull] Builder parentBuilder, BuildConfigurationInfo buildConfigurationInfo)
      : base(lifetime, parentBuilder, buildConfigurationInfo)
    {
      // Treat with AsIs only adds the construction rule; the Build call that follows is what
      // creates the instance now.
      Builder.Treat<IssuesToolWindow>().AsIs();
      Builder.Build<IssuesToolWindow>();

      Builder.Treat<IndicatorUpdater>().AsIs();
      Builder.Build<IndicatorUpdater>();
      
      // The highlighting service has no Treat rule here, so its construction relies on rules
      // already held by this builder or its parent.
      Builder.Build<HighlightingService>();
    }
  }
}
