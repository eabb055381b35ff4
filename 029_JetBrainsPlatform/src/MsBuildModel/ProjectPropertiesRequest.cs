/*
 * Carries a location string and a list of input properties for a property evaluation, as a value
 * type with equality, hashing, printing and serializers. Equality and the hash both depend on the
 * order of the list, and the list is stored as given, not copied. Read and Write pass the location
 * first and the list second.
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
  /// <summary>
  /// <p>Request to Evaluate the properties.</p>
  /// </summary>
  public class ProjectPropertiesRequest : IPrintable, IEquatable<ProjectPropertiesRequest>
  {
    public string Location {get; private set; }
    public List<RdInputProperty> Properties {get; private set; }
    
    /// <summary>
    /// Both arguments are required, and null throws ArgumentNullException; an empty list is
    /// accepted.
    /// </summary>
    public ProjectPropertiesRequest(string location, List<RdInputProperty> properties)
    {
      if (location == null) throw new ArgumentNullException("location");
      if (properties == null) throw new ArgumentNullException("properties");
      
      Location = location;
      Properties = properties;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((ProjectPropertiesRequest) obj);
    }
    
    public bool Equals(ProjectPropertiesRequest other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Location uses ordinal string equality. SequenceEqual compares elements pairwise with their
      // own Equals, so the same properties in a different order are unequal.
      return Location == other.Location && Properties.SequenceEqual(other.Properties);
    }
    
    /// <summary>
    /// Starting from 0, the first step leaves just the location hash h, and the second gives h*31 +
    /// c, where c is the list hash. Overflow wraps silently inside unchecked. Because the list is
    /// stored by reference, adding to it later changes this value.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + Location.GetHashCode();
        hash = hash * 31 + CollectionUtil.GetHashCode(Properties);
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("ProjectPropertiesRequest (");
      using(printer.IndentCookie()) {
        printer.Print("location = "); Location.PrintEx(printer); printer.Println();
        printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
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
    /// List reader built from the element reader, which reads the list's elements in turn.
    /// </summary>
    public static CtxReadDelegate<List<RdInputProperty>>  ReadRdInputPropertyList = Serializers.List(RdInputProperty.Read);
    
    
    /// <summary>
    /// Reads the location string, then the property list, matching the order of Write.
    /// </summary>
    public static CtxReadDelegate<ProjectPropertiesRequest>  Read = (ctx, reader) => 
    {
      var location = reader.ReadString();
      var properties = ReadRdInputPropertyList(ctx, reader);
      return new ProjectPropertiesRequest(location, properties);
    };
    

    public static CtxWriteDelegate<List<RdInputProperty>>  WriteRdInputPropertyList = Serializers.List(RdInputProperty.Write);
    
    
    /// <summary>
    /// Writes the location, then the list; the location is not null-wrapped because the constructor
    /// forbids null.
    /// </summary>
    public static CtxWriteDelegate<ProjectPropertiesRequest>  Write = (ctx, writer, value) => 
    {
      writer.Write(value.Location);
      WriteRdInputPropertyList(ctx, writer, value.Properties);
    };
    #endregion
    
    
  }
}
