/*
 * Registers this assembly with the component model through an empty marker class named in the
 * assembly attribute.
 */
using JetBrains.Application;
[assembly: AssemblyReferenceClass(typeof(JetBrains.Psi.Features.UIInteractive.Core.resources.AssemblyReferenceClass_PsiFeaturesCoreUi))]

namespace JetBrains.Psi.Features.UIInteractive.Core.resources
{
  public class AssemblyReferenceClass_PsiFeaturesCoreUi : AssemblyReferenceClass_ComponentModel
  {
  }
}
