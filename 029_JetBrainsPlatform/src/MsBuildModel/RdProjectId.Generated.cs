/*
 * Wraps a single integer as a project identifier. It gives value equality, a hash equal to that
 * integer, printing, and a one-int wire format.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;
using JetBrains.Util;
using JetBrains.Util.PersistentMap;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdProjectId : IPrintable, IEquatable<RdProjectId>
  {
    //fields
    public int Id {get; private set;}
    //methods
    public RdProjectId(int id)
    {
      // Any int is accepted, including zero and negative values; nothing is validated.
      Id = id;
    }
    
    
    public override bool Equals(object other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      if (other.GetType() != GetType()) return false;
      return Equals((RdProjectId)other);
    }
    
    public bool Equals(RdProjectId other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // Two identifiers are equal exactly when their integers are equal.
      return  Id == other.Id;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        int __r = 0;
        // Starting from 0, the result is 0*31 plus Id.GetHashCode(), and an int hashes to itself,
        // so Id 42 hashes to 42.
        __r = __r * 31 + Id.GetHashCode();
        return __r;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdProjectId (");
      using (printer.IndentCookie())
      {
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    //serializer.delegate
    public static CtxReadDelegate<RdProjectId> Read = (ctx, reader) => 
    {
      // The identifier travels as a single int, written by the matching Write below.
      int id = reader.ReadInt();
      RdProjectId __value = new RdProjectId(id);
      return __value;
    };
    
    //serializer.delegate
    public static CtxWriteDelegate<RdProjectId> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Id);
    }
    ;
  }
}
