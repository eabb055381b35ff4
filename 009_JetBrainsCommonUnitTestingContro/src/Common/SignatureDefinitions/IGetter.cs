namespace JetBrains.Common.SignatureDefinitions
{
  /// <summary>
  /// A value made when it is first read.
  /// </summary>
  public interface IGetter<out T>
  {
    T Get();
  }
}
