/*
 * Carries one extra log file request, a path and a logging level, across the rd protocol between
 * the tool and the build worker. Read and Write are paired static delegates that must process the
 * fields in the same order: the path string, then the level as an int. The constructor rejects a
 * null path. Equals and GetHashCode compare by value, and Print feeds both the multi-line and the
 * single-line ToString forms.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  /// <summary>
  /// An extra log file that the tool asks the worker to write, with its level.
  /// </summary>
  public class RdAdditionalLogger : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdAdditionalLogger>
  {
    public string Path { get; private set; }
    public RdLoggingLevel LoggingLevel { get; private set; }
    /// <summary>
    /// Reads fields in exactly the order Write emits them; swapping either side desynchronises
    /// every later value on the stream.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdAdditionalLogger> Read = (ctx, reader) => 
    {
      var Path = reader.ReadString();
      // The enum is sent as its int value with no range check, so a number with no named member
      // still becomes an RdLoggingLevel.
      var LoggingLevel = (RdLoggingLevel)reader.ReadInt();
      return new RdAdditionalLogger(Path, LoggingLevel);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdAdditionalLogger> Write = (ctx, writer, value) => 
    {
      writer.Write(value.Path);
      writer.Write((int) value.LoggingLevel);
    };
    
    public RdAdditionalLogger(string path, RdLoggingLevel loggingLevel)
    {
      // Path is required; a null here throws before any field is set, which also lets GetHashCode
      // call Path.GetHashCode without a null test.
      if (path == null) throw new System.ArgumentNullException("path");
      
      Path = path;
      LoggingLevel = loggingLevel;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      // Requires the exact same runtime type, so a subclass instance never equals a base instance
      // even with the same fields.
      return obj.GetType() == GetType() && Equals((RdAdditionalLogger)obj);
    }
    
    public bool Equals(RdAdditionalLogger other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      return Path == other.Path && LoggingLevel == other.LoggingLevel;
    }
    
    public override int GetHashCode()
    {
      // Combines the fields as hash*31 + field: a path hashing to 7 with level 2 gives
      // (0*31+7)*31+2 = 219. The unchecked block lets large values wrap instead of throwing.
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + Path.GetHashCode();
        hash = hash * 31 + (int) LoggingLevel;
      }
      return hash;
    }
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdAdditionalLogger (");
      using (printer.IndentCookie())
      {
        printer.Print("path = "); Path.PrintEx(printer); printer.Println();
        printer.Print("loggingLevel = "); LoggingLevel.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      // Print writes the same fields through a single-line printer, so ToString gives a one-line
      // form.
      var printer = new JetBrains.Platform.RdFramework.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
