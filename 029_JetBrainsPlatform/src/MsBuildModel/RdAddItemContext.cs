/*
 * Describes an item to add: a required item id, an optional condition string and a required
 * metadata list, with value equality, hashing, printing and serializers. Equality and the hash
 * depend on the order of the metadata list, which is stored as given. Read and Write pass the id,
 * the condition (null-wrapped), then the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Util.NetFramework;
using JetBrains.Platform.RdFramework.Util.NetStandard;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdAddItemContext : IPrintable, IEquatable<RdAddItemContext>
  {
    public RdProjectItemId ItemId {get; private set; }
    public string Condition {get; private set; }
    public List<RdProjectMetadata> Metadata {get; private set; }
    
    /// <summary>
    /// The id and the metadata list are required, and null throws ArgumentNullException. The
    /// condition may be null, and an empty metadata list is accepted.
    /// </summary>
    public RdAddItemContext(RdProjectItemId itemId, string condition, List<RdProjectMetadata> metadata)
    {
      if (itemId == null) throw new ArgumentNullException("itemId");
      if (metadata == null) throw new ArgumentNullException("metadata");
      
      ItemId = itemId;
      Condition = condition;
      Metadata = metadata;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAddItemContext) obj);
    }
    
    public bool Equals(RdAddItemContext other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The id and condition use object.Equals, so null conditions match each other. Metadata is
      // compared pairwise in order, so reordered entries make the contexts unequal.
      return Equals(ItemId, other.ItemId) && Equals(Condition, other.Condition) && Metadata.SequenceEqual(other.Metadata);
    }
    
    /// <summary>
    /// From 0: the id's hash i, then i*31 plus the condition's hash (0 when null), then that times
    /// 31 plus the metadata list's collection hash. Arithmetic wraps under unchecked.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + ItemId.GetHashCode();
        hash = hash * 31 + (Condition != null ? Condition.GetHashCode() : 0);
        hash = hash * 31 + CollectionUtil.GetHashCode(Metadata);
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdAddItemContext (");
      using(printer.IndentCookie()) {
        printer.Print("itemId = "); ItemId.PrintEx(printer); printer.Println();
        printer.Print("condition = "); Condition.PrintEx(printer); printer.Println();
        printer.Print("metadata = "); Metadata.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    
    
    
    #region Static Serializers
    
    /// <summary>
    /// Reader that lets the optional condition come back as null.
    /// </summary>
    public static CtxReadDelegate<string>  ReadStringNullable = Serializers.NullableClass(Serializers.ReadString);
    
    
    /// <summary>
    /// List reader built from the metadata element reader.
    /// </summary>
    public static CtxReadDelegate<List<RdProjectMetadata>>  ReadRdProjectMetadataList = Serializers.List(RdProjectMetadata.Read);
    
    
    /// <summary>
    /// Reads the id, the condition and the metadata list in the order Write emits them; the
    /// constructor then rejects a null id or list.
    /// </summary>
    public static CtxReadDelegate<RdAddItemContext>  Read = (ctx, reader) => 
    {
      var itemId = RdProjectItemId.Read(ctx, reader);
      var condition = ReadStringNullable(ctx, reader);
      var metadata = ReadRdProjectMetadataList(ctx, reader);
      return new RdAddItemContext(itemId, condition, metadata);
    };
    

    /// <summary>
    /// Write-side match of the nullable string reader, used only for the condition.
    /// </summary>
    public static CtxWriteDelegate<string>  WriteStringNullable = Serializers.NullableClass(Serializers.WriteString);
    
    
    /// <summary>
    /// List writer built from the metadata element writer.
    /// </summary>
    public static CtxWriteDelegate<List<RdProjectMetadata>>  WriteRdProjectMetadataList = Serializers.List(RdProjectMetadata.Write);
    
    
    /// <summary>
    /// Writes the id, the null-wrapped condition, then the metadata list, mirroring Read.
    /// </summary>
    public static CtxWriteDelegate<RdAddItemContext>  Write = (ctx, writer, value) => 
    {
      RdProjectItemId.Write(ctx, writer, value.ItemId);
      WriteStringNullable(ctx, writer, value.Condition);
      WriteRdProjectMetadataList(ctx, writer, value.Metadata);
    };
    #endregion
    
    
  }
}
