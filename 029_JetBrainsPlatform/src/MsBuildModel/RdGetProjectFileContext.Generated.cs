/*
 * Wraps an optional import-project identifier as a request context for the rd serialization layer.
 * ImportProject may be null: the constructor does not check it, and the read and write delegates
 * wrap RdProjectImportId's serializers with SerializersEx.NullableClass so that an absent value
 * can cross the wire. Equality, hashing and printing all go through this single ImportProject
 * field.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdGetProjectFileContext : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdGetProjectFileContext>
  {
    public RdProjectImportId ImportProject { get; private set; }
    /// <summary>
    /// Adapts RdProjectImportId.Read into a reader that also accepts an absent value, which is what
    /// allows ImportProject to be null after deserialization.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdProjectImportId> ReadRdProjectImportIdNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableClass<RdProjectImportId>(RdProjectImportId.Read);
    
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdGetProjectFileContext> Read = (ctx, reader) => 
    {
      var ImportProject = ReadRdProjectImportIdNullable(ctx, reader);
      return new RdGetProjectFileContext(ImportProject);
    };
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdProjectImportId> WriteRdProjectImportIdNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableClass<RdProjectImportId>(RdProjectImportId.Write);
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdGetProjectFileContext> Write = (ctx, writer, value) => 
    {
      WriteRdProjectImportIdNullable(ctx, writer, value.ImportProject);
    };
    
    /// <summary>
    /// Accepts null, because a null ImportProject is a valid state that the nullable serializers,
    /// Equals and GetHashCode all handle.
    /// </summary>
    public RdGetProjectFileContext(RdProjectImportId importProject)
    {
      
      ImportProject = importProject;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdGetProjectFileContext)obj);
    }
    
    public bool Equals(RdGetProjectFileContext other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      // object.Equals treats two nulls as equal and a null paired with a non-null as unequal.
      // Otherwise it defers to RdProjectImportId's own Equals.
      return object.Equals(ImportProject, other.ImportProject);
    }
    
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        // A null ImportProject contributes 0, so an empty context hashes to 0*31+0 = 0. This
        // matches the equality rule that two empty contexts are equal.
        hash = hash * 31 + (ImportProject != null ? ImportProject.GetHashCode() : 0);
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdGetProjectFileContext (");
      using (printer.IndentCookie())
      {
        printer.Print("importProject = "); ImportProject.PrintEx(printer); printer.Println();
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
