using JetBrains.Application.DataContext;

namespace JetBrains.DotTrace.DataStructures.CallTree.Actions
{
  /// <summary>
  /// What a call-tree view does on a double-click or Enter on a function.
  /// </summary>
  public interface IDoubleClickAndEnterLogic
  {
    bool ShowActionInMenu { get; }

    string GetActionText(CurrentSelection selection);

    bool Available(CurrentSelection selection, ICallTreeCommandsExecutor commandExecutor, bool relativeToSelection);

    void Execute(IDataContext context);
  }

  /// <summary>
  /// The selection of a call-tree view.
  /// </summary>
  public class CurrentSelection
  {
    public CurrentSelection(FunctionUIDm? selectedUid)
    {
      SelectedUid = selectedUid;
    }

    /// <summary>
    /// Null when no function is selected.
    /// </summary>
    public FunctionUIDm? SelectedUid { get; }
  }

  /// <summary>
  /// Runs the commands of a call-tree view on its selection.
  /// </summary>
  public interface ICallTreeCommandsExecutor
  {
  }
}
