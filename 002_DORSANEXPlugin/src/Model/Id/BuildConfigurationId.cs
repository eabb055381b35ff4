/*
 * Wraps a build configuration name so that null counts as empty. The default struct, whose field
 * is null, is therefore equal to an id made from null or from an empty name.
 */
using System;

namespace DORSANEX.Plugin.Model.Id
{
  /// <summary>
  /// Identity of a build configuration, compared by its name with ordinal case.
  /// </summary>
  public struct BuildConfigurationId : IEquatable<BuildConfigurationId>
  {
    private readonly string myValue;

    public BuildConfigurationId(string value)
    {
      myValue = value ?? "";
    }

    /// <summary>
    /// The null checks cover default(BuildConfigurationId), which skips the constructor.
    /// </summary>
    public bool Equals(BuildConfigurationId other) => string.Equals(myValue ?? "", other.myValue ?? "", StringComparison.Ordinal);
    public override bool Equals(object obj) => obj is BuildConfigurationId other && Equals(other);
    /// <summary>
    /// The string hash is ordinal, which keeps it in line with the ordinal Equals.
    /// </summary>
    public override int GetHashCode() => (myValue ?? "").GetHashCode();
    public override string ToString() => myValue ?? "";

    public static bool operator ==(BuildConfigurationId left, BuildConfigurationId right) => left.Equals(right);
    public static bool operator !=(BuildConfigurationId left, BuildConfigurationId right) => !left.Equals(right);
  }
}
