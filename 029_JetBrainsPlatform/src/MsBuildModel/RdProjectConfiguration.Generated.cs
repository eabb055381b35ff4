/*
 * Pairs a configuration name with a platform name. It provides value equality, hashing,
 * pretty-printing and a two-string wire format whose read and write order match.
 */
using System;
using JetBrains.Platform.RdFramework;
using JetBrains.Platform.RdFramework.Base;
using JetBrains.Platform.RdFramework.Impl;
using JetBrains.Platform.RdFramework.Util;
using JetBrains.Platform.RdFramework.Tasks;
using JetBrains.Platform.RdFramework.Text;
using JetBrains.Util;
using JetBrains.Util.PersistentMap;

namespace JetBrains.Platform.MsBuildModel
{
  public class RdProjectConfiguration : IPrintable, IEquatable<RdProjectConfiguration>
  {
    //fields
    public string Configuration {get; private set;}
    public string Platform {get; private set;}
    //methods
    public RdProjectConfiguration(string configuration, string platform)
    {
      // Both strings are mandatory; an empty string passes, but null throws.
      if (configuration == null) throw new ArgumentNullException("configuration");
      if (platform == null) throw new ArgumentNullException("platform");
      Configuration = configuration;
      Platform = platform;
    }
    
    
    public override bool Equals(object other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      if (other.GetType() != GetType()) return false;
      return Equals((RdProjectConfiguration)other);
    }
    
    public bool Equals(RdProjectConfiguration other)
    {
      if (other == null) return false;
      if (ReferenceEquals(this, other)) return true;
      // String == compares ordinally and is case-sensitive, so "Debug" and "debug" are different
      // configurations.
      return  Configuration == other.Configuration
        && Platform == other.Platform;
    }
    
    public override int GetHashCode()
    {
      unchecked
      {
        int __r = 0;
        // The result is 31 times the configuration hash plus the platform hash. With hashes 4 and
        // 7 that gives 4*31+7 = 131, so swapping the two strings usually changes the hash.
        __r = __r * 31 + Configuration.GetHashCode();
        __r = __r * 31 + Platform.GetHashCode();
        return __r;
      }
    }
    
    public void Print(PrettyPrinter printer)
    {
      printer.Println("RdProjectConfiguration (");
      using (printer.IndentCookie())
      {
        printer.Print("configuration = "); Configuration.PrintEx(printer); printer.Println();
        printer.Print("platform = "); Platform.PrintEx(printer); printer.Println();
      }
      printer.Print(")");
    }
    
    public override string ToString()
    {
      var printer = new SingleLinePrettyPrinter();
      Print(printer);
      return printer.ToString();
    }
    
    //serializer.delegate
    public static CtxReadDelegate<RdProjectConfiguration> Read = (ctx, reader) => 
    {
      // Configuration comes first and platform second, the same order Write uses below.
      string configuration = reader.ReadString();
      string platform = reader.ReadString();
      RdProjectConfiguration __value = new RdProjectConfiguration(configuration, platform);
      return __value;
    };
    
    //serializer.delegate
    public static CtxWriteDelegate<RdProjectConfiguration> Write = (ctx, writer, value) =>
    {
      // Reversing these two writes would make Read swap configuration and platform without any
      // error.
      writer.Write(value.Configuration);
      writer.Write(value.Platform);
    }
    ;
  }
}
