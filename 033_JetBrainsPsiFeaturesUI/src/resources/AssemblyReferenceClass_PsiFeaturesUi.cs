/*
 * Declares an empty subclass of the component-model assembly reference class, and suppresses the
 * inconsistent-naming inspection for its underscored name.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Application;
using JetBrains.Application.Logging;
using JetBrains.Application.Resources.Shell;
using JetBrains.Components;
using JetBrains.ReSharper.Resources.Shell;

namespace JetBrains.Psi.Features.UI.resources
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  public class AssemblyReferenceClass_PsiFeaturesUi : AssemblyReferenceClass_ComponentModel
  {

  }
}
