/*
 * Extension methods that turn issue data into text. AppendIssueSummary builds a one-line summary
 * from optional values in a data context. AppendIssueStackFrames writes one line per stack frame,
 * each starting with "at". Both append to the caller's StringBuilder and return it, so calls can
 * be chained. NavigateToMethodAction uses the frame text as a navigation target.
 */
using System;
using System.Linq;
using System.Text;
using DORSANEX.Plugin.Dal.Storage.Impl;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Presentation;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using StackFrame = DORSANEX.Plugin.Model.StackFrame;

namespace DORSANEX.Plugin.Actions
{
  public static partial class IssueEx
  {
    public static StringBuilder AppendIssueSummary(this StringBuilder stringBuilder,
      IDataContext context)
    {
      // Every fragment is optional: a missing context value just drops its piece, so an empty
      // context leaves the builder unchanged.
      var issueTypeName = context.GetData(DorsanexDataConstants.PresentableIssueType);
      if (issueTypeName != null)
      {
        stringBuilder.Append(issueTypeName);
        stringBuilder.Append(": ");
      }

      var payload = context.GetData(DorsanexDataConstants.Payload);
      if (payload != null)
      {
        stringBuilder.Append("Allocated ");
        stringBuilder.Append(payload);

        // The byte count appears only together with a payload. For example, payload "10 MB" and
        // total 10485760 give "Allocated 10 MB(10485760 B)".
        var totalAmount = context.GetData(DorsanexDataConstants.TotalAmount);
        if (totalAmount != null)
        {
          stringBuilder.Append("(");
          stringBuilder.Append(totalAmount.Value);
          stringBuilder.Append(" B)");
        }
      }

      var typeFqn = context.GetData(DorsanexDataConstants.AllocatedTypeFqn);
      if (typeFqn != null)
      {
        stringBuilder.Append(" of type ");
        stringBuilder.Append(IssueTypeNameConverter.Convert(typeFqn, true));
      }

      var methodNameParts = context.GetData(DorsanexDataConstants.MethodNameParts);
      if (methodNameParts != null)
      {
        stringBuilder.Append(" at ");
        stringBuilder.Append(methodNameParts.Fqn);
      }


      return stringBuilder;
    }

    public static StringBuilder AppendIssueStackFrames(this StringBuilder stringBuilder,
      [NotNull] StackFrame[] stackFrames, [CanBeNull] ModifiedRangeStorage modifiedRangeStorage, bool showNamespaces = true)
    {
      if (stackFrames == null)
        throw new ArgumentNullException(nameof(stackFrames));

      // Aggregate passes the same builder through every frame in array order. An empty array
      // returns the builder untouched, and a null array throws before anything is written.
      return stackFrames.Aggregate(stringBuilder, (builder, frame) =>
      {
        var methodNameParts = frame.Method.NameParts;
        // showNamespaces selects the full qualified name or the shorter type, name and signature
        // form.
        builder.Append("at " + (showNamespaces ? methodNameParts.Fqn : methodNameParts.TypeAndNameAndSignature));

        // The file path and position are added only when both the sequence point and the document
        // exist. Otherwise the line ends right after the method name.
        if (frame.SequencePoint != null && frame.Document != null)
        {
          var (startLine, startColumn) = GetRangeStart(frame.SequencePoint);
          builder.AppendLine($" in {frame.Document.Path}:line {startLine} column {startColumn}");
        }
        else
          builder.AppendLine();

        return builder;
      });
    }
  }
}
