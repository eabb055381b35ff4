// Stand-in for the maker's metadata library (JetBrains.Metadata.Utils.AssemblyNameInfo): an assembly's identity,
// parsed from a display name or read from metadata.
using System;
using System.Reflection;

namespace JetBrains.Metadata.Utils
{
  public sealed class AssemblyNameInfo : IEquatable<AssemblyNameInfo>
  {
    public static readonly AssemblyNameInfo Empty = new AssemblyNameInfo("", null, null, null);

    public AssemblyNameInfo(string name, Version version, string culture, byte[] publicKeyToken)
    {
      Name = name;
      Version = version;
      Culture = culture;
      PublicKeyToken = publicKeyToken;
    }

    public string Name { get; }
    public Version Version { get; }
    public string Culture { get; }
    public byte[] PublicKeyToken { get; }
    public bool IsEmpty => string.IsNullOrEmpty(Name);

    public string FullName => ToAssemblyName().FullName;

    public AssemblyName ToAssemblyName()
    {
      var result = new AssemblyName(Name) { Version = Version, CultureName = Culture ?? "" };
      if (PublicKeyToken != null) result.SetPublicKeyToken(PublicKeyToken);
      return result;
    }

    public static AssemblyNameInfo Create(AssemblyName name) =>
      new AssemblyNameInfo(name.Name, name.Version, name.CultureName, name.GetPublicKeyToken());

    /// <summary>Reads a display name such as "Lib, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"; throws where
    /// the text is no assembly display name.</summary>
    public static AssemblyNameInfo Parse(string displayName) => Create(new AssemblyName(displayName));

    /// <summary>Empty where the text is no assembly display name.</summary>
    public static AssemblyNameInfo TryParse(string displayName)
    {
      try
      {
        return string.IsNullOrWhiteSpace(displayName) ? Empty : Create(new AssemblyName(displayName));
      }
      catch (Exception)
      {
        return Empty;
      }
    }

    /// <summary>Names are compared ignoring case; a version is compared only where both sides have one.</summary>
    public bool Equals(AssemblyNameInfo other) =>
      other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
      (Version == null || other.Version == null || Version == other.Version);

    public override bool Equals(object obj) => Equals(obj as AssemblyNameInfo);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? "");
    public override string ToString() => IsEmpty ? "" : FullName;
  }

  public static class AssemblyNameInfoEx
  {
    public static bool IsNullOrEmpty(this AssemblyNameInfo name) => name == null || name.IsEmpty;
  }
}
