/*
 * Wraps the designer's output for a form as a value the Rd protocol reads and writes: a byte blob
 * plus an array of DesignerResourceFile. Equality walks both arrays element by element, using
 * DesignerResourceFile.Equals for the resource files, while the hash uses only the two array
 * lengths. Write emits the blob and then the array through the element serializer of
 * DesignerResourceFile, and Read takes them back in that order.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.ReSharper.Features.WinForms.Designer.Protocol.Model
{
  /// <summary>
  /// The form as the designer wrote it: the serialized compile unit and the resource files it changed. Both are null when the designer saw no change.
  /// </summary>
  public class DesignerUpdate : IPrintable, IEquatable<DesignerUpdate>
  {
    public DesignerUpdate([CanBeNull] byte[] designerTree, [CanBeNull] DesignerResourceFile[] resourceFiles)
    {
      DesignerTree = designerTree;
      ResourceFiles = resourceFiles;
    }

    [CanBeNull] public byte[] DesignerTree { get; private set; }
    [CanBeNull] public DesignerResourceFile[] ResourceFiles { get; private set; }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((DesignerUpdate) obj);
    }

    public bool Equals(DesignerUpdate other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Each array matches when both fields refer to the same array (two nulls included), or when
      // neither is null and SequenceEqual finds the same elements in the same order. One null and
      // one empty array are unequal.
      return (DesignerTree == other.DesignerTree || DesignerTree != null && other.DesignerTree != null && DesignerTree.SequenceEqual(other.DesignerTree)) && (ResourceFiles == other.ResourceFiles || ResourceFiles != null && other.ResourceFiles != null && ResourceFiles.SequenceEqual(other.ResourceFiles));
    }

    public override int GetHashCode()
    {
      unchecked
      {
        var result = 0;
        // Only lengths are hashed, which stays consistent with Equals because equal sequences have
        // equal lengths. For a 100-byte tree and 2 files the hash is 100 * 31 + 2 = 3102, and
        // every other update of those sizes shares it.
        result = result * 31 + (DesignerTree == null ? 0 : DesignerTree.Length);
        result = result * 31 + (ResourceFiles == null ? 0 : ResourceFiles.Length);
        return result;
      }
    }

    public void Print(PrettyPrinter printer)
    {
      printer.Println("DesignerUpdate (");
      using (printer.IndentCookie())
      {
        printer.Print("designerTree = "); DesignerTree.PrintEx(printer); printer.Println();
        printer.Print("resourceFiles = "); ResourceFiles.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }

    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }

    public static CtxReadDelegate<DesignerUpdate> Read = (ctx, reader) =>
    {
      var designerTree = reader.ReadByteArray();
      var resourceFiles = ReadDesignerResourceFileArray(ctx, reader);
      return new DesignerUpdate(designerTree, resourceFiles);
    };

    public static CtxWriteDelegate<DesignerUpdate> Write = (ctx, writer, value) =>
    {
      writer.Write(value.DesignerTree);
      WriteDesignerResourceFileArray(ctx, writer, value.ResourceFiles);
    };

    /// <summary>
    /// These array serializers are built once from the element delegates of DesignerResourceFile
    /// and reused by Read and Write.
    /// </summary>
    public static CtxReadDelegate<DesignerResourceFile[]> ReadDesignerResourceFileArray = SerializersEx.Array(DesignerResourceFile.Read);
    public static CtxWriteDelegate<DesignerResourceFile[]> WriteDesignerResourceFileArray = SerializersEx.Array(DesignerResourceFile.Write);
  }
}
