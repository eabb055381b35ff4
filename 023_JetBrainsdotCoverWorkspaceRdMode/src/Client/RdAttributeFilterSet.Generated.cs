/*
 * Wraps a list of RdAttributeFilter values, exposed as ExcludeFilters, into one immutable value
 * for Rd. Its whole wire form is that list, and each element is read and written through
 * RdAttributeFilter.Read and Write by list delegates from SerializersEx. Two sets are equal when
 * their lists hold equal filters in the same order, and the hash code follows the same contents.
 */
using System.Linq;
using JetBrains.Collections;
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Client
{
  public class RdAttributeFilterSet : JetBrains.Rd.Base.IPrintable, System.IEquatable<RdAttributeFilterSet>
  {
    #region Fields
    /// <summary>
    /// The list is stored by the reference passed in. Adding or removing filters later changes this
    /// object's equality and hash.
    /// </summary>
    [JetBrains.Annotations.NotNull] public System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter> ExcludeFilters {get; private set;}
    #endregion
    
    #region Constructor
    public RdAttributeFilterSet(
      [JetBrains.Annotations.NotNull] System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter> excludeFilters
    )
    {
      // An empty list is valid and means a set with no exclude filters. Only null is rejected.
      if (excludeFilters == null) throw new System.ArgumentNullException("excludeFilters");
      
      ExcludeFilters = excludeFilters;
    }
    #endregion
    
    #region Deconstruct
    public void Deconstruct([JetBrains.Annotations.NotNull] out System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter> excludeFilters)
    {
      excludeFilters = ExcludeFilters;
    }
    #endregion
    
    #region Serialization.Read
    public static JetBrains.Rd.CtxReadDelegate<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilterSet> Read = (ctx, reader) =>
    {
      // Delegates entirely to the list reader below. That reader is resolved when Read runs, after
      // all static initializers of the class have finished.
      var excludeFilters = ReadRdAttributeFilterList(ctx, reader);
      var _result = new JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilterSet(excludeFilters);
      return _result;
    };
    
    /// <summary>
    /// The element reader's value is captured once, at class initialization, and used for every
    /// list read afterwards.
    /// </summary>
    public static JetBrains.Rd.CtxReadDelegate<System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter>> ReadRdAttributeFilterList = JetBrains.Rd.Impl.SerializersEx.List<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter>(JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter.Read);
    #endregion
    
    #region Serialization.Write
    public static JetBrains.Rd.CtxWriteDelegate<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilterSet> Write = (ctx, writer, value) =>
    {
      // Writes only the list, which is all that Read expects to find.
      WriteRdAttributeFilterList(ctx, writer, value.ExcludeFilters);
    };
    
    public static JetBrains.Rd.CtxWriteDelegate<System.Collections.Generic.List<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter>> WriteRdAttributeFilterList = JetBrains.Rd.Impl.SerializersEx.List<JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter>(JetBrains.dotCover.Workspace.RdModel.Client.RdAttributeFilter.Write);
    #endregion
    
    
    #region Equals
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAttributeFilterSet) obj);
    }
    
    public bool Equals(RdAttributeFilterSet other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      
      // Order matters: the same filters in a different sequence compare unequal. Elements compare
      // by mask and enabled flag through RdAttributeFilter's Equals.
      return ExcludeFilters.SequenceEqual(other.ExcludeFilters);
    }
    #endregion
    
    #region Hash code
    public override int GetHashCode()
    {
      int hash = 0;
      // With a single field, the result is just the list's content hash, since 0*31 adds nothing.
      hash = hash * 31 + ExcludeFilters.ContentHashCode();
      return hash;
    }
    #endregion
    
    #region ToString
    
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
      printer.Println("RdAttributeFilterSet (");
      using (printer.IndentCookie())
      {
        // The nested list is printed inside the indentation opened above, with each filter
        // rendered through its own printing.
        printer.Print("excludeFilters = ");ExcludeFilters.PrintEx(printer);printer.Println();
      }
      printer.Print(")");
    }
    #endregion
  }
}
