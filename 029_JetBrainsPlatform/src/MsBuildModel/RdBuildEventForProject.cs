/*
 * Ties a build event to the id of the project it belongs to so both travel as one rd protocol
 * value. Read and Write serialise the project id first and the event second by calling those
 * types' own delegates, so the nested layouts stay defined in one place. Both parts are required,
 * which lets Equals, GetHashCode and Print use them without null checks. Equality and hashing are
 * by value and delegate to the parts.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  /// <summary>
  /// Pairs a build event with the project that produced it; both are required.
  /// </summary>
  public class RdBuildEventForProject : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdBuildEventForProject>
  {
    public RdProjectId Id { get; private set; }
    public RdBuildEvent BuildEvent { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdBuildEventForProject> Read = (ctx, reader) => 
    {
      // Order must match Write: project id, then the event; each part reads its own fields through
      // its own Read delegate.
      var Id = RdProjectId.Read(ctx, reader);
      var BuildEvent = RdBuildEvent.Read(ctx, reader);
      return new RdBuildEventForProject(Id, BuildEvent);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdBuildEventForProject> Write = (ctx, writer, value) => 
    {
      RdProjectId.Write(ctx, writer, value.Id);
      RdBuildEvent.Write(ctx, writer, value.BuildEvent);
    };
    
    public RdBuildEventForProject(RdProjectId id, RdBuildEvent buildEvent)
    {
      // Both arguments are checked here so that GetHashCode and Print can call members on Id and
      // BuildEvent directly.
      if (id == null) throw new System.ArgumentNullException("id");
      if (buildEvent == null) throw new System.ArgumentNullException("buildEvent");
      
      Id = id;
      BuildEvent = buildEvent;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdBuildEventForProject)obj);
    }
    
    public bool Equals(RdBuildEventForProject other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      // object.Equals calls the parts' overridden Equals, so two wrappers match when their ids and
      // events match by value, not by reference.
      return object.Equals(Id, other.Id) && object.Equals(BuildEvent, other.BuildEvent);
    }
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        // Combines the parts' own hashes as (0*31 + idHash)*31 + eventHash, wrapping on overflow;
        // it is consistent with Equals only while the parts' hashes follow their Equals.
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + BuildEvent.GetHashCode();
      }
      return hash;
    }
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdBuildEventForProject (");
      using (printer.IndentCookie())
      {
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("buildEvent = "); BuildEvent.PrintEx(printer); printer.Println();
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
