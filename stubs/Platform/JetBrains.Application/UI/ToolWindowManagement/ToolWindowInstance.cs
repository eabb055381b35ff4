// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowInstance): an
// open tool window: its title, and its content, made by its factory for the window's lifetime when first needed.
// Plain: showing is recorded.
using System;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class ToolWindowInstance
  {
    private readonly Lifetime myLifetime;
    private readonly Func<Lifetime, ToolWindowInstance, EitherControl> myContentFactory;

    public ToolWindowInstance(Lifetime lifetime, ToolWindowClass toolWindowClass, string title,
      Func<Lifetime, ToolWindowInstance, EitherControl> contentFactory)
    {
      myLifetime = lifetime;
      Class = toolWindowClass;
      Title = title;
      myContentFactory = contentFactory;
    }

    public ToolWindowClass Class { get; }
    public string Title { get; }
    public EitherControl Content { get; private set; }
    public bool IsShown { get; private set; }
    public bool IsActive { get; private set; }

    public ToolWindowInstance EnsureControlCreated()
    {
      if (Content == null) Content = myContentFactory(myLifetime, this);
      return this;
    }

    public void Show(bool activate)
    {
      IsShown = true;
      IsActive = activate;
    }
  }
}
