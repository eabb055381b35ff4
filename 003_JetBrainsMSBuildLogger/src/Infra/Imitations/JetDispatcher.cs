/*
 * Blocks on a task, treating TimeSpan.MaxValue as waiting forever.
 */
using System;
using System.Threading.Tasks;

namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
	internal class JetDispatcher
	{
		internal static void RunOrSleep(Task task, TimeSpan timeout)
		{
			if (timeout == TimeSpan.MaxValue)
				timeout = TimeSpan.FromMilliseconds(-1);
			task.Wait(timeout);
		}
	}
}
