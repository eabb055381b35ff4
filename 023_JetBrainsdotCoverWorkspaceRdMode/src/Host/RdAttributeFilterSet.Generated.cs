/*
 * Wraps a list of RdAttributeFilter entries, held as exclusion filters, so the whole list can
 * travel over Rd as a single value. Read and Write hand the list to a list serializer built from
 * RdAttributeFilter's own Read and Write delegates, so the set's wire form is just that list.
 * Equality compares the lists element by element in order, and the hash comes from ContentHashCode
 * of the list.
 */
using System.Linq;
using JetBrains.Rd.Base;

namespace JetBrains.dotCover.Workspace.RdModel.Host
{
  public class RdAttributeFilterSet : JetBrains.Rd.Base.IPrintable, System.IEquatable<RdAttributeFilterSet>
  {
    [JetBrains.Annotations.NotNull]
    public System.Collections.Generic.List<RdAttributeFilter> ExcludeFilters { get; private set; }
    
    /// <summary>
    /// An empty list is accepted and is distinct from null. The list is stored as given, so edits
    /// made to it after construction change what Equals, GetHashCode and Write see.
    /// </summary>
    public RdAttributeFilterSet([JetBrains.Annotations.NotNull] System.Collections.Generic.List<RdAttributeFilter> excludeFilters)
    {
      if (excludeFilters == null) throw new System.ArgumentNullException("excludeFilters");
      
      ExcludeFilters = excludeFilters;
    }
    
    public void Deconstruct([JetBrains.Annotations.NotNull] out System.Collections.Generic.List<RdAttributeFilter> excludeFilters)
    {
      excludeFilters = ExcludeFilters;
    }
    
    /// <summary>
    /// Depends on ReadRdAttributeFilterList being initialized before the first call. The lambda
    /// reads that field when it runs, so it can be declared above it.
    /// </summary>
    public static JetBrains.Rd.CtxReadDelegate<RdAttributeFilterSet> Read = (ctx, reader) =>
    {
      var excludeFilters = ReadRdAttributeFilterList(ctx, reader);
      var rdAttributeFilterSet = new RdAttributeFilterSet(excludeFilters);
      return rdAttributeFilterSet;
    };
    
    public static JetBrains.Rd.CtxReadDelegate<System.Collections.Generic.List<RdAttributeFilter>> ReadRdAttributeFilterList = JetBrains.Rd.Impl.SerializersEx.List(RdAttributeFilter.Read);
    
    public static JetBrains.Rd.CtxWriteDelegate<RdAttributeFilterSet> Write = (ctx, writer, value) =>
    {
      WriteRdAttributeFilterList(ctx, writer, value.ExcludeFilters);
    };
    
    public static JetBrains.Rd.CtxWriteDelegate<System.Collections.Generic.List<RdAttributeFilter>> WriteRdAttributeFilterList = JetBrains.Rd.Impl.SerializersEx.List(RdAttributeFilter.Write);
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdAttributeFilterSet) obj);
    }
    
    public bool Equals(RdAttributeFilterSet other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Order matters: the same filters in a different order make two sets unequal.
      return ExcludeFilters.SequenceEqual(other.ExcludeFilters);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        // With a single field, the fold reduces to 0*31 + ContentHashCode, which is just the
        // list's content hash.
        hash = hash * 31 + JetBrains.Collections.CollectionEx.ContentHashCode(ExcludeFilters);
        return hash;
      }
    }
    
    public void Print(JetBrains.Rd.Util.PrettyPrinter printer)
    {
      printer.Println("RdAttributeFilterSet (");
      using (printer.IndentCookie())
      {
        printer.Print("excludeFilters = "); ExcludeFilters.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new JetBrains.Rd.Util.SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
  }
}
