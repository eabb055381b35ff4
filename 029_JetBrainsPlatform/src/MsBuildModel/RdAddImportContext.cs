/*
 * Describes where and how to add an import: a required project string, an optional label and
 * condition, and a location enum, with value equality, hashing, printing and serializers. On the
 * wire it is the project string, the two strings through a nullable wrapper, and the enum as its
 * int value. Equality and the hash cover all four fields, and null label or condition values are
 * handled explicitly.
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
  public class RdAddImportContext : IPrintable, IEquatable<RdAddImportContext>
  {
    public string Project {get; private set; }
    public string Label {get; private set; }
    public string Condition {get; private set; }
    public RdAddImportLocation Location {get; private set; }
    
    /// <summary>
    /// Only the project is checked for null. Label and condition may be null, and location is an
    /// enum, so it always has a value.
    /// </summary>
    public RdAddImportContext(string project, string label, string condition, RdAddImportLocation location)
    {
      if (project == null) throw new ArgumentNullException("project");
      
      Project = project;
      Label = label;
      Condition = condition;
      Location = location;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAddImportContext) obj);
    }
    
    public bool Equals(RdAddImportContext other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Project uses ordinal string equality. Label and condition go through object.Equals, so two
      // nulls count as equal. Location compares the enum values.
      return Project == other.Project && Equals(Label, other.Label) && Equals(Condition, other.Condition) && Location == other.Location;
    }
    
    /// <summary>
    /// Each step multiplies by 31 and adds the next field, with 0 for a null string and the enum's
    /// int value for location. With project hash p, null label and condition, and location value 1,
    /// the result is p*29791 + 1, wrapping on overflow.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + Project.GetHashCode();
        hash = hash * 31 + (Label != null ? Label.GetHashCode() : 0);
        hash = hash * 31 + (Condition != null ? Condition.GetHashCode() : 0);
        hash = hash * 31 + (int) Location;
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdAddImportContext (");
      using(printer.IndentCookie()) {
        printer.Print("project = "); Project.PrintEx(printer); printer.Println();
        printer.Print("label = "); Label.PrintEx(printer); printer.Println();
        printer.Print("condition = "); Condition.PrintEx(printer); printer.Println();
        printer.Print("location = "); Location.PrintEx(printer); printer.Println();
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
    /// Reader that allows a null string; used for the optional label and condition.
    /// </summary>
    public static CtxReadDelegate<string>  ReadStringNullable = Serializers.NullableClass(Serializers.ReadString);
    
    
    /// <summary>
    /// Reads the fields in the order Write emits them. The enum is rebuilt from a raw int, and a C#
    /// cast does not check that the int names a defined member.
    /// </summary>
    public static CtxReadDelegate<RdAddImportContext>  Read = (ctx, reader) => 
    {
      var project = reader.ReadString();
      var label = ReadStringNullable(ctx, reader);
      var condition = ReadStringNullable(ctx, reader);
      var location = (RdAddImportLocation)reader.ReadInt();
      return new RdAddImportContext(project, label, condition, location);
    };
    

    /// <summary>
    /// Write-side match of the nullable string reader.
    /// </summary>
    public static CtxWriteDelegate<string>  WriteStringNullable = Serializers.NullableClass(Serializers.WriteString);
    
    
    /// <summary>
    /// Writes the project plainly, the two optional strings through the nullable writer, then the
    /// location's int value.
    /// </summary>
    public static CtxWriteDelegate<RdAddImportContext>  Write = (ctx, writer, value) => 
    {
      writer.Write(value.Project);
      WriteStringNullable(ctx, writer, value.Label);
      WriteStringNullable(ctx, writer, value.Condition);
      writer.Write((int)value.Location);
    };
    #endregion
    
    
  }
}
