/*
 * Keeps orders in a repository behind an interface; the audited OrderService builds an order from
 * the products it is given, saves it and returns an invoice for it.
 */
using System;
using System.Collections.Generic;
using Diagramming.SampleShop.Documents;
using Diagramming.SampleShop.Model;

namespace Diagramming.SampleShop.Services
{
  /// <summary>Marks the services whose calls are recorded.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AuditedAttribute : Attribute
  {
  }

  public interface IOrderRepository
  {
    Order Find(int id);
    void Save(Order order);
  }

  public class InMemoryOrderRepository : IOrderRepository
  {
    private readonly Dictionary<int, Order> myOrders = new Dictionary<int, Order>();

    /// <summary>
    /// Returns null, not an exception, for an id that was never saved.
    /// </summary>
    public Order Find(int id) => myOrders.TryGetValue(id, out var order) ? order : null;

    public void Save(Order order)
    {
      // Id 0 marks an unsaved order, which gets the next number after the count. For example,
      // after two saves the third new order gets id 3. An order that already has an id replaces
      // the stored entry with that id.
      if (order.Id == 0) order.Id = myOrders.Count + 1;
      myOrders[order.Id] = order;
    }
  }

  [Audited]
  public class OrderService
  {
    private readonly IOrderRepository myRepository;

    public OrderService(IOrderRepository repository)
    {
      myRepository = repository;
    }

    public Invoice Checkout(Customer customer, params Product[] products)
    {
      var order = new Order(customer);
      // Every product is added with quantity 1, so passing the same product twice adds it twice.
      foreach (var product in products) order.Add(product, 1);
      // The order is saved before the invoice is created, so the invoice sees the id it was given.
      myRepository.Save(order);
      return new Invoice(order);
    }
  }
}
