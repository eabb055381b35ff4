using System;
using JetBrains.MSBuild.Logger.Annotations;
using JetBrains.MSBuild.Logger.Infra.Imitations;

namespace JetBrains.MSBuild.Logger.Channels
{
	/// <summary>
	/// A one-way channel of framed messages: the reader end makes the pipe and names it, the writer
	/// end (usually in another process) opens it by that name.
	/// </summary>
	internal interface IPipeMessageChannel
	{
		/// <summary>
		/// Calls FOnRead once per message with the buffer, the body's offset and its length.
		/// </summary>
		[NotNull]
		ChannelReader CreateReader([NotNull] Lifetime lifetime, [NotNull] Action<byte[], uint, uint> FOnRead, [NotNull] ILogger logger);

		[NotNull]
		ChannelWriter<TItem> CreateWriter<TItem>([NotNull] Lifetime lifetime, [NotNull] string sChannelName, [NotNull] ChannelWriter<TItem>.ItemSerializer serializer, [NotNull] ILogger logger);
	}
}
