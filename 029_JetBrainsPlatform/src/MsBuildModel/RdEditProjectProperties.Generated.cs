/*
 * Groups three lists into one immutable value with list-aware equality, hashing, printing and Rd
 * serialization: a list of strings, a list of RdEditProjectPropertiesConfiguration entries and a
 * list of RdProjectProperty entries. Equals compares each list element by element in order, and
 * GetHashCode folds one hash per list in the same field order. Read and Write handle the three
 * lists in declaration order through list serializers built from each element type's own Read and
 * Write delegates. The lists are stored by reference, not copied, so equality and hashing hold
 * steady only while nobody changes them.
 */
using System.Linq;
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdEditProjectProperties : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdEditProjectProperties>
  {
    /// <summary>
    /// The setters are private, but the List itself stays mutable through this getter.
    /// </summary>
    public System.Collections.Generic.List<string> RelatedBuildFiles { get; private set; }
    public System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdEditProjectPropertiesConfiguration> Configurations { get; private set; }
    public System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdProjectProperty> Properties { get; private set; }
    
    public RdEditProjectProperties(System.Collections.Generic.List<string> relatedBuildFiles, System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdEditProjectPropertiesConfiguration> configurations, System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdProjectProperty> properties)
    {
      // All three lists are required. Empty lists are accepted and compare equal to other empty
      // lists.
      if (relatedBuildFiles == null) throw new System.ArgumentNullException("relatedBuildFiles");
      if (configurations == null) throw new System.ArgumentNullException("configurations");
      if (properties == null) throw new System.ArgumentNullException("properties");
      // The caller's lists are stored directly, so adding to one afterwards changes this object's
      // Equals and GetHashCode results.
      RelatedBuildFiles = relatedBuildFiles;
      Configurations = configurations;
      Properties = properties;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdEditProjectProperties) obj);
    }
    
    public bool Equals(RdEditProjectProperties other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // SequenceEqual needs the same count and the same elements in the same positions, judged by
      // each element's Equals, so {"a","b"} does not equal {"b","a"}. It never meets a null list,
      // because the constructor forbids them.
      return RelatedBuildFiles.SequenceEqual(other.RelatedBuildFiles) && Configurations.SequenceEqual(other.Configurations) && Properties.SequenceEqual(other.Properties);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        int __r = 0;
        // Each list contributes one hash from CollectionUtil.GetHashCode, combined as r*31 + h in
        // field order, so swapping two lists' contents changes the result.
        __r = __r * 31 + JetBrains.Util.CollectionUtil.GetHashCode(RelatedBuildFiles);
        __r = __r * 31 + JetBrains.Util.CollectionUtil.GetHashCode(Configurations);
        __r = __r * 31 + JetBrains.Util.CollectionUtil.GetHashCode(Properties);
        return __r;
      }
    }
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdEditProjectProperties (");
      using (printer.IndentCookie())
      {
        printer.Print("relatedBuildFiles = "); RelatedBuildFiles.PrintEx(printer); printer.Println();
        printer.Print("configurations = "); Configurations.PrintEx(printer); printer.Println();
        printer.Print("properties = "); Properties.PrintEx(printer); printer.Println();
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
    /// Each element string is decoded with ReadString, not a nullable variant.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<System.Collections.Generic.List<string>> ReadStringList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.RdFramework.Impl.Serializers.ReadString);
    
    /// <summary>
    /// Built from RdEditProjectPropertiesConfiguration.Read, so each element is decoded by that
    /// class's positional format and goes through its constructor's null checks.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdEditProjectPropertiesConfiguration>> ReadRdEditProjectPropertiesConfigurationList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.MsBuildModel.RdEditProjectPropertiesConfiguration.Read);
    
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdProjectProperty>> ReadRdProjectPropertyList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.MsBuildModel.RdProjectProperty.Read);
    
    /// <summary>
    /// Reads the lists in the order Write emits them, and reordering either side breaks decoding.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdEditProjectProperties> Read = (ctx, reader) =>
    {
      var relatedBuildFiles  = ReadStringList(ctx, reader);
      var configurations  = ReadRdEditProjectPropertiesConfigurationList(ctx, reader);
      var properties  = ReadRdProjectPropertyList(ctx, reader);
      return new RdEditProjectProperties(relatedBuildFiles ,configurations ,properties);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<System.Collections.Generic.List<string>> WriteStringList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.RdFramework.Impl.Serializers.WriteString);
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdEditProjectPropertiesConfiguration>> WriteRdEditProjectPropertiesConfigurationList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.MsBuildModel.RdEditProjectPropertiesConfiguration.Write);
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdProjectProperty>> WriteRdProjectPropertyList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.MsBuildModel.RdProjectProperty.Write);
    
    /// <summary>
    /// value must be non-null. Each list is passed to the list writer built for its element type.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdEditProjectProperties> Write = (ctx, writer, value) =>
    {
      WriteStringList(ctx, writer, value.RelatedBuildFiles);
      WriteRdEditProjectPropertiesConfigurationList(ctx, writer, value.Configurations);
      WriteRdProjectPropertyList(ctx, writer, value.Properties);
    };
  }
}
