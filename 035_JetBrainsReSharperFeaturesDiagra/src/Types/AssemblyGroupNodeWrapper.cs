/*
 * Presents an AssemblyGroupNode as a group node wrapper with text, an icon and a text brush. The
 * text comes from the node's name. The icon is resolved on each read through the project model
 * presentation service and the themed icon manager. Dispose clears the node and the service, so
 * Text and Source throw after disposal.
 */
using System;
using JetBrains.Application.Icons;
using JetBrains.Application.UI.TreeModels;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.UI.Icons;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    public class AssemblyGroupNodeWrapper : JetBrains.Application.UI.UIAutomation.AAutomation, IGroupNodeWrapper, IDisposable
    {
        private AssemblyGroupNode myAssemblyGroupNode;
        /// <summary>
        /// Not readonly because Dispose sets it to null.
        /// </summary>
        private ProjectModelElementPresentationService myProjectModelElementPresentationService;
        private readonly IThemedIconManager myThemedIconManager;
        private readonly System.Windows.Media.Brush myTextColor;

        public AssemblyGroupNodeWrapper(AssemblyGroupNode assemblyGroupNode,
            ProjectModelElementPresentationService projectModelElementPresentationService,
            IThemedIconManager themedIconManager, System.Windows.Media.Color textColor)
        {
            myAssemblyGroupNode = assemblyGroupNode;
            myProjectModelElementPresentationService = projectModelElementPresentationService;
            myThemedIconManager = themedIconManager;
            // The brush is built once from the given colour and returned unchanged by every
            // TextColor read.
            myTextColor = new System.Windows.Media.SolidColorBrush(textColor);
        }

        public string Text
        {
            get { return myAssemblyGroupNode.Name; }
        }

        public System.Windows.Media.ImageSource Source
        {
            get
            {
                // Resolved on every read rather than cached, so the image follows the current
                // theme and the assembly's current icon.
                var icon = myProjectModelElementPresentationService.GetIcon(myAssemblyGroupNode.Assembly);
                return myThemedIconManager.GetRawApi().GetIconImageSource(icon);
            }
        }

        public System.Windows.Media.Brush TextColor
        {
            get
            {
                return myTextColor;
            }
        }

        public void Dispose()
        {
            // Text and Source dereference these fields, so the wrapper must not be read after
            // Dispose.
            myAssemblyGroupNode = null;
            myProjectModelElementPresentationService = null;
        }
    }
}
