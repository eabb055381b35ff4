/*
 * Carries the settings of one MSBuild toolset as an immutable value: tool and SDK paths, extension
 * paths, the runtime version and a flag for using the default project collection. Instances
 * compare by value, hash by a 31-multiplier fold and print field by field. They travel through the
 * static Write and Read delegates, which must handle all thirteen fields in the same order. Adding
 * or reordering a field means changing the constructor, Equals, GetHashCode, Print, Read and Write
 * together.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;
using JetBrains.Util.PersistentMap;

namespace JetBrains.Platform.MsBuildModel
{
public class ToolsetContext : IPrintable, IEquatable<ToolsetContext>
{
  public string ToolsVersion {get; private set;}
  public string ToolsPath {get; private set;}
  public string FrameworkSDKRoot {get; private set;}
  public string MsBuildToolsRoot {get; private set;}
  public string MsBuildFrameworkToolsPath {get; private set;}
  public string MsBuildFrameworkToolsPath32 {get; private set;}
  public string MsBuildRuntimeVersion {get; private set;}
  public string Sdk35ToolsPath {get; private set;}
  public string Sdk40ToolsPath {get; private set;}
  public string MsBuildExtensionsPath32 {get; private set;}
  public string MsBuildExtensionsPath64 {get; private set;}
  public string MsBuildExtensionsPath {get; private set;}
  /// <summary>
  /// The only non-string field; it is written and read as a bool after all twelve strings.
  /// </summary>
  public bool UseDefaultProjectCollection {get; private set;}
  /// <summary>
  /// Every string argument must be non-null; the first null one, checked in parameter order, throws
  /// ArgumentNullException with its name. Empty strings pass, and the bool has no check.
  /// </summary>
  public ToolsetContext(string toolsVersion, string toolsPath, string frameworkSDKRoot, string msBuildToolsRoot, string msBuildFrameworkToolsPath, string msBuildFrameworkToolsPath32, string msBuildRuntimeVersion, string sdk35ToolsPath, string sdk40ToolsPath, string msBuildExtensionsPath32, string msBuildExtensionsPath64, string msBuildExtensionsPath, bool useDefaultProjectCollection)
  {
    if (toolsVersion == null) throw new ArgumentNullException("toolsVersion");
    if (toolsPath == null) throw new ArgumentNullException("toolsPath");
    if (frameworkSDKRoot == null) throw new ArgumentNullException("frameworkSDKRoot");
    if (msBuildToolsRoot == null) throw new ArgumentNullException("msBuildToolsRoot");
    if (msBuildFrameworkToolsPath == null) throw new ArgumentNullException("msBuildFrameworkToolsPath");
    if (msBuildFrameworkToolsPath32 == null) throw new ArgumentNullException("msBuildFrameworkToolsPath32");
    if (msBuildRuntimeVersion == null) throw new ArgumentNullException("msBuildRuntimeVersion");
    if (sdk35ToolsPath == null) throw new ArgumentNullException("sdk35ToolsPath");
    if (sdk40ToolsPath == null) throw new ArgumentNullException("sdk40ToolsPath");
    if (msBuildExtensionsPath32 == null) throw new ArgumentNullException("msBuildExtensionsPath32");
    if (msBuildExtensionsPath64 == null) throw new ArgumentNullException("msBuildExtensionsPath64");
    if (msBuildExtensionsPath == null) throw new ArgumentNullException("msBuildExtensionsPath");
    ToolsVersion = toolsVersion;
    ToolsPath = toolsPath;
    FrameworkSDKRoot = frameworkSDKRoot;
    MsBuildToolsRoot = msBuildToolsRoot;
    MsBuildFrameworkToolsPath = msBuildFrameworkToolsPath;
    MsBuildFrameworkToolsPath32 = msBuildFrameworkToolsPath32;
    MsBuildRuntimeVersion = msBuildRuntimeVersion;
    Sdk35ToolsPath = sdk35ToolsPath;
    Sdk40ToolsPath = sdk40ToolsPath;
    MsBuildExtensionsPath32 = msBuildExtensionsPath32;
    MsBuildExtensionsPath64 = msBuildExtensionsPath64;
    MsBuildExtensionsPath = msBuildExtensionsPath;
    UseDefaultProjectCollection = useDefaultProjectCollection;
  }
  
  /// <summary>
  /// Equal only to an object of exactly the same runtime type, so a subclass instance never equals
  /// a plain ToolsetContext, even with identical fields.
  /// </summary>
  public override bool Equals(object obj)
  {
    if (obj == null) return false;
    if (ReferenceEquals(this, obj)) return true;
    
    if (obj.GetType() != GetType()) return false;
    return Equals((ToolsetContext) obj);
  }
  
  public bool Equals(ToolsetContext other)
  {
    if (other == null) return false;
    if (ReferenceEquals(this, other)) return true;
    
    // Strings compare with ==, which is ordinal and case-sensitive, so two paths that differ only
    // in letter case or a trailing separator are unequal. All thirteen fields must match, and the
    // && chain stops at the first difference.
    return ToolsVersion == other.ToolsVersion && ToolsPath == other.ToolsPath && FrameworkSDKRoot == other.FrameworkSDKRoot && MsBuildToolsRoot == other.MsBuildToolsRoot && MsBuildFrameworkToolsPath == other.MsBuildFrameworkToolsPath && MsBuildFrameworkToolsPath32 == other.MsBuildFrameworkToolsPath32 && MsBuildRuntimeVersion == other.MsBuildRuntimeVersion && Sdk35ToolsPath == other.Sdk35ToolsPath && Sdk40ToolsPath == other.Sdk40ToolsPath && MsBuildExtensionsPath32 == other.MsBuildExtensionsPath32 && MsBuildExtensionsPath64 == other.MsBuildExtensionsPath64 && MsBuildExtensionsPath == other.MsBuildExtensionsPath && UseDefaultProjectCollection == other.UseDefaultProjectCollection;
  }
  
  /// <summary>
  /// Folds each field's hash as r = r*31 + h in declaration order, starting from 0; unchecked lets
  /// the product wrap on overflow instead of throwing in a checked context. Bool hashes to 1 for
  /// true and 0 for false, so two contexts that differ only in UseDefaultProjectCollection get
  /// hashes exactly 1 apart. Equal contexts always hash alike because the same fields feed both
  /// methods.
  /// </summary>
  public override int GetHashCode()
  {
    unchecked
    {
      var __r = 0;
      __r = __r*31 + ToolsVersion.GetHashCode();
      __r = __r*31 + ToolsPath.GetHashCode();
      __r = __r*31 + FrameworkSDKRoot.GetHashCode();
      __r = __r*31 + MsBuildToolsRoot.GetHashCode();
      __r = __r*31 + MsBuildFrameworkToolsPath.GetHashCode();
      __r = __r*31 + MsBuildFrameworkToolsPath32.GetHashCode();
      __r = __r*31 + MsBuildRuntimeVersion.GetHashCode();
      __r = __r*31 + Sdk35ToolsPath.GetHashCode();
      __r = __r*31 + Sdk40ToolsPath.GetHashCode();
      __r = __r*31 + MsBuildExtensionsPath32.GetHashCode();
      __r = __r*31 + MsBuildExtensionsPath64.GetHashCode();
      __r = __r*31 + MsBuildExtensionsPath.GetHashCode();
      __r = __r*31 + UseDefaultProjectCollection.GetHashCode();
      return __r;
    }
  }
  /// <summary>
  /// Writes a header line, then one name = value line per field inside the IndentCookie scope, then
  /// a closing parenthesis with no newline after it.
  /// </summary>
  public void Print(PrettyPrinter printer)
  {
    printer.Println("ToolsetContext (");
    using (printer.IndentCookie())
    {
      printer.Print("toolsVersion = "); ToolsVersion.PrintEx(printer); printer.Println();
      printer.Print("toolsPath = "); ToolsPath.PrintEx(printer); printer.Println();
      printer.Print("frameworkSDKRoot = "); FrameworkSDKRoot.PrintEx(printer); printer.Println();
      printer.Print("msBuildToolsRoot = "); MsBuildToolsRoot.PrintEx(printer); printer.Println();
      printer.Print("msBuildFrameworkToolsPath = "); MsBuildFrameworkToolsPath.PrintEx(printer); printer.Println();
      printer.Print("msBuildFrameworkToolsPath32 = "); MsBuildFrameworkToolsPath32.PrintEx(printer); printer.Println();
      printer.Print("msBuildRuntimeVersion = "); MsBuildRuntimeVersion.PrintEx(printer); printer.Println();
      printer.Print("sdk35ToolsPath = "); Sdk35ToolsPath.PrintEx(printer); printer.Println();
      printer.Print("sdk40ToolsPath = "); Sdk40ToolsPath.PrintEx(printer); printer.Println();
      printer.Print("msBuildExtensionsPath32 = "); MsBuildExtensionsPath32.PrintEx(printer); printer.Println();
      printer.Print("msBuildExtensionsPath64 = "); MsBuildExtensionsPath64.PrintEx(printer); printer.Println();
      printer.Print("msBuildExtensionsPath = "); MsBuildExtensionsPath.PrintEx(printer); printer.Println();
      printer.Print("useDefaultProjectCollection = "); UseDefaultProjectCollection.PrintEx(printer); printer.Println();
    }
    printer.Print(")");
  }
  
  /// <summary>
  /// Decodes twelve strings and then one bool, in exactly the order Write emits them; reading any
  /// field out of order shifts every field after it. The result goes through the constructor, so if
  /// the reader yields a null string, the constructor's checks throw.
  /// </summary>
  public static CtxReadDelegate<ToolsetContext> Read = (ctx, reader) =>
  {
    var toolsVersion = reader.ReadString();
    var toolsPath = reader.ReadString();
    var frameworkSDKRoot = reader.ReadString();
    var msBuildToolsRoot = reader.ReadString();
    var msBuildFrameworkToolsPath = reader.ReadString();
    var msBuildFrameworkToolsPath32 = reader.ReadString();
    var msBuildRuntimeVersion = reader.ReadString();
    var sdk35ToolsPath = reader.ReadString();
    var sdk40ToolsPath = reader.ReadString();
    var msBuildExtensionsPath32 = reader.ReadString();
    var msBuildExtensionsPath64 = reader.ReadString();
    var msBuildExtensionsPath = reader.ReadString();
    var useDefaultProjectCollection = reader.ReadBool();
    ToolsetContext res = new ToolsetContext(toolsVersion, toolsPath, frameworkSDKRoot, msBuildToolsRoot, msBuildFrameworkToolsPath, msBuildFrameworkToolsPath32, msBuildRuntimeVersion, sdk35ToolsPath, sdk40ToolsPath, msBuildExtensionsPath32, msBuildExtensionsPath64, msBuildExtensionsPath, useDefaultProjectCollection);
    return res;
  };
  
  /// <summary>
  /// Emits the fields in constructor order with no field count or version marker around them, so
  /// both sides must share this exact layout.
  /// </summary>
  public static CtxWriteDelegate<ToolsetContext> Write = (ctx, writer, value) =>
  {
    writer.Write(value.ToolsVersion);
    writer.Write(value.ToolsPath);
    writer.Write(value.FrameworkSDKRoot);
    writer.Write(value.MsBuildToolsRoot);
    writer.Write(value.MsBuildFrameworkToolsPath);
    writer.Write(value.MsBuildFrameworkToolsPath32);
    writer.Write(value.MsBuildRuntimeVersion);
    writer.Write(value.Sdk35ToolsPath);
    writer.Write(value.Sdk40ToolsPath);
    writer.Write(value.MsBuildExtensionsPath32);
    writer.Write(value.MsBuildExtensionsPath64);
    writer.Write(value.MsBuildExtensionsPath);
    writer.Write(value.UseDefaultProjectCollection);
  };
  
  /// <summary>
  /// Reuses Print with a SingleLinePrettyPrinter to get one string, so ToString and Print always
  /// show the same fields.
  /// </summary>
  public override string ToString()
  {
    var printer = new SingleLinePrettyPrinter();
    Print(printer);
    return printer.ToString();
  }
}
}
