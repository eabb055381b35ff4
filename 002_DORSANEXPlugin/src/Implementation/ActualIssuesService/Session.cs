/*
 * Pairs a session id with its list of issues. Both fields are marked NotNull, and callers must
 * honour that because the class has no constructor.
 */
using System.Collections.Generic;
using DORSANEX.Plugin.Model;
using DORSANEX.Plugin.Model.Id;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Implementation.ActualIssuesService
{
  public class Session
  {
    [NotNull]
    public SessionId SessionId;
    [NotNull]
    public List<Issue> SessionIssues;
  }
}
