// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowClass): a
// class of tool windows: the content shown when none is open, and its instances, each registered for a lifetime with a
// title and a factory of its content.
using System;
using System.Collections.Generic;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.Lifetimes;
using JetBrains.UI.Icons;

namespace JetBrains.Application.UI.ToolWindowManagement
{
  public class ToolWindowClass
  {
    public ToolWindowClass(ToolWindowDescriptor descriptor)
    {
      Descriptor = descriptor;
    }

    public ToolWindowDescriptor Descriptor { get; }

    /// <summary>The instances registered and not yet ended.</summary>
    public List<ToolWindowInstance> Instances { get; } = new List<ToolWindowInstance>();

    public Func<Lifetime, EitherControl> EmptyContent { get; private set; }

    public void RegisterEmptyContent(Lifetime lifetime, Func<Lifetime, EitherControl> factory)
    {
      EmptyContent = factory;
      lifetime.OnTermination(() => EmptyContent = null);
    }

    public ToolWindowInstance RegisterInstance(Lifetime lifetime, string title, IconId icon,
      Func<Lifetime, ToolWindowInstance, EitherControl> contentFactory)
    {
      var instance = new ToolWindowInstance(lifetime, this, title, contentFactory);
      Instances.Add(instance);
      lifetime.OnTermination(() => Instances.Remove(instance));
      return instance;
    }
  }
}
