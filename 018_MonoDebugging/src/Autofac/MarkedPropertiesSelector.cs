/*
 * Autofac property selector that injects only properties carrying the Injected attribute.
 */
using System.Reflection;
using Autofac.Core;

namespace Mono.Debugging.Autofac
{
  public class MarkedPropertiesSelector : IPropertySelector
  {
    /// <summary>
    /// It holds no state, so one shared instance serves every registration.
    /// </summary>
    public static readonly MarkedPropertiesSelector Instance = new MarkedPropertiesSelector();

    public bool InjectProperty(PropertyInfo propertyInfo, object instance)
    {
      var injectedAttribute = propertyInfo.GetCustomAttribute<InjectedAttribute>();
      return injectedAttribute != null;
    }
  }
}
