/*
 * Converts a CodeDOM compile unit to a byte array with BinaryFormatter and back, so the whole
 * graph can travel as plain bytes. TryGetCompileUnit reads what Serialize writes, so both sides
 * must use the same formatter.
 */
using System.CodeDom;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External
{
  public static class CodeDomExtensions
  {
    [NotNull]
    public static byte[] Serialize(this CodeCompileUnit compileUnit)
    {
      var formatter = new BinaryFormatter();
      using (var buffer = new MemoryStream())
      {
        formatter.Serialize(buffer, compileUnit);
        return buffer.ToArray();
      }
    }

    [CanBeNull]
    public static CodeCompileUnit TryGetCompileUnit(this byte[] compileUnit)
    {
      var formatter = new BinaryFormatter();
      using (var buffer = new MemoryStream())
      {
        // The input is copied into a new stream and rewound to the start, because Deserialize
        // reads from the stream's current position.
        buffer.Write(compileUnit, 0, compileUnit.Length);
        buffer.Seek(0, SeekOrigin.Begin);
        // Bytes that are no serialized object give null, as for any other object.
        try
        {
          return formatter.Deserialize(buffer) as CodeCompileUnit;
        }
        catch (SerializationException)
        {
          return null;
        }
      }
    }
  }
}
