/*
 * Presents a project folder group node as a diagram group. Its label is the folder's name, its
 * icon comes from the presentation service through the themed icon manager, and its text brush is
 * fixed. Each property reads the node when it is asked for rather than caching values.
 */
using System;
using System.Windows.Media;
using JetBrains.Application.Icons;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams.Graph;
using JetBrains.UI.Icons;
using Color = System.Windows.Media.Color;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    public class ProjectFolderNodeWrapper : AAutomation, IGroupNodeWrapper, IDisposable
    {
        public ProjectFolderNodeWrapper(
            ProjectFolderGroupNode projectFolderGroupNode,
            ProjectModelElementPresentationService projectModelElementPresentationService,
            IThemedIconManager themedIconManager,
            Color color)
        {
            myProjectFolderGroupNode = projectFolderGroupNode;
            myProjectModelElementPresentationService = projectModelElementPresentationService;
            myThemedIconManager = themedIconManager;
            // The brush is built once here, and every TextColor read returns this same instance.
            myColor = new SolidColorBrush(color);
        }

        public string Text
        {
            get { return myProjectFolderGroupNode.Name; }
        }

        public ImageSource Source
        {
            get
            {
                var projectFolderMarker = myProjectFolderGroupNode.ProjectFolder;
                var iconId = myProjectModelElementPresentationService.GetIcon(projectFolderMarker);
                // The icon is looked up anew on every read; nothing is cached.
                return myThemedIconManager.GetRawApi().GetIconImageSource(iconId);
            }
        }

        public Brush TextColor
        {
            get { return myColor; }
        }

        public void Dispose()
        {
            // After Dispose, Text and Source would fail on these null fields, while the icon
            // manager and brush are kept.
            myProjectFolderGroupNode = null;
            myProjectModelElementPresentationService = null;
        }

        private ProjectFolderGroupNode myProjectFolderGroupNode;
        private ProjectModelElementPresentationService myProjectModelElementPresentationService;
        private readonly IThemedIconManager myThemedIconManager;
        private readonly Brush myColor;
    }
}
