/*
 * Bundles two lists describing a configuration change, items to add and configurations to remove,
 * for transfer through the rd framework. Read and Write handle Add first and Remove second, using
 * the list serializers built at the bottom of the class from each element type's own Read and
 * Write. Both lists are required and are stored as given. Equality compares element by element in
 * order using SequenceEqual, and the hash combines CollectionUtil's hash of each list.
 */
using System.Linq;
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdModifyConfigurationsContext : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdModifyConfigurationsContext>
  {
    /// <summary>
    /// Equality reads the lists' current contents, so elements added or removed after construction
    /// change what this instance equals.
    /// </summary>
    public System.Collections.Generic.List<RdAddConfigurationItem> Add { get; private set; }
    public System.Collections.Generic.List<RdProjectConfiguration> Remove { get; private set; }
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdModifyConfigurationsContext> Read = (ctx, reader) => 
    {
      // Add must be read before Remove to match Write. Each list uses its element type's
      // serializer, so any change to an element type's wire form also changes this message.
      var Add = ReadRdAddConfigurationItemList(ctx, reader);
      var Remove = ReadRdProjectConfigurationList(ctx, reader);
      return new RdModifyConfigurationsContext(Add, Remove);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdModifyConfigurationsContext> Write = (ctx, writer, value) => 
    {
      WriteRdAddConfigurationItemList(ctx, writer, value.Add);
      WriteRdProjectConfigurationList(ctx, writer, value.Remove);
    };
    
    public RdModifyConfigurationsContext(System.Collections.Generic.List<RdAddConfigurationItem> add, System.Collections.Generic.List<RdProjectConfiguration> remove)
    {
      // A null list throws, but an empty list is accepted, and two contexts whose lists are all
      // empty compare equal.
      if (add == null) throw new System.ArgumentNullException("add");
      if (remove == null) throw new System.ArgumentNullException("remove");
      
      Add = add;
      Remove = remove;
    }
    
    public override bool Equals(object obj) 
    {
      if (obj == null) return false;
      if (object.ReferenceEquals(this, obj)) return true;
      
      return obj.GetType() == GetType() && Equals((RdModifyConfigurationsContext)obj);
    }
    
    public bool Equals(RdModifyConfigurationsContext other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;
      
      // SequenceEqual compares position by position using each element's Equals, so [A, B] and [B,
      // A] are not equal. Neither list is null here because the constructor checked both.
      return Add.SequenceEqual(other.Add) && Remove.SequenceEqual(other.Remove);
    }
    
    
    public override int GetHashCode()
    {
      var hash = 0;
      unchecked
      {
        hash = hash * 31 + JetBrains.Util.CollectionUtil.GetHashCode<RdAddConfigurationItem>(Add);
        hash = hash * 31 + JetBrains.Util.CollectionUtil.GetHashCode<RdProjectConfiguration>(Remove);
      }
      return hash;
    }
    
    
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdModifyConfigurationsContext (");
      using (printer.IndentCookie())
      {
        printer.Print("add = "); Add.PrintEx(printer); printer.Println();
        printer.Print("remove = "); Remove.PrintEx(printer); printer.Println();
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
    /// These four delegates wrap the element serializers with SerializersEx.List. Read and Write
    /// reach them only when invoked, after all static fields have been assigned.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<System.Collections.Generic.List<RdAddConfigurationItem>> ReadRdAddConfigurationItemList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List<RdAddConfigurationItem>(RdAddConfigurationItem.Read);
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<System.Collections.Generic.List<RdAddConfigurationItem>> WriteRdAddConfigurationItemList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List<RdAddConfigurationItem>(RdAddConfigurationItem.Write);
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<System.Collections.Generic.List<RdProjectConfiguration>> ReadRdProjectConfigurationList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List<RdProjectConfiguration>(RdProjectConfiguration.Read);
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<System.Collections.Generic.List<RdProjectConfiguration>> WriteRdProjectConfigurationList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List<RdProjectConfiguration>(RdProjectConfiguration.Write);
    
  }
}
