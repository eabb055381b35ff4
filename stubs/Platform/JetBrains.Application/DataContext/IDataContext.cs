// Stand-in for the IDE platform's data contexts (JetBrains.Application.DataContext.IDataContext, DataConstant): the
// data an action is invoked with, by key, and the components it can reach. Plain: the host that makes the contexts
// is not rebuilt.
namespace JetBrains.Application.DataContext
{
  public class DataConstant<T> where T : class
  {
    public DataConstant(string name)
    {
      Name = name;
    }

    public string Name { get; }

    public override string ToString() => Name;
  }

  public interface IDataContext
  {
    /// <summary>Null when the context has no data under the key.</summary>
    T GetData<T>(DataConstant<T> key) where T : class;

    /// <summary>Null when the context reaches no such component.</summary>
    T TryGetComponent<T>() where T : class;
  }
}
