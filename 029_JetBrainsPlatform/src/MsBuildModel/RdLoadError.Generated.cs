/*
 * Describes a load failure: a required message text, optional task, target and file names, and a
 * line and column position. Read and Write must match field for field. The three optional strings
 * go through the ReadStringNullable and WriteStringNullable delegates declared at the end of the
 * class, while PresentableTest uses the plain string calls. Equality, hashing and printing cover
 * all six fields; the optional strings are compared with object.Equals and hashed as 0 when null.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdLoadError : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdLoadError>
  {
    public string PresentableTest { get; private set; }
    public string TaskName { get; private set; }
    public string TargetName { get; private set; }
    public string FileName { get; private set; }
    /// <summary>
    /// Line and column are stored without any range check, so the class itself places no bound on
    /// them.
    /// </summary>
    public int LineNumber { get; private set; }
    public int ColumnNumber { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdLoadError> Read = (ctx, reader) => 
    {
      var PresentableTest = reader.ReadString();
      // The nullable reader is a static field declared after Read. It is looked up only when the
      // lambda runs, and by then type initialization has already assigned it.
      var TaskName = ReadStringNullable(ctx, reader);
      var TargetName = ReadStringNullable(ctx, reader);
      var FileName = ReadStringNullable(ctx, reader);
      var LineNumber = reader.ReadInt();
      var ColumnNumber = reader.ReadInt();
      return new RdLoadError(PresentableTest, TaskName, TargetName, FileName, LineNumber, ColumnNumber);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdLoadError> Write = (ctx, writer, value) => 
    {
      // The written sequence is a string, three nullable strings, then two ints. It must match
      // Read exactly, since the stream carries no field names.
      writer.Write(value.PresentableTest);
      WriteStringNullable(ctx, writer, value.TaskName);
      WriteStringNullable(ctx, writer, value.TargetName);
      WriteStringNullable(ctx, writer, value.FileName);
      writer.Write(value.LineNumber);
      writer.Write(value.ColumnNumber);
    };
    
    public RdLoadError(string presentableTest, string taskName, string targetName, string fileName, int lineNumber, int columnNumber)
    {
      // Only the message text is mandatory. The three names may be null, and the two numbers are
      // not checked.
      if (presentableTest == null) throw new System.ArgumentNullException("presentableTest");
      
      PresentableTest = presentableTest;
      TaskName = taskName;
      TargetName = targetName;
      FileName = fileName;
      LineNumber = lineNumber;
      ColumnNumber = columnNumber;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdLoadError)obj);
    }
    
    public bool Equals(RdLoadError other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      return PresentableTest == other.PresentableTest && object.Equals(TaskName, other.TaskName) && object.Equals(TargetName, other.TargetName) && object.Equals(FileName, other.FileName) && LineNumber == other.LineNumber && ColumnNumber == other.ColumnNumber;
    }
    
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + PresentableTest.GetHashCode();
        // A null name contributes 0, which keeps the hash defined for the optional fields.
        // PresentableTest is hashed directly because the constructor guarantees it is non-null.
        hash = hash * 31 + (TaskName != null ? TaskName.GetHashCode() : 0);
        hash = hash * 31 + (TargetName != null ? TargetName.GetHashCode() : 0);
        hash = hash * 31 + (FileName != null ? FileName.GetHashCode() : 0);
        // int.GetHashCode returns the value itself, so LineNumber 12 adds exactly 12 after the
        // running total is multiplied by 31.
        hash = hash * 31 + LineNumber.GetHashCode();
        hash = hash * 31 + ColumnNumber.GetHashCode();
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdLoadError (");
      using (printer.IndentCookie())
      {
        printer.Print("presentableTest = "); PresentableTest.PrintEx(printer); printer.Println();
        printer.Print("taskName = "); TaskName.PrintEx(printer); printer.Println();
        printer.Print("targetName = "); TargetName.PrintEx(printer); printer.Println();
        printer.Print("fileName = "); FileName.PrintEx(printer); printer.Println();
        printer.Print("lineNumber = "); LineNumber.PrintEx(printer); printer.Println();
        printer.Print("columnNumber = "); ColumnNumber.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new JetBrains.Platform.RdFramework.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    /// <summary>
    /// Wraps the plain string serializers so that null can be written and read back. In this class
    /// they serve the three optional name fields.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<string> ReadStringNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableClass<string>(JetBrains.Platform.RdFramework.Impl.Serializers.ReadString);
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<string> WriteStringNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableClass<string>(JetBrains.Platform.RdFramework.Impl.Serializers.WriteString);
    
  }
}
