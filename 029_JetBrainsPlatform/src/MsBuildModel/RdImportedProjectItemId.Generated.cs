/*
 * Identifies an item by its unevaluated include text and the imported project file it comes from,
 * plus the item type held in the base class. The static Read and Write delegates process the
 * fields in a fixed order: UnevaluatedInclude, then ImportProjectFile, then ItemType. Each
 * delegate must mirror the other for a value to survive a round trip. All three strings are
 * non-null after construction, which the equality and hash methods rely on.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdImportedProjectItemId : RdProjectItemId
  {
    public string UnevaluatedInclude { get; private set; }
    public string ImportProjectFile { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdImportedProjectItemId> Read = (ctx, reader) => 
    {
      var UnevaluatedInclude = reader.ReadString();
      var ImportProjectFile = reader.ReadString();
      // ItemType comes last on the wire even though it is the base constructor's argument. The
      // stream order is independent of the constructor's parameter order.
      var ItemType = reader.ReadString();
      return new RdImportedProjectItemId(UnevaluatedInclude, ImportProjectFile, ItemType);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdImportedProjectItemId> Write = (ctx, writer, value) => 
    {
      writer.Write(value.UnevaluatedInclude);
      writer.Write(value.ImportProjectFile);
      writer.Write(value.ItemType);
    };
    
    public RdImportedProjectItemId(string unevaluatedInclude, string importProjectFile, string itemType) : base(itemType)
    {
      // Both of this class's own strings are required. A null for either one throws before any
      // property of this class is assigned.
      if (unevaluatedInclude == null) throw new System.ArgumentNullException("unevaluatedInclude");
      if (importProjectFile == null) throw new System.ArgumentNullException("importProjectFile");
      
      UnevaluatedInclude = unevaluatedInclude;
      ImportProjectFile = importProjectFile;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      // Because this requires the exact same runtime type, an RdEvaluatedProjectItemId with the
      // same ItemType never equals this instance.
      return obj.GetType() == GetType() && Equals((RdImportedProjectItemId)obj);
    }
    
    public bool Equals(RdImportedProjectItemId other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      return UnevaluatedInclude == other.UnevaluatedInclude && ImportProjectFile == other.ImportProjectFile && ItemType == other.ItemType;
    }
    
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        // Three rounds of hash*31 give a*961 + b*31 + c for field hashes a, b and c. For example,
        // hashes 1, 2 and 3 give 1026.
        hash = hash * 31 + UnevaluatedInclude.GetHashCode();
        hash = hash * 31 + ImportProjectFile.GetHashCode();
        hash = hash * 31 + ItemType.GetHashCode();
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdImportedProjectItemId (");
      using (printer.IndentCookie())
      {
        printer.Print("unevaluatedInclude = "); UnevaluatedInclude.PrintEx(printer); printer.Println();
        printer.Print("importProjectFile = "); ImportProjectFile.PrintEx(printer); printer.Println();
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
