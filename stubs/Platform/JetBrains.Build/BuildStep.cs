// Stand-in for the maker's build framework (JetBrains.Build, JetBrains.Build.Running): the mark of a build step
// and the task host that runs build steps. Plain: the build pipeline that finds and runs the steps is not rebuilt.
using System;

namespace JetBrains.Build
{
  /// <summary>Marks a static method as a build step; the pipeline passes its parameters by type.</summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class BuildStepAttribute : Attribute
  {
  }
}

namespace JetBrains.Build.Running
{
  /// <summary>Runs build steps' tasks; handed to a step by the build pipeline.</summary>
  public interface IBuildTaskHost
  {
  }
}
