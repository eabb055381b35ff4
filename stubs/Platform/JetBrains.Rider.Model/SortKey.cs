// Stand-in for the IDE front end's protocol model (JetBrains.Rider.Model.SortKey, OrderBy): a column of a table the
// user sorts by, and the direction. Plain.
namespace JetBrains.Rider.Model
{
  public enum OrderBy
  {
    Ascending,
    Descending,
  }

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
