/*
 * Issue kinds with explicit values 0 to 2; they also key the threshold dictionaries.
 */
namespace DORSANEX.Plugin.Model
{
  public enum IssueType
  {
    Closure = 0,
    Loh = 1,
    TopSoh = 2
  }
}
