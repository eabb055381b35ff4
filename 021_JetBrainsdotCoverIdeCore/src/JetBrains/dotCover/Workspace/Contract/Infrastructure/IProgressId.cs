namespace JetBrains.dotCover.Workspace.Contract.Infrastructure
{
  /// <summary>
  /// Names the progress through which the workspace reports a long operation.
  /// </summary>
  public interface IProgressId
  {
    string Id { get; }
  }

  /// <summary>
  /// No progress is reported.
  /// </summary>
  public sealed class NullProgressId : IProgressId
  {
    public static readonly NullProgressId Instance = new NullProgressId();

    public string Id => "";
  }
}
