/*
 * A reversible graph edit: Do applies it and Undo reverts it.
 */
namespace JetBrains.Diagramming.DefaultImpl
{
  public interface IGraphAction {

    void Do();

    void Undo();
  }
}
