// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.SortKey): a column of a table the user sorts
// by, and the direction (OrderBy, BeEnums.cs). Plain.
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.Rider.Model
{
  public class SortKey
  {
    public SortKey(int column, OrderBy order)
    {
      Column = column;
      Order = order;
    }

    public int Column { get; }
    public OrderBy Order { get; }
  }
}
