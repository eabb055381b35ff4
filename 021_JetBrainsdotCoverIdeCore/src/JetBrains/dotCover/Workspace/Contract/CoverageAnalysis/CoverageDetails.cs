/*
 * Holds a node's coverage percent with its total and covered statement counts; the percent is
 * stored as given, not derived from the counts.
 */
namespace JetBrains.dotCover.Workspace.Contract.CoverageAnalysis
{
  /// <summary>
  /// The statement coverage of a coverage tree node.
  /// </summary>
  public class CoverageDetails
  {
    public CoverageDetails(int coveragePercent, int totalStatements, int coveredStatements)
    {
      CoveragePercent = coveragePercent;
      TotalStatements = totalStatements;
      CoveredStatements = coveredStatements;
    }

    public int CoveragePercent { get; }
    public int TotalStatements { get; }
    public int CoveredStatements { get; }

    /// <summary>
    /// Coverage 75 with 3 of 4 statements covered prints as "75% (3/4)".
    /// </summary>
    public override string ToString() => $"{CoveragePercent}% ({CoveredStatements}/{TotalStatements})";
  }
}
