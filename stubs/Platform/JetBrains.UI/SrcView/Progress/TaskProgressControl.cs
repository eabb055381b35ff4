// Stand-in for the IDE platform's progress view (JetBrains.UI.SrcView.Progress.TaskProgressControl): the fraction done
// and the step of a running task. Plain: a progress bar under a label that follow their properties.
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using JetBrains.Lifetimes;

namespace JetBrains.UI.SrcView.Progress
{
  public class TaskProgressControl : Panel
  {
    private readonly ProgressBar myBar = new ProgressBar {Dock = DockStyle.Bottom, Maximum = 1000};
    private readonly Label myText = new Label {Dock = DockStyle.Fill};

    public TaskProgressControl(IUIApplication environment, bool showCancel)
    {
      Controls.Add(myText);
      Controls.Add(myBar);
      FillColor.Change.Advise(Lifetime.Eternal, args => BackColor = args.New);
      Fraction.Change.Advise(Lifetime.Eternal, args => myBar.Value = (int) (Math.Max(0, Math.Min(1, args.New)) * 1000));
      ItemText.Change.Advise(Lifetime.Eternal, args => myText.Text = args.New);
    }

    public IProperty<Color> FillColor { get; } = new Property<Color>("FillColor");
    public IProperty<double> Fraction { get; } = new Property<double>("Fraction");
    public IProperty<string> ItemText { get; } = new Property<string>("ItemText");
  }
}
