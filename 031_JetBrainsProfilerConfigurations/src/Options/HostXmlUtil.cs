using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace JetBrains.Profiler.Configuration
{
  /// <summary>
  /// A configuration or a part of it as XML, as the profiler's host reads it: an element named for the object's type,
  /// an element a set property (a list's items one an element), a value as its text.
  /// </summary>
  public static class HostXmlUtil
  {
    public static string ToXmlString(object value) => ToElement(value.GetType().Name, value).ToString();

    private static XElement ToElement(string name, object value)
    {
      var type = value.GetType();
      if (type.IsPrimitive || type.IsEnum || value is string || value is Guid || value is decimal)
        return new XElement(name, value);
      if (value is IEnumerable items)
        return new XElement(name, items.Cast<object>().Where(item => item != null).Select(item => ToElement(item.GetType().Name, item)));
      var element = new XElement(name);
      if (name != type.Name)
        element.SetAttributeValue("type", type.Name);
      foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
      {
        var propertyValue = property.GetValue(value);
        if (propertyValue != null)
          element.Add(ToElement(property.Name, propertyValue));
      }
      return element;
    }
  }
}

namespace JetBrains.Profiler.Configuration
{
  public static class ProfileConfigurationEx
  {
    /// <summary>Whether the configuration profiles a web site (under IIS Express).</summary>
    public static bool IsWeb(this ProfileConfiguration configuration) => configuration.Argument is JetBrains.Profiler.Windows.Argument.IISExpressArgument;
  }
}
