/*
 * Property selector that lets Autofac autowire only the properties carrying InjectedAttribute; all
 * other properties are left untouched.
 */
using System.Reflection;
using Autofac.Core;

namespace Mono.Debugging.Autofac
{
  public class MarkedPropertiesSelector : IPropertySelector
  {
    public static readonly MarkedPropertiesSelector Instance = new MarkedPropertiesSelector();

    public bool InjectProperty(PropertyInfo propertyInfo, object instance)
    {
      var marked = propertyInfo.GetCustomAttribute<InjectedAttribute>();
      return marked != null;
    }
  }
}
