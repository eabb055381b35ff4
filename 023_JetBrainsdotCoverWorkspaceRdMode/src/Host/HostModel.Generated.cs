/*
 * Two immutable message types each pair a string identifier with either a project node or a
 * solution-folder node so the two travel together over the Rd protocol. Each one rejects null
 * arguments when it is built, compares and hashes by value, and prints itself through a
 * PrettyPrinter. Each also has static Read and Write delegates, which must consume and produce the
 * fields in the same order.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Lifetimes;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Serialization;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  /// <summary>
  /// Two instances are equal when their Id strings match and their ProjectNode values match through
  /// the node's own Equals.
  /// </summary>
  public class UpdateProjectNodeArg : IPrintable, IEquatable<UpdateProjectNodeArg>
  {
    public UpdateProjectNodeArg([NotNull] string id, [NotNull] RdProjectNode projectNode)
    {
      // Both checks run before any property is set, so an instance never holds a null Id or
      // ProjectNode. Read depends on this to reject null fields that come from the stream.
      if (id == null) throw new System.ArgumentNullException("id");
      if (projectNode == null) throw new System.ArgumentNullException("projectNode");
      
      Id = id;
      ProjectNode = projectNode;
    }
    
    
    [NotNull] public string Id { get; private set; }
    [NotNull] public RdProjectNode ProjectNode { get; private set; }
    
    
    //deconstruct
    public void Deconstruct([NotNull] out string id, [NotNull] out RdProjectNode projectNode)
    {
      id = Id;
      projectNode = ProjectNode;
    }
    
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The exact type comparison, rather than an is-check, means an instance of a derived type
      // never equals a base instance, which keeps Equals symmetric.
      if (obj.GetType() != GetType()) return false;
      return Equals((UpdateProjectNodeArg) obj);
    }
    
    public bool Equals(UpdateProjectNodeArg other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return
        ((Id == other.Id)) &&
        Equals(ProjectNode, other.ProjectNode);
    }
    
    public override int GetHashCode()
    {
      // unchecked lets the multiply-add wrap on overflow instead of throwing. If Id hashes to 2
      // and ProjectNode to 5, the result is (0*31+2)*31+5 = 67. The field order matters here, and
      // it follows the fields that Equals compares.
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + ProjectNode.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("UpdateProjectNodeArg (");
      // Disposing the cookie removes the indent again, so the closing parenthesis lines up with
      // the header line.
      using (printer.IndentCookie())
      {
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("projectNode = "); ProjectNode.PrintEx(printer); printer.Println();
      }
      printer.Print(")"); 
    }
    
    public override string ToString()
    {
      // ToString reuses Print with a single-line printer, so ToString and Print always show the
      // same fields.
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();  
    }
    
    
    /// <summary>
    /// Id is read first and the node second. This must mirror Write exactly, because the stream
    /// carries no field names and a swapped order would misread every field after it.
    /// </summary>
    public static CtxReadDelegate<UpdateProjectNodeArg> Read = (ctx, reader) =>
    {
      string id = reader.ReadString();
      RdProjectNode projectNode = RdProjectNode.Read(ctx, reader);
      var res = new UpdateProjectNodeArg(id, projectNode);
      return res;
    };
    
    public static CtxWriteDelegate<UpdateProjectNodeArg> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Id);
      RdProjectNode.Write(ctx, writer, value.ProjectNode);
    };
  }
}
namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  /// <summary>
  /// This class has the same shape as UpdateProjectNodeArg but carries a solution-folder node. Its
  /// null checks, equality, hash and wire order follow the same rules.
  /// </summary>
  public class UpdateSolutionFolderNodeArg : IPrintable, IEquatable<UpdateSolutionFolderNodeArg>
  {
    public UpdateSolutionFolderNodeArg([NotNull] string id, [NotNull] RdSolutionFolderNode solutionFolderNode)
    {
      if (id == null) throw new System.ArgumentNullException("id");
      if (solutionFolderNode == null) throw new System.ArgumentNullException("solutionFolderNode");
      
      Id = id;
      SolutionFolderNode = solutionFolderNode;
    }
    
    
    [NotNull] public string Id { get; private set; }
    [NotNull] public RdSolutionFolderNode SolutionFolderNode { get; private set; }
    
    
    //deconstruct
    public void Deconstruct([NotNull] out string id, [NotNull] out RdSolutionFolderNode solutionFolderNode)
    {
      id = Id;
      solutionFolderNode = SolutionFolderNode;
    }
    
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((UpdateSolutionFolderNodeArg) obj);
    }
    
    public bool Equals(UpdateSolutionFolderNodeArg other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return
        ((Id == other.Id)) &&
        Equals(SolutionFolderNode, other.SolutionFolderNode);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + Id.GetHashCode();
        hash = hash * 31 + SolutionFolderNode.GetHashCode();
        return hash;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("UpdateSolutionFolderNodeArg (");
      using (printer.IndentCookie())
      {
        printer.Print("id = "); Id.PrintEx(printer); printer.Println();
        printer.Print("solutionFolderNode = "); SolutionFolderNode.PrintEx(printer); printer.Println();
      }
      printer.Print(")"); 
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();  
    }
    
    
    public static CtxReadDelegate<UpdateSolutionFolderNodeArg> Read = (ctx, reader) =>
    {
      string id = reader.ReadString();
      RdSolutionFolderNode solutionFolderNode = RdSolutionFolderNode.Read(ctx, reader);
      var res = new UpdateSolutionFolderNodeArg(id, solutionFolderNode);
      return res;
    };
    
    /// <summary>
    /// Id is written first and SolutionFolderNode second, which is the order Read consumes them.
    /// </summary>
    public static CtxWriteDelegate<UpdateSolutionFolderNodeArg> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Id);
      RdSolutionFolderNode.Write(ctx, writer, value.SolutionFolderNode);
    };
  }
}
