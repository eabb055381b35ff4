namespace JetBrains.dotCover.Shared.LightContainer
{
  /// <summary>
  /// Hands out the components of one scope (a workspace, a snapshot) by type.
  /// </summary>
  public interface ILightContainer
  {
    /// <summary>
    /// Throws when the container has no component of the type.
    /// </summary>
    T GetComponent<T>();
  }
}
