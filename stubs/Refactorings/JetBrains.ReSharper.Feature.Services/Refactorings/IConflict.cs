// Stand-in for the IDE's refactoring engine (JetBrains.ReSharper.Feature.Services.Refactorings.IConflict): what a
// refactoring would break in the code.
namespace JetBrains.ReSharper.Feature.Services.Refactorings
{
  public interface IConflict
  {
    ConflictSeverity Severity { get; }
    string Description { get; }
  }
}
