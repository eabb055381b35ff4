/*
 * Finds a DataTemplate for an object's concrete type or, failing that, for the most derived
 * interfaces it implements, walking down the interface hierarchy level by level. Two or more
 * matches across all levels raise an exception listing the interface paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using JetBrains.Util;

namespace JetBrains.ReSharper.Refactorings.UI.CommonUI
{
  public static class InterfaceTemplateSelectorUtil
  {
    // Interface-type DataTemplate lookup helpers

    public static DataTemplate FindDataTemplate(object item, Func<Type, DataTemplate> findTemplate)
    {
      if (item == null) return null;

      var type = item.GetType();
      return findTemplate(type) ?? FindDataTemplateForInterface(type, findTemplate);
    }

    private static DataTemplate FindDataTemplateForInterface(Type type, Func<Type, DataTemplate> findTemplate)
    {
      // from type to its interface
      var names = new List<KeyValuePair<string, DataTemplate>>();
      // Maps each interface still to visit to the path that reached it; GetInterfaces already
      // includes inherited interfaces, so the first round sees them all.
      var frontier = new Dictionary<Type, string>();
      foreach (var interfaceType in type.GetInterfaces())
        frontier.Add(interfaceType, type.FullName);
      {
        var newFrontier = new Dictionary<Type, string>(frontier);
        var closed = new HashSet<Type>();
        while (!frontier.IsEmpty())
      {
        closed.Clear();
        newFrontier.Clear();
        foreach (var node in frontier)
          newFrontier.Add(node.Key, node.Value);
        // Interfaces inherited by another frontier member are held back in closed, so only the
        // most derived ones are tried this round.
        foreach (var inheritedInterface in frontier.SelectMany(t => t.Key.GetInterfaces()))
          if (newFrontier.Remove(inheritedInterface))
            closed.Add(inheritedInterface);
        foreach (var node in newFrontier)
        {
          var template = findTemplate(node.Key);
          if (template != null)
          {
            names.Add(new KeyValuePair<string, DataTemplate>(BuildName(node), template));
            // A matched interface's bases leave closed, so they are not searched in the next
            // round.
            foreach (var baseInterface in node.Key.GetInterfaces())
              closed.Remove(baseInterface);
          }
        }
        // Example: Foo : IA, IB with IA : IC. Round one tries IA and IB; with no match, IC becomes
        // the next frontier, named with Foo's full name followed by ->IA.
        frontier.Clear();
        foreach (var node in newFrontier)
          foreach (var baseInterface in node.Key.GetInterfaces())
            if (closed.Contains(baseInterface))
            {
              closed.Remove(baseInterface);
              frontier.Add(baseInterface, BuildName(node));
            }
      }
      if (names.Count == 0) return null;
      if (names.Count == 1) return names[0].Value;

      var builder = new StringBuilder();
      builder.AppendFormat("Ambiguous template definition for type {0}\n", type.FullName);
      builder.AppendFormat("Found templates for those interfaces ({0}):\n", names.Count);
      foreach (var name in names)
        builder.AppendFormat("\n  {0}", name.Key);
      throw new ApplicationException(builder.ToString());
      }
    }

    private static string BuildName(KeyValuePair<Type, string> pair)
    {
      return pair.Value + "->" + pair.Key.Name;
    }
  }
}
