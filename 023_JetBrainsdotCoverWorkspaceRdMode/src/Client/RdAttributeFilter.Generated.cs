/*
 * Holds one attribute filter as an immutable value: a class mask string and an enabled flag. It
 * travels over Rd as a string followed by a bool. Value equality and hashing let filters be
 * compared or collected, and RdAttributeFilterSet uses them for its element-wise comparison.
 */
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  public class RdAttributeFilter : JetBrains.Rd.Base.IPrintable, System.IEquatable<RdAttributeFilter>
  {
    #region Fields
    [JetBrains.Annotations.NotNull] public string ClassMask {get; private set;}
    public bool IsEnabled {get; private set;}
    #endregion
    
    #region Constructor
    public RdAttributeFilter(
      [JetBrains.Annotations.NotNull] string classMask,
      bool isEnabled
    )
    {
      // Only null is rejected. An empty mask is accepted as is.
      if (classMask == null) throw new System.ArgumentNullException("classMask");
      
      ClassMask = classMask;
      IsEnabled = isEnabled;
    }
    #endregion
    
    #region Deconstruct
    public void Deconstruct([JetBrains.Annotations.NotNull] out string classMask, out bool isEnabled)
    {
      classMask = ClassMask;
      isEnabled = IsEnabled;
    }
    #endregion
    
    #region Serialization.Read
    public static JetBrains.Rd.CtxReadDelegate<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter> Read = (ctx, reader) =>
    {
      // The read order must match Write's string-then-bool sequence.
      var classMask = reader.ReadString();
      var isEnabled = reader.ReadBool();
      var _result = new JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter(classMask, isEnabled);
      return _result;
    };
    #endregion
    
    #region Serialization.Write
    public static JetBrains.Rd.CtxWriteDelegate<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter> Write = (ctx, writer, value) =>
    {
      writer.Write(value.ClassMask);
      writer.Write(value.IsEnabled);
    };
    #endregion
    
    
    #region Equals
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAttributeFilter) obj);
    }
    
    public bool Equals(RdAttributeFilter other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      
      // A disabled filter never equals an enabled one with the same mask. Mask comparison is
      // ordinal and case-sensitive.
      return ClassMask == other.ClassMask
        && IsEnabled == other.IsEnabled;
    }
    #endregion
    
    #region Hash code
    public override int GetHashCode()
    {
      int hash = 0;
      // Example: for a mask hash h, an enabled filter hashes to h*31 + 1 and a disabled one to
      // h*31.
      hash = hash * 31 + ClassMask.GetHashCode();
      hash = hash * 31 + IsEnabled.GetHashCode();
      return hash;
    }
    #endregion
    
    #region ToString
    
    /// <summary>
    /// Output comes from Print, so it always shows the mask and the flag in declaration order.
    /// </summary>
    public override string ToString()
    {
      var printer = new JetBrains.Rd.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    #endregion
    
    #region IPrintable
    
    public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
    {
      printer.Println("RdAttributeFilter (");
      using (printer.IndentCookie())
      {
        printer.Print("classMask = ");ClassMask.PrintEx(printer);printer.Println();
        printer.Print("isEnabled = ");IsEnabled.PrintEx(printer);printer.Println();
      }
      printer.Print(")");
    }
    #endregion
  }
}
