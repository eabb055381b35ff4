/*
 * Holds five optional copy settings as an immutable value that can be compared, hashed, printed
 * and sent over the Rd protocol: two flags, a retry count, a retry delay in milliseconds and a
 * hard-link flag. Every field is nullable, so null means "not set", and Equals keeps it apart from
 * false or zero. The static Write delegate emits the five fields in declaration order through the
 * nullable bool and int serializers built below. Read consumes them in that same order and
 * rebuilds the object through the public constructor.
 */
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdCopyTaskGlobalProperties : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdCopyTaskGlobalProperties>
  {
    public bool? SkipCopyUnchangedFiles { get; private set; }
    public bool? OverwriteReadOnlyFiles { get; private set; }
    public int? CopyRetryCount { get; private set; }
    public int? CopyRetryDelayMilliseconds { get; private set; }
    public bool? CreateHardLinksForCopyLocalIfPossible { get; private set; }
    
    /// <summary>
    /// Nothing is validated here, so any field may be null, and the two ints accept any value,
    /// including zero and negatives.
    /// </summary>
    public RdCopyTaskGlobalProperties(bool? skipCopyUnchangedFiles, bool? overwriteReadOnlyFiles, int? copyRetryCount, int? copyRetryDelayMilliseconds, bool? createHardLinksForCopyLocalIfPossible)
    {
      SkipCopyUnchangedFiles = skipCopyUnchangedFiles;
      OverwriteReadOnlyFiles = overwriteReadOnlyFiles;
      CopyRetryCount = copyRetryCount;
      CopyRetryDelayMilliseconds = copyRetryDelayMilliseconds;
      CreateHardLinksForCopyLocalIfPossible = createHardLinksForCopyLocalIfPossible;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdCopyTaskGlobalProperties) obj);
    }
    
    public bool Equals(RdCopyTaskGlobalProperties other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Nullable<T>.Equals treats two nulls as equal and null against a value as unequal, so an
      // unset flag never equals false and an unset count never equals 0.
      return SkipCopyUnchangedFiles.Equals(other.SkipCopyUnchangedFiles) && OverwriteReadOnlyFiles.Equals(other.OverwriteReadOnlyFiles) && CopyRetryCount.Equals(other.CopyRetryCount) && CopyRetryDelayMilliseconds.Equals(other.CopyRetryDelayMilliseconds) && CreateHardLinksForCopyLocalIfPossible.Equals(other.CreateHardLinksForCopyLocalIfPossible);
    }
    
    public override int GetHashCode()
    {
      // unchecked lets the repeated *31 products wrap around instead of throwing if the project
      // builds in a checked context.
      unchecked
      {
        int __r = 0;
        // Fields fold in declaration order as r = r*31 + h, where true hashes to 1, false to 0, an
        // int to itself and null to 0. With SkipCopyUnchangedFiles = true and the rest null, r
        // runs 1, 31, 961, 29791, 923521. A null and a false in the same slot therefore hash
        // alike, though Equals still tells them apart.
        __r = __r * 31 + (SkipCopyUnchangedFiles != null ? SkipCopyUnchangedFiles.GetHashCode() : 0);
        __r = __r * 31 + (OverwriteReadOnlyFiles != null ? OverwriteReadOnlyFiles.GetHashCode() : 0);
        __r = __r * 31 + (CopyRetryCount != null ? CopyRetryCount.GetHashCode() : 0);
        __r = __r * 31 + (CopyRetryDelayMilliseconds != null ? CopyRetryDelayMilliseconds.GetHashCode() : 0);
        __r = __r * 31 + (CreateHardLinksForCopyLocalIfPossible != null ? CreateHardLinksForCopyLocalIfPossible.GetHashCode() : 0);
        return __r;
      }
    }
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      // The header ends with Println so each field gets its own indented line. The indent cookie
      // is disposed before the closing parenthesis, so ")" prints at the outer level.
      printer.Println("RdCopyTaskGlobalProperties (");
      using (printer.IndentCookie())
      {
        printer.Print("skipCopyUnchangedFiles = "); SkipCopyUnchangedFiles.PrintEx(printer); printer.Println();
        printer.Print("overwriteReadOnlyFiles = "); OverwriteReadOnlyFiles.PrintEx(printer); printer.Println();
        printer.Print("copyRetryCount = "); CopyRetryCount.PrintEx(printer); printer.Println();
        printer.Print("copyRetryDelayMilliseconds = "); CopyRetryDelayMilliseconds.PrintEx(printer); printer.Println();
        printer.Print("createHardLinksForCopyLocalIfPossible = "); CreateHardLinksForCopyLocalIfPossible.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    public override string ToString()
    {
      // Runs the same Print through a single-line printer, so ToString shows the same field labels
      // as the multi-line form.
      var printer = new JetBrains.Platform.RdFramework.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    
    /// <summary>
    /// Adapts the plain bool reader to bool?, the shape that all three flag properties need.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<bool?> ReadBoolNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableStruct(JetBrains.Platform.RdFramework.Impl.Serializers.ReadBool);
    
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<int?> ReadIntNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableStruct(JetBrains.Platform.RdFramework.Impl.Serializers.ReadInt);
    
    /// <summary>
    /// Fields are read by position with no labels, so this order must stay identical to Write or
    /// values land in the wrong properties.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdCopyTaskGlobalProperties> Read = (ctx, reader) =>
    {
      var skipCopyUnchangedFiles  = ReadBoolNullable(ctx, reader);
      var overwriteReadOnlyFiles  = ReadBoolNullable(ctx, reader);
      var copyRetryCount  = ReadIntNullable(ctx, reader);
      var copyRetryDelayMilliseconds  = ReadIntNullable(ctx, reader);
      var createHardLinksForCopyLocalIfPossible  = ReadBoolNullable(ctx, reader);
      return new RdCopyTaskGlobalProperties(skipCopyUnchangedFiles ,overwriteReadOnlyFiles ,copyRetryCount ,copyRetryDelayMilliseconds ,createHardLinksForCopyLocalIfPossible);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<bool?> WriteBoolNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableStruct(JetBrains.Platform.RdFramework.Impl.Serializers.WriteBool);
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<int?> WriteIntNullable = JetBrains.Platform.RdFramework.Impl.SerializersEx.NullableStruct(JetBrains.Platform.RdFramework.Impl.Serializers.WriteInt);
    
    /// <summary>
    /// Dereferences value directly, so a null value throws at the first property access.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdCopyTaskGlobalProperties> Write = (ctx, writer, value) =>
    {
      WriteBoolNullable(ctx, writer, value.SkipCopyUnchangedFiles);
      WriteBoolNullable(ctx, writer, value.OverwriteReadOnlyFiles);
      WriteIntNullable(ctx, writer, value.CopyRetryCount);
      WriteIntNullable(ctx, writer, value.CopyRetryDelayMilliseconds);
      WriteBoolNullable(ctx, writer, value.CreateHardLinksForCopyLocalIfPossible);
    };
  }
}
