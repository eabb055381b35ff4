/*
 * Turns MSBuild build events into one-line text for logs and diagnostics. GetPresentableString
 * dispatches on the event's runtime type to a private overload for each kind. Each overload writes
 * "Key=value" pairs separated by "; ", beginning with the type and the sender name. A null event
 * gives a fixed marker, and a kind with no overload of its own gives its full type name.
 */
using Microsoft.Build.Framework;
using System;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
  internal static class BuildEventArgsToStringConverter
  {
    /// <summary>
    /// This is the only public entry; the overloads below are private and are reached only through
    /// the chain in this method.
    /// </summary>
    public static string GetPresentableString(BuildEventArgs e)
    {
      if (e == null)
        return "NULL EVENT";

      // Each lambda's declared parameter type selects the matching overload at compile time. If
      // the chain produces null, the full type name is used instead, so events such as custom ones
      // still yield a string.
      var res = e
        .Switch((BuildFinishedEventArgs x) => GetPresentableString(x))
        .Switch((BuildStartedEventArgs x) => GetPresentableString(x))
        .Switch((BuildErrorEventArgs x) => GetPresentableString(x))
        .Switch((ProjectFinishedEventArgs x) => GetPresentableString(x))
        .Switch((ProjectStartedEventArgs x) => GetPresentableString(x))
        .Switch((BuildWarningEventArgs x) => GetPresentableString(x))
        .Switch((BuildMessageEventArgs x) => GetPresentableString(x))
        .Switch((TargetStartedEventArgs x) => GetPresentableString(x))
        .Switch((TargetFinishedEventArgs x) => GetPresentableString(x))
        .Switch((TaskStartedEventArgs x) => GetPresentableString(x))
        .Switch((TaskFinishedEventArgs x) => GetPresentableString(x)) ?? e.GetType().FullName;

      return res.ToString();
    }

    private static string GetPresentableString(BuildFinishedEventArgs e)
    {
      // A finished build reports whether it succeeded, alongside its message.
      var message = string.Format("Type={0}; SenderName={1}; Succeeded={2}; Message={3}",
        e.GetType(), e.SenderName, e.Succeeded, e.Message);

      return message;
    }

    private static string GetPresentableString(BuildStartedEventArgs e)
    {
      var message = string.Format("Type={0}; SenderName={1}; Message={2}",
        e.GetType(), e.SenderName, e.Message);

      return message;
    }

    private static string GetPresentableString(BuildErrorEventArgs e)
    {
      var message = string.Format(
        "Type={0}; SenderName={1}; Message={2}; ProjectFile={3}; File={4}; Subcategory={5}; LineNumber={6}; EndLineNumber={7}; ColumnNumber={8}; EndColumnNumber={9}; Code={10}",
        e.GetType(), e.SenderName, e.Message, e.ProjectFile, e.File, e.Subcategory, e.LineNumber, e.EndLineNumber,
        e.ColumnNumber, e.EndColumnNumber, e.Code);

      return message;
    }

    private static string GetPresentableString(ProjectFinishedEventArgs e)
    {
      var message =
        string.Format("Type={0}; SenderName={1}; Succeeded={2}; Message={3}; ProjectFile={4}",
          e.GetType(), e.SenderName, e.Succeeded, e.Message, e.ProjectFile);

      return message;
    }

    private static string GetPresentableString(ProjectStartedEventArgs e)
    {
      // Both ids are project instance ids taken from build event contexts. Under the ContextId and
      // ParentContextId labels, they let a reader match a project start to the project that
      // started it.
      int projectInstanceId = e.BuildEventContext.ProjectInstanceId;
      int parentProjectInstanceId = e.ParentProjectBuildEventContext.ProjectInstanceId;
      var message =
        string.Format("Type={0}; SenderName={1}; Message={2}; ProjectFile={3}; ContextId={4}; ParentContextId={5}",
          e.GetType(), e.SenderName, e.Message, e.ProjectFile, projectInstanceId, parentProjectInstanceId);

      return message;
    }

    private static string GetPresentableString(BuildWarningEventArgs e)
    {
      // Uses the same fields as the error format, so in this text errors and warnings differ only
      // in the Type value.
      var message = string.Format(
        "Type={0}; SenderName={1}; Message={2}; ProjectFile={3}; File={4}; Subcategory={5}; LineNumber={6}; EndLineNumber={7}; ColumnNumber={8}; EndColumnNumber={9}; Code={10}",
        e.GetType(), e.SenderName, e.Message, e.ProjectFile, e.File, e.Subcategory, e.LineNumber, e.EndLineNumber,
        e.ColumnNumber, e.EndColumnNumber, e.Code);

      return message;
    }

    private static string GetPresentableString(BuildMessageEventArgs e)
    {
      // The importance is printed as the enum name, such as High, Normal or Low.
      var message = string.Format("Type={0}; SenderName={1}; Message={2}; Importance={3}",
        e.GetType(), e.SenderName, e.Message, e.Importance);

      return message;
    }

    private static string GetPresentableString(TargetStartedEventArgs e)
    {
      var message =
        string.Format("Type={0}; SenderName={1}; Message={2}; TargetName={3}; ParentTarget={4}",
          e.GetType(), e.SenderName, e.Message, e.TargetName, e.ParentTarget);

      return message;
    }

    private static string GetPresentableString(TargetFinishedEventArgs e)
    {
      var message =
        string.Format("Type={0}; SenderName={1}; Message={2}; TargetName={3}; Succeeded={4}; ProjectFile={5}",
          e.GetType(), e.SenderName, e.Message, e.TargetName, e.Succeeded, e.ProjectFile);

      return message;
    }

    private static string GetPresentableString(TaskStartedEventArgs e)
    {
      var message = string.Format("Type={0}; SenderName={1}; Message={2}; TaskName={3}; ProjectFile={4}",
                                  e.GetType(), e.SenderName, e.Message, e.TaskName, e.ProjectFile);
      return message;
    }

    private static string GetPresentableString(TaskFinishedEventArgs e)
    {
      // Task start and finish lines share the same fields, except Succeeded, which only the finish
      // line carries.
      var message =
        string.Format("Type={0}; SenderName={1}; Message={2}; TaskName={3}; Succeeded={4}; ProjectFile={5}",
          e.GetType(), e.SenderName, e.Message, e.TaskName, e.Succeeded, e.ProjectFile);

      return message;
    }
  }
}
