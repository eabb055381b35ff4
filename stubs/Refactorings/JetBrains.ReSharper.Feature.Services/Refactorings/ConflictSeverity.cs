// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Feature.Services.Refactorings.ConflictSeverity): how
// bad a conflict is.
namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public enum ConflictSeverity
  {
    Warning,
    Error
  }
}
