namespace JetBrains.Metadata.Access.ILReader { internal class Placeholder0 {} }
namespace JetBrains.Metadata.Utils.References { internal class Placeholder1 {} }