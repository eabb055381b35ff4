/*
 * Holds two configuration values, the first required and the second optional, as a value with
 * equality, hashing, printing and serializers. The required one is serialized with the plain
 * configuration serializer. The optional one goes through a nullable wrapper, so an absent value
 * can round-trip as null. Read and Write keep the first-then-second order.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Util.NetFramework;
using JetBrains.Platform.RdFramework.Util.NetStandard;
using JetBrains.Util;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdAddConfigurationItem : IPrintable, IEquatable<RdAddConfigurationItem>
  {
    public RdProjectConfiguration Name {get; private set; }
    public RdProjectConfiguration BaseName {get; private set; }
    
    /// <summary>
    /// Only the first configuration is checked; a null base is allowed and stored as null.
    /// </summary>
    public RdAddConfigurationItem(RdProjectConfiguration name, RdProjectConfiguration baseName)
    {
      if (name == null) throw new ArgumentNullException("name");
      
      Name = name;
      BaseName = baseName;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAddConfigurationItem) obj);
    }
    
    public bool Equals(RdAddConfigurationItem other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The static object.Equals treats two nulls as equal, so items that both lack a base compare
      // equal when their names match.
      return Equals(Name, other.Name) && Equals(BaseName, other.BaseName);
    }
    
    /// <summary>
    /// Starting from 0: first the name's hash n, then n*31 plus the base's hash, or plus 0 when the
    /// base is null. For example, with name hash 5 and no base, the result is 155.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + Name.GetHashCode();
        hash = hash * 31 + (BaseName != null ? BaseName.GetHashCode() : 0);
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdAddConfigurationItem (");
      using(printer.IndentCookie()) {
        printer.Print("name = "); Name.PrintEx(printer); printer.Println();
        printer.Print("baseName = "); BaseName.PrintEx(printer); printer.Println();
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
    /// Nullable wrapper around the configuration reader, used only for the optional base.
    /// </summary>
    public static CtxReadDelegate<RdProjectConfiguration>  ReadRdProjectConfigurationNullable = Serializers.NullableClass(RdProjectConfiguration.Read);
    
    
    /// <summary>
    /// Reads the required configuration with the plain reader and the optional one through the
    /// nullable wrapper; the order matches Write.
    /// </summary>
    public static CtxReadDelegate<RdAddConfigurationItem>  Read = (ctx, reader) => 
    {
      var name = RdProjectConfiguration.Read(ctx, reader);
      var baseName = ReadRdProjectConfigurationNullable(ctx, reader);
      return new RdAddConfigurationItem(name, baseName);
    };
    

    /// <summary>
    /// Write-side match of the nullable reader; it must pair with it, or the optional field's
    /// layout will not line up.
    /// </summary>
    public static CtxWriteDelegate<RdProjectConfiguration>  WriteRdProjectConfigurationNullable = Serializers.NullableClass(RdProjectConfiguration.Write);
    
    
    /// <summary>
    /// Writes the name plainly, then the base through the nullable wrapper, mirroring Read.
    /// </summary>
    public static CtxWriteDelegate<RdAddConfigurationItem>  Write = (ctx, writer, value) => 
    {
      RdProjectConfiguration.Write(ctx, writer, value.Name);
      WriteRdProjectConfigurationNullable(ctx, writer, value.BaseName);
    };
    #endregion
    
    
  }
}
