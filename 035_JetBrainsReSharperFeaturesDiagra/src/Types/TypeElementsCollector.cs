/*
 * Collects the type elements declared in visited project files, skipping those in the existing set
 * and type parameters. Each file's primary PSI tree is walked recursively. Accepted elements go
 * into a set keyed by TypeElementComparer, and ToAddCount rises once per accepted declaration, not
 * once per distinct element.
 */
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    public class TypeElementsCollector : RecursiveProjectVisitor
    {
        /// <summary>
        /// Types to skip. When none are given, an empty set with the default comparer is used,
        /// while myTypeElements uses TypeElementComparer.
        /// </summary>
        private readonly JetHashSet<ITypeElement> myExistingElements;
        private readonly JetHashSet<ITypeElement> myTypeElements = new JetHashSet<ITypeElement>(DeclaredElementEqualityComparer.TypeElementComparer);

        public TypeElementsCollector(JetHashSet<ITypeElement> existingElements = null)
        {
            myExistingElements = existingElements ?? new JetHashSet<ITypeElement>();
        }

        public JetHashSet<ITypeElement> TypeElements
        {
            get { return myTypeElements; }
        }

        /// <summary>
        /// For example, one partial class declared in two files adds 2 to this count but only one
        /// entry to TypeElements.
        /// </summary>
        public int ToAddCount { get; private set; }

        /// <summary>
        /// Files that have no PSI source file or no primary PSI tree are skipped.
        /// </summary>
        public override void VisitProjectFile(IProjectFile projectFile)
        {
            IPsiSourceFile file = projectFile.ToSourceFile();
            if (file == null)
                return;

            IFile psiFile = file.GetPsiServices().Files.GetPrimaryPsiFile(file);
            if (psiFile == null)
                return;

            ProcessTreeNode(psiFile);
        }

        /// <summary>
        /// The search continues into every child, including type declarations, so nested types are
        /// collected too. The return value is always false.
        /// </summary>
        protected virtual bool ProcessTreeNode(ITreeNode node)
        {
            foreach (ITreeNode child in node.Children())
            {
                var declaration = child as IDeclaration;
                if (declaration != null)
                {
                    var typeElement = declaration.DeclaredElement as ITypeElement;
                    if (typeElement != null && !myExistingElements.Contains(typeElement) && !ShouldFilterOut(typeElement))
                    {
                        TypeElements.Add(typeElement);
                        ToAddCount++;
                    }
                }

                // The recursion happens whether or not the child was accepted, so types inside
                // filtered or existing types are still considered.
                ProcessTreeNode(child);
            }

            return false;
        }

        private bool ShouldFilterOut(ITypeElement typeElement)
        {
            // Type parameters are declared elements that are also ITypeElement, so this excludes
            // them from the result.
            return typeElement is ITypeParameter;
        }
    }
}
