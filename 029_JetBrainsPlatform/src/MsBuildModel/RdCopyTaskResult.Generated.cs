/*
 * Holds an immutable value of eight fields with equality, hashing, printing and Rd serialization.
 * The fields are two flags, an optional error message, three required strings (target name, source
 * and destination) and two timestamps. The constructor rejects null for the three required
 * strings, which leaves ErrorMessage as the only nullable field. GetHashCode relies on that by
 * guarding only ErrorMessage. Read and Write exchange the eight fields by position in declaration
 * order, using a null-aware serializer for ErrorMessage and the plain reader and writer methods
 * for the rest.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdCopyTaskResult : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdCopyTaskResult>
  {
    public bool IsValid { get; private set; }
    public bool Redundant { get; private set; }
    public string ErrorMessage { get; private set; }
    public string TargetName { get; private set; }
    public string Source { get; private set; }
    public string Destination { get; private set; }
    public System.DateTime SourceTimestamp { get; private set; }
    public System.DateTime DestinationTimestamp { get; private set; }
    
    public RdCopyTaskResult(bool isValid, bool redundant, string errorMessage, string targetName, string source, string destination, System.DateTime sourceTimestamp, System.DateTime destinationTimestamp)
    {
      // The null checks run before any assignment, so a rejected call leaves no partly filled
      // object. An empty string still passes.
      if (targetName == null) throw new System.ArgumentNullException("targetName");
      if (source == null) throw new System.ArgumentNullException("source");
      if (destination == null) throw new System.ArgumentNullException("destination");
      IsValid = isValid;
      Redundant = redundant;
      ErrorMessage = errorMessage;
      TargetName = targetName;
      Source = source;
      Destination = destination;
      SourceTimestamp = sourceTimestamp;
      DestinationTimestamp = destinationTimestamp;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdCopyTaskResult) obj);
    }
    
    public bool Equals(RdCopyTaskResult other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // String == compares ordinally and case-sensitively. DateTime == compares only Ticks, so two
      // timestamps with equal ticks but different Kind count as equal.
      return IsValid == other.IsValid && Redundant == other.Redundant && ErrorMessage == other.ErrorMessage && TargetName == other.TargetName && Source == other.Source && Destination == other.Destination && SourceTimestamp == other.SourceTimestamp && DestinationTimestamp == other.DestinationTimestamp;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        int __r = 0;
        __r = __r * 31 + IsValid.GetHashCode();
        __r = __r * 31 + Redundant.GetHashCode();
        __r = __r * 31 + (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0);
        // No null guard is needed here because the constructor guarantees these three strings are
        // non-null.
        __r = __r * 31 + TargetName.GetHashCode();
        __r = __r * 31 + Source.GetHashCode();
        __r = __r * 31 + Destination.GetHashCode();
        // The DateTime hash is computed from its ticks and ignores Kind, just as == does, so
        // values that are equal under Equals also get equal hashes.
        __r = __r * 31 + SourceTimestamp.GetHashCode();
        __r = __r * 31 + DestinationTimestamp.GetHashCode();
        return __r;
      }
    }
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdCopyTaskResult (");
      using (printer.IndentCookie())
      {
        printer.Print("isValid = "); IsValid.PrintEx(printer); printer.Println();
        printer.Print("redundant = "); Redundant.PrintEx(printer); printer.Println();
        printer.Print("errorMessage = "); ErrorMessage.PrintEx(printer); printer.Println();
        printer.Print("targetName = "); TargetName.PrintEx(printer); printer.Println();
        printer.Print("source = "); Source.PrintEx(printer); printer.Println();
        printer.Print("destination = "); Destination.PrintEx(printer); printer.Println();
        printer.Print("sourceTimestamp = "); SourceTimestamp.PrintEx(printer); printer.Println();
        printer.Print("destinationTimestamp = "); DestinationTimestamp.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      // Runs the same Print through a single-line printer and returns that text.
      var printer = new JetBrains.Platform.RdFramework.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    
    /// <summary>
    /// Wraps ReadString so the error message may be absent. The three required strings are read
    /// with reader.ReadString directly.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<string> ReadStringNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableClass(JetBrains.Platform.RdFramework.Impl.Serializers.ReadString);
    
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdCopyTaskResult> Read = (ctx, reader) =>
    {
      // Nothing on the wire labels a field, so this sequence must match Write exactly.
      var isValid = reader.ReadBool();
      var redundant = reader.ReadBool();
      var errorMessage  = ReadStringNullable(ctx, reader);
      var targetName = reader.ReadString();
      var source = reader.ReadString();
      var destination = reader.ReadString();
      var sourceTimestamp = reader.ReadDateTime();
      var destinationTimestamp = reader.ReadDateTime();
      // The constructor rechecks the three required strings, so if any of them decodes as null,
      // Read throws ArgumentNullException here.
      return new RdCopyTaskResult(isValid ,redundant ,errorMessage ,targetName ,source ,destination ,sourceTimestamp ,destinationTimestamp);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<string> WriteStringNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableClass(JetBrains.Platform.RdFramework.Impl.Serializers.WriteString);
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdCopyTaskResult> Write = (ctx, writer, value) =>
    {
      writer.Write(value.IsValid);
      writer.Write(value.Redundant);
      // Only ErrorMessage goes through the nullable writer. The three strings after it are written
      // directly, and the constructor's checks keep them non-null.
      WriteStringNullable(ctx, writer, value.ErrorMessage);
      writer.Write(value.TargetName);
      writer.Write(value.Source);
      writer.Write(value.Destination);
      writer.Write(value.SourceTimestamp);
      writer.Write(value.DestinationTimestamp);
    };
  }
}
