using System;
using System.Threading.Tasks;
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Channels
{
	/// <summary>
	/// The reader end of a channel: the name to hand to the writer, and the wait for the writer to
	/// close its end once every message has been read.
	/// </summary>
	internal class ChannelReader
	{
		[NotNull] internal readonly string ChannelName;
		[NotNull] private readonly Func<Task> myFWaitAsync;

		internal ChannelReader([NotNull] string sChannelName, [NotNull] Task taskReader)
			: this(sChannelName, () => taskReader)
		{
		}

		internal ChannelReader([NotNull] string sChannelName, [NotNull] Func<Task> FWaitAsync)
		{
			ChannelName = sChannelName ?? throw new ArgumentNullException(nameof(sChannelName));
			myFWaitAsync = FWaitAsync ?? throw new ArgumentNullException(nameof(FWaitAsync));
		}

		[NotNull]
		internal Task WaitAsync()
		{
			return myFWaitAsync();
		}
	}
}
