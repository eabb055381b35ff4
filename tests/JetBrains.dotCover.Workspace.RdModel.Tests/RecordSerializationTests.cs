using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Serialization;
using Xunit;
using Client = JetBrains.dotCover.Workspace.RdModel.Client;

namespace JetBrains.dotCover.Workspace.RdModel.Tests
{
  /// <summary>Every record kind of the model, made with distinct values (and once with null wherever a field may be
  /// null), goes over the wire from its side to the other side's copy of it and back.</summary>
  public class RecordSerializationTests
  {
    private static readonly Assembly Model = typeof(Client.RdSourceCodeInfo).Assembly;

    public static IEnumerable<object[]> RecordKinds() =>
      from type in Model.GetTypes()
      where type.IsClass && typeof(IPrintable).IsAssignableFrom(type) && !typeof(IRdBindable).IsAssignableFrom(type)
      from withNulls in new[] {false, true}
      select new object[] {type.FullName, withNulls};

    [Theory]
    [MemberData(nameof(RecordKinds))]
    public void EachRecordKindGoesToTheOtherSideAndBack(string typeName, bool withNulls)
    {
      var type = Model.GetType(typeName);
      // Client and Host hold each record once a side; a record of one side only goes to itself.
      var twin = Model.GetType(typeName.Contains(".Client.") ? typeName.Replace(".Client.", ".Host.") : typeName.Replace(".Host.", ".Client.")) ?? type;
      var counter = 0;
      var value = Make(type, withNulls, ref counter);

      var received = Read(twin, Write(type, value));
      var returned = Read(type, Write(twin, received));

      // The printed form names every field (Equals compares some lists by reference).
      Assert.Equal(value.ToString(), received.ToString());
      Assert.Equal(value.ToString(), returned.ToString());
    }

    /// <summary>Written after the record: the reader must stop right before it.</summary>
    private const int EndMark = 0x5EA1ED;

    private static byte[] Write(Type type, object value)
    {
      var writer = new UnsafeWriter();
      ((Delegate) type.GetField("Write").GetValue(null)).DynamicInvoke(new SerializationCtx(new Serializers()), writer, value);
      writer.Write(EndMark);
      return writer.ToArray();
    }

    private static object Read(Type type, byte[] data)
    {
      var reader = new UnsafeReader(data, 0, data.Length);
      var value = ((Delegate) type.GetField("Read").GetValue(null)).DynamicInvoke(new SerializationCtx(new Serializers()), reader);
      Assert.Equal(EndMark, reader.ReadInt());
      return value;
    }

    /// <summary>A value of the type whose every field differs from the others.</summary>
    private static object Make(Type type, bool withNulls, ref int counter)
    {
      counter++;
      if (type == typeof(string)) return "text" + counter;
      if (type == typeof(int)) return counter;
      if (type == typeof(long)) return counter * 1000000007L;
      if (type == typeof(bool)) return counter % 2 == 0;
      if (type.IsEnum) return Enum.GetValues(type).GetValue(counter % Enum.GetValues(type).Length);
      if (Nullable.GetUnderlyingType(type) != null) return withNulls ? null : Make(Nullable.GetUnderlyingType(type), false, ref counter);
      if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
      {
        var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
        var items = (IList) Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
        for (var i = 0; i < 2; i++) items.Add(Make(element, withNulls, ref counter));
        return type.IsArray ? items.GetType().GetMethod("ToArray").Invoke(items, null) : items;
      }
      var constructor = type.GetConstructors().Single();
      var arguments = new List<object>();
      foreach (var parameter in constructor.GetParameters())
        arguments.Add(withNulls && parameter.GetCustomAttributes().Any(attribute => attribute.GetType().Name == "CanBeNullAttribute") ? null : Make(parameter.ParameterType, withNulls, ref counter));
      return constructor.Invoke(arguments.ToArray());
    }
  }
}
