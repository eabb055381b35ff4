/*
 * Carries one required RdProjectFileContent as a response payload, serialized by delegating
 * straight to that type's Read and Write with no extra framing. The constructor rejects null, so
 * ProjectFile is always set, which is why GetHashCode can call it without a null guard. Equality
 * compares the content with object.Equals, so it depends on RdProjectFileContent's own Equals.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdGetProjectFileResult : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdGetProjectFileResult>
  {
    public RdProjectFileContent ProjectFile { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdGetProjectFileResult> Read = (ctx, reader) => 
    {
      // Nothing else is read, so the wire form is exactly the content's own form. Adding a field
      // here requires the matching change in Write.
      var ProjectFile = RdProjectFileContent.Read(ctx, reader);
      return new RdGetProjectFileResult(ProjectFile);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdGetProjectFileResult> Write = (ctx, writer, value) => 
    {
      RdProjectFileContent.Write(ctx, writer, value.ProjectFile);
    };
    
    public RdGetProjectFileResult(RdProjectFileContent projectFile)
    {
      if (projectFile == null) throw new System.ArgumentNullException("projectFile");
      
      ProjectFile = projectFile;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdGetProjectFileResult)obj);
    }
    
    public bool Equals(RdGetProjectFileResult other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      return object.Equals(ProjectFile, other.ProjectFile);
    }
    
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        // With only one field, the result is 0*31+h = h, which is the content's own hash.
        hash = hash * 31 + ProjectFile.GetHashCode();
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdGetProjectFileResult (");
      using (printer.IndentCookie())
      {
        printer.Print("projectFile = "); ProjectFile.PrintEx(printer); printer.Println();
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
