/*
 * Represents a name/value pair of strings that the rd framework sends between processes. Both
 * strings are mandatory: the constructor throws on null, and because Read rebuilds instances
 * through that constructor, the check also covers values coming off the wire. Equality compares
 * both fields with ordinal string comparison, and the hash combines them in the same order.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdInputProperty : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdInputProperty>
  {
    public string Name { get; private set; }
    public string Value { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdInputProperty> Read = (ctx, reader) => 
    {
      var Name = reader.ReadString();
      // Name is read before Value, and Write emits them in the same order. Swapping the order on
      // one side alone would exchange the two strings on the receiver.
      var Value = reader.ReadString();
      return new RdInputProperty(Name, Value);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdInputProperty> Write = (ctx, writer, value) => 
    {
      writer.Write(value.Name);
      writer.Write(value.Value);
    };
    
    public RdInputProperty(string name, string value)
    {
      if (name == null) throw new System.ArgumentNullException("name");
      if (value == null) throw new System.ArgumentNullException("value");
      
      Name = name;
      Value = value;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdInputProperty)obj);
    }
    
    public bool Equals(RdInputProperty other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      return Name == other.Name && Value == other.Value;
    }
    
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        // Field order matters here. With hashes 1 for "a" and 2 for "b", the pair ("a","b") gives
        // 1*31+2 = 33, while ("b","a") gives 2*31+1 = 63.
        hash = hash * 31 + Name.GetHashCode();
        hash = hash * 31 + Value.GetHashCode();
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdInputProperty (");
      using (printer.IndentCookie())
      {
        printer.Print("name = "); Name.PrintEx(printer); printer.Println();
        printer.Print("value = "); Value.PrintEx(printer); printer.Println();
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
