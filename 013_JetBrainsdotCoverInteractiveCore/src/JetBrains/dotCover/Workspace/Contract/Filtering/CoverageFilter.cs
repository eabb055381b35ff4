namespace JetBrains.dotCover.Workspace.Contract.Filtering
{
  /// <summary>
  /// Selects the functions whose module, class, function and process names match the masks ('*' matches any run of
  /// characters). The default filter matches everything.
  /// </summary>
  public class CoverageFilter
  {
    public CoverageFilter() : this("*", "*", "*", "*")
    {
    }

    public CoverageFilter(string moduleMask, string classMask, string functionMask, string processMask, bool isEnabled = true)
    {
      ModuleMask = moduleMask;
      ClassMask = classMask;
      FunctionMask = functionMask;
      ProcessMask = processMask;
      IsEnabled = isEnabled;
    }

    public string ModuleMask { get; }
    public string ClassMask { get; }
    public string FunctionMask { get; }
    public string ProcessMask { get; }
    public bool IsEnabled { get; }

    public override string ToString() =>
      $"{ModuleMask};{ClassMask};{FunctionMask};{ProcessMask}" + (IsEnabled ? "" : " (disabled)");
  }
}
