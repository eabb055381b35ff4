/*
 * Wraps one evaluated include string of a built project's item so it can travel over the rd
 * protocol. Read and Write move that single string, and the constructor rejects null so the other
 * members can use it without checks. Equality is ordinal string equality on the include, and the
 * hash code is the include's own hash. Print and ToString give a labelled form for logs.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  /// <summary>
  /// An item of a built project that the build took as input (its evaluated include).
  /// </summary>
  public class RdBuildProjectItem : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdBuildProjectItem>
  {
    public string EvaluatedInclude { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdBuildProjectItem> Read = (ctx, reader) => 
    {
      // The only field on the stream; Read and Write must stay in step if a second field is ever
      // added.
      var EvaluatedInclude = reader.ReadString();
      return new RdBuildProjectItem(EvaluatedInclude);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdBuildProjectItem> Write = (ctx, writer, value) => 
    {
      writer.Write(value.EvaluatedInclude);
    };
    
    public RdBuildProjectItem(string evaluatedInclude)
    {
      // Null is rejected, so GetHashCode and Print can call methods on EvaluatedInclude directly.
      if (evaluatedInclude == null) throw new System.ArgumentNullException("evaluatedInclude");
      
      EvaluatedInclude = evaluatedInclude;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdBuildProjectItem)obj);
    }
    
    public bool Equals(RdBuildProjectItem other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      // Ordinal, case-sensitive comparison: includes that differ only in letter case or path
      // separator are different items.
      return EvaluatedInclude == other.EvaluatedInclude;
    }
    
    public override int GetHashCode()
    {
      // With one field, hash*31 + include hash starting from 0 is simply the include's own hash.
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + EvaluatedInclude.GetHashCode();
      }
      return hash;
    }
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdBuildProjectItem (");
      using (printer.IndentCookie())
      {
        printer.Print("evaluatedInclude = "); EvaluatedInclude.PrintEx(printer); printer.Println();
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
