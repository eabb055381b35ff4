using System.Collections.Generic;
using System.Linq;

// A small shop whose compiled types the example reads into the code model: model classes that hold each other
// (aggregation), services built from what they are given (injection), documents that inherit a base, and methods
// whose return types and bodies name other types (return types, usages).
namespace Diagramming.SampleShop.Model
{
  public class Address
  {
    public string City;
    public string Street;
  }

  public class Customer
  {
    public Customer(string name)
    {
      Name = name;
    }

    public string Name { get; }
    public Address Address { get; set; }
  }

  public class Product
  {
    public string Name;
    public decimal Price;
  }

  public class OrderLine
  {
    public Product Product;
    public int Quantity;

    public decimal Price() => Product.Price * Quantity;
  }

  public class Order
  {
    private readonly List<OrderLine> myLines = new List<OrderLine>();

    public Order(Customer customer)
    {
      Customer = customer;
    }

    public int Id { get; set; }
    public Customer Customer { get; }
    public IEnumerable<OrderLine> Lines => myLines;

    public void Add(Product product, int quantity) => myLines.Add(new OrderLine {Product = product, Quantity = quantity});

    public decimal Total() => myLines.Sum(line => line.Price());
  }
}
