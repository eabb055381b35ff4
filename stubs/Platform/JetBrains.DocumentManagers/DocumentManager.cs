// Stand-in for the IDE platform's document manager (JetBrains.DocumentManagers.DocumentManager): the documents of
// the solution's files, a solution component the parts take from the container. Plain.
namespace JetBrains.DocumentManagers
{
  public class DocumentManager
  {
  }
}
