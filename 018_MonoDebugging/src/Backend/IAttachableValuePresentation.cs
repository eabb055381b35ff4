/*
 * Lets a value presentation attach itself to a client ObjectValue.
 */
using Mono.Debugging.Client;

namespace Mono.Debugging.Backend
{
  public interface IAttachableValuePresentation
  {
    void AttachToObject(ObjectValue value);
  }
}
