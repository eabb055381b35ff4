// Stand-in for the IDE platform's target frameworks (JetBrains.Util.Dotnet.TargetFrameworkIds.TargetFrameworkId): the
// framework a project builds for, read from its short name (net48, netcoreapp3.1, net8.0, netstandard2.0).
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace JetBrains.Util.Dotnet.TargetFrameworkIds
{
  public sealed class TargetFrameworkId
  {
    private readonly string myFamily;

    private TargetFrameworkId(string moniker, string family, Version version)
    {
      Moniker = moniker;
      myFamily = family;
      Version = version;
    }

    /// <summary>Throws ArgumentException for a name that is no target framework.</summary>
    public static TargetFrameworkId Create(string moniker)
    {
      var match = Regex.Match(moniker ?? "", @"^(netcoreapp|netstandard|net)(\d+(?:\.\d+)*)$");
      if (!match.Success)
        throw new ArgumentException("Not a target framework: " + moniker, nameof(moniker));
      var digits = match.Groups[2].Value;
      // net48 and net472 write the version without dots, one digit a part.
      var version = digits.Contains('.') ? Version.Parse(digits) : Version.Parse(string.Join(".", digits.Select(c => c.ToString()).Concat(new[] {"0"}).Take(Math.Max(2, digits.Length))));
      return new TargetFrameworkId(moniker, match.Groups[1].Value, version);
    }

    public string Moniker { get; }

    /// <summary>The name that tells the framework apart from every other.</summary>
    public string UniqueString => Moniker;

    public Version Version { get; }

    /// <summary>The .NET Framework: net11 to net481.</summary>
    public bool IsNetFramework => myFamily == "net" && Version.Major < 5;

    /// <summary>.NET Core and .NET 5 and later.</summary>
    public bool IsNetCoreApp => myFamily == "netcoreapp" || myFamily == "net" && Version.Major >= 5;

    public override bool Equals(object obj) => obj is TargetFrameworkId other && other.Moniker == Moniker;

    public override int GetHashCode() => Moniker.GetHashCode();

    public override string ToString() => Moniker;
  }
}
