/*
 * Pairs a platform string and a configuration string with a list of RdProjectProperty entries, as
 * an immutable value with equality, hashing, printing and Rd serialization. The two strings and
 * the list are all required, so Equals and GetHashCode use them without null guards. Read and
 * Write move the platform, then the configuration, then the property list, which is encoded
 * through a list serializer over RdProjectProperty's own delegates. RdEditProjectProperties uses
 * this class's Read and Write for each entry in its Configurations list.
 */
using System.Linq;
using JetBrains.Platform.RdFramework.Base;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdEditProjectPropertiesConfiguration : JetBrains.Platform.RdFramework.Base.IPrintable, System.IEquatable<RdEditProjectPropertiesConfiguration>
  {
    public string Platform { get; private set; }
    public string Configuration { get; private set; }
    public System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdProjectProperty> Properties { get; private set; }
    
    public RdEditProjectPropertiesConfiguration(string platform, string configuration, System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdProjectProperty> properties)
    {
      // Only null is rejected here. Empty strings and an empty list are accepted.
      if (platform == null) throw new System.ArgumentNullException("platform");
      if (configuration == null) throw new System.ArgumentNullException("configuration");
      if (properties == null) throw new System.ArgumentNullException("properties");
      Platform = platform;
      Configuration = configuration;
      // The list is kept by reference, so later edits to it change this object's equality and
      // hash.
      Properties = properties;
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((RdEditProjectPropertiesConfiguration) obj);
    }
    
    public bool Equals(RdEditProjectPropertiesConfiguration other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // Platform and Configuration compare ordinally and case-sensitively, so "Debug" and "debug"
      // differ. The property list must also match element by element, in order.
      return Platform == other.Platform && Configuration == other.Configuration && Properties.SequenceEqual(other.Properties);
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        int __r = 0;
        // No null guard is needed because the constructor forbids null for both strings and the
        // list.
        __r = __r * 31 + Platform.GetHashCode();
        __r = __r * 31 + Configuration.GetHashCode();
        __r = __r * 31 + JetBrains.Util.CollectionUtil.GetHashCode(Properties);
        return __r;
      }
    }
    public void Print(JetBrains.Platform.RdFramework.Util.PrettyPrinter printer)
    {
      printer.Println("RdEditProjectPropertiesConfiguration (");
      using (printer.IndentCookie())
      {
        printer.Print("platform = "); Platform.PrintEx(printer); printer.Println();
        printer.Print("configuration = "); Configuration.PrintEx(printer); printer.Println();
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
    /// Built the same way as the delegate of the same name in RdEditProjectProperties, but kept
    /// here as this class's own copy.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdProjectProperty>> ReadRdProjectPropertyList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.MsBuildModel.RdProjectProperty.Read);
    
    /// <summary>
    /// This order (platform, configuration, list) must stay in step with Write, since nothing on
    /// the wire labels the fields.
    /// </summary>
    public static JetBrains.Platform.RdFramework.CtxReadDelegate<RdEditProjectPropertiesConfiguration> Read = (ctx, reader) =>
    {
      var platform = reader.ReadString();
      var configuration = reader.ReadString();
      var properties  = ReadRdProjectPropertyList(ctx, reader);
      return new RdEditProjectPropertiesConfiguration(platform ,configuration ,properties);
    };
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<System.Collections.Generic.List<JetBrains.Platform.MsBuildModel.RdProjectProperty>> WriteRdProjectPropertyList = JetBrains.Platform.RdFramework.Impl.SerializersEx.List(JetBrains.Platform.MsBuildModel.RdProjectProperty.Write);
    
    public static JetBrains.Platform.RdFramework.CtxWriteDelegate<RdEditProjectPropertiesConfiguration> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Platform);
      writer.Write(value.Configuration);
      WriteRdProjectPropertyList(ctx, writer, value.Properties);
    };
  }
}
