// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.Refactorings.ExtractMethodVisibility): the
// access an extracted method gets.
namespace JetBrains.Rider.Model.Refactorings
{
  public enum ExtractMethodVisibility
  {
    Private,
    Protected,
    Internal,
    Public
  }
}
