// Stand-in for the IDE platform's build serialization (JetBrains.Build.Serialization.SerializedValuesResolver):
// gives the value of a type that a storage holds; the type is made by its constructor from the storage.
using System;
using JetBrains.Lifetimes;
using JetBrains.Util.Storage.StructuredStorage;

namespace JetBrains.Build.Serialization
{
  public sealed class SerializedValuesResolver
  {
    private readonly IStructuredStorage myStorage;

    public SerializedValuesResolver(Lifetime lifetime, object parent, IStructuredStorage storage, object context)
    {
      myStorage = storage;
    }

    public T Resolve<T>() => (T)Activator.CreateInstance(typeof(T), myStorage);
  }
}
