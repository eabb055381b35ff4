using JetBrains.Application.DataContext;
using JetBrains.Util;

namespace JetBrains.DotTrace.DataStructures.CallTree
{
  /// <summary>
  /// The keys under which a call-tree view puts its selection into the data context.
  /// </summary>
  public static partial class CallTreeDataConstants
  {
    /// <summary>
    /// The selected function; absent when nothing is selected.
    /// </summary>
    public static readonly DataConstant<StructWrapper<FunctionUIDm>> SelectedFuid = new DataConstant<StructWrapper<FunctionUIDm>>("CallTree.SelectedFuid");
  }
}
