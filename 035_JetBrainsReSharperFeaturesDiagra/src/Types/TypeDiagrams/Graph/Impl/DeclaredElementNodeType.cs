using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl
{
	/// <summary>
	/// Named node kinds compared as an enum pattern; each entry has its own name string.
	/// </summary>
	public class DeclaredElementNodeType : EnumPattern
	{
		public DeclaredElementNodeType([NotNull] string name) : base(name)
		{
		}

		public static DeclaredElementNodeType AbstractClass = new DeclaredElementNodeType("AbsractClass");
		public static DeclaredElementNodeType Class = new DeclaredElementNodeType("Class");
		public static DeclaredElementNodeType SealedClass = new DeclaredElementNodeType("SealedClass");
		public static DeclaredElementNodeType Interface = new DeclaredElementNodeType("Interface");
		public static DeclaredElementNodeType StaticClass = new DeclaredElementNodeType("StaticClass");
	}
}
