/*
 * Describes one project to build over the rd protocol: its id, its path and a list of input
 * properties. The static list delegates are built once from RdInputProperty's own Read and Write
 * and are used inside this type's Read and Write, which handle id, path and properties in that
 * order. All three arguments are required. Equality compares the properties in order, element by
 * element, and the hash code folds in a hash of the whole list.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  /// <summary>
  /// One project to build in a build session, with the properties that override the session's.
  /// </summary>
  public class RdBuildRequest : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdBuildRequest>
  {
    public RdProjectId Id { get; private set; }
    public string Path { get; private set; }
    public System.Collections.Generic.List<RdInputProperty> Properties { get; private set; }
    /// <summary>
    /// Built once when the type is initialised by wrapping the element delegates, so every request
    /// reuses the same list serializers.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<System.Collections.Generic.List<RdInputProperty>> ReadRdInputPropertyList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(RdInputProperty.Read);
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<System.Collections.Generic.List<RdInputProperty>> WriteRdInputPropertyList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(RdInputProperty.Write);
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdBuildRequest> Read = (ctx, reader) => 
    {
      // Order must match Write: project id, then path, then the property list; the id and list use
      // their own delegates.
      var Id = RdProjectId.Read(ctx, reader);
      var Path = reader.ReadString();
      var Properties = ReadRdInputPropertyList(ctx, reader);
      return new RdBuildRequest(Id, Path, Properties);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdBuildRequest> Write = (ctx, writer, value) => 
    {
      RdProjectId.Write(ctx, writer, value.Id);
      writer.Write(value.Path);
      WriteRdInputPropertyList(ctx, writer, value.Properties);
    };
    
    /// <summary>
    /// All three arguments are required; the list is kept by reference, so a caller that changes it
    /// afterwards changes what this request sends and compares.
    /// </summary>
    public RdBuildRequest(RdProjectId id, string path, System.Collections.Generic.List<RdInputProperty> properties)
    {
      if (id == null) throw new System.ArgumentNullException("id");
      if (path == null) throw new System.ArgumentNullException("path");
      if (properties == null) throw new System.ArgumentNullException("properties");
      
      Id = id;
      Path = path;
      Properties = properties;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdBuildRequest)obj);
    }
    
    public bool Equals(RdBuildRequest other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      // SequenceEqual is order-sensitive and uses each element's Equals, so the same properties in
      // a different order make two requests unequal.
      return object.Equals(Id, other.Id) && Path == other.Path && System.Linq.Enumerable.SequenceEqual(Properties, other.Properties);
    }
    
    public override int GetHashCode()
    {
      // Folds id, path and list hashes as hash*31 + part, wrapping on overflow via the unchecked
      // block.
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + Path.GetHashCode();
        hash = hash * 31 + JetBrains.Util.CollectionUtil.GetHashCode(Properties);
      }
      return hash;
    }
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdBuildRequest (");
      using (printer.IndentCookie())
      {
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("path = "); Path.PrintEx(printer); printer.Println();
        // Prints the whole property list through its own PrintEx under the properties label.
        printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new JetBrains.Platform.RdFramework.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
