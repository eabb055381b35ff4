/*
 * Documents are built from an Order; each one computes its Title from the order every time Title
 * is read, so changes made to the order later show up in the title.
 */
using Diagramming.SampleShop.Model;

namespace Diagramming.SampleShop.Documents
{
  public abstract class DocumentBase
  {
    public abstract string Title { get; }
  }

  public class Invoice : DocumentBase
  {
    public Invoice(Order order)
    {
      Order = order;
    }

    public Order Order { get; }
    /// <summary>
    /// Needs Order and Order.Customer to be non-null, and Title calls Total() on each read.
    /// </summary>
    public override string Title => "Invoice " + Order.Id + " for " + Order.Customer.Name + ": " + Order.Total();
  }

  public class DeliveryNote : DocumentBase
  {
    public DeliveryNote(Order order, Address address)
    {
      Order = order;
      Address = address;
    }

    public Order Order { get; }
    public Address Address { get; }
    public override string Title => "Delivery of order " + Order.Id + " to " + Address.City;
  }
}
