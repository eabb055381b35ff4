// Stand-in namespace of the maker's metadata library that a given file imports without using any of its types.
namespace JetBrains.Metadata.Utils.References { internal static class NamespaceMarker {} }
