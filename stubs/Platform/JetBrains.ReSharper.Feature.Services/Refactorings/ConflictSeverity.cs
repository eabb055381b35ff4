// Stand-in for the IDE's refactorings (JetBrains.ReSharper.Feature.Services.Refactorings.ConflictSeverity): how bad a
// conflict is.
namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public enum ConflictSeverity
  {
    WARNING,
    ERROR
  }
}
