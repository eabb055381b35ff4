namespace JetBrains.dotCover.Workspace.Contract.Filtering
{
  /// <summary>
  /// Code marked with an attribute whose class matches the mask is left out of coverage. The fields are those of the
  /// wire form RdAttributeFilter.
  /// </summary>
  public class AttributeFilter
  {
    public AttributeFilter(string classMask, bool isEnabled = true)
    {
      ClassMask = classMask;
      IsEnabled = isEnabled;
    }

    public string ClassMask { get; }
    public bool IsEnabled { get; }

    public override string ToString() => ClassMask + (IsEnabled ? "" : " (disabled)");
  }
}
