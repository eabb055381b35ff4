// Stand-in for the yFiles animations (yWorks.Canvas.Animation, yWorks.yFiles.UI.Animation): a layout morph, a viewport
// move, and animations run together or eased. Plain: an animator runs an animation at once to its end.
using System;
using System.Collections.Generic;
using yWorks.Canvas.Geometry.Structs;
using yWorks.yFiles.Layout;
using yWorks.yFiles.UI.Model;

namespace yWorks.Canvas.Animation
{
  public interface IAnimation
  {
    void Initialize();

    /// <summary>Shows the state at the time, from 0 to 1.</summary>
    void Animate(double time);

    void Cleanup();
  }

  /// <summary>Runs animations on a canvas: here at once, and then tells the callback.</summary>
  public class Animator
  {
    public Animator(CanvasControl canvas)
    {
      Canvas = canvas;
    }

    public CanvasControl Canvas { get; }

    public void Animate(IAnimation animation, EventHandler finished)
    {
      animation.Initialize();
      animation.Animate(1);
      animation.Cleanup();
      finished?.Invoke(this, EventArgs.Empty);
    }
  }

  public class ParallelAnimation : IAnimation
  {
    private readonly List<IAnimation> myChildren = new List<IAnimation>();

    public void AddChild(IAnimation animation) => myChildren.Add(animation);

    public void Initialize() => myChildren.ForEach(child => child.Initialize());
    public void Animate(double time) => myChildren.ForEach(child => child.Animate(time));
    public void Cleanup() => myChildren.ForEach(child => child.Cleanup());
  }

  /// <summary>Runs the wrapped animation slower at its start and end.</summary>
  public class EasedAnimation : IAnimation
  {
    private readonly IAnimation myAnimation;

    public EasedAnimation(IAnimation animation)
    {
      myAnimation = animation;
    }

    public void Initialize() => myAnimation.Initialize();
    public void Animate(double time) => myAnimation.Animate(time * time * (3 - 2 * time));
    public void Cleanup() => myAnimation.Cleanup();
  }

  /// <summary>Moves the canvas's view to show the bounds.</summary>
  public class ViewportAnimation : IAnimation
  {
    private readonly CanvasControl myCanvas;
    private readonly RectD myTarget;

    public ViewportAnimation(CanvasControl canvas, RectD target, TimeSpan duration)
    {
      myCanvas = canvas;
      myTarget = target;
    }

    public double MaximumTargetZoom { get; set; } = double.PositiveInfinity;
    public InsetsD TargetViewMargins { get; set; }

    public void Initialize()
    {
    }

    public void Animate(double time)
    {
    }

    public void Cleanup() => myCanvas.Center = myTarget.Center;
  }
}

namespace yWorks.yFiles.UI.Animation
{
  using yWorks.Canvas.Animation;

  /// <summary>Moves a graph's items to their places in a laid-out copy of it.</summary>
  public class LayoutMorpher : IAnimation
  {
    private readonly CopiedLayoutIGraph myLayoutGraph;

    public LayoutMorpher(IGraph graph, CopiedLayoutIGraph layoutGraph, TimeSpan duration)
    {
      myLayoutGraph = layoutGraph;
    }

    public void Initialize()
    {
    }

    public void Animate(double time)
    {
    }

    public void Cleanup() => myLayoutGraph.CommitLayoutToOriginalGraph();
  }
}
