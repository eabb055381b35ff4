using JetBrains.Application.DataContext;

namespace JetBrains.DotTrace.Ide.Core.Common.Navigation.ToSnapshot
{
  /// <summary>
  /// Finds what the data context points at (a method in code) in the opened performance snapshot.
  /// </summary>
  public interface ISnapshotContextSearch
  {
    void Execute(IDataContext dataContext);
  }
}
