/*
 * Adds an action that opens a type dependency diagram and a project visitor that reports whether
 * any visited file declares a type. Update enables the action only when a solution is present and
 * the selection holds either a usable project element or a CLR declared element. Execute picks one
 * of three paths. With no project items, it passes the selected type elements to
 * TypesRelationsViewerInteractive. If any project-to-module references are selected, it shows
 * dependencies from their owner projects to the referenced modules. Otherwise it shows type
 * dependencies for the selected project items. HasTypeElementsCollector keeps a single flag and
 * stops searching once that flag is set.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Application.DataContext;
using JetBrains.Application.Settings;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.ActionsRevised;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.Actions;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.DataContext;
using JetBrains.ProjectModel.Model2.Assemblies.Interfaces;
using JetBrains.ProjectModel.Properties;
using JetBrains.ReSharper.Feature.Services.Actions;
using JetBrains.ReSharper.Feature.Services.Diagrams;
using JetBrains.ReSharper.Features.Diagramming.Resources;
using JetBrains.ReSharper.Features.Diagramming.Types;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.DataContext;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.Util;

namespace JetBrains.ReSharper.Features.Diagramming.Types.Actions
{
    // Have to insert before "Show Type Hierarchy" for keyboard shortcut to work.
    [Action("ShowTypesDependencies", "Show &Type Dependency Diagram", Id = 29560,
      Icon = typeof(FeaturesDiagrammingThemedIcons.TypeLayout))]
    public class ShowTypeDependenciesGraphAction : IExecutableAction, IInsertFirst<IntoSolutionItemGroup_Hierarchies>
    {
        /// <summary>
        /// A solution is required even when elements are selected. Given one, the action is enabled
        /// by either a qualifying project element or any declared element that is an
        /// IClrDeclaredElement.
        /// </summary>
        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
        {
            ISolution solution = context.GetData(ProjectModelDataConstants.SOLUTION);
            IProjectModelElement[] projectItems = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
            var isProjectElements = projectItems != null && FilterProjectModelElements(projectItems);

            ICollection<IDeclaredElement> declaredElements = context.GetData(PsiDataConstants.DECLARED_ELEMENTS);

            if (solution == null)
                return false;

            // For example, a selection of one method and one folder in a C++ project enables the
            // action, because the method is a CLR declared element.
            return isProjectElements || (declaredElements != null && declaredElements.Any(element => element is IClrDeclaredElement));
        }


        /// <summary>
        /// Returns true on the first IProjectElement whose project exists, is valid, has PSI and
        /// does not default to C++. Other kinds of project model elements are skipped, and an empty
        /// array gives false.
        /// </summary>
        private bool FilterProjectModelElements([NotNull]IProjectModelElement[] projectModelElements)
        {
            if (projectModelElements == null)
                return false;

            foreach (var projectModelElement in projectModelElements)
            {
                var project = projectModelElement as IProjectElement;
                if (project != null)
                {
                    var prj = project.GetProject();
                    if (prj == null || !project.IsValid() ||
                        prj.IsProjectWithoutPsi() || prj.ProjectProperties.DefaultLanguage == ProjectLanguage.CPP)
                        continue;
                    else
                        return true;
                }
            }

            // it seems, it is not a .net project.
            return false;
        }

        public void Execute(IDataContext context, DelegateExecute nextExecute)
        {
            var projectItems = context.GetData(ProjectModelDataConstants.PROJECT_MODEL_ELEMENTS);
            
            ISolution solution = context.GetData(ProjectModelDataConstants.SOLUTION);       
            // The options are built before the branch because two of the three paths use them. The
            // predicate given to CollapseBigFoldersFunc returns true only for the project folder
            // group node that equals the first selected project item.
            var typeDependenciesOptions = new TypeDependenciesOptions(null, (node, graph) =>
                TypeDependenciesOptions.CollapseBigFoldersFunc(node, graph, delegate(IDiagramGroupNode groupNode)
                {
                    if (projectItems != null)
                    {
                        // Only the first selected item is compared, so other selected folders
                        // never match the predicate.
                        IProjectModelElement projectFolder = projectItems.FirstOrDefault();
                        
                        if (projectFolder != null &&
                            node is TypeDiagrams.Graph.ProjectFolderGroupNode && projectFolder.Equals(((TypeDiagrams.Graph.ProjectFolderGroupNode)node).ProjectFolder))
                            return true;
                    }
                    return false;
                }));

            // The solution is read without a null check. Update returns false when the context has
            // no solution.
            var relationsViewer = solution.GetComponent<TypesRelationsViewerInteractive>();
            if (projectItems == null)
            {
                var declaredElements = context.GetData(PsiDataConstants.DECLARED_ELEMENTS);
                if (declaredElements != null)
                {
                    // OfType drops declared elements that are not type elements, such as methods,
                    // so the list passed on can be empty.
                    relationsViewer.ShowTypesDependencies(declaredElements.OfType<ITypeElement>().ToList(), typeDependenciesOptions);
                    
                }
            }
            else
            {
                // If even one selected item is a project-to-module reference, the external-module
                // view is used and all other selected items are ignored.
                var projectReferences = projectItems.OfType<IProjectToModuleReference>().ToList();
                if (projectReferences.Any())
                {
                    // Both are hash sets, so two references from the same project add its owner
                    // only once.
                    var projects = new JetHashSet<IProjectModelElement>();
                    var externalModules = new JetHashSet<IModule>();

                    foreach (var reference in projectReferences)
                    {
                        // An unresolved or invalid reference adds no module, but its valid owner
                        // project is still added.
                        var resolved = reference.ResolveResult();
                        if (resolved != null && resolved.IsValid())
                            externalModules.Add(resolved);

                        var owner = reference.OwnerModule;
                        if (owner.IsValid())
                            projects.Add(owner);
                    }
                    relationsViewer.ShowDependenciesToExternalModules(projects, externalModules);
                    // Returns here so that the type dependency view below is not opened as well.
                    return;
                }

                relationsViewer.ShowTypesDependencies(projectItems, typeDependenciesOptions);
            }
        }
        /// <summary>
        /// Ties the action's availability requirement to the current PSI file in the data context.
        /// </summary>
        public IActionRequirement GetRequirement(IDataContext dataContext)
        {
            return CurrentPsiFileRequirement.FromDataContext(dataContext);
        }
    }

    /// <summary>
    /// Walks project files until a type declaration is found. Once Result becomes true it stays
    /// true, and every later file is skipped.
    /// </summary>
    internal class HasTypeElementsCollector : RecursiveProjectVisitor
    {
        private bool myResult = false;

        public bool Result
        {
            get { return myResult; }
        }

        public override void VisitProjectFile(IProjectFile projectFile)
        {
            // Stops processing once a type has been found in an earlier file.
            if (myResult)
                return;

            IPsiSourceFile file = projectFile.ToSourceFile();
            if (file == null)
                return;

            IFile psiFile = file.GetPsiServices().Files.GetPrimaryPsiFile(file);
            if (psiFile == null)
                return;

            // myResult is still false at this point, so assigning it cannot clear an earlier true
            // result.
            myResult = ProcessTreeNode(psiFile);
        }

        protected virtual bool ProcessTreeNode(ITreeNode node)
        {
            if (myResult)
                return true;

            foreach (ITreeNode child in node.Children())
            {
                var declaration = child as IDeclaration;
                if (declaration != null)
                {
                    if (declaration.DeclaredElement is ITypeElement)
                        return true;
                }

                // A depth-first search that returns on the first type declaration, so declarations
                // nested inside non-type nodes are found too.
                if (ProcessTreeNode(child))
                    return true;
            }

            return false;
        }
    }
}
