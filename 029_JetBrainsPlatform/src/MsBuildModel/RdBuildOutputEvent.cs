/*
 * Carries one line of build output and its kind across the rd protocol. Read and Write handle the
 * kind as an int first and the message second, and must keep that order in step. The message may
 * be null: the constructor does not check it, and the equality and hash code both allow for it.
 * ToString is the single-line form of Print.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  /// <summary>
  /// A line of build output and its kind.
  /// </summary>
  public class RdBuildOutputEvent : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdBuildOutputEvent>
  {
    public RdOutputEventType Type { get; private set; }
    public string Message { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdBuildOutputEvent> Read = (ctx, reader) => 
    {
      // The kind travels as an int and is cast back without a range check, so an unknown number
      // still yields an RdOutputEventType value.
      var Type = (RdOutputEventType)reader.ReadInt();
      var Message = reader.ReadString();
      return new RdBuildOutputEvent(Type, Message);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdBuildOutputEvent> Write = (ctx, writer, value) => 
    {
      writer.Write((int) value.Type);
      writer.Write(value.Message);
    };
    
    /// <summary>
    /// Neither argument is checked, so a null message is a valid value.
    /// </summary>
    public RdBuildOutputEvent(RdOutputEventType type, string message)
    {
      Type = type;
      Message = message;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdBuildOutputEvent)obj);
    }
    
    public bool Equals(RdBuildOutputEvent other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      // Compares the message ordinally with ==, so two events with a null message and the same
      // kind are equal.
      return Type == other.Type && Message == other.Message;
    }
    
    public override int GetHashCode()
    {
      // Example: kind 1 and a null message give (0*31+1)*31+0 = 31; the unchecked block lets
      // larger values wrap.
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + (int) Type;
        hash = hash * 31 + (Message != null ? Message.GetHashCode() : 0);
      }
      return hash;
    }
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdBuildOutputEvent (");
      using (printer.IndentCookie())
      {
        printer.Print("type = "); Type.PrintEx(printer); printer.Println();
        printer.Print("message = "); Message.PrintEx(printer); printer.Println();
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
