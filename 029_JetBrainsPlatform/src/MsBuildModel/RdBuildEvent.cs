/*
 * Carries one build diagnostic (its kind, text, project, file, subcategory, span and code) across
 * the rd protocol. Read and Write are paired static delegates that must handle the ten fields in
 * one fixed order. The constructor accepts any value, including null strings. Equals, GetHashCode
 * and Print treat every field, so two events are equal only when all ten match. ToString reuses
 * Print through a single-line printer.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  /// <summary>
  /// An error, warning or message of a build, with the place in the source it points at.
  /// </summary>
  public class RdBuildEvent : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdBuildEvent>
  {
    public RdBuildEventType Type { get; private set; }
    public string Message { get; private set; }
    public string ProjectPath { get; private set; }
    public string File { get; private set; }
    public string Subcategory { get; private set; }
    public int Line { get; private set; }
    public int EndLine { get; private set; }
    public int Col { get; private set; }
    public int EndCol { get; private set; }
    public string Code { get; private set; }
    /// <summary>
    /// Field order on the stream: type, message, projectPath, file, subcategory, line, endLine,
    /// col, endCol, code. Adding or moving a field must change Read and Write together, or every
    /// value after it is read into the wrong field.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdBuildEvent> Read = (ctx, reader) => 
    {
      // The kind travels as an int and is cast back without checking that it names an
      // RdBuildEventType member.
      var Type = (RdBuildEventType)reader.ReadInt();
      var Message = reader.ReadString();
      var ProjectPath = reader.ReadString();
      var File = reader.ReadString();
      var Subcategory = reader.ReadString();
      var Line = reader.ReadInt();
      var EndLine = reader.ReadInt();
      var Col = reader.ReadInt();
      var EndCol = reader.ReadInt();
      var Code = reader.ReadString();
      return new RdBuildEvent(Type, Message, ProjectPath, File, Subcategory, Line, EndLine, Col, EndCol, Code);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdBuildEvent> Write = (ctx, writer, value) => 
    {
      writer.Write((int) value.Type);
      writer.Write(value.Message);
      writer.Write(value.ProjectPath);
      writer.Write(value.File);
      writer.Write(value.Subcategory);
      writer.Write(value.Line);
      writer.Write(value.EndLine);
      writer.Write(value.Col);
      writer.Write(value.EndCol);
      writer.Write(value.Code);
    };
    
    /// <summary>
    /// No argument is checked, so any string may be null; Equals and GetHashCode are written to
    /// accept that.
    /// </summary>
    public RdBuildEvent(RdBuildEventType type, string message, string projectPath, string file, string subcategory, int line, int endLine, int col, int endCol, string code)
    {
      Type = type;
      Message = message;
      ProjectPath = projectPath;
      File = file;
      Subcategory = subcategory;
      Line = line;
      EndLine = endLine;
      Col = col;
      EndCol = endCol;
      Code = code;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdBuildEvent)obj);
    }
    
    public bool Equals(RdBuildEvent other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      // String fields compare with ==, which is ordinal and treats two nulls as equal, so an event
      // with no file equals another with no file when the rest matches.
      return Type == other.Type && Message == other.Message && ProjectPath == other.ProjectPath && File == other.File && Subcategory == other.Subcategory && Line == other.Line && EndLine == other.EndLine && Col == other.Col && EndCol == other.EndCol && Code == other.Code;
    }
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + (int) Type;
        hash = hash * 31 + (Message != null ? Message.GetHashCode() : 0);
        hash = hash * 31 + (ProjectPath != null ? ProjectPath.GetHashCode() : 0);
        hash = hash * 31 + (File != null ? File.GetHashCode() : 0);
        hash = hash * 31 + (Subcategory != null ? Subcategory.GetHashCode() : 0);
        hash = hash * 31 + Line;
        hash = hash * 31 + EndLine;
        hash = hash * 31 + Col;
        hash = hash * 31 + EndCol;
        hash = hash * 31 + (Code != null ? Code.GetHashCode() : 0);
      }
      return hash;
    }
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      // Prints one labelled field per line inside an indented block; ToString sends the same
      // output to a single-line printer.
      printer.Println("RdBuildEvent (");
      using (printer.IndentCookie())
      {
        printer.Print("type = "); Type.PrintEx(printer); printer.Println();
        printer.Print("message = "); Message.PrintEx(printer); printer.Println();
        printer.Print("projectPath = "); ProjectPath.PrintEx(printer); printer.Println();
        printer.Print("file = "); File.PrintEx(printer); printer.Println();
        printer.Print("subcategory = "); Subcategory.PrintEx(printer); printer.Println();
        printer.Print("line = "); Line.PrintEx(printer); printer.Println();
        printer.Print("endLine = "); EndLine.PrintEx(printer); printer.Println();
        printer.Print("col = "); Col.PrintEx(printer); printer.Println();
        printer.Print("endCol = "); EndCol.PrintEx(printer); printer.Println();
        printer.Print("code = "); Code.PrintEx(printer); printer.Println();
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
