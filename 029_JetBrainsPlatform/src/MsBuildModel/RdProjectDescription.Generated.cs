/*
 * Describes a project by its directory, full path, optional tools version, property list and
 * configuration list. The constructor accepts a null tools version but rejects null for the other
 * four fields. Equality, hashing and both serializers treat that one field as nullable. Read and
 * Write handle the fields in the same fixed order, and both list fields reuse their element types'
 * own delegates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;
using JetBrains.Util;
using JetBrains.Util.PersistentMap;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdProjectDescription : IPrintable, IEquatable<RdProjectDescription>
  {
    //fields
    public string Directory {get; private set;}
    public string FullPath {get; private set;}
    public string ToolsVersion {get; private set;}
    public List<RdProjectProperty> Properties {get; private set;}
    public List<RdProjectConfiguration> Configurations {get; private set;}
    //methods
    public RdProjectDescription(string directory, string fullPath, string toolsVersion, List<RdProjectProperty> properties, List<RdProjectConfiguration> configurations)
    {
      // ToolsVersion is deliberately not checked here: it is the only field allowed to be null.
      if (directory == null) throw new ArgumentNullException("directory");
      if (fullPath == null) throw new ArgumentNullException("fullPath");
      if (properties == null) throw new ArgumentNullException("properties");
      if (configurations == null) throw new ArgumentNullException("configurations");
      Directory = directory;
      FullPath = fullPath;
      ToolsVersion = toolsVersion;
      Properties = properties;
      Configurations = configurations;
    }
    
    
    public override bool Equals(object other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      if (other.GetType() != GetType()) return false;
      return Equals((RdProjectDescription)other);
    }
    
    public bool Equals(RdProjectDescription other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // The static object.Equals handles a null ToolsVersion on either side; two nulls compare
      // equal, and null versus a value compares unequal.
      return  Directory == other.Directory
        && FullPath == other.FullPath
        && Equals(ToolsVersion, other.ToolsVersion)
        && Properties.SequenceEqual(other.Properties)
        && Configurations.SequenceEqual(other.Configurations);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        int __r = 0;
        __r = __r * 31 + Directory.GetHashCode();
        __r = __r * 31 + FullPath.GetHashCode();
        // A null ToolsVersion contributes 0, so it hashes the same as a value whose hash happens
        // to be 0. Equals still separates the two.
        __r = __r * 31 + (ToolsVersion != null ? ToolsVersion.GetHashCode() : 0);
        __r = __r * 31 + CollectionUtil.GetHashCode(Properties);
        __r = __r * 31 + CollectionUtil.GetHashCode(Configurations);
        return __r;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdProjectDescription (");
      using (printer.IndentCookie())
      {
        printer.Print("directory = "); Directory.PrintEx(printer); printer.Println();
        printer.Print("fullPath = "); FullPath.PrintEx(printer); printer.Println();
        printer.Print("toolsVersion = "); ToolsVersion.PrintEx(printer); printer.Println();
        printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
        printer.Print("configurations = "); Configurations.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    //serializer.delegate
    public static CtxReadDelegate<string> ReadStringNullable = SerializersEx.NullableClass(Serializers.ReadString);
    public static CtxReadDelegate<List<RdProjectProperty>> ReadRdProjectPropertyList = SerializersEx.List(RdProjectProperty.Read);
    public static CtxReadDelegate<List<RdProjectConfiguration>> ReadRdProjectConfigurationList = SerializersEx.List(RdProjectConfiguration.Read);
    public static CtxReadDelegate<RdProjectDescription> Read = (ctx, reader) => 
    {
      // The order is directory, full path, tools version, properties, configurations. It must
      // match Write exactly, because the stream carries no field names.
      string directory = reader.ReadString();
      string fullPath = reader.ReadString();
      // Using the nullable reader here pairs with WriteStringNullable on the write side.
      string toolsVersion = ReadStringNullable(ctx, reader);
      List<RdProjectProperty> properties = ReadRdProjectPropertyList(ctx, reader);
      List<RdProjectConfiguration> configurations = ReadRdProjectConfigurationList(ctx, reader);
      RdProjectDescription __value = new RdProjectDescription(directory, fullPath, toolsVersion, properties, configurations);
      return __value;
    };
    
    //serializer.delegate
    public static CtxWriteDelegate<string> WriteStringNullable = SerializersEx.NullableClass(Serializers.WriteString);
    public static CtxWriteDelegate<List<RdProjectProperty>> WriteRdProjectPropertyList = SerializersEx.List(RdProjectProperty.Write);
    public static CtxWriteDelegate<List<RdProjectConfiguration>> WriteRdProjectConfigurationList = SerializersEx.List(RdProjectConfiguration.Write);
    public static CtxWriteDelegate<RdProjectDescription> Write = (ctx, writer, value) =>
    {
      // Directory and FullPath are written as plain strings because the constructor already
      // guarantees they are non-null.
      writer.Write(value.Directory);
      writer.Write(value.FullPath);
      // The nullable writer lets a missing tools version round-trip as null rather than failing.
      WriteStringNullable(ctx, writer, value.ToolsVersion);
      WriteRdProjectPropertyList(ctx, writer, value.Properties);
      WriteRdProjectConfigurationList(ctx, writer, value.Configurations);
    }
    ;
  }
}
