// Stand-in for the maker's data-flow library (JetBrains.DataFlow.ViewableCollection<T>): a collection whose changes can
// be watched while its lifetime lives. Plain: a list.
using System.Collections.ObjectModel;
using JetBrains.Lifetimes;

namespace JetBrains.DataFlow
{
  public class ViewableCollection<T> : Collection<T>
  {
    public ViewableCollection(Lifetime lifetime)
    {
    }
  }
}
