/*
 * Carries one piece of output text with an RdConsoleColor across the rd protocol. The color
 * travels as its underlying int: Write casts it, and Read casts the int back without a range
 * check, so an int with no named member still becomes an RdConsoleColor value. Message must be
 * non-null, while Color can hold any value.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdOutputMessage : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdOutputMessage>
  {
    public string Message { get; private set; }
    public RdConsoleColor Color { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdOutputMessage> Read = (ctx, reader) => 
    {
      var Message = reader.ReadString();
      // The message is read before the color, mirroring Write. The int cast accepts any number the
      // stream carries.
      var Color = (RdConsoleColor)reader.ReadInt();
      return new RdOutputMessage(Message, Color);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdOutputMessage> Write = (ctx, writer, value) => 
    {
      writer.Write(value.Message);
      writer.Write((int) value.Color);
    };
    
    public RdOutputMessage(string message, RdConsoleColor color)
    {
      if (message == null) throw new System.ArgumentNullException("message");
      
      Message = message;
      Color = color;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdOutputMessage)obj);
    }
    
    public bool Equals(RdOutputMessage other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      return Message == other.Message && Color == other.Color;
    }
    
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + Message.GetHashCode();
        // The enum's int value is added directly. For example, a Message hash of 10 and a color
        // value of 4 give 10*31+4 = 314.
        hash = hash * 31 + (int) Color;
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdOutputMessage (");
      using (printer.IndentCookie())
      {
        printer.Print("message = "); Message.PrintEx(printer); printer.Println();
        printer.Print("color = "); Color.PrintEx(printer); printer.Println();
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
