/*
 * Builds one-line diagnostic text for MSBuild events, for use in logs. The public method routes an
 * event to the private overload for its concrete type, and each overload writes a
 * semicolon-separated list of Name=Value pairs with the fields that matter for that kind of event.
 * A null event and types with no overload still yield a string, so callers can format any event
 * without checks.
 */
using JetBrains.Util;
using Microsoft.Build.Framework;

namespace JetBrains.Platform.MsBuild.TaskCommon.Build.Impl
{
    internal static class BuildEventArgsToStringConverter
    {
        public static string GetPresentableString([CanBeNull] BuildEventArgs e)
        {
            // Null gives a fixed marker instead of throwing.
            if (e == null)
                return "NULL EVENT";

            // Each lambda calls a private overload, not this method, because the parameter's
            // static type is the specific event class; overload resolution picks the matching
            // formatter at compile time.
            var single = e
                .Switch((BuildFinishedEventArgs args) => GetPresentableString(args))
                .Switch((BuildStartedEventArgs args) => GetPresentableString(args))
                .Switch((BuildErrorEventArgs args) => GetPresentableString(args))
                .Switch((ProjectFinishedEventArgs args) => GetPresentableString(args))
                .Switch((ProjectStartedEventArgs args) => GetPresentableString(args))
                .Switch((BuildWarningEventArgs args) => GetPresentableString(args))
                .Switch((BuildMessageEventArgs args) => GetPresentableString(args))
                .Switch((TargetStartedEventArgs args) => GetPresentableString(args))
                .Switch((TargetFinishedEventArgs args) => GetPresentableString(args))
                .Switch((TaskStartedEventArgs args) => GetPresentableString(args))
                .Switch((TaskFinishedEventArgs args) => GetPresentableString(args));

            // When the chain yields no value, the event's full type name is returned, for example
            // for custom events.
            return single?.ToString() ?? e.GetType().FullName;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] BuildFinishedEventArgs e)
        {
            // Interpolation writes a null property as empty text, so a missing message gives
            // "Message=" rather than failing.
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Succeeded={e.Succeeded}; Message={e.Message}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] BuildStartedEventArgs e)
        {
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] BuildErrorEventArgs e)
        {
            // Error and warning text list the same fields, including the source range and the
            // code.
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}; ProjectFile={e.ProjectFile}; File={e.File}; Subcategory={e.Subcategory}; LineNumber={e.LineNumber}; EndLineNumber={e.EndLineNumber}; ColumnNumber={e.ColumnNumber}; EndColumnNumber={e.EndColumnNumber}; Code={e.Code}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] ProjectFinishedEventArgs e)
        {
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Succeeded={e.Succeeded}; Message={e.Message}; ProjectFile={e.ProjectFile}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] ProjectStartedEventArgs e)
        {
            // Shows the project's own instance id next to that of the project that started it,
            // which links nested project builds in a log.
            int ownInstanceId = e.BuildEventContext.ProjectInstanceId;
            int parentInstanceId = e.ParentProjectBuildEventContext.ProjectInstanceId;
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}; ProjectFile={e.ProjectFile}; ContextId={ownInstanceId}; ParentContextId={parentInstanceId}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] BuildWarningEventArgs e)
        {
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}; ProjectFile={e.ProjectFile}; File={e.File}; Subcategory={e.Subcategory}; LineNumber={e.LineNumber}; EndLineNumber={e.EndLineNumber}; ColumnNumber={e.ColumnNumber}; EndColumnNumber={e.EndColumnNumber}; Code={e.Code}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] BuildMessageEventArgs e)
        {
            // Importance prints as the enum name, for example Importance=High.
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}; Importance={e.Importance}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] TargetStartedEventArgs e)
        {
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}; TargetName={e.TargetName}; ParentTarget={e.ParentTarget}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] TargetFinishedEventArgs e)
        {
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}; TargetName={e.TargetName}; Succeeded={e.Succeeded}; ProjectFile={e.ProjectFile}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] TaskStartedEventArgs e)
        {
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}; TaskName={e.TaskName}; ProjectFile={e.ProjectFile}";
            return def;
        }

        [NotNull]
        private static string GetPresentableString([NotNull] TaskFinishedEventArgs e)
        {
            var def = $"Type={e.GetType()}; SenderName={e.SenderName}; Message={e.Message}; TaskName={e.TaskName}; Succeeded={e.Succeeded}; ProjectFile={e.ProjectFile}";
            return def;
        }
    }
}
