// Stand-in for the IDE's task runner framework (JetBrains.ReSharper.TaskRunnerFramework.IRemoteChannel): the channel
// through which a connected test runner's agent talks to the IDE. Plain: it names the agent.
namespace JetBrains.ReSharper.TaskRunnerFramework
{
  public interface IRemoteChannel
  {
    string AgentId { get; }
  }
}
