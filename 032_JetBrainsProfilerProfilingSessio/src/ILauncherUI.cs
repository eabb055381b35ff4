using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Lifetimes;

namespace JetBrains.Profiler.ProfilingSessions.Sessions
{
  /// <summary>
  /// This interface contains methods that are related
  /// to customers call (that can be consuming).
  /// </summary>
  public interface ILauncherUI
  {
    [NotNull]
    IProgressIndicator GetProgressor([NotNull] Lifetime lifetime);
  }
}
