/*
 * Pairs a project identifier with one build output event for transfer over the rd protocol. Both
 * parts are required: the constructor rejects null, and Read goes through the constructor.
 * Serialization writes Id and then OutputEvent using each type's own delegates, and equality and
 * hashing defer to those types' Equals and GetHashCode.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdOutputEventForProject : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdOutputEventForProject>
  {
    public RdProjectId Id { get; private set; }
    public RdBuildOutputEvent OutputEvent { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdOutputEventForProject> Read = (ctx, reader) => 
    {
      var Id = RdProjectId.Read(ctx, reader);
      // The event is read right after the id, and Write keeps the same order. Nothing separates
      // the two on the stream, so each type's reader must consume exactly what its writer
      // produced.
      var OutputEvent = RdBuildOutputEvent.Read(ctx, reader);
      return new RdOutputEventForProject(Id, OutputEvent);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdOutputEventForProject> Write = (ctx, writer, value) => 
    {
      RdProjectId.Write(ctx, writer, value.Id);
      RdBuildOutputEvent.Write(ctx, writer, value.OutputEvent);
    };
    
    public RdOutputEventForProject(RdProjectId id, RdBuildOutputEvent outputEvent)
    {
      if (id == null) throw new System.ArgumentNullException("id");
      if (outputEvent == null) throw new System.ArgumentNullException("outputEvent");
      
      Id = id;
      OutputEvent = outputEvent;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdOutputEventForProject)obj);
    }
    
    public bool Equals(RdOutputEventForProject other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      // object.Equals returns true for the same reference and otherwise calls the field's own
      // Equals override. Both fields are non-null after construction.
      return object.Equals(Id, other.Id) && object.Equals(OutputEvent, other.OutputEvent);
    }
    
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        // These direct GetHashCode calls need no null guards because the constructor rejects null
        // for both fields.
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + OutputEvent.GetHashCode();
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdOutputEventForProject (");
      using (printer.IndentCookie())
      {
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("outputEvent = "); OutputEvent.PrintEx(printer); printer.Println();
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
