/*
 * Holds the fixed GroupingId values passed to GraphGroupingManager through GraphInputSettings; the
 * second constructor there defaults to SolutionFolders.
 */
using JetBrains.Diagramming.DiagramsAPI.GraphGrouping;
 
namespace JetBrains.ReSharper.Features.Diagramming.Core.ArchitectureDiagrams.Loading
{
	public static class ArchitectureGroupings
	{
		public static GroupingId None = new GroupingId("None");
		public static GroupingId SolutionFolders = new GroupingId("Solution Folders");
		public static GroupingId FileStructure = new GroupingId("File Structure");
		public static GroupingId ProjectStructure = new GroupingId("ProjectStructure");
		public static GroupingId Namespaces = new GroupingId("Namespaces");
	}
}
