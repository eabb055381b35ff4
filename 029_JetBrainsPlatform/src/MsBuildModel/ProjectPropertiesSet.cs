/*
 * Wraps a list of project properties, the reply type of the session's properties endpoint, with
 * value equality, hashing, printing and serializers. Equality is order-sensitive, and the list
 * reference is kept as passed in. On the wire the object is nothing but the list.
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
  /// <p>Property set in the project.</p>
  /// </summary>
  public class ProjectPropertiesSet : IPrintable, IEquatable<ProjectPropertiesSet>
  {
    public List<RdProjectProperty> ProjectProperties {get; private set; }
    
    /// <summary>
    /// Null throws ArgumentNullException; an empty list is a valid, empty result.
    /// </summary>
    public ProjectPropertiesSet(List<RdProjectProperty> projectProperties)
    {
      if (projectProperties == null) throw new ArgumentNullException("projectProperties");
      
      ProjectProperties = projectProperties;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((ProjectPropertiesSet) obj);
    }
    
    public bool Equals(ProjectPropertiesSet other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Pairwise, order-sensitive comparison using each property's Equals; two empty lists compare
      // equal.
      return ProjectProperties.SequenceEqual(other.ProjectProperties);
    }
    
    /// <summary>
    /// With the seed at 0, the single step gives 0*31 + c, so the result is just the collection
    /// hash c of the list.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + CollectionUtil.GetHashCode(ProjectProperties);
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("ProjectPropertiesSet (");
      using(printer.IndentCookie()) {
        printer.Print("projectProperties = "); ProjectProperties.PrintEx(printer); printer.Println();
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
    /// List reader built from the property element reader.
    /// </summary>
    public static CtxReadDelegate<List<RdProjectProperty>>  ReadRdProjectPropertyList = Serializers.List(RdProjectProperty.Read);
    
    
    /// <summary>
    /// Reads only the list; the constructor then rejects a null list.
    /// </summary>
    public static CtxReadDelegate<ProjectPropertiesSet>  Read = (ctx, reader) => 
    {
      var projectProperties = ReadRdProjectPropertyList(ctx, reader);
      return new ProjectPropertiesSet(projectProperties);
    };
    

    public static CtxWriteDelegate<List<RdProjectProperty>>  WriteRdProjectPropertyList = Serializers.List(RdProjectProperty.Write);
    
    
    /// <summary>
    /// Writes just the list. No header or field count precedes it, so Read must consume exactly
    /// this layout.
    /// </summary>
    public static CtxWriteDelegate<ProjectPropertiesSet>  Write = (ctx, writer, value) => 
    {
      WriteRdProjectPropertyList(ctx, writer, value.ProjectProperties);
    };
    #endregion
    
    
  }
}
