using System.Drawing;
using JetBrains.UI;
using JetBrains.UI.RichText;

namespace JetBrains.Psi.Features.UI.DevExpressTreeView
{
  /// <summary>
  /// Paints one view node's text in its own colour and effect until it is invalidated, which happens when it is
  /// removed or when its node is swept.
  /// </summary>
  public class TreeModelViewHighlighter : ITreeModelViewHighlighter
  {
    private readonly TreeModelViewNode myViewNode;
    private readonly Color myForeColor;
    private readonly TextStyle.EffectStyle myEffect;
    private readonly Color myEffectColor;
    private bool myIsValid = true;

    public TreeModelViewHighlighter(TreeModelViewNode viewNode, Color foreColor, TextStyle.EffectStyle effect, Color effectColor)
    {
      myViewNode = viewNode;
      myForeColor = foreColor;
      myEffect = effect;
      myEffectColor = effectColor;
    }

    public TreeModelViewNode ViewNode
    {
      get { return myViewNode; }
    }

    public bool IsValid
    {
      get { return myIsValid; }
    }

    /// <summary>
    /// An empty colour leaves the node's own text colour.
    /// </summary>
    public void UpdateParams(RenderParams renderParams)
    {
      if (!myIsValid)
        return;
      if (!myForeColor.IsEmpty)
        renderParams.OverrideForegroundColor = myForeColor;
      renderParams.Effect = myEffect;
      renderParams.EffectColor = myEffectColor;
    }

    /// <summary>
    /// The highlighter stops applying and its node is repainted without it.
    /// </summary>
    public void Invalidate()
    {
      if (!myIsValid)
        return;
      myIsValid = false;
      var view = myViewNode.TreeModelView;
      if (view != null)
        view.InvalidateNode(myViewNode);
    }
  }
}
