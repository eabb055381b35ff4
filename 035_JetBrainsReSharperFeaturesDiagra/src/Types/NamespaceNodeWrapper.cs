/*
 * Presents a namespace group node in the diagram as a labelled item: the text is the node's name,
 * the image is the themed namespace icon, and the text colour comes from the colour passed in.
 * Dispose clears the node reference, so reading Text afterwards throws.
 */
#region

using System;
using System.Windows.Media;
using JetBrains.Annotations;
using JetBrains.Application.Icons;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.ReSharper.Features.Diagramming.Types.TypeDiagrams;
using JetBrains.ReSharper.Psi.Resources;

#endregion

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    public class NamespaceNodeWrapper : AAutomation, IGroupNodeWrapper, IDisposable
    {
        private readonly IThemedIconManager myThemedIconManager;
        private readonly Brush myColor;
        private NamespaceGroupNode myNsNode;
    
        public NamespaceNodeWrapper([NotNull] NamespaceGroupNode nsNode, IThemedIconManager themedIconManager, System.Windows.Media.Color color)
        {
            myNsNode = nsNode;
            myThemedIconManager = themedIconManager;
            // The brush is built once here, and every TextColor read returns this same instance.
            myColor = new SolidColorBrush(color);
        }
    
        public string Text
        {
            get { return myNsNode.Name; }
        }
    
        public ImageSource Source
        {
            get
            {
                // The icon is looked up through the themed icon manager on every read rather than
                // cached.
                var iconId = PsiSymbolsThemedIcons.Namespace.Id;
                var iconImageSource = myThemedIconManager.GetRawApi().GetIconImageSource(iconId);
                return iconImageSource;
            }
        }
    
        public Brush TextColor
        {
            get { return myColor; }
        }
    
        public void Dispose()
        {
            myNsNode = null;
        }  
    }
}
