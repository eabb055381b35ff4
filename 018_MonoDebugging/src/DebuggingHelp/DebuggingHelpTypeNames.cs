namespace Mono.Debugging.DebuggingHelp
{
  /// <summary>The full names of the helper assembly's types, as the debuggee knows them once it is loaded.</summary>
  public static class DebuggingHelpTypeNames
  {
    public const string TargetDebuggingHelperType = "Mono.Debugging.DebuggingHelp.TargetDebuggingHelper";
    public const string LambdaHelper = "Mono.Debugging.DebuggingHelp.LambdaHelper";
  }
}
