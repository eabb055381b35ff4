using JetBrains.DotTrace.DataStructures.CallTree;

namespace JetBrains.DotTrace.DataStructures.Navigation
{
  /// <summary>
  /// A snapshot's navigation from a function of its call tree to the function's code in the IDE.
  /// </summary>
  public interface INavigateToCode
  {
    bool CanNavigate(FunctionUIDm function);

    void Navigate(FunctionUIDm function);
  }
}
