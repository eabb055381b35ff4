/*
 * Presents a type node of a type diagram by wrapping a TypeElementNode: name, validity, edges,
 * node type and declared element are passed through to the wrapped node, and the visual values the
 * diagram needs are added on top. The icon and the PSI source file are looked up once in the
 * constructor and cached. Background, border and text colors are computed on each read from three
 * inputs: the node state last set through State, the theme flag fixed at construction, and whether
 * the node is a component node or an interface. Dispose releases the wrapped node and clears both
 * references, so members that read the node cannot be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using JetBrains.Annotations;
using JetBrains.Application.Icons;
using JetBrains.DocumentManagers;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Feature.Services.Diagrams.Types;
using JetBrains.ReSharper.Feature.Services.Diagrams.Types.DependenciesAndUsages;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph.Impl;
using JetBrains.ReSharper.Psi;
using System.IO;
using JetBrains.Application.UI.Diagramming;
using JetBrains.Application.UI.Diagramming.API;
using JetBrains.UI.Icons;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    internal class TypeElementNodePresetationTag : ITypeElementNode
    {
        /// <summary>
        /// Icon image for the type element, resolved once in the constructor and cleared by
        /// Dispose.
        /// </summary>
        private ImageSource myIconSource;
        /// <summary>
        /// Null only after Dispose; the delegating members read it without a check.
        /// </summary>
        [CanBeNull]
        private TypeElementNode myNode;
        private readonly bool myIsDarkTheme;
        /// <summary>
        /// Set only through the State setter and read by all three color methods.
        /// </summary>
        private NodeState myNodeState;
        /// <summary>
        /// Computed once from the type element, so later reads of the colors do not re-check
        /// whether the element is an interface.
        /// </summary>
        private readonly bool myIsInterface;
        private readonly IPsiSourceFile myCachedSourceFile;

        /// <summary>
        /// myNode has to be assigned first, because the TypeElement property used to reach the
        /// solution and the icon reads it. The icon id comes from the solution's PsiIconManager for
        /// any language and is turned into an ImageSource through the themed icon manager.
        /// </summary>
        public TypeElementNodePresetationTag([NotNull] TypeElementNode node, IThemedIconManager themedIconManager, bool isDarkTheme)
        {
            myNode = node;
            myIsDarkTheme = isDarkTheme;
            myCachedSourceFile = node.GetPsiSourceFile();

            var solution = TypeElement.GetSolution();
            var iconId = solution.GetComponent<PsiIconManager>().GetImage(TypeElement, KnownLanguage.ANY, true);
            myIconSource = themedIconManager.GetRawApi().GetIconImageSource(iconId);

            myIsInterface = myNode.TypeElement is IInterface;
        }



        public IClrDeclaredElement DeclaredElement
        {
            get
            {
                return myNode.DeclaredElement;
            }
        }

        /// <summary>
        /// Checks the underlying type element, unlike IsValid, which reads and writes a flag kept
        /// on the wrapped node.
        /// </summary>
        public bool IsPsiValid()
        {
            return TypeElement.IsValid();
        }

        /// <summary>
        /// Write-only; the color properties read the stored state on every call, so a new state
        /// shows up at the next read.
        /// </summary>
        public NodeState State
        {
            set
            {
                myNodeState = value;
            }
        }

        public string Name
        {
            get
            {
                return myNode.Name;
            }
        }

        public bool IsValid
        {
            get
            {
                return myNode.IsValid;
            }
            set
            {
                myNode.IsValid = value;
            }
        }

        public ICollection<IDiagramGraphEdge> Outcoming
        {
            get
            {
                return myNode.Outcoming;
            }
        }

        public ICollection<IDiagramGraphEdge> Incoming
        {
            get
            {
                return myNode.Incoming;
            }
        }

        /// <summary>
        /// Writes nothing for this node.
        /// </summary>
        public void Dump(TextWriter writer)
        {
        }

        public TypeElementNodeType NodeType
        {
            get
            {
                return myNode.NodeType;
            }
            set
            {
                myNode.NodeType = value;
            }
        }

        /// <summary>
        /// Returns the file captured in the constructor rather than asking the node again.
        /// </summary>
        public IPsiSourceFile GetPsiSourceFile()
        {
            return myCachedSourceFile;
        }

        /// <summary>
        /// Reports the cached file as valid in every case.
        /// </summary>
        public bool IsCachedSourceFileValid()
        {
            return true;
        }

        /// <summary>
        /// Explicit implementation; inside the class the private TypeElement property reads the
        /// same element.
        /// </summary>
        ITypeElement ITypeElementNode.TypeElement
        {
            get
            {
                return myNode.TypeElement;
            }
        }

        public string BackgroundColor
        {
            get
            {
                return GetBackgroundColor();
            }
        }

        /// <summary>
        /// Picks a color by state, then theme, then node kind. A component node is tested before
        /// the interface flag, so a component node whose type is an interface gets the component
        /// color. Example: light theme, Highlighted, an interface that is not a component node
        /// gives "#819ab2". Faded returns "#ffffff" for both themes.
        /// </summary>
        private string GetBackgroundColor()
        {
            // The else-if branches compare the theme flag with this true value, so they are the
            // dark-theme branches.
            var isDarkTheme = true;
            switch (myNodeState)
            {
                case NodeState.Regular:
                    if (!myIsDarkTheme)
                    {
                        if (myNode is IComponentNode)
                        {
                            return "#c8c3d7";
                        }
                        if (myIsInterface)
                        {
                            return "#b3c3d1";
                        }
                        return "#c5cbb5";
                    }
                    else if (myIsDarkTheme == isDarkTheme)
                    {

                        if (myNode is IComponentNode)
                        {
                            return "#534a66";
                        }
                        if (myIsInterface)
                        {
                            return "#3b536b";
                        }
                        return "#495234";
                    }
                    break;
                case NodeState.Highlighted:
                    if (!myIsDarkTheme)
                    {
                        if (myNode is IComponentNode)
                        {
                            return "#a49bbd";
                        }
                        if (myIsInterface)
                        {
                            return "#819ab2";
                        }
                        return "#9ea883";
                    }
                    else if (myIsDarkTheme == isDarkTheme)
                    {
                        if (myNode is IComponentNode)
                        {
                            return "#746c85";
                        }
                        if (myIsInterface)
                        {
                            return "#5f7c96";
                        }
                        return "#77825d";
                    }
                    break;
                case NodeState.Faded:
                    return "#ffffff";
                default:
                    // Thrown for a state other than the three handled ones.
                    throw new ArgumentOutOfRangeException();
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// The border does not vary with state: all three states share one table, whose values
        /// equal the Highlighted background for the same theme and node kind.
        /// </summary>
        private string GetBorderColor()
        {
            var isDarkTheme = true;
            switch (myNodeState)
            {
                case NodeState.Regular:
                case NodeState.Highlighted:
                case NodeState.Faded:
                    if (!myIsDarkTheme)
                    {
                        if (myNode is IComponentNode)
                        {
                            return "#a49bbd";
                        }
                        if (myIsInterface)
                        {
                            return "#819ab2";
                        }
                        return "#9ea883";
                    }
                    else if (myIsDarkTheme == isDarkTheme)
                    {
                        if (myNode is IComponentNode)
                        {
                            return "#746c85";
                        }
                        if (myIsInterface)
                        {
                            return "#5f7c96";
                        }
                        return "#77825d";
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Text color depends only on state and theme, not on node kind; for example Highlighted
        /// gives "#000000" on the dark theme and "#ffffff" on the light one.
        /// </summary>
        private string GetTextColor()
        {
            var isDarkTheme = true;
            switch (myNodeState)
            {
                case NodeState.Regular:
                    if (!myIsDarkTheme)
                    {
                        return "#000000";
                    }
                    else if (myIsDarkTheme == isDarkTheme)
                    {
                        return "#b2b2b2";
                    }
                    break;
                case NodeState.Highlighted:
                    if (!myIsDarkTheme)
                    {
                        return "#ffffff";
                    }
                    else if (myIsDarkTheme == isDarkTheme)
                    {
                        return "#000000";
                    }
                    break;
                case NodeState.Faded:
                    if (!myIsDarkTheme)
                    {
                        return "#4c4c4c";
                    }
                    else if (myIsDarkTheme == isDarkTheme)
                    {
                        return "#7f7f7f";
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            throw new ArgumentOutOfRangeException();
        }

        public string BorderColor
        {
            get
            {
                return GetBorderColor();
            }
        }

        public string TextForeColor
        {
            get
            {
                return GetTextColor();
            }
        }

        [NotNull]
        public ImageSource DeclaredElementIconSource
        {
            get
            {
                return myIconSource;
            }
        }

        /// <summary>
        /// Null once Dispose has run.
        /// </summary>
        [CanBeNull]
        public TypeElementNode Node
        {
            get { return myNode; }
        }

        /// <summary>
        /// Fixed radius, the same for every node.
        /// </summary>
        public int CornerRadius
        {
            get { return 5; }
        }

        /// <summary>
        /// Reads through myNode, so it needs the node to be set; the constructor uses it right
        /// after assigning myNode.
        /// </summary>
        private ITypeElement TypeElement
        {
            get
            {
                return myNode.TypeElement;
            }
        }

        /// <summary>
        /// The wrapped node is disposed through IDisposable before the references are dropped. A
        /// second call finds myNode null and skips the dispose.
        /// </summary>
        public void Dispose()
        {
            IDisposable node = myNode;
            if (node != null)
            {
                node.Dispose();
            }
            myNode = null;
            myIconSource = null;
        }
    }
}
