// Stand-in for the IDE's stack trace explorer (JetBrains.ReSharper.Feature.Services.StackTraces.StackTraceManager):
// opens stack traces pasted by the user; the interactive IDE's subclass shows them in tool windows.
using JetBrains.Application.DataContext;
using JetBrains.IDE.StackTrace;
using JetBrains.ProjectModel;
using JetBrains.TextControl;

namespace JetBrains.ReSharper.Feature.Services.StackTraces
{
  public abstract class StackTraceManager
  {
    public static readonly DataConstant<ITextControl> ACTIVE_STACK_TRACE_TEXT_CONTROL = new DataConstant<ITextControl>("ActiveStackTraceTextControl");

    protected StackTraceManager(StackTracePathResolverCache pathResolverCache, ISolution solution)
    {
      Solution = solution;
    }

    public ISolution Solution { get; }

    /// <summary>Opens the text normalized (one frame a line).</summary>
    public abstract void Open(string stackTraceText);

    /// <summary>Opens the text as pasted.</summary>
    public abstract void OpenWithoutNormalization(string stackTraceText);
  }
}
