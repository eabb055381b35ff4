/*
 * Describes an update to one project item: its id, item type, unevaluated Include text and a
 * metadata list, all required non-null. Instances compare and hash by value, with the metadata
 * compared as an ordered sequence. Write encodes the fields and Read decodes them in the same
 * order, using list serializers built from RdProjectMetadata's own delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;
using JetBrains.Util.PersistentMap;

namespace JetBrains.Platform.MsBuildModel
{
public class RdUpdateItemWithMetadataContext : IPrintable, IEquatable<RdUpdateItemWithMetadataContext>
{
  public RdProjectItemId ItemId {get; private set;}
  public string ItemType {get; private set;}
  public string UnevaluatedInclude {get; private set;}
  public List<RdProjectMetadata> Metadata {get; private set;}
  /// <summary>
  /// Arguments are null-checked in parameter order. The list is stored by reference, not copied, so
  /// later changes to the caller's list show through Metadata and alter the Equals and GetHashCode
  /// results.
  /// </summary>
  public RdUpdateItemWithMetadataContext(RdProjectItemId itemId, string itemType, string unevaluatedInclude, List<RdProjectMetadata> metadata)
  {
    if (itemId == null) throw new ArgumentNullException("itemId");
    if (itemType == null) throw new ArgumentNullException("itemType");
    if (unevaluatedInclude == null) throw new ArgumentNullException("unevaluatedInclude");
    if (metadata == null) throw new ArgumentNullException("metadata");
    ItemId = itemId;
    ItemType = itemType;
    UnevaluatedInclude = unevaluatedInclude;
    Metadata = metadata;
  }
  
  /// <summary>
  /// Requires the exact same runtime type before handing off to the typed overload, so a subclass
  /// instance never equals an instance of this type.
  /// </summary>
  public override bool Equals(object obj)
  {
    if (obj == null) return false;
    if (ReferenceEquals(this, obj)) return true;
    
    if (obj.GetType() != GetType()) return false;
    return Equals((RdUpdateItemWithMetadataContext) obj);
  }
  
  public bool Equals(RdUpdateItemWithMetadataContext other)
  {
    if (other == null) return false;
    if (ReferenceEquals(this, other)) return true;
    
    // ItemId goes through object.Equals and so its own equality; strings compare ordinally.
    // Metadata must hold equal entries in the same order, so [a, b] and [b, a] differ.
    return Equals(ItemId, other.ItemId) && ItemType == other.ItemType && UnevaluatedInclude == other.UnevaluatedInclude && Metadata.SequenceEqual(other.Metadata);
  }
  
  /// <summary>
  /// Starts at 0 and folds r = r*31 + h over the four fields. With hashes a, b, c, d the result is
  /// 29791a + 961b + 31c + d, wrapping on overflow inside unchecked.
  /// </summary>
  public override int GetHashCode()
  {
    unchecked
    {
      var __r = 0;
      __r = __r*31 + ItemId.GetHashCode();
      __r = __r*31 + ItemType.GetHashCode();
      __r = __r*31 + UnevaluatedInclude.GetHashCode();
      __r = __r*31 + JetBrains.Util.CollectionUtil.GetHashCode<RdProjectMetadata>(Metadata);
      return __r;
    }
  }
  public void Print(PrettyPrinter printer)
  {
    printer.Println("RdUpdateItemWithMetadataContext (");
    using (printer.IndentCookie())
    {
      printer.Print("itemId = "); ItemId.PrintEx(printer); printer.Println();
      printer.Print("itemType = "); ItemType.PrintEx(printer); printer.Println();
      printer.Print("unevaluatedInclude = "); UnevaluatedInclude.PrintEx(printer); printer.Println();
      printer.Print("metadata = "); Metadata.PrintEx(printer); printer.Println();
    }
    printer.Print(")");
  }
  
  public static CtxReadDelegate<List<RdProjectMetadata>> ReadRdProjectMetadataList = SerializersEx.List<RdProjectMetadata>(RdProjectMetadata.Read);
  /// <summary>
  /// Field order must mirror Write: item id, type, include text, then the metadata list. Decoded
  /// values pass through the constructor, so its null checks apply to them too.
  /// </summary>
  public static CtxReadDelegate<RdUpdateItemWithMetadataContext> Read = (ctx, reader) =>
  {
    var itemId = RdProjectItemId.Read(ctx, reader);
    var itemType = reader.ReadString();
    var unevaluatedInclude = reader.ReadString();
    var metadata = RdUpdateItemWithMetadataContext.ReadRdProjectMetadataList(ctx, reader);
    RdUpdateItemWithMetadataContext res = new RdUpdateItemWithMetadataContext(itemId, itemType, unevaluatedInclude, metadata);
    return res;
  };
  
  public static CtxWriteDelegate<List<RdProjectMetadata>> WriteRdProjectMetadataList = SerializersEx.List<RdProjectMetadata>(RdProjectMetadata.Write);
  public static CtxWriteDelegate<RdUpdateItemWithMetadataContext> Write = (ctx, writer, value) =>
  {
    RdProjectItemId.Write(ctx, writer, value.ItemId);
    writer.Write(value.ItemType);
    writer.Write(value.UnevaluatedInclude);
    RdUpdateItemWithMetadataContext.WriteRdProjectMetadataList(ctx, writer, value.Metadata);
  };
  
  /// <summary>
  /// Renders the Print layout as one string through SingleLinePrettyPrinter.
  /// </summary>
  public override string ToString()
  {
    var printer = new SingleLinePrettyPrinter();
    Print(printer);
    return printer.ToString();
  }
}
}
