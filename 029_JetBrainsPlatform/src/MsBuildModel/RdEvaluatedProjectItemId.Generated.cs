/*
 * Holds an item identity made of an evaluated include string plus the item type kept by the base
 * class, and moves it over the wire with a pair of static delegates. Read and Write must stay in
 * step: both handle EvaluatedInclude first and ItemType second, so reordering one without the
 * other swaps the two strings on the receiving side. Equality and hashing use the same two
 * strings, so equal instances always hash alike.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdEvaluatedProjectItemId : RdProjectItemId
  {
    public string EvaluatedInclude { get; private set; }
    /// <summary>
    /// The values read from the stream pass through the constructor, so its null check on
    /// EvaluatedInclude applies to deserialized data too.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdEvaluatedProjectItemId> Read = (ctx, reader) => 
    {
      var EvaluatedInclude = reader.ReadString();
      var ItemType = reader.ReadString();
      return new RdEvaluatedProjectItemId(EvaluatedInclude, ItemType);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdEvaluatedProjectItemId> Write = (ctx, writer, value) => 
    {
      writer.Write(value.EvaluatedInclude);
      writer.Write(value.ItemType);
    };
    
    public RdEvaluatedProjectItemId(string evaluatedInclude, string itemType) : base(itemType)
    {
      if (evaluatedInclude == null) throw new System.ArgumentNullException("evaluatedInclude");
      
      EvaluatedInclude = evaluatedInclude;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      // This compares exact runtime types rather than assignability, so an instance of another
      // RdProjectItemId subclass never equals this one, even when the shared ItemType matches.
      return obj.GetType() == GetType() && Equals((RdEvaluatedProjectItemId)obj);
    }
    
    public bool Equals(RdEvaluatedProjectItemId other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      return EvaluatedInclude == other.EvaluatedInclude && ItemType == other.ItemType;
    }
    
    
    public override int GetHashCode()
    {
      // The hash starts at 0 and folds in each field as hash*31+fieldHash. The unchecked block
      // lets overflow wrap instead of throw. For example, field hashes 5 and 7 give (0*31+5)*31+7
      // = 162.
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + EvaluatedInclude.GetHashCode();
        hash = hash * 31 + ItemType.GetHashCode();
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdEvaluatedProjectItemId (");
      using (printer.IndentCookie())
      {
        printer.Print("evaluatedInclude = "); EvaluatedInclude.PrintEx(printer); printer.Println();
        printer.Print("itemType = "); ItemType.PrintEx(printer); printer.Println();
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
