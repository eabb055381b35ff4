/*
 * Static helpers for type dependency diagrams. They map a diagram node to its project item, turn a
 * dependency weight into a line width, and filter type elements. FilterElements removes duplicates
 * using the declared-element type comparer.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Impl;
using yWorks.yFiles.UI.Model;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
	public static class TypeDependenciesUtil
	{
		/// <summary>
		/// A type element node yields the project file of its cached source file, or null when it
		/// has none. A project folder group node yields its folder, and any other tag yields null.
		/// </summary>
		internal static IProjectItem GetProjectItemFromNode(INode node)
		{
            ITypeElementNode typeElementNode = node.Tag as ITypeElementNode;

			if (typeElementNode != null)
			{
				IPsiSourceFile psiSourceFile = typeElementNode.GetPsiSourceFile();
				if (psiSourceFile == null)
				{
					return null;
				}
				return psiSourceFile.ToProjectFile();
			}

            ProjectFolderGroupNode projectFolderNode = node.Tag as ProjectFolderGroupNode;

            if (projectFolderNode != null)
            {
                return projectFolderNode.ProjectFolder;
            }

			return null;
		}

        /// <summary>
        /// Widths come in tiers: below 2 gives 2, 2–9 gives 5, 10–39 gives 8, 40–99 gives 10, and
        /// 100 or more gives 13. For example, a weight of 25 gives 8, and a weight of zero or a
        /// negative weight gives 2.
        /// </summary>
        internal static int GetWidthByWeight(int weight)
		{
			int lineWidth = 2;

			if (weight < 2)
				lineWidth = 2;
			else if (weight >= 2 && weight < 10)
				lineWidth = 5;
			else if (weight >= 10 && weight < 40)
				lineWidth = 8;
			else if (weight >= 40 && weight < 100)
				lineWidth = 10;
			else if (weight >= 100)
				lineWidth = 13;

			return lineWidth;
		}

		/// <summary>
		/// Returns false only for type parameters, so they are never drawn as diagram types.
		/// </summary>
		internal static bool FilterTypeElement(ITypeElement element)
		{
			if (element is ITypeParameter)
			{
				return false;
			}
			return true;
		}

		internal static List<ITypeElement> FilterElements(
			this IEnumerable<ITypeElement> newTypeElements)
		{
			// Distinct keeps the first occurrence of each element in input order, and the result
			// is a new list; an empty input gives an empty list.
			return newTypeElements.Distinct(DeclaredElementEqualityComparer.TypeElementComparer).ToList();
		}
	}
}
