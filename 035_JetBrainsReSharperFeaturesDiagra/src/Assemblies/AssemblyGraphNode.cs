/*
 * Assembly graph node whose display name is built once from the assembly name and version, with an
 * extra marker line for unresolved references.
 */
using JetBrains.Application.UI.Diagramming;
using JetBrains.Metadata.Utils;
using JetBrains.ReSharper.Feature.Services.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Assemblies
{
  internal class AssemblyGraphNode : DiagramGraphNode
    {
      #region Data

      private readonly string myAssemblyName;

      #endregion

      #region Methods

      #endregion

      #region Instance

      public AssemblyGraphNode(AssemblyNameInfo assemblyNameInfo, bool unresolved)
      {
        // Produces the name, a newline and the presented version. Unresolved nodes then get
        // another newline and "(unresolved)", giving two or three lines.
        myAssemblyName = string.Format("{0}{1}{2}{3}", assemblyNameInfo.Name, System.Environment.NewLine,
          AssemblyVersionUtil.PresentVersion(assemblyNameInfo),
          unresolved ? System.Environment.NewLine + "(unresolved)": ""
          );
      }

      #endregion

      #region DiagramGraphNode

      public override string Name
      {
        get
        {
          return myAssemblyName;
        }
      }

      #endregion
    }
}
