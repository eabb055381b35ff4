/*
 * Builds the Rider-level Dorsanex scope on the shared base scope. The constructor first makes
 * platform components from the solution container resolvable through the builder. It then binds
 * the Dorsanex model to the current solution's instance and creates the host and the thresholds
 * tool window as singletons. Each new build configuration gets a RiderBuildConfigurationScope that
 * takes this builder as its parent, along with the next build-configuration lifetime.
 */
using Armature;
using Armature.Core;
using DORSANEX.Plugin.Assembler;
using DORSANEX.Plugin.Interfaces.IdeEvents;
using JetBrains.Application.Components;
using JetBrains.Annotations;
using JetBrains.Application.Settings;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.ActionsRevised.Loader;
using JetBrains.Common.Ide.Core.DocumentsMarkup;
using JetBrains.DocumentManagers;
using JetBrains.DORSANEX.Ide.Rider.Presentation;
using JetBrains.IDE.StackTrace;
using DORSANEX.Plugin.Interfaces.Services;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using DORSANEX.Plugin.SolutionComponents;
using JetBrains.DORSANEX.Ide.Rider.IdeEvents;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.ProjectModel;
using JetBrains.TextControl;
using JetBrains.TextControl.DocumentMarkup;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Host.Features;
using JetBrains.Rider.Model;
using JetBrains.Lifetimes;
using JetBrains.ReSharper.Psi;

namespace JetBrains.DORSANEX.Ide.Rider.Assembler
{
  public class RiderDorsanexScope : DorsanexScope
  {
    public RiderDorsanexScope(Lifetime lifetime, [NotNull] IBuildMonitor buildMonitor, IComponentContainer solutionComponentContainer) : base(lifetime, buildMonitor, solutionComponentContainer.GetComponent<IShellLocks>())
    {
      // Injection runs first because DorsanexHost and ThresholdsToolWindow need IconHostBase,
      // ThresholdSettings and the model while they are being built.
      InjectComponents(solutionComponentContainer);

      // Binding to an existing instance means everything built from this builder gets the one
      // model the frontend talks to, not a newly built one.
      Builder.Treat<DorsanexModel>().AsInstance(solutionComponentContainer.GetComponent<SolutionModel>().GetCurrentSolution().GetDorsanexModel());
      // Only one host is kept, so a single object drives the status bar. Building it now sets the
      // ready state in the status bar for this scope's lifetime.
      Builder.Treat<DorsanexHost>().AsIs().AsSingleton();
      Builder.Build<DorsanexHost>();
      
      Builder.Treat<ThresholdsToolWindow>().AsIs().AsSingleton();
      Builder.Build<ThresholdsToolWindow>();
    }
    
    /// <summary>
    /// Each call takes the listed type from the solution container and makes it resolvable through
    /// the builder. The builds in the constructor and in child scopes rely on these entries, so a
    /// dependency the builder cannot construct itself has to be added here.
    /// </summary>
    private void InjectComponents(IComponentContainer container)
    {
      Builder.InjectFromContainer<ActionGroupHost>(container);

      Builder.InjectFromContainer<IActionDefs>(container);
      Builder.InjectFromContainer<BeControlsDataRuleProvider>(container);
      Builder.InjectFromContainer<IconHostBase>(container);
      
      Builder.InjectFromContainer<ISolution>(container);

      #region FillGrid

      Builder.InjectFromContainer<DocumentManager>(container);
      Builder.InjectFromContainer<IDocumentMarkupManager>(container);
      Builder.InjectFromContainer<ITextControlManager>(container);
      
      Builder.InjectFromContainer<StackTracePathResolverCache>(container);


      #endregion

      Builder.InjectFromContainer<ISettingsStore>(container);
      Builder.InjectFromContainer<IDocumentChecksumsCache>(container);
      Builder.InjectFromContainer<ThresholdSettings>(container);

      Builder.InjectFromContainer<AsyncCommitService>(container);
    }
    
    protected override IBuildConfigurationScope CreateBuildConfigurationScope([NotNull] BuildConfigurationInfo buildConfigurationInfo)
    {
      // Passing this Builder as the parent lets the child scope resolve everything registered in
      // this scope.
      return new RiderBuildConfigurationScope(NextBuildConfigurationLifetime(), Builder, buildConfigurationInfo).ForceBuild();
    }
  }
}
