// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowInstance): an
// open tool window: its title, and its content, made by its factory for the window's lifetime when first needed;
// closing it ends its lifetime. Plain: showing is recorded.
using System;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class ToolWindowInstance
  {
    private readonly LifetimeDefinition myLifetime;
    private readonly Func<Lifetime, ToolWindowInstance, EitherControl> myContentFactory;

    public ToolWindowInstance(Lifetime lifetime, ToolWindowClass toolWindowClass, string title,
      Func<Lifetime, ToolWindowInstance, EitherControl> contentFactory)
    {
      myLifetime = new LifetimeDefinition(lifetime);
      Class = toolWindowClass;
      Title.Value = title;
      myContentFactory = contentFactory;
    }

    public ToolWindowClass Class { get; }
    public IProperty<string> Title { get; } = new Property<string>("ToolWindowInstance.Title");
    public Lifetime Lifetime => myLifetime.Lifetime;
    public EitherControl Content { get; private set; }
    public bool IsShown { get; private set; }
    public bool IsActive { get; private set; }

    public ToolWindowInstance EnsureControlCreated()
    {
      if (Content == null) Content = myContentFactory(Lifetime, this);
      return this;
    }

    public void Show(bool activate)
    {
      IsShown = true;
      IsActive = activate;
    }

    public void Close()
    {
      IsShown = false;
      IsActive = false;
      myLifetime.Terminate();
    }
  }
}
