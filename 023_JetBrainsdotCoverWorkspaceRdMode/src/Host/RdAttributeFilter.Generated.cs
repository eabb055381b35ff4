/*
 * Describes one attribute-based exclusion as a class mask plus an on/off flag, sent over the Rd
 * wire as a string followed by a bool. Read rebuilds through the constructor, so a null mask fails
 * there just as it does for a local caller. Equality and hashing use both fields, so an enabled
 * filter and a disabled filter with the same mask are different values.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Rd;
using JetBrains.Rd.Base;
using JetBrains.Rd.Impl;
using JetBrains.Rd.Util;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  /// <summary>
  /// <p>An attribute whose members are excluded from coverage: the attribute class mask and whether the filter is on.</p>
  /// </summary>
  public class RdAttributeFilter : IPrintable, IEquatable<RdAttributeFilter>
  {
    [NotNull] public string ClassMask { get; private set; }
    public bool IsEnabled { get; private set; }
    
    public RdAttributeFilter([NotNull] string classMask, bool isEnabled)
    {
      if (classMask == null) throw new ArgumentNullException("classMask");
      ClassMask = classMask;
      IsEnabled = isEnabled;
    }
    
    public void Deconstruct([NotNull] out string classMask, out bool isEnabled)
    {
      classMask = ClassMask;
      isEnabled = IsEnabled;
    }
    
    /// <summary>
    /// Reads the mask and then the flag, mirroring Write; a change in one lambda without the other
    /// breaks the wire format for both sides.
    /// </summary>
    public static CtxReadDelegate<RdAttributeFilter> Read = (ctx, reader) =>
    {
      var classMask = reader.ReadString();
      var isEnabled = reader.ReadBool();
      var _result = new RdAttributeFilter(classMask, isEnabled);
      return _result;
    };
    
    public static CtxWriteDelegate<RdAttributeFilter> Write = (ctx, writer, value) =>
    {
      writer.Write(value.ClassMask);
      writer.Write(value.IsEnabled);
    };
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAttributeFilter) obj);
    }
    
    public bool Equals(RdAttributeFilter other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // The string == operator compares masks ordinally and case-sensitively, so masks that differ
      // only in letter case are unequal.
      return ClassMask == other.ClassMask && IsEnabled == other.IsEnabled;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = hash * 31 + ClassMask.GetHashCode();
        // A bool hashes as 1 for true and 0 for false, so with mask hash m the result is m*31 + 1
        // when enabled and m*31 when disabled.
        hash = hash * 31 + IsEnabled.GetHashCode();
        return hash;
      }
    }
    
    /// <summary>
    /// The IndentCookie is disposed at the end of the using block, so the closing parenthesis goes
    /// back to the outer indent.
    /// </summary>
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdAttributeFilter (");
      using (printer.IndentCookie())
      {
        printer.Print("classMask = "); ClassMask.PrintEx(printer); printer.Println();
        printer.Print("isEnabled = "); IsEnabled.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
