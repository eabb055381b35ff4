/*
 * Declares the typed keys under which issue details are placed in a JetBrains data context, so
 * actions such as HideSmallerAction and NavigateToMethodAction can read them back with GetData.
 * Each key pairs a value type with a display string. The long and enum values are wrapped in
 * Boxed, and readers test them for null before use.
 */
using System;
using DORSANEX.Plugin.Dal.Storage.Impl;
using DORSANEX.Plugin.Model;
using JetBrains.Application.DataContext;
using JetBrains.Util.dataStructures;

namespace DORSANEX.Plugin.Actions
{
  public static class DorsanexDataConstants
  {
    public static readonly DataConstant<StackTrace> StackTrace =
      new ("DORSANEX CallStack");

    public static readonly DataConstant<string> AllocatedTypeFqn =
      new ("DORSANEX Allocated Type FQN");

    public static readonly DataConstant<string> AllocatedTypeName =
      new ("DORSANEX Allocated Type Name");

    public static readonly DataConstant<string> Payload =
      new ("DORSANEX Payload");

    /// <summary>
    /// Byte count of the issue, shown by AppendIssueSummary and used as the new threshold by
    /// HideSmallerAction.
    /// </summary>
    public static readonly DataConstant<Boxed<long>> TotalAmount =
      new ("DORSANEX TotalAmount");

    public static readonly DataConstant<MethodNameParts> MethodNameParts =
      new ("DORSANEX Method Name Parts");

    public static readonly DataConstant<string> PresentableIssueType =
      new ("DORSANEX Presentable Issue Type");

    public static readonly DataConstant<Boxed<IssueType>> IssueType =
      new ("DORSANEX Issue Type");

    public static readonly DataConstant<ModifiedRangeStorage> ModifiedRangeStorage =
      new ("DORSANEX Modified Range Storage");

    public static readonly DataConstant<Action> RequestFocusInSearch =
      new ("DORSANEX Request focus in search");
  }
}
