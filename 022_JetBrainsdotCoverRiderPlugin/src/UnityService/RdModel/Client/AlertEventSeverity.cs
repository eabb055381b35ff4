/*
 * Levels for AlertEvent; on the wire Info is sent as 0 and Warn as 1.
 */
namespace JetBrains.dotCover.UnityService.RdModel.Client
{
  public enum AlertEventSeverity
  {
    Info,
    Warn
  }
}
