// Stand-in for the IDE platform's tool windows (JetBrains.Application.UI.ToolWindowManagement.ToolWindowClass): a class
// of tool windows: the content shown when none is open, and its instances, each registered for a lifetime with a title
// and a factory of its content; closing the class closes them.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.UI.UIAutomation;
using JetBrains.DataFlow;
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

    /// <summary>Fired when the IDE asks to close the class's instances.</summary>
    public Signal<ToolWindowClass> QueryCloseInstances { get; } = new Signal<ToolWindowClass>("ToolWindowClass.QueryCloseInstances");

    public ToolWindowInstance RegisterInstance(Lifetime lifetime, string title, IconId icon,
      Func<Lifetime, ToolWindowInstance, EitherControl> contentFactory)
    {
      var instance = new ToolWindowInstance(lifetime, this, title, contentFactory);
      Instances.Add(instance);
      instance.Lifetime.OnTermination(() => Instances.Remove(instance));
      return instance;
    }

    /// <summary>An instance whose title the content's factory sets.</summary>
    public ToolWindowInstance RegisterInstance(Lifetime lifetime, Func<Lifetime, ToolWindowInstance, EitherControl> configureInstance) =>
      RegisterInstance(lifetime, null, null, configureInstance);

    public void Close()
    {
      foreach (var instance in Instances.ToList()) instance.Close();
    }
  }
}
